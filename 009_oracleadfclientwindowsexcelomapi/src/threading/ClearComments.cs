/*
 * Removes all comments from the range. It is never deferred, so it is applied together with any
 * changes already queued.
 */
namespace oracle.adf.client.windows.excel.om.api.threading
{
  internal sealed class ClearComments : RangeChange
  {
    internal ClearComments(ExcelRange range) : base(range)
    {
    }
    
    protected override bool CanDefer
    {
      get { return false; }
    }

    internal override void ApplyChange()
    {
      InteropRange.ClearComments();
    }
  }
}
