/*
 * Wraps an Office COMAddIn: Id reports its ProgId, Enabled reads and writes its Connect flag and
 * writes a verbose log entry before each change, and the remaining properties pass straight
 * through. Nothing is cached, so every read, including ToString, queries the live add-in.
 */
using System;
using oracle.adf.client.windows.common.logging;

namespace oracle.adf.client.windows.excel.om.api
{
    public class OfficeComAddin
    {
        private Microsoft.Office.Core.COMAddIn m_officeAddin;

        internal OfficeComAddin(Microsoft.Office.Core.COMAddIn officeAddin)
        {
            m_officeAddin = officeAddin;
        }

        public string Id
        {
            get
            {
                return m_officeAddin.ProgId;
            }
        }

        public bool Enabled
        {
            get
            {
                return m_officeAddin.Connect;
            }
            set
            {
                Logger.CommonLogger.LogVerbose("Setting Connect state of COM add-in '{0}' to {1}.", Id, value);
                m_officeAddin.Connect = value;
            }
        }

        public string Description
        {
            get
            {
                return m_officeAddin.Description;
            }
        }

        public object AutomationObject
        {
            get
            {
                return m_officeAddin.Object;
            }
        }

        public override string ToString()
        {
            return string.Format("ProgId={0} Enabled={1} Description={2}", Id, Enabled, Description);
        }
    }
}
