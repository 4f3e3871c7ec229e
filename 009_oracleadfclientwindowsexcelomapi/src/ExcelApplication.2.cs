using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Marshal = System.Runtime.InteropServices.Marshal;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using Microsoft.Win32;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.common.win32;
using oracle.adf.client.windows.excel.om.api.cache;
using oracle.adf.client.windows.excel.om.api.threading;
using Application = Microsoft.Office.Interop.Excel.Application;


namespace oracle.adf.client.windows.excel.om.api
{
    /// <summary>
    /// Wrapper for <see>Microsoft.Office.Interop.Excel.Application</see> object.
    /// This class is thread-safe (required for <see cref="InvokeForWorksheetInBackground"/> and other methods).
    /// </summary>
    public sealed class ExcelApplication : ExcelInteropWrapper
    {
        private const double CompactMemoryDuration = 5.01; // in minutes
        private static DateTime s_nextCompactMemoryTime = DateTime.Now.AddMinutes(CompactMemoryDuration);

        private const int VBA_E_IGNORE = unchecked((int)0x800AC472);

        /// <summary>
        /// The interop Application object for the ExcelApplication instance.
        /// Do not use this unless there is no other way to do it with this object model.
        /// </summary>
        internal Application InteropApplication { get; private set; }

        /// <summary>
        /// Gets or sets the Excel.EnableEvents property.
        /// </summary>
        public bool EnableEvents
        {
            get { return InteropApplication.EnableEvents; }
            set
            {
                Logger.CommonLogger.LogVerbose(value ? "Enabling Excel Events" : "Disabling Excel Events");
                SafeRCWHandler.InvokeWhileBusy(() => InteropApplication.EnableEvents = value);
                InteropCachingDisabled = value;
            }
        }

        private bool m_interopCachingDisabled = true;

        internal bool InteropCachingDisabled
        {
            get { return m_interopCachingDisabled; }
            private set
            {
                if (m_interopCachingDisabled == value) return;
                m_interopCachingDisabled = value;
                if (m_interopCachingDisabled)
                {
                    InvalidateCachedInfo();
                }
            }
        }

        private WorksheetThreadHelper m_threadHelper;
        private readonly object m_threadLock = new object();
        private ManualResetEvent m_idle = new ManualResetEvent(true);

        ExcelApplication(Application app)
        {
            Logger.CommonLogger.LogVerbose("Created new ExcelApplication");
            InteropApplication = app;

            WorksheetThreadDone = new EventWaitHandle(true, EventResetMode.ManualReset,
                "oracle.adf.client.windows.excel.om.api.ExcelApplication.BackgroundThreadDone");
            MapWorkbooks = new Dictionary<Workbook, WeakReference>();
            MapWorksheets = new Dictionary<Worksheet, WeakReference>();

            Events = new ExcelApplicationEvents(this); //must be last line created in ExcelApplication

            Window = new ExcelApplicationWindow(this);

            ResetParentWindow();
        }

        private ExcelApplication(Application app, Microsoft.Office.Tools.Excel.ApplicationFactory applicationFactory,
            Microsoft.Office.Tools.CustomTaskPaneCollection taskPaneCollection)
            : this(app)
        {
            VstoFactory = applicationFactory;
            if (taskPaneCollection != null)
            {
                TaskPanes = new OfficeTaskPaneCollection(taskPaneCollection);
            }
        }

        public OfficeTaskPaneCollection TaskPanes { get; private set; }

        private static readonly object NA = Type.Missing;

        internal override ExcelInteropCache CreateCachedInfo()
        {
            return new ExcelApplicationCache(this);
        }


        private ExcelApplicationCache ApplicationCache

            => CachedInfo as ExcelApplicationCache;

        public ExcelWorkbook ActiveWorkbook
        {
            get
            {
                ExcelWorkbook workbook = null;
                SafeRCWHandler.CreateRCW(() =>
                {
                    Workbook wb = InteropApplication.ActiveWorkbook;
                    workbook = wb != null ? GetWorkbook(wb) : null;
                });
                return workbook;
            }
        }


        public ExcelWorksheet ActiveSheet
        {
            get
            {
                ExcelWorksheet worksheet = null;
                SafeRCWHandler.CreateRCW(() =>
                {
                    Worksheet ws = InteropApplication.ActiveSheet as Worksheet;
                    worksheet = ws != null ? GetWorksheet(null, ws) : null;
                });
                return worksheet;
            }
        }

        /// <summary>
        /// Return collection of Office COM add-ins.
        /// </summary>
        public OfficeComAddinCollection ComAddins
        {
            get { return new OfficeComAddinCollection(InteropApplication.COMAddIns); }
        }

        internal string ListSeparator
        {
            get { return ApplicationCache.ListSeparator; }
        }

        public ExcelRange GetActiveCell()
        {
            ExcelRange cell = null;
            SafeRCWHandler.CreateRCW(() =>
            {
                Range r = InteropApplication.ActiveCell;
                cell = r != null ? new ExcelRange(r) : null;
            });
            return cell;
        }

        public bool ScreenUpdating
        {
            get { return ApplicationCache.InteropScreenUpdating; }
            set
            {
                Logger.CommonLogger.LogVerbose(value ? "Enabling Excel ScreenUpdating" : "Disabling Excel ScreenUpdating");
                ApplicationCache.InteropScreenUpdating = value;
            }
        }

        public string Name
        {
            get { return InteropApplication.Name; }
        }

        public string Version
        {
            get { return InteropApplication.Version; }
        }

        public ExcelRange Selection
        {
            get
            {
                ExcelRange range = null;
                SafeRCWHandler.CreateRCW(() =>
                {
                    Range r = InteropApplication.Selection as Range;
                    range = r != null ? new ExcelRange(r) : null;
                });
                return range;
            }
        }

        public bool IsVBOMAccessEnabled
        {
            get
            {
                string rootKeyName = @"SOFTWARE\Microsoft\Office\" + Version + @"\Excel\Security";
                object value = RegistryUtils.GetRegistryValue(Registry.LocalMachine, rootKeyName, "AccessVBOM");
                if (value != null)
                {
                    return ((int)value == 1);
                }

                value = RegistryUtils.GetCurrentUserRegistryValue(@"software\policies\microsoft\office\" + Version + @"\excel\security", "accessvbom");
                if (value != null)
                {
                    return ((int)value == 1);
                }

                value = RegistryUtils.GetCurrentUserRegistryValue(@"Software\Microsoft\Office\" + Version + @"\Excel\Security", "AccessVBOM");
                return (value != null) && ((int)value == 1);
            }
        }

        public bool IsBackgroundThreadRunning
        {
            get { return WorksheetThreadHelper != null; }
        }

        private Dictionary<Worksheet, WeakReference> MapWorksheets { get; set; }
        private Dictionary<Workbook, WeakReference> MapWorkbooks { get; set; }
        private Workbooks InteropWorkbooks
        {
            get { return InteropApplication.Workbooks; }
        }

        private bool ReleaseInteropObjectsInEndEvent { get; set; }
        private bool NeedsGC { get; set; }

        #region Instance management and static methods

        /// <summary>
        /// The singleton Excel Application instance for this AddIn
        /// </summary>
        public static ExcelApplication Instance { get; private set; }

        /// <summary>
        /// Creates a new <see cref="ExcelApplication"/> object from a <see cref="Application"/>
        /// via a singleton pattern.
        /// </summary>
        /// <param name="interopApp">Wrapped interop object of the Excel instance.</param>
        public static void CreateInstance(Application interopApp, Microsoft.Office.Tools.Excel.ApplicationFactory applicationFactory,
            Microsoft.Office.Tools.CustomTaskPaneCollection taskPaneCollection)
        {
            if (interopApp == null) throw new ArgumentNullException(nameof(interopApp));

            MainThreadHelper.SetMainThread();
            Instance = new ExcelApplication(interopApp, applicationFactory, taskPaneCollection);
            Instance.InteropCachingDisabled = interopApp.EnableEvents;
        }

        /// <summary>
        /// Releases the instance.
        /// </summary>
        private static void ReleaseInstance()
        {
            Logger.CommonLogger.LogVerbose("Releasing ExcelApplication instance");
            Instance = null;
            ParentWindow.ReleaseInstance();
        }

        /// <summary>
        /// Creates a headless Excel instance (not visible and not in the main thread)
        /// </summary>
        /// <param name="eventsEnabled">true to enable Excel events</param>
        public static void CreateHeadlessInstance(bool eventsEnabled)
        {
            Logger.CommonLogger.LogVerbose("Creating new 'headless' Excel Application with EnableEvents={0}", eventsEnabled);
            var interopApp = new Application { DisplayAlerts = false, Visible = false, EnableEvents = eventsEnabled };
            Instance = new ExcelApplication(interopApp);
            Instance.InteropCachingDisabled = interopApp.EnableEvents;
        }

        /// <summary>
        /// Shut down and quit Excel Application.
        /// </summary>
        public static void QuitInstance()
        {
            Process process = null;
            var application = Instance;
            if (application != null)
            {
                try
                {
                    application.MapWorkbooks.Clear();
                    application.MapWorksheets.Clear();
                    process = application.GetProcess();
                    application.Quit();
                }
                finally
                {
                    ReleaseInstance();
                    application = null;
                }
            }
            PerformGC();
            if (process != null)
            {
                if (process.WaitForExit(30000))
                {
                    Logger.CommonLogger.LogVerbose("excel process ({0}) exited", process.Id);
                }
                else
                {
                    Logger.CommonLogger.LogVerbose("excel process ({0}) still running", process.Id);
                    throw new NotSupportedException("excel process did not shutdown");
                }
            }
        }

        #endregion


        public static bool IsErrorValue(object val) => val as int? != null;

        /// <summary>
        /// Gets the ExcelRange of the current Selection, or just the ActiveCell if there is no range selection.
        /// </summary>
        public ExcelRange GetActiveRange()
        {
            ExcelRange range = null;
            SafeRCWHandler.CreateRCW(() => range = DoGetActiveRange());
            return range;
        }

        private ExcelRange DoGetActiveRange()
        {
            Range ac = InteropApplication.ActiveCell;
            if (ac == null) return null;
            var selection = InteropApplication.Selection as Range;
            if (selection == null)
            {
                selection = ac;
            }
            return new ExcelRange(selection);
        }

        /// <summary>
        /// Invokes the action while the Excel mouse pointer shows the wait cursor.
        /// </summary>
        /// <param name="action">The action to invoke in the wait cursor</param>
        public void InvokeWithWaitPointer(Action action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));

            XlMousePointer originalPointer = MousePointerPrivate;
            try
            {
                if (originalPointer != XlMousePointer.xlWait)
                {
                    MousePointerPrivate = XlMousePointer.xlWait;
                }
                action();
            }
            finally
            {
                if (originalPointer != XlMousePointer.xlWait)
                {
                    MousePointerPrivate = originalPointer;
                }
            }
        }

        /// <summary>
        /// The Excel mouse pointer.
        /// </summary>
        public ExcelMousePointer MousePointer
        {
            get { return (ExcelMousePointer)MousePointerPrivate; }
            set { MousePointerPrivate = (XlMousePointer)value; }
        }

        private XlMousePointer MousePointerPrivate
        {
            get { return InteropApplication.Cursor; }
            set
            {
                Logger.CommonLogger.LogVerbose("Setting mouse pointer to {0}", value);
                InteropApplication.Cursor = value;
            }
        }

        /// <summary>
        /// Execute Action with Excel.ScreenUpdating=false.
        /// If ScreenUpdating property of Excel is true, it will be set to false before Action.Invoke and set back to true after.
        /// ScreenUpdating restore to true in finally exception handling block.
        /// Outside the main thread the action is invoked directly.
        /// </summary>
        public void InvokeWithNoScreenUpdating(Action action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));

            if (!MainThreadHelper.IsInMainThread)
            {
                action();
                return;
            }

            bool screenUpdating = ScreenUpdating;
            try
            {
                if (screenUpdating)
                {
                    ScreenUpdating = false;
                }
                action();
            }
            finally
            {
                if (screenUpdating)
                {
                    ScreenUpdating = true;
                }
            }
        }

        /// <summary>
        /// Execute Action with Excel.DisplayAlerts=false.
        /// If DisplayAlerts property of Excel is true, it will be set to false before Action.Invoke and set back to true after.
        /// DisplayAlerts restore to true in the finally block.
        /// </summary>
        public void InvokeWithNoDisplayAlerts(Action action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));

            bool originalDisplayAlert = InteropApplication.DisplayAlerts;
            try
            {
                if (originalDisplayAlert)
                {
                    Logger.CommonLogger.LogVerbose("Disabling Excel DisplayAlerts");
                    InteropApplication.DisplayAlerts = false;
                }
                action();
            }
            finally
            {
                if (originalDisplayAlert)
                {
                    Logger.CommonLogger.LogVerbose("Enabling Excel DisplayAlerts");
                    InteropApplication.DisplayAlerts = true;
                }
            }
        }

        /// <summary>Gets the UI-language version of Excel.</summary>
        /// <returns>An integer representing a language ID, as indicated in the various locale ID (LCID) tables.</returns>
        public int GetUILanguageId()
        {
            return InteropApplication.LanguageSettings[MsoAppLanguageID.msoLanguageIDUI];
        }

        /// <summary>Gets the installation language of Excel.</summary>
        /// <returns>An integer representing a language ID, as indicated in the various locale ID (LCID) tables.</returns>
        public int GetInstallLanguageId()
        {
            return InteropApplication.LanguageSettings[MsoAppLanguageID.msoLanguageIDInstall];
        }

        /// <summary>Gets the online Help language of Excel.</summary>
        /// <returns>An integer representing a language ID, as indicated in the various locale ID (LCID) tables.</returns>
        public int GetHelpLanguageId()
        {
            return InteropApplication.LanguageSettings[MsoAppLanguageID.msoLanguageIDHelp];
        }

        /// <summary>
        /// Perform simple check to see if Excel is in edit mode.
        /// If the New menu item(s) is/are disabled the sheet is most likely in Edit mode.
        /// </summary>
        public bool IsEditMode()
        {
            if (ActiveWorkbook == null) return false;

            CommandBar cmdBar = InteropApplication.CommandBars["Worksheet Menu Bar"];
            if (cmdBar == null)
            {
                Logger.CommonLogger.LogVerbose("did not locate cmdBar");
                return false;
            }
            CommandBarControl fileNewMenu = cmdBar.FindControl(Type: MsoControlType.msoControlButton, Id: 18, Recursive: true);
            if (fileNewMenu == null)
            {
                Logger.CommonLogger.LogVerbose("did not locate fileNewMenu");
                return false;
            }
            return !fileNewMenu.Enabled;
        }

        /// <summary>
        /// Open workbook specified by workbookPath in Excel.
        /// </summary>
        /// <param name="workbookPath">Path of workbook to open.</param>
        /// <param name="disableAutomationSecurity">skip Office macro security checks</param>
        /// <returns>Return value of Excel.Workbooks.Open interop method.</returns>
        public ExcelWorkbook OpenWorkbook(string workbookPath, bool disableAutomationSecurity)
        {
            ExcelWorkbook workbook = null;
            SafeRCWHandler.CreateRCW(() => workbook = DoOpenWorkbook(workbookPath, disableAutomationSecurity));
            return workbook;
        }

        private ExcelWorkbook DoOpenWorkbook(string workbookPath, bool disableAutomationSecurity)
        {
            if (workbookPath == null) throw new ArgumentNullException(nameof(workbookPath));

            var aSec = MsoAutomationSecurity.msoAutomationSecurityLow;
            try
            {
                if (disableAutomationSecurity)
                {
                    Logger.CommonLogger.LogVerbose("Setting AutomationSecurity to msoAutomationSecurityForceDisable");
                    aSec = InteropApplication.AutomationSecurity;
                    InteropApplication.AutomationSecurity = MsoAutomationSecurity.msoAutomationSecurityForceDisable;
                }

                Logger.CommonLogger.LogVerbose("Opening workbook: {0}", workbookPath);
                Workbook wb = InteropWorkbooks.Open(workbookPath, NA, NA, NA, NA, NA, NA, NA, NA, NA, NA, NA, NA, NA, NA);
                return GetWorkbook(wb);
            }
            finally
            {
                if (disableAutomationSecurity)
                {
                    Logger.CommonLogger.LogVerbose("Restoring previous AutomationSecurity setting: {0}", aSec);
                    InteropApplication.AutomationSecurity = aSec;
                }
            }
        }

        /// <summary>
        /// Gets array of Workbooks from Excel.Application.Workbooks. The Workbooks array may be empty if there
        /// are no open workbooks; otherwise it contains the open ExcelWorkbook object(s).
        /// </summary>
        public ExcelWorkbook[] GetWorkbooks()
        {
            ExcelWorkbook[] workbooks = null;
            SafeRCWHandler.CreateRCW(() => workbooks = DoGetWorkbooks());
            return workbooks;
        }
        

        private ExcelWorkbook[] DoGetWorkbooks()
        {
            Workbooks wbs = InteropWorkbooks;
            int count = wbs.Count;
            var wbsArray = new ExcelWorkbook[count];

            ExcelWorkbook lastWb = LastWorkbook;
            if (count == 0)
            {
                LastWorkbook = null;
            }

            bool foundWb = false;

            for (int i = 0; i < count; i++)
            {
                Workbook interopWorkbook = wbs[i + 1];
                LastWorkbook = null;
                var workbook = GetWorkbook(interopWorkbook);
                wbsArray[i] = workbook;

                if (!foundWb && workbook.Equals(lastWb))
                {
                    foundWb = true;
                }
            }
            // restore LastWorkbook or compact memory
            if (lastWb != null)
            {
                if (foundWb)
                {
                    LastWorkbook = lastWb;
                }
                else
                {
                    lastWb = null;
                    CompactInteropMemory();
                }
            }

            return wbsArray;
        }

        /// <summary>
        /// Undo the last action in Excel.
        /// </summary>
        public void Undo()
        {
            InteropApplication.Undo();
        }

        /// <summary>
        /// Run macro by name.
        /// </summary>
        /// <param name="macro">Name of macro to run</param>
        /// <returns>Return value (if any) of macro.</returns>
        public object Run(string macro)
        {
            Logger.CommonLogger.LogVerbose("Attempting to run macro: {0}", macro);
            object retVal = InteropApplication.Run(macro);
            Logger.CommonLogger.LogVerbose("Macro run complete. Return value: {0}", retVal);
            return retVal;
        }

        /// <summary>
        /// Open new, empty workbook in Excel.
        /// </summary>
        /// <returns>Return value of Excel.Workbooks.Add interop method.</returns>
        public ExcelWorkbook OpenNewWorkbook()
        {
            ExcelWorkbook workbook = null;
            SafeRCWHandler.CreateRCW(() =>
            {
                Workbooks wbs = InteropWorkbooks;
                workbook = GetWorkbook(wbs.Add(NA));
            });
            return workbook;
        }

        /// <summary>
        /// Return union of ranges in listRanges.
        /// </summary>
        /// <param name="listRanges">List of ranges to union.</param>
        /// <returns>Union of listRanges.</returns>
        public static ExcelRange Union(List<ExcelRange> listRanges)
        {
            if (listRanges == null || listRanges.Count == 0) throw new ArgumentNullException(nameof(listRanges));

            ExcelRange range = null;
            SafeRCWHandler.CreateRCW(() => range = InteropRangeUtils.Union(listRanges));
            return range;
        }

        /// <summary>
        /// Evaluate formula and store value of evaluation in object result if evaluation is successfull.
        /// </summary>
        /// <param name="formula">String representing Excel formula to evaluate. It must use the same language as Excel, e.g., cells must be in the Excel cells format.</param>
        /// <param name="result">If formula evaluation was successfull, result will be assigned return value from Excel. Otherwise, it will be assigned null.</param>
        /// <returns>Return true if formula was evaluated successfully otherwise returns false.</returns>
        public bool TryEvaluateFormula(string formula, out object result)
        {
            bool retVal = false;
            object tempResult = null;
            SafeRCWHandler.CreateRCW(() => retVal = DoTryEvaluateFormula(formula, out tempResult));
            result = tempResult;
            return retVal;
        }

        private bool DoTryEvaluateFormula(string formula, out object result)
        {
            try
            {
                result = InteropApplication.Evaluate(formula);
                if (IsErrorValue(result))
                {
                    Logger.CommonLogger.LogVerbose("Formula evaluation failed. Result code: {0}", result);
                    result = null;
                    return false;
                }
                Range r = result as Range;
                if (r != null)
                {
                    result = new ExcelRange(r);
                }
                return true;
            }
            catch (COMException comx)
            {
                Logger.CommonLogger.LogVerbose("Formula evaluation failed. COMException: {0}", comx.Message);
                result = null;
                return false;
            }
        }

        /// <summary>
        /// Requests that unreferenced interop objects be released when the current event ends.
        /// </summary>
        public void ReleaseInteropObjects() => ReleaseInteropObjectsInEndEvent = true;

        /// <summary>
        /// Gets the visible range of the first Excel window.
        /// </summary>
        public ExcelRange GetVisibleRange()
        {
            return new ExcelRange(InteropApplication.Windows[1].VisibleRange);
        }

        /// <summary>
        /// Selects the given range, optionally scrolling it into view.
        /// </summary>
        public void Goto(ExcelRange excelRange, bool scroll)
        {
            Logger.CommonLogger.LogVerbose("Excel.Goto {0}, Scroll: {1}", excelRange, scroll);
            InteropApplication.Goto(excelRange.InteropRange, scroll);
        }

        /// <summary>
        /// Compacts interop memory when the compact interval has elapsed (main thread only) and performs
        /// a garbage collection; forceGC forces the garbage collection.
        /// </summary>
        public void CompactMemory(bool forceGC)
        {
            bool compactInteropMemory = MainThreadHelper.IsInMainThread && DateTime.Now.CompareTo(s_nextCompactMemoryTime) > 0;
            if (Logger.CommonLogger.IsVerbose)
            {
                long totalMemory = GC.GetTotalMemory(false);
                Logger.CommonLogger.LogVerbose(
                    "entry - total memory: {0} next compact time: {1} forceGC: {2} compactInteropMemory: {3}",
                    totalMemory, s_nextCompactMemoryTime.ToLongTimeString(), forceGC, compactInteropMemory);
            }

            if (!compactInteropMemory && !forceGC)
            {
                Logger.CommonLogger.LogVerbose(
                    "exiting: time not elapsed and forceGC = false (workbooks: {0}, worksheets: {1}, ranges: {2})",
                    ExcelWorkbook.GlobalCount ,ExcelWorksheet.GlobalCount, ExcelRange.GlobalCount);
                return;
            }

            Logger.CommonLogger.LogVerbose("before GC/compact - workbooks: {0}, worksheets: {1}, ranges: {2}",
                ExcelWorkbook.GlobalCount, ExcelWorksheet.GlobalCount, ExcelRange.GlobalCount);

            if (compactInteropMemory)
            {
                // this tries to collect interop objects that are no longer referenced.
                CompactInteropMemory();
            }
            PerformGC();

            if (compactInteropMemory)
            {
                // Start the time again.
                s_nextCompactMemoryTime = DateTime.Now.AddMinutes(CompactMemoryDuration);
            }
            if (Logger.CommonLogger.IsVerbose)
            {
                long totalMemory = GC.GetTotalMemory(false);
                Logger.CommonLogger.LogVerbose("exiting after GC/compact - total memory: {0} next compact time: {1}", 
                    totalMemory, s_nextCompactMemoryTime.ToLongTimeString());
                Logger.CommonLogger.LogVerbose(
                    "after GC/compact - workbooks: {0}, worksheets: {1}, ranges: {2}",
                    ExcelWorkbook.GlobalCount, ExcelWorksheet.GlobalCount, ExcelRange.GlobalCount);
            }
        }

        private sealed class ExcelApplicationWindow : IWin32Window
        {
            private readonly ExcelApplication m_app;

            public ExcelApplicationWindow(ExcelApplication app)
            {
                m_app = app;
            }

            public IntPtr Handle => new IntPtr(m_app.InteropApplication.Hwnd);
        }

        public IWin32Window Window { get; }

        public void ResetParentWindow() => ParentWindow.SetWindow(new IntPtr(InteropApplication.Hwnd));

        public string GetSaveAsFilter(string preferredExtension)
        {
            Microsoft.Office.Core.FileDialog fileDialog = InteropApplication.get_FileDialog(MsoFileDialogType.msoFileDialogSaveAs);
            if (fileDialog != null && fileDialog.Filters != null)
            {
                int filterCount = fileDialog.Filters.Count;
                string extensionToSearch = "*" + preferredExtension;
                for (int i = 1; i <= filterCount; i++)
                {
                    FileDialogFilter filter = fileDialog.Filters.Item(i);
                    var filterExtensions = new List<string>(filter.Extensions.Split(new[] { ";", ",", " " }, StringSplitOptions.RemoveEmptyEntries));
                    if (filterExtensions.Contains(extensionToSearch))
                    {
                        return string.Format("{0} ({1})|{2}", filter.Description, filter.Extensions, filter.Extensions);
                    }
                }
            }
            return null;
        }

        [Conditional("DEBUG"), System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public void AddExcelProperties(Action<string, string> AddProperty)
        {
            string key = "XlApplicationInternational.xlNonEnglishFunctions*";
            object value = InteropApplication.get_International(XlApplicationInternational.xlNonEnglishFunctions);
            AddProperty(key, value.ToString());
        }

        #region Excel Inteam merge

        internal ExcelWorksheet GetWorksheet(ExcelWorkbook workbook, Worksheet interopWorksheet)
        {
            if (interopWorksheet == null) throw new ArgumentNullException(nameof(interopWorksheet));

            ExcelWorksheet excelWs;
            WeakReference wsWeakRef;
            if (MapWorksheets.TryGetValue(interopWorksheet, out wsWeakRef))
            {
                excelWs = wsWeakRef.Target as ExcelWorksheet;
                if (excelWs == null)
                {
                    Logger.CommonLogger.LogVerbose("WeakReference.Target is null");
                    excelWs = new ExcelWorksheet(this, workbook, interopWorksheet);
                    wsWeakRef.Target = excelWs;
                }
            }
            else
            {
                excelWs = new ExcelWorksheet(this, workbook, interopWorksheet);
                MapWorksheets.Add(interopWorksheet, new WeakReference(excelWs));
            }
            return excelWs;
        }

        internal ExcelWorkbook GetWorkbook(Workbook interopWorkbook)
        {
            if (interopWorkbook == null) return null;

            bool performCompactMemory = false;
            if (LastWorkbook != null)
            {
                if(LastWorkbook.InteropWorkbook == interopWorkbook)
                {
                    return LastWorkbook;
                }
                LastWorkbook = null;
                performCompactMemory = true;
            }

            ExcelWorkbook wb;
            WeakReference wbWeakRef;
            if (MapWorkbooks.TryGetValue(interopWorkbook, out wbWeakRef))
            {
                wb = wbWeakRef.Target as ExcelWorkbook;
                if (wb == null)
                {
                    Logger.CommonLogger.LogVerbose("WeakReference.Target is null");
                    wb = new ExcelWorkbook(this, interopWorkbook);
                    wbWeakRef.Target = wb;
                }
            }
            else
            {
                wb = new ExcelWorkbook(this, interopWorkbook);
                MapWorkbooks.Add(interopWorkbook, new WeakReference(wb));
            }
            if (performCompactMemory)
            {
                CompactInteropMemory();
            }

            LastWorkbook = wb;

            return wb;
        }

        /// <summary>
        /// Invoke the actions in invokeAction and doneAction in a separate thread
        /// </summary>
        /// <param name="worksheet">The ExcelWorksheet to invoke the actions under</param>
        /// <param name="invokeAction">the action to invoke in background</param>
        /// <param name="doneAction">the action to invoke after the background action is complete</param>
        internal void InvokeForWorksheetInBackground(ExcelWorksheet worksheet, Action invokeAction,
            ExcelWorksheet.BackgroundInvokeDone doneAction)
        {
            if (IsBackgroundThreadRunning)
            {
                WorksheetThreadDone.WaitOne();
            }
            WorksheetThreadDone.Reset();
            WorksheetThreadHelper = new WorksheetThreadHelper(worksheet);
            WorksheetThreadHelper.InvokeInBackground(invokeAction, doneAction);
        }

        internal EventWaitHandle WorksheetThreadDone { get; private set; }

        internal WorksheetThreadHelper WorksheetThreadHelper
        {
            get
            {
                lock (m_threadLock)
                {
                    return m_threadHelper;
                }
            }
            set
            {
                lock (m_threadLock)
                {
                    if (m_threadHelper != null)
                    {
                        m_threadHelper.Dispose();
                    }
                    m_threadHelper = value;
                }
            }
        }

        internal void RestoreActiveWorksheet(object prevActiveSheet)
        {
            if (prevActiveSheet == null) return;

            // only re-activate the previous sheet if the active sheet has changed
            object currActiveSheet = null;
            SafeRCWHandler.CreateRCW(() => currActiveSheet = InteropApplication.ActiveSheet);
            if (currActiveSheet == prevActiveSheet) return;

            _Worksheet workSheet = prevActiveSheet as Worksheet;
            if (workSheet != null)
            {
                SafeRCWHandler.InvokeWhileBusy(workSheet.Activate);
                return;
            }

            var chartSheet = prevActiveSheet as _Chart;
            if (chartSheet != null)
            {
                SafeRCWHandler.InvokeWhileBusy(chartSheet.Activate);
            }
        }

        private ExcelWorkbook LastWorkbook { get; set; }

        internal void CompactInteropMemory()
        {
            if (!MainThreadHelper.IsInMainThread) return;

            HashSet<ExcelWorkbook> setClosedWorkbooks = ReleaseUnreferencedWorkbooks();
            if (LastWorkbook != null && setClosedWorkbooks.Contains(LastWorkbook))
            {
                LastWorkbook = null;
            }
            ReleaseInvalidWorksheets(setClosedWorkbooks);
            ReleaseClosedWorkbooks(setClosedWorkbooks);

            NeedsGC |= (setClosedWorkbooks.Count > 0);
            setClosedWorkbooks = null;

            if (NeedsGC)
            {
                NeedsGC = false;
                PerformGC();
            }
        }

        private static void ReleaseClosedWorkbooks(HashSet<ExcelWorkbook> setClosedWorkbooks)
        {
            if (setClosedWorkbooks.Count == 0) return;

            var excelWbs = setClosedWorkbooks.GetEnumerator();
            while (excelWbs.MoveNext())
            {
                excelWbs.Current.UnhookEvents();
            }
        }

        private void ReleaseInvalidWorksheets(HashSet<ExcelWorkbook> setClosedWorkbooks)
        {
            bool needGC = true;

            if (MapWorksheets.Count == 0) return;

            var kvWsEnum = MapWorksheets.GetEnumerator();
            var toRemoveMapWs = new List<Worksheet>();
            while (kvWsEnum.MoveNext())
            {
                KeyValuePair<Worksheet, WeakReference> kvPair = kvWsEnum.Current;
                Worksheet interopWs = kvPair.Key;
                var wsWeakRef = kvPair.Value;
                var ws = wsWeakRef.Target as ExcelWorksheet;
                if (ws != null)
                {
                    if (setClosedWorkbooks.Contains(ws.Workbook))
                    {
                        toRemoveMapWs.Add(interopWs);
                        ws.UnhookEvents();
                    }
                }
                else
                {
                    toRemoveMapWs.Add(interopWs);
                }
            }
            foreach (Worksheet interopWs in toRemoveMapWs)
            {
                MapWorksheets.Remove(interopWs);
            }
            if (toRemoveMapWs.Count > 0)
            {
                NeedsGC |= needGC;
                Logger.CommonLogger.LogVerbose("{0} interop worksheets released; {1} interop worksheets still referenced",
                                               toRemoveMapWs.Count, MapWorksheets.Count);
            }
        }

        private HashSet<Workbook> GetCurrentInteropWorkbooks()
        {

            Workbooks interopWbs = InteropWorkbooks;
            int count = interopWbs.Count;
            var setInteropWbs = new HashSet<Workbook>();
            for (int i = 1; i <= count; i++)
            {
                Workbook wb = interopWbs[i];
                setInteropWbs.Add(wb);
            }
            return setInteropWbs;
        }

        /// <summary>
        /// Removes map entries whose ExcelWorkbook has no managed references, and collects the referenced
        /// workbooks whose interop workbook is no longer in the Excel Workbooks collection.
        /// </summary>
        /// <returns>The set of closed workbooks.</returns>
        private HashSet<ExcelWorkbook> ReleaseUnreferencedWorkbooks()
        {
            bool needGC = true;
            var setClosedWorkbooks = new HashSet<ExcelWorkbook>();
            if (MapWorkbooks.Count == 0) return setClosedWorkbooks;

            HashSet<Workbook> setInteropWbs = GetCurrentInteropWorkbooks();

            var kvWbEnum = MapWorkbooks.GetEnumerator();
            var toRemoveMapWb = new List<Workbook>();
            while (kvWbEnum.MoveNext())
            {
                KeyValuePair<Workbook, WeakReference> kvPair = kvWbEnum.Current;
                Workbook interopWb = kvPair.Key;
                var wbWeakRef = kvPair.Value;
                var wb = wbWeakRef.Target as ExcelWorkbook;
                if (wb != null)
                {
                    if (!setInteropWbs.Contains(interopWb))
                    {
                        if (!wb.WaitForShutdown)
                        {
                            try
                            {
                                setClosedWorkbooks.Add(wb);
                                toRemoveMapWb.Add(interopWb);

                            }
                            catch (Exception exc)
                            {
                                Logger.CommonLogger.LogError(exc, "unexpected exception while iterating over MapWorkbooks");
                                throw;
                            }
                        }
                    }
                }
                else
                {
                    toRemoveMapWb.Add(interopWb);
                }
            }
            foreach (Workbook interopWb in toRemoveMapWb)
            {
                if (ReleaseInteropObjectsInEndEvent)
                {
                    Marshal.FinalReleaseComObject(interopWb);
                }
                MapWorkbooks.Remove(interopWb);
            }
            if (toRemoveMapWb.Count > 0)
            {
                NeedsGC |= needGC;
                Logger.CommonLogger.LogVerbose("{0} interop workbooks released; {1} interop workbooks still referenced",
                                toRemoveMapWb.Count, MapWorkbooks.Count);
            }
            return setClosedWorkbooks;
        }

        #endregion

        #region Additional public methods

        /// <summary>
        /// Quit the Excel application and release the interop application.
        /// </summary>
        private void Quit()
        {
            Logger.CommonLogger.LogVerbose("Quitting Excel Application");
            InteropApplication.Quit();
            ReleaseInteropApplication();
        }

        /// <summary>
        /// Unhook events from the Excel application, disable interop caching and release the interop application.
        /// </summary>
        private void ReleaseInteropApplication()
        {
            Events.UnhookEvents();
            Events = null;
            EnteredAddin = null;
            InteropCachingDisabled = true;

            InteropAppUtils.ReleaseComObject(InteropApplication);
            InteropApplication = null;
        }

        [DllImport("user32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
        private static extern int GetWindowThreadProcessId(IntPtr hwnd, out int ID);

        private Process GetProcess()
        {
            var excelHwnd = new IntPtr(InteropApplication.Hwnd);
            int processId;
            if (GetWindowThreadProcessId(excelHwnd, out processId) == 0)
            {
                return null;
            }
            return Process.GetProcessById(processId);
        }

        #region Performance methods

        private static void PerformGC()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
        #endregion

        #endregion

        #region events

        private bool EventsWereEnabled { get; set; }
        private ExcelApplicationEvents Events { get; set; }

        /// <summary>
        /// Raised when a sheet is activated.
        /// </summary>
        public event EventHandler<SheetEventArgs> SheetActivated
        {
            add { Events.SheetActivated += value; }
            remove { Events.SheetActivated -= value; }
        }

        /// <summary>
        /// Raised when a sheet is deactivated.
        /// </summary>
        public event EventHandler<SheetEventArgs> SheetDeactivated
        {
            add { Events.SheetDeactivated += value; }
            remove { Events.SheetDeactivated -= value; }
        }

        /// <summary>
        /// Raised before an Excel Range is double-clicked.
        /// </summary>
        public event EventHandler<CancelRangeEventArgs> SheetBeforeDoubleClick
        {
            add { Events.SheetBeforeDoubleClick += value; }
            remove { Events.SheetBeforeDoubleClick -= value; }
        }

        /// <summary>
        /// Selects the cell and simulates a double-click on it.
        /// </summary>
        public void RaiseCellDoubleClickEvent(ExcelRange cell)
        {
            if (!cell.IsSingleCell) throw new ArgumentException("cell is not a single cell: " + cell.Address);

            Logger.CommonLogger.LogVerbose("Performing double-click at {0}...", cell);
            cell.Select();
            Events.RaiseCellDoubleClickEvent(cell);
        }

        /// <summary>
        /// Raised when a cell is changed by the user or by an external link.
        /// </summary>
        public event EventHandler<RangeEventArgs> SheetChange
        {
            add { Events.SheetChanged += value; }
            remove { Events.SheetChanged -= value; }
        }

        /// <summary>
        /// Raised when the selection on a sheet changes.
        /// </summary>
        public event EventHandler<RangeEventArgs> SheetSelectionChange
        {
            add { Events.SheetSelectionChanged += value; }
            remove { Events.SheetSelectionChanged -= value; }
        }

        /// <summary>
        /// Raised when a workbook is activated.
        /// </summary>
        public event EventHandler<WorkbookEventArgs> WorkbookActivated
        {
            add { Events.WorkbookActivated += value; }
            remove { Events.WorkbookActivated -= value; }
        }

        /// <summary>
        /// Raised before a workbook is closed.
        /// </summary>
        public event EventHandler<CancelWorkbookEventArgs> WorkbookBeforeClose
        {
            add { Events.WorkbookBeforeClose += value; }
            remove { Events.WorkbookBeforeClose -= value; }
        }

        /// <summary>
        /// Raised before a workbook is saved.
        /// </summary>
        public event EventHandler<CancelWorkbookEventArgs> WorkbookBeforeSave
        {
            add { Events.WorkbookBeforeSave += value; }
            remove { Events.WorkbookBeforeSave -= value; }
        }

        /// <summary>
        /// Raised when a workbook is deactivated.
        /// </summary>
        public event EventHandler<WorkbookEventArgs> WorkbookDeactivated
        {
            add { Events.WorkbookDeactivated += value; }
            remove { Events.WorkbookDeactivated -= value; }
        }

        /// <summary>
        /// Raised when a workbook is opened.
        /// </summary>
        public event EventHandler<WorkbookEventArgs> WorkbookOpened
        {
            add { Events.WorkbookOpened += value; }
            remove { Events.WorkbookOpened -= value; }
        }

        /// <summary>
        /// Raised after a workbook is saved
        /// </summary>
        public event EventHandler<WorkbookEventArgs> WorkbookAfterSave
        {
            add { Events.WorkbookAfterSave += value; }
            remove { Events.WorkbookAfterSave -= value; }
        }

        /// <summary>
        /// Raised from BeginEvent for each ExcelApplication event, due do the overhead 
        /// you should unsubscribe to this event when not needed
        /// </summary>
        public event EventHandler EnteredAddin;

        private void RaiseEnteredAddinEvent()
        {
            var handler = EnteredAddin;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Called from all ExcelApplication* event handler methods prior to any
        /// calls to COM methods.
        /// </summary>
        internal void BeginEvent()
        {
            m_idle.Reset();
            EventsWereEnabled = EnableEvents;
            if (EventsWereEnabled)
            {
                EnableEvents = false;
            }
            RaiseEnteredAddinEvent();
        }

        internal bool TryBeginEvent()
        {
            m_idle.Reset();
            EventsWereEnabled = EnableEvents;
            if (EventsWereEnabled)
            {
                try
                {
                    EnableEvents = false;
                }
                catch (COMException comx)
                {
                    if (comx.ErrorCode == VBA_E_IGNORE)
                        return false;
                    throw;
                }
            }
            RaiseEnteredAddinEvent();
            return true;
        }

        /// <summary>
        /// Called from Excel event handlers to allow for clean up of potentially
        /// memory intensive COM objects within the user code in the handlers.
        /// </summary>
        [System.Security.SecurityCritical]
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        internal void EndEvent()
        {
            bool releaseInteropObjectsInEndEvent = ReleaseInteropObjectsInEndEvent;
            if (ReleaseInteropObjectsInEndEvent)
            {
                LastWorkbook = null; // release this for the following CompactMemory call
            }
            try
            {
                CompactMemory(forceGC: releaseInteropObjectsInEndEvent);
                if (ReleaseInteropObjectsInEndEvent)
                {
                    CompactInteropMemory();
                }
            }
            catch (Exception x)
            {
                Logger.CommonLogger.LogVerbose("exception while compacting memory: {0} {1}", x.GetType().Name, x.Message);
            }
            ReleaseInteropObjectsInEndEvent = false;

            try
            {
                if (EventsWereEnabled)
                {
                    EnableEvents = true;
                }
            }
            catch (Exception x)
            {
                Logger.CommonLogger.LogVerbose("exception while re-enabling events: {0} {1}", x.GetType().Name, x.Message);
            }
            m_idle.Set();
        }

        internal void WaitUntilIdle() => m_idle.WaitOne();

        #endregion
    }
}
