// Stand-in for the host (not the real Excel): A1 addresses, cell rectangles, Excel error values and the COM
// error codes that Excel raises.
using System;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>A block of cells, 1-based and inclusive.</summary>
    internal struct Rect : IEquatable<Rect>
    {
        public const int MaxRow = 1048576;
        public const int MaxCol = 16384;

        public int R1, C1, R2, C2;

        public Rect(int r1, int c1, int r2, int c2)
        {
            R1 = Math.Min(r1, r2); R2 = Math.Max(r1, r2);
            C1 = Math.Min(c1, c2); C2 = Math.Max(c1, c2);
        }

        public int Rows => R2 - R1 + 1;
        public int Cols => C2 - C1 + 1;
        public long Count => (long)Rows * Cols;
        public bool IsEntireRows => C1 == 1 && C2 == MaxCol;
        public bool IsEntireCols => R1 == 1 && R2 == MaxRow;
        public bool IsValid => R1 >= 1 && C1 >= 1 && R2 <= MaxRow && C2 <= MaxCol && R1 <= R2 && C1 <= C2;
        public bool Contains(int r, int c) => r >= R1 && r <= R2 && c >= C1 && c <= C2;
        public bool Contains(Rect o) => o.R1 >= R1 && o.R2 <= R2 && o.C1 >= C1 && o.C2 <= C2;
        public bool Intersects(Rect o) => o.R1 <= R2 && o.R2 >= R1 && o.C1 <= C2 && o.C2 >= C1;

        public Rect? Intersect(Rect o)
        {
            if (!Intersects(o))
            {
                return null;
            }
            return new Rect(Math.Max(R1, o.R1), Math.Max(C1, o.C1), Math.Min(R2, o.R2), Math.Min(C2, o.C2));
        }

        public Rect Union(Rect o) => new Rect(Math.Min(R1, o.R1), Math.Min(C1, o.C1), Math.Max(R2, o.R2), Math.Max(C2, o.C2));
        public bool Equals(Rect o) => R1 == o.R1 && C1 == o.C1 && R2 == o.R2 && C2 == o.C2;
        public override bool Equals(object obj) => obj is Rect r && Equals(r);
        public override int GetHashCode() => (R1 * 31 + C1) * 31 + R2 * 7 + C2;
        public override string ToString() => A1.Format(this, true, true);
    }

    /// <summary>Excel's cell error values; Value2 hands them out as the Int32 codes of CVErr.</summary>
    internal sealed class XlErr
    {
        public static readonly XlErr Null = new XlErr("#NULL!", -2146826288);
        public static readonly XlErr Div0 = new XlErr("#DIV/0!", -2146826281);
        public static readonly XlErr Value = new XlErr("#VALUE!", -2146826273);
        public static readonly XlErr Ref = new XlErr("#REF!", -2146826265);
        public static readonly XlErr Name = new XlErr("#NAME?", -2146826259);
        public static readonly XlErr Num = new XlErr("#NUM!", -2146826252);
        public static readonly XlErr NA = new XlErr("#N/A", -2146826246);
        public static readonly XlErr[] All = { Null, Div0, Value, Ref, Name, Num, NA };

        private XlErr(string text, int code) { Text = text; Code = code; }
        public string Text { get; }
        public int Code { get; }
        public override string ToString() => Text;

        public static XlErr Parse(string text)
        {
            foreach (var e in All)
            {
                if (string.Equals(e.Text, text, StringComparison.OrdinalIgnoreCase))
                {
                    return e;
                }
            }
            return null;
        }
    }

    /// <summary>The COMExceptions Excel raises, with its HRESULTs.</summary>
    internal static class HostErrors
    {
        public const int ExcelError = unchecked((int)0x800A03EC);
        public const int BadIndex = unchecked((int)0x8002000B);

        public static COMException Fail(string message = "Exception from HRESULT: 0x800A03EC") => new COMException(message, ExcelError);
        public static COMException NotFound(string what) => new COMException("Invalid index. (" + what + ")", BadIndex);

        public static bool Given(object o) => o != null && !(o is Missing);

        public static bool Flag(object o, bool dflt) => Given(o) ? Convert.ToBoolean(o, CultureInfo.InvariantCulture) : dflt;
    }

    /// <summary>Parsing and formatting of A1 addresses.</summary>
    internal static class A1
    {
        private static readonly Regex s_part = new Regex(
            @"^(?:(?<c1>\$?[A-Za-z]{1,3})(?<r1>\$?\d{1,7})(?::(?<c2>\$?[A-Za-z]{1,3})(?<r2>\$?\d{1,7}))?" +
            @"|(?<cc1>\$?[A-Za-z]{1,3}):(?<cc2>\$?[A-Za-z]{1,3})|(?<rr1>\$?\d{1,7}):(?<rr2>\$?\d{1,7}))$",
            RegexOptions.Compiled);

        public static string ColumnName(int col)
        {
            var sb = new StringBuilder();
            while (col > 0)
            {
                int m = (col - 1) % 26;
                sb.Insert(0, (char)('A' + m));
                col = (col - 1) / 26;
            }
            return sb.ToString();
        }

        public static int ColumnNumber(string letters)
        {
            int n = 0;
            foreach (char ch in letters.TrimStart('$').ToUpperInvariant())
            {
                n = n * 26 + (ch - 'A' + 1);
            }
            return n;
        }

        /// <summary>Parses one area such as A1, $A$1:$B$2, A:C or 3:5 (no sheet). Null if it is none.</summary>
        public static Rect? ParseArea(string text)
        {
            var m = s_part.Match(text.Trim());
            if (!m.Success)
            {
                return null;
            }
            Rect r;
            if (m.Groups["c1"].Success)
            {
                int c1 = ColumnNumber(m.Groups["c1"].Value), r1 = int.Parse(m.Groups["r1"].Value.TrimStart('$'), CultureInfo.InvariantCulture);
                int c2 = c1, r2 = r1;
                if (m.Groups["c2"].Success)
                {
                    c2 = ColumnNumber(m.Groups["c2"].Value);
                    r2 = int.Parse(m.Groups["r2"].Value.TrimStart('$'), CultureInfo.InvariantCulture);
                }
                r = new Rect(r1, c1, r2, c2);
            }
            else if (m.Groups["cc1"].Success)
            {
                r = new Rect(1, ColumnNumber(m.Groups["cc1"].Value), Rect.MaxRow, ColumnNumber(m.Groups["cc2"].Value));
            }
            else
            {
                r = new Rect(int.Parse(m.Groups["rr1"].Value.TrimStart('$'), CultureInfo.InvariantCulture), 1,
                             int.Parse(m.Groups["rr2"].Value.TrimStart('$'), CultureInfo.InvariantCulture), Rect.MaxCol);
            }
            return r.IsValid ? r : (Rect?)null;
        }

        /// <summary>Splits "Sheet!A1" or "'My sheet'!A1" into sheet (null if none) and the rest.</summary>
        public static void SplitSheet(string text, out string sheet, out string rest)
        {
            text = text.Trim();
            sheet = null;
            rest = text;
            if (text.StartsWith("'"))
            {
                int i = 1;
                var sb = new StringBuilder();
                while (i < text.Length)
                {
                    if (text[i] == '\'')
                    {
                        if (i + 1 < text.Length && text[i + 1] == '\'')
                        {
                            sb.Append('\'');
                            i += 2;
                            continue;
                        }
                        break;
                    }
                    sb.Append(text[i++]);
                }
                if (i + 1 < text.Length && text[i + 1] == '!')
                {
                    sheet = sb.ToString();
                    rest = text.Substring(i + 2);
                }
                return;
            }
            int bang = text.LastIndexOf('!');
            if (bang > 0)
            {
                sheet = text.Substring(0, bang);
                rest = text.Substring(bang + 1);
            }
        }

        public static string QuoteSheet(string sheet)
        {
            if (Regex.IsMatch(sheet, @"^[A-Za-z_][A-Za-z0-9_.]*$") && ParseArea(sheet + "1") == null)
            {
                return sheet;
            }
            return "'" + sheet.Replace("'", "''") + "'";
        }

        public static string Format(Rect r, bool rowAbs, bool colAbs)
        {
            string rd = rowAbs ? "$" : "", cd = colAbs ? "$" : "";
            // A rectangle that covers the whole sheet passes neither check, so this stub writes it
            // as a cell pair, $A$1:$XFD$1048576 when both flags are set. Excel's Address gives
            // $1:$1048576 for the whole sheet instead.
            if (r.IsEntireCols && !r.IsEntireRows)
            {
                return cd + ColumnName(r.C1) + ":" + cd + ColumnName(r.C2);
            }
            if (r.IsEntireRows && !r.IsEntireCols)
            {
                return rd + r.R1 + ":" + rd + r.R2;
            }
            string first = cd + ColumnName(r.C1) + rd + r.R1;
            if (r.R1 == r.R2 && r.C1 == r.C2)
            {
                return first;
            }
            return first + ":" + cd + ColumnName(r.C2) + rd + r.R2;
        }
    }
}
