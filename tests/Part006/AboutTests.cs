using System.Collections.Generic;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace Tests.Part006
{
    [Collection("ExcelApplication")]
    public class AboutTests
    {
        [Fact]
        public void RuntimeAboutPropertiesAreFilledWithoutErrors()
        {
            // A new Excel instance backs ExcelApplication for this test.
            ExcelApplication.SetInteropApplication(new Excel.Application());
            ExcelWorkbook workbook = ExcelApplication.Instance.OpenNewWorkbook();
            HeadlessMode headless = ClientInfo.Instance.Headless;
            // The previous headless setting is saved so the finally block can restore it for later
            // tests.
            bool wasHeadless = headless.Enabled;
            headless.Enabled = true; // a failure is queued instead of shown
            try
            {
                // As ExcelController.About reads them: from the runtime assembly.
                var properties = new List<KeyValuePair<string, string>>();
                string copyright;
                DialogUtils.PopulateProperties(typeof(ExcelController).Assembly, "the add-in", workbook, properties, out copyright);

                // Headless mode queues failures, so a count of zero means no property failed.
                Assert.Equal(0, headless.ErrorCount);
                Assert.False(string.IsNullOrEmpty(copyright));
            }
            finally
            {
                headless.Enabled = wasHeadless;
            }
        }
    }
}
