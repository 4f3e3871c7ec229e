/*
 * Remembers which servers have had a successful HTTPS connection, keyed by lower-cased scheme,
 * host and port. Callers call RegisterSuccess after a connection works and IsRegistered later to
 * ask about any URI on the same server, whatever its path or query. One instance is created lazily
 * under s_lock. ReleaseInstance drops it, so the next Instance access starts again with an empty
 * set.
 */
using System;
using System.Collections.Generic;
using oracle.adf.client.windows.common.logging;

namespace oracle.adf.client.windows.common.internet.http
{
    /// <summary>
    /// A singleton class to keep track of which "hosts" we have successfully established an
    /// HTTPS connection to; this way we can set the "Expect 100 Continue" header appropriately
    /// at the request level.
    /// </summary>
    public sealed class HttpsConnections
    {
        /// <summary>
        /// Also serializes ReleaseInstance against creation, so a release cannot interleave with a
        /// half-finished creation.
        /// </summary>
        private static readonly object s_lock = new object(); // used to create instance of this class
        /// <summary>
        /// Volatile, so the unlocked null check in Instance sees a fully constructed object that
        /// was published under the lock.
        /// </summary>
        private static volatile HttpsConnections s_instance;

        private HttpsConnections()
        {
            Logger.CommonLogger.LogVerbose("Creating new instance");
            SuccessfulConnections = new HashSet<string>();
        }

        public static HttpsConnections Instance
        {
            get
            {
                if (s_instance == null)
                {
                    lock (s_lock)
                    {
                        // Checked again because another thread may have created the instance while
                        // this one waited for the lock.
                        if (s_instance == null)
                        {
                            s_instance = new HttpsConnections();
                        }
                    }
                }

                return s_instance;
            }
        }

        /// <summary>
        /// Forgets every registration. Code that still holds the old instance keeps using its old
        /// set, while new Instance calls get a fresh, empty one.
        /// </summary>
        public static void ReleaseInstance()
        {
            lock (s_lock)
            {
                if (s_instance != null)
                {
                    Logger.CommonLogger.LogVerbose("Releasing instance");
                    s_instance = null;
                }
                else
                {
                    Logger.CommonLogger.LogVerbose("Instance was already released or never created");
                }
            }
        }

        /// <summary>
        /// Create a host key from the given uri and add it to the collection of host keys
        /// </summary>
        public void RegisterSuccess(Uri uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException("uri");
            }
            // A relative URI has no scheme or host, so no server key could be built from it. It is
            // rejected before GetComponents is called.
            if (!uri.IsAbsoluteUri)
            {
                throw new ArgumentException("uri must be absolute: " + uri, "uri");
            }

            var key = CreateHostKey(uri);
            if (key == null)
            {
                throw new ArgumentException("cannot extract host key from uri: " + uri, "uri");
            }

            // HashSet.Add returns false for a key that is already present, so registering the same
            // server twice only logs.
            bool keyAdded;
            lock (SuccessfulConnections)
            {
                keyAdded = SuccessfulConnections.Add(key);
            }
            if (keyAdded)
            {
                Logger.CommonLogger.LogVerbose("registered entry for host key: {0}", key);
            }
            else
            {
                Logger.CommonLogger.LogVerbose("ignored request to register host key: {0} - already present", key);
            }
        }

        /// <summary>
        /// Query to check if an HTTPS connection has already been established to the given uri.
        /// </summary>
        public bool IsRegistered(Uri uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException("uri");
            }
            if (!uri.IsAbsoluteUri)
            {
                throw new ArgumentException("uri must be absolute: " + uri, "uri");
            }

            var key = CreateHostKey(uri);
            if (key == null)
            {
                Logger.CommonLogger.LogVerbose("Returning: false for Uri: {0} -- unable to create host key", uri);
                // Unlike RegisterSuccess, a URI with no usable key is not an error here. It is
                // simply reported as not registered.
                return false;
            }

            bool isRegistered;
            lock (SuccessfulConnections)
            {
                isRegistered = SuccessfulConnections.Contains(key);
            }
            Logger.CommonLogger.LogVerbose("Returning: {0} for Uri: {1}", isRegistered, uri);
            return isRegistered;
        }

        /// <summary>
        /// Given a uri, extract the scheme, host and the port and concatenate them to create the key for the
        /// given uri.
        /// </summary>
        private static string CreateHostKey(Uri uri)
        {
            if (uri == null)
            {
                Logger.CommonLogger.LogVerbose("uri is null");
                return null;
            }

            // GetComponents for Uri 'http://abc:123/zyx/' with scheme and server returns
            // 'http://abc:123' (note that trailing '/' is omitted by the API)
            var hostKey = uri.GetComponents(UriComponents.SchemeAndServer, UriFormat.UriEscaped);

            if (string.IsNullOrEmpty(hostKey))
            {
                Logger.CommonLogger.LogVerbose("unable to get host key from uri: {0}", uri);
                return null;
            }

            // Lower-cased so that keys differing only in host or scheme case collapse to one
            // entry.
            return hostKey.ToLower();
        }

        /// <summary>
        /// Read and written only by RegisterSuccess and IsRegistered. It is replaced along with the
        /// whole instance when ReleaseInstance runs.
        /// </summary>
        private HashSet<string> SuccessfulConnections { get; set; }
    }
}
