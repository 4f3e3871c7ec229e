/*
 * A WinINet session handle (InternetOpen) and the wininet.dll functions the requests call. Requests
 * made through it use the system's proxy settings, cache and cookie store, as the browser does.
 * A failing call throws WininetException with the Win32 error code.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;

namespace oracle.adf.client.windows.common.internet.http
{
    /// <summary>
    /// A WinINet internet session; dispose it to close the handle.
    /// </summary>
    public sealed class Wininet : IDisposable
    {
        /// <summary>Security certificate date is invalid.</summary>
        public const int ERROR_INTERNET_SEC_CERT_DATE_INVALID = 12037;
        /// <summary>Security certificate's common name does not match the host.</summary>
        public const int ERROR_INTERNET_SEC_CERT_CN_INVALID = 12038;
        /// <summary>The server requests a client certificate.</summary>
        public const int ERROR_INTERNET_CLIENT_AUTH_CERT_NEEDED = 12044;
        /// <summary>The certificate authority is not trusted.</summary>
        public const int ERROR_INTERNET_INVALID_CA = 12045;

        private const int INTERNET_OPEN_TYPE_PRECONFIG = 0;
        internal const int INTERNET_SERVICE_HTTP = 3;
        internal const int INTERNET_OPTION_END_BROWSER_SESSION = 42;
        internal const int HTTP_QUERY_CONTENT_TYPE = 1;
        internal const int HTTP_QUERY_STATUS_CODE = 19;
        internal const int HTTP_QUERY_CONTENT_ENCODING = 29;

        private IntPtr m_handle;

        /// <summary>
        /// A failed WinINet call; NativeErrorCode is the Win32 error (e.g. ERROR_INTERNET_INVALID_CA).
        /// </summary>
        [Serializable]
        public sealed class WininetException : Win32Exception
        {
            /// <summary>
            /// Creates the exception from the last Win32 error of the named function.
            /// </summary>
            public WininetException(string function)
                : this(function, Marshal.GetLastWin32Error())
            {
            }

            /// <summary>
            /// Creates the exception from a Win32 error code of the named function.
            /// </summary>
            public WininetException(string function, int error)
                : base(error, StringHelper.SafeFormat("{0} failed with error {1}", function, error))
            {
            }

            private WininetException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
                : base(info, context)
            {
            }
        }

        /// <summary>
        /// Opens a session with the system's proxy configuration.
        /// </summary>
        public Wininet()
        {
            m_handle = InternetOpen(typeof(Wininet).Assembly.GetName().Name, INTERNET_OPEN_TYPE_PRECONFIG, null, null, 0);
            if (m_handle == IntPtr.Zero)
            {
                throw new WininetException("InternetOpen");
            }
        }

        /// <summary>
        /// The session handle.
        /// </summary>
        internal IntPtr Handle
        {
            get
            {
                if (m_handle == IntPtr.Zero)
                {
                    throw new ObjectDisposedException("Wininet");
                }
                return m_handle;
            }
        }

        /// <summary>
        /// Closes the session handle.
        /// </summary>
        public void Dispose()
        {
            if (m_handle != IntPtr.Zero)
            {
                InternetCloseHandle(m_handle);
                m_handle = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Ends the browser session: WinINet drops its session cookies.
        /// </summary>
        internal static void EndBrowserSession()
        {
            if (!InternetSetOption(IntPtr.Zero, INTERNET_OPTION_END_BROWSER_SESSION, IntPtr.Zero, 0))
            {
                throw new WininetException("InternetSetOption");
            }
        }

        #region wininet.dll

        [DllImport("wininet.dll", EntryPoint = "InternetOpenW", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern IntPtr InternetOpen(string agent, int accessType, string proxy, string proxyBypass, int flags);

        [DllImport("wininet.dll", EntryPoint = "InternetConnectW", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern IntPtr InternetConnect(IntPtr session, string serverName, ushort serverPort, string userName, string password, int service, int flags, IntPtr context);

        [DllImport("wininet.dll", EntryPoint = "HttpOpenRequestW", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern IntPtr HttpOpenRequest(IntPtr connect, string verb, string objectName, string version, string referrer, IntPtr acceptTypes, uint flags, IntPtr context);

        [DllImport("wininet.dll", EntryPoint = "HttpSendRequestW", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool HttpSendRequest(IntPtr request, string headers, int headersLength, byte[] optional, int optionalLength);

        [DllImport("wininet.dll", EntryPoint = "HttpQueryInfoW", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool HttpQueryInfo(IntPtr request, int infoLevel, StringBuilder buffer, ref int bufferLength, IntPtr index);

        [DllImport("wininet.dll", SetLastError = true)]
        internal static extern bool InternetReadFile(IntPtr file, byte[] buffer, int numberOfBytesToRead, out int numberOfBytesRead);

        [DllImport("wininet.dll", EntryPoint = "InternetSetOptionW", SetLastError = true)]
        internal static extern bool InternetSetOption(IntPtr handle, int option, IntPtr buffer, int bufferLength);

        [DllImport("wininet.dll", SetLastError = true)]
        internal static extern bool InternetCloseHandle(IntPtr handle);

        #endregion
    }
}
