/*
 * Compares this add-in's release number and build with those the server reports, to the precision
 * the server asks for, and warns the user through a dialog when they differ. The client values are
 * read once, in the constructor. The server's precision is clamped to 0 through 6: 0 skips the
 * check, 1 to 5 compare that many release fields, and 6 also compares build numbers. Notify shows
 * the warning and then registers it with the web app session manager, so later ShouldNotify calls
 * for the same app, version and build return false.
 */
using System;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.common.version;
using oracle.adf.client.windows.common.webapp;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.excel.runtime.res;

namespace oracle.adf.client.windows.excel.runtime
{
    /// <summary>
    ///   Provides methods to get the client and server versions and notify the user if there is any mismatch.
    /// </summary>
    internal sealed class ClientServerVersionChecker
    {
        #region --- constants ---

        /// <summary>
        /// The precision range: 0 disables the check and 6 adds the build number after the five
        /// release fields.
        /// </summary>
        private const int MinPrecision = 0;
        private const int MaxPrecision = 6;
        /// <summary>
        /// Used when the client build string is not a number. At precision 6 such a client then
        /// matches only a server whose build is also -2.
        /// </summary>
        private const int MissingClientBuildNumber = -2;

        #endregion --- constants ---

        #region --- constructor ---

        /// <summary>
        ///   Constructor that initializes the client version details.
        /// </summary>
        internal ClientServerVersionChecker()
        {
            int parsedBuildNumber;
            string rawBuildNumber = AdfdiVersionInfo.ClientBuildNumber;
            // The build number arrives as a string and is parsed once here.
            if (Int32.TryParse(rawBuildNumber, out parsedBuildNumber))
            {
                Logger.CommonLogger.LogVerbose("client build number: {0}", parsedBuildNumber);
                ClientBuildNumber = parsedBuildNumber;
            }
            else
            {
                Logger.CommonLogger.LogVerbose("unable to parse client build number: {0}, using {1}",
                    rawBuildNumber,
                    MissingClientBuildNumber);
                ClientBuildNumber = MissingClientBuildNumber;
            }
            ClientVersion = AdfdiVersionInfo.ClientReleaseVersion;
        }

        #endregion --- constructor ---

        #region --- internal methods ---

        /// <summary>
        ///   Checks for version mismatch between the client and the server using the precision (if any) specified in the
        ///   serverInfo.  If no precision is provided, the check is skipped.
        /// </summary>
        /// <param name="serverInfo">the server information to use during the check.</param>
        /// <returns>true if there is a mismatch; false if there is no mismatch or if the check was skipped.</returns>
        internal bool HasVersionMismatch(ServerInformation serverInfo)
        {
            if (serverInfo == null)
            {
                throw new ArgumentNullException("serverInfo");
            }

            // Out-of-range precision from the server is clamped, not rejected, so a negative value
            // also skips the check.
            int precision = GetPrecision(serverInfo);
            if (precision == MinPrecision)
            {
                Logger.CommonLogger.LogVerbose("skipped version check, precision: {0}, no mismatch.", precision);
                return false;
            }

            OracleReleaseNumber serverVersion = serverInfo.OracleVersion;
            // A server that does not report a version is treated as matching, never as a mismatch.
            if (serverVersion == null)
            {
                Logger.CommonLogger.LogVerbose("got null server version; skipped version check, precision: {0}, no mismatch",
                    precision);
                return false;
            }

            const bool match = false;
            const bool mismatch = true;
            // The named constants make plain that the return value is the inverse of the match
            // result.
            if (CheckForVersionMatch(serverVersion, serverInfo.BuildNum, ClientVersion, ClientBuildNumber, precision))
            {
                Logger.CommonLogger.LogVerbose("versions match at precision: {0}; server: {1} ({2}) client {3} ({4})",
                    precision,
                    serverVersion,
                    serverInfo.BuildNum,
                    ClientVersion,
                    ClientBuildNumber);
                return match;
            }
            else
            {
                Logger.CommonLogger.LogVerbose("versions don't match at precision: {0}; server: {1} ({2}) client {3} ({4})",
                    precision,
                    serverVersion,
                    serverInfo.BuildNum,
                    ClientVersion,
                    ClientBuildNumber);
                return mismatch;
            }
        }

        /// <summary>
        ///   Checks for version mismatch notification that may still need to be shown for the given app owner/version.
        /// </summary>
        /// <param name="serverInfo">the server information to use during the check.</param>
        /// <returns>true if the user hasn't been notified of the provided mismatch; false otherwise.</returns>
        internal bool ShouldNotify(ServerInformation serverInfo)
        {
            if (serverInfo == null)
            {
                throw new ArgumentNullException("serverInfo");
            }
            WebAppKey appKey = GetAppKey(serverInfo);
            // The check is keyed by app, server version and server build, so a new server release
            // prompts again even for an app already warned about.
            bool notify = !WebAppSessionManager.IsVersionMismatchRegistered(appKey,
                serverInfo.OracleVersion,
                serverInfo.BuildNum);
            if (notify)
            {
                Logger.CommonLogger.LogVerbose("need to notify user of mismatch; app: {0}, version: {1}, build: {2}",
                        appKey.Key,
                        serverInfo.OracleVersion,
                        serverInfo.BuildNum);
            }
            else
            {
                Logger.CommonLogger.LogVerbose("no need to notify user of mismatch; app: {0}, version: {1}, build: {2}",
                        appKey.Key,
                        serverInfo.OracleVersion,
                        serverInfo.BuildNum);
            }
            return notify;
        }

        /// <summary>
        ///   Displays a warning dialog on the client with the versions of the client and server given a mismatch.
        /// </summary>
        /// <param name="serverInfo">the server information to use during the notification.</param>
        internal void Notify(ServerInformation serverInfo)
        {
            if (serverInfo == null)
            {
                throw new ArgumentNullException("serverInfo");
            }
            // The warning is shown before it is recorded. If showing it throws, nothing is
            // recorded and the user can be prompted again.
            NotifyAboutMismatch(serverInfo);
            RecordNotification(serverInfo);
        }

        #endregion --- internal methods ---

        #region --- internal properties ---

        /// <summary>
        /// Either the parsed build or MissingClientBuildNumber; it is set only in the constructor.
        /// </summary>
        private int ClientBuildNumber { get; set; }

        private OracleReleaseNumber ClientVersion { get; set; }

        #endregion --- internal properties ---

        #region --- private methods ---

        /// <summary>
        ///   Checks for a match against the given client and server versions and build numbers using the supplied
        ///   precision.
        /// </summary>
        /// <param name="precision">1-based check for the number of tuple elements to compare</param>
        private static bool CheckForVersionMatch(
            OracleReleaseNumber serverVersion, int serverBuild,
            OracleReleaseNumber clientVersion, int clientBuild,
            int precision)
        {
            // Compares one field at a time, then returns true once the number of fields compared
            // equals the precision; the post-increment advances the counter for the next field.
            // Example: server 2.1.4 against client 2.1.3 matches at precision 2 (major and
            // maintenance only), but fails at precision 3 on the middleware field. Only precision
            // 6 reaches the build comparison.
            int currentCheckPrecision = 1;

            // major ...
            if (serverVersion.MajorRelease != clientVersion.MajorRelease)
            {
                return false; // mismatch
            }
            // check for early exit
            if (precision == currentCheckPrecision++)
            {
                return true; // early match; no more comparisons necessary
            }

            // maintenance...
            if (serverVersion.MaintenanceRelease != clientVersion.MaintenanceRelease)
            {
                return false;
            }
            // check for early exit
            if (precision == currentCheckPrecision++)
            {
                return true; // early match; no more comparisons necessary
            }

            // middleware...
            if (serverVersion.MiddlewareRelease != clientVersion.MiddlewareRelease)
            {
                return false;
            }
            // check for early exit
            if (precision == currentCheckPrecision++)
            {
                return true; // early match; no more comparisons necessary
            }

            // component...
            if (serverVersion.ComponentRelease != clientVersion.ComponentRelease)
            {
                return false;
            }
            // check for early exit
            if (precision == currentCheckPrecision++)
            {
                return true; // early match; no more comparisons necessary
            }

            // platform...
            if (serverVersion.PlatformRelease != clientVersion.PlatformRelease)
            {
                return false;
            }
            // check for early exit
            if (precision == currentCheckPrecision++)
            {
                return true; // early match; no more comparisons necessary
            }

            // final stage - build...
            return serverBuild == clientBuild;
        }

        /// <summary>
        ///   Displays a warning dialog to the user containing the version numbers of the client/server.
        /// </summary>
        /// <param name="serverInfo">the server to use to display the serverinformation.</param>
        private void NotifyAboutMismatch(ServerInformation serverInfo)
        {
            // The precision is shown to the user as well, so the dialog says how closely the
            // versions had to match.
            OracleReleaseNumber serverVersion = serverInfo.OracleVersion;
            Uri servletUri = serverInfo.ServletUri;
            int precision = GetPrecision(serverInfo);
            string caption = RTResources.ClientServerMismatchCaption;
            string summary = RTErrors.ClientServerVersionMismatch.Message;
            string clientVersionDetail = CreateVersionString(ClientVersion, ClientBuildNumber);
            string serverVersionDetail = CreateVersionString(serverVersion, serverInfo.BuildNum);
            // The four values go to the resource format in this order: client version, servlet
            // URI, server version, precision.
            string details = StringHelper.SafeFormat(RTResources.ClientServerMismatchDetails,
                clientVersionDetail,
                servletUri,
                serverVersionDetail,
                precision);
            MsgUtils.ReportWarning(caption, summary, details);
        }

        /// <summary>
        /// Records the notification with the web app session manager.
        /// </summary>
        /// <param name="serverInfo">the server information used to generate the web app session key.</param>
        private void RecordNotification(ServerInformation serverInfo)
        {
            WebAppKey appKey = GetAppKey(serverInfo);
            WebAppSessionManager.RegisterVersionMismatch(
                    appKey,
                    serverInfo.OracleVersion,
                    serverInfo.BuildNum);
            Logger.CommonLogger.LogVerbose("registered mismatch for app: {0}, version: {1}, build: {2}",
                        appKey.Key,
                        serverInfo.OracleVersion,
                        serverInfo.BuildNum);
        }

        /// <summary>
        ///   Creates a consistent string representation of the given version. E.g. 11.2.6.0.0 (12857)
        /// </summary>
        private string CreateVersionString(OracleReleaseNumber ver, int build)
        {
            // The release number followed by the build in parentheses, for example "2.1.4.0.0
            // (123)".
            return StringHelper.SafeFormat(@"{0} ({1})", ver, build);
        }

        /// <summary>
        /// Example: 9 becomes 6 and -1 becomes 0; each adjustment is logged.
        /// </summary>
        private int GetPrecision(ServerInformation serverInfo)
        {
            int precision = serverInfo.VersionCheckPrecision;
            if (precision < MinPrecision)
            {
                Logger.CommonLogger.LogVerbose("adjusting given precision value: {0} to be in range, using: {1}",
                    precision, MinPrecision);
                precision = MinPrecision;
            }
            else if (precision > MaxPrecision)
            {
                Logger.CommonLogger.LogVerbose("adjusting given precision value: {0} to be in range, using: {1}",
                    precision, MaxPrecision);
                precision = MaxPrecision;
            }
            return precision;
        }

        /// <summary>
        ///   Gets the web app key for the server's servlet, creating and caching it on first use.
        /// </summary>
        private WebAppKey GetAppKey(ServerInformation serverInfo)
        {
            // The key is built from the servlet URI of the first call only. Later calls reuse it
            // whatever serverInfo they pass, so one checker always speaks for one server.
            if (m_cachedAppKey == null)
            {
                m_cachedAppKey = new WebAppKey(serverInfo.ServletUri);
            }
            return m_cachedAppKey;
        }
        #endregion --- private methods ---

        #region --- private data members ---
        WebAppKey m_cachedAppKey;
        #endregion --- private data members ---
    }
}
