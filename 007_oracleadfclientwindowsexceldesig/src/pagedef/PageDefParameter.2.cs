/*
 * Represents a page-definition parameter binding that adds no behaviour of its own: both
 * construction and Create defer to PageDefBinding, and Create succeeds exactly when the base
 * Create does.
 */
using System.Xml;


namespace oracle.adf.client.windows.excel.designtime.pagedef
{
    internal sealed class PageDefParameter : PageDefBinding
    {
        public PageDefParameter(oracle.adf.client.windows.excel.designtime.jdev.PageDef pageDef,
                                XmlNode bindingNode)
            : base(pageDef, bindingNode)
        {

        }



        protected override bool Create(XmlNode bindingNode)
        {
            if (!base.Create(bindingNode))
                return false;


            return true;
        }
    }
}
