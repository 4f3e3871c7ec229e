/*
 * Limits an integer version tuple to five elements and exposes each position as a named release
 * number. Positions missing from a shorter string read as -1, the same value as
 * UndefinedReleaseElement. For example, "11.1.1" gives -1 for both ComponentRelease and
 * PlatformRelease.
 */
using System;

namespace oracle.adf.client.windows.common.version
{

    /// <summary>
    /// An Oracle "Release Number" based on a version string.
    /// </summary>
    public sealed class OracleReleaseNumber : IntegerVersionTuple
    {
        /// <summary>
        /// Value to indicate an undefined release element (e.g. platform release)
        /// </summary>
        public const Int32 UndefinedReleaseElement = -1;

        /// <summary>
        /// Default for maximum number of allowable elements.
        /// </summary>
        private const Int32 MaximumElements = 5;

        /// <summary>
        /// Six or more elements throw ArgumentException. The full OracleVersion string, with the
        /// build number appended, has six and would be rejected here.
        /// </summary>
        public OracleReleaseNumber(string versionString)
            : base(versionString, OracleReleaseNumber.MaximumElements) { }

        /// <value>first element of release number</value>
        public Int32 MajorRelease { get { return this.GetElement(0); } }

        /// <value>second element of release number</value>
        public Int32 MaintenanceRelease { get { return this.GetElement(1); } }

        /// <value>third element of release number</value>
        public Int32 MiddlewareRelease { get { return this.GetElement(2); } }

        /// <value>fourth element of release number</value>
        public Int32 ComponentRelease { get { return this.GetElement(3); } }

        /// <value>fifth element of release number</value>
        public Int32 PlatformRelease { get { return this.GetElement(4); } }
    }
}
