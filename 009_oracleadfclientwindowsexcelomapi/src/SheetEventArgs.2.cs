/*
 * Event arguments that carry an optional worksheet. IsWorksheetEvent is true exactly when
 * Worksheet was set, and the internal constructor and setter mean only this assembly creates and
 * fills them.
 */
using System;
// PublicAPI
namespace oracle.adf.client.windows.excel.om.api
{
  /// <summary>
  /// Event arguments for <see cref="ExcelWorksheet"/> events.
  /// </summary>
  public class SheetEventArgs : EventArgs
  {
    /// <summary>
    /// Returns the worksheet associated with <see cref="ExcelWorksheet"/> events. This value is null for <see cref="ExcelWorkbook"/> events.
    /// </summary>
    public ExcelWorksheet Worksheet { get; internal set; }

    /// <summary>
    /// Indicates whether the instance refers to an <see cref="ExcelWorksheet"/> event.
    /// </summary>
    public bool IsWorksheetEvent
    {
      get { return Worksheet != null; }
    }

    internal SheetEventArgs() { }
  }
}
