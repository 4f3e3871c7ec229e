using System;
using System.Linq;
using System.Reflection;
using Microsoft.Office.Tools.Ribbon;
using oracle.adf.client.windows.excel.client;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.uicomponent;
using Xunit;

namespace Tests.Part005
{
    /// <summary>
    /// An upload the server rejects, on the published workbook of the end-to-end tests: the row
    /// and the table keep the server's reason.
    /// </summary>
    [Collection("ExcelApplication")]
    public class UploadErrorTests : IClassFixture<AddInFixture>, IClassFixture<ServerProcess>
    {
        private readonly AddInFixture m_addIn;
        private readonly ServerProcess m_server;

        public UploadErrorTests(AddInFixture addIn, ServerProcess server)
        {
            m_addIn = addIn;
            m_server = server;
        }

        private static void Call(EndToEndTests e2e, string method, params object[] args) =>
            typeof(EndToEndTests).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(e2e, args);

        /// <summary>Clicks a runtime tab button in headless mode, where an error is counted, not shown.</summary>
        private void Click(string label)
        {
            object id = AddinConfiguration.AdfdiExcelAddinIdRuntime;
            var automation = (IAdfdiAutomationProxy)m_addIn.App.COMAddIns.Item(ref id).Object;
            automation.SetHeadlessMode(true);
            try
            {
                ((RibbonButtonClass)m_addIn.Ribbon.Tabs.SelectMany(t => t.Groups).SelectMany(g => g.Items).OfType<RibbonButton>()
                    .Single(b => b.Visible && b.Label == label)).PerformClick();
            }
            finally
            {
                automation.ResetHeadlessErrorCount();
                automation.SetHeadlessMode(false);
            }
        }

        [Fact]
        public void ARejectedUploadNamesTheServersReasonOnTheRowAndTheTable()
        {
            using (var e2e = new EndToEndTests(m_addIn, m_server))
            {
                Call(e2e, "OpenPublished", true);
                Click("Download");
                Assert.Equal("Kochhar", Convert.ToString(ExcelApplication.Instance.ActiveSheet.GetRange("F4").Value2));

                m_addIn.App.UserEdit(m_addIn.App.ActiveSheet.Range["F4"], null);
                Click("Upload");

                Assert.Equal("Row update failed.", Convert.ToString(ExcelApplication.Instance.ActiveSheet.GetRange("D4").Value2));
                var grid = (RTDataEntryGrid)WorkbookManager.Instance.CurrentAdfdiWorkbook.RuntimeController.GetActiveDIWorksheet().SheetComponents.Tables.Single();
                grid.SetRowOffset(1);
                Assert.Contains(grid.RowErrorsCache.GetCurrentRowSyncErrors(), m => m.Summary.Contains("LastName") && m.Summary.Contains("required"));
                Assert.Contains(grid.RowErrorsCache.TableErrors, m => m.Summary.Contains("LastName") && m.Summary.Contains("required"));
            }
        }
    }
}
