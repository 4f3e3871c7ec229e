/*
 * Clears both contents and formatting of the range. It is never deferred, so any queued changes
 * are applied with it.
 */
namespace oracle.adf.client.windows.excel.om.api.threading
{
  internal sealed class Clear : RangeChange
  {
    internal Clear(ExcelRange range) : base(range)
    {
    }
    
    protected override bool CanDefer
    {
      get { return false; }
    }

    internal override void ApplyChange()
    {
      InteropRange.Clear();
    }
  }
}
