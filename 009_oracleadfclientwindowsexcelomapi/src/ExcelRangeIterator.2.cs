/*
 * Moves a row cursor over a rectangular range: a single cell, a single area, or a grid of areas
 * listed by row or by column. Discontiguous ranges are rejected. The cursor is kept in two forms:
 * a zero-based row index across the whole range, and a row-area index plus a row offset inside
 * that area. The setters of CurrentRowIndex and CurrentSheetRowIndex walk area by area to keep
 * both forms in step. GetRowColArea maps grid coordinates onto the flat areas array for either
 * ordering, and ColumnSheetIndices maps zero-based column positions to sheet columns. Changing the
 * row area calls the virtual DisposeRowAreaData, so a derived class can drop data it buffered for
 * the previous area.
 */
using System;
using System.Collections.Generic;
using oracle.adf.client.windows.common;

namespace oracle.adf.client.windows.excel.om.api
{
    public class ExcelRangeIterator
    {
        private bool    m_areasByCol; // cache hoist of 2-d by column
        private int     m_iCurrentRow;
        /// <summary>
        /// Lazily built map from zero-based column position to sheet column.
        /// </summary>
        private int[]   m_columnSheetIndex;

        // row area to support ranges of type MultiArea2dByColumn
        private int   m_iCurrentRowArea;  // index into areas array
        private int   m_iCurrentRowAreaRow;    // offset from sheet origin
        /// <summary>
        /// Cached area at column 0 of the current row area; cleared whenever the row area index
        /// changes.
        /// </summary>
        private ExcelRangeArea m_currentRowArea;

        private ExcelRangeIterator()
        {
        }

        public ExcelRangeIterator( ExcelRange range )
        {
            if (range == null)
                throw new ArgumentNullException("range");
            RangeType = range.Type;

            if (range.Type == ExcelRange.RangeType.MultiAreaDiscontiguous)
                throw new ArgumentException("rectangular range expected",
                  "range");

            // Shape and counts are copied into properties once here, and the cursor arithmetic
            // below uses only these copies.
            Worksheet = range.Worksheet;
            RangeAreas = range.Areas;
            m_areasByCol = RangeType == ExcelRange.RangeType.MultiArea2dByColumn;

            SheetRow = range.SheetRow;
            CountRows = range.CountRows;
            CountRowAreas = range.CountRowAreas;

            SheetColumn = range.SheetColumn;
            CountColumns = range.CountColumns;
            CountColumnAreas = range.CountColumnAreas;
        }

        //
        // number of columns in range area
        //
        public int CountColumns
        {
            get;
            private set;
        }

        //
        // number of rows in range area
        // 
        public int CountRows
        {
            get;
            private set;
        }

        //
        // zero-based index of row in range area
        //
        public int CurrentRowIndex
        {
            get
            {
                return m_iCurrentRow;
            }
            set
            {
                if (value == m_iCurrentRow)
                    return;

                if (value > m_iCurrentRow)
                {
                    // Forward example with row areas of 3 and 4 rows, moving from index 1 (area 0,
                    // offset 1) to index 5: 4 rows to go, 2 of them fit in area 0, so the cursor
                    // enters area 1 and lands at offset 2.
                    int iValue = value - m_iCurrentRow;
                    // determine row area based on index position
                    while (true)
                    {
                        // Rows left in the current area, counting the current row: a 3-row area at
                        // offset 1 has 2.
                        int cRowsInSubRange = CurrentRowArea.CountRows 
                                              - CurrentRowAreaRowOffset;
                        if (iValue < cRowsInSubRange)
                            break;

                        // ( currentValue + remaining sub area cells )
                        iValue -= cRowsInSubRange;
                        // Changing the area index resets the offset and the cached area through
                        // DisposeRowAreaData, so CurrentRowArea then refers to the new area.
                        ++CurrentRowAreaIndex;
                        CurrentRowAreaRowOffset = 0;
                    } 

                    if (iValue > 0)
                    {
                        // on a sub range adjust
                        CurrentRowAreaRowOffset += iValue;
                    }
                }
                else
                {
                    // Backward example with the same areas, from index 5 (area 1, offset 2) to
                    // index 1: 3 rows reach back past the start of area 1 to area 0's last row
                    // (offset 2), and the remaining 1 gives offset 1.
                    int iValue = m_iCurrentRow - value;
                    // determine row area based on index position
                    while (true)
                    {
                        int cRowsInSubRange = CurrentRowAreaRowOffset + 1;
                        if (iValue < cRowsInSubRange)
                            break;

                        // ( currentValue + preceeding sub area cells )
                        iValue -= cRowsInSubRange;
                        --CurrentRowAreaIndex;
                        // Set after the index change, whose reset makes this check against the new
                        // area's row count rather than the old one's.
                        CurrentRowAreaRowOffset = CurrentRowArea.CountRows - 1;
                    } 

                    if (iValue > 0)
                    {
                        // on a sub range adjust
                        CurrentRowAreaRowOffset -= iValue;                        
                    }
                }
                
                m_iCurrentRow = value;
            }
        }

        //
        // sheet row corresponding to iterator current row index
        // 
        public int CurrentSheetRowIndex
        {
            get
            {
                // Sheet row is the origin row of the current row area plus the offset inside it.
                return CurrentRowArea.SheetOriginRow + 
                       CurrentRowAreaRowOffset;
            }
            set
            {
                // Moves by whole areas until the target lies within the current area, then steps
                // inside it. Every move goes through CurrentRowIndex, so both cursor forms stay in
                // step.
                int absRows = CurrentSheetRowIndex;
                if (value == absRows)
                    return;

                if (value > absRows)
                {
                    // determine row area sub-area based on index position
                    while (true)
                    {
                        int maxRows = CurrentRowArea.SheetOriginRow + 
                                      (CurrentRowArea.CountRows - 1);
                        if (value <= maxRows)
                            break;

                        // Jumps to the first row of the next row area.
                        CurrentRowIndex += CurrentRowArea.CountRows -  
                                          CurrentRowAreaRowOffset;
                    } 
                    int col = value - CurrentSheetRowIndex;
                    // A target in a gap between areas gives a negative difference here, leaving
                    // the cursor on the first row of the following area.
                    if (col > 0)
                    {
                        CurrentRowIndex += col;
                        return;
                    }
                }
                else
                {
                    while (true)
                    {
                        // if worksheet row is less than the origin of the 
                        // current row area move up a row area and try
                        // again.
                        int minRowIndex = CurrentRowArea.SheetOriginRow;
                        if (value >= minRowIndex)
                            break;

                        // Jumps to the last row of the previous row area.
                        CurrentRowIndex -= CurrentRowAreaRowOffset + 1;
                    } 

                    // adjust current row area sub area offset 
                    int colValue = CurrentSheetRowIndex - value;
                    // A target in a gap gives a negative difference here, leaving the cursor on
                    // the last row of the preceding area.
                    if (colValue > 0)
                    {
                        CurrentRowIndex -= colValue;
                        return;
                    }
                }
            }
        }

        public override string ToString()
        {
            // The extent is origin plus count minus one: origin row 2 with 4 rows prints 5.
            return StringHelper.SafeFormat( 
                "{0} origin: {1},{2} extent: {3},{4}",
                Worksheet, SheetRow, SheetColumn, 
                SheetRow + CountRows - 1, 
                SheetColumn + CountColumns - 1 );
        }

        protected int[] ColumnSheetIndices
        {
            get
            {
                if (m_columnSheetIndex == null)
                {
                    // 2-d discontigous not a supported case for data reader wrapper
                    var indices = new List<int>(CountColumns);
                    // Column areas are read from row area 0, so areas spanning sheet columns 1-2
                    // and 4-5 give [1, 2, 4, 5].
                    for (int column = 0; column < CountColumnAreas; column++)
                    {
                        ExcelRangeArea columnArea = GetRowColArea(0, column);
                        int rangeColCout = columnArea.CountColumns;
                        int sheetIndex = columnArea.SheetOriginColumn;

                        // maps the 0-based indices passed by client code
                        // to the indexer of this collection to sheet indices
                        for (int subIndex = 0; subIndex < rangeColCout; subIndex++)
                        {
                            indices.Add(sheetIndex++); 
                        }

                    }
                    m_columnSheetIndex = indices.ToArray();
                }
                return m_columnSheetIndex;
            }
        }

        // changing the row area index invalidates the row-sub-area read cache
        protected int   CurrentRowAreaIndex
        {
            get
            {
                return m_iCurrentRowArea;
            }
            set
            {
                if (value == m_iCurrentRowArea)
                    return;

                // Only an actual change clears the cached area and offset.
                m_iCurrentRowArea = value;
                DisposeRowAreaData();
            }
        }

        protected int   CurrentRowAreaRowOffset
        {
            get
            {
                return m_iCurrentRowAreaRow;
            }
            set
            {
                if (m_iCurrentRowAreaRow == value)
                    return;

                // Valid offsets run from 0 to one less than the current area's row count.
                if (value < 0)
                    throw new ArgumentOutOfRangeException( "value",
                        value, "Cannot be less than zero." );

                if (value >= CurrentRowArea.CountRows)
                    throw new ArgumentOutOfRangeException("value",
                        value, "Cannot be greater than than " +
                        CurrentRowArea.CountRows.ToString() );

                m_iCurrentRowAreaRow = value;
            }
        }

        protected ExcelRangeArea GetRowColArea(int iRowArea, int iColArea)
        {
            // Flat index of grid cell (row area, column area). By column, areas run down each
            // column band: with 2 row areas, (1,2) gives 1 + 2*2 = 5. By row, with 3 column areas,
            // (1,2) gives 1*3 + 2 = 5.
            int index = m_areasByCol ?
                iRowArea + (iColArea * CountRowAreas)
                : (iRowArea * CountColumnAreas) + iColArea;
            return RangeAreas[index];
        }

        protected ExcelRangeArea CurrentRowArea
        {
            get
            {
                if (m_currentRowArea == null)
                {
                    // Always column 0, since every area in a row band shares its row span.
                    m_currentRowArea = GetRowColArea(CurrentRowAreaIndex, 0);
                }
                return m_currentRowArea;
            }
        }

        /// <summary>
        /// Overrides need to call this base version, or the offset and the cached area would keep
        /// values from the previous row area.
        /// </summary>
        protected virtual void DisposeRowAreaData()
        {
          m_iCurrentRowAreaRow = 0;
          m_currentRowArea = null;
        }

        internal ExcelWorksheet    Worksheet
        {
            get;
            private set;
        }

        internal ExcelRangeArea[]  RangeAreas
        {
            get;
            private set;
        }
        internal ExcelRange.RangeType RangeType
        {
            get;
            private set;
        }

        // only valid for MultiArea2d types.
        internal int CountRowAreas
        {
            get;
            private set;
        }
        internal int CountColumnAreas
        {
            get;
            private set;
        }

        internal int SheetRow
        {
            get;
            private set;
        }
        internal int SheetColumn
        {
            get;
            private set;
        }
    }
}
