#region using list

using System;
using System.Windows;
using System.Windows.Forms;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.ui;

#endregion

namespace oracle.adf.client.windows.common_internal
{
    /// <summary>
    /// This class allows other regions of the product to fire up a progress dialog, display differing main and/or detail status messages,
    /// and update the progress completion value(s).
    /// </summary>
    public sealed class ProgressDisplayManager : ModalDialogManager
    {
        private string       m_title;
        private string       m_mainMessage;
        private string       m_detailMessage;
        private bool         m_allowCancel;
        private bool         m_wasCanceled;
        private ProgressDisplayMode m_mode = ProgressDisplayMode.TwoBars;
        private readonly object m_lock = new object();

        #region ctor

        /// <summary>
        /// Constructor
        /// </summary>
        public ProgressDisplayManager()
        {
            IsDialogModal             = true;
            MainProgressValue   = -1;
            DetailProgressValue = -1;
        }

        #endregion

        #region public properties

        /// <summary>
        /// If set to true, the status dialog is Modal, which means that the main window will wait for the
        /// dialog to return a result prior to continuing.
        /// </summary>
        public bool IsDialogModal { get; set; }

        /// <summary>
        /// Gets/Sets the title (window caption) of the ProgressDialog.
        /// Setting this property causes the dialog to be notified immediately.
        /// </summary>
        public string Title
        {
            get => m_title;
            set
            {
                m_title = value;
                SafeDialogInvoke(() => ProgressDialog.SetTitle(m_title));
            }
        }

        /// <summary>
        /// Gets/Sets the main message of the ProgressDialog.
        /// Setting this property causes the dialog to be notified immediately.
        /// </summary>
        public string MainMessage
        {
            get => m_mainMessage;
            set
            {
                m_mainMessage = value;
                SafeDialogInvoke(() => ProgressDialog.SetMainMessage(m_mainMessage));
            }
        }

        /// <summary>
        /// Gets/Sets the detail message of the ProgressDialog.
        /// Setting this property causes the dialog to be notified immediately.
        /// </summary>
        public string DetailMessage
        {
            get => m_detailMessage;
            set
            {
                m_detailMessage = value;
                SafeDialogInvoke(() => ProgressDialog.SetDetailMessage(m_detailMessage));
            }
        }

        /// <summary>
        /// Gets/Sets the style (one or two progress bar display mode) of the ProgressDialog.
        /// The default value is TwoBars.
        /// </summary>
        public ProgressDisplayMode Mode
        {
            get => m_mode;
            set
            {
                if (Dialog != null) {
                    throw new NotSupportedException("Cannot set Mode while the dialog is open");
                }
                m_mode = value;
            }
        }

        /// <summary>
        /// Determines whether the dialog can be closed (ie, canceled) by the user. The default value is false.
        /// This property must be set before calling ShowDialog or ShowModelessDialog - otherwise an
        /// exception will get thrown.
        /// </summary>
        public bool AllowCancel
        {
            get => m_allowCancel;
            set
            {
                if (Dialog != null) {
                    throw new NotSupportedException("Cannot set AllowCancel while the dialog is open");
                }
                m_allowCancel = value;
            }
        }

        /// <summary>
        /// Determines whether the dialog is closed due to the user canceling it. Will return false if
        /// AllowCancel is set to false.
        /// </summary>
        public bool WasCanceled
        {
            get
            {
                if (!AllowCancel) {
                    return false;
                }

                lock (m_lock) {
                    return m_wasCanceled;
                }
            }
            internal set
            {
                Logger.CommonLogger.LogVerbose("setting canceled: {0}", value);
                lock (m_lock)
                {
                    m_wasCanceled = value;
                }
            }
        }

        #endregion

        #region progress value setter methods

        internal int MainProgressValue { get; private set; }

        internal int DetailProgressValue { get; private set; }

        /// <summary>
        /// Sets the main progress bar's completion value and updates the display of the ProgressDialog.
        /// </summary>
        /// <param name="percentComplete">The percentage to assign to the main progress bar's Value property.
        /// Must be between 0 and 100 inclusive.</param>
        public void SetMainProgressValue(int percentComplete)
        {
            if (percentComplete < 0 || percentComplete > 100) {
                throw new ArgumentOutOfRangeException(nameof(percentComplete), percentComplete, "must be between 0 and 100 inclusive");
            }

            if (Mode != ProgressDisplayMode.DetailOnly)
            {
                MainProgressValue = percentComplete;
                SafeDialogInvoke(() => ProgressDialog.SetMainProgressValue(percentComplete));
            }
        }

        /// <summary>
        /// Sets the main progress bar's completion value and updates the display of the ProgressDialog.
        /// </summary>
        /// <param name="stepsCompleted">The total steps actually completed so far.</param>
        /// <param name="totalSteps">The total steps which are to be completed in total.</param>
        public void SetMainProgressValue(int stepsCompleted, int totalSteps)
        {
            if (totalSteps == 0) {
                return;
            }
            SetMainProgressValue((int)(((double)stepsCompleted / (double)totalSteps) * 100));
        }

        /// <summary>
        /// Sets the detail progress bar's completion value and updates the display of the ProgressDialog.
        /// </summary>
        /// <param name="percentComplete">The percentage to assign to the detail/secondary progress bar's Value property.
        /// Must be between 0 and 100 inclusive.</param>
        public void SetDetailProgressValue(int percentComplete)
        {
            if (percentComplete < 0 || percentComplete > 100) {
                throw new ArgumentOutOfRangeException(nameof(percentComplete), percentComplete, "must be between 0 and 100 inclusive");
            }

            switch (Mode)
            {
                case ProgressDisplayMode.TwoBars:
                    DetailProgressValue = percentComplete;
                    SafeDialogInvoke(() => ProgressDialog.SetDetailProgressValue(percentComplete));
                    break;
                case ProgressDisplayMode.DetailOnly:
                    MainProgressValue = percentComplete;
                    SafeDialogInvoke(() => ProgressDialog.SetMainProgressValue(percentComplete));
                    break;
            }
        }

        /// <summary>
        /// Sets the detail progress bar's completion value and updates the display of the ProgressDialog.
        /// </summary>
        /// <param name="stepsCompleted">The total steps completed so far.</param>
        /// <param name="totalSteps">The total steps which are to be completed in total.</param>
        public void SetDetailProgressValue(int stepsCompleted, int totalSteps)
        {
            if (totalSteps == 0) {
                return;
            }
            SetDetailProgressValue((int)(((double)stepsCompleted / (double)totalSteps) * 100));
        }

        /// <summary>
        /// When unknownMode is set to true, indicating the completion percentage cannot be determined, the detail progress bar
        /// is switched into unknown mode by the ProgressDialog.
        /// When set to false, the detail progress bar returns to Value based mode.
        /// </summary>
        /// <param name="unknownMode">True to go into unknown mode, or false to return to Value based mode.</param>
        public void SetDetailProgressUnknownMode(bool unknownMode)
        {
            switch (Mode)
            {
                case ProgressDisplayMode.TwoBars:
                    DetailProgressValue = -1;
                    SafeDialogInvoke(() => ProgressDialog.SetDetailProgressUnknownMode(unknownMode));
                    break;
                case ProgressDisplayMode.DetailOnly:
                    MainProgressValue = -1;
                    SafeDialogInvoke(() => ProgressDialog.SetMainProgressUnknownMode(unknownMode));
                    break;
            }
        }

        /// <summary>
        /// When unknownMode is set to true, indicating the completion percentage cannot be determined, the main progress bar
        /// is switched into unknown mode by the ProgressDialog.
        /// When set to false, the main progress bar returns to Value based mode.
        /// </summary>
        /// <param name="unknownMode">True to go into unknown mode, or false to return to Value based mode.</param>
        public void SetMainProgressUnknownMode(bool unknownMode)
        {
            if (Mode != ProgressDisplayMode.DetailOnly)
            {
                MainProgressValue = -1;
                SafeDialogInvoke(() => ProgressDialog.SetMainProgressUnknownMode(unknownMode));
            }
        }

        #endregion

        #region abstract methods from the ModalDialogManager class - CreateDialog

        /// <summary>
        /// Returns the modal or modeless ProgressDialog.
        /// </summary>
        /// <returns>The Form that is created.</returns>
        protected override Form CreateDialog() => new ProgressDialog(this);

        #endregion

        #region virtual methods from the ModalDialogManager class - ShowDialog, OnDialogDisplayed, and OnDialogClosed

        /// <summary>
        /// Displays the dialog, either modal or modeless depending on IsDialogModal.
        /// </summary>
        protected override void ShowDialog()
        {
            if (IsDialogModal) {
                base.ShowDialog();
            } else {
                ShowModelessDialog();
            }
        }

        /// <summary>
        /// Logs this dialog creation and sets the WasCanceled property to false.
        /// </summary>
        protected override void OnDialogDisplayed()
        {
            Logger.CommonLogger.LogInfo("Progress dialog displayed - title: {0}, message {1}", Title, MainMessage);
            WasCanceled = false;
        }

        /// <summary>
        /// Logs this dialog being closed.
        /// </summary>
        protected override void OnDialogClosed()
        {
            Logger.CommonLogger.LogVerbose("Progress dialog closed: WasCanceled: {0}", WasCanceled);
        }

        #endregion

        #region other private methods

        private ProgressDialog ProgressDialog => Dialog as ProgressDialog;

        private void ShowModelessDialog()
        {
            Dialog = CreateDialog();
            Dialog.Show(ParentWindow.GetInstance);
        }
        
        #endregion
    }
}
