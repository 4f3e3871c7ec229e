/*
 * Wraps one interop Name together with the name text it was created with. GetRange resolves the
 * range the name refers to each time it is called and turns one specific COM error into a null
 * result. ToString returns the stored text, and Delete removes the name through interop.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Office.Interop.Excel;
using oracle.adf.client.windows.excel.om.api.cache;

namespace oracle.adf.client.windows.excel.om.api
{
    /// <summary>
    ///   Represents a named range in an Excel workbook.
    /// </summary>
    public sealed class ExcelNamedRange : ExcelInteropWrapper
    {
        private Name InteropName { get; set; }
        private string Name { get; set; }

        #region constructors

        /// <summary>
        /// Rejects both null and empty names with ArgumentNullException, and a null interop Name as
        /// well.
        /// </summary>
        internal ExcelNamedRange(string name, Name interopName)
        {
            if (String.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            if (interopName == null)
            {
                throw new ArgumentNullException("interopName");
            }

            Name = name;
            InteropName = interopName;
        }

        #endregion

        #region private members

        /// <summary>
        /// Named ranges create no cached info, so this always returns null.
        /// </summary>
        internal override ExcelInteropCache CreateCachedInfo()
        {
            return null;
        }

        #endregion

        /// <summary>
        ///   Gets the range defined by the named range.
        /// </summary>
        public ExcelRange GetRange()
        {
            try
            {
                // RefersToRange is read on every call, so the result follows the name's current
                // definition.
                return new ExcelRange(InteropName.RefersToRange);
            }
            catch (COMException e)
            {
                // Only this one error code becomes a null result; any other COMException is
                // rethrown with its original stack.
                if (e.ErrorCode == unchecked((int)0x800A03EC))
                {
                    // It's okay to return a null range when the named range is not found.
                    return null;
                }
                throw;
            }
        }

        /// <summary>
        ///   Deletes this named range.
        /// </summary>
        internal void Delete()
        {
            InteropName.Delete();
        }

        /// <summary>
        ///   Gets the string representation of this ExcelNamedRange.
        /// </summary>
        public override string ToString()
        {
            // Returns the text given to the constructor, not a value read back from the interop
            // Name.
            return Name;
        }

        /// <summary>
        ///   Debugging info
        /// </summary>
        public string DebugInfo
        {
            get
            {
                var sb = new StringBuilder();
                return sb.ToString();
            }
        }
    }
}
