/*
 * Inserts a ribbon command into the current worksheet. Insert builds a menu item, seeded from the
 * binding when one is given, and lets the designer edit it. If the edit is accepted, the item is
 * appended to the worksheet's menu items. A cancelled edit leaves the sheet settings untouched.
 */
using System.Runtime.InteropServices;

using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.uimetadata;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.designtime.pagedef;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.common.compdef;

namespace oracle.adf.client.windows.excel.designtime.uicomponent
{
    [ComVisible(false)]
    sealed class DTRibbonCommand : DTComponent
    {
        internal DTRibbonCommand()
        {
        }

        protected override string DisplayName => "ADF Ribbon Command";

        /// <summary>
        /// Returns false when the edit is cancelled, and true once the command is saved.
        /// </summary>
        internal override bool Insert(PageDefBinding binding, ExcelRange range)
        {
            WorksheetMenuItem commandDef = this.CreateNewCommandDef(binding);
            // Passed by ref so the edit can replace the item that is then saved.
            if (!this.EditNewCompDef<WorksheetMenuItem>(ref commandDef))
                return false;
            this.SaveNewCommand(commandDef);
            return true;
        }

        // Ribbon commands live in the worksheet's command list, not in cells, so these do nothing.
        internal override void Edit()
        {
            // UNUSED
        }

        internal override void SilentDelete()
        {
            // UNUSED
        }

        internal override void Delete()
        {
            // UNUSED
        }

        internal override void DirectEdit(ExcelRange cell)
        {
            // UNUSED
        }

        internal override void Draw()
        {
            // UNUSED
        }

        private void SaveNewCommand(WorksheetMenuItem commandDef)
        {
            Logger.CommonLogger.LogVerbose("Insert new ribbon command: {0}", commandDef);
            WorksheetSettings settings = this.Designer.CurrentSheetContext.Settings;
            Worksheet worksheet = settings.Worksheet;
            WorksheetMenuItem[] menuItems = worksheet.MenuItems;
            // A null menu list is treated as empty; with 2 items a 3-slot array is made, items 0
            // and 1 are copied and the new command goes to index 2.
            int length = menuItems == null ? 0 : menuItems.Length;
            WorksheetMenuItem[] newMenuItems = new WorksheetMenuItem[length + 1];
            if (length > 0)
                System.Array.Copy(menuItems, newMenuItems, length);
            newMenuItems[length] = commandDef;
            // The settings' worksheet is written back after its menu list changes rather than only
            // altered in place.
            worksheet.MenuItems = newMenuItems;
            settings.Worksheet = worksheet;
        }

        private WorksheetMenuItem CreateNewCommandDef(PageDefBinding binding)
        {
            WorksheetMenuItem worksheetMenuItem = XmlComponentUtils.CreateWorksheetMenuItem();
            // Without a binding the default item is returned with no action set and an unchanged
            // label.
            if (binding == null)
                return worksheetMenuItem;
            // The binding id serves both as the source of the selection action set and as the
            // visible label.
            worksheetMenuItem.SelectActionSet = XmlComponentUtils.CreateActionSet(binding.Id);
            worksheetMenuItem.Label.Value = binding.Id;
            return worksheetMenuItem;
        }
    }
}
