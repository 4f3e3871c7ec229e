/*
 * Tests the servlet request client against an in-process HTTP listener. Servlet takes a free
 * loopback port and answers requests in order on a background task, one per reply given, storing
 * each request body after gzip decoding. Call sends one Ping request through SyncRequest and
 * returns the exception thrown while the response is opened, or null. This lets one test walk
 * through a sequence of bad replies and check the exception type for each. The last test drives an
 * ADFBindingContext through a metadata fetch, a data fetch and one multi-sync batch, checking the
 * request bodies the servlet received.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.datamanager.exception;
using oracle.adf.client.windows.datamanager.res;
using oracle.adf.client.windows.datamanager.servletrequest;
using Xunit;

namespace Tests.Part008
{
    public class ServletTests
    {
        /// <summary>
        /// Answers each request on 127.0.0.1 with the next reply and keeps the request bodies.
        /// </summary>
        private sealed class Servlet : IDisposable
        {
            private readonly HttpListener m_listener = new HttpListener();
            private readonly Task m_task;
            /// <summary>
            /// Written by the background task under a lock and read by the test after each call
            /// returns.
            /// </summary>
            internal readonly List<string> Requests = new List<string>();
            internal readonly Uri Uri;

            internal Servlet(params Tuple<int, string, string>[] replies)
            {
                // Port 0 asks the OS for a free port. The probe is stopped so the HttpListener can
                // bind the same port.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                Uri = new Uri("http://127.0.0.1:" + port + "/app/adfdiRemoteServlet");
                // HttpListener prefixes must end in '/'. The root prefix matches the
                // /app/adfdiRemoteServlet path in Uri.
                m_listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                m_listener.Start();
                m_task = Task.Run(() =>
                {
                    // Exactly one reply per request, in the order given. After the last reply the
                    // task ends, and any further request gets no answer.
                    foreach (var reply in replies)
                    {
                        HttpListenerContext ctx = m_listener.GetContext();
                        Stream body = ctx.Request.InputStream;
                        // Only the exact header value "gzip" triggers decompression. Any other
                        // body is read as plain UTF-8.
                        if ("gzip".Equals(ctx.Request.Headers["Content-Encoding"]))
                            body = new GZipStream(body, CompressionMode.Decompress);
                        using (var reader = new StreamReader(body, Encoding.UTF8))
                            lock (Requests) Requests.Add(reader.ReadToEnd());
                        ctx.Response.StatusCode = reply.Item1;
                        ctx.Response.ContentType = reply.Item2;
                        byte[] bytes = Encoding.UTF8.GetBytes(reply.Item3);
                        ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        // Close sends the status, content type and body, and ends the exchange.
                        ctx.Response.Close();
                    }
                });
            }

            public void Dispose()
            {
                // The wait is bounded so a test that made fewer calls than there are replies does
                // not hang Dispose. Closing the listener then stops it.
                m_task.Wait(10000);
                m_listener.Close();
            }
        }

        private static Tuple<int, string, string> Xml(string body)
        {
            return Tuple.Create(200, "text/xml; charset=UTF-8", body);
        }

        private static string Ok(string inner)
        {
            return "<DIServletResponse version='6' status='OK'>" + inner + "</DIServletResponse>";
        }

        private static string Error(string type, string text)
        {
            // The type attribute carries the server exception class name. The text is
            // form-encoded, so "server+broke" reads back as "server broke".
            return "<DIServletResponse version='6' status='ERROR'><Exception type='" + type + "'>" + text + "</Exception></DIServletResponse>";
        }

        /// <summary>
        /// BeginRequest returns a writer already inside the request envelope. BeginResponse sends
        /// the request and returns a reader on the root element of the reply. CloseResponse runs on
        /// both success and failure before the using block disposes the request.
        /// </summary>
        private static Exception Call(Servlet servlet)
        {
            using (var request = new SyncRequest(servlet.Uri.ToString(), "client-1"))
            {
                XmlWriter writer = request.BeginRequest(false, false);
                writer.WriteElementString("Ping", "");
                try
                {
                    XmlReader reader = request.BeginResponse();
                    Assert.Equal("DIServletResponse", reader.LocalName);
                    return null;
                }
                catch (Exception ex)
                {
                    return ex;
                }
                finally
                {
                    request.CloseResponse(true);
                }
            }
        }

        [Fact]
        public void ResponsesAreCheckedBeforeTheyAreRead()
        {
            const string prefix = "oracle.adf.desktopintegration.exception.";
            // Eleven replies, used up by the eleven Call invocations below in the same order.
            using (var servlet = new Servlet(
                Xml(Ok("")),
                Tuple.Create(401, "text/html", "login"),
                Tuple.Create(404, "text/html", "missing"),
                Tuple.Create(200, "text/html", "<html>login page</html>"),
                Xml("<DIServletResponse version='5' status='OK'/>"),
                Xml("<DIServletResponse version='6' status='MAYBE'/>"),
                Xml(Error(prefix + "UserSessionUnavailable", "")),
                Xml(Error(prefix + "RowLimitExceeded", "")),
                Xml(Error(prefix + "UserSessionHasChangedException", "")),
                Xml(Error(prefix + "MissingResourceBundleException", "my.Bundle")),
                Xml(Error("java.lang.NullPointerException", "server+broke"))))
            {
                Assert.Null(Call(servlet));
                // The body as sent: an XML declaration, a version 6 request envelope, the client
                // id from the SyncRequest constructor, then the Ping element.
                Assert.Equal("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\"?><DIServletRequest version=\"6\"><ClientId>client-1</ClientId><Ping /></DIServletRequest>",
                    servlet.Requests[0]);

                // Mapping shown by the calls below. A 401 means a session is required, and a 404
                // means the connection failed. An HTML page with status 200 also means a session
                // is required. Envelope version 5 raises a version mismatch, and an unknown status
                // is wrapped as an inner exception. Each named server exception maps to its own
                // type.
                Assert.IsType<DataManagerErrors.UserSessionRequiredException>(Call(servlet));
                Assert.IsType<DataManagerErrors.ConnectionFailedException>(Call(servlet));
                Assert.IsType<DataManagerErrors.UserSessionRequiredException>(Call(servlet));
                Assert.IsType<DataManagerErrors.VersionMismatchException>(Call(servlet));
                Assert.IsType<DataManagerErrors.UnrecognizedServletResponseAttributeException>(Call(servlet).InnerException);
                Assert.IsType<DataManagerErrors.UserSessionRequiredException>(Call(servlet));
                Assert.IsType<DataManagerErrors.RowLimitExceededException>(Call(servlet));
                Assert.IsType<DataManagerErrors.UserSessionHasChangedException>(Call(servlet));
                Assert.IsType<MissingResourceBundleException>(Call(servlet));
                Exception other = Call(servlet);
                Assert.IsType<WebException>(other);
                // An unrecognized server exception becomes a WebException, whose inner
                // AdfdiException carries the decoded server text.
                Assert.Equal("server broke", Assert.IsType<AdfdiException>(other.InnerException).Message);
            }
        }

        [Fact]
        public void AMalformedServletUrlIsReportedWhenARequestStarts()
        {
            // The constructor accepts the bad URL. The UriFormatException appears only when
            // BeginRequest runs.
            using (var request = new SyncRequest("not a url", "client-1"))
                Assert.IsType<UriFormatException>(Record.Exception(() => request.BeginRequest(false, false)));
        }

        /// <summary>
        /// Does nothing and always allows the connection, so the context never stops to log in.
        /// </summary>
        private sealed class LoginHandler : ILoginHandler
        {
            public void Login() { }
            public void Logout() { }
            public bool ConfirmCanAttemptConnection() { return true; }
            public ISessionHandler SessionHandler { set { } }
        }

        [Fact]
        public void ContainerSyncsAndMultiSyncsThroughTheServlet()
        {
            // Differs from Data only in the current row: row 2, key k2 and Ename JONES.
            string data2 = BindingContainerXmlTests.Data.Replace("currentRow='1'><Row rowKey='k1'", "currentRow='2'><Row rowKey='k2'").Replace("SMITH", "JONES");
            using (var servlet = new Servlet(
                Xml(Ok("<SyncModelResponse version='3'>" + BindingContainerXmlTests.Metadata + "</SyncModelResponse>")),
                Xml(Ok("<SyncModelResponse version='3'>" + BindingContainerXmlTests.Data + "</SyncModelResponse>")),
                Xml(Ok("<MultiSyncModelResponse version='2'>" + data2 + BindingContainerXmlTests.Data + "</MultiSyncModelResponse>"))))
            using (var context = new ADFBindingContext(servlet.Uri.ToString(), new LoginHandler(), null, "client-1"))
            {
                // Starts with an empty cookie collection for the context's requests.
                context.Cookies = new CookieCollection();
                BindingContainer bc = context.GetBindingContainer("pd");
                bc.SetParameter("deptId", "10");
                var emp = (CtrlRangeBinding)bc.FindControlBinding("Emp");
                Assert.Equal("SMITH", emp.GetAttributeValue("Ename"));
                // The metadata request already carries deptId, which was set after
                // GetBindingContainer returned. So both fetches happen during the lookups that
                // follow, not inside GetBindingContainer.
                Assert.Contains("<SyncModelRequest version=\"3\"><BindingContainer id=\"pd\" contentType=\"metadata\"><Parameter id=\"deptId\">10</Parameter></BindingContainer>", servlet.Requests[0]);
                Assert.Contains("<BindingContainer id=\"pd\" contentType=\"data\" />", servlet.Requests[1]);

                // The true argument shows up as abortOnFail="true" on the batched request.
                bc.BeginMultiSync(true);
                emp.SetCurrentRow(2, false);
                bc.SyncModel(false);
                emp.SetCurrentRow(1, false);
                bc.SyncModel(false);
                // This third call has no new change to send, so it adds nothing to the batch and
                // the count stays 2.
                bc.SyncModel(false);
                Assert.Equal(2, bc.CountMultiSyncRequests);
                // Sends one request holding both queued change sets in the order they were made.
                bc.EndMultiSync();
                Assert.Contains("<MultiSyncModelRequest version=\"2\" abortOnFail=\"true\"><BindingContainer id=\"pd\" contentType=\"changedData\"><Table id=\"Emp\" currentRow=\"2\" /></BindingContainer>" +
                    "<BindingContainer id=\"pd\" contentType=\"changedData\"><Table id=\"Emp\" currentRow=\"1\" /></BindingContainer></MultiSyncModelRequest>", servlet.Requests[2]);

                // Each call applies the next container from the batched reply: data2 first, which
                // gives JONES, then Data, which gives SMITH. After the last one it returns false.
                Assert.True(bc.ReadNextMultiSyncResponse());
                Assert.Equal("JONES", emp.GetAttributeValue("Ename"));
                Assert.True(bc.ReadNextMultiSyncResponse());
                Assert.Equal("SMITH", emp.GetAttributeValue("Ename"));
                Assert.False(bc.ReadNextMultiSyncResponse());
            }
        }
    }
}
