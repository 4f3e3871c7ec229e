/*
 * Resolves a workbook-parameter part of a run-time expression to that parameter's value, which it
 * gets from the worksheet that owns the parent expression. EvaluateValue checks the part kind,
 * that the part has exactly two particles and that its syntax is workbook parameter, then hands
 * off to EvaluateWorkbookParameter. IsValid calls that same lookup for workbook-parameter parts.
 * On every failure the output holds a formatted warning text instead of a value, and the method
 * returns false.
 */
using System;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.expression;
using oracle.adf.client.windows.excel.runtime.res;
namespace oracle.adf.client.windows.excel.runtime.expression
{
	/// <summary>
	/// <p> Run-time expression part for wrokbook expression.
	/// </summary>
  internal sealed class RTExpressionPartWorkbook: RTExpressionPart
  {
	/// <summary>
	/// Used by Runtime expression only.
	/// </summary>
    internal bool IsValid 
    { 
      get
      {
        // Parts of any other syntax count as valid without being looked up. Only
        // workbook-parameter parts are checked, by really resolving them, and the resolved value
        // is thrown away.
        if(Syntax != ExpressionPart.SyntaxType.WorkbookParameter)
        {
          return true;
        }
        if(this.Particles.Length < 2)
        {
          return false;
        }
        object obj;
        return EvaluateWorkbookParameter(out obj);
      }
    }
    /// <summary>
	/// Constructor for RTExpressionPartWorkbook
	/// </summary>
	/// <param name="copy"></param>
    public RTExpressionPartWorkbook(ExpressionPart copy):base(copy) 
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
      if(Type != ExpressionPart.PartType.Workbook)
      {
        retVal = StringHelper.SafeFormat(RTResources.MsgWarningInvalidWorkbookExpressionPart, this.Value);
        return false;
      }
      // The second particle, at index 1, is read as the parameter name in
      // EvaluateWorkbookParameter, so on this path the part must split into exactly two particles.
      if(this.Particles.Length != 2)
      {
        retVal = StringHelper.SafeFormat(RTResources.MsgWarningInvalidWorkbookExpressionPart, this.Value);        
        return false;
      }
      switch(Syntax)
      {
        case ExpressionPart.SyntaxType.WorkbookParameter:
          return EvaluateWorkbookParameter(out retVal);
        default:
          retVal = StringHelper.SafeFormat(RTResources.MsgWarningInvalidWorkbookExpressionPart, this.Value);
          return false;
      }
    }

    private bool EvaluateWorkbookParameter(out object retVal)
    {
      retVal = null;
      // The worksheet is reached through the parent expression. If the parent is not a run-time
      // expression, the result is the warning text and false.
      RTExpression exp = this.Parent as RTExpression;
      if(exp == null)
      {
        retVal = StringHelper.SafeFormat(RTResources.MsgWarningInvalidWorkbookExpressionPart, this.Value);        
        return false;
      }
      string paramName = this.Particles[1];
      string paramVal;
      // The flag and the value both come straight from the worksheet's lookup, and the value is
      // passed out even when the lookup reports failure.
      bool retBool = exp.DIWorksheet.EvaluateWorkbookParameter(paramName, out paramVal);
      retVal = paramVal;
      return retBool;
    }
  }
}
