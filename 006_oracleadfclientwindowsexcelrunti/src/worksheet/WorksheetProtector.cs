/*
 * Lets code write to a protected sheet. InvokeUnprotected removes protection, runs a delegate and
 * restores protection afterwards. The protection mode and password come from the worksheet
 * definition, and the password is read once and kept. Unprotect and Protect both skip deleted
 * worksheets. DisableEdits pairs an unprotect with disabling edits, and EnableEdits pairs enabling
 * edits with protecting again.
 */
using System;

using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.runtime.res;

namespace oracle.adf.client.windows.excel.runtime.worksheet
{
    /// <summary>
    /// Class will manage unprotecting/protecting a worksheet.
    /// </summary>
    internal sealed class WorksheetProtector
    {
        #region Member variables
        /// <summary>
        /// Filled on the first read of ProtectionPassword; stays null when the mode is NONE.
        /// </summary>
        string m_password;
        /// <summary>
        /// True until the first password lookup, so the definition is read at most once even when
        /// the password comes back null.
        /// </summary>
        bool m_lookupPassword = true;

        RuntimeWorksheet m_runtimeWorksheet;
        #endregion

        #region Construction/Initialization/Termination

        internal WorksheetProtector(RuntimeWorksheet runtimeWorksheet)
        {
            if (runtimeWorksheet == null)
            {
                throw new ArgumentNullException("runtimeWorksheet");
            }
            m_runtimeWorksheet = runtimeWorksheet;
        }
        #endregion

        #region Public methods

        /// <summary>
        /// ensures the action delegate executed within the context of an unprotected worksheet.
        /// If the worksheet is protected, the method will unprotect the worksheet, execute the
        /// specified action, then protect the worksheet.  If unprotecting the worksheet fails,
        /// the worksheet is not protected again.
        /// </summary>
        /// <param name="action">action to execute</param>
        internal void InvokeUnprotected(Action action)
        {
            // Set before Unprotect is called, so an exception thrown by the action still lets
            // finally protect the sheet again.
            bool wasProtected = false;
            try
            {
                wasProtected = m_runtimeWorksheet.Worksheet.IsProtected();
                if (wasProtected)
                {
                    Unprotect();
                }

                action();
            }
            catch (RTErrors.UnprotectWorksheetFailureException)
            {
                // An unprotect failure clears the flag so that finally does not protect a sheet
                // that was never unprotected, and the exception is rethrown.
                wasProtected = false;
                throw;
            }
            finally
            {
                if (wasProtected)
                {
                    Protect();
                }
            }
        }

        /// <summary>
        /// removes protection from the Worksheet.
        /// </summary>
        internal void Unprotect()
        {
            try
            {
                // A deleted worksheet returns quietly without touching the sheet.
                if (m_runtimeWorksheet.IsDeleted)
                {
                    Logger.CommonLogger.LogVerbose("worksheet deleted. skipping unprotect");
                    return;
                }

                Logger.CommonLogger.LogVerbose("Unprotecting worksheet: {0}", m_runtimeWorksheet.Worksheet.Name);
                // When the definition declares protection, a sheet that is still protected after
                // Unprotect is accepted. Only with mode NONE does remaining protection raise
                // UnprotectWorksheetFailureException.
                bool worksheetHasProtectionElement = (ProtectionMode != ProtectionMode.NONE);
                m_runtimeWorksheet.Worksheet.Unprotect(ProtectionPassword);
                if (!worksheetHasProtectionElement && m_runtimeWorksheet.Worksheet.IsProtected())
                {
                    throw new RTErrors.UnprotectWorksheetFailureException();
                }
            }
            catch (RTErrors.UnprotectWorksheetFailureException)
            {
                // The failure exception passes through unchanged, and any other exception is
                // wrapped in it, so callers handle a single type.
                throw;
            }
            catch (Exception e)
            {
                throw new RTErrors.UnprotectWorksheetFailureException(e);
            }
        }

        /// <summary>
        /// protects the worksheet.  Can only be invoked after Unprotect().
        /// </summary>
        internal void Protect()
        {
            if (m_runtimeWorksheet.IsDeleted)
            {
                Logger.CommonLogger.LogVerbose("worksheet deleted. skipping protect");
                return;
            }

            // NONE leaves the sheet unprotected, STANDARD protects it with the cached password,
            // and any other mode throws NotSupportedException.
            switch (ProtectionMode)
            {
                case ProtectionMode.NONE:
                    break;

                case ProtectionMode.STANDARD:

                    Logger.CommonLogger.LogVerbose("Protecting worksheet: {0}", m_runtimeWorksheet.Worksheet.Name);
                    m_runtimeWorksheet.Worksheet.Protect(ProtectionPassword,true);
                    break;

                default:
                    throw new NotSupportedException("Unexpected protection mode: " + ProtectionMode.ToString());
            }
        }
        #endregion

        #region Properties

        private string ProtectionPassword
        {
            get
            {
                // The lookup runs once. For mode NONE the password stays null. Otherwise it is
                // read from the definition and cut when longer than 255 characters: a
                // 300-character password keeps its first 255.
                if (m_lookupPassword)
                {
                    m_lookupPassword = false;

                    if (ProtectionMode != ProtectionMode.NONE)
                    {
                        m_password = m_runtimeWorksheet.WorksheetDef.Protection.Password;

                        // trim the password to 255 characters, due to
                        // a limitation in excel itself.
                        if (!string.IsNullOrEmpty(m_password) && m_password.Length > 255)
                        {
                            Logger.CommonLogger.LogVerbose(
                                "Trimming worksheet protection password for: {0}, was: {1}",
                                m_runtimeWorksheet.WorksheetName, m_password.Length);
                            m_password = m_password.Substring(0, 255);
                        }
                    }
                }

                return m_password;
            }
        }

        private ProtectionMode ProtectionMode
        {
            get
            {
                return m_runtimeWorksheet.WorksheetDef.Protection.Mode;
            }
        }

        #endregion

        #region Implementation - Import
        /// <summary>
        /// Unprotect throws on failure before edits are disabled; the cached password is passed on
        /// to the sheet's DisableEdits.
        /// </summary>
        internal void DisableEdits()
        {
            Unprotect();

            m_runtimeWorksheet.Worksheet.DisableEdits(ProtectionPassword);
        }

        /// <summary>
        /// Enables edits again and then protects according to the mode; a deleted worksheet is
        /// skipped entirely.
        /// </summary>
        internal void EnableEdits()
        {
            if (m_runtimeWorksheet.IsDeleted)
            {
                Logger.CommonLogger.LogVerbose("worksheet deleted. skipping enable edits");
                return;
            }

            m_runtimeWorksheet.Worksheet.EnableEdits();
            Protect();
        }
        #endregion


    }
}
