/*
 * Activates the range. CanDefer is false, so on the thread worksheet it is queued and then flushed
 * at once.
 */
namespace oracle.adf.client.windows.excel.om.api.threading
{
  internal sealed class ActivateRange : RangeChange
  {
    internal ActivateRange(ExcelRange range) : base(range)
    {
    }
    
    protected override bool CanDefer
    {
      get { return false; }
    }

    internal override void ApplyChange()
    {
      this.InteropRange.Activate();
    }
  }
}
