/*
 * Parses a server error report from XML into a tree of throwable objects and renders it as text.
 * ReadThrowable picks the class from the element name. The constructor then reads the attributes
 * and walks the child elements, and JavaJboException extends both steps through virtual overrides
 * that the base constructor calls. A Cause element nests one more throwable and a Details element
 * nests a list, each read by calling ReadThrowable again, so the reader moves strictly forward
 * through one element subtree. ToString dumps every parsed field for logging, while
 * GetDisplayMessage builds user text that follows the cause chain and the details.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.datamanager.exception;

// ---------------------------------------------------------------------
// ---    File: JavaThrowable.cs
// ---    Description: Content type for strong typed JavaThrowable schema type
// ---------------------------------------------------------------------

namespace oracle.adf.client.windows.datamanager
{


    public class JavaThrowable
    {
        /** Captures the error message which was localized on server.
         */
        public string LocalizedMessage { get; private set; }

        /** Indicates that either of the server-side throwable handler which
         *  could convert the original server-side throwable into a displayable
         *  message exists and has the opportunity to change the message text
         *  sent by the server. The message text might or might not be changed
         *  by throwable handlers.
         */
        public bool CustomHandlerExists { get; private set; }

        /** Contains the actual message to be displayed, which may or may not be
         *  the same as LocalizedMessage.
         */
        public string DisplayMessage { get; private set; }

       
        /** Contains the actual message to be displayed, which may or may not be
         * the same as DisplayMessageDetails
         */
        public string DisplayMessageDetails { get; private set; }


        /** Captures Fully qualified Java Class of the Throwable or Exception
         *
         */
        public string JavaClassName { get; private set; }
 
        /** Captures Cause of Current throwable
         *  The cause is uses by getCause() API, hence named as such.
         */
        public JavaThrowable Cause { get; private set; }

        /** Determines if the client need to read the content of the error or not.
         */
        internal bool HasSerializedChildElements { get; private set; }

        /// <summary>
        /// All parsing happens inside the constructor, with the reader on the throwable's start
        /// element. On return the reader rests on that element's end tag, or on the start element
        /// itself when the element is empty. An empty element returns before ReadAttributes, so
        /// even its type attribute is left unread and HasSerializedChildElements stays false.
        /// </summary>
        protected JavaThrowable(XmlReader xmlreader)
        {
            if (xmlreader.IsEmptyElement)
                return;
            // Attributes must be read first, while the reader is still on the start element; once
            // ReadChildElements advances, GetAttribute would look at a child node instead.
            ReadAttributes(xmlreader);
            ReadChildElements(xmlreader);
        }

        /// <summary>
        /// This is virtual and called from the base constructor, so an override runs before the
        /// derived constructor body; anything that body assigned would replace the parsed values.
        /// </summary>
        protected virtual void ReadAttributes(XmlReader xmlreader)
        {
            JavaClassName = xmlreader.GetAttribute("type");
        }

        /// <summary>
        /// Walks the direct children until the matching end tag. Each child goes to
        /// ReadChildElement, which must consume that child's content so the next Read lands on a
        /// sibling or the closing tag. An unknown child throws, any known one marks the throwable
        /// as carrying content, and text, whitespace and other node kinds are only logged.
        /// </summary>
        private void ReadChildElements(XmlReader xmlreader)
        {
            string currElem = xmlreader.LocalName;
            while (xmlreader.Read())
            {
                switch (xmlreader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (!ReadChildElement(xmlreader))
                            throw new InvalidChildElementException(currElem, xmlreader.LocalName);
                        HasSerializedChildElements = true;
                        continue;

                    case XmlNodeType.EndElement:
                        // Confirms that the end tag belongs to this element, which catches a
                        // reader that has drifted to a different nesting level.
                        XmlUtils.VerifyEndElement(xmlreader, currElem);
                        return;

                    default:
                        Logger.CommonLogger.LogVerbose("Unexpected node type: "
                                                        + xmlreader.NodeType);
                        continue;
                }
            }
        }

        /// <summary>
        /// Returns false instead of throwing for an unknown name, so an override can try its own
        /// elements after calling this one; the caller throws only when every level declines. Names
        /// match without regard to case, so "text" and "TEXT" both fill LocalizedMessage, and a
        /// repeated element simply overwrites the earlier value.
        /// </summary>
        protected virtual bool ReadChildElement(XmlReader xmlreader)
        {
            string child = xmlreader.LocalName;
            if (child.Equals("Text", StringComparison.OrdinalIgnoreCase))
            {
                ReadLocalizedMessage(xmlreader);
            }
            else if (child.Equals("DisplayMessage", StringComparison.OrdinalIgnoreCase))
            {
                ReadDisplayMessage(xmlreader);
            }
            else if (child.Equals("DisplayMessageDetails", StringComparison.OrdinalIgnoreCase))
            {
                ReadDisplayMessageDetails(xmlreader);
            }
            else if (child.Equals("Cause", StringComparison.OrdinalIgnoreCase))
            {
                ReadCause(xmlreader);
            }
            else
            {
                return false;
            }

            return true;
        }

        private void ReadLocalizedMessage(XmlReader xmlreader)
        {
            LocalizedMessage = XmlUtils.ReadXmlValue(xmlreader);
        }

        private void ReadDisplayMessage(XmlReader xmlreader)
        {
            // The flag becomes true only for the text "true" in any case; a missing or empty
            // value, or any other text such as "yes", gives false.
            string handlerExists = xmlreader.GetAttribute("handlerExists");
            if (string.IsNullOrEmpty(handlerExists))
                CustomHandlerExists = false;
            else
                CustomHandlerExists = handlerExists.Equals("true",
                                        StringComparison.OrdinalIgnoreCase);

            // If the handler writes a null message, the client should honor that and
            // not fall back to displaying the localized bundled message.

            string isNullMessage = xmlreader.GetAttribute("nullMessage");
            // The element text is read even when it is discarded, so the reader still moves past
            // it.
            if (! (string.IsNullOrEmpty(isNullMessage)) && isNullMessage.Equals("true",
                                        StringComparison.OrdinalIgnoreCase))
            {
                DisplayMessage = null;
                // discard the innerText
                XmlUtils.ReadXmlValue(xmlreader);
            }
            else
                DisplayMessage = XmlUtils.ReadXmlValue(xmlreader);
        }

        private void ReadDisplayMessageDetails(XmlReader xmlreader)
        {
            DisplayMessageDetails = XmlUtils.ReadXmlValue(xmlreader);
        }

        /// <summary>
        /// Keeps the nested throwable only when it actually held child elements, so an empty or
        /// childless one leaves Cause null. The reader must end on the Cause end tag, because
        /// ReadChildElements reads on from there.
        /// </summary>
        private void ReadCause(XmlReader xmlreader)
        {
            // Reset first, so a later Cause element that turns out empty clears a value set by an
            // earlier one.
            Cause = null;

            // empty cause?
            if (xmlreader.IsEmptyElement)
                return;

            // need to advance to the type of underlying Exception/Throwable
            if (!xmlreader.Read())
                return;
            xmlreader.MoveToContent();

            // empty cause?
            if (xmlreader.NodeType == XmlNodeType.EndElement
             && xmlreader.LocalName.Equals("Cause", StringComparison.OrdinalIgnoreCase))
                return;

            // The nested constructor leaves the reader on the inner throwable's end tag, or on its
            // start tag when it is empty. A Read below, past any whitespace, must therefore reach the Cause end
            // tag, and a second child element reaches the throw instead.
            JavaThrowable cause = ReadThrowable(xmlreader);
            if (cause.HasSerializedChildElements)
                Cause = cause;

            xmlreader.Read();
            xmlreader.MoveToContent();

            if (xmlreader.NodeType == XmlNodeType.EndElement)
            {
                XmlUtils.VerifyEndElement(xmlreader, "Cause");
                return;
            }

            // This should not happen... the schema only allows 1 child, but just in case...
            throw new InvalidChildElementException(xmlreader.NodeType.ToString());
        }

        /// <summary>
        /// This is the entry point for building throwables from XML, since neither constructor is
        /// public. It needs the reader on a start element and picks the class by case-insensitive
        /// element name, throwing for any other name or node type.
        /// </summary>
        internal static JavaThrowable ReadThrowable(XmlReader xmlreader)
        {
            if (xmlreader.NodeType != XmlNodeType.Element)
                throw new InvalidChildElementException(xmlreader.NodeType.ToString());

            string child = xmlreader.LocalName;
            if (child.Equals("JavaThrowable", StringComparison.OrdinalIgnoreCase))
            {
                return new JavaThrowable(xmlreader);
            }
            if (child.Equals("JavaJboException", StringComparison.OrdinalIgnoreCase))
            {
                return new JavaJboException(xmlreader);
            }

            throw new InvalidChildElementException(child);
        }

        /// <summary>
        /// Null fields are printed as the word "null", so a dump shows which parts the server left
        /// out; the cause is expanded recursively through its own ToString.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("localized message: ").Append(LocalizedMessage == null ? "null" : LocalizedMessage).Append("; ");
            sb.Append("display message: ").Append(DisplayMessage == null ? "null" : DisplayMessage).Append("; ");
            sb.Append("java class name: ").Append(JavaClassName == null ? "null" : JavaClassName).Append("; ");
            sb.Append("cause: ").Append(Cause == null ? "null" : Cause.ToString());

            return sb.ToString();
        }

        /// <summary>
        /// Produces one display message per entry, each ended by a line break; an empty list gives
        /// an empty string and a null list throws.
        /// </summary>
        public static string DumpThrowableList(List<JavaThrowable> list)
        {
            if (list == null)
                throw new ArgumentNullException("list");

            StringBuilder sb = new StringBuilder();
            foreach (JavaThrowable e in list)
                sb.AppendLine(e.GetDisplayMessage());

            return sb.ToString();
        }

        /// <summary>
        /// Recurses down the cause chain. For class name "X" with message "m" whose cause has "Y"
        /// and "n", the result is "X: m", a line break, then "Cause: Y: n". A null class name or
        /// message appends nothing in its place.
        /// </summary>
        public virtual string GetDisplayMessage()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(JavaClassName).Append(": ").Append(LocalizedMessage);
            if (Cause != null)
            {
                sb.AppendLine();
                sb.Append("Cause: ").Append(Cause.GetDisplayMessage());
            }

            return sb.ToString();
        }
    }


    /// <summary>
    /// A variant of the error report that also carries an error code, prefix, row key, attribute
    /// id, severity and a list of detail throwables. All of them are filled through the overridden
    /// read steps while the base constructor runs.
    /// </summary>
    public class JavaJboException : JavaThrowable
    {
        /** The errorCode is the JBO message ID uniquely identifying an error message.
         *  The ErrorCode is paired with the Prefix for English error messages strings.
         *  The ErrorCode alone provides a complete identifier for a message resource key.
         *  The format of the ErrorCode is arbitrary and determined by the product.
         * This is used in client code to map errors to suitable display text.
         */
        string m_errorCode;

        /** The ProductCode is the prefix part of an English message resource key.
         */
        string m_productCode;

        /** The row key of the row which caused the error
         */
        string m_rowKey;

        /** Classifies how serious an error is.
         */
        JboSeverity m_jboSeverity;

        /** JBO internal identifier for the attribute which contributed to the error.
         *  This string value can be used by code running on the Client side
         *  to identify the attribute.
         */
        public string AttributeId { get; private set; }

        private List<JavaThrowable> m_details;
        /// <summary>
        /// Null both when no Details element arrived and when that element held no entries, so
        /// callers need only a null check.
        /// </summary>
        public List<JavaThrowable> Details
        {
            get { return m_details; }
            private set { m_details = value; }
        }

        /// <summary>
        /// Stays at Error, the enum's zero value, unless the severity attribute says otherwise.
        /// </summary>
        public JboSeverity Severity
        {
            get { return m_jboSeverity; }
            private set { m_jboSeverity = value; }
        }

        /// <summary>
        /// The body is empty because the base constructor does all the parsing through the
        /// overrides below.
        /// </summary>
        internal JavaJboException(XmlReader xmlreader)
            : base(xmlreader)
        {
        }

        /// <summary>
        /// The base type attribute is read first, then the JBO attributes, all while the reader is
        /// still on the start element.
        /// </summary>
        protected override void ReadAttributes(XmlReader xmlreader)
        {
            base.ReadAttributes(xmlreader);
            ReadJboAttributes(xmlreader);
        }

        private void ReadJboAttributes(XmlReader xmlreader)
        {
            m_errorCode = xmlreader.GetAttribute("errorCode");
            m_productCode = xmlreader.GetAttribute("prefix");
            m_rowKey = xmlreader.GetAttribute("rowKey");
            AttributeId = xmlreader.GetAttribute("attributeId");

            // Only "warning", in any case, changes the severity; a missing value or any other
            // text, "error" included, leaves Error.
            string severity = xmlreader.GetAttribute("severity");
            if (!string.IsNullOrEmpty(severity) && severity.Equals("warning", StringComparison.OrdinalIgnoreCase))
                Severity = JboSeverity.Warning;
        }

        /// <summary>
        /// Tries the shared child names first and adds Details; returning false for anything else
        /// lets the base loop throw.
        /// </summary>
        protected override bool ReadChildElement(XmlReader xmlreader)
        {
            if (base.ReadChildElement(xmlreader))
                return true;

            string children = xmlreader.LocalName;
            if (children.Equals("Details", StringComparison.OrdinalIgnoreCase))
            {
                ReadDetails(xmlreader);
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Each entry is built through ReadThrowable, so a detail can itself be a JBO exception
        /// with its own details and cause.
        /// </summary>
        private void ReadDetails(XmlReader xmlreader)
        {
            Details = null;

            // empty details?
            if (xmlreader.IsEmptyElement)
                return;

            // The list is created only for a non-empty element; one holding only whitespace ends
            // as null through the count check below.
            Details = new List<JavaThrowable>();
            while (xmlreader.Read())
            {
                switch (xmlreader.NodeType)
                {
                    case XmlNodeType.Element:
                        {
                            string child = xmlreader.LocalName;

                            // Can be JavaThrowable if the ContainerViewException class was used
                            // (server generated Java error being returned without
                            //  a client-passed -errorCode value, or the handler wants to supply
                            //  display detail packets, because DisplayMessageType was custom).
                            if (child.Equals("JavaJboException", StringComparison.OrdinalIgnoreCase)
                                || child.Equals("JavaThrowable", StringComparison.OrdinalIgnoreCase))

                            {
                                // The constructor leaves the reader on this entry's end tag, or on
                                // its start tag when it is empty, so the next loop Read moves on
                                // to the following entry.
                                JavaThrowable t = ReadThrowable(xmlreader);
                                Details.Add(t);
                            }
                            else
                            {
                                throw new InvalidChildElementException("Details", child);
                            }

                            break;
                        }
                    case XmlNodeType.EndElement:
                        XmlUtils.VerifyEndElement(xmlreader, "Details");
                        // Turns an empty list into null, so Details is never an empty list.
                        if (Details.Count == 0)
                            Details = null;
                        return;

                    default:
                        Logger.CommonLogger.LogVerbose("Unexpected node type: "
                                                        + xmlreader.NodeType);
                        continue;
                }
            }
        }

        /// <summary>
        /// Appends the JBO fields on a new line after the base dump. Each detail follows with the
        /// prefix "Detail: " and no separator between details, and a missing list prints "Details:
        /// null".
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(base.ToString());
            if (sb.Length > 0)
                sb.AppendLine();
            sb.Append("product code: ").Append(m_productCode == null ? "null" : m_productCode).Append("; ");
            sb.Append("error code: ").Append(m_errorCode == null ? "null" : m_errorCode).Append("; ");
            sb.Append("severity: ").Append(m_jboSeverity.ToString()).Append("; ");
            sb.Append("row key: ").Append(m_rowKey == null ? "null" : m_rowKey).Append("; ");
            sb.Append("attribute id: ").Append(AttributeId == null ? "null" : AttributeId).Append("; ");
            if (Details != null)
            {
                sb.AppendLine();
                foreach (JavaThrowable e in Details)
                    sb.Append("Detail: ").Append(e.ToString());
            }
            else
                sb.Append("Details: null");

            return sb.ToString();
        }

        /// <summary>
        /// Adds each detail's own display message on a new line after the base text and its cause
        /// chain, so nested details appear in depth-first order.
        /// </summary>
        public override string GetDisplayMessage()
        {
            StringBuilder sb = new StringBuilder(base.GetDisplayMessage());
            if (Details != null)
            {
                foreach (JavaThrowable e in Details)
                {
                    sb.AppendLine();
                    sb.Append("Detail: ").Append(e.GetDisplayMessage());
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Error is zero, so a new instance, or one with no usable severity attribute, counts as an
        /// error.
        /// </summary>
        public enum JboSeverity
        {
            Error = 0,
            Warning = 1
        }
    }
}
