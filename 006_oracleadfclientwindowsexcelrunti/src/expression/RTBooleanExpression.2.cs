/*
 * Runtime expression whose result is read as a bool. Construction and evaluation come from
 * RTExpression, and the default value passed in is a bool.
 */
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.runtime.worksheet;

namespace oracle.adf.client.windows.excel.runtime.expression
{
  /// <summary>
  /// Expression language for runtime.
  /// </summary>
  internal sealed class RTBooleanExpression : RTExpression
  {
    /// <summary>
    /// Construct RTBooleanExpression.
    /// </summary>
    /// <param name="runtimeWorksheet">runtime worksheet</param>
    /// <param name="owner">owner</param>
    /// <param name="expression">expression</param>
    /// <param name="defaultValue">default value</param>
    public RTBooleanExpression(RuntimeWorksheet runtimeWorksheet, object owner,
      BooleanExpression expression, bool defaultValue) : base(runtimeWorksheet, owner, expression, defaultValue)
    {
    }

    /// <summary>
    /// Gets boolean value.
    /// </summary>
    public bool Value
    {
      // The cast unboxes, so it throws InvalidCastException unless EvaluatedValue holds a boxed
      // bool; for example, the string "true" fails.
      get { return (bool)EvaluatedValue; }
    }
  }
}
