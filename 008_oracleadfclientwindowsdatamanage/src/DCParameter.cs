/*
 * Holds one named parameter of a binding container and writes it into requests only after its
 * value has been set. Setting Value marks the parameter as having pending changes.
 * WriteStartElement then emits a Parameter element with the id and any non-empty value as its
 * content, and ShouldWrite suppresses it for responses or for parameters that were never changed.
 * Reading accepts the element only under metadata content and keeps its expression attribute.
 */
#region Imports

using System;
using System.Xml;
using System.Xml.Serialization;

#endregion

namespace oracle.adf.client.windows.datamanager
{
  internal sealed class DCParameter : StreamAsXml
  {
    #region Fields

    private string m_expression;
    private string m_value;
    #endregion

    #region Constructors

    internal DCParameter( BindingContainer parent )
      : base( parent )
    {
    }

    internal DCParameter( BindingContainer parent, string id )
      : base( parent )
    {
      IdAttribute = id;
    }

    #endregion

    #region Properties

    internal override string ElementName
    {
      get
      {
        return StringLiterals.Parameter;
      }
    }

    internal string Value
    {
      get
      {
        return m_value;
      }

      set
      {
        m_value = value;
        // Any assignment marks the parameter pending, even one that repeats the current value or
        // sets null.
        HasPendingChanges = true;
      }
    }

    protected override bool HasIdAttribute
    {
      get { return true; }
    }

    #endregion

    #region Methods

    internal override bool WriteStartElement(XmlWriter xmlwriter, string contentType, bool isRequest)
    {
      if (!ShouldWrite(contentType, isRequest))
      {
        return false;
      }

      xmlwriter.WriteStartElement(ElementName);

      // write ID
      xmlwriter.WriteAttributeString(StringLiterals.id, IdAttribute);

      // save state
      string val = Value;
      // A null or empty value still writes the element with its id, just without text content.
      if (!String.IsNullOrEmpty(val))
      {
        XmlUtils.WriteXmlValue(xmlwriter, val);
      }

      // The element is left open; the return value tells the caller whether one was started.
      return true;
    }

    protected override void ReadStartElement(XmlReader xmlreader, string contentType)
    {
      // A Parameter element under non-metadata content is rejected before anything is read.
      if (!BindingContainer.IsMetadataContentType(contentType))
      {
        throw new datamanager.exception.InvalidChildElementException(ElementName, contentType);
      }

      base.ReadStartElement(xmlreader, contentType);

      m_expression = xmlreader.GetAttribute(StringLiterals.expr);
    }
    #endregion

    #region Helpers

    /// <summary>
    /// The decision depends only on isRequest and the pending state; contentType does not affect
    /// it.
    /// </summary>
    private bool ShouldWrite(string contentType, bool isRequest)
    {
      if (!isRequest)
      {
        return false; // only write for request
      }

      if (!HasPendingChanges)
      {
        return false; //only for pending changes
      }

      return true;
    }
    #endregion
  }
}
