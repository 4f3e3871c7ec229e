// Stand-in for the host (not the real Excel): a worksheet held in memory: its cells (values, formulas,
// formats, validation, comments), rows and columns, merged areas, protection, selection and shapes; and the
// structural edits (insert, delete, copy, move) that rewrite the workbook's references to moved cells.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Microsoft.Office.Interop.Excel
{
    internal sealed class ValidationData
    {
        public XlDVType Type;
        public XlDVAlertStyle AlertStyle = XlDVAlertStyle.xlValidAlertStop;
        public int Operator = (int)XlFormatConditionOperator.xlBetween;
        public string Formula1;
        public string Formula2;
        public bool IgnoreBlank = true;
        public bool InCellDropdown = true;
        public ValidationData Clone() => (ValidationData)MemberwiseClone();
    }

    internal sealed class Cell
    {
        public object Value;            // double, string, bool or XlErr
        public string Formula;          // "=..." or null
        public string NumberFormat;     // null: the style's
        public string Style;            // null: Normal
        public bool? Locked, FormulaHidden, WrapText;
        public int? HAlign;
        public BorderData[] Borders;    // indexed by XlBordersIndex - 5, null when none set
        public ValidationData Validation;
        public string Comment;          // null: none

        public bool HasContent => Value != null || Formula != null;
        public bool IsEmpty => !HasContent && NumberFormat == null && Style == null && Locked == null && FormulaHidden == null
                               && WrapText == null && HAlign == null && Borders == null && Validation == null && Comment == null;

        public Cell Clone()
        {
            var c = (Cell)MemberwiseClone();
            c.Borders = Borders?.Select(b => b?.Clone()).ToArray();
            c.Validation = Validation?.Clone();
            return c;
        }

        public void ClearFormats()
        {
            NumberFormat = null; Style = null; Locked = null; FormulaHidden = null; WrapText = null; HAlign = null; Borders = null;
        }
    }

    public partial class WorksheetClass : Worksheet
    {
        internal const double DefaultRowHeight = 15;
        internal const double DefaultColumnWidth = 8.43;
        /// <summary>
        /// Column widths in characters are turned into points by this fixed factor. In Excel, the
        /// conversion depends on the Normal style's font and the pixel padding, so the points
        /// computed here only approximate Excel's.
        /// </summary>
        internal const double PointsPerChar = 5.6940;

        internal readonly Dictionary<long, Cell> Cells_ = new Dictionary<long, Cell>();
        internal readonly Dictionary<int, double> RowHeights = new Dictionary<int, double>();
        internal readonly Dictionary<int, double> ColWidths = new Dictionary<int, double>();
        internal readonly HashSet<int> HiddenRows = new HashSet<int>();
        internal readonly HashSet<int> HiddenCols = new HashSet<int>();
        internal readonly List<Rect> Merges = new List<Rect>();
        internal readonly List<ShapeClass> ShapeList = new List<ShapeClass>();
        private string m_name;
        private XlSheetVisibility m_visible = XlSheetVisibility.xlSheetVisible;

        internal WorksheetClass(WorkbookClass book, string name, string codeName)
        {
            Book = book;
            m_name = name;
            CodeName = codeName;
            EnableCalculation = true;
            Selection = new List<Rect> { new Rect(1, 1, 1, 1) };
        }

        internal WorkbookClass Book { get; private set; }
        internal bool IsDeleted => Book == null;
        internal ApplicationClass App => Book?.App;
        internal List<Rect> Selection { get; set; }
        internal int ActiveRow { get; set; } = 1;
        internal int ActiveCol { get; set; } = 1;
        internal string ProtectPassword { get; set; }
        internal bool ProtectUserInterfaceOnly { get; set; }
        internal bool AllowInsertingRows { get; set; }
        internal bool AllowInsertingColumns { get; set; }
        internal bool AllowDeletingRows { get; set; }
        internal bool AllowDeletingColumns { get; set; }
        internal Rect? AutoFilterRect { get; set; }
        internal bool FilterModeSet { get; set; }

        #region Worksheet members

        public Application Application => App;
        public dynamic Parent => Book;
        public string CodeName { get; internal set; }
        public int Index => Book.SheetList.IndexOf(this) + 1;
        public bool ProtectContents { get; internal set; }
        public bool EnableCalculation { get; set; }
        public XlEnableSelection EnableSelection { get; set; } = XlEnableSelection.xlNoRestrictions;
        public bool AutoFilterMode
        {
            get => AutoFilterRect != null;
            set
            {
                if (!value)
                {
                    AutoFilterRect = null;
                    FilterModeSet = false;
                }
            }
        }

        public bool FilterMode => FilterModeSet;
        public AutoFilter AutoFilter => AutoFilterRect == null ? null : new AutoFilterClass(this);
        /// <summary>
        /// Each call returns a new ListObjectsClass built without this sheet. Excel's ListObjects
        /// lists the tables that are on the sheet.
        /// </summary>
        public ListObjects ListObjects => new ListObjectsClass();
        public Shapes Shapes => new ShapesClass(this);

        public string Name
        {
            get => m_name;
            set
            {
                if (string.IsNullOrWhiteSpace(value) || value.Length > 31 || value.IndexOfAny(new[] { ':', '\\', '/', '?', '*', '[', ']' }) >= 0
                    || value.StartsWith("'") || value.EndsWith("'"))
                {
                    throw HostErrors.Fail("You typed an invalid name for a sheet.");
                }
                if (string.Equals(value, m_name, StringComparison.Ordinal))
                {
                    return;
                }
                if (Book.SheetList.Any(s => s != this && string.Equals(s.Name, value, StringComparison.OrdinalIgnoreCase)))
                {
                    throw HostErrors.Fail("That name is already taken. Try a different one.");
                }
                string old = m_name;
                m_name = value;
                Book.RenameSheetReferences(old, value);
                Book.Dirty();
            }
        }

        public XlSheetVisibility Visible
        {
            get => m_visible;
            set
            {
                if (value != XlSheetVisibility.xlSheetVisible && m_visible == XlSheetVisibility.xlSheetVisible
                    && Book.SheetList.Count(s => s.m_visible == XlSheetVisibility.xlSheetVisible) == 1)
                {
                    throw HostErrors.Fail("Unable to set the Visible property of the Worksheet class");
                }
                if (Book.ProtectStructure && value != m_visible)
                {
                    throw HostErrors.Fail("Unable to set the Visible property of the Worksheet class");
                }
                m_visible = value;
                if (value != XlSheetVisibility.xlSheetVisible && Book.ActiveSheetObject == this)
                {
                    var next = Book.SheetList.First(s => s.m_visible == XlSheetVisibility.xlSheetVisible);
                    Book.SetActiveSheet(next, true);
                }
                Book.Dirty();
            }
        }

        public Range Cells => new RangeClass(this, new Rect(1, 1, Rect.MaxRow, Rect.MaxCol));
        public Range Rows => new RangeClass(this, new[] { new Rect(1, 1, Rect.MaxRow, Rect.MaxCol) }, RangeMode.Rows);
        public Range Columns => new RangeClass(this, new[] { new Rect(1, 1, Rect.MaxRow, Rect.MaxCol) }, RangeMode.Columns);
        public RangeIndexer Range => new RangeIndexerClass((c1, c2) => get_Range(c1, c2));

        public Range UsedRange
        {
            get
            {
                Rect? used = null;
                foreach (var kv in Cells_)
                {
                    var r = KeyRect(kv.Key);
                    used = used == null ? r : used.Value.Union(r);
                }
                foreach (var m in Merges)
                {
                    used = used == null ? m : used.Value.Union(m);
                }
                return new RangeClass(this, used ?? new Rect(1, 1, 1, 1));
            }
        }

        public Range get_Range(object Cell1, object Cell2 = null)
        {
            CheckAlive();
            RangeClass first = ToRange(Cell1);
            if (!HostErrors.Given(Cell2))
            {
                return first;
            }
            RangeClass second = ToRange(Cell2);
            var box = first.AreaList.Concat(second.AreaList).Aggregate((a, b) => a.Union(b));
            return new RangeClass(this, box);
        }

        private RangeClass ToRange(object cell)
        {
            if (cell is RangeClass r)
            {
                if (r.Sheet != this)
                {
                    throw HostErrors.Fail();
                }
                return r;
            }
            if (cell is string s)
            {
                return Book.ResolveReference(s, this) ?? throw HostErrors.Fail("Exception from HRESULT: 0x800A03EC (reference '" + s + "')");
            }
            throw HostErrors.Fail();
        }

        public void Activate()
        {
            CheckAlive();
            if (m_visible != XlSheetVisibility.xlSheetVisible)
            {
                throw HostErrors.Fail("Activate method of Worksheet class failed");
            }
            if (App.ActiveWorkbookObject != Book)
            {
                Book.Activate();
            }
            Book.SetActiveSheet(this, true);
        }

        /// <summary>
        /// The Replace argument is ignored and the sheet is only activated. In Excel, Replace set
        /// to False adds the sheet to the current selection of sheets instead of replacing that
        /// selection.
        /// </summary>
        public void Select(object Replace = null) => Activate();

        public void Delete()
        {
            CheckAlive();
            if (Book.ProtectStructure)
            {
                throw HostErrors.Fail("Delete method of Worksheet class failed");
            }
            if (Book.SheetList.Count(s => s.m_visible == XlSheetVisibility.xlSheetVisible && s != this) == 0)
            {
                throw HostErrors.Fail("A workbook must contain at least one visible worksheet.");
            }
            Book.RemoveSheet(this);
            Book = null;
        }

        public dynamic Evaluate(object Name)
        {
            CheckAlive();
            return Book.EvaluateText(Convert.ToString(Name, CultureInfo.InvariantCulture), this);
        }

        public void ShowAllData()
        {
            if (!FilterModeSet)
            {
                throw HostErrors.Fail("ShowAllData method of Worksheet class failed");
            }
            FilterModeSet = false;
            HiddenRows.Clear();
        }

        /// <summary>
        /// Only Password, Contents, UserInterfaceOnly and the four inserting and deleting flags are
        /// recorded. DrawingObjects, Scenarios, the formatting, hyperlink, sorting, filtering and
        /// pivot table flags are accepted and dropped, whereas Excel keeps them in the sheet's
        /// Protection settings.
        /// </summary>
        public void Protect(object Password = null, object DrawingObjects = null, object Contents = null, object Scenarios = null, object UserInterfaceOnly = null, object AllowFormattingCells = null, object AllowFormattingColumns = null, object AllowFormattingRows = null, object AllowInsertingColumns = null, object AllowInsertingRows = null, object AllowInsertingHyperlinks = null, object AllowDeletingColumns = null, object AllowDeletingRows = null, object AllowSorting = null, object AllowFiltering = null, object AllowUsingPivotTables = null)
        {
            CheckAlive();
            if (ProtectContents && !string.Equals(ProtectPassword ?? "", HostErrors.Given(Password) ? Convert.ToString(Password) : "", StringComparison.Ordinal))
            {
                // re-protecting a protected sheet keeps its password; only the options change
            }
            else
            {
                ProtectPassword = HostErrors.Given(Password) ? Convert.ToString(Password) : null;
            }
            ProtectContents = HostErrors.Flag(Contents, true);
            ProtectUserInterfaceOnly = HostErrors.Flag(UserInterfaceOnly, false);
            this.AllowInsertingRows = HostErrors.Flag(AllowInsertingRows, false);
            this.AllowInsertingColumns = HostErrors.Flag(AllowInsertingColumns, false);
            this.AllowDeletingRows = HostErrors.Flag(AllowDeletingRows, false);
            this.AllowDeletingColumns = HostErrors.Flag(AllowDeletingColumns, false);
            Book.Dirty();
        }

        public void Unprotect(object Password = null)
        {
            CheckAlive();
            if (!ProtectContents)
            {
                return;
            }
            string given = HostErrors.Given(Password) ? Convert.ToString(Password) : null;
            if (!string.IsNullOrEmpty(ProtectPassword) && given != ProtectPassword)
            {
                throw HostErrors.Fail("The password you supplied is not correct. Verify that the CAPS LOCK key is off and be sure to use the correct capitalization.");
            }
            ProtectContents = false;
            ProtectPassword = null;
            ProtectUserInterfaceOnly = false;
            Book.Dirty();
        }

        public override string ToString() => Name;

        internal void LoadVisibility(XlSheetVisibility visible) => m_visible = visible;

        #endregion

        #region cells

        internal static long Key(int r, int c) => ((long)r << 16) | (uint)c;
        internal static Rect KeyRect(long key) { int r = (int)(key >> 16), c = (int)(key & 0xFFFF); return new Rect(r, c, r, c); }

        internal Cell Peek(int r, int c) => Cells_.TryGetValue(Key(r, c), out var cell) ? cell : null;

        internal Cell At(int r, int c)
        {
            long k = Key(r, c);
            if (!Cells_.TryGetValue(k, out var cell))
            {
                cell = new Cell();
                Cells_[k] = cell;
            }
            return cell;
        }

        internal void Tidy(int r, int c)
        {
            long k = Key(r, c);
            if (Cells_.TryGetValue(k, out var cell) && cell.IsEmpty)
            {
                Cells_.Remove(k);
            }
        }

        /// <summary>The cells of a rectangle that exist (have content or format).</summary>
        internal IEnumerable<KeyValuePair<Rect, Cell>> Existing(Rect area)
        {
            if (area.Count <= Cells_.Count)
            {
                for (int r = area.R1; r <= area.R2; r++)
                {
                    for (int c = area.C1; c <= area.C2; c++)
                    {
                        var cell = Peek(r, c);
                        if (cell != null)
                        {
                            yield return new KeyValuePair<Rect, Cell>(new Rect(r, c, r, c), cell);
                        }
                    }
                }
                yield break;
            }
            foreach (var kv in Cells_.OrderBy(kv => kv.Key).ToList())
            {
                var rect = KeyRect(kv.Key);
                if (area.Contains(rect.R1, rect.C1))
                {
                    yield return new KeyValuePair<Rect, Cell>(rect, kv.Value);
                }
            }
        }

        /// <summary>The value of a cell, computing its formula.</summary>
        internal object GetValue(int r, int c)
        {
            var cell = Peek(r, c);
            if (cell == null)
            {
                return null;
            }
            if (cell.Formula != null)
            {
                object v = FormulaEvaluator.Evaluate(Book, this, cell.Formula);
                if (v is RefValue rv)
                {
                    if (rv.Rect.Count == 1)
                    {
                        return rv.Sheet.GetValue(rv.Rect.R1, rv.Rect.C1) ?? 0.0;
                    }
                    return XlErr.Value;
                }
                return v ?? 0.0;
            }
            return cell.Value;
        }

        internal IEnumerable<object> ValuesIn(Rect area, bool includeEmpty)
        {
            if (includeEmpty)
            {
                for (int r = area.R1; r <= area.R2; r++)
                {
                    for (int c = area.C1; c <= area.C2; c++)
                    {
                        yield return GetValue(r, c);
                    }
                }
                yield break;
            }
            foreach (var kv in Existing(area).ToList())
            {
                if (kv.Value.HasContent)
                {
                    yield return GetValue(kv.Key.R1, kv.Key.C1);
                }
            }
        }

        /// <summary>Stores a value as Excel does when one is assigned: '=' starts a formula, numbers are doubles.</summary>
        internal void SetInput(int r, int c, object value)
        {
            var cell = At(r, c);
            cell.Formula = null;
            cell.Value = null;
            switch (value)
            {
                case null:
                    break;
                case string s when s.Length == 0:
                    break;
                case string s when s.StartsWith("=") && s.Length > 1:
                    cell.Formula = s;
                    break;
                case string s when s.StartsWith("'"):
                    cell.Value = s.Substring(1);
                    break;
                case string s when IsTextFormatted(r, c):
                    cell.Value = s;
                    break;
                case string s:
                    if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d))
                    {
                        cell.Value = d;
                    }
                    else if (string.Equals(s, "TRUE", StringComparison.OrdinalIgnoreCase) || string.Equals(s, "FALSE", StringComparison.OrdinalIgnoreCase))
                    {
                        cell.Value = string.Equals(s, "TRUE", StringComparison.OrdinalIgnoreCase);
                    }
                    else if (DateTime.TryParseExact(s, DateInputs, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date))
                    {
                        cell.Value = date.ToOADate();
                        if (cell.NumberFormat == null)
                        {
                            cell.NumberFormat = date.TimeOfDay == TimeSpan.Zero ? "m/d/yyyy" : "m/d/yyyy h:mm";
                        }
                    }
                    else if (XlErr.Parse(s) is XlErr e)
                    {
                        cell.Value = e;
                    }
                    else
                    {
                        cell.Value = s;
                    }
                    break;
                case bool b:
                    cell.Value = b;
                    break;
                case DateTime dt:
                    cell.Value = dt.ToOADate();
                    if (cell.NumberFormat == null)
                    {
                        cell.NumberFormat = dt.TimeOfDay == TimeSpan.Zero ? "m/d/yyyy" : "m/d/yyyy h:mm";
                    }
                    break;
                case System.Runtime.InteropServices.ErrorWrapper ew:
                    cell.Value = XlErr.All.FirstOrDefault(x => x.Code == ew.ErrorCode) ?? XlErr.Value;
                    break;
                case System.Reflection.Missing _:
                    break;
                default:
                    if (value is IConvertible && !(value is char))
                    {
                        cell.Value = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        cell.Value = Convert.ToString(value, CultureInfo.InvariantCulture);
                    }
                    break;
            }
            Tidy(r, c);
        }

        /// <summary>
        /// Text written to a cell is read as a date only when it matches one of these
        /// invariant-culture patterns. Excel interprets date text by the user's regional settings.
        /// </summary>
        private static readonly string[] DateInputs = { "yyyy-MM-dd", "yyyy-MM-dd HH:mm", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-ddTHH:mm:ss", "M/d/yyyy", "M/d/yyyy H:mm", "M/d/yyyy H:mm:ss", "M/d/yyyy h:mm tt", "M/d/yyyy h:mm:ss tt" };

        /// <summary>A cell formatted as text ("@") keeps what is written into it as text, as in Excel.</summary>
        private bool IsTextFormatted(int r, int c) => (Fmt(r, c, x => x.NumberFormat) ?? Book.StyleOf(Fmt(r, c, x => x.Style)).NumberFormat) == "@";

        internal bool IsLocked(int r, int c)
        {
            return Fmt(r, c, x => (object)x.Locked) as bool? ?? EffectiveStyle(r, c).LockedValue;
        }

        /// <summary>Throws as Excel does when code writes to locked cells of a protected sheet.</summary>
        internal void CheckWritable(IEnumerable<Rect> areas)
        {
            if (!ProtectContents || ProtectUserInterfaceOnly)
            {
                return;
            }
            foreach (var a in areas)
            {
                // An area of more than 100000 cells is refused without looking at its cells'
                // Locked flags. Excel checks the lock state of the cells themselves, so a large
                // block of unlocked cells can still be written there.
                if (a.Count > 100000)
                {
                    throw HostErrors.Fail("The cell or chart you're trying to change is on a protected sheet.");
                }
                for (int r = a.R1; r <= a.R2; r++)
                {
                    for (int c = a.C1; c <= a.C2; c++)
                    {
                        if (IsLocked(r, c))
                        {
                            throw HostErrors.Fail("The cell or chart you're trying to change is on a protected sheet.");
                        }
                    }
                }
            }
        }

        internal void CheckAlive()
        {
            if (IsDeleted)
            {
                throw new System.Runtime.InteropServices.COMException("Object has been deleted.", unchecked((int)0x800A01A8));
            }
        }

        internal double RowHeight(int r) => HiddenRows.Contains(r) ? 0 : (RowHeights.TryGetValue(r, out var h) ? h : DefaultRowHeight);
        internal double ColWidthChars(int c) => ColWidths.TryGetValue(c, out var w) ? w : DefaultColumnWidth;
        internal double ColWidthPoints(int c) => HiddenCols.Contains(c) ? 0 : ColWidthChars(c) * PointsPerChar;

        internal double TopOf(int row)
        {
            double top = (row - 1) * DefaultRowHeight;
            foreach (var r in RowHeights.Keys.Concat(HiddenRows).Distinct().Where(r => r < row))
            {
                top += RowHeight(r) - DefaultRowHeight;
            }
            return top;
        }

        internal double LeftOf(int col)
        {
            double left = (col - 1) * DefaultColumnWidth * PointsPerChar;
            foreach (var c in ColWidths.Keys.Concat(HiddenCols).Distinct().Where(c => c < col))
            {
                left += ColWidthPoints(c) - DefaultColumnWidth * PointsPerChar;
            }
            return left;
        }

        #endregion

        #region structural edits

        /// <summary>
        /// Inserts (count &gt; 0) or deletes (count &lt; 0) lines of cells at <paramref name="at"/>, along rows
        /// (shift down/up) or columns (shift right/left), within the band of the other axis; then rewrites
        /// every formula, name and validation formula of the workbook that refers to cells that moved.
        /// </summary>
        internal void ShiftCells(bool rows, int at, int count, int bandFrom, int bandTo)
        {
            bool whole = bandFrom == 1 && bandTo == (rows ? Rect.MaxCol : Rect.MaxRow);
            int max = rows ? Rect.MaxRow : Rect.MaxCol;
            var moved = new Dictionary<long, Cell>();
            foreach (var kv in Cells_.ToList())
            {
                var p = KeyRect(kv.Key);
                int line = rows ? p.R1 : p.C1, band = rows ? p.C1 : p.R1;
                if (band < bandFrom || band > bandTo || line < at)
                {
                    continue;
                }
                Cells_.Remove(kv.Key);
                int newLine;
                if (count > 0)
                {
                    newLine = line + count;
                }
                else
                {
                    if (line < at - count)
                    {
                        continue;
                    }
                    newLine = line + count;
                }
                if (newLine > max)
                {
                    continue;
                }
                moved[rows ? Key(newLine, p.C1) : Key(p.R1, newLine)] = kv.Value;
            }
            foreach (var kv in moved)
            {
                Cells_[kv.Key] = kv.Value;
            }

            if (count > 0 && at > 1)
            {
                // new cells take the formats of the line before them, as Excel's default CopyOrigin does
                for (int b = bandFrom; b <= Math.Min(bandTo, BandExtent(rows)); b++)
                {
                    var src = rows ? Peek(at - 1, b) : Peek(b, at - 1);
                    if (src == null)
                    {
                        continue;
                    }
                    for (int i = 0; i < count; i++)
                    {
                        var dst = rows ? At(at + i, b) : At(b, at + i);
                        dst.Style = src.Style;
                        dst.NumberFormat = src.NumberFormat;
                        dst.Locked = src.Locked;
                        dst.HAlign = src.HAlign;
                        dst.WrapText = src.WrapText;
                        dst.Borders = src.Borders?.Select(x => x?.Clone()).ToArray();
                        if (rows) { Tidy(at + i, b); } else { Tidy(b, at + i); }
                    }
                }
            }

            for (int i = Merges.Count - 1; i >= 0; i--)
            {
                var m = FormulaRefs.Shift(Merges[i], rows, at, count, bandFrom, bandTo);
                if (m == null || m.Value.Count == 1)
                {
                    Merges.RemoveAt(i);
                }
                else
                {
                    Merges[i] = m.Value;
                }
            }

            if (whole)
            {
                ShiftLines(rows ? RowHeights : ColWidths, at, count);
                ShiftSet(rows ? HiddenRows : HiddenCols, at, count);
            }

            foreach (var shape in ShapeList)
            {
                var s = FormulaRefs.Shift(new Rect(shape.Row, shape.Col, shape.Row, shape.Col), rows, at, count, bandFrom, bandTo);
                if (s != null) { shape.Row = s.Value.R1; shape.Col = s.Value.C1; }
            }

            Book.RewriteReferences(this, rect => FormulaRefs.Shift(rect, rows, at, count, bandFrom, bandTo));

            if (AutoFilterRect != null)
            {
                AutoFilterRect = FormulaRefs.Shift(AutoFilterRect.Value, rows, at, count, bandFrom, bandTo);
            }
            Selection = Selection.Select(r => FormulaRefs.Shift(r, rows, at, count, bandFrom, bandTo) ?? new Rect(Math.Min(r.R1, Rect.MaxRow), r.C1, Math.Min(r.R1, Rect.MaxRow), r.C1)).ToList();
            Book.Dirty();
        }

        private int BandExtent(bool rows)
        {
            int ext = 0;
            foreach (var k in Cells_.Keys)
            {
                var p = KeyRect(k);
                ext = Math.Max(ext, rows ? p.C1 : p.R1);
            }
            return ext;
        }

        private static void ShiftLines(Dictionary<int, double> d, int at, int count)
        {
            var items = d.ToList();
            d.Clear();
            foreach (var kv in items)
            {
                if (kv.Key < at) { d[kv.Key] = kv.Value; }
                else if (count > 0) { d[kv.Key + count] = kv.Value; }
                else if (kv.Key >= at - count) { d[kv.Key + count] = kv.Value; }
            }
        }

        private static void ShiftSet(HashSet<int> s, int at, int count)
        {
            var items = s.ToList();
            s.Clear();
            foreach (var k in items)
            {
                if (k < at) { s.Add(k); }
                else if (count > 0) { s.Add(k + count); }
                else if (k >= at - count) { s.Add(k + count); }
            }
        }

        /// <summary>Copies a block of cells; relative references in formulas move with them, as in Excel.</summary>
        internal void PasteBlock(WorksheetClass src, Rect from, Rect to, XlPasteType what)
        {
            int rows = from.Rows, cols = from.Cols;
            int tileR = to.Rows % rows == 0 ? to.Rows / rows : 1;
            int tileC = to.Cols % cols == 0 ? to.Cols / cols : 1;
            var copies = new List<KeyValuePair<long, Cell>>();
            foreach (var kv in src.Existing(from).ToList())
            {
                copies.Add(new KeyValuePair<long, Cell>(Key(kv.Key.R1 - from.R1, kv.Key.C1 - from.C1), kv.Value.Clone()));
            }
            for (int tr = 0; tr < tileR; tr++)
            {
                for (int tc = 0; tc < tileC; tc++)
                {
                    int r0 = to.R1 + tr * rows, c0 = to.C1 + tc * cols;
                    var target = new Rect(r0, c0, Math.Min(r0 + rows - 1, Rect.MaxRow), Math.Min(c0 + cols - 1, Rect.MaxCol));
                    // cells of the target that the source leaves empty become empty too (validation: only validation)
                    foreach (var kv in Existing(target).ToList())
                    {
                        ApplyPaste(kv.Value, new Cell(), what, 0, 0);
                        Tidy(kv.Key.R1, kv.Key.C1);
                    }
                    foreach (var kv in copies)
                    {
                        var p = KeyRect(kv.Key);
                        int r = r0 + p.R1, c = c0 + p.C1;
                        if (r > Rect.MaxRow || c > Rect.MaxCol) { continue; }
                        ApplyPaste(At(r, c), kv.Value, what, r - (from.R1 + p.R1), c - (from.C1 + p.C1));
                        Tidy(r, c);
                    }
                }
            }
            Book.Dirty();
        }

        private static void ApplyPaste(Cell dst, Cell src, XlPasteType what, int dr, int dc)
        {
            bool all = what == XlPasteType.xlPasteAll;
            if (all || what == XlPasteType.xlPasteValues || what == XlPasteType.xlPasteFormulas)
            {
                // With xlPasteValues, the source cell's stored Value is copied. For a formula
                // cell, SetInput leaves Value null, so the target ends up empty, whereas Excel
                // pastes the formula's computed result.
                if (what == XlPasteType.xlPasteValues)
                {
                    dst.Formula = null;
                    dst.Value = src.Value;
                }
                else
                {
                    dst.Value = src.Value;
                    dst.Formula = src.Formula == null ? null : TranslateRelative(src.Formula, dr, dc);
                }
            }
            if (all || what == XlPasteType.xlPasteFormats)
            {
                dst.NumberFormat = src.NumberFormat; dst.Style = src.Style; dst.Locked = src.Locked; dst.FormulaHidden = src.FormulaHidden;
                dst.WrapText = src.WrapText; dst.HAlign = src.HAlign; dst.Borders = src.Borders?.Select(b => b?.Clone()).ToArray();
            }
            if (all || what == XlPasteType.xlPasteValidation)
            {
                dst.Validation = src.Validation?.Clone();
            }
            if (all)
            {
                dst.Comment = src.Comment;
            }
        }

        /// <summary>Moves the relative parts of a formula's references by (dr, dc), as copying a cell does.</summary>
        internal static string TranslateRelative(string formula, int dr, int dc)
        {
            if (dr == 0 && dc == 0)
            {
                return formula;
            }
            return FormulaRefs.Rewrite(formula, t =>
            {
                if (t.IsRefError) { return false; }
                int r1 = t.Rect.R1, c1 = t.Rect.C1, r2 = t.Rect.R2, c2 = t.Rect.C2;
                if (!t.WholeCols) { if (!t.RowAbs1) { r1 += dr; } if (!t.RowAbs2) { r2 += dr; } }
                if (!t.WholeRows) { if (!t.ColAbs1) { c1 += dc; } if (!t.ColAbs2) { c2 += dc; } }
                var n = new Rect(r1, c1, r2, c2);
                if (!n.IsValid) { t.IsRefError = true; return true; }
                t.Rect = n;
                return true;
            });
        }

        #endregion
    }
}
