/*
 * Base for converters that change the metadata as an XmlDocument in code instead of through a
 * stylesheet. A subclass still implements TryConvertMetadata, editing a loaded document and
 * passing it to WriteConvertedDoc to get back the string that the next converter in the chain
 * reads.
 */
using System;
using System.Xml;
using System.Text;
using System.IO;

namespace oracle.adf.client.windows.excel.common.uimetadata.converter
{
    /// <summary>
    /// Extends <see cref="MetadataConverter"/> to improve support when
    /// implementing conversions in pure code as opposed to using XSLT.
    /// </summary>
   internal abstract class CodeBasedMetadataConverter : MetadataConverter
   {
      internal CodeBasedMetadataConverter(string fromVersion, string toVersion)
         : base(fromVersion, toVersion)
      {
      }

      protected String WriteConvertedDoc(XmlDocument doc)
      {
         // Set before writing; default writer settings add no indentation of their own.
         doc.PreserveWhitespace = true;
         XmlWriterSettings settings = new XmlWriterSettings();
         StringBuilder convertedBuilder = new StringBuilder();
         XmlWriter xw = XmlWriter.Create(convertedBuilder, settings);
         doc.WriteTo(xw);
         // Closing flushes buffered output into the builder; reading the builder before this could
         // return truncated XML.
         xw.Close();
         return convertedBuilder.ToString();
      }
   }
}
