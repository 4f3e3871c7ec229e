/*
 * A queued range change that sets a cell comment's text. It adds a comment when the range has none
 * and overwrites the existing text otherwise.
 */
using System;
using Excel = Microsoft.Office.Interop.Excel;

namespace oracle.adf.client.windows.excel.om.api.threading
{
  internal sealed class AddOrReplaceComment : RangeChange
  {
    internal AddOrReplaceComment(ExcelRange range, string text) : base(range)
    {
      Text = text;
    }

    string Text;

    internal override void ApplyChange()
    {
      Excel.Comment comment = InteropRange.Comment;
#pragma warning disable CA1508
      // Comment is null for a range that has no comment yet.
      if (comment == null)
      {
        comment = InteropRange.AddComment(Text);
      }
      else
      {
        comment.Text(Text, Type.Missing, Type.Missing);
      }
#pragma warning restore CA1508
    }
  }
}
