/*
 * Writes a raw value through Value2. LockUI is false, so off the main thread the write is retried
 * while Excel is busy, without disabling user interaction.
 */
namespace oracle.adf.client.windows.excel.om.api.threading
{
  internal sealed class SetValue2 : RangeChange
  {
    private object Value;

    internal SetValue2(ExcelRange range, object value) : base(range)
    {
      Value = value;
    }

    protected override bool LockUI
    {
      get { return false; }
    }

    internal override void ApplyChange()
    {
      InteropRange.Value2 = Value;
    }
  }
}
