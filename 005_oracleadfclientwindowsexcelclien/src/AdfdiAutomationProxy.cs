/*
 * Exposes a COM automation object through which outside scripts drive the Excel add-in: session,
 * button and worksheet-command calls are forwarded through SafeExcelEventHandler to the current
 * workbook's runtime automation proxy. The RTProxy getter is the shared gate for those calls: it
 * needs an active workbook, no pending headless errors, and test or runtime mode. Headless
 * settings and error counts live on ClientInfo.Instance and work even with no workbook open. Test
 * mode is started through the workbook's designer. WorkbookReady is raised internally and shields
 * the add-in from subscriber exceptions.
 */
using System;
using System.Linq;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using Microsoft.Office.Tools.Excel;
using System.Runtime.InteropServices;
using Excel = Microsoft.Office.Interop.Excel;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.res;
using oracle.adf.client.windows.excel.common.workbook;
using oracle.adf.client.windows.excel.designtime.res;
using oracle.adf.client.windows.excel.designtime;
using System.Runtime.InteropServices.ComTypes;

namespace oracle.adf.client.windows.excel.client
{
    /// <summary>
    /// Events are published to COM clients through IAdfdiAutomationEvents, and with
    /// ClassInterfaceType.None only the implemented interfaces are exposed.
    /// StandardOleMarshalObject uses standard OLE marshaling, so calls from other apartments go
    /// through a proxy instead of running directly on the caller's thread.
    /// </summary>
    [ComSourceInterfaces(typeof(IAdfdiAutomationEvents))]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public sealed class AdfdiAutomationProxy :
        StandardOleMarshalObject, IAdfdiAutomationProxy
    {
        #region IAdfdiAutomationProxy implementation

        /// <summary>
        /// Login.
        /// </summary>
        public void Login()
        {
            // The RTProxy getter runs when the delegate is built, before Invoke is entered, so a
            // missing workbook, headless errors or a wrong mode throw straight to the caller.
            SafeExcelEventHandler.Invoke(RTProxy.Login);
        }

        /// <summary>
        /// Logout from the current bindings source.
        /// </summary>
        public void Logout()
        {
            SafeExcelEventHandler.Invoke(RTProxy.Logout);

        }
        /// <summary>
        /// Invoke a designer button on the ADFdi ribbon.
        /// </summary>
        /// <param name="buttonID">designer button id to be invoked</param>
        public void InvokeButton(string buttonID)
        {
            SafeExcelEventHandler.Invoke<string>(RTProxy.InvokeButton, buttonID);
        }
        /// <summary>
        /// Request ADfMe to execute an ADFdi worksheet command.
        /// </summary>
        /// <param name="commandID">worksheet command you want to invoke. The command is not case sensitive. 
        /// The commands are: doc help, table help, about, start, stop, pb commit, 
        /// pb create, pb delete, pb relink, view profile, adfview, restore original data, clear errors, 
        /// debug info, updated rows, view all updated rows.</param>
        public void InvokeWorksheetCommand(string commandID)
        {
            SafeExcelEventHandler.Invoke<string>(RTProxy.InvokeWorksheetCommand,
                commandID);
        }
        /// <summary>
        /// Set headless mode.
        /// </summary>
        /// <param name="headless">true if headless</param>
        public void SetHeadlessMode(bool headless)
        {
            // Only the global flag changes and no workbook is checked, so this can be set before
            // any workbook is opened.
            ClientInfo.Instance.Headless.Enabled = headless;
            Logger.CommonLogger.LogVerbose("Headless mode set to {0}",
                                           headless);
        }
        /// <summary>
        /// Get headless error count.
        /// </summary>
        /// <returns>error count</returns>
        public int GetHeadlessErrorCount()
        {
            return ClientInfo.Instance.Headless.ErrorCount;
        }
        /// <summary>
        /// Reset headless error count.
        /// </summary>
        public void ResetHeadlessErrorCount()
        {
            // Clears the recorded errors so that RTProxy and AssertNoHeadlessErrors stop rejecting
            // calls because of earlier failures.
            ClientInfo.Instance.Headless.ClearErrorsList();
        }

        /// <summary>
        /// Assert on any headless errors.
        /// </summary>
        public void AssertNoHeadlessErrors()
        {
            // Any nonzero count fails, and the count is left as it is, so every later call through
            // RTProxy keeps throwing until ResetHeadlessErrorCount is called.
            if (ClientInfo.Instance.Headless.ErrorCount != 0)
            {
                Logger.CommonLogger.LogVerbose(
                    "Reporting headless errors to automation client.");
                // The exception message carries the full error dump, which gives the automation
                // client every collected error in one failure.
                throw new AdfdiException(
                    ClientInfo.Instance.Headless.GetErrorsDump());
            }
        }

        /// <summary>
        /// Set the web application root.
        /// </summary>
        /// <param name="webAppRoot">web app root</param>
        public void SetWebAppRoot(string webAppRoot)
        {
            SafeExcelEventHandler.Invoke<string>(
                RTProxy.SetWebAppRoot, webAppRoot);
            // The workbook was initialized again: the runtime tab is rebuilt, as after the Settings command.
            Globals.Ribbons.AdfdiRibbon.Refresh(WorkbookManager.Instance.GetRibbonState());
        }

        /// <summary>
        /// Get product and version.
        /// </summary>
        /// <returns>version string</returns>
        public string GetVersion()
        {
            // The product name and version are fixed literals formatted into the resource banner,
            // so the result does not depend on any workbook state.
            return StringHelper.SafeFormat(
                ExcelCommonResources.AutomationBanner,
                "Oracle ADF Desktop Integration Runtime Add-in for Excel",
                "11.1.1.7.0.6882");
        }

        #endregion


        #region Helper methods

        /// <summary>
        /// Shared precondition check for every forwarded call. The order matters: the
        /// missing-workbook check comes first, then headless errors, then mode, so each failure
        /// reports its own cause.
        /// </summary>
        private RuntimeAutomationProxy RTProxy
        {
            get
            {
                // Only the workbook the manager treats as current is used; other open workbooks
                // are never targeted.
                AdfdiWorkbook wkbk = WorkbookManager.Instance.CurrentAdfdiWorkbook;
                if (wkbk == null)
                {
                    throw new RTErrors.UnexpectedAutomationErrorException(
                        "There is no active ADFdi-enabled workbook.");
                }

                // Errors left by earlier headless operations block every new forwarded command,
                // including Logout and StopTestMode.
                AssertNoHeadlessErrors();

                // Only test-time and run-time workbooks have the runtime controller whose proxy is
                // returned; a design-time workbook is rejected, which is why StartTestMode reads
                // the workbook directly instead of using this property.
                if (wkbk.WorkbookMode != StartupMode.Test &&
                    wkbk.WorkbookMode != StartupMode.Runtime)
                {
                    throw new RTErrors.UnexpectedAutomationErrorException(
                        "Unexpected workbook mode: " + wkbk.WorkbookMode);
                }

                return wkbk.RuntimeController.AutomationProxy;
            }
        }
        #endregion

        #region Testing

        /// <summary>
        /// Start test mode.
        /// </summary>
        public void StartTestMode()
        {
            // This path skips the headless error check that RTProxy performs, so pending errors do
            // not stop test mode from starting.
            AdfdiWorkbook wkbk = WorkbookManager.Instance.CurrentAdfdiWorkbook;
            if (wkbk == null)
            {

                throw new ExcelCommonErrors.
                    UnexpectedAutomationErrorException(
                    "There is no active ADFdi-enabled workbook.");
            }

            // Test mode can only start from design time, the one mode with a designer; any other
            // mode throws, naming both the mode and the workbook.
            if (wkbk.WorkbookMode != StartupMode.Designtime)
            {
                // Workbook can be null even when the wrapper exists, so the literal "null" keeps
                // message formatting from failing.
                string wkbkName = (wkbk.Workbook != null)
                                      ? wkbk.Workbook.Name
                                      : "null";
                string msg = StringHelper.SafeFormat(
                    "Unexpected workbook mode: {0} in workbook: {1}",
                    wkbk.WorkbookMode, wkbkName);
                throw new ExcelCommonErrors.
                    UnexpectedAutomationErrorException(msg);
            }
            // Starting goes through the designer, not the runtime controller, because the runtime
            // proxy is unavailable at design time.
            SafeExcelEventHandler.Invoke(wkbk.Designer.TestWorkbook);
        }

        /// <summary>
        /// Stop test mode.
        /// </summary>
        public void StopTestMode()
        {
            // Unlike StartTestMode, stopping goes through RTProxy, so the workbook must then be in
            // test or runtime mode and free of headless errors. The stop label resource is
            // passed as the argument.
            SafeExcelEventHandler.
                Invoke<string>(RTProxy.StopTestMode, 
                    DesignerRibbonResources.StopLabel);
        }

        #endregion

        #region events
        /// <summary>
        /// Invoked when the ADFdi worksheet is ready for user interaction.
        /// Use this event to get the proxies ready to interact with ADFdi.
        /// </summary>
        /// <remarks>
        /// Code external to ADFdi should never call this handler. 
        /// ADFdi will call this event and will catch any exceptions
        /// encountered during callback execution.
        /// </remarks>
        public event EventHandler WorkbookReady;

        #region ADFdi internal methods

        /// <summary>
        /// Raise event WorkbookReady.
        /// ADFdi insernal only: Do NOT call this method.
        /// </summary>
        internal void RaiseWorkbookReady()
        {
            // A local snapshot decides whether any subscriber exists before work is scheduled
            // through ExternalInvoke.
            EventHandler readyHandler = WorkbookReady;

            if (readyHandler != null)
            {
                // Subscriber code runs inside ExternalInvoke rather than on the raising path
                // directly.
                SafeExcelEventHandler.ExternalInvoke(delegate
                    {
                        try
                        {
                            WorkbookReady(this, EventArgs.Empty);
                        }
                        catch (Exception e)
                        {
                            // Subscriber exceptions are logged and swallowed, so a faulty
                            // automation client cannot break the add-in's own workbook startup.
                            Logger.CommonLogger.LogError(e,
                                ExcelCommonErrors.
                                    IgnoredEventSubscriberError.
                                    GetMessage("WorkbookReady"));
                        }
                    });
            }
        }

        #endregion
        #endregion

    }
}
