/*
 * Calls the WinINet cookie functions through P/Invoke to read one or all cookies for a URL, set a
 * cookie, and end the browser session. Reads go through GetRawCookie, which grows its buffer and
 * retries when WinINet reports it is too small. It returns null when no cookie exists and throws a
 * Win32Exception for any other error. The raw name=value text is then split into names and values.
 * Every import records the last Win32 error, so LastError and GetLastError only mean something
 * when read right after the failing call, before any other native call on the thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;

namespace oracle.adf.client.windows.common_internal.browser
{
    internal class WininetCookies
    {
        private const string WininetDllName = "wininet.dll";
        private const int INTERNET_OPTION_END_BROWSER_SESSION = 42;
        private const int Win32ErrUrlDoesNotContainCookie = 259;
        private const int ErrInsufficientBuffer = 122;

        /// <summary>
        /// Multiple cookies come back joined by a semicolon and a space, and splitting on that
        /// exact two-character sequence turns them back into single name=value pairs.
        /// </summary>
        private static readonly string[] CookieListDelims = new[] {"; "};
        /// <summary>
        /// Only the first '=' separates name from value; see ParseRawCookie.
        /// </summary>
        private static readonly char[] CookieNameValueDelim = "=".ToCharArray();

        #region DLL Imports

        /// <see href="http://msdn.microsoft.com/en-us/library/windows/desktop/aa384710(v=vs.85).aspx">InternetGetCookie</see>
        [DllImport(WininetDllName, SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool InternetGetCookie(string lpszUrl, string lpszCookieName, StringBuilder lpszCookieData, ref int lpdwSize);

        /// <see href="http://msdn.microsoft.com/en-us/library/windows/desktop/aa384720(v=vs.85).aspx">InternetSetCookie</see>
        /// <param name="lpszUrlName">The URL to set the cookie for. Do not include the path of the page that uses the cookie.</param>
        /// <param name="lpszCookieName">Pointer to a null-terminated string that contains the name to be associated with the cookie data.</param>
        /// <param name="lpszCookieData">Pointer to a null-terminated string that contains the cookie data to be associated with the cookie name.</param>
        /// <returns></returns>
        [DllImport(WininetDllName, SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool InternetSetCookie(string lpszUrlName, string lpszCookieName, string lpszCookieData);

        ///<see href="http://msdn.microsoft.com/en-us/library/windows/desktop/aa385328(v=vs.85).aspx">InternetSetOption</see>
        [DllImport(WininetDllName, SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int dwBufferLength);

        #endregion

        #region WininetCookies Helper Methods

        /// <see href="http://msdn.microsoft.com/en-us/library/windows/desktop/ms681381(v=vs.85).aspx">GetLastError</see>
        private static Win32Exception GetLastWin32Error()
        {
            // The parameterless Win32Exception picks up Marshal.GetLastWin32Error, so it reflects
            // whichever native call on this thread failed last.
            return new Win32Exception();
        }

        private static int GetLastError()
        {
            return Marshal.GetLastWin32Error();
        }

        private static string GetRawCookie(Uri uri, string cookieName, int expectedSize)
        {
            string urlStr = uri.ToString();
            return GetRawCookie(urlStr, cookieName, expectedSize);
        }

        private static string GetRawCookie(string url, string cookieName, int expectedSize)
        {
            // size goes in as the buffer capacity and, on an insufficient-buffer failure, comes
            // back holding the size WinINet needs.
            int size = expectedSize;
            StringBuilder cookieData = new StringBuilder(size);
            bool success = InternetGetCookie(url, cookieName, cookieData, ref size);

            if (success)
            {
                // The InternetGetCookie function does not add a second null byte to the end of the return string,
                // so we don't need to truncate the string. When a cookie is requested by name and it's not found,
                // the function returns an empty string.
                return cookieData.ToString();
            }

            int err = GetLastError();
            if (err == Win32ErrUrlDoesNotContainCookie)
            {
                // A missing cookie is reported as null rather than as an exception, and callers
                // read null as not set.
                return null;
            }

            // Example: a first attempt with a 2048-character buffer for a cookie needing 3000
            // fails here, size now holds the required length, and the recursive call retries with
            // a buffer that large.
            if (err == ErrInsufficientBuffer)
            {
                // size should have been set by failed InternetGetCookie, so try again
                // http://msdn.microsoft.com/en-us/library/ms537114(v=vs.85).aspx
                return GetRawCookie(url, cookieName, size);
            }

            // Any other error code becomes a Win32Exception carrying that code.
            throw GetLastWin32Error();
        }

        private static bool SetCookie(string url, string name, string value)
        {
            try
            {
                // The native boolean is returned unchanged; only exceptions from the call itself,
                // for example when the DLL cannot be loaded, are logged and rethrown.
                return InternetSetCookie(url, name, value);
            }
            catch (Exception e)
            {
                BrowserHelper.LogVerbose(e, "exception occurred when setting cookie: {0}={1} for url: {2}.", name, value, url);
                throw; // rethrow
            }
        }

        private static string GetCookieValue(string rawCookie)
        {
            string cookieVal;
            // The raw text for a single named cookie is expected as name=value, and only the value
            // part is returned.
            string cookieName = ParseRawCookie(rawCookie, out cookieVal);

            if (cookieName == null)
            {
                BrowserHelper.LogVerbose("unable to parse raw cookie: {0}", rawCookie);
                return null;
            }

            return cookieVal;
        }

        private static List<KeyValuePair<string, string>> ParseRawCookies(string rawCookiesStr)
        {
            List<KeyValuePair<string, string>> rawCookies = new List<KeyValuePair<string, string>>();
            if (rawCookiesStr == null)
                return rawCookies;

            // RemoveEmptyEntries drops empty segments, so an empty or delimiter-only string yields
            // an empty list.
            string[] rawCookiesArr = rawCookiesStr.Split(CookieListDelims, StringSplitOptions.RemoveEmptyEntries);
            if (rawCookiesArr.Length == 0)
                return rawCookies;

            foreach (string thisRawCookieStr in rawCookiesArr)
            {
                string name;
                string value;
                // Cookies keep their order, and repeated names become separate entries rather than
                // being merged.
                name = ParseRawCookie(thisRawCookieStr, out value);
                if (name != null)
                {
                    rawCookies.Add(new KeyValuePair<string, string>(name, value));
                }
                else
                {
                    BrowserHelper.LogVerbose("skipping raw cookie: {0}", thisRawCookieStr);
                }
            }

            return rawCookies;
        }

        private static string ParseRawCookie(string rawCookie, out string cookieVal)
        {
            if (rawCookie == null)
                throw new ArgumentNullException("rawCookie");

            // Splitting with a limit of 2 keeps any further '=' in the value: a=b=c gives name a
            // and value b=c, and flag gives name flag with an empty value.
            string[] arr = rawCookie.Split(CookieNameValueDelim, 2);
            string name = ((arr != null) && (arr.Length > 0)) ? arr[0] : null;
            cookieVal = (arr.Length == 1) ? String.Empty : arr[1];
            return name;
        }

        #endregion

        internal string GetCookie(Uri uri, string cookieName)
        {
            if (uri == null)
                throw new ArgumentNullException("uri");
            if (cookieName == null)
                throw new ArgumentNullException("cookieName");

            try
            {
                // returns null if cookie doesn't exist
                string rawCookie = GetRawCookie(uri, cookieName, 2048);
                // The raw text may hold other cookies of the site as well, so only an entry with
                // the requested name counts; a null result means no such cookie was found.
                foreach (KeyValuePair<string, string> cookie in ParseRawCookies(rawCookie))
                {
                    if (cookie.Key == cookieName)
                        return cookie.Value;
                }
                return null;
            }
            catch (Exception e)
            {
                BrowserHelper.LogVerbose(e, "exception occurred when getting cookie: {0} for uri: {1}.", cookieName, uri);
                throw; // rethrow
            }
        }

        internal List<KeyValuePair<string, string>> GetCookies(Uri uri)
        {
            if (uri == null)
                throw new ArgumentNullException("uri");

            try
            {
                // returns null if cookie doesn't exist
                string rawCookies = GetRawCookie(uri, null, 4096);
                // A null cookie name asks WinINet for every cookie of the URL, hence the larger
                // 4096 starting buffer; with no cookies the result is an empty list, never null.
                return ParseRawCookies(rawCookies);
            }
            catch (Exception e)
            {
                BrowserHelper.LogVerbose(e, "exception occurred when getting cookies: for uri: {0}.", uri);
                throw; // rethrow
            }
        }

        internal bool SetCookie(Uri uri, string name, string value)
        {
            if (uri == null)
                throw new ArgumentNullException("uri");
            if (name == null)
                throw new ArgumentNullException("name");
            if (value == null)
                throw new ArgumentNullException("value");

            // Nulls are rejected here because the private overload passes its arguments straight
            // to the native call.
            return SetCookie(uri.ToString(), name, value);
        }

        /// <summary>
        /// Ends the current session for all instances of Microsoft Internet Explorer Web Browser controls.
        /// More specifically, this function closes all connections associated with the current session, 
        /// ceases all active operations in each browser connection, resets in-memory cookies, 
        /// and, depending on the execution context, clears the Secure Sockets Layer (SSL) state. 
        /// The SSL state is cleared if the Internet Options series (INTERNET_OPTION_ END_BROWSE R_SESSION)
        /// is called from a context other than a resource object or a status callback notification 
        /// associated with a user interface request.
        /// </summary>
        /// <returns>True if success.</returns>
        /// <see href="http://msdn.microsoft.com/en-US/library/aa385328(v=vs.85).aspx">InternetSetOption</see>
        internal bool ClearSessionState()
        {
            // A null handle with no buffer applies the option globally; the raw success flag is
            // returned, and the error is available through LastError.
            return InternetSetOption(IntPtr.Zero, INTERNET_OPTION_END_BROWSER_SESSION, IntPtr.Zero, 0);
        }

        internal Win32Exception LastError
        {
            get
            {
                // A new exception is built on each read, from the error code current at that
                // moment.
                return GetLastWin32Error();
            }
        }
    }
}
