/*
 * Worksheet event arguments whose constructor requires a non-null sheet, so IsWorksheetEvent is
 * always true for them.
 */
using System;

// PublicAPI
namespace oracle.adf.client.windows.excel.om.api
{
  /// <summary>
  /// Event arguments for <see cref="ExcelWorksheet"/> events.
  /// </summary>
  public sealed class WorksheetEventArgs : SheetEventArgs
  {
    internal WorksheetEventArgs(ExcelWorksheet worksheet)
    {
      if (worksheet == null)
      {
        throw new ArgumentNullException("worksheet");
      }

      Worksheet = worksheet;
    }
  }
}
