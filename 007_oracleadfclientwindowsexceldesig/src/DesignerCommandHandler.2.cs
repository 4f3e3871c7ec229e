/*
 * Carries out the ADFdi ribbon commands against one WorkbookDesigner, which every method reaches
 * through m_designer for the current worksheet, workbook settings or definition cache. Component
 * commands work on the active Excel range: they stop while a cell is in edit mode, resolve the
 * range to cached component definitions, edit or delete the matching component, then recompute the
 * worksheet footprint and refresh the context menu. Workbook-property editing opens a property
 * dialog with an extra reset-ID verb and, on OK, stores the edited definition and notifies the
 * designer. Publish, export and import hand the work to helper objects, and a successful import
 * reboots the designer.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using oracle.adf.client.windows;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.workbook;
using oracle.adf.client.windows.excel.designtime.propertysheet;
using oracle.adf.client.windows.excel.designtime.res;
using oracle.adf.client.windows.excel.designtime.uicomponent;
using oracle.adf.client.windows.excel.om.api;

namespace oracle.adf.client.windows.excel.designtime
{
    /// <summary>
    /// This is the class that implements the commands performed by the ADFdi ribbon.
    /// </summary>
    public sealed class DesignerCommandHandler
    {
        #region Constructor

        /// <summary>
        /// Stores the designer without a null check; every command dereferences it, so a null
        /// designer would only fail once a command runs.
        /// </summary>
        internal DesignerCommandHandler(WorkbookDesigner designer)
        {
            m_designer = designer;
        }
        #endregion Constructor

        private WorkbookDesigner m_designer;

        #region Command operations

        /// <summary>
        /// Launch the "Select Component Type" dialog box (a.k.a. the component picker.)
        /// See also UIComponentInsertDialog.cs.
        /// </summary>
        public void InsertComponent(String paletteItemId)
        {
            if (paletteItemId == null)
                throw new ArgumentNullException("paletteItemId");

            // The string overload looks the id up through UIComponentList and passes the result
            // on; if that lookup yields null, the overload below throws ArgumentNullException.
            InsertComponent(UIComponentList.FindPaletteItem(paletteItemId));
        }

        internal void InsertComponent(UIComponentPaletteItem paletteItem)
        {
            if (paletteItem == null)
                throw new ArgumentNullException("paletteItem");

            // Insertion targets the designer's current worksheet, and the context menu is
            // refreshed afterwards so it reflects the inserted component.
            m_designer.WorksheetManager.CurrentWorksheet.Components.InsertComponent(paletteItem);
            m_designer.RefreshContextMenu();
        }

        /// <summary>
        /// Remove the component for the active range, whether single or multiple cells, if
        /// the active range corresponds to a component.
        ///
        /// Support deleting multiple components at a time! 
        /// </summary>
        public void DeleteComponent()
        {
            Logger.CommonLogger.LogVerbose("enter");
            var activeRange = ExcelApplication.Instance.GetActiveRange();
            if (activeRange == null)
            {
                Logger.CommonLogger.LogVerbose("active range is null");
                return;
            }
            // This check runs after the null-range test, so with no active range the command
            // returns silently instead of showing the edit-mode message.
            if (DialogUtils.DisallowCommandIfEditMode(DTResources.DeleteComponentTitle))
                return;
            // Collects the origin range of each cached component definition returned for the
            // selection; an empty list means there is nothing to delete and produces a warning.
            var componentOriginList = GetComponentOriginsForDeletion(activeRange);
            var deleteCount = componentOriginList.Count;
            Logger.CommonLogger.LogVerbose("delete component initiated: {0}, {1} component(s) selected", activeRange, deleteCount);
            if (deleteCount == 0)
            {
                MsgUtils.ReportWarning(DTResources.DesignerPropertysheetComponentnotfound);
                return;
            }
            // A single component is deleted with Delete and no confirmation prompt, while two or
            // more go through DeleteMultipleComponents, which asks first.
            if (deleteCount == 1)
            {
                var toDelete = componentOriginList[0];
                var dtComponent = m_designer.WorksheetManager.CurrentWorksheet.Components.GetDTCellComponent(toDelete);
                // GetDTCellComponent can return null for the origin; then nothing is deleted and
                // the footprint is not recomputed, but the context menu is still refreshed below.
                if (dtComponent != null)
                {
                    Logger.CommonLogger.LogVerbose("delete the component at location {0}", toDelete.Address);
                    dtComponent.Delete();
                    m_designer.WorksheetManager.CurrentWorksheet.UpdateFootprint();
                }
            }
            else
            {
                DeleteMultipleComponents(componentOriginList);
            }
            m_designer.RefreshContextMenu();
        }

        /// <summary>
        /// Asks once for confirmation, with No as the default button, then deletes each component
        /// with SilentDelete and recomputes the footprint once after the loop. For example, 3
        /// origins give a prompt formatted with 3 and, after Yes, a completion message also
        /// formatted with 3, even if some origins had no design-time component.
        /// </summary>
        private void DeleteMultipleComponents(List<ExcelRange> componentOriginList)
        {
            var deleteCount = componentOriginList.Count;
            var dieTitle = DTResources.DeleteComponentTitle;
            if (MsgUtils.Message(
                    StringHelper.SafeFormat(DTResources.AuthoringPaneMultipleComponentsDeleteConfirm, deleteCount),
                    dieTitle,
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Exclamation,
                    MessageBoxDefaultButton.Button2
                    ) != DialogResult.Yes)
            {
                Logger.CommonLogger.LogVerbose("exit - user cancelled");
                return;
            }

            foreach (var x in componentOriginList)
            {
                Logger.CommonLogger.LogVerbose("delete the component at location {0}", x);
                var dtComponent = m_designer.WorksheetManager.CurrentWorksheet.Components.GetDTCellComponent(x);
                if (dtComponent != null)
                {
                    dtComponent.SilentDelete();
                }
            }
            m_designer.WorksheetManager.CurrentWorksheet.UpdateFootprint();
            var message = DTResources.AuthoringPaneMultipleComponentsDeleteDone;
            message = StringHelper.SafeFormat(message, deleteCount);
            MsgUtils.ReportInfo(
                    dieTitle,
                    message);
            Logger.CommonLogger.LogVerbose("exit");
        }

        /// <summary>
        /// Resolves the selection's worksheet to its definition cache through the workbook cache
        /// and returns the origins of the intersecting components in the order the cache yields
        /// them; the list is empty when none intersect.
        /// </summary>
        private List<ExcelRange> GetComponentOriginsForDeletion(ExcelRange selectedRange)
        {
            var originList = new List<ExcelRange>();
            var wb = m_designer.CompDefCacheManager.WorkbookDefCache;
            var wsCache = wb.GetWorksheetDefCache(selectedRange.Worksheet);
            var intersectingCachedComponentDefs = wsCache.GetIntersectingComponents(selectedRange);
            foreach (var ccdc in intersectingCachedComponentDefs)
            {
                originList.Add(ccdc.Origin);
            }
            return originList;
        }

        /// <summary>
        /// editCanceled becomes true only when the dialog closes with something other than OK; if
        /// the workbook settings are null, no dialog is shown and editCanceled stays false.
        /// </summary>
        internal void EditWorkbookProperties (out bool editCanceled)
        {
            editCanceled = false;
            var ws = m_designer.WorkbookSettings;
            if (ws != null)
            {
                // Both values are read from WorkbookDefComplete: the first is kept as the before
                // state for HandleWorkbookPropertiesChanged, and the second is the object shown
                // and edited in the dialog.
                var originalCloneDef = ws.WorkbookDefComplete;
                var adaptedCloneDef = ws.WorkbookDefComplete;

                // Allow user to create a new ID value for this workbook definition
                var site = new AdfdiComponentSite(adaptedCloneDef); 
                // The site adds a reset-ID verb to the property editor; ResetWorkbookID later
                // recovers this definition from the verb's sender.
                site.AddVerb(DTResources.ResetWorkbookIdTitle, ResetWorkbookID);
                adaptedCloneDef.Site = site;

                var propDialog = new PropertyEditorDialog(
                    DTResources.PropertysheetEditcomponentWorkbookTitle,
                    adaptedCloneDef,
                    m_designer);
                try
                {
                    var db = propDialog.ShowDialog(ParentWindow.GetInstance);
                    if (db != DialogResult.OK)
                    {
                        editCanceled = true;
                        return;
                    }
                    // The dialog's selected object is taken as the edited workbook and stored in
                    // the settings first; only then is the designer told of the change with both
                    // the original and edited definitions.
                    adaptedCloneDef = propDialog.SelectedObject as Workbook;
                    ws.SetWorkbookDefAfterEditing(adaptedCloneDef);
                    m_designer.HandleWorkbookPropertiesChanged(originalCloneDef, adaptedCloneDef);
                }
                finally
                {
                    // Disposing in finally releases the dialog on OK, on cancel, and when one of
                    // the save steps throws.
                    propDialog.Dispose();
                }
            }
        }

        public void EditWorkbookProperties()
        {
            Boolean editCanceled;
            EditWorkbookProperties(out editCanceled);
        }

        /// <summary>
        /// If NotifyChanging refuses the change, the user is not prompted; otherwise the
        /// confirmation, with No as the default, must be answered Yes before the ID is reset and
        /// NotifyChanged is raised.
        /// </summary>
        private void ResetWorkbookID (object sender, EventArgs e)
        {
            var clone = AdfdiComponentSite.GetComponentFromVerb(sender) as Workbook;
            if (!AdfdiComponentSite.NotifyChanging(clone))
                return; // don't do stuff.

            var title = DTResources.ResetWorkbookIdTitle;
            if (MsgUtils.Message(
                    DTResources.ResetWorkbookIdConfirm,
                    title,
                    MessageBoxButtons.YesNo, 
                    MessageBoxIcon.Exclamation, 
                    MessageBoxDefaultButton.Button2
                    ) == DialogResult.Yes)
            {
                clone.ResetWorkbookID();
                AdfdiComponentSite.NotifyChanged(clone);
            }
        }

        public void EditWorksheetProperties()
        {
            // With no current worksheet, the command only logs a verbose entry with a new
            // InvalidOperationException and returns, so nothing is thrown to the caller.
            if (m_designer.WorksheetManager.CurrentWorksheet == null)
            {
                Logger.CommonLogger.LogVerbose(new InvalidOperationException(), "Unexpected condition");
                return;
            }
            m_designer.WorksheetManager.CurrentWorksheet.EditProperties();
        }

        public void EditComponent()
        {
            // Unlike DeleteComponent, the edit-mode check here runs before the active range is
            // read.
            if (DialogUtils.DisallowCommandIfEditMode(DesignerRibbonResources.EditCompLabel))
                return;
            var activeRange = ExcelApplication.Instance.GetActiveRange();
            if (activeRange == null)
            {
                Logger.CommonLogger.LogVerbose("active range is null");
                return;
            }
            // A selection inside a merged area is reduced to its upper-left cell, so a merged
            // block such as B2:D2 counts as the single cell B2 and passes the single-cell test
            // below.
            if (activeRange.IsInMergedArea)
                activeRange = activeRange.GetUpperLeftCorner();
            if (!activeRange.IsSingleCell)
            {
                MsgUtils.ReportWarning(DTResources.DesignerCannotEditPropertiesWhenMultipleCellsSelected);
                return;
            }
            m_designer.WorksheetManager.CurrentWorksheet.Components.EditComponent(activeRange);
            m_designer.RefreshContextMenu();
        }

        #endregion Command operations

        #region Import, Export

        public void PublishWorkbook()
        {
            // Each import and export command is blocked while Excel is in cell edit mode;
            // otherwise it hands the work to a new helper built from the designer.
            if (DialogUtils.DisallowCommandIfEditMode(DTResources.DesignerPublishworkbook))
                return;
            var ph = new DesignerPublishHelper(m_designer);
            ph.Publish();
        }

        public void ExportCurrentWorkbook()
        {
            if (DialogUtils.DisallowCommandIfEditMode(DesignerRibbonResources.ExportMetadataScreenTip))
                return;
            var helper = new DesignerMetadataExporter(m_designer);
            helper.Export();
        }

        public void ImportWorkbookMetadata()
        {
            if (DialogUtils.DisallowCommandIfEditMode(DesignerRibbonResources.ImportMetadataScreenTip))
                return;
            var helper = new DesignerMetadataExporter(m_designer);
            // Import writes into the designer's workbook settings. A false result ends the
            // command, and a true one leads to a designer reboot whose success decides whether the
            // completion message appears.
            var imported = helper.Import(m_designer.WorkbookSettings);
            if (!imported)
                return;
            // Now perform a synthetic restart of the designer. This is the only code path
            // that causes the designer to be rebooted.
            var success = m_designer.Reboot();
            if (success)
            {
                MsgUtils.ReportInfo(DesignerRibbonResources.ImportMetadataScreenTip, ExportResources.ImportComplete);
            }
        }
        #endregion Import, Export

        #region Debug operations
        /// <summary>
        /// Force the workbook schema to be saved. 
        ///
        /// This is only useful for debugging ADFdi itself, because most
        /// user tasks will accomplish it through an appropriate point edit.
        /// </summary>
        /// 
        [System.Diagnostics.Conditional("DEBUG")]
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public static void SaveWorkbookDefSchema()
        {
        }
        #endregion Debug operations
    }
}
