/*
 * A queued range change that erases one border edge, chosen by the stored index, by setting its
 * line style to none.
 */
using Excel = Microsoft.Office.Interop.Excel;

namespace oracle.adf.client.windows.excel.om.api.threading
{
  internal sealed class RemoveBorder : RangeChange
  {
    private Excel.XlBordersIndex BorderIndex;

    internal RemoveBorder(ExcelRange range, Excel.XlBordersIndex borderIndex) : base(range)
    {
      BorderIndex = borderIndex;
    }

    internal override void ApplyChange()
    {
      InteropRange.Borders[BorderIndex].LineStyle = Excel.XlLineStyle.xlLineStyleNone;
    }
  }
}
