/*
 * Wraps one Excel workbook for the add-in and, from the workbook's startup information, runs it
 * either with a design-time WorkbookDesigner or with a runtime ExcelController. Startup must be
 * called first: it hooks the close and save events, builds the startup info, resolves the mode,
 * starts the matching designer or controller and refreshes the ribbon. The designer and controller
 * are handed delegates that, when invoked, switch mode, which releases the current one and starts
 * the other. Shutdown and CleanupOrphan both end in Cleanup, which unhooks events, disposes
 * whatever is held and drops the workbook reference.
 */
using System;
using System.Security.Cryptography;
using System.Xml.Serialization;
using MSForms = Microsoft.Vbe.Interop.Forms;
using MSUForms = Microsoft.VisualStudio.Tools.Applications.Runtime;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using static oracle.adf.client.windows.common.logging.Logger;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.compdef.common;
using oracle.adf.client.windows.excel.common.compdef.compatibility;
using oracle.adf.client.windows.excel.common.message;
using oracle.adf.client.windows.excel.common.modern;
using oracle.adf.client.windows.excel.common.res;
using oracle.adf.client.windows.excel.common.workbook;
using oracle.adf.client.windows.excel.designtime;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime;
using Excel = Microsoft.Office.Interop.Excel;
using Office = Microsoft.Office.Core;
namespace oracle.adf.client.windows.excel.client
{
    /// <summary>
    /// Class to wire up Excel workbook event handlers to result in fetching components
    /// from the server and creating components within the workbook.
    /// </summary>
    internal class AdfdiWorkbook
    {
        /// <summary>
        /// Only stores the workbook and builds the two mode-switch delegates once, so each designer
        /// or controller created later gets the same instances; no events are hooked until Startup.
        /// </summary>
        internal AdfdiWorkbook(ExcelWorkbook workbook)
        {
            m_workbook = workbook;
            m_enterTestModeCallback = new Action(EnterTestMode);
            m_exitTestModeCallback = new Action(ExitTestMode);
        }

        /// <summary>
        /// Assigned in Startup only after events are hooked, so it is still null for a save that
        /// arrives before that point.
        /// </summary>
        private ClientCompatibilty CompatibilityManager { get; set; }

        private bool IsCleanedUp { get; set; }

        /// <summary>
        /// Treats a workbook as a template only when its enabled version is the string "0"; null
        /// means not a template, and any other value is left as is. For "0", the enabled version is
        /// replaced with the fixed release string logged below.
        /// </summary>
        private void InitializeTemplateWorkbook()
        {
            String enabledVersion = m_startupInfo.EnabledVersion;
            if (enabledVersion == null)
            {
                CommonLogger.LogVerbose("Not a template workbook. Enabled version not set.");
                return;
            }
            if ("0".Equals(enabledVersion))
            {
                CommonLogger.LogVerbose("setting enabled release number in 'template' workbook '{0}' to '{1}'", this.Workbook, "5.2.5.29987");

                m_startupInfo.EnabledVersion = "5.2.5.29987";
                return;
            }
            CommonLogger.LogVerbose("Not a template workbook. Enabled version is {0}", enabledVersion);
        }

        #region processing when StartupMode = Attach

        /// <summary>
        /// Hands a workbook that was saved as final to the controller if one exists, otherwise to
        /// the designer. Failures are only logged, and the finally block notifies the
        /// WorkbookManager in every case.
        /// </summary>
        private void ProcessMarkedAsFinal()
        {
            try
            {
                ExcelWorkbook wkb = Workbook; //m_workbook field may be null after this method call.
                CommonLogger.LogVerbose("entry: workbook has been marked as final: {0}", wkb);
                if (RuntimeController != null)
                {
                    RuntimeController.ProcessMarkedAsFinal();
                }
                else if (Designer != null)
                {
                    Designer.ProcessMarkedAsFinal();
                }
                else
                {
                    CommonLogger.LogVerbose("no designer or controller available for workbook marked as final: {0}", wkb);
                }
            }
            catch (Exception e)
            {
                CommonLogger.LogVerbose("exception raised while processing workbook marked as final: {0} {1}", e.GetType().Name, e.Message);
            }
            finally
            {
                WorkbookManager.Instance.ProcessWorkbookMarkedAsFinal(this);
                CommonLogger.LogVerbose("exit");
            }
        }

        #endregion processing when StartupMode = Attach

        #region Event handling

        /// <summary>
        /// The close handler is registered through WorkbookEventManager while the save handlers
        /// attach directly to the workbook, so UnhookEvents must undo both paths.
        /// </summary>
        private void HookEvents()
        {
            WorkbookEventManager.Instance.AddWorkbookEventHandler(Workbook, WorkbookEventType.Close, HandleBeforeClose);
            Workbook.BeforeSave += HandleBeforeSave;
            Workbook.AfterSave += HandleAfterSave;
        }

        private void UnhookEvents()
        {
            WorkbookEventManager.Instance.RemoveWorkbookEventHandlers(Workbook);
            Workbook.BeforeSave -= HandleBeforeSave;
            Workbook.AfterSave -= HandleAfterSave;
        }


        /// <summary>
        /// Reads the mode from the startup info into m_workbookMode; a None mode or any exception
        /// while reading falls back to Design, so this never leaves the field None.
        /// </summary>
        private void InitializeWorkbookMode()
        {
            try
            {
                m_workbookMode = m_startupInfo.Mode;

                //treat none as designer mode; allows for designtime with new unset workbooks.
                if (m_workbookMode == StartupMode.None)
                {
                    m_workbookMode = StartupMode.Design;
                }
            }
            catch (Exception)
            {
                //default to design time in this scenario
                m_workbookMode = StartupMode.Design;
            }
        }

        /// <summary>
        /// Releases whatever designer or controller is held, then builds the one for the current
        /// m_workbookMode; oldMode only steers designer reinitialization and the failure path.
        /// Example: a failed start with m_workbookMode Test and oldMode Design goes to
        /// ProcessDtToTstFailure, and any other failure goes to ProcessStartupFailure.
        /// </summary>
        private void StartupWorkbookForMode(StartupMode oldMode)
        {
            //release any controllers/designers first
            ReleaseDesignerController();
            try
            {
                //create design time controller as required
                if (m_workbookMode == StartupMode.Design)
                {
                    CreateDesigner();
                    CommonLogger.LogInfo("Completed designer initialization for: {0}", Workbook);
                }

                //create runtime controller as required
                else if (m_workbookMode == StartupMode.Attach || m_workbookMode == StartupMode.Test)
                {
                    CreateController();

                    //do workbook initialization;
                    m_controller.Initialize();
                    // If Initialize led to this wrapper being cleaned up, Workbook is now null, so
                    // the method returns before logging or refreshing the ribbon.
                    if (IsCleanedUp)
                    {
                        return;
                    }
                    CommonLogger.LogInfo("Completed runtime initialization for: {0}", Workbook);
                }
                else
                {
                    // InitializeWorkbookMode never yields None, but any mode other than the three
                    // handled here lands in the catch below and takes the startup failure path.
                    throw new InvalidOperationException("Unexpected StartupMode. m_workbookMode=" + m_workbookMode);
                }

                //if we are going from designer to test-time, reinitialize the designer too.
                if (m_workbookMode == StartupMode.Design && oldMode == StartupMode.Test)
                {
                    m_designer.Reinitialize();
                }

                Globals.Ribbons.AdfdiRibbon.Refresh(RibbonState);
            }
            catch (Exception e)
            {
                //reset to design if we processed as part of going to ET.
                if (m_workbookMode == StartupMode.Test && oldMode == StartupMode.Design)
                {
                    ProcessDtToTstFailure(e);
                }
                else
                {
                    ProcessStartupFailure(e);
                }
            }
        }


        /// <summary>
        /// Subscribes to the controller's fatal-error and ribbon-refresh events;
        /// ReleaseDesignerController removes both before disposing it.
        /// </summary>
        private void CreateController()
        {
            m_controller = new ExcelController(Workbook, m_exitTestModeCallback, m_startupInfo);
            m_controller.FatalRuntimeErrorEvent += HandleFatalRuntimeErrorEvent;
            m_controller.RibbonRefreshRequest += HandleRuntimeRibbonRefreshRequest;
            Globals.Ribbons.AdfdiRibbon.ActivateRuntimeTab();
        }

        /// <summary>
        /// The designer receives the enter-test-mode delegate and RestartDesigner as its ways back
        /// into this wrapper.
        /// </summary>
        private void CreateDesigner()
        {
            m_designer =
                new WorkbookDesigner(Workbook, m_enterTestModeCallback, m_startupInfo, RestartDesigner);
            Globals.Ribbons.AdfdiRibbon.ActivateDesignerTab();
        }

        /// <summary>
        /// Passes Design as the mode being left; ChangeMode reads the new mode itself again from
        /// the startup info.
        /// </summary>
        private void EnterTestMode()
        {
            ChangeMode(StartupMode.Design);
        }

        /// <summary>
        /// Restarts design mode and reports success only when a designer exists afterwards; a
        /// failed start releases the designer, so false is returned.
        /// </summary>
        private bool RestartDesigner()
        {
            ChangeMode(StartupMode.Design);

            //if the designer is null i.e. its transition into designer mode
            //did not go through due to error, then return failure
            if (m_designer != null)
            {
                m_designer.Reinitialize();
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Passes Test as the mode being left, so a switch into Design also reinitializes the
        /// designer.
        /// </summary>
        private void ExitTestMode()
        {
            ChangeMode(StartupMode.Test);
        }

        /// <summary>
        /// The mode is re-read first so that StartupWorkbookForMode builds for the new mode, with
        /// oldMode telling it where the switch came from.
        /// </summary>
        private void ChangeMode(StartupMode oldMode)
        {
            InitializeWorkbookMode();
            StartupWorkbookForMode(oldMode);
        }

        /// <summary>
        /// Only the runtime modes own a controller that needs shutting down before the workbook
        /// closes.
        /// </summary>
        private void HandleBeforeClose(object sender, WorkbookEventArgs e)
        {
            if (WorkbookMode == StartupMode.Attach || WorkbookMode == StartupMode.Test)
            {
                RuntimeController.Shutdown();
            }
        }

        private void HandleBeforeSave(object sender, EventArgs e)
        {
            //go mark the workbook before save, so that the marking does not dirty the workbook.
            MarkWorkbookIfNeeded();
        }

        /// <summary>
        /// Final is checked after the save, so a save that marks the workbook final hands it off to
        /// ProcessMarkedAsFinal.
        /// </summary>
        private void HandleAfterSave(object sender, WorkbookEventArgs e)
        {
            if (Workbook.Final)
            {
                ProcessMarkedAsFinal();
            }
        }

        /// <summary>
        /// Returns at once on a second call because of IsCleanedUp. Resets the mode to None, so
        /// RibbonState then reports a non-integrated workbook and GetInitFailedMessage falls
        /// through to its generic case.
        /// </summary>
        private void Cleanup()
        {
            if (IsCleanedUp)
            {
                return;
            }

            //if we leak the designer/controller we want to be sure we don't leak the workbook also; 
            UnhookEvents();
            ReleaseDesignerController();

            // Cleared only after UnhookEvents, which still reads Workbook.
            m_workbook = null;
            m_workbookMode = StartupMode.None;
            this.IsStarted = false;
            this.IsCleanedUp = true;
        }

        #endregion Event handling

        /// <summary>
        /// Unsubscribes before disposing so the controller's events no longer reach this wrapper.
        /// Memory is compacted only when something was actually released, and the log shows the
        /// global counts of controllers and designers.
        /// </summary>
        private void ReleaseDesignerController()
        {
            bool releasedResource = false;
            if (m_controller != null)
            {
                m_controller.FatalRuntimeErrorEvent -= HandleFatalRuntimeErrorEvent;
                m_controller.RibbonRefreshRequest -= HandleRuntimeRibbonRefreshRequest;
                m_controller.Dispose();
                m_controller = null;
                releasedResource = true;
            }
            if (m_designer != null)
            {
                m_designer.Dispose();
                m_designer = null;
                releasedResource = true;
            }
            if (releasedResource)
            {
                ExcelApplication.Instance.CompactMemory(true);
            }

            CommonLogger.LogVerbose("controllers: {0}, designers: {1}",
                ExcelController.GlobalCount, WorkbookDesigner.GlobalCount);
        }

        internal oracle.adf.client.windows.excel.designtime.WorkbookDesigner Designer
        {
            get
            {
                return m_designer;
            }
        }

        internal ExcelWorkbook Workbook
        {
            get
            {
                return m_workbook;
            }
        }

        internal bool IsStarted
        {
            get
            {
                return m_started;
            }
            set
            {
                m_started = value;
            }
        }
        internal ExcelController RuntimeController
        {
            get
            {
                return m_controller;
            }
        }

        internal StartupMode WorkbookMode
        {
            get
            {
                return m_workbookMode;
            }
        }

        /// <summary>
        /// Maps the mode to a ribbon state; None and any unlisted value give NonIntegratedWorkbook,
        /// as happens after Cleanup.
        /// </summary>
        internal RibbonState RibbonState
        {
            get
            {
                switch (WorkbookMode)
                {
                    case StartupMode.Design:
                        return RibbonState.DesignTimeWorkbook;

                    case StartupMode.Test:
                        return RibbonState.TestTimeWorkbook;

                    case StartupMode.Attach:
                        return RibbonState.RunTimeWorkbook;

                    case StartupMode.None:
                        return RibbonState.NonIntegratedWorkbook;

                    default:
                        return RibbonState.NonIntegratedWorkbook;
                }
            }
        }

        /// <summary>
        /// Set from outside before Startup; both values are copied into the startup info there, the
        /// URI as its string form.
        /// </summary>
        internal Uri WebAppRootOverride { get; set; }
        internal String AppHomeOverride { get; set; }


        /// <summary>
        /// Marks the workbook for this client at most once per wrapper. When CompatibilityManager
        /// is not yet set, the call is skipped without setting the flag, so a later save tries
        /// again.
        /// </summary>
        private void MarkWorkbookIfNeeded()
        {
            if (m_haveMarkedWorkbookIfNeeded)
            {
                return;
            }
            if (CompatibilityManager == null)
            {
                return;
            }
            CompatibilityManager.MarkWorkbookForThisClient();
            m_haveMarkedWorkbookIfNeeded = true;
        }


        /// <summary>
        /// Fatal errors are ignored in Test mode and passed to WorkbookManager only in Attach mode;
        /// a designer-mode wrapper holds no controller to raise this event.
        /// </summary>
        private void HandleFatalRuntimeErrorEvent(object sender, EventArgs e)
        {
            if (m_workbookMode == StartupMode.Test)
            {
                return;
            }
            if (m_workbookMode == StartupMode.Attach)
            {
                WorkbookManager.Instance.ProcessFatalWorkbookError(this);
            }
        }

        private void HandleRuntimeRibbonRefreshRequest(object sender, EventArgs e)
        {
            CommonLogger.LogVerbose("refreshing runtime ribbon for workbook: {0}", this.Workbook);
            Globals.Ribbons.AdfdiRibbon.RefreshRuntimeTab(RibbonState);
        }

        /// <summary>
        /// Shows the standard cannot-toggle error only when no controller exists or the controller
        /// did not report a connection failure itself, then asks any controller to leave test mode.
        /// </summary>
        private void ProcessDtToTstFailure(Exception ex)
        {
            //use ReportError to show a standardized message.
            string caption = ExcelCommonResources.CannotToggleModeTitle;
            if (m_controller == null ||
                !m_controller.TryReportConnectionFailure(
                    ExcelCommonResources.WorkbookInitBusinessOperation,
                    ExcelCommonResources.WorkbookInitFailureConsequence))
            {
                MsgUtils.ReportError(caption, ExcelCommonErrors.ErrorCannotToggleModeToTest.Message, ex);
            }
            if (m_controller != null)
            {
                m_controller.ExitTestMode("StartupWorkbookForMode");
            }
        }

        /// <summary>
        /// Gives the controller the first chance to report a connection failure; the generic error
        /// dialog further down is shown only when it did not.
        /// </summary>
        private void ProcessStartupFailure(Exception ex)
        {
            CommonLogger.LogVerbose("encountered startup failure for workbook; disabling interactions with workbook");

            //support graceful failure with the controller.
            bool reported = m_controller != null && m_controller.TryReportConnectionFailure(
                ExcelCommonResources.WorkbookInitBusinessOperation,
                ExcelCommonResources.WorkbookInitFailureConsequence);

            // Captured before the fatal-error processing, because a cleanup resets m_workbookMode
            // to None and would change the message chosen later.
            StartupMode modeWhenException = m_workbookMode;

            if (!IsCleanedUp)
            {
                //mark the workbook as fatal; have to do before releasing the controller/designer otherwise other
                //event handlers may run which may make the state corrupt again.
                //note: changes here may affect WorkbookManager#RemoveWorkbookEventHandlers
                WorkbookManager.Instance.ProcessFatalWorkbookError(this);
                ReleaseDesignerController();
            }

            //use ReportError to show a standardized message
            //incompatible workbook exceptions are reported in the
            //same manner as other exceptions.
            if (!reported)
            {
                string title;
                Exception toReport;
                // Incompatible metadata and component definition deserialization errors are
                // wrapped in a workbook-disabled exception with no title; every other exception is
                // reported unchanged under a mode-specific title.
                if (ex is IncompatibleWorkbookMetadataException || ex is CompDefDeserializationException)
                {
                    title = null;
                    toReport = new ExcelCommonErrors.WorkbookDisabledDueToIncompatibilityException(ex,
                        "Oracle ADF Desktop Integration Add-in for Excel");
                }
                else
                {
                    title = GetInitFailedMessage(modeWhenException);
                    toReport = ex;
                }
                MsgUtils.ReportError(title, toReport);
            }
        }

        //use ReportError to show a standardized message.
        private String GetInitFailedMessage(StartupMode mode)
        {
            // Design maps to the design-time message, Attach and Test to the runtime message, and
            // None or any other value to the generic message.
            if (mode == StartupMode.Design)
            {
                return ExcelCommonErrors.ErrorDtInitFailed.Message;
            }

            if (mode == StartupMode.Attach || mode == StartupMode.Test)
            {
                return ExcelCommonErrors.ErrorRtInitFailed.Message;
            }

            return ExcelCommonErrors.ErrorOtherInitFailed.Message;
        }

        /// <summary>
        /// Created once in the constructor and handed to each new controller or designer.
        /// </summary>
        private System.Action m_enterTestModeCallback;
        private System.Action m_exitTestModeCallback;

        private oracle.adf.client.windows.excel.om.api.ExcelWorkbook m_workbook;
        private bool m_started;
        private oracle.adf.client.windows.excel.runtime.ExcelController m_controller;
        private oracle.adf.client.windows.excel.designtime.WorkbookDesigner m_designer;
        /// <summary>
        /// Starts as Design until Startup reads the real mode; Cleanup sets it to None.
        /// </summary>
        private oracle.adf.client.windows.excel.common.workbook.StartupMode m_workbookMode = StartupMode.Design;
        private oracle.adf.client.windows.excel.common.workbook.WorkbookStartupInfo m_startupInfo;
        internal WorkbookStartupInfo StartupInfo
        {
            get
            {
                return m_startupInfo;
            }
        }

        /// <summary>
        /// Set once the compatibility marking has run, so later saves skip it.
        /// </summary>
        private bool m_haveMarkedWorkbookIfNeeded = false;

        /// <summary>
        /// Events are hooked first, then the startup info is built from the workbook. The test and
        /// app-home overrides are applied before the mode is read, and the compatibility manager
        /// exists before the first start, which passes None as the mode being left.
        /// </summary>
        internal void Startup()
        {
            HookEvents();
            m_startupInfo = new WorkbookStartupInfo(m_workbook);
            OverrideWebAppRootForTests();

            CommonLogger.LogVerbose("Overriding Workbook.ApplicationHomeFolder: {0}", AppHomeOverride);
            m_startupInfo.AppHomeOverride = AppHomeOverride;
            InitializeWorkbookMode();

            InitializeTemplateWorkbook();

            CompatibilityManager = new ClientCompatibilty(Workbook, m_startupInfo);
            StartupWorkbookForMode(StartupMode.None);

            IsStarted = true;
        }

        /// <summary>
        /// Replaces the startup info's app root only when an override was supplied.
        /// </summary>
        private void OverrideWebAppRootForTests()
        {
            if (WebAppRootOverride == null)
            {
                return;
            }
            CommonLogger.LogInfo("Overriding web app root: {0}", WebAppRootOverride);
            m_startupInfo.AppRoot = WebAppRootOverride.ToString();
        }

        /// <summary>
        /// The controller gets a shutdown notice, including whether this is the last add-in
        /// workbook, only in the runtime modes; Cleanup runs in every case.
        /// </summary>
        internal void Shutdown(bool lastAdfdiWorkbook)
        {
            if (m_controller != null)
            {
                if (m_workbookMode == StartupMode.Attach || m_workbookMode == StartupMode.Test)
                {
                    m_controller.HandleWorkbookShutdown(lastAdfdiWorkbook);
                }
            }
            Cleanup();
        }

        /// <summary>
        /// Lets the designer or controller for the current mode clean up its orphaned state, and
        /// runs Cleanup in a finally block so the wrapper is cleaned up even if that throws.
        /// </summary>
        internal void CleanupOrphan()
        {
            try
            {
                if (WorkbookMode == StartupMode.Attach || WorkbookMode == StartupMode.Test)
                {
                    if (m_controller != null)
                    {
                        m_controller.CleanupOrphan();
                    }
                }
                else if (WorkbookMode == StartupMode.Design)
                {
                    if (m_designer != null)
                    {
                        m_designer.CleanupOrphan();
                    }
                }
                else
                {
                    CommonLogger.LogVerbose("unexpected startup mode: {0}", m_workbookMode);
                }
            }
            finally
            {
                Cleanup();
            }
        }
    }


    /// <summary>
    /// Holds AdfdiWorkbook wrappers in a reclaimable workbook dictionary whose reclaim pass removes
    /// nothing.
    /// </summary>
    internal sealed class AdfdiWorkbookCollection :
        ReclaimableWorkbookDictionary<AdfdiWorkbook>
    {
        /// <summary>
        /// Does not reclaim any entries.
        /// </summary>
        /// <returns>the number of reclaimed entries</returns>
        public override int ReclaimItems()
        {
            return 0;
        }
    }
}
