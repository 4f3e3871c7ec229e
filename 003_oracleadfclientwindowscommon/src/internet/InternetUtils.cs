/*
 * URL and URI helpers for the web application's addresses (joining a root and a path, checking
 * that an address is an http or https URL), URL and HTML encoding, the browser's Accept-Language
 * setting and its session cookies, and logging of HTTP responses.
 */
using System;
using System.Web;
using oracle.adf.client.windows.common.internet.http;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.win32;

namespace oracle.adf.client.windows.common.internet
{
    /// <summary>
    /// Internet related utilities.
    /// </summary>
    public static class InternetUtils
    {
        private const string InternationalSettingsKey = @"Software\Microsoft\Internet Explorer\International";
        private const string AcceptLanguageValue = "AcceptLanguage";

        /// <summary>
        /// Joins a root URL and a path with exactly one slash between them; the result must be an
        /// absolute URI.
        /// </summary>
        public static string CombineUri(string root, string path)
        {
            return CombineUri(root, path, false);
        }

        /// <summary>
        /// Joins a root and a path with exactly one slash between them.
        /// </summary>
        /// <param name="root">URL or path prefix, e.g. http://host/app or /app</param>
        /// <param name="path">path below the root, e.g. /pages/a.jspx</param>
        /// <param name="allowRelative">true if the root may be a relative path; otherwise an
        /// result that is not an absolute URI throws UriFormatException</param>
        public static string CombineUri(string root, string path, bool allowRelative)
        {
            string result;
            if (string.IsNullOrEmpty(path))
            {
                result = root ?? string.Empty;
            }
            else if (string.IsNullOrEmpty(root))
            {
                result = path;
            }
            else
            {
                result = root.TrimEnd('/') + "/" + path.TrimStart('/');
            }
            if (!allowRelative)
            {
                new Uri(result, UriKind.Absolute);
            }
            return result;
        }

        /// <summary>
        /// Creates the URI of a path below the web application root; an absolute path is used as
        /// it is, and a null or empty path gives the root itself.
        /// </summary>
        /// <exception cref="UriFormatException">the result is no absolute URI</exception>
        public static Uri CreateUri(string webAppRoot, string path)
        {
            Uri absolute;
            if (!string.IsNullOrEmpty(path) && Uri.TryCreate(path, UriKind.Absolute, out absolute) && IsHttp(absolute))
            {
                return absolute;
            }
            return new Uri(CombineUri(webAppRoot, path), UriKind.Absolute);
        }

        /// <summary>
        /// True if the text is an absolute http or https URL.
        /// </summary>
        public static bool IsUriValid(string uri)
        {
            Uri result;
            return Uri.TryCreate(uri, UriKind.Absolute, out result) && IsHttp(result);
        }

        /// <summary>
        /// Throws ArgumentException unless the text is an absolute http or https URL.
        /// </summary>
        public static void ValidateUrl(string url)
        {
            if (!IsUriValid(url))
            {
                throw new ArgumentException(StringHelper.SafeFormat("Invalid URL: {0}", url), "url");
            }
        }

        /// <summary>
        /// Throws ArgumentException unless the URI is an absolute http or https URL.
        /// </summary>
        public static void ValidateUrl(Uri url)
        {
            if (url == null || !url.IsAbsoluteUri || !IsHttp(url))
            {
                throw new ArgumentException(StringHelper.SafeFormat("Invalid URL: {0}", url), "url");
            }
        }

        /// <summary>
        /// URL-encodes a text (a space becomes '+').
        /// </summary>
        public static string UrlEncode(string text)
        {
            return HttpUtility.UrlEncode(text);
        }

        /// <summary>
        /// Decodes a URL-encoded text.
        /// </summary>
        public static string UrlDecode(string text)
        {
            return HttpUtility.UrlDecode(text);
        }

        /// <summary>
        /// HTML-encodes a text.
        /// </summary>
        public static string HtmlEncode(string text)
        {
            return HttpUtility.HtmlEncode(text);
        }

        /// <summary>
        /// The browser's Accept-Language setting, e.g. "en-US,fr;q=0.5"; null if there is none.
        /// </summary>
        public static string GetMSIEAcceptLanguageSetting()
        {
            object value;
            if (RegistryUtils.TryGetCurrentUserRegistryValue(InternationalSettingsKey, AcceptLanguageValue, out value))
            {
                return value as string;
            }
            return null;
        }

        /// <summary>
        /// Drops the session cookies of the WinINet (browser) session.
        /// </summary>
        public static void ClearSessionCookies()
        {
            Wininet.EndBrowserSession();
            Logger.CommonLogger.LogVerbose("InternetUtils.ClearSessionCookies: browser session ended");
        }

        /// <summary>
        /// Logs the status and content type of a response at verbose level.
        /// </summary>
        public static void LogResponseInfo(Response response)
        {
            if (Logger.CommonLogger.IsVerbose)
            {
                Logger.CommonLogger.LogVerbose("HTTP response: status={0}, content-type={1}",
                    response.GetStatusCode(), response.GetContentType());
            }
        }

        private static bool IsHttp(Uri uri)
        {
            return uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps;
        }
    }
}
