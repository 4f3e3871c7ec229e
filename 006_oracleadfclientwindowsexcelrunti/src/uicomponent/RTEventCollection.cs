/*
 * Builds one RTEvent per event in the worksheet metadata and passes Bind and Terminate to each, in
 * metadata order. When the metadata lists no events, the collection stays empty.
 */
using System.Collections.Generic;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.uimetadata;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
    internal sealed class RTEventCollection : IBindable
    {
        private readonly List<RTEvent> m_events = new List<RTEvent>();

        /// <summary>
        /// Each RTEvent hooks its sheet event while it is constructed, so events are live before
        /// Bind is called.
        /// </summary>
        public RTEventCollection(DIWorksheet diSheet, WorksheetMetadata worksheetMD)
        {
	        WorksheetEvent[] worksheetEvents = worksheetMD.Worksheet.Events;
	        if (worksheetEvents != null)
	        {
	            foreach (WorksheetEvent evt in worksheetEvents)
	            {
	                m_events.Add(new RTEvent(diSheet, worksheetMD, evt));
	            }
	        }
        }

        public void Bind()
        {
	        foreach (RTEvent evt in m_events)
	        {
	            evt.Bind();
	        }
        }

        public void Terminate()
        {
            foreach (RTEvent evt in m_events)
            {
                evt.Terminate();
            }
        }

        public List<RTEvent> Items
        {
            get { return m_events; }
        }
    }
}
