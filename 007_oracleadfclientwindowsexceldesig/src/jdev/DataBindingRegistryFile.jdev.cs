/*
 * Parses one registry (.cpx) file: it finds the first pageDefinitionUsages element under the root
 * and turns each of its child nodes into a PageDefinitionUsage. Each usage is handed to the owning
 * DataBindingRegistry through RegisterUsage. LoadPending starts true and is cleared after a load
 * attempt, and LoadSucceeded records whether the usages were read.
 */
using System;

namespace oracle.adf.client.windows.excel.designtime.jdev
{
    using System.Xml;
    using oracle.adf.client.windows.common;
    using common.logging;

    internal sealed class DataBindingRegistryFile
    {
        internal  DataBindingRegistryFile(DataBindingRegistry registry, string path)
        {
            m_registry = registry;
            Path = path;
            LoadPending = true;
        }

        internal string Path { get; private set; }

        internal bool LoadPending { get; private set; }

        internal bool LoadSucceeded { get; private set; }

        /// <summary>
        /// Any exception during parsing or registration is logged and marks the file as failed.
        /// Usages registered before the exception stay in the registry.
        /// </summary>
        internal void Load()
        {
            Logger.CommonLogger.LogVerbose("Loading {0}", Path);
            try
            {
                var xmlDoc = new AdfdiXmlDocument();
                xmlDoc.Load(Path);

                XmlNodeList nodeList = xmlDoc.DocumentElement.ChildNodes;
                XmlNode pduNode = null;
                foreach (XmlNode node in nodeList)
                {
                    // Only the first matching child of the root is used; the name comparison is
                    // exact and case-sensitive.
                    if (node.Name.Equals("pageDefinitionUsages"))
                    {
                        pduNode = node;
                        break;
                    }
                }
                if (pduNode == null)
                {
                    Logger.CommonLogger.LogVerbose("The .cpx file has no 'pageDefinitionUsages' node. File: {0}", Path);
                    this.LoadSucceeded = false;
                    return;
                }

                int pduCount = 0;
                foreach (XmlNode node in pduNode.ChildNodes)
                {
                    if (node == null)
                    {
                        continue;
                    }
                    PageDefinitionUsage pdu = PageDefinitionUsage.Create(node);
                    m_registry.RegisterUsage(pdu);
                    ++pduCount;
                }
                LoadSucceeded = true;

                Logger.CommonLogger.LogVerbose("Finished reading registry file. Page definition usages found: {0}",
                    pduCount);
            }
            catch (Exception ex)
            {
                Logger.CommonLogger.LogVerbose(ex, "Loading failed: {0}", Path);
                LoadSucceeded = false;
            }
            // Clearing the flag after a parse or a caught exception lets FindUsage and
            // LoadRemainingFiles skip this file from then on.
            LoadPending = false;
        }

        #region Private Fields

        private DataBindingRegistry m_registry;

        #endregion Private Fields
    }
}
