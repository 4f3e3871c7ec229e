/*
 * A single-cell read-only output component that hands data transfer, binding, events and error
 * expression queries to an RTOutputText subcomponent. Model data flows only from the model to the
 * sheet. Each transfer reapplies the style expression's value and the subcomponent's read-only
 * state to the cell. For time zone conversion, a cell with no value is treated as insensitive.
 */
namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
  #region Using Directives

  using oracle.adf.client.windows.common;
  using oracle.adf.client.windows.datamanager;
  using oracle.adf.client.windows.excel.om.api;
  using oracle.adf.client.windows.worksheet;
  using oracle.adf.client.windows.excel.runtime.res;
  using oracle.adf.client.windows.excel.runtime.worksheet;
  using Common = oracle.adf.client.windows.excel.common;
  using Common_compdef = oracle.adf.client.windows.excel.common.compdef;
  using Common_worksheet = oracle.adf.client.windows.excel.common.worksheet;
  using Common_cache = oracle.adf.client.windows.excel.common.compdef.cache;
  using oracle.adf.client.windows.excel.runtime.expression;
  using System;
  using System.Windows.Forms;
  #endregion

  internal sealed class RTCellOutputText : RTCellComponent, ISubcomponentOwner, Common.ITimeZoneSensitive, common_internal.IEventListener
  {
    #region Member Variables

    private RTOutputText m_rtOutputText;
    private RTStringExpression m_styleExpression;
    private Common_cache.CellOutputTextDefCache m_cellOutputTextDefCache;

    #endregion

    #region Constructor

    internal RTCellOutputText(RuntimeWorksheet runtimeWorksheet, Common_cache.CellOutputTextDefCache defCache)
      : base(runtimeWorksheet, defCache)
    {
      // remember the def cache
      m_cellOutputTextDefCache = defCache;

      // create subcomponents and expressions
      m_rtOutputText = new RTOutputText(runtimeWorksheet, this, m_cellOutputTextDefCache.CellOutputTextDef.OutputText);

      m_styleExpression = new RTStringExpression(runtimeWorksheet, this, m_cellOutputTextDefCache.CellOutputTextDef.StyleName);
      m_styleExpression.PropertyName = "StyleName";
      // The tooltip reads from the same cell definition and def cache as the subcomponents.
      Tooltip = new RTTooltip(m_cellOutputTextDefCache.CellOutputTextDef, m_cellOutputTextDefCache, this);
    }

    #endregion

    #region Overrides

    /// <summary>
    /// Binds the output text, then the style expression, then the tooltip.
    /// </summary>
    public override void Bind()
    {
      m_rtOutputText.Bind();
      m_styleExpression.Bind();
      Tooltip.Bind();
    }

    public override void ClearData()
    {
      m_rtOutputText.ClearData();
    }

    /// <summary>
    /// Terminates the output text and clears the tooltip.
    /// </summary>
    public override void Terminate()
    {
      m_rtOutputText.Terminate();
      Tooltip.Clear();
    }

    /// <summary>
    /// Output cells never write to the model, so this always reports that nothing was transferred.
    /// </summary>
    internal override bool TransferSheetDataToModel(bool changesOnly)
    {
      return false;
    }

    internal override void TransferModelDataToSheet()
    {
      // transfer the data 
      m_rtOutputText.TransferModelDataToSheet();

      // update the UI
      UpdateUI();
    }

    /// <summary>
    /// Unlike the list cell, it only applies style and renders the tooltip, with no cell constraint
    /// step.
    /// </summary>
    public override void InitializeUI()
    {
      UpdateUI();
      Tooltip.Render();
    }

    private void UpdateUI()
    {
      // apply any style setting to the sheet
      m_rtOutputText.ApplyStyleAndLocked(m_styleExpression.Value, m_rtOutputText.ReadOnly);
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// This and the two following properties pass the subcomponent's errors expression details
    /// through unchanged.
    /// </summary>
    public override bool HasWorksheetErrorsExpression
    {
      get { return m_rtOutputText.HasWorksheetErrorsExpression; }
    }

    public override bool HasTableErrorsExpression
    {
      get { return m_rtOutputText.HasTableErrorsExpression; }
    }

    public override String ErrorsExpressionTableId
    {
      get { return m_rtOutputText.ErrorsExpressionTableId; }
    }

    public override String Id
    {
      get { return m_cellOutputTextDefCache.CellOutputTextDef.ComponentID; }
    }

    // CellOrigin property
    public ExcelRange CellOrigin
    {
      get { return m_cellOutputTextDefCache.SheetOriginCell; }
    }

    #endregion

    #region ITimeZoneSensitive Members

    public Common.TzSensitivity CheckTzSensitivity()
    {
      Common.TzSensitivity sensitivity = this.m_rtOutputText.CheckTzSensitivity();
      // If the component does not have a value, then we don't have to treat this case as sensitive
      // normally this would be displayed as TZ insensitive
      if (sensitivity != Common.TzSensitivity.Insensitive && string.IsNullOrEmpty(this.m_rtOutputText.Value))
      {
        sensitivity = Common.TzSensitivity.Insensitive;
      }

      return sensitivity;
    }

    public void ConvertTimeZoneSensitiveData(TimeZoneInfo previous, TimeZoneInfo current)
    {
      // Uses the adjusted sensitivity, so an empty cell is skipped even when its binding is time
      // zone sensitive.
      if (this.CheckTzSensitivity() != Common.TzSensitivity.IsSensitive)
        return;

      TimeZoneComponentHelper.ConvertCellValue(previous, current, this.m_rtOutputText.CellOrigin);
    }

    #endregion

    /// <summary>
    /// Returns the output text only when the target's sheet row and column equal the origin cell's,
    /// and null otherwise or when there is no origin.
    /// </summary>
    internal override RTActionableSubcomponent GetActionableSubcomponent(ExcelRange target)
    {
      ExcelRange cellOrigin = CellOrigin;
      if (cellOrigin != null)
      {
        if (cellOrigin.SheetRow == target.SheetRow && cellOrigin.SheetColumn == target.SheetColumn)
        {
          return m_rtOutputText;
        }
      }
      return null;
    }

    #region Implements IEventListener

    /// <summary>
    /// Event hooks are passed straight to the output text subcomponent.
    /// </summary>
    public void HookEvents()
    {
      m_rtOutputText.HookEvents();
    }

    public void UnhookEvents()
    {
      m_rtOutputText.UnhookEvents();
    }

    #endregion
  }
}
