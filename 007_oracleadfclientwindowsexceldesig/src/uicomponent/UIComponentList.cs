/*
 * Holds the fixed set of UI palette items and finds one by id with a case-insensitive linear
 * search over AllPaletteItems, returning null when no id matches.
 */
using System.Collections.Generic;

namespace oracle.adf.client.windows.excel.designtime.uicomponent
{
  /// <summary>
  /// Defines the static palette of available UI controls and components. 
  /// </summary>
  internal static class UIComponentList
  {
    internal static UIComponentPaletteItem FindPaletteItem(string paletteItemId)
    {
      foreach(var item in AllPaletteItems)
      {
        // Because case is ignored, a lookup of "table" returns Table, and the first match in list
        // order wins.
        if(item.Id.Equals(paletteItemId, System.StringComparison.OrdinalIgnoreCase))
        {
          return item;
        }
      }
      return null;
    }

    #region List Definition
    /// <summary>
    /// Not in AllPaletteItems, so FindPaletteItem never returns it.
    /// </summary>
    internal static readonly UIComponentPaletteItem RibbonCommand
      = new UIComponentPaletteItem("WorksheetRibbonCommand", "ADF Ribbon Command", "ComponentImageAdfRibbonCommand");
    internal static readonly UIComponentPaletteItem CellInputText
      = new UIComponentPaletteItem("CellInputText", "ADF Input Text", "inputText.png");
    internal static readonly UIComponentPaletteItem CellInputDate
      = new UIComponentPaletteItem("CellInputDate", "ADF Input Date", "chooseDate.png");
    internal static readonly UIComponentPaletteItem CellLabel
      = new UIComponentPaletteItem("CellLabel", "ADF Label", "outputLabel.png");
    internal static readonly UIComponentPaletteItem CellListOfValues
      = new UIComponentPaletteItem("CellListOfValues", "ADF List of Values", "selectOneChoice.png");
    internal static readonly UIComponentPaletteItem CellOutputText
      = new UIComponentPaletteItem("CellOutputText", "ADF Output Text", "text.png");
    internal static readonly UIComponentPaletteItem CellImage
      = new UIComponentPaletteItem("Image", "ADF Image", "image.png");
    /// <summary>
    /// Table and ReadOnlyTreeTable share the same image key.
    /// </summary>
    internal static readonly UIComponentPaletteItem Table
      = new UIComponentPaletteItem("Table", "ADF Table", "table.png");
    internal static readonly UIComponentPaletteItem ReadOnlyTreeTable
      = new UIComponentPaletteItem("ReadOnlyTreeTable", "ADF Read-only Table", "table.png");
    /// <summary>
    /// Must stay below the items it lists, because static field initializers run in text order;
    /// placed earlier, it would hold nulls.
    /// </summary>
    internal static readonly List<UIComponentPaletteItem> AllPaletteItems
      = new List<UIComponentPaletteItem> { CellInputText, CellInputDate, CellOutputText, CellLabel, CellListOfValues, CellImage, Table, ReadOnlyTreeTable };
    #endregion
  }
}
