/*
 * Cell-bound input date component whose rendering is delegated to an RTInputDate subcomponent,
 * built from the definition's InputDate and returned through Subcomponent. It follows the standard
 * dispose pattern, so that the subcomponent is disposed exactly once.
 */
using System;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.compdef.cache;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.worksheet;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
  internal sealed class RTCellInputDate : RTCellInputComponent, IDisposable
  {
    internal RTCellInputDate(RuntimeWorksheet runtimeWorksheet, CellInputDateDefCache defCache)
      : base(runtimeWorksheet, defCache, defCache.CellInputDateDef)
    {
      m_rtInputDate = new RTInputDate(runtimeWorksheet, this, defCache.CellInputDateDef.InputDate);
    }

    #region RTCellInputComponent

    /// <summary>
    /// The subcomponent that render the cell input date
    /// </summary>
    protected override RTInputSubcomponent Subcomponent
    {
      get { return m_rtInputDate; }
    }

    #endregion

    #region IDisposable Members
    ~RTCellInputDate()
    {
      // Passes false so the finalizer never touches the managed subcomponent, which may already
      // have been finalized.
      Dispose(false);
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    private void Dispose(bool disposing)
    {
      // Repeated Dispose calls return here, so the subcomponent is disposed at most once.
      if (m_disposed)
        return;

      if (disposing)
      {
        if (m_rtInputDate != null)
        {
          m_rtInputDate.Dispose();
          // After disposal, Subcomponent returns null.
          m_rtInputDate = null;
        }
      }

      m_disposed = true;
    }

    #endregion

    #region Member Fields

    private bool m_disposed;

    private RTInputDate m_rtInputDate;

    #endregion
  }
}
