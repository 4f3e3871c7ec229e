/*
 * Wraps one Excel interop workbook so the add-in can read its name and path, check its file format
 * and read-only state, find or create hidden worksheets, look up named ranges and styles, and
 * save, copy or close it. Names, worksheets, named ranges and styles are read through a
 * per-workbook cache object made by CreateCachedInfo, and creating a sheet releases the cached
 * worksheet collection. The constructor must run first, because it stores the interop workbook and
 * builds the ExcelWorkbookEvents helper that every public event forwards to. That helper hooks the
 * shared ExcelApplication events only while it has local subscribers, drops notifications for
 * other workbooks, and re-raises the rest with this wrapper as sender.
 */
using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.Excel;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.excel.om.api.cache;
using Style = Microsoft.Office.Interop.Excel.Style;

namespace oracle.adf.client.windows.excel.om.api
{
    /// <summary>
    /// Represents an  Excel workbook.
    /// </summary>   
    public sealed partial class ExcelWorkbook : ExcelInteropWrapper
    {
        private Microsoft.Office.Tools.Excel.Workbook m_vstoWorkbook;

        /// <summary>
        /// Factory the base wrapper uses to build this object's cache. The object created here is
        /// what WorkbookCache later casts CachedInfo back to, so both must use ExcelWorkbookCache.
        /// </summary>
        internal override ExcelInteropCache CreateCachedInfo()
        {
            return new ExcelWorkbookCache(this);
        }

        /// <summary>
        /// Typed view of the base class's cached data. Name, FullName, NamedRanges, Styles and
        /// WorksheetCollection all read through this property. The as cast yields null instead of
        /// throwing if CachedInfo holds another type.
        /// </summary>
        private ExcelWorkbookCache WorkbookCache
        {
            get { return CachedInfo as ExcelWorkbookCache; }
        }

        /// <summary>
        /// Gets the name of the Excel workbook.
        /// </summary>
        /// <value>
        /// A <see cref="System.String"/> that specifies the name of the Excel workbook.
        /// </value>
        public string Name
        {
            // Read from the cache rather than from InteropWorkbook. FileFormat and ReadOnly,
            // further down, query the interop object on every call instead.
            get { return WorkbookCache.Name; }
        }

        /// <summary>
        /// Gets the complete pathname for this ExcelWorkbook
        /// </summary>
        public string FullName
        {
            // Full path including the file name, also served from the workbook cache. SaveCopyAs
            // does not change it, because the open file keeps its own location.
            get { return WorkbookCache.FullName; }
        }

        /// <summary>
        /// Gets the ExcelWorksheet that is currently active in this Workbook.
        /// </summary>
        public ExcelWorksheet ActiveSheet
        {
            get
            {
                // The interop ActiveSheet is a plain object and may be a chart or another
                // non-worksheet sheet. The as cast turns those, and the case with no active sheet,
                // into null.
                var targetWorksheet = this.InteropWorkbook.ActiveSheet as Microsoft.Office.Interop.Excel.Worksheet;
                // A non-null sheet is passed with this workbook to the shared ExcelApplication
                // instance, which supplies the ExcelWorksheet wrapper. Otherwise null is returned
                // instead of an error.
                return (targetWorksheet != null) ? ExcelApplication.Instance.GetWorksheet(this, targetWorksheet) : null;
            }
        }

        /// <summary>
        ///  Determines if this ExcelWorkbook has an expected file type.
        /// </summary>
        /// <returns> TRUE if it has an expected file type, FALSE otherwise.</returns>
        public bool HasExpectedFileType
        {
            get
            {
                // Only the two Open XML workbook formats count: a normal .xlsx and a macro-enabled
                // .xlsm return true. Binary .xlsb, older .xls, CSV or any other format falls to
                // the default and returns false. The format is read live from the interop workbook
                // each time.
                switch (InteropWorkbook.FileFormat)
                {
                    case XlFileFormat.xlOpenXMLWorkbook:
                    case XlFileFormat.xlOpenXMLWorkbookMacroEnabled:
                        return true;

                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Characters that may not appear in a workbook name. It is static and readonly, so one
        /// shared array serves every instance and the rest of the assembly.
        /// </summary>
        internal static readonly char[] IllegalWorkbookNameChars =
        {'*', '[', ']', '/', '?', '<', '>', '"', '|', ':'};

        /// <summary>
        /// The Function that retrieve ExcelWorksheet Array for the this workbook.
        /// </summary>
        /// <returns>
        /// A <see cref="ExcelWorksheet"/> Array that the ExcelWorksheet for this workbook.
        /// </returns>
        public ExcelWorksheet[] GetWorksheets()
        {
            // Returns the worksheet wrappers held by the cached collection instead of walking the
            // interop Sheets object on each call.
            return WorksheetCollection.Worksheets;
        }


        /// <summary>
        /// The Function that Get ExcelWorksheet By Name.
        /// </summary>
        /// <param name="worksheetName">
        /// A <see cref="System.String"/> that specifies the Name.
        /// </param>
        /// <returns>
        /// A <see cref="oracle.adf.client.windows.excel.om.api.ExcelWorksheet"/> 
        /// that represents the ExcelWorksheet Object.
        /// </returns>   
        public ExcelWorksheet GetWorksheetByName(string worksheetName)
        {
            // A null name is rejected with ArgumentNullException before the cache is touched.
            // FindOrCreateHiddenWorksheet calls this method first, so a null name on that path
            // also throws before any sheet is created.
            if (worksheetName == null)
            {
                throw new ArgumentNullException("worksheetName");
            }

            // The lookup is left to the cached collection. FindOrCreateHiddenWorksheet treats a
            // null result from here as meaning no sheet has that name.
            return WorksheetCollection.GetWorksheetByName(worksheetName);
        }

        /// <summary>
        /// Saves changes to this workbook.
        /// </summary>
        public void Save()
        {
            // Saves to the workbook's current location and format. The save can raise the
            // application's WorkbookBeforeSave, which HandleBeforeSave forwards to this workbook's
            // BeforeSave subscribers.
            InteropWorkbook.Save();
        }

        /// <summary>
        /// Saves a copy of a file, but not the current file.
        /// </summary>
        /// <param name="filePath">
        /// The filepath at which the saved copy will be stored.
        /// </param>
        public void SaveCopyAs(string filePath)
        {
            // Writes a copy to filePath while the open workbook keeps its own path, name and
            // unsaved state. No null or path check is made here, so any error comes from the
            // interop call.
            InteropWorkbook.SaveCopyAs(filePath);
        }

        /// <summary>
        /// Type.Missing tells COM interop to treat an optional argument as omitted. Close passes it
        /// for the file name and routing arguments, so only saveChanges is supplied.
        /// </summary>
        private static readonly Object NA = System.Type.Missing;

        internal Microsoft.Office.Tools.Excel.Workbook VstoWorkbook
        {
            get
            {
                if (m_vstoWorkbook == null && ExcelApplication.Instance.VstoFactory != null)
                {
                    m_vstoWorkbook = ExcelApplication.Instance.VstoFactory.GetVstoObject(InteropWorkbook);
                }
                return m_vstoWorkbook;
            }
        }

        /// <summary>
        /// Closes the workbook.
        /// </summary>
        /// <param name="saveChanges">
        ///  true if changes should be saved when closing.
        ///  Note that this does not prompt under any circumstances to save unsaved changes.
        /// </param>
        public void Close(bool saveChanges)
        {
            ((_Workbook)InteropWorkbook).Close(saveChanges, NA, NA);
        }

        /// <summary>
        /// Returns the read-only status for this workbook.
        /// </summary>
        /// <returns>
        /// True if the workbook was opened in read-only mode, false otherwise.
        /// </returns>
        /// <remarks>
        /// If the file is read-only on disk, and this workbook was opened through a
        /// method that gives precedence to the disk-level value, then this flag
        /// will be set to TRUE, regardless of whether the workbook was actually opened
        /// in read-only mode.
        /// </remarks>
        public bool GetReadOnly()
        {
            // Read live from the interop workbook on every call, so it reflects how the workbook
            // is open now and is never a cached value.
            return InteropWorkbook.ReadOnly;
        }

        /// <summary>
        /// Finds a worksheet by name if there already exists a worksheet with the given name. If not, create a new hidden worksheet
        /// </summary>
        /// <param name="sheetName">the name of the worksheet the function should attempt to find</param>
        /// <param name="reallyHidden">makes the worksheet hidden from the user</param>
        /// <returns></returns>
        public ExcelWorksheet FindOrCreateHiddenWorksheet(string sheetName, bool reallyHidden)
        {
            // An existing sheet with this name is returned unchanged, whatever its visibility.
            // reallyHidden therefore matters only when a new sheet has to be created.
            ExcelWorksheet targetWorksheet = this.GetWorksheetByName(sheetName);
            if (targetWorksheet == null)
            {
                // Reached only when the lookup found nothing. For example, asking twice for a
                // sheet named Data creates it on the first call and finds it on the second.
                targetWorksheet = this.CreateHiddenWorksheet(sheetName, reallyHidden);
            }
            return targetWorksheet;
        }

        /// <summary>
        /// Creates a new worksheet and excel worksheet instance given the specified sheetName. Has the option of creating a really hidden sheet, or
        /// just a normal hideen sheet.
        /// </summary>
        /// <param name="sheetName">the name cf the worksheet to be created</param>
        /// <param name="reallyHidden">makes the worksheet hidden from the user</param>
        /// <returns></returns>
        public ExcelWorksheet CreateHiddenWorksheet(string sheetName, bool reallyHidden)
        {
            // reallyHidden selects the visibility. True gives xlSheetVeryHidden, which Excel's
            // Unhide dialog does not list and only code can reverse. False gives xlSheetHidden,
            // which the user can unhide from the interface.
            ExcelWorksheet newWorksheet = WorksheetCollection.CreateWorksheet(sheetName, reallyHidden ? XlSheetVisibility.xlSheetVeryHidden : XlSheetVisibility.xlSheetHidden);
            if (newWorksheet != null)
            {
                // After a successful create, the cached worksheet collection is released so later
                // reads of WorksheetCollection do not rely on the cached state from before the new
                // sheet existed. A null result leaves the cache as it is.
                ReleaseWorksheetCollection();
            }
            return newWorksheet;
        }

        /// <summary>
        ///  Gets the NamedRanges of this Workbook.
        /// </summary>
        internal WorkbookNamedRanges NamedRanges
        {
            // Named-range lookups and deletions below go through this cached object instead of the
            // interop Names collection.
            get { return WorkbookCache.NamedRanges; }
        }

        // Range operations.

        /// <summary>
        /// If a defined range with the specified name exists, returns it, otherwise NULL.
        /// </summary>
        /// <param name="rangeName">
        /// Name of the defined range.
        /// </param>
        /// <returns>
        /// An ExcelNamedRange if found, otherwise NULL.
        /// </returns>
        public ExcelNamedRange FindNamedRange(string rangeName)
        {
            return NamedRanges.Find(rangeName);
        }

        /// <summary>
        /// Deletes a named range from the Excel Workbook
        /// </summary>
        /// <param name="name">
        /// The name of the NamedRange wished to be deleted
        /// </param>
        public void DeleteNamedRange(string name)
        {
            // Deletion goes through the same cached WorkbookNamedRanges object that FindNamedRange
            // searches, so both work from one view of the workbook's names.
            NamedRanges.DeleteNamedRange(name);
        }


        /// <summary>
        /// Gets or sets the event dispatcher of this workbook.
        /// </summary>
        private ExcelWorkbookEvents Events { get; set; }

        /// <summary>
        /// Occurs when this workbook is activated.
        /// </summary>
        /// <seealso cref="ExcelApplication.WindowActivate"/>
        /// <seealso cref="ExcelApplication.WindowDeactivate"/>
        /// <seealso cref="WorkbookEventArgs.Workbook"/>
        public event EventHandler<WorkbookEventArgs> Activated
        {
            // Every public event forwards add and remove to the ExcelWorkbookEvents helper, which
            // hooks the application-wide event only while this workbook has at least one
            // subscriber. Events is assigned in the constructor, so these accessors work on any
            // constructed workbook.
            add { Events.Activated += value; }
            remove { Events.Activated -= value; }
        }

        /// <summary>
        /// Occurs when this workbook is deactivated.
        /// </summary>
        /// <seealso cref="ExcelApplication.WindowActivate"/>
        /// <seealso cref="ExcelApplication.WindowDeactivate"/>
        /// <seealso cref="WorkbookEventArgs.Workbook"/>
        public event EventHandler<WorkbookEventArgs> Deactivated
        {
            add { Events.Deactivated += value; }
            remove { Events.Deactivated -= value; }
        }

        /// <summary>
        /// Occurs when cell values are changed on a worksheet.
        /// </summary>
        /// <seealso cref="ExcelApplication.SheetChange"/>
        /// <seealso cref="RangeEventArgs.Target"/>
        public event EventHandler<RangeEventArgs> SheetChange
        {
            // The public name SheetChange maps to the helper's SheetChanged event. That event
            // listens to ExcelApplication.SheetChange and passes on only changes whose target
            // range lies in this workbook.
            add { Events.SheetChanged += value; }
            remove { Events.SheetChanged -= value; }
        }

        /// <summary>
        /// Occurs when a new selection is made on a worksheet.
        /// </summary>
        /// <seealso cref="ExcelApplication.SheetSelectionChange"/>
        /// <seealso cref="RangeEventArgs.Target"/>
        public event EventHandler<RangeEventArgs> SheetSelectionChanged
        {
            add { Events.SheetSelectionChanged += value; }
            remove { Events.SheetSelectionChanged -= value; }
        }

        /// <summary>
        /// Occurs when a worksheet is activated.
        /// </summary>
        /// <seealso cref="ExcelApplication.SheetActivate"/>
        /// <seealso cref="SheetEventArgs.Worksheet"/>
        public event EventHandler<WorksheetEventArgs> WorksheetActivated
        {
            add { Events.SheetActivated += value; }
            remove { Events.SheetActivated -= value; }
        }

        /// <summary>
        /// Occurs when a worksheet is deactivated.
        /// </summary>
        /// <seealso cref="ExcelApplication.SheetDeactivate"/>
        /// <seealso cref="SheetEventArgs.Worksheet"/>
        public event EventHandler<WorksheetEventArgs> WorksheetDeactivated
        {
            add { Events.SheetDeactivated += value; }
            remove { Events.SheetDeactivated -= value; }
        }

        /// <summary>
        /// Occurs when a cell is double-clicked
        /// </summary>
        /// <seealso cref="ExcelApplication.SheetBeforeDoubleClick"/>
        /// <seealso cref="RangeEventArgs.Target"/>
        public event EventHandler<CancelRangeEventArgs> SheetBeforeDoubleClick
        {
            // Subscribers receive the same CancelRangeEventArgs object the application raised, so
            // a cancel set by a handler here is visible to the code that raised the application
            // event.
            add { Events.SheetBeforeDoubleClick += value; }
            remove { Events.SheetBeforeDoubleClick -= value; }
        }

        /// <summary>
        /// Occurs when a cell is right-clicked
        /// </summary>
        /// <seealso cref="ExcelApplication.SheetBeforeRightClick"/>
        /// <seealso cref="RangeEventArgs.Target"/>
        public event EventHandler<RangeEventArgs> SheetBeforeRightClick
        {
            add { Events.SheetBeforeRightClick += value; }
            remove { Events.SheetBeforeRightClick -= value; }
        }

        /// <summary>
        ///  Occurs before this Excel workbook closes.
        /// </summary>
        /// <seealso cref="ExcelApplication.WorkbookBeforeClose"/>
        /// <seealso cref="CancelWorkbookEventArgs.Workbook"/>
        public event EventHandler<CancelWorkbookEventArgs> BeforeClose
        {
            // Fires only for closes of this workbook. The CancelWorkbookEventArgs instance is
            // shared with the application-level event, so a cancel set here lands in that event's
            // arguments.
            add { Events.BeforeClose += value; }
            remove { Events.BeforeClose -= value; }
        }

        /// <summary>
        /// Occurs before this Excel workbook is saved.
        /// </summary>
        /// <seealso cref="ExcelApplication.WorkbookBeforeSave"/>
        /// <seealso cref="CancelWorkbookEventArgs.Workbook"/>
        public event EventHandler<CancelWorkbookEventArgs> BeforeSave
        {
            add { Events.BeforeSave += value; }
            remove { Events.BeforeSave -= value; }
        }

        /// <summary>
        /// Represents the event when the Excel document is about to close.
        /// </summary>
        public event EventHandler<WorkbookEventArgs> VstoShutdownEvent
        {
            // Unlike the other events, this one is wired to the VSTO workbook's own Shutdown event
            // rather than to an application-wide event, so no workbook filtering takes place.
            add { Events.VstoShutdown += value; }
            remove { Events.VstoShutdown -= value; }
        }

        // Styles

        /// <summary>
        /// Gets the style with the given name from this Excel Workbook
        /// </summary>
        /// <param name="styleName">the name of the style wished to be found</param>
        /// <returns>the Excel Style associated with this name</returns>
        internal Style GetStyle(string styleName)
        {
            // Style lookups go through the cached ExcelStyles object. IsValidStyle uses the same
            // FindStyle call.
            return Styles.FindStyle(styleName);
        }

        /// <summary>
        ///  Adds a new style to this Excel Workbook with the specified name
        /// </summary>
        /// <param name="styleName">the name of the style</param>
        /// <returns>an instance of the newly created Excel Style</returns>
        internal Style AddNewStyle(string styleName)
        {
            // Creation is passed straight to the cached ExcelStyles object. No check for an
            // existing style of that name is made at this level, and callers can test IsValidStyle
            // first.
            return Styles.AddNewStyle(styleName);
        }

        /// <summary>
        /// Returns a list of all the style names corresponding to this Excel Workbook
        /// </summary>
        /// <returns>a list of all the style names corresponding to this Excel Workbook</returns>
        public List<string> GetAllStyleNames()
        {
            // Names come from the cached ExcelStyles object, the same source that GetStyle and
            // IsValidStyle search.
            return Styles.GetAllStyleNames();
        }

        /// <summary>
        ///  Determines if the given style corresponds to this Workbook
        /// </summary>
        /// <param name="styleName">the name of the Style to be found</param>
        /// <returns>true if the style with the given name exists, false otherwise</returns>
        public bool IsValidStyle(string styleName)
        {
            // A style counts as valid exactly when FindStyle returns a non-null Style. For
            // example, a name FindStyle cannot match gives null, so the method returns false.
            Style targetStyle = Styles.FindStyle(styleName);
            return !(targetStyle == null);
        }

        /// <summary>
        /// Gets the cached style collection of this workbook.
        /// </summary>
        private ExcelStyles Styles
        {
            // Every style member above reads through this property, so they all share the one
            // ExcelStyles object held in the workbook cache.
            get { return WorkbookCache.Styles; }
        }

        /// <summary>
        /// Constructor for the ExcelWorkbook. Builds an Excel Workbook around the given Interop Workbook
        /// </summary>
        /// <param name="interopWorkbook">the interop workbook to act as the core of this ExcelWorkbook wrapper</param>
        internal ExcelWorkbook(Microsoft.Office.Interop.Excel.Workbook interopWorkbook)
        {
            // A null interop workbook is rejected before any state is set, so a constructed
            // wrapper always starts with a non-null InteropWorkbook.
            if (interopWorkbook == null)
            {
                throw new ArgumentNullException("interopWorkbook");
            }

            // InteropWorkbook is stored before the events helper is created. The helper keeps a
            // reference back to this wrapper, which it uses both for filtering and as the sender
            // it passes to subscribers.
            InteropWorkbook = interopWorkbook;
            // Events must be created here because every public event accessor dereferences it. The
            // helper also captures ExcelApplication.Instance at this moment.
            Events = new ExcelWorkbookEvents(this);
            Logger.CommonLogger.LogVerbose("Created new ExcelWorkbook");
        }

        /// <summary>
        /// The setter is private, so code outside this class cannot point the wrapper at a
        /// different interop workbook.
        /// </summary>
        internal Workbook InteropWorkbook { get; private set; }

        /// <summary>
        /// Used by GetWorksheets, GetWorksheetByName and CreateHiddenWorksheet. Reads always go
        /// through the workbook cache.
        /// </summary>
        internal ExcelWorksheetCollection WorksheetCollection
        {
            get { return WorkbookCache.WorksheetCollection; }
        }

        /// <summary>
        /// The ExcelWorksheetCollection maintains an internal cache. Call this method to
        /// release the cache back to system resources.
        /// </summary>
        internal void ReleaseWorksheetCollection()
        {
            // Called by CreateHiddenWorksheet after a new sheet has been added. The release itself
            // is done by the workbook cache.
            WorkbookCache.ReleaseWorksheetCollection();
        }

        /// <summary>
        /// A String value that encapsulates the Name of an ExcelWorkbook.
        /// </summary>
        /// <returns>
        /// A String that represents the ExcelWorkbook.
        /// </returns>
        public override string ToString()
        {
            // Returns the cached workbook name, so a wrapper formats as its name wherever it is
            // turned into a string.
            return this.Name;
        }

        /// <summary>
        /// Retrieve Workbook Debug Information
        /// </summary>
        public string DebugInfo
        {
            get
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Per-workbook event hub. For each event it keeps a private delegate field for local
    /// subscribers and hooks one Handle method into the shared ExcelApplication event, or the VSTO
    /// event, only while that field is non-null. Each Handle method drops events for other
    /// workbooks, copies the delegate under a lock, and invokes it outside the lock with the
    /// ExcelWorkbook as sender.
    /// </summary>
    internal sealed class ExcelWorkbookEvents
    {
        /// <summary>
        /// Local subscriber lists. Through the add and remove accessors, a null field means there
        /// are no subscribers and the matching source event is not hooked.
        /// </summary>
        private EventHandler<WorksheetEventArgs> PrivateSheetActivated;

        private EventHandler<CancelRangeEventArgs> PrivateSheetBeforeDoubleClick;

        private EventHandler<RangeEventArgs> PrivateSheetBeforeRightClick;

        private EventHandler<RangeEventArgs> PrivateSheetChanged;

        private EventHandler<WorksheetEventArgs> PrivateSheetDeactivated;

        private EventHandler<RangeEventArgs> PrivateSheetSelectionChanged;


        private EventHandler<WorkbookEventArgs> PrivateActivated;

        private EventHandler<CancelWorkbookEventArgs> PrivateBeforeClose;

        private EventHandler<CancelWorkbookEventArgs> PrivateBeforeSave;

        private EventHandler<WorkbookEventArgs> PrivateDeactivated;

        private EventHandler<WorkbookEventArgs> PrivateOpened;

        private EventHandler<WorkbookEventArgs> PrivateVstoShutdown;

        /// <summary>
        /// Captured once in the constructor from ExcelApplication.Instance. Every application-level
        /// hook and unhook below uses this same reference.
        /// </summary>
        private ExcelApplication Application { get; set; }
        /// <summary>
        /// The wrapper this helper serves. It is used to filter incoming events and is passed to
        /// subscribers as the sender.
        /// </summary>
        private ExcelWorkbook Workbook { get; set; }

        internal ExcelWorkbookEvents(ExcelWorkbook workbook)
        {
            Workbook = workbook;
            Application = ExcelApplication.Instance;
        }

        internal event EventHandler<WorksheetEventArgs> SheetActivated
        {
            add
            {
                // The lock makes the null test and the combine a single step, so two threads
                // adding the first handler at once cannot hook HandleSheetActivated twice.
                lock (this)
                {
                    // Only the first local subscriber hooks the application event. For example,
                    // adding three handlers subscribes HandleSheetActivated once, and that one
                    // hook then calls all three.
                    if (PrivateSheetActivated == null)
                    {
                        Application.SheetActivated += HandleSheetActivated;
                    }

                    PrivateSheetActivated += value;
                }
            }
            remove
            {
                lock (this)
                {
                    // The handler is removed first so the null test below sees the list without
                    // it. The application hook is dropped only when the last local subscriber
                    // leaves.
                    PrivateSheetActivated -= value;

                    if (PrivateSheetActivated == null)
                    {
                        Application.SheetActivated -= HandleSheetActivated;
                    }
                }
            }
        }


        internal event EventHandler<WorksheetEventArgs> SheetDeactivated
        {
            add
            {
                lock (this)
                {
                    if (PrivateSheetDeactivated == null)
                    {
                        Application.SheetDeactivated += HandleSheetDeactivated;
                    }

                    PrivateSheetDeactivated += value;
                }
            }
            remove
            {
                lock (this)
                {
                    PrivateSheetDeactivated -= value;

                    if (PrivateSheetDeactivated == null)
                    {
                        Application.SheetDeactivated -= HandleSheetDeactivated;
                    }
                }
            }
        }


        internal event EventHandler<RangeEventArgs> SheetBeforeRightClick
        {
            add
            {
                lock (this)
                {
                    if (PrivateSheetBeforeRightClick == null)
                    {
                        Application.SheetBeforeRightClick += HandleSheetBeforeRightClick;
                    }

                    PrivateSheetBeforeRightClick += value;
                }
            }
            remove
            {
                PrivateSheetBeforeRightClick -= value;

                if (PrivateSheetBeforeRightClick == null)
                {
                    Application.SheetBeforeRightClick -= HandleSheetBeforeRightClick;
                }
            }
        }


        internal event EventHandler<CancelRangeEventArgs> SheetBeforeDoubleClick
        {
            add
            {
                lock (this)
                {
                    if (PrivateSheetBeforeDoubleClick == null)
                    {
                        Application.SheetBeforeDoubleClick += HandleSheetBeforeDoubleClick;
                    }

                    PrivateSheetBeforeDoubleClick += value;
                }
            }
            remove
            {
                PrivateSheetBeforeDoubleClick -= value;

                if (PrivateSheetBeforeDoubleClick == null)
                {
                    Application.SheetBeforeDoubleClick -= HandleSheetBeforeDoubleClick;
                }
            }
        }


        internal event EventHandler<RangeEventArgs> SheetChanged
        {
            add
            {
                lock (this)
                {
                    if (PrivateSheetChanged == null)
                    {
                        // The application event is named SheetChange, while this helper and its
                        // handler use the name SheetChanged.
                        Application.SheetChange += HandleSheetChanged;
                    }

                    PrivateSheetChanged += value;
                }
            }
            remove
            {
                lock (this)
                {
                    PrivateSheetChanged -= value;

                    if (PrivateSheetChanged == null)
                    {
                        Application.SheetChange -= HandleSheetChanged;
                    }
                }
            }
        }


        internal event EventHandler<RangeEventArgs> SheetSelectionChanged
        {
            add
            {
                lock (this)
                {
                    if (PrivateSheetSelectionChanged == null)
                    {
                        Application.SheetSelectionChange += HandleSheetSelectionChanged;
                    }

                    PrivateSheetSelectionChanged += value;
                }
            }
            remove
            {
                lock (this)
                {
                    PrivateSheetSelectionChanged -= value;

                    if (PrivateSheetSelectionChanged == null)
                    {
                        Application.SheetSelectionChange -= HandleSheetSelectionChanged;
                    }
                }
            }
        }

        internal event EventHandler<WorkbookEventArgs> Activated
        {
            add
            {
                lock (this)
                {
                    if (PrivateActivated == null)
                    {
                        // Activations of any open workbook reach HandleActivated, which then keeps
                        // only those for this workbook.
                        Application.WorkbookActivated += HandleActivated;
                    }

                    PrivateActivated += value;
                }
            }
            remove
            {
                lock (this)
                {
                    PrivateActivated -= value;

                    if (PrivateActivated == null)
                    {
                        Application.WorkbookActivated -= HandleActivated;
                    }
                }
            }
        }


        internal event EventHandler<CancelWorkbookEventArgs> BeforeClose
        {
            add
            {
                lock (this)
                {
                    if (PrivateBeforeClose == null)
                    {
                        Application.WorkbookBeforeClose += HandleBeforeClose;
                    }

                    PrivateBeforeClose += value;
                }
            }
            remove
            {
                lock (this)
                {
                    PrivateBeforeClose -= value;

                    if (PrivateBeforeClose == null)
                    {
                        Application.WorkbookBeforeClose -= HandleBeforeClose;
                    }
                }
            }
        }


        internal event EventHandler<CancelWorkbookEventArgs> BeforeSave
        {
            add
            {
                lock (this)
                {
                    if (PrivateBeforeSave == null)
                    {
                        Application.WorkbookBeforeSave += HandleBeforeSave;
                    }

                    PrivateBeforeSave += value;
                }
            }
            remove
            {
                lock (this)
                {
                    PrivateBeforeSave -= value;

                    if (PrivateBeforeSave == null)
                    {
                        Application.WorkbookBeforeSave -= HandleBeforeSave;
                    }
                }
            }
        }


        internal event EventHandler<WorkbookEventArgs> Deactivated
        {
            add
            {
                lock (this)
                {
                    if (PrivateDeactivated == null)
                    {
                        Application.WorkbookDeactivated += HandleDeactivated;
                    }

                    PrivateDeactivated += value;
                }
            }
            remove
            {
                lock (this)
                {
                    PrivateDeactivated -= value;

                    if (PrivateDeactivated == null)
                    {
                        Application.WorkbookDeactivated -= HandleDeactivated;
                    }
                }
            }
        }


        internal event EventHandler<WorkbookEventArgs> Opened
        {
            add
            {
                lock (this)
                {
                    if (PrivateOpened == null)
                    {
                        // Hooked to the application's WorkbookOpened event under the same rule:
                        // subscribe on the first add, unsubscribe on the last remove.
                        Application.WorkbookOpened += HandleOpened;
                    }

                    PrivateOpened += value;
                }
            }
            remove
            {
                lock (this)
                {
                    PrivateOpened -= value;

                    if (PrivateOpened == null)
                    {
                        Application.WorkbookOpened -= HandleOpened;
                    }
                }
            }
        }

        internal event EventHandler<WorkbookEventArgs> VstoShutdown
        {
            add
            {
                lock (this)
                {
                    if (PrivateVstoShutdown == null)
                    {
                        // Hooks the Shutdown event of the wrapper's VstoWorkbook instead of an
                        // ExcelApplication event, with the same first-add subscribe rule.
                        Workbook.VstoWorkbook.Shutdown += HandleVstoShutdown;
                    }
                    PrivateVstoShutdown += value;
                }
            }
            remove
            {
                lock (this)
                {
                    PrivateVstoShutdown -= value;

                    if (PrivateVstoShutdown == null)
                    {
                        Workbook.VstoWorkbook.Shutdown -= HandleVstoShutdown;
                    }
                }
            }
        }


        //
        // Event handlers.
        //
        private void HandleSheetActivated(Object sender, SheetEventArgs e)
        {
            // Sheet notifications can arrive with no worksheet. Those, and sheets from other
            // workbooks, are dropped before the lock is taken, so subscribers here see only this
            // workbook's sheets.
            if ((e.Worksheet == null) || (!Workbook.Equals(e.Worksheet.Workbook)))
            {
                return;
            }

            EventHandler<WorksheetEventArgs> handler;

            // The delegate is copied under the lock and invoked outside it. Delegate combine and
            // remove create new instances, so the copy stays intact if subscribers change during
            // the call, and the lock is not held while subscriber code runs.
            lock (this)
            {
                handler = PrivateSheetActivated;
            }

            if (handler != null)
            {
                // WorksheetEventArgs is built from the application's SheetEventArgs only when
                // someone listens. The sender becomes the ExcelWorkbook instead of the
                // application.
                WorksheetEventArgs args = new WorksheetEventArgs(e.Worksheet);
                Logger.CommonLogger.LogVerbose("Raising SheetActivated event for {0}.", e.Worksheet);
                handler(Workbook, args);
            }
        }

        private void HandleSheetBeforeDoubleClick(Object sender, CancelRangeEventArgs e)
        {
            // The filter goes from the target range to its worksheet and then to that worksheet's
            // workbook. A double-click in another open workbook returns here.
            if (!Workbook.Equals(e.Target.Worksheet.Workbook))
            {
                return;
            }

            EventHandler<CancelRangeEventArgs> handler;

            lock (this)
            {
                handler = this.PrivateSheetBeforeDoubleClick;
            }

            if (handler != null)
            {
                Logger.CommonLogger.LogVerbose("Raising SheetBeforeDoubleClick event for {0}.", e.Target);
                // The original args object is passed on rather than a copy, so a cancel decision
                // made by a subscriber lands in the object the application handler received.
                handler(Workbook, e);
            }
        }

        private void HandleSheetBeforeRightClick(Object sender, RangeEventArgs e)
        {
            if (!Workbook.Equals(e.Target.Worksheet.Workbook))
            {
                return;
            }

            EventHandler<RangeEventArgs> handler;

            lock (this)
            {
                handler = this.PrivateSheetBeforeRightClick;
            }

            if (handler != null)
            {
                Logger.CommonLogger.LogVerbose("Raising SheetBeforeRightClick event for {0}.", e.Target);
                handler(Workbook, e);
            }
        }

        private void HandleSheetChanged(Object sender, RangeEventArgs e)
        {
            // Because the hook is application-wide, a change in any open workbook reaches this
            // handler. Only changes in this workbook go further.
            if (!Workbook.Equals(e.Target.Worksheet.Workbook))
            {
                return;
            }

            EventHandler<RangeEventArgs> handler;

            lock (this)
            {
                handler = PrivateSheetChanged;
            }

            if (handler != null)
            {
                Logger.CommonLogger.LogVerbose("Raising SheetChanged event for {0}.", e.Target);
                // Subscribers get this ExcelWorkbook as sender and the application's
                // RangeEventArgs unchanged.
                handler(Workbook, e);
            }
        }

        private void HandleSheetDeactivated(Object sender, SheetEventArgs e)
        {
            if ((e.Worksheet == null) || (!Workbook.Equals(e.Worksheet.Workbook)))
            {
                return;
            }

            EventHandler<WorksheetEventArgs> handler;

            lock (this)
            {
                handler = this.PrivateSheetDeactivated;
            }

            if (handler != null)
            {
                // As in HandleSheetActivated, the arguments are rebuilt as WorksheetEventArgs and
                // the sender is this workbook.
                WorksheetEventArgs args = new WorksheetEventArgs(e.Worksheet);
                Logger.CommonLogger.LogVerbose("Raising SheetDeactivated event for {0}.", e.Worksheet);
                handler(Workbook, args);
            }
        }

        private void HandleSheetSelectionChanged(Object sender, RangeEventArgs e)
        {
            if (!Workbook.Equals(e.Target.Worksheet.Workbook))
            {
                return;
            }

            EventHandler<RangeEventArgs> handler;

            lock (this)
            {
                handler = this.PrivateSheetSelectionChanged;
            }

            if (handler != null)
            {
                Logger.CommonLogger.LogVerbose("Raising SheetSelectionChanged event for {0}.", e.Target);
                handler(Workbook, e);
            }
        }

        private void HandleActivated(Object sender, WorkbookEventArgs e)
        {
            // Workbook-level events carry the affected workbook directly, so the test compares it
            // with this wrapper through Equals. With two workbooks open, activating the other one
            // returns here.
            if (!Workbook.Equals(e.Workbook))
            {
                return;
            }

            EventHandler<WorkbookEventArgs> handler;

            lock (this)
            {
                handler = PrivateActivated;
            }

            if (handler != null)
            {
                Logger.CommonLogger.LogVerbose("Raising Activated event for {0}.", e.Workbook);
                handler(Workbook, e);
            }
        }

        private void HandleBeforeClose(Object sender, CancelWorkbookEventArgs e)
        {
            if (!Workbook.Equals(e.Workbook))
            {
                return;
            }

            EventHandler<CancelWorkbookEventArgs> handler;

            lock (this)
            {
                handler = PrivateBeforeClose;
            }

            if (handler != null)
            {
                Logger.CommonLogger.LogVerbose("Raising BeforeClose event for {0}.", e.Workbook);
                // The same CancelWorkbookEventArgs instance is passed through, so a cancel set by
                // a subscriber is visible to the code that raised the application event.
                handler(Workbook, e);
            }
        }

        private void HandleBeforeSave(Object sender, CancelWorkbookEventArgs e)
        {
            if (!Workbook.Equals(e.Workbook))
            {
                return;
            }

            EventHandler<CancelWorkbookEventArgs> handler;

            lock (this)
            {
                handler = PrivateBeforeSave;
            }

            if (handler != null)
            {
                // The verbose log entry is written before any subscriber runs, so it is recorded
                // even if a handler throws.
                Logger.CommonLogger.LogVerbose("Raising BeforeSave event for {0}.", e.Workbook);
                handler(Workbook, e);
            }
        }

        private void HandleDeactivated(Object sender, WorkbookEventArgs e)
        {
            if (!Workbook.Equals(e.Workbook))
            {
                return;
            }

            EventHandler<WorkbookEventArgs> handler;

            lock (this)
            {
                handler = PrivateDeactivated;
            }

            if (handler != null)
            {
                Logger.CommonLogger.LogVerbose("Raising Deactivated event for {0}.", e.Workbook);
                handler(Workbook, e);
            }
        }

        private void HandleOpened(Object sender, WorkbookEventArgs e)
        {
            // Opened notifications for other workbooks are ignored, as with every other
            // workbook-level event here.
            if (!Workbook.Equals(e.Workbook))
            {
                return;
            }

            EventHandler<WorkbookEventArgs> handler;

            lock (this)
            {
                handler = PrivateOpened;
            }

            if (handler != null)
            {
                Logger.CommonLogger.LogVerbose("Raising Opened event for {0}.", e.Workbook);
                handler(Workbook, e);
            }
        }

        /// <summary>
        /// Represents the Vsto Shutdown event handler.
        /// </summary>
        private void HandleVstoShutdown(Object sender, EventArgs e)
        {
            // No workbook filter is needed, because this handler is hooked only to this workbook's
            // own VSTO Shutdown event. The sender and plain EventArgs from VSTO are not passed on.
            EventHandler<WorkbookEventArgs> handler;

            lock (this)
            {
                handler = PrivateVstoShutdown;
            }

            // Returns early when every subscriber has left between the event firing and the
            // snapshot.
            if (handler == null)
            {
                return;
            }

            // The call, including building a WorkbookEventArgs around this wrapper, runs inside
            // SafeExcelEventHandler.Invoke instead of directly as in the other handlers.
            SafeExcelEventHandler.Invoke(() =>
            {
                handler(Workbook, new WorkbookEventArgs(Workbook));
            });
        }
    }
}
