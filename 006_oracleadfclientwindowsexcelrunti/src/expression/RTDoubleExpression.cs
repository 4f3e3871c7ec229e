/*
 * Runtime expression whose result is read as a double. Construction and evaluation come from
 * RTExpression, and the default value passed in is a double.
 */
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.runtime.worksheet;

namespace oracle.adf.client.windows.excel.runtime.expression
{
  /// <summary>
  /// Expression language for runtime.
  /// </summary>
  internal sealed class RTDoubleExpression : RTExpression
  {
    /// <summary>
    /// Construct RTDoubleExpression.
    /// </summary>
    /// <param name="runtimeWorksheet">runtime worksheet</param>
    /// <param name="owner">owner</param>
    /// <param name="expr">expression</param>
    /// <param name="defaultValue">default value</param>
    public RTDoubleExpression(RuntimeWorksheet runtimeWorksheet, object owner, DoubleExpression expr,
      double defaultValue) : base(runtimeWorksheet, owner, expr, defaultValue)
    {
    }

    /// <summary>
    /// Gets expression value.
    /// </summary>
    public double Value
    {
      // The cast unboxes, so it throws InvalidCastException unless EvaluatedValue holds a boxed
      // double; a boxed int such as 3 fails.
      get { return (double)EvaluatedValue; }
    }
  }
}
