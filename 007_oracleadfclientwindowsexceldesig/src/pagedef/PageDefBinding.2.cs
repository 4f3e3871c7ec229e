/*
 * Base class for one binding element in a page definition. It records the owning PageDef, reads
 * the element's id and name, and gives subclasses helpers that read the Value attributes of child
 * list elements. The constructor sets PageDef before calling the virtual Create, so overrides
 * already see PageDef. Fields that overrides set are assigned during the base constructor, before
 * any derived constructor body runs.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using oracle.adf.client.windows.excel.designtime.jdev;
using oracle.adf.client.windows.common.logging;

namespace oracle.adf.client.windows.excel.designtime.pagedef
{
    internal class PageDefBinding
    {
        internal PageDefBinding(PageDef pageDef, XmlNode bindingNode)
        {
            PageDef = pageDef;
            // Create's result is not checked, so an element without an id still yields an object
            // whose Id is null.
            Create(bindingNode);
        }

        #region Properties

        internal string Id { get; private set; }

        internal PageDef PageDef
        {
            get
            {
                return m_pageDef;
            }
            set
            {
                m_pageDef = value;
            }
        }

        internal string Type { get; private set; }

        #endregion Properties

        #region Initialization

        /// <summary>
        /// Only the lowercase id attribute is read, and Type is the element's local name without a
        /// prefix. Returns false when there are no attributes or no id.
        /// </summary>
        protected virtual bool Create(XmlNode bindingNode)
        {
            if (bindingNode.Attributes == null)
            {
                return false;
            }

            //  Id and Type are required.
            if (null == bindingNode.Attributes["id"])
            {
                return false;
            }

            Id = bindingNode.Attributes["id"].Value;
            Type = bindingNode.LocalName;

            return (Id != null) && (Type != null);
        }

        /// <summary>
        /// Returns null when no child named attrnames exists in any letter case. Otherwise it
        /// returns the items of the first such child, which may be an empty list.
        /// </summary>
        protected static List<string> CreateAttrNamesList(XmlNode bindingNode)
        {
            if (bindingNode.ChildNodes == null)
            {
                return null;
            }

            foreach (XmlNode node in bindingNode.ChildNodes)
            {
                if (node == null)
                {
                    continue;
                }
                if (node.LocalName.Equals("attrnames", StringComparison.OrdinalIgnoreCase))
                {
                    return CreateItemsList(node);
                }
            }
            return null;
        }

        /// <summary>
        /// Collects the Value attribute of each child in document order, skipping children without
        /// it. The attribute lookup is case-sensitive, so a lowercase value attribute is not read.
        /// </summary>
        protected static List<string> CreateItemsList(XmlNode listNode)
        {
            if (listNode == null)
            {
                return null;
            }

            var itemsList = new List<string>();
            if (listNode.ChildNodes == null)
            {
                return itemsList;
            }

            foreach (XmlNode childNode in listNode.ChildNodes)
            {
                if (childNode == null)
                {
                    continue;
                }
                if (childNode.Attributes == null)
                {
                    continue;
                }
                if (childNode.Attributes["Value"] == null)
                {
                    continue;
                }
                itemsList.Add(childNode.Attributes["Value"].Value);
            }
            return itemsList;
        }

        #endregion Initialization

        /// <summary>
        /// For Id save on an element named action, this gives save (action).
        /// </summary>
        public override string ToString()
        {
            return String.Format("{0} ({1})", Id, Type);
        }

        #region Private Fields

        private PageDef m_pageDef;

        #endregion Private Fields

        #region Constants

        internal const string PropertyName_Id = "Id";

        #endregion Constants
    }
}
