/*
 * Edits a component-definition property through the UITypeEditor its descriptor declares, passing
 * a minimal ITypeDescriptorContext. Meanwhile a WinForms timer waits for the modal picker and
 * answers it by selecting a tree node and clicking OK or Cancel. Designing prepares an enabled
 * workbook bound to the sample project, with the sheet on the employees page definition, sets
 * DTWorkbookContext.Current, and clears it together with TableBeingEdited afterwards. The tests
 * check that Cancel leaves values unchanged, that OK writes the picked component id and method,
 * and that the attribute picker returns a row-binding expression.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.uimetadata;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.common.workbook;
using oracle.adf.client.windows.excel.designtime;
using oracle.adf.client.windows.excel.designtime.uicomponent;
using oracle.adf.client.windows.excel.om.api;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;
using Timer = System.Windows.Forms.Timer;

namespace Tests.Part007
{
    /// <summary>
    /// The designer's pickers, called from the property sheet's editors as the property grid calls
    /// them, answered by a timer that picks a node and presses OK or Cancel.
    /// </summary>
    [Collection("ExcelApplication")]
    public class DialogChoiceTests
    {
        /// <summary>
        /// Supplies the Instance and PropertyDescriptor an editor reads; it offers no services,
        /// since GetService returns null, and approves every change without sending notifications.
        /// </summary>
        private sealed class GridContext : ITypeDescriptorContext
        {
            public GridContext(object instance, string property)
            {
                Instance = instance;
                // Looks up the descriptor by name; an unknown property name gives null here and
                // then fails at GetEditor.
                PropertyDescriptor = TypeDescriptor.GetProperties(instance)[property];
            }

            public object Instance { get; }
            public PropertyDescriptor PropertyDescriptor { get; }
            public IContainer Container => null;
            public object GetService(Type serviceType) => null;
            public bool OnComponentChanging() => true;
            public void OnComponentChanged() { }
        }

        /// <summary>Edits the property through the editor the grid finds for it, while the modal picker is answered.</summary>
        private static object Edit(object instance, string property, Action<Form> answer)
        {
            var context = new GridContext(instance, property);
            // The cast assumes the property declares a UITypeEditor; without one, editor is null
            // and EditValue throws.
            var editor = (UITypeEditor)context.PropertyDescriptor.GetEditor(typeof(UITypeEditor));
            // The modal picker blocks EditValue on this thread, but its message loop still
            // delivers the WinForms Timer's Tick on the same thread, so the dialog can be
            // answered; the timer polls every 200 ms.
            var timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                // Before the picker opens, no visible modal form matches and the tick returns to
                // try again on the next one.
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Visible);
                if (form == null)
                    return;
                // The timer is stopped before answering, so a later tick cannot answer twice or
                // act on another dialog.
                timer.Stop();
                answer(form);
            };
            timer.Start();
            try
            {
                // The context serves both as the descriptor context and as the service provider;
                // the current value is passed in, and the editor's result is returned, which the
                // Cancel case shows to be the old value.
                return editor.EditValue(context, context, context.PropertyDescriptor.GetValue(instance));
            }
            finally
            {
                // Stops the timer even if the editor throws or returns before any dialog appeared.
                timer.Stop();
            }
        }

        /// <summary>Selects the tree node, as a click on it does, and presses the button.</summary>
        private static Action<Form> Pick(string node, Func<Form, IButtonControl> button) =>
            form =>
            {
                // Single requires exactly one TreeView directly on the form and throws otherwise.
                TreeView tree = form.Controls.OfType<TreeView>().Single();
                // Searches each root's descendants by Name and its direct children by Text; the
                // roots themselves are never candidates, and First throws when nothing matches.
                tree.SelectedNode = tree.Nodes.Cast<TreeNode>().SelectMany(r => r.Nodes.Find(node, true).Concat(r.Nodes.Cast<TreeNode>().Where(n => n.Text == node))).First();
                button(form).PerformClick();
            };

        /// <summary>A workbook integrated for design against the sample project, its sheet on the employees page definition.</summary>
        private static void Designing(Action<WorkbookDesigner, ExcelWorkbook> job)
        {
            ExcelApplication.SetInteropApplication(new Excel.Application());
            ExcelWorkbook workbook = ExcelApplication.Instance.OpenNewWorkbook();
            HeadlessMode headless = ClientInfo.Instance.Headless;
            bool wasHeadless = headless.Enabled;
            headless.Enabled = true; // components are inserted with their initial definition, no dialog
            WorkbookDesigner designer = null;
            try
            {
                WorkbookConverter.EnableWorkbook(workbook);
                designer = new WorkbookDesigner(workbook);
                // Current is set before any editor runs and cleared in finally.
                DTWorkbookContext.Current = new DTWorkbookContext(designer);
                designer.WorkbookSettings.ApplicationHomeFolder = PageDefinitionTests.SampleAppHome();
                designer.WorkbookSettings.Project = "ViewController";
                WorksheetMetadata sheet = designer.MetadataMgr.FindOrCreateWorksheetMetadataItem(workbook.ActiveSheet);
                Worksheet def = sheet.Worksheet;
                def.PageDef = new PageDefFile { PageDef = "view_EmployeesPageDef" };
                sheet.Worksheet = def;
                // Reloads the project artifacts after the home, project and page definition are
                // set, so the reload uses them.
                designer.ReloadJdevArtifacts();
                job(designer, workbook);
            }
            finally
            {
                DTWorkbookContext.Current = null;
                // TableBeingEdited is cleared as well, because the attribute test sets it.
                DTWorkbookContext.TableBeingEdited = null;
                if (designer != null)
                {
                    designer.Dispose();
                }
                headless.Enabled = wasHeadless;
            }
        }

        [Fact]
        public void ComponentMethodPickerFillsComponentIdAndMethodFromThePickedNode()
        {
            Designing((designer, workbook) =>
            {
                // Selecting B2 first gives InsertComponent a target cell for the table.
                workbook.ActiveSheet.GetRange("B2").Select();
                designer.ComponentManager.InsertComponent(UIComponentList.FindPaletteItem("Table"));
                // Single requires exactly one method-metadata item on the sheet, the inserted
                // table, and its Id is what OK should write.
                string tableId = designer.MetadataMgr.FindMethodMetadataItems(workbook.ActiveSheet).Single().Id;
                var action = new ComponentAction { ComponentID = "old", Method = "Upload" };

                // Cancel returns the old id and leaves Method as "Upload", so nothing is written.
                Assert.Equal("old", Edit(action, "ComponentID", Pick("Download", f => f.CancelButton)));
                Assert.Equal("Upload", action.Method);

                // OK returns the table's id as the edited value, while the picker sets Method on
                // the action directly.
                Assert.Equal(tableId, Edit(action, "ComponentID", Pick("Download", f => f.AcceptButton)));
                Assert.Equal("Download", action.Method);
            });
        }

        [Fact]
        public void TreeNodeAttributePickerGivesTheExpressionOfThePickedAttribute()
        {
            Designing((designer, workbook) =>
            {
                var table = new Table();
                table.TreeID = new TreeBindingID { ID = "EmployeesView1" };
                // The tree binding named by TreeID is the one whose attributes the picker lists.
                DTWorkbookContext.TableBeingEdited = table;

                var picked = (TreeNodeAttributeExpression)Edit(table, "UniqueAttribute", Pick("LastName", f => f.AcceptButton));

                Assert.Equal(ExpressionUtils.ConstructRowBindingExpression("LastName"), picked.Value);
            });
        }
    }
}
