/*
 * Evaluates worksheet expression parts. The only supported syntax is WorksheetErrors, which yields
 * the label of the worksheet's ErrorsComponents, reached through the parent RTExpression. Other
 * part types or syntaxes return false with a formatted warning in retVal.
 */
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.excel.runtime.res;

namespace oracle.adf.client.windows.excel.runtime.expression
{
  /// <summary>
  /// Handles worksheet-related expression parts.
  /// </summary>
  internal sealed class RTExpressionPartWorksheet : RTExpressionPart
  {
    /// <summary>
    /// Construct RTExpressionPartWorksheet.
    /// </summary>
    /// <param name="copy"></param>
    public RTExpressionPartWorksheet(common.expression.ExpressionPart copy) : base(copy)
    {
    }

    /// <summary>
    /// Evaluate this expression part value.
    /// </summary>
    /// <param name="retVal">out evaluated value</param>
    /// <returns>true if evaluated otherwise false</returns>
    public override bool EvaluateValue(out object retVal)
    {
      retVal = null;
      if (Type != PartType.Worksheet)
      {
        retVal = StringHelper.SafeFormat(RTResources.MsgWarningInvalidWorksheetExpressionPart, Value);
        return false;
      }

      if (Syntax == SyntaxType.WorksheetErrors)
      {
        return EvaluateWorksheetErrors(out retVal);
      }

      retVal = StringHelper.SafeFormat(RTResources.MsgWarningInvalidWorksheetExpressionPart, Value);
      return false;
    }

    private bool EvaluateWorksheetErrors(out object retVal)
    {
      retVal = null;
      // Without an RTExpression parent there is no worksheet to read errors from.
      if (Parent is not RTExpression rtExp)
      {
        retVal = StringHelper.SafeFormat(RTResources.MsgWarningInvalidWorksheetExpressionPart, Value);
        return false;
      }

      string errors = rtExp.RuntimeWorksheet.ErrorsComponents.Label;
      // A null label becomes an empty string, so this always succeeds once the parent is found.
      retVal = errors == null ? string.Empty : errors;
      return true;
    }
  }
}
