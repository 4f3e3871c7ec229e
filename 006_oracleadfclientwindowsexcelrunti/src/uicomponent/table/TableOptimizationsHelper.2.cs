using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime;
using oracle.adf.client.windows.excel.runtime.cache;

namespace oracle.adf.client.windows.excel.runtime.uicomponent.table
{

    /// <summary>
    /// Tracks and applies styles, locked state and list constraints for table ranges
    /// </summary>
    sealed internal class TableOptimizationsHelper : TableHelper
    {
        public TableOptimizationsHelper(RTBaseTable baseTable, int size) : base(baseTable)
        {
            m_columnOptimizations = new ColumnOptimization[size];
        }


		/// <summary>
		/// Cells from a column that may have data changed
		/// </summary>
        public ColumnOptimization[] ColumnOptimizations
        {
            get { return m_columnOptimizations; }
        }


        public bool OfflineMode
        {
            get { return m_offlineMode; }
            set
            {
                m_offlineMode = value;
                foreach (var columnOptimization in m_columnOptimizations)
                {
                    if (columnOptimization != null)
                        columnOptimization.UseOfflineExpressionEvaluation = (value);
                }
            }
        }

        public bool ApplyStylesWithBorder { set; get; }

        private ExcelRangeTracker ListRangeTracker
        {
            get
            {
                if (m_listRanges == null)
                {
                    m_listRanges = new ExcelRangeTracker(ExcelRangeTracker.RangeType.AabsoluteColumn);
                }
                return m_listRanges;
            }
        }


        private Dictionary<RTList, string> MapListToNamedRange
        {
            get
            {
                if (m_mapListToNamedRange == null)
                    m_mapListToNamedRange = new Dictionary<RTList, string>();
                return m_mapListToNamedRange;
            }
        }

        private Dictionary<string, bool> MapNamedRanges
        {
            get
            {
                if (m_mapNamedRanges == null)
                    m_mapNamedRanges = new Dictionary<string, bool>();
                return m_mapNamedRanges;
            }
        }

        private ExcelRangeTracker StyleRangeTracker
        {
            get
            {
                if (m_styleRanges == null)
                {
                    m_styleRanges = new ExcelRangeTracker(ExcelRangeTracker.RangeType.AabsoluteColumn);
                }

                return m_styleRanges;
            }
        }


        private ExcelRangeTracker LockedRangeTracker
        {
            get
            {
                if (m_lockedRanges == null)
                {
                    m_lockedRanges = new ExcelRangeTracker(ExcelRangeTracker.RangeType.AabsoluteColumn);
                }

                return m_lockedRanges;
            }
        }


        /// <summary>
        /// Get a range spanning an entire column range
        /// </summary>
        public static ExcelRange GetColumnRange(ExcelWorksheet sheet, int sheetColumn, int sheetRowStart, int numRows)
        {
            return sheet.GetRange(sheetRowStart, sheetColumn, sheetRowStart + (numRows - 1), sheetColumn);
        }

        public void AppendListCell(RTList rtList, int sheetRow, int sheetColumn)
        {
            AppendListRange(rtList, sheetColumn, sheetRow, sheetRow);
        }

        /// <summary>
        /// When cells are used for list shortcut syntax that binds control hints they can trigger a call to set data using
        /// a list accessor indef and the cell value being modified.
        /// </summary>
        public void AppendListRange(RTList rtList, int sheetColumn, int sheetRowStart, int sheetRowEnd)
        {
            string name = GetListRangeName(rtList);
            if (!string.IsNullOrEmpty(name))
            {
                ListRangeTracker.AppendRange(name, sheetColumn, sheetRowStart, sheetRowEnd);
            }
        }

        public void AppendStyleCell(string styleName, int sheetRow, int sheetColumn)
        {
            AppendStyleRange(styleName, sheetColumn, sheetRow, sheetRow);
        }

        //When cells are used for typed styles that control styling a call to calculate style for that cell
        //must be evaluated. The cell data is unimportant so it does not need to be passed in here.
        public void AppendStyleRange(string styleName, int sheetColumn, int sheetRowStart, int sheetRowEnd)
        {
            if (string.IsNullOrEmpty(styleName) && ApplyStylesWithBorder)
                styleName = StyleNameUnknown;
            else if (string.IsNullOrEmpty(styleName) || !Worksheet.Workbook.IsValidStyle(styleName))
                return;

            StyleRangeTracker.AppendRange(styleName, sheetColumn, sheetRowStart, sheetRowEnd);
        }


        public void ApplyStylesAndLocked()
        {
            ApplyStyles();
            ApplyLocked();
        }


        private void ApplyStyles()
        {
            if (m_styleRanges == null)
                return;

            var names = StyleRangeTracker.Keys;
            foreach (string name in names)
            {
                var range = StyleRangeTracker.GetRange(name, Worksheet);
                if (range != null)
                {
                    if (ApplyStylesWithBorder)
                        range.ApplyStyleWithBorders(name.Equals(StyleNameUnknown) ? null : name);
                    else
                        range.ApplyStyle(name);
                }
            }
        }

        private void ApplyLocked()
        {
            if (m_lockedRanges == null)
                return;

            var range = LockedRangeTracker.GetRange(LockedRange, Worksheet);
            if (range != null)
            {
                range.Locked = (true);
            }
            range = LockedRangeTracker.GetRange(UnlockedRange, Worksheet);
            if (range != null)
            {
                range.Locked = (false);
            }
        }

        public void AppendLockedCell(bool locked, int sheetRow, int sheetColumn)
        {
            AppendLockedRange(locked, sheetColumn, sheetRow, sheetRow);
        }

        public void AppendLockedRange(bool locked, int sheetColumn, int sheetRowStart, int sheetRowEnd)
        {
            LockedRangeTracker.AppendRange(locked ? LockedRange : UnlockedRange, sheetColumn, sheetRowStart, sheetRowEnd);
        }

        /// <summary>
        /// Clear the constraint on entire ranges that have been assocated with a list. Call this if you are going to paint over a range that has a data validation too
        /// The RangeTracker needs to know:
        /// 1) the table to see what operation is happening and 
        /// 2) the cell ranges that apply to data validation.
        /// First the operation is determined. Update will always have a update list. Insert only will only use an insert list. All others will use update list
        /// then if using only an insert list they must not share the list with update before data validation is cleared.
        /// </summary>
        public void ClearTableListConstraints(RTTable rtTable, RTBaseTable.RowMode rowMode, int sheetRowStart,
                                              int sheetRowEnd)
        {
            if (rtTable == null)
                return;
            var rangeTracker = new ExcelRangeTracker(ExcelRangeTracker.RangeType.AabsoluteColumn);
            foreach (var colOpt in ColumnOptimizations)
            {
                if (colOpt == null)
                    continue;
                var col = colOpt.Column;
                var updateList = col.UpdateSubcomponent as RTList;
                bool skipRange = false;
                if (rowMode != RTBaseTable.RowMode.UpdateOnly)
                {
                    var insertList = col.InsertSubcomponent as RTList;
                    if (insertList != null && insertList != updateList)
                    {
                        rangeTracker.AppendRange(RangeTracker, colOpt.SheetColumn, sheetRowStart, sheetRowEnd);
                        skipRange = true;
                    }
                }

                if (!skipRange && (rowMode != RTBaseTable.RowMode.InsertOnly && updateList != null))
                {
                    rangeTracker.AppendRange(RangeTracker, colOpt.SheetColumn, sheetRowStart, sheetRowEnd);
                }
            }

            var range = rangeTracker.GetRange(RangeTracker, Worksheet);
            if (range != null)
            {
                range.DeleteValidation();
            }
        }


        public void ClearRangeTrackers()
        {
            m_styleRanges = null;
            m_lockedRanges = null;
            m_listRanges = null;
        }

        public void ConstrainLists()
        {
            if (m_listRanges == null)
            {
                return;
            }
            foreach (string name in m_listRanges.Keys)
            {
                var range = m_listRanges.GetRange(name, Worksheet);
                if (range != null)
                {
                    range.ConstrainListToNamedRange(name);
                }
            }
        }

        public string GetListRangeName(RTList rtList)
        {
            bool shortCutList = rtList.DependsOnLov != null && rtList.DependsOnLov.Owner is RTColumn;
            string rangeName;
            LovCacheItem lovCacheItem = null;

            if (shortCutList || !MapListToNamedRange.TryGetValue(rtList, out rangeName))
            {
                lovCacheItem = RuntimeWorksheet.Controller.CacheManager.LovCache.GetLovCacheItem(rtList, m_offlineMode);
                rangeName = lovCacheItem.RangeName;
                if (!shortCutList)
                    MapListToNamedRange[rtList] = rangeName;
            }

            if (string.IsNullOrEmpty(rangeName))
                return null;

            bool mapped;
            if (!MapNamedRanges.TryGetValue(rangeName, out mapped))
            {
                if (lovCacheItem == null)
                    lovCacheItem = RuntimeWorksheet.Controller.CacheManager.LovCache.GetLovCacheItem(rtList, m_offlineMode);
                mapped = lovCacheItem.EnsureNamedRange() != null;
                MapNamedRanges[rangeName] = mapped;
            }
            if (!mapped)
                return null;

            return rangeName;
        }


        private ColumnOptimization[] m_columnOptimizations;
        private ExcelRangeTracker m_styleRanges;
        private ExcelRangeTracker m_lockedRanges;

        private Dictionary<RTList, string> m_mapListToNamedRange;
        private Dictionary<string, bool> m_mapNamedRanges;
        private ExcelRangeTracker m_listRanges;

        private bool m_offlineMode;

        private const string RangeTracker = "RangeTracker";
        private const string LockedRange = "Locked";
        private const string UnlockedRange = "Unlocked";
        private const string StyleNameUnknown = "_adfdi_unevaluated_style_";
    }
}
