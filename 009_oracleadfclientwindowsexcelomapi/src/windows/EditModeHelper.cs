/*
 * Tracks whether Excel's cell editor is active and lets background code block until editing ends.
 * Native window hooks call SetEditMode, which under a lock flips the flag and a pair of
 * manual-reset events so that only one is signalled. WaitUntilNotInEditMode waits on the
 * not-editing event in half-second slices and asks Excel directly between them. Disposal releases
 * both events and both hooked windows.
 */
using System;
using System.Threading;
using oracle.adf.client.windows.common;
using Logger = oracle.adf.client.windows.common.logging.Logger;

namespace oracle.adf.client.windows.excel.om.api.windows
{
  internal sealed class EditModeHelper : IDisposable
  {
    private const uint WM_KEYDOWN = 0x0100;

    private ExcelApplication Application;
    private CellEditWindow CellEditWindow;
    private FunctionEditWindow FunctionEditWindow;

    internal EditModeHelper(ExcelApplication app)
    {
      Application = app;
      CellEditWindow = new CellEditWindow(Application);
      FunctionEditWindow = new FunctionEditWindow(Application);
    }

    ~EditModeHelper()
    {
      Dispose(false);
    }

    internal void SetEditMode(bool isEditMode)
    {
      lock (m_editModeLock)
      {
        // A repeated report of the same state is ignored, so the events change only on a real
        // transition.
        if (IsEditMode == isEditMode)
          return;

        IsEditMode = isEditMode;

        if (IsEditMode)
        {
          Logger.CommonLogger.LogVerbose("entered edit mode");
          // Resetting before setting means the two events are never both signalled at the same
          // time.
          NotInEditModeEvent.Reset();
          InEditModeEvent.Set();
        }
        else
        {
          Logger.CommonLogger.LogVerbose("exited edit mode");
          InEditModeEvent.Reset();
          NotInEditModeEvent.Set();
        }
      }
    }

    internal void WaitUntilNotInEditMode()
    {
      DateTime startTime = DateTime.Now;

      for (;;)
      {
        // Each 500 ms timeout lets the direct check below catch an exit that no window message
        // reported. For example, after three timeouts with Excel still editing, about 1.5 s have
        // passed and the wait continues with no upper bound.
        if (NotInEditModeEvent.WaitOne(500))
        {
          break;
        }
        if (!Application.IsEditMode())
        {
          // this is a workaround to the situation where the last edit was 
          // submitted or cancelled from a key combination that we don't yet support
          // (e.g., Ctrl-Enter, Shift-F2), and we therefore don't have an opportunity 
          // to receive a notification; we have test cases in which the edit window 
          // closes in Excel and yet we are left waiting a long time; this workaround 
          // is simple; the hope is that pressing CTRL-Enter more times than there are
          // cells that need updating doesn't otherwise hurt things...
          SetEditMode(false);
          break;
        }
      }

      Logger.CommonLogger.LogVerbose("elapsed time waiting to exit edit mode: {0}", DateTime.Now - startTime);
    }

    #region Member variables
    private readonly object m_editModeLock = new object();
    /// <summary>
    /// The initial states match IsEditMode being false: not-editing is signalled and editing is
    /// cleared.
    /// </summary>
    private ManualResetEvent NotInEditModeEvent = new ManualResetEvent(true),
                             InEditModeEvent = new ManualResetEvent(false);
    private bool IsEditMode;
    #endregion

    /// <summary>
    /// When called from the finalizer, no other managed objects are touched.
    /// </summary>
    private void Dispose(bool disposing)
    {
      if (disposing)
      {
        NotInEditModeEvent.Dispose();
        InEditModeEvent.Dispose();
        CellEditWindow.Dispose();
        FunctionEditWindow.Dispose();
      }
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
  }
}
