/*
 * Holds the release, build and label constants for the shared desktop components, and builds
 * compound version strings from them at compile time. It also parses the release string once into
 * an OracleReleaseNumber, so callers can compare releases element by element instead of comparing
 * strings.
 */
using oracle.adf.client.windows.common.version;

namespace oracle.adf.client.windows.common
{
    /// <summary>
    /// Public class containing version, build, and label information for the shared
    /// desktop components.
    /// </summary>
    public static class AdfdiVersionInfo
    {
        /// <summary>
        /// Parsed into ClientReleaseVersion when the class is first used, so it must stay at most
        /// five dot-separated non-negative integers. Otherwise the static initializer throws and
        /// the type becomes unusable.
        /// </summary>
        private const string OracleReleaseNumber = "11.1.1.7.0";

        /// <summary>
        /// oracle full version string (release-number.build-number[.branch-id]).
        /// </summary>
        /// <example>11.1.1.7.0.6384</example>
        public const string OracleVersion = OracleReleaseNumber + "." + ClientBuildNumber;

        /// <summary>
        /// Appended to OracleVersion as-is with no separator, so any value must supply its own
        /// leading delimiter, as in the example on OracleVersionWithBranch.
        /// </summary>
        private const string BranchName = "";

        /// <summary>
        /// Oracle version number with branch name
        /// </summary>
        /// <example>11.1.1.7.0.6384.dev.mybranchname</example>
        public const string OracleVersionWithBranch = OracleVersion + BranchName;

        /// <summary>
        /// Client build version.
        /// </summary>
        /// <example>6384</example>
        public const string ClientBuildNumber = "6882";

        /// <summary>
        /// Label from which the build was created.
        /// </summary>
        /// <example>ADFDI_11.1.1.7.0_NT_6384</example>
        public const string LabelName = "ADFDI_11.1.1.7.0_NT_6882";

        /// <summary>
        /// Assembly file version string. This comprises of the release number and the build number.
        /// </summary>
        /// <example>11.11.70.6384</example>
        public const string AssemblyVersion = "11.11.70." + ClientBuildNumber;

        /// <summary>
        /// ClientReleaseVersion as an OracleReleaseNumber object.
        /// </summary>
        /// <seealso cref="OracleReleaseNumber"/>
        public static readonly OracleReleaseNumber ClientReleaseVersion =
            new OracleReleaseNumber(OracleReleaseNumber);
    }
}
