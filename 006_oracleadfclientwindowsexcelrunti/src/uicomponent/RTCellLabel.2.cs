/*
 * Writes a label expression's value into its origin cell and applies a named style to that cell,
 * or to the whole merged area it belongs to, together with a tooltip. Bind binds the style
 * expression and the tooltip. InitializeUI and TransferModelDataToSheet both go through UpdateUI,
 * which reads the style value each time. The label text is bound and evaluated lazily on first use
 * and then cached, so later refreshes rewrite the same text.
 */
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.compdef.cache;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.expression;
using oracle.adf.client.windows.excel.runtime.worksheet;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
  internal sealed class RTCellLabel : RTCellComponent, ISubcomponentOwner
  {
    internal RTCellLabel(RuntimeWorksheet runtimeWorksheet, CellLabelDefCache defCache)
      : base(runtimeWorksheet, defCache)
    {
      m_cellLabelDefCache = defCache;
      m_styleExpression = new RTStringExpression(
        runtimeWorksheet,
        this,
        m_cellLabelDefCache.CellLabelDef.StyleName);
      m_styleExpression.PropertyName = "StyleName";

      Tooltip = new RTTooltip(m_cellLabelDefCache.CellLabelDef, defCache, this);
    }

    #region IBindable

    public override void Bind()
    {
      m_styleExpression.Bind();
      // The tooltip created in the constructor is bound together with the style, and it is
      // rendered once in InitializeUI.
      Tooltip.Bind();
    }

    #endregion IBindable

    #region ISubcomponentOwner

    internal override bool TransferSheetDataToModel(bool changesOnly)
    {
      return false; // Nothing to do
    }

    internal override void TransferModelDataToSheet()
    {
      UpdateUI();
    }

    public override void InitializeUI()
    {
      UpdateUI();
      Tooltip.Render();
    }

    private void UpdateUI()
    {
      ExcelRange originCell = CellOrigin;
      if (originCell == null)
        return; // Should not happen, unless invalid component.

      // Update UI.
      originCell.Value2 = Value;
      // The value goes only to the origin cell, but the style and the lock cover the whole merged
      // area, so a merged label looks and behaves as one block.
      ExcelRange effectiveLobLabelRange = originCell.IsInMergedArea ? originCell.GetMergedArea() : originCell;
      effectiveLobLabelRange.ApplyStyle(m_styleExpression.Value);
      // Cells are locked only when the worksheet enables range locking; otherwise their lock state
      // is left unchanged.
      if (RuntimeWorksheet.ApplyRangeLocking)
      {
        effectiveLobLabelRange.Locked = true;
      }
    }

    public override void Terminate()
    {
      Tooltip.Clear();
    }

    public override void ClearData()
    {
      var origin = CellOrigin;

      if (origin == null)
        return;

      // Only the cell is emptied; m_label stays cached, so the next UpdateUI writes the same text
      // back.
      origin.Value2 = null;
    }

    public override string Id
    {
      get { return m_cellLabelDefCache.CellLabelDef.ComponentID; }
    }

    private string Value
    {
      get
      {
        // A null result from the expression is not cached, so in that case the label is evaluated
        // again on each read.
        if (m_label == null)
        {
          var labelExpression = new RTStringExpression(RuntimeWorksheet, this, m_cellLabelDefCache.CellLabelDef.Label);
          labelExpression.PropertyName = "Label";
          labelExpression.Bind();
          m_label = labelExpression.Value;
        }
        return m_label;
      }
    }

    public oracle.adf.client.windows.excel.om.api.ExcelRange CellOrigin
    {
      get { return m_cellLabelDefCache.SheetOriginCell; }
    }

    #endregion ISubcomponentOwner

    #region Members

    private RTStringExpression m_styleExpression;

    private string m_label;

    private CellLabelDefCache m_cellLabelDefCache;

    #endregion Members
  }
}
