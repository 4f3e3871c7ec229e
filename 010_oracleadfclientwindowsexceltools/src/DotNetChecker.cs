using System;
using Microsoft.Win32;
using oracle.adf.client.windows.excel.tools.healthcheck.res;

namespace oracle.adf.client.windows.excel.tools.healthcheck
{
  /// <summary>
  /// Class to check if .NET Framework 4 installed.
  /// </summary>
  internal sealed class DotNetChecker : ItemChecker
  {
    #region Constructors and overrides

    /// <summary>
    /// Constructor.
    /// </summary>
    internal DotNetChecker()
    {
    }

    /// <summary>
    /// Override from base class.
    /// </summary>
    protected override void InitializeItemResult()
    {
      // Call base class
      base.InitializeItemResult();

      // Add additional comment
      Item.Comment = FormResources.NotFoundFailureComment;
      Item.EnglishComment = "Not found";
      if (HealthCheckReport.IsForRestAddin)
      {
        Item.HelpText = StringHelper.SafeFormat(FormResources.RestAddinDotNet4UpgradeRequiredHelpText,
                                                DotNetRequiredForRestAddin,
                                                RestAddinDotNetInstallerLink);
      }
      else
      {
        Item.HelpText = StringHelper.SafeFormat(FormResources.DotNet4InstalledFailureHelpText, "ADF Desktop Integration",
                                                DotNetInstallerLink);
      }
    }

    /// <summary>
    /// Override from base class.
    /// </summary>
    protected override void PerformSpecificCheck()
    {
      const string baseRegKey = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full";

      System.Object minorValue = RegistryHelper.GetKeyValue(true, false, baseRegKey, @"Version", null);
      if (minorValue == null)
      {
        minorValue = RegistryHelper.GetKeyValue(true, true, baseRegKey, @"Version", null);
      }
      if (minorValue != null)
      {
        Item.Result = HealthCheckResult.Succeeded;
        Item.Comment = FormResources.InstalledSuccessComment;
        Item.EnglishComment = "Installed";
        Item.VersionString = minorValue.ToString();
        Item.HelpText = StringHelper.SafeFormat(FormResources.DotNet4InstalledSuccessHelpText, Item.VersionString);
      }

      // Check the detailed revision number, if any
      object releaseKeyValue = RegistryHelper.GetKeyValue(true, false, baseRegKey, "Release", null);
      if (releaseKeyValue == null)
      {
        releaseKeyValue = RegistryHelper.GetKeyValue(true, true, baseRegKey, "Release", null);
      }

      // Check the string in release value
      if (releaseKeyValue != null)
      {
        Int32 releaseInt = Convert.ToInt32(releaseKeyValue);
        string versionStr = "No 4.5 or later version detected";
        if (releaseInt >= 528040)
        {
          versionStr = "4.8 or later";
        }
        else if (releaseInt >= 461808)
        {
          versionStr = "4.7.2";
        }
        else if (releaseInt >= 461308)
        {
          versionStr = "4.7.1";
        }
        else if (releaseInt >= 460798)
        {
          versionStr = "4.7";
        }
        else if (releaseInt >= 394802)
        {
          versionStr = "4.6.2";
        }
        else if (releaseInt >= 394254)
        {
          versionStr = "4.6.1";
        }
        else if (releaseInt >= 393295)
        {
          versionStr = "4.6";
        }
        else if (releaseInt >= 379893)
        {
          versionStr = "4.5.2";
        }
        else if (releaseInt >= 378675)
        {
          versionStr = "4.5.1";
        }
        else if (releaseInt >= 378389)
        {
          versionStr = "4.5";
        }
        else
        {
          versionStr = "less than 4.5";
        }
        HealthCheckLogger.Logger.LogToReport(".NET version : {0}", versionStr);

        if (HealthCheckReport.IsForRestAddin)
        {
          if (releaseInt < 460798)
          {
            // Upgrading is required
            Item.Result = HealthCheckResult.Failed;
            Item.Comment = FormResources.DotNet4UpgradeRequiredComment;
            Item.EnglishComment = "Upgrade required";
            Item.HelpText = StringHelper.SafeFormat(FormResources.RestAddinDotNet4UpgradeRequiredHelpText,
                                                    DotNetRequiredForRestAddin,
                                                    RestAddinDotNetInstallerLink);
          }
        }
        else if (releaseInt < 379893)
        {
          // Upgrading is required. Set the failure result although it has been set
          Item.Result = HealthCheckResult.Failed;
          Item.Comment = FormResources.DotNet4UpgradeRequiredComment;
          Item.EnglishComment = "Upgrade required";
          Item.HelpText = StringHelper.SafeFormat(FormResources.DotNet4UpgradeRequiredHelpText, "ADF Desktop Integration", UrlDetails, DotNetInstallerLink);
        }
      }
      else
      {
        HealthCheckLogger.Logger.LogToReport("Unable to get .NET 4.5 or later version info from Release value.");

        // Impose a fair check on old system that may don't contain the Release value because 
        // that is requirement for .NET 4.5 or later. We can't check whether the full 4.5 is installed
        // if Release value is missing so make it failing by default.
        if (minorValue != null)
        {
          Item.Result = HealthCheckResult.Failed;
          Item.Comment = FormResources.DotNet4UpgradeRequiredComment;
          Item.EnglishComment = "Upgrade required";
          if (HealthCheckReport.IsForRestAddin)
          {
            Item.HelpText = StringHelper.SafeFormat(FormResources.RestAddinDotNet4UpgradeRequiredHelpText,
                                                    DotNetRequiredForRestAddin,
                                                    RestAddinDotNetInstallerLink);
          }
          else
          {
            Item.HelpText = StringHelper.SafeFormat(FormResources.DotNet4UpgradeRequiredHelpText, "ADF Desktop Integration",
                                                    UrlDetails,
                                                    DotNetInstallerLink);
          }
        }
      }
    }

    #endregion

    #region Public properties

    protected override string EnglishName
    {
      get
      {
        return "Microsoft .NET Framework 4";
      }
    }

    protected override string Name
    {
      get
      {
        return FormResources.ItemNameDotNet4Installed;
      }
    }

    #endregion

    #region Private fields

    // Download link of the .NET Framework installer
    private const string DotNetInstallerLink = "https://www.microsoft.com/en-us/download/details.aspx?id=42643";

    // Details about .NET Framework versions
    private const string UrlDetails = "https://support.microsoft.com/en-us/lifecycle/search?alpha=.NET%20Framework";

    // Download link of the .NET Framework installer required by the REST add-in
    private const string RestAddinDotNetInstallerLink = "https://www.microsoft.com/en-us/download/details.aspx?id=55170";

    // .NET Framework version required by the REST add-in
    private const string DotNetRequiredForRestAddin = "4.7";

    #endregion
  }
}
