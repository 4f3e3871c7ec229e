/*
 * Holds the type, id, name and metadata hash of one registered client, and serializes them into a
 * namespaced client element for the registry file. The element is built in a throwaway
 * XmlDocument, so a caller must import it into its own document before inserting it.
 * ClientRegistryManager does this and also reuses the client and id tag names in its lookup query.
 */
using System.Xml;

namespace oracle.adf.client.windows.common.clientregistry
{
    /// <summary>
    /// A class that represents the client registration entry.
    /// Concrete classes should implement this base class to express specific client types.
    /// </summary>
    public abstract class ClientRegistryEntry
    {        
        //*** XML Tags
        internal const string XMLElementClient = "client";
        /// <summary>
        /// Written as an attribute of the client element, not as a child.
        /// </summary>
        internal const string XMLElementType = "type";
        /// <summary>
        /// ClientRegistryManager's lookup query matches on this child's text, so the id is the key
        /// that decides whether an entry is replaced or added.
        /// </summary>
        internal const string XMLElementID = "id";
        internal const string XMLElementName = "name";
        internal const string XMLElementMetadata = "metadata";
        /// <summary>
        /// Nested inside the metadata element and holding MetadataHashCode.
        /// </summary>
        internal const string XMLChildElementHashValue = "hashValue";
        //***
        
        /// <summary>
        /// type of client (e.g. excel plugin, project assistant, com assistant etc).
        /// </summary>
        private string m_clientType;

        /// <summary>
        /// client id (typically '&lt;adfbc-path>#&lt;root-appmodule-name>')
        /// </summary>
        private string m_clientId;

        /// <summary>
        /// client name (typically defaults to adfbc-path)
        /// </summary>
        private string m_clientName;

        /// <summary>
        /// hashcode of metadata provided by the client
        /// </summary>
        private string m_metadataHashCode;
        
        public string ClientType
        {
            get
            {
                return m_clientType;
            }
            set
            {
                m_clientType = value;
            }
        }

        public string ClientId
        {
            get
            {
                return m_clientId;
            }
            set
            {
                m_clientId = value;
            }
        }

        public string ClientName
        {
            get
            {
                return m_clientName;
            }
            set
            {
                m_clientName = value;
            }
        }

        public string MetadataHashCode
        {
            get
            {
                return m_metadataHashCode;
            }
            set
            {
                m_metadataHashCode = value;
            }
        }
                       
        /// <summary>
        /// Serializes this object into xml element.
        /// </summary>
        /// <returns>serialized xml element for this class.</returns>
        internal virtual XmlElement GetXmlElement()
        {
            // A private document that only acts as the element factory. Its result belongs to this
            // document until it is imported elsewhere.
            XmlDocument doc = new XmlDocument();
            
            // Every element uses Constants.NamespaceURI, which is why lookups must bind a prefix
            // to that namespace.
            XmlElement clientElem = doc.CreateElement(XMLElementClient, Constants.NamespaceURI);
            
            // Null or empty values are skipped, so the type attribute is simply absent rather than
            // empty.
            if (!string.IsNullOrEmpty(m_clientType))
            {
                clientElem.SetAttribute(XMLElementType, m_clientType);   
            }
            
            // Unlike the other values, the id element is always written, because lookups by id
            // depend on it.
            XmlElement idElem = doc.CreateElement(XMLElementID, Constants.NamespaceURI);
            idElem.InnerText = m_clientId;            
            clientElem.AppendChild(idElem);
            
            if (!string.IsNullOrEmpty(m_clientName))
            {
                XmlElement nameElem = doc.CreateElement(XMLElementName, Constants.NamespaceURI);
                nameElem.InnerText = m_clientName;
                clientElem.AppendChild(nameElem);
            }
                        
            // The metadata wrapper is created only when there is a hash to put in it. An entry
            // without a hash has no metadata element at all.
            if (!string.IsNullOrEmpty(m_metadataHashCode))
            {
                XmlElement metadataElem = doc.CreateElement(XMLElementMetadata, Constants.NamespaceURI);

                XmlElement hashValueElem = doc.CreateElement(XMLChildElementHashValue, Constants.NamespaceURI);
                hashValueElem.InnerText = m_metadataHashCode;
                
                metadataElem.AppendChild(hashValueElem);
                clientElem.AppendChild(metadataElem);
            }

            // The element is never attached to doc's tree, so it can be imported into another
            // document without being detached first.
            return clientElem;
        }
    }
}
