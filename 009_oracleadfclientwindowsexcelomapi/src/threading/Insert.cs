/*
 * Inserts cells at the range, shifting neighbouring cells in the given direction. It is never
 * deferred, and cached interop information is invalidated afterwards because existing cells move.
 */
namespace oracle.adf.client.windows.excel.om.api.threading
{
  internal sealed class Insert : RangeChange
  {
    private ExcelInsertShiftDirection ShiftDirection;

    internal Insert(ExcelRange range, ExcelInsertShiftDirection shiftDirection) : base(range)
    {
      ShiftDirection = shiftDirection;
    }
    
    protected override bool CanDefer
    {
      get { return false; }
    }

    internal override void ApplyChange()
    {
      InteropRange.Insert(ExcelEnumHelper.ConvertInsertShift(ShiftDirection), System.Type.Missing);
      ExcelInteropWrapper.InvalidateCachedInfo();
    }
  }
}
