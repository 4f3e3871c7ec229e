/*
 * Event arguments naming the workbook an event targets; the workbook is fixed at construction and
 * cannot be changed afterwards.
 */
using System;

// PublicAPI
namespace oracle.adf.client.windows.excel.om.api
{
  /// <summary>
  /// Event arguments for <see cref="ExcelWorkbook"/> events.
  /// </summary>
  public class WorkbookEventArgs : EventArgs
  {
    /// <summary>
    /// Constructs an instance of WorkbookEventArgs.
    /// </summary>
    /// <param name="workbook">Target <see cref="ExcelWorkbook"/></param>
    public WorkbookEventArgs(ExcelWorkbook workbook)
    {
      Workbook = workbook;
    }

    /// <summary>
    /// Returns the instance of <see cref="ExcelWorkbook"/> which is the target of the event.
    /// </summary>
    public ExcelWorkbook Workbook { get; private set; }

    /// <summary>
    /// Returns the string representation of this instance of WorkbookEventArgs.
    /// </summary>
    /// <returns>String representation</returns>
    public override string ToString()
    {
      // A null workbook yields just the label, since string concatenation treats null as empty.
      return "Workbook: " + Workbook;
    }
  }
}
