/*
 * Exposes a COM-callable object whose single method forwards a message to the common verbose log,
 * prefixed with the class name.
 */
using System.Runtime.InteropServices;

using oracle.adf.client.windows.common.logging;

namespace oracle.adf.client.windows.excel.runtime.automation
{
    /// <summary>
    /// AutoDual exposes a dual class interface, so COM clients can call Log either late-bound or
    /// early-bound.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class AdfdiWebView2HostObject
    {
        public void Log(string msg)
        {
            Logger.CommonLogger.LogVerbose("{0}: {1}", "AdfdiWebView2HostObject", msg);
        }
    }
}
