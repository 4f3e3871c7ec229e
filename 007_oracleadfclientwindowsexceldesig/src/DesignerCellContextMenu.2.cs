/*
 * Supplies the design-time cell context menu with two entries, edit properties and delete
 * component. The menu is offered only in Design mode, and only when the right-clicked range
 * intersects a component on the designer's current worksheet. A chosen entry's command name is
 * routed to the designer's command handler.
 */
using oracle.adf.client.windows.excel.common.workbook;
using oracle.adf.client.windows.excel.designtime.res;
using oracle.adf.client.windows.excel.om.api;
using System;

namespace oracle.adf.client.windows.excel.designtime
{
  internal sealed class DesignerCellContextMenu : CellContextMenu
  {
    // ----- PUBLIC API -----

    internal DesignerCellContextMenu(WorkbookDesigner designer)
      : base(designer.Workbook)
    {
      m_designer = designer;
    }

    // ----- IMPLEMENTED ABSTRACTS -----

    protected override void AddMenuItems()
    {
      AddContextMenuItem(EditComponentCommand, DTResources.ContextMenuEditProperties);
      AddContextMenuItem(DeleteComponentCommand, DTResources.ContextMenuDeleteComponent);
    }

    protected override bool IsMenuAppropriate(ExcelRange target)
    {
      bool isMenuAppropriate = false;

      // Outside Design mode, or when there is no current worksheet, the result stays false and the
      // menu is not offered.
      if (m_designer.Mode == StartupMode.Design)
      {
        DesignerWorksheet worksheet = m_designer.WorksheetManager.CurrentWorksheet;
        if (null != worksheet)
        {
          isMenuAppropriate = worksheet.Components.IsThereAnIntersectingComponentAt(target);
        }
      }

      return isMenuAppropriate;
    }

    protected override void InvokeCommand(string commandName)
    {
      // Names are matched against the same constants registered in AddMenuItems, so both sides
      // must change together. Any other name throws.
      switch (commandName)
      {
        case EditComponentCommand:
          m_designer.CommandHandler.EditComponent();
          break;
        case DeleteComponentCommand:
          m_designer.CommandHandler.DeleteComponent();
          break;
        default:
          throw new ArgumentOutOfRangeException(nameof(commandName), commandName);
      }
    }

    // ----- DATA -----

    private WorkbookDesigner m_designer;

    // ----- CONSTANTS -----

    private const string EditComponentCommand = "_adfdi_EditComponentContextMenuCommand";
    private const string DeleteComponentCommand = "_adfdi_DeleteComponentContextMenuCommand";
  }
}
