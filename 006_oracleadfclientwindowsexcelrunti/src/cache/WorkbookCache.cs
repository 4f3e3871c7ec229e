/*
 * Stores add-in metadata as one row per item on a hidden worksheet. Column 1 holds a type tag, and
 * the later columns hold data that depends on that tag. Row 1 carries the layout version, and
 * items start at row 2. Lookups either scan rows one by one from row 2 to the last used row,
 * skipping rows with a different or empty tag, or read the whole tag column in one call. New items
 * are always appended just below the last used row. Bundles are stored as split serialized XML,
 * and event lists as comma-joined text. Sheet-level and workbook-level time-zone rows are handed
 * to item wrappers that own their own columns.
 */
using System;
using System.Collections.Generic;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.om.api;

namespace oracle.adf.client.windows.excel.runtime.cache
{
    /// <summary>
    /// Cache for Worksheet. The Backing Store is another Excel Worksheet.
    /// </summary>
    internal sealed class WorkbookCache
    {
        private ExcelWorksheet m_sheet;
        private const string CurrentWorksheetVersion = "3";
        private const string WorksheetVersionCellAddr = "$A$1";
        private const string FormulaEvalCellAddr = "$B$1";
        private const int RowHeader = 1;
        private const int RowFirstItem = 2;
        /// <summary>
        /// Column constants are 1-based sheet columns. The row-range indexer is 0-based, so each
        /// use subtracts one.
        /// </summary>
        private const int ColumnDataType = 1;

        // columns used for Resource Bundle Metadata
        private const int ColumnResourceBundleAlias = 2;
        private const int ColumnResourceBundleData = 3;

        // columns used for Event Metadata
        private const int ColumnEventWorksheet = 2;
        private const int ColumnEventNames = 3;
        /// <summary>
        /// String.Split needs the separator as an array. The const it refers to is fixed at compile
        /// time, so the order of declaration does not matter.
        /// </summary>
        private static readonly string[] EventNameSeparatorArray = { EventNameSeparator };
        private const string EventNameSeparator = ",";

        // types of workbook cache items
        private const string DataTypeWorksheet = "Worksheet_Data";
        private const string DataTypeResourceBundle = "ResourceBundle_Data";
        private const string DataTypeEvent = "Event_Data";
        private const string DataTypeWorkbookTimeZone = "Workbook_TimeZone_Data";
        private const string DataTypeWorksheetTimeZone = "Worksheet_TimeZone_Data";

        internal WorkbookCache(ExcelWorksheet sheet)
        {
            m_sheet = sheet;
            TempExcelUtils.CheckWorkSheetVersionAndClear(
                m_sheet, CurrentWorksheetVersion, WorksheetVersionCellAddr);
        }

        /// <summary>
        /// Scans the Worksheet_Data rows and compares the sheet name each row stores with
        /// worksheet.Name, case-sensitively. The first match is returned. With no match, a new row
        /// is tagged and initialized for the worksheet, so every call returns an entry. Each call
        /// builds a new wrapper around the row.
        /// </summary>
        public DIWorksheetCache GetWorksheetCache(ExcelWorksheet worksheet)
        {
            ExcelRangeArea usedRng = m_sheet.GetUsedRange();
            int iLastRow = usedRng.SheetExtentRow;

            for (int iRow = RowFirstItem; iRow <= iLastRow; iRow++)
            {
                ExcelRange wsMDRng = m_sheet.GetRowRange(iRow);
                string strDataType = GetCachedDataType(wsMDRng);

                if (String.IsNullOrEmpty(strDataType) ||
                    !strDataType.Equals(DataTypeWorksheet))
                {
                    continue;
                }

                DIWorksheetCache diWsCache = new DIWorksheetCache(wsMDRng);
                string strSheetName = worksheet.Name;

                if (strSheetName.Equals(diWsCache.SheetName))
                {
                    return (diWsCache);
                }
            }

            // Same placement as GetNewCacheRow: the row just below the last used row.
            ExcelRange newWsMDRng = m_sheet.GetRowRange(iLastRow + 1);
            SetCachedDataType(newWsMDRng, DataTypeWorksheet);

            DIWorksheetCache newDIWsCache = new DIWorksheetCache(newWsMDRng);
            newDIWsCache.InitCacheEntry(worksheet);
            return (newDIWsCache);
        }

        public void Terminate()
        {
            if (m_sheet != null)
            {
                m_sheet.Delete();
            }
        }

        public static string GetLayoutVersion(ExcelWorkbook workbook)
        {
            ExcelWorksheet worksheet = workbook.
                GetWorksheetByName("_ADFDI_WorkbookData");
            if (worksheet == null)
            {
                return (String.Empty);
            }

            return (TempExcelUtils.GetWorksheetVersion(worksheet, WorksheetVersionCellAddr));
        }

        private ExcelRange GetResourceBundleMetadataRow(string alias)
        {
            ExcelRangeArea usedRng = m_sheet.GetUsedRange();
            int iLastRow = usedRng.SheetExtentRow;

            for (int iRow = RowFirstItem; iRow <= iLastRow; iRow++)
            {
                ExcelRange currRng = m_sheet.GetRowRange(iRow);
                string strDataType = GetCachedDataType(currRng);

                if (String.IsNullOrEmpty(strDataType) ||
                    !strDataType.Equals(DataTypeResourceBundle))
                {
                    continue;
                }

                // The alias in column 2 is compared case-sensitively as text. The first row that
                // matches wins.
                ExcelRange aliasCellRng = currRng[0, ColumnResourceBundleAlias - 1];
                if (aliasCellRng != null && aliasCellRng.Value2 != null &&
                    aliasCellRng.Value2.ToString().Equals(alias))
                {
                    return (currRng);
                }
            }

            return (null);
        }

        private ExcelRange AppendResourceBundleMetadataRow(string alias)
        {
            ExcelRange newMDRow = GetNewCacheRow(DataTypeResourceBundle);

            // remember this alias in column 2
            ExcelRange aliasCell = newMDRow[0, ColumnResourceBundleAlias - 1];
            aliasCell.Value2 = alias;

            return (newMDRow);
        }

        /// <summary>
        /// Returns false, with bundle left null, when no row has the alias, when the joined text is
        /// null, or when the text does not deserialize to NameValuePairsXml. Otherwise Ids[i] is
        /// paired with Values[i]. A repeated id keeps the later value.
        /// </summary>
        public bool FindResourceBundle(string alias,
                out Dictionary<string, string> bundle)
        {
            bundle = null;
            ExcelRange bundleRow = GetResourceBundleMetadataRow(alias);

            if (bundleRow == null)
            {
                return (false);
            }

            // read the bundle data
            string serializedBundle =
                TempExcelUtils.JoinString(bundleRow[0, ColumnResourceBundleData - 1]);

            if (serializedBundle == null)
            {
                return (false);
            }

            NameValuePairsXml nvaluePairs = XmlHelper.
                DeserializeXmlFragment(serializedBundle, typeof(NameValuePairsXml))
                as NameValuePairsXml;

            if (nvaluePairs == null)
            {
                return (false);
            }

            bundle = new Dictionary<string, string>();

            for (int nPair = 0; (nPair < nvaluePairs.Ids.Length); nPair++)
            {
                bundle[nvaluePairs.Ids[nPair]] = nvaluePairs.Values[nPair];
            }

            return (true);
        }

        public void CacheResourceBundle(string alias,
                Dictionary<string, string> bundle)
        {
            // reuse the row if it already exists
            ExcelRange bundleRow = GetResourceBundleMetadataRow(alias);

            if (bundleRow == null)
            {
                bundleRow = AppendResourceBundleMetadataRow(alias);
            }
            else
            {
                // Clearing the whole row also wipes the type tag and the alias. That is why both
                // are written back before the new bundle data is stored.
                bundleRow.Clear();
                SetCachedDataType(bundleRow, DataTypeResourceBundle);

                // remember this alias in column 2
                ExcelRange aliasCell = bundleRow[0, ColumnResourceBundleAlias - 1];
                aliasCell.Value2 = alias;
            }

            // remember the bundle data in column 3
            ExcelRange bundleCell = bundleRow[0, ColumnResourceBundleData - 1];

            // If the data cell cannot be obtained, the row keeps its tag and alias but has no
            // data. FindResourceBundle then returns false for this alias.
            if (bundleCell == null)
            {
                return;
            }

            // serialize the bundle data and store it in column 3
            List<string> ids = new List<string>();
            List<string> vals = new List<string>();

            // Keys and values are collected in the same pass, so index i in both arrays belongs to
            // one entry. FindResourceBundle depends on this when it rebuilds the dictionary.
            System.Collections.IDictionaryEnumerator enumerator = bundle.GetEnumerator();
            enumerator.Reset();
            while (enumerator.MoveNext())
            {
                ids.Add(enumerator.Key as string);
                vals.Add(enumerator.Value as string);
            }

            NameValuePairsXml nvaluePairs = new NameValuePairsXml();
            nvaluePairs.Ids = ids.ToArray();
            nvaluePairs.Values = vals.ToArray();

            string serializedBundle =
                XmlHelper.SerializeXmlFragment(nvaluePairs);
            // 32767 is Excel's per-cell character limit, so a long serialized bundle is spread
            // across successive cells, starting at the data cell.
            TempExcelUtils.SplitString(serializedBundle, bundleCell,
                ExcelRange.MaxCellValueSize);
        }

        /// <summary>
        /// Finds or creates one Event_Data row per worksheet. Column 2 holds a range-reference
        /// formula for the sheet, and column 3 holds the comma-joined event names. Calling it twice
        /// with the same event leaves the cell unchanged.
        /// </summary>
        public void CacheEvent(ExcelWorksheet worksheet, string eventName)
        {
            // Look for already existing row
            ExcelRange eventRow = FindEventRow(worksheet.Name);
            if (eventRow == null)
            {
                // need to cache this worksheet and remember its Range

                // Get new row
                eventRow = GetNewCacheRow(DataTypeEvent);

                // remember this worksheet name in column 2
                string strRangeRefFormula = worksheet.CreateRangeRefFormula();
                // The literal indices 1 and 2 used here and in FindEventRow are
                // ColumnEventWorksheet and ColumnEventNames, each minus one.
                ExcelRange cell = eventRow[0, 1];
                // The sheet is recorded as a formula, not as plain text. FindEventRow recovers the
                // name by parsing this formula.
                cell.CellFormula = strRangeRefFormula;
            }

            // Add eventName unless already there
            AddEvent(eventRow[0, 2], eventName);
        }

        public bool IsEventCached(ExcelWorksheet worksheet, string eventName)
        {
            // Look for already existing row
            ExcelRange eventRow = FindEventRow(worksheet.Name);
            if (eventRow == null)
            {
                // worksheet not already tracked
                return (false);
            }

            // Get list of events for this worksheet
            List<string> events = GetEvents(eventRow[0, 2]);
            // The stored names are compared with eventName case-sensitively. A row with an empty
            // events cell reports false.
            return (events != null ? events.Contains(eventName) : false);
        }

        private ExcelRange FindEventRow(string worksheetName)
        {
            ExcelRangeArea usedRng = m_sheet.GetUsedRange();
            int iLastRow = usedRng.SheetExtentRow;

            for (int iRow = RowFirstItem; iRow <= iLastRow; iRow++)
            {
                ExcelRange currRng = m_sheet.GetRowRange(iRow);
                string strDataType = GetCachedDataType(currRng);

                if (String.IsNullOrEmpty(strDataType) ||
                    !strDataType.Equals(DataTypeEvent))
                {
                    continue;
                }

                ExcelRange rngMetadata = currRng[0, 1];

                if (rngMetadata != null)
                {
                    string strRangeRefFormula = rngMetadata.CellFormula;

                    if (!String.IsNullOrEmpty(strRangeRefFormula))
                    {
                        string strWorksheetName;
                        string strRefersTo;
                        ExcelRangeStringUtils.ParseRangeRefFormula(
                            strRangeRefFormula, out strWorksheetName, out strRefersTo);

                        // Sheet names match here regardless of case. GetWorksheetCache, by
                        // contrast, compares names case-sensitively.
                        if (worksheetName.Equals(
                            strWorksheetName, StringComparison.OrdinalIgnoreCase))
                        {
                            return (currRng);
                        }
                    }
                }
            }

            return (null);
        }

        /// <summary>
        /// Example: if the cell holds "Open,Activate", adding "Activate" writes nothing, while
        /// adding "Change" writes "Open,Activate,Change". An empty cell becomes just the new name.
        /// </summary>
        private void AddEvent(ExcelRange cell, string eventName)
        {
            List<string> events = GetEvents(cell);
            if (events == null)
            {
                events = new List<string>();
                events.Add(eventName);
                SetEvents(cell, events);
                return;
            }

            if (!events.Contains(eventName))
            {
                events.Add(eventName);
                SetEvents(cell, events);
            }
        }

        private List<string> GetEvents(ExcelRange cell)
        {
            if (cell == null || cell.Value2 == null)
            {
                return null;
            }

            string eventsStr = cell.Value2.ToString();
            if (String.IsNullOrEmpty(eventsStr))
            {
                return null;
            }

            // RemoveEmptyEntries drops the pieces made by doubled, leading or trailing commas. A
            // cell holding only commas therefore yields null, the same result as an empty cell.
            string[] eventsArr = eventsStr.Split(
                EventNameSeparatorArray, StringSplitOptions.RemoveEmptyEntries);

            if (eventsArr == null || eventsArr.Length == 0)
            {
                return null;
            }

            List<string> events = new List<string>(eventsArr);
            return events;
        }

        private void SetEvents(ExcelRange cell, List<string> events)
        {
            if (cell == null || events == null)
            {
                return;
            }
            // Event names must not contain the separator, because GetEvents would split such a
            // name into two on read.
            cell.Value2 = String.Join(EventNameSeparator, events.ToArray());
        }

        /// <summary>
        /// Searches already existing cache items for the workbook time zone
        /// item and returns it, otherwise null.
        /// </summary>
        /// <returns>cache item</returns>
        internal WorkbookTzCacheItem FindWorkbookTzCacheItem()
        {
            // The workbook time-zone item must be unique: no row gives null, one row gives a
            // wrapped item, and more than one row throws.
            List<int> items = FindCacheItemRowIndices(DataTypeWorkbookTimeZone);
            int count = items.Count;

            if (count == 0)
            {
                return (null);
            }
            if (count == 1)
            {
                ExcelRange cacheRow = m_sheet.GetRowRange(items[0]);
                WorkbookTzCacheItem item = new WorkbookTzCacheItem(cacheRow);
                return (item);
            }

            throw new AdfdiException("found multiple cache items for: " +
                DataTypeWorkbookTimeZone);
        }

        /// <summary>
        /// Appends a row without checking for an existing one. Callers should call
        /// FindWorkbookTzCacheItem first, because a second row makes every later Find throw.
        /// </summary>
        internal WorkbookTzCacheItem CreateWorkbookTzCacheItem()
        {
            ExcelRange cacheRow = GetNewCacheRow(DataTypeWorkbookTimeZone);
            WorkbookTzCacheItem item = new WorkbookTzCacheItem(cacheRow);
            return (item);
        }

        /// <summary>
        /// Returns the first time-zone row whose linked worksheet matches by name. A sheet with no
        /// such row gives null.
        /// </summary>
        internal WorksheetTzCacheItem FindWorksheetTzCacheItem(ExcelWorksheet worksheet)
        {
            ExcelRange cacheRow = FindFirstWorksheetItemRow(DataTypeWorksheetTimeZone, worksheet);
            if (cacheRow == null)
            {
                return (null);
            }

            WorksheetTzCacheItem item = new WorksheetTzCacheItem(cacheRow);
            return (item);
        }

        internal WorksheetTzCacheItem CreateWorksheetTzCacheItem(ExcelWorksheet worksheet)
        {
            ExcelRange cacheRow = GetNewCacheRow(DataTypeWorksheetTimeZone);
            WorksheetTzCacheItem item = new WorksheetTzCacheItem(cacheRow);
            // Link ties the new row to the worksheet, which is what FindFirstWorksheetItemRow
            // later matches by name.
            item.Link(worksheet);
            return (item);
        }

        /// <summary>
        /// Tags the row just below the last used row and returns it. Example: if rows up to 5 are
        /// in use, the new item occupies row 6.
        /// </summary>
        private ExcelRange GetNewCacheRow(string dataType)
        {
            ExcelRangeArea usedRng = m_sheet.GetUsedRange();
            int iLastRow = usedRng.SheetExtentRow;

            int newRowIndex = iLastRow + 1;
            ExcelRange mdRow = m_sheet.GetRowRange(newRowIndex);

            // mark the row, with a dataType
            SetCachedDataType(mdRow, dataType);
            return (mdRow);
        }

        /// <summary>
        /// Returns null when the type cell is missing or empty. The row-scanning lookups treat null
        /// as not matching and skip that row.
        /// </summary>
        private static string GetCachedDataType(ExcelRange mdRow)
        {
            ExcelRange cell = mdRow[0, ColumnDataType - 1];
            if (cell == null || cell.Value2 == null)
            {
                return (null);
            }

            return (cell.Value2.ToString());
        }

        /// <summary>
        /// If the type cell cannot be obtained, the row is silently left untagged.
        /// </summary>
        private static void SetCachedDataType(ExcelRange mdRow, string dataType)
        {
            ExcelRange cell = mdRow[0, ColumnDataType - 1];
            if (cell == null)
            {
                return;
            }
            cell.Value2 = dataType;
        }

        /// <summary>
        /// Returns an array of indicies of cache items found in cache sheet,
        /// having given types.
        /// </summary>
        /// <param name="cacheItemType">cache item type</param>
        /// <returns>cache items</returns>
        private List<int> FindCacheItemRowIndices(string cacheItemType)
        {
            // Reads the whole type column in one call. Entry n maps to sheet row RowFirstItem + n,
            // so n = 3 is row 5. Unlike the row-scanning lookups, any blank or non-text type cell
            // here throws "workbook cache corrupt".
            object[] types = GetCacheItemsColumn(ColumnDataType);
            List<int> items = new List<int>();
            int count = types.Length;
            int row0 = RowFirstItem;

            for (int n = 0; n < count; n++)
            {
                string type = types[n] as string;
                if (type == null)
                {
                    throw new AdfdiException("workbook cache corrupt");
                }

                if (cacheItemType.Equals(type))
                {
                    items.Add(row0 + n);
                }
            }

            return (items);
        }

        /// <summary>
        /// Returns cache item values for a given column, as 1D array.
        /// </summary>
        /// <param name="iCol">column</param>
        /// <returns>column values</returns>
        private object[] GetCacheItemsColumn(int iCol)
        {
            ExcelRangeArea usedRng = m_sheet.GetUsedRange();
            int iLastRow = usedRng.SheetExtentRow;

            // With no rows below the version row, an empty array is returned, so the callers find
            // nothing.
            if (iLastRow < RowFirstItem)
            {
                return (new object[0]);
            }

            ExcelRange col = m_sheet.GetRange(RowFirstItem, iCol, iLastRow, iCol);
            object[] vals = col.Get1dValues();
            return (vals);
        }

        /// <summary>
        /// Tries to find a cache item row matcing given type and worksheet.
        /// Returns null if none found.
        /// </summary>
        /// <param name="cacheItemType">cache item type</param>
        /// <param name="worksheet">worksheet</param>
        /// <returns>cache item</returns>
        private ExcelRange FindFirstWorksheetItemRow(string cacheItemType,
            ExcelWorksheet worksheet)
        {
            List<int> items = FindCacheItemRowIndices(cacheItemType);
            int count = items.Count;

            if (count == 0)
            {
                return (null);
            }

            string wsName = worksheet.Name;
            // Rows are checked in sheet order, and the first row that matches the name is
            // returned. Any later duplicates are ignored.
            foreach (int row1 in items)
            {
                ExcelRange itemRow = m_sheet.GetRowRange(row1);
                WorksheetLinkedCacheItem item = new WorksheetLinkedCacheItem(itemRow);
                if (item.Matches(wsName))
                {
                    return (itemRow);
                }
            }

            return (null);
        }

    }  // class WorkbookCache
}
