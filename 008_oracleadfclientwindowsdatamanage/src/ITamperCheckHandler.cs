using System;

namespace oracle.adf.client.windows.datamanager
{
    /// <summary>
    /// Interface used for tamper check of the data transfered with the web server 
    /// and this client.
    /// </summary>
    public interface ITamperCheckHandler
    {
        /// <summary>
        /// Gets the type of the client.
        /// </summary>
        /// <value>The type of the client.
        ///<para>If type is null or empty, we generate a null hash.
        ///We also do this if ClientId is null or empty (see below).</para>
        /// </value>
        string ClientType { get; }

        /// <summary>
        /// Gets the client id.
        /// </summary>
        /// <value>The client id.
        ///<para>If this is null or empty, then we generate a null hash.</para>
        /// </value>
        string ClientId { get; }

        /// <summary>
        /// Gets the hash code returned to us by the HTTP client, or null if not available.
        /// </summary>
        string HashCode { get; }


        /// <summary>
        /// Gets or sets the tamper check status.
        /// </summary>
        /// <value>The tamper check status.</value>
        /// <returns>
        /// Returns TamperCheckStatus values based on the current state of the http web 
        /// server integration status.
        /// </returns>
        TamperCheckStatus TamperCheckStatus { get; set; }
    }
}
