/*
 * Sends one savepoint action for a single binding container and checks the server's reply.
 * InternalCallSyncServlet writes the request through SyncRequest.BeginRequest and then reads the
 * reply from the same SyncRequest, so writing must finish before reading starts. A create action
 * leaves the server's new savepoint ID in SavepointID. A restore action needs SavepointID set
 * before the call, because it is written as the container element's text. A reply that breaks the
 * expected element order, names another container or reports a status other than success is
 * rethrown as one exception that wraps the cause.
 */
#region Imports

using System;
using System.Xml;

#endregion

namespace oracle.adf.client.windows.datamanager.servletrequest
{
  internal sealed class DCFrameRequest : SyncServletRequest
  {
    #region Fields

    // current version format of the outgoing request
    public const string RequestVersionCurrent = "1";

    /// <summary>
    /// Prefixes the wrapping exception message and the Discard label, so a failure names this
    /// request type.
    /// </summary>
    private const string sr_className = "DCFrameRequest";

    private DCFrameAction m_action;
    private string        m_bcId;
    private string        m_savepointId;
    /// <summary>
    /// Set from the reply's status attribute. It stays unknown when the status text matches none of
    /// the known values, and it keeps the failing value when ReadResponse throws.
    /// </summary>
    private DCFrameActionResult m_result;

    #endregion

    #region Constructors

    public DCFrameRequest(SyncRequest request, DCFrameAction action, string bcId)
      : base(request)
    {
      m_action = action;
      m_bcId = bcId;
      m_result = DCFrameActionResult.unknown;
    }

    #endregion

    #region Properties
    public string SavepointID
    {
      get { return m_savepointId; }
      set { m_savepointId = value; }
    }

    #endregion

    /// <summary>
    /// Always returns null. The outcome is read afterwards through SavepointID, or surfaces as an
    /// exception from ReadResponse.
    /// </summary>
    internal override object InternalCallSyncServlet()
    {
      WriteRequest();
      ReadResponse();

      return null;
    }

    private void WriteRequest()
    {

      XmlWriter xmlWriter = SyncRequest.BeginRequest(false, true);

      xmlWriter.WriteStartElement(StringLiterals.DCFrameRequest);
	    // The version comes from the RequestVersion override, so changing RequestVersionCurrent
	    // changes what is sent.
	    xmlWriter.WriteAttributeString(StringLiterals.version, RequestVersion);
        xmlWriter.WriteStartElement(StringLiterals.Action);  // request sub element
          // The enum member name goes on the wire, for example "createSavepoint", so renaming a
          // DCFrameAction member changes the request the server receives.
          xmlWriter.WriteAttributeString(StringLiterals.id, m_action.ToString());
        xmlWriter.WriteEndElement();
        xmlWriter.WriteStartElement(StringLiterals.BindingContainer);  // request sub element
          xmlWriter.WriteAttributeString(StringLiterals.id, m_bcId);

          // when restoring, write the savepoint ID
          if (m_action == DCFrameAction.restoreSavepoint)
          {
            // Only restore puts text in the element; create sends the container element with just
            // its id.
            xmlWriter.WriteValue(m_savepointId);
          }

        xmlWriter.WriteEndElement();  // BindingContainer
      xmlWriter.WriteEndElement();  // DCFrameRequest

    }


    private void ReadResponse()
    {
      XmlReader reader = this.SyncRequest.BeginResponse();

      try
      {
        //
        // root element
        //

        XmlUtils.Read(reader);

        // The root must be a non-empty DCFrameResponse, since a child BindingContainer is read
        // next.
        XmlUtils.VerifyElementNonEmpty(reader, StringLiterals.DCFrameResponse);

        string version = reader.GetAttribute(StringLiterals.version);
        VerifyResponseVersion(version);


          XmlUtils.Read(reader);

          // verify root element
          XmlUtils.VerifyElement(reader, StringLiterals.BindingContainer);
          string sBCID = XmlUtils.GetRequiredAttribute(reader, StringLiterals.id);
          // The reply must echo the container ID that was sent. Any mismatch throws, and the catch
          // below wraps it.
          if (!m_bcId.Equals(sBCID))
          {
            throw new Exception("binding container ID does not match");
          }

          // get binding container status - exit if we got an error
          string sContainerStatus = XmlUtils.GetRequiredAttribute(reader, StringLiterals.status);
          // Reset before matching so that a status string not listed below leaves the result
          // unknown.
          m_result = DCFrameActionResult.unknown;
          if (sContainerStatus.Equals(StringLiterals.success))
          {
            m_result = DCFrameActionResult.success;
          }
          else if (sContainerStatus.Equals(StringLiterals.error))
          {
            m_result = DCFrameActionResult.error;
          }
          else if (sContainerStatus.Equals(StringLiterals.dcframe_not_found))
          {
            m_result = DCFrameActionResult.dcframe_not_found;
          }

          // Error, dcframe_not_found and any unrecognised status all throw here, so the method
          // only returns normally on success.
          if (m_result != DCFrameActionResult.success)
          {
            string exMsg2 = String.Format("status returned from server: \"{0}\"", sContainerStatus);
            throw new Exception(exMsg2);
          }

          if (m_action == DCFrameAction.createSavepoint)
          {
            // For create, the node after the opening BindingContainer must be a text node that
            // carries the new savepoint ID.
            XmlUtils.Read(reader);
            if (reader.NodeType != XmlNodeType.Text)
            {
              throw new Exception("savepoint ID expected");
            }
            m_savepointId = XmlUtils.GetXmlValue(reader);

            // Only null or empty text is rejected; whitespace-only text is accepted as an ID.
            if (String.IsNullOrEmpty(m_savepointId))
            {
              throw new Exception("savepoint ID expected");
            }
            
            // read close BindingContainer
            reader.Read();
            // The text must be followed directly by the closing BindingContainer tag.
            XmlUtils.VerifyEndElement(reader, StringLiterals.BindingContainer);

            // read close DCFrameResponse
            reader.Read();
          }
          else
          { 
            // empty element or close element
            if (!reader.IsEmptyElement)
            {
              // For restore, the reply may be a self-closing BindingContainer or an open/close
              // pair with nothing between the tags.
              XmlUtils.Read(reader);
              XmlUtils.VerifyEndElement(reader, StringLiterals.BindingContainer);
            }
            // The reader moves past the container in both forms, so that both branches reach the
            // closing DCFrameResponse tag before the shared check below.
            XmlUtils.Read(reader); //move to possibly closing DCFrameResponse tag
          }
           
       
        // The create branch also ends on this tag, after its second raw Read.
        XmlUtils.VerifyEndElement(reader, StringLiterals.DCFrameResponse);

        // read next node - should be the end of DIServletResponse
        XmlUtils.Read(reader);
        // The DCFrameResponse must be the last thing inside DIServletResponse; any further sibling
        // fails here.
        XmlUtils.VerifyEndElement(reader, StringLiterals.DIServletResponse);

        // read the last element
        reader.Read();

        // read leftovers - probably should not happen after we read the last element
        XmlUtils.Discard(reader, sr_className + ".ReadResponse");
      }
      catch (Exception ex)
      {
        // Every failure, including the status exception above, reaches the caller as this one
        // message with the original kept as the inner exception.
        throw new Exception(sr_className + ": error reading response", ex);
      }
    }


    #region Abstract/Virtual Methods

    /// <summary>
    /// The request and the reply use the same constant, so bumping it changes the version written
    /// and the version expected back.
    /// </summary>
    protected override string RequestVersion
    {
      get { return RequestVersionCurrent; }
    }

    protected override string ResponseVersion
    {
      get { return RequestVersionCurrent; }
    }


    #endregion

    #region Nested Types

    /// <summary>
    /// The explicit values 0 and 1 matter less than the names, because ToString of these names is
    /// what WriteRequest sends.
    /// </summary>
    public enum DCFrameAction
    {
      createSavepoint = 0,
      restoreSavepoint = 1
    }

    public enum DCFrameActionResult
    {
      unknown,
      success,
      error,
      dcframe_not_found
    }    
    #endregion
  }
}
