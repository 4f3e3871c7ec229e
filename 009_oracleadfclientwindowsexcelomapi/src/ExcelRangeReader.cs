/*
 * Reads cell values of the iterator's current row. For each row band it loads a window of up to
 * MaxRows rows across all column blocks into one buffer, with a single Value2 read per block.
 * Later rows are served from that buffer until the current row leaves the window or the band
 * changes, and a band change drops the buffer through the DisposeRowAreaData override.
 */
namespace oracle.adf.client.windows.excel.om.api
{
    using System;

    public sealed class ExcelRangeReader : ExcelRangeIterator
    {
        private const int DefaultMaxRows = 200;
        public ExcelRangeReader(ExcelRange range, int maxRows)
            : base(range)
        {
            // At least one row is read per batch.
            MaxRows = maxRows < 1 ? 1 : maxRows;
        }
        public ExcelRangeReader(ExcelRange range)
            : this(range, DefaultMaxRows)
        {
        }

        private int MaxRows
        {
            get;
            set;
        }

        public object GetColumnValue(int iColumn)
        {
            if (iColumn < 0 || iColumn >= CountColumns)
            {
                throw new ArgumentOutOfRangeException("iColumn");
            }

            // A single-cell range is read directly, without the buffer.
            if (Range.IsSingleCell)
            {
                return Range.Value2;
            }

            object[,] data = CurrentRowColReadData;
            if (data == null)
            {
                return null;
            }
            // Lower bounds are read, not assumed, because arrays from Value2 are one-based while
            // arrays created here are zero-based.
            int dataColIndex = data.GetLowerBound(1) + iColumn;
            int dataRowIndex = data.GetLowerBound(0) + (CurrentRowAreaRowOffset - m_subAreaRowOffset);
            return data[dataRowIndex, dataColIndex];
        }

        private object[,] CurrentRowColReadData
        {
            get
            {
                // adjust sub area row index when necessary
                if ((CurrentRowAreaRowOffset < m_subAreaRowOffset)
                    || ((CurrentRowAreaRowOffset - m_subAreaRowOffset) >= MaxRows))
                {
                    // The window restarts at the current offset when the row lies before it or
                    // MaxRows or more past its start. Example with a 500-row band and MaxRows 200:
                    // offset 0 reads rows 0-199, offset 250 reads rows 250-449, then offset 460
                    // reads the last 40 rows.
                    m_readData = null;
                    m_subAreaRowOffset = CurrentRowAreaRowOffset;
                }
                else if (m_readData != null)
                {
                    return m_readData;
                }
                // read sub rows from sheet returning read data for requested row
                int cRowAreaRowsRange = CurrentRowArea.CountRows - m_subAreaRowOffset; // remaining rows in row area
                if (cRowAreaRowsRange > MaxRows)
                {
                    cRowAreaRowsRange = MaxRows;
                }
                ReadRowColDataFromSheet(cRowAreaRowsRange);
                // If every block read as null, no buffer exists, so one filled with nulls keeps
                // the row and column indexing valid.
                if (m_readData == null)
                {
                    m_readData = new object[cRowAreaRowsRange, CountColumns]; // nulls
                }
                return m_readData;
            }
        }

        /// <summary>
        /// A new band needs a fresh window, so the buffer is dropped and the window starts again at
        /// the band's first row.
        /// </summary>
        protected override void DisposeRowAreaData()
        {
            m_readData = null;
            m_subAreaRowOffset = 0;
            base.DisposeRowAreaData();
        }

        // set the range - always reading a sub-range of a row area
        private ExcelRangeArea GetSubsetOfRowsFromRowColArea(int iColArea, int cRowAreaRows)
        {
            ExcelRangeArea colArea = GetRowColArea(CurrentRowAreaIndex, iColArea);
            // Window rows for one column block. Example: a band starting at sheet row 10, with
            // window offset 200 and 150 rows, gives sheet rows 210 to 359 over the block's
            // columns.
            int r0 = CurrentRowArea.SheetOriginRow + m_subAreaRowOffset;
            int c0 = colArea.SheetOriginColumn;
            int re = r0 + cRowAreaRows - 1;
            int ce = colArea.SheetExtentColumn;
            return Range.Worksheet.GetRange(ExcelRangeStringUtils.GetRangeString(r0, c0, re, ce)).Areas[0];
        }

        private void ReadRowColDataFromSheet(int cRowAreaRows)
        {
            int iColOffset = 0;
            for (int i = 0; i < Range.CountColumnAreas; i++)
            {
                ExcelRangeArea colArea;
                // When the window covers the whole band, the existing area is read as it is;
                // otherwise a range holding only the window's rows is built.
                if (m_subAreaRowOffset == 0 && cRowAreaRows == CurrentRowArea.CountRows)
                {
                    colArea = GetRowColArea(CurrentRowAreaIndex, i);
                }
                else
                {
                    colArea = GetSubsetOfRowsFromRowColArea(i, cRowAreaRows);
                }
                object value = colArea.Range.Value2;
                if (value != null)
                {
                    // With one column block, a multi-cell read is already the full buffer and is
                    // used without copying; otherwise the values are copied in at the block's
                    // column offset.
                    if ((colArea.CountCells > 1) && (Range.CountColumnAreas == 1))
                    {
                        m_readData = value as object[,];
                    }
                    else
                    {
                        CopySubArea(colArea, value, iColOffset);
                    }
                }
                // Column offsets advance by block width, so the blocks sit side by side in the
                // buffer.
                iColOffset += colArea.CountColumns;
            }
        }

        private void CopySubArea(ExcelRangeArea subArea, object value, int iColOffset)
        {
            // The buffer is sized on the first copy; all blocks of a window share its row count.
            if (m_readData == null)
            {
                m_readData = new object[subArea.CountRows, CountColumns]; // nulls
            }

            int rowOffset = m_readData.GetLowerBound(0);
            int colOffset = m_readData.GetLowerBound(1) + iColOffset;
            // A one-cell read comes back from Value2 as a single value rather than an array.
            if (subArea.CountCells == 1)
            {
                m_readData[rowOffset, colOffset] = value;
            }
            else
            {
                object[,] v2d = value as object[,];
                int row0 = v2d.GetLowerBound(0);
                int col0 = v2d.GetLowerBound(1);
                for (int i = 0; i < subArea.CountRows; i++)
                {
                    for (int j = 0; j < subArea.CountColumns; j++)
                    {
                        m_readData[rowOffset + i, colOffset + j] = v2d[row0 + i, col0 + j];
                    }
                }
            }
        }

        /// <summary>
        /// Rows of the current window over all range columns; null when not loaded.
        /// </summary>
        object[,] m_readData; // column indexed for current row segment
        int m_subAreaRowOffset; // for big segments on sheet - resets to 0 when new row area is initiated
    }
}
