/*
 * Wraps an interop Excel.Style and exposes its groups of properties (number, alignment, font,
 * border, patterns, interior, protection) as getters and setters that pass straight through. Every
 * change therefore applies at once to the workbook's style and to the cells that use it. The
 * constructor is internal, so only code in this assembly can wrap a style. One Alignment enum
 * serves both the horizontal and vertical setters, and each ignores values that do not belong to
 * its axis. Colours are integers in Excel's layout, as produced by GetExcelColorValue.
 */
using Excel = Microsoft.Office.Interop.Excel;
using Drawing = System.Drawing;

namespace oracle.adf.client.windows.excel.om.api
{
    public sealed class ExcelStyle
    {
        /// <summary>
        /// Left and Right only take effect horizontally, Top and Bottom only vertically, and Center
        /// works for both.
        /// </summary>
        public enum Alignment
        {
            Left,
            Right,
            Center,
            Top,
            Bottom
        }

        /// <summary>
        /// Cast directly to Excel.XlBordersIndex by GetBorder, so these numbers are what the
        /// Borders indexer receives.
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

        /// <summary>
        /// Every member reads and writes through this object; nothing is cached here.
        /// </summary>
        private Excel.Style InteropStyle;

        internal ExcelStyle(Excel.Style interopStyle)
        {
            InteropStyle = interopStyle;
        }

        #region Number
        public bool IncludeNumber
        {
            get { return InteropStyle.IncludeNumber; }
            set { InteropStyle.IncludeNumber = value; }
        }

        public string NumberFormat
        {
            get { return InteropStyle.NumberFormat; }
            set { InteropStyle.NumberFormat = value; }
        }
        #endregion

        #region Alignment

        public bool IncludeAlignment
        {
            get { return InteropStyle.IncludeAlignment; }
            set { InteropStyle.IncludeAlignment = value; }
        }

        /// <summary>
        /// Write-only; Top or Bottom match no case and leave the current alignment unchanged
        /// without an error.
        /// </summary>
        public Alignment HorizontalAlignment
        {
            set
            {
                switch (value)
                {
                    case Alignment.Left:
                        InteropStyle.HorizontalAlignment = Excel.XlHAlign.xlHAlignLeft;
                        break;
                    case Alignment.Right:
                        InteropStyle.HorizontalAlignment = Excel.XlHAlign.xlHAlignRight;
                        break;
                    case Alignment.Center:
                        InteropStyle.HorizontalAlignment = Excel.XlHAlign.xlHAlignCenter;
                        break;
                }
            }
        }

        /// <summary>
        /// Write-only; Left or Right match no case and leave the current alignment unchanged.
        /// </summary>
        public Alignment VerticalAlignment
        {
            set
            {
                switch (value)
                {
                    case Alignment.Top:
                        InteropStyle.VerticalAlignment = Excel.XlVAlign.xlVAlignTop;
                        break;
                    case Alignment.Center:
                        InteropStyle.VerticalAlignment = Excel.XlVAlign.xlVAlignCenter;
                        break;
                    case Alignment.Bottom:
                        InteropStyle.VerticalAlignment = Excel.XlVAlign.xlVAlignBottom;
                        break;
                }
            }
        }

        public bool WrapText
        {
            get { return InteropStyle.WrapText; }
            set { InteropStyle.WrapText = value; }
        }

        public bool ShrinkToFit
        {
            get { return InteropStyle.ShrinkToFit; }
            set { InteropStyle.ShrinkToFit = value; }
        }
        
        public int IndentLevel
        {
            get { return InteropStyle.IndentLevel; }
            set { InteropStyle.IndentLevel = value; }
        }
        #endregion

        #region Font
        /// <summary>
        /// Takes an Excel-layout colour integer such as GetExcelColorValue returns, not a
        /// System.Drawing ARGB value.
        /// </summary>
        public int FontColor
        {
            get { return InteropStyle.Font.Color; }
            set { InteropStyle.Font.Color = value; }
        }

        public bool FontBold
        {
            get { return InteropStyle.Font.Bold; }
            set { InteropStyle.Font.Bold = value; }
        }

        public int FontSize
        {
            get { return InteropStyle.Font.Size; }
            set { InteropStyle.Font.Size = value; }
        }

        public string FontName
        {
            get { return InteropStyle.Font.Name; }
            set { InteropStyle.Font.Name = value; }
        }

        /// <summary>
        /// Turns on IncludeFont first so the font is applied to cells; the single font properties
        /// above do not touch IncludeFont.
        /// </summary>
        public void SetFont(string fontName, int fontSize, int fontColor)
        {
            InteropStyle.IncludeFont = true;
            Excel.Font font = InteropStyle.Font;
            font.Name = fontName;
            font.Size = fontSize;
            font.Color = fontColor;
        }
        #endregion

        #region Border
        public bool IncludeBorder
        {
            get { return InteropStyle.IncludeBorder; }
            set { InteropStyle.IncludeBorder = value; }
        }
        /// <summary>
        /// Converts and delegates; for example (214, 223, 230) becomes 0xE6DFD6 = 15130582.
        /// </summary>
        public void SetBoxBorders(int red, int green, int blue)
        {
            int color = GetExcelColorValue(red, green, blue);
            SetBoxBorders(color);
        }

        /// <summary>
        /// Always thin and continuous on the four outer edges; IncludeBorder is not changed here.
        /// </summary>
        public void SetBoxBorders(int excelColor)
        {
            Excel.Borders borders = InteropStyle.Borders;
            ConfigureBorder(borders, ExcelBorderIndex.Top, excelColor);
            ConfigureBorder(borders, ExcelBorderIndex.Bottom, excelColor);
            ConfigureBorder(borders, ExcelBorderIndex.Left, excelColor);
            ConfigureBorder(borders, ExcelBorderIndex.Right, excelColor);
        }

        private static void ConfigureBorder(Excel.Borders borders, ExcelBorderIndex borderIndex, int color)
        {
            Excel.Border border = GetBorder(borders, borderIndex);
            border.LineStyle = Excel.XlLineStyle.xlContinuous;
            border.Weight = Excel.XlBorderWeight.xlThin;
            border.Color = color;
        }

        private static Excel.Border GetBorder(Excel.Borders borders, ExcelBorderIndex index)
        {
            return borders[(Excel.XlBordersIndex)index];
        }
        #endregion

        #region Patterns
        public bool IncludePatterns
        {
            get { return InteropStyle.IncludePatterns; }
            set { InteropStyle.IncludePatterns = value; }
        }
        #endregion

        #region Interior
        public int InteriorColor
        {
            get { return (int)InteropStyle.Interior.Color; }
            set { InteropStyle.Interior.Color = value; }
        }
        #endregion

        #region Protection
        public bool IncludeProtection
        {
            get { return InteropStyle.IncludeProtection; }
            set { InteropStyle.IncludeProtection = value; }
        }

        /// <summary>
        /// Only has an effect on cells while their sheet is protected.
        /// </summary>
        public bool Locked
        {
            get { return InteropStyle.Locked; }
            set { InteropStyle.Locked = value; }
        }
        #endregion
        
        /// <summary>
        /// Swaps red and blue and masks off the alpha byte: (242, 244, 247) goes to FromArgb(247,
        /// 244, 242), which is 0xFFF7F4F2, and the mask gives 0x00F7F4F2 = 16250098 = 242 + 244·256
        /// + 247·65536.
        /// </summary>
        public static int GetExcelColorValue(int red, int green, int blue)
        {
            // Excel covers purposely the RED-BLUE reverse order
            return Drawing.Color.FromArgb(blue, green, red).ToArgb() & 0x00FFFFFF;
        }
    }
}
