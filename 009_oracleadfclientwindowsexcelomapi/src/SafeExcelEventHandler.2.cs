/*
 * Runs delegates inside an Excel event bracket and keeps their exceptions from escaping. The
 * public Invoke overloads log entry and exit, route the work through SilentInternalInvoke, and
 * hand any exception to SafeEventHandler.ProcessException. InternalInvoke and SilentInternalInvoke
 * set the shared static flag s_inInvoke, call BeginEvent or TryBeginEvent on the application, and
 * run the action. Afterwards they always clear the flag and call EndEvent. While the flag is set,
 * every entry point runs a nested action directly, so only the outermost call brackets the event
 * and handles errors.
 */
using System;
using System.Runtime.ExceptionServices;

using Excel = Microsoft.Office.Interop.Excel;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;

namespace oracle.adf.client.windows.excel.om.api
{
  /// <summary>
  /// Utility for handling COM/Excel specific exceptions.
  /// </summary>
  public static class SafeExcelEventHandler
  {
    /// <summary>
    /// Used to detect re-entrance of the Invoke method.
    /// </summary>
    private static bool s_inInvoke;

    /// <summary>
    /// Invokes a method and handles exceptions. If the exception is recoverable, the user is prompted
    /// to continue or submit/close and SafeEventHandlerFailure is thrown.
    /// If the exception is non-recoverable or the user chooses to submit/close then the application exits.
    /// No exception is thrown.
    /// </summary>
    /// <param name="action">The delegate which represents the method to be invoked.</param>
    [System.Security.SecurityCritical]
    [HandleProcessCorruptedStateExceptions]
    public static void Invoke(Action action)
    {
      Logger.CommonLogger.LogVerbose("Invoke: {0}", action.Method.Name);
      // A nested call runs the action bare because it is already inside the outer bracket; its
      // exceptions reach the outer catch and are not processed twice.
      if (s_inInvoke) {
        action();
        Logger.CommonLogger.LogVerbose("Exit (nested): invoked: {0}", action.Method.Name);
        return;
      }

      try
      {
        SilentInternalInvoke(action);
      }
      catch (Exception x)
      {
        // Every exception from the bracket or the action goes to the shared handler instead of
        // being rethrown. This includes corrupted-state exceptions, which the attribute lets this
        // catch see.
        SafeEventHandler.ProcessException(x);
      }
      finally
      {
        Logger.CommonLogger.LogVerbose("Exit: invoked: {0}", action.Method.Name);
      }
    }

    /// <summary>
    /// Invokes a method and handles exceptions. If the exception is recoverable, the user is prompted
    /// to continue or submit/close and SafeEventHandlerFailure is thrown.
    /// If the exception is non-recoverable or the user chooses to submit/close then the application exits.
    /// No exception is thrown.
    /// <typeparam name="T">The type of the parameter being passed in to the action</typeparam>
    /// </summary>
    /// <param name="action">The delegate which represents the method to be invoked.</param>
    /// <param name="arg">The parameter to be passed in to the action method</param>
    /// 
    public static void Invoke<T>(Action<T> action, T arg)
    {
      // Wraps the argument in a closure so the single logging and error path above is reused.
      Invoke(() => action(arg));
    }

    /// <summary>
    /// Invokes a method between the beginning and the end of an Excel event.
    /// </summary>
    /// <param name="action">The delegate which represents the method to be invoked.</param>
    [System.Security.SecurityCritical]
    [HandleProcessCorruptedStateExceptions]
    internal static void InternalInvoke(Action action)
    {
      if (s_inInvoke) {
        action();
        return;
      }

      ExcelApplication app = ExcelApplication.Instance;
      //
      // IMPORTANT: Keep this after the potentially failing ExcelApplication.Instance call.
      // This is to prevent event recursion issues during client underload sequence (see 20859888).
      //
      s_inInvoke = true;
      
      try
      {
        // BeginEvent sits inside the try, so the flag is reset and EndEvent is called even if
        // BeginEvent itself throws.
        app.BeginEvent();
        action();
      }
      finally
      {
        // The flag is cleared before EndEvent, so later calls bracket normally even if EndEvent
        // throws.
        s_inInvoke = false;
        app.EndEvent();
      }
    }

    /// <summary>
    /// Same bracket as InternalInvoke and used by the public Invoke methods; it differs only in how
    /// a busy application is treated.
    /// </summary>
    [System.Security.SecurityCritical]
    [HandleProcessCorruptedStateExceptions]
    internal static void SilentInternalInvoke(Action action)
    {
      if (s_inInvoke)
      {
        action();
        return;
      }

      ExcelApplication app = ExcelApplication.Instance;
      //
      // IMPORTANT: Keep this after the potentially failing ExcelApplication.Instance call.
      // This is to prevent event recursion issues during client underload sequence (see 20859888).
      //
      s_inInvoke = true;

      try
      {
        // When TryBeginEvent reports Excel busy, the action is skipped and only logged, not
        // failed; the finally below runs in both cases.
        if (app.TryBeginEvent())
        {
          action();
        } else 
        {
          Logger.CommonLogger.LogVerbose("Excel was busy, action skipped");
        }
      }
      finally
      {
        s_inInvoke = false;
        app.EndEvent();
      }
    }
  }
}
