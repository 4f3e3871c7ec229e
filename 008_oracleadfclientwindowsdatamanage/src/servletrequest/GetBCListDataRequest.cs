/*
 * Requests list data for a binding container and lets the list data object read the result. The
 * request element carries the version and a body written by the list data. The response start is
 * checked, its body is handed back to the list data, and the closing tags are verified. Any
 * failure while reading is rethrown as a general exception wrapping the original.
 */
using System;
using oracle.adf.client.windows.datamanager;
using System.Xml;
using oracle.adf.client.windows.datamanager.res;
using oracle.adf.client.windows.datamanager.exception;

// ---------------------------------------------------------------------
// ---    File: GetBCListDataRequest.cs
// ---    Description: Represents GetBCListData servlet action.
// ---------------------------------------------------------------------

namespace oracle.adf.client.windows.datamanager.servletrequest
{
    sealed class GetBCListDataRequest: SyncServletRequest
    {        
        public const string RequestVersionCurrent = "1";

        /// <summary>
        /// Writes the request body and also receives the parsed response, so the results end up in
        /// the object passed in, not in the return value.
        /// </summary>
        private BindingContainerListData BindingContainerListData { get; set; }
     
        public GetBCListDataRequest(SyncRequest request, BindingContainerListData bcListData)
            : base(request)
        {
            this.BindingContainerListData = bcListData;
        }
        
        internal override object InternalCallSyncServlet()
        {
            WriteRequest();
            // Always returns null, since ReadResponse stores the data in BindingContainerListData.
            ReadResponse();
            return null;
        }

        #region Private Methods

        private void WriteRequest()
        {
            XmlWriter writer = this.SyncRequest.BeginRequest(false, true);
            writer.WriteStartElement("GetBCListDataRequest");
            writer.WriteAttributeString("version", RequestVersion);
            BindingContainerListData.WriteRequestXml(writer);
            writer.WriteEndElement();
        }

        private void ReadResponse()
        {        
            XmlReader reader = this.SyncRequest.BeginResponse();
            try
            {
                XmlUtils.Read(reader);
                XmlUtils.VerifyElementNonEmpty(reader, "GetBCListDataResponse");
                string serverVersion = reader.GetAttribute("version");
                VerifyResponseVersion(serverVersion);

                // Moves past the response start so ReadResponseXml begins at the first body node.
                // It has to leave the reader on the GetBCListDataResponse end tag for the check
                // that follows.
                XmlUtils.Read(reader);

                this.BindingContainerListData.ReadResponseXml(reader);

                XmlUtils.VerifyEndElement(reader, "GetBCListDataResponse");
                XmlUtils.Read(reader);
                XmlUtils.VerifyEndElement(reader, "DIServletResponse");
                reader.Read();

                XmlUtils.Discard(reader, "GetBCListDataRequest.ReadResponse");
            }
            catch (Exception e)
            {
                // Version mismatches and structural errors are wrapped alike, with the original
                // kept as the inner exception.
                throw new Exception("GetBCListDataRequest: error reading response", e);
            }
        }
#endregion Private Methods

        #region Request/Response serialization/deserialization

        protected override string RequestVersion
        {
            get
            {
                return GetBCListDataRequest.RequestVersionCurrent;
            }
        }

        protected override string ResponseVersion
        {
            get
            {
                // this is same as the response version as we don't
                // have any different versions yet for response
                return RequestVersionCurrent;
            }
        }
        #endregion
    }
}
