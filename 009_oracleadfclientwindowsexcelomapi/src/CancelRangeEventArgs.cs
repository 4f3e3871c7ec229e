/*
 * Carries the range an event is about, plus a Cancel flag that the internal constructor seeds and
 * handlers can change.
 */
namespace oracle.adf.client.windows.excel.om.api
{
    public sealed class CancelRangeEventArgs : RangeEventArgs
    {
        internal CancelRangeEventArgs(ExcelRange target, bool cancel) : base(target)
        {
            Cancel = cancel;
        }

        public bool Cancel { get; set; }
    }
}
