/*
 * Adapts the base publish flow to an interactive designer. Publish wraps the base run so that
 * every failure except XmrException is rethrown as an unexpected-publish error naming the source
 * workbook. The base flow calls CheckPrerequisites before asking for a path. When settings are
 * incomplete, this warns and opens the workbook properties editor, and cancelling it stops the
 * publish. TryGetTargetFilepath proposes a path and takes the final one from a headless property
 * or a Save As dialog. SetPublishedPath stores the result, which GetTargetFilepath reuses on the
 * next publish.
 */
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.designtime.res;
using oracle.adf.client.windows.excel.om.api;
using System;
using System.IO;

namespace oracle.adf.client.windows.excel.designtime
{
  internal class DesignerPublishHelper : PublishHelper
  {
    internal DesignerPublishHelper(WorkbookDesigner designer)
    {
      SourceDesigner = designer;
      SourceWorkbook = designer.Workbook;
    }

    public override void Publish()
    {
      try
      {
        base.Publish();
      }
      catch (XmrException)
      {
        // XmrException passes through unwrapped, unlike the exceptions caught below.
        throw;  // Ensure rethrow of original stack trace
      }
      catch (Exception e)
      {
        // Wrapping keeps the original exception as the cause and adds the source workbook's full
        // name.
        throw new DTErrors.UnexpectedPublishException(e, SourceWorkbook.FullName);
      }
    }

    protected override bool TryGetTargetFilepath(out string filepath)
    {
      // The proposed path is split into folder and file name only to seed the dialog.
      string path = GetTargetFilepath();

      string initialFilepath = Path.GetDirectoryName(path);
      string initialFilename = Path.GetFileName(path);
      string extension = SourceWorkbook.FileExtension;

      // In headless mode the proposed path is ignored and the target comes solely from the
      // publish-target-path property.
      if (ClientInfo.Instance.Headless.Enabled)
      {
        filepath = ClientInfo.Instance.Headless.Properties.GetValue("publish-target-path");
      }
      else
      {        
        filepath = DialogUtils.ShowWorkbookSaveAsDialog(
          DTResources.DesignerPublishSaveTitle,
          initialFilepath,
          extension,
          initialFilename);
      }

      // A null path makes the base flow log and return without publishing.
      return filepath != null;
    }

    protected override bool CheckPrerequisites()
    {
      // Stays false when settings are already publishable, so no prompt is shown and true is
      // returned.
      bool userCancelled = false;

      if (!IsPublishable)
      {
        // accommodate how modal dialog launch behavior differs
        // in Excel 32-bit and 64-bit
        MsgUtils.ReportWarning(StringHelper.SafeFormat(
          DTErrors.WorkbookSettingsMissingException.Text, SourceWorkbook.FullName));
        // If the user completes the editor but settings are still incomplete, true is returned and
        // the base flow then throws WorkbookSettingsMissingException.
        SourceDesigner.CommandHandler.EditWorkbookProperties(out userCancelled);
      }

      return !userCancelled;
    }

    protected override void ReportSuccess()
    {
      MsgUtils.ReportInfo(DTResources.DesignerPublishStatusTitle,
        DTResources.DesignerPublishStatusOk);
    }

    protected override void SetPublishedPath(string targetFilepath)
    {
      SourceDesigner.StartupInfo.PublishedPath = targetFilepath;
      Logger.CommonLogger.LogVerbose("Setting the workbook published path");
    }

    private string GetTargetFilepath()
    {
      string path = SourceDesigner.StartupInfo.PublishedPath;

      // A stored path is reused only when it is non-empty and its folder still exists. Otherwise a
      // default path is built.
      bool isValidExistingDirectory = !String.IsNullOrEmpty(path) &&
                                      Directory.Exists(Path.GetDirectoryName(path));
      if (!isValidExistingDirectory)
      {
        // create a new filepath

        Logger.CommonLogger.LogVerbose("Published path does not already exist");

        // publish to web_pages folder of web app defined by workbook
        string initialFilepath = SourceDesigner.WorkbookSettings.FullWebPagesFolder;

        // rename first using the workbook name as a starting point
        string initialFilename = GetDefaultPublishFilenameFrom(SourceWorkbook.Name);
        path = Path.Combine(initialFilepath, initialFilename);

        // If either length limit is exceeded, the default file name is placed next to the source
        // workbook instead.
        if (path.Length > 259 || initialFilepath.Length > 247)
        {
          // unable to generate a path that will work with the Save As dialog - punt
          path = Path.Combine(Path.GetDirectoryName(SourceWorkbook.FullName), initialFilename);
        }
      }

      return path;
    }
    
    private static string GetDefaultPublishFilenameFrom(string workbookName)
    {
      string name = Path.GetFileNameWithoutExtension(workbookName).Trim();
      string extension = Path.GetExtension(workbookName);

      // Example: for "Budget_DT.xlsx", name is "Budget_DT" and lastNonDigitIndex is 9-2-1=6, which
      // is '_'. Remove(6,3) leaves "Budget", giving "Budget.xlsx".
      if (name.EndsWith(DefaultPublishFilenameDesignTimeSuffix,
                        StringComparison.OrdinalIgnoreCase) &&
          name.Length > DefaultPublishFilenameDesignTimeSuffix.Length)
      {
        // remove DT suffix, but keep things neat
        int lastNonDigitIndex = name.Length - 
                                DefaultPublishFilenameDesignTimeSuffix.Length - 1;
        if (!Char.IsLetterOrDigit(name[lastNonDigitIndex]))
        {
          string newName = name.Remove(
            lastNonDigitIndex,
            DefaultPublishFilenameDesignTimeSuffix.Length + 1).Trim();
          // Only possible when the separator is the first character. For example, "_DT" yields ""
          // here, and Remove(0,1) then gives "DT".
          if (String.IsNullOrEmpty(newName))
          {
            // removal results in empty string
            // remove right before last, keep last nondigit
            return name.Remove(lastNonDigitIndex, lastNonDigitIndex + 1).Trim() + extension;
          }
          else
          {
            return newName + extension;
          }
        }
        else
        {
          // no separator; typically indicates result of save copy as prompt
          if (name.EndsWith(DefaultPublishFilenameDesignTimeSuffix))
          {
            // keep last separator
            return name.Remove(lastNonDigitIndex + 1) + extension;
          }
        }
      }

      // Reached for names without the suffix, for a bare "DT", and for a case-insensitive match
      // with no separator that is not uppercase "DT", such as "Budgetdt". These come back trimmed
      // but otherwise unchanged.
      return name + extension;
    }

    private const string DefaultPublishFilenameDesignTimeSuffix = "DT";
  }
}
