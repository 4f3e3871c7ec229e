/*
 * Supplies client information for the add-in by returning the shared icon from Logo.AdfdiIcon.
 */
using System.Drawing;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common_internal.logo;

namespace oracle.adf.client.windows.excel.common
{
    public sealed class ExcelClientInfo : ClientInfo
    {
        public override Icon GetIcon()
        {
            return Logo.AdfdiIcon;
        }
    }
}
