/*
 * Models one node of a tree binding as an XML-streamed element. Each node holds its own attribute
 * definitions, an optional region of bindings, an optional change indicator and any nested child
 * nodes. Child nodes and the region are created while XML is read. Nodes are stored both in a
 * dictionary keyed by id and in the inherited Children list, so reading the same element again
 * updates the existing objects instead of adding duplicates. Lookups for attribute definitions,
 * attributes, nodes and list bindings check this node first, then search child nodes depth-first
 * in the order they were read, and return the first match. Every node refers to one owning tree,
 * which is passed down from its parent node.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using oracle.adf.client.windows.common.logging;

namespace oracle.adf.client.windows.datamanager
{
  class CtrlHierNodeBinding : ControlBinding
  {
    /// <summary>
    /// Both internal constructors go through here, so the base always sees the parent as a plain
    /// StreamAsXml element, whether it is the tree or another node.
    /// </summary>
    private CtrlHierNodeBinding(StreamAsXml parent, string id)
      : base(parent, id, true)
    {
    }

    /// <summary>
    /// Constructor for a top-level node: the tree itself is the XML parent, and ParentNode stays
    /// null.
    /// </summary>
    internal CtrlHierNodeBinding(CtrlHierBinding tree, string id)
      : this((StreamAsXml)tree, id)
    {
      Tree = tree;
    }

    /// <summary>
    /// Constructor for a nested node: the tree is copied from the parent node, so every node in one
    /// hierarchy shares the same Tree.
    /// </summary>
    internal CtrlHierNodeBinding(CtrlHierNodeBinding parent, string id)
      : this((StreamAsXml)parent, id)
    {
      Tree = parent.Tree;
      ParentNode = parent;
    }

    /// <summary>
    /// Null for top-level nodes that were created directly under the tree.
    /// </summary>
    internal CtrlHierNodeBinding ParentNode { get; private set; }

    internal CtrlHierBinding Tree { get; private set; }

    /// <summary>
    /// Builds a new list on every call by filtering Children. Callers get a snapshot, so changing
    /// it does not change the node, and the region and change indicator are left out by the type
    /// test.
    /// </summary>
    internal List<CtrlHierNodeBinding> ChildNodes
    {
      get
      {
        List<CtrlHierNodeBinding> childNodes = new List<CtrlHierNodeBinding>();
        
        foreach (StreamAsXml s in Children)
        {
          CtrlHierNodeBinding childNode = s as CtrlHierNodeBinding;
          if (childNode != null)
          {
            childNodes.Add(childNode);
          }
        }

        return childNodes;
      }
    }

    internal override string ElementName { get { return "TreeNode";} }

    internal RegionBindings InternalRegionBindings { get { return m_region; } }

    /// <summary>
    /// Depth-first search: first this node's own attribute definitions, then each child node in
    /// read order, recursing through its descendants. Returns the first definition found, or null.
    /// </summary>
    internal AttributeDef GetAttributeDef(string id)
    {
      AttributeDef attrDef = InternalAttributeDefs.GetAttributeDef(id);
      if (attrDef != null)
      {
        return attrDef;
      }
      // m_nodes holds exactly the child nodes that ReadChildElement created, so an empty
      // dictionary means there is nothing below this node to search.
      if (m_nodes.Count == 0)
      {
        return null;
      }

      foreach (StreamAsXml s in Children)
      {              
        CtrlHierNodeBinding node = s as CtrlHierNodeBinding;
        if (node != null)
        {
          attrDef = node.GetAttributeDef(id);
          if (attrDef != null)
          {       
            return attrDef;
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Finds the node that defines the id and reads the attribute from that node's current range
    /// row. needsServerData is passed through to the range row lookup unchanged.
    /// </summary>
    internal Attribute GetAttribute(string id, bool needsServerData)
    {
      Attribute attr = null;

      AttributeDef attrDef = InternalAttributeDefs.GetAttributeDef(id);
      if (attrDef != null)
      {
        // Once this node defines the id, the search stops here. If there is no current row the
        // result is null, and child nodes are not searched.
        RangeRow row = InternalGetCurrentRangeRow(needsServerData);
        return row != null ? row.GetAttribute(id) : null;
      }

      if (m_nodes.Count == 0)
      {
        return null;
      }     

      foreach (StreamAsXml s in Children)
      {
        CtrlHierNodeBinding node = s as CtrlHierNodeBinding;
        if (node != null)
        {
          attr = node.GetAttribute(id, needsServerData);
          if (attr != null)
          {   
            return attr;
          }
        }
      }
      return null;
    }

    protected override bool HasIdAttribute { get { return true; } }

    /// <summary>
    /// Compares node ids case-insensitively and checks this node before its descendants, so when
    /// two nodes share an id the first one in depth-first order wins.
    /// </summary>
    internal CtrlHierNodeBinding FindTreeNode(string nodeId)
    {
      if (IdAttribute.Equals(nodeId, StringComparison.OrdinalIgnoreCase))
      {
        return this;
      }

      foreach (StreamAsXml s in Children)
      {
        CtrlHierNodeBinding node = s as CtrlHierNodeBinding;
        if (node != null)
        {

          CtrlHierNodeBinding searchNode = node.FindTreeNode(nodeId);
          if (searchNode != null)
          {
            return searchNode;
          }
        }
      }
      return null;
    }

    /// <summary>
    /// With recurse false, only this node is checked. Once this node defines the attribute,
    /// children are not searched even if the attribute has no list. A binding is returned only when
    /// the attribute has a model-driven list and the node has a region.
    /// </summary>
    internal CtrlListBinding GetListBinding(string attrId, bool recurse)
    {
      AttributeDef attrDef = InternalAttributeDefs.GetAttributeDef(attrId);
      if(attrDef == null)
      {
        if (!recurse || m_nodes.Count == 0)
        {
          return null;
        }

        foreach (StreamAsXml s in Children)
        {
          CtrlHierNodeBinding childNode = s as CtrlHierNodeBinding;
          if (childNode != null)
          {
            CtrlListBinding listBinding = childNode.GetListBinding(attrId, true);
            if (listBinding != null)
            {
              return listBinding;
            }
          }
        }

        return null;
      }

      if(!attrDef.InternalHasLov)
      {
        Logger.CommonLogger.LogVerbose("CtrlHierNodeBinding.GetListBinding: no model driven list associated with attribute " + attrDef.IdAttribute);
        return null;
      }

      RegionBindings regionBindings = InternalRegionBindings;
      if(regionBindings == null)
      {
        Logger.CommonLogger.LogVerbose("CtrlHierNodeBinding.GetListBinding: no region bindings associated with tree node " + Id);
        return null;
      }

      // The list binding is looked up in the region under the attribute id. The 'as' cast gives
      // null when the binding found is not a list.
      return regionBindings.InternalFindControlBinding(attrId) as CtrlListBinding;
    }

    /// <summary>
    /// Null both when no list binding is found and when the list declares no dependency.
    /// </summary>
    internal string GetDependsOnListId(string attrId, bool recurse)
    {
      CtrlListBinding listBinding = GetListBinding(attrId, recurse);
      return listBinding == null ? null : listBinding.DependsOnListId;
    }

    /// <summary>
    /// The change indicator is created on first use and appended to Children, so it is streamed
    /// together with the node. Later calls reuse the same indicator.
    /// </summary>
    internal void SetChangeIndicator(string attrId, string value)
    {
      if(m_changeIndicator == null)
      {
        m_changeIndicator = new ChangeIndicator(this);
        Children.Add(m_changeIndicator);
      }
      m_changeIndicator.SetValue(attrId, value);
    }

    /// <summary>
    /// Merges incoming XML into existing objects. A TreeNode with an id already seen is read again
    /// in place, while a new id creates a node registered in both m_nodes and Children. The first
    /// Region element creates the region, later Region elements update that same region whatever
    /// their id, and any other element goes to the base reader.
    /// </summary>
    protected override void ReadChildElement(XmlReader xmlreader, string contentType)
    {
      if (xmlreader.LocalName.Equals("TreeNode", StringComparison.OrdinalIgnoreCase))
      {
        string xid = StreamAsXml.VerifyIdAttribute(xmlreader);

        CtrlHierNodeBinding node;
        if (m_nodes.ContainsKey(xid))
        {
          node = m_nodes[xid];
        }
        else
        {
          node = new CtrlHierNodeBinding(this, xid);
          m_nodes.Add(xid, node);
          AddChildElement(node);
        }

        node.ReadXml(xmlreader, contentType);

      }
      else if (xmlreader.LocalName.Equals("Region"))
      {
        if(m_region == null)
        {
          string regionId = StreamAsXml.VerifyIdAttribute(xmlreader);
          m_region = new RegionBindings(this, regionId);          
          m_regionIndex = Children.Count;
          AddChildElement(m_region);
        }
        m_region.ReadXml(xmlreader, contentType);
      }
      else
      {
        base.ReadChildElement(xmlreader, contentType);
      }
    }

    private RegionBindings m_region;
    private ChangeIndicator m_changeIndicator;
    /// <summary>
    /// Child nodes by id. Every entry is also in Children, and an empty dictionary ends the
    /// recursive lookups early.
    /// </summary>
    private Dictionary<string, CtrlHierNodeBinding> m_nodes = new Dictionary<string, CtrlHierNodeBinding>();

    private int m_regionIndex = -1;
  }
}
