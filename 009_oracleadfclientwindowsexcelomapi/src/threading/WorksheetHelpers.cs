/*
 * Runs a worksheet update on its own thread and queues the worksheet changes it produces so they
 * can be applied later. WorksheetThreadHelper starts the thread and runs the background action. It
 * then posts the done callback to the main thread and has its WorksheetChangeHelper apply the
 * queued changes with edits unlocked. WorksheetChangeHelper guards its change list and memory
 * figures with one lock, so appends and the apply pass never interleave. When everything is
 * handled, the thread clears the application's helper reference and then signals
 * WorksheetThreadDone.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Threading;

using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.excel.om.api.windows;

namespace oracle.adf.client.windows.excel.om.api.threading
{
  /// <summary>
  /// This class stores per-worksheet information that is
  /// used in idle/background operation; specifically to store
  /// information and process deferred "changes" to Excel on
  /// the main thread during idle periods.
  /// </summary>
  sealed class WorksheetChangeHelper
  {
    /// <summary>
    /// Only stores the worksheet; the change list is created by the first append.
    /// </summary>
    internal WorksheetChangeHelper(ExcelWorksheet worksheet)
    {
      Worksheet = worksheet;
    }

    /// <summary>
    /// The approximate memory use in bytes of this worksheet as used by
    /// the GC.GetTotalMemory method. The memory indication is only valid when
    /// called in the background thread when this worksheet is being updated.
    /// </summary>
    internal long Memory { get { lock (m_lock) { return m_memory; } } }

    /// <summary>
    /// Adds a change that will be applied during an idle, interval at which
    /// time the changes are applied.
    ///
    /// Implementation detail: This is called during the middle of a batch "change"
    /// occuring during the processing from the back end, in a background thread.
    /// The change here is for the main thread's cached information, which is essential
    /// for cases like cut/paste where the selection changes in the middle of a batch
    /// update -- you want the final result, not an intermediary selection.
    /// </summary>
    /// <param name="change"></param>
    internal void AppendDeferredChange(WorksheetChange change)
    {
      lock (m_lock)
      {
        // After the increment, count is the list size including this change. The first append
        // (count 1) creates the list and records the starting heap size. Memory is resampled only
        // when the list reaches 10, 20, 30 and so on, so Memory can lag by up to nine changes.
        int count = m_deferredChanges == null ? 0 : m_deferredChanges.Count;
        if (count++ == 0)
        {
          m_deferredChanges = new System.Collections.Generic.List<WorksheetChange>();
          m_startMemory = GC.GetTotalMemory(false);
        }

        m_deferredChanges.Add(change);
        if (count % 10 == 0)
        {
          m_memory = GC.GetTotalMemory(false) - m_startMemory;
        }
      }
    }

    /// <summary>
    /// Holds m_lock for the whole apply pass, so a concurrent AppendDeferredChange waits until the
    /// list has been applied and reset.
    /// </summary>
    internal void ApplyDeferredChanges()
    {
      lock (m_lock) // ensure we are not contending with AppendDeferredChange
      {
        if (m_deferredChanges == null) // no work to be done
          return;

        // The apply runs nested in three wrappers, in this order: with the UI locked, with a wait
        // pointer shown, and with this worksheet active.
        SafeRCWHandler.InvokeWithUILocked(() =>
        {
          Worksheet.Application.InvokeWithWaitPointer(() =>
          {
            Worksheet.InvokeWithWorksheetActive(DoApplyDeferredChanges);
          });
        });
      }
    }

    /// <summary>
    /// Expects the caller to hold m_lock.
    /// </summary>
    private void DoApplyDeferredChanges()
    {
      bool verbose = Logger.CommonLogger.IsVerbose;
      DateTime startTime = verbose ? DateTime.Now : DateTime.MinValue;
      // A non-null password means the sheet is edit-protected. Edits are enabled up front so each
      // change can write, and the sheet is protected again afterwards unless a queued EnableEdits
      // is reached.
      bool restoreEdits = Worksheet.DisableEditsPassword != null;
      string savePassword = null;

      try
      {
        if (restoreEdits)
        {
          savePassword = Worksheet.DisableEditsPassword as string;
          EnableEdits change = new EnableEdits(Worksheet);
          change.ApplyChange();
        }

        foreach (WorksheetChange change in m_deferredChanges)
        {
          // The first queued EnableEdits is skipped, since edits are already on, and it clears
          // restoreEdits so the finally block leaves the sheet unprotected. Later EnableEdits or
          // DisableEdits changes are applied as usual.
          if (restoreEdits && change is EnableEdits)
            restoreEdits = false; // We just applied the important change to restore edits.
                            // ignore any other edit state changes (enable/disable edits).
          else
            change.ApplyChange();
        }
      }
      finally
      {
        if (restoreEdits) // something may have thrown so we need to restore the state here
          Worksheet.DisableEdits(savePassword);
      }

      if (verbose)
        Logger.CommonLogger.LogVerbose("{0} deferred changes applied; elapsed: {1}",
          m_deferredChanges.Count, DateTime.Now - startTime);

      // After changes are applied, all worksheet changes are cleared. The
      // list will be recreated on-demand in AppendDeferredChanges as needed
      m_deferredChanges = null;
      // Reached only when every change succeeded; if one threw, the list and memory figures stay
      // as they were.
      m_memory = m_startMemory = 0;
    }

    private ExcelWorksheet Worksheet;
    private readonly object m_lock = new object();
    /// <summary>
    /// Null whenever no changes are pending; created by the first append and dropped after a
    /// successful apply.
    /// </summary>
    private System.Collections.Generic.List<WorksheetChange> m_deferredChanges;
    private long m_memory;
    /// <summary>
    /// Heap size from GC.GetTotalMemory when the first change of the current batch was queued;
    /// m_memory is measured against it.
    /// </summary>
    private long m_startMemory;
  }

  /// <summary>
  /// This class is an opaque type that exists once per "background" Worksheet operation.
  /// Only one ExcelWorksheet instance should exist per unit of background execution because
  /// the underlying Excel state would be difficult to manage and coordinate synchronously across
  /// multiple worksheets. Therefore, a background worksheet is synonymous with the process
  /// of applying any record update state to an ExcelWorksheet instance. When this operation
  /// is complete, the ExcelWorksheet instance is destroyed and recreated for the next unit of
  /// work. This is why attachment is largely determined by comparison of the interop sheet's
  /// unique id (not ExcelWorksheet instance).
  ///
  /// This class is associated with the native thread of execution where the background
  /// operation is executed. When the operations are complete, it will be attempted to be
  /// deleted in the main thread (handler from ExcelApplication.WorksheetThreadDone).
  /// </summary>
  sealed class WorksheetThreadHelper : IDisposable
  {
    /// <summary>
    /// Both helpers are bound to this worksheet, or its application, for the whole background run.
    /// </summary>
    internal WorksheetThreadHelper(ExcelWorksheet worksheet)
    {
      Worksheet = worksheet;
      ChangeHelper = new WorksheetChangeHelper(worksheet);
      EditModeHelper = new EditModeHelper(worksheet.Application);
    }

    /// <summary>
    /// The finalizer path passes false, so EditModeHelper is disposed only by an explicit Dispose.
    /// </summary>
    ~WorksheetThreadHelper()
    {
      Dispose(false);
    }

    /// <summary>
    /// Gets the worksheet with an active background thread.
    /// </summary>
    internal ExcelWorksheet Worksheet { get; private set; }

    /// <summary>
    /// Gets the background native thread being used to handle the "background"
    /// process, which in-turn uses the Worksheet.
    /// </summary>
    internal Thread BackgroundThread { get; set; }

    /// <summary>
    /// Gets the helper for any changes to Worksheet state that needs to
    /// be processed/applied on the main thread at some arbitrary time in the near
    /// future.  This is required because the main thread timing while processing
    /// COM events is indeterminate and therefore cannot be performed autonomously
    /// in the background.  As the application can process other COM requests
    /// while the user is using Excel, this leading to undesireable race conditions.
    /// </summary>
    internal WorksheetChangeHelper ChangeHelper { get; private set; }

    /// <summary>
    /// Gets the helper for edit mode state being detected being applied on the main thread
    /// introduces a race between Cell and Cells macro events being
    /// triggered during background operations inside the worksheet duration callback when
    /// unprotected.
    /// </summary>
    internal EditModeHelper EditModeHelper { get; private set; }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Invokes a synchronous action in a background thread for the current
    /// worksheet, invoking the doneAction parameter on the main application thread.
    /// </summary>
    /// <param name="backgroundAction">The operation to be performed in a background thread.</param>
    /// <param name="doneAction">The operation to be performed on the main thread when the operation </param>
    internal void InvokeInBackground(Action backgroundAction, ExcelWorksheet.BackgroundInvokeDone doneAction)
    {
      // The actions are stored before the thread starts, so RunThread reads them without any
      // further handoff.
      DoneAction = doneAction;
      BackgroundAction = backgroundAction;

      Logger.CommonLogger.LogVerbose("{0}: creating new background thread", Worksheet);

      // A new thread is created per call; RunThread clears BackgroundThread again as one of its
      // last steps.
      BackgroundThread = new Thread(RunThread);
      Worksheet.Application.CompactMemory(true);
      BackgroundThread.SetApartmentState(ApartmentState.STA);
      BackgroundThread.Start();
    }

    /// <summary>
    /// HandleProcessCorruptedStateExceptions, which needs SecurityCritical, lets the catch below
    /// also take corrupted-state exceptions from the background action instead of letting them end
    /// the process.
    /// </summary>
    [STAThread]
    [SecurityCritical]
    [HandleProcessCorruptedStateExceptions]
    private void RunThread()
    {
      Logger.CommonLogger.LogVerbose("entry");

      Application.WaitUntilIdle();
      Exception threadEx = null;

      try
      {
        // At the end of this action block, this thread's native managed COM references are
        // abandoned and the RCW's become eligible for release, finalization, and destruction.
        BackgroundAction();
      }
      catch (Exception ex)
      {
        // The exception is not rethrown; it is handed to the done callback.
        threadEx = ex;
      }

      // The done callback is marshalled to the main thread and receives null on success. Deferred
      // changes are applied only after this call returns.
      MainThreadHelper.InvokeOnMainThread(() =>
      {
        SafeExcelEventHandler.Invoke(() =>
        {
          DoneAction(threadEx); // invocation of call-back on main thread
        });
      });

      // applying deferred changes comes after the done action has been invoked
      try
      {
        ChangeHelper.ApplyDeferredChanges();
      }
      catch (Exception ex)
      {
        // Errors from applying changes are reported on the main thread and do not stop the cleanup
        // that follows.
        MainThreadHelper.InvokeOnMainThread(() =>
        {
          SafeEventHandler.ProcessException(ex);
        });
      }

      // The helper reference is cleared before WorksheetThreadDone is set, so a waiter woken by
      // the event finds no active helper.
      BackgroundThread = null;
      Application.WorksheetThreadHelper = null; // back to zero
      Application.WorksheetThreadDone.Set();
      Logger.CommonLogger.LogVerbose("exit");
    }

    /// <summary>
    /// Only managed cleanup is done, and nothing is released on the finalizer path.
    /// </summary>
    private void Dispose(bool disposing)
    {
      if (disposing)
      {
        EditModeHelper.Dispose();
      }
    }

    private ExcelApplication Application { get { return Worksheet.Application; } }

    private ExcelWorksheet.BackgroundInvokeDone DoneAction;

    private Action BackgroundAction;
  }
}
