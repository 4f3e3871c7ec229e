// Stand-in for the host (not the real Excel): a workbook held in memory (sheets, names, styles, custom
// document properties, protection) with its collections, reference resolution and rewriting, and saving to
// and opening from the stand-in's own XML workbook file (see WorkbookFile).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    public class WorkbookClass : Workbook
    {
        internal readonly List<WorksheetClass> SheetList = new List<WorksheetClass>();
        internal readonly List<NameClass> NameList = new List<NameClass>();
        internal readonly List<StyleClass> StyleList = new List<StyleClass>();
        internal readonly DocumentPropertiesClass Properties = new DocumentPropertiesClass();
        private readonly List<Action> m_shutdown = new List<Action>();
        private int m_sheetCounter;
        private string m_fullName;

        internal WorkbookClass(ApplicationClass app, string fullName)
        {
            App = app;
            m_fullName = fullName;
            StyleList.Add(StyleClass.CreateNormal(this));
        }

        internal ApplicationClass App { get; }
        internal WorksheetClass ActiveSheetObject { get; private set; }
        internal bool IsClosed { get; private set; }
        internal string StructurePassword { get; set; }

        #region Workbook members

        public Application Application => App;
        public dynamic ActiveSheet => ActiveSheetObject;
        public dynamic CustomDocumentProperties => Properties;
        /// <summary>
        /// The format here follows only the file extension: .xlsm gives the macro-enabled format
        /// and any other extension gives the plain workbook format. Excel instead reports the
        /// format the file was opened or last saved in.
        /// </summary>
        public XlFileFormat FileFormat => string.Equals(Path.GetExtension(m_fullName), ".xlsm", StringComparison.OrdinalIgnoreCase) ? XlFileFormat.xlOpenXMLWorkbookMacroEnabled : XlFileFormat.xlOpenXMLWorkbook;
        public bool Final { get; set; }
        public string FullName => m_fullName;
        public bool IsAddin { get; set; }
        public string Name => Path.GetFileName(m_fullName);
        public Names Names => new NamesClass(this);
        public bool ProtectStructure { get; private set; }
        public bool ReadOnly { get; internal set; }
        public bool Saved { get; set; } = true;
        public Sheets Sheets => new SheetsClass(this);
        public Sheets Worksheets => new SheetsClass(this);
        public Styles Styles => new StylesClass(this);

        public void Activate()
        {
            CheckOpen();
            App.ActivateWorkbook(this);
        }

        /// <summary>
        /// Windows is ignored in this stub, so window protection is never set. In Excel, passing
        /// True for Windows also protects the workbook windows.
        /// </summary>
        public void Protect(object Password = null, object Structure = null, object Windows = null)
        {
            ProtectStructure = HostErrors.Flag(Structure, true);
            StructurePassword = HostErrors.Given(Password) ? Convert.ToString(Password) : null;
            Dirty();
        }

        public void Unprotect(object Password = null)
        {
            string given = HostErrors.Given(Password) ? Convert.ToString(Password) : null;
            if (ProtectStructure && !string.IsNullOrEmpty(StructurePassword) && given != StructurePassword)
            {
                throw HostErrors.Fail("The password you supplied is not correct.");
            }
            ProtectStructure = false;
            StructurePassword = null;
            Dirty();
        }

        public void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null)
        {
            CheckOpen();
            if (App.FireWorkbookBeforeClose(this))
            {
                return;
            }
            if (HostErrors.Flag(SaveChanges, false))
            {
                if (HostErrors.Given(Filename))
                {
                    SaveAs(Filename);
                }
                else
                {
                    Save();
                }
            }
            App.RemoveWorkbook(this);
            IsClosed = true;
            foreach (var a in m_shutdown.ToList())
            {
                a();
            }
        }

        public void Save()
        {
            CheckOpen();
            SaveTo(m_fullName, false, true);
        }

        public void SaveAs(object Filename = null, object FileFormat = null, object Password = null, object WriteResPassword = null, object ReadOnlyRecommended = null, object CreateBackup = null, XlSaveAsAccessMode AccessMode = XlSaveAsAccessMode.xlNoChange, object ConflictResolution = null, object AddToMru = null, object TextCodepage = null, object TextVisualLayout = null, object Local = null)
        {
            CheckOpen();
            string path = HostErrors.Given(Filename) ? Convert.ToString(Filename) : m_fullName;
            SaveTo(path, true, true);
        }

        public void SaveCopyAs(object Filename = null)
        {
            CheckOpen();
            string path = Path.GetFullPath(Convert.ToString(Filename));
            WorkbookFile.Save(this, path);
        }

        private void SaveTo(string path, bool saveAs, bool fireEvents)
        {
            if (App.FireWorkbookBeforeSave(this, saveAs))
            {
                return;
            }
            path = Path.GetFullPath(string.IsNullOrEmpty(Path.GetExtension(path)) ? path + ".xlsx" : path);
            if (ReadOnly && string.Equals(path, m_fullName, StringComparison.OrdinalIgnoreCase))
            {
                throw HostErrors.Fail("The workbook is read-only: save it under another name.");
            }
            try
            {
                WorkbookFile.Save(this, path);
            }
            catch (IOException e)
            {
                throw HostErrors.Fail("Cannot save the workbook: " + e.Message);
            }
            catch (UnauthorizedAccessException e)
            {
                throw HostErrors.Fail("Cannot save the workbook: " + e.Message);
            }
            m_fullName = path;
            ReadOnly = false;
            Saved = true;
            App.FireWorkbookAfterSave(this);
        }

        public override string ToString() => Name;

        #endregion

        #region internals

        internal void Dirty() => Saved = false;

        internal void SetFullName(string path) => m_fullName = path;

        /// <summary>Makes a sheet (else the first visible one) active without events, as a workbook opens.</summary>
        internal void SetActiveSheetSilently(WorksheetClass sheet = null)
        {
            ActiveSheetObject = sheet != null && sheet.Visible == XlSheetVisibility.xlSheetVisible ? sheet
                : ActiveSheetObject ?? SheetList.FirstOrDefault(s => s.Visible == XlSheetVisibility.xlSheetVisible) ?? SheetList.FirstOrDefault();
        }

        internal void AttachShutdown(Action action) => m_shutdown.Add(action);

        internal void CheckOpen()
        {
            if (IsClosed)
            {
                throw new System.Runtime.InteropServices.COMException("Object has been deleted.", unchecked((int)0x800A01A8));
            }
        }

        internal WorksheetClass FindSheet(string name) => SheetList.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));

        internal NameClass FindName(string name) => NameList.FirstOrDefault(n => string.Equals(n.NameText, name, StringComparison.OrdinalIgnoreCase));

        internal StyleClass StyleOf(string name) => name == null ? StyleList[0] : (StyleByName(name, false) ?? StyleList[0]);

        internal StyleClass StyleByName(string name, bool throwIfMissing)
        {
            var style = StyleList.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
            if (style == null && throwIfMissing)
            {
                throw HostErrors.NotFound(name);
            }
            return style;
        }

        internal WorksheetClass NewSheet(string name = null, int index = -1)
        {
            m_sheetCounter++;
            while (name == null || FindSheet(name) != null)
            {
                name = "Sheet" + m_sheetCounter;
                if (FindSheet(name) != null)
                {
                    m_sheetCounter++;
                    name = null;
                }
            }
            var sheet = new WorksheetClass(this, name, name);
            if (SheetList.Any(s => string.Equals(s.CodeName, sheet.CodeName, StringComparison.OrdinalIgnoreCase)))
            {
                sheet.CodeName = "Sheet" + (SheetList.Count + m_sheetCounter);
            }
            SheetList.Insert(index < 0 ? SheetList.Count : index, sheet);
            Dirty();
            return sheet;
        }

        internal void SetActiveSheet(WorksheetClass sheet, bool fireEvents)
        {
            if (ActiveSheetObject == sheet)
            {
                return;
            }
            var old = ActiveSheetObject;
            ActiveSheetObject = sheet;
            if (fireEvents && App.ActiveWorkbookObject == this)
            {
                if (old != null && !old.IsDeleted)
                {
                    App.FireSheetDeactivate(old);
                }
                App.FireSheetActivate(sheet);
            }
        }

        internal void RemoveSheet(WorksheetClass sheet)
        {
            bool wasActive = ActiveSheetObject == sheet;
            int index = SheetList.IndexOf(sheet);
            RewriteReferences(sheet, r => null);
            SheetList.Remove(sheet);
            if (wasActive)
            {
                var next = SheetList.Skip(index).Concat(SheetList.Take(index).Reverse()).First(s => s.Visible == XlSheetVisibility.xlSheetVisible);
                ActiveSheetObject = null;
                SetActiveSheet(next, true);
            }
            Dirty();
        }

        /// <summary>
        /// Rewrites, in every formula, name and validation formula, the references to cells of
        /// <paramref name="sheet"/>: map gives the new place of a block, or null when it is gone (#REF!).
        /// <paramref name="movedTo"/> names the sheet a moved block now lies on (a cut to another sheet).
        /// </summary>
        internal void RewriteReferences(WorksheetClass sheet, Func<Rect, Rect?> map, WorksheetClass movedTo = null)
        {
            Func<RefToken, bool> Mapper(WorksheetClass host) => t =>
            {
                if (t.IsRefError)
                {
                    return false;
                }
                var target = t.Sheet == null ? host : FindSheet(t.Sheet);
                if (target != sheet)
                {
                    return false;
                }
                var n = map(t.Rect);
                if (n == null)
                {
                    t.IsRefError = true;
                    return true;
                }
                bool moveSheet = movedTo != null && movedTo != sheet && !n.Value.Equals(t.Rect);
                if (n.Value.Equals(t.Rect) && !moveSheet)
                {
                    return false;
                }
                t.Rect = n.Value;
                if (moveSheet)
                {
                    t.Sheet = movedTo.Name;
                }
                return true;
            };
            if (movedTo != null && movedTo != sheet)
            {
                // a block cut to another sheet: map only says where; the sheet changes in Mapper
            }
            foreach (var s in SheetList)
            {
                var mapper = Mapper(s);
                foreach (var cell in s.Cells_.Values)
                {
                    if (cell.Formula != null)
                    {
                        cell.Formula = FormulaRefs.Rewrite(cell.Formula, mapper);
                    }
                    if (cell.Validation != null)
                    {
                        cell.Validation.Formula1 = FormulaRefs.Rewrite(cell.Validation.Formula1, mapper);
                        cell.Validation.Formula2 = FormulaRefs.Rewrite(cell.Validation.Formula2, mapper);
                    }
                }
            }
            foreach (var name in NameList)
            {
                name.RefersToText = FormulaRefs.Rewrite(name.RefersToText, Mapper(null));
            }
        }

        internal void RenameSheetReferences(string oldName, string newName)
        {
            Func<RefToken, bool> mapper = t =>
            {
                if (t.Sheet != null && string.Equals(t.Sheet, oldName, StringComparison.OrdinalIgnoreCase))
                {
                    t.Sheet = newName;
                    return true;
                }
                return false;
            };
            foreach (var s in SheetList)
            {
                foreach (var cell in s.Cells_.Values)
                {
                    if (cell.Formula != null) { cell.Formula = FormulaRefs.Rewrite(cell.Formula, mapper); }
                    if (cell.Validation != null)
                    {
                        cell.Validation.Formula1 = FormulaRefs.Rewrite(cell.Validation.Formula1, mapper);
                        cell.Validation.Formula2 = FormulaRefs.Rewrite(cell.Validation.Formula2, mapper);
                    }
                }
            }
            foreach (var name in NameList)
            {
                name.RefersToText = FormulaRefs.Rewrite(name.RefersToText, mapper);
            }
        }

        /// <summary>Reads a reference such as A1, Sheet1!$A$1:$B$2, 'My sheet'!A:A, a name, or a union of them.</summary>
        internal RangeClass ResolveReference(string text, WorksheetClass context)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }
            text = text.Trim();
            if (text.StartsWith("="))
            {
                text = text.Substring(1).Trim();
            }
            var parts = SplitUnion(text);
            WorksheetClass sheet = null;
            var areas = new List<Rect>();
            foreach (var part in parts)
            {
                A1.SplitSheet(part, out string sheetName, out string rest);
                WorksheetClass s = context;
                if (sheetName != null)
                {
                    if (sheetName.StartsWith("[") && sheetName.IndexOf(']') > 0)
                    {
                        string bookName = sheetName.Substring(1, sheetName.IndexOf(']') - 1);
                        if (!string.Equals(bookName, Name, StringComparison.OrdinalIgnoreCase))
                        {
                            var other = App.FindWorkbook(bookName);
                            return other?.ResolveReference(part.Substring(part.IndexOf(']') + 1).TrimStart('\''), null);
                        }
                        sheetName = sheetName.Substring(sheetName.IndexOf(']') + 1);
                    }
                    s = FindSheet(sheetName);
                    if (s == null)
                    {
                        return null;
                    }
                }
                var rect = A1.ParseArea(rest);
                if (rect == null)
                {
                    if (sheetName != null)
                    {
                        return null;
                    }
                    var name = FindName(rest);
                    if (name == null)
                    {
                        return null;
                    }
                    var named = name.Resolve();
                    if (named == null)
                    {
                        return null;
                    }
                    s = named.Sheet;
                    if (sheet != null && s != sheet)
                    {
                        return null;
                    }
                    sheet = s;
                    areas.AddRange(named.AreaList);
                    continue;
                }
                if (s == null || (sheet != null && s != sheet))
                {
                    return null;
                }
                sheet = s;
                areas.Add(rect.Value);
            }
            return sheet == null ? null : new RangeClass(sheet, areas);
        }

        private static List<string> SplitUnion(string text)
        {
            var parts = new List<string>();
            bool quoted = false;
            int start = 0;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\'') { quoted = !quoted; }
                else if (text[i] == ',' && !quoted)
                {
                    parts.Add(text.Substring(start, i - start));
                    start = i + 1;
                }
            }
            parts.Add(text.Substring(start));
            return parts;
        }

        /// <summary>Evaluate: a reference gives a Range, anything else the formula's value.</summary>
        internal object EvaluateText(string text, WorksheetClass context)
        {
            if (text == null)
            {
                return XlErr.Value.Code;
            }
            var range = ResolveReference(text, context);
            if (range != null)
            {
                return range;
            }
            object v = FormulaEvaluator.Evaluate(this, context ?? ActiveSheetObject ?? SheetList[0], text);
            if (v is RefValue rv)
            {
                return new RangeClass(rv.Sheet, rv.Rect);
            }
            return RangeClass.Out(v);
        }

        #endregion

        #region Sheets


        internal WorksheetClass SheetAt(object index)
        {
            CheckOpen();
            if (index is string name)
            {
                return FindSheet(name) ?? throw HostErrors.NotFound(name);
            }
            int i = Convert.ToInt32(index, CultureInfo.InvariantCulture);
            if (i < 1 || i > SheetList.Count)
            {
                throw HostErrors.NotFound(index.ToString());
            }
            return SheetList[i - 1];
        }

        /// <summary>
        /// Type is ignored and a worksheet is always added, whereas in Excel Type can ask for a
        /// chart sheet or another kind of sheet.
        /// </summary>
        internal WorksheetClass AddSheets(object Before, object After, object Count, object Type)
        {
            CheckOpen();
            if (ProtectStructure)
            {
                throw HostErrors.Fail("Add method of Sheets class failed");
            }
            int count = HostErrors.Given(Count) ? Convert.ToInt32(Count, CultureInfo.InvariantCulture) : 1;
            int index;
            if (HostErrors.Given(Before)) { index = SheetList.IndexOf((WorksheetClass)Before); }
            else if (HostErrors.Given(After)) { index = SheetList.IndexOf((WorksheetClass)After) + 1; }
            else { index = ActiveSheetObject != null ? SheetList.IndexOf(ActiveSheetObject) : 0; }
            WorksheetClass added = null;
            for (int i = 0; i < count; i++)
            {
                added = NewSheet(null, index);
            }
            if (App.ActiveWorkbookObject == this)
            {
                SetActiveSheet(added, true);
            }
            else
            {
                ActiveSheetObject = added;
            }
            return added;
        }


        #endregion

        #region Names

        internal Name AddName(object Name, object RefersTo, object Visible, object MacroType, object ShortcutKey, object Category, object NameLocal, object RefersToLocal, object CategoryLocal, object RefersToR1C1, object RefersToR1C1Local)
        {
            string name = Convert.ToString(HostErrors.Given(Name) ? Name : NameLocal, CultureInfo.InvariantCulture);
            // Only Name, RefersTo and their Local forms are read, while RefersToR1C1, MacroType,
            // ShortcutKey and Category are ignored. Excel instead takes the target from
            // RefersToR1C1 when RefersTo is omitted.
            object refersTo = HostErrors.Given(RefersTo) ? RefersTo : RefersToLocal;
            if (string.IsNullOrWhiteSpace(name) || A1.ParseArea(name) != null || !System.Text.RegularExpressions.Regex.IsMatch(name, @"^[A-Za-z_\\][A-Za-z0-9_.\\]*$"))
            {
                throw HostErrors.Fail("The name that you entered is not valid.");
            }
            string text = NameClass.ToRefersTo(refersTo);
            var existing = FindName(name);
            if (existing != null)
            {
                existing.RefersToText = text;
                existing.Visible = HostErrors.Flag(Visible, true);
                Dirty();
                return existing;
            }
            var n = new NameClass(this, name, text, HostErrors.Flag(Visible, true));
            NameList.Add(n);
            NameList.Sort((a, b) => string.Compare(a.NameText, b.NameText, StringComparison.OrdinalIgnoreCase));
            Dirty();
            return n;
        }

        internal Name NameItem(object Index, object IndexLocal, object RefersTo)
        {
            object index = HostErrors.Given(Index) ? Index : IndexLocal;
            if (index is string s)
            {
                return FindName(s) ?? throw HostErrors.Fail("Exception from HRESULT: 0x800A03EC (name '" + s + "')");
            }
            if (HostErrors.Given(index))
            {
                int i = Convert.ToInt32(index, CultureInfo.InvariantCulture);
                if (i < 1 || i > NameList.Count)
                {
                    throw HostErrors.Fail();
                }
                return NameList[i - 1];
            }
            if (HostErrors.Given(RefersTo))
            {
                string text = NameClass.ToRefersTo(RefersTo);
                return NameList.FirstOrDefault(n => string.Equals(n.RefersToText, text, StringComparison.OrdinalIgnoreCase)) ?? throw HostErrors.Fail();
            }
            throw HostErrors.Fail();
        }

        #endregion

        #region Styles

        internal Style StyleAt(object Index)
        {
            {
                if (Index is string name)
                {
                    return StyleByName(name, true);
                }
                int i = Convert.ToInt32(Index, CultureInfo.InvariantCulture);
                if (i < 1 || i > StyleList.Count)
                {
                    throw HostErrors.NotFound(Index.ToString());
                }
                return StyleList[i - 1];
            }
        }

        internal Style AddStyle(string Name, object BasedOn)
        {
            if (string.IsNullOrWhiteSpace(Name) || StyleByName(Name, false) != null)
            {
                throw HostErrors.Fail("Add method of Styles class failed");
            }
            var basis = BasedOn is RangeClass r ? r.Sheet.EffectiveStyle(r.First.R1, r.First.C1) : StyleList[0];
            var style = basis.CopyAs(Name);
            StyleList.Add(style);
            Dirty();
            return style;
        }

        #endregion
    }

    /// <summary>The workbook's sheets (all of them are worksheets).</summary>
    public sealed class SheetsClass : Sheets
    {
        private readonly WorkbookClass m_book;
        internal SheetsClass(WorkbookClass book) { m_book = book; }
        public int Count => m_book.SheetList.Count;
        public dynamic this[object Index] => m_book.SheetAt(Index);
        public dynamic Add(object Before = null, object After = null, object Count = null, object Type = null) => m_book.AddSheets(Before, After, Count, Type);
        public IEnumerator GetEnumerator() => m_book.SheetList.ToList().GetEnumerator();
    }

    public sealed class NamesClass : Names
    {
        private readonly WorkbookClass m_book;
        internal NamesClass(WorkbookClass book) { m_book = book; }
        public int Count => m_book.NameList.Count;
        public Name Add(object Name = null, object RefersTo = null, object Visible = null, object MacroType = null, object ShortcutKey = null, object Category = null, object NameLocal = null, object RefersToLocal = null, object CategoryLocal = null, object RefersToR1C1 = null, object RefersToR1C1Local = null)
            => m_book.AddName(Name, RefersTo, Visible, MacroType, ShortcutKey, Category, NameLocal, RefersToLocal, CategoryLocal, RefersToR1C1, RefersToR1C1Local);
        public Name Item(object Index = null, object IndexLocal = null, object RefersTo = null) => m_book.NameItem(Index, IndexLocal, RefersTo);
        public IEnumerator GetEnumerator() => m_book.NameList.ToList().GetEnumerator();
    }

    public sealed class StylesClass : Styles
    {
        private readonly WorkbookClass m_book;
        internal StylesClass(WorkbookClass book) { m_book = book; }
        public int Count => m_book.StyleList.Count;
        public Style this[object Index] => m_book.StyleAt(Index);
        public Style Add(string Name, object BasedOn = null) => m_book.AddStyle(Name, BasedOn);
        public IEnumerator GetEnumerator() => m_book.StyleList.ToList().GetEnumerator();
    }

    public class NameClass : Name
    {
        private readonly WorkbookClass m_book;

        internal NameClass(WorkbookClass book, string name, string refersTo, bool visible)
        {
            m_book = book;
            NameText = name;
            RefersToText = refersTo;
            Visible = visible;
        }

        internal string NameText { get; set; }
        internal string RefersToText { get; set; }
        internal bool IsDeleted { get; private set; }

        public string Name
        {
            get => NameText;
            // The setter refuses only a name that another name already uses and does not check
            // that the new text is a valid name. Excel rejects an invalid name here just as
            // Names.Add does.
            set
            {
                if (m_book.FindName(value) is NameClass other && other != this)
                {
                    throw HostErrors.Fail();
                }
                NameText = value;
                m_book.Dirty();
            }
        }

        public dynamic RefersTo
        {
            get => RefersToText;
            set { RefersToText = ToRefersTo((object)value); m_book.Dirty(); }
        }

        public bool Visible { get; set; }

        public Range RefersToRange => Resolve() ?? throw HostErrors.Fail("Exception from HRESULT: 0x800A03EC (name '" + NameText + "' refers to no range)");

        public void Delete()
        {
            m_book.NameList.Remove(this);
            IsDeleted = true;
            m_book.Dirty();
        }

        internal RangeClass Resolve()
        {
            if (RefersToText == null || RefersToText.Contains("#REF!"))
            {
                return null;
            }
            return m_book.ResolveReference(RefersToText, null);
        }

        internal static string ToRefersTo(object refersTo)
        {
            if (refersTo is RangeClass r)
            {
                return "=" + A1.QuoteSheet(r.Sheet.Name) + "!" + r.get_Address();
            }
            string text = Convert.ToString(refersTo, CultureInfo.InvariantCulture) ?? "";
            return text.StartsWith("=") ? text : "=" + text;
        }

        public override string ToString() => NameText;
    }
}
