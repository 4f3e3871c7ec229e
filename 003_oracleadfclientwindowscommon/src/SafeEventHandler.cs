/*
 * Runs a UI event handler so that an exception it throws is reported to the user (and logged)
 * instead of reaching the message loop.
 */
using System;
using oracle.adf.client.windows.common.ui;

namespace oracle.adf.client.windows.common
{
    /// <summary>
    /// Guards event handlers against unhandled exceptions.
    /// </summary>
    public static class SafeEventHandler
    {
        /// <summary>
        /// Runs the action and reports any exception it throws.
        /// </summary>
        public static void Invoke(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                ProcessException(e);
            }
        }

        /// <summary>
        /// Reports an exception that an event handler did not handle.
        /// </summary>
        public static void ProcessException(Exception e)
        {
            MsgUtils.ReportError(e);
        }
    }
}
