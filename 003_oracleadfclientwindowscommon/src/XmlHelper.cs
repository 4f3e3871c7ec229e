/*
 * Converts objects to and from XML text with XmlSerializer, and packs a list into one wrapper
 * element that holds each item's fragment. The shared writer settings leave out the declaration,
 * character checks and the default schema namespace attributes, so fragments can be embedded
 * inside other XML. The shared reader settings also skip character checks. SerializeList
 * serializes each item with SerializeXmlFragment, splices it in with WriteRaw and can stop at a
 * character budget. DeserializeList reads that shape back by passing each child element's outer
 * XML to DeserializeXmlFragment.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Collections.Generic;

namespace oracle.adf.client.windows.common
{
  /// <summary>
  /// Various helper methods to work with XML.
  /// </summary>
  public static class XmlHelper
  {
    /// <summary>
    /// This is the sentinel for maxChars. Only exactly -1 disables the limit, and any other
    /// negative value makes every item fail the size check.
    /// </summary>
    private const int NoCharLimit = -1;

    private static readonly System.Xml.XmlWriterSettings s_serializeSettings;
    private static readonly XmlSerializerNamespaces s_serializeNamespaces;

    private static readonly XmlReaderSettings s_deserializeSettings;

    /// <summary>
    /// Initializes the <see cref="XmlHelper"/> class.
    /// </summary>
    static XmlHelper()
    {
      // standard serialization settings:
      // 1. no xml declaration
      // 2. no XML chars check (between 'high' and 'low') so that we can embed user-data XML fragments
      // 3. no namespaces added (xml templates have namespaces)
      s_serializeSettings = new XmlWriterSettings();
      s_serializeSettings.CheckCharacters = false;
      s_serializeSettings.OmitXmlDeclaration = true;
      s_serializeNamespaces = new System.Xml.Serialization.XmlSerializerNamespaces();
      // Registering the empty prefix and empty namespace is what stops XmlSerializer from adding
      // xmlns:xsi and xmlns:xsd attributes to the root element.
      s_serializeNamespaces.Add(string.Empty, string.Empty);

      // standard de-serialization settings:
      // 1. no XML chars check
      // 2. close input when done
      s_deserializeSettings = new XmlReaderSettings();
      s_deserializeSettings.CheckCharacters = false;
      // With CloseInput set, closing the XmlReader also closes the StringReader it wraps, so
      // callers close only the reader.
      s_deserializeSettings.CloseInput = true;
    }

    /// <summary>
    /// Serializes given object and returns XML fragment.
    /// </summary>
    /// <param name="obj">object to serialize</param>
    /// <returns>XML fragment</returns>
    public static string SerializeXmlFragment(Object obj)
    {
      // The serializer is built from the runtime type, not the declared type. A null obj therefore
      // throws at GetType before anything is written.
      XmlSerializer serializer = new XmlSerializer(obj.GetType());
      StringBuilder resultSb = new StringBuilder();
      XmlWriter writer = XmlWriter.Create(resultSb, s_serializeSettings);
      serializer.Serialize(writer, obj, s_serializeNamespaces);
      // Closing flushes the writer into the StringBuilder. Reading resultSb before this could miss
      // buffered output.
      writer.Close();
      return resultSb.ToString();
    }

    /// <summary>
    /// De-serializes into object of specified type given XML fragment.
    /// </summary>
    /// <param name="xmlFragment">XML fragment</param>
    /// <param name="type">target object type</param>
    /// <returns>new instance of object of target type</returns>
    public static Object DeserializeXmlFragment(string xmlFragment, Type type)
    {
      XmlSerializer serializer = new XmlSerializer(type);
      StringReader stringReader = new StringReader(xmlFragment);
      XmlReader reader = XmlReader.Create(stringReader, s_deserializeSettings);
      Object result = serializer.Deserialize(reader);
      reader.Close();
      return result;
    }

    /// <summary>
    /// De-serializes into object of specified type given XML fragment.
    /// </summary>
    /// <param name="xmlFragment">XML fragment</param>
    /// <typeparam name="T">target object type</typeparam>
    /// <returns>new instance of object of type 'T'</returns>
    public static T DeserializeXmlFragment<T>(string xmlFragment)
    {
      Object result = DeserializeXmlFragment(xmlFragment, typeof(T));
      return (T)result;
    }

    /// <summary>
    /// Serializes list of objects and returns XML fragment without size limit.
    /// </summary>
    /// <param name="list">list of objects to serialize</param>
    /// <param name="listElementName">list element name, wraps the list of serialized objects into one element
    /// with given name</param>
    /// <returns>XML fragment</returns>
    public static string SerializeList<T>(List<T> list, string listElementName)
    {
      // Without a limit no item is ever refused, so the flag would always be false.
      bool truncated; // ignored
      return SerializeList(list, listElementName, NoCharLimit, out truncated);
    }

    /// <summary>
    /// Serializes list of objects and returns XML fragment.
    /// </summary>
    /// <param name="list">list of objects to serialize</param>
    /// <param name="listElementName">list element name, wraps the list of serialized objects into one element
    /// with given name</param>
    /// <param name="maxChars">maximum number of characters for the serialized output, -1 means no limit</param>
    /// <param name="truncated">if output has more serialized objects that did not fit into the output
    /// this flag will be set; otherwise it will be cleared</param>
    /// <returns>XML fragment</returns>
    public static string SerializeList<T>(List<T> list, string listElementName, int maxChars, out bool truncated)
    {
      truncated = false;

      // A null or empty list produces no wrapper element at all. DeserializeList maps that empty
      // string back to null, not to an empty list.
      if (list == null || list.Count == 0)
      {
        return string.Empty;
      }

      // This reserves room for the wrapper's closing tag. For example, the name "Items" reserves 5
      // + 3 = 8 characters.
      int listElementNameLength = listElementName.Length + "</>".Length; // element name may not contain special chars

      StringBuilder resultSb = new StringBuilder();

      // Unlike s_serializeSettings, these settings do not set OmitXmlDeclaration. Only character
      // checking is turned off.
      XmlWriterSettings settings = new XmlWriterSettings();
      settings.CheckCharacters = false;

      XmlWriter writer = XmlWriter.Create(resultSb, settings);
      try
      {
        writer.WriteStartElement(listElementName);

        foreach (T item in list)
        {
          string itemStr = SerializeXmlFragment(item);
          writer.Flush();
          // Each item goes in whole or not at all. With maxChars 100, resultSb at 40 characters,
          // an 8-character reserve and a 50-character item, 98 <= 100 and the item is written. The
          // first item that does not fit stops the loop, even if later, smaller items would fit.
          if (maxChars == NoCharLimit || resultSb.Length + listElementNameLength + itemStr.Length <= maxChars)
          {
            // WriteRaw inserts the fragment without escaping. That is why the fragments must come
            // without their own declaration, as s_serializeSettings ensures.
            writer.WriteRaw(itemStr);
          }
          else
          {
            truncated = true;
            break;
          }
        }

        // The wrapper is closed even after truncation, so the output stays well-formed.
        writer.WriteEndElement();
      }
      finally
      {
        writer.Close();
      }

      return resultSb.ToString();
    }

    /// <summary>
    /// De-serializes given XML into list of objects.
    /// <p>
    /// IMPORTANT NOTE: XML writer adds an "end element" after maximum size has been reached, so we stop
    /// trying to deserialize right when we encounter this end element so that we don't throw an exception
    /// for attempting to deserialize partial or invalid XML.
    /// </p>
    /// </summary>
    /// <param name="xml">XML to de-serialize; null or empty XML results in null</param>
    /// <param name="listElementName">list element name</param>
    /// <returns>list of de-serialized objects</returns>
    public static List<T> DeserializeList<T>(string xml, string listElementName)
    {
      // Null or empty input gives null, whereas input that ends before any items gives an empty
      // list.
      if (string.IsNullOrEmpty(xml))
      {
        return null;
      }

      StringReader stringReader = new StringReader(xml);
      XmlReader reader = XmlReader.Create(stringReader, s_deserializeSettings);

      try
      {
        List<T> result = new List<T>();

        // skip the top level 'start element'
        if (!reader.Read())
        {
          return result;
        }

        // move to the 'start element' for the list
        if (!reader.Read())
        {
          return result;
        }
        // One node must come before the list element, because the first Read consumes it. The name
        // comparison is ordinal and case-sensitive on the local name only.
        if (!reader.LocalName.Equals(listElementName))
        {
          throw new XmlException("Unexpected element: " + reader.LocalName);
        }

        // loop until end of xml or allowed size
        if (!reader.Read())
        {
          return result;
        }
        // ReadOuterXml returns the element and moves past it, so items must be adjacent siblings.
        // Whitespace or text between items ends this loop and leads to the exception below.
        while (reader.NodeType == XmlNodeType.Element)
        {
          String nextItemElementXml = reader.ReadOuterXml();
          result.Add(DeserializeXmlFragment<T>(nextItemElementXml));
        }

        // stopped at an 'end element' so make sure it's the correct one and return
        if (reader.NodeType == XmlNodeType.EndElement && reader.LocalName.Equals(listElementName))
        {
          // Anything that follows the list's end tag is never read or checked.
          return result;
        }

        // not an 'end element', so doesn't need to be caught
        throw new XmlException("Unexpected element: " + reader.LocalName);
      }
      finally
      {
        // Because of CloseInput, this also closes the StringReader.
        reader.Close();
      }
    }
  }
}
