/*
 * Holds the block structure of one worksheet range taken from an ExcelRangeCache, and classifies
 * the range's shape. The constructor splits the cached A1 address into areas and records the area
 * count, the total cell count and the top-left sheet position. When the address is too long to
 * parse, those fields stay zero and each lazy getter queries the interop range instead.
 * DetermineRangeType sorts the range into one of five shapes: a single cell, a single area, a grid
 * of areas listed by row, a grid listed by column, or discontiguous. It also fills the total row
 * and column counts and the grid dimensions. Zero marks every cached count as not yet known.
 */
using System;
using Iop = Microsoft.Office.Interop;
using oracle.adf.client.windows.excel.om.api.cache;
using oracle.adf.client.windows.excel.om.api.threading;

namespace oracle.adf.client.windows.excel.om.api
{
    internal sealed class ExcelRangeAreas
    {
        /// <summary>
        /// Addresses longer than this are not split by ParseRangeAddress; counts and sheet position
        /// then come from interop queries.
        /// </summary>
        private const int AddressTruncateLength = 232;

        private ExcelRange.RangeType m_rangeType;

        /// <summary>
        /// Grid dimensions of the areas: how many rows of areas and how many columns of areas. Both
        /// are -1 for a discontiguous range.
        /// </summary>
        private int m_cRowAreas;
        private int m_cColAreas;

        /// <summary>
        /// Total rows and columns of the whole grid, counting each band of areas once; -1 when
        /// discontiguous.
        /// </summary>
        private int m_cRows;
        private int m_cCols;

        private int m_cAreas;
        /// <summary>
        /// Filled either eagerly by ParseRangeAddress, with coordinates already known, or by
        /// GetAreas, in which case each area parses its coordinates lazily.
        /// </summary>
        private ExcelRangeArea[] m_areasArray;
        private Iop.Excel.Areas m_areas;

        private long m_cellCount;
        private int m_sheetRow;
        private int m_sheetCol;

        private ExcelRangeCache RangeCache
        {
          get;
          set;
        }

        internal ExcelRangeAreas( ExcelRangeCache parent )
        {
            RangeCache = parent;
            ParseRangeAddress();
        }

        internal ExcelRange Range
        {
            get { return RangeCache.Range; }
        }

        internal Iop.Excel.Areas InteropAreas
        {
            get
            {
                if (m_areas == null)
                {
                    // The interop Areas collection is fetched once inside SafeRCWHandler.CreateRCW
                    // and cached for later index lookups.
                    SafeRCWHandler.CreateRCW(delegate
                        { m_areas = InteropRange.Areas; } );
                }
                return m_areas;
            }
        }

        internal int Count
        {
            get
            {
                if (m_cAreas == 0)
                {
                    // A single cell is known to be one area without reading the interop Areas
                    // collection.
                    if (CountCells == 1L)
                    {
                        m_cAreas = 1;
                    }
                    else
                    {
                        m_cAreas = InteropAreas.Count;
                    }
                }
                return m_cAreas;
            }
        }

        internal long CountCells
        {
            get
            {
                if (m_cellCount == 0L)
                {
                    // Falls back to an interop query only when the constructor did not fill the
                    // total from parsed areas.
                    m_cellCount = InteropRangeUtils.GetRangeCellCount(InteropRange);
                }
                return m_cellCount;
            }
        }

        internal int CountRows
        {
            get
            {
                if (m_cRows == 0)
                {
                    DetermineRangeType();
                }
                return m_cRows;
            }
        }

        internal int CountColumns
        {
            get
            {
                if (m_cCols == 0)
                {
                    DetermineRangeType();
                }
                return m_cCols;
            }
        }

        internal int CountRowAreas
        {
            get
            {
                if (m_cRowAreas == 0)
                {
                    DetermineRangeType();
                }
                return m_cRowAreas;
            }
        }

        internal int CountColumnAreas
        {
            get
            {
                if (m_cColAreas == 0)
                {
                    DetermineRangeType();
                }
                return m_cColAreas;
            }
        }

        internal int SheetRow
        {
            get
            {
                if (m_sheetRow == 0)
                {
                    // Falls back to the interop Row only when ParseRangeAddress did not set this
                    // from the first area's origin.
                    m_sheetRow = InteropRange.Row;
                }
                return m_sheetRow;
            }
        }

        internal int SheetColumn
        {
            get
            {
                if (m_sheetCol == 0)
                {
                    m_sheetCol = InteropRange.Column;
                }
                return m_sheetCol;
            }
        }

        internal ExcelRangeArea[] Areas
        {
            get
            {
                if (m_areasArray == null)
                {
                    m_areasArray = GetAreas();
                }
                return m_areasArray;
            }
        }

        internal ExcelRange.RangeType Type
        {
            get
            {
                // The enum's default value is treated as "not yet classified".
                if (m_rangeType == default(ExcelRange.RangeType))
                {
                    DetermineRangeType();
                }
                return m_rangeType;
            }
        }

        //
        // computes the rows/columns area counts recognized given 
        // this cell range collection.
        // 
        // for efficiency logic executed here assumes there are
        // two or more cell ranges in all cases.
        //
        private void DetermineMultiAreaRangeType()
        {
            // DetermineRangeType has already read CountCells and Count before calling this, so
            // m_cAreas and m_cellCount, which the ratios below read directly, are filled.
            int cAreas = Count;
            // Starts by assuming areas are listed left to right, band by band downward.
            // CheckMultiArea2d may switch to column order at the second area, or give up as
            // discontiguous.
            ExcelRange.RangeType type = ExcelRange.RangeType.MultiArea2dByRow;

            // x is row index into areas array
            for (int x = 1; x < cAreas; x++)
            {
                if (type == ExcelRange.RangeType.MultiArea2dByRow)
                {
                    // Both checks can run in the same pass: when the row-based check of area 1
                    // returns MultiArea2dByColumn, the column-based check at once re-examines the
                    // same area.
                    type = CheckMultiArea2d( type, x );
                }
                if (type == ExcelRange.RangeType.MultiArea2dByColumn)
                {
                    type = CheckMultiArea2d( type, x );
                }
                if (type == ExcelRange.RangeType.MultiAreaDiscontiguous)
                    break;
            }

            m_rangeType = type;
            // Example for a 2x2 grid listed by row, A1:B2, D1:E2, A4:B5, D4:E5. CheckMultiArea2d
            // yields m_cColAreas 2 and m_cRows 4, so m_cRowAreas is 4/2 = 2 and m_cCols is 16
            // cells / 4 rows = 4.
            if (type == ExcelRange.RangeType.MultiArea2dByRow)
            {
                m_cRowAreas = m_cAreas / m_cColAreas;
                m_cCols = (int) (m_cellCount / m_cRows);
                return;
            }

            if (type == ExcelRange.RangeType.MultiArea2dByColumn)
            {
                m_cColAreas = m_cAreas / m_cRowAreas;
                m_cRows = (int) (m_cellCount / m_cCols);
                return;
            }

            // -1 makes these counts non-zero, so their lazy getters do not rerun classification.
            m_cRowAreas = m_cColAreas = m_cRows = m_cCols = -1;
        }

        // return type if area is element of a 2 dim area type
        // returns none 2 dim area type if not
        private ExcelRange.RangeType CheckMultiArea2d( 
            ExcelRange.RangeType type, int iArea )
        {
            // Areas are taken in listing order. The variables named Row hold row spans when
            // checking by row, and column spans when checking by column.
            ExcelRangeArea area = Areas[iArea];
            ExcelRangeArea area0 = Areas[iArea - 1];

            int originRowArea, extentRowArea;
            int originRowArea0, extentRowArea0;

            bool isRowBased = (type == ExcelRange.RangeType.MultiArea2dByRow);
            if (isRowBased)
            {
                originRowArea = area.SheetOriginRow;
                extentRowArea = area.SheetExtentRow;
                originRowArea0 = area0.SheetOriginRow;
                extentRowArea0 = area0.SheetExtentRow;
            }
            else
            {
                originRowArea = area.SheetOriginColumn;
                extentRowArea = area.SheetExtentColumn;
                originRowArea0 = area0.SheetOriginColumn;
                extentRowArea0 = area0.SheetExtentColumn;
            }

            // Areas per band; zero until the first band boundary has been seen.
            int areaCount = (isRowBased) 
                ? m_cColAreas : m_cRowAreas;

            // possible first element
            // notice if row origin and extent same
            // will work for MultiArea2dByColumn if
            // by sheet style but will not be regarded
            // as a 2d by column.
            if (originRowArea != originRowArea0 || 
                extentRowArea != extentRowArea0)
            {
                // A span change at the second area while checking by row means the first band
                // holds only one area, so the caller re-examines the areas in column order.
                if (iArea == 1 && isRowBased)
                {
                    return ExcelRange.RangeType
                      .MultiArea2dByColumn;
                }

                // A new band must start past the previous area's end and must not be empty; an
                // overlap or a step back is discontiguous. In the 2x2 example, A4:B5 after D1:E2
                // passes because 4 > 2.
                if (originRowArea > extentRowArea0 && 
                    extentRowArea >= originRowArea)
                {
                    if (areaCount == 0)
                    {
                        if (isRowBased)
                        {
                            // The first band boundary fixes the band size. In the 2x2 example the
                            // boundary is at area 2, so each band holds two areas.
                            areaCount = m_cColAreas = iArea;
                        }
                        else
                        {
                            areaCount = m_cRowAreas = iArea;
                        }

                    }
                    else if ((iArea % areaCount) != 0)
                    {
                        // Later bands must start at a multiple of the band size: with two areas
                        // per band, a boundary at area 3 is rejected.
                        return ExcelRange.RangeType
                          .MultiAreaDiscontiguous;
                    }

                    if (isRowBased)
                    {
                        // Each new band adds its height once; the first band's height was recorded
                        // at area 1.
                        m_cRows += area.CountRows;                       
                    }
                    else
                    {
                        m_cCols += area.CountColumns;                        
                    }

                }
                else
                {
                    return ExcelRange.RangeType
                        .MultiAreaDiscontiguous;
                }

            }
            else if (iArea == 1)
            {
                // Same span as area 0: record the first band's height (or width, by column) before
                // any boundary is seen.
                if (isRowBased)
                {
                    m_cRows = area.CountRows;
                }
                else
                {
                    m_cCols = area.CountColumns;
                }

            }

            // check if last element in areas collection
            int cAreas = Areas.Length;
            // At the last area, the total area count must divide evenly into bands.
            if ((iArea + 1) == cAreas)
            {
                // single element case
                if (areaCount == 0)
                {
                    // No boundary was ever found, so every area lies in one band: A1:B2, D1:E2
                    // gives two areas per band and, later, one band.
                    if (isRowBased)
                    {
                        areaCount = m_cColAreas = cAreas;
                    }
                    else
                    {
                        areaCount = m_cRowAreas = cAreas;
                    }
                    return type;
                }

                // multi-element case
                else if ((cAreas % areaCount) != 0)
                {
                    return ExcelRange.RangeType
                      .MultiAreaDiscontiguous;
                }
            }

            // crossing row origin and row extent only
            // applies to 1st element of first range
            // and any columns chunk further into 2d row
            // since not 1st element of range it will
            // have a left area origin and a right 
            // area extent same as its corresponding
            // cell ranges in 1st column.
            //
            // bypass if area count has not been
            // determined
            if (areaCount > 0)
            {
                // Compares the area with the one in the same position of the first band, for
                // example area 3 with area 1 at two per band. Their column spans must match (row
                // spans when listing by column).
                area0 = Areas[iArea % areaCount];
                if (isRowBased)
                {
                    originRowArea = area.SheetOriginColumn;
                    extentRowArea = area.SheetExtentColumn;
                    originRowArea0 = area0.SheetOriginColumn;
                    extentRowArea0 = area0.SheetExtentColumn;
                }
                else
                {
                    originRowArea = area.SheetOriginRow;
                    extentRowArea = area.SheetExtentRow;
                    originRowArea0 = area0.SheetOriginRow;
                    extentRowArea0 = area0.SheetExtentRow;
                }

                if (originRowArea != originRowArea0 ||
                    extentRowArea != extentRowArea0)
                {
                    return ExcelRange.RangeType
                        .MultiAreaDiscontiguous;
                }
            }

            return type;
        }

        private void DetermineRangeType()
        {

            // check for single cell
            if (CountCells == 1)
            {
                // A single cell is a grid of one area, one row and one column.
                m_cRowAreas = m_cColAreas =
                  m_cRows = m_cCols = 1;
                m_rangeType = ExcelRange.RangeType.SingleCell;
            }
            else if (Count == 1)
            {
                m_cRowAreas = m_cColAreas = 1;
                // With one area, that area's own counts are the totals.
                m_cRows = Areas[0].CountRows;
                m_cCols = Areas[0].CountColumns;
                m_rangeType = ExcelRange.RangeType.SingleArea;
            }
            else
            {
                DetermineMultiAreaRangeType();
            }
        }

        private ExcelRangeArea[] GetAreas()
        {
            int cAreas = Count;
            ExcelRangeArea[] areas = new ExcelRangeArea[cAreas];
            for (int i = 0; i < cAreas; i++)
            {
                // Areas built here carry only their 1-based interop index; each parses its
                // coordinates from its own address on first use.
                areas[i] = new ExcelRangeArea(this, (i + 1));
            }
            return areas;
        }


        // m_sheetRow and m_sheetCol are pseudo nullable
        // fields; they are filled here from the parsed
        // address so the interop range row/column getters
        // need not be called.
        private void ParseRangeAddress()
        {
            // Uses the cache's pre-split area strings when it has them; otherwise the full address
            // is split here.
            string[] a_areaStrings = RangeCache.UnparsedAreas;
            // assume called within execution of safe handler thread
            if (a_areaStrings == null)
            {
                string addr = RangeCache.Address;
                // Long addresses are skipped, leaving the area count, cell count and sheet
                // position at zero so that their getters query interop instead.
                if (addr.Length > AddressTruncateLength)
                    return;

                a_areaStrings = ExcelRangeStringUtils
                  .SplitA1Range(addr);
            }

            int cAreas = a_areaStrings.Length;
            ExcelRangeArea[] areas = new ExcelRangeArea[cAreas];
            long cellCount = 0L;

            // iA approximates interop areas collection index
            for (int iA = 0; iA < cAreas; iA++)
            {
                string area = a_areaStrings[ iA ];
                int row, col, row1, col1;
                if (!ExcelRangeStringUtils.TryParseA1AreaString( area,
                     out row, out col, out row1, out col1 ))
                {
                    // Any area string that is not a valid A1 area aborts construction with
                    // ArgumentException.
                    throw new ArgumentException( "invalid area string: " + area );
                }

                // Passing iA + 1 keeps each area's index 1-based, so it can fetch its own interop
                // range later.
                areas[ iA ] = new ExcelRangeArea( this, (iA + 1), 
                                        row, col, row1, col1 );
                cellCount += areas[ iA ].CountCells;
            }

            m_cAreas = cAreas;
            m_areasArray = areas;
            m_cellCount = cellCount;
            m_sheetRow = areas[0].SheetOriginRow;
            m_sheetCol = areas[0].SheetOriginColumn;
        }

        private Iop.Excel.Range InteropRange
        {
            // Read through the cache's ExcelRange wrapper on each access rather than held in a
            // field here.
            get { return Range.InteropRange; }
        }
    }
}
