/*
 * Holds the per-row state that a table operation carries from lookup through processing to the
 * status and cache writes. This covers the sheet row, the row cache, the outcome with its message
 * and error details, and the number of multi-sync requests the row issued.
 */
using System;
using System.Collections.Generic;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.excel.runtime.res;

namespace oracle.adf.client.windows.excel.runtime.uicomponent.table
{
    /// <summary>
    /// Manages row information
    /// </summary>
    internal sealed class RowStatus
    {
        public enum OperationStatus
        {
            /// <summary>
            /// Every row starts Pending. A row still Pending when statuses are written was not
            /// processed, and writing stops at that row.
            /// </summary>
            Pending,
            Succeeded,
            RecordAlreadyInserted,
            RecordNotFound,
            Failed,
            NoUpdatesDetected
        }

        private int m_sheetRow;
        private RowCache m_rowCache;
        private String m_message;
        private int m_syncRequests;
        private RowStatus.OperationStatus m_status = OperationStatus.Pending;
        private List<SyncErrorMessage> m_details;

        public RowStatus(int sheetRow, RowCache rowCache)
        {
            m_rowCache = rowCache;
            m_sheetRow = sheetRow;
            m_status = OperationStatus.Pending;
        }

        /// <summary>
        /// Get/set the status of the row
        /// </summary>
        public RowStatus.OperationStatus Status
        {
            get { return m_status; }
            set { m_status = value; }
        }

        /// <summary>
        /// Get the sheet row
        /// </summary>
        public int SheetRow
        {
            get { return m_sheetRow; }
        }

        /// <summary>
        /// Get/set the status message (success or failure)
        /// </summary>
        public String Message
        {
            get { return m_message; }
            set { m_message = value; }
        }

        /// <summary>
        /// Error details for the row; PostProcessRow stores them in the row errors cache when the
        /// row did not succeed.
        /// </summary>
        public List<SyncErrorMessage> Details
        {
            get 
            { 
                return m_details;
            }

            set
            {
                m_details = value;
            }
        }

        /// <summary>
        /// False for both a null list and an empty one.
        /// </summary>
        public bool HasErrorDetails
        {
            get { return Details != null && Details.Count > 0; }
        }

        /// <summary>
        /// Get/set the number of sync requests generated as a result of processing the row
        /// </summary>
        public int SyncRequests
        {
            // Set only for multi-sync runs. ReadMultiSyncRows reads this many responses for the
            // row and skips rows where it is zero.
            get { return m_syncRequests; }
            set { m_syncRequests = value; }
        }

        /// <summary>
        /// Get the row cache
        /// </summary>
        public RowCache RowCache
        {
            get { return m_rowCache; }
        }

        /// <summary>
        /// Get if the row is inset-only or incremental-update
        /// </summary>
        public RTTableComponent.RowMode RowMode
        {
            // Read from the row cache on each call rather than stored in this object.
            get { return m_rowCache.RowMode; }
        }
    }
}
