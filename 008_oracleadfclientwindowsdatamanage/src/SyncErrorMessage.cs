/*
 * Holds one server-side validation message made of a summary, a detail, a severity and an
 * attribute id, and compares messages by value. Equals checks all four fields, and GetHashCode
 * hashes the ToString text built from the same four fields, so messages that compare equal hash
 * alike. The static helpers convert whole lists to and from XML through XmlHelper, always under
 * the "ErrorsList" element name, so text written by GetXmlFromErrorList uses the root name that
 * GetErrorListFromXml expects. PackMessageList joins only the summaries, for a single-line
 * display.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Collections.Generic;
using oracle.adf.client.windows.common;

namespace oracle.adf.client.windows.datamanager
{
    /// <summary>
    /// This represents a server-side validation issue, 
    /// and can be returned to the client to display a hint about what was wrong.
    /// </summary>
    public class SyncErrorMessage
    {
        /// <summary>
        /// Name of the XML element that holds a serialized list of error messages.
        /// </summary>
        private const string XmlElementErrorsList = "ErrorsList";

        /// <summary>
        /// summary line of the error message.
        /// </summary>
        private string m_summary;

        /// <summary>
        /// detailed message string that holds more information about the message type. 
        /// </summary>
        private string m_detail;

        /// <summary>
        /// message severity type. 
        /// </summary>
        private MessageSeverity m_messageSeverity;

        /// <summary>
        /// reference to the attribute id this message is associated with.
        /// </summary>
        private String m_attributeId;

        /// <summary>
        /// Instantiates a new synchronization error message.
        /// </summary>
        /// <param name="summary">The summary.</param>
        /// <param name="detail">The detail.</param>
        /// <param name="severity">The severity.</param>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public SyncErrorMessage(String summary, String detail, MessageSeverity severity)
        {
            // Values go through the property setters, which store them unchanged. A null summary
            // or detail is accepted and shows as "null" in ToString.
            Summary = summary;
            Detail = detail;
            Severity = severity;
        }

        /// <summary>
        /// Specialized constructor with the attribute messages identifier.
        /// </summary>
        /// <param name="summary">The error message string.</param>
        /// <param name="detail">The detail.</param>
        /// <param name="severity">The message severity.</param>
        /// <param name="attributeId">The attribute id reference.</param>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public SyncErrorMessage(String summary, String detail, MessageSeverity severity, String attributeId)
            : this(summary, detail, severity)
        {
            // The three-argument constructor runs first, so all four fields are set by the end. A
            // null attribute id is allowed.
            AttributeId = attributeId;
        }

        /// <summary>
        /// Specialized constructor with severity level set to Error and no 
        /// detail.
        /// </summary>
        /// <param name="summary">summary string for sync error</param>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public SyncErrorMessage(String summary)
            : this(summary, null, MessageSeverity.Error)
        {
        }

        /// <summary>
        /// gets or sets summary string.
        /// </summary>
        public String Summary
        {
            get
            {
                return m_summary;
            }
            set
            {
                m_summary = value;
            }
        }

        /// <summary>
        /// gets or sets detail string.
        /// </summary>
        public String Detail
        {
            get
            {
                return m_detail;
            }
            set
            {
                m_detail = value;
            }
        }

        /// <summary>
        /// gets or sets message severity
        /// </summary>
        public MessageSeverity Severity
        {
            get
            {
                return m_messageSeverity;
            }
            set
            {
                m_messageSeverity = value;
            }
        }

        /// <summary>
        /// get or sets attribute id.
        /// </summary>
        public String AttributeId
        {
            get
            {
                return m_attributeId;
            }

            set
            {
                m_attributeId = value;
            }
        }

        /// <summary>
        /// Check if the specified object is equal to this <see cref="SyncErrorMessage"/> object.
        /// </summary>
        /// <param name="obj">The object to compare with this <see cref="SyncErrorMessage"/></param>
        /// <returns>
        /// True if the specified object is equal to this <see cref="SyncErrorMessage"/> object.
        /// </returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1")]
        public override bool Equals(Object obj)
        {
            // A null object or one of another type is never equal. A subclass instance passes the
            // `is` check and is compared on the same four fields.
            if (obj == null) { return false; }
            if (obj is SyncErrorMessage == false) { return false; }

            SyncErrorMessage rhs = (SyncErrorMessage)obj;

            // The three strings are compared through CommonUtils.AreNullOrEqual and the severity
            // by enum value. All four must agree for the messages to be equal.
            return CommonUtils.AreNullOrEqual(Summary, rhs.Summary)
                && CommonUtils.AreNullOrEqual(Detail, rhs.Detail)
                && CommonUtils.AreNullOrEqual(AttributeId, rhs.AttributeId)
                && Severity == rhs.Severity;
        }

        /// <summary>
        /// Returns a hash code value for this <see cref="SyncErrorMessage"/> object.
        /// </summary>
        /// <returns>
        /// A hash code value for this <see cref="SyncErrorMessage"/> object.
        /// </returns>
        [SuppressMessage("Microsoft.Usage", "CA2303:DoNotHardcodeLocaleSpecificStrings", MessageId = "0")]
        public override int GetHashCode()
        {
            // Hashing the ToString text covers exactly the fields that Equals compares. A null
            // field and the literal text "null" print the same way. For example, Summary null and
            // Summary "null" give the same hash, which only causes a collision, because Equals
            // still tells them apart.
            return ToString().GetHashCode();
        }

        /// <summary>
        /// Displays the client error message in string form.
        /// </summary>
        /// <returns></returns>
        [SuppressMessage("Microsoft.Globalization", "CA1305:SpecifyIFormatProvider", MessageId = "System.Text.StringBuilder.Append(System.Int32)")]
        public override String ToString()
        {
            StringBuilder sb = new StringBuilder();

            // Nulls are printed as "null", so ToString does not throw on missing fields. For
            // example, new SyncErrorMessage("Bad") gives "Summary: Bad, Detail: null, Severity:
            // Error, AttributeId: null".
            sb.Append("Summary: ").Append(Summary == null ? "null" : Summary);
            sb.Append(", Detail: ").Append(Detail == null ? "null" : Detail);
            // The enum is appended by name, for example "Error" or "Warning", not by its number.
            sb.Append(", Severity: ").Append(Severity);
            sb.Append(", AttributeId: ").Append(AttributeId == null ? "null" : AttributeId);

            return sb.ToString();
        }

        #region Additional Server Error codes

        /// <summary>
        /// enum that encapsulates message severity type.
        /// </summary>
        public enum MessageSeverity {
            /// <summary>
            /// error message
            /// </summary>
            Error  = 0,
            
            /// <summary>
            /// warning message
            /// </summary>
            Warning
        } // END public enum MessageSeverity

        /// <summary>
        /// Parses List of SyncErrorMessage objects from an XML string.
        /// </summary>
        /// <param name="xml">in: xml to parse</param>
        /// <returns></returns>
        public static List<SyncErrorMessage> GetErrorListFromXml(string xml)
        {
            // The element name passed here must stay the same as the one in GetXmlFromErrorList,
            // or serialized lists will not parse back.
            return XmlHelper.DeserializeList<SyncErrorMessage>(xml, XmlElementErrorsList);
        }

        /// <summary>
        /// Generates an XML string representing the list, truncated if needed, and pins
        /// the boolean flag to true if truncation occurred.
        /// </summary>
        /// <param name="list">in: list to serialize</param>
        /// <param name="maxChars">in: truncate if exceeds this number of characters</param>
        /// <param name="truncated">out: true if got truncated</param>
        /// <returns></returns>
        public static string GetXmlFromErrorList(List<SyncErrorMessage> list, int maxChars, out bool truncated)
        {
            // Both truncation to maxChars and setting the out flag happen inside
            // XmlHelper.SerializeList. This method only supplies the shared root element name.
            return XmlHelper.SerializeList(list, XmlElementErrorsList, maxChars, out truncated);
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        private SyncErrorMessage() 
        {
        }

        /// <summary>
        /// Packs the summary strings in the message list separated by "; ".
        /// </summary>
        /// <param name="list">in: list of error messages to pack</param>
        /// <returns></returns>
        public static string PackMessageList(List<SyncErrorMessage> list)
        {
            // A null list gives null, while an empty list gives an empty string. Callers can use
            // this to tell "no list" from "no messages".
            if (list == null)
                return null;

            StringBuilder packed = new StringBuilder();

            foreach (SyncErrorMessage em in list)
            {
                // The separator goes in only before the second and later entries, so there is no
                // leading or trailing "; ". For example, summaries "A", "B", "C" pack to "A; B;
                // C". A null summary appends nothing, so "A", null, "C" gives "A; ; C".
                if (packed.Length > 0)
                    packed.Append("; ");

                packed.Append(em.Summary);
            }

            return packed.ToString();
        }
        #endregion Additional Server Error codes
    }
}
