/*
 * Caches address strings and area data for one wrapped range, so repeated reads avoid calls to
 * Excel.
 */
using oracle.adf.client.windows.excel.om.api.threading;
using System;

namespace oracle.adf.client.windows.excel.om.api.cache
{
  /// <summary>
  /// The ExcelRangeCache stores known information about "expensive" COM
  /// calls, that if omitted, improves performance. Acts as a cache of
  /// known COM information that comes from an Excel Range.
  /// </summary>
  sealed class ExcelRangeCache : ExcelInteropCache
  {
    internal ExcelRangeCache(ExcelRange owner)
      : base(owner)
    {
    }

    internal ExcelRange Range { get { return Owner as ExcelRange; } }

    /// <summary>
    /// Native COM wrapper instance that is cached by this object
    /// </summary>
    private Microsoft.Office.Interop.Excel.Range InteropRange { get { return Range.InteropRange; } }

    /// <summary>
    /// When set, addresses are built from these area strings instead of asking Excel.
    /// </summary>
    internal string[] UnparsedAreas { get; set; }

    /// <summary>
    /// Computed once: from UnparsedAreas when present, otherwise from Excel as a relative A1
    /// address. Once it is cached, later changes to UnparsedAreas are not reflected.
    /// </summary>
    internal string Address
    {
      get
      {
        if (m_address == null)
        {
          if (UnparsedAreas != null)
          {
            m_address = ExcelRangeStringUtils.GetRangeString(false, UnparsedAreas, true);
          }
          else
          {
            m_address = InteropRange.get_Address(false, false,
              Microsoft.Office.Interop.Excel.XlReferenceStyle.xlA1);
          }
        }

        return m_address;
      }
    }

    /// <summary>
    /// Same as Address but with absolute row and column references, and cached separately.
    /// </summary>
    internal string AbsoluteAddress
    {
      get
      {
        if (m_absoluteAddress == null)
        {
          if (UnparsedAreas != null)
          {
            m_absoluteAddress = ExcelRangeStringUtils.GetRangeString(true, UnparsedAreas, true);
          }
          else
          {
            m_absoluteAddress = InteropRange.get_Address(true, true,
              Microsoft.Office.Interop.Excel.XlReferenceStyle.xlA1);
          }
        }

        return m_absoluteAddress;
      }
    }

    internal ExcelRangeAreas RangeAreas
    {
      get
      {
        if (m_areas == null)
        {
          m_areas = new ExcelRangeAreas(this);
        }

        return m_areas;
      }
      // Setting null makes the next read build a new ExcelRangeAreas for this cache.
      set
      {
        m_areas = value;
      }
    }

    // Area information, lazily evaluated
    private ExcelRangeAreas m_areas;

    private string m_address;
    private string m_absoluteAddress;
  }
}
