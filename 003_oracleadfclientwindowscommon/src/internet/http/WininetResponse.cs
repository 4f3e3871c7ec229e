/*
 * The response to a WininetRequest. It owns the request and connection handles from the send
 * until Close. GetReader reads the whole body, decompresses gzip or deflate when the request asked
 * for it, and decodes the text with the charset of the Content-Type (UTF-8 if none).
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;

namespace oracle.adf.client.windows.common.internet.http
{
    /// <summary>
    /// Response of a WinINet HTTP request.
    /// </summary>
    internal sealed class WininetResponse : Response
    {
        /// <summary>
        /// Handles owned from WininetRequest.GetResponse until Close, which closes them and resets
        /// them to zero.
        /// </summary>
        private IntPtr m_connect;
        private IntPtr m_request;
        private readonly bool m_decompress;

        /// <summary>
        /// The request clears its own copies after this call, so only this response closes the
        /// handles.
        /// </summary>
        internal WininetResponse(IntPtr connect, IntPtr request, bool decompress)
        {
            m_connect = connect;
            m_request = request;
            m_decompress = decompress;
        }

        public override HttpStatusCode GetStatusCode()
        {
            // WinINet returns the status as text, e.g. "200", which is parsed with the invariant
            // culture and cast to the enum.
            return (HttpStatusCode)int.Parse(QueryInfo(Wininet.HTTP_QUERY_STATUS_CODE), CultureInfo.InvariantCulture);
        }

        public override string GetContentType()
        {
            return QueryInfo(Wininet.HTTP_QUERY_CONTENT_TYPE) ?? string.Empty;
        }

        public override TextReader GetReader()
        {
            // The whole body is buffered in memory; the loop ends when InternetReadFile reports
            // zero bytes read, and writing those zero bytes is harmless.
            var body = new MemoryStream();
            var buffer = new byte[8192];
            int read;
            do
            {
                if (!Wininet.InternetReadFile(m_request, buffer, buffer.Length, out read))
                {
                    throw new Wininet.WininetException("InternetReadFile");
                }
                body.Write(buffer, 0, read);
            } while (read > 0);
            // Rewind so that the decompressor or reader starts at the first byte.
            body.Position = 0;

            Stream stream = body;
            // Content-Encoding is read only when the request asked for decompression; otherwise,
            // or when the header is missing (null), the body is read as received.
            string contentEncoding = m_decompress ? QueryInfo(Wininet.HTTP_QUERY_CONTENT_ENCODING) : null;
            if ("gzip".Equals(contentEncoding, StringComparison.OrdinalIgnoreCase))
            {
                stream = new GZipStream(body, CompressionMode.Decompress);
            }
            else if ("deflate".Equals(contentEncoding, StringComparison.OrdinalIgnoreCase))
            {
                stream = new DeflateStream(body, CompressionMode.Decompress);
            }
            return new StreamReader(stream, GetEncoding(GetContentType()));
        }

        /// <summary>
        /// The abort flag is ignored; both handles are zeroed, so a second Close does nothing.
        /// </summary>
        public override void Close(bool abort)
        {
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
        /// The charset named by a Content-Type value, else UTF-8.
        /// </summary>
        private static Encoding GetEncoding(string contentType)
        {
            // For example, text/html; charset="ISO-8859-1" yields the part charset="ISO-8859-1";
            // Substring(8) and trimming the quotes give ISO-8859-1. An empty content type splits
            // into one empty part and falls through to UTF-8.
            foreach (string part in contentType.Split(';'))
            {
                string p = part.Trim();
                if (p.StartsWith("charset=", StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        return Encoding.GetEncoding(p.Substring(8).Trim('"'));
                    }
                    catch (ArgumentException)
                    {
                        // An unknown charset name stops the search and falls back to UTF-8.
                        break;
                    }
                }
            }
            return Encoding.UTF8;
        }

        /// <summary>
        /// A response header as text; null when the response has none.
        /// </summary>
        private string QueryInfo(int infoLevel)
        {
            var buffer = new StringBuilder(1024);
            // The length is given in bytes: 1024 UTF-16 characters make 2048.
            int length = buffer.Capacity * 2;
            if (!Wininet.HttpQueryInfo(m_request, infoLevel, buffer, ref length, IntPtr.Zero))
            {
                const int ERROR_HTTP_HEADER_NOT_FOUND = 12150;
                // The exception is created right after the failed call, so it picks up that call's
                // last Win32 error.
                var ex = new Wininet.WininetException("HttpQueryInfo");
                if (ex.NativeErrorCode == ERROR_HTTP_HEADER_NOT_FOUND)
                {
                    // A missing header becomes null for the callers; any other error is thrown.
                    return null;
                }
                throw ex;
            }
            return buffer.ToString();
        }
    }
}
