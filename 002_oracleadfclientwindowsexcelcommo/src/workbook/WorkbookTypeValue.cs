namespace oracle.adf.client.windows.excel.common.workbook
{
	/// <summary>
	/// The type of a workbook.
	/// </summary>
	public enum WorkbookTypeValue
	{
		/// <summary>
		/// The workbook does not contain ADF translation - it is not integrated.
		/// </summary>
		NonIntegrated,

		/// <summary>
		/// The workbook is a document-level workbook.
		/// </summary>
		Dls,

		/// <summary>
		/// The workbook is an application module-level workbook.
		/// </summary>
		Alai,
	}
}
