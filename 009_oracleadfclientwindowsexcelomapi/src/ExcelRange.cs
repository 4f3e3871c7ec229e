/*
 * Wraps an Excel Interop range so the rest of the add-in can read and write cell values and
 * formulas, reshape and move cells, and manage merge state, validation rules and named ranges.
 * Questions about shape, such as origin, row and column counts, area count and range type, go to
 * the ExcelRangeAreas object kept in the shared cache, which works from A1 address text. Content
 * and formatting calls go straight to the Interop range. The owning worksheet is looked up lazily
 * and passed on to every range derived from this one, so a chain of derived ranges does only one
 * lookup. Insert and Delete move cells, so both clear this range's cache and the application-wide
 * cache afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using oracle.adf.client.windows.common.logging;
using xl = Microsoft.Office.Interop.Excel;
using oracle.adf.client.windows.excel.om.api.cache;

namespace oracle.adf.client.windows.excel.om.api {
    /// <summary>
    /// Represents a range of cells in an Excel Worksheet. It wraps the native Interop Range,
    /// Areas, rows and columns. It provides methods to access cell information like values,
    /// formula etc.
    /// </summary>
    public sealed class ExcelRange : ExcelInteropWrapper {
        /// <summary>
        /// Supplies the ExcelRangeCache that RangeCache later reads back through CachedInfo.
        /// Unparsed areas, the areas object and both address forms are all kept there rather than
        /// in fields of this class.
        /// </summary>
        internal override ExcelInteropCache CreateCachedInfo() {
            return new ExcelRangeCache(this);
        }

        /// <summary>
        /// Every cached property below goes through this accessor, so they all share one cache
        /// object per range.
        /// </summary>
        private ExcelRangeCache RangeCache {
            get { return CachedInfo as ExcelRangeCache; }
        }

        /// <summary>
        /// Only the Interop range is stored. The worksheet stays unset until the Worksheet getter
        /// first needs it and looks it up.
        /// </summary>
        internal ExcelRange(xl.Range interopRange) {
            if (interopRange == null)
                throw new ArgumentNullException("interopRange");

            InteropRange = interopRange;
        }

        /// <summary>
        /// The chained constructor stores and null-checks the Interop range first, then the
        /// worksheet is checked. Passing the worksheet here spares the later lookup in the
        /// Worksheet getter.
        /// </summary>
        internal ExcelRange(ExcelWorksheet worksheet, xl.Range interopRange)
            : this(interopRange) {
            if (worksheet == null)
                throw new ArgumentNullException("worksheet");

            Worksheet = worksheet;
        }

        /// <summary>
        /// An empty string is rejected with ArgumentNullException, the same as null.
        /// </summary>
        internal ExcelRange(ExcelWorksheet worksheet, string a1Range) {
            if (worksheet == null)
                throw new ArgumentNullException("worksheet");

            if (string.IsNullOrEmpty(a1Range))
                throw new ArgumentNullException("a1Range");

            Worksheet = worksheet;
            // The address is split into its areas and stored before ExcelRangeAreas is built from
            // this range, so the areas object can work from the text instead of from Interop.
            UnparsedAreas = ExcelRangeStringUtils.SplitA1Range(a1Range);
            RangeAreas = new ExcelRangeAreas(this);
            // Addresses longer than 255 characters are not handed to Range in one piece; the
            // Interop range is assembled as a union of the split areas instead. A short address
            // such as "A1:B2" takes the direct Range lookup.
            if (a1Range.Length > ExcelRangeStringUtils.MaxRangeAddressLength) {
                InteropRange = InteropRangeUtils.Union(Worksheet.InteropWorksheet, new List<string>(UnparsedAreas));
            }
            else {
                InteropRange = worksheet.InteropWorksheet.Range[a1Range];
            }
        }

        /// <summary>
        /// Constructs an ExcelRange which is associated with the specified worksheet.
        /// </summary>
        /// <param name="worksheet">The worksheet which is going to be associated with the range.</param>
        /// <param name="listAreas">The list of A1-style areas in a string list.</param>
        internal ExcelRange(ExcelWorksheet worksheet, List<string> listAreas) {
            if (worksheet == null)
                throw new ArgumentNullException("worksheet");

            // An empty list gets the same ArgumentNullException as a null one.
            if (listAreas == null || listAreas.Count == 0)
                throw new ArgumentNullException("listAreas");

            Worksheet = worksheet;
            UnparsedAreas = listAreas.ToArray();
            RangeAreas = new ExcelRangeAreas(this);
            // Unlike the string constructor, this one always builds the Interop range as a union,
            // whatever the total address length.
            InteropRange = InteropRangeUtils.Union(Worksheet.InteropWorksheet, listAreas);
        }

        /// <summary>
        /// Gets or sets values of the Value2 property of a ExcelRange object irrespective of the type.
        /// </summary>
        /// <remarks>
        /// Value Value2 property of a ExcelRange object.
        /// </remarks>
        public object Value2 {
            get { return InteropRange.Value2; }
            set { InteropRange.Value2 = value; }
        }

        /// <summary>
        /// The Formula property of a Range object.
        /// </summary>
        /// <remarks>
        /// Returns a Formula in A1-style range notation. Property 
        /// </remarks>
        public object Formula {
            get { return InteropRange.Formula; }
            set { InteropRange.Formula = value; }
        }

        /// <summary>
        /// Count the number of areas the range has.
        /// </summary>
        public int CountAreas {
            // Area and cell counts come from the parsed areas object, not from Interop.
            get { return RangeAreas.Count; }
        }

        /// <summary>
        /// Count the number of cells the range has.
        /// </summary>
        public long CountCells {
            get { return RangeAreas.CountCells; }
        }

        /// <summary>
        /// Check whether this range covers the entire worksheet.
        /// </summary>
        public bool IsEntireSheet {
            // The code treats 1048576 rows by 16384 columns as the whole worksheet, and only a
            // single area can match it.
            get { return Type == RangeType.SingleArea && Areas[0].CountRows == ExcelWorksheet.MaxExcelWorksheetRows && Areas[0].CountColumns == ExcelWorksheet.MaxExcelWorksheetColumns; }
        }
        /// <summary>
        /// Check whether this range covers entire rows in the worksheet.
        /// </summary>
        public bool IsEntireRows {
            // Only the first area's width is compared with 16384. A multi-area range qualifies
            // only when its type is MultiArea2dByColumn.
            get { return (Type == RangeType.SingleArea || Type == RangeType.MultiArea2dByColumn) && Areas[0].CountColumns == ExcelWorksheet.MaxExcelWorksheetColumns; }
        }
        /// <summary>
        /// Check whether this range covers entire columns in the worksheet.
        /// </summary>
        public bool IsEntireColumns {
            // This mirrors IsEntireRows: the first area's height is compared with 1048576, and a
            // single area or a MultiArea2dByRow range is accepted.
            get { return (Type == RangeType.SingleArea || Type == RangeType.MultiArea2dByRow) && Areas[0].CountRows == ExcelWorksheet.MaxExcelWorksheetRows; }
        }

        /// <summary>
        /// The GetMergedArea function returns an ExcelRange object representing the range that defines the merged cell. 
        /// It can be a single cell or an array of cells.
        /// </summary>
        /// <returns>Returns merged range or null</returns>
        public ExcelRange GetMergedArea() {
            if (Type == RangeType.SingleCell) {
                // For a single cell, Interop MergeArea gives the merged block that contains the
                // cell, or the cell itself when it is not merged.
                xl.Range mergeRange = InteropRange.MergeArea;
                if (mergeRange == null) {
                    return null;
                }
                // Passing the field rather than the Worksheet property avoids a lookup here. When
                // the field is still null, the new range resolves its own worksheet on demand.
                return (m_worksheet == null) ? new ExcelRange(mergeRange) : new ExcelRange(m_worksheet, mergeRange);
            }

            if (Type == RangeType.SingleArea) {
                // A multi-cell area is answered through its upper-left cell. The result is
                // therefore the merge block that contains that corner, not necessarily the whole
                // area.
                return GetUpperLeftCorner().GetMergedArea();
            }

            // don't support range in other forms
            return null;
        }

        /// <summary>
        /// Check whether this range is within a merged area
        /// </summary>
        public bool IsInMergedArea {
            get {
                bool bIsInMerged = false;
                try {
                    // Any exception, not just COMException, ends in false. As a result, a failed
                    // query cannot be told apart from a range that is not merged.
                    bIsInMerged = (bool)InteropRange.MergeCells;
                }
                catch (Exception) {
                    // Interop may throw exception when a range contains merged cells and returning null from the call to MergeCells                    
                    // We have seen this happen on column ranges consisting of more than 256 cells. A COMException is thrown
                    // with message "The conversion from Microsoft.Office.Interop.Excel.Range to Microsoft.Office.Interop.Excel.Range is not valid"
                    return false;
                }
                return bIsInMerged;
            }
        }

        /// <summary>
        /// Check whether this range is a single cell
        /// </summary>
        public bool IsSingleCell {
            // The count covers all areas, so two separate one-cell areas give 2 and are not
            // treated as a single cell.
            get { return CountCells == 1; }
        }

        /// <summary>
        /// Check whether the range has a locked property. Locked range are cells that cannot be modified or written into.
        /// </summary>
        public bool Locked {
            get { return (bool)InteropRange.Locked; }
            set { InteropRange.Locked = value; }
        }

        /// <summary>
        /// Gets the sheet row representing the origin of a range (1-based)
        /// </summary>
        public int SheetRow {
            // The origin is the first cell in sheet coordinates, read from the areas object.
            get { return RangeAreas.SheetRow; }
        }

        /// <summary>
        /// Gets the sheet column representing the origin of a range (1-based)
        /// </summary>
        public int SheetColumn {
            get { return RangeAreas.SheetColumn; }
        }

        /// <summary>
        /// Gets the cell at the given row and column offset from the origin of this range.
        /// </summary>
        /// <param name="rowIndex">Row offset from the origin of the range (0-based)</param>
        /// <param name="columnIndex">Column offset from the origin of the range (0-based)</param>
        public ExcelRange this[int rowIndex, int columnIndex] {
            // The offsets are added to the range origin, and the cell is fetched through the
            // worksheet. They are not checked against this range's size, so a cell outside the
            // range can be returned. Example: a range whose origin is C5 (row 5, column 3) gives
            // row 7, column 4, which is D7, for [2, 1].
            get {
                int sheetRow = SheetRow + rowIndex;
                int sheetColumn = SheetColumn + columnIndex;
                return Worksheet.GetCell(sheetRow, sheetColumn);
            }
        }

        /// <summary>
        /// Gets the number of rows in this range
        /// </summary>
        public int CountRows {
            get { return RangeAreas.CountRows; }
        }

        /// <summary>
        /// Gets the number of columns in this range
        /// </summary>
        public int CountColumns {
            get { return RangeAreas.CountColumns; }
        }

        /// <summary>
        /// Gets the number of row areas in this range
        /// </summary>
        public int CountRowAreas {
            get { return RangeAreas.CountRowAreas; }
        }

        /// <summary>
        /// Gets the number of column areas in this range
        /// </summary>
        public int CountColumnAreas {
            get { return RangeAreas.CountColumnAreas; }
        }

        /// <summary>
        /// Gets the corresponding Excel.Range Interop object 
        /// </summary>
        internal xl.Range InteropRange { get; private set; }

        /// <summary>
        /// Gets the A1-style areas of this range as they were given, before parsing
        /// </summary>
        internal string[] UnparsedAreas {
            // This is set only by the string and list constructors.
            get { return RangeCache.UnparsedAreas; }
            private set { RangeCache.UnparsedAreas = value; }
        }

        private ExcelRangeAreas RangeAreas {
            // The string and list constructors assign this. The two Interop-range constructors
            // leave it to whatever the cache provides.
            get { return RangeCache.RangeAreas; }
            set { RangeCache.RangeAreas = value; }
        }

        /// <summary>
        /// Gets the A1 address for this range
        /// </summary>
        public string Address {
            // ToString uses Address. CreateRangeRefFormula, and so SetCellRangeReference, build on
            // AbsoluteAddress.
            get { return RangeCache.Address; }
        }

        /// <summary>
        /// Gets the absolute (non relative) address for this range
        /// </summary>
        public string AbsoluteAddress {
            get { return RangeCache.AbsoluteAddress; }
        }

        /// <summary>
        /// Gets the type of range as decribed in ranges.
        /// </summary>
        public RangeType Type {
            // Most guards in this class depend on this value. Merge needs SingleArea,
            // GetMergedArea handles SingleCell and SingleArea, and the 1-D value methods refuse
            // MultiAreaDiscontiguous.
            get { return RangeAreas.Type; }
        }

        /// <summary>
        /// Gets a list of areas that make
        /// </summary>
        public ExcelRangeArea[] Areas {
            get { return RangeAreas.Areas; }
        }

        /// <summary>
        /// Merges the cells of this single-area range.
        /// </summary>
        public void Merge() {
            // Any type other than SingleArea is refused before Interop is touched.
            if (Type != RangeType.SingleArea) {
                throw new InvalidOperationException("Single-area range expected");
            }
            InteropRange.Merge(Missing.Value);
        }

        /// <summary>
        /// Unmerges the cells of this merged range.
        /// </summary>
        public void Unmerge() {
            // Unmerge is refused whenever IsInMergedArea is false, which includes the case where
            // the merge query itself threw.
            if (!IsInMergedArea) {
                throw new InvalidOperationException("Merged range expected");
            }
            InteropRange.UnMerge();
        }

        public ExcelRange GetEntireColumn() {
            xl.Range selection = InteropRange.EntireColumn;
            // The full columns of every cell in the range are returned. The worksheet field is
            // handed on so that no new lookup happens.
            return (m_worksheet == null) ? new ExcelRange(selection) : new ExcelRange(m_worksheet, selection);
        }

        /// <summary>
        /// The EntireRow property of a Range object.
        /// </summary>
        /// <remarks>
        /// Returns a Range object that represents the entire row (or rows) that contains the specified range.
        /// </remarks>
        public ExcelRange GetEntireRow() {
            xl.Range selection = InteropRange.EntireRow;
            // The full rows of the range are returned, and the worksheet field is handed on in the
            // same way as in GetEntireColumn.
            return (m_worksheet == null) ? new ExcelRange(selection) : new ExcelRange(m_worksheet, selection);
        }

        /// <summary>
        /// Whether the range is Hidden row or column (read and write). True if the range is Hidden, False otherwise.
        /// </summary>
        public bool Hidden {
            get { return (bool)InteropRange.Hidden; }
            set { InteropRange.Hidden = value; }
        }

        /// <summary>
        /// Whether the range has wrap text enabled, indicates whether Microsoft Excel wraps the text in the object.
        /// </summary>
        public bool WrapText {
            get {
                // Make sure it works for "false" or "true"
                object wrap =  InteropRange.WrapText;
                // Anything other than boolean true reads as false. That includes null, which
                // Interop returns when the cells disagree.
                return (wrap != null) ? (wrap.Equals(true)) : false;
            }
            set { InteropRange.WrapText = value; }
        }

        /// <summary>
        /// Apply a style to the range. The Style object represents the set of font, number format, 
        /// cell shading, alignment, border parameters, and cell-protection of a cell or range.
        /// </summary>
        /// <param name="styleName">The name of the style which is to be applied.</param>
        public void ApplyStyle(string styleName) {
            // A style name the workbook does not know is logged and ignored; no exception is
            // thrown and the range keeps its style.
            xl.Style style = Worksheet.Workbook.GetStyle(styleName);
            if (style == null) {
                Logger.CommonLogger.LogVerbose("style not found: {0}", styleName);
                return;
            }
            InteropRange.Style = style;
        }

        /// <summary>
        /// Gets the parent worksheet for this range
        /// </summary>
        public ExcelWorksheet Worksheet {
            get {
                if (m_worksheet == null) {
                    // The worksheet is resolved once from the Interop worksheet and cached in the
                    // field for later calls.
                    m_worksheet = ExcelApplication.Instance.GetWorksheet(null, InteropRange.Worksheet);
                }
                return m_worksheet;
            }
            private set { m_worksheet = value; }
        }
        private ExcelWorksheet m_worksheet = null;

        /// <summary>
        /// Rturns the upper left corner of a range
        /// </summary>
        /// <returns>The upper left corner of a range</returns>
        public ExcelRange GetUpperLeftCorner() {
            // A single cell returns this same instance, not a new wrapper.
            if (IsSingleCell) {
                return this;
            }

            // get_Item(1, 1) counts from the range's own top-left, so the result is the first cell
            // of the first area.
            xl.Range corner = InteropRange.get_Item(1, 1) as xl.Range;
            return (m_worksheet == null) ? new ExcelRange(corner) : new ExcelRange(m_worksheet, corner);
        }

        /// <summary>
        /// Returns the lower right corner of a range
        /// </summary>
        /// <returns>The lower right corner of a range</returns>
        public ExcelRange GetLowerRightCorner() {
            if (IsSingleCell) {
                return this;
            }

            // The size is taken from the first area only, and get_Item counts from the range's
            // top-left. Example: B2:D5 has 4 rows and 3 columns, so get_Item(4, 3) is D5.
            ExcelRangeArea firstArea = Areas[0];
            xl.Range corner = InteropRange.get_Item(firstArea.CountRows, firstArea.CountColumns) as xl.Range;
            return (m_worksheet == null) ? new ExcelRange(corner) : new ExcelRange(m_worksheet, corner);
        }

        /// <returns>
        /// A string that represents the current ExcelRange object.
        /// </returns>
        /// <filterpriority>2</filterpriority>
        public override string ToString() {
            // The result is the worksheet name and this range's address joined by an exclamation
            // mark.
            return Worksheet.Name + "!" + Address;
        }

        /// <summary>
        /// Debugging information for this range; always null.
        /// </summary>
        public string DebugInfo {
            get {
                return null;
            }
        }

        /// <summary>
        /// Additional debugging information for this range; always null.
        /// </summary>
        public string DebugInfo2 {
            get {
                return null;
            }
        }

        /// <summary>
        /// Select - Selects the current range
        /// </summary>
        public void Select() {
            InteropRange.Select();
        }

        /// <summary>
        /// Activate - Activates the current range
        /// </summary>
        public void Activate() {
            InteropRange.Activate();
        }



        /// <summary>
        /// Inserts an empty space at current cell/range into worksheet.
        /// </summary>
        /// <param name="shiftDirection">ExcelRange's method parameter - specifies direction</param>		
        public void Insert(ExcelInsertShiftDirection shiftDirection) {
            // Inserting shifts the surrounding cells, so cached addresses and counts become stale.
            // That applies to this range and to other wrappers, and both caches are cleared only
            // after the Interop call has succeeded.
            InteropRange.Insert(ExcelEnumHelper.ConvertInsertShift(shiftDirection));
            ClearCachedInfo();
            ExcelApplication.Instance.InvalidateCachedInfo();
        }

        /// <summary>
        /// Deletes range or cell from the worksheet.
        /// </summary>
        /// <param name="shiftDirection">ExcelRange's method parameter - specifies direction</param>
        public void Delete(ExcelDeleteShiftDirection shiftDirection) {
            // Deleting shifts cells just as Insert does, so the same two caches are cleared
            // afterwards.
            InteropRange.Delete(ExcelEnumHelper.ConvertDeleteShift(shiftDirection));
            ClearCachedInfo();
            ExcelApplication.Instance.InvalidateCachedInfo();
        }

        public void DeleteCellRow() {
            // The whole sheet row at the range's origin row is deleted, and the rows below move
            // up. Only that one row goes, even if the range spans several rows. Rows is 1-based,
            // which matches SheetRow.
            xl.Range deleteRow = Worksheet.InteropWorksheet.Rows[this.SheetRow] as xl.Range;
            deleteRow.Delete(xl.XlDeleteShiftDirection.xlShiftUp);
            ClearCachedInfo();
            ExcelApplication.Instance.InvalidateCachedInfo();
        }
        #region Clear and Copy Methods

        /// <summary>
        /// Clear - Clears the range formatting and contents.	
        /// </summary>
        public void Clear() {
            // Contents and formatting are both removed, while the cells themselves stay in place.
            InteropRange.Clear();
        }

        /// <summary>
        /// ClearContents - Clears the range contents from the worksheet, retaining all other attributes.	
        /// </summary>
        public void ClearContents() {
            InteropRange.ClearContents();
        }

        /// <summary>
        /// ClearFormats - Clears cell formatting of the range, retaining cell contents.	
        /// </summary>
        public void ClearFormats() {
            InteropRange.ClearFormats();
        }

        /// <summary>
        /// Copy - Copies the range to the destination range.	
        /// </summary>
        /// <param name="copyTo">Destination range</param>
        public void Copy(ExcelRange copyTo) {
            // Passing a destination makes Interop copy straight into copyTo.
            InteropRange.Copy(copyTo.InteropRange);
        }

        #endregion

        #region Validation Methods

        /// <summary>
        /// The source range is copied to the clipboard first. Only its validation rules are then
        /// pasted onto copyTo, whose values and formats stay as they were.
        /// </summary>
        public void CopyPasteValidations(ExcelRange copyTo) {
            //performing special paste, this will not work: destinationRange.Validation.Add
            //perform Copy, then special paste of validation rules ie. and operation types etc.			
            InteropRange.Copy(System.Type.Missing);
            // The two false arguments switch off skip-blanks and transpose.
            copyTo.InteropRange.PasteSpecial(Microsoft.Office.Interop.Excel.XlPasteType.xlPasteValidation, Microsoft.Office.Interop.Excel.XlPasteSpecialOperation.xlPasteSpecialOperationNone, false, false);                
        }

        public bool Intersects(ExcelRange range) {
            if (range == null)
                throw new ArgumentNullException("range");

            // The overlap test itself is done by InteropRangeUtils on the two Interop ranges.
            return InteropRangeUtils.Intersect(InteropRange, range.InteropRange);
        }


        /// <summary>
        /// Creates or updates a named range.
        /// The section Positioning and Sizing Excel Ranges in the developer guide describes how to create and delete named ranges in Microsoft Excel.
        /// </summary>
        /// <param name="name">The name of the new named range.</param>
        /// <param name="visible">Determines whether the range is visible in the list of names of the Name Manager and He Name dialog box.</param>
        /// <returns>The newly created named range</returns>
        public ExcelNamedRange CreateOrUpdateNamedRange(string name, bool visible) {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");

            // The workbook's named-range collection decides whether the name is created or
            // updated.
            return Worksheet.Workbook.NamedRanges.CreateOrUpdateNamedRange(this, name, visible);
        }

        #endregion

        #region Indirect Cell Reference Formulas Methods

        /// <summary>
        /// Returns the formula of the cell as a range reference formula.
        /// Usage: For the formula string to be a range reference, it must be of the format: Sheet1!$A$1:$C$3.
        /// If the range contains cross-sheet relative reference for a range, then that is treated as a string formula.
        /// For example, if Sheet1!$A$1:$B$5 is copied to Sheet2, cell $A$1 should contain Sheet1!$A$1:$B$5, which is a cell range reference, but $B$4 should contain Sheet1!$B$4, which is a string. 
        /// </summary>
        /// <returns>Returns string representing the range referenced by this cell.</returns>
        public string GetCellRangeReferenceFormula() {
            // CellFormula throws for a multi-cell range and gives null for constants. Only single
            // cells that hold formulas reach the parse. The whole formula is returned unchanged
            // when it parses as a range reference, and null otherwise.
            string formula = CellFormula;
            if (string.IsNullOrEmpty(formula)) {
                return null;
            }

            string worksheetName, rangeAddress;
            // The parse returns the sheet name, which is empty when the formula names none, and
            // the address. An empty address means the formula is not a reference.
            ExcelRangeStringUtils.ParseRangeRefFormula(formula, out worksheetName, out rangeAddress);
            return (string.IsNullOrEmpty(rangeAddress)) ? null : formula;
        }

        /// <summary>
        /// Parses the cell formula and returns the referencing range.
        /// If the formula names another worksheet, the range is looked up on that worksheet.
        /// </summary>
        /// <returns>Returns the range in cell's formula. Returns null if the cell's formula is not a valid range reference.</returns>
        public ExcelRange GetCellRangeReference() {
            string formula = CellFormula;
            if (string.IsNullOrEmpty(formula)) {
                return null;
            }

            string worksheetName, rangeAddress;
            ExcelRangeStringUtils.ParseRangeRefFormula(formula, out worksheetName, out rangeAddress);
            if (string.IsNullOrEmpty(rangeAddress)) {
                return null;
            }

            if (string.IsNullOrEmpty(worksheetName)) {
                // When no sheet is named, the address is looked up on this range's own worksheet.
                return Worksheet.GetRange(rangeAddress);
            }

            // A sheet name that the workbook does not contain gives null rather than an exception.
            ExcelWorksheet worksheet = Worksheet.Workbook.GetWorksheetByName(worksheetName);
            return (worksheet == null) ? null : worksheet.GetRange(rangeAddress);
        }

        /// <summary>
        /// Sets a range reference (and otherwise unmodifiable) formula in the current cell.
        /// If the worksheet names dont match, we include the worksheet name in the formula.
        /// </summary>
        /// <param name="range">The range whose formula is to be set in the current cell.</param>
        public void SetCellRangeReference(ExcelRange range) {
            if (!IsSingleCell) {
                throw new NotSupportedException("Single-cell range expected");
            }
            // if the cell ranges are on diff. worksheets, include the worksheetname in the formula string
            bool includeWorksheetName = !range.Worksheet.Name.Equals(Worksheet.Name);
            // The reference uses AbsoluteAddress, so it keeps pointing at the same cells when the
            // formula cell is copied.
            string formula = range.CreateRangeRefFormula(includeWorksheetName);
            CellFormula = formula;
        }

        /// <summary>
        /// Sets a range reference (and otherwise unmodifiable) formula in the current cell.
        /// </summary>
        /// <param name="formula">The formula string. It should be in the format: "=Sheet1!$A$1"
        ///                       COMException may occur if formula is not in the correct format.</param>
        public void SetCellRangeReference(string formula) {
            if (!IsSingleCell) {
                throw new NotSupportedException("Single-cell range expected");
            }

            // A null or empty formula clears the cell's formula instead of being rejected.
            if (string.IsNullOrEmpty(formula)) {
                CellFormula = null;
                return;
            }

            if (formula[0] != '=') {
                throw new ArgumentException("invalid formula string", "formula");
            }

            string worksheetName, rangeAddress;
            // The string must parse as a plain range reference. Any other formula, such as one
            // that calls a function, is refused before the cell is changed.
            ExcelRangeStringUtils.ParseRangeRefFormula(formula, out worksheetName, out rangeAddress);
            if (string.IsNullOrEmpty(rangeAddress)) {
                // not a range ref formula
                throw new ArgumentException("invalid range reference formula string", "formula");
            }

            CellFormula = formula;
        }

        /// <summary>
        /// Creates the corresponding string representaion (the referencing formula string) of this cell.
        /// </summary>
        /// <param name="includeWorksheetName">Whether to include worksheet name in the formula as required by Excel.</param>
        /// <returns>Returns the corresponding format of reference formula representing this range.</returns>
        public string CreateRangeRefFormula(bool includeWorksheetName) {
            // A null sheet name asks ExcelRangeStringUtils for a reference without a sheet prefix.
            return ExcelRangeStringUtils.CreateRangeRefFormula(
                    includeWorksheetName ? Worksheet.Name : null,
                    AbsoluteAddress);
        }

        #endregion


        /// <summary>
        /// Gets a 1-cell range specified number of rows and columns away from the original range
        /// </summary>
        /// <param name="rowOffset">number of rows away (can be negative)</param>
        /// <param name="columnOffset">number of columns away (can be negative)</param>
        /// <returns></returns>
        public ExcelRange GetOffset(int rowOffset, int columnOffset) {
            // Interop Offset moves the whole range, so the result has this range's size. Negative
            // offsets move up or to the left.
            xl.Range range = InteropRange.get_Offset(rowOffset, columnOffset);
            return (m_worksheet == null) ? new ExcelRange(range) : new ExcelRange(m_worksheet, range);
        }

        /// <summary>
        /// Gets a range with the same size starting at the same location but potentially resized.
        /// </summary>
        /// <param name="cRows">Number of rows in the new range (>0)</param>
        /// <param name="cCols">Number of columns in the new range (>0)</param>
        /// <returns></returns>
        public ExcelRange GetResize(int cRows, int cCols) {
            // Both sizes are checked to be at least 1 before Interop is called. Example:
            // GetResize(1, 1) on B2:D5 gives B2.
            if (cRows < 1) {
                throw new ArgumentOutOfRangeException("cRows");
            }
            if (cCols < 1) {
                throw new ArgumentOutOfRangeException("cCols");
            }

            xl.Range range = InteropRange.get_Resize(cRows, cCols);
            return (m_worksheet == null) ? new ExcelRange(range) : new ExcelRange(m_worksheet, range);
        }

        /// <summary>
        /// Deletes the data validation for the current range.
        /// </summary>
        public void DeleteValidation() {
            xl.Validation validation = InteropRange.Validation;
            // A null Validation from Interop is taken to mean there is nothing to delete.
            if (validation != null) {
                validation.Delete();
            }
        }


        /// <summary>
        /// Constrains the list validation for the current range according to the given named range.
        /// </summary>
        /// <param name="rangeName">The named range to which the list should be constrained.</param>
        public void ConstrainListToNamedRange(string rangeName) {
            if (string.IsNullOrEmpty(rangeName)) {
                throw new ArgumentNullException("rangeName");
            }

            xl.Validation validation = InteropRange.Validation;
            // A null Validation means the method does nothing at all, and no rule is added.
            if (validation == null) {
                return;
            }

            // The existing rule is removed before Add, so the range ends up with exactly one list
            // rule.
            validation.Delete();

            // this should only be for named ranges within worksheet scope or workbook scope
            string formula = "=" + rangeName;
            // Example: rangeName "Regions" gives the list source "=Regions".
            validation.Add(xl.XlDVType.xlValidateList, xl.XlDVAlertStyle.xlValidAlertStop, xl.XlFormatConditionOperator.xlBetween, formula);
            // With IgnoreBlank set to false, a blank entry is no longer automatically accepted as
            // valid.
            validation.IgnoreBlank = false;
        }

        /// <summary>
        /// Gets whether this cell has a formula set in it.
        /// </summary>
        public bool CellHasFormula {
            get {
                if (!IsSingleCell) {
                    throw new NotSupportedException("Single-cell range expected");
                }
                // This reads CellFormula, so it shares that getter's rewrite of cells that Interop
                // does not flag as formulas.
                return !string.IsNullOrEmpty(CellFormula);
            }
        }

        /// <summary>
        /// Gets or sets the formula for a cell represented by this range.
        /// </summary>
        public string CellFormula {
            get {
                if (!IsSingleCell) {
                    throw new NotSupportedException("Single-cell range expected");
                }

                string formula = null;
                try {
                    // The as cast turns any non-string Formula result into null.
                    formula = InteropRange.Formula as string;
                }
                catch (COMException e) {
                    // Only this specific COM error code is read as "no formula". Every other COM
                    // error propagates to the caller.
                    if (e.ErrorCode == unchecked((int)0x800A03EC)) {
                        formula = null;
                    }
                    else {
                        throw;
                    }
                }

                if (string.IsNullOrEmpty(formula)) {
                    return null;
                }

                // For a cell without a formula, Interop Formula returns the constant's text. Only
                // text that starts with '=' counts. Example: a cell holding 42 gives "42" and so
                // null.
                if (formula[0] != '=') {
                    return null;
                }

                // When the text starts with '=' but Interop reports no formula, the cell's
                // contents are cleared, formats kept, and the formula is written back.
                if (!(bool)InteropRange.HasFormula) {
                    // workaround, InteropRange.Cells.HasFormula returns FALSE (incorrect) for ranges
                    // ie: the cell has the following formula set: &='getProcessVariables'!C1
                    Logger.CommonLogger.LogVerbose("InteropRange.HasFormula incorrectly returned False");
                    InteropRange.ClearContents();
                    InteropRange.Formula = formula;
                }
                return formula;
            }

            set {
                if (!IsSingleCell) {
                    throw new NotSupportedException("Single-cell range expected");
                }

                if (string.IsNullOrEmpty(value)) {
                    // Null or empty clears the cell's formula content.
                    InteropRange.Formula = null;
                    return;
                }

                // Text without a leading '=' is refused. Constants go through SetValue instead.
                if (value[0] != '=') {
                    throw new ArgumentException("value");
                }

                InteropRange.Formula = value;
            }
        }

        /// <summary>
        /// Gets the single cell value which can be empty, a string/number/date or an integer error.
        /// </summary>
        /// <returns>value or null</returns>
        public object GetCellValue() {
            if (!IsSingleCell) {
                throw new NotSupportedException("Single-cell range expected");
            }
            // The raw Value2 is returned, with no conversion.
            return InteropRange.Value2;
        }

        /// <summary>
        /// Sets the value of the current range to that of given object.
        /// </summary>
        /// <param name="value">The value which should be set against the current range.</param>
        public void SetValue(object value) {
            // There is no single-cell check here. For a multi-cell range, the assignment is
            // applied to the whole range.
            InteropRange.Value2 = value;
        }

        /// <summary>
        /// Get a 1d range's values as an object array
        /// </summary>
        /// <returns></returns>
        public object[] Get1dValues() {
            // Discontiguous ranges are refused first. Other multi-area types can pass, as long as
            // the combined counts form one row or one column.
            if (Type == RangeType.MultiAreaDiscontiguous) {
                throw new NotSupportedException("1d range expected");
            }

            int numRows = CountRows;
            int numColumns = CountColumns;
            bool isRow = (numRows == 1); // true if this is a 1-row wide range
            // this method operates on not more than one column
            if (!isRow && (numColumns != 1)) {
                throw new NotSupportedException("1d range expected");
            }

            // Example: B2:E2 has 1 row, so 4 values are read from columns 0 to 3. A1:A3 has 3 rows
            // and 1 column, so 3 values are read from column 0 of rows 0 to 2. A single cell
            // counts as a one-value row.
            int numValues = (isRow) ? numColumns : numRows;
            object[] values = new object[numValues];

            // gets values from Excel
            ExcelRangeReader reader = new ExcelRangeReader(this);
            for (int i = 0; i < numValues; ++i) {
                if (!isRow) {
                    // The row index moves only for a column range. For a row range it stays at the
                    // reader's starting row.
                    reader.CurrentRowIndex = i;
                }
                values[i] = reader.GetColumnValue((isRow) ? i : 0);
            }
            return values;
        }

        /// <summary>
        /// Sets the values of a 1d range using a 1d array
        /// </summary>
        /// <param name="values">1 dimensional array corresponding to the range to be set</param>
        public void Set1dValues(object[] values) {
            if (values == null) {
                throw new ArgumentNullException("values");
            }

            if (Type == RangeType.MultiAreaDiscontiguous) {
                throw new NotSupportedException("1d range expected");
            }

            int numRows = CountRows;
            int numColumns = CountColumns;
            bool isRow = (numRows == 1); // true if this is a 1-row wide range
            // this method operates on not more than one column
            if (!isRow && (numColumns != 1)) {
                throw new NotSupportedException("1d range expected");
            }

            int numValues = (isRow) ? numColumns : numRows;
            // The array must hold exactly one value per cell. Example: a 4-cell row needs a
            // 4-element array.
            if (numValues != values.Length) {
                throw new ArgumentException("incorrect array size", "values");
            }

            ExcelRangeWriter writer = new ExcelRangeWriter(this);
            for (int i = 0; i < numValues; ++i) {
                if (!isRow) {
                    writer.CurrentRowIndex = i;
                }
                writer.SetColumnValue((isRow) ? i : 0, values[i]);
            }
            // Flush runs once, after every value has been handed to the writer.
            writer.Flush();
        }

        public ExcelRange GetCellsWithFormulas() {
            if (IsSingleCell) {
                // A single cell is answered without SpecialCells: it returns itself if it holds a
                // formula, and null otherwise.
                return (!CellHasFormula) ? null : this;
            }

            // performing a bulk update in case there are formulas in some subset of cells
            try {
                xl.Range rangeFormulas;
                // The result holds only the formula cells and may be made up of several areas. Any
                // COMException is logged and ends in null.
                rangeFormulas = InteropRange.SpecialCells(xl.XlCellType.xlCellTypeFormulas);
                return (m_worksheet == null) ? new ExcelRange(rangeFormulas) : new ExcelRange(m_worksheet, rangeFormulas);
            }
            catch (COMException e) {
                // special cells can throw an exception rather than returning null if there are no formulas in a range
                Logger.CommonLogger.LogVerbose("COMException during attempt to extract formulas from row: " + e.Message);
            }
            return null;
        }

        /// <summary>
        /// Returns a subrange consisting of cells with constant values in the current range, or null if no such cells exist.
        /// </summary>
        /// <returns>range or null</returns>
        public ExcelRange GetCellsWithConstantValues() {
            if (IsSingleCell) {
                // A single cell returns itself only when it has no formula and is not empty.
                return (!IsSingleCellConstant()) ? null : this;
            }

            try {
                xl.Range rangeConstants;
                rangeConstants = InteropRange.SpecialCells(xl.XlCellType.xlCellTypeConstants);
                return (m_worksheet == null) ? new ExcelRange(rangeConstants) : new ExcelRange(m_worksheet, rangeConstants);
            }
            catch (COMException e) {
                // Only this one error code is read as "no constants found". Any other COM error is
                // rethrown.
                if (e.ErrorCode == unchecked((int)0x800A03EC)) {
                    return null;
                }
                throw;
            }
        }


        /// <summary>
        /// Returns if a single cell is empty or with a null value. This method does not check if the cell range is single cell. 
        /// Throws an exception if the current range is a multi-cell range. 
        /// </summary>
        /// <returns>true if the single cell is empty or has a null value</returns>
        public bool IsSingleCellEmptyOrNull() {
            if (!IsSingleCell) {
                throw new NotSupportedException("Single-cell range expected");
            }

            // Both null and an empty string count as empty.
            object val = Value2;
            if (val == null) {
                return true;
            }
            // NOTE: turns out blank cells return an empty string
            if ((val is string) && string.IsNullOrEmpty((string)val)) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Counts the number of non-empty cells in the range.
        /// </summary>
        /// <returns></returns>
        public int CountNonEmptyCells() {
            // need to use this instead of InteropRange.Count
            // which doesnt correctly take into account whether the cells are empty or not
            object omittedParam = System.Type.Missing;
            // CountA counts non-empty cells. The Interop signature has 30 parameters, so the range
            // goes first and the other 29 are passed as Missing. The double result is converted
            // with Convert.ToInt32, which throws OverflowException for counts above int.MaxValue.
            double dbl = ExcelApplication.Instance.InteropApplication.WorksheetFunction.CountA(
                this.InteropRange,
                omittedParam, // 2
                omittedParam, // 3
                omittedParam, // 4
                omittedParam, // 5
                omittedParam, // 6
                omittedParam, // 7
                omittedParam, // 8
                omittedParam, // 9
                omittedParam, // 10
                omittedParam, // 11
                omittedParam, // 12
                omittedParam, // 13
                omittedParam, // 14
                omittedParam, // 15
                omittedParam, // 16
                omittedParam, // 17
                omittedParam, // 18
                omittedParam, // 19
                omittedParam, // 20
                omittedParam, // 21
                omittedParam, // 22
                omittedParam, // 23
                omittedParam, // 24
                omittedParam, // 25
                omittedParam, // 26
                omittedParam, // 27
                omittedParam, // 28
                omittedParam, // 29
                omittedParam // 30
            );
            return Convert.ToInt32(dbl);
        }

        /// <summary>
        /// Returns true if a single cell has an error value in it. This method does not check if the cell range is single cell. 
        /// Throws an exception if the current range is a multi-cell range. 
        /// </summary>
        /// <returns>true if the single cell has an error value in it.</returns>
        public bool IsCellErr() {
            if (!IsSingleCell) {
                throw new NotSupportedException("Single-cell range expected");
            }

            object val = Value2;
            // For a single cell, Interop Value2 gives numbers and dates as double, so an int can
            // only be an error value.
            if (val != null && val is int) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true if a single cell has an #REF! value in it.This method does not check if the cell range is single cell. 
        /// Throws an exception if the current range is a multi-cell range. 
        /// </summary>
        /// <returns>true if the single cell contains an #REF! value in it.</returns>
        public bool IsCellRef() {
            if (!IsSingleCell) {
                throw new NotSupportedException("Single-cell range expected");
            }

            object val = Value2;
            if (val != null && val is int) {
                // The int is compared with the ErrRef member of CellValueErr; every other error
                // value gives false.
                return ((int)val == (int)CellValueErr.ErrRef);
            }
            return false;
        }

        /// <summary>
        /// If the range has validations, to check the validation contains a list type validation using named range 
        /// Note that the formula is always independent from the current range
        /// </summary>
        /// <returns>List</returns>
        public ExcelRange GetRangeFromListValidation() {
            xl.Validation validation = InteropRange.Validation;
            if (validation == null) {
                return null;
            }

            // Only list-type validation is considered, and any other kind gives null.
            if (validation.Type != (int)xl.XlDVType.xlValidateList) {
                return null;
            }

            string formula = validation.Formula1;
            if (string.IsNullOrEmpty(formula)) {
                return null;
            }

            // Formula1 is evaluated on this range's worksheet, and any result that is not a Range
            // gives null. The returned range is built without a worksheet and looks its own up
            // when it needs it.
            xl.Range range = Worksheet.InteropWorksheet.Evaluate(formula) as xl.Range;
            return (range == null) ? null : new ExcelRange(range);
        }

        #region Members taken from the later version (RangeFormPositioner and the runtime use them)

        /// <summary>
        /// Gets the left border x coordinate in points.
        /// </summary>
        public float Left {
            get { return (float)Convert.ToDouble(InteropRange.Left); }
        }

        /// <summary>
        /// Gets the right border x coordinate in points.
        /// </summary>
        internal float Right {
            get { return (float)Convert.ToDouble(InteropRange.Left + InteropRange.Width); }
        }

        /// <summary>
        /// Gets the upper border y coordinate in points.
        /// </summary>
        public float Top {
            get { return (float)Convert.ToDouble(InteropRange.Top); }
        }

        /// <summary>
        /// Gets the lower border y coordinate in points.
        /// </summary>
        internal float Bottom {
            get { return (float)Convert.ToDouble(InteropRange.Top + InteropRange.Height); }
        }

        /// <summary>
        /// Applies a border to the Excel Range
        /// </summary>
        public void ApplyBorder(int color, ExcelBorderWeight weight, ExcelLineStyle lineStyle) {
            xl.Borders borders = InteropRange.Borders;
            borders.Color = color;
            // The wrapper enums are cast directly to the interop ones, so their numeric values must stay
            // aligned.
            borders.Weight = (xl.XlBorderWeight)weight;
            borders.LineStyle = (xl.XlLineStyle)lineStyle;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// A cell is constant when it has no formula and is not empty. Callers check IsSingleCell
        /// before calling, since both checks throw for multi-cell ranges.
        /// </summary>
        private bool IsSingleCellConstant() {
            if (CellHasFormula) {
                return false;
            }
            return !IsSingleCellEmptyOrNull();
        }
        #endregion private methods

        /// <summary>
        /// These are the error values as they arrive through Value2, and only ErrRef is used in
        /// this class.
        /// </summary>
        enum CellValueErr {
            ErrDiv0 = unchecked((int)0x800A07D7),
            ErrNA = unchecked((int)0x800A07FA),
            ErrName = unchecked((int)0x800A07ED),
            ErrNull = unchecked((int)0x800A07D0),
            ErrNum = unchecked((int)0x800A07F4),
            ErrRef = unchecked((int)0x800A07E7),
            ErrValue = unchecked((int)0x800A07DF)
        }





        /// <summary>
        /// Indicates the type of range represented.
        /// </summary>
        public enum RangeType { Unknown, SingleCell, SingleArea, MultiArea2dByRow, MultiArea2dByColumn, MultiAreaDiscontiguous }

        public const int MaxCellValueSize = 32767; // maximum number of characters a cell can hold
    }
}
