/*
 * Drives workbook-level services against a new host workbook in each test. NewWorkbook installs a
 * new interop application on the ExcelApplication singleton and opens a workbook.
 * NewEnabledWorkbook also enables that workbook with headless mode switched on only for the call.
 * The tests write a definition through one metadata manager and reload it through a second, check
 * type and start-up classification before and after enabling, and check the start-up mode codes.
 * They also cover how the recorded release is compared with the client's release and raised to it.
 */
using System;
using System.Linq;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.version;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.uimetadata;
using oracle.adf.client.windows.excel.common.workbook;
using oracle.adf.client.windows.excel.om.api;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace Tests.Part002
{
    /// <summary>
    /// Workbook-level jobs over the host stand-in: the stored component definitions, enabling a
    /// plain workbook, start-up classification and release compatibility. ExcelApplication is one
    /// per process, so these run in the collection the other host tests use.
    /// </summary>
    [Collection("ExcelApplication")]
    public class WorkbookTests
    {
        private static ExcelWorkbook NewWorkbook()
        {
            // Each call installs a new Application on the singleton before opening a workbook
            // through it.
            ExcelApplication.SetInteropApplication(new Excel.Application());
            return ExcelApplication.Instance.OpenNewWorkbook();
        }

        private static ExcelWorkbook NewEnabledWorkbook()
        {
            ExcelWorkbook workbook = NewWorkbook();
            HeadlessMode headless = ClientInfo.Instance.Headless;
            bool wasHeadless = headless.Enabled;
            headless.Enabled = true; // the enable prompt is answered Yes
            try
            {
                // EnableWorkbook must return the same workbook instance it was given.
                Assert.Same(workbook, WorkbookConverter.EnableWorkbook(workbook));
            }
            finally
            {
                // Restored in finally so a failing enable does not leave headless mode on for
                // later tests in the collection.
                headless.Enabled = wasHeadless;
            }
            return workbook;
        }

        [Fact]
        public void WorkbookDefinitionIsWrittenToTheMetadataSheetAndReadBack()
        {
            ExcelWorkbook workbook = NewWorkbook();
            Workbook def = XmlComponentUtils.CreateWorkbook();
            def.ApplicationHomeFolder = "/apps/home";
            // Enough parameters that the XML passes the per-cell limit and goes to an overflow row.
            def.Parameters = Enumerable.Range(0, 2000)
                .Select(i => new WorkbookParameter { Parameter = "parameter" + i.ToString("D4") + new string('x', 20) })
                .ToArray();
            // Assigning Workbook writes the definition into the workbook; this manager is then
            // dropped, so the read-back depends only on what was stored.
            new WorkbookMetadata(new UIMetadataMgr(workbook)).Workbook = def;

            UIMetadataMgr reloaded = new UIMetadataMgr(workbook);
            // A second manager starts empty, and LoadUIMetadata reads the stored definition back
            // from the workbook.
            reloaded.LoadUIMetadata();
            Workbook back = reloaded.WorkbookMetadata.Workbook;

            Assert.Equal(def.WorkbookID, back.WorkbookID);
            Assert.Equal("/apps/home", back.ApplicationHomeFolder);
            // RemoteServletPath is not assigned in this test, so this value comes from
            // CreateWorkbook or from the read-back.
            Assert.Equal("/adfdiRemoteServlet", back.RemoteServletPath);
            // Assert.Equal compares the two sequences in order, so all 2000 names must come back
            // in their original sequence.
            Assert.Equal(def.Parameters.Select(p => p.Parameter), back.Parameters.Select(p => p.Parameter));
        }

        [Fact]
        public void PlainWorkbookIsEnabledOnceAndClassifiedByItsStartupInfo()
        {
            ExcelWorkbook plain = NewWorkbook();
            // A workbook that was never enabled classifies as NonIntegrated and does not count as
            // an enabled workbook.
            Assert.Equal(WorkbookTypeValue.NonIntegrated, new WorkbookType(plain).Value);
            Assert.False(WorkbookStartupInfo.IsAdfdiEnabledWorkbook(plain));

            ExcelWorkbook workbook = NewEnabledWorkbook();
            WorkbookType type = new WorkbookType(workbook);
            Assert.Equal(WorkbookTypeValue.Alai, type.Value);
            Assert.True(WorkbookStartupInfo.IsAdfdiEnabledWorkbook(workbook));
            // Enabling records the client's release as the enabled version.
            Assert.Equal(AdfdiVersionInfo.ClientReleaseVersion.ToString(), type.StartupInfo.EnabledVersion.ToString());
            // Enabling an already enabled workbook throws AdfdiException.
            Assert.Throws<AdfdiException>(() => WorkbookConverter.EnableWorkbook(workbook));

            // The mode is stored as a case-sensitive code; anything else reads back as None.
            WorkbookStartupInfo info = new WorkbookStartupInfo(workbook);
            Assert.Equal(StartupMode.None, info.Mode);
            // SetMode writes to the workbook, so a new WorkbookStartupInfo sees "DT" as
            // Designtime.
            info.SetMode("DT");
            Assert.Equal(StartupMode.Designtime, new WorkbookStartupInfo(workbook).Mode);
            // Lowercase "rt" is not a valid code, so it reads back as None and IsValidMode rejects
            // it.
            info.SetMode("rt");
            Assert.Equal(StartupMode.None, new WorkbookStartupInfo(workbook).Mode);
            Assert.False(WorkbookStartupInfo.IsValidMode("rt"));
        }

        [Fact]
        public void ClientCompatibilityCountsTheMajorReleaseAndOnlyRaisesTheRecordedRelease()
        {
            ExcelWorkbook workbook = NewEnabledWorkbook();
            WorkbookStartupInfo info = new WorkbookStartupInfo(workbook);
            ClientCompatibilty compatibility = new ClientCompatibilty(workbook, info);
            OracleReleaseNumber client = AdfdiVersionInfo.ClientReleaseVersion;

            // One major release above the client is incompatible.
            info.ReleaseVersion = new OracleReleaseNumber((client.MajorRelease + 1) + ".0.0.0.0");
            Assert.False(compatibility.IsClientReleaseNumberCompatible());
            // EnsureClientReleaseNumberIsSet leaves this higher recorded number unchanged.
            compatibility.EnsureClientReleaseNumberIsSet();
            Assert.Equal((client.MajorRelease + 1) + ".0.0.0.0", new WorkbookStartupInfo(workbook).ReleaseVersion.ToString());

            // Same major release with a higher second element is still compatible.
            info.ReleaseVersion = new OracleReleaseNumber(client.MajorRelease + ".99.0.0.0");
            Assert.True(compatibility.IsClientReleaseNumberCompatible());

            // An older major release is raised to the client's full release number by the next
            // call.
            info.ReleaseVersion = new OracleReleaseNumber(client.MajorRelease - 1 + ".0.0.0.0");
            compatibility.EnsureClientReleaseNumberIsSet();
            Assert.Equal(client.ToString(), new WorkbookStartupInfo(workbook).ReleaseVersion.ToString());
        }
    }
}
