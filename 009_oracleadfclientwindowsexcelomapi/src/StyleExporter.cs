/*
 * Writes the workbook's custom cell styles to a JSON file that the user picks in a save dialog.
 * Export caches the active workbook and opens the file, then hands each style name to
 * ExportOneStyle. That method skips built-in styles and emits one object per style, using the
 * ExportFont, ExportFill, ExportBorders, ExportNumber and ExportProtection helpers for
 * sub-objects. The JSON is assembled by hand through the WriteNVP overloads, so commas and
 * escaping are decided line by line. The enum and color converters turn Excel interop values into
 * short strings.
 */
using Microsoft.Office.Interop.Excel;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace oracle.adf.client.windows.excel.om.api
{
    /// <summary>
    /// Exports style information in JSON.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public sealed class StyleExporter
    {
        #region Main method.

        public void Export()
        {
            // The workbook is cached in a field because ExportOneStyle reads it for every style
            // name.
            m_workbook = ExcelApplication.Instance.ActiveWorkbook;
            string fileName = String.Empty;

            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.Filter = "JSON (*.json)|*.json|All files (*.*)|*.*";
                dialog.Title = "Export Styles to JSON";
                dialog.AddExtension = true;
                dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                dialog.FileName = "adfdi-styles.json";

                // Nothing is written or logged unless the user confirms the dialog.
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    fileName = dialog.FileName;

                    Logger.CommonLogger.LogVerbose("Exporting styles to {0}", fileName);

                    // Passing false for append overwrites any existing file instead of adding to
                    // it.
                    using (StreamWriter sw = new StreamWriter(fileName, false, Encoding.UTF8))
                    {
                        sw.WriteLine("{");
                        sw.WriteLine("  \"styles\": [");

                        // The outer array has no comma logic of its own; ExportOneStyle prefixes
                        // every object after the first with a comma.
                        foreach (string name in m_workbook.GetAllStyleNames())
                        {
                            ExportOneStyle(sw, name);
                        }

                        sw.WriteLine("  ]");
                        sw.WriteLine("}");
                    }
                    Logger.CommonLogger.LogInfo("Exported styles to {0}", fileName);
                }
            }
        }

        #endregion

        #region Private methods.
        private void ExportOneStyle(StreamWriter sw, string styleName)
        {
            Style style = m_workbook.GetStyle(styleName);

            // Built-in styles return before anything is written, so they leave m_firstStyle
            // unchanged and cannot cause a stray comma.
            if (style.BuiltIn)
                return;

            // The first emitted object opens with "{" and each later one with ",{", which keeps
            // the array valid JSON.
            sw.WriteLine(m_firstStyle ? "{" : ",{");
            // Backslashes are escaped before quotes; in the other order, the backslash added for a
            // quote would itself be doubled. Example: a"b becomes a\"b.
            WriteNVP(sw, "name", style.Name.Replace("\\", "\\\\").Replace("\"", "\\\""));
            WriteNVP(sw, "verticalAlignment", ConvertVAlign(style.VerticalAlignment));
            WriteNVP(sw, "horizontalAlignment", ConvertHAlign(style.HorizontalAlignment));

            // Font is always written, while fill, borders, number and protection appear only when
            // the style includes them.
            ExportFont(sw, style.Font);
            ExportFill(sw, style);
            ExportBorders(sw, style);
            ExportNumber(sw, style);
            ExportProtection(sw, style);

            // wrapText is always the last member, which is why every sub-object above may close
            // with "},".
            WriteNVP(sw, "wrapText", style.WrapText, true);

            sw.WriteLine("}");

            m_firstStyle = false;
        }

        private static void ExportNumber(StreamWriter sw, Style style)
        {
            if (!style.IncludeNumber)
                return;

            sw.WriteLine("\"number\": {");
            WriteNVP(sw, "format", style.NumberFormat.Replace("\\", "\\\\").Replace("\"", "\\\""), true);
            sw.WriteLine("},");
        }

        private static void ExportProtection(StreamWriter sw, Style style)
        {
            if (!style.IncludeProtection)
                return;

            sw.WriteLine("\"protection\": {");
            WriteNVP(sw, "locked", style.Locked);
            WriteNVP(sw, "formulaHidden", style.FormulaHidden, true);
            sw.WriteLine("},");
        }

        private void ExportBorders(StreamWriter sw, Style style)
        {
            if (!style.IncludeBorder)
                return;

            sw.WriteLine("\"borders\": {");
            ExportOneBorder(sw, "edgeTop", style.Borders[XlBordersIndex.xlEdgeTop]);
            ExportOneBorder(sw, "edgeBottom", style.Borders[XlBordersIndex.xlEdgeBottom]);
            ExportOneBorder(sw, "edgeLeft", style.Borders[XlBordersIndex.xlEdgeLeft]);
            ExportOneBorder(sw, "edgeRight", style.Borders[XlBordersIndex.xlEdgeRight], true);
            sw.WriteLine("},");
        }

        private void ExportOneBorder(StreamWriter sw, string index, Border border, bool last = false)
        {
            // The doubled braces in the interpolated string emit one literal "{".
            sw.WriteLine($"\"{index}\": {{");
            WriteNVP(sw, "style", ConvertLineStyle((XlLineStyle)border.LineStyle));
            WriteNVP(sw,    "weight", ConvertBorderWeight((XlBorderWeight)border.Weight));
            WriteNVP(sw, "color", ConvertColor(border.Color), true);
            // Only the right edge passes last as true, so it is the only border object written
            // without a trailing comma.
            sw.WriteLine("}" + (last ? "" : ","));
        }

        private static string ConvertBorderWeight(XlBorderWeight weight)
        {
            // Drops the two-character prefix of the enum name, so xlThin becomes "thin" and
            // xlMedium becomes "medium".
            return weight.ToString().Substring(2).ToLowerInvariant();
        }

        private static string ConvertLineStyle(XlLineStyle lineStyle)
        {
            switch (lineStyle)
            {
                case XlLineStyle.xlDash:
                    return "dash";
                case XlLineStyle.xlDot:
                    return "dot";
                case XlLineStyle.xlDouble:
                    return "double";
                case XlLineStyle.xlLineStyleNone:
                    return "none";
                case XlLineStyle.xlContinuous:
                    return "continuous";
                case XlLineStyle.xlDashDot:
                    return "dashDot";
                case XlLineStyle.xlDashDotDot:
                    return "dashDotDot";
                case XlLineStyle.xlSlantDashDot:
                    return "slantDashDot";
            }

            // Default should not happen - but just in case throw a general exception
            throw new AdfdiException();
        }

        private void ExportFill(StreamWriter sw, Style style)
        {
            if (!style.IncludePatterns)
                return;

            sw.WriteLine("\"fill\": {");
            WriteNVP(sw, "color", ConvertColor(style.Interior.Color), true);
            sw.WriteLine("},");
        }

        private static string ConvertVAlign(XlVAlign xlVAlign)
        {
            // Drops the eight-character "xlVAlign" prefix, so xlVAlignTop becomes "top" and
            // xlVAlignCenter becomes "center".
            return xlVAlign.ToString().Substring(8).ToLowerInvariant();
        }

        private static string ConvertHAlign(XlHAlign xlHAlign)
        {
            switch (xlHAlign)
            {
                case XlHAlign.xlHAlignCenter:
                    return "center";
                case XlHAlign.xlHAlignDistributed:
                    return "distributed";
                case XlHAlign.xlHAlignGeneral:
                    return "general";
                case XlHAlign.xlHAlignJustify:
                    return "justify";
                case XlHAlign.xlHAlignLeft:
                    return "left";
                case XlHAlign.xlHAlignRight:
                    return "right";
                case XlHAlign.xlHAlignCenterAcrossSelection:
                    return "centerAcrossSelection";
                case XlHAlign.xlHAlignFill:
                    return "fill";
            }

            // Default should not happen - but just in case throw a general exception
            throw new AdfdiException();
        }

        private void ExportFont(StreamWriter sw, Microsoft.Office.Interop.Excel.Font font)
        {
            sw.WriteLine("\"font\": {");
            WriteNVP(sw, "name", font.Name.Replace("\\", "\\\\").Replace("\"", "\\\""));
            WriteNVP(sw, "size", font.Size);
            WriteNVP(sw, "color", ConvertColor(font.Color));
            WriteNVP(sw, "bold", font.Bold, true);
            sw.WriteLine("},");
        }

        private static string ConvertColor(double excelColor)
        {
            // Excel holds colors as red plus green times 256 plus blue times 65536. Color.FromArgb
            // reads the low byte as blue, so color.B holds Excel's red and color.R holds Excel's
            // blue. Writing B, G, R in that order therefore yields #RRGGBB. Example: Excel 255
            // gives B=255 and the output "#FF0000".
            Color color = Color.FromArgb(Convert.ToInt32(excelColor));
            return "#" + color.B.ToString("X2") + color.G.ToString("X2") + color.R.ToString("X2");
        }

        private static void WriteNVP(StreamWriter sw, string name, string value, bool last = false)
        {
            // The value is quoted but not escaped here, so callers escape free text such as names
            // and formats first.
            sw.WriteLine(
                string.Format("\"{0}\": \"{1}\"", name, value) +
                (last ? "" : ",")
            );
        }

        private static void WriteNVP(StreamWriter sw, string name, bool value, bool last = false)
        {
            // bool.ToString gives "True" or "False", and lowercasing turns these into the JSON
            // literals true and false.
            sw.WriteLine(
                string.Format("\"{0}\": {1}", name, value.ToString().ToLowerInvariant()) +
                (last ? "" : ",")
            );
        }

        private static void WriteNVP(StreamWriter sw, string name, double value, bool last = false)
        {
            // The invariant culture keeps a decimal point, for example 10.5 rather than 10,5, so
            // the number stays valid JSON in any locale.
            sw.WriteLine(
                string.Format(CultureInfo.InvariantCulture, "\"{0}\": {1}", name, value) +
                (last ? "" : ",")
            );
        }
        #endregion

        #region Private Members
        ExcelWorkbook m_workbook;
        /// <summary>
        /// Decides whether the next style object gets a leading comma; it is cleared after the
        /// first custom style is written.
        /// </summary>
        bool m_firstStyle = true;
        #endregion
    }
}
