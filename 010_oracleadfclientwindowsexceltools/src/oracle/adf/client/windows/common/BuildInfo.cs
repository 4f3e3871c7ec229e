namespace oracle.adf.client.windows.common
{
    /// <summary>
    /// ADF Desktop Integration build information
    /// </summary>
    static class BuildInfo
    {
        /// <summary>
        /// ADF Desktop Integration version, interal representation.
        /// </summary>
        internal const string AdfdiVersion = "5.0.5.19787";

        /// <summary>
        /// Build number component of the version.
        /// </summary>
        internal const string BuildNumber = "19787";

        /// <summary>
        /// ADF Desktop Integration version, external/user-visible representation.
        /// </summary>
        internal const string AdfdiDisplayVersion = "12.2.1.4.0 (5.0.5.19787)";

        /// <summary>
        /// Build date and time.
        /// </summary>
        internal const string BuildTimestamp = "2019-07-29 15:08:07 MDT";

        /// <summary>
        /// Product name.
        /// </summary>
        internal const string ProductName = "Oracle ADF Desktop Integration";

        /// <summary>
        /// Copyright string.
        /// </summary>
        internal const string Copyright = "Copyright © 1997, 2019, Oracle and/or its affiliates. All rights reserved.";

        /// <summary>
        /// Late year of the copyright. 
        /// </summary>
        internal const int CopyrightEndYear = 2019;       
    }
}
