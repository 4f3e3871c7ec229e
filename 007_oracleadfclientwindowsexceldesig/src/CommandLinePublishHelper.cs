/*
 * Publishes without user interaction: the source workbook and target path are fixed at
 * construction, and before publishing it tries to fill in a missing application home by locating a
 * .jws file from the workbook's folder.
 */
using System;
using System.IO;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.excel.designtime.res;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.designtime;

namespace oracle.adf.client.windows.excel.designtime {

  // publish helper for use with command line publish
  public class CommandLinePublishHelper : PublishHelper {
    public CommandLinePublishHelper(ExcelWorkbook sourceWorkbook, string targetWorkbookFilepath) {
      if (sourceWorkbook == null) {
        throw new ArgumentNullException("sourceWorkbook");
      }
      
      if (String.IsNullOrEmpty(targetWorkbookFilepath)) {
        throw new ArgumentException("targetFilepath");
      }

      m_sourceWorkbook      = sourceWorkbook;
      m_targetWorkbookFilepath = targetWorkbookFilepath;
      // Loads settings right away, so a workbook without workbook metadata fails at construction
      // rather than during Publish.
      UpdateContext(m_sourceWorkbook);
    }

    protected override bool TryGetTargetFilepath(out string filepath) {
      filepath = m_targetWorkbookFilepath;
      return true;
    }

    protected override void CheckPrerequisites() {
      UpdateAppHome();
    }

    /// <summary>
    /// Keeps an application home that is set and exists on disk; otherwise asks
    /// FileUtils.FindFileFromParents for a .jws file starting at the workbook's folder and uses
    /// that file's folder as the home. If none is found the setting is left unchanged, and Publish
    /// then fails its publishability test.
    /// </summary>
    private void UpdateAppHome() {
      string appHomeFolder = m_workbookSettings.ApplicationHomeFolder;

      if (!String.IsNullOrEmpty(appHomeFolder) && Directory.Exists(appHomeFolder)) {
        Logger.CommonLogger.LogVerbose("existing ok: " + appHomeFolder);
        return;
      }

      string workbookDir = Path.GetDirectoryName(m_sourceWorkbook.FullName);
      string workspaceFilepath = null;

      if (Directory.Exists(workbookDir)) {
        workspaceFilepath = FileUtils.FindFileFromParents(workbookDir, ".jws");
      }

      if (workspaceFilepath != null) {
        appHomeFolder = Path.GetDirectoryName(workspaceFilepath);
        m_workbookSettings.ApplicationHomeFolder = appHomeFolder;
        Logger.CommonLogger.LogVerbose("found .jws at " + appHomeFolder);
      }
    }

    protected override void ReportSuccess() {
      Logger.CommonLogger.LogInfo(DTResources.DesignerPublishStatusOk);
    }
    
    private string     m_targetWorkbookFilepath;
  } // class
} // namespace
