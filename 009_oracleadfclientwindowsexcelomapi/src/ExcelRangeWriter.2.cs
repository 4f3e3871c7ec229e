using System;
using System.Collections.Generic;
using Excel = Microsoft.Office.Interop.Excel;
using oracle.adf.client.windows.common.logging;

namespace oracle.adf.client.windows.excel.om.api
{
  /// <summary>
  /// This class extends Range row/column iterator to efficiently write to a range, including write caching.
  /// To use this class, instantiate it with the a range you'd like to write and explicitly call SetColumnValue
  /// as you need to set value for each cell in the range.  When you're done, call Flush to write out any remaining
  /// cache to Excel.
  /// Performs two functions: 1) caching of 2D values (rows x cols) and 2) caching of range Rows (clumped by area columns).
  /// </summary>
  public sealed class ExcelRangeWriter : ExcelRangeIterator
  {
    // default max # of rows (see MaxRows property for more infomation) to write in one
    // Range.Value2 call
    private const Int32 DefaultMaxRows = 200;

    // default max value of data cache in approx. bytes (see MaxWriteBytes for more information
    // on how this limit works)
    private const Int64 DefaultMaxWriteBytes = 2097152; // 2 * 1024 * 1024

    // values longer than this are written to their cell individually instead of through the 2D array
    private const Int32 Max2dSetCellValueSize = 911;

    /// <summary>Maximum number of characters written to a single cell</summary>
    public const Int32 MaxCellValueSize = 32767;

    // cache large cell value/ref assignments here and write them to cells individually rather than using 2D caching
    private List<String> m_largeCellValues;
    private List<String> m_largeCellReferences;

    // sorted list of rows runtime retrieved rows to write
    private SortedList<Int32, Object> m_writeRows;

    // row data we'll write at once, cleared after write
    private List<Object> m_writeData;

    // the offset where we are currently writing to in the m_writeData cache, this offset is enumerated in the same sorted list order
    // as the row sheet indices
    private Int32 m_writeDataRowOffset = 0;

    // the sheet row we are currently writing to
    private Int32 m_writeDataSheetRow = 0;

    // approximate size in bytes of the data cached so far, used to determine if we should
    // flush before the MaxRows limit was reached
    private Int64 m_writeDataBytes = 0;

    /// <summary>Create iterator to write a range of rows.</summary>
    /// <param name="range">positively identified (not ambiguous) range to write rows to</param>
    /// <param name="maxRows">maximum number of rows allowed in a reange write operation, must be at least 1</param>
    /// <param name="maxBytes">an approximation of the maximum number of bytes we are allowed to write at one time</param>
    public ExcelRangeWriter(ExcelRange range, Int32 maxRows, Int64 maxBytes)
      : base(range)
    {
      MaxWriteBytes = maxBytes;
      MaxRows = maxRows < 1 ? 1 : maxRows;
    }

    /// <summary>Create iterator to write a range of rows, default max byte size is used.</summary>
    /// <param name="range">positively identified (not ambiguous) range to write rows to</param>
    /// <param name="maxRows">maximum number of rows allowed in a reange write operation, must be at least 1</param>
    public ExcelRangeWriter(ExcelRange range, Int32 maxRows)
      : this(range, maxRows, DefaultMaxWriteBytes)
    {
    }
    /// <summary>Create iterator to write a range of rows, default max row size is used.</summary>
    /// <param name="range">positively identified (not ambiguous) range to write rows to</param>
    public ExcelRangeWriter(ExcelRange range)
      : this(range, DefaultMaxRows)
    {
    }

    /// <summary>
    /// Max number of rows we will allow to write in one operation.  We don't want to
    /// pay the memory cost of caching any range so we flush once this many rows are
    /// cached and continue with another write.  On the COM method side this has
    /// the nice effect of causing a round trip and allowing the screen to update during extended
    /// write operations
    /// </summary>
    private Int32 MaxRows { get; set; }
    
    /// <summary>
    /// We should do this round trip regardless of MaxRows if we've exceeded a data chache size (in bytes)
    /// for the purposes of memory and clipboard constraints.  0 indicates no byte limit.
    /// </summary>
    private Int64 MaxWriteBytes { get; set; }
    
    /// <summary>List of objects, allows for retrieval of the row by <c>index</c></summary>
    private List<Object> WriteData
    {
      get
      {
        // don't preallocate the array data, a lot of times only a couple of MaxRows will be written
        if (m_writeData == null)
        {
          m_writeData = new List<Object>(this.MaxRows);
        }
        return m_writeData;
      }
    }

    /// <summary>Sorted list of cached write rows with sheet row as key</summary>
    private SortedList<Int32, Object> WriteRows
    {
      get
      {
        if (m_writeRows == null)
        {
          m_writeRows = new SortedList<Int32, Object>();
        }
        return m_writeRows;
      }
    }

    /// <summary>Add a write row to the array of row objects we are caching</summary>
    /// <param name="offset">index in the array to add the new row</param>
    private void AddWriteRow(Int32 offset)
    {
      Int32 cCols = this.CountColumns;
      WriteData.Insert(offset, ((cCols == 1) ? (Object) null : new Object[cCols]));
    }

    /// <summary>
    /// Set the cached column value for the column which maps to the iterators current
    /// sheet index and the current row.  
    /// </summary>
    /// <param name="iColumn">column index > 0</param>
    /// <param name="value">neew value to assign to the cell</param>
    public void SetColumnValue(Int32 iColumn, Object value)
    {
      Int32 iSheetRow = this.CurrentSheetRowIndex;

      Int32 cbValue = GetValueSizeHint(value);
      // check if the value is large so we write it seperatly
      if (cbValue > Max2dSetCellValueSize)
      {
        // let's do the honor of throwing the exception upfront even though we don't need the string, this
        // way devs know when they're making a mistake
        String strValue = value as String;
        if (strValue == null)
        {
          throw new ArgumentException("expected string argument, instead got: " + value.GetType().Name);
        }
        // ok set the large column value which avoids excel 2003 aliased text
        SetLargeColumnValue(iSheetRow, iColumn, strValue, cbValue);
        return;
      }
      SetSmallColumnValue(iSheetRow, iColumn, value, cbValue);
    }

    /// <summary>
    /// Execute a range write for all the currently cached rows.
    /// </summary>
    public void Flush()
    {
      try
      {
        if (m_writeRows != null)
        {
          Int32 cRows = m_writeRows.Count;
          Logger.CommonLogger.LogVerbose("Flushing: {0} rows for Range: {1}", cRows, this);
          if (cRows == 1)
          {
            // only one row is written for large ranges, we don't want to make them cache the whole range
            // so special handle the case where there's only 1 row to write
            FlushContiguousRows(0, 1);
          }
          else if (cRows > 1)
          {
            // multiple rows exists, since the RowCollection is ordered, contiguous rows will be sequentially
            // numbered. We'll compare key values and write continguous blocks of rows
            // ex. if keys 4,5,6,8,9,11 are in the collection we'd write
            // three rows @ key 4
            // two rows @ key 8
            // one row @ key 11
            Int32 firstKey = m_writeRows.Keys[0];
            Int32 lastKey = firstKey;
            Int32 startOffset = 0;

            // special case, all cached rows are sequentially numbered
            if ((firstKey + (cRows - 1)) == m_writeRows.Keys[cRows - 1])
            {
              // flush all the rows in one write
              FlushContiguousRows(0, cRows);
            }
            else
            {
              for (Int32 i = 1; i < cRows; i++)
              {
                Int32 nextKey = m_writeRows.Keys[i];
                // did we stop being sequential?
                if ((lastKey + 1) != nextKey)
                {
                  // write the block of rows from startOffset up to i-1, the last sequentially numbered row
                  FlushContiguousRows(startOffset, i - startOffset);
                  startOffset = i;
                }
                lastKey = nextKey;
              }
              // write the last block of rows
              FlushContiguousRows(startOffset, cRows - startOffset);
            }
          }
        }
        // flush inddivudal cell writes for single large items
        if (m_largeCellReferences != null)
        {
          Logger.CommonLogger.LogVerbose("Flushing: {0} large cell references for Range: {1}", m_largeCellReferences.Count, this);
          for (Int32 i = 0; i < m_largeCellReferences.Count; i++)
          {
            // this should set the cell/cell range
            Worksheet.GetRange(m_largeCellReferences[i]).Value2 = m_largeCellValues[i];
          }
        }
      }
      finally
      {
        // completely clear the hash and internal data
        m_writeRows = null;
        m_writeData = null;
        m_writeDataRowOffset = 0;
        m_writeDataSheetRow = 0;
        m_largeCellReferences = null;
        m_largeCellValues = null;
        m_writeDataBytes = 0;
      }
    }


    /// <summary>
    /// Flush cRows rows starting at the row offset in the sorted row list, e.g. for two rows 4,5 that are
    /// the 1st and 2nd entries the row offset (0 based) is 0
    /// </summary>
    /// <param name="rowOffset">zero based offset value down the row collection to begin contiguous row retrieval, 1 is 2nd entry, 2, third, etc.</param>
    /// <param name="cRows">number of rows to write (cannot extend past the number of rows being cached</param>
    private void FlushContiguousRows(Int32 rowOffset, Int32 cRows)
    {
      Int32 firstKey = m_writeRows.Keys[rowOffset];
      Int32 cCols = this.CountColumns;
      if ((cCols == 1) && (cRows == 1))
      {
        // single cell, write it directly
        this.Worksheet.GetCell(firstKey, this.SheetColumn).Value2 = m_writeData[rowOffset];
      }
      else
      {
        Int32 colOffset = 0;
        // write data for same number of elements as we have columns in our area/column area structure
        for (Int32 iCurrentArea = 0; iCurrentArea < this.CountColumnAreas; iCurrentArea++)
        {
          ExcelRangeArea area = this.GetRowColArea(0, iCurrentArea);
          Int32 cAreaCols = area.CountColumns;

          // data table we write, must be >= 1 in both dimentions
          Object[,] allCells = new Object[cRows, cAreaCols];

          // copy from the cache, uses the current write row (row offset enumeration)
          // and enumerates the write rows in the proper sequential order
          for (Int32 i = 0; i < cRows; i++)
          {
            // if there's just one column the cached row is the cell value itself
            if (cCols == 1)
            {
              allCells[i, 0] = m_writeData[rowOffset + i];
            }
            else
            {
              Object[] cols = ((Object[]) m_writeData[rowOffset + i]);
              for (Int32 j = 0; j < cAreaCols; j++)
              {
                allCells[i, j] = cols[j + colOffset];
              }
            }
          }

          // increment the array offset for the next iteration
          colOffset += cAreaCols;

          // ok, do write to the sheet's area, for #REF ranges just use the range method
          if (this.RangeType == ExcelRange.RangeType.SingleArea && firstKey == this.SheetRow && cRows == CountRows)
          {
            this.RangeAreas[0].Range.Value2 = allCells;
          }
          else
          {
            // do the write by row/col
            Int32 lastSheetRow = firstKey + cRows - 1;
            Int32 sheetColumnStart = area.SheetOriginColumn;
            Int32 sheetColumnEnd = area.SheetExtentColumn;
            Worksheet.GetRange(firstKey, sheetColumnStart, lastSheetRow, sheetColumnEnd).Value2 = allCells;
          }
        }
      }
    }

    /// <summary>
    /// Caches a large cell value assignment, typically > 911 characters in the excel 2003
    /// client.  The write operation will write the value to the cell as a string value.  
    /// </summary>
    /// <param name="sheetRow">sheet row (1 based) representing cell location</param>
    /// <param name="iColumn">column (1 <= iColumn <= ColumnCount) representing cell location</param>
    /// <param name="value">the string value to assign</param>
    /// <param name="cbValue">the size of the cell value so we can determine when to flush rows</param>
    private void SetLargeColumnValue(Int32 sheetRow, Int32 iColumn, String value, Int32 cbValue)
    {
      // flush first if the cache has grown past the byte limit
      if (sheetRow != m_writeDataSheetRow)
      {
        if (MaxWriteBytes > 0 && (m_writeDataBytes > MaxWriteBytes))
        {
          Flush();
        }
      }
      // we try to keep with in the max cell size, so a huge value gets truncated
      if (cbValue > MaxCellValueSize)
      {
        value = value.Substring(0, MaxCellValueSize);
        cbValue = MaxCellValueSize;
      }

      if (m_largeCellValues == null)
      {
        m_largeCellValues = new List<String>();
        m_largeCellReferences = new List<String>();
      }
      m_largeCellReferences.Add(ExcelRangeStringUtils.GetA1CellString(sheetRow, ColumnSheetIndices[iColumn]));
      m_largeCellValues.Add(value);
      m_writeDataBytes += cbValue;
    }

    /// <summary>
    /// Set a cached value, but do NOT code it to the Range object.  If the cached
    /// rows(RowCollection), adding this row would exceed the MaxRows limit, the cache will
    /// be flushed  Note the MaxRows limit takes highest precedence.  To minimize
    /// round trip overhead, increase MaxRows, and adjust the MaxWriteBytes limit
    /// accordingly.
    /// </summary>
    /// <param name="sheetRow">sheet row (1 based) representing cell location</param>
    /// <param name="iColumn">column (1 <= iColumn <= ColumnCount) representing cell location</param>
    /// <param name="value">the value to assign</param>
    /// <param name="cbValue">the size of the cell value so we can determine when to flush rows</param>
    private void SetSmallColumnValue(Int32 sheetRow, Int32 iColumn, Object value, Int32 cbValue)
    {
      if (sheetRow != m_writeDataSheetRow)
      {
        SortedList<Int32, Object> writeRows = this.WriteRows;
        if (writeRows.ContainsKey(sheetRow))
        {
          // have the key, just get the appropriate write data array
          m_writeDataRowOffset = writeRows.IndexOfKey(sheetRow);
        }
        else
        {
          // doesn't have the row locally, check limits
          Boolean bCountLimitHit = writeRows.Count >= this.MaxRows;
          Boolean bBytesLimitHit = (MaxWriteBytes > 0) && (m_writeDataBytes > MaxWriteBytes);

          if (bCountLimitHit || bBytesLimitHit)
          {
            Flush();
            writeRows = this.WriteRows; // necessary since this object is new after the flush
          }

          // doesn't have it now, add
          writeRows.Add(sheetRow, null);
          m_writeDataRowOffset = writeRows.IndexOfKey(sheetRow);
          AddWriteRow(m_writeDataRowOffset);
        }
        // switch the current row
        m_writeDataSheetRow = sheetRow;
      }

      if (CountColumns == 1)
      {
        // if only one column for all the areas, cast direclty to obj and assign to the write object
        WriteData[m_writeDataRowOffset] = value;
      }
      else
      {
        // if many column use the array of objs to contain their cell values for this row
        (WriteData[m_writeDataRowOffset] as Object[])[iColumn] = value;
      }
      // add the size of the data to the count, it's approximate, but we don't need it to be
      // exact
      m_writeDataBytes += cbValue;
    }

    /// <summary>
    /// Rough estimate of byte size of content of this value
    /// </summary>
    /// <param name="value">object to calculate the size of</param>
    /// <returns>estimated size</returns>
    private static Int32 GetValueSizeHint(Object value)
    {
      if (value == null)
      {
        return 0;
      }
      if (value is String)
      {
        return ((String) value).Length;
      }
      if (value is Double)
      {
        return 8;
      }
      if (value is Int32)
      {
        return 4;
      }
      return 8;
    }

  }
}
