using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.excel.runtime.res;
using System.Collections.Generic;

namespace oracle.adf.client.windows.excel.runtime.uicomponent.table
{
    /// <summary>
    /// helper class for TableOperationHelper class batch row handling
    /// </summary>
    internal sealed class BatchRowsHelper : TableHelper
    {
        /// <summary>
        /// parent helper class
        /// </summary>
        private TableOperationHelper Parent { get; set; }

        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="parent">my parent helper class instance</param>
        /// <param name="baseTable">the table</param>
        internal BatchRowsHelper(TableOperationHelper parent, RTBaseTable baseTable)
            : base(baseTable)
        {
            Parent = parent;
            BatchRows = new List<RowStatus>();
            MultiSyncRows = new List<RowStatus>();
        }

        /// <summary>
        /// set when the sent action is Commit
        /// </summary>
        internal bool SentCommitAction { get; set; } = false;

        /// <summary>
        /// set when the sent action is start batch
        /// </summary>
        internal bool SentStartAction { get; set; } = false;

        /// <summary>
        /// count of rows sucessfully syncing in the batch
        /// </summary>
        internal int CountBatchRows { get { return BatchRows.Count; } }

        /// <summary>
        /// flag set upon successful Commit
        /// </summary>
        internal bool CommitSucceeded { get; set; } = false;

        /// <summary>
        /// Whether to fire batch actions
        /// </summary>
        internal bool FireBatchActions { get; set; } = false;

        /// <summary>
        /// count of rows that succeeded in the batch
        /// </summary>
        internal int CountBatchRowsSucceeded { get; set; } = 0;

        /// <summary>
        /// rows sucessfully syncing in the batch
        /// </summary>
        internal List<RowStatus> BatchRows { get; private set; }

        /// <summary>
        /// rows moved by multi-level sync from addcc
        /// </summary>
        internal List<RowStatus> MultiSyncRows { get; private set; }

        /// <summary>
        /// error messages that are known not specific to any particular row
        /// </summary>
        internal List<SyncErrorMessage> BatchErrorMessageList { get; private set; } 

        /// <summary>
        /// As per spec, we decorate the batch errors with a leading descriptive error message
        /// </summary>
        internal List<SyncErrorMessage> AnnotatedBatchErrorMessageList { get; private set; }

        /// <summary>
        /// Processes a known Commit failure.
        /// Any error messages are appended to current BatchErrorMessageList
        /// </summary>
        internal void ProcessCommitActionFailure()
        {
            AppendBatchMessages(BindingContainer.GetSyncErrorMessages());
            BindingContainer.ClearExceptions();
        }

        /// <summary>
        /// Processes a known StartBatch failure
        /// Logs, clears the exceptions, and throws an exception
        /// </summary>
        internal void ProcessStartActionFailure()
        {
            // pack and save error messages
            string packedErrorMessages = SyncErrorMessage.PackMessageList(BindingContainer.GetSyncErrorMessages());
            BindingContainer.ClearExceptions();

            Logger.CommonLogger.LogVerbose("start batch action failed: {0}", packedErrorMessages);
            throw new AdfdiException(packedErrorMessages);
        }

        /// <summary>
        /// Releases batch error learned known as not specific to any particular row
        /// </summary>
        internal void ReleaseBatchErrorsLists()
        {
            BatchErrorMessageList = null;
            AnnotatedBatchErrorMessageList = null;
        }

        /// <summary>
        /// Returns the annotated BatchErrorMessageList
        /// </summary>
        /// <returns>the annotated BatchErrorMessageList</returns>
        internal List<SyncErrorMessage> GetAnnotatedBatchErrors()
        {
            if (AnnotatedBatchErrorMessageList == null)
            {
                SyncErrorMessage prefix = new SyncErrorMessage(RTResources.TableBatchFailedDetail);
                AnnotatedBatchErrorMessageList = new List<SyncErrorMessage>(BatchErrorMessageList);
                AnnotatedBatchErrorMessageList.Insert(0, prefix);
            }
            return AnnotatedBatchErrorMessageList;
        }

        /// <summary>
        /// Append a shallow copy of the messages to the batchErrorMessageList
        /// </summary>
        /// <param name="list">a list of messages</param>
        private void AppendBatchMessages(List<SyncErrorMessage> list)
        {
            if (list == null || list.Count == 0)
                return;

            if (BatchErrorMessageList == null)
                BatchErrorMessageList = new List<SyncErrorMessage>(list.Count);
            BatchErrorMessageList.AddRange(list);
        }

    }
}
