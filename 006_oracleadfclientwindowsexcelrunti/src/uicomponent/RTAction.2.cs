/*
 * Abstract base for a runtime action owned by an RTActionCollection. It stores the worksheet, the
 * definition action and the parent set. Subclasses supply Invoke, which reports Succeeded, Failed
 * or Aborted, along with flags that tell callers whether the action needs server row positioning,
 * can change the loaded row, is a server action, or is exempt from error processing. IsRowLevel
 * derives the action's scope from its ownership chain, and CreateRTLabelExpression lets subclasses
 * build label expressions owned by this action.
 */
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.compdef.cache;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.expression;
using oracle.adf.client.windows.excel.runtime.worksheet;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
  /// <summary>
  /// To encapsulate adf binding action at the server
  /// </summary>
  internal abstract class RTAction : IBindable
  {
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="runtimeWorksheet">
    /// The parent runtime worksheet
    /// </param>
    /// <param name="mdAction">
    /// The model def action
    /// </param>
    /// <param name="parent">
    /// the parent actionSet
    /// </param>
    protected RTAction(RuntimeWorksheet runtimeWorksheet, Action mdAction, RTActionCollection parent)
    {
      // These three values are set only here and never change afterwards. Action and ActionSet may
      // be null, as in the grid constructor of RTADFmAction.
      RuntimeWorksheet = runtimeWorksheet;
      Action = mdAction;
      ActionSet = parent;
    }

    /// <summary>
    /// The base Bind does nothing, so subclasses that override it can call it safely.
    /// </summary>
    public virtual void Bind()
    {
    }

    /// <summary>
    /// Invokes the action
    /// </summary>
    /// <returns>
    /// ActionResult
    /// </returns>
    public abstract ActionResult Invoke();

    /// <summary>
    /// Invoked prior to model-sync in order to avoid syncing if possible
    /// </summary>
    public virtual void PreSyncModel()
    {
    }

    internal abstract bool IsExemptFromErrorProcessing();

    /// <summary>
    /// <see cref="Action"/> property. Not all RTActions have associated model def actions.
    /// </summary>
    protected Action Action { get; private set; }

    /// <summary>
    /// <see cref="ActionSet"/> property.
    /// </summary>
    public RTActionCollection ActionSet { get; private set; }

    /// <summary>
    /// <see cref="RuntimeWorksheet"/> property
    /// </summary>
    protected RuntimeWorksheet RuntimeWorksheet { get; private set; }

    /// <summary>
    /// Determines whether this action needs the server row
    /// positioning in place before execution, such as Commit.
    /// </summary>
    internal abstract bool NeedsServerRowPositioning { get; }

    /// <summary>
    /// Determines whether this action can modify the row currently
    /// loaded into the client model.
    /// </summary>
    internal abstract bool ChangesRowModel { get; }

    /// <summary>
    /// Determines whether this action operates on a test-level or row-level scope
    /// </summary>
    protected bool IsRowLevel
    {
      get
      {
        // Action belongs to an ADO
        RTActionableSubcomponent actionOwner = ActionSet != null ? ActionSet.Owner as RTActionableSubcomponent : null;
        // The ADO belongs to a column
        if (actionOwner != null && actionOwner.Owner is RTColumn)
        {
          // Row-level only when the owning set belongs to an RTActionableSubcomponent whose own
          // owner is an RTColumn; every other owner gives false.
          return true;
        }

        return false;
      }
    }

    /// <summary>
    /// Determines whether this is a server side action, required to inform the
    /// active data control interaction strategy
    /// </summary>
    public abstract bool IsServerAction { get; }

    // result of invoking the action
    public enum ActionResult
    {
      /// <summary>
      /// The values are fixed at 0, 1 and 2, so they stay stable if they are ever stored or
      /// compared as integers.
      /// </summary>
      Succeeded = 0,
      Failed = 1,
      Aborted = 2
    }

    /// <summary>
    /// Determines whether this action supports incremental progress feedback
    /// mechanisms.  Actions that do support progress interaction should override
    /// DetailStatusMessage to provide a full, friendly string for each iteration.
    /// </summary>
    internal virtual bool SupportsIncrementalProgress
    {
      // Off by default; subclasses that override this to true are expected to also supply
      // DetailStatusMessage.
      get { return false; }
    }

    /// <summary>
    /// Returns a description suitable for display in the status bar for this
    /// cell action.
    /// </summary>
    internal virtual string DetailStatusMessage
    {
      get { return string.Empty; }
    }

    protected RTLabelExpression CreateRTLabelExpression(LabelExpression labelExpression, string contextInfo)
    {
      // Delegates to the collection's static factory and passes this action as the owner of the
      // new expression.
      return RTActionCollection.CreateRTLabelExpression(RuntimeWorksheet, labelExpression, contextInfo, this);
    }

    public override string ToString()
    {
      // By default an action prints as its runtime type name; subclasses override this with more
      // specific text.
      return GetType().Name;
    }

  }
}
