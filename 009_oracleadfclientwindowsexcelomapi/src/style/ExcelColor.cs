/*
 * Stores a colour in a serializable form that records whether it is none, automatic or an RGB
 * value, and sets it back on an Excel object by reflection. The constructor chooses the type from
 * the colour index. Only the RGB case fills ColorValues, whose nested class splits Excel's integer
 * into red, green and blue bytes for XML attributes.
 */
using System;
using System.Xml.Serialization;
using System.Drawing;
using Excel = Microsoft.Office.Interop.Excel;

namespace oracle.adf.client.windows.excel.om.api.style
{
    [Serializable]
    public class ExcelColor
    {
        [Serializable]
        public class RGBColor
        {
            [XmlAttribute("red")]
            public byte Red = 0;
            [XmlAttribute("green")]
            public byte Green = 0;
            [XmlAttribute("blue")]
            public byte Blue = 0;

            private RGBColor()
            {
            }

            internal RGBColor(Int32 excelColorValue)
            {
                ParseExcelColorValue(excelColorValue);
            }

            [XmlIgnore]
            internal Int32 ExcelColorValue
            {
                get { return Color.FromArgb(Blue, Green, Red).ToArgb(); }
            }

            /// <summary>
            /// Excel keeps red in the lowest byte, while Color.FromArgb(int) reports that byte as
            /// B, so the channels are swapped back. For example, 0xFFF5EFEB yields Red 235, Green
            /// 239 and Blue 245. ExcelColorValue rebuilds the same integer that
            /// DefaultStyleUtils.GetExcelColorValue produces.
            /// </summary>
            private void ParseExcelColorValue(Int32 excelColorValue)
            {
                Color color = Color.FromArgb(excelColorValue);
                Red = (byte)color.B;
                Green = (byte)color.G;
                Blue = (byte)color.R;
            }
        }

        [XmlAttribute("type")]
        public ExcelColorType Type = ExcelColorType.RGB;
        public RGBColor ColorValues;

        [XmlIgnore]
        internal static readonly ExcelColor None = new ExcelColor(0, Excel.XlColorIndex.xlColorIndexNone);

        private ExcelColor()
        {
        }

        /// <summary>
        /// None and Automatic return before ColorValues is created, so it stays null for them; any
        /// other index keeps the default RGB type. Convert.ToInt32 accepts the boxed number
        /// whatever numeric type it holds.
        /// </summary>
        internal ExcelColor(Object excelColorValue, object excelColorIndex)
        {
            Excel.XlColorIndex colorIndex = (Excel.XlColorIndex)excelColorIndex;

            if (colorIndex == Excel.XlColorIndex.xlColorIndexNone)
            {
                Type = ExcelColorType.None;
                return;
            }

            if (colorIndex == Excel.XlColorIndex.xlColorIndexAutomatic)
            {
                Type = ExcelColorType.Automatic;
                return;
            }

            ColorValues = new RGBColor(Convert.ToInt32(excelColorValue));
        }

        internal ExcelColor(Object excelColorValue)
        {
            ColorValues = new RGBColor(Convert.ToInt32(excelColorValue));
        }

        /// <summary>
        /// propertyName names the RGB property, for example "Color" on Excel.Border. For None and
        /// Automatic, the matching "ColorIndex" property is set to the index constant instead, so
        /// one method serves any object with that pair of properties.
        /// </summary>
        internal void Apply(Type targetType, object stylePart, string propertyName)
        {
            if (Type == ExcelColorType.None)
            {
                System.Reflection.MethodInfo setMethod = targetType.GetProperty(propertyName + "Index").GetSetMethod();
                setMethod.Invoke(stylePart, new object[] { Excel.XlColorIndex.xlColorIndexNone });
                return;
            }

            if (Type == ExcelColorType.Automatic)
            {
                System.Reflection.MethodInfo setMethod = targetType.GetProperty(propertyName + "Index").GetSetMethod();
                setMethod.Invoke(stylePart, new object[] { Excel.XlColorIndex.xlColorIndexAutomatic });
                return;
            }

            System.Reflection.MethodInfo setMethods = targetType.GetProperty(propertyName).GetSetMethod();
            setMethods.Invoke(stylePart, new object[] { ColorValues.ExcelColorValue });
        }
    }
}
