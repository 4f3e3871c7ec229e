using System;
using System.Collections.Generic;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.uicomponent;
using oracle.adf.client.windows.excel.runtime.uicomponent.table;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.runtime.expression;
using oracle.adf.client.windows.excel.common;

namespace oracle.adf.client.windows.excel.runtime.cache
{
    /// <summary>
    /// Internal cache management class that caches tree data (attributes). 
    /// </summary>
    internal sealed class TableAttributeDataCache : IBindable
    { 
        private TableAttributeDataCache() { }

        public TableAttributeDataCache(RTTable table, CachedTreeAttribute[] cachedRowAttributes)
        {
           m_rtTable = table;
           m_mdCachedAttrs = cachedRowAttributes;
        }

        public void Bind()
        {
            m_cachedAttrs.Clear();
            m_cCachedAttributes = 0;

            if (m_mdCachedAttrs == null)
            {
                return;
            }

            foreach (CachedTreeAttribute attr in m_mdCachedAttrs)
            {
                TreeNodeAttributeExpression expr = attr.Value;
                RTStringExpression rtCachedAttr = new RTStringExpression(m_rtTable.RuntimeWorksheet, this, expr);
                rtCachedAttr.Bind();
                m_cachedAttrs.Add(rtCachedAttr);
            }
            m_cCachedAttributes = m_cachedAttrs.Count;
        }

        /// <summary>
        /// Clears the entire cached data
        /// </summary>
        public void ClearAllCachedData()
        {
            // Sheet is not initiated, nothing can be to the sheet is needed to be cleared.
            if (m_cCachedAttributes == 0)
            {
                return;
            }

            // Try to get the cache sheet
            GetHiddenSheet(false);
            if (m_cacheSheet != null)
            {
                // Clear the whole sheet and write its version again.
                m_cacheSheet.Clear();
                VersionedWorksheet.SetWorksheetVersion(m_cacheSheet, CacheVersion, CacheVersionCell);

                // Now a sheet with the proper version exists.
                m_versionMismatch = false;
            }
        }

        /// <summary>
        /// Clears the cached data of the given row if any cached data exists
        /// </summary>
        /// <param name="rowRef"></param>
        public void ClearCachedAttributeRowData(string rowRef)
        {
            // Nothing to do if the table does not have any attributes marked as "Needed after save" or rowRef is not given.
            if (m_cCachedAttributes == 0 || string.IsNullOrEmpty(rowRef))
            {
                return;
            }

            // Try to get the cache sheet
            GetHiddenSheet(false);
            if (m_cacheSheet == null || m_versionMismatch)
            {
                return;
            }

            // Get the cached attribute row cell
            ExcelRange cachedAttrRowCell = m_cacheSheet.GetRange(rowRef);

            // No values, nothing to do
            if (CountCachedAttributes(cachedAttrRowCell) != m_cCachedAttributes)
            {
                return;
            }

            // Clear the attributes
            GetAttributesRange(cachedAttrRowCell.SheetRow).Clear();

            // Mark the appropriate cell in the row as no longer containing this attribute
            cachedAttrRowCell.Value2 = 0.ToString();
        }

        /// <summary>
        /// Clears the cached data of the current row if any cached data exists
        /// </summary>
        public void ClearCachedAttributeRowData()
        {
            ClearCachedAttributeRowData(CurrentRowRef);
        }

        /// <summary>
        /// Checks if the cached data exists for the given cell
        /// </summary>
        /// <param name="rowRef"></param>
        /// <returns>Return the indication if the cache data exists</returns>
        public bool HasCachedAttributeData(string rowRef)
        {
            // Nothing to do if the table does not have any attributes marked as "Needed after save" or rowRef is not given.
            if (m_cCachedAttributes == 0 || string.IsNullOrEmpty(rowRef))
            {
                return false;
            }

            // Try to get the cache sheet
            GetHiddenSheet(false);
            if (m_cacheSheet == null || m_versionMismatch)
            {
                return false;
            }

            ExcelRange cachedAttrRowCell = m_cacheSheet.GetRange(rowRef);
            return (CountCachedAttributes(cachedAttrRowCell) == m_cCachedAttributes);
        }

        /// <summary>
        /// Terminates the cache and releases all resources
        /// </summary>
        public void Terminate()
        {
            GetHiddenSheet(false);
            if (m_cacheSheet != null)
            {
                m_cacheSheet.Delete();
                m_cacheSheet = null;
            }
        }

        /// <summary>
        /// Transfers the values of the cached attribute data from the given row to the model
        /// </summary>
        /// <param name="rowRef"></param>
        /// <param name="changesOnly"></param>
        /// <returns>True if the cached data exists</returns>
        public bool TransferCachedAttributeRowDataToModel(string rowRef, bool changesOnly)
        {
            // Nothing to do if the table does not have any attributes marked as "Needed after save" or rowRef is not given.
            if (m_cCachedAttributes == 0 || string.IsNullOrEmpty(rowRef))
            { 
                return false;
            }

            // Try to get the cache sheet
            GetHiddenSheet(false);
            if(m_cacheSheet == null || m_versionMismatch)
            {
                return false;
            }

            // Get the cached attribute row cell
            ExcelRange cachedAttrRowCell = m_cacheSheet.GetRange(rowRef);
            
            // No values, nothing to do
            if (CountCachedAttributes(cachedAttrRowCell) != m_cCachedAttributes)
            {
                return false;
            }

            bool dirtied = false;

            // Transfer the cached values to the model
            for (int j = 0; j < m_cCachedAttributes; j++)
            { 
                RTStringExpression rtCachedAttr = m_cachedAttrs[j];

                string canonicalValue = CellValueHelper.GetCanonicalStringFromCellValue(cachedAttrRowCell.GetOffset(0, j + 1).Value2, rtCachedAttr.DataType);
                dirtied |= rtCachedAttr.SetValue(canonicalValue, changesOnly, false);
            }
            return dirtied;
        }

        /// <summary>
        /// Transfers the values of the cached attribute data from the current row to the model
        /// </summary>
        /// <param name="changesOnly"></param>
        /// <returns>True if the cached data exists</returns>
        public bool TransferCachedAttributeRowDataToModel(bool changesOnly)
        {
            return TransferCachedAttributeRowDataToModel(CurrentRowRef, changesOnly);
        }

        /// <summary>
        /// Transfers the model data to the cached data row
        /// </summary>
        public void TransferModelDataToCachedAttributeRow()
        {
            // If the table does not have any attributes marked as "Needed after save", there is nothing to do.
            if (m_cCachedAttributes == 0)
            {
                return;
            }

            // Read the row cache data from the current row
            RowCache rowCacheData = m_rtTable.ReadRowCacheData();

            // If the row cache data is invalid, skip the row
            if (rowCacheData.IsInvalidCacheString)
            {
                return;
            }

            // Create an empty Cache worksheet if not exists
            GetHiddenSheet(true);

            // If the version mismatches, the cache should be considered empty
            if (m_versionMismatch)
            {
                rowCacheData.RowRef = null;
            }

            // It means that the current row is new and no cache row has been allocated.
            bool cacheRowIsMissing = string.IsNullOrEmpty(rowCacheData.RowRef);
            if (cacheRowIsMissing)
            { 
                // Add a new cached row in the hidden Cache worksheet of the table
                int sheetExtentRow = m_cacheSheet.GetUsedRange().SheetExtentRow;

                // If the row extent is the first row of the sheet, then write the attribute headers
                if (sheetExtentRow == 1)
                { 
                    WriteAttributeHeaders();
                }

                // Calculate the Excel reference of the row cache to be used
                rowCacheData.RowRef = ExcelRangeStringUtils.GetA1CellString(sheetExtentRow + 1, 1);
            }

            // Get the cache row Excel range
            ExcelRange cachedAttrRowCell = m_cacheSheet.GetRange(rowCacheData.RowRef);
            ExcelRangeWriter cacheSheetRowWriter = new ExcelRangeWriter(GetAttributesRange(cachedAttrRowCell.SheetRow));
            
            // Set the cached attribute values
            for (int j = 0; j < m_cCachedAttributes; j++)
            {
                //pass cell's value first to ensure that the type conversion is done properly
                string value = CellValueHelper.GetCellValueFromBinding(m_cachedAttrs[j].Value);
                cacheSheetRowWriter.SetColumnValue(j, value);
            }
            cacheSheetRowWriter.Flush();
            cachedAttrRowCell.Value2 = m_cCachedAttributes.ToString();

            // Update the row cache data with a reference to the cached row
            if (cacheRowIsMissing)
            {
                m_rtTable.WriteRowCacheData(rowCacheData);
            }
        }

        private int CountCachedAttributes(ExcelRange cachedRowCell)
        {
            if (cachedRowCell == null)
            {
                return 0;
            }

            object strVal = cachedRowCell.Value2;
            string strCount = strVal == null ? null : strVal.ToString();

            int count = 0;
            if (string.IsNullOrEmpty(strCount) ||
                !Int32.TryParse(strCount, out count) ||
                count != m_cCachedAttributes)
            {
                return 0;
            }
            return count;
        }

        private ExcelRange GetAttributesRange(int sheetRow)
        {
            int firstCol = CachedAttrReferenceColumn;
            int lastCol = firstCol + (m_cCachedAttributes - 1 /*first*/);

            return m_cacheSheet.GetRange(sheetRow, firstCol, sheetRow, lastCol);
        }

        private void GetHiddenSheet(bool createIfNotFound)
        {
            if (m_cacheSheet != null)
            {
                return;
            }

            string sheetName = CacheSheetNamePrefix + m_rtTable.Id;

            ExcelWorkbook wb = m_rtTable.RuntimeWorksheet.Worksheet.Workbook;

            m_cacheSheet = wb.GetWorksheetByName(sheetName);
            if (m_cacheSheet == null && createIfNotFound)
            {
                m_cacheSheet = wb.CreateHiddenWorksheet(sheetName, ShouldVeryHide());
                VersionedWorksheet.SetWorksheetVersion(m_cacheSheet, CacheVersion, CacheVersionCell);
                m_versionMismatch = false;
            }
            else if(m_cacheSheet != null)
            {
                // The version mismatch should be detected at this point regardless of the createIfNotFound flag value.
                String sheetVersion = VersionedWorksheet.GetWorksheetVersion(m_cacheSheet, CacheVersionCell);
                m_versionMismatch = (!CacheVersion.Equals(sheetVersion));

                // It is not allowed to write into the cache sheet with a different version: it can destroy the row cache references.
                if (m_versionMismatch)
                {
                    VersionedWorksheet.CheckWorksheetVersionAndClear(m_cacheSheet, CacheVersion, CacheVersionCell);
                }
            }
        }

        private bool ShouldVeryHide()
        {
            return m_rtTable.RuntimeWorksheet.Controller.IsRuntimeMode;
        }

        private void WriteAttributeHeaders()
        {
            ExcelRangeWriter cacheSheetRowWriter = new ExcelRangeWriter(GetAttributesRange(1 /*header row*/));
            for (int j = 0; j < m_cCachedAttributes; j++)
            {
                cacheSheetRowWriter.SetColumnValue(j, m_cachedAttrs[j].TableAttributeId);
            }
            cacheSheetRowWriter.Flush();
        }

        private string CurrentRowRef
        {
            get
            {
                return m_rtTable.ReadRowCacheData().RowRef;
            }
        }

        public RTBaseTable ParentTable
        {
            get { return m_rtTable; }
        }
        private ExcelWorksheet m_cacheSheet; // Cache worksheet
        RTTable m_rtTable;                   // Associated table

        // Cached attribute 
        private CachedTreeAttribute[] m_mdCachedAttrs;
        private IList<RTStringExpression> m_cachedAttrs = new List<RTStringExpression>();
        private int m_cCachedAttributes;
        
        // Version of the Cache worksheet
        private const string CacheVersion = "2";
        private const string CacheVersionCell = "$A$1";

        // Name prefix of the hidden Cache worksheet
        private const string CacheSheetNamePrefix = "_ADFDI_Attr_";

        // First column of the cached attribute values
        private const int CachedAttrReferenceColumn = 2;

        private bool m_versionMismatch;
    }
}
