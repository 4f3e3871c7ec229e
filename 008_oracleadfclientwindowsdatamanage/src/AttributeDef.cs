/*
 * The metadata of one attribute as the server describes it: the Java data type, label, format,
 * whether it is mandatory, displayable and updateable, whether it has a model-driven list, and the
 * control type the model suggests. It is read from, and written to, the attributes of an Attribute
 * element in metadata; requests never carry it.
 */
using System;
using System.Globalization;
using System.Xml;

namespace oracle.adf.client.windows.datamanager
{
  /// <summary>
  /// Definition (metadata) of an attribute.
  /// </summary>
  public class AttributeDef : StreamAsXml
  {
    /// <summary>
    /// When the attribute may be updated.
    /// </summary>
    public enum UpdateableType
    {
      Always = 0,
      Never,
      WhileNew,
      CreateOnly
    }

    /// <summary>
    /// The control type the model suggests for the attribute.
    /// </summary>
    public enum UIControlType
    {
      CTRLTYPE_DEFAULT = 0,
      CTRLTYPE_EDIT,
      CTRLTYPE_LIST,
      CTRLTYPE_COMBO,
      CTRLTYPE_LOV,
      CTRLTYPE_INPUTCOMBOLOV,
      CTRLTYPE_MULTISELECTCOLLECTION,
      CTRLTYPE_MULTISELECTLIST,
      CTRLTYPE_RADIO,
      CTRLTYPE_RADIOVERT,
      CTRLTYPE_CHECKBOX,
      CTRLTYPE_DATE
    }

    internal AttributeDef(StreamAsXml parent)
      : base(parent)
    {
      Updateable = UpdateableType.Always;
      IsDisplayable = true;
    }

    internal override string ElementName
    {
      get { return XmlConstants.XmlElementAttribute; }
    }

    protected override bool HasIdAttribute
    {
      get { return true; }
    }

    /// <summary>
    /// Id of the attribute.
    /// </summary>
    public string Id
    {
      get { return IdAttribute; }
    }

    /// <summary>
    /// Java class name of the attribute's type, e.g. java.lang.String.
    /// </summary>
    public string DataType { get; private set; }

    public string Label { get; private set; }

    public string Format { get; private set; }

    public bool Mandatory { get; private set; }

    public UpdateableType Updateable { get; private set; }

    public UIControlType ControlType { get; private set; }

    public bool IsDisplayable { get; private set; }

    /// <summary>
    /// Whether a model-driven list of values is bound to the attribute.
    /// </summary>
    internal bool InternalHasLov { get; private set; }

    internal override bool WriteStartElement(XmlWriter xmlwriter, string contentType, bool isRequest)
    {
      if (isRequest || !BindingContainer.IsMetadataContentType(contentType))
      {
        return false;
      }
      base.WriteStartElement(xmlwriter, contentType, isRequest);
      WriteMetadataAttributes(xmlwriter);
      return true;
    }

    protected override void ReadStartElement(XmlReader xmlreader, string contentType)
    {
      base.ReadStartElement(xmlreader, contentType);
      ReadMetadataAttributes(xmlreader);
    }

    /// <summary>
    /// Writes the metadata attributes onto the open element.
    /// </summary>
    internal void WriteMetadataAttributes(XmlWriter xmlwriter)
    {
      if (DataType != null) xmlwriter.WriteAttributeString(XmlConstants.XmlAttributeDatatype, DataType);
      if (Label != null) xmlwriter.WriteAttributeString(XmlConstants.XmlAttributeLabel, Label);
      if (Format != null) xmlwriter.WriteAttributeString(XmlConstants.XmlAttributeFormat, Format);
      if (Mandatory) xmlwriter.WriteAttributeString(XmlConstants.XmlAttributeMandatory, "true");
      if (Updateable != UpdateableType.Always)
        xmlwriter.WriteAttributeString(XmlConstants.XmlAttributeUpdateableFlag, Updateable.ToString());
      if (!IsDisplayable) xmlwriter.WriteAttributeString(XmlConstants.XmlAttributeDisplayable, "false");
      if (InternalHasLov) xmlwriter.WriteAttributeString(XmlConstants.XmlAttributeHasLov, "true");
      if (ControlType != UIControlType.CTRLTYPE_DEFAULT)
        xmlwriter.WriteAttributeString(XmlConstants.XmlAttributeCtrlType, ControlType.ToString());
    }

    /// <summary>
    /// Reads the metadata attributes of the current element; an absent attribute keeps its default.
    /// </summary>
    internal void ReadMetadataAttributes(XmlReader xmlreader)
    {
      if (IdAttribute == null)
      {
        IdAttribute = VerifyIdAttribute(xmlreader);
      }
      DataType = xmlreader.GetAttribute(XmlConstants.XmlAttributeDatatype);
      Label = xmlreader.GetAttribute(XmlConstants.XmlAttributeLabel);
      Format = xmlreader.GetAttribute(XmlConstants.XmlAttributeFormat);
      Mandatory = ReadFlag(xmlreader, XmlConstants.XmlAttributeMandatory, false);
      IsDisplayable = ReadFlag(xmlreader, XmlConstants.XmlAttributeDisplayable, true);
      InternalHasLov = ReadFlag(xmlreader, XmlConstants.XmlAttributeHasLov, false);
      Updateable = ReadEnum(xmlreader, XmlConstants.XmlAttributeUpdateableFlag, UpdateableType.Always);
      ControlType = ReadEnum(xmlreader, XmlConstants.XmlAttributeCtrlType, UIControlType.CTRLTYPE_DEFAULT);
    }

    private static bool ReadFlag(XmlReader xmlreader, string name, bool defaultValue)
    {
      string value = xmlreader.GetAttribute(name);
      if (String.IsNullOrEmpty(value))
        return defaultValue;
      return value.Equals("true", StringComparison.OrdinalIgnoreCase) || value.Equals("1");
    }

    /// <summary>
    /// Accepts the enum name (any case) or its number.
    /// </summary>
    private static T ReadEnum<T>(XmlReader xmlreader, string name, T defaultValue) where T : struct
    {
      string value = xmlreader.GetAttribute(name);
      if (String.IsNullOrEmpty(value))
        return defaultValue;
      T result;
      if (Enum.TryParse<T>(value, true, out result) && Enum.IsDefined(typeof(T), result))
        return result;
      throw new res.DataManagerErrors.AttrUnexpectedValueInMdException(name, value);
    }
  }
}
