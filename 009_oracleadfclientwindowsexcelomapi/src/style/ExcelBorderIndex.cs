/*
 * Cell border sides, numbered from 1, so Right is 2 and DiagonalUp is 6.
 */
namespace oracle.adf.client.windows.excel.om.api.style
{
	internal enum ExcelBorderIndex
	{
		Left = 1,
		Right,
		Top,
		Bottom,
		DiagonalDown,
		DiagonalUp
	}
}
