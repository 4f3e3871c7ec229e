/*
 * Edits StringExpression values through the base expression builder and always hands back a fresh
 * StringExpression; other values go to the base unchanged.
 */
using System;
using System.Drawing.Design;
using System.ComponentModel;
using oracle.adf.client.windows.excel.common.compdef;

namespace oracle.adf.client.windows.excel.designtime.propertysheet
{
    /// <summary>
    /// A UITypeEditor that can be used with StringExpressions.
    /// </summary>
    internal class StringExpressionEditor : BaseExpressionEditor
    {
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            if (value == null)
            {
                value = new StringExpression();
            }

            if (value is StringExpression)
            {
                ExpressionBase dialogResult = base.EditValue(context, provider, value) as ExpressionBase;
                // Only Value is copied. The result is therefore a new StringExpression even on
                // cancel, when it holds the restored text.
                ExpressionBase expressionToReturn = new StringExpression();
                expressionToReturn.Value = dialogResult.Value;
                return expressionToReturn;
            }

            return base.EditValue(context, provider, value);
        }
    }
}
