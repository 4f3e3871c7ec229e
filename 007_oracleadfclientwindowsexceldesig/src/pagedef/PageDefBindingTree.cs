/*
 * Turns one tree binding element of page-definition XML into an object model. Create first lets
 * the base class accept the node, then reads the IterBinding attribute and builds one
 * TreeNodeDefinition per direct nodeDefinition child. Each definition reads its DefName and then
 * its AttrNames and Accessors children, which give TreeNodeAttrNamesItem (Value, Binds) and
 * TreeNodeAccessorsItem (Value, Label) objects, one per Item element. Every object keeps a back
 * pointer to the object that built it, so code can walk from an item to its definition and then to
 * the tree. Unexpected elements are skipped and are logged only when verbose logging is on. All
 * attribute reads go through the shared GetXmlAttribute helpers, which return a default instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common_internal.validation;
using oracle.adf.client.windows.excel.common.res;
using oracle.adf.client.windows.excel.common.validation;

namespace oracle.adf.client.windows.excel.designtime.pagedef
{
  /// <summary>
  /// Class encapsulating an ADF Faces Tree control Binding PageDef entry.
  /// </summary>
  internal sealed class PageDefBindingTree : PageDefBinding
  {
    # region Pagedef XML constants

    /// <summary>
    /// Pagedef format - nodeDefinition
    /// </summary>
    private const string PageDefElementNodeDefinition = "nodeDefinition";

    /// <summary>
    /// Pagedef format - accesors
    /// </summary>
    private const string PageDefElementAccessors = "Accessors";

    /// <summary>
    /// Pagedef format - attrNames.
    /// </summary>
    private const string PageDefElementAttrNames = "AttrNames";

    /// <summary>
    /// Pagedef format - Item.
    /// </summary>
    private const string PageDefElementItem = "Item";

    /// <summary>
    /// Pagedef format - IterBinding.
    /// </summary>
    private const string PageDefAttributeIterBinding = "IterBinding";

    /// <summary>
    /// Pagedef format - DefName.
    /// </summary>
    private const string PageDefAttributeDefName = "DefName";

    /// <summary>
    /// Pagedef format - Value.
    /// </summary>
    private const string PageDefAttributeValue = "Value";

    /// <summary>
    /// Pagedef format - Binds.
    /// </summary>
    private const string PageDefAttributeBinds = "Binds";

    /// <summary>
    /// Pagedef format - Label.
    /// </summary>
    private const string PageDefAttributeLabel = "Label";

    #endregion

    #region Members

    /// <summary>
    /// Internal Attribute to hold the collection of Nodes to be present in the tree.
    /// </summary>
    private List<TreeNodeDefinition> m_nodeDefinitions;

    /// <summary>
    /// Internal attribute to store the Iterator binding Id.
    /// </summary>
    private string m_iterator;

    #endregion

    #region Constructor

    /// <summary>
    /// Class constructor.
    /// </summary>
    /// <param name="pageDef">The pageDef that contains this binding</param>
    /// <param name="bindingNode">The xml node for this binding</param>
    public PageDefBindingTree(PageDef pageDef, XmlNode bindingNode)
      : base(pageDef, bindingNode)
    {
    }

    #endregion

    #region Internal Properties

    /// <summary>
    /// Internal property to expose the Node Definitions.
    /// </summary>
    internal List<TreeNodeDefinition> NodeDefinitions
    {
      // Stays null until Create gets past base.Create. After that it is always a list, which may
      // be empty, in document order.
      get { return m_nodeDefinitions; }
    }

    /// <summary>
    /// Internal property to expose the iterator.
    /// </summary>
    internal string Iterator
    {
      // Null both before Create and when the binding element has no IterBinding attribute. It is
      // never an empty-string default.
      get { return m_iterator; }
    }

    #endregion

    #region Create

    /// <summary>
    /// Parses an Xml node to create a PageDefBindingTree.
    /// </summary>
    /// <param name="bindingNode">The binding Xml node from a PageDef file.</param>
    /// <returns>True if the PageDefBindingTree was created, false otherwise.</returns>
    protected override bool Create(XmlNode bindingNode)
    {
      // The base class must accept the node first. On failure both fields stay unset and callers
      // see null NodeDefinitions and Iterator.
      if (!base.Create(bindingNode))
      {
        return false;
      }

      m_iterator = GetXmlAttribute(bindingNode,
        PageDefAttributeIterBinding,
        null);

      // Passing this gives each node definition its Tree back pointer.
      m_nodeDefinitions = CreateTreeNodesList(this, bindingNode);

      return true;
    }

    /// <summary>
    /// Iterates the Xml node list and creates a list of TreeNodeDefinitions.
    /// </summary>
    /// <param name="parent">The PageDefBindingTree object that reprsents this binding in the Pagedef file.</param>
    /// <param name="treeNode">The Tree properties xml node in the Pagedef file.</param>
    /// <returns>List of TreeNodeDefinitions</returns>
    private static List<TreeNodeDefinition> CreateTreeNodesList(PageDefBindingTree parent, XmlNode treeNode)
    {
      var nodeDefList = new List<TreeNodeDefinition>();

      // With no child list the result is an empty list, not null, so NodeDefinitions is never null
      // after a successful Create.
      if (treeNode.ChildNodes == null)
      {
        return nodeDefList;
      }

      // Only direct children are scanned. A nodeDefinition nested any deeper is not found.
      foreach (XmlNode nodeDefNode in treeNode.ChildNodes)
      {
        if (nodeDefNode != null)
        {
          // Localname popuates the Element name from the wellformed docuement.
          string elementName = nodeDefNode.LocalName;
         
          // The name match ignores case, so "NodeDefinition" is accepted too. Whitespace and
          // comment nodes report LocalName "#text" or "#comment", so they fall through to the
          // verbose log branch.
          if (elementName.Equals(PageDefElementNodeDefinition, StringComparison.OrdinalIgnoreCase))
          {
            // Parse the node definition.
            var nodeDef = new TreeNodeDefinition(parent, nodeDefNode);

            nodeDefList.Add(nodeDef);
          }
          else if (Logger.CommonLogger.IsVerbose)
          {
            string message = string.Format("PageDefBindingTree.CreateTreeNodesList: unexpected xml element encountered - {0}", elementName);
            Logger.CommonLogger.LogVerbose(message);
          }
        }
      }

      return nodeDefList;
    }

    /// <summary>
    /// Gets the specified Xml attribute value.
    /// </summary>
    /// <param name="node">The node from which to extract the attribute value.</param>
    /// <param name="attribute">The attribute name.</param>
    /// <param name="defaultValue">The default value to return if attribute is missing.</param>
    /// <returns>The attribute value or supplied default value if not found.</returns>
    internal static string GetXmlAttribute(XmlNode node, string attribute, string defaultValue)
    {
      // Delegates the null checks to the private overload and only adds the default substitution.
      XmlAttribute xmlAttribute = GetXmlAttribute(node, attribute);

      // An absent attribute gives the caller's default. For example, a missing DefName gives
      // string.Empty, while a missing Value gives null.
      if (xmlAttribute == null)
      {
        return defaultValue;
      }

      string attributeValue = xmlAttribute.Value;

      // An attribute that is present but empty, such as Value="", returns "" rather than the
      // default. Callers therefore cannot tell an empty value apart from an absent one only when
      // the default is itself string.Empty.
      return attributeValue ?? defaultValue;
    }

    /// <summary>
    /// Gets the specified Xml attribute.
    /// </summary>
    /// <param name="node">The node from which to extract the attribute.</param>
    /// <param name="attribute">The attribute name.</param>
    /// <returns>The attribute - null if not found.</returns>
    private static XmlAttribute GetXmlAttribute(XmlNode node, string attribute)
    {
      // Any null input yields null instead of an exception. Non-element nodes such as text nodes
      // have a null Attributes collection, so they end up here too.
      if (node == null || node.Attributes == null || attribute == null)
      {
        return null;
      }

      // The XmlAttributeCollection indexer matches the qualified name exactly, with case, and
      // returns null when no such attribute exists.
      return node.Attributes[attribute];
    }

    #endregion

    #region Validation

    /// <summary>
    /// A tree node of the workbook metadata needs nothing beyond its tree binding, which the
    /// caller has already found; like the runtime check, it passes.
    /// </summary>
    internal void ValidateTreeNode(TreeNodeMD treeNodeMD)
    {
    }

    /// <summary>
    /// Throws when no node definition of this tree lists the attribute in its AttrNames, naming
    /// the attribute and the tree.
    /// </summary>
    internal void ValidateTreeNodeAttributeMD(TreeNodeAttributeMD treeNodeAttrMD)
    {
      if (m_nodeDefinitions != null)
      {
        foreach (TreeNodeDefinition nodeDef in m_nodeDefinitions)
        {
          if (nodeDef.Items == null)
          {
            continue;
          }
          foreach (TreeNodeAttrNamesItem item in nodeDef.Items)
          {
            if (item.Value == treeNodeAttrMD.Id)
            {
              return;
            }
          }
        }
      }
      throw new ValidationException(ExcelValidationResources.TreeAttributeNotFoundError, treeNodeAttrMD.Id, Id);
    }

    #endregion

    /// <summary>
    /// Encapsulates all the attributes of a nodeDefinition Xml element within the tree binding element.
    /// </summary>
    internal class TreeNodeDefinition
    {
      #region members

      /// <summary>
      /// Internal XmlNode collection for AttrNames element.
      /// </summary>
      private List<TreeNodeAttrNamesItem> m_items;

      /// <summary>
      /// Internal XmlNode collection for accesors element.
      /// </summary>
      private List<TreeNodeAccessorsItem> m_accessors;

      /// <summary>
      /// Internal attribute to hold the nodeDefinition Key Attribute.
      /// </summary>
      private string m_defName;

      /// <summary>
      /// Back pointer to the Tree object.
      /// </summary>
      private PageDefBindingTree m_parent;

      #endregion

      /// <summary>
      /// Property to expose the attrNames Xml node.
      /// </summary>
      public List<TreeNodeAttrNamesItem> Items
      {
        // Null when the nodeDefinition had no AttrNames child. It is an empty list when AttrNames
        // exists but holds no Item elements.
        get { return m_items; }
      }

      /// <summary>
      /// Property to expose the accesors Xml node.
      /// </summary>
      public List<TreeNodeAccessorsItem> Accessors
      {
        // Null when no Accessors child was present, otherwise a list, which may be empty, of the
        // Item entries in document order.
        get { return m_accessors; }
      }

      /// <summary>
      /// Property to expose the nodeDefinition Key Attribute.
      /// </summary>
      public string DefName
      {
        // Empty string, never null, when the DefName attribute is missing.
        get { return m_defName; }
      }

      /// <summary>
      /// Property to expose the Tree to which this object belongs.
      /// </summary>
      public PageDefBindingTree Tree
      {
        get { return m_parent; }
      }


      #region Constructor & parse Related methods
      /// <summary>
      /// COnstructors.
      /// </summary>
      /// <param name="parent">THe Tree which created this object.</param>
      /// <param name="nodeDefElement">The pagedef tree nodeDefinition XmlNode.</param>
      public TreeNodeDefinition(PageDefBindingTree parent, XmlNode nodeDefElement)
      {
        // The parent is stored before any parsing so the child items built below can reach the
        // tree through NodeDef.Tree.
        m_parent = parent;
        // Key
        m_defName = GetXmlAttribute(nodeDefElement,
          PageDefAttributeDefName,
          string.Empty);

        // Returning here leaves Items and Accessors null rather than empty.
        if (nodeDefElement.ChildNodes == null)
        {
          return;
        }

        // Each recognized child overwrites the matching field. If a definition holds two AttrNames
        // elements, only the last one's items are kept.
        foreach (XmlNode childnode in nodeDefElement.ChildNodes)
        {
          if (childnode != null)
          {
            string elementName = childnode.LocalName;

            // Item binding.
            if (elementName.Equals(PageDefElementAttrNames, StringComparison.OrdinalIgnoreCase))
            {
              // Passing this gives each attribute item its NodeDef back pointer.
              m_items = CreateNodeDefItemsList(this, childnode);
            }
            else if (elementName.Equals(PageDefElementAccessors, StringComparison.OrdinalIgnoreCase))
            {
              // Same rule as AttrNames: a later Accessors element replaces the list built from an
              // earlier one.
              m_accessors = CreateAccessorsItemsList(this, childnode);
            }
            else if (Logger.CommonLogger.IsVerbose)
            {
              // Only reached when verbose logging is on. Text and comment nodes are logged here as
              // well.
              string message = string.Format("TreeNodeDefinition.ctor: unexpected xml element encountered - {0}", elementName);
              Logger.CommonLogger.LogVerbose(message);
            }
          }
        }
      }

      //  /nodeDefinitionoptional/AttrNames - mapping for an attribute from the visitor's model to the tree node
      //cardinality: zero or one
      //    Item - iterator attribute name, dataListBinding target attribute 
      //    cardinality: zero to infinite

      /// <summary>
      /// Iterates the AttrNames element, and 'Item' child elements to extract the element names and containing binding and atttribute name
      /// </summary>
      /// <param name="nodeDef">The back pointer to the node definition object.</param>
      /// <param name="attrNamesNode">The AttrNames element in the PageDef xml file.</param>
      /// <returns>A list containing name value pair of the columns</returns>
      private static List<TreeNodeAttrNamesItem> CreateNodeDefItemsList(TreeNodeDefinition nodeDef, XmlNode attrNamesNode)
      {
        // A fresh list is returned even on the early exit, so this method never yields null.
        var attrNamesList = new List<TreeNodeAttrNamesItem>();

        if (attrNamesNode == null || attrNamesNode.ChildNodes == null)
        {
          return attrNamesList;
        }

        foreach (XmlNode node in attrNamesNode.ChildNodes)
        {
          // Here the comparison is ordinal and case-sensitive, unlike the case-insensitive
          // matching of nodeDefinition, AttrNames and Accessors. Only an exact "Item" is taken, so
          // "item" is skipped and logged.
          string localName = node.LocalName;

          // Localname expected value is Item.
          if (!localName.Equals(PageDefElementItem))
          {
            if (Logger.CommonLogger.IsVerbose)
            {
              String msg = string.Format("TreeNodeDefinition.CreateNodeDefItemsList: ignoring unexpected xml element: {0}", localName);
              Logger.CommonLogger.LogVerbose(msg);
            }
            // A skipped node does not stop the scan. For example, Item, #text, Item yields two
            // entries.
            continue;
          }

          // No attribute is required here. An Item with neither Value nor Binds still becomes an
          // entry whose properties are both null.
          TreeNodeAttrNamesItem nodeDefItem = new TreeNodeAttrNamesItem(nodeDef, node);

          attrNamesList.Add(nodeDefItem);
        }
        return attrNamesList;
      }

      /// <summary>
      /// Iterates the accessors element, and 'Item' child elements to extract the element names and containing binding and atttribute name
      /// </summary>
      /// <param name="nodeDef">The back pointer to the node definition object.</param>
      /// <param name="accessorsNode">The Accessors element in the PageDef xml file.</param>
      /// <returns>A list containing name value pair of the columns</returns>
      private static List<TreeNodeAccessorsItem> CreateAccessorsItemsList(TreeNodeDefinition nodeDef, XmlNode accessorsNode)
      {
        // Mirrors CreateNodeDefItemsList: the result is always a non-null list, with the same
        // guard and the same case-sensitive "Item" filter.
        var accessorsItemList = new List<TreeNodeAccessorsItem>();

        if (accessorsNode == null || accessorsNode.ChildNodes == null)
        {
          return accessorsItemList;
        }

        foreach (XmlNode node in accessorsNode.ChildNodes)
        {
          string localName = node.LocalName;

          // Localname expected value is Item.
          if (!localName.Equals(PageDefElementItem))
          {
            if (Logger.CommonLogger.IsVerbose)
            {
              String msg = string.Format("TreeNodeDefinition.CreateAccessorsItemsList: ignoring unexpected xml element: {0}", localName);
              Logger.CommonLogger.LogVerbose(msg);
            }
            continue;
          }

          // Each accessor keeps its definition as a back pointer. Value and Label default to null
          // when absent.
          TreeNodeAccessorsItem accessorItem = new TreeNodeAccessorsItem(nodeDef, node);

          accessorsItemList.Add(accessorItem);
        }
        return accessorsItemList;
      }
      #endregion
    }

    /// <summary>
    /// Encapsualtes the attribute values within the 'attrNames' element for nodeDefinition.
    /// </summary>
    internal class TreeNodeAttrNamesItem
    {
      /// <summary>
      /// Value to be displyed in the Tree Node.
      /// </summary>
      private string m_value;

      /// <summary>
      /// Binds to be used to extract the value to be displayed in the tree node.
      /// </summary>
      private string m_binds;

      // Back pointer to the node definition object.
      private TreeNodeDefinition m_parent;

      #region constructors
      /// <summary>
      /// Both fields default to null when the attribute is absent. Neither Value nor Binds is
      /// checked for presence or format.
      /// </summary>
      public TreeNodeAttrNamesItem(TreeNodeDefinition parent,XmlNode nodeAttrNamesItem)
      {
        m_parent = parent;
        // Value.
        m_value = GetXmlAttribute(nodeAttrNamesItem,
          PageDefAttributeValue,
          null);

        // Binds
        m_binds = GetXmlAttribute(nodeAttrNamesItem,
          PageDefAttributeBinds,
          null);
      }
      #endregion

      #region properties
      /// <summary>
      /// Property to expose the value to be displayed in the Tree Node.
      /// </summary>
      public string Value
      {
        // Null when the Item had no Value attribute; an empty attribute gives "".
        get { return m_value; }
      }

      /// <summary>
      /// Property to expose the binds to be used to extract the value to be displayed in the tree node.
      /// </summary>
      public string Binds
      {
        get { return m_binds; }
      }

      /// <summary>
      /// Property to expose the parent node definition element for this tree definition.
      /// </summary>
      public TreeNodeDefinition NodeDef
      {
        get { return m_parent; }
      } 
      #endregion
    }

    /// <summary>
    /// Encapsualtes the 'Item' element within the 'Accessors' element of the nodeDefinition element.
    /// </summary>
    internal class TreeNodeAccessorsItem
    {
      #region members

      /// <summary>
      /// value of accessor.
      /// </summary>
      private string m_value;

      /// <summary>
      /// internal hold to parent nodeDef object.
      /// </summary>
      private TreeNodeDefinition m_parent;

      /// <summary>
      /// Value of label to be displayed in the tree if applicable.
      /// </summary>
      private string m_label;

      #endregion

      #region constructors
      /// <summary>
      /// As with attribute items, Value and Label are null when missing and "" when present but
      /// empty. A Label is optional.
      /// </summary>
      public TreeNodeAccessorsItem(TreeNodeDefinition parent, XmlNode nodeAccessorsItem)
      {
        m_parent = parent;
        // Value.
        m_value = GetXmlAttribute(nodeAccessorsItem,
          PageDefAttributeValue,
          null);

        // Label
        m_label = GetXmlAttribute(nodeAccessorsItem,
          PageDefAttributeLabel,
          null);
      } 
      #endregion

      #region properties
      /// <summary>
      /// Property to exlpose the value of the accessor.
      /// </summary>
      public string Value
      {
        // Null when the Item carried no Value attribute.
        get { return m_value; }
      }

      /// <summary>
      /// Property to expose the Label.
      /// </summary>
      public string Label
      {
        // Null unless the Item carried a Label attribute.
        get { return m_label; }
      }

      /// <summary>
      /// Property to expose the parent node definition element for this tree definition.
      /// </summary>
      public TreeNodeDefinition NodeDef
      {
        get { return m_parent; }
      } 
      #endregion
    }
  }
}
