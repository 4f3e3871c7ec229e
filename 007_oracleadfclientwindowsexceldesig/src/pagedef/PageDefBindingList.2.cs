/*
 * List binding that combines two lists read from one element. One is the items under its valuelist
 * child; the other is the names under attrnames, obtained through an inner
 * PageDefBindingAttributeValues built on the same element.
 */
using System.Collections.Generic;
using System.Xml;
using oracle.adf.client.windows.excel.designtime.jdev;

namespace oracle.adf.client.windows.excel.designtime.pagedef
{
    internal sealed class PageDefBindingList : PageDefBinding
    {
        public PageDefBindingList(PageDef pageDef, XmlNode bindingNode) : base(pageDef, bindingNode)
        {
        }

        #region Properties

        public List<string> List
        {
            get
            {
                return m_list;
            }
        }

        /// <summary>
        /// Returns a new array on each call, so changing it does not affect the inner binding; null
        /// when no attrnames child was found.
        /// </summary>
        public string[] AttrNames
        {
            get
            {
                if (m_avBinding == null || m_avBinding.Items == null)
                {
                    return null;
                }

                return m_avBinding.Items.ToArray();
            }
        }

        #endregion Properties

        #region Initialization

        protected override bool Create(XmlNode bindingNode)
        {
            if (!base.Create(bindingNode))
            {
                return false;
            }

            // Uses PageDef, which the base constructor sets before calling Create, so the inner
            // binding shares the same owner.
            m_avBinding = new PageDefBindingAttributeValues(PageDef, bindingNode);

            if (bindingNode.ChildNodes == null)
            {
                return false;
            }
            foreach (XmlNode node in bindingNode.ChildNodes)
            {
                if (node == null)
                {
                    continue;
                }
                // Only the first valuelist child, matched in any letter case, is read; Create
                // returns false when none is found.
                if (node.LocalName.Equals("valuelist", System.StringComparison.OrdinalIgnoreCase))
                {
                    m_list = CreateItemsList(node);
                    break;
                }
            }
            return m_list != null;
        }

        #endregion Initialization

        #region Fields

        private List<string> m_list;
        private PageDefBindingAttributeValues m_avBinding;

        #endregion Fields
    }
}
