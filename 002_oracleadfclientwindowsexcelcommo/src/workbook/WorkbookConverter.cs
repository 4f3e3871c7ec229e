/*
 * Turns a workbook into one enabled for the desktop integration after asking the user, choosing
 * the route by the workbook's detected type. A plain workbook is checked for file type, enabled in
 * place, and stamped with the client enabled version on the hidden parameter sheet. A workbook
 * carrying a document-level customization is saved, closed, has the customization detached from
 * the file on disk, and is reopened and enabled. Read-only workbooks are first copied to a path
 * the user picks, and absolute non-file URIs cannot take that route. Failures during migration are
 * shown to the user and yield null instead of propagating.
 */
using System;
using System.IO;
using System.Windows.Forms;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.excel.common.res;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.om.api;

namespace oracle.adf.client.windows.excel.common.workbook
{
    public static class WorkbookConverter
    {

        /// Called when attempting to enable an Excel workbook for ADFDI. Will detect the type of workbook
        /// and delegate accordingly.
        /// 
        /// -If the workbook is a pure ADFDI workbook, this method enables it for use.
        /// -If the workbook has embedded document-level customization, this method will ask the user if she wishes to covert the workbook to be ADFDI enabled. If the user chooses to convert,
        /// the workbook will document-level customization will be detached.
        /// -If the workbook is already enabled for ADFDI, an exception is thrown.
        /// 
        /// Returns
        /// -the workbook if it was successfully converted and enabled for ADFDI
        /// -null, if the user cancelled the conversion
        /// -null, if an error occured (an error message will be presented to the user, describing the issue
        public static ExcelWorkbook EnableWorkbook(ExcelWorkbook workbook)
        {
            // An already-enabled workbook is treated as a caller error and throws; an unrecognized
            // type is only logged and yields null.
            WorkbookType wbType = new WorkbookType(workbook);
            switch (wbType.Value)
            {
                case WorkbookTypeValue.Alai:
                    {
                        string msg = string.Format("workbook: {0} is already enabled for ADFdi", workbook.Name);
                        throw new AdfdiException(msg);
                    }
                case WorkbookTypeValue.Dls:
                    return MigrateDocLevelWorkbook(workbook);

                case WorkbookTypeValue.NonIntegrated:
                {
                    // The unsupported-format message is shown to the user here, so the caller only
                    // sees null.
                    string message;
                    if (!IsSupportedFormat(workbook, out message))
                    {
                        MsgUtils.ReportError(ExcelCommonResources.EnableWorkbookCaption, message);
                        return null;
                    }
                    return EnablePlainWorkbook(workbook);
                }

                default:
                    Logger.CommonLogger.LogVerbose("unexpected type: {0} in workbook: {1}", wbType.Value.ToString(), workbook.Name);
                    break;
            }
            return null;
        }

        /// <summary>
        /// Only the file type is checked; message stays null on success and is set only when false
        /// is returned.
        /// </summary>
        private static bool IsSupportedFormat(ExcelWorkbook workbook, out string message)
        {
            message = null;

            if (!workbook.HasExpectedFileType)
            {
                message = StringHelper.SafeFormat(ExcelCommonResources.UnsupportedWorkbookFormat, "Oracle ADF 11g Desktop Integration");
                return false;
            }

            return true;
        }

        /// Takes a workbook that contains no document-level customization and attaches the current Oracle Microsoft Office Integration
        /// customization version to the workbook and enables the workbook for use with Oracle Microsoft Office Integration.
        /// Returns null if the workbook cannot be converted.
        private static ExcelWorkbook EnablePlainWorkbook(ExcelWorkbook workbook)
        {
            string question = StringHelper.SafeFormat(ExcelCommonResources.EnablePlainWorkbookPrompt, "Oracle ADF 11g Desktop Integration");
            string caption = ExcelCommonResources.EnableWorkbookCaption;
            DialogResult result = MsgUtils.Message(question,
                                                   caption,
                                                   MessageBoxButtons.YesNo,
                                                   MessageBoxIcon.Question,
                                                   MessageBoxDefaultButton.Button1);
            // Any answer other than Yes, including closing the dialog, leaves the workbook
            // unchanged.
            if (result != DialogResult.Yes)
            {
                return null;
            }
            // Enabling comes first. The parameter sheet is then found or created hidden, and the
            // running client release is written into its enabled-version cell. The workbook is not
            // saved here.
            WorkbookStartupInfo.EnableWorkbookForAdfdi(workbook);

            ExcelWorksheet paramSheet = workbook.FindOrCreateHiddenWorksheet(DIConstants.AdfdiSheetParameters, false);
            ParameterSheet.SetClientEnabledVersion(workbook, paramSheet, AdfdiVersionInfo.ClientReleaseVersion);

            return workbook;
        }

        /// Takes a workbook that contains document-level customization and attaches the current Oracle Microsoft Office Integration
        /// customization version to the workbook and enables the workbook for use with Oracle Microsoft Office Integration.
        /// Returns null if the workbook cannot be converted.
        private static ExcelWorkbook MigrateDocLevelWorkbook(ExcelWorkbook workbook)
        {
            try
            {
                bool readOnly = workbook.GetReadOnly();
                // Read-only state picks a prompt that also mentions saving, because that route
                // writes a copy to a new file.
                string question = StringHelper.SafeFormat((readOnly ? ExcelCommonResources.MigrateWorkbookWithSavePrompt : ExcelCommonResources.MigrateWorkbookPrompt), "Oracle ADF 11g Desktop Integration");
                string caption = ExcelCommonResources.MigrateWorkbookCaption;
                DialogResult result = MsgUtils.Message(question,
                                                       caption,
                                                       MessageBoxButtons.YesNo,
                                                       MessageBoxIcon.Question,
                                                       MessageBoxDefaultButton.Button1);
                if (result != DialogResult.Yes)
                {
                    return null;
                }

                string path = workbook.FullName;
                if (readOnly)
                {
                    if (IsRemoteNonFilePath(path))
                    {
                        string message = StringHelper.SafeFormat(ExcelCommonResources.MigrateUnableToMigrateReadOnly, workbook.Name);
                        string msgCaption = ExcelCommonResources.MigrateWorkbookCaption;
                        MsgUtils.Message(message, msgCaption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                        return null;
                    }
                    // For a read-only workbook the target becomes a file the user picks; a null
                    // path stops the migration before anything is changed.
                    path = GetNewFilePath(path);
                    if (path == null)
                    {
                        return null;
                    }
                }

                // The customization's actions pane is suppressed before the workbook is saved or
                // copied.
                DocLevelSolutionUtils.SuppressDocActionsPane(workbook);

                // If we're migrating a read-only doc customized workbook, saving off the workbook will fail
                //  because it's read-only.  To get around that, we'll save a copy to the new path and
                //  re-open that copy.
                if (readOnly)
                {
                    // Deleting first lets SaveCopyAs write to a chosen path where a file already
                    // exists; File.Delete does nothing when the file is absent. The copy is what
                    // gets detached and reopened, so the read-only original is left untouched.
                    File.Delete(path);
                    workbook.SaveCopyAs(path);
                    // Closing without saving and dropping the reference releases the file, so the
                    // customization can be detached from it on disk before it is reopened.
                    workbook.Close(false);
                    workbook = null;
                    DocLevelSolutionUtils.DetachCustomization(path);
                    workbook = ExcelApplication.Instance.OpenWorkbook(path, true);
                }
                else
                {
                    workbook.Save();
                    workbook.Close(false);
                    workbook = null;
                    DocLevelSolutionUtils.DetachCustomization(path);
                    workbook = ExcelApplication.Instance.OpenWorkbook(path, true);
                }

                // The reopened workbook is enabled and saved, writing the enabled state to the
                // file at the path just used.
                WorkbookStartupInfo.EnableWorkbookForAdfdi(workbook);
                workbook.Save();

                return workbook;
            }
            catch (Exception e)
            {
                // Any exception along the way is shown to the user, and the method returns null
                // instead of throwing.
                MsgUtils.ReportError(e);
            }
            return null;
        }

        private static string GetNewFilePath(string filePath)
        {
            // The dialog starts in the user's documents folder and keeps the source extension, so
            // a .xlsm source is offered as .xlsm.
            string extension = Path.GetExtension(filePath);
            string myDocumentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            string newFilePath = DialogUtils.ShowWorkbookSaveAsDialog(ExcelCommonResources.MigrateWorkbookSaveAsCaption, myDocumentsPath, extension);
            Logger.CommonLogger.LogVerbose("got path to new file: {0}", newFilePath);
            return newFilePath;
        }

        private static bool IsRemoteNonFilePath(string filePath)
        {
            Uri uri;
            if (Uri.TryCreate(filePath, UriKind.Absolute, out uri))
            {
                // If an absolute Uri can be created from the string and it is not a file Uri,
                //  assume it's a remote URL.
                if (!uri.IsFile)
                {
                    return true;
                }
            }
            return false;
        }

    }
}
