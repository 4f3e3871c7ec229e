/*
 * Keeps a worksheet's name and code name after one interop read, and records whether the sheet's
 * interop object still points at a live sheet. Renaming goes through SetName, which updates the
 * interop sheet and the cached name together and then drops the workbook's cached worksheet
 * collection so it is rebuilt. The deleted state is either probed once or set directly by a caller
 * that already knows it.
 */
using Microsoft.Office.Interop.Excel;
using oracle.adf.client.windows.common.logging;

namespace oracle.adf.client.windows.excel.om.api.cache
{
    /// <summary>
    ///   Cache of info used by the ExcelWorksheet object
    /// </summary>
    internal sealed class ExcelWorksheetCache : ExcelInteropCache
    {
        private string m_name;
        private string m_codename;
        /// <summary>
        /// Becomes true once IsDeleted has been probed or set, after which m_isDeleted is final for
        /// this cache instance.
        /// </summary>
        private bool m_deleteChecked;
        private bool m_isDeleted;

        internal ExcelWorksheetCache(ExcelWorksheet owner) : base(owner) { }

        private ExcelWorksheet Worksheet
        {
            get { return Owner as ExcelWorksheet; }
        }

        private Worksheet InteropWorksheet
        {
            get { return Worksheet.InteropWorksheet; }
        }

        #region Name

        internal string Name
        {
            get
            {
                if (m_name == null)
                {
                    m_name = InteropWorksheet.Name;
                }

                return m_name;
            }
        }
        
        internal void SetName(string requestedName)
        {
            // The helper may rewrite requestedName through ref. When it returns false, nothing is
            // renamed, the cached name is kept and the workbook's collection is not released.
            if (InteropWorksheetUtils.TryNormalizeWorksheetName(Worksheet, ref requestedName))
            {
                // Sets the interop name and then the cached value, so Name returns the
                // new name without another interop read.
                InteropWorksheet.Name = requestedName;
                m_name = requestedName;

                // release cached worksheet collection on workbook, if any
                Worksheet.Workbook.ReleaseWorksheetCollection();
            }
        }

        #endregion

        #region Codename

        internal string Codename
        {
            get
            {
                if (m_codename == null)
                {
                    m_codename = InteropWorksheet.CodeName;
                    /// work around for VSTO 2005 bug.  always return empty string if
                    /// code hasn't already been accessed in the current instance and
                    /// needs to be initialized first
                    if (string.IsNullOrEmpty(m_codename))
                    {
                        ExcelApplication.Instance.EnsureVBAInitialized();
                        // The second read is kept even if it is still empty. Only a null result
                        // leaves the field unset and makes the next access try again.
                        m_codename = InteropWorksheet.CodeName;
                    }

                }
                return m_codename;
            }
        }

        #endregion

        #region Is Deleted

        internal bool IsDeleted
        {
            get 
            {
                if (!m_deleteChecked)
                {
                    // Set before probing, so a probe that throws is not repeated on later reads.
                    m_deleteChecked = true;
                    try
                    {
                        if (InteropWorksheet.Application == null)
                        {
                            m_isDeleted = true;
                        }
                    }
                    catch
                    {
                        // Any exception from touching the interop object is taken to mean the
                        // sheet has been deleted.
                        m_isDeleted = true;
                        Logger.CommonLogger.LogVerbose("The interop worksheet object is invalid. Treating as worksheet deleted.");
                    }
                }
                
                return m_isDeleted; 
            }
            set
            {
                m_deleteChecked = true;
                m_isDeleted = value;
            }
        }

        #endregion
    }
}
