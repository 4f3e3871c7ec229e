/*
 * Base of every node of the client's binding container model. A node has a parent, optional
 * children, an optional id attribute and an element name, and it writes itself to and reads itself
 * from the servlet XML. Reading is forward only: ReadXml starts on the node's start element and
 * leaves the reader on its end element (or on the start element when it is empty), so a parent's
 * loop steps past it with the next Read. Writing goes through WriteStartElement, which may decline
 * to write the node for a given content type, then the children, then the end element. A node that
 * changes in the client reports it through NotifyModelChange to its binding container, which queues
 * it for the next request.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.datamanager.exception;

namespace oracle.adf.client.windows.datamanager
{
  /// <summary>
  /// A node of the binding container model that streams itself as XML.
  /// </summary>
  public abstract class StreamAsXml
  {
    protected StreamAsXml(StreamAsXml parent)
    {
      Parent = parent;
    }

    /// <summary>
    /// The node this node belongs to; null for a binding container.
    /// </summary>
    internal StreamAsXml Parent { get; private set; }

    /// <summary>
    /// Child nodes, written and read in order. Null until a child is added.
    /// </summary>
    internal List<StreamAsXml> Children { get; set; }

    /// <summary>
    /// Name of the XML element this node is written as.
    /// </summary>
    internal abstract string ElementName { get; }

    /// <summary>
    /// Whether the element carries an id attribute.
    /// </summary>
    protected virtual bool HasIdAttribute
    {
      get { return false; }
    }

    /// <summary>
    /// Value of the id attribute.
    /// </summary>
    internal string IdAttribute { get; set; }

    /// <summary>
    /// Whether the node holds changes the server has not yet received.
    /// </summary>
    public virtual bool HasPendingChanges { get; internal set; }

    /// <summary>
    /// The binding container this node belongs to.
    /// </summary>
    public BindingContainer BindingContainer
    {
      get
      {
        StreamAsXml node = this;
        while (node != null && !(node is BindingContainer))
        {
          node = node.Parent;
        }
        return node as BindingContainer;
      }
    }

    internal void AddChildElement(StreamAsXml child)
    {
      if (Children == null)
      {
        Children = new List<StreamAsXml>();
      }
      Children.Add(child);
    }

    /// <summary>
    /// Reads the required id attribute of the current element.
    /// </summary>
    internal static string VerifyIdAttribute(XmlReader xmlreader)
    {
      return XmlUtils.GetRequiredAttribute(xmlreader, XmlConstants.XmlAttributeId);
    }

    #region writing

    /// <summary>
    /// Writes the start element and its attributes and leaves it open. Returns false when the node
    /// is not written for this content type, in which case nothing was written.
    /// </summary>
    internal virtual bool WriteStartElement(XmlWriter xmlwriter, string contentType, bool isRequest)
    {
      xmlwriter.WriteStartElement(ElementName);
      if (HasIdAttribute && !String.IsNullOrEmpty(IdAttribute))
      {
        xmlwriter.WriteAttributeString(XmlConstants.XmlAttributeId, IdAttribute);
      }
      return true;
    }

    /// <summary>
    /// Writes the node with its children.
    /// </summary>
    internal void WriteXml(XmlWriter xmlwriter, string contentType, bool isRequest)
    {
      if (!WriteStartElement(xmlwriter, contentType, isRequest))
      {
        return;
      }
      if (Children != null)
      {
        foreach (StreamAsXml child in Children)
        {
          child.WriteXml(xmlwriter, contentType, isRequest);
        }
      }
      xmlwriter.WriteEndElement();
    }

    #endregion writing

    #region reading

    /// <summary>
    /// Reads the node from its start element up to its end element.
    /// </summary>
    internal virtual void ReadXml(XmlReader xmlreader, string contentType)
    {
      ReadStartElement(xmlreader, contentType);
      if (xmlreader.IsEmptyElement)
      {
        DoneReadXml(xmlreader, contentType);
        return;
      }

      string elementName = xmlreader.LocalName;
      while (xmlreader.Read())
      {
        switch (xmlreader.NodeType)
        {
          case XmlNodeType.Element:
            ReadChildElement(xmlreader, contentType);
            break;
          case XmlNodeType.Text:
          case XmlNodeType.CDATA:
            ReadText(XmlUtils.GetXmlValue(xmlreader));
            break;
          case XmlNodeType.EndElement:
            XmlUtils.VerifyEndElement(xmlreader, elementName);
            DoneReadXml(xmlreader, contentType);
            return;
        }
      }
      throw new res.DataManagerErrors.MissingEndElementException(elementName);
    }

    /// <summary>
    /// Checks the start element and reads its attributes.
    /// </summary>
    protected virtual void ReadStartElement(XmlReader xmlreader, string contentType)
    {
      XmlUtils.VerifyElement(xmlreader, ElementName);
      if (HasIdAttribute)
      {
        IdAttribute = VerifyIdAttribute(xmlreader);
      }
    }

    /// <summary>
    /// Reads a child element; the reader must be left on the child's end element.
    /// </summary>
    protected virtual void ReadChildElement(XmlReader xmlreader, string contentType)
    {
      throw new InvalidChildElementException(ElementName, xmlreader.LocalName);
    }

    /// <summary>
    /// Receives the decoded text content of the element.
    /// </summary>
    protected virtual void ReadText(string value)
    {
      Logger.CommonLogger.LogVerbose("{0}: ignoring text content", ElementName);
    }

    /// <summary>
    /// Called once the node has been read completely.
    /// </summary>
    internal virtual void DoneReadXml(XmlReader xmlreader, string contentType)
    {
    }

    #endregion reading

    /// <summary>
    /// Reports a change of this node to the binding container, on behalf of the top-level control
    /// binding that holds it.
    /// </summary>
    protected void NotifyModelChange(ControlBinding.PendingModelChange change)
    {
      ControlBinding control = null;
      StreamAsXml node = this;
      while (node != null && !(node is BindingContainer))
      {
        if (node is ControlBinding && node.Parent is BindingContainer)
        {
          control = (ControlBinding)node;
        }
        node = node.Parent;
      }
      BindingContainer bc = node as BindingContainer;
      if (bc == null || control == null)
      {
        Logger.CommonLogger.LogVerbose("{0}: change {1} outside a binding container is ignored", ElementName, change);
        return;
      }
      bc.NotifyModelChange(change, control, this);
    }
  }
}
