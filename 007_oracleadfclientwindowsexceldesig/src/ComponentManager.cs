/*
 * Manages the design-time components placed on the workbook. It finds each component's metadata
 * row by its origin cell or by a cell inside its footprint, and builds the matching component
 * object through one shared factory. Cell edits enter through DirectEdit, which takes one of three
 * paths: drag-and-drop payloads, single-cell edits that either delete or update a component, and
 * multi-cell edits that warn and reinitialize the designer when they overlap component cells.
 * Footprint helpers gather each component's cell addresses per worksheet. These are used to clear
 * placeholder content for test mode and to find overlapping edits.
 */
using oracle.adf.client.windows.excel.designtime.res;
using System;
using System.Collections.Generic;
using oracle.adf.client.windows.excel.designtime.pagedef;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.uimetadata;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.designtime.uicomponent;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.common_internal;

namespace oracle.adf.client.windows.excel.designtime
{
  internal sealed class ComponentManager
  {
    #region Private Data Members

    private WorkbookDesigner m_designer;
    private DTMetadataMgr m_uiMetadataMgr;
    /// <summary>
    /// Builds the DTComponent object for a metadata row or palette item; every draw, insert, edit
    /// and delete in this class goes through it.
    /// </summary>
    private ComponentFactory m_componentFactory;

    #endregion Private Data Members

    #region Ctor

    internal ComponentManager(WorkbookDesigner designer)
    {
      this.m_designer = designer;
      this.m_componentFactory = new ComponentFactory(designer);
      // The metadata manager is read once here, so every lookup in this class uses the manager the
      // designer held at construction.
      this.m_uiMetadataMgr = designer.MetadataMgr;
    }

    #endregion Ctor

    #region Private

    /// <summary>
    /// Checks if a component exists at origin
    /// </summary>
    /// <param name="origin">An origin cell</param>
    /// <returns>True, if a component exists at origin; otherwise, false</returns>
    private bool ComponentExists(ExcelRange origin)
    {
      // The warning is reported here, so callers only need to return when this gives true.
      if (this.FindComponent(origin) != null)
      {
        string message = StringHelper.SafeFormat(DTErrors.WarningAuthoringPaneComponentexists.Text, origin.Address);
        MsgUtils.ReportWarning(message);
        return true;
      }
      return false;
    }

    #endregion Private

    #region Internal

    /// <summary>
    /// Find a component with the specified origin address
    /// </summary>
    /// <param name="origin">An origin cell</param>
    /// <returns>A <see cref="MetadataSheetRow"/> if found; otherwise, null</returns>
    internal MetadataSheetRow FindComponent(ExcelRange origin)
    {
      if (origin == null)
        return null;

      MetadataSheetRow[] mdRows = this.m_uiMetadataMgr.FindMetadataItems(origin, null);
      if ((mdRows == null) || (mdRows.Length == 0))
        return null;

      // More than one row at one origin is reported as an error and treated as no component, so
      // callers never pick one of them arbitrarily.
      if (mdRows.Length > 1)
      {
        string errMsg =
          DTErrors.ErrorAuthoringPaneUnexpectedcomponent.GetMessage(origin.Address);
        MsgUtils.ReportError(errMsg);

        return null;
      }

      return mdRows[0];
    }

    /// <summary>
    /// Resolves one cell to a component, first as an origin and then as a cell inside a footprint.
    /// It gives null for null or multi-cell input, and when several components share the origin.
    /// </summary>
    internal MetadataSheetRow FindOriginatingOrContainingComponentBySingleCell(ExcelRange singleCell)
    {
      if (singleCell == null)
      {
        Logger.CommonLogger.LogVerbose("Input range is null.");
        return null;
      }

      if (!singleCell.IsSingleCell)
      {
        Logger.CommonLogger.LogVerbose("Input range is not a single cell.");
        return null;
      }

      MetadataSheetRow origMetaDataSheetRow = null;

      MetadataSheetRow[] mdRows = this.m_uiMetadataMgr.FindMetadataItems(singleCell, null);

      // A null or empty result from the origin lookup falls back to the footprint search.
      if ((mdRows == null) || (mdRows.Length == 0))
      {
        // we are not on the origin cell, maybe we are within the component area / footprint
        origMetaDataSheetRow = this.m_uiMetadataMgr.FindContainingMetadataItem(singleCell);
      }
      else
      {
        // we are on an origin cell
        if (mdRows.Length > 1)
        {
          Logger.CommonLogger.LogVerbose("{0} components are found at cell: {1} ", mdRows.Length, singleCell.AbsoluteAddress);
          string errMsg = DTErrors.ErrorAuthoringPaneUnexpectedMultipleComponents.GetMessage(singleCell.Address);
          MsgUtils.ReportError(errMsg);
          return null;
        }

        origMetaDataSheetRow = mdRows[0];
      }

      return origMetaDataSheetRow;
    }


    /// <summary>
    /// Finds all components that intersect the passed in range
    /// (by comparing the worksheet footprint of the components)
    /// </summary>
    /// <param name="range">The range to check for intersecting components</param>
    /// <returns>A list of intersecting metadata rows or empty if no components intersect</returns>
    internal MetadataSheetRow[] FindIntersectingComponentsByRange(ExcelRange range)
    {
      return this.m_uiMetadataMgr.FindIntersectingWorksheetItemsByRange(range);
    }

    /// <summary>
    /// Redraws only button components, all inside one call with screen updating off; rows of other
    /// types returned by the lookup are skipped.
    /// </summary>
    internal void InitializeButtonComponents()
    {
      MetadataSheetRow[] mdRows = this.m_uiMetadataMgr.FindButtonMetadataItems();
      if ((mdRows == null) || (mdRows.Length == 0))
        return;

      ExcelApplication app = ExcelApplication.Instance;
      app.InvokeWithNoScreenUpdating(() =>
      {
        Logger.CommonLogger.LogVerbose("Re-drawing all button components");
        // The active sheet is captured before drawing and activated again afterwards, so the same
        // sheet is active when its buttons collection is refreshed.
        ExcelWorksheet ws = this.m_designer.Workbook.ActiveSheet;
        foreach (var md in mdRows)
        {
          if (md is ButtonMetadata)
          {
            DTComponent comp = this.m_componentFactory.GetComponent(md);
            comp.Draw();
          }
        }

        if (ws != null)
        {
          ws.Activate();
          ws.Buttons.Refresh();
        }
      });
    }

    /// <summary>
    /// Same redraw pattern as InitializeButtonComponents, but for every valid row that is a
    /// WorksheetComponentMetadata.
    /// </summary>
    internal void ReinitializeComponents()
    {
      MetadataSheetRow[] mdRows = this.m_uiMetadataMgr.FindAllValidMetadataItems();
      if ((mdRows == null) || (mdRows.Length == 0))
        return;

      ExcelApplication app = ExcelApplication.Instance;
      app.InvokeWithNoScreenUpdating(() =>
      {
        Logger.CommonLogger.LogVerbose("Re-drawing all components");
        ExcelWorksheet ws = this.m_designer.Workbook.ActiveSheet;
        foreach (var md in mdRows)
        {

          if (md is WorksheetComponentMetadata)
          {
            DTComponent comp = this.m_componentFactory.GetComponent(md);
            comp.Draw();
          }
        }

        if (ws != null)
        {
          ws.Activate();
          ws.Buttons.Refresh();
        }
      });
    }

    /// <summary>
    /// Buttons are cleared first through their own ClearPlaceholder, then the cell contents of all
    /// component footprints in the workbook are cleared.
    /// </summary>
    internal void ClearComponentPlaceholdersForTestMode()
    {
      this.ClearAllButtons();
      ComponentManager.ClearAllComponentPlaceholderContent(this.m_designer.Workbook);
    }

    private void ClearAllButtons()
    {
      MetadataSheetRow[] mdRows = this.m_uiMetadataMgr.FindButtonMetadataItems();
      if ((mdRows == null) || (mdRows.Length == 0))
        return;

      // Unlike InitializeButtonComponents, a non-button row here throws
      // UnexpectedObjectTypeException instead of being skipped.
      foreach (var md in mdRows)
      {
        if (md is ButtonMetadata)
        {
          DTButton btn = (DTButton)this.m_componentFactory.GetComponent(md);
          btn.ClearPlaceholder();
        }
        else
          throw new UnexpectedObjectTypeException(md);
      }
    }

    /// <summary>
    /// Builds a map from worksheet name to all footprint addresses on that sheet, using a new
    /// DTMetadataMgr because the method is static. For example, two components on Sheet1 with
    /// footprints A1:C5 and E1:E3 give Sheet1 mapped to both addresses. It gives null when there
    /// are no valid rows; buttons are left out.
    /// </summary>
    private static Dictionary<string, List<string>> CreateWorksheetFootprintMap(ExcelWorkbook workbook)
    {
      DTMetadataMgr uiMetadataMgr = new DTMetadataMgr(workbook);
      MetadataSheetRow[] mdRows = uiMetadataMgr.FindAllValidMetadataItems();

      if ((mdRows == null) || (mdRows.Length == 0))
        return null;

      Dictionary<string, List<string>> wsFootPrintMap = new Dictionary<string, List<string>>();

      foreach (var md in mdRows)
      {
        //Skip button component creation
        if (md is ButtonMetadata)
          continue;

        if (md is WorksheetComponentMetadata)
        {
          WorksheetComponentMetadata wsc = md as WorksheetComponentMetadata;
          string wsName = wsc.WorksheetName;
          List<string> wsRangeList;
          // A sheet gets its list the first time one of its components is seen, so a sheet whose
          // footprints are all null still ends up with an empty list.
          if (!wsFootPrintMap.TryGetValue(wsName, out wsRangeList))
          {
            wsRangeList = new List<string>();
            wsFootPrintMap.Add(wsName, wsRangeList);
          }

          List<string> footprintAddresses = wsc.GetFootprintAddresses();
          if (footprintAddresses != null)
          {
            wsRangeList.AddRange(footprintAddresses);
          }
        }
      }

      return wsFootPrintMap;
    }

    internal static void ClearAllComponentPlaceholderContent(ExcelWorkbook workbook)
    {
      Logger.CommonLogger.LogVerbose("Clearing all component placeholders");

      Dictionary<string, List<string>> wsFootPrintMap = ComponentManager.CreateWorksheetFootprintMap(workbook);
      if (wsFootPrintMap == null)
        return;

      foreach (var wsName in wsFootPrintMap.Keys)
      {
        ExcelWorksheet ws = workbook.GetWorksheetByName(wsName);
        List<string> wsRangeList = wsFootPrintMap[wsName];
        if (wsRangeList != null && wsRangeList.Count > 0)
        {
          // All addresses of a sheet are merged into one range so its contents are cleared in a
          // single call; sheets with empty lists are skipped.
          ExcelRange range = ws.GetRange(wsRangeList);
          range.ClearContents();
        }
      }
    }

    /// <summary>
    /// Entry point for a changed range. A single cell is first tested as a drag-and-drop payload
    /// and only treated as a normal edit when that parse fails; multi-cell changes only get the
    /// footprint overlap check.
    /// </summary>
    internal void DirectEdit(ExcelRange target)
    {
      if (target.IsSingleCell)
      {
        DragDropChange dd = new DragDropChange(target);
        if (dd.IsValid)
          ProcessDragDropChange(dd);
        else
          ProcessSingleCellChange(target);
      }
      else
        ProcessMultiCellChange(target);
    }

    private void ProcessSingleCellChange(ExcelRange cell)
    {
      // Origin lookup first, then footprint containment; a cell outside every component is
      // ignored.
      MetadataSheetRow md = FindComponent(cell);
      if (md == null)
      {
        //Not an origin, see if it a part of another component's footprint
        md = this.m_uiMetadataMgr.FindContainingMetadataItem(cell);
        if (md == null)
          //does not belong anywhere
          return;
      }

      DTComponent comp = m_componentFactory.GetComponent(md);
      Logger.CommonLogger.LogVerbose("direct edit component: {0} at {1}", comp, cell);

      //Delete component if all component data has been deleted
      object val = cell.Value2;
      string str = val == null ? null : val.ToString();
      // An emptied cell (null value or empty text) deletes the whole component, except for tables,
      // which receive the empty edit through DirectEdit like any other value.
      if (string.IsNullOrEmpty(str) && !(comp is DTTable))
      {
        comp.Delete();
        return;
      }

      comp.DirectEdit(cell);
    }

    private void ProcessDragDropChange(DragDropChange dd)
    {
      Logger.CommonLogger.LogVerbose("entry");

      //NOTE: since Excel Interop does not allow us to intercept during a cell value change
      //we'll try to clear the content after the fact using ExcelApplication.Undo method.
      //This is not an undo, but a trick to clear the payload
      ClearPayloadFromTargetCell(dd);

      // For InsertBinding, Data is a binding id; for InsertComponent, it is passed to the command
      // handler as is. Any other type value from the payload throws.
      switch (dd.Type)
      {
        case DragDropChangeType.InsertBinding:
          InsertBinding(dd.Target, dd.Data);
          break;
        case DragDropChangeType.InsertComponent:
          this.m_designer.CommandHandler.InsertComponent(dd.Data);
          break;
        default:
          throw new NotSupportedException("Unexpected type: " + dd.Type);
      }
    }

    /// <summary>
    /// Uses Undo to remove the payload the drop wrote into the cell. For that one COM error code,
    /// the cell is blanked directly instead; every other COM error propagates.
    /// </summary>
    private static void ClearPayloadFromTargetCell(DragDropChange dd)
    {
      try
      {
        ExcelApplication app = ExcelApplication.Instance;
        app.Undo();
      }
      catch (System.Runtime.InteropServices.COMException ex)
      {
        if (ex.ErrorCode == HResult.OfficeInteropCallFailed)//no actions left to undo
          dd.Target.Value2 = string.Empty;
        else
          throw;
      }
    }

    /// <summary>
    /// Compares the edited range with the designer's current worksheet footprint. It does nothing
    /// when there is no worksheet, no footprint addresses or no footprint range.
    /// </summary>
    private void ProcessMultiCellChange(ExcelRange target)
    {
      ExcelWorksheet ws = target.Worksheet;
      List<string> fpList = m_designer.WorksheetFootprint;
      if ((ws == null) || (fpList.Count == 0))
        return;

      ExcelRange fpRange = ws.GetRange(m_designer.WorksheetFootprint);

      //No intersecting footprint
      if (fpRange == null)
      {
        Logger.CommonLogger.LogVerbose("The worksheet footprint range is empty");
        return;
      }

      //If we are pasting onto a component area
      if (target.Intersects(fpRange))
      {
        string title = DTResources.DesignerEditComponentPropertiesTitle;
        string message = DTResources.DesignerCannotEditComponentsInRangePrompt;

        // Display a message box (that does not use Universal Messaging to display alert messages.)
        MsgUtils.Alert(
          message,
          title,
          System.Windows.Forms.MessageBoxIcon.Warning);

        // re-initialize the designer and the model, because otherwise, the metadata rows would be out of synch
        this.m_designer.Reinitialize();
      }
    }

    /// <summary>
    /// Collects the footprint addresses of every component on the worksheet, except components
    /// whose whole footprint equals an entry in the exempt list. It gives an empty list, never
    /// null, when the worksheet metadata cannot be found.
    /// </summary>
    internal List<string> GetWorksheetFootprintStrings(ExcelWorksheet worksheet, List<List <string>> exemptFootprintsList)
    {
      List<string> footprintAddresses = new List<string>(); ;
      MetadataSheetRow[] mdRows = this.m_uiMetadataMgr.FindValidMetadataItemsForWorksheet(worksheet);

      // A null result is taken as a stale worksheet reference: the worksheet row's origin is
      // rewritten to the sheet's current reference formula and the lookup runs once more.
      if (mdRows == null)
      {
        Logger.CommonLogger.LogVerbose("Could not retrieve worksheet metadata rows: Worksheet ref has become invalid. Attempting to fix.");

        //try to fix worksheet reference
        WorksheetMetadata mdRow = this.m_uiMetadataMgr.FindWorksheetMetadataItem(worksheet);
        if (mdRow == null)
        {
          Logger.CommonLogger.LogVerbose("Unable to find worksheet metadata.");
          return footprintAddresses;
        }

        mdRow.OriginAddress = worksheet.CreateRangeRefFormula();
        Logger.CommonLogger.LogVerbose("Worksheet origin address fixed. Refetching metadata rows.");

        mdRows = this.m_uiMetadataMgr.FindValidMetadataItemsForWorksheet(worksheet);
      }

      foreach (var md in mdRows)
      {
        if (md is WorksheetComponentMetadata)
        {
          WorksheetComponentMetadata wsMDRow = (WorksheetComponentMetadata)md;
          List<string> fpAddresses = wsMDRow.GetFootprintAddresses();
          if (fpAddresses != null)
          {
            if (!IsExempted(exemptFootprintsList, fpAddresses))
            {
              footprintAddresses.AddRange(fpAddresses);
            }
          }
        }
      }

        return footprintAddresses;
      }

    /// <summary>
    /// A null exempt list exempts nothing; otherwise a footprint is exempt as soon as one entry
    /// matches it under AreFootprintsEqual.
    /// </summary>
    private bool IsExempted(List<List<string>> exemptList, List<string>footprint){
      if (exemptList == null)
        return false;

      foreach (List<string> fp in exemptList)
      {
        if (TempExcelUtils.AreFootprintsEqual(fp, footprint))
          return true;
      }
      return false;
    }

    /// <summary>
    /// Gives null when no addresses remain after exemptions; otherwise one range covering all of
    /// them.
    /// </summary>
    internal ExcelRange GetWorksheetFootprintRange(ExcelWorksheet worksheet, List<List<string>> exemptFootprintsList)//ignore footprint ranges (from components not being edited we need to ignore
    {
      List<string> footprintAddresses = GetWorksheetFootprintStrings(worksheet, exemptFootprintsList);

      if (footprintAddresses.Count == 0)
        return null;

      return worksheet.GetRange(footprintAddresses);
    }

    /// <summary>
    /// Inserts at the active range, and refuses with a warning when a component already has its
    /// origin there.
    /// </summary>
    internal void InsertComponent(UIComponentPaletteItem paletteItem)
    {
      if (paletteItem == null)
        throw new ArgumentNullException("paletteItem");

      ExcelApplication app = ExcelApplication.Instance;
      ExcelRange activeRange = app.GetActiveRange();

      Logger.CommonLogger.LogVerbose("Attemping to insert component ({0}) at {1}", paletteItem, activeRange);

      if (ComponentExists(activeRange))
      {
        Logger.CommonLogger.LogVerbose("Insert component cancelled: (exists)");
        return;
      }

      DTComponent comp = m_componentFactory.GetComponent(paletteItem);
      comp.Insert(activeRange);

      Logger.CommonLogger.LogVerbose("exit");
    }

    /// <summary>
    /// Resolves the binding id in the current page definition, then follows the same path as the
    /// overload below; its result is not used here.
    /// </summary>
    private void InsertBinding(ExcelRange cell, string bindingId)
    {
      if (cell == null)
        throw new ArgumentNullException("cell");
      if (bindingId == null)
        throw new ArgumentNullException("bindingId");

      PageDefBinding binding = this.m_designer.CurrentPageDef.FindBinding(bindingId, null);
      InsertBinding(cell, binding);
    }

    /// <summary>
    /// Gives false when the origin is taken or the user cancels the picker; otherwise it gives the
    /// result of the component's Insert.
    /// </summary>
    internal bool InsertBinding(ExcelRange targetRange, PageDefBinding binding)
    {
      if (ComponentExists(targetRange))
        return false;

      UIComponentPaletteItem item;
      if (!PickComponent(binding, out item))
        return false;

      return InsertNewComponent(binding, item, targetRange);
    }

    #region PickComponent
    /// <summary>
    /// Pick component associated with the passed in binding object
    /// </summary>
    /// <param name="binding">Pagedef binding object</param>
    /// <param name="item">An output parameter containing the selected item</param>
    /// <returns>True if user picked a component item; otherwise, false</returns>
    private static bool PickComponent(PageDefBinding binding, out UIComponentPaletteItem item)
    {
      //Retrieve list of supported components for binding
      List<UIComponentPaletteItem> componentList = BindingComponentMap.GetComponentList(binding.Type);
      string prompt = DTResources.DialogsChooseComponentToCreate;
      // The dialog is shown modally, owned by ParentWindow, and disposed in finally so it is
      // released even if ShowDialog throws; item is null for any result other than OK.
      SelectUIComponentDialog dialog = new SelectUIComponentDialog(componentList, prompt, null, null);

      try
      {
        System.Windows.Forms.IWin32Window parent = ParentWindow.GetInstance;
        if (dialog.ShowDialog(parent) != System.Windows.Forms.DialogResult.OK)
        {
          item = null;
          return false;
        }
        item = dialog.SelectedItem;
      }
      finally
      {
        dialog.Dispose();
      }

      return true;
    }

    #endregion PickComponent

    /// <summary>
    /// Looks up by origin only, unlike EditComponent, which also accepts footprint cells. A null
    /// target throws; a cell with no component gives null.
    /// </summary>
    internal DTComponent GetComponent(ExcelRange target)
    {
      if (target == null)
        throw new ArgumentNullException("target");

      MetadataSheetRow md = FindComponent(target);
      if (md == null)
        return null;

      return m_componentFactory.GetComponent(md);
    }

    internal bool InsertNewComponent(PageDefBinding binding, UIComponentPaletteItem item, ExcelRange targetRange)
    {
      DTComponent comp = m_componentFactory.GetComponent(item);
      return comp.Insert(binding, targetRange);
    }

    #region EditComponent

    /// <summary>
    /// Edit the component in the target cell range
    /// </summary>
    /// <param name="target">Target</param>
    internal void EditComponent(ExcelRange target)
    {
      if (target == null)
        throw new ArgumentNullException("target");
      Logger.CommonLogger.LogVerbose("entry: target={0}", target);

      // The command does nothing while a cell is in edit mode, as decided by the DialogUtils
      // helper.
      if (DialogUtils.DisallowCommandIfEditMode(DesignerRibbonResources.EditCompLabel))
        return;

      MetadataSheetRow md = FindOriginatingOrContainingComponentBySingleCell(target);
      if (md != null)
      {
        DTComponent comp = m_componentFactory.GetComponent(md);
        if (comp != null)
        {
          comp.Edit();
          Logger.CommonLogger.LogVerbose("exit");
          return;
        }
      }

      // Reached when no row is found or the factory gives null for it.
      MsgUtils.ReportWarning(DTResources.DesignerPropertysheetComponentnotfound);
    }

    #endregion EditComponent

    #region ButtonClick Handling

    /// <summary>
    /// Handles excel button click event
    /// </summary>
    /// <param name="sender">Event sender</param>
    /// <param name="e">Event args</param>
    internal void HandleExcelButtonClick(object sender, ExcelButtonEventArgs e)
    {
      EditButtonProperties(e.Button.TopLeftCell);
    }

    /// <summary>
    /// The button's top-left cell is used as the lookup cell, so a button is edited through the
    /// same cell lookup as any other component.
    /// </summary>
    private void EditButtonProperties(ExcelRange btnRange)
    {
      ExcelRange sv = ExcelApplication.Instance.GetActiveCell();
      if (sv != null)
        sv.Activate();

      ExcelApplication.Instance.Goto(btnRange, false);
      EditComponent(btnRange);
    }

    #endregion ButtonClick Handling

    /// <summary>
    /// Updates the view tables to remove any reference column references for the
    /// given table metadata row.
    /// </summary>
    /// <param name="mdRowRemove">Metadata to remove</param>
    internal void RemoveComponentReferences(MetadataSheetRow mdRowRemove)
    {
      // Only table rows are processed. Every other non-worksheet row on the same sheet drops its
      // references to the table, and then the current sheet's event and menu action sets are
      // purged of its id.
      if (!(mdRowRemove is TableMetadataSheetRow))
        return;

      MetadataSheetRow[] mdRows = this.m_uiMetadataMgr.FindValidMetadataItemsForWorksheet(mdRowRemove.OriginWorksheet);

      // Nothing to do if the worksheet has no component 
      if (mdRows == null || mdRows.Length == 0)
        return;

      string removeId = mdRowRemove.Id;

      foreach (var md in mdRows)
      {
        // Skip the MD for the component being removed, and
        // skip worksheet types.
        if (md.Id == removeId ||
            md.ElementType.Equals("Worksheet"))
          continue;

        if (md.HasComponentReferences(mdRowRemove))
          md.RemoveReferences(mdRowRemove);
      }

      // Remove the data displayed in authoring pane
      // before removing from Excel
      WorksheetSettings ws = this.m_designer.CurrentSheetContext.Settings;
      if (ws != null)
      {
        Worksheet data = ws.Worksheet;
        if (data != null)
        {
          // Example: two worksheet events, one of which refers to the removed table, set changed
          // to true, so the settings are written back below.
          bool changed = false;
          if (data.Events != null)
          {
            foreach (var we in data.Events)
              changed |= XmlComponentUtils.RemoveReferenceFromActionSet(we.ActionSet, removeId);
          }

          if (data.MenuItems != null)
          {
            foreach (var wm in data.MenuItems)
              changed |= XmlComponentUtils.RemoveReferenceFromActionSet(wm.SelectActionSet, removeId);
          }

          if (changed)
          {
            // The edited object is assigned back through the Worksheet setter, only when at least
            // one action set changed.
            ws.Worksheet = data;
          }
        }
      }

    }

    #endregion Internal
  }
}
