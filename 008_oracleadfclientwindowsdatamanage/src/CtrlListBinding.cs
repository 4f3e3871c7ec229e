/*
 * Represents a list of values bound to one attribute. Rows, the current row and the current value
 * come from the shared row-range logic in the base. This class adds null-value support, source
 * attribute definitions and cascading dependencies between lists. Metadata content supplies
 * hasNullValue, dependsOnListId, NullValue and SourceAttributes, and data reads leave these
 * unchanged. Setting DependsOnList rejects self and circular links, keeps the other list's
 * DependentLists in step and clears the container's UI list bindings. Reading the current row with
 * server data may first synchronize when the row count or current index is still unknown.
 */
using System;
using System.Xml;
using System.Security.Permissions;
using System.Collections.Generic;

using oracle.adf.client.windows.datamanager.exception;
using oracle.adf.client.windows.datamanager.res;

namespace oracle.adf.client.windows.datamanager
{
  /// <summary>
  /// Represents the state of a list of values (LOV) in the model. The LOV describes 
  /// what rows are active and what the NULL value is (if NullValue element not present
  /// then there is no NULL value supported in the list)
  /// </summary>
  public class CtrlListBinding : ControlBinding, IRowContainer, IRowLimit
  {
    /// <summary>
    /// The source attribute definitions are created and added as a child at construction, so every
    /// SourceAttributes element in metadata is read into this same object.
    /// </summary>
    internal CtrlListBinding(RegionBindings parent, string id)
      : base(parent, id, true, true)
    {
      m_srcAttrDefs = new SourceAttributeDefs(this);
      AddChildElement(m_srcAttrDefs);
    }

    /// <summary>
    /// The attribute definition that represents the ViewAttributes, which is the list value
    /// </summary>
    public AttributeDef AttributeDef
    {
      get
      {
        // Only a single definition counts. With none or several this is null, which makes Label
        // fall back to the id and SetCurrentValue return false.
        return InternalAttributeDefs.Count == 1 ? InternalAttributeDefs.GetAttributeDef(0) : null;
      }
    }

    /// <summary>
    /// The current row within the LOV. If the valid range is not fetched then the return value
    /// is -2. If the valid range is fetch, but the LOV has no active row then -1 is returned.
    /// </summary>
    public int CurrentRow
    {
      get { return InternalCurrentRowIndex; }
    }

    /// <summary>
    /// The current row (row key) within the LOV. May return NULL if the valid range has not been
    /// fetched or there is no active row.
    /// </summary>
    public string CurrentRowKey
    {
      get
      {
        RangeRow row = InternalGetCurrentRangeRow(true);
        return row == null ? null : row.RowKey;
      }
    }

    /// <summary>
    /// Returns the value of the current row. If the current row is not set returns NULL.
    /// </summary>
    public string CurrentValue
    {
      // With no active row, returns the null value when the list supports one, otherwise an empty
      // string. With an active row, returns the list attribute's value from that row, or an empty
      // string when there is no single definition or the row lacks the attribute.
      get
      {
        // Uses the override below, which may synchronize with the server before it returns the
        // row.
        RangeRow row = InternalGetCurrentRangeRow(true);
        if (row == null)
        {
          // may be no rows or there are rows and current row isn't set - in either case no row is active
          return (!HasNullValue) ? String.Empty : NullValue;
        }

        AttributeDef attrDef = AttributeDef;
        if(attrDef == null)
        {
          // shouldn't happen but just in case
          return String.Empty;
        }

        Attribute attr = row.GetAttribute(attrDef.IdAttribute);
        if (attr != null)
        {
          return attr.Value;
        }

        return String.Empty;
      }

    }

    /// <summary>
    /// If the iterator binding associated with this list has one view attribute,
    /// returns dataType attribute, otherwise returns an empty string.
    /// </summary>
    public string DataType
    {
      get
      {
        AttributeDef attrDef = AttributeDef;
        return attrDef == null ? null : attrDef.DataType;
      }
    }

    /// <summary>
    /// The list that this list depends on for a cascading list scenario, may be NULL.
    /// </summary>
    public CtrlListBinding DependsOnList
    {
      get
      {
        return m_dependsOnList;
      }

      // The order of steps matters: validate first, then unlink from the old list, then link to
      // the new one, and finally clear the container's UI list bindings.
      set
      {
        // Assigning the list that is already set does nothing, and does not clear the UI list
        // bindings either.
        if(m_dependsOnList == value)
        {
          return;
        }

        if (value != null)
        {
          if (value == this)
          {
            throw new ArgumentException("list cannot depend on itself");
          }
          else
          {
            // Example: C depends on B and B depends on A. Setting A.DependsOnList to C gets C's
            // chain [A, B], finds A in it and throws, because A, C, B, A would form a loop.
            List<CtrlListBinding> valueDependsOnList = value.GetDependsOnLists();
            if ((valueDependsOnList != null) && valueDependsOnList.Contains(this))
            {
              throw new ArgumentException("circular dependency");
            }
          }
        }

        // The old list is unlinked first, so a list is only ever in the DependentLists of the one
        // list it depends on. Assigning null only unlinks.
        if(m_dependsOnList != null)
        {
          m_dependsOnList.RemoveDependentList(this);
        }

        m_dependsOnList = value;
        if(m_dependsOnList != null)
        {
          m_dependsOnList.AddDependentList(this);
        }

        BindingContainer.SetUIListBindings(null);
      }
    }

    /// <summary>
    /// TRUE if the LOV supports a NULL value and it is set on this element, otherwise FALSE.
    /// </summary>
    public bool HasNullValue
    {
      get { return m_hasNullValue; }
    }

    /// <summary>
    /// Label of the LOV's list attribute, if there is one. Otherwise the id of the list.
    /// </summary>
    public string Label
    {
      get
      {
        AttributeDef attrDef = AttributeDef;
        return attrDef == null ? IdAttribute : attrDef.Label;
      }
    }

    /// <summary>
    /// The NULL value for the list. If the list is read-only then this value may be returned in
    /// the value attribute of the List element. If there is no NULL value then the value attribute
    /// will be an empty string.
    /// </summary>
    public string NullValue
    {
      // Null and empty stored values both come back as an empty string.
      get { return (!String.IsNullOrEmpty(m_nullValue)) ? m_nullValue : String.Empty; }
    }

    /// <summary>
    /// If TRUE, all rows in the LOV will be shipped to the client(up to RowLimit). If FALSE,
    /// then only one row will be shipped when the RowLimit is exceeded.
    /// </summary>
    /// <remarks>
    /// This property reflects the rows attribute passed to the Java service when fetching the row range for the LOV.
    /// The Java service will read this attribute only if the RowLimit of the fetch operation is exceeded. If the LOV
    /// returns rows less than or equal to the fetch operation then that indicates no row limit was exceeded. If the
    /// RowLimit is exceeded and the list returns rows greater then the row limit then whether those rows are shipped
    /// is controlled by the value of this attribute. If it is false, only one row is shipped.
    /// 
    /// The only mechanism to control the row limit of a fetch operation for lists of values is to include a
    /// Range element on the edit request document:
    /// <code>
    /// EditRequest
    ///    RegionBindingsRequest
    ///      ListBinding=someId
    ///        Range
    ///          Start=0
    ///          RowLimit=100
    /// </code>
    /// </remarks>
    public bool ReturnRowsWhenLimitExceeded
    {
      get
      {
        return InternalReturnRowsWhenLimitExceeded;
      }
      set
      {
        InternalReturnRowsWhenLimitExceeded = value;
      }
    }

    /// <summary>
    /// The number of rows in the LOV
    /// </summary>
    public int RowCount
    {
      get { return InternalRowCount; }
    }

    /// <summary>
    /// The number of rows that will be fetched (unless the list already contains more).
    /// </summary>
    /// <remarks>
    /// See the <see cref="ReturnRowsWhenLimitExceeded"/> remarks for additional information on controlling row limits
    /// of list fetch operations.
    /// </remarks>
    public int RowLimit
    {
      get
      {
        return InternalRowLimit;
      }
      set
      {
        InternalRowLimit = value;
      }
    }

    /// <summary>
    /// The first source attribute definition read from SourceAttributes in metadata, or null before
    /// any have been read.
    /// </summary>
    public AttributeDef SourceAttributeDef
    {
      get
      {
        if(m_srcAttrDefs != null && m_srcAttrDefs.Count > 0)
        {
          return m_srcAttrDefs.GetAttributeDef(0);
        }
        return null;
      }    
    }

   /// <summary>
    /// The XML element name for this element type
    /// </summary>
    internal override string ElementName { get { return "List"; } }

    /// <summary>
    /// The ID of the list that this list depends on (may be NULL)
    /// </summary>
    internal string DependsOnListId
    {
      get {return m_dependsOnListId;}
    }

    /// <summary>
    /// Goes up two levels: from the list to its region, then to the region's parent. The 'as' cast
    /// gives null when that parent is not a tree node.
    /// </summary>
    internal CtrlHierNodeBinding TreeNode
    {
      get 
      { 
        RegionBindings regionBindings = Parent as RegionBindings;
        return regionBindings.Parent as CtrlHierNodeBinding;
      }
    }

  /// <summary>
    /// Sets the current row according to the specified row index (0-based)
    /// </summary>
    /// <param name="iRow">row index where 0 means first row</param> 
    /// <param name="onlyIfChanged">if TRUE, the value will only be set if changed</param>
    /// <returns>TRUE if the value was applied, otherwise FALSE.</returns>
    public bool SetCurrentRow(int iRow, bool onlyIfChanged)
    {
      return InternalSetCurrentRowByIndex(iRow, onlyIfChanged);
    }

    /// <summary>
    /// Sets the current row in the list according to the row key.
    /// </summary>
    /// <param name="rowKey">A unique key for a row that exists in the list</param>
    /// <param name="onlyIfChanged">if TRUE, the value will only be set if changed</param>    
    /// <returns>TRUE if the value was applied, otherwise FALSE.</returns>
    public bool SetCurrentRowByRowKey(string rowKey, bool onlyIfChanged)
    {
      return InternalSetCurrentRowByRowKey(rowKey, onlyIfChanged);
    }

    /// <summary>
    /// Sets the LOV's current value on the model. Requires the valid range to have been fetched. 
    /// The region containing this element must have its NeedsRebindOnRequest property specify 
    /// that it should be always rebound.
    /// </summary>
    /// <param name="value">the new value</param>
    /// <param name="onlyIfChanged">if TRUE, the value will only be set if changed</param>
    /// <returns>TRUE if the value was applied, otherwise FALSE</returns>
    public bool SetCurrentValue(string value, bool onlyIfChanged)
    {
      // Passes -1 as the row index hint to the three-argument overload.
      return SetCurrentValue(value, -1, onlyIfChanged);
    }


    /// <summary>
    /// Sets the LOV's current value on the model. Requires the valid range to have been fetched. 
    /// Specify a row index (0-based), if you have a good idea of where the LOV value is located 
    /// in the range and it will be faster than if we had to search the range. 
    /// The region containing this element must have its NeedsRebindOnRequest property specify 
    /// that it should be always rebound.
    /// </summary>
    /// <param name="value">the new value</param>
    /// <param name="rowIndexHint">the index (0-based) of the row containing the value.</param>
    /// <param name="onlyIfChanged">if TRUE, the value will only be set if changed</param>
    /// <returns>TRUE if the value was applied, otherwise FALSE</returns>
    public bool SetCurrentValue(string value, int rowIndexHint, bool onlyIfChanged)
    {
      AttributeDef attrDef = AttributeDef;
      if(attrDef == null)
      {
        return false;
      }

      // The value is matched against the list attribute's id, and the hint and onlyIfChanged are
      // passed to the base search unchanged.
      return InternalSetCurrentRowByAttributeValue(attrDef.IdAttribute, value, rowIndexHint, onlyIfChanged);
    }

    /// <summary>
    /// Returns a ListItems object containing the items (consisting of the list
    /// attribute value and the corresponding display attribute value) that are
    /// present in the LOV's most recently queried range.
    /// Requires that this List have had its DisplayAttributes populated through
    /// a Metadata request. Also requires the valid range to have been fetched. 
    /// </summary>
    /// <param name="dlovPositions">Optional list of positions within the list
    /// range that are needed from the model. ListItems.GetItem(index) must be 
    /// called with each index to determine the attribute value and the 
    /// corresponding display attribute value.
    /// </param>
    /// <returns></returns>
    public ListItems GetListItems(List<int> dlovPositions)
    {
      // Handled by the container's shared list data, which receives this list and the requested
      // positions.
      return BindingContainer.ListData.GetListItems(this, dlovPositions);
    }

    /// <summary>
    /// Requests carry only what the base writes. hasNullValue, dependsOnListId and the NullValue
    /// child are written only in metadata responses.
    /// </summary>
    internal override bool WriteStartElement(XmlWriter xmlwriter, string contentType, bool isRequest)
    {
      if (!base.WriteStartElement(xmlwriter, contentType, isRequest))
      {
        return false;
      }

      bool isMetadata = contentType.Equals("metadata");
      if(isRequest)
      {
        // nothing else required on request, all optional bits are response only
        return true;
      }
      if (isMetadata)
      {
        // hasNullValue is written only when true. On read, a missing attribute keeps the current
        // flag.
        if (m_hasNullValue)
        {
          // can't know this without metadata
          xmlwriter.WriteAttributeString("hasNullValue", "true");
        }

        if(!String.IsNullOrEmpty(m_dependsOnListId))
        {
          xmlwriter.WriteAttributeString("dependsOnListId", m_dependsOnListId);        
        }

        // When the stored null value is null, an empty NullValue element is written, and
        // ReadNullValue reads that back as null.
        if(m_hasNullValue)
        {
          // must be a valid value as client needs this value to initialized its local state
          xmlwriter.WriteStartElement("NullValue");
          if (!String.IsNullOrEmpty(m_nullValue))
          {
            XmlUtils.WriteXmlValue(xmlwriter, m_nullValue);
          }
          xmlwriter.WriteEndElement();
        }
      }

      return true;
    }

    /// <summary>
    /// Without server data, returns the cached current row as it is. Otherwise an unknown row count
    /// (-1) or an unknown current row (index -2) triggers a sync. After the sync, a negative index
    /// means no row is active and null is returned. A current row that still has no server data
    /// throws.
    /// </summary>
    internal override RangeRow InternalGetCurrentRangeRow(bool needsServerData)
    {
      if (!needsServerData)
      {
        return InternalCurrentRangeRow;
      }

      // Example: a newly read list with row count -1 synchronizes once. If the index is then -1,
      // the method returns null without checking the row.
      if (m_rowCount == -1 || m_currentRowIndex == -2)
      {
        SyncWithServer();
      }

      if (m_currentRowIndex < 0)
      {
        return null;
      }

      if (!InternalCurrentRangeRow.HasServerData)
      {
        throw new DataManagerErrors.UnexpectedListPositioningException();
      }

      return InternalCurrentRangeRow;
    }

    /// <summary>
    /// Follows DependsOnList links upward and inserts each list at the front, so the result runs
    /// from the root list down to this list's direct parent. Example: for C depending on B and B on
    /// A, the result is [A, B]. Returns null instead of an empty list when there is no dependency.
    /// </summary>
    internal List<CtrlListBinding> GetDependsOnLists()
    {
      List<CtrlListBinding> dependsOnLists = new List<CtrlListBinding>();
      CtrlListBinding currList = this;
      while(currList.DependsOnList != null)
      {
        dependsOnLists.Insert(0, currList.DependsOnList);
        currList = currList.DependsOnList;
      }
      return (dependsOnLists.Count != 0) ? dependsOnLists : null;         
    }

    /// <summary>
    /// NullValue is accepted once per element, and only in metadata after hasNullValue was read as
    /// true. SourceAttributes is accepted once per element, and only in metadata. A repeat, or
    /// either element in any other content, throws InvalidChildElementException.
    /// </summary>
    protected override void ReadChildElement(XmlReader xmlreader, string contentType)
    {
      if(xmlreader.LocalName.Equals("NullValue", StringComparison.OrdinalIgnoreCase))
      {
        if (!contentType.Equals("metadata") || !m_hasNullValue || m_readNullValue)
        {
          throw new InvalidChildElementException(ElementName, xmlreader.LocalName);
        }
        m_readNullValue = true;
        ReadNullValue(xmlreader);
      }
      else if (xmlreader.LocalName.Equals("SourceAttributes", StringComparison.OrdinalIgnoreCase))
      {
        if(!contentType.Equals("metadata") || m_readSrcAttrDefs)
        {
          throw new InvalidChildElementException(ElementName, xmlreader.LocalName);
        }
        m_srcAttrDefs.ReadXml(xmlreader, contentType);
        m_readSrcAttrDefs = true;
      }
      else
      {
        base.ReadChildElement(xmlreader, contentType);
      }
    }

    protected override void ReadStartElement(XmlReader xmlreader, string contentType)
    {

      // The once-only flags are reset at every start element, so a later read of the same list may
      // carry NullValue and SourceAttributes again.
      m_readSrcAttrDefs = false;
      m_readNullValue = false;
      base.ReadStartElement(xmlreader, contentType);

      bool isMetadata = contentType.Equals("metadata");
      if(isMetadata)
      {
        String hasNullValueAttr = xmlreader.GetAttribute("hasNullValue");
        bool hasNullValue;
        // A missing or unparsable hasNullValue keeps the earlier flag. dependsOnListId, by
        // contrast, is reset to null on every metadata read where it is absent or empty.
        if (hasNullValueAttr != null && Boolean.TryParse(hasNullValueAttr, out hasNullValue))
        {
          m_hasNullValue = hasNullValue;
        }

        String dependsOnListId = xmlreader.GetAttribute("dependsOnListId");
        m_dependsOnListId = String.IsNullOrEmpty(dependsOnListId) ? null : dependsOnListId;
      }
    }

    /// <summary>
    /// Reads the element's text up to its end tag. An empty element or whitespace-only text gives
    /// null, and a nested element throws. When there are several text nodes, only the last one is
    /// kept.
    /// </summary>
    private void ReadNullValue(XmlReader xmlreader)
    {
      if (xmlreader.IsEmptyElement)
      {
        m_nullValue = null;
        return;
      }

      string nullValue = null;
      while (xmlreader.Read())
      {
        switch (xmlreader.NodeType)
        {
          case XmlNodeType.Element:
          {
            throw new InvalidChildElementException(ElementName, xmlreader.LocalName);
          }
          case XmlNodeType.EndElement:
          {
            XmlUtils.VerifyEndElement(xmlreader, "NullValue");
            m_nullValue = nullValue;
            return;
          }
          case XmlNodeType.Text:
          {
            nullValue = XmlUtils.GetXmlValue(xmlreader);
            if(nullValue.Trim().Length == 0)
            {
              nullValue = null;
            }
            break;
          }
        }
      }
      // Reached only when the input ends before the NullValue end tag.
      throw new DataManagerErrors.MissingEndElementException("NullValue");
    }

    /// <summary>
    /// The list is created for the first dependent, and RemoveDependentList sets it back to null
    /// when the last one is removed, so null means no dependents.
    /// </summary>
    private void AddDependentList(CtrlListBinding list)
    {
      if(DependentLists == null)
      {
        DependentLists = new List<CtrlListBinding>();
      }
      DependentLists.Add(list);
    }

    private void RemoveDependentList(CtrlListBinding list)
    {
      DependentLists.Remove(list);
      if(DependentLists.Count == 0)
      {
        DependentLists = null;
      }
    }
    
    /// <summary>
    /// Lists whose DependsOnList is this list. Changed only through the DependsOnList setter.
    /// </summary>
    internal List<CtrlListBinding> DependentLists { get; private set; }

    private SourceAttributeDefs m_srcAttrDefs;
    /// <summary>
    /// Set once SourceAttributes has been read in the current element, to reject a second one.
    /// </summary>
    private bool m_readSrcAttrDefs = false;

    private bool m_hasNullValue = false;
    private String m_nullValue;
    /// <summary>
    /// Set once NullValue has been read in the current element, to reject a second one.
    /// </summary>
    private bool m_readNullValue = false;
    private String m_dependsOnListId;

    private CtrlListBinding m_dependsOnList;
  }
}     
