/*
 * Tree binding that reads each nodeDefinition child into a TreeNodeDefinition, which holds its
 * DefName and the Value of every Item under its AttrNames element. Unexpected elements are logged
 * at verbose level and skipped instead of failing the parse, while Accessors elements are skipped
 * silently. The nested types read attributes through GetXmlAttribute, which substitutes a default
 * when a node, its attributes or the attribute itself is absent.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.excel.designtime.jdev;

namespace oracle.adf.client.windows.excel.designtime.pagedef
{
    internal sealed class PageDefBindingTree : PageDefBinding
    {
        internal PageDefBindingTree(PageDef pageDef, XmlNode bindingNode) : base(pageDef, bindingNode)
        {
        }

        #region Properties

        internal List<TreeNodeDefinition> NodeDefinitions
        {
            get
            {
                return m_nodeDefinitions;
            }
        }

        #endregion Properties

        #region Initialization

        /// <summary>
        /// Returns true whenever the base fields are present, even when no nodeDefinition children
        /// exist and the list is empty.
        /// </summary>
        protected override bool Create(XmlNode bindingNode)
        {
            if (!base.Create(bindingNode))
            {
                return false;
            }
            m_nodeDefinitions = CreateTreeNodesList(bindingNode);
            return true;
        }

        private static List<TreeNodeDefinition> CreateTreeNodesList(XmlNode treeNode)
        {
            var ndList = new List<TreeNodeDefinition>();
            if (treeNode.ChildNodes == null)
            {
                return ndList;
            }
            foreach (XmlNode xmlNode in treeNode.ChildNodes)
            {
                if (xmlNode == null)
                {
                    continue;
                }
                string localName = xmlNode.LocalName;
                // Element names here are matched ignoring case, while Item children further down
                // must match exactly.
                if (localName.Equals(PageDefElementNodeDefinition, StringComparison.OrdinalIgnoreCase))
                {
                    ndList.Add(new TreeNodeDefinition(xmlNode));
                }
                else
                {
                    Logger.CommonLogger.LogVerbose("unexpected xml element encountered - {0}", localName);
                }
            }
            return ndList;
        }

        /// <summary>
        /// One node definition of the tree. Items stays null when the element has no AttrNames
        /// child; if there are several, the last one read replaces the earlier ones.
        /// </summary>
        internal class TreeNodeDefinition
        {
            internal List<TreeNodeAttrNamesItem> Items
            {
                get
                {
                    return m_items;
                }
            }

            internal string DefName
            {
                get
                {
                    return m_defName;
                }
            }

            internal TreeNodeDefinition(XmlNode nodeDefElement)
            {
                // A missing DefName becomes an empty string, not null.
                m_defName = GetXmlAttribute(nodeDefElement, PageDefAttributeDefName, string.Empty);
                if (nodeDefElement.ChildNodes == null)
                {
                    return;
                }
                foreach (XmlNode xmlNode in nodeDefElement.ChildNodes)
                {
                    if (xmlNode == null)
                    {
                        continue;
                    }
                    string localName = xmlNode.LocalName;
                    if (localName.Equals(PageDefElementAttrNames, StringComparison.OrdinalIgnoreCase))
                    {
                        m_items = CreateNodeDefItemsList(xmlNode);
                    }
                    else if (!localName.Equals(PageDefElementAccessors, StringComparison.OrdinalIgnoreCase))
                    {
                        Logger.CommonLogger.LogVerbose("unexpected xml element encountered - {0}", localName);
                    }
                }
            }

            /// <summary>
            /// Comment nodes have local names such as #comment, so they land in the logged branch
            /// instead of becoming items.
            /// </summary>
            private static List<TreeNodeAttrNamesItem> CreateNodeDefItemsList(XmlNode attrNamesNode)
            {
                var list = new List<TreeNodeAttrNamesItem>();
                if (attrNamesNode == null || attrNamesNode.ChildNodes == null)
                {
                    return list;
                }
                foreach (XmlNode xmlNode in attrNamesNode.ChildNodes)
                {
                    string localName = xmlNode.LocalName;
                    if (!localName.Equals(PageDefElementItem))
                    {
                        Logger.CommonLogger.LogVerbose("ignoring unexpected xml element: {0}", localName);
                    }
                    else
                    {
                        var item = new TreeNodeAttrNamesItem(xmlNode);
                        list.Add(item);
                    }
                }
                return list;
            }

            private List<TreeNodeAttrNamesItem> m_items;
            private string m_defName;
        }

        /// <summary>
        /// Value is null when the Item has no Value attribute.
        /// </summary>
        internal class TreeNodeAttrNamesItem
        {
            internal TreeNodeAttrNamesItem(XmlNode nodeAttrNamesItem)
            {
                m_value = GetXmlAttribute(nodeAttrNamesItem, PageDefAttributeValue, null);
            }

            internal string Value
            {
                get
                {
                    return m_value;
                }
            }

            private string m_value;
        }

        /// <summary>
        /// Example: an element with DefName="Dept" gives Dept, and one without that attribute gives
        /// defaultValue.
        /// </summary>
        internal static string GetXmlAttribute(XmlNode node, string attribute, string defaultValue)
        {
            XmlAttribute xmlAttribute = GetXmlAttribute(node, attribute);
            if (xmlAttribute == null)
            {
                return defaultValue;
            }
            return xmlAttribute.Value ?? defaultValue;
        }

        /// <summary>
        /// Returns null instead of throwing when the node, its attribute collection or the
        /// attribute name is null; the indexer lookup is case-sensitive.
        /// </summary>
        private static XmlAttribute GetXmlAttribute(XmlNode node, string attribute)
        {
            if (node == null || node.Attributes == null || attribute == null)
            {
                return null;
            }
            XmlAttribute xmlAttribute = node.Attributes[attribute];
            return xmlAttribute;
        }

        #endregion Initialization

        #region Fields

        private List<TreeNodeDefinition> m_nodeDefinitions;

        #endregion Fields

        #region Constants

        private const string PageDefElementNodeDefinition = "nodeDefinition";
        private const string PageDefElementAccessors = "Accessors";

        // AttrNames is the list of bindings (controls) associated with a tree node definition.
        private const string PageDefElementAttrNames = "AttrNames";
        private const string PageDefElementItem = "Item";
        private const string PageDefAttributeDefName = "DefName";
        private const string PageDefAttributeValue = "Value";

        #endregion Constants
    }
}
