/*
 * Checks LovCache against a workbook from a new Excel instance, with the list sheet created hidden
 * before the cache is built over it. Building the cache compares the layout stamp in A1 with "3":
 * an older stamp "2" gets the sheet cleared and restamped, while a matching stamp leaves its cells
 * alone. Terminate removes the named ranges listed in column A, after which GetLayoutVersion
 * reports an empty string, as for a new workbook.
 */
using Microsoft.Office.Interop.Excel;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.cache;
using Xunit;

namespace Tests.Part006
{
    /// <summary>
    /// The list-of-values cache kept on the workbook's hidden "_ADFDI_LOV" sheet.
    /// </summary>
    [Collection("ExcelApplication")]
    public class LovCacheTests
    {
        /// <summary>
        /// The new instance is registered with ExcelApplication before Instance wraps the workbook
        /// it adds; the collection attribute keeps these tests from running in parallel with others
        /// that set the same static.
        /// </summary>
        private static ExcelWorkbook NewBook()
        {
            var app = new ApplicationClass();
            ExcelApplication.SetInteropApplication(app);
            return ExcelApplication.Instance.GetWorkbook(app.Workbooks.Add());
        }

        [Fact]
        public void SheetOfAnOlderLayoutIsClearedAndStamped()
        {
            ExcelWorkbook book = NewBook();
            // A new workbook has no list sheet yet, so the version read back is empty rather than
            // a number.
            Assert.Equal(string.Empty, LovCache.GetLayoutVersion(book));

            ExcelWorksheet sheet = book.FindOrCreateHiddenWorksheet("_ADFDI_LOV", false);
            // The stamp "2" marks an older layout, and C5 holds an item that must not survive it.
            sheet.GetRange("$A$1").Value2 = "2";
            sheet.GetRange("$C$5").Value2 = "stale item";

            // The constructor alone does the check, so the instance is not kept; its effect is on
            // the sheet.
            new LovCache(sheet);

            Assert.Equal("3", LovCache.GetLayoutVersion(book));
            Assert.Null(sheet.GetRange("$C$5").Value2);
        }

        [Fact]
        public void SheetOfTheCurrentLayoutKeepsItsItems()
        {
            ExcelWorkbook book = NewBook();
            ExcelWorksheet sheet = book.FindOrCreateHiddenWorksheet("_ADFDI_LOV", false);
            // This stamp equals the current layout, so the constructor has nothing to clear and C5
            // stays.
            sheet.GetRange("$A$1").Value2 = "3";
            sheet.GetRange("$C$5").Value2 = "kept item";

            new LovCache(sheet);

            Assert.Equal("kept item", sheet.GetRange("$C$5").Value2);
        }

        [Fact]
        public void TerminateRemovesTheListedNamesAndTheSheet()
        {
            ExcelWorkbook book = NewBook();
            ExcelWorksheet sheet = book.FindOrCreateHiddenWorksheet("_ADFDI_LOV", false);
            var cache = new LovCache(sheet);
            // Each cached list keeps its range name in column A of its first row, every second row.
            sheet.GetRange("$A$2").Value2 = "LovOne";
            sheet.GetRange("$B$2:$B$3").CreateOrUpdateNamedRange("LovOne", false);
            sheet.GetRange("$A$4").Value2 = "LovTwo";
            sheet.GetRange("$B$4:$B$5").CreateOrUpdateNamedRange("LovTwo", false);

            // Proves the names exist before Terminate, so the null checks below show removal and
            // not mere absence.
            Assert.NotNull(book.FindNamedRange("LovTwo"));

            cache.Terminate();

            Assert.Null(book.FindNamedRange("LovOne"));
            Assert.Null(book.FindNamedRange("LovTwo"));
            Assert.Equal(string.Empty, LovCache.GetLayoutVersion(book));
        }
    }
}
