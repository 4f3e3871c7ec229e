/*
 * Exposes automation entry points that drive an integrated workbook through its controller:
 * pressing a button or running a worksheet command by id on the active sheet, logging in or out,
 * changing the web application root and leaving test mode. Failed lookups raise an automation
 * error exception instead of returning quietly, and each call is logged.
 */
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.excel.runtime.uicomponent;

namespace oracle.adf.client.windows.excel.runtime
{
    public sealed class RuntimeAutomationProxy
    {
        ExcelController m_controller;

        internal RuntimeAutomationProxy(ExcelController controller)
        {
            this.m_controller = controller;
            Logger.CommonLogger.LogVerbose("RuntimeAutomationProxy created");
        }

        public void InvokeButton(string buttonID)
        {
            Logger.CommonLogger.LogVerbose("Invoking button. ID: " + buttonID);

            DIWorksheet worksheet = m_controller.GetActiveDIWorksheet();

            // Null means the active sheet is not integrated; the call fails rather than searching
            // other sheets.
            if (worksheet == null)
            {
                throw new RTErrors.UnexpectedAutomationErrorException(
                    "The current worksheet is not ADFdi-enabled.");
            }

            // The as cast means an id naming a component of another kind is reported the same way
            // as an id that does not exist.
            RTButton button = worksheet.FindRTComponent(buttonID) as RTButton;

            if (button == null)
            {
                throw new RTErrors.UnexpectedAutomationErrorException(
                    "The ADF Button with ID = " + buttonID + " could not be found.");
            }

            button.InvokeButtonActions();

            Logger.CommonLogger.LogVerbose("Invocation complete. Button ID: " + buttonID
                + ", Label: " + button.Label);
        }

        public void InvokeWorksheetCommand(string commandID)
        {
            Logger.CommonLogger.LogVerbose("Invoking worksheet command. ID: " + commandID);

            DIWorksheet worksheet = m_controller.GetActiveDIWorksheet();

            if (worksheet == null)
            {
                throw new RTErrors.UnexpectedAutomationErrorException(
                    "The current worksheet is not ADFdi-enabled.");
            }

            // The item is found directly on the active sheet, so unlike the ribbon path this does
            // not need the sheet's command list to have been built first.
            RTMenuItem menuItem = worksheet.FindRTComponent(commandID) as RTMenuItem;

            if (menuItem == null)
            {
                throw new RTErrors.UnexpectedAutomationErrorException(
                    "The ADF worksheet command with ID = " + commandID + " could not be found.");
            }

            menuItem.Invoke();

            Logger.CommonLogger.LogVerbose("Invocation complete. Worksheet Command ID: " + commandID
                + ", Label: " + menuItem.Caption);
        }

        public void Login()
        {
            Logger.CommonLogger.LogVerbose("Invoking workbook login command");
            m_controller.Login();
        }

        public void Logout()
        {
            Logger.CommonLogger.LogVerbose("Invoking workbook logout command");
            m_controller.Logout();
        }

        public void SetWebAppRoot(string webAppRoot)
        {
            Logger.CommonLogger.LogVerbose("Updating web app root to {0}", webAppRoot);
            m_controller.SetWebAppRoot(webAppRoot);
        }

        public void StopTestMode(string context)
        {
            // In runtime mode the call only logs and returns; otherwise the context string is
            // passed unchanged to the controller.
            if (m_controller.IsRuntimeMode)
            {
                Logger.CommonLogger.LogVerbose("Cannot stop test mode since workbook is in runtime mode.");
                
                return;
            }

            m_controller.ExitTestMode(context);
        }
    }
}
