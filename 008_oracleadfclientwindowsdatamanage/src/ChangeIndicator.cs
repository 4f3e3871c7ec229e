/*
 * Holds a change-indicator value for one attribute id within a model node. Setting the value
 * records a SetChangeIndicator pending change, which BindingContainerModelChanges places before
 * the matching attribute change. The indicator writes itself only into request XML for
 * non-metadata content, as an element carrying the attribute id and the value.
 */
using System;
using System.Xml;
using oracle.adf.client.windows.common;

namespace oracle.adf.client.windows.datamanager
{
    /**
     * Class representing change indicator in data model
     */
    internal sealed class ChangeIndicator : StreamAsXml
    {

        private string m_value;

        public ChangeIndicator(StreamAsXml parent) : base(parent)
        {
        }

        internal override string ElementName
        {
            get { return "ChangeIndicator"; }
        }

        protected override bool HasIdAttribute
        {
            get { return true; }
        }
        
        public void SetValue(string attrId, string value)
        {
            // Empty strings are rejected as well as null, both with ArgumentNullException.
            if (string.IsNullOrEmpty(attrId)) throw new ArgumentNullException("attrId");
            if (string.IsNullOrEmpty(value)) throw new ArgumentNullException("value");
            this.IdAttribute = attrId;
            m_value = value;
            // Reports the change under SetChangeIndicator, which places it before any SetAttribute
            // change for the same node.
            NotifyModelChange(ControlBinding.PendingModelChange.SetChangeIndicator);
        }

        internal override bool WriteStartElement(XmlWriter xmlwriter, string contentType, bool isRequest)
        {   // request processing
            // Nothing is written for responses or metadata requests. A false result tells the
            // caller that no element was started.
            if (!isRequest) return false;
            if (contentType.Equals("metadata")) return false;
            // If the base writer declines to start the element, the value is not written either.
            if (!base.WriteStartElement(xmlwriter, contentType, isRequest))
                return false;

            //write the value
            XmlUtils.WriteXmlValue(xmlwriter, m_value);
            return true;
        }
    }
}
