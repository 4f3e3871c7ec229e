/*
 * Declares the COM-visible IDispatch interface that automation hosts call to log in and out,
 * invoke buttons and worksheet commands, control headless mode and its error count, set the web
 * root, read the version and toggle test mode.
 */
using System.Runtime.InteropServices;

namespace oracle.adf.client.windows.excel.client
{
    /// <summary>
    /// The interface implemented by the AdfdiAutomationProxy, which provides an
    /// abstraction for the automation host on top of the ADFdi addin user interface. 
    /// (Declaration is necessary for COM interop.)
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch), ComVisible(true)]
    public interface IAdfdiAutomationProxy
    {
        void Login();
        void Logout();

        void InvokeButton(string buttonID);
        void InvokeWorksheetCommand(string commandID);

        void SetHeadlessMode(bool headless);
        int  GetHeadlessErrorCount();
        void ResetHeadlessErrorCount();
        void AssertNoHeadlessErrors();
        void SetWebAppRoot(string webAppRoot);
		  string  GetVersion();

        void StartTestMode();
        void StopTestMode();
    }
}
