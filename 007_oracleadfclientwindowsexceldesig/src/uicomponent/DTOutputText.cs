/*
 * Defines the output-text cell component. CreateNewCompDef builds a CellOutputText with a
 * generated "OTX" component ID, a default output text, a position taken from the range and the
 * output-text style. When a binding is given, the value becomes a binding expression for its ID.
 * The definition is kept in a CellOutputTextMetadata row, which GetCompDef and SaveCompDef read
 * and replace. Draw renders the value with its style at the origin cell.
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
  internal sealed class DTOutputText : DTWorksheetComponent
  {
    internal DTOutputText()
    {
    }

    protected override string DisplayName
    {
      get
      {
        return "ADF Output Text";
      }
    }

    protected override StringExpression GetDirectEditValueExpression(CellComponent compDef)
    {
      CellOutputText cellOutput = (CellOutputText)compDef;
      // Direct edit works on the output text's value expression; the cast throws for any other
      // compdef type.
      return cellOutput.OutputText.Value;
    }

    protected override CellComponent CreateNewCompDef(PageDefBinding binding, ExcelRange range)
    {
      CellOutputText cellOutputTextDef = new CellOutputText();

      cellOutputTextDef.ComponentID = XmlComponentUtils.CreateComponentId("OTX");
      cellOutputTextDef.OutputText = XmlComponentUtils.CreateOutputText();
      cellOutputTextDef.Position = XmlComponentUtils.CreateCellReference(range);
      cellOutputTextDef.StyleName = XmlComponentUtils.CreateStyleExpression("_ADFDI_OutputTextStyle");

      if (binding != null)
      {
        // update default attributes 
        cellOutputTextDef.OutputText.Value.Value = ExpressionUtils.ConstructBindingExpression(binding.Id);
      }

      return cellOutputTextDef;
    }

    protected override MetadataSheetRow CreateMetadataRow(ExcelRange origin)
    {
      return new CellOutputTextMetadata(Designer.MetadataMgr, origin);
    }

    protected override CellComponent GetCompDef()
    {
      CellOutputTextMetadata md = (CellOutputTextMetadata)this.MetadataRow;
      return md.CellOutputText;
    }

    protected override void SaveCompDef(CellComponent newCompDef)
    {
      CellOutputTextMetadata md = (CellOutputTextMetadata)this.MetadataRow;
      md.CellOutputText = (CellOutputText)newCompDef;
    }

    internal override void Draw()
    {
      CellOutputTextMetadata md = this.MetadataRow as CellOutputTextMetadata;
      CellOutputText cellOutput = md.CellOutputText;

      OutputText output = cellOutput.OutputText;
      // When OutputText is missing, Draw returns without touching the cell. Input text instead
      // draws a null value in that case.
      if (output == null)
      {
        return;
      }

      ExpressionBase value = output.Value;
      StyleExpression style = cellOutput.StyleName;
      UpdateCellPlaceHolder(value, md.SheetOriginCell, style);
    }
  }
}
