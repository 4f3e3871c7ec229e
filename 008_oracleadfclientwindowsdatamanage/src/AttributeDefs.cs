/*
 * The attribute definitions of a row container (table, tree node or list), read from the Attributes
 * element of its metadata. Definitions keep the order the server sent them in and are found by id
 * or by position.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace oracle.adf.client.windows.datamanager
{
  internal class AttributeDefs : StreamAsXml
  {
    private readonly Dictionary<string, AttributeDef> m_defs = new Dictionary<string, AttributeDef>();

    internal AttributeDefs(StreamAsXml parent)
      : base(parent)
    {
      Children = new List<StreamAsXml>();
    }

    internal override string ElementName
    {
      get { return XmlConstants.XmlElementAttributes; }
    }

    internal int Count
    {
      get { return Children.Count; }
    }

    internal AttributeDef GetAttributeDef(int index)
    {
      return (AttributeDef)Children[index];
    }

    internal AttributeDef GetAttributeDef(string id)
    {
      AttributeDef def;
      return (id != null && m_defs.TryGetValue(id, out def)) ? def : null;
    }

    internal override bool WriteStartElement(XmlWriter xmlwriter, string contentType, bool isRequest)
    {
      // definitions are metadata the server sends; requests never carry them
      if (isRequest || !BindingContainer.IsMetadataContentType(contentType))
      {
        return false;
      }
      return base.WriteStartElement(xmlwriter, contentType, isRequest);
    }

    protected override void ReadChildElement(XmlReader xmlreader, string contentType)
    {
      if (!xmlreader.LocalName.Equals(XmlConstants.XmlElementAttribute, StringComparison.OrdinalIgnoreCase))
      {
        base.ReadChildElement(xmlreader, contentType);
        return;
      }
      string id = VerifyIdAttribute(xmlreader);
      AttributeDef def = GetAttributeDef(id);
      if (def == null)
      {
        def = new AttributeDef(this);
        m_defs.Add(id, def);
        AddChildElement(def);
      }
      def.ReadXml(xmlreader, contentType);
    }
  }
}
