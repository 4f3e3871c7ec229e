/*
 * Reports which edition of the add-in this build is and whether more than one edition is enabled
 * in the host. Edition is fixed to Runtime here. As a result, GetAddinVersionString always appends
 * the edition name, and AdfdiExcelProductName resolves to the runtime product string built from
 * the shared base constant.
 */
using System;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.excel.om.api;

namespace oracle.adf.client.windows.excel.common
{
  /// <summary>
  /// Provides static methods describing the implementation of the ADF-DI Add-in for Excel.
  /// </summary>
  /// <threadsafety static="true"/>
  public static class AddinConfiguration
  {
    private const string AdfdiExcelProductNameBase = "Oracle ADF Desktop Integration";
    private const string AdfdiExcelProductNameDesigner = AdfdiExcelProductNameBase + " Add-in for Excel";
    private const string AdfdiExcelProductNameRuntime = AdfdiExcelProductNameBase + " Runtime Add-in for Excel";

    /// <summary>
    /// Identifies this add-in in Excel's object model. Note that this is unique to
    /// each version of the add-in.
    /// </summary>
    public const string AdfdiExcelProductName = AdfdiExcelProductNameRuntime;

    public static AddinEdition Edition
    {
      get { return AddinEdition.Runtime; }
    }

    internal const string AdfdiExcelProductNameNoVersion = AdfdiExcelProductNameBase;

    // Other add-in information
    public const string AdfdiExcelAddinIdDesigner = "adfdi-excel-addin";
    public const string AdfdiExcelAddinIdRuntime = "adfdi-excel-addin-runtime";

    /// <summary>
    /// Counts enabled COM add-ins whose Id matches either edition id, ignoring case. It returns
    /// true when at least two match, for example when designer and runtime are both enabled.
    /// Disabled add-ins are skipped even if their id matches.
    /// </summary>
    public static bool AreMultipleEditionsInstalled()
    {
      int found = 0;
      foreach (OfficeComAddin addin in ExcelApplication.Instance.ComAddins)
      {
        Logger.CommonLogger.LogVerbose("Found addin: {0}", addin);
        string id = addin.Id;
        bool enabled = addin.Enabled;
        if (enabled)
        {
          if (AdfdiExcelAddinIdDesigner.Equals(id, StringComparison.OrdinalIgnoreCase) ||
            AdfdiExcelAddinIdRuntime.Equals(id, StringComparison.OrdinalIgnoreCase))
          {
            found++;
          }
        }
      }
      return (found >= 2);
    }

    /// <summary>
    /// Because Edition is Runtime, a primary version "ver" gives "ver Runtime", using the enum name
    /// as the suffix.
    /// </summary>
    public static string GetAddinVersionString(string primaryVersion)
    {
      if (Edition == AddinEdition.Runtime)
        return String.Format("{0} {1}", primaryVersion, AddinEdition.Runtime.ToString());

      return primaryVersion;
    }
  }
}
