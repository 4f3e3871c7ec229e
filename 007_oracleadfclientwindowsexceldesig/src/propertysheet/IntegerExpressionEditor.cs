/*
 * Edits IntegerExpression values through the base builder. It returns a new IntegerExpression
 * holding the edited text, or null when the text ends up empty; other values go to the base.
 */
using System;
using System.Drawing.Design;
using System.ComponentModel;
using oracle.adf.client.windows.excel.common.compdef;

namespace oracle.adf.client.windows.excel.designtime.propertysheet
{
    /// <summary>
    /// A UITypeEditor that can be used with IntegerExpressions.
    /// </summary>
    sealed internal class IntegerExpressionEditor : BaseExpressionEditor
    {
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            if (value == null)
            {
                value = new IntegerExpression();
            }

            if (value is IntegerExpression)
            {
                // The as cast yields null if the builder returns an expression that is not an
                // IntegerExpression, and that clears the property just as empty text does.
                IntegerExpression dialogResult = base.EditValue(context, provider, value) as IntegerExpression;

                if ( dialogResult == null || string.IsNullOrEmpty(dialogResult.Value) )
                {
                    return null;
                }
                IntegerExpression expressionToReturn = new IntegerExpression();
                expressionToReturn.Value = dialogResult.Value;
                return expressionToReturn;
            }

            return base.EditValue(context, provider, value);
        }
    }
}
