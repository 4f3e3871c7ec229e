/*
 * Runs a dialog modally on its own thread while the calling thread keeps working, and lets any
 * thread close, hide or reshow it. DisplayDialog records the caller's thread and WPF dispatcher as
 * the show thread. OpenDialog then starts a dialog thread, which builds the form through
 * CreateDialog and shows it, and waits until it appears or 5 seconds pass. CloseDialog, Hide, Show
 * and SafeDialogInvoke first marshal onto the show thread and then run under m_threadLock, while
 * m_dialogLock guards the form and its closed flag. A minimum display time keeps a quick
 * open-then-close from flashing the dialog.
 */
namespace oracle.adf.client.windows.common_internal
{
  using oracle.adf.client.windows.common;
  using oracle.adf.client.windows.common.logging;
  using oracle.adf.client.windows.common.ui;
  using System;
  using System.Threading;
  using System.Windows.Forms;
  using System.Windows.Threading;

  public abstract class ModalDialogManager : IDisposable
  {
    private const int DisplayTimeoutMillis = 5000;
    private const int TerminateTimeoutMillis = 5000;

    /// <summary>
    /// Starts true, so nothing counts as open until a form is assigned through Dialog.
    /// </summary>
    private bool m_isDialogClosed = true;
    private readonly object m_dialogLock = new object();
    private readonly object m_threadLock = new object();

    private Form m_dialog;
    private Thread ShowThread;
    private Dispatcher ShowThreadDispatcher;
    private Thread DialogThread;
    private AutoResetEvent DialogCreatedEvent = new AutoResetEvent(false);
    private AutoResetEvent DialogDisplayedEvent = new AutoResetEvent(false);
    /// <summary>
    /// Time in milliseconds, taken from DateTime ticks, before which CloseDialog waits; 0 means no
    /// wait.
    /// </summary>
    private long DisplayEndTime;

    protected ModalDialogManager()
    {
    }

    ~ModalDialogManager()
    {
      Dispose(false);
    }

    public void DisplayDialog()
    {
      lock (m_threadLock)
      {
        // If the dialog is already open, a second call neither moves the show thread nor starts
        // another dialog.
        if (CanActOnDialog)
        {
          return;
        }

        ShowThread = Thread.CurrentThread;
        ShowThreadDispatcher = Dispatcher.CurrentDispatcher;
        OpenDialog();
      }
    }

    public void CloseDialog()
    {
      if (InvokeRequired)
      {
        Invoke(CloseDialog);
        return;
      }

      lock (m_threadLock)
      {
        if (Dialog == null)
        {
          return;
        }

        // Holds the close back until the minimum display time set by OpenDialog has passed.
        WaitIfNeeded();

        if (IsDialogClosed)
        {
          Logger.CommonLogger.LogVerbose("dialog is already closed");
        }
        else
        {
          IsDialogClosed = true;
          Logger.CommonLogger.LogVerbose("closing dialog");
          if (Dialog.InvokeRequired)
          {
            // The form was created on the dialog thread, so Close has to run there.
            Dialog.Invoke(new MethodInvoker(Dialog.Close));
          }
          else
          {
            Dialog.Close();
          }
        }

        // Closing ends ShowDialog and lets the dialog thread finish. The join waits up to 5
        // seconds, and cleanup goes on either way.
        if (DialogThread != null && !DialogThread.Join(TerminateTimeoutMillis) && Logger.CommonLogger.IsVerbose)
        {
          Logger.CommonLogger.LogVerbose("timed out after {0} ms", TerminateTimeoutMillis);
        }

        ResetMemberVariables();
        OnDialogClosed();
      }
    }

    public void Hide()
    {
      if (InvokeRequired)
      {
        Invoke(Hide);
        return;
      }

      lock (m_threadLock)
      {
        if (!CanActOnDialog)
        {
          return;
        }

        // A zero end time makes the close immediate and skips the minimum display wait.
        SetDisplayEndTime(0);

        Thread showThreadSave = ShowThread;
        Dispatcher showThreadDispatcherSave = ShowThreadDispatcher;

        CloseDialog();

        // ResetMemberVariables cleared these; restoring them lets Show reopen the dialog through
        // the same thread.
        ShowThread = showThreadSave;
        ShowThreadDispatcher = showThreadDispatcherSave;
      }
    }

    public void Show()
    {
      if (InvokeRequired)
      {
        Invoke(Show);
        return;
      }

      lock (m_threadLock)
      {
        if (CanActOnDialog)
        {
          return;
        }

        if (ReferenceEquals(Thread.CurrentThread, ShowThread))
        {
          OpenDialog();
        }
        else
        {
          Action action = () => OpenDialog();
          ShowThreadDispatcher.Invoke(action);
        }
      }
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected void SetDisplayEndTime(int msWait)
    {
      DisplayEndTime = (DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond) + msWait;
    }

    protected abstract Form CreateDialog();

    protected virtual void ShowDialog()
    {
      DialogCreatedEvent.Reset();
      DialogDisplayedEvent.Reset();

      Logger.CommonLogger.LogVerbose("Creating new dialog thread");
      DialogThread = new Thread(ModalDialogThread);
      DialogThread.SetApartmentState(ApartmentState.STA);
      DialogThread.Start();

      // Waits without a timeout until the dialog thread has assigned Dialog, so the form exists
      // before the display wait starts.
      DialogCreatedEvent.WaitOne();

      // If Shown does not fire within 5 seconds, the dialog is closed rather than left pending.
      if (!DialogDisplayedEvent.WaitOne(DisplayTimeoutMillis, true))
      {
        Logger.CommonLogger.LogVerbose("The dialog has not been displayed within {0} ms.", DisplayTimeoutMillis);
        CloseDialog();
      }
    }

    protected virtual void OnDialogDisplayed() { }
    protected virtual void OnDialogClosed() { }

    protected void SafeDialogInvoke(Action action)
    {
      if (InvokeRequired)
      {
        // Re-enters on the show thread, where the open check below is repeated.
        Invoke(() => SafeDialogInvoke(action));
        return;
      }

      lock (m_threadLock)
      {
        if (!CanActOnDialog)
        {
          return;
        }

        action.Invoke();
      }
    }

    protected Form Dialog
    {
      get
      {
        lock (m_dialogLock)
        {
          return m_dialog;
        }
      }
      set
      {
        lock (m_dialogLock)
        {
          m_dialog = value;
          if (value != null)
          {
            m_isDialogClosed = false;
          }
        }
      }
    }

    protected bool IsDialogClosed
    {
      get
      {
        lock (m_dialogLock)
        {
          return m_isDialogClosed;
        }
      }
      private set
      {
        lock (m_dialogLock)
        {
          m_isDialogClosed = value;
        }
      }
    }

    private bool CanActOnDialog
    {
      get
      {
        lock (m_dialogLock)
        {
          return m_dialog != null && !m_isDialogClosed;
        }
      }
    }

    private bool InvokeRequired
    {
      get
      {
        lock (m_threadLock)
        {
          // False before DisplayDialog and after a close, so calls made then run on the caller's
          // own thread.
          return ShowThread != null && !ReferenceEquals(ShowThread, Thread.CurrentThread);
        }
      }
    }

    [STAThread]
    private void ModalDialogThread()
    {
      Logger.CommonLogger.LogVerbose("entry");

      Application.EnableVisualStyles();
      Application.SetCompatibleTextRenderingDefault(false);

      Dialog = CreateDialog();
      // Signalled before ShowDialog, which blocks this thread until the form closes. The handlers
      // are attached before the form can be shown.
      DialogCreatedEvent.Set();
      Dialog.Shown += HandleDialogShown;
      Dialog.FormClosed += HandleDialogClosed;
      Dialog.ShowDialog(ParentWindow.GetInstance);

      Logger.CommonLogger.LogVerbose("exit");
    }

    private void WaitIfNeeded()
    {
      if (IsDialogClosed)
      {
        return;
      }

      long nowTime = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
      if (nowTime < DisplayEndTime)
      {
        int waitTime = (int)(DisplayEndTime - nowTime);
        Logger.CommonLogger.LogVerbose("waiting {0} ms to satisfy minimum display time", waitTime);
        Thread.Sleep(waitTime);
        DisplayEndTime = 0;
      }
    }

    private void HandleDialogClosed(Object sender, FormClosedEventArgs e)
    {
      Logger.CommonLogger.LogVerbose("dialog closed");
      Dialog.FormClosed -= HandleDialogClosed;

      // If the user closed the dialog on purpose then close down the dialog
      // but do it async since the user has already closed the dialog.
      if (!IsDialogClosed)
      {
        IsDialogClosed = true;
        Action action = () => CloseDialog();

        // Read without m_threadLock, since CloseDialog may hold it while it waits or joins this
        // thread.
        Dispatcher showDispatcher = ShowThreadDispatcher;
        if (showDispatcher != null)
        {
          // Posted without waiting: CloseDialog joins the dialog thread, and this handler runs on
          // that thread, so a blocking call would wait on itself until the join timed out.
          showDispatcher.BeginInvoke(action);
        }
      }
    }

    private void HandleDialogShown(Object sender, EventArgs e)
    {
      Logger.CommonLogger.LogVerbose("dialog shown");
      DialogDisplayedEvent.Set();
      Dialog.Shown -= HandleDialogShown;
    }

    private void Dispose(bool disposing)
    {
      // When called from the finalizer nothing is released, since the events and the form are
      // managed objects.
      if (disposing)
      {
        DialogCreatedEvent.Dispose();
        DialogDisplayedEvent.Dispose();

        if (Dialog != null)
        {
          Dialog.Dispose();
          Dialog = null;
        }
      }
    }

    private void ResetMemberVariables()
    {
      Dialog.Dispose();
      Dialog = null;
      DialogThread = null;
      DisplayEndTime = 0;
      ShowThread = null;
      ShowThreadDispatcher = null;
    }

    private void OpenDialog()
    {
      OnDialogDisplayed();
      ShowDialog();
      // The end time is set after ShowDialog returns, so the minimum counts from when the dialog
      // appeared: 500 ms, or 100 ms in headless mode.
      int minimumDisplayTime = 500;

      if (ClientInfo.Instance.Headless.Enabled)
      {
        minimumDisplayTime = 100;
      }

      SetDisplayEndTime(minimumDisplayTime);
    }
    private void Invoke(Action action)
    {
      Dispatcher showDispatcher = null;

      lock (m_threadLock)
      {
        showDispatcher = ShowThreadDispatcher;
      }

      if (showDispatcher != null)
      {
        // Blocks until the action has run on the show thread; with no dispatcher recorded, the
        // action runs inline.
        showDispatcher.Invoke(action);
      }
      else
      {
        action.Invoke();
      }
    }
  }
}
