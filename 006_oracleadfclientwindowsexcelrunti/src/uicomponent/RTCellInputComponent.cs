using System;
using oracle.adf.client.windows.common_internal;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.compdef.cache;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.expression;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.excel.runtime.worksheet;


namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
  /// <summary>
  /// Base class for input  like  cells - like Input Text, Input Date, List
  /// </summary>
  internal abstract class RTCellInputComponent : RTCellComponent, ISubcomponentOwner, ITimeZoneSensitive, IEventListener
  {
    private StyledCellComponent m_cellComponentDef;

    internal RTCellInputComponent(RuntimeWorksheet runtimeWorksheet,
                                  CellComponentDefCache cellDefCache, StyledCellComponent cellComp)
      : base(runtimeWorksheet, cellDefCache)
    {

      m_cellComponentDef = cellComp;
      CellStyleExpression = new RTStringExpression(runtimeWorksheet, this, m_cellComponentDef.StyleName);
      CellStyleExpression.PropertyName = "StyleName";
      Tooltip = new RTTooltip(cellComp, cellDefCache, this);
    }

    public override void Bind()
    {
      CellStyleExpression.Bind();
      Subcomponent.Bind();
      Tooltip.Bind();
    }

    public override void Terminate()
    {
      Subcomponent.Terminate();
      Tooltip.Clear();

      if (RuntimeWorksheet.IsDataEntryValidationEnabled)
      {
        //clear off applied borders
        try
        {
          Subcomponent.UseOfflineExpressionEvaluation = true;
          //Always restore borders if it is required as we could have 
          //scenarios when table component was moved or resized.
          //In case if table is not being terminated(due to language change) 
          //input cell will still have error borders. It's better to always restore borders when required.
          RestoreBorders(true);
        }
        finally
        {
          Subcomponent.UseOfflineExpressionEvaluation = false;
        }
      }
    }

    protected abstract RTInputSubcomponent Subcomponent { get; }

    public override string Id { get { return m_cellComponentDef.ComponentID; } }

    /// <summary>
    /// Sets default style and locked property for the cell on the sheet
    /// </summary>
    public override void InitializeUI()
    {
      UpdateUI();
      Tooltip.Render();
    }

    public override void ClearData()
    {
      Subcomponent.ClearData();
    }

    /// <summary>
    /// Transfers the data from model into the Excel cell.
    /// </summary>
    internal override void TransferModelDataToSheet()
    {
      Subcomponent.TransferModelDataToSheet();

      //restore the border only when the component is not being terminated.
      if (RuntimeWorksheet.IsDataEntryValidationEnabled)
        RestoreBorders(false);

      UpdateUI();
    }

    internal override bool TransferSheetDataToModel(bool changesOnly)
    {
      if (ReadOnly)
        return false;

      return Subcomponent.TransferSheetDataToModel(changesOnly);
    }

    private void UpdateUI()
    {      
      Subcomponent.ApplyStyleAndLocked(CellStyleExpression.Value, Subcomponent.ReadOnly);
    }

    /// <summary>
    /// Restores borders that may be changed due to validation.
    /// This should be called 
    /// (a) when the component is terminated so that the component returns to the state predating validation and any locale change
    /// (c) when cell is populated with new model data so that any user style is refreshed
    /// </summary>
    private void RestoreBorders(bool reapplyStyle)
    {
      //If this input component is originally readonly
      //then we should not have changed
      //any border when doing run time validation
      if (ReadOnly)
        return;

      ExcelRange range = CellOrigin;

      if (range == null)
        return;

      if (range.IsInMergedArea)
        range = range.GetMergedArea();

      range.ApplyStyleWithBorders(reapplyStyle ? range.StyleName : null);
    }

    internal string Value
    {
      get { return Subcomponent.Value; }
    }

    internal bool ReadOnly { get { return Subcomponent.ReadOnly; } }

    internal RTStringExpression CellStyleExpression { get; private set; }

    #region IValidateable

    public bool Validate(DataValidationResult results)
    {
      try
      {
        //Substitute dynamic values like UserId, $row, $tbl; 
        //otherwise if arguments reference dynamic content, 
        //this would cause subcomponent validation to fail.
        Subcomponent.UseOfflineExpressionEvaluation = true;

        if (ReadOnly)
          return true;

        return Subcomponent.Validate(results);
      }
      finally
      {
        Subcomponent.UseOfflineExpressionEvaluation = false;
      }
    }

    #endregion IValidateable

    #region IRTSubcompOwner

    public virtual ExcelRange CellOrigin { get { return m_cellComponentDefCache.SheetOriginCell; } }

    #endregion IRTSubcompOwner

    #region IEventListener

    public void HookEvents()
    {
      Subcomponent.HookEvents();
    }

    public void UnhookEvents()
    {
      Subcomponent.UnhookEvents();
    }

    #endregion IEventListener

    #region ITimeZoneSensitive

    public TzSensitivity CheckTzSensitivity()
    {
      TzSensitivity tzSens = Subcomponent.CheckTzSensitivity();
      if (tzSens != TzSensitivity.NONE && string.IsNullOrEmpty(Value))
      {
        tzSens = TzSensitivity.NONE;
      }

      return tzSens;
    }

    public void ConvertTimeZoneSensitiveData(System.TimeZoneInfo previous, System.TimeZoneInfo current)
    {
      if (CheckTzSensitivity() != TzSensitivity.TZSD)
        return;

      TimeZoneComponentHelper.ConvertCellValue(previous, current, Subcomponent.CellOrigin);
    }
    #endregion ITimeZoneSensitive
  }
}
