/*
 * Detects the add-in by the presence of its registration key under HKCU and records the result for
 * later checks. InitializeItemResult presets the Not found text, and PerformSpecificCheck replaces
 * it with success text and the registered version only when the key exists. The Installed field
 * set here is what the enabled checker reads before doing any work.
 */
using System;
using oracle.adf.client.windows.excel.tools.healthcheck.res;

namespace oracle.adf.client.windows.excel.tools.healthcheck
{
    sealed class RestAddinInstallationChecker : ItemChecker
    {
        internal const String RestAddinFriendlyName = "Oracle Visual Builder Add-in for Excel";

        /// <summary>
        /// Path relative to HKCU; the installation check, the enabled check and the LoadBehavior
        /// repair all use it.
        /// </summary>
        internal static String RestAddinRegKey = @"Software\Microsoft\Office\Excel\Addins\Oracle.VbcsExcelAddin";

        /// <summary>
        /// Becomes true only after a check that finds the key; it stays false when the check never
        /// ran or the key is missing.
        /// </summary>
        internal bool Installed;

        protected override String EnglishName
        {
            get { return String.Format("{0} installed", RestAddinFriendlyName); }
        }

        protected override String Name
        {
            get { return StringHelper.SafeFormat(FormResources.ItemNameAddinInstalled, RestAddinFriendlyName); }
        }

        protected override void InitializeItemResult()
        {
            base.InitializeItemResult();
            Item.Comment = FormResources.NotFoundFailureComment;
            Item.EnglishComment = "Not found";
            Item.HelpText = StringHelper.SafeFormat(FormResources.RestAddinInstalledNotFoundFailureHelpText, RestAddinFriendlyName);
        }

        protected override void PerformSpecificCheck()
        {
            if (RegistryHelper.IsKeyPresent(false, false, RestAddinRegKey))
            {
                Installed = true;
                HealthCheckLogger.Logger.LogToReport("Found the add-in.");
                Object value = RegistryHelper.GetKeyValue(false, false, RestAddinRegKey, "Version", null);
                // Without a Version value the item keeps its earlier version string, and that
                // string still goes into the help text below.
                if (value != null)
                {
                    Item.VersionString = value.ToString();
                }
                Item.Result = HealthCheckResult.Succeeded;
                Item.Comment = FormResources.InstalledSuccessComment;
                Item.EnglishComment = "Installed";
                Item.HelpText = StringHelper.SafeFormat(FormResources.RestAddinInstalledSuccessHelpText,
                    RestAddinFriendlyName, Item.VersionString);
            }
        }
    }
}
