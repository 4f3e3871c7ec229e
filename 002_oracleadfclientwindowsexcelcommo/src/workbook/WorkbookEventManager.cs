/*
 * Routes workbook open, activate, deactivate and close notifications to two kinds of listeners
 * from one shared instance. App-level listeners subscribe to the public events and hear about
 * every workbook. Workbook-level listeners register per workbook and event type, and their
 * delegates are kept in one dictionary per type, keyed by workbook. RaiseWorkbookEvent takes a
 * workbook and a type, looks up both kinds of listener through the two switch helpers, and calls
 * the app-level listeners first, then that workbook's own listeners.
 */
using System;
using System.Collections.Generic;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.excel.om.api;

namespace oracle.adf.client.windows.excel.common.workbook
{
    /// <summary>
    /// Manages workbook events that are raised fro a workbook.
    /// 
    /// Clients can subscribe to events that are specific to a
    /// a particular workbook or to them raised for any workbook. The manager
    /// abstracts the two different types of subscriptions.
    /// </summary>
    public sealed class WorkbookEventManager
    {
        #region singleton_access

        /// <summary>
        /// Written once under s_lock. It is volatile so that a thread reading it without the lock
        /// sees a fully constructed instance.
        /// </summary>
        private static volatile WorkbookEventManager s_instance;
        private static readonly object s_lock = new object();

        /// <summary>
        /// Private, so the Instance property is the only way to obtain a manager.
        /// </summary>
        private WorkbookEventManager()
        {
        }

        /// <summary>
        /// The manager instance.
        /// </summary>
        /// <returns>The instance of the manager.</returns>
        public static WorkbookEventManager Instance
        {
            get
            {
                // This is double-checked creation. The outer check skips the lock once the
                // instance exists. The inner check stops two threads that both saw null from each
                // building an instance.
                if (s_instance == null)
                {
                    lock (s_lock)
                    {
                        if (s_instance == null)
                        {
                            s_instance = new WorkbookEventManager();
                        }
                    }
                }

                return s_instance;
            }
        }

        #endregion // singleton_access

        #region application_level_event_handlers

        /// <summary>
        /// Shared across all workbooks. A workbook must be able to start to receive
        /// these events when it activates and stop when it is deactivated.
        /// </summary>
        public event EventHandler<WorkbookEventArgs> WorkbookActivate;

        /// <summary>
        /// Shared across all workbooks. A workbook must be able to start to receive
        /// these events when it activates and stop when it is deactivated.
        /// </summary>
        public event EventHandler<WorkbookEventArgs> WorkbookDeactivate;

        /// <summary>
        /// Shared across all workbooks. A workbook must be able to start to receive
        /// these events when it activates and stop when it is deactivated.
        /// </summary>
        public event EventHandler<WorkbookEventArgs> WorkbookOpen;

        /// <summary>
        /// Shared across all workbooks. A workbook must be able to start to receive
        /// these events when it activates and stop when it is deactivated.
        /// </summary>
        public event EventHandler<WorkbookEventArgs> WorkbookBeforeClose;

        /// <summary>
        /// Returns the event's multicast delegate as it stands at the moment of the call. This is
        /// null when nobody has subscribed or when the type is not one of the four handled here.
        /// </summary>
        private EventHandler<WorkbookEventArgs> GetAppHandler(WorkbookEventType type)
        {
            switch (type)
            {
                case WorkbookEventType.Activate:
                    return this.WorkbookActivate;
                case WorkbookEventType.Deactivate:
                    return this.WorkbookDeactivate;
                case WorkbookEventType.Open:
                    return this.WorkbookOpen;
                case WorkbookEventType.BeforeClose:
                    return this.WorkbookBeforeClose;
                default:
                    Logger.CommonLogger.LogVerbose("ignoring unknown event type: {0}", type.ToString());
                    return null;
            }
        }

        #endregion // application_level_event_handlers

        #region workbook_level_event_handlers

        /// <summary>
        /// One dictionary per event type. A workbook's list is created by its first
        /// AddWorkbookEventHandler call and is taken out of the dictionary when its last handler is
        /// removed.
        /// </summary>
        private Dictionary<ExcelWorkbook, List<EventHandler<WorkbookEventArgs>>> m_workbookActivateHandlers
            = new Dictionary<ExcelWorkbook, List<EventHandler<WorkbookEventArgs>>>();

        private Dictionary<ExcelWorkbook, List<EventHandler<WorkbookEventArgs>>> m_workbookDeactivateHandlers
            = new Dictionary<ExcelWorkbook, List<EventHandler<WorkbookEventArgs>>>();

        private Dictionary<ExcelWorkbook, List<EventHandler<WorkbookEventArgs>>> m_workbookOpenHandlers
            = new Dictionary<ExcelWorkbook, List<EventHandler<WorkbookEventArgs>>>();

        private Dictionary<ExcelWorkbook, List<EventHandler<WorkbookEventArgs>>> m_workbookBeforeCloseHandlers
            = new Dictionary<ExcelWorkbook, List<EventHandler<WorkbookEventArgs>>>();

        /// <summary>
        /// Adds an event handler for a specific workbook event that will be raised for the wookbook.
        /// </summary>
        /// <param name="workbook">The workbook that these events will be raised for.</param>
        /// <param name="type">The type of the event being handled.</param>
        /// <param name="handler">The handler that will be raised for the event.</param>
        public void AddWorkbookEventHandler(ExcelWorkbook workbook, WorkbookEventType type,
            EventHandler<WorkbookEventArgs> handler)
        {
            var workbookHandlers = GetWorkbookHandlerList(type);
            var strType = type.ToString();

            List<EventHandler<WorkbookEventArgs>> handlers;
            // The first handler for this workbook and type creates the workbook's list.
            if (!workbookHandlers.TryGetValue(workbook, out handlers))
            {
                handlers = new List<EventHandler<WorkbookEventArgs>>();
                workbookHandlers.Add(workbook, handlers);
            }

            // Duplicates are not filtered out. A handler added twice runs twice per raise, and one
            // remove call takes out only one copy.
            handlers.Add(handler);

            Log("Added workbook level handler.", workbook, strType, handler);
        }

        /// <summary>
        /// Removes an event handler for a specific workbook event that will be raised for the wookbook.
        /// </summary>
        /// <param name="workbook">The workbook that these events will be raised for.</param>
        /// <param name="type">The type of the event being handled.</param>
        /// <param name="handler">The event handler that will be raised for the event.</param>
        public void RemoveWorkbookEventHandler(ExcelWorkbook workbook, WorkbookEventType type,
            EventHandler<WorkbookEventArgs> handler)
        {
            if (workbook == null) throw new System.ArgumentNullException("workbook");
            if (handler == null) throw new System.ArgumentNullException("handler");

            var workbookHandlers = GetWorkbookHandlerList(type);
            var strType = type.ToString();
            List<EventHandler<WorkbookEventArgs>> handlers;
            // A workbook that never registered for this type is logged and otherwise ignored; no
            // exception is thrown.
            if (!workbookHandlers.TryGetValue(workbook, out handlers))
            {
                Log("Ignoring attempt to remove handler that is not present.", strType, handler);
                return;
            }

            // List.Remove drops the first delegate equal to this one (same target and method) and
            // returns false when there is none.
            if (handlers.Remove(handler))
            {
                if (handlers.Count == 0)
                {
                    workbookHandlers.Remove(workbook);
                }
                Log("Removed workbook level handler.", strType, handler);
                return;
            }

            Log("Failed to remove workbook level handler.", strType, handler);
        }

        #endregion // workbook_level_event_handlers

        #region event_raising

        /// <summary>
        /// Raises a specific event for a specific workbook.
        /// </summary>
        /// <param name="workbook">The workbook the event is being raised for.</param>
        /// <param name="type">The type of the event being raised.</param>
        public void RaiseWorkbookEvent(ExcelWorkbook workbook, WorkbookEventType type)
        {
            var strType = type.ToString();

            // App-level subscribers always run before workbook-specific ones. Each group runs
            // inside its own SafeEventHandler.Invoke call.
            RaiseAppLevelEvent(workbook, GetAppHandler(type), strType);
            RaiseWorkbookLevelEvent(workbook, GetWorkbookHandlerList(type), strType);
        }

        private void RaiseAppLevelEvent(ExcelWorkbook workbook,
            EventHandler<WorkbookEventArgs> subscriberHandlers, string source)
        {
            SafeEventHandler.Invoke(() =>
            {
                // The delegate was read before this call, so a null here means there were no
                // app-level subscribers when the event was raised.
                if (subscriberHandlers != null)
                {
                    // Invoking the multicast delegate runs every app-level subscriber in
                    // subscription order, and they all share one args object.
                    subscriberHandlers(this, new WorkbookEventArgs(workbook));
                }
            });
        }

        private void RaiseWorkbookLevelEvent(ExcelWorkbook workbook,
            Dictionary<ExcelWorkbook, List<EventHandler<WorkbookEventArgs>>> subscriberDict, string source)
        {
            SafeEventHandler.Invoke(() =>
            {
                List<EventHandler<WorkbookEventArgs>> handlers;
                // A workbook with no registration for this type gets no workbook-level callbacks.
                if (!subscriberDict.TryGetValue(workbook, out handlers))
                {
                    return;
                }

                var args = new WorkbookEventArgs(workbook);
                // Iterates over a snapshot. A handler that adds or removes handlers for this
                // workbook during dispatch would otherwise change the list inside the foreach,
                // which throws InvalidOperationException. Such changes take effect on the next
                // raise.
                var copied = handlers.ToArray();
                foreach (var handler in copied)
                {
                    handler(this, args);
                }
            });
        }

        #endregion // event_raising

        #region private_helpers

        /// <summary>
        /// Reads workbook.Name only when verbose logging is on, then delegates to the overload
        /// below.
        /// </summary>
        private void Log(string message, ExcelWorkbook workbook, string source, EventHandler<WorkbookEventArgs> handler)
        {
            if (Logger.CommonLogger.IsVerbose)
            {
                Log(string.Format("{0} Workbook: {1},", message, workbook.Name), source, handler);
            }
        }

        private void Log(string message, string source, EventHandler<WorkbookEventArgs> handler)
        {
            if (Logger.CommonLogger.IsVerbose)
            {
                // For a static handler, Target is null and formats as empty text.
                Logger.CommonLogger.LogVerbose(
                    "{0} Dict: {1}, Handler: {2}:{3}", message, source, handler.Target, handler.Method);
            }
        }

        /// <summary>
        /// Maps the event type to its per-workbook dictionary. An unrecognised type is logged and
        /// yields null.
        /// </summary>
        private Dictionary<ExcelWorkbook, List<EventHandler<WorkbookEventArgs>>> GetWorkbookHandlerList(WorkbookEventType type)
        {
            switch (type)
            {
                case WorkbookEventType.Activate:
                    return this.m_workbookActivateHandlers;
                case WorkbookEventType.Deactivate:
                    return this.m_workbookDeactivateHandlers;
                case WorkbookEventType.Open:
                    return this.m_workbookOpenHandlers;
                case WorkbookEventType.BeforeClose:
                    return this.m_workbookBeforeCloseHandlers;
                default:
                    Logger.CommonLogger.LogVerbose("ignoring unknown event type: {0}", type.ToString());
                    return null;
            }
        }

        #endregion // private_helpers    
    }
}
