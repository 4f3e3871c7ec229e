/*
 * Edits BooleanExpression values through the base builder. It returns a new BooleanExpression
 * holding the edited text, or null when the text ends up empty; other values go to the base.
 */
using System;
using System.Drawing.Design;
using System.ComponentModel;
using oracle.adf.client.windows.excel.common.compdef;

namespace oracle.adf.client.windows.excel.designtime.propertysheet
{
    /// <summary>
    /// A UITypeEditor that can be used with BooleanExpressions.
    /// </summary>
    sealed internal class BooleanExpressionEditor : BaseExpressionEditor
    {
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            if (value == null)
            {
                value = new BooleanExpression();
            }

            if (value is BooleanExpression)
            {
                // The as cast yields null if the builder returns an expression that is not a
                // BooleanExpression, and that clears the property just as empty text does.
                BooleanExpression dialogResult = base.EditValue(context, provider, value) as BooleanExpression;

                if (dialogResult == null || string.IsNullOrEmpty(dialogResult.Value))
                {
                    return null;
                }
                BooleanExpression expressionToReturn = new BooleanExpression();
                expressionToReturn.Value = dialogResult.Value;
                return expressionToReturn;
            }

            return base.EditValue(context, provider, value);
        }
    }
}
