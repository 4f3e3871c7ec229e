/*
 * Gives the direction the remaining cells move after a deletion. ShiftUp is 0.
 */
namespace oracle.adf.client.windows.excel.om.api
{
	public enum ExcelDeleteShiftDirection
	{
		ShiftUp,
		ShiftToLeft
	}
}
