/*
 * Clears only the values and formulas of the range and keeps its formats. It is never deferred.
 */
namespace oracle.adf.client.windows.excel.om.api.threading
{
  internal sealed class ClearContents : RangeChange
  {
    internal ClearContents(ExcelRange range) : base(range)
    {
    }
    
    protected override bool CanDefer
    {
      get { return false; }
    }
    
    internal override void ApplyChange()
    {
      InteropRange.ClearContents();
    }
  }
}
