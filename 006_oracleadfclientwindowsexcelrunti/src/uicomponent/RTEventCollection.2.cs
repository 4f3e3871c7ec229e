/*
 * Builds one RTEvent for each event in the worksheet definition and forwards Bind, Terminate,
 * Enable and Disable to each of them in definition order. A null Events array yields an empty
 * list, so every forwarding call does nothing. It also reports whether any Startup or Activate
 * event has non-blocking actions configured; that answer is computed on the first read and
 * returned from stored fields afterwards.
 */
using System.Collections.Generic;

namespace oracle.adf.client.windows.excel.runtime.uicomponent {
    /// <summary>
    /// Represents a logical collection of RTEvents, which are a container for grouping logically related
    ///  actions and associating them with the lifecycle event to which they should be applied.
    /// </summary>
    internal sealed class RTEventCollection : IBindable, IDisableable {

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="runtimeWorksheet">Containing RuntimeWorksheet object for this collection.</param>
        internal RTEventCollection(worksheet.RuntimeWorksheet runtimeWorksheet) {
            // Add our collection of RTEvent objects
            common.compdef.WorksheetEvent[] events = runtimeWorksheet.WorksheetDef.Events;
            // A definition with no events leaves the list empty rather than failing.
            if (events != null) {
                foreach (common.compdef.WorksheetEvent mdEvent in events) {
                    // Each RTEvent hooks itself in its constructor, so the events are live once
                    // this constructor returns, before Bind is called.
                    m_events.Add(new RTEvent(runtimeWorksheet, mdEvent));
                }
            }
        }

        /// <see cref="IBindable.Bind"/>
        public void Bind() {
            foreach (RTEvent evt in Items ) {
                evt.Bind();
            }
        }

        /// <see cref="IBindable.Terminate"/>
        internal void Terminate() {
            foreach (RTEvent evt in Items) {
                evt.Terminate();
            }
        }
        #region private members

        /// <summary>
        /// Collection of RTEvent objects kept by this runtime worksheet.
        /// </summary>
        private List<RTEvent> Items {
            get { return m_events; }
        }
        #endregion

        #region IDisableable Members

        /// <see cref="IDisableable.Enable()"/>
        public void Enable() {
            foreach (RTEvent evt in Items) {
                evt.Enable();
            }
        }

        /// <see cref="IDisableable.Disable(DisablementMode)"/>
        public void Disable(DisablementMode disableMode) {
            foreach (RTEvent evt in Items) {
                evt.Disable(disableMode);
            }
        }

        #endregion

        #region private data members
        private List<RTEvent> m_events = new System.Collections.Generic.List<RTEvent>();
        #endregion
        internal bool HasNonBlockingInitEvent {
            get {
                // Nothing shown clears the flag, so the scan runs at most once per collection.
                if (!m_hasNonBlockingInitEventSet) {
                    SetHasNonBlockingInitEvent();
                }
                return m_hasNonBlockingInitEvent;
            }
        }
        private void SetHasNonBlockingInitEvent() {
            // reset the state when calculating the value just in case the UI has been refreshed & we
            // are transitioning between blocking and non-blocking operation for init events
            m_hasNonBlockingInitEventSet = true;
            // Stays false when no event qualifies, including when the collection is empty.
            m_hasNonBlockingInitEvent = false;
            // only one non-blocking init event is permissible
            foreach (RTEvent evt in Items) {
                // The scan stops at the first qualifying event, so later events are not asked or
                // logged.
                if (evt.IsNonBlockingInitEvent()) {
                    m_hasNonBlockingInitEvent = true;
                    return;
                }
            }
        }
        
        private bool m_hasNonBlockingInitEvent;
        private bool m_hasNonBlockingInitEventSet;
    } // class RTEventCollection
} // namespace
