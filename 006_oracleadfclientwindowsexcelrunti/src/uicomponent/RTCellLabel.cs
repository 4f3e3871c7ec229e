/*
 * Shows a read-only text label in the component's origin cell. Bind only prepares the style
 * expression, while the label text is evaluated on the first read of Value and cached. UpdateUI
 * runs from both InitializeUI and TransferModelDataToSheet; it writes that text, applies the
 * evaluated style and, when the sheet applies range locking, locks the cell. Nothing flows back to
 * the model.
 */
using System;
using oracle.adf.client.windows.excel.common.uimetadata;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.excel.runtime.expression;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
  /// <summary>
  /// This runtime component represents the CellLabel component.
  /// </summary>
  internal sealed class RTCellLabel : RTWorksheetComponent, ICellComponent
  {
    #region methods

    public RTCellLabel(DIWorksheet diSheet, RTComponentCollection parent,
      CellLabelMetadata mdCellLabel)
      : base(diSheet, parent, mdCellLabel)
    {
      m_styleExpression = new RTStringExpression(diSheet, this, mdCellLabel.CellLabel.StyleName);
      // Id reads the metadata stored by the base constructor, which has already run, so Id is
      // usable here.
      m_styleExpression.ComponentId = Id;
      m_styleExpression.PropertyName = "StyleName";
    }

    public override void Bind()
    {
      m_styleExpression.Bind();
    }

    public override bool TransferSheetDataToModel(bool changesOnly)
    {
     // Label components never send updates to their model:
     return false;
    }

    public override void TransferModelDataToSheet()
    {
      // the assumption is that the model has already evaluated the expression
      // and executed the query.
      // so, now we only need to transfer that data to the UI.
      this.UpdateUI();
    }

    public override void InitializeUI()
    {
      this.UpdateUI();
    }

    private void UpdateUI()
    {
      ExcelRange cell = this.CellOrigin;
      if (cell == null) return; // coming from a dynamic table or tree that's out of scope.
      cell.Value2 = this.Value;
      // When the cell is merged, the style and lock go on the whole merged area, while the value
      // goes only to the origin cell.
      ExcelRange targetCell = cell.IsInMergedArea ? cell.GetMergedArea() : cell;
      targetCell.ApplyStyle(m_styleExpression.Value);
      // Unlike ApplyStyleAndLocked in RTCellComponent, the label always locks and never unlocks
      // when range locking is on.
      if (m_diSheet.ApplyRangeLocking)
      {
        targetCell.Locked = true;
      }
    }

    public override void ClearData()
    {
      ExcelRange cell = this.CellOrigin;
      if (cell == null) return;
      // Only the value is cleared. The style and lock stay as UpdateUI left them, and the cached
      // label text is kept for the next UpdateUI.
      cell.Value2 = null;
    }

    public override string Id
    {
      get
      {
        return this.CellLabelMetadata.CellLabel.ComponentID;
      }
    }
    public override SheetComponentType Type
    {
      get { return SheetComponentType.CellLabel; }
    }

    public string Value 
    {
      get  
      {
        // The label expression is built, bound and evaluated once, and later reads return the
        // cached text. A null result leaves m_label null, so the expression is rebuilt on the next
        // read.
        if (m_label == null)
        {
          // need to calculate the expression here:
          RTStringExpression labelExpression = new RTStringExpression(m_diSheet, 
            this, this.CellLabelMetadata.CellLabel.Label);
          labelExpression.ComponentId = Id; // for validation and diagnostics
          labelExpression.PropertyName = "Label";
          labelExpression.Bind();
          m_label = labelExpression.Value;
        }
        return m_label;
      }
    }

    public ExcelRange CellOrigin
    {
      get 
      {
        return this.SheetOriginCell;
      }
    }

    public bool CanInvokeAction(RTCellComponent subComponent, ExcelRange target)
    {
      // This component doesn't have actions. 
      return false;
    }

    private CellLabelMetadata CellLabelMetadata
    {
      get 
      {
        return m_mdRow as CellLabelMetadata;
      }
    }
    
    #endregion

    #region data members

    private RTStringExpression m_styleExpression;
    private string m_label;

    #endregion
  }
}
