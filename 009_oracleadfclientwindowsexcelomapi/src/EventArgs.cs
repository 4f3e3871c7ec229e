/*
 * Carries the range or workbook that an event fired on to its listeners. The cancelable variants
 * have a writable Cancel flag that a listener can set for the code that raised the event.
 */
using System;

namespace oracle.adf.client.windows.excel.om.api
{
    /// <summary>
    ///   Event args for range events
    /// </summary>
    public class RangeEventArgs : EventArgs
    {
        /// <summary>
        ///   Range the event has been fired on
        /// </summary>
        public ExcelRange Target { get; private set; }

        /// <summary>
        ///   Constructor
        /// </summary>
        /// <param name="target">excel range target of event</param>
        internal RangeEventArgs(ExcelRange target)
        {
            // A range event always has a target, so ToString and handlers can use Target without a
            // null check.
            if (target == null)
            {
                throw new System.ArgumentNullException("target");
            }

            Target = target;
        }

        public override string ToString()
        {
            // The concatenation calls the range's own ToString, so the text depends on how
            // ExcelRange renders itself.
            return "Target: " + Target;
        }
    }

    /// <summary>
    /// Event args for cancelable range events
    /// </summary>
    public class CancelRangeEventArgs : RangeEventArgs
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="target">excel range target of event</param>
        /// <param name="cancel">whether the event should be canceled 
        ///   by the listener </param>
        internal CancelRangeEventArgs(ExcelRange target,
                                      bool cancel)
            : base(target)
        {
            // The starting value comes from whoever raises the event, not from a fixed default.
            Cancel = cancel;
        }

        /// <summary>
        /// Set to true to cancel event, false to proceed (default)
        /// </summary>
        public bool Cancel { get; set; }
    }

    /// <summary>
    /// Event args for workbook events
    /// </summary>
    public class WorkbookEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="workbook">excel workbook target of event</param>
        public WorkbookEventArgs(ExcelWorkbook workbook)
        {
            // Unlike RangeEventArgs, a null workbook is accepted here, and this constructor is
            // public while the cancelable one is internal.
            Workbook = workbook;
        }

        /// <summary>
        /// Excel workbook object that fired the event
        /// </summary>
        public ExcelWorkbook Workbook { get; private set; }

        /// <summary>
        /// Returns a string representation of the event args
        /// </summary>
        public override string ToString()
        {
            // String concatenation renders a null Workbook as an empty string, giving just
            // "Workbook: ".
            return "Workbook: " + Workbook;
        }
    }

    /// <summary>
    /// Event args for cancelable workbook events
    /// </summary>
    public sealed class CancelWorkbookEventArgs : WorkbookEventArgs
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="workbook">excel workbook target of event</param>
        /// <param name="cancel">whether the event should be canceled 
        ///   by the listener </param>
        internal CancelWorkbookEventArgs(ExcelWorkbook workbook, bool cancel)
            : base(workbook)
        {
            // As with ranges, the initial value is whatever the raiser passes in.
            Cancel = cancel;
        }

        /// <summary>
        /// Set to true to cancel event, false to proceed (default)
        /// </summary>
        public bool Cancel { get; set; }
    }
}
