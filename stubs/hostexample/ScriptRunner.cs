// Host example (not the real host): host actions read from a file, one a line, done as a macro would
// do them, for a run without a mouse. Each line is echoed with "> " and what it gives is printed:
//   new                      a new workbook
//   open PATH                open a workbook file
//   click LABEL              click the visible ribbon control with that label (a menu's items too)
//   ribbon                   print the visible tabs, groups and controls (label, enabled)
//   set A1 VALUE             the user types VALUE into a cell of the active sheet
//   get A1                   print a cell's text
//   list A1                  print the items of a cell's list validation
//   button CAPTION           click the active sheet's button with that caption
//   insertrow N | deleterow N  insert or delete sheet row N (Excel's Insert/Delete of the whole row)
//   addsheet                 insert a new worksheet after the active one and print its name
//   sheet NAME               activate the worksheet with that name
//   cellmenu [ITEM]          print the Cell menu's visible items (right-click on the active cell), click ITEM
//   panes                    print the visible task panes
//   call METHOD [ARG...]     call a method of the automation object reached through COMAddIns
//   dialog [BUTTON]          print the open modal dialog's texts and press its button with that text
//   edit LABEL               press "..." on the open dialog's property with that label (its editor runs)
//   pick TEXT                select the item with that text in the open dialog's list
//   save | saveas PATH       save the active workbook
//   quit                     close the workbooks, shut the add-in down and end the program
// A line that fails prints "error: ..." and the program ends with exit code 1.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Office.Tools.Ribbon;

namespace HostExample
{
    internal sealed class ScriptRunner
    {
        private readonly HostForm m_form;
        private readonly Queue<string> m_lines;
        private bool m_busy;
        private DateTime m_waitingSince = DateTime.MaxValue;

        public ScriptRunner(HostForm form, string path)
        {
            m_form = form;
            m_lines = new Queue<string>(File.ReadAllLines(path).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#", StringComparison.Ordinal)));
        }

        /// <summary>Runs the host's own start as the first action, so dialogs it shows can be answered.</summary>
        public void Start(Action hostStart)
        {
            Schedule();
            m_busy = true;
            try
            {
                hostStart();
            }
            finally
            {
                m_busy = false;
            }
        }

        /// <summary>
        /// Each step gets a timer of its own: a timer does not tick again while its own tick runs, so a
        /// line that opens a modal dialog leaves the next step to a new timer, which ticks in the dialog.
        /// </summary>
        private void Schedule()
        {
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                Step();
            };
            timer.Start();
        }

        /// <summary>
        /// Runs the next line. While a line is still running (a modal dialog it opened is up) only a
        /// dialog line runs; a dialog nobody answers within 10 seconds is reported and closed.
        /// </summary>
        private void Step()
        {
            if (m_lines.Count == 0)
            {
                if (!m_busy)
                {
                    Finish();
                }
                else
                {
                    Schedule();
                }
                return;
            }
            bool isDialogLine = new[] { "dialog", "edit ", "pick " }.Any(w => m_lines.Peek().StartsWith(w, StringComparison.OrdinalIgnoreCase));
            if (isDialogLine && ModalDialog == null)
            {
                if (m_waitingSince == DateTime.MaxValue)
                {
                    m_waitingSince = DateTime.Now;
                }
                if (DateTime.Now - m_waitingSince < TimeSpan.FromSeconds(10))
                {
                    Schedule();
                    return;
                }
            }
            else if (m_busy && !isDialogLine)
            {
                if (m_waitingSince == DateTime.MaxValue)
                {
                    m_waitingSince = DateTime.Now;
                }
                var dialog = ModalDialog;
                if (dialog != null && DateTime.Now - m_waitingSince > TimeSpan.FromSeconds(10))
                {
                    Fail("unanswered dialog: " + dialog.Text + " " + string.Join(" | ", Texts(dialog)));
                    dialog.Close();
                }
                Schedule();
                return;
            }
            m_waitingSince = DateTime.MaxValue;
            string line = m_lines.Dequeue();
            Console.WriteLine("> " + line);
            bool outer = !m_busy;
            m_busy = true;
            Schedule();
            try
            {
                Run(line);
            }
            catch (Exception e)
            {
                Fail(e.GetType().Name + ": " + e.Message);
            }
            finally
            {
                if (outer)
                {
                    m_busy = false;
                }
                m_form.ShowAll();
            }
        }

        private void Run(string line)
        {
            string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string rest = line.Substring(words[0].Length).Trim();
            var app = m_form.App;
            switch (words[0].ToLowerInvariant())
            {
                case "new":
                    app.Workbooks.Add();
                    break;
                case "open":
                    app.Workbooks.Open(Path.GetFullPath(rest));
                    break;
                case "click":
                    var button = m_form.FindRibbonButton(rest) ?? throw new ArgumentException("no visible ribbon control labelled '" + rest + "'");
                    if (!button.Enabled)
                    {
                        throw new InvalidOperationException("the ribbon control '" + rest + "' is disabled");
                    }
                    button.PerformClick();
                    break;
                case "ribbon":
                    foreach (var tab in m_form.RibbonTabs.Where(t => t.Visible))
                    {
                        Console.WriteLine("tab " + tab.Label);
                        foreach (var group in tab.Groups.Where(g => g.Visible))
                        {
                            Console.WriteLine("  group " + group.Label);
                            PrintControls(group.Items, "    ");
                        }
                    }
                    break;
                case "set":
                    if (!app.UserEdit(m_form.ActiveSheet.get_Range(words[1]), words.Length > 2 ? (object)rest.Substring(words[1].Length).Trim() : null))
                    {
                        throw new InvalidOperationException("the cell refused the entry");
                    }
                    break;
                case "get":
                    Console.WriteLine(words[1] + " = " + Convert.ToString(m_form.ActiveSheet.get_Range(words[1]).Text, CultureInfo.InvariantCulture));
                    break;
                case "list":
                    foreach (string item in HostForm.ListItems(m_form.ActiveSheet.get_Range(words[1])) ?? throw new InvalidOperationException(words[1] + " has no list"))
                    {
                        Console.WriteLine("item " + item);
                    }
                    break;
                case "button":
                    var sheetButton = m_form.SheetButtons.FirstOrDefault(b => Plain(b.Text).Equals(rest, StringComparison.OrdinalIgnoreCase))
                                      ?? throw new ArgumentException("no button '" + rest + "' on the active sheet");
                    if (!sheetButton.Enabled)
                    {
                        throw new InvalidOperationException("the button '" + rest + "' is disabled");
                    }
                    sheetButton.PerformClick();
                    break;
                case "insertrow":
                    m_form.RowAt(int.Parse(words[1], CultureInfo.InvariantCulture)).Insert();
                    break;
                case "deleterow":
                    m_form.RowAt(int.Parse(words[1], CultureInfo.InvariantCulture)).Delete();
                    break;
                case "addsheet":
                    m_form.AddSheet();
                    Console.WriteLine("sheet " + m_form.ActiveSheet.Name);
                    break;
                case "sheet":
                    ((Microsoft.Office.Interop.Excel.Worksheet)(app.ActiveWorkbook ?? throw new InvalidOperationException("no active workbook")).Worksheets[rest]).Activate();
                    break;
                case "cellmenu":
                    if (!app.UserRightClick(app.ActiveCell))
                    {
                        foreach (var item in m_form.CellMenuButtons)
                        {
                            Console.WriteLine("item " + item.Caption + (item.Enabled ? string.Empty : " (disabled)"));
                        }
                        if (rest.Length > 0)
                        {
                            (m_form.CellMenuButtons.FirstOrDefault(b => b.Enabled && b.Caption == rest) ?? throw new ArgumentException("the cell menu has no item '" + rest + "'")).PerformClick();
                        }
                    }
                    break;
                case "panes":
                    foreach (var pane in m_form.VisibleTaskPanes)
                    {
                        Console.WriteLine("pane " + pane.Title);
                    }
                    break;
                case "call":
                    object result = m_form.CallAutomation(words[1], words.Skip(2).ToArray());
                    Console.WriteLine(words[1] + " -> " + (result ?? "done"));
                    break;
                case "dialog":
                    var dialog = ModalDialog ?? throw new InvalidOperationException("no dialog is open");
                    Console.WriteLine("dialog " + dialog.Text + ": " + string.Join(" | ", Texts(dialog)));
                    if (rest.Length > 0)
                    {
                        var press = Descendants(dialog).OfType<Button>().FirstOrDefault(b => b.Visible && Plain(b.Text).Equals(rest, StringComparison.OrdinalIgnoreCase))
                                    ?? throw new ArgumentException("the dialog has no button '" + rest + "'");
                        press.PerformClick();
                    }
                    break;
                case "edit":
                    var grid = Descendants(ModalDialog ?? throw new InvalidOperationException("no dialog is open")).OfType<PropertyGrid>().First();
                    GridItem root = grid.SelectedGridItem;
                    while (root.Parent != null)
                    {
                        root = root.Parent;
                    }
                    var property = GridItems(root).FirstOrDefault(i => i.GridItemType == GridItemType.Property && i.Label == rest)
                               ?? throw new ArgumentException("the dialog has no property '" + rest + "'");
                    var editor = (UITypeEditor)property.PropertyDescriptor.GetEditor(typeof(UITypeEditor)) ?? throw new ArgumentException(rest + " has no editor");
                    object owner = property.Parent.GridItemType == GridItemType.Property ? property.Parent.Value : grid.SelectedObject;
                    property.PropertyDescriptor.SetValue(owner, editor.EditValue((ITypeDescriptorContext)property, (IServiceProvider)property, property.Value));
                    grid.Refresh();
                    break;
                case "pick":
                    var list = Descendants(ModalDialog ?? throw new InvalidOperationException("no dialog is open")).OfType<ListBox>().First();
                    int index = Enumerable.Range(0, list.Items.Count).Where(i => list.GetItemText(list.Items[i]) == rest).DefaultIfEmpty(-1).First();
                    list.SelectedIndex = index >= 0 ? index : throw new ArgumentException("the list has no item '" + rest + "'");
                    break;
                case "save":
                    app.ActiveWorkbook.Save();
                    break;
                case "saveas":
                    app.ActiveWorkbook.SaveAs(Path.GetFullPath(rest));
                    break;
                case "quit":
                    m_lines.Clear();
                    break;
                default:
                    throw new ArgumentException("unknown host action '" + words[0] + "'");
            }
        }

        private static void PrintControls(IEnumerable<RibbonControl> controls, string indent)
        {
            foreach (var control in controls.Where(c => c.Visible))
            {
                if (control is RibbonMenu menu)
                {
                    Console.WriteLine(indent + "menu " + menu.Label + (menu.Enabled ? string.Empty : " (disabled)"));
                    PrintControls(menu.Items, indent + "  ");
                }
                else if (control is RibbonButton button)
                {
                    Console.WriteLine(indent + "button " + button.Label + (button.Enabled ? string.Empty : " (disabled)"));
                }
            }
        }

        private Form ModalDialog => Application.OpenForms.Cast<Form>().LastOrDefault(f => f != m_form && f.Modal && f.Visible);

        private static IEnumerable<GridItem> GridItems(GridItem item) =>
            item.GridItems.Cast<GridItem>().SelectMany(i => new[] { i }.Concat(GridItems(i)));

        private static IEnumerable<Control> Descendants(Control control) =>
            control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Descendants(c)));

        /// <summary>The dialog's control texts; Mono draws a message box's text itself, so that text is read from its field.</summary>
        private static IEnumerable<string> Texts(Form dialog) =>
            new[] { dialog.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(dialog) as string }.Where(t => t != null)
                .Concat(Descendants(dialog).Where(c => c.Visible && !string.IsNullOrWhiteSpace(c.Text)).Select(c => c is Button ? "[" + Plain(c.Text) + "]" : c.Text.Trim()));

        private static string Plain(string text) => (text ?? string.Empty).Replace("&", string.Empty);

        private void Fail(string message)
        {
            Console.WriteLine("error: " + message);
            m_form.ExitCode = 1;
        }

        private void Finish()
        {
            m_form.ShutDown();
            m_form.Close();
        }
    }
}
