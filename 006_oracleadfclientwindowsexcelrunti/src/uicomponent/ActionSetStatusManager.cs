/*
 * Drives the progress dialog shown while an action set runs. The constructor resolves title and
 * message label expressions from the action set's status definition, Bind binds them, and
 * DisplayStatus creates a ProgressDisplayManager once with the resolved texts and a display mode.
 * The progress setters, InitDetailStatusForAction and Close do nothing until that dialog exists,
 * because Visible just checks whether the manager is set. Close releases the manager so a later
 * DisplayStatus can show a new dialog.
 */
using System;
using System.Windows.Forms;
using oracle.adf.client.windows.common_internal;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.excel.runtime.expression;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
  /// <summary>
  /// Helper class for displaying Action Set status.
  /// </summary>
  internal sealed class ActionSetStatusManager
  {
    /// <summary>
    /// Stays null when the status definition is missing or disabled, and then the default resource
    /// text is used.
    /// </summary>
    private RTLabelExpression m_mainMessageExpression = null;
    private RTLabelExpression m_titleExpression = null;
    private RTActionCollection m_actionSet;
    private ProgressDisplayManager m_progressDisplayManager = null;
    /// <summary>
    /// Keeps the detail message last set while the dialog was showing, so a dialog opened again
    /// after Close starts with that message.
    /// </summary>
    private string m_detailMessage = null;
    /// <summary>
    /// The progress setters pause only when this flag is set, slowing updates so they can be
    /// watched.
    /// </summary>
    private bool m_slowMotion = false;

    /// <summary>
    /// ActionSetStatusManager constructor
    /// </summary>
    /// <param name="actionSet">the RT Action Collection</param>
    internal ActionSetStatusManager(RTActionCollection actionSet, 
      DIWorksheet runtimeWorksheet)
    {
      m_actionSet = actionSet;
      InitializeExpressions(runtimeWorksheet);
    }

    internal void Bind()
    {
      // Each expression is bound only if it was created, so a disabled status definition makes
      // this a no-op.
      if (m_mainMessageExpression != null)
      {
        m_mainMessageExpression.Bind();
      }

      if (m_titleExpression != null)
      {
        m_titleExpression.Bind();
      }
    }

    /// <summary>
    /// DisplayStatus
    /// </summary>
    internal void DisplayStatus()
    {
      // Returns without a second dialog if one is already showing, so repeated calls are harmless.
      if (StatusDef == null || !StatusDef.Enabled || m_progressDisplayManager != null)
      {
          //status display disabled or already displayed
          return;
      }

      // The title comes from the title expression first, then from a non-empty context label, and
      // otherwise from the default action title resource.
      string title;
      if (m_titleExpression != null)
      {
          title = m_titleExpression.Value;
      }
      else if(!String.IsNullOrEmpty(m_actionSet.ContextLabel))
      {
          title = m_actionSet.ContextLabel;
      }
      else
      {
          title = ActionSetResources.ActionTitle;
      }
      string mainMessage = (m_mainMessageExpression == null)
        ? StatusResources.MainMessage : m_mainMessageExpression.Value;

      m_progressDisplayManager = new ProgressDisplayManager();
      m_progressDisplayManager.Title = title;
      m_progressDisplayManager.MainMessage = mainMessage;
      m_progressDisplayManager.DetailMessage = m_detailMessage;
      m_progressDisplayManager.Mode = ConvertStatusModeToProgressMode();
      m_progressDisplayManager.DisplayDialog();
    }

    /// <summary>
    /// SetMainProgressValue
    /// </summary>
    /// <param name="numberActionsCompleted"></param>
    /// <param name="totalActionCount"></param>
    internal void SetMainProgressValue(int numberActionsCompleted, int totalActionCount)
    {
      if (!Visible)
      {
        return;
      }

      // The pause comes before the main bar moves, while the detail update below pauses after
      // moving.
      if (m_slowMotion)
      {
        System.Threading.Thread.Sleep(1500);
      }

      m_progressDisplayManager.SetMainProgressValue(numberActionsCompleted, totalActionCount);
    }

    /// <summary>
    /// SetDetailProgressValue
    /// </summary>
    /// <param name="stepsCompleted"></param>
    /// <param name="totalSteps"></param>
    internal void SetDetailProgressValue(int stepsCompleted, int totalSteps)
    {
      if (!Visible)
      {
        return;
      }

      m_progressDisplayManager.SetDetailProgressValue(stepsCompleted, totalSteps);

      if (m_slowMotion)
      {
        System.Threading.Thread.Sleep(100);
      }
    }

    /// <summary>
    /// InitDetailStatusForAction
    /// </summary>
    /// <param name="rtAction"></param>
    internal void InitDetailStatusForAction(RTAction rtAction)
    {
      // Values sent before DisplayStatus, or after Close, are dropped rather than buffered.
      if (!Visible)
      {
        return;
      }

      m_detailMessage = rtAction.DetailStatusMessage;
      m_progressDisplayManager.DetailMessage = m_detailMessage;
      // Each new action starts with the detail bar in unknown mode, because its step count is not
      // known yet.
      m_progressDisplayManager.SetDetailProgressUnknownMode(true);
    }

    /// <summary>
    /// Close dialog
    /// </summary>
    internal void Close()
    {
      if (!Visible)
      {
        return;
      }

      // hide the progress bar
      m_progressDisplayManager.CloseDialog();
      // Clearing the manager makes Visible false, so later progress calls are ignored and
      // DisplayStatus can open a new dialog.
      m_progressDisplayManager = null;
    }

    private void InitializeExpressions(DIWorksheet runtimeWorksheet)
    {
      if (StatusDef != null && StatusDef.Enabled)
      {
        m_mainMessageExpression = GetRTLabelExpression(
          runtimeWorksheet, StatusDef.Message, "Actions.Status.Message");
        m_titleExpression = GetRTLabelExpression(
          runtimeWorksheet, StatusDef.Title, "Actions.Status.Title");
      }
    }

    private RTLabelExpression GetRTLabelExpression(
      DIWorksheet runtimeWorksheet, LabelExpression labelExpression, string propertyName)
    {
      // The lookup is delegated to RTActionCollection, passing this set and the property name used
      // to identify the label.
      return RTActionCollection.GetRTLabelExpression(
        runtimeWorksheet, labelExpression, propertyName, m_actionSet);
    }

    private ActionSetStatusGroup StatusDef
    {
      // Read through on every access, so a change to the action set's status definition is seen at
      // once.
      get { return m_actionSet.ActionSet.Status; }
    }
    
    private bool Visible
    {
      get { return (m_progressDisplayManager != null); }
    }

    /// <summary>
    /// ConvertStatusModeToProgressMode
    /// </summary>
    /// <returns>ProgressDisplayMode enumeration</returns>
    private ProgressDisplayMode ConvertStatusModeToProgressMode()
    {
      switch (StatusDef.Mode)
      {
        // Automatic is the only mode resolved from the actions themselves; every other mode maps
        // one to one.
        case ActionSetStatusMode.Automatic:
          return CalculateProgressMode();

        case ActionSetStatusMode.BothBarsAlways:
          return ProgressDisplayMode.TwoBars;

        case ActionSetStatusMode.DetailBarOnly:
          return ProgressDisplayMode.DetailOnly;

        case ActionSetStatusMode.MainBarOnly:
          return ProgressDisplayMode.MainOnly;

        case ActionSetStatusMode.MainMessageOnly:
          return ProgressDisplayMode.MessageOnly;

        default:
          // A status mode added to the enum without a case here fails when the dialog opens rather
          // than showing a wrong mode.
          throw new NotImplementedException(
            "Unexpected ActionSetStatusMode: " + StatusDef.Mode);
      }
    }

    /// <summary>
    /// Determine the appropriate ProgressDisplayMode based on the actions in m_actionSet.
    /// </summary>
    /// <returns>the ProgressDisplayMode</returns>
    private ProgressDisplayMode CalculateProgressMode()
    {
      // If there are just 1 or 2 actions then always use the message-only mode. One proceeds so fast that
      // it doesn't have a chance to show up as incremental; two, well, it also proceeds far too
      // quickly for anyone to to keep track, so might as well use the spinner for this too.
      // Regardless, doesn't matter to real world actions.
      if (m_actionSet.Actions.Count < 3)
        return ProgressDisplayMode.MessageOnly;

      // If just one action supports incremental progress (e.g. DownloadAction) then use that.
      foreach (RTAction action in m_actionSet.Actions)
      {
        // The first supporting action decides: in a set of five actions where only the fourth
        // supports incremental progress, both bars are shown.
        if (action.SupportsIncrementalProgress)
          return ProgressDisplayMode.TwoBars;
      }

      // if no action supports incremental progress (e.g. UploadAction), then show just the main progress bar
      return ProgressDisplayMode.MainOnly;
    }
  }
}
