/*
 * A queued range change that applies a workbook style by name; a name that does not resolve is
 * logged and skipped.
 */
using Excel = Microsoft.Office.Interop.Excel;
using oracle.adf.client.windows.common.logging;

namespace oracle.adf.client.windows.excel.om.api.threading
{
  internal class ApplyStyle : RangeChange
  {
    internal ApplyStyle(ExcelRange range, string styleName) : base(range)
    {
      StyleName = styleName;
    }

    protected string StyleName { get; private set; }

    internal override void ApplyChange()
    {
      Excel.Style interopStyle = this.Workbook.GetStyle(StyleName);
      if (interopStyle == null)
      {
        Logger.CommonLogger.LogVerbose("style not found: {0}", this.StyleName);
        return;
      }
      
      // The style is assigned while the target sheet is active, through the worksheet's own
      // helper.
      this.Worksheet.InvokeWithWorksheetActive(
        delegate()
        {
          this.InteropRange.Style = interopStyle;
        }
      );
    }
  }
}
