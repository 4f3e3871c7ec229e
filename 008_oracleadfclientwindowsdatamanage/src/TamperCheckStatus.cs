namespace oracle.adf.client.windows.datamanager
{
    /// <summary>
    /// enums representing the various definitions of the tamper check status.
    /// </summary>
    public enum TamperCheckStatus
    {
        /// <summary>
        /// The tamper checking status has not yet been determined.
        /// </summary>
        Unknown,

        /// <summary>
        /// The tamper checking was bypassed due to missing client info in the web page.
        /// </summary>
        Bypassed,

        /// <summary>
        /// The web server has confirmed that the data has not
        /// been tampered by any one.
        /// </summary>
        Confirmed,
        
        /// <summary>
        /// The tamper check status for the web server provided data reported a failure stating
        /// the hash code doesn't match.
        /// </summary>
        FailedHashMismatch,
        
        /// <summary>
        /// The tamper check's failure due to missing hash code.
        /// </summary>
        FailedHashNotFound,
        
        /// <summary>
        /// Tamper check failure due to missing client id;
        /// </summary>
        FailedClientIdNotFound,
        
        /// <summary>
        /// Tamper check ended with an error.
        /// </summary>
        Error,
    }
}
