/*
 * Wraps the WebBrowser control so that, before each navigation, it compares the browser's version
 * with its emulation mode. When they don't match, it stores a per-site cookie describing both
 * through BrowserCompatibilityCookie. Both NavigateCompatibly overloads lead into the Uri
 * overload, which sets the cookie first and then navigates, so the first request already carries
 * it.
 */
using System;
using System.Windows.Forms;

namespace oracle.adf.client.windows.common_internal.browser
{
    /// <summary>
    /// A replacement for C#'s WebBrowser control that can work in emulation mode.
    /// </summary>
    public sealed class AdfdiWebBrowser : WebBrowser
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public AdfdiWebBrowser()
        {
            
        }

        /// <summary>
        /// Navigate to a string URI in compatibility mode.
        /// </summary>
        /// <param name="urlString"></param>
        public void NavigateCompatibly(string urlString)
        {
            if (urlString == null)
                throw new ArgumentNullException("urlString");

            Uri uri;
            // A relative string fails TryCreate with UriKind.Absolute and is rejected, since the
            // cookie must be stored against a scheme and host.
            if (Uri.TryCreate(urlString, UriKind.Absolute, out uri))
            {
                NavigateCompatibly(uri);
            }
            else
            {
                throw new ArgumentException("unable to parse urlString as absolute URI: " + urlString);
            }
        }

        /// <summary>
        /// Navigate to a URI in compatibility mode.
        /// </summary>
        /// <param name="uri"></param>
        public void NavigateCompatibly(Uri uri)
        {
            if (uri == null)
                throw new ArgumentNullException("uri");

            if (!uri.IsAbsoluteUri)
                throw new ArgumentException("uri must be absolute");

            // The cookie has to exist before Navigate starts, otherwise the initial request would
            // go out without it.
            SetCompatibilityCookieIfNeeded(uri);
            Navigate(uri);
        }

        private void SetCompatibilityCookieIfNeeded(Uri uri)
        {
            // Version is the WebBrowser's reported browser version. A new BrowserCompatibility is
            // built for each navigation, so the emulation mode is read from the registry at most
            // once per navigation.
            BrowserCompatibility browserComp = new BrowserCompatibility(Version);
            if (!browserComp.IsBrowserModeCompatible)
            {
                BrowserCompatibilityCookie fixer = new BrowserCompatibilityCookie(browserComp, uri);
                // An existing non-empty cookie is left untouched whatever values it holds, and any
                // failure inside Set is logged there rather than thrown.
                if (!fixer.IsSet())
                {
                    fixer.Set();
                }
            }
        }

    }
}
