/*
 * Base of the control bindings of a binding container (attributes, actions, lists, tables, trees
 * and tree nodes). A row container also holds the attribute definitions of its rows, the row count,
 * the current row index and the current row itself, which is the only row the server sends. Moving
 * the current row (by index, row key or attribute value) clears the row and queues a SetCurrentRow
 * change; the next sync sends the new position and gets the row back. Queued changes are written by
 * WriteChanges, one element chain per change, from this binding down to the changed node.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.datamanager.res;

namespace oracle.adf.client.windows.datamanager
{
  /// <summary>
  /// Base class of all control bindings.
  /// </summary>
  public abstract class ControlBinding : StreamAsXml
  {
    /// <summary>
    /// The kinds of change the client queues for the server.
    /// </summary>
    public enum PendingModelChange
    {
      SetCurrentRow,
      SetAttribute,
      SetChangeIndicator,
      InvokeAction
    }

    /// <summary>
    /// Number of rows of the container; -1 until the server has sent it.
    /// </summary>
    protected int m_rowCount = -1;

    /// <summary>
    /// Index of the current row; -1 for no current row, -2 while unknown.
    /// </summary>
    protected int m_currentRowIndex = -2;

    private readonly bool m_isRowContainer;
    private readonly AttributeDefs m_attributeDefs;
    private readonly RangeRow m_currentRow;
    private int m_rowLimit = -1;
    private bool m_returnRowsWhenLimitExceeded = true;

    // the position queued by the last SetCurrentRow change
    private int m_positionIndex = -1;
    private string m_positionRowKey;
    private string m_positionAttrId;
    private string m_positionAttrValue;
    private int m_positionRowIndexHint = -1;

    internal ControlBinding(StreamAsXml parent, string id, bool isRowContainer)
      : this(parent, id, isRowContainer, false)
    {
    }

    /// <param name="isRangeBinding">true for the table, tree and list bindings, which a page
    /// definition ties to an iterator</param>
    internal ControlBinding(StreamAsXml parent, string id, bool isRowContainer, bool isRangeBinding)
      : base(parent)
    {
      IdAttribute = id;
      m_isRowContainer = isRowContainer;
      IsRangeBinding = isRangeBinding;
      m_attributeDefs = new AttributeDefs(this);
      m_currentRow = new RangeRow(this, m_attributeDefs);
      if (isRowContainer)
      {
        AddChildElement(m_attributeDefs);
        AddChildElement(m_currentRow);
      }
    }

    /// <summary>
    /// Id of the control binding.
    /// </summary>
    public string Id
    {
      get { return IdAttribute; }
    }

    internal bool IsRangeBinding { get; private set; }

    protected override bool HasIdAttribute
    {
      get { return true; }
    }

    #region row container

    internal AttributeDefs InternalAttributeDefs
    {
      get { return m_attributeDefs; }
    }

    internal RangeRow InternalCurrentRangeRow
    {
      get { return m_currentRow; }
    }

    internal int InternalCurrentRowIndex
    {
      get { return m_currentRowIndex; }
    }

    internal string InternalCurrentRowKey
    {
      get { return m_currentRow.RowKey; }
    }

    internal int InternalRowCount
    {
      get { return m_rowCount; }
    }

    /// <summary>
    /// Most rows the server is to return; -1 when not set, 0 for all rows.
    /// </summary>
    internal int InternalRowLimit
    {
      get { return m_rowLimit; }
      set { m_rowLimit = value; }
    }

    internal bool InternalReturnRowsWhenLimitExceeded
    {
      get { return m_returnRowsWhenLimitExceeded; }
      set { m_returnRowsWhenLimitExceeded = value; }
    }

    /// <summary>
    /// The current row. With needsServerData, the data is made available first and a queued
    /// position is synchronized; null is returned when there is no current row.
    /// </summary>
    internal virtual RangeRow InternalGetCurrentRangeRow(bool needsServerData)
    {
      if (!needsServerData)
      {
        return m_currentRow;
      }
      BindingContainer.EnsureDataAvailable();
      if (!m_currentRow.HasServerData && m_currentRowIndex != -1)
      {
        SyncWithServer();
      }
      return m_currentRow.HasServerData ? m_currentRow : null;
    }

    internal bool InternalSetCurrentRowByIndex(int iRow, bool onlyIfChanged)
    {
      if (onlyIfChanged && iRow == m_currentRowIndex)
      {
        return false;
      }
      if (iRow == -1 && m_currentRowIndex == -1)
      {
        return false;
      }
      if (iRow < -1 || (m_rowCount >= 0 && iRow >= m_rowCount))
      {
        throw new DataManagerErrors.RangeRowOutOfBoundsException(iRow, m_rowCount);
      }
      SetPosition(iRow, null, null, null, -1);
      return true;
    }

    internal bool InternalSetCurrentRowByRowKey(string rowKey, bool onlyIfChanged)
    {
      if (String.IsNullOrEmpty(rowKey))
      {
        throw new ArgumentNullException("rowKey");
      }
      if (onlyIfChanged && rowKey.Equals(m_currentRow.RowKey))
      {
        return false;
      }
      SetPosition(-2, rowKey, null, null, -1);
      return true;
    }

    internal bool InternalSetCurrentRowByAttributeValue(string attrId, string value, int rowIndexHint, bool onlyIfChanged)
    {
      if (String.IsNullOrEmpty(attrId))
      {
        throw new ArgumentNullException("attrId");
      }
      if (onlyIfChanged && m_currentRow.HasServerData)
      {
        Attribute attr = m_currentRow.GetAttribute(attrId);
        if (attr != null && String.Equals(attr.Value, value))
        {
          return false;
        }
      }
      SetPosition(-2, null, attrId, value, rowIndexHint);
      return true;
    }

    private void SetPosition(int index, string rowKey, string attrId, string attrValue, int rowIndexHint)
    {
      m_positionIndex = index;
      m_positionRowKey = rowKey;
      m_positionAttrId = attrId;
      m_positionAttrValue = attrValue;
      m_positionRowIndexHint = rowIndexHint;

      // the row is unknown until the server has moved to it
      m_currentRowIndex = index;
      m_currentRow.Clear();
      NotifyModelChange(PendingModelChange.SetCurrentRow);
    }

    /// <summary>
    /// Synchronizes the binding container so that this binding's row data is current.
    /// </summary>
    protected void SyncWithServer()
    {
      BindingContainer.SyncModel(true);
    }

    #endregion row container

    /// <summary>
    /// Clears the data received from the server.
    /// </summary>
    public virtual void ClearData()
    {
      m_currentRow.Clear();
      m_rowCount = -1;
      m_currentRowIndex = -2;
    }

    #region reading

    protected override void ReadStartElement(XmlReader xmlreader, string contentType)
    {
      base.ReadStartElement(xmlreader, contentType);
      if (!m_isRowContainer || BindingContainer.IsMetadataContentType(contentType))
      {
        return;
      }
      string rowCount = xmlreader.GetAttribute(XmlConstants.XmlAttributeRowCount);
      if (!String.IsNullOrEmpty(rowCount))
      {
        m_rowCount = Int32.Parse(rowCount, CultureInfo.InvariantCulture);
      }
      string currentRow = xmlreader.GetAttribute(XmlConstants.XmlAttributeCurrentRow);
      if (!String.IsNullOrEmpty(currentRow))
      {
        m_currentRowIndex = Int32.Parse(currentRow, CultureInfo.InvariantCulture);
      }
      // the current row is sent again whenever there is one
      m_currentRow.Clear();
    }

    protected override void ReadChildElement(XmlReader xmlreader, string contentType)
    {
      if (m_isRowContainer)
      {
        string name = xmlreader.LocalName;
        if (name.Equals(XmlConstants.XmlElementAttributes, StringComparison.OrdinalIgnoreCase))
        {
          m_attributeDefs.ReadXml(xmlreader, contentType);
          return;
        }
        if (name.Equals(XmlConstants.XmlElementRow, StringComparison.OrdinalIgnoreCase))
        {
          m_currentRow.ReadXml(xmlreader, contentType);
          return;
        }
      }
      base.ReadChildElement(xmlreader, contentType);
    }

    #endregion reading

    #region writing

    /// <summary>
    /// Writes the queued changes of this binding, in order. Each change is written as the chain of
    /// elements from this binding down to the changed node.
    /// </summary>
    internal void WriteChanges(XmlWriter xmlwriter, List<ControlBindingChange> changes)
    {
      string contentType = XmlConstants.XmlContentTypeChangedData;
      foreach (ControlBindingChange change in changes)
      {
        List<StreamAsXml> path = new List<StreamAsXml>();
        for (StreamAsXml node = change.Node; node != null && node != this; node = node.Parent)
        {
          path.Insert(0, node);
        }

        if (!WriteStartElement(xmlwriter, contentType, true))
        {
          Logger.CommonLogger.LogVerbose("ControlBinding.WriteChanges: {0} not written for {1}", Id, change.ChangeKey);
          continue;
        }
        int openElements = 1;
        bool complete = true;
        foreach (StreamAsXml node in path)
        {
          if (!node.WriteStartElement(xmlwriter, contentType, true))
          {
            complete = false;
            break;
          }
          openElements++;
        }
        if (complete && change.ChangeType == PendingModelChange.SetCurrentRow)
        {
          ControlBinding positioned = change.Node as ControlBinding;
          if (positioned != null)
          {
            positioned.WritePosition(xmlwriter);
          }
        }
        for (; openElements > 0; openElements--)
        {
          xmlwriter.WriteEndElement();
        }
      }
    }

    /// <summary>
    /// Writes the queued position onto the open element of this binding.
    /// </summary>
    private void WritePosition(XmlWriter xmlwriter)
    {
      if (m_positionAttrId != null)
      {
        xmlwriter.WriteStartElement(XmlConstants.XmlElementPositionByAttribute);
        xmlwriter.WriteAttributeString(XmlConstants.XmlAttributeId, m_positionAttrId);
        if (m_positionRowIndexHint >= 0)
        {
          xmlwriter.WriteAttributeString(XmlConstants.XmlAttributeRowIndexHint,
                                         m_positionRowIndexHint.ToString(CultureInfo.InvariantCulture));
        }
        XmlUtils.WriteXmlValue(xmlwriter, m_positionAttrValue);
        xmlwriter.WriteEndElement();
      }
      else if (m_positionRowKey != null)
      {
        xmlwriter.WriteAttributeString(XmlConstants.XmlAttributeRowKey, m_positionRowKey);
      }
      else
      {
        xmlwriter.WriteAttributeString(XmlConstants.XmlAttributeCurrentRow,
                                       m_positionIndex.ToString(CultureInfo.InvariantCulture));
      }
    }

    /// <summary>
    /// Writes the row limits of this binding and of its tree nodes into a data request, so that the
    /// server returns at most that many rows, or fails with RowLimitExceeded when it may not return
    /// them.
    /// </summary>
    internal void WriteRowLimitXml(XmlWriter xmlwriter, string contentType)
    {
      bool hasOwnLimit = m_isRowContainer && m_rowLimit >= 0;
      List<ControlBinding> limitedNodes = new List<ControlBinding>();
      if (Children != null)
      {
        foreach (StreamAsXml child in Children)
        {
          ControlBinding node = child as CtrlHierNodeBinding;
          if (node != null && node.m_rowLimit >= 0)
          {
            limitedNodes.Add(node);
          }
        }
      }
      if (!hasOwnLimit && limitedNodes.Count == 0)
      {
        return;
      }
      if (!WriteStartElement(xmlwriter, contentType, true))
      {
        return;
      }
      if (hasOwnLimit)
      {
        xmlwriter.WriteAttributeString(XmlConstants.XmlAttributeRowLimit, m_rowLimit.ToString(CultureInfo.InvariantCulture));
        if (!m_returnRowsWhenLimitExceeded)
        {
          xmlwriter.WriteAttributeString(XmlConstants.XmlAttributeReturnRowsWhenLimitExceeded, "false");
        }
      }
      foreach (ControlBinding node in limitedNodes)
      {
        node.WriteRowLimitXml(xmlwriter, contentType);
      }
      xmlwriter.WriteEndElement();
    }

    #endregion writing
  }
}
