/*
 * Sends the binding container's state to the server in one MultiSyncModelRequest and feeds the
 * server's reply back into the same container. The abortOnFail flag travels as an attribute. The
 * container writes the request body itself and later parses each BindingContainer element of the
 * response.
 */
using System;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.datamanager.exception;
using oracle.adf.client.windows.datamanager.res;
using System.Xml;

// ---------------------------------------------------------------------
// ---    File: MultiSyncModelRequest.cs
// ---    Description: GetModels servlet request.
// ---------------------------------------------------------------------

namespace oracle.adf.client.windows.datamanager.servletrequest
{
  sealed class MultiSyncModelRequest : SyncServletRequest
  {

    /// <summary>
    /// MultiSyncModelRequest version,
    /// </summary>
    public const string RequestVersionCurrent = "2";

    public MultiSyncModelRequest(SyncRequest request,
                                BindingContainer bc, bool abortOnFail)
      :base(request)
    {
      this.m_bc = bc;
      this.m_abortOnFail = abortOnFail;
    }


    #region ServletRequest

    protected override string RequestVersion { get { return RequestVersionCurrent; } }
    /// <summary>
    /// The literal "2" matches RequestVersionCurrent, so both must change together.
    /// </summary>
    protected override string ResponseVersion { get { return "2"; } }


    /// <summary>
    /// The request element must be closed before BeginResponse switches from writing to reading.
    /// The result is always null, because the updated data goes into the binding container itself.
    /// </summary>
    internal override object InternalCallSyncServlet()
    {
        XmlWriter xmlwriter = SyncRequest.BeginRequest(true, true);
        xmlwriter.WriteStartElement("MultiSyncModelRequest");
        xmlwriter.WriteAttributeString("version", RequestVersion);
        xmlwriter.WriteAttributeString("abortOnFail", m_abortOnFail ? "true" : "false");

        Logger.CommonLogger.LogVerbose("MultiSyncModel sending request with AbortOnFail={0}", m_abortOnFail);


        m_bc.WriteMultiSyncXml(xmlwriter);

        xmlwriter.WriteEndElement();

        XmlReader reader = SyncRequest.BeginResponse();

        Logger.CommonLogger.LogVerbose("MultiSyncModel reading response.");

        // Scans the reply node by node. The response start triggers the version check, each
        // BindingContainer element is parsed by the container, and other nodes are skipped. The
        // loop ends at the response end tag or when the stream runs out.
        while (reader.Read())
        {
            String currEle = reader.LocalName;

            if (reader.NodeType == XmlNodeType.Element)
            {
                if (currEle.Equals("MultiSyncModelResponse"))
                {
                    string serverVersion = reader.GetAttribute("version");
                    VerifyResponseVersion(serverVersion);
                }
                else if (currEle.Equals("BindingContainer"))
                {
                    m_bc.ReadMultiSyncXml(reader);
                }
            }
            else if (reader.NodeType == XmlNodeType.EndElement
            && currEle.Equals("MultiSyncModelResponse"))
            {
                break;
            }
        }      
        return null;
    }

    BindingContainer m_bc;
    bool m_abortOnFail;


    #endregion
  }
}
