/*
 * Options for invoking the spreadsheet application. The bits combine, so
 * NoScreenUpdating|NoDisplayAlerts is 6.
 */
using System;
namespace oracle.adf.client.windows.excel.om.api
{
	[Flags]
	public enum AppInvokeFlags
	{
		None = 0,
		WithWaitPointer = 1,
		NoScreenUpdating = 2,
		NoDisplayAlerts = 4
	}
}
