/*
 * Narrows the workbook's sheet-level events down to one worksheet, so that each ExcelWorksheet can
 * expose its own Activated, Deactivated, BeforeDoubleClick, Change and SelectionChange events.
 * Each public event keeps a private delegate field. The first handler added subscribes a filter
 * method to the matching workbook event, and removing the last handler unsubscribes it. The filter
 * methods drop events whose sheet is not this worksheet and re-raise the rest with the worksheet
 * as sender. One lock on this instance guards every delegate field together with its workbook
 * subscription, and UnhookEvents detaches everything at once.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace oracle.adf.client.windows.excel.om.api
{
    /// <summary>
    /// Manages events associated with an ExcelWorksheet.
    /// </summary>
    internal sealed class ExcelWorksheetEvents
    {
        /// <summary>
        /// The worksheet whose events are kept; its Equals matches only wrappers around the same
        /// interop Worksheet.
        /// </summary>
        private ExcelWorksheet Worksheet { get; set; }

        /// <summary>
        /// Read through the worksheet on every call, so all subscriptions go to the events of the
        /// workbook the worksheet belongs to.
        /// </summary>
        private ExcelWorkbook Workbook { get { return Worksheet.Workbook; } }

        internal ExcelWorksheetEvents(ExcelWorksheet worksheet)
        {
            Worksheet = worksheet;
        }

        /// <summary>
        /// Only lists that still have handlers are cleared and detached, because a null field means
        /// no workbook subscription exists. Afterwards the fields are null, so adding a handler
        /// again subscribes anew.
        /// </summary>
        internal void UnhookEvents()
        {
            lock (this)
            {
                if (PrivateActivated != null)
                {
                    PrivateActivated = null;
                    Workbook.WorksheetActivated -= HandleActivated;
                }

                if (PrivateBeforeDoubleClick != null)
                {
                    PrivateBeforeDoubleClick = null;
                    Workbook.SheetBeforeDoubleClick -= HandleBeforeDoubleClick;
                }

                if (PrivateChanged != null)
                {
                    PrivateChanged = null;
                    Workbook.SheetChange -= HandleChanged;
                }

                if (PrivateDeactivated != null)
                {
                    PrivateDeactivated = null;
                    Workbook.WorksheetDeactivated -= HandleDeactivated;
                }

                if (PrivateSelectionChanged != null)
                {
                    PrivateSelectionChanged = null;
                    Workbook.SheetSelectionChanged -= HandleSelectionChanged;
                }
            }
        }

        /// <summary>
        /// Null exactly when this event has no subscribers and HandleActivated is not attached to
        /// the workbook; the add and remove accessors keep these two facts in step.
        /// </summary>
        private EventHandler<WorksheetEventArgs> PrivateActivated;
        internal event EventHandler<WorksheetEventArgs> Activated
        {
            add
            {
                lock (this)
                {
                    // Attaching only on the null-to-first transition keeps HandleActivated
                    // subscribed once, so each workbook event reaches the handlers once instead of
                    // once per handler.
                    if (PrivateActivated == null)
                    {
                        Workbook.WorksheetActivated += HandleActivated;
                    }
                    PrivateActivated += value;
                }
            }
            remove
            {
                lock (this)
                {
                    // Delegate removal yields null when the last handler goes, which triggers the
                    // detach below.
                    PrivateActivated -= value;
                    if (PrivateActivated == null)
                    {
                        Workbook.WorksheetActivated -= HandleActivated;
                    }
                }
            }
        }

        private EventHandler<WorksheetEventArgs> PrivateDeactivated;
        /// <summary>
        /// Same lazy attach and detach pattern as Activated, tied to the workbook's
        /// WorksheetDeactivated event.
        /// </summary>
        internal event EventHandler<WorksheetEventArgs> Deactivated
        {
            add
            {
                lock (this)
                {
                    if (PrivateDeactivated == null)
                    {
                        Workbook.WorksheetDeactivated += HandleDeactivated;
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
                        Workbook.WorksheetDeactivated -= HandleDeactivated;
                    }
                }
            }
        }

        private EventHandler<CancelRangeEventArgs> PrivateBeforeDoubleClick;
        /// <summary>
        /// Same pattern, tied to SheetBeforeDoubleClick.
        /// </summary>
        internal event EventHandler<CancelRangeEventArgs> BeforeDoubleClick
        {
            add
            {
                lock (this)
                {
                    if (PrivateBeforeDoubleClick == null)
                    {
                        Workbook.SheetBeforeDoubleClick += HandleBeforeDoubleClick;
                    }
                    PrivateBeforeDoubleClick += value;
                }
            }
            remove
            {
                lock (this)
                {
                    PrivateBeforeDoubleClick -= value;
                    if (PrivateBeforeDoubleClick == null)
                    {
                        Workbook.SheetBeforeDoubleClick -= HandleBeforeDoubleClick;
                    }
                }
            }
        }

        private EventHandler<RangeEventArgs> PrivateChanged;
        /// <summary>
        /// Same pattern; the public Change event of ExcelWorksheet maps to this, backed by the
        /// workbook's SheetChange.
        /// </summary>
        internal event EventHandler<RangeEventArgs> Changed
        {
            add
            {
                lock (this)
                {
                    if (PrivateChanged == null)
                    {
                        Workbook.SheetChange += HandleChanged;
                    }
                    PrivateChanged += value;
                }
            }
            remove
            {
                lock (this)
                {
                    PrivateChanged -= value;
                    if (PrivateChanged == null)
                    {
                        Workbook.SheetChange -= HandleChanged;
                    }
                }
            }
        }

        private EventHandler<RangeEventArgs> PrivateSelectionChanged;
        /// <summary>
        /// Same pattern, tied to SheetSelectionChanged.
        /// </summary>
        internal event EventHandler<RangeEventArgs> SelectionChanged
        {
            add
            {
                lock (this)
                {
                    if (PrivateSelectionChanged == null)
                    {
                        Workbook.SheetSelectionChanged += HandleSelectionChanged;
                    }
                    PrivateSelectionChanged += value;
                }
            }
            remove
            {
                lock (this)
                {
                    PrivateSelectionChanged -= value;
                    if (PrivateSelectionChanged == null)
                    {
                        Workbook.SheetSelectionChanged -= HandleSelectionChanged;
                    }
                }
            }
        }

        private void HandleActivated(object sender, WorksheetEventArgs e)
        {
            // The workbook raises this for every sheet in it. Comparing wrappers by their interop
            // Worksheet passes only events for this sheet.
            if (!Worksheet.Equals(e.Worksheet))     // only events for this worksheet
            {
                return;
            }

            EventHandler<WorksheetEventArgs> eh;
            lock (this)
            {
                // The delegate is copied under the lock and invoked outside it. Handlers added or
                // removed during dispatch then don't change the list being called, and handler
                // code never runs while holding the lock.
                eh = PrivateActivated;
            }
            if (eh == null)
            {
                return;
            }
            // The sender becomes this worksheet rather than the workbook-level source.
            eh(Worksheet, e);
        }

        private void HandleBeforeDoubleClick(object sender, CancelRangeEventArgs e)
        {
            // Range-based events carry the sheet through their target range, so that range's
            // worksheet is compared.
            if (!Worksheet.Equals(e.Target.Worksheet))     // only events for this worksheet
            {
                return;
            }

            EventHandler<CancelRangeEventArgs> eh;
            lock (this)
            {
                eh = PrivateBeforeDoubleClick;
            }
            if (eh == null)
            {
                return;
            }
            // The same args object is passed on, so a Cancel set by a handler is visible to
            // whoever raised the workbook event.
            eh(Worksheet, e);
        }

        private void HandleChanged(object sender, RangeEventArgs e)
        {
            if (!Worksheet.Equals(e.Target.Worksheet))     // only events for this worksheet
            {
                return;
            }

            EventHandler<RangeEventArgs> eh;
            lock (this)
            {
                eh = PrivateChanged;
            }
            if (eh == null)
            {
                return;
            }
            // Handlers receive the changed range unchanged in e.Target.
            eh(Worksheet, e);
        }

        private void HandleDeactivated(object sender, WorksheetEventArgs e)
        {
            if (!Worksheet.Equals(e.Worksheet))     // only events for this worksheet
            {
                return;
            }

            EventHandler<WorksheetEventArgs> eh;
            lock (this)
            {
                eh = PrivateDeactivated;
            }
            if (eh == null)
            {
                return;
            }
            eh(Worksheet, e);
        }

        private void HandleSelectionChanged(object sender, RangeEventArgs e)
        {
            if (!Worksheet.Equals(e.Target.Worksheet))      // only events for this worksheet
            {
                return;
            }

            EventHandler<RangeEventArgs> eh;
            lock (this)
            {
                eh = PrivateSelectionChanged;
            }
            if (eh == null)
            {
                return;
            }
            eh(Worksheet, e);
        }
    }
}
