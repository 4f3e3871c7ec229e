using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.compdef.cache;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.uicomponent.table;
using static oracle.adf.client.windows.common.logging.Logger;

using tableDef = oracle.adf.client.windows.excel.common.compdef;

namespace oracle.adf.client.windows.excel.runtime.uicomponent.table
{
  #region

  #endregion

  /// <summary>
  /// A helper class for manipulating the _ADF_RowKeyColumn for a table.
  /// </summary>
  internal sealed class RowKeyColumnHelper : TableHelper
  {
    internal RowKeyColumnHelper(RTBaseTable baseTable) : base(baseTable)
    { }

    internal RTColumn? RowKeyColumn { get; set; }

    bool NeedsDeleteRowKeyColumn { get; set; }

    int RowKeyColumnIndex { get; set; }

    internal void UpdateTableSize()
    {
      if (RowKeyColumn != null && RowKeyColumn.CacheSheetOriginCell)
      {
        // Force recaching of SheetOriginCell.
        RowKeyColumn.CacheSheetOriginCell = false;
        RowKeyColumn.CacheSheetOriginCell = true;
      }
      RowKeyColumnIndex = Table.RowCacheSheetColumn;
    }

    internal bool HasKeyColumnChanged(ExcelRange change,
      ExcelRangeArea tableArea,
      int prevLastRowInSheet,
      int currLastRowInSheet)
    {
      if (change.IsEntireSheet)
        return true;

      var keyCell = RowKeyColumn == null ? null : RowKeyColumn.SheetOriginCell;
      int prevKeyCol = keyCell == null ? 0 : keyCell.SheetColumn;
      int currKeyCol = RowKeyColumnIndex;

      if (prevKeyCol == 0)
      {
        // Previously did not have the RowKeyColumn cached
        // Definitely changed if now have it cached
        return (currKeyCol != 0);
      }

      // bug 7619642: Check if RowKeyColumn got moved to another column.
      // If prevKeyCol == currKeyCol, then the ghost column of the tableBinding hasn't changed. Also means
      // that the the column header row hadn't changed either.
      // If prevKeyCol != currKeyCol and the whole column got deleted/added, just skip the rest of the checks
      // since we know we want to sync due to changes in the table ghost column.
      if (prevKeyCol != currKeyCol && change.IsEntireColumns)
        return false;

      // If the whole row got deleted, just skip the rest of the checks since we know we want to sync.
      if (currLastRowInSheet != prevLastRowInSheet && change.IsEntireRows)
        return false;

      // Check if RowKeyColumnOriginCell moved on this cache
      if (keyCell.SheetRow != tableArea.SheetOriginRow)
        return true;

      if (prevKeyCol < tableArea.SheetOriginColumn || prevKeyCol > tableArea.SheetExtentColumn)
        return true;

      // Check for row cache changes on the new key column
      bool hasChanged = false;

      foreach (ExcelRangeArea changedArea in change.Areas)
      {
        hasChanged |= HasKeyColumnAreaChanged(tableArea, changedArea,
          prevLastRowInSheet, currLastRowInSheet,
          currKeyCol, prevKeyCol);

        if (hasChanged) break;
      }

      return hasChanged;
    }

    internal void CreateInsertRowKeyColumn()
    {
      if (RowKeyColumn != null)
        return;

      var column = CreateRowKeyColumnMetadata();
      int columnOrder = ColumnCollection.Columns.Count; // Order column after all the defined columns
      var colDef = new ColumnDefCache(column, columnOrder, TableDefCache);

      TableDefCache.Columns!.Add(colDef);

      var address = colDef.OriginAddress;

      if (string.IsNullOrEmpty(address))
      {
        // Column does not exist on sheet yet
        int columnIndex = Table.TableEndColumn + 1;

        bool autoFilterApplied = Table.HasAutoFilterApplied();
        // Remove autofilter items if any - Autofilter issues if trying to insert a column after the last.
        if (autoFilterApplied)
          Table.RemoveAutoFilter();
        // Insert the column and format it and set the OriginAddress
        Table.InsertTableColumn(columnIndex);
        address = ExcelRangeStringUtils.CreateCellRefFormula(
          RuntimeWorksheet.WorksheetName, Table.TableHeaderRow, columnIndex);
        colDef.OriginAddress = address;
        if (autoFilterApplied)
          Table.EnableAutoFilter();
      }
      else
      {
        CommonLogger.LogVerbose(
          "_ADF_RowKeyColumn already exists in runtime sheet: {0}", address);
      }
      NeedsDeleteRowKeyColumn = true;
      RowKeyColumn = new RTColumn(ColumnCollection, RuntimeWorksheet, colDef);
      ColumnCollection.Columns.Add(RowKeyColumn);
    }

    internal void DeleteRowKeyColumn()
    {
      if (!NeedsDeleteRowKeyColumn) return;
      NeedsDeleteRowKeyColumn = false;
      if (RowKeyColumn == null) return;

      var keyCol = RowKeyColumn;
      RowKeyColumn = null; // Unset indicating that we don't have it anymore.

      keyCol.CacheSheetOriginCell = false; // We're going to delete the column.  No point taking up the cache...
      int columnIndex = keyCol.SheetOriginColumn;

      if (columnIndex != 0)
      {
        bool autoFilterApplied = Table.HasAutoFilterApplied();
        if (autoFilterApplied)
          Table.RemoveAutoFilter();

        Table.DeleteTableColumn(columnIndex);

        if (autoFilterApplied)
          Table.EnableAutoFilter();
      }
      else
      {
        CommonLogger.LogVerbose(
          "_ADF_RowKeyColumn runtime column not found");
      }
      keyCol.ColumnDefCache!.OriginAddress = null; // Not in sheet anymore.
    }

    static tableDef.TableColumn CreateRowKeyColumnMetadata()
    {
      var column = RTTable.CreateReservedTableColumn("_ADF_RowKeyColumn");
      column.CellStyleName = new StyleExpression("Read-only Cell");
      column.HeaderLabel = new LabelExpression();
      column.HeaderLabel.SetReservedResourceExpression("Key");
      return column;
    }

    bool HasKeyColumnAreaChanged(ExcelRangeArea tableArea, ExcelRangeArea changedArea,
      int prevLastRowInSheet, int currLastRowInSheet, int prevKeyCol, int currKeyCol)
    {
      if (changedArea.SheetExtentRow < tableArea.SheetOriginRow)
        return false;

      if (changedArea.SheetOriginRow > tableArea.SheetExtentRow)
        return false;

      if (prevKeyCol != currKeyCol)
      {
        // Whole table has changed if any change overlaps table rows
        return changedArea.SheetOriginRow > tableArea.SheetOriginRow
          || changedArea.SheetExtentRow < tableArea.SheetExtentRow;
      }

      // prevKeyCol == currKeyCol
      if (changedArea.SheetOriginColumn <= currKeyCol
        && currKeyCol <= changedArea.SheetExtentColumn)
      {
        // If the whole row got deleted, then just skip the rest of the checks since we know we want to sync.
        if (prevLastRowInSheet != currLastRowInSheet
          && changedArea.SheetOriginColumn <= tableArea.SheetOriginColumn
          && changedArea.SheetExtentColumn >= tableArea.SheetExtentColumn)
          return false;

        return true;
      }

      if (IsChangeKeyColumnShiftLeftRight(tableArea, changedArea, currKeyCol))
        return true;

      return false;
    }

    bool IsChangeKeyColumnShiftLeftRight(ExcelRangeArea tableArea, ExcelRangeArea changedArea,
      int keyCol)
    {
      if (changedArea.SheetOriginColumn > keyCol)
        return false; // Nothing changed to left of keyCol

      int startRow = tableArea.SheetOriginRow + 1;
      if (changedArea.SheetOriginRow < startRow)
        return false;

      int firstRow = changedArea.SheetOriginRow;
      int lastRow = changedArea.SheetExtentRow;
      if (lastRow > tableArea.SheetExtentRow)
        lastRow = tableArea.SheetExtentRow;

      var reader = new ExcelRangeReader(Worksheet.GetRange(firstRow, keyCol, lastRow, keyCol));
      int numRows = tableArea.SheetExtentRow - startRow + 1;
      for (int ixArea = 0; ixArea < reader.CountRows; ixArea++)
      {
        reader.CurrentRowIndex = ixArea;
        string? rc = reader.GetColumnValue(0) as string;
        if (string.IsNullOrEmpty(rc) && numRows == 1 && Table.IsPlaceholderRow)
        {
          // the placeholder row does not indicate a changed keyCol
          return false;
        }
        var rowCache = new RowCache(rc);
        if (rowCache.IsInvalidCacheString)
          return true; // keyCol probably changed
      }

      return false; // keyCol probably not changed
    }

    TableDefCache? TableDefCache => Table.TableComponentMetadata as TableDefCache;
  }
}
