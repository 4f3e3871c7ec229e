/*
 * Copies the two protection settings of a native Excel style, whether cells are locked and whether
 * their formulas are hidden, into XML attributes, and writes them back onto a style later. Unlike
 * the font and interior wrappers, it reads from and writes to the Style object itself rather than
 * to a child object, so ExcelStyle hands it the whole style.
 */
using System;
using System.Xml.Serialization;
using Microsoft.Office.Interop.Excel;

using Style = Microsoft.Office.Interop.Excel.Style;

namespace oracle.adf.client.windows.excel.om.api.style
{
    /// <summary>
    /// <para>
    /// ExcelProtection is the xml serializable equivalent of the native Protection object.
    /// </para>
    /// </summary>
    [Serializable]
    public sealed class ExcelProtection
    {
        #region Private constructors

        /// <summary>
        /// <para>
        /// Helper constructor used by xml deserialization engine, to construct an instance of 
        /// ExcelProtection from its serialized form.
        /// </para>
        /// </summary>
        private ExcelProtection()
        {
        }

        #endregion

        /// <summary>
        /// <para>
        /// Public constructor which can be used to construct serializable counterpart of native Protection object.
        /// </para>
        /// </summary>
        /// <param name="style">
        /// An instance of native Style object which is converted into its serializable counterpart. The values of the 
        /// native style object are copied to the serializable version rather than copying the object reference to
        /// the same object.
        /// </param>
        public ExcelProtection(Style style)
        {
            // retrieve protection properties from style object.
            Locked = style.Locked;
            // The style's FormulaHidden value is stored under the shorter field name Hidden and
            // serializes as the hidden attribute.
            Hidden = style.FormulaHidden;
        }


        #region Public properties

        /// <summary>
        /// <para>
        /// Returns a Boolean value that determines if cells with this style are locked. Cells are locked if this
        /// property is set to True. Cells are not locked if this property is set to False.
        /// </para>
        /// </summary>
        [XmlAttribute("locked")]
        public bool Locked;

        /// <summary>
        /// <para>
        /// Returns a Boolean value that determines if formulas of cells with this style are hidden. Cell formulas are hidden
        /// if this property is set to True. Cell formulas aren't hidden if this property is set to False. Hiding a cell's
        /// formula replaces the formula with an empty string in the formula bar when the cell is selected and the worksheet
        /// is protected.
        /// </para>
        /// </summary>
        [XmlAttribute("hidden")]
        public bool Hidden;

        #endregion

        #region Internal Methods

        /// <summary>
        /// <para>
        /// Helper method that is used internally to apply the 
        /// properties of the Protection object into the specified 
        /// style object.
        /// </para>
        /// </summary>
        /// <param name="style">
        /// An instance of Microsoft.Office.Interop.Excel.Style, in which 
        /// the attributes of this ExcelProtection will be applied.
        /// </param>
        internal void Apply(Style style)
        {
            // Both flags are always written, so an object deserialized from XML without the locked
            // or hidden attribute writes false for that setting.
            style.Locked = Locked;
            style.FormulaHidden = Hidden;
        }
        #endregion
    }
}
