/*
 * Edits any ExpressionBase value in the modal expression builder, feeding it the current page
 * definition and the workbook parameter names but no style names. On OK it returns the dialog's
 * expression; on cancel it restores the original text and returns the same object. The typed
 * editors call this method and rewrap its result. A non-null value that is not an expression
 * throws.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.designtime.res;

namespace oracle.adf.client.windows.excel.designtime.propertysheet
{
    /// <summary>
    /// Several EL expressions that need to be edited in the ExpressionBuilder
    /// may be instantiated as an EL string without the type of expression
    /// being defined in the compdef.  
    /// 
    /// This happens for example with expressions that we create out of thin
    /// air, such as those auto-generated for Inputs for a Subcomponent.  In
    /// these cases, it's desireable to make sure the set of parameters we
    /// provide to the expression builder is the same we would get from 
    /// expressions that were defined and persisted in an XML file.
    /// </summary>
    internal class BaseExpressionEditor : BaseModalEditor
    {
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // An unset property still opens the builder, starting from an empty untyped
            // expression.
            if (value == null)
            {
                value = new ExpressionBase();
            }

            if (value is ExpressionBase)
            {
                ExpressionBase expression  = value as ExpressionBase;
                // The dialog receives this same object and may change its Value in place, so the
                // text is saved first for the cancel path.
                string         expressionValueBeforeDialogEdit = ((ExpressionBase)value).Value;                
                
                string labelText = DTResources.EditorsExpressionEditTitle;
                // Without a context or a display name, the prompt is formatted with an empty name.
                string propeprtyName = context != null && context.PropertyDescriptor != null && !string.IsNullOrEmpty(context.PropertyDescriptor.DisplayName) ? context.PropertyDescriptor.DisplayName : string.Empty;
                string promptText = StringHelper.SafeFormat(DTResources.EditorsExpressionEditPrompt, new object[] { propeprtyName });
                
                #region Context retrieval

                // find out the currently open page definition and pass
                // it to the expression builder
                oracle.adf.client.windows.excel.designtime.pagedef.PageDef currentPageDef = PropertySheetUtils.CurrentPageDef;

                List<string> workbookParamNames = PropertySheetUtils.GetWorkbookParamNames();
                    
                #endregion

                // The sixth argument, the style name list, is null here; only
                // StyleExpressionEditor supplies one.
                ExpressionBuilderDialog dlg = new ExpressionBuilderDialog(labelText, 
                                                                          promptText,
                                                                          expression,
                                                                          currentPageDef,
                                                                          DesignerImages.BindingsImagesMap,
                                                                          null,
                                                                          workbookParamNames);
                try
                {
                    DialogResult retVal = dlg.ShowDialog(ParentWindow.GetInstance);
                    // Any result other than OK, including closing the window, puts back the saved
                    // text and returns the original instance.
                    if (DialogResult.OK != retVal)
                    {
                        ((ExpressionBase)value).Value = expressionValueBeforeDialogEdit; // revert changes
                        return value;
                    }
                    
                    
                    // dlg.Expression need not be the object passed in, nor of the same derived
                    // type. The typed editors copy its Value into a new instance of their own
                    // type.
                    return dlg.Expression;
                }
                finally
                {
                    // Runs on every path, including an exception from ShowDialog.
                    dlg.Dispose();
                }

            }

            throw new ArgumentOutOfRangeException("value.GetType()", value.GetType().AssemblyQualifiedName);
        }
    }
}
