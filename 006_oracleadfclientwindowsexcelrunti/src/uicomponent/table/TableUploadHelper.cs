/*
 * Uploads the changed rows of a worksheet table into the data model, one batch at a time, and then
 * marks the uploaded rows on the sheet. Upload reads the abort and download options, resolves
 * dynamic columns that no longer exist, and counts the changed rows. It then runs the base
 * operation with optimized list lookup switched on, and can finish with a download.
 * InitDataRangeIterator builds the editable insert and update column lists and one union reader
 * over their sheet columns. ProcessRow and TransferChangedRowDataToModel use these to move each
 * row's cell values into the model. PostProcessRow records row-cache writes and flag clearing, and
 * EndBatch applies them in bulk through range trackers that exist only while it runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.cache;

namespace oracle.adf.client.windows.excel.runtime.uicomponent.table
{
    /// <summary>
    /// Table upload helper functions.
    /// </summary>
    internal sealed class TableUploadHelper : TableOperationHelper
    {
        /// <summary>
        /// Key under which both range trackers collect rows; the same key is used when appending in
        /// PostProcessRow and when reading back in EndBatch.
        /// </summary>
        private const string UploadRangeTracker = "Upload";

        /// <summary>
        /// Editable columns for insert-mode rows, built by InitDataRangeIterator. It is null when
        /// inserts are not enabled or when no column is editable. Its entries stay in offline
        /// expression evaluation until Cleanup resets them.
        /// </summary>
        private ColumnOptimization[] m_insertColumns;
        private ColumnOptimization[] m_updateColumns;

        /// <summary>
        /// Parallel to m_insertColumns: entry i is the column index, inside m_changedDataReader's
        /// union range, that holds the values for m_insertColumns[i].
        /// </summary>
        private int[] m_insertColumnOffsets;
        private int[] m_updateColumnOffsets;

        /// <summary>
        /// Indices into m_insertColumns of the columns whose read-only state is decided per row;
        /// GetEditableRowColumns re-checks them for each row. It is null when there are none.
        /// </summary>
        private int[] m_rowSpecificInsertColumns;
        private int[] m_rowSpecificUpdateColumns;

        /// <summary>
        /// Reader over the union of every editable sheet column across the flagged-or-changed rows.
        /// It stays null when no column is editable, and GetMaxRowsPayloadSizeLimit then reports 0.
        /// </summary>
        private ExcelRangeReader m_changedDataReader;

        /// <summary>
        /// Collects the sheet rows whose changed flag is cleared when the batch ends. It is
        /// non-null only while EndBatch runs, and PostProcessRow appends to it.
        /// </summary>
        private ExcelRangeTracker m_rtChanged;
        /// <summary>
        /// Collects the successfully inserted rows that have no row ref, so that EndBatch can stamp
        /// all of them with one "uploaded" row-cache string.
        /// </summary>
        private ExcelRangeTracker m_rtRowCache;

        /// <summary>
        /// Sheet rows whose row cache changed (error ref cleared, or change indicator, key or id
        /// refreshed) and must be written back in PostProcessRow. It is created lazily and
        /// discarded by NoCommit and at the end of EndBatch.
        /// </summary>
        private HashSet<int> m_rowCacheUpdates;

        /// <summary>
        /// Set after the first row that reaches the action stage. Only before that first row can an
        /// insert prep action move the range binding back to row 0. No shown code resets it.
        /// </summary>
        private bool IsTreePositioned { get; set; }

        /// <summary>
        /// Fixes the operation to Operation.Upload; all-or-nothing commit is off unless requested.
        /// </summary>
        public TableUploadHelper(RTTable rtTable, RTComponentAction rtAction, bool appendErrors, bool allOrNothingCommit = false) : base(rtTable, rtAction, Operation.Upload, appendErrors, allOrNothingCommit)
        {
        }

        public RTAction.ActionResult Upload()
        {
            bool abortOnFail;
            bool downloadAfterUpload;
            // haveOptions is true only when both option values exist in the action's dialog map
            // and both parse as booleans. Otherwise the options dialog may be shown in their
            // place.
            bool haveOptions = GetActionOptions(out abortOnFail, out downloadAfterUpload);
            Logger.CommonLogger.LogVerbose("all or nothing commit: {0}, abort on fail: {1}, download after: {2}",
                                           AllOrNothingCommit, abortOnFail, downloadAfterUpload);

            RTAction.ActionResult result = RTAction.ActionResult.Succeeded;

            // If dynamic columns changed and some of their attribute IDs no longer exist, the user
            // must confirm. Yes unbinds the missing columns and continues, and any other answer
            // aborts. A failed PreDialog aborts without calling PostDialog.
            if (ColumnCollection.HaveAnyDynamicColumnsChanged)
            {
                List<string> missingColumns = ColumnCollection.FindMissingDynamicAttributeIDs();
                if (missingColumns.Count > 0)
                {
                    if (!Action.ActionSet.PreDialog())
                    {
                        Logger.CommonLogger.LogVerbose("user canceled before displaying dynamic columns prompt");
                        return RTAction.ActionResult.Aborted;
                    }

                    string prompt = ResourceManager.GetOverride("COMPONENTS_TABLE_DYN_COLS_NOT_AVAIL_PROMPT");
                    string caption = ResourceManager.GetOverride("COMPONENTS_TABLE_DYN_COLS_NOT_AVAIL_TITLE");
                    DialogResult answer = MsgUtils.Message(prompt, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                    if (answer != DialogResult.Yes)
                    {
                        Logger.CommonLogger.LogVerbose("{0} (user canceled)", prompt);

                        result = RTAction.ActionResult.Aborted;
                        Action.ActionSet.PostDialog(result);
                        return result;
                    }

                    Action.ActionSet.PostDialog(result);
                    ColumnCollection.UnbindMissingDynamicAttributes(missingColumns);
                }
            }

            // Use cached changed sheet col value to avoid recalc.
            int cRowsFlaggedOrChanged = Table.CountChangedRows;
            // The count comes from the table's cached changed column rather than from scanning the
            // sheet.
            Logger.CommonLogger.LogInfo("Changed rows found: {0}", cRowsFlaggedOrChanged);

            // With zero changed rows nothing is uploaded, but the result stays Succeeded, so a
            // download-after-upload can still run.
            if (cRowsFlaggedOrChanged > 0)
            {
                if (!ShowUploadOptions(haveOptions, ref abortOnFail, ref downloadAfterUpload))
                {
                    return RTAction.ActionResult.Aborted;
                }

                LovCache lovCache = RuntimeWorksheet.Controller.CacheManager.LovCache;

                // Lookup optimization is switched on only if it was off, and only then switched
                // off again in finally. A caller that already had it on keeps it on, even if Run
                // throws.
                bool enabledOptimizedLookup = !lovCache.OptimizeLookup;
                try
                {
                    if (enabledOptimizedLookup)
                    {
                        lovCache.OptimizeLookup = true;
                    }

                    result = Run(Table.ChangedColumn, cRowsFlaggedOrChanged, abortOnFail);
                }
                finally
                {
                    if (enabledOptimizedLookup)
                    {
                        lovCache.OptimizeLookup = false;
                    }
                }
            }
            else
            {
                Logger.CommonLogger.LogVerbose("no changed rows, upload operation considered successful");
            }

            // The download runs only after full success, and its result replaces the upload
            // result.
            if (result == RTAction.ActionResult.Succeeded && downloadAfterUpload)
            {
                Logger.CommonLogger.LogVerbose("invoking download after upload");
                return Table.ActionHelper.Download();
            }

            return result;
        }

        /// <summary>
        /// base.InitProperties runs first because InitDataRangeIterator reads fields it does not
        /// set itself, such as the changed-row count, the row-cache reader and the flagged range.
        /// </summary>
        protected override void InitProperties()
        {
            base.InitProperties();

            InitDataRangeIterator();
        }

        /// <summary>
        /// The finally block returns the columns to online expression evaluation even when base
        /// cleanup throws.
        /// </summary>
        protected override void Cleanup()
        {
            try
            {
                base.Cleanup();
            }
            finally
            {
                // Setting false on the way out so the columns use online expression evaluation again.
                SetOnlineExpressionEvaluation(m_insertColumns);
                SetOnlineExpressionEvaluation(m_updateColumns);
            }
        }

        /// <summary>
        /// Moves one changed row into the model. Unknown-mode rows, re-inserts that are not
        /// allowed, and update rows not found in the model return false with a status. Rows that
        /// change nothing return true with NoUpdatesDetected. All other rows run the optional prep
        /// action, transfer the cell values and cached attribute data, and then invoke the row
        /// action or sync the model.
        /// </summary>
        protected override bool ProcessRow(RowStatus rowStatus)
        {
            // Cached attribute data for the row's ref counts as a change even when no sheet column
            // is editable.
            bool hasCachedAttributeData = AttributeDataCache != null && AttributeDataCache.HasCachedAttributeData(rowStatus.RowCache.RowRef);

            ColumnOptimization[] editableColumns;
            int[] editableColumnOffsets;

            // The per-row lists can come back null even when the cached lists are not, because
            // row-specific columns that are read-only for this row are dropped.
            GetEditableRowColumns(rowStatus.RowMode, out editableColumns, out editableColumnOffsets);

            // Nothing to transfer. An Unknown-mode row is reported as not found, and any other row
            // succeeds with no updates.
            if (editableColumns == null && !hasCachedAttributeData)
            {
                if (rowStatus.RowMode == RTBaseTable.RowMode.Unknown)
                {
                    rowStatus.Status = RowStatus.OperationStatus.RecordNotFound;
                    rowStatus.Message = RowModeUnknownMessage;
                    return false;
                }

                rowStatus.Status = RowStatus.OperationStatus.NoUpdatesDetected;
                rowStatus.Message = ResourceManager.GetOverride("UPLOAD_STATUS_NO_UPDATES");
                return true;
            }

            if (rowStatus.RowMode == RTBaseTable.RowMode.InsertOnly)
            {
                // Can only upload INSERT types once unless configured to re-insert after upload
                if (!Table.InsertRowsAfterUploadEnabled && rowStatus.RowCache.Uploaded)
                {
                    rowStatus.Status = RowStatus.OperationStatus.RecordAlreadyInserted;
                    rowStatus.Message = ResourceManager.GetOverride("TABLE_UPLOAD_CANNOT_INSERT_MORE_THAN_ONCE");
                    return false;
                }
            }
            else
            {
                // Update rows must first position the model on the record named by their row
                // cache; if that fails, the row is reported as not found.
                if (!Table.SetModelRowOffset(false, rowStatus.RowCache))
                {
                    rowStatus.Status = RowStatus.OperationStatus.RecordNotFound;
                    rowStatus.Message = GetRecordNotFoundMessage(rowStatus);
                    return false;
                }
            }

            // Provides the sheet offset from the start of the FirstRow to use for getting the current row
            Table.SetRowOffset(rowStatus.SheetRow - m_sheetRowStart);

            // Sets the collection's row mode so that column behaviour during the transfer follows
            // this row's mode.
            ColumnCollection.RowMode = rowStatus.RowMode;

            // Use prepare/pre-upload actions to set model values.
            RTADFmAction preAction = null;
            // Insert rows use the before-insert action as prep and the after-insert action as
            // their row action. Update rows have no prep action and use the update action.
            RTADFmAction postAction;

            if (rowStatus.RowMode == RTBaseTable.RowMode.InsertOnly)
            {
                preAction = Table.RowInsertBeforeAction;
                postAction = Table.RowInsertAfterAction;
            }
            else
            {
                postAction = Table.RowUpdateAction;
            }

            if (preAction != null)
            {
                if (!IsTreePositioned && BindingContainer.IsPopulated &&
                    Table.TreeBinding.IsRangePaging && ((CtrlRangeBinding)Table.TreeBinding).CurrentRow > 0)
                {
                    // Prep step 1. Set first row so that any prep actions that refer to current row use the first row.
                    ((CtrlRangeBinding)Table.TreeBinding).SetCurrentRow(0, false);
                }

                // Prep step 2. Set prepare actions to model before sheet values are transferred so sheet values take
                // precedence and trigger any events.
                preAction.ActionBinding.Invoke(false, false);
            }

            // Every non-null column subcomponent receives its cell value. The cached attribute
            // data is transferred after the sheet values.
            bool changes = TransferChangedRowDataToModel(editableColumns, editableColumnOffsets, rowStatus.SheetRow);
            if (hasCachedAttributeData)
            {
                AttributeDataCache.TransferCachedAttributeRowDataToModel(rowStatus.RowCache.RowRef, false);
                changes = true;
            }

            // Only rows without a prep action can end as NoUpdatesDetected here, so insert rows
            // that have a prep action always go on to their row action.
            if (!changes && preAction == null)
            {
                // if prepare action triggered it may modify model values so cannot consider for "no updates" status with cached wksht values alone.
                rowStatus.Status = RowStatus.OperationStatus.NoUpdatesDetected;
                rowStatus.Message = ResourceManager.GetOverride("UPLOAD_STATUS_NO_UPDATES");
                return true;
            }

            // Set the change indicator from the row cache for changed update rows.
            if (changes && rowStatus.RowMode == RTBaseTable.RowMode.UpdateOnly)
            {
                // The change indicator is copied from the row cache only for update rows that
                // actually changed, and only when the table defines a change-indicator attribute.
                string cichgAttrId = Table.ChangeIndicatorAttributeId;
                if (!string.IsNullOrEmpty(cichgAttrId))
                {
                    Table.SetChangeIndicatorFromRowCache(cichgAttrId, rowStatus.RowCache);
                }
            }

            // Execute row upload actions
            if (postAction != null)
            {
                postAction.ActionBinding.Invoke(true, false);
            }
            else
            {
                // When no row action is configured, the binding container is synced directly so
                // that the transferred values still reach the model.
                BindingContainer.SyncModel(false);
            }

            // From here on, later insert rows no longer reset the range binding's current row.
            IsTreePositioned = true;

            return true;
        }

        protected override void PostProcessRow(RowStatus rowStatus)
        {
            int sheetRow = rowStatus.SheetRow;

            // The all-or-nothing failure state is read once, before any writes. While it is set,
            // no inserted row is stamped as uploaded and no changed flag is cleared.
            bool forceFailAllOrNothing = HasAllOrNothingRowFailures;

            // When errors are appended, the new message is dropped if the row's status cell
            // already holds text; see AdjustStatusMessage.
            if (AppendErrors)
            {
                AdjustStatusMessage(rowStatus);
            }

            if (rowStatus.Status == RowStatus.OperationStatus.Succeeded)
            {
                // Clear the previous error row ref from the row cache if requested.
                if (ShouldClearPreviousErrorRowRef(rowStatus.RowCache.ErrorRowRef))
                {
                    rowStatus.RowCache.ErrorRowRef = null;
                    RowCacheIsDirty(rowStatus.SheetRow);
                }

                // An inserted row without a row ref joins the bulk tracker and gets the plain
                // "uploaded" cache string in EndBatch. A row with a ref is written on its own, so
                // that its ref is kept next to the uploaded mark.
                if (rowStatus.RowMode == RTBaseTable.RowMode.InsertOnly && !forceFailAllOrNothing)
                {
                    if (string.IsNullOrEmpty(rowStatus.RowCache.RowRef))
                    {
                        m_rtRowCache.AppendRange(UploadRangeTracker, Table.RowCacheSheetColumn, sheetRow, sheetRow);
                    }
                    else
                    {
                        RowCache rowCache = new RowCache();
                        rowCache.Uploaded = true;
                        rowCache.RowRef = rowStatus.RowCache.RowRef;

                        m_rowCacheWriter.CurrentSheetRowIndex = sheetRow;
                        m_rowCacheWriter.SetColumnValue(0, rowCache.GetCacheString());
                    }
                }
                else if (m_rowCacheUpdates != null && m_rowCacheUpdates.Contains(sheetRow))
                {
                    // Record any cache updates
                    m_rowCacheWriter.CurrentSheetRowIndex = sheetRow;
                    // Writes the row cache as changed by ShouldClearPreviousErrorRowRef handling
                    // or UpdateRowCacheIfNeeded for this row.
                    m_rowCacheWriter.SetColumnValue(0, rowStatus.RowCache.GetCacheString());
                }
            }

            // Every status other than Failed and ChangesNotApplied clears the row's changed flag,
            // so a NoUpdatesDetected row is cleared as well.
            if (rowStatus.Status != RowStatus.OperationStatus.Failed &&
                rowStatus.Status != RowStatus.OperationStatus.ChangesNotApplied &&
                !forceFailAllOrNothing)
            {
                m_rtChanged.AppendRange(UploadRangeTracker, m_sheetColFlaggedOrChanged, sheetRow, sheetRow);
            }

            // The base class runs after this row's cache and tracker work is recorded.
            base.PostProcessRow(rowStatus);
        }

        /// <summary>
        /// The trackers are created just before base.EndBatch, which processes the batch rows, and
        /// are read right after it. The finally block drops them and any pending row-cache updates,
        /// even on failure.
        /// </summary>
        protected override void EndBatch()
        {
            try
            {
                // Separate range type keeps each appended row as its own area, so that one
                // assignment can cover rows that are not contiguous.
                m_rtChanged = new ExcelRangeTracker(ExcelRangeTracker.RangeType.Separate);
                m_rtRowCache = new ExcelRangeTracker(ExcelRangeTracker.RangeType.Separate);

                base.EndBatch();

                // GetRange returns null when no row was appended under the key, and the write is
                // then skipped.
                ExcelRange rowCacheRange = m_rtRowCache.GetRange(UploadRangeTracker, Worksheet);
                if (rowCacheRange != null)
                {
                    RowCache rowCache = new RowCache();
                    rowCache.Uploaded = true;
                    // One assignment writes the same cache string to every tracked row at once,
                    // instead of one write per row.
                    rowCacheRange.Value2 = rowCache.GetCacheString();
                }

                ExcelRange flaggedOrChanged = m_rtChanged.GetRange(UploadRangeTracker, Worksheet);
                if (flaggedOrChanged != null)
                {
                    // Clear the changed flag of the processed rows.
                    flaggedOrChanged.Value2 = null;
                }
            }
            finally
            {
                m_rtChanged = null;
                m_rtRowCache = null;
                m_rowCacheUpdates = null;
            }
        }

        /// <summary>
        /// Reads batchSize rows from the row-cache reader. It keeps update and Unknown rows in
        /// sheet order and moves insert rows to the end, so [insert, update, insert, update]
        /// becomes [update, update, insert, insert]. FireBatchActions is set by any update row, or
        /// by any insert row not yet uploaded or allowed to re-insert. Unknown rows never set it.
        /// </summary>
        protected override BatchRowsHelper CreateBatchRowsList(int batchSize)
        {
            BatchRowsHelper batchRows = new BatchRowsHelper(this, BaseTable);
            List<RowStatus> insertRows = new List<RowStatus>();

            for (int i = 0; i < batchSize; i++)
            {
                string rowCache = m_rangeRowCache == null ? null : m_rowCacheReader.GetColumnValue(0) as string;
                RowStatus rowStatus = new RowStatus(m_rowCacheReader.CurrentSheetRowIndex, new RowCache(rowCache));

                if (rowStatus.RowMode == RTBaseTable.RowMode.InsertOnly)
                {
                    if (!rowStatus.RowCache.Uploaded || Table.InsertRowsAfterUploadEnabled)
                    {
                        batchRows.FireBatchActions = true;
                    }

                    insertRows.Add(rowStatus);
                }
                else
                {
                    if (rowStatus.RowMode == RTBaseTable.RowMode.UpdateOnly)
                    {
                        batchRows.FireBatchActions = true;
                    }

                    batchRows.BatchRows.Add(rowStatus);
                }

                // The reader moves forward only while more changed rows remain, so after the last
                // row it stays on that row instead of running past the data.
                if (++m_cRowsFlaggedOrChangedFound < m_cRowsFlaggedOrChanged)
                {
                    int row = m_rowCacheReader.CurrentRowIndex;
                    m_rowCacheReader.CurrentRowIndex = row + 1;
                }
            }

            if (insertRows.Count > 0)
            {
                batchRows.BatchRows.AddRange(insertRows);
            }

            return batchRows;
        }

        protected override string GetDefaultRowFailureMessage(RowStatus rowStatus)
        {
            return rowStatus.RowMode == RTBaseTable.RowMode.InsertOnly
                   ? ResourceManager.GetOverride("TABLE_UPLOAD_ROW_INSERT_FAILURE")
                   : ResourceManager.GetOverride("TABLE_UPLOAD_ROW_UPDATE_FAILURE");
        }

        /// <summary>
        /// Besides picking the message, the update branch refreshes the row cache from the table's
        /// current row, so it relies on the model still being on that row.
        /// </summary>
        protected override string GetDefaultRowSuccessMessage(RowStatus rowStatus)
        {
            if (rowStatus.RowMode == RTBaseTable.RowMode.InsertOnly)
            {
                return ResourceManager.GetOverride("TABLE_UPLOAD_ROW_INSERT_SUCCESS");
            }

            UpdateRowCacheIfNeeded(rowStatus);
            return ResourceManager.GetOverride("TABLE_UPLOAD_ROW_UPDATE_SUCCESS");
        }

        /// <summary>
        /// The binding container is populated first, so that the list caches and the transfer see a
        /// complete data set.
        /// </summary>
        protected override void PreMultiSync()
        {
            // Ensure the data packet is complete prior to transferring and accessing cached values
            if (!BindingContainer.IsPopulated)
            {
                BindingContainer.Populate();
            }

            Table.InitializeListCaches(RTBaseTable.RowMode.All);
        }

        /// <summary>
        /// Row-cache changes collected for rows that will not be committed are dropped, so
        /// PostProcessRow does not write them.
        /// </summary>
        protected override void NoCommit()
        {
            base.NoCommit();

            // Discard pending row cache updates
            m_rowCacheUpdates = null;
        }

        /// <summary>
        /// Limits the rows per payload to MaxDataCellsDefault divided by the number of editable
        /// columns, using integer division. With a limit of 1000 cells and 3 columns, the result is
        /// 333 rows. The reader exists only when at least one column went into its union.
        /// </summary>
        protected override int GetMaxRowsPayloadSizeLimit()
        {
            if (m_changedDataReader == null)
            {
                Logger.CommonLogger.LogVerbose("payload size max #rows: 0 (no editable columns)");
                return 0;
            }

            int cols = m_changedDataReader.CountColumns;
            int max = MaxDataCellsDefault / cols;

            Logger.CommonLogger.LogVerbose("payload size max #rows: {0} (max #cells ({1}) / #editable cols ({2}))", max, MaxDataCellsDefault, cols);
            return max;
        }

        protected override string DefaultRecordNotFoundMessage
        {
            get
            {
                return ResourceManager.GetOverride("TABLE_UPLOAD_RECORD_NOT_FOUND");
            }
        }

        /// <summary>
        /// Returns true only when both map values are present and both parse. Convert.ToBoolean
        /// accepts "true" or "false" in any case and throws otherwise. If only the download value
        /// fails to parse, abortOnFail keeps its parsed value while false is returned.
        /// </summary>
        private bool GetActionOptions(out bool abortOnFail, out bool downloadAfterUpload)
        {
            abortOnFail = false;
            downloadAfterUpload = false;

            Hashtable valuesMap = Action.ActionSet.DialogValuesMap;
            if (valuesMap == null)
            {
                return false;
            }

            string strAbort = valuesMap["ADFdi_AbortUploadOnFailure"] as string;
            string strDownload = valuesMap["ADFdi_DownLoadAfterUpload"] as string;

            if (strAbort == null || strDownload == null)
            {
                Logger.CommonLogger.LogVerbose("one or both options are null, using false as defaults. Abort: {0}, Download: {1}", strAbort, strDownload);
                return false;
            }

            try
            {
                abortOnFail = Convert.ToBoolean(strAbort);
                downloadAfterUpload = Convert.ToBoolean(strDownload);
                return true;
            }
            catch (Exception conversionException)
            {
                Logger.CommonLogger.LogVerbose(conversionException, "cannot convert abort/download option(s): abort: {0} download: {1}", strAbort, strDownload);
                return false;
            }
        }

        /// <summary>
        /// Shows the options dialog only when no options came from the action and the table
        /// definition asks for it. It returns false only if PreDialog refuses or the user cancels.
        /// The dialog's "continue on error" choice becomes the inverse abortOnFail.
        /// </summary>
        private bool ShowUploadOptions(bool haveOptions, ref bool abortOnFail, ref bool downloadAfterUpload)
        {
            if (!haveOptions && Table.TableDef.DisplayUploadOptions)
            {
                UploadOptionsDialog optionsDialog = new UploadOptionsDialog(true, false, ResourceManager);
                if (!Action.ActionSet.PreDialog())
                {
                    Logger.CommonLogger.LogVerbose("user canceled before displaying upload options");
                    optionsDialog.Dispose();
                    return false;
                }

                RTAction.ActionResult result = RTAction.ActionResult.Succeeded;
                try
                {
                    // When the user cancels, the return runs the finally block, so PostDialog
                    // still receives Aborted. Only the PreDialog refusal above skips PostDialog.
                    if (optionsDialog.ShowDialog(ParentWindow.GetInstance) != DialogResult.OK)
                    {
                        Logger.CommonLogger.LogInfo("User canceled upload options");
                        result = RTAction.ActionResult.Aborted;
                        return false;
                    }

                    abortOnFail = !optionsDialog.ContinueOnError;
                    downloadAfterUpload = optionsDialog.DownloadAfter;
                    Logger.CommonLogger.LogInfo("User selected upload options; continue upload on failure: {0}; download rows after successful upload: {1};",
                                                !abortOnFail, downloadAfterUpload);
                }
                finally
                {
                    optionsDialog.Dispose();
                    Action.ActionSet.PostDialog(result);
                }
            }

            return true;
        }

        // Optimize union range when one row is being uploaded: only the columns of that row's mode are used.
        private void InitDataRangeIterator()
        {
            // For a single row, only that row's mode contributes columns, and a mode that is not
            // enabled leaves both lists null. With more rows, each enabled mode builds its own
            // list.
            if (m_cRowsFlaggedOrChanged == 1)
            {
                string rowCache = m_rangeRowCache == null ? null : m_rowCacheReader.GetColumnValue(0) as string;
                RowStatus rowStatus = new RowStatus(m_rowCacheReader.CurrentSheetRowIndex, new RowCache(rowCache));
                if (Table.RowModeEnabled(rowStatus.RowMode))
                {
                    if (rowStatus.RowMode == RTBaseTable.RowMode.InsertOnly)
                    {
                        m_insertColumns = GetEditableColumns(RTBaseTable.RowMode.InsertOnly, out m_rowSpecificInsertColumns);
                    }
                    else
                    {
                        m_updateColumns = GetEditableColumns(RTBaseTable.RowMode.UpdateOnly, out m_rowSpecificUpdateColumns);
                    }
                }
            }
            else
            {
                if (Table.InsertRowEnabled)
                {
                    m_insertColumns = GetEditableColumns(RTBaseTable.RowMode.InsertOnly, out m_rowSpecificInsertColumns);
                }

                if (Table.UpdateRowEnabled)
                {
                    m_updateColumns = GetEditableColumns(RTBaseTable.RowMode.UpdateOnly, out m_rowSpecificUpdateColumns);
                }
            }

            // With no editable column in either list, no reader or offsets are built.
            if (m_insertColumns == null && m_updateColumns == null)
            {
                return;
            }

            // Keyed by sheet column, so the union's columns come out ascending and a column shared
            // by insert and update appears once.
            SortedList<int, RTColumn> sheetCols = new SortedList<int, RTColumn>();

            if (m_insertColumns != null)
            {
                AddOrderedSheetColumns(m_insertColumns, sheetCols);
                m_insertColumnOffsets = new int[m_insertColumns.Length];
            }

            if (m_updateColumns != null)
            {
                AddOrderedSheetColumns(m_updateColumns, sheetCols);
                m_updateColumnOffsets = new int[m_updateColumns.Length];
            }

            List<ExcelRange> ranges = new List<ExcelRange>(sheetCols.Count);
            IEnumerator<KeyValuePair<int, RTColumn>> enumerator = sheetCols.GetEnumerator();
            enumerator.Reset();

            int offset = 0;
            while (enumerator.MoveNext())
            {
                int sheetCol = enumerator.Current.Key;

                // Shifts the flagged range sideways onto the same rows in this sheet column; with
                // the flag in column 3, sheet column 7 uses offset 4.
                ranges.Add(m_rangeFlaggedOrChanged.GetOffset(0, sheetCol - m_sheetColFlaggedOrChanged));

                // A shared column gets the same offset in both lists. For insert columns {5,8} and
                // update columns {8,6}, the sorted order is 5,6,8, so insert offsets are [0,2] and
                // update offsets are [2,1].
                int index = FindSheetColumnInList(sheetCol, m_insertColumns);
                if (index != -1)
                {
                    m_insertColumnOffsets[index] = offset;
                }

                index = FindSheetColumnInList(sheetCol, m_updateColumns);
                if (index != -1)
                {
                    m_updateColumnOffsets[index] = offset;
                }

                offset++;
            }

            ExcelRange union = ExcelApplication.Union(ranges);

            // The offsets assume the reader numbers the union's columns in the same ascending
            // order used above.
            m_changedDataReader = new ExcelRangeReader(union);
        }

        /// <summary>
        /// Reads one sheet row through the union reader and hands each column's value to its
        /// subcomponent. Columns without a subcomponent are skipped. It returns true if any
        /// transfer reported a change, and false when the column list is null.
        /// </summary>
        private bool TransferChangedRowDataToModel(ColumnOptimization[] columns, int[] offsets, int sheetRow)
        {
            if (columns == null)
            {
                return false;
            }

            bool changes = false;

            m_changedDataReader.CurrentSheetRowIndex = sheetRow;

            for (int i = 0; i < columns.Length; i++)
            {
                RTSubcomponent col = columns[i].Subcomponent;
                if (col != null)
                {
                    // Retrieve 1 row of columns at a time
                    object value = m_changedDataReader.GetColumnValue(offsets[i]);
                    // The transfer is called before the OR, so every column is transferred even
                    // after a change has already been found.
                    changes = col.TransferSheetDataToModel(value, false) | changes;
                }
            }

            return changes;
        }

        /// <summary>
        /// Ensures sheet columns are added in order only once even if duplicated in array.
        /// </summary>
        /// <param name="columns">RTColumns</param>
        /// <param name="sheetCols">collection to add to in order</param>
        private static void AddOrderedSheetColumns(ColumnOptimization[] columns, SortedList<int, RTColumn> sheetCols)
        {
            foreach (ColumnOptimization col in columns)
            {
                int sheetCol = col.SheetColumn;
                if (!sheetCols.ContainsKey(sheetCol))
                {
                    sheetCols.Add(sheetCol, col.Column);
                }
            }
        }

        /// <summary>
        /// Returns the index of the first entry on the given sheet column, or -1 when the list is
        /// null or has no such entry.
        /// </summary>
        private static int FindSheetColumnInList(int sheetColumn, ColumnOptimization[] list)
        {
            if (list == null)
            {
                return -1;
            }

            for (int i = 0; i < list.Length; i++)
            {
                if (list[i].SheetColumn == sheetColumn)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Switches every column in the list back to online expression evaluation; a null list is
        /// ignored.
        /// </summary>
        private static void SetOnlineExpressionEvaluation(ColumnOptimization[] columns)
        {
            if (columns == null)
            {
                return;
            }

            foreach (ColumnOptimization column in columns)
            {
                column.UseOfflineExpressionEvaluation = false;
            }
        }

        /// <summary>
        /// Wraps each editable column for the mode and turns on offline expression evaluation.
        /// Columns that are read-only for every row are left out and switched back. Row-specific
        /// columns are kept, and their positions are recorded for checking per row. It returns null
        /// when nothing is editable.
        /// </summary>
        private ColumnOptimization[] GetEditableColumns(RTBaseTable.RowMode rowMode, out int[] rowSpecificColumns)
        {
            rowSpecificColumns = null;

            RTColumn[] columns = ColumnCollection.GetEditableColumns(rowMode);
            if (columns == null)
            {
                return null;
            }

            List<ColumnOptimization> editable = new List<ColumnOptimization>(columns.Length);
            List<int> rowSpecificEditable = new List<int>();

            // The row mode is set before ReadOnly is queried, because each wrapper's read-only
            // answer can depend on it.
            ColumnCollection.RowMode = rowMode;

            foreach (RTColumn col in columns)
            {
                ColumnOptimization columnInformation = new ColumnOptimization(col);
                columnInformation.UseOfflineExpressionEvaluation = true;

                if (columnInformation.IsReadOnlyRowSpecific)
                {
                    // These are determined on a row by row basis.
                    rowSpecificEditable.Add(editable.Count);
                    editable.Add(columnInformation);
                }
                else if (!columnInformation.ReadOnly)
                {
                    editable.Add(columnInformation);
                }
                else
                {
                    columnInformation.UseOfflineExpressionEvaluation = false;
                }
            }

            if (rowSpecificEditable.Count > 0)
            {
                rowSpecificColumns = rowSpecificEditable.ToArray();
            }

            return editable.Count == 0 ? null : editable.ToArray();
        }

        /// <summary>
        /// Picks the cached lists for the mode; Unknown gets none. Row-specific columns that are
        /// read-only for the current row are removed from copies, so the cached arrays stay intact.
        /// With columns [A,B,C], row-specific [0,2] and both now read-only, removal from the back
        /// leaves [B] and keeps earlier indices valid.
        /// </summary>
        private void GetEditableRowColumns(RTBaseTable.RowMode rowMode, out ColumnOptimization[] columns, out int[] offsets)
        {
            int[] rowSpecificColumns;

            if (rowMode == RTBaseTable.RowMode.InsertOnly)
            {
                columns = m_insertColumns;
                offsets = m_insertColumnOffsets;
                rowSpecificColumns = m_rowSpecificInsertColumns;
            }
            else if (rowMode == RTBaseTable.RowMode.Unknown)
            {
                columns = null;
                offsets = null;
                rowSpecificColumns = null;
            }
            else // rowMode == UpdateOnly
            {
                columns = m_updateColumns;
                offsets = m_updateColumnOffsets;
                rowSpecificColumns = m_rowSpecificUpdateColumns;
            }

            if (rowSpecificColumns == null)
            {
                return;
            }

            List<int> readOnlyIndex = new List<int>();
            ColumnCollection.RowMode = rowMode;

            foreach (int index in rowSpecificColumns)
            {
                if (columns[index].ReadOnly)
                {
                    readOnlyIndex.Add(index);
                }
            }

            if (readOnlyIndex.Count == 0)
            {
                return;
            }

            List<ColumnOptimization> editable = new List<ColumnOptimization>(columns);
            List<int> offsetList = new List<int>(offsets);

            for (int i = readOnlyIndex.Count - 1; i >= 0; i--)
            {
                int index = readOnlyIndex[i];
                editable.RemoveAt(index);
                offsetList.RemoveAt(index);
            }

            columns = editable.Count == 0 ? null : editable.ToArray();
            // Returns null arrays instead of empty ones, which ProcessRow treats as "no editable
            // columns".
            offsets = offsetList.Count == 0 ? null : offsetList.ToArray();
        }

        /// <summary>
        /// Copies the current row's change indicator, key and id into the row cache when they
        /// differ by ordinal comparison. If any differs, the row is queued for write-back. A cache
        /// string marked invalid is left untouched.
        /// </summary>
        private void UpdateRowCacheIfNeeded(RowStatus rowStatus)
        {
            bool isDirty = false;
            RowCache cache = rowStatus.RowCache;

            if (cache.IsInvalidCacheString)
            {
                return;
            }

            string cichg = Table.CurrentRowChangeIndicator;
            if (!String.Equals(cache.RowChangeIndicator, cichg, StringComparison.Ordinal))
            {
                cache.RowChangeIndicator = cichg;
                isDirty = true;
            }

            string rowKey = Table.CurrentRowKey;
            if (!String.Equals(cache.RowKey, rowKey, StringComparison.Ordinal))
            {
                cache.RowKey = rowKey;
                isDirty = true;
            }

            string rowId = Table.CurrentRowId;
            if (!String.Equals(cache.RowId, rowId, StringComparison.Ordinal))
            {
                cache.RowId = rowId;
                isDirty = true;
            }

            if (isDirty)
            {
                RowCacheIsDirty(rowStatus.SheetRow);
            }
        }

        /// <summary>
        /// Creates the pending set on first use; adding the same row twice has no effect.
        /// </summary>
        private void RowCacheIsDirty(int sheetRow)
        {
            if (m_rowCacheUpdates == null)
            {
                m_rowCacheUpdates = new HashSet<int>();
            }

            m_rowCacheUpdates.Add(sheetRow);
        }

        /// <summary>
        /// Drops the new message when the row's status cell already holds text. Nothing happens
        /// when there is no message or no status reader.
        /// </summary>
        private void AdjustStatusMessage(RowStatus rowStatus)
        {
            if (String.IsNullOrEmpty(rowStatus.Message) || m_statusReader == null)
            {
                return;
            }

            m_statusReader.CurrentSheetRowIndex = rowStatus.SheetRow;

            if (!String.IsNullOrEmpty(m_statusReader.GetColumnValue(0) as string))
            {
                rowStatus.Message = null;
            }
        }
    }
}
