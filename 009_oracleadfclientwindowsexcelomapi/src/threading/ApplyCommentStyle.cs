/*
 * A queued range change that formats the shape of the range's existing comment with a frame style,
 * and does nothing when the range has no comment.
 */
using Excel = Microsoft.Office.Interop.Excel;

namespace oracle.adf.client.windows.excel.om.api.threading
{
  internal sealed class ApplyCommentStyle : RangeChange
  {
    internal ApplyCommentStyle(ExcelRange range, ExcelFrameStyle style) : base(range)
    {
      Style = style;
    }

    ExcelFrameStyle Style;

    internal override void ApplyChange()
    {
      Excel.Comment comment = InteropRange.Comment;
      if (comment == null)
        return;
      FrameStyleFormatter.ApplyFormat(comment.Shape, Style);
    }
  }
}
