/*
 * A queued worksheet change that protects the sheet's cell contents. It still allows formatting,
 * inserting and deleting rows, filtering and pivot tables. Inserting and deleting columns follow
 * the flag given at creation.
 */
using System.Reflection;
using Excel = Microsoft.Office.Interop.Excel;

namespace oracle.adf.client.windows.excel.om.api.threading
{
  internal sealed class Protect : WorksheetChange
  {
    private string m_password;
    private bool m_allowColumnInsertDelete;
    internal Protect(ExcelWorksheet sheet, string password, bool allowColumnInsertDelete) : base(sheet)
    {
      m_password = password;
      m_allowColumnInsertDelete = allowColumnInsertDelete;
    }

    internal override void ApplyChange()
    {
      object missing = System.Type.Missing;
      // A null or empty password is passed as Type.Missing, so the sheet is then protected without
      // a password.
      object password = string.IsNullOrEmpty(m_password) ? missing : m_password;
      // The arguments are positional in Excel's Protect order, so each inline name must stay
      // matched to its slot.
      InteropWorksheet.Protect(password,
               false /*drawingObjects*/,
               true /*contents*/,
               false /*scenarios*/,
               false /*userInterfaceOnly*/,
               true /*allowFormattingCells*/,
               true /*allowFormattingColumns*/,
               true /*allowFormattingRows*/,
               m_allowColumnInsertDelete /* allowInsertingColumns */,
               true /*allowInsertingRows*/,
               false /*allowInsertingHyperlinks*/,
               m_allowColumnInsertDelete /*allowDeletingColumns*/,
               true /*allowDeletingRows*/,
               false /*allowSorting*/,
               true /*allowFiltering*/,
               true /*allowUsingPivotTables*/);
    }
  }
}
