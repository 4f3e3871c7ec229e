/*
 * A region of control bindings: the page definition itself (the binding container) or a region
 * nested in a tree node. Its element holds one element per control binding, whose name gives the
 * binding's kind: Attributes, Action, List, Table or Tree. A binding read again with the same id is
 * read into the existing object. Once metadata has been read, list bindings are linked to the lists
 * they depend on.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace oracle.adf.client.windows.datamanager
{
  /// <summary>
  /// A set of control bindings.
  /// </summary>
  public class RegionBindings : StreamAsXml
  {
    private readonly Dictionary<string, ControlBinding> m_bindings = new Dictionary<string, ControlBinding>();

    internal RegionBindings(StreamAsXml parent, string id)
      : base(parent)
    {
      IdAttribute = id;
      Children = new List<StreamAsXml>();
    }

    internal override string ElementName
    {
      get { return XmlConstants.XmlElementRegion; }
    }

    protected override bool HasIdAttribute
    {
      get { return true; }
    }

    /// <summary>
    /// The control bindings of this region, in the order the server sent them.
    /// </summary>
    public ControlBinding[] ControlBindings
    {
      get
      {
        List<ControlBinding> bindings = new List<ControlBinding>();
        foreach (StreamAsXml child in Children)
        {
          ControlBinding binding = child as ControlBinding;
          if (binding != null)
          {
            bindings.Add(binding);
          }
        }
        return bindings.ToArray();
      }
    }

    internal ControlBinding InternalFindControlBinding(string id)
    {
      ControlBinding binding;
      return (id != null && m_bindings.TryGetValue(id, out binding)) ? binding : null;
    }

    /// <summary>
    /// Drops all control bindings.
    /// </summary>
    internal void ClearControlBindings()
    {
      m_bindings.Clear();
      Children.RemoveAll(child => child is ControlBinding);
    }

    protected override void ReadChildElement(XmlReader xmlreader, string contentType)
    {
      string name = xmlreader.LocalName;
      if (!IsControlBindingElement(name))
      {
        base.ReadChildElement(xmlreader, contentType);
        return;
      }

      string id = VerifyIdAttribute(xmlreader);
      ControlBinding binding = InternalFindControlBinding(id);
      if (binding == null || !binding.ElementName.Equals(name, StringComparison.OrdinalIgnoreCase))
      {
        if (binding != null)
        {
          Children.Remove(binding);
        }
        binding = CreateControlBinding(name, id);
        m_bindings[id] = binding;
        AddChildElement(binding);
      }
      binding.ReadXml(xmlreader, contentType);
    }

    internal override void DoneReadXml(XmlReader xmlreader, string contentType)
    {
      base.DoneReadXml(xmlreader, contentType);
      if (!BindingContainer.IsMetadataContentType(contentType))
      {
        return;
      }
      foreach (ControlBinding binding in m_bindings.Values)
      {
        CtrlListBinding list = binding as CtrlListBinding;
        if (list != null)
        {
          list.DependsOnList = InternalFindControlBinding(list.DependsOnListId) as CtrlListBinding;
        }
      }
    }

    private static bool IsControlBindingElement(string name)
    {
      return name.Equals(XmlConstants.XmlElementAttributes, StringComparison.OrdinalIgnoreCase)
          || name.Equals(XmlConstants.XmlElementAction, StringComparison.OrdinalIgnoreCase)
          || name.Equals(XmlConstants.XmlElementList, StringComparison.OrdinalIgnoreCase)
          || name.Equals(XmlConstants.XmlElementTable, StringComparison.OrdinalIgnoreCase)
          || name.Equals(XmlConstants.XmlElementTree, StringComparison.OrdinalIgnoreCase);
    }

    private ControlBinding CreateControlBinding(string name, string id)
    {
      if (name.Equals(XmlConstants.XmlElementAttributes, StringComparison.OrdinalIgnoreCase))
        return new CtrlAttrsBinding(this, id);
      if (name.Equals(XmlConstants.XmlElementAction, StringComparison.OrdinalIgnoreCase))
        return new CtrlActionBinding(this, id);
      if (name.Equals(XmlConstants.XmlElementList, StringComparison.OrdinalIgnoreCase))
        return new CtrlListBinding(this, id);
      if (name.Equals(XmlConstants.XmlElementTable, StringComparison.OrdinalIgnoreCase))
        return new CtrlRangeBinding(this, id, true);
      return new CtrlHierBinding(this, id);
    }
  }
}
