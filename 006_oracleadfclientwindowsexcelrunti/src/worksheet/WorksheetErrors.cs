/*
 * Tracks the worksheet-level error label and error details. It stores the label in the workbook
 * status cache and pushes changes to every cell component that shows a worksheet errors
 * expression. Construction collects those components once and restores any cached label. Update
 * and Clear each set the label, cache it, store the details in the worksheet cache and refresh the
 * components. DisplayWorksheetErrors shows the details through a presenter, between the action
 * set's pre-dialog and post-dialog hooks.
 */
using System;
using System.Collections.Generic;

using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.excel.runtime.cache;
using oracle.adf.client.windows.excel.runtime.uicomponent;

namespace oracle.adf.client.windows.excel.runtime.worksheet
{
    /// <summary>
    /// Class will manage worksheet errors
    /// </summary>
    internal sealed class WorksheetErrors
    {
        #region Member variables
        List<RTCellComponent> m_errorComponents;
        WorksheetStatusCacheItem m_statusCacheItem;

        RuntimeWorksheet m_runtimeWorksheet;
        #endregion

        #region Construction/Initialization/Termination

        internal WorksheetErrors(RuntimeWorksheet runtimeWorksheet)
        {
            if (runtimeWorksheet == null)
            {
                throw new ArgumentNullException("runtimeWorksheet");
            }
            m_runtimeWorksheet = runtimeWorksheet;

            Initialize();
        }

        /// <summary>
        /// Reading CellComponents here creates the component collection if needed. The error
        /// component list is a snapshot taken once, at construction.
        /// </summary>
        private void Initialize()
        {
            m_errorComponents = new List<RTCellComponent>();
            foreach (RTCellComponent compInstance in m_runtimeWorksheet.ComponentManager.CellComponents.Items)
            {
                if (compInstance != null && compInstance.HasWorksheetErrorsExpression) 
                {
                    m_errorComponents.Add(compInstance);
                }
            }

            // A status cached earlier restores the label; with no cache item, Label stays null.
            m_statusCacheItem = WorkbookCache.FindWorksheetStatusCacheItem(m_runtimeWorksheet.Worksheet);
            if (m_statusCacheItem != null)
            {
                Label = m_statusCacheItem.StatusMessage;
            }
        }

        #endregion
        #region Public methods

        /// <summary>
        /// Details are seeded with a placeholder message when needed before they are stored. The
        /// components refresh last so that they read the new label and details.
        /// </summary>
        internal void Update(string label, List<SyncErrorMessage> details)
        {
            Label = label;
            CacheStatus(label);

            details = TableErrorDetailsCache.SeedWithNoDetailMsgIfNeeded(details);

            m_runtimeWorksheet.WorksheetCache.WorksheetErrorDetails = details;

            TransferModelDataToSheet();
        }

        /// <summary>
        /// Caches an empty status rather than null, so CacheStatus only updates an existing cache
        /// item and never creates one here.
        /// </summary>
        internal void Clear()
        {
            Label = null;
            CacheStatus(string.Empty);
            m_runtimeWorksheet.WorksheetCache.WorksheetErrorDetails = null;
            TransferModelDataToSheet();
        }

        internal string Label
        {
            get;
            private set;
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Returns Aborted without calling PostDialog when PreDialog declines. Otherwise PostDialog
        /// receives the same result that is returned: Failed when the error content cannot be
        /// built, or Succeeded after the list is shown.
        /// </summary>
        internal RTAction.ActionResult DisplayWorksheetErrors(RTAction rtAction)
        {
            if (!rtAction.ActionSet.PreDialog())
            {
                Logger.CommonLogger.LogVerbose("user canceled before displaying worksheet errors");
                return RTAction.ActionResult.Aborted;
            }

            WorksheetErrorsListPresenter errorHelper = CreateWorksheetErrorsListPresenter();
            if (!errorHelper.CreateErrorsContent(null))
            {
                errorHelper.DisplayParseErrorMessage();
                rtAction.ActionSet.PostDialog(RTAction.ActionResult.Failed);
                return RTAction.ActionResult.Failed;
            }

            errorHelper.DisplayErrorsList();
            rtAction.ActionSet.PostDialog(RTAction.ActionResult.Succeeded);
            return RTAction.ActionResult.Succeeded;
        }

        internal WorksheetErrorsListPresenter CreateWorksheetErrorsListPresenter()
        {
            return new WorksheetErrorsListPresenter(m_runtimeWorksheet, ResourceManager);
        }

        private void TransferModelDataToSheet()
        {
            foreach (RTCellComponent errorComponent in m_errorComponents)
            {
                errorComponent.TransferModelDataToSheetWrapEx();
            }
        }

        /// <summary>
        /// A cache item is created only for a non-empty status. An existing item is overwritten
        /// with any value, including an empty one, and flushed on every call.
        /// </summary>
        private void CacheStatus(string status)
        {          
            if (m_statusCacheItem == null)
            {
                if (!string.IsNullOrEmpty(status))
                {
                    m_statusCacheItem = WorkbookCache.CreateWorksheetStatusCacheItem(m_runtimeWorksheet.Worksheet);
                    m_statusCacheItem.StatusMessage = status;
                    m_statusCacheItem.Flush();
                }
            }
            else // cache item already exists
            {
                m_statusCacheItem.StatusMessage = status;
                m_statusCacheItem.Flush();
            }
        }

        private RuntimeResourceManager ResourceManager
        {
            get
            {
                return m_runtimeWorksheet.Controller.ResourceManager;
            }
        }

        private WorkbookCache WorkbookCache
        {
            get
            {
                return m_runtimeWorksheet.Controller.CacheManager.WorkbookCache;
            }
        }
        #endregion

        
    }
}
