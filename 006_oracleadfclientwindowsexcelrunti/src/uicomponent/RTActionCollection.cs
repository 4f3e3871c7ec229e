/*
 * Runs a worksheet's configured sequence of actions and reports the outcome. The constructor turns
 * action-set metadata into RTAction steps, optional success and failure actions, and alert label
 * expressions. Bind binds all of these and caches the tables the steps touch. Invoke runs DoInvoke
 * through the application and the worksheet's InvokeUnprotected. DoInvoke clears earlier errors,
 * checks the tables and the row position, shows the status display, and runs each step with a
 * model sync while changes are pending. It then runs the success or failure action, marks errors
 * on grid rows or on the sheet, and shows the alert. PreDialog, PostDialog,
 * SetDetailProgressValue, NeedsSyncModel and DialogValuesMap let other code adjust the run's
 * display and state while it is in progress.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.expression;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.excel.runtime.uicomponent;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
    internal sealed class RTActionCollection : IBindable
    {
        private readonly List<RTAction> m_actions = new List<RTAction>();
        private DIWorksheet m_diSheet;
        private ActionSet m_mdActionSet;
        private RTAction m_successAction;
        private RTAction m_failureAction;
        private ActionSetStatusManager m_statusManager;
        private RTLabelExpression m_alertTitleExpression;
        private RTLabelExpression m_alertSuccessExpression;
        private RTLabelExpression m_alertFailureExpression;
        private RTLabelExpression m_alertOKButtonExpression;
        private object m_owner;
        private Hashtable m_dialogValuesMap;
        private bool m_needsSync;
        private RTTableComponent[] m_tables;
        private string m_contextLabel;

        public RTActionCollection(DIWorksheet diSheet, ActionSet mdActionSet, object owner)
        {
            m_diSheet = diSheet;
            m_mdActionSet = mdActionSet;
            m_owner = owner;

            // Without metadata the object stays empty: no steps, no status manager, no alert
            // expressions and no success or failure action are created.
            if (m_mdActionSet == null)
            {
                return;
            }

            // The status manager is created before the steps, and every run shows its progress and
            // closes it.
            m_statusManager = new ActionSetStatusManager(this, m_diSheet);

            // Steps are added in metadata order, and that order is the order in which DoInvoke
            // invokes them.
            InitializeActionsList();
            InitializeAlertExpressions();
            InitializeActionSetOptions();
        }

        public void Bind()
        {
            foreach (RTAction action in m_actions)
            {
                action.Bind();
            }

            m_statusManager.Bind();

            if (m_alertTitleExpression != null)
            {
                m_alertTitleExpression.Bind();
            }

            if (m_alertSuccessExpression != null)
            {
                m_alertSuccessExpression.Bind();
            }

            if (m_alertFailureExpression != null)
            {
                m_alertFailureExpression.Bind();
            }

            if (m_alertOKButtonExpression != null)
            {
                m_alertOKButtonExpression.Bind();
            }

            if (m_successAction != null)
            {
                m_successAction.Bind();
            }

            if (m_failureAction != null)
            {
                m_failureAction.Bind();
            }

            // The table list is cached after binding. CheckTableNamedRanges uses it on every run
            // and skips the check while it is null, which is the case before Bind or when no table
            // is involved.
            m_tables = GetTableComponents();
        }

        internal void Invoke()
        {
            // With no parent, no row positioning is done and failures are marked on the sheet
            // rather than on grid rows.
            Invoke((RTColumnCollection)null);
        }

        internal void Invoke(string contextLabel)
        {
            // The label is stored and keeps being used by later runs that do not set it, for the
            // status display, alert titles and error labels.
            ContextLabel = contextLabel;
            Invoke((RTColumnCollection)null);
        }

        internal void Invoke(RTColumnCollection parent)
        {
            ExcelApplication.Instance.Invoke(delegate
            {
                m_diSheet.InvokeUnprotected(() => DoInvoke(parent));
            }, AppInvokeFlags.None);
        }

        private void DoInvoke(RTColumnCollection parent)
        {
            // The current mode is saved so that the finally block can restore it after this run
            // switches to ReserveForValidation.
            BindingContainer.ExceptionModeType activeExceptionMode =
                m_diSheet.BindingContainer.ExceptionMode;
            try
            {
                Logger.CommonLogger.LogVerbose("entry: context={0} annotation={1}",
                    ContextLabel, m_mdActionSet.Annotation);

                m_diSheet.BindingContainer.ExceptionMode = BindingContainer.ExceptionModeType.ReserveForValidation;

                // When the only step is exempt, the sheet's existing errors are kept;
                // binding-container exceptions are still cleared just below.
                if (!IsExemptFromErrorProcessing())
                {
                    m_diSheet.ClearErrors();
                }
                m_diSheet.BindingContainer.ClearExceptions(BindingContainer.ClearErrorMode.BeforeDataEntrySync);

                // Both this check and the row positioning below can throw before any step runs;
                // the catch block then reports the error and marks it on the sheet.
                CheckTableNamedRanges();

                // Position on a row in a data grid table.
                PositionOnCurrentTableRow(parent);

                // Need to sync only if there were pending changes, or if we're invoking a
                // table/columns/rows action.
                m_needsSync = m_diSheet.BindingContainer.HasPendingChanges;

                // Show the dialog to indicate to the user that actions are being invoked.
                m_statusManager.DisplayStatus();

                // Invoke all actions, or until one of the following conditions:
                // 1) An action fails and AbortOnFailure is true
                // 2) An action is aborted
                bool succeeded = true;
                // AbortOnFailure is read once per run, and it applies to sync failures as well as
                // step failures.
                bool abort = AbortOnFailure;
                Logger.CommonLogger.LogVerbose("abortOnFailure={0}", abort);
                bool actionSetAborted = false;

                // Progress over all actions in the set.
                int totalActions = m_actions.Count;
                int stepsCompleted = 0;

                foreach (RTAction rtAction in m_actions)
                {
                    m_statusManager.InitDetailStatusForAction(rtAction);
                    // Exceptions are reserved before each step and merged back after it, so each
                    // step's errors are added to those collected earlier.
                    m_diSheet.BindingContainer.ReserveExceptions();

                    // This runs before the pending-sync check, so an override can still raise
                    // NeedsSyncModel through ActionSet and get a sync before its own Invoke.
                    rtAction.PreSyncModel();

                    // One of the actions NEEDS to have the model synced up first
                    if (m_needsSync)
                    {
                        // At most one sync runs per raised flag. When the sync reports exceptions
                        // and abort is off, succeeded becomes false but this step still runs.
                        m_diSheet.BindingContainer.SyncModel(true);
                        succeeded &= !m_diSheet.BindingContainer.HasExceptions;

                        m_needsSync = false;
                        if (!succeeded)
                        {
                            if (abort)
                            {
                                break;
                            }
                        }
                    }

                    Logger.CommonLogger.LogVerbose("invoking action {0}", rtAction);
                    RTAction.ActionResult result = rtAction.Invoke();
                    Logger.CommonLogger.LogVerbose("result={0}", result);

                    m_diSheet.BindingContainer.MergeReservedAndCurrentExceptions();

                    // Update the progress bar after each action is processed.
                    m_statusManager.SetMainProgressValue(++stepsCompleted, totalActions);

                    // An Aborted result ends the loop at once, and the return below then skips the
                    // final handling.
                    actionSetAborted = (result == RTAction.ActionResult.Aborted);
                    if (actionSetAborted)
                    {
                        break;
                    }

                    // For example, with results Succeeded, Failed, Succeeded and abort off, all
                    // three steps run and succeeded stays false from the second one on; with abort
                    // on, the third step never runs.
                    succeeded &= (result == RTAction.ActionResult.Succeeded);
                    if (!succeeded)
                    {
                        if (abort)
                        {
                            break;
                        }
                    }
                }

                // If a step raised the sync flag after the last sync, one more sync runs here, and
                // its exceptions also count as failure.
                if (m_needsSync)
                {
                    m_diSheet.BindingContainer.ReserveExceptions();
                    m_diSheet.BindingContainer.SyncModel(true);
                    succeeded &= !m_diSheet.BindingContainer.HasExceptions;
                    m_diSheet.BindingContainer.MergeReservedAndCurrentExceptions();
                    m_needsSync = false;
                }

                if (Logger.CommonLogger.IsVerbose && m_diSheet.BindingContainer.HasPendingChanges)
                {
                    Logger.CommonLogger.LogVerbose(
                        "pending client model changes after invoking actions");
                }

                // Returning inside the try still runs the finally block, which closes the status
                // display and restores the exception mode; no alert is shown and no errors are
                // marked.
                if (actionSetAborted)
                {
                    // if the action is aborting, there is no need to proceed with post-actions like success
                    // failure etc.. Return here.
                    return;
                }

                // The success and failure actions should not synchronize with the server.
                if (succeeded && m_successAction != null && m_actions.Count > 0)
                {
                    // The success action runs only when every step and sync succeeded and at least
                    // one step exists. Its result replaces succeeded, so if it fails, errors are
                    // marked and the failure alert is shown.
                    Logger.CommonLogger.LogVerbose("invoking SuccessAction");
                    m_diSheet.BindingContainer.ReserveExceptions();
                    succeeded = m_successAction.Invoke() == RTAction.ActionResult.Succeeded;
                    m_diSheet.BindingContainer.MergeReservedAndCurrentExceptions();
                    Logger.CommonLogger.LogVerbose("SuccessAction result=" + succeeded);
                }
                else if (!succeeded && m_failureAction != null)
                {
                    // The failure action runs whenever the run failed, including with an empty
                    // step list; its result is ignored, so the outcome stays failed.
                    Logger.CommonLogger.LogVerbose("invoking FailureAction");
                    m_diSheet.BindingContainer.ReserveExceptions();
                    // Ignore the result.
                    m_failureAction.Invoke();
                    m_diSheet.BindingContainer.MergeReservedAndCurrentExceptions();
                }

                if (!succeeded)
                {
                    // Errors go onto grid rows only when the run came from a column collection
                    // whose parent is an RTDataEntryGrid; every other case marks errors on the
                    // sheet.
                    if (parent != null && parent.Parent is RTDataEntryGrid)
                    {
                        var gridTable = (RTDataEntryGrid)parent.Parent;
                        gridTable.SetRowErrors(ConstructErrorLabel(),
                            m_diSheet.BindingContainer.GetSyncErrorMessages());
                    }
                    else
                    {
                        m_diSheet.SetErrors(ConstructErrorLabel(),
                            m_diSheet.BindingContainer.GetSyncErrorMessages());
                    }
                }

                // The status display is closed before the alert dialog is shown.
                m_statusManager.Close();

                ShowAlert(succeeded);
            }
            catch (Exception ex)
            {
                // On an exception, the status display is closed and the error is reported. Unless
                // the sheet was terminated, the existing errors are then replaced by one message
                // built from the unwound exception.
                m_statusManager.Close();
                MsgUtils.ReportError(ex);

                /*
                    If the spreadsheet is terminated as the result of some operation (such as 
                    cancelling a sheet level action), then it does not make sense to proceed 
                    further and do things like setting errors on the spreadsheet, etc.
                */
                if (!m_diSheet.IsTerminated)
                {
                    m_diSheet.ClearErrors();
                    string exMessage = Logger.UnwindException(ex, false);
                    var errors = new List<SyncErrorMessage> { new SyncErrorMessage(exMessage) };
                    m_diSheet.SetErrors(ConstructErrorLabel(), errors);
                }
            }
            finally
            {
                // It could happen that the exception is caught outside of the
                // try catch blocks above, for example, in the call hierarchy
                // made when a user clicks on a button or invokes a grid action.
                // We need to close it here, just to make sure, that the window
                // as well as timers do not hang around.
                m_statusManager.Close();

                // Exception clearing and mode restoring are skipped for a terminated sheet;
                // otherwise the mode saved at entry is put back.
                if (!m_diSheet.IsTerminated)
                {
                    m_diSheet.BindingContainer.ClearExceptions(BindingContainer.ClearErrorMode.BeforeDataEntrySync);
                    m_diSheet.BindingContainer.ExceptionMode = activeExceptionMode;
                }
            }

            Logger.CommonLogger.LogVerbose("exit");
        }

        internal void PreDialog()
        {
            // Closes the status display so a dialog can be shown without it.
            m_statusManager.Close();
        }

        internal void PostDialog(RTAction.ActionResult result)
        {
            // The display is not shown again when the run is about to stop anyway: an Aborted
            // result ends the loop, and so does a Failed result when AbortOnFailure is on.
            if (result == RTAction.ActionResult.Aborted)
            {
                return;
            }
            if (result == RTAction.ActionResult.Failed && AbortOnFailure)
            {
                return;
            }
            m_statusManager.DisplayStatus();
        }

        internal void SetDetailProgressValue(int stepsCompleted, int totalSteps)
        {
            // Passes progress within the current step straight to the status manager; the main
            // progress bar counts whole steps.
            m_statusManager.SetDetailProgressValue(stepsCompleted, totalSteps);
        }

        /// <summary>
        ///   Create a runtime label expression from a metadata label expression.
        /// </summary>
        /// <param name = "runtimeWorksheet">Worksheet the expression belongs to</param>
        /// <param name = "labelExpression">"Metadata" expression</param>
        /// <param name = "propertyName">Resource lookup name</param>
        /// <param name = "owner">Owning action for created expression</param>
        /// <returns>Runtime expression constructed from metadata source</returns>
        internal static RTLabelExpression GetRTLabelExpression(DIWorksheet runtimeWorksheet,
            LabelExpression labelExpression, string propertyName, object owner)
        {
            // A missing expression, or one with an empty value, gives null; ShowAlert then falls
            // back to the default resource text.
            if (labelExpression == null || String.IsNullOrEmpty(labelExpression.Value))
            {
                return null;
            }
            return new RTLabelExpression(runtimeWorksheet, owner, labelExpression)
            {
                PropertyName = propertyName
            };
        }

        public Hashtable DialogValuesMap
        {
            get
            {
                return m_dialogValuesMap;
            }
            set
            {
                m_dialogValuesMap = value;
            }
        }

        public object Owner
        {
            get
            {
                return m_owner;
            }
        }

        internal ActionSet ActionSet
        {
            get
            {
                return m_mdActionSet;
            }
        }

        internal IList<RTAction> Actions
        {
            get
            {
                return m_actions.AsReadOnly();
            }
        }

        /// <summary>
        ///   Context (table/grid or column) label used for action alerts and status windows.
        /// </summary>
        internal string ContextLabel
        {
            get
            {
                return m_contextLabel;
            }
            private set
            {
                // The stored value is the result of StripKeyTip, and that is what titles and error
                // labels show.
                m_contextLabel = DialogUtils.StripKeyTip(value);
            }
        }

        internal bool NeedsSyncModel
        {
            get
            {
                return m_needsSync;
            }
            set
            {
                m_needsSync = value;
            }
        }

        internal bool IsRowLevel
        {
            get
            {
                // This gives the same answer as RTAction.IsRowLevel: true only when the owner is a
                // clickable component owned by an RTColumn.
                return (OwnerColumn != null);
            }
        }

        internal bool ParentTableMatches(RTTableComponent table)
        {
            if (!IsRowLevel)
            {
                return false;
            }

            // The column's parent's parent is its table, and tables are compared by Id; an action
            // set that is not row-level never matches.
            RTTableComponent owningTable = OwnerColumn.Parent.Parent;
            return owningTable.Id.Equals(table.Id);
        }

        private bool AbortOnFailure
        {
            get
            {
                // This is false when the metadata has no action options.
                return (m_mdActionSet.ActionOptions != null && m_mdActionSet.ActionOptions.AbortOnFailure);
            }
        }

        private string ConstructErrorLabel()
        {
            string context =
                RTWorkbookContext.OverrideResources.GetString("MESSAGE_LABEL_FAILED_1");
            string contextName = ContextLabel;
            // Only null falls back to the default context name; an empty label is formatted as it
            // is.
            if (contextName == null)
            {
                contextName =
                    RTWorkbookContext.OverrideResources.GetString("MESSAGE_LABEL_DEFAULT_CONTEXT");
            }

            return StringHelper.SafeFormat(context, contextName);
        }

        private bool IsExemptFromErrorProcessing()
        {
            // Only a run of exactly one exempt step is exempt; any run with two or more steps
            // always clears errors.
            return m_actions != null && m_actions.Count == 1 && m_actions[0].IsExemptFromErrorProcessing();
        }

        private void ShowAlert(bool success)
        {
            // A missing or disabled alert shows nothing, whatever the outcome.
            if (m_mdActionSet.Alert == null || !m_mdActionSet.Alert.Enabled)
            {
                return;
            }

            string message;
            if (success)
            {
                message = (m_alertSuccessExpression != null) ? m_alertSuccessExpression.Value :
                                                                ActionSetResources.AlertSuccessPrompt;
            }
            else
            {
                message = (m_alertFailureExpression != null) ? m_alertFailureExpression.Value :
                                                                ActionSetResources.AlertFailurePrompt;
            }

            string title;
            // The title is chosen in this order: the configured expression, then a non-empty
            // context label, then the default resource title.
            if (m_alertTitleExpression != null)
            {
                title = m_alertTitleExpression.Value;
            }
            else if (!String.IsNullOrEmpty(ContextLabel))
            {
                title = ContextLabel;
            }
            else
            {
                title = ActionSetResources.ActionTitle;
            }

            string okButtonLabel = (m_alertOKButtonExpression != null) ?
                                   m_alertOKButtonExpression.Value : ActionSetResources.OkButtonLabel;

            // The using block disposes the dialog after it closes.
            using (var dialog = new ActionDialog(title, message, okButtonLabel, null))
            {
                dialog.ShowDialog(ParentWindow.GetInstance);
            }
        }

        /// <summary>
        ///   If invoking a table action, column action, or row action then determine
        ///   if we need to position on a current row in a table before invoking the action.
        /// </summary>
        /// <param name = "parent">Parent of the table action invocation (column or table/grid).</param>
        private void PositionOnCurrentTableRow(RTColumnCollection parent)
        {
            // A null parent means the run is not a table, column or row action, so no row is
            // positioned.
            if (parent == null)
            {
                return;
            }

            bool needsRowPosition = false;
            // It is enough for any single step to need server positioning; the scan stops at the
            // first one.
            if (m_actions != null && m_actions.Count > 0)
            {
                // If one of the actions needs positioning on a row, then do so.
                foreach (RTAction action in m_actions)
                {
                    if (action.NeedsServerRowPositioning)
                    {
                        needsRowPosition = true;
                        break;
                    }
                }
            }
            ExcelRange activeCell = ExcelApplication.Instance.GetActiveCell();

            RTTableComponent table = parent.Parent;
            int activeRow = activeCell.SheetRow;
            // The active cell must be on one of the table's data rows even when no step needs
            // positioning; otherwise the run fails before any step runs.
            if (!table.IsSheetRowInDataRows(activeRow))
            {
                throw new RTErrors.TableUnableToSetPositionException();
            }

            int rowOffset = table.GetRowOffsetFromSheetRow(activeRow);

            // Server positioning goes through SetRowOffsetUpdateModel, and a false result throws.
            // Without that need, only the table's local RowOffset is set.
            if (needsRowPosition)
            {
                // An action REQUIRES that the row on the server is positioned before finding
                // and/or inserting data
                if (!table.SetRowOffsetUpdateModel(rowOffset, true))
                {
                    // There are currently pending changes, and we cannot continue on
                    throw new RTErrors.TableUnableToSetPositionException();
                }
            }
            else
            {
                //do not need to update the server
                table.RowOffset = rowOffset;
            }
        }

        /// <summary>
        ///   If this is a row action involving column-level action
        ///   set, then return the owner column; otherwise, null.
        /// </summary>
        private RTColumn OwnerColumn
        {
            get
            {
                RTClickableComponent clickable = Owner as RTClickableComponent;
                // This is null unless the owner is a clickable component whose own owner is an
                // RTColumn.
                return (clickable == null) ? null : clickable.Owner as RTColumn;
            }
        }

        private void CheckTableNamedRanges()
        {
            if (m_tables == null)
            {
                return;
            }

            foreach (RTTableComponent table in m_tables)
            {
                // A table whose named range cannot be found fails the run, naming the table's Id,
                // before any step runs.
                if (table.GetNamedRangeArea() == null)
                {
                    throw new RTErrors.TableNamedRangeNotFoundException(table.Id);
                }
            }
        }

        private RTTableComponent[] GetTableComponents()
        {
            // Tables are keyed by Id so that each appears once; for example, a column's table plus
            // two component steps on that same table give one entry.
            var map = new Dictionary<string, RTTableComponent>();

            // If invoking from a column actions container, include the column's
            // table in the mapping, since it is involved in the actions via its column.
            RTColumn ownerColumn = OwnerColumn;
            if (ownerColumn != null)
            {
                // The column's table is added first, so it takes that Id even if no step names it.
                RTTableComponent table = ownerColumn.Parent.Parent;
                map.Add(table.Id, table);
            }

            foreach (RTAction action in Actions)
            {
                RTComponentAction ca = action as RTComponentAction;
                if (ca == null)
                {
                    continue;
                }

                var table = ca.Component as RTTableComponent;
                if ((table != null) && !map.ContainsKey(table.Id))
                {
                    map.Add(table.Id, table);
                }
            }

            int tableCount = map.Count;
            // An empty result becomes null, which makes CheckTableNamedRanges skip the check.
            if (tableCount == 0)
            {
                return null;
            }
            var tables = new RTTableComponent[tableCount];
            map.Values.CopyTo(tables, 0);
            return tables;
        }

        private void InitializeActionSetOptions()
        {
            if (m_mdActionSet.ActionOptions != null)
            {
                // A success or failure action is created only when its ID object exists and its ID
                // is not empty; these are built without a parent collection.
                m_successAction = (m_mdActionSet.ActionOptions.SuccessActionID != null &&
                                   !String.IsNullOrEmpty(m_mdActionSet.ActionOptions.SuccessActionID.ID))
                                      ? new RTADFmAction(m_diSheet, m_mdActionSet.ActionOptions.SuccessActionID)
                                      : null;
                m_failureAction = (m_mdActionSet.ActionOptions.FailureActionID != null &&
                                   !String.IsNullOrEmpty(m_mdActionSet.ActionOptions.FailureActionID.ID))
                                      ? new RTADFmAction(m_diSheet, m_mdActionSet.ActionOptions.FailureActionID)
                                      : null;
            }
        }

        private void InitializeAlertExpressions()
        {
            // Alert expressions are built only for an enabled alert; otherwise they stay null, and
            // ShowAlert returns early anyway.
            if (m_mdActionSet.Alert != null && m_mdActionSet.Alert.Enabled)
            {
                m_alertTitleExpression = GetRTLabelExpression(m_mdActionSet.Alert.Title,
                    "Actions.Alert.Title");
                m_alertSuccessExpression = GetRTLabelExpression(m_mdActionSet.Alert.SuccessMessage,
                    "Actions.Alert.SuccessMessage");
                m_alertFailureExpression = GetRTLabelExpression(m_mdActionSet.Alert.FailureMessage,
                    "Actions.Alert.FailureMessage");
                m_alertOKButtonExpression = GetRTLabelExpression(m_mdActionSet.Alert.OKButtonLabel,
                    "Actions.Alert.OKButtonLabel");
            }
        }

        private RTLabelExpression GetRTLabelExpression(LabelExpression labelExpression, string propertyName)
        {
            return GetRTLabelExpression(m_diSheet, labelExpression, propertyName, this);
        }

        private void InitializeActionsList()
        {
            if (m_mdActionSet.Actions != null)
            {
                foreach (oracle.adf.client.windows.excel.common.compdef.Action action in m_mdActionSet.Actions)
                {
                    if (action is ADFmAction)
                    {
                        ADFmAction adfmAction = (ADFmAction)action;
                        // ADFm actions without an ActionID are skipped silently.
                        if (adfmAction.ActionID != null)
                        {
                            m_actions.Add(new RTADFmAction(m_diSheet, adfmAction, this));
                        }
                    }
                    else if (action is ComponentAction)
                    {
                        ComponentAction componentAction = (ComponentAction)action;
                        // Component actions need both a component id and a method; otherwise they
                        // are skipped silently.
                        if (!String.IsNullOrEmpty(componentAction.ComponentID) &&
                            !String.IsNullOrEmpty(componentAction.Method))
                        {
                            m_actions.Add(new RTComponentAction(m_diSheet, componentAction, this));
                        }
                    }
                    else if (action is WorksheetMethod)
                    {
                        m_actions.Add(new RTWorksheetMethod(m_diSheet,
                            (action as WorksheetMethod), this));
                    }
                    else if (action is Confirmation)
                    {
                        m_actions.Add(new RTConfirmationAction(m_diSheet,
                            (action as Confirmation), this));
                    }
                    else if (action is Dialog)
                    {
                        m_actions.Add(new RTDialogAction(m_diSheet,
                            (action as Dialog), this));
                    }
                    else
                    {
                        // Any other metadata action type makes the constructor throw, so no
                        // collection is created for such an action set.
                        throw new ArgumentOutOfRangeException(
                            "action.GetType ()", action.GetType(), String.Empty);
                    }
                }
            }
        }
    }
}
