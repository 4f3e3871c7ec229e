/*
 * Evaluates a resource bundle reference by passing the first two particles to the controller's
 * resource manager. Inside a nested string expression the lookup also receives that expression's
 * binding container; otherwise the plain overload is used.
 */
using oracle.adf.client.windows.excel.common.expression;
using oracle.adf.client.windows.excel.runtime.worksheet;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.datamanager;

namespace oracle.adf.client.windows.excel.runtime.expression
{
    internal sealed class RTExpressionPartResource : RTExpressionPart
    {
        #region Copy constructor

        public RTExpressionPartResource(ExpressionPart copy)
            : base(copy)
        {
        }

        #endregion

        public override bool EvaluateValue(out object retVal)
        {
            string strVal;

            RTExpression parent = Parent as RTExpression;

            bool success;

            if ((parent is RTStringExpression) && ((RTStringExpression)parent).IsNested)
            {
                BindingContainer bindingContainer = ((RTStringExpression)parent).RuntimeWorksheet.BindingContainer;
                success = parent.Controller.ResourceManager.TryGetResourceBundleString( bindingContainer, Particles[0], Particles[1], out strVal);
            }
            else
            {
                success = parent.Controller.ResourceManager.TryGetResourceBundleString( Particles[0], Particles[1], out strVal);
            }

            // The out string is returned whatever the outcome, so callers rely on the success flag
            // to decide whether it is usable.
            retVal = strVal;
            return success;
        }
    }
}
