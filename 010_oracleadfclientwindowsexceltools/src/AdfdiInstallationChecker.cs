using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Win32;
using oracle.adf.client.windows.excel.tools.healthcheck.res;

namespace oracle.adf.client.windows.excel.tools.healthcheck
{
  /// <summary>
  /// Class to check if ADF Desktop Integration Add-in for Excel installed.
  /// 
  /// Considering that some installer may be specially designed to prevent normal uninstallation. For example,
  /// a specifc installer may use a custom registry
  /// 
  /// </summary>
  internal sealed class AdfdiInstallationChecker : ItemChecker
  {
    #region Constructors and overrides

    /// <summary>
    /// Constructor.
    /// </summary>
    internal AdfdiInstallationChecker()
    {
      m_leftoverRegKeys = new List<string>();
      AdfdiRegKey = new List<string>();
      AdfdiVersionsString = string.Empty;
      m_leftoverRegistryFound = false;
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
      Item.HelpText = StringHelper.SafeFormat(FormResources.AdfdiInstalledNotFoundFailureHelpText, "ADF Desktop Integration");
    }

    /// <summary>
    /// Override from base class.
    /// </summary>
    protected override void PerformSpecificCheck()
    {
      // Assume now installed
      Int32 foundCount = 0;

      if (RegistryHelper.IsKeyPresent(false, false, MSIAdfdiRootRegPath))
      {
          HealthCheckLogger.Logger.LogToReport("Found improved client installer (MSI).");
        AdfdiRegKey.Add(MSIAdfdiRootRegPath);
          foundCount = foundCount + 1;
          object adfdiVersionObj = RegistryHelper.GetKeyValue(
                false, false, MSIAdfdiRootRegPath, "Version", null);
          if (adfdiVersionObj != null)
          {
              AdfdiVersionsString =
                  AdfdiVersionsString + adfdiVersionObj.ToString() + "; ";
          }

          object adfdiEditionObj = RegistryHelper.GetKeyValue(
              false, false, MSIAdfdiRootRegPath, "Edition", null);
      }

          // Step 1. Check whether installed (ClickOnce design time)
          Boolean designTimeInstalled = RegistryHelper.IsKeyPresent(false, false, ClickOnceDesigntimeRootRegPath);
          if (designTimeInstalled)
          {
             HealthCheckLogger.Logger.LogToReport("Found legacy ClickOnce installer - designer.");
             AdfdiRegKey.Add(ClickOnceDesigntimeRootRegPath);
             foundCount = foundCount + 1;
             AdfdiVersionsString = AdfdiVersionsString + "ClickOnce Designer; ";
          }

          // Step 2. Check whether installed (ClickOnce runtime)
          Boolean runtimeTimeInstalled = RegistryHelper.IsKeyPresent(false, false, ClickOnceRuntimeRootRegPath);
          if (runtimeTimeInstalled)
          {
            HealthCheckLogger.Logger.LogToReport("Found legacy ClickOnce installer - runtime.");
             AdfdiRegKey.Add(ClickOnceRuntimeRootRegPath);
             foundCount = foundCount + 1;
             AdfdiVersionsString = AdfdiVersionsString + "ClickOnce Runtime";
          }

          AdfdiVersionsString = AdfdiVersionsString.Trim().TrimEnd(';');

      // Report the versions string, which may be null
      Item.VersionString = AdfdiVersionsString;

      // Step 3. Require the further check if not ClickOnce
      if (!(designTimeInstalled || runtimeTimeInstalled))
      {
        m_leftoverRegKeys = GetLegacyLeftoverRegistrySubKeyNames();
      }

      // Checking result
      if (foundCount == 1)
      {
        Item.Result = HealthCheckResult.Succeeded;
        Item.Comment = FormResources.InstalledSuccessComment;
        Item.EnglishComment = "Installed";
        Item.HelpText =
          StringHelper.SafeFormat(FormResources.AdfdiInstalledSuccessHelpText, "ADF Desktop Integration",
                                  AdfdiVersionsString);
      }
      else if (foundCount > 1)
      {
        // Add additional comment
        Item.Comment = FormResources.AdfdiInstalledMultipleFailureComment;
        Item.EnglishComment = "Multiple versions found";
        Item.HelpText = StringHelper.SafeFormat(FormResources.AdfdiInstalledMultipleFailureHelpText, "ADF Desktop Integration",
                                                AdfdiVersionsString, "ADF Desktop Integration");
      }
      else if (m_leftoverRegKeys.Count > 0)
      {
        // Leftover
        m_leftoverRegistryFound = true;

        // Add additional comment
        Item.Comment = FormResources.AdfdiInstalledLeftoverKeysFailureComment;
        Item.EnglishComment = "Leftover registry keys found";
        Item.HelpText = StringHelper.SafeFormat(FormResources.AdfdiInstalledLeftoverKeysFailureHelpText, "ADF Desktop Integration");
      }
    }

    /// <summary>
    /// Override from base class.
    /// </summary>
    internal override bool HasFixableProblems
    {
      get { return m_leftoverRegistryFound; }
    }

    /// <summary>
    /// Override from base class.
    /// </summary>
    internal override void FixProblems()
    {
      // Fix Leftover keys found
      FixAdfdiLeftoverKeysFound();
    }

    private void FixAdfdiLeftoverKeysFound()
    {
      if (!m_leftoverRegistryFound) return;

      // Prompt for user permission
      DialogResult result =
        MessageHelper.ShowMessage(
          StringHelper.SafeFormat(FormResources.ConfirmDeleteLeftoverKeysPrompt, "ADF Desktop Integration", "ADF Desktop Integration"),
          StringHelper.SafeFormat(FormResources.ConfirmDeleteLeftoverKeysTitle, "ADF Desktop Integration"),
          MessageBoxButtons.YesNo,
          MessageBoxIcon.Information
          );

      // Only proceed if user confirm operation
      if (result != DialogResult.Yes) return;

      // Log
      HealthCheckLogger.Logger.LogToReport("");
      HealthCheckLogger.Logger.LogToReport("Attempting to delete leftover registry keys");

      foreach (string regKey in m_leftoverRegKeys)
      {
        RegistryHelper.DeleteKey(LegacyLeftoverRegistryParentKeyName, regKey);
      }

      // Log
      HealthCheckLogger.Logger.LogToReport("Completed attempt to delete leftover registry keys");
    }

    /// <summary>
    /// Gets a list of keys that caused legacy installer (rolling installer) to believe that the software
    /// was installed. This may not be typical and thus not able to recognize with existing API.
    /// </summary>
    /// <returns>
    /// A list of keys that caused legacy installer (rolling installer) to believe that the software
    /// was installed.
    /// Throw if any error occurs.
    /// </returns>
    private static List<string> GetLegacyLeftoverRegistrySubKeyNames()
    {
      // Prepare to track
      RegistryKey parentKey = null;
      RegistryKey childKey = null;
      List<string> foundKeys = new List<string>();
      string parentKeyName = LegacyLeftoverRegistryParentKeyName;
      string childKeyName = string.Empty;
      const string keyName = "ProductName";

      try
      {
        // Check the parent key present
        parentKey = Registry.CurrentUser.OpenSubKey(parentKeyName, true);

        // Require to continue
        if (parentKey != null)
        {
          HealthCheckLogger.Logger.LogToReport(@"Key {0} exists.", parentKey.Name);

          foreach (string currChildKeyName in parentKey.GetSubKeyNames())
          {
            childKeyName = string.Format(@"{0}\{1}", parentKeyName, currChildKeyName);
            childKey = Registry.CurrentUser.OpenSubKey(childKeyName, true);

            if (childKey != null)
            {
              HealthCheckLogger.Logger.LogToReport("Checking key {0}.", childKey.Name);
              object childKeyValue = childKey.GetValue(keyName);

              if (childKeyValue != null)
              {
                string productNameValue = childKeyValue.ToString();
                for(int i=0; i<ProductNameForSearch.Length; i++)
                {
                  // VSTA leftover key value
                  if (productNameValue.IndexOf(ProductNameForSearch[i]) >= 0)
                  {
                    HealthCheckLogger.Logger.LogToReport("Leftover key found: {0} with ProductName={1}", childKey.Name, productNameValue);

                    // VSTA leftover key found add into found list
                    foundKeys.Add(currChildKeyName);
                    break;
                  } // If
                } // For
              } // if key value exist

              // Close and release child key
              childKey.Close();
              childKey = null;
            } // if childkey
          } // for each child
        } // If parentKey   

      }
      catch (Exception exp)
      {
        // Prepare an exception
        string operationFailedMsg = @"Unable to check leftover registry keys";

        // Log only. Avoid exception stack trace because such may contain sensitive information.
        HealthCheckLogger.Logger.LogToReport(exp.Message);
        HealthCheckLogger.Logger.LogToReport(exp.StackTrace);

        // Generate an exception. Omit exp to avoid information disclose.
        throw new RegistryOperationFailedException(operationFailedMsg);
      }
      finally
      {
        // Release opened registry keys
        if (parentKey != null)
        {
          parentKey.Close();
        }
        if (childKey != null)
        {
          childKey.Close();
        }
      }
      return foundKeys;
    }

    #endregion

    #region Public properties

    /// <summary>
    /// List of registry path for Adfdi Installation
    /// </summary>
    internal List<string> AdfdiRegKey   { get; private set; }

    protected override string EnglishName
    {
      get
      {
        return string.Format("{0} installed", "Oracle ADF Desktop Integration Add-in for Excel");
      }
    }

    protected override string Name
    {
      get
      {
        return StringHelper.SafeFormat(FormResources.ItemNameAddinInstalled, "Oracle ADF Desktop Integration Add-in for Excel");
      }
    }

    /// <summary>
    /// List of version (from registry)
    /// </summary>
    internal string AdfdiVersionsString { get; private set; }

    #endregion

    #region Private fields

    // Parent key of the legacy installer leftover keys
    private const string LegacyLeftoverRegistryParentKeyName = @"Software\Microsoft\VSTA\Solutions";

    // Registry path of the add-in installed by MSI
    private const string MSIAdfdiRootRegPath = @"Software\Microsoft\Office\Excel\Addins\Oracle.AdfdiExcelAddin";

    // Registry path of the add-in installed by ClickOnce (designer)
    private const string ClickOnceDesigntimeRootRegPath = @"Software\Microsoft\Office\Excel\Addins\adfdi-excel-addin";

    // Registry path of the add-in installed by ClickOnce (runtime)
    private const string ClickOnceRuntimeRootRegPath = @"Software\Microsoft\Office\Excel\Addins\adfdi-excel-addin-runtime";

    // Begins with VSTA and contains all following
    internal static readonly string[] ProductNameForSearch = new string[] {
                                                                             "Oracle ADF 11g Desktop Integration Add-In for Excel", 
                                                                             "Oracle ADF Desktop Integration 12c Add-In for Excel",
                                                                             "Oracle ADF Desktop Integration Add-In for Excel",
                                                                             "Oracle ADF Desktop Integration Add-in for Excel",
                                                                             "Oracle ADF Desktop Integration Runtime Add-in for Excel"
                                                                         };

    // List of keys to be removed
    private List<string> m_leftoverRegKeys;

    // Flag to indicate discovery of leftover
    private bool m_leftoverRegistryFound;

    #endregion
  }
}
