// Stand-in for the host (not the real Excel): styles with their font, interior (solid or gradient), borders,
// alignment and protection; range borders; list validation; comments; shapes; the window and its pane;
// tables and filters; WorksheetFunction.CountA; and the display text of a value under a number format.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>Excel keeps a colour as red + 256 * green + 65536 * blue; any higher byte is dropped.</summary>
    internal static class HostColor
    {
        internal static double Rgb(object value) => Convert.ToInt64(value) & 0xFFFFFF;
    }

    #region styles

    public class StyleClass : Style
    {
        internal readonly WorkbookClass Book;

        internal StyleClass(WorkbookClass book, string name, bool builtIn)
        {
            Book = book;
            Name = name;
            BuiltIn = builtIn;
            FontData = new FontClass(book);
            InteriorData = new InteriorClass(book);
            BorderSet = new BordersClass(book);
        }

        internal static StyleClass CreateNormal(WorkbookClass book) => new StyleClass(book, "Normal", true);

        internal bool IsNormal => string.Equals(Name, "Normal", StringComparison.OrdinalIgnoreCase);

        internal StyleClass CopyAs(string name)
        {
            var s = new StyleClass(Book, name, false);
            s.NumberFormat = NumberFormat; s.HAlign = HAlign; s.VAlign = VAlign; s.Wrap = Wrap; s.Shrink = Shrink; s.Indent = Indent;
            s.Orient = Orient; s.LockedValue = LockedValue; s.Hidden = Hidden;
            s.FontData.CopyFrom(FontData);
            s.InteriorData.CopyFrom(InteriorData);
            s.BorderSet.CopyFrom(BorderSet);
            return s;
        }

        internal readonly FontClass FontData;
        internal readonly InteriorClass InteriorData;
        internal readonly BordersClass BorderSet;
        internal int HAlign = (int)XlHAlign.xlHAlignGeneral;
        internal int VAlign = (int)XlVAlign.xlVAlignBottom;
        internal bool Wrap, Shrink, Hidden;
        internal int Indent;
        internal int Orient = (int)XlOrientation.xlHorizontal;
        internal bool LockedValue = true;
        internal bool IncludeAlignmentValue = true, IncludeBorderValue = true, IncludeFontValue = true, IncludeNumberValue = true, IncludePatternsValue = true, IncludeProtectionValue = true;

        public string Name { get; internal set; }
        public bool BuiltIn { get; internal set; }
        public Borders Borders => BorderSet;
        public Font Font => FontData;
        public Interior Interior => InteriorData;
        public string NumberFormat { get => numberFormat; set { numberFormat = value; Book.Dirty(); } }
        private string numberFormat = "General";
        public dynamic FormulaHidden { get => Hidden; set { Hidden = Convert.ToBoolean((object)value); Book.Dirty(); } }
        public dynamic HorizontalAlignment { get => (XlHAlign)HAlign; set { HAlign = Convert.ToInt32((object)value); Book.Dirty(); } }
        public dynamic VerticalAlignment { get => (XlVAlign)VAlign; set { VAlign = Convert.ToInt32((object)value); Book.Dirty(); } }
        public dynamic IncludeAlignment { get => IncludeAlignmentValue; set => IncludeAlignmentValue = Convert.ToBoolean((object)value); }
        public dynamic IncludeBorder { get => IncludeBorderValue; set => IncludeBorderValue = Convert.ToBoolean((object)value); }
        public dynamic IncludeFont { get => IncludeFontValue; set => IncludeFontValue = Convert.ToBoolean((object)value); }
        public dynamic IncludeNumber { get => IncludeNumberValue; set => IncludeNumberValue = Convert.ToBoolean((object)value); }
        public dynamic IncludePatterns { get => IncludePatternsValue; set => IncludePatternsValue = Convert.ToBoolean((object)value); }
        public dynamic IncludeProtection { get => IncludeProtectionValue; set => IncludeProtectionValue = Convert.ToBoolean((object)value); }
        public dynamic IndentLevel { get => Indent; set => Indent = Convert.ToInt32((object)value); }
        public dynamic Locked { get => LockedValue; set { LockedValue = Convert.ToBoolean((object)value); Book.Dirty(); } }
        public dynamic Orientation { get => Enum.IsDefined(typeof(XlOrientation), Orient) ? (object)(XlOrientation)Orient : Orient; set => Orient = Convert.ToInt32((object)value); }
        public dynamic ShrinkToFit { get => Shrink; set => Shrink = Convert.ToBoolean((object)value); }
        public dynamic WrapText { get => Wrap; set { Wrap = Convert.ToBoolean((object)value); Book.Dirty(); } }

        public void Delete()
        {
            if (BuiltIn)
            {
                throw HostErrors.Fail("Delete method of Style class failed");
            }
            Book.StyleList.Remove(this);
            foreach (var sheet in Book.SheetList)
            {
                foreach (var cell in sheet.Cells_.Values.Where(c => string.Equals(c.Style, Name, StringComparison.OrdinalIgnoreCase)))
                {
                    cell.Style = null;
                }
            }
            Book.Dirty();
        }

        public override string ToString() => Name;
    }

    public class FontClass : Font
    {
        private readonly WorkbookClass m_book;
        internal FontClass(WorkbookClass book) { m_book = book; }
        internal bool BoldV, ItalicV, StrikeV, SubV, SuperV, OutlineV, ShadowV;
        internal string NameV = "Calibri";
        internal double SizeV = 11, ColorV;
        internal int ColorIndexV = (int)XlColorIndex.xlColorIndexAutomatic, UnderlineV = (int)XlUnderlineStyle.xlUnderlineStyleNone;

        internal void CopyFrom(FontClass o)
        {
            BoldV = o.BoldV; ItalicV = o.ItalicV; StrikeV = o.StrikeV; SubV = o.SubV; SuperV = o.SuperV; OutlineV = o.OutlineV; ShadowV = o.ShadowV;
            NameV = o.NameV; SizeV = o.SizeV; ColorV = o.ColorV; ColorIndexV = o.ColorIndexV; UnderlineV = o.UnderlineV;
        }

        private void Dirty() => m_book?.Dirty();

        public dynamic Bold { get => BoldV; set { BoldV = Convert.ToBoolean((object)value); Dirty(); } }
        public dynamic Italic { get => ItalicV; set { ItalicV = Convert.ToBoolean((object)value); Dirty(); } }
        public dynamic Strikethrough { get => StrikeV; set { StrikeV = Convert.ToBoolean((object)value); Dirty(); } }
        public dynamic Subscript { get => SubV; set { SubV = Convert.ToBoolean((object)value); Dirty(); } }
        public dynamic Superscript { get => SuperV; set { SuperV = Convert.ToBoolean((object)value); Dirty(); } }
        public dynamic OutlineFont { get => OutlineV; set => OutlineV = Convert.ToBoolean((object)value); }
        public dynamic Shadow { get => ShadowV; set => ShadowV = Convert.ToBoolean((object)value); }
        public dynamic Name { get => NameV; set { NameV = Convert.ToString((object)value); Dirty(); } }
        public dynamic Size { get => SizeV; set { SizeV = Convert.ToDouble((object)value); Dirty(); } }
        /// <summary>
        /// ColorIndex becomes 1 after any colour is set in this stub, whatever the colour, while
        /// Excel reports the palette index that comes nearest to the new colour; the interior and
        /// border Color setters below do the same.
        /// </summary>
        public dynamic Color { get => ColorV; set { ColorV = HostColor.Rgb((object)value); ColorIndexV = 1; Dirty(); } }
        public dynamic ColorIndex { get => ColorIndexV; set { ColorIndexV = Convert.ToInt32((object)value); Dirty(); } }
        public dynamic Underline { get => (XlUnderlineStyle)UnderlineV; set { UnderlineV = Convert.ToInt32((object)value); Dirty(); } }
    }

    public class InteriorClass : Interior
    {
        private readonly WorkbookClass m_book;
        internal InteriorClass(WorkbookClass book) { m_book = book; }
        internal double ColorV = 16777215, PatternColorV;
        internal int ColorIndexV = (int)XlColorIndex.xlColorIndexNone, PatternV = (int)XlPattern.xlPatternNone, PatternColorIndexV = (int)XlColorIndex.xlColorIndexAutomatic;
        internal GradientClass GradientV;

        internal void CopyFrom(InteriorClass o)
        {
            ColorV = o.ColorV; PatternColorV = o.PatternColorV; ColorIndexV = o.ColorIndexV; PatternV = o.PatternV; PatternColorIndexV = o.PatternColorIndexV;
            GradientV = o.GradientV?.Clone();
        }

        public dynamic Color
        {
            get => ColorV;
            set
            {
                ColorV = HostColor.Rgb((object)value);
                ColorIndexV = 1;
                if (PatternV == (int)XlPattern.xlPatternNone) { PatternV = (int)XlPattern.xlPatternSolid; }
                m_book?.Dirty();
            }
        }

        public dynamic ColorIndex
        {
            get => ColorIndexV;
            set
            {
                ColorIndexV = Convert.ToInt32((object)value);
                if (ColorIndexV == (int)XlColorIndex.xlColorIndexNone) { PatternV = (int)XlPattern.xlPatternNone; ColorV = 16777215; GradientV = null; }
                m_book?.Dirty();
            }
        }

        public dynamic Pattern
        {
            get => (XlPattern)PatternV;
            set
            {
                PatternV = Convert.ToInt32((object)value);
                if (PatternV == (int)XlPattern.xlPatternLinearGradient || PatternV == (int)XlPattern.xlPatternRectangularGradient)
                {
                    bool linear = PatternV == (int)XlPattern.xlPatternLinearGradient;
                    if (GradientV == null || GradientV.Linear != linear)
                    {
                        GradientV = new GradientClass(linear);
                        GradientV.Stops.Add(new ColorStopClass { Position = 0, ColorV = 16777215 });
                        GradientV.Stops.Add(new ColorStopClass { Position = 1, ColorV = 0 });
                    }
                }
                else
                {
                    GradientV = null;
                }
                m_book?.Dirty();
            }
        }

        public dynamic PatternColor { get => PatternColorV; set { PatternColorV = HostColor.Rgb((object)value); m_book?.Dirty(); } }
        public dynamic PatternColorIndex { get => PatternColorIndexV; set { PatternColorIndexV = Convert.ToInt32((object)value); m_book?.Dirty(); } }
        public dynamic Gradient => GradientV;
    }

    public class GradientClass : LinearGradient, RectangularGradient, ColorStops
    {
        internal GradientClass(bool linear) { Linear = linear; }
        internal bool Linear { get; }
        internal readonly List<ColorStopClass> Stops = new List<ColorStopClass>();

        internal GradientClass Clone()
        {
            var g = (GradientClass)MemberwiseClone();
            typeof(GradientClass).GetField(nameof(Stops), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(g, Stops.Select(s => new ColorStopClass { Position = s.Position, ColorV = s.ColorV }).ToList());
            return g;
        }

        public ColorStops ColorStops => this;
        public double Degree { get; set; }
        public double RectangleBottom { get; set; }
        public double RectangleLeft { get; set; }
        public double RectangleRight { get; set; }
        public double RectangleTop { get; set; }
        public int Count => Stops.Count;
        public void Clear() => Stops.Clear();

        public ColorStop Add(double Position)
        {
            var stop = new ColorStopClass { Position = Position };
            Stops.Add(stop);
            Stops.Sort((a, b) => a.Position.CompareTo(b.Position));
            return stop;
        }

        public ColorStop this[object Index]
        {
            get
            {
                int i = Convert.ToInt32(Index, CultureInfo.InvariantCulture);
                if (i < 1 || i > Stops.Count) { throw HostErrors.NotFound(Index.ToString()); }
                return Stops[i - 1];
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => Stops.GetEnumerator();
    }

    public class ColorStopClass : ColorStop
    {
        internal double ColorV;
        public dynamic Color { get => ColorV; set => ColorV = HostColor.Rgb((object)value); }
        public double Position { get; set; }
    }

    internal sealed class BorderData
    {
        public int LineStyle = (int)XlLineStyle.xlLineStyleNone;
        public int Weight = (int)XlBorderWeight.xlThin;
        public double Color;
        public int ColorIndex = (int)XlColorIndex.xlColorIndexAutomatic;
        public BorderData Clone() => (BorderData)MemberwiseClone();
    }

    /// <summary>One border of a style (or of a range, through RangeBorderClass).</summary>
    public class BorderClass : Border
    {
        internal readonly BorderData Data;
        private readonly WorkbookClass m_book;
        internal BorderClass(BorderData data, WorkbookClass book) { Data = data; m_book = book; }
        public dynamic Color { get => Data.Color; set { Data.Color = HostColor.Rgb((object)value); Data.ColorIndex = 1; m_book?.Dirty(); } }
        public dynamic ColorIndex { get => Data.ColorIndex; set { Data.ColorIndex = Convert.ToInt32((object)value); m_book?.Dirty(); } }
        public dynamic LineStyle { get => (XlLineStyle)Data.LineStyle; set { Data.LineStyle = Convert.ToInt32((object)value); m_book?.Dirty(); } }
        public dynamic Weight { get => (XlBorderWeight)Data.Weight; set { Data.Weight = Convert.ToInt32((object)value); if (Data.LineStyle == (int)XlLineStyle.xlLineStyleNone) { Data.LineStyle = (int)XlLineStyle.xlContinuous; } m_book?.Dirty(); } }
    }

    /// <summary>The borders of a style: left, top, bottom, right and the two diagonals.</summary>
    public class BordersClass : Borders
    {
        private readonly WorkbookClass m_book;
        internal readonly BorderData[] Data = Enumerable.Range(0, 6).Select(i => new BorderData()).ToArray();
        internal BordersClass(WorkbookClass book) { m_book = book; }
        internal void CopyFrom(BordersClass o) { for (int i = 0; i < 6; i++) { Data[i] = o.Data[i].Clone(); } }
        internal static int Slot(XlBordersIndex index) => index >= XlBordersIndex.xlDiagonalDown && index <= XlBordersIndex.xlEdgeRight ? (int)index - 5 : -1;

        public Border this[XlBordersIndex Index] => new BorderClass(Slot(Index) >= 0 ? Data[Slot(Index)] : new BorderData(), m_book);
        public dynamic Color { get => Data[2].Color; set { foreach (var d in Data.Skip(2)) { d.Color = HostColor.Rgb((object)value); } m_book?.Dirty(); } }
        public dynamic LineStyle { get => (XlLineStyle)Data[2].LineStyle; set { foreach (var d in Data.Skip(2)) { d.LineStyle = Convert.ToInt32((object)value); } m_book?.Dirty(); } }
        public dynamic Weight { get => (XlBorderWeight)Data[2].Weight; set { foreach (var d in Data.Skip(2)) { d.Weight = Convert.ToInt32((object)value); } m_book?.Dirty(); } }
        IEnumerator IEnumerable.GetEnumerator() => Data.Select(d => new BorderClass(d, m_book)).GetEnumerator();
    }

    /// <summary>The borders of a range: setting an edge sets it on the cells along that edge.</summary>
    public sealed class RangeBordersClass : Borders
    {
        private readonly RangeClass m_range;
        public RangeBordersClass(RangeClass range) { m_range = range; }
        public Border this[XlBordersIndex Index] => new RangeBorderClass(m_range, new[] { Index });
        private RangeBorderClass All => new RangeBorderClass(m_range, new[] { XlBordersIndex.xlEdgeLeft, XlBordersIndex.xlEdgeTop, XlBordersIndex.xlEdgeBottom, XlBordersIndex.xlEdgeRight, XlBordersIndex.xlInsideHorizontal, XlBordersIndex.xlInsideVertical });
        public dynamic Color { get => All.Color; set => All.Color = value; }
        public dynamic LineStyle { get => All.LineStyle; set => All.LineStyle = value; }
        public dynamic Weight { get => All.Weight; set => All.Weight = value; }
        IEnumerator IEnumerable.GetEnumerator() => new[] { XlBordersIndex.xlEdgeLeft, XlBordersIndex.xlEdgeTop, XlBordersIndex.xlEdgeBottom, XlBordersIndex.xlEdgeRight }.Select(i => this[i]).GetEnumerator();
    }

    public sealed class RangeBorderClass : Border
    {
        private readonly RangeClass m_range;
        private readonly XlBordersIndex[] m_edges;
        public RangeBorderClass(RangeClass range, XlBordersIndex[] edges) { m_range = range; m_edges = edges; }

        private IEnumerable<(int r, int c, int slot)> Targets()
        {
            foreach (var a in m_range.AreaList)
            {
                // Any area over 1,000,000 cells gets skipped here, so setting a border on whole
                // columns or rows changes nothing and reading one gives a default border, whereas
                // Excel applies the border to every cell of such a range.
                if (a.Count > 1000000) { continue; }
                foreach (var e in m_edges)
                {
                    switch (e)
                    {
                        case XlBordersIndex.xlEdgeLeft: for (int r = a.R1; r <= a.R2; r++) { yield return (r, a.C1, 2); } break;
                        case XlBordersIndex.xlEdgeRight: for (int r = a.R1; r <= a.R2; r++) { yield return (r, a.C2, 5); } break;
                        case XlBordersIndex.xlEdgeTop: for (int c = a.C1; c <= a.C2; c++) { yield return (a.R1, c, 3); } break;
                        case XlBordersIndex.xlEdgeBottom: for (int c = a.C1; c <= a.C2; c++) { yield return (a.R2, c, 4); } break;
                        case XlBordersIndex.xlInsideVertical: for (int r = a.R1; r <= a.R2; r++) { for (int c = a.C1 + 1; c <= a.C2; c++) { yield return (r, c, 2); } } break;
                        case XlBordersIndex.xlInsideHorizontal: for (int r = a.R1 + 1; r <= a.R2; r++) { for (int c = a.C1; c <= a.C2; c++) { yield return (r, c, 3); } } break;
                        default: for (int r = a.R1; r <= a.R2; r++) { for (int c = a.C1; c <= a.C2; c++) { yield return (r, c, (int)e - 5); } } break;
                    }
                }
            }
        }

        private BorderData Read()
        {
            // Reading takes the border of the first target cell only, so a range whose cells
            // differ still reports one value here, where Excel returns null for a property that is
            // mixed across the range.
            var t = Targets().FirstOrDefault();
            if (t.r == 0) { return new BorderData(); }
            var cell = m_range.Sheet.Peek(t.r, t.c);
            return cell?.Borders?[t.slot] ?? m_range.Sheet.EffectiveStyle(t.r, t.c).BorderSet.Data[t.slot];
        }

        private void Write(Action<BorderData> set)
        {
            foreach (var (r, c, slot) in Targets().ToList())
            {
                var cell = m_range.Sheet.At(r, c);
                if (cell.Borders == null)
                {
                    var style = m_range.Sheet.EffectiveStyle(r, c).BorderSet;
                    cell.Borders = style.Data.Select(d => d.Clone()).ToArray();
                }
                set(cell.Borders[slot]);
            }
            m_range.Sheet.Book.Dirty();
        }

        public dynamic Color { get => Read().Color; set { double v = HostColor.Rgb((object)value); Write(d => { d.Color = v; d.ColorIndex = 1; }); } }
        public dynamic ColorIndex { get => Read().ColorIndex; set { int v = Convert.ToInt32((object)value); Write(d => d.ColorIndex = v); } }
        public dynamic LineStyle { get => (XlLineStyle)Read().LineStyle; set { int v = Convert.ToInt32((object)value); Write(d => d.LineStyle = v); } }
        public dynamic Weight
        {
            get => (XlBorderWeight)Read().Weight;
            set
            {
                int v = Convert.ToInt32((object)value);
                Write(d => { d.Weight = v; if (d.LineStyle == (int)XlLineStyle.xlLineStyleNone) { d.LineStyle = (int)XlLineStyle.xlContinuous; } });
            }
        }
    }

    #endregion

    #region validation and comments

    public sealed class ValidationClass : Validation
    {
        private readonly RangeClass m_range;
        public ValidationClass(RangeClass range) { m_range = range; }
        private WorksheetClass Sheet => m_range.Sheet;

        private ValidationData First => Sheet.Peek(m_range.First.R1, m_range.First.C1)?.Validation ?? throw HostErrors.Fail("Application-defined or object-defined error");

        public void Add(XlDVType Type, object AlertStyle = null, object Operator = null, object Formula1 = null, object Formula2 = null)
        {
            foreach (var a in m_range.AreaList)
            {
                if (Sheet.Existing(a).Any(kv => kv.Value.Validation != null))
                {
                    throw HostErrors.Fail("Add method of Validation class failed");
                }
            }
            if (Type == XlDVType.xlValidateList && !HostErrors.Given(Formula1))
            {
                throw HostErrors.Fail("Add method of Validation class failed");
            }
            var data = new ValidationData
            {
                Type = Type,
                AlertStyle = HostErrors.Given(AlertStyle) ? (XlDVAlertStyle)Convert.ToInt32(AlertStyle) : XlDVAlertStyle.xlValidAlertStop,
                Operator = HostErrors.Given(Operator) ? Convert.ToInt32(Operator) : (int)XlFormatConditionOperator.xlBetween,
                Formula1 = HostErrors.Given(Formula1) ? Convert.ToString(Formula1, CultureInfo.InvariantCulture) : null,
                Formula2 = HostErrors.Given(Formula2) ? Convert.ToString(Formula2, CultureInfo.InvariantCulture) : null,
            };
            foreach (var a in m_range.AreaList)
            {
                // Excel accepts validation on whole columns, but here any area over 1,000,000
                // cells makes Add throw; the cells of areas handled before that one already hold
                // the new validation by then.
                if (a.Count > 1000000) { throw HostErrors.Fail("Add method of Validation class failed"); }
                for (int r = a.R1; r <= a.R2; r++)
                {
                    for (int c = a.C1; c <= a.C2; c++) { Sheet.At(r, c).Validation = data.Clone(); }
                }
            }
            Sheet.Book.Dirty();
        }

        public void Delete()
        {
            foreach (var a in m_range.AreaList)
            {
                foreach (var kv in Sheet.Existing(a).ToList())
                {
                    kv.Value.Validation = null;
                    Sheet.Tidy(kv.Key.R1, kv.Key.C1);
                }
            }
            Sheet.Book.Dirty();
        }

        public string Formula1 => First.Formula1;
        public int Type => (int)First.Type;

        public bool IgnoreBlank
        {
            get => First.IgnoreBlank;
            set
            {
                foreach (var a in m_range.AreaList)
                {
                    foreach (var kv in Sheet.Existing(a).Where(kv => kv.Value.Validation != null)) { kv.Value.Validation.IgnoreBlank = value; }
                }
            }
        }

        /// <summary>The entries a list validation allows: the cells its source refers to, or its comma list.</summary>
        internal static List<string> ListItems(WorksheetClass sheet, ValidationData data)
        {
            string f = data.Formula1 ?? "";
            if (f.StartsWith("="))
            {
                var source = sheet.Book.ResolveReference(f, sheet);
                if (source != null)
                {
                    return source.AreaList.SelectMany(a => source.Sheet.ValuesIn(a, true)).Where(v => v != null).Select(FormulaEvaluator.ToText).ToList();
                }
                var v = FormulaEvaluator.EvaluateValue(sheet.Book, sheet, f);
                return FormulaEvaluator.ToText(v).Split(',').Select(s => s.Trim()).ToList();
            }
            return f.Split(new[] { CultureInfo.CurrentCulture.TextInfo.ListSeparator, "," }, StringSplitOptions.None).Select(s => s.Trim()).ToList();
        }
    }

    public sealed class CommentClass : Comment
    {
        private readonly WorksheetClass m_sheet;
        private readonly int m_row, m_col;
        public CommentClass(WorksheetClass sheet, int row, int col) { m_sheet = sheet; m_row = row; m_col = col; }

        /// <summary>
        /// A new shape is built on each call with a fixed size, so changes made to its Width,
        /// Height, fill or text frame are lost at the next read, unlike Excel, where the comment's
        /// shape keeps them.
        /// </summary>
        public Shape Shape => new ShapeClass(m_sheet, "Comment " + A1.ColumnName(m_col) + m_row) { Row = m_row, Col = m_col, Width = 108, Height = 59.25f };

        public string Text(object Text = null, object Start = null, object Overwrite = null)
        {
            var cell = m_sheet.At(m_row, m_col);
            if (HostErrors.Given(Text))
            {
                string t = Convert.ToString(Text, CultureInfo.InvariantCulture);
                if (HostErrors.Given(Start))
                {
                    int start = Math.Max(1, Convert.ToInt32(Start)) - 1;
                    string old = cell.Comment ?? "";
                    start = Math.Min(start, old.Length);
                    cell.Comment = HostErrors.Flag(Overwrite, false) ? old.Substring(0, start) + t : old.Insert(start, t);
                }
                else
                {
                    cell.Comment = t;
                }
                m_sheet.Book.Dirty();
            }
            return cell.Comment ?? "";
        }

        public void Delete()
        {
            var cell = m_sheet.Peek(m_row, m_col);
            if (cell != null)
            {
                cell.Comment = null;
                m_sheet.Tidy(m_row, m_col);
                m_sheet.Book.Dirty();
            }
        }
    }

    #endregion

    #region shapes

    public sealed class ShapesClass : Shapes
    {
        private readonly WorksheetClass m_sheet;
        public ShapesClass(WorksheetClass sheet) { m_sheet = sheet; }
        public int Count => m_sheet.ShapeList.Count;

        public Shape AddPicture(string Filename, MsoTriState LinkToFile, MsoTriState SaveWithDocument, float Left, float Top, float Width = -1, float Height = -1)
        {
            int n = m_sheet.ShapeList.Count + 1;
            while (m_sheet.ShapeList.Any(s => s.Name == "Picture " + n)) { n++; }
            int row = 1, col = 1;
            while (m_sheet.TopOf(row + 1) <= Top) { row++; }
            while (m_sheet.LeftOf(col + 1) <= Left) { col++; }
            // The file is never opened, so a Width or Height of -1 gives 100 points here, where
            // Excel keeps the picture's own size; the anchor cell is the last row and column whose
            // top and left edges are not past Top and Left.
            var shape = new ShapeClass(m_sheet, "Picture " + n) { Source = Filename, Row = row, Col = col, Width = Width < 0 ? 100 : Width, Height = Height < 0 ? 100 : Height };
            m_sheet.ShapeList.Add(shape);
            m_sheet.Book.Dirty();
            return shape;
        }

        public Shape Item(object Index)
        {
            if (Index is string name)
            {
                return m_sheet.ShapeList.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)) ?? throw HostErrors.Fail("The item with the specified name wasn't found.");
            }
            int i = Convert.ToInt32(Index);
            if (i < 1 || i > m_sheet.ShapeList.Count) { throw HostErrors.Fail("The index into the specified collection is out of bounds."); }
            return m_sheet.ShapeList[i - 1];
        }

        IEnumerator IEnumerable.GetEnumerator() => m_sheet.ShapeList.ToList().GetEnumerator();
    }

    public class ShapeClass : Shape, TextFrame, Characters, ShadowFormat
    {
        private readonly WorksheetClass m_sheet;
        internal ShapeClass(WorksheetClass sheet, string name) { m_sheet = sheet; Name = name; }
        internal string Source { get; set; }
        internal int Row { get; set; } = 1;
        internal int Col { get; set; } = 1;

        public string AlternativeText { get; set; }
        public string Name { get; set; }
        public float Height { get; set; }
        public float Width { get; set; }
        public FillFormat Fill { get; } = new FillFormatClass();
        public LineFormat Line { get; } = new LineFormatClass();
        public ShadowFormat Shadow => this;
        public TextFrame TextFrame => this;

        public void Delete()
        {
            m_sheet.ShapeList.Remove(this);
            m_sheet.Book?.Dirty();
        }

        // text frame, fill, line, shadow: kept, not drawn
        public bool AutoMargins { get; set; }
        public bool AutoSize { get; set; }
        public float MarginBottom { get; set; }
        public float MarginLeft { get; set; }
        public float MarginRight { get; set; }
        public float MarginTop { get; set; }
        /// <summary>
        /// Start and Length are ignored, and the whole shape is returned, so any font change
        /// applies to all of its text rather than only to the span that Excel would select.
        /// </summary>
        public Characters Characters(object Start = null, object Length = null) => this;
        public Font Font { get; } = new FontClass(null);
        public float Transparency { get; set; }
    }

    public sealed class FillFormatClass : FillFormat
    {
        public ColorFormat BackColor { get; } = new ColorFormatClass();
        public ColorFormat ForeColor { get; } = new ColorFormatClass();
        public MsoGradientStyle? GradientStyle { get; private set; }
        /// <summary>
        /// Variant is ignored and only the style is kept, and the fore and back colours play no
        /// part in it.
        /// </summary>
        public void TwoColorGradient(MsoGradientStyle Style, int Variant) => GradientStyle = Style;
        public MsoTriState Visible { get; set; } = MsoTriState.msoTrue;
    }

    public sealed class LineFormatClass : LineFormat
    {
        public ColorFormat BackColor { get; } = new ColorFormatClass();
        public ColorFormat ForeColor { get; } = new ColorFormatClass();
    }

    public sealed class ColorFormatClass : ColorFormat
    {
        public int RGB { get; set; }
        public int SchemeColor { get; set; }
    }

    #endregion

    #region window

    /// <summary>The one window of the application: inert geometry, a visible range that follows Goto.</summary>
    public sealed class WindowClass : Window, Pane
    {
        private readonly ApplicationClass m_app;
        private int m_scrollRow = 1, m_scrollCol = 1;
        public WindowClass(ApplicationClass app) { m_app = app; }

        internal void ScrollTo(int row, int col) { m_scrollRow = row; m_scrollCol = col; }

        public Pane ActivePane => this;
        public Panes Panes => new PanesClass(this);
        public bool DisplayHeadings { get; set; } = true;
        public bool FreezePanes { get; set; }
        public bool Split { get; set; }
        public XlWindowView View { get; set; } = XlWindowView.xlNormalView;
        /// <summary>
        /// Excel rejects a zoom outside 10 to 400 (or False to fit the selection), but this stub
        /// stores any value as given, and the pixel conversions below then scale by it.
        /// </summary>
        public dynamic Zoom { get; set; } = 100.0;
        public int Index => 1;

        public Range VisibleRange
        {
            get
            {
                var sheet = m_app.ActiveSheetObject;
                // The visible range is always 30 rows by 15 columns from the scroll position, cut
                // at the sheet's last row and column; Excel's depends on window size, row heights,
                // column widths and zoom.
                return sheet == null ? null : new RangeClass(sheet, new Rect(m_scrollRow, m_scrollCol, Math.Min(m_scrollRow + 29, Rect.MaxRow), Math.Min(m_scrollCol + 14, Rect.MaxCol)));
            }
        }

        /// <summary>
        /// Points turn into pixels at a fixed 96 per inch times zoom, with no window offset,
        /// whereas Excel returns screen coordinates that depend on where the window sits and the
        /// display's resolution. For example, 72 points at zoom 100 gives 96 pixels.
        /// </summary>
        public int PointsToScreenPixelsX(int Points) => (int)Math.Round(Points * 96.0 / 72.0 * Convert.ToDouble((object)Zoom) / 100.0);
        public int PointsToScreenPixelsY(int Points) => (int)Math.Round(Points * 96.0 / 72.0 * Convert.ToDouble((object)Zoom) / 100.0);

        internal bool HasWorkbook => m_app.ActiveWorkbookObject != null;
    }

    /// <summary>The application's windows: one while a workbook is open.</summary>
    public sealed class WindowsClass : Windows
    {
        private readonly WindowClass m_window;
        internal WindowsClass(WindowClass window) { m_window = window; }
        public int Count => m_window.HasWorkbook ? 1 : 0;
        public Window this[object Index] => m_window.HasWorkbook && Convert.ToInt32(Index) == 1 ? m_window : throw HostErrors.NotFound(Convert.ToString(Index));
        public IEnumerator GetEnumerator() => (m_window.HasWorkbook ? new Window[] { m_window } : new Window[0]).GetEnumerator();
    }

    public sealed class PanesClass : Panes
    {
        private readonly WindowClass m_window;
        internal PanesClass(WindowClass window) { m_window = window; }
        /// <summary>
        /// Split and FreezePanes are kept only as flags, so there is always one pane here, while
        /// Excel has two or four once the window is split or frozen.
        /// </summary>
        public int Count => 1;
        public Pane this[int Index] => Index == 1 ? m_window : throw HostErrors.NotFound(Index.ToString());
    }

    #endregion

    #region tables, filters, functions

    /// <summary>The stand-in creates no tables: the sheet's ListObjects is always empty.</summary>
    public sealed class ListObjectsClass : ListObjects
    {
        public int Count => 0;
        public ListObject this[object Index] => throw HostErrors.NotFound(Convert.ToString(Index));
        public IEnumerator GetEnumerator() => new ListObject[0].GetEnumerator();
    }

    public sealed class AutoFilterClass : AutoFilter
    {
        private readonly WorksheetClass m_sheet;
        public AutoFilterClass(WorksheetClass sheet) { m_sheet = sheet; }
        public bool FilterMode => m_sheet.FilterModeSet;
        public Range Range => m_sheet.AutoFilterRect is Rect r ? new RangeClass(m_sheet, r) : null;
        public void ShowAllData() => m_sheet.ShowAllData();
    }

    public sealed class WorksheetFunctionClass : WorksheetFunction
    {
        public double CountA(object Arg1, object Arg2 = null, object Arg3 = null, object Arg4 = null, object Arg5 = null, object Arg6 = null, object Arg7 = null, object Arg8 = null, object Arg9 = null, object Arg10 = null, object Arg11 = null, object Arg12 = null, object Arg13 = null, object Arg14 = null, object Arg15 = null, object Arg16 = null, object Arg17 = null, object Arg18 = null, object Arg19 = null, object Arg20 = null, object Arg21 = null, object Arg22 = null, object Arg23 = null, object Arg24 = null, object Arg25 = null, object Arg26 = null, object Arg27 = null, object Arg28 = null, object Arg29 = null, object Arg30 = null)
        {
            double n = 0;
            foreach (var arg in new[] { Arg1, Arg2, Arg3, Arg4, Arg5, Arg6, Arg7, Arg8, Arg9, Arg10, Arg11, Arg12, Arg13, Arg14, Arg15, Arg16, Arg17, Arg18, Arg19, Arg20, Arg21, Arg22, Arg23, Arg24, Arg25, Arg26, Arg27, Arg28, Arg29, Arg30 })
            {
                if (arg is RangeClass r)
                {
                    n += r.AreaList.Sum(a => r.Sheet.Existing(a).Count(kv => kv.Value.HasContent));
                }
                else if (HostErrors.Given(arg))
                {
                    n++;
                }
            }
            return n;
        }
    }

    #endregion

    /// <summary>The text Excel shows for a value under a number format (the common formats only).</summary>
    internal static class CellFormat
    {
        public static string Text(object value, string format)
        {
            switch (value)
            {
                case null: return "";
                case string s: return s;
                case bool b: return b ? "TRUE" : "FALSE";
                case XlErr e: return e.Text;
            }
            double d = FormulaEvaluator.ToNumber(value);
            if (string.IsNullOrEmpty(format) || string.Equals(format, "General", StringComparison.OrdinalIgnoreCase) || format == "@")
            {
                return General(d);
            }
            string section = SplitSections(format, d, out bool negativeSection);
            if (negativeSection) { d = Math.Abs(d); }
            section = Regex.Replace(section, @"\[[^\]]*\]", "");
            if (Regex.IsMatch(section, "[yYdDhHsS]") || Regex.IsMatch(section, "^[mM]+$"))
            {
                try
                {
                    return DateTime.FromOADate(d).ToString(DateFormat(section), CultureInfo.CurrentCulture);
                }
                catch (ArgumentException)
                {
                    return new string('#', 8);
                }
            }
            try
            {
                return d.ToString(section.Replace("\\", "\\\\").Replace("_)", " ").Replace("_(", " ").Replace("*", ""), CultureInfo.CurrentCulture);
            }
            catch (FormatException)
            {
                return General(d);
            }
        }

        private static string General(double d)
        {
            if (d == Math.Floor(d) && Math.Abs(d) < 1e11)
            {
                return d.ToString("0", CultureInfo.CurrentCulture);
            }
            return d.ToString("G10", CultureInfo.CurrentCulture);
        }

        private static string SplitSections(string format, double d, out bool negative)
        {
            var parts = format.Split(';');
            negative = false;
            if (d < 0 && parts.Length > 1) { negative = true; return parts[1]; }
            if (d == 0 && parts.Length > 2) { return parts[2]; }
            return parts[0];
        }

        private static string DateFormat(string f)
        {
            var sb = new StringBuilder();
            bool ampm = Regex.IsMatch(f, "AM/PM|A/P", RegexOptions.IgnoreCase);
            for (int i = 0; i < f.Length; i++)
            {
                char ch = f[i];
                int run = 1;
                while (i + run < f.Length && char.ToLowerInvariant(f[i + run]) == char.ToLowerInvariant(ch)) { run++; }
                string token = f.Substring(i, run);
                switch (char.ToLowerInvariant(ch))
                {
                    case 'y': sb.Append(run <= 2 ? "yy" : "yyyy"); break;
                    case 'd': sb.Append(run >= 4 ? "dddd" : run == 3 ? "ddd" : run == 2 ? "dd" : "%d".Substring(run == 1 && f.Length == 1 ? 0 : 1)); break;
                    case 'h': sb.Append(ampm ? (run >= 2 ? "hh" : "h") : (run >= 2 ? "HH" : "H")); break;
                    case 's': sb.Append(run >= 2 ? "ss" : "s"); break;
                    case 'm':
                    {
                        string before = sb.ToString().TrimEnd(' ', ':');
                        bool minutes = before.EndsWith("H") || before.EndsWith("h") || f.Substring(i + run).TrimStart(' ', ':').StartsWith("s", StringComparison.OrdinalIgnoreCase);
                        sb.Append(minutes ? (run >= 2 ? "mm" : "m") : run >= 4 ? "MMMM" : run == 3 ? "MMM" : run == 2 ? "MM" : "M");
                        break;
                    }
                    case 'a':
                        if (f.Substring(i).StartsWith("AM/PM", StringComparison.OrdinalIgnoreCase)) { sb.Append("tt"); i += 4; continue; }
                        sb.Append(token);
                        break;
                    case '"':
                    {
                        int end = f.IndexOf('"', i + 1);
                        end = end < 0 ? f.Length - 1 : end;
                        sb.Append('\'').Append(f, i + 1, end - i - 1).Append('\'');
                        i = end;
                        continue;
                    }
                    case '\\': if (i + 1 < f.Length) { sb.Append('\\').Append(f[i + 1]); i++; } continue;
                    default: sb.Append(token.Replace("/", "\\/")); break;
                }
                i += run - 1;
            }
            return sb.ToString();
        }
    }
}
