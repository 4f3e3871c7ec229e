/*
 * Dialogs and checks shared by the folder property editors and converters, covering a workbook's
 * application home folder and folders relative to it. Relative folders are always resolved against
 * the workbook's ApplicationHomeFolder, which must be an existing directory before one can be
 * edited. EditFolderRelativeToAppHome runs the steps in order: check the home, pick an initial
 * path, show the folder browser, then convert the choice to a path relative to the home. It
 * returns null whenever a step fails or the user cancels.
 */
using System;
using System.Windows.Forms;
using System.IO;
using oracle.adf.client.windows.common.ui;
using resErrors = oracle.adf.client.windows.excel.common.res.ExcelCommonErrors;
using resXml = oracle.adf.client.windows.excel.common.res.ExcelXmlResources;

namespace oracle.adf.client.windows.excel.common.compdef
{
  /// <summary>
  /// Static utilities used by folder type component properties. These are used by
  /// absolute and relative folder type editors as well by the folder converters.
  /// </summary>
  public static class FolderPropUtils
  {
    /// <summary>
    /// Shows an alert naming the property and returns false when the home folder is empty or not an
    /// existing directory; the caller then abandons the edit.
    /// </summary>
    internal static bool CanEditRelativeFolder(string propName, string ahFolder)
    {
      // ApplicationHomeFolder must exist and be a valid (a directory).
      if (string.IsNullOrEmpty(ahFolder) ||
          !Directory.Exists(ahFolder))
      {
        string msg = resErrors.WarningEditorsApphomeinvalid.GetMessage("ApplicationHomeFolder");
        MsgUtils.Alert(msg, propName, MessageBoxIcon.Exclamation);
        return false;
      }
      return true;
    }

    /// <summary>
    /// Returns true when ahFolder names an existing directory. Otherwise, if prompting is allowed,
    /// it asks the user; on Yes, the folder browser opens with an empty path and a chosen folder
    /// replaces ahFolder through the ref argument. Answering No, cancelling the browser or passing
    /// promptIfInvalid as false all return false and leave ahFolder unchanged.
    /// </summary>
    public static bool ValidateApplicationHome(ref string ahFolder, bool promptIfInvalid)
    {
      if (string.IsNullOrEmpty(ahFolder) || !Directory.Exists(ahFolder))
      {
        if (promptIfInvalid)
        {
          string message = resXml.EditorsNeedValidApphome;
          DialogResult answer = MsgUtils.Message(message, "ApplicationHomeFolder", MessageBoxButtons.YesNo,
            MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
          if (answer == DialogResult.No)
          {
            return false;
          }
          else
          {
            string title = resXml.EditorsChooseApphomeTitle;
            string dir = FolderPropUtils.ChooseFolder(string.Empty, title);
            if (dir != null)
            {
              ahFolder = dir;
              return true;
            }
          }
        }
        return false;
      }
      return true;
    }

    /// <summary>
    /// Validates if the web pages folder is configured or not. If the web pages
    /// folder is not configured then it prompts the user to configure it.
    /// </summary>
    public static bool ValidateWebPagesFolder(Workbook workbook, string ahFolder, ref string wpFolder, bool promptIfInvalid)
    {
      // Valid only if wpFolder is set and, combined with the home folder, names an existing
      // directory; an empty wpFolder always counts as invalid.
      bool isValid = false;
      if (!string.IsNullOrEmpty(wpFolder))
      {
        string path = Path.Combine(ahFolder, wpFolder);
        isValid = Directory.Exists(path);
      }

      if (!isValid)
      {
        if (promptIfInvalid)
        {
          string message = resErrors.WarningEditorsWebpagefolderInvalid.Message;
          DialogResult answer = MsgUtils.Message(message, "WebPagesFolder", MessageBoxButtons.YesNo,
            MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
          if (answer == DialogResult.No)
          {
            return false;
          }
          else
          {
            // The relative folder editor starts with no current value, so the browser opens at the
            // home folder. A returned path is already relative to that home and is passed back
            // through wpFolder.
            string relativeFolder = FolderPropUtils.EditFolderRelativeToAppHome("WebPagesFolder",
              workbook, string.Empty);
            if (relativeFolder == null)
            {
              return false;
            }
            else
            {
              wpFolder = relativeFolder;
              return true;
            }
          }
        }
      }

      return isValid;
    }

    /// <summary>
    /// Opens up the folder dialog for folder selection.
    /// </summary>
    /// <returns>null if user did not select a folder.</returns>
    public static string ChooseFolder(string initialPath, string prompt)
    {
      // The browser is owned by the host window and does not allow new folders, so only existing
      // folders can be chosen; it is disposed even if showing it throws.
      FolderBrowserDialog dialog = new FolderBrowserDialog();
      try
      {
        dialog.SelectedPath = initialPath;
        dialog.Description = prompt;
        dialog.ShowNewFolderButton = false;
        DialogResult result = dialog.ShowDialog(ParentWindow.GetInstance);
        return (result == DialogResult.OK) ? dialog.SelectedPath : null;
      }
      finally
      {
        dialog.Dispose();
      }
    }

    internal static string EditAppHome(string curValue)
    {
      string prompt = resXml.EditorsChooseApphomeTitle;
      string initialPath;
      // A current value that is not an existing directory is ignored, and the browser starts at
      // the MyComputer special folder.
      if (curValue != null && Directory.Exists(curValue))
        initialPath = curValue;
      else
        initialPath = Environment.GetFolderPath(Environment.SpecialFolder.MyComputer);
      return FolderPropUtils.ChooseFolder(initialPath, prompt);
    }

    internal static string EditFolderRelativeToAppHome(string propName, Workbook workbook, string value)
    {
      if (workbook == null)
        return null;

      string ahFolder = workbook.ApplicationHomeFolder;
      if (!CanEditRelativeFolder(propName, ahFolder))
        return null;

      string dialogPrompt = GetDialogPrompt(propName);
      // Figure out the initial dialog path.
      string initialPath = GetInitialPath(propName, workbook, value);
      // Get this path from the user.
      string selectedPath = ChooseFolder(initialPath, dialogPrompt);
      if (selectedPath == null)
        return null;

      // Make selected path relative to application home folder.
      string relPath = MakeRelativePath(propName, ahFolder, selectedPath);
      if (relPath == null)
        return null;

      return relPath;
    }

    internal static void ShowInvalidRelativePathMessage(string propName)
    {
      string msg = resErrors.WarningEditorsNeedRelativeFolder.Message;
      MsgUtils.Alert(msg, propName, MessageBoxIcon.Exclamation);
    }

    /// <summary>
    /// Figures out the initial path for the folder browser dialog:
    ///   1. null if the workbook has no application home folder.
    ///   2. if curValue is not empty and, combined with the application home
    ///      folder, names an existing folder, that combined path.
    ///   3. otherwise the application home folder.
    /// </summary>
    private static string GetInitialPath(string propName, Workbook workbook, string curValue)
    {
      string ahFolder = workbook.ApplicationHomeFolder;
      if (string.IsNullOrEmpty(ahFolder))
        return null;

      if (!string.IsNullOrEmpty(curValue))
      {
        // now check if curDir adds up to a valid path.
        string path = Path.Combine(ahFolder, curValue);
        if (Directory.Exists(path))
          return path;
      }

      return ahFolder;
    }

    private static string GetDialogPrompt(string propName)
    {
      // Only WebPagesFolder has its own prompt; every other property gets an empty description.
      if (propName.Equals("WebPagesFolder"))
        return resXml.EditorsChooseWebpagesTitle;
      return string.Empty;
    }

    private static string MakeRelativePath(string propName, string ahFolder, string selectedPath)
    {
      // A selection outside the home folder is rejected with an alert. For example, home C:\app
      // and selection C:\app\web\pages give web\pages, while D:\other gives null.
      if (ahFolder != null && FileUtils.IsChildFolder(ahFolder, selectedPath))
        return FileUtils.GetPathRelativeToParent(ahFolder, selectedPath);

      ShowInvalidRelativePathMessage(propName);
      return null;
    }
  }
}
