using System;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.expression;
using oracle.adf.client.windows.excel.runtime.validation;
using oracle.adf.client.windows.excel.runtime.worksheet;


namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
  /// <summary>
  /// Base class for runtime components that can provide input  like cells - like Input Text, Input Date, List
  /// </summary>
  internal abstract class RTInputSubcomponent : RTActionableSubcomponent, IValidateable
  {
    private RTValidator m_rtValidator;
    private RTStringExpression m_valueExpression;
    private RTBooleanExpression m_readOnlyExpr;
    private bool m_selectionChangeHooked;
    private bool m_dataEntryValidationEnabled;

    protected RTInputSubcomponent(RuntimeWorksheet runtimeWorksheet, ISubcomponentOwner owner, StringExpression value, BooleanExpression readOnly) : base(runtimeWorksheet, owner)
    {
      m_valueExpression = new RTStringExpression(runtimeWorksheet, this, value);
      m_valueExpression.PropertyName = "Value";
      m_readOnlyExpr = new RTBooleanExpression(runtimeWorksheet, this, readOnly, false);
      m_readOnlyExpr.PropertyName = "ReadOnly";
      m_dataEntryValidationEnabled = runtimeWorksheet.IsDataEntryValidationEnabled;
    }

    public override void Bind()
    {
      m_valueExpression.Bind();
      m_readOnlyExpr.Bind();
      AttributeDef attributeDef = m_valueExpression.AttributeDef;
      if (m_dataEntryValidationEnabled && attributeDef != null)
      {
        m_rtValidator = new RTValidator(attributeDef, this);
      }

      base.Bind();
    }
    
    #region IRTActionSet implementation

    /// <summary>
    /// Transfers the text in the spreadsheet cell into the value expression and add to ChangeSet
    /// </summary>
    /// <param name="cellValue">Value in the includes type information</param>
    /// <param name="changesOnly">Only transfer if the text is different from the corresponding model value</param>
    internal override bool TransferSheetDataToModel(object cellValue, bool changesOnly)
    {
      if (m_valueExpression.ReadOnly)
        return false;

      if (m_readOnlyExpr.IsLiteralExpression && m_readOnlyExpr.Value)
        return false;

      //we need to consider time zone sensitivity while reconstructing date value,
      //so GetCanonicalStringFromDate will take care of validating Date value and throws the
      //appropriate exception if data does not meet the criteria.
      string stringValue = CellValueHelper.GetCanonicalStringFromCellValue(cellValue, m_valueExpression.DataType);

      // Determine if we should reject values with Excel errors
      bool rejectExcelErr = RuntimeWorksheet.IsRejectExcelErrorsEnabled
        && ExcelApplication.IsErrorValue(cellValue);
            
      return m_valueExpression.SetValue(stringValue, changesOnly, rejectExcelErr);
    }

    internal RTStringExpression ValueExpression { get { return m_valueExpression; } }

    internal override object ModelData
    {
      get
      {
        return m_valueExpression.Value;
      }
    }

    internal override void TransferModelDataToSheet()
    {
      ExcelRange origin = CellOrigin;

      if (origin == null)
        return;

      origin.Value2 = ModelData;
    }

    internal override bool IsBoundToControl(string ctrlId)
    {
      return m_valueExpression.IsBoundToControl(ctrlId);
    }

    /// <summary>
    /// Returns the value in the spreadsheet cell as a string, without validating it. 
    /// </summary>
    /// <returns>the string</returns>
    public string Value
    {
      get
      {
        ExcelRange range = CellOrigin;

        if (range == null)
          return string.Empty;

        object obj = range.Value2;

        if (obj == null)
          return string.Empty;

        return obj.ToString();
      }
    }

    internal override bool ReadOnly { get { return m_valueExpression.ReadOnly || m_readOnlyExpr.Value; } }

    internal override bool IsDynamic { get { return m_valueExpression.IsDynamicColumnExpression; } }

    internal override string DynamicTableId { get { return m_valueExpression.DynamicColumnTableId; } }

    internal override string DynamicPrefix { get { return m_valueExpression.DynamicColumnPrefix; } }

    internal override string DynamicTreeNodeId { get { return m_valueExpression.DynamicColumnTreeNodeId; } }

    internal override RTBooleanExpression ReadOnlyExpression { get { return m_readOnlyExpr; } }

    internal override bool UseOfflineExpressionEvaluation
    {
      set
      {
        m_readOnlyExpr.UseOfflineEvaluation = value;
      }
    }

    internal override string TreeAttributeId { get { return m_valueExpression.TableAttributeId; } }

    #endregion IRTActionSet implementation

    #region IValidateable

    public bool Validate(DataValidationResult results)
    {
      if (m_rtValidator == null)
        return true;

      return m_rtValidator.Validate(results);
    }

    public bool Validate(Object cellValue, DataValidationResult results)
    {
      if (m_rtValidator == null)
        return true;

      return m_rtValidator.Validate(cellValue, results);
    }
    #endregion IValidateable

    protected virtual bool UseLowerLeftForValidationErrorPopup
    {
      get { return true; }
    }

    #region ITimeZoneSensitive

    public override TzSensitivity CheckTzSensitivity()
    {
      if (TimeZoneComponentHelper.ExpressionHasTzsd(ValueExpression))
      {
        return TzSensitivity.TZSD;
      }

      return TzSensitivity.NONE;
    }

    #endregion ITimeZoneSensitive

    #region IEventListener

    /// <summary>
    /// Returns true when component subscribes for events that are triggered when selection is changed on the
    /// component range.
    /// </summary>
    protected virtual bool ShouldHookCellSelectionChange
    {
      get { return true; }
    }

    /// <summary>
    /// Allows subclasses to handle (or ignore) cell selection change events.
    /// 
    /// </summary>
    /// <param name="ignoreSelectionChange">true if runtime component is expected to handle the event passed in this
    /// callback</param>
    /// <param name="activeCell">Active single cell within the selection range - an invariant</param>
    /// <param name="activeArea">Merged area in which activeArea is part of; if activeCell is not within
    /// merged area then it is the same as activeCell</param>
    protected virtual void HandleOrIgnoreSelectionChanged(bool ignoreSelectionChange,
                                                          ExcelRange activeCell, ExcelRange activeArea)
    {
      if (m_rtValidator != null && !ignoreSelectionChange)
      {
        DataValidationResult results = new DataValidationResult();
        if (m_rtValidator.Validate(results) == false)
        {
          RuntimeWorksheet.ShowValidationErrorPopup(activeArea, results, UseLowerLeftForValidationErrorPopup);
        }
      }
    }

    public override void HookEvents()
    {
      base.HookEvents();
      if (!m_selectionChangeHooked && ShouldHookCellSelectionChange)
      {
        RuntimeWorksheet.Worksheet.SelectionChange += HandleSelectionChanged;
        m_selectionChangeHooked = true;
      }
    }

    public override void UnhookEvents()
    {
      base.UnhookEvents();

      if (m_selectionChangeHooked)
      {
        RuntimeWorksheet.Worksheet.SelectionChange -= HandleSelectionChanged;
        m_selectionChangeHooked = false;
      }
    }

    private void HandleSelectionChanged(Object sender, RangeEventArgs e)
    {
      ExcelRange activeCell = null;
      ExcelRange activeArea = null;
      try
      {
        this.UseOfflineExpressionEvaluation = true;

        bool ignoreSelectionChange = IgnoreSelectionChange(e.Target, out activeCell, out activeArea);
        HandleOrIgnoreSelectionChanged(ignoreSelectionChange, activeCell, activeArea);
      }
      finally
      {
        this.UseOfflineExpressionEvaluation = false;
      }
    }

    /// <summary>
    /// Determines if the selection change event should be ignored.
    /// </summary>
    /// <param name="selectedRange">Excel range that the user selected</param>
    /// <param name="activeCell">active cell within the selected range</param>
    /// <param name="activeArea">the area in which activeCell resides</param>
    /// <returns>true if selection change event should be ignored</returns>
    private bool IgnoreSelectionChange(ExcelRange selectedRange,
                                       out ExcelRange activeCell, out ExcelRange activeArea)
    {
      activeCell = null;
      activeArea = null;
      var rtCol = Owner as RTColumn;
      if (IgnoreIrrelevantSelectionChange(rtCol, selectedRange, out activeCell))
        return true;

      activeArea = activeCell;
      if (rtCol != null)
      {
        if (IgnoreColumnSelectionChange(rtCol, activeCell, selectedRange))
          return true;
      }
      else
      {
        if (IgnoreFormSelectionChange(activeCell, selectedRange))
          return true;
        activeArea = selectedRange;
      }

      return false;
    }

    private static bool IgnoreIrrelevantSelectionChange(RTColumn rtCol, ExcelRange selectedRange,
                                                        out ExcelRange activeCell)
    {
      activeCell = null;

      if (rtCol != null && rtCol.BaseTable.ReadOnly)
        return true;

      if (selectedRange.CountAreas > 1)
        return true;

      activeCell = ExcelApplication.Instance.GetActiveCell();

      //sanity checkRange
      if (activeCell == null)
        return true;

      //Make sure this is within the same worksheet: it may not be when a user 
      //edits values and navigates to another sheet in the same workbook
      if (activeCell.Worksheet != selectedRange.Worksheet)
        return true;

      return false;
    }

    private bool IgnoreColumnSelectionChange(RTColumn rtCol, ExcelRange activeCell, ExcelRange selectedRange)
    {
      if (!rtCol.IsActive())
        return true;

      if (selectedRange.CountCells > 1)
        return true;

      if (!activeCell.Address.Equals(selectedRange.Address))
        return true;

      // check that the active cell is within the table's row area
      RTBaseTable.RowMode mode;
      if (!rtCol.ShouldHandleCellOperation(this, activeCell, out mode))
        return true;

      rtCol.ColumnCollection.RowMode = mode;
      oracle.adf.client.windows.excel.runtime.uicomponent.table.ColumnOptimization columnOptimization =
        new oracle.adf.client.windows.excel.runtime.uicomponent.table.ColumnOptimization(rtCol);

      // Quickly re-validate only if no rows are read-write
      if (!columnOptimization.IsReadOnlyRowSpecific && columnOptimization.ReadOnly)
        return true;

      //update the RowOffset to this current row so that we have correct formatting and to match
      //what we do for the non-ReadOnly case
      var rtTable = rtCol.Table;
      rtTable.RowOffset = rtTable.GetRowOffsetFromSheetRow(activeCell.SheetRow);

      // Quickly re-validate only if this row is read-only
      if (columnOptimization.IsReadOnlyRowSpecific && columnOptimization.ReadOnly)
        return true;

      return false;
    }

    private bool IgnoreFormSelectionChange(ExcelRange activeCell, ExcelRange selectedRange)
    {
      if (ReadOnly)
        return true;

      if (selectedRange.CountCells > 1)
      {
        if (!activeCell.IsInMergedArea)
          return true;

        ExcelRange mergedArea = activeCell.GetMergedArea();
        if (!selectedRange.Address.Equals(mergedArea.Address))
          return true;
      }
      else
      {
        if (!activeCell.Address.Equals(selectedRange.Address))
          return true;
      }

      ExcelRange origin = CellOrigin;

      if (origin == null || !activeCell.Address.Equals(origin.Address))
        return true;

      return false;
    }
    #endregion IEventListener
  }
}
