/*
 * Holds the wrapper whose costly interop properties each derived cache stores.
 */
namespace oracle.adf.client.windows.excel.om.api.cache
{
  /// <summary>
  /// Base class for all cached properties across ExcelWorkbook and ExcelWorksheet
  /// </summary>
  abstract class ExcelInteropCache
  {
    internal ExcelInteropWrapper Owner { get; private set; }

    protected ExcelInteropCache(ExcelInteropWrapper owner)
    {
      Owner = owner;
    }
  }
}
