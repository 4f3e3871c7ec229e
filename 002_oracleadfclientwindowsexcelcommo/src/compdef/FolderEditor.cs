/*
 * Opens a modal folder browser from the property grid for the workbook's application home folder
 * or for a folder relative to it. The property's display name chooses the path through
 * FolderPropUtils: ApplicationHomeFolder gets an absolute folder, and every other property gets a
 * folder relative to the home.
 */
using System;
using System.Drawing.Design;
using System.ComponentModel;
using System.Windows.Forms;
using oracle.adf.client.windows.common.ui;

namespace oracle.adf.client.windows.excel.common.compdef
{
  /// <summary>
  /// UITypeEditor to be used in properties grid for application home and relative folder.
  /// This editor will first show properly configured dialog and give user a chance
  /// to resolve problems. It will then give folder dialog for editting application home
  /// and relative folder (e.g. webpages folder). The initial path of the dialog is
  /// attempted intelligently for each of these folders.
  /// </summary>
  internal sealed class FolderEditor : UITypeEditor
  {
    public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
    {
      return UITypeEditorEditStyle.Modal;
    }

    /// <summary>
    /// Overrides the base class method to bring up the folder browser dialog.
    /// </summary>
    public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
    {
      // An empty or non-string value becomes a null current value, so no current folder is passed
      // to the browser.
      if (value == null)
        value = string.Empty;
        
      string curValue = (value is string && !String.IsNullOrEmpty(value as string))
        ? value as string : null;
      if (context == null || context.PropertyDescriptor == null)
        return base.EditValue(context, provider, value);

      string propName = context.PropertyDescriptor.DisplayName;
      // If the grid object is not a Workbook, wb is null and the relative edit returns null at
      // once, which leaves the value unchanged.
      Workbook wb = (context.Instance != null && context.Instance is Workbook)
        ? context.Instance as Workbook : null;
      string returnValue = null;
      if (propName.Equals("ApplicationHomeFolder"))
        returnValue = FolderPropUtils.EditAppHome(curValue);
      else
        returnValue = FolderPropUtils.EditFolderRelativeToAppHome(propName, wb, curValue);

      // On cancel or a failed check, the base editor returns the incoming value, so the property
      // keeps what it had.
      if (returnValue == null)
        return base.EditValue(context, provider, value);

      return returnValue;
    }
  }
}
