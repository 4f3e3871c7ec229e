/*
 * Runs a component's actions when the user double-clicks its cell. InitializeActions must store
 * the action set before Bind is called. Bind then builds and binds the action collection once, and
 * only when the set has actions or an enabled alert, and subscribes to the worksheet's
 * BeforeDoubleClick. Each double-click on the sheet goes through ProcessBeforeDoubleClick, which
 * decides whether the target belongs to this component. If it does, the actions are invoked and
 * the event is marked cancelled. Terminate unsubscribes.
 */
using System;
using oracle.adf.client.windows.common_internal;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.excel.common.compdef;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
  /// <summary>
  /// Represents an UI component that displays some value (typically a cell value) 
  /// and may invoke an action through double-clicking the cell.
  /// </summary>
  internal abstract class RTClickableComponent : RTCellComponent, IEventListener
  {
    protected RTClickableComponent(DIWorksheet diSheet, ICellComponent owner, IUpdateModel parent)
      : base(diSheet, owner)
    {
      m_parent = parent;
    }

    public override void Bind()
    {
      if (m_actions == null)
      {
        if ( (m_actionSet.Actions != null && m_actionSet.Actions.Length > 0) || 
             (m_actionSet.Alert != null && m_actionSet.Alert.Enabled) )
        {
          m_actions = new RTActionCollection(m_diSheet, m_actionSet, this);
          m_actions.Bind();
        }
      }
      if (m_actions != null)
      {
        // Without actions nothing is subscribed, and the handler never runs.
        HookEvents();
      }
    }

    public override void Terminate()
    {
      TerminateClickHandler();
    }

    protected virtual void InitializeActions(ActionSet actionSet)
    {
      m_actionSet = actionSet;
    }

    protected virtual void TerminateClickHandler()
    {
      UnhookEvents();
    }

    private void HandleWorksheetBeforeDoubleClick(object sender, CancelRangeEventArgs e)
    {
      if (this.ProcessBeforeDoubleClick(e.Target))
      {
        e.Cancel = true;
      }
    }

    private bool ProcessBeforeDoubleClick(ExcelRange target)
    {
      int targetSheetRow = target.SheetRow;
      RTTableComponent tableComponent;
      // For a table column the double-clicked row must be a data row. The table's RowOffset is
      // moved to that row before the remaining checks, so it stays moved even when a later check
      // returns false.
      if (this.Owner is RTColumn)
      {
        tableComponent = ((RTColumn)this.Owner).Parent.Parent;
        if (!tableComponent.IsSheetRowInDataRows(targetSheetRow)) return false;
        tableComponent.RowOffset = tableComponent.GetRowOffsetFromSheetRow(targetSheetRow);
      }
      if (!this.IsActionSetEnabled(target)) return false;
      ExcelRange cellOrigin = this.CellOrigin;
      if (cellOrigin == null) return false; // coming from a dynamic table or tree that's out of scope.
      // must be the same column:
      if (cellOrigin.SheetColumn != target.SheetColumn) return false;
      // A value in a table column: always do it.
      // A static outlying cell: must be in the same row.
      if ( (m_parent is RTColumnCollection == false) && 
           cellOrigin.SheetRow != targetSheetRow) return false;
      // Reached when the column matches and, for a cell outside a column collection, the row
      // equals the origin row. For example, an origin cell in row 5 accepts a double-click only in
      // row 5 of the same column, while a table column accepts any data row.
      InvokeActionSet();
      return true;
    }

    internal void InvokeActionSet()
    {
      if (m_parent is RTColumnCollection)
      {
        m_actions.Invoke(m_parent as RTColumnCollection);
      }
      else
      {
        m_actions.Invoke();
      }
    }

    internal bool IsActionSetEnabled(oracle.adf.client.windows.excel.om.api.ExcelRange target)
    {
      if (m_actions == null)
      {
        return false;
      }

      // Outside a column collection, an existing action collection is always enabled; inside one,
      // the owner decides for this target.
      return (m_parent is RTColumnCollection == false) || m_owner.CanInvokeAction(this, target);
    }

    #region IEventListener Members

    public void HookEvents()
    {
      // Only one sink for Worksheet.BeforeDoubleClick allowed
      if (m_doubleClickIsHooked)
      {
        return;
      }
      // The flag keeps the handler subscribed only once, because each extra subscription would run
      // the actions again on the same double-click.
      m_diSheet.Worksheet.BeforeDoubleClick += new System.EventHandler<CancelRangeEventArgs>(this.HandleWorksheetBeforeDoubleClick);
      m_doubleClickIsHooked = true;
    }

    public void UnhookEvents()
    {
      // Very important: no need to unhook more than once.
      // Preventing this to happen is not straightforward.
      if (!m_doubleClickIsHooked)
      {
        return;
      }
      // Removing a newly created delegate works because delegates compare equal by target and
      // method.
      m_diSheet.Worksheet.BeforeDoubleClick -= new System.EventHandler<CancelRangeEventArgs>(this.HandleWorksheetBeforeDoubleClick);
      m_doubleClickIsHooked = false;
    }

    #endregion

    /// <summary>
    /// Container - namely, event sink
    /// </summary>
    private IUpdateModel m_parent;

    private ActionSet m_actionSet;
    private RTActionCollection m_actions;
    private bool m_doubleClickIsHooked = false;
  }
}
