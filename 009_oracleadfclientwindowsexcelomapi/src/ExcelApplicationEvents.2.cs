/*
 * Translates Excel interop application events into the add-in's own event args and hands them to
 * subscribers held in private delegate fields, one field per event. Each Handle method follows the
 * same sequence: filter out unsupported sources, copy the delegate under a lock on this instance,
 * return at once when no one is subscribed, then, inside SafeExcelEventHandler.Invoke, wrap the
 * interop sheet, range or workbook through the owning ExcelApplication and call the subscribers
 * with that application as sender. Cancelable events copy the incoming cancel flag in, let
 * subscribers change it through the args, and copy it back out.
 */
using System;
using oracle.adf.client.windows.common.logging;

namespace oracle.adf.client.windows.excel.om.api {
  /// <summary>
  /// Management of applicaton events.
  /// NOTE: while the Microsoft API allows us to subscribe to NewWorkbook events, we will not do so due to unpredictable ways they are raised
  /// and the fact that we don't actually use this event in the application. If we do at some point use this event, we will need to deal with
  /// potential issues with the events that can be raised for recently opened workbooks (such as asking the user for a password when the workbook
  /// has been previously closed without ever being saved.)
  /// </summary> 
  sealed class ExcelApplicationEvents {

    /// <summary>
    /// Owning application; it supplies the interop object and maps interop sheets and workbooks to
    /// wrappers through GetWorksheet and GetWorkbook.
    /// </summary>
    ExcelApplication Application { get; set; }

    Microsoft.Office.Interop.Excel.Application InteropApplication {
      get { return this.Application.InteropApplication; }
    }

    internal ExcelApplicationEvents(ExcelApplication app) {
      this.Application = app;
    }

    /// <summary>
    /// Runs the double-click dispatch for a cell without Excel raising it, so subscribers get the
    /// same CancelRangeEventArgs; the resulting cancel flag is dropped because there is no caller
    /// to hand it back to.
    /// </summary>
    internal void RaiseCellDoubleClickEvent(ExcelRange cell) {
      var cancel = false;
      this.HandleSheetBeforeDoubleClick(cell.Worksheet.InteropWorksheet, cell.InteropRange, ref cancel);
    }

    #region Event handler management and event dispatch methods

    #region Sheet events

    /// <summary>
    /// Subscriber lists, read by the Handle methods only inside lock(this), so each dispatch works
    /// from one consistent snapshot.
    /// </summary>
    private System.EventHandler<SheetEventArgs> PrivateSheetActivated;
    private System.EventHandler<CancelRangeEventArgs> PrivateSheetBeforeDoubleClick;
    private System.EventHandler<RangeEventArgs> PrivateSheetChanged;
    private System.EventHandler<SheetEventArgs> PrivateSheetDeactivated;
    private System.EventHandler<RangeEventArgs> PrivateSheetSelectionChanged;

    #region Sheet Activated
    private void HandleSheetActivated(object sh) {
      System.EventHandler<SheetEventArgs> activated;
      // Copying the field under the lock gives a stable local delegate, so a subscriber removed
      // after this point does not change this dispatch and the null check below cannot race with a
      // removal.
      lock (this) {
        activated = this.PrivateSheetActivated;
      }

      if (activated == null) {
        return;
      }

      // Non-worksheet sheets are still dispatched, with args whose Worksheet is left unset, so
      // subscribers must allow for that; a worksheet whose workbook fails
      // ShouldRaiseSheetActivated produces no event at all.
      SafeExcelEventHandler.Invoke(delegate {
        var ws = sh as Microsoft.Office.Interop.Excel.Worksheet;
        var args = new SheetEventArgs();
        if (ws != null) {
          var worksheet = this.Application.GetWorksheet(interopWorksheet: ws);
          if (!ShouldRaiseSheetActivated(worksheet)) {
            return;
          }

          Logger.CommonLogger.LogInfo("Activated worksheet: {0}", worksheet);
          args.Worksheet = worksheet;
        }
        else {
          Logger.CommonLogger.LogInfo("Activated a chart or dialog sheet");
        }
        

        activated(this.Application, args);
      });
    }

    /// <summary>
    /// Returns false when the worksheet's workbook lacks the expected file type, and also when that
    /// check throws, so a failure suppresses the event instead of escaping from the event handler.
    /// </summary>
    private static bool ShouldRaiseSheetActivated(ExcelWorksheet excelWorksheet) {
      try {
        if (!excelWorksheet.Workbook.HasExpectedFileType) {
          Logger.CommonLogger.LogVerbose("Ignoring SheetActivated event for worksheet: {0} (unsupported workbook file type)",
              excelWorksheet);
          return false;
        }
      }
      catch (Exception ex) {
        Logger.CommonLogger.LogVerbose("Ignoring SheetActivated event for worksheet: {0} (unexpected exception checking workbook file type: {1})",
            excelWorksheet, ex.Message);
        return false;
      }
      return true;
    }
    #endregion // Sheet Activated

    #region Sheet BeforeDoubleClick
    private void HandleSheetBeforeDoubleClick(object sh, Microsoft.Office.Interop.Excel.Range interopRange, ref bool cancel) {
      System.EventHandler<CancelRangeEventArgs> beforeDoubleClick;
      // Only worksheets are dispatched; for any other sheet type the method returns before taking
      // the lock, and cancel stays as Excel passed it.
      var ws = sh as Microsoft.Office.Interop.Excel.Worksheet;
      if (ws == null) {
        return;
      }
      lock (this) {
        beforeDoubleClick = this.PrivateSheetBeforeDoubleClick;
      }

      if (beforeDoubleClick == null) {
        return;
      }

      // A ref parameter cannot be captured by an anonymous method, so the flag travels through
      // this local: in with the incoming value, out with whatever subscribers set on the args. If
      // the delegate never reaches the assignment, cancel keeps its incoming value.
      var cancelValue = cancel;
      SafeExcelEventHandler.Invoke(delegate  {
        var range = new ExcelRange(this.Application.GetWorksheet(interopWorksheet: ws), interopRange);

        Logger.CommonLogger.LogVerbose("Raising SheetBeforeDoubleClick event for {0}.", range);

        var args = new CancelRangeEventArgs(range, cancel: cancelValue);
        beforeDoubleClick(this.Application, args);
        cancelValue = args.Cancel;
      });

      cancel = cancelValue;
    }
    #endregion // Sheet BeforeDoubleClick

    #region Sheet Changed
    private void HandleSheetChanged(object sh, Microsoft.Office.Interop.Excel.Range interopRange) {
      System.EventHandler<RangeEventArgs> changed;
      // Changes on non-worksheet sheets raise nothing; the range is wrapped together with its
      // worksheet wrapper before subscribers see it.
      var ws = sh as Microsoft.Office.Interop.Excel.Worksheet;
      if (ws == null) {
        return;
      }
      lock (this) {
        changed = this.PrivateSheetChanged;
      }

      if (changed == null) {
        return;
      }


      SafeExcelEventHandler.Invoke(delegate {
        var range = new ExcelRange(this.Application.GetWorksheet(interopWorksheet: ws), interopRange);

	Logger.CommonLogger.LogVerbose("Raising SheetChanged event for {0}.", range);

	changed(this.Application, new RangeEventArgs(range));
      });
    }
    #endregion // Sheet Changed

    #region Sheet Deactivated
    private void HandleSheetDeactivated(object target) {
      System.EventHandler<SheetEventArgs> deactivated;
      lock (this) {
        deactivated = this.PrivateSheetDeactivated;
      }

      if (deactivated == null) {
        return;
      }

      SafeExcelEventHandler.Invoke(delegate {
        // Unlike activation, deactivation applies no workbook file-type filter, so subscribers can
        // receive a deactivation for a worksheet whose activation was suppressed.
        var ws = target as Microsoft.Office.Interop.Excel.Worksheet;
        var args = new SheetEventArgs();
        if (ws != null) {
          args.Worksheet = this.Application.GetWorksheet(interopWorksheet: ws);

          Logger.CommonLogger.LogInfo("Deactivated worksheet: {0}", args.Worksheet);
        }
        else {
          Logger.CommonLogger.LogInfo("Deactivated a chart or dialog sheet");
        }
        
        deactivated(this.Application, args);
      });
    }
    #endregion // Sheet Deactivated

    #region Sheet SelectionChanged
    private void HandleSheetSelectionChanged(object sh, Microsoft.Office.Interop.Excel.Range interopRange) {
      System.EventHandler<RangeEventArgs> selectionChanged;
      // Same filtering as the change handler: a selection on a non-worksheet sheet raises nothing.
      var ws = sh as Microsoft.Office.Interop.Excel.Worksheet;
      if (ws == null) {
        return;
      }
      lock (this) {
        selectionChanged = this.PrivateSheetSelectionChanged;
      }

      if (selectionChanged == null) {
        return;
      }


      SafeExcelEventHandler.Invoke(delegate {
	  var range = new ExcelRange(this.Application.GetWorksheet(interopWorksheet: ws), interopRange);

	  Logger.CommonLogger.LogVerbose("Raising SheetSelectionChange event for {0}.", range);
	  
	  selectionChanged(this.Application, new RangeEventArgs(range));
      });
    }
    #endregion // Sheet SelectionChanged

    #endregion // Sheet events

    #region Workbook events

    /// <summary>
    /// Workbook-level subscriber lists, snapshotted under the same lock as the sheet events.
    /// </summary>
    private System.EventHandler<WorkbookEventArgs> PrivateWorkbookActivated;
    private System.EventHandler<CancelWorkbookEventArgs> PrivateWorkbookBeforeClose;
    private System.EventHandler<CancelWorkbookEventArgs> PrivateWorkbookBeforeSave;
    private System.EventHandler<WorkbookEventArgs> PrivateWorkbookDeactivated;
    private System.EventHandler<WorkbookEventArgs> PrivateWorkbookOpened;
    private System.EventHandler<WorkbookEventArgs> PrivateWorkbookAfterSave;

    #region Workbook Activated
    private void HandleWorkbookActivated(Microsoft.Office.Interop.Excel.Workbook interopWorkbook) {
      System.EventHandler<WorkbookEventArgs> activated;
      lock (this) {
        activated = this.PrivateWorkbookActivated;
      }

      if (activated == null) {
        return;
      }

      SafeExcelEventHandler.Invoke(delegate {
        // The event goes out only if the workbook Excel reports as activated is, by reference, the
        // interop object of the current ActiveWorkbook; otherwise, including when there is no
        // active workbook, it is dropped. The passed-in workbook is wrapped only for the verbose
        // log, so that lookup is skipped when verbose logging is off.
        var activeWorkbook = this.Application.ActiveWorkbook;
        if (activeWorkbook==null || activeWorkbook.InteropWorkbook != interopWorkbook) {
          if (Logger.CommonLogger.IsVerbose) {
            var workbook = this.Application.GetWorkbook(interopWorkbook);
            Logger.CommonLogger.LogVerbose("Ignoring WorkbookActivated event for inactive workbook: {0} (active workbook: {1}).", workbook, activeWorkbook);
          }
          return;
        }

        Logger.CommonLogger.LogInfo("Activated workbook: {0}", activeWorkbook);
        // Subscribers receive the ActiveWorkbook wrapper, which by the check above refers to the
        // same interop workbook.
        activated(this.Application, new WorkbookEventArgs(activeWorkbook));
      });
    }
    #endregion // Workbook Activated

    #region Workbook BeforeClose
    private void HandleWorkbookBeforeClose(Microsoft.Office.Interop.Excel.Workbook interopWorkbook, ref bool cancel) {
      System.EventHandler<CancelWorkbookEventArgs> beforeClose;
      lock (this) {
        beforeClose = this.PrivateWorkbookBeforeClose;
      }

      if (beforeClose == null) {
        return;
      }

      // Add-in workbooks never reach subscribers; the check comes after the subscriber test, so
      // the COM property is read only when someone is listening.
      if (interopWorkbook.IsAddin) {
        return;
      }
      // Same ref-through-local pattern as the double-click handler, since the anonymous method
      // cannot capture cancel directly.
      var cancelValue = cancel;

      SafeExcelEventHandler.Invoke(delegate {
        var workbook = this.Application.GetWorkbook(interopWorkbook);

        Logger.CommonLogger.LogVerbose("Raising WorkbookBeforeClose event for workbook {0}.", workbook);

        var args = new CancelWorkbookEventArgs(workbook, cancelValue);
        beforeClose(this.Application, args);
        cancelValue = args.Cancel;
      });

      cancel = cancelValue;
    }
    #endregion // Workbook BeforeClose

    #region Workbook BeforeSave
    private void HandleWorkbookBeforeSave(Microsoft.Office.Interop.Excel.Workbook interopWorkbook, bool saveAsUI, ref bool cancel) {
      System.EventHandler<CancelWorkbookEventArgs> beforeSave;
      lock (this) {
        beforeSave = this.PrivateWorkbookBeforeSave;
      }

      if (beforeSave == null) {
        return;
      }

      var cancelValue = cancel;
      SafeExcelEventHandler.Invoke(delegate {
        var workbook = this.Application.GetWorkbook(interopWorkbook);

        Logger.CommonLogger.LogInfo("Before workbook save: {0}", workbook);
        
        var args = new CancelWorkbookEventArgs(workbook, cancelValue);
        beforeSave(this.Application, args);
        cancelValue = args.Cancel;
      });

      cancel = cancelValue;
    }
    #endregion // Workbook BeforeSave


    #region Workbook Deactivated
    private void HandleWorkbookDeactivated(Microsoft.Office.Interop.Excel.Workbook interopWorkbook) {
      
      System.EventHandler<WorkbookEventArgs> deactivated;
      lock (this) {
        deactivated = this.PrivateWorkbookDeactivated;
      }

      if (deactivated == null) {
        return;
      }

      SafeExcelEventHandler.Invoke(delegate {
        var workbook = this.Application.GetWorkbook(interopWorkbook);

        Logger.CommonLogger.LogInfo("Deactivated workbook: {0}", workbook);

        deactivated(this.Application, new WorkbookEventArgs(workbook));
      });
    }
    #endregion // Workbook Deactivated

    #region Workbook Opened
    private void HandleWorkbookOpened(Microsoft.Office.Interop.Excel.Workbook interopWorkbook) {
      System.EventHandler<WorkbookEventArgs> opened;
      lock (this) {
        opened = this.PrivateWorkbookOpened;
      }

      if (opened == null) {
        return;
      }

      SafeExcelEventHandler.Invoke(delegate {
        var workbook = this.Application.GetWorkbook(interopWorkbook);

        Logger.CommonLogger.LogInfo("Workbook opened: {0}", workbook.FullName);

        opened(this.Application, new WorkbookEventArgs(workbook));
      });
    }
    #endregion // Workbook Opened

    #region Workbook AfterSave
    private void HandleWorkbookAfterSave(Microsoft.Office.Interop.Excel.Workbook interopWorkbook, bool success) {
      // Failed saves raise nothing; this check comes first, so they take no lock and trigger no
      // workbook lookup.
      if (!success) {
        return;
      }

      System.EventHandler<WorkbookEventArgs> afterSave;
      lock (this) {
        afterSave = this.PrivateWorkbookAfterSave;
      }

      if (afterSave == null) {
        return;
      }

      SafeExcelEventHandler.Invoke(() => {
        var workbook = this.Application.GetWorkbook(interopWorkbook);
        Logger.CommonLogger.LogInfo("After workbook save: {0}", workbook);
        afterSave(this.Application, new WorkbookEventArgs(workbook));
      });
    }
    #endregion // Workbook AfterSave

    #endregion // Workbook events

    #endregion // Event Handler management and dispatch methods

  }
} // namespace
