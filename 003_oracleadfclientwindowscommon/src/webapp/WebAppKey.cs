/*
 * Wraps a Uri so its absolute form serves as the string under which WebAppSessionManager stores
 * per-session flags; two keys whose URIs share the same absolute form share one entry.
 */
using System;
using oracle.adf.client.windows.common.version;

namespace oracle.adf.client.windows.common.webapp
{
	/// <summary>
	/// This class defines a key to distinguish web application users in the
	/// client process.
	/// </summary>
	public sealed class WebAppKey
	{
		System.Uri m_uri;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="uri">the <see cref="Uri"/>.</param>
		public WebAppKey(System.Uri uri)
		{
			m_uri = uri;
		}

		/// <summary>
		/// Gets the key as a string
		/// </summary>
		public string Key
		{
			get
			{
				return m_uri.AbsoluteUri;
			}
		}
	}	// end WebAppKey
}
