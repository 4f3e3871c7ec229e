/*
 * Works out the layout of a range that may have several areas: how many areas it has, whether they
 * line up as a grid read band by band along rows or along columns, and the total rows, columns and
 * row and column blocks. The constructor parses the parent's address text into areas when it is
 * short enough. Otherwise every figure is fetched lazily from the interop range on first use. Each
 * count property treats zero as not yet computed and fills itself, mostly through
 * DetermineRangeType, which sets all the counts at once by comparing each area with its
 * predecessor and with the matching area of the first band.
 */
namespace oracle.adf.client.windows.excel.om.api
{
    using System;

    internal sealed class ExcelRangeAreas
    {
        // Build profile builds all areas in A1 notation when range > 232 chars
        // need to get around that - full address only needed for RangeType to determine if mulit-area range is 1D or 2D
        // rowareas and colareas are only needed for interuption test
        // but address length less than truncate length needed for Areas &SheetRow & SheetCol
        private const int AddressTruncateLength = 232; // for A1:XFD1000000

        // these relate to address
        private ExcelRange.RangeType m_rangeType;
        /// <summary>
        /// Zero means not yet computed; layout detection fills all four together.
        /// </summary>
        private int m_cRowAreas, m_cColAreas, m_cRows, m_cCols;
        private ExcelRange m_parent;

        // these relate to interop
        private int m_cAreas;
        /// <summary>
        /// Area objects in the range's area order, filled by address parsing or, when parsing was
        /// skipped, built from the interop areas on first use.
        /// </summary>
        private ExcelRangeArea[] m_areasArray;
        private Microsoft.Office.Interop.Excel.Areas m_areas;

        private long m_cellCount;
        /// <summary>
        /// Sheet row and column of the first area's top-left cell; zero means not yet known.
        /// </summary>
        private int m_sheetRow, m_sheetCol;

        internal ExcelRangeAreas(ExcelRange parent)
        {
            m_parent = parent;
            // Parsing runs at once so that, for short addresses, areas, cell count and origin are
            // cached before any property needs them, avoiding interop calls.
            ParseRangeAddress();
        }

        internal ExcelRange Parent
        {
            get { return m_parent; }
        }

        internal Microsoft.Office.Interop.Excel.Areas InteropAreas
        {
            get
            {
                // Fetched once and kept, since each interop property read is a round trip to the
                // spreadsheet.
                if (m_areas == null)
                {
                    m_areas = m_parent.InteropRange.Areas;
                }
                return m_areas;
            }
        }

        internal int Count
        {
            get
            {
                // A single-cell range is known to have one area without asking interop. Reading
                // this property also fills m_cAreas, and, through CountCells, m_cellCount, before
                // the layout code reads those fields directly.
                if (m_cAreas == 0)
                {
                    if (CountCells == 1)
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
                if (m_cellCount == 0)
                {
                    m_cellCount = InteropRangeUtils.GetRangeCellCount(Parent.InteropRange);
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
                // Only reached when parsing skipped a long address; otherwise the first area's
                // origin is already cached.
                if (m_sheetRow == 0)
                {
                    // we can use interop when this inited from address
                    m_sheetRow = Parent.InteropRange.Row;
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
                    m_sheetCol = Parent.InteropRange.Column;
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
                if (m_rangeType == ExcelRange.RangeType.Unknown)
                {
                    DetermineRangeType();
                }
                return m_rangeType;
            }
        }

        /// <summary>
        /// Assumes row-major bands first and checks each area against the one before it. At the
        /// second area the check may switch the guess to column-major, and any inconsistency
        /// settles on discontiguous and ends the walk.
        /// </summary>
        private void DetermineMultiAreaRangeType()
        {
            // Reading Count here guarantees m_cAreas and m_cellCount are filled, since the
            // divisions below read the fields directly.
            int cAreas = Count;
            ExcelRange.RangeType type = ExcelRange.RangeType.MultiArea2dByRow;
            // if the range is a mulit-area row or col 1D array then qualify by checking areas 2-n against area 1
            // and checking for multi-area row/col interuptions
            for (int i = 1; i < cAreas; i++)
            {
                if (type == ExcelRange.RangeType.MultiArea2dByRow)
                {
                    type = CheckMultiArea2d(type, i);
                }
                // Not an else branch: when the row-major check at the second area switches to
                // column-major, the same area is checked again at once under the new layout.
                if (type == ExcelRange.RangeType.MultiArea2dByColumn)
                {
                    type = CheckMultiArea2d(type, i);
                }

                if (type == ExcelRange.RangeType.MultiAreaDiscontiguous)
                {
                    break;
                }
            }
            m_rangeType = type;
            // The checks set only one block count and one line total; the rest follow from grid
            // arithmetic. Example: blocks A1:B2, D1:E2, A4:B5, D4:E5 give m_cColAreas 2 and
            // m_cRows 4, so m_cRowAreas is 4 / 2 = 2 and m_cCols is 16 / 4 = 4.
            if (type == ExcelRange.RangeType.MultiArea2dByRow)
            {
                m_cRowAreas = m_cAreas / m_cColAreas;
                m_cCols = (int)(m_cellCount / m_cRows);
            }
            else if (type == ExcelRange.RangeType.MultiArea2dByColumn)
            {
                m_cColAreas = m_cAreas / m_cRowAreas;
                m_cRows = (int)(m_cellCount / m_cCols);
            }
            else
            {
                // -1 marks the range as not a grid and keeps the zero checks in the count
                // properties from running detection again.
                m_cRowAreas = m_cColAreas = m_cRows = m_cCols = -1;
            }
        }

        /// <summary>
        /// Compares area iArea with the previous area along the band direction (rows for row-major,
        /// columns for column-major). A matching span continues the same band, and a span starting
        /// past the previous area's end begins a new band. The number of areas per band is learnt
        /// at the first band break and stored in m_cColAreas or m_cRowAreas, and later breaks must
        /// fall on multiples of it. Returns the layout, which may have changed.
        /// </summary>
        private ExcelRange.RangeType CheckMultiArea2d(ExcelRange.RangeType type, int iArea)
        {
            ExcelRangeArea thisArea = Areas[iArea];
            ExcelRangeArea prevArea = Areas[iArea - 1];

            int iOut, iOutExtent, iIn, iInExtent;

            if (type == ExcelRange.RangeType.MultiArea2dByRow)
            {
                iOut = thisArea.SheetOriginRow;
                iOutExtent = thisArea.SheetExtentRow;
                iIn = prevArea.SheetOriginRow;
                iInExtent = prevArea.SheetExtentRow;
            }
            else
            {
                iOut = thisArea.SheetOriginColumn;
                iOutExtent = thisArea.SheetExtentColumn;
                iIn = prevArea.SheetOriginColumn;
                iInExtent = prevArea.SheetExtentColumn;
            }
            int cAreasInDim = type == ExcelRange.RangeType.MultiArea2dByRow ? m_cColAreas : m_cRowAreas;

            if (iOut != iIn || iOutExtent != iInExtent) // just check multi-area row/col/2d consistency
            {
                // When the second area is outside the first area's row band, the row-major guess
                // is dropped, and the caller checks the same pair again column-major.
                if (iArea == 1 && type == ExcelRange.RangeType.MultiArea2dByRow)
                {
                    return ExcelRange.RangeType.MultiArea2dByColumn;
                }
                // A new band must start beyond the previous area's end. Gaps between bands are
                // allowed, but overlapping or going backwards is not.
                if (iOut > iInExtent && iOutExtent >= iOut) // in (R1) preceeding out (R2) then expect in+-1 and not out+-1 (by row or out preceeding intersects with in)
                {
                    if (cAreasInDim == 0)
                    {
                        // The first break comes at index iArea, so the first band held iArea
                        // areas.
                        cAreasInDim = iArea;
                        if (type == ExcelRange.RangeType.MultiArea2dByRow)
                        {
                            m_cColAreas = cAreasInDim;
                        }
                        else
                        {
                            m_cRowAreas = cAreasInDim;
                        }
                    }
                    else if (iArea % cAreasInDim != 0)
                    {
                        // A later break off a multiple of the band size means bands of unequal
                        // length.
                        return ExcelRange.RangeType.MultiAreaDiscontiguous;
                    }
                    if (type == ExcelRange.RangeType.MultiArea2dByRow)
                    {
                        // Each new band adds its rows to the total that the second area seeded
                        // with the first band's rows.
                        m_cRows += thisArea.CountRows;
                    }
                    else
                    {
                        m_cCols += thisArea.CountColumns;
                    }
                }
                else
                {
                    return ExcelRange.RangeType.MultiAreaDiscontiguous;
                }
            }
            else if (iArea == 1)
            {
                if (type == ExcelRange.RangeType.MultiArea2dByRow)
                {
                    m_cRows = thisArea.CountRows;
                }
                else
                {
                    m_cCols = thisArea.CountColumns;
                }
            }

            // before returning need to check out (R2/3..n) preceeding out [R2..n-1 if cAreasInDim=0] (by row or out preceeding intersects with in)
            // and last area, which requires cAreasInDim
            int cAreas = Areas.Length;
            // At the last area the band size must divide the area count. If no break was ever
            // seen, all areas lie in one band and the band size is the whole count.
            if (iArea + 1 == cAreas)
            {
                if (cAreasInDim == 0)
                {
                    cAreasInDim = cAreas;

                    if (type == ExcelRange.RangeType.MultiArea2dByRow)
                    {
                        m_cColAreas = cAreasInDim;
                    }
                    else
                    {
                        m_cRowAreas = cAreasInDim;
                    }

                    return type; // n = 2 test checked already - range(100,1) and range(1,100) (col-area2)
                }
                else if (cAreas % cAreasInDim != 0)
                {
                    return ExcelRange.RangeType.MultiAreaDiscontiguous;
                }
            }
            // Cross-checks the other dimension against the area at the same position in the first
            // band: for row-major, area iArea must span the same columns as Areas[iArea %
            // cAreasInDim]. Within the first band this compares an area with itself.
            if (cAreasInDim > 0)
            {
                prevArea = Areas[iArea % cAreasInDim];
                if (type == ExcelRange.RangeType.MultiArea2dByRow)
                {
                    iOut = thisArea.SheetOriginColumn;
                    iOutExtent = thisArea.SheetExtentColumn;
                    iIn = prevArea.SheetOriginColumn;
                    iInExtent = prevArea.SheetExtentColumn;
                }
                else
                {
                    iOut = thisArea.SheetOriginRow;
                    iOutExtent = thisArea.SheetExtentRow;
                    iIn = prevArea.SheetOriginRow;
                    iInExtent = prevArea.SheetExtentRow;
                }
                if (iOut != iIn || iOutExtent != iInExtent) // just check multi-area row/col/2d consistency
                {
                    return ExcelRange.RangeType.MultiAreaDiscontiguous;
                }
            }
            return type;
        }

        // uses areas collection when address exceedes truncate length
        // relies on m_cellCount so must be called after constructor parser sets up
        private void DetermineRangeType()
        {
            // ExcelRangeAreas are really only required if the address will be truncated in setting up the range
            // but they are always required in MultiArea2dByRow or MultiArea2dByColumn to make 2d calculations
            // in practise only MultiArea2dByRow or MultiArea2dByColumn should use ExcelRangeAreas
            long cc = CountCells;
            // One cell or one area needs no comparison between areas; the single area's own counts
            // give rows and columns.
            if (cc == 1)
            {
                m_cRowAreas = m_cColAreas = m_cRows = m_cCols = 1;
                m_rangeType = ExcelRange.RangeType.SingleCell;
            }
            else if (Count == 1)
            {
                m_cRowAreas = m_cColAreas = 1;
                m_cRows = Areas[0].CountRows;
                m_cCols = Areas[0].CountColumns;
                m_rangeType = ExcelRange.RangeType.SingleArea;
            }
            else
            {
                DetermineMultiAreaRangeType();
            }
        }

        /// <summary>
        /// Builds area objects from the interop collection, passing the same one-based positions
        /// that the parser uses.
        /// </summary>
        private ExcelRangeArea[] GetAreas()
        {
            int cAreas = Count;
            ExcelRangeArea[] areas = new ExcelRangeArea[cAreas];
            for (int i = 0; i < cAreas; i++)
            {
                areas[i] = new ExcelRangeArea(this, i + 1);
            }
            return areas;
        }

        /// <summary>
        /// Uses the parent's already split area strings if present, else splits its address.
        /// Addresses longer than AddressTruncateLength are left unparsed, so every cached figure
        /// keeps its zero or null marker and is later fetched through interop. A malformed area
        /// string throws ArgumentException.
        /// </summary>
        private void ParseRangeAddress()
        {

            string[] sa;
            string address;

            sa = Parent.UnparsedAreas;
            if (sa == null)
            {
                address = Parent.Address;
                int cAddress = address.Length;
                if (cAddress > AddressTruncateLength)
                {
                    return;
                }
                sa = ExcelRangeStringUtils.SplitA1Range(address);
            }

            int cAreas = sa.Length;
            ExcelRangeArea[] areas = new ExcelRangeArea[cAreas];
            long cc = 0;
            for (int i = 0; i < cAreas; i++)
            {
                string addr = sa[i];
                int r0, rl, c0, cl;
                if (!ExcelRangeStringUtils.TryParseA1AreaString(addr, out r0, out rl, out c0, out cl))
                {
                    throw new System.ArgumentException("invalid area string: " + addr);
                }
                areas[i] = new ExcelRangeArea(this, i + 1, r0, rl, c0, cl);
                // The cell count is summed from the parsed areas, so no interop call is needed for
                // it.
                cc += areas[i].CountCells;
            }
            m_cAreas = cAreas;
            m_areasArray = areas;
            m_cellCount = cc;
            m_sheetRow = areas[0].SheetOriginRow;
            m_sheetCol = areas[0].SheetOriginColumn;
        }
    }
}
