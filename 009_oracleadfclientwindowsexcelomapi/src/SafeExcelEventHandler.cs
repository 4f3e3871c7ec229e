/*
 * Runs add-in event handlers inside the shared event guard kept by ExcelApplication.Instance.
 * Invoke brackets an action with BeginEvent and EndEvent and hands any exception to
 * SafeEventHandler.ProcessException. ExternalInvoke is called from inside such an action: it
 * closes the guard while client code runs and reopens it afterwards, so the enclosing Invoke's
 * EndEvent still balances.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Office.Interop.Excel;
using oracle.adf.client.windows.common;

namespace oracle.adf.client.windows.excel.om.api
{
    public static class SafeExcelEventHandler
    {
        /// <summary>
        /// Calls an action which is under the control of client code; calls from here to managed 
        /// or unmanaged code will be processed normally.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2200:RethrowToPreserveStackDetails", Justification = "Used to log exception.")]
        public static void ExternalInvoke(System.Action action)
        {
            // Only a CountEventInvokes of exactly 1 is accepted; any other value throws
            // NotSupportedException before the action runs or the guard changes.
            if (oracle.adf.client.windows.excel.om.api.ExcelApplication.Instance.CountEventInvokes != 1)
            {
                throw new NotSupportedException("ExternalInvoke must be called from within Invoke");
            }

            try
            {
                // Temporarily stop suppressing events while we run user code
                oracle.adf.client.windows.excel.om.api.ExcelApplication.Instance.EndEvent();
                // Exceptions from the action are not caught here; they pass through the finally,
                // which reopens the guard, and then reach the enclosing Invoke's catch.
                action();
            }
            // Restore the old value even for nested events that we get into while executing external code
            finally
            {
                oracle.adf.client.windows.excel.om.api.ExcelApplication.Instance.BeginEvent();
            }
        }

        /// <summary>
        /// Calls an action which is fully under our control by the resources indirectly owned by the event
        /// handler; this function takes care of suppressing reentrancy across owned resources and catches
        /// all exceptions
        /// </summary>
        public static void Invoke(System.Action action)
        {
            try
            {
                // One-time guard for all task panes under the same ExcelWorkbook
                oracle.adf.client.windows.excel.om.api.ExcelApplication.Instance.BeginEvent();

                action();
            }
            catch (Exception e)
            {
                // Every exception type is caught and passed on, so callers never see an exception
                // thrown by the action.
                SafeEventHandler.ProcessException(e);
            }
            finally
            {
                // EndEvent runs on every path, keeping it paired with BeginEvent even when the
                // action or the exception processing fails.
                oracle.adf.client.windows.excel.om.api.ExcelApplication.Instance.EndEvent();
            }
        }

        /// <summary>
        /// Calls an action which is fully under our control by the resources indirectly owned by the event
        /// handler; this function takes care of suppressing reentrancy across owned resources and catches
        /// all exceptions
        /// </summary>
        public static void Invoke<T>(System.Action<T> action, T arg)
        {
            // Same guard and exception handling as the parameterless Invoke, with arg passed
            // through to the action.
            try
            {
                // One-time guard for all task panes under the same ExcelWorkbook
                oracle.adf.client.windows.excel.om.api.ExcelApplication.Instance.BeginEvent();

                action(arg);
            }
            catch (Exception e)
            {
                SafeEventHandler.ProcessException(e);
            }
            finally
            {
                oracle.adf.client.windows.excel.om.api.ExcelApplication.Instance.EndEvent();
            }
        }
    }
}
