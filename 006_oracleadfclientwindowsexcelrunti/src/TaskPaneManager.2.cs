/*
 * Keeps the custom task panes for one workbook, grouped by RuntimeWorksheet and then by pane id,
 * and shows or hides them as sheets and the workbook gain or lose focus. Each entry is a
 * TaskPaneState that owns an Office task pane together with its browser control. The constructor
 * subscribes to workbook Activate and Deactivate, and Terminate removes those handlers and forgets
 * every entry. Worksheet activation, deactivation and shutdown are passed in by callers. Entries
 * whose pane is no longer alive are pruned lazily, by GetTaskPane and by ShowHideAllCTPs, rather
 * than at the moment they die.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.workbook;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.worksheet;
using Application = oracle.adf.client.windows.excel.om.api.ExcelApplication;

namespace oracle.adf.client.windows.excel.runtime
{
    public sealed class TaskPaneManager
    {
        /// <summary>
        /// The workbook is read from the controller once and kept, so Terminate removes the
        /// handlers from the same workbook they were added to.
        /// </summary>
        internal TaskPaneManager(ExcelController controller)
        {
            Controller = controller;
            m_workbook = Controller.Workbook;

            WorkbookEventManager.Instance.AddWorkbookEventHandler(m_workbook,
                WorkbookEventType.Activate,
                HandleWorkbookActivate);

            WorkbookEventManager.Instance.AddWorkbookEventHandler(m_workbook,
                WorkbookEventType.Deactivate,
                HandleWorkbookDeactivate);
        }

        /// <summary>
        /// Works from the application's active ExcelWorksheet rather than a RuntimeWorksheet, so it
        /// uses the linear-scan overload. It returns false when there is no active sheet, when the
        /// sheet was never tracked, or when the Status Viewer entry exists but is dead. It does not
        /// prune that dead entry.
        /// </summary>
        internal bool IsStatusViewerTaskPaneOpen()
        {
            ExcelWorksheet worksheet = m_workbook.ActiveSheet;

            if (worksheet is null)
            {
                return false;
            }

            Dictionary<string, TaskPaneState> taskPanes = GetWorksheetTaskPanes(worksheet);

            if (taskPanes is null)
            {
                return false;
            }

            return taskPanes.TryGetValue(StatusViewerTaskPane.Id, out TaskPaneState result) && result.IsAlive;
        }

        /// <summary>
        /// Reuses a live pane with the same id and only registers a new one when none exists.
        /// Navigate shows the pane only when its browser supports navigation.
        /// </summary>
        internal void RegisterAndShowWebBrowserTaskPane(RuntimeWorksheet worksheet, string id, string title,
            string url)
        {
            TaskPaneState taskPane = GetTaskPane(worksheet, id);

            if (taskPane is null)
            {
                taskPane = RegisterWebBrowserTaskPane(worksheet, id, title);
            }

            taskPane.Navigate(url);
        }

        /// <summary>
        /// The lookup or creation runs inside InvokeWithWorksheetActive, so selecting the error
        /// cell and creating the pane happen while that sheet is active. A Status Viewer that
        /// already exists is refreshed through UpdateErrors instead of being recreated.
        /// </summary>
        internal void SetError(RuntimeWorksheet rtWorksheet, ExcelRange errorLocation = null)
        {
            TaskPaneState taskPane = null;
            ExcelWorksheet worksheet = rtWorksheet.Worksheet;
            worksheet.InvokeWithWorksheetActive(
            () =>
            {
                errorLocation?.Select();

                taskPane = GetTaskPane(rtWorksheet, StatusViewerTaskPane.Id);

                if (taskPane is null)
                {
                    taskPane = RegisterStatusViewerTaskPane(rtWorksheet);
                }
                else
                {
                    (taskPane.BrowserTaskPane as StatusViewerTaskPane).UpdateErrors();
                }
            });

            // The pane is shown, and listeners are notified, only if the sheet is still the
            // application's active sheet after the call returns. An error on a background sheet
            // therefore leaves its pane hidden until ProcessWorksheetActivation shows it.
            if (ReferenceEquals(worksheet, worksheet.Application.ActiveSheet))
            {
                taskPane.Show();
                RaiseStatusViewerChangedEvent();
            }
        }

        /// <summary>
        /// Closing a live Status Viewer only shuts it down. The dead entry stays in the dictionary
        /// until the next GetTaskPane call removes it.
        /// </summary>
        internal void ToggleStatusViewer(RuntimeWorksheet worksheet)
        {
            TaskPaneState taskPane = GetTaskPane(worksheet, StatusViewerTaskPane.Id);

            if (taskPane is null)
            {
                taskPane = RegisterStatusViewerTaskPane(worksheet);
                taskPane.Show();
            }
            else
            {
                taskPane.Shutdown();
            }
        }

        /// <summary>
        /// The RuntimeWorksheet overload creates an empty entry for a sheet it has not seen, so
        /// this never meets a null dictionary. Show does nothing on dead panes.
        /// </summary>
        internal void ProcessWorksheetActivation(RuntimeWorksheet worksheet)
        {
            foreach (TaskPaneState taskPane in GetWorksheetTaskPanes(worksheet).Values)
            {
                taskPane.Show();
            }
        }

        internal void HandleWorksheetDeactivate(RuntimeWorksheet worksheet)
        {
            foreach (TaskPaneState taskPane in GetWorksheetTaskPanes(worksheet).Values)
            {
                taskPane.Hide();
            }
        }

        // NOTE: Called when worksheet is closing
        internal void HandleWorksheetShutdown(RuntimeWorksheet worksheet)
        {
            // Passing true shuts the Status Viewer down as well, and the sheet's whole entry is
            // then dropped from the map.
            ShutdownAllCTPs(GetWorksheetTaskPanes(worksheet), true);
            _ = m_taskPaneStates.Remove(worksheet);
        }

        internal void Terminate()
        {
            WorkbookEventManager.Instance.RemoveWorkbookEventHandler(m_workbook,
                WorkbookEventType.Activate,
                HandleWorkbookActivate);

            WorkbookEventManager.Instance.RemoveWorkbookEventHandler(m_workbook,
                WorkbookEventType.Deactivate,
                HandleWorkbookDeactivate);

            // Only forgets the entries. Panes are shut down per sheet by HandleWorksheetShutdown.
            m_taskPaneStates.Clear();
        }

        internal StatusViewerTaskPane GetStatusViewer(RuntimeWorksheet worksheet)
        {
            TaskPaneState taskPane = GetTaskPane(worksheet, StatusViewerTaskPane.Id);

            return taskPane is null ? null : taskPane.BrowserTaskPane as StatusViewerTaskPane;
        }

        /// <summary>
        /// The reference check tells a browser control whether it is still the one registered under
        /// that id. It turns false once the pane is shut down or replaced by a new registration.
        /// </summary>
        internal bool IsTaskPaneAlive(RuntimeWorksheet worksheet, string id, BrowserTaskPane browserTaskPane)
        {
            TaskPaneState taskPane = GetTaskPane(worksheet, id);

            return taskPane is not null && taskPane.IsAlive && ReferenceEquals(taskPane.BrowserTaskPane, browserTaskPane);
        }

        /// <summary>
        /// Creates and stores an empty dictionary on a miss, so callers can add to the result
        /// directly.
        /// </summary>
        private Dictionary<string, TaskPaneState> GetWorksheetTaskPanes(RuntimeWorksheet worksheet)
        {
            if (!m_taskPaneStates.TryGetValue(worksheet, out Dictionary<string, TaskPaneState> worksheetTaskPanes))
            {
                worksheetTaskPanes = new Dictionary<string, TaskPaneState>();
                m_taskPaneStates.Add(worksheet, worksheetTaskPanes);
            }

            return worksheetTaskPanes;
        }

        /// <summary>
        /// Matches by the underlying ExcelWorksheet's Equals and returns null on a miss without
        /// creating anything, because these callers only hold an ExcelWorksheet.
        /// </summary>
        private Dictionary<string, TaskPaneState> GetWorksheetTaskPanes(ExcelWorksheet worksheet)
        {
            foreach (KeyValuePair<RuntimeWorksheet, Dictionary<string, TaskPaneState>> kvp in m_taskPaneStates)
            {
                if (kvp.Key.Worksheet.Equals(worksheet))
                {
                    return kvp.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// A dead entry is removed here, so a later Add with the same id cannot hit a duplicate
        /// key. Example: after the user closes pane "x", the next lookup of "x" removes it and
        /// returns null, and the caller then registers a fresh pane.
        /// </summary>
        private TaskPaneState GetTaskPane(RuntimeWorksheet worksheet, string id)
        {
            Dictionary<string, TaskPaneState> taskPanes = GetWorksheetTaskPanes(worksheet);

            if (taskPanes.TryGetValue(id, out TaskPaneState result))
            {
                if (result.IsAlive)
                {
                    return result;
                }

                _ = taskPanes.Remove(id);
            }

            return null;
        }

        private TaskPaneState RegisterWebBrowserTaskPane(RuntimeWorksheet worksheet, string id,
            string title)
        {
            Dictionary<string, TaskPaneState> taskPanes = GetWorksheetTaskPanes(worksheet);
            // Every other pane on the sheet is shut down first, except the Status Viewer. After
            // registration the sheet holds this pane plus at most the Status Viewer.
            ShutdownAllCTPs(taskPanes, false);

            Controller.EnsureWebBrowser();

            BrowserTaskPane browserTaskPane = new WebView2TaskPane(worksheet, id);

            Logger.CommonLogger.LogVerbose("Using WebView2-based browser control for task pane: {0}", title);


            // The id is set on the browser pane explicitly, in addition to being passed to its
            // constructor.
            browserTaskPane.TaskPaneId = id;

            TaskPaneState taskPaneState = new TaskPaneState(this, title, browserTaskPane);

            taskPanes.Add(id, taskPaneState);
            return taskPaneState;
        }

        /// <summary>
        /// Unlike web browser registration, this leaves other panes open. Callers reach it only
        /// after GetTaskPane returned null, so the Add cannot meet a live Status Viewer entry.
        /// </summary>
        private TaskPaneState RegisterStatusViewerTaskPane(RuntimeWorksheet worksheet)
        {
            Dictionary<string, TaskPaneState> taskPanes = GetWorksheetTaskPanes(worksheet);

            Controller.EnsureWebBrowser();

            Logger.CommonLogger.LogVerbose("Using WebView2-based browser control for Status Viewer");

            BrowserTaskPane browserTaskPane = new WebView2StatusViewer(worksheet);

            browserTaskPane.TaskPaneId = StatusViewerTaskPane.Id;

            TaskPaneState taskPaneState = new TaskPaneState(this, StatusViewerTaskPane.Title, browserTaskPane);

            taskPanes.Add(StatusViewerTaskPane.Id, taskPaneState);
            return taskPaneState;
        }

        internal event EventHandler StatusViewerChangedEvent;

        internal void RaiseStatusViewerChangedEvent()
        {
            StatusViewerChangedEvent?.Invoke(this, EventArgs.Empty);
        }

        #region Private Members

        private void HandleWorkbookActivate(object sender, WorkbookEventArgs e)
        {
            // The sheet comes from the event's workbook, and the linear-scan overload returns null
            // for sheets that were never tracked.
            ShowHideAllCTPs(e.Workbook.ActiveSheet, true);
        }

        private void HandleWorkbookDeactivate(object sender, WorkbookEventArgs e)
        {
            ShowHideAllCTPs(e.Workbook.ActiveSheet, false);
        }

        /// <summary>
        /// A null worksheet means the active sheet is not a worksheet, and the method only logs it.
        /// </summary>
        private void ShowHideAllCTPs(ExcelWorksheet worksheet, bool show)
        {
            if (worksheet is not null)
            {
                Logger.CommonLogger.LogVerbose("{0} all CTPs for worksheet {1}", show ? "showing" : "hiding",
                    worksheet.Name);

                Dictionary<string, TaskPaneState> wktp = GetWorksheetTaskPanes(worksheet);

                if (wktp is null || wktp.Count == 0)
                {
                    Logger.CommonLogger.LogVerbose("did not find any task panes -- possibly a non-integrated worksheet");
                    return;
                }

                // Dead ids are only collected during the loop. Removing them inside the foreach
                // would invalidate the dictionary enumerator.
                List<string> shutDownCTPs = null;

                foreach (KeyValuePair<string, TaskPaneState> taskPaneEntry in wktp)
                {
                    TaskPaneState taskPaneState = taskPaneEntry.Value;

                    if (taskPaneState.IsAlive)
                    {
                        if (show)
                        {
                            taskPaneState.Show();
                        }
                        else
                        {
                            taskPaneState.Hide();
                        }
                    }
                    else
                    {
                        if (shutDownCTPs is null)
                        {
                            shutDownCTPs = new List<string>();
                        }

                        shutDownCTPs.Add(taskPaneEntry.Key);
                    }
                }

                // NOTE: because the state can be recursively changed through activation events
                if (shutDownCTPs is not null)
                {
                    foreach (string shutDownCTPId in shutDownCTPs)
                    {
                        _ = wktp.Remove(shutDownCTPId);
                    }
                }
            }
            else
            {
                Logger.CommonLogger.LogVerbose("Active sheet is not a worksheet, type");
            }
        }

        /// <summary>
        /// The keys are copied into a list so entries can be removed while looping. Example: keys
        /// {Status Viewer id, "help"} with shutDownStatusViewer false shut down and remove only
        /// "help".
        /// </summary>
        private static void ShutdownAllCTPs(Dictionary<string, TaskPaneState> taskPanes, bool shutDownStatusViewer)
        {
            if (taskPanes.Count > 0)
            {
                foreach (string key in new List<string>(taskPanes.Keys))
                {
                    if (shutDownStatusViewer || !key.Equals(StatusViewerTaskPane.Id))
                    {
                        taskPanes[key].Shutdown();
                        _ = taskPanes.Remove(key);
                    }
                }
            }
        }

        #endregion

        #region Implementation Members

        #region TaskPaneState

        /// <summary>
        /// Wraps one Office task pane and its browser control. Once Shutdown sets IsAlive to false,
        /// Show, Hide, Navigate and Shutdown do nothing, and BrowserTaskPane returns null.
        /// </summary>
        internal sealed class TaskPaneState : IDisposable
        {
            internal TaskPaneState(TaskPaneManager taskPaneManager, string title,
                BrowserTaskPane browserTaskPane)
            {
                m_taskPaneManager = taskPaneManager;

                // A null or empty title becomes a single space before it is passed to
                // TaskPanes.Add.
                Title = string.IsNullOrEmpty(title) ? " " : title;
                m_browserTaskPane = browserTaskPane;

                // The Office pane is created as soon as the state object is constructed.
                // VisibleChanged is hooked so that a user closing the pane can be detected.
                m_taskPane = Application.Instance.TaskPanes.Add(m_browserTaskPane, Title);
                m_taskPane.VisibleChanged += HandleVisibleChanged;

                m_isAlive = true;
            }

            internal bool IsAlive => m_isAlive;

            internal BrowserTaskPane BrowserTaskPane => !IsAlive ? null : m_browserTaskPane;

            internal void Show()
            {
                if (!IsAlive)
                {
                    return;
                }

                SetVisible(true);
            }

            internal void Hide()
            {
                if (!IsAlive)
                {
                    return;
                }

                SetVisible(false);
            }

            /// <summary>
            /// Shutdown can be called more than once, because later calls return at the IsAlive
            /// check. The finally block marks the pane dead and clears both references even when
            /// disposal throws. Only ObjectDisposedException is swallowed; any other exception
            /// still propagates.
            /// </summary>
            internal void Shutdown()
            {
                if (!IsAlive)
                {
                    return;
                }

                try
                {
                    // The handler is removed first, so removing and disposing the pane cannot call
                    // back into ProcessVisibleChanged.
                    m_taskPane.VisibleChanged -= HandleVisibleChanged;
                    m_browserTaskPane.UnhookEvents();

                    Application.Instance.TaskPanes.Remove(m_taskPane);
                    m_taskPane.Dispose();
                    m_browserTaskPane.Dispose();
                }
                catch (ObjectDisposedException)
                {
                    // expected if shutting down a non-shared BrowserTaskPane
                }
                finally
                {
                    m_taskPane = null;
                    m_browserTaskPane = null;
                    m_isAlive = false;
                }
            }

            /// <summary>
            /// Dead panes ignore the call. A browser without navigation support is logged and stays
            /// hidden instead of being shown.
            /// </summary>
            internal void Navigate(string url)
            {
                if (!IsAlive)
                {
                    return;
                }

                if (m_browserTaskPane.SupportsNavigation)
                {
                    m_browserTaskPane.NavigateToUrl(url);
                    Show();
                }
                else
                {
                    Logger.CommonLogger.LogVerbose(
                        "Got unexpected type that does not support navigation in Navigate: {0}",
                        m_browserTaskPane.GetType().Name);
                }
            }

            private void HandleVisibleChanged(object sender, EventArgs e)
            {
                SafeEventHandler.Invoke(() => ProcessVisibleChanged(sender));
            }

            /// <summary>
            /// The m_inSetVisible guard separates Show and Hide made by this code from a change
            /// coming from Office. Only a change to hidden that arrives from outside leads to
            /// Shutdown.
            /// </summary>
            private void ProcessVisibleChanged(object sender)
            {
                if (m_inSetVisible)
                {
                    // if we're in setting visible, don't alter state
                    return;
                }

                OfficeTaskPane officeTaskPane = sender as OfficeTaskPane;

                if (officeTaskPane.Visible)
                {
                    Logger.CommonLogger.LogVerbose("Unexpected condition Visible=true: {0}", sender.GetType().Name);
                    return;
                }

                // NOTE: if closing the Status Viewer via the tiny-X at the top,
                // need to raise the changed event to update the ribbon
                bool isStatusViewer = m_browserTaskPane is StatusViewerTaskPane;

                // Dispose of this CTP because after the user closes the CTP the underlying window is supposed
                // to be disposed.
                Shutdown();

                // The Status Viewer check was read before Shutdown because Shutdown sets
                // m_browserTaskPane to null.
                if (isStatusViewer)
                {
                    m_taskPaneManager.RaiseStatusViewerChangedEvent();
                }
            }

            /// <summary>
            /// The flag covers the assignment, so a VisibleChanged raised during it is ignored by
            /// ProcessVisibleChanged.
            /// </summary>
            private void SetVisible(bool isVisible)
            {
                m_inSetVisible = true;
                m_taskPane.Visible = isVisible;
                m_inSetVisible = false;
            }

            private string Title { get; set; }

            #region IDisposable Members

            /// <summary>
            /// Disposes only the browser control. Removing the Office pane and clearing IsAlive are
            /// done only by Shutdown.
            /// </summary>
            public void Dispose()
            {
                m_browserTaskPane?.Dispose();
            }

            #endregion

            private OfficeTaskPane m_taskPane;
            private TaskPaneManager m_taskPaneManager;
            private BrowserTaskPane m_browserTaskPane;
            private bool m_isAlive;
            private bool m_inSetVisible;
        }

        #endregion

        #endregion

        /// <summary>
        /// The outer key is the runtime worksheet and the inner key is the pane id. Entries leave
        /// the map through GetTaskPane pruning, ShutdownAllCTPs, ShowHideAllCTPs,
        /// HandleWorksheetShutdown or Terminate.
        /// </summary>
        private readonly Dictionary<RuntimeWorksheet, Dictionary<string, TaskPaneState>> m_taskPaneStates =
            new Dictionary<RuntimeWorksheet, Dictionary<string, TaskPaneState>>();

        private ExcelWorkbook m_workbook;
        private ExcelController Controller;
    }
}
