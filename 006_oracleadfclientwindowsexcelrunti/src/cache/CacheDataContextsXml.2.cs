/*
 * Holds the data contexts of the binding container metadata cache XML for XmlSerializer, which
 * writes each array item as its own repeated CacheDataContexts element with no wrapping element.
 */
namespace oracle.adf.client.windows.excel.runtime.cache
{
    using System;
    using System.Xml.Serialization;

    using oracle.adf.client.windows.excel.common;

    /// <summary>
    /// Mapping value object for binding container metadata cache XML information
    /// </summary>
    [Serializable()]
    public class CacheDataContextsXml
    {
        private NameValuePairsXml[] m_dataContexts;


        /// <summary>
        /// XmlSerializer needs this public parameterless constructor to create the object before it
        /// sets the properties.
        /// </summary>
        public CacheDataContextsXml()
        {
        }

        [XmlElement("CacheDataContexts")]
        public NameValuePairsXml[] CacheDataContexts
        {
            get { return m_dataContexts; }
            // Only the array reference is stored, so later changes the caller makes to that
            // array's items show up here.
            set { m_dataContexts = value; }
        }

    };
}
