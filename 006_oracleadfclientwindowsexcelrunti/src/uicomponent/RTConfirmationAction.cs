/*
 * Shows a confirmation prompt as one step of an action set and aborts the set when the user does
 * not confirm. The constructor turns each configured confirmation text into a label expression,
 * Bind binds those that exist, and ShowConfirm reads their values at invoke time. Any text left
 * unset falls back to a built-in resource string. Invoke brackets the prompt with the action set's
 * PreDialog and PostDialog calls.
 */
using System.Windows.Forms;
using oracle.adf.client.windows.excel.runtime.expression;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.common.ui;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
    internal sealed class RTConfirmationAction : oracle.adf.client.windows.excel.runtime.uicomponent.RTAction
    {
        /// <summary>
        /// Each expression stays null when no confirmation metadata is given; every reader checks
        /// for null and falls back to a default.
        /// </summary>
        private RTLabelExpression m_confirmTitleExpression = null;
        private RTLabelExpression m_confirmPromptExpression = null;
        private RTLabelExpression m_confirmOKButtonExpression = null;
        private RTLabelExpression m_confirmCancelButtonExpression = null;


        internal RTConfirmationAction(DIWorksheet diSheet,
                                      Confirmation confirmation, RTActionCollection parent)
            : base(diSheet, confirmation, parent)
        {
            if (confirmation != null)
            {
                m_confirmTitleExpression = GetRTLabelExpression(confirmation.Title, "Actions.Confirmation.Title");
                m_confirmPromptExpression = GetRTLabelExpression(confirmation.Prompt, "Actions.Confirmation.Prompt");
                m_confirmOKButtonExpression = GetRTLabelExpression(confirmation.OKButtonLabel, "Actions.Confirmation.OKButtonLabel");
                m_confirmCancelButtonExpression = GetRTLabelExpression(confirmation.CancelButtonLabel, "Actions.Confirmation.CancelButtonLabel");
            }
        }

        /// <summary>
        /// Delegates to the collection's shared factory, passing this action as owner and the
        /// property name that identifies the text.
        /// </summary>
        private RTLabelExpression GetRTLabelExpression(LabelExpression labelExpression, string propertyName)
        {
            return RTActionCollection.GetRTLabelExpression(m_diSheet, labelExpression, propertyName, this);
        }

        /// <summary>
        /// PostDialog is always called with the outcome, Succeeded when confirmed or Aborted when
        /// cancelled, so the action set sees the result after every prompt.
        /// </summary>
        public override ActionResult Invoke()
        {
            ActionResult actionResult = ActionResult.Succeeded;

            ActionSet.PreDialog();

            if (!ShowConfirm())
            {
                Logger.CommonLogger.LogVerbose("confirm cancelled");
                actionResult = ActionResult.Aborted;
            }

            ActionSet.PostDialog(actionResult);

            return actionResult;
        }

        public override void Bind()
        {
            if (m_confirmTitleExpression != null)
                m_confirmTitleExpression.Bind();
            if (m_confirmPromptExpression != null)
                m_confirmPromptExpression.Bind();
            if (m_confirmOKButtonExpression != null)
                m_confirmOKButtonExpression.Bind();
            if (m_confirmCancelButtonExpression != null)
                m_confirmCancelButtonExpression.Bind();
        }

        /// <summary>
        /// Uses the confirmation title's current value, or the literal text Confirm when no title
        /// is configured.
        /// </summary>
        public override string ToString()
        {
            if (m_confirmTitleExpression != null)
                return m_confirmTitleExpression.Value;
            else
                return "Confirm";
        }

        /// <summary>
        /// The title falls back from the configured title to the action set's context label, then
        /// to a resource string; the other three texts fall back straight to resources. The dialog
        /// is modal over the add-in's parent window, and only an OK result counts as confirmation;
        /// any other result returns false.
        /// </summary>
        private bool ShowConfirm()
        {
            string title;
            if (m_confirmTitleExpression != null)
                title = m_confirmTitleExpression.Value;
            else if (!string.IsNullOrEmpty(ActionSet.ContextLabel))
                title =  ActionSet.ContextLabel;
            else
                title = ActionSetResources.ActionTitle;

            string prompt = m_confirmPromptExpression != null
                                ? m_confirmPromptExpression.Value
                                : ActionSetResources.ConfirmPrompt;
            string okLabel = m_confirmOKButtonExpression != null
                                ? m_confirmOKButtonExpression.Value
                                : ActionSetResources.OkButtonLabel;
            string cancelLabel = m_confirmCancelButtonExpression != null
                                     ? m_confirmCancelButtonExpression.Value
                                     : ActionSetResources.CancelButtonLabel;

            using (ActionDialog dialog = new ActionDialog(title, prompt, okLabel, cancelLabel))
            {
                DialogResult result = dialog.ShowDialog(ParentWindow.GetInstance);
                return (result == DialogResult.OK);
            }
        }

        /// <summary>
        /// Returns true, so this action is exempt from the action set's error processing.
        /// </summary>
        internal override bool IsExemptFromErrorProcessing()
        {
            return true;
        }


        ///<summary>
        /// See base.
        ///</summary>
        internal override bool NeedsServerRowPositioning
        {
            // A confirmation prompt does not need the server row positioned before it runs.
            get { return false; }
        }

    }
}
