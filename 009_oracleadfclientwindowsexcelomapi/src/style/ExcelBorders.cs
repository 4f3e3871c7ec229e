/*
 * Captures the six border edges of a style as serializable ExcelBorder objects and writes them
 * back onto another Borders collection. An edge whose line style is none is stored as null, and
 * Apply skips null edges. As a result only drawn edges travel through serialization, and applying
 * never removes an edge that the target already shows.
 */
using System;
using Excel = Microsoft.Office.Interop.Excel;

namespace oracle.adf.client.windows.excel.om.api.style
{
    [Serializable]
    public sealed class ExcelBorders
    {
        public ExcelBorder TopEdge;
        public ExcelBorder LeftEdge;
        public ExcelBorder BottomEdge;
        public ExcelBorder RightEdge;
        public ExcelBorder UpDiagonal;
        public ExcelBorder DownDiagonal;

        private ExcelBorders()
        {
        }

        /// <summary>
        /// Each edge is read first and then dropped if it has no line. For example, a style with
        /// only a bottom line ends up with BottomEdge set and the other five fields null.
        /// </summary>
        internal ExcelBorders(Excel.Borders borders)
        {
            TopEdge = new ExcelBorder(GetBorder(borders, ExcelBorderIndex.Top));

            if (TopEdge.LineStyle == Excel.XlLineStyle.xlLineStyleNone)
            {
                TopEdge = null;
            }

            LeftEdge = new ExcelBorder(GetBorder(borders, ExcelBorderIndex.Left));

            if (LeftEdge.LineStyle == Excel.XlLineStyle.xlLineStyleNone)
            {
                LeftEdge = null;
            }

            BottomEdge = new ExcelBorder(GetBorder(borders, ExcelBorderIndex.Bottom));

            if (BottomEdge.LineStyle == Excel.XlLineStyle.xlLineStyleNone)
            {
                BottomEdge = null;
            }

            RightEdge = new ExcelBorder(GetBorder(borders, ExcelBorderIndex.Right));

            if (RightEdge.LineStyle == Excel.XlLineStyle.xlLineStyleNone)
            {
                RightEdge = null;
            }

            UpDiagonal = new ExcelBorder(GetBorder(borders, ExcelBorderIndex.DiagonalUp));

            if (UpDiagonal.LineStyle == Excel.XlLineStyle.xlLineStyleNone)
            {
                UpDiagonal = null;
            }

            DownDiagonal = new ExcelBorder(GetBorder(borders, ExcelBorderIndex.DiagonalDown));

            if (DownDiagonal.LineStyle == Excel.XlLineStyle.xlLineStyleNone)
            {
                DownDiagonal = null;
            }
        }

        internal void Apply(Excel.Borders borders)
        {
            if (TopEdge != null)
            {
                TopEdge.Apply(GetBorder(borders, ExcelBorderIndex.Top));
            }

            if (LeftEdge != null)
            {
                LeftEdge.Apply(GetBorder(borders, ExcelBorderIndex.Left));
            }

            if (BottomEdge != null)
            {
                BottomEdge.Apply(GetBorder(borders, ExcelBorderIndex.Bottom));
            }

            if (RightEdge != null)
            {
                RightEdge.Apply(GetBorder(borders, ExcelBorderIndex.Right));
            }

            if (UpDiagonal != null)
            {
                UpDiagonal.Apply(GetBorder(borders, ExcelBorderIndex.DiagonalUp));
            }

            if (DownDiagonal != null)
            {
                DownDiagonal.Apply(GetBorder(borders, ExcelBorderIndex.DiagonalDown));
            }
        }

        /// <summary>
        /// Casts the enum number straight to Excel.XlBordersIndex, so ExcelBorderIndex values must
        /// equal that enumeration's members for the right edge to be picked; DefaultStyleUtils
        /// resolves edges the same way.
        /// </summary>
        internal static Excel.Border GetBorder(Excel.Borders borders, ExcelBorderIndex index)
        {
            return borders[(Excel.XlBordersIndex)index];
        }
    }
}
