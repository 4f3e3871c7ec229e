// Stand-in for the host (not the real Excel): finds the references in a formula to rewrite them when rows,
// columns or sheets move, and evaluates simple formulas (references, names, arithmetic, text, comparisons and
// a handful of worksheet functions).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>One reference found in a formula, with the $ markers it was written with.</summary>
    internal sealed class RefToken
    {
        public string Sheet;           // as written (unquoted), null when the formula's own sheet is meant
        public Rect Rect;
        public bool IsRefError;        // written as #REF!
        public bool ColAbs1, RowAbs1, ColAbs2, RowAbs2;
        public bool Single;            // one cell written without ':'
        public bool WholeCols, WholeRows;

        public string Format()
        {
            string prefix = Sheet != null ? A1.QuoteSheet(Sheet) + "!" : "";
            if (IsRefError)
            {
                return prefix + "#REF!";
            }
            if (WholeCols)
            {
                return prefix + (ColAbs1 ? "$" : "") + A1.ColumnName(Rect.C1) + ":" + (ColAbs2 ? "$" : "") + A1.ColumnName(Rect.C2);
            }
            if (WholeRows)
            {
                return prefix + (RowAbs1 ? "$" : "") + Rect.R1 + ":" + (RowAbs2 ? "$" : "") + Rect.R2;
            }
            string first = (ColAbs1 ? "$" : "") + A1.ColumnName(Rect.C1) + (RowAbs1 ? "$" : "") + Rect.R1;
            if (Single && Rect.R1 == Rect.R2 && Rect.C1 == Rect.C2)
            {
                return prefix + first;
            }
            return prefix + first + ":" + (ColAbs2 ? "$" : "") + A1.ColumnName(Rect.C2) + (RowAbs2 ? "$" : "") + Rect.R2;
        }
    }

    internal static class FormulaRefs
    {
        internal static readonly Regex RefPattern = new Regex(
            @"\G(?<![A-Za-z0-9_.$'!\]])(?:(?<sheet>'(?:[^']|'')+'|[A-Za-z_][A-Za-z0-9_.]*)!)?" +
            @"(?:(?<c1>\$?)(?<cl1>[A-Za-z]{1,3})(?<r1>\$?)(?<rn1>\d{1,7})(?::(?<c2>\$?)(?<cl2>[A-Za-z]{1,3})(?<r2>\$?)(?<rn2>\d{1,7}))?" +
            @"|(?<wc1>\$?)(?<wcl1>[A-Za-z]{1,3}):(?<wc2>\$?)(?<wcl2>[A-Za-z]{1,3})" +
            @"|(?<wr1>\$?)(?<wrn1>\d{1,7}):(?<wr2>\$?)(?<wrn2>\d{1,7})" +
            @"|(?<err>#REF!))(?![A-Za-z0-9_(!])",
            RegexOptions.Compiled);

        /// <summary>Reads the reference at position <paramref name="pos"/>, or null.</summary>
        public static RefToken Match(string text, int pos, out int length)
        {
            length = 0;
            var m = RefPattern.Match(text, pos);
            if (!m.Success)
            {
                return null;
            }
            var t = new RefToken();
            if (m.Groups["sheet"].Success)
            {
                string s = m.Groups["sheet"].Value;
                t.Sheet = s.StartsWith("'") ? s.Substring(1, s.Length - 2).Replace("''", "'") : s;
            }
            if (m.Groups["err"].Success)
            {
                if (t.Sheet == null && pos > 0 && text[pos - 1] == '!')
                {
                    return null;
                }
                t.IsRefError = true;
            }
            else if (m.Groups["cl1"].Success)
            {
                int c1 = A1.ColumnNumber(m.Groups["cl1"].Value), r1 = int.Parse(m.Groups["rn1"].Value, CultureInfo.InvariantCulture);
                t.ColAbs1 = m.Groups["c1"].Value == "$";
                t.RowAbs1 = m.Groups["r1"].Value == "$";
                if (m.Groups["cl2"].Success)
                {
                    t.ColAbs2 = m.Groups["c2"].Value == "$";
                    t.RowAbs2 = m.Groups["r2"].Value == "$";
                    t.Rect = new Rect(r1, c1, int.Parse(m.Groups["rn2"].Value, CultureInfo.InvariantCulture), A1.ColumnNumber(m.Groups["cl2"].Value));
                }
                else
                {
                    t.Single = true;
                    t.ColAbs2 = t.ColAbs1;
                    t.RowAbs2 = t.RowAbs1;
                    t.Rect = new Rect(r1, c1, r1, c1);
                }
            }
            else if (m.Groups["wcl1"].Success)
            {
                t.WholeCols = true;
                t.ColAbs1 = m.Groups["wc1"].Value == "$";
                t.ColAbs2 = m.Groups["wc2"].Value == "$";
                t.Rect = new Rect(1, A1.ColumnNumber(m.Groups["wcl1"].Value), Rect.MaxRow, A1.ColumnNumber(m.Groups["wcl2"].Value));
            }
            else
            {
                t.WholeRows = true;
                t.RowAbs1 = m.Groups["wr1"].Value == "$";
                t.RowAbs2 = m.Groups["wr2"].Value == "$";
                t.Rect = new Rect(int.Parse(m.Groups["wrn1"].Value, CultureInfo.InvariantCulture), 1, int.Parse(m.Groups["wrn2"].Value, CultureInfo.InvariantCulture), Rect.MaxCol);
            }
            if (!t.IsRefError && !t.Rect.IsValid)
            {
                return null;
            }
            length = m.Length;
            return t;
        }

        /// <summary>
        /// Rewrites every reference of a formula through <paramref name="map"/>, which may change the token
        /// (its sheet, rectangle or IsRefError) and returns false to leave it untouched. Text in quotes is kept.
        /// </summary>
        public static string Rewrite(string formula, Func<RefToken, bool> map)
        {
            if (string.IsNullOrEmpty(formula))
            {
                return formula;
            }
            var sb = new StringBuilder();
            int i = 0;
            bool changed = false;
            while (i < formula.Length)
            {
                char ch = formula[i];
                if (ch == '"')
                {
                    int end = i + 1;
                    while (end < formula.Length)
                    {
                        if (formula[end] == '"')
                        {
                            if (end + 1 < formula.Length && formula[end + 1] == '"') { end += 2; continue; }
                            break;
                        }
                        end++;
                    }
                    end = Math.Min(end, formula.Length - 1);
                    sb.Append(formula, i, end - i + 1);
                    i = end + 1;
                    continue;
                }
                var token = Match(formula, i, out int len);
                if (token != null)
                {
                    if (map(token))
                    {
                        sb.Append(token.Format());
                        changed = true;
                    }
                    else
                    {
                        sb.Append(formula, i, len);
                    }
                    i += len;
                    continue;
                }
                // skip a whole identifier so that references are only found at word starts
                if (char.IsLetterOrDigit(ch) || ch == '_' || ch == '.' || ch == '\'' || ch == '$' || ch == '#')
                {
                    int end = i + 1;
                    while (end < formula.Length && (char.IsLetterOrDigit(formula[end]) || formula[end] == '_' || formula[end] == '.'))
                    {
                        end++;
                    }
                    if (ch == '\'')
                    {
                        end = formula.IndexOf('\'', i + 1);
                        end = end < 0 ? formula.Length : end + 1;
                    }
                    sb.Append(formula, i, end - i);
                    i = end;
                    continue;
                }
                sb.Append(ch);
                i++;
            }
            return changed ? sb.ToString() : formula;
        }

        /// <summary>
        /// Moves a rectangle for an insert (count &gt; 0) or delete (count &lt; 0) of lines at <paramref name="at"/>
        /// along rows (or columns), limited to the band [bandFrom, bandTo] of the other axis. Returns null when
        /// all of it was deleted.
        /// </summary>
        public static Rect? Shift(Rect r, bool rows, int at, int count, int bandFrom, int bandTo)
        {
            int lo = rows ? r.R1 : r.C1, hi = rows ? r.R2 : r.C2;
            int bLo = rows ? r.C1 : r.R1, bHi = rows ? r.C2 : r.R2;
            int max = rows ? Rect.MaxRow : Rect.MaxCol;
            if (bLo < bandFrom || bHi > bandTo)
            {
                return r;
            }
            if (count > 0)
            {
                if (lo >= at) { lo += count; hi += count; }
                else if (hi >= at) { hi += count; }
                if (lo > max) { return null; }
                hi = Math.Min(hi, max);
            }
            else
            {
                int n = -count, d1 = at, d2 = at + n - 1;
                if (hi < d1) { return r; }
                if (lo >= d1 && hi <= d2) { return null; }
                if (lo > d2) { lo -= n; hi -= n; }
                else
                {
                    int newLo = lo < d1 ? lo : d1;
                    hi = hi > d2 ? hi - n : d1 - 1;
                    lo = newLo;
                }
            }
            return rows ? new Rect(lo, r.C1, hi, r.C2) : new Rect(r.R1, lo, r.R2, hi);
        }
    }

    /// <summary>A reference value while a formula is evaluated.</summary>
    internal sealed class RefValue
    {
        public RefValue(WorksheetClass sheet, Rect rect) { Sheet = sheet; Rect = rect; }
        public WorksheetClass Sheet { get; }
        public Rect Rect { get; }
    }

    /// <summary>A small recursive-descent evaluator over the workbook's cells and names.</summary>
    internal sealed class FormulaEvaluator
    {
        private readonly WorkbookClass m_book;
        private readonly WorksheetClass m_sheet;
        private readonly string m_text;
        private int m_pos;
        [ThreadStatic] private static int s_depth;

        private FormulaEvaluator(WorkbookClass book, WorksheetClass sheet, string text)
        {
            m_book = book;
            m_sheet = sheet;
            m_text = text;
        }

        /// <summary>Evaluates a formula (with or without '='); the result may be a RefValue.</summary>
        public static object Evaluate(WorkbookClass book, WorksheetClass sheet, string formula)
        {
            if (s_depth > 64)
            {
                return XlErr.Ref;
            }
            s_depth++;
            try
            {
                string text = formula.Trim();
                if (text.StartsWith("="))
                {
                    text = text.Substring(1);
                }
                var ev = new FormulaEvaluator(book, sheet, text);
                object result = ev.ParseComparison();
                ev.SkipSpaces();
                // Text left over after a full expression counts as a syntax error, so Excel's
                // space intersection operator (A1:B3 B1:C3) is unreadable here and gives #NAME?,
                // while Excel evaluates it to the shared cells.
                if (ev.m_pos < ev.m_text.Length)
                {
                    s_syntaxError = true;
                    return XlErr.Name;
                }
                return result;
            }
            catch (FormatException)
            {
                s_syntaxError = true;
                return XlErr.Name;
            }
            finally
            {
                s_depth--;
            }
        }

        /// <summary>False when the formula cannot be read (unknown names and functions are readable).</summary>
        public static bool IsWellFormed(WorkbookClass book, WorksheetClass sheet, string formula)
        {
            s_syntaxError = false;
            Evaluate(book, sheet, formula);
            return !s_syntaxError;
        }

        [ThreadStatic] private static bool s_syntaxError;

        /// <summary>Evaluates to a plain value: a reference gives its first cell's value.</summary>
        public static object EvaluateValue(WorkbookClass book, WorksheetClass sheet, string formula) => Deref(Evaluate(book, sheet, formula));

        /// <summary>
        /// A multi-cell reference used as a single value always gives its top-left cell here,
        /// whereas Excel uses implicit intersection with the formula's row or column (A1:A10 in a
        /// cell on row 5 gives A5) or #VALUE!.
        /// </summary>
        private static object Deref(object v)
        {
            if (v is RefValue rv)
            {
                return rv.Sheet.GetValue(rv.Rect.R1, rv.Rect.C1);
            }
            return v;
        }

        private void SkipSpaces()
        {
            while (m_pos < m_text.Length && char.IsWhiteSpace(m_text[m_pos]))
            {
                m_pos++;
            }
        }

        private bool Accept(string op)
        {
            SkipSpaces();
            if (string.CompareOrdinal(m_text, m_pos, op, 0, op.Length) == 0)
            {
                m_pos += op.Length;
                return true;
            }
            return false;
        }

        private object ParseComparison()
        {
            object left = ParseConcat();
            while (true)
            {
                string op = null;
                foreach (var o in new[] { "<>", "<=", ">=", "=", "<", ">" })
                {
                    if (Accept(o)) { op = o; break; }
                }
                if (op == null)
                {
                    return left;
                }
                object right = ParseConcat();
                left = Compare(Deref(left), Deref(right), op);
            }
        }

        /// <summary>
        /// Comparisons differ from Excel: mixed number and text compare as text here (9&gt;"10" is
        /// TRUE because "9" sorts after "1"), while Excel ranks every number below every text;
        /// booleans count as 1 or 0 here (TRUE&gt;5 is FALSE), while Excel ranks logicals above all
        /// text and numbers.
        /// </summary>
        private static object Compare(object a, object b, string op)
        {
            if (a is XlErr) { return a; }
            if (b is XlErr) { return b; }
            int c;
            if (IsNumeric(a) && IsNumeric(b))
            {
                c = ToNumber(a).CompareTo(ToNumber(b));
            }
            else if (a is string || b is string)
            {
                c = string.Compare(ToText(a), ToText(b), StringComparison.OrdinalIgnoreCase);
            }
            else
            {
                c = ToNumber(a).CompareTo(ToNumber(b));
            }
            switch (op)
            {
                case "=": return c == 0;
                case "<>": return c != 0;
                case "<": return c < 0;
                case ">": return c > 0;
                case "<=": return c <= 0;
                default: return c >= 0;
            }
        }

        private object ParseConcat()
        {
            object left = ParseAdditive();
            while (Accept("&"))
            {
                object right = ParseAdditive();
                object a = Deref(left), b = Deref(right);
                left = a is XlErr ? a : b is XlErr ? b : (object)(ToText(a) + ToText(b));
            }
            return left;
        }

        private object ParseAdditive()
        {
            object left = ParseMultiplicative();
            while (true)
            {
                if (Accept("+")) { left = Arith(left, ParseMultiplicative(), (x, y) => x + y); }
                else if (Accept("-")) { left = Arith(left, ParseMultiplicative(), (x, y) => x - y); }
                else { return left; }
            }
        }

        private object ParseMultiplicative()
        {
            object left = ParsePower();
            while (true)
            {
                if (Accept("*")) { left = Arith(left, ParsePower(), (x, y) => x * y); }
                else if (Accept("/"))
                {
                    object right = ParsePower();
                    object b = Deref(right);
                    left = !(b is XlErr) && IsNumeric(b) && ToNumber(b) == 0 && !(Deref(left) is XlErr) ? XlErr.Div0 : Arith(left, right, (x, y) => x / y);
                }
                else { return left; }
            }
        }

        private object ParsePower()
        {
            object left = ParseUnary();
            while (Accept("^"))
            {
                left = Arith(left, ParseUnary(), Math.Pow);
            }
            return left;
        }

        private object ParseUnary()
        {
            if (Accept("-")) { return Arith(0.0, ParseUnary(), (x, y) => x - y); }
            if (Accept("+")) { return ParseUnary(); }
            object v = ParsePrimary();
            if (Accept("%")) { v = Arith(v, 100.0, (x, y) => x / y); }
            return v;
        }

        /// <summary>
        /// Text operands always give #VALUE! here, even numeric text: "2"+3 is #VALUE! in this stub
        /// but 5 in Excel, which converts such text to a number.
        /// </summary>
        private static object Arith(object left, object right, Func<double, double, double> f)
        {
            object a = Deref(left), b = Deref(right);
            if (a is XlErr) { return a; }
            if (b is XlErr) { return b; }
            if (!IsNumeric(a) || !IsNumeric(b)) { return XlErr.Value; }
            double r = f(ToNumber(a), ToNumber(b));
            return double.IsNaN(r) || double.IsInfinity(r) ? XlErr.Num : (object)r;
        }

        private object ParsePrimary()
        {
            SkipSpaces();
            if (m_pos >= m_text.Length)
            {
                throw new FormatException();
            }
            char ch = m_text[m_pos];
            if (ch == '(')
            {
                m_pos++;
                object v = ParseComparison();
                // Only one expression is allowed between parentheses, so Excel's union operator,
                // as in SUM((A1,B1)), fails with a FormatException and ends as #NAME?, while Excel
                // accepts it.
                if (!Accept(")")) { throw new FormatException(); }
                return v;
            }
            if (ch == '"')
            {
                var sb = new StringBuilder();
                m_pos++;
                while (true)
                {
                    if (m_pos >= m_text.Length) { throw new FormatException(); }
                    if (m_text[m_pos] == '"')
                    {
                        if (m_pos + 1 < m_text.Length && m_text[m_pos + 1] == '"') { sb.Append('"'); m_pos += 2; continue; }
                        m_pos++;
                        break;
                    }
                    sb.Append(m_text[m_pos++]);
                }
                return sb.ToString();
            }
            var token = FormulaRefs.Match(m_text, m_pos, out int len);
            if (token != null)
            {
                m_pos += len;
                if (token.IsRefError)
                {
                    return XlErr.Ref;
                }
                var sheet = token.Sheet == null ? m_sheet : m_book.FindSheet(token.Sheet);
                if (sheet == null)
                {
                    return XlErr.Ref;
                }
                var rect = token.Rect;
                // a range operator between two single references: A1:B2 written with sheet on both ends is rare
                return new RefValue(sheet, rect);
            }
            if (ch == '#')
            {
                foreach (var e in XlErr.All)
                {
                    if (string.Compare(m_text, m_pos, e.Text, 0, e.Text.Length, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        m_pos += e.Text.Length;
                        return e;
                    }
                }
                throw new FormatException();
            }
            if (char.IsDigit(ch) || ch == '.')
            {
                int start = m_pos;
                while (m_pos < m_text.Length && (char.IsDigit(m_text[m_pos]) || m_text[m_pos] == '.')) { m_pos++; }
                if (m_pos < m_text.Length && (m_text[m_pos] == 'E' || m_text[m_pos] == 'e'))
                {
                    m_pos++;
                    if (m_pos < m_text.Length && (m_text[m_pos] == '+' || m_text[m_pos] == '-')) { m_pos++; }
                    while (m_pos < m_text.Length && char.IsDigit(m_text[m_pos])) { m_pos++; }
                }
                return double.Parse(m_text.Substring(start, m_pos - start), CultureInfo.InvariantCulture);
            }
            if (char.IsLetter(ch) || ch == '_' || ch == '\'')
            {
                int start = m_pos;
                if (ch == '\'')
                {
                    throw new FormatException();
                }
                while (m_pos < m_text.Length && (char.IsLetterOrDigit(m_text[m_pos]) || m_text[m_pos] == '_' || m_text[m_pos] == '.')) { m_pos++; }
                string ident = m_text.Substring(start, m_pos - start);
                if (Accept("("))
                {
                    var args = new List<object>();
                    if (!Accept(")"))
                    {
                        do { args.Add(ParseComparison()); } while (Accept(","));
                        if (!Accept(")")) { throw new FormatException(); }
                    }
                    return CallFunction(ident.ToUpperInvariant(), args);
                }
                if (string.Equals(ident, "TRUE", StringComparison.OrdinalIgnoreCase)) { return true; }
                if (string.Equals(ident, "FALSE", StringComparison.OrdinalIgnoreCase)) { return false; }
                var name = m_book.FindName(ident);
                if (name == null)
                {
                    return XlErr.Name;
                }
                return Evaluate(m_book, m_sheet, name.RefersToText);
            }
            // Array constants such as {1,2,3} fall through to here and are syntax errors in this
            // stub, while Excel reads them as arrays.
            throw new FormatException();
        }

        private static IEnumerable<object> Flatten(IEnumerable<object> args, bool includeEmpty = false)
        {
            foreach (var a in args)
            {
                if (a is RefValue rv)
                {
                    foreach (var v in rv.Sheet.ValuesIn(rv.Rect, includeEmpty))
                    {
                        yield return v;
                    }
                }
                else
                {
                    yield return a;
                }
            }
        }

        private object CallFunction(string fn, List<object> args)
        {
            object Arg(int i) => i < args.Count ? Deref(args[i]) : null;
            double Num(int i) => ToNumber(Arg(i));
            string Str(int i) => ToText(Arg(i));
            var firstError = args.Select(Deref).OfType<XlErr>().FirstOrDefault();
            switch (fn)
            {
                case "IF":
                {
                    object cond = Arg(0);
                    if (cond is XlErr) { return cond; }
                    // Any text other than "true" or "false" (in any case) counts as false here, so
                    // IF("abc",1,2) gives 2, whereas Excel gives #VALUE! for such a condition.
                    bool t = cond is string s ? bool.TryParse(s, out var b) && b : ToNumber(cond) != 0;
                    return t ? (args.Count > 1 ? Deref(args[1]) : true) : (args.Count > 2 ? Deref(args[2]) : false);
                }
                case "IFERROR": return Arg(0) is XlErr ? Arg(1) : Arg(0);
                case "ISERROR": return Arg(0) is XlErr;
                case "ISNA": return Arg(0) == XlErr.NA;
                case "ISBLANK": return Arg(0) == null;
                case "ISNUMBER": return Arg(0) is double;
                case "ISTEXT": return Arg(0) is string;
                case "NA": return XlErr.NA;
                case "TRUE": return true;
                case "FALSE": return false;
            }
            var flat = Flatten(args).ToList();
            var flatError = flat.OfType<XlErr>().FirstOrDefault();
            switch (fn)
            {
                // Numeric text passed straight in as an argument is dropped here, because
                // IsNumeric rejects strings: SUM("3") gives 0, while Excel converts it and gives
                // 3. Text inside ranges is ignored both here and in Excel.
                case "SUM": return (object)flatError ?? flat.Where(v => v is double).Sum(v => (double)v) + args.Where(a => !(a is RefValue) && !(Deref(a) is double) && IsNumeric(Deref(a))).Sum(a => ToNumber(Deref(a)));
                case "COUNT": return (double)flat.Count(v => v is double);
                case "COUNTA": return (double)flat.Count(v => v != null && !(v is string s && s.Length == 0 && false));
                case "AVERAGE":
                {
                    if (flatError != null) { return flatError; }
                    var nums = flat.OfType<double>().ToList();
                    return nums.Count == 0 ? (object)XlErr.Div0 : nums.Average();
                }
                case "MIN": return (object)flatError ?? (flat.OfType<double>().DefaultIfEmpty(0).Min());
                case "MAX": return (object)flatError ?? (flat.OfType<double>().DefaultIfEmpty(0).Max());
                case "AND": return (object)flatError ?? flat.Where(v => v != null).All(v => ToNumber(v) != 0);
                case "OR": return (object)flatError ?? flat.Where(v => v != null).Any(v => ToNumber(v) != 0);
            }
            if (firstError != null)
            {
                return firstError;
            }
            switch (fn)
            {
                case "NOT": return ToNumber(Arg(0)) == 0;
                case "LEN": return (double)Str(0).Length;
                case "UPPER": return Str(0).ToUpperInvariant();
                case "LOWER": return Str(0).ToLowerInvariant();
                case "TRIM": return Regex.Replace(Str(0).Trim(), " +", " ");
                case "LEFT": { string s = Str(0); int n = args.Count > 1 ? (int)Num(1) : 1; return s.Substring(0, Math.Max(0, Math.Min(n, s.Length))); }
                case "RIGHT": { string s = Str(0); int n = args.Count > 1 ? (int)Num(1) : 1; n = Math.Max(0, Math.Min(n, s.Length)); return s.Substring(s.Length - n); }
                case "MID": { string s = Str(0); int st = (int)Num(1) - 1, n = (int)Num(2); if (st < 0 || n < 0) { return XlErr.Value; } return st >= s.Length ? "" : s.Substring(st, Math.Min(n, s.Length - st)); }
                case "CONCATENATE": return string.Concat(args.Select(a => ToText(Deref(a))));
                case "ROUND": { double f = Math.Pow(10, Num(1)); return Math.Round(Num(0) * f, MidpointRounding.AwayFromZero) / f; }
                case "ABS": return Math.Abs(Num(0));
                case "INT": return Math.Floor(Num(0));
                case "MOD": { double d = Num(1); if (d == 0) { return XlErr.Div0; } double m = Num(0) % d; return m != 0 && Math.Sign(m) != Math.Sign(d) ? m + d : m; }
                case "VALUE": return double.TryParse(Str(0), NumberStyles.Any, CultureInfo.InvariantCulture, out var dv) ? (object)dv : XlErr.Value;
                case "TEXT": return CellFormat.Text(Arg(0), Str(1));
                case "TODAY": return DateTime.Today.ToOADate();
                case "NOW": return DateTime.Now.ToOADate();
                // The year is used as written, so DATE(99,1,1) means the year 99 here, whereas
                // Excel adds 1900 to years from 0 to 1899 and gives 1 January 1999.
                case "DATE": return new DateTime((int)Num(0), 1, 1).AddMonths((int)Num(1) - 1).AddDays(Num(2) - 1).ToOADate();
                case "ROW": return args.Count > 0 && args[0] is RefValue r1 ? (double)r1.Rect.R1 : XlErr.Value;
                case "COLUMN": return args.Count > 0 && args[0] is RefValue r2 ? (double)r2.Rect.C1 : XlErr.Value;
                case "ROWS": return args.Count > 0 && args[0] is RefValue r3 ? (double)r3.Rect.Rows : 1.0;
                case "COLUMNS": return args.Count > 0 && args[0] is RefValue r4 ? (double)r4.Rect.Cols : 1.0;
                case "INDIRECT":
                {
                    var range = m_book.ResolveReference(Str(0), m_sheet);
                    return range == null ? (object)XlErr.Ref : new RefValue(range.Sheet, range.AreaList[0]);
                }
            }
            return XlErr.Name;
        }

        internal static bool IsNumeric(object v) => v == null || v is double || v is bool;

        internal static double ToNumber(object v)
        {
            switch (v)
            {
                case null: return 0;
                case double d: return d;
                case bool b: return b ? 1 : 0;
                case string s: return double.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out var r) ? r : 0;
                default: return Convert.ToDouble(v, CultureInfo.InvariantCulture);
            }
        }

        internal static string ToText(object v)
        {
            switch (v)
            {
                case null: return "";
                case bool b: return b ? "TRUE" : "FALSE";
                case double d: return d.ToString("G15", CultureInfo.InvariantCulture);
                case XlErr e: return e.Text;
                default: return Convert.ToString(v, CultureInfo.InvariantCulture);
            }
        }
    }
}
