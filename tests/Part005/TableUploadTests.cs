/*
 * Each test opens a workbook that has been published and logged in. It then presses runtime ribbon
 * buttons through Click and reads cells back as strings, to check what download, upload, refresh
 * and action sets did against the server process. Workbooks come either from
 * EndToEndTests.OpenPublished or from DesignPublishAndOpen. DesignPublishAndOpen keeps a fixed
 * order: copy the sample application, set the workbook and worksheet properties, run the test's
 * design callback, publish, then open the published copy. Tests that check what the server kept
 * log out first, so the following download or refresh reads a new session's data.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Tools.Ribbon;
using oracle.adf.client.windows.excel.client;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.designtime;
using oracle.adf.client.windows.excel.designtime.pagedef;
using oracle.adf.client.windows.excel.designtime.propertysheet;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.uicomponent;
using Xunit;
using Action = System.Action;

namespace Tests.Part005
{
    /// <summary>
    /// Runtime jobs against the server stand-in, on workbooks designed and published with the
    /// end-to-end tests' helpers: table uploads (rejected, inserted and deleted rows, a list column), and
    /// a form's first refresh (also once saved and reopened), Save Form, a cell's action set run from the
    /// cell menu and a worksheet Startup event.
    /// </summary>
    [Collection("ExcelApplication")]
    public class TableUploadTests : IClassFixture<AddInFixture>, IClassFixture<ServerProcess>
    {
        /// <summary>
        /// Shared by the tests of this class as an xUnit class fixture. It supplies the Excel
        /// application, the ribbon, designer controls and the runtime add-in's COM entry.
        /// </summary>
        private readonly AddInFixture m_addIn;
        /// <summary>
        /// The running server. Its WebAppRoot becomes each designed workbook's web application
        /// root, and EndToEndTests is also given it.
        /// </summary>
        private readonly ServerProcess m_server;

        public TableUploadTests(AddInFixture addIn, ServerProcess server)
        {
            m_addIn = addIn;
            m_server = server;
        }

        /// <summary>
        /// Converts Value2 to text, so numbers compare as strings: an entered 25000 reads back as
        /// "25000". A blank cell reads as "", which the double-click test relies on before its
        /// action set runs.
        /// </summary>
        private static string Cell(string address) => Convert.ToString(ExcelApplication.Instance.ActiveSheet.GetRange(address).Value2);

        /// <summary>Clicks a runtime tab button in headless mode, where an error is counted, not shown; asserts there was none if asked.</summary>
        private void Click(string label, bool noErrors = true)
        {
            // COMAddIns.Item takes its index by reference, hence the local object variable holding
            // the configured runtime add-in id.
            object id = AddinConfiguration.AdfdiExcelAddinIdRuntime;
            var automation = (IAdfdiAutomationProxy)m_addIn.App.COMAddIns.Item(ref id).Object;
            // Switched on for this one press, so that an error raised by the button is counted
            // instead of shown in a dialog that would stall the test.
            automation.SetHeadlessMode(true);
            try
            {
                // Clears errors left by earlier presses, so the assertion sees only this button's.
                // The button is looked up across every tab and group by its label among visible
                // buttons. Single throws when none or more than one match, so labels such as
                // "Upload" must be unique among visible runtime buttons.
                automation.ResetHeadlessErrorCount();
                ((RibbonButtonClass)m_addIn.Ribbon.Tabs.SelectMany(t => t.Groups).SelectMany(g => g.Items).OfType<RibbonButton>()
                    .Single(b => b.Visible && b.Label == label)).PerformClick();
                // Callers pass false when the press is expected to fail, as an upload the server
                // rejects does.
                if (noErrors)
                    automation.AssertNoHeadlessErrors();
            }
            finally
            {
                // Runs even when the assertion throws, so neither a leftover count nor headless
                // mode carries into the next click or test.
                automation.ResetHeadlessErrorCount();
                automation.SetHeadlessMode(false);
            }
        }

        /// <summary>
        /// Finds a designer ribbon control by its Name, not its label, and hands its click and the
        /// answer callback to EndToEndTests.Answering.
        /// </summary>
        private void ClickDesigner(string name, Func<Form, DialogResult> answer) =>
            EndToEndTests.Answering(((RibbonButtonClass)m_addIn.Control<RibbonButton>(name)).PerformClick, answer);

        /// <summary>Inserts a component from the ribbon's menu at the cell, answering its property dialog.</summary>
        private void Insert(string cell, string button, Func<Form, DialogResult> answer)
        {
            // The component is placed at the active selection, so the cell is selected before the
            // menu item is pressed.
            ExcelApplication.Instance.ActiveSheet.GetRange(cell).Select();
            // The insert menu entry is matched by control Name, and Single throws when the menu
            // has no such item.
            EndToEndTests.Answering(((RibbonButtonClass)m_addIn.Control<RibbonMenu>("m_insertCompMenu").Items.Single(i => i.Name == button)).PerformClick, answer);
        }

        /// <summary>Designs a sheet on the sample's employees page definition, publishes it and opens it, logged in.</summary>
        private void DesignPublishAndOpen(EndToEndTests e2e, Action design)
        {
            // Gives each test a private copy of the sample application home. That directory then
            // serves as the workbook's application home folder and also receives published.xlsx.
            EndToEndTests.CopyTree(Tests.Part007.PageDefinitionTests.SampleAppHome(), e2e.m_dir);
            m_addIn.App.Workbooks.Add();
            // Points the new workbook at the copied ViewController project and its public_html
            // folder, with the running server as web application root.
            ClickDesigner("m_workbookPropsButton", EndToEndTests.Edit<Workbook>(w =>
            {
                w.ApplicationHomeFolder = e2e.m_dir;
                w.Project.Value = "ViewController";
                w.WebPagesFolder = Path.Combine("ViewController", "public_html");
                w.WebAppRoot = m_server.WebAppRoot;
            }));
            // Binding the worksheet to view_EmployeesPageDef must happen before design. The design
            // callbacks resolve EmployeesView1, LastName, Salary and DepartmentId through the
            // current page definition.
            ClickDesigner("m_worksheetPropsButton", EndToEndTests.Edit<Worksheet>(w => w.PageDef = new PageDefFile { PageDef = "view_EmployeesPageDef" }));
            design();
            string published = Path.Combine(e2e.m_dir, "published.xlsx");
            // Publishes the designed workbook to a file beside the copied sources, answering OK to
            // any dialog.
            EndToEndTests.Answering(new CommandLinePublishHelper(ExcelApplication.Instance.ActiveWorkbook, published).Publish, f => DialogResult.OK);
            // Opens the published copy, answering Yes to a message box and OK to any other dialog.
            EndToEndTests.Answering(() => m_addIn.App.Workbooks.Open(published), f => f.GetType().Name == "MessageBoxForm" ? DialogResult.Yes : DialogResult.OK);
        }

        /// <summary>A form list cell with an input text beside it, and a Refresh Form command (DownSync).</summary>
        private void DesignForm()
        {
            // Its only action is DownSync. The label set below is the one Click("Refresh Form")
            // finds at runtime.
            WorksheetMenuItem refresh = XmlComponentUtils.CreateWorksheetMenuItem();
            refresh.Label.Value = "Refresh Form";
            refresh.SelectActionSet.Actions = new oracle.adf.client.windows.excel.common.compdef.Action[] { new WorksheetMethod { Method = WorksheetMethodType.DownSync } };
            // Replaces the worksheet's menu items with this single one. The Save Form design
            // appends to this list, so it has to call DesignForm first.
            ClickDesigner("m_worksheetPropsButton", EndToEndTests.Edit<Worksheet>(w => w.MenuItems = new[] { refresh }));
            // A list at B2 fed by the DepartmentId list binding; after a refresh it shows the
            // department's display name, such as "Executive".
            Insert("B2", "m_adfListofValuesButton", EndToEndTests.Edit<CellListOfValues>(c => c.ListOfValues.ListID = new ListBindingID { ID = "DepartmentId" }));
            // LastName at C2; the first refresh puts "King" there.
            Insert("C2", "m_adfInputTextButton", EndToEndTests.Edit<CellInputText>(c => c.InputText.Value.Value = "#{bindings.LastName.inputValue}"));
        }

        [Fact]
        public void ARejectedUploadNamesTheServersReasonOnTheRowAndTheTable()
        {
            using (var e2e = new EndToEndTests(m_addIn, m_server))
            {
                e2e.OpenPublished(true);
                Click("Download");
                Assert.Equal("Kochhar", Cell("F4"));

                // Clearing LastName on the downloaded row marks it edited with a required
                // attribute left empty.
                m_addIn.App.UserEdit(m_addIn.App.ActiveSheet.Range["F4"], null);
                // Errors are expected here, so the headless error check is skipped.
                Click("Upload", false);

                // Column D is the table's status column; row 4 carries the summary for the edited
                // row.
                Assert.Equal("Row update failed.", Cell("D4"));
                // The active sheet holds exactly one table; casting to RTDataEntryGrid gives
                // access to its cached sync errors.
                var grid = (RTDataEntryGrid)WorkbookManager.Instance.CurrentAdfdiWorkbook.RuntimeController.GetActiveDIWorksheet().SheetComponents.Tables.Single();
                // Offset 1 selects the edited sheet row 4, one below the first data row, so
                // GetCurrentRowSyncErrors returns that row's messages.
                grid.SetRowOffset(1);
                Assert.Contains(grid.RowErrorsCache.GetCurrentRowSyncErrors(), m => m.Summary.Contains("LastName") && m.Summary.Contains("required"));
                // The same rejection must also be recorded at table level, not only on the row.
                Assert.NotNull(grid.RowErrorsCache.TableErrors);
                Assert.Contains(grid.RowErrorsCache.TableErrors, m => m.Summary.Contains("LastName") && m.Summary.Contains("required"));
            }
        }

        [Fact]
        public void RowsInsertedInTwoSessionsAreKeptAndAFlaggedOneIsDeletedAlone()
        {
            using (var e2e = new EndToEndTests(m_addIn, m_server))
            {
                // A table that inserts rows through CreateInsert and deletes flagged ones through Delete, then Commit.
                DesignPublishAndOpen(e2e, () =>
                {
                    // The table is inserted at B2 from the EmployeesView1 tree binding; the
                    // component is then found again by intersecting that origin.
                    WorkbookDesigner designer = WorkbookManager.Instance.CurrentAdfdiWorkbook.Designer;
                    ExcelRange origin = ExcelApplication.Instance.ActiveSheet.GetRange("B2");
                    origin.Select();
                    var pickTable = EndToEndTests.PickTable;
                    // Each dialog is checked for a Table being edited. Only that dialog gets the
                    // row actions, and PickTable still supplies the result for every dialog.
                    EndToEndTests.Answering(() => designer.ComponentManager.InsertBinding(origin, designer.CurrentPageDef.FindBinding("EmployeesView1", typeof(PageDefBindingTree))), f =>
                    {
                        var table = f is BasePropertyEditorDialog ? ((BasePropertyEditorDialog)f).SelectedObject as Table : null;
                        // CreateInsert lets an upload insert new rows, and Delete is the action
                        // run for flagged rows.
                        if (table != null)
                            table.RowActions = new DataEntryRowActionsGroup { InsertRowEnabled = true, InsertBeforeRowActionID = new ActionBindingID { ID = "CreateInsert" }, DeleteRowEnabled = true, DeleteRowActionID = new ActionBindingID { ID = "Delete" } };
                        return pickTable(f);
                    });
                    // Single also asserts that exactly one component covers B2.
                    string tableId = designer.ComponentManager.FindIntersectingComponentsByRange(origin).Single().Id;
                    WorksheetMenuItem delete = EndToEndTests.MenuItem(tableId, "DeleteFlaggedRows");
                    // Keeps the menu item's first action and adds Commit after it, so the deletion
                    // is committed before a later session reads the table back.
                    delete.SelectActionSet.Actions = new[] { delete.SelectActionSet.Actions[0], new ADFmAction { ActionID = new ActionBindingID { ID = "Commit" } } };
                    // These three labels are what Click presses at runtime.
                    ClickDesigner("m_worksheetPropsButton", EndToEndTests.Edit<Worksheet>(w => w.MenuItems = new[] { EndToEndTests.MenuItem(tableId, "Download"), EndToEndTests.MenuItem(tableId, "Upload"), delete }));
                });

                // Each session inserts a row into the table and uploads it.
                foreach (string name in new[] { "Adams", "Baker" })
                {
                    // Logging out before each download makes each insert happen in its own
                    // session, as the test name requires.
                    Click("Logout");
                    Click("Download");
                    // Inserting sheet row 3 opens a blank row at the first data position of the
                    // table. Columns E and F are then filled as a user would.
                    m_addIn.App.ActiveSheet.Range["A3"].EntireRow.Insert();
                    m_addIn.App.UserEdit(m_addIn.App.ActiveSheet.Range["E3"], name == "Adams" ? 500 : 501);
                    m_addIn.App.UserEdit(m_addIn.App.ActiveSheet.Range["F3"], name);
                    Click("Upload");
                    // D3 is the status cell of the inserted row.
                    Assert.Equal("Row inserted.", Cell("D3"));
                }
                Click("Logout");
                Click("Download");
                // Range(3, 10) scans sheet rows 3 through 12. Single fails if Baker is absent or
                // appears twice, so a duplicated insert would also fail here.
                int baker = Enumerable.Range(3, 10).Single(r => Cell("F" + r) == "Baker");
                // Any value in column C flags the row for DeleteFlaggedRows.
                m_addIn.App.UserEdit(m_addIn.App.ActiveSheet.Range["C" + baker], "x");
                Click("DeleteFlaggedRows");

                // A new session's download shows only what the server kept: Adams stays and Baker
                // is gone.
                Click("Logout");
                Click("Download");
                string[] names = Enumerable.Range(3, 10).Select(r => Cell("F" + r)).ToArray();
                Assert.Contains("Adams", names);
                Assert.DoesNotContain("Baker", names);
            }
        }

        [Fact]
        public void ATableColumnBoundToAListDownloadsShowsTheListAndUploadsAPickedValue()
        {
            using (var e2e = new EndToEndTests(m_addIn, m_server))
            {
                // As the end-to-end tests design their table, with the DepartmentId column a list.
                DesignPublishAndOpen(e2e, () =>
                {
                    WorkbookDesigner designer = WorkbookManager.Instance.CurrentAdfdiWorkbook.Designer;
                    ExcelRange origin = ExcelApplication.Instance.ActiveSheet.GetRange("B2");
                    origin.Select();
                    var pickTable = EndToEndTests.PickTable;
                    EndToEndTests.Answering(() => designer.ComponentManager.InsertBinding(origin, designer.CurrentPageDef.FindBinding("EmployeesView1", typeof(PageDefBindingTree))), f =>
                    {
                        var table = f is BasePropertyEditorDialog ? ((BasePropertyEditorDialog)f).SelectedObject as Table : null;
                        if (table != null)
                        {
                            // Only the DepartmentId column becomes an editable list whose value is
                            // the row's DepartmentId binding; Single throws if the column is
                            // missing.
                            table.Columns.Single(c => c.ID == "DepartmentId").UpdateComponent = new TreeNodeList
                            {
                                List = new TreeNodeAttributeExpression { Value = "#{row.bindings.DepartmentId.inputValue}" },
                                ReadOnly = new BooleanExpression { Value = BooleanExpression.FalseValue },
                            };
                        }
                        return pickTable(f);
                    });
                    string tableId = designer.ComponentManager.FindIntersectingComponentsByRange(origin).Single().Id;
                    // Just Download and Upload menu items for the table.
                    ClickDesigner("m_worksheetPropsButton", EndToEndTests.Edit<Worksheet>(w => w.MenuItems = new[] { "Download", "Upload" }.Select(m => EndToEndTests.MenuItem(tableId, m)).ToArray()));
                });

                Click("Download");
                // A list column gets data validation whose formula refers to a generated name
                // beginning with LOV_, besides showing the value's display text.
                Assert.Equal("IT", Cell("I5"));
                Assert.StartsWith("=LOV_", (string)m_addIn.App.ActiveSheet.Range["I5"].Validation.Formula1);

                // Picking another entry and uploading must report the row as updated in its status
                // cell D5.
                m_addIn.App.UserEdit(m_addIn.App.ActiveSheet.Range["I5"], "Executive");
                Click("Upload");
                Assert.Equal("Row updated.", Cell("D5"));
                Click("Logout");
                // Clearing the cell makes the later download write the value itself, so a leftover
                // "Executive" cannot pass the assertion.
                ExcelApplication.Instance.ActiveSheet.GetRange("I5").Value2 = null;
                Click("Download");
                Assert.Equal("Executive", Cell("I5"));
            }
        }

        [Fact]
        public void TheFirstRefreshFormAfterLoginShowsTheFormListsCurrentRow()
        {
            using (var e2e = new EndToEndTests(m_addIn, m_server))
            {
                DesignPublishAndOpen(e2e, DesignForm);

                // Nothing else has filled the form yet, so this is the first refresh of the
                // session.
                Click("Refresh Form");
                Assert.Equal("King", Cell("C2"));
                // King's department, by its name once the server's list replies carry the display attribute.
                Assert.Equal("Executive", Cell("B2"));
            }
        }

        [Fact]
        public void InvokeActionSetOnTheCellMenuRunsTheCellsDoubleClickActionSet()
        {
            using (var e2e = new EndToEndTests(m_addIn, m_server))
            {
                // A form input text whose double-click action set refreshes the form (DownSync).
                DesignPublishAndOpen(e2e, () => Insert("C2", "m_adfInputTextButton", EndToEndTests.Edit<CellInputText>(c =>
                {
                    c.InputText.Value.Value = "#{bindings.LastName.inputValue}";
                    c.InputText.DoubleClickActionSet.Actions = new oracle.adf.client.windows.excel.common.compdef.Action[] { new WorksheetMethod { Method = WorksheetMethodType.DownSync } };
                })));
                // Before any action set runs, C2 is still empty.
                Assert.Equal("", Cell("C2"));

                // Right-clicking the cell first, so that the Cell command bar's "Invoke Action
                // Set" button belongs to C2.
                m_addIn.App.UserRightClick(m_addIn.App.ActiveSheet.Range["C2"]);
                ((Microsoft.Office.Core.CommandBarClass)m_addIn.App.CommandBars["Cell"]).Buttons.Single(b => b.Visible && b.Caption == "Invoke Action Set").PerformClick();
                // The button ran the cell's double-click action set, whose DownSync filled C2.
                Assert.Equal("King", Cell("C2"));
            }
        }

        [Fact]
        public void SaveFormUploadsAnEditedInputTextCommitsItAndTheServerKeepsIt()
        {
            using (var e2e = new EndToEndTests(m_addIn, m_server))
            {
                // The form, with a Salary input text and a Save Form command: UpSync, the page definition's Commit, DownSync.
                DesignPublishAndOpen(e2e, () =>
                {
                    DesignForm();
                    WorksheetMenuItem save = XmlComponentUtils.CreateWorksheetMenuItem();
                    save.Label.Value = "Save Form";
                    save.SelectActionSet.Actions = new oracle.adf.client.windows.excel.common.compdef.Action[]
                    {
                        new WorksheetMethod { Method = WorksheetMethodType.UpSync },
                        new ADFmAction { ActionID = new ActionBindingID { ID = "Commit" } },
                        new WorksheetMethod { Method = WorksheetMethodType.DownSync },
                    };
                    // Appends to the Refresh Form item that DesignForm set, rather than replacing
                    // it.
                    ClickDesigner("m_worksheetPropsButton", EndToEndTests.Edit<Worksheet>(w => w.MenuItems = w.MenuItems.Concat(new[] { save }).ToArray()));
                    Insert("D2", "m_adfInputTextButton", EndToEndTests.Edit<CellInputText>(c => c.InputText.Value.Value = "#{bindings.Salary.inputValue}"));
                });
                Click("Refresh Form");
                Assert.Equal("24000", Cell("D2"));

                // Editing the Salary cell gives UpSync a change to send before Commit.
                m_addIn.App.UserEdit(m_addIn.App.ActiveSheet.Range["D2"], 25000);
                Click("Save Form");
                // What a new session brings is what the server committed.
                Click("Logout");
                // Cleared so that only the refresh can bring a value back, taken from the server's
                // committed data.
                ExcelApplication.Instance.ActiveSheet.GetRange("D2").Value2 = null;
                Click("Refresh Form");
                Assert.Equal("25000", Cell("D2"));
            }
        }

        [Fact]
        public void ASavedRuntimeWorkbookOpensAgainAndRefreshesItsForm()
        {
            using (var e2e = new EndToEndTests(m_addIn, m_server))
            {
                DesignPublishAndOpen(e2e, DesignForm);
                Click("Refresh Form");
                // Saved with its cached metadata and list, the workbook reopens without a first load.
                string saved = Path.Combine(e2e.m_dir, "saved.xlsx");
                // Saved after a refresh, so the file holds the runtime state reached so far.
                m_addIn.App.ActiveWorkbook.SaveAs(saved);
                // Closes without saving again, answering No to any prompt.
                EndToEndTests.Answering(() => m_addIn.App.ActiveWorkbook.Close(false), f => DialogResult.No);
                EndToEndTests.Answering(() => m_addIn.App.Workbooks.Open(saved), f => DialogResult.OK);
                // Cleared so the assertion below depends on the refresh after reopening.
                ExcelApplication.Instance.ActiveSheet.GetRange("B2").Value2 = null;

                // The refresh after reopening may ask a question; it is answered Yes.
                EndToEndTests.Answering(() => Click("Refresh Form"), f => DialogResult.Yes);
                Assert.Equal("Executive", Cell("B2"));
            }
        }

        [Fact]
        public void AStartupEventsDownSyncFillsTheFormWhenTheSheetOpens()
        {
            using (var e2e = new EndToEndTests(m_addIn, m_server))
            {
                // A form input text and a worksheet Startup event whose action set refreshes the form (DownSync).
                DesignPublishAndOpen(e2e, () =>
                {
                    Insert("C2", "m_adfInputTextButton", EndToEndTests.Edit<CellInputText>(c => c.InputText.Value.Value = "#{bindings.LastName.inputValue}"));
                    // CreateActionSet supplies the event's action set before its actions are
                    // assigned.
                    var startup = new WorksheetEvent { Event = WorksheetEventName.Startup, ActionSet = XmlComponentUtils.CreateActionSet() };
                    startup.ActionSet.Actions = new oracle.adf.client.windows.excel.common.compdef.Action[] { new WorksheetMethod { Method = WorksheetMethodType.DownSync } };
                    ClickDesigner("m_worksheetPropsButton", EndToEndTests.Edit<Worksheet>(w => w.Events = new[] { startup }));
                });

                // No button is pressed: only the Startup event's DownSync can have filled C2 when
                // the published sheet opened.
                Assert.Equal("King", Cell("C2"));
            }
        }

        [Fact]
        public void ARowInsertedIntoATableTakesTheFormulaInColumnALeftOfTheTable()
        {
            using (var e2e = new EndToEndTests(m_addIn, m_server))
            {
                // The table starts at column B; column A beside its rows holds a formula.
                e2e.OpenPublished(true);
                Click("Download");
                // The formula lies in column A, outside the table that starts at column B, on its
                // first data row.
                m_addIn.App.ActiveSheet.Range["A3"].Formula = "=G3*2";
                m_addIn.App.ActiveSheet.Range["A4"].EntireRow.Insert();
                // The inserted row gets the formula from the row above, with its reference shifted
                // by one row, from G3 to G4.
                Assert.Equal("=G4*2", (string)m_addIn.App.ActiveSheet.Range["A4"].Formula);
            }
        }
    }
}
