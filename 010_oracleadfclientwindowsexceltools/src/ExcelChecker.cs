using Microsoft.Win32;
using oracle.adf.client.windows.excel.tools.healthcheck.res;
using System;
using System.Collections.Generic;
using System.IO;

namespace oracle.adf.client.windows.excel.tools.healthcheck
{
    /// <summary>
    /// This class represents the checker for the Excel version information.
    /// </summary>
    internal sealed class ExcelChecker : ItemChecker
    {
        #region constant variables
        private static string[] s_candidateVersions = new string[] { "12.0", "14.0", "15.0", "16.0" };
        /// <summary>
        /// Highest Excel major version that is known to be checked.
        /// </summary>
        private const int HighestCandidateVersion = 16;
        #endregion

        /// <summary>
        /// Get the checked item name in English.
        /// </summary>
        protected override string EnglishName
        {
            get
            {
                return "Microsoft Excel";
            }
        }

        /// <summary>
        /// Get the checked item name in the current UI language.
        /// </summary>
        protected override string Name
        {
            get
            {
                return "Microsoft Excel";
            }
        }

        /// <summary>
        /// Gets or sets the names of Excel versions.
        /// </summary>
        internal List<string> ExcelVersions { get; private set; }

        /// <summary>
        /// Gets the count of Excel versions.
        /// </summary>
        internal int ExcelVersionsCount
        {
            get
            {
                return this.ExcelLongVersions.Count;
            }
        }

        /// <summary>
        /// Gets or sets the names of Excel versions.
        /// </summary>
        private List<string> ExcelLongVersions { get; set; }

        /// <summary>
        /// Gets or sets the string representation of ExcelLongVersions.
        /// </summary>
        private string ExcelLongVersionsString { get; set; }

        /// <summary>
        /// Gets or sets the (long) names of Excel versions that are beyond our highest candidate version, if any.
        /// </summary>
        internal List<string> ExcelNewVersions { get; private set; }

        /// <summary>
        /// Gets or sets the string representation of ExcelNewVersions.
        /// </summary>
        internal string ExcelNewVersionsString { get; private set; }

        #region constructors
        /// <summary>
        /// Initialize a new instance of the ExcelChecker class.
        /// </summary>
        internal ExcelChecker()
            : base()
        {
            this.ExcelVersions = new List<string>();
            this.ExcelLongVersions = new List<string>();
            this.ExcelLongVersionsString = String.Empty;
            this.ExcelNewVersions = new List<string>();
            this.ExcelNewVersionsString = String.Empty;
        }
        #endregion

        #region private methods
        /// <summary>
        /// Initialize the result item.
        /// </summary>
        protected override void InitializeItemResult()
        {
            base.InitializeItemResult();
            // set comment, because it's only needed when not found
            this.Item.Comment = FormResources.NotFoundFailureComment;
            this.Item.EnglishComment = "Not found";
            this.Item.HelpText = StringHelper.SafeFormat(
                FormResources.ExcelInstalledFailureHelpText,
                HealthCheckReport.IsForRestAddin ? "Oracle Visual Builder Add-in for Excel" : "ADF Desktop Integration");
        }

        /// <summary>
        /// Perform the version checking.
        /// </summary>
        protected override void PerformSpecificCheck()
        {
            // silently check for the existence of Excel versions on this client
            this.CheckExcelVersions();

            // log the detected versions in the clear
            foreach (string excelLongVersion in this.ExcelLongVersions)
            {
                this.ExcelLongVersionsString += excelLongVersion + "; ";
            }
            // tidy up
            this.ExcelLongVersionsString = this.ExcelLongVersionsString.Trim().TrimEnd(';');
            // put the detected versions in the version string
            this.Item.VersionString = this.ExcelLongVersionsString;
            HealthCheckLogger.Logger.LogToReport("Detected Excel long versions summary: {0}", this.ExcelLongVersionsString);

            if (1 == this.ExcelVersionsCount)
            {
                // adjust the item result based on unique version information
                this.CheckSupportExpiration();
            }
            else if (1 < this.ExcelVersionsCount)
            {
                // overlapping Excel versions result in a warning that needs further investigation
                this.Item.Result = HealthCheckResult.Warning;
                this.Item.Comment = FormResources.ExcelInstalledMultipleWarningComment;
                this.Item.EnglishComment = "Multiple versions detected";
                this.Item.HelpText = StringHelper.SafeFormat(FormResources.ExcelInstalledMultipleWarningHelpText, this.ExcelLongVersionsString);
            }

            if (0 < this.ExcelNewVersions.Count)
            {
                // log the detected versions in the clear
                foreach (string excelNewVersion in this.ExcelNewVersions)
                {
                    this.ExcelNewVersionsString += excelNewVersion + "; ";
                }
                // tidy up
                this.ExcelNewVersionsString = this.ExcelNewVersionsString.Trim().TrimEnd(';');
                HealthCheckLogger.Logger.LogToReport("Detected Excel new versions summary: {0}", this.ExcelNewVersionsString);

                // newer Excel versions result in a warning that needs further investigation
                this.Item.Result = HealthCheckResult.Warning;
                this.Item.Comment = FormResources.ExcelInstalledNewWarningComment;
                this.Item.EnglishComment = "Further investigation needed";
                this.Item.HelpText = StringHelper.SafeFormat(FormResources.ExcelInstalledNewWarningHelpText, this.ExcelNewVersionsString);
            }
        }

        /// <summary>
        /// Check for Excel versions.
        /// </summary>
        private void CheckExcelVersions()
        {
            string regkeyWindowsCurrentVersionUninstall = string.Empty;

            try
            {
                // check HKLM\SOFTWARE\Microsoft\Office\<versionnumber>\Common\InstallRoot for path.
                HealthCheckLogger.Logger.LogToReport("Getting install location information from InstallRoot.Path.");

                foreach (string candidateVersion in ExcelChecker.s_candidateVersions)
                {
                    var psRootArray = new Object[]
                    {
                        RegistryHelper.GetKeyValue(true, false, "SOFTWARE\\Microsoft\\Office\\" + candidateVersion + "\\Common\\InstallRoot", "Path"),
                        RegistryHelper.GetKeyValue(true, true, "SOFTWARE\\Microsoft\\Office\\" + candidateVersion + "\\Common\\InstallRoot", "Path"),
                        RegistryHelper.GetKeyValue(true, false, "SOFTWARE\\Microsoft\\Office\\" + candidateVersion + "\\Excel\\InstallRoot", "Path"),
                        RegistryHelper.GetKeyValue(true, true, "SOFTWARE\\Microsoft\\Office\\" + candidateVersion + "\\Excel\\InstallRoot", "Path")
                    };
                    string psRoot = string.Empty;
                    bool found = false;

                    // check installation root for excel.exe
                    foreach (var ipsRoot in psRootArray)
                    {
                        if (ipsRoot != null)
                        {
                            psRoot = Path.Combine(((String)ipsRoot).ToString(), "EXCEL.EXE");
                            HealthCheckLogger.Logger.LogToReport("Looking for EXCEL.EXE under install location: {0}.", psRoot);

                            if (File.Exists(psRoot))
                            {
                                HealthCheckLogger.Logger.LogToReport("EXCEL.EXE found under install location: {0}.", psRoot);
                                found = true;
                                break;
                            }
                            HealthCheckLogger.Logger.LogToReport("EXCEL.EXE not found.");
                        }
                    }

                    if (found == true)
                    {
                        HealthCheckLogger.Logger.LogToReport("Getting file info of EXCEL.EXE");
                        System.Diagnostics.FileVersionInfo fileVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(psRoot);
                        if ((null != fileVersionInfo) && !String.IsNullOrEmpty(fileVersionInfo.ProductVersion))
                        {
                            this.ExcelVersions.Add(candidateVersion);
                            string longExcelVersionName = this.EnglishName;
                            switch (fileVersionInfo.ProductMajorPart)
                            {
                                case 12:
                                    longExcelVersionName += " 2007";
                                    break;
                                case 14:
                                    longExcelVersionName += " 2010";
                                    break;
                                case 15:
                                    longExcelVersionName += " 2013";
                                    break;
                                case 16:
                                    longExcelVersionName += " 2016";
                                    break;
                                default:
                                    HealthCheckLogger.Logger.LogToReport("unexpected Excel version: {0}", fileVersionInfo.ProductVersion);
                                    break;
                            }
                            HealthCheckLogger.Logger.LogToReport("{0} ({1}) installed.", longExcelVersionName, fileVersionInfo.ProductVersion);
                            this.ExcelLongVersions.Add(StringHelper.SafeFormat("{0} ({1})", longExcelVersionName, fileVersionInfo.ProductVersion));
                        }
                        else
                        {
                            HealthCheckLogger.Logger.LogToReport("Could not get file info from EXCEL.EXE.");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HealthCheckLogger.Logger.LogToReport(ex, "Exception caught while checking Excel versions (part 1 - InstallRoot).");
            }

            try
            {
                // Check for more extensive version presence in the registry - the "Add/Remove Programs" data
                regkeyWindowsCurrentVersionUninstall = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
                HealthCheckLogger.Logger.LogToReport("Searching subkey names in {0}", regkeyWindowsCurrentVersionUninstall);
                List<string> subKeyNames = RegistryHelper.GetSubKeyNames(true, false, regkeyWindowsCurrentVersionUninstall);
                // is any subkey name referring to O365ProPlus?
                List<string> o365ProPlusSubKeyNames = new List<string>();
                foreach (string subKeyName in subKeyNames)
                {
                    if (subKeyName.IndexOf("O365ProPlus") == 0)
                    {
                        HealthCheckLogger.Logger.LogToReport("Found key starting with O365ProPlus: {0}", subKeyName);
                        o365ProPlusSubKeyNames.Add(subKeyName);
                    }
                }
                if (o365ProPlusSubKeyNames.Count == 0)
                {
                    HealthCheckLogger.Logger.LogToReport("There is no key starting with O365ProPlus");
                }
                else
                {
                    // get values of interest from subkeys
                    string subKeyPath = String.Empty;
                    string installedDisplayName = String.Empty;
                    string installedDisplayVersion = String.Empty;
                    foreach (string o365ProPlusSubKeyName in o365ProPlusSubKeyNames)
                    {
                        subKeyPath = regkeyWindowsCurrentVersionUninstall + "\\" + o365ProPlusSubKeyName;
                        installedDisplayName = RegistryHelper.GetKeyValue(true, false, subKeyPath, "DisplayName").ToString();
                        installedDisplayVersion = RegistryHelper.GetKeyValue(true, false, subKeyPath, "DisplayVersion").ToString();

                        Version installedDisplayVersionObject = new Version(installedDisplayVersion);
                        string excelVersionNumber = installedDisplayVersionObject.Major.ToString() + ".0";

                        // Exclude Excel versions that are higher than the highest known (that we know to check)
                        if (installedDisplayVersionObject.Major <= ExcelChecker.HighestCandidateVersion)
                        {
                            string excelLongVersionName = StringHelper.SafeFormat("{0} ({1})", installedDisplayName, installedDisplayVersion);
                            if (!this.ExcelVersions.Contains(excelVersionNumber))
                            {
                                this.ExcelVersions.Add(excelVersionNumber);
                                this.ExcelLongVersions.Add(excelLongVersionName);
                            }
                            else
                            {
                                // so, let's check for new long version names that do not match a long version name already detected
                                bool add = true;
                                for (int ivers = 0; ivers < this.ExcelLongVersions.Count; ivers++)
                                {
                                    if (ExcelLongVersions[ivers].Contains(installedDisplayVersion))
                                    {
                                        add = false;
                                        break;
                                    }
                                }
                                if (add)
                                {
                                    this.ExcelLongVersions.Add(excelLongVersionName);
                                }
                            }
                        }
                        else
                        {
                            this.ExcelNewVersions.Add(excelVersionNumber);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HealthCheckLogger.Logger.LogToReport(ex, "Exception caught while checking Excel versions (part 2 - Office365).");
            }

            this.CheckExcelFurtherVersions();
            this.CheckExcelClickToRun();
        }

        /// <summary>
        /// Check for more Excel versions in another registry area.
        /// </summary>
        private void CheckExcelFurtherVersions()
        {
            try
            {
                // try to get more accurate Excel version information from assoc key
                string regkeyExcelApplication = "SOFTWARE\\Classes\\Excel.Application";
                if (RegistryHelper.IsKeyPresent(true, false, regkeyExcelApplication))
                {
                    RegistryHelper.GetKeyValue(true, false, regkeyExcelApplication + "\\CurVer");
                }

                foreach (string candidateVersion in ExcelChecker.s_candidateVersions)
                {
                    // try to get more accurate Excel version information from assoc key
                    regkeyExcelApplication = "SOFTWARE\\Classes\\Excel.Application." + candidateVersion.Replace(".0", String.Empty);
                    if (RegistryHelper.IsKeyPresent(true, false, regkeyExcelApplication) && candidateVersion == "16.0")
                    {
                        // overrule Excel version based on key
                        if (!this.ExcelVersions.Contains(candidateVersion))
                        {
                            this.ExcelVersions.Add(candidateVersion);
                            this.ExcelLongVersions.Add(this.EnglishName + " 2016");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HealthCheckLogger.Logger.LogToReport(ex, "Exception caught while checking Excel versions (part 3 - SOFTWARE\\Classes\\Excel.Application).");
            }
        }

        /// <summary>
        /// Check for more Excel versions in another registry area.
        /// </summary>
        private void CheckExcelClickToRun()
        {
            try
            {
                HealthCheckLogger.Logger.LogToReport("ClickToRun info");
                string regkeyClickToRunConfiguration = "SOFTWARE\\Microsoft\\Office\\ClickToRun\\Configuration";
                if (RegistryHelper.IsKeyPresent(true, false, regkeyClickToRunConfiguration))
                {
                    object productReleaseIds = RegistryHelper.GetKeyValue(true, false, regkeyClickToRunConfiguration, "ProductReleaseIds");
                    string longExcelVersionName2019 = this.EnglishName + " 2019";
                    string longExcelVersionName2016 = this.EnglishName + " 2016";
                    if ((productReleaseIds != null) && (productReleaseIds.ToString().Contains("ProPlus2019")))
                    {
                        // replace the long version names with more accurate data
                        HealthCheckLogger.Logger.LogToReport("Office 2019 detected");
                        for (int i = 0; i < this.ExcelLongVersions.Count; i++)
                        {
                            string longExcelVersion = this.ExcelLongVersions[i];
                            if (longExcelVersion.StartsWith(longExcelVersionName2016))
                            {
                                this.ExcelLongVersions[i] = longExcelVersion.Replace(longExcelVersionName2016, longExcelVersionName2019);
                            }
                        }
                    }
                    // currently we don't need this short version name for our processing:
                    object platform = RegistryHelper.GetKeyValue(true, false, regkeyClickToRunConfiguration, "Platform");
                    // currently we don't need this more presentable version name for our processing:
                    object versionToReport = RegistryHelper.GetKeyValue(true, false, regkeyClickToRunConfiguration, "VersionToReport");
                    // information about monthly vs Semi-Annual Channel - currently we don't need this for our processing:
                    object audienceData = RegistryHelper.GetKeyValue(true, false, regkeyClickToRunConfiguration, "AudienceData");
                }
            }
            catch (Exception ex)
            {
                HealthCheckLogger.Logger.LogToReport(ex, "Exception caught while checking Excel versions (part 4 - ClickToRun).");
            }
        }

        /// <summary>
        /// Check support expiration for the single Excel install version we have found.
        /// </summary>
        private void CheckSupportExpiration()
        {
            DateTime expirationDate = new DateTime(2099, 1, 1);
            switch (this.ExcelVersions[0])
            {
                case "12.0":
                    expirationDate = new DateTime(2017, 10, 10);
                    break;
                case "14.0":
                    expirationDate = new DateTime(2020, 10, 13);
                    break;
                case "15.0":
                    break;
                case "16.0":
                    break;
                default:
                    HealthCheckLogger.Logger.LogToReport("unexpected Excel version: {0}", this.ExcelVersions[0]);
                    break;
            }
            DateTime now = DateTime.Now;
            TimeSpan _90days = new TimeSpan(90 * 24, 0, 0);

            if (now >= expirationDate)
            {
                this.Item.Result = HealthCheckResult.Failed;
                this.Item.Comment = FormResources.SupportEndedFailureComment;
                this.Item.EnglishComment = "Support ended";
                this.Item.HelpText = StringHelper.SafeFormat(FormResources.ExcelInstalledSupportEndedFailureHelpText, this.ExcelLongVersionsString);
            }
            else if (now.Add(_90days) >= expirationDate)
            {
                this.Item.Result = HealthCheckResult.Warning;
                this.Item.Comment = FormResources.SupportEndingWarningComment;
                this.Item.EnglishComment = "Support ending";
                this.Item.HelpText = StringHelper.SafeFormat(FormResources.ExcelInstalledSupportEndingWarningHelpText, this.ExcelLongVersionsString);
            }
            else
            {
                this.Item.Result = HealthCheckResult.Succeeded;
                this.Item.Comment = FormResources.InstalledSuccessComment;
                this.Item.EnglishComment = "Installed";
                this.Item.HelpText = StringHelper.SafeFormat(FormResources.ExcelInstalledSuccessHelpText, this.ExcelLongVersionsString);
            }
        }
        #endregion
    }
}
