/*
 * Wraps one HttpWebRequest created and configured in the constructor. It turns off Expect
 * 100-continue on the shared service point, never closes idle connections, and resets the service
 * point's connection group when it is at its limit. It also sets an infinite timeout, keep-alive
 * and chunked sending. Headers, cookies and decompression must be set before GetStream or
 * GetResponse. A body stream must be written and closed before GetResponse. After Close(true), the
 * request field is null, so any later call throws NullReferenceException.
 */
using System;
using System.Net;
using System.IO;
using System.IO.Compression;
using oracle.adf.client.windows.common.logging;

namespace oracle.adf.client.windows.common.internet.http
{
    /// <summary>
    /// Class to send out an HTTP request and manage the connection
    /// Uses System.Net http.  This version does not support Windows Authentication.
    /// </summary>
    public sealed class ManagedHttpRequest : Request
    {
        private HttpWebRequest m_httpWebRequest;

        /// <summary>
        /// Create an instance of a ManagedHttpRequest
        /// </summary>
        /// <param name="uri">The Uri of the target service</param>
        /// <param name="method">HTTP method name</param>
        /// <param name="contentType">Content type of the message body</param>
        public ManagedHttpRequest(Uri uri, string method, string contentType)
        {
            InitializeRequest(uri, method, contentType);
        }

        /// <summary>
        /// Adds an HTTP header
        /// </summary>
        public override void AddHeader(HttpRequestHeader header, string headerValue)
        {
            // Restricted headers such as Content-Type cannot be added this way and throw
            // ArgumentException. Content-Type is set through its property in InitializeRequest.
            m_httpWebRequest.Headers.Add(header, headerValue);
        }

        /// <summary>
        /// Add cookie to request
        /// </summary>
        public override void AddCookie(Cookie cookie)
        {
            if (m_httpWebRequest.CookieContainer == null)
            {
                // The request has no container by default, so one is created on the first cookie.
                m_httpWebRequest.CookieContainer = new CookieContainer();
            }
            // A cookie without a Domain throws ArgumentException here.
            m_httpWebRequest.CookieContainer.Add(cookie);
        }

        /// <summary>
        /// Close any outstanding connections
        /// </summary>
        /// <param name="abort">True if the connection is to be aborted</param>
        public override void Close(bool abort)
        {
            // nothing to close in this case
            if (abort && m_httpWebRequest != null)
            {
                try
                {
                    // Aborting cancels any pending stream or response call on this request.
                    // Exceptions from the abort are swallowed.
                    m_httpWebRequest.Abort();
                }
                catch (Exception) 
                {
                    // ignore any exceptions that occur - we are aborting anyway
                }
                finally 
                {
                    // release m_httpWebRequest
                    m_httpWebRequest = null;
                }
            }
        }

        /// <summary>
        /// Returns an object that encapsulates the outgoing HTTP request
        /// </summary>
        /// <returns></returns>
        public override Response GetResponse()
        {
            // Hands the live request to ManagedHttpResponse, so this must come after any body has
            // been written and closed.
            return new ManagedHttpResponse(m_httpWebRequest);
        }

        /// <summary>
        /// Returns an output stream where data can be sent during the HTTP request
        /// </summary>
        /// <returns>Output stream</returns>
        public override Stream GetStream(bool compress)
        {
            // Sends the request headers. For a method that cannot carry a body, such as GET, this
            // throws ProtocolViolationException.
            Stream output = m_httpWebRequest.GetRequestStream();
            if (!compress)
            {
                return output;
            }
            // The caller must close the returned GZipStream to write the gzip trailer. Closing it
            // also closes the request stream.
            return new GZipStream(output, CompressionMode.Compress);
        }

        /// <summary>
        /// Set the decompression method for responses to this request
        /// </summary>
        /// <param name="method">bit vector of method(s) to use</param>
        public override void SetDecompression(DecompressionMethods method)
        {
            // For example, GZip | Deflate makes the request advertise both encodings and
            // decompress the response body transparently.
            m_httpWebRequest.AutomaticDecompression = method;
        }

        /// <summary>
        /// Helper method to create the web request object from the request URI and configure its properties
        /// </summary>
        private void InitializeRequest(Uri uri, string method, string contentType)
        {
            // Note: calling WebRequest.Create before creating the
            // HttpWebRequest gives us an opportunity to verify that
            // the request URI meets the user policy

            m_httpWebRequest = (HttpWebRequest)WebRequest.Create(uri);

            // The service point is shared by every request to the same scheme, host and port, so
            // the settings below affect those requests too.
            var servicePoint = m_httpWebRequest.ServicePoint;

            // Body bytes are sent right after the headers, with no wait for the server's interim
            // reply. This applies to the whole service point.
            servicePoint.Expect100Continue = false; // so, requests dont wait for 0-byte responses to be ready

            // -1 means idle connections on this service point are never timed out by the service
            // point.
            servicePoint.MaxIdleTime = -1;          // Infinite keep alive. Note applicable only when 'Expect: 100-continue' is set

            int numConnections = servicePoint.CurrentConnections;
            // When the open connections reach the service point's limit, the connection group is
            // closed, and the count is treated as zero so the next log line reports a new
            // connection.
            if (numConnections >= servicePoint.ConnectionLimit)
            {
                if (Logger.CommonLogger.IsVerbose)
                {
                    string message = string.Format("ManagedHttpRequest.InitializeRequest: # connections ({0}) exceeded limit ({1}). Resetting.",
                                                    numConnections,
                                                    servicePoint.ConnectionLimit);
                    Logger.CommonLogger.LogVerbose(message);
                }

                servicePoint.CloseConnectionGroup(servicePoint.ConnectionName);
                numConnections = 0;
            }
            
            if (numConnections == 0)
            {
                Logger.CommonLogger.LogVerbose("ManagedHttpRequest.InitializeRequest: creating new HTTP connection");
            }

            // -1 means GetResponse and GetRequestStream wait indefinitely.
            m_httpWebRequest.Timeout = -1;
            
            m_httpWebRequest.KeepAlive = true;

            // this is so that HTTP chunking is enabled automatically by this code -
            // if an HTTP method does not really need to send a stream of bytes
            // for example a GET request, chunking wont automatically kick in
            // if SendChunked were not set to true in such a case
            // for details look up: HttpWebRequest.SendChunked on MSDN
            
            m_httpWebRequest.SendChunked = true;


            m_httpWebRequest.Method = method;         
            // Set through the property because Content-Type is a restricted header that AddHeader
            // would reject.
            m_httpWebRequest.ContentType = contentType;
        }
    }
}
