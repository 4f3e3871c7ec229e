/*
 * Re-raises workbook-wide sheet events as events of a single ExcelWorksheet. Each public event
 * keeps its own private delegate. The first subscriber attaches a handler to the matching workbook
 * event, and removing the last subscriber detaches it, so the workbook is listened to only while
 * someone here is subscribed. Each handler drops events whose worksheet does not equal the owning
 * wrapper, copies the delegate under the lock and invokes it outside the lock, with the
 * ExcelWorksheet as sender. The workbook is reached through ExcelWorksheet.Workbook, which may
 * resolve it on first use.
 */
namespace oracle.adf.client.windows.excel.om.api
{
  using System;
  using oracle.adf.client.windows.common.logging;

  /// <summary>
  /// Handles re-broadcasting events from the ExcelWorkbook that occur on the ExcelWorksheet.
  /// </summary>
  internal sealed class ExcelWorksheetEvents
  {
    #region Class Events and Handlers

    /// <summary>
    /// Occurs when the worksheet is activated.
    /// </summary>
    private EventHandler<WorksheetEventArgs> PrivateActivated = null;

    /// <summary>
    /// Occurs when the worksheet receives a double-click by the user.
    /// </summary>
    private EventHandler<CancelRangeEventArgs> PrivateBeforeDoubleClick = null;

    /// <summary>
    /// Occurs when the worksheet receives a right-click by the user.
    /// </summary>
    private EventHandler<RangeEventArgs> PrivateBeforeRightClick = null;

    /// <summary>
    /// Occurs when the worksheet is changed by the user.
    /// </summary>
    private EventHandler<RangeEventArgs> PrivateChanged = null;

    /// <summary>
    /// Occurs when the worksheet is deactivated.
    /// </summary>
    private EventHandler<WorksheetEventArgs> PrivateDeactivated = null;

    /// <summary>
    /// Occurs when the selection is changed
    /// </summary>
    private EventHandler<RangeEventArgs> PrivateSelectionChanged = null;

    /// <summary>
    /// Gets or sets the ExcelWorksheet which uses this event object.
    /// </summary>
    private ExcelWorksheet Worksheet
    {
      get;
      set;
    }

    /// <summary>
    /// Initializes a new instance of the ExcelWorksheetEvents class.
    /// </summary>
    /// <param name="worksheet">The worksheet containing these events</param>
    internal ExcelWorksheetEvents(ExcelWorksheet worksheet)
    {
      this.Worksheet = worksheet;
    }

    /// <summary>
    /// Occurs when the worksheet is activated.
    /// </summary>
    internal event System.EventHandler<WorksheetEventArgs> Activated
    {
      add
      {
        // Locking on this instance makes the null check and the combine one step, so two
        // concurrent first subscribers cannot both attach the workbook handler. The first add sees
        // null and attaches; a second add sees a delegate and only combines.
        lock (this)
        {
          // only attach the parent event if the number of subscribers changes from 0 to 1
          if (PrivateActivated == null)
          {
            this.Worksheet.Workbook.WorksheetActivated += this.HandleActivated;
          }
          PrivateActivated += value;
        }
      }

      remove
      {
        lock (this)
        {
          // Removal follows delegate rules, so removing a handler that was never added leaves the
          // delegate as it was, and the workbook handler is detached only once the delegate
          // becomes null.
          PrivateActivated -= value;

          // only detach the parent event if the number of subscribers changes from 1 to zero
          if (PrivateActivated == null)
          {
            this.Worksheet.Workbook.WorksheetActivated -= this.HandleActivated;
          }
        }
      }
    }

    /// <summary>
    /// Occurs when the worksheet is deactivated.
    /// </summary>
    internal event System.EventHandler<WorksheetEventArgs> Deactivated
    {
      add
      {
        lock (this)
        {
          // only attach the parent event if the number of subscribers changes from 0 to 1
          if (PrivateDeactivated == null)
          {
            // This uses the same attach-on-first, detach-on-last pattern as Activated, against the
            // workbook's WorksheetDeactivated event.
            this.Worksheet.Workbook.WorksheetDeactivated += this.HandleDeactivated;
          }
          PrivateDeactivated += value;
        }
      }

      remove
      {
        lock (this)
        {
          PrivateDeactivated -= value;

          // only detach the parent event if the number of subscribers changes from 1 to zero
          if (PrivateDeactivated == null)
          {
            this.Worksheet.Workbook.WorksheetDeactivated -= this.HandleDeactivated;
          }
        }
      }
    }

    /// <summary>
    /// Occurs when the worksheet receives a right-click by the user.
    /// </summary>
    internal event EventHandler<RangeEventArgs> BeforeRightClick
    {
      add
      {
        lock (this)
        {
          // only attach the parent event if the number of subscribers changes from 0 to 1
          if (PrivateBeforeRightClick == null)
          {
            // The handler attaches to SheetBeforeRightClick, the workbook event that covers
            // right-clicks on every sheet.
            this.Worksheet.Workbook.SheetBeforeRightClick += this.HandleBeforeRightClick;
          }
          PrivateBeforeRightClick += value;
        }
      }

      remove
      {
        // Removal uses the same rule: the workbook handler is detached once the last subscriber is
        // gone.
        PrivateBeforeRightClick -= value;

        // only detach the parent event if the number of subscribers changes from 1 to zero
        if (PrivateBeforeRightClick == null)
        {
          this.Worksheet.Workbook.SheetBeforeRightClick -= this.HandleBeforeRightClick;
        }
      }
    }

    /// <summary>
    /// Occurs when the worksheet receives a double-click by the user.
    /// </summary>
    internal event EventHandler<CancelRangeEventArgs> BeforeDoubleClick
    {
      add
      {
        lock (this)
        {
          // only attach the parent event if the number of subscribers changes from 0 to 1
          if (PrivateBeforeDoubleClick == null)
          {
            // Subscribers receive the workbook's CancelRangeEventArgs object itself, so any cancel
            // flag they set is on the same object the workbook raised.
            this.Worksheet.Workbook.SheetBeforeDoubleClick += this.HandleBeforeDoubleClick;
          }
          PrivateBeforeDoubleClick += value;
        }
      }

      remove
      {
        PrivateBeforeDoubleClick -= value;

        // only detach the parent event if the number of subscribers changes from 1 to zero
        if (PrivateBeforeDoubleClick == null)
        {
          this.Worksheet.Workbook.SheetBeforeDoubleClick -= this.HandleBeforeDoubleClick;
        }
      }
    }

    /// <summary>
    /// Occurs when the worksheet is changed by the user.
    /// </summary>
    internal event System.EventHandler<RangeEventArgs> Changed
    {
      add
      {
        lock (this)
        {
          // only attach the parent event if the number of subscribers changes from 0 to 1
          if (PrivateChanged == null)
          {
            // User edits arrive through the workbook's SheetChange event, and the wrapper's public
            // Change event maps here.
            this.Worksheet.Workbook.SheetChange += this.HandleChanged;
          }
          PrivateChanged += value;
        }
      }

      remove
      {
        lock (this)
        {
          PrivateChanged -= value;

          // only detach the parent event if the number of subscribers changes from 1 to zero
          if (PrivateChanged == null)
          {
            this.Worksheet.Workbook.SheetChange -= this.HandleChanged;
          }
        }
      }
    }

    /// <summary>
    /// Occurs when the selection is changed by the user.
    /// </summary>
    internal event EventHandler<RangeEventArgs> SelectionChanged
    {
      add
      {
        lock (this)
        {
          // only attach the parent event if the number of subscribers changes from 0 to 1
          if (PrivateSelectionChanged == null)
          {
            // Selection changes on any sheet reach the workbook's SheetSelectionChanged event,
            // which is filtered per sheet in HandleSelectionChanged.
            this.Worksheet.Workbook.SheetSelectionChanged += this.HandleSelectionChanged;
          }
          PrivateSelectionChanged += value;
        }
      }

      remove
      {
        lock (this)
        {
          PrivateSelectionChanged -= value;

          // only detach the parent event if the number of subscribers changes from 1 to zero
          if (PrivateSelectionChanged == null)
          {
            this.Worksheet.Workbook.SheetSelectionChanged -= this.HandleSelectionChanged;
          }
        }
      }
    }
    #endregion Class Events and Handlers

    /// <summary>
    /// Handles events when the current Worksheet is activated.
    /// </summary>
    /// <param name="sender">The sender that raised the event.</param>
    /// <param name="e">The event arguments.</param>
    private void HandleActivated(object sender, WorksheetEventArgs e)
    {
      // Every sheet's activation reaches this handler. Events for other sheets are dropped by
      // comparing wrappers through ExcelWorksheet.Equals, which matches on the interop worksheet
      // reference.
      if (false == this.Worksheet.Equals(e.Worksheet))
      {
        return;
      }

      // acquire thread lock before getting reference to event
      EventHandler<WorksheetEventArgs> evt;
      lock (this)
      {
        // The delegate is copied under the lock and the copy is called afterwards. An unsubscribe
        // on another thread therefore cannot make it null between the check and the call, and
        // subscriber code never runs while the lock is held.
        evt = PrivateActivated;
      }

      // if there are no subscribers, there is nothing to do
      if (evt == null)
      {
        return;
      }

      Logger.CommonLogger.LogVerbose("Raising Activated event for {0}.", e.Worksheet);
      // Subscribers get the ExcelWorksheet as sender instead of the workbook that raised the
      // original event, together with the same event arguments.
      evt(this.Worksheet, e);
    }

    /// <summary>
    /// Handles events when the Worksheet receives a double-click by the user.
    /// </summary>
    /// <param name="sender">The sender that raised the event.</param>
    /// <param name="e">The event arguments.</param>
    private void HandleBeforeDoubleClick(object sender, CancelRangeEventArgs e)
    {
      // Range events are matched through the worksheet of their target range rather than through a
      // worksheet on the event itself.
      if (false == this.Worksheet.Equals(e.Target.Worksheet))
      {
        return;
      }
      
      // acquire thread lock before getting reference to event
      EventHandler<CancelRangeEventArgs> evt;
      lock (this)
      {
        evt = PrivateBeforeDoubleClick;
      }

      // if there are no subscribers, there is nothing to do
      if (evt == null)
      {
        return;
      }

      Logger.CommonLogger.LogVerbose("Raising BeforeDoubleClick event for {0}.", e.Target);
      evt(this.Worksheet, e);
    }

    /// <summary>
    /// Handles events when the Worksheet receives a right-click by the user.
    /// </summary>
    /// <param name="sender">The sender that raised the event.</param>
    /// <param name="e">The event arguments.</param>
    private void HandleBeforeRightClick(object sender, RangeEventArgs e)
    {
      if (false == this.Worksheet.Equals(e.Target.Worksheet))
      {
        return;
      }

      // acquire thread lock before getting reference to event
      EventHandler<RangeEventArgs> evt;
      lock (this)
      {
        evt = PrivateBeforeRightClick;
      }

      // if there are no subscribers, there is nothing to do
      if (evt == null)
      {
        return;
      }

      Logger.CommonLogger.LogVerbose("Raising BeforeRightClick event for {0}.", e.Target);
      evt(this.Worksheet, e);
    }

    /// <summary>
    /// Handles events when the Worksheet is changed by the user.
    /// </summary>
    /// <param name="sender">The sender that raised the event.</param>
    /// <param name="e">The event arguments.</param>
    private void HandleChanged(object sender, RangeEventArgs e)
    {
      // This follows the same filter, copy and invoke sequence as the other handlers; only the
      // delegate field and the argument type differ.
      if (false == this.Worksheet.Equals(e.Target.Worksheet))
      {
        return;
      }
      
      // acquire thread lock before getting reference to event
      EventHandler<RangeEventArgs> evt;
      lock (this)
      {
        evt = PrivateChanged;
      }

      // if there are no subscribers, there is nothing to do
      if (evt == null)
      {
        return;
      }

      Logger.CommonLogger.LogVerbose("Raising Change event for {0}.", e.Target);
      evt(this.Worksheet, e);
    }

    /// <summary>
    /// Handles events when the current Worksheet is deactivated.
    /// </summary>
    /// <param name="sender">The sender that raised the event.</param>
    /// <param name="e">The event arguments.</param>
    private void HandleDeactivated(object sender, WorksheetEventArgs e)
    {
      if (false == this.Worksheet.Equals(e.Worksheet))
      {
        return;
      }
      
      // acquire thread lock before getting reference to event
      EventHandler<WorksheetEventArgs> evt;
      lock (this)
      {
        evt = PrivateDeactivated;
      }

      // if there are no subscribers, there is nothing to do
      if (evt == null)
      {
        return;
      }

      Logger.CommonLogger.LogVerbose("Raising Deactivated event for {0}.", e.Worksheet);
      evt(this.Worksheet, e);
    }

    /// <summary>
    /// Handles events when the Worksheet selection is changed by the user.
    /// </summary>
    /// <param name="sender">The sender that raised the event.</param>
    /// <param name="e">The event arguments.</param>
    private void HandleSelectionChanged(object sender, RangeEventArgs e)
    {
      if (false == this.Worksheet.Equals(e.Target.Worksheet))
      {
        return;
      }

      // acquire thread lock before getting reference to event
      EventHandler<RangeEventArgs> evt;
      lock (this)
      {
        evt = PrivateSelectionChanged;
      }

      // if there are no subscribers, there is nothing to do
      if (evt == null)
      {
        return;
      }

      Logger.CommonLogger.LogVerbose("Raising SelectionChange event for {0}.", e.Target);
      evt(this.Worksheet, e);
    }
  }
}
