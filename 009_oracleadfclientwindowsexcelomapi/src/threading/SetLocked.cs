/*
 * Sets the Locked flag on the range's cells, which only takes effect while the sheet is protected.
 */
namespace oracle.adf.client.windows.excel.om.api.threading
{
  internal sealed class SetLocked : RangeChange
  {
    private bool Locked;

    internal SetLocked(ExcelRange range, bool locked) : base(range)
    {
      Locked = locked;
    }

    internal override void ApplyChange()
    {
      InteropRange.Locked = Locked;
    }
  }
}
