using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.excel.om.api.cache;
using oracle.adf.client.windows.excel.om.api.threading;

namespace oracle.adf.client.windows.excel.om.api
{
    /// <summary>Wrapper for the Excel Range class</summary>
    public sealed class ExcelRange : ExcelInteropWrapper
    {
        /// <summary>
        /// The maximum number of characters for a cell value.
        /// </summary>
        public const int MaxCellValueSize = 32767;

        private static readonly XlBordersIndex[] BordersIndexCollection =
            {
                XlBordersIndex.xlDiagonalDown,
                XlBordersIndex.xlDiagonalUp,
                XlBordersIndex.xlEdgeBottom,
                XlBordersIndex.xlEdgeLeft,
                XlBordersIndex.xlEdgeRight,
                XlBordersIndex.xlEdgeTop,
                XlBordersIndex.xlInsideHorizontal,
                XlBordersIndex.xlInsideVertical
            };

        // Global count of how many excel range object are alive.
        private static long s_count;

        // Lock object for s_count.
        private static object s_lock = new Object();

        private ExcelWorksheet m_worksheet;

        #region borders index enum
        /// <summary>
        /// Implement enum members for Borders Types
        /// </summary>
        public enum BordersIndex
        {
            /// <summary>
            /// DiagonalDown
            /// </summary>
            DiagonalDown = 0,
            /// <summary>
            /// DiagonalUp
            /// </summary>
            DiagonalUp = 1,
            /// <summary>
            /// Bottom out edge of range
            /// </summary>
            EdgeBottom = 2,
            /// <summary>
            /// Left out edge of range
            /// </summary>
            EdgeLeft = 3,
            /// <summary>
            /// Right out edge of range
            /// </summary>
            EdgeRight = 4,
            /// <summary>
            /// Top out edge of range
            /// </summary>
            EdgeTop = 5,
            /// <summary>Horizontal inside edges of range</summary>
            InsideHorizontal = 6,
            /// <summary>Vertical inside edges of range</summary>
            InsideVertical = 7,
        }
        #endregion borders index enum

        /// <summary>
        /// Description of Excel Range types
        /// </summary>
        public enum RangeType
        {
            /// <summary>
            /// Unknown range type
            /// </summary>
            Unknown = 0,
            /// <summary>
            /// a single range cell type
            /// </summary>
            SingleCell = 1,
            /// <summary>
            /// a single range area type
            /// </summary>
            SingleArea = 2,
            /// <summary>
            /// Multiple range area by rows type
            /// </summary>
            MultiArea2dByRow = 3,
            /// <summary>
            /// Multiple range area by column type
            /// </summary>
            MultiArea2dByColumn = 4,
            /// <summary>
            /// Multiple range area contiguous type
            /// </summary>
            MultiAreaDiscontiguous = 5
        }

        /// <summary>
        /// Excel cell error values.
        /// </summary>
        private enum CellValueErr
        {
            /// <summary>Division by zero error type</summary>
            ErrDiv0 = -2146826281,
            /// <summary>N/A (not available) error type</summary>
            ErrNA = -2146826246,
            /// <summary>invalid name error type</summary>
            ErrName = -2146826259,
            /// <summary>Blank (null) error type</summary>
            ErrNull = -2146826288,
            /// <summary>numeric error type</summary>
            ErrNum = -2146826252,
            /// <summary>Cell reference error type</summary>
            ErrRef = -2146826265,
            /// <summary>Value error</summary>
            ErrValue = -2146826273
        }

        /// <summary>
        ///   Returns a cached information object.
        ///   May be overridden by derived classes,
        ///   but the returned type must be derived from ExcelInteropCache.
        /// </summary>
        internal override ExcelInteropCache CreateCachedInfo()
        {
            return new ExcelRangeCache(this);
        }

        private ExcelRangeCache RangeCache
        {
            get { return this.CachedInfo as ExcelRangeCache; }
        }

        internal ExcelRange(Microsoft.Office.Interop.Excel.Range interopRange)
        {
            if (interopRange == null)
            {
                throw new ArgumentNullException("interopRange");
            }

            InteropRange = interopRange;

            IncrementGlobalCount();
        }

        internal ExcelRange(ExcelWorksheet worksheet, Microsoft.Office.Interop.Excel.Range interopRange)
            : this(interopRange)
        {
            if (worksheet != null)
            {
                this.Worksheet = worksheet;
            }
        }

        #region constructors

        ~ExcelRange()
        {
            DecrementGlobalCount();
        }

        internal ExcelRange(ExcelWorksheet worksheet, string a1Area)
        {
            Worksheet = worksheet;

            if (!ExcelApplication.Instance.InteropCachingDisabled)
            {
                var cache = this.RangeCache;
                cache.UnparsedAreas = new string[] { a1Area };
                cache.RangeAreas = new ExcelRangeAreas(cache);
            }

            InteropRange = InteropRangeUtils.GetRangeFromA1String(worksheet.InteropWorksheet, a1Area);

            IncrementGlobalCount();
        }

        internal ExcelRange(ExcelWorksheet worksheet, List<string> listAreas)
        {
            Worksheet = worksheet;

            if (!ExcelApplication.Instance.InteropCachingDisabled)
            {
                var cache = this.RangeCache;
                cache.UnparsedAreas = listAreas.ToArray();
                cache.RangeAreas = new ExcelRangeAreas(cache);
            }

            this.InteropRange = InteropRangeUtils.Union(this.Worksheet.InteropWorksheet, listAreas);

            IncrementGlobalCount();
        }

        #endregion constructors

        #region properties

        /// <summary>
        /// Sets and Gets the Excel value for the Excel Range Cell.
        /// </summary>
        public object Value2
        {
            get { return this.InteropRange.Value2; }
            set 
            { 
                var call = new SetValue2(this, value);
                call.Invoke();
            }
        }

        /// <summary>
        /// Sets and Gets the Excel value for the Excel Range Cell.
        /// </summary>
        public object Formula
        {
            get { return this.InteropRange.Formula; }
            set { this.InteropRange.Formula = value; }
        }

        /// <summary>
        /// Gets the text value for the Excel Range Cell.
        /// </summary>
        /// <remarks>
        /// Using this property can affect performance negatively if used
        /// excessively.  Use it only when needed.
        /// </remarks>
        public string Text
        {
            get
            {
                return (string)(this.IsSingleCell ? this.InteropRange.Text : null);
            }
        }

        /// <summary>
        /// Returns the type for this Excel Range
        /// </summary>
        public ExcelRangeArea[] Areas { get { return RangeAreas.Areas; } }

        /// <summary>
        /// Returns the count of the ranges
        /// </summary>
        public int CountAreas { get { return RangeAreas.Count; } }

        /// <summary>
        /// Gets the number of cells within the range
        /// </summary>
        public long CountCells
        {
            get
            {
                return RangeAreas.CountCells;
            }
        }

        /// <summary>
        /// Has the range selected all the cells in the Excel Workbook
        /// </summary>
        public bool IsEntireSheet
        {
            get
            {
                return (Type == RangeType.SingleArea
                    && Areas[0].CountRows == 1048576
                    && Areas[0].CountColumns == 16384);
            }
        }

        /// <summary>
        /// Returns whether or not the range is selecting an entire rows worth of cells in the Excel Workbook
        /// </summary>
        public bool IsEntireRows
        {
            get
            {
                return ((Type == RangeType.SingleArea || Type == RangeType.MultiArea2dByColumn)
                    && Areas[0].CountColumns == 16384);
            }
        }

        /// <summary>
        /// Returns whether or not the range is selecting an entire columns worth of cells in the Excel Workbook
        /// </summary>
        public bool IsEntireColumns
        {
            get
            {
                return ((Type == RangeType.SingleArea || Type == RangeType.MultiArea2dByRow)
                    && Areas[0].CountRows == 1048576);
            }
        }

        /// <summary>
        /// Get the merged area that contains this spreadsheet range, if any
        /// </summary>
        /// <returns>merged area containing this range; null if not merged</returns>
        public ExcelRange GetMergedArea()
        {
            ExcelRange mergedRange=null;
            SafeRCWHandler.CreateRCW(new Action(delegate()
            {
                mergedRange= DoGetMergedArea();
            }));
            return mergedRange;
        }

        private ExcelRange DoGetMergedArea()
        {
            if (this.Type == RangeType.SingleCell)
            {
                var mergedInteropRange = this.InteropRange.MergeArea;
                if (mergedInteropRange == null)
                {
                    return null;
                }

                return new ExcelRange(m_worksheet, mergedInteropRange);
            }
            else if (this.Type == RangeType.SingleArea)
            {
                return this.GetUpperLeftCorner().GetMergedArea();
            }

            return null;
        }

        /// <summary>
        /// Determines whether this range is part of a merged area
        /// </summary>
        public bool IsInMergedArea
        {
            get
            {
                bool isMerged = false;
                try
                {
                    isMerged = (bool)this.InteropRange.MergeCells;
                }
                catch (Exception)
                {
                    return false;
                }
                return isMerged;
            }
        }

        /// <summary>
        /// Determines whether this range is a single cell.
        /// </summary>
        public bool IsSingleCell
        {
            get { return this.CountCells == 1; }
        }

        /// <summary>
        /// True if cell is locked.  Note value is stale if range contains more than
        /// one cell and not all cells have the same value: in this case you must
        /// check each cell individually
        /// </summary>
        public bool Locked
        {
            get { return (bool)this.InteropRange.Locked; }
            set
            {
                var call = new SetLocked(this, value);
                call.Invoke();
            }
        }

        ///<summary>
        /// The number format for the specified range
        /// </summary>
        public string NumberFormat
        {
            get { return this.InteropRange.NumberFormat; }
            set { this.InteropRange.NumberFormat = value; }
        }

        /// <summary>
        /// Returns the row index for the super-range (the entire used spreadsheet) that represents
        /// the top left corner of this range.
        /// </summary>
        public int SheetRow
        {
            get { return this.RangeAreas.SheetRow; }
        }

        /// <summary>
        /// Returns the column index for the super-range (the entire used spreadsheet) that represents
        /// the top left corner of this range.
        /// </summary>
        public int SheetColumn
        {
            get { return this.RangeAreas.SheetColumn; }
        }

        /// <summary>
        /// Returns the type for this Excel Range
        /// </summary>
        internal RangeType Type { get { return RangeAreas.Type; } }

        /// <summary>
        /// Gets the range address
        /// </summary>
        public string Address
        {
            get { return this.RangeCache.Address; }
        }

        /// <summary>
        /// Gets the absolute range address
        /// </summary>
        public string AbsoluteAddress
        {
            get { return this.RangeCache.AbsoluteAddress; }
        }

        /// <summary>
        /// Gets the left border x coordinate in points.
        /// </summary>
        public float Left
        {
            get { return (float)Convert.ToDouble(this.InteropRange.Left); }
        }

        /// <summary>
        /// Gets the right border x coordinate in points.
        /// </summary>
        internal float Right
        {
            get { return (float)Convert.ToDouble(this.InteropRange.Left + this.InteropRange.Width); }
        }

        /// <summary>
        /// Gets the upper border y coordinate in points.
        /// </summary>
        public float Top
        {
            get { return (float)Convert.ToDouble(this.InteropRange.Top); }
        }

        /// <summary>
        /// Gets the lower border y coordinate in points.
        /// </summary>
        internal float Bottom
        {
            get { return (float)Convert.ToDouble(this.InteropRange.Top + this.InteropRange.Height); }
        }

        /// <summary>
        /// Gets a location where this range can be displayed that is in view.
        /// </summary>
        /// <param name="form"></param>
        /// <param name="lowerLeft">true to give preference to displaying the form at the lower left corner of this range</param>
        /// <returns>the top left corner for displaying the form</returns>
        public System.Drawing.Point GetFormLocation(Form form, bool lowerLeft)
        {
            var positioner = new RangeFormPositioner(this, form);
            return positioner.GetBestLocation(lowerLeft);
        }

        /// <summary>
        /// Gets a location where this range can be displayed that is in view.
        /// The form's lower left corner is given priority
        /// </summary>
        /// <param name="form"></param>
        /// <returns>the top left corner for displaying the form</returns>
        public System.Drawing.Point GetFormLocation(Form form)
        {
            return this.GetFormLocation(form, true);
        }

        /// <summary>
        /// Gets a range relative to this range object. 
        /// </summary> 
        /// <remarks> 
        /// The indexers start at zero for the cell in the top left corner of this range object. 
        /// </remarks> 
        public ExcelRange this[int rowIndex, int columnIndex]
        {
            get
            {
                var sheetRowIndex = this.SheetRow + rowIndex;
                var sheetColumnIndex = this.SheetColumn + columnIndex;
                return this.Worksheet.GetCell(sheetRowIndex, sheetColumnIndex);
            }
        }

        /// <summary> 
        /// The number of rows in the range.
        /// </summary> 
        public int CountRows
        {
            get { return RangeAreas.CountRows; }
        }

        /// <summary> 
        /// The number of columns in the range.
        /// </summary> 
        public int CountColumns
        {
            get { return RangeAreas.CountColumns; }
        }

        /// <summary> 
        /// The number of row areas in the range.
        /// </summary> 
        public int CountRowAreas
        {
            get { return RangeAreas.CountRowAreas; }
        }

        /// <summary> 
        /// The number of column areas in the range.
        /// </summary> 
        public int CountColumnAreas
        {
            get { return RangeAreas.CountColumnAreas; }
        }

        /// <summary>
        /// Gets or sets the width of all columns in the range. If the range is not a column or a group 
        /// and not all columns have the same width, then this property will be Nothing.
        /// </summary> 
        /// <remarks> 
        /// One unit of column width is equal to the width of one character in the Normal 
        /// style. For proportional fonts, the width of the character 0 (zero) is used. 
        /// </remarks> 
        public double ColumnWidth
        {
            get { return InteropRange.ColumnWidth; }
            set
            {
                if (value <= 0 || value > 255)
                {
                    throw new ArgumentOutOfRangeException("value", value, @"value must be > 0 and <= 255");
                }
                InteropRange.ColumnWidth = value;
            }
        }

        /// <summary>
        /// Sets the height of all rows in the range. If the range is not a row or group of rows and not 
        /// all rows have the same height, this property will be Nothing.
        /// 
        /// The height, in points. Can be a value from 0 through 409.5. A value of 0 means the range is hidden.
        /// </summary>
        public void SetRowHeight(double value)
        {
            if (value <= 0 || value > 409.5)
            {
                throw new ArgumentOutOfRangeException("value", value, @"value must be > 0 and <= 409.5");
            }
            this.InteropRange.RowHeight = value;
        }

        /// <summary>
        /// Returns the name of the style for the range.
        /// </summary>
        public string StyleName
        {
            get
            {
                Style interopStyle = this.InteropRange.Style;
                return interopStyle != null ? interopStyle.Name : null;
            }
        }

        /// <summary>
        /// Returns whether the range represents a valid object or not.
        /// Needs to be evaluated before use.
        /// </summary>
        public bool IsValid
        {
            get
            {
                bool isValid = false;
                try
                {
                    if (this.InteropRange.Application != null)
                        isValid = true;
                }
                catch
                {
                    Logger.CommonLogger.LogVerbose("The interop range object is invalid");
                }
                return isValid;
            }
        }

        /// <summary>
        /// Gets the interop range object
        /// </summary>
        internal Microsoft.Office.Interop.Excel.Range InteropRange
        {
            get;
            private set;
        }

        /// <summary>
        /// is the number of <code>ExcelRange</code> objects that have been created but
        /// not yet garbage collected.
        /// Main purpose is for testing to check for memory leaks.
        /// </summary>
        internal static long GlobalCount
        {
            get 
            {
                lock(s_lock)
                {
                    return s_count;
                }
            }
        }

        private static void IncrementGlobalCount()
        {
            lock(s_lock)
            {
                s_count++;
            }
        }

        private static void DecrementGlobalCount()
        {
            lock(s_lock)
            {
                s_count--;
            }
        }

        private ExcelRangeAreas RangeAreas
        {
            get { return this.RangeCache.RangeAreas; }
        }

        #endregion properties

        #region public methods

        /// <summary>
        /// Merge cells in the range.
        /// </summary>
        public void Merge()
        {
            if (this.Type != RangeType.SingleArea)
            {
                throw new InvalidOperationException("Single-area range expected");
            }
            this.InteropRange.Merge(System.Type.Missing);
        }

        /// <summary>
        /// Unmerge merged cells.
        /// </summary>
        /// <remarks>
        /// Although you can call this method on a range that comprises more than
        /// just one merged area, the result is unpredictable.  If the range
        /// covers more than one merged area, you should instead call Unmerge on
        /// the area(s) returned by the Boundaries property for this range.
        /// </remarks>
        public void Unmerge()
        {
            if (!this.IsInMergedArea)
            {
                throw new InvalidOperationException("Merged range expected");
            }
            this.InteropRange.UnMerge();
        }

        /// <summary>
        /// Get range representing the range's entire column.
        /// </summary>
        public ExcelRange GetEntireColumn()
        {
            ExcelRange entireColumn = null;
            SafeRCWHandler.CreateRCW(new Action(delegate()
            {
                Microsoft.Office.Interop.Excel.Range range = null;
                range = this.InteropRange.EntireColumn;
                entireColumn = new ExcelRange(m_worksheet, range);
            }));
            return entireColumn;
        }

        /// <summary>
        /// Get range representing the range's entire row.
        /// </summary>
        public ExcelRange GetEntireRow()
        {
            ExcelRange entireRow = null;
            SafeRCWHandler.CreateRCW(new Action(delegate()
            {
                Microsoft.Office.Interop.Excel.Range range = null;
                range = this.InteropRange.EntireRow;
                entireRow = new ExcelRange(m_worksheet, range);
            }));
            return entireRow;
        }

        /// <summary>
        /// Get or sets a value indicating whether the range is hidden.
        /// </summary>
        public bool Hidden
        {
            get { return (bool)this.InteropRange.Hidden; }
            set { this.InteropRange.Hidden = value; }
        }

        /// <summary>
        /// Get or sets value that indicates if the cell contents wrap.
        /// </summary>
        public bool WrapText
        {
            get
            {
                object retVal = this.InteropRange.WrapText;
                return retVal == null ? false : retVal.Equals(true);
            }
            set { this.InteropRange.WrapText = value; }
        }

        /// <summary>
        /// Applies the specified style to the Excel Range
        /// </summary>
        public void ApplyStyle(string styleName)
        {
            var call = new ApplyStyle(this, styleName);
            call.Invoke();
        }

        /// <summary>
        /// Applies a border to the Excel Range
        /// </summary>
        public void ApplyBorder(int color, ExcelBorderWeight weight, ExcelLineStyle lineStyle)
        {
            var call = new ApplyBorder(this, color, weight, lineStyle);
            call.Invoke();
        }

        /// <summary>
        /// Applies the specified style and a border to the Excel Range.
        /// </summary>
        public void ApplyStyleWithBorders(string styleName)
        {
            var call = new ApplyStyleWithBorders(this, styleName);
            call.Invoke();
        }

        /// <summary>
        /// Applies the specified style and Center across selection to the Excel Range.
        /// </summary>
        public void ApplyStyleWithCenterAcrossSelection(string styleName)
        {
            var call = new ApplyStyleWithCenterAcrossSelection(this, styleName);
            call.Invoke();
        }

        /// <summary>
        /// Removes a specified border to the Excel Range
        /// </summary>
        public void RemoveBorder(BordersIndex borderIndex)
        {
            var call = new RemoveBorder(this, BordersIndexCollection[(int)borderIndex]);
            call.Invoke();
        }

        /// <summary>
        /// Gets the workhseet that this range object belongs to
        /// </summary>
        public ExcelWorksheet Worksheet
        {
            get
            {
                if (m_worksheet == null)
                {
                    SafeRCWHandler.CreateRCW(new Action(delegate ()
                    {
                        var worksheet = ExcelApplication.Instance.GetWorksheet(null, this.InteropRange.Worksheet);
                        this.m_worksheet = worksheet;
                    }));
                }
                return m_worksheet;
            }
            private set
            {
                m_worksheet = value;
            }
        }

        /// <summary>
        /// Gets the upper left corner cell of the range
        /// </summary>
        public ExcelRange GetUpperLeftCorner()
        {
            if (this.IsSingleCell)
            {
                return this;
            }

            return Worksheet.GetCell(this.SheetRow, this.SheetColumn);
        }

        /// <summary>
        /// Gets the lower right corner cell of the range
        /// </summary>
        public ExcelRange GetLowerRightCorner()
        {
            if (this.IsSingleCell)
            {
                return this;
            }

            var area = this.Areas[0];
            return Worksheet.GetCell(area.SheetExtentRow, area.SheetExtentColumn);
        }

        /// <summary>
        /// Returns a String containing the sheet name followed by ! followed by the range and area(s).
        /// </summary>
        public override string ToString()
        {
            return this.Worksheet.Name + "!" + this.Address;
        }

        /// <summary>
        /// Select the range or the cells in a worksheet.
        /// </summary>
        public void Select()
        {
            var call = new Select(this);
            call.Invoke();
        }

        /// <summary>
        /// Activate the range on the active worksheet.
        /// </summary>
        public void Activate()
        {
            var call = new ActivateRange(this);
            call.Invoke();
        }

        /// <summary>
        /// Insert a cell or range of cells into the worksheet and shift other cells away to make space.
        /// Corresponds to Excel's Insert method.
        /// </summary>
        /// <param name="shiftDirection"></param>
        public void Insert(ExcelInsertShiftDirection shiftDirection)
        {
            var call = new Insert(this, shiftDirection);
            call.Invoke();
        }

        /// <summary>
        /// Deletes a cell or range of cells from the worksheet. 
        /// Corresponds to Excel's Delete method.
        /// </summary>
        /// <param name="shiftDirection">Indicate how you want to shift the cells to compensate for the deleted cells.</param>
        public void Delete(ExcelDeleteShiftDirection shiftDirection)
        {
            var call = new Delete(this, shiftDirection);
            call.Invoke();
        }

        /// <summary>
        /// Delete the row for this cell.
        /// </summary>
        public void DeleteCellRow()
        {
            this.Worksheet.GetRowRange(this.SheetRow).Delete(ExcelDeleteShiftDirection.ShiftUp);
        }

        /// <summary>
        /// Clear the cells.
        /// </summary>
        public void Clear()
        {
            var call = new Clear(this);
            call.Invoke();
        }

        /// <summary>
        /// Clear just the cell contents, i.e. value, formula, etc. If there's a
        /// style applied to the cells, it won't be removed.
        /// </summary>
        public void ClearContents()
        {
            var call = new ClearContents(this);
            call.Invoke();
        }

        /// <summary>
        /// Clear just the cell's formats, style, cell shading color, font, etc.
        /// </summary>
        public void ClearFormats()
        {
            var call = new ClearFormats(this);
            call.Invoke();
        }

        /// <summary>
        /// Copy the CellRange to another range.
        /// </summary>
        /// <param name="copyTo">ExcelRange object to be copied</param>
        public void Copy(ExcelRange copyTo)
        {
            if (copyTo == null)
            {
                throw new ArgumentNullException("copyTo");
            }

            var call = new Copy(this, copyTo);
            call.Invoke();
        }

        /// <summary>
        /// Copy the data validations from this range to the copyTo range.
        /// </summary>
        /// <param name="copyTo"></param>
        public void CopyPasteValidations(ExcelRange copyTo)
        {
            if (copyTo == null)
            {
                throw new ArgumentNullException("copyTo");
            }

            this.InteropRange.Copy();
            copyTo.InteropRange.PasteSpecial(XlPasteType.xlPasteValidation);
        }

        /// <summary>
        /// Returns whether this range intersects the other range.
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        public bool Intersects(ExcelRange range)
        {
            if (range == null)
            {
                throw new ArgumentNullException("range");
            }

            bool retVal = false;
            SafeRCWHandler.CreateRCW(new Action(delegate ()
                {
                    retVal = InteropRangeUtils.Intersect(this.InteropRange, range.InteropRange);
                }));
            return retVal;
        }

        /// <summary>
        /// Create or update a named range scoped for the worksheet of this range 
        /// that refers to this range.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="visible">whether the range is visible to the user</param>
        /// <returns></returns>
        public ExcelNamedRange CreateOrUpdateNamedRange(string name, bool visible)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            return Worksheet.Workbook.NamedRanges.CreateOrUpdateNamedRange(this, name, visible);
        }

        /// <summary>
        /// Gets the cell range reference formula of this cell, or null if none.
        /// A cell range reference formula is one of the form =Sheet!A1:D5
        /// See documentation for ParseRangeRefFormula for more details,
        /// including the set of strings that will be considered non-null.
        /// </summary>
        /// <returns></returns>
        public string GetCellRangeReferenceFormula()
        {
            var formula = this.CellFormula;

            if (string.IsNullOrEmpty(formula))
            {
                return null;
            }

            string worksheetName;
            string rangeAddress;
            ExcelRangeStringUtils.ParseRangeRefFormula(formula, out worksheetName, out rangeAddress);

            if (!string.IsNullOrEmpty(rangeAddress))
            {
                return formula;
            }

            return null;
        }

        /// <summary>
        /// Gets the cell range reference of this cell, or null if none.
        /// A reference is to another range. Normally, a formula would refer to
        /// a value in another range, like 1 or "abc", however a reference formula
        /// is when the formula in a cell refers to an entire range, not a single
        /// cell value, for example, =B1:D5.
        /// </summary>
        /// <returns></returns>
        public ExcelRange GetCellRangeReference()
        {
            var formula = this.CellFormula;

            if (string.IsNullOrEmpty(formula))
            {
                return null;
            }

            string worksheetName;
            string rangeAddress;
            ExcelRangeStringUtils.ParseRangeRefFormula(formula, out worksheetName, out rangeAddress);

            if (string.IsNullOrEmpty(rangeAddress))
            {
                return null;
            }

            if (string.IsNullOrEmpty(worksheetName))
            {
                return this.Worksheet.GetRange(rangeAddress);
            }

            var worksheet = this.Worksheet.Workbook.GetWorksheetByName(worksheetName);
            if (worksheet == null)
            {
                return null;
            }

            return worksheet.GetRange(rangeAddress);
        }

        /// <summary>
        /// Sets this cell's range reference formula to the address of the given
        /// range.  Normally, you would set formula in the cell to a literal value,
        /// for example, 1 or "abc". See the GetCellRangeReference method for
        /// a description of a range reference formula. Throws an exception if the
        /// range is not a single cell.
        /// </summary>
        /// <param name="range"></param>
        public void SetCellRangeReference(ExcelRange range)
        {
            if (!this.IsSingleCell)
            {
                throw new NotSupportedException("Single-cell range expected");
            }

            bool includeWorksheetName = !range.Worksheet.Name.Equals(this.Worksheet.Name);

            var rangeRefFormula = range.CreateRangeRefFormula(includeWorksheetName);
            this.CellFormula = rangeRefFormula;
        }

        /// <summary>
        /// Sets this cell's range reference formula to the given formula. The formula
        /// must refer to an existing range or your later request to GetCellRangeReference 
        /// will return null. This is the same as the SetCellRangeReference("ABC!A1:B5") 
        /// method call, except that doesn't require creating an ExcelRange object to 
        /// refer to, useful in particular when the worksheet or range doesn't exist yet.
        /// </summary>
        /// <param name="formula">formula must be of the form ={NonEmptyWorksheetName}!{NonEmptyRangeAddress}</param>
        public void SetCellRangeReference(string formula)
        {
            if (!this.IsSingleCell)
            {
                throw new NotSupportedException("Single-cell range expected");
            }

            if (string.IsNullOrEmpty(formula))
            {
                this.CellFormula = null;
                return;
            }

            if (formula[0] != '=')
            {
                throw new ArgumentException("invalid formula string", "formula");
            }

            string worksheetName;
            string rangeAddress;
            ExcelRangeStringUtils.ParseRangeRefFormula(formula, out worksheetName, out rangeAddress);

            if (string.IsNullOrEmpty(rangeAddress))
            {
                throw new ArgumentException("invalid range reference formula string", "formula");
            }

            this.CellFormula = formula;
        }

        /// <summary>
        /// Creates a formula for this range suitable for use as a cell range reference formula,
        /// for example, =A1:B2.
        /// </summary>
        /// <param name="includeWorksheetName">if true, the result may be of form =Sheet1!A1:B2</param>
        /// <returns></returns>
        public string CreateRangeRefFormula(bool includeWorksheetName)
        {
            return ExcelRangeStringUtils.CreateRangeRefFormula(includeWorksheetName ? this.Worksheet.Name : null, this.AbsoluteAddress);
        }

        /// <summary>
        /// Get range that is offset from this range by the given amounts.
        /// </summary>
        /// <param name="rowOffset"></param>
        /// <param name="columnOffset"></param>
        /// <returns></returns>
        public ExcelRange GetOffset(int rowOffset, int columnOffset)
        {
            ExcelRange offsetRange = null;
            SafeRCWHandler.CreateRCW(delegate()
            {
                var range = this.InteropRange.Offset[rowOffset, columnOffset];
                offsetRange = new ExcelRange(this.m_worksheet, range);
            });

            return offsetRange;
        }

        /// <summary>
        /// Get range resized to given dimensions
        /// </summary>
        /// <param name="rowCount"></param>
        /// <param name="columnCount"></param>
        /// <returns></returns>
        public ExcelRange GetResize(int rowCount, int columnCount)
        {
            if (rowCount < 1)
            {
                throw new ArgumentOutOfRangeException("rowCount");
            }

            if (columnCount < 1)
            {
                throw new ArgumentOutOfRangeException("columnCount");
            }

            ExcelRange offsetRange = null;
            SafeRCWHandler.CreateRCW(delegate()
            {
                var range = this.InteropRange.Resize[rowCount, columnCount];
                offsetRange = new ExcelRange(this.m_worksheet, range);
            });

            return offsetRange;
        }

        /// <summary>
        /// Delete the data validation rules from this range's cells.
        /// </summary>
        public void DeleteValidation()
        {
            var call = new DeleteValidation(this);
            call.Invoke();
        }

        /// <summary>
        /// Change the list values to match the values in the given named range
        /// </summary>
        /// <param name="rangeName"></param>
        public void ConstrainListToNamedRange(string rangeName)
        {
            if (string.IsNullOrEmpty(rangeName))
            {
                throw new ArgumentNullException("rangeName");
            }

            var call = new ConstrainListToNamedRange(this, rangeName);
            call.Invoke();
        }

        /// <summary>
        /// Returns whether the Excel Range has a formula attached to it.
        /// </summary>
        public bool CellHasFormula
        {
            get
            {
                if (!this.IsSingleCell)
                {
                    throw new NotSupportedException("Single-cell range expected");
                }
                return !string.IsNullOrEmpty(this.CellFormula);
            }
        }

        /// <summary>
        /// Gets and sets the formula for a cell.
        /// </summary>
        public string CellFormula
        {
            get
            {
                if (!this.IsSingleCell)
                {
                    throw new NotSupportedException("Single-cell range expected");
                }

                string formula = null;
                try
                {
                    formula = this.InteropRange.Formula as string;
                }
                catch (COMException  e)
                {
                    if (e.ErrorCode == -2146827284)
                    {
                        formula = null;
                    }
                    else
                    {
                        throw;
                    }
                }

                if (string.IsNullOrEmpty(formula))
                {
                    return null;
                }

                if (formula[0] != '=') // Range.HasFormula may give false positives.
                {
                    return null;
                }

                if ((bool)this.InteropRange.HasFormula == false) // Range.HasFormula may give false negatives.
                {
                    Logger.CommonLogger.LogVerbose("InteropRange.HasFormula incorrectly returned False");

                    this.InteropRange.ClearContents();
                    this.InteropRange.Formula = formula; // Rewrite the formula.
                }

                return formula;
            }
            set 
            {
                if (!this.IsSingleCell)
                {
                    throw new NotSupportedException("Single-cell range expected");
                }

                if (string.IsNullOrEmpty(value))
                {
                    this.InteropRange.Formula = null;
                    return;
                }

                if (value[0] != '=')
                {
                    throw new ArgumentException("Formulas must start with an = character", "value");
                }

                this.InteropRange.Formula = value;
            }
        }

        /// <summary>
        /// Returns the cell value.
        /// </summary>
        /// <returns>the cell value</returns>
        [ExcludeFromCodeCoverage]
        public object GetCellValue()
        {
            if (!this.IsSingleCell)
            {
                throw new NotSupportedException("Single-cell range expected");
            }

            // As opposed to InteropRange.Value,
            // Value2 does not check for dates and times,
            // and it does not convert currency values to the Currency data type.
            return this.InteropRange.Value2;
        }

        /// <summary>
        /// Sets the cell value.
        /// </summary>
        /// <param name="value"></param>
        public void SetValue(object value)
        {
            this.Value2 = value;
        }

        /// <summary>
        /// Gets the 1d range of values as an array.
        /// </summary>
        /// <returns></returns>
        public object[] Get1dValues()
        {
            if (this.Type == RangeType.MultiAreaDiscontiguous)
            {
                throw new NotSupportedException("1d range expected");
            }

            int rowCount = this.CountRows;
            int columnCount = this.CountColumns;

            bool isRow;
            bool isColumn;

            if (rowCount == 1)
            {
                isRow = true;
                isColumn = false;
            }
            else if (columnCount == 1)
            {
                isRow = false;
                isColumn = true;
            }
            else
            {
                throw new NotSupportedException("1d range expected");
            }

            int length = isRow ? columnCount : rowCount;
            object[] values = new object[length];

            var reader = new ExcelRangeReader(this);

            for (int i = 0; i < length; i++)
            {
                if (isColumn)
                {
                    reader.CurrentRowIndex = i;
                }

                values[i] = reader.GetColumnValue(isRow ? i : 0);
            }

            return values;
        }

        /// <summary>
        /// Sets the 1d range of values from an array.
        /// </summary>
        public void Set1dValues(object[] values)
        {
            if (values == null)
            {
                throw new ArgumentNullException("values");
            }

            if (this.Type == RangeType.MultiAreaDiscontiguous)
            {
                throw new NotSupportedException("1d range expected");
            }

            int rowCount = this.CountRows;
            int columnCount = this.CountColumns;

            bool isRow;
            bool isColumn;

            if (rowCount == 1)
            {
                isRow = true;
                isColumn = false;
            }
            else if (columnCount == 1)
            {
                isRow = false;
                isColumn = true;
            }
            else
            {
                throw new NotSupportedException("1d range expected");
            }

            int length = isRow ? columnCount : rowCount;

            if (length != values.Length)
            {
                throw new ArgumentException("incorrect array size", "values");
            }

            var writer = new ExcelRangeWriter(this);

            for (int i = 0; i < length; i++)
            {
                if (isColumn)
                {
                    writer.CurrentRowIndex = i;
                }

                writer.SetColumnValue(isRow ? i : 0, values[i]);
            }

            writer.Flush();
        }

        /// <summary>
        /// Gets this range, or a subset of it, if the range contains cells with formulas.
        /// </summary>
        /// <returns>a range containing only cells with formulas, or null if none</returns>
        public ExcelRange GetCellsWithFormulas()
        {
            if (this.IsSingleCell)
            {
                return this.CellHasFormula ? this : null;
            }

            try
            {
                return this.GetSpecialCells(XlCellType.xlCellTypeFormulas);
            }
            catch (COMException e)
            {
                Logger.CommonLogger.LogVerbose("COMException during attempt to extract formulas from row: " + e.Message);
            }

            return null;
        }

        /// <summary>
        /// Gets this range, or a subset of it, if the range contains cells with constants, 
        /// that is, non-null, non-zero values which are not formulas.
        /// </summary>
        /// <returns>a range containing only cells with constants, or null if none</returns>
        public ExcelRange GetCellsWithConstantValues()
        {
            if (this.IsSingleCell)
            {
                return this.IsSingleCellConstant() ? this : null;
            }

            try
            {
                return this.GetSpecialCells(XlCellType.xlCellTypeConstants);
            }
            catch (COMException e)
            {
                // http://support.microsoft.com/kb/260813 workaround, seems to be
                // no cell with constants in the range
                if (e.ErrorCode == -2146827284)
                {
                    return null;
                }

                throw;
            }
        }

        /// <summary>
        /// Returns whether this Excel range is empty, containing no value.
        /// </summary>
        public bool IsSingleCellEmptyOrNull()
        {
            if (!this.IsSingleCell)
            {
                throw new NotSupportedException("Single-cell range expected");
            }

            object value = this.Value2;

            if (value == null)
            {
                return true;
            }

            if (value is string && string.IsNullOrEmpty((string)value))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the number of non-empty cells within this range
        /// </summary>
        public int CountNonemptyCells()
        {
            double nRowsAffected = 0;
            SafeRCWHandler.InvokeWhileBusy(new Action(delegate()
                {
                    nRowsAffected = ExcelApplication.Instance.InteropApplication.WorksheetFunction.CountA(this.InteropRange);
                }));
            return Convert.ToInt32(nRowsAffected);
        }

        /// <summary>
        /// Determines whether this Excel range is an error.
        /// </summary>
        public bool IsCellErr()
        {
            if (!this.IsSingleCell)
            {
                throw new NotSupportedException("Single-cell range expected");
            }

            object value = this.Value2;

            if (value == null)
            {
                return false;
            }

            if (!(value is int))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Determines whether this Excel range is an error ref.
        /// </summary>
        public bool IsCellRef()
        {
            if (!this.IsSingleCell)
            {
                throw new NotSupportedException("Single-cell range expected");
            }

            object value = this.Value2;

            if (value == null)
            {
                return false;
            }

            if (!(value is int))
            {
                return false;
            }

            return ((int)value == (int)CellValueErr.ErrRef);
        }

        /// <summary>
        /// Gets the range of cells which define list values, if this range contains a list validation.
        /// Null if none.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public ExcelRange GetRangeFromListValidation()
        {
            ExcelRange range = null;
            SafeRCWHandler.CreateRCW(new Action(delegate()
            {
                range = this.DoGetRangeFromListValidation();
            }));
            return range;
        }

        [ExcludeFromCodeCoverage]
        private ExcelRange DoGetRangeFromListValidation()
        {
            var validation = this.InteropRange.Validation;

            int validationType = -1;
            try
            {
                if (validation != null)
                {
                    validationType = (int)validation.Type;
                }
            }
            catch (COMException)
            {
                validationType = -1;
            }

            if (validationType != (int)XlDVType.xlValidateList)
            {
                return null;
            }

            string formula = validation.Formula1;
            if (string.IsNullOrEmpty(formula))
            {
                return null;
            }

            var range = this.Worksheet.InteropWorksheet.Evaluate(formula) as Microsoft.Office.Interop.Excel.Range;
            if (range == null)
            {
                return null;
            }

            return new ExcelRange(range);
        }

        /// <summary>
        /// Automatically adjust the width of the columns of this range so that all cells are visible (does not wrap).
        /// </summary>
        public void AutoFitColumns()
        {
            var call = new AutoFitColumns(this);
            call.Invoke();
        }

        /// <summary>
        /// Adds or replaces a cell comment for this range that must be a single cell.
        /// </summary>
        /// <param name="text">comment text</param>
        public void AddOrReplaceComment(string text)
        {
            if (String.IsNullOrWhiteSpace(text))
            {
                throw new ArgumentException("text may not be null, empty, or whitespace only");
            }

            var call = new AddOrReplaceComment(this, text);
            call.Invoke();
        }

        /// <summary>
        /// Adds or replaces a cell comment for this range that must be a single cell.
        /// </summary>
        /// <param name="text">comment text</param>
        /// <param name="style">ADFDI comment style</param>
        public void AddOrReplaceComment(string text, ExcelFrameStyle style)
        {
            this.AddOrReplaceComment(text);
            this.ApplyCommentStyle(style);
        }

        /// <summary>
        /// Applies the given comment style to this range's comment.
        /// </summary>
        /// <param name="style"></param>
        public void ApplyCommentStyle(ExcelFrameStyle style)
        {
            if (style == null)
            {
                throw new ArgumentNullException("style");
            }

            var call = new ApplyCommentStyle(this, style);
            call.Invoke();
        }

        /// <summary>
        /// Remove the comment.
        /// </summary>
        public void ClearComments()
        {
            var call = new ClearComments(this);
            call.Invoke();
        }

        ///<summary>
        /// Enables auto filter
        /// </summary>
        public void EnableAutoFilter()
        {
            int column = 1;
            this.InteropRange.AutoFilter(column, System.Type.Missing, XlAutoFilterOperator.xlAnd);
            Logger.CommonLogger.LogVerbose("Enabled AutoFilter at: {0}.", this.Address);
        }

        #endregion public methods

        #region test methods

        /// <summary>
        /// Perform a cut and paste operation for this as the source and the given
        /// range as the destination.
        /// </summary>
        [Conditional("DEBUG")]
        [ExcludeFromCodeCoverage]
        internal void CutPaste(ExcelRange destination)
        {
            if (destination == null)
            {
                throw new ArgumentNullException("destination");
            }

            this.InteropRange.Cut();
            destination.InteropRange.Insert(XlInsertShiftDirection.xlShiftToRight, this.InteropRange);
            ExcelInteropWrapper.InvalidateCachedInfo();
        }

        #endregion test methods

        #region private methods

        /// <summary>
        /// Returns whether or not this Excel range is a constant or not.
        /// </summary>
        private bool IsSingleCellConstant()
        {
            if (this.CellHasFormula)
            {
                return false;
            }

            return !this.IsSingleCellEmptyOrNull();
        }

        private ExcelRange GetSpecialCells(XlCellType cellType)
        {
            ExcelRange cellsWithConstants = null;
            SafeRCWHandler.InvokeWithUILocked(new Action(delegate()
                {
                    SafeRCWHandler.CreateRCW(new Action(delegate()
                        {
                            var range = this.InteropRange.SpecialCells(cellType);
                            cellsWithConstants = new ExcelRange(m_worksheet, range);
                        }));
                }));

            return cellsWithConstants;
        }
        #endregion private methods
    }
}
