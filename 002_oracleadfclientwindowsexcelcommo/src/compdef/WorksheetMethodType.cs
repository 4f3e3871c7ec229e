namespace oracle.adf.client.windows.excel.common.compdef
{
	/// <summary>
	/// The type of action on worksheet same as in PageDef but as an enum value available at design time.
	/// </summary>
	public enum WorksheetMethodType
	{
		/// <summary>
		/// Executes the down sync method.
		/// </summary>
		DownSync,
		
		/// <summary>
		/// Executes the up sync method.
		/// </summary>
		UpSync,

		/// <summary>
		/// Displays the worksheet errors.
		/// </summary>
		DisplayWorksheetErrors
	}
}
