/*
 * Lists the kinds of node shown in the property sheet tree, mostly in pairs of a group node and
 * the item or property nodes beneath it.
 */
namespace oracle.adf.client.windows.excel.designtime.propertysheet
{
  /// <summary>
  /// Enumeration of the possible node types in the Excel EB property sheet.
  /// </summary>
  internal enum EBTreeNodeType
  {
    Unknown,
    Bindings,
    Binding,
    Components,
    Component,
    ComponentProperty,
    Column,
    ColumnProperty,
    Worksheet,
    WorksheetProperty,
    ExcelFunctions,
    Function,
    Resources,
    ResourceBundle,
    Styles,
    Style,
    TreeNodeDef,
    TreeChildItem,
    TreeHints,
    TreeHintItem,
    AttributeHints,
    AttributeHintItem,
    Workbook,
    WorkbookParams,
    WorkbookParamItem
  }
  
}
