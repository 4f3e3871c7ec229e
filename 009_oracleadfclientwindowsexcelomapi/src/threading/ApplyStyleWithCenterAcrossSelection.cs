/*
 * Applies the named style first and then sets center-across-selection alignment, so this alignment
 * overrides whatever the style specified.
 */
using Excel = Microsoft.Office.Interop.Excel;

namespace oracle.adf.client.windows.excel.om.api.threading
{
  internal sealed class ApplyStyleWithCenterAcrossSelection : ApplyStyle
  {
    internal ApplyStyleWithCenterAcrossSelection(ExcelRange range, string styleName) : base(range, styleName)
    {
    }

    internal override void ApplyChange()
    {
      base.ApplyChange();
      InteropRange.HorizontalAlignment = Excel.XlHAlign.xlHAlignCenterAcrossSelection;
    }
  }
}
