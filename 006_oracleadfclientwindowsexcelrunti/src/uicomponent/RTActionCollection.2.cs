/*
 * Runs a configured list of actions as one action set against a runtime worksheet and reports the
 * combined result. Binding comes first (Bind), then Invoke picks a blocking run under the wait
 * pointer or a non-blocking run on a background thread; both paths go through PrepareToExecute,
 * DoInvoke and ActionSetDone. The binding container is switched to reserved exception mode for the
 * run: each action's exceptions are reserved and merged, and the saved mode is restored
 * afterwards. When the set is owned by a table column, the nested row-level helper positions on
 * the target row and can wrap the run in a savepoint that is restored afterwards. During a
 * non-blocking run the set registers itself as the controller's running action set, so other
 * server-bound sets are refused and workbook save or close is cancelled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.eventloop;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.datamanager.res;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.commands;
using oracle.adf.client.windows.excel.runtime.expression;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.excel.runtime.res.RTErrors;
using oracle.adf.client.windows.excel.runtime.worksheet;
using Action = oracle.adf.client.windows.excel.common.compdef.Action;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
    /// <summary>
    /// Runtime form of an action set, built from the ActionSet metadata, holding the per-run state
    /// that the invoke path and the dialog, status and error helpers share.
    /// </summary>
    internal sealed class RTActionCollection : IBindable
    {
        /// <summary>
        /// Runtime actions in metadata order; metadata entries without the required ids are left
        /// out, so this count can be lower than the metadata count.
        /// </summary>
        private List<RTAction> m_actions = new List<RTAction>();
        /// <summary>
        /// Created on first use by RowLevelHelper; holds the owning table only when the set belongs
        /// to a table column.
        /// </summary>
        private RowLevelActionSetHelper m_rowLevelHelper;
        private RuntimeWorksheet m_runtimeWorksheet;
        private ActionSet m_mdActionSet;

        private RTAction m_successAction;
        private RTAction m_failureAction;
        private RTLabelExpression m_failureMessageExpression;
        private RTLabelExpression m_alertTitleExpression;
        private RTLabelExpression m_alertSuccessExpression;
        private RTLabelExpression m_alertFailureExpression;
        private RTLabelExpression m_alertOKButtonExpression;
        /// <summary>
        /// Passed as the owner of the label expressions created here and used by RowLevelHelper to
        /// find a parent column.
        /// </summary>
        private object m_owner;
        private Hashtable m_dialogValuesMap;
        /// <summary>
        /// True when the binding container has pending changes that must be synced before the next
        /// action; set in PrepareToExecute from HasPendingChanges and cleared after each sync.
        /// </summary>
        private bool m_needsSync;
        /// <summary>
        /// Tables touched by this set, collected in Bind; null when there are none, which the
        /// prepare and cleanup loops treat as nothing to do.
        /// </summary>
        private RTBaseTable[] m_baseTables;
        /// <summary>
        /// First table cell to report an error in this run; later calls to SetTableRowError keep it
        /// unchanged.
        /// </summary>
        private ExcelRange TableRowErrorCell;
        /// <summary>
        /// Result of the last run; Invoke sets it true and a failed run or an exception handler
        /// sets it false.
        /// </summary>
        private bool Success;
        /// <summary>
        /// Exception mode the binding container had before the run, saved in Invoke and restored in
        /// CleanupAfterExecute.
        /// </summary>
        private BindingContainer.ExceptionModeType m_bcErrorMode;
        /// <summary>
        /// True when at least one runtime action is a server action; only such sets can run
        /// non-blocking or be blocked by a running set.
        /// </summary>
        private bool HasServerActions;
        private MessageDialogManager MessageDialogManager;
        private string m_contextLabel;

        /// <summary>
        /// With a null metadata action set the constructor returns early, so the set has no
        /// actions, no status manager and no message dialog manager.
        /// </summary>
        public RTActionCollection(RuntimeWorksheet runtimeWorksheet, ActionSet mdActionSet, object owner)
        {
            m_runtimeWorksheet = runtimeWorksheet;
            m_mdActionSet = mdActionSet;
            m_owner = owner;
            if (m_mdActionSet == null)
            {
                return;
            }

            // The status and message managers are created before the action list, since the
            // runtime actions receive this collection as their owner.
            this.StatusManager = new ActionSetStatusManager(this, m_runtimeWorksheet);
            this.MessageDialogManager = new MessageDialogManager(this);
            this.InitializeActionsList();
            this.InitializeAlertExpressions();
            this.InitializeActionSetExpressions();
            this.InitializeActionSetOptions();
        }

        /// <summary>
        /// Row-level only when the owner is an actionable subcomponent whose own owner is a column;
        /// that column's base table becomes the parent table, else the helper is created with null
        /// and is not row-level.
        /// </summary>
        private RowLevelActionSetHelper RowLevelHelper
        {
            get
            {
                if (m_rowLevelHelper == null)
                {
                    var period = null as RTBaseTable;
                    if (Owner is RTActionableSubcomponent rtActionableSubcomponent && rtActionableSubcomponent.Owner is RTColumn current)
                    {
                        period = current.BaseTable;
                    }

                    m_rowLevelHelper = new RowLevelActionSetHelper(this, period);
                }

                return m_rowLevelHelper;
            }
        }

        internal bool ParentTableMatches(RTBaseTable baseTable)
        {
            return RowLevelHelper.ParentTableMatches(baseTable);
        }

        internal bool NeedsRowModelMgmt => RowLevelHelper.NeedsRowModelMgmt;

        internal bool ShouldForceRowModelMgmt { get; set; }

        /// <summary>
        /// Binds each action first, then the status manager, then the expressions and terminal
        /// actions; nulls are skipped by BindObject.
        /// </summary>
        public void Bind()
        {
            foreach (var rtAction in m_actions)
            {
                rtAction.Bind();
            }

            this.StatusManager.Bind();

            // bind after actions since these can be used in Confirmation, etc.
            this.BindObject(m_failureMessageExpression);
            this.BindObject(m_alertTitleExpression);
            this.BindObject(m_alertSuccessExpression);
            this.BindObject(m_alertFailureExpression);
            this.BindObject(m_alertOKButtonExpression);
            this.BindObject(m_successAction);
            this.BindObject(m_failureAction);
            // Collected after binding so that component actions can report their bound components.
            m_baseTables = this.GetTableComponents();
        }

        /// <summary>
        /// Sets the label and runs with no target cell; Invoke then leaves the label alone because
        /// it receives null for it.
        /// </summary>
        internal void Invoke(string contextLabel)
        {
            this.ContextLabel = contextLabel;
            this.Invoke(null, null);
        }

        /// <summary>
        /// A null contextLabel keeps the label from an earlier call, so the busy warning and alert
        /// title can still use it.
        /// </summary>
        internal void Invoke(ExcelRange targetCell = null, string contextLabel = null)
        {
            if (contextLabel != null)
                this.ContextLabel = contextLabel;

            // Refuses to start while another non-blocking set is running, after showing a busy
            // warning.
            if (this.ShouldBlockInvoke())
                return;

            // Runs non-blocking only when configured and the worksheet is not shutting down; a
            // background thread already running in Excel also forces a blocking run.
            this.IsNonBlocking = this.IsNonBlockingConfigured && !m_runtimeWorksheet.IsShuttingDown;

            if (this.IsNonBlocking)
            {
                ExcelApplication excel = ExcelApplication.Instance;
                if (excel.IsBackgroundThreadRunning)
                {
                    this.IsNonBlocking = false;
                }
            }

            // Resets the per-run state that SetTableRowError, AutoDisplayStatusViewer and the
            // row-level helper read.
            this.TargetCell = targetCell;
            this.TableRowErrorCell = null;
            this.Success = true;
            // Saved here so CleanupAfterExecute can restore it once PrepareToExecute has switched
            // the container to reserved mode.
            m_bcErrorMode = m_runtimeWorksheet.BindingContainer.ExceptionMode;

            ExcelApplication.Instance.InvokeWithWaitPointer(delegate
            {
                if (this.IsNonBlocking)
                    this.InvokeOnBackgroundThread();
                else
                    this.InvokeOnMainThread();
            });
        }


        /// <summary>
        /// Runs the actions in order on the calling thread, in the foreground or the background.
        /// Each action gets its own reserved exception scope that is merged afterwards, so the
        /// binding container ends with every action's exceptions. With abort-on-failure the first
        /// failure ends the loop; an aborted result or a cancel request always ends it. On abort
        /// the terminal action, error registration, status close and alert are all skipped.
        /// </summary>
        private void DoInvoke()
        {
            Logger.CommonLogger.LogVerbose("entry: {0}", this);
            BindingContainer bc = m_runtimeWorksheet.BindingContainer;
            var success = true;
            try
            {
                var abortOnFailure = this.AbortOnFailure;
                Logger.CommonLogger.LogVerbose("abortOnFailure={0} ({1})", abortOnFailure, this);

                var wasAborted = false;
                var cActions = m_actions.Count;
                var iAction = 0;
                
                foreach (var action in this.m_actions)
                {                    
                    // Each action starts with its own status detail and a fresh reserved exception
                    // scope.
                    this.StatusManager.InitDetailStatusForAction(action);
                    bc.ReserveExceptions();
                    action.PreSyncModel();
                    // A pending sync runs before the next action so it sees the server state; a
                    // sync error counts as failure and stops the loop only with abort-on-failure,
                    // otherwise a new reserve scope opens for the action.
                    if (this.m_needsSync)
                    {
                        this.SyncModelForAction();
                        this.m_needsSync = false;
                        if (bc.HasExceptions)
                        {
                            success = false;
                            bc.MergeReservedAndCurrentExceptions();
                            if (abortOnFailure)
                                break;
                            bc.ReserveExceptions();
                        }
                    }

                    // Applies worksheet changes deferred by earlier actions before a worksheet or
                    // component action runs; the first action has no earlier action, so it is
                    // skipped.
                    if (IsNonBlocking && iAction > 0 &&
                        IsWorksheetAction(action))
                    {
                        // In case prior action have worksheet values deferred (e.g., from Component action perhaps).
                        m_runtimeWorksheet.Worksheet.ApplyDeferredChanges();
                    }
                    var label = String.Format("{0} ({1})", action, action.GetType().Name);
                    Logger.CommonLogger.LogVerbose("invoking action {0}", label);
                    var dtStart = DateTime.Now;

                    var actionResult = action.Invoke();
                    Logger.CommonLogger.LogInfo("Action: {0} complete; result: {1}; elapsed: {2}", label, actionResult, DateTime.Now - dtStart);
                    bc.MergeReservedAndCurrentExceptions();
                    // Progress is reported as actions completed out of the total, for example 2 of
                    // 3 after the second action.
                    this.StatusManager.SetMainProgressValue(++iAction, cActions);
                    if (this.CheckForCancelation(actionResult, iAction, cActions))
                        actionResult = RTAction.ActionResult.Aborted;

                    wasAborted = actionResult == RTAction.ActionResult.Aborted;
                    if (wasAborted)
                        break;

                    // Success stays false once any action fails, even when the loop goes on
                    // because abort-on-failure is off.
                    success &= actionResult == RTAction.ActionResult.Succeeded;
                    if (!success && abortOnFailure)
                        break;

                    this.DisableStatusViewerIfNeeded(action);
                }
                // Runs a sync that is still pending after the last action so its errors count
                // toward success.
                this.SyncModelIfNeededAfterLoop(ref success);

                // invoke success/failure actions
                if (!wasAborted)
                    this.InvokeTerminalAction(ref success);

                // clear savepoint
                this.RowLevelHelper.CleanupAfterExecution();

                // An aborted run keeps the Success value of true that Invoke set, and the status
                // dialog is left to ActionSetDone.
                if (wasAborted)
                    return;


                // handle failure

                this.RegisterError(success);


                // always close dialog
                this.StatusManager.Close();

                // display alert if enabled
                this.ShowAlert(success);
                // Stored for AutoDisplayStatusViewer, which runs after DoInvoke returns.
                this.Success = success;
            }
            catch (Exception ex)
            {
                // Any exception, including one from row-level cleanup or the alert, goes to the
                // shared handler, which marks the run failed.
                this.HandleActionSetException(ex);
            }
            finally
            {                
                // Runs on every exit so that a status viewer suspended after a modal dialog action
                // is resumed and the binding container mode is restored.
                EnableStatusViewerIfNeeded();
                CleanupAfterExecute();
            }
            Logger.CommonLogger.LogVerbose("exit: {0}", this);
        }

        /// <summary>
        /// Gets the screen ready for a dialog during a run: returns false and closes the status
        /// when the user has cancelled; otherwise hides the status and swaps an hourglass pointer
        /// for the default, remembering the swap for PostDialog.
        /// </summary>
        internal bool PreDialog()
        {
            var wasCanceled = this.StatusManager.WasCanceled;
            if (wasCanceled)
            {
                this.StatusManager.Close();
            }
            else
            {
                this.StatusManager.HideStatus();
                var app = ExcelApplication.Instance;
                this.SetWaitPointer = app.MousePointer ==
                    ExcelMousePointer.ExcelMousePointerHourglass;
                if (this.SetWaitPointer)
                    app.MousePointer = ExcelMousePointer.ExcelMousePointerDefault;
            }
            return !wasCanceled;
        }

        /// <summary>
        /// Undoes PreDialog after the dialog, unless the run is ending anyway (aborted, or failed
        /// with abort-on-failure).
        /// </summary>
        internal void PostDialog(RTAction.ActionResult result)
        {
            if (result == RTAction.ActionResult.Aborted ||
                result == RTAction.ActionResult.Failed && this.AbortOnFailure)
            {
                return;
            }
            if (this.SetWaitPointer)
                ExcelApplication.Instance.MousePointer = ExcelMousePointer.ExcelMousePointerHourglass;
            // The status is shown again on the main thread, or from a background thread only when
            // this worksheet is the active sheet.
            if (MainThreadHelper.IsInMainThread ||
                ExcelApplication.Instance.ActiveSheet == m_runtimeWorksheet.Worksheet)
            {
                this.StatusManager.ShowStatus();
            }
        }


        //--------------- helpers ---------------


        internal static RTLabelExpression CreateRTLabelExpression(
            RuntimeWorksheet runtimeWorksheet, LabelExpression labelExpression, string propertyName, object owner)
        {
            // Returns null when no expression text is configured, so callers fall back to resource
            // defaults; the property name gains a prefix, for example "Alert.Title" becomes
            // "ActionSet.Alert.Title".
            if (labelExpression == null || String.IsNullOrEmpty(labelExpression.Value))
            {
                return null;
            }

            return new RTLabelExpression(runtimeWorksheet, owner, labelExpression)
            {
                PropertyName = "ActionSet." + propertyName
            };
        }

        /// <summary>
        /// Records where the status viewer should point for a table row error; only the first row
        /// error of a run is kept.
        /// </summary>
        internal void SetTableRowError(RTTable rtTable, int sheetRow)
        {
            if (TableRowErrorCell != null)
                return;
            var sheetColumn = rtTable.StatusColumnSheetIndex;
            // A status column index of 0 means the table has no status column, so the table's
            // first column is used.
            if (sheetColumn == 0)
                sheetColumn = rtTable.TableStartColumn;
            this.TableRowErrorCell = rtTable.RuntimeWorksheet.Worksheet.GetCell(sheetRow, sheetColumn);
        }

        private void ShowBusyWarningMessage(string message)
        {
            this.MessageDialogManager.ShowMessage(NonBlockingResources.WarningTitle, 
                message, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// The format gets the action set label as argument {0}.
        /// </summary>
        internal void ShowBusyWarning(string fmt)
        {
            var label = this.GetActionSetLabel();
            var text = StringHelper.SafeFormat(fmt, label);
            this.ShowBusyWarningMessage(text);
        }

        /// <summary>
        /// The format gets the context as argument {0} and the action set label as {1}.
        /// </summary>
        internal void ShowBusyWarning(string fmt, string context)
        {
            var label = this.GetActionSetLabel();
            var text = StringHelper.SafeFormat(fmt, context, label);
            this.ShowBusyWarningMessage(text);
        }

        #region Properties

        public Hashtable DialogValuesMap
        {
            get => m_dialogValuesMap;
            set => m_dialogValuesMap = value;
        }

        public object Owner => m_owner;

        internal ActionSet ActionSet => m_mdActionSet;

        internal IList<RTAction> Actions => m_actions.AsReadOnly();

        internal String ContextLabel
        {
            get => m_contextLabel;
            // The stored label is passed through StripKeyTip before it is used in titles and
            // messages.
            private set => this.m_contextLabel = DialogUtils.StripKeyTip(value);
        }

        internal bool NeedsSyncModel
        {
            get => m_needsSync;
            set => m_needsSync = value;
        }

        internal ActionSetStatusManager StatusManager { get; private set; }

        internal ExcelRange TargetCell { get; private set; }

        internal bool IsNonBlocking { get; private set; }

        internal RuntimeWorksheet RuntimeWorksheet => m_runtimeWorksheet;

        /// <summary>
        /// True only when the options ask for non-blocking mode and the set has a server action;
        /// missing options mean false.
        /// </summary>
        internal bool IsNonBlockingConfigured => m_mdActionSet.ActionOptions != null &&
            m_mdActionSet.ActionOptions.NonBlocking && this.HasServerActions;

        /// <summary>
        /// Missing options mean false, so a failure does not stop the loop.
        /// </summary>
        private bool AbortOnFailure => m_mdActionSet.ActionOptions != null &&
            m_mdActionSet.ActionOptions.AbortOnFailure;


        /// <summary>
        /// A configured failure message wins; otherwise the label is formatted into the overridable
        /// resource message.
        /// </summary>
        private string ConstructErrorLabel()
        {
            if (m_failureMessageExpression != null)
            {
                return m_failureMessageExpression.Value;
            }
                
            var fmt = ResourceManager.GetOverride("MESSAGE_LABEL_FAILED_1");
            var label = this.GetActionSetLabel();
            return StringHelper.SafeFormat(fmt, label);
        }

        /// <summary>
        /// True only for a set with exactly one action that exempts itself; then PrepareToExecute
        /// leaves earlier worksheet errors in place.
        /// </summary>
        private bool IsExemptFromErrorProcessing()
        {
            return m_actions != null && m_actions.Count == 1 && m_actions[0].IsExemptFromErrorProcessing();
        }
        
        /// <summary>
        /// Shows the alert only when it is configured and enabled; the message follows the result,
        /// and the title falls back from the title expression to the context label to a resource
        /// default.
        /// </summary>
        private void ShowAlert(bool success)
        {
            if (m_mdActionSet.Alert == null || !m_mdActionSet.Alert.Enabled)
                return;
            String message;
            if (success)
            {
                message = m_alertSuccessExpression != null
                    ? m_alertSuccessExpression.Value
                    : ActionSetResources.AlertSuccessPrompt;
            }
            else
            {
                message = m_alertFailureExpression != null
                    ? m_alertFailureExpression.Value
                    : ActionSetResources.AlertFailurePrompt;
            }
            String title;
            if (m_alertTitleExpression != null)
                title = m_alertTitleExpression.Value;
            else if (!String.IsNullOrEmpty(this.ContextLabel))
                title = this.ContextLabel;
            else
                title = ActionSetResources.ActionTitle;
            var defaultButtonText = m_alertOKButtonExpression != null
                ? m_alertOKButtonExpression.Value
                : ActionSetResources.OkButtonLabel;

            using (var dialog = new ActionDialog(title, message, defaultButtonText))
            {
                dialog.ShowDialog(ParentWindow.GetInstance);
            }
        }


        #endregion

        /// <summary>
        /// Checks that each table's named range still exists before any table is prepared; a
        /// missing range throws, and PrepareToExecute turns that into an error report and no run.
        /// </summary>
        private void PrepareTablesForExecute()
        {
            if (m_baseTables == null)
                return;

            foreach (var baseTable in m_baseTables)
            {
                if (baseTable.GetNamedRangeArea() == null)
                    throw new TableNamedRangeNotFoundException(baseTable.Id);
                baseTable.ActionHelper.PrepareToExecute(this);
            }
        }

        /// <summary>
        /// Gathers the row-level parent table and every table that is the component of a component
        /// action, keyed by table id so that each table appears once.
        /// </summary>
        private RTBaseTable[] GetTableComponents()
        {
            Dictionary<String, RTBaseTable> tableMap = new Dictionary<String, RTBaseTable>();
            if (this.RowLevelHelper.IsRowLevel)
            {
                var parentTable = this.RowLevelHelper.BaseTable;
                tableMap.Add(parentTable.Id, parentTable);
            }
            foreach (var action in this.Actions)
            {
                if (action is RTComponentAction compAction)
                {
                    if (compAction.Component is RTBaseTable baseTable && !tableMap.ContainsKey(baseTable.Id))
                    {
                        tableMap.Add(baseTable.Id, baseTable);
                    }
                }
            }
            int length = tableMap.Count;
            if (length == 0)
            {
                return null;
            }

            var baseTables = new RTBaseTable[length];

            // Tables are copied in the dictionary's enumeration order.
            tableMap.Values.CopyTo(baseTables, 0);

            return baseTables;
        }

        private void InitializeActionSetOptions()
        {
            // Success and failure actions are built from ids in the options; no options leaves
            // both null, so no terminal action runs.
            if (m_mdActionSet.ActionOptions != null)
            {
                m_successAction = RuntimeWorksheet.CreateADFmAction(m_mdActionSet.ActionOptions.SuccessActionID);
                m_failureAction = RuntimeWorksheet.CreateADFmAction(m_mdActionSet.ActionOptions.FailureActionID);
            }
        }

        private void InitializeAlertExpressions()
        {
            // Alert expressions are created only for an enabled alert, which matches the check in
            // ShowAlert.
            if (m_mdActionSet.Alert != null && m_mdActionSet.Alert.Enabled)
            {
                m_alertTitleExpression = CreateRTLabelExpression(m_mdActionSet.Alert.Title, "Alert.Title");
                m_alertSuccessExpression = CreateRTLabelExpression(m_mdActionSet.Alert.SuccessMessage, "Alert.SuccessMessage");
                m_alertFailureExpression = CreateRTLabelExpression(m_mdActionSet.Alert.FailureMessage, "Alert.FailureMessage");
                m_alertOKButtonExpression = CreateRTLabelExpression(m_mdActionSet.Alert.OKButtonLabel, "Alert.OKButtonLabel");
            }
        }

        private void InitializeActionSetExpressions()
        {
            m_failureMessageExpression = CreateRTLabelExpression(m_mdActionSet.FailureMessage, "FailureMessage");
        }

        private RTLabelExpression CreateRTLabelExpression(LabelExpression labelExpression, String propertyName)
        {
            return CreateRTLabelExpression(m_runtimeWorksheet, labelExpression, propertyName, this);
        }

        /// <summary>
        /// Maps each metadata action to its runtime type. ADFm actions without an ActionID and
        /// component actions without a ComponentID or Method are skipped without error, while any
        /// other unknown type throws. HasServerActions ends up true if any kept action is a server
        /// action.
        /// </summary>
        private void InitializeActionsList()
        {
            if (m_mdActionSet.Actions == null)
                return;
            foreach (var action in m_mdActionSet.Actions)
            {
                RTAction rtAction = null;
                if (action is ADFmAction)
                {
                    var actionImpl = (ADFmAction)action;
                    if (actionImpl.ActionID != null)
                        rtAction = new RTADFmAction(m_runtimeWorksheet, actionImpl, this);
                }
                else if (action is ComponentAction)
                {
                    var actionImpl = (ComponentAction)action;
                    if (!String.IsNullOrEmpty(actionImpl.ComponentID) &&
                        !String.IsNullOrEmpty(actionImpl.Method))
                        rtAction = new RTComponentAction(m_runtimeWorksheet, actionImpl, this);
                }
                else if (action is WorksheetMethod)
                {
                    rtAction = new RTWorksheetMethod(m_runtimeWorksheet, action as WorksheetMethod, this);
                }
                else if (action is Confirmation)
                {
                    rtAction = new RTConfirmationAction(m_runtimeWorksheet, action as Confirmation, this);
                }
                else if (action is Dialog)
                {
                    rtAction = new RTDialogAction(m_runtimeWorksheet, action as Dialog, this);
                }
                else
                {
                    throw new NotImplementedException("Unexpected action type: " + action.GetType());
                }

                if (rtAction != null)
                {
                    m_actions.Add(rtAction);
                    this.HasServerActions |= rtAction.IsServerAction;
                }
            }
        }

        /// <summary>
        /// Closes the status, reports the exception and, while the worksheet is alive, replaces the
        /// worksheet error list with one entry made from the unwound exception message.
        /// </summary>
        private void ProcessActionSetException(Exception ex)
        {                                   
            StatusManager.Close();
            // An authorization failure from the binding container is reported as a
            // worksheet-not-authorized error.
            if (ex is DataManagerErrors.BindingContainerAuthorizationFailureException)
                ex = new WorksheetNotAuthorizedException(ex);

            // A connection failure is reported by the controller; only when it reports none is the
            // generic error shown.
            if (!m_runtimeWorksheet.Controller.TryReportConnectionFailure(this.ContextLabel))
                MsgUtils.ReportError(ex);

            if (!m_runtimeWorksheet.IsTerminated)
            {
                m_runtimeWorksheet.ErrorsComponents.Clear();

                string errorMessage = Logger.UnwindException(ex, false);
                List<SyncErrorMessage> syncErrorMessages = new List<SyncErrorMessage>
                {
                    new SyncErrorMessage(errorMessage)
                };
                m_runtimeWorksheet.ErrorsComponents.Update(ConstructErrorLabel(), syncErrorMessages);
            }
        }

        private void SyncModelForAction()
        {
            Logger.CommonLogger.LogVerbose("calling SyncModel during action set execution");
            // The true argument is passed on each sync during the run.
            m_runtimeWorksheet.BindingContainer.SyncModel(true);
        }

        /// <summary>
        /// Syncs a change that is still pending after the loop inside its own reserve scope, and
        /// clears success when the sync raises exceptions.
        /// </summary>
        private void SyncModelIfNeededAfterLoop(ref bool success)
        {       
            if (m_needsSync)
            {
                
                m_runtimeWorksheet.BindingContainer.ReserveExceptions();
                this.SyncModelForAction();
                success = success && !m_runtimeWorksheet.BindingContainer.HasExceptions;
                m_runtimeWorksheet.BindingContainer.MergeReservedAndCurrentExceptions();
                m_needsSync = false;
            }
            if (Logger.CommonLogger.IsVerbose && m_runtimeWorksheet.BindingContainer.HasPendingChanges)
            {
                Logger.CommonLogger.LogVerbose("pending client model changes after invoking actions");
            }
        }

        /// <summary>
        /// The success action runs only when every action succeeded and there was at least one
        /// action, and its result becomes the run's result. The failure action runs after any
        /// failure, and its result is ignored.
        /// </summary>
        private void InvokeTerminalAction(ref bool success)
        {            
            if (success && m_successAction != null && m_actions.Count > 0)
            {
                Logger.CommonLogger.LogVerbose("invoking SuccessAction: {0}, for: {1}", m_successAction, this);
                m_runtimeWorksheet.BindingContainer.ReserveExceptions();
                success = m_successAction.Invoke() == RTAction.ActionResult.Succeeded;
                m_runtimeWorksheet.BindingContainer.MergeReservedAndCurrentExceptions();
                Logger.CommonLogger.LogVerbose("SuccessAction: {0}, result: {1}, for: {2}", m_successAction, success, this);
            }
            else if (!success && m_failureAction != null)
            {
                Logger.CommonLogger.LogVerbose("invoking FailureAction: {0}, for: {1}", m_failureAction, this);
                m_runtimeWorksheet.BindingContainer.ReserveExceptions();
                m_failureAction.Invoke();
                m_runtimeWorksheet.BindingContainer.MergeReservedAndCurrentExceptions();
            }
        }

        /// <summary>
        /// On failure, a row-level set puts the errors on its table rows and any other set on the
        /// worksheet error list; a null parent table is not an RTTable, so it falls to the
        /// worksheet branch.
        /// </summary>
        private void RegisterError(bool success)
        {
            if (!success)
            {
                if (this.RowLevelHelper.BaseTable is RTTable table)
                {
                    table.SetRowErrors(this.ConstructErrorLabel(), m_runtimeWorksheet.BindingContainer.GetSyncErrorMessages());
                }
                else
                {
                    m_runtimeWorksheet.ErrorsComponents.Update(this.ConstructErrorLabel(), m_runtimeWorksheet.BindingContainer.GetSyncErrorMessages());
                }
            }
        }

        public override String ToString()
        {
            // Used in log messages, for example "Lbl: Save, Ann: , Cnt: 2" for an unannotated
            // two-action set labelled Save.
            return String.Format("Lbl: {0}, Ann: {1}, Cnt: {2}",
                this.GetActionSetLabel(), m_mdActionSet?.Annotation, m_actions.Count);
        }

        /// <summary>
        /// Falls back to a default context label from the overridable resources when no label was
        /// given.
        /// </summary>
        private String GetActionSetLabel()
        {
            var label = ContextLabel;
            if (String.IsNullOrEmpty(label))
                label = ResourceManager.GetOverride("MESSAGE_LABEL_DEFAULT_CONTEXT");
            return label;
        }

        private RuntimeResourceManager ResourceManager =>
            m_runtimeWorksheet.Controller.ResourceManager;


        // called for each action after each action complete
        // return "true" if cancellation requested
        private bool CheckForCancelation(RTAction.ActionResult resultSoFar, int iAction, int cActions)
        {
            // If that was the last action to process, then let it finish
            // out else we abort early.
            if (iAction == cActions && resultSoFar != RTAction.ActionResult.Aborted)
            {
                // With 3 actions, after the third iAction equals cActions, so a cancel request is
                // ignored unless the action itself aborted.
                return false;
            }
            else if (this.StatusManager.WasCanceled)
            {
                // On cancel the status is closed and a warning is shown; the caller then treats
                // the run as aborted.
                StatusManager.Close();
                MsgUtils.ReportWarning(StringHelper.SafeFormat(StatusResources.OperationCanceled, this.GetActionSetLabel()));
                return true;
            }
            return false;
        }

        private static void BindObject(IBindable bindObj)
        {
            if (bindObj != null)
            {
                bindObj.Bind();
            }
        }

        /// <summary>
        /// Opens the status viewer after a failed run or a recorded row error, when the controller
        /// setting allows it. A recorded cell that is no longer valid is passed as null. Errors
        /// from the task pane are only logged, so they never fail the run.
        /// </summary>
        private void AutoDisplayStatusViewer()
        {
            if (!m_runtimeWorksheet.Controller.Settings.IsAutoDisplayStatusViewerEnabled)
                return;
            if (this.Success && this.TableRowErrorCell == null)
                return;

            var errorCell = this.TableRowErrorCell != null && this.TableRowErrorCell.IsValid ? this.TableRowErrorCell : null;
            try
            {
                this.m_runtimeWorksheet.Controller.TaskPaneManager.SetError(this.m_runtimeWorksheet, errorCell);
            }
            catch (Exception ex)
            {
                Logger.CommonLogger.LogVerbose(ex, "auto display status viewer failed");
            }
        }

        /// <summary>
        /// Clears old client errors, checks that the worksheet may run the set, prepares the tables
        /// and the row-level state, then switches to reserved exceptions and shows the status. Any
        /// exception is reported and returns false, so the caller does not invoke the actions.
        /// </summary>
        private bool PrepareToExecute()
        {
            try
            {
                if (!this.IsExemptFromErrorProcessing() &&
                   m_runtimeWorksheet.ErrorsComponents != null)
                {
                    m_runtimeWorksheet.ErrorsComponents.Clear();
                }

                var bc = m_runtimeWorksheet.BindingContainer;
                bc.ClearExceptions(BindingContainer.ClearErrorMode.CLIENT);

                // this may throw UnavailableException if no session, for example
                if (!m_runtimeWorksheet.PrepareToExecuteActionSet())
                    return false;

                this.PrepareTablesForExecute();
                this.RowLevelHelper.PrepareToExecute();                

                bc.ExceptionMode = BindingContainer.ExceptionModeType.RESERVE;

                // The first action syncs the model first only when there were pending changes at
                // the start.
                m_needsSync = bc.HasPendingChanges;
                this.StatusManager.DisplayStatus();
                return true;
            }
            catch (Exception ex)
            {
                this.HandleActionSetException(ex);
                return false;
            }
        }

        /// <summary>
        /// Undoes the run-time preparation of PrepareToExecute; the binding container is touched
        /// only while the worksheet is not terminated.
        /// </summary>
        private void CleanupAfterExecute()
        {
            this.CleanupTablesAfterExecute();

            if (!m_runtimeWorksheet.IsTerminated)
            {
                var bindingContainer = m_runtimeWorksheet.BindingContainer;
                bindingContainer.ClearExceptions(BindingContainer.ClearErrorMode.CLIENT);
                bindingContainer.ExceptionMode = m_bcErrorMode;
            }
        }

        private void CleanupTablesAfterExecute()
        {
            if (m_baseTables == null)
                return;

            foreach (var table in m_baseTables)
            {
                table.ActionHelper.CleanupAfterExecute();
            }
        }

        /// <summary>
        /// True when PreDialog replaced the hourglass, so that PostDialog puts it back.
        /// </summary>
        private bool SetWaitPointer
        {
            get;
            set;
        }

        /// <summary>
        /// Runs preparation and the actions with the worksheet unprotected; ActionSetDone runs even
        /// when preparation fails.
        /// </summary>
        private void InvokeOnMainThread()
        {
            m_runtimeWorksheet.Protector.InvokeUnprotected(delegate
            {
                if (!this.PrepareToExecute())
                    return;

                Logger.CommonLogger.LogInfo("Started operation: {0}", this);

                this.DoInvoke();
            });

            this.ActionSetDone();
        }


        /// <summary>
        /// Ends each run on either path: opens the status viewer if needed, drops the target and
        /// error cells, closes the status, refreshes the context menu and raises the invoked event.
        /// </summary>
        private void ActionSetDone()
        {
            this.AutoDisplayStatusViewer();
            this.TargetCell = null;
            this.TableRowErrorCell = null;

            this.StatusManager.Close();

            // update availability of context menu commands that are constrained by BOA state
            this.m_runtimeWorksheet.Controller.RefreshContextMenu();

            this.m_runtimeWorksheet.RaiseActionSetInvokedEvent();
        }

        /// <summary>
        /// Worksheet methods and component actions may read or write sheet values, so deferred
        /// changes are applied before them.
        /// </summary>
        private static bool IsWorksheetAction(RTAction action)
        {
            return action is RTWorksheetMethod || action is RTComponentAction;
        }

        /// <summary>
        /// Row-level cleanup runs first so a savepoint is still restored; if cleanup throws, the
        /// original exception is only logged and the cleanup exception is reported.
        /// </summary>
        private void HandleActionSetException(Exception ex)
        {            
            try
            {
                this.RowLevelHelper.CleanupAfterExecution();
            }
            catch (Exception ex2)
            {
                Logger.CommonLogger.LogVerbose(ex, "row-level cleanup failed, logging original exception");
                ex = ex2;
            }
            this.ProcessActionSetException(ex);
            this.Success = false;
        }

        /// <summary>
        /// A set without server actions is never blocked; otherwise a running non-blocking set
        /// shows the busy warning, with this set's label when it has one, and the invoke is
        /// refused.
        /// </summary>
        private bool ShouldBlockInvoke()
        {
            if (!this.HasServerActions)
                return false;
            // invoked on same thread and not reentrant
            var cmdMgr = ExcelController.NonBlockingActionSet;
            if (cmdMgr == null)
                return false;
            if (String.IsNullOrEmpty(this.ContextLabel))
            {
                cmdMgr.ShowBusyWarning(NonBlockingResources.BlockedWhileBusy);
            }
            else
            {
                cmdMgr.ShowBusyWarning(NonBlockingResources.CommandBlockedWhileBusy, this.ContextLabel);
            }
            return true;
        }


        /// <summary>
        /// Set while the WebView2 status viewer's rendering is suspended during this run.
        /// </summary>
        private bool IsStatusViewerDisabled { get; set; }

        /// <summary>
        /// After a modal dialog action, suspends rendering of a visible WebView2 status viewer for
        /// the rest of the run; once suspended, later actions do nothing here. Exceptions are
        /// logged and ignored.
        /// </summary>
        private void DisableStatusViewerIfNeeded(RTAction action)
        {
            Logger.CommonLogger.LogVerbose("Entry: {0}", this);
            if (this.IsStatusViewerDisabled)
            {
                Logger.CommonLogger.LogVerbose("Exit (already disabled): {0}", this);
                return;
            }
            try
            {
                var dialogAction = action as RTDialogAction;
                if (dialogAction == null || !dialogAction.IsModal)
                {
                    Logger.CommonLogger.LogVerbose("Exit (not needed, not a modal dialog): {0}", this);
                    return;
                }
                var taskPane = this.RuntimeWorksheet.Controller.TaskPaneManager.GetStatusViewer(this.RuntimeWorksheet);
                if (!(taskPane is WebView2StatusViewer sv) || !sv.Visible)
                    return;
                Logger.CommonLogger.LogVerbose("disabling Status Viewer after modal WebView2 dialog action: {0} for: {1}", action, this);
                this.IsStatusViewerDisabled = true;
                sv.SuspendRendering();
            }
            catch (Exception ex)
            {
                Logger.CommonLogger.LogVerbose("Ignoring exception raised while checking/disabling status viewer: {0} {1} [for: {2} in {3}]",
                    ex.GetType().Name, ex.Message, action, this);
            }           
            Logger.CommonLogger.LogVerbose("Exit: {0}", this);
        }

        /// <summary>
        /// Resumes rendering suspended by DisableStatusViewerIfNeeded; called from DoInvoke's
        /// finally block, and exceptions are logged and ignored.
        /// </summary>
        private void EnableStatusViewerIfNeeded()
        {
            Logger.CommonLogger.LogVerbose("Entry: {0}", this);
            if (!this.IsStatusViewerDisabled)
            {
                Logger.CommonLogger.LogVerbose("Exit (already enabled): {0}", this);
                return;
            }

            try
            {
                var taskPane = this.RuntimeWorksheet.Controller.TaskPaneManager.GetStatusViewer(this.RuntimeWorksheet);
                if (!(taskPane is WebView2StatusViewer sv) || !sv.Visible)
                    return;
                Logger.CommonLogger.LogVerbose("re-enabling Status Viewer after action set with modal WebView2 dialog action: {0}", this);
                this.IsStatusViewerDisabled = false;
                sv.ResumeRendering();
            }
            catch (Exception ex)
            {
                Logger.CommonLogger.LogVerbose("Ignoring exception raised while checking/enabling status viewer: {0} {1} [for: {2}]",
                    ex.GetType().Name, ex.Message, this);
            }
            Logger.CommonLogger.LogVerbose("Exit: {0}", this);
        }

        
        /// <summary>
        /// Prepares on the calling thread with the worksheet unprotected, then runs DoInvoke in the
        /// background. Before it starts, the status follows sheet and workbook activation, workbook
        /// save and close are guarded, the set is published as the running non-blocking set and
        /// user input on the worksheet is turned off. BackgroundThreadDone undoes each of these
        /// steps.
        /// </summary>
        private void InvokeOnBackgroundThread()
        {
            var doInvoke = true;
            m_runtimeWorksheet.Protector.InvokeUnprotected(delegate
            {
                doInvoke = this.PrepareToExecute();
            });

            // A failed preparation ends here, before any handler is attached or user input is
            // turned off.
            if (!doInvoke)
            {
                this.ActionSetDone();
                return;
            }

            Logger.CommonLogger.LogInfo("Started non-blocking operation: {0}", this);

            
            var worksheet = m_runtimeWorksheet;
            var sheet = worksheet.Worksheet;
            var workbook = sheet.Workbook;

            // The status is hidden when the user is on another sheet; the activation handlers show
            // it again when they return.
            if (ExcelApplication.Instance.ActiveSheet != sheet)
                this.StatusManager.HideStatus();

            sheet.Activated += HandleWorksheetActivated;
            sheet.Deactivated += HandleWorksheetDeactivated;
            workbook.BeforeSave += HandleWorkbookBeforeSave;
            workbook.BeforeClose += HandleWorkbookBeforeClose;
            workbook.Activated += HandleWorkbookActivated;
            workbook.Deactivated += HandleWorkbookDeactivated;
            
            ExcelController.NonBlockingActionSet = this;

            worksheet.DisableUserInteraction();
            void action() => this.DoInvoke();
            this.m_runtimeWorksheet.Worksheet.InvokeInBackground(action, this.BackgroundThreadDone);
        }


        
        /// <summary>
        /// Completion callback of the background run: detaches the handlers attached in
        /// InvokeOnBackgroundThread, clears the running set, turns user input back on and ends the
        /// run. A thread exception is passed to the shared handler; otherwise a done message is
        /// shown when the user is on another sheet.
        /// </summary>
        private void BackgroundThreadDone(Exception threadEx)
        {
            var worksheet = m_runtimeWorksheet;
            var sheet = worksheet.Worksheet;
            var workbook = sheet.Workbook;

            sheet.Activated -= HandleWorksheetActivated;
            sheet.Deactivated -= HandleWorksheetDeactivated;
            workbook.BeforeSave -= HandleWorkbookBeforeSave;
            workbook.BeforeClose -= HandleWorkbookBeforeClose;
            workbook.Activated -= HandleWorkbookActivated;
            workbook.Deactivated -= HandleWorkbookDeactivated;

            ExcelController.NonBlockingActionSet = null;
            worksheet.EnableUserInteraction();

            this.ActionSetDone();
            // Closes any busy warning this set showed while it was running.
            this.MessageDialogManager.CloseDialog();

            var ctlr = ExcelController.CurrentController;
            var activeSheet = ctlr?.RuntimeWorksheets.GetActiveWorksheet();

            if (threadEx != null)
            {
                SafeEventHandler.ProcessException(threadEx);
            }
            else
            {
                Logger.CommonLogger.LogInfo("Non-blocking operation done: {0}", this);
                if (worksheet != activeSheet)
                    this.ShowNonBlockingActionSetDone();
            }

            // A sheet whose activation was held back during the run is activated now.
            if (activeSheet != null && activeSheet != worksheet && activeSheet.ActivateWorksheetBlocked)
                activeSheet.ActivateWorksheet();
        }

        /// <summary>
        /// Shows the done message through SafeEventHandler, which receives any exception the dialog
        /// raises.
        /// </summary>
        private void ShowNonBlockingActionSetDone()
        {
            SafeEventHandler.Invoke(delegate
            {
                var title = NonBlockingResources.DoneTitle;
                var message = StringHelper.SafeFormat(
                    NonBlockingResources.DoneText, this.GetActionSetLabel());
                using (var dlg = new MessageDialog(title, message, null, MessageBoxIcon.Information))
                {
                    dlg.ShowDialog(ParentWindow.GetInstance);
                }
            });
        }

        /// <summary>
        /// While the controller's thread is running, closing the workbook is cancelled with a busy
        /// warning.
        /// </summary>
        private void HandleWorkbookBeforeClose(Object sender, CancelWorkbookEventArgs e)
        {
            if (!m_runtimeWorksheet.Controller.IsThreadRunning)
                return;
            this.ShowBusyWarning(NonBlockingResources.BlockWorkbookCloseWhileBusy);
            e.Cancel = true;
        }

        /// <summary>
        /// While the controller's thread is running, saving the workbook is cancelled with a busy
        /// warning.
        /// </summary>
        private void HandleWorkbookBeforeSave(Object sender, CancelWorkbookEventArgs e)
        {
            if (!m_runtimeWorksheet.Controller.IsThreadRunning)
                return;
            this.ShowBusyWarning(NonBlockingResources.BlockWorkbookSaveWhileBusy);
            e.Cancel = true;
        }

        private void HandleWorkbookDeactivated(Object sender, WorkbookEventArgs e)
        {
            this.StatusManager.HideStatus();
        }

        /// <summary>
        /// The status comes back only when the newly active workbook's active sheet is this
        /// worksheet.
        /// </summary>
        private void HandleWorkbookActivated(Object sender, WorkbookEventArgs e)
        {
            var wb = e.Workbook;
            var sheet = wb.ActiveSheet;
            if (sheet == this.RuntimeWorksheet.Worksheet)
                this.StatusManager.ShowStatus();
        }

        private void HandleWorksheetDeactivated(Object sender, WorksheetEventArgs e)
        {
            this.StatusManager.HideStatus();
        }

        private void HandleWorksheetActivated(Object sender, WorksheetEventArgs e)
        {
            this.StatusManager.ShowStatus();
        }


        #region RowLevelActionSetHelper

        /// <summary>
        /// Handles a set owned by a table column: it positions the table on the target row and,
        /// when row model management applies, wraps the run in a savepoint that
        /// CleanupAfterExecution restores. PrepareToExecute must run before the actions and
        /// CleanupAfterExecution after them. Every public entry does nothing when the helper is not
        /// row-level.
        /// </summary>
        private sealed class RowLevelActionSetHelper
        {
            public RowLevelActionSetHelper(RTActionCollection actionSet, RTBaseTable baseTable)
            {
                this.ActionSet = actionSet;
                this.BaseTable = baseTable;
                this.IsRowLevel = baseTable != null;
                if (this.IsRowLevel)
                {
                    // The workbook setting is read once, at construction; a non-row-level helper
                    // leaves it false.
                    IsRowModelMgmtEnabledForWorkbook = baseTable.RuntimeWorksheet.Controller.Settings.TableCompatibilityDef.RowActionSetModelMgmtEnabled;
                }
            }

            private RTActionCollection ActionSet { get; set; }

            internal RTBaseTable BaseTable { get; private set; }

            internal bool IsRowLevel { get; private set; }

            private BindingContainer BindingContainer
            {
                get
                {
                    return this.BaseTable.RuntimeWorksheet.BindingContainer;
                }
            }

            private bool HaveCreatedSavepoint { get; set; }

            private bool IsRowModelMgmtEnabledForWorkbook { get; set; }

            /// <summary>
            /// Management applies to row-level sets only, when the workbook enables it or the
            /// owning set forces it.
            /// </summary>
            private bool IsRowModelMgmtEnabled => this.IsRowLevel &&
                (this.IsRowModelMgmtEnabledForWorkbook || ActionSet.ShouldForceRowModelMgmt);


            /// <summary>
            /// Computed once per run: ManageRowModel clears the cached flag, the next read computes
            /// and caches the value, and CleanupAfterExecution marks it cached as false again.
            /// Outside that window it returns false.
            /// </summary>
            internal bool NeedsRowModelMgmt
            {
                get
                {
                    if (!this.m_isRowModelMgmtSet)
                    {
                        this.m_isRowModelMgmtSet = true;
                        return this.m_needsRowModelMgmt = this.GetNeedsRowModelMgmt();
                    }
                    else
                        return this.m_needsRowModelMgmt;
                }
            }
            bool m_needsRowModelMgmt;
            bool m_isRowModelMgmtSet = true;


            /// <summary>
            /// True if any action asks for server-side row positioning; an empty list gives false.
            /// </summary>
            private bool NeedsServerRowPositioning
            {
                get
                {
                    var needs = false;
                    if (ActionSet.Actions != null && ActionSet.Actions.Count > 0)
                    {
                        foreach (var rtAction in ActionSet.Actions)
                        {
                            if (rtAction.NeedsServerRowPositioning)
                            {
                                needs = true;
                                break;
                            }
                        }
                    }
                    return needs;
                }
            }

            /// <summary>
            /// True if any action changes the row model; an empty list gives false.
            /// </summary>
            private bool ChangesRowModel
            {
                get
                {
                    var changes = false;
                    if (this.ActionSet.Actions != null && this.ActionSet.Actions.Count > 0)
                    {
                        foreach (var rtAction in this.ActionSet.Actions)
                        {
                            if (rtAction.ChangesRowModel)
                            {
                                changes = true;
                                break;
                            }
                        }
                    }
                    return changes;
                }
            }

            /// <summary>
            /// Needs TargetCell, since the row offset comes from the target cell's sheet row. When
            /// an action needs server positioning the model is updated and a refusal throws;
            /// otherwise only the client offset is set.
            /// </summary>
            private void PositionOnTableRow()
            {
                var rowOffset = BaseTable.GetRowOffsetFromSheetRow(this.ActionSet.TargetCell.SheetRow);
                if (this.NeedsServerRowPositioning)
                {
                    if (!BaseTable.SetRowOffsetUpdateModel(rowOffset))
                    {
                        throw new TableUnableToSetPositionException();
                    }
                }                    
                else
                    BaseTable.RowOffset = rowOffset;
            }

            /// <summary>
            /// Management is needed only when it is enabled, the table is writable and some action
            /// changes the row model.
            /// </summary>
            private bool GetNeedsRowModelMgmt()
            {
                if (!IsRowModelMgmtEnabled)
                {
                    return false;
                }
                if (BaseTable.ReadOnly)
                    return false;
                if (!ChangesRowModel)
                    return false;
                return true;

            }

            /// <summary>
            /// Needs an RTTable parent. Returns true only when the table allows inserts, the target
            /// row is insert-only, a temporary insert action is configured and that action runs; a
            /// false result makes the caller sync instead. A failing action is wrapped in
            /// ActionSetCreateTempRowException.
            /// </summary>
            private bool CreateTempInsertRow()
            {
                RTTable table = BaseTable as RTTable;

                if (!table.InsertRowEnabled)
                    return false;

                var rowMode = table.GetRowModeForSheetRow(ActionSet.TargetCell.SheetRow);
                if (rowMode != RTBaseTable.RowMode.InsertOnly)
                    return false;

                var action = table.RowInsertTempAction;
                if (action == null)
                {
                    Logger.CommonLogger.LogVerbose("unable to manage temporary insert row - configured action is null for table: {0}",
                        BaseTable.Id);
                    return false; // fall back to old behavior
                }

                try
                {
                    Logger.CommonLogger.LogVerbose("creating temporary row for action set invoked from: {0}, using action: {1}",
                        BaseTable.Id, action);
                    // Runs with alternate input retrieval and command events suppressed.
                    action.ActionBinding.Invoke(suppressAltInputValueRetrieval: true, suppressCommandEvents: true);
                    return true;
                }
                catch (Exception ex)
                {
                    throw new ActionSetCreateTempRowException(ex);
                }
            }

            /// <summary>
            /// Creates the savepoint before anything changes the model, then makes the server round
            /// trip that sends existing client changes, either through the temporary insert row or
            /// a full sync.
            /// </summary>
            private void ManageRowModel()
            {
                this.m_isRowModelMgmtSet = false; // prep for alter invocation, done no matter what because we'll clean up regardless
                if (!this.NeedsRowModelMgmt)
                    return;
                try
                {
                    BindingContainer.CreateSavepoint();
                    // Set only after the savepoint exists, so cleanup restores only savepoints
                    // that were really created.
                    HaveCreatedSavepoint = true;
                }
                catch (Exception ex)
                {
                    throw new CreateSavepointException(ex);
                }
                // server round trip BEFORE we invoke anything - required to sync existing client changes
                if (!CreateTempInsertRow())
                    BindingContainer.SyncModel(true);
            }


            /// <summary>
            /// Restores the savepoint made in ManageRowModel, at most once per run. Exceptions
            /// collected so far are saved, the list is cleared while restoring, and the saved list
            /// is appended back in the finally block. A missing session only logs; a changed
            /// session or any other restore failure throws.
            /// </summary>
            private void CleanupRowModel()
            {
                if (!HaveCreatedSavepoint)
                    return;
                HaveCreatedSavepoint = false;
                Logger.CommonLogger.LogVerbose("Restoring model state invoked from: {0}", BaseTable.Id);
                BindingContainer.MergeReservedAndCurrentExceptions(); // last chance, just in case merge was missed earlier
                var exs = BindingContainer.ExceptionList;
                BindingContainer.ClearExceptions();
                try
                {
                    BindingContainer.RestoreSavepoint();
                }
                catch (DataManagerErrors.UserSessionRequiredException)
                {
                    // no session
                    Logger.CommonLogger.LogVerbose("Unable to restore savepoint, no session available");
                }
                catch (DataManagerErrors.UserSessionHasChangedException)
                {
                    // session has timed out, new one started
                    throw new SessionChangedDuringActionSetException();
                }
                catch (Exception ex)
                {
                    throw new RestoreSavepointException(ex);
                }
                finally
                {
                    BindingContainer.AppendExceptionList(exs);     // restore exceptions
                }
            }


            /// <summary>
            /// Positioning comes before management, so the row is set when the savepoint is created
            /// and the model is synced.
            /// </summary>
            internal void PrepareToExecute()
            {
                if (!this.IsRowLevel)
                    return;
                Logger.CommonLogger.LogVerbose("IsRowModelMgmtEnabledForWorkbook: {0}", this.IsRowModelMgmtEnabledForWorkbook);
                this.PositionOnTableRow();
                this.ManageRowModel();
            }

            /// <summary>
            /// Compares by table id; a non-row-level helper matches no table.
            /// </summary>
            internal bool ParentTableMatches(RTBaseTable baseTable)
            {
                if (!this.IsRowLevel)
                    return false;
                return this.BaseTable.Id.Equals(baseTable.Id);
            }

            /// <summary>
            /// Called on both the normal path and the exception path; resets the cached management
            /// flag for the next run, then restores any savepoint.
            /// </summary>
            internal void CleanupAfterExecution()
            {
                if (!this.IsRowLevel)
                    return;
                this.m_isRowModelMgmtSet = true; // re-init for next invocation
                this.m_needsRowModelMgmt = false;
                this.CleanupRowModel();
            }

            
        }

        #endregion
        
    }
}
