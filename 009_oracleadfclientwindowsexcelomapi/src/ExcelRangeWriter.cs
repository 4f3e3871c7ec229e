/*
 * Buffers cell values written row by row through the iterator and sends them to the worksheet in a
 * few bulk Value2 assignments. SetColumnValue routes each value by its size hint. Small values go
 * into a row cache sorted by sheet row: m_writeRows holds the keys and m_writeData holds each
 * row's data at the same index. Long strings go into parallel lists of A1 addresses and values.
 * Flush writes each run of consecutive rows as one 2-D array per column area, then writes the long
 * strings one cell at a time, and then clears every buffer. Flush also runs on its own when a new
 * row would pass MaxRows or the byte budget, and the caller must call it after the last value.
 */
using System;
using System.Collections.Generic;
using Excel = Microsoft.Office.Interop.Excel;

namespace oracle.adf.client.windows.excel.om.api
{
    /// <summary>
    /// A class to help write row-oriented data to an Excel range using the Excel SetValue2 COM API.
    ///
    /// Instances of this class keep successive calls to SetColumnValue in memory until a call to Flush() or
    /// until local buffers are exhausted, at which time buffer contents are flushed to the backing
    /// ExcelRange.
    ///
    /// Column number is 0-based.
    /// </summary>
    public sealed class ExcelRangeWriter : ExcelRangeIterator
    {
        /// <summary>
        /// Writes the m_writeData entries rowOffset .. rowOffset + cRows - 1, whose sheet rows are
        /// consecutive, starting at sheet row iRow. For each column area an object[cRows, columns]
        /// array is filled from the row arrays and assigned in one call. iColOffset is the index in
        /// each row array where the area's first column sits. Example: areas of 2 and 3 columns
        /// over five-element row arrays copy elements 0..1 for the first area and 2..4 for the
        /// second.
        /// </summary>
        private void FlushContiguousRows(int rowOffset, int cRows)
        {
            int iRow = m_writeRows.Keys[rowOffset];
            int cCols = CountColumns;

            // One value goes to one cell here, and the list entry is the value itself rather than
            // an array, so it is assigned directly.
            if (cCols == 1 && cRows == 1)
            {
                // simple case:  take non-array value data from data-write-cache and flush it to backing Excel range
                ExcelRange cell = Range.Worksheet.GetCell(iRow, Range.SheetColumn);
                cell.Value2 = m_writeData[rowOffset];
                return;
            }

            int iColOffset = 0;

            // for each column area, given the amount by which it is offset from the
            // first area, create a 'ColArray[x][y] of object' and fill it from the
            // data-write-cache; to re-create an ExcelRange that refers to a column
            // area, offset in ICol by 'iColOffset'
            for (int iColArea = 0; iColArea < Range.CountColumnAreas; iColArea++)
            {
                ExcelRangeArea colArea = GetRowColArea(0, iColArea);

                int cColsInArea = colArea.CountColumns;
                object[,] colArray = new object[cRows, cColsInArea];  // [x, y]

                for (int iRowArray = 0; iRowArray < cRows; iRowArray++)
                {
                    // With one column the list holds bare values, not arrays, so each goes to
                    // column 0.
                    if (cCols == 1)
                    {
                        // array is a single column (1-dimensional)
                        colArray[iRowArray, 0] = m_writeData[rowOffset + iRowArray];
                    }
                    else
                    {
                        // corresponding array is 2-dimensional if it contains more than one column
                        Object[] rowArray = m_writeData[rowOffset + iRowArray] as Object[];

                        for (int iColArray = 0; iColArray < cColsInArea; iColArray++)
                        {
                            colArray[iRowArray, iColArray] = rowArray[iColArray + iColOffset];
                        }
                    }
                }
                iColOffset += cColsInArea;

                // When the run exactly covers a single-area range from its first row, the array
                // goes straight to Range. Otherwise the destination rectangle is built from the
                // run's rows and this area's sheet columns, and iRowEnd is inclusive: iRow 10 with
                // cRows 3 covers rows 10..12.
                if (Range.Type == ExcelRange.RangeType.SingleArea && iRow == Range.SheetRow && cRows == CountRows)
                {
                    // set the single-area range to be 'colArray'
                    Range.Value2 = colArray;
                }
                else
                {
                    int iRowEnd = iRow + cRows - 1;
                    int iColBegin = colArea.SheetOriginColumn;
                    int iColEnd = colArea.SheetExtentColumn;
                    ExcelRange destination = Range.Worksheet.GetRange(iRow, iColBegin, iRowEnd, iColEnd);
                    destination.Value2 = colArray;
                }
            }
        }

        /// <summary>
        /// This is the most characters a long string keeps; SetLargeColumnValue cuts longer strings
        /// to this length.
        /// </summary>
        public const int MaxCellValueSize = 32767;

        private const int DefaultMaxRows = 200;
        private const long DefaultMaxWriteBytes = 2097152;
        /// <summary>
        /// This is the size-hint threshold: values at or below it go into the bulk row cache, and
        /// longer strings go to per-cell writes.
        /// </summary>
        private const int Max2dSetCellValueSize = 911;

        /// <summary>
        /// Construct a Excel range value-writer to help starting at the iterated range's first cell and moving
        /// across columns and down rows.
        /// </summary>
        /// <remarks>
        /// This constructor has an extra 'maxRows' argument to adjust the maximum number of Excel-native row writes per
        /// transmission to the server.
        /// </remarks>
        /// <param name="range">the arg'd ExcelRange to define where the current cell is</param>
        /// <param name="maxRows">maximum rows buffered in memory for performance and memory reasons</param>
        /// <param name="maxBytes">maximum bytes buffered in memory for performance and memory reasons</param>
        public ExcelRangeWriter(ExcelRange range, int maxRows, long maxBytes) : base(range)
        {
            // A maxBytes of zero or less turns the byte check off, because every byte test also
            // requires MaxWriteBytes > 0. A maxRows below 1 is raised to 1.
            MaxWriteBytes = maxBytes;
            MaxRows = maxRows < 1 ? 1 : maxRows;
        }

        /// <summary>
        /// Construct a Excel range value-writer to help starting at the iterated range's first cell and moving
        /// across columns and down rows.
        /// </summary>
        /// <remarks>
        /// This constructor has an extra 'maxRows' argument to adjust the maximum number of Excel-native row writes per
        /// transmission to the server, but keeps the byte size at the default.
        /// </remarks>
        /// <param name="range">the arg'd ExcelRange to define where the current cell is</param>
        /// <param name="maxRows">maximum rows buffered in memory for performance and memory reasons</param>
        public ExcelRangeWriter(ExcelRange range, int maxRows) : this(range, maxRows, DefaultMaxWriteBytes)
        { }

        /// <summary>
        /// Constructs a new instance of the <see cref="ExcelRangeWriter"/> class.
        /// </summary>
        /// <remarks>This constructor keeps the byte size at the default and the max rows at the
        /// default (<see cref="DefaultMaxRows"/>).</remarks>
        /// <param name="range">the arg'd ExcelRange to define where the current cell is</param>
        public ExcelRangeWriter(ExcelRange range) : this(range, DefaultMaxRows) 
        { }

        /// <summary>
        /// Write 'value' into the arg'd column in the iterator's current row.  Column index is 0-based.
        /// </summary>
        /// <param name="iColumn">0-based column in CurrentSheetRowIndex</param>
        /// <param name="value">obj reference to value to set into the Excel cell</param>
        public void SetColumnValue(int iColumn, object value)
        {
            int iSheetRow = CurrentSheetRowIndex;

            // Example: a 1000-character string goes to the per-cell lists, while a double or a
            // 50-character string goes to the row cache.
            int cbValue = GetValueSizeHint(value);

            if (cbValue <= Max2dSetCellValueSize)
            {
                SetSmallColumnValue(iSheetRow, iColumn, value, cbValue);
            }
            else
            {
                string stringValue = value as String;

                if (stringValue == null)
                {
                    throw new ArgumentException("expected string argument, instead got: " + value.GetType().Name);
                }
                SetLargeColumnValue(iSheetRow, iColumn, stringValue, cbValue);
            }
        }

        public void Flush()
        {
            try
            {
                if (m_writeRows != null)
                {
                    // for speed, flush contiguous rows to the sheet using the column-array variant of
                    // 'ExcelRange.ValueSet'
                    int cRows = m_writeRows.Count;
                    // The keys are sorted and distinct, so first + (count - 1) == last holds
                    // exactly when there are no gaps; keys 5, 6, 7 give 5 + 2 = 7.
                    if (cRows == 1)
                    {
                        // there's nothing to combine
                        FlushContiguousRows(0, 1);
                    }
                    else if (cRows > 1)
                    {
                        int iRowBegin = m_writeRows.Keys[0];
                        int iRowEnd = m_writeRows.Keys[cRows - 1];

                        // fast path:  all the entries in the write cache are contiguous
                        if (iRowBegin + (cRows - 1) == iRowEnd)
                        {
                            FlushContiguousRows(0, cRows);
                        }
                        else
                        {
                            // slow path:  write contiguous blocks of row data from the write cache in blocks
                            // with any gaps

                            // begin at the origin row in the write cache
                            int lastKey = iRowBegin;

                            // each time you detect a discontinuity in row indices, write all previous rows
                            int rowOffBegin = 0;

                            // Trace for keys 3, 4, 8, 9, 12: the gaps before 8 and 12 flush (0, 2)
                            // and (2, 2), and the final call flushes (4, 1).
                            for (int rowOff = 1; rowOff < cRows; rowOff++)
                            {
                                int thisKey = m_writeRows.Keys[rowOff];

                                if (thisKey - 1 != lastKey)
                                {
                                    FlushContiguousRows(rowOffBegin, rowOff - rowOffBegin);
                                    rowOffBegin = rowOff;
                                }
                                lastKey = thisKey;
                            }
                            FlushContiguousRows(rowOffBegin, cRows - rowOffBegin);
                        }
                    }
                }

                // large values are written one cell at a time
                if (m_largeCellReferences != null)
                {
                    // A long string's cell is left null in any block array that covers its row.
                    // Writing the long strings after the blocks keeps those nulls from replacing
                    // them.
                    for (int i = 0; i < m_largeCellReferences.Count; i++)
                    {
                        ExcelRange range = Range.Worksheet.GetRange(m_largeCellReferences[i]);
                        range.Value2 = m_largeCellValues[i];
                    }
                }
            }
            finally
            {
                // The buffers are cleared in finally, so after a failed COM write the unsent
                // values are dropped rather than sent again. Resetting m_writeDataSheetRow to 0
                // makes the next value start a new row entry.
                m_writeRows = null;
                m_writeData = null;
                m_writeDataRowOffset = 0;
                m_writeDataSheetRow = 0;
                m_largeCellReferences = null;
                m_largeCellValues = null;
                m_writeDataBytes = 0;
            }
        }

        //
        // private data members
        //

        // a list of 1d or 2d arrays to be sent with a single server-send to the remote worksheet range
        private List<Object> m_writeData;

        /// <summary>
        /// This is the index, in both m_writeRows and m_writeData, of the row currently being
        /// filled.
        /// </summary>
        private int m_writeDataRowOffset;
        /// <summary>
        /// This holds the sheet row of that entry, and 0 means none. Sheet rows start at 1, so the
        /// first value after construction or a flush always takes the new-row path.
        /// </summary>
        private int m_writeDataSheetRow;

        // since the number of bytes in write data can vary depending on typing of contained data, count approx the
        // number of bytes in the write-cache so they can be flushed in case of large values
        private Int64 m_writeDataBytes;
        /// <summary>
        /// Both limits are tested only when a value targets a row other than the one last filled in
        /// the cache.
        /// </summary>
        private int MaxRows { get; set;}
        private long MaxWriteBytes { get; set;}

        private List<Object> WriteData
        {
            get
            {
                if (m_writeData == null)
                {
                    // The initial capacity is MaxRows, the most rows the cache holds before a
                    // flush.
                    m_writeData = new List<Object>(this.MaxRows);
                }
                return m_writeData;
            }
        }

        /// <summary>
        /// These are parallel lists: the value at index i goes to the relative A1 address at index
        /// i. Both are created together.
        /// </summary>
        private List<string> m_largeCellValues;
        private List<string> m_largeCellReferences;

        /// <summary>
        /// global container for values to be written to the a contiguous Excel rectangular range: fill it
        /// here and then send all these values all at once
        /// </summary>
        private SortedList<int, Object> m_writeRows;

        /// <summary>
        /// The keys are sheet rows and every value stays null. Only a key's sorted index matters,
        /// because it is also that row's index in m_writeData.
        /// </summary>
        private SortedList<int, Object> WriteRows
        {
            get
            {
                if (m_writeRows == null)
                {
                    m_writeRows = new SortedList<int, Object>();
                }
                return m_writeRows;
            }
        }

        /// <summary>
        /// Inserts the row's placeholder at the same index its key took in m_writeRows, which keeps
        /// the two lists aligned. The placeholder is a bare null slot for one column, and otherwise
        /// an empty object[] of CountColumns elements.
        /// </summary>
        private void AddWriteRow(int offset)
        {
            int cols = this.CountColumns;
            this.WriteData.Insert(offset, (cols == 1) ? null : new Object[cols]);
        }

        private void SetLargeColumnValue(int sheetRow, int iColumn, string value, int cbValue)
        {
            // As in the small path, the byte limit triggers a flush only for a row other than the
            // one last filled in the cache.
            if (sheetRow != m_writeDataSheetRow && MaxWriteBytes > 0 && m_writeDataBytes > MaxWriteBytes)
            {
                this.Flush();
            }

            // Excel cells are limited to 32K, so just return the substring if the value
            // exceeds this limit
            if (cbValue > MaxCellValueSize)
            {
                // Truncating also caps the amount added to m_writeDataBytes.
                value = value.Substring(0, MaxCellValueSize);
                cbValue = MaxCellValueSize;
            }

            if (m_largeCellValues == null)
            {
                m_largeCellValues = new List<string>();
                m_largeCellReferences = new List<string>();
            }
            // The address uses the sheet column mapped from the 0-based iColumn and is relative,
            // for example "D7".
            m_largeCellReferences.Add(ExcelRangeStringUtils.GetA1CellString(sheetRow, ColumnSheetIndex[iColumn]));
            m_largeCellValues.Add(value);

            m_writeDataBytes += cbValue;
        }

        /// <summary>
        /// Write a row into the private data member cache.
        /// </summary>
        private void SetSmallColumnValue(int sheetRow, int iColumn, object value, int cbValue)
        {
            // Consecutive values for the same row skip the lookup and reuse m_writeDataRowOffset.
            if (sheetRow != m_writeDataSheetRow)
            {
                // either initialize the row, for each column in the sequence... this way the 
                // "Count" property of the List is the same as "CountRows"...

                // or, find the row so as not to double-initialize it

                SortedList<int, Object> writeRows = this.WriteRows;
                if (writeRows.ContainsKey(sheetRow))
                {
                    // the row exists in the write cache: use it
                    m_writeDataRowOffset = writeRows.IndexOfKey(sheetRow);    // sheetRow is in the range and we need the stored key to pop the added entry
                }
                else
                {
                    // since the approx size of row data isn't known, impose a maximum row limit on the number of rows to be
                    // written at any one time
                    if (writeRows.Count >= (this.MaxRows) || (MaxWriteBytes > 0 && m_writeDataBytes > MaxWriteBytes))
                    {
                        this.Flush();
                        writeRows = this.WriteRows;
                    }

                    // add a {key-value} pair to the sorted list and record the position of the new add
                    writeRows.Add(sheetRow, null);
                    // The list is sorted, so a new key can land mid-list. With keys 5 and 9, row 7
                    // takes index 1, and AddWriteRow inserts its placeholder at 1, which moves row
                    // 9's data to index 2.
                    m_writeDataRowOffset = writeRows.IndexOfKey(sheetRow);    // sheetRow is in the range and we need the stored key to pop the added entry

                    // add a null-row to the row's value-collection at the appropriate position
                    this.AddWriteRow(m_writeDataRowOffset);
                }
                m_writeDataSheetRow = sheetRow;
            }

            int cCols = this.CountColumns;
            // With one column the slot holds the value itself, and iColumn is not used.
            if (cCols == 1)
            {
                // escape the array
                this.WriteData[m_writeDataRowOffset] = value;
            }
            else
            {
                // enter the array
                Object[] arrayRow = this.WriteData[m_writeDataRowOffset] as Object[];
                arrayRow[iColumn] = value;
            }

            m_writeDataBytes += cbValue;
        }

        /// <summary>
        /// Strings count their characters, other values count a fixed 4 or 8, and null counts 0. So
        /// only strings can go over Max2dSetCellValueSize, and the byte budget is an approximation.
        /// </summary>
        private int GetValueSizeHint(object value)
        {
            if (value == null)
            {
                return 0;
            }
            String s = value as string;
            if (s != null)
            {
                return s.Length;
            }
            if (value is double)
            {
                return 8;
            }
            if (value is int)
            {
                return 4;
            }
            return 8;
        }
    }
}
