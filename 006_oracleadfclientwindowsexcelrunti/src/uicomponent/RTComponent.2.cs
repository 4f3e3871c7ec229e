using System;
using System.Windows.Forms;

using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.worksheet;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
    /// <summary>
    /// This is a wrapper class for runtime compoent. This class provides generic 
    ///  runtime api for actions.
    /// </summary>
    internal abstract class RTComponent : IBindable, IDisableable
    {
        #region Properties

        /// <summary>
        /// return the control id for this runtime component
        /// </summary>
        public abstract string Id { get; }

        internal RuntimeWorksheet RuntimeWorksheet { get; private set; }

        protected RTComponent(RuntimeWorksheet runtimeWorksheet)
        {
            RuntimeWorksheet = runtimeWorksheet;
        }

        #endregion Properties

        #region Abstracts and virtuals

        /// <summary>
        /// bind the component's subparts to columns, rows or cell renderings
        /// this mapping is needed for document action handling (cut/copy/paste/delete) etc.
        /// </summary>
        public abstract void Bind();

        /// <summary>
        /// Invoke this component with specified action.
        /// </summary>
        /// <param name="rtAction">the action to invoke.</param>
        /// <returns>the result of the invoked action.</returns>
        public virtual RTAction.ActionResult Invoke(RTComponentAction rtAction)
        {
            // provides throw so that incomplete but wired components will fail
            throw new NotSupportedException();
        }

        /// <summary>
        /// Clear current component's data.
        /// </summary>
        public virtual void ClearData()
        {
            // do nothing
        }

        /// <summary>
        /// Release any resource used by this component.
        /// </summary>
        public virtual void Terminate()
        {
            // does nothing; may override later
        }

        /// <summary>
        /// Get the actionable subcomponent for the given action.
        /// </summary>
        /// <param name="target">the target range of invoked action</param>
        /// <returns>the actionable subcomponet, null if there is none.</returns>
        internal virtual RTActionableSubcomponent GetActionableSubcomponent(ExcelRange target)
        {
            return null;
        }

        /// <summary>
        /// Indicates whether this component should sync to model before acting on filter
        ///  sort or paging action.
        /// </summary>
        internal virtual bool NeedSyncBeforeAction(RTComponentAction action)
        {
            return false;
        }


        #endregion Abstracts and virtuals

        #region IDisableable

        public virtual void Enable()
        {
            // implmented by concrete types
        }

        public virtual void Disable(DisablementMode disableMode)
        {
            // implmented by concrete types
        }

        #endregion IDisableable
    }
}
