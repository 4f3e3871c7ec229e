/*
 * Reverses disabled edits. If a password is stored, it is cleared; then, with screen updating off,
 * the sheet's selection setting is restored and both the sheet and the workbook structure are
 * unprotected.
 */
using Excel = Microsoft.Office.Interop.Excel;

namespace oracle.adf.client.windows.excel.om.api.threading
{
  internal sealed class EnableEdits : WorksheetChange
  {
    internal EnableEdits(ExcelWorksheet sheet) : base(sheet)
    {
    }

    internal override void ApplyChange()
    {
      string passwordToUse = this.Worksheet.DisableEditsPassword;
      // No stored password means edits are already enabled, so nothing is done.
      if (passwordToUse == null)
        return;

      this.Worksheet.DisableEditsPassword = null;
      this.Application.InvokeWithNoScreenUpdating(
        delegate()
        {
          this.InteropWorksheet.EnableSelection = this.Worksheet.EnableSelection;
          this.InteropWorksheet.Unprotect(passwordToUse);

          this.Workbook.UnprotectStructure();
        }
      );
    }
  }
}
