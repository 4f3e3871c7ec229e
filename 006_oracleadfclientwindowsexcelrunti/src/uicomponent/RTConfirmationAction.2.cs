/*
 * Shows a modal OK/Cancel dialog and lets the action set continue only when the user picks OK.
 * Each of the four texts comes from an optional label expression built in the constructor and
 * bound in Bind. A missing title falls back to the action set's context label and then a resource
 * string, and the other texts fall back to resource strings. Invoke brackets the dialog with the
 * action set's PreDialog and PostDialog calls. The action is exempt from error processing, is
 * never a server action, and neither needs server row positioning nor changes the row model.
 */
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.runtime.expression;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.excel.runtime.worksheet;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
  /// <summary>
  /// Represents a runtime <code>Confirmation</code> instance.
  /// </summary>
  internal sealed class RTConfirmationAction : RTAction
  {
    /// <summary>
    /// All four stay null when the constructor receives a null confirmation. Every use checks for
    /// null and falls back to a default.
    /// </summary>
    private RTLabelExpression m_confirmTitleExpression;
    private RTLabelExpression m_confirmPromptExpression;
    private RTLabelExpression m_confirmOKButtonExpression;
    private RTLabelExpression m_confirmCancelButtonExpression;

    /// <summary>
    /// Creates a new <code>RTConfirmationAction</code>.
    /// </summary>
    /// <param name="runtimeWorksheet">runtime worksheet of this action set instance</param>
    /// <param name="confirmation">metadata <code>Confirmation</code> instance</param>
    /// <param name="parent">runtime action collection instance</param>
    internal RTConfirmationAction(RuntimeWorksheet runtimeWorksheet,
                                  Confirmation confirmation,
                                  RTActionCollection parent)
      : base(runtimeWorksheet,confirmation,parent)
    {
      if (confirmation!=null)
      {
        m_confirmTitleExpression = CreateRTLabelExpression(confirmation.Title,"Confirmation.Title");
        m_confirmPromptExpression = CreateRTLabelExpression(confirmation.Prompt,"Confirmation.Prompt");
        m_confirmOKButtonExpression = CreateRTLabelExpression(confirmation.OKButtonLabel,"Confirmation.OKButtonLabel");
        m_confirmCancelButtonExpression = CreateRTLabelExpression(confirmation.CancelButtonLabel,"Confirmation.CancelButtonLabel");        
      }
    }

    /// <summary>
    /// Invokes this runtime confirmation action instance.
    /// </summary>
    /// <returns>the action result</returns>
    public override RTAction.ActionResult Invoke()
    {
      RTAction.ActionResult retVal = RTAction.ActionResult.Succeeded;
      // If PreDialog returns false, the action aborts without showing the dialog, and PostDialog
      // is not called on this path.
      if (!ActionSet.PreDialog())
      {
        Logger.CommonLogger.LogVerbose("user canceled before invoking confirmation action");
        return RTAction.ActionResult.Aborted;
      }
      // Cancelling turns the result into Aborted, but PostDialog still runs and receives that
      // result.
      if (!ShowConfirm())
      {
        Logger.CommonLogger.LogVerbose("confirm cancelled");
        retVal = RTAction.ActionResult.Aborted;
      }
      ActionSet.PostDialog(retVal);
      return retVal;
    }

    /// <summary>
    /// Binds this runtime action instance.
    /// </summary>
    public override void Bind()
    {
      if (m_confirmTitleExpression!=null) 
      {
        m_confirmTitleExpression.Bind();
      }
      if (m_confirmPromptExpression!=null)
      {
        m_confirmPromptExpression.Bind();
      }
      if (m_confirmOKButtonExpression!=null)
      {
        m_confirmOKButtonExpression.Bind();
      }
      if (m_confirmCancelButtonExpression!=null)
      {
        m_confirmCancelButtonExpression.Bind();
      }
    }

    /// <summary>
    /// Traces the activity of this action.
    /// </summary>
    /// <returns>trace string</returns>
    public override string ToString()
    {
      // The trace shows the evaluated title when a title expression exists, and "Confirm"
      // otherwise.
      if (m_confirmTitleExpression!=null)
      {
        return m_confirmTitleExpression.Value;
      }
      return "Confirm";
    }

    /// <summary>
    /// Displays a <code>ConfirmationDialog</code>.
    /// </summary>
    /// <returns>true if the confirm dialog is displayed; false otherwise</returns>
    private bool ShowConfirm()
    {
      // Title precedence: the title expression, then a non-empty context label of the action set,
      // then the generic resource title.
      string title;
      if (m_confirmTitleExpression != null)
      {
        title = m_confirmTitleExpression.Value;
      }
      else if (!string.IsNullOrEmpty(ActionSet.ContextLabel))
      {
        title = ActionSet.ContextLabel;
      }
      else
      {
        title = ActionSetResources.ActionTitle;
      }

      // Prompt and button labels have no context fallback and go straight to resource strings.
      string prompt = m_confirmPromptExpression != null ? m_confirmPromptExpression.Value : ActionSetResources.ConfirmPrompt;
      string okString = m_confirmOKButtonExpression != null ? m_confirmOKButtonExpression.Value : ActionSetResources.OkButtonLabel;
      string cancelString = m_confirmCancelButtonExpression != null ? m_confirmCancelButtonExpression.Value : ActionSetResources.CancelButtonLabel;

      // The using block disposes the dialog once ShowDialog returns.
      using (ActionDialog ad = new ActionDialog(title,prompt,okString,cancelString))
      {
        // Only DialogResult.OK counts as confirmation. Any other way of closing the dialog returns
        // false.
        return ad.ShowDialog(oracle.adf.client.windows.common.ui.ParentWindow.GetInstance) == System.Windows.Forms.DialogResult.OK;
      }        
    }

    /// <summary>
    /// A confirmation always skips error processing, whatever its result.
    /// </summary>
    internal override bool IsExemptFromErrorProcessing()
    {
      //confirm should not attempt to process errors
      return true;
    }

    internal override bool NeedsServerRowPositioning => false;

    internal override bool ChangesRowModel => false;

    public override bool IsServerAction => false;
  }
}
