/*
 * Caches keyed by workbook that drop the entries of workbooks no longer open. On each reclaim,
 * both types take a fresh snapshot of the application's open workbooks and keep only the entries
 * whose key matches one of them by the workbook's own equality and hash code. Each returns the
 * number of entries removed.
 */
namespace oracle.adf.client.windows.excel.common.workbook
{
    using System;
    using System.Collections.Generic;
    using oracle.adf.client.windows.common.collections;
    using oracle.adf.client.windows.common.logging;
    using oracle.adf.client.windows.excel.common.collections;
    using oracle.adf.client.windows.excel.om.api;

    // underlying Dictionary is not cleared, rather outstanding items are reclaimed.
    public class ReclaimableWorkbookDictionary<T> : ReclaimableDictionary<ExcelWorkbook, T>
    {
        public override int ReclaimItems()
        {
            int itemsBeforeReclamation = Count;
            string itemType = typeof( T ).Name;

            Logger.CommonLogger.LogVerbose(
                "attempting to reclaim dictionary items of type {0}, current dictionary count: {1}",
                itemType, itemsBeforeReclamation );

            // Removal walks the separate dictionary that GetReclaimableItems builds, not this one,
            // so entries are removed from a collection other than the one being enumerated.
            foreach ( ExcelWorkbook key in GetReclaimableItems().Keys )
            {
                Logger.CommonLogger.LogVerbose(
                    "reclaiming dictionary item of type: {0}", itemType );

                if ( !Remove( key ) )
                    Logger.CommonLogger.LogVerbose(
                        "tried but failed to reclaim dictionary item of type: {0}", itemType );
            }

            int itemsAfterReclamation = Count;
            // The result comes from counts taken before and after, not from successful removals;
            // for example, 5 entries of which 2 belong to closed workbooks gives 5 - 3 = 2.
            int cntReclaimed = itemsBeforeReclamation - itemsAfterReclamation;

            Logger.CommonLogger.LogVerbose(
                "reclaimed {0} dictionary items of type {1}, current dictionary count: {2}",
                cntReclaimed, itemType, itemsAfterReclamation );

            return cntReclaimed;
        }

        // creates a HashSet containing all instances in the ExcelApplication.Instance.GetWorkbooks() collection.
        // then, collects all entries in this dictionary whose key has no item in
        // the previously created HashSet.
        public override Dictionary<ExcelWorkbook, T> GetReclaimableItems()
        {
            string itemType = typeof( T ).Name;
            // The set is rebuilt on every call, so it reflects only the workbooks open at that
            // moment.
            HashSet<ExcelWorkbook> openWorkbooks = new HashSet<ExcelWorkbook>( ExcelApplication.Instance.GetWorkbooks() );
            Dictionary<ExcelWorkbook, T> reclaimableItems = new Dictionary<ExcelWorkbook, T>();

            foreach ( KeyValuePair<ExcelWorkbook, T> entry in this )
            {
                if ( !openWorkbooks.Contains( entry.Key ) )
                    reclaimableItems.Add( entry.Key, entry.Value );
            }

            Logger.CommonLogger.LogVerbose(
                "examining items of type: {0}, current dictionary count: {1} open App workbooks: {2}, items to reclaim: {3}",
                itemType, Count, openWorkbooks.Count, reclaimableItems.Count );

            return reclaimableItems;
        }
    }

    public class WorkbookCollection : ReclaimableHashSet<ExcelWorkbook>
    {
        public override int ReclaimItems()
        {
            int itemsBeforeReclamation = Count;
            HashSet<ExcelWorkbook> openWorkbooks = new HashSet<ExcelWorkbook>( ExcelApplication.Instance.GetWorkbooks() );

            // Keeps only the members that are also in the open set and removes the others in
            // place; for example, tracking 4 workbooks with 3 still open leaves 3 and returns 1.
            IntersectWith( openWorkbooks );

            int itemsAfterReclamation = Count;
            int itemsReclaimed = itemsBeforeReclamation - itemsAfterReclamation;

            Logger.CommonLogger.LogVerbose(
                "reclaimed {0} workbook(s), current count: {1}", itemsReclaimed, itemsAfterReclamation );

            return itemsReclaimed;
        }
    }
}
