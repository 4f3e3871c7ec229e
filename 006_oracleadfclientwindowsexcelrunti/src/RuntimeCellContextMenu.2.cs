/*
 * Adds one cell context menu command that runs the action set of the actionable component under
 * the selection. The base menu calls AddMenuItems to register the command, IsMenuAppropriate to
 * decide whether it applies to the right-clicked range, and InvokeCommand when the user picks it.
 * Both checks find the active runtime worksheet through the controller and ask its component
 * manager for the actionable subcomponent.
 */
using System;

using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.uicomponent;
using oracle.adf.client.windows.excel.runtime.worksheet;
using oracle.adf.client.windows.common.diagnostics;
using oracle.adf.client.windows.common.ui;
using System.Windows.Forms;

namespace oracle.adf.client.windows.excel.runtime
{
  internal sealed class RuntimeCellContextMenu : CellContextMenu
  {
    internal RuntimeCellContextMenu(ExcelController controller)
      : base(controller.Workbook)
    {
      Controller = controller;
    }

    private ExcelController Controller { get; set; }

    /// <summary>
    /// Only the one registered command name is handled, because AddMenuItems registers nothing
    /// else; any other name throws.
    /// </summary>
    protected override void InvokeCommand(string commandName)
    {
      if (commandName == InvokeActionSetCommand)
      {
        InvokeActionSet();
        return;
      }
     
      throw new ArgumentOutOfRangeException("commandName", commandName);
    }

    protected override void AddMenuItems()
    {
      AddContextMenuItem(InvokeActionSetCommand, res.RTResources.ContextMenuInvokeActionSet); 
    }

    /// <summary>
    /// Returns false when there is no active runtime worksheet, or no actionable subcomponent with
    /// an enabled action set covers the target, so the command is offered only where
    /// InvokeActionSet can run.
    /// </summary>
    protected override bool IsMenuAppropriate(ExcelRange target)
    {
      RuntimeWorksheet ws = Controller.RuntimeWorksheets.GetActiveWorksheet();

      if (ws == null)
      {
        Logger.CommonLogger.LogVerbose("Cannot obtain active worksheet.");
        return false;
      }

      RTActionableSubcomponent actionable = ws.ComponentManager.GetActionableSubcomponent(target);
      return actionable != null && actionable.IsActionSetEnabled(target);
    }

    /// <summary>
    /// Gets the selected cell, finds the Actionable subcomponent that it is a part of,
    /// and invokes it's actionset if there is one.
    /// </summary>
    private void InvokeActionSet()
    {
      // we specifically do not use the context menu's target range, since in
      // the case when mutiple cells are selected, Excel will give us the range
      // where the right click originated from. So far the most reliable way
      // to get around this is to ignore the passed in range entirely, which
      // means this command is unavailable under these circumstances (since Enabled
      // follows IsMenuAppropriate exactly)
      ExcelRange range = ExcelApplication.Instance.GetActiveRange();

      RuntimeWorksheet ws = Controller.RuntimeWorksheets.GetActiveWorksheet();

      if (ws == null)
      {
        Logger.CommonLogger.LogVerbose("Cannot obtain active worksheet.");
        return;
      }

      RTActionableSubcomponent actionable = ws.ComponentManager.GetActionableSubcomponent(range);

      if (actionable == null || !actionable.IsActionSetEnabled(range))
      {
        // this shouldn't happen since the control should be disabled, but just in case...
        MsgUtils.Alert(
          res.RTResources.ContextMenuInvokeActionSetNotFound, 
          res.RTResources.ContextMenuInvokeActionSet,
          MessageBoxIcon.Warning);
        return;
      }

      actionable.InvokeActionSet(range);
    }

    /// <summary>
    /// Command key that ties the menu item added in AddMenuItems to the branch in InvokeCommand;
    /// both must use this same value.
    /// </summary>
    private const string InvokeActionSetCommand = "_adfdi_InvokeActionSetCommand";
  }
}
