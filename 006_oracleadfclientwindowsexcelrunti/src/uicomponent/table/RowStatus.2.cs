/*
 * Holds the outcome of processing one sheet row: it starts as Pending, and the status, message,
 * optional error details and request count are set later, while the sheet row and its RowCache are
 * fixed at construction.
 */
using System;
using System.Collections.Generic;
using oracle.adf.client.windows.datamanager;

namespace oracle.adf.client.windows.excel.runtime.uicomponent.table
{
    /// <summary>
    /// Status of each row.
    /// </summary>
    internal sealed class RowStatus
    {
        public enum OperationStatus : int
        {
            Pending = 0,
            Succeeded = 1,
            RecordAlreadyInserted = 2,
            RecordNotFound = 3,
            Failed = 4,
            NoUpdatesDetected = 5,
            ChangesNotApplied = 6
        }

        public RowStatus(int sheetRow, RowCache rowCache)
        {
            RowCache = rowCache;
            SheetRow = sheetRow;
            Status = OperationStatus.Pending;
        }

        public OperationStatus Status { get; set; }

        public int SheetRow { get; private set; }

        public String Message { get; set; }

        public List<SyncErrorMessage> Details { get; set; }

        /// <summary>
        /// False both when Details is null and when it is empty.
        /// </summary>
        public bool HasErrorDetails
        {
            get { return Details != null && Details.Count > 0;  }
        }

        public int SyncRequests { get; set;  }

        public RowCache RowCache { get; private set; }

        /// <summary>
        /// Delegates to RowCache, so reading it throws if the row was built with a null RowCache.
        /// </summary>
        public RTBaseTable.RowMode RowMode
        {
            get { return RowCache.RowMode; }
        }
    }
}
