/*
 * Copies the range onto a target range. Deferral is allowed only when the target is on the same
 * sheet; a deferred copy keeps the target as address strings and rebuilds it later.
 */
using System.Collections.Generic;
using Excel = Microsoft.Office.Interop.Excel;

namespace oracle.adf.client.windows.excel.om.api.threading
{
  internal sealed class Copy : RangeChange
  {
    private ExcelRange m_copyTo;
    private List<string> m_copyToAreas;

    internal Copy(ExcelRange range, ExcelRange copyTo) : base(range)
    {
      m_copyTo = copyTo;
    }

    protected override bool CanDefer
    {
      get { return CopyTo.Worksheet == Worksheet; }
    }

    internal override void ApplyChange()
    {
      InteropRange.Copy(CopyTo.InteropRange);
    }

    protected override void PrepareToDefer()
    {
      // The target is reduced to area strings and the live reference dropped, in the same way the
      // base class handles the source range.
      m_copyToAreas = GetRangeAreas(m_copyTo);
      m_copyTo = null;
      base.PrepareToDefer();
    }

    private ExcelRange CopyTo
    {
      get
      {
        if (m_copyTo == null)
        {
          // The target is rebuilt from the stored areas on this change's worksheet, which CanDefer
          // guarantees is also the target's sheet.
          m_copyTo = Worksheet.GetRange(m_copyToAreas);
        }

        return m_copyTo;
      }
    }
  }
}
