/*
 * Checks the managed HTTP request wrapper end to end against an HttpListener on a loopback port. A
 * background task serves two requests in order. The first gunzips the posted body and returns it
 * inside a gzip-encoded XML reply that also echoes the request's Cookie header; the second answers
 * 404. The client posts a compressed UTF-8 body with a session cookie and reads the decompressed
 * reply through the wrapper. It then sends a GET whose 404 must surface as a WebException, and the
 * server task must finish within ten seconds.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using oracle.adf.client.windows.common.internet.http;
using Xunit;

namespace Tests.Part003
{
    public class HttpTests
    {
        /// <summary>
        /// Binding to port 0 makes the OS pick a free port, which is read back and released so the
        /// HttpListener can use it.
        /// </summary>
        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        [Fact]
        public void PostsCompressedBodyWithCookieAndReadsCompressedReply()
        {
            int port = FreePort();
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                Task server = Task.Run(() =>
                {
                    HttpListenerContext ctx = listener.GetContext();
                    string body;
                    // The body arrives gzip-compressed because the client writes it through
                    // GetStream(true) with a gzip Content-Encoding header.
                    using (var reader = new StreamReader(new GZipStream(ctx.Request.InputStream, CompressionMode.Decompress), Encoding.UTF8))
                    {
                        body = reader.ReadToEnd();
                    }
                    string reply = "<echo cookie='" + ctx.Request.Headers["Cookie"] + "'>" + body + "</echo>";
                    ctx.Response.ContentType = "text/xml; charset=utf-8";
                    // The gzip Content-Encoding header lets the client's GZip decompression
                    // setting unpack the reply.
                    ctx.Response.AddHeader("Content-Encoding", "gzip");
                    using (var gz = new GZipStream(ctx.Response.OutputStream, CompressionMode.Compress))
                    {
                        byte[] bytes = Encoding.UTF8.GetBytes(reply);
                        gz.Write(bytes, 0, bytes.Length);
                    }
                    // Closing sends the first reply; the task then blocks until the second request
                    // arrives.
                    ctx.Response.Close();

                    HttpListenerContext missing = listener.GetContext();
                    missing.Response.StatusCode = 404;
                    missing.Response.Close();
                });

                var uri = new Uri("http://127.0.0.1:" + port + "/servlet");
                Request request = new ManagedHttpRequest(uri, "POST", "text/xml; charset=utf-8");
                request.AddHeader(HttpRequestHeader.ContentEncoding, "gzip");
                request.SetDecompression(DecompressionMethods.GZip);
                request.AddCookie(new Cookie("JSESSIONID", "s1", "/", "127.0.0.1"));
                // UTF8Encoding(false) writes no byte-order mark, so the server reads exactly
                // <ping>é</ping>; disposing the writer closes the request stream.
                using (var writer = new StreamWriter(request.GetStream(true), new UTF8Encoding(false)))
                {
                    writer.Write("<ping>é</ping>");
                }
                Response response = request.GetResponse();
                Assert.Equal(HttpStatusCode.OK, response.GetStatusCode());
                Assert.StartsWith("text/xml", response.GetContentType());
                using (TextReader reader = response.GetReader())
                {
                    // The é survives the round trip only if both the request and the reply are
                    // decoded as UTF-8.
                    Assert.Equal("<echo cookie='JSESSIONID=s1'><ping>é</ping></echo>", reader.ReadToEnd());
                }
                response.Close(false);

                Request notFound = new ManagedHttpRequest(new Uri(uri, "/nothing"), "GET", null);
                // GetResponse throws a WebException whose Response carries the 404 status.
                var error = Assert.Throws<WebException>(() => notFound.GetResponse());
                Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)error.Response).StatusCode);
                // Wait returns false after 10 s if the server task did not get through both
                // requests.
                Assert.True(server.Wait(10000));
            }
        }
    }
}
