/*
 * Base representation of one binding element in a page definition file. It keeps the owning
 * PageDef, the element's id attribute, and the element's local name as the type. The constructor
 * calls the virtual Create, so subclasses such as PageDefParameter read extra attributes during
 * construction. The static helpers collect the Value attributes of an AttrNames child for
 * subclasses that need attribute name lists.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common;

namespace oracle.adf.client.windows.excel.designtime.pagedef
{
    /// <summary>
    /// This class represent a Binding element within a page definition file.
    /// </summary>
    internal class PageDefBinding
    {
        /// <summary>
        /// Name of the Id property as a string, for code that refers to the property by name.
        /// </summary>
        public const string PropertyName_Id = "Id";

        private PageDef m_pageDef;
        private string m_id;
        private string m_type;

        public PageDefBinding( PageDef pageDef, XmlNode bindingNode )
        {
            // The owner is assigned before Create so an overriding Create can already use PageDef.
            this.PageDef = pageDef;
            // The result of Create is ignored: a node without an id attribute still produces an
            // object, with Id and Type left null.
            Create( bindingNode );
        }

        /// <summary>
        /// Id of the binding.
        /// For example: <iterator Binds="xxx" RangeSize="-1" DataControl="xxx" id="\u005fLOCALNAME_IDOfBinding\u005fopt" />
        /// This method will return "_LOCALNAME_IDOfBinding_opt".
        /// </summary> 
        /// <returns>String - Id text of a binding</returns>
        public string Id
        {
            get { return m_id; }
            set { m_id = value; }
        }

        /// <summary>
        /// The page definition that owns this binding
        /// </summary>
        public PageDef PageDef
        {
            get { return m_pageDef; }
            set { m_pageDef = value; }
        }

        /// <summary>
        /// Type of the binding.
        /// For example: <iterator Binds="xxx" RangeSize="-1" DataControl="xxx" id="\u005fLOCALNAME_IDOfBinding\u005fopt" />
        /// Type of the binding is "iterator".
        /// </summary>
        ///<returns>String - Type (XML node name) of a binding</returns>
        public string Type
        {
            get { return m_type; }
            set { m_type = value; }
        }

        /// <summary>
        /// Create the binding info by passing its xml node
        /// </summary>
        /// <param name="bindingNode">XML node of the binding</param>
        /// <returns>true if both id and type were found</returns>
        protected virtual bool Create( XmlNode bindingNode )
        {
            // Text and comment nodes have null Attributes; they and elements lacking an id are
            // rejected before any value is read.
            if (bindingNode.Attributes == null || bindingNode.Attributes["id"] == null)
            {
                return false;
            }

            m_id = bindingNode.Attributes["id"].Value;
            // LocalName drops any namespace prefix, so for an iterator element the type is
            // "iterator".
            m_type = bindingNode.LocalName;

            return ((m_id != null) && (m_type != null));
        }

        /// <summary>
        /// Given the input node representing row content, the list of attribute names is returned.
        /// Node : 
        /// <bindings ....> <!--This is the node represented by the method input.-->
        ///     <list Binds="SortFilterTable1" Name="SortFilterTable1"> <!--A collection-->
        ///         <variable Type="oracle.jbo.uicli.jbind.DCFilter" Name="SortFilter"/>
        ///     </list>
        ///     <attrNames>
        ///         <Item Value="com.metalink.oracle.eemo.adf.model.queries.SortFilter"/>
        ///         <Item Value="prpty.sortCriteria1.Attr"/>
        ///     </attrNames>
        ///     etc.
        /// </bindings>
        /// This method would return list containing these two elements:
        /// com.metalink.oracle.eemo.adf.model.queries.SortFilter and prpty.sortCriteria1.Attr.
        /// </summary>
        protected static List<string> CreateAttrNamesList( XmlNode bindingNode )
        {      
            // Null means no AttrNames child, unlike CreateItemsList, which returns an empty list
            // for an empty element.
            if (bindingNode.ChildNodes == null)
            {
                return null;
            }

            // get the attrNames element
            foreach (XmlNode xn in bindingNode.ChildNodes)
            {
                // Matching ignores case, so both AttrNames and attrNames are found, and only the
                // first such child is used. Example: <AttrNames><Item
                // Value="customerName"/></AttrNames> gives a list holding "customerName".
                if (xn != null && xn.LocalName.ToLower().Equals( "attrnames" ))
                {
                    return CreateItemsList( xn );
                }
            }

            return null;
        }

        /// <summary>
        /// Given the 'listNode', returns a list of items specified at the contents.
        /// Note: the listNode can have any arbitrary children.
        /// 'listNode' 
        ///     <list Binds="SortFilterTable1" Name="SortFilterTable1">
        ///         <variable Type="oracle.jbo.uicli.jbind.DCFilter" Name="SortFilter"/>
        ///     </list>
        /// etc.
        /// </summary>
        protected static List<string> CreateItemsList( XmlNode listNode )
        {
            // Only a null node yields null; a node with no children gives an empty list.
            if (listNode == null)
            {
                return null;
            }

            List<string> list = new List<string>(  );
            if (listNode.ChildNodes == null)
            {
                return list;
            }
           
            foreach (XmlNode xn in listNode.ChildNodes)
            {                
                // Children without a Value attribute are skipped, whatever their element name.
                if (xn != null && xn.Attributes != null && xn.Attributes["Value"] != null)
                {
                    list.Add( xn.Attributes["Value"].Value );
                }
            }

            return list;
        }

        /// <summary>
        /// See object.ToString()
        /// </summary>
        public override string ToString()
        {
            // Example: a parameter binding with id "customerName" prints as "customerName
            // (parameter)".
            return string.Format( "{0} ({1})", Id, Type );
        }
    }    
}
