/*
 * Turns one configured worksheet lifecycle event (Startup, Shutdown, Activate or Deactivate) into
 * a subscription on the RuntimeWorksheet that runs the event's action collection each time it
 * fires. The constructor builds the actions and calls Enable, so the handler is attached before
 * Bind runs, and Bind only binds the actions. Hooking and unhooking are guarded by one flag, so
 * repeated Enable, Disable or Terminate calls never add or remove the handler twice. For once-only
 * events, the first firing records the event name in the workbook cache and unhooks, and Enable
 * checks that cache so the event is not hooked again for the same worksheet.
 */
using System;
using System.Linq;
using oracle.adf.client.windows.common.logging;

namespace oracle.adf.client.windows.excel.runtime.uicomponent {
    /// <summary>
    /// A RTEvent object is the runtime representation of a worksheet event component.
    /// </summary>
    internal sealed class RTEvent : RTComponent {
        #region internal members

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="runtimeWorksheet">Containing RuntimeWorksheet object for this event.</param>
        /// <param name="mdEvent">Event metadata.</param>
        internal RTEvent(worksheet.RuntimeWorksheet runtimeWorksheet, 
            common.compdef.WorksheetEvent mdEvent) : base(runtimeWorksheet) {
            
            // Must be assigned before Enable below, because Enable, HookEvent and Id all read it.
            m_worksheetEvent = mdEvent;
            m_actions = new RTActionCollection(runtimeWorksheet, mdEvent.ActionSet, this);
            // Hooks immediately unless this is a once-only event already recorded in the cache for
            // this worksheet.
            Enable();
        }
        #endregion

        #region private members

        /// <summary>
        /// Called when our event fires.
        /// </summary>
        private void HandleRuntimeWorksheetEvent(object sender, EventArgs e) {
            // Sender and arguments are ignored, so every firing of the hooked worksheet event runs
            // the same action collection.
            InvokeActions();
        }
        #endregion
        #region RTComponent

        /// <summary>
        /// Binds event. See IBindable.Bind.
        /// </summary>
        public override void Bind() {
            // Only the actions need binding, because the event subscription was already made by
            // the constructor's Enable call.
            m_actions.Bind();
        }

        /// <summary>
        /// Unhook event. See IBindable.Terminate.
        /// </summary>
        public override void Terminate() {
            // Does nothing if the handler is not currently attached.
            UnhookEvent();
        }

        /// <summary>
        /// RT identifier
        /// </summary>
        public override string Id {
            get {
                // The enum name also serves as the cache key for once-only events, so Enable and
                // InvokeActions must both use this same string.
                return m_worksheetEvent.Event.ToString();
            }
        }
        #endregion

        #region private members

        /// <summary>
        /// Perform actions. This takes care of cancelation state on the event.
        /// </summary>
        private void InvokeActions() {
            Logger.CommonLogger.LogVerbose("entry");
            
            string eventName = this.Id;
            // For example, Startup with Annotation "Load rows" gives "Startup (Load rows)", which
            // is used only for logging and for the action collection.
            string eventDescription = eventName + " (" + m_worksheetEvent.Annotation + ")";

            Logger.CommonLogger.LogInfo("invoking: {0} actions for event: {1} on worksheet: {2}",
                m_actions.Actions.Count, 
                eventDescription, 
                RuntimeWorksheet.WorksheetName);
            // The actions run before the once-only bookkeeping, so if Invoke throws, nothing is
            // recorded and the event stays hooked.
            m_actions.Invoke(eventDescription);

            // Disable the event any future invocations if configured to be invoked only once
            if (m_worksheetEvent.InvokeOnceOnly) {

                Logger.CommonLogger.LogVerbose(
                    "event: {0} on worksheet: {1} is InvokeOnceOnly, recorded one-time invocation",
                    eventDescription, 
                    RuntimeWorksheet.WorksheetName);
                // Records the bare Id rather than the description, because Enable looks the event
                // up by Id.
                Cache.CacheEvent(RuntimeWorksheet.Worksheet, eventName);
                
                // The cache entry prevents a later Enable from hooking again, and unhooking stops
                // further firings in the current session.
                UnhookEvent();
            }

            Logger.CommonLogger.LogVerbose("exit: {0}", eventDescription);
        }
       
        /// <summary>
        /// Hook the runtime worksheet event this RTEvent represents.
        /// Note this is determined by the associated metadata event name.
        /// </summary>
        private void HookEvent() {
            // Guard against subscribing twice, which would run the actions twice per firing.
            if (m_eventIsHooked) {
                return;
            }

            common.compdef.WorksheetEventName eventName = m_worksheetEvent.Event;
            // Each enum value maps to exactly one RuntimeWorksheet event. A new value needs a case
            // both here and in UnhookEvent; otherwise both methods throw.
            switch (eventName) {
                case common.compdef.WorksheetEventName.Startup:
                    RuntimeWorksheet.StartupEvent += HandleRuntimeWorksheetEvent;
                    break;

                case common.compdef.WorksheetEventName.Shutdown:
                    RuntimeWorksheet.ShutdownEvent += HandleRuntimeWorksheetEvent;
                    break;

                case common.compdef.WorksheetEventName.Activate:
                    RuntimeWorksheet.ActivateEvent += HandleRuntimeWorksheetEvent;
                    break;

                case common.compdef.WorksheetEventName.Deactivate:
                    RuntimeWorksheet.DeactivateEvent += HandleRuntimeWorksheetEvent;
                    break;

                default:
                    throw new NotImplementedException("Unexpected WorksheetEventName:" + m_worksheetEvent.Event.ToString());
            }
            // Set only after a successful subscription, so an unexpected event name leaves the
            // flag false.
            m_eventIsHooked = true;
        }

        /// <summary>
        /// Unhook the runtime worksheet event this RTEvent represents.
        /// Note this is determined by the associated metadata event name.
        /// </summary>
        private void UnhookEvent() {
            // Removing a handler that was never added is skipped, which lets Terminate and Disable
            // be called freely.
            if (!m_eventIsHooked) {
                return;
            }

            common.compdef.WorksheetEventName eventName = m_worksheetEvent.Event;
            switch (eventName) {
                case common.compdef.WorksheetEventName.Startup:
                    this.RuntimeWorksheet.StartupEvent -= this.HandleRuntimeWorksheetEvent;
                    break;

                case common.compdef.WorksheetEventName.Shutdown:
                    this.RuntimeWorksheet.ShutdownEvent -= this.HandleRuntimeWorksheetEvent;
                    break;
                    
                case common.compdef.WorksheetEventName.Activate:
                    this.RuntimeWorksheet.ActivateEvent -= this.HandleRuntimeWorksheetEvent;
                    break;

                case common.compdef.WorksheetEventName.Deactivate:
                    this.RuntimeWorksheet.DeactivateEvent -= this.HandleRuntimeWorksheetEvent;
                    break;
                    
                default:
                    throw new NotImplementedException("Unexpected WorksheetEventName:" + m_worksheetEvent.Event.ToString());
            }
            // Allows a later Enable to hook again.
            m_eventIsHooked = false;
        }

        /// <summary>
        /// Gets the workbook cache.
        /// </summary>
        /// <value>
        /// The cache.
        /// </value>
        private cache.WorkbookCache Cache{
		    get { 
			    // Entries are keyed by worksheet and event name, so a once-only event recorded for
			    // one worksheet does not affect other worksheets.
			    return this.RuntimeWorksheet.Controller.CacheManager.WorkbookCache; 
		    }
	    }

        /// <see cref="IDisableable.Enable"/>
        public override void Enable() {
            // Ordinary events always reach HookEvent, and because of short-circuiting the cache is
            // only queried for once-only events.
            if (! m_worksheetEvent.InvokeOnceOnly || ! Cache.IsEventCached(RuntimeWorksheet.Worksheet, Id) ) {
                HookEvent();
            }
        }

        /// <see cref="IDisableable.Disable"/>
        public override void Disable(DisablementMode disableMode) {
            // The disablement mode is ignored; every mode simply unhooks.
            UnhookEvent();
        }

        /// <summary>
        /// Returns true if this Event represents a blocking init event that has an associated non-blocking init action configured
        /// </summary>
        internal bool IsNonBlockingInitEvent() {
            // Only Startup and Activate can count as init events; Shutdown, Deactivate and any
            // other value return false.
            switch (m_worksheetEvent.Event) {
                case common.compdef.WorksheetEventName.Startup:
                case common.compdef.WorksheetEventName.Activate:
                    bool isNonBlockingInitEvent = m_actions.IsNonBlockingConfigured;
                    if (isNonBlockingInitEvent) {
                        Logger.CommonLogger.LogVerbose("non-blocking worksheet init event: {0} configured for: {1}",
                            Id, RuntimeWorksheet.WorksheetName);
                    }
                    return isNonBlockingInitEvent;
            }
            return false;
        }
        
        #endregion
         
        #region private data
        private RTActionCollection m_actions;  // Actions to perform when event fires.
        private oracle.adf.client.windows.excel.common.compdef.WorksheetEvent m_worksheetEvent;        
        /// <summary>
        /// Starts false; only HookEvent and UnhookEvent change it.
        /// </summary>
        private bool m_eventIsHooked;          // Event hook state.
        #endregion
    } // class RTEvent
} // namespace
