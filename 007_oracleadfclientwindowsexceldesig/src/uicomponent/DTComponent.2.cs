using System;
using oracle.adf.client.windows.excel.designtime.pagedef;
using oracle.adf.client.windows.excel.designtime.propertysheet;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.designtime.res;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.ui;
using System.Windows.Forms;

namespace oracle.adf.client.windows.excel.designtime.uicomponent
{
    /// <summary>
    /// Abstract class for a design-time component.
    /// </summary>
    abstract internal class DTComponent
    {
        private WorkbookDesigner m_workbookDesigner;

        /// <summary>
        /// Inserts a component into the spreadsheet.
        /// </summary>
        /// <param name="range">The cell ExcelRange where the leftmost topmost cell of the component will
        /// be inserted.</param>
        /// <param name="binding">The PageDef binding that this UI component represents. It can be passed as null
        /// and set to null in the adf config file for components with no bindings</param>
        internal abstract Boolean Insert(PageDefBinding binding, ExcelRange range);

        /// <summary>
        /// Edits the UI component.
        /// </summary>
        internal abstract void Edit();

        /// <summary>
        /// Directly edit a cell value for a component.
        /// </summary>
        /// <param name="cell">The cell to edit.</param>
        internal abstract void DirectEdit(ExcelRange cell);

        internal abstract void Draw();

        internal abstract void SilentDelete();

        internal abstract void Delete();

        /// <summary>
        /// Gets the displayable name of the component.
        /// </summary>
        protected abstract String DisplayName { get; }

        #region IDTComponent Members

        /// <summary>
        /// Inserts a component into the spreadsheet.
        ///
        /// This method could be used by Generic components. This method would be called directly.
        /// Components that do not have a binding use this entry point.
        /// </summary>
        /// <param name="range">The cell ExcelRange where the leftmost topmost cell of the component will
        /// be inserted.</param>
        /// <returns>Returns true if the component was successfully inserted and false otherwise.</returns>
        internal bool Insert(ExcelRange range)
        {
            return Insert((PageDefBinding)null, range);
        }

        #endregion
        internal void SetWorkbookDesigner(WorkbookDesigner workbookDesigner)
        {
            this.m_workbookDesigner = workbookDesigner;
        }

        protected WorkbookDesigner Designer
        {
            get { return this.m_workbookDesigner; }
        }

        protected Boolean EditNewCompDef<T>(ref T compDef) where T : CompDef
        {
            string title = StringHelper.SafeFormat(
                DTResources.PropertysheetInsertcomponentTitle,
                DisplayName);
            
            return EditProperties<T>(ref compDef, title, DTResources.PropertysheetInsertcomponentPrompt);
        }

        protected Boolean EditCompDef<T>(ref T compDef) where T : CompDef
        {
            string title = StringHelper.SafeFormat(
                DTResources.PropertysheetEditcomponentTitle,
                DisplayName);

            return EditProperties<T>(ref compDef, title, DTResources.PropertysheetEditcomponentPrompt);
        }

        /// <summary>
        /// Launches the UI to edit component properties.
        /// </summary>
        /// <returns><B>true</B> if the caller should proceed with the insertion/edit operation;
        /// otherwise <B>false</B>.</returns>
        private Boolean EditProperties<T>(ref T compDef, String title, String prompt) where T: CompDef
        {
            using (PropertyEditorDialog pgui = new PropertyEditorDialog(title, prompt, compDef, Designer))
            {
                if (pgui.ShowDialog(ParentWindow.GetInstance) != DialogResult.OK)
                    return false;
                compDef = (T)pgui.SelectedObject;
            }
            return true;
        }
    }
}
