/*
 * Drives one workbook through its runtime life. The constructor records the workbook and registers
 * the controller in a static map keyed by workbook. Initialize then builds the definition cache,
 * hooks workbook events, reads settings and opens a server session. It goes on to fetch
 * customization metadata and set up resources, task panes, ribbon, worksheets, time zones and the
 * cell context menu, in a fixed order. Terminate tears these pieces down again, and
 * ReinitializeWorkbook chains data clearing, logout, Terminate and Initialize. Several managers
 * are created lazily on first read unless disposed, and CurrentController finds the controller of
 * whichever workbook is active.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.compdef.cache;
using oracle.adf.client.windows.excel.common.res;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.common.workbook;
using oracle.adf.client.windows.excel.om;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.excel.runtime.uicomponent;
using oracle.adf.client.windows.excel.runtime.worksheet;
using oracle.adf.client.windows.datamanager.res;
using oracle.adf.client.windows.excel.runtime.cache;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.common.browser;
using System.Xml.Linq;
using oracle.adf.client.windows.excel.common.compdef;
using System.Windows.Forms;
using oracle.adf.client.windows.common_internal;
using oracle.adf.client.windows.excel.runtime.automation;

namespace oracle.adf.client.windows.excel.runtime
{
    /// <summary>
    /// Represents the runtime workbook controller for zero or one <see cref="ExcelWorkbook"/>
    /// </summary>
    public sealed class ExcelController : IDisposable, IEventListener
    {
        #region Components

        /// <summary>
        /// allows other code to act on behalf of the runtime
        /// </summary>
        private RuntimeAutomationProxy m_rtAutomationProxy;

        /// <summary>
        /// for managing workbook commands
        /// </summary>
        private WorkbookCommandManager m_commandManager;

        /// <summary>
        /// cache hub for this runtime workbook controller
        /// </summary>
        private RuntimeCacheManager m_cacheManager;

        /// <summary>
        /// responsible for resource bundles
        /// </summary>
        private RuntimeResourceManager m_resourceManager;

        /// <summary>
        /// responsible for workbook parameters
        /// </summary>
        private WorkbookParameterManager m_paramsManager;

        /// <summary>
        /// value from <see cref="CompDefCacheManager.WorkbookDefCache"/>
        /// </summary>
        private string m_metadataHash;

        /// <summary>
        /// responsible for workbook configuration
        /// </summary>
        private RuntimeConfiguration m_configuration;

        #endregion

        #region Variables

        /// <summary>
        /// signals whether this instance has been disposed
        /// </summary>
        private bool m_disposed;

        /// <summary>
        /// callback to invoke when runtime exits test mode
        /// </summary>
        private Action ExitTestModeCallback;

        /// <summary>
        /// manages adding ADFdi commands to native context menu
        /// </summary>
        private RuntimeCellContextMenu m_contextMenu;

        /// <summary>
        /// used for login and logout
        /// </summary>
        private SessionManager m_sessionManager;

        /// <summary>
        /// for implicit calculation during tamper check flow
        /// </summary>
        private TamperCheckHandler m_tamperCheckHandler;

        /// <summary>
        /// existing controllers asccessible by workbook
        /// </summary>
        private static Dictionary<ExcelWorkbook, ExcelController> s_mapControllers = new Dictionary<ExcelWorkbook, ExcelController>();

        /// <summary>
        /// synchronizes access to the controller map
        /// </summary>
        private static readonly object s_lock = new object();

        #endregion

        #region Initializers and Finalizers

        /// <summary>
        /// constructs an instance of <see cref="ExcelController"/>
        /// </summary>
        /// <param name="workbook"></param>
        /// <param name="exitTestModeCallback"></param>
        /// <param name="startupInfo"></param>
        public ExcelController(ExcelWorkbook workbook, Action exitTestModeCallback, WorkbookStartupInfo startupInfo)
        {
            // Workbook is assigned first because the full-name capture, the worksheet manager and
            // AddGlobalController all read it.
            Workbook = workbook;
            StartupInfo = startupInfo;
            // Captured once here, so the shutdown log line keeps the name the workbook was opened
            // under even after a save-as changes FullName.
            OriginalWorkbookFullName = Workbook.FullName;

            Logger.CommonLogger.LogInfo("Initializing runtime");
            // StartupInfo is dereferenced immediately, so the constructor needs a non-null startup
            // info; a null one throws NullReferenceException on this line.
            Logger.CommonLogger.LogVerbose("appRoot={0} , mode={1}", StartupInfo.AppRoot, StartupInfo.Mode);

            ExitTestModeCallback = exitTestModeCallback;

            // The worksheet manager only gets a reference to this controller here; its Initialize
            // call is deferred to Initialize, after the ribbon helper exists.
            RuntimeWorksheets = new WorksheetManager(this);
            // Registration uses Dictionary.Add, so constructing a second controller for a workbook
            // already in the map throws ArgumentException and that instance is never registered.
            AddGlobalController();
        }

        /// <summary>
        /// finalizer
        /// </summary>
        ~ExcelController()
        {
            // Dispose(false) only marks the instance disposed. While a controller sits in the
            // static map it stays reachable, so this finalizer runs only for instances that were
            // never registered or were removed by Dispose.
            Dispose(false);
        }

        /// <summary>
        /// counts the global controllers
        /// </summary>
        public static long GlobalCount
        {
            get
            {
                // The map is shared by every controller in the process, so every read and write
                // takes the same static lock.
                lock (s_lock)
                {
                    return s_mapControllers.Count;
                }
            }
        }

        /// <summary>
        /// adds this controller to global map of controllers
        /// </summary>
        private void AddGlobalController()
        {
            lock (s_lock)
            {
                s_mapControllers.Add(Workbook, this);
            }
        }

        /// <summary>
        /// removes this controller from the global map of controllers
        /// </summary>
        private void RemoveGlobalController()
        {
            lock (s_lock)
            {
                // Dictionary.Remove returns false instead of throwing when the key is absent, so a
                // workbook that was never registered causes no error.
                s_mapControllers.Remove(Workbook);
            }
        }

        #endregion

        #region Initialization

        /// <summary>
        /// execute additional work for initialization after constructor is finished
        /// </summary>
        public void Initialize()
        {
            Logger.CommonLogger.LogVerbose("entry");
            try
            {
                // before inspecting or depending a metadata, hook client events that cause data manager to engage server
                CompDefCacheManager = new CompDefCacheManager(Workbook);
                // Creating the definition cache must come before InitializeSettings, which reads
                // WorkbookDefCache from it and throws InvalidOperationException when that is null.
                HookEvents();
                // Settings are read here from the embedded definition and read again after server
                // metadata loads, because the binding context needs the app root and servlet path
                // before any metadata can be fetched.
                InitializeSettings();
                // This creates the session manager and binding context that
                // LoadCustomizationMetadata calls GetClientMetadataXml on, and it throws
                // InvalidOperationException if no app root is known.
                InitializeBindingContext();

                // no more metadata modifications after this point!
                LoadCustomizationMetadata();
                // Validation runs only when verbose logging is on, and it checks the complete
                // definition after any server metadata has been merged into it.
                if (ShouldValidateMetadata)
                {
                    new RuntimeValidationRules(this).ExecuteValidation(Settings.WorkbookDefComplete, "Workbook");
                }

                // Runs after LoadCustomizationMetadata, so any settings refreshed by that load are
                // already in place when the bundles are initialized.
                ResourceManager.InitializeResourceBundles();
                // A new task pane manager is built on every Initialize. Terminate nulls it, and
                // CloseTaskPanes and the deactivate handler rely on it existing.
                TaskPaneManager = new TaskPaneManager(this);

                // the order of following operations is important
                RibbonHelper = new RuntimeRibbonHelper(this, Settings.RuntimeRibbonTabDef);
                // Worksheets are initialized only after RibbonHelper is assigned and before the
                // time zone manager exists.
                RuntimeWorksheets.Initialize();
                // Time zone setup may show a conflict dialog. A TimeZoneConversionFailureException
                // raised there is rethrown untouched by the first catch below.
                InitializeTimeZoneInfo();

                RuntimeWorksheets.Activate();
                // The context menu is created last, so if any earlier step throws, m_contextMenu
                // stays null and RefreshContextMenu does nothing.
                m_contextMenu = new RuntimeCellContextMenu(this);
                m_contextMenu.Initialize();
            }
            catch (RTErrors.TimeZoneConversionFailureException)
            {
                // Rethrown without Terminate, leaving the controller as far initialized as it got;
                // the general catch below would otherwise tear it down.
                throw;
            }
            catch (RTErrors.LoadMetadataFailedException)
            {
                // in cases where metadata fetching failed, we cannot accept this
                // controller, we have to make sure it's properly disposed off
                ProcessFatalError();
                // By this point ProcessFatalError has logged out if no other runtime workbook is
                // open, terminated the controller and raised FatalRuntimeErrorEvent, all before
                // the caller sees the exception.
                throw;
            }
            catch (Exception e)
            {
                // exceptions but not the ones we handled above indicate need to terminate to put the workbook in a defined state
                Logger.CommonLogger.LogVerbose("Unexpected exception: {0}", e.Message);
                // Terminate is skipped when the controller is already flagged terminated, so
                // teardown is not repeated on a controller in that state.
                if (!IsTerminated)
                {
                    Logger.CommonLogger.LogVerbose(e, "unexpected exception during workbook initialization, about to Terminate");
                    Terminate();
                }
                throw;  // propagate exception after restoring state
            }
            Logger.CommonLogger.LogVerbose("exit");
        }

        #endregion

        #region Operations

        /// <summary>
        /// Exits test mode, i.e. does the following: 
        /// <ul>
        /// <li> Changes runtime startup mode from <see cref="StartupMode.Test"/> to <see cref="StartupMode.Designtime"/></li>
        /// <li> Closes all open task panes </li>
        /// <li> Switches off all runtime decorations (controls, drop-downs, column headers, etc.) </li>
        /// <li> Triggers a refresh on the SpreadsheetBuilder ribbon to reflect just-made changes </li>
        /// </ul>
        /// </summary>
        /// <param name="context">used to identify the SpreadsheetBuilder UI activity leading to this invocation</param>
        /// <invariants>
        /// <item> May only be called on an instance of ExcelController that has not been disposed </item>
        /// <item> May only be called on an instance of ExcelController that has been fully initialized </item>
        /// </invariants>
        public void ExitTestMode(string context)
        {
            Logger.CommonLogger.LogVerbose("entry");
            // When DialogUtils.DisallowCommandIfEditMode returns true for this context, the
            // command ends here and nothing is torn down.
            if (DialogUtils.DisallowCommandIfEditMode(context))
            {
                return;
            }
            // Only a controller started in Test mode can leave it; any other mode is logged and
            // ignored.
            if (StartupInfo.Mode != StartupMode.Test)
            {
                Logger.CommonLogger.LogVerbose("Unexpected mode: {0}", StartupInfo.Mode);
                return;
            }
            // controllerSpecific is true, so only a background action set running on this
            // controller's own worksheet blocks leaving test mode.
            if (ShouldBlockCommand(context, true))
            {
                return;
            }
            
            // Terminate runs before the mode switch, so panes, worksheets, ribbon helper, context
            // menu, caches and binding context are gone before Designtime is set.
            Terminate();

            // switch runtime context from test to designtime
            Logger.CommonLogger.LogVerbose("set mode to Designtime");
            StartupInfo.Mode = StartupMode.Designtime;
            Logger.CommonLogger.LogVerbose("invoke: {0}", ExitTestModeCallback.Method.Name);
            // The callback runs last, after termination and the mode change, so it sees a
            // torn-down controller already reporting Designtime.
            ExitTestModeCallback();

            Logger.CommonLogger.LogVerbose("exit");
        }

        /// <summary>
        /// responds to workbook shutdown
        /// </summary>
        /// <param name="lastAdfdiWorkbook">true if this was the last ADFdi workbook in this Excel session</param>
        public void HandleWorkbookShutdown(bool lastAdfdiWorkbook)
        {
            Logger.CommonLogger.LogInfo("Workbook shutdown (last = {0}): {1}", lastAdfdiWorkbook, OriginalWorkbookFullName);
            // Set before anything else so RaiseRibbonRefreshRequestEvent drops every ribbon
            // refresh for the rest of the shutdown.
            IsShuttingDown = true;

            // Panes are closed per runtime worksheet, and only if a task pane manager still
            // exists.
            CloseTaskPanes();
            // The logout below uses SuppressUI.Yes, so no status message box appears while the
            // host is closing.
            if (lastAdfdiWorkbook)
            {
                // ideally we should do this for all adfdi workbooks being shut down,
                // but it seems Excel does not want to call WorkbookBeforeClose
                // consistently for each open workbook on shutdown
                Logout(SuppressUI.Yes);
            }
        }

        /// <summary>
        /// Discards all worksheet customizations
        /// </summary>
        public void Shutdown()
        {
            // This only delegates to the worksheet manager; unlike Terminate, it touches no
            // session, cache, ribbon or event state.
            RuntimeWorksheets.Shutdown();
        }

        /// <summary>
        /// handles removal of orphan controller
        /// </summary>
        public void CleanupOrphan()
        {
            // An orphan only has its task panes closed; its session, caches and map entry are not
            // touched by this call.
            CloseTaskPanes();
        }

        /// <summary>
        /// gets the <see cref="RuntimeAutomationProxy"/>
        /// </summary>
        [ExcludeFromCodeCoverage]
        public RuntimeAutomationProxy AutomationProxy
        {
            get
            {
                // Created on first read. Once the controller is disposed, a proxy that was never
                // created stays null and callers get null.
                if (m_rtAutomationProxy == null && !m_disposed)
                {
                    m_rtAutomationProxy = new RuntimeAutomationProxy(this);
                }
                return m_rtAutomationProxy;
            }
        }

        /// <summary>
        /// handles 'marked as final' event from runtime workbook
        /// </summary>
        public void ProcessMarkedAsFinal()
        {
            Logger.CommonLogger.LogVerbose("processing runtime workbook marked as final: {0}", Workbook);
            UnhookEvents();
        }

        #endregion

        #region Properties

        /// <summary>
        /// gets <see cref="WorkbookCommandManager"/>
        /// </summary>
        public WorkbookCommandManager CommandManager
        {
            get
            {
                // Lazy creation matters during Initialize: InitializeSettings may reach this
                // property to prompt for the app root before anything else has built the command
                // manager.
                if (m_commandManager == null && !m_disposed)
                {
                    m_commandManager = new WorkbookCommandManager(this);
                }
                return m_commandManager;
            }
        }

        /// <summary>
        /// gets the thing that helps manage ribbon
        /// </summary>
        public RuntimeRibbonHelper RibbonHelper { get; private set; }

        /// <summary>
        /// handles connection issue
        /// </summary>
        /// <param name="businessOperation"></param>
        /// <param name="consequence"></param>
        /// <returns></returns>
        public bool TryReportConnectionFailure(string businessOperation, string consequence)
        {
            // Returns false when no session manager exists yet, for example before
            // InitializeBindingContext runs, so callers such as ReinitializeWorkbook rethrow
            // instead.
            return (m_sessionManager != null &&  m_sessionManager.TryReportConnectionFailure(businessOperation, consequence));
        }

        /// <summary>
        /// gets parent <see cref="ExcelWorkbook"/>
        /// </summary>
        internal ExcelWorkbook Workbook { get; private set; }

        /// <summary>
        /// accesses <see cref="ADFBindingContext"/>
        /// </summary>
        internal ADFBindingContext BindingContext { get; private set; }

        /// <summary>
        /// gets the <see cref="CompDefCacheManager"/>
        /// </summary>
        internal CompDefCacheManager CompDefCacheManager { get; private set; }

        /// <summary>
        /// gets <see cref="RuntimeCacheManager"/>
        /// </summary>
        internal RuntimeCacheManager CacheManager
        {
            get
            {
                // Terminate nulls this field, so the first read after a reinitialize builds a
                // fresh cache manager.
                if (m_cacheManager == null && !m_disposed)
                {
                    m_cacheManager = new RuntimeCacheManager(this);
                }
                return m_cacheManager;
            }
        }

        /// <summary>
        /// gets the resource manager
        /// </summary>
        internal RuntimeResourceManager ResourceManager
        {
            get
            {
                // Also read by Logout to fetch the status message title and prompt, so it may be
                // created there for the first time.
                if (m_resourceManager == null && !m_disposed)
                {
                    m_resourceManager = new RuntimeResourceManager(this);
                }
                return m_resourceManager;
            }
        }

        /// <summary>
        /// gets the workbook parameter manager
        /// </summary>
        internal WorkbookParameterManager ParamsManager
        {
            get
            {
                if (m_paramsManager == null && !m_disposed)
                {
                    // Same lazy pattern: built on first read, and null is returned only if the
                    // controller was disposed before any read.
                    m_paramsManager = new WorkbookParameterManager(this);
                }
                return m_paramsManager;
            }
        }

        /// <summary>
        /// gets the URL to the server application root
        /// </summary>
        internal string WebAppRootUrl
        {
            get
            {
                // A null startup info yields null here, and InitializeBindingContext turns that
                // into an InvalidOperationException.
                if (StartupInfo == null)
                {
                    return null;
                }
                return StartupInfo.AppRoot;
            }
        }

        /// <summary>
        /// gets a boolean indicating whether this controller is being used to operate a workbook in Runtime mode
        /// </summary>
        internal bool IsRuntimeMode
        {
            get
            {
                // Test and Designtime both count as not runtime here; only StartupMode.Runtime
                // returns true.
                return StartupInfo.Mode == StartupMode.Runtime;
            }
        }

        /// <summary>
        /// compute workbook customization metadata hash in the context of this runtime workbook controller
        /// </summary>
        /// <value>the workbook customization metadata hash as a string</value>
        internal string WorkbookMetadataHashCode
        {
            get
            {
                // Null and empty both trigger computation, so the hash is computed on the first
                // read and then reused; this field is assigned nowhere else in the class.
                if (string.IsNullOrEmpty(m_metadataHash))
                {
                    m_metadataHash = CompDefCacheManager.WorkbookDefCache.GetHashCodeforMetadata();
                }
                return m_metadataHash;
            }
        }

        /// <summary>
        /// manages task panes
        /// </summary>
        public TaskPaneManager TaskPaneManager { get; private set; }

        /// <summary>
        /// gets a value indicating whether tamper check is off or needed or complete
        /// </summary>
        internal TamperCheckStatus TamperCheckStatus
        {
            // Reading this before InitializeBindingContext creates the tamper check handler throws
            // NullReferenceException.
            get { return m_tamperCheckHandler.TamperCheckStatus; }
        }

        /// <summary>
        /// gets object managing all runtime worksheets for this workbook
        /// </summary>
        internal WorksheetManager RuntimeWorksheets { get; private set; }

        /// <summary>
        /// gets the time zone manager
        /// </summary>
        internal TimeZoneManager TimeZoneManager { get; private set; }

        /// <summary>
        /// gets information about where runtime workbook app lives on disk and how it was launched
        /// </summary>
        internal WorkbookStartupInfo StartupInfo { get; private set; }

        /// <summary>
        /// gets the workbook configuration
        /// </summary>
        internal RuntimeConfiguration Configuration
        {
            get
            {
                if (m_configuration == null && !m_disposed)
                {
                    // Configuration is created on first read and filled from server data by
                    // HandleSessionEstablished through Load.
                    m_configuration = new RuntimeConfiguration(this);
                }
                return m_configuration;
            }
        }

        /// <summary>
        /// gets a boolean indicating whether this controller has been terminated
        /// </summary>
        internal bool IsTerminated { get; private set; }

        /// <summary>
        /// gets server metadata
        /// </summary>
        internal ServerInformation ServerInfo { get; private set; }

        /// <summary>
        /// gets the <see cref="WorkbookSettings"/>
        /// </summary>
        internal WorkbookSettings Settings { get; private set; }

        /// <summary>
        /// gets the root path to Remote Servlet
        /// </summary>
        internal string FullRemoteServletPath
        {
            // Plain concatenation with no separator added, so the root and path must already join
            // correctly; a root ending in app and a path of /svc give app/svc.
            get { return Settings.WebAppRoot + Settings.RemoteServletPath; }
        }

        /// <summary>
        /// gets a boolean indicating whether third-party code is running on this controller
        /// </summary>
        internal bool IsThreadRunning
        {
            // True only when a background action set exists and the worksheet it runs on belongs
            // to this controller; an action set running on another workbook gives false.
            get { return NonBlockingActionSet != null && NonBlockingActionSet.RuntimeWorksheet.Controller == this; }
        }

        /// <summary>
        /// Ensures that at least one web browser engine is available in the current environment
        /// </summary>
        internal void EnsureWebBrowser()
        {
            OracleWebView2.EnsureBrowserAvailable();
        }

        #endregion

        #region Methods       

        /// <summary>
        /// login to web application
        /// </summary>
        internal void Login()
        {
            Logger.CommonLogger.LogVerbose("entry");
            // Without a session manager nothing happens beyond a log line, which is the case
            // before InitializeBindingContext has run.
            if (m_sessionManager != null)
            {
                m_sessionManager.Logout(); // to ensure the account change is recognized on the server
                // Login always follows a fresh logout, so it starts a new session even when one
                // was already live.
                m_sessionManager.Login();
            }
            else
            {
                Logger.CommonLogger.LogVerbose("m_sessionManager=null");
            }
        }

        /// <summary>
        /// logs out from the web application
        /// </summary>
        internal void Logout()
        {
            // This overload shows the logout status message, unlike the shutdown and fatal-error
            // paths, which pass SuppressUI.Yes.
            Logout(SuppressUI.No);
        }

        /// <summary>
        /// handles a fatal error in this controller
        /// </summary>
        internal void ProcessFatalError()
        {
            // a web app session may not be meaningful after a fatal error, this covers the case
            EndWebAppSession();

            // allows primary workbook cleanup code to be run
            Terminate();

            // facilitates cleanup of aux workbooks
            RaiseFatalRuntimeErrorEvent();
        }

        /// <summary>
        /// Used for internal testing purposes only
        /// </summary>
        /// <param name="newValue"></param>
        [ExcludeFromCodeCoverage]
        internal void SetWebAppRoot(string newValue)
        {
            // Changing the root invalidates the session and everything built from it, so the whole
            // workbook is torn down and rebuilt.
            Settings.WebAppRoot = newValue;
            ReinitializeWorkbook();
        }

        /// <summary>
        /// called after a metadata refresh, etc., to fully reconstruct and reinitialize this workbook customization
        /// </summary>
        internal void ReinitializeWorkbook()
        {
            Logger.CommonLogger.LogVerbose("entry");

            // clear out internal worksheets before Terminate(). We can only clear the worksheets
            // if the workbook is still running and its data hasn't been flushed yet. This way,
            // the next time the workbook is saved the worksheets will be lost.
            RuntimeWorksheets.ClearAllData();

            // Clearing the flag stops LoadCustomizationMetadata's early return from skipping the
            // server fetch during the Initialize below.
            StartupInfo.IsCustomizationMetadataLoaded = false; // indicator of new load required

            // need to logout before Terminate() so Binding Context events are still hooked.
            // if we Terminate() first, then Logout(), the LogoutComplete event will not get
            // handled and we'll be stuck with the bindingContext's status as LoggedIn
            m_sessionManager.Logout();

            // restore state to what it was before initializer method was run
            Terminate();
            // Terminate left IsTerminated true. It is reset so the general catch in Initialize
            // will terminate again if a step throws.
            IsTerminated = false;

            try
            {
                // Initialize builds a new session manager, binding context, settings and task pane
                // manager rather than reusing the old ones.
                Initialize();
            }
            catch (Exception)
            {
                // A failure is swallowed only when the session manager reports it as a connection
                // failure; otherwise the original exception is rethrown to the caller.
                if (!TryReportConnectionFailure(ExcelCommonResources.WorkbookInitBusinessOperation, ExcelCommonResources.WorkbookInitFailureConsequence))
                {
                    throw;
                }
            }

            Logger.CommonLogger.LogVerbose("exit");
        }

        /// <summary>
        /// refresh the context menu in current context. A refresh is required for the ADFdi native context menu entry
        /// to be enabled/disabled depending on the state of the workbook cache
        /// </summary>
        internal void RefreshContextMenu()
        {
            if (m_contextMenu != null)   // this is null when initialization failed or not done yet
            {
                m_contextMenu.RefreshVisibility();
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// undo everything done during initializer step
        /// </summary>
        private void Terminate()
        {
            Logger.CommonLogger.LogVerbose("entry");
            // Panes are closed before TaskPaneManager is terminated and nulled further down,
            // because CloseTaskPanes does nothing once it is null.
            CloseTaskPanes();

            // user-triggered invocations may occur after termination, explicitly disable all worksheets
            RuntimeWorksheets.Terminate();
            // RibbonHelper stays null until the next Initialize assigns a new one, so ribbon code
            // reading it in between sees null.
            RibbonHelper = null;

            if (m_contextMenu != null)
            {
                m_contextMenu.Terminate();
                m_contextMenu = null;
            }

            // cache manager must be terminated after customization(s) are disabled
            if (m_cacheManager != null)
            {
                m_cacheManager.Terminate();
                m_cacheManager = null;
            }

            if (BindingContext != null)
            {
                // Handlers are detached before the context is terminated and dropped, so
                // SessionEstablished no longer reaches this controller from the old context.
                UnhookBindingContextEvents();
                BindingContext.Terminate();
                BindingContext = null;
            }

            if (TaskPaneManager != null)
            {
                TaskPaneManager.Terminate();
                TaskPaneManager = null;
            }

            // Workbook events are guarded by EventsHooked, so a later UnhookEvents call from
            // Dispose or ProcessMarkedAsFinal does not detach them a second time.
            UnhookEvents();
            // Set last; ReinitializeWorkbook clears it again before re-running Initialize.
            IsTerminated = true;
            Logger.CommonLogger.LogVerbose("exit");
        }

        /// <summary>
        /// ends a web app session (i.e. logout) if there are no ADFdi runtime workbooks left in this session of Excel
        /// </summary>
        private void EndWebAppSession()
        {
            if (m_sessionManager == null)
            {
                return;
            }

            // This workbook's own name is passed so it is excluded; the session is kept if any
            // other open workbook carries the runtime marker sheet.
            if (!AreThereOpenAdfdiRTWorkbooks(Workbook.Name))
            {
                // The logout is silent because this runs from ProcessFatalError, where an error is
                // already being handled.
                Logout(SuppressUI.Yes);
            }
        }

        /// <summary>
        /// logs out from the web application
        /// </summary>
        /// <param name="suppressUI">indicates whether to show UI</param>
        private void Logout(SuppressUI suppressUI)
        {
            Logger.CommonLogger.LogVerbose("SuppressUI={0}", suppressUI);
            if (m_sessionManager != null)
            {
                m_sessionManager.Logout();

                // Only SuppressUI.No shows the information box; SuppressUI.Yes logs out silently.
                if (suppressUI == SuppressUI.No)
                {
                    // Title and prompt come from GetOverride on the lazily created resource
                    // manager, so a disposed controller would have no manager to ask.
                    string msgTitle = ResourceManager.GetOverride("LOGOUT_STATUS_TITLE");
                    string msgStatus = ResourceManager.GetOverride("LOGOUT_STATUS_PROMPT");
                    MsgUtils.ReportInfo(msgTitle, msgStatus);
                }
            }
            else
            {
                Logger.CommonLogger.LogVerbose("m_sessionManager=null");
            }
        }

        /// <summary>
        /// determines whether there are open ADFdi runtime workbooks
        /// </summary>
        /// <param name="workbookToSkip">optional; name of a workbook to ignore for the check</param>
        /// <returns></returns>
        private static bool AreThereOpenAdfdiRTWorkbooks(string workbookToSkip)
        {
            ExcelWorkbook[] workbooks = ExcelApplication.Instance.GetWorkbooks();
            // A null or empty workbook list means no other workbook can hold the session, so the
            // caller may log out.
            if (workbooks == null || workbooks.Length == 0)
            {
                return false;
            }

            foreach (ExcelWorkbook siblingWorkbook in workbooks)
            {
                // Names are compared ordinally and without regard to case, and a null skip name
                // checks every workbook. For example, skipping Sales.xlsx also skips SALES.XLSX.
                if (workbookToSkip == null || !workbookToSkip.Equals(siblingWorkbook.Name, StringComparison.OrdinalIgnoreCase))
                {
                    if (IsAdfdiRTWorkbook(siblingWorkbook))
                    {
                        // Returns on the first marked workbook without scanning the rest.
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// determines whether the specified workbook is an ADFdi runtime workbook
        /// </summary>
        /// <param name="workbook"></param>
        /// <returns></returns>
        private static bool IsAdfdiRTWorkbook(ExcelWorkbook workbook)
        {
            // initialized (aka "marked") ADFdi runtime workbooks contain this internal worksheet we use to identify them
            return (workbook.GetWorksheetByName("_ADFDI_WorkbookData") != null);
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// handles workbook save event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleBeforeWorkbookSave(object sender, EventArgs e)
        {
            // Time zone state is saved and worksheet caches are flushed on every save. The handler
            // reads nothing from the event arguments, including the cancel flag.
            TimeZoneManager.SaveState();
            RuntimeWorksheets.FlushCaches();
        }

        #endregion

        #region Binding Context

        /// <summary>
        /// initializes <see cref="ADFBindingContext"/> for this controller's workbook
        /// </summary>
        /// <invariants>
        /// <item> <see cref="WorkbookSettings"/> must not be null before this method is called</item>
        /// </invariants>
        private void InitializeBindingContext()
        {
            // The session URL comes from StartupInfo.AppRoot through WebAppRootUrl, while the
            // servlet path and dialog size below come from Settings.
            string webAppRootUrl = WebAppRootUrl;
            if (webAppRootUrl == null)
            {
                throw new InvalidOperationException("webAppRoot cannot be null");
            }

            // Test mode skips the login confirmation and, further down, also marks tamper checking
            // as not required.
            bool bypassLoginConfirmation = (StartupInfo.Mode == StartupMode.Test);

            // The frame id reads Settings.WorkbookID, so InitializeSettings must have run before
            // this method.
            string workbookFrameId = GenerateWorkbookFrameId();
            m_sessionManager = new SessionManager(webAppRootUrl, workbookFrameId)
            {
                UserDataFolderName = ClientInfo.Instance.ProductShortName
            };
            // The servlet path and dialog size are copied from settings now, and
            // RefreshBindingContext copies them again after server metadata may have changed them.
            m_sessionManager.SetServletPath(Settings.RemoteServletPath);
            m_sessionManager.LoginOptions.DialogWidth = Settings.LoginWindowSize.Width;
            m_sessionManager.LoginOptions.DialogHeight = Settings.LoginWindowSize.Height;
            m_sessionManager.LoginOptions.BypassConfirmation = bypassLoginConfirmation;

            // The handler is keyed by the workbook id and keeps the status set by its own
            // constructor unless it is overridden just below.
            m_tamperCheckHandler = new TamperCheckHandler(this, Settings.WorkbookID);

            // Test mode or enabled customization marks tamper checking as not required. For
            // example, a Runtime-mode workbook with customization off keeps the handler's default
            // status.
            if (bypassLoginConfirmation || StartupInfo.IsCustomizationEnabled)
            {
                m_tamperCheckHandler.TamperCheckStatus = TamperCheckStatus.NotRequired;
            }

            // The handler is attached to the session manager before the binding context is read
            // from it.
            m_sessionManager.SetTamperCheckHandler(m_tamperCheckHandler);

            // Any handler on a previous context is detached before the reference is replaced, so
            // an old context does not keep calling HandleSessionEstablished.
            UnhookBindingContextEvents();
            BindingContext = m_sessionManager.BindingContext;
            // Hooking checks both the flag and a null context, so a session manager without a
            // binding context leaves the handler unattached.
            HookBindingContextEvents();
        }

        /// <summary>
        /// updates the existing login session manager to use correct options
        /// </summary>
        private void RefreshBindingContext()
        {
            // Unlike InitializeBindingContext, this keeps the existing session manager and only
            // re-applies servlet path and dialog size; the bypass flag and tamper handler are
            // untouched.
            m_sessionManager.SetServletPath(Settings.RemoteServletPath);
            m_sessionManager.LoginOptions.DialogWidth = Settings.LoginWindowSize.Width;
            m_sessionManager.LoginOptions.DialogHeight = Settings.LoginWindowSize.Height;
        }

        #endregion

        #region Metadata

        /// <summary>
        /// invoke the rule engine to fetch metadata from server and load it into memory
        /// </summary>
        private void LoadCustomizationMetadata()
        {
            // no metadata or log in necessary for test mode or non-customized workbook
            if (StartupInfo.Mode == StartupMode.Test ||
                !StartupInfo.IsCustomizationEnabled ||
                StartupInfo.IsCustomizationMetadataLoaded) // Do not refetch, if already loaded
            {
                return;
            }

            // fetch metadata from server using the metadata key found in the workbook definition
            RuntimeMetadataExporter exporter = new RuntimeMetadataExporter(this);
            // The server key is taken from StartupInfo.MetadataKey.
            string metadataKey = StartupInfo.MetadataKey;
            Logger.CommonLogger.LogVerbose("fetching metadata from server using key: {0}", metadataKey);
            try
            {
                // The server returns the metadata as XML, and the exporter imports it into the
                // current settings and the workbook caches.
                XDocument metadata = BindingContext.GetClientMetadataXml(metadataKey);
                exporter.Import(metadata, Settings);
            }
            catch (DataManagerErrors.MetadataReferenceInvalidException e)
            {
                // what client thinks of as 'metadata reference' is called 'key' on the server
                throw new RTErrors.LoadMetadataFailedException(e);
            }
            catch (DataManagerErrors.ClientMetadataMissingException e) // should not happen; indicates the key has expired prematurely
            {
                throw new RTErrors.LoadMetadataFailedException(e);
            }
            catch (DataManagerErrors.MetadataRetrievalErrorException e)
            {
                // All four server and cache errors are wrapped the same way, so Initialize sees a
                // single LoadMetadataFailedException and runs ProcessFatalError for any of them.
                throw new RTErrors.LoadMetadataFailedException(e);
            }
            catch (ExcelCommonErrors.MetadataCacheWriteException e) // file writing issues etc.
            {
                throw new RTErrors.LoadMetadataFailedException(e);
            }

            InitializeSettings(); // calling this after metadata has been loaded should find what is in the cache
            // The reloaded settings may carry a different servlet path or login window size, so
            // the existing session manager is updated rather than rebuilt.
            RefreshBindingContext();
            // Marked loaded only after import and settings refresh succeed, so a thrown failure
            // leaves the flag false and a later Initialize fetches again.
            StartupInfo.IsCustomizationMetadataLoaded = true;

            // The compatibility scan runs on the definition cache only after the server metadata
            // has been merged into it.
            CompDefCacheManager.ScanForCompatibility();
        }
    
        /// <summary>
        /// initializes <see cref="WorkbookSettings"/>
        /// </summary>
        /// <invariants>
        /// <item> <see cref="CompDefCacheManager"/> must be initialized before this method is called</item>
        /// </invariants>
        private void InitializeSettings()
        {
            WorkbookDefCache workbookDefCache = CompDefCacheManager.WorkbookDefCache;
            if (workbookDefCache == null)
            {
                // Inside Initialize this exception falls to the general catch, which terminates
                // the controller before rethrowing.
                throw new InvalidOperationException("WorkbookDefCache not found");
            }

            // Each call builds a fresh settings object from the current definition cache and
            // startup info, replacing the previous one.
            Settings = new WorkbookSettings(workbookDefCache, StartupInfo);

            // Prompt user for web app root path when it is not provided
            // Edit Webapproot command only invokes once a controller is defined in Excel context
            if (String.IsNullOrEmpty(Settings.WebAppRoot))
            {
                Logger.CommonLogger.LogVerbose("web app root is empty, prompt user for it");
                // EditWebAppRoot is reached through the lazily created command manager, called
                // here with false.
                CommandManager.EditWebAppRoot(false);
            }
        }

        #endregion

        #region Dispose Pattern

        /// <summary>
        /// releases the resources used by this controller
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Finalization is suppressed because the managed cleanup has already run.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Implementation of IDiposable.Dispose()
        /// </summary>
        /// <param name="disposing">used to differentiate between 
        /// a call to Dispose() Vs. the Finalizer</param>
        private void Dispose(bool disposing)
        {
            // A second Dispose call, or the finalizer after a Dispose, returns here.
            if (m_disposed)
            {
                return;
            }

            // Set before the cleanup, so the lazy properties return null from now on instead of
            // building new managers.
            m_disposed = true;
            if (!disposing)
            {
                // disposing is false when a call is made from a Finalizer. Don't do Managed cleanup when the Finalizer triggers a Dispose.
                return;
            }

            // Detaches workbook, worksheet, context menu and binding context events so the host
            // stops calling into a disposed controller.
            UnhookEvents();

            DisposeManagedObjects();
        }

        /// <summary>
        /// disposes managed objects
        /// </summary>
        private void DisposeManagedObjects()
        {
            if (BindingContext != null)
            {
                // The binding context is disposed before the session manager that supplied it.
                BindingContext.Dispose();
                BindingContext = null;
            }

            if (m_sessionManager != null)
            {
                m_sessionManager.Dispose();
                m_sessionManager = null;
            }

            // The task pane manager is only dropped here, not terminated.
            TaskPaneManager = null;
            
            // Removing the map entry drops the static reference that kept this controller
            // reachable.
            RemoveGlobalController();
        }

        #endregion

        #region Workbook window stuff

        /// <summary>
        /// generates an id to be used as JavaScript window ID
        /// </summary>
        /// <returns></returns>
        private string GenerateWorkbookFrameId()
        {
            StringBuilder buf = new StringBuilder(Workbook.Name);
            // A random number separates two opens of the same workbook name. For example, name
            // Sales.xlsx, random 4821 and workbook id W7 give Sales.xlsx4821_W7.
            buf.Append(new Random().Next());
            buf.Append('_');
            buf.Append(Settings.WorkbookID);
            string workbookFrameId = buf.ToString();
            return workbookFrameId;
        }
        #endregion

        #region Task panes

        /// <summary>
        /// closes task panes associated with this instance by the time ExcelController.Terminate() is called
        /// </summary>
        private void CloseTaskPanes()
        {
            if (TaskPaneManager != null)
            {
                // Each runtime worksheet is handed to the task pane manager's shutdown handler in
                // turn.
                foreach (RuntimeWorksheet rtWorksheet in RuntimeWorksheets.GetWorksheets())
                {
                    TaskPaneManager.HandleWorksheetShutdown(rtWorksheet);
                }
            }
        }
        #endregion

        #region Time Zone Conversion Sensitivity
        /// <summary>
        /// sets the default time zone conversion mode and checks for time zone 
        /// conflicts wherein the client time zone was changed between different
        /// ADFdi sessions
        /// </summary>
        private void InitializeTimeZoneInfo()
        {
            // The default conversion mode passed to every new time zone manager is NotRequired.
            TimeZoneConversionMode defaultTzConversionMode = TimeZoneConversionMode.NotRequired;
            TimeZoneManager = new TimeZoneManager(this, defaultTzConversionMode);

            TzSensitivity tzSensitivity;
            // tzSensitivity is used only in the log line of the no-conflict branch.
            if (TimeZoneManager.CheckForConflict(out tzSensitivity))
            {
                ProcessConflictingTimeZone();
            }
            else
            {
                Logger.CommonLogger.LogVerbose("no time zone conflict: {0}", tzSensitivity);
            }
        }

        /// <summary>
        /// handles an error during time zone conversion
        /// </summary>
        private void ProcessConflictingTimeZone()
        {
            // The dialog result decides conversion; declining leaves the values as they are, and
            // initialization continues.
            if (TimeZoneManager.ShowConflictDialog(false))
            {
                // user opted to translate time zone sensitive values
                TimeZoneManager.ConvertTimeZoneSensitiveData();
            }
        }
        #endregion

        #region Helpers for user-triggered commands

        /// <summary>
        /// Checks if a command should be blocked due to the operation of the NonBlockingService<T> background service.
        /// If the command should be blocked, then it will display the proper warning dialog.
        /// </summary>
        /// <param name="context">Context (e.g. dailog title) to display on the warning dialog</param>
        /// <param name="controllerSpecific">Set to true if the command should only be blocked if the background service is operating 
        /// on the same controller as the invoking command. Set to false if the command should be blocked regardless of the controller</param>
        /// <returns>True if the command should be blocked and a warming dialog is displayed</returns>
        internal bool ShouldBlockCommand(string context, bool controllerSpecific)
        {
            if (NonBlockingActionSet == null)
            {
                // No background action set means no command is blocked.
                return false;
            }
            // For example, with an action set running on workbook A, a call on B's controller
            // returns false when controllerSpecific is true; when it is false, the warning is
            // shown and true is returned.
            if (controllerSpecific && !IsThreadRunning)
            {
                return false;
            }

            // Key tip markers are stripped from the context before it appears in the warning.
            NonBlockingActionSet.ShowBusyWarning(NonBlockingResources.CommandBlockedWhileBusy, DialogUtils.StripKeyTip(context));
            return true;
        }

        /// <summary>
        /// the action set currently running in the background, if any
        /// </summary>
        internal static RTActionCollection NonBlockingActionSet { get; set; }

        #endregion

        #region Worksheet Events

        /// <summary>
        /// returns the RuntimeWorksheet that should respond to activate event
        /// </summary>
        /// <param name="worksheet"></param>
        /// <returns></returns>
        private RuntimeWorksheet FindRTWorksheetForActivate(ExcelWorksheet worksheet)
        {
            RuntimeWorksheet rtWorksheet = RuntimeWorksheets.FindWorksheet(worksheet);
            // Sheets the worksheet manager does not know about get no activation handling.
            if (rtWorksheet == null)
            {
                //not one of our worksheets
                return null;
            }
            // Terminated worksheets are never activated.
            if (rtWorksheet.IsTerminated)
            {
                //shouldn't do anything with a terminated worksheet
                return null;
            }
            // A disabled sheet is still returned when its activation was blocked earlier, so that
            // pending activation can run; other disabled sheets are ignored.
            if (rtWorksheet.IsDisabled && !rtWorksheet.ActivateWorksheetBlocked)
            {
                return null;
            }

            return rtWorksheet;
        }

        /// <summary>
        /// handles worksheet activated event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleWorksheetActivated(object sender, WorksheetEventArgs e)
        {
            RuntimeWorksheet rtWorksheet = FindRTWorksheetForActivate(e.Worksheet);
            if (rtWorksheet != null)
            {
                // Activation goes through the runtime worksheet, not the host sheet object.
                rtWorksheet.ActivateWorksheet();
            }
        }

        /// <summary>
        /// handles workbook activated (e.g. when another workbook's window is minimized) event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleWorkbookActivated(object sender, WorkbookEventArgs e)
        {
            // The workbook's active sheet is looked up, and it is activated only when its
            // activation had been blocked.
            RuntimeWorksheet rtWorksheet = FindRTWorksheetForActivate(e.Workbook.ActiveSheet);
            if (rtWorksheet != null && rtWorksheet.ActivateWorksheetBlocked)
            {
                rtWorksheet.ActivateWorksheet();
            }
        }

        /// <summary>
        /// handles worksheet deactivated event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleWorksheetDeactivated(object sender, WorksheetEventArgs e)
        {
            RuntimeWorksheet rtWorksheet = RuntimeWorksheets.FindWorksheet(e.Worksheet);
            if (rtWorksheet == null)
            {
                //not one of our worksheets
                return;
            }
            // Sheets that are not yet initialized are skipped before TaskPaneManager is touched.
            if (!rtWorksheet.IsInitialized)
            {
                return;
            }
            // Terminate unhooks this handler and nulls TaskPaneManager together, so the handler
            // does not run against a null manager afterwards.
            TaskPaneManager.HandleWorksheetDeactivate(rtWorksheet);
        }

        #endregion

        #region Other events

        /// <summary>
        /// when this is raised, it signals runtime to shut down that workbook because
        /// whatever the user is doing in this worksheet's DesignTime should not result
        /// in a true and accurate runtime functioning
        /// </summary>
        public event EventHandler FatalRuntimeErrorEvent;

        /// <summary>
        /// raises the fatal runtime error event
        /// </summary>
        private void RaiseFatalRuntimeErrorEvent()
        {
            // The workbook, not the controller, is passed as sender; with no subscribers nothing
            // happens.
            FatalRuntimeErrorEvent?.Invoke(Workbook, EventArgs.Empty);
        }

        /// <summary>
        /// hints that the runtime customizations are to change and the ribbon should probably change to reflect that
        /// </summary>
        public event EventHandler RibbonRefreshRequest;

        /// <summary>
        /// raises the name ribbon refresh request event
        /// </summary>
        internal void RaiseRibbonRefreshRequestEvent()
        {
            // Refreshes are dropped for the whole shutdown once HandleWorkbookShutdown has set the
            // flag.
            if (IsShuttingDown)
            {
                Logger.CommonLogger.LogVerbose("workbook is shutting down, skipping ribbon refresh event");
                return;
            }
            // Reference comparison with the application's active workbook, so a controller for a
            // background workbook never raises the refresh.
            if (Workbook != Workbook.Application.ActiveWorkbook)
            {
                Logger.CommonLogger.LogVerbose("controller workbook {0} is not active, skipping ribbon refresh event", Workbook);
                return;
            }

            if (RibbonRefreshRequest != null)
            {
                Logger.CommonLogger.LogVerbose("raising ribbon refresh event");
                // Unlike the fatal error event, this one passes the controller itself as sender.
                RibbonRefreshRequest.Invoke(this, EventArgs.Empty);
            }
            else
            {
                Logger.CommonLogger.LogVerbose("skipping: no subscribers");
            }
        }

        #endregion

        #region Event Hooking

        /// <summary>
        /// gets a value indicating whether this class has hooked all events it is interested in receiving from the Excel Workbook being managed
        /// </summary>
        private bool EventsHooked { get; set; }

        /// <summary>
        /// hooks excel events to internal handlers
        /// </summary>
        public void HookEvents()
        {
            // The flag makes repeated calls, such as Initialize running again after a
            // reinitialize, attach each handler only once.
            if (EventsHooked)
            {
                return;
            }

            // The save handler takes plain EventArgs and is bound to the cancel-args delegate type
            // through parameter contravariance.
            Workbook.BeforeSave += new EventHandler<CancelWorkbookEventArgs>(HandleBeforeWorkbookSave);
            Workbook.Activated += new EventHandler<WorkbookEventArgs>(HandleWorkbookActivated);
            Workbook.WorksheetActivated += HandleWorksheetActivated;
            Workbook.WorksheetDeactivated += HandleWorksheetDeactivated;

            EventsHooked = true;
        }

        /// <summary>
        /// un-hooks excel events to internal handlers
        /// </summary>
        public void UnhookEvents()
        {
            // Context menu, worksheet and binding context events are detached on every call; only
            // the workbook events below are guarded by the flag.
            if (m_contextMenu != null)
            {
                m_contextMenu.UnhookEvents();
            }

            RuntimeWorksheets.UnhookEvents();

            UnhookBindingContextEvents();

            if (!EventsHooked)
            {
                return;
            }

            // Removal with a new delegate instance works because delegates compare equal when
            // their target and method match.
            Workbook.BeforeSave -= new EventHandler<CancelWorkbookEventArgs>(HandleBeforeWorkbookSave);
            Workbook.Activated -= new EventHandler<WorkbookEventArgs>(HandleWorkbookActivated);
            Workbook.WorksheetActivated -= HandleWorksheetActivated;
            Workbook.WorksheetDeactivated -= HandleWorksheetDeactivated;

            EventsHooked = false;
        }

        #endregion

        #region Session Manager Event Handlers

        /// <summary>
        /// handles a session established event from <see cref="ADFBindingContext"/>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void HandleSessionEstablished(object sender, SessionEstablishedEventArgs args)
        {
            if (args == null)
            {
                // Both checks throw inside the event raise, so the exception travels back to
                // whatever raised SessionEstablished.
                throw new ArgumentNullException("args");
            }
            
            ServerInformation metadata = args.ServerInfo;
            if (metadata == null)
            {
                throw new InvalidOperationException("SessionEstablishedEventArgs.ServerInfo cannot be null");
            }

            // Configuration is loaded from the server information before ServerInfo is stored and
            // before the version check runs.
            Configuration.Load(metadata);
            ServerInfo = metadata;

            // Failures of the version check are caught and logged inside it, so they never escape
            // into the session event.
            CheckForVersionMismatch(metadata);
        }

        #region Event Hooking

        /// <summary>
        /// hooks events on <see cref="ADFBindingContext"/>
        /// </summary>
        private void HookBindingContextEvents()
        {
            // An early return when already hooked means a context never gets this handler twice.
            if (BindingContextEventsAreHooked)
            {
                Logger.CommonLogger.LogVerbose("not hooking events, already hooked");
                return;
            }
            if (BindingContext == null)
            {
                Logger.CommonLogger.LogVerbose("not hooking events, binding context is null");
                return;
            }

            BindingContext.SessionEstablished += new EventHandler<SessionEstablishedEventArgs>(HandleSessionEstablished);
            BindingContextEventsAreHooked = true;
        }

        /// <summary>
        /// un-hooks events on <see cref="ADFBindingContext"/>
        /// </summary>
        private void UnhookBindingContextEvents()
        {
            // A null context or an unhooked state makes this a no-op, so Terminate, UnhookEvents
            // and InitializeBindingContext can all call it freely.
            if (BindingContext == null)
            {
                return;
            }

            if (!BindingContextEventsAreHooked)
            {
                return;
            }

            BindingContext.SessionEstablished -= new EventHandler<SessionEstablishedEventArgs>(HandleSessionEstablished);

            BindingContextEventsAreHooked = false;
        }

        /// <summary>
        /// gets a value indicating whether root binding context event are currently hooked
        /// </summary>
        private bool BindingContextEventsAreHooked { get; set; }

        #endregion

        #endregion

        #region Version Mismatch

        /// <summary>
        /// the sibling value of <see cref="ExcelWorkbook.FullName"/>,
        /// but that value is set according to workbook save-as operations;
        /// this this value is cached in the constructor and is guaranteed to
        /// be what the host application provided upon initial load
        /// </summary>
        private string OriginalWorkbookFullName { get; set; }

        /// <summary>
        /// gets a value indicating whether the workbook is shutting down
        /// </summary>
        private bool IsShuttingDown { get; set; }

        /// <summary>
        /// checks if the ShowUpgradeReminder is set in the client side and version on the server side is not as expected </summary>
        /// <param name="serverInfo">version information on the server/component</param>
        private void CheckForVersionMismatch(ServerInformation serverInfo)
        {
            try
            {
                // The checker is built from the server information delivered with the session.
                ClientServerVersionChecker versionChecker = new ClientServerVersionChecker(serverInfo);
                // Nothing happens unless the checker asks for notification and also reports an
                // upgrade case.
                if (!versionChecker.ShouldNotify())
                {
                    return;
                }

                //Notification for upgrade needed when the client version is higher than the server version
                if (versionChecker.IsVersionUpgrade())
                {
                    // The response runs inside InvokeWithLoginDialogHidden on the session manager,
                    // so the session manager must still exist here.
                    m_sessionManager.InvokeWithLoginDialogHidden(delegate
                    {
                        // Installs for all users only log the mismatch; per-user installs ask the
                        // user, passing the same root-plus-servlet string as
                        // FullRemoteServletPath.
                        if (InstallerInfo.Instance.IsInstalledForAllUsers)
                        {
                            versionChecker.LogClientServerMismatch();
                        }
                        else
                        {
                            versionChecker.HaveUserRespondToMismatch(Settings.WebAppRoot + Settings.RemoteServletPath);
                        }
                    });
                }
            }
            catch (Exception e)
            {
                // Any failure, including one from the user prompt, becomes a warning in the log,
                // so a version check never fails the session.
                Logger.CommonLogger.LogWarning(e, RTResources.MsgWarningExceptionDuringVersionCheck);
            }
        }

        #endregion

        #region Last standing runtime controller

        /// <summary>
        /// gets the runtime controller of the active workbook, if any
        /// </summary>
        internal static ExcelController CurrentController
        {
            get
            {
                // The active workbook is read outside the lock; only the map lookup is locked.
                ExcelWorkbook activeWorkbook = ExcelApplication.Instance.ActiveWorkbook;
                if (activeWorkbook == null)
                {
                    return null;
                }

                lock (s_lock)
                {
                    ExcelController cachedController;
                    // The lookup finds a controller only when the active workbook matches a
                    // registered key under the workbook type's equality; otherwise the result is
                    // null.
                    return s_mapControllers.TryGetValue(activeWorkbook, out cachedController) ? cachedController : null;
                }
            }
        }

        #endregion

        #region helpers

        /// <summary>
        /// enum for logout behavior
        /// </summary>
        private enum SuppressUI
        {
            /// <summary>
            /// Yes logs out without the status message box.
            /// </summary>
            Yes,
            /// <summary>
            /// No shows the logout status message after logging out.
            /// </summary>
            No
        }

        /// <summary>
        /// gets a boolean indicating whether the metadata validation rules should be invoked after loading metadata
        /// </summary>
        internal static bool ShouldValidateMetadata
        {
            get
            {
                // Validation is tied to verbose logging, so changing the log level changes whether
                // Initialize runs the validation rules.
                return Logger.CommonLogger.IsVerbose;
            }
        }

        #endregion
    }
}
