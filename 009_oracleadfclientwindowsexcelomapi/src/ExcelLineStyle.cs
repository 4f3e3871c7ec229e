/*
 * Border line styles for ExcelRange.ApplyBorder. Each value equals the interop XlLineStyle value it
 * is cast to.
 */
namespace oracle.adf.client.windows.excel.om.api
{
	public enum ExcelLineStyle
	{
		CONTINUOUS = 1
	}
}
