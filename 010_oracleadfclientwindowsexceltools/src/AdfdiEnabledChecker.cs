using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Win32;
using oracle.adf.client.windows.excel.tools.healthcheck.res;

namespace oracle.adf.client.windows.excel.tools.healthcheck
{
  /// <summary>
  /// Class to check if ADF Desktop Integration add-in is enabled.
  /// 
  /// The kinds of disabled state is tested.
  ///  - Soft disable (LoadBehavior is not 3)
  ///  - Hard disable (item present in REGKEY_EXCEL\Resiliency\DisabledItems)
  ///  
  /// Considering the feasibility to fix, testing for following state is also performed.
  ///  - Whether disabled due to there are multiple version of the add-in installed
  ///  - Disable all application add-ins check box is checked in Trust Center
  /// </summary>
  /// <remarks>
  /// Why "All application add-ins disabled" state is not a blocker while it restricts a add-in from running
  /// under Excel?
  /// Because "All application add-ins disabled" also affects COM add-in. This is not a Oracle specific restriction
  /// about add-in.
  /// </remarks>
  internal sealed class AdfdiEnabledChecker : ItemChecker
  {
    #region Constructors and overrides

    /// <summary>
    /// Constructor.
    /// </summary>
    internal AdfdiEnabledChecker(
      AdfdiInstallationChecker adfdiChecker,
      ExcelChecker excelChecker
    )
    {
      m_adfdiChecker = adfdiChecker;
      m_excelChecker = excelChecker;
      m_adfdiSoftDisabled = false;
      m_adfdiHardDisabled = false;
      m_allAddinsDisabled = false;
    }

    /// <summary>
    /// Override from base class.
    /// </summary>
    protected override void InitializeItemResult()
    {
      // Call base class
      base.InitializeItemResult();
    }

    /// <summary>
    /// Override from base class.
    /// </summary>
    protected override void PerformSpecificCheck()
    {
      // Not installed?
      if (m_adfdiChecker.AdfdiRegKey.Count == 0)
      {
        // Log
        HealthCheckLogger.Logger.LogToReport("Add-in not installed. Aborted.");

        // Add additional comment
        Item.Comment = FormResources.NotFoundFailureComment;
        Item.EnglishComment = "Not found";
        Item.HelpText = StringHelper.SafeFormat(FormResources.AdfdiEnabledNotFoundFailureHelpText, "ADF Desktop Integration");
      }

      // Multiple versions installed?
      else if (m_adfdiChecker.AdfdiRegKey.Count > 1)
      {
        // Log
        HealthCheckLogger.Logger.LogToReport("Multiple add-ins installed. Aborted.");

        // Add additional comment
        Item.Comment = FormResources.AdfdiEnabledMultipleFailureComment;
        Item.EnglishComment = "Multiple versions detected";
        Item.HelpText = StringHelper.SafeFormat(FormResources.AdfdiEnabledMultipleFailureHelpText, "ADF Desktop Integration", m_adfdiChecker.AdfdiVersionsString, "ADF Desktop Integration");
      }

      // Continue checking if disabled
      else
      {
        // Assume that it is soft disabled
        m_adfdiSoftDisabled = true;
        m_adfdiHardDisabled = false;

        // Add additional comment
        Item.Comment = FormResources.DisabledFailureComment;
        Item.EnglishComment = "Disabled";
        Item.HelpText =
          StringHelper.SafeFormat(FormResources.AdfdiEnabledDisabledFailureHelpText, "ADF Desktop Integration",
                                  UrlDetailsDisabled);

        // Check whether soft disabled
        object loadBehaviorObj = RegistryHelper.GetKeyValue(false, false,
          m_adfdiChecker.AdfdiRegKey[0], "LoadBehavior", null);
        if ((loadBehaviorObj != null) &&
            (Convert.ToUInt32(loadBehaviorObj) == LoadBehaviorExpected))
        {
          // It is not disabled
          m_adfdiSoftDisabled = false;
        }

        // Checks whether hard disabled
        int productNamesLength = AdfdiInstallationChecker.ProductNameForSearch.Length;
        string[] productNames = new string[productNamesLength + 1];
        Array.Copy(AdfdiInstallationChecker.ProductNameForSearch, productNames, productNamesLength);
        productNames[productNamesLength] = "adfdi-excel-addin"; // ClickOnce installer during Feb 2015
        foreach (string version in m_excelChecker.ExcelVersions)
        {
          string baseKey = string.Format(
            @"{0}\{1}\{2}",
            @"Software\Microsoft\Office",
            version,
            @"Excel\Resiliency\DisabledItems");
          List<KeyValuePair<string, object>> valueDict = RegistryHelper.GetValues(false, false, baseKey);
          foreach (KeyValuePair<string, object> currPair in valueDict)
          {
            string currItemConverted = RegistryHelper.ConvertFromBinary(currPair.Value);
            foreach (string productName in productNames)
            {
              if (currItemConverted.IndexOf(productName.ToLower(ResourceHelper.DefaultCulture)) < 0) continue;

              // Hard disabled
              HealthCheckLogger.Logger.LogToReport("Found disabled item: " + currPair.Key);
              HealthCheckLogger.Logger.LogToReport(StringHelper.ReplaceSensitiveInfo(currItemConverted));
              HealthCheckLogger.Logger.LogToReport("Add-in disabled.");

              m_adfdiHardDisabled = true;
              break;
            }
          }
        } //multiple excel versions

        //
        // Checks whether all addins are disabled               
        //
        foreach (string version in m_excelChecker.ExcelVersions)
        {
          string regKey =
            string.Format(
              @"{0}\{1}\{2}",
              @"Software\Microsoft\Office",
              version,
              @"Excel\Security");

          object disableAllAddinsValue = RegistryHelper.GetKeyValue(
            false,
            false,
            regKey,
            "DisableAllAddins", null);

          if (disableAllAddinsValue != null && Convert.ToInt32(disableAllAddinsValue) == 1)
          {
            // User has over-ride the machine administrator's setting
            HealthCheckLogger.Logger.LogToReport("All add-ins disabled.");
            m_allAddinsDisabled = true;

            // All addins disabled
            Item.Result = HealthCheckResult.Failed;
            Item.Comment = FormResources.AdfdiEnabledAllDisabledFailureComment;
            Item.EnglishComment = "All add-ins disabled";
            Item.HelpText =
              StringHelper.SafeFormat(FormResources.AdfdiEnabledAllDisabledFailureHelpText,
                                      UrlDetailsAllDisabled);
          }
        }

        //
        // Considered enabled only if all following are true
        //  - soft disable test passed
        //  - hard disable test passed
        //  - all addins disable test passed
        //
        if (!m_adfdiSoftDisabled && !m_adfdiHardDisabled && !m_allAddinsDisabled)
        {
          Item.Result = HealthCheckResult.Succeeded;
          Item.Comment = FormResources.EnabledSuccessComment;
          Item.EnglishComment = "Enabled";
          Item.HelpText =
            StringHelper.SafeFormat(FormResources.AdfdiEnabledSuccessHelpText, "ADF Desktop Integration",
                                    m_adfdiChecker.AdfdiVersionsString);
        }
      }
    }

    /// <summary>
    /// Override from base class.
    /// </summary>
    internal override bool HasFixableProblems
    {
      get
      {
        return m_adfdiSoftDisabled
               || m_adfdiHardDisabled
               || m_allAddinsDisabled;
      }
    }

    /// <summary>
    /// Override from base class.
    /// </summary>
    internal override void FixProblems()
    {
      // Fix ADFdi disabled
      FixAdfdiDisabled();
    }

    private void FixAdfdiDisabled()
    {
      if (m_adfdiChecker.AdfdiRegKey.Count == 0)
      {
        HealthCheckLogger.Logger.LogToReport("");
        HealthCheckLogger.Logger.LogToReport(
          "ADF Desktop Integration Add-in for Excel not installed. Aborted enabling add-in.");
        return;
      }

      if (m_adfdiSoftDisabled || m_adfdiHardDisabled)
      {
        // Prompt for user permission
        DialogResult result =
          MessageHelper.ShowMessage(
            StringHelper.SafeFormat(FormResources.ConfirmEnableAddinPrompt, "ADF Desktop Integration"),
            StringHelper.SafeFormat(FormResources.ConfirmEnableAddinTitle, "ADF Desktop Integration"),
            MessageBoxButtons.YesNo,
            MessageBoxIcon.Information
            );

        // Only proceed if user confirm operation
        if (result == DialogResult.Yes)
        {
          try
          {
            if (m_adfdiSoftDisabled)
            {
              HealthCheckLogger.Logger.LogToReport("");
              HealthCheckLogger.Logger.LogToReport(@"Attempting to set LoadBehavior to {0}",
                                                   LoadBehaviorExpected);
              foreach (string regKey in m_adfdiChecker.AdfdiRegKey)
              {
                RegistryHelper.SetKeyValue(regKey, "LoadBehavior", LoadBehaviorExpected);
              }
            }

            if (m_adfdiHardDisabled)
            {
              HealthCheckLogger.Logger.LogToReport("");
              HealthCheckLogger.Logger.LogToReport(@"Attempting to clear ADFdi add-in from " +
                                                   @"Excel\Resiliency\DisabledItems");
              // Clear the keyvalues that contains product name in "Excel\Resiliency\DisabledItems"
              string productNameToDeleteLower = "Desktop Integration Add-In for Excel".ToLower(ResourceHelper.DefaultCulture);
              int productNamesLength = AdfdiInstallationChecker.ProductNameForSearch.Length;
              string[] productNames = new string[productNamesLength + 1];
              Array.Copy(AdfdiInstallationChecker.ProductNameForSearch, productNames, productNamesLength);
              productNames[productNamesLength] = "adfdi-excel-addin"; // ClickOnce installer during Feb 2015
              foreach (string version in m_excelChecker.ExcelVersions)
              {
                // The DisabledItems key is a key value storing the unintended disabled add-ins
                string baseKey = string.Format(
                  @"{0}\{1}\{2}",
                  @"Software\Microsoft\Office",
                  version,
                  @"Excel\Resiliency\DisabledItems");

                List<KeyValuePair<string, object>> valueDict = RegistryHelper.GetValues(false, false, baseKey);

                // Delete only ADFdi that has certain property
                foreach (KeyValuePair<string, object> currPair in valueDict)
                {
                  string currItemConverted = RegistryHelper.ConvertFromBinary(currPair.Value);
                  bool matches = currItemConverted.IndexOf(productNameToDeleteLower) >= 0;
                  foreach (string productName in productNames)
                  {
                    matches = matches ||
                              currItemConverted.IndexOf(productName.ToLower(ResourceHelper.DefaultCulture)) >= 0;
                  }
                  if (matches)
                  {
                    RegistryHelper.DeleteKeyValue(baseKey, currPair.Key);
                  }
                }
              } //multiple excel versions
            }
          }
          catch (Exception exp)
          {
            // Report
            MessageHelper.ShowError(FormResources.ErrorMessageBoxTitle,
                                    StringHelper.SafeFormat(FormResources.ErrorMessageUnableToEnableAddin,
                                                            "ADF Desktop Integration"));

            // Log
            HealthCheckLogger.Logger.LogToReport(exp, @"Unable to enable ADFdi");
          }

          // Log
          HealthCheckLogger.Logger.LogToReport(
            @"Completed attempt to enable ADF Desktop Integration Add-in for Excel");
        }
        else
        {
          HealthCheckLogger.Logger.LogToReport("");
          HealthCheckLogger.Logger.LogToReport(
            @"User cancelled attempt to enable ADF Desktop Integration Add-in for Excel");
        }
      }

      if (m_allAddinsDisabled)
      {
        string helpLinkUrl = UrlDetailsAllDisabled;

        // Prompt for user permission
        DialogResult result =
          MessageHelper.ShowMessage(
            FormResources.ConfirmEnableAllAddinsPrompt,
            FormResources.ConfirmEnableAllAddinsTitle,
            MessageBoxButtons.YesNo,
            MessageBoxIcon.Information,
            MessageBoxDefaultButton.Button1,
            default(MessageBoxOptions),
            helpLinkUrl);

        // Only proceed if user confirm operation
        if (result == DialogResult.Yes)
        {
          try
          {
            HealthCheckLogger.Logger.LogToReport("");
            HealthCheckLogger.Logger.LogToReport(@"Attempting to uncheck Disable All Application Add-ins setting");
            foreach (string version in m_excelChecker.ExcelVersions)
            {
              string regKey =
                string.Format(
                  @"{0}\{1}\{2}",
                  @"Software\Microsoft\Office",
                  version,
                  @"Excel\Security");
              object disableAllAddinsValue = RegistryHelper.GetKeyValue(
                false,
                false,
                regKey,
                "DisableAllAddins", null);

              // Uncheck the setting only if there is a setting that is checked
              if (disableAllAddinsValue != null && Convert.ToInt32(disableAllAddinsValue) == 1)
              {
                RegistryHelper.SetKeyValue(
                  regKey,
                  "DisableAllAddins",
                  0);
              }
            } //multiple excel versions
          }
          catch (Exception exp)
          {
            // Report
            MessageHelper.ShowError(FormResources.ErrorMessageBoxTitle,
                                    StringHelper.SafeFormat(FormResources.ErrorMessageUnableToEnableAddin,
                                                            "ADF Desktop Integration"));

            // Log
            HealthCheckLogger.Logger.LogToReport(exp, @"Unable to uncheck disable all add-ins");
          }

          // Log
          HealthCheckLogger.Logger.LogToReport(
            @"Completed attempt to uncheck disable all add-ins for Excel");
        }
        else
        {
          HealthCheckLogger.Logger.LogToReport("");
          HealthCheckLogger.Logger.LogToReport(
            "User cancelled attempt to uncheck disable all add-ins for Excel");
        }
      }
    }

    #endregion

    #region Public properties

    protected override string EnglishName
    {
      get
      {
        return string.Format("{0} enabled", "Oracle ADF Desktop Integration Add-in for Excel");
      }
    }

    protected override string Name
    {
      get
      {
        return StringHelper.SafeFormat(FormResources.ItemNameAddinEnabled, "Oracle ADF Desktop Integration Add-in for Excel");
      }
    }

    #endregion

    #region Private fields

    // Expected LoadBehavior value of an enabled add-in
    private const uint LoadBehaviorExpected = 3u;

    // Help link about all add-ins disabled
    private const string UrlDetailsAllDisabled = "https://support.office.com/en-us/article/Enable-or-disable-add-ins-in-Office-programs-3e533d0f-a6cf-44b7-b6b4-3d9185b5e025#bm42";

    // Help link about disabled add-in
    private const string UrlDetailsDisabled = "https://msdn.microsoft.com/en-us/library/ms268871%28v=vs.120%29.aspx";

    // Reference to checker for add-in installation since the checking depends on
    // the installed add-in registry keys
    private AdfdiInstallationChecker m_adfdiChecker;

    // Reference to checker for Excel since the checking may depends on Excel setting
    // such as last add-in opened path
    private ExcelChecker m_excelChecker;

    // Flag to indicate discovery of ADFdi disabled
    private bool m_adfdiSoftDisabled;
    private bool m_adfdiHardDisabled;
    private bool m_allAddinsDisabled;

    #endregion
  }
}
