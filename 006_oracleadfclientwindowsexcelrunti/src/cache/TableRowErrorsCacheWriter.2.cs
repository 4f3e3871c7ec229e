/*
 * Writes a batch of per-row error records into the table's hidden error cache worksheet through a
 * buffered range writer, one cache row per call. The first CacheRowSyncErrors call sizes the
 * target range from the row count and picks a session id: the cache's current id when appending,
 * otherwise a freshly incremented one. Each call serializes the row's errors, may merge them with
 * errors stored earlier under the same session, and stores a new "session_row" ref on the row's
 * cache. Flush then pushes the buffered values to the sheet.
 */
using System.Collections.Generic;


using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.excel.runtime.uicomponent.table;

namespace oracle.adf.client.windows.excel.runtime.cache
{
    internal sealed class TableRowErrorsCacheWriter
    {
        /// <summary>
        /// When true, the writer keeps the current session id and merges new details into rows
        /// written earlier under that id instead of starting a new session.
        /// </summary>
        private bool AppendErrors { get; set; }

        #region fields
        private TableErrorDetailsCache m_parentCache;

        private int m_rowCount;

        private ExcelRangeWriter m_rowErrorCacheWriter;

        /// <summary>
        /// Zero-based offset of the next cache row inside the writer's range, advanced once per
        /// CacheRowSyncErrors call.
        /// </summary>
        private int m_currentCacheRowOffset;


        /// <summary>
        /// Stays false until the first write runs PrepareToWrite, so creating a writer touches no
        /// worksheet and Flush does nothing while it is false.
        /// </summary>
        private bool m_init = false;
        private int m_sessionId;

        #endregion fields
        /// <summary>
        /// Create a new cache writer bound to the specified cache instance.
        /// </summary>
        /// <param name="cache">The cache instance that this writer will write to.</param>
        /// <param name="rowCount">Number of rows in the cache worksheet to target.</param>
        internal TableRowErrorsCacheWriter(TableErrorDetailsCache cache, int rowCount, bool appendErrors)
        {
            m_parentCache = cache;
            m_rowCount = rowCount;
            m_currentCacheRowOffset = 0;
            this.AppendErrors = appendErrors;
            Logger.CommonLogger.LogVerbose("New TableRowErrorsCacheWriter created (uninitialized).");
        }

        public override string ToString()
        {
            return string.Format("TableRowErrorsCacheWriter: cache [{0}] Session [{1}]", m_parentCache.ToString(), m_sessionId);
        }

        internal void CacheRowSyncErrors(RowStatus rowStatus)
        {
            List<SyncErrorMessage> errorList = rowStatus.Details;
            if (!m_init)
            {
                // nothing written yet, so set it all up
                this.PrepareToWrite();
            }

            bool isClientValidationEnabled = m_parentCache.IsDataEntryValidationEnabled;
            // The old ref is parsed only when validation is on or errors are appended; otherwise
            // writerSessionId and sheetRow stay -1, so nothing earlier is merged or copied.
            bool preserveErrors = rowStatus.RowCache.ErrorRowRef != null && (isClientValidationEnabled || this.AppendErrors);
            int writerSessionId = -1;
            int sheetRow = -1;
            if (preserveErrors &&
                !TableErrorDetailsCache.TryParseRowRef(rowStatus.RowCache.ErrorRowRef, out writerSessionId, out sheetRow))
            {
                Logger.CommonLogger.LogVerbose("bad errors row ref: {0}", rowStatus.RowCache.ErrorRowRef);
            }

            // Merging applies only to refs from this writer's session: with session 3, the ref
            // "3_12" merges the list stored in sheet row 12 with the new details, while "2_12" is
            // ignored and only the new details are written.
            if (this.AppendErrors && writerSessionId == m_sessionId && rowStatus.HasErrorDetails)
            {
                List<SyncErrorMessage> storedList = m_parentCache.GetErrorListBySheetRow(sheetRow);
                if (storedList != null)
                {
                    errorList = storedList;
                    errorList.AddRange(rowStatus.Details);
                }
            }

            // cache the actual xmlserialized errors, encoded for excel
            string errorsXml = TableErrorDetailsCache.SerializeErrors(errorList);
            // Column constants are 1-based, hence the -1 for the range writer's zero-based
            // columns.
            m_rowErrorCacheWriter.CurrentRowIndex = m_currentCacheRowOffset;
            m_rowErrorCacheWriter.SetColumnValue(TableErrorDetailsCache.ErrorsColumnIndex - 1, errorsXml);


            if (isClientValidationEnabled)
            {
                m_rowErrorCacheWriter.SetColumnValue(TableErrorDetailsCache.StatusColumnIndex - 1, rowStatus.Message);

                // Copies the client validation value from the row's previous cache row into the
                // new one so marked invalid columns survive the rewrite; sheetRow stays -1 when no
                // ref was parsed.
                if (sheetRow > 0)
                {
                    m_rowErrorCacheWriter.SetColumnValue(TableErrorDetailsCache.ClientValidationErrorsColumnIndex - 1,
                        m_parentCache.GetClientErrorValueAt(sheetRow));
                }
            }

            // record the row ref for the rrst... for future append operations.
            int writtenSheetRow = m_rowErrorCacheWriter.CurrentSheetRowIndex;
            // The new ref replaces the old one, so later reads of this row go to the freshly
            // written sheet row.
            string newRowRef = TableErrorDetailsCache.ConstructRowRef(m_sessionId, writtenSheetRow);
            rowStatus.RowCache.ErrorRowRef = newRowRef;

            // move on to the next
            ++m_currentCacheRowOffset;
        }


        /// <summary>
        /// Writes buffered values only if at least one row was cached through this writer.
        /// </summary>
        internal void Flush()
        {
            if (m_init)
            {
                Logger.CommonLogger.LogVerbose("flushing the writer: " + this);
                m_rowErrorCacheWriter.Flush();
                m_rowErrorCacheWriter = null;
            }
        }

        private void PrepareToWrite()
        {
            Logger.CommonLogger.LogVerbose("Initializing writer for writing: " + this);
            m_parentCache.EnsureCacheSheet();
            // The range begins after the sheet's used range; if it would reach Excel's row limit
            // the cache is cleared first, with the session id kept.
            m_rowErrorCacheWriter = new ExcelRangeWriter(
                                                m_parentCache.GetErrorCacheRange(m_rowCount));
            // Appending keeps the current id so earlier refs still pass the merge check;
            // GetNewSessionId instead increments the id stored on the cache sheet, making earlier
            // refs unmergeable.
            m_sessionId = AppendErrors ? m_parentCache.CurrentSessionId : m_parentCache.GetNewSessionId();
            m_init = true;
        }
    }
}
