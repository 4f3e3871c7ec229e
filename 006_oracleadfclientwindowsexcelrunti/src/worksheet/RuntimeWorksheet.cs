/*
 * Binds one worksheet to a server-side binding container and manages that binding's lifecycle from
 * setup to teardown. Activation or an action set triggers Initialize. It resolves binding metadata
 * from memory, then the metadata cache, then the server. It then binds components and raises the
 * startup and activate events. Terminate undoes this in reverse: it unhooks listeners, unprotects
 * the sheet, clears filters, terminates components and restores the name the sheet had at
 * construction. Enable and Disable toggle event wiring. A non-blocking action set running on
 * another worksheet can block this sheet's activation until it finishes.
 */
using System;
using System.Windows.Forms;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.general;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.common_internal;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.datamanager.res;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.compdef.cache;
using oracle.adf.client.windows.excel.common.eventargs;
using oracle.adf.client.windows.excel.common.res;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.cache;
using oracle.adf.client.windows.excel.runtime.expression;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.excel.runtime.uicomponent;

using BindingID = oracle.adf.client.windows.excel.common.compdef.BindingID;

namespace oracle.adf.client.windows.excel.runtime.worksheet
{
    /// <summary>
    /// Several collaborators are created lazily on first property access. Terminate and Disable
    /// reach them through those getters, so they exist even if initialization never ran.
    /// </summary>
    internal sealed class RuntimeWorksheet : IEventListener, IDisableable, IDisposable
    {
        // Events
        internal event EventHandler StartupEvent;
        internal event EventHandler ActivateEvent;
        internal event EventHandler DeactivateEvent;
        internal event EventHandler ShutdownEvent;
        internal event EventHandler ActionSetInvokedEvent;

        /// <summary>
        /// Holds the sheet name captured at the end of the constructor, before any title expression
        /// renames the sheet. Terminate writes it back and filter-clearing logs use it.
        /// </summary>
        private string m_oldSheetName = string.Empty;
        /// <summary>
        /// A second binding container with the same context and id as BindingContainer. The
        /// CheckDynamicColumnsBindingContainer getter builds it on demand, and
        /// UnhookCheckDynamicColumnsBCEvents discards it.
        /// </summary>
        private BindingContainer m_bcCheckDynamicColumns;
        private WorksheetComponentManager m_componentManager;
        private WorksheetProtector m_protector;
        private HiddenCacheColumn m_hiddenCacheColumn;
        private WorksheetChangeTracker m_changeTracker;
        private WorksheetListManager m_listManager;
        private WorksheetActionManager m_actionManager;
        private WorksheetTimeZoneHelper m_tzHelper;
        /// <summary>
        /// Set only when HookBCEvents attached the parameter listeners to BindingContainer.
        /// UnhookBCEvents removes them only when this is true, so unhooking twice is harmless.
        /// </summary>
        private bool m_BClistenersHooked;
        /// <summary>
        /// Created only on first load or when the server context asks for parameters to be sent. It
        /// is null otherwise, so every use checks it or runs only under one of those conditions.
        /// </summary>
        private BindingContainerParameters m_bcParameters;
        private bool m_sendSessionParameters;
        /// <summary>
        /// Tracks the metadata listener attached to m_bcCheckDynamicColumns, separately from the
        /// main container's listeners.
        /// </summary>
        private bool m_specialBClistenerHooked;
        /// <summary>
        /// Keeps only the most recently shown validation popup, which is the one Dispose releases.
        /// </summary>
        private ErrorPopup m_popup;

        /// <summary>
        /// Initializes a new instance of the RuntimeWorksheet class.
        /// </summary>
        internal RuntimeWorksheet(ExcelController controller, ExcelWorksheet worksheet, WorksheetDefCache worksheetDefCache)
        {
            if (controller == null)
            {
                throw new ArgumentNullException("controller");
            }
            if (worksheet == null)
            {
                throw new ArgumentNullException("worksheet");
            }
            if (worksheetDefCache == null)
            {
                throw new ArgumentNullException("worksheetDefCache");
            }

            // DefCache must be assigned before the BindingContainer lookup, because WorksheetDef
            // reads through DefCache.
            Controller = controller;
            Worksheet = worksheet;
            DefCache = worksheetDefCache;
            BindingContainer = Controller.BindingContext.GetBindingContainer(WorksheetDef.PageDef.PageDef);
            WorksheetCache = Controller.CacheManager.WorkbookCache.GetWorksheetCache(worksheet);
            // On first load there is nothing cached to read, so marking the cache as already read
            // makes ReadCacheDataIfNecessary skip it.
            if (WorksheetCache.IsFirstLoad)
            {
                Logger.CommonLogger.LogVerbose("first load for worksheet, no cached data");
                HaveReadCache = true;
            }
            DisablementMode = DisablementMode.NotSet;
            // BCSetupHelper must exist before HookEvents below, which hooks its events.
            BCSetupHelper = new RuntimeBCSetupHelper(this, BindingContainer, GetSetupActionID());
            Authorizer = new RuntimeWorksheetAuthorizer(this);
            // Range locking follows the definition's protection mode. Any mode other than None
            // turns it on.
            ApplyRangeLocking =
                WorksheetDef.Protection.Mode != ProtectionMode.None;
            IsDataEntryValidationEnabled =
                Controller.Settings.IsDataEntryValidationEnabled;
            IsRejectExcelErrorsEnabled =
                Controller.Settings.IsRejectExcelErrorsEnabled;

            ServerContextGroup serverContext = WorksheetDef.ServerContext;
            // Cache data contexts are built only when the server context names a non-empty ID
            // attribute or lists at least one cache data context. Otherwise CacheDataContexts
            // stays null and later Bind/Terminate calls skip it.
            if ((serverContext.IDAttributeID != null && !string.IsNullOrEmpty(serverContext.IDAttributeID.ID))
                || (serverContext.CacheDataContexts != null && serverContext.CacheDataContexts.Length > 0))
            {
                CacheDataContexts = new RTCacheDataContextCollection(this, serverContext.IDAttributeID, serverContext.CacheDataContexts);
            }
            m_sendSessionParameters = serverContext.SendParameters;
            HookEvents();
            m_oldSheetName = Worksheet.Name;
        }

        internal BindingContainer BindingContainer { get; private set; }
        internal ExcelController Controller { get; private set; }
        internal ExcelWorksheet Worksheet { get; private set; }
        internal bool SessionEstablishedInInit { get; private set; }
        internal string WorksheetName
        {
            get { return Worksheet.Name; }
        }
        internal RuntimeWorksheetCache WorksheetCache { get; private set; }
        internal RTCacheDataContextCollection CacheDataContexts { get; private set; }
        internal WorksheetErrors ErrorsComponents { get; private set; }
        internal bool ApplyRangeLocking { get; private set; }
        internal bool IsDataEntryValidationEnabled { get; private set; }
        internal bool IsRejectExcelErrorsEnabled { get; private set; }

        /// <summary>
        /// Returns the dynamic-columns container, building it on first use. After
        /// UnhookCheckDynamicColumnsBCEvents nulls the field, the next access builds a fresh one.
        /// </summary>
        internal BindingContainer CheckDynamicColumnsBindingContainer
        {
            get
            {
                if (m_bcCheckDynamicColumns == null)
                {
                    InitializeCheckDynamicColumnsBC();
                }
                return m_bcCheckDynamicColumns;
            }
        }
        internal bool IsDeleted
        {
            get { return Worksheet.IsDeleted; }
        }
        internal WorksheetComponentManager ComponentManager
        {
            get
            {
                if (m_componentManager == null)
                {
                    m_componentManager = new WorksheetComponentManager(this);
                }
                return m_componentManager;
            }
        }
        internal bool IsTerminated { get; private set; }
        internal WorksheetDefCache DefCache { get; private set; }
        internal Worksheet WorksheetDef
        {
            get { return DefCache.WorksheetDef; }
        }
        internal WorksheetProtector Protector
        {
            get
            {
                if (m_protector == null)
                {
                    m_protector = new WorksheetProtector(this);
                }
                return m_protector;
            }
        }
        internal HiddenCacheColumn CacheColumn
        {
            get
            {
                if (m_hiddenCacheColumn == null)
                {
                    m_hiddenCacheColumn = new HiddenCacheColumn(this);
                }
                return m_hiddenCacheColumn;
            }
        }
        internal WorksheetChangeTracker ChangeTracker
        {
            get
            {
                if (m_changeTracker == null)
                {
                    m_changeTracker = new WorksheetChangeTracker(this);
                }
                return m_changeTracker;
            }
        }
        internal WorksheetListManager ListManager
        {
            get
            {
                if (m_listManager == null)
                {
                    m_listManager = new WorksheetListManager(this);
                }
                return m_listManager;
            }
        }
        internal WorksheetActionManager ActionManager
        {
            get
            {
                if (m_actionManager == null)
                {
                    m_actionManager = new WorksheetActionManager(this);
                }
                return m_actionManager;
            }
        }
        internal WorksheetTimeZoneHelper TimeZoneHelper
        {
            get
            {
                if (m_tzHelper == null)
                {
                    m_tzHelper = new WorksheetTimeZoneHelper(this);
                }
                return m_tzHelper;
            }
        }
        /// <summary>
        /// True only after both InitializeComponents and InitializeUI have completed.
        /// Initialize(false) therefore leaves this false.
        /// </summary>
        internal bool IsInitialized
        {
            get { return AreComponentsInitialized && IsUiInitialized; }
        }
        internal bool AreComponentsInitialized { get; set; }
        internal BindingContainerMetadataCache BCMetadataCache
        {
            get { return Controller.CacheManager.BindingContainerMetadataCache; }
        }
        internal RuntimeWorksheetAuthorizer Authorizer { get; set; }
        internal bool ActivateWorksheetBlocked { get; private set; }
        internal bool HasTooltips { get; set; }
        internal bool IsShuttingDown { get; private set; }

        /// <summary>
        /// Deactivate is raised before shutdown. IsShuttingDown is true only while those handlers
        /// run, so they can tell a shutdown from an ordinary deactivation. A deleted sheet raises
        /// neither event.
        /// </summary>
        internal void Shutdown()
        {
            if (IsDeleted)
            {
                return;
            }
            try
            {
                IsShuttingDown = true;

                RaiseDeactivateEvent();
                RaiseShutdownEvent();
            }
            finally
            {
                IsShuttingDown = false;
            }
        }

        internal void Terminate()
        {
            // Terminate runs once. Later calls return immediately.
            if (IsTerminated)
            {
                return;
            }

            // Listeners are removed first so that the unprotect, unhide and rename steps below do
            // not trigger this worksheet's own handlers.
            UnhookEvents();
            Worksheet.EnableEdits();
            Protector.Unprotect();
            if (!IsDeleted)
            {
                ClearWorksheetFilters("Terminate");
            }

            // Makes sure cached data has been read into this worksheet before its components are
            // torn down. On first load this does nothing, because the constructor already marked
            // the cache as read.
            ReadCacheDataIfNecessary();
            ComponentManager.Terminate();

            if (CacheDataContexts != null)
            {
                CacheDataContexts.Terminate();
                CacheDataContexts = null;
            }

            // Restore original sheet name
            if (!IsDeleted && m_oldSheetName != Worksheet.Name)
            {
                Worksheet.SetName(m_oldSheetName);
            }

            UnhookCheckDynamicColumnsBCEvents();
            UnhookBCEvents();
            BCSetupHelper.Terminate();
            Authorizer.Terminate();

            // Set last, so an exception part-way through leaves the worksheet unterminated and a
            // later call retries.
            IsTerminated = true;
        }

        /// <summary>
        /// Detaches the setup helper and parameter listener from the dynamic-columns container,
        /// then drops it. It does nothing if that container was never built.
        /// </summary>
        internal void UnhookCheckDynamicColumnsBCEvents()
        {
            if (m_bcCheckDynamicColumns != null)
            {
                if (BCDynColSetupHelper != null)
                {
                    BCDynColSetupHelper.UnhookEvents();
                    BCDynColSetupHelper = null;
                }

                if (m_specialBClistenerHooked)
                {
                    m_bcCheckDynamicColumns.BeforeGetMetadataFromServer -= m_bcParameters.SetParamsOnBindingContainer;
                    m_specialBClistenerHooked = false;
                }
                m_bcCheckDynamicColumns = null;
            }
        }

        /// <summary>
        /// Always returns true. Registration is delegated to the controller's task pane manager.
        /// </summary>
        internal bool RegisterAndShowWebBrowserTaskPane(string id, string title, string url)
        {
            Controller.TaskPaneManager.RegisterAndShowWebBrowserTaskPane(this, id, title, url);
            return true;
        }

        /// <summary>
        /// Writes the worksheet cache first, then flushes the time zone helper.
        /// </summary>
        internal void FlushCache()
        {
            WorksheetCache.WriteCacheData(this);
            TimeZoneHelper.Flush();
        }

        /// <summary>
        /// Binds the definition's title expression and renames the sheet to its value. A missing or
        /// empty expression, or an expression that evaluates to null or empty, leaves the name
        /// unchanged.
        /// </summary>
        internal void UpdateWorksheetTitle()
        {
            LabelExpression titleExpression = WorksheetDef.Title;

            if ((titleExpression == null) || string.IsNullOrEmpty(titleExpression.Value))
            {
                return;
            }

            RTLabelExpression RTExpr = new RTLabelExpression(this, this, titleExpression);
            RTExpr.PropertyName = "Worksheet.Title";
            RTExpr.Bind();

            string newSheetName = RTExpr.Value;
            if (string.IsNullOrEmpty(newSheetName))
            {
                Logger.CommonLogger.LogVerbose("The title expression evaluated to empty/null. Title not changed.");
                return;
            }

            // Set worksheet name
            Worksheet.SetName(newSheetName);
        }

        /// <summary>
        /// Skips everything while activation is blocked by another sheet's non-blocking action set.
        /// An initialized sheet just raises Activate. Otherwise it initializes with protection
        /// lifted, then re-protects. The task pane manager is told about the activation only when
        /// the worksheet ends up initialized.
        /// </summary>
        internal void ActivateWorksheet()
        {
            if (ShouldBlockActivateWorksheet())
            {
                return;
            }
            Logger.CommonLogger.LogVerbose("Activating {0}", Worksheet.Name);

            if (IsInitialized)
            {
                RaiseActivateEvent();
            }
            else
            {
                // Don't want to allow user input while we're initializing, because that
                // could leave the worksheet in an inconsistent state ( in case the init fails).
                Protector.InvokeUnprotected(Initialize);
                // Re-protects even when Initialize failed, because Initialize catches and reports
                // its own errors instead of throwing most of them.
                Protector.Protect();

                if (!IsInitialized)
                {
                    return;
                }
                // With a non-blocking init event, InitializeUI skips raising startup/activate.
                // They are raised here, after protection is back on.
                if (HasNonBlockingInitEvent)
                {
                    RaiseInitEvents();
                }
            }
            Controller.TaskPaneManager.ProcessWorksheetActivation(this);
        }

        /// <summary>
        /// Does nothing unless a filter is active. Showing the filtered-out rows is done with
        /// protection lifted, because a protected sheet may not allow the change.
        /// </summary>
        internal void ClearWorksheetFilters(string operation)
        {
            if (!Worksheet.IsFilterActive())
            {
                return;
            }

            Logger.CommonLogger.LogInfo("Clearing Excel filters on worksheet '{0}' for operation '{1}'", m_oldSheetName, operation);

            Protector.InvokeUnprotected(Worksheet.ShowHiddenFilteredRows);
        }

        /// <summary>
        /// Returns true while startup/activate handlers are running, so an action set triggered by
        /// those handlers does not start a second initialization. Otherwise it initializes on
        /// demand and proceeds only if that fully succeeded.
        /// </summary>
        internal bool PrepareToExecuteActionSet()
        {
            if (IsExecutingInitializationEvents)
            {
                return true;
            }

            if (IsInitialized)
            {
                return true;
            }

            Logger.CommonLogger.LogVerbose("worksheet needs to be initialized");
            Initialize();
            bool rVal = IsInitialized;
            Logger.CommonLogger.LogVerbose("exit - proceed with action set: {0}", rVal);
            return rVal;
        }

        private void Initialize()
        {
            Initialize(true);
        }

        /// <summary>
        /// Components are always initialized. The UI part, which raises the init events and lays
        /// out cells on first load, runs only when initializeUI is true. Screen updating is
        /// suspended around the UI work and restored in finally, and only if it was on to begin
        /// with. The early return for initializeUI false still passes through finally, where the
        /// flag is false.
        /// </summary>
        internal void Initialize(bool initializeUI)
        {
            Logger.CommonLogger.LogVerbose("Initializing {0} (IsInitialized: {1})", Worksheet.Name, IsInitialized);
            bool turnedScreenUpdateOn = false;
            try
            {
                // Captured before InitializeComponents so both phases see the same value.
                // InitializeUI clears the flag on the cache afterwards.
                bool isFirstLoad = WorksheetCache.IsFirstLoad;

                InitializeComponents(isFirstLoad);
                if (!initializeUI)
                {
                    return;
                }

                // No need to reset it if it wasn't set before
                turnedScreenUpdateOn = ExcelApplication.Instance.ScreenUpdating;
                if (turnedScreenUpdateOn)
                {
                    ExcelApplication.Instance.ScreenUpdating = false;
                }

                InitializeUI(isFirstLoad);
            }
            catch (DataManagerErrors.UserSessionRequiredException connectionException)
            {
                ProcessConnectionFailure(connectionException);
            }
            catch (DataManagerErrors.ConnectionCanceledException cancelEvent)
            {
                ProcessConnectionFailure(cancelEvent);
            }
            catch (DataManagerErrors.BindingContainerAuthorizationFailureException secException)
            {
                RuntimeWorksheetAuthorizer.ReportAuthorizationFailure(secException);
            }
            catch (DataManagerErrors.SetupActionFailureException bindingException)
            {
                Logger.CommonLogger.LogVerbose("reporting setup failure, action id: {0}, binding container: {1}", GetSetupActionID(), BindingContainer.Id);
                MsgUtils.ReportErrorInForeground(
                    StringHelper.SafeFormat(RTResources.WorksheetInitFailed, bindingException.Message), bindingException);
            }
            catch (Exception init)
            {
                if (!IsTerminated)
                {
                    try
                    {
                        Terminate();
                    }
                    catch (Exception)
                    {
                        Logger.CommonLogger.LogVerbose(init, "unexpected exception during worksheet initialization");
                        throw;
                    }
                }
                // A connection-failure report takes priority. Only if the controller reports
                // nothing is a worksheet-specific message shown, with the server's message for
                // XmrException and a generic one otherwise.
                if (!Controller.TryReportConnectionFailure(
                        ExcelCommonResources.WorksheetInitBusinessOperation,
                        ExcelCommonResources.WorksheetInitFailureConsequence))
                {
                    if (init is XmrException)
                    {
                        MsgUtils.ReportErrorInForeground(
                            StringHelper.SafeFormat(RTResources.WorksheetInitFailed, init.Message), init);
                    }
                    else
                    {
                        MsgUtils.ReportErrorInForeground(
                            RTErrors.ErrorWorksheetSheetInitFailed.GetMessage(Worksheet.Name), init);
                    }
                }
            }
            finally
            {
                if (turnedScreenUpdateOn)
                {
                    ExcelApplication.Instance.ScreenUpdating = true;
                }
                // The sheet size is recorded once, the first time initialization completes.
                if (!ChangeTracker.IsSheetSizeInitialized && IsInitialized)
                {
                    ChangeTracker.UpdateSheetSize();
                }
            }
        }

        /// <summary>
        /// Returns null when the action id is null or empty, so callers must check the result.
        /// </summary>
        internal RTADFmAction CreateADFmAction(ActionBindingID actionID)
        {
            if (actionID == null || string.IsNullOrEmpty(actionID.ID))
            {
                return null;
            }
            return new RTADFmAction(this, actionID);
        }

        internal void ShowValidationErrorPopup(ExcelRange activeCell, DataValidationResult results, bool lowerLeft)
        {
            m_popup = new ErrorPopup(results, activeCell, lowerLeft);
            m_popup.Show(ParentWindow.GetInstance);
        }

        internal StatusViewerTaskPane GetStatusViewer()
        {
            return Controller.TaskPaneManager.GetStatusViewer(this);
        }

        /// <summary>
        /// Blocks edits and disables the worksheet for its instance lifetime. A later Recoverable
        /// Disable cannot override that. Only Enable lifts it.
        /// </summary>
        internal void DisableUserInteraction()
        {
            Protector.DisableEdits();
            Disable(DisablementMode.InstanceLifeSpan);
        }

        internal void EnableUserInteraction()
        {
            Protector.EnableEdits();
            Enable();
        }

        private bool IsExecutingInitializationEvents { get; set; }

        /// <summary>
        /// Handles the worksheet's Deactivated event. Deactivate is raised only for initialized
        /// worksheets, matching ActivateWorksheet, which raises Activate only after initialization.
        /// </summary>
        private void HandleWorksheetDeactivation(object sender, WorksheetEventArgs e)
        {
            if (!IsInitialized)
            {
                return;
            }

            RaiseDeactivateEvent();
        }

        /// <summary>
        /// Reads the worksheet cache at most once per instance. HaveReadCache is also preset on
        /// first load.
        /// </summary>
        private void ReadCacheDataIfNecessary()
        {
            if (HaveReadCache)
            {
                return;
            }
            WorksheetCache.ReadCacheData(this);
            HaveReadCache = true;
        }

        private bool HaveReadCache { get; set; }

        /// <summary>
        /// Resolves metadata in this order: metadata already on the container, then the metadata
        /// cache (skipped on first load), then a server load. Freshly loaded metadata is cached.
        /// After that it checks authorization, optionally validates the definition, and binds
        /// components and cache data contexts. AreComponentsInitialized is set only at the very
        /// end, so a failure anywhere lets a later call retry from the start.
        /// </summary>
        private void InitializeComponents(bool isFirstLoad)
        {
            if (AreComponentsInitialized)
            {
                return;
            }

            BindingContainer.CustomAttributePropertyNames = DefCache.GetCustomAttributePropertyNames();
            // Parameters are built on first load or when the server context asks for them.
            // HookBCEvents attaches them only in the second case.
            if (isFirstLoad || m_sendSessionParameters)
            {
                UnhookBCEvents();
                m_bcParameters = new BindingContainerParameters(this);
            }

            // Listeners are hooked before any metadata or data request, so session parameters
            // accompany the first server call.
            HookBCEvents();

            ReadCacheDataIfNecessary();

            if (!BindingContainer.HasMetadata)
            {
                if (!isFirstLoad)
                {
                    BCMetadataCache.ReadBindingContainerMetadataFromCache(BindingContainer);
                }

                // if we still don't have metadata, time to query the server
                if (!BindingContainer.HasMetadata)
                {
                    // On first load without per-request parameters, they are applied once,
                    // directly, to this metadata load. m_bcParameters is non-null here because
                    // isFirstLoad is true.
                    if (isFirstLoad && !m_sendSessionParameters)
                    {
                        m_bcParameters.SetParamsOnBindingContainer(BindingContainer);
                    }
                    BindingContainer.LoadMetadata();
                    // Records that this initialization contacted the server.
                    // ProcessConnectionFailure resets it.
                    SessionEstablishedInInit = true;
                    if (!BindingContainer.HasMetadata)
                    {
                        // DataManager will usually provide the error...just a sanity check here
                        throw new RTErrors.WorksheetMdLoadFailedException();
                    }

                    BCMetadataCache.CacheBindingContainerMetadata(BindingContainer);
                }
            }

            Authorizer.CheckBindingContainerAuthorization();

            if (ExcelController.ShouldValidateMetadata)
            {
                new RuntimeValidationRules(Controller).ExecuteValidation(DefCache, Worksheet.Name);
            }

            ComponentManager.Bind();

            if (CacheDataContexts != null)
            {
                CacheDataContexts.Bind();
            }

            ActionManager.InitializeCachedAttributes();

            ErrorsComponents = new WorksheetErrors(this);

            AreComponentsInitialized = true;
        }

        /// <summary>
        /// Runs once. startup/activate are raised here unless a non-blocking init event defers them
        /// to ActivateWorksheet. On first load the cell components lay out their UI and the cache
        /// is marked as no longer first-load, so later initializations take the cached path.
        /// </summary>
        private void InitializeUI(bool isFirstLoad)
        {
            if (IsUiInitialized)
            {
                return;
            }

            if (!HasNonBlockingInitEvent)
            {
                RaiseInitEvents();
            }

            if (isFirstLoad)
            {
                ComponentManager.CellComponents.InitializeUI();
                WorksheetCache.IsFirstLoad = false;
            }
            IsUiInitialized = true;
        }

        /// <summary>
        /// Hooks only when parameters are to be sent on every request, a non-empty parameter set
        /// exists and nothing is hooked yet. For example, m_sendSessionParameters true with zero
        /// parameters hooks nothing.
        /// </summary>
        private void HookBCEvents()
        {
            if (!m_sendSessionParameters || m_BClistenersHooked || m_bcParameters == null || m_bcParameters.Count == 0)
            {
                return;
            }
            BindingContainer.BeforeGetMetadataFromServer += m_bcParameters.SetParamsOnBindingContainer;
            BindingContainer.BeforeGetDataFromServer += m_bcParameters.SetParamsOnBindingContainer;
            m_BClistenersHooked = true;
        }

        /// <summary>
        /// Removes the same two handlers HookBCEvents added. m_bcParameters is non-null here, since
        /// the flag is set only after hooking.
        /// </summary>
        private void UnhookBCEvents()
        {
            if (!m_BClistenersHooked)
            {
                return;
            }
            BindingContainer.BeforeGetMetadataFromServer -= m_bcParameters.SetParamsOnBindingContainer;
            BindingContainer.BeforeGetDataFromServer -= m_bcParameters.SetParamsOnBindingContainer;
            m_BClistenersHooked = false;
        }

        /// <summary>
        /// Returns null when the definition has no setup action. Callers pass this on or test it
        /// with IsNullOrWhiteSpace.
        /// </summary>
        private string GetSetupActionID()
        {
            ActionBindingID setupActionID = WorksheetDef.SetupActionID;
            return (setupActionID != null) ? setupActionID.ID : null;
        }

        /// <summary>
        /// The copy shares the main container's context, id and custom attribute names. It gets its
        /// own setup helper only for a non-blank setup action id. When parameters are sent per
        /// request, it forwards them for metadata requests only, not data requests.
        /// </summary>
        private void InitializeCheckDynamicColumnsBC()
        {
            if (m_bcCheckDynamicColumns == null)
            {
                m_bcCheckDynamicColumns = new BindingContainer(BindingContainer.BindingContext, BindingContainer.Id);
                m_bcCheckDynamicColumns.CustomAttributePropertyNames = BindingContainer.CustomAttributePropertyNames;
                string setupActionID = GetSetupActionID();
                if (!string.IsNullOrWhiteSpace(setupActionID))
                {
                    BCDynColSetupHelper = new RuntimeBCSetupHelper(this, m_bcCheckDynamicColumns, setupActionID);
                }
                if (m_sendSessionParameters)
                {
                    if (!m_specialBClistenerHooked && m_bcParameters != null && m_bcParameters.Count > 0)
                    {
                        m_bcCheckDynamicColumns.BeforeGetMetadataFromServer += m_bcParameters.SetParamsOnBindingContainer;
                        m_specialBClistenerHooked = true;
                    }
                }
            }
        }

        /// <summary>
        /// Determines if worksheet activations should be blocked.
        /// </summary>
        private bool ShouldBlockActivateWorksheet()
        {
            // Null means no non-blocking action set is running anywhere.
            RTActionCollection nonBlockingActionSet = ExcelController.NonBlockingActionSet;

            // is another runtime worksheet executing a non-blocking action set?
            if (nonBlockingActionSet == null)
            {
                // The action set has finished, so a sheet that was blocked gets its interaction
                // back and the block is lifted before activation proceeds.
                if (ActivateWorksheetBlocked)
                {
                    // don't allow any activity until the worksheet initialization is done
                    EnableUserInteraction();
                    ActivateWorksheetBlocked = false;
                }
                return false;
            }

            // if its ourselves, this is the activation event/initialization that
            // was initiated by the non-blocking action set, proceed as usual.
            if (nonBlockingActionSet.RuntimeWorksheet == this)
            {
                return false;
            }

            // don't keep on checking if we're not blocked, 
            // since that would be the expected behavior.
            if (!ActivateWorksheetBlocked)
            {
                // assume activation is blocked, unless we're watering down the worksheet
                //  for any listeners.
                if (IsInitialized)
                {
                    if (ActivateEvent != null || DeactivateEvent != null)
                    {
                        ActivateWorksheetBlocked = true;
                    }
                }
                else
                {
                    // worksheet hasn't been initialized, just wait to initialize
                    //  when the non-blocking action set is complete.
                    ActivateWorksheetBlocked = true;
                }

                if (ActivateWorksheetBlocked)
                {
                    DisableUserInteraction();
                }
            }
            if (ActivateWorksheetBlocked)
            {
                nonBlockingActionSet.ShowBusyWarning(NonBlockingResources.WaitWorksheetInitializeWhileBusy);
            }
            return ActivateWorksheetBlocked;
        }

        /// <summary>
        /// Falls back to a worksheet-specific error only when the controller reports no connection
        /// failure itself.
        /// </summary>
        private void ProcessConnectionFailure(Exception e)
        {
            if (!Controller.TryReportConnectionFailure(ExcelCommonResources.WorksheetInitBusinessOperation, ExcelCommonResources.WorksheetInitFailureConsequence))
            {
                MsgUtils.ReportErrorInForeground(
                    RTErrors.ErrorWorksheetSheetInitFailed.GetMessage(Worksheet.Name), e);
            }

            // this must be done after the above operation to make sure an attempted re-login through action sets gets the current binding container
            SessionEstablishedInInit = false;
        }

        /// <summary>
        /// Raises startup, then activate. IsExecutingInitializationEvents is true only while these
        /// run, which lets PrepareToExecuteActionSet treat action sets from these handlers as
        /// already prepared.
        /// </summary>
        private void RaiseInitEvents()
        {
            try
            {
                IsExecutingInitializationEvents = true;

                RaiseStartupEvent();
                RaiseActivateEvent();
            }
            finally
            {
                IsExecutingInitializationEvents = false;
            }
        }

        #region IEventListener Members

        private bool EventsHooked { get; set; }

        /// <summary>
        /// Guarded by EventsHooked so repeated calls, for example from RehookEventsForEnablement,
        /// never attach the handler twice.
        /// </summary>
        public void HookEvents()
        {
            if (EventsHooked)
            {
                return;
            }
            Worksheet.Deactivated += HandleWorksheetDeactivation;
            BCSetupHelper.HookEvents();
            EventsHooked = true;
        }

        public void UnhookEvents()
        {
            // Cell component events are unhooked on every call, even when this worksheet's own
            // events are already unhooked.
            ComponentManager.UnhookCellComponentEvents();

            if (!EventsHooked)
            {
                return;
            }
            Worksheet.Deactivated -= HandleWorksheetDeactivation;
            BCSetupHelper.UnhookEvents();
            EventsHooked = false;
        }

        #endregion

        #region IDisableable Members

        /// <summary>
        /// Does nothing unless disabled. It rewires events and resets the mode to NotSet, so any
        /// mode can be applied by a later Disable.
        /// </summary>
        public void Enable()
        {
            if (!IsDisabled)
            {
                return;
            }

            Logger.CommonLogger.LogVerbose("enabling worksheet: {0}", Worksheet);
            ComponentManager.Enable();
            RehookEventsForEnablement();
            IsDisabled = false;
            DisablementMode = DisablementMode.NotSet;
        }

        /// <summary>
        /// Repeating the current mode is ignored, and an InstanceLifeSpan disablement cannot be
        /// downgraded. For example, disabled as Recoverable then Disable(InstanceLifeSpan) switches
        /// mode, while the reverse order logs and returns.
        /// </summary>
        public void Disable(DisablementMode disableMode)
        {
            if ((IsDisabled)
                && DisablementMode == disableMode)
            {
                return;
            }

            if ((IsDisabled)
                && DisablementMode == DisablementMode.InstanceLifeSpan)
            {
                Logger.CommonLogger.LogVerbose("worksheet: {0} already disabled, ignoring attempt, mode: {1}", Worksheet, disableMode);
                return;
            }

            if (IsDisabled)
            {
                Logger.CommonLogger.LogVerbose("switching mode for worksheet: {0}, from: {1} to {2}",
                    Worksheet, DisablementMode, disableMode);
            }
            Logger.CommonLogger.LogVerbose("disabling worksheet: {0}, mode: {1}", Worksheet, disableMode);

            UnhookEventsForDisablement();
            ComponentManager.Disable(disableMode);
            switch (disableMode)
            {
                // Lifetime disablement also drops the parameter listeners and disables the
                // authorizer, then continues into the Recoverable case to record the state.
                case DisablementMode.InstanceLifeSpan:
                    UnhookBCEvents();
                    Authorizer.Disable(DisablementMode.InstanceLifeSpan);
                    // no break
                    goto case DisablementMode.Recoverable;
                // Any other mode throws. By then events have already been unhooked and components
                // disabled with that mode.
                default:
                    throw new ArgumentOutOfRangeException("disableMode", disableMode, "unexpected value for enum type");
                case DisablementMode.Recoverable:
                    IsDisabled = true;
                    DisablementMode = disableMode;
                    break;
            }
        }

        internal bool IsDisabled { get; private set; }
        private DisablementMode DisablementMode { get; set; }

        private void UnhookEventsForDisablement()
        {
            UnhookEvents();
        }

        /// <summary>
        /// Restores what UnhookEvents removed, including the cell component events it always
        /// unhooks.
        /// </summary>
        private void RehookEventsForEnablement()
        {
            HookEvents();
            ComponentManager.CellComponents.HookEvents();
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases only the validation popup, if it is still open. Worksheet teardown is done by
        /// Terminate.
        /// </summary>
        public void Dispose()
        {
            if (m_popup != null && !m_popup.IsDisposed)
            {
                m_popup.Dispose();
            }
        }

        #endregion Disposable Members


        #region Runtime Events
        /// <summary>
        /// Each raiser copies the event delegate into a local first, so a handler unsubscribing
        /// concurrently cannot cause a null invocation.
        /// </summary>
        private void RaiseStartupEvent()
        {
            EventHandler eh = StartupEvent;
            if (eh != null)
            {
                eh.Invoke(this, EventArgs.Empty);
            }
        }

        private void RaiseActivateEvent()
        {
            EventHandler eh = ActivateEvent;
            if (eh != null)
            {
                eh.Invoke(this, EventArgs.Empty);
            }
        }

        private void RaiseDeactivateEvent()
        {
            EventHandler eh = DeactivateEvent;
            if (eh != null)
            {
                eh.Invoke(this, EventArgs.Empty);
            }
        }

        private void RaiseShutdownEvent()
        {
            EventHandler eh = ShutdownEvent;
            if (eh != null)
            {
                eh.Invoke(this, EventArgs.Empty);
            }
        }

        internal void RaiseActionSetInvokedEvent()
        {
            EventHandler eh = ActionSetInvokedEvent;
            if (eh != null)
            {
                eh.Invoke(this, EventArgs.Empty);
            }
        }

        private bool IsUiInitialized { get; set; }
        private RuntimeBCSetupHelper BCSetupHelper { get; set; }
        private RuntimeBCSetupHelper BCDynColSetupHelper { get; set; }
        /// <summary>
        /// Read through ComponentManager, so checking it creates the component manager if it does
        /// not exist yet.
        /// </summary>
        private bool HasNonBlockingInitEvent
        {
            get { return ComponentManager.EventCollection.HasNonBlockingInitEvent; }
        }
        #endregion
    }
}
