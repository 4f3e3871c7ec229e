/*
 * Supplies list-of-values cache items whose backing store is a hidden worksheet. When lookups are
 * optimized, it keeps up to twenty items keyed by RTList; otherwise it builds a new item on every
 * call. The constructor hands the sheet, the expected layout version and the version cell address
 * to the version check before any item is built. Terminate must run last: it removes each defined
 * name recorded on the sheet and then deletes the sheet.
 */
using System;
using System.Collections.Generic;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.uicomponent;

namespace oracle.adf.client.windows.excel.runtime.cache
{
    /// <summary>
    /// Cache for List-of-Values. The Backing Store is an Excel Worksheet.
    /// </summary>
    internal sealed class LovCache
    {
        /// <summary>
        /// Caps the memo map. Once twenty lists are held, a further list still gets a working item,
        /// but that item is not stored, so every later call rebuilds it.
        /// </summary>
        private const int MaxCacheItems = 20;
        private const string CurrentWorksheetVersion = "3";
        private const string WorksheetVersionCellAddr = "$A$1";
        /// <summary>
        /// Switches GetLovCacheItem between building a new item on each call and reusing memoized
        /// items.
        /// </summary>
        private bool m_optimizeLookup;
        private Dictionary<RTList, LovCacheItem> m_mapLovCacheItems;
        /// <summary>
        /// The Terminate method clears this map, but nothing in this class fills it.
        /// </summary>
        private Dictionary<string, bool> m_mapLovNames = new Dictionary<string, bool>();
        private ExcelWorksheet m_sheet;

        public LovCache(ExcelWorksheet sheet)
        {
            m_sheet = sheet;
            TempExcelUtils.CheckWorkSheetVersionAndClear(
                m_sheet, CurrentWorksheetVersion, WorksheetVersionCellAddr);
        }

        internal Dictionary<string, bool> MapLovNames
        {
            get
            {
                return m_mapLovNames;
            }
        }

        public bool OptimizeLookup
        {
            get
            {
                return m_optimizeLookup;
            }
            set
            {
                if (m_optimizeLookup == value)
                {
                    return;
                }
                m_optimizeLookup = value;
                // Dropping the map on every real change of mode discards items memoized under the
                // previous setting. The next optimized lookup then starts from an empty map.
                m_mapLovCacheItems = null;
            }
        }

        public LovCacheItem GetLovCacheItem(RTList rtList, bool fromCache)
        {
            // A caller asking for non-cached data, or running with optimization off, always gets a
            // new item that is never memoized.
            if (!fromCache || !m_optimizeLookup)
            {
                return (new LovCacheItem(this, rtList, m_sheet, fromCache));
            }

            if (m_mapLovCacheItems == null)
            {
                // The map is created lazily with capacity for the cap, so the first optimized call
                // skips the lookup and goes straight to building and storing an item.
                m_mapLovCacheItems = new Dictionary<RTList, LovCacheItem>(MaxCacheItems);
            }
            else if (m_mapLovCacheItems.ContainsKey(rtList))
            {
                return (m_mapLovCacheItems[rtList]);
            }

            LovCacheItem lovCacheItem = new LovCacheItem(this, rtList, m_sheet, fromCache);

            // Example: with twenty lists already stored, a twenty-first distinct list is returned
            // here but not added. Only the first twenty distinct lists are ever reused.
            if (m_mapLovCacheItems.Count < MaxCacheItems)
            {
                m_mapLovCacheItems.Add(rtList, lovCacheItem);
            }

            return (lovCacheItem);
        }


        public void Terminate()
        {
            m_mapLovNames.Clear();

            ExcelRangeArea usedRng = m_sheet.GetUsedRange();
            int iLastRow = usedRng.SheetExtentRow;

            // The sheet is scanned only when its used range reaches row 2 or beyond, because row 1
            // holds the version cell.
            if (2 <= iLastRow)
            {
                ExcelWorkbook wb = m_sheet.Workbook;
                ExcelRange range = m_sheet.GetRange(2, 1, iLastRow, 1);
                ExcelRangeReader reader = new ExcelRangeReader(range);

                // Reads column 1 on every second row, starting at row 2 and stopping below the
                // last used row. Example: if the last used row is 7, rows 2, 4 and 6 are read.
                for (int iRow = 2; iRow < iLastRow; iRow += 2)
                {
                    reader.CurrentSheetRowIndex = iRow;
                    string lovName = reader.GetColumnValue(0) as string;

                    if (!String.IsNullOrEmpty(lovName))
                    {
                        // Each non-empty name found is removed from the workbook's defined names
                        // before the sheet that lists the names is deleted.
                        wb.DeleteNamedRange(lovName);
                    }
                }
            }

            if (m_sheet != null)
            {
                m_sheet.Delete();
            }
        }

        /// <summary>
        /// Returns an empty string when the workbook has no "_ADFDI_LOV" sheet. Otherwise it
        /// returns whatever version is stored in the version cell.
        /// </summary>
        public static string GetLayoutVersion(ExcelWorkbook workbook)
        {
            ExcelWorksheet worksheet = workbook.GetWorksheetByName("_ADFDI_LOV");
            if (worksheet == null)
            {
                return(String.Empty);
            }

            return (TempExcelUtils.GetWorksheetVersion(worksheet, WorksheetVersionCellAddr));
        }
    }
}
