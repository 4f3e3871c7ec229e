/*
 * Formats a message so that a bad format string or a missing argument never throws: the text is
 * then returned with the arguments appended, so the message still reaches the user or the log.
 */
using System;
using System.Globalization;

namespace oracle.adf.client.windows.common
{
    /// <summary>
    /// String utilities shared by all parts.
    /// </summary>
    public static class StringHelper
    {
        /// <summary>
        /// Same as String.Format with the current culture, but never throws.
        /// </summary>
        public static string SafeFormat(this string format, params object[] args)
        {
            if (format == null)
            {
                return string.Empty;
            }
            if (args == null || args.Length == 0)
            {
                return format;
            }
            try
            {
                return string.Format(CultureInfo.CurrentCulture, format, args);
            }
            catch (FormatException)
            {
                return format + " [" + string.Join(", ", args) + "]";
            }
        }
    }
}
