/*
 * A queued range change that sets colour, weight and line style on all borders of the range at
 * once.
 */
using Excel = Microsoft.Office.Interop.Excel;

namespace oracle.adf.client.windows.excel.om.api.threading
{
  internal sealed class ApplyBorder : RangeChange
  {
    internal ApplyBorder(ExcelRange range, int color, ExcelBorderWeight weight, ExcelLineStyle lineStyle) : base(range)
    {
      Color = color;
      BorderWeight = weight;
      LineStyle = lineStyle;
    }

    int Color;
    ExcelBorderWeight BorderWeight;
    ExcelLineStyle LineStyle;

    internal override void ApplyChange()
    {
      Excel.Borders borders = InteropRange.Borders;
      borders.Color = Color;
      // The wrapper enums are cast directly to the interop ones, so their numeric values must stay
      // aligned.
      borders.Weight = (Excel.XlBorderWeight)BorderWeight;
      borders.LineStyle = (Excel.XlLineStyle)LineStyle;
    }
  }
}
