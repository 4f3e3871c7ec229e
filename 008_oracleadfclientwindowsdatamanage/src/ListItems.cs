/*
 * Holds list data in a form XML serialization can build: ListItems wraps an array of ListItem, and
 * each ListItem carries a row key and a display value written as RowKey and Value elements. Both
 * classes keep public parameterless constructors and settable properties, because the serializer
 * creates the objects and then fills them that way.
 */
namespace oracle.adf.client.windows.datamanager
{
  using System;
  using System.ComponentModel;
  using System.Xml.Serialization;


  /// <summary>
  /// Lightweight Xml Serializable Container Class for ListItems
  /// </summary>
[Serializable()]
public sealed class ListItems
{
    /// <summary>
    /// Default constructor, required by serialization.
    /// </summary>
    public ListItems()
    {
    }

    /// <summary>
    /// A null array means no items were set; nothing here replaces it with an empty one.
    /// </summary>
    public ListItem[] Items
    {
        get { return m_items; }
        set { m_items = value; }
    }

    private ListItem[] m_items;
}

[Serializable()]
public sealed class ListItem
{
    /// <summary>
    /// Default constructor, required by serialization.
    /// </summary>
    public ListItem()
    {
    }


    /// <summary>
    /// Gets and sets the RowKey of the ListItem.
    /// </summary>
    [XmlElement("RowKey")]
    public string RowKey
    {
        get { return m_rowKey; }
        set { m_rowKey = value; }
    }

    /// <summary>
    /// Gets and sets the primary display attribute of this Listitem.
    /// </summary>
    [XmlElement("Value")]
    public string Value
    {
        get { return m_value; }
        set { m_value = value; }
    }

    private string m_rowKey;
    private string m_value;
}
}
