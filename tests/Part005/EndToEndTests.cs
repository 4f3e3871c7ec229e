using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Office.Tools.Ribbon;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.excel.client;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.designtime;
using oracle.adf.client.windows.excel.designtime.pagedef;
using oracle.adf.client.windows.excel.designtime.propertysheet;
using oracle.adf.client.windows.excel.designtime.uicomponent;
using oracle.adf.client.windows.excel.om.api;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;
using Timer = System.Windows.Forms.Timer;
using Action = System.Action;

namespace Tests.Part005
{
    /// <summary>The server stand-in as its own process on a free loopback port.</summary>
    public sealed class ServerProcess : IDisposable
    {
        private readonly Process m_process;

        public string WebAppRoot { get; private set; }

        public ServerProcess()
        {
            // Port 0 lets the system choose a free loopback port, which is read back and then
            // released for the child process to bind.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            m_process = new Process
            {
                StartInfo = new ProcessStartInfo("mono",
                    "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ServerStandIn.exe") + "\" " + port)
                { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true },
            };
            // Set from the output handler, which runs on another thread, while the constructor
            // waits on it.
            var ready = new ManualResetEventSlim();
            m_process.OutputDataReceived += (s, e) =>
            {
                // The first output line with this prefix marks the server as ready.
                if (e.Data != null && e.Data.StartsWith("server stand-in:", StringComparison.Ordinal))
                {
                    ready.Set();
                }
            };
            // Error output is read and discarded; reading it keeps a full redirected pipe from
            // stalling the child.
            m_process.ErrorDataReceived += (s, e) => { };
            m_process.Start();
            m_process.BeginOutputReadLine();
            m_process.BeginErrorReadLine();
            // Built from the chosen port and passed to the workbooks as their web application
            // root.
            WebAppRoot = "http://127.0.0.1:" + port + "/SampleApp";
            // Waits up to 60 seconds; on timeout the process is killed and disposed before
            // throwing, because a constructor that throws hands no object to the fixture for later
            // disposal.
            if (!ready.Wait(TimeSpan.FromSeconds(60)))
            {
                Dispose();
                throw new InvalidOperationException("the server stand-in did not start");
            }
        }

        public void Dispose()
        {
            // Kills the process only if it is still running; WaitForExit and Dispose follow in
            // either case.
            if (!m_process.HasExited)
                m_process.Kill();
            m_process.WaitForExit();
            m_process.Dispose();
        }
    }

    /// <summary>
    /// The add-in's main jobs as a user does them on the host stand-in: a workbook designed against
    /// the server stand-in's sample project and published, then opened in the runtime, logged in,
    /// downloaded, edited and uploaded.
    /// </summary>
    [Collection("ExcelApplication")]
    public class EndToEndTests : IClassFixture<AddInFixture>, IClassFixture<ServerProcess>, IDisposable
    {
        private readonly AddInFixture m_addIn;
        private readonly ServerProcess m_server;
        /// <summary>
        /// Per-instance folder for the copied sample and the published file.
        /// </summary>
        internal readonly string m_dir = Path.Combine(Path.GetTempPath(), "e2e-" + Guid.NewGuid().ToString("N"));

        public EndToEndTests(AddInFixture addIn, ServerProcess server)
        {
            m_addIn = addIn;
            m_server = server;
            m_addIn.Bind();
            // Snapshot of the open workbooks, so Dispose closes only the ones the test added.
            m_openBefore = m_addIn.App.Workbooks.Cast<Excel.Workbook>().ToList();
        }

        private readonly List<Excel.Workbook> m_openBefore;

        /// <summary>Closes the workbooks the test opened and deletes its folder.</summary>
        public void Dispose()
        {
            foreach (Excel.Workbook book in m_addIn.App.Workbooks.Cast<Excel.Workbook>().Except(m_openBefore).ToList())
            {
                // No answers any save question, so nothing is written while closing.
                Answering(() => book.Close(false), f => DialogResult.No);
            }
            if (Directory.Exists(m_dir))
            {
                Directory.Delete(m_dir, true);
            }
        }

        /// <summary>Runs the action while a timer answers each modal dialog it shows with the answer given for its type.</summary>
        internal static void Answering(Action action, Func<Form, DialogResult> answer)
        {
            var timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                // Only forms whose result is still None are answered, so a dialog that is already
                // closing is not answered twice.
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.DialogResult == DialogResult.None).ToList())
                {
                    f.DialogResult = answer(f);
                }
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                timer.Stop();
            }
        }

        /// <summary>Edits the object a property dialog shows, as a user does in its grid, and OKs it; Yes to questions.</summary>
        internal static Func<Form, DialogResult> Edit<T>(Action<T> edit) where T : class =>
            f =>
            {
                var dialog = f as BasePropertyEditorDialog;
                if (dialog != null && dialog.SelectedObject is T)
                {
                    edit((T)dialog.SelectedObject);
                    return DialogResult.OK;
                }
                return f.GetType().Name == "MessageBoxForm" ? DialogResult.Yes : DialogResult.Cancel;
            };

        /// <summary>
        /// Answers the dialogs of inserting a tree binding: it picks Table in the component list,
        /// sets the batch commit action in the table's properties and OKs, and cancels everything
        /// else.
        /// </summary>
        internal static Func<Form, DialogResult> PickTable =>
            f =>
            {
                if (f is SelectUIComponentDialog)
                {
                    ListBox list = AllControls(f).OfType<ListBox>().Single();
                    // Single throws unless exactly one palette item is named Table.
                    list.SelectedItem = list.Items.Cast<UIComponentPaletteItem>().Single(i => i.Name == "Table");
                    return DialogResult.OK;
                }
                var dialog = f as BasePropertyEditorDialog;
                if (dialog != null && dialog.SelectedObject is Table)
                {
                    // Each uploaded batch is committed through the page definition's Commit action.
                    ((Table)dialog.SelectedObject).BatchOptions.CommitBatchActionID = new ActionBindingID { ID = "Commit" };
                    return DialogResult.OK;
                }
                return DialogResult.Cancel;
            };

        private static IEnumerable<Control> AllControls(Control parent) =>
            parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(AllControls(c)));

        internal static void CopyTree(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (string dir in Directory.GetDirectories(from))
                CopyTree(dir, Path.Combine(to, Path.GetFileName(dir)));
        }

        private void Click(string name, Func<Form, DialogResult> answer) =>
            Answering(((RibbonButtonClass)m_addIn.Control<RibbonButton>(name)).PerformClick, answer);

        /// <summary>A worksheet command, made as the menu items editor makes it, that runs a method of the table.</summary>
        internal static WorksheetMenuItem MenuItem(string tableId, string method)
        {
            // The helper hands back an item whose Label and SelectActionSet exist, so they can be
            // filled in directly below.
            WorksheetMenuItem item = XmlComponentUtils.CreateWorksheetMenuItem();
            // ID and label both take the method name, which is why the runtime buttons read
            // Download and Upload.
            item.ID = method;
            item.Label.Value = method;
            // A single action that calls the method on the table identified by its component ID.
            item.SelectActionSet.Actions = new oracle.adf.client.windows.excel.common.compdef.Action[] { new ComponentAction { ComponentID = tableId, Method = method } };
            return item;
        }

        /// <summary>Designs a workbook with a table over the employees tree and worksheet commands for its download and upload, and publishes it.</summary>
        private string DesignAndPublish(Action<WorksheetMenuItem> editDownload)
        {
            CopyTree(Tests.Part007.PageDefinitionTests.SampleAppHome(), m_dir);
            m_addIn.App.Workbooks.Add();
            Click("m_workbookPropsButton", Edit<Workbook>(w =>
            {
                w.ApplicationHomeFolder = m_dir;
                w.Project.Value = "ViewController";
                w.WebPagesFolder = Path.Combine("ViewController", "public_html");
                w.WebAppRoot = m_server.WebAppRoot;
            }));
            // Read after the properties click, which is what integrates the workbook and gives it
            // a designer.
            WorkbookDesigner designer = WorkbookManager.Instance.CurrentAdfdiWorkbook.Designer;
            Click("m_worksheetPropsButton", Edit<Worksheet>(w => w.PageDef = new PageDefFile { PageDef = "view_EmployeesPageDef" }));
            Assert.True(designer.CurrentPageDef.IsValid);

            ExcelRange origin = ExcelApplication.Instance.ActiveSheet.GetRange("B2");
            origin.Select();
            PageDefBinding tree = designer.CurrentPageDef.FindBinding("EmployeesView1", typeof(PageDefBindingTree));
            bool inserted = false;
            // InsertBinding shows the component picker and then the table's properties, PickTable
            // answers both, and the result tells whether a component was inserted.
            Answering(() => inserted = designer.ComponentManager.InsertBinding(origin, tree), PickTable);
            Assert.True(inserted);
            // The table is the only component covering B2, and its ID ties both menu items to it.
            string tableId = designer.ComponentManager.FindIntersectingComponentsByRange(origin).Single().Id;
            WorksheetMenuItem download = MenuItem(tableId, "Download");
            // Lets a test change the Download item before it is stored; null leaves it as made.
            editDownload?.Invoke(download);
            // Download is stored first and Upload second, matching m_worksheetItem1Button and
            // m_worksheetItem2Button on the runtime tab.
            Click("m_worksheetPropsButton", Edit<Worksheet>(w => w.MenuItems = new[] { download, MenuItem(tableId, "Upload") }));

            string target = Path.Combine(m_dir, "published.xlsx");
            // Opening the copy reports that this edition does not design; the publish goes on.
            Answering(new CommandLinePublishHelper(ExcelApplication.Instance.ActiveWorkbook, target).Publish, f => DialogResult.OK);
            return target;
        }

        private IAdfdiAutomationProxy Automation
        {
            get
            {
                object id = AddinConfiguration.AdfdiExcelAddinIdRuntime;
                return (IAdfdiAutomationProxy)m_addIn.App.COMAddIns.Item(ref id).Object;
            }
        }

        /// <summary>
        /// Convert.ToString turns an empty cell into an empty string and a number such as 24000
        /// into "24000".
        /// </summary>
        private static string Cell(string address) => Convert.ToString(ExcelApplication.Instance.ActiveSheet.GetRange(address).Value2);

        /// <summary>Opens the published workbook; its sheet's first load asks to log in, and the user agrees or not.</summary>
        internal void OpenPublished(bool login, Action<WorksheetMenuItem> editDownload = null)
        {
            string published = DesignAndPublish(editDownload);
            Answering(() => m_addIn.App.Workbooks.Open(published), f =>
            {
                // Any dialog other than a message box is OKed.
                if (f.GetType().Name != "MessageBoxForm")
                    return DialogResult.OK;
                // Mono's message box keeps its text in this field.
                m_questions.Add((string)f.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(f));
                // Yes agrees to log in and No declines.
                return login ? DialogResult.Yes : DialogResult.No;
            });
        }

        /// <summary>
        /// Texts of the message boxes seen while opening, in the order they appeared.
        /// </summary>
        private readonly List<string> m_questions = new List<string>();

        /// <summary>Clicks a runtime tab button in headless mode, where errors are counted instead of shown.</summary>
        private void ClickHeadless(string label) =>
            Headless(((RibbonButtonClass)m_addIn.Ribbon.Tabs.SelectMany(t => t.Groups).SelectMany(g => g.Items).OfType<RibbonButton>().Single(b => b.Visible && b.Label == label)).PerformClick);

        /// <summary>Runs the action as an automation client does, in headless mode, and asserts it reported no error.</summary>
        private void Headless(Action action)
        {
            // Headless mode is switched on around the action and always off again, and the error
            // count is reset first so that only this action's errors are asserted.
            Automation.SetHeadlessMode(true);
            try
            {
                Automation.ResetHeadlessErrorCount();
                action();
                Automation.AssertNoHeadlessErrors();
            }
            finally
            {
                Automation.SetHeadlessMode(false);
            }
        }

        [Fact]
        public void PublishedWorkbookOpensInTheRuntimeWithItsWorksheetCommands()
        {
            // Declining the login leaves the workbook in runtime state without a session.
            OpenPublished(false);

            // The servlet is the login page here: the question names its address once, and no word waits for the other.
            string question = m_questions.Single();
            Assert.StartsWith("Open the login page ", question);
            Assert.EndsWith(" to connect to the web application at " + m_server.WebAppRoot + "/adfdiRemoteServlet?", question);
            // A double space after "at" would mean the address part came out empty.
            Assert.DoesNotContain(" at  ", question);
            Assert.Equal(RibbonState.RunTimeWorkbook, WorkbookManager.Instance.GetRibbonState());
            Assert.True(m_addIn.Control<RibbonTab>("m_adfdiRuntimeTab").Visible);
            Assert.Equal("Download", m_addIn.Control<RibbonButton>("m_worksheetItem1Button").Label);
            Assert.Equal("Upload", m_addIn.Control<RibbonButton>("m_worksheetItem2Button").Label);
        }

        [Fact]
        public void LoginFromTheRuntimeTabOpensASessionAtTheGivenWebApplication()
        {
            OpenPublished(false);

            // The root is set through automation, in headless mode, before logging in from the
            // tab.
            Headless(() => Automation.SetWebAppRoot(m_server.WebAppRoot));
            ClickHeadless("Login");

            var context = WorkbookManager.Instance.CurrentAdfdiWorkbook.RuntimeController.BindingContext;
            // A non-empty session cookie shows that the server opened a session.
            Assert.NotEmpty(context.Cookies["JSESSIONID"].Value);
            bool authenticated = false;
            // The check also runs headless, so any error it reports fails the test.
            Headless(() => authenticated = context.IsSessionAuthenticated());
            Assert.True(authenticated);
        }

        [Fact]
        public void DownloadFillsTheTableWithTheServerRows()
        {
            OpenPublished(true);
            // Pointing the workbook at the server again initializes it anew; the runtime tab follows.
            Headless(() => Automation.SetWebAppRoot(m_server.WebAppRoot));

            ClickHeadless("Download");

            // The table's header row is expected in row 2 across columns E to H, with the first
            // server row in row 3.
            Assert.Equal(new[] { "Employee Id", "Last Name", "Salary", "Hire Date" }, new[] { "E2", "F2", "G2", "H2" }.Select(Cell));
            Assert.Equal(new[] { "100", "King", "24000" }, new[] { "E3", "F3", "G3" }.Select(Cell));
            // Hire Date comes back as an OLE automation date number and is converted back into a
            // DateTime.
            Assert.Equal(new DateTime(2003, 6, 17), DateTime.FromOADate((double)ExcelApplication.Instance.ActiveSheet.GetRange("H3").Value2));
        }

        [Fact]
        public void ACommandWhoseActionSetHasNoAlertGroupDownloadsWithoutError()
        {
            // The Download action set's alert is cleared before the workbook is stored.
            OpenPublished(true, item => item.SelectActionSet.Alert = null);

            ClickHeadless("Download");

            Assert.Equal(new[] { "100", "King" }, new[] { "E3", "F3" }.Select(Cell));
        }

        [Fact]
        public void AnEditedCellIsUploadedAndTheServerKeepsIt()
        {
            OpenPublished(true);
            ClickHeadless("Download");
            // G4 holds the Salary of the second downloaded row.
            Assert.Equal("17000", Cell("G4"));

            // UserEdit goes through the host's user-edit path, unlike the direct Value2 write
            // below.
            m_addIn.App.UserEdit(m_addIn.App.ActiveSheet.Range["G4"], 17500);
            ClickHeadless("Upload");
            // Column D of the row is expected to carry the upload status.
            Assert.Equal("Row updated.", Cell("D4"));

            // What a download in a new session brings is what the server committed.
            ClickHeadless("Logout");
            // Cleared so that the value checked next can only come from the new download.
            ExcelApplication.Instance.ActiveSheet.GetRange("G4").Value2 = null;
            ClickHeadless("Download");
            Assert.Equal("17500", Cell("G4"));
        }
    }
}
