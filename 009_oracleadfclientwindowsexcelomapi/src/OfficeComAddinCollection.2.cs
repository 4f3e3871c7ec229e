/*
 * Wraps the Office COMAddIns collection, yielding a fresh OfficeComAddin for each add-in on every
 * enumeration, and finds one add-in by ProgId.
 */
using System;
using Microsoft.Office.Core;
using JetBrains.Annotations;
using System.Collections;

namespace oracle.adf.client.windows.excel.om.api
{
    public sealed class OfficeComAddinCollection : IEnumerable
    {
        private COMAddIns m_officeAddins;

        internal OfficeComAddinCollection(Microsoft.Office.Core.COMAddIns officeAddins)
        {
            m_officeAddins = officeAddins;
        }

        public IEnumerator GetEnumerator()
        {
            foreach (COMAddIn officeAddin in m_officeAddins)
            {
                yield return new OfficeComAddin(officeAddin);
            }
        }

        [CanBeNull]
        public OfficeComAddin GetAddin([NotNull]object targetAddinId)
        {
            if (targetAddinId == null)
            {
                throw new ArgumentNullException(nameof(targetAddinId));
            }

            foreach (OfficeComAddin addin in this)
            {
                // string.Equals(object) matches only a string with identical characters, so the
                // search is case-sensitive and a non-string id finds nothing; the first match
                // wins, and null means none.
                if (addin.Id.Equals(targetAddinId))
                {
                    return addin;
                }
            }

            return null;
        }
    }
}
