/*
 * Keeps the allowed values of each list-bound cell on a cache worksheet and limits that cell's
 * validation to a named range of those values. Each list uses two sheet rows: the first holds the
 * range name, the item count and the values, and the next holds a chunk count and the items
 * serialized as XML. Range names are built from the binding container and binding ids, and for a
 * dependent list also from the parent's selected position. Writing a master list also writes every
 * dependent list for each master position. The parent cache's shared MapLovNames map records, per
 * range name, whether writing succeeded, so later calls reuse the result or skip the range.
 */
using System;
using System.Collections.Generic;
using System.Text;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.datamanager.exception;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.excel.runtime.uicomponent;

namespace oracle.adf.client.windows.excel.runtime.cache
{
    /// <summary>
    /// This class handles the caching of the lov or dependant lov column to handle
    /// the preceedence rules. Controls the writing and pulling of the data from
    /// ADF BC, checks if the current binding had changed etc.
    /// </summary>
    internal sealed class LovCacheItem
    {
        #region Constants

        /// <summary>
        /// Referes to the max cache items.
        /// The LOV's which has more than this number are truncated to this number.
        /// </summary>
        public const int MaxCacheItems = 250;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parent">The LOV Cache</param>
        /// <param name="rtList">Refers the parent RTList control </param>
        /// <param name="sheet">The worksheet where the list item values are cached</param>
        /// <param name="useCache">
        /// Used to plan the propagation. True when the component take its values
        /// from the cache, false when its take its values from the ADF BC.
        /// Must be true when the sheet is the same as the cache sheet itself or the cache should always be used.
        /// </param>
        public LovCacheItem(
            LovCache parent,
            RTList rtList,
            ExcelWorksheet sheet,
            bool useCache)
        {
            // The parent cache owns the MapLovNames map shared by all items and hands out the
            // cache items of parent and dependent lists.
            m_parent = parent;
            m_rtList = rtList;
            m_sheet = sheet;
            // When true, a missing range is never fetched from the binding, and a dependent key is
            // read from the parent cell's value rather than from the binding's current row.
            m_fromCache = useCache;
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets the Count of the LOV items.
        /// </summary>
        public int CountItems
        {
            // The count is read once from column 2 of the range's first row and kept in m_cItems,
            // where -1 marks it as not yet read; CheckRangeName sets it back to -1 when the range
            // name changes.
            get
            {
                CheckRangeName();

                if (m_cItems != -1)
                {
                    return m_cItems;
                }

                // Set to 0 first so that a missing range leaves a count of 0.
                m_cItems = 0;

                ExcelNamedRange namedRange = EnsureNamedRange();
                if (namedRange == null)
                {
                    return m_cItems;
                }

                int sheetRow = namedRange.GetRange().SheetRow;
                m_cItems = ReadCountItemsFromSheet(sheetRow);
                return m_cItems;
            }
        }

        /// <summary>
        /// Gets the default cell value from the cache.
        /// </summary>
        public object DefaultCellValue
        {
            // The default is the first cell of the cached range: the null value when the binding
            // has one or the list is empty, otherwise the first item. It is computed together with
            // the value map.
            get
            {
                CheckRangeName();

                if (m_mapValidCellValues == null)
                {
                    GetValidCellValues();
                }

                return m_defaultCellValue;
            }
        }

        /// <summary>
        /// Gets the RangeName by retrieving form the cache.
        /// </summary>
        public string RangeName
        {
            get
            {
                CheckRangeName();
                return m_rangeName;
            }
        }

        /// <summary>
        /// Gets the cache status.
        /// Returns true if the LOV exists in the cache, else returns false.
        /// </summary>
        public bool IsCached
        {
            get
            {
                CheckRangeName();
                // True as soon as the shared map has an entry for the name, whether that entry
                // records a successful write or a failure.
                return !string.IsNullOrEmpty(m_rangeName) && m_parent.MapLovNames.ContainsKey(m_rangeName);
            }
        }

        /// <summary>
        /// Refers the LOV List Component.
        /// </summary>
        public RTList ListComponent
        {
            get { return m_rtList; }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// This method constrains the focus cell to list on the named range or delete the validation rule
        /// on the cell when it is not cached.
        /// </summary>
        public void ConstrainCellToList()
        {
            CheckRangeName();

            // A list with no binding or no anchor cell is left untouched.
            if (m_rtList == null || m_rtList.ListBinding == null)
            {
                return;
            }

            ExcelRange cell = m_rtList.CellOrigin;
            if (cell == null)
            {
                return;
            }

            // The list this one depends on is constrained first, through its own RTList.
            RTList dependsOnList = m_rtList.DependsOnLov;
            if (dependsOnList != null)
            {
                dependsOnList.ConstrainCellToList(m_fromCache, false);
                CheckRangeName();
            }

            // With no range name (binding or parent position not known yet), the cell loses both
            // its validation and its value, so it cannot keep a choice from a list that no longer
            // applies.
            string rangeName = m_rangeName;
            if (string.IsNullOrEmpty(rangeName))
            {
                cell.DeleteValidation();
                cell.Value2 = null;
                return;
            }

            // Ensure we still have the name defined
            ExcelNamedRange lovRange = EnsureNamedRange();
            // A range that could not be written, or is marked failed, is handled like a missing
            // name.
            if (lovRange == null)
            {
                cell.DeleteValidation();
                cell.Value2 = null;
                return;
            }

            // Validation refers to the range by name, so a later rewrite of the range changes the
            // choices without touching the cell again.
            cell.ConstrainListToNamedRange(rangeName);

            // From cache, an existing value is kept when it is in the list. Otherwise the
            // binding's current value is written.
            if (m_fromCache)
            {
                SetCellValueFromCache(cell);
            }
            else
            {
                SetCellValueFromList(cell);
            }
        }

        /// <summary>
        /// Dynamic LOV, we can have 1 item and we can have more than 1 items
        /// in the list. When we have 1 items, name it with its unique name
        /// and make sure it exists. When we have more than one add an extra
        /// index to the key and clean up the current item to work with.
        /// </summary>
        /// <param name="cellValue">The cell value to check</param>
        /// <param name="iCachedItem">Index of the item.</param>
        /// <returns>True if the item is exist in the cache list, False otherwise.</returns>
        public bool FindCellValueInCachedItems(object cellValue, out int iCachedItem)
        {
            // The value is compared by its canonical string for the binding's data type against
            // the map built by GetValidCellValues.
            CheckRangeName();

            iCachedItem = -1;
            string cellValueString = CellValueHelper.GetCanonicalStringFromCellValue(
                cellValue,
                m_rtList.ListBinding.DataType);

            if (m_mapValidCellValues == null)
            {
                GetValidCellValues();
            }

            // A missing value returns false with index -1. The null entry returns true, also with
            // -1, so callers must check the result and not only the index.
            if (!m_mapValidCellValues.ContainsKey(cellValueString))
            {
                return false;
            }

            iCachedItem = m_mapValidCellValues[cellValueString];

            return true;
        }

        /// <summary>
        /// This method checks if the column/named range exist or not using 
        /// the FindLovNamedRange method.
        /// If it doesn't exit then it creates the required column in the sheet and
        /// the name the same using the CreateNamedRange method.
        /// </summary>
        public ExcelNamedRange EnsureNamedRange()
        {
            // Returns null while no range name can be computed.
            CheckRangeName();

            if (string.IsNullOrEmpty(m_rangeName))
            {
                return null;
            }

            ExcelNamedRange namedRange = null;

            // Dependent lists are never fetched on their own; their ranges are written while the
            // parent list is written.
            if (m_rtList.DependsOnLov != null)
            {
                return EnsureDLOVNamedRange();
            }

            // We check first if the rangename is not already in the hashtable
            // and if this is true, then return the equivalent namedrange from the
            // workbook collection.

            if (m_parent.MapLovNames.ContainsKey(m_rangeName))
            {
                // A name already seen is not fetched again in this session; its recorded result
                // decides whether a range is returned.
                return CachedNamedRange;
            }
            else
            {
                // A name not yet seen in this session may still have a range in the workbook from
                // an earlier session.
                namedRange = m_sheet.Workbook.FindNamedRange(m_rangeName);
                if (namedRange == null)
                {
                    if (m_fromCache)
                    {
                        // We are not going to fetch the LOVs, because UseCache is true.
                        m_parent.MapLovNames[m_rangeName] = false;
                        return null;
                    }
                    else
                    {
                        // The range is missing and data comes from the binding, so it is fetched
                        // and written.
                        namedRange = PopulateLovCache(null);
                    }
                }
                else if (m_rtList.ListBinding.BindingContainer.IsPopulated)
                {
                    // An existing range is refreshed only when the binding container has data, and
                    // the refresh rewrites it only if the fetched items differ. An unpopulated
                    // container returns the stored range and adds no map entry.
                    namedRange = PopulateLovCache(namedRange);
                }
            }

            return namedRange;
        }

        /// <summary>
        /// This method gets the values from the cache from a given index
        /// </summary>
        /// <param name="index">Index of the item from which the values will be retrieved</param>
        /// <returns>the cache list item</returns>
        public ListItem GetCachedListItem(int index)
        {
            // The index is a position in the deserialized list items, as given by
            // FindCellValueInCachedItems. The null entry's -1 and an empty cache are not valid
            // here.
            CheckRangeName();
            ListItems dataList = ListItems;
            return dataList.Items[index];
        }

        #endregion

        #region Private variables

        /// <summary>
        /// Shared with all items. MapLovNames maps each range name to true when it was written
        /// successfully, and to false when writing failed or the range is unavailable.
        /// </summary>
        private LovCache m_parent;
        private RTList m_rtList;
        private ExcelWorksheet m_sheet;
        private bool m_fromCache;
        /// <summary>
        /// Null until CheckRangeName can compute a name.
        /// </summary>
        private string m_rangeName;
        private object m_defaultCellValue;
        /// <summary>
        /// Maps a canonical cell string to its list item position, ignoring case. Null until first
        /// needed, and cleared when the range is rewritten or renamed.
        /// </summary>
        private Dictionary<string, int> m_mapValidCellValues;
        /// <summary>
        /// Deserialized items of the current range, loaded lazily.
        /// </summary>
        private ListItems m_listItems;
        /// <summary>
        /// -1 means the count has not been read yet.
        /// </summary>
        private int m_cItems = -1;

        #endregion

        #region Private properties

        /// <summary>
        /// Gets a list Items from the LOV Cache. Internally it perform reading access.
        /// </summary>
        private ListItems ListItems
        {
            get
            {
                // Read once from the XML stored below the range. Null when the range is missing or
                // empty.
                if (m_listItems != null)
                {
                    return m_listItems;
                }

                ExcelNamedRange lovRange = EnsureNamedRange();
                m_listItems = ReadListItemsFromCacheSheet(lovRange);
                return m_listItems;
            }
        }

        /// <summary>
        /// Gets the NamedRange for the Lov that has already been cached
        /// </summary>
        private ExcelNamedRange CachedNamedRange
        {
            get
            {
                if (!m_parent.MapLovNames[m_rangeName])
                {
                    // Was an error, so return null
                    return null;
                }

                // The name is looked up each time because the range can be deleted in Excel. A
                // missing range records false, so later calls return null without looking again.
                ExcelNamedRange namedRange = m_sheet.Workbook.FindNamedRange(m_rangeName);
                if (namedRange == null)
                {
                    // It was deleted from Excel, so try the cache again
                    m_parent.MapLovNames[m_rangeName] = false;
                }
                return namedRange;
            }
        }

        /// <summary>
        /// Generates a name for a LOV based on its BC name
        /// </summary>
        /// <param name="bc">the Excel binding container</param>
        /// <param name="dlov">dependent lov or not</param>
        /// <returns>the cache key prefix</returns>
        private static string GetCacheKeyPrefix(BindingContainer bc, bool dlov)
        {
            // For example, a container with id 'bc1' gives 'LOV_bc1_', or 'DLOV_bc1_' for a
            // dependent list.
            string prefix = dlov ? "DLOV_" : "LOV_";
            return prefix + bc.Id + "_";
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Calculates the range name to use for this LOV
        /// </summary>
        private void CheckRangeName()
        {
            // Only re-check if component's LOV changed or this an DLOV
            if (m_rangeName != null && m_rtList.DependsOnLov == null)
            {
                return;
            }

            // If the binding doesn't exist yet, don't look yet.
            // This allows us to lazy load sheets without dataload
            if (m_rtList.ListBinding == null ||
                m_rtList.ListBinding.BindingContainer == null)
            {
                // Resetting to null keeps later calls from using a stale name.
                m_rangeName = null;
                return;
            }

            // Determine the actual binding to bind to the LOV
            string tempKey = GetCacheKey();
            // A null key means the parent's row lies outside the binding's range, so no name is
            // used.
            if (tempKey == null)
            {
                m_rangeName = null;
                return;
            }

            // Create the key.
            string prefix = GetCacheKeyPrefix(
                m_rtList.ListBinding.BindingContainer,
                m_rtList.DependsOnLov != null);
            // For example, a top-level list 'Dept' in container 'bc1' becomes 'LOV_bc1_Dept'. A
            // dependent list gets the DLOV prefix plus the key from GetDLOVCacheKey.
            string newRangeName = prefix + tempKey;

            // Check if the range name has changed.
            // If so, clear cache.
            if (!newRangeName.Equals(m_rangeName))
            {
                // Only clear runtime cache
                m_listItems = null;
                // Only the in-memory copies are dropped. The old range stays on the sheet and in
                // the shared map for other selections.
                m_cItems = -1;
                m_defaultCellValue = null;
                m_mapValidCellValues = null;
            }

            // Use the new range name
            m_rangeName = newRangeName;
        }

        /// <summary>
        /// Shorthand used when building dependent keys; it needs the list binding to exist.
        /// </summary>
        private BindingContainer BindingContainer
        {
            get
            {
                return m_rtList.ListBinding.BindingContainer;
            }
        }

        /// <summary>
        /// Repopulates and caches the LOV values
        /// </summary>
        /// <param name="namedRange">null, or a pointer to the existing NamedRange</param>
        private ExcelNamedRange PopulateLovCache(ExcelNamedRange namedRange)
        {
            // Write data
            Logger.CommonLogger.LogVerbose("LovCacheItem.PopulateLovCache: caching " + m_rangeName);

            ExcelNamedRange result = null;
            Exception exLov = null;
            // Any failure in fetching or writing is caught and reported once, including failures
            // from dependent lists written in the same pass. The name is then marked failed so it
            // is not retried.
            try
            {
                // An empty position list marks a top-level list.
                result = CreateOrUpdateLOVNamedRange(namedRange, m_rangeName, new List<int>());
            }
            catch (Exception t)
            {
                exLov = t;
            }
            if (exLov != null)
            {
                ReportCacheCreationError(exLov);
                return null;
            }

            Logger.CommonLogger.LogVerbose("LovCacheItem.PopulateLovCache: cached " + m_rangeName);

            return result;
        }

        private ExcelNamedRange CreateOrUpdateLOVNamedRange(
            ExcelNamedRange namedRange,
            string rangeName,
            List<int> dependsOnPositions)
        {
            // Stored items are read before fetching, so the fetched list can be compared with what
            // is already on the sheet.
            ListItems modelItems = namedRange == null ? null : ReadListItemsFromCacheSheet(namedRange);

            // The model items
            ListItems items = null;
            // The ancestor positions are passed to the binding, which returns the items for that
            // combination.
            items = m_rtList.ListBinding.GetListItems(dependsOnPositions);

            // Make sure it doesn't contain too many items
            int cItems = items == null || items.Items == null ? 0 : items.Items.Length;
            // Only the first MaxCacheItems are kept, in order. For example, 400 fetched items keep
            // items 0 to 249.
            if (cItems > MaxCacheItems)
            {
                if (Logger.CommonLogger.IsWarning)
                {
                    string warns = RTErrors.WarningTooManyLovCacheItems.GetMessage(
                        m_rtList.ListBinding.Id,
                        cItems,
                        MaxCacheItems);
                    Logger.CommonLogger.LogWarning(warns);
                }

                ListItems tmp = new ListItems();
                tmp.Items = new ListItem[MaxCacheItems];
                Array.Copy(items.Items, tmp.Items, MaxCacheItems);
                items = tmp;
            }
            // In-memory state is reset before deciding whether to rewrite, so nothing from the
            // earlier list is reused.
            m_cItems = -1;

            m_listItems = null;
            m_defaultCellValue = null;
            m_mapValidCellValues = null;

            // See if the model list is the same as the stored list
            if (modelItems != null && ListItemsEqual(items, modelItems))
            {
                // Unchanged items leave the stored range untouched and mark it valid. Dependent
                // ranges are not revisited on this path.
                m_parent.MapLovNames[rangeName] = true;
                m_listItems = modelItems;
                return namedRange;
            }

            // List values are different, rewrite them
            namedRange = WriteNamedRange(
                m_sheet,
                rangeName,
                namedRange,
                m_rtList.ListBinding,
                items);

            // A failed write records false, so later lookups return null.
            m_parent.MapLovNames[rangeName] = namedRange != null;
            if (namedRange != null)
            {
                m_listItems = items;
            }

            m_cItems = (m_listItems == null || m_listItems.Items == null ? 0 : m_listItems.Items.Length);

            // Dependent ranges are written after this one because they iterate over this list's
            // item count in m_cItems.
            CreateDLOVNamedRanges(dependsOnPositions);
            return namedRange;
        }

        private void CreateDLOVNamedRange(List<int> dependsOnPositions)
        {
            // For each dependent list, the range for the given positions is looked up and then
            // written or refreshed. This recurses through CreateDLOVNamedRanges into deeper
            // dependents.
            List<RTList> dependentLOVs = m_rtList.DependentLOVs;

            foreach (RTList dependentLOV in dependentLOVs)
            {
                // Force all children to be refreshed before parent.
                LovCacheItem lovDLOV = m_parent.GetLovCacheItem(dependentLOV, false);
                // The name comes from the positions, not from the current selection, so every
                // master position gets its own range.
                String rangeNameDLOV = lovDLOV.GetDLOVCacheKey(dependsOnPositions);
                ExcelNamedRange namedRangeDLOV = m_sheet.Workbook.FindNamedRange(rangeNameDLOV);
                lovDLOV.CreateOrUpdateLOVNamedRange(
                    namedRangeDLOV, rangeNameDLOV, dependsOnPositions);
            }
        }

        private void CreateDLOVNamedRanges(List<int> dependsOnPositions)
        {
            List<RTList> dependentLOVs = m_rtList.DependentLOVs;

            if (dependentLOVs == null)
            {
                return;
            }

            // Create NA (no result) named ranges if we must
            CreateDLOVNamedRangesNA();

            if (m_cItems == 0)
            {
                return; // Master list is empty
            }

            // One position list is shared down the recursion. A slot is added for this level, set
            // to each master index in turn, and removed afterwards, so the caller's list ends as
            // it began. For example, master items 0 to 2 under positions [4] give [4,0], [4,1] and
            // [4,2].
            int topPosition = dependsOnPositions.Count;
            dependsOnPositions.Add(0);
            for (int i = 0; i < m_cItems; i++)
            {
                dependsOnPositions[topPosition] = i;
                CreateDLOVNamedRange(dependsOnPositions);
            }
            dependsOnPositions.RemoveAt(topPosition);
        }

        /// <summary>
        /// Generates a key name for a LOV
        /// </summary>
        private string GetCacheKey()
        {
            // A top-level key is the binding id. A dependent key also carries the parent's key and
            // position.
            if (m_rtList.DependsOnLov != null)
            {
                return GetDLOVCacheKey();
            }
            else
            {
                return m_rtList.ListBinding.Id;
            }
        }

        /// <summary>
        /// Gets the array of legal values for a LOV from cache.
        /// </summary>
        private Object[] GetCachedCellValues()
        {
            // The values include the leading null-value cell when the range has one.
            ExcelNamedRange namedRange = EnsureNamedRange();
            if (namedRange == null)
            {
                return null;
            }

            ExcelRange r = namedRange.GetRange();
            object[] items = r.Get1dValues();

            // The item count is filled in here if it has not been read yet, because
            // GetValidCellValues depends on it.
            if (m_cItems == -1)
            {
                int sheetRow = r.SheetRow;
                m_cItems = ReadCountItemsFromSheet(sheetRow);
            }

            return items;
        }

        /// <summary>
        /// Gets the list of legal values for a DLOV from cache based on the list bindings
        /// defined on the cached RTList.
        /// </summary>
        /// <param name="dlovPositions">dependency list positions</param>
        /// <returns>string representing the range name</returns>
        private string GetDLOVCacheKey(List<int> dlovPositions)
        {
            // Ancestors are collected from the nearest parent up to the top list. For example,
            // 'City' under 'State' under 'Country' with positions [3,5] gives
            // 'DLOV_bc1_City_State_Country_3_5'. This is the same name CheckRangeName builds when
            // Country is at 3 and State at 5.
            CtrlListBinding reversedList = m_rtList.ListBinding;
            List<CtrlListBinding> dependsOnList = new List<CtrlListBinding>();
            while (reversedList.DependsOnList != null)
            {
                dependsOnList.Add(reversedList.DependsOnList);
                reversedList = reversedList.DependsOnList;
            }

            StringBuilder sb = new StringBuilder(GetCacheKeyPrefix(
                BindingContainer, true));
            sb.Append(m_rtList.ListBinding.Id);

            foreach (CtrlListBinding list in dependsOnList)
            {
                sb.Append("_");
                sb.Append(list.Id);
            }

            foreach (int position in dlovPositions)
            {
                sb.Append("_");
                sb.Append(position);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Gets the 'not available' (NA) part of the name used for DLOVs
        /// </summary>
        private static string GetDLOVCacheKeyNA(RTList list)
        {
            // For example, 'City' under 'State' under 'Country' gives 'City_State_Country_NA_NA'.
            // A top-level list gives just its binding id.
            RTList parent = list.DependsOnLov;
            if (parent == null)
            {
                return list.ListBinding.Id;
            }
            else
            {
                return list.ListBinding.Id + "_" + GetDLOVCacheKeyNA(parent) + "_NA";
            }
        }

        /// <summary>
        /// Gets the list of legal values for a DLOV from cache
        /// </summary>
        /// <returns>string representing the range name (null if ADF not determined)</returns>
        private string GetDLOVCacheKey()
        {
            RTList parentRTList = m_rtList.DependsOnLov;
            LovCacheItem parentCacheItem = null;
            int iList = -1;
            // From cache, the parent position comes from looking up the parent cell's value among
            // the parent's cached values. A value not in the list, or the parent's null entry,
            // gives -1.
            if (m_fromCache)
            {
                ExcelRange cell = parentRTList.CellOrigin;
                Object cellValue = cell == null ? null : cell.Value2;

                parentCacheItem = m_parent.GetLovCacheItem(parentRTList, m_fromCache);
                parentCacheItem.FindCellValueInCachedItems(cellValue, out iList);
            }
            else
            {
                CtrlListBinding parentListBinding = parentRTList.ListBinding;
                // A row below -1 or past the end means the position is not settled, so no key is
                // returned. -1 itself means nothing is selected.
                if (parentListBinding == null ||
                    parentListBinding.CurrentRow < -1 ||
                    parentListBinding.CurrentRow >= parentListBinding.RowCount)
                {
                    return null;
                }
                iList = parentListBinding.CurrentRow;
            }

            // With no parent selection, the list uses the NA range, which holds only the null
            // value.
            if (iList == -1)
            {
                return GetDLOVCacheKeyNA(m_rtList);
            }

            if (parentCacheItem == null)
            {
                parentCacheItem = m_parent.GetLovCacheItem(parentRTList, m_fromCache);
            }

            // The parent key is computed recursively, so an undetermined ancestor makes the whole
            // key null.
            String parentCacheKey = parentCacheItem.GetCacheKey();
            if (string.IsNullOrEmpty(parentCacheKey))
            {
                return null;
            }

            return m_rtList.ListBinding.Id + "_" + parentCacheKey + "_" + iList;
        }

        /// <summary>
        /// Gets the cached valid cell values.
        /// </summary>
        private void GetValidCellValues()
        {
            object[] cachedCellValues = GetCachedCellValues();

            int cItems = cachedCellValues == null ? 0 : cachedCellValues.Length;

            m_defaultCellValue = (cItems == 0 ? null : cachedCellValues[0]);

            string dataType = m_rtList.ListBinding.DataType;

            string defaultCellValueString = CellValueHelper.GetCanonicalStringFromCellValue(
                m_defaultCellValue,
                dataType);

            // Keys compare without regard to case, so 'abc' and 'ABC' count as the same choice.
            m_mapValidCellValues = new Dictionary<string, int>(
                cItems, StringComparer.OrdinalIgnoreCase);

            // The first cell maps to -1 when it holds the null value or the list is empty,
            // otherwise to 0. Later cells map to their index, minus one when a null value leads.
            // For example, a null value N followed by items A and B gives N to -1, A to 0 and B to
            // 1, matching positions in ListItems.
            int iCachedItem = 0;
            bool hasNullValue = m_rtList.ListBinding.HasNullValue;
            if (hasNullValue || m_cItems == 0)
            {
                iCachedItem--;
            }

            m_mapValidCellValues.Add(defaultCellValueString, iCachedItem);

            for (int i = 1; i < cItems; i++)
            {
                object cellValue = cachedCellValues[i];
                string cellValueString =
                    CellValueHelper.GetCanonicalStringFromCellValue(cellValue, dataType);

                // A value that repeats after canonical conversion keeps its first position.
                if (!m_mapValidCellValues.ContainsKey(cellValueString))
                {
                    iCachedItem = i;
                    if (hasNullValue)
                    {
                        iCachedItem--;
                    }
                    m_mapValidCellValues.Add(cellValueString, iCachedItem);
                }
            }
        }

        /// <summary>
        /// Gets the value of the ADF attribute and sets the same values in the Excel Cell
        /// when the data is not from cache
        /// </summary>
        /// <param name="cell">The cell where the value will be set</param>
        private void SetCellValueFromList(ExcelRange cell)
        {
            // We are getting values on Creation or Execution LifeCycle
            // where Binding values are assigned but cache do not persist.
            CtrlListBinding lb = m_rtList.ListBinding;
            // A row in range writes the binding's current value as a US-format string. Row -1
            // writes the null value when the binding has one. Anything else clears the cell.
            int rowIndex = lb.CurrentRow;

            if (rowIndex >= 0 && rowIndex < lb.RowCount)
            {
                cell.Value2 = CellValueHelper.GetUSString(lb.CurrentValue, lb.DataType);
            }
            else
            {
                if (lb.CurrentRow == -1 && lb.HasNullValue)
                {
                    cell.Value2 = lb.NullValue;
                }
                else
                {
                    cell.Value2 = null;
                }
            }
        }

        /// <summary>
        /// This method fetches the LOV Cache range of destination Cell Value
        /// and ensures that the data from cache is set into the destination cell
        /// </summary>
        /// <param name="cell">The cell where the value will be set</param>
        private void SetCellValueFromCache(ExcelRange cell)
        {
            string dataType = m_rtList.ListBinding.DataType;
            string cellValueString = null;

            object currentCellValue = cell.Value2;
            if (currentCellValue != null)
            {
                cellValueString = CellValueHelper.GetCanonicalStringFromCellValue(
                    currentCellValue,
                    dataType);
            }

            // Get the legal values, and ignore the blank item at the start
            ExcelNamedRange namedRange = EnsureNamedRange();
            Object[] items = namedRange.GetRange().Get1dValues();
            if (items == null || items.Length == 0)
            {
                cell.Value2 = null;
                return;
            }

            // An empty cell takes the first cached value, which is the null value when the list
            // has one.
            if (String.IsNullOrEmpty(cellValueString))
            {
                cell.Value2 = items[0];
                return;
            }

            // See if the cell value is in the list.
            // If so, we are done. Otherwise use the default value.
            int j = 0;
            // Matching uses the canonical string without regard to case and skips empty cells. A
            // match leaves the cell as it is.
            for (; j < items.Length; j++)
            {
                object item = items[j];
                if (item == null)
                {
                    continue;
                }

                string itemString = CellValueHelper.GetCanonicalStringFromCellValue(
                    item,
                    dataType);

                if (itemString.Equals(cellValueString, StringComparison.OrdinalIgnoreCase))
                {
                    break;
                }
            }
            if (j >= items.Length)
            {
                cell.Value2 = items[0]; // Assign a default value
                return;
            }
        }

        /// <summary>
        /// Gets the number of items in the LOV
        /// </summary>
        /// <param name="sheetRow">
        /// Sheet row where the number of items is stored.
        /// NamedRange range is assumed to be one column wide.
        /// </param>
        private int ReadCountItemsFromSheet(int sheetRow)
        {
            // The count sits in column 2 of the range's row, written as text by WriteNamedRange. A
            // missing or empty cell gives 0, and text that is not an integer makes int.Parse
            // throw.
            ExcelRange cell = m_sheet.GetCell(sheetRow, 2);
            if (cell == null)
            {
                return 0;
            }

            object valueOfCell = cell.Value2;
            if (valueOfCell == null)
            {
                return 0;
            }

            string value = valueOfCell.ToString();
            return int.Parse(value);
        }

        /// <summary>
        /// Reads the ListItems from the given sheet range.
        /// </summary>
        private ListItems ReadListItemsFromCacheSheet(ExcelNamedRange namedRange)
        {
            if (namedRange == null)
            {
                return null;
            }

            int sheetRow = namedRange.GetRange().SheetRow;

            // Determine the number of rows.
            int cItems = ReadCountItemsFromSheet(sheetRow);
            // A zero count means no XML was written for this list.
            if (cItems == 0)
            {
                return null;
            }

            // Read the rows
            ExcelRange cell = m_sheet.GetCell(sheetRow + 1, 2);
            // WriteNamedRange split the XML across cells of the next row, starting at column 2.
            // The pieces are joined back here before deserializing.
            string s = TempExcelUtils.JoinString(cell);
            if (String.IsNullOrEmpty(s))
            {
                return null;
            }

            // The 'as' cast gives null when the result is not a ListItems.
            ListItems listItems = XmlHelper.DeserializeXmlFragment(s, typeof(ListItems)) as ListItems;
            return listItems;
        }

        /// <summary>
        /// Writes a LOV out into the cache, in a special format
        /// </summary>
        /// <param name="sheet">
        /// Cell where the lov will be stored.
        /// This function assumes that the Named Range is one column wide.
        /// </param>
        /// <param name="rangeName">name for the LOV</param>
        /// <param name="namedRange">the existing LOV named range, or null</param>
        /// <param name="list">the list binding to fetch from</param>
        /// <param name="modelItems">model items</param>
        /// <returns></returns>
        private static ExcelNamedRange WriteNamedRange(
            ExcelWorksheet sheet,
            string rangeName,
            ExcelNamedRange namedRange,
            CtrlListBinding list,
            ListItems modelItems)
        {
            int newSheetRow = 2;

            // Each list takes two rows, so a new list starts on the next even row after the used
            // range. For example, 7 used rows give row 8 and 8 used rows give row 10. An existing
            // range is rewritten in its own row.
            if (namedRange == null)
            {
                // Find out where the last row is
                newSheetRow = sheet.GetUsedRange().CountRows + 1;
                if ((newSheetRow % 2) == 1)
                {
                    newSheetRow++;
                }
            }
            else
            {
                newSheetRow = namedRange.GetRange().SheetRow;
            }

            // Number of items in named range
            int cItems = (modelItems == null || modelItems.Items == null ? 0 : modelItems.Items.Length);

            // Decide the startcol depending upon the cItems and the presence of null value.
            int startcol = 3;
            int endcol;

            // Column 1 holds the name, column 2 the count, and values start at column 3. For
            // example, 5 items with a null value use columns 3 to 8, with the null value in column
            // 3; without it they use columns 4 to 8. An empty list keeps the single column 3.
            if (cItems == 0)
            {
                endcol = startcol;
            }
            else
            {
                endcol = startcol + cItems;

                if (!list.HasNullValue)
                {
                    startcol++;
                }
            }

            ExcelRange range = sheet.GetRange(newSheetRow, startcol, newSheetRow, endcol);

            // Create the named range if it doesn't exist, or to makes sure it extends
            // to the correct size
            namedRange = range.CreateOrUpdateNamedRange(rangeName, false);
            // If the name cannot be created, nothing else is written and the caller records the
            // failure.
            if (namedRange == null)
            {
                return null;
            }

            // Write out meta info
            range = sheet.GetCell(newSheetRow, 1);
            // The whole row is cleared so that values left by a longer earlier list do not remain
            // past the new end.
            range.GetEntireRow().Clear();
            range.Value2 = rangeName;

            range = sheet.GetCell(newSheetRow, 2);
            range.Value2 = cItems.ToString();

            // Write out list items in this wierd format...
            int nextRow = newSheetRow + 1;

            // This is to handle the splitting (pull)
            int numberOfChunks = 0;
            ExcelRange itemsRange;

            // Put list items into Excel as xml to make it easier to get later.
            if (cItems > 0)
            {
                itemsRange = sheet.GetCell(nextRow, 2);
                itemsRange.GetEntireRow().Clear();
                string itemsAsXml = XmlHelper.SerializeXmlFragment(modelItems);
                // 32767 is Excel's limit on characters in one cell, so longer XML continues in the
                // following cells. The number of chunks goes into column 1 of that row.
                numberOfChunks = TempExcelUtils.SplitString(itemsAsXml, itemsRange, ExcelRange.MaxCellValueSize);
            }
            range = sheet.GetCell(nextRow, 1);
            range.Value2 = numberOfChunks.ToString();

            // An empty list always writes the null value into its single cell.
            bool hasNullAttribute = cItems == 0 || list.HasNullValue;
            int cEntries = 0;

            // Values are set by column offset within the named range and written out by Flush.
            ExcelRangeWriter writer = new ExcelRangeWriter(namedRange.GetRange());
            if (hasNullAttribute)
            {
                // Add the first item - the null value
                writer.SetColumnValue(cEntries++, list.NullValue);
            }
            for (int i = 0; i < cItems; i++)
            {
                // Write the List Items to the NamedRange
                ListItem item = modelItems.Items[i];
                writer.SetColumnValue(cEntries++, item.Value);
            }

            writer.Flush();
            return namedRange;
        }

        /// <summary>
        /// Compares list items of two lists
        /// </summary>
        private static bool ListItemsEqual(ListItems list1, ListItems list2)
        {
            // Lists are equal when they have the same length and, at each position, the same
            // RowKey and Value. Strings compare ordinally and case-sensitively, null and empty
            // count as equal, and a null list counts as empty.
            int cItems = list1 == null || list1.Items == null ? 0 : list1.Items.Length;
            int cItems2 = list2 == null || list2.Items == null ? 0 : list2.Items.Length;
            if (cItems != cItems2)
            {
                return false;
            }

            for (int i = 0; i < cItems; i++)
            {
                ListItem li = list1.Items[i];
                ListItem lj = list2.Items[i];

                if (String.IsNullOrEmpty(li.RowKey))
                {
                    if (!String.IsNullOrEmpty(lj.RowKey))
                    {
                        return false;
                    }
                }
                else if (!li.RowKey.Equals(lj.RowKey))
                {
                    return false;
                }

                if (String.IsNullOrEmpty(li.Value))
                {
                    if (!String.IsNullOrEmpty(lj.Value))
                    {
                        return false;
                    }
                }
                else if (!li.Value.Equals(lj.Value))
                {
                    return false;
                }
            }

            return true;
        }

        private void CreateDLOVNamedRangesNA()
        {
            // Each dependent list gets an NA range written with no items, so it holds only the
            // null value. It is the range used while this list has no selection.
            List<RTList> dependentLovs = m_rtList.DependentLOVs;
            ListItems modelItems = null;

            string cacheKeyPrefix = GetCacheKeyPrefix(
                m_rtList.ListBinding.BindingContainer, true);

            foreach (RTList dependentLov in dependentLovs)
            {
                string rangeName = cacheKeyPrefix + GetDLOVCacheKeyNA(dependentLov);
                ExcelNamedRange namedRange = m_sheet.Workbook.FindNamedRange(rangeName);
                namedRange = WriteNamedRange(
                    m_sheet,
                    rangeName,
                    namedRange,
                    dependentLov.ListBinding,
                    modelItems);

                m_parent.MapLovNames[rangeName] = namedRange != null;
            }
        }

        private void ReportCacheCreationError(Exception ex)
        {
            // Deal with LOV cache creation errors
            string errorMsg;

            // The message names a dependent-list failure when this list has dependents, because
            // their ranges are written in the same pass.
            if (m_rtList.DependentLOVs == null)
            {
                errorMsg = RTErrors.ErrorLovCacheError.GetMessage(
                    m_rtList.ListBinding.Id);
            }
            else
            {
                errorMsg = RTErrors.ErrorDlovCacheError.GetMessage(
                    m_rtList.ListBinding.Id);
            }

            // A savepoint restore failure is shown with the restore message. The list message and
            // the original exception are kept as the inner cause.
            if (ex is RTErrors.RestoreSavepointException)
            {
                ex = new AdfdiException(errorMsg, ex);
                errorMsg = RTErrors.ErrorRestoreSavepoint.Message;
            }

            MsgUtils.ReportError(errorMsg, ex);

            // Marking the name failed stops EnsureNamedRange from fetching it again in this
            // session.
            m_parent.MapLovNames[m_rangeName] = false;
        }

        private ExcelNamedRange EnsureDLOVNamedRange()
        {
            if (!m_parent.MapLovNames.ContainsKey(m_rangeName))
            {
                // Ensuring the parent writes the parent's dependent ranges, including this one
                // when its name matches a written position.
                LovCacheItem parentCacheItem = 
                    m_parent.GetLovCacheItem(m_rtList.DependsOnLov, m_fromCache);
                if (parentCacheItem.EnsureNamedRange() == null)
                {
                    m_parent.MapLovNames[m_rangeName] = false;
                    return null;
                }

                // Still no entry means the parent pass did not write this name, for example when
                // the parent range was found but not refreshed.
                if (!m_parent.MapLovNames.ContainsKey(m_rangeName))
                {
                    m_parent.MapLovNames[m_rangeName] = false;
                    return null;
                }
            }
            return CachedNamedRange;
        }

        #endregion
    }
}
