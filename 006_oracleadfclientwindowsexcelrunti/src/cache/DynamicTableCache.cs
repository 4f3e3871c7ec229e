using System;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.om.api;

namespace oracle.adf.client.windows.excel.runtime.cache
{    
    /// <summary>
    /// Manages cache state for runtime <code>TableViewAttributesModules</code> controls
    /// which point to column factories.
    /// </summary>
    /// <remarks>
    /// This stores extra data in a single hidden worksheet with a simple layout, if it 
    /// does not already exist.
    /// </remarks>
    internal sealed class DynamicTableCache
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the DynamicTableCache class.
        /// </summary>
        /// <param name="workbook">The workbook.</param>
        /// <param name="veryHideSpecialSheets">Whether we should very hide special sheets.</param>
        internal DynamicTableCache(ExcelWorkbook workbook, bool veryHideSpecialSheets)
        {
            m_sheet = workbook.FindOrCreateHiddenWorksheet(
                WorksheetName,
                veryHideSpecialSheets);
            TempExcelUtils.CheckWorkSheetVersionAndClear(m_sheet, CurrentWorksheetVersion, 
                WorksheetVersionCellAddr);
        }

        #endregion

        /// <summary>
        /// Gets a DynamicColumnCache for the specified externally-provided worksheet, row,
        /// table, and dynamic attribute generator.
        /// </summary>
        /// <param name="rtSheet">The runtime sheet.</param>
        /// <param name="rtSheetRow">The runtime sheet row.</param>
        /// <param name="tableId">The table ID to get a cache for.</param>
        /// <param name="decId">The dynamic attribute generator ID to get a cache for.</param>
        /// <returns>The cache.</returns>
        /// <remarks>
        /// Only one row per table/dynamic generator pair is cached.
        /// </remarks>
        internal DynamicColumnCache GetDynamicColumnCache(ExcelWorksheet rtSheet, int rtSheetRow, string tableId, string decId)
        {
            string key = DynamicColumnCache.GetKey(tableId, decId);
            ExcelRangeArea usedRange = m_sheet.GetUsedRange();

            // Scan all first column values in [2 .. sheetextentrow] for a matching key.
            int firstRow = 2;
            int lastRow = usedRange.SheetExtentRow;
            bool newEntry = true;
            int mdSheetRowOffset = 0;
            if (lastRow > firstRow)
            {
                ExcelRangeReader reader = new ExcelRangeReader(m_sheet.GetRange(firstRow, 1, lastRow, 1));
                for (int ri = reader.CurrentRowIndex; ri < reader.CountRows; ri += 2)
                {
                    reader.CurrentRowIndex = ri;
                    object entry = reader.GetColumnValue(0);
                    if (key.Equals(entry))
                    {
                        mdSheetRowOffset = firstRow + ri;
                        newEntry = false;
                        break;
                    }
                }
            }

            if (newEntry)
            {
                // No key found - after last used row, a new key and its dynamic columns are supposed to be written.
                mdSheetRowOffset = lastRow + 1;
            }

            // Create a data cache instance to retrieve or store the data in the appropriate rows.
            return new DynamicColumnCache(key, rtSheet, rtSheetRow, m_sheet, mdSheetRowOffset, newEntry);
        }
        
        /// <summary>
        /// Terminates this table's dynamic column cache, cleaning up any acquired resources.
        /// </summary>
        internal void Terminate()
        {
            if (m_sheet != null)
            {
                m_sheet.Delete();
            }
        }

        /// <summary>
        /// Gets the layout version of the worksheet provided - this can be used for checking for 
        /// equality of layouts between DynamicColumnCaches.
        /// </summary>
        /// <param name="workbook">The workbook.</param>
        /// <returns>The layout version, or <c>String.Empty</c> if there is no worksheet.</returns>
        internal static string GetLayoutVersion(ExcelWorkbook workbook)
        {
            ExcelWorksheet sheet = workbook.GetWorksheetByName(WorksheetName);
            if (sheet == null)
            {
                return string.Empty;
            }

            return TempExcelUtils.GetWorksheetVersion(sheet, WorksheetVersionCellAddr);
        }

        #region Member variables

        private ExcelWorksheet m_sheet;

        #endregion

        #region Constants

        // Storage worksheet name and version number.
        // NOTE: The name of the worksheet, and the location of the version number have changed
        // vs. metadataV1 - this allows us to load and save dynamic layouts in resource bundles
        // as well - the hidden worksheet abstraction prevents the caller from caring about how
        // other worksheets are uniquely identified.
        private const string WorksheetName = "_ADFDI_DynamicTable";
        private const string CurrentWorksheetVersion = "2";

        // Storage worksheet cell addresses for the version number.
        private const string WorksheetVersionCellAddr = "$A$1";

        #endregion
    }
}
