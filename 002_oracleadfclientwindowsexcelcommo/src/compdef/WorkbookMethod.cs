namespace oracle.adf.client.windows.excel.common.compdef
{
	/// <summary>
	/// Actions available on a workbook.
	/// </summary>
	public enum WorkbookMethod
	{
		/// <summary>
		/// Logs in.
		/// </summary>
		Login,

		/// <summary>
		/// Logs out.
		/// </summary>
		Logout,

		/// <summary>
		/// Clears all data.
		/// </summary>
		ClearAllData,

		/// <summary>
		/// Edits the options.
		/// </summary>
		EditOptions,

		/// <summary>
		/// Shows the about dialog.
		/// </summary>
		ViewAboutDialog
	}
}
