using oracle.adf.client.windows.common.clientregistry;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common_internal.util;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.export;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.common.workbook;
using oracle.adf.client.windows.excel.designtime.res;
using oracle.adf.client.windows.excel.om.api;
using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Logger = oracle.adf.client.windows.common.logging.Logger;

namespace oracle.adf.client.windows.excel.designtime
{
  /// <summary>
  /// It is assumed that the publish source (e.g. design time workbook) has been loaded and
  /// initialized.  However, the target workbook has not been loaded.
  /// NOTE: this base implementation supports a publish to filepath and records site
  /// requirements, i.e. runtime.
  /// </summary>
  public abstract class PublishHelper
  {
    #region Protected data
    protected ExcelWorkbook SourceWorkbook { get; set; }
    protected WorkbookDesigner SourceDesigner { get; set; }
    #endregion

    #region Protected abstracts
    protected abstract bool TryGetTargetFilepath(out string filepath);
    protected abstract void ReportSuccess();
    /// <summary>
    /// Performs any last minute prerequisite checks.
    /// </summary>
    /// <returns>
    /// Returns <code>true</code> if publish should proceed
    /// </returns>
    protected abstract bool CheckPrerequisites();
    #endregion

    #region Public methods
    public virtual void Publish()
    {
      Logger.CommonLogger.LogVerbose("entry");

      // treat the error first
      if (!SourceWorkbook.HasExpectedFileType)
        throw new DTErrors.PublishFormatUnsupportedException();

      if (!CheckPrerequisites())
      {
        Logger.CommonLogger.LogVerbose("exit: failed/canceled prerequisites check");
        return;
      }

      if (!IsPublishable)
      {
        // publishing conditions not met
        // current contract is for this method to throw
        throw new DTErrors.WorkbookSettingsMissingException(SourceWorkbook.FullName);
      }

      string targetAppHomeFolder = SourceDesigner.WorkbookSettings.FullWebPagesFolder;

      SourceDesigner.CompDefCacheManager.Clean();

      string targetFilepath;
      if (!TryGetTargetFilepath(out targetFilepath))
      {
        Logger.CommonLogger.LogVerbose("exit: canceled getting target path");
        return;
      }

      VerifyPublishTarget(targetFilepath);

      Logger.CommonLogger.LogInfo(DTResources.LogMsgPublishingWorkbook, 
        SourceWorkbook.FullName, targetFilepath);

      // before save as, back up any existing file that we're about to overwrite
      string tempFilepath = BackUpTargetState(targetFilepath);

      bool targetWorkbookIsOpen = false;
      try
      {
        Logger.CommonLogger.LogVerbose("saving designtime workbook as published version");

        SourceWorkbook.SaveCopyAs(targetFilepath);

        Logger.CommonLogger.LogVerbose("opening published workbook");

        m_targetWorkbook = ExcelApplication.Instance.OpenWorkbook(targetFilepath, activate: true);
        targetWorkbookIsOpen = true;

        // sweet, now we are working with the target workbook
        m_targetDesigner = new WorkbookDesigner(m_targetWorkbook);

        PrepareForRuntime();

        // must export metadata after PrepareForRuntime, otherwise the workbook def settings
        // portion of the metadata will have dev-time AHF and WPF properties
        new PublishMetadataExporter(m_targetDesigner).SilentExport(SourceWorkbook.FullName);

        if (m_targetDesigner.WorkbookSettings.IsCustomizationEnabled)
        {
          PrepareTargetForCustomization();
        }
        else
        {
          // need to update client registry of "old" deployment location
          UpdateClientRegistry(targetAppHomeFolder);
        }

        Logger.CommonLogger.LogVerbose("closing published workbook");
        // avoid prompt to save changes, which can occur if customization modifies the target
        m_targetWorkbook.Close(saveChanges: true);
        targetWorkbookIsOpen = false;

        SetPublishedPath(targetFilepath);

        ReportSuccess();

        Logger.CommonLogger.LogVerbose("exit: success");
      }
      catch (Exception e)
      {
        if (targetWorkbookIsOpen)
        {
          CloseTargetWorkbook(m_targetWorkbook);
        }

        // in a catch block in case this fails, we don't want to hide the original exception
        RestoreTargetState(tempFilepath, targetFilepath);

        Logger.CommonLogger.LogVerbose("exit: encountered exception during Publish: {0} {1}",
          e.GetType().Name, e.Message);
        throw;
      }
      finally
      {
        CleanUpTempFile(tempFilepath);
        // don't dispose of the target workbook because its visibility may have changed by now
        // disposal of an Excel workbook is done by the last disposal of ExcelApplication.Instance
      }
    }

    protected virtual void SetPublishedPath(string targetFilepath)
    {
    }
    #endregion

    #region Private methods ~ PostSaveCopyAs helpers
    private void UpdateClientRegistry(string fullWebPagesFolder)
    {
      Logger.CommonLogger.LogVerbose(
        "updating client registry, web pages folder: {0}",
        fullWebPagesFolder);

      // save the hash code calculated from Component Definitions
      string msHash = m_targetDesigner.CompDefCacheManager.WorkbookDefCache.GetHashCodeforMetadata();      
      ClientRegistryManager crm = new ClientRegistryManager(fullWebPagesFolder);
      ExcelRegistryEntry entry = new ExcelRegistryEntry();
      entry.ClientId = m_targetDesigner.WorkbookSettings.WorkbookID;
      entry.MetadataHashCode = msHash.Trim();
      crm.UpdateEntry(entry);

      Logger.CommonLogger.LogVerbose("exit");
    }

    private void VerifyPublishTarget(string targetFilepath)
    {
      Logger.CommonLogger.LogVerbose("entry");

      // check target file path length
      // DT can compose from:
      // -last local save (could be custom model project)
      // -default in runtime home from template creation wizard
      if (targetFilepath.Length > 218)
      {
        throw new DTErrors.PublishTargetPathTooLongException(targetFilepath);
      }

      if (SourceDesigner.WorkbookSettings.IsCustomizationEnabled)
      {
        // workbook customization requires the published workbook be in the correct location
        // within an ADF view project

        var normalizedTargetUpper = targetFilepath.ToUpperInvariant();
        var normalizedRuntimeAppHomeFolder = SourceDesigner.WorkbookSettings.ApplicationHomeFolder.ToUpperInvariant();
        var normalizedRuntimeWebPagesTail = 
          "\\public_html\\".ToUpperInvariant();
        var regex = string.Format("^{0}.*{1}.*",
          Regex.Escape(normalizedRuntimeAppHomeFolder),
          Regex.Escape(normalizedRuntimeWebPagesTail));

        if (!Regex.Match(normalizedTargetUpper, regex).Success)
          throw new DTErrors.CustomizableWorkbookPublishDestinationInvalidException(targetFilepath);
      }

      // target extension must match source
      var targetExtension = Path.GetExtension(targetFilepath);
      var sourceExtension = SourceWorkbook.FileExtension;

      if (!targetExtension.Equals(sourceExtension, StringComparison.OrdinalIgnoreCase))
      {
        throw new DTErrors.PublishedWorkbookExtensionMismatchException(targetExtension, sourceExtension);
      }

      // Windows does not allow name conflicts on filesystem, but Excel collection does.  
      // We don't allow same filename/location even if it is not actually open, e.g. has been hidden, 
      //  esp. to prevent Save As chooser blocking on Excel 32bit viewed from COM Add-In
      string targetFilename = Path.GetFileName(targetFilepath);
      var allWorkbooks = ExcelApplication.Instance.GetWorkbooks();
      foreach (var excelWorkbook in allWorkbooks)
      {
        if (targetFilename.Equals(excelWorkbook.Name, StringComparison.OrdinalIgnoreCase))
        {
          throw new DTErrors.PublishDestinationOpenException(targetFilename);
        }
      }

      Logger.CommonLogger.LogVerbose("verified target path: {0}", targetFilepath);
    }

    private static string BackUpTargetState(string targetFilepath)
    {
      string tempFilepath = null;

      try
      {
        if (File.Exists(targetFilepath))
        {
          Logger.CommonLogger.LogVerbose("Attempting to back up existing file, {0}, to a temporary file before publish",
            targetFilepath);

          tempFilepath = Path.GetTempFileName();
          File.Copy(targetFilepath, tempFilepath, overwrite: true);
          Logger.CommonLogger.LogVerbose(
            "Successfully backed up existing file, {0}, to temporary file, {1}",
            targetFilepath, tempFilepath);
        }
        else
        {
          Logger.CommonLogger.LogVerbose("no target state to back up for: {0}", targetFilepath);
        }
      }
      catch (Exception)
      {
        // cleanup the temp file if copy failed, we don't want a zero byte temp file on the user's machine,
        // even if it is immediately overwritten on the next Publish
        CleanUpTempFile(tempFilepath);

        if (null == tempFilepath)
        {
          Logger.CommonLogger.LogVerbose(
            "Failed to create a temporary file to back up existing file: {0}",
            targetFilepath);
        }
        else
        {
          Logger.CommonLogger.LogVerbose(
            "Failed to copy existing file, {0}, to temporary file, {1}, during backup",
            targetFilepath, tempFilepath);
        }

        throw;
      }

      return tempFilepath;
    }

    private void PrepareTargetForCustomization()
    {
      m_targetDesigner.CompDefCacheManager.DeleteAllWorksheetMetadata();
    }

    private static void CloseTargetWorkbook(ExcelWorkbook workbook)
    {
      try
      {
        Logger.CommonLogger.LogVerbose("Attempting to close target workbook, {0}",
          workbook.Name);
        workbook.Close(saveChanges: false);  // avoid prompt to save when still open
        Logger.CommonLogger.LogVerbose("Successfully closed target workbook, {0}",
          workbook.Name);
      }
      catch (Exception e)
      {
        // swallow to preserve exception being thrown within the catch
        Logger.CommonLogger.LogVerbose(
          "Ignoring exception: {0} {1} while closing target workbook, {2}",
          e.GetType().Name, e.Message, workbook.Name);
      }
    }

    private static void RestoreTargetState(string tempFilepath, string targetFilepath)
    {
      try
      {
        if (null != tempFilepath && File.Exists(tempFilepath))
        {
          Logger.CommonLogger.LogVerbose(
            "Attempting to restore pre-existing file, {0}, from backup, {1}", targetFilepath, 
            tempFilepath);
          File.Copy(tempFilepath, targetFilepath, overwrite: true);
          Logger.CommonLogger.LogVerbose(
            "Successfully restored pre-existing file, {0}, from backup, {1}", targetFilepath,
            tempFilepath);
        }
        else
        {
          Logger.CommonLogger.LogVerbose(
            "Attempting to delete workbook file created from failed publish: {0}",
            targetFilepath);
          File.Delete(targetFilepath);
          Logger.CommonLogger.LogVerbose(
            "Successfully deleted workbook file created from failed publish: {0}",
            targetFilepath);
        }
      }
      catch (Exception e)
      {
        // swallow to preserve exception being thrown within the catch
        if (null == tempFilepath)
        {
          Logger.CommonLogger.LogVerbose(
            "Ignoring exception: {0} {1} while deleting workbook file: {2}",
            e.GetType().Name, e.Message, targetFilepath);
        }
        else
        {
          Logger.CommonLogger.LogVerbose("Ignoring exception: {0} {1} while restoring " +
            "workbook file, {2}, from backup temp file, {3}",
            e.GetType().Name, e.Message, targetFilepath, tempFilepath);
        }
      }
    }

    private static void CleanUpTempFile(string tempFilepath)
    {
      try
      {
        if (null != tempFilepath && File.Exists(tempFilepath))
        {
          Logger.CommonLogger.LogVerbose("cleaning up temporary file: {0}", tempFilepath);
          File.Delete(tempFilepath);
        }
      }
      catch (Exception e)
      {
        Logger.CommonLogger.LogVerbose(
          "Ignoring exception: {0} {1} while cleaning up temp file: {2}",
          e.GetType().Name, e.Message, tempFilepath);
      }
    }

    private static bool IsWebAppRootSensitive(string value)
    {
      if (String.IsNullOrEmpty(value))
        return false;

      var v = value.Trim();
      if (v.StartsWith("http://127.0.0.1", StringComparison.OrdinalIgnoreCase))
        return false;
      if (v.StartsWith("http://localhost", StringComparison.OrdinalIgnoreCase))
        return false;
      return true;
    }

    private void PrepareForRuntime()
    {
      Logger.CommonLogger.LogVerbose("preparing published workbook for runtime use");

      WorkbookSettings settings = m_targetDesigner.WorkbookSettings;
      var workbookDef = settings.WorkbookDefComplete;

      // clear out the design time Application Home Folder
      workbookDef.ApplicationHomeFolder = String.Empty;
      workbookDef.Project.Value = String.Empty;

      // clear out the design time WebApp Root if it's a PROD name
      if (IsWebAppRootSensitive(settings.WebAppRoot))
      {
        WorkbookSettings.SetWebAppRootInCompdef(workbookDef, String.Empty);
      }

      // clear out the design time Web Pages folder
      workbookDef.WebPagesFolder = String.Empty;

      settings.SetWorkbookDefAfterEditing(workbookDef);

      // remove component placeholder content if retained from design-time
      ExcelApplication.Instance.InvokeWithNoScreenUpdating(
        m_targetDesigner.WorksheetManager.ClearAllComponentPlaceholderContent);

      // table extra headers on hidden _ADFDI_Parameters sheets for publish
      ExcelApplication.Instance.InvokeWithNoScreenUpdating(
        m_targetDesigner.WorksheetManager.ClearAllTableExtraHeaderFormat);

      WorkbookStartupInfo targetStartupInfo = m_targetDesigner.StartupInfo;

      targetStartupInfo.PublishedPath = String.Empty;

      // make sure to exit design mode in the runtime version
      targetStartupInfo.Mode = StartupMode.Run;

      if (settings.IsCustomizationEnabled)
      {
        // each runtime workbook customization instance requires a unique key for mapping
        //  to its metadata
        try
        {
          targetStartupInfo.MetadataKey = 
            new PublishMetadataExporter(m_targetDesigner).CreateMetadataKey(SourceWorkbook.Name);
        }
        catch (Exception e)
        {
          // catch and rewrap the exception to reduce the scope of managed exceptions
          // difficult to have a ctor parameter at level of MessageBundle facade
          throw new DTErrors.CustomizableWorkbookPublishDestinationInvalidException(e, m_targetWorkbook.FullName);
        }

        // clear out any cells styled with component indicator
        ExcelApplication.Instance.InvokeWithNoScreenUpdating(
          m_targetDesigner.WorksheetManager.ClearAllComponentPlaceholderStyle);
      }

      TestWorkbookParamsHelper.ClearParamsTestValues(targetStartupInfo);

      SetPublishedVersion(m_targetWorkbook, targetStartupInfo);

      // make sure data/meta sheets are very hidden in the runtime version
      VeryHideSpecialSheets();
    }

    private void VeryHideSpecialSheets()
    {
      VeryHideSpecialSheet("_ADFDI_Metadata");
      VeryHideSpecialSheet("_ADFDI_Parameters");
    }

    private void VeryHideSpecialSheet(string sheetName)
    {
      var sheet = m_targetWorkbook.GetWorksheetByName(sheetName);
      if (null != sheet)
      {
        sheet.Visibility = ExcelWorksheetVisibility.VeryHidden;
      }
    }

    protected bool IsPublishable
    {
      get
      {
        WorkbookSettings settings = SourceDesigner.WorkbookSettings;

        // check whether property settings are specified, and that they
        // identify existing deployment locations
        return !String.IsNullOrEmpty(settings.ApplicationHomeFolder)
            && !String.IsNullOrEmpty(settings.WebPagesFolder)
            && Directory.Exists(settings.ApplicationHomeFolder)
            && Directory.Exists(Path.Combine(settings.ApplicationHomeFolder, settings.WebPagesFolder));
      }
    }

    private static void SetPublishedVersion(ExcelWorkbook workbook, 
      WorkbookStartupInfo startupInfo)
    {
      string newPublishedVersion = CreatePublishedVersion();

      if (Logger.CommonLogger.IsVerbose)
      {
        string oldPublishedVersion = startupInfo.PublishedVersion;
        Logger.CommonLogger.LogVerbose("setting published version for workbook: {0}; old value: {1}, new value: {2}",
          workbook, oldPublishedVersion, newPublishedVersion);
      }

      startupInfo.PublishedVersion = newPublishedVersion;
    }

    private static string CreatePublishedVersion()
    {
      try
      {
        // remains locale agnostic for cross-machine compability (generate here, interpret on view project)
        var utcTime = DateTime.UtcNow;
        return utcTime.ToString("yyyy'-'MM'-'dd HH':'mm':'ss'.'fff 'UTC'", DateTimeFormatInfo.InvariantInfo);
      }
      catch (FormatException e)
      {
        Logger.CommonLogger.LogVerbose(e, "unable to create published version");
        return string.Empty;
      }
    }
    #endregion

    #region Private types
    /// <summary>
    /// Filter out the property value that indicates an unwanted metadata file export.
    /// </summary>
    private class PublishMetadataExporter : MetadataExporter
    {
      #region Internal methods
      internal PublishMetadataExporter(WorkbookDesigner designer) :
        base(designer.Workbook, designer.CompDefCacheManager)
      {
      }

      internal void SilentExport(string path)
      {
        bool exportMetadataDisabled = "disabled".Equals(
            AppSettingsUtils.GetString("adfdi.publish.export-metadata", "enabled"),
            StringComparison.OrdinalIgnoreCase);
        if (exportMetadataDisabled)
        {
          Logger.CommonLogger.LogVerbose(
              "Skipped exporting workbook definition file due to config file setting.");
          return;
        }

        Logger.CommonLogger.LogVerbose("Exporting workbook definition file from Publish");

        base.Export(path + "-workbook-definition.xml");
      }

      internal string CreateMetadataKey(string sourceWorkbookName)
      {
        string publishedPath = base.ExcelWorkbook.FullName;
        int madsrootLength = publishedPath.IndexOf("\\public_html\\", StringComparison.OrdinalIgnoreCase) + 
          "\\public_html\\".Length;
        int lastBackslash = publishedPath.LastIndexOf('\\');

        // "- 1" to ensure '/' leading metadata key for data security
        const int lastBackslashIdxAdjust = 1;
        string metadataKey =
          publishedPath.Substring(madsrootLength - lastBackslashIdxAdjust,
            lastBackslash - madsrootLength + lastBackslashIdxAdjust + 1);

        string metadataFilename = sourceWorkbookName + "-workbook-definition.xml";
        metadataKey += metadataFilename;

        // make sure the key is acceptable on all platforms
        metadataKey = metadataKey.Replace('\\', '/');

        Logger.CommonLogger.LogVerbose("created metadata key: {0} for target workbook: {1}",
          metadataKey, publishedPath);
        return metadataKey;
      }
      #endregion
    }
    #endregion

    #region Private data
    private WorkbookDesigner m_targetDesigner;
    private ExcelWorkbook m_targetWorkbook;
    #endregion
  }
}
