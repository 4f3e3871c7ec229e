/*
 * Builds the add-in's named cell styles in a workbook. Every public Create method starts from
 * CreateDefaultStyle, which adds the named style with a fixed font, wrapping and locked
 * protection. Each Create method then adds font colour, alignment, borders and fills on top. Some
 * styles build on others through private Get methods that return the style so another method can
 * keep changing it: the flag column builds on the table cell, and the read-only cell relocks the
 * table cell. Colours reach Excel as integers made by GetExcelColorValue, and all borders and
 * gradients go through SetBorder and SetLinearGradientFill.
 */
using System.Drawing;
using Excel = Microsoft.Office.Interop.Excel;

namespace oracle.adf.client.windows.excel.om.api.style
{
    public static class DefaultStyleUtils
    {
        /// <summary>
        /// Every style made here carries this font and size, because CreateDefaultStyle sets both
        /// and includes the font in the style.
        /// </summary>
        private const string AdfdiDefaultFontName = "Tahoma";
        private const int AdfdiDefaultFontSize = 10;

        /// <summary>
        /// These colours are shared by several styles and are already packed in the integer layout
        /// that Excel expects; see GetExcelColorValue for how the channels are arranged.
        /// </summary>
        private static readonly int FormFillColor = GetExcelColorValue(235, 239, 245);
        private static readonly int TableGridLineColor = GetExcelColorValue(167, 169, 174);
        private static readonly int DataFontColor = GetExcelColorValue(51, 51, 51);
        private static readonly int WhiteColor = GetExcelColorValue(255, 255, 255);
        private static readonly int GradientDarkColor = GetExcelColorValue(232, 235, 240);
        private static readonly int TriangleColor = GetExcelColorValue(77, 175, 255);
        private static readonly int LightestGrayColor = GetExcelColorValue(242, 242, 242);
        private static readonly int HalfBlackColor = GetExcelColorValue(128, 128, 128);

        /// <summary>
        /// GetBorder casts these numbers straight to Excel.XlBordersIndex, so each value must equal
        /// the matching member of that enumeration; changing a number selects a different edge.
        /// </summary>
        private enum ExcelBorderIndex
        {
            Left = 1,
            Right = 2,
            Top = 3,
            Bottom = 4,
            DiagonalDown = 5,
            DiagonalUp = 6,
        }

        /// <summary>
        /// Each value is the gradient angle in degrees passed to LinearGradient.Degree. With
        /// TopToBottom (90), the first colour stop sits at the top of the cell and the second at
        /// the bottom.
        /// </summary>
        private enum GradientOrientation
        {
            LeftToRight = 0,
            TopToBottom = 90,
            RightToLeft = 180,
            BottonToTop = 270,
        }

        /// <summary>
        /// Each Include flag decides whether applying the style overwrites that attribute of a
        /// cell. Alignment, font, fill, border and protection are carried, while IncludeNumber
        /// false leaves each cell's own number format alone. Locked is true, so cells with these
        /// styles are read-only once the sheet is protected; editable styles set it back to false
        /// afterwards.
        /// </summary>
        private static Excel.Style CreateDefaultStyle(ExcelWorkbook workbook, string styleName)
        {
            Excel.Style style = workbook.AddNewStyle(styleName);
            style.IncludeAlignment = true;
            style.WrapText = true;
            style.IncludeFont = true;
            Excel.Font stylefont = style.Font;
            stylefont.Name = AdfdiDefaultFontName;
            stylefont.Size = AdfdiDefaultFontSize;
            style.IncludeNumber = false;
            style.IncludePatterns = true;
            style.IncludeBorder = true;
            style.IncludeProtection = true;
            style.Locked = true;
            return style;
        }

        public static void CreateCellLabelStyle(ExcelWorkbook workbook, string styleName)
        {
            Excel.Style style = CreateDefaultStyle(workbook, styleName);
            style.Font.Color = GetExcelColorValue(83, 71, 65);
            style.HorizontalAlignment = Excel.XlHAlign.xlHAlignRight;
            style.IndentLevel = 1;
            style.Interior.Color = FormFillColor;
        }

        /// <summary>
        /// This is the only form style left unlocked, so users can type into it on a protected
        /// sheet. The top and left edges use the darker gray and the right and bottom edges the
        /// lighter one, over a fill that runs from light gray at the top to white.
        /// </summary>
        public static void CreateCellInputTextStyle(ExcelWorkbook workbook, string styleName)
        {
            Excel.Style style = CreateDefaultStyle(workbook, styleName);
            style.Font.Color = DataFontColor;

            SetBorder(style, ExcelBorderIndex.Left, Excel.XlLineStyle.xlContinuous,
                    Excel.XlBorderWeight.xlThin, GetExcelColorValue(174, 180, 189));
            SetBorder(style, ExcelBorderIndex.Top, Excel.XlLineStyle.xlContinuous,
                    Excel.XlBorderWeight.xlThin, GetExcelColorValue(174, 180, 189));
            SetBorder(style, ExcelBorderIndex.Right, Excel.XlLineStyle.xlContinuous,
                    Excel.XlBorderWeight.xlThin, GetExcelColorValue(224, 227, 232));
            SetBorder(style, ExcelBorderIndex.Bottom, Excel.XlLineStyle.xlContinuous,
                    Excel.XlBorderWeight.xlThin, GetExcelColorValue(224, 227, 232));
            SetLinearGradientFill(style, GradientOrientation.TopToBottom,
                    GetExcelColorValue(240, 242, 242), WhiteColor);
            style.Locked = false;
        }

        public static void CreateCellOutputTextStyle(ExcelWorkbook workbook, string styleName)
        {
            Excel.Style style = CreateDefaultStyle(workbook, styleName);
            style.Font.Color = DataFontColor;
            style.Interior.Color = FormFillColor;
        }

        /// <summary>
        /// Wrapping is turned off here even though CreateDefaultStyle turned it on, so the bold
        /// text stays on one line. The fill runs from white at the top down to FormFillColor, and a
        /// thin gray line marks the upper edge.
        /// </summary>
        public static void CreateFormTopStyle(ExcelWorkbook workbook, string styleName)
        {
            Excel.Style style = CreateDefaultStyle(workbook, styleName);
            style.Font.Color = GetExcelColorValue(0, 61, 91);
            style.Font.Bold = true;
            style.IndentLevel = 1;
            style.WrapText = false;

            SetLinearGradientFill(style, GradientOrientation.TopToBottom, WhiteColor, FormFillColor);
            SetBorder(style, ExcelBorderIndex.Top, Excel.XlLineStyle.xlContinuous,
                    Excel.XlBorderWeight.xlThin, HalfBlackColor);
        }

        /// <summary>
        /// This mirrors the top style: the fill runs from FormFillColor down to a darker colour,
        /// and a gray line closes the bottom edge instead of the top.
        /// </summary>
        public static void CreateFormBottomStyle(ExcelWorkbook workbook, string styleName)
        {
            Excel.Style style = CreateDefaultStyle(workbook, styleName);
            SetLinearGradientFill(style, GradientOrientation.TopToBottom, FormFillColor, GetExcelColorValue(201, 210, 224));
            SetBorder(style, ExcelBorderIndex.Bottom, Excel.XlLineStyle.xlContinuous,
                    Excel.XlBorderWeight.xlThin, HalfBlackColor);
        }

        /// <summary>
        /// Text is centred both ways. The top and left edges are light and the bottom and right
        /// edges dark, over a white-to-darker gradient. CreateTableDoubleClickCellStyle uses the
        /// same colours but draws double thick top and bottom lines.
        /// </summary>
        public static void CreateFormDoubleClickCellStyle(ExcelWorkbook workbook, string styleName)
        {
            Excel.Style style = CreateDefaultStyle(workbook, styleName);
            style.Font.Color = DataFontColor;
            style.HorizontalAlignment = Excel.XlHAlign.xlHAlignCenter;
            style.VerticalAlignment = Excel.XlVAlign.xlVAlignCenter;
            SetLinearGradientFill(style, GradientOrientation.TopToBottom,
                    WhiteColor, GetExcelColorValue(178, 193, 220));

            SetBorder(style, ExcelBorderIndex.Top, Excel.XlLineStyle.xlContinuous,
                    Excel.XlBorderWeight.xlThin, GetExcelColorValue(230, 232, 236));
            SetBorder(style, ExcelBorderIndex.Left, Excel.XlLineStyle.xlContinuous,
                    Excel.XlBorderWeight.xlThin, GetExcelColorValue(230, 232, 236));
            SetBorder(style, ExcelBorderIndex.Bottom, Excel.XlLineStyle.xlContinuous,
                    Excel.XlBorderWeight.xlThin, GetExcelColorValue(134, 148, 161));
            SetBorder(style, ExcelBorderIndex.Right, Excel.XlLineStyle.xlContinuous,
                    Excel.XlBorderWeight.xlThin, GetExcelColorValue(134, 148, 161));
        }

        /// <summary>
        /// Public Create methods return nothing. Their private Get companions return the style so
        /// derived styles can start from it and change only what differs.
        /// </summary>
        public static void CreateTableHeaderStyle(ExcelWorkbook workbook, string styleName)
        {
            GetTableHeaderStyle(workbook, styleName);
        }

        /// <summary>
        /// Header cells are vertically centred, with a gradient from GradientDarkColor at the top
        /// to white. Thin boxes on all four sides use the same RGB values as TableGridLineColor.
        /// </summary>
        private static Excel.Style GetTableHeaderStyle(ExcelWorkbook workbook, string styleName)
        {
            Excel.Style style = CreateDefaultStyle(workbook, styleName);
            style.VerticalAlignment = Excel.XlVAlign.xlVAlignCenter;

            SetLinearGradientFill(style, GradientOrientation.TopToBottom, GradientDarkColor, WhiteColor);
            SetBoxBorders(style, Excel.XlLineStyle.xlContinuous,
                    Excel.XlBorderWeight.xlThin, GetExcelColorValue(167, 169, 174));
            return style;
        }

        /// <summary>
        /// This starts from the full header style and then overrides wrapping, horizontal alignment
        /// and font colour, so it keeps the header's gradient and borders.
        /// </summary>
        public static void CreateTableTriangleHeaderStyle(ExcelWorkbook workbook, string styleName)
        {
            Excel.Style style = GetTableHeaderStyle(workbook, styleName);
            style.WrapText = false;
            style.HorizontalAlignment = Excel.XlHAlign.xlHAlignCenter;
            style.Font.Color = TriangleColor;
        }

        public static void CreateTableCellStyle(ExcelWorkbook workbook, string styleName)
        {
            GetTableCellStyle(workbook, styleName);
        }

        /// <summary>
        /// This is the base for all table body styles. It is unlocked so table data can be edited
        /// on a protected sheet; GetTableCellROStyle locks it again.
        /// </summary>
        private static Excel.Style GetTableCellStyle(ExcelWorkbook workbook, string styleName)
        {
            Excel.Style style = CreateDefaultStyle(workbook, styleName);
            style.Font.Color = DataFontColor;
            SetBoxBorders(style, Excel.XlLineStyle.xlContinuous, Excel.XlBorderWeight.xlThin,
                    TableGridLineColor);
            style.Locked = false;
            return style;
        }

        public static void CreateTableFlagColumnStyle(ExcelWorkbook workbook, string styleName)
        {
            GetTableFlagColumnStyle(workbook, styleName);
        }

        /// <summary>
        /// This adds centred text in TriangleColor to an editable table cell;
        /// CreateTableChangedColumnStyle builds on it.
        /// </summary>
        private static Excel.Style GetTableFlagColumnStyle(ExcelWorkbook workbook, string styleName)
        {
            Excel.Style style =  GetTableCellStyle(workbook, styleName);
            style.Font.Color = TriangleColor;
            style.HorizontalAlignment = Excel.XlHAlign.xlHAlignCenter;
            style.VerticalAlignment = Excel.XlVAlign.xlVAlignCenter;
            return style;
        }

        /// <summary>
        /// Here the gradient runs left to right, unlike the top-to-bottom fills elsewhere:
        /// GradientDarkColor at the left edge, fading to white on the right.
        /// </summary>
        public static void CreateTableChangedColumnStyle(ExcelWorkbook workbook, string styleName)
        {
            Excel.Style style = GetTableFlagColumnStyle(workbook, styleName);
            SetLinearGradientFill(style, GradientOrientation.LeftToRight, GradientDarkColor, WhiteColor);
        }

        public static void CreateTableCellROStyle(ExcelWorkbook workbook, string styleName)
        {
            GetTableCellROStyle(workbook, styleName);
        }

        /// <summary>
        /// This relocks the editable table cell and gives it a solid fill with the same RGB values
        /// as FormFillColor. Borders and font colour still come from GetTableCellStyle.
        /// </summary>
        private static Excel.Style GetTableCellROStyle(ExcelWorkbook workbook, string styleName)
        {
            Excel.Style style = GetTableCellStyle(workbook, styleName);
            style.Locked = true;
            style.Interior.Color = GetExcelColorValue(235, 239, 245);
            return style;
        }

        /// <summary>
        /// The wrapping set by CreateDefaultStyle is cleared and ShrinkToFit turned on, so long
        /// keys are scaled to the column width rather than broken over lines.
        /// </summary>
        public static void CreateTableKeyCellStyle(ExcelWorkbook workbook, string styleName)
        {
            Excel.Style style = GetTableCellROStyle(workbook, styleName);
            style.WrapText = false;
            style.ShrinkToFit = true;
        }

        /// <summary>
        /// Unlike the table cell styles, this one stays locked. It draws its box borders in the
        /// near-white LightestGrayColor, so the grid lines are faint.
        /// </summary>
        public static void ConfigROTableDataStyle(ExcelWorkbook workbook, string styleName)
        {
            Excel.Style style = CreateDefaultStyle(workbook, styleName);
            style.Font.Color = DataFontColor;
            SetBoxBorders(style, Excel.XlLineStyle.xlContinuous,
                    Excel.XlBorderWeight.xlThin, LightestGrayColor);
        }

        /// <summary>
        /// Top and bottom edges get thick double lines and left and right edges thin continuous
        /// ones; the edge colours match CreateFormDoubleClickCellStyle.
        /// </summary>
        public static void CreateTableDoubleClickCellStyle(ExcelWorkbook workbook, string styleName)
        {
            Excel.Style style = CreateDefaultStyle(workbook, styleName);

            style.Font.Color = DataFontColor;
            style.HorizontalAlignment = Excel.XlHAlign.xlHAlignCenter;
            style.VerticalAlignment = Excel.XlVAlign.xlVAlignCenter;

            SetLinearGradientFill(style, GradientOrientation.TopToBottom, WhiteColor,
                    GetExcelColorValue(178, 193, 220));

            SetBorder(style, ExcelBorderIndex.Top, Excel.XlLineStyle.xlDouble,
                    Excel.XlBorderWeight.xlThick, GetExcelColorValue(230, 232, 236));
            SetBorder(style, ExcelBorderIndex.Bottom, Excel.XlLineStyle.xlDouble,
                    Excel.XlBorderWeight.xlThick, GetExcelColorValue(134, 148, 161));
            SetBorder(style, ExcelBorderIndex.Left, Excel.XlLineStyle.xlContinuous,
                    Excel.XlBorderWeight.xlThin, GetExcelColorValue(230, 232, 236));
            SetBorder(style, ExcelBorderIndex.Right, Excel.XlLineStyle.xlContinuous,
                    Excel.XlBorderWeight.xlThin, GetExcelColorValue(134, 148, 161));
        }

        /// <summary>
        /// This applies one line style, weight and colour to the four outer edges and leaves the
        /// diagonals untouched.
        /// </summary>
        private static void SetBoxBorders(Excel.Style style, Excel.XlLineStyle lineStyle,
                Excel.XlBorderWeight weight, int color)
        {
            SetBorder(style, ExcelBorderIndex.Top, lineStyle, weight, color);
            SetBorder(style, ExcelBorderIndex.Bottom, lineStyle, weight, color);
            SetBorder(style, ExcelBorderIndex.Left, lineStyle, weight, color);
            SetBorder(style, ExcelBorderIndex.Right, lineStyle, weight, color);
        }

        /// <summary>
        /// Resolves the edge through GetBorder, then sets line style, weight and colour on that
        /// Border object of the style.
        /// </summary>
        private static void SetBorder(Excel.Style style, ExcelBorderIndex index,
                Excel.XlLineStyle lineStyle, Excel.XlBorderWeight weight, int color)
        {
            Excel.Border border = GetBorder(style.Borders, index);
            border.LineStyle = lineStyle;
            border.Weight = weight;
            border.Color = color;
        }

        /// <summary>
        /// The pattern is set to a linear gradient first, so that Interior.Gradient returns an
        /// object that can be cast to LinearGradient. Existing stops are cleared so the fill has
        /// exactly two: color1 at position 0 and color2 at position 1. For example, Degree 90 with
        /// WhiteColor then FormFillColor shades from white at the top to FormFillColor at the
        /// bottom.
        /// </summary>
        private static void SetLinearGradientFill(Excel.Style style, int degrees, int color1, int color2)
        {
            Excel.Interior interior = style.Interior;
            interior.Pattern = Excel.XlPattern.xlPatternLinearGradient;

            Excel.LinearGradient gradient = (Excel.LinearGradient)interior.Gradient;
            gradient.Degree = degrees;
            gradient.ColorStops.Clear();

            Excel.ColorStop color = gradient.ColorStops.Add(0);
            color.Color = color1;
            color = gradient.ColorStops.Add(1);
            color.Color = color2;  
        }

        /// <summary>
        /// This typed overload lets callers pass a GradientOrientation, whose value is the angle in
        /// degrees.
        /// </summary>
        private static void SetLinearGradientFill(Excel.Style style, GradientOrientation degrees, int color1, int color2)
        {
            SetLinearGradientFill(style, (int)degrees, color1, color2);
        }

        /// <summary>
        /// Packs the channels so red lands in the lowest byte, the order Excel colour values use
        /// (red + 256·green + 65536·blue). Color.FromArgb(r, g, b) is given blue as its red
        /// argument, and ToArgb returns alpha, that red, green and blue from the high byte down.
        /// For example, (235, 239, 245) becomes 0xFFF5EFEB: red 235 in the low byte, blue 245 in
        /// the third byte, and alpha 255 on top, which makes the int negative. ExcelColor.RGBColor
        /// reverses this layout.
        /// </summary>
        internal static int GetExcelColorValue(int red, int green, int blue)
        {
            return Color.FromArgb(blue, green, red).ToArgb();
        }

        /// <summary>
        /// This uses the same cast as ExcelBorders.GetBorder: the enum's number is the index into
        /// the style's Borders collection.
        /// </summary>
        private static Excel.Border GetBorder(Excel.Borders borders, ExcelBorderIndex index)
        {
            return borders[(Excel.XlBordersIndex)index];
        }

        private static Excel.Border GetBorder(Excel.Style style, ExcelBorderIndex index)
        {
            return GetBorder(style.Borders, index);
        }
    }
}
