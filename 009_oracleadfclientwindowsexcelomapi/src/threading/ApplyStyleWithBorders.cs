/*
 * Clears every border line on the range, then applies the named style only when a style name was
 * given.
 */
using Excel = Microsoft.Office.Interop.Excel;

namespace oracle.adf.client.windows.excel.om.api.threading
{
  internal sealed class ApplyStyleWithBorders : ApplyStyle
  {
    internal ApplyStyleWithBorders(ExcelRange range, string styleName) : base(range, styleName)
    {
    }

    internal override void ApplyChange()
    {
      InteropRange.Borders.LineStyle = Excel.XlLineStyle.xlLineStyleNone;
      if (StyleName != null)
        base.ApplyChange();
    }
  }
}
