/*
 * Keeps one XML registry file of client entries under the WEB-INF folder of a given directory.
 * UpdateEntry loads the file, or builds an empty in-memory registry if there is none, and imports
 * the entry's element. It then finds an existing client with the same id by XPath, replaces or
 * appends it, and writes the whole document back. The file is created only at that final save. The
 * WEB-INF folder must already exist. The version attribute is written only when a new registry is
 * built, so an existing file keeps its own.
 */
using System;
using System.Text;
using System.IO;
using System.Xml;

using oracle.adf.client.windows.common.logging;

namespace oracle.adf.client.windows.common.clientregistry
{
    public sealed class ClientRegistryManager
    {    
        //*** XML Tags
        const string DefaultPrefix = "adfdi";
        const string WebInfFolder = "WEB-INF";
        const string ClientRegistryFileName = "adfdi-client-registry.xml";
        const string XmlRootElement = "clientRegistry";
        const string XmlAttributeVersion = "version";        
        //***
        
        /// <summary>
        /// Full directory name to where the registry file is located.
        /// </summary>
        private string m_registryDirectory;

        /// <summary>
        /// Full path name of the registry file.
        /// </summary>
        private string m_registryFullPath;

        /// <summary>
        /// Version of this solution.
        /// </summary>
        private string m_solutionVersion;
   
        
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="directory">Full directory path to where this class 
        /// should locate the registry file.</param>
        /// <param name="version">Version of this solution.</param>
        public ClientRegistryManager(string directory, string version)
        {
            // For example, directory C:\app gives C:\app\WEB-INF and
            // C:\app\WEB-INF\adfdi-client-registry.xml.
            m_registryDirectory = directory + Path.DirectorySeparatorChar + WebInfFolder;
            m_registryFullPath = m_registryDirectory + Path.DirectorySeparatorChar + ClientRegistryFileName;
            m_solutionVersion = version;
        }

        /// <summary>
        /// Adds an entry into the registry file.
        /// If an entry with given client id exists, it will be overwritten.
        /// </summary>
        /// <param name="entry">ClientRegistryEntry to add.</param>
        public void UpdateEntry(ClientRegistryEntry entry)
        {
            // Present the registry file in memory as an XML Document.
            XmlDocument doc = GetOrCreateRegistryFile();            
                       
            // Create the xml node for the client-registry-entry we want to update.
            XmlNode node = doc.ImportNode(entry.GetXmlElement(),true);
            
            // Find that node on the document we are about to update.
            XmlNode oldNode = findEntry(doc, entry);

            // Access the root element node on the client registry doc.
            XmlNode docRootElementNode = doc.DocumentElement;
            
            // Update the document with the new information.
            if (oldNode == null)
            {
                // Entry doesn't already exist so we are going to append it.
                Logger.CommonLogger.LogVerbose("Adding entry for client-id: " + entry.ClientId);
                // Appended last under the root, after every existing client.
                docRootElementNode.AppendChild(node);
            }
            else
            {
                // Entry exists so we are going to replace it.
                Logger.CommonLogger.LogVerbose("Replacing entry for client-id: " + entry.ClientId);
                // Replacing keeps the entry in its original position among the clients.
                docRootElementNode.ReplaceChild(node, oldNode);
            }

            // Persist the document to the client registry file.
            SaveRegistry(doc);            
        }

        /// <summary>
        /// Finds the element node in the given doc that corresponds with the entry being searched.
        /// </summary>
        /// <param name="doc">Client Registry Document being searched.</param>        
        /// <param name="entry">ClientRegistryEntry</param>
        /// <returns>xml node for this entry in the given xml document.</returns>
        private XmlNode findEntry(XmlDocument doc, ClientRegistryEntry entry)
        {
            // For id ab, this builds //adfdi:clientRegistry/adfdi:client[adfdi:id='ab']. It
            // matches a registry root anywhere in the document and returns only the first client
            // with that id.
            String xpath = "//" + DefaultPrefix + ':' + XmlRootElement
                                    + '/' + DefaultPrefix + ':' + ClientRegistryEntry.XMLElementClient
                                    + '[' + DefaultPrefix + ':' + ClientRegistryEntry.XMLElementID
                                    + "=" + ToXPathLiteral(entry.ClientId) + "]";

            XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
            // Registry elements live in a namespace, so unprefixed XPath names would match
            // nothing. This prefix is bound only for the query and need not match any prefix in
            // the file.
            nsmgr.AddNamespace(DefaultPrefix, Constants.NamespaceURI);
        
            return doc.SelectSingleNode(xpath, nsmgr);
        }

        /// <summary>
        /// Quotes the given value as an XPath string literal.
        /// </summary>
        private static string ToXPathLiteral(string value)
        {
            // Null becomes an empty literal, so the query matches only a client whose id element
            // is empty.
            if (value == null)
            {
                return "''";
            }
            if (value.IndexOf('\'') < 0)
            {
                return "'" + value + "'";
            }
            // A value with single quotes but no double quotes is wrapped in double quotes instead,
            // so O'Brien becomes "O'Brien".
            if (value.IndexOf('"') < 0)
            {
                return "\"" + value + "\"";
            }
            // A value with both kinds of quote is split at each single quote and rejoined with
            // concat. For example, a'b"c becomes concat('a', "'", 'b"c').
            return "concat('" + value.Replace("'", "', \"'\", '") + "')";
        }
        
        /// <summary>
        /// Verifies the registry file is available. If not, then creates it.
        /// </summary>        
        private XmlDocument GetOrCreateRegistryFile()
        {
            Logger.CommonLogger.LogVerbose("Verifing registry file: " + m_registryFullPath);

            // A missing folder throws a plain Exception, not a specific type, before any file is
            // read or written.
            if (!Directory.Exists(m_registryDirectory)) 
            {
                throw new Exception("Directory does not exist: " + m_registryDirectory);
            }
            
            if (File.Exists(m_registryFullPath))
            {
                Logger.CommonLogger.LogVerbose("Registry file exists: " + m_registryFullPath);

                XmlDocument registryDoc = new XmlDocument();
                // With no resolver, Load fetches no external DTDs or entities referenced by the
                // file.
                registryDoc.XmlResolver = null;
                registryDoc.Load(m_registryFullPath);

                return registryDoc;
            }

            // Builds the empty registry in memory only. Nothing reaches disk until SaveRegistry.
            Logger.CommonLogger.LogVerbose("Creating registry file: " + m_registryFullPath);
            
            StringBuilder sb = new StringBuilder();
            XmlWriter writer = XmlWriter.Create(sb);
            writer.WriteStartDocument();

            writer.WriteStartElement(XmlRootElement, Constants.NamespaceURI);
            writer.WriteStartAttribute(XmlAttributeVersion);
            writer.WriteValue(m_solutionVersion);
            writer.WriteEndAttribute();
            // Writes the root as separate start and end tags, not a self-closing tag.
            writer.WriteFullEndElement();                            
            // Close flushes everything into sb, and must happen before sb.ToString is read.
            writer.Close();

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(sb.ToString());          

            return doc;
        }
        
        /// <summary>
        /// Saves the current contents of the XmlDocument to the Client Registry file.
        /// </summary>
        /// <param name="doc">Xml Document with the contents to save.</param>        
        private void SaveRegistry(XmlDocument doc)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            // UTF-8 with no byte-order mark, and indented output.
            settings.Encoding = new UTF8Encoding(false);
            // Creates or overwrites the registry file with the complete document.
            XmlWriter writer = XmlWriter.Create(m_registryFullPath, settings);
            doc.Save(writer);
            writer.Close();           
        }
    }
}
