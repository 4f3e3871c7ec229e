/*
 * Wraps the HttpWebResponse of a ManagedHttpRequest. The constructor sends the request and waits
 * for the response, so a failure status such as 401 or 404 surfaces here as WebException.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace oracle.adf.client.windows.common.internet.http
{
    /// <summary>
    /// Response of a System.Net HTTP request.
    /// </summary>
    public sealed class ManagedHttpResponse : Response
    {
        private HttpWebRequest m_httpWebRequest;
        private HttpWebResponse m_httpWebResponse;

        /// <summary>
        /// Gets the response of the request.
        /// </summary>
        public ManagedHttpResponse(HttpWebRequest request)
        {
            m_httpWebRequest = request;
            m_httpWebResponse = (HttpWebResponse)request.GetResponse();
        }

        /// <summary>
        /// HTTP status of the response.
        /// </summary>
        public override HttpStatusCode GetStatusCode()
        {
            return m_httpWebResponse.StatusCode;
        }

        /// <summary>
        /// Value of the Content-Type header, or an empty string.
        /// </summary>
        public override string GetContentType()
        {
            return m_httpWebResponse.ContentType ?? string.Empty;
        }

        /// <summary>
        /// Returns a reader over the (already decompressed) response body.
        /// </summary>
        public override TextReader GetReader()
        {
            Encoding encoding = Encoding.UTF8;
            if (!string.IsNullOrEmpty(m_httpWebResponse.CharacterSet))
            {
                try
                {
                    encoding = Encoding.GetEncoding(m_httpWebResponse.CharacterSet);
                }
                catch (ArgumentException)
                {
                    // an unknown charset is read as UTF-8
                }
            }
            return new StreamReader(m_httpWebResponse.GetResponseStream(), encoding);
        }

        /// <summary>
        /// Releases the response; with abort, the request's connection too.
        /// </summary>
        public override void Close(bool abort)
        {
            if (abort && m_httpWebRequest != null)
            {
                m_httpWebRequest.Abort();
            }
            if (m_httpWebResponse != null)
            {
                m_httpWebResponse.Close();
            }
            m_httpWebRequest = null;
            m_httpWebResponse = null;
        }
    }
}
