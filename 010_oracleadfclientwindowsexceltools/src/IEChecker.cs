/*
 * Checks the Internet Explorer version recorded in the registry. The item starts as Failed with a
 * "Not supported" comment and help text, and PerformSpecificCheck changes it to Succeeded only
 * when the major version is 11 or higher. Any lookup or parsing problem is caught and logged,
 * leaving the initial Failed result.
 */
using System;
using oracle.adf.client.windows.excel.tools.healthcheck.res;

namespace oracle.adf.client.windows.excel.tools.healthcheck
{
    sealed class IEChecker : ItemChecker
    {        
        /// <summary>
        /// Inserted as the third argument of the failure help text.
        /// </summary>
        private const string UrlDetails = "https://support.microsoft.com/en-us/lifecycle/search?alpha=Internet%20Explorer";

        internal IEChecker()
            : base()
        { }

        protected override string EnglishName
        {
            get
            {
                return "MSIE";
            }
        }

        protected override string Name
        {
            get
            {
                return FormResources.ItemNameMSIE;
            }
        }

        protected override void InitializeItemResult()
        {
            base.InitializeItemResult();

            Item.Comment = FormResources.NotSupportedFailureComment;
            Item.EnglishComment = "Not supported";
            // The product display name is passed twice, once for each of the first two
            // placeholders in the resource string. The choice follows IsForRestAddin.
            Item.HelpText = StringHelper.SafeFormat(FormResources.MSIEFailureHelpText, HealthCheckReport.IsForRestAddin ? "Oracle Visual Builder Add-in for Excel" : "ADF Desktop Integration", HealthCheckReport.IsForRestAddin ? "Oracle Visual Builder Add-in for Excel" : "ADF Desktop Integration", UrlDetails);
        }

        protected override void PerformSpecificCheck()
        {
            try
            {
                // svcVersion is read first. The older Version value is used only when svcVersion
                // is missing.
                object ieSvcVersionValue = RegistryHelper.GetKeyValue(true, false, @"SOFTWARE\Microsoft\Internet Explorer", "svcVersion", null);

                if (ieSvcVersionValue != null)
                {
                    Item.VersionString = (string)ieSvcVersionValue;
                    HealthCheckLogger.Logger.LogToReport("IE Version found from svcVersion: {0}", Item.VersionString);
                }
                else
                {
                    object ieVersionValue = RegistryHelper.GetKeyValue(true, false, @"SOFTWARE\Microsoft\Internet Explorer", "Version", null);

                    if (ieVersionValue != null)
                    {
                        Item.VersionString = (string)ieVersionValue;
                        HealthCheckLogger.Logger.LogToReport("IE Version found from Version: {0}", Item.VersionString);
                    }
                    else
                    {
                        HealthCheckLogger.Logger.LogToReport("Could not find IE version in registry.");
                    }
                }

                // If neither value was found, VersionString is still the empty string from
                // initialization. The Version constructor then throws, and the catch below logs it
                // while the Failed result remains.
                Version ieVersion = new Version(Item.VersionString);

                // Only the major part counts. For example, "11.0.9600" passes, while "9.11.9600"
                // stays Failed.
                if (ieVersion.Major >= 11)
                {
                    Item.Result = HealthCheckResult.Succeeded;
                    Item.Comment = FormResources.OKSuccessComment;
                    Item.EnglishComment = "OK";                    
                    Item.HelpText = StringHelper.SafeFormat(FormResources.MSIESuccessHelpText, Item.VersionString);
                }
            }
            catch (Exception ex)
            {
                HealthCheckLogger.Logger.LogToReport(ex, "Exception caught while checking MSIE version.");
            }
        }
    }
}
