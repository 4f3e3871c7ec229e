/*
 * Declares the IDispatch callback interface that lets a COM automation host receive the
 * WorkbookReady notification, bound to dispatch id 1.
 */
using System;
using System.Runtime.InteropServices;

namespace oracle.adf.client.windows.excel.client
{
    /// <summary>
    /// The COM callback interface for automation host notifications. 
    /// (Declaration is necessary to receive COM callback
    /// events up to the automation host.)
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch), ComVisible(true)]
    public interface IAdfdiAutomationEvents
    {
        [DispId(1)]
        void WorkbookReady(object sender, System.EventArgs e);
    }

}
