/*
 * Carries the workbook an event is about, plus a Cancel flag that the internal constructor seeds
 * and handlers can change.
 */
namespace oracle.adf.client.windows.excel.om.api
{
    public sealed class CancelWorkbookEventArgs : WorkbookEventArgs
    {
        internal CancelWorkbookEventArgs(ExcelWorkbook workbook, bool cancel) : base(workbook)
        {
            Cancel = cancel;
        }

        public bool Cancel { get; set; }
    }
}
