/*
 * Gathers diagnostic details for the About box as ordered label/value lists. Versions cover the
 * add-in, build, OS, host application, browser, filtered assemblies and the workbook. Properties
 * cover the assembly, configuration, workbook, log files, culture, Office language ids and time
 * zone. The lists are shown in a dialog and dumped to the log when verbose logging is on. Each
 * populate method catches any exception and reports it, so a failure only cuts the list short and
 * the dialog still opens. The class also chooses the display culture from the workbook startup
 * mode, lets a tester set a culture, shows a Save As dialog with host-supplied filters, blocks
 * commands during cell edit mode and strips key-tip ampersands from labels.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.internet;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.resources;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.common.version;
using oracle.adf.client.windows.common_internal.util;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.uimetadata;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.common.workbook;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.common.res;

namespace oracle.adf.client.windows.excel.common.util
{
  /// <summary>
  /// Add-in Utilities
  /// </summary>
  public class DialogUtils
  {
    #region Public methods


    public static void DisplayAboutBox()
    {
      String title = StringHelper.SafeFormat(ExcelCommonResources.AboutBoxTitle, "ADF Desktop Integration");

      Assembly assy = Assembly.GetExecutingAssembly();

      List<KeyValuePair<String, String>> versions = new List<KeyValuePair<string, string>>();
      List<KeyValuePair<String, String>> properties = new List<KeyValuePair<string, string>>();

      // May be null when no workbook is open; the workbook helpers check for that and add nothing.
      ExcelWorkbook workbook = ExcelApplication.Instance.ActiveWorkbook;

      PopulateVersions(workbook, versions);

      string copyr;
      string desc = "Oracle ADF 11g Desktop Integration";
      PopulateProperties(assy, desc, workbook, properties, out copyr);

      AboutDialog dlg = new AboutDialog(title, desc, "11.1.1.7.0.6882", copyr, versions, properties, ExcelApplication.Instance.ActiveWorkbook);

      try
      {
        // Disposing in finally releases the modal form even if showing it throws.
        dlg.ShowDialog(ParentWindow.GetInstance);
      }
      finally
      {
        dlg.Dispose();
      }

      // Logs only after the dialog closes. Passing null for the about items makes that section
      // print just its title.
      LogAboutInfo(null, versions, properties);
    }

    /// <summary>
    /// Entries are appended in the order they are displayed, so reordering these calls changes the
    /// Versions tab.
    /// </summary>
    public static void PopulateVersions(ExcelWorkbook workbook, List<KeyValuePair<String, String>> versions)
    {
      try
      {
        string blVersion = AddinConfiguration.GetAddinVersionString("11.1.1.7.0.6882");

        AddKVPToList("ADF Desktop Integration", blVersion, versions);

        AddKVPToList(ExcelCommonResources.VersionsBuildLabel, "ADFDI_11.1.1.7.0_NT_6882", versions);
        AddKVPToList(ExcelCommonResources.VersionsOsLabel, Environment.OSVersion.VersionString, versions);
        AddKVPToList(ExcelApplication.Instance.Name, ExcelApplication.Instance.Version, versions);
        AddKVPToList("System.Windows.Forms.WebBrowser", GetBrowserVersion(), versions);

        // Assembly entries come after the fixed entries and before the workbook entries.
        GetAssemblyVersions(versions);

        GetWorkbookVersions(workbook, versions);
      }
      catch (Exception exc)
      {
        // Entries added before the failure stay in the list, so the dialog shows a partial list.
        MsgUtils.ReportError(exc);
      }
    }

    private static void GetAssemblyVersions(List<KeyValuePair<String, String>> versions)
    {
      List<Tuple<String, String>> allAssemblyInfo = AssemblyUtils.GetAllAssemblyInfo();
      foreach (Tuple<String, String> info in allAssemblyInfo)
      {
        if (MatchesAssemblyFilter(info))
          AddKVPToList(versions, info);
      }
    }

    /// <summary>
    /// Matched as case-insensitive prefixes. For example, "System.Xml" and "microsoft.office.x"
    /// pass, while "MyMicrosoftLib" does not.
    /// </summary>
    static readonly string[] AssemblyNameFilter = { "adfdi", "Microsoft", "System", "mscorlib" };

    private static bool MatchesAssemblyFilter(Tuple<String, String> info)
    {
      string name = info.Item1;

      // Assemblies with a blank name are never listed.
      if (String.IsNullOrWhiteSpace(name))
        return false;

      foreach (string filter in AssemblyNameFilter)
      {
        if (name.StartsWith(filter, StringComparison.OrdinalIgnoreCase))
          return true;
      }

      return false;
    }

    public static void PopulateProperties(Assembly assy, string description, ExcelWorkbook workbook, List<KeyValuePair<String, String>> properties, out string copyr)
    {
      // Assigned before the try so the out value is defined even if the first step throws.
      copyr = String.Empty;

      try
      {
        GetAssemblyPropertiesPart1(assy, description, properties, out copyr);

        AddKVPToList(ExcelCommonResources.PropertiesConfigurationLabel, AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, properties);

        AddWorkbookProperties(workbook, properties);

        AddLogListenerInfo(properties);

        GetAssemblyPropertiesPart2(assy, description, properties);

        AddKVPToList(ExcelCommonResources.PropertiesUicultureCodeLabel, Thread.CurrentThread.CurrentUICulture.Name, properties);

        AddKVPToList(ExcelCommonResources.PropertiesUicultureNameLabel, Thread.CurrentThread.CurrentUICulture.DisplayName, properties);

        AddKVPToList(ExcelCommonResources.PropertiesCultureCodeLabel, Thread.CurrentThread.CurrentCulture.Name, properties);

        AddKVPToList(ExcelCommonResources.PropertiesCultureNameLabel, Thread.CurrentThread.CurrentCulture.DisplayName, properties);

        string acceptLanguageVal = InternetUtils.GetMSIEAcceptLanguageSetting();
        // A null setting is shown as an empty value rather than skipped.
        AddKVPToList(ExcelCommonResources.PropertiesMsieAcceptLangsLabel, acceptLanguageVal ?? String.Empty, properties);

        AddOfficeLanguageProperties(properties);

        AddTimeZoneProperties(properties);
      }
      catch (Exception exc)
      {
        MsgUtils.ReportError(exc);
      }
    }

    public static void LogAboutInfo(List<KeyValuePair<String, String>> aboutItems, List<KeyValuePair<String, String>> versions, List<KeyValuePair<String, String>> properties)
    {
      // The whole dump, including building the string, is skipped unless verbose logging is
      // enabled.
      if (Logger.CommonLogger.IsVerbose)
      {
        StringBuilder sb = new StringBuilder();

        DumpKVPList(ExcelCommonResources.DialogsAboutAboutTab, aboutItems, sb);

        DumpKVPList(ExcelCommonResources.DialogsAboutVersionsTab, versions, sb);

        DumpKVPList(ExcelCommonResources.DialogsAboutPropertiesTab, properties, sb);

        Logger.CommonLogger.LogVerbose(sb.ToString());
      }
    }

    #endregion

    #region Private methods

    private static void GetAssemblyPropertiesPart1(Assembly assy, string description, List<KeyValuePair<String, String>> properties, out string copyr)
    {
      AddKVPToList(ExcelCommonResources.PropertiesDescriptionLabel, description, properties);

      copyr = (Attribute.GetCustomAttribute(assy, typeof(AssemblyCopyrightAttribute)) as AssemblyCopyrightAttribute).Copyright;
      AddKVPToList(ExcelCommonResources.PropertiesCopyrightLabel, copyr, properties);

      // CodeBase is the URI the assembly was loaded from; Location, added later, is the file path.
      AddKVPToList(ExcelCommonResources.PropertiesCodebaseLabel, assy.CodeBase, properties);
    }

    private static void GetAssemblyPropertiesPart2(Assembly assy, string description, List<KeyValuePair<String, String>> properties)
    {
      AddKVPToList(ExcelCommonResources.PropertiesFullnameLabel, assy.FullName, properties);

      AddKVPToList(ExcelCommonResources.PropertiesLocationLabel, assy.Location, properties);

      Module manifestMod = assy.ManifestModule;

      AddKVPToList(ExcelCommonResources.PropertiesModuleNameLabel, manifestMod.Name, properties);

      AddKVPToList(ExcelCommonResources.PropertiesModuleVerIdLabel, manifestMod.ModuleVersionId.ToString(), properties);
      // A failure reading the timestamp is logged and only the date entry is left out, so the
      // other properties still get added.
      try
      {
        DateTime dt = File.GetCreationTime(manifestMod.FullyQualifiedName);
        String dtText = dt.ToShortDateString() + " " + dt.ToLongTimeString();
        AddKVPToList(ExcelCommonResources.PropertiesModuleDateLabel, dtText, properties);
      }
      catch (Exception e)
      {
        Logger.CommonLogger.LogVerbose(e, "DialogUtils.GetAssemblyProperties: unable to get file timestamp: " + manifestMod.FullyQualifiedName);
      }
    }

    private static void GetWorkbookVersions(ExcelWorkbook workbook, List<KeyValuePair<String, String>> versions)
    {
      // Only workbooks enabled for the add-in carry metadata to query; any other workbook adds no
      // entries.
      if (workbook == null || !WorkbookStartupInfo.IsAdfdiEnabledWorkbook(workbook))
      {
        return;
      }

      UIMetadataMgr mdMgr = new UIMetadataMgr(workbook);

      AddKVPToList(ExcelCommonResources.VersionsWorkbookMdSchemaLabel, mdMgr.GetSchemaVersion(), versions);
      AddKVPToList(ExcelCommonResources.VersionsWorkbookMdLayoutLabel, mdMgr.GetLayoutVersion(), versions);
      AddKVPToList(ExcelCommonResources.VersionsParametersLayoutLabel, ParameterSheet.GetLayoutVersion(workbook), versions);
      AddKVPToList(ExcelCommonResources.VersionsWorkbookSolutionLabel, ParameterSheet.GetSolutionVersion(workbook), versions);

      WorkbookStartupInfo startupInfo = new WorkbookStartupInfo(workbook);
      OracleReleaseNumber ver = startupInfo.ReleaseVersion;
      // A workbook with no recorded release version gets an empty value.
      AddKVPToList(ExcelCommonResources.VersionsWorkbookEditedByVersionLabel, ver != null ? ver.ToString() : String.Empty, versions);
    }

    private static void DumpKVPList(String title, List<KeyValuePair<String, String>> list, StringBuilder sb)
    {
      if (title != null)
      {
        sb.AppendLine(title);
      }

      if (list != null)
      {
        foreach (KeyValuePair<String, String> entry in list)
        {
          // One line per entry in the form "Key: Value"; a null list adds nothing after the title.
          sb.AppendLine(entry.Key + ": " + entry.Value);
        }
      }
    }

    #endregion

    #region KVP helpers

    private static void AddKVPToList(List<KeyValuePair<String, String>> list, Tuple<String, String> info)
    {
      if (info != null)
      {
        // A null tuple is skipped, so an assembly without info adds no row.
        AddKVPToList(list, info.Item1, info.Item2);
      }
    }

    /// <summary>
    /// The label-first overload only reorders the arguments.
    /// </summary>
    private static void AddKVPToList(String label, String val, List<KeyValuePair<String, String>> list)
    {
      AddKVPToList(list, label, val);
    }

    private static void AddKVPToList(List<KeyValuePair<String, String>> list, String name, Object val)
    {
      // Strings are used as they are, null becomes an empty string and anything else uses
      // ToString, so an int 3 becomes "3".
      String valStr = val is String ? val as String : (val != null ? val.ToString() : String.Empty);
      list.Add(new KeyValuePair<String, String>(name, valStr));
    }

    private static String GetBrowserVersion()
    {
      WebBrowser browser = null;
      try
      {
        // Creates a temporary WebBrowser control only to read its Version.
        browser = new WebBrowser();
        return browser.Version.ToString();
      }
      catch (Exception exc)
      {
        // On failure, the exception message becomes the displayed version text.
        return exc.Message;
      }
      finally
      {
        // Errors while disposing are swallowed so they cannot replace the value already returned.
        try
        {
          if (browser != null)
            browser.Dispose();
        }
        catch (Exception)
        {
          // ignore
        }
      }
    }

    #endregion

    #region Version helpers

    private static void AddOfficeLanguageProperties(List<KeyValuePair<String, String>> properties)
    {
      string val;

      int installId = ExcelApplication.Instance.GetInstallLanguageId();
      val = installId.ToString();
      // Each language id is shown as a plain decimal string.
      AddKVPToList(ExcelCommonResources.PropertiesOfficeLangIdInstallLabel, val, properties);

      int uiId = ExcelApplication.Instance.GetUILanguageId();
      val = uiId.ToString();
      AddKVPToList(ExcelCommonResources.PropertiesOfficeLangIdUiLabel, val, properties);

      int helpId = ExcelApplication.Instance.GetHelpLanguageId();
      val = helpId.ToString();
      AddKVPToList(ExcelCommonResources.PropertiesOfficeLangIdHelpLabel, val, properties);
    }

    private static void AddTimeZoneProperties(List<KeyValuePair<String, String>> properties)
    {
      // Note that these values may change over time

      TimeZoneInfo tz = TimeZoneUtils.GetLocalTimeZoneInfo();

      // Display name equivalent to .NET Windows registry value "Dlt"
      string val = tz.DisplayName;
      AddKVPToList(ExcelCommonResources.PropertiesTimeZoneLabel, val, properties);

      // The offset is for the current moment, so it changes when daylight saving starts or ends.
      // TimeSpan.ToString formats it like "05:30:00".
      TimeSpan utcOffset = tz.GetUtcOffset(DateTimeOffset.Now);
      val = utcOffset.ToString();
      AddKVPToList(ExcelCommonResources.PropertiesUTCOffsetLabel, val, properties);

      val = TimeZoneUtils.GetTimeZoneRulesDisplayValue(tz);
      AddKVPToList(ExcelCommonResources.PropertiesTimeZoneRulesLabel, val, properties);
    }

    private static void AddLogListenerInfo(List<KeyValuePair<String, String>> properties)
    {
      try
      {
        List<string> filenames = Logger.CommonLogger.GetActiveLogOutputFilePaths();

        StringBuilder sb = new StringBuilder();

        foreach (string filename in filenames)
        {
          // Paths are joined with ", "; when there are no active log files the value is an empty
          // string.
          if (sb.Length > 0)
          {
            sb.Append(", ");
          }

          sb.Append(filename);
        }

        AddKVPToList(ExcelCommonResources.PropertiesLogFilesLabel, sb.ToString(), properties);
      }
      catch (Exception)
      {
        // Any failure shows the localized not-available text instead of leaving the entry out.
        AddKVPToList(ExcelCommonResources.PropertiesLogFilesLabel, ExcelCommonResources.AboutBoxValueNotAvailable, properties);
      }
    }

    /// <summary>
    /// Conditional("DEBUG") means calls to this method are compiled in only when DEBUG is defined.
    /// </summary>
    [Conditional("DEBUG")]
    private static void AddDebugProperties(List<KeyValuePair<String, String>> properties)
    {
      InteropAppUtils.AddExcelProperties(properties);

      string val;

      val = "Addin Edition";
      object prop = AddinConfiguration.Edition.ToString();
      AddKVPToList(properties, val, prop);

      ExcelWorkbook book = ExcelApplication.Instance.ActiveWorkbook;
      if (book != null)
      {
        try
        {
          prop = book.FullName;
        }
        catch (COMException exc)
        {
          prop = exc.Message; // workbook is being closed?
        }
      }
      else
      {
        prop = "no current workbook";
      }

      val = "Workbook Fullname";
      AddKVPToList(properties, val, prop);
    }

    /// <summary>
    /// Analyze the active Excel range, and show debug info about
    /// the active range
    /// </summary>
    /// <param name="properties"></param>
    [Conditional("DEBUG")]
    private static void AddDebugRangeProperties(List<KeyValuePair<String, String>> properties)
    {
      ExcelWorkbook selBook = ExcelApplication.Instance.ActiveWorkbook;

      if (selBook == null)
        return;

      // extra care is taken to use the current range
      // or if the range is not available, the current cell range

      ExcelRange selRange = ExcelApplication.Instance.GetActiveRange();

      if (selRange == null)
      {
        // Falls back to the active cell when no range is available; if both are null nothing is
        // added.
        selRange = ExcelApplication.Instance.GetActiveCell();
      }

      if (selRange == null)
      {
        return;
      }

      // Ask for confirmation if range is too large..
      int cols = selRange.Areas[0].CountColumns;
      int rows = selRange.Areas[0].CountRows;
      // Only the first area is measured, and either dimension over 100 triggers the prompt. Its
      // default button is No, so pressing Enter cancels.
      if (cols > 100 || rows > 100)
      {
        DialogResult dr = MsgUtils.Message("The selection range is large ("
          + rows + "," + cols + "). Are you want to analyze it?", "Analyze Range",
          MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation,
          MessageBoxDefaultButton.Button2);
        if (dr != DialogResult.Yes)
        {
          return;
        }
      }

      string debugInfo = null;
      debugInfo = selRange.DebugInfo;

      // The range address becomes the label and the debug text the value.
      AddKVPToList(properties, selRange.Address, debugInfo);
    }


    #endregion

    #region Culture Support

    /// <summary>
    /// Supported Languages in MueWS 1 for 11.1.2.0.0 release.
    /// </summary>
    static readonly string[] SupportedDTCultures = { "en-US", "en", "ja-JP", "ja" };

    /// <summary>
    /// Is the cultureCode either an exact match or parent of the culture (but not if it's just culture prefix match)
    /// </summary>
    /// <param name="cultureCode"></param>
    /// <returns></returns>
    private static bool IsCultureSupportedForDT(string cultureCode)
    {
      // Exact, case-sensitive match only: "en-US" and "ja" pass, while "en-GB" and "en-us" fail.
      foreach (string c in SupportedDTCultures)
      {
        if (c.Equals(cultureCode))
        {
          return true;
        }
      }
      return false;
    }

    public static void UpdateCulture(StartupMode workbookMode)
    {
      // With no startup mode or in design time, an unsupported preferred culture falls back to the
      // default. Every other mode always applies the preferred culture.
      if ((workbookMode == StartupMode.None) || (workbookMode == StartupMode.Designtime))
      {
        string cultureName = CultureUtil.GetPreferredCultureName();
        if (!IsCultureSupportedForDT(cultureName))
        {
          CultureUtil.SetCultureToDefault();
          return;
        }
      }
      CultureUtil.SetCultureToPreferred();
    }

    /// <summary>
    /// Set the culture to use for local testing.
    /// </summary>
    public static void SetTestCulture()
    {

      string title = "Set Test Culture";
      string msg = "Type the desired culture to be used for testing (e.g. en-US):";
      EditTextSettingDialog dlg = new EditTextSettingDialog(title, msg, CultureUtil.GetPreferredCultureName(), false);
      try
      {
        if (dlg.ShowDialog(ParentWindow.GetInstance) == DialogResult.OK)
        {
          if (!CultureUtil.TrySetPreferredCultureName(dlg.Setting))
          {
            msg = "The attempt to set the test culture failed.";
            MsgUtils.Alert(msg, title, MessageBoxIcon.Error);
          }
          else
          {
            // Applies the new culture with design-time rules, so an unsupported name is stored as
            // preferred but the default culture is applied. The alert still shows the stored
            // preferred name.
            UpdateCulture(StartupMode.Designtime);
            
            msg = "The preferred culture is now set to " + (CultureUtil.GetPreferredCultureName());
            MsgUtils.Alert(msg, title, MessageBoxIcon.Asterisk);
          }
        }
      }
      finally
      {
        dlg.Dispose();
      }
    }
    #endregion

    #region Add-in UI Content

    #region Save As dialog for content refresh

    /// <summary>
    /// Invoke Save As dialog.
    /// </summary>
    /// <param name="title">title of dialog</param>
    /// <param name="initialDirectory">initial directory</param>
    /// <param name="extension">file extension to filter if not null</param>
    /// <returns>user-chosen filename or null if cancelled</returns>
    public static string ShowWorkbookSaveAsDialog(string title, string initialDirectory, string extension)
    {
      SaveFileDialog dlg = new SaveFileDialog();
      try
      {
        Logger.CommonLogger.LogVerbose("invoking Save As dialog, title: {0}, initial dir: {1}, extension: {2}", title, initialDirectory, extension);

        // Makes the dialog restore the process's current directory when it closes.
        dlg.RestoreDirectory = true;
        dlg.InitialDirectory = initialDirectory;
        dlg.Title = title;
        // let Excel provide Save As filters since dynamic
        // and not localized properly for all versions, and
        // include extension filter if requested
        InitializeDialogFilter(dlg, extension);

        if (dlg.ShowDialog(ParentWindow.GetInstance) != DialogResult.OK)
        {
          Logger.CommonLogger.LogVerbose("user canceled dialog");
          // Returns null on cancel, so callers must check before using the result.
          return null;
        }
        else
        {
          // let's see what they selected
          string filename = dlg.FileName;
          Logger.CommonLogger.LogVerbose("chose filename: {0}", filename);

          return filename;
        }
      }
      finally
      {
        dlg.Dispose();
      }
    }

    private static void InitializeDialogFilter(SaveFileDialog dlg, string extension)
    {
      // Uses the host's Save As filter for the extension. When that is null, it falls back to the
      // workbook filter and makes xlsx the default extension.
      string filter = InteropAppUtils.GetSaveAsFilter(extension);
      if (filter == null)
      {
        // make sure the extension is initialized to make it the default
        // what are you saving the refresh as, if not an Excel file?
        filter = FileFilter.BuildString(FileFilterType.Xlsx);
        dlg.DefaultExt = "xlsx";
      }

      dlg.Filter = filter;
      // FilterIndex is 1-based, so this selects the first filter in the list.
      dlg.FilterIndex = 1;
    }

    #endregion

    #region Misc UI methods

    public static bool DisallowCommandIfEditMode(String label)
    {
      // Returns true when the caller must not run the command, after a warning that names the
      // label without key-tip markers.
      if (ExcelApplication.Instance.IsEditMode())
      {
        String labelNoKeys = StripKeyTip(label);
        String msg = ExcelCommonErrors.WarningCommandInEditMode.GetMessage(labelNoKeys);
        MsgUtils.ReportWarning(labelNoKeys, msg);
        return true;
      }
      return false;
    }

    /// <summary>
    /// For example, "&amp;Save" gives "Save", "A&amp;&amp;B" gives "A&amp;B" and a trailing single
    /// "&amp;" is dropped.
    /// </summary>
    public static String StripKeyTip(String label)
    {
      StringBuilder sb = new StringBuilder(label.Length);

      for (int i = 0; i < label.Length; i++)
      {
        if (label[i] != '&')
        {
          sb.Append(label[i]);
        }
        else
        {
          if (i == (label.Length - 1))
          {
            break;
          }

          // A single ampersand is dropped and the character after it is appended on the next pass.
          // A doubled one is kept once, and the second is skipped.
          if (label[i + 1] == '&')
          {
            // two in a row; append the first one
            sb.Append('&');

            // jump over the next char
            i++;
          }
        }
      }

      return sb.ToString();
    }

    #endregion

    #region Workbook Loading Properties

    private static void AddWorkbookProperties(ExcelWorkbook workbook, List<KeyValuePair<String, String>> properties)
    {
      if (workbook == null || !WorkbookStartupInfo.IsAdfdiEnabledWorkbook(workbook))
      {
        return; // cannot query properties on this workbook
      }

      WorkbookStartupInfo startupInfo = new WorkbookStartupInfo(workbook);

      // The workbook's published version value is shown under the publishing-timestamp label.
      AddKVPToList(ExcelCommonResources.PropertiesPublishingTimestampLabel, startupInfo.PublishedVersion, properties);
    }
    #endregion

    #endregion

  }
}
