/*
 * Edits StyleExpression values in the expression builder as BaseExpressionEditor does, but also
 * offers the names of every style in the current workbook. It builds the dialog itself because the
 * base version passes no style names. OK yields a new StyleExpression carrying the edited text,
 * while cancel restores the text and returns the original object. Values that are not
 * StyleExpressions go on to StringExpressionEditor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.designtime.res;

namespace oracle.adf.client.windows.excel.designtime.propertysheet
{
    /// <summary>
    /// A UITypeEditor that can be used with StyleExpressions.
    /// </summary>
    sealed internal class StyleExpressionEditor : StringExpressionEditor
    {
        public override object EditValue(System.ComponentModel.ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            if (value == null)
            {
                // An unset property starts from an empty StyleExpression, so the branch below
                // always handles it.
                value = new StyleExpression();
            }

            if (value is StyleExpression)
            {
                StyleExpression expression  = value as StyleExpression;
                // Saved before the dialog opens, since the dialog edits the same object in place.
                string         expressionValueBeforeDialogEdit = ((StyleExpression)value).Value;                
                
                string labelText = DTResources.EditorsExpressionEditTitle;
                string propeprtyName = context != null && context.PropertyDescriptor != null && !string.IsNullOrEmpty(context.PropertyDescriptor.DisplayName) ? context.PropertyDescriptor.DisplayName : string.Empty;
                string promptText = StringHelper.SafeFormat(DTResources.EditorsExpressionEditPrompt, new object[] { propeprtyName });
                
                #region Context retrieval

                // find out the currently open page definition and pass
                // it to the expression builder
                oracle.adf.client.windows.excel.designtime.pagedef.PageDef currentPageDef = PropertySheetUtils.CurrentPageDef;

                // The page definition, the parameter names and the style names are all read again
                // on every edit, so bindings, parameters or styles added since the last edit
                // appear in the builder.
                List<string> workbookParamNames = PropertySheetUtils.GetWorkbookParamNames();
                
               
                // The style names of the current workbook are passed to the
                // expression builder as part of the argument list.
                List<string> styleNames = DTWorkbookContext.Designer.Workbook.GetAllStyleNames();

                #endregion

                ExpressionBuilderDialog dlg = new ExpressionBuilderDialog(labelText, 
                                                                          promptText,
                                                                          expression,
                                                                          currentPageDef,
                                                                          DesignerImages.BindingsImagesMap,
                                                                          styleNames,
                                                                          workbookParamNames);
                try
                {
                    DialogResult retVal = dlg.ShowDialog(ParentWindow.GetInstance);
                    // Anything but OK puts back the saved text and returns the same instance.
                    if (DialogResult.OK != retVal)
                    {
                        ((ExpressionBase)value).Value = expressionValueBeforeDialogEdit; // revert changes
                        return value;
                    }
                    
                    // Only the text is copied into a new StyleExpression, whatever type
                    // dlg.Expression has.
                    return new StyleExpression() { Value = dlg.Expression.Value };
                }
                finally
                {
                    // Released on every path, including an exception from ShowDialog.
                    dlg.Dispose();
                }

            }
            // StringExpressionEditor handles StringExpression values itself and passes anything
            // else on to BaseExpressionEditor, which throws for a non-null value that is not an
            // expression.
            return base.EditValue(context, provider, value);
        }
    }
}
