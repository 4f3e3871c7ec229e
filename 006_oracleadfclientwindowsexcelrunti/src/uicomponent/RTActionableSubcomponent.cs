using System;
using oracle.adf.client.windows.common_internal;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.worksheet;
using log = oracle.adf.client.windows.common.logging.Logger;


namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
  /// <summary>
  /// Represents the runtime version of a RTActionSetSupport  component  - which are sub-components for 
  /// runtime components that actually support invocation of action sets. 
  /// RTCellComponent, RTTable and RTTableColumn fall into this category.
  /// </summary>
  internal abstract class RTActionableSubcomponent : RTSubcomponent, IEventListener
  {
    private ActionSet m_actionSetDef;

    private bool m_doubleClickIsHooked;

    protected RTActionableSubcomponent(RuntimeWorksheet runtimeWorksheet, ISubcomponentOwner owner)
      : base(runtimeWorksheet, owner)
    {
    }

    public override void Bind()
    {
      if (ActionSet == null && IsActionable(m_actionSetDef))
      {
        ActionSet = new RTActionCollection(RuntimeWorksheet, m_actionSetDef, this);
        ActionSet.Bind();
      }

      HookEvents();
    }

    internal override void Terminate()
    {
      UnhookEvents();
    }

    /// <summary>
    /// Initialize actions from the component definition.
    /// </summary>
    protected virtual void InitializeActions(ActionSet actionSet)
    {
      InternalInitializeActions(actionSet);
    }

    private void InternalInitializeActions(ActionSet actionSetDef)
    {
      m_actionSetDef = actionSetDef;
    }

    private void HandleWorksheetBeforeDoubleClick(object sender, CancelRangeEventArgs e)
    {
      if (ProcessBeforeDoubleClick(e.Target))
      {
        e.Cancel = true;
      }
    }

    private bool ProcessBeforeDoubleClick(ExcelRange target)
    {
      int row = target.SheetRow;
      RTColumn rtCol = Owner as RTColumn;

      if (rtCol != null)
      {
        RTBaseTable table = rtCol.BaseTable;

        if (!table.IsSheetRowInDataRows(row))
          return false;

        table.RowOffset = table.GetRowOffsetFromSheetRow(row);
      }

      if (!IsActionSetEnabled(target))
        return false;

      ExcelRange activeCell = CellOrigin;
      if (activeCell == null)
        return false;

      int col = target.SheetColumn;

      if (activeCell.SheetColumn != col)
        return false;

      //the testing for rows varies depending on whether the owner is a table column or not - and kind of hokey
      if (rtCol == null && (activeCell.SheetRow != row))
        return false;

      LogUserGesture(target);
      InvokeActionSet(target);
      return true;
    }

    internal virtual void InvokeActionSet(ExcelRange target)
    {
      ActionSet.Invoke(target, null);
    }
    internal bool IsActionSetEnabled(ExcelRange target)
    {
      if (ActionSet == null)
        return false;

      RTColumn rtCol = Owner as RTColumn;

      return rtCol == null || rtCol.CanInvokeAction(this, target);
    }

    internal static bool IsActionable(ActionSet actionSetDef)
    {
      return actionSetDef != null && ((actionSetDef.Actions != null && actionSetDef.Actions.Length > 0) ||
                                      ((actionSetDef.Alert != null) && (actionSetDef.Alert.Enabled)));
    }

    #region IEventListener

    /// <summary>
    /// This method will only attach doubleclick event handler once.
    /// Event is only attached when component definition indicates that
    /// it handles actions. 
    /// </summary>
    public virtual void HookEvents()
    {
      // no need to hook up the events again if already initialized
      if (m_doubleClickIsHooked || ActionSet == null)
        return;

      RuntimeWorksheet.Worksheet.BeforeDoubleClick += HandleWorksheetBeforeDoubleClick;
      m_doubleClickIsHooked = true;
    }

    public virtual void UnhookEvents()
    {
      if (m_doubleClickIsHooked)
      {
        RuntimeWorksheet.Worksheet.BeforeDoubleClick -= HandleWorksheetBeforeDoubleClick;
        m_doubleClickIsHooked = false;
      }
    }

    #endregion IEventListener

    protected RTActionCollection ActionSet { get; private set; }

    private void LogUserGesture(ExcelRange target)
    {
      Type theType = Owner.GetType();
      if (theType.Equals(typeof(RTColumn)))
      {
        log.CommonLogger.LogInfo("User invoked a double click action set; Table Column: {0} ({1})", ((RTColumn)Owner).Id, target?.AbsoluteAddress);
      }
      else if (theType.Equals(typeof(RTCellInputText)) || theType.Equals(typeof(RTCellOutputText)))
      {
        log.CommonLogger.LogInfo("User invoked a double click action set; Cell Component Id: {0} ({1})", ((RTCellComponent)Owner).Id, target?.AbsoluteAddress);
      }
      else
      {
        log.CommonLogger.LogInfo("Unexpected Owner: {0} for double click action set ({1})", theType, target?.AbsoluteAddress);
      }
    }
  }
}
