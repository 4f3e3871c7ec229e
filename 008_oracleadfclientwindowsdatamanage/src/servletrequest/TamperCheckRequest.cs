/*
 * Asks the server whether a client document's integrity hash is known and unchanged, sending the
 * client type, client ID and hash inside a TamperCheckRequest element. It writes through the
 * writer that SyncRequest.BeginRequest returns, reads the reply through SyncRequest.BeginResponse,
 * and returns the lowercased text of the Result element. GetStatusFromServletResponse then maps
 * that text to a TamperCheckStatus value.
 */
using System;
using System.Xml;
using oracle.adf.client.windows.datamanager.exception;
using oracle.adf.client.windows.datamanager.res;

namespace oracle.adf.client.windows.datamanager.servletrequest
{
  /// <summary>
  /// TamperCheck request
  /// </summary>
  internal class TamperCheckRequest : SyncServletRequest
  {
    /// <summary>
    /// Version of the TamperCheckRequest element and of the expected TamperCheckResponse element,
    /// separate from the envelope version written by SyncRequest.
    /// </summary>
    private const string RequestVersionCurrent = "1";

    /// <summary>
    /// The lowercase Result values the server may send; matching works because the response text is
    /// lowercased first.
    /// </summary>
    private const string Confirmed = "confirmed";
    private const string Error = "error";
    private const string Bypassed = "bypassed";
    private const string FailedHashNotFound = "failedhashnotfound";
    private const string FailedHashMismatch = "failedhashmismatch";
    private const string FailedClientIdNotFound = "failedclientnotfound";

    private string m_clientId;
    private string m_hashCode;
    private string m_clientType;

    /// <summary>
    /// A null or empty argument throws ArgumentNullException, so the request is never sent with an
    /// empty field.
    /// </summary>
    public TamperCheckRequest(SyncRequest request, string clientType, string clientId, string hashCode) : base(request)
    {
      if (string.IsNullOrEmpty(clientType))
      {
        throw new ArgumentNullException("clientType");
      }
      if (string.IsNullOrEmpty(clientId))
      {
        throw new ArgumentNullException("clientId");
      }
      if (string.IsNullOrEmpty(hashCode))
      {
        throw new ArgumentNullException("hashCode");
      }
      m_clientType = clientType;
      m_clientId = clientId;
      m_hashCode = hashCode;
    }

    /// <summary>
    /// Method for call Sync Servlet and create TamperCheckRequest message.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "XmlWriter and XmlReader will get disposed when body of the block exits")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2", Justification = "False positive - not membership returns a variable declared in local block")]
    internal override object InternalCallSyncServlet()
    {
      XmlWriter xmlRequest = this.SyncRequest.BeginRequest(false, false);
      //StartRequest node as specified by the spec
      xmlRequest.WriteStartElement("TamperCheckRequest");
      xmlRequest.WriteAttributeString("version", RequestVersion); 

      //Write Client element now:
      xmlRequest.WriteStartElement("Client");
      xmlRequest.WriteAttributeString("Type", m_clientType);

      XmlUtils.WriteXmlElementValue(xmlRequest, "ClientId", m_clientId);
      XmlUtils.WriteXmlElementValue(xmlRequest, "HashValue", m_hashCode);

      xmlRequest.WriteEndElement(); //end Client element

      xmlRequest.WriteEndElement(); //end StartRequest
      // BeginResponse closes the envelope, sends it and returns a reader already past a checked
      // DIServletResponse status.
      XmlReader xmlResponse = this.SyncRequest.BeginResponse();

      string result = null;
      string localName;
      bool hasResponseNode = false;
      while (xmlResponse.Read())
      {
        localName = xmlResponse.LocalName;
        if (xmlResponse.NodeType == XmlNodeType.Element)
        {
          if (localName.Equals("TamperCheckResponse"))
          {
            // Ensure the version declared by the server matches with ours:
            
            string responseVersion = xmlResponse.GetAttribute("version");
            VerifyResponseVersion(responseVersion);
            hasResponseNode = true;
          }
          else if (localName.Equals("Result"))
          {
            // A Result element that appears before TamperCheckResponse is rejected.
            if (!hasResponseNode)
            {
              throw new InvalidChildElementException("DIServletResponse", localName);
            }
            if (xmlResponse.IsEmptyElement)
            {
              throw new DataManagerErrors.UnexpectedEmptyElementException(localName);
            }
            
            result = XmlUtils.ReadXmlElementValue(xmlResponse, "Result");
            if (string.IsNullOrEmpty(result))
            {
              throw new DataManagerErrors.UnexpectedEmptyElementException(localName);
            }
            // Lowercasing lets a reply such as "Confirmed" match the constant "confirmed".
            result = result.ToLower();
          }
          else
          {
            throw new InvalidChildElementException("TamperCheckResponse", localName);
          }
        }
        else if (xmlResponse.NodeType == XmlNodeType.EndElement)
        {
          // We're now at the end of the TamperCheckResponse element that we're supposed to parse:
          if (localName.Equals("TamperCheckResponse"))
          {
            // Parsing stops at the end of TamperCheckResponse; anything after it in the envelope
            // is left unread.
            break;
          }
        }

      }
      // Covers a reply that closes without any Result element.
      if (string.IsNullOrEmpty(result))
      {
        throw new DataManagerErrors.UnexpectedEmptyElementException("Result");
      }

      return result;
    }

    protected override string RequestVersion
    {
      get
      {
        return RequestVersionCurrent;
      }
    }

    protected override string ResponseVersion
    {
      get
      {
        return RequestVersionCurrent;
      }
    }

    /// <summary>
    /// Case-sensitive exact match: "failedhashmismatch" gives FailedHashMismatch, while "error" and
    /// any unrecognized value give Error.
    /// </summary>
    internal static TamperCheckStatus GetStatusFromServletResponse(string status)
    {
      if (status.Equals(Confirmed))
      {
        return TamperCheckStatus.Confirmed;
      }
      else if (status.Equals(Bypassed))
      {
        return TamperCheckStatus.Bypassed;
      }
      else if (status.Equals(FailedClientIdNotFound))
      {
        return TamperCheckStatus.FailedClientIdNotFound;
      }
      else if (status.Equals(FailedHashMismatch))
      {
        return TamperCheckStatus.FailedHashMismatch;
      }
      else if (status.Equals(FailedHashNotFound))
      {
        return TamperCheckStatus.FailedHashNotFound;
      }
      return TamperCheckStatus.Error;
    }
  }
}
