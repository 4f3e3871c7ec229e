/*
 * Defines the input-text cell component. CreateNewCompDef builds a CellInputText with a generated
 * "ITX" component ID, a default input text, a position taken from the range and the input-text
 * style. When a binding is given, the value becomes a binding expression for its ID. The
 * definition is kept in a CellInputTextMetadata row, which GetCompDef and SaveCompDef read and
 * replace. Draw writes the value expression and style to the row's origin cell.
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
  internal sealed class DTInputText : DTWorksheetComponent
  {
    internal DTInputText() 
    { 
    }

    protected override string DisplayName
    {
      get
      {
        return "ADF Input Text";
      }
    }

    protected override StringExpression GetDirectEditValueExpression(CellComponent compDef)
    {
      // Direct edit works on the input text's value expression; the cast throws for any other
      // compdef type.
      CellInputText cellInput = (CellInputText)compDef;
      return cellInput.InputText.Value;
    }

    protected override MetadataSheetRow CreateMetadataRow(ExcelRange origin)
    {
      return new CellInputTextMetadata(Designer.MetadataMgr, origin);
    }

    protected override CellComponent CreateNewCompDef(PageDefBinding binding, ExcelRange range)
    {
      CellInputText cellInputTextDef = new CellInputText();

      cellInputTextDef.ComponentID = XmlComponentUtils.CreateComponentId("ITX");
      cellInputTextDef.InputText = XmlComponentUtils.CreateInputText();
      cellInputTextDef.Position = XmlComponentUtils.CreateCellReference(range);
      cellInputTextDef.StyleName = XmlComponentUtils.CreateStyleExpression("_ADFDI_InputTextStyle");

      if (binding != null)
      {
        // Without a binding, the value keeps whatever CreateInputText gave it.
        cellInputTextDef.InputText.Value.Value = ExpressionUtils.ConstructBindingExpression(binding.Id);
      }

      return cellInputTextDef;
    }

    protected override CellComponent GetCompDef()
    {
      CellInputTextMetadata md = (CellInputTextMetadata)this.MetadataRow;
      return md.CellInputText;
    }

    protected override void SaveCompDef(CellComponent newCompDef)
    {
      CellInputTextMetadata md = (CellInputTextMetadata)this.MetadataRow;
      md.CellInputText = (CellInputText)newCompDef;
    }

    internal override void Draw()
    {
      CellInputTextMetadata md = this.MetadataRow as CellInputTextMetadata;
      CellInputText cellInput = md.CellInputText;

      // A missing InputText still draws, with a null value, rather than skipping the cell.
      ExpressionBase value = (cellInput.InputText != null) ? cellInput.InputText.Value : null;
      StyleExpression style = cellInput.StyleName;
      UpdateCellPlaceHolder(value, md.SheetOriginCell, style);
    }

  }
}
