/*
 * Base class for changes aimed at a range. It holds the live range until the change is deferred.
 * After that it keeps only the range's areas as address strings and rebuilds the range from the
 * owning worksheet on first use.
 */
using System.Collections.Generic;
using Excel = Microsoft.Office.Interop.Excel;

namespace oracle.adf.client.windows.excel.om.api.threading
{
  internal abstract class RangeChange : WorksheetChange
  {
    private List<string> m_rangeAreas;
    private ExcelRange m_range;

    protected RangeChange(ExcelRange range) : base(range.Worksheet)
    {
      m_range = range;
    }

    protected Excel.Range InteropRange
    {
      get { return Range.InteropRange; }
    }

    protected override void PrepareToDefer()
    {
      // The areas must be captured before the reference is cleared, because the Range getter can
      // only rebuild from m_rangeAreas.
      m_rangeAreas = GetRangeAreas(m_range);
      m_range = null;
      base.PrepareToDefer();
    }

    protected static List<string> GetRangeAreas(ExcelRange range)
    {
      var areaCount = range.CountAreas;
      List<string> rangeAreas = new List<string>(areaCount);
      // Each area becomes one string built from its sheet origin and extent, so a range with
      // several areas survives deferral intact.
      foreach (ExcelRangeArea area in range.Areas)
      {
        rangeAreas.Add(
          ExcelRangeStringUtils.GetRangeString(
            area.SheetOriginRow, area.SheetOriginColumn,
            area.SheetExtentRow, area.SheetExtentColumn));
      }

      return rangeAreas;
    }

    private ExcelRange Range
    {
      get
      {
        if (m_range == null)
        {
          m_range = Worksheet.GetRange(m_rangeAreas);
        }
        return m_range;
      }
    }
  }
}
