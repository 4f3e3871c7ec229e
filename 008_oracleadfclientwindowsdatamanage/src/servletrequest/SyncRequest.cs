/*
 * Builds and sends one XML request to a server endpoint over HTTP POST, then reads the XML reply
 * and turns server or transport errors into typed exceptions. A caller first calls BeginRequest,
 * which opens a connection over the managed or Wininet channel, attaches the Accept-Language
 * header, cookies and compression settings, and returns an XmlWriter already inside the
 * DIServletRequest root element. The caller writes its own elements and then calls BeginResponse,
 * which closes the root, sends the request, checks the HTTP status, content type, envelope version
 * and status attribute, and returns an XmlReader positioned on the DIServletResponse element.
 * SendWininetXmlRequest is a second path that posts a prebuilt payload and discards the reply. The
 * certificate validator is enabled only while a network phase runs and is disabled in every
 * finally block.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.internet;
using oracle.adf.client.windows.common.internet.http;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.datamanager.exception;
using oracle.adf.client.windows.datamanager.res;

namespace oracle.adf.client.windows.datamanager.servletrequest
{
  /// <summary>
  /// Opens a connection with server, sends request and returns a Response.
  /// </summary>
  internal class SyncRequest : IDisposable
  {
    /// <summary>
    /// Written as the version attribute of every DIServletRequest; every DIServletResponse must
    /// carry the same value, compared case-insensitively, or a VersionMismatchException is thrown.
    /// </summary>
    public const string RequestVersionCurrent = "6";
    internal const string RequestVersionLegacy = "5";

    /// <summary>
    /// Values of the response status attribute, compared case-insensitively; anything else raises
    /// UnrecognizedServletResponseAttributeException.
    /// </summary>
    private const string ResponseStatusOk = "OK";
    private const string ResponseStatusError = "ERROR";

    /// <summary>
    /// The plain text/xml value is matched as a prefix of the response content type, so a reply of
    /// "text/xml; charset=UTF-8" also passes; the UTF-8 form is what requests declare.
    /// </summary>
    private const string ContentEncodingHeaderGzipValue = "gzip";
    private const string ContentTypeHeaderTxtXmlValue = "text/xml";
    private const string ContentTypeHeaderTxtXmlUTF8Value = "text/xml; charset=UTF-8";

    private const string MethodPost = "POST";

    /// <summary>
    /// Zero is not a valid HTTP status code, so once cast to HttpStatusCode it marks that no
    /// response has arrived yet for the current request.
    /// </summary>
    private const int UnknownResponseStatus = 0;

    /// <summary>
    /// When true, request XML is first built in m_loggingStringBuilder and the response is read
    /// fully into a string, so both can be logged before they are used.
    /// </summary>
    private bool m_logging;

    /// <summary>
    /// When logging is turned on, capture XML as a stream to write out on success.
    /// Helps logging as the RPC can abort anytime
    /// </summary>
    private StringBuilder m_loggingStringBuilder;

    /// <summary>
    /// Request-side pipeline: m_request owns the connection, m_requestStream writes to it, and
    /// m_xmlRequest writes XML into m_requestStream or into the logging buffer; each field is set
    /// to null once it is closed.
    /// </summary>
    private Request m_request;
    private Response m_response;

    private TextWriter m_requestStream;
    private XmlWriter m_xmlRequest;

    /// <summary>
    /// Response-side pipeline, always torn down by CloseResponse.
    /// </summary>
    private TextReader m_responseStream;
    private XmlReader m_xmlResponse;

    /// <summary>
    /// Added to each request started by BeginRequest; the raw Wininet path sends none.
    /// </summary>
    private CookieCollection m_cookies;

    /// <summary>
    /// A URL that fails to parse is kept in m_servletURIException so construction succeeds and
    /// CheckUri rethrows the error when the first request starts.
    /// </summary>
    private Uri m_servletURI;
    private Exception m_servletURIException;

    /// <summary>
    /// Shared by every instance, so they are built once in the static constructor and not changed
    /// afterwards.
    /// </summary>
    private static readonly XmlReaderSettings s_xmlReaderSettings;
    private static readonly XmlWriterSettings s_xmlWriterSettings;
    private static readonly UTF8Encoding s_encoding;

    private bool m_acceptLangLookupDone;
    private string m_acceptLang;

    static SyncRequest()
    {
      // The false argument means no byte order mark is written before the XML.
      s_encoding = new UTF8Encoding(false);

      s_xmlReaderSettings = new XmlReaderSettings();
      s_xmlReaderSettings.IgnoreWhitespace = true;
      s_xmlReaderSettings.IgnoreComments = true;
      // To make the reader "accept" the Fragment
      s_xmlReaderSettings.ConformanceLevel = ConformanceLevel.Auto;
      s_xmlReaderSettings.ValidationType = ValidationType.None;
      // With no resolver, external DTDs or entities are never fetched while parsing responses.
      s_xmlReaderSettings.XmlResolver = null;

      s_xmlWriterSettings = new XmlWriterSettings();
      s_xmlWriterSettings.Encoding = s_encoding;
      s_xmlWriterSettings.Indent = false;
      // Closing m_xmlRequest therefore also closes the StreamWriter beneath it.
      s_xmlWriterSettings.CloseOutput = true;
      s_xmlWriterSettings.NewLineHandling = NewLineHandling.None;
      s_xmlWriterSettings.OmitXmlDeclaration = false;
      // Document conformance requires exactly one root element in every request.
      s_xmlWriterSettings.ConformanceLevel = ConformanceLevel.Document;
    }

    /// <summary>
    /// Picks the Request implementation that CreateRequest builds.
    /// </summary>
    internal enum ChannelType
    {
      /// <summary>
      /// Managed channel
      /// </summary>
      Managed = 0,

      /// <summary>
      /// Wininet = Win32 Networking
      /// </summary>
      Wininet = 1,
    }

    internal SyncRequest(string syncServletUrl, string clientID)
    {
      m_clientID = clientID;
      m_logging = false;

      // If the URL is invalid, CertificateValidator stays null, and CheckUri throws before any
      // request is made.
      try
      {
        m_servletURI = new Uri(syncServletUrl);
        CertificateValidator = new ServerCertificateValidator(m_servletURI);
      }
      catch (Exception e)
      {
        m_servletURIException = e;
        m_servletURI = null;
      }
    }

    #region Destructor

    /// <summary>
    /// The finalizer only marks the object as disposed; streams, the Wininet handle and the
    /// validator are released only by Dispose().
    /// </summary>
    ~SyncRequest()
    {
      Dispose(false);
    }

    private bool m_disposed;

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    private void Dispose(bool disposing)
    {
      // Repeated Dispose calls do nothing.
      if (m_disposed)
      {
        return;
      }

      if (disposing)
      {
        // Aborts both the response and the request side without draining any remaining data.
        CloseResponse(true);

        if (m_wininet != null)
        {
          m_wininet.Dispose();
          m_wininet = null;
        }

        if (CertificateValidator != null)
        {
          CertificateValidator.Disable();
          CertificateValidator = null;
        }
      }

      m_disposed = true;
    }

    #endregion Destructor

    #region Properties

    internal CookieCollection Cookies
    {
      get { return m_cookies; }
      set { m_cookies = value; }
    }

    internal Uri ServletUri
    {
      get { return m_servletURI; }
    }

    /// <summary>
    /// Reset to 0 by InitializeRequest and set from the reply by BeginResponse or
    /// ReadRawXmlResponse.
    /// </summary>
    internal HttpStatusCode LastResponseStatus
    {
      get;
      private set;
    }

    private string m_clientID;

    private Wininet m_wininet;
    /// <summary>
    /// Its Enable and Disable calls surround each send or receive phase.
    /// </summary>
    private ServerCertificateValidator CertificateValidator { get; set; }

    #endregion Properties

    #region Helper methods

    /// <summary>
    /// flush true is normal completion: the writer is flushed and any close failure propagates;
    /// flush false aborts and ignores close errors. In both cases the finally block clears the
    /// writer and disposes the request stream.
    /// </summary>
    private void CloseXmlRequestWriter(bool flush)
    {
      if (m_xmlRequest == null)
      {
        return;
      }

      if (flush)
      {
        m_xmlRequest.Flush();
      }

      try
      {
        m_xmlRequest.Close();

        // In logging mode the XML went only to the StringBuilder, so here it is logged and then
        // copied to the real request stream.
        if (flush && m_logging)
        {
          string loggingXml = m_loggingStringBuilder.ToString();
          LogXml(true, loggingXml);
          XmlWriter xmlWriter = XmlWriter.Create(m_requestStream, s_xmlWriterSettings);
          CopyXml(loggingXml, xmlWriter);
        }
      }
      catch (Exception)
      {
        if (flush)
        {
          throw;
        }
      }
      finally
      {
        m_xmlRequest = null;
        if (m_requestStream != null)
        {
          m_requestStream.Dispose();
          m_requestStream = null;
        }
        if (m_logging)
        {
          m_loggingStringBuilder = null;
        }
      }
    }

    /// <summary>
    /// Normally a no-op, because CloseXmlRequestWriter has already disposed and cleared
    /// m_requestStream; it matters when the stream was opened but no XML writer was created.
    /// </summary>
    private void CloseHttpRequestStream(bool flush)
    {
      if (m_requestStream == null)
      {
        return;
      }

      if (flush)
      {
        m_requestStream.Flush();
      }

      try
      {
        m_requestStream.Close();
      }
      catch (Exception)
      {
        if (flush)
        {
          throw;
        }
      }
      finally
      {
        m_requestStream.Dispose();
        m_requestStream = null;
      }
    }

    /// <summary>
    /// The XML writer is closed before the stream so its buffered output reaches the stream first;
    /// the request object is closed last, with abortWrite passed on.
    /// </summary>
    private void CloseRequest(bool abortWrite)
    {
      CloseXmlRequestWriter(!abortWrite);
      CloseHttpRequestStream(!abortWrite);

      if (m_request != null)
      {
        m_request.Close(abortWrite);
      }
    }

    /// <summary>
    /// Always aborts the request side first. With abortRead false, the unread rest of the body is
    /// consumed before closing, and read or close errors are ignored.
    /// </summary>
    internal void CloseResponse(bool abortRead)
    {
      CloseRequest(true);

      // A XML reader may be present for managed-response and (stream) low-level operation
      if (m_xmlResponse != null)
      {
        // If we're not aborting a read operation, read the full contents
        if (!abortRead)
        {
          try
          {
            // The EOF check stops the loop once the reader has reached the end.
            while (!m_xmlResponse.EOF && m_xmlResponse.Read())
            {
              // Consume data
            }
          }
          catch (Exception)
          { 
            // Ignore read exceptions while closing
          }
        }

        try
        {
          m_xmlResponse.Close();
        }
        catch (Exception)
        {
        }
        finally
        {
          m_xmlResponse = null;
          m_responseStream.Dispose();
          m_responseStream = null;
        }
      }
      else if (m_responseStream != null)
      {
        // If we're not aborting a read operation, read the full contents
        if (!abortRead)
        {
          try
          {
            m_responseStream.ReadToEnd();
          }
          catch (Exception)
          {
            // Ignore read exceptions while closing
          }
        }

        try
        {
          m_responseStream.Close();
        }
        catch (Exception)
        {
        }
        finally
        {
          m_responseStream.Dispose();
          m_responseStream = null;
        }
      }

      // Close the Response object at the end
      if (m_response != null)
      {
        // The Response object is closed only after the readers over its stream.
        m_response.Close(abortRead);
      }
    }

    #endregion Helper methods

    #region Public methods

    [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Response object returned back to the caller.")]
    internal XmlWriter BeginRequest(bool compressRequest, bool compressResponse)
    {
      return this.BeginRequest(compressRequest, compressResponse, ChannelType.Managed);
    }

    [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Response object returned back to the caller.")]
    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We need to catch all exceptions and wrap them into titled errors. Then rethrow them.")]
    internal XmlWriter BeginRequest(bool compressRequest, bool compressResponse, ChannelType channel)
    {
      bool success = false;
      try
      {
        InitializeRequest(channel, this.Cookies, compressRequest, compressResponse);
        CreateStreamWriter(compressRequest);
        BeginWritingRequest();
        success = true;

        return m_xmlRequest;
      }
      finally
      {
        try
        {
          if (!success)
          {
            CloseRequest(true);
          }
        }
        finally
        {
          // Disabled even on success; BeginResponse enables it again for the send.
          if (CertificateValidator != null)
          {
            CertificateValidator.Disable();
          }
        }
      }
    }

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
    [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
    internal XmlReader BeginResponse()
    {
      try
      {
        // Ssl server certificate should be enabled while we're catching WebException:
        CertificateValidator.Enable();

        // Closes the DIServletRequest element left open by WriteRequestStart, and any element the
        // caller left open, before the stream is flushed and closed.
        m_xmlRequest.WriteEndElement();
        m_xmlRequest.WriteEndDocument();
        CloseRequest(false);

        m_response = m_request.GetResponse();
        LastResponseStatus = m_response.GetStatusCode();
        InternetUtils.LogResponseInfo(m_response);
        // The request has been sent and handed over its response, so it is dropped and
        // CloseRequest will not touch it again.
        m_request = null;

        string responseContentType = m_response.GetContentType();

        // The reader is stored so that CloseResponse drains the error body; this AdfdiException is
        // caught by the general handler below and comes out wrapped in a WebException.
        if (LastResponseStatus == HttpStatusCode.InternalServerError)
        {
          m_responseStream = m_response.GetReader();
          throw new AdfdiException("The server returned a status of: Internal Error.  Check the server logs for more information");
        }

        // A reply that is not XML, for example text/html, is treated as requiring a new user
        // session.
        if (!responseContentType.StartsWith(ContentTypeHeaderTxtXmlValue, StringComparison.OrdinalIgnoreCase))
        {
          Logger.CommonLogger.LogVerbose("got unexpected content-type in response: {0}", responseContentType);
          throw new DataManagerErrors.UserSessionRequiredException();
        }

        m_responseStream = m_response.GetReader();

        // The body is read once into a string for logging, then parsed again from a StringReader.
        if (m_logging)
        {
          string loggingXml = m_responseStream.ReadToEnd();
          m_responseStream.Dispose();
          LogXml(false, loggingXml);

          m_responseStream = new StringReader(loggingXml);
          m_xmlResponse = XmlReader.Create(m_responseStream, s_xmlReaderSettings);
        }
        else
        {
          m_xmlResponse = XmlReader.Create(m_responseStream, s_xmlReaderSettings);
        }

        // Nodes before the first element, such as the XML declaration, are skipped; the first
        // element must be DIServletResponse.
        while (m_xmlResponse.Read())
        {
          if (m_xmlResponse.NodeType == XmlNodeType.Element)
          {
            if (!m_xmlResponse.LocalName.Equals("DIServletResponse", StringComparison.OrdinalIgnoreCase))
            {
              throw new DataManagerErrors.XmlElementNameNotFoundException("DIServletResponse", m_xmlResponse.LocalName);
            }

            string responseVersion = m_xmlResponse.GetAttribute("version");
            VerifyVersion(responseVersion, RequestVersionCurrent);

            string responseStatus = XmlUtils.GetRequiredAttribute(m_xmlResponse, "status");

            // ReadServerError always throws; on OK the reader is returned still positioned on the
            // root element.
            if (responseStatus.Equals(ResponseStatusError, StringComparison.OrdinalIgnoreCase))
            {
              ReadServerError();
            }
            else if (!responseStatus.Equals(ResponseStatusOk, StringComparison.OrdinalIgnoreCase))
            {
              throw new DataManagerErrors.UnrecognizedServletResponseAttributeException("DIServletResponse", "status", responseStatus);
            }

            return m_xmlResponse;
          }
        }

        // Reached when the body contains no element at all.
        throw new DataManagerErrors.UnexpectedEndOfResponseException();
      }
      catch (DataManagerErrors.UserSessionRequiredException)
      {
        CloseResponse(false);
        throw;
      }
      catch (DataManagerErrors.RowLimitExceededException)
      {
        CloseResponse(false);
        throw;
      }
      catch (DataManagerErrors.UserSessionHasChangedException)
      {
        CloseResponse(false);
        throw;
      }
      catch (DataManagerErrors.VersionMismatchException)
      {
        CloseResponse(false);
        throw;
      }
      catch (MissingResourceBundleException)
      {
        CloseResponse(false);
        throw;
      }
      catch (WebException webEx)
      {
        CloseResponse(false);

        HttpWebResponse httpWebResponse = webEx.Response as HttpWebResponse;

        if ((httpWebResponse != null && httpWebResponse.StatusCode == HttpStatusCode.Unauthorized) || (webEx.Status == WebExceptionStatus.ProtocolError && webEx.Message.IndexOf("401") > -1))
        {
          Logger.CommonLogger.LogVerbose("got 401 response");
          throw new DataManagerErrors.UserSessionRequiredException(webEx);
        }
        else if (webEx.Status == WebExceptionStatus.SecureChannelFailure)
        {
          // For SSL session established validation failure, prompt the user for authentication.
          Logger.CommonLogger.LogVerbose(webEx, "got SecureChannelFailure");
          throw new DataManagerErrors.UserSessionRequiredException(webEx);
        }
        else if ((httpWebResponse != null && httpWebResponse.StatusCode == HttpStatusCode.NotFound) || webEx.Message.IndexOf("404") > -1)
        {
          Logger.CommonLogger.LogVerbose("got 404 response");
          throw new DataManagerErrors.ConnectionFailedException(webEx);
        }
        else
        {
          Logger.CommonLogger.LogVerbose("got WebException, status={0}", webEx.Status);
          throw;
        }
      }
      catch (Exception ex)
      {
        CloseResponse(false);
        throw new WebException(DataManagerErrors.ErrorReadingServletResponse.Message, ex);
      }
      finally
      {
        CertificateValidator.Disable();
      }
    }

    /// <summary>
    /// Expects the node right after DIServletResponse to be an Exception element. Its type
    /// attribute is compared exactly and case-sensitively against known server exception names; a
    /// missing or unknown type becomes an AdfdiException holding the element's text, which is also
    /// logged. The method never returns normally.
    /// </summary>
    private void ReadServerError()
    {
      if (!m_xmlResponse.Read())
        throw new DataManagerErrors.ReadingErrResponseException();

      if (m_xmlResponse.NodeType != XmlNodeType.Element)
        throw new DataManagerErrors.ReadingErrBadElemtypeException(m_xmlResponse.NodeType);

      if (m_xmlResponse.LocalName != "Exception")
        throw new DataManagerErrors.ReadingErrBadElemnameException(m_xmlResponse.LocalName);

      string exceptionType = m_xmlResponse.GetAttribute("type");

      if (!string.IsNullOrEmpty(exceptionType))
      {
        if (exceptionType.Equals("oracle.adf.desktopintegration.exception.UserSessionUnavailable"))
        {
          throw new DataManagerErrors.UserSessionRequiredException();
        }
        else if (exceptionType.Equals("oracle.adf.desktopintegration.exception.RowLimitExceeded"))
        {
          throw new DataManagerErrors.RowLimitExceededException();
        }
        else if (exceptionType.Equals("oracle.adf.desktopintegration.exception.MissingResourceBundleException"))
        {
          throw new MissingResourceBundleException(XmlUtils.ReadXmlValue(m_xmlResponse));
        }
        else if (exceptionType.Equals("oracle.adf.desktopintegration.exception.UserSessionHasChangedException"))
        {
          throw new DataManagerErrors.UserSessionHasChangedException();
        }
        else if (exceptionType.Equals("oracle.adf.desktopintegration.exception.VersionMismatchException"))
        {
          string value = XmlUtils.ReadXmlValue(m_xmlResponse);
          Exception err = new Exception(value);
          // The server's message becomes the inner exception; the client version is reported as
          // RequestVersionCurrent.
          throw new DataManagerErrors.VersionMismatchException(err, "server", "unknown", RequestVersionCurrent);
        }
      }

      string msg = XmlUtils.ReadXmlValue(m_xmlResponse);

      Logger.CommonLogger.LogError(msg);

      throw new AdfdiException(msg);
    }

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We expect the server to send error "
      + "responses with 500 codes and we should parse them instead of throwing errors for such.by calling this method.")]
    internal void SendWininetXmlRequest(string xmlPayload)
    {
      WriteRawXmlRequest(ChannelType.Wininet, null, xmlPayload);
      ReadRawXmlResponse();
    }

    /// <summary>
    /// A missing attribute (null) counts as a mismatch; otherwise the comparison ignores case, so
    /// "6" matches only "6".
    /// </summary>
    private static void VerifyVersion(string foundVer, string expectedVer)
    {
      if (foundVer == null || !foundVer.Equals(expectedVer, StringComparison.OrdinalIgnoreCase))
      {
        throw new DataManagerErrors.VersionMismatchException("DIServletResponse", foundVer, expectedVer);
      }
    }


    /// <summary>
    /// Re-serializes the XML indented and without a declaration, under a "Request XML:" or
    /// "Response XML:" heading, and writes it to the verbose log.
    /// </summary>
    private static void LogXml(bool isRequest, string xmlContent)
    {
      XmlWriterSettings loggingSettings = new XmlWriterSettings();
      loggingSettings.OmitXmlDeclaration = true;
      loggingSettings.Indent = true;
      loggingSettings.NewLineHandling = NewLineHandling.Entitize;

      StringBuilder xmlLoggingBuilder = new StringBuilder();
      xmlLoggingBuilder.AppendLine(isRequest ? "Request XML:" : "Response XML:");

      XmlWriter xmlLoggingWriter = XmlWriter.Create(xmlLoggingBuilder, loggingSettings);
      CopyXml(xmlContent, xmlLoggingWriter);

      string loggingXml = xmlLoggingBuilder.ToString();
      Logger.CommonLogger.LogVerbose(loggingXml);
    }

    /// <summary>
    /// Copy XML to a writer object
    /// </summary>
    /// <param name="xmlContent">xml to copy</param>
    /// <param name="writer">xml contents copied to writer</param>
    private static void CopyXml(string xmlContent, XmlWriter writer)
    {
      StringReader stringReader = new StringReader(xmlContent);
      XmlReader xmlReader = XmlReader.Create(stringReader, s_xmlReaderSettings);

      writer.WriteStartDocument();
      xmlReader.MoveToContent();
      writer.WriteNode(xmlReader, false);
      xmlReader.Close();

      writer.WriteEndDocument();
      writer.Flush();
      writer.Close();
    }

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We need to close request even if any exception is thrown.")]
    [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "request disposed when request is closed.")]
    private void InitializeRequest(ChannelType channel, CookieCollection cookies, bool compressRequest, bool compressResponse)
    {
      LastResponseStatus = (HttpStatusCode)UnknownResponseStatus;

      CheckUri();

      CertificateValidator.Enable();

      try
      {
        m_request = CreateRequest(channel);
        SetLanguageHeader();
        SetCookies(cookies);
        SetCompression(compressRequest, compressResponse);
      }
      catch (Exception ex)
      {
        m_request = null;

        if (ex is WebException)
        {
          throw;
        }
        else
        {
          throw new WebException(DataManagerErrors.ErrorCannotCreateRequestObj.Message, ex);
        }
      }
    }

    /// <summary>
    /// Both channels POST with the UTF-8 text/xml content type. The Wininet instance is created on
    /// first use, reused by later requests and released in Dispose. An enum value outside the two
    /// cases throws ArgumentOutOfRangeException.
    /// </summary>
    private Request CreateRequest(ChannelType type)
    {
      switch (type)
      {
        case ChannelType.Managed:
          return new ManagedHttpRequest(m_servletURI, MethodPost, ContentTypeHeaderTxtXmlUTF8Value);

        case ChannelType.Wininet:
          if (m_wininet == null)
          {
            m_wininet = new Wininet();
          }

          // Reload plus NoCacheWrite keeps each POST from being answered from the cache or stored
          // in it.
          WininetRequest.RequestFlag flags = WininetRequest.RequestFlag.INTERNET_FLAG_RELOAD | WininetRequest.RequestFlag.INTERNET_FLAG_NO_CACHE_WRITE;
          return new WininetRequest(m_wininet, m_servletURI, MethodPost, ContentTypeHeaderTxtXmlUTF8Value, flags);
      }

      throw new ArgumentOutOfRangeException("type", type, string.Empty);
    }

    [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations", Justification = "We need to fail if the connect engine failed to create the Uri.")]
    private void CheckUri()
    {
      if (m_servletURIException != null)
      {
        throw m_servletURIException;
      }
    }

    private void SetLanguageHeader()
    {
      // Tell the server what the MSIE Accept-Language option is.
      if (!m_acceptLangLookupDone)
      {
        // The flag is set before the lookup, so a null result or failure is not retried for this
        // instance.
        m_acceptLangLookupDone = true; // Try only once
        m_acceptLang = InternetUtils.GetMSIEAcceptLanguageSetting();
      }

      // With no setting found, no Accept-Language header is sent.
      if (m_acceptLang != null)
      {
        m_request.AddHeader(HttpRequestHeader.AcceptLanguage, m_acceptLang);
      }
    }

    private void SetCookies(CookieCollection cookies)
    {
      if (cookies != null)
      {
        foreach (Cookie cookie in cookies)
        {
          m_request.AddCookie(cookie);
        }
      }
    }

    /// <summary>
    /// compressRequest marks the body as gzip-encoded; compressResponse asks for gzip decompression
    /// of the reply, otherwise none.
    /// </summary>
    private void SetCompression(bool compressRequest, bool compressResponse)
    {
      if (compressRequest)
      {
        m_request.AddHeader(HttpRequestHeader.ContentEncoding, ContentEncodingHeaderGzipValue);
      }

      // Accept Encoding: gzip
      if (compressResponse)
      {
        m_request.SetDecompression(DecompressionMethods.GZip);
      }
      else
      {
        m_request.SetDecompression(DecompressionMethods.None);
      }
    }

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We need to fail even if any general exception is thrown at this step.")]
    private void CreateStreamWriter(bool compressRequest)
    {
      try
      {
        // A 256-character buffer; compressRequest is passed to the request so it can supply the
        // matching body stream.
        m_requestStream = new StreamWriter(m_request.GetStream(compressRequest), s_encoding, 256);
      }
      catch (Exception ex)
      {
        m_requestStream = null;

        if (ex is WebException)
        {
          // TrustFailure gets its own exception type; other WebExceptions pass through, and all
          // other failures are wrapped with the ErrorCannotGetRequestStream message.
          if (((WebException)ex).Status == WebExceptionStatus.TrustFailure)
          {
            throw new DataManagerErrors.TrustFailureException(ex);
          }
          throw;
        }
        else
        {
          throw new WebException(DataManagerErrors.ErrorCannotGetRequestStream.Message, ex);
        }
      }
    }

    /// <summary>
    /// Creates the XML writer and opens the envelope; failures that are not WebException are
    /// wrapped with the ErrorCannotCreateXmltextwriter message.
    /// </summary>
    private void BeginWritingRequest()
    {
      try
      {
        m_xmlRequest = CreateXmlWriter();
        WriteRequestStart();
      }
      catch (Exception ex)
      {
        if (ex is WebException)
        {
          throw;
        }
        else
        {
          throw new WebException(DataManagerErrors.ErrorCannotCreateXmltextwriter.Message, ex);
        }
      }
    }

    /// <summary>
    /// In logging mode the writer targets a fresh StringBuilder, and the network stream is filled
    /// later by CloseXmlRequestWriter.
    /// </summary>
    private XmlWriter CreateXmlWriter()
    {
      if (m_logging)
      {
        m_loggingStringBuilder = new StringBuilder();
        return XmlWriter.Create(m_loggingStringBuilder, s_xmlWriterSettings);
      }

      return XmlWriter.Create(m_requestStream, s_xmlWriterSettings);
    }

    /// <summary>
    /// Add XML payload to request (low-level - wininet)
    /// </summary>
    /// <param name="channel">Channel type</param>
    /// <param name="cookies">Cookies to send with the request</param>
    /// <param name="xmlPayload">XML payload</param>
    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We need to fail if anything goes wrong on. on low level network connection.")]
    [SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times", Justification = "Request.Close gets called twice in case of exception and this method does make this object disposed")]
    private void WriteRawXmlRequest(ChannelType channel, CookieCollection cookies, string xmlPayload)
    {
      try
      {
        InitializeRequest(channel, cookies, false, false);
        CreateStreamWriter(false);

        try
        {
          this.m_xmlRequest = CreateXmlWriter();
          m_xmlRequest.WriteRaw(xmlPayload);

          // A normal close flushes the payload and finishes the request body.
          CloseRequest(false);
        }
        catch (Exception ex)
        {
          Logger.CommonLogger.LogVerbose("caught exception while writing raw request, {0}: {1}", ex.GetType().Name, ex.Message);

          if (ex is WebException)
          {
            throw;
          }
          else
          {
            throw new WebException("unable to write raw request", ex);
          }
        }
      }
      catch (Exception)
      {
        CloseRequest(true);
        throw;
      }
      finally
      {
        if (CertificateValidator != null)
        {
          CertificateValidator.Disable();
        }
      }
    }

    [SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times", Justification = "dispose nully ignores, this issue is false positive.")]
    [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "response object will be disposed when CloseResponse method called.")]
    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
    private void ReadRawXmlResponse()
    {
      TextReader reader = null;

      try
      {
        CertificateValidator.Enable();

        Logger.CommonLogger.LogVerbose("reading raw response");
        m_response = m_request.GetResponse();
        LastResponseStatus = m_response.GetStatusCode();
        InternetUtils.LogResponseInfo(m_response);

        // The response now owns the connection, so the request reference is dropped.
        m_request = null;

        string contentType = GetContentType();

        reader = m_response.GetReader();
        reader.ReadToEnd();

        if (LastResponseStatus == HttpStatusCode.OK && contentType != null && contentType.StartsWith(ContentTypeHeaderTxtXmlValue, StringComparison.OrdinalIgnoreCase))
        {
          Logger.CommonLogger.LogVerbose("successfully read raw response");
        }
        else
        {
          // For example, a 500 reply with text/html produces "failed to read raw response, status:
          // InternalServerError, content-type: text/html".
          throw new WebException(StringHelper.SafeFormat("failed to read raw response, status: {0}, content-type: {1}", LastResponseStatus, contentType));
        }
      }
      catch (Exception ex)
      {
        Logger.CommonLogger.LogVerbose("caught exception while reading raw response, {0}: {1}", ex.GetType().Name, ex.Message);

        if (ex is WebException)
        {
          throw;
        }
        else
        {
          throw new WebException("failed to read raw response", ex);
        }
      }
      finally
      {
        try
        {
          if (reader != null)
          {
            reader.Close();
          }
        }
        finally
        {
          CertificateValidator.Disable();
        }
      }
    }

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We need to ignore all exceptions here.")]
    private string GetContentType()
    {
      string contentType;

      try
      {
        contentType = m_response.GetContentType();
        Logger.CommonLogger.LogVerbose("content type: {0}", contentType);
      }
      catch (Exception ex)
      {
        Logger.CommonLogger.LogVerbose("caught exception when getting content type, {0}: {1}", ex.GetType().Name, ex.Message);
        return null;
      }

      return contentType;
    }

    /// <summary>
    /// Writes a standalone declaration, opens the DIServletRequest root with version "6" and adds
    /// ClientId, which is empty when no client ID was given; the root stays open until
    /// BeginResponse.
    /// </summary>
    private void WriteRequestStart()
    {
      m_xmlRequest.WriteStartDocument(true);
      m_xmlRequest.WriteStartElement("DIServletRequest");

      m_xmlRequest.WriteAttributeString("version", RequestVersionCurrent);

      XmlUtils.WriteXmlElementValue(m_xmlRequest, "ClientId", m_clientID != null ? m_clientID : string.Empty);
    }
    #endregion Public methods
  }
}
