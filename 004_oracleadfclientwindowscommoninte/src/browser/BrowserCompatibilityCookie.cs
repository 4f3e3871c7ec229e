/*
 * Reads and writes, through WinINet, one named cookie that tells the site which browser version
 * and emulation mode the embedded browser runs with. Both reading and writing store it against the
 * scheme-and-authority part of the target URI, so it covers every path on that site. IsSet checks
 * only for a non-empty value, and Set builds the value from the BrowserCompatibility it was given.
 * Both methods log their failures instead of throwing.
 */
using System;
using System.Web;

namespace oracle.adf.client.windows.common_internal.browser
{
    internal sealed class BrowserCompatibilityCookie
    {
        private const string CookieName = "oracle-extra-user-agent-info";
        private const string CookieValueFormat = "version={0}&browserMode={1}";

        internal BrowserCompatibilityCookie(BrowserCompatibility browserCompatibility, Uri uri)
        {
            if (browserCompatibility == null)
                throw new ArgumentNullException("browserCompatibility");
            if (uri == null)
                throw new ArgumentNullException("uri");
            if (!uri.IsAbsoluteUri)
                throw new ArgumentException("uri must be absolute");

            this.BrowserCompatibility = browserCompatibility;
            this.Uri = uri;
            // Each instance creates its own WininetCookies helper, which holds no instance state.
            WininetCookies = new WininetCookies();
        }

        internal bool IsSet()
        {
            try
            {
                Uri baseUri = GetBaseUri(Uri);

                string cookieVal = WininetCookies.GetCookie(baseUri, CookieName);

                if (cookieVal == null)
                {
                    return false;
                }
                // An empty value is logged as unexpected and reported as not set, so the caller's
                // Set overwrites it.
                if (cookieVal.Length == 0)
                {
                    BrowserHelper.LogVerbose("unexpected condition: cookie: {0} on uri {1} has empty value.",
                                             CookieName, baseUri);
                    return false;
                }
                // cookieVal should be non-empty
                return true;
            }
            catch (Exception ex)
            {
                BrowserHelper.LogVerbose(ex, "unexpected exception checking for cookie: {0} on uri {1}.", CookieName, Uri);
                return false; // it's not set, probably
            }
        }

        internal void Set()
        {
            // Placeholder text, so the log message in the catch has something to show if
            // CreateCookieValue itself throws.
            string cookieVal = "not set";
            try
            {
                cookieVal = CreateCookieValue();
                Uri baseUri = GetBaseUri(Uri);
                bool success = WininetCookies.SetCookie(baseUri, CookieName, cookieVal);

                // LastError wraps the Win32 error from the failed InternetSetCookie call and is
                // thrown only to reach the logging below; nothing escapes Set.
                if (!success)
                    throw WininetCookies.LastError;
            }
            catch (Exception ex)
            {
                BrowserHelper.LogVerbose(ex,
                                         "unexpected exception setting cookie: {0} with value: {1} on uri {2}.",
                                         CookieName, cookieVal, Uri);
            }

        }

        #region Attributes

        private WininetCookies WininetCookies { get; set; }

        private BrowserCompatibility BrowserCompatibility { get; set; }

        private Uri Uri { get; set; }

        #endregion


        private Uri GetBaseUri(Uri uri)
        {
            // GetLeftPart with Authority keeps the scheme, host and any explicit port, and drops
            // the path, query and fragment.
            string baseUriStr = uri.GetLeftPart(UriPartial.Authority);
            return new Uri(baseUriStr);
        }

        private string CreateCookieValue()
        {
            // ToString(4) needs all four version components and throws otherwise; Set catches that
            // exception.
            string version = this.BrowserCompatibility.BrowserVersion.ToString(4);
            BrowserEmulationMode mode = this.BrowserCompatibility.BrowserMode;
            // An unset mode is reported to the site as IE7.
            if (mode == BrowserEmulationMode.NotSet)
                mode = BrowserEmulationMode.IE7;
            string comp = ((int) mode).ToString();
            string format = String.Format(CookieValueFormat, version, comp);
            // The whole value is URL-encoded, so the format's '=' and '&' become %3d and %26. For
            // example, version 9.0.8112.16421 gives text starting
            // version%3d9.0.8112.16421%26browserMode%3d, followed by the mode's integer.
            format = HttpUtility.UrlEncode(format);
            return format;
        }
    }
}
