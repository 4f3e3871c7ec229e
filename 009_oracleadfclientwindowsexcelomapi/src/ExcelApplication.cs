/*
 * Wraps one process-wide Application object behind a lock-guarded static instance.
 * SetInteropApplication or CreateHeadlessInstance must run before Instance returns anything but
 * null. Workbook and worksheet wrappers come from two dictionaries keyed by the interop object and
 * holding weak references, so looking up the same interop object again returns the same wrapper
 * while it is alive. BeginEvent and EndEvent bracket event handling with a nesting counter: the
 * outermost pair turns application events off and back on, flushes cached values and calls
 * CompactMemory. CompactMemory, at most once per interval, drops entries whose wrappers were
 * collected and then forces garbage collection. Invoke and its variants run a delegate with the
 * cursor, screen updating or alerts changed, and public events are forwarded to an
 * ExcelApplicationEvents object made in the constructor.
 */
namespace oracle.adf.client.windows.excel.om.api
{
	using System;
	using System.Collections.Generic;

	using Microsoft.Office.Core;
	using Microsoft.Office.Interop.Excel;
	using Microsoft.VisualStudio.Tools.Applications;

	using oracle.adf.client.windows.common.logging;
	using oracle.adf.client.windows.common.ui;
	using oracle.adf.client.windows.excel.om.api.cache;

	using MSO = Microsoft.Office.Core;
	using COMAddIns = Microsoft.Office.Core.COMAddIns;

	using System.Runtime.InteropServices;
	using System.Reflection;

	/// <summary>
	/// Instance of this class corresponds to Excel Application for OCP client.
	/// There can be only one per instance of OCP-Excel client. 
	/// This class' methods can be used to perform operations on the Excel Application (say creating a 
	/// ExcelWorkbook object).
	/// </summary>
	public sealed class ExcelApplication : ExcelInteropWrapper
	{
		/// <summary>
		/// Supplies the cache object the base class keeps as CachedInfo. ApplicationCache below
		/// casts it back, so both must use the ExcelApplicationCache type.
		/// </summary>
		internal override ExcelInteropCache CreateCachedInfo()
		{
			return new ExcelApplicationCache(this);
		}
		private ExcelApplicationCache ApplicationCache
		{
			// A soft cast, so this yields null if CachedInfo ever holds some other cache type.
			get { return this.CachedInfo as ExcelApplicationCache; }
		}

		#region Constants

		// Bug 5480560: Excel run-time memory grows w/ each operation - add explicit memory management
		private const double CompactMemoryDuration = 5.01; // time between attempts to compact memory

		#endregion

		#region Fields

		// Bug 5637699: Excel23: Sparser: language settings can change during user session also
		/// <summary>
		/// Local variable to store and return the list separator which was stored while initializing the excel.
		/// </summary>
		private string m_listSeparator;

		// Bug 5480560: Excel run-time memory grows w/ each operation, all interop objects are being held
		private Dictionary<Worksheet, WeakReference> m_mapWorksheets;
		/// <summary>
		/// Both maps map an interop object to a weak reference to its wrapper, so the map alone
		/// never keeps a wrapper alive. The fields start null, are created lazily by MapWorksheets
		/// and MapWorkbooks, and are set back to null by the release methods when no live wrapper
		/// remains.
		/// </summary>
		private Dictionary<Workbook, WeakReference> m_mapWorkbooks;

		#endregion

		#region Constructor

		/// <summary>
		/// Initializes class with the given Excel Interop app object.
		/// </summary>
		/// <param name="app"></param>
		private ExcelApplication(Application app)
		{
			Logger.CommonLogger.LogVerbose("Created new ExcelApplication");

			// Stored first so the rest of the class reaches the application through
			// InteropApplication from here on.
			this.InteropApplication = app;
			// initialize the ParentWindow instance for this process
			ParentWindow.SetWindow(new IntPtr(app.Hwnd));

			// The public events at the end of the class forward their add and remove to this
			// object, so it must exist before any handler is attached.
			this.Events = new ExcelApplicationEvents(this);
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets the workbook corresponding to the currently active interop workbook.
		/// </summary>
		public ExcelWorkbook ActiveWorkbook
		{
			get
			{
				Workbook activeBook = this.InteropApplication.ActiveWorkbook;
				// Goes through GetWorkbook, so the caller gets the same cached wrapper as any
				// other lookup of that workbook. The result is null when no workbook is active.
				return activeBook != null ? GetWorkbook(activeBook) : null;
			}
		}

		/// <summary>
		/// Gets the worksheet corresponding to the currently active interop worksheet.
		/// </summary>
		public ExcelWorksheet ActiveSheet
		{
			get
			{
				// ActiveSheet may be a chart or another non-worksheet sheet. The soft cast turns
				// that into null, and the property then returns null instead of throwing.
				Worksheet activeSheet = this.InteropApplication.ActiveSheet as Worksheet; 
				// Passes a null workbook to GetWorksheet. A wrapper created here has no parent
				// workbook, while an already cached wrapper keeps the workbook it was first
				// created with.
				return activeSheet != null ? GetWorksheet(null, activeSheet) : null;
			}
		}

		/// <summary>
		/// Gets the COMAdd in collection of the application.
		/// </summary>
		public OfficeComAddinCollection ComAddins
		{
			// A new collection wrapper is built on every read of this property.
			get{return new OfficeComAddinCollection(this.InteropApplication.COMAddIns);}
		}

		/// <summary>
		/// Returns the interop ActiveCell wrapped in an ExcelRange.
		/// </summary>
		/// <returns></returns>
		public ExcelRange GetActiveCell()
		{
			Range activeCell = this.InteropApplication.ActiveCell;
			// Range wrappers are not cached the way workbooks and sheets are, so each call returns
			// a new ExcelRange.
			return (activeCell != null) ? new ExcelRange(activeCell) : null;
		}

		/// <summary>
		/// Gets/sets the Excel screen updating flag.
		/// </summary>
		public bool ScreenUpdating
		{
			get { return this.InteropApplication.ScreenUpdating; }
			set
			{
				// Every change is logged at verbose level, including the temporary toggles made by
				// Invoke and InvokeWithNoScreenUpdating.
				Logger.CommonLogger.LogVerbose("{0} Excel ScreenUpdating", (value ? "Enabling" : "Disabling"));
				this.InteropApplication.ScreenUpdating = value;
			}
		}

		/// <summary>
		/// Gets/sets the Excel display alerts flag.
		/// </summary>
		private bool DisplayAlerts
		{
			// Private, so code outside the class changes alerts only through Invoke or
			// InvokeWithNoDisplayAlerts.
			get { return this.InteropApplication.DisplayAlerts; }
			set
			{
				Logger.CommonLogger.LogVerbose("{0} Excel DisplayAlerts", (value ? "Enabling" : "Disabling"));
				this.InteropApplication.DisplayAlerts = value;
			}
		}

		/// <summary>
		/// Gets the name of the application.
		/// </summary>
		public string Name
		{
			get { return this.InteropApplication.Name; }
		}

		/// <summary>
		/// Gets the version of the application. This method is being used to determine the version of the office files.
		/// </summary>
		public string Version
		{
			get { return this.InteropApplication.Version;}
		}

		/// <summary>
		/// Gets debug info - useful for debugging only, not for real use.
		/// </summary>
		public string DebugInfo
		{
			get
			{
				return null;
			}
		}

		#endregion

		#region Private Properties

		/// <summary>
		/// Gets/sets the worksheets WeakReferences in the dictionary.
		/// </summary>
		private Dictionary<Worksheet, WeakReference> MapWorksheets
		{
			get
			{
				// Created on first use because ReleaseUnreferencedWorksheets sets the field back
				// to null when nothing live remains. Adding code must go through this property,
				// not the field.
				if (this.m_mapWorksheets == null)
				{
					this.m_mapWorksheets = new Dictionary<Worksheet, WeakReference>();
				}
				return this.m_mapWorksheets;
			}
		}

		/// <summary>
		/// Gets/sets the workbooks WeakReferences in the dictionary.
		/// </summary>
		private Dictionary<Workbook, WeakReference> MapWorkbooks
		{
			get
			{
				// Same lazy creation as MapWorksheets, needed because ReleaseUnreferencedWorkbooks
				// can leave the field null.
				if (this.m_mapWorkbooks == null)
				{
					this.m_mapWorkbooks = new Dictionary<Workbook, WeakReference>();
				}
				return this.m_mapWorkbooks;
			}
		}

		#endregion

		#region Public Static Methods

		/// <summary>
		/// Gets the Excel application instance associated with this process, if available.
		/// </summary>
		/// The application instance must have been created first using SetInteropApplication().
		public static ExcelApplication Instance
		{
			get
			{
				// Takes the same lock as SetInteropApplication and ReleaseInstance. It returns
				// null before the first SetInteropApplication call and after QuitInstance.
				lock (s_lock)
				{
					return s_instance;
				}
			}
		}

		/// <summary>
		/// Sets the Excel Interop application into the static application object.
		/// Throws ArgumentNullException if passed argument is not castable to Microsoft.Office.Interop.Excel.Application.
		/// </summary>
		/// <param name="excelApp">Object which should be castable to Microsoft.Office.Interop.Excel.Application</param>
		public static void SetInteropApplication(object excelApp)
		{
			// A soft cast: both a null argument and an object of another type arrive here as null,
			// and both throw ArgumentNullException.
			Application app = excelApp as Application;
			if (app == null)
			{
				throw new ArgumentNullException("excelApp");
			}

			lock (s_lock)
			{
				// Each call replaces any earlier instance and does not quit or release the one it
				// replaces.
				s_instance = new ExcelApplication(app);
			}
		}

		/// <summary>
		/// Releases the ExcelApplication instance. 
		/// </summary>
		private static void ReleaseInstance()
		{
			lock (s_lock)
			{
				// Only clears the static reference and the parent window. Quitting the application
				// is done by Quit, which QuitInstance calls first.
				Logger.CommonLogger.LogVerbose("Releasing ExcelApplication instance");
				s_instance = null;

				// Release the ParentWindow instance
				ParentWindow.ReleaseInstance();
			}
        }

		/// <summary>
		/// Creates a new Excel Application that is 'headless' - it is not visible and has
		/// events turned off.
		/// </summary>
		public static void CreateHeadlessInstance(bool eventsEnabled)
		{
			Logger.CommonLogger.LogVerbose("Creating new 'headless' Excel Application with EnableEvents={0}", eventsEnabled);
			
			// Excel CLSID 00024500-0000-0000-C000-000000000046
			Type appType = Type.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046"));
			// Creates a new COM instance of the application from its class ID instead of attaching
			// to a running one.
			Application app = (Application) Activator.CreateInstance(appType);
			// Alerts are turned off and the window is hidden before SetInteropApplication wraps
			// the object. Whether events fire is left to the caller.
			app.DisplayAlerts = false;
			app.Visible = false;
			app.EnableEvents = eventsEnabled;

			SetInteropApplication(app);
		}

		/// <summary>
		/// Quits the Excel Application instance, releases it and forces a garbage collection.
		/// </summary>
		public static void QuitInstance()
		{
			if (ExcelApplication.Instance != null)
			{
				// Quit must run before ReleaseInstance, because Quit reaches the interop object
				// through the instance that ReleaseInstance then discards.
				ExcelApplication.Instance.Quit();
				ReleaseInstance();
			}

			// Release all other native objects here - logically okay since the Excel App
			// is the object with process scope. Pending finalizers should not be an issue.

			GC.Collect();
			// Collecting, waiting for finalizers and collecting again lets runtime callable
			// wrappers freed by finalizers in the first pass be reclaimed in the second, which
			// drops their COM references.
			GC.WaitForPendingFinalizers();
			GC.Collect();
			GC.WaitForPendingFinalizers();
        }

		/// <summary>
		/// Returns the SELECTION in the concrete ExcelRange as derived from ActiveCell.
		/// This is the best method to invoke if you need OM access to the data being
		/// edited by the user in the Excel Application.
		/// Returns null if there is no active cell (e.g. new workbook has no cells).
		/// see also GetActiveCell()
		/// </summary>
		public ExcelRange GetActiveRange()
		{
			// The active cell is checked first only to detect the no-cell case. When Selection is
			// not a Range, such as a selected shape or chart, the active cell is wrapped instead.
			Range activeCell = this.InteropApplication.ActiveCell;
			if (activeCell == null)
			{
				return null;
			}

			Range excelRange = this.InteropApplication.Selection as Range;
			if (excelRange == null)
			{
				excelRange = activeCell;
			}
			return new ExcelRange(excelRange);
		}

		#endregion

		#region InvokeFlags

		/// <summary>
		/// Applies the settings the flags ask for, runs the action, and restores in finally only
		/// what this call actually changed. Example: with WithWaitPointer and NoScreenUpdating, a
		/// default cursor and updating on, the cursor becomes the wait pointer and updating turns
		/// off. Both are restored even if the action throws. If the cursor already was xlWait, or
		/// updating already off, that setting is neither changed nor restored.
		/// </summary>
		public void Invoke(System.Action action, AppInvokeFlags flags)
		{
			// Starting at xlWait makes the cursor restore in finally a no-op when the wait-pointer
			// flag is absent, because the restore is skipped whenever the remembered cursor is
			// xlWait.
			XlMousePointer originalCursor = XlMousePointer.xlWait;
			if (HasFlag(flags, AppInvokeFlags.WithWaitPointer))
			{
				originalCursor = this.InteropApplication.Cursor;
				if (originalCursor != XlMousePointer.xlWait)
				{
					this.MousePointer = XlMousePointer.xlWait;
				}
			}

			// False by default, so finally turns screen updating back on only when this call
			// switched it off.
			bool oldScreenUpdating = false;
			if (HasFlag(flags, AppInvokeFlags.NoScreenUpdating))
			{
				oldScreenUpdating = this.ScreenUpdating;
				if (oldScreenUpdating)
				{
					this.ScreenUpdating = false;
				}
			}

			// Same rule as for screen updating: alerts are re-enabled only if they were on and
			// this call turned them off.
			bool oldDisplayAlerts = false;
			if (HasFlag(flags, AppInvokeFlags.NoDisplayAlerts))
			{
				oldDisplayAlerts = this.DisplayAlerts;
				if (oldDisplayAlerts)
				{
					this.DisplayAlerts = false;
				}
			}

			try
			{
				// explicitly call method to preserve co-variance and contra-variance
				action.Invoke();
			}
			finally
			{

				if (oldScreenUpdating)
				{
					this.ScreenUpdating = true;
				}

				if (originalCursor != XlMousePointer.xlWait)
				{
					this.MousePointer = originalCursor;
				}

				if (oldDisplayAlerts)
				{
					this.DisplayAlerts = true;
				}
			}
		}

		/// <summary>
		/// Disables screen updates in the Excel Application for the duration of a .NET delegate.
		/// </summary>
		/// <param name="action"></param>
		public void InvokeWithNoScreenUpdating(System.Action action)
		{
			// The current state is read before the try, so finally restores only a change this
			// call made. Nested calls leave updating off until the outermost one finishes.
			bool oldScreenUpdating = this.ScreenUpdating;

			try
			{
				if (oldScreenUpdating)
				{
					this.ScreenUpdating = false;
				}
				action.Invoke();
			}
			finally
			{
				if (oldScreenUpdating)
				{
					this.ScreenUpdating = true;
				}
			}
		}

		/// <summary>
		/// Disables display alerts in the Excel Application for the duration of a .NET delegate.
		/// </summary>
		/// <param name="action"></param>
		public void InvokeWithNoDisplayAlerts(System.Action action)
		{
			// Uses the interop property directly instead of the private DisplayAlerts property, so
			// it writes its own log lines. The restore rule is the same as in
			// InvokeWithNoScreenUpdating.
			bool oldAlerts = this.InteropApplication.DisplayAlerts;

			try
			{
				if (oldAlerts)
				{
					Logger.CommonLogger.LogVerbose("Disabling Excel DisplayAlerts");
					this.InteropApplication.DisplayAlerts = false;
				}
				action.Invoke();
			}
			finally
			{
				if (oldAlerts)
				{
					Logger.CommonLogger.LogVerbose("Enabling Excel DisplayAlerts");
					this.InteropApplication.DisplayAlerts = true;
				}
			}
		}

		#endregion

		/// <summary>
		/// Goto the indicated range.
		/// </summary>
		/// <param name="target">Range to go to</param>
		/// <param name="scroll">If <c>true</c>, scroll so the range is visible; if <c>false</c> just select.</param>
		public void Goto(ExcelRange target, bool scroll)
		{
			if (target == null)
			{
				throw new ArgumentNullException("target");
			}
			// The wrapped interop range is passed straight to the application's Goto.
			this.InteropApplication.Goto(target.InteropRange, scroll);
		}

		/// <summary>
		/// Returns user interface language ID.
		/// </summary>
		/// <returns></returns>
		public int GetUILanguageId()
		{
			// Each language getter indexes the application's LanguageSettings with a different
			// MsoAppLanguageID and returns the numeric language identifier.
			return this.InteropApplication.LanguageSettings[
				MsoAppLanguageID.msoLanguageIDUI];
		}

		/// <summary>
		/// Returns installed language ID.
		/// </summary>
		/// <returns></returns>
		public int GetInstallLanguageId()
		{
			return this.InteropApplication.LanguageSettings[
				MsoAppLanguageID.msoLanguageIDInstall];
		}

		/// <summary>
		/// Returns Help language ID.
		/// </summary>
		/// <returns></returns>
		public int GetHelpLanguageId()
		{
			return this.InteropApplication.LanguageSettings[
				MsoAppLanguageID.msoLanguageIDHelp];
		}

		/// <summary>
		/// Check whether excel is in edit mode.
		/// </summary>
		/// <returns> true if in edit mode </returns>
		public bool IsEditMode()
		{
			// Detects cell edit mode indirectly and reports edit mode exactly when the visible New
			// button on the worksheet menu bar is disabled. With no active workbook, or when the
			// bar or button cannot be found, the result is false.
			if (this.ActiveWorkbook == null)
			{
				return false;
			}

			// The command bar is looked up by its name.
			CommandBar cmdBar = this.InteropApplication.CommandBars["Worksheet Menu Bar"];

			if (cmdBar == null)
			{
				Logger.CommonLogger.LogVerbose("did not locate cmdBar");
				return false;
			}

			// The last argument limits the search to visible controls, so a hidden button counts
			// as not found.
			CommandBarControl fileNewMenu = cmdBar.FindControl(
				MsoControlType.msoControlButton, 18,    // this is ole_New
				System.Type.Missing, System.Type.Missing, 
				true                                    // visible = true
				);

			if (fileNewMenu == null)
			{
				Logger.CommonLogger.LogVerbose("did not locate fileNewMenu");
				return false;
			}

			return !fileNewMenu.Enabled;
		}

		/// <summary>
		/// Open a workbook from the given path.
		/// </summary>
		/// <param name="workbookPath"></param>
		/// <returns></returns>
		public ExcelWorkbook OpenWorkbook(string workbookPath, bool disableAutomationSecurity)
		{
			// A null path throws. Any other value goes to Workbooks.Open unchanged.
			if (workbookPath == null)
			{
				throw new ArgumentNullException("workbookPath");
			}

			// The setting is written back in finally only when disableAutomationSecurity is true,
			// so the forced-disable value does not outlast the call whether Open succeeds or
			// throws.
			MSO.MsoAutomationSecurity originalAutomationSecurity = MsoAutomationSecurity.msoAutomationSecurityLow;
			try
			{
				if (disableAutomationSecurity)
				{
					Logger.CommonLogger.LogVerbose("Setting AutomationSecurity to msoAutomationSecurityForceDisable");
					originalAutomationSecurity = this.InteropApplication.AutomationSecurity;
					this.InteropApplication.AutomationSecurity = MsoAutomationSecurity.msoAutomationSecurityForceDisable;
				}
				Logger.CommonLogger.LogVerbose("Opening working: {0}", workbookPath);
				Microsoft.Office.Interop.Excel.Workbooks workbooks = this.InteropApplication.Workbooks;
				// Every optional Open argument is Type.Missing, so the application's defaults
				// apply.
				Microsoft.Office.Interop.Excel.Workbook interopWorkbook = workbooks.Open(
					workbookPath, NA, NA, NA, NA, NA, NA, NA, NA, NA, NA, NA, NA, NA, NA);
				// Goes through GetWorkbook, so the returned wrapper is registered in the workbook
				// cache.
				return GetWorkbook(interopWorkbook);
			}
			finally
			{
				if (disableAutomationSecurity)
				{
					Logger.CommonLogger.LogVerbose("Restoring previous AutomationSecurity setting: {0}", originalAutomationSecurity);
					this.InteropApplication.AutomationSecurity = originalAutomationSecurity;
				}
			}
		}

		/// <summary>
		/// Get all the open workbooks.
		/// </summary>
		/// <returns></returns>
		public ExcelWorkbook[] GetWorkbooks()
		{
			Microsoft.Office.Interop.Excel.Workbooks books = this.InteropApplication.Workbooks;
			int count = books.Count;
			List<ExcelWorkbook> workbooks= new List<ExcelWorkbook>(count);
			// COM collections are indexed from 1, so the loop runs from 1 through Count inclusive.
			for (int i = 1; i <= count; i++)
			{
				Microsoft.Office.Interop.Excel.Workbook book = books[i];
				workbooks.Add(GetWorkbook(book));
			}

			return workbooks.ToArray();
		}

		/// <summary>
		/// Explicitly perform an undo action in the interop instance.
		/// </summary>
		public void Undo()
		{
			this.InteropApplication.Undo();
		}

		/// <summary>
		/// Add a new workbook with the default template, .xls format, first sheet in the collection
		/// </summary>
		/// <returns></returns>
		public ExcelWorkbook OpenNewWorkbook()
		{
			Microsoft.Office.Interop.Excel.Workbooks books = this.InteropApplication.Workbooks;
			// Add with Type.Missing creates the workbook from the default template, and the result
			// is cached through GetWorkbook.
			return GetWorkbook(books.Add(NA));
		}

		/// <summary>
		/// Returns the union of the given ranges.
		/// </summary>
		/// <param name="listRanges"></param>
		/// <returns></returns>
		public ExcelRange Union(List<ExcelRange> listRanges)
		{
			// An empty list is rejected with the same ArgumentNullException as a null one.
			if (listRanges == null || listRanges.Count == 0)
			{
				throw new ArgumentNullException("listRanges");
			}

			return InteropRangeUtils.Union(listRanges);
		}

		/// <summary>
		/// Evaluates the specified formula in the Excel Application.
		/// </summary>
		/// <param name="formula"></param>
		/// <returns></returns>
		public bool TryEvaluateFormula(string formula, out object result)
		{
			try
			{
				// Evaluate returns error values boxed as ints instead of throwing, so any int
				// result is treated as a failure: result becomes null and the method returns
				// false.
				result = this.InteropApplication.Evaluate(formula);

				// This is my hack to get an error code rather than exception
				if (result is int)
				{
					Logger.CommonLogger.LogVerbose(
						"Formula evaluation failed. Result code: {0}", result);

					result = null;
					return false; // id equal to error code will be returned.
				}

				// convert returned interop range into native 
				if (result is Microsoft.Office.Interop.Excel.Range)
				{
					// Range results are wrapped as ExcelRange. Other values are returned as
					// Evaluate produced them.
					result = new ExcelRange(result as Microsoft.Office.Interop.Excel.Range);
				}

				return true;
			}
			catch (System.Runtime.InteropServices.COMException ce)
			{
				Logger.CommonLogger.LogVerbose(
					"Formula evaluation failed. COMException: {0}", ce.Message);

				// If this operation fails, then we need to set upstream code 
				// to make an alternate attempt.
				result = null;
				// COM failures map to the same outcome as an error code, false with a null result,
				// so callers see one failure path.
				return false;
			}
		}

		#region Compact Memory

		/// <summary>
		/// Release all cached workbooks and worksheets in the native assembly root text.
		/// </summary>
		public void CompactMemory(bool forceGC)
		{
			// Interop compaction runs only after s_nextCompactMemoryTime has passed, while forceGC
			// alone collects without touching the maps. Example: with the deadline still ahead and
			// forceGC true, it skips CompactInteropMemory, collects, and leaves the deadline
			// unchanged. Once the deadline has passed, it also prunes both maps and moves the
			// deadline to 5.01 minutes after the collection ends.
			bool compactInteropMemory = DateTime.Now.CompareTo(s_nextCompactMemoryTime) > 0;
			if (Logger.CommonLogger.IsVerbose)
			{
				long memory = GC.GetTotalMemory(false);
				string info = string.Format("entry - total memory: {0} next compact time: {1} forceGC: {2} compactInteropMemory: {3}", memory.ToString(),
					s_nextCompactMemoryTime.ToLongTimeString(), forceGC, compactInteropMemory);

				Logger.CommonLogger.LogVerbose(info);
			}

			if (!compactInteropMemory && !forceGC)
			{
				Logger.CommonLogger.LogVerbose("exiting: time not elapsed and forceGC = false");
				return;
			}

			if (compactInteropMemory)
			{
				CompactInteropMemory();
			}

			// Two collect-and-wait rounds, as in QuitInstance, so objects kept alive by finalizers
			// in the first round are reclaimed in the second.
			GC.Collect();
			GC.WaitForPendingFinalizers();
			GC.Collect();
			GC.WaitForPendingFinalizers();

			if (compactInteropMemory)
			{
				// The deadline moves only after a compaction, so forced collections in between
				// never postpone the next compaction.
				s_nextCompactMemoryTime = DateTime.Now.AddMinutes(CompactMemoryDuration);
			}

			if (Logger.CommonLogger.IsVerbose)
			{
				long memory = GC.GetTotalMemory(false);
				string info = string.Format("exiting after GC/compact - total memory: {0} next compact time: {1}", 
					memory.ToString(), s_nextCompactMemoryTime.ToLongTimeString());

				Logger.CommonLogger.LogVerbose(info);
			}
		}

		#endregion

		#region Excel Interop Invalidation

		/// <summary>
		/// Sets the VSTO application factory.
		/// </summary>
		/// <param name="applicationFactory"></param>
		public void SetVstoFactory(Microsoft.Office.Tools.Excel.ApplicationFactory applicationFactory)
		{
			// VstoFactory has a private setter, so this is the only way to assign it from outside.
			VstoFactory = applicationFactory;
		}

		#endregion

		#region Internal Members

		/// <summary>
		/// Models the mouse pointer of the application.
		/// </summary>
		private Microsoft.Office.Interop.Excel.XlMousePointer MousePointer
		{
			get
			{
				// Private. Only Invoke sets it, and each change is logged.
				return this.InteropApplication.Cursor;
			}
			set
			{
				Logger.CommonLogger.LogVerbose("Setting mouse pointer to {0}", value);
				this.InteropApplication.Cursor = value;
			}
		}

		/// <summary>
		/// Check whether the list contains the flag given.
		/// </summary>
		/// <param name="flagsToInspect"></param>
		/// <param name="expectedFlag"></param>
		/// <returns></returns>
		static private bool HasFlag(AppInvokeFlags flagsToInspect, AppInvokeFlags expectedFlag)
		{
			// Requires every bit of expectedFlag. Example: with flags = WithWaitPointer |
			// NoScreenUpdating, asking for either flag alone returns true, but a flag outside that
			// set returns false.
			return ((flagsToInspect & expectedFlag) == expectedFlag);
		}

		/// <summary>
		/// Quits the instantiated application object.
		/// </summary>
		private void Quit()
		{
			Logger.CommonLogger.LogVerbose("Quitting Excel Application");

			// After quitting, the COM reference is released and the property is cleared. Any later
			// member on this object that reads InteropApplication will then fail, which is why
			// QuitInstance discards the instance right after.
			this.InteropApplication.Quit();

			// ExcelPresenter and friends occasionally fail to release the interop app,
			// so we'll do it explicitly here.
			InteropAppUtils.ReleaseComObject(this.InteropApplication);
			this.InteropApplication = null;
		}

		/// <summary>
		/// Set in the constructor and cleared only by Quit. Every member reaches the application
		/// through it.
		/// </summary>
		internal Application InteropApplication
		{
			get; private set;
		}

		/// <summary>
		/// Gets/sets the Excel enable events flag.
		/// </summary>
		public bool EnableEvents
		{
			// BeginEvent and EndEvent toggle this so the application raises no events while a
			// handler is running.
			get { return this.InteropApplication.EnableEvents; }
			set
			{
				Logger.CommonLogger.LogVerbose("{0} Excel Events", (value ? "Enabling" : "Disabling"));
				this.InteropApplication.EnableEvents = value;
			}
		}

        internal void EnsureVBAInitialized()
        {
            // The flag becomes true only when the VBE project collection is non-null. A null
            // result leaves it false, so the next call tries again.
            if (m_initializedVBA)
                return;
            Logger.CommonLogger.LogVerbose("Initializing VBA");
            // NOTE: Even apparently innocent expressions (such as <VB> ThisApp.VBE.Windows.Count</VB>)
            // can get Excel started and Window(VBIDE) visible.  When a headless Excel process watches
            // where VBIDE creates it's Win32 windows (in HID.Ownerships.Initialize), a dialog box appears
            // in the headless window if a VBA method is called on an inaccesible project.
            m_initializedVBA = ( InteropApplication.VBE.VBProjects != null );
        }
        /// <summary>
        /// Kept per instance, so a replacement instance created by SetInteropApplication starts
        /// uninitialized.
        /// </summary>
        private bool m_initializedVBA = false;

		/// <summary>
		/// Null until SetVstoFactory is called.
		/// </summary>
		internal Microsoft.Office.Tools.Excel.ApplicationFactory VstoFactory
		{
			get;
			private set;
		}
		#endregion

		#region Internal cache management

		/// <summary>
		/// Returns the single live wrapper for an interop worksheet. On a hit with a live target,
		/// that wrapper is returned. On a hit whose target was collected, a new wrapper is stored
		/// into the same WeakReference. On a miss, a new entry is added. The workbook argument
		/// matters only when a wrapper is created.
		/// </summary>
		internal ExcelWorksheet GetWorksheet(ExcelWorkbook workbook, Worksheet interopWorksheet)
		{
			if (interopWorksheet == null)
			{
				throw new ArgumentNullException("interopWorksheet");
			}

			ExcelWorksheet returnWorksheet;

			// Bug 5480560: Excel run-time memory grows w/ each operation - add explict memory management
			WeakReference weakWorksheet;

			if (MapWorksheets.TryGetValue(interopWorksheet, out weakWorksheet))
			{
				returnWorksheet = weakWorksheet.Target as ExcelWorksheet;

				if (returnWorksheet == null)
				{
					Logger.CommonLogger.LogVerbose("WeakReference.Target is null");

					// need a new ExcelWorksheet and assign the interop to it
					returnWorksheet = new ExcelWorksheet(workbook, interopWorksheet);
					weakWorksheet.Target = returnWorksheet;
				}
			}
			else
			{
				returnWorksheet = new ExcelWorksheet(workbook, interopWorksheet);
				// trackResurrection is false, so the reference clears as soon as the wrapper is
				// collected, before its finalizer runs.
				MapWorksheets.Add(interopWorksheet, new WeakReference(returnWorksheet, false));
			}

			return returnWorksheet;
		}

		/// <summary>
		/// Returns the cached workbook wrapper for the given interop workbook, creating it if needed.
		/// </summary>
		/// <param name="interopWorkbook"></param>
		/// <returns></returns>
		internal ExcelWorkbook GetWorkbook(Microsoft.Office.Interop.Excel.Workbook interopWorkbook)
		{
			// Unlike GetWorksheet, a null interop workbook yields null instead of throwing, so
			// callers can pass a possibly null interop result straight in.
			if (interopWorkbook == null)
			{
				return null;
			}

			ExcelWorkbook returnWorkbook;

			// Bug 5480560: Excel run-time memory grows w/ each operation - add explict memory management
			WeakReference weakWorkbook;

			if (MapWorkbooks.TryGetValue(interopWorkbook, out weakWorkbook))
			{
				returnWorkbook = weakWorkbook.Target as ExcelWorkbook;

				if (returnWorkbook == null)
				{
					Logger.CommonLogger.LogVerbose("WeakReference.Target is null");

					// need a new ExcelWorkbook and assign the interop to it
					returnWorkbook = new ExcelWorkbook(interopWorkbook);
					// Retargeting the existing WeakReference keeps the dictionary entry in place
					// instead of adding a second one.
					weakWorkbook.Target = returnWorkbook;
				}
			}
			else
			{
				returnWorkbook = new ExcelWorkbook(interopWorkbook);
				MapWorkbooks.Add(interopWorkbook, new WeakReference(returnWorkbook, false));
			}

			return returnWorkbook;
		}

		/// <summary>
		/// Calls nest. Only the outermost call, which moves the count from 0 to 1, records the
		/// events setting and turns events off. Example: handler A triggers B; A's call makes the
		/// count 1 and disables events, and B's makes it 2 and returns at once.
		/// </summary>
		internal void BeginEvent()
		{
			// Bug 5480560: compact memory - when Excel invokes this object, cache is flushed (save time for GetProperty)
			if (++CountEventInvokes > 1)
			{
				return;
			}

			// disable calls back into the Excel Application while an event is running
			EventsWereEnabled = EnableEvents;
			if (EventsWereEnabled)
			{
				EnableEvents = false;
			}
		}

		/// <summary>
		/// Indicates that an event has finished running.
		/// </summary>
		internal void EndEvent()
		{
			// Bug 5480560: compact memory - when Excel invokes this object, cache is flushed (save time for GetProperty)
			if (--CountEventInvokes > 0)
			{
				// Inner calls return here after decrementing. Only the call that brings the count
				// back to 0 flushes caches, compacts memory and restores events.
				return;
			}

			// Flush caches on all Excel object models, so they require new read on next invoke
			InvalidateCachedInfo();

			// Bug 5480560: compact memory - if events are disabled then GC must be forced (memory is otherwise unmanaged)
			try
			{
				// Any failure during compaction is swallowed so that events are still turned back
				// on below.
				CompactMemory(false);
			}
			catch(Exception)
			{
			}

			try
			{
				// Events come back on only if the outermost BeginEvent found them on, so events
				// that were already off before the handler stay off.
				if (EventsWereEnabled)
				{
					EnableEvents = true;
				}
			}
			catch
			{
				//  Excel could not be accessed because EndEvent() was called after Excel API call
			}
		}

		/// <summary>
		/// Nesting depth of BeginEvent and EndEvent pairs, and zero when no handler is running.
		/// </summary>
		internal uint CountEventInvokes
		{
			get;
			set;
		}

		/// <summary>
		/// Written only by the outermost BeginEvent and read only by the matching outermost
		/// EndEvent.
		/// </summary>
		private bool EventsWereEnabled
		{
			get;
			set;
		}
		#endregion

		#region Events

		/// <summary>
		/// Created in the constructor, so the forwarding accessors below always have a target.
		/// </summary>
		private ExcelApplicationEvents Events { get; set; }

		/// <summary>
		/// Occurs when a worksheet is activated.
		/// </summary>
		public event EventHandler<SheetEventArgs> SheetActivated
		{
			add { this.Events.SheetActivated += value; }
			remove { this.Events.SheetActivated -= value; }
		}

		/// <summary>
		/// Occurs when a worksheet is deactivated.
		/// </summary>
		public event EventHandler<SheetEventArgs> SheetDeactivated
		{
			add { this.Events.SheetDeactivated += value; }
			remove { this.Events.SheetDeactivated -= value; }
		}

		/// <summary>
		/// Occurs before a worksheet is right-clicked.
		/// </summary>
		public event EventHandler<RangeEventArgs> SheetBeforeRightClick
		{
			add { this.Events.SheetBeforeRightClick += value; }
			remove { this.Events.SheetBeforeRightClick -= value; }
		}

		/// <summary>
		/// Occurs before a worksheet is double-clicked.
		/// </summary>
		public event EventHandler<CancelRangeEventArgs> SheetBeforeDoubleClick
		{
			add { this.Events.SheetBeforeDoubleClick += value; }
			remove { this.Events.SheetBeforeDoubleClick -= value; }
		}

		/// <summary>
		/// Occurs when cells on a worksheet are changed.
		/// </summary>
		public event EventHandler<RangeEventArgs> SheetChange
		{
			// Subscriptions pass straight to the events object, and the public event name can
			// differ from the forwarded one, as here with SheetChange and SheetChanged.
			add { this.Events.SheetChanged += value; }
			remove { this.Events.SheetChanged -= value; }
		}

		/// <summary>
		/// Occurs when the selection on a worksheet changes.
		/// </summary>
		public event EventHandler<RangeEventArgs> SheetSelectionChange
		{
			add { this.Events.SheetSelectionChanged += value; }
			remove { this.Events.SheetSelectionChanged -= value; }
		}

		/// <summary>
		/// Occurs when a workbook is activated.
		/// </summary>
		public event EventHandler<WorkbookEventArgs> WorkbookActivated
		{
			add { this.Events.WorkbookActivated += value; }
			remove { this.Events.WorkbookActivated -= value; }
		}

		/// <summary>
		/// Occurs before a workbook is closed.
		/// </summary>
		public event EventHandler<CancelWorkbookEventArgs> WorkbookBeforeClose
		{
			add { this.Events.WorkbookBeforeClose += value; }
			remove { this.Events.WorkbookBeforeClose -= value; }
		}

		/// <summary>
		/// Occurs before a workbook is saved.
		/// </summary>
		public event EventHandler<CancelWorkbookEventArgs> WorkbookBeforeSave
		{
			add { this.Events.WorkbookBeforeSave += value; }
			remove { this.Events.WorkbookBeforeSave -= value; }
		}

		/// <summary>
		/// Occurs when a workbook is deactivated.
		/// </summary>
		public event EventHandler<WorkbookEventArgs> WorkbookDeactivated
		{
			add { this.Events.WorkbookDeactivated += value; }
			remove { this.Events.WorkbookDeactivated -= value; }
		}

		/// <summary>
		/// Occurs when a workbook is opened.
		/// </summary>
		public event EventHandler<WorkbookEventArgs> WorkbookOpened
		{
			add { this.Events.WorkbookOpened += value; }
			remove { this.Events.WorkbookOpened -= value; }
		}

		#endregion

        #region Private Static Methods

		// Bug 5480560: Excel run-time memory grows w/ each operation - add explicit memory management
		/// <summary>
		/// Releases cached worksheets and workbooks that are no longer referenced.
		/// </summary>
		private void CompactInteropMemory()
		{
			// Worksheets are pruned before workbooks. Each release method swaps its map for one
			// holding only entries whose wrapper is still alive.
			ReleaseUnreferencedWorksheets();
			ReleaseUnreferencedWorkbooks();
		}

		/// <summary>
		/// Builds a new dictionary instead of removing entries from the one being enumerated, since
		/// a Dictionary cannot be changed while it is enumerated. Example: three cached sheets with
		/// one wrapper collected gives a new map of two and logs one released. If none survive, the
		/// field becomes null.
		/// </summary>
		private void ReleaseUnreferencedWorksheets()
		{
			if (this.m_mapWorksheets == null)
			{
				return;
			}

			// make sure there's at least one weakly referenced worksheet still
			// being held by the interop/client
			Dictionary<Worksheet, WeakReference>.Enumerator it = this.m_mapWorksheets.GetEnumerator();
			Dictionary<Worksheet, WeakReference> newSheets = new Dictionary<Worksheet, WeakReference>();
			while (it.MoveNext())
			{
				KeyValuePair<Worksheet, WeakReference> pair = it.Current;
				Worksheet key = pair.Key;
				WeakReference weakSheet = pair.Value;
				ExcelWorksheet excelSheet = weakSheet.Target as ExcelWorksheet;

				// if weakSheet != null, keep it for the new set
				if(excelSheet != null)
				{
					newSheets.Add(key, weakSheet);
				}
			}

			int cntNewSheets = newSheets.Count;
			if (Logger.CommonLogger.IsVerbose && cntNewSheets != this.m_mapWorksheets.Count)
			{
				int numReleased = this.m_mapWorksheets.Count - cntNewSheets;
				Logger.CommonLogger.LogVerbose("{0} interop worksheets released; {1} interop worksheets still referenced", numReleased, cntNewSheets);
			}
			// Dropping the old dictionary also drops its references to the interop worksheets of
			// dead entries, so the garbage collection that follows in CompactMemory can release
			// them.
			this.m_mapWorksheets = (cntNewSheets > 0 ? newSheets : null);
		}

		/// <summary>
		/// Same pruning as ReleaseUnreferencedWorksheets, applied to the workbook map.
		/// </summary>
		private void ReleaseUnreferencedWorkbooks()
		{
			if (this.m_mapWorkbooks == null)
			{
				return;
			}

			// make sure there's at least one weakly referenced worksheet still
			// being held by the interop/client
			Dictionary<Workbook, WeakReference>.Enumerator it = this.m_mapWorkbooks.GetEnumerator();
			Dictionary<Workbook, WeakReference> newWorkbooks= new Dictionary<Workbook, WeakReference>();
			while (it.MoveNext())
			{
				KeyValuePair<Workbook, WeakReference> pair = it.Current;
				Workbook key = pair.Key;
				WeakReference weakWorkbooks = pair.Value;
				ExcelWorkbook excelWorkbook = weakWorkbooks.Target as ExcelWorkbook;

				// if weakSheet != null, keep it for the new set
				if (excelWorkbook != null)
				{
					newWorkbooks.Add(key, weakWorkbooks);
				}
			}

			int cntNewWorkbooks = newWorkbooks.Count;
			if (Logger.CommonLogger.IsVerbose && cntNewWorkbooks != this.m_mapWorkbooks.Count)
			{
				int numReleased = this.m_mapWorkbooks.Count - cntNewWorkbooks;
				Logger.CommonLogger.LogVerbose("{0} interop workbooks released; {1} interop workbooks still referenced", numReleased, cntNewWorkbooks);
			}
			// A null field means no live workbook wrapper remains, and MapWorkbooks recreates the
			// dictionary on next use.
			this.m_mapWorkbooks = (cntNewWorkbooks > 0 ? newWorkbooks : null);
		}
		#endregion // Static Methods

		#region Public Interface

		/// <summary>
		/// The list separator of Excel's regional settings, read again after each event.
		/// </summary>
		internal string ListSeparator
		{
			get { return ApplicationCache.ListSeparator; }
		}

		/// <summary>
		/// Flushes caches on all cached objects having this application parent.
		/// </summary>
		internal void InvalidateCachedInfo()
		{
			// Bug 5480560: Excel run-time memory grows w/ each operation, all interop objects are being held
			// Call this to flush caches on all Excel object models: next read will load fresh values from Excel.
			// Must flush old values baseline of all cached properties, since native code may change underlying Excel object!

			// Flush global application cached object first, so it is loaded fresh
			EventId = EventId + 1;
			// EventId is incremented before this object's own cached values are cleared. EndEvent
			// reaches this only at the end of the outermost event.
			ClearCachedInfo();
		}
		#endregion


        #region Private Members

        #region private statics

        /// <summary>
        /// Guards s_instance in Instance, SetInteropApplication and ReleaseInstance.
        /// </summary>
        private static readonly object s_lock = new object();
        /// <summary>
        /// Marked volatile as well as lock-guarded. It is null until SetInteropApplication runs and
        /// again after ReleaseInstance.
        /// </summary>
        private static volatile ExcelApplication s_instance = null;
		/// <summary>
		/// Type.Missing fills every omitted optional COM argument in the Open and Add calls.
		/// </summary>
		private static readonly object NA = Type.Missing;

		// Bug 5480560: Excel run-time memory grows w/ each operation, all interop objects are being held
		// Call this to compact memory - repeat calls will return immediately
		private static DateTime s_nextCompactMemoryTime = DateTime.Now.AddMinutes(CompactMemoryDuration);

		#endregion
		#endregion
	}
}
