/*
 * Turns a worksheet cell or table column into a drop-down bound to a server-side list, and keeps
 * lists that depend on another list in step with their parent. Bind resolves the list binding,
 * SetupDependentLOV links each list to at most one parent, and AddDependentLOV hooks the worksheet
 * Change event on the parent. When a parent cell changes, HandleCellChange re-restricts the
 * dependent cells through the LOV cache, and recurses down further levels of dependents. For
 * dependent columns in data entry tables, DLOVColumnTracker gathers the affected rows and applies
 * validation first, then default values, then upload markers. TrackUserChanges turns the Change
 * handler off while the code rewrites validation itself.
 */
using System;
using System.Collections.Generic;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.cache;
using oracle.adf.client.windows.excel.runtime.expression;
using oracle.adf.client.windows.excel.runtime.uicomponent.table;
using oracle.adf.client.windows.excel.runtime.res;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
  /// <summary>
  /// Runtime drop-down component owned by either an RTColumn or an RTCellList. It keeps two-way
  /// parent/dependent links to other RTList instances on the same sheet.
  /// </summary>
  internal sealed class RTList : RTCellComponent
  {
    /// <summary>
    /// Resolved in Bind and re-resolved on every Bind; null before the first Bind, so methods that
    /// use it must run after binding.
    /// </summary>
    private CtrlListBinding m_list;
    /// <summary>
    /// Metadata for this list: a TreeNodeList (model-driven) or a ListOfValues; any other type
    /// fails the cast in the constructor.
    /// </summary>
    private Subcomponent m_mdList;
    /// <summary>
    /// True only for TreeNodeList metadata; it selects which branch Bind, CheckDependentLOV and
    /// SetupDependentLOV take.
    /// </summary>
    private bool m_isModelDrivenList;
    
    // model driven attributes
    private RTStringExpression m_listExpr;
    /// <summary>
    /// Set only for a model-driven list whose DependsOnList has a value; otherwise it stays null
    /// and no parent is searched for.
    /// </summary>
    private RTStringExpression m_dependsOnListExpr;
    
    /// <summary>
    /// Read-only state; when it is a literal true, TransferSheetDataToModel writes nothing to the
    /// model.
    /// </summary>
    private RTBooleanExpression m_readOnlyExpr;

    /// <summary>
    /// Lets TransferModelDataToSheet skip re-applying validation unless a caller forces it.
    /// </summary>
    private bool m_isConstrained;
    /// <summary>
    /// Lists whose choices depend on this one; created lazily by AddDependentLOV and null while
    /// none exist.
    /// </summary>
    private List<RTList> m_dependentLOVs;

    #region dependent lov

    /// <summary>
    /// The single parent list; a second candidate parent is logged and ignored.
    /// </summary>
    RTList m_dependsOnLOV;
    /// <summary>
    /// Raw tracking flag; the TrackUserChanges property also requires the event to be hooked.
    /// </summary>
    private bool m_trackUserChanges;
    /// <summary>
    /// Guards HookChangeEvent and UnhookChangeEvent so the handler is attached at most once.
    /// </summary>
    private bool m_changeEventIsHooked;
    /// <summary>
    /// Remembers that tracking was turned off while hooked, so turning it back on re-attaches the
    /// handler.
    /// </summary>
    private bool m_needToRehookChangeEvent;

    #endregion
    
    /// <summary>
    /// Owner must be an RTColumn or an RTCellList, and mdList a TreeNodeList or a ListOfValues;
    /// other types fail the casts. For a column, the read-only expression is identified by the
    /// column's grandparent Id plus the column Id; for a cell list, by the cell list's Id.
    /// </summary>
    public RTList(DIWorksheet diSheet, ICellComponent owner, Subcomponent mdList)
      : base(diSheet, owner)
    {
      m_mdList = mdList;
      BooleanExpression expr = null;
      if (mdList is TreeNodeList)
      {
        m_isModelDrivenList = true;
        expr = ((TreeNodeList)mdList).ReadOnly;
      }
      else
      {
        expr = ((ListOfValues)mdList).ReadOnly;
      }
      m_readOnlyExpr = new RTBooleanExpression(diSheet, this, expr, false);
      if (owner is RTColumn)
      {
        m_readOnlyExpr.ComponentId = ((RTColumn)owner).Parent.Parent.Id;
        m_readOnlyExpr.ColumnName = ((RTColumn)owner).Id;
      }
      else
      {
        m_readOnlyExpr.ComponentId = ((RTCellList)owner).Id;
      }
      m_readOnlyExpr.PropertyName = "ReadOnly";
    }

    /// <summary>
    /// Resolves m_list from metadata. A model-driven list goes through its List expression to a
    /// hierarchical binding and asks it for the list binding of the expression's table attribute. A
    /// ListOfValues looks up its ListID directly in the binding container. Every failure throws
    /// before any state beyond the cleared fields changes.
    /// </summary>
    public override void Bind()
    {
      // Clears the earlier binding so a failed rebind leaves no stale binding behind.
      m_list = null;

      m_listExpr = null;
      m_dependsOnListExpr = null;
      if (m_isModelDrivenList)
      {
        TreeNodeList treeList = m_mdList as TreeNodeList;
        if (treeList == null ||treeList.List == null || string.IsNullOrEmpty(treeList.List.Value))
          throw new RTErrors.ComponentsInvalidListException(string.Empty);

        m_listExpr = new RTStringExpression(m_diSheet, this, treeList.List);
        m_listExpr.Bind();
        CtrlHierBinding hierBinding = m_listExpr.ControlBinding as CtrlHierBinding;
        if (hierBinding == null)
          throw new RTErrors.ComponentsInvalidListException(treeList.List.Value);

        string tableAttributeId = m_listExpr.TableAttributeId;
        if (string.IsNullOrEmpty(tableAttributeId))
          throw new RTErrors.ComponentsInvalidListException(treeList.List.Value);

        m_list = hierBinding.GetListBinding(tableAttributeId);
        if (m_list == null)
          throw new RTErrors.ComponentsInvalidListException(treeList.List.Value);

        // The depends-on expression is bound here but matched to a parent only later, in
        // SetupDependentLOV.
        if (treeList.DependsOnList != null && !(string.IsNullOrEmpty(treeList.DependsOnList.Value)))
        {
          m_dependsOnListExpr = new RTStringExpression(m_diSheet, this, treeList.DependsOnList);
          m_dependsOnListExpr.Bind();
        }
      }
      else
      {
        ListOfValues lov = m_mdList as ListOfValues;
        string listId = lov.ListID != null ? lov.ListID.ID : null;
        ControlBinding cb = m_diSheet.BindingContainer.FindControlBinding(listId);
        if (cb == null)
          throw new RTErrors.ComponentsListNotFoundException(listId);
        else if (cb is CtrlListBinding)
          m_list = cb as CtrlListBinding;
        else
          throw new RTErrors.ComponentsInvalidListException(lov.ListID);
      }

      // Row-limit settings are applied to whichever binding was resolved, on every Bind.
      m_list.RowLimit = 251;
      m_list.ReturnRowsWhenLimitExceeded = true;

      m_readOnlyExpr.Bind();
    }

    /// <summary>
    /// Removes the drop-down validation from the origin cell and detaches any Change handler, so a
    /// terminated list no longer reacts to edits.
    /// </summary>
    public override void Terminate()
    {
      ExcelRange range = CellOrigin;
      if (range != null)
      {
        range.DeleteValidation();
      }
      //clear the change event that could have been set
      UnhookChangeEvent();
    }

    /// <summary>
    /// Saves the LOV's cell value to the corresponding control binding.
    /// </summary>
    /// <returns>cellValue has been saved.</returns>
    public override bool TransferSheetDataToModel(object cellValue, bool changesOnly)
    {
      // Returns false without writing when the list was never bound.
      if (m_list == null)
      {
        return false;
      }

      // Only a literal read-only value is honoured here; an expression that evaluates per row does
      // not block the write.
      if (m_readOnlyExpr.IsLiteralExpression && m_readOnlyExpr.Value)
      {
        return false;
      }

      bool bRetVal = false;
      // WebBug 7688562 - Issue with Time zone and DLOV
      // check to see if we have a dependsOnLOV and this cell was
      // deleted because the parent has changed
      // this will ensure that the LOV is blanked out if we're unable to find it
      // in the new cache contents due to TZ issues.
      if (m_dependsOnLOV != null && m_diSheet.BindingContainer.HasPendingChanges)
      {
        // Forcing changesOnly to false makes the value be written even if it looks unchanged, so a
        // dependent cell that was reset still reaches the model.
        bRetVal = SetModelPositionFromCellValue(cellValue, false);
      }
      else
      {
        bRetVal = SetModelPositionFromCellValue(cellValue, changesOnly);
      }
      if (!bRetVal)
      {
        return false;
      }

      // Runs only after this list's value was written successfully.
      if (m_dependentLOVs != null)
      {
        foreach (RTList ll in m_dependentLOVs)
        {
          // make sure to clear any changes that the dependent LOV's are possibly holding onto
          ll.ListBinding.ClearData();
        }
      }

      return true;
    }

    internal override object ModelData
    {
      get
      {
        // don't localize value, use a different member to return localized value and set it with localized value
        return CellValueHelper.GetUSString(m_list.CurrentValue, m_list.DataType);
      }
    }

    /// <summary>
    /// Always forces validation to be re-applied, with fromCache false passed to the LOV cache
    /// lookup.
    /// </summary>
    public override void TransferModelDataToSheet()
    {
      // The cell is written from the list's current row, which is known only once the container
      // has its data; an input text's value loads it the same way when read.
      if (m_list != null && !m_list.BindingContainer.IsPopulated)
        m_list.BindingContainer.Populate();
      ConstrainCellToList(false, true);
    }

    /// <summary>
    /// Applies the drop-down validation from the LOV cache item. Without forceReconstrain, a list
    /// already constrained is left as is. Tracking is paused for the call and restored in the
    /// finally block, so the validation rewrite does not trigger HandleWorksheetChange.
    /// </summary>
    public void ConstrainCellToList(bool fromCache, bool forceReconstrain)
    {
      if (!forceReconstrain && m_isConstrained == true)
      {
        return;
      }

      bool oldTrackUserChanges = false;
      try
      {
        // Let's turn off tracking user changes when we clear out validation on a LOV due to reconstraining
        // to avoid this HandleWorksheetChange event from firing when there's no need
        if (oldTrackUserChanges = TrackUserChanges)
        {
          TrackUserChanges = false;
        }

        // if we are not forcing to use cached items, we may have the option of using the master-list items
        LovCacheItem listItem = m_diSheet.UIController.LovCache.GetLovCacheItem(this, fromCache);

        listItem.ConstrainCellToList();
        m_isConstrained = true;
      }
      finally
      {
        // make sure to restore the change back
        if (oldTrackUserChanges)
        {
          TrackUserChanges = true;
        }
      }
    }

    public override bool ReadOnly
    {
      get { return m_readOnlyExpr.Value; }
    }

    public CtrlListBinding ListBinding
    {
      get { return m_list; }
    }

    public List<RTList> DependentLOVs
    {
      get { return m_dependentLOVs; }
    }

    /// <summary>
    /// The private setter also points the binding's DependsOnList at the parent's binding, or at
    /// null, keeping the binding link in step with the runtime link.
    /// </summary>
    public RTList DependsOnLov
    {
      get { return m_dependsOnLOV; }
      private set
      {
        m_dependsOnLOV = value;
        m_list.DependsOnList = value == null ? null : value.m_list;
      }
    }

    /// <summary>
    /// Decides whether this list depends on the candidate component and, if so, links the two. A
    /// model-driven child with a table attribute id needs a model-driven candidate whose list id
    /// equals that id and whose list expression uses the same control binding. Without a table
    /// attribute id, the depends-on expression must resolve to a list binding whose Id equals the
    /// candidate's ListID. A ListOfValues child matches only a ListOfValues candidate whose binding
    /// Id equals its DependsOnListID.
    /// </summary>
    private void CheckDependentLOV(RTCellComponent component)
    {
      RTList list = component as RTList;
      // Candidates that are not lists, or not yet bound, are skipped silently.
      if (list == null || list.m_list == null)
      {
        return;
      }

      if (m_isModelDrivenList == true)
      {
        if (m_dependsOnListExpr == null)
        {
          return;
        }

        string tableAttrId = m_dependsOnListExpr.TableAttributeId;

        // if we did not get a TableAttributeId, then the [list].DependsOn should map to a control binding id
        // we know that we were able to create a control binding out of the expression,
        // so we only need to compare the control binding ids of them 2.
        if (!string.IsNullOrEmpty(tableAttrId))
        {
          // make sure that the LOVs have the same tableAttributeId, first
          if (!(tableAttrId.Equals(list.m_list.Id)))
          {
            return;
          }

          // at this point, we know that it is likely different (from value above)
          // if list2 is not model-driven then there is no way this relationship is valid
          if (list.m_isModelDrivenList == false)
          {
            return;
          }

          // check to make sure they're pointing at the same binding
          if (m_dependsOnListExpr.ControlBinding.Id != list.m_listExpr.ControlBinding.Id)
          {
            return;
          }
        }
        else
        {
          // now make sure that the expression resolves to a control binding
          CtrlListBinding listBinding = m_dependsOnListExpr.ControlBinding as CtrlListBinding;
          if (listBinding == null)
          {
            return;
          }

          ListOfValues lov = list.m_mdList as ListOfValues;
          if (lov == null || lov.ListID == null || string.IsNullOrEmpty(lov.ListID.ID))
          {
            return;
          }

          string otherId = lov.ListID.ID;
          if (!(otherId.Equals(listBinding.Id)))
          {
            return;
          }
        }
      }
      else // m_isModelDrivenList = false (ListOfValues)
      {
        // if list2 is model-driven, bypass it (no need to check for no dependsOnListId as well)
        if (list.m_isModelDrivenList == true)
        {
          return;
        }

        ListOfValues lov = m_mdList as ListOfValues;
        if (lov == null || lov.DependsOnListID == null || string.IsNullOrEmpty(lov.DependsOnListID.ID))
        {
          return;
        }

        string dependentId = lov.DependsOnListID.ID;
        if (!(dependentId.Equals(list.m_list.Id)))
        {
          return;
        }
      }

      // This list already has a parent, so a second match is only logged.
      if (DependsOnLov != null)
      {
        Logger.CommonLogger.LogWarning(RTErrors.WarningDlovMisconfiguration.Message);
        Logger.CommonLogger.LogVerbose("RTList.CheckDependentLOV: DependsOnLov has been mapped more than once on the sheet");
        return;
      }

      if(IsCircularDLOVDependency(list))
      {
        Logger.CommonLogger.LogWarning(RTErrors.WarningDlovMisconfiguration.Message);
        Logger.CommonLogger.LogVerbose("RTList.CheckDependentLOV: Circular dependency defined for dependent LOV");
        return;
      }

      // Links both ways; the parent side also starts listening for worksheet changes.
      DependsOnLov = list;
      list.AddDependentLOV(this);
    }

    /// <summary>
    /// Follows the candidate's chain of parents and reports a cycle if the chain reaches this list.
    /// Example: this is A and the candidate is B, where B depends on C and C depends on A; the walk
    /// goes B, C, then reaches A and returns true. The chain ends at a list with no parent.
    /// </summary>
    private bool IsCircularDLOVDependency(RTList list)
    {
      if (list.DependsOnLov == null)
      {
        return false;
      }
      else if (list.DependsOnLov == this)
      {
        return true;
      }
      return IsCircularDLOVDependency(list.DependsOnLov);
    }

    /// <summary>
    /// Iterate through all components in the workbook to see if any LOVs are marked
    /// as DependentOn
    /// </summary>
    internal void SetupDependentLOV()
    {
      if (m_isModelDrivenList == true)
      {
        if (m_dependsOnListExpr == null)
        {
          return;
        }

        // WebBug 6747645 - Let's see if the names match - don't bother to do the full loops below if they are not 
        // for some reason, we don't check to see if they are bound to the same list, just to see if they LOOK like
        // they are.
        if (m_dependsOnListExpr.TableAttributeId == m_listExpr.TableAttributeId)
        {
          Logger.CommonLogger.LogWarning(RTErrors.WarningDlovMisconfiguration.Message);
          Logger.CommonLogger.LogVerbose("RTList.SetupDependentLOV: May not depend on same list");
          return;
        }
      }
      else // not model-driven list
      {
        ListOfValues lov = m_mdList as ListOfValues;
        if (lov.DependsOnListID == null || string.IsNullOrEmpty(lov.DependsOnListID.ID))
        {
          return;
        }

        // WebBug 6747645 - Let's see if the names match - don't bother to do the full loops below if they are not
        if (lov.DependsOnListID.ID == lov.ListID.ID)
        {
          Logger.CommonLogger.LogWarning(RTErrors.WarningDlovMisconfiguration.Message);
          Logger.CommonLogger.LogVerbose("RTList.SetupDependentLOV: May not depend on same list");
          return;
        }
      }

      // since we are LOVs in tables and LOVs outside of tables, let's get a list of LOVs to look at
      if (Owner is RTColumn)
      {
        RTColumn column = Owner as RTColumn;

        // let's look at the inserts and update columns for LOVs
        foreach (RTColumn otherColumn in column.Parent.Columns)
        {
          if (otherColumn != column)
          {
            if (column.UpdateComponent == this)
            {
              CheckDependentLOV(otherColumn.UpdateComponent);
              if (column.InsertComponent == this &&
                  otherColumn.InsertComponent != otherColumn.UpdateComponent)
              {
                CheckDependentLOV(otherColumn.InsertComponent);
              }
            }
            else
            {
              CheckDependentLOV(otherColumn.InsertComponent);
            }
          }
        }
      }
      else if (!(Owner is RTCellList))
      {
        // Any owner other than a column or a cell list is unsupported.
        throw new ArgumentOutOfRangeException("Owner.GetType()", Owner.GetType(), string.Empty);
      }

      foreach (RTWorksheetComponent component in m_diSheet.SheetComponents.Items)
      {
        if (component is RTCellList && component != Owner)
        {
          CheckDependentLOV((component as RTCellList).List);
        }
      }
    }

    /// <summary>
    /// Adds a dependent. The first time, it hooks the sheet Change event and enables tracking on
    /// both this list and the worksheet, so edits to this parent start propagating.
    /// </summary>
    private void AddDependentLOV(RTList LOV)
    {
      if (m_dependentLOVs == null)
      {
        m_dependentLOVs = new List<RTList>();
      }
      m_dependentLOVs.Add(LOV);
      if (!m_changeEventIsHooked)
      {
        HookChangeEvent();
        TrackUserChanges = true;
        m_diSheet.TrackUserChanges = true;
      }
    }

    /// <summary>
    /// False for an empty id or an unbound list; otherwise compares against the bound list's Id.
    /// </summary>
    public override Boolean IsBoundToControl(String ctrlId)
    {
      if (String.IsNullOrEmpty(ctrlId))
      {
        return false;
      }
      
      return m_list != null && ctrlId.Equals(m_list.Id);
    }

    /*
     * Enables/Disables tracking user changes
     */
    internal bool TrackUserChanges
    {
      get
      {
        return m_trackUserChanges && m_changeEventIsHooked;
      }

      // Setting false detaches the handler and notes whether it was attached; setting true
      // re-attaches it only if that note was made. Setting the current value again does nothing.
      set
      {
        if (m_trackUserChanges == value)
        {
          return;
        }

        m_trackUserChanges = value;
        if (m_trackUserChanges)
        {
          // see if there's a need to rehook the change event
          if (m_needToRehookChangeEvent)
          {
            HookChangeEvent();
            m_needToRehookChangeEvent = false;
          }
        }
        else
        {
          // unhook the change event if it's hooked and memorize the need to re-hook it when we start tracking user changes again
          if (m_needToRehookChangeEvent = m_changeEventIsHooked)
          {
            UnhookChangeEvent();
          }
        }
      }
    }

    /// <summary>
    /// Ignores changes while tracking is off, then runs the update with the sheet unprotected so
    /// dependent cells can be rewritten.
    /// </summary>
    private void HandleWorksheetChange(object sender, RangeEventArgs e)
    {
      if (!m_trackUserChanges)
      {
        // do not track user changes in this stage
        return;
      }

      this.m_diSheet.InvokeUnprotected(() => 
        {
          this.DoHandleWorksheetChange(e.Target);
        }
      );
    }

    /// <summary>
    /// Handles new user data added to the worksheet.
    /// </summary>
    /// <remarks>
    /// This event may fire as a result of an Excel cell range API being called by teh integration client during
    /// frozen column synchronization.  In this case we want to stop tracking the change in order to avoid premature
    /// synchrization of the range back to the data model.
    /// </remarks>
    private void DoHandleWorksheetChange(ExcelRange target)
    {
      // turn off this event while we're making cache modifications
      m_trackUserChanges = false;

      LovCache cache = m_diSheet.UIController.LovCache;
      // True when lookup optimization was off on entry; only in that case is it switched on here
      // and switched off again in the finally block, so an outer caller's setting is kept.
      bool bOptimized = !cache.OptimizeLookup;

      try
      {
        // perform Lov Lookup optimization so that when time zone sensitive data is involved the code can be reused and avoid rebuilding
        // cache unnecessarily multiple times for the same data.
        if (bOptimized == true)
        {
          cache.OptimizeLookup = true;
        }

        if (target.IsSingleCell)
        {
          HandleCellChange(target);
        }
        else
        {
          // Selection.Change fires once for each area in the range collection.  
          // We want to handle it ourselves and not delgate the work to the framework; because target can 
          // be the combination of multiple areas and cannot be converted directly to a standalone ExcelRange.
          foreach (ExcelRangeArea area in target.Areas)
          {
            ExcelRange range = area.Range;
            if (range != null)
            {
              if (range.IsSingleCell)
              {
                HandleCellChange(range);
              }
              else
              {
                HandleAreaChange(range);
              }
            }
          }
        }
      }
      finally
      {
        m_trackUserChanges = true;

        // reset LOV lookup optimization
        if (bOptimized == true)
        {
          cache.OptimizeLookup = false;
        }
      }
    }

    /// <summary>
    /// Maps a multi-cell area onto this list's column and handles each overlapping data row.
    /// Example: origin at row 5, column 3, TableEndRow 8, and an area spanning rows 2 to 10 and
    /// columns 1 to 4. startRow is max(2, 6) = 6 and endRow is min(10, 8) = 8, so rows 6, 7 and 8
    /// of column 3 are handled. Only column-owned lists act here.
    /// </summary>
    private void HandleAreaChange(ExcelRange area)
    {
      ExcelRange range = area[0, 0];  // this is always the upper-left corner
      if (range == null)
      {
        return;
      }

      ExcelRange bottomRight = area.GetLowerRightCorner();
      if (bottomRight == null)
      {
        return;
      }

      if (Owner is RTColumn)
      {
        RTColumn column = Owner as RTColumn;
        ExcelRange origin = column.SheetOriginCell;
        // Leaves when the area lies at or above the header row, or does not cover the origin
        // column.
        if (origin == null || bottomRight.SheetRow <= origin.SheetRow ||
          range.SheetColumn > origin.SheetColumn || bottomRight.SheetColumn < origin.SheetColumn)
        {
          return;
        }

        int rowCountMax = column.Table.TableEndRow;
        if (range.SheetRow > rowCountMax)
        {
          // starting range is after end of table, so skip
          return;
        }

        // Setup the cell loop boundaries
        int startRow = Math.Max(range.SheetRow, origin.SheetRow + 1);
        int endRow = Math.Min(bottomRight.SheetRow, rowCountMax);

        for (ExcelRange cell = m_diSheet.Worksheet.GetCell(startRow, origin.SheetColumn); cell.SheetRow <= endRow; cell = cell.GetOffset(1, 0))
        {
          HandleCellChange(cell);
        }
      }
    }

    /// <summary>
    /// Checks that the changed cell belongs to this list, then updates its dependents. checkRowMode
    /// is true only for a cell-list owner; a column-owned list must have the same column, lie in
    /// the data rows and match the row mode. A cell-list parent re-restricts a dependent table
    /// column through DLOVColumnTracker. Otherwise the dependent cell is reconstrained from cache
    /// and handled in turn, which carries the change down chained dependents.
    /// </summary>
    private void HandleCellChange(ExcelRange cell)
    {
      bool checkRowMode = true; // is the cell just changed the column's cell

      RTTableComponent tableComp = null;
      int nRow = cell.SheetRow;
      int nCol = cell.SheetColumn;
      if (Owner is RTColumn)
      {
        checkRowMode = false;

        RTColumn column = Owner as RTColumn;
        tableComp = column.Table;        
        ExcelRange origin = column.SheetOriginCell;

        // check for same column
        if (origin == null || nCol != origin.SheetColumn)
        {
          return;
        }

        // check for row in data rows area
        if (!tableComp.IsSheetRowInDataRows(nRow))
        {
          return;
        }

        // Moves the table's row offset to the changed row so that later lookups for this row use
        // it.
        tableComp.RowOffset = tableComp.GetRowOffsetFromSheetRow(nRow);

        // check for row mode
        if (!SameRowMode(tableComp.ColumnCollection.RowMode, this))
        {
          return;
        }
      }
      else
      {
        ExcelRange origin = CellOrigin;

        // check row/column
        if (cell == null || origin == null || nRow != origin.SheetRow || nCol != origin.SheetColumn)
        {
          return;
        }
      }

      Logger.CommonLogger.LogVerbose("RTList.HandleCellChange: list value changed, updating dependent lists");

      List<RTList> lstDependents = DependentLOVs;
      if (lstDependents == null)
      {
        return;
      }

      foreach (RTList dependent in lstDependents)
      {
        // A standalone parent with a dependent in a table affects every row of that column, so the
        // whole column is processed.
        if (checkRowMode && dependent.Owner is RTColumn)
        {
          RTColumn column = dependent.Owner as RTColumn;
          int dependentColumn = column.SheetOriginColumn;
          if (dependentColumn == 0)
          {
            continue;
          }

          RTDataEntryGrid otherTable = column.Parent.Parent as RTDataEntryGrid;
          if (otherTable == null || otherTable.RowCount == 0)
          {
            // same table could be non-DER or DER, but it has zero count
            continue;
          }

          ConstrainDLOVColumn(otherTable, dependent, dependentColumn);
        }
        else if (checkRowMode == true || SameRowMode(tableComp.ColumnCollection.RowMode, dependent))
        {
          dependent.ConstrainCellToList(true, true);
          dependent.HandleNewListValue();
        }
      }
    }

    /// <summary>
    /// Treats the dependent's own origin cell as changed, so its dependents are reconstrained too.
    /// </summary>
    private void HandleNewListValue()
    {
      ExcelRange c = CellOrigin;
      if (c != null)
      {
        HandleCellChange(c);
      }
    }

    private void HookChangeEvent()
    {
      if (!m_changeEventIsHooked)
      {
        ExcelWorksheet w = m_diSheet.Worksheet;
        w.Change += new EventHandler<RangeEventArgs>(this.HandleWorksheetChange);
        m_changeEventIsHooked = true;
      }
    }

    private void UnhookChangeEvent()
    {
      if (m_changeEventIsHooked)
      {
        ExcelWorksheet w = m_diSheet.Worksheet;
        // Removing a new delegate works because delegates with the same target and method compare
        // equal.
        w.Change -= new EventHandler<RangeEventArgs>(this.HandleWorksheetChange);
        m_changeEventIsHooked = false;
      }
    }

    /// <summary>
    /// Checks for dependencies among the list of LOVs passed in
    /// and generates a prioritized list of dependents.
    /// </summary>
    internal static void AddOrderedDependency(List<RTList> listDLOV, RTList dlov)
    {
      // sort the dependentLOVs into a logical order for constraining
      // starting with the dependent LOV lists with no dependencies
      int i = 0;
      for (int n = listDLOV.Count; i < n; ++i)
      {
        RTList li = listDLOV[i];
        if (li.DependsOnLov == dlov)
        {
          // this is the first LOV with the associated dependency
          // no need to continue looking.
          break;
        }
      }
      listDLOV.Insert(i, dlov);
    }

    internal RTBooleanExpression ReadOnlyExpression
    {
      get { return m_readOnlyExpr; }
    }

    /// <summary>
    /// Passes the offline evaluation mode on to the read-only expression.
    /// </summary>
    internal override bool UseOfflineExpressionEvaluation
    {
      set
      {
        m_readOnlyExpr.UseOfflineEvaluation = value;
      }
    }

    /// <summary>
    /// Reports time zone sensitivity only when the list's data type can carry time zone data and
    /// the LOV cache holds at least one item for this list.
    /// </summary>
    public override TzSensitivity CheckTzSensitivity()
    {
      if (!TimeZoneComponentHelper.DataTypeCanHaveTzsd(m_list.DataType))
      {
        // the data type is not time zone sensitive
        return TzSensitivity.No;
      }

      // check to see whether we actually have any cached items
      if (!(HasCachedItems()))
      {
        // we have no cached items, which means that we wouldn't have tz sensitive data.
        return TzSensitivity.No;
      }

      return TzSensitivity.Yes;
    }

    public override void ConvertTimeZoneSensitiveData(TimeZoneInfo previous, TimeZoneInfo current)
    {
      // The owning cell component converts the cell at this list's CellOrigin.
      throw new NotSupportedException();
    }

    /// <summary>
    /// Precondition: list is owned by an RTColumn. InsertOnly mode matches only the column's insert
    /// component, Unknown matches nothing, and every other mode matches only the update component.
    /// </summary>
    private static bool SameRowMode(RTTableComponent.RowMode mode, RTList list)
    {
      RTColumn column = list.Owner as RTColumn;
      // make sure that this column is in row mode first
      if (mode == RTTableComponent.RowMode.InsertOnly)
      {
        if (column.InsertComponent == null || column.InsertComponent != list)
        {
          return false;
        }
      }
      else if (mode == RTTableComponent.RowMode.Unknown)
      {
        return false;
      }
      else
      {
        if (column.UpdateComponent == null || column.UpdateComponent != list)
        {
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Constrains the DependentList column based on the value of the parent LOV
    /// </summary>
    /// <param name="table">the table that has the changed value and the column that is DependentOn 
    /// this column</param>
    /// <param name="dependentList">the lov of the dependent column in a different table</param>
    /// <param name="sheetColumn">the lov column</param>
    private void ConstrainDLOVColumn(RTDataEntryGrid table, RTList dependentList, int sheetColumn)
    {
      ExcelApplication.Instance.InvokeWithNoScreenUpdating(() =>
      {
        DLOVColumnTracker tracker = new DLOVColumnTracker(table, m_diSheet.Worksheet, dependentList, sheetColumn);
        tracker.ConstrainDLOVColumn(m_diSheet.UIController.LovCache);
      });
    }

    #region Model data processing

    /// <summary>
    /// Finds the cell value among the cached list items. A hit at index 0 or above selects that
    /// item, and a hit reported as -1 clears the model value. A miss passes the canonical string
    /// form of the value to the binding, leaving the binding to decide whether to accept it.
    /// </summary>
    private bool SetModelPositionFromCellValue(Object cellValue, bool changesOnly)
    {
      // if we are not forcing to use cached items, we may have the option of using the master-list items
      LovCacheItem listItem = m_diSheet.UIController.LovCache.GetLovCacheItem(this, true);

      int nRowIndex;
      if (listItem.FindCellValueInCachedItems(cellValue, out nRowIndex))
      {
        if (nRowIndex >= 0)
        {
          ListItem li = listItem.GetCachedListItem(nRowIndex);
          return SetModelPositionFromListItem(li, nRowIndex, changesOnly);
        }
        else  // nRowIndex == -1
        {
          return m_list.SetCurrentValue(null, changesOnly);
        }
      }
      else
      {
        string stringValue = CellValueHelper.GetCanonicalStringFromCellValue(cellValue, m_list.DataType);
        return m_list.SetCurrentValue(stringValue, changesOnly);
      }
    }


    /// <summary>
    /// A row key selects the row exactly; without one, the value is matched with the row index as a
    /// hint.
    /// </summary>
    private bool SetModelPositionFromListItem(ListItem listItem, int rowIndexHint, bool changesOnly)
    {
      if (!string.IsNullOrEmpty(listItem.RowKey))
      {
        return m_list.SetCurrentRowByRowKey(listItem.RowKey, changesOnly);
      }
      else
      {
        return m_list.SetCurrentValue(listItem.Value, rowIndexHint, changesOnly);
      }
    }

    private bool HasCachedItems()
    {
      bool fromCache = true;

      LovCacheItem listItem = m_diSheet.UIController.LovCache.GetLovCacheItem(this, fromCache);

      // listItem is of type LovCacheItem 
      return (listItem.CountItems > 0);
    }

    /// <summary>
    /// Re-validates one dependent column of a data entry table after a standalone parent changed.
    /// It walks the table's row-key column and skips rows whose mode does not fit the dependent
    /// list. Each remaining cell is grouped by the named range that restricts it, and cells whose
    /// value is not among the choices are grouped again for a default value. Trackers for further
    /// dependents in the same table are children that follow the same rows in lockstep.
    /// </summary>
    private sealed class DLOVColumnTracker
    {
      private RTDataEntryGrid m_table;
      private ExcelWorksheet m_sheet;

      /// <summary>
      /// The cached range of rows that this table column constrains, starting with the top row.
      /// </summary>
      private ExcelRange m_rowCacheRange;
      private ExcelRangeReader m_rowCacheReader;

      private int m_changedColumn;
      private int m_rowKeyColumn;

      private ExcelRangeReader m_columnReader;

      private LovCacheItem m_lovCacheItem;

      private ExcelRangeTracker m_rtCellsConstrained;
      private ExcelRangeTracker m_rtCellsChanged;

      private RTList m_dependentList;
      private int m_sheetColumn;

      private List<DLOVColumnTracker> m_children;

      /// <summary>
      /// Default value per range name, worked out once and reused for every row that shares the
      /// range.
      /// </summary>
      private Dictionary<string, object> m_mapDefaultValues = new Dictionary<string, object>();

      /// <summary>
      /// RowCacheSheetColumn of 0 means the table has no row-key column; ConstrainDLOVColumn then
      /// does nothing.
      /// </summary>
      public DLOVColumnTracker(RTDataEntryGrid table, ExcelWorksheet sheet, RTList list, int sheetColumn)
      {
        m_table = table;
        m_rowKeyColumn = m_table.RowCacheSheetColumn;

        m_sheet = sheet;
        m_dependentList = list;
        m_sheetColumn = sheetColumn;
      }

      /// <summary>
      /// Child tracker: shares the parent's row-key range, reader and changed column, so it must be
      /// built after the parent's InitSharedObjects.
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

      /// <summary>
      /// Order matters: the shared row-key range must exist before InitColumnObjects offsets it for
      /// each column. The validation and value writes are held back until every row has been read.
      /// </summary>
      public void ConstrainDLOVColumn(LovCache lovCache)
      {
        if (m_rowKeyColumn == 0)
        { // we are not reconstraining the column without a row-cache and an existing row-key column
          return;
        }

        InitSharedObjects();
        InitColumnObjects(lovCache);

        int rowCount = m_rowCacheReader.CountRows;
        for (int iRow = 0; iRow < rowCount; ++iRow)
        {
          CheckForRowChange(iRow);
        }

        UpdateRuntimeSheet();
      }

      /// <summary>
      /// Processes one table row for this tracker and then its children. A row whose mode does not
      /// match is skipped for the whole subtree. The range name is read per row and used as the
      /// grouping key, so rows restricted by different named ranges are validated and defaulted
      /// separately.
      /// </summary>
      private void CheckForRowChange(RowCache rowCache, int tableRow)
      {
        if (!(SameRowMode(rowCache.RowMode, m_dependentList)))
        {
          return;
        }

        int nSheetRow = m_rowCacheReader.CurrentSheetRowIndex;
        string rangeName = m_lovCacheItem.RangeName;

        // track the ranges that we constrained
        m_rtCellsConstrained.AppendRange(rangeName, m_sheetColumn, nSheetRow, nSheetRow);

        m_columnReader.CurrentRowIndex = tableRow;
        object cellValue = m_columnReader.GetColumnValue(0);

        int nRowIndex;
        if (!(m_lovCacheItem.FindCellValueInCachedItems(cellValue, out nRowIndex)))
        {
          m_rtCellsChanged.AppendRange(rangeName, m_sheetColumn, nSheetRow, nSheetRow);

          // Cache the default value only if not cached already.
          // If this is not done, the getDefaultCellValue method will go through all candidate items and determine the default
          object cachedValue = null;
          if (m_mapDefaultValues.ContainsKey(rangeName))
          {
            cachedValue = m_mapDefaultValues[rangeName];
          }
          else
          {
            cachedValue = m_lovCacheItem.DefaultCellValue;
            m_mapDefaultValues[rangeName] = cachedValue;
          }

          if (HasChainedDependencies)
          {
            // For chained DLOVs, we must update the actual cell value now so child DLOV column can resolve their dependency using the new value
            ExcelRange subjectCell = m_sheet.GetCell(nSheetRow, m_sheetColumn);
            subjectCell.Value2 = cachedValue;
          }
        }

        // before the caller can safely index the next row to tableRow offset,
        // we need to update the subsequent lists with the said row
        if (HasChainedDependencies)
        {
          foreach (DLOVColumnTracker child in m_children)
          {
            child.CheckForRowChange(rowCache, tableRow);
          }
        }
      }

      /// <summary>
      /// Positions the shared reader on the row. With children, the table row offset is moved as
      /// well, so each child's cache item matches that row. Column 0 of the reader is the row-key
      /// cell.
      /// </summary>
      private void CheckForRowChange(int iRow)
      {
        m_rowCacheReader.CurrentRowIndex = iRow;

        // Set this and his children's row offset to match the one of the currently checked row.
        if (HasChainedDependencies)
        {
          m_table.SetRowOffset(iRow);
        }

        string rowKey = m_rowCacheReader.GetColumnValue(0) as string;

        // Search cache ignoring rows of rowMode not matching mode of target list. There after, row offset will be the effective cached table row offset
        RowCache rowCache = new RowCache(rowKey);

        CheckForRowChange(rowCache, iRow);
      }

      /// <summary>
      /// The column reader covers the same rows as the row-key range, shifted across to this list's
      /// column. Example: row-key column 2 and list column 5 give an offset of 3. Dependents
      /// located in this same table become child trackers and are initialized recursively;
      /// dependents in other tables are ignored here.
      /// </summary>
      private void InitColumnObjects(LovCache lovCache)
      {
        m_lovCacheItem = lovCache.GetLovCacheItem(m_dependentList, true);

        ExcelRange rowCacheRange = m_rowCacheRange.GetOffset(0, (m_sheetColumn - m_rowKeyColumn));
        m_columnReader = new ExcelRangeReader(rowCacheRange, 1000);

        m_rtCellsConstrained = new ExcelRangeTracker(ExcelRangeTracker.RangeType.ByColumn);
        m_rtCellsChanged = new ExcelRangeTracker(ExcelRangeTracker.RangeType.ByColumn);

        if (m_dependentList.DependentLOVs != null && m_dependentList.DependentLOVs.Count > 0)
        {
          //find LOVs that depend on m_dependentList and are located in a different table
          foreach (RTList dependentList in m_dependentList.DependentLOVs)
          {
            RTColumn dependentColumn = dependentList.Owner as RTColumn;
            if (dependentColumn != null)
            {
              int dependentSheetColumn = dependentColumn.SheetOriginColumn;
              if (dependentSheetColumn == 0)
              {
                continue;
              }

              RTDataEntryGrid otherTable = dependentColumn.Parent.Parent as RTDataEntryGrid;
              if (otherTable == m_table)
              {
                DLOVColumnTracker child = new DLOVColumnTracker(this, dependentList, dependentSheetColumn);
                if (m_children == null)
                {
                  m_children = new List<DLOVColumnTracker>();
                }
                m_children.Add(child);
                child.InitColumnObjects(lovCache);
              }
            }
          }
        }
      }

      /// <summary>
      /// The row-key range spans TableStartRow through TableEndRow in the row-key column.
      /// m_changedColumn stays 0 when the table has no changed column, which turns off upload
      /// marking.
      /// </summary>
      private void InitSharedObjects()
      {
        int rowStart = m_table.TableStartRow;
        int rowEnd = m_table.TableEndRow;

        m_rowCacheRange = m_sheet.GetRange(rowStart, m_rowKeyColumn, rowEnd, m_rowKeyColumn);
        m_rowCacheReader = new ExcelRangeReader(m_rowCacheRange, 1000);
        RTColumn changedcolumn = m_table.ChangedColumn;
        if (changedcolumn != null)
        {
          m_changedColumn = changedcolumn.SheetOriginColumn;
        }
      }


      /// <summary>
      /// Validation is applied for every grouped range before any values are written. A group with
      /// an empty range name gets no validation but still receives its default value. Children run
      /// after their parent, recursively.
      /// </summary>
      private void UpdateRuntimeSheet()
      {
        //
        // First do the constraints the whole workload since it is most important for user
        //
        string[] keys;
        keys = m_rtCellsConstrained.Keys;
        foreach (string rangeName in keys)
        {
          ExcelRange range = m_rtCellsConstrained.GetRange(rangeName, m_sheet);
          if (range != null && !string.IsNullOrEmpty(rangeName))
          {
            range.ConstrainListToNamedRange(rangeName);
          }
        }

        // then the values
        keys = m_rtCellsChanged.Keys;
        foreach (string rangeName in keys)
        {
          ExcelRange range = m_rtCellsChanged.GetRange(rangeName, m_sheet);
          if (range != null)
          {
            UpdateDLOVCellValues(range, m_mapDefaultValues[rangeName]);
          }
        }

        // No really?!? Can't I just have one workload executed at the time...
        if (HasChainedDependencies)
        {
          foreach (DLOVColumnTracker child in m_children)
          {
            child.UpdateRuntimeSheet();
          }
        }
      }

      /// <summary>
      /// Without children, the default is written to the whole grouped range in a single
      /// assignment. In either case the changed-column cell on the same rows is marked. Example:
      /// list column 5 and changed column 1 give an offset of -4.
      /// </summary>
      private void UpdateDLOVCellValues(ExcelRange listChangedRange, object defaultCellValue)
      {
        if (!HasChainedDependencies)
        {
          // For chained DLOVs, we already updated the actual cell value in CheckForRowChange
          // for each cell that were refreshed, but we still need to update default values of those
          // cells that do not have a data entry row
          listChangedRange.Value2 = defaultCellValue;
        }

        if (m_changedColumn != 0)
        {
          // retrieve table cell index
          ExcelRange cell = listChangedRange.GetOffset(0, (m_changedColumn - m_sheetColumn));

          // Mark the changed column so end-user can view list of rows to be uploaded
          cell.Value2 = "\u25b2"; // up-black-triangle
        }
      }

      /// <summary>
      /// True once at least one child tracker was added, since the list is created on the first
      /// add.
      /// </summary>
      private bool HasChainedDependencies
      {
        get { return (m_children != null); }
      }
    }
    #endregion
  }
}
