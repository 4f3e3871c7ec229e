/*
 * Routes interop calls from background threads onto Excel's main thread. Calls made on the main
 * thread run directly. CreateRCW marshals its action and retries while Excel rejects the call.
 * InvokeWithUILocked also turns off user interaction and screen updating and wraps the work in an
 * Excel event bracket. InvokeWhileBusy is the shared retry loop, and a thread-static flag makes
 * nested calls to it run once without starting a loop of their own.
 */
using System;
using System.Runtime.InteropServices;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;

namespace oracle.adf.client.windows.excel.om.api.threading
{
  internal static class SafeRCWHandler
  {
    internal static void CreateRCW(Action action)
    {
      if (MainThreadHelper.IsInMainThread)
      {
        action();
        return;
      }

      InvokeWhileBusy(
        delegate()
        {
          MainThreadHelper.InvokeOnMainThread(action);
        }
      );
    }

    internal static void InvokeWithUILocked(Action action)
    {
      if (MainThreadHelper.IsInMainThread)
      {
        action();
        return;
      }

      var app = ExcelApplication.Instance;
      // Interaction is disabled before marshalling, and the finally turns it back on even if the
      // action throws.
      SetInteractive(false);
      try
      {
        MainThreadHelper.InvokeOnMainThread(
          delegate()
          {
            // Inside the marshalled call, the event bracket and the disabled screen updating both
            // surround the action.
            SafeExcelEventHandler.InternalInvoke(
              delegate()
              {
                app.InvokeWithNoScreenUpdating(action);
              });
          });
      }
      finally
      {
        SetInteractive(true);
      }
    }

    /// <summary>
    /// Thread-static, so one background thread's retry loop does not affect another thread.
    /// </summary>
    [ThreadStatic]
    private static bool s_inInvokeWhileBusy;

    internal static void InvokeWhileBusy(Action action)
    {
      if (s_inInvokeWhileBusy)
      {
        action.Invoke();
        return;
      }

      s_inInvokeWhileBusy = true;

      ExcelApplication app = ExcelApplication.Instance;
      try
      {
        // While verbose logging is on, progress is logged every 300 seconds. For example, a first
        // retry at second 1000 logs again at or after 1300, and then 300 s after that log.
        const double checkSeconds = 300; // (60 seconds/minute * 5 minutes) = 300
        long startingTimeSeconds = 0;
        long nextCheckSeconds = 0;

        for(;;)
        {
          try
          {
            action();
            return;
          }
          catch (COMException x)
          {
            // Only call-rejected errors are retried, and only while the background thread is
            // running; any other error, or a shutdown, propagates at once.
            const int RPC_E_CALL_REJECTED = -2146777998 /* unchecked((int)0x800AC472) */;

            // Rethrow if targeted main thread is no longer available (e.g., being shut down).
            if (!app.IsBackgroundThreadRunning || x.ErrorCode != RPC_E_CALL_REJECTED)
            {
              throw;
            }

            // Temporarily relinquish remaining time slice until call can be serviced.
            System.Threading.Thread.Sleep(0);
          }

          // Log blurbs when verbose logging
          if (Logger.CommonLogger.IsVerbose)
          {
            if (startingTimeSeconds == 0)
            {
              startingTimeSeconds = System.DateTime.Now.Ticks / TimeSpan.TicksPerSecond;
              nextCheckSeconds = startingTimeSeconds + (long)checkSeconds;
              Logger.CommonLogger.LogVerbose("Excel busy, retrying...");
            }
            else
            {
              long currentTimeSeconds = System.DateTime.Now.Ticks / TimeSpan.TicksPerSecond;
              if (currentTimeSeconds >= nextCheckSeconds)
              {
                Logger.CommonLogger.LogVerbose("Excel busy for {0} seconds", (currentTimeSeconds - startingTimeSeconds));
                nextCheckSeconds = (currentTimeSeconds + (long)checkSeconds);
              }
            }
          }
        }
      }
      finally
      {
        s_inInvokeWhileBusy = false;
      }
    }

    private static void SetInteractive(bool value)
    {
      ExcelApplication app = ExcelApplication.Instance;
      bool firstTime = true;

      for (;;)
      {
        try
        {
          InvokeWhileBusy(
            delegate()
            {
              app.InteropApplication.Interactive = value;
            });

          break;
        }
        catch (COMException x) // Must handle explicitly because we are in a finally block on unwind.
        {
          const int XL_E_BUSY = -2146827284; // 0x800A03EC

          // Only the first busy error is retried. The loop waits once for edit mode to end and
          // tries again; a second failure is rethrown.
          if (!firstTime || x.ErrorCode != XL_E_BUSY)
          {
            throw;
          }
        }

        firstTime = false;
        app.WorksheetThreadHelper.EditModeHelper.WaitUntilNotInEditMode();
      }
    }
  }
}
