/*
 * Checks whether the add-in found by the installation checker is allowed to load in Excel, and can
 * undo each of the ways it is found switched off. The check reads three HKCU sources: the add-in's
 * LoadBehavior value, the Resiliency\DisabledItems values of every Excel version the Excel checker
 * lists, and each version's Security\DisableAllAddins setting. Each source sets its own flag;
 * together the flags drive HasFixableProblems and tell FixRestAddinDisabled which repairs to
 * offer. The installation checker's Installed field must already be set, so that check has to run
 * before this one.
 */
using System;
using System.Collections.Generic;
using oracle.adf.client.windows.excel.tools.healthcheck.res;
using System.Windows.Forms;

namespace oracle.adf.client.windows.excel.tools.healthcheck
{
    sealed class RestAddinEnabledChecker : ItemChecker
    {
        /// <summary>
        /// Read only for its Installed flag; without a true value both the check and the repair
        /// stop early.
        /// </summary>
        private RestAddinInstallationChecker m_restAddinChecker;
        /// <summary>
        /// Supplies the Excel version strings used to build one registry path per version.
        /// </summary>
        private ExcelChecker m_excelChecker;
        
        /// <summary>
        /// LoadBehavior must equal this for the add-in not to count as soft-disabled, and the
        /// repair writes this same value back.
        /// </summary>
        private const uint LoadBehaviorExpected = 3;
        /// <summary>
        /// Phrase searched for in decoded DisabledItems text. IndexOf with a string argument is
        /// case-sensitive, so only lowercase occurrences match.
        /// </summary>
        private const String ProductNameForSearch = "oracle visual builder add-in for excel";
        /// <summary>
        /// Help page cited when every add-in is disabled, and passed with the confirmation prompt.
        /// </summary>
        private const String UrlDetailsAllDisabled = "https://support.office.com/en-us/article/Enable-or-disable-add-ins-in-Office-programs-3e533d0f-a6cf-44b7-b6b4-3d9185b5e025#bm42";
        /// <summary>
        /// Help page cited in the help text when this add-in alone is disabled.
        /// </summary>
        private const String UrlDetailsDisabled = "https://msdn.microsoft.com/en-us/library/ms268871%28v=vs.120%29.aspx";

        /// <summary>
        /// Set when LoadBehavior is missing or differs from LoadBehaviorExpected.
        /// </summary>
        private bool m_restAddinSoftDisabled;
        /// <summary>
        /// Set when a DisabledItems entry of some Excel version names the add-in.
        /// </summary>
        private bool m_restAddinHardDisabled;
        /// <summary>
        /// Set when some Excel version has DisableAllAddins equal to 1.
        /// </summary>
        private bool m_allAddinsDisabled;

        protected override String EnglishName
        {
            get { return String.Format("{0} enabled", RestAddinInstallationChecker.RestAddinFriendlyName); }
        }

        protected override String Name
        {
            get { return StringHelper.SafeFormat(FormResources.ItemNameAddinEnabled, RestAddinInstallationChecker.RestAddinFriendlyName); }
        }

        internal override bool HasFixableProblems
        {
            get { return m_restAddinSoftDisabled || m_restAddinHardDisabled || m_allAddinsDisabled; }
        }

        internal override void FixProblems()
        {
            FixRestAddinDisabled();
        }

        internal RestAddinEnabledChecker(RestAddinInstallationChecker restAddinChecker, ExcelChecker excelChecker)
        {
            m_restAddinChecker = restAddinChecker;
            m_excelChecker = excelChecker;

            m_restAddinSoftDisabled = false;
            m_restAddinHardDisabled = false;
            m_allAddinsDisabled = false;
        }

        protected override void InitializeItemResult()
        {
            base.InitializeItemResult();
        }

        /// <summary>
        /// Starts pessimistic: the add-in is assumed soft-disabled and the text says Disabled, and
        /// only a matching LoadBehavior clears that flag. The later loops can raise the other two
        /// flags, and success text is written only when all three are clear. When only the add-in
        /// itself is disabled, Item.Result is not assigned here and keeps what InitializeItemResult
        /// set.
        /// </summary>
        protected override void PerformSpecificCheck()
        {
            // On this path all flags stay false, so HasFixableProblems is false and no repair is
            // offered.
            if (!m_restAddinChecker.Installed)
            {
                HealthCheckLogger.Logger.LogToReport("Add-in not installed. Aborted.");
                Item.Comment = FormResources.NotFoundFailureComment;
                Item.EnglishComment = "Not found";
                Item.HelpText = StringHelper.SafeFormat(FormResources.RestAddinEnabledNotFoundFailureHelpText, RestAddinInstallationChecker.RestAddinFriendlyName);
                return;
            }
                        
            m_restAddinSoftDisabled = true;
            m_restAddinHardDisabled = false;
            Item.Comment = FormResources.DisabledFailureComment;
            Item.EnglishComment = "Disabled";
            Item.HelpText = StringHelper.SafeFormat(FormResources.RestAddinEnabledDisabledFailureHelpText, RestAddinInstallationChecker.RestAddinFriendlyName, UrlDetailsDisabled);

            //!! Disabled entirely?
            Object value = RegistryHelper.GetKeyValue(false, false, RestAddinInstallationChecker.RestAddinRegKey, "LoadBehavior", null);
            // A missing value (null) leaves the soft-disabled flag set, and a stored DWORD arrives
            // as an int that Convert turns into a uint for the comparison.
            if (value != null && Convert.ToUInt32(value) == LoadBehaviorExpected)
            {
                m_restAddinSoftDisabled = false;
            }

            //!! Disabled because the 'known issues' list says to disable it?
            foreach (String ver in m_excelChecker.ExcelVersions)
            {
                // For a version string V this reads
                // Software\Microsoft\Office\V\Excel\Resiliency\DisabledItems under HKCU.
                String subKeyName = String.Format(@"{0}\{1}\{2}", "Software\\Microsoft\\Office", ver, @"Excel\Resiliency\DisabledItems");

                List<KeyValuePair<String, Object>> values = RegistryHelper.GetValues(false, false, subKeyName);
                foreach (KeyValuePair<String, Object> pair in values)
                {
                    // Entries are binary, and decoding them as UTF-16 text lets a plain substring
                    // search find the add-in phrase.
                    String valueAsString = RegistryHelper.ConvertFromBinary(pair.Value);
                    if (valueAsString.IndexOf(ProductNameForSearch.ToLower(ResourceHelper.DefaultCulture)) >= 0)
                    {
                        HealthCheckLogger.Logger.LogToReport("Found disabled item: " + pair.Key);
                        // The decoded entry passes through ReplaceSensitiveInfo before it is
                        // written to the report.
                        HealthCheckLogger.Logger.LogToReport(StringHelper.ReplaceSensitiveInfo(valueAsString));
                        HealthCheckLogger.Logger.LogToReport("Add-in disabled.");
                        m_restAddinHardDisabled = true;
                        // Leaves only this version's values; the remaining versions are still
                        // scanned even though the flag is already set.
                        break;
                    }
                }
            }

            //!! Are all add-ins disabled via registry?
            foreach (String ver2 in m_excelChecker.ExcelVersions)
            {
                String subKeyName = String.Format(@"{0}\{1}\{2}", "Software\\Microsoft\\Office", ver2, @"Excel\Security");

                Object value2 = RegistryHelper.GetKeyValue(false, false, subKeyName, "DisableAllAddins", null);
                // Every version is checked without stopping, so the failure text is written again
                // for each version that has the setting.
                if (value2 != null && Convert.ToInt32(value2) == 1)
                {
                    HealthCheckLogger.Logger.LogToReport("All add-ins disabled.");
                    m_allAddinsDisabled = true;
                    // Overrides the Disabled text set earlier, so the report names the global
                    // setting even when the add-in is also disabled.
                    Item.Result = HealthCheckResult.Failed;
                    Item.Comment = FormResources.RestAddinEnabledAllDisabledFailureComment;
                    Item.EnglishComment = "All add-ins disabled";
                    Item.HelpText = StringHelper.SafeFormat(FormResources.RestAddinEnabledAllDisabledFailureHelpText, UrlDetailsAllDisabled);
                }
            }

            if (!m_restAddinSoftDisabled && !m_restAddinHardDisabled && !m_allAddinsDisabled)
            {
                Item.Result = HealthCheckResult.Succeeded;
                Item.Comment = FormResources.EnabledSuccessComment;
                Item.EnglishComment = "Enabled";
                Item.HelpText = StringHelper.SafeFormat(FormResources.RestAddinEnabledSuccessHelpText, RestAddinInstallationChecker.RestAddinFriendlyName);
            }
        }

        /// <summary>
        /// Applies the repairs the last check recorded, each after its own Yes/No prompt. The
        /// add-in repair resets LoadBehavior when soft-disabled and deletes matching DisabledItems
        /// values in every version when hard-disabled. The global repair writes 0 to
        /// DisableAllAddins wherever it is 1. A failure shows an error box and is logged, and the
        /// completion line is logged either way; the flags are not cleared, so only a new check
        /// shows the new state.
        /// </summary>
        private void FixRestAddinDisabled()
        {
            if (!m_restAddinChecker.Installed)
            {
                // should never get here since install checker needs to succeed for this check to run
                HealthCheckLogger.Logger.LogToReport("");
                HealthCheckLogger.Logger.LogToReport("Add-in for Excel not installed. Aborted enabling add-in.");
                return;
            }

            //!! Enable
            if (m_restAddinSoftDisabled || m_restAddinHardDisabled)
            {
                // prompt
                if (MessageHelper.ShowMessage(
                    StringHelper.SafeFormat(FormResources.ConfirmEnableAddinPrompt, RestAddinInstallationChecker.RestAddinFriendlyName),
                    StringHelper.SafeFormat(FormResources.ConfirmEnableAddinTitle, RestAddinInstallationChecker.RestAddinFriendlyName),
                    MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk) == DialogResult.Yes)
                {
                    try
                    {
                        // Both add-in repairs share one try, so a failure while writing
                        // LoadBehavior skips the DisabledItems cleanup.
                        if (m_restAddinSoftDisabled)
                        {
                            HealthCheckLogger.Logger.LogToReport("");
                            HealthCheckLogger.Logger.LogToReport("Attempting to set LoadBehavior to {0}", LoadBehaviorExpected);
                            // SetKeyValue writes only into an existing key; this key exists
                            // because Installed was set by finding it.
                            RegistryHelper.SetKeyValue(RestAddinInstallationChecker.RestAddinRegKey, "LoadBehavior", LoadBehaviorExpected);
                        }

                        if (m_restAddinHardDisabled)
                        {
                            HealthCheckLogger.Logger.LogToReport("");
                            HealthCheckLogger.Logger.LogToReport(@"Attempting to clear add-in from Excel\Resiliency\DisabledItems");

                            foreach (String ver in m_excelChecker.ExcelVersions)
                            {
                                String subKeyName = String.Format(@"{0}\{1}\{2}", "Software\\Microsoft\\Office", ver, @"Excel\Resiliency\DisabledItems");
                                
                                // Values are read again rather than reused from the check, so the
                                // deletion works on the entries present now.
                                List<KeyValuePair<String, Object>> values = RegistryHelper.GetValues(false, false, subKeyName);
                                foreach (KeyValuePair<String, Object> pair in values)
                                {
                                    // Same match as in the check: decoded text that contains the
                                    // lowercase add-in phrase.
                                    if (RegistryHelper.ConvertFromBinary(pair.Value).IndexOf(ProductNameForSearch.ToLower(ResourceHelper.DefaultCulture)) >= 0)
                                    {
                                        RegistryHelper.DeleteKeyValue(subKeyName, pair.Key);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        MessageHelper.ShowError(FormResources.ErrorMessageBoxTitle,
                                StringHelper.SafeFormat(FormResources.ErrorMessageUnableToEnableAddin, RestAddinInstallationChecker.RestAddinFriendlyName));
                        HealthCheckLogger.Logger.LogToReport(e, "Unable to enable add-in");
                    }
                    HealthCheckLogger.Logger.LogToReport("Completed attempt to enable Oracle Visual Builder Add-in for Excel");
                }
                else
                {
                    HealthCheckLogger.Logger.LogToReport("");
                    HealthCheckLogger.Logger.LogToReport("User cancelled attempt to enable Oracle Visual Builder Add-in for Excel");
                }
            }

            if (m_allAddinsDisabled)
            {
                String urlDetails = UrlDetailsAllDisabled;
                if (MessageHelper.ShowMessage(
                    FormResources.ConfirmEnableAllAddinsPrompt,
                    FormResources.ConfirmEnableAllAddinsTitle,
                    MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, 0,
                    urlDetails) == DialogResult.Yes)
                {
                    try
                    {
                        HealthCheckLogger.Logger.LogToReport("");
                        HealthCheckLogger.Logger.LogToReport("Attempting to uncheck Disable All Application Add-ins setting");
                        
                        foreach (String ver in m_excelChecker.ExcelVersions)
                        {
                            String subKeyName = String.Format(@"{0}\{1}\{2}", "Software\\Microsoft\\Office", ver, @"Excel\Security");
                            Object value2 = RegistryHelper.GetKeyValue(false, false, subKeyName, "DisableAllAddins", null);
                            // Only versions still set to 1 are rewritten; other versions are left
                            // as they are.
                            if (value2 != null && Convert.ToInt32(value2) == 1)
                            {
                                RegistryHelper.SetKeyValue(subKeyName, "DisableAllAddins", 0);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        MessageHelper.ShowError(FormResources.ErrorMessageBoxTitle,
                            StringHelper.SafeFormat(FormResources.ErrorMessageUnableToEnableAddin, RestAddinInstallationChecker.RestAddinFriendlyName));
                        HealthCheckLogger.Logger.LogToReport(e, "Unable to uncheck disable all add-ins");
                    }
                    HealthCheckLogger.Logger.LogToReport("Completed attempt to uncheck disable all add-ins for Excel");
                }
                else
                {
                    HealthCheckLogger.Logger.LogToReport("");
                    HealthCheckLogger.Logger.LogToReport("User cancelled attempt to uncheck disable all add-ins for Excel");
                }
            }
        }
    }
}
