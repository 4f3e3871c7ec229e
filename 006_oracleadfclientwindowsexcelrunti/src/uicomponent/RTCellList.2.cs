/*
 * A single-cell list of values component that hands data transfer, binding, events and time zone
 * handling to an RTList subcomponent. A style name expression and a tooltip are built from the
 * same cell definition. The style expression's value and the list's read-only state are applied to
 * the cell whenever model data reaches the sheet and when the UI is initialized.
 */
namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
  #region Using Directives

  using oracle.adf.client.windows.common;
  using oracle.adf.client.windows.excel.om.api;
  using Common = oracle.adf.client.windows.excel.common;
  using Common_compdef = oracle.adf.client.windows.excel.common.compdef;
  using Common_cache = oracle.adf.client.windows.excel.common.compdef.cache;
  using oracle.adf.client.windows.excel.runtime.worksheet;
  using oracle.adf.client.windows.excel.runtime.expression;
  using System;
  using System.Collections.Generic;
  using System.Windows.Forms;
  #endregion

  internal sealed class RTCellList : RTCellComponent, ISubcomponentOwner, Common.ITimeZoneSensitive, common_internal.IEventListener
  {
    #region Member Variables

    private RTList m_rtList;
    private RTStringExpression m_styleExpression;
    private Common_cache.CellListDefCache m_cellListDefCache;

    #endregion

    #region Constructor

    internal RTCellList(RuntimeWorksheet runtimeWorksheet, Common_cache.CellListDefCache defCache)
      : base(runtimeWorksheet, defCache)
    {
      // remember the def cache
      m_cellListDefCache = defCache;

      // create subcomponents
      m_rtList = new RTList(runtimeWorksheet, this, m_cellListDefCache.CellListDef.ListOfValues);

      // create expressions
      m_styleExpression = new RTStringExpression(runtimeWorksheet, this, m_cellListDefCache.CellListDef.StyleName);
      m_styleExpression.PropertyName = "StyleName";
      Tooltip = new RTTooltip(m_cellListDefCache.CellListDef, m_cellListDefCache, this);
    }

    #endregion

    #region Overrides

    /// <summary>
    /// Binds the list, then the style expression, then the tooltip, so all three are ready before
    /// InitializeUI or a data transfer reads them.
    /// </summary>
    public override void Bind()
    {
      m_rtList.Bind();
      m_styleExpression.Bind();
      Tooltip.Bind();
    }

    public override void ClearData()
    {
      m_rtList.ClearData();
    }

    /// <summary>
    /// Terminates the list subcomponent and clears the tooltip.
    /// </summary>
    public override void Terminate()
    {
      m_rtList.Terminate();
      Tooltip.Clear();
    }

    internal override bool TransferSheetDataToModel(bool changesOnly)
    {
      // A read-only list sends nothing back and reports false.
      if (ReadOnly)
        return false;

      return m_rtList.TransferSheetDataToModel(changesOnly);
    }

    internal override void TransferModelDataToSheet()
    {
      // transfer the data 
      m_rtList.TransferModelDataToSheet();

      // update the UI
      UpdateUI();
    }

    /// <summary>
    /// Applies the style and locked state, then constrains the cell with the list's values, then
    /// renders the tooltip.
    /// </summary>
    public override void InitializeUI()
    {
      UpdateUI();
      m_rtList.ConstrainCellToList(false, true, false);
      Tooltip.Render();
    }

    /// <summary>
    /// Each call re-evaluates the style expression, so a changed style name takes effect on the
    /// next transfer.
    /// </summary>
    private void UpdateUI()
    {
      // apply any style setting to the sheet
      m_rtList.ApplyStyleAndLocked(m_styleExpression.Value, m_rtList.ReadOnly);
    }

    #endregion

    #region Public Properties

    // Id
    public override String Id
    {
      get { return m_cellListDefCache.CellListDef.ComponentID; }
    }

    internal Boolean ReadOnly
    {
      get { return m_rtList.ReadOnly; }
    }

    // CellOrigin property
    public ExcelRange CellOrigin
    {
      get { return m_cellListDefCache.SheetOriginCell; }
    }


    public Common.TzSensitivity CheckTzSensitivity()
    {
      return m_rtList.CheckTzSensitivity();
    }

    /// <summary>
    /// Converts only when the list reports IsSensitive, and it converts the value at the list's own
    /// origin cell.
    /// </summary>
    public void ConvertTimeZoneSensitiveData( TimeZoneInfo previous, TimeZoneInfo current)
    {
      if (this.CheckTzSensitivity() != Common.TzSensitivity.IsSensitive)
        return;

      TimeZoneComponentHelper.ConvertCellValue(previous, current, this.m_rtList.CellOrigin);
    }

    internal RTList List
    {
      get { return m_rtList; }
    }

    internal void SetupDependentLOV()
    {
      m_rtList.SetupDependentLOV();
    }

    #endregion

    #region Implements IEventListener

    /// <summary>
    /// Event hooks are passed straight to the list subcomponent.
    /// </summary>
    public void HookEvents()
    {
      m_rtList.HookEvents();
    }

    public void UnhookEvents()
    {
      m_rtList.UnhookEvents();
    }

    #endregion

  }
}
