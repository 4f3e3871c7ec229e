/*
 * Resolves a resource expression part to localized text by asking the parent expression's UI
 * controller for the string identified by the first two particles.
 */
using oracle.adf.client.windows.excel.common.expression;
using oracle.adf.client.windows.excel.runtime.uicomponent;

namespace oracle.adf.client.windows.excel.runtime.expression
{
    internal sealed class RTExpressionPartResource : RTExpressionPart
    {
        public RTExpressionPartResource(ExpressionPart copy)
            : base(copy)
        {
        }

        // Evaluate the expression using the supplied source to resolve expression values.
        // Returns string != null on success.
        public override bool EvaluateValue(out object retVal)
        {
            RTExpression expression = Parent as RTExpression;
            string text;
            // The text is passed on even when the lookup reports failure, so callers must check
            // the returned flag.
            bool result = expression.UIController.GetResourceBundleString(Particles[0], Particles[1], out text);


            retVal = text;
            return result;
        }

    }
}
