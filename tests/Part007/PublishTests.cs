/*
 * Checks that publishing a design-enabled workbook produces a runtime copy and leaves the source
 * workbook unchanged. Each test instance copies the sample application tree into its own temporary
 * folder, and Dispose deletes that folder, because publishing writes into the application folder.
 * The test sets the designer's settings to point at that copy and publishes to a file inside it.
 * It then reopens the published file and checks its startup mode, version stamp, cleared design
 * settings and reserved sheets, and finally checks the designer's own settings. Headless mode is
 * switched on for the run and put back in the finally block.
 */
using System;
using System.IO;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.uimetadata;
using oracle.adf.client.windows.excel.common.workbook;
using oracle.adf.client.windows.excel.designtime;
using oracle.adf.client.windows.excel.om.api;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace Tests.Part007
{
    /// <summary>
    /// Publishing writes a runtime copy of the designed workbook: design-only settings cleared,
    /// a published version stamped, reserved sheets very hidden, the source left as it was.
    /// </summary>
    [Collection("ExcelApplication")]
    public class PublishTests : IDisposable
    {
        /// <summary>
        /// The GUID in "N" format gives 32 hex digits with no dashes. xUnit builds a new instance
        /// for each test, so every test gets a separate folder and parallel runs cannot share
        /// files.
        /// </summary>
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "publish-" + Guid.NewGuid().ToString("N"));

        public PublishTests()
        {
            // A copy, since publishing writes the client registry into the web pages folder.
            CopyTree(PageDefinitionTests.SampleAppHome(), m_dir);
        }

        /// <summary>
        /// Recursive delete removes the copied tree and the published workbook together, since the
        /// target file is written inside m_dir.
        /// </summary>
        public void Dispose()
        {
            Directory.Delete(m_dir, true);
        }

        /// <summary>
        /// Depth-first copy. The target directory is created before its contents are listed, so
        /// empty source folders still appear in the copy. File.Copy does not overwrite, which is
        /// fine here because every target folder is new.
        /// </summary>
        private static void CopyTree(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
            {
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            }
            foreach (string dir in Directory.GetDirectories(from))
            {
                CopyTree(dir, Path.Combine(to, Path.GetFileName(dir)));
            }
        }

        [Fact]
        public void PublishedCopyIsPreparedForRuntime()
        {
            // ExcelApplication is process-wide, so each test installs a fresh interop application
            // before opening any workbook. The ExcelApplication collection keeps these tests from
            // running in parallel.
            ExcelApplication.SetInteropApplication(new Excel.Application());
            ExcelWorkbook source = ExcelApplication.Instance.OpenNewWorkbook();
            HeadlessMode headless = ClientInfo.Instance.Headless;
            // ClientInfo.Instance is shared across tests, so the previous setting is kept and
            // restored in finally.
            bool wasHeadless = headless.Enabled;
            headless.Enabled = true;
            // Starts as null so finally disposes the designer only if its constructor got that
            // far.
            WorkbookDesigner designer = null;
            try
            {
                WorkbookConverter.EnableWorkbook(source);
                designer = new WorkbookDesigner(source);
                designer.WorkbookSettings.ApplicationHomeFolder = m_dir;
                designer.WorkbookSettings.Project = "ViewController";
                designer.WorkbookSettings.WebPagesFolder = Path.Combine("ViewController", "public_html");
                designer.WorkbookSettings.WebAppRoot = "http://server.example/app";

                string target = Path.Combine(m_dir, "published.xlsx");
                // The helper reads from the open source workbook object, not from a file, and
                // writes the runtime copy to target.
                new CommandLinePublishHelper(source, target).Publish();

                ExcelWorkbook published = ExcelApplication.Instance.OpenWorkbook(target, true);
                WorkbookStartupInfo info = new WorkbookStartupInfo(published);
                Assert.Equal(StartupMode.Runtime, info.Mode);
                Assert.False(string.IsNullOrEmpty(info.PublishedVersion));
                // The settings are rebuilt from the published file's own workbook metadata item,
                // so these asserts see what was written, not the designer's in-memory values.
                WorkbookSettings settings = new WorkbookSettings(new UIMetadataMgr(published).FindWorkbookMetadataItem(), info);
                // The `?? string.Empty` lets either null or empty count as cleared.
                Assert.Equal(string.Empty, settings.ApplicationHomeFolder ?? string.Empty);
                Assert.Equal(string.Empty, settings.Project ?? string.Empty);
                Assert.Equal(string.Empty, settings.WebPagesFolder ?? string.Empty);
                Assert.Equal(string.Empty, settings.WebAppRoot ?? string.Empty);
                // A reserved sheet may be absent or very hidden. The sheet name is passed as the
                // assert message so a failure shows which sheet broke the rule.
                foreach (string name in DIConstants.AdfdiReservedSheetNames)
                {
                    ExcelWorksheet sheet = published.GetWorksheetByName(name);
                    Assert.True(sheet == null || sheet.Visibility == ExcelWorksheetVisibility.VeryHidden, name);
                }

                // The source designer still holds the values set above, which shows publishing did
                // not change the source settings.
                Assert.Equal(m_dir, designer.WorkbookSettings.ApplicationHomeFolder);
                Assert.Equal("http://server.example/app", designer.WorkbookSettings.WebAppRoot);
            }
            finally
            {
                if (designer != null)
                {
                    designer.Dispose();
                }
                // Restored after the designer is disposed, so disposal runs under the headless
                // setting the test used.
                headless.Enabled = wasHeadless;
            }
        }
    }
}
