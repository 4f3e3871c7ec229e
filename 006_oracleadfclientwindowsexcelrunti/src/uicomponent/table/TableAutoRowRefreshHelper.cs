/*
 * Pushes edited table rows to the model and writes the refreshed values back to the sheet.
 * AutoRowRefresh first checks whether any edited column triggers a row refresh, then sets up
 * readers and writers over the edited rows. It queues each row's sheet data as one multi-sync
 * request and reads the responses back in batches. Each row's status, error column and row cache
 * string are updated from its response, and when no relevant errors come back the model values are
 * buffered for writing to the data cells. Multi-sync mode, the binding container's exception mode
 * and all writer flushes are restored or done in AutoRowRefreshDone.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;

using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common_internal;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.cache;
using oracle.adf.client.windows.excel.runtime.ctrl;
using oracle.adf.client.windows.excel.runtime.model;
using oracle.adf.client.windows.excel.runtime.res;
using tableDef = oracle.adf.client.windows.excel.common.compdef;
using static oracle.adf.client.windows.common.logging.Logger;

#endregion

#nullable enable
namespace oracle.adf.client.windows.excel.runtime.uicomponent.table {

    #region

    #endregion

    /// <summary>
    /// One instance holds the state for an AutoRowRefresh call; Initialize resets that state, but
    /// TriggerColumnEdited must run first because Initialize divides by the visible column count it
    /// sets.
    /// </summary>
    internal sealed class TableAutoRowRefreshHelper : TableHelper {
        /// <summary>
        /// Below this many cells (rows times visible columns), no progress dialog is shown.
        /// </summary>
        const int MinDataCellsForProgressDisplay = 300;
        /// <summary>
        /// Caps the cells sent per multi-sync batch: 40000 cells over 8 visible columns gives
        /// batches of 5000 rows.
        /// </summary>
        const int MaxDataCells = 40000;

        /// <summary>
        /// Ids of the attributes behind edited refresh-trigger columns; the update set is used for
        /// update rows and the insert set for insert-only rows.
        /// </summary>
        ISet<string> m_changedUpdateAttrs;
        ISet<string> m_changedInsertAttrs;

        #region Common fields

        /// <summary>
        /// Cleared as soon as any row reports sync errors; AutoRowRefreshDone uses it to decide
        /// whether to open the status viewer.
        /// </summary>
        bool m_success;

        /// <summary>
        /// Sheet row of table row 0, so the row offset of a sheet row is sheetRow minus this value.
        /// </summary>
        int m_tableStartRow;
        int m_rowCacheCol;
        int m_statusCol;

        int m_areaStartRow;
        int m_rowCount;
        ProgressDisplayManager? m_progressDisplayManager;

        ExcelRangeWriter? m_statusWriter;
        ExcelRangeReader m_rowCacheReader = null!;
        ExcelRangeWriter m_rowCacheWriter = null!;

        ExcelRangeWriter? m_errorColWriter;
        TableRowErrorsCacheWriter m_rowErrorsCacheWriter = null!;
        /// <summary>
        /// Visible, non-reserved columns in ascending sheet column order; their positions match the
        /// column indexes of m_refreshRange.
        /// </summary>
        IList<ColumnOptimization> m_visibleDataCols = null!;

        #endregion

        #region Row-scoped fields

        /// <summary>
        /// Rows whose requests were sent but whose responses have not been read yet, in the order
        /// they were queued.
        /// </summary>
        private List<RowStatus> m_batchRows = new();

        /// <summary>
        /// Number of data rows the writer buffers before FlushCachedRowsToSheet writes them out.
        /// </summary>
        private int MaxCacheRows { get; set; }

        private int MaxBatchRows { get; set; }

        private ExcelRangeWriter m_dataWriter = null!;
        private ExcelRangeReader m_dataReader = null!;
        private ExcelRange m_refreshRange = null!;

        /// <summary>
        /// Rows buffered in m_dataWriter since its last flush.
        /// </summary>
        private int CountRowsInCache { get; set; }

        /// <summary>
        /// Set from the progress dialog; the row loop stops, but rows already queued are still
        /// processed in AutoRowRefreshDone.
        /// </summary>
        private bool IsCanceled { get; set; }
        #endregion


        #region Constructors

        public TableAutoRowRefreshHelper(
            RTTable table, int tableStartRow, int rowCacheCol
        ) : base(table) {
            m_tableStartRow = tableStartRow;
            m_rowCacheCol = rowCacheCol;
        }

        #endregion

        #region Auto Row Refresh

        /// <summary>
        /// Rows and columns are inclusive sheet indexes of the edited area; nothing happens unless
        /// an edited column triggers row refresh.
        /// </summary>
        internal void AutoRowRefresh(int areaStartRow, int areaEndRow, int areaStartCol, int areaEndCol) {
            if (!TriggerColumnEdited(areaStartCol, areaEndCol))
                return;

            Initialize(areaStartRow, areaEndRow);

            // FirstException mode and auto-revert are set only for this refresh;
            // AutoRowRefreshDone restores the previous mode and clears the revert flag.
            var prevExceptionMode = BindingContainer.ExceptionMode;
            BindingContainer.ExceptionMode = BindingContainer.ExceptionModeType.FirstException;
            BindingContainer.InAutoRevertChangesMode = true;

            // Each row's SyncModel call joins this multi-sync, which is sent when ProcessBatchRows
            // ends it.
            BindingContainer.BeginMultiSync(false);
            try {
                // Loop through each row in row area
                for (int sheetRow = areaStartRow; sheetRow <= areaEndRow; sheetRow++) {
                    if (IsCanceled)
                        break;

                    ProcessRow(sheetRow);
                }
            }
            finally {
                // Runs even if a row throws, so queued rows are answered and the multi-sync,
                // exception mode and writers are put back in order.
                AutoRowRefreshDone(prevExceptionMode);
            }
        }

        void Initialize(int areaStartRow, int areaEndRow) {
            CommonLogger.LogVerbose(
                "initializing for Automatic Row Refresh from sheet row {0} to sheet row {1}",
                areaStartRow, areaEndRow
            );

            // Generic properties
            m_success = true;

            m_areaStartRow = areaStartRow;
            m_rowCount = areaEndRow - areaStartRow + 1;

            // Rows per batch: MaxDataCells divided by the visible column count, or 1 if there are
            // at least 40000 columns. The count is never zero here, because an affected column is
            // always visible.
            MaxBatchRows = MaxDataCells > m_visibleDataCols.Count ? MaxDataCells / m_visibleDataCols.Count : 1;

            // Depends on m_rowCount, so it must follow the assignment above.
            m_progressDisplayManager = CreateProgressDisplayIfNeeded();
            IsCanceled = false;

            // Status column related properties
            ExcelRange? statusRange = null;
            m_statusCol = Table.StatusColumnSheetIndex;
            // Index 0 or less means the table has no status column; the writer then stays null and
            // status updates are skipped.
            if (m_statusCol > 0) {
                statusRange = RuntimeWorksheet.Worksheet.GetRange(
                    areaStartRow, m_statusCol, areaEndRow, m_statusCol
                );
            }

            m_statusWriter = statusRange != null
                ? new ExcelRangeWriter(statusRange)
                : null;

            // RowCache column related properties
            var rowCacheRange = RuntimeWorksheet.Worksheet.GetRange(
                areaStartRow, m_rowCacheCol, areaEndRow, m_rowCacheCol
            );

            m_rowCacheReader = new ExcelRangeReader(rowCacheRange);
            m_rowCacheWriter = new ExcelRangeWriter(rowCacheRange);

            // Error details column related properties
            m_rowErrorsCacheWriter = Table.RowErrorsCache.CreateNewWriter(m_rowCount, false);

            // Reset because it is only set when the table has an error column, and an earlier call
            // may have left a writer here.
            m_errorColWriter = null;
            var errorColIndex = Table.ErrorColumnSheetIndex;
            if (errorColIndex > 0) {
                var errorColRange = RuntimeWorksheet.Worksheet.GetRange(
                    areaStartRow, errorColIndex, areaEndRow, errorColIndex
                );

                m_errorColWriter = new ExcelRangeWriter(errorColRange);
            }

            // Row-scoped properties
            var maxCacheCells = TableDownloadHelper.MaxCacheCells;
            // Buffered rows: MaxCacheCells divided by the visible column count, with at least one
            // row.
            MaxCacheRows = maxCacheCells > m_visibleDataCols.Count
                ? maxCacheCells / m_visibleDataCols.Count
                : 1;

            // Reader and writer share this range, so column index i in either one is
            // m_visibleDataCols[i].
            m_refreshRange = GetRefreshRange(areaStartRow, areaEndRow);
            m_dataWriter = new ExcelRangeWriter(m_refreshRange, MaxCacheRows);
            m_dataReader = new ExcelRangeReader(m_refreshRange, MaxCacheRows);

            CountRowsInCache = 0;
        }

        /// <summary>
        /// With 10 visible columns the threshold is 300/10 = 30, so 29 rows show no dialog; with
        /// more than 300 columns the integer quotient is 0 and any multi-row edit shows one.
        /// </summary>
        private ProgressDisplayManager? CreateProgressDisplayIfNeeded() {
            // Do not display progress for a single row or for a small number of cells since it would normally
            // flash for too short a time to be useful.
            if (m_rowCount == 1 || m_rowCount < MinDataCellsForProgressDisplay / m_visibleDataCols.Count)
                return null;

            var progressDisplayManager = new ProgressDisplayManager {
                Title = StatusResources.AutoRowRefreshProgressTitle,
                MainMessage = StatusResources.AutoRowRefreshProgressMessage,
                Mode = ProgressDisplayMode.MainProgressOnly,
                AllowCancel = true
            };

            progressDisplayManager.DisplayDialog();

            return progressDisplayManager;
        }

        /// <summary>
        /// Rebuilds both attribute sets and the visible column list. It returns true only if a
        /// visible column inside the edited span has TriggersRowRefresh.
        /// </summary>
        bool TriggerColumnEdited(int areaStartCol, int areaEndCol) {
            bool anyAffected = false;
            m_changedUpdateAttrs = new HashSet<string>();
            m_changedInsertAttrs = new HashSet<string>();

            var dataCols = new SortedList<int, ColumnOptimization>();

            foreach (RTColumn rtCol in ColumnCollection.Columns!) {
                string colRefId = rtCol.Id;
                if (TableColumn.IsColumnReserved(colRefId))
                    continue;

                if (rtCol.IsVisible) {
                    var colOpt = new ColumnOptimization(rtCol);
                    // Keyed by sheet column, so the values come out in left-to-right order;
                    // SortedList.Add throws if two visible columns report the same sheet column.
                    dataCols.Add(colOpt.SheetColumn, colOpt);

                    if (colOpt.SheetColumn >= areaStartCol && colOpt.SheetColumn <= areaEndCol) {
                        // this table column contains sheet range that was changed
                        if (rtCol.TriggersRowRefresh) {
                            anyAffected = true;

                            string updateAttrId = rtCol.UpdateSubcomponent!.TreeAttributeId!;
                            m_changedUpdateAttrs.Add(updateAttrId);
                            CommonLogger.LogVerbose(
                                "added attribute to set of changed update attributes: {0}", updateAttrId
                            );

                            if (colOpt.HasInsertComponent) {
                                string insertAttrId = rtCol.InsertSubcomponent!.TreeAttributeId!;
                                m_changedInsertAttrs.Add(insertAttrId);
                                CommonLogger.LogVerbose(
                                    "added attribute to set of changed insert attributes: {0}", insertAttrId
                                );
                            } else {
                                // A column without an insert subcomponent uses its update
                                // attribute for insert-only rows as well.
                                m_changedInsertAttrs.Add(updateAttrId);
                                CommonLogger.LogVerbose(
                                    "added attribute to set of changed insert attributes: {0}", updateAttrId
                                );
                            }
                        }
                    }
                }
            }

            m_visibleDataCols = dataCols.Values;

            return anyAffected;
        }

        /// <summary>
        /// Sends the queued requests by ending the multi-sync, then reads one response per queued
        /// row in queue order.
        /// </summary>
        void ProcessBatchRows() {
            if (m_batchRows.Count == 0) return;

            BindingContainer.ClearExceptions();

            BindingContainer.EndMultiSync();
            try {
                // assumes (and needs) that batch rows are processed in the same order as they were added 
                foreach (var row in m_batchRows) {
                    ProcessRowResponse(row);
                }
            }
            finally {
                // The queue is cleared and a new multi-sync is started even if a response fails,
                // so the final EndMultiSync in AutoRowRefreshDone still has one to close.
                m_batchRows.Clear();
                BindingContainer.BeginMultiSync(false); // disable row set auto shift
            }
        }

        /// <summary>
        /// The row cache string in the key column gives the row mode and, for update rows, where
        /// the row sits in the model.
        /// </summary>
        void ProcessRow(int sheetRow) {
            m_rowCacheReader.CurrentSheetRowIndex = sheetRow;

            var rowCache = new RowCache(m_rowCacheReader.GetColumnValue(0) as string);

            bool rowModeEnabled;
            // Insert-only rows run the temporary insert action before their data is transferred.
            // Update rows get their model row offset set from the row cache. Rows whose mode is
            // disabled are skipped but still count for progress.
            if (rowCache.RowMode == RTBaseTable.RowMode.InsertOnly) {
                rowModeEnabled = Table.InsertRowEnabled && Table.RowInsertTempAction != null;
                if (rowModeEnabled)
                    Table.RowInsertTempAction!.ActionBinding.Invoke(false, false);
            } else {
                rowModeEnabled = Table.UpdateRowEnabled;
                // No reason to setting the model row offset when row-mode is disabled (such as auto-insert row)
                if (rowModeEnabled)
                    Table.SetModelRowOffset(false, rowCache);
            }

            if (rowModeEnabled) {
                var rowStatus = new RowStatus(sheetRow, rowCache);

                TransferSheetDataToModel(rowStatus);

                m_batchRows.Add(rowStatus);
                // Once MaxBatchRows rows are queued, their responses are read before more rows are
                // sent.
                if (m_batchRows.Count >= MaxBatchRows) {
                    ProcessBatchRows();
                }
            }

            SetProgress(sheetRow);
        }

        /// <summary>
        /// Stores the binding container's sync messages for the row, then clears the exceptions so
        /// the next response starts with none. It marks the row invalid in the status column and
        /// shows the first message summary in the error column.
        /// </summary>
        void ProcessRowErrors(RowStatus rowStatus) {
            m_success = false;

            var errorMessages = BindingContainer.GetSyncErrorMessages();

            BindingContainer.ClearExceptions();

            rowStatus.Message = DataValidationResources.InvalidRowStatus;
            UpdateStatusColumnForRow(rowStatus);

            // set row cache to indicate error
            if (!rowStatus.RowCache.IsInvalidCacheString) {
                // The row cache and error cache are only updated when the row's cache string could
                // be parsed.
                rowStatus.Details = errorMessages;

                m_rowErrorsCacheWriter.CacheRowSyncErrors(rowStatus);

                m_rowCacheWriter.CurrentSheetRowIndex = rowStatus.SheetRow;
                m_rowCacheWriter.SetColumnValue(0, rowStatus.RowCache.GetCacheString());
            }

            UpdateErrorColumnForRow(rowStatus);
        }

        /// <summary>
        /// Clears the status, the row cache's error reference and the error column cell for a row
        /// that synced without exceptions.
        /// </summary>
        void ClearRowErrors(RowStatus rowStatus) {
            rowStatus.Message = string.Empty;
            UpdateStatusColumnForRow(rowStatus);

            // remove row error from cache (if needed)
            if (!rowStatus.RowCache.IsInvalidCacheString) {
                rowStatus.Details = null;
                rowStatus.RowCache.ErrorRowRef = null;

                m_rowCacheWriter.CurrentSheetRowIndex = rowStatus.SheetRow;
                m_rowCacheWriter.SetColumnValue(0, rowStatus.RowCache.GetCacheString());
            }

            if (m_errorColWriter != null) {
                rowStatus.Details = null;
                UpdateErrorColumnForRow(rowStatus);
            }
        }

        /// <summary>
        /// Must be called in the same order the rows were queued, since each call consumes the next
        /// multi-sync response.
        /// </summary>
        void ProcessRowResponse(RowStatus rowStatus) {
            int sheetRow = rowStatus.SheetRow;

            if (!BindingContainer.ReadNextMultiSyncResponse()) {
                throw new RTErrors.WarningReadMultisyncResponseFailedException();
            }
            // Successful sync

            if (!BindingContainer.HasExceptions)
                ClearRowErrors(rowStatus);
            else { // uh-oh, errors...
                ProcessRowErrors(rowStatus);
            }

            // Check if modified attributes have errors
            if (Table.TreeBinding.HasRowErrors) {
                CommonLogger.LogVerbose(
                    "sheet data is not refreshed at sheet row: {0} due to row errors",
                    sheetRow
                );
                return;
            }

            // Even with no row-level errors, the refreshed values are not written when any
            // attribute that the edit could change has errors.
            bool changedAttrHasErrors = false; // assume changes must be valid
            foreach (string attrId in (rowStatus.RowMode == RTBaseTable.RowMode.InsertOnly)
                         ? m_changedInsertAttrs
                         : m_changedUpdateAttrs) {
                // Check each attr which could change the row data
                if (Table.TreeBinding.HasAttrErrors(attrId)) {
                    changedAttrHasErrors = true;
                    break;
                }
            }

            if (changedAttrHasErrors) {
                CommonLogger.LogVerbose(
                    "sheet data is not refreshed at sheet row: {0} due to attribute errors",
                    sheetRow
                );
                return;
            }


            TransferModelDataToSheet(rowStatus);

            // Flushes when the buffer holds MaxCacheRows rows, so it never grows past that.
            if (CountRowsInCache >= MaxCacheRows) {
                FlushCachedRowsToSheet();
            }
        }

        /// <summary>
        /// Writes out the buffered status, row cache, error column and row errors cache entries.
        /// </summary>
        void FlushStatusAndErrorCache() {
            if (m_statusWriter != null)
                m_statusWriter.Flush();

            m_rowCacheWriter.Flush();

            if (m_errorColWriter != null)
                m_errorColWriter.Flush();

            m_rowErrorsCacheWriter.Flush();
        }

        void UpdateStatusColumnForRow(RowStatus rowStatus) {
            if (m_statusWriter != null) {
                m_statusWriter.CurrentSheetRowIndex = rowStatus.SheetRow;
                m_statusWriter.SetColumnValue(0, rowStatus.Message);
            }
        }

        void UpdateErrorColumnForRow(RowStatus rowStatus) {
            if (m_errorColWriter != null) {
                // Only the first detail's summary goes in the cell; a null value clears it.
                var message = rowStatus.HasErrorDetails ? rowStatus.Details![0].Summary : null;

                m_errorColWriter.CurrentSheetRowIndex = rowStatus.SheetRow;
                m_errorColWriter.SetColumnValue(0, message);
            }
        }

        /// <summary>
        /// Reads the responses for rows still queued, then ends the multi-sync in every case and
        /// restores the exception mode and revert flag. The order is fixed: buffered data is
        /// flushed first, then the status and error caches, and the dialog is closed last.
        /// </summary>
        void AutoRowRefreshDone(BindingContainer.ExceptionModeType previousMode) {
            try {
                ProcessBatchRows();
            }
            finally {
                BindingContainer.EndMultiSync();
                BindingContainer.ExceptionMode = previousMode;
                BindingContainer.InAutoRevertChangesMode = false;

                // Cache cleanup
                FlushCachedRowsToSheet();
                FlushStatusAndErrorCache();

                if (m_progressDisplayManager != null)
                    m_progressDisplayManager.CloseDialog();

                // In either of these cases, we want to call SetError again so that
                // the Status Viewer ends up open or permanently closed as appropriate for
                // the success or failure we have just encountered.
                var taskPaneManager = RuntimeWorksheet.Controller.TaskPaneManager;
                // SetError runs when the status viewer is already open, or when a row failed and
                // auto-display of the viewer is on.
                if (taskPaneManager.GetStatusViewer(RuntimeWorksheet) != null
                    || (!m_success && RuntimeWorksheet.Controller.Settings.IsAutoDisplayStatusViewerEnabled)) {
                    taskPaneManager.SetError(RuntimeWorksheet, null);
                }
            }
        }

        void SetProgress(int sheetRow) {
            if (m_progressDisplayManager == null) return;

            // Progress is counted from the area start: with areaStartRow 10, sheet row 14 reports
            // 5 of m_rowCount.
            m_progressDisplayManager.SetMainProgressValue(sheetRow - m_areaStartRow + 1, m_rowCount);
            if (m_progressDisplayManager.WasCanceled) {
                IsCanceled = true;
                CommonLogger.LogVerbose(
                    "user canceled Automatic Row Refresh at sheet row: {0}", sheetRow
                );
            }
        }

        /// <summary>
        /// Sends one row to the model: row offset 3 for sheet row 8 when the table starts at row 5.
        /// The row's own mode and the changed attribute set for that mode are passed along with the
        /// optional refresh action id.
        /// </summary>
        void TransferSheetDataToModel(RowStatus rowStatus) {
            // Set row offset for transfer since we are doing this outside of the 
            // normal row event model.
            Table.SetRowOffset(rowStatus.SheetRow - m_tableStartRow);

            // Set Row Mode for the transfer
            ColumnCollection.RowMode = rowStatus.RowMode;

            Table.TransferSheetRowDataToModel(false);

            var refreshActionId = Table.AutoRefreshRowAction == null
                ? null
                : Table.AutoRefreshRowAction.ActionBinding.Id;
            Table.TreeBinding.SetRowRefresh(refreshActionId,
                rowStatus.RowMode == RTBaseTable.RowMode.InsertOnly ? m_changedInsertAttrs : m_changedUpdateAttrs);

            // Call the model service and sync from the model if possible
            BindingContainer.SyncModel(false);
        }

        /// <summary>
        /// Responses are read after later rows have already changed the collection's row mode. The
        /// offset and mode are therefore set again for this row before model values are read.
        /// </summary>
        void TransferModelDataToSheet(RowStatus rowStatus) {
            var prevRowMode = ColumnCollection.RowMode;

            // Set the same row offset indices and Row Mode as was used in sync, above,
            // because otherwise the attribute value grabbing will get the wrong
            // values from the value sets.
            Table.SetRowOffset(rowStatus.SheetRow - m_tableStartRow);

            bool needsRtSubcompReset = false;
            if (rowStatus.RowMode != prevRowMode) {
                needsRtSubcompReset = true;
                ColumnCollection.RowMode = rowStatus.RowMode;
            }

            // Loop through cached columns
            m_dataWriter.CurrentSheetRowIndex = rowStatus.SheetRow;
            int dataIdx = 0;

            foreach (var colOpt in m_visibleDataCols) {
                // After a row mode change, each column's Subcomponent is cleared before it is read
                // again below.
                if (needsRtSubcompReset) {
                    colOpt.Subcomponent = null;
                }

                var rtSubcomp = colOpt.Subcomponent!; // not null
                string? treeAttrId = rtSubcomp.TreeAttributeId; // null for static text or lmv-only subcomponent
                object? value;

                // if treeAttrId == null, it's a static column and we do not need to check for binding error
                if (treeAttrId != null && Table.TreeBinding.HasAttrErrors(treeAttrId)) {
                    // If binding error for an updatable component, expression should not be applied.
                    // Restore cell value to read what the snap-shot row contains
                    m_dataReader.CurrentSheetRowIndex = rowStatus.SheetRow;
                    // An attribute with errors gets the value currently in its sheet cell written
                    // back, not the model value.
                    value = m_dataReader.GetColumnValue(dataIdx);
                } else {
                    // Row-specific columns take the subcomponent's model data; the others use the
                    // value held by the column optimization.
                    value = colOpt.IsValueRowSpecific ? rtSubcomp.ModelData : colOpt.Value;
                }

                m_dataWriter.SetColumnValue(dataIdx, value);

                dataIdx++;
            }

            ++CountRowsInCache;
        }

        void FlushCachedRowsToSheet() {
            m_dataWriter.Flush();
            CountRowsInCache = 0;
        }

        /// <summary>
        /// Contiguous columns give one rectangle: columns 3, 4 and 5 give count 3 = 5-3+1. Columns
        /// 3, 5 and 6 give 3, which is not 4, so a range is built column by column from the
        /// tracker.
        /// </summary>
        private ExcelRange GetRefreshRange(int areaStartRow, int areaEndRow) {
            var frozenColCount = m_visibleDataCols.Count;
            var startColumn = m_visibleDataCols[0].SheetColumn;
            var endColumn = m_visibleDataCols[frozenColCount - 1].SheetColumn;
            if (frozenColCount == endColumn - startColumn + 1) {
                return Worksheet.GetRange(areaStartRow, startColumn, areaEndRow, endColumn);
            }

            var tracker = new ExcelRangeTracker(ExcelRangeTracker.RangeType.Rows);

            for (var i = 0; i < frozenColCount; ++i) {
                var column = m_visibleDataCols[i];

                tracker.AppendRange("dataRange", column.SheetColumn, areaStartRow, areaEndRow);
            }

            return tracker.GetRange("dataRange", Worksheet);
        }

        #endregion
    }
}
