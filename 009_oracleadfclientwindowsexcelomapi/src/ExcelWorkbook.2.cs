using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Excel;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.excel.om.api.cache;
using oracle.adf.client.windows.excel.om.api.threading;
using Workbook = Microsoft.Office.Interop.Excel.Workbook;
using Worksheet = Microsoft.Office.Interop.Excel.Worksheet;

namespace oracle.adf.client.windows.excel.om.api
{
  /// <summary>
  /// ExcelApplication provides access for working with an Excel 'Workbook'.
  /// </summary>
  /// 
  public sealed partial class ExcelWorkbook : ExcelInteropWrapper
  {
    static readonly object NA = Type.Missing;

    private static long s_count = 0;
    private static object s_lock = new object();
    internal static readonly char[] IllegalWorkbookNameChars = new[] { '*', '[', ']', '/', '?', '<', '>', '"', '|', ':' };
    private object m_protectStructurePassword;

    internal override ExcelInteropCache CreateCachedInfo()
    {
      return new ExcelWorkbookCache(this);
    }

    private ExcelWorkbookCache WorkbookCache
    {
      get { return CachedInfo as ExcelWorkbookCache; }
    }

    // ------------------------------------------------------------
    // Public API
    // ------------------------------------------------------------

    /// <summary>
    /// Gets the name of the Workbook.
    /// </summary>
    public string Name
    {
      get { return WorkbookCache.Name; }
    }

    /// <summary>
    /// Gets the full name of the Workbook, including path.
    /// </summary>
    public string FullName
    {
      get { return WorkbookCache.FullName; }
    }

    /// <summary>
    /// Gets the active sheet in the Workbook.
    /// </summary>
    public ExcelWorksheet ActiveSheet
    {
      get
      {
        ExcelWorksheet sheet = null;
        SafeRCWHandler.CreateRCW(delegate
        {
          var interopSheet = InteropWorkbook.ActiveSheet as Worksheet;
          sheet = interopSheet == null ? null : Application.GetWorksheet(this, interopSheet);
        });
        return sheet;
      }
    }

    /// <summary>
    /// Returns true if the workbook has a file type this API expects (e.g. *.xlsx or *.xlsm)
    /// </summary>
    public bool HasExpectedFileType
    {
      get
      {
        switch (InteropWorkbook.FileFormat)
        {
          case XlFileFormat.xlOpenXMLWorkbook: // .xlsx
          case XlFileFormat.xlOpenXMLWorkbookMacroEnabled: // .xlsm
            return true;
          default:
            return false;
        }
      }
    }

    /// <summary>
    /// Gets the file type extension of the workbook.
    /// </summary>
    /// 
    /// <exception cref="NotSupportedException">
    /// If the workbook has a file type that this API doesn't support.
    /// </exception>
    public string FileExtension
    {
      get
      {
        var fileFormat = InteropWorkbook.FileFormat;
        switch (fileFormat)
        {
          case XlFileFormat.xlOpenXMLWorkbook: // .xlsx
            return ".xlsx";
          case XlFileFormat.xlOpenXMLWorkbookMacroEnabled: // .xlsm
            return ".xlsm";
          default:
            throw new NotSupportedException("Unexpected workbook file format: " + fileFormat);
        }
      }
    }

    /// <summary>
    /// Test for whether this Workbook is marked as FINAL.
    /// </summary>
    public bool Final
    {
      get { return InteropWorkbook.Final; }
    }

    /// <summary>
    /// Test for whether this Workbook is ReadOnly because it is a template, or was opened that way.
    /// </summary>
    public bool ReadOnly
    {
      get
      {
        return InteropWorkbook.ReadOnly;
      }
    }

    /// <summary>
    /// Gets the Excel Application that provides access to this Workbook.
    /// </summary>
    public ExcelApplication Application { get; private set; }

    /// <summary>
    /// Activates this Workbook. Makes this the active workbook.
    /// </summary>
    public void Activate()
    {
      SafeRCWHandler.InvokeWhileBusy(InteropWorkbook.Activate);
    }

    /// <summary>
    /// Returns all worksheets in this Workbook.
    /// </summary>
    public ExcelWorksheet[] GetWorksheets()
    {
      ExcelWorksheet[] worksheets = null;
      SafeRCWHandler.CreateRCW(delegate
      {
        worksheets = WorksheetCollection.Worksheets;
      });
      return worksheets;
    }

    /// <summary>
    /// Returns the Worksheet in this Workbook that has the given name, if such a Worksheet exists.
    /// </summary>
    /// <param name="worksheetName">The name of the worksheet to find.</param>
    /// <returns>The worksheet with the matching name.</returns>
    public ExcelWorksheet GetWorksheetByName(string worksheetName)
    {
      if (worksheetName == null)
      {
        throw new ArgumentNullException("worksheetName");
      }

      ExcelWorksheet worksheet = null;
      SafeRCWHandler.CreateRCW(delegate
      {
        worksheet = WorksheetCollection.GetWorksheetByName(worksheetName);
      });
      return worksheet;
    }

    /// <summary>
    /// Save the workbook at its current location.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public void Save()
    {
      InteropWorkbook.Save();
    }

    /// <summary>
    /// Save the workbook at a new location.
    /// </summary>
    /// <param name="filepath">The file path to save to.</param>
    [ExcludeFromCodeCoverage]
    public void SaveAs(string filepath)
    {
      Logger.CommonLogger.LogInfo("Saving this workbook as {0}", filepath);
      InteropWorkbook.SaveAs(filepath, NA, NA, NA, NA, NA, XlSaveAsAccessMode.xlNoChange, NA, NA, NA, NA, NA);
    }

    /// <summary>
    /// Save a copy of the workbook to the given location.
    /// </summary>
    /// <param name="filePath">The file path to save to.</param>
    public void SaveCopyAs(string filePath)
    {
      InteropWorkbook.SaveCopyAs(filePath);
    }

    /// <summary>
    /// Closes the Workbook, saving any changes if requested.
    /// </summary>
    public void Close(bool saveChanges)
    {
      InteropWorkbook.Close(saveChanges, NA, NA);
      // After closing the workbook, we should force a garbage collection to
      // clean up any COM objects held by the old wookbook.
      this.Application.CompactInteropMemory();
    }

    /// <summary>
    /// Find, or create a new worksheet with a non-hidden visibility setting.
    /// </summary>
    /// <param name="sheetName">The name of the sheet to find.</param>
    public ExcelWorksheet FindOrCreateVisibleWorksheet(string sheetName)
    {
      ExcelWorksheet worksheet = null;

      // See whether a non-hidden worksheet with the given name exists.
      if (sheetName != null)
      {
        worksheet = GetWorksheetByName(sheetName);
        if (worksheet != null && worksheet.Visibility != ExcelWorksheetVisibility.Visible)
        {
          worksheet = null;
        }
      }

      // Create a new worksheet if needed
      if (worksheet == null)
      {
        InvokeChangeWorkbookStructure(delegate
        {
          worksheet = CreateWorksheet(null, XlSheetVisibility.xlSheetVisible);
          if (sheetName != null)
          {
            worksheet.SetName(sheetName);
          }
        });
      }

      return worksheet;
    }

    /// <summary>
    /// Find, or create a new hidden worksheet.
    /// </summary>
    /// <param name="sheetName">The name of the sheet to find.</param>
    /// <param name="reallyHidden">If true, set the Visibility of a newly created worksheet to 'really hidden'</param>
    public ExcelWorksheet FindOrCreateHiddenWorksheet(string sheetName, bool reallyHidden)
    {
      ExcelWorksheet worksheet = GetWorksheetByName(sheetName);
      if (worksheet == null)
      {
        worksheet = CreateHiddenWorksheet(sheetName, reallyHidden);
      }
      return worksheet;
    }

    /// <summary>
    /// Create a new hidden worksheet.
    /// </summary>
    /// <param name="sheetName">The name of the sheet to find.</param>
    /// <param name="reallyHidden">If true, set the Visibility of a newly created worksheet to 'really hidden'</param>
    public ExcelWorksheet CreateHiddenWorksheet(string sheetName, Boolean reallyHidden)
    {
      // NulL-check on sheetName moved outside the lambda so it will throw on the calling thread.
      if (String.IsNullOrEmpty(sheetName))
      {
        throw new ArgumentNullException("sheetName");
      }

      ExcelWorksheet worksheet = null;
      InvokeChangeWorkbookStructure(delegate
      {
        worksheet = CreateWorksheet(sheetName, reallyHidden ? XlSheetVisibility.xlSheetVeryHidden : XlSheetVisibility.xlSheetHidden);
      });
      return worksheet;
    }

    private ExcelWorksheet CreateWorksheet(String sheetName, XlSheetVisibility visibility)
    {
      return WorksheetCollection.CreateWorksheet(sheetName, visibility);
    }

    internal WorkbookNamedRanges NamedRanges
    {
      get { return WorkbookCache.NamedRanges; }
    }

    /// <summary>
    /// Finds a named range in the workbook for a given name.
    /// </summary>
    /// <param name="rangeName">The name of the range to find.</param>
    public ExcelNamedRange FindNamedRange(String rangeName)
    {
      return NamedRanges.Find(rangeName);
    }

    /// <summary>
    /// Deletes a workbook-level named range by name.
    /// </summary>
    /// <param name="name">The name of the named range to delete.</param>
    public void DeleteNamedRange(string name)
    {
      NamedRanges.DeleteNamedRange(name);
    }

    internal void DeleteWorksheetNamedRanges(ExcelWorksheet sheet)
    {
      SafeRCWHandler.CreateRCW(delegate
      {
        NamedRanges.DeleteWorksheetNamedRanges(sheet);
      });
    }

    private ExcelWorkbookEvents Events { get; set; }

    /// <summary>
    /// Occurs when the workbook is activated.
    /// </summary>
    public event EventHandler<WorkbookEventArgs> Activated
    {
      add { Events.Activated += value; }
      remove { Events.Activated -= value; }
    }

    /// <summary>
    /// Occurs when a workbook is deactivated.
    /// </summary>
    public event EventHandler<WorkbookEventArgs> Deactivated
    {
      add { Events.Deactivated += value; }
      remove { Events.Deactivated -= value; }
    }

    /// <summary>
    /// Occurs after the user saves the workbook in any way.
    /// Cannot cancel a save operation. Use BeforeSave for that.
    /// </summary>
    public event EventHandler<WorkbookEventArgs> AfterSave
    {
      add { Events.AfterSave += value; }
      remove { Events.AfterSave -= value; }
    }

    /// <summary>
    /// Occurs in any worksheet in the specified workbook when changes are made to the workbook.
    /// </summary>
    public event EventHandler<RangeEventArgs> SheetChange
    {
      add { Events.SheetChanged += value; }
      remove { Events.SheetChanged -= value; }
    }

    /// <summary>
    /// Occurs in any worksheet in the specified workbook when the selection changes on that worksheet.
    /// </summary>
    public event EventHandler<RangeEventArgs> SheetSelectionChanged
    {
      add { Events.SheetSelectionChanged += value; }
      remove { Events.SheetSelectionChanged -= value; }
    }

    /// <summary>
    /// Occurs when an object is activated.
    /// </summary>
    public event EventHandler<WorksheetEventArgs> WorksheetActivated
    {
      add { Events.SheetActivated += value; }
      remove { Events.SheetActivated -= value; }
    }

    /// <summary>
    /// Occurs when this worksheet is deactivated.
    /// </summary>
    public event EventHandler<WorksheetEventArgs> WorksheetDeactivated
    {
      add { Events.SheetDeactivated += value; }
      remove { Events.SheetDeactivated -= value; }
    }

    /// <summary>
    /// Occurs when any worksheet in the specified workbook is double-clicked.
    /// </summary>
    public event EventHandler<CancelRangeEventArgs> SheetBeforeDoubleClick
    {
      add { Events.SheetBeforeDoubleClick += value; }
      remove { Events.SheetBeforeDoubleClick -= value; }
    }

    /// <summary>
    /// Occurs before the workbook is closed.
    /// </summary>
    public event EventHandler<CancelWorkbookEventArgs> BeforeClose
    {
      add { Events.BeforeClose += value; }
      remove { Events.BeforeClose -= value; }
    }

    /// <summary>
    /// Occurs before the workbook is saved in any way.
    /// </summary>
    public event EventHandler<CancelWorkbookEventArgs> BeforeSave
    {
      add { Events.BeforeSave += value; }
      remove { Events.BeforeSave -= value; }
    }

    /// <summary>
    /// Occurs when the VSTO callback is shutdown.
    /// </summary>
    public event EventHandler<WorkbookEventArgs> VstoShutdownEvent
    {
      add { Events.VstoShutdown += value; }
      remove { Events.VstoShutdown -= value; }
    }

    /// <summary>
    /// Modify the default Excel 'Normal' style at the workbook level.
    /// </summary>
    public void ModifyNormalStyle()
    {
      Logger.CommonLogger.LogInfo("Modifying this workbook's 'Normal' style...");
      var normalStyle = GetStyle("Normal");

      normalStyle.Interior.Color = DefaultStyleUtils.GetExcelColorValue(250, 250, 250);
      normalStyle.Font.Name = "Helvetica";
      normalStyle.Font.Size = 9;
    }

    internal Microsoft.Office.Interop.Excel.Style GetStyle(string styleName)
    {
      return this.Styles.FindStyle(styleName);
    }

    internal Microsoft.Office.Interop.Excel.Style AddNewStyle(string styleName)
    {
      return this.Styles.AddNewStyle(styleName);
    }

    /// <summary>
    /// Create a new named style in the workbook. The style is visible in the Excel "Cell Styles" gallery.
    /// </summary>
    /// <param name="styleName">The name of the new style to create in the workbook.</param>
    public ExcelStyle CreateStyle(string styleName)
    {
      return new ExcelStyle(this.Styles.AddNewStyle(styleName));
    }

    /// <summary>
    /// Returns an existing named ExcelStyle, if one exists. Returns null if no existing style matches 'styleName'.
    /// </summary>
    /// <param name="styleName">The workbook-level name of the style to find.</param>
    public ExcelStyle FindStyle(string styleName)
    {
      Microsoft.Office.Interop.Excel.Style xiStyle = this.Styles.FindStyle(styleName);
      return xiStyle == null ? null : new ExcelStyle(xiStyle);
    }

    /// <summary>
    /// Returns the names of all existing styles in the workbook.
    /// </summary>
    public List<string> GetAllStyleNames()
    {
      return this.Styles.GetAllStyleNames();
    }

    /// <summary>
    /// Returns true if the style matches an existing style name in this workbook.
    /// </summary>
    /// <param name="styleName">The workbook-level name of the style to check.</param>
    public bool IsValidStyle(string styleName)
    {
      return this.Styles.FindStyle(styleName) != null;
    }

    private ExcelStyles Styles
    {
      get { return this.WorkbookCache.Styles; }
    }

    internal static long GlobalCount
    {
      get { lock (s_lock) { return s_count; } }
    }

    private static void IncrementGlobalCount()
    {
      lock (s_lock)
      {
        ++s_count;
      }
    }

    private static void DecrementGlobalCount()
    {
      lock (s_lock)
      {
        --s_count;
      }
    }

    internal bool WaitForShutdown
    {
      get { return m_vstoWorkbook != null && Events.WaitForShutdown; }
    }

    internal ExcelWorkbook(ExcelApplication app, Workbook interopWorkbook)
    {
      if (app == null)
      {
        throw new ArgumentNullException("app");
      }
      if (interopWorkbook == null)
      {
        throw new ArgumentNullException("interopWorkbook");
      }

      this.Application = app;
      this.InteropWorkbook = interopWorkbook;
      this.Events = new ExcelWorkbookEvents(this);
      this.WorksheetCollection = new ExcelWorksheetCollection(this);

      var name = interopWorkbook == null ? null : interopWorkbook.Name;
      Logger.CommonLogger.LogVerbose("Created new ExcelWorkbook: " + name);

      IncrementGlobalCount();
    }

    ~ExcelWorkbook()
    {
      DecrementGlobalCount();
    }

    /// <summary>
    /// Unhooks all Excel event callbacks registered for this workbook.
    /// </summary>
    internal void UnhookEvents()
    {
      Events.UnhookEvents();
    }

    internal Workbook InteropWorkbook { get; private set; }
    internal ExcelWorksheetCollection WorksheetCollection { get; private set; }

    internal void ProtectStructure(string password)
    {
      m_protectStructurePassword = string.IsNullOrEmpty(password) ? NA : password;
      InteropWorkbook.Protect(m_protectStructurePassword, true, Type.Missing);
    }

    internal void UnprotectStructure()
    {
      var pw = m_protectStructurePassword == null ? NA : m_protectStructurePassword;
      m_protectStructurePassword = null;
      InteropWorkbook.Unprotect(pw);
    }

    private void InvokeStructureUnprotected(System.Action action)
    {
      if (!InteropWorkbook.ProtectStructure)
      {
        action();
        return;
      }

      var pw = m_protectStructurePassword;
      UnprotectStructure();
      try
      {
        action();
      }
      finally
      {
        ProtectStructure(pw == null || pw == NA ? null : pw as string);
      }
    }

    internal void InvokeChangeWorkbookStructure(System.Action action)
    {
      SafeRCWHandler.InvokeWithUILocked(delegate
      {
        InvokeStructureUnprotected(action);
      });
    }

    internal void InvokeWithWorkbookActive(System.Action action)
    {
      Application.InvokeWithNoScreenUpdating(delegate
      {
        var prevWorkbook = Application.ActiveWorkbook;
        var mustRevert = (prevWorkbook != this);
        try
        {
          if (mustRevert)
          {
            this.Activate();
          }
          action();
        }
        finally
        {
          if (mustRevert)
          {
            prevWorkbook.Activate();
          }
        }
      });
    }

    internal Microsoft.Office.Tools.Excel.Workbook VstoWorkbook
    {
      get
      {
        if (m_vstoWorkbook == null && Application.VstoFactory != null)
        {
          m_vstoWorkbook = Application.VstoFactory.GetVstoObject(InteropWorkbook);
        }
        return m_vstoWorkbook;
      }
    }

    [ExcludeFromCodeCoverage]
    private static bool IsVstoWorkbookValid(Microsoft.Office.Tools.Excel.Workbook vstoWorkbook)
    {
      // You can't outright compare a VSTO object with null, and Equals will always return false (?!).
      // So, use a basic function that should always return successfully (or raise an exception)
      // to see if the workbook is valid.
      try
      {
        if (vstoWorkbook.Application != null)
        {
          return true;
        }
      }
      catch
      {
        return false;
      }

      // This path isn't test-able, but hypothetically possible:
      return false;
    }

    /// <summary>
    /// Determines whether the underlying Excel workbook object can still be accessed.
    /// </summary>
    public bool IsValid
    {
      get
      {
        try
        {
          var readOnly = InteropWorkbook.ReadOnly;
          return true;
        }
        catch (COMException)
        {
          return false;
        }
      }
    }

    /// <summary>
    /// Returns the workbook name as string
    /// </summary>
    public override string ToString()
    {
      return Name;
    }

    // ------------------------------------------------------------
    // Debugger code used to work around Excel bugs during development
    // ------------------------------------------------------------

    [Conditional("DEBUG"), ExcludeFromCodeCoverage]
    public void UnhideAllSheets()
    {
      foreach (ExcelWorksheet worksheet in this.GetWorksheets())
      {
        worksheet.Visibility = ExcelWorksheetVisibility.Visible;
      }
    }

    [ExcludeFromCodeCoverage]
    internal void ActivateChartSheet(string name)
    {
      (InteropWorkbook.Sheets[name] as Chart).Activate();
    }
  }
}
