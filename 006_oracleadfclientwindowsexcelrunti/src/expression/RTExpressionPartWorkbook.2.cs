/*
 * Evaluates workbook expression parts, which hold two particles: a syntax and a workbook parameter
 * name. The only supported syntax is WorkbookParameter, whose value comes from the controller's
 * parameter manager, reached through the parent RTExpression's worksheet. Every failure returns
 * false with a formatted warning in retVal instead of throwing.
 */
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.excel.runtime.res;

namespace oracle.adf.client.windows.excel.runtime.expression
{
  /// <summary>
  /// Handles workbook-related expression parts.
  /// </summary>
  internal sealed class RTExpressionPartWorkbook : RTExpressionPart
  {
    /// <summary>
    /// Returns true if this workbook expression is usable.
    /// Always returns true except for a WorkbookParameter expression whose parameter
    /// is not a known workbook parameter.
    /// </summary>
    internal bool IsValid
    {
      get
      {
        if (Syntax != SyntaxType.WorkbookParameter)
          return true;

        // Evaluates the parameter and keeps only whether its name was found; the value is
        // discarded.
        return EvaluateWorkbookParameter(out object _);
      }
    }

    /// <summary>
    /// Construct RTExpressionPartWorkbook.
    /// </summary>
    /// <param name="copy"></param>
    public RTExpressionPartWorkbook(common.expression.ExpressionPart copy) : base(copy)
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

      // A part of another type produces the warning rather than an exception.
      if (Type != PartType.Workbook)
      {
        retVal = StringHelper.SafeFormat(RTResources.MsgWarningInvalidWorkbookExpressionPart, Value);
        return false;
      }

      if (Particles.Length != 2)
      {
        // WORKBOOK expression part require 2 particles: syntax and value
        retVal = StringHelper.SafeFormat(RTResources.MsgWarningInvalidWorkbookExpressionPart, Value);
        return false;
      }

      if (Syntax == SyntaxType.WorkbookParameter)
      {
        return EvaluateWorkbookParameter(out retVal);
      }

      retVal = StringHelper.SafeFormat(RTResources.MsgWarningInvalidWorkbookExpressionPart, Value);
      return false;
    }

    private bool EvaluateWorkbookParameter(out object retVal)
    {
      retVal = null;
      // The parent must be an RTExpression, since the worksheet and its controller are reached
      // through it.
      if (Parent is not RTExpression rtExp)
      {
        retVal = StringHelper.SafeFormat(RTResources.MsgWarningInvalidWorkbookExpressionPart, Value);
        return false;
      }

      string paramName = Particles[1];
      bool paramNameExistsInMap = rtExp.RuntimeWorksheet.Controller.ParamsManager.EvaluateWorkbookParameter(paramName, out string resultValue);

      // The manager's value is returned even when the name is unknown, so only the boolean tells
      // success.
      retVal = resultValue;
      return paramNameExistsInMap;
    }
  }
}
