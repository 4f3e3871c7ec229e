using oracle.adf.client.windows.excel.common.expression;

namespace oracle.adf.client.windows.excel.runtime.expression
{
    /// <summary>
    ///   Runtime extensions to explicit ExpressionPart instances to do useful work, rather than 
    ///   just formatting runtime expressions.
    /// </summary>
    internal abstract class RTExpressionPart : ExpressionPart
    {
        /// <summary>
        ///   Evaluates or calculates the underlying value for the expression.  E.g. the value
        ///   in an ExpressionBoundColumn expression is the cell value itself.  If the result is true,
        ///   the value is set, false implies unevaluateable or missing binding.
        /// </summary>
        /// <param name="retVal">the evaluated underlying value</param>
        /// <returns>false if unevaluatable, true otherwise.</returns>
        public abstract bool EvaluateValue(out object retVal);

        /// <summary>
        ///   Hinder direct, public instantiation.  Subclasses should handle this.
        /// </summary>
        RTExpressionPart() { }

        /// <summary>
        ///   Creates a copy including all children.
        /// </summary>
        public RTExpressionPart(ExpressionPart copy) : base(copy) { }
    }
}
