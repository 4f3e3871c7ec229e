/*
 * Border weights for ExcelRange.ApplyBorder. Each value equals the interop XlBorderWeight value it
 * is cast to.
 */
namespace oracle.adf.client.windows.excel.om.api
{
	public enum ExcelBorderWeight
	{
		MEDIUM = -4138
	}
}
