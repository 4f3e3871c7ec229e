/*
 * Keeps, for one dynamic column of a table, the list of attribute IDs and the runtime-sheet column
 * each attribute maps to, stored as a two-row entry on a metadata sheet. The first row holds the
 * key in column 1 and the IDs from column 2. The second row holds the attribute count in column 1
 * and, from column 2, cell reference formulas pointing at row rtSheetRow of the runtime sheet.
 * ReadCache loads lazily on first access, and Flush writes back only when dirty. After a write the
 * in-memory lists are dropped so the next access re-reads the sheet. Column 0 marks an attribute
 * with no visible sheet column.
 */
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.om.api;
using System;
using System.Collections.Generic;

namespace oracle.adf.client.windows.excel.runtime.cache
{
  internal sealed class DynamicDataEntryColumnCache
  {
    public DynamicDataEntryColumnCache(
            string key, ExcelWorksheet rtSheet, int rtSheetRow, ExcelWorksheet mdSheet, int mdSheetRow,
            bool newEntry)
    {
      m_mdSheet = mdSheet;
      m_mdSheetRow = mdSheetRow;
      m_rtSheet = rtSheet;
      m_rtSheetRow = rtSheetRow;

      m_newEntry = newEntry;
      // A new entry starts empty and dirty without touching the sheet, so a later Flush writes at
      // least the key and a count of 0.
      if (newEntry)
      {
        m_read = true;
        m_key = key;
        m_dirty = true;
        ResetMemberVariables();
      }
    }

    public string Key
    {
      get
      {
        ReadCache();
        return m_key;
      }
      set
      {
        m_key = value;
        m_dirty = true;
      }
    }

    public bool IsNewCacheEntry
    {
      get
      {
        return m_newEntry;
      }
    }

    public int AttributeCount
    {
      get
      {
        ReadCache();
        return m_cAttrs;
      }
    }

    public int VisibleAttributeCount
    {
      get
      {
        ReadCache();
        return m_cVisibleSheetColumns;
      }
    }

    public int LeftmostVisibleColumn
    {
      get
      {
        ReadCache();
        return m_rtLeftmostSheetColumn;
      }
    }

    /// <summary>
    /// True only when the visible columns ascend in list order and no attribute has column 0.
    /// DeleteAttribute relies on this to stop its scan early.
    /// </summary>
    private bool AllAttributesSortedAndVisible
    {
      get
      {
        return m_rtSheetColumnsSorted && m_cAttrs == m_cVisibleSheetColumns;
      }
    }

    public void Flush()
    {
      WriteCache();
    }

    /// <summary>
    /// For example, table "T1" and column "C2" give the key "T1.C2".
    /// </summary>
    public static string GetKey(string tableID, string dynamicColumnID)
    {
      return tableID + SeparatorChar + dynamicColumnID;
    }

    public string GetAttribute(int index)
    {
      ReadCache();
      // The index is not range-checked here; an out-of-range index throws from the list indexer.
      return m_attrIds[index];
    }

    public int GetOriginColumn(int index)
    {
      ReadCache();
      return m_rtSheetColumns[index];
    }

    /// <summary>
    /// The origin cell is the reference formula on the count row, at column 2+index. The three
    /// origin methods work on the sheet directly, not on m_rtSheetColumns.
    /// </summary>
    public ExcelRange GetOrigin(int index)
    {
      ExcelRange cell = GetOriginCell(index);
      return cell.GetCellRangeReference();
    }

    public string GetOriginAddress(int index)
    {
      ExcelRange cell = GetOriginCell(index);
      return cell.GetCellRangeReferenceFormula();
    }

    public void SetOriginAddress(int index, string address)
    {
      ExcelRange cell = GetOriginCell(index);
      // Rewrites only the sheet formula. The in-memory column list and the dirty flag are left
      // alone.
      cell.SetCellRangeReference(address);
    }

    public void InsertAttribute(string attributeId, int sheetColumn, int index)
    {
      if (string.IsNullOrEmpty(attributeId))
      {
        throw new ArgumentNullException("attributeId");
      }
      // Column 1 is never a valid target, so every attribute inserted here is visible (non-zero
      // column).
      if (sheetColumn <= ReservedColumn)
      {
        throw new ArgumentOutOfRangeException("sheetColumn");
      }

      ReadCache();
      if ((index < 0) || (index > m_cAttrs))
      {
        throw new ArgumentOutOfRangeException("index");
      }

      // A new column at or left of the current rightmost one acts like a sheet column insertion:
      // every existing column at or right of it moves right by one. For example, [3,4,5] with a
      // new column 4 becomes [3,5,6] before the new entry is added. The sorted flag is cleared
      // conservatively.
      if (sheetColumn <= m_rtRightmostSheetColumn)
      {
        m_rtSheetColumnsSorted = false;
        for (int i = m_cAttrs - 1; i >= 0; --i)
        {
          int origCol = m_rtSheetColumns[i];
          if (origCol >= sheetColumn)
          {
            m_rtSheetColumns[i] = origCol + 1;
          }
        }
      }
      else if (index < m_cAttrs)
      {
        m_rtSheetColumnsSorted = false;
      }

      m_attrIds.Insert(index, attributeId);
      m_rtSheetColumns.Insert(index, sheetColumn);
      m_cAttrs += 1;
      m_dirty = true;

      if (sheetColumn > 0)
      {
        m_cVisibleSheetColumns += 1;
      }

      // The first attribute defines both bounds and is trivially sorted.
      if (m_cAttrs == 1)
      {
        m_rtLeftmostSheetColumn = sheetColumn;
        m_rtRightmostSheetColumn = sheetColumn;
        m_rtSheetColumnsSorted = true;
      }
      else
      {
        if (sheetColumn < m_rtLeftmostSheetColumn)
        {
          m_rtLeftmostSheetColumn = sheetColumn;
          m_rtRightmostSheetColumn += 1;
        }
        else if (sheetColumn > m_rtRightmostSheetColumn)
        {
          m_rtRightmostSheetColumn = sheetColumn;
        }
        else
        {
          // A column inside the current span pushed the old rightmost column one to the right in
          // the shift above, so the bound grows by one.
          m_rtRightmostSheetColumn += 1;
        }
      }
    }

    public void DeleteAttribute(int index)
    {
      // GetOriginColumn also triggers ReadCache, so the lists are loaded before the scan.
      int origCol = GetOriginColumn(index);
      int leftmostCol = 0;
      int rightmostCol = 0;
      if (origCol != 0)
      {
        // Scans from the end and mirrors a sheet column deletion: columns right of the deleted one
        // move left by one. Hidden columns and the deleted column itself are skipped. When the
        // order is not sorted and visible, the same pass gathers the new bounds.
        for (int i = m_cAttrs - 1; i >= 0; --i)
        {
          int sheetCol = m_rtSheetColumns[i];
          if (sheetCol == 0 || (sheetCol == origCol))
          {
            continue;
          }
          // With everything sorted and visible, every earlier entry is further left, so the scan
          // can stop. For example, [2,3,4,5] deleting index 1 (column 3) gives 5→4, 4→3, skips
          // column 3, then stops at column 2.
          if (AllAttributesSortedAndVisible && sheetCol < origCol)
          {
            break;
          }
          else if (sheetCol > origCol)
          {
            m_rtSheetColumns[i] = --sheetCol;
          }
          if (!AllAttributesSortedAndVisible)
          {
            if (leftmostCol == 0 || sheetCol < leftmostCol)
            {
              leftmostCol = sheetCol;
            }
            if (rightmostCol == 0 || sheetCol > rightmostCol)
            {
              rightmostCol = sheetCol;
            }
          }
        }
      }

      m_attrIds.RemoveAt(index);
      m_rtSheetColumns.RemoveAt(index);
      m_cAttrs -= 1;
      m_dirty = true;

      // Removing the last attribute resets the counts, bounds and sorted flag to the empty state.
      if (m_cAttrs == 0)
      {
        ResetMemberVariables();
      }
      else
      {
        // Deleting a hidden attribute leaves the visible count and the bounds unchanged.
        if (origCol > 0)
        {
          m_cVisibleSheetColumns -= 1;

          // In the sorted case the bounds are simply the first and last entries after removal. In
          // the example above, [2,3,4] gives bounds 2 and 4.
          if (AllAttributesSortedAndVisible)
          {
            leftmostCol = m_rtSheetColumns[0];
            rightmostCol = m_rtSheetColumns[m_cAttrs - 1];
          }

          m_rtLeftmostSheetColumn = leftmostCol;
          m_rtRightmostSheetColumn = rightmostCol;
        }
      }
    }

    #region Private Members

    private const char SeparatorChar = '.';

    /// <summary>
    /// Column 1 of both entry rows holds the key and the count, so attribute data starts in column
    /// 2.
    /// </summary>
    private const int ReservedColumn = 1;

    private const int DynamicAttrStartColumn = ReservedColumn + 1;

    private ExcelWorksheet m_mdSheet;
    private int m_mdSheetRow;

    private ExcelWorksheet m_rtSheet;
    private int m_rtSheetRow;

    /// <summary>
    /// Runtime-sheet column per attribute, with 0 for none. It is kept index-for-index with
    /// m_attrIds.
    /// </summary>
    private List<int> m_rtSheetColumns;
    private int m_rtLeftmostSheetColumn;
    private int m_rtRightmostSheetColumn;

    /// <summary>
    /// Stays -1 until the entry is read or reset.
    /// </summary>
    private int m_cAttrs = -1;
    private int m_cVisibleSheetColumns;

    private bool m_rtSheetColumnsSorted;

    private bool m_newEntry;

    /// <summary>
    /// m_read means the lists reflect the sheet or a new entry. m_dirty means the lists must be
    /// written back on Flush.
    /// </summary>
    private bool m_read;
    private bool m_dirty;

    private string m_key;
    private List<String> m_attrIds;

    private void WriteCache()
    {
      if (false == m_dirty)
      {
        return;
      }
      m_dirty = false;

      ExcelRange cell = m_mdSheet.GetCell(m_mdSheetRow, ReservedColumn);
      cell.Value2 = m_key;

      // write count of columns
      cell = m_mdSheet.GetCell(m_mdSheetRow + 1, ReservedColumn);
      // The count is written as text; ReadCache parses it back with int.Parse.
      cell.Value2 = m_cAttrs.ToString();

      // With no attributes, only the key and the count are written.
      if (m_cAttrs == 0)
      {
        return;
      }

      object[] attrIds = new object[m_cAttrs];
      object[] origRefsFormulae = new object[m_cAttrs];

      string rtSheetName = m_rtSheet.Name;

      for (int i = 0; i < m_cAttrs; i++)
      {
        attrIds[i] = m_attrIds[i];
        origRefsFormulae[i] = ExcelRangeStringUtils.CreateCellRefFormula(rtSheetName, m_rtSheetRow, m_rtSheetColumns[i]);
      }

      int left = DynamicAttrStartColumn;
      // For example, 3 attributes fill columns 2 to 4 on both rows.
      int right = left + (m_cAttrs - 1);
      ExcelRange id = m_mdSheet.GetRange(m_mdSheetRow, left, m_mdSheetRow, right);
      id.Value2 = attrIds;
      ExcelRange merge = m_mdSheet.GetRange(m_mdSheetRow + 1, left, m_mdSheetRow + 1, right);
      merge.Formula = origRefsFormulae;

      // Dropping the lists and clearing m_read makes the next access re-parse the columns from the
      // sheet formulas instead of using the in-memory copy.
      m_attrIds = null;
      m_rtSheetColumns = null;

      m_read = false;
    }

    private void ReadCache()
    {
      if (m_read)
      {
        return;
      }
      // Precondition: an existing entry must have a key and an integer count on the sheet. An
      // empty key cell or a non-integer count throws on the next lines.
      m_read = true;

      ResetMemberVariables();

      ExcelRange cell = m_mdSheet.GetCell(m_mdSheetRow, ReservedColumn);
      m_key = cell.Value2.ToString();

      // read count of columns
      cell = m_mdSheet.GetCell(m_mdSheetRow + 1, ReservedColumn);
      m_cAttrs = int.Parse(cell.Value2.ToString());
      if (m_cAttrs == 0)
      {
        return;
      }

      int left = DynamicAttrStartColumn;
      int right = left + (m_cAttrs - 1);

      ExcelRange id = m_mdSheet.GetRange(m_mdSheetRow, left, m_mdSheetRow, right);
      object[] attrIds = id.Get1dValues();
      ExcelRange merge = m_mdSheet.GetRange(m_mdSheetRow + 1, left, m_mdSheetRow + 1, right);
      object[] origFormulae = TempExcelUtils.Get1dRangeFormulas(merge);
      int prevCol = 0;
      string tmp = null;
      string rangeString = null;
      int row = 0;
      int origCol = 0;
      for (int i = 0; i < m_cAttrs; i++)
      {
        m_attrIds.Add(attrIds[i].ToString());
        string origFormula = origFormulae[i].ToString();
        ExcelRangeStringUtils.ParseRangeRefFormula(origFormula, out tmp, out rangeString);
        // The column is taken from the A1 cell string inside the formula; for example, a reference
        // to E7 gives column 5. If parsing fails, the attribute is treated as hidden.
        if (!ExcelRangeStringUtils.TryParseA1CellString(rangeString, out row, out origCol))
        {
          // If the table has been saved in PMR, the range formula will be "_"
          // for the table without the dynamic columns, in that case just set the column number
          // to 0 and move on.
          origCol = 0;
        }

        m_rtSheetColumns.Add(origCol);
        // Only visible columns update the count and the bounds. The sorted flag compares each
        // visible column with the previous visible one, so [3,0,4] stays sorted while [3,0,2] does
        // not.
        if (origCol != 0)
        {
          m_cVisibleSheetColumns++;

          if (m_rtLeftmostSheetColumn == 0)
          {
            m_rtLeftmostSheetColumn = origCol;
          }
          else if (origCol < m_rtLeftmostSheetColumn)
          {
            m_rtLeftmostSheetColumn = origCol;
          }

          if (m_rtRightmostSheetColumn == 0)
          {
            m_rtRightmostSheetColumn = origCol;
          }
          else if (origCol > m_rtRightmostSheetColumn)
          {
            m_rtRightmostSheetColumn = origCol;
          }

          if (origCol < prevCol)
          {
            m_rtSheetColumnsSorted = false;
          }
          prevCol = origCol;
        }
      }
    }

    /// <summary>
    /// Count row of the entry, column 2+index, where that attribute's reference formula is stored.
    /// </summary>
    private ExcelRange GetOriginCell(int index)
    {
      int column = DynamicAttrStartColumn + index;
      return m_mdSheet.GetCell(m_mdSheetRow + 1, column);
    }

    /// <summary>
    /// Reuses the existing lists when present. An empty entry counts as sorted with bounds of 0.
    /// </summary>
    private void ResetMemberVariables()
    {
      m_cAttrs = 0;
      if (m_attrIds == null)
      {
        m_attrIds = new List<string>();
      }
      else
      {
        m_attrIds.Clear();
      }

      m_cVisibleSheetColumns = 0;

      m_rtLeftmostSheetColumn = 0;
      m_rtRightmostSheetColumn = 0;
      if (m_rtSheetColumns == null)
      {
        m_rtSheetColumns = new List<int>();
      }
      else
      {
        m_rtSheetColumns.Clear();
      }

      m_rtSheetColumnsSorted = true;
    }

    #endregion
  }
}
