/*
 * Colour kinds are numbered from 1, so the default value 0 names none of them.
 */
namespace oracle.adf.client.windows.excel.om.api.style
{
	public enum ExcelColorType
	{
		None = 1,
		Automatic,
		RGB
	}
}
