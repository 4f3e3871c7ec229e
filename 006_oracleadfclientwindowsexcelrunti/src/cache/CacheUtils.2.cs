namespace oracle.adf.client.windows.excel.runtime.cache
{
    using System;
    using oracle.adf.client.windows.excel.om.api;

    /// <summary>
    /// Contains utlity methods used by the menu override classes.
    /// </summary>
    internal static class CacheUtils
    {
        /// <summary>
        /// Retrieves version for each SettingsCache being used on the workbook. When a new
        /// SettingsCache class is added, it must be included in this list.
        /// </summary>
        /// <param name="workbook">the workbook from which to retrieve the versions.</param>
        internal static void GetCacheWorksheetVersions(ExcelWorkbook workbook, Action<string, string> AddVersion)
        {
            AddVersion("BC Metadata Cache Layout", BindingContainerMetadataCache.GetLayoutVersion(workbook));
            AddVersion("Dynamic Table Cache Layout", DynamicTableCache.GetLayoutVersion(workbook));
            AddVersion("LOV Cache Layout", LovCache.GetLayoutVersion(workbook));
            AddVersion("Workbook Cache Layout", WorkbookCache.GetLayoutVersion(workbook));
        }
    }
}
