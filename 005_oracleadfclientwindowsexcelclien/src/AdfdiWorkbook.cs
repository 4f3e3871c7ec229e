/*
 * Wraps one open workbook and drives it through its lifecycle. Startup hooks the activate,
 * before-close and before-save events and reads the stored mode from WorkbookStartupInfo. It then
 * builds either a WorkbookDesigner for design time or an ExcelController for test or run time
 * through StartupWorkbookForMode. Both objects get callbacks that rerun mode selection, so
 * toggling test mode disposes the current object and builds the other one. Each workbook keeps its
 * own design-time and runtime contexts and installs them into shared static Current slots.
 * Shutdown and CleanupOrphan both end in Cleanup, which unhooks events, disposes both objects and
 * marks the instance finished.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime;
using oracle.adf.client.windows.common.logging;

namespace oracle.adf.client.windows.excel.client
{
    /// <summary>
    /// Represents a workbook operated on by the add-in
    /// </summary>
    class AdfdiWorkbook
    {
        /// <summary>
        /// Cleanup sets this to null, so Workbook returns null after shutdown or orphan cleanup.
        /// </summary>
        private ExcelWorkbook m_workbook;

        // true if Startup() has been called, and neither Shutdown() nor Cleanup() has been called after it
        private Boolean m_started = false;
        /// <summary>
        /// After StartupWorkbookForMode, at most one of m_controller and m_designer is non-null,
        /// because that method releases both before creating the one for the current mode.
        /// </summary>
        private oracle.adf.client.windows.excel.runtime.ExcelController m_controller;
        private oracle.adf.client.windows.excel.designtime.WorkbookDesigner m_designer;
        /// <summary>
        /// This stays DesignTime until Startup reads the stored mode. Cleanup and a failed start
        /// set it to NonIntegrated.
        /// </summary>
        private oracle.adf.client.windows.excel.common.workbook.StartupMode m_workbookMode = oracle.adf.client.windows.excel.common.workbook.StartupMode.Designtime;
        private oracle.adf.client.windows.excel.common.workbook.WorkbookStartupInfo m_startupInfo;
        /// <summary>
        /// Both callbacks are built once in the constructor and handed to the designer or
        /// controller, so either can trigger a mode switch on this workbook.
        /// </summary>
        private System.Action EnterTestModeCallback;
        private System.Action ExitTestModeCallback;
        /// <summary>
        /// Each context is installed as its static Current when it is created. On release it is
        /// removed from Current only if it is still the installed one.
        /// </summary>
        private oracle.adf.client.windows.excel.runtime.RTWorkbookContext m_rtContext;
        private oracle.adf.client.windows.excel.designtime.DTWorkbookContext m_dtContext;
        private bool m_isCleanedUp;
        private oracle.adf.client.windows.excel.common.workbook.ClientCompatibilty CompatibilityManager { get; set; }
        /// <summary>
        /// This is set after the first successful stamp on save, so later saves skip the stamp. It
        /// is never reset.
        /// </summary>
        private bool m_isReleaseNumberSet;

        /// <summary>
        /// The constructor only stores the workbook and builds the mode-switch callbacks. Nothing
        /// is hooked or created until Startup.
        /// </summary>
        internal AdfdiWorkbook(ExcelWorkbook workbook)
        {
            m_workbook = workbook ;
            this.EnterTestModeCallback = new System.Action(this.EnterTestMode);
            this.ExitTestModeCallback = new System.Action(this.ExitTestMode);
        }
        internal oracle.adf.client.windows.excel.designtime.WorkbookDesigner Designer
        {
            get { return m_designer; }
        }

        internal ExcelWorkbook Workbook
        {
            get { return m_workbook; }
        }

        internal Boolean IsStarted
        {
            get { return m_started; }
            set { m_started = value; }
        }

        internal oracle.adf.client.windows.excel.runtime.ExcelController RuntimeController
        {
            get { return m_controller; }
        }

        /// <summary>
        /// gets the workbook mode of this workbook.
        /// </summary>
        internal oracle.adf.client.windows.excel.common.workbook.StartupMode WorkbookMode
        {
            get { return m_workbookMode; }
        }

        /// <summary>
        /// gets the ribbon state of this workbook, which should be the same as its startup mode
        /// </summary>
        internal RibbonState RibbonState
        {
            get
            {
                // Each mode maps one-to-one, and any unknown value falls back to the
                // non-integrated ribbon.
                switch (this.WorkbookMode)
                {
                    case oracle.adf.client.windows.excel.common.workbook.StartupMode.Designtime:
                        return RibbonState.DesignTimeWorkbook;
                    case oracle.adf.client.windows.excel.common.workbook.StartupMode.Test:
                        return RibbonState.TestTimeWorkbook;
                    case oracle.adf.client.windows.excel.common.workbook.StartupMode.Runtime:
                        return RibbonState.RunTimeWorkbook;
                    case oracle.adf.client.windows.excel.common.workbook.StartupMode.None:
                        return RibbonState.NonIntegratedWorkbook;
                    default:
                        return RibbonState.NonIntegratedWorkbook;
                }
            }
        }

        /// <summary>
        /// Order matters here. The mode must be read before the dialog culture is updated and
        /// before StartupWorkbookForMode runs. The template version must also be fixed in
        /// m_startupInfo before ClientCompatibilty receives it. Passing NonIntegrated as the old
        /// mode means neither the test-toggle error path nor designer reinitialization applies on
        /// first start.
        /// </summary>
        internal void Startup()
        {
            // The finally block compacts memory whether startup succeeds or throws.
            try {
                this.HookEvents();
                // Initialize workbook properties
                m_startupInfo = new oracle.adf.client.windows.excel.common.workbook.WorkbookStartupInfo(this.m_workbook);
                InitializeWorkbookMode();
                oracle.adf.client.windows.excel.common.util.DialogUtils.UpdateCulture(m_workbookMode);

                InitializeTemplateWorkbook();
                this.CompatibilityManager = new oracle.adf.client.windows.excel.common.workbook.ClientCompatibilty(this.Workbook, m_startupInfo);

                // Initialize for Shared Mode
                StartupWorkbookForMode(oracle.adf.client.windows.excel.common.workbook.StartupMode.None);
                // StartupWorkbookForMode catches failures of the designer or controller itself and
                // falls back to NonIntegrated, so such failures still reach this line.
                IsStarted = true;   // the workbook has successfully started up
            } finally {
                // EXCEL-11655, EXCEL 120302
                ExcelApplication.Instance.CompactMemory(false);
            }
        }

        /// <summary>
        /// <para>Handles a single workbook close event.</para>
        /// 
        /// <para>For test-time and run-time workbooks, takes action on the main connection and custom 
        /// assemblies.  For design-time workbooks, this method does not take any action.</para>
        /// 
        /// <para>While this method does not take any action for a design-time workbook, it does still 
        /// release the workbook from memory (namely, the m_workbook field).</para>
        ///
        /// <para>Not to be confused with <see cref="CleanupOrphan()" /></para>
        /// </summary>
        /// <param name="lastAdfdiWorkbook">whether this was the last loaded instance of the AdfdiWorkbook class (not equivalent to the Excel Workbook object)</param>
        internal void Shutdown(Boolean lastAdfdiWorkbook)
        {
            // Only a test-time or run-time workbook with a live controller gets the shutdown
            // notice. Design-time workbooks go straight to Cleanup.
            if (m_controller !=null)
            {
                if (m_workbookMode == oracle.adf.client.windows.excel.common.workbook.StartupMode.Runtime ||
                    m_workbookMode == oracle.adf.client.windows.excel.common.workbook.StartupMode.Test)
                {
                    m_controller.HandleWorkbookShutdown(lastAdfdiWorkbook);
                }
            }

            // Cleanup runs in every case, clearing m_workbook and setting the mode to
            // NonIntegrated.
            this.Cleanup();
        }

        /// <summary>
        /// <para>A workbook can become an "orphan," for example if its ServerAssembly element is unusable.</para>
        /// 
        /// <para>Performs cleanup so that the application lets go of this workbook, e.g. removing it from various maps (right some term).</para>
        /// 
        /// <para>Not to be confused with <see cref="Shutdown(Boolean)" /></para>
        /// </summary>
        internal void CleanupOrphan()
        {
            // The finally block guarantees Cleanup even if the designer or controller throws
            // during its own orphan cleanup.
            try {
                if (WorkbookMode == oracle.adf.client.windows.excel.common.workbook.StartupMode.Runtime ||
                            WorkbookMode == oracle.adf.client.windows.excel.common.workbook.StartupMode.Test) {
                    if (m_controller != null) {
                        m_controller.CleanupOrphan();
                    }
                } else if (WorkbookMode == oracle.adf.client.windows.excel.common.workbook.StartupMode.Designtime) {
                    if (m_designer != null) {
                        m_designer.CleanupOrphan();
                    }
                } else {
                    // A NonIntegrated workbook, for example after a failed start, has neither
                    // object to notify, so the mode is only logged.
                    Logger.CommonLogger.LogVerbose("unexpected startup mode: {0}", this.WorkbookMode);
                }
            } finally {
                this.Cleanup();
            }
        }

        /// <summary>
        /// UnhookEvents removes the same three handlers. Each handler is a method of this instance.
        /// </summary>
        private void HookEvents()
        {
            oracle.adf.client.windows.excel.common.workbook.WorkbookEventManager.Instance.AddWorkbookEventHandler(this.Workbook, oracle.adf.client.windows.excel.common.workbook.WorkbookEventType.Activate, new EventHandler<WorkbookEventArgs>(this.HandleActivate));
            oracle.adf.client.windows.excel.common.workbook.WorkbookEventManager.Instance.AddWorkbookEventHandler(this.Workbook, oracle.adf.client.windows.excel.common.workbook.WorkbookEventType.BeforeClose, new EventHandler<WorkbookEventArgs>(this.HandleBeforeClose));
            // HandleBeforeSave takes plain EventArgs, which delegate contravariance allows for a
            // CancelWorkbookEventArgs handler.
            this.Workbook.BeforeSave +=new EventHandler<CancelWorkbookEventArgs>(HandleBeforeSave);
        }

        private void UnhookEvents() {
            oracle.adf.client.windows.excel.common.workbook.WorkbookEventManager.Instance.RemoveWorkbookEventHandler(this.Workbook, oracle.adf.client.windows.excel.common.workbook.WorkbookEventType.Activate, new EventHandler<WorkbookEventArgs>(this.HandleActivate));
            oracle.adf.client.windows.excel.common.workbook.WorkbookEventManager.Instance.RemoveWorkbookEventHandler(this.Workbook, oracle.adf.client.windows.excel.common.workbook.WorkbookEventType.BeforeClose, new EventHandler<WorkbookEventArgs>(this.HandleBeforeClose));
            // A newly built delegate with the same target and method equals the one that was
            // added, so this removal matches the subscription.
            this.Workbook.BeforeSave -= new EventHandler<CancelWorkbookEventArgs>(HandleBeforeSave);
        }

        /// <summary>
        /// Get the latest workbook mode from the workbook ABD
        /// </summary>
        private void InitializeWorkbookMode()
        {
            try
            {
                // A stored mode of NonIntegrated, or any exception while reading it, becomes
                // DesignTime. After this method the mode is therefore never NonIntegrated.
                m_workbookMode = m_startupInfo.Mode;
                if (m_workbookMode == oracle.adf.client.windows.excel.common.workbook.StartupMode.None)
                {
                    m_workbookMode = oracle.adf.client.windows.excel.common.workbook.StartupMode.Designtime;
                }
            }
            catch (Exception)
            {
                m_workbookMode = oracle.adf.client.windows.excel.common.workbook.StartupMode.Designtime;
            }
        }

        /// <summary>
        /// call only after setting m_workbookMode.
        /// </summary>
        private void StartupWorkbookForMode(oracle.adf.client.windows.excel.common.workbook.StartupMode oldMode)
        {
            // oldMode is the mode being left: NonIntegrated on first start, DesignTime when
            // entering test mode and TestTime when leaving it. Both existing objects are released
            // first, so the new mode's object never coexists with the old one.
            bool releaseMemory = this.ReleaseDesignerController();
            // only do some memory compacting if we are reinitializing
            // we don't do this if we're starting from scratch, because it'd be wasteful/unnecessary, and could
            // slow Excel down while it starts (even if this compacting is done on a background thread)
            if (releaseMemory) {
                ExcelApplication.Instance.CompactMemory(true);
            }
            try {
                if (m_workbookMode == oracle.adf.client.windows.excel.common.workbook.StartupMode.Designtime)
                {
                    CreateDesigner();
                }
                else if (m_workbookMode == oracle.adf.client.windows.excel.common.workbook.StartupMode.Runtime || 
                         m_workbookMode == oracle.adf.client.windows.excel.common.workbook.StartupMode.Test)
                {
                    // The controller is created and installed as Current before Initialize runs.
                    // If Initialize then fails, the catch block still has a controller to release
                    // or to call ExitTestMode on.
                    this.CreateController();

                    // Get xmldefs, create metadata cache
                    m_controller.Initialize();
                    // Cleanup sets this flag. If the workbook was cleaned up while Initialize ran,
                    // the method returns here and skips designer reinitialization and the ribbon
                    // refresh, since m_workbook is already null.
                    if (this.IsCleanedUp)
                        return;
                }
                else
                {
                    // This is reached only if the stored mode is some other value, because
                    // InitializeWorkbookMode never leaves NonIntegrated here.
                    throw new ArgumentOutOfRangeException("m_workbookMode", m_workbookMode.ToString());
                }
            }
            catch (Exception exception)
            {
                string title;
                // A failed switch from design time into test mode reports the error and asks the
                // controller to exit test mode. The return skips both the NonIntegrated fallback
                // below and the ribbon refresh.
                if (this.m_workbookMode == oracle.adf.client.windows.excel.common.workbook.StartupMode.Test &&
                    oldMode == oracle.adf.client.windows.excel.common.workbook.StartupMode.Designtime)
                {
                    title = oracle.adf.client.windows.excel.common.res.ExcelCommonResources.CannotToggleModeTitle;
                    oracle.adf.client.windows.common.ui.MsgUtils.ReportError(title, oracle.adf.client.windows.excel.common.res.ExcelCommonErrors.ErrorCannotToggleModeToTest.Message, exception);
                    m_controller.ExitTestMode("StartupWorkbookForMode");
                    return;
                }
                // Every other failure releases whatever was created and reports a message chosen
                // by the mode that failed to start.
                this.ReleaseDesignerController();
                // If current mode is manual/test mode, keep current mode and current cached controller, otherwise
                // use ad-hoc mode whenever any exception occurrs.
                string errorMessage;
                if (this.m_workbookMode == oracle.adf.client.windows.excel.common.workbook.StartupMode.Designtime)
                {
                    errorMessage = oracle.adf.client.windows.excel.common.res.ExcelCommonErrors.ErrorDtInitFailed.Message;
                }
                else if (this.m_workbookMode == oracle.adf.client.windows.excel.common.workbook.StartupMode.Runtime ||
                                this.m_workbookMode == oracle.adf.client.windows.excel.common.workbook.StartupMode.Test)
                {
                    errorMessage = oracle.adf.client.windows.excel.common.res.ExcelCommonErrors.ErrorRtInitFailed.Message;
                }
                else
                {
                    errorMessage = oracle.adf.client.windows.excel.common.res.ExcelCommonErrors.ErrorOtherInitFailed.Message;
                }
                oracle.adf.client.windows.common.ui.MsgUtils.ReportError(errorMessage, exception);

                // This leaves the workbook NonIntegrated with no designer or controller, so the
                // ribbon refresh below shows the non-integrated state.
                this.m_workbookMode = oracle.adf.client.windows.excel.common.workbook.StartupMode.None;
            }
            // This branch runs only after a successful return from test time to design time. A
            // failure sets the mode to NonIntegrated, so the branch is skipped.
            if (this.m_workbookMode == oracle.adf.client.windows.excel.common.workbook.StartupMode.Designtime &&
                oldMode == oracle.adf.client.windows.excel.common.workbook.StartupMode.Test)
            {
                // if we are exiting test-time to adt-time, renew adt-related assembly.
                this.m_designer.Reinitialize();
            }

            // The ribbon is refreshed with the final mode, which is NonIntegrated after a failure.
            Globals.Ribbons.AdfdiRibbon.Refresh(this.RibbonState);
        }

        /// <summary>
        /// Create, but not yet initialize controller
        /// </summary>
        private void CreateController()
        {
            // The controller receives ExitTestModeCallback, which reruns mode selection from the
            // stored mode with TestTime as the old mode.
            this.m_controller = new oracle.adf.client.windows.excel.runtime.ExcelController(this.Workbook,
                WorkbookManager.Instance.TaskPanes, this.ExitTestModeCallback, m_startupInfo);
            m_rtContext = new oracle.adf.client.windows.excel.runtime.RTWorkbookContext(m_controller);
            RTWorkbookContext.Current = m_rtContext;
            //register _fatalRuntimeErrorHandler
            this.m_controller.FatalRuntimeErrorEvent +=new EventHandler(this.HandleFatalRuntimeErrorEvent);
        }

        private void CreateDesigner()
        {
            // The designer receives EnterTestModeCallback, which reruns mode selection from the
            // stored mode with DesignTime as the old mode.
            this.m_designer = new oracle.adf.client.windows.excel.designtime.WorkbookDesigner(this.Workbook, 
                WorkbookManager.Instance.TaskPanes, this.EnterTestModeCallback, m_startupInfo);
            m_dtContext = new oracle.adf.client.windows.excel.designtime.DTWorkbookContext(m_designer);
            oracle.adf.client.windows.excel.designtime.DTWorkbookContext.Current = m_dtContext;
        }

        /// <summary>
        /// Neither callback sets the new mode itself. ChangeMode re-reads it from m_startupInfo, so
        /// the mode changes only if m_startupInfo.Mode already reports the new one.
        /// </summary>
        private void EnterTestMode()
        {
            this.ChangeMode(oracle.adf.client.windows.excel.common.workbook.StartupMode.Designtime);
        }

        private void ExitTestMode()
        {
            this.ChangeMode(oracle.adf.client.windows.excel.common.workbook.StartupMode.Test);
        }

        /// <summary>
        /// This repeats the mode steps of Startup without rehooking events or rebuilding
        /// m_startupInfo: read the mode, update the dialog culture, then rebuild the designer or
        /// controller.
        /// </summary>
        private void ChangeMode(oracle.adf.client.windows.excel.common.workbook.StartupMode oldMode)
        {
            InitializeWorkbookMode();
            oracle.adf.client.windows.excel.common.util.DialogUtils.UpdateCulture(m_workbookMode);
            StartupWorkbookForMode(oldMode);
        }

        private void HandleActivate(Object sender, WorkbookEventArgs e)
        {
            SetCurrentContext();
        }

        /// <summary>
        /// The two Current slots are static and shared by all workbooks. On activation, the slot
        /// for this mode points at this workbook's context and the other slot is cleared. A
        /// NonIntegrated workbook clears both.
        /// </summary>
        private void SetCurrentContext()
        {
            oracle.adf.client.windows.excel.common.workbook.StartupMode mode = this.WorkbookMode;
            if (mode == oracle.adf.client.windows.excel.common.workbook.StartupMode.Runtime ||
                mode == oracle.adf.client.windows.excel.common.workbook.StartupMode.Test)
            {
                RTWorkbookContext.Current = m_rtContext;
                oracle.adf.client.windows.excel.designtime.DTWorkbookContext.Current = null;
            }
            else if (mode == oracle.adf.client.windows.excel.common.workbook.StartupMode.Designtime)
            {
                RTWorkbookContext.Current = null;
                oracle.adf.client.windows.excel.designtime.DTWorkbookContext.Current = m_dtContext;
            }
            else
            {
                Logger.CommonLogger.LogVerbose("ignoring request to set context with Mode = " + mode);
                RTWorkbookContext.Current = null;
                oracle.adf.client.windows.excel.designtime.DTWorkbookContext.Current = null;
            }
        }

        private void HandleBeforeClose(Object sender, WorkbookEventArgs e)
        {
            // Design-time and non-integrated workbooks take no action before close.
            if (WorkbookMode == oracle.adf.client.windows.excel.common.workbook.StartupMode.Test || 
                WorkbookMode == oracle.adf.client.windows.excel.common.workbook.StartupMode.Runtime)
                this.RuntimeController.HandleWorkbookClose();
        }

        private void HandleBeforeSave(object sender, System.EventArgs e) {
            this.EnsureReleaseNumberIsSet();
        }

        /// <summary>
        /// UnhookEvents must run before m_workbook is cleared, because it reads Workbook to remove
        /// the handlers. Afterwards WorkbookMode reports NonIntegrated and IsCleanedUp is true. The
        /// flag is never reset.
        /// </summary>
        private void Cleanup() {
            this.UnhookEvents();

            ReleaseDesignerController();
            m_workbook = null;
            m_workbookMode = oracle.adf.client.windows.excel.common.workbook.StartupMode.None;
            IsStarted = false;
            this.IsCleanedUp = true;
        }

        // release DesignTime and RunTime controller
        // don't call during compile/build job. DesignTime controller must have not initialized completely. It'll throw unexpected exception.
        private bool ReleaseDesignerController()
        {
            // The method returns true if either object existed, and StartupWorkbookForMode uses
            // that to decide whether to compact memory. On first start it returns false because
            // neither object exists yet.
            bool releasedObject = false;
            if (m_controller != null)
            {
                // Current is cleared only if it still holds this workbook's context, so another
                // workbook's active context is left alone.
                if (m_rtContext == RTWorkbookContext.Current)
                {
                    RTWorkbookContext.Current = null;
                }
                m_rtContext = null;
                //unregister _fatalRuntimeErrorHandler
                this.m_controller.FatalRuntimeErrorEvent -= new EventHandler(this.HandleFatalRuntimeErrorEvent);
                // The fatal-error handler is removed before Dispose, so
                // HandleFatalRuntimeErrorEvent is no longer subscribed to this controller
                // afterwards.
                this.m_controller.Dispose();
                this.m_controller = null;
                releasedObject = true;
            }
            if (m_designer != null)
            {
                if (m_dtContext == oracle.adf.client.windows.excel.designtime.DTWorkbookContext.Current)
                {
                    oracle.adf.client.windows.excel.designtime.DTWorkbookContext.Current = null;
                }
                m_dtContext = null;
                this.m_designer.Dispose();
                this.m_designer = null;
                releasedObject = true;
            }
            return releasedObject;
        }

        private bool IsCleanedUp {
            get { return m_isCleanedUp; }
            set { m_isCleanedUp = value; }
        }

        private void EnsureReleaseNumberIsSet() {
            if (this.m_isReleaseNumberSet)
                return; // only call once - we no longer need it upon subsequent saves, and doing so would create more work
        if (this.CompatibilityManager == null)
            return; // we weren't started up, or initialized correctly

            // The flag is set only after this call returns, so if the call throws, the next save
            // tries again.
            this.CompatibilityManager.EnsureClientReleaseNumberIsSet();
            
            this.m_isReleaseNumberSet = true;
        }

        #region Template Workbook
        private void InitializeTemplateWorkbook() {
            // A null EnabledVersion means the workbook was never enabled. A major release below 1,
            // such as 0, marks a template: its version is replaced by the client release and
            // written back to m_startupInfo.
            oracle.adf.client.windows.common.version.OracleReleaseNumber enabledVersion = m_startupInfo.EnabledVersion;
            if (enabledVersion == null) {
                Logger.CommonLogger.LogVerbose("Not a template workbook. Enabled version not set.");
                return;
            }
            if (enabledVersion.MajorRelease < 1) {
                enabledVersion = oracle.adf.client.windows.common.AdfdiVersionInfo.ClientReleaseVersion;
                Logger.CommonLogger.LogVerbose("setting enabled release number in 'template' workbook '{0}' to '{1}'"
                        , Workbook, enabledVersion);
                m_startupInfo.EnabledVersion = enabledVersion;
            } else {
                Logger.CommonLogger.LogVerbose("Not a template workbook. Enabled version is {0}", enabledVersion);
            }
        }
        #endregion
        /// <summary>
        /// the _fatalRuntimeErrorHandler callback
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void HandleFatalRuntimeErrorEvent(object sender, EventArgs e)
        {
            // A fatal error in test mode is ignored. Only a run-time workbook is handed to
            // WorkbookManager, and other modes do nothing.
            if (m_workbookMode == oracle.adf.client.windows.excel.common.workbook.StartupMode.Test)
                return;
            if (m_workbookMode == oracle.adf.client.windows.excel.common.workbook.StartupMode.Runtime) {
                WorkbookManager.Instance.ProcessFatalWorkbookError(this);
            }
        }
    }
}
