/*
 * Drives the designer's ribbon buttons on a workbook integrated against a fresh copy of the sample
 * project. It then checks the resulting component metadata, cell formulas, validation console
 * rows, ribbon state and published file. Each click goes through Answering, whose timer answers
 * every modal dialog with a chosen function and records what the dialog showed in the shared Shown
 * list; Edit builds a function that changes the object shown in a property dialog and presses OK.
 * Each test starts with DesignAgainstTheSample, which copies the sample, adds a workbook, sets its
 * properties and sets the worksheet's page definition. Dispose deletes the copied folder after
 * each test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Tools.Ribbon;
using oracle.adf.client.windows.excel.client;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.uimetadata;
using oracle.adf.client.windows.excel.designtime;
using oracle.adf.client.windows.excel.designtime.propertysheet;
using oracle.adf.client.windows.excel.om.api;
using Xunit;
using Timer = System.Windows.Forms.Timer;
using Action = System.Action;

namespace Tests.Part005
{
    /// <summary>
    /// The designer's jobs as a user does them from the designer tab, on a plain workbook integrated
    /// for design against a copy of the server stand-in's sample project.
    /// </summary>
    [Collection("ExcelApplication")]
    public class DesignerJobTests : IClassFixture<AddInFixture>, IDisposable
    {
        /// <summary>What each dialog answered so far showed: its type, caption and texts.</summary>
        private static readonly List<string> Shown = new List<string>();
        private readonly AddInFixture m_addIn;
        /// <summary>
        /// A GUID gives every test instance its own folder, so copies made by different tests do
        /// not collide.
        /// </summary>
        private readonly string m_home = Path.Combine(Path.GetTempPath(), "dtjobs-" + Guid.NewGuid().ToString("N"));

        public DesignerJobTests(AddInFixture addIn)
        {
            m_addIn = addIn;
            m_addIn.Bind();
        }

        public void Dispose()
        {
            // Checked first, because a test that failed before copying has no folder to delete.
            if (Directory.Exists(m_home))
                Directory.Delete(m_home, true);
        }

        /// <summary>Runs the action while a timer answers each modal dialog it shows.</summary>
        private static void Answering(Action action, Func<Form, DialogResult> answer)
        {
            var timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                // Only unanswered forms are taken, so a dialog whose result is already set but
                // which has not closed yet is neither answered nor recorded twice.
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.DialogResult == DialogResult.None).ToList())
                {
                    // The record joins the form type, caption and the non-empty texts of all
                    // nested controls; assertion messages print it and the Run and Publish tests
                    // search it.
                    Shown.Add(f.GetType().Name + ": " + f.Text + " | " + string.Join(" | ", AllControls(f).Select(c => c.Text).Where(t => !string.IsNullOrEmpty(t))));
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

        /// <summary>
        /// Depth first: each control is followed by all of its descendants.
        /// </summary>
        private static IEnumerable<Control> AllControls(Control parent) =>
            parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(AllControls(c)));

        /// <summary>Edits the object a property dialog shows and OKs it; Yes to a question, Cancel to others.</summary>
        private static Func<Form, DialogResult> Edit<T>(Action<T> edit) where T : class =>
            f =>
            {
                // Only a property editor dialog whose selected object is a T is edited and OKed;
                // every other dialog falls through to Yes for a message box or Cancel.
                var dialog = f as BasePropertyEditorDialog;
                if (dialog != null && dialog.SelectedObject is T)
                {
                    edit((T)dialog.SelectedObject);
                    return DialogResult.OK;
                }
                return f.GetType().Name == "MessageBoxForm" ? DialogResult.Yes : DialogResult.Cancel;
            };

        /// <summary>Yes to a question, Cancel to any other dialog.</summary>
        private static readonly Func<Form, DialogResult> Yes = Edit<object>(o => { });

        /// <summary>
        /// Unlike the fixture's Control, this also looks inside menus, yielding each menu's items
        /// followed by the menu itself, so buttons held in a menu are found too.
        /// </summary>
        private RibbonButton Button(string name) =>
            m_addIn.Ribbon.Tabs.SelectMany(t => t.Groups).SelectMany(g => g.Items)
                .SelectMany(i => i is RibbonMenu ? ((RibbonMenu)i).Items.Concat(new[] { i }) : new[] { i })
                .OfType<RibbonButton>().Single(c => c.Name == name);

        private void Click(string name, Func<Form, DialogResult> answer) =>
            Answering(((RibbonButtonClass)Button(name)).PerformClick, answer);

        /// <summary>
        /// File.Copy without overwrite throws if a file already exists, so the target folder is
        /// expected to be fresh.
        /// </summary>
        private static void CopyTree(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (string dir in Directory.GetDirectories(from))
                CopyTree(dir, Path.Combine(to, Path.GetFileName(dir)));
        }

        /// <summary>
        /// Fails when no workbook is current, so it is only usable after DesignAgainstTheSample.
        /// </summary>
        private WorkbookDesigner Designer => WorkbookManager.Instance.CurrentAdfdiWorkbook.Designer;

        /// <summary>
        /// Takes every metadata row of the active workbook and drops the worksheet and workbook
        /// rows, leaving the component rows in the order FindMetadataItems returns them.
        /// </summary>
        private static MetadataSheetRow[] Components() =>
            new UIMetadataMgr(ExcelApplication.Instance.ActiveWorkbook).FindMetadataItems(null, null, null, true)
                .Where(r => !(r is WorksheetMetadata) && !(r is WorkbookMetadata)).ToArray();

        private static void Select(string address) => ExcelApplication.Instance.ActiveSheet.GetRange(address).Select();

        /// <summary>A plain workbook, integrated, its application home set to the sample and the sheet to the employees page definition.</summary>
        private void DesignAgainstTheSample(string webAppRoot = null)
        {
            CopyTree(Tests.Part007.PageDefinitionTests.SampleAppHome(), m_home);
            m_addIn.App.Workbooks.Add();
            // The optional web application root stays null for tests that never reach a server.
            Click("m_workbookPropsButton", Edit<Workbook>(w =>
            {
                w.ApplicationHomeFolder = m_home;
                w.Project.Value = "ViewController";
                w.WebAppRoot = webAppRoot;
                w.WebPagesFolder = Path.Combine("ViewController", "public_html");
            }));
            // Pointing the sheet at this page definition supplies the bindings that the later
            // tests name, such as EmployeesView1.
            Click("m_worksheetPropsButton", Edit<Worksheet>(w => w.PageDef = new PageDefFile { PageDef = "view_EmployeesPageDef" }));
        }

        private void InsertInputText(string address)
        {
            Select(address);
            // The value is an EL formula, and InsertComponentsFromTheRibbon expects it to end up
            // as the cell's formula.
            Click("m_adfInputTextButton", Edit<CellInputText>(c => c.InputText.Value.Value = "=#{bindings.LastName.inputValue}"));
        }

        [Fact]
        public void WorkbookAndWorksheetPropertiesReadTheSampleProject()
        {
            DesignAgainstTheSample();

            Assert.Equal(m_home, Designer.WorkbookSettings.ApplicationHomeFolder);
            Assert.True(Designer.CurrentPageDef.IsValid);
            Assert.NotNull(Designer.CurrentPageDef.FindBinding("EmployeesView1", null));
        }

        [Fact]
        public void InsertComponentsFromTheRibbon()
        {
            DesignAgainstTheSample();

            InsertInputText("B2");
            Select("B3");
            Click("m_adfOutputTextButton", Edit<CellOutputText>(c => c.OutputText.Value.Value = "=#{bindings.Salary.inputValue}"));
            Select("D2");
            Click("m_adfButtonButton", Edit<oracle.adf.client.windows.excel.common.compdef.Button>(b => b.Label.Value = "Commit"));
            Select("B6");
            Click("m_adfTableButton", Edit<Table>(t => t.TreeID = new TreeBindingID { ID = "EmployeesView1" }));

            // One metadata row per insert is expected, in the order the components were inserted.
            Assert.Equal(new[] { "CellInputTextMetadata", "CellOutputTextMetadata", "ButtonMetadata", "TableMetadata" },
                Components().Select(r => r.GetType().Name).ToArray());
            Assert.Equal("=#{bindings.LastName.inputValue}", ExcelApplication.Instance.ActiveSheet.GetRange("B2").Formula);
        }

        [Fact]
        public void EditComponentChangesItsDefinition()
        {
            DesignAgainstTheSample();
            InsertInputText("B2");

            Select("B2");
            // Editing changes the existing component instead of adding another, which is why
            // Single below finds exactly one row.
            Click("m_editComponent", Edit<CellInputText>(c => c.InputText.Value.Value = "=#{bindings.Salary.inputValue}"));

            Assert.Equal("=#{bindings.Salary.inputValue}", ((CellInputTextMetadata)Components().Single()).CellInputText.InputText.Value.Value);
        }

        [Fact]
        public void DeleteComponentRemovesIt()
        {
            DesignAgainstTheSample();
            InsertInputText("B2");

            Select("B2");
            // Yes answers the delete confirmation.
            Click("m_deleteComponent", Yes);

            Assert.Empty(Components());
        }

        private static int ValidationFailures()
        {
            // The Validate click leaves the console open; closing it here means the next Validate
            // opens a fresh one, so Single still finds exactly one.
            Form console = Application.OpenForms.Cast<Form>().Single(f => f is ValidationConsole);
            // The row count of the console's only grid is used as the number of failures, and the
            // test compares counts rather than texts.
            int failures = AllControls(console).OfType<DataGridView>().Single().Rows.Count;
            console.Close();
            return failures;
        }

        [Fact]
        public void ValidateListsAComponentBoundToAnUnknownBinding()
        {
            DesignAgainstTheSample();
            InsertInputText("B2");
            Click("m_validateButton", Yes);
            // A baseline is taken first because the sample alone may already produce failures.
            int failures = ValidationFailures();

            Select("B2");
            Click("m_editComponent", Edit<CellInputText>(c => c.InputText.Value.Value = "=#{bindings.NoSuchBinding.inputValue}"));
            Click("m_validateButton", Yes);

            // Shown is attached to the assertion message to show what the dialogs said if the
            // count did not grow.
            Assert.True(ValidationFailures() > failures, string.Join("\n", Shown));
        }

        [Fact]
        public void RunEntersTestModeAgainstTheServerAndStopReturnsToDesign()
        {
            using (var server = new Tests.Part006.ServerStandInProcess())
            {
                // The fixture is made for headless runtime tests; the designer's dialogs are answered here.
                oracle.adf.client.windows.common.ClientInfo.Instance.Headless.Enabled = false;
                DesignAgainstTheSample(server.WebAppRoot);
                InsertInputText("B2");

                // Cleared so that the check below sees only the dialogs from the Run click.
                Shown.Clear();
                Click("m_runButton", Yes);
                Assert.Equal(RibbonState.TestTimeWorkbook, WorkbookManager.Instance.GetRibbonState());
                // No MessageDialog is expected while test mode starts.
                Assert.DoesNotContain(Shown, d => d.StartsWith("MessageDialog"));

                Click("m_stopButton", Yes);
                // Stop is expected to bring back design-time state with the designer still
                // attached.
                Assert.Equal(RibbonState.DesignTimeWorkbook, WorkbookManager.Instance.GetRibbonState());
                Assert.NotNull(WorkbookManager.Instance.CurrentAdfdiWorkbook.Designer);
            }
        }

        /// <summary>Types the file name into the Save As dialog and presses its Save button.</summary>
        private static Func<Form, DialogResult> SaveAs(string file) =>
            f =>
            {
                // The file name box is the first editable drop-down combo box and the Save button
                // is found by its text; if either is missing, the form is answered like any other.
                ComboBox name = AllControls(f).OfType<ComboBox>().FirstOrDefault(c => c.DropDownStyle == ComboBoxStyle.DropDown);
                System.Windows.Forms.Button save = AllControls(f).OfType<System.Windows.Forms.Button>().FirstOrDefault(b => b.Text.Contains("Save"));
                if (name == null || save == null)
                    return Yes(f);
                name.Text = file;
                save.PerformClick();
                // Returns whatever result the Save click left; if that is still None, the form
                // stays open and the next tick takes it again.
                return f.DialogResult;
            };

        [Fact]
        public void PublishWritesAWorkbookForTheRuntime()
        {
            DesignAgainstTheSample();
            InsertInputText("B2");
            string target = Path.Combine(m_home, "published.xlsx");

            Shown.Clear();
            Click("m_publishButton", SaveAs(target));

            Assert.True(File.Exists(target), string.Join("\n", Shown));
            // Publishing is expected to end in a MessageDialog whose texts include the success
            // status resource.
            Assert.Contains(Shown, d => d.StartsWith("MessageDialog") && d.Contains(oracle.adf.client.windows.excel.designtime.res.DTResources.DesignerPublishStatusOk));
        }

        [Fact]
        public void AnInsertedTableShiftsTheOriginCellPastAllItsColumns()
        {
            DesignAgainstTheSample();
            // A value in the origin cell shows where inserting the table moves existing content.
            ExcelApplication.Instance.ActiveSheet.GetRange("B6").Value2 = "note";

            Select("B6");
            Click("m_adfTableButton", Edit<Table>(t => t.TreeID = new TreeBindingID { ID = "EmployeesView1" }));

            int columns = ((TableMetadata)Components().Single()).Table.Columns.Length;
            Assert.True(columns > 2);
            // The note is expected to be pushed right by the column count: with 4 columns it moves
            // from column 2 of row 6 to column 6, that is, from B6 to F6.
            Assert.Equal("note", ExcelApplication.Instance.ActiveSheet.GetCell(6, 2 + columns).Value2);
        }
    }
}
