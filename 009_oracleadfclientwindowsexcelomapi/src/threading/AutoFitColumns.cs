/*
 * A queued range change that auto-fits the width of every column the range spans.
 */
namespace oracle.adf.client.windows.excel.om.api.threading
{
  internal sealed class AutoFitColumns : RangeChange
  {
    internal AutoFitColumns(ExcelRange range) : base(range)
    {
    }

    internal override void ApplyChange()
    {
      InteropRange.Columns.AutoFit();
    }
  }
}
