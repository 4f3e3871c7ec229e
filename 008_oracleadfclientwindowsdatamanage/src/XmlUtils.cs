/*
 * Gives forward-only XmlReader parsing code assertions that the reader sits on an expected start
 * or end element, a way to fetch required attributes, a Read that fails loudly at end of input,
 * and a way to skip leftover nodes. Element text is URL-encoded as UTF-8 when written and decoded
 * when read, so the write and read helpers must be used as a pair. A normal read is VerifyElement
 * on the start tag, then ReadXmlValue, which leaves the reader on the end tag, then
 * VerifyEndElement, then Read past it. ReadXmlElementValue wraps that whole sequence. Each failure
 * throws a DataManagerErrors exception that carries the expected and actual names.
 */
using System;
using System.Xml;
using System.Diagnostics.CodeAnalysis;
using System.Web;
using System.Text;
using oracle.adf.client.windows.datamanager.res;
using oracle.adf.client.windows.common.logging;


namespace oracle.adf.client.windows.datamanager
{
    /// <summary>
    /// Contains utility methods for XML processing.
    /// </summary>
    static class XmlUtils
    {
        #region format checks:

        /// <summary>
        /// Verify that the specified xmlreader element name is the specified name. 
        /// </summary>
        /// <param name="xmlreader">The xmlreader.</param>
        /// <param name="elemName">Name of the element expected.</param>
        /// <exception cref="DataManagerErrors.XmlElementTypeNotFoundException">if current node is not an element</exception>
        /// <exception cref="DataManagerErrors.XmlElementNameNotFoundException">if current node does not have the expected name</exception>
        [SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase", MessageId = "LocalName")]
        public static void VerifyElement(XmlReader xmlreader, string elemName)
        {
            // The node type is checked before the name. A text, whitespace or end node therefore
            // reports a type mismatch rather than a misleading name mismatch.
            if (xmlreader.NodeType != XmlNodeType.Element)
            {
                throw new DataManagerErrors.XmlElementTypeNotFoundException(elemName, xmlreader.LocalName, xmlreader.NodeType);
            }
            // The match is on LocalName, ordinal and case-insensitive. Namespace prefixes are
            // ignored, and "row" is accepted where "Row" is expected.
            if (!xmlreader.LocalName.Equals(elemName, StringComparison.OrdinalIgnoreCase))
            {
                throw new DataManagerErrors.XmlElementNameNotFoundException(elemName, xmlreader.LocalName);
            }
        }

        /// <summary>
        /// Verify that the specified xmlreader element name is the specified name, and is not an empty element. 
        /// </summary>
        /// <param name="xmlreader">The xmlreader.</param>
        /// <param name="elemName">Name of the element expected.</param>
        /// <exception cref="DataManagerErrors.XmlElementTypeNotFoundException">if current node is not an element</exception>
        /// <exception cref="DataManagerErrors.XmlElementNameNotFoundException">if current node does not have the expected name</exception>
        /// <exception cref="DataManagerErrors.UnexpectedEmptyElementException">if elemName does not have expected non-empty content</exception>
        public static void VerifyElementNonEmpty(XmlReader xmlreader, string elemName)
        {
            VerifyElement(xmlreader, elemName);
            // IsEmptyElement is true only for the self-closing form. "<Table/>" is rejected here,
            // but "<Table></Table>" passes.
            if (xmlreader.IsEmptyElement)
            {
                throw new DataManagerErrors.UnexpectedEmptyElementException(xmlreader.LocalName);
            }
        }

        /// <summary>
        /// Verify that the current node is an end element with the specified name. 
        /// </summary>
        /// <param name="xmlreader">The xmlreader.</param>
        /// <param name="elemName">Name of the element expected.</param>
        /// <exception cref="DataManagerErrors.XmlEndElementTypeNotFoundException">if current node is not an end element</exception>
        /// <exception cref="DataManagerErrors.XmlEndElementNameNotFoundException">if current node does not have the expected name</exception>
        [SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase")]
        public static void VerifyEndElement(XmlReader xmlreader, string elemName)
        {
            // This mirrors VerifyElement for end tags: type first, then a case-insensitive local
            // name. It is used after ReadString has moved the reader onto the closing tag.
            if (xmlreader.NodeType != XmlNodeType.EndElement)
            {
                throw new DataManagerErrors.XmlEndElementTypeNotFoundException(elemName, xmlreader.LocalName, xmlreader.NodeType);
            }
            if (!xmlreader.LocalName.Equals(elemName, StringComparison.OrdinalIgnoreCase))
            {
                throw new DataManagerErrors.XmlEndElementNameNotFoundException(elemName, xmlreader.LocalName);
            }
        }

        /// <summary>
        /// Gets the required attribute.
        /// </summary>
        /// <param name="xmlreader">The xmlreader.</param>
        /// <param name="attrName">Name of the attribute.</param>
        /// <returns></returns>
        /// <exception cref="DataManagerErrors.XmlMissingRequiredAttributeException">if reader has no value for attribute attrName</exception>
#pragma warning disable 1591
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Shared Code with Web Service")]
#pragma warning restore 1591
        public static string GetRequiredAttribute(XmlReader xmlreader, string attrName)
        {
            // GetAttribute returns null when the attribute is absent. An empty value such as
            // attr="" is treated the same way and also throws.
            string attrValue = xmlreader.GetAttribute(attrName);
            if (String.IsNullOrEmpty(attrValue))
            {
                throw new DataManagerErrors.XmlMissingRequiredAttributeException(attrName, xmlreader.LocalName);
            }
            return attrValue;
        }

        #endregion format checks:


        #region Discard/Read


        /// <summary>
        /// Reads the next node, verifying that there is one.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <exception cref="DataManagerErrors.UnexpectedEndOfResponseException">if have reached end of XML</exception>
        public static void Read(XmlReader reader)
        {
            // A false return from Read means input ended. Turning it into an exception spares
            // every caller from checking the return value on each step.
            if (!reader.Read())
            {
                throw new DataManagerErrors.UnexpectedEndOfResponseException();
            }
        }

        /// <summary>
        /// Reads through the remaining nodes of the reader and discards them.
        /// </summary>
        /// <param name="reader">XMLReader to discard</param>
        /// <param name="caller">the caller</param>
        public static void Discard(XmlReader reader, string caller)
        {
            // Consumes every remaining node until EOF, leaving the reader exhausted. The log text
            // is built only when verbose logging is on, so skipping costs no string work
            // otherwise. A null caller is logged under the label "XmlUtils.Discard".
            while (!reader.EOF)
            {
                if (Logger.CommonLogger.IsVerbose)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat("{0}: ignoring unexpected XML:", (caller == null) ? "XmlUtils.Discard" : caller);
                    sb.AppendFormat(" NodeType={0} Name={1} Value='{2}'", reader.NodeType.ToString(), reader.Name, reader.Value);
                    Logger.CommonLogger.LogVerbose(sb.ToString());
                }
                // Each pass advances one node. At end of input Read returns false and EOF becomes
                // true, which ends the loop.
                reader.Read();
            }
        }

        #endregion Discard/Read


        #region xml element content

        /// <summary>
        /// returns the decoded current value of this reader. 
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <returns>decoded current value of this reader</returns>
        public static string GetXmlValue(XmlReader reader)
        {
            // Decodes the current node's Value without moving the reader. This differs from
            // ReadXmlValue, which consumes element content.
            string strVal = reader.Value;
            return DecodeXmlValue(strVal);
        }

        /// <summary>
        /// Reads the current xml reader content string and url unescape it if not null.
        /// </summary>
        /// <param name="reader">The xml reader.</param>
        /// <returns>url unescaped value of the passed in encoded value. Null if passed in encoded string value is null</returns>
        public static string ReadXmlValue(XmlReader reader)
        {
            // ReadString gathers the text content of the current element and leaves the reader on
            // its end tag. Callers must still verify and step past that end tag themselves.
            string encodedVal = reader.ReadString();
            return DecodeXmlValue(encodedVal);
        }

        /// <summary>
        /// Verify Element has expected type and name, and read its contents.
        /// (Note this only works if the element has a single String child node.)
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="elemName">Name of the elem.</param>
        /// <returns></returns>
        public static string ReadXmlElementValue(XmlReader reader, string elemName)
        {
            VerifyElement(reader, elemName);

            // A self-closing element has no end tag, so VerifyEndElement would fail on it. A
            // single Read steps past it instead, and the result is String.Empty, never null.
            if (reader.IsEmptyElement)
            {
                // don't expect to need to do this yet, but it's not the caller's job!
                reader.Read();
                return String.Empty;
            }

            // Here the reader sits on the end tag, which is verified and then skipped, leaving the
            // reader on the next node. For example, "<Text>a+b%26c</Text><Next/>" returns "a b&c"
            // with the reader on Next.
            string value = ReadXmlValue(reader);
            VerifyEndElement(reader, elemName);
            reader.Read();

            return value;
        }



        /// <summary>
        /// Writes the xml value. Value is encoded as per the web page text protocol defined table 2-2.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="value">The value.</param>
        public static void WriteXmlValue(XmlWriter writer, string value)
        {
            // Null and empty values write no content, so the element is written with nothing
            // inside. Reading it back with ReadXmlElementValue gives String.Empty, so null does
            // not survive a round trip.
            if (!String.IsNullOrEmpty(value))
            {
                // per spec table 2-2, encode as UTF-8
                string encodedVal = HttpUtility.UrlEncode(value, Encoding.UTF8);
                // WriteRaw skips XmlWriter escaping, which is why the value is URL-encoded first:
                // <, > and & become percent escapes and spaces become '+'. For example, "a & b" is
                // written as "a+%26+b".
                writer.WriteRaw(encodedVal);
            }
        }

        /// <summary>
        /// Writes the xml element value.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="elemName">Name of the elem.</param>
        /// <param name="value">The value.</param>
        public static void WriteXmlElementValue(XmlWriter writer, string elemName, string value)
        {
            // The start tag, encoded value and end tag are written as one unit. This is the exact
            // shape ReadXmlElementValue expects.
            writer.WriteStartElement(elemName);
            XmlUtils.WriteXmlValue(writer, value);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Decodes the string value in Xml. Also handles null or empty string gracefully.
        /// </summary>
        /// <param name="encodedVal">The encoded val.</param>
        /// <returns>decoded string. Null if the provided encoded string is null.</returns>
        private static string DecodeXmlValue(string encodedVal)
        {
            // per spec table 2-2, encode as UTF-8, but don't decode null as the empty string
            if (String.IsNullOrEmpty(encodedVal)) return encodedVal;

            // UrlDecode turns '+' back into a space and %xx sequences back into UTF-8 characters,
            // so "a+%26+b" becomes "a & b". A literal '+' in unencoded text would also turn into a
            // space, which is why values must be written through WriteXmlValue.
            return HttpUtility.UrlDecode(encodedVal, Encoding.UTF8);
        }

        #endregion xml element content
    }
}
