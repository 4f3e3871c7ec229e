/*
 * Decides whether the Visual Studio 2010 Tools for Office runtime is installed by reading the
 * Version value under two VSTO setup registry keys, each read in two ways. InitializeItemResult
 * prepares not-found text, and PerformSpecificCheck overwrites it only when at least one version
 * found is at least 10.0.30319. The found versions are gathered into one string for the report.
 */
using oracle.adf.client.windows.excel.tools.healthcheck.res;
using System;

namespace oracle.adf.client.windows.excel.tools.healthcheck
{
    internal sealed class VSTOChecker : ItemChecker
    {
        private const String UrlInstall = "https://www.microsoft.com/en-us/download/details.aspx?id=48181";

        protected override String EnglishName
        {
            get { return "Visual Studio 2010 Tools for Office Runtime"; }
        }

        protected override String Name
        {
            get { return "Visual Studio 2010 Tools for Office Runtime"; }
        }

        internal VSTOChecker()
        {
        }

        /// <summary>
        /// Sets the failure comment and help text ahead of the check, so a run that finds no
        /// qualifying version keeps this not-found text. The help text names the add-in by
        /// HealthCheckReport.IsForRestAddin.
        /// </summary>
        protected override void InitializeItemResult()
        {
            base.InitializeItemResult();
            Item.Comment = FormResources.NotFoundFailureComment;
            (Item).EnglishComment = "Not found";
            Item.HelpText = StringHelper.SafeFormat(FormResources.VSTOInstalledFailureHelpText, Name, HealthCheckReport.IsForRestAddin ? "Oracle Visual Builder Add-in for Excel" : "ADF Desktop Integration" , UrlInstall);
        }

        /// <summary>
        /// Any one of the four reads reaching the expected version is enough to pass, and this
        /// method never sets a failed result itself. Every value found is added to versionStr, even
        /// one too old.
        /// </summary>
        protected override void PerformSpecificCheck()
        {
            String versionStr = String.Empty;
            Version runtimeRedistExpected = new Version("10.0.30319");
            Version officeExpected = new Version("10.0.30319");
            HealthCheckLogger.Logger.LogToReport("Condition to pass: VSTORUNTIMEREDIST>=\"10.0.30319\" OR VSTORUNTIMEOFFICE>=\"10.0.30319\"");
            String keyPair = " ";
            String separator = "; ";

            String registryKey = @"SOFTWARE\Microsoft\VSTO Runtime Setup\v4R";
            Object hklm_runtimeRedist_32bit = RegistryHelper.GetKeyValue(true, false, registryKey, "Version");
            Object hklm_runtimeRedist_64bit = RegistryHelper.GetKeyValue(true, true, registryKey, "Version");

            String registryKey2 = @"SOFTWARE\Microsoft\VSTO Runtime Setup\v4";
            Object hklm_office_32bit = RegistryHelper.GetKeyValue(true, false, registryKey2, "Version");
            Object hklm_office_64bit = RegistryHelper.GetKeyValue(true, true, registryKey2, "Version");

            if (hklm_runtimeRedist_32bit != null)
            {
                versionStr += FormResources.VSTOPropertyRuntimeRedist + keyPair + (String)hklm_runtimeRedist_32bit + separator;
                Version v = new Version((String)hklm_runtimeRedist_32bit);
                if (v.CompareTo(runtimeRedistExpected) >= 0)
                {
                    Item.Result = HealthCheckResult.Succeeded;
                }
            }
            if (hklm_runtimeRedist_64bit != null)
            {
                versionStr += FormResources.VSTOPropertyRuntimeRedist + keyPair + (String)hklm_runtimeRedist_64bit + separator;
                Version v = new Version((String)hklm_runtimeRedist_64bit);
                if (v.CompareTo(runtimeRedistExpected) >= 0)
                {
                    Item.Result = HealthCheckResult.Succeeded;
                }
            }

            if (hklm_office_32bit != null)
            {
                versionStr += "Office" + keyPair + (String)hklm_office_32bit + separator;
                Version v = new Version((String)hklm_office_32bit);
                if (v.CompareTo(officeExpected) >= 0)
                {
                    Item.Result = HealthCheckResult.Succeeded;
                }
            }
            if (hklm_office_64bit != null)
            {
                versionStr += "Office" + keyPair + (String)hklm_office_64bit + separator;
                Version v = new Version((String)hklm_office_64bit);
                if (v.CompareTo(officeExpected) >= 0)
                {
                    Item.Result = HealthCheckResult.Succeeded;
                }
            }

            // Example: versionStr "R 10.0.30319; Office 10.0.21005; " becomes "R 10.0.30319;
            // Office 10.0.21005" after Trim and TrimEnd.
            if (Item.Result == HealthCheckResult.Succeeded)
            {
                Item.Comment = FormResources.InstalledSuccessComment;
                Item.EnglishComment = "Installed";
                versionStr = versionStr.Trim().TrimEnd(';');
                // VersionString swaps the localized label for the fixed word "Redistributable",
                // while the help text below keeps the localized label.
                Item.VersionString = versionStr.Replace(FormResources.VSTOPropertyRuntimeRedist, "Redistributable");
                Item.HelpText = StringHelper.SafeFormat(FormResources.VSTOInstalledSuccessHelpText, Name, versionStr);
            }
        }
    }
}
