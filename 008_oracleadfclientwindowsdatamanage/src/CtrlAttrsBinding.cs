/*
 * Groups the attribute values that a region exposes under one Attributes element. Attribute
 * children are created as XML is read and reused by id on later reads. DataType, Label, Value,
 * SetValue and SetChangeIndicator work only when exactly one attribute has been read; with none or
 * several they return null or false, or do nothing. Clearing data is passed on to each attribute,
 * a change indicator is added to Children on first use, and ModelDataChanged is raised through
 * NotifyModelDataChanged.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace oracle.adf.client.windows.datamanager
{
  /// <summary>
  /// Describes the state of one or more attributes in the view.
  /// </summary>
  public class CtrlAttrsBinding : ControlBinding
  {
    internal CtrlAttrsBinding(RegionBindings parent, string id)
      : base(parent, id, false)
    {
      // Starts with an empty attribute map and a new Children list, which will receive the
      // attributes and the change indicator.
      m_attributes = new Dictionary<string, Attribute>();
      Children = new List<StreamAsXml>();
    }

    /// <summary>
    /// Tracks whether attribute value(s) changed when set by the user and requires
    /// model validation.
    /// </summary>
    public event EventHandler ModelDataChanged;

    /// <summary>
    /// If the element has one attribute definition, returns the value of its dataType attribute,
    /// otherwise returns NULL.
    /// </summary>
    /// <returns>The value of the dataType attribute if there is one, otherwise NULL</returns>
    public string DataType
    {
      get
      {
        AttributeDef attrDef = AttributeDef;
        return attrDef == null ? null : attrDef.DataType;
      }
    }

    /// <summary>
    /// If the element has one attribute definition, returns the value of its Prompt attribute,
    /// otherwise returns NULL.
    /// </summary>
    /// <returns>The value of the Prompt attribute if there is one, otherwise NULL</returns>
    public string Label
    {
      get
      {
        AttributeDef attrDef = AttributeDef;
        return attrDef == null ? null : attrDef.Label;
      }
    }
    /// <summary>
    /// If the element has one attribute definition, returns its value, otherwise NULL.
    /// </summary>
    public string Value
    {
      get
      {
        // Data is made available before the value is read, unlike DataType and Label, which come
        // from the definition alone.
        BindingContainer.EnsureDataAvailable();
        Attribute attr = Attribute;
        return attr == null ? null : attr.Value;
      }
    }

    /// <summary>
    /// The XML element name for this element type
    /// </summary>
    internal override string ElementName { get { return "Attributes"; } }

    /// <summary>
    /// Returns the first attribute read, but only while it is the only one. Once a second id
    /// arrives, this is null.
    /// </summary>
    private Attribute Attribute
    {
      get
      {
        return m_attributes.Count == 1 ? m_attribute : null;
      }
    }

    public AttributeDef AttributeDef
    {
      get
      {
        Attribute attr = Attribute;
        return attr == null ? null : attr.AttributeDef;
      }
    }

    /// <summary>
    /// Notify the region associated with this element to clear its data.
    /// </summary>
    public override void ClearData()
    {
      // Only Attribute children are cleared. The change indicator in Children fails the type test
      // and keeps its state.
      foreach(StreamAsXml child in Children)
      {
        Attribute attr = child as Attribute;
        if(attr != null)
        {
          attr.ClearData();
        }
      }
    }

    /// <summary>
    /// Sets the value of the attribute described in this element.
    /// </summary>
    /// <param name="value">The desired value</param>
    /// <param name="onlyIfChanged">if TRUE, the value will only be updated if it has changed.</param>
    /// <returns>TRUE if the value was applied, otherwise FALSE</returns>
    public bool SetValue(string value, bool onlyIfChanged)
    {
      Attribute attr = Attribute;
      return attr == null ? false : attr.SetValue(value, onlyIfChanged);
    }

    /// <summary>
    /// Does nothing unless there is exactly one attribute. The indicator value is stored under that
    /// attribute's IdAttribute.
    /// </summary>
    public void SetChangeIndicator(string value)
    {
      Attribute attr = Attribute;
      if(attr == null)
      {
        return;
      }

      if (m_changeIndicator == null)
      {
        m_changeIndicator = new ChangeIndicator(this);
        Children.Add(m_changeIndicator);
      }

      m_changeIndicator.SetValue(attr.IdAttribute, value);
    }

    /// <summary>
    /// Raised on the calling thread with empty event args. Does nothing when there are no
    /// subscribers.
    /// </summary>
    internal void NotifyModelDataChanged()
    {
      if(ModelDataChanged != null)
      {
        ModelDataChanged(this, new EventArgs());
      }
    }

    /// <summary>
    /// Metadata requests never include this element. Every other case goes to the base writer.
    /// </summary>
    internal override bool WriteStartElement(XmlWriter xmlwriter, string contentType, bool isRequest)
    {
      if(isRequest)
      {
        bool isMetadata = contentType.Equals("metadata");
        if(isMetadata)
        {
          return false;
        }
      }
      return base.WriteStartElement(xmlwriter, contentType, isRequest);
    }

    protected override void ReadChildElement(XmlReader xmlreader, string contentType)
    {
      // An attribute id seen before is read again into the existing object, so references held
      // elsewhere stay valid.
      if (xmlreader.LocalName.Equals("Attribute", StringComparison.OrdinalIgnoreCase))
      {
        string xid = StreamAsXml.VerifyIdAttribute(xmlreader);

        Attribute node;
        if (m_attributes.ContainsKey(xid))
        {
          node = m_attributes[xid];
        }
        else
        {
          node = new Attribute(this);
          m_attributes.Add(xid, node);
          AddChildElement(node);
          // m_attribute is set only for the first new attribute and never replaced, so the
          // single-attribute accessors reach it without a dictionary lookup.
          if (m_attributes.Count == 1)
          {
            // we track this on the element for quick lookup
            m_attribute = node;
          }
        }

        node.ReadXml(xmlreader, contentType);
      }
      else
      {
        base.ReadChildElement(xmlreader, contentType);
      }
    }

    private Dictionary<string, Attribute> m_attributes;
    private Attribute m_attribute;
    private ChangeIndicator m_changeIndicator;
  }
}
