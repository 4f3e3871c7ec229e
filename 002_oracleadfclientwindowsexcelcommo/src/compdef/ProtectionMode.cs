namespace oracle.adf.client.windows.excel.common.compdef
{
	/// <summary>
	/// Different behaviours for worksheet protection.
	/// </summary>
	public enum ProtectionMode
	{
		/// <summary>
		/// Do nothing; protection is left to the user.
		/// </summary>
		Off,

		/// <summary>
		/// Automatically protect any active editable worksheet.
		/// </summary>
		Automatic
	}
}
