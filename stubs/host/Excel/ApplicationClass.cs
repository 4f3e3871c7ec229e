// Stand-in for the host (not the real Excel): the application. `new Application()` (or new ApplicationClass())
// creates it with no workbook open. It keeps the open workbooks, the active workbook/sheet/selection, fires
// Excel's application events only while EnableEvents is true, and offers a host program the user's actions
// (UserEdit, UserSelect, UserDoubleClick, UserRightClick, Undo) that raise the events Excel raises for them.
// Screen updating, cursor, window geometry, VBE, language settings and file dialogs are inert.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    [System.Runtime.InteropServices.Guid("00024500-0000-0000-C000-000000000046")]
    public class ApplicationClass : Application
    {
        private readonly List<WorkbookClass> m_books = new List<WorkbookClass>();
        private readonly CommandBarsClass m_commandBars = new CommandBarsClass();
        private readonly COMAddInsClass m_comAddIns = new COMAddInsClass();
        /// <summary>
        /// One window object serves every workbook here, whereas Excel gives each open workbook a
        /// window of its own; ActiveWindow and Windows both hand out this single object.
        /// </summary>
        private readonly WindowClass m_window;
        private int m_bookCounter;
        private UndoRecord m_undo;

        public ApplicationClass()
        {
            m_window = new WindowClass(this);
        }

        internal WorkbookClass ActiveWorkbookObject { get; private set; }
        internal WorksheetClass ActiveSheetObject => ActiveWorkbookObject?.ActiveSheetObject;
        internal ClipboardData Clipboard { get; set; }

        /// <summary>The open workbooks, for a host program.</summary>
        public IList<Workbook> OpenWorkbooks => m_books.Cast<Workbook>().ToList();

        /// <summary>The COM add-ins; a host program registers the add-in's automation object here.</summary>
        public COMAddInsClass AddIns => m_comAddIns;

        /// <summary>Whether the user is editing a cell (Excel then disables its New button, which the add-in checks).</summary>
        public bool CellEditMode
        {
            get => !m_commandBars["Worksheet Menu Bar"].FindControl(Id: 18).Enabled;
            set => m_commandBars["Worksheet Menu Bar"].FindControl(Id: 18).Enabled = !value;
        }

        /// <summary>Raised after any change of cells, sheets or workbooks, so a host program can redraw.</summary>
        public event EventHandler StateChanged;

        #region _Application

        public Application Application => this;
        public string Name => "Microsoft Excel";
        /// <summary>
        /// This is fixed text, whereas Excel reports the version of the installation that is
        /// running.
        /// </summary>
        public string Version => "16.0";
        /// <summary>
        /// This is settable and stays zero until a host sets it, whereas Excel's Hwnd is read-only
        /// and gives the handle of its main window.
        /// </summary>
        public int Hwnd { get; set; }
        public bool Visible { get; set; } = true;
        public bool DisplayAlerts { get; set; } = true;
        public bool DisplayDocumentActionTaskPane { get; set; }
        public bool EnableEvents { get; set; } = true;
        public bool ScreenUpdating { get; set; } = true;
        public bool Interactive { get; set; } = true;
        public XlMousePointer Cursor { get; set; } = XlMousePointer.xlDefault;
        public MsoAutomationSecurity AutomationSecurity { get; set; } = MsoAutomationSecurity.msoAutomationSecurityByUI;
        public COMAddIns COMAddIns => m_comAddIns;
        public CommandBars CommandBars => m_commandBars;
        public LanguageSettings LanguageSettings { get; } = new LanguageSettingsClass();
        public Microsoft.Vbe.Interop.VBE VBE { get; } = new Microsoft.Vbe.Interop.VBEClass();
        public WorksheetFunction WorksheetFunction => new WorksheetFunctionClass();
        public Workbooks Workbooks => new WorkbooksClass(this);
        public Windows Windows => new WindowsClass(m_window);
        public Window ActiveWindow => ActiveWorkbookObject == null ? null : m_window;
        public Workbook ActiveWorkbook => ActiveWorkbookObject;
        public dynamic ActiveSheet => ActiveSheetObject;

        public Range ActiveCell
        {
            get
            {
                var s = ActiveSheetObject;
                return s == null ? null : new RangeClass(s, new Rect(s.ActiveRow, s.ActiveCol, s.ActiveRow, s.ActiveCol));
            }
        }

        public dynamic Selection
        {
            get
            {
                var s = ActiveSheetObject;
                return s == null ? null : new RangeClass(s, s.Selection);
            }
        }

        public dynamic Evaluate(object Name)
        {
            var book = ActiveWorkbookObject ?? throw HostErrors.Fail();
            return book.EvaluateText(Convert.ToString(Name, CultureInfo.InvariantCulture), ActiveSheetObject);
        }

        /// <summary>
        /// Excel goes back to the range of the previous Goto when Reference is omitted, but here an
        /// omitted Reference leaves target null and ends in the failure below.
        /// </summary>
        public void Goto(object Reference = null, object Scroll = null)
        {
            RangeClass target = Reference as RangeClass;
            if (target == null && Reference is string text)
            {
                target = ActiveWorkbookObject?.ResolveReference(text, ActiveSheetObject);
            }
            if (target == null)
            {
                throw HostErrors.Fail("Goto method of Application class failed");
            }
            if (ActiveWorkbookObject != target.Sheet.Book)
            {
                ActivateWorkbook(target.Sheet.Book);
            }
            target.Sheet.Activate();
            SetSelection(target.Sheet, target.AreaList, target.First.R1, target.First.C1, true);
            if (HostErrors.Flag(Scroll, false))
            {
                m_window.ScrollTo(target.First.R1, target.First.C1);
            }
        }

        public Range Intersect(Range Arg1, Range Arg2, object Arg3 = null, object Arg4 = null, object Arg5 = null, object Arg6 = null, object Arg7 = null, object Arg8 = null, object Arg9 = null, object Arg10 = null, object Arg11 = null, object Arg12 = null, object Arg13 = null, object Arg14 = null, object Arg15 = null, object Arg16 = null, object Arg17 = null, object Arg18 = null, object Arg19 = null, object Arg20 = null, object Arg21 = null, object Arg22 = null, object Arg23 = null, object Arg24 = null, object Arg25 = null, object Arg26 = null, object Arg27 = null, object Arg28 = null, object Arg29 = null, object Arg30 = null)
        {
            var ranges = Ranges(Arg1, Arg2, Arg3, Arg4, Arg5, Arg6, Arg7, Arg8, Arg9, Arg10, Arg11, Arg12, Arg13, Arg14, Arg15, Arg16, Arg17, Arg18, Arg19, Arg20, Arg21, Arg22, Arg23, Arg24, Arg25, Arg26, Arg27, Arg28, Arg29, Arg30);
            var areas = ranges[0].AreaList;
            foreach (var r in ranges.Skip(1))
            {
                areas = areas.SelectMany(a => r.AreaList.Select(b => a.Intersect(b))).Where(x => x != null).Select(x => x.Value).ToList();
            }
            return areas.Count == 0 ? null : new RangeClass(ranges[0].Sheet, areas);
        }

        public Range Union(Range Arg1, Range Arg2, object Arg3 = null, object Arg4 = null, object Arg5 = null, object Arg6 = null, object Arg7 = null, object Arg8 = null, object Arg9 = null, object Arg10 = null, object Arg11 = null, object Arg12 = null, object Arg13 = null, object Arg14 = null, object Arg15 = null, object Arg16 = null, object Arg17 = null, object Arg18 = null, object Arg19 = null, object Arg20 = null, object Arg21 = null, object Arg22 = null, object Arg23 = null, object Arg24 = null, object Arg25 = null, object Arg26 = null, object Arg27 = null, object Arg28 = null, object Arg29 = null, object Arg30 = null)
        {
            var ranges = Ranges(Arg1, Arg2, Arg3, Arg4, Arg5, Arg6, Arg7, Arg8, Arg9, Arg10, Arg11, Arg12, Arg13, Arg14, Arg15, Arg16, Arg17, Arg18, Arg19, Arg20, Arg21, Arg22, Arg23, Arg24, Arg25, Arg26, Arg27, Arg28, Arg29, Arg30);
            return new RangeClass(ranges[0].Sheet, ranges.SelectMany(r => r.AreaList));
        }

        private static List<RangeClass> Ranges(params object[] args)
        {
            var ranges = args.Where(HostErrors.Given).Select(a => a as RangeClass ?? throw HostErrors.Fail()).ToList();
            if (ranges.Count < 2 || ranges.Any(r => r.Sheet != ranges[0].Sheet))
            {
                throw HostErrors.Fail();
            }
            return ranges;
        }

        /// <summary>
        /// This never runs anything: every call fails with Excel's message for a macro it cannot
        /// find, whereas Excel runs the named macro with the given arguments.
        /// </summary>
        public dynamic Run(object Macro = null, object Arg1 = null, object Arg2 = null, object Arg3 = null, object Arg4 = null, object Arg5 = null, object Arg6 = null, object Arg7 = null, object Arg8 = null, object Arg9 = null, object Arg10 = null, object Arg11 = null, object Arg12 = null, object Arg13 = null, object Arg14 = null, object Arg15 = null, object Arg16 = null, object Arg17 = null, object Arg18 = null, object Arg19 = null, object Arg20 = null, object Arg21 = null, object Arg22 = null, object Arg23 = null, object Arg24 = null, object Arg25 = null, object Arg26 = null, object Arg27 = null, object Arg28 = null, object Arg29 = null, object Arg30 = null)
        {
            throw HostErrors.Fail("Cannot run the macro '" + Macro + "'. The macro may not be available in this workbook or all macros may be disabled.");
        }

        /// <summary>Takes back the last edit the user made (see UserEdit); code's own writes clear it, as in Excel.</summary>
        public void Undo()
        {
            var undo = m_undo;
            m_undo = null;
            if (undo == null || undo.Sheet.IsDeleted)
            {
                return;
            }
            foreach (var kv in undo.Cells)
            {
                if (kv.Value == null)
                {
                    undo.Sheet.Cells_.Remove(kv.Key);
                }
                else
                {
                    undo.Sheet.Cells_[kv.Key] = kv.Value;
                }
            }
            undo.Sheet.Book.Dirty();
            FireSheetChange(undo.Sheet, new RangeClass(undo.Sheet, undo.Areas));
            OnStateChanged();
        }

        /// <summary>
        /// Excel ends the application here and asks about unsaved work while DisplayAlerts is true;
        /// this stub only closes each open workbook in turn with false as the first argument of
        /// Close, and the application object stays usable afterwards.
        /// </summary>
        public void Quit()
        {
            foreach (var book in m_books.ToList())
            {
                book.Close(false);
            }
        }

        public FileDialog get_FileDialog(MsoFileDialogType fileDialogType) => new FileDialogClass(fileDialogType);

        /// <summary>
        /// Only the three indexes named in the switch give an answer and any other gives null,
        /// whereas Excel answers every index it defines; xlNonEnglishFunctions is always false
        /// here, whatever the culture.
        /// </summary>
        public dynamic get_International(object Index = null)
        {
            var culture = CultureInfo.CurrentCulture;
            switch (HostErrors.Given(Index) ? (XlApplicationInternational)Convert.ToInt32(Index, CultureInfo.InvariantCulture) : XlApplicationInternational.xlListSeparator)
            {
                // the stand-in writes and reads unions of addresses with ',' whatever the culture
                case XlApplicationInternational.xlListSeparator: return ",";
                case XlApplicationInternational.xlDecimalSeparator: return culture.NumberFormat.NumberDecimalSeparator;
                case XlApplicationInternational.xlNonEnglishFunctions: return false;
                default: return null;
            }
        }

        #endregion

        #region Workbooks

        internal int BookCount => m_books.Count;

        internal Workbook BookAt(object Index)
        {
            {
                if (Index is string name)
                {
                    return FindWorkbook(name) ?? throw HostErrors.NotFound(name);
                }
                int i = Convert.ToInt32(Index, CultureInfo.InvariantCulture);
                if (i < 1 || i > m_books.Count)
                {
                    throw HostErrors.NotFound(Index.ToString());
                }
                return m_books[i - 1];
            }
        }

        internal IEnumerator EnumerateBooks() => m_books.ToList().GetEnumerator();

        internal Workbook AddBook(object Template)
        {
            WorkbookClass book;
            // A string Template that names no existing file gives a blank workbook here, whereas
            // Excel fails on a template path it cannot find.
            if (HostErrors.Given(Template) && Template is string path && File.Exists(path))
            {
                book = WorkbookFile.Load(this, path);
                m_bookCounter++;
                book.SetFullName(Path.GetFileNameWithoutExtension(path) + m_bookCounter);
            }
            else
            {
                m_bookCounter++;
                book = new WorkbookClass(this, "Book" + m_bookCounter);
                book.NewSheet();
            }
            book.SetActiveSheetSilently();
            book.Saved = true;
            m_books.Add(book);
            Fire(() => NewWorkbook?.Invoke(book));
            ActivateWorkbook(book);
            return book;
        }

        internal Workbook OpenBook(string Filename, object ReadOnly)
        {
            string path = Path.GetFullPath(Filename);
            var open = m_books.FirstOrDefault(b => string.Equals(b.FullName, path, StringComparison.OrdinalIgnoreCase));
            if (open != null)
            {
                ActivateWorkbook(open);
                return open;
            }
            if (!File.Exists(path))
            {
                throw HostErrors.Fail("Sorry, we couldn't find " + path + ". Is it possible it was moved, renamed or deleted?");
            }
            if (m_books.Any(b => string.Equals(b.Name, Path.GetFileName(path), StringComparison.OrdinalIgnoreCase)))
            {
                throw HostErrors.Fail("A workbook with the same name is already open.");
            }
            WorkbookClass book;
            try
            {
                book = WorkbookFile.Load(this, path);
            }
            catch (Exception e) when (e is System.Xml.XmlException || e is InvalidDataException || e is FormatException)
            {
                throw HostErrors.Fail("The file format or file extension of '" + Path.GetFileName(path) + "' is not valid.");
            }
            book.ReadOnly = HostErrors.Flag(ReadOnly, false);
            book.Saved = true;
            m_books.Add(book);
            // As in Excel, the opened workbook is already the active one while WorkbookOpen runs; WorkbookActivate follows.
            ActivateWorkbook(book, () => Fire(() => WorkbookOpen?.Invoke(book)));
            return book;
        }

        internal WorkbookClass FindWorkbook(string name) =>
            m_books.FirstOrDefault(b => string.Equals(b.Name, name, StringComparison.OrdinalIgnoreCase) || string.Equals(b.FullName, name, StringComparison.OrdinalIgnoreCase));

        #endregion

        #region state and events

        private void Fire(Action raise)
        {
            if (EnableEvents)
            {
                raise();
            }
        }

        internal void OnStateChanged() => StateChanged?.Invoke(this, EventArgs.Empty);

        internal void ActivateWorkbook(WorkbookClass book, Action opened = null)
        {
            if (ActiveWorkbookObject == book)
            {
                return;
            }
            var old = ActiveWorkbookObject;
            if (old != null)
            {
                Fire(() => WorkbookDeactivate?.Invoke(old));
            }
            ActiveWorkbookObject = book;
            opened?.Invoke();
            if (book != null)
            {
                Fire(() => WorkbookActivate?.Invoke(book));
            }
            OnStateChanged();
        }

        internal void RemoveWorkbook(WorkbookClass book)
        {
            bool wasActive = ActiveWorkbookObject == book;
            if (wasActive)
            {
                Fire(() => WorkbookDeactivate?.Invoke(book));
                ActiveWorkbookObject = null;
            }
            m_books.Remove(book);
            if (Clipboard?.Source.Sheet.Book == book)
            {
                Clipboard = null;
            }
            if (m_undo?.Sheet.Book == book)
            {
                m_undo = null;
            }
            if (wasActive && m_books.Count > 0)
            {
                ActivateWorkbook(m_books[m_books.Count - 1]);
            }
            OnStateChanged();
        }

        internal void SetSelection(WorksheetClass sheet, List<Rect> areas, int activeRow, int activeCol, bool fire)
        {
            bool changed = !sheet.Selection.SequenceEqual(areas);
            sheet.Selection = areas.ToList();
            sheet.ActiveRow = activeRow;
            sheet.ActiveCol = activeCol;
            if (fire && changed)
            {
                FireSheetSelectionChange(sheet, new RangeClass(sheet, areas));
            }
            OnStateChanged();
        }

        /// <summary>Called after code changed cells: Excel forgets the user's undo and raises SheetChange.</summary>
        internal void AfterProgramWrite(RangeClass target)
        {
            m_undo = null;
            FireSheetChange(target.Sheet, target);
            OnStateChanged();
        }

        internal void FireSheetActivate(WorksheetClass sheet) { Fire(() => SheetActivate?.Invoke(sheet)); OnStateChanged(); }
        internal void FireSheetDeactivate(WorksheetClass sheet) => Fire(() => SheetDeactivate?.Invoke(sheet));
        internal void FireSheetChange(WorksheetClass sheet, RangeClass target) => Fire(() => SheetChange?.Invoke(sheet, target));
        internal void FireSheetSelectionChange(WorksheetClass sheet, RangeClass target) => Fire(() => SheetSelectionChange?.Invoke(sheet, target));

        internal bool FireWorkbookBeforeClose(WorkbookClass book)
        {
            bool cancel = false;
            Fire(() => WorkbookBeforeClose?.Invoke(book, ref cancel));
            return cancel;
        }

        internal bool FireWorkbookBeforeSave(WorkbookClass book, bool saveAsUI)
        {
            bool cancel = false;
            Fire(() => WorkbookBeforeSave?.Invoke(book, saveAsUI, ref cancel));
            return cancel;
        }

        internal void FireWorkbookAfterSave(WorkbookClass book) { Fire(() => WorkbookAfterSave?.Invoke(book, true)); OnStateChanged(); }

        public event AppEvents_SheetActivateEventHandler SheetActivate;
        public event AppEvents_SheetDeactivateEventHandler SheetDeactivate;
        public event AppEvents_SheetBeforeDoubleClickEventHandler SheetBeforeDoubleClick;
        public event AppEvents_SheetBeforeRightClickEventHandler SheetBeforeRightClick;
        public event AppEvents_SheetChangeEventHandler SheetChange;
        public event AppEvents_SheetSelectionChangeEventHandler SheetSelectionChange;
        public event AppEvents_WorkbookActivateEventHandler WorkbookActivate;
        public event AppEvents_WorkbookDeactivateEventHandler WorkbookDeactivate;
        public event AppEvents_WorkbookBeforeCloseEventHandler WorkbookBeforeClose;
        public event AppEvents_WorkbookBeforeSaveEventHandler WorkbookBeforeSave;
        public event AppEvents_WorkbookAfterSaveEventHandler WorkbookAfterSave;
        public event AppEvents_WorkbookOpenEventHandler WorkbookOpen;
        public event AppEvents_NewWorkbookEventHandler NewWorkbook;

        #endregion

        #region the user's actions, for a host program

        /// <summary>
        /// The user types <paramref name="value"/> into the cells: refused (false) on locked cells of a protected
        /// sheet and, for a list validation with a stop alert, when the value is not in the list; else written
        /// (remembered for Undo) and SheetChange raised.
        /// </summary>
        public bool UserEdit(Range target, object value)
        {
            var range = (RangeClass)target;
            var sheet = range.Sheet;
            if (sheet.ProtectContents && range.AreaList.Any(a => Enumerable.Range(a.R1, a.Rows).Any(r => Enumerable.Range(a.C1, a.Cols).Any(c => sheet.IsLocked(r, c)))))
            {
                return false;
            }
            var validation = sheet.Peek(range.First.R1, range.First.C1)?.Validation;
            if (validation != null && validation.Type == XlDVType.xlValidateList && validation.AlertStyle == XlDVAlertStyle.xlValidAlertStop
                && !(value == null || (value is string e && e.Length == 0 && validation.IgnoreBlank)) && !ValidationClass.ListItems(sheet, validation).Contains(FormulaEvaluator.ToText(value), StringComparer.OrdinalIgnoreCase))
            {
                return false;
            }
            var undo = new UndoRecord { Sheet = sheet, Areas = range.AreaList.ToList() };
            foreach (var a in range.AreaList)
            {
                for (int r = a.R1; r <= a.R2; r++)
                {
                    for (int c = a.C1; c <= a.C2; c++)
                    {
                        long k = WorksheetClass.Key(r, c);
                        undo.Cells[k] = sheet.Peek(r, c)?.Clone();
                        sheet.SetInput(r, c, value);
                    }
                }
            }
            sheet.Book.Dirty();
            m_undo = undo;
            FireSheetChange(sheet, range);
            OnStateChanged();
            return true;
        }

        /// <summary>The user selects cells (on the active sheet): SheetSelectionChange is raised.</summary>
        public void UserSelect(Range target)
        {
            var range = (RangeClass)target;
            if (range.Sheet != ActiveSheetObject)
            {
                range.Sheet.Activate();
            }
            SetSelection(range.Sheet, range.AreaList, range.First.R1, range.First.C1, true);
        }

        /// <summary>The user double-clicks a cell: returns whether the add-in cancelled Excel's own handling.</summary>
        public bool UserDoubleClick(Range target)
        {
            var range = (RangeClass)target;
            UserSelect(range);
            bool cancel = false;
            Fire(() => SheetBeforeDoubleClick?.Invoke(range.Sheet, range, ref cancel));
            return cancel;
        }

        /// <summary>
        /// The user right-clicks cells: returns whether the add-in cancelled it; if not, the host shows the visible
        /// buttons of CommandBars["Cell"] (CommandBarClass.Buttons) and calls PerformClick on the one picked.
        /// </summary>
        public bool UserRightClick(Range target)
        {
            var range = (RangeClass)target;
            if (!range.Sheet.Selection.Any(s => s.Contains(range.First)))
            {
                UserSelect(range);
            }
            bool cancel = false;
            Fire(() => SheetBeforeRightClick?.Invoke(range.Sheet, range, ref cancel));
            return cancel;
        }

        #endregion

        private sealed class UndoRecord
        {
            public WorksheetClass Sheet;
            public List<Rect> Areas;
            public readonly Dictionary<long, Cell> Cells = new Dictionary<long, Cell>();
        }
    }

    public sealed class WorkbooksClass : Workbooks
    {
        private readonly ApplicationClass m_app;
        internal WorkbooksClass(ApplicationClass app) { m_app = app; }
        public int Count => m_app.BookCount;
        public Workbook this[object Index] => m_app.BookAt(Index);
        public Workbook Add(object Template = null) => m_app.AddBook(Template);
        /// <summary>
        /// Only Filename and ReadOnly reach the stub; Password, Format, Delimiter, UpdateLinks and
        /// the other arguments are ignored, whereas Excel applies them.
        /// </summary>
        public Workbook Open(string Filename, object UpdateLinks = null, object ReadOnly = null, object Format = null, object Password = null, object WriteResPassword = null, object IgnoreReadOnlyRecommended = null, object Origin = null, object Delimiter = null, object Editable = null, object Notify = null, object Converter = null, object AddToMru = null, object Local = null, object CorruptLoad = null)
            => m_app.OpenBook(Filename, ReadOnly);
        public IEnumerator GetEnumerator() => m_app.EnumerateBooks();
    }
}
