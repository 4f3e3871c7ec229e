/*
 * Stand-in for the server web application that the add-in's runtime and designer talk to. It is
 * not the real server: a small HTTP server on 127.0.0.1 that serves the sample model in ./sample
 * (or the application home and data file given) at http://127.0.0.1:PORT/<context root>/:
 *  - GET  <root>/adfdiRemoteServlet: 200, the servlet answers anonymous sessions (no sign-in page);
 *  - POST <root>/adfdiRemoteServlet: the XML requests (DIServletRequest version 6): session status,
 *    tamper check, resource bundles, model sync and multi-sync, list data, savepoints, URL encoding;
 *  - GET  <root>/<file>: the web pages of the project's public_html (a ;jsessionid= part is ignored).
 * Usage: mono ServerStandIn.exe PORT [APPLICATION_HOME [DATA_FILE]]
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace ServerStandIn
{
    internal static class Program
    {
        private const string ServletName = "adfdiRemoteServlet";
        private const string SessionCookie = "JSESSIONID";
        private const string SessionUnavailable = "oracle.adf.desktopintegration.exception.UserSessionUnavailable";
        private const string MissingResourceBundle = "oracle.adf.desktopintegration.exception.MissingResourceBundleException";
        private const string VersionMismatch = "oracle.adf.desktopintegration.exception.VersionMismatchException";

        private static SampleModel s_model;
        private static readonly Dictionary<string, Session> s_sessions = new Dictionary<string, Session>();
        private static readonly UTF8Encoding s_utf8 = new UTF8Encoding(false);

        private static int Main(string[] args)
        {
            int port;
            if (args.Length < 1 || !Int32.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: ServerStandIn.exe PORT [APPLICATION_HOME [DATA_FILE]]");
                return 2;
            }
            string baseDir = AppDomain.CurrentDomain.BaseDirectory;
            string appHome = args.Length > 1 ? args[1] : Path.Combine(baseDir, "sample");
            string dataFile = args.Length > 2 ? args[2] : Path.Combine(appHome, "data.xml");
            s_model = SampleModel.Load(appHome, dataFile);

            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("server stand-in: web application root http://127.0.0.1:{0}/{1} (servlet /{1}/{2}), page definitions: {3}",
                port, s_model.ContextRoot, ServletName, String.Join(", ", s_model.PageDefinitions.Keys));
            // This loop takes one request at a time, and each request is handled under a lock on
            // the model, so no two requests ever run at once; a servlet container, by contrast,
            // serves requests on concurrent threads.
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    lock (s_model)
                    {
                        Handle(context);
                    }
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("error: " + e);
                    try
                    {
                        context.Response.StatusCode = 500;
                        context.Response.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        private static void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath;
            int semicolon = path.IndexOf(';');
            if (semicolon >= 0)
                path = path.Substring(0, semicolon);
            string root = "/" + s_model.ContextRoot + "/";
            Console.WriteLine("{0} {1}", request.HttpMethod, request.Url.AbsolutePath);
            if (path == root + ServletName && request.HttpMethod == "GET")
            {
                Reply(context, 200, "text/html; charset=UTF-8", s_utf8.GetBytes("<html><body>" + ServletName + "</body></html>"));
            }
            else if (path == root + ServletName && request.HttpMethod == "POST")
            {
                Servlet(context);
            }
            else if (request.HttpMethod == "GET" && path.StartsWith(root, StringComparison.Ordinal)
                     && File.Exists(Path.Combine(s_model.WebRoot, path.Substring(root.Length))) && !path.Contains(".."))
            {
                Reply(context, 200, "text/html; charset=UTF-8", File.ReadAllBytes(Path.Combine(s_model.WebRoot, path.Substring(root.Length))));
            }
            else
            {
                Reply(context, 404, "text/plain", s_utf8.GetBytes("not found: " + path));
            }
        }

        private static void Reply(HttpListenerContext context, int status, string contentType, byte[] body)
        {
            HttpListenerResponse response = context.Response;
            response.StatusCode = status;
            response.ContentType = contentType;
            string accept = context.Request.Headers["Accept-Encoding"];
            if (accept != null && accept.IndexOf("gzip", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                var zipped = new MemoryStream();
                using (var gzip = new GZipStream(zipped, CompressionMode.Compress))
                    gzip.Write(body, 0, body.Length);
                body = zipped.ToArray();
                response.AddHeader("Content-Encoding", "gzip");
            }
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }

        private static string CookieValue(HttpListenerRequest request, string name)
        {
            string header = request.Headers["Cookie"];
            if (header == null)
                return null;
            foreach (string part in header.Split(';', ','))
            {
                int eq = part.IndexOf('=');
                if (eq > 0 && part.Substring(0, eq).Trim() == name)
                    return part.Substring(eq + 1).Trim();
            }
            return null;
        }

        private static void Servlet(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            Stream body = request.InputStream;
            if ("gzip".Equals(request.Headers["Content-Encoding"], StringComparison.OrdinalIgnoreCase))
                body = new GZipStream(body, CompressionMode.Decompress);
            XElement envelope = XDocument.Load(body).Root;
            XElement message = envelope.Elements().FirstOrDefault(e => e.Name.LocalName != "ClientId");
            string clientId = BindingContainerHandler.Decode(envelope.Element("ClientId"));
            string sessionId = CookieValue(request, SessionCookie);
            Session session;
            s_sessions.TryGetValue(sessionId ?? "", out session);

            var response = new XElement("DIServletResponse", new XAttribute("version", "6"), new XAttribute("status", "OK"));
            try
            {
                if ((string)envelope.Attribute("version") != "6")
                    throw new ServletException(VersionMismatch, "DIServletRequest version " + (string)envelope.Attribute("version") + ", expected 6");
                if (message == null)
                    throw new ServletException("java.lang.IllegalArgumentException", "empty request");
                if (message.Name.LocalName == "SessionStatusRequest")
                    response.Add(SessionStatus(context, message, session));
                else if (session == null)
                    throw new ServletException(SessionUnavailable, "no user session");
                else
                    response.Add(Dispatch(message, session, clientId));
            }
            catch (ServletException e)
            {
                response = new XElement("DIServletResponse", new XAttribute("version", "6"), new XAttribute("status", "ERROR"),
                    new XElement("Exception", new XAttribute("type", e.Type), BindingContainerHandler.Encode(e.Message)));
            }
            Console.WriteLine("  {0}: {1}", message == null ? "?" : message.Name.LocalName, (string)response.Attribute("status"));
            var text = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(new StringWriterUtf8(text), new XmlWriterSettings { Encoding = s_utf8 }))
                new XDocument(response).Save(writer);
            Reply(context, 200, "text/xml; charset=UTF-8", s_utf8.GetBytes(text.ToString()));
        }

        private sealed class StringWriterUtf8 : StringWriter
        {
            public StringWriterUtf8(StringBuilder sb) : base(sb)
            {
            }

            public override Encoding Encoding
            {
                get { return s_utf8; }
            }
        }

        private static XElement Answer(XElement message, params object[] content)
        {
            return new XElement(message.Name.LocalName.Replace("Request", "Response"), new XAttribute("version", (string)message.Attribute("version") ?? "1"), content);
        }

        private static XElement SessionStatus(HttpListenerContext context, XElement message, Session session)
        {
            XElement action = message.Element("SessionStatusAction");
            string verb = action == null ? null : (string)action.Attribute("action");
            if (verb == "invalidate")
            {
                if (session != null)
                    s_sessions.Remove(session.Id);
                return Answer(message, new XElement("SessionStatus", "invalid"));
            }
            if (verb != "validate")
                throw new ServletException("java.lang.IllegalArgumentException", "unknown session status action: " + verb);
            if (session == null)
            {
                // The web application needs no sign-in: a validate opens an anonymous session.
                session = new Session(Guid.NewGuid().ToString("N"));
                s_sessions[session.Id] = session;
                context.Response.AppendHeader("Set-Cookie", SessionCookie + "=" + session.Id + "; Path=/" + s_model.ContextRoot + "; HttpOnly");
            }
            return Answer(message, new XElement("SessionStatus", "authenticated"),
                new XElement("SessionInfo", new XElement("Info", new XAttribute("name", SessionCookie), session.Id)),
                new XElement("ServerInfo", s_model.ServerInfo.Select(i => new XElement(i.Name, i.Attributes(), BindingContainerHandler.Encode(i.Value)))));
        }

        private static XElement Dispatch(XElement message, Session session, string clientId)
        {
            switch (message.Name.LocalName)
            {
                case "TamperCheckRequest":
                    return Answer(message, new XElement("Result", TamperCheck(message.Element("Client"))));
                case "GetResourceBundleRequest":
                {
                    string className = (string)message.Element("ResourceBundle").Attribute("className");
                    Dictionary<string, string> bundle = s_model.GetResourceBundle(className);
                    if (bundle == null)
                        throw new ServletException(MissingResourceBundle, className);
                    return Answer(message, new XElement("ResourceBundle",
                        bundle.Select(p => new XElement("Item", new XAttribute("id", p.Key), BindingContainerHandler.Encode(p.Value)))));
                }
                case "SyncModelRequest":
                {
                    XElement bcRequest = message.Element("BindingContainer");
                    var bc = new BindingContainerHandler(s_model, session, (string)bcRequest.Attribute("id"));
                    if ((string)bcRequest.Attribute("contentType") == "metadata")
                        return Answer(message, bc.Metadata());
                    bc.Apply(bcRequest);
                    return Answer(message, bc.Data());
                }
                case "MultiSyncModelRequest":
                {
                    bool abortOnFail = (string)message.Attribute("abortOnFail") == "true";
                    var answers = new List<XElement>();
                    foreach (XElement bcRequest in message.Elements("BindingContainer"))
                    {
                        var bc = new BindingContainerHandler(s_model, session, (string)bcRequest.Attribute("id"));
                        bc.Apply(bcRequest);
                        answers.Add(bc.Data());
                        if (abortOnFail && bc.HasErrors)
                            break;
                    }
                    return Answer(message, answers);
                }
                case "GetBCListDataRequest":
                {
                    XElement bcRequest = message.Element("BindingContainer");
                    return Answer(message, new BindingContainerHandler(s_model, session, (string)bcRequest.Attribute("id")).ListData(bcRequest));
                }
                case "DCFrameRequest":
                {
                    string action = (string)message.Element("Action").Attribute("id");
                    XElement bcRequest = message.Element("BindingContainer");
                    string bcId = (string)bcRequest.Attribute("id");
                    new BindingContainerHandler(s_model, session, bcId);
                    var result = new XElement("BindingContainer", new XAttribute("id", bcId));
                    if (action == "createSavepoint")
                        result.Add(new XAttribute("status", "success"), BindingContainerHandler.Encode(session.CreateSavepoint()));
                    else if (action == "restoreSavepoint")
                        result.Add(new XAttribute("status", session.RestoreSavepoint(bcRequest.Value) ? "success" : "dcframe_not_found"));
                    else
                        result.Add(new XAttribute("status", "error"));
                    return Answer(message, result);
                }
                case "EncodeURLRequest":
                {
                    new BindingContainerHandler(s_model, session, BindingContainerHandler.Decode(message.Element("BindingContainer")));
                    string url = BindingContainerHandler.Decode(message.Element("WebPageURL")) ?? "";
                    int query = url.IndexOfAny(new[] { '?', '#' });
                    string encoded = query < 0 ? url + ";jsessionid=" + session.Id : url.Substring(0, query) + ";jsessionid=" + session.Id + url.Substring(query);
                    return Answer(message, new XElement("EncodedURL", BindingContainerHandler.Encode(encoded)));
                }
                default:
                    throw new ServletException("java.lang.IllegalArgumentException", "unknown request: " + message.Name.LocalName);
            }
        }

        /// <summary>With the check off the answer is "bypassed"; with it on, only a listed client with its hash is confirmed.</summary>
        private static string TamperCheck(XElement client)
        {
            if (!s_model.TamperCheckEnabled)
                return "bypassed";
            string id = client == null ? null : BindingContainerHandler.Decode(client.Element("ClientId"));
            string hash = client == null ? null : BindingContainerHandler.Decode(client.Element("HashValue"));
            string known;
            if (id == null || !s_model.ClientHashes.TryGetValue(id, out known))
                return "failedclientnotfound";
            if (String.IsNullOrEmpty(known) || String.IsNullOrEmpty(hash))
                return "failedhashnotfound";
            return known == hash ? "confirmed" : "failedhashmismatch";
        }
    }
}
