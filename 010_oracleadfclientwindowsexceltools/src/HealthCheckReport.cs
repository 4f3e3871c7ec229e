/*
 * Runs the health check on construction and turns its results into a two-section text report.
 * Initialize builds an ordered list of ItemChecker instances, with the OS checker first, and sets
 * StringHelper.SensitiveInfoPatterns from the user profile location. CreateSectionPrimarySettings
 * then runs every checker, and CreateSectionDiagnosticSettings adds registry, environment and WMI
 * readings, reusing the OS item when its result is Info. Save asks for a path, WriteReportToFile
 * writes a header, each section's rows and the logger's output, and OpenReport launches the saved
 * file. The static IsForRestAddin flag picks the checker set, the file-name prefix and the header
 * text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;
using oracle.adf.client.windows.excel.tools.healthcheck.res;

namespace oracle.adf.client.windows.excel.tools.healthcheck
{
    /// <summary>
    /// This class builds a report.
    /// </summary>
    sealed class HealthCheckReport
    {
        /// <summary>
        /// Constructs a new report.
        /// </summary>
        internal HealthCheckReport()
        {
            // The whole check runs inside the constructor, so IsForRestAddin must already hold its
            // intended value when the report is created. Initialize reads that flag and so do the
            // checkers.
            RunHealthCheck();
        }

        /// <summary>
        /// Reports true if at least one checker reports HasFixableProblems. It asks every checker,
        /// because the |= operator does not stop early. The base ItemChecker always answers false,
        /// so only overriding checkers can make this true.
        /// </summary>
        internal bool IsFixableProblemFound
        {
            get
            {
                bool fixableProblemFound = false;
                foreach (ItemChecker itemChecker in m_checkers)
                {
                    fixableProblemFound |=  itemChecker.HasFixableProblems;
                }

                return fixableProblemFound;
            }
        }

        /// <summary>
        /// This list object is also the Rows of the "Primary Settings" section, so items added to
        /// it show up in the written report.
        /// </summary>
        internal List<HealthCheckItem> PrimarySettings { get; private set; }

        /// <summary>
        /// Calling this again rebuilds every list and checker and takes a new timestamp, so each
        /// run replaces the previous results instead of adding to them.
        /// </summary>
        internal void RunHealthCheck()
        {
            Cursor originalCursor = Cursor.Current;

            try
            {
                // The order is required. Initialize creates the checkers and the sensitive-info
                // patterns, the primary section sets m_osItem, and the diagnostic section reads
                // m_osItem and m_excelChecker.
                Cursor.Current = Cursors.WaitCursor;
                Initialize();
                CreateSectionPrimarySettings();
                CreateSectionDiagnosticSettings();
            }
            catch (Exception ex)
            {
                // Any exception ends the remaining steps. The user sees one generic message, and
                // the details go into the report log.
                MessageHelper.ShowError(FormResources.ErrorMessageBoxTitle, FormResources.ErrorMessageUnableToCompleteHealthCheck);
                HealthCheckLogger.Logger.LogToReport(ex, "Exception caught while running health check.");
            }
            finally
            {
                // The finally block puts back whatever cursor was active before, on both success
                // and failure.
                Cursor.Current = originalCursor;
            }
        }

        /// <summary>
        /// Calls each checker's FixProblems in list order. ItemChecker's own version does nothing,
        /// so only checkers that override it act.
        /// </summary>
        internal void FixProblems()
        {
            foreach (ItemChecker itemChecker in m_checkers)
            {
                itemChecker.FixProblems();
            }
        }

        internal void Save()
        {
            string fileName = string.Empty;

            using (SaveFileDialog fileDialog = new SaveFileDialog())
            {
                fileDialog.Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*";
                fileDialog.Title = FormResources.SaveFileDialogTitle;
                fileDialog.AddExtension = true;
                fileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                // The suggested name is "vbafe" or "adfdi", chosen by IsForRestAddin, followed by
                // "-health-check-report-" and m_time formatted as yyyyMMddHHmmss. m_time is the
                // moment Initialize ran, not the moment of saving.
                fileDialog.FileName = string.Format((IsForRestAddin ? "vbafe" : "adfdi") + "-health-check-report-{0}.txt", m_time.ToString("yyyyMMddHHmmss"));

                if (fileDialog.ShowDialog() == DialogResult.OK)
                {
                    fileName = fileDialog.FileName;

					Cursor originalCursor = Cursor.Current;

                    try
                    {
                        // The wait cursor covers only the file write. It is restored in the
                        // finally block before OpenReport runs.
                        Cursor.Current = Cursors.WaitCursor;                        
                        WriteReportToFile(fileName);
                    }
                    catch (Exception ex)
                    {
                        MessageHelper.ShowError(FormResources.ErrorMessageBoxTitle, StringHelper.SafeFormat(FormResources.ErrorMessageUnableToSaveReport, fileName));
                        HealthCheckLogger.Logger.LogToReport(ex, "Exception caught while writing report to file.");
                        // When the write fails, this return skips OpenReport, so a partial or
                        // missing file is never launched.
                        return;
                    }
                    finally
                    {
                        Cursor.Current = originalCursor;
                    }

                    OpenReport(fileName);
                }
            }
        }

        /// <summary>
        /// The file is always overwritten, because append is false, and written as UTF-8. For each
        /// row, EnglishName follows a blank line and a tab, and the next line holds "..." plus the
        /// result enum's name. A non-empty comment and a non-empty version follow, each after a
        /// tab. For example: "\tMSIE" on one line, then "...Succeeded\tOK\t11.0".
        /// </summary>
        internal void WriteReportToFile(string fileName)
        {
            using (StreamWriter sw = new StreamWriter(fileName, false, Encoding.UTF8))
            {
                sw.WriteLine(IsForRestAddin ? "Report: Oracle Visual Builder Add-in for Excel Health Check" : "Report: Oracle ADF Desktop Integration Health Check");
                sw.WriteLine(Application.ProductVersion);
                // The timestamp is converted to UTC so the report does not depend on the machine's
                // local time zone.
                sw.WriteLine(StringHelper.SafeFormat("Generated: (Coordinated Universal Time) {0}", m_time.ToUniversalTime().ToString()));
                sw.WriteLine();

                StringBuilder sb = new StringBuilder();

                foreach (HealthCheckSection section in m_reportSections)
                {
                    // A single StringBuilder is reused and cleared before each title and each row.
                    // The row's leading Environment.NewLine therefore supplies the blank line
                    // between rows.
                    sb.Remove(0, sb.Length);
                    sb.Append(section.Title).AppendLine();
                    sw.Write(sb.ToString());

                    foreach (HealthCheckItem item in section.Rows)
                    {
                        sb.Remove(0, sb.Length);
                        sb.Append(Environment.NewLine);
                        sb.Append('\t');
                        sb.Append(item.EnglishName);
                        sb.Append(Environment.NewLine);
                        sb.Append("...");
                        sb.Append(item.Result.ToString());
                        if (!string.IsNullOrEmpty(item.EnglishComment))
                        {
                            sb.Append('\t');
                            sb.Append(item.EnglishComment);
                        }

                        if (!string.IsNullOrEmpty(item.VersionString))
                        {
                            sb.Append('\t');
                            sb.Append(item.VersionString);
                        }

                        sw.WriteLine(sb.ToString());
                    }

                    // Writes an empty line after each section's last row to separate it from the
                    // next section or the log.
                    sw.WriteLine();
                }

                // Appends everything the logger has gathered so far, including the messages
                // written while the checks ran.
                sw.WriteLine("Log");
                sw.Write(HealthCheckLogger.Logger.Output());
            }
        }

        /// <summary>
        /// Resets all per-run state. The checker order matters: CreateSectionPrimarySettings
        /// assumes index 0 is the OS checker.
        /// </summary>
        private void Initialize()
        {
            m_reportSections = new List<HealthCheckSection>();
            PrimarySettings = new List<HealthCheckItem>();
            m_time = DateTime.Now;
            // The patterns are set before any checker runs. StringHelper.ReplaceSensitiveInfo,
            // used on the add-ins dump, depends on them.
            StringHelper.SensitiveInfoPatterns = FindReplacements();

            m_checkers = new List<ItemChecker>();

            // This must stay the first entry in m_checkers. The primary section runs it separately
            // and starts its loop at index 1.
            m_osChecker = new OSChecker();
            m_checkers.Add(m_osChecker); 

            m_dotNetChecker = new DotNetChecker();
            m_checkers.Add(m_dotNetChecker);

            m_ieChecker = new IEChecker();
            m_checkers.Add(m_ieChecker);

            m_vstoChecker = new VSTOChecker();
            m_checkers.Add(m_vstoChecker);

            m_excelChecker = new ExcelChecker();
            m_checkers.Add(m_excelChecker);

            // IsVBOMChecked is a private static flag. The VBA project checker is added only when
            // it is true, and it takes the Excel checker as input.
            if (IsVBOMChecked)
            {
                m_vbomChecker = new VBOMChecker(m_excelChecker);
                m_checkers.Add(m_vbomChecker);
            }

            // Exactly one pair of installation and enabled checkers is added. The enabled checker
            // receives the installation checker and the Excel checker it depends on, and is added
            // after them.
            if (IsForRestAddin)
            {
                m_restAddinInstallationChecker = new RestAddinInstallationChecker();
                m_checkers.Add(m_restAddinInstallationChecker);

                m_restAddinEnabledChecker = new RestAddinEnabledChecker(m_restAddinInstallationChecker, m_excelChecker);
                m_checkers.Add(m_restAddinEnabledChecker);
            }
            else
            {
                m_adfdiChecker = new AdfdiInstallationChecker();
                m_checkers.Add(m_adfdiChecker);

                m_adfdiEnabledChecker = new AdfdiEnabledChecker(m_adfdiChecker, m_excelChecker);
                m_checkers.Add(m_adfdiEnabledChecker);
            }
        }

        /// <summary>
        /// Builds regex and replacement pairs that mask the folder directly below the profiles
        /// root. The root comes from the USERPROFILE variable and from the ProfileList registry
        /// value. Each source adds a backslash pattern and a forward-slash pattern. Each source is
        /// attempted independently, so an error in one still lets the other add its pairs.
        /// </summary>
        private static List<KeyValuePair<string, string>> FindReplacements()
        {
            HealthCheckLogger.Logger.LogToReport(string.Empty);
            HealthCheckLogger.Logger.LogToReport("Preparing to omit user private information.");
            List<KeyValuePair<string, string>> replacements = new List<KeyValuePair<string, string>>();
            string directorySuffix = "{user profile directory}";

            string userProfileDirectoryFromEnvVar = string.Empty;
            string userProfileDirectoryFromRegistryKey = string.Empty;

            try
            {
                string profileDirectoryEnvVar = Environment.GetEnvironmentVariable("USERPROFILE");
                if (profileDirectoryEnvVar != null)
                {
                    // The root is the parent of the user's own profile folder. For example, if
                    // USERPROFILE is C:\Users\someone, the root is C:\Users.
                    userProfileDirectoryFromEnvVar = Directory.GetParent(profileDirectoryEnvVar).FullName;
                    HealthCheckLogger.Logger.LogToReport("Parent directory of USERPROFILE: " + userProfileDirectoryFromEnvVar);
                    // Only backslashes are escaped. C:\Users becomes the regex C:\\Users\\.*?\\,
                    // which lazily matches C:\Users\<any name>\ and is replaced with "{user
                    // profile directory}\".
                    string oldRegexFromEnvVar = userProfileDirectoryFromEnvVar.Replace(@"\", @"\\") + @"\\.*?\\";
                    KeyValuePair<string, string> replacementUsingEnvVar = new KeyValuePair<string, string>(oldRegexFromEnvVar, directorySuffix + @"\");
                    replacements.Add(replacementUsingEnvVar);
                    // Turning each escaped "\\" into "\/" gives C:\/Users\/.*?\/. That pattern
                    // matches the same path written with forward slashes, and it is replaced with
                    // "{user profile directory}/".
                    KeyValuePair<string, string> replacementUsingEnvVarIcaClients = new KeyValuePair<string, string>(oldRegexFromEnvVar.Replace(@"\\", @"\/"), directorySuffix + "/");
                    replacements.Add(replacementUsingEnvVarIcaClients);
                }
            }
            catch (Exception ex)
            {
                HealthCheckLogger.Logger.LogToReport(ex, "Exception caught while getting user profile path from environment variable.");
            }

            try
            {
                object profileDirectoryRegValue = RegistryHelper.GetKeyValue(true, false, @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList", "ProfilesDirectory", null);
                if (profileDirectoryRegValue != null)
                {
                    userProfileDirectoryFromRegistryKey = (string)profileDirectoryRegValue;
                    // The registry pair is skipped when its text is exactly equal to the
                    // environment-derived root, which avoids adding the same pattern twice. The
                    // comparison is case-sensitive.
                    if (userProfileDirectoryFromRegistryKey != userProfileDirectoryFromEnvVar)
                    {
                        string oldRegexFromRegistryKey = userProfileDirectoryFromRegistryKey.Replace(@"\", @"\\") + @"\\.*?\\";
                        KeyValuePair<string, string> replacementUsingRegValue = new KeyValuePair<string, string>(oldRegexFromRegistryKey, directorySuffix + @"\");
                        replacements.Add(replacementUsingRegValue);
                        KeyValuePair<string, string> replacementUsingRegValueIcaClients = new KeyValuePair<string, string>(oldRegexFromRegistryKey.Replace(@"\\", @"\/"), directorySuffix + "/");
                        replacements.Add(replacementUsingRegValueIcaClients);
                    }
                }
            }
            catch (Exception ex)
            {
                HealthCheckLogger.Logger.LogToReport(ex, "Exception caught while getting user profile path from registry key.");
            }

            return replacements;
        }

        /// <summary>
        /// Opens the saved file through Process.Start, so the program associated with the file type
        /// handles it. A failure shows a message and is logged, but does not propagate.
        /// </summary>
        private static void OpenReport(string fileName)
        {
            try
            {
                Process.Start(fileName);             
            }
            catch (Exception ex)
            {
                MessageHelper.ShowError(FormResources.ErrorMessageBoxTitle, StringHelper.SafeFormat(FormResources.ErrorMessageUnableToOpenReport, fileName));
                HealthCheckLogger.Logger.LogToReport(ex, "Unable to open report.");
            }            
        }

        /// <summary>
        /// The OS item goes into this section only when it is not Info, which happens when the OS
        /// check set a Failed or Warning result. Every other checker is always run and added, in
        /// list order, starting after the OS checker at index 0.
        /// </summary>
        private void CreateSectionPrimarySettings()
        {
            m_osItem = m_osChecker.DoCheck();
            if (m_osItem.Result != HealthCheckResult.Info)
            {
                PrimarySettings.Add(m_osItem);
            }

            for (int i = 1; i < m_checkers.Count; i++)
            {                
                PrimarySettings.Add(m_checkers[i].DoCheck());
            }

            HealthCheckSection section = new HealthCheckSection("Primary Settings", PrimarySettings);
            m_reportSections.Add(section);
        }

        /// <summary>
        /// Must run after CreateSectionPrimarySettings, because it reads m_osItem. Each reading has
        /// its own try block, so a failure leaves that value empty but still adds the row.
        /// </summary>
        private void CreateSectionDiagnosticSettings()
        {
            List<HealthCheckItem> diagnosticSettings = new List<HealthCheckItem>();
            // This is the counterpart of the primary-section test: an Info OS item appears here
            // instead, so it is always listed exactly once.
            if (m_osItem.Result == HealthCheckResult.Info)
            {
                diagnosticSettings.Add(m_osItem);
            }

            HealthCheckLogger.Logger.LogToReport(string.Empty);
            HealthCheckLogger.Logger.LogToReport("Started checking item system manufacturer");            
            string systemManufacturer = OSChecker.GetSystemManufacturer();
            HealthCheckItem systemManufacturerItem = new HealthCheckItem("System manufacturer (and model)", systemManufacturer);
            diagnosticSettings.Add(systemManufacturerItem);            
            HealthCheckLogger.Logger.LogToReport("Completed checking item system manufacturer");

            HealthCheckLogger.Logger.LogToReport(string.Empty);
            HealthCheckLogger.Logger.LogToReport("Started checking item OEM manufacturer");            
            string oemManufacturer = OSChecker.GetOEMManufacturer();
            HealthCheckItem oemManufacturerItem = new HealthCheckItem("OEM manufacturer", oemManufacturer);
            diagnosticSettings.Add(oemManufacturerItem);            
            HealthCheckLogger.Logger.LogToReport("Completed checking item OEM manufacturer");

            HealthCheckLogger.Logger.LogToReport(string.Empty);
            HealthCheckLogger.Logger.LogToReport("Started checking item environment variable SESSIONNAME");
            HealthCheckLogger.Logger.LogToReport("ICA - Citrix session, RDP - RDP session, Console - normal.");

            string sessionName = string.Empty;

            try
            {
                // If SESSIONNAME is not defined, the value stored in the row is null rather than
                // empty.
                sessionName = Environment.GetEnvironmentVariable("SESSIONNAME");
                HealthCheckLogger.Logger.LogToReport("Environment variable SESSIONNAME is {0}.", sessionName);                
            }
            catch (Exception ex)
            {
                HealthCheckLogger.Logger.LogToReport(ex, "Exception caught while checking environment variable SESSIONNAME.");
            }

            HealthCheckItem sessionNameItem = new HealthCheckItem("SESSIONNAME", sessionName);
            diagnosticSettings.Add(sessionNameItem);            
            HealthCheckLogger.Logger.LogToReport("Completed checking item environment variable SESSIONNAME");

            HealthCheckLogger.Logger.LogToReport(string.Empty);
            HealthCheckLogger.Logger.LogToReport("Started checking item Time Zone");

            string timeZoneName = string.Empty;

            try
            {
                TimeZone tz = TimeZone.CurrentTimeZone;
                // Uses the daylight name if the current moment is in daylight saving time, and the
                // standard name otherwise.
                timeZoneName = tz.IsDaylightSavingTime(DateTime.Now) ? tz.DaylightName : tz.StandardName;
                HealthCheckLogger.Logger.LogToReport("Time zone name is {0}.", timeZoneName);
            }
            catch (Exception ex)
            {
                HealthCheckLogger.Logger.LogToReport(ex, "Exception caught while checking Time zone info.");
            }

            HealthCheckItem timeZoneItem = new HealthCheckItem("Time Zone", timeZoneName);
            diagnosticSettings.Add(timeZoneItem);            
            HealthCheckLogger.Logger.LogToReport("Completed checking item Time Zone");

            HealthCheckLogger.Logger.LogToReport(string.Empty);
            HealthCheckLogger.Logger.LogToReport("Started checking item Browser Compatibility");
            string browserCompatibility = string.Empty;

            try
            {
                string path = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION";

                // Three lookups with different RegistryHelper flag combinations are tried in turn,
                // and the first non-null value wins.
                object browserEmulationRegValue = RegistryHelper.GetKeyValue(false, false, path, "excel.exe", null);

                if (browserEmulationRegValue == null)
                {
                    browserEmulationRegValue = RegistryHelper.GetKeyValue(true, false, path, "excel.exe", null);
                }

                if (browserEmulationRegValue == null)
                {
                    browserEmulationRegValue = RegistryHelper.GetKeyValue(true, true, path, "excel.exe", null);
                }

                if (browserEmulationRegValue != null)
                {
                    // The emulation value is divided by 1000 using integer division to get the
                    // browser version. For example, 11001 gives 11, reported as "IE11".
                    int browserEmulation = Convert.ToInt32(browserEmulationRegValue) / 1000;
                    browserCompatibility = "IE" + browserEmulation.ToString();
                    HealthCheckLogger.Logger.LogToReport("Excel's embedded browser compatibility view/document mode is {0}.", browserEmulationRegValue.ToString());
                }
                else
                {
                    // If the value is absent from all three locations, the result is "Not found
                    // (OK)".
                    browserCompatibility = "Not found (OK)";
                    HealthCheckLogger.Logger.LogToReport("Excel's embedded browser compatibility view/document mode is not set (OK).");
                }
            }
            catch (Exception ex)
            {
                HealthCheckLogger.Logger.LogToReport(ex, "Exception caught while checking Browser Compatibility.");
            }

            HealthCheckItem browserCompatibilityItem = new HealthCheckItem("Browser Compatibility", browserCompatibility);
            diagnosticSettings.Add(browserCompatibilityItem);            
            HealthCheckLogger.Logger.LogToReport("Completed checking item Browser Compatibility");

            HealthCheckLogger.Logger.LogToReport(string.Empty);
            HealthCheckLogger.Logger.LogToReport("Started checking item RenderForMonitorDpi");

            string renderForMonitorDpi = string.Empty;

            try
            {
                // Each installed Excel version appends one part, in the form "<setting> (Excel
                // <version>) " with a trailing space. If an exception occurs, the parts already
                // built are kept.
                foreach (string excelVersion in m_excelChecker.ExcelVersions)
                {
                    string itemValue = string.Empty;

                    HealthCheckLogger.Logger.LogToReport("Checking user setting of RenderForMonitorDpi (0 for \"Compatibility Mode\", 1 for \"Optimize for best appearance\")");

                    string renderForMonitorDpiUserSettingPath = string.Format(@"{0}\{1}\{2}", @"Software\Microsoft\Office", excelVersion, @"Excel\Options");
                    object renderForMonitorDpiUserSettingRegValue = RegistryHelper.GetKeyValue(false, false, renderForMonitorDpiUserSettingPath, "RenderForMonitorDpi", null);

                    if (renderForMonitorDpiUserSettingRegValue != null)
                    {
                        HealthCheckLogger.Logger.LogToReport("Excel's RenderForMonitorDpi user setting is {0}.", renderForMonitorDpiUserSettingRegValue.ToString());
                        // A user value of exactly "0" means Compatibility Mode. Any other value,
                        // not only "1", is reported as Optimize for best appearance.
                        itemValue = renderForMonitorDpiUserSettingRegValue.ToString() == "0" ? "Compatibility Mode" : "Optimize for best appearance";
                    }
                    else
                    {
                        HealthCheckLogger.Logger.LogToReport("Excel's RenderForMonitorDpi user setting is not found (OK)");
                        itemValue = "Not found (OK)";
                    }

                    HealthCheckLogger.Logger.LogToReport("Checking group policy control of RenderForMonitorDpi (if set to 1, the setting chosen by the user is ignored and it is treated as \"Compatibility Mode\")");

                    string renderForMonitorDpiGroupPolicySettingPath = string.Format(@"{0}\{1}\{2}", @"Software\Policies\Microsoft\Office", excelVersion, "excel");
                    object renderForMonitorDpiGroupPolicySettingRegValue = RegistryHelper.GetKeyValue(false, false, renderForMonitorDpiGroupPolicySettingPath, "ForceLegacyDpiAwarenessMode", null);

                    if (renderForMonitorDpiGroupPolicySettingRegValue != null)
                    {
                        HealthCheckLogger.Logger.LogToReport("Group policy control of RenderForMonitorDpi is {0}.", renderForMonitorDpiGroupPolicySettingRegValue.ToString());

                        // A policy value of "1" overrides the user setting read above. Any other
                        // policy value is only logged.
                        if (renderForMonitorDpiGroupPolicySettingRegValue.ToString() == "1")
                        {
                            itemValue = "Compatibility Mode (forced by Group Policy)";
                        }
                    }
                    else
                    {
                        HealthCheckLogger.Logger.LogToReport("Group policy control of RenderForMonitorDpi is not found (OK)");
                    }

                    renderForMonitorDpi += itemValue + " (Excel " + excelVersion + ") ";
                }
            }
            catch (Exception ex)
            {
                HealthCheckLogger.Logger.LogToReport(ex, "Exception caught while checking RenderForMonitorDpi.");
            }

            HealthCheckItem renderForMonitorDpiItem = new HealthCheckItem("RenderForMonitorDpi", renderForMonitorDpi);
            diagnosticSettings.Add(renderForMonitorDpiItem);            
            HealthCheckLogger.Logger.LogToReport("Completed checking item RenderForMonitorDpi");

            HealthCheckLogger.Logger.LogToReport(string.Empty);
            HealthCheckLogger.Logger.LogToReport("Started checking item Excel add-ins");

            string excelAddins = string.Empty;

            try
            {
                StringBuilder uniqueKeyValuePairs = new StringBuilder();
                uniqueKeyValuePairs.AppendLine();
                uniqueKeyValuePairs.AppendLine("====================");                
                // Three registry locations are dumped into one builder between two separator
                // lines. The same path is read with different RegistryHelper flag combinations.
                RegistryHelper.Dump(false, false, @"Software\Microsoft\Office\Excel\Addins", uniqueKeyValuePairs);
                RegistryHelper.Dump(true, true, @"SOFTWARE\Microsoft\Office\Excel\Addins", uniqueKeyValuePairs);
                RegistryHelper.Dump(true, false, @"SOFTWARE\Microsoft\Office\Excel\Addins", uniqueKeyValuePairs);
                uniqueKeyValuePairs.AppendLine("====================");
                excelAddins = uniqueKeyValuePairs.ToString();                
                // The dump may contain profile paths, so it is masked with the patterns from
                // FindReplacements before it goes into the report. If anything above throws, the
                // row stays empty.
                excelAddins = StringHelper.ReplaceSensitiveInfo(excelAddins);
            }
            catch (Exception ex)
            {
                HealthCheckLogger.Logger.LogToReport(ex, "Exception caught while checking Excel add-ins.");
            }

            HealthCheckItem excelAddinsItem = new HealthCheckItem("Excel add-ins", excelAddins);
            diagnosticSettings.Add(excelAddinsItem);            
            HealthCheckLogger.Logger.LogToReport("Completed checking item Excel add-ins");

            // Sections are written in the order they are added, so Diagnostic Settings always
            // follows Primary Settings.
            HealthCheckSection section = new HealthCheckSection("Diagnostic Settings", diagnosticSettings);
            m_reportSections.Add(section);
        }

        /// <summary>
        /// m_reportSections holds the sections WriteReportToFile writes, in order. m_checkers is
        /// the ordered checker list shared by the sections, IsFixableProblemFound and FixProblems.
        /// </summary>
        private List<HealthCheckSection> m_reportSections;
        private List<ItemChecker> m_checkers;

        private OSChecker m_osChecker;
        private DotNetChecker m_dotNetChecker;
        private IEChecker m_ieChecker;
        private VSTOChecker m_vstoChecker;
        private ExcelChecker m_excelChecker;
        private VBOMChecker m_vbomChecker;
        private RestAddinInstallationChecker m_restAddinInstallationChecker;
        private RestAddinEnabledChecker m_restAddinEnabledChecker;
        private AdfdiInstallationChecker m_adfdiChecker;
        private AdfdiEnabledChecker m_adfdiEnabledChecker;

        /// <summary>
        /// Set by CreateSectionPrimarySettings and read by CreateSectionDiagnosticSettings to
        /// decide which section lists the OS result.
        /// </summary>
        private HealthCheckItem m_osItem;
        
        /// <summary>
        /// Captured once per run. It feeds both the suggested file name and the "Generated" line.
        /// </summary>
        private DateTime m_time;

        private static bool IsVBOMChecked;

        /// <summary>
        /// Shared static switch read here and by IEChecker's help text. It selects the checkers,
        /// the file prefix and the report title.
        /// </summary>
        internal static bool IsForRestAddin;
    }

    /// <summary>
    /// A titled group of report rows. Rows keeps the given sequence as is, so later changes to a
    /// list passed in are visible when writing.
    /// </summary>
    internal sealed class HealthCheckSection
    {
        internal string Title { get; set; }

        internal IEnumerable<HealthCheckItem> Rows { get; set; }

        internal HealthCheckSection(string title, IEnumerable<HealthCheckItem> rows)
        {
            Title = title;
            Rows = rows;
        }
    }
}
