using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.compdef.cache;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.common.workbook;
using oracle.adf.client.windows.excel.designtime.pagedef;
using oracle.adf.client.windows.excel.designtime.res;
using oracle.adf.client.windows.excel.designtime.uicomponent;
using oracle.adf.client.windows.excel.om.api;
using COM = System.Runtime.InteropServices;

namespace oracle.adf.client.windows.excel.designtime
{
    /// <summary>
    /// This class wraps a worksheet extension with definition cache capability, 
    /// and provides an API for worksheet component UI management.
    /// </summary>
    internal sealed class WorksheetComponents
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="designerWorksheet">The worksheet.</param>
        internal WorksheetComponents(DesignerWorksheet designerWorksheet)
        {
            if (designerWorksheet == null)
            {
                throw new ArgumentNullException("designerWorksheet");
            }

            this.m_designerWorksheet = designerWorksheet;

            m_componentFactory = new ComponentFactory(m_designerWorksheet.Designer);
        }

        internal void InsertComponent(UIComponentPaletteItem paletteItem)
        {
            if (paletteItem == null)
            {
                throw new ArgumentNullException("paletteItem");
            }

            // Step 1 - requires currently active range
            ExcelRange targetRange = ExcelApplication.Instance.GetActiveRange();
            if (targetRange == null)
            {
                Logger.CommonLogger.LogVerbose("exit early - active range is null");
                return;
            }

            Logger.CommonLogger.LogInfo(
                "Attempting to insert component ({0}) at {1}", paletteItem, targetRange);

            // Step 2 - Check Excel range for overlap/intersection with ADF components
            if (ComponentExists(targetRange))
            {
                Logger.CommonLogger.LogVerbose(
                    "exit without inserting - target range already occupied");
                return;
            }

            // step 3 - Get new component instance
            DTComponent dtComponent;
            if (!m_componentFactory.GetComponent(paletteItem, out dtComponent))
            {
                Logger.CommonLogger.LogVerbose(
                    "Insert component cancelled: (user or programmatic cancellation)");
                return;
            }

            // step 4 - insert new component
            dtComponent.Insert(targetRange);

            m_designerWorksheet.UpdateFootprint();

            Logger.CommonLogger.LogVerbose("exit");
        }

        /// <summary>
        /// Insert component flow - commonly used for new bindings. Business logic summary:
        ///
        /// 1. Check if a component already exists and don't overwrite it. (Commonly used for inserting new bindings)
        /// 2. For multi-type bindings, show a dialog to allow user to pick the best matching component type
        /// 3. Insert new component.
        /// <para/>
        /// It is <b>not</b> part of the public API of this class (nor should it be). However, the use of internal
        /// visibility aids unit testing.
        /// </summary>
        /// <param name="targetRange">The target range to insert the component.</param>
        /// <param name="binding">The underlying pagedef binding to use in the new component.</param>
        /// <returns><c>true</c> if a component was inserted, or <c>false</c> otherwise, e.g. target area not empty</returns>
        internal bool InsertBinding(ExcelRange targetRange, PageDefBinding binding)
        {
            // Step 1 - Check Excel range for overlap/intersection with ADF components
            if (!binding.Type.Equals("action", StringComparison.OrdinalIgnoreCase)
                && ComponentExists(targetRange))
            {
                return false; // exit early - target range already occupied
            }

            // Step 2 - Pick the target Component type if more than one option
            UIComponentPaletteItem item;
            if (!PickComponent(binding, out item))
            {
                return false;
            }

            // Step 3 - Insert new Component into Excel
            return InsertNewComponent(binding, item, targetRange);
        }

        /// <summary>
        /// Inserts the component given the target range and binding and component type to use.
        /// </summary>
        /// <param name="binding">The underlying pagedef binding to use in the new component.</param>
        /// <param name="item">The design-time object model item that describes the component to be created.</param>
        /// <param name="targetRange">The target range to insert the component.</param>
        /// <returns><c>true</c> if insert successful, or <c>false</c> if component insertion cancelled.</returns>
        internal bool InsertNewComponent(PageDefBinding binding, UIComponentPaletteItem item, ExcelRange targetRange)
        {
            // Get new component instance
            DTComponent dtComponent;
            if (!m_componentFactory.GetComponent(item, out dtComponent))
            {
                Logger.CommonLogger.LogVerbose(
                    "Insert component cancelled: (user or programmatic cancellation)");
                return false;
            }

            Logger.CommonLogger.LogInfo(
                "Inserting new component. Location: {0}, Binding: {1}, Component: {2}", targetRange, binding, item);

            // Insert new component
            return dtComponent.Insert(binding, targetRange);
        }

        /// <summary>
        /// Open The direct edit dialog for the active component.
        /// </summary>
        /// <param name="target">The target range.</param>
        internal void DirectEdit(ExcelRange target)
        {
            if (target.IsSingleCell)
            {
                // Check if there is a potential drag and drop from PageDef or Palette
                DragDropChange dd = new DragDropChange(target);
                if (dd.IsValid)
                {
                    ProcessDragDropChange(dd);
                    return;
                }

                ProcessSingleCellChange(target);
            }
            else
            {
                ProcessMultiCellChange(target);
            }
        }

        /// <summary>
        /// If the targeted cell contains a component, DirectEdit that component.
        /// If not, check for any base tables that intersect the target cell.
        /// The cell may be empty if a drag drop operation failed mid-process.
        /// </summary>
        /// <param name="cell">The target cell(s).</param>
        private void ProcessSingleCellChange(ExcelRange cell)
        {
            CellComponentDefCache defCache = m_designerWorksheet.DefCache.GetComponentAt(cell);

            if (defCache == null)
            {
                defCache = GetIntersectingBaseTable(cell);

                if (defCache == null)
                {
                    return;
                }
            }

            DTCellComponent dtCellComponent = m_componentFactory.GetCellComponent(defCache);

            Logger.CommonLogger.LogVerbose("direct edit component: {0} at {1}",
                dtCellComponent, cell);

            // Delete the component if the value in the upper left corner is blank
            // Except if the component is a BaseTable
            object cellValue = cell.Value2;
            if (string.IsNullOrEmpty(cellValue != null ? cellValue.ToString() : null) &&
                !(dtCellComponent is DTBaseTable))
            {
                dtCellComponent.Delete();
            }
            else
            {
                dtCellComponent.DirectEdit(cell);
            }
        }

        /// <summary>
        /// Performs a drag and drop action based on data provided by a <c>DragDropChange</c>.
        /// </summary>
        /// <param name="dd">The <c>DragDropChange</c>.</param>
        private void ProcessDragDropChange(DragDropChange dd)
        {
            Logger.CommonLogger.LogVerbose("entry");

            ClearPayloadFromTargetCell(dd);

            switch (dd.Type)
            {
                case DragDropChangeType.InsertBinding:
                    InsertBinding(dd.Target, dd.Data);
                    break;
                case DragDropChangeType.InsertComponent:
                    InsertComponent(UIComponentList.FindPaletteItem(dd.Data));
                    break;
                default:
                    throw new NotSupportedException(
                        "Unexpected type: " + dd.Type);
            }
        }

        /// <summary>
        /// Inserts a component at a target cell based on a binding.
        /// </summary>
        /// <param name="cell">The target <c>ExcelRange</c> (cell).</param>
        /// <param name="bindingId">The id of a binding that exists in the PageDef.</param>
        private void InsertBinding(ExcelRange cell, string bindingId)
        {
            if (cell == null)
            {
                throw new ArgumentNullException("cell");
            }
            if (bindingId == null)
            {
                throw new ArgumentNullException("bindingId");
            }

            PageDefBinding binding = m_designerWorksheet.PageDef.FindBinding(bindingId, null);
            if (binding == null)
            {
                MsgUtils.ReportWarning(StringHelper.SafeFormat(
                    DTResources.WarningBindingNotFoundInPageDef, bindingId));
                return;
            }

            InsertBinding(cell, binding);
        }

        /// <summary>
        /// Drag and drop from workbook to workbook, actually stores a temp value in the cell.
        /// We need to undo before we insert.
        /// </summary>
        /// <param name="dd">The drag-drop change.</param>
        private static void ClearPayloadFromTargetCell(DragDropChange dd)
        {
            try
            {
                // WORKAROUND - causes excel to throw a non-fatal COMException 
                //              "Microsoft Excel can not undo this action"
                //              Please see <see cref="PaletteButton.DragDropStart" />
                //              for more information.
                ExcelApplication.Instance.Undo();
            }
            catch (COM.COMException ex)
            {
                // Copy from app-to-app drag/drop payload is already cleared
                if (ex.ErrorCode == HResult.OfficeInteropCallFailed)
                {
                    dd.Target.Value2 = string.Empty;
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Reports to the user that components can't be edited in a certain range.
        /// </summary>
        /// <param name="target">The target <c>ExcelRange</c>.</param>
        private void ProcessMultiCellChange(ExcelRange target)
        {
            ExcelWorksheet worksheet = target.Worksheet;

            if (m_designerWorksheet.Footprint.Count == 0)
            {
                return;
            }

            ExcelRange designerComponentCells = worksheet.GetRange(m_designerWorksheet.Footprint);
            if (designerComponentCells == null)
            {
                Logger.CommonLogger.LogVerbose("The worksheet footprint range is empty");
                return;
            }

            // Alert and undo if range intersects with component space
            // Include edge cases
            if (target.Intersects(designerComponentCells))
            {
                string title = DTResources.DesignerEditComponentPropertiesTitle;

                MsgUtils.Alert(
                    DTResources.DesignerCannotEditComponentsInRangePrompt,
                    title,
                    MessageBoxIcon.Exclamation);

                try
                {
                    ExcelApplication.Instance.Undo();
                }
                catch (COM.COMException e)
                {
                    // if the Undo action does not work for a simple paste;
                    if (e.ErrorCode == HResult.OfficeInteropCallFailed)
                    {
                        Logger.CommonLogger.LogVerbose(
                            "Attempt to invoke Excel Undo failed with a COMException. Message: {0}",
                            e.Message);

                        // we try to revert the cached footprint from the document, re-assert the 
                        // designer state
                        m_designerWorksheet.Designer.Reinitialize();
                    }
                    else
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Clears binding placeholder values in the Excel worksheet footprint, that is, placeholders that
        /// represent ADF/metadata represented as rows, e.g. button, tables and panels.
        /// <para/>
        /// NOTE: Not to besmirched with <c>ExcelWorkbook.ClearAllBindings</c> which clears <b>all</b> values.
        /// </summary>
        internal void ClearPlaceholderContent()
        {
            if (IsWorksheetInvalid)
            {
                Logger.CommonLogger.LogVerbose("Skipping deleted/invalid worksheet");
                return;
            }

            Logger.CommonLogger.LogVerbose("entry - worksheet: {0}",
                m_designerWorksheet.Worksheet);

            List<string> inlineFootprints = new List<string>();
            foreach (CellComponentDefCache defCache in m_designerWorksheet.DefCache.AllComponents)
            {
                // Buttons handled separately since IsSingleCell cannot access shapes in Excel OM
                if (defCache is ButtonDefCache)
                {
                    continue;
                }

                List<string> footprint = defCache.GetFootprintAddresses();
                if (footprint == null)
                {
                    continue;
                }

                // All cells have to be cleared individually since merged cells are two dimensional
                if (defCache is BaseTableDefCache)
                {
                    m_designerWorksheet.Worksheet.GetRange(footprint).ClearContents();
                }
                else
                {
                    inlineFootprints.AddRange(footprint);
                }
            }

            if (inlineFootprints.Count > 0)
            {
                m_designerWorksheet.Worksheet.GetRange(inlineFootprints).ClearContents();
            }

            Logger.CommonLogger.LogVerbose("exit");
        }

        /// <summary>
        /// Clears the extra header formatting for migrated af:table cells.
        /// </summary>
        internal void ClearTableExtraHeaderFormat()
        {
            if (IsWorksheetInvalid)
            {
                Logger.CommonLogger.LogVerbose("Skipping deleted/invalid worksheet");
                return;
            }

            Logger.CommonLogger.LogVerbose("entry - worksheet: {0}",
                m_designerWorksheet.Worksheet);

            List<string> extraHeaderFootprints = new List<string>();
            foreach (CellComponentDefCache defCache in m_designerWorksheet.DefCache.AllComponents)
            {
                // No params will be removed from af:table
                // This is needed for the regular table to baseTable upgrades
                if (defCache is TableDefCache)
                {
                    TableDefCache tableDefCache = (TableDefCache)defCache;
                    extraHeaderFootprints.AddRange(tableDefCache.GetExtraHeaderAddresses());
                }
            }

            if (extraHeaderFootprints.Count > 0)
            {
                m_designerWorksheet.Worksheet.GetRange(extraHeaderFootprints).ClearFormats();
            }

            return;
        }

        /// <summary>
        /// Clears the formatting from the cells of the worksheet.
        /// Useful to clear red colour from missing based bindings, see Issue 1217771.
        /// </summary>
        internal void ClearPlaceholderStyle()
        {
            if (IsWorksheetInvalid)
            {
                Logger.CommonLogger.LogVerbose("Skipping deleted/invalid worksheet");
                return;
            }

            Logger.CommonLogger.LogVerbose("entry - worksheet: {0}",
                m_designerWorksheet.Worksheet);

            List<string> inlineFootprints = new List<string>();
            foreach (CellComponentDefCache defCache in m_designerWorksheet.DefCache.AllComponents)
            {
                // Buttons handled separately since IsSingleCell cannot access shapes in Excel OM
                if (defCache is ButtonDefCache)
                {
                    continue;
                }

                List<string> footprint = defCache.GetFootprintAddresses();
                if (footprint == null)
                {
                    continue;
                }

                inlineFootprints.AddRange(footprint);
            }

            // Clear the formatting on the cells which are components
            if (inlineFootprints.Count > 0)
            {
                m_designerWorksheet.Worksheet.GetRange(inlineFootprints).ClearFormats();
            }

            Logger.CommonLogger.LogVerbose("exit");
        }

        /// <summary>
        /// Converts Pre-11g Toolbar, Toolbox and Navigation to new Ribbon commands.
        /// </summary>
        /// <returns>Count of buttons migrated to ribbon.</returns>
        internal int MigrateButtons()
        {
            if (IsWorksheetInvalid)
            {
                Logger.CommonLogger.LogVerbose("Skipping deleted/invalid worksheet");
                return 0;
            }
            
            Logger.CommonLogger.LogVerbose("entry - worksheet: {0}",
                m_designerWorksheet.Worksheet);

            List<WorksheetMenuItem> ribbonAppends = new List<WorksheetMenuItem>();

            List<CellComponentDefCache> buttonDefCacheList =
                new List<CellComponentDefCache>();

            foreach (CellComponentDefCache defCache in m_designerWorksheet.DefCache.AllComponents)
            {
                if (defCache is ButtonDefCache)
                {
                    buttonDefCacheList.Add(defCache);
                }
            }

            foreach (CellComponentDefCache defCache
                in m_designerWorksheet.DefCache.GetValidComponentsByType(typeof(ButtonDefCache)))
            {
                ribbonAppends.Add(ConvertButtonToRibbonCommand(defCache));
            }

            if (ribbonAppends.Count > 0)
            {
                m_designerWorksheet.DefCache.AppendRibbonCommands(ribbonAppends);
            }

            // Remove all button placeholders - including invalid ones from 
            // excel definitions cache list.
            foreach (CellComponentDefCache defCache in buttonDefCacheList)
            {
                defCache.Delete();
            }

            Logger.CommonLogger.LogVerbose("exit - count: {0}",
                ribbonAppends.Count);

            return ribbonAppends.Count;
        }

        /// <summary>
        /// Converts a button definition cache to a ribbon command.
        /// </summary>
        /// <param name="defCache">The definition cache to convert to ribbon.</param>
        private static WorksheetMenuItem ConvertButtonToRibbonCommand(CellComponentDefCache defCache)
        {
            WorksheetMenuItem worksheetMenuItem = ((ButtonDefCache)defCache).CreateRibbonCommand();

            Logger.CommonLogger.LogInfo(
                "Converted button ID {0} to ribbon command.", worksheetMenuItem.ID);

            return worksheetMenuItem;
        }

        /// <summary>
        /// Draws all valid component definition caches on the associated worksheet.
        /// </summary>
        internal void DrawComponents()
        {
            if (IsWorksheetInvalid)
            {
                Logger.CommonLogger.LogVerbose("Skipping deleted/invalid worksheet");
                return;
            }

            Logger.CommonLogger.LogVerbose("entry - worksheet: {0}",
                m_designerWorksheet.Worksheet);

            foreach (CellComponentDefCache defCache in m_designerWorksheet.DefCache.ValidComponents)
            {
                m_componentFactory.GetCellComponent(defCache).Draw();
            }

            Logger.CommonLogger.LogVerbose("exit");
        }

        /// <summary>
        /// Determines if the given range intersects any of the cache components
        /// </summary>
        /// <param name="target">The range to check.</param>
        internal bool IsThereAnIntersectingComponentAt(ExcelRange target)
        {
            return GetIntersectingComponentAt(target) != null;
        }

        /// <summary>
        /// Identifies a ADFdi UI Component at a target cell.
        /// </summary>
        /// <param name="target">The target range.</param>
        /// <returns>The definition cache of the <c>CellComponentDefCache</c>, or <c>null</c> if not found.</returns>
        internal CellComponentDefCache GetIntersectingComponentAt(ExcelRange target)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            if (target.IsInMergedArea)
            {
                target = target.GetUpperLeftCorner();
            }

            if (!target.IsSingleCell)
            {
                return null;
            }

            CellComponentDefCache defCache = m_designerWorksheet.DefCache.GetComponentAt(target);
            if (defCache == null)
            {
                defCache = GetIntersectingBaseTable(target);
            }

            return defCache;
        }

        /// <summary>
        /// Edits the component at the specified target range. It checks if a ADFdi UI
        /// Component exists at the specified location before invoking the
        /// component-specific Edit method.
        /// </summary>
        /// <param name="target">The target to the edited.</param>
        internal void EditComponent(ExcelRange target)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            Logger.CommonLogger.LogVerbose(
                "entry: target={0}", target);

            CellComponentDefCache defCache = GetIntersectingComponentAt(target);

            if (defCache != null)
            {
                m_componentFactory.GetCellComponent(defCache).Edit();
                m_designerWorksheet.UpdateFootprint();
            }
            else
            {
                MsgUtils.ReportWarning(DTResources.DesignerPropertysheetComponentnotfound);
            }

            Logger.CommonLogger.LogVerbose("exit");
        }

        internal DTCellComponent GetDTCellComponent(ExcelRange target)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            CellComponentDefCache defCache = m_designerWorksheet.DefCache.GetComponentAt(target);
            if (defCache == null)
            {
                return null;
            }

            return m_componentFactory.GetCellComponent(defCache);
        }

        /// <summary>
        /// Checks target area for components, and warn user if exist.
        /// </summary>
        /// <param name="origin">Inserting origin.</param>
        /// <returns><c>true</c> if any components are found for the target area.</returns>
        private bool ComponentExists(ExcelRange origin)
        {            
            if (m_designerWorksheet.DefCache.GetComponentAt(origin) != null)
            {
                MsgUtils.ReportWarning(StringHelper.SafeFormat(
                    DTErrors.WarningAuthoringPaneComponentexists.Text, origin.Address));

                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Gets the footprint list for the current worksheet.
        /// </summary>
        /// <param name="exemptFootprintsList">The exempt footprints list.</param>
        internal List<string> GetWorksheetFootprintStrings(List<List<string>> exemptFootprintsList)
        {
            List<string> workSheetFootprints = new List<string>();

            foreach (CellComponentDefCache defCache in m_designerWorksheet.DefCache.AllComponents)
            {
                List<string> footprint = defCache.GetFootprintAddresses();
                if (footprint != null && !IsExempted(exemptFootprintsList, footprint))
                {
                    // this may result in duplicate addresses if a single cell
                    // receives multiple bindings, but since this is only used to
                    // get target ranges for a clear functions, the duplicates
                    // should not have any effect
                    workSheetFootprints.AddRange(footprint);
                }
            }

            return workSheetFootprints;
        }

        /// <summary>
        /// The exempt footprint list has the footprints to be skipped. If the given
        /// footprint is matched with the exempted footprint list, then return true,
        /// otherwise false.
        /// </summary>
        /// <param name="exemptList">The exempt list that should be ignored</param>
        /// <param name="footprint">The footprint to check if it should be ignored</param>
        /// <returns>true if given footprint</returns>
        private static bool IsExempted(List<List<string>> exemptList, List<string> footprint)
        {
            if (exemptList == null)
            {
                return false;
            }

            foreach (List<string> exemptFootprint in exemptList)
            {
                if (TempExcelUtils.AreFootprintsEqual(exemptFootprint, footprint))
                {
                    return true;
                }
            }

            return false;
        }
        
        /// <summary>
        /// Get the footprint range for the current worksheet.
        /// </summary>
        /// <param name="exemptFootprintsList">The exempt footprints list.</param>
        internal ExcelRange GetWorksheetFootprintRange(List<List<string>> exemptFootprintsList)
        {
            List<string> workSheetFootprints = GetWorksheetFootprintStrings(exemptFootprintsList);
            if (workSheetFootprints.Count == 0)
            {
                return null;
            }
            else
            {
                return m_designerWorksheet.Worksheet.GetRange(workSheetFootprints);
            }
        }

        private CellComponentDefCache GetIntersectingBaseTable(ExcelRange cell)
        {
            foreach (CellComponentDefCache defCache in m_designerWorksheet.DefCache.ValidComponents)
            {
                if (defCache is BaseTableDefCache && defCache.Intersects(cell))
                {
                    return defCache;
                }
            }

            return null;
        }

        /// <summary>
        /// Pick a specific Component type for a given binding. May show a dialog if multiple possibilities.
        /// </summary>
        /// <param name="binding">The <c>PageDefBinding</c>.</param>
        /// <param name="item">The chosen component palette item.</param>
        /// <returns><c>true</c> if a component is successfully chosen, <c>false</c> otherwise.</returns>
        private static bool PickComponent(
            PageDefBinding binding,
            out UIComponentPaletteItem item)
        {
            List<UIComponentPaletteItem> validComponents =
                BindingComponentMap.GetComponentList(binding.Type);

            // Skip user ui if only one option for binding type
            if (validComponents.Count == 1)
            {
                item = validComponents[0];
                return true;
            }

            // Create Component Picker dialog box
            string title = DTResources.DialogsChooseComponentToCreate;
            using (SelectUIComponentDialog uiSelectorDialog =
                        new SelectUIComponentDialog(validComponents, title))
            {
                if (uiSelectorDialog.ShowDialog(ParentWindow.GetInstance) != DialogResult.OK)
                {
                    item = null;
                    return false;
                }
                item = uiSelectorDialog.SelectedItem;
            }

            return true;
        }

        #region Variables & Constants

        /// <summary>
        /// The owner Excel worksheet.
        /// </summary>
        private DesignerWorksheet m_designerWorksheet;

        /// <summary>
        /// The factory that creates design-time components.
        /// </summary>
        private ComponentFactory m_componentFactory;

        #endregion Variables & Constants

        #region Properties

        /// <summary>
        /// Gets whether the underlying Excel Worksheet is valid for use or has been deleted.
        /// </summary>
        private bool IsWorksheetInvalid
        {
            get
            {
                return m_designerWorksheet.Worksheet == null ||
                    m_designerWorksheet.Worksheet.IsDeleted;
            }
        }

        #endregion Properties
    }
}
