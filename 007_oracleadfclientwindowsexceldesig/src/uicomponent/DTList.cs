/*
 * Defines the list-of-values cell component, which is identified by a list binding ID rather than
 * by a value expression. CreateNewCompDef builds a CellListOfValues with a generated "LST"
 * component ID, a default list of values, a position taken from the range and the same style as
 * input text. A given binding supplies the list ID. Direct edit changes that ID. The definition
 * lives in a CellListMetadata row, and Draw shows the list ID as the placeholder text.
 */
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.uimetadata;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.designtime.uicomponent;
using oracle.adf.client.windows.excel.designtime.pagedef;
using oracle.adf.client.windows.excel.om.api;

namespace oracle.adf.client.windows.excel.designtime.uicomponent
{
  internal sealed class DTList : DTWorksheetComponent
  {
    internal DTList()
    {
    }

    protected override string DisplayName
    {
      get
      {
        return "ADF List of Values";
      }
    }

    protected override bool SetDirectEditValue(string newValue, CellComponent compDef)
    {
      // Direct edit replaces the list binding ID rather than an expression, and this assumes
      // ListOfValues and ListID are already set.
      CellListOfValues cellList = (CellListOfValues)compDef;
      ListBindingID listId = cellList.ListOfValues.ListID;
      // The ID is written and true is returned only when CommonUtils.AreNullOrEqual reports a
      // difference. Example: with the ID "A", a new value of "A" returns false and writes nothing.
      if (!CommonUtils.AreNullOrEqual(newValue, listId.ID))
      {
        listId.ID = newValue;
        return true;
      }

      return false;
    }

    protected override MetadataSheetRow CreateMetadataRow(ExcelRange origin)
    {
      return new CellListMetadata(Designer.MetadataMgr, origin);
    }

    /// <summary>
    /// Create a brand new list of values component definition.
    /// </summary>
    /// <param name="binding">The binding context which will be used to create the list.</param>
    /// <param name="range">The origin where the comp def will be inserted.</param>
    /// <returns>the new list comp def.</returns>
    protected override CellComponent CreateNewCompDef(PageDefBinding binding, ExcelRange range)
    {
      CellListOfValues listCompDef = new CellListOfValues();

      listCompDef.ComponentID = XmlComponentUtils.CreateComponentId("LST");
      listCompDef.ListOfValues = XmlComponentUtils.CreateListOfValues();
      listCompDef.Position = XmlComponentUtils.CreateCellReference(range);
      // The list reuses the input-text cell style instead of a style of its own.
      listCompDef.StyleName = XmlComponentUtils.CreateStyleExpression("_ADFDI_InputTextStyle");

      if (binding != null)
      {
        // Without a binding, the list ID keeps whatever CreateListOfValues gave it.
        listCompDef.ListOfValues.ListID.ID = binding.Id;
      }

      return listCompDef;
    }

    protected override CellComponent GetCompDef()
    {
      CellListMetadata md = (CellListMetadata)this.MetadataRow;
      return md.CellList;
    }

    protected override void SaveCompDef(CellComponent newCompDef)
    {
      CellListMetadata md = (CellListMetadata)this.MetadataRow;
      md.CellList = (CellListOfValues)newCompDef;
    }

    internal override void Draw()
    {
      CellListMetadata md = this.MetadataRow as CellListMetadata;
      CellListOfValues list = md.CellList;

      ListOfValues compList = list.ListOfValues;
      // A null ListOfValues, ListID or ID falls back to an empty string, so the placeholder is
      // always drawn with some text.
      string tableId = ((compList != null) && (compList.ListID != null) && (compList.ListID.ID != null)) ? compList.ListID.ID : string.Empty;

      // This string overload differs from the expression-based UpdateCellPlaceHolder used by the
      // other components.
      this.UpdateCellPlaceholder(tableId, md.SheetOriginCell, list.StyleName);
    }
  }
}
