/*
 * Tests the health-check program's report and Fix against real registry keys and a per-test
 * temporary folder. Each test writes the keys its checks read, runs the check through
 * HealthCheckForm.WriteReportToFile or a HealthCheckReport, then reads the report text or the
 * registry back. ResultOf finds a check in the report by its item name and returns the line that
 * follows it. AnswerYesWhile lets FixProblems run past its Yes/No prompt without a user. Dispose
 * removes every key the tests may create, so each test starts from missing keys.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using oracle.adf.client.windows.excel.tools.healthcheck;
using Xunit;

namespace Tests.Part010
{
    /// <summary>
    /// The health-check program's two jobs (report to a file, Fix) on mono's file-based registry.
    /// Each test writes the keys its checks read and removes them afterwards.
    /// </summary>
    [Collection("registry")]
    public class HealthCheckTests : IDisposable
    {
        private const string NetKey = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full";
        private const string OfficeKey = @"SOFTWARE\Microsoft\Office\16.0";
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own folder under the
        /// temp path.
        /// </summary>
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "hc-" + Guid.NewGuid().ToString("N"));

        public HealthCheckTests()
        {
            Directory.CreateDirectory(m_dir);
        }

        public void Dispose()
        {
            // Passing false makes a missing key a no-op, so cleanup works whichever keys a test
            // actually created.
            Registry.LocalMachine.DeleteSubKeyTree(NetKey, false);
            Registry.LocalMachine.DeleteSubKeyTree(OfficeKey, false);
            Registry.CurrentUser.DeleteSubKeyTree(OfficeKey, false);
            Registry.CurrentUser.DeleteSubKeyTree(AddinKey, false);
            Registry.CurrentUser.DeleteSubKeyTree(VstaKey, false);
            Directory.Delete(m_dir, true);
        }

        private string WriteReport()
        {
            string file = Path.Combine(m_dir, "report.txt");
            using (HealthCheckForm form = new HealthCheckForm())
            {
                // The form is disposed before the file is read, and the report is returned as one
                // string.
                form.WriteReportToFile(file);
            }
            return File.ReadAllText(file);
        }

        private static string ResultOf(string report, string itemName)
        {
            // The text is split on '\n' and each trailing '\r' is trimmed, so both CRLF and LF
            // reports give the same lines.
            string[] lines = report.Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
            // The first line whose trimmed text equals the item name exactly is the header, and
            // the result sits on the next line, such as "...Failed\tLeftover registry keys found".
            int i = Array.FindIndex(lines, l => l.Trim() == itemName);
            Assert.True(i >= 0, itemName + " not in report");
            return lines[i + 1];
        }

        [Fact]
        public void ReportFollowsRegistryState()
        {
            // With no .NET key written, the .NET check must fail before the key exists.
            Assert.StartsWith("...Failed", ResultOf(WriteReport(), "Microsoft .NET Framework 4"));

            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(NetKey))
            {
                key.SetValue("Version", "4.8.03761");
                // Release is written as a DWord, not a string.
                key.SetValue("Release", 528040, RegistryValueKind.DWord);
            }
            string report = WriteReport();
            Assert.StartsWith("...Succeeded", ResultOf(report, "Microsoft .NET Framework 4"));
            Assert.Contains("4.8 or later", report);
        }

        private const string VstaKey = @"Software\Microsoft\VSTA\Solutions";

        [Fact]
        public void ReportFindsALeftoverKeyWhoseNameHasBraces()
        {
            // The subkey name keeps its braces, so the check must handle names with braces.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(VstaKey + @"\{1A2B3C4D-0000-0000-0000-000000000000}"))
            {
                // Only the ProductName value ties this key to the add-in.
                key.SetValue("ProductName", AdfdiInstallationChecker.ProductNameForSearch[0]);
            }
            Assert.Equal("...Failed\tLeftover registry keys found", ResultOf(WriteReport(), "Oracle ADF Desktop Integration Add-in for Excel installed"));
        }

        private const string AddinKey = @"Software\Microsoft\Office\Excel\Addins\Oracle.AdfdiExcelAddin";

        private static void AnswerYesWhile(Action action)
        {
            // Fix asks Yes/No first: answer Yes, as the user would.
            Timer answer = new Timer { Interval = 200 };
            // A WinForms timer ticks on this thread's message loop, and the modal message box
            // keeps that loop running while action waits. So every 200 ms, each open form whose
            // type is named MessageBoxForm is answered Yes.
            answer.Tick += (s, e) =>
            {
                // ToList copies the matches first, because setting DialogResult closes a modal
                // form and changes Application.OpenForms during the loop.
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                {
                    f.DialogResult = DialogResult.Yes;
                }
            };
            answer.Start();
            action();
            answer.Stop();
        }

        [Fact]
        public void FixEnablesTheAddinThatTheCheckThenFinds()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(AddinKey))
            {
                // A LoadBehavior of 2 is what makes the report see a fixable problem; Fix must
                // leave it at 3.
                key.SetValue("LoadBehavior", 2, RegistryValueKind.DWord);
            }
            HealthCheckReport report = new HealthCheckReport();
            Assert.True(report.IsFixableProblemFound);

            AnswerYesWhile(report.FixProblems);

            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(AddinKey))
            {
                Assert.Equal(3, Convert.ToInt32(key.GetValue("LoadBehavior")));
            }
            // Running the check again on the same report object shows that the fixed state clears
            // the problem.
            report.RunHealthCheck();
            Assert.False(report.IsFixableProblemFound);
        }

        [Fact]
        public void AddinInExcelsDisabledItemsIsHardDisabledAndFixRemovesIt()
        {
            // Excel is found through its install root holding an EXCEL.EXE with version information.
            File.Copy(typeof(HealthCheckForm).Assembly.Location, Path.Combine(m_dir, "EXCEL.EXE"));
            // The Path value points Excel's install root at the temp folder holding the copied
            // EXCEL.EXE.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(OfficeKey + @"\Excel\InstallRoot"))
            {
                key.SetValue("Path", m_dir);
            }
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(AddinKey))
            {
                // LoadBehavior is already 3, so Disabled is the problem Fix has to act on.
                key.SetValue("LoadBehavior", 3, RegistryValueKind.DWord);
            }
            string disabledItems = OfficeKey + @"\Excel\Resiliency\DisabledItems";
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(disabledItems))
            {
                // The value is the UTF-16 bytes of a path containing the lowercased product name
                // plus ".vsto".
                byte[] item = System.Text.Encoding.Unicode.GetBytes(@"c:\addins\" + AdfdiInstallationChecker.ProductNameForSearch[0].ToLowerInvariant() + ".vsto");
                key.SetValue("1A2B", item, RegistryValueKind.Binary);
            }
            HealthCheckReport report = new HealthCheckReport();
            Assert.True(report.IsFixableProblemFound);
            Assert.Contains(report.PrimarySettings, i => i.Result == HealthCheckResult.Failed && i.EnglishComment == "Disabled");

            AnswerYesWhile(report.FixProblems);

            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(disabledItems))
            {
                // Fix has to remove the matching value, which leaves DisabledItems with no values.
                Assert.Empty(key.GetValueNames());
            }
        }
    }
}
