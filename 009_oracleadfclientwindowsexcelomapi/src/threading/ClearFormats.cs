/*
 * Clears only the formatting of the range and leaves its values in place. Like the other clears,
 * it is never deferred.
 */
namespace oracle.adf.client.windows.excel.om.api.threading
{
  internal sealed class ClearFormats : RangeChange
  {
    internal ClearFormats(ExcelRange range) : base(range)
    {
    }
    
    protected override bool CanDefer
    {
      get { return false; }
    }

    internal override void ApplyChange()
    {
      InteropRange.ClearFormats();
    }
  }
}
