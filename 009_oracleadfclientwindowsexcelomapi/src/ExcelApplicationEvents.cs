/*
 * Raises the add-in's own sheet and workbook events from the spreadsheet's native notifications,
 * wrapping the raw interop sheet, range and workbook objects in the add-in's types before handlers
 * see them. Each Handle method follows the same path: drop sheets that are not worksheets where a
 * range is needed, copy the matching private event under lock(this), return early when nobody
 * subscribed, then build arguments and call the handler inside SafeExcelEventHandler.Invoke. For
 * the before-close, before-save and double-click notifications, the handler's Cancel choice is
 * copied back into the interop ref flag.
 */
using System;
using Microsoft.Office.Interop.Excel;
using oracle.adf.client.windows.common.logging;

namespace oracle.adf.client.windows.excel.om.api
{
    internal sealed class ExcelApplicationEvents
    {
        #region private members

        /// <summary>
        /// Each private event holds the subscribers for one kind of notification; the Handle method
        /// of the same name reads it and raises it with the owning ExcelApplication as sender.
        /// </summary>
        private event EventHandler<SheetEventArgs> PrivateSheetActivated;
        private event EventHandler<CancelRangeEventArgs> PrivateSheetBeforeDoubleClick;
        private event EventHandler<RangeEventArgs> PrivateSheetBeforeRightClick;
        private event EventHandler<RangeEventArgs> PrivateSheetChanged;
        private event EventHandler<SheetEventArgs> PrivateSheetDeactivated;
        private event EventHandler<RangeEventArgs> PrivateSheetSelectionChanged;
        private event EventHandler<WorkbookEventArgs> PrivateWorkbookActivated;
        private event EventHandler<CancelWorkbookEventArgs> PrivateWorkbookBeforeClose;
        private event EventHandler<CancelWorkbookEventArgs> PrivateWorkbookBeforeSave;
        private event EventHandler<WorkbookEventArgs> PrivateWorkbookDeactivated;
        private event EventHandler<WorkbookEventArgs> PrivateWorkbookOpened;
        /// <summary>
        /// Owner set once by the constructor; it supplies the worksheet and workbook wrappers and
        /// is the sender for every raised event.
        /// </summary>
        private ExcelApplication Application { get; set; }
        /// <summary>
        /// Reads through to the owner's interop object on each access rather than keeping its own
        /// reference.
        /// </summary>
        private Microsoft.Office.Interop.Excel.Application InteropApplication => Application.InteropApplication;

        #endregion

        #region constructors

        /// <summary>
        /// Stores the owning application; every Handle method resolves wrappers through it and
        /// passes it to handlers as the sender.
        /// </summary>
        internal ExcelApplicationEvents(ExcelApplication app)
        {
            Application = app;
        }

        #endregion

        #region events

        // Each event hooks its Handle method into the interop application event when the first
        // subscriber comes and unhooks it when the last one leaves.
        internal event EventHandler<SheetEventArgs> SheetActivated
        {
            add
            {
                lock (this)
                {
                    if (PrivateSheetActivated == null)
                    {
                        InteropApplication.SheetActivate += HandleSheetActivated;
                    }

                    PrivateSheetActivated += value;
                }
            }
            remove
            {
                lock (this)
                {
                    PrivateSheetActivated -= value;

                    if (PrivateSheetActivated == null)
                    {
                        InteropApplication.SheetActivate -= HandleSheetActivated;
                    }
                }
            }
        }

        internal event EventHandler<SheetEventArgs> SheetDeactivated
        {
            add
            {
                lock (this)
                {
                    if (PrivateSheetDeactivated == null)
                    {
                        InteropApplication.SheetDeactivate += HandleSheetDeactivated;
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
                        InteropApplication.SheetDeactivate -= HandleSheetDeactivated;
                    }
                }
            }
        }

        internal event EventHandler<RangeEventArgs> SheetBeforeRightClick
        {
            add
            {
                lock (this)
                {
                    if (PrivateSheetBeforeRightClick == null)
                    {
                        InteropApplication.SheetBeforeRightClick += HandleSheetBeforeRightClick;
                    }

                    PrivateSheetBeforeRightClick += value;
                }
            }
            remove
            {
                lock (this)
                {
                    PrivateSheetBeforeRightClick -= value;

                    if (PrivateSheetBeforeRightClick == null)
                    {
                        InteropApplication.SheetBeforeRightClick -= HandleSheetBeforeRightClick;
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
                        InteropApplication.SheetBeforeDoubleClick += HandleSheetBeforeDoubleClick;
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
                        InteropApplication.SheetBeforeDoubleClick -= HandleSheetBeforeDoubleClick;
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
                        InteropApplication.SheetChange += HandleSheetChanged;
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
                        InteropApplication.SheetChange -= HandleSheetChanged;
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
                        InteropApplication.SheetSelectionChange += HandleSheetSelectionChanged;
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
                        InteropApplication.SheetSelectionChange -= HandleSheetSelectionChanged;
                    }
                }
            }
        }

        internal event EventHandler<WorkbookEventArgs> WorkbookActivated
        {
            add
            {
                lock (this)
                {
                    if (PrivateWorkbookActivated == null)
                    {
                        InteropApplication.WorkbookActivate += HandleWorkbookActivated;
                    }

                    PrivateWorkbookActivated += value;
                }
            }
            remove
            {
                lock (this)
                {
                    PrivateWorkbookActivated -= value;

                    if (PrivateWorkbookActivated == null)
                    {
                        InteropApplication.WorkbookActivate -= HandleWorkbookActivated;
                    }
                }
            }
        }

        internal event EventHandler<CancelWorkbookEventArgs> WorkbookBeforeClose
        {
            add
            {
                lock (this)
                {
                    if (PrivateWorkbookBeforeClose == null)
                    {
                        InteropApplication.WorkbookBeforeClose += HandleWorkbookBeforeClose;
                    }

                    PrivateWorkbookBeforeClose += value;
                }
            }
            remove
            {
                lock (this)
                {
                    PrivateWorkbookBeforeClose -= value;

                    if (PrivateWorkbookBeforeClose == null)
                    {
                        InteropApplication.WorkbookBeforeClose -= HandleWorkbookBeforeClose;
                    }
                }
            }
        }

        internal event EventHandler<CancelWorkbookEventArgs> WorkbookBeforeSave
        {
            add
            {
                lock (this)
                {
                    if (PrivateWorkbookBeforeSave == null)
                    {
                        InteropApplication.WorkbookBeforeSave += HandleWorkbookBeforeSave;
                    }

                    PrivateWorkbookBeforeSave += value;
                }
            }
            remove
            {
                lock (this)
                {
                    PrivateWorkbookBeforeSave -= value;

                    if (PrivateWorkbookBeforeSave == null)
                    {
                        InteropApplication.WorkbookBeforeSave -= HandleWorkbookBeforeSave;
                    }
                }
            }
        }

        internal event EventHandler<WorkbookEventArgs> WorkbookDeactivated
        {
            add
            {
                lock (this)
                {
                    if (PrivateWorkbookDeactivated == null)
                    {
                        InteropApplication.WorkbookDeactivate += HandleWorkbookDeactivated;
                    }

                    PrivateWorkbookDeactivated += value;
                }
            }
            remove
            {
                lock (this)
                {
                    PrivateWorkbookDeactivated -= value;

                    if (PrivateWorkbookDeactivated == null)
                    {
                        InteropApplication.WorkbookDeactivate -= HandleWorkbookDeactivated;
                    }
                }
            }
        }

        internal event EventHandler<WorkbookEventArgs> WorkbookOpened
        {
            add
            {
                lock (this)
                {
                    if (PrivateWorkbookOpened == null)
                    {
                        InteropApplication.WorkbookOpen += HandleWorkbookOpened;
                    }

                    PrivateWorkbookOpened += value;
                }
            }
            remove
            {
                lock (this)
                {
                    PrivateWorkbookOpened -= value;

                    if (PrivateWorkbookOpened == null)
                    {
                        InteropApplication.WorkbookOpen -= HandleWorkbookOpened;
                    }
                }
            }
        }

        #endregion

        #region handle events

        private void HandleSheetActivated(object sh)
        {
            EventHandler<SheetEventArgs> handler;
            // The delegate is copied under the same lock for every event, so later subscribe or
            // unsubscribe calls do not change the list this invocation calls.
            lock (this)
            {
                handler = PrivateSheetActivated;
            }
            if (handler == null)
            {
                return;
            }

            // The wrapper lookup and argument construction run inside Invoke along with the
            // handler call, not before it.
            SafeExcelEventHandler.Invoke(() =>
                                             {
                                                 var interopWorksheet = sh as Worksheet;

                                                 var args = new SheetEventArgs();
                                                 // Unlike the range events, a sheet that is not a
                                                 // Worksheet still raises the event; Worksheet is
                                                 // then left at the SheetEventArgs default.
                                                 if (interopWorksheet != null)
                                                 {
                                                     args.Worksheet = Application.GetWorksheet(null, interopWorksheet);
                                                 }
                                                 handler(Application, args);
                                             });
        }

        /// <summary>
        /// Lets handlers cancel the double-click by setting Cancel on the arguments, which is then
        /// written back to the interop ref flag.
        /// </summary>
        private void HandleSheetBeforeDoubleClick(object sh, Range interopRange, ref bool cancel)
        {
            // A range needs a worksheet wrapper, so double-clicks on other sheet types raise
            // nothing.
            var interopWorksheet = sh as Worksheet;
            if (interopWorksheet == null)
            {
                return;
            }

            EventHandler<CancelRangeEventArgs> handler;
            lock (this)
            {
                handler = PrivateSheetBeforeDoubleClick;
            }
            if (handler == null)
            {
                return;
            }

            // A ref parameter cannot be captured inside a lambda in C#, so the flag travels
            // through this local and is written back after Invoke returns.
            var argsCancel = cancel;
            SafeExcelEventHandler.Invoke(() =>
                                             {
                                                 var range = new ExcelRange(Application.GetWorksheet(null, interopWorksheet),
                                                                            interopRange);
                                                 Logger.CommonLogger.LogVerbose("Raising SheetBeforeDoubleClick event for {0}.",
                                                                         range);
                                                 // The arguments start from the incoming flag, so a
                                                 // handler sees an earlier cancel; for example a true
                                                 // flag stays true unless the handler sets Cancel to
                                                 // false.
                                                 var args = new CancelRangeEventArgs(range, argsCancel);
                                                 handler(Application, args);
                                                 argsCancel = args.Cancel;
                                             });

            // If the lambda did not reach its assignment, argsCancel still holds the incoming
            // value and the flag is left as it was.
            cancel = argsCancel;
        }

        /// <summary>
        /// Raises the right-click event with a plain RangeEventArgs; handlers receive the range but
        /// no cancel flag.
        /// </summary>
        private void HandleSheetBeforeRightClick(object sh, Range interopRange, ref bool cancel)
        {
            var interopWorksheet = sh as Worksheet;
            if (interopWorksheet == null)
            {
                return;
            }

            EventHandler<RangeEventArgs> handler;
            lock (this)
            {
                handler = PrivateSheetBeforeRightClick;
            }
            if (handler == null)
            {
                return;
            }

            SafeExcelEventHandler.Invoke(() =>
                                             {
                                                 var range = new ExcelRange(Application.GetWorksheet(null, interopWorksheet),
                                                                            interopRange);
                                                 Logger.CommonLogger.LogVerbose("Raising SheetBeforeRightClick event for {0}.", range);
                                                 handler(Application, new RangeEventArgs(range));
                                             });
        }

        /// <summary>
        /// Raises the change event for the changed range; sheets that are not worksheets are
        /// skipped before the lock is taken.
        /// </summary>
        private void HandleSheetChanged(object sh, Range interopRange)
        {
            var interopWorksheet = sh as Worksheet;
            if (interopWorksheet == null)
            {
                return;
            }

            EventHandler<RangeEventArgs> handler;
            lock (this)
            {
                handler = PrivateSheetChanged;
            }
            if (handler == null)
            {
                return;
            }

            SafeExcelEventHandler.Invoke(() =>
                                             {
                                                 var range = new ExcelRange(Application.GetWorksheet(null, interopWorksheet),
                                                                            interopRange);
                                                 Logger.CommonLogger.LogVerbose("Raising SheetChanged event for {0}.", range);
                                                 handler(Application, new RangeEventArgs(range));
                                             });
        }

        /// <summary>
        /// Mirrors HandleSheetActivated: non-worksheet sheets still raise the event, with Worksheet
        /// left unset.
        /// </summary>
        private void HandleSheetDeactivated(object target)
        {
            EventHandler<SheetEventArgs> handler;
            lock (this)
            {
                handler = PrivateSheetDeactivated;
            }
            if (handler == null)
            {
                return;
            }

            SafeExcelEventHandler.Invoke(() =>
                                             {
                                                 var interopWorksheet = target as Worksheet;

                                                 var args = new SheetEventArgs();
                                                 if (interopWorksheet != null)
                                                 {
                                                     args.Worksheet = Application.GetWorksheet(null, interopWorksheet);
                                                 }
                                                 handler(Application, args);
                                             });
        }

        /// <summary>
        /// Raises the selection event for the new selection range; non-worksheet sheets are
        /// ignored.
        /// </summary>
        private void HandleSheetSelectionChanged(object sh, Range interopRange)
        {
            var interopWorksheet = sh as Worksheet;
            if (interopWorksheet == null)
            {
                return;
            }

            EventHandler<RangeEventArgs> handler;
            lock (this)
            {
                handler = PrivateSheetSelectionChanged;
            }
            if (handler == null)
            {
                return;
            }

            SafeExcelEventHandler.Invoke(() =>
                                             {
                                                 var range = new ExcelRange(Application.GetWorksheet(null, interopWorksheet),
                                                                            interopRange);
                                                 Logger.CommonLogger.LogVerbose("Raising SheetSelectionChange event for {0}.",
                                                                         range);
                                                 handler(Application, new RangeEventArgs(range));
                                             });
        }

        /// <summary>
        /// Workbook notifications need no type check; the interop workbook is mapped to its wrapper
        /// through the owner.
        /// </summary>
        private void HandleWorkbookActivated(Workbook interopWorkbook)
        {
            EventHandler<WorkbookEventArgs> handler;
            lock (this)
            {
                handler = PrivateWorkbookActivated;
            }
            if (handler == null)
            {
                return;
            }

            SafeExcelEventHandler.Invoke(() =>
                                             {
                                                 var workbook = Application.GetWorkbook(interopWorkbook);
                                                 Logger.CommonLogger.LogVerbose("Raising WorkbookActivated event for workbook {0}.",
                                                                         workbook);
                                                 handler(Application, new WorkbookEventArgs(workbook));
                                             });
        }

        /// <summary>
        /// Same copy-in, copy-out cancel handling as the double-click handler, applied to closing a
        /// workbook.
        /// </summary>
        private void HandleWorkbookBeforeClose(Workbook interopWorkbook, ref bool cancel)
        {
            EventHandler<CancelWorkbookEventArgs> handler;
            lock (this)
            {
                handler = PrivateWorkbookBeforeClose;
            }
            if (handler == null)
            {
                return;
            }

            // The local carries the flag into the lambda because the ref parameter cannot be
            // captured.
            var argsCancel = cancel;
            SafeExcelEventHandler.Invoke(() =>
                                             {
                                                 var workbook = Application.GetWorkbook(interopWorkbook);
                                                 Logger.CommonLogger.LogVerbose("Raising WorkbookBeforeClose event for workbook {0}.",
                                                                         workbook);
                                                 var args = new CancelWorkbookEventArgs(workbook, argsCancel);
                                                 handler(Application, args);
                                                 argsCancel = args.Cancel;
                                             });
            // A handler that sets Cancel to true makes the interop flag true, so the close does
            // not go ahead.
            cancel = argsCancel;
        }

        /// <summary>
        /// saveAsUI is not forwarded; handlers get only the workbook and the cancel flag, handled
        /// as in the before-close method.
        /// </summary>
        private void HandleWorkbookBeforeSave(Workbook interopWorkbook, bool saveAsUI, ref bool cancel)
        {
            EventHandler<CancelWorkbookEventArgs> handler;
            lock (this)
            {
                handler = PrivateWorkbookBeforeSave;
            }
            if (handler == null)
            {
                return;
            }

            var argsCancel = cancel;
            SafeExcelEventHandler.Invoke(() =>
                                             {
                                                 var workbook = Application.GetWorkbook(interopWorkbook);
                                                 Logger.CommonLogger.LogVerbose("Raising WorkbookBeforeSave event for workbook {0}.",
                                                                         workbook);
                                                 var args = new CancelWorkbookEventArgs(workbook, argsCancel);
                                                 handler(Application, args);
                                                 argsCancel = args.Cancel;
                                             });
            cancel = argsCancel;
        }

        /// <summary>
        /// Raises the deactivation event for the wrapper of the workbook being left.
        /// </summary>
        private void HandleWorkbookDeactivated(Workbook interopWorkbook)
        {
            EventHandler<WorkbookEventArgs> handler;
            lock (this)
            {
                handler = PrivateWorkbookDeactivated;
            }
            if (handler == null)
            {
                return;
            }

            SafeExcelEventHandler.Invoke(() =>
                                             {
                                                 var workbook = Application.GetWorkbook(interopWorkbook);
                                                 Logger.CommonLogger.LogVerbose("Raising WorkbookDeactivated event for workbook {0}.",
                                                                         workbook);
                                                 handler(Application, new WorkbookEventArgs(workbook));
                                             });
        }

        /// <summary>
        /// Raises the open event once the opened interop workbook has been mapped to its wrapper.
        /// </summary>
        private void HandleWorkbookOpened(Workbook interopWorkbook)
        {
            EventHandler<WorkbookEventArgs> handler;
            lock (this)
            {
                handler = PrivateWorkbookOpened;
            }
            if (handler == null)
            {
                return;
            }

            SafeExcelEventHandler.Invoke(() =>
                                             {
                                                 var workbook = Application.GetWorkbook(interopWorkbook);
                                                 Logger.CommonLogger.LogVerbose("Raising WorkbookOpened event for workbook {0}.",
                                                                         workbook);
                                                 handler(Application, new WorkbookEventArgs(workbook));
                                             });
        }

        #endregion
    }
}
