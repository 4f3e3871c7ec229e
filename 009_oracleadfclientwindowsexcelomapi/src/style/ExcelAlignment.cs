/*
 * Keeps a serializable snapshot of a style's alignment. The internal constructor reads five
 * alignment settings from an Excel.Style, and Apply writes the same five onto another style. The
 * field initialisers hold Excel's usual defaults; they remain only when an instance is made
 * without reading a style.
 */
using System;
using Excel = Microsoft.Office.Interop.Excel;

namespace oracle.adf.client.windows.excel.om.api.style
{
    [Serializable]
    public sealed class ExcelAlignment
    {
        public Excel.XlOrientation Orientation = Excel.XlOrientation.xlHorizontal;
        public Excel.XlHAlign Horizontal = Excel.XlHAlign.xlHAlignGeneral;
        public Excel.XlVAlign Vertical = Excel.XlVAlign.xlVAlignBottom;
        public bool ShrinkToFit = false;
        public bool WrapText = false;

        private ExcelAlignment()
        {
        }

        internal ExcelAlignment(Excel.Style style)
        {
            Horizontal = style.HorizontalAlignment;
            Vertical = style.VerticalAlignment;
            WrapText = style.WrapText;
            ShrinkToFit = style.ShrinkToFit;
            Orientation = style.Orientation;
        }

        internal void Apply(Excel.Style style)
        {
            style.HorizontalAlignment = Horizontal;
            style.VerticalAlignment = Vertical;
            style.WrapText = WrapText;
            style.ShrinkToFit = ShrinkToFit;
            style.Orientation = Orientation;
        }
    }
}
