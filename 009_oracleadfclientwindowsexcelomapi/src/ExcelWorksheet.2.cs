using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using c = oracle.adf.client.windows.common;
using l = oracle.adf.client.windows.common.logging;
using m = Microsoft.Office.Interop.Excel;
using t = oracle.adf.client.windows.excel.om.api.threading;
using tc = oracle.adf.client.windows.excel.om.api.cache;

namespace oracle.adf.client.windows.excel.om.api
{
    /// <summary>
    /// Represents an Excel worksheet.  
    /// This proxy class encapsulates an Excel.Worksheet object, creating a well-defined      
    /// interface and providing safe, transparent access to the Excel.Worksheet object from any thread.
    /// 
    /// This class exposes all Excel.Worksheet API's as well as other functionality required by the ADFDI library
    /// such as safe and efficient R1C1 addressing of cells and ranges.
    /// 
    /// Note that this class is a thin wrapper around the Excel.Worksheet object, and
    /// derived wrappers (for example Range and Shape) hold strong references to this wrapper - not to
    /// the inner Excel.Worksheet instance itself.  Therefore as soon as a user retains a reference only to 
    /// derived wrappers, this wrapper will be eligible for garbage collection (assuming no other live instances also require 
    /// the inner Excel object such as during event firing)
    /// </summary>
    public sealed class ExcelWorksheet : ExcelInteropWrapper
    {
        /// <summary>
        /// The minimum (1-based) worksheet row index.
        /// </summary>
        public const int MinExcelWorksheetRow = 1;

        /// <summary>
        /// The minimum (1-based) worksheet column index.
        /// </summary>
        public const int MinExcelWorksheetColumn = 1;

        /// <summary>
        /// The maximum number of worksheet rows.
        /// </summary>
        public const int MaxExcelWorksheetRows = 1048576;

        /// <summary>
        /// The maximum number of worksheet columns.
        /// </summary>
        public const int MaxExcelWorksheetColumns = 16384;

        /// <summary>
        /// Characters that are not permitted in a worksheet name.
        /// </summary>
        internal static readonly char[] IllegalWorksheetNameChars = new char[] { '*', '[', ']', '\\', '/', '?', ':' };

        private static readonly object NA = Type.Missing;

        // =============== private properties ===============
        //

        /// <summary>
        /// Convenience property to access the strongly-typed cached info object. 
        /// </summary>
        private tc.ExcelWorksheetCache WorksheetCache { get { return CachedInfo as tc.ExcelWorksheetCache; } }

        // =============== construction ===============
        //

        internal ExcelWorksheet(ExcelApplication app, ExcelWorkbook workbook, m.Worksheet interopWorksheet)
        {
            if (app == null)
            {
                throw new ArgumentNullException("app");
            }
            if (interopWorksheet == null)
            {
                throw new ArgumentNullException("interopWorksheet");
            }

            Application = app;
            InteropWorksheet = interopWorksheet;
            if (workbook == null)
            {
                workbook = Application.GetWorkbook(InteropWorksheet.Parent as m.Workbook);
            }
            Workbook = workbook;
            Events = new ExcelWorksheetEvents(this);
            l.Logger.CommonLogger.LogVerbose("Created new ExcelWorksheet wrapper object");
            IncrementGlobalCount();
        }

        ~ExcelWorksheet()
        {
            DecrementGlobalCount();
        }

        /// <summary>
        /// Unhooks all events registered for this worksheet.
        /// </summary>
        internal void UnhookEvents()
        {
            Events.UnhookEvents();
        }

        // =============== public properties ===============
        //

        /// <summary>
        /// Gets the ExcelApplication instance the worksheet belongs to.
        /// </summary>
        public ExcelApplication Application { get; private set; }

        /// <summary>
        /// Gets the worksheet name.
        /// </summary>
        /// 
        public string Name
        {
            get
            {
                return WorksheetCache.Name;
            }
        }

        /// <summary>
        /// Changes the name of this worksheet to the specified <paramref name="requestedName"/>.
        /// </summary>
        /// <param name="requestedName"></param>
        public void SetName(string requestedName)
        {
            WorksheetCache.SetName(requestedName);
        }

        /// <summary>
        /// Gets the parent workbook instance.
        /// </summary>
        public ExcelWorkbook Workbook { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating the visibility of a worksheet.
        /// </summary>
        /// <remarks>
        /// When setting this value, <see cref="ExcelWorksheetVisibility.SuperHidden"/> is not valid
        /// (applies to operations only); the <see cref="ExcelWorksheet.Visibility"/> property will throw an exception.
        /// </remarks>
        /// <example>
        /// This example modifies the visibility of a worksheet.
        /// <code>
        /// ExcelWorksheet worksheet = Application.Workbooks[0].Worksheets[0];
        /// worksheet.Visibility = ExcelWorksheetVisibility.Hidden;
        /// </code>
        /// </example>
        public ExcelWorksheetVisibility Visibility
        {
            get { return ExcelEnumHelper.ConvertVisibility(InteropWorksheet.Visible); }
            set { InteropWorksheet.Visible = ExcelEnumHelper.ConvertVisibility(value); }
        }

        // =============== public methods ===============
        //

        /// <summary>
        /// Gets a <see cref="ExcelRange"/> object that represents the specified A1-style addresses.
        /// </summary>
        /// <param name="a1Range">
        /// A string representing a <see cref="ExcelRange"/> object that 
        /// uses A1-style notation to specify the cell-range address  
        /// e.g. "A1:C3,D4,E5".
        /// </param>
        /// <exception cref="System.ArgumentNullException">the specified a1Range is null or empty</exception>
        /// <exception cref="System.ArgumentException">the specified a1Range appears to include a sheet name,
        /// which is not permitted by this API</exception>
        public ExcelRange GetRange(string a1Range)
        {
            if (string.IsNullOrEmpty(a1Range))
            {
                throw new ArgumentNullException("a1Range");
            }

            string[] areas = ExcelRangeStringUtils.SplitA1Range(a1Range);
            return areas.Length == 1
                        ? GetSingleAreaRange(a1Range)
                        : GetMultiAreaRange(new List<string>(areas));
        }

        /// <summary>
        /// Returns an <see cref="ExcelRange"/> that represents the range specified by a worksheet or workbook-level name.  
        /// If a worksheet name is used, unlike the InteropApplication.Range property only that worksheet will be searched
        /// and only ranges defined for this worksheet will be returned - not workbook-scoped Ranges.
        /// </summary>
        /// <param name="namedRange"></param>
        /// <returns></returns>
        [ExcludeFromCodeCoverage]
        public ExcelRange GetRangeByName(string namedRange)
        {
#pragma warning disable S2696
            ExcelRange range = null;
            // Suppress Sonar rule S2696 as this local range variable gets assigned in the lambda expression
            // and it's still visible in the outside scope
            t.SafeRCWHandler.CreateRCW(() =>
            {
                m.Range nativeExcelRange = InteropRangeUtils.GetRangeFromA1String(InteropWorksheet, namedRange);
                range = new ExcelRange(nativeExcelRange);
            });
            return range;
#pragma warning restore S2696
        }

        /// <summary>
        /// Returns a <see cref="ExcelRange"/> that represents all the cells on this worksheet.
        /// </summary>
        /// <example>
        /// This example clears formulas from all cells on the worksheet.
        /// <code>
        /// ExcelWorksheet worksheet = Application.Workbooks[0].Worksheets[0];
        /// worksheet.GetAllCellsRange().ClearFormulas();
        /// </code>
        /// </example>
        /// <returns>a <see cref="ExcelRange"/> that represents all the cells on this worksheet.</returns>
        public ExcelRange GetAllCellsRange()
        {
#pragma warning disable S2696
            ExcelRange range = null;
            // Suppress Sonar rule S2696 as this local range variable gets assigned in the lambda expression
            // and it's still visible in the outside scope
            t.SafeRCWHandler.CreateRCW(() =>
            {
                range = new ExcelRange(this, this.InteropWorksheet.Cells);
            });
            return range;
#pragma warning restore S2696
        }

        /// <summary>
        /// Returns an <see cref="ExcelRangeArea"/> that represents the used range on the worksheet.
        /// This method returns a single range area because obtaining a multi-area range is unsupported 
        /// by the ADFDI library.
        /// </summary>
        public ExcelRangeArea GetUsedRange()
        {
#pragma warning disable S2696
            ExcelRangeArea area = null;
            // Suppress Sonar rule S2696 as this local area variable gets assigned in the lambda expression
            // and it's still visible in the outside scope
            t.SafeRCWHandler.CreateRCW(() =>
            {
                ExcelRange range = new ExcelRange(this, this.InteropWorksheet.UsedRange);
                area = range.Areas[0];
            });
            return area;
#pragma warning restore S2696
        }

        /// <summary>
        /// Gets a <see cref="ExcelRange"/> object that represents the cell specified, 
        /// using the specified zero-based row and column indexes.
        /// </summary>
        /// <param name="sheetRow">the specified zero-based worksheet row index.</param>
        /// <param name="sheetCol">the specified zero-based worksheet column index.</param>
        /// <returns>a new <see cref="ExcelRange"/> instance representing the range in this worksheet.</returns>
        /// <exception cref="System.ArgumentOutOfRangeException">thrown if sheetRow or sheetCol are invalid</exception>
        /// <example>
        /// This example writes the names of the open workbooks into the first column of a worksheet.
        /// <code>
        /// long i = Application.Workbooks.Count;
        /// ExcelWorkbook wkbk = Application.Workbooks[0];
        ///
        /// var worksheets = wkbk.Worksheets;
        /// for (int j = 0; j &lt; i; j++)
        /// {
        ///    worksheets[0].GetCell(j, 0).Value = Application.Workbooks[j].Name;
        /// }
        /// </code>
        /// </example>
        public ExcelRange GetCell(int sheetRow, int sheetCol)
        {
            string a1Range = ExcelRangeStringUtils.GetA1CellString(sheetRow, sheetCol);
            return GetSingleAreaRange(a1Range);
        }

        /// <summary>
        /// Gets a <see cref="ExcelRange"/> object
        /// that represents a range specified by the upper-left corner cell address 
        /// and the lower-right corner cell address. 
        /// e.g. use GetRange("A1", "Z26") to obtain a range from A1 to Z26.  
        /// Both "A1" and "Z26" are specified relative to this worksheet, and must  
        /// refer to cells within the range of this worksheet.  For example, 
        /// your call should not include a sheet or workbook name, as in GetRange("Sheet1!A1", "Z26")
        /// or specify another worksheet name or reference another workbook.
        /// </summary>
        /// <param name="upperLeftCellRef">a string representing the upper-left corner cell address of the range on this worksheet, in A1-style notation</param>
        /// <param name="lowerRightCellRef">a string representing the lower-right corner cell address of the range on this worksheet, in A1-style notation</param>
        /// <returns>a new <see cref="ExcelRange"/> instance representing the specified range in this worksheet</returns>
        public ExcelRange GetRange(string upperLeftCellRef, string lowerRightCellRef)
        {
            string rangeString = ExcelRangeStringUtils.GetRangeString(upperLeftCellRef, lowerRightCellRef);
            return GetSingleAreaRange(rangeString);
        }

        /// <summary>
        /// Gets a <see cref="ExcelRange"/> object
        /// that represents a range specified by the upper-left corner cell range 
        /// and the lower-right corner cell range. 
        /// Both ranges are specified relative to this worksheet.
        /// </summary>
        /// <param name="rangeA">an <see cref="ExcelRange"/> object representing the upper-left corner 
        /// range on this worksheet.</param>
        /// <param name="rangeB">an <see cref="ExcelRange"/> object representing the lower-right corner
        /// range on this worksheet.</param>
        /// <returns>a new <see cref="ExcelRange"/> instance representing the specified range in this worksheet</returns>
        public ExcelRange GetRange(ExcelRange rangeA, ExcelRange rangeB)
        {
#pragma warning disable S2696
            ExcelRange range = null;
            // Suppress Sonar rule S2696 as this local range variable gets assigned in the lambda expression
            // and it's still visible in the outside scope
            t.SafeRCWHandler.CreateRCW(() =>
            {
                m.Range interopResult = InteropWorksheet.Range[rangeA.InteropRange, rangeB.InteropRange];
                range = new ExcelRange(this, interopResult);
            });
            return range;
#pragma warning restore S2696
        }

        /// <summary>
        /// Gets a <see cref="ExcelRange"/> object that represents a range specified by the upper-left row and column indexes 
        /// and the lower-right row and column indexes.
        /// </summary>
        /// <param name="startRow">the zero-based worksheet row index of the upper-left corner of the requested range</param>
        /// <param name="startCol">the zero-based worksheet column index of the upper-left corner of the requested range</param>
        /// <param name="endRow">the zero-based worksheet row index of the lower-right corner of the requested range</param>
        /// <param name="endCol">the zero-based worksheet column index of the lower-right corner of the requested range</param>
        /// <returns>a new <see cref="ExcelRange"/> instance representing the specified range in this worksheet</returns>
        public ExcelRange GetRange(int startRow, int startCol, int endRow, int endCol)
        {
            string rangeString = ExcelRangeStringUtils.GetRangeString(startRow, startCol, endRow, endCol);
            return GetSingleAreaRange(rangeString);
        }

        /// <summary>
        /// Gets a <see cref="ExcelRange"/> object that represents this worksheet range consisting of one or more areas (ranges).
        /// </summary>
        /// <param name="listAreas">a list of A1-style range areas</param>
        /// <exception cref="System.ArgumentNullException">thrown if the specified <paramref name="listAreas"/> parameter is null or empty</exception>
        public ExcelRange GetRange(List<string> listAreas)
        {
            if (listAreas == null || listAreas.Count == 0)
            {
                throw new ArgumentNullException("listAreas");
            }

            if (listAreas.Count == 1)
            {
                return GetSingleAreaRange(listAreas[0]);
            }
            return GetMultiAreaRange(listAreas);
        }

        /// <summary>
        /// Returns a range that includes the entire range from startRow to endRow, which when passed
        /// to GetRange(), returns entire rows of cells.  If(startRow,endRow) = (1,3),
        /// the returned range's address will be $1:$3.
        /// </summary>
        /// <param name="startRow">the 0-based row index of the upper left range</param>
        /// <param name="endRow">the 0-based row index of the bottom right range</param>
        /// <returns>a range object for the rows in question</returns>
        /// <exception cref="System.ArgumentOutOfRangeException">thrown if the specified row index is invalid wrt.   
        /// the current workbook version</exception>
        public ExcelRange GetRowsRange(int startRow, int endRow)
        {
            string rowString = ExcelRangeStringUtils.GetRowsRangeString(false, startRow, endRow);
            return GetSingleAreaRange(rowString);
        }

        /// <summary>
        /// Returns a range that includes the entire range of the given row, which when passed
        /// to GetRange(), returns entire rows of cells.
        /// </summary>
        /// <param name="sheetRow">the 0-based row index</param>
        /// <returns>a range object for the rows in question</returns>
        /// <exception cref="System.ArgumentOutOfRangeException">thrown if the specified row index is invalid wrt.
        /// the current workbook version</exception>
        public ExcelRange GetRowRange(int sheetRow)
        {
            return GetRowsRange(sheetRow, sheetRow);
        }

        /// <summary>
        /// Returns a range that includes the entire range from startColumn to endColumn, which when passed
        /// to GetRange(), returns entire column of cells.  If(startColumn, endColumn) = (1,3),
        /// the returned range's address will be $A:$C.
        /// </summary>
        /// <param name="startColumn">the 0-based first column index</param>
        /// <param name="endColumn">the 0-based last column index</param>
        /// <returns>a range object for the columns in question</returns>
        /// <exception cref="System.ArgumentOutOfRangeException">thrown if the specified column index is invalid wrt.
        /// the current workbook version</exception>
        public ExcelRange GetColumnsRange(int startColumn, int endColumn)
        {
            string colString = ExcelRangeStringUtils.GetColumnsRangeString(false, startColumn, endColumn);
            return GetSingleAreaRange(colString);
        }

        /// <summary>
        /// Returns a range that includes the range of the given column, 
        /// which when passed to GetRange(), returns an entire column of cells.
        /// </summary>
        /// <param name="sheetColumn">the 0-based column index</param>
        /// <returns>range object for the columns in question</returns>
        /// <exception cref="System.ArgumentOutOfRangeException">thrown if the specified column index is invalid wrt.
        /// the current workbook version</exception>
        public ExcelRange GetColumnRange(int sheetColumn)
        {
            return GetColumnsRange(sheetColumn, sheetColumn);
        }

        /// <summary>
        /// Renders an image in a worksheet given its source, position, alternative text and image id.
        /// </summary>
        /// <param name="url">the source of the image</param>
        /// <param name="left">value in points specifying the distance from the left border of column A to the left border of the image</param>
        /// <param name="top">value in points specifying the distance from the upper border of row 1 to the upper border of the image</param>
        /// <param name="shortDesc">text displayed on the image when the application is unable to render it and on mouse-over</param>
        /// <param name="id">the id of the image, can be used later to identify the image in the worksheet</param>
        /// <returns>true if the image was added</returns>
        /// <exception cref="System.ArgumentException">thrown if the specified url is null or 
        /// if the id specified is not a valid identifier</exception>
        public bool AddImage(Uri url, float left, float top, string shortDesc, string id)
        {
            if (url == null)
            {
                throw new ArgumentException("Invalid image source value", "url");
            }

            if (string.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentException("Invalid image ID value", "id");
            }

            shortDesc = string.IsNullOrWhiteSpace(shortDesc) ? string.Empty : shortDesc.Trim();
            try
            {
                m.Shape pictureAdded = InteropWorksheet.Shapes.AddPicture(url.AbsoluteUri, Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoTrue, left, top, -1, -1);
                pictureAdded.Name = id;
                pictureAdded.AlternativeText = shortDesc;
                l.Logger.CommonLogger.LogInfo("Added image {0} to worksheet", id);
            }
            catch (Exception e)
            {
                l.Logger.CommonLogger.LogInfo("Exception encountered while rendering image from: {0}. Details {1} {2}", url, e.GetType().Name, e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Deletes a shape from the worksheet given its id
        /// </summary>
        /// <param name="id">id of the shape</param>
        /// <returns>true if shape was deleted</returns>
        /// <exception cref="System.ArgumentException">thrown if the specified id is not valid</exception>
        /// <remarks>if the shape doesn't exist or can't be deleted (ex. maybe is locked) the API will return false</remarks>
        public bool DeleteShape(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentException("Invalid shape ID value", "id");
            }

            try
            {
                InteropWorksheet.Shapes.Item(id).Delete();
            }
            catch (Exception e)
            {
                l.Logger.CommonLogger.LogVerbose("Exception encountered while deleting shape: {0}. Details {1} {2}", id, e.GetType().Name, e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns name of worksheet.
        /// </summary>
        /// <returns>string representation of the worksheet</returns>
        public override string ToString()
        {
            return string.Format("Name: {0}", Name);
        }

        /// <summary>
        /// Two worksheets are considered equal if they wrap the same native Worksheet object.
        /// </summary>
        /// <param name="obj">worksheet to compare</param>
        /// <returns>true, if the two ExcelWorksheet objects wrap the same native Excel Worksheet object </returns>
        public override bool Equals(object obj)
        {
            ExcelWorksheet otherWorksheet = obj as ExcelWorksheet;
            if (otherWorksheet == null)
            {
                return false;
            }
            return this.InteropWorksheet == otherWorksheet.InteropWorksheet;
        }

        /// <summary>
        /// Override to ensure use of this object in hash tables
        /// because we override Equals()
        /// </summary>
        /// <returns>hash code for the worksheet</returns>
        public override int GetHashCode()
        {
            return InteropWorksheet.GetHashCode();
        }

        /// <summary>
        /// Activates the worksheet.
        /// </summary>
        /// <example>
        /// This example activates a worksheet.
        /// <code>
        /// Application.Workbooks[1].Worksheets[1].Activate();
        /// </code>
        /// </example>
        public void Activate()
        {
            t.SafeRCWHandler.InvokeWhileBusy(InteropWorksheet.Activate);
        }

        /// <summary>
        /// Deletes this worksheet.
        /// </summary>
        /// <example>
        /// This example deletes the worksheet Sheet1.
        /// <code>
        /// ExcelWorkbook wkbk = Application.Workbooks[0];
        /// wkbk.Worksheets["Sheet1"].Delete();
        /// </code>
        /// </example>
        public void Delete()
        {
            Workbook.InvokeChangeWorkbookStructure(DoDelete);
        }

        /// <summary>
        /// This method deletes any named ranges which exist on this sheet.
        /// </summary>
        public void DeleteNamedRanges()
        {
            Workbook.DeleteWorksheetNamedRanges(this);
        }

        private void DoDelete()
        {
            try
            {
                if (InteropWorksheet.Visible == m.XlSheetVisibility.xlSheetVeryHidden)
                {
                    InteropWorksheet.Visible = m.XlSheetVisibility.xlSheetHidden;
                }
                l.Logger.CommonLogger.LogVerbose("Deleting worksheet {0}", this);
                Application.InvokeWithNoDisplayAlerts(InteropWorksheet.Delete);
                WorksheetCache.IsDeleted = true;
            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                l.Logger.CommonLogger.LogVerbose("Unable to delete worksheet {0}. Exception: {1}", this, e.Message);
            }
        }

        /// <summary>
        /// Clears the entire worksheet.
        /// </summary>
        public void Clear()
        {
            ExcelRange range = GetAllCellsRange();
            range.Clear();
        }

        /// <summary>
        /// Gets the Excel.Range associated with the Worksheet's autofilter or null if none is set.  
        /// </summary>
        /// <returns>Excel.Range associated with the autofilter or null if none is set.</returns>
        public ExcelRange GetAutoFilterRange()
        {
            m.AutoFilter autoFilter = InteropWorksheet.AutoFilter;
            if (autoFilter == null)
            {
                return null;
            }
            m.Range range = autoFilter.Range;
            if (range != null)
            {
                return new ExcelRange(range);
            }
            return null; 
        }

        /// <summary>
        /// Removes autofilters on the range.
        /// </summary>
        /// <param name="range">Range to check for intersection</param>
        public void RemoveAutoFiltersOnRange(ExcelRange range)
        {
            if (range == null)
            {
                throw new ArgumentNullException("range");
            }
            ExcelRange autoFilterRange = GetAutoFilterRange();
            if (autoFilterRange != null && autoFilterRange.Intersects(range))
            {
                InteropWorksheet.AutoFilterMode = false;
                l.Logger.CommonLogger.LogVerbose("Removed AutoFilter at : {0}.", autoFilterRange.Address);
            }
            m.ListObjects listObjects = InteropWorksheet.ListObjects;
            int listObjectsCount = (listObjects != null) ? listObjects.Count : 0;
            for (int index = 1; index <= listObjectsCount; index++)
            {
                m.ListObject listObject = listObjects[index] as m.ListObject;
                m.Range listRange = listObject.Range;
                if (listObject.Range != null)
                {
                    ExcelRange listObjectRange = new ExcelRange(listRange);
                    if (listObjectRange != null && listObjectRange.Intersects(range))
                    {
                        listObject.ShowAutoFilter = false;
                        l.Logger.CommonLogger.LogVerbose("Removed AutoFilters on the ListObject at : {0}.", listObjectRange.Address);
                    }
                }
            }
        }

        private ExcelWorksheetEvents Events { get; set; }

        /// <summary>
        /// Occurs when the specified worksheet is activated.
        /// <remarks>
        /// This event does not occur if the <see cref="ExcelWorkbook"/> object containing 
        /// the worksheet is activated and the worksheet has been already activated. 
        /// This could occur, for example, if you activated the worksheet by using the 
        /// activate method and then you minimized and re-opened the workbook.
        /// </remarks>
        /// </summary>
        public event EventHandler<WorksheetEventArgs> Activated
        {
            add { Events.Activated += value; }
            remove { Events.Activated -= value; }
        }

        /// <summary>
        /// Occurs when a user double-clicks a cell of the worksheet.
        /// <remarks>
        /// You can cancel a double-click action before entering edit mode by setting the 
        /// <see cref="System.ComponentModel.CancelEventArgs.Cancel"/> flag to true in <see cref="T:CancelRangeEventArgs"/>.
        /// </remarks>
        /// </summary>
        public event EventHandler<CancelRangeEventArgs> BeforeDoubleClick
        {
            add { Events.BeforeDoubleClick += value; }
            remove { Events.BeforeDoubleClick -= value; }
        }

        /// <summary>
        /// Occurs when cells in the worksheet are changed by the user or by an external link.
        /// <example>
        /// This example logs the address of each worksheet range that was updated.
        /// <code>
        /// 
        /// class MyClass
        /// {
        ///   void DoExcelWork()
        ///   {
        ///    ExcelApplication app = Application;
        ///
        ///    ExcelWorksheet worksheet = app.Workbooks[0].Worksheets["Sheet1"];
        ///    worksheet.Change += WorksheetChanged;
        ///   }
        ///
        ///   private void WorksheetChanged(object sender, RangeEventArgs rea)
        ///   {
        ///    ExcelRange targetRange = rea.Target;
        ///
        ///    log(string.Format("({0}) : {1}-{2}", targetRange.Address, targetRange.Value, targetRange.Value2));
        ///   }
        /// }
        /// </code>
        /// </example>
        /// </summary>
        public event EventHandler<RangeEventArgs> Change
        {
            add { Events.Changed += value; }
            remove { Events.Changed -= value; }
        }

        /// <summary>
        /// Occurs when the specified worksheet object is no longer the active sheet.
        /// </summary>
        public event EventHandler<WorksheetEventArgs> Deactivated
        {
            add { Events.Deactivated += value; }
            remove { Events.Deactivated -= value; }
        }

        /// <summary>
        /// Occurs when a worksheet range selection changes.
        /// <example>
        /// This example logs the address of each range that was selected by the user.
        /// <code>
        ///   private void DoExcelWork()
        ///   {
        ///    ExcelApplication app = Application;
        ///
        ///    ExcelWorksheet worksheet = app.Workbooks[0].Worksheets["Sheet1"];
        ///    worksheet.SelectionChange += WorksheetSelectionChanged;
        ///   }
        ///
        ///   private void WorksheetSelectionChanged(object sender, RangeEventArgs rea)
        ///   {       
        ///    ExcelRange targetRange = rea.Target;
        ///
        ///    log(targetRange.Address);
        ///   }
        /// </code>
        /// </example>
        /// </summary>
        public event EventHandler<RangeEventArgs> SelectionChange
        {
            add { Events.SelectionChanged += value; }
            remove { Events.SelectionChanged -= value; }
        }

        // =============== internal properties and methods ===============

        /// <summary>
        /// Validates that the specified worksheet row index matches
        /// this clr runtime's minimum and maximum worksheet requirements.
        /// </summary>
        /// <param name="rowIndex">the row index value to validate</param>
        [Conditional("DEBUG"), ExcludeFromCodeCoverage]
        public static void AssertValidRowIndex(int rowIndex)
        {
            Debug.Assert(IsRowIndexValid(rowIndex), "internal error, illegal worksheet rows: " + rowIndex);
        }

        /// <summary>
        /// Returns true iff the given row index is valid wrt. this runtime's worksheet dimensions, false otherwise.
        /// </summary>
        /// <param name="rowIndex">1-based worksheet row index</param>
        /// <returns>boolean test result</returns>
        public static bool IsRowIndexValid(int rowIndex)
        {
            return rowIndex >= MinExcelWorksheetRow && rowIndex <= MaxExcelWorksheetRows;
        }

        /// <summary>
        /// Returns true iff the given column index is valid wrt. this runtime's worksheet dimensions, false otherwise.
        /// </summary>
        /// <param name="colIndex">1-based worksheet column index</param>
        /// <returns>boolean test result</returns>
        public static bool IsColumnIndexValid(int colIndex)
        {
            return colIndex >= MinExcelWorksheetColumn && colIndex <= MaxExcelWorksheetColumns;
        }

        /// <summary>
        /// Returns a string representing a R1C1-style range covering the entire rows of this sheet,
        /// and containing a reference to a prefix-sheet name.
        /// </summary>
        /// <returns>a R1C1-style string, e.g. Sheet1!R1C1:R675338C</returns>
        public string CreateRangeRefFormula()
        {
            int rowCount = InteropWorksheet.Rows.Count;
            string rowsRange = ExcelRangeStringUtils.GetRowsRangeString(false, 1, rowCount);
            string rangeRefFormula = ExcelRangeStringUtils.CreateRangeRefFormula(null, Name, rowsRange);
            return rangeRefFormula;
        }

        /// <summary>
        /// Property used as a performance optimization to determine if Excel sheet is performing a calculation or not.
        /// By default is true, meaning Excel will always calculate the sheet.
        /// Need to be careful how you set this because it can cause problems if the calculation is disabled and some formula
        /// used in validation, conversions or visual applications is needed. This also applies for VBA macros. 
        /// </summary>
        public bool EnableCalculation
        {
            get
            {
                // Intentionally calling directly because can force Excel to recalculate the sheet.
                return InteropWorksheet.EnableCalculation;
            }
            set
            {
                new t.SetEnableCalculation(this, value).Invoke();
            }
        }

        /// <summary>
        /// Returns true if FilterMode is set on the worksheet or on any ListObject in the worksheet.
        /// </summary>
        public bool IsFilterActive()
        {
            if (IsDeleted)
            {
                return false; // no change if sheet is deleted
            }
            
            if (InteropWorksheet.FilterMode)
            {
                l.Logger.CommonLogger.LogVerbose("{0}: FilterMode is true", this);
                return true;
            }  

            m.ListObjects listObjects = InteropWorksheet.ListObjects;
            int n = (listObjects == null) ? 0 : listObjects.Count;
            l.Logger.CommonLogger.LogVerbose("{0}: {1} ListObjects found", this, n); 
              
            for (int i = 1; i <= n; ++i)
            {
                m.AutoFilter listFilter = listObjects[i].AutoFilter;
                if (listFilter != null && listFilter.FilterMode)
                {
                    l.Logger.CommonLogger.LogVerbose("ListObject {0}: AutoFilter.FilterMode is true", i);
                    return true;  
                }    
            }

            // no ListObject had AutoFilter.FilterMode == true
            l.Logger.CommonLogger.LogVerbose("{0}: no filters applied", this);
            return false;
        }

        /// <summary>
        /// Removes a filter for the worksheet and any ListObject in the worksheet with FilterMode set - this clears hidden filtered rows.
        /// </summary>
        public void ShowHiddenFilteredRows()
        {
            int showAllCount = 0;

            if (InteropWorksheet.FilterMode)
            {
                l.Logger.CommonLogger.LogVerbose("{0}: calling ShowAllData", this); 
                InteropWorksheet.ShowAllData();
                showAllCount++;
            } 
            
            m.ListObjects listObjects = InteropWorksheet.ListObjects;
            int n = (listObjects == null) ? 0 : listObjects.Count;  
            for (int i = 1; i <= n; ++i)
            {
                m.AutoFilter autoFilter = listObjects[i].AutoFilter;
                if (autoFilter != null && autoFilter.FilterMode)
                {
                    l.Logger.CommonLogger.LogVerbose("ListObject {0}: calling AutoFilter.ShowAllData", i);
                    autoFilter.ShowAllData(); 
                    showAllCount++;
                }    
            }

            if (showAllCount == 0)
            {
                l.Logger.CommonLogger.LogVerbose("{0}: no filters applied", this); 
            }
        }

        /// <summary>
        /// Returns true if a worksheet is considered protected.
        /// A worksheet whose edits were disabled by <see cref="DisableEdits"/> is not considered protected.
        /// </summary>
        public bool IsProtected()
        {
            return DisableEditsPassword == null && InteropWorksheet.ProtectContents;
        }

        /// <summary>
        /// Protects the worksheet, and optionally requires a password to remove protection.
        /// </summary>
        /// <param name="password">a password, or null</param>
        /// <param name="allowColumnInsertDelete">A flag that represents whether users can insert or delete columns or rows, even if the cells in 
        /// the columns or rows are locked.</param>
        /// <exception cref="System.InvalidOperationException">thrown if the password is invalid</exception>
        public void Protect(string password, bool allowColumnInsertDelete = true)
        {
            new t.Protect(this, password, allowColumnInsertDelete).Invoke();
        }

        /// <summary>
        /// Unprotects a worksheet that is protected.
        /// </summary>
        /// <param name="password">Password to unprotect the worksheet</param>
        public void Unprotect(string password)
        { 
            object passwordObject = String.IsNullOrEmpty(password) ? NA : password;
            m._Worksheet interOpWorksheet = (m._Worksheet)InteropWorksheet;
            interOpWorksheet.Unprotect(passwordObject);
        }
        
        /// <summary>
        /// Returns true if this worksheet has been deleted, false otherwise.
        /// </summary>
        public bool IsDeleted { get { return WorksheetCache.IsDeleted; } }

        /// <summary>
        /// This worksheet's underlying Excel object.
        /// </summary>
        internal m.Worksheet InteropWorksheet { get; private set;  }


        /// <summary>
        /// Validates the given worksheet row index to ensure that it is
        /// within this runtimes maximum worksheet rows.
        /// </summary>
        /// <param name="argName">name of the argument within the caller's scope - emitted in 
        ///     the ArgumentOutOfRangeException, if thrown</param>
        /// <param name="iRow">the 1-based worksheet row index argument value to validate. Note
        ///     that this value is worksheet (1-based), not R1C1 (0-based) row index</param>
        /// <exception cref="System.ArgumentOutOfRangeException">thrown if iRow is out of range</exception>
        internal static void ValidateSheetRowArg(string argName, int iRow)
        {
            if (!IsRowIndexValid(iRow))
            {
                throw new ArgumentOutOfRangeException(argName, iRow, "invalid worksheet row index");
            }
        }

        /// <summary>
        /// Validates the given worksheet column index to ensure that it
        /// is with this runtime's maximum worksheet column index value.
        /// </summary>
        /// <param name="argName">name of the argument within the caller's scope - emitted in 
        ///     the ArgumentOutOfRangeException, if thrown</param>
        /// <param name="iCol">the 1-based worksheet column index arguemnt value to validate. Note that
        ///     this value is worksheet (1-based) not R1C1 (0-based) column index</param>
        /// <exception cref="System.ArgumentOutOfRangeException">thrown if iCol is out of range</exception>
        internal static void ValidateSheetColumnArg(string argName, int iCol)
        {
            if (!IsColumnIndexValid(iCol))
            {
                throw new ArgumentOutOfRangeException(argName, iCol, "invalid worksheet column index");
            }
        }

        // =============== private properties ===============
        // 
        internal override tc.ExcelInteropCache CreateCachedInfo()
        {
            return new tc.ExcelWorksheetCache(this);
        }

        // =============== private methods ===============

        private ExcelRange GetSingleAreaRange(string a1Area)
        {
#pragma warning disable S2696
            ExcelRange range = null;
            // Suppress Sonar rule S2696 as this local range variable gets assigned in the lambda expression
            // and it's still visible in the outside scope
            t.SafeRCWHandler.CreateRCW(() =>
            {
                range = new ExcelRange(this, a1Area);
            });
            return range;
#pragma warning restore S2696
        }

        private ExcelRange GetMultiAreaRange(List<string> listAreas)
        {
#pragma warning disable S2696
            ExcelRange range = null;
            // Suppress Sonar rule S2696 as this local range variable gets assigned in the lambda expression
            // and it's still visible in the outside scope
            t.SafeRCWHandler.CreateRCW(() =>
            {
                range = new ExcelRange(this, listAreas);
            });
            return range;
#pragma warning restore S2696
        }

        /// <summary>
        /// Obtains a count of all ExcelWorksheet wrapper objects that are currently live - i.e. have not been
        /// finalized yet.
        /// </summary>
        internal static long GlobalCount
        {
            get
            {
                lock (s_lock)
                {
                    return s_count;
                }
            }
        }

        // ============ counting instances (for garbage collection debugging) =========

        private static long s_count;

        private static object s_lock = new object();

        private static void IncrementGlobalCount()
        {
            lock (s_lock)
            {
                ++s_count;
            }
        }

        private static void DecrementGlobalCount()
        {
            lock (s_lock) // called from a finalizer, which operates on a different thread
            {
                --s_count;
            }
        }

        /// <summary>
        /// Activates the worksheet and invokes the supplied delegate; then restores back the originally active worksheet once the invoked delegate has completed
        /// </summary>
        /// <param name="action">A delegate which will be executed with this worksheet becoming active</param>
        [ExcludeFromCodeCoverage]
        public void InvokeWithWorksheetActive(Action action)
        {
            if (!c.MainThreadHelper.IsInMainThread)
            {
                var worksheetHelper = Application.WorksheetThreadHelper;
                if (worksheetHelper.Worksheet == this)
                {
                    action();
                    return;
                }
            }

            Workbook.InvokeWithWorkbookActive(
                () =>
                {
#pragma warning disable S2696
                    object activeSheet = null;
                    // Suppress Sonar rule S2696 as this local range variable gets assigned in the lambda expression
                    // and it's still visible in the outside scope
                    t.SafeRCWHandler.CreateRCW(() =>
                    {
                        activeSheet = Application.InteropApplication.ActiveSheet; 
                    });
#pragma warning restore S2696
                    bool reActivate = this.InteropWorksheet != activeSheet;
                    try
                    {
                        if (reActivate)
                        {
                            Activate();
                        }
                        action();
                    }
                    finally
                    {
                        if (reActivate)
                        {
                            Application.RestoreActiveWorksheet(activeSheet);
                        }
                    }
                    return;
                }
            );
        }

        /// <summary>
        /// This method asynchronously activates the worksheet and invokes the supplied delegate,
        /// then asynchronously restores back the originally active worksheet once the invoked
        /// delegated has completed.
        /// </summary>
        /// <param name="invokeAction">a delegate that will be executed with this worksheet becoming active</param>
        /// <param name="doneAction">a delegate that will be executed after the invokeAction has been processed
        /// and after the original Excel sheet is activated, or null if unneeded.</param>
        [ExcludeFromCodeCoverage]
        public void InvokeInBackground(Action invokeAction, BackgroundInvokeDone doneAction)
        {
            Application.InvokeForWorksheetInBackground(this, invokeAction, doneAction);
        }

        /// <summary>
        /// Delegate used by InvokeInBackground() to restore the worksheet Excel instance back to synchronous main thread mode.
        /// </summary>
        /// <param name="threadEx">a synchronous exception, or null</param>
        public delegate void BackgroundInvokeDone(Exception threadEx);

        // ***********************************************************************************
        //                                DISABLE EDITS
        // ***********************************************************************************

        internal object DisableEditsPassword { get; set; }

        // ***********************************************************************************

        internal m.XlEnableSelection EnableSelection { get; private set; }

        // ***********************************************************************************

        /// <summary>
        /// Disables user edits on this worksheet: cell selection is turned off, the worksheet is protected
        /// and the workbook structure is protected with the specified password.
        /// </summary>
        /// <param name="password">Password used to lock down the worksheet; null or empty means no password</param>
        /// <exception cref="System.NotSupportedException">thrown if edits are already disabled</exception>
        public void DisableEdits(string password)
        {
            if (DisableEditsPassword != null)
            {
                throw new NotSupportedException("worksheet edits are already disabled");
            }

            DisableEditsPassword = (string.IsNullOrEmpty(password)) ? Type.Missing : (object)password;
            Application.InvokeWithNoScreenUpdating(() =>
                                                     {
                                                         EnableSelection = InteropWorksheet.EnableSelection;
                                                         InteropWorksheet.EnableSelection = m.XlEnableSelection.xlNoSelection;
                                                         InteropWorksheet.Protect(DisableEditsPassword, true, true, true, true);
                                                         Workbook.ProtectStructure(password);
                                                     }
                                                  );
        }

        // ***********************************************************************************

        /// <summary>
        /// Re-enables user edits on this worksheet if they were disabled by <see cref="DisableEdits"/>.
        /// </summary>
        public void EnableEdits()
        {
            if (DisableEditsPassword != null)
            {
                new t.EnableEdits(this).Invoke(); 
            }
        }

        // ***********************************************************************************

        /// <summary>
        /// Forces the ChangeHelper of the WorksheetThreadHelper to flush any delayed changes
        /// </summary>
        public void ApplyDeferredChanges()
        { 
            t.WorksheetThreadHelper wsh = Application.WorksheetThreadHelper;
            if (wsh != null && wsh.Worksheet == this)
            {
                wsh.ChangeHelper.ApplyDeferredChanges();
            }
        }
    }
}
