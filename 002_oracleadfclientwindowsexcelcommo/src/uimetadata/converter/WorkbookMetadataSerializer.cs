/*
 * Converts a workbook's UI metadata rows to an XML document and back. Export builds a
 * UIMetadataMgr over the workbook and writes one root element carrying version attributes. Under
 * it goes one CellComponent element per metadata row, with ElementType, ID and optional Origin
 * attributes, followed by the row's own XML copied in as content. Import parses such a document
 * and keys every CellComponent by those three attributes through ComposeKey. It then walks the
 * workbook's existing rows: a row with a matching key gets the trimmed inner XML if it differs,
 * and a row without one is deleted.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Xml;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.excel.om.api;

namespace oracle.adf.client.windows.excel.common.uimetadata.converter {
  static class WorkbookMetadataSerializer {

    /// <summary>
    /// These attribute names are shared by export and import. A document written with a different
    /// name reads that attribute as null, so its keys stop matching the workbook rows.
    /// </summary>
    private const string XmlAttributeID     = "ID";
    private const string XmlAttributeOrigin = "Origin";
    private const string XmlAttributeType   = "ElementType";

    /// <summary>
    /// Import selects this element with the literal path //CellComponent, so the two must stay
    /// equal.
    /// </summary>
    private const string XmlElementMetadataComponent = "CellComponent";

    
    /// <summary>
    /// Extracts the metadata items in this ExcelWorkbook and serializes it to 
    /// a string representation of an xml document.
    /// 
    /// </summary>
    /// <param name="workbook">the instance whose metadata should be derived</param>
    /// <param name="indent">indicates whether the xml should be formatted with indentation</param>
    /// <returns>a string representation of an xml document containing all metadata in workbook</returns>
    internal static string ExportUIMetadata(ExcelWorkbook workbook, bool indent) {
      if(workbook == null) {
        throw new ArgumentNullException("workbook");
      }

      XmlWriterSettings  xmlWriterSettings = new XmlWriterSettings();
      xmlWriterSettings.Indent           = indent;

      StringBuilder   builder = new StringBuilder();
      // The string in builder is complete only after ExtractUIMetadata closes the writer, which
      // flushes its buffered output.
      XmlWriter       writer  = XmlWriter.Create(builder, xmlWriterSettings);
      ExtractUIMetadata(workbook, writer);

      return builder.ToString();
    }

    /// <summary>
    /// Extracts the metadata items in this ExcelWorkbook and serializes it to 
    /// a byte[] representation of an xml document.
    /// 
    /// </summary>
    /// <param name="workbook">the instance whose metadata should be derived</param>
    /// <returns>a byte[] representation of an xml document containing all metadata in workbook</returns>
    internal static byte[] ExportUIMetadata(ExcelWorkbook workbook) {
      if(workbook == null) {
        throw new ArgumentNullException("workbook");
      }

      MemoryStream    output  = new MemoryStream();
      // UTF8Encoding(false) omits the byte-order mark, so the returned array starts directly with
      // the declaration written next.
      Encoding        encoding  = new UTF8Encoding(false);
      XmlTextWriter   writer    = new XmlTextWriter(output, encoding);
      writer.Formatting = Formatting.Indented;
      // XmlTextWriter writes no declaration by itself. A processing instruction named xml is
      // written as the declaration, and it must come before the root element.
      writer.WriteProcessingInstruction("xml", "version=\"1.0\" encoding=\"utf-8\"");
      ExtractUIMetadata(workbook, writer);

      // ToArray still works after the stream was closed, which happens when ExtractUIMetadata
      // closes the writer.
      return output.ToArray();
    }

    /// <summary>
    /// Writes the whole document into writer and then closes it, so the caller cannot write to it
    /// afterwards.
    /// </summary>
    private static void ExtractUIMetadata(ExcelWorkbook workbook, XmlWriter writer) {

      UIMetadataMgr uiMetadataMgr = new UIMetadataMgr(workbook);

      //
      // Start adfdi-spreadsheet-metadata element.
      //
      writer.WriteStartElement("adfdi-spreadsheet-metadata");
      //
      // with adfdi-spreadsheet-metadata attributes - workbook-schema-version.
      //
      writer.WriteStartAttribute("workbook-schema-version");
      writer.WriteString(uiMetadataMgr.GetSchemaVersion());
      writer.WriteEndAttribute();

      //
      // and with adfdi-spreadsheet-metadata attributes -
      // application-schema-version.
      //
      writer.WriteStartAttribute("application-schema-version");
      // Both version attributes below are written as literal strings on every export.
      writer.WriteString("15");
      writer.WriteEndAttribute();
      //
      // and with adfdi-spreadsheet-metadata attributes -
      // application-version.
      //
      writer.WriteStartAttribute("application-version");
      writer.WriteString("11.1.1.7.0.6882");
      writer.WriteEndAttribute();

      // A null result leaves the root element empty.
      MetadataSheetRow[] metadataItems = uiMetadataMgr.FindMetadataItems(null, null, null, true);
      if(metadataItems != null) {
        //
        // Process all metadata items
        //
        foreach (MetadataSheetRow metadataRow in metadataItems) {
          writer.WriteStartElement(XmlElementMetadataComponent);
          //
          // with metadata-item attributes - ElementType
          //
          writer.WriteStartAttribute(XmlAttributeType);
          writer.WriteString(metadataRow.ElementType);
          writer.WriteEndAttribute();

          //
          // with metadata-item attributes - ID
          //
          writer.WriteStartAttribute(XmlAttributeID);
          writer.WriteString(metadataRow.Id);
          writer.WriteEndAttribute();

          //
          // with metadata-item attributes - Origin
          //
          String originAddress = metadataRow.OriginAddress;
          // Origin is written only when present. On import, an absent Origin reads as null, which
          // ComposeKey turns into the same empty last segment.
          if(originAddress != null) {
            writer.WriteStartAttribute(XmlAttributeOrigin);
            writer.WriteString(originAddress);
            writer.WriteEndAttribute();
          }

          String metadataXml = metadataRow.Xml;
          // Row XML is read with a null XmlResolver, so no external resources are fetched.
          // WriteNode copies it as the CellComponent's content, and false means no DTD default
          // attributes are added. The reader uses document conformance, so row XML with more than
          // one root element throws here.
          if(!String.IsNullOrEmpty(metadataXml)) {
            TextReader tr = new StringReader(metadataXml);
            XmlReaderSettings xrs = new XmlReaderSettings();
            xrs.XmlResolver = null;
            XmlReader xr = XmlReader.Create(tr, xrs);
            writer.WriteNode(xr, false);
            xr.Close();
          }
          writer.WriteEndElement();
        }
      }

      //
      // End adfdi-spreadsheet-metadata element.
      //
      writer.WriteEndElement();

      // Closing flushes buffered output to the StringBuilder or stream that the callers read right
      // after this returns.
      writer.Close();
    }

    /// <summary>
    /// Imports the String xmlDoc representation of metadata items into this
    /// ExcelWorkbook's MetadataMap.
    /// 
    /// Metadata rows of the workbook that have no matching CellComponent element
    /// in the doc are deleted; matching rows whose xml differs are updated.
    /// 
    /// </summary>
    /// <param name="xmlDoc">the String to be imported into the workbook.</param>
    /// <param name="workbook">the instance whose metadata should be updated</param>
    internal static void ImportUIMetadata(String xmlDoc, ExcelWorkbook workbook) {
      if(xmlDoc == null) {
        throw new ArgumentNullException("xmlDoc");
      }

      if(workbook == null) {
        throw new ArgumentNullException("workbook");
      }

      // The whole document is read into mdMap before any row changes. A parse error or a duplicate
      // key therefore throws before the workbook is touched.
      Hashtable mdMap = new Hashtable();
      XmlDocument document = new XmlDocument();
      document.XmlResolver = null;
      document.LoadXml(xmlDoc);
      // Matches CellComponent elements at any depth, not only children of the root.
      XmlNodeList cellComponents = document.SelectNodes("//CellComponent");

      foreach (XmlNode xmlNode in cellComponents) {
        String elementType = null;
        String id = null;
        String origin = null;

        XmlAttributeCollection attributes = xmlNode.Attributes;
        if (attributes[XmlAttributeType] != null) {
          elementType = attributes[XmlAttributeType].Value;
        }

        if (attributes[XmlAttributeID] != null) {
          id = attributes[XmlAttributeID].Value;
        }

        if (attributes[XmlAttributeOrigin] != null) {
          origin = attributes[XmlAttributeOrigin].Value;
        }

        String rawXml = xmlNode.InnerXml;
        // The trimmed text is both what is compared with the matching row's XML and what is stored
        // into it.
        String newXml = TrimXml(rawXml);

        String key    = ComposeKey(elementType, id, origin);
        // Hashtable.Add throws ArgumentException when two elements share type, ID and origin, for
        // example two elements both keyed Button|b1|.
        mdMap.Add(key, newXml); 
      }

      // Returning early means a document with no CellComponent elements leaves every row in place
      // instead of deleting them all.
      if(mdMap.Count == 0) {
        //
        // Nothing to process.
        //
        return;
      }

      UIMetadataMgr uiMetadataMgr = new UIMetadataMgr(workbook);
      // Elements with no matching row are never added; only existing rows are updated or deleted.
      MetadataSheetRow[] extantMds = uiMetadataMgr.FindMetadataItems(null, null, null, false);
      foreach (MetadataSheetRow mdSheetRow in extantMds) {
        String elementType = mdSheetRow.ElementType;
        String id = mdSheetRow.Id;
        String origin = mdSheetRow.OriginAddress;
        String key = ComposeKey(elementType, id, origin);

        if(mdMap.Contains(key)) {
          String newXml = mdMap[key] as String;
          String oldXml = mdSheetRow.Xml;
          // The comparison is ordinal, and a row is written only when its text actually differs.
          if(!String.Equals(oldXml, newXml)) {
            mdSheetRow.Xml = newXml;
          }
        }
        else {
          Logger.CommonLogger.LogVerbose("Deleted obsolete mdRow: {0}", new object[] { key });
          mdSheetRow.Delete();
        }
      }
    }

    /// <summary>
    /// Composes a single string key from it's segmented components.
    /// </summary>
    /// <param name="type">metadata sheet "ElementType"</param>
    /// <param name="id">metadata sheet "ID"</param>
    /// <param name="origin">metadata sheet "Origin"</param>
    /// <returns>a String key comprised of type, id and origin</returns>
    private static String ComposeKey(String type, String id, String origin) {
      // StringBuilder treats a null start string as empty, and appending null adds nothing. So
      // type Button, ID b1 and no origin give Button|b1|, and a null value yields the same key as
      // an empty one.
      StringBuilder value = new StringBuilder(type);
      value.Append( "|"
          ).Append(id
          ).Append("|"
          ).Append(origin);
        
      return value.ToString();
    }

    /// <summary>
    /// Removes all unwanted cr/lf/whitespace from the inStr. It will not
    /// remove content/white-space that is within element tags.
    /// </summary>
    /// <param name="inStr">the string to be trimmed</param>
    /// <returns>the trimmed string instance</returns>
    private static String TrimXml(String inStr) {
      //
      // remove trailing and beginning white space.
      //
      String wsChars    = "\r\n ";
      // Only CR, LF and space are trimmed at the ends; tabs stay.
      String newString  = inStr.Trim(wsChars.ToCharArray());

      //
      // remove white space adjacent to new-line characters which collapse to
      // single spaces when viewing the xml.
      // remove any interior white space in tags.
      //
      char[] charArray = newString.ToCharArray();
      int    length    = charArray.Length;
      StringBuilder   builder = new StringBuilder();
      // After a CR or LF, spaces are dropped until the next other character, and CR and LF
      // themselves are always dropped. For example, "<a>\r\n
      // <b/>\r\n</a>" becomes "<a><b/></a>" and "<a>\n x y</a>" becomes "<a>x y</a>". Spaces before
      // any newline, as in "<a> x</a>", are kept.
      bool            isNewLineOccurred = false;
      for(int i = 0; i < length; i++) {
        Char curChar = charArray[i];
        if(curChar == '\r' || curChar == '\n') {
          isNewLineOccurred = true;
        }
        else if(curChar == ' ') {
          if(!isNewLineOccurred) {
            builder.Append(curChar);
          }
        }
        else if(curChar == '<') {
          // A '<' ends the newline state, so spaces after it, such as those between a tag name and
          // its attributes, are kept again.
          isNewLineOccurred = false;
          builder.Append(curChar);
        }
        else {
          isNewLineOccurred = false;
          builder.Append(curChar);
        }
      }

      return builder.ToString();
    }
  }
}
