/*
 * Binds a worksheet list-of-values component to a CtrlListBinding and keeps its cells constrained
 * to the list's values. The component is either a model-driven tree node list or an id-based list.
 * Bind resolves the binding first. SetupDependentLOV then links lists into parent/child chains,
 * and a parent hooks the worksheet Change event once it has a child. When a parent cell changes,
 * child lists are re-constrained from the LOV cache and the change cascades down the chain.
 * Column-owned children are reprocessed across a whole table by the nested DLOVColumnTracker,
 * while sheet-to-model transfer positions the binding from the cell value and clears the
 * children's data.
 */
using oracle.adf.client.windows.common_internal;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.cache;
using oracle.adf.client.windows.excel.runtime.expression;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.excel.runtime.uicomponent.table;
using oracle.adf.client.windows.excel.runtime.worksheet;
using System;
using System.Collections.Generic;
using System.Linq;
using LovType = oracle.adf.client.windows.excel.common.compdef.ListOfValues;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
  /// <summary>
  /// Represents a worksheet list of values.
  /// </summary>
  internal sealed class RTList : RTSubcomponent, IEventListener
  {
    /// <summary>
    /// Set by Bind and null until then; every data path below reads the list through this binding.
    /// </summary>
    private oracle.adf.client.windows.datamanager.CtrlListBinding m_list;
    private Subcomponent m_mdList;
    private bool m_isModelDrivenList;
    /// <summary>
    /// Assigned only by Bind on the model-driven path; it supplies the tree attribute id and
    /// control binding used to match dependencies.
    /// </summary>
    private RTStringExpression m_listExpr;
    private RTStringExpression m_dependsOnListExpr;
    private RTBooleanExpression m_readOnlyExpr;
    /// <summary>
    /// True once the cell has been constrained, so ConstrainCellToList can skip repeat work unless
    /// a reconstrain is forced.
    /// </summary>
    private bool m_isConstrained;
    /// <summary>
    /// Child lists whose values depend on this list; kept in sync with each child's m_dependsOnLOV
    /// by the DependsOnLov setter.
    /// </summary>
    private List<RTList> m_dependentLOVs;
    private RTList m_dependsOnLOV;
    /// <summary>
    /// m_changeEventIsHooked records whether the Change handler is attached; m_hookChangeEvent says
    /// whether it may be attached, and HookEvents needs both to agree.
    /// </summary>
    private bool m_changeEventIsHooked;
    private bool m_hookChangeEvent;
    /// <summary>
    /// Create a new runtime list object
    /// </summary>
    /// <param name="runtimeWorksheet">the worksheet that owns this component</param>
    /// <param name="owner">the list's owner</param>
    /// <param name="mdList">the list definition; a tree node list makes the list model-driven</param>
    public RTList
    (
      RuntimeWorksheet runtimeWorksheet,
      ISubcomponentOwner owner,
      Subcomponent mdList
    )
      : base(runtimeWorksheet, owner)
    {
      this.m_mdList = mdList;
      BooleanExpression readOnlyExpression = null;
      // A TreeNodeList makes the list model-driven; any other definition is cast to the
      // ListOfValues alias, so another subcomponent type would leave a null here.
      if (mdList is TreeNodeList)
      {
        m_isModelDrivenList = true;
        readOnlyExpression = (mdList as TreeNodeList).ReadOnly;
      }
      else
      {
        readOnlyExpression = (mdList as LovType).ReadOnly;
      }
      // The read-only expression is created now but bound only at the end of Bind, after the list
      // binding is resolved.
      m_readOnlyExpr = new RTBooleanExpression(runtimeWorksheet, this, readOnlyExpression, validateOnEveryChange: false);
      m_readOnlyExpr.PropertyName = "ReadOnly";
    }

    /// <summary>
    /// Call this after all control bindings have been initialized.
    /// Takes care of connecting this runtime component with the actual
    /// data to be used for this component, according to the component's definition.
    /// </summary>
    public override void Bind()
    {
      // Clearing the fields first means a second Bind does not keep a binding from an earlier call
      // when it fails partway.
      m_list = null;
      m_listExpr = null;
      m_dependsOnListExpr = null;
      if (m_isModelDrivenList)
      {
        TreeNodeList thisList = m_mdList as TreeNodeList;
        // A model-driven list must name a list expression; each failed step below throws
        // ComponentsInvalidListException carrying the expression text.
        if (thisList == null || thisList.List == null || string.IsNullOrEmpty(thisList.List.Value))
          throw new RTErrors.ComponentsInvalidListException(new object[]{string.Empty});
        m_listExpr = new RTStringExpression(RuntimeWorksheet, this, thisList.List);
        m_listExpr.Bind();
        // The expression must resolve to a hierarchical binding, and its table attribute selects
        // the list binding from that binding.
        CtrlHierBinding iterBinding = m_listExpr.ControlBinding as CtrlHierBinding;
        if (iterBinding == null)
          throw new RTErrors.ComponentsInvalidListException(new object[]{thisList.List.Value});
        string attributeId = m_listExpr.TableAttributeId;
        if (string.IsNullOrEmpty(attributeId))
          throw new RTErrors.ComponentsInvalidListException(new object[]{thisList.List.Value});
        m_list = iterBinding.GetListBinding(attributeId);
        if (m_list == null)
          throw new RTErrors.ComponentsInvalidListException(new object[]{thisList.List.Value});
        // The optional depends-on expression is bound here but linked to another list only later,
        // in SetupDependentLOV.
        if (thisList.DependsOnList != null && !string.IsNullOrEmpty(thisList.DependsOnList.Value))
        {
          m_dependsOnListExpr = new RTStringExpression(RuntimeWorksheet, this, thisList.DependsOnList);
          m_dependsOnListExpr.Bind();
        }
      }
      else
      {
        LovType thisList = m_mdList as LovType;
        string id = thisList.ListID != null ? thisList.ListID.ID : (string) null;
        // An id-based list is looked up in the binding container by its ListID; a missing control
        // and a non-list control raise different errors.
        ControlBinding c = RuntimeWorksheet.BindingContainer.FindControlBinding(id);
        if (c == null)
          throw new RTErrors.ComponentsListNotFoundException(new object[]{id});
        if (c is CtrlListBinding)
        {
          m_list = c as CtrlListBinding;
        }
        else
        {
          throw new RTErrors.ComponentsInvalidListException(new object[]{thisList.ListID});
        }
      }
      // Caps the rows fetched for the list at 251 and still returns rows when that cap is
      // exceeded.
      m_list.RowLimit = 251;
      m_list.ReturnRowsWhenLimitExceeded = true;
      m_readOnlyExpr.Bind();
    }

    internal override void Terminate()
    {
      // Removes the cell validation, then clears m_hookChangeEvent before unhooking so HookEvents
      // cannot reattach the handler, and finally detaches from any parent list.
      ExcelRange cell = CellOrigin;
      if (cell != null)
      {
        cell.DeleteValidation();
      }
      m_hookChangeEvent = false;
      UnhookEvents();
      DependsOnLov = null;
    }

    internal override bool TransferSheetDataToModel(object cellValue, bool changesOnly)
    {
      if (m_list == null)
        return false;
      // Only a literal read-only expression that evaluates true blocks the transfer; a computed
      // one is not checked here.
      if (m_readOnlyExpr.IsLiteralExpression && m_readOnlyExpr.Value)
        return false;
      bool transferred = false;
      // When this list depends on another and the binding container has pending changes,
      // changesOnly is forced to false so the value is always pushed.
      if (m_dependsOnLOV != null && ((StreamAsXml) RuntimeWorksheet.BindingContainer).HasPendingChanges)
        transferred = SetModelPositionFromCellValue(cellValue, false);
      else
        transferred = SetModelPositionFromCellValue(cellValue, changesOnly);
      if (!transferred)
        return false;
      if (!HasDependentLOVs)
        return true;
      // After a successful transfer each child's list data is cleared, so its values are reloaded
      // against the new parent value.
      foreach (RTList rtList in m_dependentLOVs)
        rtList.ListBinding.ClearData();
      return true;
    }

    /// <summary>
    /// The current binding value converted to a US-format string with the list's data type.
    /// </summary>
    internal override object ModelData => (object) CellValueHelper.GetUSString(m_list.CurrentValue, m_list.DataType, m_list.Id);

    internal override void TransferModelDataToSheet()
    {
      // Always forces a reconstrain, and the cache item is refreshed rather than taken from cache.
      ConstrainCellToList(false, true);
    }

    public void ConstrainCellToList(bool fromCache, bool forceReconstrain, bool setCellValue = true)
    {
      // Skips the work when already constrained unless forceReconstrain is set; the LOV cache item
      // does the actual validation and, by default, writes the cell value.
      if (!forceReconstrain && m_isConstrained)
        return;
      Cache.GetLovCacheItem(this, fromCache).ConstrainCellToList(setCellValue);
      this.m_isConstrained = true;
    }

    internal override bool ReadOnly => m_readOnlyExpr.Value;

    public CtrlListBinding ListBinding => m_list;

    public List<RTList> DependentLOVs => m_dependentLOVs;

    internal bool HasDependentLOVs => DependentLOVs != null && DependentLOVs.Count != 0;

    public RTList DependsOnLov
    {
      get => m_dependsOnLOV;
      // Keeps both sides of the link consistent: it leaves the old parent's child list, joins the
      // new parent's list, and points the binding's DependsOnList at the parent binding or at
      // null.
      private set
      {
        if (m_dependsOnLOV == value)
          return;
        if (m_dependsOnLOV != null)
          m_dependsOnLOV.RemoveDependentLOV(this);
        m_dependsOnLOV = value;
        if (m_dependsOnLOV != null)
          m_dependsOnLOV.AddDependentLOV(this);
        m_list.DependsOnList = value == null ? (CtrlListBinding) null : value.m_list;
      }
    }

    /// <summary>
    /// The argument is a candidate parent: when it matches this list's depends-on definition it
    /// becomes DependsOnLov, so this list is added to its children.
    /// </summary>
    private void CheckDependentLOV(RTSubcomponent subcomponent)
    {
      RTList dependentLov = subcomponent as RTList;
      if (dependentLov == null || dependentLov.m_list == null)
        return;
      if (m_isModelDrivenList)
      {
        if (m_dependsOnListExpr == null)
          return;
        string tableAttributeId = m_dependsOnListExpr.TableAttributeId;
        if (!string.IsNullOrEmpty(tableAttributeId))
        {
          // With an attribute id the candidate must be model-driven, its binding id must equal the
          // attribute id, and both expressions must use the same control binding.
          if (!tableAttributeId.Equals(dependentLov.m_list.Id) || !dependentLov.m_isModelDrivenList ||
              m_dependsOnListExpr.ControlBinding.Id !=
              dependentLov.m_listExpr.ControlBinding.Id)
            return;
        }
        else
        {
          // Without an attribute id, the depends-on expression must resolve to a list binding
          // whose id equals the candidate's ListID.
          CtrlListBinding dependsOnBinding = m_dependsOnListExpr.ControlBinding as CtrlListBinding;
          if (dependsOnBinding == null)
            return;
          LovType idList = dependentLov.m_mdList as LovType;
          if (idList == null || idList.ListID == null ||
              string.IsNullOrEmpty(idList.ListID.ID) || !idList.ListID.ID.Equals(dependsOnBinding.Id))
            return;
        }
      }
      else if (dependentLov.m_isModelDrivenList)
      {
        return;
      }
      else
      {
        // An id-based list matches when its DependsOnListID equals the candidate binding's id.
        LovType thisList = m_mdList as LovType;
        if (thisList == null || thisList.DependsOnListID == null ||
            string.IsNullOrEmpty(thisList.DependsOnListID.ID) || !thisList.DependsOnListID.ID.Equals(dependentLov.m_list.Id))
          return;
      }
      if (DependsOnLov == dependentLov)
        return;
      // A list keeps only one parent: a second match or a cycle is logged as misconfiguration and
      // the existing link is left unchanged.
      if (DependsOnLov != null)
      {
        Logger.CommonLogger.LogWarning(RTErrors.WarningDlovMisconfiguration.Message);
        Logger.CommonLogger.LogVerbose("RTList.CheckDependentLOV {0}: dependent LOV {1} already mapped to {2}", ListBinding.Id, dependentLov.ListBinding.Id, DependsOnLov.ListBinding.Id);
      }
      else if (IsCircularDLOVDependency(dependentLov))
      {
        Logger.CommonLogger.LogWarning(RTErrors.WarningDlovMisconfiguration.Message);
        Logger.CommonLogger.LogVerbose("RTList.CheckDependentLOV {0}: Circular dependency defined for dependent LOV {1}", ListBinding.Id, dependentLov.ListBinding.Id);
      }
      else
        DependsOnLov = dependentLov;
    }

    /// <summary>
    /// Follows the candidate's parent chain upward and reports a cycle if it reaches this list. For
    /// example, if this is A and the candidate B already depends on A, linking A to B would close a
    /// loop.
    /// </summary>
    private bool IsCircularDLOVDependency(RTList list) =>
      list.DependsOnLov != null && (list.DependsOnLov == this || IsCircularDLOVDependency(list.DependsOnLov));

    /// <summary>
    /// Called after Bind on every list, so that each list can find its parent among the other bound
    /// lists.
    /// </summary>
    internal void SetupDependentLOV()
    {
      if (m_isModelDrivenList)
      {
        if (m_dependsOnListExpr == null)
          return;
        // A list naming itself as its parent is rejected with a warning.
        if (m_dependsOnListExpr.TableAttributeId == m_listExpr.TableAttributeId)
        {
          Logger.CommonLogger.LogWarning(RTErrors.WarningDlovMisconfiguration.Message);
          Logger.CommonLogger.LogVerbose("RTList.SetupDependentLOV: May not depend on same list");
          return;
        }
      }
      else
      {
        LovType thisList = m_mdList as LovType;
        if (thisList.DependsOnListID == null || string.IsNullOrEmpty(thisList.DependsOnListID.ID))
          return;
        if (thisList.DependsOnListID.ID == thisList.ListID.ID)
        {
          Logger.CommonLogger.LogWarning(RTErrors.WarningDlovMisconfiguration.Message);
          Logger.CommonLogger.LogVerbose("RTList.SetupDependentLOV: May not depend on same list");
          return;
        }
      }
      // For a table column, other columns of the same collection are scanned. The subcomponent
      // that is checked follows whether this list is the column's update or insert subcomponent,
      // and an insert subcomponent is checked only when it differs from the update one.
      if (Owner is RTColumn)
      {
        RTColumn thisColumn = Owner as RTColumn;
        foreach (RTColumn rtColumn in thisColumn.ColumnCollection.Columns)
        {
          if (rtColumn != thisColumn)
          {
            if (thisColumn.UpdateSubcomponent == this)
            {
              CheckDependentLOV(rtColumn.UpdateSubcomponent);
              if (thisColumn.InsertSubcomponent == this && rtColumn.InsertSubcomponent !=
                  rtColumn.UpdateSubcomponent)
                CheckDependentLOV(rtColumn.InsertSubcomponent);
            }
            else
              CheckDependentLOV(rtColumn.InsertSubcomponent);
          }
        }
      }
      else if (!(Owner is RTCellList))
        throw new InvalidOperationException("Unexpected Owner type: " + this.Owner.GetType());
      // Cell lists anywhere on the worksheet are candidates too, except this list's own owner.
      foreach (RTCellComponent cellComponent in RuntimeWorksheet.ComponentManager.CellComponents.Items)
      {
        if (cellComponent is RTCellList && cellComponent != Owner)
          CheckDependentLOV((cellComponent as RTCellList).List);
      }
    }

    /// <summary>
    /// The first child added attaches the worksheet Change handler, because a parent must react to
    /// its own cell edits.
    /// </summary>
    private void AddDependentLOV(RTList LOV)
    {
      if (m_dependentLOVs == null)
        m_dependentLOVs = new List<RTList>();
      m_dependentLOVs.Add(LOV);
      if (!m_changeEventIsHooked)
      {
        m_hookChangeEvent = true;
        HookEvents();
      }
    }

    /// <summary>
    /// Removing the last child drops the list and detaches the handler; removing a list that is not
    /// present changes nothing.
    /// </summary>
    private void RemoveDependentLOV(RTList LOV)
    {
      if (m_dependentLOVs == null)
        return;
      bool removed = m_dependentLOVs.Remove(LOV);
      if (!removed || m_dependentLOVs.Count != 0)
        return;
      m_dependentLOVs = null;
      m_hookChangeEvent = false;
      UnhookEvents();
    }

    /// <param name="ctrlId">id of Adf bc control</param>
    /// <returns>true if column is bound to conrol
    /// false otherwise</returns>
    internal override bool IsBoundToControl(string ctrlId)
    {
      // Returns false for a null or empty id, and also before Bind has set the binding.
      if (string.IsNullOrEmpty(ctrlId))
        return false;

      return m_list != null && ctrlId.Equals(m_list.Id);
    }

    private void HandleWorksheetChange(object sender, RangeEventArgs e)
    {
      // The change is handled with the sheet's protection lifted, because constraining and writing
      // cells modifies the sheet.
      RuntimeWorksheet.Protector.InvokeUnprotected(delegate
        {
          this.DoHandleWorksheetChange(e.Target);
        });
    }

    private void DoHandleWorksheetChange(ExcelRange target)
    {
      var lovCache = Cache;
      bool madeChange = false;
      // Optimized lookup is turned on for the whole change and turned off in finally only if it
      // was this call that turned it on, so a setting made by a caller survives.
      if (!lovCache.OptimizeLookup)
      {
        lovCache.OptimizeLookup = true;
        madeChange = true;
      }

      try
      {
        if (target.IsSingleCell)
        {
          HandleCellChange(target);
        }
        else
        {
          // A multi-area change is split into areas; single cells go straight to HandleCellChange,
          // and larger blocks are clipped to the table column first.
          foreach (ExcelRangeArea changedArea in target.Areas)
          {
            var tmp = changedArea.Range;
            if (tmp == null)
            {
              continue;
            }
            if (tmp.IsSingleCell)
            {
              HandleCellChange(tmp);
            }
            else
            {
              HandleAreaChange(tmp);
            }
          }
        }
      }
      finally
      {
        if (madeChange)
          lovCache.OptimizeLookup = false;
      }
    }

    private void HandleAreaChange(ExcelRange area)
    {
      // Only column-owned lists react to block changes; cell lists ignore them here.
      ExcelRange topLeft = area[0, 0];
      if (topLeft == null)
        return;
      ExcelRange bottomRight = area.GetLowerRightCorner();
      if (bottomRight == null)
        return;
      if (Owner is RTColumn)
      {
        RTColumn thisColumn = Owner as RTColumn;
        ExcelRange firstDataCell = thisColumn.SheetOriginCell;
        // The block must reach below the column origin row and cover the origin column, or there
        // is nothing to do.
        if (firstDataCell == null || bottomRight.SheetRow <= firstDataCell.SheetRow ||
            topLeft.SheetColumn > firstDataCell.SheetColumn || bottomRight.SheetColumn < firstDataCell.SheetColumn)
          return;
        RTBaseTable table = thisColumn.BaseTable;
        int iEndRow = table.TableEndDataRow;
        if (topLeft.SheetRow > iEndRow)
          return;
        // Clips the block to the data rows. For example, with the origin at row 5, a block over
        // rows 2–10 and a table end row of 8, the range is max(2,6)=6 to min(10,8)=8, so rows 6, 7
        // and 8 are handled.
        int dataBegin = Math.Max(topLeft.SheetRow, firstDataCell.SheetRow + 1);
        int dataEnd = Math.Min(bottomRight.SheetRow, iEndRow);
        ExcelWorksheet sheet = RuntimeWorksheet.Worksheet;
        for (ExcelRange cell = sheet.GetCell(dataBegin, firstDataCell.SheetColumn); cell.SheetRow <= dataEnd; cell = cell.GetOffset(1, 0))
        {
          HandleCellChange(cell);
        }
      }
    }

    private void HandleCellChange(ExcelRange cell)
    {
      // For a column-owned list the flag is cleared, so its children go through the per-cell
      // branch with a row-mode check. For a cell list it stays true, so column-owned children get
      // whole-column processing.
      bool forTableColumn = true;
      RTBaseTable table = null;
      int iRow = cell.SheetRow;
      int iCol = cell.SheetColumn;
      if (Owner is RTColumn)
      {
        forTableColumn = false;
        RTColumn dependentColumn = Owner as RTColumn;
        table = dependentColumn.BaseTable;
        ExcelRange cellOrigin = dependentColumn.SheetOriginCell;
        if (cellOrigin == null || iCol != cellOrigin.SheetColumn)
          return;
        if (!table.IsSheetRowInDataRows(iRow))
          return;
        // Moves the table's current row to the edited row before the row mode is checked and the
        // children are updated.
        table.RowOffset = table.GetRowOffsetFromSheetRow(iRow);
        if (!SameRowMode(table.ColumnCollection.RowMode, this))
          return;
      }
      else
      {
        ExcelRange cellOrigin = CellOrigin;
        // A cell list reacts only to an edit of its exact origin cell.
        if (cell == null || cellOrigin == null || iRow != cellOrigin.SheetRow ||
            iCol != cellOrigin.SheetColumn)
          return;
      }
      Logger.CommonLogger.LogVerbose("list value changed, updating dependent lists");
      if (!HasDependentLOVs)
        return;
      foreach (RTList dlov in DependentLOVs)
      {
        if (forTableColumn && dlov.Owner is RTColumn)
        {
          RTColumn dependentColumn = dlov.Owner as RTColumn;
          int iDependentColumn = dependentColumn.SheetOriginColumn;
          // A child column with origin column 0 or with an empty table is skipped.
          if (iDependentColumn == 0)
            continue;
          RTTable table2 = dependentColumn.Table;
          if (table2 == null || table2.RowCount == 0)
            continue;
          ConstrainDLOVColumn(table2, dlov, iDependentColumn);
        }
        else
        {
          // Children of a column-owned list are updated only when they are the subcomponent that
          // is active for the table's row mode.
          if (!forTableColumn && !SameRowMode(table.ColumnCollection.RowMode, dlov))
            continue;
          // The child is reconstrained from cache and then handles its own origin cell, so the
          // update cascades to its children in turn.
          dlov.ConstrainCellToList(true, true);
          dlov.HandleNewListValue();
        }
      }
    }

    private void HandleNewListValue()
    {
      ExcelRange cellOrigin = CellOrigin;
      if (cellOrigin == null)
        return;
      HandleCellChange(cellOrigin);
    }

    public void HookEvents()
    {
      // Attaches the handler at most once, and only while m_hookChangeEvent allows it.
      if (m_changeEventIsHooked || !this.m_hookChangeEvent)
        return;
      this.RuntimeWorksheet.Worksheet.Change += HandleWorksheetChange;
      m_changeEventIsHooked = true;
    }

    public void UnhookEvents()
    {
      if (!m_changeEventIsHooked)
        return;
      this.RuntimeWorksheet.Worksheet.Change -= HandleWorksheetChange;
      m_changeEventIsHooked = false;
    }

    /// <summary>
    /// Inserts dlov just before the first entry that depends on it, or appends it when there is
    /// none. For example, with [A, B] where B depends on X, X is inserted at index 1, giving [A, X,
    /// B], so a parent precedes its child.
    /// </summary>
    internal static void AddOrderedDependency(List<RTList> listDLOV, RTList dlov)
    {
      int index = 0;
      int count = listDLOV.Count;
      for (; index < count; ++index)
      {
        if (listDLOV[index].DependsOnLov == dlov)
          break;
      }
      listDLOV.Insert(index, dlov);
    }

    internal override RTBooleanExpression ReadOnlyExpression => m_readOnlyExpr;

    internal override bool UseOfflineExpressionEvaluation
    {
      set => m_readOnlyExpr.UseOfflineEvaluation = value;
    }

    /// <summary>
    /// m_listExpr is assigned only by Bind on the model-driven path.
    /// </summary>
    internal override string TreeAttributeId => m_listExpr.TableAttributeId;

    public override TzSensitivity CheckTzSensitivity()
    {
      // A list is time-zone sensitive only when its data type can carry time-zone data and the
      // refreshed cache holds at least one item.
      if (!TimeZoneComponentHelper.DataTypeCanHaveTzsd(m_list.DataType))
        return TzSensitivity.NotSensitive;
      return !HasCachedItems()
        ? TzSensitivity.NotSensitive
        : TzSensitivity.DependsOnData;
    }

    /// <summary>
    /// Expects the list to be owned by a column. InsertOnly mode requires the list to be the
    /// column's insert subcomponent, Unknown never matches, and every other mode requires the
    /// update subcomponent.
    /// </summary>
    private static bool SameRowMode(RTBaseTable.RowMode mode, RTList list)
    {
      RTColumn dependentColumn = list.Owner as RTColumn;
      if (mode == RTBaseTable.RowMode.InsertOnly)
      {
        if (dependentColumn.InsertSubcomponent == null || dependentColumn.InsertSubcomponent != list)
          return false;
      }
      else
      {
        if (mode == RTBaseTable.RowMode.Unknown)
          return false;
        if (dependentColumn.UpdateSubcomponent == null || dependentColumn.UpdateSubcomponent != list)
          return false;
      }
      return true;
    }

    private void ConstrainDLOVColumn(RTTable table, RTList dependentList, int sheetColumn)
    {
      // Screen updating is suspended while the whole dependent column is rewritten.
      ExcelApplication.Instance.InvokeWithNoScreenUpdating(
        () =>
        {
          var tracker = new DLOVColumnTracker(table, RuntimeWorksheet.Worksheet, dependentList, sheetColumn);
          tracker.ConstrainDLOVColumn(Cache);
        });
    }

    /// <summary>
    /// Processes a column-owned child list over every table row, together with the children chained
    /// below it. Cells are first collected into per-named-range trackers and then constrained and
    /// reset in batches.
    /// </summary>
    private sealed class DLOVColumnTracker
    {
      /// <summary>
      /// Caches the default value for each named range, so DefaultCellValue is read once per range.
      /// </summary>
      private Dictionary<string, object> m_mapDefaultValues = new Dictionary<string, object>();
      private RTTable m_table;
      private ExcelWorksheet m_sheet;
      private ExcelRange m_rowCacheRange;
      private ExcelRangeReader m_rowCacheReader;
      private int m_changedColumn;
      /// <summary>
      /// A value of 0 means the table has no row-key column, and ConstrainDLOVColumn then does
      /// nothing.
      /// </summary>
      private int m_rowKeyColumn; // location of the row key
      private ExcelRangeReader m_columnReader;
      private LovCacheItem m_lovCacheItem;
      private ExcelRangeTracker m_rtCellsConstrained;
      private ExcelRangeTracker m_rtCellsChanged;
      private RTList m_dependentList;
      private int m_sheetColumn;
      private List<DLOVColumnTracker> m_children;
      public DLOVColumnTracker(RTTable table, ExcelWorksheet sheet, RTList list, int sheetColumn)
      {
        m_table = table;
        m_rowKeyColumn = m_table.RowCacheSheetColumn;
        m_sheet = sheet;
        m_dependentList = list;
        m_sheetColumn = sheetColumn;
      }

      /// <summary>
      /// Child trackers share the parent's table, row-cache reader and changed column, so
      /// InitSharedObjects must run on the root before any child is created.
      /// </summary>
      private DLOVColumnTracker(DLOVColumnTracker parent, RTList dlov, int sheetColumn)
      {
        m_table = parent.m_table;
        m_rowKeyColumn = parent.m_rowKeyColumn;
        m_sheet = parent.m_sheet;
        m_rowCacheRange = parent.m_rowCacheRange;
        m_rowCacheReader = parent.m_rowCacheReader;
        m_changedColumn = parent.m_changedColumn;
        m_sheetColumn = sheetColumn;
        m_dependentList = dlov;
      }

      public void ConstrainDLOVColumn(LovCache lovCache)
      {
        if (m_rowKeyColumn == 0)
          return;
        InitSharedObjects();
        InitColumnObjects(lovCache);
        // Each row-cache row corresponds to one table row; all rows are scanned before any
        // constraint or value is written in batch.
        int rowCount = m_rowCacheReader.CountRows;
        for (int i = 0; i < rowCount; ++i)
        {
          CheckForRowChange(i);
        }
        UpdateRuntimeSheet();
      }

      private bool HasChainedDependencies => m_children != null;

      private void CheckForRowChange(RowCache rowCache, int tableRow)
      {
        // Rows whose mode does not activate this list are skipped, and so are its chained children
        // for that row.
        if (!SameRowMode(rowCache.RowMode, m_dependentList))
          return;
        int sheetRow = m_rowCacheReader.CurrentSheetRowIndex;
        string rangeName = m_lovCacheItem.RangeName;
        // Every matching row is recorded for constraint under the range name of the cache item.
        m_rtCellsConstrained.AppendRange(rangeName, m_sheetColumn, sheetRow, sheetRow);
        m_columnReader.CurrentRowIndex = tableRow;
        object currentValue = m_columnReader.GetColumnValue(0);
        int index;
        // A value that is not among the cached list items marks the row as changed and resolves
        // the default value for its range.
        if (!m_lovCacheItem.FindCellValueInCachedItems(currentValue, out index))
        {
          m_rtCellsChanged.AppendRange(rangeName, m_sheetColumn, sheetRow, sheetRow);
          object objDefaultValue = null;
          if (m_mapDefaultValues.ContainsKey(rangeName))
            objDefaultValue = m_mapDefaultValues[rangeName];
          else
          {
            objDefaultValue = m_lovCacheItem.DefaultCellValue;
            m_mapDefaultValues[rangeName] = objDefaultValue;
          }
          // With chained children the default is written right away, because UpdateDLOVCellValues
          // skips the value write in that case.
          if (HasChainedDependencies)
            m_sheet.GetCell(sheetRow, m_sheetColumn).Value2 = objDefaultValue;
        }
        if (!HasChainedDependencies)
          return;
        foreach (DLOVColumnTracker tracker in m_children)
        {
          tracker.CheckForRowChange(rowCache, tableRow);
        }
      }

      private void CheckForRowChange(int iRow)
      {
        m_rowCacheReader.CurrentRowIndex = iRow;
        // The table row offset is moved only when chained children exist; the row's mode is parsed
        // from the row-key cell text.
        if (HasChainedDependencies)
          m_table.SetRowOffset(iRow);
        RowCache rowCache = new RowCache(m_rowCacheReader.GetColumnValue(0) as string);
        CheckForRowChange(rowCache, iRow);
      }

      private void InitColumnObjects(LovCache lovCache)
      {
        m_lovCacheItem = lovCache.GetLovCacheItem(m_dependentList, true);
        // The column reader is offset from the row-key column. For example, a row key in column 2
        // and a list in column 5 give an offset of 3.
        ExcelRange cell = m_rowCacheRange.GetOffset(0, m_sheetColumn - m_rowKeyColumn);
        m_columnReader = new ExcelRangeReader(cell, 1000);
        m_rtCellsConstrained = new ExcelRangeTracker(ExcelRangeTracker.RangeType.Range);
        m_rtCellsChanged = new ExcelRangeTracker(ExcelRangeTracker.RangeType.Range);
        if (!m_dependentList.HasDependentLOVs)
          return;
        foreach (RTList childList in m_dependentList.DependentLOVs)
        {
          // Child trackers are built only for children in a column of the same table with a
          // non-zero origin column; each child prepares its own children recursively.
          if (childList.Owner is RTColumn ownedColumn)
          {
            int iChildColumn = ownedColumn.SheetOriginColumn;
            if (iChildColumn != 0 && ownedColumn.Table == m_table)
            {
              DLOVColumnTracker child = new DLOVColumnTracker(this, childList, iChildColumn);
              if (m_children == null)
                m_children =
                  new List<DLOVColumnTracker>();
              m_children.Add(child);
              child.InitColumnObjects(lovCache);
            }
          }
        }
      }

      private void InitSharedObjects()
      {
        int iFirstDataRow = m_table.TableStartDataRow;
        int iEndRow = m_table.TableEndDataRow;
        // The row-key column is read from the first to the last data row of the table.
        m_rowCacheRange = m_sheet.GetRange(iFirstDataRow, m_rowKeyColumn, iEndRow, m_rowKeyColumn);
        m_rowCacheReader = new ExcelRangeReader(m_rowCacheRange, 1000);
        RTColumn changedColumn = m_table.ChangedColumn;
        if (changedColumn != null)
          m_changedColumn = changedColumn.SheetOriginColumn;
      }

      private void UpdateRuntimeSheet()
      {
        // Each named range gets one validation call for all recorded cells; an empty name is
        // skipped.
        foreach (string namedRange in m_rtCellsConstrained.Keys)
        {
          ExcelRange range = m_rtCellsConstrained.GetRange(namedRange, m_sheet);
          if (range != null && !string.IsNullOrEmpty(namedRange))
            range.ConstrainListToNamedRange(namedRange);
        }
        foreach (string rangeName in m_rtCellsChanged.Keys)
        {
          ExcelRange range = m_rtCellsChanged.GetRange(rangeName, m_sheet);
          if (range != null)
            UpdateDLOVCellValues(range, m_mapDefaultValues[rangeName]);
        }
        if (!HasChainedDependencies)
          return;
        // Children write their updates after the parent, following the chain order.
        foreach (DLOVColumnTracker tracker in m_children)
        {
          tracker.UpdateRuntimeSheet();
        }
      }

      private void UpdateDLOVCellValues(ExcelRange listChangedRange, object defaultCellValue)
      {
        // Without chained children, all changed cells of a range get the default value in one
        // write; either way, a marker string is placed in the changed column when the table has
        // one.
        if (!HasChainedDependencies)
          listChangedRange.Value2 = defaultCellValue;
        if (m_changedColumn != 0)
          listChangedRange.GetOffset(0, m_changedColumn - m_sheetColumn).Value2 = "▲";
      }
    }

    private LovCache Cache => RuntimeWorksheet.Controller.CacheManager.LovCache;

    public override string ToString()
    {
      var ctrlListBinding = ListBinding;
      if (ctrlListBinding is null)
      {
        return base.ToString();
      }

      var id = ctrlListBinding.Id;
      return !string.IsNullOrWhiteSpace(id) ? id : "null or empty id";
    }

    private bool SetModelPositionFromCellValue(object cellValue, bool changesOnly)
    {
      // Looks the cell value up in the refreshed cache. A found item with a non-negative index
      // positions the binding by that item, a found negative index clears the value to null, and a
      // value not found is passed on as a canonical string.
      LovCacheItem cachedInfo = Cache.GetLovCacheItem(this, true);
      int iListItem;
      if (cachedInfo.FindCellValueInCachedItems(cellValue, out iListItem))
      {
        if (iListItem >= 0)
        {
          ListItem cachedListItem = cachedInfo.GetCachedListItem(iListItem);
          return SetModelPositionFromListItem(cachedListItem, iListItem, changesOnly);
        }
        return ListBinding.SetCurrentValue((string) null, changesOnly);
      }
      string sValue = CellValueHelper.GetCanonicalStringFromCellValue(cellValue, ListBinding.DataType);
      return ListBinding.SetCurrentValue(sValue, changesOnly);
    }

    private bool SetModelPositionFromListItem(ListItem listItem, int rowIndexHint, bool changesOnly)
    {
      // A row key, when present, takes precedence over matching by value with the row index hint.
      if (!string.IsNullOrEmpty(listItem.RowKey))
        return ListBinding.SetCurrentRowByRowKey(listItem.RowKey, changesOnly);
      return ListBinding.SetCurrentValue(listItem.Value, rowIndexHint, changesOnly);
    }

    private bool HasCachedItems()
    {
      bool autoRefresh = true;
      int iCount = Cache.GetLovCacheItem(this, autoRefresh).CountItems;
      return iCount > 0;
    }

    internal void SetToCurrentListBindingValue(ExcelRange cell)
    {
      if (cell == null)
        return;
      CtrlListBinding list = ListBinding;
      if (list == null)
        return;
      string usValue;
      // A current row within range gives the US-format value, row -1 on a list with a null entry
      // gives that entry's value, and anything else clears the cell.
      if (list.CurrentRow >= 0 && list.CurrentRow < list.RowCount)
        usValue = CellValueHelper.GetUSString(list.CurrentValue, list.DataType, list.Id);
      else if (list.CurrentRow == -1 && list.HasNullValue)
        usValue = list.NullValue;
      else
        usValue = null;
      cell.Value2 = usValue;
    }

    /// <summary>
    /// Removes the cell's validation and, when asked, clears its value too; a null cell does
    /// nothing.
    /// </summary>
    internal static void ClearConstraint(ExcelRange cell, bool clearValue)
    {
      if (cell == null)
        return;
      cell.DeleteValidation();
      if (clearValue)
        cell.Value2 = null;
    }
  }
}
