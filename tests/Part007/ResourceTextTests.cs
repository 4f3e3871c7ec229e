/*
 * Checks that the message shown for a project that cannot be loaded includes the project name. A
 * Windows Forms timer polls every 100 ms for modal forms that have no result yet. It records each
 * form's title and the text of every nested control, then closes the form with OK, so the modal
 * dialog cannot block the test thread. Headless mode is on while the workbook is enabled, off
 * while the project is set, and restored in finally. The assertion runs afterwards, against the
 * recorded texts.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.excel.common.workbook;
using oracle.adf.client.windows.excel.designtime;
using oracle.adf.client.windows.excel.om.api;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace Tests.Part007
{
    /// <summary>The designer's resource texts as the user reads them in its messages.</summary>
    [Collection("ExcelApplication")]
    public class ResourceTextTests
    {
        /// <summary>
        /// Pre-order flattening of the control tree: each child, then all of its descendants. For a
        /// form holding a panel that contains a label, this yields the panel, then the label.
        /// </summary>
        private static IEnumerable<Control> AllControls(Control parent) =>
            parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(AllControls(c)));

        [Fact]
        public void CannotLoadProjectMessageNamesTheProject()
        {
            ExcelApplication.SetInteropApplication(new Excel.Application());
            ExcelWorkbook workbook = ExcelApplication.Instance.OpenNewWorkbook();
            HeadlessMode headless = ClientInfo.Instance.Headless;
            bool wasHeadless = headless.Enabled;
            headless.Enabled = true; // no prompts while the workbook is enabled for design
            var shown = new List<string>();
            // This timer ticks from the UI thread's message loop. A modal dialog runs its own
            // message loop, so Tick still fires while the dialog blocks the setter call below.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // ToList takes a snapshot before any form is closed. Checking for
                // DialogResult.None skips forms already answered on an earlier tick.
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.DialogResult == DialogResult.None).ToList())
                {
                    shown.Add(f.Text + " | " + string.Join(" | ", AllControls(f).Select(c => c.Text).Where(t => !string.IsNullOrEmpty(t))));
                    // Setting DialogResult on a modal form ends its ShowDialog with that result.
                    f.DialogResult = DialogResult.OK;
                }
            };
            WorkbookDesigner designer = null;
            try
            {
                WorkbookConverter.EnableWorkbook(workbook);
                designer = new WorkbookDesigner(workbook);
                designer.WorkbookSettings.ApplicationHomeFolder = PageDefinitionTests.SampleAppHome();
                headless.Enabled = false; // the message is shown to the user
                timer.Start();
                designer.WorkbookSettings.Project = "NoSuchProject"; // as the author sets it in the workbook properties
                Assert.False(designer.JdevProject.IsValid);
            }
            finally
            {
                // The timer stops before headless mode is restored, so no late tick acts on a
                // dialog shown after the test.
                timer.Stop();
                headless.Enabled = wasHeadless;
                if (designer != null)
                {
                    designer.Dispose();
                }
            }
            // Passes if any recorded dialog text contains the name.
            Assert.Contains(shown, t => t.Contains("NoSuchProject"));
        }
    }
}
