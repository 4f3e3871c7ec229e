/*
 * Gathers the browser code's shared pieces: verbose logging forwarded to the common logger, and
 * lookup of a per-application value under the current user's FEATURE_BROWSER_EMULATION key.
 */
using System;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.win32;

namespace oracle.adf.client.windows.common_internal.browser
{
    internal static class BrowserHelper
    {
        private const string BrowserEmulationRegSubKey = @"Software\Microsoft\Internet Explorer\MAIN\FeatureControl\FEATURE_BROWSER_EMULATION";

        /// <summary>
        /// Hive-qualified form used in log messages, while the actual lookup uses the subkey
        /// relative to the current-user hive.
        /// </summary>
        internal const string BrowserEmulationRegFullPath =
            @"HKEY_CURRENT_USER\" + BrowserEmulationRegSubKey;

        internal static void LogVerbose(string msg, params Object[] args)
        {
            Logger.CommonLogger.LogVerbose(msg, args);
        }

        internal static void LogVerbose(Exception ex, string msg, params Object[] args)
        {
            Logger.CommonLogger.LogVerbose(ex, msg, args);
        }

        /// <summary>
        /// Try to get a value from FEATURE_BROWSER_EMULATION.
        /// </summary>
        /// <param name="itemName">Name of a registry value in FEATURE_BROWSER_EMULATION.</param>
        /// <param name="mode">If exists, the value of itemName</param>
        /// <returns>True if itemName exists, otherwise false.</returns>
        internal static bool TryGetBrowserEmulationValue(string itemName, out object mode)
        {
            // BrowserCompatibility passes the executable file name as itemName, and mode receives
            // the raw registry object for ParseMode to check.
            return RegistryUtils.TryGetCurrentUserRegistryValue(BrowserEmulationRegSubKey, itemName, out mode);
        }

    }
}
