using System;
using System.IO;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.excel.common.workbook;
using oracle.adf.client.windows.excel.designtime.res;

namespace oracle.adf.client.windows.excel.designtime
{
    /// <summary>
    /// A variation on the PublishHelper that is intended for use with
    /// the ADFdi tool launched via the "worksheet create" command.
    /// This class does not deal with GUI prompting.
    /// </summary>
    public class CommandLinePublishHelper : PublishHelper
    {
        public CommandLinePublishHelper(ExcelWorkbook sourceWorkbook, string targetWorkbookFilepath)
        {
            if (sourceWorkbook == null)
                throw new ArgumentNullException("sourceWorkbook");
            if (String.IsNullOrEmpty(targetWorkbookFilepath))
                throw new ArgumentException("targetFilepath");

            // Think of these as a resource being TAKEN (never return a null value)
            SourceDesigner = new WorkbookDesigner(sourceWorkbook);
            SourceWorkbook = sourceWorkbook;
            m_targetWorkbookFilepath = targetWorkbookFilepath;
            if (SourceDesigner.CompDefCacheManager.WorkbookDefCache == null)
                throw new DTErrors.WorkbookSettingsMissingException(SourceWorkbook.FullName);
        }

        protected override Boolean TryGetTargetFilepath(out string filepath)
        {
            filepath = m_targetWorkbookFilepath;
            // No real test is needed because the caller will already have checked this.
            return true;
        }

        protected override Boolean CheckPrerequisites()
        {
            UpdateAppHome();
            return true;
        }

        /// <summary>
        /// Set the workbook's app home folder by proceeding upwards from book's directory
        /// until first hit of .jws file is reached, returning its parent directory.
        /// </summary>
        private void UpdateAppHome()
        {
            var workbookSettings = SourceDesigner.WorkbookSettings;
            var appHomeFolder = workbookSettings.ApplicationHomeFolder;
            // If appHomeFolder is already set, then nothing needs to be done.
            if (!String.IsNullOrEmpty(appHomeFolder) && Directory.Exists(appHomeFolder))
            {
                Logger.CommonLogger.LogVerbose("existing ok: {0}", appHomeFolder);
                return;
            }
            // Otherwise... let's make an inference.
            var folder = Path.GetDirectoryName(SourceWorkbook.FullName);
            string jwsFile = null;
            if (Directory.Exists(folder))
            {
                jwsFile = FileUtils.FindFileFromParents(folder, ".jws");
                if (jwsFile != null)
                {
                    appHomeFolder = Path.GetDirectoryName(jwsFile);
                    workbookSettings.ApplicationHomeFolder = appHomeFolder;
                    Logger.CommonLogger.LogVerbose("found .jws: {0}, using application home: {1}", jwsFile, appHomeFolder);
                }
                else
                {
                    Logger.CommonLogger.LogVerbose("did not find .jws starting at: {0}", folder);
                }
            }
            else
            {
                Logger.CommonLogger.LogVerbose("directory does not exist: {0}", folder);
            }
        }

        protected override void ReportSuccess()
        {
            Logger.CommonLogger.LogInfo(DTResources.DesignerPublishStatusOk);
        }

        private String m_targetWorkbookFilepath;
    }
}
