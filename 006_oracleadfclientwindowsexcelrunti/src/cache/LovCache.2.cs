using System;
using oracle.adf.client.windows.excel.runtime.uicomponent;
using System.Collections.Generic;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.common.util;

namespace oracle.adf.client.windows.excel.runtime.cache
{
    internal sealed class LovCache
    {
        private const int MaxCacheItems = 20;
        private bool m_optimizeLookup;

        /// <summary>
        /// The worksheet version.
        /// </summary>
        private const string CurrentWorksheetVersion = "3";
        /// <summary>
        /// Cell for the worksheet version.
        /// </summary>
        private const string WorksheetVersionCellAddr = "$A$1";

        /// <summary>
        /// The name of the hidden LOV worksheet.
        /// </summary>
        private const string WorksheetName  = "_ADFDI_LOV";

        /// <summary>
        /// The underlying worksheet.
        /// </summary>
        private ExcelWorksheet m_sheet;

        /// <summary>
        /// The workbook containing this lov cache.
        /// </summary>
        private ExcelWorkbook Workbook
        {
            get;
            set;
        }

        /// <summary>
        /// <c>true</c> if the lov cache worksheet should be very hidden.
        /// </summary>
        private bool VeryHideLOVSheet
        {
            get;
            set;
        }

        /// <summary>
        /// The dictionary of valueset names defined in this workbook.
        /// </summary>
        private Dictionary<string, bool> m_mapLovNames = new Dictionary<string,bool>();

        internal LovCache(ExcelWorkbook workbook, bool veryHideSpecialSheets)
        {
            Workbook = workbook;
            VeryHideLOVSheet = veryHideSpecialSheets;
        }

        /// <summary>
        /// Gets the underlying cache worksheet.
        /// </summary>
        private ExcelWorksheet HiddenLovSheet
        {
            get
            {
                if (m_sheet == null)
                {
                    m_sheet = Workbook.FindOrCreateHiddenWorksheet(WorksheetName, VeryHideLOVSheet);
                    VersionedWorksheet.CheckWorksheetVersionAndClear(m_sheet,
                        CurrentWorksheetVersion, WorksheetVersionCellAddr);
                }
                return m_sheet;
            }
        }

        /// <summary>
        /// The dictionary of valueset names defined in this workbook.
        /// </summary>     
        internal Dictionary<string, bool> MapLovNames
        {
            get { return m_mapLovNames; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether valueset look up will be
        /// cached or not.
        /// </summary>
        internal bool OptimizeLookup
        {
            get { return m_optimizeLookup; }
            set 
            { 
                if (m_optimizeLookup == value)
                    return;
                m_optimizeLookup = value;
                m_mapLovCacheItems = null;
            }
        }

        private Dictionary<RTList, LovCacheItem> m_mapLovCacheItems;

        internal LovCacheItem GetLovCacheItem(RTList rtList, bool fromCache)
        {
            if (!fromCache || !m_optimizeLookup)
                return new LovCacheItem(this, rtList, HiddenLovSheet, fromCache);

            if (m_mapLovCacheItems == null)
            {
                m_mapLovCacheItems = new Dictionary<RTList, LovCacheItem>(MaxCacheItems);
            }
            else if (m_mapLovCacheItems.ContainsKey(rtList))
            {
                return m_mapLovCacheItems[rtList];
            }

            LovCacheItem lovCacheItem = new LovCacheItem(this, rtList, HiddenLovSheet, fromCache);
            if (m_mapLovCacheItems.Count < MaxCacheItems)
            {
                m_mapLovCacheItems.Add(rtList, lovCacheItem);
            }

            return lovCacheItem;
        }

        internal void Terminate()
        {
            m_mapLovNames.Clear();

	        if (m_sheet == null)
		        return;

            ExcelRangeArea area           = m_sheet.GetUsedRange();
	        int iLastRow	              = area.SheetExtentRow;
	        int iRow		              = 2;
	
            if (iRow <= iLastRow)
            {
	            for(ExcelRangeReader rdr = new ExcelRangeReader(m_sheet.GetRange(iRow, 1, iLastRow, 1));
		            iRow < iLastRow; 
		            iRow += 2
		           )
                {
                    rdr.CurrentSheetRowIndex = iRow;
                    
		            string strLOVName = rdr.GetColumnValue(0) as string;
                    if (!String.IsNullOrEmpty(strLOVName))
			            Workbook.DeleteNamedRange(strLOVName);
	            }
            }
	
	        m_sheet.Delete();

        }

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
                workbook.GetWorksheetByName(WorksheetName);
            if (sheet == null)
                return String.Empty;
            
            return VersionedWorksheet.GetWorksheetVersion(sheet,
                WorksheetVersionCellAddr);
        }
    }
}
