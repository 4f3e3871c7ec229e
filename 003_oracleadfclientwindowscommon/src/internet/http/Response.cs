/*
 * Defines the contract for the response to one Request: its status, content type and a reader
 * over its body. ManagedHttpResponse implements it over HttpWebResponse, WininetResponse over
 * WinINet.
 */
using System.IO;
using System.Net;

namespace oracle.adf.client.windows.common.internet.http
{
    /// <summary>
    /// The response to an outgoing HTTP request.
    /// </summary>
    public abstract class Response
    {
        /// <summary>
        /// HTTP status of the response.
        /// </summary>
        public abstract HttpStatusCode GetStatusCode();

        /// <summary>
        /// Value of the Content-Type header, or an empty string.
        /// </summary>
        public abstract string GetContentType();

        /// <summary>
        /// Returns a reader over the response body, decoded with the response's charset (UTF-8 if
        /// it names none).
        /// </summary>
        public abstract TextReader GetReader();

        /// <summary>
        /// Releases the response and its connection.
        /// </summary>
        /// <param name="abort">True if the connection is to be aborted</param>
        public abstract void Close(bool abort);
    }
}
