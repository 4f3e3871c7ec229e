// Host example (not the real host): Excel's window. The ribbon's visible tabs, groups and controls are
// buttons that raise the controls' Click; the grid shows the active sheet's cells, where editing,
// double-click and right-click raise the sheet's events and right-click shows the Cell menu's items, a
// row header's right-click inserts or deletes the row, and a list cell offers its validation list's
// items; the active sheet's buttons sit above the grid, the sheet tabs (with Insert Sheet) below, the
// visible custom task panes on the right.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Excel;
using Microsoft.Office.Tools.Ribbon;
using Excel = Microsoft.Office.Interop.Excel;

namespace HostExample
{
    internal sealed class HostForm : Form
    {
        /// <summary>
        /// Only 40 rows and 12 columns (A to L) are shown, and a cell outside them cannot be
        /// reached from the grid, unlike Excel's full sheet.
        /// </summary>
        private const int Rows = 40;
        private const int Cols = 12;
        private const string AddInAssembly = "oracle.adf.client.windows.excel.client";
        private const string AddInClass = "oracle.adf.client.windows.excel.client.ThisAddIn";

        private readonly Excel.ApplicationClass m_app = new Excel.ApplicationClass();
        private readonly ApplicationFactoryClass m_factory = new ApplicationFactoryClass();
        private readonly TabControl m_ribbon = new TabControl { Dock = DockStyle.Top, Height = 165 };
        private readonly DataGridView m_grid = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false, RowCount = 0 };
        private readonly FlowLayoutPanel m_sheetTabs = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 30 };
        private readonly FlowLayoutPanel m_sheetButtons = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 30 };
        private readonly TabControl m_panes = new TabControl { Dock = DockStyle.Right, Width = 320, Visible = false };
        private readonly ToolStripStatusLabel m_status = new ToolStripStatusLabel();
        private readonly ToolStripMenuItem m_windowMenu = new ToolStripMenuItem("&Window");
        private readonly string m_startWorkbook;
        private readonly string m_script;
        private AddInBase m_addIn;
        private IRibbonExtension[] m_ribbons = new IRibbonExtension[0];
        private CustomTaskPaneCollectionClass m_taskPanes;
        private bool m_filling;
        private bool m_shutDown;

        public HostForm(string startWorkbook, string script)
        {
            m_startWorkbook = startWorkbook;
            m_script = script;
            Text = "Host example";
            Width = 1100;
            Height = 750;
            var menu = new MenuStrip();
            var file = new ToolStripMenuItem("&File");
            file.DropDownItems.Add("&New", null, (s, e) => Do(() => m_app.Workbooks.Add()));
            file.DropDownItems.Add("&Open...", null, (s, e) => Do(OpenWithDialog));
            file.DropDownItems.Add("Save &As...", null, (s, e) => Do(SaveAsWithDialog));
            file.DropDownItems.Add("E&xit", null, (s, e) => Close());
            var automation = new ToolStripMenuItem("&Automation");
            automation.DropDownOpening += (s, e) => FillAutomationMenu(automation);
            m_windowMenu.DropDownOpening += (s, e) => FillWindowMenu();
            menu.Items.AddRange(new ToolStripItem[] { file, automation, m_windowMenu });
            var status = new StatusStrip();
            status.Items.Add(m_status);
            Controls.Add(m_grid);
            Controls.Add(m_panes);
            Controls.Add(m_sheetTabs);
            Controls.Add(m_sheetButtons);
            Controls.Add(m_ribbon);
            Controls.Add(menu);
            Controls.Add(status);
            MainMenuStrip = menu;
            SetUpGrid();
            m_app.StateChanged += (s, e) => ShowWorkbook();
        }

        public int ExitCode { get; set; }

        internal Excel.ApplicationClass App => m_app;

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            Action start = () =>
            {
                Do(LoadAddIn);
                if (m_addIn == null)
                {
                    ExitCode = 1;
                }
                // Excel opens its first workbook after the add-ins have loaded.
                Do(() =>
                {
                    if (m_startWorkbook != null)
                    {
                        m_app.Workbooks.Open(System.IO.Path.GetFullPath(m_startWorkbook));
                    }
                    else
                    {
                        m_app.Workbooks.Add();
                    }
                });
            };
            if (m_script != null)
            {
                // The script can answer the dialogs that loading the add-in or the workbook shows.
                new ScriptRunner(this, m_script).Start(start);
            }
            else
            {
                start();
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            ShutDown();
            base.OnFormClosing(e);
        }

        #region the add-in

        /// <summary>As the add-in runtime does: create the add-in class, take its ribbons and automation object, start it.</summary>
        private void LoadAddIn()
        {
            // Excel's Hwnd is its main window: the add-in's dialogs take it as their owner.
            m_app.Hwnd = Handle.ToInt32();
            var type = Assembly.Load(AddInAssembly).GetType(AddInClass, true);
            m_addIn = (AddInBase)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null, new object[] { m_factory, m_app }, CultureInfo.InvariantCulture);
            m_taskPanes = type.GetField("CustomTaskPanes", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(m_addIn) as CustomTaskPaneCollectionClass;
            if (m_taskPanes != null)
            {
                m_taskPanes.Changed += (s, e) => ShowTaskPanes();
            }
            m_ribbons = m_addIn.GetRibbons();
            m_app.AddIns.Register(oracle.adf.client.windows.excel.common.AddinConfiguration.AdfdiExcelAddinIdRuntime,
                type.Assembly.GetName().Name, m_addIn.GetAutomationObject());
            m_addIn.StartAddIn();
            foreach (var ribbon in m_ribbons.OfType<RibbonBase>())
            {
                var ui = new RibbonUIClass();
                ui.Invalidated += (s, e) => ShowRibbon();
                ribbon.RaiseLoad(ui);
            }
            ShowRibbon();
        }

        internal void ShutDown()
        {
            if (m_shutDown || m_addIn == null)
            {
                return;
            }
            m_shutDown = true;
            Do(() => m_app.Quit());
            Do(m_addIn.ShutdownAddIn);
            foreach (var ribbon in m_ribbons.OfType<RibbonBase>())
            {
                Do(ribbon.RaiseClose);
            }
        }

        /// <summary>The add-in's automation object, as an automation client reaches it through COMAddIns.</summary>
        internal object AutomationObject
        {
            get
            {
                object id = oracle.adf.client.windows.excel.common.AddinConfiguration.AdfdiExcelAddinIdRuntime;
                return m_app.COMAddIns.Item(ref id).Object;
            }
        }

        /// <summary>Calls a method of the automation object by name, as a late-bound automation client does.</summary>
        internal object CallAutomation(string method, string[] args)
        {
            object target = AutomationObject;
            var info = target.GetType().GetMethods().FirstOrDefault(m => m.Name.Equals(method, StringComparison.OrdinalIgnoreCase) && m.GetParameters().Length == args.Length)
                       ?? throw new MissingMethodException("the automation object has no method " + method + " with " + args.Length + " argument(s)");
            var values = info.GetParameters().Select((p, i) => Convert.ChangeType(args[i], p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
            try
            {
                return info.Invoke(target, values);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        private void FillAutomationMenu(ToolStripMenuItem menu)
        {
            menu.DropDownItems.Clear();
            if (m_addIn == null)
            {
                return;
            }
            foreach (var method in AutomationObject.GetType().GetInterfaces().SelectMany(i => i.GetMethods()).Where(m => m.GetParameters().Length == 0 && !m.IsSpecialName))
            {
                menu.DropDownItems.Add(method.Name, null, (s, e) => Do(() => m_status.Text = method.Name + ": " + (CallAutomation(method.Name, new string[0]) ?? "done")));
            }
        }

        #endregion

        #region the ribbon

        internal IEnumerable<RibbonTab> RibbonTabs => m_ribbons.OfType<RibbonBase>().SelectMany(r => r.Tabs);

        internal void ShowRibbon()
        {
            string selected = m_ribbon.SelectedTab?.Text;
            m_ribbon.SuspendLayout();
            m_ribbon.TabPages.Clear();
            foreach (var tab in RibbonTabs.Where(t => t.Visible))
            {
                var page = new TabPage(tab.Label);
                var flow = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true, WrapContents = false };
                foreach (var group in tab.Groups.Where(g => g.Visible))
                {
                    var box = new GroupBox { Text = group.Label, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink };
                    var items = new FlowLayoutPanel { Location = new System.Drawing.Point(3, 16), AutoSize = true, FlowDirection = FlowDirection.TopDown, MaximumSize = new System.Drawing.Size(0, 110) };
                    foreach (var control in group.Items.Where(c => c.Visible))
                    {
                        items.Controls.Add(RibbonControlView(control));
                    }
                    if (group.DialogLauncher is RibbonDialogLauncher launcher && group is RibbonGroupClass g)
                    {
                        items.Controls.Add(new Button { Text = "\u2198", Width = 24, Enabled = launcher.Enabled }.With(b => b.Click += (s, e) => Do(g.PerformDialogLauncherClick)));
                    }
                    box.Controls.Add(items);
                    flow.Controls.Add(box);
                }
                page.Controls.Add(flow);
                m_ribbon.TabPages.Add(page);
                if (page.Text == selected)
                {
                    m_ribbon.SelectedTab = page;
                }
            }
            m_ribbon.ResumeLayout();
        }

        private Control RibbonControlView(RibbonControl control)
        {
            if (control is RibbonMenu menu)
            {
                var button = new Button { Text = menu.Label + " \u25BE", AutoSize = true, Enabled = menu.Enabled };
                button.Click += (s, e) =>
                {
                    var strip = new ContextMenuStrip();
                    // Only button items of a menu are listed, so a nested menu or other item kind
                    // inside it does not appear, whereas Excel opens nested menus as submenus.
                    foreach (var item in menu.Items.Where(i => i.Visible).OfType<RibbonButtonClass>())
                    {
                        strip.Items.Add(item.Label, null, (s2, e2) => Do(item.PerformClick)).Enabled = item.Enabled;
                    }
                    strip.Show(button, 0, button.Height);
                };
                return button;
            }
            // Ribbon controls other than menus and buttons have no view here, and for them this
            // cast throws. Excel draws every ribbon control kind.
            var ribbonButton = (RibbonButtonClass)control;
            var view = new CheckBox { Appearance = Appearance.Button, Text = ribbonButton.Label, AutoSize = true, Enabled = ribbonButton.Enabled, Checked = ribbonButton.IsToggle && ribbonButton.Checked, AutoCheck = false };
            view.Click += (s, e) => Do(ribbonButton.PerformClick);
            return view;
        }

        /// <summary>The visible ribbon control with this label (ampersands ignored), looked up through visible tabs and groups.</summary>
        internal RibbonButtonClass FindRibbonButton(string label)
        {
            string Plain(string s) => (s ?? string.Empty).Replace("&", string.Empty);
            IEnumerable<RibbonControl> Flatten(IEnumerable<RibbonControl> items) =>
                items.Where(c => c.Visible).SelectMany(c => c is RibbonMenu m ? new[] { c }.Concat(Flatten(m.Items)) : new[] { c });
            return Flatten(RibbonTabs.Where(t => t.Visible).SelectMany(t => t.Groups).Where(g => g.Visible).SelectMany(g => g.Items))
                .OfType<RibbonButtonClass>().FirstOrDefault(b => Plain(b.Label).Equals(Plain(label), StringComparison.OrdinalIgnoreCase));
        }

        #endregion

        #region the workbook

        private void SetUpGrid()
        {
            m_grid.ColumnCount = Cols;
            for (int c = 0; c < Cols; c++)
            {
                m_grid.Columns[c].HeaderText = ColumnName(c + 1);
                m_grid.Columns[c].SortMode = DataGridViewColumnSortMode.NotSortable;
            }
            m_grid.RowCount = Rows;
            for (int r = 0; r < Rows; r++)
            {
                m_grid.Rows[r].HeaderCell.Value = (r + 1).ToString(CultureInfo.InvariantCulture);
            }
            m_grid.RowHeadersWidth = 50;
            m_grid.CellEndEdit += (s, e) => Do(() =>
            {
                var text = Convert.ToString(m_grid[e.ColumnIndex, e.RowIndex].Value, CultureInfo.CurrentCulture);
                // Only numbers in the current culture are parsed, so "2.5" becomes the double 2.5
                // and anything else stays text. Excel would also turn dates and percentages into
                // values.
                object value = string.IsNullOrEmpty(text) ? null : double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out var d) ? (object)d : text;
                if (!m_app.UserEdit(CellAt(e.RowIndex, e.ColumnIndex), value))
                {
                    m_status.Text = "The cell refused the entry.";
                }
                ShowWorkbook();
            });
            m_grid.CellClick += (s, e) => Do(() =>
            {
                if (e.RowIndex >= 0 && e.ColumnIndex >= 0)
                {
                    var cell = CellAt(e.RowIndex, e.ColumnIndex);
                    m_app.UserSelect(cell);
                    // The list opens as soon as a list cell is clicked. In Excel a selected list
                    // cell shows an arrow, and the list opens only from that arrow.
                    ShowListDropDown(cell, m_grid.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, false));
                }
            });
            m_grid.CellDoubleClick += (s, e) => Do(() =>
            {
                if (e.RowIndex >= 0 && e.ColumnIndex >= 0 && !m_app.UserDoubleClick(CellAt(e.RowIndex, e.ColumnIndex)))
                {
                    m_grid.BeginEdit(true);
                }
            });
            m_grid.CellMouseClick += (s, e) => Do(() =>
            {
                if (e.Button == MouseButtons.Right && e.RowIndex >= 0 && e.ColumnIndex >= 0 && !m_app.UserRightClick(CellAt(e.RowIndex, e.ColumnIndex)))
                {
                    ShowCellMenu(m_grid.PointToClient(Cursor.Position));
                }
            });
            m_grid.RowHeaderMouseClick += (s, e) => Do(() =>
            {
                if (e.Button == MouseButtons.Right)
                {
                    int row = e.RowIndex + 1;
                    m_app.UserSelect(RowAt(row));
                    // Only Insert and Delete are offered for the row, unlike Excel's row menu,
                    // which also has cut, copy, paste, height and hiding commands.
                    var strip = new ContextMenuStrip();
                    strip.Items.Add("&Insert", null, (s2, e2) => Do(() => RowAt(row).Insert()));
                    strip.Items.Add("&Delete", null, (s2, e2) => Do(() => RowAt(row).Delete()));
                    strip.Show(m_grid, m_grid.PointToClient(Cursor.Position));
                }
            });
        }

        /// <summary>A sheet row, as Excel's Rows(N): its Insert and Delete shift the cells below and raise the sheet's Change.</summary>
        internal Excel.Range RowAt(int row) => ActiveSheet.get_Range("A" + row.ToString(CultureInfo.InvariantCulture)).EntireRow;

        /// <summary>The items of a cell's list validation (its comma list, or the cells or value its formula refers to); null for other cells.</summary>
        internal static List<string> ListItems(Excel.Range cell)
        {
            string formula;
            try
            {
                if (cell.Validation.Type != (int)Excel.XlDVType.xlValidateList)
                {
                    return null;
                }
                formula = cell.Validation.Formula1 ?? string.Empty;
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                return null;
            }
            if (formula.StartsWith("=", StringComparison.Ordinal))
            {
                object source = cell.Worksheet.Evaluate(formula);
                if (source is Excel.Range range)
                {
                    return range.Cast<Excel.Range>().Select(c => (string)Convert.ToString(c.Text, CultureInfo.CurrentCulture)).Where(t => t.Length > 0).ToList();
                }
                formula = Convert.ToString(source, CultureInfo.CurrentCulture);
            }
            return formula.Split(',').Select(t => t.Trim()).ToList();
        }

        /// <summary>As Excel's drop-down on a list cell: the items under the cell; picking one is the user's entry.</summary>
        private void ShowListDropDown(Excel.Range cell, System.Drawing.Rectangle at)
        {
            var items = ListItems(cell);
            if (items == null)
            {
                return;
            }
            var strip = new ContextMenuStrip();
            foreach (string item in items)
            {
                strip.Items.Add(item, null, (s, e) => Do(() =>
                {
                    if (!m_app.UserEdit(cell, item))
                    {
                        m_status.Text = "The cell refused the entry.";
                    }
                }));
            }
            strip.Show(m_grid, at.Left, at.Bottom);
        }

        /// <summary>The active sheet's buttons (its controls, through the add-in runtime's host item).</summary>
        internal IEnumerable<Microsoft.Office.Tools.Excel.Controls.Button> SheetButtons =>
            m_app.ActiveSheet is Excel.Worksheet sheet ? m_factory.GetVstoObject(sheet).Controls.OfType<Microsoft.Office.Tools.Excel.Controls.Button>() : Enumerable.Empty<Microsoft.Office.Tools.Excel.Controls.Button>();

        /// <summary>As Excel's Insert Sheet: a new worksheet after the active one, which becomes active.</summary>
        internal void AddSheet()
        {
            var book = m_app.ActiveWorkbook ?? throw new InvalidOperationException("no active workbook");
            book.Worksheets.Add(After: book.ActiveSheet);
        }

        private void ShowCellMenu(System.Drawing.Point at)
        {
            var strip = new ContextMenuStrip();
            // Only the visible buttons of the Cell command bar are listed. Excel's own built-in
            // cell commands such as cut, copy and paste are not here.
            foreach (var button in CellMenuButtons)
            {
                strip.Items.Add(button.Caption, null, (s, e) => Do(() => button.PerformClick())).Enabled = button.Enabled;
            }
            if (strip.Items.Count > 0)
            {
                strip.Show(m_grid, at);
            }
        }

        internal IEnumerable<CommandBarButtonClass> CellMenuButtons => ((CommandBarClass)m_app.CommandBars["Cell"]).Buttons.Where(b => b.Visible);

        internal static string ColumnName(int column)
        {
            string name = string.Empty;
            for (; column > 0; column = (column - 1) / 26)
            {
                name = (char)('A' + (column - 1) % 26) + name;
            }
            return name;
        }

        private Excel.Range CellAt(int row, int col) => ActiveSheet.get_Range(ColumnName(col + 1) + (row + 1).ToString(CultureInfo.InvariantCulture));

        internal Excel.Worksheet ActiveSheet => m_app.ActiveSheet as Excel.Worksheet ?? throw new InvalidOperationException("no active worksheet");

        private void ShowWorkbook()
        {
            if (m_filling || IsDisposed)
            {
                return;
            }
            m_filling = true;
            try
            {
                var book = m_app.ActiveWorkbook;
                Text = book == null ? "Host example" : book.Name + " - Host example";
                var sheet = m_app.ActiveSheet as Excel.Worksheet;
                if (!m_grid.IsCurrentCellInEditMode)
                {
                    for (int r = 0; r < Rows; r++)
                    {
                        for (int c = 0; c < Cols; c++)
                        {
                            m_grid[c, r].Value = sheet == null ? null : Convert.ToString(CellAt(r, c).Text, CultureInfo.CurrentCulture);
                        }
                    }
                }
                m_sheetTabs.Controls.Clear();
                if (book != null)
                {
                    foreach (Excel.Worksheet s in book.Worksheets)
                    {
                        if (s.Visible != Excel.XlSheetVisibility.xlSheetVisible)
                        {
                            continue;
                        }
                        var tab = new Button { Text = s.Name, AutoSize = true, Enabled = s != sheet };
                        var target = s;
                        tab.Click += (o, e) => Do(target.Activate);
                        m_sheetTabs.Controls.Add(tab);
                    }
                    m_sheetTabs.Controls.Add(new Button { Text = "Insert Sheet", AutoSize = true }.With(b => b.Click += (o, e) => Do(AddSheet)));
                }
                m_sheetButtons.Controls.Clear();
                // The sheet's buttons sit in one strip above the grid, in the order they were
                // added. Their TopLeftCell is ignored, while Excel draws each button over its
                // cell.
                foreach (var button in SheetButtons)
                {
                    var view = new Button { Text = button.Text, AutoSize = true, Enabled = button.Enabled };
                    view.Click += (o, e) => Do(button.PerformClick);
                    m_sheetButtons.Controls.Add(view);
                }
                m_sheetButtons.Visible = m_sheetButtons.Controls.Count > 0;
            }
            finally
            {
                m_filling = false;
            }
        }

        private void ShowTaskPanes()
        {
            m_panes.TabPages.Clear();
            // All visible panes share one tabbed panel on the right, and each pane's DockPosition,
            // Width and Height are ignored. Excel docks every pane separately at its own place and
            // size.
            foreach (var pane in m_taskPanes.Panes.Where(p => p.Visible && p.Control != null))
            {
                var page = new TabPage(pane.Title);
                pane.Control.Dock = DockStyle.Fill;
                page.Controls.Add(pane.Control);
                m_panes.TabPages.Add(page);
            }
            m_panes.Visible = m_panes.TabPages.Count > 0;
        }

        internal IEnumerable<CustomTaskPane> VisibleTaskPanes => m_taskPanes?.Panes.Where(p => p.Visible) ?? Enumerable.Empty<CustomTaskPane>();

        private void FillWindowMenu()
        {
            m_windowMenu.DropDownItems.Clear();
            foreach (var book in m_app.OpenWorkbooks)
            {
                var item = (ToolStripMenuItem)m_windowMenu.DropDownItems.Add(book.Name, null, (s, e) => Do(book.Activate));
                item.Checked = book == m_app.ActiveWorkbook;
            }
        }

        private void OpenWithDialog()
        {
            // Only .xlsx and .xlsm are offered by name, besides All files, unlike Excel's open
            // dialog, which also lists other formats such as .xls and .csv.
            using (var dialog = new OpenFileDialog { Filter = "Workbooks (*.xlsx;*.xlsm)|*.xlsx;*.xlsm|All files (*.*)|*.*" })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    m_app.Workbooks.Open(dialog.FileName);
                }
            }
        }

        private void SaveAsWithDialog()
        {
            var book = m_app.ActiveWorkbook ?? throw new InvalidOperationException("no active workbook");
            // No file format is passed to SaveAs, so the chosen .xlsm or .xlsx filter only sets
            // the name's extension.
            using (var dialog = new SaveFileDialog { Filter = "Workbook (*.xlsx)|*.xlsx|Macro-enabled workbook (*.xlsm)|*.xlsm", FileName = book.Name })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    book.SaveAs(dialog.FileName);
                }
            }
        }

        #endregion

        /// <summary>Runs a user action; an error the host would show goes to the status bar and standard error.</summary>
        internal void Do(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                m_status.Text = e.Message;
                Console.Error.WriteLine("host: " + e);
            }
            ShowAll();
        }

        internal void ShowAll()
        {
            if (!IsDisposed)
            {
                ShowRibbon();
                ShowWorkbook();
            }
        }
    }

    internal static class ControlExtensions
    {
        public static T With<T>(this T control, Action<T> setUp)
        {
            setUp(control);
            return control;
        }
    }
}
