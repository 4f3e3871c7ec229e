/*
 * Runtime action that invokes a server action binding, found by ID in the worksheet's binding
 * container. Bind resolves the binding and the optional status message expression. Invoke returns
 * Aborted if no binding was found, and otherwise clears the container's exceptions, runs the
 * action and returns Failed if any exceptions were recorded during the run. Row-level scope sets
 * both the positioning flag and the row-model flag.
 */
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.expression;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.excel.runtime.worksheet;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
  /// <summary>
  /// Encapsulate binding action at the server
  /// </summary>
  internal sealed class RTADFmAction : RTAction
  {
    internal RTADFmAction(RuntimeWorksheet runtimeWorksheet, ADFmAction mdAction, RTActionCollection parent)
      : base(runtimeWorksheet, mdAction, parent)
    {
      m_id = mdAction.ActionID;
      // The status message expression exists only for actions built from a definition;
      // DetailStatusMessage depends on this field.
      m_detailStatusMessageExpression = CreateRTLabelExpression(mdAction.DetailStatusMessage, "ADFmAction.DetailStatusMessage");
    }

    /// <summary>
    /// Constructor for Grid - where there is no worksheet definition to associate with actions.
    /// </summary>
    /// <param name="runtimeWorksheet">
    /// The parent runtime worksheet
    /// </param>
    /// <param name="actionID">
    /// the actionID
    /// </param>
    public RTADFmAction(RuntimeWorksheet runtimeWorksheet, ActionBindingID actionID)
      : base(runtimeWorksheet, null, null)
    {
      // With no definition and no parent, this action has no status expression, so
      // DetailStatusMessage falls back to the generic server-action text.
      m_id = actionID;
    }

    public override void PreSyncModel()
    {
      if (null != m_action)
      {
        // Once the binding is resolved, the parent set is told that it needs no model sync for
        // this action.
        ActionSet.NeedsSyncModel = false;
      }
    }

    // invoke the adf action
    public override ActionResult Invoke()
    {
      if (null == m_action)
      {
        Logger.CommonLogger.LogVerbose("Bind failed(?), aborting Invoke: {0}", this);
        // A missing binding is reported as Aborted rather than Failed, so callers can tell an
        // action that never ran from one that failed.
        return ActionResult.Aborted;
      }
      // reset any exceptions
      BindingContainer bindcontainer = m_action.BindingContainer;
      // Earlier exceptions are cleared first, so HasExceptions reflects only this invocation.
      bindcontainer.ClearExceptions();
      // invoke action binding
      m_action.Invoke(true, true);
      // check for errors
      if (bindcontainer.HasExceptions)
      {
        // Failure is detected only through the container's recorded exceptions; Invoke itself
        // returns no status.
        return ActionResult.Failed;
      }
      return ActionResult.Succeeded;
    }

    public override void Bind()
    {
      // Resolved on every Bind call; if no binding is found, later Invoke calls return Aborted.
      m_action = (CtrlActionBinding)UIComponentUtils.FindControlBinding(RuntimeWorksheet.BindingContainer, m_id, typeof(CtrlActionBinding));
      if (m_detailStatusMessageExpression != null)
      {
        m_detailStatusMessageExpression.Bind();
      }
      base.Bind();
    }

    public override string ToString()
    {
      if (m_action != null)
      {
        // Prints a bound action as "containerId.bindingId"; otherwise it prints the raw ID or the
        // type name.
        return (m_action.BindingContainer.Id + "." + m_action.Id);
      }
      else if (m_id != null)
      {
        return m_id.ID;
      }
      return base.ToString();
    }

    #region Friendly

    /// <summary>
    /// The action representing the action being invoked
    /// </summary>
    internal CtrlActionBinding ActionBinding
    {
      get { return m_action; }
    }

    internal override bool IsExemptFromErrorProcessing()
    {
      return false;
    }

    internal override bool NeedsServerRowPositioning
    {
      // Row-level actions need the server row in place and can change the loaded row; actions
      // above row level need neither.
      get { return IsRowLevel; }
    }

    internal override bool ChangesRowModel
    {
      get { return IsRowLevel; }
    }

    internal override string DetailStatusMessage
    {
      get
      {
        return m_detailStatusMessageExpression == null ?
          StatusResources.ServerAction
          : m_detailStatusMessageExpression.Value;
      }
    }

    /// <summary>
    /// All RTADFmAction objects are server side actions
    /// </summary>
    public override bool IsServerAction
    {
      get { return true; }
    }

    #endregion

    #region Members

    CtrlActionBinding m_action;
    ActionBindingID m_id;

    /// <summary>
    /// Contains the string expression designed to provide a special
    /// detail message for sending to the progress UI
    /// </summary>
    RTLabelExpression m_detailStatusMessageExpression;

    #endregion
  }
}
