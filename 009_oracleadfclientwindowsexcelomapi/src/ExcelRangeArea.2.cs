/*
 * Represents one rectangular block of a worksheet range that may hold several blocks, identified
 * by its 1-based position in a parent ExcelRangeAreas. The corner coordinates and the row, column
 * and cell counts come from one of two places: an address the parent has already parsed, passed to
 * the constructor, or, on first use, the parsed A1 address of the block's own Range. Zero serves
 * as the "not yet known" marker for each of these fields. Any getter that sees zero calls
 * ParseAddress, which resolves Range and rewrites all seven fields together.
 */
using System;
using oracle.adf.client.windows.excel.om.api.cache;
using oracle.adf.client.windows.excel.om.api.threading;

namespace oracle.adf.client.windows.excel.om.api
{
    public sealed class ExcelRangeArea
    {
        
        /// <summary>
        /// Resolved lazily by Range; when the parent holds a single area this is the parent's own
        /// range object.
        /// </summary>
        private ExcelRange             m_range;
        /// <summary>
        /// 1-based position, because Range passes it straight to the interop Areas indexer.
        /// </summary>
        private int           m_iParentArea;

        private int    m_originRow;
        private int    m_originCol;
        private int    m_extentRow;
        private int    m_extentCol;
        private long   m_cCells;
        private int    m_cRows;
        private int    m_cCols;

        internal ExcelRangeArea( ExcelRangeAreas parent, int iParentArea )
        {
            Parent = parent;
            m_iParentArea = iParentArea;
        }

        internal ExcelRangeArea( ExcelRangeAreas parent, int iParentArea,
            int originRow, int originCol, int extentRow, int extentCol )
            : this( parent, iParentArea )
        {
            InitMemberVars( originRow, originCol, extentRow, extentCol );
        }

        /// <summary>
        /// The number of cells in this range.
        /// </summary>
        public long CountCells
        {
            get
            {
                // Zero is treated as not yet computed; ParseAddress then fills this and every
                // other coordinate field in one step.
                if (m_cCells == 0L)
                {
                    ParseAddress();
                }

                return m_cCells;
            }
        }

        /// <summary>
        /// Gets the rows count of the Range.
        /// </summary>
        public int CountRows
        {
            get
            {
                if (m_cRows == 0)
                {
                    ParseAddress();
                }

                return m_cRows;
            }
        }

        /// <summary>
        /// Gets the columns count of the Range.
        /// </summary>
        public int CountColumns
        {
            get
            {
                if (m_cCols == 0)
                {
                    ParseAddress();
                }

                return m_cCols;
            }
        }

        public int SheetOriginRow
        {
            get
            {
                if (m_originRow == 0)
                {
                    ParseAddress();
                }

                return m_originRow;
            }
        }

        public int SheetOriginColumn
        {
            get
            {
                if (m_originCol == 0)
                {
                    ParseAddress();
                }

                return m_originCol;
            }
        }

        public int SheetExtentRow
        {
            get
            {
                if (m_extentRow == 0)
                {
                    ParseAddress();
                }

                return m_extentRow;
            }
        }

        public int SheetExtentColumn
        {
            get
            {
                if (m_extentCol == 0)
                {
                    ParseAddress();
                }

                return m_extentCol;
            }
        }

        public ExcelRange Range
        {
            get
            {
                if (m_range == null)
                {
                    // With one area, the parent's range already is that area, so neither an
                    // interop Areas lookup nor a new wrapper is needed.
                    if (Parent.Count == 1)
                    {
                        // only one area in the parent collection,
                        // so it resolves to the parent's range.
                        m_range = Parent.Range;
                    }
                    else
                    {
                        // Otherwise the interop area at m_iParentArea is wrapped, with the
                        // creation run through SafeRCWHandler.CreateRCW.
                        SafeRCWHandler.CreateRCW(delegate
                            { m_range = new ExcelRange(
                                Parent.InteropAreas[m_iParentArea]); });
                    }
                }

                return m_range;
            }
        }

        private ExcelRangeAreas Parent
        {
            get;
            set;
        }

        private void ParseAddress()
        {
            int iRow;
            int iCol;
            int iRow1;
            int iCol1;
            // Reads Address through Range, so the first call may create the interop wrapper; an
            // address that is not a single A1 area raises NotSupportedException and leaves all
            // fields unchanged.
            if (!ExcelRangeStringUtils.TryParseA1AreaString(
                Range.Address, out iRow, out iCol, out iRow1, out iCol1 ))
            {
                throw new NotSupportedException("invalid area address");
            }

            InitMemberVars( iRow, iCol, iRow1, iCol1 );
        }

        private void InitMemberVars( int originRow, int originCol, int extentRow, int extentCol )
        {
            m_originRow = originRow;
            m_originCol = originCol;
            m_extentRow = extentRow;
            m_extentCol = extentCol;

            // Counts include both corners: origin (2,3) to extent (5,4) gives 4 rows, 2 columns
            // and 8 cells. The product is taken in long so that a very large area cannot overflow
            // int.
            m_cRows = extentRow - originRow + 1;
            m_cCols = extentCol - originCol + 1;
            m_cCells = (long)m_cRows * (long)m_cCols;
        }
    }
}
