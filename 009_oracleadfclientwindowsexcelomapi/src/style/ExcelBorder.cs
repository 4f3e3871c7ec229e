/*
 * Keeps a serializable copy of one border edge: the constructor reads colour, line style and
 * weight from an Excel.Border, and Apply writes them back onto another.
 */
using System;
using Excel = Microsoft.Office.Interop.Excel;

namespace oracle.adf.client.windows.excel.om.api.style
{
    [Serializable]
    public class ExcelBorder
    {
        public Excel.XlLineStyle LineStyle = Excel.XlLineStyle.xlLineStyleNone;
        public Excel.XlBorderWeight Weight = Excel.XlBorderWeight.xlThin;
        public ExcelColor Color;

        private ExcelBorder()
        {
        }

        internal ExcelBorder(Excel.Border border)
        {
            Color = new ExcelColor(border.Color, border.ColorIndex);
            LineStyle = (Excel.XlLineStyle)border.LineStyle;
            Weight = (Excel.XlBorderWeight)border.Weight;
        }

        /// <summary>
        /// A null Color is applied as ExcelColor.None, which sets the edge's colour index to none
        /// instead of failing on a null reference.
        /// </summary>
        internal void Apply(Excel.Border border)
        {
            border.Weight = Weight;
            (Color == null ? ExcelColor.None : Color).Apply(typeof(Excel.Border), border, "Color");
            border.LineStyle = LineStyle;
        }
    }
}
