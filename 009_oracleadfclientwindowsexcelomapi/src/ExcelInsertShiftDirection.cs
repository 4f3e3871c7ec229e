/*
 * Gives the direction the existing cells move on insertion. ShiftToRight is 0 and ShiftDown is 1.
 */
namespace oracle.adf.client.windows.excel.om.api
{
	public enum ExcelInsertShiftDirection
	{
		ShiftToRight,
		ShiftDown
	}
}
