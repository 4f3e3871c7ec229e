/*
 * Tracks, for each web application session, whether a connection has been attempted and which
 * version and build pairs were registered as mismatches. Sessions live in one static dictionary
 * keyed by WebAppKey.Key, and each entry holds a WebAppSessionInfo. Every read and write of the
 * dictionary and its info objects happens under s_lock. An entry is created by the first
 * SetConnectionAttempted or RegisterVersionMismatch for a key. The getters answer false for
 * unknown keys without adding entries, and nothing here removes an entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using oracle.adf.client.windows.common.version;
using oracle.adf.client.windows.common.logging;

namespace oracle.adf.client.windows.common.webapp
{
	/// <summary>
	/// This class provides management of per-session flags for modules.
	/// </summary>
	public static class WebAppSessionManager
	{
		#region private types

		/// <summary>
		/// This class tracks per-session information
		/// </summary>
		private sealed class WebAppSessionInfo
		{
			internal WebAppSessionInfo()
			{
			}

			/// <summary>
			/// Once SetConnectionAttempted sets this to true, nothing in this class resets it.
			/// </summary>
			internal bool ConnectionAttempted { get; set; }

			/// <summary>
			/// Callers must hold s_lock, because this class does no locking of its own.
			/// </summary>
			internal bool IsVersionMismatchRegistered(OracleReleaseNumber version, int buildNum)
			{
				// The set is created lazily, so a session that has only a connection flag has no
				// set and answers false here.
				if (RegisteredVersions == null)
				{
					Logger.CommonLogger.LogVerbose("nothing registered for: {0}_{1}", version, buildNum);
					return false;
				}

				// Built by the same CreateVersionKey as RegisterVersionMismatch, so lookups match
				// registrations exactly by string.
				var key = CreateVersionKey(version, buildNum);
				var result =  RegisteredVersions.Contains(key);
				Logger.CommonLogger.LogVerbose("returning: {0} for version: {1}", result, key);
				return result;
			}

			internal void RegisterVersionMismatch(OracleReleaseNumber version, int buildNum)
			{
				var key = CreateVersionKey(version, buildNum);
				if (RegisteredVersions == null)
				{
					RegisteredVersions = new HashSet<String>();
				}
				// HashSet.Add returns false for a key already present, so a repeated registration
				// leaves the set unchanged and is only logged.
				var result = RegisteredVersions.Add(key);
				if (!result)
				{
					Logger.CommonLogger.LogVerbose("skipped registering key: {0}, already present", key);
				}
			}

			private string CreateVersionKey(OracleReleaseNumber version, int buildNum)
			{
				// Joins the version's string form and the build number with an underscore; for
				// example, a version printing as 2.1 with build 300 gives 2.1_300.
				return StringHelper.SafeFormat("{0}_{1}", version, buildNum);
			}

			/// <summary>
			/// Null until the first registration for this session.
			/// </summary>
			private HashSet<string> RegisteredVersions { get; set; }
		}
		#endregion
		
		#region Data members (static)
		/// <summary>
		/// Protects the dictionary from concurrent access.
		/// </summary>
		static readonly object s_lock = new object();

		/// <summary>
		/// Holds per-session information.
		/// </summary>
		static Dictionary<String, WebAppSessionInfo> s_sessionInfoCollection =
				new Dictionary<String, WebAppSessionInfo>();
		#endregion

		#region Public methods (static)
		/// <summary>
		/// Gets the <see cref="WebAppModuleConnection.EstablishConnection()">connection attempt</see>
		/// flag for the <paramref name="key">session</paramref>..
		/// </summary>
		/// <param name="key">the session key.</param>
		/// <returns>true, if a connection attempt has been performed; otherwise false.</returns>
		public static bool GetConnectionAttempted(WebAppKey key)
		{
			WebAppSessionInfo sessionInfo;
			lock (s_lock)
			{
				// An unknown key answers false and does not create an entry.
				if (s_sessionInfoCollection.TryGetValue(key.Key, out sessionInfo))
				{
					return sessionInfo.ConnectionAttempted;
				}
				return false;
			}
		}

		/// <summary>
		/// Sets the <see cref="WebAppModuleConnection.EstablishConnection()">connection attempt</see>
		/// flag for the <paramref name="key">session</paramref>..
		/// </summary>
		/// <param name="key">the session key.</param>
		public static void SetConnectionAttempted(WebAppKey key)
		{
			lock (s_lock)
			{
				WebAppSessionInfo sessionInfo;

				if (s_sessionInfoCollection.TryGetValue(key.Key, out sessionInfo))
				{
					sessionInfo.ConnectionAttempted = true;
				}
				else
				{
					// A session first seen here starts with no registered versions.
					sessionInfo = new WebAppSessionInfo();
					
					sessionInfo.ConnectionAttempted = true;
					s_sessionInfoCollection.Add(key.Key, sessionInfo);
				}
			}
		}

		/// <summary>
		/// Indicates if given client/server version pair is registered for mismatch.
		/// </summary>
		/// <param name="key">WebappModule holder, to differentiate one WebApp session from another.</param>
		/// <param name="version">client version.</param>
		/// <param name="buildNum">client/server build number.</param>
		/// <returns>true, if mismatch is registered for given version pair;otherwise false.</returns>
		public static bool IsVersionMismatchRegistered(WebAppKey key, OracleReleaseNumber version, int buildNum)
		{
			// Arguments are checked before the lock is taken, so a null argument throws without
			// touching the dictionary.
			if (key == null)
			{
				throw new ArgumentNullException("key");
			}
			if (version == null)
			{
				throw new ArgumentNullException("version");
			}
			lock (s_lock)
			{
				WebAppSessionInfo sessionInfo;
				if (s_sessionInfoCollection.TryGetValue(key.Key, out sessionInfo))
				{
					return sessionInfo.IsVersionMismatchRegistered(version, buildNum);
				}
				return false;
			}
		}

		/// <summary>
		/// Notes the given client version as one being allowed to run against newer server version.
		/// </summary>
		/// <param name="key">WebappModule holder, to differentiate one WebApp session from another.</param>
		/// <param name="version">client version.</param>
		/// <param name="buildNum">client/server build number.</param>
		public static void RegisterVersionMismatch(WebAppKey key, OracleReleaseNumber version, int buildNum)
		{
			if (key == null)
			{
				throw new ArgumentNullException("key");
			}
			if (version == null)
			{
				throw new ArgumentNullException("version");
			}
			lock (s_lock)
			{
				WebAppSessionInfo sessionInfo;
				if (s_sessionInfoCollection.TryGetValue(key.Key, out sessionInfo))
				{
					sessionInfo.RegisterVersionMismatch(version, buildNum);
				}
				else
				{
					// The first registration for a session creates its entry, whose connection
					// flag starts as false.
					sessionInfo = new WebAppSessionInfo();
					sessionInfo.RegisterVersionMismatch(version, buildNum);
					s_sessionInfoCollection.Add(key.Key, sessionInfo);					
				}
			}
		}
		#endregion
	}
}
