/*
 * Edits a DialogPage property by letting the designer pick a page file from the web application.
 * EditValue reads the workbook settings of the designer held in
 * PropertySheetUtils.DesignerInstanceForEditors. It validates the application home and then the
 * web pages folder with FolderPropUtils, writing each corrected folder back before going on. Only
 * after both checks pass does it open SelectWebPageDialog, which starts in the full web pages
 * folder with the current page preselected. Clicking OK returns a fresh DialogPage holding the
 * chosen page.
 */
using System;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.common_internal.design;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.workbook;
using oracle.adf.client.windows.excel.designtime.res;
using oracle.adf.client.windows.excel.designtime.uicomponent;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.designtime.jdev;

namespace oracle.adf.client.windows.excel.designtime.propertysheet
{
    internal sealed class DialogPageEditor : ModalUITypeEditor
    {
        //==========================================
        // overridden methods - start
        //==========================================

        public override object EditValue(System.ComponentModel.ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            DialogPage dp = value as DialogPage;
            if (null == value)
            {
                dp = new DialogPage(); // Use new one.- we will return that instead of null so we can start out specifying dialog pages
            }
            WorkbookSettings settings = PropertySheetUtils.DesignerInstanceForEditors.WorkbookSettings;

            // Always check Application Home before Web Pages Folder
            string appHome = settings.ApplicationHomeFolder;
            // ValidateApplicationHome may rewrite appHome through ref. On failure the original
            // value goes to the base editor and the settings are left untouched.
            if (!FolderPropUtils.ValidateApplicationHome(ref appHome))
            {
                return base.EditValue(context, provider, value);
            }

            // Update application home followed by web pages folder. 
            // Clear web pages folder out if it's invalid, since otherwise the dialog pages picker goes bad.
            settings.ApplicationHomeFolder = appHome;

            string wpFolder = settings.WebPagesFolder;
            // On failure this returns dp rather than value, so a null property comes back as a new
            // empty DialogPage. The application home written above is kept.
            if (!FolderPropUtils.ValidateWebPagesFolder(settings.WorkbookDef, appHome, ref wpFolder, true))
            {
                return base.EditValue(context, provider, dp);
            }
            settings.WebPagesFolder = wpFolder;

            //
            // Show a dialog to pick a *.page file.
            //
            String title = DTResources.EditorsChooseDialogPageTitle;
            // Read only after both validated folders have been written back to the settings.
            String startFolder = settings.FullWebPagesFolder;
            SelectWebPageDialog spfd = new SelectWebPageDialog(title, startFolder, dp.Page);
            try
            {
                if (spfd.ShowDialog(ParentWindow.GetInstance) != System.Windows.Forms.DialogResult.OK)
                    return base.EditValue(context, provider, value); // base will return the passed in value

                // Only update it if the developer clicked OK - this ensures the old one is retained  
                dp = new DialogPage();
                dp.Page = spfd.SelectedPage;
                return dp;
            }
            finally
            {
                // Runs on every exit, including the early Cancel return and exceptions, so the
                // dialog is always disposed.
                spfd.Dispose();
            }
        }
        //==========================================
        // overridden methods - end
        //==========================================
    }
}
