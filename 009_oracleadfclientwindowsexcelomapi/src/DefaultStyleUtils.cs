/*
 * Creates named cell styles in a workbook for form and table parts. Every public Create method
 * starts from CreateDefaultStyle, which adds the style through workbook.AddNewStyle with a shared
 * base: Helvetica 9, vertically centred, wrapped, white fill and locked, with number format left
 * out. Each method then overrides font, fill, alignment, borders or locking for its kind of cell.
 * Colours are given as RGB and converted by GetExcelColorValue into the integer that Excel's Color
 * properties take. The methods return nothing; the result lives in the workbook under styleName.
 */
using Excel = Microsoft.Office.Interop.Excel;
using Drawing = System.Drawing;

namespace oracle.adf.client.windows.excel.om.api
{
    public static class DefaultStyleUtils
    {
        /// <summary>
        /// Internal, so other code in the assembly can read the default font name.
        /// </summary>
        internal const string AdfdiDefaultFontName = "Helvetica";
        /// <summary>
        /// Base point size; other styles derive their sizes from it: headers 10, branding 11, form
        /// sub-headers 12, form headers 14.
        /// </summary>
        private const int AdfdiDefaultFontSize = 9;
        /// <summary>
        /// GetBorder casts these numbers straight to Excel.XlBordersIndex, so the values are what
        /// reach the Borders indexer.
        /// </summary>
        private enum ExcelBorderIndex
        {
            Left = 1,
            Right = 2,
            Top = 3,
            Bottom = 4,
            DiagonalDown = 5,
            DiagonalUp = 6
        }
        
        /*
         * Seeded excel color values
         */
        private static readonly int DefaultFill = GetExcelColorValue(255, 255, 255);
        /// <summary>
        /// Fill colours as RGB parts; each is converted once, when the class is first used.
        /// </summary>
        private static readonly int InputFill = GetExcelColorValue(252, 253, 254);
        private static readonly int ColumnHeaderFill = GetExcelColorValue(242, 244, 247);
        private static readonly int SpecialCellFill = GetExcelColorValue(247, 249, 252);
        private static readonly int ReadOnlyCellFill = GetExcelColorValue(249, 249, 249);
        private static readonly int BrandingAreaFill = GetExcelColorValue(245, 245, 245);

        /// <summary>
        /// Border colours, set through SetBoxBorders or SetBorder.
        /// </summary>
        private static readonly int HeaderBorder = GetExcelColorValue(214, 223, 230);
        private static readonly int DataCellBorder = GetExcelColorValue(238, 238, 238);
        private static readonly int InputBorder = GetExcelColorValue(223, 228, 231);
        private static readonly int BrandingAreaBorder = GetExcelColorValue(219, 219, 219);

        /// <summary>
        /// Text colours; DefaultText is set on the base style, and the others are set by the
        /// specific styles.
        /// </summary>
        private static readonly int DefaultText = GetExcelColorValue(51, 51, 51);
        private static readonly int HeaderText = GetExcelColorValue(0, 0, 0);
        private static readonly int ToggleableCellText = GetExcelColorValue(99, 174, 238);
        private static readonly int PromptText = GetExcelColorValue(79, 79, 79);
        private static readonly int BrandingAreaText = GetExcelColorValue(69, 69, 69);
        private static readonly int FormHeaderText = GetExcelColorValue(37, 37, 37);

        /// <summary>
        /// The Include flags choose which groups of properties the style applies to a cell.
        /// IncludeNumber is false, so cells keep their own number format. IncludeBorder is true,
        /// but no edges are set here; callers add borders. Locked is true, so cells are locked
        /// while their sheet is protected unless a caller unlocks them.
        /// </summary>
        private static Excel.Style CreateDefaultStyle(ExcelWorkbook workbook, string styleName)
        {
            Excel.Style newStyle = workbook.AddNewStyle(styleName);
            newStyle.IncludeAlignment = true;

            newStyle.VerticalAlignment = Excel.XlVAlign.xlVAlignCenter;

            // Enable text wrap by default; Components that need it disabled must handle that *after* calling
            // this method.
            newStyle.WrapText = true;

            newStyle.IncludeFont = true;
            Excel.Font font = newStyle.Font;
            font.Name = AdfdiDefaultFontName;
            font.Size = AdfdiDefaultFontSize;
            font.Color = DefaultText;

            newStyle.IncludeNumber = false;

            newStyle.IncludePatterns = true;
            newStyle.Interior.Color = DefaultFill;

            newStyle.IncludeBorder = true;

            newStyle.IncludeProtection = true;
            newStyle.Locked = true;
            
            return newStyle;
        }

        /// <summary>
        /// Turning off IncludePatterns and IncludeBorder makes the label leave the cell's own fill
        /// and borders alone; the text is bold prompt colour, right aligned, with indent 1.
        /// </summary>
        public static void CreateFormLabelStyle(ExcelWorkbook workbook, string styleName)
        {
            Excel.Style newStyle = CreateDefaultStyle(workbook, styleName);
            newStyle.IncludePatterns = false;
            newStyle.IncludeBorder   = false;
            newStyle.Font.Color      = PromptText;
            newStyle.Font.Bold       = true;
            newStyle.HorizontalAlignment = Excel.XlHAlign.xlHAlignRight;
            newStyle.IndentLevel = 1;
        }

        /// <summary>
        /// The one form style that is editable: Locked is false, and it has a near-white input fill
        /// and a thin box border.
        /// </summary>
        public static void CreateFormInputTextStyle(ExcelWorkbook workbook, string styleName)
        {
            Excel.Style newStyle = CreateDefaultStyle(workbook, styleName);
            
            newStyle.HorizontalAlignment  = Excel.XlHAlign.xlHAlignLeft;
            newStyle.Interior.Color    = InputFill;
            SetBoxBorders(newStyle, Excel.XlLineStyle.xlContinuous, Excel.XlBorderWeight.xlThin, InputBorder);
            newStyle.Locked = false;
        }

        /// <summary>
        /// No fill or border from the style, left aligned; it stays locked from the base.
        /// </summary>
        public static void CreateFormOutputTextStyle(ExcelWorkbook workbook, string styleName)
        {
            Excel.Style newStyle = CreateDefaultStyle(workbook, styleName);
            newStyle.IncludePatterns = false;
            newStyle.IncludeBorder   = false;
            newStyle.HorizontalAlignment  = Excel.XlHAlign.xlHAlignLeft;
        }

        /// <summary>
        /// Bold black text at size 10 (9 + 1), header fill and thin box borders.
        /// </summary>
        public static void CreateTableHeaderStyle(ExcelWorkbook workbook, string styleName)
        {
            Excel.Style newStyle = CreateDefaultStyle(workbook, styleName);
            newStyle.Font.Color      = HeaderText;
            newStyle.Font.Bold       = true;
            newStyle.Font.Size       = AdfdiDefaultFontSize + 1;

            newStyle.Interior.Color = ColumnHeaderFill;
            SetBoxBorders(newStyle, Excel.XlLineStyle.xlContinuous, Excel.XlBorderWeight.xlThin, HeaderBorder);
        }

        /// <summary>
        /// Keeps the white base fill, adds light thin borders and unlocks the cell for editing.
        /// </summary>
        public static void CreateTableDataCellStyle(ExcelWorkbook workbook, string styleName)
        {
            Excel.Style newStyle = CreateDefaultStyle(workbook, styleName);
            SetBoxBorders(newStyle, Excel.XlLineStyle.xlContinuous, Excel.XlBorderWeight.xlThin, DataCellBorder);
            newStyle.Locked = false;
        }

        /// <summary>
        /// Centred text in the toggle colour on the special fill; it stays locked.
        /// </summary>
        public static void CreateTableIndicatorCellStyle(ExcelWorkbook workbook, string styleName)
        {
            Excel.Style newStyle = CreateDefaultStyle(workbook, styleName);
            newStyle.Font.Color       = ToggleableCellText;
            newStyle.HorizontalAlignment  = Excel.XlHAlign.xlHAlignCenter;

            newStyle.Interior.Color = SpecialCellFill;
            SetBoxBorders(newStyle, Excel.XlLineStyle.xlContinuous, Excel.XlBorderWeight.xlThin, DataCellBorder);
        }

        /// <summary>
        /// Same layout as the indicator style but with black text.
        /// </summary>
        public static void CreateTableStatusCellStyle(ExcelWorkbook workbook, string styleName)
        {
            Excel.Style newStyle = CreateDefaultStyle(workbook, styleName);
            newStyle.Font.Color = HeaderText;
            newStyle.HorizontalAlignment = Excel.XlHAlign.xlHAlignCenter;

            newStyle.Interior.Color = SpecialCellFill;
            SetBoxBorders(newStyle, Excel.XlLineStyle.xlContinuous, Excel.XlBorderWeight.xlThin, DataCellBorder);
        }

        /// <summary>
        /// Turns off wrapping and turns on shrink-to-fit, so a long key stays on one line and is
        /// scaled down to fit.
        /// </summary>
        public static void CreateTableKeyCellStyle(ExcelWorkbook workbook, string styleName)
        {
            Excel.Style newStyle = CreateDefaultStyle(workbook, styleName);
            newStyle.Font.Color = HeaderText;
            newStyle.WrapText = false;
            newStyle.ShrinkToFit = true;

            newStyle.Interior.Color = SpecialCellFill;
            SetBoxBorders(newStyle, Excel.XlLineStyle.xlContinuous, Excel.XlBorderWeight.xlThin, DataCellBorder);
        }

        /// <summary>
        /// Grey read-only fill with data-cell borders; it stays locked from the base.
        /// </summary>
        public static void CreateTableROCellStyle(ExcelWorkbook workbook, string styleName)
        {
           Excel.Style newStyle = CreateDefaultStyle(workbook, styleName);

           newStyle.Interior.Color = ReadOnlyCellFill;
           SetBoxBorders(newStyle, Excel.XlLineStyle.xlContinuous, Excel.XlBorderWeight.xlThin, DataCellBorder);
        }

        /// <summary>
        /// Bold size 11, no wrap, and only a thick bottom edge; the other edges are not set.
        /// </summary>
        public static void CreateBrandingAreaStyle(ExcelWorkbook workbook, string styleName)
        {
            Excel.Style newStyle = CreateDefaultStyle(workbook, styleName);
            newStyle.Font.Color = BrandingAreaText;
            newStyle.Font.Size = AdfdiDefaultFontSize + 2;
            newStyle.Font.Bold = true;

            newStyle.WrapText = false;

            newStyle.Interior.Color = BrandingAreaFill;
            SetBorder(newStyle, ExcelBorderIndex.Bottom, Excel.XlLineStyle.xlContinuous, Excel.XlBorderWeight.xlThick, BrandingAreaBorder);
        }

        /// <summary>
        /// Shared base for the two header sizes; it returns the style so each caller sets its own
        /// font size. Text sits at the bottom of the cell, with no fill or border.
        /// </summary>
        private static Excel.Style GetFormHeaderStyle(ExcelWorkbook workbook, string styleName)
        {
            Excel.Style newStyle = CreateDefaultStyle(workbook, styleName);
            newStyle.IncludePatterns = false;
            newStyle.IncludeBorder   = false;
            newStyle.Font.Color      = FormHeaderText;
            newStyle.Font.Bold       = true;
            newStyle.HorizontalAlignment = Excel.XlHAlign.xlHAlignLeft;
            newStyle.VerticalAlignment = Excel.XlVAlign.xlVAlignBottom;
            newStyle.IndentLevel = 1;
            return newStyle;
        }

        public static void CreateFormHeaderStyle(ExcelWorkbook workbook, string styleName)
        {
            Excel.Style newStyle = GetFormHeaderStyle(workbook, styleName);
            // 9 + 5 = 14 point.
            newStyle.Font.Size = AdfdiDefaultFontSize + 5;
        }

        public static void CreateFormSubHeaderStyle(ExcelWorkbook workbook, string styleName)
        {
            Excel.Style newStyle = GetFormHeaderStyle(workbook, styleName);
            // 9 + 3 = 12 point.
            newStyle.Font.Size = AdfdiDefaultFontSize + 3;
        }

        /// <summary>
        /// Applies the same line, weight and colour to the four outer edges; diagonals are
        /// untouched.
        /// </summary>
        private static void SetBoxBorders(Excel.Style style, Excel.XlLineStyle lineStyle, Excel.XlBorderWeight weight, int color)
        {
            SetBorder(style, ExcelBorderIndex.Top, lineStyle, weight, color);
            SetBorder(style, ExcelBorderIndex.Bottom, lineStyle, weight, color);
            SetBorder(style, ExcelBorderIndex.Left, lineStyle, weight, color);
            SetBorder(style, ExcelBorderIndex.Right, lineStyle, weight, color);
        }

        private static void SetBorder(Excel.Style style, ExcelBorderIndex index, Excel.XlLineStyle lineStyle,
                                      Excel.XlBorderWeight weight, int color)
        {
            Excel.Border border = GetBorder(style.Borders, index);
            border.LineStyle = lineStyle;
            border.Weight = weight;
            border.Color = color;
        }

        /// <summary>
        /// Passes blue as red and red as blue, so red lands in the low byte, the layout Excel's
        /// Color reads. FromArgb's three-argument form sets alpha to 255, and the result keeps it:
        /// (242, 244, 247) gives 0xFFF7F4F2, a negative int. ExcelStyle.GetExcelColorValue masks
        /// this byte off.
        /// </summary>
        internal static int GetExcelColorValue(int red, int green, int blue)
        {
            // Excel covers purposely the RED-BLUE reverse order
            return Drawing.Color.FromArgb(blue, green, red).ToArgb();
        }

        private static Excel.Border GetBorder(Excel.Borders borders, ExcelBorderIndex index)
        {
            return borders[(Excel.XlBordersIndex)index];
        } 
    }
}
