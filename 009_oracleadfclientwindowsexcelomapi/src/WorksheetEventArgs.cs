/*
 * Event data for a single worksheet. It rejects null and stores the worksheet in the Worksheet
 * property inherited from SheetEventArgs.
 */
using System;
using Microsoft.Office.Interop.Excel;

namespace oracle.adf.client.windows.excel.om.api
{
  public sealed class WorksheetEventArgs : SheetEventArgs
  {
    internal WorksheetEventArgs(ExcelWorksheet worksheet)
      : base()
    {
      if (worksheet == null)
        throw new ArgumentNullException("worksheet");

      Worksheet = worksheet;
    }
  }
}
