/*
 * Caches the application's screen-updating flag and list separator, so repeated reads skip calls
 * to Excel.
 */
namespace oracle.adf.client.windows.excel.om.api.cache
{
  using oracle.adf.client.windows.excel.om.api.threading;

  /// <summary>
  /// Internal cache for some "expensive" COM wrapper information
  /// </summary>
  /// <seealso cref="ExcelApplication"/>
  sealed class ExcelApplicationCache : ExcelInteropCache
  {
    internal ExcelApplicationCache(ExcelApplication owner)
      : base(owner)
    {
    }

    ExcelApplication Application { get { return Owner as ExcelApplication; } }

    Microsoft.Office.Interop.Excel.Application InteropApplication
    {
      get { return Application.InteropApplication; }
    }

    /// <summary>
    /// The getter asks Excel only until the value is known. The setter writes both Excel and the
    /// cache, so later reads never ask Excel again.
    /// </summary>
    internal bool InteropScreenUpdating
    {
      get
      {
        if (!m_screenUpdatingKnown)
        {
          m_screenUpdating = InteropApplication.ScreenUpdating;
          m_screenUpdatingKnown = true;
        }

        return m_screenUpdating;
      }
      set
      {
        SafeRCWHandler.InvokeWhileBusy(() =>
        {
          // Inside InvokeWhileBusy, the cached field is assigned before the COM property is set.
          InteropApplication.ScreenUpdating = m_screenUpdating = value;
        });
        m_screenUpdatingKnown = true;
      }
    }

    /// <summary>
    /// Read once from Excel's international settings and converted to a string; it stays fixed
    /// afterwards.
    /// </summary>
    internal string ListSeparator
    {
      get
      {
        if (m_listSeparator == null)
        {
          // Excel Global Option, Regional Settings, as a string.
          m_listSeparator =
            InteropApplication.get_International(
            Microsoft.Office.Interop.Excel.XlApplicationInternational.xlListSeparator).ToString();
        }

        return m_listSeparator;
      }
    }

    private bool m_screenUpdatingKnown;
    private bool m_screenUpdating;
    private string m_listSeparator;
  }
}
