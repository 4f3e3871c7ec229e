/*
 * Styles a sheet shape's text frame from an ExcelFrameStyle. ApplyFormat sets bold text and, if
 * word wrap is on, resizes the shape. It then applies padding, a two-color gradient, and a shadow
 * step that sets the line colors to a scheme color and applies shadow transparency. Color values
 * of -1 or lower skip their step, and the gradient is also skipped when Windows high-contrast mode
 * is on.
 */
using System;
using Microsoft.Office.Interop.Excel;
using System.Windows.Forms;
using Microsoft.Office.Core;

namespace oracle.adf.client.windows.excel.om.api
{
    internal static class FrameStyleFormatter
    {
        internal static void ApplyFormat(Shape shape, ExcelFrameStyle style)
        {
            TextFrame textFrame = shape.TextFrame;
            textFrame.Characters(Type.Missing, Type.Missing).Font.Bold = style.BoldText;
            
            if (style.WordWrap)
            {
                // AutoSize is turned on before Width and Height are read, so the resize below
                // starts from the size the text itself needs.
                textFrame.AutoSize = true;
                float width = shape.Width;
                if (width > style.TextFrameWrapWidth)
                {
                    // Example: a text width of 250, wrap width 100 and margin 4 give 3 lines; a
                    // 20-point height becomes 20*3+8 = 68, capped at MaximumFrameHeight, and the
                    // width becomes 108.
                    int lines = (int) Math.Ceiling(width / style.TextFrameWrapWidth);
                    float height = shape.Height;
                    height = (height * lines) + (style.TextFrameMarginSize * 2);
                    shape.Width = style.TextFrameWrapWidth + (style.TextFrameMarginSize * 2);
                    shape.Height = Math.Min(height, style.MaximumFrameHeight);
                }
            }

            SetPadding(textFrame, style);

            if (!SystemInformation.HighContrast)
            {
                if (style.BackgroundGradientColorOne > -1 && style.BackgroundGradientColorTwo > -1)
                {
                    FillBackgroundGradient(shape, style);
                }
            }

            if (style.ShadowColor > -1)
            {
                SetShadow(shape, style);
            }
        }

        private static void FillBackgroundGradient(Shape shape, ExcelFrameStyle style)
        {
            FillFormat fill = shape.Fill;
            fill.Visible = MsoTriState.msoTrue;
            fill.ForeColor.RGB = style.BackgroundGradientColorOne;
            fill.BackColor.RGB = style.BackgroundGradientColorTwo;
            fill.TwoColorGradient(MsoGradientStyle.msoGradientHorizontal, 1);
        }

        private static void SetShadow(Shape shape, ExcelFrameStyle style)
        {
            LineFormat line = shape.Line;
            line.ForeColor.SchemeColor = style.ShadowColor;
            line.BackColor.SchemeColor = style.ShadowColor;
            shape.Shadow.Transparency = style.ShadowTransparency;
        }
        
        private static void SetPadding(TextFrame textFrame, ExcelFrameStyle style)
        {
            float margin = style.TextFrameMarginSize;
            // AutoMargins must be off for the explicit margins to apply; left and right get one
            // point more than the style margin.
            textFrame.AutoMargins = false;
            textFrame.MarginTop = margin;
            textFrame.MarginLeft = margin + 1;
            textFrame.MarginBottom = margin;
            textFrame.MarginRight = margin + 1;
        }
    }
}
