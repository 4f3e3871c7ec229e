/*
 * Relays Excel's application-wide events to listeners of one workbook. Each internal event keeps a
 * private delegate, and the add and remove accessors use it to attach this class's handler to the
 * matching ExcelApplication event only while the event has at least one subscriber. Each handler
 * drops events that belong to other workbooks. It then forwards the rest with the ExcelWorkbook as
 * sender. VstoShutdown is the exception: it listens to the VSTO workbook's own Shutdown event, not
 * to the application. All delegate state is read and changed under lock(this), and UnhookEvents
 * clears every subscription at once.
 */
using System;
using oracle.adf.client.windows.common;

namespace oracle.adf.client.windows.excel.om.api
{
  /// <summary>
  /// Encapsulates all Excel event callbacks for a given Workbook.
  /// </summary>
  internal sealed class ExcelWorkbookEvents
  {
    /// <summary>
    /// Each delegate is null while its event has no subscribers. Whether it is null or not decides
    /// whether the matching handler below is attached to Application (or, for VstoShutdown, to the
    /// VSTO workbook).
    /// </summary>
    private EventHandler<WorksheetEventArgs> PrivateSheetActivated;
    private EventHandler<CancelRangeEventArgs> PrivateSheetBeforeDoubleClick;
    private EventHandler<RangeEventArgs> PrivateSheetChanged;
    private EventHandler<WorksheetEventArgs> PrivateSheetDeactivated;
    private EventHandler<RangeEventArgs> PrivateSheetSelectionChanged;
    private EventHandler<WorkbookEventArgs> PrivateActivated;
    private EventHandler<CancelWorkbookEventArgs> PrivateBeforeClose;
    private EventHandler<CancelWorkbookEventArgs> PrivateBeforeSave;
    private EventHandler<WorkbookEventArgs> PrivateDeactivated;
    private EventHandler<WorkbookEventArgs> PrivateVstoShutdown;

    /// <summary>
    /// Captured once in the constructor, so every later unhook targets the same application object
    /// that was hooked. ExcelWorkbook's constructor sets its Application before it creates this
    /// object.
    /// </summary>
    private ExcelApplication Application { get; set; }
    private ExcelWorkbook Workbook { get; set; }

    // Fires when the user saves the workbook to a file.
    private EventHandler<WorkbookEventArgs> PrivateAfterSave;

    internal ExcelWorkbookEvents(ExcelWorkbook workbook)
    {
      this.Workbook = workbook;
      this.Application = workbook.Application;
    }

    internal bool WaitForShutdown
    {
      get { return PrivateVstoShutdown != null; }
    }

    /// <summary>
    /// Clears each delegate and detaches its handler only when that delegate was non-null, which is
    /// exactly when the handler had been attached. After this call no application event reaches
    /// this workbook's subscribers until someone subscribes again.
    /// </summary>
    internal void UnhookEvents()
    {
      lock (this)
      {
        if (PrivateSheetActivated != null)
        {
          PrivateSheetActivated = null;
          Application.SheetActivated -= HandleSheetActivated;
        }
        if (PrivateSheetBeforeDoubleClick != null)
        {
          PrivateSheetBeforeDoubleClick = null;
          Application.SheetBeforeDoubleClick -= HandleSheetBeforeDoubleClick;
        }
        if (PrivateSheetChanged != null)
        {
          PrivateSheetChanged = null;
          Application.SheetChange -= HandleSheetChanged;
        }
        if (PrivateSheetDeactivated != null)
        {
          PrivateSheetDeactivated = null;
          Application.SheetDeactivated -= HandleSheetDeactivated;
        }
        if (PrivateSheetSelectionChanged != null)
        {
          PrivateSheetSelectionChanged = null;
          Application.SheetSelectionChange -= HandleSheetSelectionChanged;
        }

        if (PrivateActivated != null)
        {
          PrivateActivated = null;
          Application.WorkbookActivated -= HandleActivated;
        }
        if (PrivateBeforeClose != null)
        {
          PrivateBeforeClose = null;
          Application.WorkbookBeforeClose -= HandleBeforeClose;
        }
        if (PrivateBeforeSave != null)
        {
          PrivateBeforeSave = null;
          Application.WorkbookBeforeSave -= HandleBeforeSave;
        }
        if (PrivateDeactivated != null)
        {
          PrivateDeactivated = null;
          Application.WorkbookDeactivated -= HandleDeactivated;
        }
        // Guarding on the delegate also avoids reading Workbook.VstoWorkbook when nothing was
        // hooked, since that getter may create the VSTO object through the factory.
        if (PrivateVstoShutdown != null)
        {
          PrivateVstoShutdown = null;
          Workbook.VstoWorkbook.Shutdown -= HandleVstoShutdown;
        }
        if (PrivateAfterSave != null)
        {
          PrivateAfterSave = null;
          Application.WorkbookAfterSave -= HandleAfterSave;
        }
      }
    }

    /// <summary>
    /// Every event here follows the same pattern. For example, adding A then B attaches
    /// HandleSheetActivated once, on the first add. Removing A leaves B, so the handler stays
    /// attached. Removing B makes the delegate null and detaches it.
    /// </summary>
    internal event EventHandler<WorksheetEventArgs> SheetActivated
    {
      add
      {
        lock (this)
        {
          // The null test must come before the += below. If the order were reversed, the
          // application handler would never be attached.
          if (PrivateSheetActivated == null)
          {
            Application.SheetActivated += HandleSheetActivated;
          }
          PrivateSheetActivated += value;
        }
      }
      remove
      {
        lock (this)
        {
          PrivateSheetActivated -= value;
          // The test comes after the removal, so the handler is detached only when the last
          // subscriber has gone.
          if (PrivateSheetActivated == null)
          {
            Application.SheetActivated -= HandleSheetActivated;
          }
        }
      }
    }

    internal event EventHandler<WorksheetEventArgs> SheetDeactivated
    {
      add
      {
        lock (this)
        {
          if (PrivateSheetDeactivated == null)
          {
            Application.SheetDeactivated += HandleSheetDeactivated;
          }
          PrivateSheetDeactivated += value;
        }
      }
      remove
      {
        lock (this)
        {
          PrivateSheetDeactivated -= value;
          if (PrivateSheetDeactivated == null)
          {
            Application.SheetDeactivated -= HandleSheetDeactivated;
          }
        }
      }
    }

    internal event EventHandler<CancelRangeEventArgs> SheetBeforeDoubleClick
    {
      add
      {
        lock (this)
        {
          if (PrivateSheetBeforeDoubleClick == null)
          {
            Application.SheetBeforeDoubleClick += HandleSheetBeforeDoubleClick;
          }
          PrivateSheetBeforeDoubleClick += value;
        }
      }
      remove
      {
        lock (this)
        {
          PrivateSheetBeforeDoubleClick -= value;
          if (PrivateSheetBeforeDoubleClick == null)
          {
            Application.SheetBeforeDoubleClick -= HandleSheetBeforeDoubleClick;
          }
        }
      }
    }

    internal event EventHandler<RangeEventArgs> SheetChanged
    {
      add
      {
        lock (this)
        {
          if (PrivateSheetChanged == null)
          {
            Application.SheetChange += HandleSheetChanged;
          }
          PrivateSheetChanged += value;
        }
      }
      remove
      {
        lock (this)
        {
          PrivateSheetChanged -= value;
          if (PrivateSheetChanged == null)
          {
            Application.SheetChange -= HandleSheetChanged;
          }
        }
      }
    }

    internal event EventHandler<RangeEventArgs> SheetSelectionChanged
    {
      add
      {
        lock (this)
        {
          if (PrivateSheetSelectionChanged == null)
          {
            Application.SheetSelectionChange += HandleSheetSelectionChanged;
          }
          PrivateSheetSelectionChanged += value;
        }
      }
      remove
      {
        lock (this)
        {
          PrivateSheetSelectionChanged -= value;
          if (PrivateSheetSelectionChanged == null)
          {
            Application.SheetSelectionChange -= HandleSheetSelectionChanged;
          }
        }
      }
    }

    internal event EventHandler<WorkbookEventArgs> Activated
    {
      add
      {
        lock (this)
        {
          if (PrivateActivated == null)
          {
            Application.WorkbookActivated += HandleActivated;
          }
          PrivateActivated += value;
        }
      }
      remove
      {
        lock (this)
        {
          PrivateActivated -= value;
          if (PrivateActivated == null)
          {
            Application.WorkbookActivated -= HandleActivated;
          }
        }
      }
    }

    internal event EventHandler<CancelWorkbookEventArgs> BeforeClose
    {
      add
      {
        lock (this)
        {
          if (PrivateBeforeClose == null)
          {
            Application.WorkbookBeforeClose += HandleBeforeClose;
          }
          PrivateBeforeClose += value;
        }
      }
      remove
      {
        lock (this)
        {
          PrivateBeforeClose -= value;
          if (PrivateBeforeClose == null)
          {
            Application.WorkbookBeforeClose -= HandleBeforeClose;
          }
        }
      }
    }

    internal event EventHandler<CancelWorkbookEventArgs> BeforeSave
    {
      add
      {
        lock (this)
        {
          if (PrivateBeforeSave == null)
          {
            Application.WorkbookBeforeSave += HandleBeforeSave;
          }
          PrivateBeforeSave += value;
        }
      }
      remove
      {
        lock (this)
        {
          PrivateBeforeSave -= value;
          if (PrivateBeforeSave == null)
          {
            Application.WorkbookBeforeSave -= HandleBeforeSave;
          }
        }
      }
    }

    internal event EventHandler<WorkbookEventArgs> Deactivated
    {
      add
      {
        lock (this)
        {
          if (PrivateDeactivated == null)
          {
            Application.WorkbookDeactivated += HandleDeactivated;
          }
          PrivateDeactivated += value;
        }
      }
      remove
      {
        lock (this)
        {
          PrivateDeactivated -= value;
          if (PrivateDeactivated == null)
          {
            Application.WorkbookDeactivated -= HandleDeactivated;
          }
        }
      }
    }

    /// <summary>
    /// Hooks the VSTO workbook's Shutdown event rather than an application event. It requires
    /// Workbook.VstoWorkbook to return an object, which needs the application's VstoFactory.
    /// </summary>
    internal event EventHandler<WorkbookEventArgs> VstoShutdown
    {
      add
      {
        lock (this)
        {
          if (PrivateVstoShutdown == null)
          {
            Workbook.VstoWorkbook.Shutdown += HandleVstoShutdown;
          }
          PrivateVstoShutdown += value;
        }
      }
      remove
      {
        lock (this)
        {
          PrivateVstoShutdown -= value;
          if (PrivateVstoShutdown == null)
          {
            Workbook.VstoWorkbook.Shutdown -= HandleVstoShutdown;
            // When the last shutdown listener leaves, this asks the application to compact interop
            // memory, as ExcelWorkbook.Close does after closing.
            this.Application.CompactInteropMemory();
          }
        }
      }
    }

    // When BeforeSave fires the user has not actually chosen to save the data yet
    // so saving in that event disables the "Save as" dialog from firing. This event
    // fires after the user actually chooses to save and lets the file be saved to
    // a new name.
    internal event EventHandler<WorkbookEventArgs> AfterSave
    {
      add
      {
        lock (this)
        {
          if (PrivateAfterSave == null)
          {
            Application.WorkbookAfterSave += HandleAfterSave;
          }
          PrivateAfterSave += value;
        }
      }
      remove
      {
        lock (this)
        {
          PrivateAfterSave -= value;
          if (PrivateAfterSave == null)
          {
            Application.WorkbookAfterSave -= HandleAfterSave;
          }
        }
      }
    }

    /// <summary>
    /// Application events fire for every open workbook, so this drops events with no worksheet or
    /// with a worksheet from another workbook. The sender is replaced with this workbook, and the
    /// sheet is rewrapped in WorksheetEventArgs.
    /// </summary>
    private void HandleSheetActivated(object sender, SheetEventArgs e)
    {
      if (e.Worksheet == null || !Workbook.Equals(e.Worksheet.Workbook))
      {
        return;
      }

      // The delegate is copied under the lock and invoked outside it. A subscriber can then add or
      // remove handlers during the callback without holding the lock. A concurrent final removal
      // also cannot null the field between the check and the call.
      EventHandler<WorksheetEventArgs> handler;
      lock (this)
      {
        handler = PrivateSheetActivated;
      }

      if (handler != null)
      {
        var sheetArgs = new WorksheetEventArgs(e.Worksheet);
        handler(Workbook, sheetArgs);
      }
    }

    /// <summary>
    /// Unlike the sheet activation handlers, this one does not check Target for null before
    /// comparing workbooks.
    /// </summary>
    private void HandleSheetBeforeDoubleClick(object sender, CancelRangeEventArgs e)
    {
      if (!Workbook.Equals(e.Target.Worksheet.Workbook))
      {
        return;
      }

      EventHandler<CancelRangeEventArgs> handler;
      lock (this)
      {
        handler = PrivateSheetBeforeDoubleClick;
      }

      if (handler != null)
      {
        // The original args object is passed on, not copied. Any Cancel a subscriber sets is
        // therefore seen by whoever raised the application event.
        handler(Workbook, e);
      }
    }

    /// <summary>
    /// Uses the same workbook filter as the other range events. The RangeEventArgs are forwarded
    /// unchanged, with this workbook as the sender.
    /// </summary>
    private void HandleSheetChanged(object sender, RangeEventArgs e)
    {
      if (!Workbook.Equals(e.Target.Worksheet.Workbook))
      {
        return;
      }

      EventHandler<RangeEventArgs> handler;
      lock (this)
      {
        handler = PrivateSheetChanged;
      }

      if (handler != null)
      {
        handler(Workbook, e);
      }
    }

    /// <summary>
    /// Mirrors HandleSheetActivated. Events with no worksheet, or with a sheet from another
    /// workbook, are ignored.
    /// </summary>
    private void HandleSheetDeactivated(object sender, SheetEventArgs e)
    {
      if (e.Worksheet == null || !Workbook.Equals(e.Worksheet.Workbook))
      {
        return;
      }

      EventHandler<WorksheetEventArgs> handler;
      lock (this)
      {
        handler = PrivateSheetDeactivated;
      }

      if (handler != null)
      {
        var sheetArgs = new WorksheetEventArgs(e.Worksheet);
        handler(Workbook, sheetArgs);
      }
    }

    /// <summary>
    /// Selection changes in other workbooks are filtered out by comparing the target worksheet's
    /// workbook with this one.
    /// </summary>
    private void HandleSheetSelectionChanged(object sender, RangeEventArgs e)
    {
      if (!Workbook.Equals(e.Target.Worksheet.Workbook))
      {
        return;
      }

      EventHandler<RangeEventArgs> handler;
      lock (this)
      {
        handler = PrivateSheetSelectionChanged;
      }

      if (handler != null)
      {
        handler(Workbook, e);
      }
    }

    /// <summary>
    /// Workbook-level events carry their workbook directly, so the filter compares e.Workbook with
    /// this workbook.
    /// </summary>
    private void HandleActivated(object sender, WorkbookEventArgs e)
    {
      if (!Workbook.Equals(e.Workbook))
      {
        return;
      }

      EventHandler<WorkbookEventArgs> handler;
      lock (this)
      {
        handler = PrivateActivated;
      }

      if (handler != null)
      {
        handler(Workbook, e);
      }
    }

    /// <summary>
    /// The sender becomes this workbook, but e is shared. A subscriber that sets Cancel affects the
    /// close that the application is about to perform.
    /// </summary>
    private void HandleBeforeClose(object sender, CancelWorkbookEventArgs e)
    {
      if (!Workbook.Equals(e.Workbook))
      {
        return;
      }

      EventHandler<CancelWorkbookEventArgs> handler;
      lock (this)
      {
        handler = PrivateBeforeClose;
      }

      if (handler != null)
      {
        handler(Workbook, e);
      }
    }

    /// <summary>
    /// Same sharing as BeforeClose: a Cancel set here reaches the save request that raised the
    /// event.
    /// </summary>
    private void HandleBeforeSave(object sender, CancelWorkbookEventArgs e)
    {
      if (!Workbook.Equals(e.Workbook))
      {
        return;
      }

      EventHandler<CancelWorkbookEventArgs> handler;
      lock (this)
      {
        handler = PrivateBeforeSave;
      }

      if (handler != null)
      {
        handler(Workbook, e);
      }
    }

    /// <summary>
    /// Deactivation of other workbooks is ignored. The args are forwarded as received.
    /// </summary>
    private void HandleDeactivated(object sender, WorkbookEventArgs e)
    {
      if (!Workbook.Equals(e.Workbook))
      {
        return;
      }

      EventHandler<WorkbookEventArgs> handler;
      lock (this)
      {
        handler = PrivateDeactivated;
      }

      if (handler != null)
      {
        handler(Workbook, e);
      }
    }

    /// <summary>
    /// There is no workbook filter, because the source is this workbook's own VSTO object. New
    /// WorkbookEventArgs are built because the incoming EventArgs carries no workbook.
    /// </summary>
    private void HandleVstoShutdown(object sender, EventArgs e)
    {
      EventHandler<WorkbookEventArgs> handler;
      lock (this)
      {
        handler = PrivateVstoShutdown;
      }

      if (handler != null)
      {
        // We have to Invoke the handler because VSTO mucks around with the thread 
        // pool in unusual ways and invokes this this event from a ThreadPool thread
        // but cannot handle exceptions at all(COM exceptions or otherwise). 
        // This guarantees any exception in the handler goes back to the
        // Excel thread and can then be handled at the appropriate level
        // by the calling code.

        SafeEventHandler.Invoke(delegate
        {
          // Runs through SafeEventHandler.Invoke, so an exception from a subscriber surfaces on
          // the Excel thread rather than on the thread pool thread that raised Shutdown.
          handler(Workbook, new WorkbookEventArgs(Workbook));
        });
      }
    }

    /// <summary>
    /// Fires only after the save has actually happened, for this workbook alone. The args are
    /// forwarded with the workbook as sender.
    /// </summary>
    private void HandleAfterSave(object sender, WorkbookEventArgs e)
    {
      if (!Workbook.Equals(e.Workbook))
      {
        return;
      }
      EventHandler<WorkbookEventArgs> handler;
      lock (this)
      {
        handler = PrivateAfterSave;
      }

      if (handler != null)
      {
        handler(Workbook, e);
      }
    }
  }
}
