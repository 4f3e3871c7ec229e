/*
 * Action binding that keeps the Value attributes listed under its attrnames child, exposing the
 * whole list and its first entry.
 */
using System.Collections.Generic;
using System.Xml;
using oracle.adf.client.windows.excel.designtime.jdev;

namespace oracle.adf.client.windows.excel.designtime.pagedef
{
    internal sealed class PageDefBindingAction : PageDefBinding
    {
        public PageDefBindingAction(PageDef pageDef, XmlNode bindingNode)
            : base(pageDef, bindingNode)
        {
        }

        #region Properties

        public List<string> Items
        {
            get
            {
                return m_items;
            }
        }

        /// <summary>
        /// Null when there was no attrnames child or it held no items.
        /// </summary>
        public string Value
        {
            get
            {
                if (Items == null || Items.Count < 1)
                {
                    return null;
                }
                return Items[0];
            }
        }

        #endregion Properties

        #region Initialization

        /// <summary>
        /// Returns false when the base fields are missing or no attrnames child exists; m_items is
        /// set while the base constructor runs.
        /// </summary>
        protected override bool Create(XmlNode bindingNode)
        {
            if (!base.Create(bindingNode))
            {
                return false;
            }
            m_items = CreateAttrNamesList(bindingNode);
            return m_items != null;
        }

        #endregion Initialization

        #region Fields

        private List<string> m_items;

        #endregion Fields
    }
}
