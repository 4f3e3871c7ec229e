/*
 * Wraps one server-side action binding so it can run inside a sheet's action collection or inside
 * an action set. Either constructor only records the action binding ID. Bind later resolves that
 * ID to a CtrlActionBinding in the sheet's binding container and binds the optional status-message
 * expression. Invoke then runs the binding and reports Succeeded, Failed or Aborted, while
 * DetailStatusMessage supplies the text shown while it runs. Bind must come before Invoke,
 * PreSyncModel and the binding-based ToString, because each of them tests the resolved binding.
 */
using System;
using System.Diagnostics;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.excel.runtime.expression;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
    /// <summary>
    /// encapsulate an ADFm Action private to RTApplication (also see RTValueAction)
    /// </summary>
    /// <remarks>
    /// RTAction is created differently (eg. RTTable.CreateActions) than how RTADFmAction is created (RTActionSet.CreateActions)
    /// to support ActionSets, so we'll just overload a constructor and put both under the RTAction hierarchy
    /// </remarks>
    [DebuggerDisplay("Id = {Id}")]
    internal sealed class RTADFmAction : RTAction
    {
        /// <summary>
        /// Null until Bind finds the binding, and it stays null if no binding of that ID and type
        /// exists, in which case Invoke aborts.
        /// </summary>
        private CtrlActionBinding m_action;
        private ActionBindingID m_id;
        /// <summary>
        /// Created only when the metadata carries a non-empty message; otherwise
        /// DetailStatusMessage falls back to a resource string.
        /// </summary>
        private RTLabelExpression m_detailStatusMessageExpression;

        internal RTADFmAction(DIWorksheet diSheet, ADFmAction mdAction, RTActionCollection parent)
            : base(diSheet, mdAction, parent)
        {
            m_id = mdAction.ActionID;

            // resolve the expression here, the owning DIWorksheet doesn't get initialized until later version
            if (mdAction.DetailStatusMessage != null && !string.IsNullOrEmpty(mdAction.DetailStatusMessage.Value))
            {
                m_detailStatusMessageExpression = new RTLabelExpression(diSheet, this, mdAction.DetailStatusMessage);
                m_detailStatusMessageExpression.PropertyName = "ADFmAction.DetailStatusMessage";
            }
        }

        /// <summary>
        /// this constructor supports creating RTADFmActions from ActionBindingIDs (which is needed by ActionSet),
        /// as opposed to from ADFmAction like the constructor above
        /// </summary>
        public RTADFmAction(DIWorksheet diSheet, ActionBindingID actionID)
            : base(diSheet, null, null)
        {
            // No metadata is passed to the base here, so no status-message expression is built and
            // DetailStatusMessage always returns the default text.
            m_id = actionID;
        }

        #region Overrides

        public override void PreSyncModel()
        {
            if (m_action != null)
            {
                // Only a bound action clears the set's NeedsSyncModel flag; an unbound one leaves
                // the flag unchanged.
                ActionSet.NeedsSyncModel = false;
            }
        }

        public override ActionResult Invoke()
        {
            if (m_action == null)
            {
                Logger.CommonLogger.LogVerbose("Bind failed(?), aborting Invoke: {0}", this);
                return ActionResult.Aborted;
            }

            BindingContainer bindingContainer = m_action.BindingContainer;
            // Clearing first means HasExceptions below reflects only failures raised by this
            // invocation, not leftovers from earlier calls on the same container.
            bindingContainer.ClearExceptions();
            m_action.Invoke(true, true);

            // for now, we'll just return one big ADFmAction failure.  For various reasons this action
            // may not execute (Enabled == false, ReadOnly && !AlwaysAllowExec) so don't distinguish
            // the failure
            if (bindingContainer.HasExceptions)
            {
                return ActionResult.Failed;
            }

            return ActionResult.Succeeded;
        }

        public override void Bind()
        {
            // The lookup is by ID and required type and may return null, which Invoke and ToString
            // both handle.
            m_action = (CtrlActionBinding)UIComponentUtils.FindControlBinding(m_diSheet.BindingContainer, m_id, typeof(CtrlActionBinding));

            // bind ADFmAction label if specified
            if (m_detailStatusMessageExpression != null)
            {
                m_detailStatusMessageExpression.Bind();
            }

            // The base Bind runs last, after this action's own binding and expression have been
            // resolved.
            base.Bind();
        }

        public override string ToString()
        {
            if (m_action != null)
            {
                // Example: container "PageDef" and action "Commit" give "PageDef.Commit".
                return m_action.BindingContainer.Id + "." + m_action.Id;
            }
            else if (m_id != null)
            {
                return m_id.ID;
            }

            return base.ToString();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Get the datamanager CtrlActionBinding for our RTADFmAction
        /// </summary>
        internal CtrlActionBinding ActionBinding
        {
            get { return m_action; }
        }

        /// <summary>
        /// ADF actions should never be exempt from error processing (see RunActions for where this gets passed in as false)
        /// </summary>
        internal override bool IsExemptFromErrorProcessing()
        {
            return false;
        }

        internal override bool NeedsServerRowPositioning
        {
            // Row-level actions need the server row positioned before they run; other actions do
            // not.
            get { return IsRowLevel; }
        }

        #endregion

        internal override string DetailStatusMessage
        {
            get
            {
                // we will run into many cases, especially for RTADFmActions derived from ADFmActionSets, 
                // without the DetailStatusMessage populated in the component file.
                if (m_detailStatusMessageExpression == null)
                {
                    return StatusResources.ServerAction;
                }

                // otherwise return the evaluated expression
                return m_detailStatusMessageExpression.Value;
            }
        }
    }
}
