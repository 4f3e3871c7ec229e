/*
 * Fills the list-of-values cache for the worksheet's lists. Independent lists share one
 * binding-container setup, and then each list is initialized in turn. Lists that depend on another
 * LOV are skipped here and are wired up through SetupDependentLOVs on cell lists and tables. Form
 * lists are initialized at most once per manager instance, guarded by a flag. A failure to create
 * a list's named range is only logged as a warning.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.excel.runtime.cache;
using oracle.adf.client.windows.excel.runtime.uicomponent;

namespace oracle.adf.client.windows.excel.runtime.worksheet
{
    /// <summary>
	/// Class will manage lists for this worksheet
	/// </summary>
    internal sealed class WorksheetListManager
    {

        #region Member variables
        RuntimeWorksheet m_runtimeWorksheet;
        #endregion

        #region Construction/Initialization/Termination

        internal WorksheetListManager(RuntimeWorksheet runtimeWorksheet)
        {
            if (runtimeWorksheet == null)
            {
                throw new ArgumentNullException("runtimeWorksheet");
            }
            m_runtimeWorksheet = runtimeWorksheet;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// initializes the list cache for all lists in this worksheet.
        /// </summary>
        /// <param name="rtLists">lists</param>
        internal void InitializeLists(List<RTList> rtLists)
        {
            // before we initialize the list we need to set the UIListBinding
            // for all List.
            List<LovCacheItem> lovCacheItemWithoutDependents = new List<LovCacheItem>();
            // Runs parallel to lovCacheItemWithoutDependents: both are filled together, so the
            // binding at each index belongs to the cache item at the same index.
            List<CtrlListBinding> uiListBindingWithouDependents = new List<CtrlListBinding>();
            List<LovCacheItem> lovCacheItemWithDependents = new List<LovCacheItem>();

            // Lists that depend on another LOV are ignored, and lists already cached are skipped
            // with a log entry. The rest are split by whether other lists depend on them.
            foreach (RTList rtList in rtLists)
            {
                // skip dependent lists
                if (rtList.DependsOnLov == null)
                {
                    LovCacheItem lovCacheItem = m_runtimeWorksheet.Controller.CacheManager.LovCache.GetLovCacheItem(rtList, false);

                    if (lovCacheItem.IsCached)
                    {
                        Logger.CommonLogger.LogVerbose("skipping list {0} - already cached", rtList.ListBinding.Id);
                        continue;
                    }

                    if (!rtList.HasDependentLOVs)
                    {
                        lovCacheItemWithoutDependents.Add(lovCacheItem);
                        uiListBindingWithouDependents.Add(rtList.ListBinding);
                    }
                    else
                    {
                        lovCacheItemWithDependents.Add(lovCacheItem);
                    }
                }
            }

            // Populate all independent LOV's in a single query. Set ui bindings on the 
            // bc and call initializeListCache
            if (lovCacheItemWithoutDependents.Count > 0)
            {
                // All independent list bindings are set on the binding container at once, and then
                // their caches are initialized one by one.
                m_runtimeWorksheet.BindingContainer.SetUIListBindings(uiListBindingWithouDependents);

                foreach (LovCacheItem lci in lovCacheItemWithoutDependents)
                {
                    InitializeListCache(lci);
                }
            }

            // Now populate the lists depending upon other LOV.
            if (lovCacheItemWithDependents.Count > 0)
            {
                // Each list that has dependents is initialized with the UI list bindings cleared,
                // not with the independent set.
                foreach (LovCacheItem lci in lovCacheItemWithDependents)
                {
                    m_runtimeWorksheet.BindingContainer.SetUIListBindings(null);
                    InitializeListCache(lci);
                }
            }

            // reset back to empty
            m_runtimeWorksheet.BindingContainer.SetUIListBindings(null);
        }

        /// <summary>
        /// The flag is set before checking for form lists, so a worksheet with no form lists is
        /// also marked done and later calls return at once.
        /// </summary>
        internal void InitializeFormLists()
        {
            if (HaveInitializedFormLists)
            {
                return;
            }

            HaveInitializedFormLists = true;

            if (m_runtimeWorksheet.ComponentManager.CellComponents.FormLists.Count == 0)
            {
                return;
            }

            List<RTList> lists = new List<RTList>();
            // Each form list cell contributes its RTList; InitializeLists then skips the dependent
            // and already cached ones.
            foreach (RTCellList cellObject in m_runtimeWorksheet.ComponentManager.CellComponents.FormLists)
            {
                RTList rtList = cellObject.List;
                lists.Add(rtList);
            }

            InitializeLists(lists);
        }

        private bool HaveInitializedFormLists { get; set; }

        /// <summary>
        /// Walks every cell component: single cell lists set up their dependent LOV, tables set up
        /// theirs, and other components are ignored.
        /// </summary>
        internal void SetupDependentLOVs()
        {
            foreach (RTCellComponent cellObject in m_runtimeWorksheet.ComponentManager.CellComponents.Items)
            {
                if (cellObject is RTCellList)
                {
                    (cellObject as RTCellList).SetupDependentLOV();
                }
                else if (cellObject is RTBaseTable)
                {
                    (cellObject as RTBaseTable).SetupDependentLOVs();
                }
            }
        }

        /// <summary>
        /// Only ensures that the list's named range exists. When EnsureNamedRange returns null, a
        /// warning naming the list, its owner and any owning table is logged, and nothing is
        /// thrown.
        /// </summary>
        private static void InitializeListCache(LovCacheItem lovCacheItem)
        {
            LovCacheItem lci = lovCacheItem;

            //
            // Bug 12737869: ensure a named range exists and is cached.
            //
            if (lci.EnsureNamedRange() == null)
            {
                // Owner details are gathered only when warnings are enabled. Any exception while
                // reading them is swallowed, so the warning is still logged with whatever fields
                // were filled.
                if (Logger.CommonLogger.IsWarning)
                {
                    RTList list = lci.ListComponent;
                    string warning = string.Empty;
                    string listId = list.ListBinding != null ? list.ListBinding.Id : string.Empty;
                    string ownerId = string.Empty;
                    string ownerType = string.Empty;
                    string btId = string.Empty;
                    try
                    {
                        ISubcomponentOwner own = list.Owner;
                        // A column owner reports its own id and its base table's id, a cell
                        // component owner reports only its id, and other owners leave both empty.
                        if (own is RTColumn)
                        {
                            ownerId = (own as RTColumn).Id;
                            btId = (own as RTColumn).BaseTable.Id;
                        }
                        else if (own is RTCellComponent)
                        {
                            ownerId = (own as RTCellComponent).Id;
                        }
                        ownerType = own.GetType().Name;
                    }
                    catch (Exception) { }

                    warning = RTErrors.WarningListCacheInitFailed.GetMessage(
                        listId, ownerId, ownerType, btId);
                    Logger.CommonLogger.LogWarning(warning);
                }
            }
        }
        #endregion
    }
}
