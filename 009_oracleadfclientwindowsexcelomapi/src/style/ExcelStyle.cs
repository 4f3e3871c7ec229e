/*
 * Copies a named native Excel style into an XML-serializable object, category by category, and
 * later recreates that style in the active workbook. For each category (number format, font,
 * alignment, borders, interior fill and protection), the style's own Include flag decides whether
 * that category is captured; an excluded category is held as null and so drops out of the XML.
 * Beside each category sits a private include flag, which the property setters keep equal to
 * whether the value is non-null; the XML reader calls those setters for each element it finds.
 * GenerateNamedStyle finds or creates the style by Name, then writes each flag and, only where the
 * flag is true, that category's values.
 */
using System;
using System.Xml.Serialization;
using Microsoft.Office.Interop.Excel;

using Style = Microsoft.Office.Interop.Excel.Style;

namespace oracle.adf.client.windows.excel.om.api.style
{
    /// <summary>
    /// <para>
    /// ExcelStyle is the xml serializable equivalent of the native Style object.
    /// The styles are basically a collection of attributes useful in controlling
    /// the appearance of the cell.
    /// </para>
    /// </summary>
    [Serializable]
    public sealed class ExcelStyle
    {
        // xml schema definition
        internal const string XmlRootElementName = "ExcelStyle";

        #region Private constructors

        /// <summary>
        /// <para>
        /// Helper constructor used by xml deserialization engine, to construct an instance of 
        /// ExcelStyle from its serialized form.
        /// </para>
        /// </summary>
        private ExcelStyle()
        {
        }

        #endregion

        #region Public constructors

        /// <summary>
        /// <para>
        /// Public constructor which can be used to construct serializable counterpart of native Style object.
        /// </para>
        /// </summary>
        /// <param name="style">
        /// An instance of native Style object which is converted into its serializable counterpart. The values of the 
        /// native style object are copied to the serializable version rather than copying the object reference to
        /// the same object.
        /// </param>
        public ExcelStyle(Style style)
        {
            // retrieve properties from style object.
            Name = style.Name;

            // retrieve numberFormat information from style object.
            m_includeNumber = style.IncludeNumber;
            // Example: a style with IncludeNumber false keeps m_numberFormat null, so no
            // NumberFormat element is written and GenerateNamedStyle later turns IncludeNumber off
            // again.
            m_numberFormat = m_includeNumber ? style.NumberFormat : null;

            // retrieve font information from style object.
            m_includeFont = style.IncludeFont;
            // The native Font is read only when the font is included; otherwise it is never
            // touched and Font stays null.
            m_font = m_includeFont ? new ExcelFont(style.Font) : null;

            // retrieve alignment information from style object.
            m_includeAlign = style.IncludeAlignment;
            // Alignment is built from the whole style rather than from a child object, as
            // protection is below.
            m_alignment = m_includeAlign ? new ExcelAlignment(style) : null;

            // retrieve border information from style object.
            m_includeBorder = style.IncludeBorder;
            // Borders are wrapped only when the style includes them, using the style's Borders
            // collection.
            m_borders = m_includeBorder ? new ExcelBorders(style.Borders) : null;

            // retrieve interior information from style object.
            m_includePatterns = style.IncludePatterns;
            // The interior wrapper decides from the fill pattern whether to keep the colours or a
            // gradient.
            m_interior = m_includePatterns ? new ExcelInterior(style.Interior) : null;

            // retrieve protection information from style object.
            m_includeProtection = style.IncludeProtection;
            // Protection also reads the style directly, taking its locked and formula-hidden
            // settings.
            m_protection = m_includeProtection ? new ExcelProtection(style) : null;
        }
        #endregion

        #region Public properties

        /// <summary>
        /// <para>
        /// Name, represents the name of the style.
        /// </para>
        /// </summary>
        ///<remarks>
        /// The serialized form of name property is the 'Name' element. 
        /// </remarks>
        public string Name;

        /// <summary>
        /// <para>
        /// BaseStyleName, the name of the source style used to create the current style.
        /// </para>
        /// </summary>
        ///<remarks>
        /// The serialized form of BaseStyleName property is the 'BaseStyleName' element. 
        /// </remarks>
        public string BaseStyleName;

        /// <summary>
        /// <para>
        /// NumberFormat, the number format of the cell. On serialization of this object, this property 
        /// represents a child element of excelstyle. If the property is not null,
        /// then an element will be serialized.
        /// </para>
        /// </summary>
        ///<remarks>
        /// The serialized form has a nested element called 'numberFormat'. This whole
        /// element will not be serialized if the property is null. Otherwise, the value
        /// of numberFormat property is its value as a character-data child node. For example,
        /// numberFormat = "#,##0.0" => &lt;numberFormat&gt;#,##0.0&lt;/numberFormat&gt;.
        /// </remarks>
        public string NumberFormat
        {
            get
            {
                return m_numberFormat;
            }
            set
            {
                // Assigning the value also sets the include flag, so null excludes the number
                // format from the generated style and any other value includes it.
                m_numberFormat = value;
                // Keeping the flag in the setter lets a deserialized object, whose private flags
                // start false, switch a category on just by having that element present in the
                // XML.
                m_includeNumber = (m_numberFormat != null);
            }
        }

        /// <summary>
        /// <para>
        /// Alignment, the alignment of the object. On serialization of this object, 
        /// this property represents a child element of excelstyle. If the property 
        /// is not null, then an element will be serialized.
        /// </para>
        /// </summary>
        ///<remarks>
        /// The serialized form has a nested element called 'alignment'. This whole
        /// element will not be serialized if the property is null. The serialization
        /// of this element is dependent upon the ExcelAlignment object contained
        /// in it.
        /// </remarks>
        public ExcelAlignment Alignment
        {
            get
            {
                return m_alignment;
            }
            set
            {
                m_alignment = value;
                // Same rule as NumberFormat: assigning null excludes alignment when the style is
                // generated.
                m_includeAlign = (m_alignment != null);
            }
        }

        /// <summary>
        /// <para>
        /// Font, the font used for the text on the object. On serialization of 
        /// this object, this property represents a child element of excelstyle.
        /// If the property is not null, then an element will be serialized.
        /// </para>
        /// </summary>
        ///<remarks>
        /// The serialized form has a nested element called 'font'. This whole
        /// element will not be serialized if the property is null. The serialization
        /// of this element is dependent upon the ExcelFont object contained
        /// in it.
        /// </remarks>
        public ExcelFont Font
        {
            get
            {
                return m_font;
            }
            set
            {
                m_font = value;
                // Assigning null here switches IncludeFont off in the generated style.
                m_includeFont = (m_font != null);
            }
        }

        /// <summary>
        /// <para>
        /// Borders, the border object for the object. On serialization of 
        /// this object, this property represents a child element of excelstyle.
        /// If the property is not null, then an element will be serialized.
        /// </para>
        /// </summary>
        ///<remarks>
        /// The serialized form has a nested element called 'borders'. This whole
        /// element will not be serialized if the property is null. The serialization
        /// of this element is dependent upon the ExcelBorders object contained
        /// in it.
        /// </remarks>
        public ExcelBorders Borders
        {
            get
            {
                return m_borders;
            }
            set
            {
                m_borders = value;
                // Assigning null here switches IncludeBorder off in the generated style.
                m_includeBorder = (m_borders != null);
            }
        }

        /// <summary>
        /// <para>
        /// Interior, the interior object which represents the interior of the range object.
        /// On serialization of this object, this property represents a child element of 
        /// excelstyle. If the property is not null, then an element will be serialized.
        /// </para>
        /// </summary>
        ///<remarks>
        /// The serialized form has a nested element called 'interior'. This whole
        /// element will not be serialized if the property is null. The serialization
        /// of this element is dependent upon the ExcelInterior object contained
        /// in it.
        /// </remarks>
        public ExcelInterior Interior
        {
            get
            {
                return m_interior;
            }
            set
            {
                m_interior = value;
                // The interior's flag maps to the native IncludePatterns setting, which is the
                // name Excel uses for fill.
                m_includePatterns = (m_interior != null);
            }
        }

        /// <summary>
        /// <para>
        /// Protection, the protection object which represents the protection of the range object.
        /// On serialization of this object, this property represents a child element of 
        /// excelstyle. If the property is not null, then an element will be serialized.
        /// </para>
        /// </summary>
        ///<remarks>
        /// The serialized form has a nested element called 'protection'. This whole
        /// element will not be serialized if the property is null. The serialization
        /// of this element is dependent upon the ExcelProtection object contained
        /// in it.
        /// </remarks>
        public ExcelProtection Protection
        {
            get
            {
                return m_protection;
            }
            set
            {
                m_protection = value;
                // Assigning null here switches IncludeProtection off in the generated style.
                m_includeProtection = (m_protection != null);
            }
        }

        #endregion

        #region Private data members

        /// <summary>
        /// One include flag per category, mirroring the native style's Include properties. They are
        /// private, so XmlSerializer skips them and the XML carries only the category values, and
        /// the code here changes each one only together with its matching value field.
        /// </summary>
        private bool m_includeAlign;
        private bool m_includeBorder;
        private bool m_includeFont;
        private bool m_includeNumber;
        private bool m_includePatterns;
        private bool m_includeProtection;
        /// <summary>
        /// Category values; in the constructor and the setters, each one is set to null whenever
        /// its flag is false.
        /// </summary>
        private string m_numberFormat;
        private ExcelAlignment m_alignment;
        private ExcelFont m_font;
        private ExcelBorders m_borders;
        private ExcelInterior m_interior;
        private ExcelProtection m_protection;

        #endregion
		
		#region Internal methods
        /// <summary>
        /// <para>
        /// Internal helper method which encapsulates adding the style definition to
        /// the named style of the active workbook, creating that style if needed.
        /// </para>
        /// </summary>
        internal void GenerateNamedStyle()
        {
            // The style is looked up or created by Name before anything is written, and all six
            // categories are then written onto that same object. Each Include flag is written on
            // every call, so reusing an existing style switches off any category this object does
            // not carry instead of leaving the old setting in place.
            Style style = GetOrCreateNamedStyle(Name);

            // set whether number format is included in the style
            style.IncludeNumber = m_includeNumber;

            // apply number format property
            if (m_includeNumber)
            {
                // Example: a saved style with NumberFormat #,##0.0 sets IncludeNumber true and
                // then writes that format; with no NumberFormat element the flag is false and the
                // style's format is not written.
                style.NumberFormat = m_numberFormat;
            }

            // set whether font object is included in the style
            style.IncludeFont = m_includeFont;

            // apply font object of style
            if (m_includeFont)
            {
                // The font wrapper writes into the style's own Font object rather than replacing
                // it.
                m_font.Apply(style.Font);
            }

            // set whether alignment object is included in the style
            style.IncludeAlignment = m_includeAlign;

            // apply alignment object of the style
            if (m_includeAlign)
            {
                // Alignment and, further down, protection are applied to the style itself because
                // those settings live directly on Style.
                m_alignment.Apply(style);
            }

            // set whether border object is included in the style
            style.IncludeBorder = m_includeBorder;

            // apply border object of style
            if (m_includeBorder)
            {
                // Borders are applied through the style's Borders collection.
                m_borders.Apply(style.Borders);
            }

            // set whether interior object is included in the style
            style.IncludePatterns = m_includePatterns;

            // apply pattern object of style
            if (m_includePatterns)
            {
                // The interior writes its pattern and then either its gradient or its two colours
                // onto the style's Interior.
                m_interior.Apply(style.Interior);
            }

            // set whether protection object is included in the style
            style.IncludeProtection = m_includeProtection;

            // apply protection object of style
            if (m_includeProtection)
            {
                m_protection.Apply(style);
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// <para>
        /// Helper method that is used internally to retrieve or create an 
        /// Excel Style object.
        /// </para>
        /// </summary>
        /// <param name="name">
        /// A string value that represent the name of an existing style.
        /// </param>
        private static Style GetOrCreateNamedStyle(string name)
        {
            // The style always goes into the active workbook reached through
            // ExcelApplication.Instance, never into a workbook passed in.
            ExcelWorkbook workbook = ExcelApplication.Instance.ActiveWorkbook;

            // GetStyle is tried first, and AddNewStyle runs only when GetStyle returns null.
            return workbook.GetStyle(name) ?? workbook.AddNewStyle(name);
        }

        #endregion
    }
}
