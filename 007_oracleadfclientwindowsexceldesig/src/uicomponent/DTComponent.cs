/*
 * Defines the base for design-time components that can be inserted, edited, drawn and deleted on a
 * worksheet. Subclasses implement those operations and a DisplayName, and the base supplies the
 * workbook designer reference and a shared property dialog. EditNewCompDef and EditCompDef differ
 * only in the title and prompt resources they pass to EditProperties. EditProperties shows a
 * BasePropertyEditorDialog over the configuration object and, on OK, replaces the caller's object
 * with the edited one. SetWorkbookDesigner must run before Designer is used; the factory calls it
 * right after construction.
 */
using System;
using System.Windows.Forms;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.excel.designtime.pagedef;
using oracle.adf.client.windows.excel.designtime.propertysheet;
using oracle.adf.client.windows.excel.designtime.res;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common;

namespace oracle.adf.client.windows.excel.designtime.uicomponent
{
    /// <summary>
    /// Base class for component objects that can be inserted/modified on the Excel
    /// worksheet.
    /// </summary>
    abstract class DTComponent
    {
        #region Internal methods

        /// <summary>
        /// Passing a null binding means the component starts with no existing configuration.
        /// </summary>
        internal bool Insert(ExcelRange range)
        {
            return Insert(null, range);
        }

        /// <summary>Insert a new instance of the designtime component in the
        /// workbook.</summary>
        /// <param name="binding">The current configuration for the component.
        /// This can be null.</param>
        /// <param name="range">The range in which we want the new component to go.
        /// Even if the component is not supposed to draw, this can't be null.</param>
        /// <returns>true if the insertion succeeded; false if the insertion failed
        /// or if the user canceled</returns>
        internal abstract bool Insert(PageDefBinding binding, ExcelRange range);

        /// <summary>
        /// Edit the current description for the component
        /// </summary>
        internal abstract void Edit();

        /// <summary>
        /// Edit the component by creating a cell editor overlay on the location of the
        /// the component.  Edit contents in the text box overlay box and then press Enter
        /// or Escape to discard the edits.
        /// </summary>
        /// <param name="cell">The cell location where we want to create the editor</param>
        internal abstract void DirectEdit(ExcelRange cell);

        /// <summary>
        /// (re-)draw the component
        /// </summary>
        internal abstract void Draw();

        /// <summary>
        /// delete the component without user confirmation
        /// </summary>
        internal abstract void SilentDelete();

        /// <summary>
        /// Delete the component (this presents a confirmation dialog before it
        /// deletes)
        /// </summary>
        internal abstract void Delete();

        /// <summary>
        /// Set the designer object
        /// </summary>
        /// <param name="workbookDesigner">The designer that handles data operations
        /// for this component (including edits, connection handling, etc.)</param>
        internal void SetWorkbookDesigner(WorkbookDesigner workbookDesigner)
        {
            // Overwrites any earlier designer; until this is first called, Designer returns null.
            m_workbookDesigner = workbookDesigner;
        }

        #endregion // Internal methods


        #region Protected members

        /// <summary>
        /// The string representation of the component that the user sees;
        /// we assume that all implementers will have such
        /// </summary>
        protected abstract string DisplayName { get; }

        /// <summary>
        /// The workbook designer object associated with this component
        /// </summary>
        protected WorkbookDesigner Designer
        {
            // Null until SetWorkbookDesigner has run.
            get { return m_workbookDesigner; }
        }

        /// <summary>
        /// Open a designtime properties dialog for insertion of the component.
        /// </summary>
        /// <param name="compDef">The initial configuration data of the component
        /// </param>
        /// <returns>true if the user OK'd the dialog (or the dialog was skipped)</returns>
        protected bool EditNewCompDef<T>(ref T compDef)
        {
            // The title fills the insert-title resource with this component's DisplayName, and the
            // prompt is a fixed resource.
            string title = StringHelper.SafeFormat(DTResources.PropertysheetInsertcomponentTitle, DisplayName);
            string intro = DTResources.PropertysheetInsertcomponentPrompt;
            return EditProperties(ref compDef, title, intro);
        }

        /// <summary>
        /// Open a designtime properties dialog for editing of the
        /// component.
        /// </summary>
        /// <returns>true if edited (user OK'd)</returns>
        protected bool EditCompDef<T>(ref T compDef)
        {
            // Same flow as EditNewCompDef, but with the edit title and prompt resources.
            String title = StringHelper.SafeFormat(DTResources.PropertysheetEditcomponentTitle, DisplayName);
            String intro = DTResources.PropertysheetEditcomponentPrompt;
            return EditProperties(ref compDef, title, intro);
        }

        #endregion // Protected members

        #region Private members

        /// <summary>
        /// Returns true with compDef unchanged in headless mode, false with compDef unchanged when
        /// the dialog is not OK'd, and true with compDef replaced by the dialog's selected object
        /// on OK.
        /// </summary>
        private static bool EditProperties<T>(ref T compDef, string title, string prompt)
        {
            BasePropertyEditorDialog dialog = new BasePropertyEditorDialog(title, prompt, compDef);
            try
            {
                // In headless mode no window is shown and the initial configuration is accepted as
                // is.
                if (ClientInfo.Instance.Headless.Enabled)
                {
                    Logger.CommonLogger.LogVerbose("skipping properties dialog due to headless mode");
                    return true;
                }
                // The dialog is modal and owned by ParentWindow.GetInstance; any result other than
                // OK, including Cancel or closing the window, counts as a refusal.
                if (dialog.ShowDialog(ParentWindow.GetInstance) != DialogResult.OK)
                {
                    return false;
                }
                // The cast assumes the dialog returns an object of the type T it was given;
                // otherwise InvalidCastException is thrown after the dialog closes.
                compDef = (T) dialog.SelectedObject;
            }
            finally
            {
                // Runs on every exit path, including the early returns above and a failed cast, so
                // the dialog is always disposed.
                dialog.Dispose();
            }
            return true;
        }

        private WorkbookDesigner m_workbookDesigner;

        #endregion // Private members

    }
}
