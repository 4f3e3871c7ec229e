/*
 * Sheet visibility levels, numbered 0 for Visible through 2 for VeryHidden.
 */
namespace oracle.adf.client.windows.excel.om.api
{
	public enum ExcelWorksheetVisibility
	{
		Visible = 0,
		Hidden = 1,
		VeryHidden = 2
	}
}
