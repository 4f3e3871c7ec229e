/*
 * Checks the about box's data gathering against a live Excel instance: after an interop
 * application is set and a new workbook opened, DialogUtils fills the versions and properties
 * lists, and the test asserts that no error was queued. Headless mode is switched on around the
 * calls and restored in finally, so the shared setting returns to its earlier value even when an
 * assertion fails.
 */
using System.Collections.Generic;
using System.Linq;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.excel.common.res;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.om.api;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace Tests.Part002
{
    /// <summary>
    /// xUnit runs tests that share this collection name one at a time, which matters because
    /// ExcelApplication.Instance and the headless setting are shared.
    /// </summary>
    [Collection("ExcelApplication")]
    public class AboutBoxTests
    {
        [Fact]
        public void VersionsAndPropertiesTabsAreFilledWithoutErrors()
        {
            ExcelApplication.SetInteropApplication(new Excel.Application());
            ExcelWorkbook workbook = ExcelApplication.Instance.OpenNewWorkbook();
            HeadlessMode headless = ClientInfo.Instance.Headless;
            bool wasHeadless = headless.Enabled;
            headless.Enabled = true; // a failure is queued instead of shown
            try
            {
                var versions = new List<KeyValuePair<string, string>>();
                var properties = new List<KeyValuePair<string, string>>();
                string copyright;
                DialogUtils.PopulateVersions(workbook, versions);
                DialogUtils.PopulateProperties(typeof(DialogUtils).Assembly, "the add-in", workbook, properties, out copyright);

                Assert.Equal(0, headless.ErrorCount);
                // Loaded assemblies are listed when their names match the filter only.
                Assert.Contains(versions, kv => kv.Key == "mscorlib");
                Assert.DoesNotContain(versions, kv => kv.Key.StartsWith("xunit"));
                Assert.False(string.IsNullOrEmpty(copyright));
                Assert.Contains(properties, kv => kv.Key == ExcelCommonResources.PropertiesTimeZoneRulesLabel);
            }
            finally
            {
                headless.Enabled = wasHeadless;
            }
        }
    }
}
