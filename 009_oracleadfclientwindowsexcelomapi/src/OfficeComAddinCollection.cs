/*
 * Enumerates the application's COM add-ins as OfficeComAddin wrappers and finds one by ProgId.
 */
using System;
using System.Collections;
using Microsoft.Office.Core;


namespace oracle.adf.client.windows.excel.om.api
{
    public class OfficeComAddinCollection : IEnumerable
    {
        private Microsoft.Office.Core.COMAddIns m_officeAddins;

        internal OfficeComAddinCollection(Microsoft.Office.Core.COMAddIns officeAddins)
        {
            m_officeAddins = officeAddins;
        }

        /// <summary>
        /// Enumeration is lazy and builds a fresh wrapper for each add-in on every pass, so two
        /// enumerations never share wrapper objects.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            foreach (Microsoft.Office.Core.COMAddIn officeAddin in m_officeAddins)
            {
                yield return new OfficeComAddin(officeAddin);
            }
        }

        /// <summary>
        /// string.Equals(object) is used, so only a string that is equal in ordinal, case-sensitive
        /// terms matches; a non-string id never matches, and the method then returns null, as it
        /// does when no add-in matches.
        /// </summary>
        public OfficeComAddin GetAddin(object targetAddinId)
        {
            if (null == targetAddinId)
            {
                throw new System.ArgumentNullException("targetAddinId");
            }

            foreach (OfficeComAddin addin in this)
            {
                if (addin.Id.Equals(targetAddinId))
                {
                    return addin;
                }
            }

            return null;
        }
    }
}
