/*
 * Shifts the date-time values in a table's time-zone columns from one zone to another, reading and
 * writing the block of columns row by row through a range reader and writer. Convert first builds
 * one descriptor per column that holds its insert and update sensitivity. A column is marked
 * row-specific only when an insert-update table treats inserts and updates differently. For such
 * tables a third reader over the row-cache key column supplies each row's mode, which decides
 * whether a row-specific cell is converted. Reader, writer and key reader live for one pass only
 * and are flushed and cleared in a finally block.
 */
using System;
using System.Collections.Generic;

using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;

namespace oracle.adf.client.windows.excel.runtime.uicomponent.table
{
  /// <summary>
  /// Applies time zone conversion to table values.
  /// </summary>
  internal sealed class TableTimeZoneConverter : TableHelper
  {
    /// <summary>
    /// Row count and start row are read once here, so the converter covers the rows the table had
    /// at construction. For example, start row 5 with 3 rows gives EndRow 7, and 0 rows gives
    /// EndRow 4.
    /// </summary>
    internal TableTimeZoneConverter(RTBaseTable baseTable, List<RTColumn> tzColumns) : base(baseTable)
    {
      TzColumns = tzColumns;

      RowCount = BaseTable.RowCount;
      StartRow = BaseTable.TableStartDataRow;
      EndRow = StartRow + RowCount - 1;
    }

    /// <summary>
    /// Convert the worksheet range from oldTimeZone to newTimeZone.
    /// </summary>
    /// <param name="oldTimeZone">old time zone info, or null to use sheet time zone info</param>
    /// <param name="newTimeZone">new time zone info, or null to use sheet time zone info</param>
    internal void Convert(TimeZoneInfo oldTimeZone, TimeZoneInfo newTimeZone)
    {
      OldTimeZone = oldTimeZone;
      NewTimeZone = newTimeZone;

      // ExamineColumns must run before the row pass because Convert() relies on the TzColumnDescs
      // and HasRowSpecificColumns it sets. The zones are stored first so every row uses the same
      // pair.
      ExamineColumns();
      Convert();
    }

    /// <summary>
    /// Get/set tz cols. Example: there can be both Date and Timestamp cols in table, we only need Timestamp.
    /// </summary>
    private List<RTColumn> TzColumns { get; set; }

    /// <summary>
    /// Get/set timezone condition descriptors.
    /// </summary>
    private List<TzColumnDescriptor> TzColumnDescs { get; set; }

    /// <summary>
    /// True when at least one descriptor is row-specific; only then is the key column read and each
    /// row's mode consulted.
    /// </summary>
    private bool HasRowSpecificColumns { get; set; }

    /// <summary>
    /// Get/set old timezone.
    /// </summary>
    private TimeZoneInfo OldTimeZone { get; set; }

    /// <summary>
    /// Get/set new timezone.
    /// </summary>
    private TimeZoneInfo NewTimeZone { get; set; }

    /// <summary>
    /// Get/set number of rows in table.
    /// </summary>
    private int RowCount { get; set; }

    /// <summary>
    /// Get/set logical start row of this table.
    /// </summary>
    private int StartRow { get; set; }

    /// <summary>
    /// Get/set logical end row of this table.
    /// </summary>
    private int EndRow { get; set; }

    /// <summary>
    /// Get/set cells reader.
    /// </summary>
    private om.api.ExcelRangeReader CellReader { get; set; }

    /// <summary>
    /// Get/set cells writer.
    /// </summary>
    private om.api.ExcelRangeWriter CellWriter { get; set; }

    /// <summary>
    /// Get/set row key reader, which caches row mode info.
    /// </summary>
    private om.api.ExcelRangeReader KeyReader { get; set; }

    /// <summary>
    /// Examine tz-sensitivity per column and per row, where applicable.
    /// </summary>
    private void ExamineColumns()
    {
      // Reset on every call so a previous pass cannot leave the flag set.
      HasRowSpecificColumns = false;

      // Read-only tables and tables not in InsertUpdate mode get plain descriptors, none of them
      // row-specific, so every tz column converts on every row.
      if (BaseTable is RTReadOnlyTable)
      {
        InitializeDefaultColumnDescs();
      }
      else if (Table is not null)
      {
        if (Table.Mode != RTTable.TableMode.InsertUpdate)
        {
          InitializeDefaultColumnDescs();
        }
        else
        {
          TzColumnDescs = new List<TzColumnDescriptor>();

          foreach (RTColumn col in TzColumns)
          {
            TzColumnDescriptor tzColDesc = new TzColumnDescriptor(col);
            TzColumnDescs.Add(tzColDesc);

            // A column is row-specific only when inserts do not reuse the update definition and
            // its insert and update sensitivities differ; otherwise one rule fits every row.
            if (!col.EditableColumnDef.InsertUsesUpdate)
            {
              if (tzColDesc.UpdateSensitivity != tzColDesc.InsertSensitivity)
              {
                tzColDesc.IsRowSpecific = true;
                HasRowSpecificColumns = true;
              }
            }
          }
        }
      }
      else
      {
        // A component that is neither a read-only table nor has a Table fails here instead of
        // converting with no descriptors.
        throw new AdfdiException("unexpected component type: " + BaseTable.GetType().Name);
      }
    }

    private void InitializeDefaultColumnDescs()
    {
      TzColumnDescs = new List<TzColumnDescriptor>();

      foreach (RTColumn col in TzColumns)
      {
        TzColumnDescs.Add(new TzColumnDescriptor(col));
      }
    }

    /// <summary>
    /// Convert the cell values of the worksheet.
    /// </summary>
    private void Convert()
    {
      // With no tz columns no readers are built and nothing is read, written or logged.
      int numCols = TzColumns.Count;
      if (numCols == 0)
      {
        return;
      }

      Logger.CommonLogger.LogVerbose("converting time zone data by row in table: {0}. {1} rows by {2} columns, start: {3:O}",
        BaseTable.Id, RowCount, numCols, DateTime.Now);

      // Reader and writer must exist before the loop, since PositionOnRow and ConvertRow use them
      // without checks.
      BeforeConvertRows();

      try
      {
        // Logical rows 0 to RowCount - 1 are each positioned first and then converted.
        for (int iRow = 0; iRow < RowCount; iRow++)
        {
          PositionOnRow(iRow);
          ConvertRow(iRow);
        }
      }
      finally
      {
        // Runs even when a row throws, so values set for earlier rows are flushed and the readers
        // are dropped.
        AfterConvertRows();
      }

      Logger.CommonLogger.LogVerbose("converted time zone data by row in table: {0}. {1} rows by {2} columns, end: {3:O}",
        BaseTable.Id, RowCount, numCols, DateTime.Now);
    }

    /// <summary>
    /// Do any perf related actions.
    /// </summary>
    private void BeforeConvertRows()
    {
      // determine sorted list of columns for retrieving cell range
      SortedList<int, byte> cols = new SortedList<int, byte>(TzColumns.Count);
      // SortedList.Add throws on a duplicate key, so two tz columns must not share a
      // SheetOriginColumn. The sorted keys give the column order of the range.
      foreach (RTColumn col in TzColumns)
      {
        cols.Add(col.SheetOriginColumn, 0);
      }

      bool useLogicalIndices = false;
      om.api.ExcelRange cellsRange = BaseTable.CreateColumnsRange(cols.Keys, useLogicalIndices);

      // Reader and writer share one range, so a column index reads and writes the same cell of the
      // current row.
      CellReader = new om.api.ExcelRangeReader(cellsRange);
      CellWriter = new om.api.ExcelRangeWriter(cellsRange);

      if (HasRowSpecificColumns)
      {
        // TimeZone under Oracle Cloud for Insert vs. Update tables is a rare use case,
        // and this extra code is only triggered then. No need for memory pre-allocation
        // in this case. And if pre-allocation is needed, it should use length = RowCount.
        int col = BaseTable.RowCacheSheetColumn;
        // Each row's mode is learned from the key column; a value below 1 is treated as a missing
        // key column.
        if (col < 1)
        {
          throw new AdfdiException("unexpected condition: key column not defined for table: " + BaseTable.Id);
        }
        // The key range spans StartRow to EndRow in the single key column, so its row index 0
        // matches logical row 0 of the cell range.
        om.api.ExcelRange keyRange = Worksheet.GetRange(StartRow, col, EndRow, col);
        KeyReader = new om.api.ExcelRangeReader(keyRange);
      }
    }

    private void AfterConvertRows()
    {
      // The writer is flushed before the references are dropped; a later Convert call builds new
      // ones in BeforeConvertRows.
      if (CellWriter is not null) CellWriter.Flush();

      CellWriter = null;
      CellReader = null;
      KeyReader = null;
    }

    /// <param name="iRow">logical row index</param>
    private void PositionOnRow(int iRow)
    {
      // All readers move to the same logical row; the key reader exists only when there are
      // row-specific columns.
      CellReader.CurrentRowIndex = iRow;
      CellWriter.CurrentRowIndex = iRow;

      if (HasRowSpecificColumns)
      {
        KeyReader.CurrentRowIndex = iRow;
      }
    }

    /// <summary>
    /// Convert the cell values of the current row, for each column with tz data.
    /// </summary>
    /// <param name="iRow">logical row index</param>
    private void ConvertRow(int iRow)
    {
      // Unknown unless the table has row-specific columns and the row's key cell holds a valid
      // cache string with an accepted mode.
      RTBaseTable.RowMode rowMode = GetRowMode(iRow);

      int numCols = TzColumnDescs.Count;
      for (int iCol = 0; iCol < numCols; iCol++)
      {
        // The same iCol indexes both the range columns and TzColumnDescs.
        object val = CellReader.GetColumnValue(iCol);
        // Defaults to the original value, which is written back unchanged when the cell is skipped
        // or the helper returns null.
        object newVal = val;

        TzColumnDescriptor tzColDesc = TzColumnDescs[iCol];

        // If we attempt to convert a cell that's "hidden because it's not part of the insert or update
        // form" then Excel might throw an exception.
        if (!HasRowSpecificColumns || !tzColDesc.IsRowSpecific || IsColumnTzSensitive(tzColDesc, rowMode))
        {
          // Reached for every cell when the table has no row-specific columns; for a row-specific
          // column, only when IsColumnTzSensitive accepts the row's mode.
          try
          {
            // Will be null if column isn't time zone-sensitive.
            object convertedValue = TimeZoneComponentHelper.ConvertCellValue(OldTimeZone, NewTimeZone, val);
            if (convertedValue is not null)
            {
              newVal = convertedValue;
            }
          }
          catch (res.RTErrors.TimeZoneConversionFailureException)
          {
            Logger.CommonLogger.LogVerbose("failed to convert value '{0}' in table: {1}, column: {2}, row: {3}",
              val, BaseTable.Id, tzColDesc.Column.ColumnDef.ID, iRow);
            // The failure is logged with the value and position and then rethrown, so the pass
            // stops; the finally in Convert() still flushes earlier rows.
            throw;
          }
        }

        // Every column of the row is written, whether converted or not.
        CellWriter.SetColumnValue(iCol, newVal);
      }
    }

    /// <summary>
    /// Get the rowMode value for the row with the given index, if available.
    /// </summary>
    /// <param name="iRow">row index, logical</param>
    /// <returns>rowMode value, or Unknown if not available</returns>
    private RTBaseTable.RowMode GetRowMode(int iRow)
    {
      // Without row-specific columns the key reader does not exist, so no mode is read.
      if (!HasRowSpecificColumns)
      {
        return RTBaseTable.RowMode.Unknown;
      }

      RowCache cacheObj = GetRowCache(iRow);
      if (cacheObj is null)
      {
        return RTBaseTable.RowMode.Unknown;
      }

      RTBaseTable.RowMode rowMode = cacheObj.RowMode;
      // Only None and InsertOnly are used. Any other mode is logged and mapped to Unknown, which
      // leaves the row's row-specific columns unconverted.
      switch (rowMode)
      {
        case RTBaseTable.RowMode.None:
        case RTBaseTable.RowMode.InsertOnly:
          break;
        default:
          Logger.CommonLogger.LogVerbose("skipping row with unexpected rowMode: {0} at row: {1} in table: {2}",
            rowMode, iRow, BaseTable.Id);
          return RTBaseTable.RowMode.Unknown;
      }

      return rowMode;
    }

    /// <summary>
    /// Get cache object for the row.
    /// Important! The returned object is instantiated from the cache key cell value. It does not
    /// reflect the actual rowMode at key download time. Therefore it should be treated as read-only.
    /// </summary>
    /// <param name="iRow">row index, logical</param>
    /// <returns></returns>
    private RowCache GetRowCache(int iRow)
    {
      // Column 0 is the single key column of the key range, positioned by PositionOnRow.
      object keyColValue = KeyReader.GetColumnValue(0);

      // A null cell, or a string RowCache reports as invalid, is logged and yields null, which
      // GetRowMode turns into Unknown.
      if (keyColValue is not null)
      {
        RowCache cacheObj = new RowCache(keyColValue.ToString());
        if (!cacheObj.IsInvalidCacheString)
        {
          return cacheObj;
        }
      }

      Logger.CommonLogger.LogVerbose("invalid row key cache value: {0} at row: {1} in table: {2}",
        keyColValue, iRow, BaseTable.Id);
      return null;
    }

    /// <summary>
    /// Determine if the give tz-col is tz-sensitive for the given rowMode.
    /// </summary>
    /// <param name="tzCol">descriptor for column tz-sensitivity</param>
    /// <param name="rowMode">for delete records, check Update TzSensitivity; for insert, check Insert.</param>
    /// <returns></returns>
    private static bool IsColumnTzSensitive(TzColumnDescriptor tzCol, RTBaseTable.RowMode rowMode)
    {
      // Unknown means the row mode is not usable, so the cell is left as it is.
      if (rowMode == RTBaseTable.RowMode.Unknown)
      {
        return false;
      }

      // Any sensitivity other than None counts as sensitive. None checks the update sensitivity;
      // InsertOnly and any other mode check the insert sensitivity.
      switch (rowMode)
      {
        // update or query mode
        case RTBaseTable.RowMode.None:
          return tzCol.UpdateSensitivity != common.TzSensitivity.None;
        // insert-only mode
        case RTBaseTable.RowMode.InsertOnly:
        default:
          return tzCol.InsertSensitivity != common.TzSensitivity.None;
      }
    }


    #region CLASSES

    /// <summary>
    /// Holds one column's sensitivities, read once through CheckTzSensitivityOfComponents, plus the
    /// row-specific flag that ExamineColumns may set later.
    /// </summary>
    private sealed class TzColumnDescriptor
    {
      internal TzColumnDescriptor(RTColumn col)
      {
        Column = col;
        IsRowSpecific = false;

        common.TzSensitivity iSen = common.TzSensitivity.None;
        common.TzSensitivity uSen = common.TzSensitivity.None;

        // Both values start at None and are filled by reference. The first ref argument is stored
        // as UpdateSensitivity and the second as InsertSensitivity.
        Column.CheckTzSensitivityOfComponents(ref iSen, ref uSen);

        UpdateSensitivity = iSen;
        InsertSensitivity = uSen;
      }

      internal RTColumn Column { get; private set; }
      internal bool IsRowSpecific { get; set; }
      internal common.TzSensitivity UpdateSensitivity { get; private set; }
      internal common.TzSensitivity InsertSensitivity { get; private set; }
    }
    #endregion CLASSES
  }
}
