/*
 * Sends the client's binding container to the server and loads the server's current model back
 * into it. InternalCallSyncServlet first reads the container's pending-change flags. It then
 * writes a versioned request holding the container's XML for the given content type and hands each
 * BindingContainer element of the reply to ReadXml. After the reply, it clears pending flags based
 * on the saved flags and on whether the content type is "metadata".
 */
using System;
using System.Xml;

using oracle.adf.client.windows.common.logging;

namespace oracle.adf.client.windows.datamanager.servletrequest
{
  /// <summary>
  /// Class used to send a SyncModelRequest to the server.
  /// </summary>
  internal sealed class SyncModelRequest : SyncServletRequest
  {
    public const string RequestVersionCurrent = "3";

    /// <summary>
    /// Constructor for a SyncModel sync request.
    /// </summary>
    /// <param name="request">Underlying sync request.</param>
    public SyncModelRequest(SyncRequest request, BindingContainer bc, string contentType)
    : base(request)
    {
      m_bc = bc;
      m_contentType = contentType;
    }

    /// <summary>
    /// Call the servlet to transmit the SyncModelRequest.
    /// </summary>
    /// <returns>Result of operation.</returns>
    internal override Object InternalCallSyncServlet()
    {
      Boolean useMultiPartRequest = false;
      bool isMetaData = m_contentType.Equals("metadata");
      // The flags are saved before the request is sent and the reply is read, and the clearing at
      // the end goes by these saved values.
      bool needsClearParameters = m_bc.HasPendingParameterChanges;
      bool isModelChangesReset = m_bc.HasPendingModelChanges;

      // Metadata requests never transmit changes, so they never use a multipart request.
      bool needsTransmitChanges = m_bc.HasPendingChanges && !isMetaData;
      Logger.CommonLogger.LogVerbose("SyncModel sending request for: {0}", m_contentType );

      if (needsTransmitChanges)
      {
        useMultiPartRequest = true;
      }

      XmlWriter writer = SyncRequest.BeginRequest(useMultiPartRequest, true);
      writer.WriteStartElement("SyncModelRequest");
      writer.WriteAttributeString("version", RequestVersion);
      m_bc.WriteSyncXml(writer, m_contentType);
      writer.WriteEndElement(); // </SyncModelRequest>

      // Even if we don't have any pending model changes we still send the sync request because
      // we do want the current model back to sync with the client model.
      XmlReader reader = SyncRequest.BeginResponse();
      Logger.CommonLogger.LogVerbose("SyncModel reading response for: {0}", m_contentType);
      while (reader.Read())
      {
        String elemName = reader.LocalName;
        if (reader.NodeType == XmlNodeType.Element)
        {
          if (elemName.Equals("SyncModelResponse"))
          {
            String version = reader.GetAttribute("version");
            VerifyResponseVersion(version);
          }
          else if (elemName.Equals("BindingContainer"))
          {
            // ReadXml gets the reader positioned on the BindingContainer start and loads the
            // server's model into m_bc.
            m_bc.ReadXml(reader);
          }
        }
        else if (reader.NodeType == XmlNodeType.EndElement)
        {
          if (elemName.Equals("SyncModelResponse"))
          {
            // Reading stops at the end of SyncModelResponse, and anything after it is left unread.
            break;
          }
        }
      }

      if (isMetaData)
      {
        // For metadata, flags change only if parameter changes were pending. If model changes were
        // also pending, the parameters are cleared; otherwise all pending flags are dropped.
        if (needsClearParameters)
        {
          if (isModelChangesReset)
          {
            m_bc.ClearParameters();
          }
          else
          {
            m_bc.HasPendingChanges = false;
          }
        }
      }
      else if (isModelChangesReset || needsClearParameters)
      {
        m_bc.HasPendingChanges = false;
      }

      // Always returns null; the outcome is the updated state of m_bc.
      return null;
    }

    protected override String RequestVersion
    {
      get
      {
        return SyncModelRequest.RequestVersionCurrent;
      }
    }

    protected override String ResponseVersion
    {
      get
      {
        return "3";
      }
    }

    private BindingContainer m_bc;
    private string m_contentType;
  }
}
