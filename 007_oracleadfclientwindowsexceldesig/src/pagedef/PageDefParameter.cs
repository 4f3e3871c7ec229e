/*
 * Parameter binding that keeps the lowercase "value" attribute of its element, in addition to the
 * id and type read by PageDefBinding.
 */
using System.Xml;

namespace oracle.adf.client.windows.excel.designtime.pagedef
{
    /// <summary>
    /// This class represent a Parameter binding
    /// </summary>
    internal sealed class PageDefParameter : PageDefBinding
    {
        /// <summary>
        /// Attribute names are matched case-sensitively, so an attribute spelled Value is not read.
        /// </summary>
        private const string AttributeParameterValue = "value";

        /// <summary>
        /// value of this parameter, read from the 'value' attribute if present
        /// </summary>
        private string m_value;

        /// <summary>
        /// Construtor
        /// <parameters id="setCurrentRowWithKeyValue" ParamNames="customerName" BaseActions="setCurrentRowWithKeyValue" DataControl="ProjectPageDefs" RefPath="ProjectPageDefs.ProcCustomersAssy.setCurrentRowWithKeyValue">
        ///     <parameter id="customerName" Name="customerName" DataControl="ProjectPageDefs" RefreshCondition="${panelCollection.currentMode ne 'create'}">
        ///        <NamedData NDName="customerName" NDType="java.lang.String" NDValue="#{bindings.implicitGroup.controllerContext.currentViewPort.taskFlowContext.savedUrlParameters['WAVE_RAP']}"/>
        ///        <AttrNames>
        ///            <Item Value="customerName"/>
        ///        </AttrNames>
        ///     </parameter>
        /// </parameters>
        /// </summary>
        public PageDefParameter( PageDef pageDef, XmlNode bindingNode )
            : base( pageDef, bindingNode )
        {
        }

        /// <summary>
        /// Value of this parameter
        /// </summary>
        public string Value
        {
            // Empty when the attribute is absent, and null when the base class found no id,
            // because Create then stops early.
            get { return m_value; }
        }

        /// <summary>
        /// Parse the parameter node and read its value
        /// </summary>
        protected override bool Create( XmlNode bindingNode )
        {
            // call base class
            if (!base.Create( bindingNode ))
            {
                // Returning early leaves m_value unset, and the constructor ignores this result.
                return false;
            }
            
            // An absent value attribute is stored as an empty string, so it can be told apart from
            // a parse that stopped early.
            if (bindingNode.Attributes == null || bindingNode.Attributes[AttributeParameterValue] == null)
            {
                m_value = string.Empty;
            }
            else
            {
                m_value = bindingNode.Attributes[AttributeParameterValue].Value;
            }

            return true;
        }
    }
}
