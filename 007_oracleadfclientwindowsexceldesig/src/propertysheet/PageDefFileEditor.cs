/*
 * Opens the designer's page definition selection for a PageDefFile property. It first validates
 * the application home folder and saves it back to the workbook settings. It then refuses with an
 * info message when the designer's project is not valid. A null value only yields a new empty
 * PageDefFile, without any dialog.
 */
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.designtime.res;
using System;
using System.ComponentModel;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.common.ui;
using System.Windows.Forms;

namespace oracle.adf.client.windows.excel.designtime.propertysheet
{
  sealed class PageDefFileEditor : BaseModalEditor
  {
    #region Methods
    public override object EditValue(ITypeDescriptorContext context,
      IServiceProvider provider, object value)
    {
      if (value == null)
      {
        // No dialog on null: the first edit only creates the value, and the next edit opens the
        // selection.
        return new PageDefFile();
      }

      PageDefFile pageDefFile = value as PageDefFile;
      if (pageDefFile == null)
      {
        return base.EditValue(context, provider, value);
      }
      // Since we use the adf application home to filter selection, and we intend
      // to update the property with it, we should make sure it's 100% correct:
      string appHome = PropertySheetUtils.WorkbookSettings.ApplicationHomeFolder;
      if (FolderPropUtils.ValidateApplicationHome(ref appHome, true) == false)
      {
        return base.EditValue(context, provider, value);
      }
      // Saved before the project check, so a corrected home folder persists even when that check
      // stops the edit.
      PropertySheetUtils.WorkbookSettings.ApplicationHomeFolder = appHome;


      /*
       * Catch 22 -- RDM and the PageDefBuilder need a project name to generate the
       * inital page def file.
       *
       * If there's no valid project, let's prevent them from launching the dialog:
       */
      if (DTWorkbookContext.Designer.JdevProject.IsValid == false)
      {
        string gripe = DTResources.EditorsPagedefNoValidProject;
        MsgUtils.ReportInfo(gripe);
        return base.EditValue(context, provider, value);
      }

      // Whatever SelectPageDef returns becomes the property value; the validated home folder is
      // already in the settings it can read.
      return DTWorkbookContext.Designer.SelectPageDef(pageDefFile);
    } // EditValue
    #endregion Methods
  } // class PageDefFileEditor
}
