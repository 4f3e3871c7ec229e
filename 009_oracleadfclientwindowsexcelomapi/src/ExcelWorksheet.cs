/*
 * Wraps one Excel interop worksheet and adds range lookup, filter and protection handling,
 * deletion, clearing and per-sheet events. Name, codename, renaming and the deleted flag go
 * through an ExcelWorksheetCache obtained from the base class's CachedInfo, while the other
 * members call the interop worksheet directly. Range requests are turned into A1 strings by
 * ExcelRangeStringUtils and wrapped in ExcelRange objects. Event subscriptions are forwarded to an
 * ExcelWorksheetEvents instance, which narrows workbook-wide events to this sheet by comparing
 * wrappers with Equals, so Equals and GetHashCode must keep following the interop worksheet
 * reference. The owning workbook may be supplied at construction or resolved later from the
 * sheet's interop parent.
 */
namespace oracle.adf.client.windows.excel.om.api
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using oracle.adf.client.windows.common.logging;
  using oracle.adf.client.windows.excel.om.api.cache;
  using XlSheetVisibility = Microsoft.Office.Interop.Excel.XlSheetVisibility;

  /// <summary>
  /// The ExcelWorksheet class provides a .NET managed wrapper for an Excel Worksheet object.
  /// </summary>
  /// <remarks>
  /// This class can be subclassed in order to provide additional properties and methods related to the
  /// development or configuration of an Excel Worksheet.
  /// </remarks>
  public sealed class ExcelWorksheet : ExcelInteropWrapper
  {
    #region Constants

    /// <summary>
    /// The smallest valid one-based worksheet row index.
    /// </summary>
    public const int MinExcelWorksheetRow = 1;

    /// <summary>
    /// The smallest valid one-based worksheet column index.
    /// </summary>
    public const int MinExcelWorksheetColumn = 1;

    /// <summary>
    /// The number of rows in a worksheet.
    /// </summary>
    public const int MaxExcelWorksheetRows = 1048576;

    /// <summary>
    /// The number of columns in a worksheet.
    /// </summary>
    public const int MaxExcelWorksheetColumns = 16384;

    #endregion Constants

    #region Properties

    /// <summary>
    /// Gets the name of the Excel Worksheet.
    /// </summary>
    public string Name
    {
      // The name comes from the ExcelWorksheetCache returned by CreateCachedInfo, not directly
      // from the interop sheet.
      get { return this.WorksheetCache.Name; }
    }

    /// <summary>
    /// Sets a name for the Excel Worksheet object.
    /// </summary>
    /// <param name="requestedName">The requested name for this Worksheet</param>
    public void SetName(string requestedName)
    {
      // Renaming is delegated to ExcelWorksheetCache, the same object the Name getter reads from.
      this.WorksheetCache.SetName(requestedName);
    }

    /// <summary>
    /// Gets the Codename of the Excel Worksheet.
    /// </summary>
    public string Codename
    {
      get { return this.WorksheetCache.Codename; }
    }

    /// <summary>
    /// Gets the Excel Workbook of which this worksheet is a member.
    /// </summary>
    public ExcelWorkbook Workbook
    {
      get
      {
        if (m_workbook == null)
        {
          // This runs on first use when the constructor got no workbook. The interop Parent is
          // cast to an interop Workbook and mapped to its wrapper through the application
          // singleton, and the result is kept in m_workbook for later calls.
          m_workbook = ExcelApplication.Instance.GetWorkbook(InteropWorksheet.Parent as Microsoft.Office.Interop.Excel.Workbook);
        }

        return m_workbook;
      }

      private set
      {
        m_workbook = value;
      }
    }

    /// <summary>
    /// Gets or sets the visibility state for the Excel Worksheet.
    /// </summary>
    /// <exception cref="System.Runtime.InteropServices.COMException">
    /// Thrown when an error occurs while getting or setting the Visible property.
    /// </exception>
    public ExcelWorksheetVisibility Visibility
    {
      get
      {
        // ExcelEnumHelper maps between the interop XlSheetVisibility value and
        // ExcelWorksheetVisibility in both directions, and setting a value writes straight through
        // to Excel.
        return ExcelEnumHelper.ConvertVisibility(InteropWorksheet.Visible);
      }

      set
      {
        InteropWorksheet.Visible = ExcelEnumHelper.ConvertVisibility(value);
      }
    }

    #endregion Properties

    #region Public Methods

    /// <summary>
    /// Gets an Excel Range object from the specified A1 range string.
    /// </summary>
    /// <param name="a1Range">The A1 range string from which to get the Range object.</param>
    /// <returns>The ExcelRange associated with the a1Range value.</returns>
    /// <seealso cref="ExcelRange"/>
    public ExcelRange GetRange(string a1Range)
    {
      // The A1 string is not checked here. ExcelRange resolves it against this worksheet, and the
      // string- and index-based overloads below all end up here or in the same constructor.
      return new ExcelRange(this, a1Range);
    }

    /// <exception cref="System.Runtime.InteropServices.COMException">
    /// given named range does not exist.
    /// </exception>
    public ExcelRange GetRangeByName(string namedRange)
    {
      // The name is passed as the first argument of the interop get_Range, with the second
      // omitted, and an unknown name surfaces as a COMException from Excel. Unlike the other
      // getters, this ExcelRange is built from the interop range alone, without this worksheet.
      Microsoft.Office.Interop.Excel.Range range = InteropWorksheet.get_Range(namedRange, Type.Missing);
      return new ExcelRange(range);
    }

    /// <summary>
    /// Gets the Range of cells that represents all cells in the given Worksheet.
    /// </summary>
    /// <returns>The Range object that represents all cells in this Worksheet.</returns>
    public ExcelRange GetAllCellsRange()
    {
      // get a Range for all cells in the worksheet using the InteropWorksheet.Cells property
      return new ExcelRange(this, InteropWorksheet.Cells);
    }

    /// <summary>
    /// Returns the range occupied by the data on this worksheet, including any used cells.
    /// May not be an exact object regarding which cells have data in them.
    /// </summary>
    /// <returns>The range of used data.</returns>
    public ExcelRangeArea GetUsedRange()
    {
      // UsedRange spans from the first to the last cell Excel regards as used, so formatted but
      // empty cells can enlarge it. Only the first area of the wrapped range is returned.
      ExcelRange allCellRange = new ExcelRange(this, InteropWorksheet.UsedRange);
      return allCellRange.Areas[0];
    }

    /// <summary>
    /// Gets the Excel Range object for the specified zero-based integer cell indexes in the Worksheet.
    /// </summary>
    /// <param name="sheetRow">The zero-based Worksheet row index of the Excel Range object to get.</param>
    /// <param name="sheetCol">The zero-based Worksheet column index of the Excel Range object to get.</param>
    /// <returns>The Excel Range object for the specified integer indexes.</returns>
    /// <seealso cref="ExcelRange"/>
    public ExcelRange GetCell(int sheetRow, int sheetCol)
    {
      // The zero-based indexes are turned into an A1 string by ExcelRangeStringUtils and then
      // resolved through the string overload of GetRange.
      string a1Range = ExcelRangeStringUtils.GetA1CellString(sheetRow, sheetCol);
      return this.GetRange(a1Range);
    }

    /// <summary>
    /// Gets the Range of cells that begins with the upperLeftCellRef and ends with the lowerRightCellRef.
    /// </summary>
    /// <param name="upperLeftCellRef">The A1 reference to the upper left cell of the range.</param>
    /// <param name="lowerRightCellRef">The A1 reference to the lower right cell of the range.</param>
    /// <returns>The Range of cells starting with r1Ref and ending with r2Ref</returns>
    /// <seealso cref="ExcelRange"/>
    public ExcelRange GetRange(string upperLeftCellRef, string lowerRightCellRef)
    {
      string rangeString = ExcelRangeStringUtils.GetRangeString(upperLeftCellRef, lowerRightCellRef);
      return this.GetRange(rangeString);
    }

    /// <summary>
    /// Gets the Excel Range that represents the intersection of two Ranges.
    /// </summary>
    /// <remarks>
    /// The Interop method actually returns an object that only represents the top-left-most cell.
    /// </remarks>
    /// <param name="rangeA">The first range of the intersection.</param>
    /// <param name="rangeB">The second range of the intersection.</param>
    /// <returns>A new Range object for the intersection of the given ranges.</returns>
    public ExcelRange GetRange(ExcelRange rangeA, ExcelRange rangeB)
    {
      // Both interop ranges are passed as the two arguments of the interop get_Range, and the
      // result is wrapped together with this worksheet.
      Microsoft.Office.Interop.Excel.Range range = InteropWorksheet.get_Range(rangeA.InteropRange, rangeB.InteropRange);
      return new ExcelRange(this, range);
    }

    /// <summary>
    /// Gets one or more Excel Ranges that encompass the specified Worksheet range.
    /// </summary>
    /// <remarks>
    /// If the beginning cell is after the ending cell in either Row or Column, then the beginning cell
    /// and ending cell will swapped in both. This will ensure that the coordinates passed into Excel
    /// are increasing.
    /// </remarks>
    /// <param name="startRow">The one based row number at the top left corner of the range.</param>
    /// <param name="startCol">The one based column number at the top left corner of the range.</param>
    /// <param name="endRow">The one based row number at the bottom right corner of the range.</param>
    /// <param name="endCol">The one based column number at the bottom right corner of the range.</param>
    /// <returns>An Excel Range object that encompasses the specified array of worksheet coordinates.</returns>
    public ExcelRange GetRange(int startRow, int startCol,
                                             int endRow,   int endCol)
    {
      // The four coordinates are converted into one A1 range string. Any reordering of reversed
      // corners happens inside ExcelRangeStringUtils, not here.
      return new ExcelRange(this, ExcelRangeStringUtils.GetRangeString(startRow, startCol, endRow, endCol));
    }

    /// <summary>
    /// Gets an Excel Range object for a given collection of Excel ranges.
    /// </summary>
    /// <param name="listAreas">The collection of range strings.</param>
    /// <returns>A range object for the given range strings.</returns>
    public ExcelRange GetRange(List<string> listAreas)
    {
      // The list of range strings is handed to ExcelRange unchanged, with this worksheet as owner.
      return new ExcelRange(this, listAreas);
    }

    /// <summary>
    /// Gets a logical range of one or more rows in the the Worksheet.
    /// </summary>
    /// <param name="startRow">The starting zero-based row number of the range.</param>
    /// <param name="endRow">The ending zero-based row number of the range.</param>
    /// <returns>The requested Excel Range.</returns>
    /// <remarks>
    /// The columns of this row range will span the minimum and maximum range of columns in any individual
    /// range in the collection, e.g. a collection of two rows, two splayed columns and one non-splayed 
    /// column range will have columns spanning columns A-D.
    /// </remarks>
    public ExcelRange GetRowsRange(int startRow, int endRow)
    {
      // The start and end rows are turned into a range string by ExcelRangeStringUtils, with false
      // as its first argument, and ExcelRange resolves that string against this sheet.
      string rangeStr = ExcelRangeStringUtils.GetRowsRangeString(false, startRow, endRow);
      return new ExcelRange(this, rangeStr);
    }
    
    /// <summary>
    /// Gets a logical range of a single rows in the the Worksheet.
    /// </summary>
    /// <param name="sheetRow">The zero-based row number of the range.</param>
    /// <returns>The requested row range.</returns>
    /// <remarks>See GetRowsRange for whole row ranges</remarks>
    public ExcelRange GetRowRange(int sheetRow)
    {
      // A single row is a rows range whose start and end are the same index, e.g. GetRowRange(4)
      // is GetRowsRange(4, 4).
      return this.GetRowsRange(sheetRow, sheetRow);
    }

    /// <summary>
    /// Gets a logical range of one or more columns in the the Worksheet.
    /// </summary>
    /// <param name="startColumn">The starting zero-based column number of the range.</param>
    /// <param name="endColumn">The ending zero-based column number of the range.</param>
    /// <returns>The requested column range.</returns>
    /// <remarks>
    /// The rows of this column range will span the minimum and maximum range of columns in any individual
    /// range in the collection, e.g. a collection of two columns, two splayed rows and one non-splayed 
    /// row range will have columns spanning columns A-D.
    /// </remarks>
    public ExcelRange GetColumnsRange(int startColumn, int endColumn)
    {
      // This mirrors GetRowsRange: the column bounds go to GetColumnsRangeString with the same
      // false first argument.
      string rangeStr = ExcelRangeStringUtils.GetColumnsRangeString(false, startColumn, endColumn);
      return new ExcelRange(this, rangeStr);
    }

    /// <summary>
    /// Gets a logical range of a single column in the the Worksheet.
    /// </summary>
    /// <param name="sheetColumn">The zero-based column number of the range.</param>
    /// <returns>The requested column range.</returns>
    /// <remarks>See GetColumnsRange for whole column ranges</remarks>
    public ExcelRange GetColumnRange(int sheetColumn)
    {
      // A single column is a columns range with equal bounds, e.g. GetColumnRange(2) becomes
      // GetColumnsRange(2, 2).
      return this.GetColumnsRange(sheetColumn, sheetColumn);
    }
    #endregion Public Methods

    #region Object Overridden Methods

    /// <summary>
    /// Overrides Object.ToString to provide information about the current instance.
    /// </summary>
    /// <returns>
    /// A string that provides the name of the worksheet.
    /// </returns>
    public override string ToString()
    {
      // Name is read through the cache, so this text is also what the log messages in Delete and
      // the filter methods show for the sheet.
      return string.Format("Name: {0}", this.Name);
    }

    /// <summary>
    /// Overrides Object.Equals to compare this instance to another.
    /// </summary>
    /// <param name="obj">The object to compare with the current instance.</param>
    /// <returns>
    /// True if the objects are equal, false otherwise.
    /// </returns>
    /// <remarks>
    /// This method compares the underlying Interop Worksheet objects.  It may not be a good assumption
    /// that this will always work for all hosts, but it does work with Excel.
    /// </remarks>
    public override bool Equals(object obj)
    {
      // Two wrappers are equal only when they hold the very same interop worksheet reference.
      // Wrappers for different sheets, any non-ExcelWorksheet object and null all compare unequal.
      ExcelWorksheet other = obj as ExcelWorksheet;
      if (other == null)
      {
        return false;
      }

      return object.ReferenceEquals(this.InteropWorksheet, other.InteropWorksheet);
    }

    /// <summary>
    /// Overrides Object.GetHashCode to provide a unique hash code for this instance.
    /// </summary>
    /// <returns>
    /// A 32-bit signed integer hash code.
    /// </returns>
    public override int GetHashCode()
    {
      // This hashes the same interop reference that Equals compares, so equal wrappers always give
      // equal hash codes.
      return InteropWorksheet.GetHashCode();
    }

    #endregion Object Overridden Methods

    #region ExcelWorksheet Methods

    /// <summary>
    /// Activates the Excel Worksheet to make it active in the application.
    /// </summary>
    public void Activate()
    {
      // Calling through the _Worksheet interface selects the Activate method rather than the
      // Activate event of the same name on the interop Worksheet type.
      Microsoft.Office.Interop.Excel._Worksheet activeWorksheet = InteropWorksheet;
      activeWorksheet.Activate();
    }

    /// <summary>
    /// Deletes the Worksheet from the Workbook that contains it.
    /// </summary>
    /// <remarks>Handles COM Exceptions if the worksheet is a Chart, for example.</remarks>
    public void Delete()
    {
      try
      {
        // The sheet is changed to hidden before logging and deletion, so if the delete then fails,
        // a very hidden sheet is left merely hidden.
        if (InteropWorksheet.Visible == XlSheetVisibility.xlSheetVeryHidden)
        {
          // Excel does not allow a very hidden worksheet to be deleted
          InteropWorksheet.Visible = XlSheetVisibility.xlSheetHidden;
        }

        Logger.CommonLogger.LogVerbose("Deleting worksheet {0}", this);

        // By suppressing alerts, Excel eliminates this dialog to confirm deletion of a worksheet containing data
        ExcelApplication.Instance.InvokeWithNoDisplayAlerts(InteropWorksheet.Delete);
        // The cache is marked deleted only after Excel has removed the sheet, so IsDeleted stays
        // false when the COM call throws.
        WorksheetCache.IsDeleted = true;
        // The workbook's worksheet collection is released because ExcelWorksheetCollection caches
        // its sheet array and name map without refreshing them. Otherwise it would keep handing
        // out this wrapper.
        Workbook.ReleaseWorksheetCollection();
      }
      catch (System.Runtime.InteropServices.COMException e)
      {
        // A COMException, for instance from a sheet Excel refuses to delete, is only logged. The
        // caller gets no indication, and the cache keeps IsDeleted false.
        Logger.CommonLogger.LogVerbose("Unable to delete worksheet {0}. Exception: {1}", this, e.Message);
      }
    }

    /// <summary>
    /// Clears the contents and formatting for this entire worksheet.
    /// </summary>
    public void Clear()
    {
      // Just get rid of all cells in the worksheet. Don't try to clear any bounded 
      // or named ranges, since those might be outside of the used range.
      this.InteropWorksheet.Cells.Clear();
    }

    #endregion ExcelWorksheet Methods

    #region Events

    /// <summary>
    /// Gets or sets Worksheet event object.
    /// </summary>
    private ExcelWorksheetEvents Events { get; set; }

    /// <summary>
    /// Occurs when the ExcelWorksheet is activated.
    /// </summary>
    public event System.EventHandler<WorksheetEventArgs> Activated
    {
      add
      {
        // Each public event only forwards subscriptions to the ExcelWorksheetEvents object built
        // in the constructor. That object listens to the workbook-wide event only while it has
        // subscribers and passes on only events for this sheet.
        Events.Activated += value;
      }

      remove
      {
        Events.Activated -= value;
      }
    }

    /// <summary>
    /// Occurs when the ExcelWorksheet receives a double-click.
    /// </summary>
    public event System.EventHandler<CancelRangeEventArgs> BeforeDoubleClick
    {
      add
      {
        Events.BeforeDoubleClick += value;
      }

      remove
      {
        Events.BeforeDoubleClick -= value;
      }
    }

    /// <summary>
    /// Occurs when the ExcelWorksheet receives a right-click.
    /// </summary>
    public event System.EventHandler<RangeEventArgs> BeforeRightClick
    {
      add
      {
        Events.BeforeRightClick += value;
      }

      remove
      {
        Events.BeforeRightClick -= value;
      }
    }

    /// <summary>
    /// Occurs when cells in an Excel Worksheet are changed by the user.
    /// </summary>
    public event System.EventHandler<RangeEventArgs> Change
    {
      add
      {
        // The public name Change maps onto the Changed event of the events object.
        Events.Changed += value;
      }

      remove
      {
        Events.Changed -= value;
      }
    }

    /// <summary>
    /// Occurs when the ExcelWorksheet is deactivated.
    /// </summary>
    public event System.EventHandler<WorksheetEventArgs> Deactivated
    {
      add
      {
        Events.Deactivated += value;
      }

      remove
      {
        Events.Deactivated -= value;
      }
    }

    /// <summary>
    /// Occurs when a range is selected or extended in any manner across any worksheet.
    /// </summary>
    public event System.EventHandler<RangeEventArgs> SelectionChange
    {
      add
      {
        // The workbook event covers every sheet, but ExcelWorksheetEvents raises this one only
        // when the selection's worksheet equals this one.
        Events.SelectionChanged += value;
      }

      remove
      {
        Events.SelectionChanged -= value;
      }
    }
    #endregion Events

    #region Internal Static Members

    /// <summary>
    /// Characters that are illegal for worksheet names.
    /// </summary>
    internal static readonly char[] IllegalWorksheetNameChars = new char[]
      {
        '*', 
        '[', 
        ']', 
        '\\', 
        '/', 
        '?', 
        ':'
      };

    /// <summary>
    /// Asserts that the argument to a rowIndex parameter of a method in this class is valid.
    /// </summary>
    /// <param name="rowIndex">Row index where 1 based row Excel indexing is used</param>
    [Conditional("DEBUG")]
    public static void AssertValidRowIndex(int rowIndex)
    {
      // Because of the Conditional attribute, calls to this method, including evaluation of their
      // argument, are removed from builds without the DEBUG symbol.
      System.Diagnostics.Debug.Assert(IsRowIndexValid(rowIndex), "rowIndex param is out of range");
    }

    /// <summary>
    /// Reports whether the specified row index is valid.
    /// </summary>
    /// <param name="rowIndex">Row index where 1 based row Excel indexing is used</param>
    /// <returns>Whether the row index is valid.</returns>
    public static bool IsRowIndexValid(int rowIndex)
    {
      // The bounds are one-based and inclusive: 0 gives false, 1 and 1048576 give true, and
      // 1048577 gives false.
      return rowIndex >= ExcelWorksheet.MinExcelWorksheetRow &&
             rowIndex <= ExcelWorksheet.MaxExcelWorksheetRows;
    }
    
    /// <summary>
    /// Reports whether the specified column index is valid.
    /// </summary>
    /// <param name="colIndex">Column index where 1 based row Excel indexing is used</param>
    /// <returns>Whether the column index is valid.</returns>
    public static bool IsColumnIndexValid(int colIndex)
    {
      // The same inclusive check applies to columns: 1 through 16384 are valid, so 0 and 16385
      // give false.
      return colIndex >= ExcelWorksheet.MinExcelWorksheetColumn &&
             colIndex <= ExcelWorksheet.MaxExcelWorksheetColumns;
    }

    #endregion Internal Static Members

    #region RangeRef functions

    /// <summary>
    /// Constructs a range ref formula.
    /// Returns a range ref formula of the form =SheetName!$A$x:$A$y
    /// </summary>
    /// <returns>The range ref formula constructed.</returns>
    public string CreateRangeRefFormula()
    {
      // Rows.Count is the sheet's total row count, not the number of used rows, so the reference
      // covers the whole sheet from row 1 to the last row.
      int numberOfRowsOnSheet = this.InteropWorksheet.Rows.Count;
      string numberOfRowsOnSheetStr = ExcelRangeStringUtils.GetRowsRangeString(false, 1, numberOfRowsOnSheet);

      // The null first argument, the cached sheet name and the rows span go to
      // ExcelRangeStringUtils, which assembles the formula text.
      return ExcelRangeStringUtils.CreateRangeRefFormula(null, this.Name, numberOfRowsOnSheetStr);
    }
    #endregion RangeRef functions

    #region Internal Members

    /// <summary>
    /// Gets or sets a value indicating whether calculation will occur on this worksheet.
    /// The value of this property is applied when changes occur to cells on this worksheet.
    /// </summary>
    public bool EnableCalculation
    {
      get
      {
        return this.InteropWorksheet.EnableCalculation;
      }

      set 
      {
        this.InteropWorksheet.EnableCalculation = value;
      }
    }

    /// <summary>
    /// Determines whether there is a currently applicable filter on this Worksheet.
    /// </summary>
    /// <returns>Whether there is a currently applicable filter on this Worksheet.</returns>
    public bool IsFilterActive()
    {
      // per: http://msdn.microsoft.com/en-us/library/microsoft.office.interop.excel.worksheet.filtermode.aspx
      // "Determines whether the filter drop-down arrows are displayed on the specified worksheet"
      // this would be true despite whether the filter is applied or not
      if (this.InteropWorksheet.FilterMode)
      {
        // Returning here means the tables are never enumerated when the sheet-level filter is
        // already active.
        Logger.CommonLogger.LogVerbose("{0}: FilterMode is true", this);
        return true;
      }

      // per: http://msdn.microsoft.com/en-us/library/microsoft.office.interop.excel.autofilter.filtermode.aspx
      // explicitly checking the ListObject's AutoFilter
      Microsoft.Office.Interop.Excel.ListObjects listObjects = this.InteropWorksheet.ListObjects as Microsoft.Office.Interop.Excel.ListObjects;

      // A null ListObjects collection counts as zero tables, which skips the loop and leads to
      // false.
      int lcount = listObjects == null ? 0 : listObjects.Count;
      Logger.CommonLogger.LogVerbose("{0}: {1} ListObjects found", this, lcount);

      // Count always returns an int, but the get_Item takes it as a 1-based offset value
      for (int j = 1; j <= lcount; j++)
      {
        // Tables are visited in index order from 1 to Count, and the method returns on the first
        // whose AutoFilter is in filter mode. With three tables where table 2 is filtered, it
        // returns true at j = 2 without looking at table 3.
        Microsoft.Office.Interop.Excel.ListObject listObject = listObjects[j] as Microsoft.Office.Interop.Excel.ListObject;

        Microsoft.Office.Interop.Excel.AutoFilter listObjFilter = listObject.AutoFilter;
        // A table without a filter gives a null AutoFilter, so the null check has to come before
        // FilterMode is read.
        if (listObjFilter != null && listObjFilter.FilterMode)
        {
          Logger.CommonLogger.LogVerbose("ListObject {0}: AutoFilter.FilterMode is true", j);
          return true;
        }
      }

      Logger.CommonLogger.LogVerbose("{0}: no filters applied", this);
      return false;
    }

    /// <summary>
    /// ShowAllData() on the filtered Worksheet and ListObject.
    /// </summary>
    public void ShowHiddenFilteredRows()
    {
      // keeping track of filtered items we touched - mostly for logging
      int cfilters = 0;

      // check and call it on the Worksheet, 
      // for the case when Worksheet.FilterMode is set
      if (this.InteropWorksheet.FilterMode)
      {
        Logger.CommonLogger.LogVerbose("{0}: calling ShowAllData", this);
        // The sheet-level ShowAllData runs first and only when FilterMode is true. The tables are
        // handled afterwards regardless of this branch.
        this.InteropWorksheet.ShowAllData();
        cfilters++;
      }

      // check and call it on the ListObject's, 
      // for the case when a given ListObject's AutoFilter is set
      Microsoft.Office.Interop.Excel.ListObjects listObjects = this.InteropWorksheet.ListObjects as Microsoft.Office.Interop.Excel.ListObjects;

      // Count always returns an int, but the get_Item takes it as a 1-based offset value
      for (int k = 1, count = (listObjects == null) ? 0 : listObjects.Count; k <= count; k++)
      {
        // Unlike IsFilterActive, this loop does not stop at the first filtered table; every table
        // in filter mode gets ShowAllData. A filtered sheet plus two filtered tables leaves
        // cfilters at 3.
        Microsoft.Office.Interop.Excel.ListObject listObject = listObjects[k] as Microsoft.Office.Interop.Excel.ListObject;

        Microsoft.Office.Interop.Excel.AutoFilter listObjFilter = listObject.AutoFilter;
        // Tables without an AutoFilter give null and are skipped.
        if (listObjFilter != null && listObjFilter.FilterMode)
        {
          Logger.CommonLogger.LogVerbose("ListObject {0}: calling AutoFilter.ShowAllData", k);
          listObjFilter.ShowAllData();
          cfilters++;
        }
      }

      // cfilters only decides whether the no-filters message is logged; it is not returned to the
      // caller.
      if (cfilters == 0)
      {
        Logger.CommonLogger.LogVerbose("{0}: no filters applied", this);
      }
    }

    /// <summary>
    /// Checks if this worksheet is protected or not.
    /// </summary>
    /// <returns>True if the worksheet is protected, false otherwire.</returns>
    public bool IsProtected()
    {
      // Only ProtectContents is read, so the answer reflects whether cell contents are locked, not
      // the other protection flags.
      return this.InteropWorksheet.ProtectContents;
    }

    /// <summary>
    /// Protects the sheet so that it cannot be modified.
    /// </summary>
    /// <param name="password">Password for protecting the sheet with, if null then the sheet is protected without a password.</param>
    /// <remarks>Enables all portions of the API to function but many UI interactions are prohibited.
    /// Invalid to call if User mode is shared.
    /// </remarks>
    public void Protect(string password)
    {
      // A null or empty password becomes Type.Missing, which tells Excel the optional Password
      // argument was omitted, so the sheet is protected without a password. The positional flags
      // that follow are in the interop order. They leave drawing objects and scenarios
      // unprotected, protect contents and set UserInterfaceOnly to false. They allow formatting
      // cells, columns and rows, inserting columns, rows and hyperlinks, and deleting columns and
      // rows. They disallow sorting and allow filtering and pivot tables.
      object pwd = string.IsNullOrEmpty(password) ? NA : password;

      // NOTE: This isn't a recursive call, the Worksheet class has both
      // a default "Protect()" (no parameters), and an Interop-based "Protect(optional object Password ...)" method.
      // this calls the Interop-based method.
      this.InteropWorksheet.Protect(
        pwd, 
        false,
        true,
        false,
        false,
        true,
        true,
        true,
        true,
        true,
        true,
        true,
        true,
        false,
        true,
        true);
      
    }

    /// <summary>
    /// Removes worksheet protection with the given password.
    /// </summary>
    /// <param name="password">Password for unprotecting the sheet, if null then ignored and sheet is unprotected.</param>
    public void Unprotect(string password)
    {
      // As in Protect, a null or empty password passes Type.Missing. A wrong password for a
      // password-protected sheet makes Excel raise a COMException, which is not caught here.
      object pwd = string.IsNullOrEmpty(password) ? NA : password;

      // NOTE: This isn't a recursive call, the Worksheet class has both
      // a default "Unprotect()" (no parameters), and an Interop-based "Unprotect(optional object Password ...)" method.
      // this calls the Interop-based method.
      this.InteropWorksheet.Unprotect(pwd);
    }
    
    /// <summary>
    /// Is this worksheet deleted?
    /// </summary>
    public bool IsDeleted
    {
      // In this class the flag is set only in Delete, after Excel has removed the sheet, and it is
      // stored on the cache object.
      get { return this.WorksheetCache.IsDeleted; }
    }

    #endregion Internal Members
    
    #region Excel Buttons

    /// <summary>
    /// Returns the worksheet button collection.
    /// </summary>
    public ExcelButtonCollection Buttons
    {
      get
      {
        if (m_buttonCollection == null)
        {
          // The collection is created on first access and reused, so repeated calls return the
          // same collection object for this wrapper.
          m_buttonCollection = new ExcelButtonCollection(this);
        }
        return m_buttonCollection ;
      }
    }
    #endregion Excel Buttons

    #region Internal Members

    internal override ExcelInteropCache CreateCachedInfo()
    {
      // This supplies the cache object behind WorksheetCache; Name, Codename, SetName and
      // IsDeleted all depend on it.
      return new ExcelWorksheetCache(this);
    }

    private Microsoft.Office.Tools.Excel.Worksheet m_vstoWorksheet;

    /// <summary>
    /// The runtime's host item for this sheet, made on first use by the factory that
    /// ExcelApplication.SetVstoFactory received; the button collection adds its controls to it.
    /// </summary>
    internal Microsoft.Office.Tools.Excel.Worksheet VstoWorksheet
    {
      get
      {
        if (m_vstoWorksheet == null && ExcelApplication.Instance.VstoFactory != null)
        {
          m_vstoWorksheet = ExcelApplication.Instance.VstoFactory.GetVstoObject(InteropWorksheet);
        }
        return m_vstoWorksheet;
      }
    }
    private ExcelButtonCollection m_buttonCollection;

    private ExcelWorksheetCache WorksheetCache
    {
      // The as-cast gives null if CachedInfo is not an ExcelWorksheetCache, and the members that
      // use it then throw NullReferenceException.
      get { return this.CachedInfo as ExcelWorksheetCache; }
    } 

    /// <summary>
    /// Gets or sets the ExcelWorkbook containing this ExcelWorksheet.
    /// </summary>
    private ExcelWorkbook m_workbook;

    /// <summary>
    /// Gets the underlying Microsoft.Office.Interop.Excel.Worksheet object.
    /// </summary>
    internal Microsoft.Office.Interop.Excel.Worksheet InteropWorksheet
    {
      get;
      private set;
    }

    /// <summary>
    /// Initializes a new instance of the ExcelWorksheet class.
    /// </summary>
    /// <param name="workbook">The containing workbook.</param>
    /// <param name="interopWorksheet">The underlying Microsoft.Office.Interop.Excel.Worksheet object.</param>
    internal ExcelWorksheet(ExcelWorkbook workbook, Microsoft.Office.Interop.Excel.Worksheet interopWorksheet)
    {
      if (interopWorksheet == null)
      {
        // A null interop sheet is rejected at once, since nearly every member of the wrapper
        // dereferences it.
        throw new System.ArgumentNullException("interopWorksheet");
      }

      this.InteropWorksheet = interopWorksheet;

      // It is optional for external workbooks to have an associated ExcelWorkbook object.
      if (workbook != null)
      {
        // When no workbook is given, m_workbook stays null and the Workbook getter resolves it
        // later from the interop parent.
        this.Workbook = workbook;
      }

      // Initialize an event object
      this.Events = new ExcelWorksheetEvents(this);
      Logger.CommonLogger.LogVerbose("Created new ExcelWorksheet");
    }
    
    #region Validation Helpers

    /// <summary>
    /// Validates whether the argument to a method parameter representing a row index is valid.
    /// </summary>
    /// <param name="argName">The name of the method parameter</param>
    /// <param name="iRow">Row index where 1 based row Excel indexing is used</param>
    internal static void ValidateSheetRowArg(string argName, int iRow)
    {
      if (!IsRowIndexValid(iRow))
      {
        // The exception carries the parameter name and the rejected value, e.g.
        // ValidateSheetRowArg("row", 0) throws with argName row and value 0.
        throw new ArgumentOutOfRangeException(argName, iRow, "invalid worksheet row index");
      }
    }

    /// <summary>
    /// Validates whether the argument to a method parameter representing a column index is valid.
    /// </summary>
    /// <param name="argName">The name of the method parameter</param>
    /// <param name="iCol">Column index where 1 based row Excel indexing is used</param>
    internal static void ValidateSheetColumnArg(string argName, int iCol)
    {
      if (!IsColumnIndexValid(iCol))
      {
        // Columns follow the same contract: 16385 or any value below 1 throws.
        throw new ArgumentOutOfRangeException(argName, iCol, "invalid worksheet column index");
      }
    }
    #endregion Validation Helpers

    /// <summary>
    /// Type.Missing stands for an omitted optional COM argument. Protect and Unprotect pass it in
    /// place of a null or empty password.
    /// </summary>
    private static readonly object NA = Type.Missing;
    #endregion Internal Members

    #region Unused Code

    #region Diagnostics
    /// <summary>
    /// Current diagnostic info, always null.
    /// </summary>
    public string DebugInfo
    {
      get
      {
        return null;
      }
    }
    #endregion
    #endregion Unused Code
  }
}
