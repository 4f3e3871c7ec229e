/*
 * A class fixture starts the server executable under mono on a free loopback port. It waits for
 * the server's ready line to learn the web application root and keeps headless mode on until
 * Dispose. Connect builds a WebAppLogin and an ADFBindingContext and links them both ways: the
 * context gets the login handler, and the handler's SessionHandler is set to the context. The
 * tests read the session cookie from context.Cookies through this link. Other tests swap in a
 * cookie-less session handler or aim at a port nothing listens on, then check the exceptions Login
 * throws.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.internet;
using oracle.adf.client.windows.common.internet.http;
using oracle.adf.client.windows.common.res;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.datamanager.res;
using oracle.adf.client.windows.excel.runtime;
using Xunit;

namespace Tests.Part006
{
    /// <summary>
    /// The server stand-in, started as its own process on a free loopback port; headless mode keeps
    /// the login path from asking for consent or showing errors in dialogs.
    /// </summary>
    public sealed class ServerStandInProcess : IDisposable
    {
        private readonly Process m_process;
        private readonly bool m_wasHeadless;

        public string WebAppRoot { get; private set; }

        public ServerStandInProcess()
        {
            // Remembered so Dispose can put back the setting the process had before the fixture.
            m_wasHeadless = ClientInfo.Instance.Headless.Enabled;
            ClientInfo.Instance.Headless.Enabled = true;
            int port = LoginTests.FreePort();
            // mono runs the executable from the test output directory. The path is quoted for
            // spaces, and the port is its only other argument.
            m_process = new Process
            {
                StartInfo = new ProcessStartInfo("mono",
                    "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ServerStandIn.exe") + "\" " + port)
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                },
            };
            // Set once the ready line is seen on standard output, which releases the wait below.
            var ready = new ManualResetEventSlim();
            m_process.OutputDataReceived += (sender, e) =>
            {
                const string readyLine = "server stand-in: web application root ";
                if (e.Data != null && e.Data.StartsWith(readyLine, StringComparison.Ordinal))
                {
                    // The root is the first space-separated word after the ready prefix; anything
                    // later on the line is ignored.
                    WebAppRoot = e.Data.Substring(readyLine.Length).Split(' ')[0];
                    ready.Set();
                }
            };
            // Standard error is redirected and read but discarded, which keeps its pipe from
            // filling while the process runs.
            m_process.ErrorDataReceived += (sender, e) => { };
            m_process.Start();
            // Asynchronous reading can begin only after Start, and it feeds the handlers above.
            m_process.BeginOutputReadLine();
            m_process.BeginErrorReadLine();
            // Waits up to 60 seconds. On timeout it stops the process through Dispose, restoring
            // headless mode, and reports the port that was tried.
            if (!ready.Wait(TimeSpan.FromSeconds(60)))
            {
                Dispose();
                throw new InvalidOperationException("the server stand-in did not start on port " + port);
            }
        }

        public void Dispose()
        {
            // The process may already have exited; only a running one is killed before waiting for
            // its exit.
            if (!m_process.HasExited)
                m_process.Kill();
            m_process.WaitForExit();
            m_process.Dispose();
            ClientInfo.Instance.Headless.Enabled = m_wasHeadless;
        }
    }

    /// <summary>
    /// Login and logout through the runtime's login handler and binding context, joined as
    /// ExcelController.InitializeBindingContext joins them, against the running server stand-in.
    /// </summary>
    public class LoginTests : IClassFixture<ServerStandInProcess>
    {
        private readonly ServerStandInProcess m_server;

        public LoginTests(ServerStandInProcess server)
        {
            m_server = server;
        }

        /// <summary>
        /// Binding port 0 lets the system pick an unused loopback port, and stopping the listener
        /// releases it. The connection-failure test uses such a port because nothing listens on it.
        /// </summary>
        internal static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static ADFBindingContext Connect(string webAppRoot, out WebAppLogin login)
        {
            // Login and the context use the same remote servlet path under the web application
            // root.
            login = new WebAppLogin(webAppRoot, AdfdiConstants.RemoteServletPath, AdfdiConstants.RemoteServletPath, 800, 600, false);
            var context = new ADFBindingContext(InternetUtils.CombineUri(webAppRoot, AdfdiConstants.RemoteServletPath),
                login, null, Guid.NewGuid().ToString());
            // Links the handler back to the context, so the session the login opens lands in
            // context.Cookies.
            login.SessionHandler = context;
            return context;
        }

        [Fact]
        public void LoginOpensAnAuthenticatedSessionAndBringsTheServerInformation()
        {
            WebAppLogin login;
            ADFBindingContext context = Connect(m_server.WebAppRoot, out login);
            ServerInformation serverInfo = null;
            // Subscribed before Login, so the event raised while the session opens is caught.
            context.SessionEstablished += (sender, e) => serverInfo = e.ServerInfo;

            login.Login();

            // A non-empty JSESSIONID cookie shows that a session was opened.
            Assert.NotEmpty(context.Cookies["JSESSIONID"].Value);
            Assert.NotNull(serverInfo);
            Assert.Equal(6882, serverInfo.BuildNum);
            Assert.Equal(4, serverInfo.VersionCheckPrecision);
            // The session lives on: validating again keeps the same session.
            string sessionId = context.Cookies["JSESSIONID"].Value;
            Assert.True(context.IsSessionAuthenticated());
            Assert.Equal(sessionId, context.Cookies["JSESSIONID"].Value);
            // Logs out so the session does not outlive the test.
            login.Logout();
        }

        [Fact]
        public void LogoutInvalidatesTheSession()
        {
            WebAppLogin login;
            ADFBindingContext context = Connect(m_server.WebAppRoot, out login);
            login.Login();
            // Keeps the logged-in cookie collection to offer it again after logout.
            CookieCollection oldSession = context.Cookies;

            login.Logout();

            // Logout drops the context's cookies.
            Assert.Null(context.Cookies);
            // The old session cookie, offered again, is unknown to the server: the context has to
            // open a new session before the bundle comes.
            context.Cookies = oldSession;
            // The bundle still arrives; the context must first have replaced the stale session,
            // which the next assertion checks through a new JSESSIONID.
            Assert.NotEmpty(context.GetResourceBundle("view.ViewControllerBundle"));
            Assert.NotEqual(oldSession["JSESSIONID"].Value, context.Cookies["JSESSIONID"].Value);
            login.Logout();
        }

        /// <summary>A session handler whose server answers authenticated but opens no session.</summary>
        private sealed class SessionWithoutCookies : ISessionHandler
        {
            public CookieCollection Cookies { get; set; } = new CookieCollection();
            public void InvalidateSession() { }
            public bool IsSessionAuthenticated() => true;
            public void TerminateSession() { }
        }

        [Fact]
        public void AnAnonymousLoginThatOpensNoSessionIsRefused()
        {
            WebAppLogin login;
            Connect(m_server.WebAppRoot, out login);
            // Replaces the context as session handler after Connect, so Login sees a session
            // without cookies.
            login.SessionHandler = new SessionWithoutCookies();

            var error = Assert.Throws<CommonErrors.UnableToEstablishUnauthenticatedSessionException>(() => login.Login());

            // The inner exception names the cause: a user session was required and none was
            // opened.
            Assert.IsType<DataManagerErrors.UserSessionRequiredException>(error.InnerException);
        }

        [Fact]
        public void LoginToAStoppedServerReportsTheConnectionFailure()
        {
            WebAppLogin login;
            // The port comes from FreePort, so no server listens there when Login connects.
            Connect("http://127.0.0.1:" + FreePort() + "/SampleApp", out login);

            var error = Assert.Throws<DataManagerErrors.ConnectionFailedException>(() => login.Login());

            // ERROR_INTERNET_CANNOT_CONNECT
            Assert.Equal(12029, Assert.IsType<Wininet.WininetException>(error.InnerException).NativeErrorCode);
        }
    }
}
