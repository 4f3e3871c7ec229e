/*
 * Describes one rectangular area of an ExcelRange, holding its origin, extent, row, column and
 * cell counts, A1 address and Interop area. The bounds are either supplied at construction or
 * worked out lazily. The first geometry getter that finds its field still zero parses the address
 * and fills every field at once through InitMemberVars. The address comes from the stored bounds
 * when they are known and from Interop otherwise, so Interop is asked at most once per area. Each
 * area keeps its parent ExcelRangeAreas and its index there, and uses them to reach its Interop
 * area and the top-level ExcelRange.
 */
using Microsoft.Office.Interop.Excel;

namespace oracle.adf.client.windows.excel.om.api {
    public sealed class ExcelRangeArea {
        /// <summary>
        /// Types of a cell
        /// </summary>
        public enum AreaType { Unknown, SingleCell, MultiCell }

        /// <summary>
        /// Standard Interop range 
        /// </summary>
        private Microsoft.Office.Interop.Excel.Range m_area;
        /// <summary>
        /// A full ExcelRange representing this area - created on demand
        /// </summary>
        private ExcelRange m_range = null;
        /// <summary>
        /// Parent area index
        /// </summary>
        private int m_iParentArea;
        /// <summary>
        /// Parent
        /// </summary>
        private ExcelRangeAreas m_parent;
        /// <summary>
        /// Starting row in sheet indexing (not range)
        /// </summary>
        private int m_originRow;
        /// <summary>
        /// Starting column in sheet indexing
        /// </summary>
        private int m_originCol;
        /// <summary>
        /// Ending row in sheet indexing
        /// </summary>
        private int m_extentRow;
        /// <summary>
        /// Ending column in sheet indexing
        /// </summary>
        private int m_extentCol;
        /// <summary>
        /// Number of cells in this range
        /// </summary>
        private long m_cCells;
        /// <summary>
        /// Number of row in this range
        /// </summary>
        private int m_cRows;
        /// <summary>
        /// NUmber of columns in this range
        /// </summary>
        private int m_cCols;
        /// <summary>
        /// Type of this area
        /// </summary>
        private AreaType m_type = AreaType.Unknown;
        /// <summary>
        /// Address of this area
        /// </summary>
        private string m_addr = null;


        /// <summary>
        /// Constructor with the value of parent
        /// </summary>
        /// <param name="parent">Parent</param>
        /// <param name="iParentArea"></param>
        internal ExcelRangeArea(ExcelRangeAreas parent, int iParentArea) {
            // All bounds stay zero here, so the first geometry read triggers ParseAddress.
            m_parent = parent;
            m_iParentArea = iParentArea;
        }

        internal ExcelRangeArea(ExcelRangeAreas parent, int iParentArea,
            int originRow, int originCol, int extentRow, int extentCol)
            : this(parent, iParentArea) {

            // With the bounds given up front, every count is computed immediately and the address
            // is never parsed.
            InitMemberVars(originRow, originCol, extentRow, extentCol);
        }

        /// <summary>
        /// Number of cells in this area
        /// </summary>
        public long CountCells {
            get {
                // Zero is the "not yet computed" mark. One parse fills all the geometry fields, so
                // the other getters then reuse them without parsing again.
                if (m_cCells == 0) {
                    ParseAddress();
                }
                return m_cCells;
            }
        }

        /// <summary>
        /// Number of rows
        /// </summary>
        public int CountRows {
            get {
                if (m_cRows == 0) {
                    ParseAddress();
                }
                return m_cRows;
            }
        }

        /// <summary>
        /// Number of columns
        /// </summary>
        public int CountColumns {
            get {
                if (m_cCols == 0) {
                    // The column count is derived from the other counts. Example: 12 cells over 4
                    // rows give 3 columns.
                    m_cCols = (int)(CountCells / CountRows);
                }
                return m_cCols;
            }
        }

        /// <summary>
        /// Sheet row
        /// </summary>
        public int SheetOriginRow {
            get {
                // if this is > 1, used already cached value
                if (m_originRow == 0) {
                    ParseAddress();
                }
                // Sheet coordinates are 1-based, so a valid origin row is at least 1.
                System.Diagnostics.Debug.Assert(m_originRow >= 1);
                return m_originRow;
            }
        }

        /// <summary>
        /// Sheet column
        /// </summary>
        public int SheetOriginColumn {
            get {
                if (m_originCol == 0) {
                    ParseAddress();
                }
                System.Diagnostics.Debug.Assert(m_originCol >= 1);
                return m_originCol;
            }
        }

        /// <summary>
        /// Sheet row
        /// </summary>
        public int SheetExtentRow {
            get {
                if (m_extentRow == 0) {
                    ParseAddress();
                }
                System.Diagnostics.Debug.Assert(m_extentRow >= 1);
                return m_extentRow;
            }
        }

        /// <summary>
        /// Sheet column
        /// </summary>
        public int SheetExtentColumn {
            get {
                if (m_extentCol == 0) {
                    ParseAddress();
                }
                System.Diagnostics.Debug.Assert(m_extentCol >= 1);
                return m_extentCol;
            }
        }

        /// <summary>
        /// Type of this area
        /// </summary>
        public AreaType Type {
            get {
                if (m_type == AreaType.Unknown) {
                    // The type is fixed on first read, from the cell count alone.
                    m_type = (CountCells == 1) ? AreaType.SingleCell : AreaType.MultiCell;
                }
                return m_type;
            }
        }

        /// <summary>
        /// Full range representation of this area
        /// </summary>
        public ExcelRange Range {
            get {
                if (m_range == null) {
                    // With only one area, the area's range is the top-level ExcelRange itself,
                    // sharing its cache and worksheet. Otherwise a new ExcelRange is built from
                    // the Interop area without a worksheet.
                    if (Parent.Count == 1) {
                        m_range = Parent.Parent;
                    } else {
                        m_range = new ExcelRange(InteropArea);
                    }
                }
                // m_range returned may also refer to the overall range (top-level)
                return m_range;
            }
        }

        /// <summary>
        /// Parent of this area
        /// </summary>
        internal ExcelRangeAreas Parent {
            get {
                return m_parent;
            }
        }

        /// <summary>
        /// Represents the design-time (PIA) Interop Range associated with this area
        /// </summary>
        internal Microsoft.Office.Interop.Excel.Range InteropArea {
            get {
                if (m_area == null) {
                    // three cases:
                    // a) this instance addresses the full single-area (top level) range
                    // b) this instance addresses a single-cell range
                    // c) this instance addresses one of many areas in a multi-area range
                    //
                    if (Parent.Parent.CountCells == 1 || Parent.Count == 1) {
                        m_area = Parent.Parent.InteropRange;
                        // In both of the first two cases, the parent's own Interop range is the
                        // area, so the index is expected to be 0.
                        System.Diagnostics.Debug.Assert(m_iParentArea == 0);
                    } else {
                        // In a multi-area range, the area is picked from the parent's Interop
                        // areas by this area's index.
                        m_area = Parent.InteropAreas[m_iParentArea];
                    }
                    System.Diagnostics.Debug.Assert(m_area != null);
                }
                return m_area;
            }
        }

        /// <summary>
        /// A1 style address of area
        /// </summary>
        internal string Address {
            get {
                if (string.IsNullOrEmpty(m_addr)) {
                    // A non-zero origin means the bounds are known, so the address is formatted
                    // from the numbers without calling Interop.
                    if (m_originRow != 0) {
                        m_addr = ExcelRangeStringUtils.GetRangeString(m_originRow, m_originCol, m_extentRow, m_extentCol);
                    }
                    else {
                        // get_Address(false, false) gives a relative address, without '$' signs,
                        // such as "B2:D5".
                        m_addr = InteropArea.get_Address(false, false);
                    }
                    System.Diagnostics.Debug.Assert(!string.IsNullOrEmpty(m_addr));
                }
                return m_addr;
            }
        }


        /// <summary>
        /// If necessary, to parse address to figure out cell counts using non-interop calls
        /// </summary>
        private void ParseAddress() {
            int iOriginRow, iOriginCol, iExtentRow, iExtentCol;
            // An address that does not parse as one A1 area raises NotSupportedException.
            if (!ExcelRangeStringUtils.TryParseA1AreaString(Address, out iOriginRow, out iOriginCol, out iExtentRow, out iExtentCol)) {
                throw new System.NotSupportedException("invalid area address");
            }
            System.Diagnostics.Debug.Assert(iOriginRow > 0);
            System.Diagnostics.Debug.Assert(iOriginCol > 0);
            System.Diagnostics.Debug.Assert(iExtentRow > 0);
            System.Diagnostics.Debug.Assert(iExtentCol > 0);

            InitMemberVars(iOriginRow, iOriginCol, iExtentRow, iExtentCol);
        }

        /// <summary>
        /// Sets the origin and extent of this area and computes its row, column and cell counts
        /// </summary>
        private void InitMemberVars(int originRow, int originCol, int extentRow, int extentCol) {
            m_originRow = originRow;
            m_originCol = originCol;
            m_extentRow = extentRow;
            m_extentCol = extentCol;

            // Example: origin row 2, column 2 and extent row 5, column 4 give 4 rows, 3 columns
            // and 12 cells. The multiplication is done in Int64 because a full sheet has more
            // cells than an int can hold.
            m_cRows = m_extentRow - m_originRow + 1;
            m_cCols = m_extentCol - m_originCol + 1;
            m_cCells = System.Convert.ToInt64(m_cRows) * m_cCols;
        }

    }
}
