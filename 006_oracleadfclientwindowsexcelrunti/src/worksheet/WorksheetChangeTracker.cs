using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.cache;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.excel.runtime.uicomponent;
using oracle.adf.client.windows.excel.runtime.validation;

namespace oracle.adf.client.windows.excel.runtime.worksheet;

/// <summary>
/// Tracks changes to a runtime worksheet
/// </summary>
internal sealed class WorksheetChangeTracker
{
    #region Constants

    private const int LastRowNotInitialized = -1;

    #endregion Constants

    #region Members

    /// <summary>Hooked status of the worksheet change event.</summary>
    private bool m_changeEventIsHooked;

    /// <summary>
    /// The runtime worksheet
    /// </summary>
    private readonly RuntimeWorksheet m_runtimeWorksheet;

    /// <summary>
    /// Last row in the sheet; used to detect insert or delete of rows
    /// </summary>
    private int m_lastRowInSheet = LastRowNotInitialized;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="runtimeWorksheet">a <see cref="RuntimeWorksheet"/></param>
    internal WorksheetChangeTracker(RuntimeWorksheet runtimeWorksheet)
    {
        if (runtimeWorksheet == null)
        {
            throw new ArgumentNullException("runtimeWorksheet");
        }
        m_runtimeWorksheet = runtimeWorksheet;
    }

    #endregion Members

    #region Event Handling

    /// <summary>
    /// Handles the change event
    /// </summary>
    /// <param name="sender">The sender</param>
    /// <param name="e">The range event args</param>
    private void HandleWorksheetChange(object sender, RangeEventArgs e)
    {
        m_runtimeWorksheet.Protector.InvokeUnprotected(() => DoHandleWorksheetChange(e.Target));
    }

    private void DoHandleWorksheetChange(ExcelRange target)
    {
        int prevLastRowInSheet = m_lastRowInSheet;
        int currLastRowInSheet = LastRowInSheet;

        try
        {
            LogEvent(target, currLastRowInSheet);

            RTBaseTable headerOnlyTable;
            Dictionary<string, ExcelRangeArea> tableAreas = GetTableNamedRangeAreas(out headerOnlyTable, target);

            // Optimization - since undo clears the EXCEL undo-stack we need to make a few optimization checks
            // in advance regarding row values that we have to use to undo all row deletes in all our tables
            if (ShouldUndoWorksheetChange(target, tableAreas, prevLastRowInSheet, currLastRowInSheet))
            {
                try
                {
                    ExcelApplication.Instance.Undo();
                }
                catch (COMException coe)
                {
                    throw new RTErrors.KeyColumnUndoFailedException(coe);
                }
                finally
                {
                    currLastRowInSheet = LastRowInSheet;
                }
                return;
            }

            HandleTableChange(target, headerOnlyTable, tableAreas, prevLastRowInSheet, ref currLastRowInSheet);

            HandleFormComponentsChange(target);

            if (prevLastRowInSheet != currLastRowInSheet)
            {
                //fix the tooltip for the row component if a row has been inserted/deleted.
                FixTooltips();
            }
        }
        finally
        {
            UpdateSheetSize(currLastRowInSheet);
        }
    }

    private bool ShouldUndoWorksheetChange(ExcelRange target, Dictionary<string, ExcelRangeArea> tableAreas,
        int prevLastRowInSheet, int currLastRowInSheet)
    {
        if (tableAreas == null)
        {
            return false;
        }

        bool undoNeeded = false;
        foreach (RTBaseTable table in m_runtimeWorksheet.ComponentManager.CellComponents.Tables)
        {
            RTTable rtTable = table as RTTable;
            ExcelRangeArea tableArea;
            if (rtTable != null && tableAreas.TryGetValue(table.Id, out tableArea) && tableArea != null)
            {
                undoNeeded |= rtTable.HasKeyColumnChanged(target, tableArea, prevLastRowInSheet, currLastRowInSheet);
                if (undoNeeded)
                {
                    break;
                }
            }
        }

        if (!undoNeeded)
        {
            return false;
        }

        MsgUtils.ReportWarning(RTErrors.KeyColumnModifiedWarning.Message);
        return true;
    }

    private void HandleTableChange(ExcelRange target, RTBaseTable headerOnlyTable,
        Dictionary<string, ExcelRangeArea> tableAreas, int prevLastRowInSheet, ref int currLastRowInSheet)
    {
        if (tableAreas == null)
        {
            return;
        }

        ExcelApplication app = ExcelApplication.Instance;
        bool originalSU = app.ScreenUpdating;

        bool stateEnableCalculation = false;
        LovCache lovCache = m_runtimeWorksheet.Controller.CacheManager.LovCache;
        bool originalOptimizeLookup = !lovCache.OptimizeLookup;

        try
        {
            //Toggling EnableCalculation is a very expensive operation as recalculation will be performed
            //to flush the queued up recalcs, so it is turned off while the tables handle the change.
            //It does not have nested behavior: if the value is false once set by us we can
            //blindly flip the value back to true at the end of this function.
            if ((stateEnableCalculation = Worksheet.EnableCalculation))
            {
                Worksheet.EnableCalculation = false;
            }

            if (originalOptimizeLookup)
            {
                lovCache.OptimizeLookup = true;
            }

            while (headerOnlyTable != null)
            {
                FixHeaderOnlyTable(headerOnlyTable, tableAreas[headerOnlyTable.Id]);
                tableAreas = GetTableNamedRangeAreas(out headerOnlyTable, target);
                currLastRowInSheet = LastRowInSheet;
            }

            foreach (RTBaseTable table in m_runtimeWorksheet.ComponentManager.CellComponents.Tables)
            {
                ExcelRangeArea tableArea;
                if (tableAreas.TryGetValue(table.Id, out tableArea) && tableArea != null)
                {
                    table.ChangeTrackingHelper.HandleWorksheetChange(target, tableArea, prevLastRowInSheet, currLastRowInSheet);
                }
            }
        }
        finally
        {
            if (originalOptimizeLookup)
            {
                lovCache.OptimizeLookup = false;
            }

            if (stateEnableCalculation)
            {
                try
                {
                    Worksheet.EnableCalculation = true;
                }
                catch (Exception ex)
                {
                    Logger.CommonLogger.LogVerbose("unexpected exception while setting EnableCalculation to: " +
                                            "true for worksheet: {0} - {1} {2}",
                                            Worksheet, ex.GetType().Name, ex.Message);
                }
            }

            if (originalSU && !app.ScreenUpdating)
            {
                app.ScreenUpdating = true;
            }
        }
    }

    private void HandleFormComponentsChange(ExcelRange target)
    {
        //If validation is not enabled, just exit here
        if (!m_runtimeWorksheet.IsDataEntryValidationEnabled)
        {
            return;
        }

        //10.1.3.4: Now validate the values in the form components and show appropriate messages
        WorksheetDataValidationHelper validationHelper = new(m_runtimeWorksheet);
        validationHelper.ValidateCellComponents(target);
    }

    private Dictionary<string, ExcelRangeArea> GetTableNamedRangeAreas(out RTBaseTable headerOnlyTable, ExcelRange target)
    {
        headerOnlyTable = null;
        Dictionary<string, ExcelRangeArea> tableAreas = null;
        foreach (RTBaseTable table in m_runtimeWorksheet.ComponentManager.CellComponents.Tables)
        {
            ExcelRangeArea tableArea = table.GetAndFixNamedRangeArea(target);
            if (tableArea != null)
            {
                if (tableAreas == null)
                {
                    tableAreas = [];
                }

                tableAreas.Add(table.Id, tableArea);

                if (tableArea.CountRows == 1 && headerOnlyTable == null)
                {
                    headerOnlyTable = table;
                }
            }
        }

        return tableAreas;
    }

    /// <summary>
    /// Has the runtime worksheet size been initialized?
    /// </summary>
    internal bool IsSheetSizeInitialized
    {
        get
        {
            return m_lastRowInSheet != LastRowNotInitialized;
        }
    }

    internal void UpdateSheetSize()
    {
        UpdateSheetSize(LastRowInSheet);
    }

    internal void UpdateSheetSizeAndFixTooltips()
    {
        UpdateSheetSize();
        FixTooltips();
    }

    private void UpdateSheetSize(int lastRowInSheet)
    {
        m_lastRowInSheet = lastRowInSheet;

        foreach (RTBaseTable table in m_runtimeWorksheet.ComponentManager.CellComponents.Tables)
        {
            RTTable rtTable = table as RTTable;
            if (rtTable != null)
            {
                rtTable.UpdateTableSize();
            }
        }
    }

    private int LastRowInSheet
    {
        get
        {
            return Worksheet.GetUsedRange().SheetExtentRow;
        }
    }

    private void FixTooltips()
    {
        if(!m_runtimeWorksheet.HasTooltips)
        {
            return;
        }
        foreach (RTCellComponent cellComponent in m_runtimeWorksheet.ComponentManager.CellComponents.Items)
        {
            if (cellComponent is RTBaseTable)
                ((RTBaseTable)cellComponent).FixHeaderTooltips();
            else
                cellComponent.FixTooltip();
        }
    }
    #endregion Event Handling

    #region Hook & Unhook
    internal void HookChangeEvent()
    {
        if (!m_changeEventIsHooked)
        {
            Worksheet.Change += HandleWorksheetChange;
            m_changeEventIsHooked = true;
        }
    }

    internal void UnhookChangeEvent()
    {
        if (m_changeEventIsHooked)
        {
            Worksheet.Change -= HandleWorksheetChange;
            m_changeEventIsHooked = false;
        }
    }
    #endregion Hook & Unhook

    #region Helpers

    private ExcelWorksheet Worksheet
    {
        get
        {
            return m_runtimeWorksheet.Worksheet;
        }
    }

    /// <summary>
    /// fix a table which when HandleEvent returns will have been stripped of its last row as a result of the end user using the native excel delete command
    ///  and this will have reduced the table's area to header only since regardless of whether key cols are defined or not rtTable was designed not to allow native delete command to reduce the table to header only
    /// </summary>
    /// <param name="headerOnlyTable">the table that has been stripped of its last row using native delete</param>
    /// <param name="tableArea">the current area of the table</param>
    private void FixHeaderOnlyTable(RTBaseTable headerOnlyTable, ExcelRangeArea tableArea)
    {
        Logger.CommonLogger.LogVerbose("All rows in {0} were deleted using Excel native delete", headerOnlyTable.Id);

        int topPlaceholderRow = tableArea.SheetOriginRow + 1;
        Worksheet.GetRowRange(topPlaceholderRow).Insert(ExcelInsertShiftDirection.Down);

        Logger.CommonLogger.LogVerbose("Inserted an empty placeholder row below the table header");

        //set up the placeholder row
        headerOnlyTable.UpdatePlaceholderRow(topPlaceholderRow);

        //restore general table area - on the runtime model
        ExcelRange tableRange = Worksheet.GetRange(tableArea.SheetOriginRow, tableArea.SheetOriginColumn, topPlaceholderRow,
                                                   tableArea.SheetExtentColumn);
        headerOnlyTable.SetTableRange(tableRange);
    }

    private void LogEvent(ExcelRange target, int currLastRowInSheet)
    {
        if (target.CountRows == ExcelConstants.ExcelMaxRows2007)
        {
            Logger.CommonLogger.LogInfo("Inserted or deleted column(s) from sheet {0}:", target);
        }

        if (currLastRowInSheet > m_lastRowInSheet)
        {
            Logger.CommonLogger.LogInfo("Inserted row(s) into sheet: {0}", target);
        }
        else if (currLastRowInSheet < m_lastRowInSheet)
        {
            Logger.CommonLogger.LogInfo("Deleted row(s) from sheet: {0}", target);
        }
    }
    #endregion Helpers
}
