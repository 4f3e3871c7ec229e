/*
 * Defines the contract for one outgoing HTTP request: set headers and cookies, choose response
 * decompression, write a body stream that can be compressed, obtain the response, and close.
 * ManagedHttpRequest implements it on top of HttpWebRequest.
 */
using System.Net;
using System.IO;
using System.IO.Compression;
using oracle.adf.client.windows.common.logging;

namespace oracle.adf.client.windows.common.internet.http
{
    /// <summary>
    /// Setting headers, cookies and decompression is expected before GetStream or GetResponse. The
    /// one implementation here cannot change its headers after the request has started.
    /// </summary>
    public abstract class Request
    {
        /// <summary>
        /// Adds an HTTP header
        /// </summary>
        public abstract void AddHeader(HttpRequestHeader header, string headerValue);

        /// <summary>
        /// Add cookie to request
        /// </summary>
        public abstract void AddCookie(Cookie cookie);

        /// <summary>
        /// Close any outstanding connections
        /// </summary>
        /// <param name="abort">True if the connection is to be aborted</param>
        public abstract void Close(bool abort);

        /// <summary>
        /// Returns an object that encapsulates the outgoing HTTP request
        /// </summary>
        /// <returns></returns>
        public abstract Response GetResponse();

        /// <summary>
        /// Returns an output stream where data can be sent during the HTTP request
        /// </summary>
        /// <returns>Output stream</returns>
        public abstract Stream GetStream(bool compress);

        /// <summary>
        /// Configure the request to automatically decompress data
        /// </summary>
        /// <param name="method">The form of decompression to use</param>
        public abstract void SetDecompression(DecompressionMethods method);
    }
}
