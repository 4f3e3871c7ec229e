/*
 * Walks a rectangular range one row at a time while keeping three positions in step: the row index
 * within the range, the current row band (a row of area blocks) and the row offset within that
 * band. Moving the range row index steps across band boundaries. Changing band clears band state
 * through DisposeRowAreaData, which subclasses extend to drop their own cached data. Sheet row
 * targets are converted into range row moves, and range column indexes map to sheet columns
 * through the column blocks of the first band.
 */
namespace oracle.adf.client.windows.excel.om.api
{
    using System;
    using System.Collections.Generic;

    public class ExcelRangeIterator
    {
        private ExcelRangeIterator() { }

        public ExcelRangeIterator(ExcelRange range)
        {
            if (range == null)
            {
                throw new ArgumentNullException("range");
            }
            // Discontiguous ranges have no consistent band and block counts, which every index
            // calculation here relies on.
            if (range.Type == ExcelRange.RangeType.MultiAreaDiscontiguous)
            {
                throw new ArgumentException("rectangular range expected", "range");
            }

            Range = range;
            // Only the column-major layout changes how band and block positions map to area
            // indexes.
            m_areasByCol = range.Type == ExcelRange.RangeType.MultiArea2dByColumn;
        }

        public ExcelRange Range
        {
            get;
            private set;
        }

        public int CurrentRowIndex
        {
            get { return m_iCurrentRow; }
            set
            {
                if (value == m_iCurrentRow)
                {
                    return;
                }
                // Forward: whole remaining bands are consumed until the move fits in the current
                // band. Example with bands of 3 and 4 rows, moving from range row 1 (band 0,
                // offset 1) to row 5: 4 rows to move, 2 left in band 0, so step to band 1 with 2
                // left, ending at offset 2.
                if (value > m_iCurrentRow)
                {
                    int adj = value - m_iCurrentRow;
                    while (true)
                    {
                        int cRow = CurrentRowArea.CountRows - CurrentRowAreaRowOffset;
                        if (adj < cRow)
                        {
                            break;
                        }
                        adj -= cRow;
                        CurrentRowAreaIndex++;
                        CurrentRowAreaRowOffset = 0;
                    }
                    if (adj > 0)
                    {
                        CurrentRowAreaRowOffset += adj;
                    }
                }
                else  // value < m_iCurrentRow
                {
                    int adj = m_iCurrentRow - value;
                    while (true)
                    {
                        // Going back offset + 1 rows reaches the previous band's last row, which
                        // is where each step lands.
                        int cRow = CurrentRowAreaRowOffset + 1;
                        if (adj < cRow)
                        {
                            break;
                        }
                        adj -= cRow;
                        // Changing the band resets the offset and the cached band area, so the
                        // offset must be set after the band index.
                        CurrentRowAreaIndex--;
                        CurrentRowAreaRowOffset = CurrentRowArea.CountRows - 1;
                    }
                    if (adj > 0)
                    {
                        CurrentRowAreaRowOffset -= adj;
                    }
                }
                m_iCurrentRow = value;
            }
        }

        public int CurrentSheetRowIndex
        {
            get
            {
                return CurrentRowArea.SheetOriginRow + CurrentRowAreaRowOffset;
            }
            // Moves by sheet rows, which may skip gaps between bands. A target in a gap ends on
            // the next band's first row when moving down, or on the previous band's last row when
            // moving up. Example with bands on sheet rows 1-2 and 4-5: setting 3 from row 1 lands
            // on row 4, and setting 3 from row 5 lands on row 2.
            set
            {
                int sri = CurrentSheetRowIndex;
                if (value == sri)
                {
                    return;
                }
                if (value > sri)
                {
                    int rwe;
                    while (true)
                    {
                        rwe = CurrentRowArea.SheetOriginRow + (CurrentRowArea.CountRows - 1);
                        if (value <= rwe)
                        {
                            break;
                        }
                        CurrentRowIndex += CurrentRowArea.CountRows - CurrentRowAreaRowOffset;//increase and set offset to 0
                    }
                    int adj = value - CurrentSheetRowIndex;
                    if (adj > 0)
                    {
                        CurrentRowIndex += adj;
                    }
                }
                else //value < sri
                {
                    // adj below is ok rather than computing exactly
                    int rws;
                    while (true)
                    {
                        rws = CurrentRowArea.SheetOriginRow;
                        if (value >= rws)
                        {
                            break;
                        }
                        CurrentRowIndex -= CurrentRowAreaRowOffset + 1; //reduce and leave at maximum
                    }
                    int adj = CurrentSheetRowIndex - value;
                    if (adj > 0)
                    {
                        CurrentRowIndex -= adj;
                    }
                }
            }
        }

        public int CountColumns
        {
            get { return Range.CountColumns; }
        }

        public int CountRows
        {
            get { return Range.CountRows; }
        }

        public int GetColumnSheetIndex(int iColumn)
        {
            return ColumnSheetIndex[iColumn];
        }

        // lazy init to handle multi-cell rows
        protected int[] ColumnSheetIndex
        {
            // Built once from the first band, since every band has the same column blocks.
            // Example: blocks starting at sheet columns 1 and 4, each two wide, give [1, 2, 4, 5].
            get
            {
                if (m_columnSheetIndex == null)
                {
                    List<int> list = new List<int>(CountColumns);
                    for (int i = 0; i < Range.CountColumnAreas; i++)
                    {
                        ExcelRangeArea area = GetRowColArea(0, i);
                        int cc = area.CountColumns;
                        int ci = area.SheetOriginColumn;
                        for (int j = 0; j < cc; j++)
                        {
                            list.Add(ci++);
                        }
                    }
                    m_columnSheetIndex = list.ToArray();
                }
                return m_columnSheetIndex;
            }
        }

        protected int CurrentRowAreaIndex
        {
            get { return m_iCurrentRowArea; }
            set
            {
                if (value == m_iCurrentRowArea)
                {
                    return;
                }

                int r = CurrentRowArea.SheetOriginRow;
                m_iCurrentRowArea = value;
                // Clears per-band state, including the cached current area, so that area is looked
                // up again for the new band.
                DisposeRowAreaData();
            }
        }

        protected int CurrentRowAreaRowOffset
        {
            get { return m_iCurrentRowAreaRow; }
            set
            {
                if (m_iCurrentRowAreaRow == value)
                {
                    return;
                }
                // Keeps the offset within the current band's rows.
                if (value < 0)
                {
                    throw new IndexOutOfRangeException("CurrentRowAreaRowIndex < 0: " + value.ToString());
                }
                if (value >= CurrentRowArea.CountRows)
                {
                    throw new IndexOutOfRangeException("CurrentRowAreaRowIndex > " + CurrentRowArea.CountRows.ToString() + ": " + value.ToString());
                }
                m_iCurrentRowAreaRow = value;
            }
        }

        protected ExcelRangeArea GetRowColArea(int iRowArea, int iColArea)
        {
            // Maps a band and a column block to a flat area index according to the layout. Example
            // with 2 bands of 3 blocks: band 1, block 0 is index 3 row-major but index 1
            // column-major.
            int index = m_areasByCol
                ? iRowArea + (iColArea * Range.CountRowAreas)
                : (iRowArea * Range.CountColumnAreas) + iColArea;
            return Range.Areas[index];
        }

        protected ExcelRangeArea CurrentRowArea
        {
            get
            {
                if (m_currentRowArea == null)
                {
                    // Block 0 stands for the band's row count and sheet rows, since all blocks of
                    // a band share the same rows.
                    m_currentRowArea = GetRowColArea(CurrentRowAreaIndex, 0);
                }
                return m_currentRowArea;
            }
        }

        /// <summary>
        /// Overrides call this too, so the offset and cached area are reset as well.
        /// </summary>
        protected virtual void DisposeRowAreaData()
        {
            m_iCurrentRowAreaRow = 0;
            m_currentRowArea = null;
        }

        private bool m_areasByCol;

        // current row - always relative to range
        private int m_iCurrentRow;
        private int[] m_columnSheetIndex;

        // controlling indexes
        private int m_iCurrentRowArea;      // rows are primary
        private int m_iCurrentRowAreaRow;   // offset from first row of current row area
        private ExcelRangeArea m_currentRowArea;
    }
}
