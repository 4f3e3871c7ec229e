/*
 * Calls UITypeEditor.EditValue directly with a hand-made site and checks the array it returns.
 * Edit starts a WinForms timer before the blocking call; the modal dialog's message loop delivers
 * its ticks on the same thread, so a tick can find the open form and press its buttons, which
 * closes the dialog and lets EditValue return.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using oracle.adf.client.windows.excel.common.compdef;
using Xunit;
using Timer = System.Windows.Forms.Timer;
using Button = System.Windows.Forms.Button;
using Action = oracle.adf.client.windows.excel.common.compdef.Action;

namespace Tests.Part002
{
    /// <summary>
    /// The array editors of the designer's property sheet, called as the property grid calls them:
    /// the editor the property names, a context for the edited property, and an editor service
    /// that shows the collection form modally, answered here by a timer.
    /// </summary>
    public class ArrayEditorTests
    {
        /// <summary>
        /// GetService returns this object only for IWindowsFormsEditorService, so the editor
        /// reaches ShowDialog. There is no container and the change notifications do nothing, so no
        /// designer is involved.
        /// </summary>
        private sealed class GridSite : ITypeDescriptorContext, IWindowsFormsEditorService
        {
            public GridSite(object instance, PropertyDescriptor property)
            {
                Instance = instance;
                PropertyDescriptor = property;
            }

            public object Instance { get; }
            public PropertyDescriptor PropertyDescriptor { get; }
            public IContainer Container => null;
            public object GetService(Type serviceType) => serviceType == typeof(IWindowsFormsEditorService) ? this : null;
            public bool OnComponentChanging() => true;
            public void OnComponentChanged() { }
            public DialogResult ShowDialog(Form dialog) => dialog.ShowDialog();
            /// <summary>
            /// An editor that tries a drop-down instead of a dialog gets an exception rather than
            /// waiting.
            /// </summary>
            public void DropDownControl(Control control) => throw new NotSupportedException();
            public void CloseDropDown() { }
        }

        private static IEnumerable<Control> AllControls(Control parent) =>
            parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(AllControls(c)));

        /// <summary>
        /// Ampersands are stripped before comparing, so a button whose text is "&amp;Add" matches
        /// "Add". First throws when no button matches.
        /// </summary>
        private static void Press(Form form, string text) =>
            AllControls(form).OfType<Button>().First(b => b.Text.Replace("&", "") == text).PerformClick();

        /// <summary>Edits the property through its editor while the collection form is answered by pressing the buttons named.</summary>
        private static object Edit(object instance, string property, params string[] buttons)
        {
            PropertyDescriptor descriptor = TypeDescriptor.GetProperties(instance)[property];
            var editor = (UITypeEditor)descriptor.GetEditor(typeof(UITypeEditor));
            var site = new GridSite(instance, descriptor);
            // Ticks that come before the dialog is visible just return. Stopping the timer before
            // pressing keeps a later tick from pressing the buttons a second time.
            var timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Visible);
                if (form == null)
                    return;
                timer.Stop();
                foreach (string button in buttons)
                    Press(form, button);
            };
            timer.Start();
            try
            {
                return editor.EditValue(site, site, descriptor.GetValue(instance));
            }
            finally
            {
                // Stopped again here in case EditValue returns or throws before any tick found the
                // form.
                timer.Stop();
            }
        }

        [Fact]
        public void RibbonCommandAddedInWorksheetPropertiesIsKeptOnOkAndDroppedOnCancel()
        {
            Worksheet worksheet = XmlComponentUtils.CreateWorksheet();
            // Edit never writes its result back into the property, so both calls start from this
            // empty array. Cancel must therefore return an empty array, and OK must return exactly
            // the one item added.
            worksheet.MenuItems = new WorksheetMenuItem[0];

            Assert.Empty((WorksheetMenuItem[])Edit(worksheet, "MenuItems", "Add", "Cancel"));
            Assert.Single((WorksheetMenuItem[])Edit(worksheet, "MenuItems", "Add", "OK"));
        }

        [Fact]
        public void ActionAddedToAnActionSetIsKeptOnOk()
        {
            var actionSet = new ActionSet { Actions = new Action[0] };

            var actions = (Action[])Edit(actionSet, "Actions", "Add", "OK");

            // Single checks the count and returns the item, whose type shows which Action type Add
            // creates.
            Assert.IsType<ADFmAction>(Assert.Single(actions));
        }
    }
}
