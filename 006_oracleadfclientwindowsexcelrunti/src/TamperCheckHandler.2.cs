/*
 * Answers the tamper check with the client type, the given client id and the workbook metadata
 * hash from the controller, and reacts when a check result is assigned. Any status other than
 * ERROR, NOT_CHECKED or PASSED counts as a failure.
 */
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.datamanager;

namespace oracle.adf.client.windows.excel.runtime
{
  internal sealed class TamperCheckHandler : ITamperCheckHandler
  {
    internal TamperCheckHandler(ExcelController controller, string clientId)
    {
      m_controller = controller;
      m_clientId = clientId;
    }

    public string ClientType
    {
      get { return "Excel"; }
    }

    public string ClientId
    {
      get { return m_clientId; }
    }

    public string HashCode
    {
      get { return m_controller.WorkbookMetadataHashCode; }
    }

    public TamperCheckStatus TamperCheckStatus
    {
      get
      {
        return m_status;
      }
      set
      {
        // The status is stored first, so the getter reports a failing status even when the setter
        // then throws.
        m_status = value;
        if (m_status != TamperCheckStatus.ERROR && m_status != TamperCheckStatus.NOT_CHECKED && m_status != TamperCheckStatus.PASSED)
        {
          // if we are running headless, and the tamper check bypass is enabled
          // then return gracefully
          if (ClientInfo.Instance.Headless.Enabled && ClientInfo.Instance.Headless.TamperCheckBypassEnabled)
          {
            Logger.CommonLogger.LogVerbose("Bypassed tamper check failure in headless mode.");
            return;
          }
          else
          {
            // otherwise throw an error
            m_controller.ProcessFatalError();

            // Fatal error handling has already run by this point; the exception type separates a
            // hash mismatch from every other failing status.
            if (m_status == TamperCheckStatus.ERROR_HASH_MISMATCH)
            {
              // Hash mismatch thrown if the document was tampered with
              throw new res.RTErrors.TampercheckHashvalueMismatchException();
            }
            else
            {
              throw new res.RTErrors.TampercheckErrorException();
            }
          }
        }
      }
    }

    private ExcelController m_controller;
    private TamperCheckStatus m_status;
    private string m_clientId;
  }
}
