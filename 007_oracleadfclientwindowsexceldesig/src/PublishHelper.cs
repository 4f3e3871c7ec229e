/*
 * Produces a runtime copy of a designed workbook. Publish runs a fixed sequence: the subclass
 * prerequisite check, the publishability test, a client registry update from the source, the
 * choice of target path, SaveCopyAs, and reopening the copy. It then edits the copy in place to
 * clear design-only settings, stamp a published version and very-hide the reserved sheets before
 * closing it. UpdateContext is what moves m_workbookSettings from the source onto the copy, so
 * every settings edit after it lands in the published file and the source stays untouched.
 * Subclasses supply the target path, the prerequisite check and the success report.
 */
using System;
using System.IO;
using System.Globalization;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.uimetadata;
using oracle.adf.client.windows.excel.common.workbook;
using oracle.adf.client.windows.excel.designtime.res;
using oracle.adf.client.windows.excel.om.api;

namespace oracle.adf.client.windows.excel.designtime {
  // Base class for publish helpers
  public abstract class PublishHelper {
    public void Publish() {
      // Runs first so a subclass can repair or prompt for settings; the publishability test right
      // after it sees any such fix.
      CheckPrerequisites();

      // Still unpublishable after the subclass check means the folder settings are empty or
      // missing on disk, so the whole publish stops with an exception.
      if (! IsPublishable) {
        throw new DTErrors.WorkbookSettingsMissingException(m_sourceWorkbook.FullName);
      }

      // Works on the source workbook and its settings, since the context has not yet been switched
      // to the copy.
      UpdateClientRegistry();

      string targetFilepath;
      // A false result means no target was chosen, for example a cancelled dialog; nothing has
      // been written yet, so returning quietly leaves no partial output.
      if (!TryGetTargetFilepath(out targetFilepath)) {
        return;
      }

      Logger.CommonLogger.LogInfo(DTResources.LogMsgPublishingWorkbook,
                                  m_sourceWorkbook.FullName,
                                  targetFilepath);

      m_sourceWorkbook.SaveCopyAs(targetFilepath);

      // The copy is opened and its settings loaded so that the runtime edits below apply to it and
      // not to the designer's workbook.
      m_targetWorkbook = ExcelApplication.Instance.OpenWorkbook(targetFilepath, true);
      UpdateContext(m_targetWorkbook);

      PrepareForRuntime();

      ReportSuccess();
    }

    /// <summary>
    /// Rebuilds m_workbookSettings from the given workbook's stored metadata and startup info; a
    /// workbook without workbook metadata cannot be prepared, so it throws instead of leaving the
    /// previous settings in place.
    /// </summary>
    protected void UpdateContext(ExcelWorkbook workbook) {
      WorkbookStartupInfo startupInfo = new WorkbookStartupInfo(workbook);
      UIMetadataMgr mdMgr = new UIMetadataMgr(workbook);
      WorkbookMetadata wbMetadata = mdMgr.FindWorkbookMetadataItem();

      if (wbMetadata == null) {
        throw new DTErrors.WorkbookSettingsMissingException(workbook.FullName);
      }

      m_workbookSettings = new WorkbookSettings(wbMetadata, startupInfo);
    }

    private void UpdateClientRegistry() {
      // Cleans and reloads the source metadata before hashing it, so the hash registered for the
      // workbook ID reflects the current components.
      DTMetadataMgr mdMgr = new DTMetadataMgr(m_sourceWorkbook);
      mdMgr.CleanMetadataItems();
      mdMgr.LoadUIMetadata();
      string hashCode = mdMgr.GetHashCodeforMetadata();

      // The registry lives under the application home joined with the web pages folder, e.g. home
      // C:\ws and folder public_html give C:\ws\public_html.
      oracle.adf.client.windows.common.clientregistry.ClientRegistryManager registryMgr = new oracle.adf.client.windows.common.clientregistry.ClientRegistryManager (m_workbookSettings.ApplicationHomeFolder+Path.DirectorySeparatorChar+m_workbookSettings.WebPagesFolder, "11.1.1.7.0.6882");
      ExcelRegistryEntry entry = new ExcelRegistryEntry();
      entry.ClientId = m_workbookSettings.WorkbookID;
      entry.MetadataHashCode = hashCode.Trim();
      registryMgr.UpdateEntry (entry);
    }

    // returns true if the worspace root is sensitive, in which case it should
    // be reset before publishing
    // this is a hueristic - the only good workspace roots are localhost & 127.0.0.1
    // anything else should be reset
    private static bool IsWebAppRootSensitive(String value) {
      // A null or empty root has nothing to clear, so it counts as not sensitive.
      if (String.IsNullOrEmpty(value)) {
        return false;
      }

      string valueLC = value.ToLower();

      if (valueLC.StartsWith("http://127.0.0.1")) {
        return false;
      }

      if (valueLC.StartsWith("http://localhost")) {
        return false;
      }

      return true;
    }

    private void PrepareForRuntime() {
      // Edits the definition read from the copy's settings; SetWorkbookDefAfterEditing below
      // writes the cleared folder and project values back.
      Workbook wb = m_workbookSettings.WorkbookDefComplete;

      // clean proj and jdev props
      wb.ApplicationHomeFolder = string.Empty;
      wb.Project.Value = string.Empty;

      // reset workspace root if it is sensitive; on the definition, since
      // SetWorkbookDefAfterEditing below takes the root from it
      if (IsWebAppRootSensitive(m_workbookSettings.WebAppRoot)) {
        wb.WebAppRoot = string.Empty;
      }

      // clear websheets folder, since it will be discovered
      wb.WebPagesFolder = string.Empty;

      m_workbookSettings.SetWorkbookDefAfterEditing(wb);

      // delete all the content in custom related cells
      ExcelApplication.Instance.InvokeWithNoScreenUpdating(
        delegate() {
          // Screen updating is suspended while the placeholder content of every component is
          // erased, so the published copy carries no design-time cell content.
          ComponentManager.ClearAllComponentPlaceholderContent(m_targetWorkbook);
        });

      WorkbookStartupInfo startupInfo = new WorkbookStartupInfo(m_targetWorkbook);
      startupInfo.Mode = StartupMode.Runtime;
      SetPublishedVersion(m_targetWorkbook, startupInfo);

      // Reserved sheets are very-hidden last, after all content and settings edits, and only then
      // is the copy closed; m_targetWorkbook is not used again after this.
      VeryHideSpecialSheets();

      m_targetWorkbook.Close(true);
    }

    private void VeryHideSpecialSheets() {
      foreach (string sheetName in DIConstants.AdfdiReservedSheetNames) {
        ExcelWorksheet ws = m_targetWorkbook.GetWorksheetByName(sheetName);

        if (ws != null) {
          ws.Visibility = ExcelWorksheetVisibility.VeryHidden;
        }
      }
    }

    /// <summary>
    /// True only when both folder settings are non-empty and both the application home and the web
    /// pages folder under it exist, e.g. home C:\ws with folder public_html requires C:\ws and
    /// C:\ws\public_html.
    /// </summary>
    protected bool IsPublishable {
      get {
        bool isPublishable =
         !String.IsNullOrEmpty(m_workbookSettings.ApplicationHomeFolder) &&
         !String.IsNullOrEmpty(m_workbookSettings.WebPagesFolder) &&
         Directory.Exists(m_workbookSettings.ApplicationHomeFolder) &&
         Directory.Exists(System.IO.Path.Combine(m_workbookSettings.ApplicationHomeFolder,
                                                 m_workbookSettings.WebPagesFolder));
        return isPublishable;
      }
    }

    private void SetPublishedVersion(ExcelWorkbook workbook, WorkbookStartupInfo startupInfo) {
      string publishedVersion = CreatePublishedVersion();

      if (Logger.CommonLogger.IsVerbose) {
        string oldValue = startupInfo.PublishedVersion;
        Logger.CommonLogger.LogVerbose("setting published version for workbook: {0}; old value: {1}, new value: {2}",
                                       workbook, oldValue, publishedVersion);
      }
      
      startupInfo.PublishedVersion = publishedVersion;
    }

    private static string CreatePublishedVersion() {
      try {
        DateTime utcNow = DateTime.UtcNow;
        // Invariant culture plus quoted separators give a fixed shape of year-month-day, 24-hour
        // time with milliseconds and a UTC suffix regardless of the user's locale; on a
        // FormatException the stamp is empty instead of aborting the publish.
        return utcNow.ToString("yyyy'-'MM'-'dd HH':'mm':'ss'.'fff 'UTC'", DateTimeFormatInfo.InvariantInfo);
      }
      catch (FormatException fe) {
        Logger.CommonLogger.LogError(fe, "unable to create published version");
        return String.Empty;
      }
    }

    // each subclass will derive its own behavior here
    protected abstract bool TryGetTargetFilepath(out string filepath);
    protected abstract void ReportSuccess();
    protected abstract void CheckPrerequisites();

    /// <summary>
    /// Set for the source by subclass constructors and replaced by UpdateContext during Publish so
    /// that it describes the copy.
    /// </summary>
    protected WorkbookSettings     m_workbookSettings;
    protected ExcelWorkbook        m_sourceWorkbook;
    /// <summary>
    /// Only valid between the reopen in Publish and the close at the end of PrepareForRuntime.
    /// </summary>
    private ExcelWorkbook          m_targetWorkbook;
  }
} // namespace
