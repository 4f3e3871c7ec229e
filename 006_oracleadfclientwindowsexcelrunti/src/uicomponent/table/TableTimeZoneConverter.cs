/*
 * Converts the date/time cells of a bound worksheet table from one time zone to another, row by
 * row. The constructor snapshots the table's row range. Convert then builds one descriptor per
 * time-zone column, recording how its bindings react to the update and insert row modes. It opens
 * a reader and a writer over those columns, plus a key reader when a column depends on row mode,
 * rewrites every cell of every row, and flushes the writer. For row-dependent columns, each row's
 * mode, read from its key cache cell, decides whether that cell is converted or written back
 * unchanged.
 */
using System;
using System.Collections.Generic;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.excel.runtime.uicomponent;

namespace oracle.adf.client.windows.excel.runtime.uicomponent.table
{
  internal sealed class TableTimeZoneConverter
  {
    /// <summary>
    /// Row bounds are captured once here. For example, TableStartRow 5 with RowCount 3 gives EndRow
    /// 7, and the key range later spans rows 5 to 7.
    /// </summary>
    internal TableTimeZoneConverter(RTTableComponent table, List<RTColumn> tzColumns)
    {
      this.Table = table;
      this.TzColumns = tzColumns;

      this.RowCount = Table.RowCount;
      this.StartRow = Table.TableStartRow;
      this.EndRow = StartRow + RowCount - 1;
    }

    /// <summary>
    /// ExamineColumns must run before the row pass because BeforeConvertRows and ConvertRow read
    /// TzColumnDescs and HasRowSpecificColumns. Each call rebuilds that state, so the instance can
    /// be reused for another pair of zones.
    /// </summary>
    internal void Convert(TimeZoneInfo oldTimeZone, TimeZoneInfo newTimeZone)
    {
      this.OldTimeZone = oldTimeZone;
      this.NewTimeZone = newTimeZone;

      ExamineColumns();
      Convert();
    }

    /// <summary>
    /// Both sensitivities start at No and are filled in by CheckTzSensitivityOfComponents.
    /// IsRowSpecific is set true only later, by ExamineColumns, and only for insert-update tables.
    /// </summary>
    private sealed class TzColumnDescriptor
    {
      internal TzColumnDescriptor(RTColumn col)
      {
        this.Column = col;
        this.IsRowSpecific = false;

        TzSensitivity update = TzSensitivity.No;
        TzSensitivity insert = TzSensitivity.No;
        Column.CheckTzSensitivityOfComponents(ref update, ref insert);

        this.UpdateSensitivity = update;
        this.InsertSensitivity = insert;
      }

      internal RTColumn Column { get; private set; }
      internal bool IsRowSpecific { get; set; }
      internal TzSensitivity UpdateSensitivity { get; private set; }
      internal TzSensitivity InsertSensitivity { get; private set; }
    }

    private RTTableComponent Table { get; set; }
    
    private List<RTColumn> TzColumns { get; set; }

    private List<TzColumnDescriptor> TzColumnDescs { get; set; }

    private bool HasRowSpecificColumns { get; set; }

    private TimeZoneInfo OldTimeZone { get; set; }

    private TimeZoneInfo NewTimeZone { get; set; }

    private int RowCount { get; set; }

    private int StartRow { get; set; }

    private int EndRow { get; set; }

    private bool IsEditable
    {
      get
      {
        return Table is RTDataEntryGrid;
      }
    }

    /// <summary>
    /// Null for any table that isn't an RTDataEntryGrid. It is only used on paths reached when
    /// IsEditable or HasRowSpecificColumns is true.
    /// </summary>
    private RTDataEntryGrid EditableTable
    {
      get
      {
        return Table as RTDataEntryGrid;
      }
    }

    private ExcelRangeReader CellReader { get; set; }

    private ExcelRangeWriter CellWriter { get; set; }

    private ExcelRangeReader KeyReader { get; set; }

    /// <summary>
    /// Read-only tables and data entry grids not in InsertUpdate mode get plain descriptors, so no
    /// row mode is ever consulted for them. In InsertUpdate mode, a column is row-specific when
    /// insert isn't done as insert+update and its two sensitivities differ, for example Yes for
    /// update but No for insert. Any other table type throws.
    /// </summary>
    private void ExamineColumns()
    {
      this.HasRowSpecificColumns = false;

      if (Table is RTReadOnlyTable)
      {
        InitializeDefaultColumnDescs();
        return;
      }
      
      if (IsEditable)
      {
        var mode = EditableTable.Mode;
        if (mode != RTDataEntryGrid.TableMode.InsertUpdate)
        {
          InitializeDefaultColumnDescs();
          return;
        }

        this.TzColumnDescs = new List<TzColumnDescriptor>();
        foreach (RTColumn col in TzColumns)
        {
          var tmp = new TzColumnDescriptor(col);
          TzColumnDescs.Add(tmp);

          // confirm control bindings support row modes insert/insert+update
          if (col.EditableColumnDef.InsertUsesUpdate == false &&                   // only bother with this if insert is _not_ an insert+update action
            tmp.UpdateSensitivity != tmp.InsertSensitivity)
          {
            // at least one of the bindings is dependent on the row mode
            tmp.IsRowSpecific = true;
            HasRowSpecificColumns = true;
          }
        }
        return;
      }

      // should never get here, handling all defined control types
      throw new AdfdiException("unexpected component type: " + Table.GetType().Name);
    }

    private void InitializeDefaultColumnDescs()
    {
      // default for readonly or unknown tables
      TzColumnDescs = new List<TzColumnDescriptor>();
      foreach (RTColumn col in TzColumns)
      {
        TzColumnDescs.Add(new TzColumnDescriptor(col));
      }
    }

    /// <summary>
    /// The finally block flushes pending writes even when a value fails to convert, so rows before
    /// the failing one keep their converted values.
    /// </summary>
    private void Convert()
    {
      int colCount = TzColumns.Count;
      if (colCount == 0)
      {
        return; // nothing to do
      }

      Logger.CommonLogger.LogVerbose(
        "converting time zone data by row in table: {0}. {1} rows by {2} columns, start: {3:O}",
        Table.Id, RowCount, colCount, DateTime.Now
      );

      BeforeConvertRows();
      try
      {
        for (int iRow = 0; iRow < RowCount; iRow++)
        {
          PositionOnRow(iRow);
          ConvertRow(iRow);
        }
      }
      finally
      {
        AfterConvertRows();
      }

      Logger.CommonLogger.LogVerbose(
        "converted time zone data by row in table: {0}. {1} rows by {2} columns, end: {3:O}",
        Table.Id, RowCount, colCount, DateTime.Now
      );
    }

    /// <summary>
    /// Range columns come out in ascending SheetOriginColumn order, and ConvertRow pairs range
    /// column i with TzColumnDescs[i], so TzColumns is expected in that same order. SortedList.Add
    /// throws ArgumentException if two columns share a SheetOriginColumn.
    /// </summary>
    private void BeforeConvertRows()
    {
      // get a list of all columns in the range
      // need them in order so setup a SortedList
      var relColOrdinals = new SortedList<int, byte>(TzColumns.Count);
      foreach (RTColumn rtCol in TzColumns)
      {
        relColOrdinals.Add(rtCol.SheetOriginColumn, 0);
      }

      bool onSheet = false;
      ExcelRange cellRange = Table.CreateColumnsRange(relColOrdinals.Keys, onSheet);
      this.CellReader = new ExcelRangeReader(cellRange);
      this.CellWriter = new ExcelRangeWriter(cellRange);

      if (HasRowSpecificColumns)
      {
        int cacheColumn = EditableTable.RowCacheSheetColumn;
        if (cacheColumn < 1)
        {
          throw new AdfdiException(
            "unexpected condition: key column not defined for table: " + Table.Id
          );
        }
        // The key range covers the same rows as the cell range, so one row index positions both
        // readers.
        ExcelRange cellRangeKeys = EditableTable.DIWorksheet.Worksheet.GetRange(StartRow, cacheColumn, EndRow, cacheColumn);
        this.KeyReader = new ExcelRangeReader(cellRangeKeys);
      }
    }

    /// <summary>
    /// Clearing the readers and writer lets a later Convert call open fresh ones.
    /// </summary>
    private void AfterConvertRows()
    {
      if (CellWriter != null)
      {
        // commit any changes made to the sheet
        CellWriter.Flush();
      }

      CellWriter = null;
      CellReader = null;
      KeyReader = null;
    }

    private void PositionOnRow(int iRow)
    {
      // update row position for readers and writers
      CellReader.CurrentRowIndex = iRow;
      CellWriter.CurrentRowIndex = iRow;

      if (HasRowSpecificColumns)
      {
        KeyReader.CurrentRowIndex = iRow;
      }
    }

    /// <summary>
    /// Every cell is written back. newCellValue keeps the original when the column is skipped or
    /// ConvertCellValue returns null. For example, a row-specific column with update Yes and insert
    /// No, on an InsertOnly row, fails IsColumnTzSensitive and is rewritten unchanged.
    /// </summary>
    private void ConvertRow(int iRow)
    {
      RTTableComponent.RowMode rowMode = GetRowMode(iRow);

      int len = TzColumnDescs.Count;
      for (int i = 0; i < len; i++)
      {
        object cellValue = CellReader.GetColumnValue(i);
        object newCellValue = cellValue;
        TzColumnDescriptor tzCol = TzColumnDescs[i];
        if (HasRowSpecificColumns == false ||                 // no row mode checks needed in this table
          tzCol.IsRowSpecific == false ||                     // column does not depend on the row mode
          IsColumnTzSensitive(tzCol, rowMode)                    // does the control support this row mode?
          )
        {
          // convert time zones of adf toolkit managed sensitive values in excel worksheet cells
          object converted;
          try
          {
            converted = TimeZoneComponentHelper.ConvertCellValue(OldTimeZone, NewTimeZone, cellValue);
          }
          catch (RTErrors.TimeZoneConversionFailureException)
          {
            Logger.CommonLogger.LogVerbose(
              "failed to convert value '{0}' in table: {1}, column: {2}, row: {3}",
              cellValue, Table.Id, tzCol.Column.ColumnDef.ID, iRow
            );
            throw;
          }
          if (converted != null)  // null: not a tz sensitive value or an adf toolkit managed value
          {
            // process value
            newCellValue = converted;
          }
        }
        CellWriter.SetColumnValue(i, newCellValue);
      }
    }
    
    /// <summary>
    /// Only Update and InsertOnly pass through. Tables without row-specific columns, rows with an
    /// unreadable key cache, and any other mode yield Unknown, so row-specific columns keep their
    /// value.
    /// </summary>
    private RTTableComponent.RowMode GetRowMode(int iRow)
    {
      if (HasRowSpecificColumns == false)
      {
        return RTTableComponent.RowMode.Unknown;
      }

      RowCache cache = GetRowCache(iRow);
      if (cache == null)
      {
        return RTTableComponent.RowMode.Unknown;
      }

      RTTableComponent.RowMode rowMode = cache.RowMode;
      switch (rowMode)
      {
        case RTTableComponent.RowMode.UpdateOnly:
        case RTTableComponent.RowMode.InsertOnly:
          return rowMode;
      }
      
      // not a row mode handled by tz sensitive columns 
      Logger.CommonLogger.LogVerbose(
        "skipping row with unexpected rowMode: {0} at row: {1} in table: {2}", 
        rowMode, iRow, Table.Id
      );
      return RTTableComponent.RowMode.Unknown;
    }

    /// <summary>
    /// KeyReader spans one column, so index 0 is the key cell of the row set by PositionOnRow, and
    /// iRow is used only in the log. A null cell, or a string that RowCache flags as invalid, gives
    /// null.
    /// </summary>
    private RowCache GetRowCache(int iRow)
    {
      object keyValue = KeyReader.GetColumnValue(0);
      if (keyValue != null)
      {
        var cache = new RowCache(keyValue.ToString());
        if (!cache.IsInvalidCacheString)
        {
          return cache;
        }
      }

      Logger.CommonLogger.LogVerbose(
        "invalid row key cache value: {0} at row: {1} in table: {2}", 
        keyValue, iRow, Table.Id
      );
      return null;
    }

    /// <summary>
    /// Any known mode other than Update is judged by insert sensitivity; from GetRowMode that can
    /// only be InsertOnly.
    /// </summary>
    private static bool IsColumnTzSensitive(TzColumnDescriptor tzCol, RTTableComponent.RowMode rowMode)
    {
      if (rowMode == RTTableComponent.RowMode.Unknown)
      {
        return false;
      }

      TzSensitivity testMe = (rowMode == RTTableComponent.RowMode.UpdateOnly)
        ? tzCol.UpdateSensitivity
        : tzCol.InsertSensitivity;

      return testMe != TzSensitivity.No;
    }
  }
}
