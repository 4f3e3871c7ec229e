/*
 * Edits LabelExpression values through the base expression builder and always hands back a fresh
 * LabelExpression; other values go to the base unchanged.
 */
using System;
using System.Drawing.Design;
using System.ComponentModel;
using oracle.adf.client.windows.excel.common.compdef;

namespace oracle.adf.client.windows.excel.designtime.propertysheet
{
    /// <summary>
    /// A UITypeEditor that can be used with LabelExpressions.
    /// </summary>
    sealed internal class LabelExpressionEditor : BaseExpressionEditor
    {
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            if (value == null)
            {
                value = new LabelExpression();
            }

            if (value is LabelExpression)
            {
                ExpressionBase dialogResult = base.EditValue(context, provider, value) as ExpressionBase;
                // Only Value is copied. The result is therefore a new LabelExpression even on
                // cancel, when it holds the restored text.
                ExpressionBase expressionToReturn = new LabelExpression();
                expressionToReturn.Value = dialogResult.Value;
                return expressionToReturn;
            }

            return base.EditValue(context, provider, value);
        }
    }
}
