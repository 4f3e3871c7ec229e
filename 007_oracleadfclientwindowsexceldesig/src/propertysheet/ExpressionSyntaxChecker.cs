/*
 * Reports whether an expression is syntactically valid by reusing the base Expression parser while
 * switching off all evaluation. Both evaluation hooks are overridden to report success with a null
 * result, so lookups and Excel formulas can never raise errors during checking. IsSyntaxCorrect
 * then only scans the parsed ExpressionParts for an error part.
 */
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.expression;

using System;

namespace oracle.adf.client.windows.excel.designtime.propertysheet
{
  /// <summary>
  /// Class responsible for examining a given EL expression for syntax errors. 
  /// Only syntax errors are reported. Any runtime errors are ignored.
  /// </summary>
  internal sealed class ExpressionSyntaxChecker : Expression
  {
    #region Constructor

    /// <summary>
    /// Class constructor.
    /// </summary>
    /// <param name="expression">The expression to check for syntax errors.</param>
    /// <param name="defaultValue">The defatul value when something goes wrong.</param>
    public ExpressionSyntaxChecker(ExpressionBase expression, object defaultValue)
      : base(expression, defaultValue)
    {
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Tells whether an expression is syntactically correct or not. Only syntax errors are reported.
    /// Any runtime errors are ignored. Use the Evaluate() method to detect runtime errors.
    /// </summary>
    /// <returns>True if the expression is syntactically correct, false otherwise.</returns>
    public bool IsSyntaxCorrect()
    {
      // Scans the parts the base class parsed. The first part of Unknown type (a token that is no
      // known expression) settles the answer, and a list with no parts counts as correct.
      foreach (ExpressionPart part in ExpressionParts)
      {
        if (part.Type == ExpressionPart.PartType.Unknown)
        {
          return false;
        }
      }

      return true;
    }

    #endregion

    #region Private methods

    /// <summary>
    /// This method is overridden to ignore any evaluation errors that may occur.
    /// </summary>
    /// <param name="part">The expression part.</param>
    /// <param name="retVal">The result of the evaluation.</param>
    /// <returns>True if successfully evaluated, false otherwise.</returns>
    protected override bool EvaluateExpressionPart(ExpressionPart part, out Object retVal)
    {
      // Reporting success with a null result means evaluation never fails, so only parsing can
      // flag a problem.
      retVal = null;
      return true;
    }

    /// <summary>
    /// Overridden to skip Excel formula evaluation, avoiding invalid formula
    /// errors caused by cross-sheet references.
    /// </summary>
    /// <param name="formula">The excel formula</param>
    /// <param name="retVal">The result</param>
    /// <returns>True if evalution successful, false otherwise</returns>
    protected override bool EvaluateExcelFormula(string formula, out string retVal)
    {
      // Any formula text is accepted here, so a malformed or unresolved Excel formula never makes
      // the syntax check fail.
      retVal = null;
      return true;
    }

    #endregion
  }
}
