namespace oracle.adf.client.windows.excel.common.compdef
{
	/// <summary>
	/// Different valid names of events which are raised for worksheets.
	/// </summary>
	public enum WorksheetEventName
	{
		/// <summary>
		/// Identifies the Startup worksheet event.
		/// </summary>
		Startup,

		/// <summary>
		/// Identifies the Shutdown worksheet event.
		/// </summary>
		Shutdown,

		/// <summary>
		/// Identifies the Activate worksheet event.
		/// </summary>
		Activate,

		/// <summary>
		/// Identifies the Deactivate worksheet event.
		/// </summary>
		Deactivate
	}
}
