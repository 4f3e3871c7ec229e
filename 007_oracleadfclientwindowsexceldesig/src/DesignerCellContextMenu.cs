/*
 * Cell context menu offering "edit properties" and "delete component" for design mode. The items
 * appear only when the designer is in Design mode and the right-clicked cell is a component origin
 * or lies inside a component's footprint. A merged cell is checked through its upper-left corner.
 * Both commands go to the designer's command handler without passing the target cell.
 */
using oracle.adf.client.windows.excel.designtime.res;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.common.uimetadata;
using oracle.adf.client.windows.excel.common.workbook;
using System;

namespace oracle.adf.client.windows.excel.designtime
{
  internal sealed class DesignerCellContextMenu : CellContextMenu
  {
    #region Private data members
    private const string EditComponentCommand = "_adfdi_EditComponentContextMenuCommand";
    private const string DeleteComponentCommand = "_adfdi_DeleteComponentContextMenuCommand";


    private WorkbookDesigner m_designer;
    #endregion

    #region Ctor
    internal DesignerCellContextMenu(WorkbookDesigner designer)
      : base(designer.Workbook)
    {
      this.m_designer = designer;
    }
    #endregion

    #region CellContextMenu Impl
    protected override void AddMenuItems()
    {
      this.AddContextMenuItem(DesignerCellContextMenu.EditComponentCommand, DTResources.ContextMenuEditProperties);
      this.AddContextMenuItem(DesignerCellContextMenu.DeleteComponentCommand, DTResources.ContextMenuDeleteComponent);
    }

    protected override bool IsMenuAppropriate(ExcelRange target)
    {
      if (this.m_designer.Mode == StartupMode.Designtime)
      {
        if(target.IsInMergedArea)
        {
          // The component lookup accepts only a single cell, so a merged area is reduced to its
          // upper-left corner first.
          target = target.GetUpperLeftCorner();
        }

        MetadataSheetRow origMetaDataSheetRow = this.m_designer.ComponentManager.FindOriginatingOrContainingComponentBySingleCell(target);

        return (origMetaDataSheetRow != null);
      }

      return false;
    }

    protected override void InvokeCommand(string commandName)
    {
      switch (commandName)
      {
        case EditComponentCommand:
          m_designer.CommandHandler.EditComponent();
          break;
        case DeleteComponentCommand:
          m_designer.CommandHandler.DeleteComponent();
          break;
        default:
          // Only the two command names registered in AddMenuItems are accepted; any other name
          // throws.
          throw new ArgumentOutOfRangeException("commandName", commandName);
      }
    }
    #endregion
  }
}
