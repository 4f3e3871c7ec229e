// Stand-in for the host (not the real Excel): the stand-in's own workbook file, plain XML. It holds the
// sheets (name, code name, visibility, protection, cells with values, formulas, formats, validation and
// comments, row heights, column widths, merged areas, pictures), the names, the styles and the custom
// document properties. Whatever the file's extension (.xlsx, .xlsm), its content is this XML. As in Excel, a
// sheet protected with UserInterfaceOnly comes back protected for code too.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    internal static class WorkbookFile
    {
        private const string FormatName = "host-stand-in-workbook";
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        #region save

        public static void Save(WorkbookClass book, string path)
        {
            // No VBA project is written with the workbook, so a file saved under an .xlsm name
            // comes back without macros, unlike Excel, which keeps them in a macro-enabled
            // workbook.
            var root = new XElement("workbook",
                new XAttribute("format", FormatName),
                new XAttribute("version", 1),
                Attr("activeSheet", book.ActiveSheetObject?.Name),
                Attr("protectStructure", book.ProtectStructure ? "true" : null),
                Attr("structurePassword", book.StructurePassword),
                Attr("final", book.Final ? "true" : null),
                new XElement("properties", book.Properties.Items.Select(p =>
                    new XElement("property", new XAttribute("name", p.Name), new XAttribute("type", (int)p.Type), Value((object)p.Value)))),
                new XElement("styles", book.StyleList.Select(SaveStyle)),
                new XElement("names", book.NameList.Select(n =>
                    new XElement("name", new XAttribute("name", n.NameText), new XAttribute("refersTo", n.RefersToText ?? ""), new XAttribute("visible", n.Visible)))),
                new XElement("sheets", book.SheetList.Select(SaveSheet)));
            var dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir))
            {
                Directory.CreateDirectory(dir);
            }
            string temp = path + ".tmp";
            new XDocument(root).Save(temp);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            File.Move(temp, path);
        }

        private static XAttribute Attr(string name, object value) => value == null ? null : new XAttribute(name, Convert.ToString(value, Inv));

        private static XElement Value(object v)
        {
            var e = new XElement("value");
            switch (v)
            {
                case null: break;
                case bool b: e.SetAttributeValue("t", "b"); e.Value = b ? "1" : "0"; break;
                case DateTime dt: e.SetAttributeValue("t", "d"); e.Value = dt.ToString("o", Inv); break;
                case string s: e.SetAttributeValue("t", "s"); e.Value = s; break;
                case XlErr err: e.SetAttributeValue("t", "e"); e.Value = err.Text; break;
                default:
                    if (v is IConvertible)
                    {
                        e.SetAttributeValue("t", "n");
                        e.Value = Convert.ToDouble(v, Inv).ToString("R", Inv);
                    }
                    else
                    {
                        e.SetAttributeValue("t", "s");
                        e.Value = Convert.ToString(v, Inv);
                    }
                    break;
            }
            return e;
        }

        private static object ReadValue(XElement e)
        {
            if (e == null)
            {
                return null;
            }
            switch ((string)e.Attribute("t"))
            {
                case "b": return e.Value == "1";
                case "d": return DateTime.Parse(e.Value, Inv, DateTimeStyles.RoundtripKind);
                case "s": return e.Value;
                case "e": return XlErr.Parse(e.Value) ?? XlErr.Value;
                case "n": return double.Parse(e.Value, Inv);
                default: return null;
            }
        }

        private static XElement SaveStyle(StyleClass s)
        {
            return new XElement("style",
                new XAttribute("name", s.Name), new XAttribute("builtIn", s.BuiltIn), new XAttribute("numberFormat", s.NumberFormat ?? "General"),
                new XAttribute("hAlign", s.HAlign), new XAttribute("vAlign", s.VAlign), new XAttribute("wrap", s.Wrap), new XAttribute("shrink", s.Shrink),
                new XAttribute("indent", s.Indent), new XAttribute("orientation", s.Orient), new XAttribute("locked", s.LockedValue), new XAttribute("formulaHidden", s.Hidden),
                new XAttribute("includeAlignment", s.IncludeAlignmentValue), new XAttribute("includeBorder", s.IncludeBorderValue), new XAttribute("includeFont", s.IncludeFontValue),
                new XAttribute("includeNumber", s.IncludeNumberValue), new XAttribute("includePatterns", s.IncludePatternsValue), new XAttribute("includeProtection", s.IncludeProtectionValue),
                SaveFont(s.FontData), SaveInterior(s.InteriorData),
                s.BorderSet.Data.Select((d, i) => SaveBorder(d, i)));
        }

        private static XElement SaveFont(FontClass f) => new XElement("font",
            new XAttribute("name", f.NameV ?? ""), new XAttribute("size", f.SizeV.ToString("R", Inv)), new XAttribute("bold", f.BoldV), new XAttribute("italic", f.ItalicV),
            new XAttribute("strike", f.StrikeV), new XAttribute("sub", f.SubV), new XAttribute("super", f.SuperV), new XAttribute("outline", f.OutlineV), new XAttribute("shadow", f.ShadowV),
            new XAttribute("color", f.ColorV.ToString("R", Inv)), new XAttribute("colorIndex", f.ColorIndexV), new XAttribute("underline", f.UnderlineV));

        private static XElement SaveInterior(InteriorClass i) => new XElement("interior",
            new XAttribute("color", i.ColorV.ToString("R", Inv)), new XAttribute("colorIndex", i.ColorIndexV), new XAttribute("pattern", i.PatternV),
            new XAttribute("patternColor", i.PatternColorV.ToString("R", Inv)), new XAttribute("patternColorIndex", i.PatternColorIndexV),
            i.GradientV == null ? null : new XElement("gradient", new XAttribute("linear", i.GradientV.Linear), new XAttribute("degree", i.GradientV.Degree.ToString("R", Inv)),
                new XAttribute("top", i.GradientV.RectangleTop.ToString("R", Inv)), new XAttribute("left", i.GradientV.RectangleLeft.ToString("R", Inv)),
                new XAttribute("bottom", i.GradientV.RectangleBottom.ToString("R", Inv)), new XAttribute("right", i.GradientV.RectangleRight.ToString("R", Inv)),
                i.GradientV.Stops.Select(s => new XElement("stop", new XAttribute("position", s.Position.ToString("R", Inv)), new XAttribute("color", s.ColorV.ToString("R", Inv))))));

        private static XElement SaveBorder(BorderData d, int slot) => d == null ? null : new XElement("border", new XAttribute("slot", slot),
            new XAttribute("lineStyle", d.LineStyle), new XAttribute("weight", d.Weight), new XAttribute("color", d.Color.ToString("R", Inv)), new XAttribute("colorIndex", d.ColorIndex));

        /// <summary>
        /// For a cell, row, column or sheet default, this writes only the number format, style,
        /// locked, formula hidden, wrap, horizontal alignment, comment, borders and validation.
        /// Other per-cell formatting that Excel keeps in the file, such as a cell's own font, fill
        /// or vertical alignment, is not written here, so it is gone after reopening.
        /// </summary>
        private static XElement SaveCellFormat(string tag, Cell c, params object[] extra)
        {
            var e = new XElement(tag, extra,
                Attr("numberFormat", c.NumberFormat), Attr("style", c.Style), Attr("locked", c.Locked), Attr("formulaHidden", c.FormulaHidden),
                Attr("wrap", c.WrapText), Attr("hAlign", c.HAlign), Attr("comment", c.Comment));
            if (c.Borders != null)
            {
                e.Add(c.Borders.Select((d, i) => SaveBorder(d, i)));
            }
            if (c.Validation != null)
            {
                var v = c.Validation;
                e.Add(new XElement("validation", new XAttribute("type", (int)v.Type), new XAttribute("alert", (int)v.AlertStyle), new XAttribute("operator", v.Operator),
                    Attr("formula1", v.Formula1), Attr("formula2", v.Formula2), new XAttribute("ignoreBlank", v.IgnoreBlank), new XAttribute("dropdown", v.InCellDropdown)));
            }
            return e;
        }

        private static XElement SaveSheet(WorksheetClass s)
        {
            var e = new XElement("sheet",
                new XAttribute("name", s.Name), new XAttribute("codeName", s.CodeName ?? ""), new XAttribute("visible", (int)s.Visible),
                Attr("protected", s.ProtectContents ? "true" : null), Attr("password", s.ProtectPassword),
                Attr("allow", s.ProtectContents ? string.Join(",", new[] { s.AllowInsertingRows, s.AllowInsertingColumns, s.AllowDeletingRows, s.AllowDeletingColumns }.Select(b => b ? "1" : "0")) : null),
                new XAttribute("enableSelection", (int)s.EnableSelection),
                new XAttribute("activeCell", A1.ColumnName(s.ActiveCol) + s.ActiveRow),
                new XAttribute("selection", string.Join(",", s.Selection.Select(r => A1.Format(r, false, false)))),
                Attr("autoFilter", s.AutoFilterRect is Rect af ? A1.Format(af, false, false) : null),
                Attr("filterMode", s.FilterModeSet ? "true" : null));
            e.Add(s.RowHeights.Keys.Union(s.HiddenRows).OrderBy(r => r).Select(r => new XElement("row", new XAttribute("r", r),
                s.RowHeights.TryGetValue(r, out var h) ? new XAttribute("height", h.ToString("R", Inv)) : null, s.HiddenRows.Contains(r) ? new XAttribute("hidden", true) : null)));
            e.Add(s.ColWidths.Keys.Union(s.HiddenCols).OrderBy(c => c).Select(c => new XElement("col", new XAttribute("c", c),
                s.ColWidths.TryGetValue(c, out var w) ? new XAttribute("width", w.ToString("R", Inv)) : null, s.HiddenCols.Contains(c) ? new XAttribute("hidden", true) : null)));
            if (!s.SheetFormat.IsEmpty)
            {
                e.Add(SaveCellFormat("sheetFormat", s.SheetFormat));
            }
            e.Add(s.RowFormats.Where(kv => !kv.Value.IsEmpty).OrderBy(kv => kv.Key).Select(kv => SaveCellFormat("rowFormat", kv.Value, new XAttribute("r", kv.Key))));
            e.Add(s.ColFormats.Where(kv => !kv.Value.IsEmpty).OrderBy(kv => kv.Key).Select(kv => SaveCellFormat("colFormat", kv.Value, new XAttribute("c", kv.Key))));
            e.Add(s.Merges.Select(m => new XElement("merge", new XAttribute("ref", A1.Format(m, false, false)))));
            foreach (var kv in s.Cells_.OrderBy(kv => kv.Key))
            {
                var p = WorksheetClass.KeyRect(kv.Key);
                var cell = kv.Value;
                var ce = SaveCellFormat("c", cell, new XAttribute("r", A1.ColumnName(p.C1) + p.R1), Attr("f", cell.Formula));
                if (cell.Value != null)
                {
                    ce.Add(Value(cell.Value));
                }
                e.Add(ce);
            }
            e.Add(s.ShapeList.Select(sh => new XElement("shape", new XAttribute("name", sh.Name), Attr("alt", sh.AlternativeText), Attr("source", sh.Source),
                new XAttribute("row", sh.Row), new XAttribute("col", sh.Col), new XAttribute("width", sh.Width.ToString("R", Inv)), new XAttribute("height", sh.Height.ToString("R", Inv)))));
            return e;
        }

        #endregion

        #region load

        public static WorkbookClass Load(ApplicationClass app, string path)
        {
            var root = XDocument.Load(path).Root;
            // Only XML written by Save, whose root is a workbook element with this format mark, is
            // accepted. A genuine .xlsx or .xlsm package throws InvalidDataException here, whereas
            // Excel opens such files.
            if (root == null || root.Name != "workbook" || (string)root.Attribute("format") != FormatName)
            {
                throw new InvalidDataException("not a workbook file of the host stand-in");
            }
            var book = new WorkbookClass(app, path);
            foreach (var p in root.Element("properties")?.Elements("property") ?? Enumerable.Empty<XElement>())
            {
                book.Properties.Add((string)p.Attribute("name"), false, (int)p.Attribute("type"), ReadValue(p.Element("value")));
            }
            book.StyleList.Clear();
            foreach (var se in root.Element("styles")?.Elements("style") ?? Enumerable.Empty<XElement>())
            {
                book.StyleList.Add(LoadStyle(book, se));
            }
            if (book.StyleList.Count == 0 || !book.StyleList[0].IsNormal)
            {
                book.StyleList.RemoveAll(s => s.IsNormal);
                book.StyleList.Insert(0, StyleClass.CreateNormal(book));
            }
            foreach (var ne in root.Element("names")?.Elements("name") ?? Enumerable.Empty<XElement>())
            {
                book.NameList.Add(new NameClass(book, (string)ne.Attribute("name"), (string)ne.Attribute("refersTo"), (bool?)ne.Attribute("visible") ?? true));
            }
            foreach (var she in root.Element("sheets")?.Elements("sheet") ?? Enumerable.Empty<XElement>())
            {
                LoadSheet(book, she);
            }
            if (book.SheetList.Count == 0)
            {
                book.NewSheet();
            }
            book.SetActiveSheetSilently(book.FindSheet((string)root.Attribute("activeSheet") ?? ""));
            if ((bool?)root.Attribute("protectStructure") == true)
            {
                book.Protect(book.StructurePassword = (string)root.Attribute("structurePassword"), true);
            }
            book.Final = (bool?)root.Attribute("final") ?? false;
            book.Saved = true;
            return book;
        }

        private static StyleClass LoadStyle(WorkbookClass book, XElement e)
        {
            var s = new StyleClass(book, (string)e.Attribute("name"), (bool?)e.Attribute("builtIn") ?? false);
            s.NumberFormat = (string)e.Attribute("numberFormat") ?? "General";
            s.HAlign = (int?)e.Attribute("hAlign") ?? s.HAlign;
            s.VAlign = (int?)e.Attribute("vAlign") ?? s.VAlign;
            s.Wrap = (bool?)e.Attribute("wrap") ?? false;
            s.Shrink = (bool?)e.Attribute("shrink") ?? false;
            s.Indent = (int?)e.Attribute("indent") ?? 0;
            s.Orient = (int?)e.Attribute("orientation") ?? s.Orient;
            s.LockedValue = (bool?)e.Attribute("locked") ?? true;
            s.Hidden = (bool?)e.Attribute("formulaHidden") ?? false;
            s.IncludeAlignmentValue = (bool?)e.Attribute("includeAlignment") ?? true;
            s.IncludeBorderValue = (bool?)e.Attribute("includeBorder") ?? true;
            s.IncludeFontValue = (bool?)e.Attribute("includeFont") ?? true;
            s.IncludeNumberValue = (bool?)e.Attribute("includeNumber") ?? true;
            s.IncludePatternsValue = (bool?)e.Attribute("includePatterns") ?? true;
            s.IncludeProtectionValue = (bool?)e.Attribute("includeProtection") ?? true;
            if (e.Element("font") is XElement f)
            {
                var d = s.FontData;
                d.NameV = (string)f.Attribute("name"); d.SizeV = (double)f.Attribute("size"); d.BoldV = (bool)f.Attribute("bold"); d.ItalicV = (bool)f.Attribute("italic");
                d.StrikeV = (bool)f.Attribute("strike"); d.SubV = (bool)f.Attribute("sub"); d.SuperV = (bool)f.Attribute("super"); d.OutlineV = (bool)f.Attribute("outline");
                d.ShadowV = (bool)f.Attribute("shadow"); d.ColorV = (double)f.Attribute("color"); d.ColorIndexV = (int)f.Attribute("colorIndex"); d.UnderlineV = (int)f.Attribute("underline");
            }
            if (e.Element("interior") is XElement i)
            {
                var d = s.InteriorData;
                d.ColorV = (double)i.Attribute("color"); d.ColorIndexV = (int)i.Attribute("colorIndex"); d.PatternV = (int)i.Attribute("pattern");
                d.PatternColorV = (double)i.Attribute("patternColor"); d.PatternColorIndexV = (int)i.Attribute("patternColorIndex");
                if (i.Element("gradient") is XElement g)
                {
                    d.GradientV = new GradientClass((bool)g.Attribute("linear"))
                    {
                        Degree = (double)g.Attribute("degree"), RectangleTop = (double)g.Attribute("top"), RectangleLeft = (double)g.Attribute("left"),
                        RectangleBottom = (double)g.Attribute("bottom"), RectangleRight = (double)g.Attribute("right"),
                    };
                    d.GradientV.Stops.AddRange(g.Elements("stop").Select(st => new ColorStopClass { Position = (double)st.Attribute("position"), ColorV = (double)st.Attribute("color") }));
                }
            }
            foreach (var b in e.Elements("border"))
            {
                s.BorderSet.Data[(int)b.Attribute("slot")] = LoadBorder(b);
            }
            return s;
        }

        private static BorderData LoadBorder(XElement b) => new BorderData
        {
            LineStyle = (int)b.Attribute("lineStyle"), Weight = (int)b.Attribute("weight"), Color = (double)b.Attribute("color"), ColorIndex = (int)b.Attribute("colorIndex"),
        };

        private static void LoadCellFormat(Cell c, XElement e)
        {
            c.NumberFormat = (string)e.Attribute("numberFormat");
            c.Style = (string)e.Attribute("style");
            c.Locked = (bool?)e.Attribute("locked");
            c.FormulaHidden = (bool?)e.Attribute("formulaHidden");
            c.WrapText = (bool?)e.Attribute("wrap");
            c.HAlign = (int?)e.Attribute("hAlign");
            c.Comment = (string)e.Attribute("comment");
            var borders = e.Elements("border").ToList();
            if (borders.Count > 0)
            {
                c.Borders = new BorderData[6];
                foreach (var b in borders)
                {
                    c.Borders[(int)b.Attribute("slot")] = LoadBorder(b);
                }
                for (int i = 0; i < 6; i++)
                {
                    c.Borders[i] = c.Borders[i] ?? new BorderData();
                }
            }
            if (e.Element("validation") is XElement v)
            {
                c.Validation = new ValidationData
                {
                    Type = (XlDVType)(int)v.Attribute("type"), AlertStyle = (XlDVAlertStyle)(int)v.Attribute("alert"), Operator = (int)v.Attribute("operator"),
                    Formula1 = (string)v.Attribute("formula1"), Formula2 = (string)v.Attribute("formula2"),
                    IgnoreBlank = (bool?)v.Attribute("ignoreBlank") ?? true, InCellDropdown = (bool?)v.Attribute("dropdown") ?? true,
                };
            }
        }

        private static void LoadSheet(WorkbookClass book, XElement e)
        {
            var s = book.NewSheet((string)e.Attribute("name"));
            s.CodeName = (string)e.Attribute("codeName");
            s.LoadVisibility((XlSheetVisibility)(int)e.Attribute("visible"));
            if ((bool?)e.Attribute("protected") == true)
            {
                s.ProtectContents = true;
                s.ProtectPassword = (string)e.Attribute("password");
                var allow = ((string)e.Attribute("allow") ?? "0,0,0,0").Split(',');
                s.AllowInsertingRows = allow[0] == "1"; s.AllowInsertingColumns = allow[1] == "1"; s.AllowDeletingRows = allow[2] == "1"; s.AllowDeletingColumns = allow[3] == "1";
            }
            s.EnableSelection = (XlEnableSelection)((int?)e.Attribute("enableSelection") ?? 0);
            if (A1.ParseArea((string)e.Attribute("activeCell") ?? "A1") is Rect ac)
            {
                s.ActiveRow = ac.R1;
                s.ActiveCol = ac.C1;
            }
            var selection = ((string)e.Attribute("selection") ?? "").Split(',').Select(A1.ParseArea).Where(r => r != null).Select(r => r.Value).ToList();
            if (selection.Count > 0)
            {
                s.Selection = selection;
            }
            s.AutoFilterRect = A1.ParseArea((string)e.Attribute("autoFilter") ?? "");
            s.FilterModeSet = (bool?)e.Attribute("filterMode") ?? false;
            foreach (var r in e.Elements("row"))
            {
                if (r.Attribute("height") != null) { s.RowHeights[(int)r.Attribute("r")] = (double)r.Attribute("height"); }
                if ((bool?)r.Attribute("hidden") == true) { s.HiddenRows.Add((int)r.Attribute("r")); }
            }
            foreach (var c in e.Elements("col"))
            {
                if (c.Attribute("width") != null) { s.ColWidths[(int)c.Attribute("c")] = (double)c.Attribute("width"); }
                if ((bool?)c.Attribute("hidden") == true) { s.HiddenCols.Add((int)c.Attribute("c")); }
            }
            if (e.Element("sheetFormat") is XElement sf)
            {
                LoadCellFormat(s.SheetFormat, sf);
            }
            foreach (var rf in e.Elements("rowFormat"))
            {
                var cell = new Cell();
                LoadCellFormat(cell, rf);
                s.RowFormats[(int)rf.Attribute("r")] = cell;
            }
            foreach (var cf in e.Elements("colFormat"))
            {
                var cell = new Cell();
                LoadCellFormat(cell, cf);
                s.ColFormats[(int)cf.Attribute("c")] = cell;
            }
            foreach (var m in e.Elements("merge"))
            {
                if (A1.ParseArea((string)m.Attribute("ref")) is Rect mr) { s.Merges.Add(mr); }
            }
            foreach (var ce in e.Elements("c"))
            {
                var p = A1.ParseArea((string)ce.Attribute("r")) ?? throw new InvalidDataException("bad cell reference");
                var cell = s.At(p.R1, p.C1);
                LoadCellFormat(cell, ce);
                cell.Formula = (string)ce.Attribute("f");
                object v = ReadValue(ce.Element("value"));
                cell.Value = v is DateTime dt ? dt.ToOADate() : v;
                s.Tidy(p.R1, p.C1);
            }
            foreach (var sh in e.Elements("shape"))
            {
                s.ShapeList.Add(new ShapeClass(s, (string)sh.Attribute("name"))
                {
                    AlternativeText = (string)sh.Attribute("alt"), Source = (string)sh.Attribute("source"), Row = (int)sh.Attribute("row"), Col = (int)sh.Attribute("col"),
                    Width = (float)sh.Attribute("width"), Height = (float)sh.Attribute("height"),
                });
            }
        }

        #endregion
    }
}
