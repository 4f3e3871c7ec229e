using System;

namespace oracle.adf.client.windows.excel.tools.healthcheck
{
    /// <summary>
    /// Various constants used accross the healthcheck class library.
    /// </summary>
    public static class HealthCheckConstants
    {            
        /// <summary>
        /// We only have one product currently, so we hardcode the names.
        /// Used for text strings (description of the HealthCheck, etc)
        /// </summary>
        public const String AdfdiProductShortName = "ADF Desktop Integration";

        /// <summary>
        /// We only have one product currently, so we hardcode the names.
        /// Used for registry entries.
        /// </summary>
        public const String AdfdiExcelAddinName = "Oracle ADF Desktop Integration Add-in for Excel";

        /// <summary>
        /// We only have one product currently, so we hardcode the names.
        /// Used for registry entries.
        /// </summary>
        public const String RestAddinName = "Oracle Visual Builder Add-in for Excel";

        /// <summary>
        /// We only have one product currently, so we hardcode the names.
        /// Used for shared assembly info.
        /// </summary>
        public const String CompanyName = "Oracle";

        /// <summary>
        /// We only have one product currently, so we hardcode the names.
        /// Used for shared assembly info.
        /// </summary>
        public const String Copyright = "Copyright © 1997, 2019, Oracle and/or its affiliates. All rights reserved.";
        
        /// <summary>
        /// We only have one product currently, so we hardcode the names.
        /// Used for shared assembly info.
        /// </summary>
        public const String FileDescription = "Oracle ADFdi Client Health Check";
        
        /// <summary>
        /// We only have one product currently, so we hardcode the names.
        /// Used for shared assembly info.
        /// </summary>
        public const String ProductName = "Oracle ADF Desktop Integration";       
    }

    /// <summary>
    /// Possible results of a healthcheck
    /// </summary>
    enum HealthCheckResult
    {
        /// <summary>
        /// Indicates a check has failed.
        /// </summary>
        Failed,

        /// <summary>
        /// Indicates there is a warning.
        /// </summary>
        Warning,

        /// <summary>
        /// Indicates the check has passed.
        /// </summary>
        Succeeded,

        /// <summary>
        /// Indicates there is information.
        /// </summary>
        Info,
    };
}
