/*
 * Holds one pageDefinitionUsage entry of a .cpx file: the usage ID and the dot-delimited path of
 * its page definition. Instances come only from Create, which throws JdevConfigException for
 * entries lacking a non-empty id or path, so every instance has both values.
 */
using System;
using System.Xml;

namespace oracle.adf.client.windows.excel.designtime.jdev
{
    /// <summary>
    /// This class represents a "pageDefinitionUsage" element from a .cpx file
    /// For example:
    /// <binding id="CUSTOMER-1" name="{CUSTOMER-1}" engineType="java.ohw.app">
    ///    <pageDefinitionUsages>
    ///        <pageDefinitionUsage id="ProjectPageDefs.ProcCustomersAssy" path="ProcCustomersAssy.Customer.ProjectPageDefs.ProcCustomersAssy"/>
    ///    </pageDefinitionUsages
    /// </binding>
    /// </summary>
    internal sealed class PageDefinitionUsage
    {
        /// <summary>
        /// Name of the Id property, passed to the picker by JdevUtils.PickPageDefinitionUsage.
        /// </summary>
        public const string PropertyName_Id = "Id";
  
        /// <summary>
        /// Private constructor; use Create.
        /// </summary>
        private PageDefinitionUsage()
        {

        }

        /// <summary>
        /// Corresponds to the 'id' attribute of binding in the .cpx file
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Corresponds to the 'path' attribute of binding in the .cpx file.
        /// This is a java path (dot-delimited).
        /// </summary>
        public string Path { get; set; }

        ///<summary>
        ///See object.ToString()
        ///</summary>
        public override string ToString()
        {
            string foo = "id = {0}, path = {1}";
            // Null values print as empty strings, for example "id = , path = x".
            object[] args = new object[] { (Id == null ? string.Empty : Id), (Path == null ? string.Empty : Path) };

            return string.Format( foo, args );
        }

        /// <summary>
        /// Create an instance from a pageDefinitionUsage node.
        /// </summary>
        internal static PageDefinitionUsage Create( XmlNode pageNode )
        {
            PageDefinitionUsage pdu = new PageDefinitionUsage();

            try
            {
                // A missing attribute gives a null XmlAttribute, and a null pageNode or a child
                // node without attributes fails the same way. Those NullReferenceExceptions are
                // caught below and rewrapped with the node's markup.
                pdu.Id = pageNode.Attributes["id"].Value;
                pdu.Path = pageNode.Attributes["path"].Value;
            }
            catch (Exception e)
            {
                string msg = "Invalid PageDefinitionUsage node: " + ((pageNode != null) ? pageNode.OuterXml : "null");
                throw new JdevConfigException( msg, e );
            }

            // An attribute that is present but empty is rejected here.
            if (string.IsNullOrEmpty(pdu.Id) || string.IsNullOrEmpty(pdu.Path))
            {
                throw new JdevConfigException( "Invalid PageDefinitionUsage node: " + pageNode.OuterXml );
            }

            return pdu;
        }
    }
}
