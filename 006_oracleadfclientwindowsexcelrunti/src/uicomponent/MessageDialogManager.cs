/*
 * Shows a single message dialog for an action set's worksheet and logs when it opens and closes.
 * ShowMessage validates its input, ignores a request that matches the dialog already open, and
 * otherwise closes that dialog, stores the new title, message and icon, and calls DisplayDialog.
 * CreateDialog builds the form from those stored fields. The status display is hidden while the
 * dialog is shown on the active runtime worksheet and restored when it closes.
 */
using System;
using System.Windows.Forms;
using oracle.adf.client.windows.common_internal;
using oracle.adf.client.windows.excel.om.api;
using log = oracle.adf.client.windows.common.logging.Logger;


namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
  /// <summary>
  /// Manages runtime message dialogs
  /// </summary>
  internal sealed class MessageDialogManager : ModalDialogManager
  {
    protected override void OnDialogDisplayed()
    {
      log.CommonLogger.LogInfo("Message dialog displayed - title: {0}, message {1}", new object[] {Title, Message});

      if (ExcelApplication.Instance.ActiveSheet == RuntimeWorksheet.Worksheet)
        ActionSet.StatusManager.HideStatus();
    }

    public MessageDialogManager(RTActionCollection actionSet)
    {
      ActionSet = actionSet;
    }

    public void ShowMessage(string title, string message, MessageBoxIcon icon)
    {
      // Empty strings are rejected as well as null, and both throw ArgumentNullException.
      if (string.IsNullOrEmpty(title))
      {
        throw new ArgumentNullException(nameof(title));
      }

      if (string.IsNullOrEmpty(message))
      {
        throw new ArgumentNullException(nameof(message));
      }

      // An open dialog with the same title, message and icon is kept. Any difference closes it, so
      // the new message replaces it.
      if (IsDialogClosed == false)
      {
        //dialog is currently open.  if this message is for the same dialog, do nothing.        
        if (string.Equals(title, Title) && string.Equals(message, Message) && icon.Equals(Icon))
          return;
        
        CloseDialog();
      }

      // CreateDialog reads these fields, so they are set before DisplayDialog.
      Title = title;

      Message = message;

      Icon = icon;

      DisplayDialog();
    }

    protected override Form CreateDialog()
    {
      return new oracle.adf.client.windows.common.ui.MessageDialog(Title, Message, null, Icon);
    }

    protected override void OnDialogClosed()
    {
      log.CommonLogger.LogInfo("Message dialog closed");

      //the message dialog has been closed
      Title = null;
      Message = null;
      Icon = MessageBoxIcon.None;

      // Status is shown again only while the controller thread is still running and the runtime
      // worksheet is active.
      if (RuntimeWorksheet.Controller.IsThreadRunning && ExcelApplication.Instance.ActiveSheet == RuntimeWorksheet.Worksheet)
        ActionSet.StatusManager.ShowStatus();      
    }

    private string Title;
    private string Message;
    private MessageBoxIcon Icon;

    private RTActionCollection ActionSet;
    private oracle.adf.client.windows.excel.runtime.worksheet.RuntimeWorksheet RuntimeWorksheet { get { return ActionSet.RuntimeWorksheet; } }

  }
}
