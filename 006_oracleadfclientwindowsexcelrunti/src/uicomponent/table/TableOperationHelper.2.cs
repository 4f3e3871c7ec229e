/*
 * Runs a table upload or flagged-row delete over the rows counted in a flagged-or-changed column,
 * splitting them into batches and sending row requests and start and commit actions through the
 * binding container. Run sets up state, and ProcessRows calls ProcessBatchRows until the found-row
 * count reaches the flagged count or a failed batch under AbortOnFail stops it. Each batch ends in
 * BatchCompleted, which either reads responses and commits at once or, in multi-sync mode, queues
 * the batch and reads several queued batches together. EndBatch writes row results back to the
 * status, error and row-cache columns and collects commit failures into the table errors set at
 * the end. The time each multi-sync round takes feeds GetMaxRowsPerMultiSyncRequest, which sizes
 * the next round toward a target number of seconds.
 */
using System;
using System.Collections.Generic;

using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.datamanager.res;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.cache;
using oracle.adf.client.windows.excel.runtime.res;
using static oracle.adf.client.windows.common.logging.Logger;

namespace oracle.adf.client.windows.excel.runtime.uicomponent.table
{
	/// <summary>
	/// Subclasses supply per-row processing, batch creation, row messages and the payload row
	/// limit; this class owns batching, response reading, commits and writing results to the sheet.
	/// </summary>
	internal abstract class TableOperationHelper : TableHelper
	{
		protected enum Operation
		{
			DeleteFlaggedRows,
			Upload
		}

		#region Data members

		protected const int MaxDataCellsDefault = 40000;

		/// <summary>
		/// Upper bound on the adaptive rows-per-round estimate in
		/// GetMaxRowsForNextMultiSyncRequest; a configured batch size larger than it still wins.
		/// </summary>
		private const int MaxRowsPerMultiSyncCap = 2000;
		/// <summary>
		/// Rows in the first multi-sync round when no batch size is configured and more than this
		/// many rows remain.
		/// </summary>
		private const int DefaultRowsPerMultiSync = 100;
		/// <summary>
		/// Throughput below which LogTotalServerProcessingTime adds a slow-processing warning.
		/// </summary>
		private const int MinRowsPerSecond = 10;
		/// <summary>
		/// Minimum number of minutes between two in-progress throughput log lines.
		/// </summary>
		private const int LogServerProcessingMinutes = 2;

		// common attributes
		private readonly TableOperationHelper.Operation m_operation;

		private int m_totalRowsSucceeded;
		private List<SyncErrorMessage> m_syncErrorMessageList;
		private RTColumn m_rtColFlaggedOrChanged;
		private ExcelRangeWriter m_statusWriter;
		private ExcelRangeWriter m_errorWriter;
		private TableRowErrorsCacheWriter m_rowErrorsCacheWriter;

		/// <summary>
		/// Seconds that one multi-sync round should take; the constructor replaces the 10 with a
		/// positive upload setting.
		/// </summary>
		private readonly double MultiSyncRequestTargetTime = 10;
		/// <summary>
		/// Keeps BeginMultiSync and EndMultiSync paired, so either can be requested more than once
		/// without double calls.
		/// </summary>
		private bool IsInMultiSync;
		/// <summary>
		/// Ticks spent in the last EndMultiSync; zero means no round has been measured, which
		/// selects the first-round sizing.
		/// </summary>
		private long MultiSyncElapsedTime;
		/// <summary>
		/// Rows that sent at least one sync request since the last rate calculation; moved into
		/// TotalMultiSyncRows when the rate is computed.
		/// </summary>
		private int CountMultiSyncRows;
		private int MaxRowsPerMultiSync;
		private int MaxRowsPayloadSizeLimit;
		private long MultiSyncTotalTime;
		private int TotalMultiSyncRows;
		private DateTime LastLogServerProcessingTime;
		/// <summary>
		/// 1-based number of the next failing commit. WriteBatchSheetChanges reads it before
		/// EndBatch post-increments it, so per-row and table messages for one failed batch share
		/// the same number.
		/// </summary>
		private int m_commitFailure = 1;
		/// <summary>
		/// Batches whose commit has been queued but whose responses have not been read yet; emptied
		/// by ReadMultiSyncBatches.
		/// </summary>
		private List<BatchRowsHelper> MultiSyncBatches = new List<BatchRowsHelper>();

		// range-level attributes
		protected int m_sheetRowStart;
		protected int m_sheetColFlaggedOrChanged;
		protected ExcelRange m_rangeFlaggedOrChanged;
		protected int m_cRowsFlaggedOrChanged;
		protected int m_cRowsFlaggedOrChangedFound;
		protected ExcelRange m_rangeRowCache;
		protected ExcelRangeReader m_statusReader;
		protected ExcelRangeReader m_rowCacheReader;
		protected ExcelRangeWriter m_rowCacheWriter;
		#endregion

		#region Constructor
		protected TableOperationHelper( RTTable rtTable, RTComponentAction rtAction, TableOperationHelper.Operation operation, bool appendErrors, bool allOrNothingCommit = false )
			: base( rtTable )
		{
			Action = rtAction;
			m_operation = operation;
			AllOrNothingCommit = allOrNothingCommit;
			// Start and commit actions join the multi-sync queue only outside all-or-nothing mode
			// and only when the server supports the high-latency upload feature.
			UseMultiSyncOperations = !AllOrNothingCommit && IsHighLatencyUploadSupported;
			AppendErrors = appendErrors;

			if ( operation == TableOperationHelper.Operation.Upload )
			{
				// Only uploads read the target request time; zero or negative keeps the default of
				// 10 seconds.
				int targetRequestTime = RuntimeUserSettings.Instance.UploadTargetRequestTime;
				if ( targetRequestTime > 0 )
				{
					MultiSyncRequestTargetTime = targetRequestTime;
				}
			}
		}
		#endregion


		#region Public methods (called directly or indirectly by RTTable - typically within RTTable.ActionSet.Execute)

		// called (indirectly) by RTTable.ActionSet.Execute
		// abortOnFail: stop processing further rows upon row failure (at table level, abortOnFail is set to true).
		protected RTAction.ActionResult Run( RTColumn rtColumnFlaggedOrChanged, int cRowsFlaggedOrChanged, bool abortOnFail )
		{
			AbortOnFail = abortOnFail;
			RTAction.ActionResult result = RTAction.ActionResult.Succeeded;
			m_cRowsFlaggedOrChanged = cRowsFlaggedOrChanged;
			// With nothing to do, the method returns before filters, batches or Cleanup are
			// touched; this also keeps InitBatchProperties from dividing by a zero batch size in
			// all-or-nothing mode.
			if (m_cRowsFlaggedOrChanged == 0)
			{
				CommonLogger.LogVerbose( "no rows changed or flagged, operation: {0} considered successful", m_operation );
				return result;
			}
			CommonLogger.LogVerbose("operation: {0}, # rows: {1}, SmartRowFailureReportingEnabled: {2}", m_operation, cRowsFlaggedOrChanged, IsSmartRowFailureReportingEnabled);
			m_rtColFlaggedOrChanged = rtColumnFlaggedOrChanged;
			try
			{
				RuntimeWorksheet.ClearWorksheetFilters( OperationDescription );
				LastLogServerProcessingTime = DateTime.Now;
				result = ProcessRows();
			}
			catch (DataManagerErrors.TransactionSizeLimitExceededException)
			{
				CommonLogger.LogVerbose( "changed data limit exceeded" );
				InvokeFailureAction();
				throw new RTErrors.UploadChangedDataLimitExceededException();
			}
			finally
			{
				try
				{
					// Errors from Cleanup are only logged, so they never hide the result or the
					// exception of the run.
					Cleanup();
				}
				catch ( Exception ex )
				{
					CommonLogger.LogVerbose(ex, "unexpected exception during operation cleanup" );
				}
			}
			// Only Failed triggers the failure action and table errors; Aborted from a cancel does
			// not.
			if (result == RTAction.ActionResult.Failed)
			{
				InvokeFailureAction();
				SetTableErrors(m_syncErrorMessageList);
			}
			return result;
		}
		#endregion

		#region Protected methods called by/inherited by subclasses
		protected abstract bool ProcessRow(RowStatus rowStatus);
		protected abstract BatchRowsHelper CreateBatchRowsList(int batchSize);

		protected abstract string GetDefaultRowFailureMessage(RowStatus rowStatus);
		protected abstract string GetDefaultRowSuccessMessage(RowStatus rowStatus);
		protected abstract int GetMaxRowsPayloadSizeLimit();
		protected abstract string DefaultRecordNotFoundMessage
		{
			get;
		}

		/// <summary>
		/// A failed commit first calls the NoCommit hook, then rows are written; commit errors get
		/// the failure number prefixed, e.g. the second failing batch produces summaries numbered
		/// 2.
		/// </summary>
		protected virtual void EndBatch()
		{
			if ( !CurrentBatch.CommitSucceeded )
			{
				NoCommit();
			}

			WriteBatchSheetChanges();
			if ( CurrentBatch.CommitSucceeded )
			{
				m_totalRowsSucceeded += CurrentBatch.CountBatchRowsSucceeded;
				CommonLogger.LogVerbose("batch rows treated as successful: {0}, total rows succeeded: {1}", CurrentBatch.CountBatchRowsSucceeded, m_totalRowsSucceeded );
			}
			else if ( CurrentBatch.BatchErrorMessageList != null && CurrentBatch.BatchErrorMessageList.Count > 0 )
			{
				int commitFailure = m_commitFailure++;
				foreach(SyncErrorMessage msg in CurrentBatch.BatchErrorMessageList)
				{
					msg.Summary = ResourceManager.GetOverride("TABLE_COMMIT_FAILURE_DETAILS_2", commitFailure, msg.Summary);
				}
				if ( m_syncErrorMessageList == null )
				{
					m_syncErrorMessageList = new List<SyncErrorMessage>();
				}
				m_syncErrorMessageList.AddRange( CurrentBatch.BatchErrorMessageList );
			}
		}

		/// <summary>
		/// Order matters: batch sizes need m_cRowsFlaggedOrChanged from Run, and the flagged column
		/// index must be set before InitRangeIterators computes column offsets from it.
		/// </summary>
		protected virtual void InitProperties()
		{
			InitBatchProperties();

			// init range attrs
			m_sheetRowStart = Table.TableStartDataRow;

			m_sheetColFlaggedOrChanged = m_rtColFlaggedOrChanged.SheetOriginColumn;

			InitRangeIterators();
			// The row-cache writer and row-errors cache writer exist only when the table has a row
			// cache column; PostProcessRow writes through them.
			if ( m_rangeRowCache != null )
			{
				m_rowCacheWriter = new ExcelRangeWriter( m_rangeRowCache );
				m_rowErrorsCacheWriter = Table.RowErrorsCache.CreateNewWriter( m_cRowsFlaggedOrChanged, AppendErrors );
			}
		}
		/// <summary>
		/// Writers are flushed before the multi-sync round ends, and all-or-nothing mode is ended
		/// with endMultiSync false because EndMultiSyncIfNeeded has already ended it.
		/// </summary>
		protected virtual void Cleanup()
		{
			if ( m_statusWriter != null )
			{
				m_statusWriter.Flush();
			}

			if ( m_errorWriter != null )
			{
				m_errorWriter.Flush();
			}

			if ( m_rowErrorsCacheWriter != null )
			{
				m_rowErrorsCacheWriter.Flush();
			}

			if ( m_rowCacheWriter != null )
			{
				m_rowCacheWriter.Flush();
			}

			EndMultiSyncIfNeeded();
			if ( AllOrNothingCommit )
			{
				BindingContainer.EndAllOrNothingMode( endMultiSync: false );
			}
			LogTotalServerProcessingTime();
		}

		protected virtual void PreMultiSync()
		{
		}


		/// <summary>
		/// Only rows that did not succeed and have a readable cache string are handled. The cache
		/// string is rewritten when new error details were cached or a stale error reference was
		/// removed.
		/// </summary>
		protected virtual void PostProcessRow(RowStatus rowStatus)
		{
			if ( rowStatus.Status == RowStatus.OperationStatus.Succeeded )
			{
				return;
			}
			if ( rowStatus.RowCache.IsInvalidCacheString )
			{
				return;
			}

			bool isDirty = false;
			if (rowStatus.HasErrorDetails)
			{
				m_rowErrorsCacheWriter.CacheRowSyncErrors( rowStatus );
				isDirty = true;
			}
			else if ( ShouldClearPreviousErrorRowRef( rowStatus.RowCache.ErrorRowRef ))
			{
				// error details previously captured for this row, but the details didn't come back this time
				// reset RowRef
				rowStatus.RowCache.ErrorRowRef = null;
				isDirty = true;
			}

			if ( isDirty )
			{
				// populate row error cache
				// this also sets the RowRef in TableRowCache.ErrorRowRef
				m_rowCacheWriter.CurrentSheetRowIndex = rowStatus.SheetRow;
				m_rowCacheWriter.SetColumnValue( 0, rowStatus.RowCache.GetCacheString() );
			}
		}
		/// <summary>
		/// Marks the row as the table's error row; false tells ProcessBatchRows the batch failed.
		/// Subclasses may override the return value.
		/// </summary>
		protected virtual bool ProcessRowFailure( RowStatus batchRow )
		{
			SetRowErrorLocation( batchRow );
			return false;
		}
		/// <summary>
		/// A row whose mode is Unknown gets the invalid-key message instead of the subclass's
		/// record-not-found text.
		/// </summary>
		protected string GetRecordNotFoundMessage(RowStatus rowStatus)
		{
			if ( rowStatus.RowMode == RTBaseTable.RowMode.Unknown )
			{
				return RowModeUnknownMessage;
			}
			return DefaultRecordNotFoundMessage;
		}
		protected virtual void NoCommit()
		{
		}
		/// <summary>
		/// Example: with AppendErrors true and a reference parsed as session 5, a current session
		/// of 6 clears it, while session 6 keeps it because it belongs to this run. An empty
		/// reference is never cleared; an unparsable one always is.
		/// </summary>
		protected bool ShouldClearPreviousErrorRowRef( string errorRowRef )
		{
			if ( string.IsNullOrEmpty( errorRowRef ) ) { return false; }

			// clear errorRowRef only if this operation has AppendErrors = false; or when AppendErrors = true and the session id differs => a new operation is being run.
			if ( !AppendErrors )
			{
				// remove row error for this row
				return true;
			}
			// props cache format: <sessionId><RefSeparator><rowIndex>
			int sessionId;
			int rowIndex;
			if ( !TableErrorDetailsCache.TryParseRowRef(errorRowRef, out sessionId, out rowIndex) )
			{
				// unknown format
				return true;
			}
			return Table.RowErrorsCache.CurrentSessionId != sessionId;
		}
		#endregion

		#region Protected properties
		protected RTComponentAction Action { get; private set; }
		protected string RowModeUnknownMessage
		{
			get
			{
				return ResourceManager.GetOverride( "TABLE_ROW_KEY_VALUE_INVALID" );
			}
		}

		/// <summary>
		/// Example: 50 rows in an all-or-nothing batch with 49 succeeded gives true, which skips
		/// the commit and blanks success statuses.
		/// </summary>
		protected bool HasAllOrNothingRowFailures
		{
			get { return AllOrNothingCommit && CurrentBatch != null && CurrentBatch.CountBatchRows != CurrentBatch.CountBatchRowsSucceeded; }
		}

		protected bool AllOrNothingCommit { get; private set; }
		protected bool IsSmartRowFailureReportingEnabled
		{
			get { return RuntimeWorksheet.Controller.Settings.TableCompatibilityDef.SmartRowFailureReportingEnabled; }
		}
		protected bool AppendErrors { get; private set; }
		protected bool AbortOnFail { get; set; }
		#endregion

		#region Private methods
		/// <summary>
		/// Calculation is switched off while rows are processed and switched back on in finally
		/// only if it was on before.
		/// </summary>
		private RTAction.ActionResult ProcessRows()
		{
			bool succeeded = true;
			ColumnCollection.CacheSheetOriginCells = true;
			bool enableCalculation = false;
			try
			{
				enableCalculation = Worksheet.EnableCalculation;
				if (enableCalculation)
				{
					Worksheet.EnableCalculation = false;
				}
				Table.ActionHelper.ClearTableErrors();				
				InitProperties();
				MaxRowsPayloadSizeLimit = GetMaxRowsPayloadSizeLimit();
				// Must follow InitProperties, because the sizing reads CountRowsPerBatch and the
				// payload limit.
				GetMaxRowsPerMultiSyncRequest(); // initialize MaxRowsPerMultiSync

				bool moreBatches = true;
				while ( moreBatches && m_cRowsFlaggedOrChangedFound < m_cRowsFlaggedOrChanged )
				{
					succeeded &= ProcessBatchRows();
					if ( WasCanceled )
					{
						CleanupInterruptedOperation();
						return RTAction.ActionResult.Aborted;
					}
					// succeeded only goes from true to false, so with AbortOnFail the loop ends
					// after the first failed batch; without it every batch runs and the result is
					// Failed.
					moreBatches &= ( succeeded || !AbortOnFail );
				}
				return ( succeeded ) ? RTAction.ActionResult.Succeeded : RTAction.ActionResult.Failed;
			}
			finally
			{
				ColumnCollection.CacheSheetOriginCells = false;
				if (enableCalculation)
				{
					Worksheet.EnableCalculation = true;
				}
			}
		}
		/// <summary>
		/// Rows are written in batch order until the first Pending row, which marks where an abort
		/// or cancel stopped processing.
		/// </summary>
		private void WriteBatchSheetChanges()
		{
			bool hasAllOrNothingRowFailures = HasAllOrNothingRowFailures;
			// When the commit failed for a reason other than all-or-nothing row failures, rows
			// that were marked succeeded on the client are turned into failures.
			bool setStatusAfterBatchCommitFailure = !CurrentBatch.CommitSucceeded && !hasAllOrNothingRowFailures;

			int i = 0;
			int statusColumnIndex = Table.StatusColumnSheetIndex;
			foreach ( RowStatus rowStatus in CurrentBatch.BatchRows )
			{
				if ( rowStatus.Status == RowStatus.OperationStatus.Pending )
				{
					CommonLogger.LogVerbose("encountered Pending row at index: {0} in batch, done writing.", i );
					return;
				}
				i++;

				// rowStatus.Status: succeeded, failed, or changesNotApplied
				if ( !CurrentBatch.CommitSucceeded )
				{
					// could be a commit failure: status = fail or changesNotApplied
					// revert all changes
					rowStatus.RowCache.RevertChanges();
				}
				if ( setStatusAfterBatchCommitFailure && rowStatus.Status == RowStatus.OperationStatus.Succeeded )
				{									
					// commit failed: initial (client) row status = succeeded: update row status
					SetSuccessRowStatusAfterCommitFailure( rowStatus );
				}

				PostProcessRow( rowStatus );

				if ( m_statusWriter != null )
				{
					string status = rowStatus.Message;
					if ( hasAllOrNothingRowFailures && rowStatus.Status == RowStatus.OperationStatus.Succeeded)
					{
						// (at least one other row failed)
						status = null;
					}
					// Nothing is written when there is no status column or the message is empty,
					// so previous status text cleared in InitRangeIterators stays blank.
					if ( !string.IsNullOrEmpty( status ) && statusColumnIndex != 0 )
					{
						m_statusWriter.CurrentSheetRowIndex = rowStatus.SheetRow;
						m_statusWriter.SetColumnValue( 0, status );
					}
				}

				if ( m_errorWriter != null )
				{
					// A null value is written for rows without details, which clears any old error
					// from the cell.
					string errorMsg = (rowStatus.HasErrorDetails) ? rowStatus.Details[0].Summary : null; // non-null value will write tooltip
					m_errorWriter.CurrentSheetRowIndex = rowStatus.SheetRow;
					m_errorWriter.SetColumnValue( 0, errorMsg );
				}
			}
		}

		/// <summary>
		/// With smart reporting, every row gets the annotated batch errors. Otherwise, if exactly
		/// one row succeeded, it gets the server errors as they are; with more, each gets the
		/// numbered generic commit-failed detail.
		/// </summary>
		private void SetSuccessRowStatusAfterCommitFailure( RowStatus rowStatus )
		{
			rowStatus.Status = RowStatus.OperationStatus.Failed;
			if ( IsSmartRowFailureReportingEnabled )
			{
				// log failed rows in the batch - the Transaction Errors section under the Row Status footnote
				rowStatus.Details = CurrentBatch.GetAnnotatedBatchErrors();
				rowStatus.Message = RTResources.TableBatchFailedStatus;
				return;
			}

			// smart batch error reporting disabled - set the status messages and details
			string defMessage = GetDefaultRowFailureMessage( rowStatus );
			rowStatus.Message = defMessage;
			if ( CurrentBatch.CountBatchRowsSucceeded == 1 )
			{
				// log the actual error(s) returned from the server -- no translation
				rowStatus.Details = CurrentBatch.BatchErrorMessageList;
				CurrentBatch.ReleaseBatchErrorsLists();
				return;
			}

			string messageDetails = ResourceManager.GetOverride( "TABLE_COMMIT_FAILED_1", m_commitFailure );
			rowStatus.Details = new List<SyncErrorMessage>()
			{
				new SyncErrorMessage(messageDetails)
			};
		}

		/// <summary>
		/// Ends the current round, then reads responses in the order they were queued: start
		/// action, each row's SyncRequests responses, then commit. Reading out of that order would
		/// attach responses to the wrong row.
		/// </summary>
		private bool ReadMultiSyncBatch()
		{
			BindingContainer.ClearExceptions();
			EndMultiSyncIfNeeded();

			ReadMultiSyncStartBatchResponse();

			foreach ( RowStatus rowStatus in CurrentBatch.MultiSyncRows )
			{
				if ( rowStatus.SyncRequests == 0 )
				{
					// nothing sent for this row for this batch
					continue;
				}
				ReadMultiSyncRowResponse( rowStatus );
				if ( SetMultiSyncRowStatus( rowStatus ) )
				{
					CurrentBatch.CountBatchRowsSucceeded++;
				}
				else
				{
					ProcessRowFailure( rowStatus );
					// Returning here skips the commit response read; the caller treats the batch
					// as failed.
					if ( AbortOnFail )
					{
						// abortOnFail is true - no further processing
						return false;
					}
				}
			}

			// read the commit response, if any
			ReadMultiSyncCommitBatchResponse();
			return true;
		}
		/// <summary>
		/// The flagged column's constant-value cells define the rows; every other column is reached
		/// by offset, e.g. flagged column 3 and status column 7 give an offset of 4.
		/// </summary>
		private void InitRangeIterators()
		{
			// for iterating over flagged or changed rows
			m_rangeFlaggedOrChanged = m_rtColFlaggedOrChanged.GetDataCellsWithConstantValues();

			// for caching row data
			int cacheColumn = Table.RowCacheSheetColumn;
			if ( cacheColumn > 0 )
			{
				m_rangeRowCache = m_rangeFlaggedOrChanged.GetOffset( 0, cacheColumn - m_sheetColFlaggedOrChanged );
				m_rowCacheReader = new ExcelRangeReader( m_rangeRowCache );
			}
			else
			{
				// Without a cache column the reader walks the flagged range itself, so row
				// iteration still works.
				m_rowCacheReader = new ExcelRangeReader( m_rangeFlaggedOrChanged );
			}

			// for setting the request status
			int statusColumnIndex = Table.StatusColumnSheetIndex;
			if ( statusColumnIndex != 0 )
			{
				ExcelRange rangeStatus = m_rangeFlaggedOrChanged.GetOffset( 0, statusColumnIndex - m_sheetColFlaggedOrChanged );
				Table.ActionHelper.ClearStatusColCells( m_rtColFlaggedOrChanged, statusColumnIndex, rangeStatus );
				m_statusWriter = new ExcelRangeWriter( rangeStatus );
				if ( AppendErrors )
				{
					m_statusReader = new ExcelRangeReader( rangeStatus );
				}
			}
			// for setting the request error
			int errorColumnIndex = Table.ErrorColumnSheetIndex;
			if ( errorColumnIndex != 0 )
			{
				ExcelRange rangeError = m_rangeFlaggedOrChanged.GetOffset( 0, errorColumnIndex - m_sheetColFlaggedOrChanged );
				Table.ActionHelper.ClearErrorColCells( rangeError );
				m_errorWriter = new ExcelRangeWriter( rangeError );
			}
		}
		/// <summary>
		/// Exceptions present after this row's responses were read decide the result; messages and
		/// the changes-not-applied check are taken before ClearExceptions would discard them.
		/// </summary>
		private bool SetMultiSyncRowStatus(RowStatus rowStatus)
		{
			if ( !BindingContainer.HasExceptions )
			{
				rowStatus.Status = RowStatus.OperationStatus.Succeeded;
				rowStatus.Message = GetDefaultRowSuccessMessage( rowStatus );
				return true;
			}

			List<SyncErrorMessage> messageList = BindingContainer.GetSyncErrorMessages();
			bool changesNotApplied = CheckForChangesNotApplied();
			BindingContainer.ClearExceptions();
			if ( changesNotApplied )
			{
				SetRowStatusWhenChangesNotApplied( rowStatus, messageList );
			}
			else
			{
				rowStatus.Status = RowStatus.OperationStatus.Failed;
				rowStatus.Message = GetDefaultRowFailureMessage( rowStatus );
				rowStatus.Details = messageList;
			}
			return false;
		}
		/// <summary>
		/// Only a single exception of that Java class counts; two exceptions, even if one matches,
		/// are an ordinary failure.
		/// </summary>
		private bool CheckForChangesNotApplied()
		{
			List<JavaThrowable> exceptionList = BindingContainer.ExceptionList;
			if (exceptionList.Count != 1)
			{
				return false;
			}
			JavaThrowable javaThrowable = exceptionList[0];
			return "oracle.adf.desktopintegration.exception.ChangesNotAppliedException".Equals(javaThrowable.JavaClassName, StringComparison.Ordinal);
		}
		private void SetRowStatusWhenChangesNotApplied(RowStatus rowStatus, List<SyncErrorMessage> details)
		{
			rowStatus.Status = RowStatus.OperationStatus.ChangesNotApplied;
			if ( IsSmartRowFailureReportingEnabled )
			{
				// Message is displayed in table's changes-not-applied footnote - explains what changes-not-applied means
				rowStatus.Message = null;
			}
			else
			{
				// display changes-not-applied description for the row's status message
				rowStatus.Message = GetDefaultRowFailureMessage( rowStatus );
			}
			rowStatus.Details = details;
		}

		private void InitMultiSyncForBatch()
		{
			PreMultiSync();
			// All-or-nothing mode is begun before multi-sync so the whole batch runs inside it.
			if ( AllOrNothingCommit )
			{
				BindingContainer.BeginAllOrNothingMode();
			}
			// Row requests go through the binding container's multi-sync whether or not
			// UseMultiSyncOperations is set; that flag only decides if start and commit actions
			// are queued too.
			BeginMultiSyncIfNeeded();
		}

		private void SetTableErrors( List<SyncErrorMessage> messageList )
		{
			string tableMessage = string.Empty;
			if ( m_operation == Operation.Upload )
			{
				tableMessage = RTResources.UploadFailed;
			}
			else if ( m_operation == Operation.DeleteFlaggedRows )
			{
				tableMessage = RTResources.DeleteFlaggedRowsFailed;
			}
			else
			{
				// Only Upload and DeleteFlaggedRows have a table message; any other value throws.
				throw new NotSupportedException("unexpected operation: " + m_operation.ToString() );
			}

			Table.SetTableErrors( tableMessage, messageList, AppendErrors );
		}

		private void SetRowErrorLocation( RowStatus rowStatus )
		{
			Action.ActionSet.SetTableRowError( Table, rowStatus.SheetRow );
		}

		private bool ProcessBatchRows()
		{
			// Example: 250 changed rows, 200 already found and a batch size of 100 leave 50, so
			// this is the last batch with 50 rows.
			int batchNum = ++BatchNum;
			// the number of rows in the batch is the max batch size if the number of rows remaining 
			// is greater than the batch size; otherwise it is the number of rows remaining.
			int rowsRemaining = m_cRowsFlaggedOrChanged - m_cRowsFlaggedOrChangedFound;
			bool atLastBatch = rowsRemaining <= CountRowsPerBatch;
			int rowsInBatch = ( atLastBatch ) ? rowsRemaining : CountRowsPerBatch;
			// Create the batch
			CurrentBatch = CreateBatchRowsList( rowsInBatch );
			CommonLogger.LogVerbose("rows in batch: {0}", CurrentBatch.CountBatchRows);

			BeginBatch();

			// iterate over all rows
			int newSyncRequests = 0;
			int incompleteMultiSyncRowCount = 0;
			int rowsProcessed = 0;
			bool rowSucceeded = true;
			bool batchSucceeded = true;
			string multiSyncDescription = StringHelper.SafeFormat( "Batch{0}: process rows", batchNum );
			if ( UseMultiSyncOperations )
			{
				BindingContainer.BeginMultiSyncOperation( multiSyncDescription );
			}

			foreach ( RowStatus rowStatus in CurrentBatch.BatchRows )
			{
				// counts the flagged rows encountered - can be greater than rows in the batch
				int countRowsProcessed = ++CountRowsProcessed;

				// CountRowsProcessed runs across all batches, so memory is compacted every 1000
				// rows of the whole run.
				if (countRowsProcessed % 1000 == 0)
				{
					ExcelApplication.Instance.CompactMemory();
				}

				// counts the rows in the batch
				CurrentBatch.MultiSyncRows.Add( rowStatus );

				// Snapshot before ProcessRow; the difference afterwards is how many responses this
				// row must later read.
				newSyncRequests = BindingContainer.CountMultiSyncRequests;
				Table.ActionHelper.SetDetailProgressValue( countRowsProcessed, m_cRowsFlaggedOrChanged );

				rowsProcessed++;

				if ( !ProcessRow( rowStatus ) )
				{
					// Under AbortOnFail a failed row ends the row loop; otherwise processing
					// continues with the batch marked by ProcessRowFailure's result.
					rowSucceeded = !AbortOnFail;
					batchSucceeded = ProcessRowFailure( rowStatus );
				}
				else
				{
					// Process Row succeeded
					rowStatus.SyncRequests = BindingContainer.CountMultiSyncRequests - newSyncRequests;
					if ( rowStatus.SyncRequests > 0 )
					{
						incompleteMultiSyncRowCount++;
						CountMultiSyncRows++;
					}

					// When MaxRowsPerMultiSync is at least the batch size it is a multiple of it
					// and this never fires, so reading waits for BatchCompleted. When smaller, it
					// was reduced by one, e.g. 99 triggers a read on the 100th pending row.
					if ( incompleteMultiSyncRowCount > MaxRowsPerMultiSync )
					{
						if ( !ReadMultiSyncBatch() )
						{
							rowSucceeded = !AbortOnFail;
							batchSucceeded = false;
						}
						else
						{
							BeginMultiSyncIfNeeded();
							if ( UseMultiSyncOperations )
							{
								BindingContainer.BeginMultiSyncOperation( multiSyncDescription );
							}
							// After an early read only rows sent since then remain to be read at
							// the end of the batch.
							CurrentBatch.MultiSyncRows.Clear();
							incompleteMultiSyncRowCount = 0;
						}
					}
				}

				if ( CheckForCanceledOperation( rowsProcessed, countRowsProcessed ) )
				{
					// stop processing rows.
					break;
				}
				if ( !rowSucceeded )
				{
					// abort operation if processing a row fails and operation has abortOnFail = true
					break;
				}
			} // end rows loop

			try
			{
				batchSucceeded &= BatchCompleted( atLastBatch );
			}
			finally
			{
				// CurrentBatch is reset even if completion throws; in multi-sync mode the batch
				// object lives on in MultiSyncBatches.
				CurrentBatch = null;
			}

			bool runDone = (!rowSucceeded || WasCanceled) || atLastBatch;
			if ( ShouldLogServerProcessingProgress( runDone ) )
			{	
				LogServerProcessingProgress();
			}
			return batchSucceeded;
		}

		/// <summary>
		/// Each queued batch becomes CurrentBatch in turn, so EndBatch and the commit helpers
		/// operate on it.
		/// </summary>
		private bool ReadMultiSyncBatches()
		{
			try
			{
				bool succeeded = true;
				foreach ( BatchRowsHelper batchRowHelper in MultiSyncBatches )
				{
					CurrentBatch = batchRowHelper;
					succeeded &= ReadMultiSyncBatch();
					if ( !succeeded && AbortOnFail )
					{
						// + disable multisync-enabled state (setting UseMultiSyncOperations = false)
						// + invoke the commit action as a "regular" (i.e., non-multisync) operation
						UseMultiSyncOperations = false;
						// After a row failure under AbortOnFail, multi-sync is turned off for the
						// rest of the run and the commit action is invoked directly for this
						// batch.
						InvokeCommitAction();
					}
					EndBatch();

					succeeded &= CurrentBatch.CommitSucceeded;
					if ( !succeeded && AbortOnFail )
					{
						break;
					}
				}
				return succeeded;
			}
			finally
			{
				// The queue is cleared even on an exception, so unread batches are not read again
				// later.
				MultiSyncBatches.Clear();	// reset
			}
		}

		/// <summary>
		/// Example: 250 rows and batch size 100 give 3 batches; all-or-nothing gives one batch of
		/// 250; batch size 0 gives 250 one-row batches.
		/// </summary>
		private void InitBatchProperties()
		{
			// Init batch properties
			BatchNum = 0;
			// worksheet batch size
			CountRowsPerBatch = (AllOrNothingCommit) ? -1 : Table.BatchSize;  // all rows in all-or-nothing mode
			if ( CountRowsPerBatch == -1 )
			{
				// all rows
				CountRowsPerBatch = m_cRowsFlaggedOrChanged;
			}
			else if ( CountRowsPerBatch == 0 )
			{
				// core batch size
				CountRowsPerBatch = 1;
			}
			CountBatches = m_cRowsFlaggedOrChanged / CountRowsPerBatch;
			if ( m_cRowsFlaggedOrChanged % CountRowsPerBatch != 0 )
			{
				CountBatches++;
			}
		}
		/// <summary>
		/// Without multi-sync the start action runs immediately, before the round begins. With
		/// multi-sync it is queued as the round's first operation, which
		/// ReadMultiSyncStartBatchResponse expects to read first.
		/// </summary>
		private void BeginBatch()
		{
			// always begin batch before any multisync is initiated
			if ( !UseMultiSyncOperations )
			{
				InvokeStartAction();
			}
			InitMultiSyncForBatch();
			if ( UseMultiSyncOperations )
			{
				InvokeStartAction();
			}
		}
		/// <summary>
		/// In multi-sync mode the commit is queued and responses are read only on cancel, on the
		/// last batch or once CountBatchesPerMultiSync batches are queued; otherwise responses are
		/// read, the commit runs and results are written now.
		/// </summary>
		private bool BatchCompleted( bool lastBatch )
		{
			bool succeeded = true;
			if ( UseMultiSyncOperations )
			{
				InvokeCommitAction();
				MultiSyncBatches.Add( CurrentBatch );
				if ( WasCanceled || lastBatch || MultiSyncBatches.Count == CountBatchesPerMultiSync )
				{
					succeeded &= ReadMultiSyncBatches();
				}
			}
			else
			{
				succeeded &= ReadMultiSyncBatch();
				InvokeCommitAction();
				EndBatch();
				succeeded &= CurrentBatch.CommitSucceeded;
			}
			return succeeded;
		}

		/// <summary>
		/// Runs once before the first batch and again after each EndMultiSync. Example: 5000 rows
		/// with batch size -1 give a batch of 5000 and a first estimate of 100, reduced to 99, with
		/// one batch per round.
		/// </summary>
		private void GetMaxRowsPerMultiSyncRequest()
		{
			int rowsRemaining = m_cRowsFlaggedOrChanged - m_cRowsFlaggedOrChangedFound;
			bool isBatchSizeConfigured = !AllOrNothingCommit && Table.BatchSize >= 1;
			if ( MultiSyncElapsedTime == 0 )
			{
				MaxRowsPerMultiSync = GetMaxRowsForFirstMultiSyncRequest( isBatchSizeConfigured, rowsRemaining );
			}
			else
			{
				// #rows/second = CountMultiSync / (time to process MultiSyncs)
				TimeSpan timeSpan = new TimeSpan( MultiSyncElapsedTime );
				double seconds = timeSpan.TotalSeconds;
				// Zero rows measured give zero here, which the next step treats as unlimited
				// before the payload limit and cap apply.
				double rowsPerSecond = CountMultiSyncRows / seconds;
				CommonLogger.LogVerbose(
					"Processed {0} rows in {1:0.00} seconds (#rows/second = {2:0.00}, #rows/batch = {3}, #batches/multi-sync = {4})",
					CountMultiSyncRows,
					seconds,
					rowsPerSecond,
					CountRowsPerBatch,
					CountBatchesPerMultiSync
					);
				TotalMultiSyncRows += CountMultiSyncRows;
				CountMultiSyncRows = 0;
				MultiSyncTotalTime += MultiSyncElapsedTime;
				MultiSyncElapsedTime = 0;

				MaxRowsPerMultiSync = GetMaxRowsForNextMultiSyncRequest( isBatchSizeConfigured, rowsPerSecond );
			}
			if ( MaxRowsPerMultiSync < 1 )
			{
				MaxRowsPerMultiSync = 1;
			}

			if ( MaxRowsPerMultiSync < CountRowsPerBatch )
			{
				MaxRowsPerMultiSync--;
				CountBatchesPerMultiSync = 1;
				return;
			}
			if ( MaxRowsPerMultiSync == CountRowsPerBatch )
			{
				CountBatchesPerMultiSync = 1;
				return;
			}
			// Num batches in MaxRowsPerMultiSync to minimize gap; so batch boundary breaks at MaxRowsPerMultiSync
			CountBatchesPerMultiSync = MaxRowsPerMultiSync / CountRowsPerBatch;
			MaxRowsPerMultiSync = CountRowsPerBatch * CountBatchesPerMultiSync;
		}

		/// <summary>
		/// SentStartAction is reset once read, because ReadMultiSyncBatch can run several times per
		/// batch through early reads.
		/// </summary>
		private void ReadMultiSyncStartBatchResponse()
		{
			if ( !UseMultiSyncOperations || !CurrentBatch.SentStartAction )
			{
				// not enabled/not sent
				return;
			}
			ReadNextMultiSyncResponse();
			CurrentBatch.SentStartAction = false;
			if ( BindingContainer.HasExceptions )
			{
				CurrentBatch.ProcessStartActionFailure();
			}
		}

		private void ReadMultiSyncRowResponse( RowStatus rowStatus )
		{
			for ( int ii = 0; ii < rowStatus.SyncRequests; ii++ )
			{
				ReadNextMultiSyncResponse();
			}
		}
		private void ReadMultiSyncCommitBatchResponse()
		{
			if ( !UseMultiSyncOperations || !CurrentBatch.SentCommitAction )
			{
				// not enabled/not sent
				return;
			}

			// Exceptions from earlier responses are cleared so only the commit response decides
			// CommitSucceeded.
			BindingContainer.ClearExceptions();
			ReadNextMultiSyncResponse();
			CurrentBatch.CommitSucceeded = !BindingContainer.HasExceptions;
			if ( !CurrentBatch.CommitSucceeded )
			{
				CurrentBatch.ProcessCommitActionFailure();
			}
		}
		private void ReadNextMultiSyncResponse()
		{
			if (!BindingContainer.ReadNextMultiSyncResponse())
			{
				// if the multi-sync response fails, warn and set flags to fail-over to regular sync batches
				throw new RTErrors.WarningReadMultisyncResponseFailedException();
			}
		}

		/// <summary>
		/// Nothing runs without a start action or when the batch has disabled batch actions.
		/// SentStartAction is set only when no exception appears, so its response is read only
		/// then.
		/// </summary>
		private void InvokeStartAction()
		{
			if ( Table.StartBatchAction == null || !CurrentBatch.FireBatchActions )
			{
				// nothing to do
				return;
			}

			CtrlActionBinding actionBinding = Table.StartBatchAction.ActionBinding;
			string message = StringHelper.SafeFormat( "Batch{0}: invoking start action: {1}", BatchNum, actionBinding.Id );
			if ( UseMultiSyncOperations )
			{
				BindingContainer.BeginMultiSyncOperation( message, isAction: true );
			}
			CommonLogger.LogVerbose(message );

			BindingContainer.ClearExceptions();
			actionBinding.Invoke( autoRefresh: true, forceRefresh: false );
			if ( BindingContainer.HasExceptions )
			{
				CurrentBatch.ProcessStartActionFailure();
				return;
			}

			CurrentBatch.SentStartAction = true;
		}

		private void InvokeCommitAction()
		{
			CommonLogger.LogVerbose("entry");
			// Starts as committed, so a batch without a commit action counts as committed unless
			// all-or-nothing row failures or a cancel set it to false.
			CurrentBatch.CommitSucceeded = true;
			if ( HasAllOrNothingRowFailures )
			{
				CommonLogger.LogVerbose("all-or-nothing: row failures occurred, skipping commit batch action" );
				CurrentBatch.FireBatchActions = false;
				CurrentBatch.CommitSucceeded = false;
			}
			else if ( AllOrNothingCommit && WasCanceled )
			{
				CommonLogger.LogVerbose("all-or-nothing: user canceled, skipping commit batch action" );
				CurrentBatch.FireBatchActions = false;
				CurrentBatch.CommitSucceeded = false;
			}
			if ( Table.CommitBatchAction != null && CurrentBatch.FireBatchActions )
			{
				CtrlActionBinding actionBinding = Table.CommitBatchAction.ActionBinding;
				string message = StringHelper.SafeFormat( "Batch{0}: invoking commit action: {1}", BatchNum, actionBinding.Id );
				if ( UseMultiSyncOperations )
				{
					BindingContainer.BeginMultiSyncOperation( message );
				}
				CommonLogger.LogVerbose(message);

				BindingContainer.ClearExceptions();
				actionBinding.Invoke( autoRefresh: true, forceRefresh: false );
				// In multi-sync mode this checks only the queuing;
				// ReadMultiSyncCommitBatchResponse later sets CommitSucceeded from the server's
				// response.
				CurrentBatch.CommitSucceeded = !BindingContainer.HasExceptions;
				if ( CurrentBatch.CommitSucceeded )
				{
					CurrentBatch.SentCommitAction = true;
					return;
				}
				CurrentBatch.ProcessCommitActionFailure();
			}
		}
		private void InvokeFailureAction()
		{
			if ( Table.FailureAction != null )
			{
				CommonLogger.LogVerbose("invoking table failure action: {0} for operation: {1}", Table.FailureAction, m_operation );
				DateTime elapsed = DateTime.Now;
				RTAction.ActionResult result = Table.FailureAction.Invoke();
				CommonLogger.LogVerbose("failure action result: {0}", result );
				CommonLogger.LogInfo( "Action: {0} complete; result: {1}; elapsed: {2}", Table.FailureAction, result, DateTime.Now - elapsed );
			}
		}
		private bool CheckForCanceledOperation( int countBatchRows, int countTotalRows )
		{
			// Once seen, the cancel sets WasCanceled, which stays true for the rest of the run.
			if ( !Table.ActionHelper.WasOperationCanceled )
			{
				return false;
			}

			CommonLogger.LogVerbose("canceling operation: {0}. Batch rows: {1}, total rows: {2}", m_operation, countBatchRows, countTotalRows );
			WasCanceled = true;
			return true;
		}

		private void CleanupInterruptedOperation()
		{
			CommonLogger.LogVerbose("cleaning up interrupted operation: {0}", m_operation );
			// Only all-or-nothing runs need undoing: the round is ended, the mode ends together
			// with multi-sync, and the failure action runs.
			if ( AllOrNothingCommit )
			{
				EndMultiSyncIfNeeded();
				BindingContainer.EndAllOrNothingMode( endMultiSync: true );
				InvokeFailureAction();
			}
		}

		/// <summary>
		/// With a configured batch size the first round covers one batch, or the payload limit if
		/// smaller; otherwise 100 rows, or all remaining rows when 100 or fewer remain.
		/// </summary>
		private int GetMaxRowsForFirstMultiSyncRequest( bool isBatchSizeConfigured, int rowsRemaining )
		{
			// for first batch, MaxRowsPerMultiSync = number of rows in batch (may exceed runtime user setting's max #rows/multi-sync)
			if ( isBatchSizeConfigured )
			{
				if (MaxRowsPayloadSizeLimit < CountRowsPerBatch )
				{
					// limit set by MaxDataCellsDefault
					CommonLogger.LogVerbose("max #rows for first multi-sync: {0} (payload size max #rows ({0}) < batch size ({1}))", MaxRowsPayloadSizeLimit, CountRowsPerBatch );
					return MaxRowsPayloadSizeLimit;
				}
				CommonLogger.LogVerbose("max #rows for first multi-sync: {0} (batch size)", CountRowsPerBatch );
				return CountRowsPerBatch;
			}

			// default max rows for first multi-sync request
			if ( rowsRemaining <= TableOperationHelper.DefaultRowsPerMultiSync )
			{
				CommonLogger.LogVerbose("max #rows for first multi-sync: {0} (all rows)", rowsRemaining );
				return rowsRemaining;
			}
			CommonLogger.LogVerbose("max #rows for first multi-sync: {0} (of {1} rows)", DefaultRowsPerMultiSync, rowsRemaining );
			return DefaultRowsPerMultiSync;
		}

		private int GetMaxRowsForNextMultiSyncRequest( bool isBatchSizeConfigured, double rowsPerSecond )
		{
			// calculate how many rows can be uploaded in the target time based on the user setting
			int maxRows = (int) Math.Ceiling( rowsPerSecond * MultiSyncRequestTargetTime );
			if ( maxRows <= 0 )
			{
				maxRows = Int32.MaxValue;
			}

			string limitReason = String.Format("estimated #rows that can be processed in {0} seconds", MultiSyncRequestTargetTime);
			if ( isBatchSizeConfigured )
			{
				if (MaxRowsPayloadSizeLimit < CountRowsPerBatch)
				{
					CommonLogger.LogVerbose("max #rows for multi-sync: {0} (payload size max #rows ({0}) < batch size ({1}))", MaxRowsPayloadSizeLimit, CountRowsPerBatch);
					return MaxRowsPayloadSizeLimit;
				}
				if ( CountRowsPerBatch > maxRows )
				{
					// batch size specified - may exceed the user's runtime setting - avg row failures are expected
					CommonLogger.LogVerbose("max #rows for multi-sync: {0} (batch size; exceeds {1})", CountRowsPerBatch, limitReason );
					return CountRowsPerBatch;	// don't evaluate further
				}

				if (!IsHighLatencyUploadSupported)
				{
					CommonLogger.LogVerbose("max #rows for multi-sync: {0} (batch size; high-latency upload is not supported)", CountRowsPerBatch);
					return CountRowsPerBatch;   // don't evaluate further
				}
			}

			// compare the calculated (estimated max) rows per time with the payload size limit
			if ( MaxRowsPayloadSizeLimit < maxRows )
			{
				maxRows = MaxRowsPayloadSizeLimit;
				limitReason = String.Format( "payload size limit (max #rows ({0}))", maxRows );
			}

			if ( MaxRowsPerMultiSyncCap < maxRows )
			{
                maxRows = MaxRowsPerMultiSyncCap;
				limitReason = "#rows/multi-sync limit";
			}

			if ( isBatchSizeConfigured && CountRowsPerBatch > maxRows)
			{
				// batch size specified - may exceed the user's runtime setting - avg row failures are expected
				CommonLogger.LogVerbose( "max #rows for multi-sync: {0} (batch size; exceeds {1} ({2}))", CountRowsPerBatch, maxRows, limitReason);
				maxRows = CountRowsPerBatch;
			}
			else
			{
				CommonLogger.LogVerbose( "max #rows for multi-sync: {0} ({1})", maxRows, limitReason);
			}
			return maxRows;
		}

		private void LogTotalServerProcessingTime()
		{
			TimeSpan timeSpan = new TimeSpan( MultiSyncTotalTime );
			// A single row is logged on its own line with no rate.
			if ( TotalMultiSyncRows == 1 )
			{
				CommonLogger.LogInfo("Processed 1 row in {0}", timeSpan );
				return;
			}
			double rowsPerSecond = TotalMultiSyncRows / timeSpan.TotalSeconds;
			CommonLogger.LogInfo("Processed {0:N0} rows in {1} ({2:0.00} rows/second)", TotalMultiSyncRows, timeSpan, rowsPerSecond );
			if ( rowsPerSecond < TableOperationHelper.MinRowsPerSecond )
			{
				CommonLogger.LogWarning("Slow server-processing detected (#rows/second ({0:0.00}) < min #rows/second ({1}))", rowsPerSecond, TableOperationHelper.MinRowsPerSecond );
			}
		}

		private void BeginMultiSyncIfNeeded()
		{
			if ( IsInMultiSync ) { return; }	// no op

			IsInMultiSync = true;
			BindingContainer.BeginMultiSync( AbortOnFail );
		}
		private void EndMultiSyncIfNeeded()
		{
			if ( !IsInMultiSync ) { return; }	// no op

			IsInMultiSync = false;
			
			DateTime elapsed = DateTime.Now;
			// The time spent in EndMultiSync is taken as the round's processing time and is stored
			// even when it throws, so the next round is sized from it.
			try
			{
				// throws: TransactionSizeLimitExceeded, ...
				BindingContainer.EndMultiSync();
			}
			finally
			{
				MultiSyncElapsedTime = (DateTime.Now - elapsed).Ticks;
				GetMaxRowsPerMultiSyncRequest();
			}
		}

		private void LogServerProcessingProgress()
		{
			TimeSpan timeSpan = new TimeSpan(MultiSyncTotalTime);
			double rowsPerSecond = TotalMultiSyncRows / timeSpan.TotalSeconds;
			CommonLogger.LogInfo( "Processed {0:N0} rows in {1} ({2:0.00} rows/second) [in progress]", TotalMultiSyncRows, timeSpan, rowsPerSecond );
		}

		/// <summary>
		/// Logs at most once every two minutes, only at info level and only while the run
		/// continues; the first interval counts from the start of Run.
		/// </summary>
		private bool ShouldLogServerProcessingProgress(bool done)
		{
			if ( done )
			{
				// done, let the overall message display
				return false;
			}

			if ( !CommonLogger.IsInfo )
			{
				return false;
			}

			DateTime now = DateTime.Now;
			double lastCall = (now - LastLogServerProcessingTime).TotalMinutes;
			if ( lastCall < LogServerProcessingMinutes )
			{
				return false;
			}

			// cache time for next call
			LastLogServerProcessingTime = now;
			return true;
		}
		#endregion

		#region Private properties

		private int CountRowsPerBatch { get; set; }
		/// <summary>
		/// Counts across all batches and drives progress, memory compaction and cancel logging.
		/// </summary>
		private int CountRowsProcessed { get; set; }
		private int CountBatches { get; set; }
		private int BatchNum { get; set; }

		// current batch
		private BatchRowsHelper CurrentBatch { get; set; }
		private bool WasCanceled { get; set; }
		private string OperationDescription
		{
			get { return Action.ToString(); }
		}
		private bool UseMultiSyncOperations { get; set; }
		/// <summary>
		/// Batches queued per multi-sync round before their responses are read; set by
		/// GetMaxRowsPerMultiSyncRequest.
		/// </summary>
		private int CountBatchesPerMultiSync { get; set; }

		// Service-level
		private bool IsHighLatencyUploadSupported
		{
			get { return BindingContainer.BindingContext.IsFeatureSupported(ServerFeature.MinimizeHighLatencyUploadRequests); }
		}
		#endregion
	}
}
