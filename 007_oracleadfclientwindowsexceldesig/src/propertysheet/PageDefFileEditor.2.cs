/*
 * Edits a PageDefFile property. A null value becomes a new empty PageDefFile, and a value of
 * another type is passed to the base editor. Otherwise the application home is validated and
 * stored in the shared designer's settings, and the JdevProject is checked. The designer's own
 * SelectPageDef then picks the file and supplies the result.
 */
using System;
using oracle.adf.client.windows.common_internal.design;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.designtime.res;
using oracle.adf.client.windows.common.ui;

namespace oracle.adf.client.windows.excel.designtime.propertysheet
{
    /// <summary>
    /// Handles the editing of Property Editors based on *.pagedef files. The value
    /// is a PageDefFile. We return a new PageDefFile with the updated value.
    /// </summary>
    internal sealed class PageDefFileEditor : ModalUITypeEditor
    {
        //==========================================
        // overridden methods - start
        //==========================================

        public override object EditValue(System.ComponentModel.ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            if (null == value)
                return new PageDefFile(); // We will return that instead of null
            PageDefFile pdf = value as PageDefFile;
            if (null == pdf) // Don't know what we've been given, but it's not a *.pagedef file.
                return base.EditValue(context, provider, value);

            //
            // Also pick up the workbook designer
            WorkbookDesigner designer = PropertySheetUtils.DesignerInstanceForEditors;

            // Always check Application Home before Web Pages Folder 
            string appHome = designer.WorkbookSettings.ApplicationHomeFolder;
            // The folder may be corrected through ref and is written back before the project
            // check, so a valid home is kept even when the project is then rejected.
            if (!FolderPropUtils.ValidateApplicationHome(ref appHome))
            {
                return base.EditValue(context, provider, value);
            }
            designer.WorkbookSettings.ApplicationHomeFolder = appHome;

            // An invalid project shows an info message and hands back the original value, so no
            // pagedef choice is offered.
            if (!designer.JdevProject.IsValid)
            {
                // Disallow selecting files if the project isn't valid
                MsgUtils.ReportInfo(DTResources.EditorsPagedefNoValidProject);
                return base.EditValue(context, provider, value);
            }

            return designer.SelectPageDef(pdf);
        }
        //==========================================
        // overridden methods - end
        //==========================================
    }
}
