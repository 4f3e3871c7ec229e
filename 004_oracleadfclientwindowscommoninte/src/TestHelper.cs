#region using list

using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;

#endregion

namespace oracle.adf.client.windows.common_internal
{
    /// <summary>
    /// Some helper methods used to automate dialog testing
    /// </summary>
    [ExcludeFromCodeCoverage]
    public static class TestHelper
    {
        /// <summary>
        /// Used for testing so we can close the product gracefully from a Watir script, which will allow coverage information to be properly recorded
        /// </summary>
        /// <param name="process">The running process to close</param>
        // Test only support
        [Conditional("DEBUG")]
        public static void CloseProcess(Process process)
        {
            try
            {
                if (null == process) return;
                Logger.CommonLogger.LogInfo("Closing process: {0}", process);

                if (ClientInfo.Instance.Headless.Enabled)
                {
                    Logger.CommonLogger.LogVerbose("Attempting to close normally...");
                    process.WaitForInputIdle(1000);
                    process.CloseMainWindow();
                    process.WaitForExit(1000);

                    if (!process.HasExited)
                    {
                        Logger.CommonLogger.LogVerbose("Attempting to kill the process...");
                        process.Kill();
                    }
                }
            }
            catch (System.Exception e)
            {
                Logger.CommonLogger.LogVerbose(e, "Unexpected exception while attempting to close process in headless mode");
            }
        }       
    }
}
