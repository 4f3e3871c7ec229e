/*
 * Client registry entry whose client type is set to Excel on construction.
 */
using oracle.adf.client.windows.common.clientregistry;

namespace oracle.adf.client.windows.excel.designtime
{
    internal sealed class ExcelRegistryEntry : ClientRegistryEntry
    {
        public ExcelRegistryEntry()
        {
            base.ClientType = "Excel";
        }
    }
}
