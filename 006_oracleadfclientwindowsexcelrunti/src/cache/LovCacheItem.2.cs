#region imports...

using System;
using System.Collections.Generic;
using System.Text;

using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.common.util;
using oracle.adf.client.windows.data;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.excel.runtime.uicomponent;

#endregion imports...

namespace oracle.adf.client.windows.excel.runtime.cache
{
  /// <summary>
  /// This cache is limited to a max of 250 items since we are storing these items in memory and On list-dependency changes we invalidate the cache
  /// this could get non-performant if the list has a lot of items which will get re-populated on each change.
  /// </summary>
  sealed class LovCacheItem
  {
    public const int MaxCacheItems = 250;

    #region cache data columns...

    // first row stores lov name, count of items and null value
    private const int ColumnLovName = 1;
    private const int ColumnCountItems = 2;
    private const int ColumnNullValue = 3;

    // second row stores count of cells required to store xml for items
    private const int ColumnXmlCellCount = 1;

    // second row onwards RowItemOffset is used to store xml for items
    private const int ColumnXmlStart = 2;

    #endregion cache data columns...

    public LovCacheItem(LovCache parent,
			RTList rtList,
			ExcelWorksheet sheet,
			bool useCache)
    {
      m_parent = parent;
      m_rtList = rtList;
      m_sheet = sheet;
      m_fromCache = useCache;
    }

    #region public methods...

    /// GetItemsCount
    ///
    /// returns the count of the records in the LovCache for this binding.
    public int CountItems
    {
      get
      {
        CheckRangeName();

        if (m_cItems != -1)
        {
          return m_cItems;
        }

        m_cItems = 0;

        ExcelNamedRange namedRange = EnsureNamedRange();

        if (namedRange == null)
        {
          return m_cItems;
        }

        int sheetRow = namedRange.GetRange().SheetRow;

        m_cItems = ReadCountItemsFromSheet(sheetRow);

        return m_cItems;
      } //CountItems
    }

    /// DefaultCellValue
    ///
    public Object DefaultCellValue
    {
      get
      {
        CheckRangeName();

        if (m_mapValidCellValues == null)
        {
          GetValidCellValues();
        }

        return m_defaultCellValue;
      } //DefaultCellValue
    }

    /// RangeName
    ///
    public String RangeName
    {
      get
      {
        CheckRangeName();
        return m_rangeName;
      } //RangeName
    }

    /// IsCached
    /// checks if the LOVCache resides in the Map LOVNames.
    //  returns false if not present, or DLOVCache Defined but not in LOVCache
    // otherwise returns true.
    public bool IsCached
    {
      get
      {
        string rNm = TopLevelLovCacheItem().RangeName;
        return !String.IsNullOrEmpty(rNm) && m_parent.MapLovNames.ContainsKey(rNm);
      } //IsCached
    }

    /// ListComponent
    ///
    public RTList ListComponent
    {
      get
      {
        return m_rtList;
      } //ListComponent
    }

    /// ConstraintCellToList
    ///
    public void ConstrainCellToList(bool setCellValue = true)
    {
      CheckRangeName();

      if (m_rtList == null || m_rtList.ListBinding == null)
      {
        return;
      }

      ExcelRange cellOrigin = m_rtList.CellOrigin;

      if (cellOrigin == null)
      {
        return;
      }

      // ensure that parent is populated

      RTList parentList = m_rtList.DependsOnLov;

      if (parentList != null)
      {
        parentList.ConstrainCellToList(m_fromCache, false, true);
        CheckRangeName();
      }

      // constraint cell to list

      string SName = m_rangeName;

      if (String.IsNullOrEmpty(SName))
      {
        RTList.ClearConstraint(cellOrigin, setCellValue);
        return;
      }

      // ensure that cache exists

      ExcelNamedRange namedRange = EnsureNamedRange();

      if(namedRange == null)
      {
        RTList.ClearConstraint(cellOrigin, setCellValue);
        return;
      }

      cellOrigin.ConstrainListToNamedRange(SName);
      if (setCellValue)
      {
        if (m_fromCache)
        {
          SetCellValueFromCache(cellOrigin);
        }
        else
        {
          m_rtList.SetToCurrentListBindingValue(cellOrigin);
        }
      }
    } //ConstrainCellToList

    /// FindCellValueInCachedItems
    ///
    public bool FindCellValueInCachedItems(Object cellValue, out int iCachedItem)
    {
      CheckRangeName(); // makes sure that we are in sync with the LOV List

      if (m_mapValidCellValues == null)
      {
        GetValidCellValues();
      }

     string val = CellValueHelper.GetCanonicalStringFromCellValue(cellValue, m_rtList.ListBinding.DataType);
     bool found = m_mapValidCellValues.TryGetValue(val, out iCachedItem);
      if (!found)
        iCachedItem = -1;
      return found;
    } //FindCellValueInCachedItems

    /// EnsureNamedRange
    ///
    /// returns the cache named range, populating the cache when needed.
    public ExcelNamedRange EnsureNamedRange()
    {
      CheckRangeName();

      if (String.IsNullOrEmpty(m_rangeName))
      {
        return null;
      }

      ExcelNamedRange namedRange = null;

      if (m_rtList.DependsOnLov != null) // dependent LOVs
      {
        return EnsureDLOVNamedRange();
      }

      bool isCached;

      if (m_parent.MapLovNames.TryGetValue(m_rangeName, out isCached))
      {
        if (!isCached)
        {
          return null; 
        }

        return CachedNamedRange;
      }

      namedRange = m_sheet.Workbook.FindNamedRange(m_rangeName);

      if (namedRange == null)
      {
        if (m_fromCache)
        {
          m_parent.MapLovNames[m_rangeName] = false;
          return null;
        }

        namedRange = PopulateLovCache(null);
      } //namedRange== null
      else
      {
        // Bug 12882022 : Lov Cache is populated during Open event. However, there are chances that the current Lov Valuset is not yet populated.
        // So, check the lov is populated at this point of time and only then clear the cache.
        // If not populated, return it as it is.
        if (!m_rtList.ListBinding.BindingContainer.IsPopulated) {
          return namedRange;
        }
        namedRange = PopulateLovCache(namedRange);
      }
      return namedRange;
    } //EnsureNamedRange

    /// GetCachedListItem
    ///
    public ListItem GetCachedListItem(int index)
    {
      CheckRangeName();

      return ListItems.Items[index];
    } //GetCachedListItem

    #endregion public methods...

    #region private methods...

    private ListItems ListItems
    {
      get
      {
        if (m_listItems != null)
        {
          return m_listItems;
        }

        ExcelNamedRange namedRange = EnsureNamedRange();

        m_listItems = ReadListItemsFromCacheSheet(namedRange);

        return m_listItems;
      }

    } //ListItems

    private ExcelNamedRange CachedNamedRange
    {
      get
      {
        ExcelNamedRange namedRange = m_sheet.Workbook.FindNamedRange(m_rangeName);

        if (namedRange == null)
        {
          m_parent.MapLovNames[m_rangeName] = false;
        }

        return namedRange;
      }
    } //CachedNamedRange

    private static string GetCacheKeyPrefix(BindingContainer bc, bool dlov)
    {
      return  (dlov ? "DLOV_" : "LOV_")  + bc.Id + "_";
    }

    /// CheckRangeName
    ///
    private void CheckRangeName()
    {
      if (m_rangeName != null && m_rtList.DependsOnLov == null)
      {
        return;
      }

      if (m_rtList.ListBinding == null || m_rtList.ListBinding.BindingContainer == null)
      {
        m_rangeName = null;
        return;
      }

      string key = GetCacheKey();

      if (key == null)
      {
        m_rangeName = null;
        return;
      }

      string rangeName = GetCacheKeyPrefix(m_rtList.ListBinding.BindingContainer,
					   m_rtList.DependsOnLov != null) + key;

      if (!rangeName.Equals(m_rangeName))
      {
        m_listItems = null;
        m_cItems = -1;
        m_defaultCellValue = null;
        m_mapValidCellValues = null;
      }

      m_rangeName = rangeName;
    } //CheckRange

    // get bc
    private BindingContainer BindingContainer
    {
      get
      {
        return m_rtList.ListBinding.BindingContainer;
      }
    } // BindingContainer

    /// PopulateLovCache
    ///
    private ExcelNamedRange PopulateLovCache(ExcelNamedRange namedRange)
    {
      Logger.CommonLogger.LogVerbose("caching {0}", m_rangeName);

      ExcelNamedRange cache = null;
      Exception ex = null;

      try
      {
	cache = CreateOrUpdateLOVNamedRange(namedRange, m_rangeName, new List<int>());
      }
      catch(Exception e)
      {
	ex = e;
      }

      if (ex != null)
      {
	ReportCacheCreationError(ex);
        return null;
      }

      Logger.CommonLogger.LogVerbose("cached {0}", m_rangeName);

      return cache;
    } //PopulateCache

    //-----------------------------------------------------------------------
    // this function creates or updates a LOV named range as well as any
    // associated cascading LOVs.
    // - if this LOV has dependent LOVs, then it goes through all values of
    //   this LOV to ensure the dependent LOVs have their own items for each
    //-----------------------------------------------------------------------
    private ExcelNamedRange CreateOrUpdateLOVNamedRange(ExcelNamedRange namedRange,
							string rangeName,
							List<int> dependsOnPositions)
    {
      ListItems cachedListItems = namedRange == null ? null :ReadListItemsFromCacheSheet(namedRange);
      ListItems modelListItems = null;

      //Get the List Items for the Binding from the Binding Object - the state we are in
      modelListItems = m_rtList.ListBinding.GetListItems(dependsOnPositions);
      int cItems = modelListItems == null || modelListItems.Items == null? 0 : modelListItems.Items.Length;

      //If number of Items is greater than max
      if (cItems > MaxCacheItems)
      {
        //Log a warning and set the items  to max items which is 250
        if (Logger.CommonLogger.IsWarning)
        {
          string message = RTErrors.WarningTooManyLovCacheItems.GetMessage(m_rtList.ListBinding.Id, cItems, MaxCacheItems);
          Logger.CommonLogger.LogWarning(message);
        }

        ListItems newModelListItems     = new ListItems();
        newModelListItems.Items         = new ListItem[MaxCacheItems];
        Array.Copy(modelListItems.Items, newModelListItems.Items, MaxCacheItems);

        modelListItems = newModelListItems;
      }

      m_cItems = 0;
      m_listItems = null;
      m_defaultCellValue = null;
      m_mapValidCellValues = null;

      //If the cached and model have same items
      if (cachedListItems != null &&
	  ListItemsEqual(modelListItems, cachedListItems))
      {
        //Cache the lov name
        m_parent.MapLovNames[rangeName] = true;

        //Set list Items as the cached list items
        m_listItems = cachedListItems;
        m_cItems = (m_listItems.Items == null ? 0 : m_listItems.Items.Length);

        //Cached named range
        return namedRange;
      }

      namedRange = WriteNamedRange(m_sheet, rangeName, namedRange, m_rtList.ListBinding, modelListItems);

      m_parent.MapLovNames[rangeName] = true;

      m_listItems = modelListItems;
      m_cItems = (m_listItems == null || m_listItems.Items == null ? 0 : m_listItems.Items.Length);

      CreateDLOVNamedRanges(dependsOnPositions);

      return namedRange;
    } //CreateOrUpdateLOVNamedRange

    //-----------------------------------------------------------------------
    // CreateDLOVNamedRange
    //-----------------------------------------------------------------------
    private void CreateDLOVNamedRange(List<int> dependsOnPositions)
    {
      foreach(RTList dependentList in m_rtList.DependentLOVs)
      {
        // get cache name
	LovCacheItem dependentChildItem = m_parent.GetLovCacheItem(dependentList, false);
        string cacheName = dependentChildItem.GetDLOVCacheKey(dependsOnPositions);
        ExcelNamedRange namedRange = m_sheet.Workbook.FindNamedRange(cacheName);

	// add/update cache
        dependentChildItem .CreateOrUpdateLOVNamedRange(namedRange, cacheName, dependsOnPositions);
      }
    } //CreateDLOVNamedRange

    private void CreateDLOVNamedRanges(List<int> dependsOnPositions)
    {
      // Bug 13458324  : To cache "NA" in the LovCache
      // the dependent LOVs need their "NA" cache to be populated while the
      // top level LOV itself is populated
      if (!m_rtList.HasDependentLOVs)
      {
        return;
      }
      if (m_rtList.DependsOnLov == null) // top level LOV
      {
        // populates the "NA" cache of all dependent LOVs
        CreateDLOVNamedRangesNA(m_rtList);
      }

      if (m_cItems == 0)
      {
        return;
      }

      int cBase = dependsOnPositions.Count;

      dependsOnPositions.Add(0);

      for (int i = 0; i < m_cItems; i++)
      {
        dependsOnPositions[cBase] = i;

        CreateDLOVNamedRange(dependsOnPositions);
      }

      dependsOnPositions.RemoveAt(cBase);
    } // CreateDLOVNamedRanges

    private string GetCacheKey()
    {
      if (m_rtList.DependsOnLov != null)
      {
        return GetDLOVCacheKey();
      }

      return m_rtList.ListBinding.Id;
    } //GetCacheKey

    /// GetCachedCellValues
    ///
    private Object[] GetCachedCellValues()
    {
      ExcelNamedRange cache = EnsureNamedRange();
      if (cache == null)
      {
        return null;
      }

      ExcelRange cell = cache.GetRange();

      object[] cellValues = (Object[])cell.Get1dValues();

      if(m_cItems == -1)
      {
        int sheetRow = cell.SheetRow;

        m_cItems = ReadCountItemsFromSheet(sheetRow);
      }

      return cellValues;
    } //GetCachedCellValues

    /// used for the dlov cache
    private string GetDLOVCacheKey(List<int> dlovPositions)
    {
      //LovA_LovB_LovC_Pos1_Pos2
      CtrlListBinding dependsOnListBinding = m_rtList.ListBinding;
      List<CtrlListBinding> hierarchy = new List<CtrlListBinding>();

      while(dependsOnListBinding.DependsOnList != null)
      {
        hierarchy.Add(dependsOnListBinding.DependsOnList);
        dependsOnListBinding = dependsOnListBinding.DependsOnList;
      }

      StringBuilder buffer = new StringBuilder(GetCacheKeyPrefix(BindingContainer, true));

      buffer.Append(m_rtList.ListBinding.Id);

      foreach(CtrlListBinding bd in hierarchy)
      {
        buffer.Append("_");
        buffer.Append(bd.Id);
      }

      foreach(int i in dlovPositions)
      {
        buffer.Append("_");
        buffer.Append(i);
      }
      return buffer.ToString();
    }//GetDLOVCacheKey

     // list is the list for which we want to fint the DLOV cache lov
    private static string GetDLOVCacheKeyNA(RTList list)
    {
      //LovA_LovB_LovC_Pos1_Pos2
      RTList dependsOn= list.DependsOnLov;
      if (dependsOn == null)
      {
        return list.ListBinding.Id;
      }

      return list.ListBinding.Id + "_" + GetDLOVCacheKeyNA(dependsOn) +"_NA";
    }//GetDLOVCacheKeyNA

    private string GetDLOVCacheKey()
    {
      //LovA_LovB_LovC_Pos1_Pos2
      RTList dependsOn= m_rtList.DependsOnLov;
      LovCacheItem cacheItem = null;
      int iCellValue = -1;
      if (m_fromCache)
      {
        ExcelRange baseCell = dependsOn.CellOrigin;
        object value = baseCell==null?null:baseCell.Value2;
        // find the index of the parent cell value in the parent LOV's cache
        cacheItem = m_parent.GetLovCacheItem(dependsOn, m_fromCache);
        cacheItem.FindCellValueInCachedItems(value, out iCellValue);
      }
      else
      {
        CtrlListBinding lovBinding = dependsOn.ListBinding;

	if (lovBinding == null ||
	    lovBinding.CurrentRow < -1 ||
	    lovBinding.CurrentRow >= lovBinding.RowCount)
	{
	  return null;
	}

        iCellValue = lovBinding.CurrentRow;
      }

      /* Bug 17468715 : iCellValue == -1 may indicate that DependsOnCell has a Null Value or not any other valid value.
       * Instead we use a cache key ending with "_NA", which indicates that the Parent Cell is NOT Applicable and
       * No values associated with it */
      if (iCellValue == -1)
      {
        return GetDLOVCacheKeyNA(m_rtList);
      }

      if (cacheItem == null)
      {
	cacheItem = m_parent.GetLovCacheItem(dependsOn, m_fromCache);
      }

      string cacheKey = cacheItem.GetCacheKey(); //Get C_LovA part of cache key

      if (String.IsNullOrEmpty(cacheKey))
      {
        return null;
      }

      return m_rtList.ListBinding.Id + "_" + cacheKey + "_" + iCellValue.ToString();
    }//DLOV GetCacheKey

    /// GetValidCellValues
    /// Returns all the VALID CELL VALUES in the LOV from the LOVCache
    private void GetValidCellValues()
    {
      Object[] cachedCellValues = GetCachedCellValues();

      int cachedCellValuesCount = cachedCellValues == null ? 0 : cachedCellValues.Length;

      m_defaultCellValue = cachedCellValuesCount == 0 ? null : cachedCellValues[0];

      String dataType = m_rtList.ListBinding.DataType;
      String val = CellValueHelper.GetCanonicalStringFromCellValue(m_defaultCellValue, dataType);

      m_mapValidCellValues = new Dictionary<String, int>(cachedCellValuesCount, StringComparer.OrdinalIgnoreCase);

      int iCachedItem = 0; // 1st cached value

      bool hasNullValue = m_rtList.ListBinding.HasNullValue; // capturing the  value as null values will be added in the loop so iCachedItem would be changed
      if (hasNullValue || m_cItems == 0)
      {
        // skip first value (it will be null)
        iCachedItem--; // -1
      }

      m_mapValidCellValues.Add(val, iCachedItem);

      // cached item with index zero could add a null value if exist so we are skip it -
      for (int cmItem = 1; cmItem < cachedCellValuesCount; cmItem++)
      {
        val = CellValueHelper.GetCanonicalStringFromCellValue(cachedCellValues[cmItem], dataType);

        // some values of the LOV may be the same; the first index is kept
        if( !m_mapValidCellValues.ContainsKey(val))
        {
          iCachedItem = cmItem;

          if (hasNullValue)
          {
            iCachedItem--;
          }

          m_mapValidCellValues.Add(val, iCachedItem);
        }
      }
    } //GetValidCellValues

    /// SetCellValueFromCache
    /// if the item's value exists in the lov cache then its ok otherwise we just set the item's value to default
    private void SetCellValueFromCache(ExcelRange cell)
    {
      int iCachedItem;

      if (!FindCellValueInCachedItems(cell.Value2, out iCachedItem))
      {
        cell.Value2 = m_defaultCellValue;
      }
    } //SetCellValueFromCache

    /// ReadCountItemsFromSheet
    ///
    private int ReadCountItemsFromSheet(int sheetRow)
    {
      ExcelRange cell = m_sheet.GetCell(sheetRow, ColumnCountItems);

      // backward compatibility check: count might not exist
      if (cell == null)
      {
	return 0;
      }

      Object cValue = cell.Value2;
      // backward compatibility check: count might not be Cached
      if (cValue == null)
      {
        return 0;
      }

      return int.Parse(cValue.ToString());
    } //ReadCountItemsFromSheet

    /// ReadListItemsFromCacheSheet
    ///
    private ListItems ReadListItemsFromCacheSheet(ExcelNamedRange namedRange)
    {
      if (namedRange == null)
      {
        return null;
      }

      int sheetRow = namedRange.GetRange().SheetRow;

      if(ReadCountItemsFromSheet(sheetRow) == 0)
      {
        return null;
      }

      string strXml = TempExcelUtils.JoinString(m_sheet.GetCell(sheetRow + 1, ColumnXmlStart));

      if(string.IsNullOrEmpty(strXml))
      {
        return null;
      }

      Object obj = XmlHelper.DeserializeXmlFragment(strXml, typeof(ListItems));

      return obj as ListItems;
    } //ReadListItemsFromCacheSheet

    /// WriteNamedRange
    ///
    /// writes the model list items to the range maintaining the first row for
    /// the range name, the count and the values of the cache
    /// second row for the xml of the list items
    static ExcelNamedRange WriteNamedRange(ExcelWorksheet sheet,
					   string rangeName,
					   ExcelNamedRange namedRange,
					   CtrlListBinding list,
					   ListItems modelItems)
    {
      int columnStart = ColumnNullValue;

      int sheetRow = 2;
      bool init = false;

      if (namedRange == null)
      {
	sheetRow = sheet.GetUsedRange().CountRows + 1;

	// each cache uses two rows; start on an even row
	if (sheetRow % 2 == 1)
	{
	  sheetRow++;
	}
      }
      else
      {
	sheetRow = namedRange.GetRange().SheetRow;
	init = true;
      }

      int cItems = modelItems == null || modelItems.Items == null ? 0 : modelItems.Items.Length;

      int columnEnd = columnStart;

      if (cItems != 0)
      {
        columnEnd = columnStart +  cItems;

        if (!list.HasNullValue)
        {
          columnStart++;
        }
      }


      // get cacheRange
      namedRange = sheet.GetRange(sheetRow, columnStart,
				  sheetRow, columnEnd).
	      CreateOrUpdateNamedRange(rangeName, false);

      ExcelRange cell = sheet.GetCell(sheetRow, ColumnLovName);

      if (init)
      {
	cell.GetEntireRow().Clear();
      }

      cell.Value2 = rangeName;

      cell = sheet.GetCell(sheetRow, ColumnCountItems);
      cell.Value2 = cItems.ToString();

      int sheetColumn = 0;

      ExcelRange xmlCell = null;
      StringBuilder cacheXml = null;
      int cellCount = 0;
      int iRowItemStart = sheetRow + 1;

      if (cItems > 0)
      {
        xmlCell = sheet.GetCell(iRowItemStart,ColumnXmlStart);

        if (init)
        {
            xmlCell.GetEntireRow().Clear();
        }

        cacheXml = XmlHelper.SerializeXmlFragment(modelItems);
        //Bug:14754220
        //The max characters in a cell can only be 32767
        cellCount = TempExcelUtils.SplitString(cacheXml, xmlCell, 32767);
      }

      sheet.GetCell(iRowItemStart, ColumnXmlCellCount).Value2 = cellCount.ToString();

      //write the null value first if the list has one or is empty
      bool empty = cItems == 0 || list.HasNullValue;

      sheetColumn = 0;

      // batch write for fast write
      ExcelRangeWriter writer = new ExcelRangeWriter(namedRange.GetRange());

      if (empty)
      {
        writer.SetColumnValue(sheetColumn++, list.NullValue);
      }

      for (int i = 0; i < cItems; i++)
      {
        ListItem item = modelItems.Items[i];
        writer.SetColumnValue(sheetColumn++, item.Value);
      }

      writer.Flush();

      return namedRange;
    } //WriteNamedRange

     /// ListItemsEqual
    ///
    static bool ListItemsEqual(ListItems list1,
			       ListItems list2)

    {
      int cItems = list1 == null || list1.Items == null ? 0 : list1.Items.Length;
      int cachedCItems = list2 == null || list2.Items == null ? 0 : list2.Items.Length;

      if (cItems != cachedCItems)
      {
	return false;
      }

      for (int i = 0; i < cItems; i++)
      {
	ListItem item1 = list1.Items[i];
	ListItem item2 = list2.Items[i];

	if (string.IsNullOrEmpty(item1.RowKey))
	{
	  if (!string.IsNullOrEmpty(item2.RowKey))
	  {
	    return false;
	  }
	}
	else if (!item1.RowKey.Equals(item2.RowKey))
	{
	  return false;
	}

	if (string.IsNullOrEmpty(item1.Value))
	{
	  if (!string.IsNullOrEmpty(item2.Value))
	  {
	    return false;
	  }
	}
	else if (!item1.Value.Equals(item2.Value))
	{
	  return false;
	}
      }

      return true;
    } //ListItemsEqual

    private void CreateDLOVNamedRangesNA(RTList rtList)
    {
      List<RTList> dependentLOVs =rtList.DependentLOVs;

      if (dependentLOVs == null || dependentLOVs.Count == 0 )
      {
        return;
      }

      string  BCPrefix = GetCacheKeyPrefix(rtList.ListBinding.BindingContainer, true);
      foreach(RTList dependentList in dependentLOVs)
      {
        // get cache name - Bug 13458324 need to cache "NA" in the LovCache
	string cacheName = BCPrefix + GetDLOVCacheKeyNA(dependentList);
        ExcelNamedRange namedRange = m_sheet.Workbook.FindNamedRange(cacheName);

	// add/update cache
        namedRange = WriteNamedRange(m_sheet, cacheName, namedRange, dependentList.ListBinding, null);
       CreateDLOVNamedRangesNA(dependentList);
      }
    }

    /// ReportCacheCreationError
    ///
    private void ReportCacheCreationError(Exception ex)
    {
      string errorMessage;

      if(!m_rtList.HasDependentLOVs)
      {
	errorMessage = RTErrors.LovCacheError.GetMessage(m_rtList.ListBinding.Id);
      }
      else
      {
	errorMessage = RTErrors.DlovCacheError.GetMessage(m_rtList.ListBinding.Id);
      }

      // wrap restore savepoint exceptions so that they are reported
      if (ex is oracle.adf.client.windows.datamanager.exception.RestoreSavepointException)
	ex = new RTErrors.RestoreSavepointException(ex);

      MsgUtils.ReportError(errorMessage, ex);

      m_parent.MapLovNames[m_rangeName] = false;
    } //ReportCacheCreationError

    private ExcelNamedRange EnsureDLOVNamedRange()
    {
      // if TopLevel LOV cache is not present then return null

      if (!IsTopLevelLOVCached())
      {
        return null;
      }

      return CachedNamedRange;
    } //EnsureDLOVNamedRange

    //--------------------------------------------------------------------
    // this function checks whether the cache of the top level LOV exists;
    // if this is not known yet, it tries to create it

    private bool IsTopLevelLOVCached()
    {
      LovCacheItem topLevelCache = TopLevelLovCacheItem();

      // determines the key
      string key = topLevelCache.RangeName;
      if (key == null)
      {
        return false;
      }

      // check in the LOV map
      bool isCached;
      if (m_parent.MapLovNames.TryGetValue(key, out isCached))
      {
        return isCached;
      }

      // if we don't know, try creating the LOV cache (may fail in hard to
      // determine ways)
      ExcelNamedRange namedRange = topLevelCache.EnsureNamedRange();

      return namedRange != null;
    } //IsTopLevelLOVCached

    private LovCacheItem TopLevelLovCacheItem()
    {
      if (m_rtList.DependsOnLov == null)
      {
        return this;
      }

      RTList parent = m_rtList.DependsOnLov;
      while (parent.DependsOnLov != null)
      {
        parent = parent.DependsOnLov;
      }

      return m_parent.GetLovCacheItem(parent, m_fromCache);
    } // TopLevelLovCacheItem

    #endregion private methods...

    #region data members...

    private LovCache  m_parent;
    private RTList    m_rtList;
    private ExcelWorksheet m_sheet;
    private bool      m_fromCache;

    private string    m_rangeName;
    private int       m_cItems = -1; // current LOV length
    private Object    m_defaultCellValue;         // set to actual value (not canonical)
    private Dictionary<String, int> m_mapValidCellValues;  // cell value string -> index
    private ListItems m_listItems;                // current list

    #endregion data members...
  } //LovCacheItem
}
