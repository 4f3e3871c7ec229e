/*
 * Caches a worksheet's name and whether its interop object still refers to a live sheet. The name
 * cache is updated only when a rename succeeds. The deleted flag is probed once or set directly.
 */
using System.Runtime.InteropServices;

namespace oracle.adf.client.windows.excel.om.api.cache
{
  using oracle.adf.client.windows.common.logging;

  /// <summary>
  /// The ExcelWorksheetCache stores known information about "expensive" worksheet
  /// operations, such as the worksheet name and whether the worksheet was deleted.
  /// </summary>
  /// <seealso cref="ExcelWorkbookCache"/>
  sealed class ExcelWorksheetCache : ExcelInteropCache
  {
    internal ExcelWorksheetCache(ExcelWorksheet owner)
      : base(owner)
    {
    }

    private ExcelWorksheet Worksheet { get { return Owner as ExcelWorksheet; } }

    private Microsoft.Office.Interop.Excel.Worksheet InteropWorksheet
    {
      get { return Worksheet.InteropWorksheet; }
    }

    internal string Name
    {
      get
      {
        if (m_name == null)
        {
          m_name = InteropWorksheet.Name;
        }
        return m_name;
      }
    }

    /// <summary>
    /// TryNormalizeWorksheetName may rewrite requestedName; when it returns false, nothing is
    /// changed. The cached name is updated only after Excel accepts the new name.
    /// </summary>
    internal void SetName(string requestedName)
    {
      Logger.CommonLogger.LogVerbose("Attemping to change worksheet name. Current:{0}, Proposed: {1}", Worksheet.Name, requestedName);

      if (InteropWorksheetUtils.TryNormalizeWorksheetName(Worksheet, ref requestedName))
      {
        try
        {
          // set the name only if it is different than the current
          InteropWorksheet.Name = requestedName;
          m_name = requestedName;
          Logger.CommonLogger.LogVerbose("Worksheet name changed to {0}", requestedName);
        }
        catch (COMException e)
        {
          // On a COMException the cache keeps the old name and the error is only logged.
          Logger.CommonLogger.LogVerbose("The requested name, {0}, could not be used. The worksheet name was not changed. Detail: {1}", requestedName, e.Message);
        }
      }
    }

    /// <summary>
    /// Probes once: a null Application or any exception from the call marks the sheet deleted. The
    /// checked flag is set before the probe, so a failed probe is not repeated.
    /// </summary>
    internal bool IsDeleted
    {
      get
      {
        if (!m_deleteChecked)
        {
          m_deleteChecked = true;
          try
          {
            if(InteropWorksheet.Application == null)
            {
              m_isDeleted = true;
            }
          }
          catch
          {
            m_isDeleted = true;
            Logger.CommonLogger.LogVerbose("The interop worksheet object is invalid. Treating as worksheet deleted.");
          }
        }

        return m_isDeleted;
      }
      // Setting the value also marks it checked, so no probe of Excel follows.
      set
      {
        m_deleteChecked = true;
        m_isDeleted = value;
      }
    }

    private string m_name;
    private bool m_deleteChecked;
    private bool m_isDeleted;
  }
}
