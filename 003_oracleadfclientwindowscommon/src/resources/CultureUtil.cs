/*
 * Keeps the preferred UI culture of the add-in (from Excel's UI language, the environment or the
 * configuration) and applies it, or the default culture, to the current thread.
 */
using System;
using System.Globalization;
using System.Threading;

namespace oracle.adf.client.windows.common.resources
{
    /// <summary>
    /// Culture helpers for resource lookups and right-to-left layout.
    /// </summary>
    public static class CultureUtil
    {
        /// <summary>
        /// Culture of the add-in's default resources.
        /// </summary>
        private static readonly CultureInfo s_default = CultureInfo.GetCultureInfo("en-US");

        private static CultureInfo s_preferred;

        /// <summary>
        /// The preferred culture; the thread's UI culture until one is set.
        /// </summary>
        public static CultureInfo Preferred
        {
            get { return s_preferred ?? Thread.CurrentThread.CurrentUICulture; }
        }

        /// <summary>
        /// Name of the preferred culture, e.g. en-US.
        /// </summary>
        public static string GetPreferredCultureName()
        {
            return Preferred.Name;
        }

        /// <summary>
        /// Sets the preferred culture by name; false if the name is no known culture.
        /// </summary>
        public static bool TrySetPreferredCultureName(string cultureName)
        {
            try
            {
                s_preferred = CultureInfo.GetCultureInfo(cultureName);
                return true;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        /// <summary>
        /// Sets the preferred culture by locale id (LCID); false if the id is no known culture.
        /// </summary>
        public static bool TrySetPreferredLocale(int lcid)
        {
            try
            {
                s_preferred = CultureInfo.GetCultureInfo(lcid);
                return true;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        /// <summary>
        /// Applies the preferred culture to the current thread's UI culture.
        /// </summary>
        public static void SetCultureToPreferred()
        {
            Thread.CurrentThread.CurrentUICulture = Preferred;
        }

        /// <summary>
        /// Applies the default culture to the current thread's UI culture.
        /// </summary>
        public static void SetCultureToDefault()
        {
            Thread.CurrentThread.CurrentUICulture = s_default;
        }

        /// <summary>
        /// True when the current UI culture is written right to left.
        /// </summary>
        public static bool IsRightToLeft()
        {
            return Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft;
        }
    }
}
