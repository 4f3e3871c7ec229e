/*
 * Keeps browser side panes for each integrated worksheet of one workbook and shows, hides or
 * removes them as sheets and the workbook gain or lose focus. Panes are held in a dictionary per
 * sheet keyed by pane id; each TaskPaneState wraps an Office pane around a web browser control and
 * marks itself dead once shut down, whether by this code or by the user closing the pane. The
 * workbook activate and deactivate handlers added in the constructor are removed by Terminate.
 * Dead entries are pruned lazily, when a pane is looked up or when all panes of a sheet are shown
 * or hidden.
 */
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.excel.common.workbook;
using oracle.adf.client.windows.excel.om.api;

using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Windows.Forms;

namespace oracle.adf.client.windows.excel.runtime
{
    /// <summary>
    /// Object to keep state of custom task panes.
    /// </summary>
    internal sealed class TaskPaneManager
    {
        private ExcelWorkbook                   m_workbook;
        private OfficeTaskPaneCollection        m_officeTaskPaneCollection;
        /// <summary>
        /// A sheet's map is created on its first lookup through the DIWorksheet overload and
        /// dropped only by HandleWorksheetShutdown or Terminate.
        /// </summary>
        private Dictionary<DIWorksheet, Dictionary<string, TaskPaneState>> m_taskPaneStates
            = new Dictionary<DIWorksheet, Dictionary<string, TaskPaneState>>();

        public TaskPaneManager(ExcelWorkbook workbook, OfficeTaskPaneCollection taskPanes)
        {
            m_workbook = workbook;
            m_officeTaskPaneCollection = taskPanes;

            // Workbook focus changes show or hide the panes of whichever sheet is active at that
            // moment.
            WorkbookEventManager.Instance.AddWorkbookEventHandler(m_workbook, WorkbookEventType.Activate
                    , HandleWorkbookActivate);
            WorkbookEventManager.Instance.AddWorkbookEventHandler(m_workbook, WorkbookEventType.Deactivate
                    , HandleWorkbookDeactivate);
        }

        /// <summary>
        /// Register and show the task pane for the specified url and CTP id.
        /// </summary>
        /// <param name="worksheet"> The containing worksheet.</param>
        /// <param name="id">Id for this custom task pane.</param>
        /// <param name="title">Title for this custom task pane.</param>
        /// <param name="url">Url to navigate to.</param>
        /// <returns>Control representing the task pane.</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Worksheet is validated in GetTaskPane.", Scope="member", Target="oracle.adf.client.windows.excel.runtime.TaskPaneManager.#RegisterAndShowTaskPane(oracle.adf.client.windows.excel.om.api.ExcelWorksheet,System.String,System.String,System.String)")]
        internal void RegisterAndShowTaskPane(DIWorksheet worksheet, string id, string title, string url)
        {
            // A dead pane is pruned by GetTaskPane and treated as missing, so a pane the user
            // closed is created again here.
            TaskPaneState taskPane = GetTaskPane(worksheet, id);
            if (taskPane == null)
            {
                // Registering shuts down every other pane of this sheet first, so a sheet ends up
                // with at most one live pane.
                taskPane = RegisterTaskPane(worksheet, id, title, url);
            }
            // Runs for both new and existing panes; Navigate also makes the pane visible.
            taskPane.Navigate(url);
        }

        /// Show the ctp's for this worksheet.
        internal void ProcessWorksheetActivation(DIWorksheet worksheet)
        {
            // Uses the creating overload, so activating a sheet with no panes leaves an empty map
            // for it.
            Dictionary<string, TaskPaneState> taskPanes = GetWorksheetTaskPanes(worksheet);
            foreach (TaskPaneState taskPane in taskPanes.Values)
            {
                // Show does nothing for dead panes, so entries the user closed stay in the map
                // until a later lookup prunes them.
                taskPane.Show();
            }
        }

        /// Hide ctp's for this worksheet.
        public void HandleWorksheetDeactivate(DIWorksheet worksheet)
        {
            Dictionary<string, TaskPaneState> taskPanes = GetWorksheetTaskPanes(worksheet);
            foreach (TaskPaneState taskPane in taskPanes.Values)
            {
                taskPane.Hide();
            }
        }

        /// Shutdown ctp's for this worksheet.
        public void HandleWorksheetShutdown(DIWorksheet worksheet)
        {
            Dictionary<string, TaskPaneState> taskPanes = GetWorksheetTaskPanes(worksheet);
            // Every pane is shut down before the sheet's map is dropped, so no Office pane
            // outlives its entry.
            ShutdownAllCTPs(taskPanes);
            m_taskPaneStates.Remove(worksheet);
        }

        public void Terminate()
        {
            // Removes the two handlers added in the constructor; only the maps are cleared
            // afterwards, the panes themselves are not shut down here.
            WorkbookEventManager.Instance.RemoveWorkbookEventHandler(m_workbook, WorkbookEventType.Activate, HandleWorkbookActivate);
            WorkbookEventManager.Instance.RemoveWorkbookEventHandler(m_workbook, WorkbookEventType.Deactivate, HandleWorkbookDeactivate);

            m_taskPaneStates.Clear();
        }

        /// <summary>
        /// Gers the dictionary of task panes for this worksheet, by Id.
        /// If the worksheet does not have a dictionary, one is created and added.
        /// </summary>
        /// <param name="worksheet">The worksheet.</param>
        /// <returns>Dictionary of task panes by id.</returns>
        Dictionary<string, TaskPaneState> GetWorksheetTaskPanes(DIWorksheet worksheet)
        {
            Dictionary<string, TaskPaneState> worksheetTaskPanes;
            // Keyed by the DIWorksheet object itself, so lookups depend on that type's equality.
            if (!m_taskPaneStates.TryGetValue(worksheet, out worksheetTaskPanes))
            {
                worksheetTaskPanes = new Dictionary<string, TaskPaneState>();
                m_taskPaneStates.Add(worksheet, worksheetTaskPanes);
            }

            return worksheetTaskPanes;
        }

        /// <summary>
        /// Gers the dictionary of task panes for this worksheet, by Id.
        /// If the worksheet does not have a dictionary, null is returned.
        /// </summary>
        /// <param name="worksheet">The worksheet.</param>
        /// <returns>Dictionary of task panes by id.</returns>
        Dictionary<string, TaskPaneState> GetWorksheetTaskPanes(ExcelWorksheet worksheet)
        {
            // Linear search matching the underlying sheet with Equals, used by the workbook events
            // that only know the raw active sheet; unlike the other overload it never creates a
            // map.
            foreach (KeyValuePair<DIWorksheet, Dictionary<string, TaskPaneState>> wsstate in m_taskPaneStates)
            {
                DIWorksheet diWorksheet = wsstate.Key;
                // find the right worksheet for the managed object
                if (diWorksheet.Worksheet.Equals(worksheet))
                {
                    return wsstate.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the specified TaskPane for this worksheet, null if not found.
        /// </summary>
        /// <param name="worksheet">The worksheet.</param>
        /// <param name="id">The task pane id.</param>
        /// <returns>TaskPaneState if found, else null.</returns>
        TaskPaneState GetTaskPane(DIWorksheet worksheet, string id)
        {
            Dictionary<string, TaskPaneState> taskpanes = GetWorksheetTaskPanes(worksheet);
            TaskPaneState state;
            // Entries that are found but no longer alive are removed and reported as missing.
            if (taskpanes.TryGetValue(id, out state))
            {
                if (state.IsAlive)
                {
                    return state;
                }
                // not alive, remove it from the collection
                taskpanes.Remove(id);
            }
            return null;
        }

        /// <summary>
        /// Registers new managed CTP for the specified containing worksheet, CTP id, and title.
        /// </summary>
        /// <param name="worksheet">Containing worksheet.</param>
        /// <param name="id">Id used to identify the custom task pane.</param>
        /// <param name="title">Title fo the custom task pane.</param>
        /// <param name="url">Url target for the control so it does not have to be set separately.</param>
        /// <returns>TaskPaneState for the added CTP.</returns>
        TaskPaneState RegisterTaskPane(DIWorksheet worksheet, string id, string title, string url)
        {
            Dictionary<string, TaskPaneState> taskpanes = GetWorksheetTaskPanes(worksheet);
            // Shutting down and clearing the existing panes, including ones with other ids, also
            // guarantees that the Add below never meets a duplicate id.
            ShutdownAllCTPs(taskpanes);
            TaskPaneState taskPane = new TaskPaneState(id, title, url, m_officeTaskPaneCollection);
            taskpanes.Add(id, taskPane);
            return taskPane;
        }

        void HandleWorkbookActivate(object sender, WorkbookEventArgs e)
        {
            // The sheet active in the workbook at the time of the event decides which panes are
            // affected; a null sheet is only logged.
            ShowHideAllCTPs(e.Workbook.ActiveSheet, true);
        }

        void HandleWorkbookDeactivate(object sender, WorkbookEventArgs e)
        {
            ShowHideAllCTPs(e.Workbook.ActiveSheet, false);
        }

        void ShowHideAllCTPs(ExcelWorksheet worksheet, bool show)
        {
            if (worksheet != null)
            {
                Logger.CommonLogger.LogVerbose("{0} all CTPs for worksheet {1}",
                        show ? "showing" : "hiding", worksheet.Name);

                Dictionary<string, TaskPaneState> taskpanes = GetWorksheetTaskPanes(worksheet);
                // A sheet with no map, or an empty one, is the normal case for sheets without
                // panes.
                if (taskpanes == null || taskpanes.Count == 0)
                {
                    Logger.CommonLogger.LogVerbose("did not find any task panes -- possibly a non-integrated worksheet");
                    return;
                }

                // collection of disposed taskpanes, these get removed from the collection after the loop is done
                List<string> deadTaskpanes = null;

                // Dead entries are collected and removed after the loop because removing from a
                // dictionary while enumerating it throws InvalidOperationException.
                foreach (KeyValuePair<string, TaskPaneState> kv in taskpanes)
                {
                    TaskPaneState taskPane = kv.Value;
                    // only show and hide non-shutdown ctp's
                    if (taskPane.IsAlive)
                    {
                        if (show)
                        {
                            taskPane.Show();
                        }
                        else
                        {
                            taskPane.Hide();
                        }
                    }
                    else
                    {
                        if (deadTaskpanes == null)
                        {
                            deadTaskpanes = new List<string>();
                        }
                        deadTaskpanes.Add(kv.Key);
                    }
                }

                if (deadTaskpanes != null)
                {
                    // remove the disposed taskpanes from the collection
                    foreach (string deadTaskpane in deadTaskpanes)
                    {
                        taskpanes.Remove(deadTaskpane);
                    }
                }
            }
            else
            {
                Logger.CommonLogger.LogVerbose("Active sheet is not a worksheet, type");
            }
        }

        void ShutdownAllCTPs(Dictionary<string, TaskPaneState> taskPanes)
        {
            // The map is cleared after each pane is shut down, so callers can add new panes to the
            // same dictionary.
            if (taskPanes.Count > 0) 
            {
                foreach (TaskPaneState state in taskPanes.Values)
                {
                    state.Shutdown();
                }
                taskPanes.Clear();
            }
        }

        /// <summary>
        /// Wraps one Office task pane hosting a WebBrowserTaskPane control; once IsAlive is false
        /// the pane and control references are null and every internal method returns without
        /// effect.
        /// </summary>
        internal class TaskPaneState
        {
            string                                  m_id;
            string                                  m_title;
            string                                  m_url;
            OfficeTaskPane                          m_taskPane;
            WebBrowserTaskPane                      m_control;
            OfficeTaskPaneCollection                m_officeTaskPaneCollection;
            bool                                    m_isAlive;
            bool                                    m_inSetVisible;

            internal TaskPaneState(string id, string title, string url, OfficeTaskPaneCollection taskPaneCollection)
            {
                m_id = id;
                // Null or empty titles become a single space, so the collection always receives a
                // non-empty title.
                m_title = string.IsNullOrEmpty(title) ? " " : title;
                m_url = url;
                m_officeTaskPaneCollection = taskPaneCollection;

                m_control = new WebBrowserTaskPane();
                // The pane is created and added to the collection here, so each state owns a live
                // Office pane from construction until Shutdown.
                m_taskPane = m_officeTaskPaneCollection.Add(m_control, m_title);
                // Lets the state learn when the pane is hidden from outside, which
                // ProcessVisibleChanged treats as a shutdown.
                m_taskPane.VisibleChanged += HandleVisibleChanged;

                m_isAlive = true;
            }

            internal string Title
            {
                get { return m_title; }
                set { m_title = value; }
            }

            internal string Url
            {
                get { return m_url; }
                set { m_url = value; }
            }

            internal bool IsAlive
            {
                get { return m_isAlive; }
            }

            internal void Show()
            {
                if (!IsAlive)
                    return;

                SetVisible(true);
            }

            internal void Hide()
            {
                if (!IsAlive)
                    return;

                SetVisible(false);
            }

            internal void Shutdown()
            {
                if (!IsAlive)
                    return;

                // Passes true so the pane is hidden before it is released.
                Shutdown(true);
            }

            internal void Navigate(string url)
            {
                if (!IsAlive)
                    return;

                // The control is read back from the pane rather than taken from m_control.
                WebBrowserTaskPane taskPaneControl = m_taskPane.Control as WebBrowserTaskPane;
                if (taskPaneControl != null)
                {
                    taskPaneControl.NavigateToUrl(url);
                    Show();
                }
                else
                {
                    Logger.CommonLogger.LogVerbose("Got unexpected type in Show: "
                            + taskPaneControl.GetType().Name);
                }
            }

            void HandleVisibleChanged(object sender, EventArgs e)
            {
                oracle.adf.client.windows.common.SafeEventHandler.Invoke(
                        () => ProcessVisibleChanged(sender));
            }

            void ProcessVisibleChanged(object sender)
            {
                // if SetVisible is in progress don't process this message
                if (m_inSetVisible)
                    return;

                OfficeTaskPane taskPane = sender as OfficeTaskPane;
                // A visibility change not made by SetVisible that leaves the pane hidden, such as
                // the user closing it, shuts the pane down without hiding it again; becoming
                // visible is only logged.
                if (taskPane.Visible)
                {
                    Logger.CommonLogger.LogVerbose("Unexpected condition Visible=true: "
                            + sender.GetType().Name);
                    return;
                }

                Shutdown(false);
            }

            void SetVisible(bool isVisible)
            {
                // The flag brackets the assignment so the VisibleChanged event it raises is
                // ignored; without it every Hide would make the pane shut itself down.
                m_inSetVisible = true;
                m_taskPane.Visible = isVisible;
                m_inSetVisible = false;
            }

            /// <summary>
            /// hide is false when the pane is already hidden from outside, so it is not hidden a
            /// second time.
            /// </summary>
            void Shutdown(bool hide)
            {
                try
                {
                    if (hide)
                    {
                        // hide it, so the next activation cycle doesn't hit it
                        Hide();
                    }

                    // deregister the event handler
                    m_taskPane.VisibleChanged -= HandleVisibleChanged;

                    // nuke the task pane
                    m_officeTaskPaneCollection.Remove(m_taskPane);
                    // The handler is detached before the pane is removed and disposed, so removal
                    // cannot re-enter this method through VisibleChanged.
                    m_taskPane.Dispose();
                    // dispose the control
                    m_control.Dispose();
                }
                catch (System.ObjectDisposedException ode)
                {
                    // log an error if the dispose failed
                    Logger.CommonLogger.LogVerbose(ode, "object is: {0}", ode.ObjectName);
                }
                finally
                {
                    // The finally block marks the state dead even when disposal throws, so later
                    // calls become no-ops and lookups prune the entry.
                    m_taskPane = null;
                    m_control = null;
                    m_isAlive = false;
                }
            }
        }
    }
}
