/*
 * Shows a modal busy message on a separate thread while the caller keeps working. DisplayDialog
 * starts BusyMessageThread, which creates the dialog and signals DialogCreated; the dialog then
 * signals DialogDisplayed once it is shown. CloseDialog keeps the dialog visible for at least
 * BusyMessageTimerInterval, closes it on its own thread and joins that thread. Both threads lock
 * the handler instance around its fields.
 */
using System;
using System.Threading;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.common.workbook;

namespace oracle.adf.client.windows.excel.common
{
  /// <summary>
  /// Handles busy message dialogs
  /// </summary>
  /// <threadsafety static="true" instance="true"/>
  public sealed class BusyMessageHandler
  {
    /// <summary>
    /// Longest wait for the dialog to appear before DisplayDialog closes it again.
    /// </summary>
    private const int DisplayTimeoutMillis = 5000; // 5 secs.
    private const int TerminateTimeoutMillis = 5000; // 5 secs.

    private string m_message;
    private string m_title;
    private AutoResetEvent m_dialogCreated = new AutoResetEvent(false);
    private AutoResetEvent m_dialogDisplayed = new AutoResetEvent(false);
    private BusyMessageDialog m_busyMessageDialog;
    private Thread m_backgroundThread;
    private int m_timeInterval = 500; // 500 millis.
    /// <summary>
    /// Earliest close time in milliseconds, derived from DateTime ticks; zero means close without
    /// waiting.
    /// </summary>
    private long m_dialogDisplayEndTime;
    private StartupMode m_workbookMode;


    public BusyMessageHandler(string message, string title, StartupMode mode)
    {
      m_message = message;
      m_title = title;
      m_workbookMode = mode;
    }

    public void DisplayDialog()
    {
      // Headless mode only logs the text and starts no thread, so a later CloseDialog finds no
      // dialog and returns.
      if (ClientInfo.Instance.Headless.Enabled)
      {
        Logger.CommonLogger.LogInfo(StringHelper.SafeFormat("Headless BusyMessage title: {0}, message {1}",
          m_title, m_message));
        return;
      }

      lock (this)
      {
        // Clears the signals and the end time left over from an earlier display by this handler.
        m_dialogCreated.Reset();
        m_dialogDisplayed.Reset();
        m_dialogDisplayEndTime = 0;
        m_backgroundThread = new Thread(new ParameterizedThreadStart(
          BusyMessageThread));
        m_backgroundThread.SetApartmentState(ApartmentState.STA);
        m_backgroundThread.Start(this);
      }

      DialogCreated.WaitOne();
      // If the dialog appears within five seconds, the end time is now plus the interval; for
      // example, 10000 ms plus 500 gives 10500. Otherwise the dialog is closed as soon as it appears.
      if (DialogDisplayed.WaitOne(DisplayTimeoutMillis, true))
        m_dialogDisplayEndTime = ((DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond) + BusyMessageTimerInterval);
      else
      {
        DialogDisplayed.WaitOne();
        CloseDialog();
      }
    }

    /// <summary>
    /// Closes the dialog, after a delay if needed to allow the dialog
    /// to be viewable.
    /// </summary>
    public void CloseDialog()
    {
      lock (this)
      {
        if (m_busyMessageDialog == null)
          return;

        // Closing at 10200 with an end time of 10500 first sleeps 300 ms, so a quick operation
        // does not merely flash the dialog.
        long now = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
        if (now < m_dialogDisplayEndTime)
        {
          Thread.Sleep((int)(m_dialogDisplayEndTime - now));
          m_dialogDisplayEndTime = 0;
        }

        // Close the dialog.
        m_busyMessageDialog.Invoke(new System.Windows.Forms.MethodInvoker(m_busyMessageDialog.Close));
        // Invoke runs Close on the dialog's thread, which ends its ShowDialog there; clearing the
        // field makes a repeated call return early.
        m_busyMessageDialog = null;
        // Wait max 5 seconds for this thread to return and the dialog to be fully closed.
        bool joined = m_backgroundThread.Join(TerminateTimeoutMillis);
        if (!joined && Logger.CommonLogger.IsVerbose)
        {
          string logMessage = String.Format("BusyMessageHandler.CloseDialog: timed out after {0} ms", TerminateTimeoutMillis);
          Logger.CommonLogger.LogVerbose(logMessage);
        }
        m_backgroundThread = null;
      }
    }

    public AutoResetEvent DialogCreated
    {
      get
      {
        lock (this)
        {
          return m_dialogCreated;
        }
      }
    }

    public AutoResetEvent DialogDisplayed {
      get {
        lock (this)
        {
          return m_dialogDisplayed;
        }
      }
    }

    public string Message
    {
      get
      {
        lock (this)
        {
          return m_message;
        }
      }
    }

    public string Title
    {
      get
      {
        lock (this)
        {
          return m_title;
        }
      }
    }

    /// <summary>
    /// The amount of time in milliseconds to keep the dialog displayed
    /// even if we have already asked the dialog to close.
    /// </summary>
    public int BusyMessageTimerInterval
    {
      get
      {
        lock (this)
        {
          return m_timeInterval;
        }
      }
      set
      {
        lock (this)
        {
          // Negative values become zero, which removes the minimum display time.
          m_timeInterval = value < 0 ? 0 : value;
        }
      }
    }

    /// <summary>
    /// Sets visual styles and the culture for the workbook's startup mode on this thread. It
    /// creates the dialog under the handler lock so CloseDialog can see it, shows it modally over
    /// the host window until it is closed, and disposes it afterwards.
    /// </summary>
    [STAThread]
    private static void BusyMessageThread(object arg)
    {
      BusyMessageHandler handler = arg as BusyMessageHandler;
      if (handler == null)
        return;

      // These commands ensure that the dialog is displayed in the appropriate
      // way (visual styles) for Windows OS. This is normally done in Main using
      // "EnableVisualStyles()" but that has already been created since we are
      // Addin and not an application.
      System.Windows.Forms.Application.EnableVisualStyles();
      // This command assures that text is rendered consistently with other
      // controls.
      System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);

      // Set culture based on locale of app as defined by Excel.
      DialogUtils.UpdateCulture(handler.m_workbookMode);

      BusyMessageDialog dialog = null;
      lock (handler)
      {
        handler.m_busyMessageDialog = new BusyMessageDialog(handler);
        handler.m_dialogCreated.Set();
        dialog = handler.m_busyMessageDialog;
      }
      try
      {
        dialog.ShowDialog(ParentWindow.GetInstance);
      }
      finally
      {
        dialog.Dispose();
      }
    }
  }
}
