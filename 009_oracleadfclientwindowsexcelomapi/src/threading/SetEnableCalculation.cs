/*
 * A queued worksheet change that turns Excel's recalculation for one sheet on or off, using the
 * flag stored when the change was created.
 */
using Excel = Microsoft.Office.Interop.Excel;
using oracle.adf.client.windows.common.logging;

namespace oracle.adf.client.windows.excel.om.api.threading
{
  internal sealed class SetEnableCalculation : WorksheetChange
  {
    internal SetEnableCalculation(ExcelWorksheet sheet, bool value) : base(sheet)
    {
      EnableCalculation = value;
    }

    bool EnableCalculation;

    internal override void ApplyChange()
    {
      InteropWorksheet.EnableCalculation = EnableCalculation;
    }
  }
}
