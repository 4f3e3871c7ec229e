/*
 * Shared base for the sheet validation helpers that draws the one fixed error border (set color
 * value, medium weight, continuous line) around invalid cells.
 */
using oracle.adf.client.windows.excel.om.api;

namespace oracle.adf.client.windows.excel.runtime.validation
{
  /// <summary>
  /// This is a base class for validator helper classes. It provides a 
  /// number of helper functions that may be reused between concrete validator
  /// helper implementations.
  /// </summary>
  internal abstract class DataValidationHelper
  {
    private static int ErrorBorderColor = -16776961;
    private static ExcelLineStyle ErrorLineStyle = ExcelLineStyle.CONTINUOUS;
    private static ExcelBorderWeight ErrorBorderWeight = ExcelBorderWeight.MEDIUM;

    protected static void ApplyErrorBorder(ExcelRange range)
    {
      range.ApplyBorder(ErrorBorderColor, ErrorBorderWeight, ErrorLineStyle);
    }
  }
}
