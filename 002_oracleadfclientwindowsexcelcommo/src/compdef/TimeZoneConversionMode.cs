namespace oracle.adf.client.windows.excel.common.compdef
{
	/// <summary>
	/// Modes of time zone conversion.
	/// </summary>
	public enum TimeZoneConversionMode
	{
		/// <summary>
		/// Automatically convert time zone sensitive data.
		/// </summary>
		Automatic,

		/// <summary>
		/// Do not automatically convert time zone sensitive data - client has to do it manually.
		/// </summary>
		Off
	};
}
