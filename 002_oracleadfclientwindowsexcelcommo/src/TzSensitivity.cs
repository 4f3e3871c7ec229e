namespace oracle.adf.client.windows.excel.common
{
	/// <summary>
	/// Whether time zone sensitive data is present.
	/// </summary>
	public enum TzSensitivity
	{
		/// <summary>
		/// It is not known whether time zone sensitive data is present.
		/// </summary>
		Unknown,

		/// <summary>
		/// Time zone sensitive data is present.
		/// </summary>
		Yes,

		/// <summary>
		/// No time zone sensitive data is present.
		/// </summary>
		No
	}
}
