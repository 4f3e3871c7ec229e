/*
 * Holds the shared shape of a modal dialog that shows a web page in a Windows Forms window. The
 * constructor hands title and size to the subclass's InitBrowserForm, which builds the form
 * exposed as WebPageForm. A caller may then place that form with SetLocation and set
 * IsResizableByUser before calling ShowDialogWithUrl. After the dialog closes, Continue and
 * DialogValuesMap report the subclass's result. Dispose and the finalizer share one guarded
 * Dispose(bool), so cleanup logic runs once.
 */
using oracle.adf.client.windows.common.logging;
using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Web;
using System.Windows.Forms;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
    /// <summary>
    /// This class handles raising and display of model dialogs for ADFdi.
    /// </summary>
    internal abstract class ModalDialogActionFormWrapper : IDisposable
    {
        #region  Constants

        internal const string ReservedSpanTagUploadAbortOnFail = "ADFdi_AbortUploadOnFailure";
        internal const string ReservedSpanTagUploadDownloadAfter = "ADFdi_DownLoadAfterUpload";
        private protected const string ReservedSpanTagClose = "ADFdi_CloseWindow";
        private protected const string ReservedSpanValContinue = "continue";
        private protected const string ReservedSpanValAbort = "abort";
        private protected const string ReservedSizingElementsTagId = "ADFdi_Sizing_Elements";

        #endregion


        #region  Member Variables

        private bool m_disposed = false;

        private protected string BrowserFormTitle;
        private protected string DialogAutomationId;

        #endregion


        #region Constructors

        private protected ModalDialogActionFormWrapper(string title, int width, int height)
        {
            // InitBrowserForm runs before any subclass constructor body, so an override cannot
            // rely on fields that the subclass constructor sets.
            InitBrowserForm(title, width, height);
        }

        #endregion


        #region Private Methods

        private protected abstract void InitBrowserForm(string title, int width, int height);

        #endregion



        internal void SetLocation(Point upperLeft)
        {
            // Set the location explicitly if the start position is not manual
            if (WebPageForm.StartPosition != FormStartPosition.Manual)
            {
                // Windows Forms ignores Location when the form is shown unless StartPosition is
                // Manual, so the position mode is switched first.
                WebPageForm.StartPosition = FormStartPosition.Manual;
            }
            WebPageForm.Location = upperLeft;
        }
        internal abstract Form WebPageForm { get; }
        /// <summary>
        /// Will attempt to resize the modal dialog to fit its contents
        /// </summary>
        internal bool ShouldResizeToFit { get; set; } = false;

        internal bool IsResizableByUser
        {
            set
            {
                // True gives a tool window with a draggable border and false a fixed one of the
                // same style; for example, a value of false yields FixedToolWindow.
                FormBorderStyle targetBorderStyle = value ? FormBorderStyle.SizableToolWindow : FormBorderStyle.FixedToolWindow;
                // Skips the assignment and the log entry when the form already has the wanted
                // style.
                if (WebPageForm.FormBorderStyle != targetBorderStyle)
                {
                    Logger.CommonLogger.LogVerbose("setting form style to: {0}", targetBorderStyle);
                    // This could be used for other purposes beyond the Big Excel dialog, in that case we can parameterize
                    // The style we want to use
                    WebPageForm.FormBorderStyle = targetBorderStyle;
                }
            }
        }

        /// <summary>
        /// Finalizer
        /// </summary>
        ~ModalDialogActionFormWrapper()
        {
            // False tells Dispose(bool) that it runs from the finalizer rather than from
            // Dispose().
            Dispose(false);
        }
        internal abstract void ShowDialogWithUrl(string url, string dialogActionPage);



        /// <summary>
        /// Returns true if one of the continue values have been found
        /// in the hashmap.
        /// </summary>
        public abstract bool Continue { get; }


        /// <summary>
        /// Get the DialogValuesMap
        /// </summary>
        public abstract Hashtable DialogValuesMap { get; }



        /// <summary>
        /// Dispose method
        /// </summary>
        public virtual void Dispose()
        {
            Dispose(true);
            // Explicit disposal has already run the cleanup, so the finalizer is kept from calling
            // Dispose(false) later.
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Marks this instance as disposed.
        /// </summary>
        /// <param name="disposing"></param>
        private protected virtual void Dispose(bool disposing)
        {
            // Second and later calls return here, so Dispose may be called any number of times.
            if (m_disposed)
            {
                return;
            }
            m_disposed = true;
        }
    }
}
