/*
 * Carries out the designer's ribbon commands against one WorkbookDesigner: inserting, editing and
 * deleting components through its ComponentManager, and editing workbook and worksheet settings
 * through property dialogs. Commands that act on a cell first normalise the active range, taking
 * the upper-left corner of a merged area so the component lookup sees its origin cell. Settings
 * edits report back to the designer afterwards: the workbook edit passes the before and after
 * definitions, and the worksheet edit passes a new page definition when it changed, so the
 * authoring pane can refresh.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.uimetadata;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.common.workbook;
using oracle.adf.client.windows.excel.designtime.propertysheet;
using oracle.adf.client.windows.excel.designtime.pagedef;
using oracle.adf.client.windows.excel.designtime.res;
using oracle.adf.client.windows.excel.designtime.uicomponent;
using oracle.adf.client.windows.excel.om.api;

namespace oracle.adf.client.windows.excel.designtime {

  // implementation of the command handler which actually executes commands
  public sealed class DesignerCommandHandler {
    internal DesignerCommandHandler(WorkbookDesigner designer) {
      m_designer = designer;
    }

    /// <summary>
    /// Resolves the palette item by name; if none matches, the overload below throws
    /// ArgumentNullException.
    /// </summary>
    public void InsertComponent(string paletteItemName) {
      if (paletteItemName == null) {
        throw new ArgumentNullException("paletteItemName");
      }

      InsertComponent(UIComponentList.FindPaletteItem(paletteItemName));
    }

    // ribbon: insert a control
    internal void InsertComponent(UIComponentPaletteItem paletteItem) {
      if (paletteItem == null) {
        throw new ArgumentNullException("paletteItem");
      }

      m_designer.ComponentManager.InsertComponent(paletteItem);
    }

    // ribbon: delete a control
    public void DeleteComponent() {
      // Acts on every component intersecting the selection: none gives a warning, one is deleted
      // directly through Delete, and two or more go through a single confirmation followed by
      // silent deletes.
      Logger.CommonLogger.LogVerbose("enter");
      ExcelRange range = ExcelApplication.Instance.GetActiveRange();
      if (range == null) {
        Logger.CommonLogger.LogVerbose("active range is null");
        return;
      }
      
      if (range.IsInMergedArea) {
        range = range.GetUpperLeftCorner();
      }

      // Refuses the command while a cell is in edit mode; nothing has been changed at this point.
      if (DialogUtils.DisallowCommandIfEditMode(DTResources.DeleteComponentTitle)) {
        return;
      }

      ComponentManager compManager = m_designer.ComponentManager;
       
      List<ExcelRange> componentOriginList = GetComponentOriginsForDeletion(range);
      int componentCount = componentOriginList.Count;

      Logger.CommonLogger.LogVerbose("delete component initiated: {0}, {1} component(s) selected",
                                     range, componentCount);

      if (componentCount == 0) {
        MsgUtils.ReportWarning(DTResources.DesignerPropertysheetComponentnotfound);
        return;
      }

      if (componentCount == 1) {
        ExcelRange origin = componentOriginList[0];
        DTComponent component = compManager.GetComponent(origin);

        if (component != null) {
          Logger.CommonLogger.LogVerbose("delete the component at location " + origin.Address);
          component.Delete();
        }
      }
      else {
        DeleteMultipleComponents(componentOriginList);
      }
    }

    /// <summary>
    /// The prompt defaults to No, and any answer but Yes leaves every component in place. Each
    /// component is removed with SilentDelete, so the user sees one confirmation and one summary
    /// rather than one per component; the summary reports the number of origins found, e.g. 3 for
    /// three selected components, even if a lookup returned null.
    /// </summary>
    private void DeleteMultipleComponents(List<ExcelRange> componentOriginList) {
      int componentCount = componentOriginList.Count;
      ComponentManager compManager = m_designer.ComponentManager;
      
      string title = DTResources.DeleteComponentTitle;
      string msg = DTResources.AuthoringPaneMultipleComponentsDeleteConfirm;

      msg = StringHelper.SafeFormat(msg, componentCount);
      DialogResult result = MsgUtils.Message(msg, title, 
        MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);

      if (result != DialogResult.Yes) {
        return;
      }

      DTComponent comp;

      foreach(ExcelRange componentOrigin in componentOriginList) {
        Logger.CommonLogger.LogVerbose("delete the component at location " + componentOrigin.Address);
        comp = compManager.GetComponent(componentOrigin);
        if (comp != null) {
           comp.SilentDelete();
        }
      }
      
      string msg2 = DTResources.AuthoringPaneMultipleComponentsDeleteDone;
      msg2 = StringHelper.SafeFormat(msg2, componentCount);
      MsgUtils.ReportInfo(title, msg2, (Exception)null);
      Logger.CommonLogger.LogVerbose("exit");
    }

    /// <summary>
    /// Collects the origin cell of each component intersecting the selection; rows without a valid
    /// origin are logged and skipped, so they neither count toward the total nor get deleted.
    /// </summary>
    private List<ExcelRange> GetComponentOriginsForDeletion(ExcelRange selectedRange) {
      List<ExcelRange> componentOriginList = new List<ExcelRange>();
      MetadataSheetRow[] metadataWithOriginList = m_designer.ComponentManager.FindIntersectingComponentsByRange(selectedRange);

      foreach (WorksheetComponentMetadata metadataWithOrigin in metadataWithOriginList) {
        ExcelRange origin = metadataWithOrigin.Origin;
        if (origin != null) {
          componentOriginList.Add(metadataWithOrigin.Origin);
        }
        else {
          Logger.CommonLogger.LogVerbose("unable to process worksheet components with invalid origin addresses");
        }
      }
      return componentOriginList;
    }

    /// <summary>
    /// Does nothing when the designer has no workbook settings. The definition is read twice: one
    /// result is kept as the before-value for HandleWorkbookPropertiesChanged, and the other is
    /// shown in the dialog with a site that adds the reset-ID verb.
    /// </summary>
    public void EditWorkbookProperties() {
      WorkbookSettings settings = m_designer.WorkbookSettings;
      if (settings != null) {
        Workbook oldWorkbookDef = settings.WorkbookDefComplete;
        Workbook site = settings.WorkbookDefComplete;

        // add verbs
        AdfdiComponentSite verbSite = new AdfdiComponentSite(site, null);

        verbSite.AddVerb(DTResources.ResetWorkbookIdTitle,
          new EventHandler(this.ResetWorkbookID));
        
        site.Site = verbSite;

        string title = DTResources.PropertysheetEditcomponentWorkbookTitle;
        string prompt = DTResources.PropertysheetEditcomponentPrompt;

        BasePropertyEditorDialog dlg = new BasePropertyEditorDialog(title, prompt, site);

        try {
          // The dialog is disposed in the finally block on every path, including cancel; any
          // result other than OK discards the edits.
          DialogResult result = dlg.ShowDialog(ParentWindow.GetInstance);

          if (result != DialogResult.OK) {
            return;
          }

          // retrieve the workbook object
          Workbook newWorkbookDef = dlg.SelectedObject as Workbook;

          // Stored into the settings first, then the designer is notified with both the old and
          // the new definition.
          settings.SetWorkbookDefAfterEditing(newWorkbookDef);
          m_designer.HandleWorkbookPropertiesChanged(oldWorkbookDef, newWorkbookDef);
        }
        finally {
          dlg.Dispose();
        }
      }
    }

    /// <summary>
    /// Verb handler run from the property dialog. If NotifyChanging refuses the change nothing
    /// happens; otherwise a confirmation defaulting to No guards replacing the ID, and
    /// NotifyChanged follows only when a new ID was set.
    /// </summary>
    private void ResetWorkbookID(object sender, EventArgs e) {
      Workbook workbook = AdfdiComponentSite.GetComponentFromVerb(sender) as Workbook;
      if (!AdfdiComponentSite.NotifyChanging(workbook)) {
        return;
      }

      string title = DTResources.ResetWorkbookIdTitle;
      string text = DTResources.ResetWorkbookIdConfirm;

      DialogResult res = MsgUtils.Message(text, title,
        MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);

      if (res == DialogResult.Yes) {
        Logger.CommonLogger.LogVerbose(title);
        workbook.WorkbookID = XmlComponentUtils.CreateWorkbookID();
        AdfdiComponentSite.NotifyChanged(workbook);
      }
    }

    // command handler for editing the worksheet properties
    public void EditWorksheetProperties() {
      // Needs both a current sheet context and its settings; if either is missing the command does
      // nothing.
      if (m_designer.CurrentSheetContext == null) {
        return;
      }

      WorksheetSettings wbSettings = m_designer.CurrentSheetContext.Settings;
      if (wbSettings == null) {
        return;
      }

      PageDefFile oldPageDefFile = wbSettings.PageDefFile;

      // launch worksheet settings dialog
      bool res = DTMetadataMgr.EditWorksheetSettings(wbSettings);
      if (res) {
        PageDefFile newPageDefFile = wbSettings.PageDefFile;

        // A page definition counts as changed when one appears where there was none, or when it
        // differs by Equals from the old one; both null counts as unchanged.
        if ((oldPageDefFile == null && newPageDefFile != null)
          || (oldPageDefFile != null && !oldPageDefFile.Equals(newPageDefFile))) {
          // get the pagedef
          PageDef pageDef = m_designer.GetPageDef(newPageDefFile);

          // An invalid page definition only produces a warning; the designer and the bindings tab
          // are still switched to it.
          if (!pageDef.IsValid) {
            PageDef.ReportWarning(newPageDefFile);
          }

          // notify designer about new pageDef
          m_designer.NotifyNewPageDef(m_designer.CurrentSheetContext.Worksheet, pageDef);
          // refresh the bindings tab for the new pageDef
          m_designer.AuthoringPane.RefreshBindingsTab(pageDef);
        }
      }
    }

    // command handler to invoke editing of the current component
    public void EditComponent() {
      // Same active-range handling as DeleteComponent, then ComponentManager edits whatever
      // component sits at that cell.
      ExcelRange range = ExcelApplication.Instance.GetActiveRange();
      if (range == null) {
        Logger.CommonLogger.LogVerbose("active range is null");
        return;
      }

      if (range.IsInMergedArea) {
        range = range.GetUpperLeftCorner();
      }

      m_designer.ComponentManager.EditComponent(range);
    }
    
    private WorkbookDesigner m_designer;
  } // class
} // namespace
