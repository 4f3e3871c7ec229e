/*
 * Asks the server to encode a web page address for a binding container and returns the encoded
 * text. The request writes an EncodeURLRequest element holding the binding container id and the
 * unencoded address. The reply must contain exactly one EncodeURLResponse with a non-empty
 * EncodedURL inside the DIServletResponse wrapper. Any deviation in the reply surfaces as a single
 * InvalidEncodeurlResponseException.
 */
using System;
using System.Xml;
using oracle.adf.client.windows.datamanager.res;


// ---------------------------------------------------------------------
// ---    File: EncodeURLRequest.cs
// ---    Description: Represents EncodeURLAction servlet action.
// ---------------------------------------------------------------------

namespace oracle.adf.client.windows.datamanager.servletrequest
{
    sealed class EncodeURLRequest: SyncServletRequest
    {
        #region Constructor(s)

        public EncodeURLRequest(SyncRequest request, string unencodedURL, string bindingContainerId)
            : base(request)
        {
            m_unencodedURL = unencodedURL;
            m_bindingContainerId = bindingContainerId;
        }

        #endregion Constructor(s)

        #region Private/Helper Methods

        /// <summary>
        /// The request must be fully written before ReadResponse calls BeginResponse; the returned
        /// object is the encoded address as a string.
        /// </summary>
        internal override object InternalCallSyncServlet()
        {
            WriteRequest();
            return ReadResponse();
        }

        #endregion Private/Helper Methods

        #region Public Constants

        /// <summary>
        /// Used as both the version sent and the version expected back.
        /// </summary>
        public const string RequestVersionCurrent = "1";

        #endregion Public Constants

        #region Properties

        protected override string RequestVersion
        {
            get { return RequestVersionCurrent; }
        }

        protected override string ResponseVersion
        {
            get { return RequestVersionCurrent; }
        }             

        #endregion Properties

        #region Private Request/Response Methods

        private void WriteRequest()
        {
            XmlWriter writer = this.SyncRequest.BeginRequest(false, true);
            writer.WriteStartElement("EncodeURLRequest");
                writer.WriteAttributeString("version", RequestVersion);
                XmlUtils.WriteXmlElementValue(writer, "BindingContainer", m_bindingContainerId);
                XmlUtils.WriteXmlElementValue(writer, "WebPageURL", m_unencodedURL);            
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads strictly in order: the response start and its version, the EncodedURL value, the
        /// response end tag, then the wrapper end tag, discarding whatever follows. An empty
        /// EncodedURL counts as an error, so a returned value is never null or empty.
        /// </summary>
        private String ReadResponse()
        {
            XmlReader reader = this.SyncRequest.BeginResponse();
            String encodedURL = null;
            try
            {
                XmlUtils.Read(reader);                
                XmlUtils.VerifyElementNonEmpty(reader, "EncodeURLResponse");
                string serverVersion = reader.GetAttribute("version");
                VerifyResponseVersion(serverVersion);

                XmlUtils.Read(reader);
                XmlUtils.VerifyElementNonEmpty(reader, "EncodedURL");
                encodedURL = XmlUtils.ReadXmlElementValue(reader, "EncodedURL");
                if (string.IsNullOrEmpty(encodedURL))
                    throw new DataManagerErrors.UnexpectedEmptyElementException("EncodedURL");

                XmlUtils.VerifyEndElement(reader, "EncodeURLResponse");

                XmlUtils.Read(reader);
                XmlUtils.VerifyEndElement(reader, "DIServletResponse");

                reader.Read();
                XmlUtils.Discard(reader, "EncodeURLRequest.ReadResponse");
            }
            catch (Exception e)
            {
                // Every failure, including a version mismatch and the empty-value check above, is
                // rethrown wrapped, with the original kept as the inner exception.
                throw new DataManagerErrors.InvalidEncodeurlResponseException(e);
            }

            return encodedURL;
        }

        #endregion Private Request/Response Methods

        #region Private/Helper VARIABLES

        string m_unencodedURL;
        string m_bindingContainerId; 
        
        #endregion Private/Helper VARIABLES
        
    }
}
