/*
 * Selects the range. Like activation it is never deferred, so queued changes are flushed with it.
 */
namespace oracle.adf.client.windows.excel.om.api.threading
{
  internal sealed class Select : RangeChange
  {
    internal Select(ExcelRange range) : base(range)
    {
    }

    protected override bool CanDefer
    {
      get { return false; }
    }

    internal override void ApplyChange()
    {
      InteropRange.Select();
    }
  }
}
