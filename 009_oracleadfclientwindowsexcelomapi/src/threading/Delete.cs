/*
 * Deletes the range's cells, shifting the remaining cells in the given direction. It is never
 * deferred, and cached interop information is invalidated because cell positions change.
 */
namespace oracle.adf.client.windows.excel.om.api.threading
{
  internal sealed class Delete : RangeChange
  {
    private ExcelDeleteShiftDirection ShiftDirection;

    internal Delete(ExcelRange range, ExcelDeleteShiftDirection shiftDirection) : base(range)
    {
      ShiftDirection = shiftDirection;
    }

    protected override bool CanDefer
    {
      get { return false; }
    }

    internal override void ApplyChange()
    {
      InteropRange.Delete(ExcelEnumHelper.ConvertDeleteShift(ShiftDirection));
      ExcelInteropWrapper.InvalidateCachedInfo();
    }
  }
}
