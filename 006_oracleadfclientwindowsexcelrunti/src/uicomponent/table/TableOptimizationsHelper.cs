/*
 * Batches per-column worksheet updates for a block of table rows so that each one is applied once
 * to a combined range instead of cell by cell. Callers append row spans under a key: a style name,
 * a locked or unlocked marker, or a named list range. Each key gathers its spans in a row-oriented
 * ExcelRangeTracker that is created on first append. ApplyStylesAndLocked and ConstrainLists then
 * fetch one range per key and set the style, the Locked flag or the list validation in a single
 * call. GetListRangeName resolves each list to a named range through the LOV cache and memoizes
 * the result, and ClearRangeTrackers drops all pending spans.
 */
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.runtime.cache;
using System.Collections.Generic;
using omapi = oracle.adf.client.windows.excel.om.api;
using common = oracle.adf.client.windows.excel.common;

namespace oracle.adf.client.windows.excel.runtime.uicomponent.table
{
    /// <summary>
    /// Optimization helper for worksheet changes - separate area that does not intersect with a table.
    /// </summary>
    internal sealed class TableOptimizationsHelper
    {
        private readonly RTTableComponent m_table = null;
        private readonly ExcelWorksheet m_sheet = null;
        /// <summary>
        /// Indexed by column offset within the changed area or the table; slots the caller leaves
        /// empty stay null, so every loop over this array checks for null.
        /// </summary>
        private readonly ColumnOptimization[] m_columnOptimizations = null;

        // worksheet ranges for changes that can be applied immediately, not row-specific, some may be null
        private const string RangeTracker = "RangeTracker";
        /// <summary>
        /// Keys of the locked tracker: ApplyLocked sets Locked to true on the union of "Locked"
        /// spans and to false on the union of "Unlocked" spans.
        /// </summary>
        private const string LockedRange = "Locked";
        private const string UnlockedRange = "Unlocked";
        /// <summary>
        /// These trackers stay null until the first append through their lazy properties, so the
        /// Apply methods can test the field and skip work when nothing was appended.
        /// </summary>
        private ExcelRangeTracker m_styleRanges = null;
        private ExcelRangeTracker m_lockedRanges = null;
        private ExcelRangeTracker m_listRanges = null;

        // to put drop-down validations in range: worksheet's list may have 12 items, but range is of size 2, and user may enter items that do not exist in the list.
        private Dictionary<string, bool> m_mapNamedRanges = null;
        /// <summary>
        /// Maps each list to its range name; m_mapNamedRanges maps each range name to whether its
        /// named range was ensured, so a stored false makes every later lookup of that name return
        /// null without retrying.
        /// </summary>
        private Dictionary<RTList, string> m_mapListToNamedRange = null;

        // need to know if this helper is created in a special offline mode
        private bool m_offlineMode = false;

        /// <summary>
        /// size is the number of column slots; the constructor leaves every slot null for the
        /// caller to fill.
        /// </summary>
        public TableOptimizationsHelper(RTTableComponent table, int size)
        {
            m_table = table;
            m_sheet = table.m_diSheet.Worksheet;
            m_columnOptimizations = new ColumnOptimization[size];
        }

        public ColumnOptimization[] ColumnOptimizations
        {
            get { return m_columnOptimizations; }
        }
        public bool OfflineMode
        {
            get { return m_offlineMode; }
            // Only columns already in the array receive the flag, so the array must be filled
            // before this is set.
            set
            {
                m_offlineMode = value;
                // propagate to columns (for EvaluateReadOnly)
                foreach (ColumnOptimization colOpt in m_columnOptimizations)
                {
                    if (colOpt != null)
                        colOpt.UseOfflineExpressionEvaluation = value;
                }
            }
        }

        private ExcelRangeTracker ListRangeTracker
        {
            get
            {
                if (null == m_listRanges)
                    m_listRanges = new ExcelRangeTracker(ExcelRangeTracker.RangeType.ByColumn);
                return m_listRanges;
            }
        }

        private Dictionary<RTList, string> MapListToNamedRange
        {
            get
            {
                if (null == m_mapListToNamedRange)
                    m_mapListToNamedRange = new Dictionary<RTList, string>();
                return m_mapListToNamedRange;
            }
        }
        private Dictionary<string, bool> MapNamedRanges
        {
            get
            {
                if (null == m_mapNamedRanges)
                    m_mapNamedRanges = new Dictionary<string, bool>();
                return m_mapNamedRanges;
            }
        }

        private ExcelRangeTracker StyleRangeTracker
        {
            get
            {
                if (null == m_styleRanges)
                    m_styleRanges = new ExcelRangeTracker(ExcelRangeTracker.RangeType.ByColumn);
                return m_styleRanges;
            }
        }

        private ExcelRangeTracker LockedRangeTracker
        {
            get
            {
                if (null == m_lockedRanges)
                    m_lockedRanges = new ExcelRangeTracker(ExcelRangeTracker.RangeType.ByColumn);
                return m_lockedRanges;
            }
        }

        /// <summary>
        /// For column rows, we do not want to create a contiguous range of non-contiguous rows.
        /// </summary>
        /// <param name="sheet"></param>
        /// <param name="sheetColumn"></param>
        /// <param name="sheetRowStart"></param>
        /// <param name="numRows"></param>
        /// <returns></returns>
        public static ExcelRange GetColumnRange(ExcelWorksheet sheet, int sheetColumn, int sheetRowStart, int numRows)
        {
            // The range is one column wide and numRows tall; for example row 5 with 3 rows gives
            // rows 5 to 7, so numRows must be at least 1.
            return sheet.GetRange(sheetRowStart, sheetColumn, sheetRowStart + (numRows - 1), sheetColumn);
        }

        public void AppendListCell(RTList rtList, int sheetRow, int sheetColumn)
        {
            AppendListRange(rtList, sheetColumn, sheetRow, sheetRow);
        }
        public void AppendListRange(RTList rtList, int sheetColumn, int sheetRowStart, int sheetRowEnd)
        {
            // An empty name means the list has no content or its named range could not be created,
            // so the span is not tracked and no validation is added.
            string rangeName = GetListRangeName(rtList);
            if (string.IsNullOrEmpty(rangeName))
                return;
            ListRangeTracker.AppendRange(rangeName, sheetColumn, sheetRowStart, sheetRowEnd);
        }

        public void AppendStyleCell(string styleName, int sheetRow, int sheetColumn)
        {
            AppendStyleRange(styleName, sheetColumn, sheetRow, sheetRow);
        }
        public void AppendStyleRange(string styleName, int sheetColumn, int sheetRowStart, int sheetRowEnd)
        {
            if (string.IsNullOrEmpty(styleName))
                return;
            // Style names the workbook does not define are dropped here, so ApplyStyle only ever
            // receives known styles.
            if (!m_sheet.Workbook.IsValidStyle(styleName))
                return;
            StyleRangeTracker.AppendRange(styleName, sheetColumn, sheetRowStart, sheetRowEnd);
        }

        /// <summary>
        /// Locking runs after styling because an Excel cell style carries protection settings, so
        /// applying the style last could overwrite the computed Locked values.
        /// </summary>
        public void ApplyStylesAndLocked()
        {
            // apply styles first, then locked
            ApplyStyles();
            ApplyLocked();
        }

        private void ApplyStyles()
        {
            // Tests the field rather than the property so that no empty tracker is created when no
            // style was appended.
            if (null == m_styleRanges)
                return; // no styles to apply
            string[] keys = StyleRangeTracker.Keys;
            foreach (string key in keys)
            {
                // The range for a key joins every span appended under that style, so ApplyStyle is
                // called once per distinct style.
                ExcelRange rangeCols = StyleRangeTracker.GetRange(key, m_sheet);
                if (null != rangeCols)
                    rangeCols.ApplyStyle(key);
            }
        }

        private void ApplyLocked()
        {
            if (null == m_lockedRanges)
                return; // no columns to lock
            ExcelRange rangeToLock = LockedRangeTracker.GetRange(TableOptimizationsHelper.LockedRange, m_sheet);
            if (null != rangeToLock)
                rangeToLock.Locked = true;
            // Either key may have no spans; a null range is skipped.
            rangeToLock = LockedRangeTracker.GetRange(TableOptimizationsHelper.UnlockedRange, m_sheet);
            if (null != rangeToLock)
                rangeToLock.Locked = false;
        }

        public void AppendLockedCell(bool locked, int sheetRow, int sheetColumn)
        {
            AppendLockedRange(locked, sheetColumn, sheetRow, sheetRow);
        }
        public void AppendLockedRange(bool locked, int sheetColumn, int sheetRowStart, int sheetRowEnd)
        {
            LockedRangeTracker.AppendRange(locked ? TableOptimizationsHelper.LockedRange : TableOptimizationsHelper.UnlockedRange, sheetColumn, sheetRowStart, sheetRowEnd);
        }

        /// <summary>
        /// In update mode, clear DEG list constraint in all the table rows.
        /// Then user can select inserted cell and see what list is behind that.
        /// </summary>
        public void ClearDegListConstraints(RTTableComponent table, RTTableComponent.RowMode rowMode, int sheetRowStart, int sheetRowEnd)
        {
            // Only data entry grids that have the given row mode enabled get their list
            // validations cleared.
            if (!(table is RTDataEntryGrid))
                return;
            if (!((RTDataEntryGrid)table).RowModeEnabled(rowMode))
                return;

            ExcelRangeTracker tracker = new ExcelRangeTracker(ExcelRangeTracker.RangeType.ByColumn);

            foreach (ColumnOptimization colOpt in ColumnOptimizations)
            {
                if (null == colOpt)
                    continue; // invisible column, not updateable, or both
                RTColumn column = colOpt.Column;
                RTList updateList = column.UpdateComponent as RTList;
                // For inserted rows only columns whose insert list differs from their update list
                // are cleared; in other modes every column with an update list is cleared.
                if (rowMode == RTTableComponent.RowMode.InsertOnly)
                {
                    RTList insertList = column.InsertComponent as RTList;
                    if (null != insertList && (insertList != updateList))
                        tracker.AppendRange(TableOptimizationsHelper.RangeTracker, colOpt.SheetColumn, sheetRowStart, sheetRowEnd);
                }
                else
                {
                    if (null != updateList)
                        tracker.AppendRange(TableOptimizationsHelper.RangeTracker, colOpt.SheetColumn, sheetRowStart, sheetRowEnd);
                }
            }

            // All selected columns are joined into one range so that DeleteValidation runs once.
            ExcelRange rangeToClearConstraint = tracker.GetRange(TableOptimizationsHelper.RangeTracker, m_sheet);
            if (null != rangeToClearConstraint)
                rangeToClearConstraint.DeleteValidation();
        }

        /// <summary>
        /// We have built them up in order to style them, lock/unlock them, and apply the list constraints.
        /// If we do actual sorting, de-sorting, etc. then we must clear those lists.
        /// </summary>
        public void ClearRangeTrackers()
        {
            // With the fields null, the lazy properties start new, empty trackers on the next
            // append.
            m_styleRanges = null;
            m_lockedRanges = null;
            m_listRanges = null;
        }

        /// <summary>
        /// Should only be applied to pick-lists, not to lovs.
        /// </summary>
        public void ConstrainLists()
        {
            if (null == m_listRanges)
                return; // no pick-lists to constrain
            string[] keys = m_listRanges.Keys;
            foreach (string key in keys)
            {
                // Each key is a named range name, so the cells gathered under it are restricted to
                // the list held in that named range.
                ExcelRange range = m_listRanges.GetRange(key, m_sheet);
                if (null != range)
                    range.ConstrainListToNamedRange(key);
            }
        }

        /// <summary>
        /// Returns null if the List component has no content.
        /// If we have cached a range name for it, just return that.
        /// </summary>
        /// <param name="rtList"></param>
        /// <returns></returns>
        public string GetListRangeName(RTList rtList)
        {
            // Two lookups: list to range name, then range name to whether its named range exists;
            // LOV cache items are fetched only on a miss in either map.
            string rangeName = null;
            // if LOV depends on another LOV - don't cache -  must evaluate in every row - should be a rare occasion
            bool dependLovPerRow = (null != rtList.DependsOnLov) && (rtList.DependsOnLov.Owner is RTColumn);
            omapi.ExcelNamedRange namedRange = null;
            LovCacheItem item = null;
            // A list that depends on an LOV owned by a column is looked up on every call, since
            // its values can differ per row; all other lists hit the LOV cache once and reuse the
            // stored name.
            if (dependLovPerRow || !MapListToNamedRange.TryGetValue(rtList, out rangeName))
            {
                item = m_table.m_diSheet.UIController.LovCache.GetLovCacheItem(rtList, m_offlineMode);
                rangeName = item.RangeName;
                if (!dependLovPerRow)
                    MapListToNamedRange[rtList] = rangeName;
            }
            if (string.IsNullOrEmpty(rangeName))
                return null; // no name means no content, or some other reason to just skip list constraints
            
            bool valueStored;
            if (!MapNamedRanges.TryGetValue(rangeName, out valueStored))
            {
                // item is still null here when the name came from MapListToNamedRange, so it is
                // fetched only when the named range has not been checked yet.
                if (null == item)
                    item = m_table.m_diSheet.UIController.LovCache.GetLovCacheItem(rtList, m_offlineMode);
                namedRange = item.EnsureNamedRange();
                valueStored = (null != namedRange);
                // The result is stored even when it is false, so one failed EnsureNamedRange
                // disables constraints for that name until a new helper is created.
                MapNamedRanges[rangeName] = valueStored;
            }
            if (!valueStored)
            {
                // we failed to store the named range
                return null;
            }
            
            return rangeName;
        }
    }
}
