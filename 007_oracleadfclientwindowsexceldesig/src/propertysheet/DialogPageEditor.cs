/*
 * Lets the author choose a web page for a DialogPage property. It first validates the application
 * home folder and then the web pages folder, writing any corrected paths back to the workbook
 * settings, because the page dialog is rooted at the full web pages folder. On OK, the chosen page
 * is stored in the DialogPage and that object is returned. A failed validation or a cancel goes to
 * the base editor.
 */
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.designtime.res;
using oracle.adf.client.windows.excel.designtime.uicomponent;
using System;
using System.ComponentModel;
namespace oracle.adf.client.windows.excel.designtime.propertysheet
{
  sealed class DialogPageEditor : BaseModalEditor
  {
    #region Methods
    public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
    {
      DialogPage dialogPage = value as DialogPage;
      // A null value is replaced so the dialog has a DialogPage whose Page it can start from.
      if (value == null)
      {
        dialogPage = new DialogPage();
      }

      // We will choose the page using the folder properties on the current settings:
      string appHomeFolder = PropertySheetUtils.WorkbookSettings.ApplicationHomeFolder;
      if (!FolderPropUtils.ValidateApplicationHome(ref appHomeFolder, true))
      {
        return base.EditValue(context, provider, value);
      }
      // The home folder, possibly corrected by validation, is saved even if the web folder check
      // that follows fails.
      PropertySheetUtils.WorkbookSettings.ApplicationHomeFolder = appHomeFolder;

      // Also check webpagesfolder:
      string webFolder = PropertySheetUtils.WorkbookSettings.WebPagesFolder;
      Workbook wbDef = PropertySheetUtils.WorkbookSettings.WorkbookDef;
      if (!FolderPropUtils.ValidateWebPagesFolder(wbDef, appHomeFolder, ref webFolder, true))
      {
        return base.EditValue(context, provider, value);
      }
      
      // Update the current settings with the (possibly changed) application home/web folder properties:
      PropertySheetUtils.WorkbookSettings.WebPagesFolder = webFolder;


      string title = DTResources.EditorsChooseDialogPageTitle;
      string webRootDirectory = PropertySheetUtils.WorkbookSettings.FullWebPagesFolder;
      // The root is read from the settings just saved, so it reflects any correction made above.
      SelectWebPageDialog swpd = new SelectWebPageDialog(title, webRootDirectory, "/faces", dialogPage.Page);
      try
      {
        if (swpd.ShowDialog(ParentWindow.GetInstance) != System.Windows.Forms.DialogResult.OK)
        {
          return base.EditValue(context, provider, value);
        }
        // When the value was a DialogPage, the same object is returned with only Page changed.
        dialogPage.Page = swpd.SelectedPage;
        return dialogPage;
      }
      finally
      {
        swpd.Dispose();
      }
    } // EditValue
    #endregion Methods
  } // class DialogPageEditor
}
