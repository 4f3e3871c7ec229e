using oracle.adf.client.windows.common.clientregistry;

namespace oracle.adf.client.windows.excel.designtime
{
  internal sealed class ExcelRegistryEntry : ClientRegistryEntry
  {
    public ExcelRegistryEntry()
    {
      ClientType = "Excel";
    }
  }
}
