using System;
using System.Xml.Serialization;

namespace oracle.adf.client.windows.excel.runtime.cache
{
    /// <summary>
    /// Class for serializing runtime component properties to files.
    /// </summary>
    /// <remarks>
    /// Each attribute id is serialized as an "Ids" element and each value as a "Values" element.
    /// </remarks>
    [Serializable]
    public class NameValuePairsXml
    {
        /// <summary>
        /// Gets or sets the component attribute ids.
        /// </summary>
        [XmlElement("Ids")]
        public string[] Ids
        {
            get { return m_ids; }
            set { m_ids = value; }
        }

        /// <summary>
        /// Gets or sets the component attribute values.
        /// </summary>
        [XmlElement("Values")]
        public string[] Values
        {
            get { return m_values; }
            set { m_values = value; }
        }

        // attribute ids and values
        private string[] m_ids;
        private string[] m_values;
    }
}
