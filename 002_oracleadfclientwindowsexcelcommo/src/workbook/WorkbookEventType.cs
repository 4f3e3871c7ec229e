namespace oracle.adf.client.windows.excel.common.workbook
{
	/// <summary>
	/// Types of workbook events.
	/// </summary>
	public enum WorkbookEventType
	{
		/// <summary>
		/// Workbook was activated.
		/// </summary>
		Activate,

		/// <summary>
		/// Workbook was deactivated.
		/// </summary>
		Deactivate,

		/// <summary>
		/// Workbook was opened.
		/// </summary>
		Open,

		/// <summary>
		/// Workbook is about to be closed.
		/// </summary>
		BeforeClose
	}
}
