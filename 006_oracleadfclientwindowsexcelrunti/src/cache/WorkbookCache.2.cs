using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;

using oracle.adf.client.windows.common;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.om.api;

namespace oracle.adf.client.windows.excel.runtime.cache
{
    /// <summary>
    /// Implements the workbook cache in a worksheet in the workbook.
    /// </summary>
    /// <remarks>
    /// The cache is designed so that multiple adf excel models can share
    /// data that is generally unique across workbooks.
    ///  
    /// The cache provides the flexibility to define new cache entry types
    /// while downlevelling gracefully without a cache version change.
    /// To support this, the cache worksheet is a column-major, variable row
    /// width worksheet. For each cache entry type, there is some set of
    /// columns that are needed to store metadata about the cache entry.
    /// Each time a cache entry of a specific type (workbook, worksheet, etc.)
    /// is needed, the inital cell is used to determine the type of cache
    /// entry to look for in the worksheet. It does not matter which column is
    /// used as the initial storage location; choosing column 1 appears to be
    /// an "obvious" choice.
    /// </remarks>
    internal sealed class WorkbookCache
    {
        /// <summary>
        /// The name of the Workbook cache.
        /// </summary>
        internal const string WorksheetName = "_ADFDI_WorkbookData";

        /// <summary>
        /// The underlying cache worksheet.
        /// </summary>
        private ExcelWorksheet m_sheet;

        /// <summary>
        /// The worksheet version.
        /// </summary>
        private const string CurrentWorksheetVersion = "3";

        /// <summary>
        /// Cell for the worksheet version.
        /// </summary>
        private const string WorksheetVersionCellAddr = "$A$1";

        /// <summary>
        /// Address of cell to store formulaEval setting.
        /// </summary>
        private const string FormulaEvalCellAddr = "$B$1";

        /// <summary>
        /// The first absolute row in the cache.
        /// </summary>
        private const int   RowHeader       = 1;

        /// <summary>
        /// The first row with cache entries.
        /// </summary>
        private const int   RowFirstItem    = 2;

        /// <summary>
        /// The presumed one-based index of the data type column.
        /// </summary>
        /// <remarks>
        /// This must not be changed!  
        /// </remarks>
        private const int   ColumnDataType  = 1;


        #region Resource Bundle 

        /// <summary>
        /// The presumed one-based index of the resource bundle alias column.
        /// </summary>
        /// <remarks>
        /// This must not be changed!  
        /// </remarks>
        private const int ColumnResourceBundleAlias  = 2;

        /// <summary>
        /// The presumed one-based index of the resource bundle data column.
        /// </summary>
        /// <remarks>
        /// This must not be changed!  
        /// </remarks>
        private const int ColumnResourceBundleData   = 3;

        #endregion Resource Bundle

        #region Event 

        /// <summary>
        /// The presumed one-based index of the worksheet event column.
        /// </summary>
        private const int ColumnEventWorksheet  = 2;

        /// <summary>
        /// The presumed one-based index of the event name column.
        /// </summary>
        private const int ColumnEventNames      = 3;
        private const string EventNameSeparator = ",";
        private static readonly string[] EventNameSeparatorArray = { EventNameSeparator };

        #endregion Event
        #region CachedDataTypes
        /// <summary>
        /// Cached data type identifier for worksheets.
        /// </summary>
        private const string DataTypeWorksheet              = "Worksheet_Data";
        /// <summary>
        /// Cached data type identifier for resource bundles.
        /// </summary>
        private const string DataTypeResourceBundle         = "ResourceBundle_Data";
        /// <summary>
        /// Cached data type identifier for events.
        /// </summary>
        private const string DataTypeEvent                  = "Event_Data";
        /// <summary>
        /// Cached data type identifier for workbook time zone.
        /// </summary>
        private const string DataTypeWorkbookTimeZone       = "Workbook_TimeZone_Data";
        /// <summary>
        /// Cached data type identifier for worksheet time zone.
        /// </summary>
        private const string DataTypeWorksheetTimeZone      = "Worksheet_TimeZone_Data";
        /// <summary>
        /// Cached data type identifier for worksheet status.
        /// </summary>
        private const string DataTypeWorksheetStatus        = "Worksheet_Status_Data";

        #endregion CachedDataTypes

        #region WorkbookCache

        /// <summary>
        /// Creates the workbook cache on the specified workbook.
        /// </summary>
        /// <param name="workbook">The host excel workbook.</param>
        /// <param name="veryHideSpecialSheets">
        /// <c>true</c> to set the the metadata cache worksheet to very hidden.
        /// </param>
        internal WorkbookCache(ExcelWorkbook workbook, bool veryHideSpecialSheets)
        {
            m_sheet = workbook.FindOrCreateHiddenWorksheet(WorkbookCache.WorksheetName, veryHideSpecialSheets);
            VersionedWorksheet.CheckWorksheetVersionAndClear(m_sheet, 
                CurrentWorksheetVersion, WorksheetVersionCellAddr);
        }

        #endregion

        #region GetWorksheetCache

        /// <summary>
        /// Retrieves (or creates it if necessary) the worksheet cache entry
        /// for the specified worksheet.
        /// </summary>
        /// <param name="worksheet">The specified worksheet.</param>
        /// <returns>
        /// The worksheet's cache entry.
        /// </returns>
        internal RuntimeWorksheetCache GetWorksheetCache(ExcelWorksheet worksheet)
        {
            ExcelRangeArea cb = m_sheet.GetUsedRange();
            ExcelRange     mdRow;
            RuntimeWorksheetCache wc;
        
            string strSheetName = worksheet.Name;
            int    iLastRow     = cb.SheetExtentRow;

            for (int iRow = WorkbookCache.RowFirstItem; iRow <= iLastRow; iRow++)
            {
                mdRow           = m_sheet.GetRowRange(iRow);
                string strDataType    = WorkbookCache.GetCachedDataType(mdRow);
        
                if (!String.IsNullOrEmpty(strDataType) && 
                     strDataType.Equals(WorkbookCache.DataTypeWorksheet))
                {
                    wc = new RuntimeWorksheetCache(mdRow);
                    if (strSheetName.Equals(wc.SheetName))
                        return wc;
                }
            }

            // we didn't find a cache entry, so create one.
            mdRow = m_sheet.GetRowRange(iLastRow+1);
            WorkbookCache.SetCachedDataType(mdRow, WorkbookCache.DataTypeWorksheet);
            wc = new RuntimeWorksheetCache(mdRow);
            wc.InitCacheEntry(worksheet);
            return wc;
        }

        #endregion GetWorksheetCache

        #region Terminate

        /// <summary>
        /// Downlevels the workbook cache. 
        /// </summary>
        /// <remarks>
        /// This just deletes the worksheet.
        /// </remarks>
        internal void Terminate()
        {
            if (m_sheet != null)
                m_sheet.Delete();
        }

        #endregion Terminate

        #region GetLayoutVersion

        /// <summary>
        /// Determines the layout version for the specified workbook.
        /// </summary>
        /// <param name="workbook">The workbook.</param>
        /// <returns>The layout version.</returns>
        /// <remarks>
        /// The cache is considered absent if the worksheet is not present.
        /// </remarks>
        internal static string GetLayoutVersion(
            ExcelWorkbook workbook)
        {
            ExcelWorksheet sheet     = 
                workbook.GetWorksheetByName(WorkbookCache.WorksheetName);
            if (sheet == null)
                return String.Empty;
            
            return VersionedWorksheet.GetWorksheetVersion(sheet,
                WorkbookCache.WorksheetVersionCellAddr);
        }
        #endregion GetLayoutVersion

        #region Resource Bundle
        #region GetResourceBundle, AppendResourceBundle

        /// <summary>
        /// Gets the worksheet row containing the metadata for the given
        /// resource bundle.
        /// </summary>
        /// <param name="alias">The resource bundle alias.</param>
        /// <returns>
        /// The resource bundle metadata row, or <c>null</c> if not found.
        /// </returns>
        private ExcelRange GetResourceBundleMetadataRow(string alias)
        {
            int iLastRow = m_sheet.GetUsedRange().SheetExtentRow;
            for (int iRow = WorkbookCache.RowFirstItem; iRow <= iLastRow; iRow++)
            {
                ExcelRange mdRow     = m_sheet.GetRowRange(iRow);
                string     strDataType = WorkbookCache.GetCachedDataType(mdRow);
            
                if (!String.IsNullOrEmpty(strDataType) && 
                    strDataType.Equals(WorkbookCache.DataTypeResourceBundle))
                {
                    ExcelRange cell = mdRow[
                        0, WorkbookCache.ColumnResourceBundleAlias - 1];
                    if (cell != null && cell.Value2 != null &&
                        cell.Value2.ToString().Equals(alias))
                    {
                        return mdRow;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Appends the metadata row for the given resource bundle.
        /// </summary>
        /// <param name="alias">The resource bundle alias</param>
        /// <returns>The appended metadata row.</returns>
        private ExcelRange AppendResourceBundleMetadataRow(string alias)
        {
            ExcelRange resRow = GetNewCacheRow(DataTypeResourceBundle);
            resRow[
                0, WorkbookCache.ColumnResourceBundleAlias - 1].Value2 
                = alias;
            return resRow;
        }

        #endregion GetResourceBundle, AppendResourceBundle

        #region FindResourceBundle

        /// <summary>
        /// Finds the cached resource bundle for the specfied alias.
        /// </summary>
        /// <param name="alias">The resource bundle alias.</param>
        /// <param name="bundle">The returned resource bundle.</param>
        /// <returns>
        /// <c>true</c> if the resources were found in cache.
         /// </returns>
        internal bool FindResourceBundle(string alias, out Dictionary<string, string> bundle)
        {
            bundle = null;
            ExcelRange resRow = GetResourceBundleMetadataRow(alias);
            if (resRow == null)
                return false;

            string xml = TempExcelUtils.JoinString(
                resRow[0, WorkbookCache.ColumnResourceBundleData - 1]);
            if (xml == null)
                return false;

            NameValuePairsXml entry = XmlHelper.DeserializeXmlFragment(
                xml, typeof(NameValuePairsXml)) as NameValuePairsXml;
            if (entry == null)
                return false;

            bundle = new Dictionary<string, string>();
            for (int i = 0; i < entry.Ids.Length; i++)
                bundle[entry.Ids[i]] = entry.Values[i];
            return true;
        }

        #endregion FindResourceBundle

        #region CacheResourceBundle

        /// <summary>
        /// Caches the resource bundle with specified alias and entries.
        /// </summary>
        /// <param name="alias">The resource bundle alias.</param>
        /// <param name="bundle">The resource bundle to cache.</param>
        internal void CacheResourceBundle(
          string alias, Dictionary<string, string> bundle)
        {
            ExcelRange resRow = GetResourceBundleMetadataRow(alias);
            if (resRow == null)
            {
                 resRow = AppendResourceBundleMetadataRow(alias);
            }
            else
            {
                resRow.Clear();
                WorkbookCache.SetCachedDataType(
                    resRow, WorkbookCache.DataTypeResourceBundle);
                resRow[
                    0, WorkbookCache.ColumnResourceBundleAlias - 1].Value2 
                    = alias;
            }

            ExcelRange cell = resRow[
                0, WorkbookCache.ColumnResourceBundleData - 1];
            if (cell == null)
                return;
            List<string> ids = new List<string>();
            List<string> values = new List<string>();

            IDictionaryEnumerator entries = bundle.GetEnumerator();
            entries.Reset();
            while (entries.MoveNext())
            {
                ids.Add(entries.Key as string);
                values.Add(entries.Value as string);
            }
            TempExcelUtils.SplitString(
                XmlHelper.SerializeXmlFragment(new NameValuePairsXml()
                    {
                        Ids = ids.ToArray(),
                        Values = values.ToArray()
                    }),
                cell, 
                32767);
        }

        #endregion
        #endregion Resource Bundle

        #region Event
        #region CacheEvent

        /// <summary>
        /// Caches the specified event handler for the specified worksheet.
        /// </summary>
        /// <param name="worksheet">The worksheet.</param>
        /// <param name="eventName">
        /// The event type for which a handler has been defined.
        /// </param>
        internal void CacheEvent(
            ExcelWorksheet worksheet, string eventName)
        {
            // get the event row - append it if it does not exist
            ExcelRange eventMetadataRow = FindEventRow(worksheet.Name);
            if (eventMetadataRow == null)
            {
                eventMetadataRow = GetNewCacheRow(WorkbookCache.DataTypeEvent);
                string formula = worksheet.CreateRangeRefFormula();
                eventMetadataRow[0, 
                    WorkbookCache.ColumnEventWorksheet - 1].CellFormula = formula;
            }

            // add the named event
            AddEvent(eventMetadataRow[0, WorkbookCache.ColumnEventNames - 1], eventName);
        }

        #endregion CacheEvent

        #region IsEventCached

        /// <summary>
        /// Determines if an event handler has been defined for the event name
        /// and worksheet.
        /// </summary>
        /// <param name="worksheet">The worksheet.</param>
        /// <param name="eventName">The event type.</param>
        /// <returns>
        /// <c>true</c> if an event handler of the specified type exists for the worksheet.
        /// </returns>
        internal bool IsEventCached(ExcelWorksheet worksheet, string eventName)
        {
            // get the event row - if it does not exist return false
            ExcelRange eventMetadataRow = FindEventRow(worksheet.Name);
            if (eventMetadataRow == null)
                return false;

            // get the events for this worksheet
            List<string> events = GetEvents(eventMetadataRow[0, WorkbookCache.ColumnEventNames - 1]);

            return (events != null && events.Contains(eventName));
        }

        #endregion IsEventCached

        #region FindEventRow, AddEvent, GetEvents, PutEvents

        /// <summary>
        /// Finds the event metadata row for worksheetName.
        /// </summary>
        /// <returns>The event row, or null if not found.</returns>
        private ExcelRange FindEventRow(string worksheetName)
        {
            int iLastRow = m_sheet.GetUsedRange().SheetExtentRow;

            for (int iRow = WorkbookCache.RowFirstItem; iRow <= iLastRow; iRow++)
            {
                ExcelRange mdRow = m_sheet.GetRowRange(iRow);
                string     strDataType = WorkbookCache.GetCachedDataType(mdRow);
            
                if (!String.IsNullOrEmpty(strDataType) && 
                    strDataType.Equals(WorkbookCache.DataTypeEvent))
                {
                    ExcelRange cell = mdRow[
                        0, WorkbookCache.ColumnEventWorksheet - 1];
                    if (cell != null)
                    {
                        string formula = cell.CellFormula;
                        if (!String.IsNullOrEmpty(formula))
                        {
                            string strEventSheetName, strEventRange;
                            ExcelRangeStringUtils.ParseRangeRefFormula(
                                formula, out strEventSheetName, out strEventRange);

                            if (worksheetName.Equals(
                                    strEventSheetName, StringComparison.OrdinalIgnoreCase))
                            {
                                return mdRow;
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Adds the specified event name to the list of event names in the
        /// specified cell.
        /// </summary>
        /// <param name="cell">
        /// The cell containing the list of events.
        /// </param>
        /// <param name="eventName">The name of the event.</param>
        private static void AddEvent(ExcelRange cell, string eventName)
        {
            List<string> events = GetEvents(cell);

            if (events == null)
            {
                events = new List<string>();
                events.Add(eventName);
                SetEvents(cell, events);
            }
            else if (!events.Contains(eventName))
            {
                events.Add(eventName);
                SetEvents(cell, events);
            }
        }

        /// <summary>
        /// Gets a list of events from the specified cell.
        /// </summary>
        /// <param name="cell">The cell to parse.</param>
        /// <returns>A list of events or <c>null</c> if no events are specified.</returns>
        private static List<string> GetEvents(ExcelRange cell)
        {
            if (cell == null || cell.Value2 == null)
                return null;

            string events = cell.Value2.ToString();
            if (String.IsNullOrEmpty(events))
                return null;

            string[] data = events.Split(WorkbookCache.EventNameSeparatorArray, 
                StringSplitOptions.RemoveEmptyEntries);
            if (data == null || data.Length == 0)
                return null;

            return new List<string>(data);
        }

        /// <summary>
        /// Sets the list of event names in the specified cell.
        /// </summary>
        /// <param name="cell">The cell to update.</param>
        /// <param name="events">The event list to store.</param>
        private static void SetEvents(ExcelRange cell, List<string> events)
        {
            if (cell == null || events == null)
                return;
            cell.Value2 = String.Join(WorkbookCache.EventNameSeparator, events.ToArray());
        }

        #endregion FindEventRow, AddEvent, GetEvents, PutEvents
        #endregion Event

        #region Workbook Time Zone
        /// <summary>
        /// Finds the cache item representing the workbook time zone.
        /// </summary>
        /// <returns>
        /// The cache item, or <c>null</c> if the workbook time zone has not been
        /// stored in the cache.
        /// </returns>
        internal WorkbookTzCacheItem FindWorkbookTzCacheItem()
        {
            List<int> rowIndices = FindCacheItemRowIndices(DataTypeWorkbookTimeZone);
            int numCacheItems = rowIndices.Count;
            if (numCacheItems == 0)
                return null;
            else if (numCacheItems == 1)
                return new WorkbookTzCacheItem(m_sheet.GetRowRange(rowIndices[0]));

            // more than 1 cache item found -- this is corrupt
            throw new AdfdiException("found multiple cache items for: " + DataTypeWorkbookTimeZone);
        }

        /// <summary>
        /// Creates a cache item to store the workbook time zone.
        /// </summary>
        /// <returns>The created cache item.</returns>
        internal WorkbookTzCacheItem CreateWorkbookTzCacheItem()
        {
            return new WorkbookTzCacheItem(GetNewCacheRow(DataTypeWorkbookTimeZone));
        }
        #endregion

        #region Worksheet Time Zone

        /// <summary>
        /// Finds the cache item representing the worksheet time zone.
        /// </summary>
        /// <param name="worksheet">The worksheet.</param>
        /// <returns>
        /// The cache item, or <c>null</c> if the worksheet time zone has not been
        /// stored in the cache.
        /// </returns>
        internal WorksheetTzCacheItem FindWorksheetTzCacheItem(ExcelWorksheet worksheet)
        {
            ExcelRange row = FindFirstWorksheetItemRow(DataTypeWorksheetTimeZone, worksheet);
            if (row == null)
                return null;

            return new WorksheetTzCacheItem(row);
        }

        /// <summary>
        /// Creates a cache item to store the worksheet time zone.
        /// </summary>
        /// <param name="worksheet">The worksheet.</param>
        /// <returns>The created cache item.</returns>
        internal WorksheetTzCacheItem CreateWorksheetTzCacheItem(ExcelWorksheet worksheet)
        {
            WorksheetTzCacheItem cacheItem = new WorksheetTzCacheItem(
                GetNewCacheRow(DataTypeWorksheetTimeZone));
            cacheItem.Link(worksheet);
            return cacheItem;
        }

        #endregion

        #region Worksheet Status

        /// <summary>
        /// Finds the cache item representing the worksheet status.
        /// </summary>
        /// <param name="worksheet">The worksheet.</param>
        /// <returns>
        /// The cache item, or <c>null</c> if the worksheet status has not been
        /// stored in the cache.
        /// </returns>
        internal WorksheetStatusCacheItem FindWorksheetStatusCacheItem(
            ExcelWorksheet worksheet)
        {
            ExcelRange row = FindFirstWorksheetItemRow(DataTypeWorksheetStatus, worksheet);
            if (row == null)
                return null;
            return new WorksheetStatusCacheItem(row);
        }

        /// <summary>
        /// Creates a cache item to store the worksheet status.
        /// </summary>
        /// <returns>The created cache item.</returns>
        internal WorksheetStatusCacheItem CreateWorksheetStatusCacheItem(
            ExcelWorksheet worksheet)
        {
            WorksheetStatusCacheItem cacheItem = new WorksheetStatusCacheItem(
                GetNewCacheRow(DataTypeWorksheetStatus));
            cacheItem.Link(worksheet);
            return cacheItem;
        }

        #endregion

        #region Utilities

        /// <summary>
        /// Gets the next row in the cache ready to store a cache item of the
        /// specified type.
        /// </summary>
        /// <param name="dataType">The type of the cache item to be stored.</param>
        /// <returns>The <c>ExcelRange</c> for the row with data type assigned.</returns>
        private ExcelRange GetNewCacheRow(string dataType)
        {
            int nextRow = m_sheet.GetUsedRange().SheetExtentRow + 1;
            ExcelRange row = m_sheet.GetRowRange(nextRow);
            SetCachedDataType(row, dataType);
            return row;

        }

        #region DataType Metadata

        /// <summary>
        /// Gets the cache item type stored in the specified cell.
        /// </summary>
        /// <param name="mdRow">The row containing the cache entry.</param>
        /// <returns>The cache item type.</returns>
        private static string GetCachedDataType(ExcelRange mdRow)
        {
            ExcelRange cell = mdRow[WorkbookCache.ColumnDataType - 1, 0];
            if (cell == null || cell.Value2 == null)
                return null;

            return cell.Value2.ToString();
        }

        /// <summary>
        /// Stores the specified cache item type as the cached entry for the
        /// specified cell.
        /// </summary>
        /// <param name="mdRow">The row containing the cache entry.</param>
        /// <param name="dataType">The type of the cache item.</param>
        private static void SetCachedDataType(ExcelRange mdRow, string dataType)
        {
            ExcelRange cell = mdRow[WorkbookCache.ColumnDataType - 1, 0];
            if (cell == null)
                return;

            cell.Value2 = dataType;
        }

        #endregion

        /// <summary>
        /// Finds the set of row indices that are used to store cache items
        /// of the specified type.
        /// </summary>
        /// <param name="cacheItemType">The type of cache item to find.</param>
        /// <returns>A (possibly empty) list of row indices.</returns>
        private List<int> FindCacheItemRowIndices(string cacheItemType)
        {
            object[] cacheItemRows = GetCacheItemsColumn(WorkbookCache.ColumnDataType);
            List<int> rowIndices = new List<int>();
            int max = cacheItemRows.Length;
            int rowIndexOffset = WorkbookCache.RowFirstItem;

            for (int len= 0; len < max; len++)
            {
                string dataType = cacheItemRows[len] as string;
                if (dataType == null) // empty or non-string
                    throw new AdfdiException("workbook cache corrupt");
                if (cacheItemType.Equals(dataType))
                    rowIndices.Add(rowIndexOffset + len);
            }

            return rowIndices;
        }

        /// <summary>
        /// Gets the cache items in the specified column.
        /// </summary>
        private object[] GetCacheItemsColumn(int iCol)
        {
            int lastRow = m_sheet.GetUsedRange().SheetExtentRow;
            if (lastRow < WorkbookCache.RowFirstItem)
                return new object[0];
            return m_sheet.GetRange(WorkbookCache.RowFirstItem, iCol, lastRow, iCol).Get1dValues();
        }

        /// <summary>
        /// Finds the first row in the cache containing a cache entry uniquely
        /// identified by the specified type and worksheet.
        /// </summary>
        /// <param name="cacheItemType">
        /// The type of the cache item to find.
        /// </param>
        /// <param name="worksheet">The worksheet.</param>
        /// <returns>
        /// The <c>ExcelRange</c> for the row containing the cache item; or <c>null</c>
        /// if the specified cache item cannot be found.
        /// </returns>
        private ExcelRange FindFirstWorksheetItemRow(string cacheItemType, ExcelWorksheet worksheet)
        {
            List<int> rowIndices = FindCacheItemRowIndices(cacheItemType);
            if (rowIndices.Count == 0)
                return null;

            string worksheetName = worksheet.Name;
            foreach (int rowIndex in rowIndices)
            {
                ExcelRange row = m_sheet.GetRowRange(rowIndex);
                if (new WorksheetLinkedCacheItem(row).Matches(worksheetName))
                    return row;
            }
            return null;
        }

        #endregion
    }
}
