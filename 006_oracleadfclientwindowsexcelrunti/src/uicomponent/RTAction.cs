/*
 * Base for a single step in an action set. Each step holds its worksheet, its metadata and the
 * owning RTActionCollection, which runs the steps in order and acts on the result of each Invoke.
 */
using oracle.adf.client.windows.excel.common.compdef;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
    internal abstract class RTAction : IBindable
    {
        internal DIWorksheet m_diSheet;
        private RTActionCollection m_parent;
        private Action m_mdAction;

        public enum ActionResult
        {
            Succeeded,
            Failed,
            Aborted
        }

        /// <summary>
        /// The collection stops the run on Aborted without any follow-up handling, and on any
        /// result other than Succeeded it records the whole run as failed.
        /// </summary>
        public abstract ActionResult Invoke();

        /// <summary>
        /// The collection asks this only when it holds exactly one action; a true answer then stops
        /// the sheet's existing errors from being cleared before the run.
        /// </summary>
        internal abstract bool IsExemptFromErrorProcessing();

        /// <summary>
        /// Being private, this forces derived actions to supply a worksheet, metadata and a parent
        /// collection.
        /// </summary>
        private RTAction()
        {
        }

        protected RTAction(DIWorksheet diSheet, Action mdAction, RTActionCollection parent)
        {
            m_diSheet = diSheet;
            m_mdAction = mdAction;
            m_parent = parent;
        }

        protected Action Action
        {
            get
            {
                return m_mdAction;
            }
        }

        public RTActionCollection ActionSet
        {
            get
            {
                return m_parent;
            }
        }

        public virtual void Bind()
        {
        }

        /// <summary>
        /// The collection calls this before it checks whether a model sync is pending for this
        /// step.
        /// </summary>
        public virtual void PreSyncModel()
        {
        }

        protected bool IsRowLevel
        {
            get
            {
                // True only when the owning collection belongs to a clickable component that is
                // itself owned by an RTColumn; every other owner gives false.
                RTClickableComponent clickableParent = ActionSet.Owner as RTClickableComponent;
                if (clickableParent != null && clickableParent.Owner is RTColumn)
                {
                    return true;
                }

                return false;
            }
        }

        internal abstract bool NeedsServerRowPositioning { get; }

        internal virtual bool SupportsIncrementalProgress
        {
            get
            {
                return false;
            }
        }

        internal virtual string DetailStatusMessage
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// The type name is what appears in the collection's verbose "invoking action" log lines.
        /// </summary>
        public override string ToString()
        {
            return GetType().Name;
        }
    }
}
