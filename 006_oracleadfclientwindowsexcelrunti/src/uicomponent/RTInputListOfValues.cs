/*
 * Turns a table-column input text into a list-of-values picker. Whatever double-click action set
 * the definition has is replaced by a built-in sequence: RowUpSyncNoFail on the table, a Dialog
 * action, then RowDownSync. On invocation, the target cell is remembered and row model management
 * is forced on for the duration of the base call. As an RTDialogAction.PropertyProvider, the class
 * supplies the dialog's page, size, location and resize flags from the runtime configuration,
 * replacing the placeholder values in the Dialog definition. The page is the configured picker
 * path followed by binding container, tree and attribute ids, plus optional node and locale query
 * parameters.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.excel.runtime.ui;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
    /// <summary>
    /// RTInputListOfValues.
    /// </summary>
    internal sealed class RTInputListOfValues : RTInputText, RTDialogAction.PropertyProvider
    {
        #region Construction

        public RTInputListOfValues(worksheet.RuntimeWorksheet runtimeWorksheet,
                                   ISubcomponentOwner owner,
                                   InputText inputTextDef,
                                   string nodeDefName) : base(runtimeWorksheet, owner, inputTextDef)
        {
            // These checks run after the base constructor, which has already built the action set
            // through the InitializeActions override.
            if (!IsInpLovPickerEnabled) {
                throw new NotSupportedException("unsupported condition: input lov picker feature is disabled");
            }
            if (!(Owner is RTColumn)) {
                throw new NotSupportedException("not supported outside of a Table context");
            }

            // A null or whitespace name leaves NodeDefName null, and the node query parameter is
            // then omitted.
            if (!string.IsNullOrWhiteSpace(nodeDefName)) {
                this.NodeDefName = nodeDefName;
            }
        }
        #endregion

        #region Overrides To Amend Action Configuration

        protected override void InitializeActions(ActionSet actionSet)
        {
            // The incoming definition set is discarded, and the built-in picker sequence is always
            // used instead.
            actionSet = CreateInpLovPickerActionSetDef();

            base.InitializeActions(actionSet);
        }
        #endregion

        #region Invoking

        internal override void InvokeActionSet(ExcelRange target)
        {
            Logger.CommonLogger.LogVerbose("invoking input list of values picker action set at row: {0} col: {1}", target.SheetRow, target.SheetColumn);

            // Stored so that GetDialogLocation can place the dialog next to this cell while the
            // Dialog action runs.
            this.Target = target;

            // The previous value is restored in finally, so the flag reverts even if the actions
            // throw.
            bool restoreShouldForceRowModelMgmt = ActionSet.ShouldForceRowModelMgmt;

            try {
                ActionSet.ShouldForceRowModelMgmt = true; // we need row model management here regardless of dialog type

                base.InvokeActionSet(target);

            } finally {
                ActionSet.ShouldForceRowModelMgmt = restoreShouldForceRowModelMgmt;
            }
        }
        #endregion

        #region RTDialogAction.PropertyProvider Members

        public string GetDialogPage()
        {
            string basePagePath = this.Configuration.InputListOfValuesPickerPath;
            if (string.IsNullOrWhiteSpace(basePagePath)) {
                // Returns null instead of a page when no picker path is configured.
                Logger.CommonLogger.LogWarning(RTResources.MsgWarningInputListOfValuesPathUnavailable);
                return null;
            }
            return AddPickerArguments(basePagePath);
        }

        public WindowSize GetDialogWindowSize()
        {
            // Takes the configured size in place of the 100 by 100 placeholder in the Dialog
            // definition.
            return this.Configuration.InputListOfValuesPickerSize;
        }

        public Point GetDialogLocation(Form form)
        {
            return this.Target.GetFormLocation(form);
        }

        public bool GetResizeToFit()
        {
            return true;
        }

        public bool GetIsResizableByUser()
        {
            return true;
        }
        #endregion

        #region Action Configuration

        private ActionSet CreateInpLovPickerActionSetDef()
        {
            ActionSet actionSet = new ActionSet(CompDefInit.Runtime);
            actionSet.Status.Enabled = false;

            List<oracle.adf.client.windows.excel.common.compdef.Action> actions = new List<oracle.adf.client.windows.excel.common.compdef.Action>();

            // Row order matters: the table row is synced up before the picker opens and synced
            // down after it closes.
            actions.Add(new ComponentAction(this.TableId, "RowUpSyncNoFail"));
            actions.Add(CreateInpLovDialogActionDef());
            actions.Add(new ComponentAction(this.TableId, "RowDownSync"));
            actionSet.Actions = actions.ToArray();

            return actionSet;
        }

        internal const string ListOfValuesPlaceholderPage = "/placeholder";

        internal const string MdlpAutomationId = "_adfdi_mdlp_dialog_automation_id";

        private static Dialog CreateInpLovDialogActionDef()
        {
            Dialog lovDialogAction = new Dialog(CompDefInit.Default);
            // Comes from the shared constant ListOfValuesPlaceholderPage; GetDialogPage supplies
            // the page actually used.
            lovDialogAction.Page.Page = ListOfValuesPlaceholderPage; 
                // place-holder page value, eventually overwritten by appending query parameters to the input 
                // list of values picker path configured in the runtime configuration

            lovDialogAction.WindowSize = new WindowSize(100, 100); // place-holder window size value, eventually overwritten by
                                                                   // picker dialog window size configured in runtime configuration
            return lovDialogAction;
        }

        private string AddPickerArguments(string currentPagePath)
        {
            string arguments = CreatePickerArguments();
            string separator;
            // For example, "/lov" becomes "/lov?bindings=..." and "/lov?x=1" becomes
            // "/lov?x=1&bindings=...".
            if (currentPagePath.IndexOf("?", StringComparison.OrdinalIgnoreCase) != -1) {
                separator = "&";
            }
            else {
                separator = "?";
            }

            return currentPagePath + separator + arguments;
        }

        private string CreatePickerArguments()
        {
            string nodeArgument = this.NodeDefName;
            // With node "Emp" and locale "fr", the result is
            // "bindings=B&tree=T&lov=A&node=Emp&locale=fr"; without them, it ends at "lov=A".
            string nodeQueryParam = nodeArgument == null ? string.Empty : "&node=" + nodeArgument;

            // I18N: Locale: should be set to default locale of the browser if none configured.
            string locale = this.Configuration.InputListOfValuesPickerLocale;
            string localeQueryParam = string.IsNullOrEmpty(locale) ? string.Empty : "&locale=" + locale;
            
            return StringHelper.SafeFormat("bindings={0}&tree={1}&lov={2}{3}{4}",
                this.RuntimeWorksheet.BindingContainer.Id,
                this.TreeId,
                this.AttrId,
                nodeQueryParam,
                localeQueryParam);
        }
        #endregion

        #region Misc calculated private properties

        private RuntimeConfiguration Configuration {
            get { return RuntimeWorksheet.Controller.Configuration; }
        }

        private bool IsInpLovPickerEnabled {
            get { return this.Configuration.IsInputListOfValuesPickerEnabled; }
        }

        private RTColumn Column {
            // Relies on Owner being an RTColumn, which the constructor requires.
            get { return (RTColumn)Owner; }
        }

        private RTTable Table {
            get { return Column.Table; }
        }

        private string TableId {
            get { return Table.Id; }
        }

        private string TreeId {
            get { return Table.TreeBinding.Id; }
        }

        private string NodeDefName {
            get;
            set;
        }

        private string AttrId {
            get {
                // Dynamic columns take the attribute id from the column's dynamic properties; all
                // other columns take it from the value expression.
                if (IsDynamic) {
                    return Column.DynamicProperties.AttributeId;
                } else {
                    return ValueExpression.TableAttributeId;
                }
            }
        }

        private ExcelRange Target {
            get;
            set;
        }

        #endregion
    }
}
