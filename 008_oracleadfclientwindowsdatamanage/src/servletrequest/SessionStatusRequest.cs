/*
 * Asks the server for the state of the logged-in session and returns it as a SessionStatus. The
 * request always goes over the Wininet channel and names one action, such as validate or
 * invalidate. The reply's status is lower-cased, and only an authenticated status is followed by
 * SessionInfo cookies and ServerInfo items. Server info values arrive as text with an optional
 * type and become int or bool where they parse. A separate method posts a fixed older-format
 * validate request.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.datamanager.exception;
using oracle.adf.client.windows.datamanager.res;

// ---------------------------------------------------------------------
// ---    File: SessionStatusRequest.cs
// ---    Description: SessionStatus servlet request.
// ---------------------------------------------------------------------

namespace oracle.adf.client.windows.datamanager.servletrequest
{
  /// <summary>
  /// Call the server to check status of the authenticated session cookie.
  /// This is currently used to detect if the session has been invalidated via logout,
  /// allowing the Logout intercepter to notice this.
  /// The same request is used to validate a changed authenticated session or
  /// invalidate a user session.
  /// Note some servers may incorrectly return status "authenticated" so if you need
  /// to detect a server logout not performed by client, check for status "changed" too.
  /// </summary>
  sealed class SessionStatusRequest : SyncServletRequest
  {
      /// <summary>
      /// Accepted response status strings to check against
      /// </summary>
      internal const string ActionValidate              = "validate";
      /// <summary>
      /// The action constants fill the action attribute. The status constants are compared against
      /// the lower-cased reply, so they must stay lower case.
      /// </summary>
      internal const string ActionInvalidate            = "invalidate";
      internal const string StatusValid                 = "authenticated";
      internal const string StatusInvalid               = "invalid";
      internal const string StatusAnonymous             = "anonymous";
      internal const string StatusSessionChanged        = "changed";

      /// <summary>
      /// SessionStatusRequest version, new clients against old servers will not work,
      /// new servers can support old clients
      /// </summary>
      internal const string RequestVersionCurrent = "6";

      //session status parameters
      private SessionStatus CurrentSessionStatus {
          // ReadResponse creates this object and the Add helpers fill it, so it is shared state
          // that each new response replaces.
          set;
          get;
      }
      /// <summary>
      /// Stupid v.5 Request DIServletRequest required by non-versioned
      /// v.1 ADFdi Excel plugins.
      /// </summary>
      private const string LegacyValidateRequestPayloadXml =
      @"<DIServletRequest version=""5"">" +
         //NOTE: this id is invalid so it doesn't pollute the server wallet
         "<ClientId>adfdi-legacy-request.xlsx102402070615_aaaaaaaa-bbbb-cccc-dddd-eeeeeeeeeeee</ClientId>" +
         @"<SessionStatusRequest version=""5"">" +
            @"<SessionStatusAction action=""validate"" />" +
         @"</SessionStatusRequest>" +
      @"</DIServletRequest>";

      /// <summary>
      /// Written verbatim as the action attribute; it is not checked against the action constants.
      /// </summary>
      private string m_action;

      public SessionStatusRequest(SyncRequest request, string action)
      : base(request)
      {
          m_action = action;
      }

      /// <summary>
      /// Called from SessionStatusAction servlet route method
      /// </summary>
      internal override object InternalCallSyncServlet()
      {
        WriteRequest();
        return ReadResponse();
      }

      /// <summary>
      /// Posts the fixed payload above as it stands, without BeginRequest or BeginResponse, so no
      /// reply is parsed here.
      /// </summary>
      internal void SendLegacyValidationRequest()
      {
        SyncRequest.SendWininetXmlRequest(LegacyValidateRequestPayloadXml);
      }

      #region Overridden ServletRequest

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

      #endregion

    #region Private Request/Response

      private void WriteRequest()
      {
        Logger.CommonLogger.LogVerbose(
            "sending request for action: {0} with schema version: {1}", m_action, RequestVersion);

        // always use IE for this, will fail against existing running servers for customers who
        // are upgrading...
        XmlWriter xmlwriter =
          SyncRequest.BeginRequest(false, false,
          SyncRequest.ChannelType.Wininet);

        // The version attribute carries RequestVersion, and the single SessionStatusAction child
        // carries the action.
        xmlwriter.WriteStartElement("SessionStatusRequest");
          xmlwriter.WriteAttributeString("version", RequestVersion);
            
            xmlwriter.WriteStartElement("SessionStatusAction");
                xmlwriter.WriteAttributeString("action", m_action);
            xmlwriter.WriteEndElement();
        xmlwriter.WriteEndElement();
      }

      private SessionStatus ReadResponse()
      {
          XmlReader reader = SyncRequest.BeginResponse();
          String status = null;
          XmlUtils.Read(reader);
          XmlUtils.VerifyElementNonEmpty(reader, "SessionStatusResponse");
          string serverVersion = reader.GetAttribute("version");
          VerifyResponseVersion(serverVersion);

          XmlUtils.Read(reader);
          XmlUtils.VerifyElementNonEmpty(reader, "SessionStatus");
          status = XmlUtils.ReadXmlElementValue(reader, "SessionStatus");
          if (string.IsNullOrEmpty(status))
              throw new DataManagerErrors.UnexpectedEmptyElementException("SessionStatus");
          // Lower-casing lets a reply such as "Authenticated" match StatusValid, and the stored
          // Status keeps the lower-case form.
          status = status.ToLower();
          CurrentSessionStatus = new SessionStatus(status);
          // Only the authenticated status carries SessionInfo and then ServerInfo, in that order.
          // For any other status the reader must already be on the response end tag or the check
          // below throws, and Cookies and ServerInfo stay null.
          if (StatusValid.Equals(status))
          {
              XmlUtils.VerifyElement(reader, "SessionInfo");
              ReadSessionInfo(reader);
              reader.Read();
              XmlUtils.VerifyElement(reader, "ServerInfo");
              ReadServerInfo(reader);
              reader.Read();
          }

          XmlUtils.VerifyEndElement(reader, "SessionStatusResponse");

          reader.Read();
          XmlUtils.VerifyEndElement(reader, "DIServletResponse");
          reader.Read();
          XmlUtils.Discard(reader, "SessionStatusRequest.ReadResponse");

          return CurrentSessionStatus;
      }

      private void ReadSessionInfo(XmlReader reader)
      {
          // A new list for each response; cookies with the same name are kept as separate entries.
          CurrentSessionStatus.Cookies = new List<KeyValuePair<string,string>>();

          ReadInfoCollection(reader, "SessionInfo", AddToCookieCollection);
      }

      private void ReadServerInfo(XmlReader reader)
      {
          CurrentSessionStatus.ServerInfo = new Dictionary<string, Object>();

          ReadInfoCollection(reader, "ServerInfo", AddToServerInfoCollection);
      }

      /// <summary>
      /// An empty parent element returns with the reader still on it. Otherwise each Info child is
      /// read in turn until a node that is not an element, which must be the parent's own end tag;
      /// any other child name throws.
      /// </summary>
      private void ReadInfoCollection(XmlReader reader, string parentElem,
          Action<string, string, string> AddToCollection)
      {
          if (reader.IsEmptyElement)
              return;
          XmlUtils.Read(reader);
          string elem;
          while (true)
          {
              elem = reader.LocalName;
              if (reader.NodeType != XmlNodeType.Element)
                  break;
              if (!elem.Equals("Info"))
                  throw new InvalidChildElementException(parentElem, elem);

              ReadInfoItem(reader, AddToCollection);
          }

          if (reader.NodeType != XmlNodeType.EndElement)
              throw new DataManagerErrors.UnexpectedResponseElemTypeException(reader.NodeType);
          if (! elem.Equals(parentElem))
              throw new InvalidChildElementException(parentElem, elem);
      }

      private void ReadInfoItem(XmlReader reader,
          Action<string, string, string> AddToCollection)
      {
              // The name attribute is required and the type is optional.
              string infoItemName = XmlUtils.GetRequiredAttribute(reader, "name");
              string infoItemType = reader.GetAttribute("type");
              string infoItemValue = XmlUtils.ReadXmlElementValue(reader, "Info");

              AddToCollection(infoItemName, infoItemValue, infoItemType);
      }

      private void AddToCookieCollection(string name, string value, string type)
      {
          Logger.CommonLogger.LogVerbose(
              "adding cookie to collection, name: {0}", name);
          CurrentSessionStatus.Cookies.Add(new KeyValuePair<string, string>(name, value));
      }

      private void AddToServerInfoCollection(string name, string value, string type)
      {
          object infoItemValue = DeserializeInfoItem(name, value, type);

          Logger.CommonLogger.LogVerbose(
              "adding server information item to collection, name: {0}; value: {1}; type: {2}", name, infoItemValue, type);
          // Dictionary.Add throws when two Info items share a name.
          CurrentSessionStatus.ServerInfo.Add(name, infoItemValue);
      }

      /// <summary>
      /// A type of "int" with "42" gives the number 42, while "int" with "4x" falls back to the
      /// string "4x". A type of "bool" with "True" gives true. A missing or unknown type, including
      /// a differently cased one such as "Int", keeps the string.
      /// </summary>
      private object DeserializeInfoItem(string name, string value, string type)
      {
          if (string.IsNullOrEmpty(type))
              return value;

          int intValue;
          bool boolValue;

          switch (type)
          {
              case "string":
                  return value;
              case "int":
                  if (Int32.TryParse(value, out intValue))
                      return intValue;
                  else
                      Logger.CommonLogger.LogVerbose(
                        "unable to parse int value; name: {0}; value: {1}", name, value);
                  break;
              case "bool":
                  if (Boolean.TryParse(value, out boolValue))
                      return boolValue;
                  else
                      Logger.CommonLogger.LogVerbose(
                       "unable to parse bool value; name: {0}; value: {1}", name, value);
                  break;
              default:
                  Logger.CommonLogger.LogVerbose(
                      "unknown type value; name: {0}; type: {1}; value: {2}", name, type, value);
                  break;
          }

          return value;
      }
    #endregion


    #region Variables and Properties

    /// <summary>
    /// Session status parameters
    /// </summary>
    internal sealed class SessionStatus
    {
        /// <summary>
        /// Cookies and ServerInfo start null and are filled only for an authenticated status.
        /// </summary>
        internal SessionStatus(string status)
        {
            Status = status;
        }
        /// <summary>
        /// Cookies of the authenticated session.
        /// </summary>
        /// 
        internal List<KeyValuePair<string, string>> Cookies {
            get;
            set;
        }

        /// <summary>
        /// Status of the session.
        /// </summary>
        internal string Status
        {
            get;
            private set;
        }

        internal Dictionary<string, Object> ServerInfo
        {
            get;
            set;
        }
    }

    #endregion
  }
}
