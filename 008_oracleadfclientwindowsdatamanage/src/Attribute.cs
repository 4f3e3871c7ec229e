/*
 * The value of one attribute: in a row of a table, tree node or list, or directly in an attribute
 * binding. Metadata gives the definition (an attribute binding reads its own, a row shares the
 * definitions of its container); data gives the value as the element's text. Setting a value
 * queues a SetAttribute change, which a request writes as the element with the new value.
 */
using System;
using System.Xml;

namespace oracle.adf.client.windows.datamanager
{
  internal sealed class Attribute : StreamAsXml
  {
    private AttributeDef m_def;
    private string m_value;

    /// <summary>
    /// An attribute whose definition is read with it (attribute bindings).
    /// </summary>
    internal Attribute(StreamAsXml parent)
      : base(parent)
    {
    }

    /// <summary>
    /// An attribute of a row, described by a shared definition.
    /// </summary>
    internal Attribute(StreamAsXml parent, AttributeDef def)
      : base(parent)
    {
      m_def = def;
      IdAttribute = def.IdAttribute;
    }

    internal override string ElementName
    {
      get { return XmlConstants.XmlElementAttribute; }
    }

    protected override bool HasIdAttribute
    {
      get { return true; }
    }

    public AttributeDef AttributeDef
    {
      get { return m_def; }
    }

    public string Value
    {
      get { return m_value; }
    }

    /// <summary>
    /// Sets the value and queues it for the server. With onlyIfChanged, an equal value is not set.
    /// </summary>
    public bool SetValue(string value, bool onlyIfChanged)
    {
      if (onlyIfChanged && String.Equals(m_value, value))
      {
        return false;
      }
      m_value = value;
      NotifyModelChange(ControlBinding.PendingModelChange.SetAttribute);

      CtrlAttrsBinding attrsBinding = Parent as CtrlAttrsBinding;
      if (attrsBinding != null)
      {
        attrsBinding.NotifyModelDataChanged();
      }
      return true;
    }

    public void ClearData()
    {
      m_value = null;
    }

    internal override bool WriteStartElement(XmlWriter xmlwriter, string contentType, bool isRequest)
    {
      bool isMetadata = BindingContainer.IsMetadataContentType(contentType);
      if (isRequest && isMetadata)
      {
        return false;
      }
      base.WriteStartElement(xmlwriter, contentType, isRequest);
      if (isMetadata)
      {
        // only attribute bindings own their definition; rows share the container's
        if (m_def != null && m_def.Parent == this)
        {
          m_def.WriteMetadataAttributes(xmlwriter);
        }
      }
      else
      {
        XmlUtils.WriteXmlValue(xmlwriter, m_value);
      }
      return true;
    }

    protected override void ReadStartElement(XmlReader xmlreader, string contentType)
    {
      base.ReadStartElement(xmlreader, contentType);
      if (BindingContainer.IsMetadataContentType(contentType))
      {
        if (m_def == null)
        {
          m_def = new AttributeDef(this);
        }
        if (m_def.Parent == this)
        {
          m_def.ReadMetadataAttributes(xmlreader);
        }
      }
      else
      {
        // an empty element stands for a null value
        m_value = null;
      }
    }

    protected override void ReadText(string value)
    {
      m_value = value;
    }
  }
}
