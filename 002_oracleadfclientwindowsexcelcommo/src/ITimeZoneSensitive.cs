using System;

namespace oracle.adf.client.windows.excel.common
{
	/// <summary>
	/// Time zone handling support.
	/// </summary>
	public interface ITimeZoneSensitive
	{
        /// <summary>
        /// Indicate whether any time zone sensitive data is present.
        /// </summary>
        /// <remarks>
        /// Implementations return TzSensitivity.Unknown, TzSensitivity.No or TzSensitivity.Yes.
        /// </remarks>
		TzSensitivity CheckTzSensitivity();

        /// <summary>
        /// Convert time zone sensitive data on the implementer.
        /// </summary>
        /// <param name="previous">The previous time zone (server).</param>
        /// <param name="current">The current time zone (client).</param>
        /// <exception cref="ArgumentNullException">If either <paramref name="previous"/> or <paramref name="current"/> are null.</exception>
		void ConvertTimeZoneSensitiveData(TimeZoneInfo previous, TimeZoneInfo current);
	}
}
