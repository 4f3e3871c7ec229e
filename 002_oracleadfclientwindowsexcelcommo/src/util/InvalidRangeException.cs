/*
 * Defines an exception whose message wraps the given cause in a fixed sentence, so "A1:B" gives
 * "Invalid two-dimensional range: A1:B".
 */
using System;
using System.Windows.Forms;

using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.res;

namespace oracle.adf.client.windows.excel.common.util
{
  /// <summary>
  /// Exception to be thrown when invalid two-dimensional range is encountered.  Used to track
  ///   error when saving Excel workbook.
  /// </summary>
  class InvalidRangeException : Exception
  {
    private static readonly string message = "Invalid two-dimensional range: {0}";

    public InvalidRangeException(String cause)
      : base(String.Format(message, cause))
    {
    }
  }

}
