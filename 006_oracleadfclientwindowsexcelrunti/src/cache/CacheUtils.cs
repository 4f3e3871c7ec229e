/*
 * Gathers the layout version strings of four cache worksheets into a caller-supplied list as
 * label/value pairs. The pairs are added in a fixed order: binding container metadata, dynamic
 * table, list-of-values, then workbook cache.
 */
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.excel.om.api;
using System.Collections.Generic;

namespace oracle.adf.client.windows.excel.runtime.cache
{
  internal static class CacheUtils
  {
    internal static void GetCacheWorksheetVersions(ExcelWorkbook workbook,
                                                   List<KeyValuePair<string, string>> versions)
    {
      // Each label comes from the common resources and each value from that cache's static
      // GetLayoutVersion. The dynamic table version is an empty string when its sheet does not
      // exist.
      AddKVPToList(
              common.res.ExcelCommonResources.VersionsBcmetadataLayoutLabel,
              BindingContainerMetadataCache.GetLayoutVersion(workbook), versions);
      AddKVPToList(
              common.res.ExcelCommonResources.VersionsDynamictableCacheLayoutLabel,
              DynamicDataEntryGridCache.GetLayoutVersion(workbook), versions);
      AddKVPToList(
              common.res.ExcelCommonResources.VersionsLovCacheLayoutLabel,
              LovCache.GetLayoutVersion(workbook), versions);
      AddKVPToList(
              common.res.ExcelCommonResources.VersionsWorkbookCacheLayoutLabel,
              WorkbookCache.GetLayoutVersion(workbook), versions);
    }

    /// <summary>
    /// Appends without checking for duplicates. The caller owns the list, and any earlier entries
    /// are left in place.
    /// </summary>
    private static void AddKVPToList(string label, string val, List<KeyValuePair<string,string>> list)
    {
      list.Add(new KeyValuePair<string, string>(label, val));
    }
  }
}
