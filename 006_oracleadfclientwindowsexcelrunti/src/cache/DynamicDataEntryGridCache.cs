/*
 * Manages the metadata worksheet that holds dynamic column entries. On construction it hands the
 * sheet, version "2" and cell A1 to TempExcelUtils.CheckWorkSheetVersionAndClear. An entry lookup
 * scans the keys in column A from row 2 in steps of two rows. If no key matches, a new entry is
 * placed directly below the last used row. Either way a DynamicDataEntryColumnCache is returned,
 * bound to the chosen metadata row.
 */
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.om.api;

namespace oracle.adf.client.windows.excel.runtime.cache
{
  internal sealed class DynamicDataEntryGridCache
  {
    public DynamicDataEntryGridCache(ExcelWorksheet sheet)
    {
      m_sheet = sheet;

      TempExcelUtils.CheckWorkSheetVersionAndClear(
        m_sheet, CurrentWorksheetVersion, WorksheetVersionCellAddr);
    }

    public DynamicDataEntryColumnCache GetDynamicDataEntryColumnCache(
            ExcelWorksheet rtSheet, int rtSheetRow, string degId, string decId)
    {
      string key = DynamicDataEntryColumnCache.GetKey(degId, decId);

      ExcelRangeArea used = m_sheet.GetUsedRange();
      const int offsetFromTop = 2; // Entries start below the version cell
      const int step = 2; // Each entry spans two rows
      const int left = 1; // ...and its key is in column A
      // Last used row of the sheet. It bounds the key scan and places new entries.
      int bottom = used.SheetExtentRow;
      bool newEntry = true;
      int mdSheetRow = 0;
      if (bottom > offsetFromTop)
      {
        // Find the right cache entry
        ExcelRange keys = m_sheet.GetRange(offsetFromTop, left, bottom, left);
        ExcelRangeReader keyReader = new ExcelRangeReader(keys);
        // rowIndex is relative to row 2, so a match at rowIndex 2 means the entry starts on sheet
        // row 4. Stepping by two skips each entry's count row.
        for (int rowIndex = keyReader.CurrentRowIndex; rowIndex < keyReader.CountRows; rowIndex += step)
        {
          keyReader.CurrentRowIndex = rowIndex;
          object entryKey = keyReader.GetColumnValue(0);
          // string.Equals(object) only matches a string cell value with the same text; a key
          // stored as a number would not match.
          if (key.Equals(entryKey))
          {
            mdSheetRow = offsetFromTop + rowIndex;
            newEntry = false;
            break;
          }
        }
      }

      if (newEntry)
      {
        // A new entry goes in the first row below the used range. Nothing is written until the
        // returned cache is flushed.
        mdSheetRow = bottom + 1;
      }

      DynamicDataEntryColumnCache result = new DynamicDataEntryColumnCache(
              key, rtSheet, rtSheetRow, m_sheet, mdSheetRow, newEntry);
      return result;
    }

    public void Terminate()
    {
      if (m_sheet != null)
      {
        // Deletes the whole metadata sheet; this instance still holds the reference afterwards.
        m_sheet.Delete();
      }
    }

    public static string GetLayoutVersion(ExcelWorkbook workbook)
    {
      ExcelWorksheet ws = workbook.GetWorksheetByName("_ADFDI_DynamicTable");

      // An empty string means the dynamic table sheet does not exist in the workbook.
      if (ws == null)
        return string.Empty;
      else
        return TempExcelUtils.GetWorksheetVersion(ws, WorksheetVersionCellAddr);
    }

    #region Private Members

    #region Static Members

    private const string CurrentWorksheetVersion = "2";

    #endregion

    private const string WorksheetVersionCellAddr = "$A$1"; // Sheet and workbook neutral, no need to build it dynamically
    private ExcelWorksheet m_sheet;

    #endregion
  }
}
