/*
 * Connects one worksheet event from the metadata (startup, shutdown, activate or deactivate) to an
 * action collection that runs when the sheet raises that event. The constructor subscribes to the
 * matching sheet event unless the event runs only once and the sheet has already recorded it as
 * fired. After a once-only event runs, its Id is recorded on the sheet and the handler is removed,
 * so later raises do nothing.
 */
using System;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.uimetadata;
using oracle.adf.client.windows.common.logging;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
    internal sealed class RTEvent : RTComponent
    {
        RTActionCollection m_actions;
        /// <summary>
        /// True while a handler is attached; it makes UnhookEvent a no-op when nothing was hooked,
        /// including for a cached once-only event.
        /// </summary>
        private bool m_eventIsHooked = false;
        private WorksheetEvent m_worksheetEvent;

        public RTEvent(DIWorksheet diSheet,
                       WorksheetMetadata mdWorksheet,
                       WorksheetEvent mdEvent)
            : base(diSheet, mdWorksheet)
        {
            m_worksheetEvent = mdEvent;
            m_actions = new RTActionCollection(diSheet, mdEvent.ActionSet, this);

            if (!m_worksheetEvent.InvokeOnceOnly || !m_diSheet.IsEventCached(Id))
                HookEvent();
        }

        private void HandleRuntimeWorksheetEvent(object sender, EventArgs e)
        {
            // Handle Event
            InvokeActions();
        }

        public override void Bind()
        {
            m_actions.Bind();
        }

        public override void Terminate()
        {
            UnhookEvent();
        }

        /// <summary>
        /// The event name as text, which is also the key for the sheet's cache of fired once-only
        /// events.
        /// </summary>
        public override string Id
        {
            get { return m_worksheetEvent.Event.ToString(); }
        }

        private void InvokeActions()
        {
            m_actions.Invoke();
            if (m_worksheetEvent.InvokeOnceOnly)
            {
                // Caching the Id keeps a later RTEvent for this sheet from hooking the event
                // again, and unhooking stops this instance.
                m_diSheet.CacheEvent(Id);
                UnhookEvent();
            }
        }

        private void HookEvent()
        {
            switch (m_worksheetEvent.Event)
            {
                case WorksheetEventName.Startup:
                    m_diSheet.StartupEvent += new EventHandler(HandleRuntimeWorksheetEvent);
                    break;
                case WorksheetEventName.Shutdown:
                    m_diSheet.ShutdownEvent += new EventHandler(HandleRuntimeWorksheetEvent);
                    break;
                case WorksheetEventName.Activate:
                    m_diSheet.ActivateEvent += new EventHandler(HandleRuntimeWorksheetEvent);
                    break;
                case WorksheetEventName.Deactivate:
                    m_diSheet.DeactivateEvent += new EventHandler(HandleRuntimeWorksheetEvent);
                    break;
                default:
                    // Any other event name throws, and m_eventIsHooked stays false.
                    throw new ArgumentOutOfRangeException("m_worksheetEvent.Event", m_worksheetEvent.Event,
                                                          String.Empty);
            }
            m_eventIsHooked = true;
        }

        private void UnhookEvent()
        {
            if (!m_eventIsHooked)
                return;

            switch (m_worksheetEvent.Event)
            {
                case WorksheetEventName.Startup:
                    // Removing a new delegate works because delegates compare equal when their
                    // target and method match.
                    m_diSheet.StartupEvent -= new EventHandler(HandleRuntimeWorksheetEvent);
                    break;
                case WorksheetEventName.Shutdown:
                    m_diSheet.ShutdownEvent -= new EventHandler(HandleRuntimeWorksheetEvent);
                    break;
                case WorksheetEventName.Activate:
                    m_diSheet.ActivateEvent -= new EventHandler(HandleRuntimeWorksheetEvent);
                    break;
                case WorksheetEventName.Deactivate:
                    m_diSheet.DeactivateEvent -= new EventHandler(HandleRuntimeWorksheetEvent);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("m_worksheetEvent.Event", m_worksheetEvent.Event,
                                                          String.Empty);
            }
            m_eventIsHooked = false;
        }
    }
}
