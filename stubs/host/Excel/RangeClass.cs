// Stand-in for the host (not the real Excel): a range of one or more areas of a worksheet held in memory, with
// the reading, writing, formatting, structural and selection members the add-in calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    internal enum RangeMode { Cells, Rows, Columns }

    public sealed class RangeIndexerClass : RangeIndexer
    {
        private readonly Func<object, object, Range> m_get;
        public RangeIndexerClass(Func<object, object, Range> get) { m_get = get; }
        public Range this[object Cell1, object Cell2 = null] => m_get(Cell1, Cell2);
    }

    public partial class WorksheetClass
    {
        internal readonly Dictionary<int, Cell> RowFormats = new Dictionary<int, Cell>();
        internal readonly Dictionary<int, Cell> ColFormats = new Dictionary<int, Cell>();
        internal Cell SheetFormat = new Cell();

        /// <summary>A format property of a cell: the cell's own, else its row's, column's, sheet's.</summary>
        internal T Fmt<T>(int r, int c, Func<Cell, T> get) where T : class
        {
            return (Peek(r, c) is Cell cell ? get(cell) : null)
                ?? (RowFormats.TryGetValue(r, out var rf) ? get(rf) : null)
                ?? (ColFormats.TryGetValue(c, out var cf) ? get(cf) : null)
                ?? get(SheetFormat);
        }

        internal StyleClass EffectiveStyle(int r, int c) => Book.StyleOf(Fmt(r, c, x => x.Style));

        /// <summary>Applies a format change to an area; whole rows, columns or the sheet keep it for new cells too.</summary>
        internal void ApplyFormat(Rect a, Action<Cell> set)
        {
            if (a.IsEntireRows && a.IsEntireCols)
            {
                set(SheetFormat);
                foreach (var f in RowFormats.Values.Concat(ColFormats.Values)) { set(f); }
                foreach (var k in Cells_.Keys.ToList()) { set(Cells_[k]); }
            }
            else if (a.IsEntireRows || a.IsEntireCols)
            {
                bool rows = a.IsEntireRows;
                var lines = rows ? RowFormats : ColFormats;
                for (int i = rows ? a.R1 : a.C1; i <= (rows ? a.R2 : a.C2); i++)
                {
                    if (!lines.TryGetValue(i, out var f)) { lines[i] = f = new Cell(); }
                    set(f);
                }
                foreach (var kv in Existing(a).ToList()) { set(kv.Value); }
                if (!rows)
                {
                    // cells of formatted rows inside these columns keep the new format too
                    foreach (var r in RowFormats.Keys.ToList())
                    {
                        // Past 256 columns, formatted rows keep their row format in this stub, and
                        // Fmt prefers it over the column's. Cells where those rows cross the
                        // columns therefore miss the new column format, which Excel would apply to
                        // them.
                        for (int c = a.C1; c <= a.C2 && a.Cols <= 256; c++) { set(At(r, c)); }
                    }
                }
            }
            else
            {
                for (int r = a.R1; r <= a.R2; r++)
                {
                    for (int c = a.C1; c <= a.C2; c++)
                    {
                        set(At(r, c));
                        Tidy(r, c);
                    }
                }
            }
            Book.Dirty();
        }
    }

    public class RangeClass : Range
    {
        internal RangeClass(WorksheetClass sheet, Rect area) : this(sheet, new[] { area }) { }

        internal RangeClass(WorksheetClass sheet, IEnumerable<Rect> areas, RangeMode mode = RangeMode.Cells)
        {
            Sheet = sheet;
            AreaList = areas.ToList();
            Mode = mode;
            if (AreaList.Count == 0)
            {
                throw HostErrors.Fail();
            }
        }

        internal WorksheetClass Sheet { get; }
        internal List<Rect> AreaList { get; }
        internal RangeMode Mode { get; }
        internal Rect First => AreaList[0];
        private WorkbookClass Book => Sheet.Book;

        private IEnumerable<(int r, int c)> AllCells()
        {
            foreach (var a in AreaList)
            {
                for (int r = a.R1; r <= a.R2; r++)
                {
                    for (int c = a.C1; c <= a.C2; c++)
                    {
                        yield return (r, c);
                    }
                }
            }
        }

        /// <summary>One value if every cell agrees, else DBNull as Excel's VT_NULL.</summary>
        private object Common(Func<int, int, object> get)
        {
            object first = null;
            bool any = false;
            foreach (var a in AreaList)
            {
                // Above a million cells, this stub returns the top-left cell's value without
                // comparing the rest. Excel checks every cell and gives null when they differ.
                if (a.Count > 1000000)
                {
                    return get(a.R1, a.C1);
                }
            }
            foreach (var (r, c) in AllCells())
            {
                var v = get(r, c);
                if (!any) { first = v; any = true; }
                else if (!Equals(first, v)) { return DBNull.Value; }
            }
            return first;
        }

        private void Changed()
        {
            Sheet.App?.AfterProgramWrite(this);
        }

        internal static object Out(object v) => v is XlErr e ? e.Code : v;

        #region identity

        public Application Application => Sheet.App;
        public Worksheet Worksheet => Sheet;
        public int Row => First.R1;
        public int Column => First.C1;

        public int Count
        {
            get
            {
                long n = Mode == RangeMode.Rows ? AreaList.Sum(a => (long)a.Rows) : Mode == RangeMode.Columns ? AreaList.Sum(a => (long)a.Cols) : AreaList.Sum(a => a.Count);
                if (n > int.MaxValue)
                {
                    throw new COMException("Overflow", unchecked((int)0x800A0006));
                }
                return (int)n;
            }
        }

        public Areas Areas => new AreasClass(this);
        public Range Cells => new RangeClass(Sheet, AreaList);
        public Range Rows => new RangeClass(Sheet, AreaList, RangeMode.Rows);
        public Range Columns => new RangeClass(Sheet, AreaList, RangeMode.Columns);
        public Range EntireRow => new RangeClass(Sheet, AreaList.Select(a => new Rect(a.R1, 1, a.R2, Rect.MaxCol)), RangeMode.Rows);
        public Range EntireColumn => new RangeClass(Sheet, AreaList.Select(a => new Rect(1, a.C1, Rect.MaxRow, a.C2)), RangeMode.Columns);

        /// <summary>
        /// ReferenceStyle and RelativeTo are ignored in this stub, so an xlR1C1 request still gives
        /// A1 notation, unlike Excel.
        /// </summary>
        public string get_Address(object RowAbsolute = null, object ColumnAbsolute = null, XlReferenceStyle ReferenceStyle = XlReferenceStyle.xlA1, object External = null, object RelativeTo = null)
        {
            bool rowAbs = HostErrors.Flag(RowAbsolute, true), colAbs = HostErrors.Flag(ColumnAbsolute, true);
            string address = string.Join(",", AreaList.Select(a => A1.Format(a, rowAbs, colAbs)));
            if (HostErrors.Flag(External, false))
            {
                string prefix = "[" + Book.Name + "]" + Sheet.Name;
                bool quote = A1.QuoteSheet(Sheet.Name) != Sheet.Name || Book.Name.IndexOfAny(new[] { ' ', '-', '\'' }) >= 0;
                prefix = quote ? "'" + prefix.Replace("'", "''") + "'" : prefix;
                return string.Join(",", AreaList.Select(a => prefix + "!" + A1.Format(a, rowAbs, colAbs)));
            }
            return address;
        }

        public override string ToString() => Sheet.Name + "!" + get_Address();

        /// <summary>
        /// Two ranges over the same sheet and areas compare equal in this stub, while Excel range
        /// objects fetched separately are distinct references.
        /// </summary>
        public override bool Equals(object obj) => obj is RangeClass o && o.Sheet == Sheet && o.AreaList.SequenceEqual(AreaList);
        public override int GetHashCode() => Sheet.GetHashCode() ^ First.GetHashCode();

        #endregion

        #region navigation

        private Range ItemAt(object RowIndex, object ColumnIndex)
        {
            var a = First;
            if (Mode == RangeMode.Rows && !HostErrors.Given(ColumnIndex))
            {
                int i = Convert.ToInt32(RowIndex, CultureInfo.InvariantCulture);
                return Checked(new Rect(a.R1 + i - 1, a.C1, a.R1 + i - 1, a.C2), RangeMode.Rows);
            }
            if (Mode == RangeMode.Columns && !HostErrors.Given(ColumnIndex))
            {
                if (RowIndex is string letters)
                {
                    int col = A1.ColumnNumber(letters);
                    return Checked(new Rect(a.R1, col, a.R2, col), RangeMode.Columns);
                }
                int i = Convert.ToInt32(RowIndex, CultureInfo.InvariantCulture);
                return Checked(new Rect(a.R1, a.C1 + i - 1, a.R2, a.C1 + i - 1), RangeMode.Columns);
            }
            int r, c;
            if (!HostErrors.Given(ColumnIndex))
            {
                int i = Convert.ToInt32(RowIndex, CultureInfo.InvariantCulture) - 1;
                r = a.R1 + i / a.Cols;
                c = a.C1 + i % a.Cols;
            }
            else
            {
                r = a.R1 + Convert.ToInt32(RowIndex, CultureInfo.InvariantCulture) - 1;
                c = ColumnIndex is string letters ? a.C1 + A1.ColumnNumber(letters) - 1 : a.C1 + Convert.ToInt32(ColumnIndex, CultureInfo.InvariantCulture) - 1;
            }
            return Checked(new Rect(r, c, r, c), RangeMode.Cells);
        }

        private Range Checked(Rect r, RangeMode mode)
        {
            if (!r.IsValid)
            {
                throw HostErrors.Fail();
            }
            return new RangeClass(Sheet, new[] { r }, mode);
        }

        public dynamic get_Item(object RowIndex, object ColumnIndex = null) => ItemAt(RowIndex, ColumnIndex);
        [System.Runtime.CompilerServices.IndexerName("_Default")]
        public dynamic this[object RowIndex, object ColumnIndex = null] => ItemAt(RowIndex, ColumnIndex);

        public Range get_Offset(object RowOffset = null, object ColumnOffset = null)
        {
            int dr = HostErrors.Given(RowOffset) ? Convert.ToInt32(RowOffset, CultureInfo.InvariantCulture) : 0;
            int dc = HostErrors.Given(ColumnOffset) ? Convert.ToInt32(ColumnOffset, CultureInfo.InvariantCulture) : 0;
            var areas = AreaList.Select(a => new Rect(a.R1 + dr, a.C1 + dc, a.R2 + dr, a.C2 + dc)).ToList();
            if (areas.Any(a => !a.IsValid))
            {
                throw HostErrors.Fail();
            }
            return new RangeClass(Sheet, areas, Mode);
        }

        public Range get_Resize(object RowSize = null, object ColumnSize = null)
        {
            var a = First;
            int rows = HostErrors.Given(RowSize) ? Convert.ToInt32(RowSize, CultureInfo.InvariantCulture) : a.Rows;
            int cols = HostErrors.Given(ColumnSize) ? Convert.ToInt32(ColumnSize, CultureInfo.InvariantCulture) : a.Cols;
            if (rows < 1 || cols < 1)
            {
                throw HostErrors.Fail();
            }
            return Checked(new Rect(a.R1, a.C1, a.R1 + rows - 1, a.C1 + cols - 1), RangeMode.Cells);
        }

        public RangeIndexer Offset => new RangeIndexerClass((r, c) => get_Offset(r, c));
        public RangeIndexer Resize => new RangeIndexerClass((r, c) => get_Resize(r, c));

        public Range MergeArea
        {
            get
            {
                var a = First;
                var m = Sheet.Merges.FirstOrDefault(x => x.Contains(a.R1, a.C1));
                return m.Rows > 0 && m.R1 > 0 ? new RangeClass(Sheet, m) : new RangeClass(Sheet, new Rect(a.R1, a.C1, a.R1, a.C1));
            }
        }

        public Range SpecialCells(XlCellType Type, object Value = null)
        {
            var used = ((RangeClass)Sheet.UsedRange).First;
            if (Type == XlCellType.xlCellTypeLastCell)
            {
                return new RangeClass(Sheet, new Rect(used.R2, used.C2, used.R2, used.C2));
            }
            var found = new List<Rect>();
            var scope = AreaList.Count == 1 && First.Count == 1 ? new List<Rect> { used } : AreaList;
            foreach (var area in scope)
            {
                var a = area.Intersect(used);
                if (a == null) { continue; }
                for (int r = a.Value.R1; r <= a.Value.R2; r++)
                {
                    int runStart = -1;
                    for (int c = a.Value.C1; c <= a.Value.C2 + 1; c++)
                    {
                        bool hit = c <= a.Value.C2 && Matches(Type, r, c);
                        if (hit && runStart < 0) { runStart = c; }
                        if (!hit && runStart >= 0)
                        {
                            found.Add(new Rect(r, runStart, r, c - 1));
                            runStart = -1;
                        }
                    }
                }
            }
            if (found.Count == 0)
            {
                throw HostErrors.Fail("No cells were found.");
            }
            return new RangeClass(Sheet, found);
        }

        private bool Matches(XlCellType type, int r, int c)
        {
            var cell = Sheet.Peek(r, c);
            switch (type)
            {
                case XlCellType.xlCellTypeConstants: return cell != null && cell.Formula == null && cell.Value != null;
                case XlCellType.xlCellTypeFormulas: return cell?.Formula != null;
                case XlCellType.xlCellTypeBlanks: return cell == null || !cell.HasContent;
                case XlCellType.xlCellTypeVisible: return !Sheet.HiddenRows.Contains(r) && !Sheet.HiddenCols.Contains(c);
                default: return false;
            }
        }

        public IEnumerator GetEnumerator()
        {
            foreach (var a in AreaList)
            {
                if (Mode == RangeMode.Rows)
                {
                    for (int r = a.R1; r <= a.R2; r++) { yield return new RangeClass(Sheet, new[] { new Rect(r, a.C1, r, a.C2) }, RangeMode.Rows); }
                }
                else if (Mode == RangeMode.Columns)
                {
                    for (int c = a.C1; c <= a.C2; c++) { yield return new RangeClass(Sheet, new[] { new Rect(a.R1, c, a.R2, c) }, RangeMode.Columns); }
                }
                else
                {
                    for (int r = a.R1; r <= a.R2; r++)
                    {
                        for (int c = a.C1; c <= a.C2; c++) { yield return new RangeClass(Sheet, new Rect(r, c, r, c)); }
                    }
                }
            }
        }

        #endregion

        #region values

        public dynamic Value2
        {
            get
            {
                var a = First;
                if (a.Count == 1)
                {
                    return Out(Sheet.GetValue(a.R1, a.C1));
                }
                var result = (object[,])Array.CreateInstance(typeof(object), new[] { a.Rows, a.Cols }, new[] { 1, 1 });
                foreach (var kv in Sheet.Existing(a).ToList())
                {
                    result[kv.Key.R1 - a.R1 + 1, kv.Key.C1 - a.C1 + 1] = Out(Sheet.GetValue(kv.Key.R1, kv.Key.C1));
                }
                return result;
            }
            set => Write((object)value, false);
        }

        public dynamic Formula
        {
            get
            {
                var a = First;
                if (a.Count == 1)
                {
                    return FormulaText(a.R1, a.C1);
                }
                var result = (object[,])Array.CreateInstance(typeof(object), new[] { a.Rows, a.Cols }, new[] { 1, 1 });
                for (int r = a.R1; r <= a.R2; r++)
                {
                    for (int c = a.C1; c <= a.C2; c++) { result[r - a.R1 + 1, c - a.C1 + 1] = FormulaText(r, c); }
                }
                return result;
            }
            set => Write((object)value, true);
        }

        private string FormulaText(int r, int c)
        {
            var cell = Sheet.Peek(r, c);
            if (cell == null) { return ""; }
            return cell.Formula ?? FormulaEvaluator.ToText(cell.Value);
        }

        private void Write(object value, bool formula)
        {
            Sheet.CheckAlive();
            Sheet.CheckWritable(AreaList);
            if (value is string s && s.StartsWith("=") && s.Length > 1 && !FormulaEvaluator.IsWellFormed(Book, Sheet, s))
            {
                // a formula Excel cannot read is refused
                throw HostErrors.Fail();
            }
            foreach (var a in AreaList)
            {
                if (value is Array arr && arr.Rank == 2)
                {
                    int lr = arr.GetLowerBound(0), lc = arr.GetLowerBound(1);
                    int ar = arr.GetLength(0), ac = arr.GetLength(1);
                    for (int r = 0; r < a.Rows; r++)
                    {
                        for (int c = 0; c < a.Cols; c++)
                        {
                            object v = r < ar && c < ac ? arr.GetValue(lr + r, lc + c)
                                : (ar == 1 && c < ac) ? arr.GetValue(lr, lc + c)
                                : (ac == 1 && r < ar) ? arr.GetValue(lr + r, lc) : XlErr.NA;
                            Sheet.SetInput(a.R1 + r, a.C1 + c, v is XlErr e ? new ErrorWrapper(e.Code) : v);
                        }
                    }
                }
                else if (value is Array arr1 && arr1.Rank == 1)
                {
                    int l = arr1.GetLowerBound(0), n = arr1.GetLength(0);
                    for (int r = 0; r < a.Rows; r++)
                    {
                        for (int c = 0; c < a.Cols; c++)
                        {
                            Sheet.SetInput(a.R1 + r, a.C1 + c, c < n ? arr1.GetValue(l + c) : new ErrorWrapper(XlErr.NA.Code));
                        }
                    }
                }
                else
                {
                    if (a.Count > 5000000)
                    {
                        if (value == null || (value is string e0 && e0.Length == 0))
                        {
                            foreach (var kv in Sheet.Existing(a).ToList()) { Sheet.SetInput(kv.Key.R1, kv.Key.C1, null); }
                            continue;
                        }
                        throw HostErrors.Fail();
                    }
                    for (int r = a.R1; r <= a.R2; r++)
                    {
                        for (int c = a.C1; c <= a.C2; c++)
                        {
                            object v = value;
                            if (value is string f && f.StartsWith("=") && (r != a.R1 || c != a.C1))
                            {
                                v = WorksheetClass.TranslateRelative(f, r - a.R1, c - a.C1);
                            }
                            Sheet.SetInput(r, c, v);
                        }
                    }
                }
            }
            Book.Dirty();
            Changed();
        }

        public dynamic HasFormula
        {
            get
            {
                object v = Common((r, c) => Sheet.Peek(r, c)?.Formula != null);
                return v;
            }
        }

        public dynamic Text
        {
            get
            {
                return Common((r, c) => CellFormat.Text(Sheet.GetValue(r, c), Sheet.Fmt(r, c, x => x.NumberFormat) ?? Sheet.EffectiveStyle(r, c).NumberFormat));
            }
        }

        public dynamic NumberFormat
        {
            get => Common((r, c) => Sheet.Fmt(r, c, x => x.NumberFormat) ?? Sheet.EffectiveStyle(r, c).NumberFormat);
            set
            {
                string f = Convert.ToString((object)value, CultureInfo.InvariantCulture);
                foreach (var a in AreaList) { Sheet.ApplyFormat(a, x => x.NumberFormat = f); }
            }
        }

        public dynamic ClearContents()
        {
            Sheet.CheckWritable(AreaList);
            foreach (var a in AreaList)
            {
                foreach (var kv in Sheet.Existing(a).ToList())
                {
                    kv.Value.Value = null;
                    kv.Value.Formula = null;
                    Sheet.Tidy(kv.Key.R1, kv.Key.C1);
                }
            }
            Book.Dirty();
            Changed();
            return true;
        }

        public dynamic Clear()
        {
            Sheet.CheckWritable(AreaList);
            foreach (var a in AreaList)
            {
                foreach (var kv in Sheet.Existing(a).ToList())
                {
                    var cell = kv.Value;
                    cell.Value = null;
                    cell.Formula = null;
                    cell.Comment = null;
                    cell.ClearFormats();
                    Sheet.Tidy(kv.Key.R1, kv.Key.C1);
                }
                Sheet.Merges.RemoveAll(m => a.Contains(m));
            }
            Book.Dirty();
            Changed();
            return true;
        }

        public dynamic ClearFormats()
        {
            foreach (var a in AreaList)
            {
                foreach (var kv in Sheet.Existing(a).ToList())
                {
                    kv.Value.ClearFormats();
                    Sheet.Tidy(kv.Key.R1, kv.Key.C1);
                }
                Sheet.Merges.RemoveAll(m => a.Contains(m));
            }
            Book.Dirty();
            return true;
        }

        #endregion

        #region formats

        public dynamic Style
        {
            get => Sheet.EffectiveStyle(First.R1, First.C1);
            set
            {
                object v = value;
                StyleClass style = v as StyleClass ?? Book.StyleByName(Convert.ToString(v, CultureInfo.InvariantCulture), false)
                    ?? throw HostErrors.Fail("Unable to set the Style property of the Range class");
                string name = style.IsNormal ? null : style.Name;
                foreach (var a in AreaList)
                {
                    Sheet.ApplyFormat(a, x =>
                    {
                        x.Style = name;
                        if (style.IncludeNumberValue) { x.NumberFormat = null; }
                        if (style.IncludeProtectionValue) { x.Locked = null; x.FormulaHidden = null; }
                        if (style.IncludeAlignmentValue) { x.HAlign = null; x.WrapText = null; }
                        if (style.IncludeBorderValue) { x.Borders = null; }
                    });
                }
            }
        }

        public dynamic Locked
        {
            get => Common((r, c) => (object)(Sheet.Fmt(r, c, x => (object)x.Locked) as bool? ?? Sheet.EffectiveStyle(r, c).LockedValue));
            set
            {
                bool b = Convert.ToBoolean((object)value);
                foreach (var a in AreaList) { Sheet.ApplyFormat(a, x => x.Locked = b); }
            }
        }

        public dynamic WrapText
        {
            get => Common((r, c) => (object)(Sheet.Fmt(r, c, x => (object)x.WrapText) as bool? ?? (bool)Sheet.EffectiveStyle(r, c).WrapText));
            set
            {
                bool b = Convert.ToBoolean((object)value);
                foreach (var a in AreaList) { Sheet.ApplyFormat(a, x => x.WrapText = b); }
            }
        }

        public dynamic HorizontalAlignment
        {
            get => Common((r, c) => (object)(XlHAlign)(Sheet.Fmt(r, c, x => (object)x.HAlign) as int? ?? Sheet.EffectiveStyle(r, c).HAlign));
            set
            {
                int h = Convert.ToInt32((object)value, CultureInfo.InvariantCulture);
                foreach (var a in AreaList) { Sheet.ApplyFormat(a, x => x.HAlign = h); }
            }
        }

        public Borders Borders => new RangeBordersClass(this);

        public Validation Validation => new ValidationClass(this);

        /// <summary>
        /// In this stub AutoFit changes no row height or column width and just reports success,
        /// unlike Excel, which resizes to fit the contents.
        /// </summary>
        public dynamic AutoFit() => true;

        #endregion

        #region rows and columns

        public dynamic Hidden
        {
            get
            {
                var a = First;
                if (Mode == RangeMode.Columns || (a.IsEntireCols && !a.IsEntireRows))
                {
                    return Enumerable.Range(a.C1, a.Cols).All(Sheet.HiddenCols.Contains);
                }
                if (Mode == RangeMode.Rows || a.IsEntireRows)
                {
                    return Enumerable.Range(a.R1, a.Rows).All(Sheet.HiddenRows.Contains);
                }
                throw HostErrors.Fail("Unable to get the Hidden property of the Range class");
            }
            set
            {
                bool hide = Convert.ToBoolean((object)value);
                foreach (var a in AreaList)
                {
                    bool cols = Mode == RangeMode.Columns || (a.IsEntireCols && !a.IsEntireRows);
                    bool rows = Mode == RangeMode.Rows || a.IsEntireRows;
                    if (!cols && !rows)
                    {
                        throw HostErrors.Fail("Unable to set the Hidden property of the Range class");
                    }
                    var set = cols ? Sheet.HiddenCols : Sheet.HiddenRows;
                    for (int i = cols ? a.C1 : a.R1; i <= (cols ? a.C2 : a.R2); i++)
                    {
                        if (hide) { set.Add(i); } else { set.Remove(i); }
                    }
                }
                Book.Dirty();
            }
        }

        public dynamic RowHeight
        {
            get => Common((r, c) => Sheet.RowHeights.TryGetValue(r, out var h) ? h : WorksheetClass.DefaultRowHeight);
            set
            {
                double h = Convert.ToDouble((object)value, CultureInfo.InvariantCulture);
                foreach (var a in AreaList) { for (int r = a.R1; r <= a.R2; r++) { Sheet.RowHeights[r] = h; } }
                Book.Dirty();
            }
        }

        public dynamic ColumnWidth
        {
            get => Common((r, c) => Sheet.ColWidthChars(c));
            set
            {
                double w = Convert.ToDouble((object)value, CultureInfo.InvariantCulture);
                foreach (var a in AreaList) { for (int c = a.C1; c <= a.C2; c++) { Sheet.ColWidths[c] = w; } }
                Book.Dirty();
            }
        }

        public dynamic Top => Sheet.TopOf(First.R1);
        public dynamic Left => Sheet.LeftOf(First.C1);
        /// <summary>
        /// This stub sums at most the first 100000 rows, so a taller range, such as an entire
        /// column, reports less height than Excel gives.
        /// </summary>
        public dynamic Height => Enumerable.Range(First.R1, Math.Min(First.Rows, 100000)).Sum(r => Sheet.RowHeight(r));
        public dynamic Width => Enumerable.Range(First.C1, First.Cols).Sum(c => Sheet.ColWidthPoints(c));

        #endregion

        #region merge

        public dynamic MergeCells
        {
            get => Common((r, c) => Sheet.Merges.Any(m => m.Contains(r, c)));
            set
            {
                if (Convert.ToBoolean((object)value)) { Merge(); } else { UnMerge(); }
            }
        }

        public void Merge(object Across = null)
        {
            bool across = HostErrors.Flag(Across, false);
            foreach (var a in AreaList)
            {
                var parts = across ? Enumerable.Range(a.R1, a.Rows).Select(r => new Rect(r, a.C1, r, a.C2)) : new[] { a };
                foreach (var p in parts)
                {
                    if (p.Count == 1) { continue; }
                    Sheet.Merges.RemoveAll(m => m.Intersects(p));
                    Sheet.Merges.Add(p);
                    foreach (var kv in Sheet.Existing(p).ToList())
                    {
                        if (kv.Key.R1 != p.R1 || kv.Key.C1 != p.C1)
                        {
                            kv.Value.Value = null;
                            kv.Value.Formula = null;
                            Sheet.Tidy(kv.Key.R1, kv.Key.C1);
                        }
                    }
                }
            }
            Book.Dirty();
        }

        public void UnMerge()
        {
            foreach (var a in AreaList)
            {
                Sheet.Merges.RemoveAll(m => m.Intersects(a));
            }
            Book.Dirty();
        }

        #endregion

        #region structure

        public dynamic Insert(object Shift = null, object CopyOrigin = null)
        {
            Sheet.CheckAlive();
            foreach (var a in AreaList.OrderByDescending(x => x.R1).ThenByDescending(x => x.C1).ToList())
            {
                bool rows;
                if (Mode == RangeMode.Rows || (a.IsEntireRows && !a.IsEntireCols)) { rows = true; }
                else if (Mode == RangeMode.Columns || a.IsEntireCols) { rows = false; }
                else if (HostErrors.Given(Shift)) { rows = Convert.ToInt32(Shift, CultureInfo.InvariantCulture) == (int)XlInsertShiftDirection.xlShiftDown; }
                else { rows = a.Cols >= a.Rows; }
                CheckStructure(rows, true);
                if (rows) { Sheet.ShiftCells(true, a.R1, a.Rows, a.C1, a.C2); }
                else { Sheet.ShiftCells(false, a.C1, a.Cols, a.R1, a.R2); }
            }
            Changed();
            return true;
        }

        public dynamic Delete(object Shift = null)
        {
            Sheet.CheckAlive();
            foreach (var a in AreaList.OrderByDescending(x => x.R1).ThenByDescending(x => x.C1).ToList())
            {
                bool rows;
                if (Mode == RangeMode.Rows || (a.IsEntireRows && !a.IsEntireCols)) { rows = true; }
                else if (Mode == RangeMode.Columns || a.IsEntireCols) { rows = false; }
                else if (HostErrors.Given(Shift)) { rows = Convert.ToInt32(Shift, CultureInfo.InvariantCulture) == (int)XlDeleteShiftDirection.xlShiftUp; }
                else { rows = a.Cols >= a.Rows; }
                CheckStructure(rows, false);
                if (rows) { Sheet.ShiftCells(true, a.R1, -a.Rows, a.C1, a.C2); }
                else { Sheet.ShiftCells(false, a.C1, -a.Cols, a.R1, a.R2); }
            }
            Changed();
            return true;
        }

        private void CheckStructure(bool rows, bool insert)
        {
            if (!Sheet.ProtectContents || Sheet.ProtectUserInterfaceOnly)
            {
                return;
            }
            bool allowed = insert ? (rows ? Sheet.AllowInsertingRows : Sheet.AllowInsertingColumns) : (rows ? Sheet.AllowDeletingRows : Sheet.AllowDeletingColumns);
            if (!allowed)
            {
                throw HostErrors.Fail((insert ? "Insert" : "Delete") + " method of Range class failed");
            }
        }

        public dynamic Copy(object Destination = null)
        {
            if (HostErrors.Given(Destination))
            {
                var dst = (RangeClass)Destination;
                dst.Sheet.CheckWritable(new[] { new Rect(dst.First.R1, dst.First.C1, dst.First.R1 + First.Rows - 1, dst.First.C1 + First.Cols - 1) });
                dst.Sheet.PasteBlock(Sheet, First, dst.First.Count == 1 ? new Rect(dst.First.R1, dst.First.C1, dst.First.R1 + First.Rows - 1, dst.First.C1 + First.Cols - 1) : dst.First, XlPasteType.xlPasteAll);
                dst.Changed();
                return true;
            }
            // This stub stores the source only on its own application object and puts nothing on
            // the system clipboard, unlike Excel.
            Sheet.App.Clipboard = new ClipboardData(this, false);
            return true;
        }

        public dynamic Cut(object Destination = null)
        {
            if (HostErrors.Given(Destination))
            {
                MoveTo((RangeClass)Destination);
                return true;
            }
            Sheet.App.Clipboard = new ClipboardData(this, true);
            return true;
        }

        /// <summary>Moves the cells to another place; references to them follow, as when cutting and pasting.</summary>
        internal void MoveTo(RangeClass destination)
        {
            var from = First;
            var to = new Rect(destination.First.R1, destination.First.C1, destination.First.R1 + from.Rows - 1, destination.First.C1 + from.Cols - 1);
            if (!to.IsValid) { throw HostErrors.Fail(); }
            var dstSheet = destination.Sheet;
            var cells = Sheet.Existing(from).ToList();
            foreach (var kv in cells) { Sheet.Cells_.Remove(WorksheetClass.Key(kv.Key.R1, kv.Key.C1)); }
            foreach (var kv in dstSheet.Existing(to).ToList()) { dstSheet.Cells_.Remove(WorksheetClass.Key(kv.Key.R1, kv.Key.C1)); }
            foreach (var kv in cells)
            {
                dstSheet.Cells_[WorksheetClass.Key(kv.Key.R1 - from.R1 + to.R1, kv.Key.C1 - from.C1 + to.C1)] = kv.Value;
            }
            int dr = to.R1 - from.R1, dc = to.C1 - from.C1;
            Book.RewriteReferences(Sheet, rect => from.Contains(rect) ? new Rect(rect.R1 + dr, rect.C1 + dc, rect.R2 + dr, rect.C2 + dc) : rect, dstSheet);
            Book.Dirty();
            Changed();
            destination.Changed();
        }

        /// <summary>
        /// This stub ignores Operation, SkipBlanks and Transpose. A cut source is moved whatever
        /// the Paste type, whereas Excel applies these arguments.
        /// </summary>
        public dynamic PasteSpecial(XlPasteType Paste = XlPasteType.xlPasteAll, XlPasteSpecialOperation Operation = XlPasteSpecialOperation.xlPasteSpecialOperationNone, object SkipBlanks = null, object Transpose = null)
        {
            var clip = Sheet.App.Clipboard ?? throw HostErrors.Fail("PasteSpecial method of Range class failed");
            var src = clip.Source;
            var target = First.Count == 1 ? new Rect(First.R1, First.C1, First.R1 + src.First.Rows - 1, First.C1 + src.First.Cols - 1) : First;
            if (clip.IsCut)
            {
                src.MoveTo(this);
                Sheet.App.Clipboard = null;
                return true;
            }
            Sheet.PasteBlock(src.Sheet, src.First, target, Paste);
            Changed();
            return true;
        }

        #endregion

        #region selection and comments

        public dynamic Select()
        {
            if (Sheet.App.ActiveSheetObject != Sheet)
            {
                throw HostErrors.Fail("Select method of Range class failed");
            }
            Sheet.App.SetSelection(Sheet, AreaList, First.R1, First.C1, true);
            return true;
        }

        public dynamic Activate()
        {
            if (Sheet.App.ActiveSheetObject != Sheet)
            {
                throw HostErrors.Fail("Activate method of Range class failed");
            }
            bool inside = Sheet.Selection.Any(s => s.Contains(First.R1, First.C1));
            Sheet.App.SetSelection(Sheet, inside ? Sheet.Selection : AreaList, First.R1, First.C1, !inside);
            return true;
        }

        public Comment Comment => Sheet.Peek(First.R1, First.C1)?.Comment != null ? new CommentClass(Sheet, First.R1, First.C1) : null;

        public Comment AddComment(object Text = null)
        {
            var cell = Sheet.At(First.R1, First.C1);
            if (cell.Comment != null)
            {
                throw HostErrors.Fail("AddComment method of Range class failed");
            }
            cell.Comment = HostErrors.Given(Text) ? Convert.ToString(Text, CultureInfo.InvariantCulture) : "";
            Book.Dirty();
            return new CommentClass(Sheet, First.R1, First.C1);
        }

        public void ClearComments()
        {
            foreach (var a in AreaList)
            {
                foreach (var kv in Sheet.Existing(a).ToList())
                {
                    kv.Value.Comment = null;
                    Sheet.Tidy(kv.Key.R1, kv.Key.C1);
                }
            }
            Book.Dirty();
        }

        /// <summary>
        /// This stub only records the filter range and whether a criterion was given, and hides no
        /// rows. Operator, Criteria2 and VisibleDropDown are ignored, unlike Excel, which hides the
        /// rows that fail the criteria.
        /// </summary>
        public dynamic AutoFilter(object Field = null, object Criteria1 = null, XlAutoFilterOperator Operator = XlAutoFilterOperator.xlAnd, object Criteria2 = null, object VisibleDropDown = null)
        {
            if (!HostErrors.Given(Field))
            {
                Sheet.AutoFilterRect = Sheet.AutoFilterRect == null ? First : (Rect?)null;
                Sheet.FilterModeSet = false;
                return true;
            }
            Sheet.AutoFilterRect = Sheet.AutoFilterRect ?? First;
            Sheet.FilterModeSet = HostErrors.Given(Criteria1);
            return true;
        }

        #endregion
    }

    internal sealed class ClipboardData
    {
        public ClipboardData(RangeClass source, bool isCut) { Source = source; IsCut = isCut; }
        public RangeClass Source { get; }
        public bool IsCut { get; }
    }

    public sealed class AreasClass : Areas
    {
        private readonly RangeClass m_range;
        public AreasClass(RangeClass range) { m_range = range; }
        public int Count => m_range.AreaList.Count;

        public Range this[int Index]
        {
            get
            {
                if (Index < 1 || Index > Count) { throw HostErrors.Fail(); }
                return new RangeClass(m_range.Sheet, m_range.AreaList[Index - 1]);
            }
        }

        public IEnumerator GetEnumerator() => m_range.AreaList.Select(a => (Range)new RangeClass(m_range.Sheet, a)).GetEnumerator();
    }
}
