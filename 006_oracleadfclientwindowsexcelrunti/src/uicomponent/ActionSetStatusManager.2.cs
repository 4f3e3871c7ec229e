/*
 * Drives the progress window for one run of an action set, reading its settings from the status
 * group of the action set's definition. The constructor builds optional title and message
 * expressions, and Bind binds them. DisplayStatus creates one ProgressDisplayManager and opens it
 * asynchronously. The progress and detail methods forward to that manager while it exists, and
 * Close shuts it and keeps its cancel flag. Every forwarding method does nothing when no display
 * exists, so callers need not check whether status is enabled. The cancel state lives in the open
 * display, and in a cached field once the display is gone.
 */
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.runtime.expression;
using oracle.adf.client.windows.excel.runtime.functional;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.excel.runtime.worksheet;
using oracle.adf.client.windows.common_internal;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;
using System;
using System.Threading;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
    /**
     * manages ActionSet's progress/status display
     */
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    internal sealed class ActionSetStatusManager : IDisposable
    {
        /// <summary>
        /// Cancel flag kept after Close drops the display; DisplayStatus resets it to false each
        /// time it creates a display.
        /// </summary>
        bool m_wasCanceled = false;
        RTLabelExpression m_mainMessageExpression;
        RTLabelExpression m_titleExpression;
        RTActionCollection m_actionSet;
        ProgressDisplayManager m_progressDisplayManager;
        /// <summary>
        /// Last detail text set by InitDetailStatusForAction; it outlives Close and seeds the
        /// detail line of the next display.
        /// </summary>
        string m_detailMessage;
        bool m_slowMotion = false;

        /// <summary>
        /// Expressions are built only when the status group is enabled; otherwise both stay null
        /// and DisplayStatus falls back to resource strings.
        /// </summary>
        internal ActionSetStatusManager(RTActionCollection actionSet, RuntimeWorksheet runtimeWorksheet)
        {
            m_actionSet = actionSet;
            InitializeExpressions(runtimeWorksheet);
        }


        /// <summary>
        /// Binds whichever expressions exist; this must happen before DisplayStatus reads their
        /// Value.
        /// </summary>
        internal void Bind()
        {
            if (m_mainMessageExpression != null)
            {
                m_mainMessageExpression.Bind();
            }
            if (m_titleExpression != null)
            {
                m_titleExpression.Bind();
            }
        }

        /// <summary>
        /// Does nothing when status is disabled or a display is already open, so a second call
        /// neither resets the cancel flag nor refreshes the title or message.
        /// </summary>
        internal void DisplayStatus()
        {
            if (!StatusDef.Enabled)
            {
                return;
            }

            if (m_progressDisplayManager != null)
            {
                //already created!
                return;
            }

            WasCanceled = false;

            String title;
            // Title precedence: the title expression when one was built, else a non-empty context
            // label, else the generic action title resource.
            if (m_titleExpression != null)
            {
                title = m_titleExpression.Value;
            }
            else if (!String.IsNullOrEmpty(m_actionSet.ContextLabel))
            {
                title = m_actionSet.ContextLabel;
            }
            else
            {
                title = ActionSetResources.ActionTitle;
            }
            String mainMessage = m_mainMessageExpression == null
                ? StatusResources.MainMessage
                : m_mainMessageExpression.Value;
            m_progressDisplayManager = new ProgressDisplayManager();
            // A non-blocking action set gets a modeless dialog.
            m_progressDisplayManager.IsDialogModal = !m_actionSet.IsNonBlocking;
            m_progressDisplayManager.Title = title;
            m_progressDisplayManager.MainMessage = mainMessage;
            m_progressDisplayManager.DetailMessage = m_detailMessage;
            m_progressDisplayManager.Mode = ConvertStatusModeToProgressMode();
            m_progressDisplayManager.AllowCancel = AllowCancel;

            //will show display async -- not closed until Close()
            m_progressDisplayManager.DisplayDialog();
        }


        internal void SetMainProgressValue(int numberActionsCompleted, int totalActionCount)
        {
            if (!HasProgressDisplay)
            {
                return;
            }
            m_progressDisplayManager.SetMainProgressValue(numberActionsCompleted, totalActionCount);
        }

        internal void SetDetailProgressValue(int stepsCompleted, int totalSteps)
        {
            if (!HasProgressDisplay)
            {
                return;
            }
            m_progressDisplayManager.SetDetailProgressValue(stepsCompleted, totalSteps);
        }

        /// <summary>
        /// Applied only while a display is open; when there is none, the message is not recorded
        /// either, so a later display does not pick it up.
        /// </summary>
        internal void InitDetailStatusForAction(RTAction rtAction)
        {
            if (!HasProgressDisplay)
            {
                return;
            }
            m_detailMessage = rtAction.DetailStatusMessage;
            m_progressDisplayManager.DetailMessage = m_detailMessage;
            m_progressDisplayManager.SetDetailProgressUnknownMode(true);
        }

        /// <summary>
        /// The cancel flag is read after CloseDialog and before the reference is cleared, because
        /// once the reference is null WasCanceled falls back to the cached field.
        /// </summary>
        internal void Close()
        {
            if (!HasProgressDisplay)
            {
                return;
            }
            m_progressDisplayManager.CloseDialog();
            WasCanceled = m_progressDisplayManager.WasCanceled;
            m_progressDisplayManager = null;
        }

        /// <summary>
        /// Always false when cancelling is not allowed; otherwise the open display's flag while one
        /// exists, and the value cached by Close or reset by DisplayStatus after it is gone.
        /// </summary>
        internal bool WasCanceled { get => AllowCancel ? m_progressDisplayManager != null ? m_progressDisplayManager.WasCanceled : m_wasCanceled : false; private set => m_wasCanceled = value; }

        internal void HideStatus()
        {
            if (HasProgressDisplay)
            {
                m_progressDisplayManager.Hide();
            }
        }

        internal void ShowStatus()
        {
            if (HasProgressDisplay)
            {
                m_progressDisplayManager.Show();
            }
        }

        void InitializeExpressions(RuntimeWorksheet runtimeWorksheet)
        {
            if (StatusDef != null && StatusDef.Enabled)
            {
                m_mainMessageExpression = CreateRTLabelExpression(
                    runtimeWorksheet, StatusDef.Message, "Status.Message");
                m_titleExpression = CreateRTLabelExpression(
                    runtimeWorksheet, StatusDef.Title, "Status.Title");
            }
        }

        RTLabelExpression CreateRTLabelExpression(
            RuntimeWorksheet runtimeWorksheet, LabelExpression labelExpression, String propertyName)
        {
            return RTActionCollection.CreateRTLabelExpression(
                runtimeWorksheet, labelExpression, propertyName, m_actionSet);
        }

        ActionSetStatusGroup StatusDef
        {
            get { return m_actionSet.ActionSet.Status; }
        }

        bool HasProgressDisplay
        {
            get { return m_progressDisplayManager != null; }
        }


        /// <summary>
        /// AUTO is resolved from the actions themselves; the other modes map one to one, and any
        /// other value throws.
        /// </summary>
        ProgressDisplayMode ConvertStatusModeToProgressMode()
        {
            switch (StatusDef.Mode)
            {
                case ActionSetStatusMode.AUTO:
                    return CalculateProgressMode();
                case ActionSetStatusMode.NONE:
                    return ProgressDisplayMode.NONE;
                case ActionSetStatusMode.MAIN_ONLY:
                    return ProgressDisplayMode.MAIN_ONLY;
                case ActionSetStatusMode.MAIN_DETAIL:
                    return ProgressDisplayMode.MAIN_DETAIL;
                case ActionSetStatusMode.DETAIL_ONLY:
                    return ProgressDisplayMode.DETAIL_ONLY;

                default:
                    throw new NotImplementedException("Unexpected ActionSetStatusMode: " + StatusDef.Mode.ToString());
            }
        }

        /// <summary>
        /// Example: two actions give DETAIL_ONLY whatever their kind; five actions where one
        /// supports incremental progress give MAIN_ONLY; five actions where none does give
        /// MAIN_DETAIL.
        /// </summary>
        ProgressDisplayMode CalculateProgressMode()
        {
            if (m_actionSet.Actions.Count < 3)
            {
                return ProgressDisplayMode.DETAIL_ONLY;
            }

            foreach (RTAction rtAction in m_actionSet.Actions)
            {
                if (rtAction.SupportsIncrementalProgress)
                {
                    return ProgressDisplayMode.MAIN_ONLY;
                }
            }
            return ProgressDisplayMode.MAIN_DETAIL;
        }

        [Conditional("DEBUG")]
        [ExcludeFromCodeCoverage]
        void SlowMotion(int waitMillis)
        {
            if (m_slowMotion)
            {
                Thread.Sleep(waitMillis);
            }
        }

        /// <summary>
        /// Cancelling needs both the status group's enabled flag and its AllowCancel flag.
        /// </summary>
        bool AllowCancel { get => StatusDef.Enabled && StatusDef.AllowCancel; }

        /// <summary>
        /// Releases the display without calling CloseDialog, so its cancel flag is not copied into
        /// the cached field.
        /// </summary>
        public void Dispose()
        {
            if (m_progressDisplayManager != null)
            {
                m_progressDisplayManager.Dispose();
                m_progressDisplayManager = null;
            }
        }

    }
}
