using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.common_internal.util;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.datamanager.res;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.cache;
using oracle.adf.client.windows.excel.runtime.res;
using static oracle.adf.client.windows.excel.runtime.res.RTErrors;

namespace oracle.adf.client.windows.excel.runtime.uicomponent.table
{
    internal sealed class TableDownloadHelper : TableHelper
    {
        // constructor
        public TableDownloadHelper(RTBaseTable baseTable, RTActionCollection actionSet, RTBaseTable.DownloadType downloadType)
            : base(baseTable)
        {
            ActionSet = actionSet;
            DownloadType = downloadType;
            IsFlaggedRowsOnly = (DownloadType == RTBaseTable.DownloadType.DownloadFlaggedRows);
        }

        public override string ToString()
        {
            return string.Format("{0}.{1}", BaseTable.Id, DownloadType);
        }

        public RTAction.ActionResult Download()
        {
            try
            {
                DownloadResult = RTAction.ActionResult.Succeeded;
                if (!PrepareForDownload())
                {
                    return DownloadResult;
                }
                else
                {
                    DownloadResult = DoDownload();
                    return DownloadResult;
                }
            }
            finally
            {
                EndDownload();
            }
        }

        public RTAction.ActionResult ReInitialize()
        {
            RTAction.ActionResult actionResult = CheckOverwriteAction(
                "INITIALIZE_OVERWRITE_TITLE", "INITIALIZE_OVERWRITE_PROMPT");
            if (actionResult != RTAction.ActionResult.Succeeded)
            {
                return actionResult;
            }
            Table.ClearData();
            ReInitializeTableColumnsForAction(true);
            return RTAction.ActionResult.Succeeded;
        }

        private const string DataRangeKey = "dataRange";

        private static readonly int MaxDataCells = AppSettingsUtils.GetInt32(
            "adfdi.table.download.MaxDataCells", 40000);

        private static readonly int MaxFlaggedRows = AppSettingsUtils.GetInt32(
            "adfdi.table.download.MaxFlaggedRows", 1000);

        internal static readonly int MaxCacheCells = 
            Math.Min(MaxCacheCellsDefault, MaxDataCells);

        private const int MaxCacheCellsDefault = 4000;

        private const int MaxDataCellsDefault = 40000;

        private const int MaxFlaggedRowsDefault = 1000;

        private RTActionCollection ActionSet
        {
            get;
            set;
        }

        private RTBaseTable.DownloadType DownloadType
        {
            get;
            set;
        }

        private bool IsFlaggedRowsOnly
        {
            get;
            set;
        }

        private int MaxDataRows
        {
            get;
            set;
        }

        private int MaxCacheRows
        {
            get;
            set;
        }

        private bool ToggleScreenUpdating
        {
            get;
            set;
        }

        private int SheetRowStart
        {
            get;
            set;
        }

        private int SheetColStart
        {
            get;
            set;
        }

        private int SheetColEnd
        {
            get;
            set;
        }

        private int CountRows
        {
            get;
            set;
        }

        private int CountRowsInCache
        {
            get;
            set;
        }

        private int CountRowsFlushedToSheet
        {
            get;
            set;
        }

        private ExcelRangeReader FlaggedRowCacheReader
        {
            get;
            set;
        }

        private ExcelRangeWriter RowCacheWriter
        {
            get;
            set;
        }

        private ExcelRangeWriter DataWriter
        {
            get;
            set;
        }

        private TableOptimizationsHelper OptimizationsHelper
        {
            get;
            set;
        }

        private int CountFlaggedRows
        {
            get;
            set;
        }

        private ExcelRange FlaggedRange
        {
            get;
            set;
        }

        private ExcelRange DownloadRange
        {
            get;
            set;
        }

        private bool ApplyRangeLocking
        {
            get;
            set;
        }

        private int SheetColRowCache
        {
            get;
            set;
        }

        private bool IsRangePagingDownload
        {
            get;
            set;
        }

        private bool IsStatusInitRowsIgnoredWarningLogged
        {
            get;
            set;
        }

        private List<MultiSyncRow> MultiSyncRows
        {
            get;
            set;
        }

        private RTAction.ActionResult DownloadResult
        {
            get;
            set;
        }

        private bool UpdateSheetSize
        {
            get;
            set;
        }

        private bool SheetCalcDisabled
        {
            get;
            set;
        }

        private bool IsTableDownload
        {
            get { return Table != null && DownloadType == RTBaseTable.DownloadType.Download; }
        }

        private int CountRowsToDownload
        {
            get
            {
                int cRows = BaseTable.CountModelTableRows;
                if (cRows > 0 && cRows == BaseTable.RowLimit)
                {
                    cRows--; // remove the virtual end row placeholder
                }
                return cRows;
            }
        }

        private RTBaseTable.RowMode TableDownloadRowMode
        {
            get;
            set;
        }

        private RTAction.ActionResult DoDownload()
        {
            int iRow = 0;
            try
            {
                int countTotalRows = IsFlaggedRowsOnly ? CountFlaggedRows : CountRows;
                Logger.CommonLogger.LogInfo("Rows to download: {0}", countTotalRows);
                var isRangePagingDownload = IsRangePagingDownload && BaseTable.CountModelTableRows < BaseTable.RowLimit;
                if (isRangePagingDownload)
                {
                    ++countTotalRows;
                }
                bool wasCanceled = false;
                for (; iRow < countTotalRows; ++iRow)
                {
                    if ((iRow + 1) % MaxFlaggedRowsDefault == 0)
                    {
                        ExcelApplication.Instance.CompactMemory(false);
                    }
                    AppendMultiSyncRow(iRow);

                    wasCanceled = CheckForCanceledOperation(iRow);

                    int cRowsPending = CountRowsInCache + MultiSyncRows.Count;
                    bool isLastRow = (iRow == (countTotalRows - 1));
                    if (cRowsPending >= MaxDataRows || isLastRow || wasCanceled)
                    {
                        FlushMultiSyncRowsToCache();

                        if (isRangePagingDownload && isLastRow && CountRows >= countTotalRows)
                        {
                            countTotalRows = CountRows;
                            isRangePagingDownload = false;
                        }
                        else
                        {
                            FlushCachedRowsToSheet();
                        }
                    }

                    BaseTable.ActionHelper.SetDetailProgressValue(iRow + 1, countTotalRows);
                    if (wasCanceled)
                    {
                        CleanupInterruptedDownload(iRow);
                        return RTAction.ActionResult.Aborted;
                    }
                }
                return RTAction.ActionResult.Succeeded;
            }
            catch (Exception e)
            {
                try
                {
                    Logger.CommonLogger.LogVerbose("exception during download: {0} {1}", e.GetType().Name, e.Message);
                    CleanupInterruptedDownload(iRow);
                }
                catch (Exception e2)
                {
                    Logger.CommonLogger.LogVerbose(e2, "exception caught during CleanupInterruptedDownload");
                }
                if (e is RangePagingPosFailedDueToDeletedRows)
                {
                    BindingContainer.ClearExceptions();
                    return RTAction.ActionResult.Succeeded;
                }
                if (e is XmrException)
                {
                    throw;
                }
                throw new RTErrors.DownloadFailedException(e);
            }
        }

        private void AppendColumnStylesLockedListConstraints()
        {
            if (IsFlaggedRowsOnly)
            {
                return;
            }

            int firstSheetRow = SheetRowStart + CountRowsFlushedToSheet;
            int lastSheetRow = firstSheetRow + (CountRowsInCache - 1);

            for (int iCol = 0; iCol < OptimizationsHelper.ColumnOptimizations.Length; ++iCol)
            {
                ColumnOptimization colOpt = OptimizationsHelper.ColumnOptimizations[iCol];
                if (colOpt == null)
                {
                    continue;
                }

                if (!colOpt.IsStyleRowSpecific)
                {
                    OptimizationsHelper.AppendStyleRange(colOpt.Style, colOpt.SheetColumn, firstSheetRow, lastSheetRow);
                }
                if (IsTableDownload && colOpt.HasInsertComponent)
                {
                    // nothing to do for an array download, all locking is done as part of attribute metadata
                    continue;
                }

                if (ApplyRangeLocking)
                {
                    if (!colOpt.IsLockedRowSpecific)
                    {
                        OptimizationsHelper.AppendLockedRange(colOpt.Locked, colOpt.SheetColumn, firstSheetRow, lastSheetRow);
                    }
                }

                if (colOpt.IsList && !colOpt.IsListConstraintRowSpecific)
                {
                    OptimizationsHelper.AppendListRange(colOpt.Subcomponent as RTList, colOpt.SheetColumn, firstSheetRow, lastSheetRow);
                }
            }
        }

        private void ClearAndResizeNamedRange()
        {
            // named range may have more rows than when we started
            int iLastExistingTableRow = BaseTable.GetNamedRangeArea().CountRows - 1;

            if (iLastExistingTableRow > CountRows)
            {
                // named range has more rows than the rows we've downloaded; delete the extras
                BaseTable.DeleteTableRows(CountRows, iLastExistingTableRow - CountRows);
            }
            else if (iLastExistingTableRow < CountRows)
            {
                // named range has fewer rows than the rows we need to insert; grow & copy
                ExcelRange dataRange = Worksheet.GetRange(SheetRowStart, SheetColStart,
                    SheetRowStart + (CountRows - 1), SheetColEnd);
                GrowSheetTableData(dataRange, CountRows - iLastExistingTableRow);
            }

            BaseTable.IsPlaceholderRow = (CountRows == 0);

            // remove old list constraints in the table data area
            int lastSheetRow = (CountRows == 0) ? SheetRowStart : SheetRowStart + (CountRows - 1);
            RTBaseTable.RowMode insertOnlyRowMode =
                (DownloadType == RTBaseTable.DownloadType.DownloadForInsert)
                    ? RTBaseTable.RowMode.InsertOnly : RTBaseTable.RowMode.UpdateOnly;
            OptimizationsHelper.ClearTableListConstraints(Table, insertOnlyRowMode, 
                SheetRowStart, lastSheetRow);
        }

        private void CleanupInterruptedDownload(int iRow)
        {
            Logger.CommonLogger.LogVerbose("entry: {0}; table row index: {1}", DownloadType, iRow);
            if (IsFlaggedRowsOnly)
            {
                return;
            }
            try
            {
                int iLastTableRow = BaseTable.GetNamedRangeArea().CountRows - 1;
                int iFirstRowToRemove = CountRowsFlushedToSheet;
                int countRowsToRemove = iLastTableRow - iFirstRowToRemove;
                Logger.CommonLogger.LogVerbose("cleaning up download operation; deleting {0} rows starting at {1}", countRowsToRemove, iFirstRowToRemove);
                BaseTable.DeleteTableRows(iFirstRowToRemove, countRowsToRemove);

                // If nothing was successfully flushed to the sheet, set the RowOffset
                // to a recognizable value so that code in
                // RTBaseTable.SetOffsetFromIteratorForSheetRowIndexInternal
                // can detect that the download failed before loading any rows.
                BaseTable.RowOffset = (CountRowsFlushedToSheet > 0) ? CountRowsFlushedToSheet : -888888888;
            }
            catch (Exception e)
            {
                var tableId = (BaseTable != null) ? BaseTable.Id : string.Empty;
                throw new RTErrors.UnexpectedTableFailureException(e, tableId);
            }
        }

        private void DisposeCacheData()
        {
            CountRowsInCache = 0;
            OptimizationsHelper.ClearRangeTrackers();
        }

        private void FillRowData(int iTableRow)
        {
            BaseTable.SetRowOffset(iTableRow);

            // If a cell-based download is taking place, speed it up by initializing the 
            // range writer.
            int sheetRow = SheetRowStart + iTableRow;

            bool rowModeChanged = false;
            string rowCacheData = null;
            int countCols;
            if (IsTableDownload)
            {
                RowCache rowCache = Table.GetRowCacheForCurrentModelRow();

                // The row mode can change across table rows if a table has LOV columns and
                // insert is enabled. This is because insert-only rows cannot have LOV styling
                // applied, while update-only rows can - and since Excel applies styling on rows
                // rather than cells, the only way to do it is to apply insert columns separately.
                LogStatusInitRowsIgnoredWarning(rowCache.RowMode);
                rowModeChanged = TableDownloadRowMode != rowCache.RowMode;
                if (rowModeChanged)
                {
                    string currentRowMode = 
                        (TableDownloadRowMode == RTBaseTable.RowMode.InsertOnly) ? "insert" : "update";
                    string newRowMode = 
                        (rowCache.RowMode == RTBaseTable.RowMode.InsertOnly) ? "insert" : "update";
                    Logger.CommonLogger.LogVerbose("current row mode changed from {0} to {1}", currentRowMode, newRowMode);
                    ColumnCollection.RowMode = rowCache.RowMode;
                    TableDownloadRowMode = rowCache.RowMode;
                }

                if (RowCacheWriter != null)
                {
                    // get rowcache from binding and write to sheet
                    rowCacheData = rowCache.GetCacheString();
                }
            }
            else if (RowCacheWriter != null)
            {
                // get row cache data from the base table
                rowCacheData = BaseTable.GetRowCacheDataForDownload(iTableRow);
            }

            if (RowCacheWriter != null)
            {
                RowCacheWriter.CurrentSheetRowIndex = sheetRow;
                RowCacheWriter.SetColumnValue(0, rowCacheData);
            }

            DataWriter.CurrentSheetRowIndex = sheetRow;

            countCols = OptimizationsHelper.ColumnOptimizations.Length;
            for (int iCol = 0; iCol < countCols; ++iCol)
            {
                ColumnOptimization colOpt = OptimizationsHelper.ColumnOptimizations[iCol];

                if (rowModeChanged)
                {
                    // If the row mode changed after processing a table row, mark the current row as invalid,
                    // so we do not continue to reference subcomponents that were created on the previous
                    // table row.
                    colOpt.Subcomponent = null;
                }

                object dataValue = null;
                if (colOpt.IsValueRowSpecific)
                {
                    var subcomponent = colOpt.Subcomponent;
                    if (subcomponent != null)
                    {
                        dataValue = subcomponent.ModelData;
                    }
                    else
                    {
                        // if the subcomponent couldn't be located, fall back to locating
                        // the value here since there might be an array or COM value binding
                        dataValue = colOpt.Value;
                    }
                }
                else
                {
                    dataValue = colOpt.Value;
                }

                DataWriter.SetColumnValue(iCol, dataValue);

                AppendCellStyleLockedListConstraint(sheetRow, colOpt);
            }

            CountRowsInCache++;
            if (CountRowsInCache == MaxCacheRows)
            {
                FlushCachedRowsToSheet();
            }
        }

        private void FlushCachedRowsToSheet()
        {
            if (CountRowsInCache == 0)
            {
                return;
            }

            ExcelApplication app = ExcelApplication.Instance;
            try
            {
                if (ToggleScreenUpdating && app.ScreenUpdating)
                {
                    app.ScreenUpdating = false;
                }

                AppendColumnStylesLockedListConstraints();
                OptimizationsHelper.ApplyStylesAndLocked();
                DataWriter.Flush();

                if (DownloadType == RTBaseTable.DownloadType.DownloadForInsert)
                {
                    // write an empty row cache for the inserted rows
                    if (SheetColRowCache > 0 && CountRowsInCache > 0)
                    {
                        ExcelRange rangeLock = TableOptimizationsHelper.GetColumnRange(Worksheet, SheetColRowCache,
                            SheetRowStart + CountRowsFlushedToSheet, CountRowsInCache);
                        RowCache rowCache = new RowCache();
                        rangeLock.Value2 = rowCache.GetCacheString();
                    }
                }
                else if (RowCacheWriter != null)
                {
                    RowCacheWriter.Flush();
                }

                // Apply list constraints after writing data.
                // Optimization testing concluded that batching list constraint code
                // after writing data in a second pass is faster than setting list constraints
                // as part of the initial column optimization pass.
                OptimizationsHelper.ConstrainLists();

                CountRowsFlushedToSheet += CountRowsInCache;
            }
            catch (Exception e)
            {
                throw new RTErrors.ComponentWriteDataToSheetErrorException(e, BaseTable.Id);
            }
            finally
            {
                DisposeCacheData();

                if (ToggleScreenUpdating && !app.ScreenUpdating)
                {
                    app.ScreenUpdating = true;
                }
            }
        }

        private void FlushMultiSyncRowsToCache()
        {
            BindingContainer.EndMultiSync();

            foreach (MultiSyncRow msr in MultiSyncRows)
            {
                ReadMultiSyncRow(msr);
            }

            BindingContainer.BeginMultiSync(flushElContext: true);
            MultiSyncRows.Clear();
        }

        private void ReadMultiSyncRow(MultiSyncRow msr)
        {
            int iTableRow = msr.iTableRow;
            bool isRangePagingOutOfBoundsForward = IsRangePagingDownload && (iTableRow == CountRows);

            bool isSuccessful = true;
            List<SyncErrorMessage> errors = null;
            // Note that we do not expect a special case of multiple read on flagged table.
            // Multiple read is used in 3 use cases. For range paging out of bounds forward,
            // range paging count=1 mode, rangeset name attribute change security. None of these
            // are allowed with flagged upload.
            for (int iRead = 0; iRead < msr.cReads; ++iRead)
            {
                BindingContainer bindingContainer = BindingContainer;
                if (!bindingContainer.ReadNextMultiSyncResponse())
                {
                    Logger.CommonLogger.LogVerbose(
                        "failed to read a multisync response during download; row: {0} iRead: {1}",
                        iTableRow, iRead);
                    isSuccessful = false;
                    break;
                }
                else if (bindingContainer.HasExceptions)
                {
                    isSuccessful = false;
                    if (isRangePagingOutOfBoundsForward)
                    {
                        // This is how we detect the end of a range paging data set. We do not want to
                        // log errors in this case, so skip them.
                        break;
                    }
                    Logger.CommonLogger.LogVerbose("read a multisync response during download, errors detected; row: {0} iRead: {1}",
                        iTableRow, iRead);
                    errors = bindingContainer.GetSyncErrorMessages();
                    break;
                }
            }

            if (isSuccessful)
            {
                if (isRangePagingOutOfBoundsForward)
                {
                    // With range paging, the CountRows value is not known up front. Instead, we have to
                    // detect this by walking beyond the end of the range. When that happens, we need to
                    // insert a new table row, and continue processing.
                    if (BaseTable.CountModelTableRows > CountRows)
                    {
                        HandleRangePagingInsertRows();
                    }
                    else
                    { 
                        // successfully walked beyond the end of the model, but no new rows were added.
                        // CheckForRangePagingDeleteRows should have caught this case, but just in case...
                        Logger.CommonLogger.LogVerbose("position beyond last range paging row succeeded, but row count did not increase");
                    }
                }

                if (IsTableDownload)
                {
                    EnsureRowIdForFirstUpdateOnlyRow(iTableRow);
                }

                FillRowData(iTableRow);
            }
            else
            {
                if (isRangePagingOutOfBoundsForward && BindingContainer.HasExceptions)
                {
                    // This is how we detect the end of a range paging data set. Don't log errors in this
                    // case, and discard the exceptions.
                    Logger.CommonLogger.LogVerbose("expected error: failed to position beyond the last range paging iterator row");
                    BindingContainer.ClearExceptions();
                    return;
                }

                ProcessFailedRow(iTableRow, errors);

                string joinErrors = SyncErrorMessage.PackMessageList(errors);
                Logger.CommonLogger.LogVerbose("row failure for table row: {0} ({1})", iTableRow, joinErrors);
                throw (errors != null) 
                    ? new DownloadFailedException(new AdfdiException(joinErrors))
                    : new DownloadFailedException();
            }
        }

        private void EnsureRowIdForFirstUpdateOnlyRow(int iTableRow)
        {
            try
            {
                // Delay the EnsureRowIdForCurrentModelRow call until we're writing a row
                // that will require validation. If it is the first time downloading after
                // the table has been initialized.

                Table.EnsureRowIdForCurrentModelRow();
            }
            catch (Exception)
            {
                // Treat ensureRowId validation failure the same as a normal validation error.
                ProcessFailedRow(iTableRow, errors: null);

                Logger.CommonLogger.LogVerbose("unique attribute check failure for table row: {0}", iTableRow);
                throw;
            }
        }

        private void ProcessFailedRow(int iTableRow, List<SyncErrorMessage> errors)
        {
            // The remaining rows in the cache must be removed.
            // The table will have a hole, which we will have retrieved the vo data
            // for, and captured the row errors, but we will not write anything to
            // the sheet for the row.
            FlushCachedRowsToSheet();

            CheckForRangePagingDeleteRows();

            // Write the error to the error cache and log it. We must do this after
            // calling FlushCachedRowsToSheet so that we process the next row in the cache.
            // If we attempt to write to the error cache first and then fail to write the
            // cached rows to the sheet, the error cache could be misaligned with the
            // sheet rows.
            BaseTable.SetTableErrors(GetErrorLabelForOperation(), errors);

            // put row failure message in ErrorCell
            if (IsFlaggedRowsOnly)
            {
                int sheetRow = iTableRow + SheetRowStart;
                string cellStatusMsg = ResourceManager.GetOverride("TABLE_DOWNLOAD_ROW_FAILURE");
                WriteStatusCell(sheetRow, cellStatusMsg);
                if (errors != null && errors.Count > 0)
                {
                    RowCache rowCache = WriteRowErrorDetails(sheetRow, cellStatusMsg, errors);
                    WriteRowCacheCell(sheetRow, rowCache);
                    Table.SetErrorColumnContent(sheetRow, errors, false);
                }
            }
        }

        private void WriteStatusCell(int sheetRow, string cellStatusMsg)
        {
            WriteRowCell(sheetRow, Table.StatusColumnSheetIndex, cellStatusMsg);
        }

        private RowCache WriteRowErrorDetails(int sheetRow, string cellStatusMsg, List<SyncErrorMessage> errors)
        {
            // Retrieve the row key data from the ErrorCell
            FlaggedRowCacheReader.CurrentSheetRowIndex = sheetRow;
            string rowKeyData = FlaggedRowCacheReader.GetColumnValue(0) as string;

            // Unpack the row key data
            RowCache rowCache = new RowCache(rowKeyData);
            if (rowCache.IsInvalidCacheString)
            {
                Logger.CommonLogger.LogVerbose("invalid row cache string for sheet row: {0} ({1})", sheetRow, rowKeyData);
                return null;
            }

            // Fill in error details
            RowStatus rowStatus = new RowStatus(sheetRow, rowCache);
            rowStatus.Status = RowStatus.OperationStatus.Failed;
            rowStatus.Message = cellStatusMsg;
            rowStatus.Details = errors;

            // Write the errors from this sheet to the cache
            TableRowErrorsCacheWriter errRowCache = Table.RowErrorsCache.CreateNewWriter(1, false);
            errRowCache.CacheRowSyncErrors(rowStatus);
            errRowCache.Flush();

            // Return the row key so the caller can save it in the sheet
            return rowCache;
        }

        private void WriteRowCacheCell(int sheetRow, RowCache rowCache)
        {
            if (rowCache == null)
            {
                return;
            }
            WriteRowCell(sheetRow, Table.RowCacheSheetColumn, rowCache.GetCacheString());
        }

        private void WriteRowCell(int sheetRow, int sheetCol, string cellValue)
        {
            if (sheetCol != 0)
            {
                Worksheet.GetCell(sheetRow, sheetCol).Value2 = cellValue;
            }
        }

        private void GrowSheetTableData(ExcelRange dataRange, int numRowsToInsert)
        {
            int firstRow = dataRange.SheetRow;
            int lastRow = dataRange.SheetRow + (numRowsToInsert - 1);

            // Insert empty rows after the last data row.
            ExcelRange rows = Worksheet.GetRowsRange(firstRow, lastRow);
            rows.Insert(ExcelInsertShiftDirection.DOWN);

            // Copy formatting for 1 row into the inserted rows.
            rows = Worksheet.GetRowsRange(firstRow, lastRow);  // avoid boundary overlap error
            ExcelRange row = Worksheet.GetRowRange(lastRow + 1);
            row.Copy(rows);
        }

        private void InitColumnOptimizations()
        {
            // we must trigger list cache initialization before optimizing,
            // as we need to determine list names. Since we are peeking forward at which rows
            // may get removed from the sheet, we need to allow for "All" rows in this case.
            if (Table != null)
            {
                Table.InitializeListCaches(RTBaseTable.RowMode.All);
            }

            // Add options in order of appearance on the sheet.
            SortedList<int, RTColumn> sortedVisibleColumns = new SortedList<int, RTColumn>();
            foreach (RTColumn column in ColumnCollection.Columns)
            {
                if (column.IsVisible)
                {
                    int columnOriginIndex = column.SheetOriginColumn;
                    sortedVisibleColumns.Add(columnOriginIndex, column);
                }
            }

            int i = 0;
            OptimizationsHelper = new TableOptimizationsHelper(BaseTable, sortedVisibleColumns.Count);
            foreach (RTColumn column in sortedVisibleColumns.Values)
            {
                // Store column optimizations in an array for fast retrieval.
                ColumnOptimization colOpt = new ColumnOptimization(column);
                OptimizationsHelper.ColumnOptimizations[i++] = colOpt;

                // if this column uses list validation, and it's constraint is not row specific, create the
                // constraint name, which puts the name in the cache, so that it does not need to be looked
                // up later.
                if (!IsFlaggedRowsOnly && colOpt.IsList && !colOpt.IsListConstraintRowSpecific)
                {
                    OptimizationsHelper.GetListRangeName(colOpt.Subcomponent as RTList);
                }
            }

            if (IsFlaggedRowsOnly && BaseTable.IsDataEntryValidationEnabled)
            {
                // show borders for downloadFlaggedRows sheets using set colors
                OptimizationsHelper.ApplyStylesWithBorder = true;
            }
        }

        private void InitRangeIterators()
        {
            ExcelRange dataRange = null;
            if (IsFlaggedRowsOnly)
            {
                // Use the flagged column to determine which rows are flagged.
                FlaggedRange = Table.FlaggedColumn.GetDataCellsWithConstantValues();
                ExcelRange rowKeyRange = FlaggedRange.GetOffset(
                    0,
                    SheetColRowCache - Table.FlaggedColumn.SheetOriginColumn);

                FlaggedRowCacheReader = new ExcelRangeReader(rowKeyRange, MaxFlaggedRows);
                RowCacheWriter = new ExcelRangeWriter(rowKeyRange, MaxCacheRows, 0);

                dataRange = GetDownloadFlaggedRowsRange();
            }
            else
            {
                // download row key columns for normal downloads.
                if (DownloadType == RTBaseTable.DownloadType.Download && SheetColRowCache > 0 &&
                    CountRows > 0)
                {
                    ExcelRange rangeKey = TableOptimizationsHelper.GetColumnRange(
                        Worksheet,
                        SheetColRowCache, SheetRowStart, CountRows);
                    RowCacheWriter = new ExcelRangeWriter(rangeKey, MaxCacheRows, 0);
                }

                dataRange = GetDownloadRange();    
            }
            if (dataRange != null)
            {
                DataWriter = new ExcelRangeWriter(dataRange, MaxCacheRows, 0);
            }
            DownloadRange = dataRange;
        }

        private void InitBatchSizes()
        {
            int countCols = OptimizationsHelper.ColumnOptimizations.Length;
            if (countCols == 0)
            {
                countCols = 1;
            }

            MaxDataRows = (MaxDataCells > countCols) ? (MaxDataCells / countCols) : 1;
            MaxCacheRows = (MaxCacheCells > countCols) ? (MaxCacheCells / countCols) : 1;

            if (Logger.CommonLogger.IsVerbose)
            {
                Logger.CommonLogger.LogVerbose(
                    "MaxDataRows = {0}, MaxCacheRows = {1}, cCols = {2}, table = {3}",
                    MaxDataRows, MaxCacheRows, countCols, BaseTable.Id);
            }
        }

        private string GetErrorLabelForOperation()
        {
            switch (DownloadType)
            {
                case RTBaseTable.DownloadType.Download:
                    {
                        return ResourceManager.GetOverride("TABLE_DOWNLOAD_FAILURE");
                    }
                case RTBaseTable.DownloadType.DownloadFlaggedRows:
                    {
                        return ResourceManager.GetOverride("TABLE_DOWNLOAD_FLAGGED_FAILURE");
                    }
                case RTBaseTable.DownloadType.DownloadForInsert:
                    {
                        return ResourceManager.GetOverride("TABLE_DOWNLOAD_FOR_INSERT_FAILURE");
                    }
                default:
                    {
                        throw new InvalidOperationException("Unexpected DownloadType: " + DownloadType.ToString());
                    }
            }
        }

        private void AppendCellStyleLockedListConstraint(int sheetRow, ColumnOptimization colOpt)
        {
            bool isFlaggedOrArrayDownload = IsFlaggedRowsOnly;
            if (isFlaggedOrArrayDownload || colOpt.IsStyleRowSpecific)
            {
                string style = colOpt.Style;
                OptimizationsHelper.AppendStyleCell(style, sheetRow, colOpt.SheetColumn);
            }
            isFlaggedOrArrayDownload |= IsTableDownload && colOpt.HasInsertComponent;

            if (ApplyRangeLocking)
            {
                if (isFlaggedOrArrayDownload || colOpt.IsLockedRowSpecific)
                {
                    OptimizationsHelper.AppendLockedCell(colOpt.Locked, sheetRow, colOpt.SheetColumn);
                }
            }

            if (colOpt.IsList)
            {
                if (isFlaggedOrArrayDownload || colOpt.IsListConstraintRowSpecific)
                {
                    OptimizationsHelper.AppendListCell(colOpt.Subcomponent as RTList, sheetRow, colOpt.SheetColumn);
                }
            }
        }

        private struct MultiSyncRow
        {
            public int iTableRow;
            public int cReads;
        }

        private void AppendMultiSyncRow(int iDownloadRow)
        {
            int iRow;

            int countRequests = BindingContainer.CountMultiSyncRequests;
            if (IsFlaggedRowsOnly)
            {
                FlaggedRowCacheReader.CurrentRowIndex = iDownloadRow;

                // Retrieve the row key data from the ErrorCell
                string rowKeyData = FlaggedRowCacheReader.GetColumnValue(0) as string;

                // Unpack the row key data
                RowCache rowCache = new RowCache(rowKeyData);
                if (rowCache.IsInvalidCacheString)
                {
                    Logger.CommonLogger.LogVerbose("{0} ignoring row: invalid row cache", this);
                    return; // malformed row cache, not much to do here.
                }
                string rowRef = rowCache.RowRef;
                if (!string.IsNullOrEmpty(rowRef) && AttributeDataCache != null
                    && AttributeDataCache.HasCachedAttributeData(rowRef))
                {
                    AttributeDataCache.ClearCachedAttributeRowData(rowRef);
                }

                if (rowCache.RowMode == RTBaseTable.RowMode.InsertOnly)
                {
                    Logger.CommonLogger.LogVerbose("{0} ignoring row: insert-only", this);
                    return; // this row does not apply to a flagged download
                }

                if (!Table.SetModelRowOffset(true, rowCache))
                {
                    Logger.CommonLogger.LogVerbose("{0} ignoring row: row position failed", this);
                    return; // we didn't position the iterator, so skip this row
                }

                // once here, cannot use "return" statements, as need to adjust countRequests
                ColumnCollection.RowMode = rowCache.RowMode;

                iRow = FlaggedRowCacheReader.CurrentSheetRowIndex - SheetRowStart;
            }
            else
            {
                iRow = iDownloadRow;

                BaseTable.SetModelRowOffset(iRow, valid: true);
            }

            int countCurrentRequests = BindingContainer.CountMultiSyncRequests;
            int cReads = countCurrentRequests - countRequests;
            if (cReads != 0)
            {
                // table row has element listItems that require additional multi-sync responses
                MultiSyncRow msr;
                msr.cReads = cReads;
                msr.iTableRow = iRow;

                MultiSyncRows.Add(msr);
            }
            else
            {
                FillRowData(iRow);
            }
        }

        private ExcelRange GetDownloadRange()
        {
            if (CountRows == 0)
            {
                return null;
            }
            int countCols = OptimizationsHelper.ColumnOptimizations.Length;
            if (countCols == 0)
            {
                return null;
            }

            int lastSheetRow = SheetRowStart + (CountRows - 1);
            if (countCols == SheetColEnd - SheetColStart + 1)
            {
                // easy case: all columns are visible
                return Worksheet.GetRange(SheetRowStart, SheetColStart, lastSheetRow, SheetColEnd);
            }
            else
            {
                ExcelRangeTracker rangeTracker = new ExcelRangeTracker(ExcelRangeTracker.RangeType.Contiguous);
                for (int i = 0; i < countCols; ++i)
                {
                    ColumnOptimization columnOptimization = OptimizationsHelper.ColumnOptimizations[i];
                    rangeTracker.AppendRange(DataRangeKey, columnOptimization.SheetColumn,
                        SheetRowStart, lastSheetRow);
                }
                return rangeTracker.GetRange(DataRangeKey, Worksheet);
            }
        }

        private ExcelRange GetDownloadFlaggedRowsRange()
        {
            if (CountFlaggedRows == 0)
            {
                return null;
            }

            int countCols = OptimizationsHelper.ColumnOptimizations.Length;
            if (countCols == 0)
            {
                return null;
            }

            if (FlaggedRange.CountAreas < countCols)
            {
                // combine with range tracker.
                if (FlaggedRange.CountAreas == 1 && countCols == (SheetColEnd - SheetColStart + 1))
                {
                    ExcelRangeArea area = FlaggedRange.Areas[0];
                    return Worksheet.GetRange(area.SheetOriginRow, SheetColStart, area.SheetExtentRow, SheetColEnd);
                }
                ExcelRangeTracker rangeTracker = new ExcelRangeTracker(ExcelRangeTracker.RangeType.Contiguous);
                // append by column
                foreach (ColumnOptimization columnOptimization in OptimizationsHelper.ColumnOptimizations)
                {
                    foreach (ExcelRangeArea flaggedRowsArea in FlaggedRange.Areas)
                    {
                        rangeTracker.AppendRange(DataRangeKey, columnOptimization.SheetColumn,
                            flaggedRowsArea.SheetOriginRow, flaggedRowsArea.SheetExtentRow);
                    }
                }
                return rangeTracker.GetRange(DataRangeKey, Worksheet);
            }
            else
            {
                List<ExcelRange> ranges = new List<ExcelRange>(countCols);
                int referenceCol = Table.FlaggedColumn.SheetOriginColumn;
                foreach (ColumnOptimization columnOptimization in OptimizationsHelper.ColumnOptimizations)
                {
                    int sheetCol = columnOptimization.SheetColumn;
                    if (sheetCol == referenceCol)
                    {
                        ranges.Add(FlaggedRange);
                    }
                    else
                    {
                        ranges.Add(FlaggedRange.GetOffset(0, sheetCol - referenceCol));
                    }
                }
                return ExcelApplication.Union(ranges);
            }
        }

        private void InitializeForEditableTable()
        {
            if (Table == null)
            {
                return;
            }

            if (!IsFlaggedRowsOnly)
            {
                // clear attribute data cache
                if (AttributeDataCache != null)
                {
                    AttributeDataCache.ClearAllCachedData();
                }

                // Don't clear all errors, this includes errors from the initialize method.
                // Only clear existing row errors. Search and download are the other invokers.
                // In a table download, the error cache will be re-initialized during the flush.
                Table.RowErrorsCache.ClearAllErrors();
            }
        }

        private bool CheckForCanceledOperation(int iRow)
        {
            if (!BaseTable.ActionHelper.WasOperationCanceled)
            {
                return false;
            }
            Logger.CommonLogger.LogVerbose("canceling operation: {0}; row index: {1}", 
                DownloadType, iRow);
            return true;
        }

        private RTAction.ActionResult CheckRowLimit()
        {

            int maxSheetTableRows = BaseTable.MaxSheetTableRows;
            if (!BaseTable.RowLimitEnabled)
            {
                Logger.CommonLogger.LogVerbose("row limit disabled");
                BaseTable.RowLimit = maxSheetTableRows + 1;
                return RTAction.ActionResult.Succeeded;
            }

            int cMaxRows = BaseTable.RowLimitExpression.Value;
            if (cMaxRows < 1)
            {
                Logger.CommonLogger.LogVerbose("skipping row limit check. MaxRows: {0}", cMaxRows);
                BaseTable.RowLimit = maxSheetTableRows + 1;
                return RTAction.ActionResult.Succeeded;
            }

            if (cMaxRows > maxSheetTableRows)
            {
                // don't exceed max rows in an Excel sheet
                Logger.CommonLogger.LogVerbose("adjusting row limit from {0} to {1}", cMaxRows, maxSheetTableRows);
                cMaxRows = maxSheetTableRows;
            }

            BaseTable.RowLimit = cMaxRows + 1;

            if (!BindingContainer.IsPopulated)
            {
                ((CtrlRangeBinding)BaseTable.TreeBinding).ReturnRowsWhenLimitExceeded = false;
                try
                {
                    BindingContainer.ClearExceptions();
                    BindingContainer.SyncModel(true);
                }
                catch (DataManagerErrors.RowLimitExceededException)
                {
                    return ShowRowLimitWarningDialog();
                }
                finally
                {
                    ((CtrlRangeBinding)BaseTable.TreeBinding).ReturnRowsWhenLimitExceeded = true;
                }
            }

            int count = BaseTable.CountModelTableRows;
            if (count >= BaseTable.RowLimit)
            {
                return ShowRowLimitWarningDialog();
            }
            else
            {
                Logger.CommonLogger.LogVerbose("table row count: {0} does not exceed limit: {1}", count, cMaxRows);
                return RTAction.ActionResult.Succeeded;
            }
        }

        private RTAction.ActionResult ShowRowLimitWarningDialog()
        {
            string warningMsgToUser = (BaseTable.RowLimitWarningExpression == null)
                ? RTResources.TableRowLimitWarning
                : BaseTable.RowLimitWarningExpression.Value;
            RTAction.ActionResult result = RTAction.ActionResult.Succeeded;

            // Before displaying a warning dialog, check whether the RTAction has already been canceled.
            // Continuing to display dialogs may trigger additional events that we really don't want
            // to process after canceling an operation.
            if (!ActionSet.PreDialog())
            {
                Logger.CommonLogger.LogVerbose("user canceled before displaying row limit warning");
                return RTAction.ActionResult.Aborted;
            }

            string titleMsg = ResourceManager.GetOverride("ROWLIMIT_WARNINGS_TITLE");
            int maxRows = BaseTable.RowLimit - 1; // -1 because it refers to data rows only
            string warningText = (warningMsgToUser != null)
                ? StringHelper.SafeFormat(warningMsgToUser, maxRows)
                : string.Empty;
            if (MsgUtils.Message(warningText, titleMsg,
                MessageBoxButtons.YesNo, MessageBoxIcon.Warning,
                MessageBoxDefaultButton.Button1) != DialogResult.Yes)
            {
                result = RTAction.ActionResult.Aborted;
            }
            ActionSet.PostDialog(result);
            return result;
        }

        private RTAction.ActionResult PreDownload()
        {
            if (Table == null)
            {
                return RTAction.ActionResult.Succeeded;
            }

            RTAction.ActionResult actionResult = CheckOverwriteAction(
                "DOWNLOAD_OVERWRITE_TITLE", "DOWNLOAD_OVERWRITE_PROMPT");
            if (actionResult != RTAction.ActionResult.Succeeded)
            {
                return actionResult;
            }

            // handle dynamic columns that were removed, or changed visibility
            ReInitializeTableColumnsForAction(false);
            return RTAction.ActionResult.Succeeded;
        }

        private void InitDownloadProperties()
        {
            ApplyRangeLocking = RuntimeWorksheet.ApplyRangeLocking;
            ExcelRangeArea range = BaseTable.GetNamedRangeArea();
            SheetRowStart = range.SheetOriginRow + 1; // skip column header row
            SheetColStart = range.SheetOriginColumn;
            SheetColEnd = range.SheetExtentColumn;
            IsRangePagingDownload = false;

            if (IsFlaggedRowsOnly)
            {
                CountRows = BaseTable.RowCount;
            }
            else
            {
                CountRows = CountRowsToDownload;
                IsRangePagingDownload |= BaseTable.TreeBinding.IsRangePaging;
            }

            // choose the desired mode of row set we must process first
            // this happens because insert should only include inserts and
            // re-initialized rows, and update only includes updates
            if (DownloadType == RTBaseTable.DownloadType.DownloadForInsert)
            {
                ColumnCollection.RowMode = RTBaseTable.RowMode.InsertOnly;
            }
            else
            {
                ColumnCollection.RowMode = RTBaseTable.RowMode.UpdateOnly;

                if (IsTableDownload)
                {
                    TableDownloadRowMode = RTBaseTable.RowMode.UpdateOnly;
                }
            }

            InitColumnOptimizations();
            InitBatchSizes();
            if (IsTableDownload && CountRows > 0)
            {
                // Ensure rowId created if needed for table download.
                Table.EnsureRowIdForCurrentModelRow();
            }

            BindingContainer.ClearExceptions();
            RuntimeWorksheet.ClearWorksheetFilters(ToString());
            BindingContainer.BeginMultiSync(flushElContext: true);
            MultiSyncRows = new List<MultiSyncRow>();

            InitializeForEditableTable();

            if (SheetCalcDisabled = Worksheet.EnableCalculation)
            {
                Worksheet.EnableCalculation = false;
            }

            ExcelApplication app = ExcelApplication.Instance;
            ToggleScreenUpdating = (!ActionSet.IsNonBlocking && app.ScreenUpdating);
            if (ToggleScreenUpdating)
            {
                app.ScreenUpdating = false;
            }

            if (!IsFlaggedRowsOnly)
            {
                ClearAndResizeNamedRange();
            }

            InitRangeIterators();

            if (!IsFlaggedRowsOnly && BaseTable.IsDataEntryValidationEnabled)
            {
                if (DownloadRange != null)
                {
                    // Regular downloads show data entry borders for all rows at once.
                    DownloadRange.ApplyStyleWithBorders("Data Cell");
                }
            }
        }

        private void EndDownload()
        {
            BindingContainer.EndMultiSync();
            if (SheetCalcDisabled)
            {
                Worksheet.EnableCalculation = true;
            }
            if (ToggleScreenUpdating)
            {
                ExcelApplication app = ExcelApplication.Instance;
                if (!app.ScreenUpdating)
                {
                    app.ScreenUpdating = true;
                }
            }
            if (UpdateSheetSize)
            {
                RuntimeWorksheet.ChangeTracker.UpdateSheetSizeAndFixTooltips();
            }
        }

        private bool PrepareForDownload()
        {
            try
            {
                ColumnCollection.CacheSheetOriginCells = true;
                return DoPrepareForDownload();
            }
            finally
            {
                ColumnCollection.CacheSheetOriginCells = false;
            }
        }

        private bool DoPrepareForDownload()
        {
            // Clear the row errors in the error cache.
            if (Table != null)
            {
                Table.ClearErrors(true);
            }
            else
            {
                BaseTable.ClearErrors(false);
            }

            if (IsTableDownload)
            {
                Table.MissingRowStateLogged = false;
                Table.NeedCheckForRowKey = true; // recalculate the key attribute column for this model
            }

            if (IsFlaggedRowsOnly)
            {
                if ((CountFlaggedRows = Table.CountFlaggedRows) == 0)
                {
                    Logger.CommonLogger.LogVerbose("exit: no rows flagged for download");
                    return false;
                }
            }
            else if (DownloadType == RTBaseTable.DownloadType.DownloadForInsert && !Table.InsertRowEnabled)
            {
                Logger.CommonLogger.LogWarning(DownloadForInsertIgnoredWarning.GetMessage(Table.Id));
                return false;
            }

            DownloadResult = PreDownload();
            if (DownloadResult != RTAction.ActionResult.Succeeded)
            {
                return false;
            }

            SheetColRowCache = BaseTable.RowCacheSheetColumn;
            if (IsFlaggedRowsOnly)
            {
                if (SheetColRowCache == 0)
                {
                    Logger.CommonLogger.LogVerbose("exit: download flagged skipped - no row key column found");
                    return false;
                }
            }
            else
            {
                DownloadResult = CheckRowLimit();
                if (DownloadResult != RTAction.ActionResult.Succeeded)
                {
                    return false;
                }
                UpdateSheetSize = true;
            }

            InitDownloadProperties();
            return true;
        }

        private RTAction.ActionResult CheckOverwriteAction(string promptTitle, string promptMsg)
        {
            int countRows = Table.RowCount;

            RTAction.ActionResult actionResult = RTAction.ActionResult.Succeeded;
            if (countRows > 0 && Table.HasPendingUserChanges(IsFlaggedRowsOnly))
            {
                // Before displaying a warning dialog, check whether the RTAction has already been canceled.
                // Continuing to display dialogs may trigger additional events that we really don't want
                // to process after canceling an operation.
                if (!ActionSet.PreDialog())
                {
                    Logger.CommonLogger.LogVerbose("user canceled before displaying overwrite prompt");
                    return RTAction.ActionResult.Aborted;
                }

                string overridePromptTitle = ResourceManager.GetOverride(promptTitle);
                if (MsgUtils.Message(ResourceManager.GetOverride(promptMsg), overridePromptTitle,
                    MessageBoxButtons.YesNo, MessageBoxIcon.Warning,
                    MessageBoxDefaultButton.Button2) != DialogResult.Yes)
                {
                    actionResult = RTAction.ActionResult.Aborted;
                }

                ActionSet.PostDialog(actionResult);
            }
            return actionResult;
        }
        
        private void ReInitializeTableColumnsForAction(bool forceRedraw)
        {
            bool redoTableHeader = forceRedraw;

            Logger.CommonLogger.LogVerbose("entry, table: {0}, flagged: {1}, redraw: {2}",
                Table.Id, IsFlaggedRowsOnly, forceRedraw);
            
            if (ColumnCollection.HaveAnyDynamicColumnsChanged)
            {
                // Dynamic columns require special handling if we already have a table.
                // Downloading flagged rows is not supposed to modify the table structure.
                if (IsFlaggedRowsOnly)
                {
                    throw new RTErrors.DownloadFlaggedTableStructureChangedException();
                }

                Table.ClearExtraTableHeader();
                ColumnCollection.UpdateDynamicAttributesMetadata();
                ColumnCollection.ReExpandDynamicColumns();
                
                redoTableHeader = true;
                ((ControlBinding)Table.TreeBinding).ClearData();
            }

            List<RTColumn> columnsUnhidden;
            SortedList<int, byte> columnsHidden;
            if (ColumnCollection.CheckColumnVisibility(true, false, out columnsUnhidden, out columnsHidden))
            {
                // Column visibility requires special handling if we already have a table.
                // Downloading flagged rows is not supposed to modify the table structure.
                if (IsFlaggedRowsOnly)
                {
                    throw new RTErrors.DownloadFlaggedTableStructureChangedException();
                }

                ColumnCollection.AdjustColumnVisibility(columnsUnhidden, columnsHidden);

                redoTableHeader = true;
                Table.ClearExtraTableHeader();
            }

            if (redoTableHeader)
            {
                Table.RenderTableHeader();
            }

            Logger.CommonLogger.LogVerbose("exit");
        }

        // Exception that results from overwalking of a range paging iterator, due to deleting rows
        // out from under the iterator. In this case, we clear the exception and terminate the processing loop,
        // and we allow the row limit warning dialog to be displayed.
        [ExcludeFromCodeCoverage]
        private class RangePagingPosFailedDueToDeletedRows : Exception {}

        private void CheckForRangePagingDeleteRows()
        {
            if (!IsRangePagingDownload)
            {
                return;
            }
            if (!BindingContainer.HasExceptions)
            {
                return;
            }

            CtrlHierBinding hb = BaseTable.TreeBinding;
            // When processing a range paging iterator, a single error is expected when we walk off
            // the end of the iterator. The exception to this is a situation where the end rows
            // become removed in other processing, and the current row is the last row that existed
            // in the iterator when we started. In that case, treat this error as the iterator having
            // been moved off of the end range, and resume the downloading process.
            if (hb.RowCount < CountRows && hb.CurrentRow == hb.RowCount - 1)
            {
                throw new RangePagingPosFailedDueToDeletedRows();
            }
        }

        private void InsertTableRows(int numRowsToInsert)
        {
            if (numRowsToInsert <= 0)
            {
                return;
            }

            // Add new rows at end of table data.
            var oldRange = BaseTable.GetNamedRangeArea();
            int firstNewRow = oldRange.SheetExtentRow + 1;
            int lastNewRow = firstNewRow + (numRowsToInsert - 1);
            var rows = Worksheet.GetRowsRange(firstNewRow, lastNewRow);
            rows.Insert(ExcelInsertShiftDirection.DOWN);

            // Copy formatting for row at the end of the data area into the inserted rows.
            rows = Worksheet.GetRowsRange(firstNewRow, lastNewRow);  // avoid boundary overlap error
            ExcelRange lastOldRow = Worksheet.GetRowRange(oldRange.SheetExtentRow);
            lastOldRow.Copy(rows);

            ExcelRange newTableRange = Worksheet.GetRange(
                oldRange.SheetOriginRow, oldRange.SheetOriginColumn,
                lastNewRow, oldRange.SheetExtentColumn);

            BaseTable.SetTableRange(newTableRange);
        }

        private void HandleRangePagingInsertRows()
        {
            FlushCachedRowsToSheet();

            int cRowsUpdated = CountRowsToDownload;
            InsertTableRows(cRowsUpdated - CountRows);
            CountRows = cRowsUpdated;

            InitRangeIterators();
        }

        // Display the same warning as in the TableHelper, if the table has rowStatus download configured,
        // and inserts are not allowed, and some rows in the model are marked as inserted or initialized.
        private void LogStatusInitRowsIgnoredWarning(RTBaseTable.RowMode rowMode)
        {
            if (!Logger.CommonLogger.IsWarning || Table.InsertRowEnabled)
            {
                return;
            }
            if (rowMode == RTBaseTable.RowMode.InsertOnly && !IsStatusInitRowsIgnoredWarningLogged)
            {
                Logger.CommonLogger.LogWarning(DownloadStatusInitRowsIgnoredWarning.GetMessage(Table.Id));
                IsStatusInitRowsIgnoredWarningLogged = true;
            }
        }
    }
}
