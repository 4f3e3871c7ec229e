using System;
using System.Collections.Generic;
using System.Windows.Forms;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.compdef.cache;
using oracle.adf.client.windows.excel.designtime.res;
using oracle.adf.client.windows.excel.om.api;

namespace oracle.adf.client.windows.excel.designtime
{
    /// <summary>
    /// WorksheetManager</summary>
    /// <remarks>
    /// Manages worksheet collection of ADF components.
    /// Work together with CompDefCacheManager to keep a list of ADF WorksheetDefCache(s).
    /// Keeps a map of DesignerWorksheet(s).
    /// Always associates a DesignerWorksheet with the current Worksheet.
    ///  - associates WorksheetDefCache with DesignerWorksheet to capture existing footprint
    ///  - links DesignerWorksheet with an ExcelWorksheet
    ///  - tracks new ADF components to track new footprints
    ///  - handles footprint creation for tracked components regardless of the worksheet on
    /// which the new footprint is created
    /// On each background task:
    ///  - updates the footprint of the current DesignerWorksheet
    /// Provides worksheet services to other classes e.g. AuthoringPane, DTComponent, UI Controllers - StyleController
    /// </remarks>
    internal sealed class WorksheetManager
    {
        #region constructor
        internal WorksheetManager(WorkbookDesigner designer)
        {
            m_designer = designer;
            Initialize();
        }

        private void Initialize()
        {
            // create a DesignerWorksheet for each valid worksheet
            foreach (WorksheetDefCache worksheetDefCache in m_designer.CompDefCacheManager.WorkbookDefCache.ValidWorksheets)
            {
                m_sheetMap.Add(worksheetDefCache.Worksheet, new DesignerWorksheet(m_designer, worksheetDefCache));
            }

        }
        #endregion constructor

        #region properties
        /// <summary>
        /// Get the current DesignerWorksheet, return null if current sheet isn't a worksheet e.g. chart
        /// </summary>
        internal DesignerWorksheet CurrentWorksheet
        {
            get;
            private set;
        }

        #endregion properties
        #region worksheet Activation

        /// <summary>
        /// Assume for now that every worksheet activation change is a potential component shift.
        /// When a component detects at a BT that it has shifted, it will force a background task.
        /// Background update checks shift only for current sheet and components with footprints OR cell references.
        /// So it's important to ensure that worksheets are updated BEFORE the actual activation change,
        /// so that the current worksheet identifies the new active worksheet, so that (1) any worksheet components are updated and
        /// (2) any cell references may be updated.
        /// </summary>
        /// <param name="excelWorksheet">new active worksheet</param>
        internal void ActivateWorksheet(ExcelWorksheet excelWorksheet)
        {
            Logger.CommonLogger.LogVerbose("entry");

            if (TryActivateReservedSheet(excelWorksheet))
            {
                return;
            }

            DesignerWorksheet oldSheet = CurrentWorksheet;
            DesignerWorksheet newSheet;

            if (!m_sheetMap.TryGetValue(excelWorksheet, out newSheet))
            {
                newSheet = new DesignerWorksheet(m_designer, excelWorksheet);
                m_sheetMap[excelWorksheet] = newSheet;
            }

            CurrentWorksheet = newSheet;
            CurrentWorksheet.UpdateFootprint();
            m_designer.AuthoringPane.RefreshForWorksheetActivation(oldSheet);
            CurrentWorksheet.HookEvents();

            Logger.CommonLogger.LogVerbose("exit");
        }

        private void ActivateNonWorksheet()
        {
            DesignerWorksheet oldSheet = CurrentWorksheet;
            CurrentWorksheet = null;
            m_designer.AuthoringPane.RefreshForWorksheetActivation(oldSheet);
        }

        /// <summary>
        /// If new active sheet is reserved, prevent designtime to activate,
        ///  but set state, allowing modifications and deletes.
        /// </summary>
        /// <param name="newSheet">newly activated worksheet</param>
        /// <returns>true if sheet is reserved</returns>
        private bool TryActivateReservedSheet(ExcelWorksheet newSheet)
        {
            bool isReservedSheet = IsReservedSheet(newSheet.Name);

            if (isReservedSheet)
            {
                m_designer.AuthoringPane.SetInsertBindingsButtonEnablement(false);
            }

            return isReservedSheet;
        }

        /// <summary>
        /// Determines if a sheet is a reserved worksheet based on the sheet's name.
        /// </summary>
        /// <param name="sheetName">The name of the Excel worksheet.</param>
        /// <returns>True if the worksheet is a reserved sheet; otherwise, false.</returns>
        private static bool IsReservedSheet(string sheetName)
        {
            return "_ADFDI_Metadata".Equals(sheetName, StringComparison.OrdinalIgnoreCase)
                || "_ADFDI_Parameters".Equals(sheetName, StringComparison.OrdinalIgnoreCase);
        }

        private IEnumerable<DesignerWorksheet> IntegratedWorksheets
        {
            get
            {
                return m_sheetMap.Values;
            }
        }
        #endregion

        #region Migration of Buttons to Ribbon Commands
        internal void MigrateButtons()
        {
            Logger.CommonLogger.LogVerbose("entry");

            if (m_designer.CompDefCacheManager.HasButtons())
            {
                int numberOfMigrations = 0;

                foreach (DesignerWorksheet worksheet in IntegratedWorksheets)
                {
                    numberOfMigrations += worksheet.Components.MigrateButtons();
                }

                string message = StringHelper.SafeFormat(DTResources.ButtonMigrationResults, numberOfMigrations);
                string caption = StringHelper.SafeFormat(DTResources.DesignerName, "ADF Desktop Integration");
                MsgUtils.Message(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
            }

            Logger.CommonLogger.LogVerbose("exit");
        }
        #endregion Migration of Buttons to Ribbon Commands

        #region Draw All Components
        internal void DrawAllComponents()
        {
            Logger.CommonLogger.LogVerbose("entry");

            ExcelApplication.Instance.InvokeWithNoScreenUpdating(() =>
            {
                // for each worksheet, I want to call DrawComponents
                foreach (DesignerWorksheet worksheet in IntegratedWorksheets)
                {
                    worksheet.Components.DrawComponents();
                }
            });

            Logger.CommonLogger.LogVerbose("exit");
        }
        #endregion Draw All Components

        #region Refresh All CellComponent Placeholder Content
        internal void ClearAllComponentPlaceholderContent()
        {
            Logger.CommonLogger.LogVerbose("entry");

            // for each worksheet, I want to call ClearPlaceholderContent
            foreach (DesignerWorksheet worksheet in IntegratedWorksheets)
            {
                worksheet.Components.ClearPlaceholderContent();
            }

            Logger.CommonLogger.LogVerbose("exit");
        }
        #endregion Refresh All CellComponent PlaceholderContent

        #region Refresh All Components Extra Table Headers
        internal void ClearAllTableExtraHeaderFormat()
        {
            Logger.CommonLogger.LogVerbose("entry");

            // for each worksheet, I want to call ClearTableExtraHeaderFormat
            foreach (DesignerWorksheet worksheet in IntegratedWorksheets)
            {
                worksheet.Components.ClearTableExtraHeaderFormat();
            }

            Logger.CommonLogger.LogVerbose("exit");
        }
        #endregion Refresh All CellComponent PlaceholderContent

        #region Clear All CellComponent Placeholder Style
        internal void ClearAllComponentPlaceholderStyle()
        {
            Logger.CommonLogger.LogVerbose("entry");

            // for each worksheet, I want to call ClearPlaceholderStyle
            foreach (DesignerWorksheet worksheet in IntegratedWorksheets)
            {
                worksheet.Components.ClearPlaceholderStyle();
            }

            Logger.CommonLogger.LogVerbose("exit");
        }
        #endregion Refresh All CellComponent PlaceholderStyle


        internal BaseTableDef BaseTableBeingEdited { get; set; }

        internal CellComponent ComponentBeingInserted { get; set; }


        internal void HookEvents()
        {
            if (m_eventsHooked)
            {
                return;
            }

            m_designer.Workbook.Application.SheetActivated += HandleWorksheetActivated;
            m_designer.Workbook.WorksheetDeactivated += HandleWorksheetDeactivated;
            m_eventsHooked = true;
        }

        /// <summary>
        /// WorksheetManager needs to UnHookEvents under two cases.
        /// 1) When the workbook is closing to prevent service and store actions later.
        /// 2) On a reloadMetadata action to load the Metadata into the newly recreated background store.
        /// </summary>
        internal void UnHookEvents()
        {
            if (CurrentWorksheet != null)
            {
                CurrentWorksheet.UnhookEvents();
            }

            if (!m_eventsHooked)
            {
                return;
            }

            m_designer.Workbook.Application.SheetActivated -= HandleWorksheetActivated;
            m_designer.Workbook.WorksheetDeactivated -= HandleWorksheetDeactivated;
            m_eventsHooked = false;
        }

        private void HandleWorksheetActivated(object sender, SheetEventArgs e)
        {
            if (!m_designer.Workbook.Equals(ExcelApplication.Instance.ActiveWorkbook))
            {
                return;
            }

            if (e.IsWorksheetEvent)
            {
                ActivateWorksheet(e.Worksheet);
            }
            else
            {
                ActivateNonWorksheet();
            }
        }

        private void HandleWorksheetDeactivated(object sender, WorksheetEventArgs e)
        {
            if (CurrentWorksheet == null || !e.Worksheet.Equals(this.CurrentWorksheet.Worksheet))
            {
                return;
            }

            CurrentWorksheet.UnhookEvents();
        }

        #region data members
        private bool m_eventsHooked = false;
        private WorkbookDesigner m_designer;
        private Dictionary<ExcelWorksheet, DesignerWorksheet> m_sheetMap = new Dictionary<ExcelWorksheet, DesignerWorksheet>();
        #endregion data members
    }
}
