/*
 * Inspects the operating system and provides two static helpers that the report uses for hardware
 * details. The OS item defaults to Info, so it lands in the diagnostic section unless
 * PerformSpecificCheck finds an unsupported or ending product. The version string is built from
 * kernel32.dll's file version and then prefixed with the registry ProductName. ReleaseId and
 * BuildLabEx are only logged. GetSystemManufacturer queries WMI, and GetOEMManufacturer reads the
 * registry; both return an empty string when nothing is available.
 */
using System;
using System.IO;
using oracle.adf.client.windows.excel.tools.healthcheck.res;
using System.Management;
using System.Diagnostics;

namespace oracle.adf.client.windows.excel.tools.healthcheck
{
    sealed class OSChecker : ItemChecker
    {
        internal OSChecker()
            : base() { }

        protected override string EnglishName
        {
            get { return "Operating System"; }
        }

        protected override string Name
        {
            get { return "Operating System"; }
        }

        /// <summary>
        /// Concatenates one "Manufacturer (model: Model); " entry per Win32_ComputerSystem
        /// instance. Each instance is disposed after use.
        /// </summary>
        internal static string GetSystemManufacturer()
        {
            string systemManufacturer = string.Empty;

            try
            {
                using (ManagementClass win32ComputerSystem = new ManagementClass("Win32_ComputerSystem"))
                using (ManagementObjectCollection instances = win32ComputerSystem.GetInstances())
                {
                HealthCheckLogger.Logger.LogToReport("ManagementClass instances count: {0}", instances.Count);

                foreach (ManagementObject wmiInstance in instances) 
                {
                    using (wmiInstance)
                    {
                    systemManufacturer += StringHelper.SafeFormat("{0} (model: {1}); ", wmiInstance["Manufacturer"].ToString(), wmiInstance["Model"].ToString());                    
                    }
                }
                }
            }
            catch (Exception)
            {
                // Entries gathered before the exception are kept, so the returned text may be
                // partial.
                HealthCheckLogger.Logger.LogToReport("Could not get system info from Win32_ComputerSystem ManagementClass."); 
            }

            return systemManufacturer;
        }

        /// <summary>
        /// Returns the registry Manufacturer value as text, or an empty string when the value is
        /// absent.
        /// </summary>
        internal static string GetOEMManufacturer()
        {
            string oemInformationPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\OEMInformation";
            
            object manufacturerValue = RegistryHelper.GetKeyValue(true, false, oemInformationPath, "Manufacturer", null);

            if (manufacturerValue == null)
            {
                HealthCheckLogger.Logger.LogToReport("OEM manufacturer not found.");
                return string.Empty;
            }
            
            return manufacturerValue.ToString();
        }

        protected override void InitializeItemResult()
        {
            base.InitializeItemResult();

            // Starts from the base Failed item but sets it to Info, so a supported, unremarkable
            // OS is reported as information only.
            Item.Result = HealthCheckResult.Info;
        }

        protected override void PerformSpecificCheck()
        {
            try
            {
                HealthCheckLogger.Logger.LogToReport("System.Environment.OSVersion.VersionString is {0}.", Environment.OSVersion.VersionString);

                // The version comes from the file on disk rather than from Environment.OSVersion,
                // which is logged but not used for the item.
                string kernel32File = Path.Combine(Environment.SystemDirectory, "kernel32.dll");
                
                if (File.Exists(kernel32File))
                {
                    HealthCheckLogger.Logger.LogToReport("kernel32.dll found. Getting file version info of kernel32.dll.");

                    FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(kernel32File);

                    if (versionInfo != null && !string.IsNullOrEmpty(versionInfo.ProductVersion))
                    {
                        HealthCheckLogger.Logger.LogToReport("Product version of kernel32.dll is {0}.", versionInfo.ProductVersion);
                        // Only major, minor and build are kept. For example, ProductVersion parts
                        // 10, 0 and 19041 give "10.0.19041".
                        Item.VersionString = StringHelper.SafeFormat("{0}.{1}.{2}", versionInfo.ProductMajorPart, versionInfo.ProductMinorPart, versionInfo.ProductBuildPart);
                    }
                    else 
                    {
                        HealthCheckLogger.Logger.LogToReport("file version info of kernel32.dll not available.");
                    }
                }
                else 
                {
                    HealthCheckLogger.Logger.LogToReport("kernel32.dll not found.");
                }

                string keyCurrent = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
				
                // The first lookup uses one RegistryHelper flag combination. The second
                // combination is tried only if the first returns null.
                object productName = RegistryHelper.GetKeyValue(true, false, keyCurrent, "ProductName",null);
                
                if (productName == null)
                {
                	productName = RegistryHelper.GetKeyValue(true, true, keyCurrent, "ProductName", null);
				}
				
                if (productName != null)
                {
                    string winProductName = productName.ToString();
                    // The product name wraps the file version. For example, "Windows 10 Pro"
                    // becomes "Windows 10 Pro (10.0.19041)". If kernel32.dll gave no version, the
                    // parentheses are empty.
                    Item.VersionString = StringHelper.SafeFormat("{0} ({1})", winProductName, Item.VersionString);

                    // Any product name containing "Server" is marked Failed as not supported. The
                    // test is case-sensitive.
                    if (winProductName.Contains("Server"))
                    {
                        Item.Result = HealthCheckResult.Failed;
                        Item.Comment = FormResources.NotSupportedFailureComment;
                        Item.EnglishComment = "Not supported";
                        Item.HelpText = StringHelper.SafeFormat(FormResources.OSNotSupportedFailureHelpText, winProductName);
                    }
                    else
                    {
                        HealthCheckLogger.Logger.LogToReport("Windows Server? No.");
                    }

                    if (winProductName.StartsWith("Windows 7"))
                    {
                        DateTime timeNow = DateTime.Now;
                        DateTime windows7EOSDate = new DateTime(2020, 1, 14);
                        // 90 days is expressed as 2160 hours, which defines the warning window
                        // before the fixed end-of-support date.
                        TimeSpan time90days = new TimeSpan(90 * 24, 0, 0);

                        // On or after that date, the item is Failed. If the date falls within the
                        // next 90 days, it is a Warning. Earlier than that, the result stays Info.
                        if (timeNow >= windows7EOSDate)
                        {
                            Item.Result = HealthCheckResult.Failed;
                            Item.Comment = FormResources.SupportEndedFailureComment;
                            Item.EnglishComment = "Support ended";
                            Item.HelpText = StringHelper.SafeFormat(FormResources.OSSupportEndedFailureHelpText, winProductName);
                        }
                        else if (timeNow.Add(time90days) >= windows7EOSDate)
                        {
                            Item.Result = HealthCheckResult.Warning;
                            Item.Comment = FormResources.SupportEndingWarningComment;
                            Item.EnglishComment = "Support ending";
                            Item.HelpText = StringHelper.SafeFormat(FormResources.OSSupportEndingFailureHelpText, winProductName);
                        }
                    }
                }
                else
                {
                    HealthCheckLogger.Logger.LogToReport("Could not find ProductName for Windows.");
                }
                				
                // ReleaseId and BuildLabEx use the same two-step lookup as ProductName. They are
                // written only to the log and do not change the item.
                object winReleaseId = RegistryHelper.GetKeyValue(true, false, keyCurrent, "ReleaseId",null);
                
                if (winReleaseId == null)
				{
					winReleaseId = RegistryHelper.GetKeyValue(true, true, keyCurrent, "ReleaseId", null);
				}
                
                if (winReleaseId != null)
                {
					HealthCheckLogger.Logger.LogToReport("ReleaseId is {0}.", winReleaseId.ToString());
                }
                else
                {
                    HealthCheckLogger.Logger.LogToReport("ReleaseId not found (OK).");
                }
				
                object winBuildLab = RegistryHelper.GetKeyValue(true, false, keyCurrent, "BuildLabEx", null);
                
                if (winBuildLab == null)
                {
                    winBuildLab = RegistryHelper.GetKeyValue(true, true, keyCurrent, "BuildLabEx", null);
                }
                
                if (winBuildLab != null)
                {
                    HealthCheckLogger.Logger.LogToReport("BuildLabEx is {0}.", winBuildLab.ToString());                    
                }
                else
                {
                    HealthCheckLogger.Logger.LogToReport("BuildLabEx not found (OK).");
                }
            }
            catch (Exception ex)
            {
             	HealthCheckLogger.Logger.LogToReport(ex, "Exception caught while checking for Windows version.");
            }
        }
    }
}
