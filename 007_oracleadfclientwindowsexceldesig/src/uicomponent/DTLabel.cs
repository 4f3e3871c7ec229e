/*
 * Defines the label cell component. CreateNewCompDef builds a CellLabel with a generated "LBL"
 * component ID, a new label expression, a position taken from the range and the label style. When
 * a binding is given, the label becomes a binding label expression for its ID. The definition
 * lives in a CellLabelMetadata row, and Draw renders the label expression with its style at the
 * origin cell.
 */
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.uimetadata;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.designtime.uicomponent;
using oracle.adf.client.windows.excel.designtime.pagedef;
using oracle.adf.client.windows.excel.om.api;

namespace oracle.adf.client.windows.excel.designtime.uicomponent
{
  internal sealed class DTLabel : DTWorksheetComponent
  {
    internal DTLabel() 
    { 
    }

    protected override string DisplayName
    {
      get
      {
        return "ADF Label";
      }
    }

    protected override StringExpression GetDirectEditValueExpression(CellComponent compDef)
    {
      CellLabel cellLabel = (CellLabel)compDef;
      // The label expression itself is edited directly; it is not wrapped in a subcomponent as it
      // is for input or output text.
      return cellLabel.Label;
    }

    /// <summary>
    /// Create a new metadata row based on this origin.
    /// </summary>
    /// <param name="origin"></param>
    /// <returns></returns>
    protected override MetadataSheetRow CreateMetadataRow(ExcelRange origin)
    {
      return new CellLabelMetadata(Designer.MetadataMgr, origin);
    }

    protected override CellComponent CreateNewCompDef(PageDefBinding binding, ExcelRange range)
    {
      CellLabel cellLabelDef = new CellLabel();

      cellLabelDef.ComponentID = XmlComponentUtils.CreateComponentId("LBL");
      // Without a binding, the label stays as this freshly created, unset LabelExpression.
      cellLabelDef.Label = new LabelExpression();
      cellLabelDef.Position = XmlComponentUtils.CreateCellReference(range);
      cellLabelDef.StyleName = XmlComponentUtils.CreateStyleExpression("_ADFDI_LabelStyle");

      if (binding != null)
      {
        cellLabelDef.Label.Value = ExpressionUtils.ConstructBindingLabelExpression(binding.Id);
      }

      return cellLabelDef;
    }

    protected override CellComponent GetCompDef()
    {
      CellLabelMetadata md = (CellLabelMetadata)this.MetadataRow;
      return md.CellLabel;
    }

    protected override void SaveCompDef(CellComponent newCompDef)
    {
      CellLabelMetadata md = (CellLabelMetadata)this.MetadataRow;
      md.CellLabel = (CellLabel)newCompDef;
    }

    internal override void Draw()
    {
      CellLabelMetadata md = (CellLabelMetadata)this.MetadataRow;
      CellLabel cellLabel = md.CellLabel;

      // The label expression is passed straight through, so a null Label draws a null value.
      ExpressionBase value = cellLabel.Label;
      StyleExpression style = cellLabel.StyleName;
      UpdateCellPlaceHolder(value, md.SheetOriginCell, style);
    }
  }
}
