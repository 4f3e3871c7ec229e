/*
 * One HTTP request sent through WinINet, so it goes with the browser's proxy, cookies and
 * credentials. Headers and cookies are collected and the body is buffered; GetResponse sends them
 * all and hands the handles to the WininetResponse, which then owns them. A gzip response is
 * decompressed by the response when decompression was asked for.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using oracle.adf.client.windows.common.logging;

namespace oracle.adf.client.windows.common.internet.http
{
    /// <summary>
    /// An HTTP request over WinINet.
    /// </summary>
    public sealed class WininetRequest : Request
    {
        /// <summary>
        /// WinINet request flags (INTERNET_FLAG_*).
        /// </summary>
        [Flags]
        public enum RequestFlag : uint
        {
            /// <summary>Sends no Pragma: no-cache header.</summary>
            None = 0,
            /// <summary>Forces a request to the origin server, even through proxies.</summary>
            INTERNET_FLAG_PRAGMA_NOCACHE = 0x00000100,
            /// <summary>Does not try authentication automatically.</summary>
            INTERNET_FLAG_NO_AUTH = 0x00040000,
            /// <summary>Does not follow redirects.</summary>
            INTERNET_FLAG_NO_AUTO_REDIRECT = 0x00200000,
            /// <summary>Uses keep-alive.</summary>
            INTERNET_FLAG_KEEP_CONNECTION = 0x00400000,
            /// <summary>Uses SSL (https).</summary>
            INTERNET_FLAG_SECURE = 0x00800000,
            /// <summary>Does not add the response to the cache.</summary>
            INTERNET_FLAG_NO_CACHE_WRITE = 0x04000000,
            /// <summary>Gets the resource from the server, not from the cache.</summary>
            INTERNET_FLAG_RELOAD = 0x80000000
        }

        private IntPtr m_connect;
        private IntPtr m_request;
        private readonly WebHeaderCollection m_headers = new WebHeaderCollection();
        private readonly List<string> m_cookies = new List<string>();
        private MemoryStream m_body;
        private bool m_decompress;

        /// <summary>
        /// Opens the request; nothing is sent before GetResponse.
        /// </summary>
        public WininetRequest(Wininet wininet, Uri uri, string method, string contentType, RequestFlag flags)
        {
            if (uri.Scheme == Uri.UriSchemeHttps)
            {
                flags |= RequestFlag.INTERNET_FLAG_SECURE;
            }
            m_connect = Wininet.InternetConnect(wininet.Handle, uri.Host, (ushort)uri.Port, null, null, Wininet.INTERNET_SERVICE_HTTP, 0, IntPtr.Zero);
            if (m_connect == IntPtr.Zero)
            {
                throw new Wininet.WininetException("InternetConnect");
            }
            m_request = Wininet.HttpOpenRequest(m_connect, method, uri.PathAndQuery, null, null, IntPtr.Zero, (uint)flags, IntPtr.Zero);
            if (m_request == IntPtr.Zero)
            {
                var ex = new Wininet.WininetException("HttpOpenRequest");
                Close(true);
                throw ex;
            }
            if (contentType != null)
            {
                m_headers.Add(HttpRequestHeader.ContentType, contentType);
            }
        }

        /// <summary>
        /// Sends a GET request and reads the whole response body.
        /// </summary>
        /// <returns>The HTTP status of the response</returns>
        public static HttpStatusCode SendGetRequest(Uri uri, RequestFlag flags, out string result)
        {
            using (var wininet = new Wininet())
            {
                var request = new WininetRequest(wininet, uri, "GET", null, flags);
                Response response;
                try
                {
                    response = request.GetResponse();
                }
                catch
                {
                    request.Close(true);
                    throw;
                }
                try
                {
                    HttpStatusCode status = response.GetStatusCode();
                    using (TextReader reader = response.GetReader())
                    {
                        result = reader.ReadToEnd();
                    }
                    return status;
                }
                finally
                {
                    response.Close(false);
                }
            }
        }

        /// <summary>
        /// Adds an HTTP header
        /// </summary>
        public override void AddHeader(HttpRequestHeader header, string headerValue)
        {
            m_headers.Add(header, headerValue);
        }

        /// <summary>
        /// Add cookie to request
        /// </summary>
        public override void AddCookie(Cookie cookie)
        {
            m_cookies.Add(cookie.Name + "=" + cookie.Value);
        }

        /// <summary>
        /// Closes the handles unless a response has taken them.
        /// </summary>
        public override void Close(bool abort)
        {
            // Closing without abort ends the writing only: the handles are still needed to send the
            // request and are handed to the response.
            if (!abort)
            {
                return;
            }
            if (m_request != IntPtr.Zero)
            {
                Wininet.InternetCloseHandle(m_request);
                m_request = IntPtr.Zero;
            }
            if (m_connect != IntPtr.Zero)
            {
                Wininet.InternetCloseHandle(m_connect);
                m_connect = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Sends the headers and the buffered body and returns the response.
        /// </summary>
        public override Response GetResponse()
        {
            if (m_cookies.Count > 0)
            {
                m_headers.Add(HttpRequestHeader.Cookie, string.Join("; ", m_cookies));
            }
            string headers = m_headers.ToString();
            byte[] body = m_body == null ? null : m_body.ToArray();
            if (!Wininet.HttpSendRequest(m_request, headers, headers.Length, body, body == null ? 0 : body.Length))
            {
                throw new Wininet.WininetException("HttpSendRequest");
            }
            var response = new WininetResponse(m_connect, m_request, m_decompress);
            m_connect = IntPtr.Zero;
            m_request = IntPtr.Zero;
            return response;
        }

        /// <summary>
        /// Returns the stream the body is written to; it is sent by GetResponse.
        /// </summary>
        public override Stream GetStream(bool compress)
        {
            m_body = new MemoryStream();
            if (!compress)
            {
                return m_body;
            }
            return new GZipStream(m_body, CompressionMode.Compress);
        }

        /// <summary>
        /// Asks for a compressed response, which the response decompresses.
        /// </summary>
        public override void SetDecompression(DecompressionMethods method)
        {
            m_decompress = method != DecompressionMethods.None;
            if (m_decompress)
            {
                m_headers.Set(HttpRequestHeader.AcceptEncoding, method.ToString().ToLowerInvariant());
            }
            else
            {
                m_headers.Remove(HttpRequestHeader.AcceptEncoding);
            }
        }
    }
}
