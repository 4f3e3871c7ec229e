/*
 * Decides whether VBA project object model access is allowed for each Excel version found by the
 * shared ExcelChecker, and can turn it on for the current user. PerformSpecificCheck reads the
 * AccessVBOM registry values in a fixed order of precedence, sets the two disabled flags, and
 * fills the Item result, comment and help text from them. FixProblems acts only when the last
 * check left m_vbomDisabledFixable set. After the user confirms a prompt, it writes AccessVBOM = 1
 * under each version's Excel\Security key.
 */
using oracle.adf.client.windows.excel.tools.healthcheck.res;
using System;

namespace oracle.adf.client.windows.excel.tools.healthcheck
{
    internal sealed class VBOMChecker : ItemChecker
    {
        private const String UrlDetails = "https://support.microsoft.com/en-us/kb/282830";

        /// <summary>
        /// Supplies the installed Excel version list, its count and the list of newer versions;
        /// this class only reads them.
        /// </summary>
        private ExcelChecker m_excelChecker;
        /// <summary>
        /// True when at least one version is denied only at the level a fix can change, and no
        /// version is denied at a level it cannot change.
        /// </summary>
        private Boolean m_vbomDisabledFixable;
        /// <summary>
        /// True when any version is denied by a value the fix does not touch; it wins over
        /// m_vbomDisabledFixable.
        /// </summary>
        private Boolean m_vbomDisabledNotFixable;

        protected override String EnglishName
        {
            get { return "Trust access to the VBA project object model"; }
        }

        protected override String Name
        {
            get { return FormResources.ItemNameVBOMenabled; }
        }

        /// <summary>
        /// Drives whether FixProblems has anything to do; it stays false until a check has run.
        /// </summary>
        internal override bool HasFixableProblems
        {
            get { return m_vbomDisabledFixable; }
        }

        internal override void FixProblems()
        {
            FixVBOMDisabled();
        }

        internal VBOMChecker(ExcelChecker excelChecker)
        {
            m_excelChecker = excelChecker;
            m_vbomDisabledFixable = false;
            m_vbomDisabledNotFixable = false;
        }

        protected override void InitializeItemResult()
        {
            base.InitializeItemResult();
        }

        protected override void PerformSpecificCheck()
        {
            if (m_excelChecker.ExcelVersionsCount > 0)
            {
                // Both flags are reset on each check, so a check run again after a fix reflects
                // the registry as it is now.
                m_vbomDisabledFixable = false;
                m_vbomDisabledNotFixable = false;
                foreach (String excelVersion in m_excelChecker.ExcelVersions)
                {
                    String registryKey64 = @"SOFTWARE\Microsoft\Office\" + excelVersion + @"\Excel\Security";

                    Object hklm_value = RegistryHelper.GetKeyValue(true, false, registryKey64, "AccessVBOM");
                    if (hklm_value == null)
                    {
                        // Falls back to reading the same key with the second flag set when the
                        // first read finds no value.
                        hklm_value = RegistryHelper.GetKeyValue(true, true, registryKey64, "AccessVBOM");
                    }

                    String registryKey = @"software\policies\microsoft\office\" + excelVersion + @"\excel\security";
                    Object hklm_gp_value = RegistryHelper.GetKeyValue(false, false, registryKey, "accessvbom");

                    String registryKey2 = @"Software\Microsoft\Office\" + excelVersion + @"\Excel\Security";
                    Object hkcu_value = RegistryHelper.GetKeyValue(false, false, registryKey2, "AccessVBOM");

                    // Precedence per version: the HKLM value decides if present, else the group
                    // policy value, else the HKCU value. A value other than 1 at the first two
                    // levels cannot be fixed.
                    if (hklm_value != null)
                    {
                        if (Convert.ToInt32(hklm_value) == 1)
                        {
                            HealthCheckLogger.Logger.LogToReport("VBOM access is granted by HKLM registry key.");
                            continue;
                        }

                        HealthCheckLogger.Logger.LogToReport("VBOM access is denied by HKLM registry key. Fix is not available.");
                        m_vbomDisabledNotFixable = true;
                        continue;
                    }

                    if (hklm_gp_value != null)
                    {
                        if (Convert.ToInt32(hklm_gp_value) == 1)
                        {
                            HealthCheckLogger.Logger.LogToReport("VBOM access is granted by group policy.");
                            continue;
                        }

                        HealthCheckLogger.Logger.LogToReport("VBOM access is denied by group policy. Fix is not available.");
                        m_vbomDisabledNotFixable = true;
                        continue;
                    }

                    // A missing HKCU value counts the same as a 0: that version is denied but
                    // fixable.
                    if (hkcu_value != null && Convert.ToInt32(hkcu_value) == 1)
                    {
                        HealthCheckLogger.Logger.LogToReport("VBOM access is granted by HKCU registry key.");
                        continue;
                    }

                    HealthCheckLogger.Logger.LogToReport("VBOM access is denied by HKCU registry key. Fix is available.");
                    m_vbomDisabledFixable = true;
                }

                // Example: version A is denied by HKLM and version B only by HKCU; both flags are
                // true, and this clears the fixable one so no partial fix is offered.
                if (m_vbomDisabledNotFixable)
                {
                    m_vbomDisabledFixable = false;
                }

                if (m_vbomDisabledNotFixable)
                {
                    Item.Result = HealthCheckResult.Failed;
                    Item.Comment = FormResources.DisabledFailureComment;
                    Item.EnglishComment = "Disabled";
                    Item.HelpText = StringHelper.SafeFormat(FormResources.VBOMEnabledNotFixableFailureHelpText, UrlDetails);
                }
                else if (!m_vbomDisabledFixable)
                {
                    Item.Result = HealthCheckResult.Succeeded;
                    Item.Comment = FormResources.EnabledSuccessComment;
                    Item.EnglishComment = "Enabled";
                    Item.HelpText = FormResources.VBOMEnabledSuccessHelpText;
                }
                else
                {
                    Item.Result = HealthCheckResult.Failed;
                    Item.Comment = FormResources.DisabledFailureComment;
                    Item.EnglishComment = "Disabled";
                    Item.HelpText = StringHelper.SafeFormat(FormResources.VBOMEnabledFixableFailureHelpText, UrlDetails);
                }
            }
            else
            {
                Item.Result = HealthCheckResult.Failed;
                Item.Comment = FormResources.NotFoundFailureComment;
                Item.EnglishComment = "Not found";
                Item.HelpText = StringHelper.SafeFormat(FormResources.VBOMEnabledNotFoundFailureHelpText, new String[] { "ADF Desktop Integration" });
            }

            // When newer Excel versions were detected, any failure or not-found result becomes a
            // Warning that lists them, since their settings may not follow the checked paths.
            if (Item.Result != HealthCheckResult.Succeeded && m_excelChecker.ExcelNewVersions.Count > 0)
            {
                Item.Result = HealthCheckResult.Warning;
                Item.Comment = FormResources.VBOMEnabledWarningComment;
                Item.EnglishComment = "Further investigation needed";
                Item.HelpText = StringHelper.SafeFormat(FormResources.VBOMEnabledWarningHelpText, m_excelChecker.ExcelNewVersionsString);
            }
        }

        /// <summary>
        /// Runs only for a fixable denial and only after the user answers Yes. It writes the
        /// HKCU-level key for every listed version, including those already enabled.
        /// </summary>
        private void FixVBOMDisabled()
        {
            if (!m_vbomDisabledFixable)
            {
                return;
            }
            if (m_excelChecker.ExcelVersions.Count == 0)
            {
                HealthCheckLogger.Logger.LogToReport("");
                HealthCheckLogger.Logger.LogToReport("Excel not installed. Aborted enabling VBOM.");
                return;
            }

            String macroUrl = "https://support.office.com/en-us/article/Enable-or-disable-macros-in-Office-documents-7b4fdd2e-174f-47e2-9611-9efe4f860b12#bm12";
            String vbomPrompt = StringHelper.SafeFormat(FormResources.ConfirmEnableVBOMPrompt, new string[1] { "ADF Desktop Integration" });
            String vbomTitle = FormResources.ConfirmEnableVBOMTitle;

            if (MessageHelper.ShowMessage(vbomPrompt,
                 vbomTitle,
                 System.Windows.Forms.MessageBoxButtons.YesNo,
                 System.Windows.Forms.MessageBoxIcon.Asterisk,
                 System.Windows.Forms.MessageBoxDefaultButton.Button1,
                 default(System.Windows.Forms.MessageBoxOptions),
                 macroUrl) == System.Windows.Forms.DialogResult.Yes)
            {
                HealthCheckLogger.Logger.LogToReport("");
                HealthCheckLogger.Logger.LogToReport("Attempting to enable VBOM");
                try
                {
                    foreach (String excelVersion in m_excelChecker.ExcelVersions)
                    {
                        String regsitryKey = @"Software\Microsoft\Office\" + excelVersion + @"\Excel\Security";
                        if (!RegistryHelper.IsKeyPresent(false, false, regsitryKey))
                        {
                            // The Security subkey is created under the version's Excel key first
                            // when it is absent, so that setting the value has a key to write to.
                            RegistryHelper.CreateKey(@"Software\Microsoft\Office\" + excelVersion + @"\Excel", "Security");
                        }
                        RegistryHelper.SetKeyValue(regsitryKey, "AccessVBOM", 1);
                    }
                }
                catch (Exception ex)
                {
                    // An exception stops the loop at the failing version; versions already written
                    // keep AccessVBOM = 1. The error is shown to the user and logged.
                    MessageHelper.ShowError(FormResources.ErrorMessageBoxTitle, FormResources.ErrorMessageUnableToEnableVBOM);
                    HealthCheckLogger.Logger.LogToReport(ex, "Unable to enable VBOM");
                }
                // Logged whether or not the writes succeeded.
                HealthCheckLogger.Logger.LogToReport("Completed attempt to enable VBOM");
                return;
            }
            HealthCheckLogger.Logger.LogToReport("");
            HealthCheckLogger.Logger.LogToReport("User cancelled attempt to enable VBOM");
        }
    }
}
