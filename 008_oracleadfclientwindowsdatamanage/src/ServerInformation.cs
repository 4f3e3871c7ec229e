/*
 * Wraps a dictionary of server settings and a servlet address string, and exposes four of those
 * settings as typed, read-only properties. Each getter looks up its fixed key once through
 * TryGetItem, which accepts a value only when it is present, non-null and of the expected type.
 * When the value is not accepted, the getter substitutes a default (null version, build -1, empty
 * label, precision 0) and logs that default. A per-property flag records that the lookup has run,
 * so the first read fixes the result for the life of the instance. The address string is parsed
 * into a Uri once, in the constructor.
 */
using System;
using System.Collections.Generic;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.version;

namespace oracle.adf.client.windows.datamanager
{
    /// <summary>
    /// <para>
    /// Provides information about the server against which the client is operating.
    /// A unique instance of this class is associated with each specific server on 
    /// which the application performs sync operations.
    /// Note that when client applications rely upon properties of this class to 
    /// make decisions affecting their behavior, they should check for null 
    /// values--some properties will be null in client contexts when connecting to
    /// older versions of the server that don't provide such properties.
    /// </para>
    /// </summary>
    public sealed class ServerInformation
    {
        /// <summary>
        /// Keys read by the four getters; a miss under any of these spellings makes the matching
        /// getter fall back to its default.
        /// </summary>
        private const string OracleVersionKey = "OracleReleaseVersion";
        private const string BuildNumKey = "BuildNum";
        private const string BuildLabelKey = "BuildLabel";
        private const string VersionCheckPrecisionKey = "VersionCheckPrecision";

        /// <summary>
        /// The flag, not a null check, marks the lookup as done, because null is itself a valid
        /// cached result when the key is missing or cannot be parsed.
        /// </summary>
        private OracleReleaseNumber m_cachedOracleVersion;
        private bool m_haveCachedOracleVersion;

        /// <summary>
        /// Holds -1 when the build number is missing or is not a boxed int.
        /// </summary>
        private int m_cachedBuildNum;
        private bool m_haveCachedBuildNum;

        /// <summary>
        /// Holds the empty string rather than null when no usable label was found.
        /// </summary>
        private string m_cachedLabel;
        private bool m_haveCachedLabel;

        /// <summary>
        /// Holds 0 when no usable precision was found, the same result as an explicit 0 from the
        /// server.
        /// </summary>
        private int m_cachedPrecision;
        private bool m_haveCachedPrecision;

        /// <summary>
        /// Both arguments must be non-null, but an unparsable servletUri does not fail here:
        /// CreateUri logs it and yields null, so ServletUri can be null. The dictionary reference
        /// is kept, not copied, so later changes to it are seen only by getters that have not been
        /// read yet.
        /// </summary>
        internal ServerInformation(Dictionary<string, object> infoCollection, string servletUri)
        {
            if (infoCollection == null)
            {
                throw new ArgumentNullException("infoCollection");
            }
            if (servletUri == null)
            {
                throw new ArgumentNullException("servletUri");
            }
            this.InfoCollection = infoCollection;
            this.ServletUri = CreateUri(servletUri);
        }

        /// <summary>
        /// <para>
        /// Returns the version number of the server to which the current client
        /// is connected.
        /// </para>
        /// </summary>
        public OracleReleaseNumber OracleVersion
        {
            get
            {
                // The flag guards the lookup, so the dictionary is read and the version parsed at
                // most once per successful pass.
                if (!m_haveCachedOracleVersion)
                {
                    object value;
                    if (TryGetItem(OracleVersionKey, typeof(string), out value))
                    {
                        // Only ArgumentException from the version constructor is absorbed, which
                        // leaves the cached value null; any other exception propagates before the
                        // flag is set, so the next read tries again.
                        try
                        {
                            m_cachedOracleVersion = new OracleReleaseNumber((string)value);
                        }
                        catch (ArgumentException e)
                        {
                            // ignore an error constructing the version
                            Logger.CommonLogger.LogVerbose(e, "exception caught, returning default value: {0} for: {1}", "null", OracleVersionKey);
                        }
                    }
                    else
                    {
                        Logger.CommonLogger.LogVerbose("returning default value: {0} for: {1}", "null", OracleVersionKey);
                    }
                    // Set on both the found and the missing path, so an absent version is not
                    // looked up again on every read.
                    m_haveCachedOracleVersion = true;
                }
                return m_cachedOracleVersion;
            }
        }

        /// <summary>
        /// <para>
        /// Returns the build number of the server to which the current client
        /// is connected.
        /// </para>
        /// </summary>
        public int BuildNum
        {
            get
            {
                if (!m_haveCachedBuildNum)
                {
                    object value;
                    // typeof(int) matches only a boxed int, so a long or a numeric string under
                    // this key counts as absent; for example, a stored 42L yields -1.
                    if (TryGetItem(BuildNumKey, typeof(int), out value))
                    {
                        m_cachedBuildNum = (int)value;
                    }
                    else
                    {
                        m_cachedBuildNum = -1;
                        Logger.CommonLogger.LogVerbose("returning default value: {0} for: {1}", m_cachedBuildNum, BuildNumKey);
                    }
                    m_haveCachedBuildNum = true;
                }
                return m_cachedBuildNum;
            }
        }

        /// <summary>
        /// <para>
        /// Returns the build label of the server to which the current client
        /// is connected.
        /// </para>
        /// </summary>
        public string Label
        {
            get
            {
                if (!m_haveCachedLabel)
                {
                    object value;
                    if (TryGetItem(BuildLabelKey, typeof(string), out value))
                    {
                        // Never null here because TryGetItem rejects null values, so Label never
                        // returns null even though the version getter can.
                        m_cachedLabel = (string)value;
                    }
                    else
                    {
                        m_cachedLabel = string.Empty;
                        Logger.CommonLogger.LogVerbose("returning default value: {0} for: {1}", m_cachedLabel, BuildLabelKey);
                    }
                    m_haveCachedLabel = true;
                }
                return m_cachedLabel;
            }
        }

        /// <summary>
        /// <para>
        /// Returns the specificity of the name returned in the <see cref="Label"/>
        /// property, <see cref="OracleVersion"/> property, and the
        /// setting the client uses to detect incompatibility between the
        /// client and server. A value of 1 means the major version, 2 the
        /// minor version, 3 the maintenance version, 4 the bug fix, and 5
        /// indicates the complete repository version. Values below 1 indicate
        /// compatibility detection is off and above 5 will cause the client to
        /// treat the server as incompatible. By default this value is 0
        /// indicating checking is turned off.
        /// </para>
        /// </summary>
        public int VersionCheckPrecision
        {
            get
            {
                if (!m_haveCachedPrecision)
                {
                    object value;
                    // A boxed 3 is returned as 3; a missing key, a null or a non-int value all
                    // give 0.
                    if (TryGetItem(VersionCheckPrecisionKey, typeof(int), out value))
                    {
                        m_cachedPrecision = (int)value;
                    }
                    else
                    {
                        m_cachedPrecision = 0;
                        Logger.CommonLogger.LogVerbose("returning default value: {0} for: {1}", m_cachedPrecision, VersionCheckPrecisionKey);
                    }
                    m_haveCachedPrecision = true;
                }
                return m_cachedPrecision;
            }
        }

        /// <summary>
        /// <para>
        /// Returns the URL of the server servlet.
        /// </para>
        /// </summary>
        public Uri ServletUri
        {
            // Assigned only by the constructor. It is null when the string could not be parsed;
            // for example, a relative string such as "sync" throws in the Uri constructor and
            // leaves this null.
            get;
            private set;
        }
        
        /// <summary>
        /// <para>
        /// Returns the result of looking up key in the backing dictionary. The method
        /// returns true when the key was found and the corresponding value is of type
        /// expectedType; otherwise it return false.
        /// </para>
        /// </summary>
        /// <param name="key">Key to be looked up in the backing dictionary</param>
        /// <param name="expectedType">Type the retrieved object should be if present</param>
        /// <param name="val">(out) Value contained in the dictionary for the specified key</param>
        /// <returns>Whether or not the value is present and has the requested type</returns>
        private bool TryGetItem(string key, Type expectedType, out object val)
        {
            // Missing key, null value and wrong type differ only in what is logged; all three
            // return false. val then holds whatever the dictionary gave: null, or the mismatched
            // object.
            if (InfoCollection.TryGetValue(key, out val))
            {
                if (val == null)
                {
                    Logger.CommonLogger.LogVerbose("found null value for: {0}", key);
                }
                else
                {
                    // IsInstanceOfType also accepts derived types, but string is sealed and int is
                    // a struct, so for the types used here this is an exact type match.
                    if (expectedType.IsInstanceOfType(val))
                    {
                        // Found the value
                        return true;
                    }
                    else
                    {
                        Logger.CommonLogger.LogVerbose("unexpected type: {0} value found for: {1}", val.GetType(), key);
                    }
                }
            }
            else
            {
                Logger.CommonLogger.LogVerbose("no value found for: {0}", key);
            }
            return false;
        }
        
        /// <summary>
        /// <para>
        /// Convenience method wrapping constructing a Uri in a try block.
        /// Returns null when the uriStr parameter is invalid.
        /// </para>
        /// </summary>
        /// <param name="uriStr">String form of URI to convert to Uri</param>
        /// <returns></returns>
        private Uri CreateUri(string uriStr)
        {
            Uri created = null;
            try
            {
                // The catch takes any exception, so a format error or any other failure ends in a
                // logged null rather than a thrown exception.
                created = new Uri(uriStr);
            }
            catch (Exception e)
            {
                Logger.CommonLogger.LogVerbose(e, "exception occurred creating Uri for: {0}", uriStr);
            }
            return created;
        }

        /// <summary>
        /// Backing store for every getter; it is private, so only this class reads it.
        /// </summary>
        private Dictionary<string, object> InfoCollection
        {
            get;
            set;
        }
    }
}
