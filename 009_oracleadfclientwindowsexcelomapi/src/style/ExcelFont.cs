/*
 * Copies the attributes of a native Excel font into public fields that XmlSerializer can write and
 * read, and later writes them onto another native font. The internal constructor reads every
 * attribute from a live Font. The private parameterless constructor leaves the fields at their
 * defaults for deserialization, where the boolean fields map to XML attributes and the rest map to
 * elements. Apply then pushes every field back onto a target Font, so a font that has been through
 * serialization is restored property by property. Colour is held in an ExcelColor, the same colour
 * type the interior and gradient classes use to capture and apply their colours.
 */
using System;
using System.Xml.Serialization;
using Microsoft.Office.Interop.Excel;
using Font = Microsoft.Office.Interop.Excel.Font;

namespace oracle.adf.client.windows.excel.om.api.style
{
    /// <summary>
    /// <para>
    /// ExcelFont is the xml serializable equivalent of the native Font object. The background 
    /// colour of the cell can be controlled using ExcelInterior object. Font to be used for the cell can
    /// be specified using ExcelFont which encapsulates various font attributes including the name of the 
    /// font, its size, colour etc.
    /// </para>
    /// </summary>
    [Serializable]
    public sealed class ExcelFont
    {
        #region Private constructors

        /// <summary>
        /// <para>
        /// Helper constructor used by xml deserialization engine, to construct an instance of 
        /// ExcelFont from its serialized form.
        /// </para>
        /// </summary>
        private ExcelFont()
        {
        }

        #endregion

        #region Internal constructors

        /// <summary>
        /// <para>
        /// Internal constructor used to create an instance of ExcelFont from the 
        /// native Font object.
        /// </para>
        /// </summary>
        /// <param name="font">
        /// An instance of native Font object to initialize new instance of ExcelFont.
        /// </param>
        internal ExcelFont(Font font)
        {
            // download all the font properties here.
            Name = font.Name as string;
            // The native Size comes back untyped, so it is cast to double to fit the field; Name
            // just above uses as string, which leaves Name null instead of throwing when the
            // native value is not a string.
            Size = (double)font.Size;

            // Both the exact colour value and the colour index are handed to ExcelColor, which
            // keeps them together as one serializable colour.
            Color = new ExcelColor(font.Color, font.ColorIndex);

            // The flags are copied one to one into bool fields, and each one is written as the XML
            // attribute named in its declaration; for example, a bold font serializes with
            // bold="true".
            Bold = font.Bold;
            Italic = font.Italic;
            OutlineFont = font.OutlineFont;
            Shadow = font.Shadow;
            Strikethrough = font.Strikethrough;
            Subscript = font.Subscript;
            Superscript = font.Superscript;
            // The underline style is read untyped and cast to the XlUnderlineStyle enum, so
            // XmlSerializer writes it as the enum member name rather than as a number.
            Underline = (XlUnderlineStyle)font.Underline;
        }
        #endregion

        #region Public properties

        /// <summary>
        /// <para>
        /// Name represent the name of the font (such as Arial). On serialization of this
        /// object, the serialized form will contain an xml element 'Name', which 
        /// will represent this property. 
        /// </para>
        /// </summary>
        public string Name;

        /// <summary>
        /// <para>
        /// Size represent the size of the font. On serialization of this
        /// object, the serialized form will contain an xml element 'Size', which 
        /// will represent this property. 
        /// </para>
        /// </summary>
        public double Size;

        /// <summary>
        /// <para>
        /// Color represent the color of the font. This property reference the serializable
        /// version of the .NET Color object. On serialization of this object, the serialized form will 
        /// contain an xml element 'Color', which will be a serialized form of the referent ExcelColor object.
        /// </para>
        /// </summary>
        public ExcelColor Color;

        /// <summary>
        /// <para>
        /// Bold specifies whether the font is embolden or not. On serialization of this
        /// object, the serialized form will contain an xml attribute 'bold', which 
        /// will represent this property. 
        /// </para>
        /// </summary>
        [XmlAttribute("bold")]
        public bool Bold;

        /// <summary>
        /// <para>
        /// Italic specifies whether the font is italicised or not. On serialization of this
        /// object, the serialized form will contain an xml attribute 'italic', which 
        /// will represent this property. 
        /// </para>
        /// </summary>
        [XmlAttribute("italic")]
        public bool Italic;

        /// <summary>
        /// <para>
        /// Outline, whether outline formatting is used. On serialization of this
        /// object, the serialized form will contain an xml attribute 'outline', which 
        /// will represent this property. 
        /// </para>
        /// </summary>
        [XmlAttribute("outline")]
        public bool OutlineFont;

        /// <summary>
        /// <para>
        /// Shadow, whether shadow formatting is used. On serialization of this
        /// object, the serialized form will contain an xml attribute 'shadow', which 
        /// will represent this property. 
        /// </para>
        /// </summary>
        [XmlAttribute("shadow")]
        public bool Shadow;

        /// <summary>
        /// <para>
        /// Strikthrough, whether strikethrough formatting is used. On serialization of this
        /// object, the serialized form will contain an xml attribute 'strikethrough', which 
        /// will represent this property. 
        /// </para>
        /// </summary>
        [XmlAttribute("strikethrough")]
        public bool Strikethrough;

        /// <summary>
        /// <para>
        /// Subscript, whether subscript formatting is used. On serialization of this
        /// object, the serialized form will contain an xml attribute 'subscript', which 
        /// will represent this property. 
        /// </para>
        /// </summary>
        [XmlAttribute("subscript")]
        public bool Subscript;

        /// <summary>
        /// <para>
        /// Superscript, whether superscript formatting is used. On serialization of this
        /// object, the serialized form will contain an xml attribute 'superscript', which 
        /// will represent this property. 
        /// </para>
        /// </summary>
        [XmlAttribute("superscript")]
        public bool Superscript;

        /// <summary>
        /// <para>
        /// Underline, type of underline formatting for the font.
        /// </para>
        /// </summary>
        public XlUnderlineStyle Underline = XlUnderlineStyle.xlUnderlineStyleNone;

        #endregion

        #region Internal methods

        /// <summary>
        /// <para>
        /// Internal helper method which encapsulates adding the font definition to 
        /// provided Microsoft.Office.Interop.Excel.Font.
        /// </para>
        /// </summary>
        /// <param name="font">
        /// An instance of native Font object to which the serializable font object currently
        /// referenced by this object will be applied.
        /// </param>
        internal void Apply(Font font)
        {
            // Every field is assigned without a condition, so the target font ends up with exactly
            // the values held here, including any defaults the deserializer left for elements
            // missing from the XML.
            font.Name = Name;
            // After the size, the colour is applied; a null Color, as after XML with no Color
            // element, falls back to ExcelColor.None, and the colour object receives the Font type
            // and the property name Color, the same call shape ExcelInterior uses for its Color
            // and PatternColor.
            font.Size = Size;

            (Color ?? ExcelColor.None).Apply(typeof(Font), font, "Color");

            // The remaining flags are copied straight across in the same order in which the
            // constructor read them.
            font.Bold = Bold;
            font.Italic = Italic;
            font.OutlineFont = OutlineFont;
            font.Shadow = Shadow;
            font.Strikethrough = Strikethrough;
            font.Subscript = Subscript;
            font.Superscript = Superscript;
            // Underline is written last; an object deserialized without an Underline element
            // writes xlUnderlineStyleNone, the default set in the field declaration.
            font.Underline = Underline;
        }
        #endregion
    }
}
