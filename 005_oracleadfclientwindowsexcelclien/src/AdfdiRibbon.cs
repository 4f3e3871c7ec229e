/*
 * Drives the add-in's two ribbon tabs from a single RibbonState value, which comes either from the
 * active AdfdiWorkbook or from WorkbookManager. Refresh updates the designer tab first and then
 * the runtime tab. Workbook-activate events trigger a full Refresh; sheet-activate events update
 * only the per-sheet controls of whichever tabs are visible. Click handlers pass each command to
 * the current workbook's Designer or RuntimeController through SafeExcelEventHandler.Invoke.
 * Labels pass through NormalizeRibbonString so that null resources become empty text. The
 * worksheet-action buttons are kept in a list that only grows and that spills into an overflow
 * menu.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Action = System.Action;
using Microsoft.Office.Tools.Ribbon;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common_internal.logo;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.res;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.common.workbook;
using oracle.adf.client.windows.excel.client.Properties;
using oracle.adf.client.windows.excel.designtime;
using oracle.adf.client.windows.excel.designtime.res;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime;
using oracle.adf.client.windows.excel.runtime.res;

namespace oracle.adf.client.windows.excel.client
{
  internal partial class AdfdiRibbon : RibbonBase
  {
    #region Fields

    /// <summary>
    /// Built lazily by EnsureWorksheetButtonCapacity. Slots 0-4 are the five fixed worksheet
    /// buttons, and any later slots are buttons created inside m_worksheetActionsMenu. The list
    /// never shrinks, so unused slots are hidden rather than removed.
    /// </summary>
    private List<RibbonButton> m_rtWorksheetButtons;
    /// <summary>
    /// Disposed in Dispose(bool) when disposing is true and the container exists.
    /// </summary>
    private IContainer components;
    private RibbonButton m_workbookPropsButton;
    private RibbonGroup m_workbookDTGroup;
    private RibbonButton m_worksheetPropsButton;
    private RibbonButton m_dtAboutButton;
    private RibbonButton m_editComponent;
    private RibbonButton m_deleteComponent;
    private RibbonButton m_stopButton;
    private RibbonButton m_runButton;
    private RibbonButton m_publishButton;
    private RibbonButton m_reloadJdevButton;
    private RibbonButton m_reloadConfigButton;
    private RibbonButton m_setLogLevelButton;
    private RibbonButton m_addLogListenerButton;
    private RibbonGroup m_componentGroup;
    private RibbonGroup m_testGroup;
    private RibbonGroup m_logGroup;
    private RibbonMenu m_insertCompMenu;
    private RibbonGroup m_publishGroup;
    private RibbonToggleButton m_consoleToggle;
    private RibbonGroup m_connectGroup;
    private RibbonButton m_loginButton;
    private RibbonButton m_webAppButton;
    private RibbonButton m_logoutButton;
    private RibbonGroup m_worksheetGroup;
    private RibbonButton m_worksheetItem1Button;
    private RibbonButton m_worksheetItem2Button;
    private RibbonMenu m_worksheetActionsMenu;
    private RibbonGroup m_clearDataGroup;
    private RibbonButton m_clearAllDataButton;
    private RibbonButton m_rtAboutButton;
    private RibbonButton m_worksheetItem3Button;
    private RibbonButton m_worksheetItem4Button;
    private RibbonButton m_worksheetItem5Button;
    private RibbonButton m_adfTableButton;
    private RibbonButton m_adfOutputTextButton;
    private RibbonButton m_adfButtonButton;
    private RibbonButton m_adfReadOnlyTableButton;
    private RibbonButton m_adfLabelButton;
    private RibbonButton m_adfInputTextButton;
    private RibbonButton m_adfListofValuesButton;
    private RibbonGroup m_runtimeAboutGroup;
    /// <summary>
    /// Internal rather than private, so code outside this class in the assembly can reach the
    /// validate button.
    /// </summary>
    internal RibbonButton m_validateButton;

    #endregion

    #region Construction

    /// <summary>
    /// The ribbon is built with the factory from Globals. SetControlImages must run after
    /// InitializeComponent because it assigns to a control that InitializeComponent creates.
    /// </summary>
    public AdfdiRibbon()
      : base(Globals.Factory.GetRibbonFactory())
    {
      InitializeComponent();
      SetControlImages();
    }

    private void SetControlImages()
    {
      m_dtAboutButton.Image = Logo.AdfdiLogoImage16;
    }

    /// <summary>
    /// Detaches the application-level handlers first, so that later workbook or sheet events cannot
    /// re-enable controls. It then refreshes with DisabledAddin, which hides the runtime tab and
    /// disables almost every designer control.
    /// </summary>
    internal void Disable()
    {
      UnhookAppScopeEvents();
      Refresh(RibbonState.DisabledAddin);
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #endregion

    #region Events

    /// <summary>
    /// The ribbon's load and close events pair up hooking and unhooking. Removing a handler that
    /// was never added is a no-op in C#, so Disable followed by HandleRibbonClose does no harm.
    /// </summary>
    private void HandleRibbonLoad(object sender,
                                  RibbonUIEventArgs e)
    {
      SafeEventHandler.Invoke(HookAppScopeEvents);
    }

    private void HandleRibbonClose(object sender,
                                   EventArgs e)
    {
      SafeEventHandler.Invoke(UnhookAppScopeEvents);
    }

    /// <summary>
    /// Subscribes to four application-wide events. Every one must be mirrored in
    /// UnhookAppScopeEvents, or the ribbon stays referenced by the singletons after it closes.
    /// </summary>
    private void HookAppScopeEvents()
    {
      WorkbookEventManager.Instance.WorkbookActivate += HandleWorkbookActivate;
      WorkbookEventManager.Instance.WorkbookDeactivate += HandleWorkbookDeactivate;
      ExcelApplication.Instance.SheetActivated += HandleSheetActivated;
      Logger.CommonLogger.ConsoleDisplayEvent += HandleConsoleDisplayEvent;
    }

    private void UnhookAppScopeEvents()
    {
      WorkbookEventManager.Instance.WorkbookActivate -= HandleWorkbookActivate;
      WorkbookEventManager.Instance.WorkbookDeactivate -= HandleWorkbookDeactivate;
      ExcelApplication.Instance.SheetActivated -= HandleSheetActivated;
      Logger.CommonLogger.ConsoleDisplayEvent -= HandleConsoleDisplayEvent;
    }

    /// <summary>
    /// An integrated workbook supplies its own RibbonState. When CurrentAdfdiWorkbook is null,
    /// WorkbookManager works out the state instead, for example NoWorkbook or
    /// NonIntegratedWorkbook.
    /// </summary>
    private void HandleWorkbookActivate(object sender,
                                        WorkbookEventArgs e)
    {
      Logger.CommonLogger.LogVerbose("WorkbookActivate event received by Ribbon");
      var adfdiWorkbook = CurrentAdfdiWorkbook;
      var ribbonState = adfdiWorkbook != null ? adfdiWorkbook.RibbonState : WorkbookManager.Instance.GetRibbonState();
      Refresh(ribbonState);
    }

    private void HandleWorkbookDeactivate(object sender, WorkbookEventArgs e)
    {
      Logger.CommonLogger.LogVerbose("WorkbookDeactivate event received by Ribbon");
    }

    /// <summary>
    /// A sheet change does not change the RibbonState, so a full Refresh is skipped. Only the
    /// sheet-dependent controls of the tabs currently visible are updated.
    /// </summary>
    private void HandleSheetActivated(object sender, SheetEventArgs e)
    {
      Logger.CommonLogger.LogVerbose("SheetActivate event received by Ribbon");
      if (m_adfdiRuntimeTab.Visible)
      {
        UpdateRuntimeWorksheetActions();
      }
      if (m_adfdiDesignerTab.Visible)
      {
        UpdateWorksheetDesignerButtons();
      }
    }

    #endregion

    #region Properties

    private AdfdiWorkbook CurrentAdfdiWorkbook
    {
      get { return WorkbookManager.Instance.CurrentAdfdiWorkbook; }
    }

    /// <summary>
    /// Both accessors dereference CurrentAdfdiWorkbook without a check, so callers rely on an
    /// integrated workbook being current.
    /// </summary>
    private WorkbookDesigner Designer
    {
      get { return CurrentAdfdiWorkbook.Designer; }
    }

    private ExcelController RuntimeController
    {
      get { return CurrentAdfdiWorkbook.RuntimeController; }
    }

    #endregion

    #region Runtime Tab Methods



    /// <summary>
    /// Layout is suspended around the whole update and resumed at the end on both branches. The
    /// &amp;&amp; chain short-circuits, so RuntimeController is touched only when
    /// ShouldConfigureRuntimeControls allows it.
    /// </summary>
    private void UpdateRuntimeTab(RibbonState state)
    {
      m_adfdiRuntimeTab.SuspendLayout();
      LocalizeRuntimeTab();

      // Ensure there is a workbook config on current workbook.
      if (ShouldConfigureRuntimeControls(state)
          && RuntimeController.RibbonHelper != null
          && RuntimeController.RibbonHelper.Visible)
      {
        // Set title from workbook.
        m_adfdiRuntimeTab.Visible = true;
        // The tab's caption comes from the workbook's ribbon helper, not from a resource.
        m_adfdiRuntimeTab.Label = NormalizeRibbonString(RuntimeController.RibbonHelper.Title);

        // Only show connection controls if we are connectable.
        ConfigWorkbookButton(m_loginButton, WorkbookMethod.Login);
        // Each button is shown only when the helper returns a label for its method. The connection
        // group is then shown only if at least one of its three buttons survived.
        ConfigWorkbookButton(m_logoutButton, WorkbookMethod.Logout);
        ConfigWorkbookButton(m_webAppButton, WorkbookMethod.EditOptions);
        m_connectGroup.Visible = m_loginButton.Visible || m_logoutButton.Visible || m_webAppButton.Visible;

        // Only show clear data controls if enabled.
        ConfigWorkbookButton(m_clearAllDataButton, WorkbookMethod.ClearAllData);
        // The clear-data group and the about group each hold a single button, so each group's
        // visibility simply follows that button's.
        m_clearDataGroup.Visible = m_clearAllDataButton.Visible;

        ConfigWorkbookButton(m_rtAboutButton, WorkbookMethod.ViewAboutDialog);
        m_runtimeAboutGroup.Visible = m_rtAboutButton.Visible;
        
        UpdateRuntimeWorksheetActions();
      }
      else
      {
        // Every runtime control is also hidden and has its Tag cleared, so no stale command ids or
        // labels remain from a previous workbook.
        m_adfdiRuntimeTab.Visible = false;
        HideRuntimeControls();
      }
      m_adfdiRuntimeTab.ResumeLayout();
      m_adfdiRuntimeTab.PerformLayout();
    }

    /// <summary>
    /// Design-time, non-integrated, ignored and missing workbooks, and a disabled add-in, never get
    /// runtime controls. Test mode gets them in every edition except Engine, and a runtime workbook
    /// always does. Any state not listed falls through to false.
    /// </summary>
    private static bool ShouldConfigureRuntimeControls(RibbonState state)
    {
      switch (state)
      {
        case RibbonState.NoWorkbook:
        case RibbonState.NonIntegratedWorkbook:
        case RibbonState.IgnoredWorkbook:
        case RibbonState.DesignTimeWorkbook:
        case RibbonState.DisabledAddin:
          return false;
        case RibbonState.TestTimeWorkbook:
          return !(AddinConfiguration.Edition == AddinEdition.Engine);
        case RibbonState.RunTimeWorkbook:
          return true;
      }

      return false;
    }

    /// <summary>
    /// Re-reads the state from WorkbookManager so that changes made by the command that just ran
    /// are picked up.
    /// </summary>
    private void RefreshRuntimeTab()
    {
      UpdateRuntimeTab(WorkbookManager.Instance.GetRibbonState());
    }

    /// <summary>
    /// A null label from GetWorkbookMethodLabel means the workbook does not offer that method. The
    /// button is then hidden, disabled and blanked, and its ScreenTip copies the blank label.
    /// </summary>
    private void ConfigWorkbookButton(RibbonButton button, WorkbookMethod method)
    {
      var label = RuntimeController.RibbonHelper.GetWorkbookMethodLabel(method);
      button.Visible = label != null;
      button.Enabled = button.Visible;
      button.Label = button.Visible ? NormalizeRibbonString(label) : string.Empty;
      button.ScreenTip = button.Label;
    }

    /// <summary>
    /// With no actions, the group, every slot and the overflow menu are hidden. Otherwise up to
    /// five actions fill the five fixed buttons. With more than five, the fifth button is hidden,
    /// the rest go into the menu, and one extra slot is reserved for the skipped index.
    /// </summary>
    private void UpdateRuntimeWorksheetActions()
    {
      m_worksheetGroup.SuspendLayout();
      var actions = RuntimeController.RibbonHelper.GetCurrentWorksheetCommands();
      if (actions == null || actions.Count == 0)
      {
        m_worksheetGroup.Visible = false;
        if (m_rtWorksheetButtons != null)
        {
          foreach (var button in m_rtWorksheetButtons)
          {
            HideWorksheetButton(button);
          }
        }
        m_worksheetActionsMenu.Visible = false;
        m_worksheetActionsMenu.Enabled = false;
      }
      else
      {
        var actionCount = actions.Count;
        // Example with 7 actions: capacity must be 8. Actions 0-3 use slots 0-3, slot 4 is hidden,
        // and actions 4-6 shift to slots 5-7, which are menu items.
        EnsureWorksheetButtonCapacity(actionCount > 5 ? actionCount + 1 : actionCount);

        var offset = 0;
        for (var ii = 0; ii < actionCount; ii++)
        {
          // This runs once, at index 4. From then on offset is 1, so each later action lands one
          // slot further on, past the hidden fifth button.
          if (ii == 4 && actionCount > 5)
          {
            HideWorksheetButton(m_rtWorksheetButtons[ii]);
            offset = 1;
          }
          UpdateRuntimeWorksheetButton(m_rtWorksheetButtons[ii + offset], actions[ii]);
        }

        // Hides every slot after the last one used. With 3 actions this hides slots 3 up to
        // Count-1, including menu items created for an earlier sheet.
        int count = m_rtWorksheetButtons.Count;
        for (int ii = actionCount + offset; ii < count; ii++)
        {
          HideWorksheetButton(m_rtWorksheetButtons[ii]);
        }
        // The menu appears only in the overflow case. With exactly 5 actions all fit on buttons,
        // and the menu stays hidden.
        m_worksheetActionsMenu.Visible = actionCount > 5;
        m_worksheetActionsMenu.Enabled = m_worksheetActionsMenu.Visible;
        m_worksheetGroup.Visible = true;
      }
      m_worksheetGroup.ResumeLayout(false);
      m_worksheetGroup.PerformLayout();
    }

    private void UpdateRuntimeWorksheetButton(RibbonButton button, WorksheetCommand command)
    {
      button.Visible = true;
      button.Enabled = true;
      // The command id goes in Tag. InvokeWorksheetAction later casts Tag back to string and hands
      // it to the ribbon helper.
      button.Tag = command.Id;
      button.Label = NormalizeRibbonString(command.Label);
      button.ScreenTip = button.Label;
    }

    /// <summary>
    /// Also used for the connection, clear-data and about buttons. It resets Tag to an empty
    /// string, not null, but leaves ScreenTip untouched.
    /// </summary>
    private static void HideWorksheetButton(RibbonButton button)
    {
      button.Visible = false;
      button.Enabled = false;
      button.Tag = string.Empty;
      button.Label = string.Empty;
    }

    private void HideRuntimeControls()
    {
      HideWorksheetButton(m_loginButton);
      HideWorksheetButton(m_logoutButton);
      HideWorksheetButton(m_webAppButton);
      HideWorksheetButton(m_clearAllDataButton);
      HideWorksheetButton(m_rtAboutButton);
      if (m_rtWorksheetButtons != null)
      {
        foreach (var button in m_rtWorksheetButtons)
        {
          HideWorksheetButton(button);
        }
      }
      m_worksheetActionsMenu.Visible = false;
      m_worksheetActionsMenu.Enabled = false;
    }

    /// <summary>
    /// On first use the list is seeded with the five fixed buttons. Any extra slots are created
    /// through the ribbon factory, added to the overflow menu, and wired to InvokeWorksheetAction.
    /// Nothing is created when the list already holds count or more.
    /// </summary>
    private void EnsureWorksheetButtonCapacity(int count)
    {
      if (m_rtWorksheetButtons == null)
      {
        m_rtWorksheetButtons = new List<RibbonButton>(5);
        m_rtWorksheetButtons.Add(m_worksheetItem1Button);
        m_rtWorksheetButtons.Add(m_worksheetItem2Button);
        m_rtWorksheetButtons.Add(m_worksheetItem3Button);
        m_rtWorksheetButtons.Add(m_worksheetItem4Button);
        m_rtWorksheetButtons.Add(m_worksheetItem5Button);
      }

      if (m_rtWorksheetButtons.Count >= count)
      {
        return;
      }

      int offset = m_rtWorksheetButtons.Count;
      for (int ii = offset; ii < count; ii++)
      {
        var button = this.Factory.CreateRibbonButton();
        m_worksheetActionsMenu.Items.Add(button);
        button.Click += InvokeWorksheetAction;
        button.Image = Resources.worksheetaction_sm;
        m_rtWorksheetButtons.Add(button);
      }
    }

    #endregion

    #region Designer Tab Methods



    /// <summary>
    /// Runs on every runtime-tab update, unlike LocalizeDesignerTab, which applies its labels once
    /// per ribbon instance.
    /// </summary>
    private void LocalizeRuntimeTab()
    {
      m_connectGroup.Label = NormalizeRibbonString(RuntimeRibbonResources.ConnectionGroupLabel);
      m_clearDataGroup.Label = NormalizeRibbonString(RuntimeRibbonResources.ClearDataGroup);
      m_worksheetGroup.Label = NormalizeRibbonString(RuntimeRibbonResources.WorksheetGroupLabel);
      m_worksheetActionsMenu.Label = NormalizeRibbonString(RuntimeRibbonResources.WorksheetMoreMenuLabel);
      m_runtimeAboutGroup.Label = NormalizeRibbonString(RuntimeRibbonResources.AboutGroup);
    }

    /// <summary>
    /// Set at the end of LocalizeDesignerTab, so every later call returns at once.
    /// </summary>
    private bool m_isDesignerTabLocalized;

    private void LocalizeDesignerTab()
    {
      if (m_isDesignerTabLocalized)
      {
        // Already localized.
        return;
      }
      m_editComponent.Label = NormalizeRibbonString(DesignerRibbonResources.EditCompLabel);
      m_editComponent.ScreenTip = NormalizeRibbonString(DesignerRibbonResources.EditCompLabel);
      m_editComponent.SuperTip = NormalizeRibbonString(DesignerRibbonResources.EditCompSuperTip);
      m_deleteComponent.Label = NormalizeRibbonString(DesignerRibbonResources.DeleteCompLabel);
      m_deleteComponent.ScreenTip = NormalizeRibbonString(DesignerRibbonResources.DeleteCompLabel);
      m_deleteComponent.SuperTip = NormalizeRibbonString(DesignerRibbonResources.DeleteCompSuperTip);
      m_stopButton.Label = NormalizeRibbonString(DesignerRibbonResources.StopLabel);
      m_stopButton.ScreenTip = NormalizeRibbonString(DesignerRibbonResources.StopLabel);
      m_stopButton.SuperTip = NormalizeRibbonString(DesignerRibbonResources.StopSuperTip);
      m_runButton.Label = NormalizeRibbonString(DesignerRibbonResources.RunLabel);
      m_runButton.ScreenTip = NormalizeRibbonString(DesignerRibbonResources.RunLabel);
      m_runButton.SuperTip = NormalizeRibbonString(DesignerRibbonResources.RunSuperTip);
      m_validateButton.Label = NormalizeRibbonString(DesignerRibbonResources.ValidateLabel);
      m_validateButton.ScreenTip = NormalizeRibbonString(DesignerRibbonResources.ValidateScreenTip);
      m_validateButton.SuperTip = NormalizeRibbonString(DesignerRibbonResources.ValidateSuperTip);
      m_publishButton.Label = NormalizeRibbonString(DesignerRibbonResources.PublishLabel);
      m_publishButton.ScreenTip = NormalizeRibbonString(DesignerRibbonResources.PublishLabel);
      m_publishButton.SuperTip = NormalizeRibbonString(DesignerRibbonResources.PublishSuperTip);
      m_publishGroup.Label = NormalizeRibbonString(DesignerRibbonResources.PublishGroupLabel);
      m_reloadJdevButton.Label = NormalizeRibbonString(DesignerRibbonResources.ReloadJdevLabel);
      m_reloadJdevButton.ScreenTip = NormalizeRibbonString(DesignerRibbonResources.ReloadJdevLabel);
      m_reloadJdevButton.SuperTip = NormalizeRibbonString(DesignerRibbonResources.ReloadJdevSuperTip);
      m_workbookPropsButton.Label = NormalizeRibbonString(DesignerRibbonResources.WorkbookPropertiesLabel);
      m_workbookPropsButton.ScreenTip = NormalizeRibbonString(DesignerRibbonResources.WorkbookPropertiesLabel);
      m_workbookPropsButton.SuperTip = NormalizeRibbonString(DesignerRibbonResources.WorkbookPropertiesSuperTip);
      m_worksheetPropsButton.Label = NormalizeRibbonString(DesignerRibbonResources.WorksheetPropsLabel);
      m_worksheetPropsButton.ScreenTip = NormalizeRibbonString(DesignerRibbonResources.WorksheetPropsLabel);
      m_worksheetPropsButton.SuperTip = NormalizeRibbonString(DesignerRibbonResources.WorksheetPropsSuperTip);
      m_consoleToggle.Label = NormalizeRibbonString(DesignerRibbonResources.ToggleConsoleLabel);
      m_consoleToggle.ScreenTip = NormalizeRibbonString(DesignerRibbonResources.ToggleConsoleLabel);
      m_consoleToggle.SuperTip = NormalizeRibbonString(DesignerRibbonResources.ToggleConsoleSuperTip);
      m_reloadConfigButton.Label = NormalizeRibbonString(DesignerRibbonResources.ReloadConfigLabel);
      m_reloadConfigButton.ScreenTip = NormalizeRibbonString(DesignerRibbonResources.ReloadConfigLabel);
      m_reloadConfigButton.SuperTip = NormalizeRibbonString(DesignerRibbonResources.ReloadConfigSuperTip);
      m_setLogLevelButton.Label = NormalizeRibbonString(DesignerRibbonResources.SetLogLevelLabel);
      m_setLogLevelButton.ScreenTip = NormalizeRibbonString(DesignerRibbonResources.SetLogLevelLabel);
      m_setLogLevelButton.SuperTip = NormalizeRibbonString(DesignerRibbonResources.SetLogLevelSuperTip);
      m_addLogListenerButton.Label = NormalizeRibbonString(DesignerRibbonResources.AddLogListenerLabel);
      m_addLogListenerButton.ScreenTip = NormalizeRibbonString(DesignerRibbonResources.AddLogListenerScreenTip);
      m_addLogListenerButton.SuperTip = NormalizeRibbonString(DesignerRibbonResources.AddLogListenerSuperTip);
      m_componentGroup.Label = NormalizeRibbonString(DesignerRibbonResources.ComponentsGroupLabel);
      m_testGroup.Label = NormalizeRibbonString(DesignerRibbonResources.TestGroupLabel);
      m_logGroup.Label = NormalizeRibbonString(DesignerRibbonResources.LogGroupLabel);
      m_workbookDTGroup.Label = NormalizeRibbonString(DesignerRibbonResources.WorkbookGroupLabel);
      m_dtAboutButton.Label = NormalizeRibbonString(DesignerRibbonResources.AboutLabel);
      // The product name is passed as the format argument through StringHelper.SafeFormat.
      m_dtAboutButton.ScreenTip = NormalizeRibbonString(StringHelper.SafeFormat(DesignerRibbonResources.AboutScreenTip,
                                                                                "Oracle ADF 11g Desktop Integration"));
      m_dtAboutButton.SuperTip = NormalizeRibbonString(DesignerRibbonResources.AboutSuperTip);
      m_componentGroup.DialogLauncher.ScreenTip = NormalizeRibbonString(DesignerRibbonResources.TaskPaneLauncherScreenTip);
      m_componentGroup.DialogLauncher.SuperTip = NormalizeRibbonString(StringHelper.SafeFormat(DesignerRibbonResources.TaskPaneLauncherSuperTip,
                                                                                               "Oracle ADF 11g Desktop Integration"));
      // Copies the component group's launcher tips, which were set just above. Swapping the order
      // would copy unset values.
      m_workbookDTGroup.DialogLauncher.ScreenTip = NormalizeRibbonString(m_componentGroup.DialogLauncher.ScreenTip);
      m_workbookDTGroup.DialogLauncher.SuperTip = NormalizeRibbonString(m_componentGroup.DialogLauncher.SuperTip);

      // Both launchers share the same key tip.
      m_componentGroup.DialogLauncher.KeyTip = "Y";
      m_workbookDTGroup.DialogLauncher.KeyTip = "Y";
      m_insertCompMenu.Label = NormalizeRibbonString(DesignerRibbonResources.InsertCompLabel);
      m_insertCompMenu.ScreenTip = NormalizeRibbonString(DesignerRibbonResources.InsertCompScreenTip);
      m_insertCompMenu.SuperTip = NormalizeRibbonString(DesignerRibbonResources.InsertCompSuperTip);
      // The first argument may contain an ampersand and becomes the label. The plain name in the
      // second argument is formatted into the screen tip and the super tip.
      SetInsertCompLabels(m_adfInputTextButton, "ADF &Input Text", "ADF Input Text");
      SetInsertCompLabels(m_adfOutputTextButton, "ADF &Output Text", "ADF Output Text");
      SetInsertCompLabels(m_adfLabelButton, "ADF &Label", "ADF Label");
      SetInsertCompLabels(m_adfListofValuesButton, "ADF List of &Values", "ADF List of Values");
      SetInsertCompLabels(m_adfButtonButton, "ADF &Button", "ADF Button");
      SetInsertCompLabels(m_adfTableButton, "ADF &Table", "ADF Table");
      SetInsertCompLabels(m_adfReadOnlyTableButton, "ADF &Read-only Table", "ADF Read-only Table");
      
      m_isDesignerTabLocalized = true;
    }

    /// <summary>
    /// Both tips are built from the name without the ampersand, so the ampersand shows only in the
    /// label.
    /// </summary>
    private static void SetInsertCompLabels(RibbonButton button, string compNameWithTip, string compName)
    {
      button.Label = NormalizeRibbonString(compNameWithTip);
      button.ScreenTip = NormalizeRibbonString(StringHelper.SafeFormat(DesignerRibbonResources.InsertCompItemScreenTip,
                                                                       compName));
      button.SuperTip = NormalizeRibbonString(StringHelper.SafeFormat(DesignerRibbonResources.InsertCompItemSuperTip,
                                                                     compName));
    }

    /// <summary>
    /// Designer tab first, then runtime tab. Both read the same state, so one call keeps the two
    /// tabs consistent.
    /// </summary>
    internal void Refresh(RibbonState state)
    {
      UpdateDesignerTab(state);
      UpdateRuntimeTab(state);
    }

    private void UpdateDesignerTab(RibbonState state)
    {
      m_adfdiDesignerTab.SuspendLayout();
      LocalizeDesignerTab();
      // Hidden for the Engine edition and for runtime workbooks. In every other state, including
      // DisabledAddin and NoWorkbook, the tab stays visible and only enablement varies.
      m_adfdiDesignerTab.Visible = AddinConfiguration.Edition != AddinEdition.Engine && state != RibbonState.RunTimeWorkbook;
      SetDesignerButtonEnablement(state);
      m_adfdiDesignerTab.ResumeLayout();
      m_adfdiDesignerTab.PerformLayout();
    }

    /// <summary>
    /// Design-time commands need DesignTimeWorkbook, and Stop needs TestTimeWorkbook. Workbook
    /// properties also accept NonIntegratedWorkbook because EditWorkbookProperties can integrate
    /// such a workbook. The logging and about controls work in every state except DisabledAddin.
    /// </summary>
    private void SetDesignerButtonEnablement(RibbonState state)
    {
      var isDesignTime = state == RibbonState.DesignTimeWorkbook;
      m_runButton.Enabled = isDesignTime;
      m_publishButton.Enabled = isDesignTime;
      m_reloadJdevButton.Enabled = isDesignTime;
      m_componentGroup.DialogLauncher.Enabled = isDesignTime;
      m_workbookDTGroup.DialogLauncher.Enabled = isDesignTime;
      m_validateButton.Enabled = isDesignTime;
      UpdateWorksheetDesignerButtons(isDesignTime);

      m_stopButton.Enabled = state == RibbonState.TestTimeWorkbook;
      m_workbookPropsButton.Enabled = isDesignTime || state == RibbonState.NonIntegratedWorkbook;

      var isDisabledAddin = state == RibbonState.DisabledAddin;
      m_dtAboutButton.Enabled = !isDisabledAddin;
      m_consoleToggle.Enabled = !isDisabledAddin;
      m_setLogLevelButton.Enabled = !isDisabledAddin;
      m_reloadConfigButton.Enabled = !isDisabledAddin;
      m_addLogListenerButton.Enabled = !isDisabledAddin;
    }

    /// <summary>
    /// Sheet-level design commands also need an active sheet. The loop casts every insert-menu item
    /// to RibbonButton, so adding any other control type to that menu would throw here.
    /// </summary>
    private void UpdateWorksheetDesignerButtons(bool isDesignTime)
    {
      var activeWorksheet = isDesignTime && (ExcelApplication.Instance.ActiveSheet != null);
      m_worksheetPropsButton.Enabled = activeWorksheet;
      m_editComponent.Enabled = activeWorksheet;
      m_deleteComponent.Enabled = activeWorksheet;
      m_insertCompMenu.Enabled = activeWorksheet;
      foreach (RibbonButton button in m_insertCompMenu.Items)
      {
        button.Enabled = activeWorksheet;
      }
    }

    /// <summary>
    /// The sheet-activate path has no state to hand, so it asks WorkbookManager directly.
    /// </summary>
    private void UpdateWorksheetDesignerButtons()
    {
      var isDesignTime = WorkbookManager.Instance.GetRibbonState() == RibbonState.DesignTimeWorkbook;
      UpdateWorksheetDesignerButtons(isDesignTime);
    }

    /// <summary>
    /// Null becomes an empty string and is logged. Strings of up to 1024 characters pass through
    /// unchanged.
    /// </summary>
    private static string NormalizeRibbonString(string ribbonString)
    {
      if (ribbonString == null)
      {
        Logger.CommonLogger.LogVerbose("null ribbon string requested");
        return string.Empty;
      }

      if (ribbonString.Length <= 1024)
      {
        return ribbonString;
      }

      // NB: Workaround for an Excel 2007 ribbon bug where it parses out length-prefixed, multibyte
      // character strings incorrectly. The various "continuation bytes" were being mishandled as
      // encountered and the ribbon was reporting multiple 0xFFFD replacement characters. The simplest fix was to
      // just truncate the ribbon item, although this does not avoid the ribbon rendering problem where, in the case
      // of wide "continuation bytes" like 0x2014 (em-dash), the next character gets skipped unless it is a space.

      var returnStr = ribbonString.Substring(0, 1024);
      Logger.CommonLogger.LogVerbose("Ribbon string too long. requested: {0}, returned: {1}", ribbonString, returnStr);
      return returnStr;
    }

    /// <summary>
    /// The handlers below reach Designer or RuntimeController through the current AdfdiWorkbook and
    /// run the command inside SafeExcelEventHandler.Invoke.
    /// </summary>
    private void DeleteComp(object sender, RibbonControlEventArgs e)
    {
      SafeExcelEventHandler.Invoke(Designer.CommandHandler.DeleteComponent);
    }

    private void EditComp(object sender, RibbonControlEventArgs e)
    {
      SafeExcelEventHandler.Invoke(Designer.CommandHandler.EditComponent);
    }

    private void Publish(object sender, RibbonControlEventArgs e)
    {
      SafeExcelEventHandler.Invoke(Designer.PublishWorkbook);
    }

    private void ReloadJdevArtifacts(object sender, RibbonControlEventArgs e)
    {
      SafeExcelEventHandler.Invoke(Designer.ReloadJdevArtifacts);
    }

    private void InvokeStopTestMode(object sender, RibbonControlEventArgs e)
    {
      // The stop label is passed to Invoke along with the command.
      SafeExcelEventHandler.Invoke(RuntimeController.ExitTestMode, DesignerRibbonResources.StopLabel);
    }

    private void StartTestMode(object sender, RibbonControlEventArgs e)
    {
      SafeExcelEventHandler.Invoke(Designer.TestWorkbook);
    }

    private void ToggleConsole(object sender, RibbonControlEventArgs e)
    {
      SafeExcelEventHandler.Invoke(Logger.CommonLogger.ToggleConsole);
    }

    /// <summary>
    /// Keeps the toggle's checked state in step with the console's actual open or closed state,
    /// whichever side changed it.
    /// </summary>
    private void HandleConsoleDisplayEvent(object sender, LogConsoleDisplayEventArg e)
    {
      SafeEventHandler.Invoke(() => { m_consoleToggle.Checked = e.IsOpen; });
    }

    /// <summary>
    /// The logging handlers use SafeEventHandler rather than SafeExcelEventHandler, and none of
    /// them touches the current workbook.
    /// </summary>
    private void ReloadConfigFile(object sender, RibbonControlEventArgs e)
    {
      SafeEventHandler.Invoke(LogHelper.RefreshConfigFile);
    }

    private void SetLogLevel(object sender, RibbonControlEventArgs e)
    {
      SafeEventHandler.Invoke(() => { LogHelper.SetLoggingLevel(Logger.CommonLogger); });
    }

    private void AddLogListener(object sender, RibbonControlEventArgs e)
    {
      SafeEventHandler.Invoke(() => { LogHelper.AddNewListener(Logger.CommonLogger); });
    }

    private void EditWorkbookProperties(object sender, RibbonControlEventArgs e)
    {
      SafeExcelEventHandler.Invoke(EditWorkbookProperties);
    }

    /// <summary>
    /// With no active workbook, the ribbon is reset to NoWorkbook and nothing opens. A
    /// non-integrated workbook must first pass the edit-mode check and then be enabled; a false
    /// result from either step ends the command. Every other state goes straight to the properties
    /// dialog.
    /// </summary>
    private void EditWorkbookProperties()
    {
      var workbook = ExcelApplication.Instance.ActiveWorkbook;
      if (workbook == null)
      {
        // No active Excel workbook, so refresh ribbon and return.
        Refresh(RibbonState.NoWorkbook);
        return;
      }
      var state = WorkbookManager.Instance.GetRibbonState();
      if (state == RibbonState.NonIntegratedWorkbook)
      {
        // Non-ADFDI workbook will always show "enable" version of Workbook Properties
        if (DialogUtils.DisallowCommandIfEditMode(ExcelCommonResources.EnableWorkbookCaption))
        {
          // confirmation message shown while cell editing - do not show props dialog
          return;
        }

        if (!WorkbookManager.Instance.EnableWorkbookForAdfdi(workbook))
        {
          // User cancelled re-integration
          return;
        }

        // even if WorkbookProps dlg is cancelled, the workbook is now fully integrated
      }
      // Reached for design-time workbooks and for workbooks integrated just above.
      Designer.CommandHandler.EditWorkbookProperties();
    }

    private void EditWorksheetProperties(object sender, RibbonControlEventArgs e)
    {
      SafeExcelEventHandler.Invoke(Designer.CommandHandler.EditWorksheetProperties);
    }

    private void Login(object sender, RibbonControlEventArgs e)
    {
      SafeExcelEventHandler.Invoke(RuntimeController.LoginCommand);
    }

    private void Logout(object sender, RibbonControlEventArgs e)
    {
      SafeExcelEventHandler.Invoke(RuntimeController.Logout);
    }

    /// <summary>
    /// DisallowCommandIfEditMode returning true skips the command, and the button's label is passed
    /// to it. After editing options the runtime tab is rebuilt, because the workbook may now report
    /// different methods or labels.
    /// </summary>
    private void EditOptions(object sender, RibbonControlEventArgs e)
    {
      SafeExcelEventHandler.Invoke(() =>
      {
        var button = (RibbonButton)sender;

        if (!DialogUtils.DisallowCommandIfEditMode(button.Label))
        {
            RuntimeController.EditWorkbookOptions();
            RefreshRuntimeTab();
        }
      });
    }

    /// <summary>
    /// The sender's Tag holds the command id placed there by UpdateRuntimeWorksheetButton, so the
    /// same handler serves the fixed buttons and the overflow items.
    /// </summary>
    private void InvokeWorksheetAction(object sender, RibbonControlEventArgs e)
    {
      SafeExcelEventHandler.Invoke(() =>
      {
        var button = (RibbonButton)sender;

        if (!DialogUtils.DisallowCommandIfEditMode(button.Label))
        {
          RuntimeController.RibbonHelper.InvokeWorksheetCommand((string)button.Tag);
        }
      });
    }

    /// <summary>
    /// The tab is refreshed after clearing so that button visibility reflects the workbook's new
    /// state.
    /// </summary>
    private void ClearAllData(object sender, RibbonControlEventArgs e)
    {
      SafeExcelEventHandler.Invoke(() =>
      {
        var button = (RibbonButton)sender;

        if (!DialogUtils.DisallowCommandIfEditMode(button.Label))
        {
          RuntimeController.ClearAllDataCommand();
          RefreshRuntimeTab();
        }
      });
    }

    private void DisplayAboutBox(object sender, RibbonControlEventArgs e)
    {
      // The about label shown on the button is passed to Invoke with the command.
      SafeExcelEventHandler.Invoke(RuntimeController.About, m_rtAboutButton.Label);
    }

    private void ValidateWorkbookConfig(object sender, RibbonControlEventArgs e)
    {
      SafeExcelEventHandler.Invoke(() =>
      {
        var button = (RibbonButton)sender;

        if (!DialogUtils.DisallowCommandIfEditMode(button.Label))
        {
          CurrentAdfdiWorkbook.Designer.ValidateWorkbookConfig();
        }
      });
    }

    private void DisplayDesignerAboutBox(object sender, RibbonControlEventArgs e)
    {
      SafeExcelEventHandler.Invoke(DialogUtils.DisplayAboutBox);
    }

    /// <summary>
    /// The component to insert is read from the sender's Tag as a string. A Tag that is not a
    /// string gives null.
    /// </summary>
    private void InsertComponent(object sender, RibbonControlEventArgs e)
    {
      SafeExcelEventHandler.Invoke(() =>
      {
        var button = (RibbonButton)sender;

        if (!DialogUtils.DisallowCommandIfEditMode(button.Label))
        {
          Designer.CommandHandler.InsertComponent(button.Tag as string);
        }
      });
    }

    private void ToggleDesignerActionPane(object sender, RibbonControlEventArgs e)
    {
      SafeExcelEventHandler.Invoke(Designer.ToggleDesignerTaskPane);
    }

    /// <summary>
    /// Calls to this method are removed at compile time unless DEBUG is defined. Appending the
    /// menu's item count, taken after the add, gives each debug button a distinct name within that
    /// menu.
    /// </summary>
    [Conditional("DEBUG")]
    private void AddDebugMenuItem(RibbonMenu menu, string label, Action action)
    {
      var button = this.Factory.CreateRibbonButton();
      menu.Items.Add(button);
      button.Label = label;
      button.Name = "_adfdi-debug-button_" + menu.Items.Count;
      button.Tag = action;
      button.Click += HandleDebugMenuItemClick;
    }

    /// <summary>
    /// Runs the Action stored in Tag. Clicks from a non-button or from a button with no Action do
    /// nothing.
    /// </summary>
    private void HandleDebugMenuItemClick(object sender, RibbonControlEventArgs e)
    {
      SafeExcelEventHandler.Invoke(() =>
      {
        var button = sender as RibbonButton;
        if (button == null)
        {
          return;
        }

        var action = button.Tag as Action;
        if (action == null)
        {
          return;
        }
        action();
      });
    }

    /// <summary>
    /// Unlike the other designer commands, this checks both the workbook and its Designer for null
    /// before invoking.
    /// </summary>
    private void DisplayWorkbookValidationRules()
    {
      if (CurrentAdfdiWorkbook == null || CurrentAdfdiWorkbook.Designer == null)
      {
        return;
      }
      SafeExcelEventHandler.Invoke(CurrentAdfdiWorkbook.Designer.DisplayWorkbookValidationRules);
    }
    #endregion
  }
}
