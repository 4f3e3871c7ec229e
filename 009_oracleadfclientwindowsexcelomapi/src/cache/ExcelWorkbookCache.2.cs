/*
 * Caches a workbook's name, full name, styles and named ranges. Each is read or built on first use
 * and then kept for the wrapper's lifetime.
 */
namespace oracle.adf.client.windows.excel.om.api.cache
{
  using oracle.adf.client.windows.excel.om.api;

  /// <summary>
  /// The ExcelWorkbookCache stores known information about "expensive" Excel operations
  /// </summary>
  /// <seealso cref="ExcelWorksheetCache"/>
  sealed class ExcelWorkbookCache : ExcelInteropCache
  {
    internal ExcelWorkbookCache(ExcelWorkbook owner)
      : base(owner)
    {
    }

    private ExcelWorkbook Workbook { get { return Owner as ExcelWorkbook; } }

    private Microsoft.Office.Interop.Excel.Workbook InteropWorkbook
    {
      get { return Workbook.InteropWorkbook; }
    }

    /// <summary>
    /// Read once from Excel; nothing here resets it, so later renames are not seen through this
    /// cache.
    /// </summary>
    internal string Name
    {
      get
      {
        if(m_name == null)
        {
          m_name = InteropWorkbook.Name;
        }
        return m_name;
      }
    }

    internal string FullName
    {
      get
      {
        if(m_fullname == null)
        {
          m_fullname = InteropWorkbook.FullName;
        }
        return m_fullname;
      }
    }

    /// <summary>
    /// Styles and named ranges are each created once, lazily, against the owning workbook wrapper.
    /// </summary>
    internal ExcelStyles Styles
    {
      get
      {
        if (m_styles == null)
        {
          m_styles = new ExcelStyles(Workbook);
        }

        return m_styles;
      }
    }

    internal WorkbookNamedRanges NamedRanges
    {
      get
      {
        if(m_namedRanges == null)
        {
          m_namedRanges = new WorkbookNamedRanges(Workbook);
        }

        return m_namedRanges;
      }
    }

    private string m_fullname;
    private string m_name;
    private ExcelStyles m_styles;
    private WorkbookNamedRanges m_namedRanges;
  }
}
