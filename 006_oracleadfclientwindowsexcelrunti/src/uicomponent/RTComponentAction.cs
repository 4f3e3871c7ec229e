/*
 * Ties an action definition to a runtime component found by ID and runs that component's method
 * through it. Bind must run before Invoke: it looks the component up on the sheet and binds an
 * optional detail status message expression, and Invoke aborts when no component was found. The
 * action also tells its action set whether a model sync is needed first, whether server row
 * positioning is needed, whether its errors are handled elsewhere, and what status text and
 * progress reporting it uses, deciding most of these by the method name.
 */
namespace oracle.adf.client.windows.excel.runtime.uicomponent {
    /// <summary>
    /// Represents a runtime component action
    /// </summary>
    internal sealed class RTComponentAction : RTAction {
        #region Ctors
        //-------------------------------------------------------------------------
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="diSheet"></param>
        /// <param name="mdAction"></param>
        /// <param name="parent"></param>
        //-------------------------------------------------------------------------
        internal RTComponentAction(DIWorksheet diSheet,
            oracle.adf.client.windows.excel.common.compdef.ComponentAction mdAction,
            RTActionCollection parent)
            : base(diSheet, mdAction, parent) {
            // The expression is created only for a non-empty message. Otherwise
            // DetailStatusMessage falls back to a fixed text chosen by method name.
            if (mdAction.DetailStatusMessage != null &&
                !string.IsNullOrEmpty(mdAction.DetailStatusMessage.Value)) {
                this.m_detailStatusMessageExpression =
                    new oracle.adf.client.windows.excel.runtime.expression.
                        RTLabelExpression(diSheet, this, mdAction.DetailStatusMessage);
                this.m_detailStatusMessageExpression.PropertyName =
                    "ComponentAction.DetailStatusMessage";
            }
        }
        #endregion

        #region Methods
        //-------------------------------------------------------------------------
        /// <summary>
        /// Invoke action.
        /// </summary>
        //-------------------------------------------------------------------------
        public override ActionResult Invoke() {
            // Null means Bind was not called or did not find the component, so the action reports
            // Aborted instead of throwing.
            if (this.m_component == null) {
                oracle.adf.client.windows.common.logging.Logger.CommonLogger.LogVerbose(
                    "Bind failed(?), aborting Invoke: {0}", this);
                return ActionResult.Aborted;
            }
            
            // A worksheet component with no origin cell counts as succeeded without invoking
            // anything.
            if (this.m_component is RTWorksheetComponent &&
                ((RTWorksheetComponent)m_component).SheetOriginCell == null) {
                return ActionResult.Succeeded; // do not trigger server on an invalid component
            }

            // invoke the component action
            return this.m_component.Invoke(this);
        }

        //-------------------------------------------------------------------------
        // IBindable.Bind
        //-------------------------------------------------------------------------
        public override void Bind() {
            oracle.adf.client.windows.excel.common.compdef.ComponentAction componentAction =
                this.Action as oracle.adf.client.windows.excel.common.compdef.ComponentAction;
            // A missing component is only logged as a warning here. Invoke later returns Aborted
            // for it.
            this.m_component = this.m_diSheet.FindRTComponent(componentAction.ComponentID);

            if (this.m_component == null) {
                // this is valid in some testcases where it should be allowed to continue
                System.String msg = oracle.adf.client.windows.excel.runtime.res.RTErrors.
                    ErrorComponentsCompNotFound.GetMessage(componentAction.ComponentID);
                oracle.adf.client.windows.common.logging.Logger.CommonLogger.LogWarning(msg);
            }

            if (this.m_detailStatusMessageExpression != null) {
                this.m_detailStatusMessageExpression.Bind();
            }
        }

        //-------------------------------------------------------------------------
        public override System.String ToString() {
            oracle.adf.client.windows.excel.common.compdef.ComponentAction ca =
                this.Action as oracle.adf.client.windows.excel.common.compdef.ComponentAction;
            if (ca != null) {
                // Prefers "ComponentID.Method" from the definition, then the bound component's Id.
                return ca.ComponentID + "." + ca.Method;
            }
            if (this.m_component != null) {
                return this.m_component.Id;
            }
            return base.ToString();
        }

        /// <summary>
        /// Only ever sets NeedsSyncModel to true and never clears it, so one action asking for a
        /// sync is enough for the whole set. Once it is set, later actions skip asking their
        /// component.
        /// </summary>
        public override void PreSyncModel() {
            if (!this.ActionSet.NeedsSyncModel &&
                m_component != null && this.m_component.NeedSyncBeforeAction(this)) {
                this.ActionSet.NeedsSyncModel = true;
            }
        }
        #endregion

        #region Properties
        //-------------------------------------------------------------------------
        public oracle.adf.client.windows.excel.common.compdef.ComponentAction ComponentAction {
            get {
                return (this.Action as oracle.adf.client.windows.excel.common.compdef.ComponentAction);
            }
        }
        #endregion

        #region Error Handling

        /// <summary>
        /// Returns true only for DisplayTableErrors or DisplayRowErrors on an RTDataEntryGrid.
        /// Method names are compared exactly and case-sensitively.
        /// </summary>
        internal override bool IsExemptFromErrorProcessing() {
            // Error handling will be taken care of by DisplayTableErrors and DisplayRowErrors.
            if (this.m_component is RTDataEntryGrid) {
                var method = this.ComponentAction.Method;
                if (method.Equals("DisplayTableErrors") || method.Equals("DisplayRowErrors")) {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region Positioning

        /// <summary>
        /// True only for row-level RowDownSync or RowUpSync actions on an RTDataEntryGrid.
        /// </summary>
        internal override System.Boolean NeedsServerRowPositioning{
            get {
                if (!this.IsRowLevel) { return false; }
                if (m_component is RTDataEntryGrid) {
                    var method = ComponentAction.Method;
                    if (method.Equals("RowDownSync") || method.Equals("RowUpSync")) {
                        return true;
                    }
                }
                return false;
            }
        }
        #endregion

        #region Properties

        internal RTComponent Component {
            get {
                return this.m_component;
            }
        }
        #endregion

        #region Incremental Progress

        /// <summary>
        /// Exact, case-sensitive method names for which progress is reported incrementally.
        /// </summary>
        static readonly System.Collections.Generic.HashSet<System.String> MethodsSupportingProgress =
            new System.Collections.Generic.HashSet<System.String>() {
                "Download",
                "DownloadFlaggedRows",
                "DownloadForInsert",
                "Upload",
                "DeleteFlaggedRows"
            };

        internal override System.Boolean SupportsIncrementalProgress {
            get {
                return MethodsSupportingProgress.Contains(ComponentAction.Method);
            }
        }

        /// <summary>
        /// A configured expression is evaluated on every read; otherwise the cached default text is
        /// used.
        /// </summary>
        internal override System.String DetailStatusMessage {
            get {
                if (this.m_detailStatusMessageExpression == null) {
                    return GetDefaultDetailStatusMessage();
                }
                return this.m_detailStatusMessageExpression.Value;
            }
        }

        /// <summary>
        /// Maps the method name to a table status text: Upload, the three download methods, or
        /// DeleteFlaggedRows, and an empty string for any other method. The text is looked up once
        /// and kept in m_defaultDetailStatusMessage. An empty string is cached too, since only null
        /// triggers the lookup.
        /// </summary>
        System.String GetDefaultDetailStatusMessage() {
            if (m_defaultDetailStatusMessage != null) {
                return m_defaultDetailStatusMessage;
            }

            System.String name = ComponentAction.Method;
            System.String msg;

            if (name.Equals("Upload")) {
                msg = oracle.adf.client.windows.excel.runtime.res.StatusResources.TableUpload;
            } else if (name.Equals("Download") || name.Equals("DownloadFlaggedRows") ||
                name.Equals("DownloadForInsert")) {
                msg = oracle.adf.client.windows.excel.runtime.res.StatusResources.TableDownload;
            } else if (name.Equals("DeleteFlaggedRows")) {
                msg = oracle.adf.client.windows.excel.runtime.res.StatusResources.TableDelete;
            } else {
                msg = System.String.Empty;
            }

            m_defaultDetailStatusMessage = msg;
            return m_defaultDetailStatusMessage;
        }
        #endregion

        #region Member variables
        private RTComponent m_component;
        private System.String m_defaultDetailStatusMessage;
        private oracle.adf.client.windows.excel.runtime.expression.RTLabelExpression m_detailStatusMessageExpression;
        #endregion
    }
}
