/*
 * Drives one table operation over the flagged or changed rows of a worksheet table, working in
 * batches. Run checks the row count and calls ProcessRows, which looks up each batch, optionally
 * wraps it in the grid's start and commit actions, and processes its rows either one at a time or
 * through a multi-sync upload. EndBatch then writes each row's status and error details back to
 * the sheet. Derived classes supply row lookup, per-row processing and messages through the
 * abstract members. The range, reader and writer fields are valid only between InitProperties and
 * FreeProperties, and Run always calls FreeProperties.
 */
using System;
using System.Collections.Generic;
using System.Text;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.cache;
using oracle.adf.client.windows.excel.runtime.res;

namespace oracle.adf.client.windows.excel.runtime.uicomponent.table
{
    internal abstract class TableOperationHelper
    {
        /// <summary>
        /// Once the running count of multi-sync requests in a batch goes above this value, the
        /// queued requests are sent and read before more rows are processed. A count of 101
        /// triggers this and a count of 100 does not.
        /// </summary>
        private const int MultiSyncUploadRequestLimit = 100;
        private RTDataEntryGrid.Operation m_operation;
        private bool m_useMultiSync;
        /// <summary>
        /// Sum of m_batchRowsSucceeded over the batches whose commit succeeded; InitProperties and
        /// FreeProperties both reset it to zero.
        /// </summary>
        private int m_totalRowsSucceeded;
        /// <summary>
        /// Holds the errors collected across all failed commits of one Run and is handed to
        /// ReportError. It stays null until a failed commit adds to it, and Run clears it at both
        /// its start and its end.
        /// </summary>
        private List<SyncErrorMessage> m_syncErrorMessageList;
    
        private RTComponentAction m_rtAction;
        protected RTDataEntryGrid m_deg;
        protected DIWorksheet m_diSheet;
        protected ExcelWorksheet m_sheet;
        protected int m_sheetRowStart;
        protected RTColumn m_rtColFlaggedOrChanged;
        protected int m_sheetColFlaggedOrChanged;
        protected ExcelRange m_rangeFlaggedOrChanged;
        /// <summary>
        /// Number of rows the run must visit. LookupBatchRows moves m_cRowsFlaggedOrChangedFound
        /// toward this value, and the batch loop ends when the two are equal.
        /// </summary>
        protected int m_cRowsFlaggedOrChanged;
        protected int m_cRowsFlaggedOrChangedFound;
        protected ExcelRange m_rangeRowCache;
        protected ExcelRangeReader m_rowCacheReader;
        protected ExcelRangeWriter m_statusWriter;
        protected ExcelRangeWriter m_rowCacheWriter;
        protected TableRowErrorsCacheWriter m_rowErrorsCacheWriter;
        /// <summary>
        /// LookupBatchRows sets this for each batch. While it is false, BeginBatch and EndBatch
        /// skip the grid's start and commit actions.
        /// </summary>
        protected bool m_fireBatchActions;
        /// <summary>
        /// Number used in commit failure messages. It starts at 1, and EndBatch raises it after
        /// each failed commit that produced error messages.
        /// </summary>
        protected int m_commitFailure = 1;
        /// <summary>
        /// Counts the rows of the current batch that succeeded. ProcessRows does the counting for
        /// direct processing and ReadMultiSyncRows does it for multi-sync.
        /// </summary>
        protected int m_batchRowsSucceeded;

        /// <summary>
        /// List of errors that are encountered while committing the rows in the batch
        /// </summary>
        private List<SyncErrorMessage> m_batchErrorMessageList;

        /// <summary>
        /// Derived classes perform the row operation here and set the row's Status and Message.
        /// Returning false marks the run as failed and, under abortOnFail, stops it.
        /// </summary>
        protected abstract bool ProcessRow(RowStatus rowStatus);
        /// <summary>
        /// ReadMultiSyncRows calls this once a row's responses have been read; it sets the row's
        /// status from them and returns whether the row succeeded.
        /// </summary>
        protected abstract bool SetMultiSyncRowStatus(RowStatus rowStatus);
        /// <summary>
        /// The batch loop only ends if this method advances m_cRowsFlaggedOrChangedFound. It must
        /// add entries in sheet order, and it may set m_fireBatchActions for the batch.
        /// </summary>
        protected abstract void LookupBatchRows(int batchSize, List<RowStatus> batchRows);
        protected abstract string GetDefaultRowFailureMessage(RowStatus rowStatus);
        protected abstract string DefaultRecordNotFoundMessage { get; }

        #region Constructors
        private TableOperationHelper()
        {
        }

        protected TableOperationHelper(RTDataEntryGrid deg,
                                                RTComponentAction rtAction,
                                                RTDataEntryGrid.Operation operation,
                                                bool useMultiSync)
        {
            m_deg = deg;
            Action = rtAction;
            m_operation = operation;
            m_diSheet = m_deg.m_diSheet;
            m_sheet = m_diSheet.Worksheet;
            m_useMultiSync = useMultiSync;
        }
        #endregion

        #region Overrides
/// <summary>
/// Processes cRowsFlaggedOrChanged rows of the given column and, on failure, runs the grid's
/// failure action and reports the collected commit errors. FreeProperties runs in a finally block,
/// so writers are flushed and state is reset even when ProcessRows throws. An exception from
/// BeginBatch therefore leaves Run without reaching the failure action or the report. With zero
/// rows nothing is initialised and Succeeded is returned.
/// </summary>
protected RTAction.ActionResult Run(RTColumn rtColumnFlaggedOrChanged, int cRowsFlaggedOrChanged, bool abortOnFail)
{
    // Cleared first so that errors from an earlier run never reach this run's report.
    m_syncErrorMessageList = null;

    try
    {
        RTAction.ActionResult retVal = RTAction.ActionResult.Succeeded;
        m_cRowsFlaggedOrChanged = cRowsFlaggedOrChanged;

        if (m_cRowsFlaggedOrChanged == 0)
            return retVal;

        m_rtColFlaggedOrChanged = rtColumnFlaggedOrChanged;
        try
        {
            retVal = this.ProcessRows(abortOnFail);
        }
        finally
        {
            FreeProperties();
        }

        // Only commit failures from EndBatch fill this list, so it can be null here when row
        // failures alone caused the failure; per-row details go to the row errors cache instead.
        if (retVal == RTAction.ActionResult.Failed)
        {
            // Call tableFailureActionBinding
            if (m_deg.FailureAction != null)
                m_deg.FailureAction.Invoke();

            m_deg.ReportError(m_syncErrorMessageList, m_operation);
        }

        return retVal;
    }
    finally
    {
        m_syncErrorMessageList = null;
    }
}

        /// <summary>
        /// Runs the grid's start batch action, but only for batches that LookupBatchRows marked. On
        /// failure it builds a message from the binding container's packed sync errors, or uses a
        /// generic message if there are none. It clears the container's exceptions and then throws,
        /// which stops the whole run.
        /// </summary>
        protected virtual void BeginBatch()
        {
            if (m_deg.StartBatchAction == null || !m_fireBatchActions)
                return;

            if (m_deg.StartBatchAction.Invoke() != RTAction.ActionResult.Succeeded)
            {
                // take the error from the binding container's sync error processor if available,
                // if not we generate one
                string errorMessage;
                if (m_diSheet.BindingContainer.HasExceptions)
                {
                    errorMessage = SyncErrorMessage.PackMessageList(m_diSheet.BindingContainer.GetSyncErrorMessages());
                }
                else
                {
                    errorMessage = RTResources.TableActionFailed;
                }

                m_diSheet.BindingContainer.ClearExceptions();
                throw new Exception(errorMessage);
            }
        }

        /// <summary>
        /// Commits the batch when its actions are enabled and collects any commit errors into
        /// m_batchErrorMessageList, then writes the statuses and caches for every processed row.
        /// Without a commit action, or with actions disabled, the batch counts as committed. On
        /// success the batch's succeeded rows are added to the total. On failure the batch errors
        /// are labelled with the failure number and moved into the run's error list.
        /// </summary>
        protected virtual bool EndBatch(List<RowStatus> batchRows)
        {
            bool endBatchSucceeded = true;

            if (m_deg.CommitBatchAction != null && m_fireBatchActions)
            {
                endBatchSucceeded = (m_deg.CommitBatchAction.Invoke() == RTAction.ActionResult.Succeeded);

                if (!endBatchSucceeded)
                {
                    if (m_diSheet.BindingContainer.HasExceptions)
                    {
                        AppendBatchMessages(m_diSheet.BindingContainer.GetSyncErrorMessages());
                    }
                    else
                    {
                        AppendBatchMessage(RTResources.TableActionFailed);
                    }

                    m_diSheet.BindingContainer.ClearExceptions();
                }
            }

            // This runs before the failure number is raised, so the row messages and the summaries
            // below use the same number.
            WriteBatchSheetChanges(batchRows, endBatchSucceeded);

            // When exactly one row of the batch had succeeded, WriteBatchSheetChanges has already
            // moved the error list onto that row and nulled the field. In that case the else
            // branch adds nothing to the run's list.
            if (endBatchSucceeded)
            {
                m_totalRowsSucceeded += m_batchRowsSucceeded;
            }
            else if (m_batchErrorMessageList != null && m_batchErrorMessageList.Count > 0)
            {
                // The current number is captured before the field is incremented. For example,
                // with m_commitFailure at 1 the summaries are built with 1 and the field becomes 2
                // for the next failed commit.
                int commitFailure;
                m_commitFailure = (commitFailure = m_commitFailure) + 1;

                // Add overall summary message to cache.
                foreach (SyncErrorMessage err in m_batchErrorMessageList)
                {
                    // ErrorDetail is overridable as it is user-provided.                    
                    err.Summary =
                        RTWorkbookContext.OverrideResources.GetString("TABLE_COMMIT_FAILURE_DETAILS_2",
                                                                      new object[] { commitFailure, err.Summary });
                }

                if (m_syncErrorMessageList == null)
                {
                    m_syncErrorMessageList = new List<SyncErrorMessage>();
                }

                m_syncErrorMessageList.AddRange(m_batchErrorMessageList);
            }

            return endBatchSucceeded;
        }

        /// <summary>
        /// Creates the batch list lazily; a null or empty input leaves it untouched.
        /// </summary>
        private void AppendBatchMessages(List<SyncErrorMessage> list)
        {
            if (list == null || list.Count == 0)
                return;

            if (m_batchErrorMessageList == null)
            {
                m_batchErrorMessageList = new List<SyncErrorMessage>(list.Count);
            }

            m_batchErrorMessageList.AddRange(list);
        }

        /// <summary>
        /// Wraps a single non-empty message as a SyncErrorMessage and adds it to the batch list.
        /// </summary>
        private void AppendBatchMessage(String message)
        {
            if (String.IsNullOrEmpty(message))
                return;

            if (m_batchErrorMessageList == null)
            {
                m_batchErrorMessageList = new List<SyncErrorMessage>(1);
            }

            SyncErrorMessage error = new SyncErrorMessage(message);
            m_batchErrorMessageList.Add(error);
        }

        /// <summary>
        /// Must run after Run has set m_rtColFlaggedOrChanged and m_cRowsFlaggedOrChanged, because
        /// it reads that column's origin and sizes the row error cache writer from the count.
        /// </summary>
        protected virtual void InitProperties()
        {
            m_totalRowsSucceeded = 0;
            m_sheetRowStart = m_deg.TableStartRow;
            // Set before InitRangeIterators, which uses it to compute the column offsets of the
            // row cache and status ranges.
            m_sheetColFlaggedOrChanged = m_rtColFlaggedOrChanged.SheetOriginColumn;
            InitRangeIterators();

            // The row cache writers exist only when the grid has a row cache column, and
            // PostProcessRow writes through them.
            if (m_rangeRowCache != null)
            {
                m_rowCacheWriter = new ExcelRangeWriter(m_rangeRowCache);
                m_rowErrorsCacheWriter = m_deg.RowErrorsCache.CreateNewWriter(m_cRowsFlaggedOrChanged);
            }
        }

        /// <summary>
        /// Flushes pending sheet writes, ends any open multi-sync and resets every per-run field so
        /// the helper can run again. The finally block resets state even if a flush throws. A
        /// failed status flush is only logged, but a failure while flushing the cache writers
        /// propagates to the caller.
        /// </summary>
        protected virtual void FreeProperties()
        {
            try
            {
                try
                {
                    if (m_statusWriter != null)
                    {
                        m_statusWriter.Flush();
                    }
                }
                catch (Exception ex)
                {
                    Logger.CommonLogger.LogVerbose(ex, "FreeProperties");
                }

                if (m_rowErrorsCacheWriter != null)
                {
                    m_rowErrorsCacheWriter.Flush();
                    m_rowErrorsCacheWriter = null;
                }

                if (m_rowCacheWriter != null)
                {
                    m_rowCacheWriter.Flush();
                    m_rowCacheWriter = null;
                }

                // it registers action when bulk upload transaction is running. Needs to dispose of them at the appropriate time.
                if (m_useMultiSync)
                {
                    // Ends a multi-sync that may still be open, for example when processing
                    // stopped partway through a batch; a failure here is only logged.
                    try
                    {
                        m_diSheet.BindingContainer.EndMultiSync();
                    }
                    catch (Exception ex)
                    {
                        Logger.CommonLogger.LogVerbose(ex, "FreeProperties -> BindingContainer.EndMultiSync");
                    }
                }
            }
            finally
            {
                m_rowCacheReader = null;
                m_rangeRowCache = null;
                m_statusWriter = null;
                m_sheetRowStart = 0;
                m_rtColFlaggedOrChanged = null;
                m_rangeFlaggedOrChanged = null;
                m_sheetColFlaggedOrChanged = 0;
                m_cRowsFlaggedOrChanged = 0;
                m_cRowsFlaggedOrChangedFound = 0;
                // Restarts commit failure numbering at 1 for the next run.
                m_commitFailure = 1;
                m_totalRowsSucceeded = 0;
            }
        }

        /// <summary>
        /// Hook called before each batch opens its multi-sync; it does nothing here.
        /// </summary>
        protected virtual void PreMultiSync()
        {
        }

        /// <summary>
        /// Updates the row cache of a row that did not succeed. New error details go to the row
        /// errors cache; if there are none, an error reference left from an earlier operation is
        /// cleared. The row's cache cell is rewritten only when one of these changed it. Succeeded
        /// rows and rows with an invalid cache string are left as they are.
        /// </summary>
        protected virtual void PostProcessRow(RowStatus rowStatus)
        {
            if (rowStatus.Status == RowStatus.OperationStatus.Succeeded)
                return;

            if (rowStatus.RowCache.IsInvalidCacheString)
                return;

            bool dirty = false;

            // put any error details into the row error details cache
            if (rowStatus.HasErrorDetails)
            {
                m_rowErrorsCacheWriter.CacheRowSyncErrors(rowStatus);
                dirty = true;
            }
            // if no error details, but there are errors (from a previous operation), clear the row error ref.
            else if (!String.IsNullOrEmpty(rowStatus.RowCache.ErrorRowRef))
            {
                rowStatus.RowCache.ErrorRowRef = null;
                dirty = true;
            }

            if (dirty)
            {
                // The writer is addressed by sheet row, so failed rows can be written anywhere
                // within the range.
                m_rowCacheWriter.CurrentSheetRowIndex = rowStatus.SheetRow;
                m_rowCacheWriter.SetColumnValue(0, rowStatus.RowCache.GetCacheString());
            }
        }

        /// <summary>
        /// Rows whose mode could not be determined get the invalid key message instead of the
        /// derived class's not-found text.
        /// </summary>
        protected string GetRecordNotFoundMessage(RowStatus rowStatus)
        {
            if (rowStatus.RowMode == RTTableComponent.RowMode.Unknown)
                return RowModeUnknownMessage;

            return DefaultRecordNotFoundMessage;
        }
        #endregion

        #region Properties
        protected RTComponentAction Action
        {
            get { return m_rtAction; }
            private set
            {
                m_rtAction = value;
            }
        }

        protected string RowModeUnknownMessage
        {
            get
            {
                return RTWorkbookContext.OverrideResources.GetString("TABLE_ROW_KEY_VALUE_INVALID");
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Splits the rows into batches of the grid's BatchSize and processes each batch. User
        /// change tracking and sheet calculation are switched off for the duration and are turned
        /// back on afterward only if they were on before. The result is Failed if any row,
        /// multi-sync read or commit failed. With abortOnFail the loop stops after the first
        /// failure; without it every row is still visited.
        /// </summary>
        private RTAction.ActionResult ProcessRows(bool abortOnFail)
        {
            bool returnValue = true;

            // set the sheet origin cell and column width cache properties (which we need to reset after business method is complete)
            m_deg.ColumnCollection.CacheSheetOriginCells = true;

            // Disable global upload if necessary
            bool trackingUserChanges = false;
            bool calculationEnabled = false;
            try
            {
                // The assignment records the previous setting, so the finally block restores only
                // what this method turned off.
                if (trackingUserChanges = m_diSheet.TrackUserChanges)
                {
                    m_diSheet.TrackUserChanges = false;
                }

                if (calculationEnabled = m_sheet.EnableCalculation)
                {
                    m_sheet.EnableCalculation = false;
                }

                m_deg.ClearErrors(true);
                InitProperties();

                bool iterateBatches = true;

                // A BatchSize of -1 puts all rows in one batch, and 0 is treated as 1. For
                // example, 250 rows with a size of 100 are processed as batches of 100, 100 and
                // 50.
                int batchSize = m_deg.BatchSize;

                // Counts rows across all batches; it drives the progress display and the memory
                // compaction every 1000 rows.
                int cRowsProcessed = 0;

                // allow the component to determine the batch size
                if (batchSize == -1)
                    batchSize = m_cRowsFlaggedOrChanged;
                else if (batchSize == 0)
                    batchSize = 1;

                // Each pass relies on LookupBatchRows advancing m_cRowsFlaggedOrChangedFound by
                // cRows.
                while (iterateBatches && m_cRowsFlaggedOrChangedFound < m_cRowsFlaggedOrChanged)
                {
                    // Execute a batch of rows
                    int cRows = Math.Min((m_cRowsFlaggedOrChanged - m_cRowsFlaggedOrChangedFound), batchSize);
                    // Reset before the lookup, which may turn the batch actions on for this batch.
                    m_fireBatchActions = false;
                    m_batchRowsSucceeded = 0;

                    // Lookup batches of rows in the sheet cache
                    List<RowStatus> batchRows = new List<RowStatus>();
                    LookupBatchRows(cRows, batchRows);

                    // Must follow the lookup, because LookupBatchRows decides whether the start
                    // action fires.
                    BeginBatch();

                    // use multi sync upload, which does not record any data action but commits all operations on the
                    // back-end in bulk, instead of doing individual operations and committing for each row
                    List<RowStatus> multiSyncRows = null;
                    if (m_useMultiSync)
                    {
                        PreMultiSync();
                        multiSyncRows = new List<RowStatus>();
                        // Requests made by ProcessRow are queued from here until ReadMultiSyncRows
                        // ends the multi-sync and reads the responses.
                        m_diSheet.BindingContainer.BeginMultiSync(abortOnFail);
                    }
                    // countMultiSyncRequests is the queued request count just before a row is
                    // processed, so the difference afterward gives that row's own requests.
                    // syncRequests sums those since the last flush.
                    int countMultiSyncRequests = 0;
                    int syncRequests = 0;

                    foreach (RowStatus rowStatus in batchRows)
                    {
                        // Release resources as appropriate
                        if (++cRowsProcessed % 1000 == 0)
                            ExcelApplication.Instance.CompactMemory(false);

                        if (m_useMultiSync)
                        {
                            multiSyncRows.Add(rowStatus);
                            countMultiSyncRequests = m_diSheet.BindingContainer.CountMultiSyncRequests;
                        }

                        m_deg.SetDetailProgressValue(cRowsProcessed, m_cRowsFlaggedOrChanged);
                        // A failing row stops the loop only when abortOnFail is set; otherwise
                        // processing continues and the run ends Failed.
                        if (!ProcessRow(rowStatus))
                        {
                            iterateBatches = !abortOnFail;
                            returnValue = false;
                        }
                        else if (m_useMultiSync)
                        {
                            rowStatus.SyncRequests = m_diSheet.BindingContainer.CountMultiSyncRequests - countMultiSyncRequests;
                            syncRequests += rowStatus.SyncRequests;

                            // For example, rows that produce 40, 40 and 30 requests reach 110
                            // after the third row. Those three rows are then read, a new
                            // multi-sync is opened and the count is reset.
                            if (syncRequests > MultiSyncUploadRequestLimit)
                            {
                                // Flush current set of multi sync requests
                                if (ReadMultiSyncRows(multiSyncRows, abortOnFail))
                                {
                                    // After a successful flush, the rows already read are dropped
                                    // so the next flush reads only new responses.
                                    m_diSheet.BindingContainer.BeginMultiSync(abortOnFail);
                                    multiSyncRows.Clear();
                                    syncRequests = 0;
                                }
                                else
                                {
                                    iterateBatches = !abortOnFail;
                                    returnValue = false;
                                }
                            }
                        }
                        else if (rowStatus.Status == RowStatus.OperationStatus.Succeeded)
                        {
                            // Without multi-sync a row's success is known immediately. With
                            // multi-sync it is counted in ReadMultiSyncRows once its responses are
                            // read.
                            m_batchRowsSucceeded++;
                        }

                        if (!iterateBatches)
                            break;
                    }

                    if (m_useMultiSync)
                    {
                        // Flush the remaining multi sync requests
                        if (m_diSheet.BindingContainer.CountMultiSyncRequests > 0)
                        {
                            // Reads the responses of the rows processed since the last flush.
                            if (!ReadMultiSyncRows(multiSyncRows, abortOnFail))
                            {
                                iterateBatches = !abortOnFail;
                                returnValue = false;
                            }
                        }
                    }

                    try
                    {
                        // EndBatch starts with an empty batch error list, and the list is cleared
                        // again afterward, so errors never carry over to the next batch.
                        m_batchErrorMessageList = null;
                        returnValue &= EndBatch(batchRows);
                    }
                    finally
                    {
                        m_batchErrorMessageList = null;
                    }

                    // Under abortOnFail, no further batch starts once anything has failed,
                    // including a failed commit.
                    iterateBatches &= (returnValue || !abortOnFail);
                }

                return returnValue ? RTAction.ActionResult.Succeeded : RTAction.ActionResult.Failed;
            }
            finally
            {
                // free the sheet origin cell and column width cache properties
                m_deg.ColumnCollection.CacheSheetOriginCells = false;

                if (trackingUserChanges)
                {
                    m_diSheet.TrackUserChanges = true;
                }

                if (calculationEnabled)
                {
                    m_sheet.EnableCalculation = true;
                }
            }
        }

        /// <summary>
        /// Writes (to the worksheet) the operation status and the user errors encountered while writing a batch of rows to the 
        /// server. All users errors are cached locally and written to the worksheet cache when the batch of rows have been written
        /// to the server.
        /// </summary>
        /// <param name="batchRows">The batch of rows written to the server.</param>
        /// <param name="commitSucceeded">Whether the transaction to write the batch of rows to the server succeeded</param>
        # region WriteBatchSheetChanges

        private void WriteBatchSheetChanges(List<RowStatus> batchRows, bool commitSucceeded)
        {

            // Rows left Pending were not reached because processing broke off early, so the loop
            // stops at the first one.
            foreach (RowStatus rowStatus in batchRows)
            {
                // don't write statuses for un-processed rows
                if (rowStatus.Status == RowStatus.OperationStatus.Pending)
                    break;

                // if commit failed, but the row processed successfully, need to mark it as failed. 
                if (!commitSucceeded && rowStatus.Status == RowStatus.OperationStatus.Succeeded)
                {
                    // A failed commit turns rows that succeeded individually into failures.
                    rowStatus.Status = RowStatus.OperationStatus.Failed;

                    // set the single message and detail messages for the batch
                    // In case of 1 row in a batch, we publish the single error on that 1 row.
                    if (m_batchRowsSucceeded == 1)
                    {
                        rowStatus.Message = GetDefaultRowFailureMessage(rowStatus);
                        rowStatus.Details = m_batchErrorMessageList;
                        m_batchErrorMessageList = null;
                    }
                    else
                    {
                        rowStatus.Message = GetDefaultRowFailureMessage(rowStatus);
                        String commitFailureMessage = RTWorkbookContext.OverrideResources.GetString("TABLE_COMMIT_FAILED_1", new object[] { m_commitFailure });
                        rowStatus.Details = new List<SyncErrorMessage>() { new SyncErrorMessage(commitFailureMessage) };
                    }
                }

                // update row caches
                PostProcessRow(rowStatus);

                // write changes to sheet
                int sheetRow = rowStatus.SheetRow;

                // status message
                if (m_statusWriter != null && !String.IsNullOrEmpty(rowStatus.Message))
                {
                    // Status text is written only when a status column exists and the row has a
                    // message.
                    m_statusWriter.CurrentSheetRowIndex = sheetRow;
                    m_statusWriter.SetColumnValue(0, rowStatus.Message);
                }
            }
        }
        #endregion

        /// <summary>
        /// Closes the current multi-sync and reads its responses in order, taking each row's
        /// SyncRequests responses before the derived class sets that row's status. Rows that issued
        /// no requests are skipped. A failed read returns false at once and logs a warning only
        /// when the run continues past failures. A failed row returns false only under abortOnFail;
        /// otherwise reading continues.
        /// </summary>
        private bool ReadMultiSyncRows(List<RowStatus> batchRows, bool abortOnFail)
        {
            // Bug 15826123
            // TableSyncErrorObserver should get clear any error messages after end of multi sync
            m_diSheet.BindingContainer.ClearExceptions();

            // post the synchronize functions
            // Bug 15856298
            // Clear sync error observer before read multisync request
            // It's an architecture issue, we should use separate observer for multisync
            m_diSheet.BindingContainer.EndMultiSync();

            foreach (RowStatus rowStatus in batchRows)
            {
                if (rowStatus.SyncRequests != 0)
                {
                    // Responses follow the order in which rows issued their requests, so each row
                    // must consume exactly its own count for the next row's responses to line up.
                    for (int syncRequestCount = 0; syncRequestCount < rowStatus.SyncRequests; syncRequestCount++)
                    {
                        if (!m_diSheet.BindingContainer.ReadNextMultiSyncResponse())
                        {
                            if (!abortOnFail)
                            {
                                Logger.CommonLogger.LogWarning(RTErrors.WarningReadMultisyncResponseFailed.Message);
                            }

                            return false;
                        }
                    }

                    // Bug 15826123
                    // TableSyncErrorObserver should get clear any error messages after end of multi sync
                    // Bug 15856298
                    // Parse the error response is the duty of SetMultiSyncRowStatus.
                    // In delete and insert-only rows, these are 2 different actions, so
                    // process error response after delete/insert action.
                    // In update rows, where we have update and v.o. sync, process error
                    // response after these 2 actions.

                    bool success = SetMultiSyncRowStatus(rowStatus);

                    if (success)
                    {
                        m_batchRowsSucceeded++;
                    }
                    else if (abortOnFail)
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        #endregion

        /// <summary>
        /// Builds the ranges the run walks. The flagged column's data cells with constant values
        /// define the rows, and the row cache and status ranges are those same rows shifted
        /// sideways. For example, flagged column 3 and row cache column 10 give an offset of 7
        /// columns.
        /// </summary>
        private void InitRangeIterators()
        {
            m_rangeFlaggedOrChanged = m_rtColFlaggedOrChanged.GetDataCellsWithConstantValues();

            int nRowCacheSheetColumn = m_deg.RowCacheSheetColumn;
            if (nRowCacheSheetColumn > 0)
            {
                m_rangeRowCache = m_rangeFlaggedOrChanged.GetOffset(0, nRowCacheSheetColumn - m_sheetColFlaggedOrChanged);
                m_rowCacheReader = new ExcelRangeReader(m_rangeRowCache);
            }
            else
            {
                // Without a row cache column the reader walks the flagged cells themselves, which
                // still supplies each row's sheet index.
                m_rowCacheReader = new ExcelRangeReader(m_rangeFlaggedOrChanged);
            }

            int nStatusColumnSheetIndex = m_deg.StatusColumnSheetIndex;
            // A status column index of 0 means there is no status column, and no status writer is
            // created.
            if (nStatusColumnSheetIndex != 0)
            {
                ExcelRange rangeStatus = m_rangeFlaggedOrChanged.GetOffset(0, nStatusColumnSheetIndex - m_sheetColFlaggedOrChanged);
                // Clears the old status text of the rows about to be processed before new statuses
                // are written.
                rangeStatus.Value2 = null;
                m_statusWriter = new ExcelRangeWriter(rangeStatus);
            }
        }
    }
}
