/*
 * Answers tamper check queries for this workbook with a fixed client type, the id given at
 * construction and the current metadata hash from the controller. The result arrives by setting
 * TamperCheckStatus: unknown, bypassed and confirmed are only stored, while a hash mismatch or any other
 * value first tells the controller about a fatal error and then throws.
 */
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.excel.runtime.res;

namespace oracle.adf.client.windows.excel.runtime
{
    internal sealed class TamperCheckHandler
        : ITamperCheckHandler
    {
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
            // Read from the controller on every access, so it reflects the metadata at the time of
            // the check.
            get { return m_controller.WorkbookMetadataHashCode; }
        }

        ExcelController m_controller;
        TamperCheckStatus m_status;
        string m_clientId;

        public TamperCheckStatus TamperCheckStatus
        {
            get { return m_status; }
            set
            {
                // Stored before the switch, so the failing status is still readable after the
                // exception is thrown.
                m_status = value;
                switch (m_status)
                {
                    case TamperCheckStatus.Unknown:
                    case TamperCheckStatus.Bypassed:
                    case TamperCheckStatus.Confirmed:
                        break;

                    case TamperCheckStatus.FailedHashMismatch:
                        m_controller.ProcessFatalError();
                        throw new RTErrors.TampercheckHashvalueMismatchException();
                    case TamperCheckStatus.Error:
                    default:
                        m_controller.ProcessFatalError();
                        throw new RTErrors.TampercheckErrorException();
                }
            }
        }

        internal TamperCheckHandler(ExcelController controller, string clientId)
        {
            m_controller = controller;
            m_clientId = clientId;
        }
    }
}
