/*
 * Abstract base for runtime expression parts, built only by copying a parsed ExpressionPart; each
 * subclass evaluates its own part type.
 */
using oracle.adf.client.windows.excel.common.expression;

namespace oracle.adf.client.windows.excel.runtime.expression
{
  /// <summary>
  /// The base class for runtime expression parts.
  /// </summary>
  internal abstract class RTExpressionPart : ExpressionPart
  {
    /// <summary>
    /// Returns true with the value, or false with a warning message in retVal, as the shown
    /// subclasses do.
    /// </summary>
    public abstract bool EvaluateValue(out object retVal);

    // Avoid creation of unconstructed object and make sure that all runtime expression parts
    // are constructed from Design-time ExpressionPart for completeness.
    private RTExpressionPart() { }

    //Create Copy Constructor
    public RTExpressionPart(ExpressionPart copy) : base(copy)
    {
     
    }
  }
}
