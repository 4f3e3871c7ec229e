/*
 * Writes the error lists of one batch of synced rows into the parent cache's sheet through a range
 * writer, and stores a row reference in each row's cache. Nothing is prepared until the first row
 * with a non-empty error list arrives; only then are the sheet ensured, a new session id taken and
 * a block of rowCount rows reserved. Only rows that have errors take a slot, at offsets counting
 * up from zero. Flush passes the flush on to the range writer after the last row.
 */
using System;
using System.Collections.Generic; // for List
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.uicomponent.table;
using oracle.adf.client.windows.excel.runtime.uicomponent;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.excel.common.util;


namespace oracle.adf.client.windows.excel.runtime.cache
{
	/// <summary>
	/// Client class to TableErrorDetailsCache to push serialized error lists
	/// from updated rows into a cell in an unpopulated sheet.
	/// </summary>
	internal sealed class TableRowErrorsCacheWriter
	{
		internal TableRowErrorsCacheWriter(TableErrorDetailsCache cache, int rowCount)
		{
			Logger.CommonLogger.LogVerbose(
					"New TableRowErrorsCacheWriter created (uninitialized).");
			m_parentCache = cache;
			m_rowCount = rowCount;
			m_currentCacheRowOffset = 0;
		}

		#region internal api

		/// <summary>
		/// Rows with no errors return before any initialisation, so a batch without errors creates
		/// no sheet and does not bump the session.
		/// </summary>
		internal void CacheRowSyncErrors(RowStatus rowStatus)
		{
			// serialize the error(s) -- watch out for cell limit of 32k.
			string buffer = TableErrorDetailsCache.SerializeErrors(rowStatus.Details);
			if (buffer == null)
			{
				return; // no data, bail...
			}

			// check for initialization
			if (!m_init)
			{
				// This runs once per writer. From here on every reference this writer makes
				// carries the session id taken here.
				PrepareToWrite();
			}
			// now with the initialized state - we know we can write...set the row index
			m_rowErrorCacheWriter.CurrentRowIndex = m_currentCacheRowOffset;
			// write the column
			m_rowErrorCacheWriter.SetColumnValue(0, buffer);
			// construct the rowref for the error List...
			int sheetRow = m_rowErrorCacheWriter.CurrentSheetRowIndex;
			string errorListRowRef =
				TableErrorDetailsCache.ConstructRowRef(m_sessionId, sheetRow);
			// record it with the row cache
			rowStatus.RowCache.ErrorRowRef = errorListRowRef;
			// bump the cache row offset
			++m_currentCacheRowOffset;
		}

		/// <summary>
		/// A writer that never received errors has nothing to flush. After a flush the range writer
		/// reference is released.
		/// </summary>
		internal void Flush()
		{
			if (!m_init)
			{
				// nothing to do...
				return;
			}
			Logger.CommonLogger.LogVerbose(
				"flushing the writer: " + this);
			m_rowErrorCacheWriter.Flush();
			m_rowErrorCacheWriter = null;
		}
		#endregion

		#region internal diagnostics

		public override string ToString()
		{
			const string formatMsg = "TableRowErrorsCacheWriter: cache [{0}] Session [{1}]";
			return String.Format(formatMsg, m_parentCache.ToString(), m_sessionId);
		}
		#endregion

		#region private methods

		/// <summary>
		/// The order matters: the sheet first, then the session id, then the row block, because
		/// reserving the block may purge the sheet while keeping the session id just taken.
		/// </summary>
		private void PrepareToWrite()
		{
			Logger.CommonLogger.LogVerbose(
					"Initializing writer for writing: " + this);
			m_parentCache.EnsureCacheSheet();
			m_sessionId = m_parentCache.GetNewSessionId();
			m_rowErrorCacheWriter = new ExcelRangeWriter(
				m_parentCache.GetErrorCacheRange(m_rowCount));
			m_init = true;
		}
		#endregion

		#region private state varables
		TableErrorDetailsCache m_parentCache;
		/// <summary>
		/// Number of rows to reserve; it is the upper bound on how many error lists this writer can
		/// hold.
		/// </summary>
		int m_rowCount;
		ExcelRangeWriter m_rowErrorCacheWriter;
		/// <summary>
		/// Next slot within the reserved block; it advances only after a successful write.
		/// </summary>
		int m_currentCacheRowOffset;
		bool m_init = false;
		int m_sessionId;
		#endregion
	}
}
