/*
 * Decides whether the embedded browser's emulation mode matches its actual major version. The mode
 * comes from the current user's FEATURE_BROWSER_EMULATION registry value named after this
 * process's executable file name. It is read lazily, once per instance, and then cached. Every
 * failure along the way collapses to BrowserEmulationMode.NotSet. IsBrowserModeCompatible combines
 * the version with that mode, and BrowserCompatibilityCookie reads both BrowserVersion and
 * BrowserMode to build its cookie value.
 */
using System;
using Microsoft.Win32;
using IOPath = System.IO.Path;

namespace oracle.adf.client.windows.common_internal.browser
{
    /// <summary>
    /// Browser info relevant to browser compatibility mode.
    /// </summary>
    internal sealed class BrowserCompatibility
    {
        /// <summary>
        /// Null is rejected up front because every check dereferences BrowserVersion.Major.
        /// </summary>
        internal BrowserCompatibility(Version browserVersion)
        {
            if (browserVersion == null)
                throw new ArgumentNullException("browserVersion");

            this.BrowserVersion = browserVersion;
        }

        internal Version BrowserVersion { get; private set; }

        /// <summary>
        /// From the registry, get the mode the browser is running in.
        /// </summary>
        internal BrowserEmulationMode BrowserMode
        {
            get
            {
                // The separate flag records that the lookup happened, so a NotSet result is cached
                // too and the registry is not queried again for this instance.
                if (!HaveFetchedBrowserMode)
                {
                    InternalBrowserMode = GetBrowserEmulationMode();
                    HaveFetchedBrowserMode = true;
                }
                return InternalBrowserMode;
            }
        }

        private bool HaveFetchedBrowserMode { get; set; }
        private BrowserEmulationMode InternalBrowserMode { get; set; }

        internal bool IsBrowserModeCompatible
        {
            get
            {
                // Recomputed on every read; only the underlying BrowserMode is cached.
                return CheckBrowserModeCompatibility();
            }
        }

        private bool CheckBrowserModeCompatibility()
        {
            int verMajor = BrowserVersion.Major;

            // As of the time this code was first written, no version of IE has such
            // an artificially low version number, so we are always in compat mode.
            if (verMajor < 8)
                return true;

            // It is simplest to determine if we are in compat mode by testing
            // for which mode we do NOT want to be in.
            switch (BrowserMode)
            {
                // An unset mode or IE7 counts as incompatible for every major version of 8 or
                // above, which is what leads AdfdiWebBrowser to write the cookie.
                case BrowserEmulationMode.IE7:
                case BrowserEmulationMode.NotSet:
                    return false;              
            }

            switch (verMajor)
            {
                // Versions 8 and 9 need their own mode, forced or not; for example version 9 with
                // mode IE8 returns false.
                case 8:
                    return (BrowserMode == BrowserEmulationMode.IE8 || BrowserMode == BrowserEmulationMode.IE8Forced);
                case 9:
                    return (BrowserMode == BrowserEmulationMode.IE9 || BrowserMode == BrowserEmulationMode.IE9Forced);
                // Any other major version, 10 or above at this point, is compatible unless the
                // mode is one of the older listed ones. A registry number undefined in the enum,
                // which GetModeFromInt still passes through, reaches the default branch and yields
                // true.
                default:
                    BrowserHelper.LogVerbose("encountered unknown browser version: {0}", verMajor);
                    switch (BrowserMode)
                    {
                        // older emulation modes, forced or not, are not compatible
                        // with a newer browser version.
                        case BrowserEmulationMode.IE7:
                        case BrowserEmulationMode.IE8:
                        case BrowserEmulationMode.IE8Forced:
                        case BrowserEmulationMode.IE9:
                        case BrowserEmulationMode.IE9Forced:
                            return false;

                        default:
                            return true;
                    }
            }
        }

        // 32-bit WOW64 Browser Emulation:
        //   http://msdn.microsoft.com/en-us/library/ie/ee330730(v=VS.85).aspx#browser_emulation
        private static BrowserEmulationMode GetBrowserEmulationMode()
        {
            try
            {
                // Null here means GetApplicationExeName failed during the static constructor.
                string appName = ApplicationExeName;
                if (appName == null)
                {
                    BrowserHelper.LogVerbose("unable to get browser emulation mode, application name is null");
                    return BrowserEmulationMode.NotSet;
                }

                object wbcMode = null;
                // A missing registry value is reported as NotSet rather than as an error.
                if (!BrowserHelper.TryGetBrowserEmulationValue(appName, out wbcMode))
                {
                    BrowserHelper.LogVerbose("did not retrieve reg value {0} at key {1}",
                                             appName, BrowserHelper.BrowserEmulationRegFullPath);
                    return BrowserEmulationMode.NotSet;
                }

                return ParseMode(wbcMode);
            }
            catch (Exception ex)
            {
                // Any exception, including registry access failures, is logged and mapped to
                // NotSet so callers of BrowserMode never see it.
                BrowserHelper.LogVerbose(ex, "unable to get browser emulation mode");
                return BrowserEmulationMode.NotSet;
            }
        }

        private static BrowserEmulationMode ParseMode(object wbcMode)
        {
            if (wbcMode == null)
            {
                BrowserHelper.LogVerbose("unable to get browser emulation mode, registry key does not exist: {0}",
                                         BrowserHelper.BrowserEmulationRegFullPath);
                return BrowserEmulationMode.NotSet;
            }

            // Only a boxed Int32 is accepted; any other type, such as a string, is logged and
            // treated as NotSet.
            if (!(wbcMode is Int32))
            {
                BrowserHelper.LogVerbose("unable to get browser emulation mode, cannot parse value: {0} of type: {1}",
                                         wbcMode, wbcMode.GetType());
                return BrowserEmulationMode.NotSet;
            }

            return GetModeFromInt((int) wbcMode);
        }

        private static BrowserEmulationMode GetModeFromInt(int mode)
        {
            // if mode corresponds to a known BrowserEmulationMode, we're good
            if (Enum.IsDefined(typeof(BrowserEmulationMode), mode))
                return (BrowserEmulationMode) mode;

            // Undefined integers are logged but still returned as a cast enum value, so the raw
            // registry number reaches both the compatibility check and the cookie value unchanged.
            BrowserHelper.LogVerbose("unknown browser emulation mode: {0}", mode);
            return (BrowserEmulationMode) mode; // whatever it is, we don't know about it
        }

        /// <summary>
        /// Runs once before the type's first use, so every instance shares the same executable
        /// name.
        /// </summary>
        static BrowserCompatibility()
        {
            ApplicationExeName = GetApplicationExeName();
        }

        /// <summary>
        /// Application name, for example, "whatever.exe".
        /// </summary>
        private static string ApplicationExeName { get; set; }

        private static string GetApplicationExeName()
        {
            try
            {
                // in a winforms app, element 0 of the command line arguments
                // is the EXE name, e.g. "whatever.exe".
                string fullpath = Environment.GetCommandLineArgs()[0];
                // GetFileName strips the directory and keeps the extension, and that file name is
                // then used as the registry value name.
                return IOPath.GetFileName(fullpath);
            }
            catch (Exception ex)
            {
                // Failure leaves ApplicationExeName null, which GetBrowserEmulationMode turns into
                // NotSet.
                BrowserHelper.LogVerbose(ex, "unable to obtain application name from the environment command line arguments");
                return null;
            }
        }

    }
}
