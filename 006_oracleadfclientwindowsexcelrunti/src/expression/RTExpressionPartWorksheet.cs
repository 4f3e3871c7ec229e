/*
 * Resolves the worksheet-errors part of a run-time expression to the error label of the worksheet
 * that owns the parent expression. EvaluateValue rejects any other part kind or syntax with a
 * formatted warning and false, and otherwise passes the work to EvaluateWorksheetErrors.
 */
using System;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.expression;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.excel.runtime.uicomponent;

namespace oracle.adf.client.windows.excel.runtime.expression
{
	/// <summary>
	/// <p> Runtime expression part for worksheet expression.
	/// </summary>
  internal sealed class RTExpressionPartWorksheet: RTExpressionPart
  {
    /// <summary>
	/// Constructor for RTExpressionPartWorksheet
	/// </summary>
	/// <param name="copy"></param>
    public RTExpressionPartWorksheet(ExpressionPart copy):base(copy)
    {
    }

    /// <summary>
	/// Evaluates the expression and ouput the expression value and value type.
	/// </summary>
	/// <param name="retVal"></param>
	/// <returns></returns>
    public override bool EvaluateValue(out object retVal) 
    {
      retVal = null;
        
      if (Type != ExpressionPart.PartType.Worksheet)
      {
        retVal = StringHelper.SafeFormat(RTResources.MsgWarningInvalidWorksheetExpressionPart, this.Value);
        return false;
      }
        
      // Worksheet-errors is the only syntax handled here. Every other syntax gets the same warning
      // as a part of the wrong type.
      switch(Syntax)
      {
        case ExpressionPart.SyntaxType.WorksheetErrors:
          return EvaluateWorksheetErrors(out retVal);
        default:
          retVal = StringHelper.SafeFormat(RTResources.MsgWarningInvalidWorksheetExpressionPart, this.Value);
          return false;
      }
    }

    private bool EvaluateWorksheetErrors(out object retVal)
    {
      retVal = null;
      // The worksheet is only reachable through a parent that is a run-time expression, so any
      // other parent gives the warning and false.
      RTExpression exp = this.Parent as RTExpression;
      if(exp == null)
      {
        retVal = StringHelper.SafeFormat(RTResources.MsgWarningInvalidWorksheetExpressionPart, this.Value);        
        return false;
      }
      string worksheetErrorLabel = exp.DIWorksheet.WorksheetErrorLabel;
      // A null label is turned into an empty string, so once the parent is found the caller always
      // gets a string and true.
      retVal = (worksheetErrorLabel == null ? String.Empty : worksheetErrorLabel);
      return true;
    }
  }
}
