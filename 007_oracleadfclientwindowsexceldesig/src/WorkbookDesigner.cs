/*
 * Drives design-time support for one workbook: construction upgrades the workbook metadata and
 * builds the metadata manager, component manager, command handler, settings and authoring pane. It
 * also builds a map from worksheet to SheetContext, then activates the current sheet.
 * Workbook-level handlers (sheet activation, deactivation, cell change, setting change) stay
 * hooked for the designer's lifetime, while selection and double-click handlers sit only on the
 * active sheet and move with each activation. JdevWorkspace and JdevProject are built lazily from
 * the settings and dropped when the app home or project changes, which rebuilds the sheet map.
 * TestWorkbook tears the designer down and hands control to a callback in test mode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.common_internal;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.uimetadata;
using oracle.adf.client.windows.excel.common.uimetadata.converter;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.common.workbook;
using oracle.adf.client.windows.excel.designtime.jdev;
using oracle.adf.client.windows.excel.designtime.pagedef;
using oracle.adf.client.windows.excel.designtime.propertysheet;
using oracle.adf.client.windows.excel.designtime.res;
using oracle.adf.client.windows.excel.designtime.uicomponent;
using oracle.adf.client.windows.excel.om.api;
using Action = System.Action;

namespace oracle.adf.client.windows.excel.designtime
{
  /// <summary>
  /// Main controller for the development task pane in the worksheet add-in.
  /// Handles initialization of the task pane, listens to relevant workbook and UI
  /// events, etc.
  /// A key task of the WorkbookDesigner is to maintain consistency between the 
  /// workbook/worksheet (components) and the UI metadata that describes it.
  /// It is particularly active in handling user actions (e.g. cut, copy, resize gestures).
  /// Furthermore, it responds to other key events such as worksheet activation, etc.
  /// </summary>
  public sealed class WorkbookDesigner : IDisposable, IEventListener
  {
    #region Constructor and dtor

    /// <summary>
    /// Construct a WorkbookDesigner instance for the given workbook
    /// </summary>
    public WorkbookDesigner(ExcelWorkbook workbook,
                            OfficeTaskPaneCollection taskPanes,
                            Action enterTestModeCallback,
                            WorkbookStartupInfo startupInfo)
    {
      // The collection is only read later by Initialize, which builds the DesignerTaskPane from
      // it; the callback is only invoked at the end of TestWorkbook.
      m_taskPaneCollection = taskPanes;
      // will be invoked when we're told to go to test mode:
      EnterTestModeCallback = enterTestModeCallback; 
      
      m_workbook = workbook;
      m_startupInfo = startupInfo;
      // Must run after all fields are assigned, because Initialize reads m_workbook, m_startupInfo
      // and m_taskPaneCollection.
      DoSharedSetup();
    }

    /// <summary>
    /// "headless" version of the WorkbookDesigner, which doesn't have a host
    /// that provides us a task pane. The WorkbookDesigner used in this situation is
    /// designed for support of automated roundtrip testing.
    /// </summary>
    /// <param name="workbook"></param>
    internal WorkbookDesigner(ExcelWorkbook workbook)
    {
      // The flag makes Initialize skip adding the authoring pane to a task pane; the pane object
      // itself is still created.
      m_headless = true;
      m_workbook = workbook;
      m_startupInfo = new WorkbookStartupInfo(workbook);
      DoSharedSetup();
    }
    
    /// <summary>
    /// After the standard WorkbookDesigner constructor is called, DoSharedSetup should be called
    /// to finish initialization.
    /// </summary>
    void DoSharedSetup()
    {
      // log a version banner 
      Logger.CommonLogger.LogInfo(DTResources.DesignerInitBanner,
                                  "Oracle ADF 11g Desktop Integration",
                                  "11.1.1.7.0.6882",
                                  m_workbook.FullName);
      
      // The upgrade runs before Initialize, so the metadata manager and settings built there read
      // the workbook only after conversion.
      WorkbookMetadataConversionManager.Upgrade(m_workbook);
      Initialize();
    
      // Note: this should go after Initialize(), so the command handler is created
      // by that point (creation of command handler enables buttons)
      ActivateWorksheet(m_workbook.ActiveSheet);
    }


    /// <summary>
    /// Dtor
    /// </summary>
    ~WorkbookDesigner()
    {
      // The finalizer path passes false, so it only marks the object disposed and leaves the pane,
      // console and event handlers alone.
      Dispose(false);
    }

    #endregion

    #region Properties

    // the UI controls that appear in the authoring pane:
    internal AuthoringPane AuthoringPane
    {
      get { return m_authoringPane; }
    }
    
    // the page def info for the active worksheet:
    internal PageDef CurrentPageDef
    {
      get
      {
        // Null until a non-reserved sheet has been activated, and briefly null while
        // ReloadJdevArtifacts rebuilds the sheet map.
        if (CurrentSheetContext == null)
          return null;
        return CurrentSheetContext.PageDef;
      }
    }

    // the context of the active worksheet:
    internal SheetContext CurrentSheetContext
    {
      get { return m_curSheetContext; }
      private set { m_curSheetContext = value; }
    }


    /// <summary>
    /// The metadata manager; it is the entry point for discovery and maniuplation of
    /// the metadata items associated with worksheets and other artifacts in the workbook.
    /// </summary>
    internal DTMetadataMgr MetadataMgr
    {
      get
      {
        return m_uiMetadataMgr;
      }
    }

    /// <summary>
    /// The workbook settings (Workbook Params)
    /// </summary>
    internal WorkbookSettings WorkbookSettings
    {
      get
      {
        return m_workbookSettings;
      }
    }

    /// <summary>
    /// A 'fingerprint' representing the footprint of all the components (and some other 
    /// artifacts) in the worksheet. During the lifetime of a WorkbookDesigner, this fingerprint
    /// serves as a way for the designer to detect if a change has occurred in the worksheet,
    /// which might need to be handled in one way or another as outlined in ADFdi design doc
    /// for maintaining consistency between components in the workbook and the UI metadata.
    /// </summary>
    internal List<string> WorksheetFootprint { get; private set; }
      #endregion

    /// <summary>
    /// Reinitialize the designer's infrastructure, typically called if the user makes a 
    /// significant change to application home that results in a new workspace/project.
    /// </summary>
    public void Reinitialize()
    {
      // Only the active sheet's buttons are re-enabled here; other sheets get theirs enabled when
      // ActivateWorksheet runs for them.
      ComponentManager.ReinitializeComponents();
      
      // for the current worksheet, disable/enable the buttons, so that toolbars
      // for buttons are updated to match current worksheet selection:
      if (CurrentSheetContext != null)
        CurrentSheetContext.Worksheet.Buttons.Enable();
    }

    #region ADFdi Operations

    /// <summary>
    /// Publish the metadata and pagedefs to the ADF application
    /// </summary>
    public void PublishWorkbook()
    {
      // If the edit-mode check refuses the command, nothing is published.
      if (DialogUtils.DisallowCommandIfEditMode(DTResources.DesignerPublishworkbook))
        return;
      DesignerPublishHelper publishHelper = new DesignerPublishHelper(m_workbook, this);
      publishHelper.Publish();
    }

    /// <summary>
    /// Enter test mode in which the current UI metadata is used as the basis for 
    /// runtime behavior.
    /// </summary>
    public void TestWorkbook()
    {
      // Steps run in this order: drop unused metadata, strip placeholders without screen redraws,
      // tear this designer down, switch the mode, then invoke the callback.
      Logger.CommonLogger.LogVerbose("entry");
      if (DialogUtils.DisallowCommandIfEditMode(DTResources.RunWorkbook))
        return;

      // clean up and delete unused metadata items (e.g. orphans)
      m_uiMetadataMgr.CleanMetadataItems();

      // Remove component placeholders, since they add bindings that should not be used
      // for support of testing
      ExcelApplication.Instance.InvokeWithNoScreenUpdating(() =>
                                             {
                                                ComponentManager.ClearComponentPlaceholdersForTestMode();
                                              });
     
      // Clear out the current state so that the new WorkbookRuntime instance doesn't
      // overlap. For example, the WorkbookDesigner instance created during TestMode will use the 
      // layout in the metadata. without any preceding/intervening call to PreWriteWorkbook.
      Terminate();
      
      // change startup mode to test mode, and re-enter startup procedure for workbook
      m_startupInfo.Mode = StartupMode.Test;
      // Runs last, after Terminate has removed the pane and unhooked the workbook handlers; Mode
      // was set on the shared startup info just before this call.
      EnterTestModeCallback();
      Logger.CommonLogger.LogVerbose("exit");
    }
    
    /// <summary>
    /// Reload all information from Jdev about the project and page definitions
    /// </summary>
    public void ReloadJdevArtifacts()
    {
      // Clearing both caches makes the lazy JdevWorkspace and JdevProject getters rebuild from the
      // current settings the next time they are read, which happens inside InitializeSheetMap
      // through GetPageDef.
      m_jdevWorkspace = null;
      m_jdevProject = null;
      
      // The sheet map is about to be replaced with new SheetContext objects, so the active sheet
      // is remembered and its new context looked up afterwards.
      ExcelWorksheet worksheetToRestore = CurrentSheetContext == null ? null : CurrentSheetContext.Worksheet;
      UnhookSheetContextEvents();
      CurrentSheetContext = null;

      InitializeSheetMap();
      SheetContext sc;
      // Only sheets that have worksheet metadata with a Worksheet component are in the rebuilt
      // map; other sheets are not found here.
      if (worksheetToRestore != null && m_sheetMap.TryGetValue(worksheetToRestore, out sc))
        CurrentSheetContext = sc;
      else
        CurrentSheetContext = null;
      HookSheetContextEvents();
      // The bindings tab is redrawn from the page definition just re-resolved against the reloaded
      // project.
      AuthoringPane.RefreshBindingsTab(CurrentPageDef);
      
    }
    

    /// <summary>
    /// Validate all UI components in the worksheet against the metadata merged
    /// from JDeveloper and the workbook layout metadata.
    /// </summary>
    public void ValidateWorkbookConfig()
    {
      // Only one console exists at a time: an open one is closed before a new one is made, even
      // when the designer is not initialized.
      if (m_validationConsole != null)
        CloseValidationConsole(true);
      if (! m_isInitialized)
      {
        Logger.CommonLogger.LogVerbose("WorkbookDesigner not initialized");
        return;
      }

      // The console is modeless; the FormClosed handler clears m_validationConsole when the user
      // closes it.
      m_validationConsole = new ValidationConsole(this);
      m_validationConsole.FormClosed += HandleValidationConsoleFormClosed;
      m_validationConsole.Show(ParentWindow.GetInstance);
      
    }

    /// <summary>
    /// Displays a popup dialog that shows all the validation rules that are in place,
    /// organized by component type.
    /// </summary>
    public void DisplayWorkbookValidationRules()
    {
      // The rules console lists rules for just these two types.
      Type[] validatedTypes =
          new Type[] {typeof (Workbook), typeof (WorksheetMetadata)};  
      RulesConsole console = new RulesConsole(validatedTypes);
      console.ShowDialog(ParentWindow.GetInstance);
    }

    /// <summary>
    /// Clean up orphans from worksheet
    /// </summary>
    public void CleanupOrphan()
    {
      // Delegates to Cleanup, which clears and removes the authoring pane, ends the context menu
      // and resets m_isInitialized; after that a later Cleanup does nothing.
      Cleanup();
    }

    #endregion

    #region Core helper methods

    /// <summary>
    /// Called by the PageDefDialog instance after the user completes a page def
    /// dialog interaction, and as a result, selects a new page definition for the
    /// worksheet.
    /// </summary>
    /// <param name="sheet">the worksheet instance</param>
    /// <param name="pageDef">the new pagedef</param>
    internal void NotifyNewPageDef(ExcelWorksheet sheet,
                                   PageDef pageDef)
    {
      // find the context object for the notifying worksheet, and set its pagedef;
      // then call ActivateWorksheet to do the right thing (refresh task pane UI, etc.)
      SheetContext sheetContext;
      // Sheets absent from the map, such as reserved sheets, are ignored.
      if (!m_sheetMap.TryGetValue(sheet, out sheetContext))
        return;
      
      // With a non-null PageDef already set, ActivateWorksheet skips the page definition chooser
      // and only refreshes the pane and metadata for this sheet.
      sheetContext.PageDef = pageDef;
      ActivateWorksheet(sheet);
    }

    /// <summary>
    /// Called to notify when the Workbook component compdef instance had a property (other than Version) 
    /// that changed. This is a hook for handling special actions we want to have happen.
    /// </summary>
    internal void HandleWorkbookPropertiesChanged(Workbook oldProperties, Workbook newProperties)
    {
      // if the app home folder changes, wipe out any jdev artifacts and refresh from the
      // new home folder
      if (! CommonUtils.AreNullOrEqual(oldProperties.ApplicationHomeFolder, newProperties.ApplicationHomeFolder))
      {
        ReloadJdevArtifacts();
        return;
      }
      
      // if a new project is selected, reload the pagedef info from this project
      if (! CommonUtils.AreNullOrEqual(oldProperties.Project, newProperties.Project))
      {
        ReloadJdevArtifacts();
        return;
      }
    }


    /// <summary>
    /// Called when a workbook setting is changed from the UI, e.g. via the workbook params dialog
    /// box
    /// </summary>
    private void HandleWorkbookSettingsChanged(object sender, WorkbookSettingChangedEventArgs e)
    {
      // Every other setting name is ignored here.
      if (e.Name.Equals("ApplicationHomeFolder") ||
          e.Name.Equals("Project"))
      {
        ReloadJdevArtifacts();
      }
    }

    /// <summary>
    /// Return a 'fingerprint' representing the footprint of all the components (and some other 
    /// artifacts) in the worksheet. Note: this should be kept in sync with the runtime equivalent
    /// method whichs misses out on a few fine-grained artifacts (like buttons, resource bundles),
    /// where the UI tolerates loose enforcement of consistency and won't cause a true reload if
    /// the fingerprint doesn't match.
    /// </summary>
    /// <param name="sheet">worksheet</param>
    /// <returns>list of string components representing column span, row span, height, and component type ('fingerprint')</returns>
    private List<string> GetCurrentFootprintAddress(ExcelWorksheet sheet)
    {
      // A null sheet yields an empty list rather than null, so WorksheetFootprint is never null
      // after an activation.
      List<string> result = new List<string>();
      if(sheet == null)
        return result;
        
      result = ComponentManager.GetWorksheetFootprintStrings(sheet, null);  
      return result;
    }

    /// <summary>
    /// Called when a new worksheet is activated
    /// </summary>
    private void ActivateWorksheet(ExcelWorksheet sheet)
    {
      // For a reserved sheet the method stops here: the footprint, current context and sheet
      // handlers keep belonging to the previously active sheet.
      if (ProcessSpecialSheets(sheet))
        return; // we won't do the bulk of designtime support for writing these sheets
      
      // The footprint is recomputed on each activation and after each cell change in
      // HandleSheetChange.
      WorksheetFootprint = GetCurrentFootprintAddress(sheet);
      
      // Kept so the authoring pane refresh receives the context being left.
      SheetContext oldSheetContext = m_curSheetContext;
     
      SheetContext sheetContext;
      // A sheet missing from the map gets a new context that is stored, so later lookups in
      // NotifyNewPageDef and HandleSheetChange find it.
      if (!m_sheetMap.TryGetValue(sheet, out sheetContext))
      {
        sheetContext = new SheetContext(this, sheet);
        m_sheetMap[sheet] = sheetContext;
      }
      
      // look for pagedef info, if none found and there are any to choose from
      // popup the pagedef chooser:
      if (sheetContext.PageDef == null && JdevProject.IsValid)
      {
        // user setting is empty if chooser popup opens
        PageDefFile selectedPageDef = SelectPageDef(null);

        // SelectPageDef never returns null. If the user picks nothing, the name stays the
        // placeholder "[no page definition selected]", GetPageDef turns that into an invalid
        // definition and a warning is reported.
        sheetContext.Settings.PageDefFile = selectedPageDef;

        PageDef pageDef = GetPageDef(selectedPageDef);
        sheetContext.PageDef = pageDef;

        if(!pageDef.IsValid)
        {
          PageDef.ReportWarning(selectedPageDef);
        }

        Logger.CommonLogger.LogVerbose("new page definition: {0}",
                                       selectedPageDef.PageDef);
      }
      
      // From here CurrentSheetContext and CurrentPageDef report the newly activated sheet; the
      // previous context reaches the pane only through oldSheetContext.
      m_curSheetContext = sheetContext;
      m_authoringPane.RefreshForWorksheetActivation(oldSheetContext);
      
      // tell the metadata manager that the sheet has changed; it might generate
      // different up-to-date metadata items for the sheet.
      m_uiMetadataMgr.SheetChanged(m_curSheetContext.Worksheet,
                                   m_curSheetContext.PageDef == null ? null : m_curSheetContext.PageDef.UsageId);

      // We do this (enable buttons) here so we don't miss out on initial activation of a worksheet.
      // We have a command handler requirement that no command handlers can do any work if the designer
      // is not creaated. Thus we we buttons (which might 'create/launch/activate' the command handler for
      // its button context) have to add their handlers when the designer is ready. Checking if the
      // designer is ready late when handling the button command wouldn't work, because we only
      // get notification of activation events once.
      sheetContext.Worksheet.Buttons.Enable();

      // Guarded by SheetContextEventsHooked, so a repeated activation of the same sheet, e.g. from
      // NotifyNewPageDef, adds no second set of handlers.
      HookSheetContextEvents();
    }

    /// <summary>
    /// Returns true for a reserved sheet name and disables the Insert Bindings button for it; the
    /// button is not re-enabled here.
    /// </summary>
    private bool ProcessSpecialSheets(ExcelWorksheet newSheet)
    {
      string sheetName = newSheet.Name;
      // disable the "Insert Bindings" button if the sheet is one that the user can't write to
      bool isReservedSheet = IsReservedSheet(sheetName);
      if (isReservedSheet)
        AuthoringPane.SetInsertBindingsButtonEnablement(false);
      return isReservedSheet;
    }

    /// <summary>
    /// Initialize any infrastructure needed by the AdfDesigner
    /// </summary>
    private void Initialize()
    {
      // The order in this method matters. The metadata manager comes before the components and
      // settings that use its items. Settings come before InitializeAppHome, which reads and
      // writes them. Property sheet handlers come before the authoring pane, the pane before the
      // sheet map, and hooking before the ready flag.
      m_designerTaskPane = new DesignerTaskPane(m_workbook, m_taskPaneCollection);

      ExcelWorksheet activeSheet = m_workbook.ActiveSheet;

      // == Initialize UI Metadata Manager ==
      m_uiMetadataMgr = new DTMetadataMgr(m_workbook);
      
      // delete unused metadata items (e.g. orphans) for any of the sheets
      m_uiMetadataMgr.CleanMetadataItems();

      // == Initialize component manager ==
      ComponentManager = new ComponentManager(this);
      
      // == Create command handler for worksheet and workbook toolbars ==
      CommandHandler = new DesignerCommandHandler(this);
      
      // == Initialize Workbook settings ==
      WorkbookMetadata workbookMd = m_uiMetadataMgr.FindOrCreateWorkbookMetadataItem();      
      // The settings wrap the workbook metadata item; InitializeAppHome may write to them before
      // HookEvents subscribes to SettingChanged, so those startup writes never trigger
      // ReloadJdevArtifacts.
      m_workbookSettings = new WorkbookSettings(workbookMd, m_startupInfo);

      // Before initializing PageDef related infrastructure, we need to
      // find an appapp home for the application JSW projects
      InitializeAppHome();
      
      // == Initialize the styles in the workbook ==
      StyleManager.InitializeDefaultStyles(m_workbook);

      // == Before creating the task pane, we initialize infrastructure
      // for property sheet support (e.g., defining property sheet item
      // id to method mapping
      PropertySheetUtils.InitializePropertySheetHandlers();

      // == Create task pane UI for the designer ==
      m_authoringPane = new AuthoringPane(this); 
      // In headless mode the pane is created but never placed in a task pane.
      if (!m_headless)
        m_designerTaskPane.Add(m_authoringPane, "Oracle ADF 11g Desktop Integration");

      // GetPageDef inside this call reads JdevProject, so the workspace and project are first
      // loaded here from the app home resolved above.
      InitializeSheetMap();

      ComponentManager.InitializeButtonComponents();
     
      // == Initialize context menu for designer (NOTE: also go to Class DesignerCellContextMenu) ==
      m_contextMenu = new DesignerCellContextMenu(this);

      // Needs m_workbookSettings to exist, since one of the hooked events belongs to it.
      HookEvents();
      
      // Set last; ValidateWorkbookConfig, Terminate and Cleanup all check this flag.
      m_isInitialized = true;
    }

    /// <summary>
    /// Called when a cell or collection of cells changes in a worksheet
    /// </summary>
    private void HandleSheetChange(object sender, RangeEventArgs e)
    {
      // Edits on sheets without a context are ignored; otherwise the component manager handles the
      // edit first, and only then is the footprint recomputed so it includes the edit.
      ExcelWorksheet worksheet = e.Target.Worksheet;
      SheetContext sheetContext;
      if (! m_sheetMap.TryGetValue(worksheet, out sheetContext))
        return;
      
      ComponentManager.DirectEdit(e.Target);
      WorksheetFootprint = GetCurrentFootprintAddress(worksheet);
    }

    // handle a Worksheet being deactivated (opposite of Activate notification)
    void HandleWorksheetDeactivated(object sender, WorksheetEventArgs e)
    {
      // Deactivation of any sheet other than the current one is ignored.
      bool eventApplies = m_curSheetContext != null &&
                          e.Worksheet.Equals(m_curSheetContext.Worksheet);
      if (!eventApplies)
        return; // no interest in this Deactivate - not the sheet we're working with

      // The selection and double-click handlers come off the sheet being left; ActivateWorksheet
      // puts them back on the next non-reserved sheet.
      UnhookSheetContextEvents();
    }

    private void InitializeAppHome()
    {
      // Resolution order: a stored folder that exists is kept; otherwise a .jws file found in the
      // workbook folder or one of its parents sets the folder; failing that, the user is asked.
      string origApphome = m_workbookSettings.ApplicationHomeFolder;
      if (!String.IsNullOrEmpty(origApphome) && Directory.Exists(origApphome))
      {
        // use existing value for app home
        Logger.CommonLogger.LogVerbose("WorkbookDesigner.InitializeAppHome: existing ok: " + origApphome);
        return;
      }

      // Default these properties to the location of the workbook's Excel file. This way,
      // any self-contained development package diretory where the user puts these will
      // work w/o any extra efforts.

      // If the worksheet is actually in a directory, look for .jws|.jpr in the same directory 
      // or anywhere up in a parent directory.
      string wsheetDir = Path.GetDirectoryName(m_workbook.FullName);
      // Stays null when the workbook folder does not exist, so such a workbook goes straight to
      // the prompt, which then starts in the Personal folder.
      string jwsPath = null;
      if (Directory.Exists(wsheetDir))
      {
        jwsPath = FileUtils.FindFileFromParents(wsheetDir, @".jws");
      } else
      {
        // if it's not a real dir, go with personal docs folder. this must be a special case (e.g. ADFDIUT)
        wsheetDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
      }
      if (jwsPath != null)
      {
        // found the .jws, so use its dir, and set it in wb settings
        origApphome = Path.GetDirectoryName(jwsPath);
        m_workbookSettings.ApplicationHomeFolder = origApphome; 
        Logger.CommonLogger.LogVerbose("WorkbookDesigner.InitializeAppHome: found .jws at " + origApphome);
        
        // try to match the project also:
        string jprPath = FileUtils.FindFileFromParents(wsheetDir, @".jpr");
        // The .jpr search also starts at the workbook folder, independently of where the .jws was
        // found; when none is found, Project keeps its old value.
        if (jprPath != null)
        {
          string newProject = JdevProject.GetProjectNameFromProjectFilePath(jprPath);
          m_workbookSettings.Project = newProject;
          Logger.CommonLogger.LogVerbose("WorkbookDesigner.InitializeAppHome: found .jpr at " + jprPath);
        }
        // Returns whether or not a project was matched.
        return;
      }
      
      // No .jws seen yet, so prompt the user to select a dir
      string prompt = DTResources.DesignerSelectApphomeTitle;
      string newApphome = null;
      // ClientInfo's headless setting suppresses the prompt, separately from m_headless; with no
      // prompt or a cancelled one, the settings keep their old, possibly empty, folder.
      if (! ClientInfo.Instance.Headless.Enabled)
        newApphome = FolderPropUtils.ChooseFolder(wsheetDir, prompt);
      if (newApphome != null)
      {
        origApphome = newApphome;
        Logger.CommonLogger.LogVerbose("WorkbookDesigner.InitializeAppHome: user selected " + origApphome);
        m_workbookSettings.ApplicationHomeFolder = origApphome;
      }
    }

    private void InitializeSheetMap()
    {
      // A fresh map replaces the old one, so contexts ActivateWorksheet created for sheets without
      // metadata are dropped until those sheets are activated again.
      m_sheetMap = new Dictionary<ExcelWorksheet, SheetContext>();
      ExcelWorksheet[] worksheets = m_workbook.GetWorksheets();
      foreach (ExcelWorksheet workSheet in worksheets)
      {
        // A sheet is mapped only when it is not reserved, has a worksheet metadata item and that
        // item carries a Worksheet component.
        if (IsReservedSheet(workSheet.Name))
          continue;

        // load the contexts down after initializing task pane controls
        // to make sure it is ready to refresh;
        WorksheetMetadata worksheetMetadata = MetadataMgr.FindWorksheetMetadataItem(workSheet);
        if (worksheetMetadata == null)
          continue;
        
        Worksheet worksheetComponent = worksheetMetadata.Worksheet;
        if (worksheetComponent == null)
          continue;

        SheetContext sheetContext = new SheetContext(workSheet, worksheetMetadata);
        PageDefFile pdFile = worksheetComponent.PageDef;
        // Without a page definition file the context keeps a null PageDef, so activating the sheet
        // later opens the chooser when the project is valid.
        if (pdFile != null)
        {
          sheetContext.PageDef = GetPageDef(pdFile);
        }
        
        m_sheetMap[workSheet] = sheetContext;
      }
    }

    internal StartupMode Mode
    {
      get
      {
        // An unset startup mode is reported as NoTestMode, so callers never see None.
        StartupMode mode = m_startupInfo.Mode;
        if (mode == StartupMode.None)
          mode = StartupMode.Designtime;
        return mode;
      }
    }

    internal ExcelWorkbook Workbook
    {
      get { return m_workbook; }
    }


    private static bool IsReservedSheet(string sheetName)
    {
      // Matching is by sheet name only, against the DIConstants reserved list.
      return DIConstants.AdfdiReservedSheetNames.Contains(sheetName);
    }

    // handle activation for an ExcelWorksheet by activating the designer
    void HandleWorksheetActivated(object sender, WorksheetEventArgs e)
    {
      ActivateWorksheet(e.Worksheet);
    }

    // update the selection in the UI when a new cell or range is selected
    private void HandleWorksheetSelectionChange(object sender, RangeEventArgs e)
    {
      // check if selected range is within a button - if so, ensure the button
      // is selected, as this event doesn't do that for us; also steal focus away
      // from the button to avoid automatic performance of button click
      MetadataSheetRow[] buttonRows = MetadataMgr.FindMetadataItems(e.Target, "Button");
      // When the range overlaps several buttons, only the first metadata row found is used.
      if (buttonRows != null && buttonRows.Length > 0)
      {
        string buttonId = buttonRows[0].Id;
        ExcelButton button = e.Target.Worksheet.Buttons.FindButtonById(buttonId);
        if (button != null)
          button.Focus();
      }
    }

    /// <summary>
    /// Clean up the WorkbookDesigner and stop listening to events.
    /// </summary>
    void Terminate()
    {
      // The console is closed even when not initialized; a second call after a completed Terminate
      // only does that, since Cleanup has cleared m_isInitialized.
      Logger.CommonLogger.LogVerbose("Terminate - entry");
      CloseValidationConsole(true);
      if (m_isInitialized)
      {
        Cleanup();
        UnhookEvents();
        Logger.CommonLogger.LogVerbose("Terminate - exit");
      }
      else
      {
        Logger.CommonLogger.LogVerbose("Terminate - exit, not initialized");
      }
    }

    void Cleanup()
    {
      if (m_isInitialized)
      {
        // The pane contents are cleared before the authoring pane is removed from the task pane.
        m_designerTaskPane.Clear();
        m_designerTaskPane.Remove(m_authoringPane);
        if (m_contextMenu != null)
        {
          m_contextMenu.Terminate();
          m_contextMenu = null;
        }
        // Clearing the flag makes later Cleanup and Terminate calls skip this teardown.
        m_isInitialized = false;
      }
    }

    /// <summary>
    /// Return the PageDef instance represented by the input PageDefFile instance
    /// </summary>
    /// <param name="pdf"></param>
    /// <returns>PageDef or invalid page def if no pagedefinition name set in pdf param</returns>
    internal PageDef GetPageDef(PageDefFile pdf)
    {
      // Three inputs map to the invalid definition: a null file, a null or empty name, and the
      // placeholder name SelectPageDef writes; the placeholder text must match there exactly.
      if (pdf == null)
        return JdevProject.CreateInvalidPageDefinition();

      string name = pdf.PageDef;
      if (String.IsNullOrEmpty(name))
        return JdevProject.CreateInvalidPageDefinition();

      if (name.Equals("[no page definition selected]"))
        return JdevProject.CreateInvalidPageDefinition();

      return JdevProject.GetPageDefinition(name);
    }

    /// <summary>
    /// Use a dialog box to select a page def name. The dialog lists names of page definitions
    /// in the jdev project's UI directory.
    /// </summary>
    /// <param name="pdFile">input/output parameter. Input name is selected as default. If no name selected, output will have name "[no page definition selected]"</param>
    /// <returns>the PageDefFile, carrying the chosen page definition name if one was chosen</returns>
    internal PageDefFile SelectPageDef(PageDefFile pdFile)
    {
      // Create PageDefFile with interim name, if input value is null
      if (pdFile == null)
      {
        // A null argument starts from the placeholder, so the dialog opens with no real default
        // and an unchanged result still maps to an invalid definition.
        pdFile = new PageDefFile();
        pdFile.PageDef = "[no page definition selected]";
      }

      PageDefinitionUsage selectedUsageId;
      // The name is replaced only when the picker returns true with a usage; otherwise it keeps
      // its input value. A non-null argument is changed in place and also returned.
      bool loadNewUsage = JdevUtils.PickPageDefinitionUsage(JdevProject, out selectedUsageId,
                                                            pdFile.PageDef);
      if (loadNewUsage && selectedUsageId != null)
      {
        pdFile.PageDef = selectedUsageId.Id;
      }

      return pdFile;
    }

    internal JdevWorkspace JdevWorkspace
    {
      get
      {
        // Built once and reused until ReloadJdevArtifacts clears it; the info message appears only
        // when a folder is set, so an unset app home stays silent.
        if (m_jdevWorkspace == null)
        {
          m_jdevWorkspace = new JdevWorkspace(m_workbookSettings.ApplicationHomeFolder);
          if (!m_jdevWorkspace.IsValid && !String.IsNullOrEmpty(m_workbookSettings.ApplicationHomeFolder))
          {
            MsgUtils.ReportInfo(DTResources.DesignerCannotLoadWorkspace);
          }
        }
        return m_jdevWorkspace;
      }
    }

    internal JdevProject JdevProject
    {
      get
      {
        if (m_jdevProject == null)
        {
          // Reading JdevWorkspace here may build the workspace first. The project message needs a
          // valid workspace and a set project name, so a bad app home yields one message, not two.
          m_jdevProject = JdevWorkspace.GetProject(m_workbookSettings.Project);
          if (!m_jdevProject.IsValid && JdevWorkspace.IsValid &&
              !String.IsNullOrEmpty(m_workbookSettings.Project))
          {
            string msg = DTResources.DesignerCannotLoadProject;
            msg = String.Format(msg, m_workbookSettings.Project);
            MsgUtils.ReportInfo(msg);
          }
        }
        return m_jdevProject;
      }
    }
    
    public void ToggleDesignerTaskPane()
    {
      // Only flips visibility; the pane and its contents stay in place.
      m_designerTaskPane.Visible = !m_designerTaskPane.Visible;
    }
    #endregion

    #region IDispose
    /// <summary>
    /// Exposes the ComponentManager for internal use
    /// </summary>
    internal ComponentManager ComponentManager { get; private set; }

    /// <summary>
    /// Exposes the command handler object that handle's ADFdi's command events
    /// </summary>
    public DesignerCommandHandler CommandHandler { get; private set; }


    /// <summary>
    /// The finalizer is suppressed because the disposing path has already released everything the
    /// finalizer would touch.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    private bool m_disposed;
    private void Dispose(bool disposing)
    {
      if (!m_disposed)
      {
        if (disposing)
        {
          // Disposes the authoring pane, disposes the console without closing it, then unhooks
          // events; m_disposed makes repeated calls do nothing. The task pane entry is removed
          // only by Cleanup.
          if (m_authoringPane != null)
          {
            m_authoringPane.Dispose();
            m_authoringPane = null;
          }

          CloseValidationConsole(false);
          UnhookEvents();
        }
        m_disposed = true;
      }
    }

    void CloseValidationConsole(bool closeForm)
    {
      // Returns at once when no console is open.
      if (m_validationConsole == null)
        return;

      // Closing the form raises FormClosed, whose handler re-enters this method with false and
      // clears the field; either way the field ends up null.
      if (closeForm)
        m_validationConsole.Close();
      else
        m_validationConsole.Dispose();
      m_validationConsole = null;
    }

    void HandleValidationConsoleFormClosed(object sender, FormClosedEventArgs e)
    {
      // The handler only drops the reference through the non-closing path, because the form is
      // already closing.
      SafeEventHandler.Invoke(()=>
                     {
                       CloseValidationConsole(false);
                     });
    }
    #endregion

    #region Event handling

    // pull up the appropriate editing experience for a double click, but only if we
    // can find a component to handle it.
    void HandleDoubleClickToEdit(object sender, CancelRangeEventArgs e)
    {
      // A null target is logged and the double-click keeps its default behaviour.
      ExcelRange target = e.Target;
      if (target == null)
      {
        Logger.CommonLogger.LogVerbose("Unexpected condition when handling double-click event: target range is null; ignoring");
        return;
      }
      
      // it could be a merged cell area, in which case we should only be testing the 
      // upper left cell
      if (target.IsInMergedArea)
      {
        // Only the top-left cell of a merged area is looked up, because the component search takes
        // a single cell.
        target = target.GetUpperLeftCorner();
      }

      // Finds the component that starts at or contains the cell; a plain cell yields null and the
      // double-click is left alone.
      MetadataSheetRow metadataRow = ComponentManager
          .FindOriginatingOrContainingComponentBySingleCell(target);
      if (metadataRow != null)
      {
        // now get a DTComponent instance for the metadata row
        ComponentFactory factory = new ComponentFactory(this);
        // e.Cancel is set only after a component has opened its editor, so double-clicks elsewhere
        // keep the spreadsheet's normal cell editing.
        DTComponent component = factory.GetComponent(metadataRow);
        if (component != null)
        {
          // tell the component to edit itself
          component.Edit();
          // notify rest of Excel/VSTO framework not to continue on beyond this
          // double-click event
          e.Cancel = true;
        }
      }
    }

    #endregion

    #region IEventListener Implementation
    /// <summary>
    /// Tracks the workbook-level handlers so that hooking twice or unhooking twice does nothing
    /// extra.
    /// </summary>
    bool EventsHooked { get; set; }

    // only hook events that should be ongoing while the workbook is
    // open and the AdfDesigner task pane is active. Activation/deactivation
    // of worksheets can still occur, and hook up other events dynamically.
    public void HookEvents()
    {
      // Sheet-level handlers are not attached here; ActivateWorksheet attaches them for the active
      // sheet.
      if (EventsHooked)
        return;

      m_workbook.WorksheetActivated += HandleWorksheetActivated;
      m_workbook.WorksheetDeactivated += HandleWorksheetDeactivated;
      m_workbook.SheetChange += HandleSheetChange;

      m_workbookSettings.SettingChanged += HandleWorkbookSettingsChanged;
      EventsHooked = true;
    }

    public void UnhookEvents()
    {
      // The context menu and sheet handlers are released before the flag check, so they come off
      // even when the workbook handlers were never hooked.
      if (m_contextMenu != null)
        m_contextMenu.UnhookEvents();
      
      UnhookSheetContextEvents();
      
      if (!EventsHooked)
        return;

      m_workbook.WorksheetActivated -= HandleWorksheetActivated;
      m_workbook.WorksheetDeactivated -= HandleWorksheetDeactivated;
      m_workbook.SheetChange -= HandleSheetChange;

      m_workbookSettings.SettingChanged -= HandleWorkbookSettingsChanged;
      EventsHooked = false;
    }

    /// <summary>
    /// The hooked handlers always belong to m_curSheetContext.Worksheet, and unhooking reads that
    /// same field, so they must come off before m_curSheetContext moves to another sheet; the
    /// Deactivated handler arranges this.
    /// </summary>
    private bool SheetContextEventsHooked { get; set; }
    private void HookSheetContextEvents()
    {
      if (SheetContextEventsHooked)
        return;
      
      // With no current context there is nothing to hook and the flag stays false.
      if (m_curSheetContext == null || m_curSheetContext.Worksheet == null)
        return;

      m_curSheetContext.Worksheet.SelectionChange += HandleWorksheetSelectionChange;
      m_curSheetContext.Worksheet.BeforeDoubleClick += HandleDoubleClickToEdit;
      SheetContextEventsHooked = true;
    }

    private void UnhookSheetContextEvents()
    {
      if (!SheetContextEventsHooked)
        return;

      m_curSheetContext.Worksheet.SelectionChange -= HandleWorksheetSelectionChange;
      m_curSheetContext.Worksheet.BeforeDoubleClick -= HandleDoubleClickToEdit;
      SheetContextEventsHooked = false;
    }

    #endregion

    #region Private fields

    // invoked when we're told to go to test mode
    private Action EnterTestModeCallback;
    /// <summary>
    /// Shared with the caller that built the designer; TestWorkbook changes its Mode before
    /// invoking the callback.
    /// </summary>
    private WorkbookStartupInfo m_startupInfo;
    private ValidationConsole m_validationConsole;
    /// <summary>
    /// True only for the single-argument constructor.
    /// </summary>
    private bool m_headless;
    private ExcelWorkbook m_workbook;
    private bool m_isInitialized;
    private DesignerCellContextMenu m_contextMenu;
    private DesignerTaskPane m_designerTaskPane;
    private OfficeTaskPaneCollection m_taskPaneCollection;
    private AuthoringPane m_authoringPane;
    private DTMetadataMgr m_uiMetadataMgr;
    private WorkbookSettings m_workbookSettings;
    /// <summary>
    /// Keyed by worksheet; filled by InitializeSheetMap and extended by ActivateWorksheet.
    /// </summary>
    private Dictionary<ExcelWorksheet, SheetContext> m_sheetMap;
    private SheetContext m_curSheetContext;
    /// <summary>
    /// Lazy caches behind the JdevProject and JdevWorkspace properties; null means rebuild on next
    /// read.
    /// </summary>
    private JdevProject m_jdevProject;
    private JdevWorkspace m_jdevWorkspace;

    #endregion

  }

  /// <summary>
  /// Unknown is the first member, so it is the default value of an unassigned field of this type.
  /// </summary>
  internal enum DragDropChangeType
  {
    Unknown,
    InsertBinding,
    InsertComponent
  }
}
