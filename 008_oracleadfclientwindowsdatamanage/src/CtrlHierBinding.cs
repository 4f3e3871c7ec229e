/*
 * Binds a tree table whose rows live under one root CtrlHierNodeBinding rather than in the range
 * itself. The root node is created the first time a TreeNode child element is read. From then on,
 * every range member inherited from CtrlRangeBinding is redirected to it, and most of them use
 * m_rootNode without a null check, so tree XML must have been read before they are called.
 * Metadata can be written and read through the public XML methods, and attribute ID searches walk
 * the node tree.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

#endregion

namespace oracle.adf.client.windows.datamanager
{
  /// <summary>
  /// Hierarchical data control that exposes support for a tree table.
  /// </summary>
  public class CtrlHierBinding : CtrlRangeBinding
  {
    #region Fields

    /// <summary>
    /// Null until the first TreeNode is read; afterwards only a TreeNode with this same id is
    /// accepted.
    /// </summary>
    private CtrlHierNodeBinding m_rootNode;

    #endregion

    #region Constructors

    /// <param name="parent">
    /// Parent BindingContainer
    /// </param>
    /// <param name="id">
    /// Binding container id.
    /// </param>
    internal CtrlHierBinding(RegionBindings parent, string id)
      : base(parent, id, false)
    {
      // Starts empty; the root node is added as a child when it is first read.
      Children = new List<StreamAsXml>();
    }
    #endregion

    #region Properties

    public override int CurrentRow
    {
      get { return m_rootNode.InternalCurrentRowIndex; }
    }

    /// <summary>
    /// Gets the key of the current row for this range
    /// </summary>
    public override string CurrentRowKey
    {
      get { return m_rootNode.InternalCurrentRowKey; }
    }

    public override Boolean ReturnRowsWhenLimitExceeded
    {
      get { return m_rootNode.InternalReturnRowsWhenLimitExceeded; }
      set { m_rootNode.InternalReturnRowsWhenLimitExceeded = value; }
    }

    /// <summary>
    /// Gets the number of rows in returned for this range.
    /// </summary>
    public override int RowCount
    {
      get { return m_rootNode.InternalRowCount; }
    }

    /// <summary>
    /// Gets and sets the maximum number of rows to return for this range (from data server).
    /// </summary>
    /// <remarks>
    /// A value of 0 indicates all rows available.
    /// </remarks>
    public override int RowLimit
    {
      get { return m_rootNode.InternalRowLimit; }

      set { m_rootNode.InternalRowLimit = value; }
    }

    #endregion

    #region StreamAsXml Methods

    internal override string ElementName
    {
      get
      {
        return StringLiterals.Tree;
      }
    }
    #endregion

    #region Other Methods

    public CtrlListBinding GetListBinding(string attrId)
    {
      return m_rootNode.GetListBinding(attrId, true);
    }

    public string GetDependsOnListId(string attrId)
    {
      return m_rootNode.GetDependsOnListId(attrId, true);
    }

    /// <summary>
    /// Gets the AttributeDef for the attribute with the specified ID.
    /// </summary>
    public override AttributeDef GetAttributeDef(string id)
    {
      return m_rootNode.GetAttributeDef(id);
    }

    /// <summary>
    /// Returns the value of an attribute in the current row.
    /// </summary>
    public override string GetAttributeValue(string id)
    {
      // This passes true to the node lookup, while SetAttributeValue passes onlyIfChanged, the
      // same way CtrlRangeBinding treats its row lookup.
      Attribute attr = m_rootNode.GetAttribute(id, true);
      if (attr != null)
      {
        return attr.Value;
      }

      return null;
    }

    public override Boolean SetAttributeValue(string id, string value, Boolean onlyIfChanged)
    {
      Attribute attr = m_rootNode.GetAttribute(id, onlyIfChanged);

      // A missing attribute gives false without logging, unlike the base class.
      return (attr != null) ? attr.SetValue(value, onlyIfChanged) : false;
    }

    public override void ClearData()
    {
      // The base data is cleared first, then the root node's data if a root node exists.
      base.ClearData();
      if (m_rootNode != null)
      {
        m_rootNode.ClearData();
      }
    }

    public override bool SetCurrentRow(int iRow, bool onlyIfChanged)
    {
      return m_rootNode.InternalSetCurrentRowByIndex(iRow, onlyIfChanged);
    }

    /// <summary>
    /// Sets the current row for this range.
    /// </summary>
    /// <param name="rowKey">
    /// The row key of the row to be set as current.
    /// </param>
    /// <param name="onlyIfChanged">
    /// If false then raises the current row changed event even if the new and existing current rows are the same.
    /// </param>
    /// <returns>
    /// True if the row exists and was selected.
    /// </returns>
    public override Boolean SetCurrentRowByRowKey(String rowKey, Boolean onlyIfChanged)
    {
      return m_rootNode.InternalSetCurrentRowByRowKey(rowKey, onlyIfChanged);
    }
    
    public Boolean SetCurrentRowByAttributeValue(String attrId, String value, Boolean onlyIfChanged)
    {
      return m_rootNode.InternalSetCurrentRowByAttributeValue(attrId, value, -1, onlyIfChanged);
    }

    #region FindMatchingAttributeIds

    /// <summary>
    /// Appends the displayable attribute IDs of node that start with matchPrefix, then walks
    /// ChildNodes depth-first when recurse is set. IDs already keyed in matches are skipped, and
    /// each listed ID is added to matches, so an ID shared by several nodes is listed once.
    /// </summary>
    private void FindMatchingAttributeIDs(List<string> list, Dictionary<string, Object> matches, 
                                          CtrlHierNodeBinding node, string matchPrefix, bool recurse)
    {
      AttributeDefs attrDefs = node.InternalAttributeDefs;
      for (int i = 0, count = attrDefs.Count; i < count; ++i)
      {
        AttributeDef attrDef = attrDefs.GetAttributeDef(i);
        if (attrDef.IsDisplayable && !matches.ContainsKey(attrDef.IdAttribute))  // Fix 4995119
        {
          // An empty prefix matches every displayable ID. StartsWith is case-sensitive, so "Emp"
          // matches "EmpName" but not "empName".
          if (String.IsNullOrEmpty(matchPrefix) || attrDef.IdAttribute.StartsWith(matchPrefix))
          {
            list.Add(attrDef.IdAttribute);
            matches[attrDef.IdAttribute] = null;
          }
        }
      }

      if (!recurse)
      {
        return;
      }

      List<CtrlHierNodeBinding> children = node.ChildNodes;
      foreach (CtrlHierNodeBinding childNode in children)
      {
        FindMatchingAttributeIDs(list, matches, childNode, matchPrefix, true);
      }
    }

    /// <summary>
    /// With a null or empty nodeId the whole tree is searched from the root; otherwise only the
    /// named node is searched, without its descendants. An unknown node id returns an empty list.
    /// </summary>
    public List<string> FindMatchingAttributeIDs(string nodeId, string matchPrefix)
    {
      var matchedAttributeIds = new List<string>();
      var matches = new Dictionary<string, object>();

      // Fix 5011019:  if nodeId == null or empty, then start at the rootNode and recurse.
      if (String.IsNullOrEmpty(nodeId))
      {
        FindMatchingAttributeIDs(matchedAttributeIds, matches, m_rootNode, matchPrefix, true);
      }
      else
      {
        CtrlHierNodeBinding node = m_rootNode.FindTreeNode(nodeId);
        if (node == null)
        {
          oracle.adf.client.windows.common.logging.Logger.CommonLogger.LogVerbose("no matching attributes found, since node ID was not found. nodeId: " + nodeId);
          return matchedAttributeIds;
        }

        FindMatchingAttributeIDs(matchedAttributeIds, matches, node, matchPrefix, false);
      }

      return matchedAttributeIds;
    }

    #endregion  // FindMatchingAttributeIds

    public void SetChangeIndicator(string attrId, string value)
    {
      AttributeDef attrDef = m_rootNode.GetAttributeDef(attrId);
      if (attrDef == null)
      {
        // An attribute ID unknown to the tree is silently ignored.
        return;
      }
      // The node that owns the definition is reached two Parent steps up and receives the
      // indicator.
      CtrlHierNodeBinding node = attrDef.Parent.Parent as CtrlHierNodeBinding;
      node.SetChangeIndicator(attrId, value);
    }

    public void WriteMetadataXml(XmlWriter writer)
    {
      if (writer == null)
      {
        throw new ArgumentNullException("writer");
      }

      // Writes only metadata content; a null writer is rejected before anything is written.
      WriteXml(writer, StringLiterals.metadata, false);
    }

    public void ReadMetadataXml(XmlReader reader)
    {
      if (reader == null)
      {
        throw new ArgumentNullException("reader");
      }

      // discard existing bindings
      BindingContainer.SetUIListBindings(null);

      // The reader is advanced once first, so it is expected to start before the root element, for
      // example a freshly created reader.
      reader.Read();
      ReadXml(reader, StringLiterals.metadata);
    }

    #endregion // Other Methods

    #region Private Methods

    /// <summary>
    /// reads the tree nodes
    /// </summary>
    protected override void ReadChildElement(XmlReader xmlreader, string contentType)
    {
      // The element name is compared case-insensitively.
      if (xmlreader.LocalName.Equals(StringLiterals.TreeNode, StringComparison.OrdinalIgnoreCase))
      {
        // populate with data from reader
        string id = StreamAsXml.VerifyIdAttribute(xmlreader);

        // The first TreeNode creates and registers the root. A later TreeNode with another id
        // throws, and a matching one is read into the existing root so that it updates in place.
        if (m_rootNode == null)
        {
          m_rootNode = new CtrlHierNodeBinding(this, id);
          AddChildElement(m_rootNode);
        }
        else if (id != m_rootNode.IdAttribute)
        {
          throw new datamanager.exception.InvalidChildElementException(ElementName, xmlreader.LocalName);
        }

        m_rootNode.ReadXml(xmlreader, contentType);
      }
      else
      {
        // Any element other than TreeNode is left to the base class.
        base.ReadChildElement(xmlreader, contentType);
      }
    }

    #endregion // Private Methods
  }
}
