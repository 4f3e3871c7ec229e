/*
 * Drives the two custom Excel ribbon tabs, a designer tab and a runtime tab, plus an entry in the
 * Office menu, and keeps them in step with whichever workbook and worksheet is active. On ribbon
 * load it subscribes to application-wide workbook, sheet and console events, and on close it
 * unsubscribes them. Each activation event asks WorkbookManager for a RibbonState, and Refresh
 * rebuilds both tabs from that state: it localizes labels once, then sets visibility and
 * enablement. Runtime workbook and worksheet buttons take their captions and commands from the
 * current workbook's RuntimeController.RibbonHelper. Button clicks are routed through
 * SafeExcelEventHandler or SafeEventHandler to the designer, runtime controller or logging
 * helpers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Reflection;
using Microsoft.Office.Tools.Ribbon;
using Microsoft.Office.Core;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.excel.client.Properties;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.common.workbook;
using oracle.adf.client.windows.excel.designtime;
using oracle.adf.client.windows.excel.designtime.res;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.excel.common.res;
using oracle.adf.client.windows.common_internal.logo;
using System.Windows.Forms;
using oracle.adf.client.windows.common_internal;

namespace oracle.adf.client.windows.excel.client
{
    internal partial class AdfdiRibbon : RibbonBase
    {
        /// <summary>
        /// Set the first time LocalizeRuntimeTab or LocalizeDesignerTab runs, so resource strings
        /// are copied onto each tab's controls once per ribbon instance rather than on every
        /// refresh.
        /// </summary>
        private bool m_isRuntimeTabLocalized;
        private bool m_isDesignerTabLocalized;

        private System.ComponentModel.IContainer components;
        private RibbonTab m_adfdiRuntimeTab;
        private RibbonTab m_adfdiDesignerTab;
        private RibbonGroup m_workbookDTGroup;
        private RibbonGroup m_componentGroup;
        private RibbonGroup m_testGroup;
        private RibbonGroup m_logGroup;
        private RibbonGroup m_publishGroup;
        private RibbonGroup m_workbookRTGroup;
        private RibbonGroup m_worksheetGroup;

        /// <summary>
        /// The ribbon factory has to reach the base class before InitializeComponent runs, because
        /// every control below is created through Factory. SetControlImages must come after
        /// InitializeComponent, since the button it touches does not exist before then.
        /// </summary>
        public AdfdiRibbon()
            : base(Globals.Factory.GetRibbonFactory())
        {
            InitializeComponent();
            SetControlImages();
            // DO NOT PUT ANY LOGIC HERE!
        }

        #region internal methods

        /// <summary>
        /// Sets the Office menu's title, images and labels in one pass. NormalizeRibbonString keeps
        /// each string at or below the ribbon length limit, and the About label is built by
        /// inserting the product name into the localized format.
        /// </summary>
        internal void ConfigureOfficeMenu()
        {
            m_officeMenu.Title = NormalizeRibbonString("Oracle ADF Desktop Integration");
            m_officeMenu.Image = Logo.AdfdiLogoImage32;
            m_enableLoggingButton.Label = NormalizeRibbonString(OfficeMenuResources.EnableLoggingLabel);
            m_enableLoggingButton.Image = Resources.log_lg_ena;
            m_diagnosticReportButton.Label = NormalizeRibbonString(OfficeMenuResources.DiagnosticReportLabel);
            m_officeAboutButton.Label = NormalizeRibbonString(
                StringHelper.SafeFormat(OfficeMenuResources.AboutLabel, "Oracle ADF Desktop Integration"));
            m_officeAboutButton.Image = Resources.info;
        }

        /// <summary>
        /// Only the designer About button gets its image here. Its other images are assigned in
        /// InitializeComponent.
        /// </summary>
        private void SetControlImages()
        {
            m_dtAboutButton.Image = Logo.AdfdiLogoImage16;
        }

        /// <summary>
        /// Load and Close are paired. Whatever HookAppScopeEvents subscribes, UnhookAppScopeEvents
        /// must remove, so that the application-wide singletons stop calling into a closed ribbon.
        /// </summary>
        private void HandleRibbonLoad(object sender, RibbonUIEventArgs e)
        {
            SafeEventHandler.Invoke(HookAppScopeEvents);
        }

        private void HandleRibbonClose(object sender, EventArgs e)
        {
            SafeEventHandler.Invoke(UnhookAppScopeEvents);
        }

        /// <summary>
        /// These four subscriptions are the only way the ribbon hears about workbook, sheet and
        /// console changes. A handler added here must also be removed in UnhookAppScopeEvents.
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
        /// Refresh updates both tabs, so this single call covers the designer and runtime controls
        /// for the newly active workbook.
        /// </summary>
        private void HandleWorkbookActivate(object sender, WorkbookEventArgs e)
        {
            Logger.CommonLogger.LogVerbose("WorkbookActivate event received by Ribbon");
            // This event can be received without a cell selection having changed, so need to Update
            // all controls relative to the new active worksheet.
            Refresh(WorkbookManager.Instance.GetRibbonState());
        }

        private void HandleWorkbookDeactivate(object sender, WorkbookEventArgs e)
        {
            // The ribbon state does not need to be updated when a Workbook is deactivated.
            // The next time a Workbook is activated, it will take care of making all necessary
            // updates to the ribbon.
            Logger.CommonLogger.LogVerbose("WorkbookDeactivate event received by Ribbon");
        }

        /// <summary>
        /// A sheet switch inside the same workbook does not change the ribbon state, so only the
        /// worksheet-level controls of the tabs already shown are updated here, not the whole
        /// ribbon.
        /// </summary>
        private void HandleSheetActivated(object sender, SheetEventArgs e)
        {
            Logger.CommonLogger.LogVerbose("SheetActivate event received by Ribbon");
            // Not all sheets are ADFdi, so need to make only the appropriate controls available.
            if (m_adfdiRuntimeTab.Visible)
            {
                // RuntimeController is dereferenced only while the runtime tab is visible.
                // UpdateRuntimeTab makes the tab visible only when a runtime controller with a
                // visible RibbonHelper exists.
                m_toggleStatusViewerButton.Checked = RuntimeController.RibbonHelper.IsStatusViewerTaskPaneOpen();
                UpdateRuntimeWorksheetActions();
            }

            if (m_adfdiDesignerTab.Visible)
            {
                UpdateWorksheetDesignerButtons();
            }

            // If the activated worksheet is not an ADFdi worksheet, release our
            // ExcelWorkbook and its children, if any, so that no reference to the
            // Excel workbook is held.
            var worksheet = e.Worksheet;
            // Starts as true, so a null worksheet is treated the same as a non-integrated workbook
            // and the interop objects are released.
            bool isNonAdfdi = true;
            if (worksheet != null)
            {
                isNonAdfdi = (new WorkbookType(e.Worksheet.Workbook).Value == WorkbookTypeValue.NonIntegrated);
            }

            if (isNonAdfdi)
            {
                ExcelApplication.Instance.ReleaseInteropObjects();
            }
        }

        #endregion internal methods

        #region Runtime Tab

        /// <summary>
        /// Read through WorkbookManager on every access, so this property, and Designer and
        /// RuntimeController below, always follow whichever workbook is current at call time rather
        /// than a cached one.
        /// </summary>
        private static AdfdiWorkbook CurrentAdfdiWorkbook
        {
            get { return WorkbookManager.Instance.CurrentAdfdiWorkbook; }
        }

        private static WorkbookDesigner Designer
        {
            get { return CurrentAdfdiWorkbook.Designer; }
        }

        private static ExcelController RuntimeController
        {
            get { return CurrentAdfdiWorkbook.RuntimeController; }
        }

        /// <summary>
        /// Layout is suspended while the runtime tab is relocalized and reconfigured, then resumed
        /// and performed in one step. The tab is shown only when the state is runtime or test and
        /// the helper reports itself visible. In every other case the tab is hidden and all its
        /// runtime buttons are cleared.
        /// </summary>
        private void UpdateRuntimeTab(RibbonState state)
        {
            m_adfdiRuntimeTab.SuspendLayout();
            LocalizeRuntimeTab();

            // Evaluation short-circuits here, so RuntimeController.RibbonHelper is only read after
            // ShouldConfigureRuntimeControls has confirmed that a runtime controller exists.
            if (ShouldConfigureRuntimeControls(state) &&
                RuntimeController.RibbonHelper != null && RuntimeController.RibbonHelper.Visible)
            {
                m_adfdiRuntimeTab.Visible = true;
                m_adfdiRuntimeTab.Label = NormalizeRibbonString(RuntimeController.RibbonHelper.Title);

                // Workbook methods

                ConfigWorkbookButton(m_loginButton, WorkbookMethod.Login);
                ConfigWorkbookButton(m_logoutButton, WorkbookMethod.Logout);
                ConfigWorkbookButton(m_webAppButton, WorkbookMethod.Configure);

                ConfigWorkbookButton(m_clearAllDataButton, WorkbookMethod.Clear);
                ConfigWorkbookButton(m_rtAboutButton, WorkbookMethod.About);

                // The workbook group stays visible only if at least one workbook method returned a
                // caption. When every caption is null, the whole group is hidden instead of being
                // shown empty.
                m_workbookRTGroup.Visible = m_loginButton.Visible || m_logoutButton.Visible
                                            || m_webAppButton.Visible || m_clearAllDataButton.Visible
                                            || m_rtAboutButton.Visible;

                // The toggle's checked state is read back from the task pane on every refresh, and
                // the changed-event hook keeps it in step when the pane is opened or closed by
                // other means.
                ConfigWorkbookButton(m_toggleStatusViewerButton, WorkbookMethod.StatusViewer);
                this.m_toggleStatusViewerButton.Checked = RuntimeController.RibbonHelper.IsStatusViewerTaskPaneOpen();
                RuntimeController.RibbonHelper.HookStatusViewerChangedEvent(HandleStatusViewerChangedEvent);

                UpdateRuntimeWorksheetActions();
            }
            else
            {
                // HideRuntimeControls blanks labels and tags as well. Stale worksheet command IDs
                // therefore do not survive into the next runtime workbook.
                m_adfdiRuntimeTab.Visible = false;
                HideRuntimeControls();
            }

            m_adfdiRuntimeTab.ResumeLayout();
            m_adfdiRuntimeTab.PerformLayout();
        }

        /// <summary>
        /// Only TestTimeWorkbook and RunTimeWorkbook can yield true, and only when the current
        /// ADFdi workbook has a RuntimeController. A design-time, non-integrated or empty state
        /// returns false and hides the runtime tab.
        /// </summary>
        private static bool ShouldConfigureRuntimeControls(RibbonState state)
        {
            switch (state)
            {
                case RibbonState.TestTimeWorkbook:
                case RibbonState.RunTimeWorkbook:
                    var workbook = CurrentAdfdiWorkbook;
                    if (workbook == null || workbook.RuntimeController == null)
                    {
                        Logger.CommonLogger.LogVerbose(
                            "skipping runtime ribbon update, active workbook is not runtime: "
                            + "{0}", ((workbook != null) ? (object)workbook.Workbook : null));
                        return false;
                    }
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Re-asks WorkbookManager for the state. Used after runtime commands such as Settings or
        /// Clear All Data, which may change which workbook methods are offered.
        /// </summary>
        private void RefreshRuntimeTab()
        {
            UpdateRuntimeTab(WorkbookManager.Instance.GetRibbonState());
        }

        /// <summary>
        /// A null caption from RibbonHelper means the method is not offered. The button is then
        /// hidden, disabled and given an empty label. A non-null caption shows and enables it, and
        /// the caption also becomes the screen tip.
        /// </summary>
        private static void ConfigWorkbookButton(RibbonToggleButton button, WorkbookMethod method)
        {
            string caption = RuntimeController.RibbonHelper.GetWorkbookMethodLabel(method);
            button.Visible = caption != null;
            button.Enabled = button.Visible;

            button.Label = button.Visible
                ? NormalizeRibbonString(caption)
                : string.Empty;
            button.ScreenTip = button.Label;
        }

        /// <summary>
        /// Same logic as the toggle-button overload. RibbonButton and RibbonToggleButton need
        /// separate overloads because the two types share no member that this code could use.
        /// </summary>
        private static void ConfigWorkbookButton(RibbonButton button, WorkbookMethod method)
        {
            string caption = RuntimeController.RibbonHelper.GetWorkbookMethodLabel(method);
            button.Visible = caption != null;
            button.Enabled = button.Visible;

            button.Label = button.Visible
                ? NormalizeRibbonString(caption)
                : string.Empty;
            button.ScreenTip = button.Label;
        }

        /// <summary>
        /// Lays out the current worksheet's commands. With five or fewer commands, each gets one of
        /// the five fixed buttons. With more than five, four fixed buttons are used, the fifth slot
        /// is hidden, and the rest go into the "More" menu. The status viewer toggle lives in the
        /// same group, so it decides whether the group stays visible when there are no commands.
        /// </summary>
        private void UpdateRuntimeWorksheetActions()
        {
            m_worksheetGroup.SuspendLayout();
            List<WorksheetCommand> commands = RuntimeController.RibbonHelper.GetCurrentWorksheetCommands();

            if (commands == null || commands.Count == 0)
            {
                // With no commands, the group is kept only for the status viewer toggle, if that
                // toggle is shown.
                m_worksheetGroup.Visible = m_toggleStatusViewerButton.Visible;

                if (m_rtWorksheetButtons != null)
                {
                    foreach (RibbonButton wsButton in m_rtWorksheetButtons)
                    {
                        HideWorksheetButton(wsButton);
                    }
                }

                m_worksheetActionsMenu.Visible = false;
                m_worksheetActionsMenu.Enabled = false;
            }
            else
            {
                int count = commands.Count;
                // One extra slot is reserved when overflowing, because the fifth fixed button is
                // skipped. For 7 commands, capacity is 8: five fixed buttons plus three menu
                // buttons.
                EnsureWorksheetButtonCapacity(count > 5 ? count + 1 : count);

                // Build the action sets: display up to four buttons on the page, put
                // the overflow commands into the "..."-menu
                int skipped = 0;

                for (int i = 0; i < count; i++)
                {
                    // Worked trace for 7 commands: commands 0 to 3 fill fixed buttons 0 to 3. At i
                    // = 4, fixed button 4 is hidden and skipped becomes 1. Commands 4 to 6 then
                    // land in buttons 5 to 7, which all sit in the "More" menu. For exactly 5
                    // commands, the condition is false and all five fixed buttons are used.
                    if (i == 4 && count > 5)
                    {
                        HideWorksheetButton(m_rtWorksheetButtons[i]);
                        skipped = 1;
                    }

                    UpdateRuntimeWorksheetButton(m_rtWorksheetButtons[i + skipped], commands[i]);
                }

                // Clears every slot past the last one used, including menu buttons created for an
                // earlier sheet that had more commands. For 3 commands, slots 3 onward are hidden.
                for (int i = count + skipped; i < m_rtWorksheetButtons.Count; i++)
                {
                    HideWorksheetButton(m_rtWorksheetButtons[i]);
                }

                // The menu appears only when commands overflow, which matches the condition used
                // to skip the fifth fixed button above.
                m_worksheetActionsMenu.Visible = count > 5;
                m_worksheetActionsMenu.Enabled = m_worksheetActionsMenu.Visible;

                m_worksheetGroup.Visible = true;
            }

            m_worksheetGroup.ResumeLayout(false);
            m_worksheetGroup.PerformLayout();
        }

        /// <summary>
        /// The command Id stored in Tag is what InvokeWorksheetAction later passes to RibbonHelper.
        /// GetWorksheetButtonById also uses it to find the button.
        /// </summary>
        private static void UpdateRuntimeWorksheetButton(RibbonButton button, WorksheetCommand command)
        {
            button.Visible = true;
            button.Enabled = command.Enabled;
            button.Tag = command.Id;
            button.Label = NormalizeRibbonString(command.Label);
            button.ScreenTip = button.Label;
            button.SuperTip = NormalizeRibbonString(command.Tooltip)
                                  .Trim(); // trailing space in labels looks bad
            button.Image = GetImage(command.Image);
        }

        /// <summary>
        /// Maps the command's image kind to a large enabled icon. Any value not listed throws
        /// ArgumentOutOfRangeException, which surfaces during UpdateRuntimeWorksheetButton.
        /// </summary>
        private static Image GetImage(WorksheetRibbonCommandImage image)
        {
            switch (image)
            {
                case WorksheetRibbonCommandImage.Generic:
                    return Resources.worksheetaction_lg_ena;

                case WorksheetRibbonCommandImage.Download:
                    return Resources.download_lg_ena;

                case WorksheetRibbonCommandImage.Upload:
                    return Resources.upload_lg_ena;

                case WorksheetRibbonCommandImage.Search:
                    return Resources.search_lg_ena;

                case WorksheetRibbonCommandImage.Delete:
                    return Resources.delete_rows_lg_ena;

                default:
                    throw new ArgumentOutOfRangeException("image");
            }
        }

        /// <summary>
        /// Besides hiding, this resets Tag to an empty string so that a hidden button no longer
        /// carries a command Id. Workbook-level buttons are reset the same way.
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
            // workbook commands
            HideWorksheetButton(m_loginButton);
            HideWorksheetButton(m_logoutButton);
            HideWorksheetButton(m_webAppButton);
            HideWorksheetButton(m_clearAllDataButton);
            HideWorksheetButton(m_rtAboutButton);

            // worksheet commands
            if (m_rtWorksheetButtons != null)
            {
                foreach (RibbonButton wsButton in m_rtWorksheetButtons)
                {
                    HideWorksheetButton(wsButton);
                }
            }

            m_worksheetActionsMenu.Visible = false;
            m_worksheetActionsMenu.Enabled = false;
        }

        /// <summary>
        /// Builds the button list lazily, starting with the five designer-placed buttons in order,
        /// so index 4 is always the fifth fixed button. Further buttons are created only when count
        /// exceeds the list size, and they are never removed, so the list only grows across
        /// refreshes.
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
                return;

            for (int i = m_rtWorksheetButtons.Count; i < count; i++)
            {
                // Each added button goes into the "More" menu, shares the same click handler as
                // the fixed buttons, and uses a small image that suits menu items.
                var button = Factory.CreateRibbonButton();
                m_worksheetActionsMenu.Items.Add(button);
                button.Click += InvokeWorksheetAction;
                button.Image = Resources.worksheetaction_sm;
                m_rtWorksheetButtons.Add(button);
            }
        }

        /// <summary>
        /// Sets only the group and menu labels. The tab label itself comes from RibbonHelper.Title
        /// on each refresh.
        /// </summary>
        private void LocalizeRuntimeTab()
        {
            if (m_isRuntimeTabLocalized)
            {
                return;
            }

            m_workbookRTGroup.Label = NormalizeRibbonString(RuntimeRibbonResources.WorkbookGroupLabel);
            m_worksheetGroup.Label = NormalizeRibbonString(RuntimeRibbonResources.WorksheetGroupLabel);
            m_worksheetActionsMenu.Label = NormalizeRibbonString(RuntimeRibbonResources.WorksheetMoreMenuLabel);

            m_isRuntimeTabLocalized = true;
        }

        #endregion Runtime Tab

        #region Designer Tab

        /// <summary>
        /// Copies every designer label, screen tip and super tip from resources once, guarded by
        /// m_isDesignerTabLocalized. It overwrites the placeholder texts that InitializeComponent
        /// assigns.
        /// </summary>
        private void LocalizeDesignerTab()
        {
            if (m_isDesignerTabLocalized)
            {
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

            m_exportMetadataButton.Label = NormalizeRibbonString(DesignerRibbonResources.ExportMetadataLabel);
            m_exportMetadataButton.ScreenTip = NormalizeRibbonString(DesignerRibbonResources.ExportMetadataScreenTip);
            m_exportMetadataButton.SuperTip = NormalizeRibbonString(DesignerRibbonResources.ExportMetadataSuperTip);
            m_importMetadataButton.Label = NormalizeRibbonString(DesignerRibbonResources.ImportMetadataLabel);
            m_importMetadataButton.ScreenTip = NormalizeRibbonString(DesignerRibbonResources.ImportMetadataScreenTip);
            m_importMetadataButton.SuperTip = NormalizeRibbonString(DesignerRibbonResources.ImportMetadataSuperTip);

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
            m_dtAboutButton.ScreenTip = NormalizeRibbonString(
                StringHelper.SafeFormat(DesignerRibbonResources.AboutScreenTip, "Oracle ADF Desktop Integration"));
            m_dtAboutButton.SuperTip = NormalizeRibbonString(DesignerRibbonResources.AboutSuperTip);

            // http://blogs.msdn.com/b/vsto/archive/2011/01/07/creating-task-panes-from-the-ribbon-for-editor-and-document-integration.aspx
            // Register two dialog launchers, see https://msdn.microsoft.com/en-us/library/aa738686(v=vs.120).aspx
            m_componentGroup.DialogLauncher.ScreenTip =
                NormalizeRibbonString(DesignerRibbonResources.TaskPaneLauncherScreenTip);
            m_componentGroup.DialogLauncher.SuperTip =
                NormalizeRibbonString(
                    StringHelper.SafeFormat(DesignerRibbonResources.TaskPaneLauncherSuperTip,
                                            "Oracle ADF Desktop Integration"));

            // The workbook group's dialog launcher reuses the component launcher's tips, because
            // both launchers open the same designer task pane through ToggleDesignerActionPane.
            m_workbookDTGroup.DialogLauncher.ScreenTip = NormalizeRibbonString(
                m_componentGroup.DialogLauncher.ScreenTip);
            m_workbookDTGroup.DialogLauncher.SuperTip = NormalizeRibbonString(
                m_componentGroup.DialogLauncher.SuperTip);

            // Both launchers get the same KeyTip; they sit in different groups of the designer
            // tab.
            m_componentGroup.DialogLauncher.KeyTip = "Y";
            m_workbookDTGroup.DialogLauncher.KeyTip = "Y";

            m_insertCompMenu.Label = NormalizeRibbonString(DesignerRibbonResources.InsertCompLabel);
            m_insertCompMenu.ScreenTip = NormalizeRibbonString(DesignerRibbonResources.InsertCompScreenTip);
            m_insertCompMenu.SuperTip = NormalizeRibbonString(DesignerRibbonResources.InsertCompSuperTip);

            // The first string, with its ampersand marker, becomes the visible label. The plain
            // second string is inserted into the shared screen tip and super tip formats.
            SetInsertCompLabels(m_adfInputTextButton, "ADF &Input Text", "ADF Input Text");
            SetInsertCompLabels(m_adfInputDateButton, "ADF Input &Date", "ADF Input Date");
            SetInsertCompLabels(m_adfOutputTextButton, "ADF &Output Text", "ADF Output Text");
            SetInsertCompLabels(m_adfLabelButton, "ADF &Label", "ADF Label");
            SetInsertCompLabels(m_adfListofValuesButton, "ADF List of &Values", "ADF List of Values");
            SetInsertCompLabels(m_adfImageButton, "ADF I&mage", "ADF Image");
            SetInsertCompLabels(m_adfTableButton, "ADF &Table", "ADF Table");
            SetInsertCompLabels(m_adfReadOnlyTableButton, "ADF &Read-only Table", "ADF Read-only Table");

            m_isDesignerTabLocalized = true;
        }

        /// <summary>
        /// Builds a component-specific screen tip and super tip from one pair of format resources,
        /// so each insert-menu item needs only its name.
        /// </summary>
        private static void SetInsertCompLabels(RibbonButton button, string compNameWithTip, string compName)
        {
            button.Label = NormalizeRibbonString(compNameWithTip);
            button.ScreenTip = NormalizeRibbonString(
                StringHelper.SafeFormat(DesignerRibbonResources.InsertCompItemScreenTip, compName));
            button.SuperTip = NormalizeRibbonString(
                StringHelper.SafeFormat(DesignerRibbonResources.InsertCompItemSuperTip, compName));
        }

        /// <summary>
        /// The designer tab is updated before the runtime tab. Both read the same state, so a
        /// test-time workbook shows both tabs at once.
        /// </summary>
        internal void Refresh(RibbonState state)
        {
            UpdateDesignerTab(state);
            UpdateRuntimeTab(state);
        }

        /// <summary>
        /// Lets callers outside this class refresh only the runtime tab for a state they already
        /// hold, without touching the designer tab.
        /// </summary>
        internal void RefreshRuntimeTab(RibbonState state)
        {
            UpdateRuntimeTab(state);
        }

        /// <summary>
        /// The designer tab is shown when design tools are enabled and the workbook is not a pure
        /// runtime workbook. It therefore stays visible for test-time, non-integrated and
        /// no-workbook states, with controls enabled according to SetDesignerButtonEnablement.
        /// </summary>
        private void UpdateDesignerTab(RibbonState state)
        {
            m_adfdiDesignerTab.SuspendLayout();
            LocalizeDesignerTab();
            m_adfdiDesignerTab.Visible = AddinConfiguration.DesignToolsEnabled
                                         && (state != RibbonState.RunTimeWorkbook);

            SetDesignerButtonEnablement(state);
            m_adfdiDesignerTab.ResumeLayout();
            m_adfdiDesignerTab.PerformLayout();
        }

        /// <summary>
        /// Most authoring commands are enabled only in DesignTimeWorkbook. Stop is enabled only in
        /// test mode. Workbook Properties is also enabled for a non-integrated workbook, because
        /// that command can turn such a workbook into an ADFdi one. About and the logging controls
        /// are enabled in every state.
        /// </summary>
        private void SetDesignerButtonEnablement(RibbonState state)
        {
            bool enabled = state == RibbonState.DesignTimeWorkbook;

            m_runButton.Enabled = enabled;
            m_publishButton.Enabled = enabled;
            m_reloadJdevButton.Enabled = enabled;

            m_componentGroup.DialogLauncher.Enabled = enabled;
            m_workbookDTGroup.DialogLauncher.Enabled = enabled;

            m_validateButton.Enabled = enabled;

            m_exportMetadataButton.Enabled = enabled;
            m_importMetadataButton.Enabled = enabled;

            UpdateWorksheetDesignerButtons(enabled);

            m_stopButton.Enabled = state == RibbonState.TestTimeWorkbook;

            m_workbookPropsButton.Enabled = enabled || state == RibbonState.NonIntegratedWorkbook;

            m_dtAboutButton.Enabled = true;
            m_consoleToggle.Enabled = true;
            m_setLogLevelButton.Enabled = true;
            m_reloadConfigButton.Enabled = true;
            m_addLogListenerButton.Enabled = true;
        }

        /// <summary>
        /// Worksheet-level authoring needs both design-time state and an active sheet. Each
        /// insert-menu item is set individually, as well as the menu itself.
        /// </summary>
        private void UpdateWorksheetDesignerButtons(bool isDesignTime)
        {
            bool enabled = isDesignTime && ExcelApplication.Instance.ActiveSheet != null;
            m_worksheetPropsButton.Enabled = enabled;

            m_editComponent.Enabled = enabled;
            m_deleteComponent.Enabled = enabled;
            m_insertCompMenu.Enabled = enabled;

            foreach (Microsoft.Office.Tools.Ribbon.RibbonControl button in m_insertCompMenu.Items)
            {
                button.Enabled = enabled;
            }
        }

        /// <summary>
        /// Used from the sheet-activated handler, which receives no ribbon state and so asks
        /// WorkbookManager for it.
        /// </summary>
        private void UpdateWorksheetDesignerButtons()
        {
            bool enabled = (WorkbookManager.Instance.GetRibbonState() == RibbonState.DesignTimeWorkbook);
            UpdateWorksheetDesignerButtons(enabled);
        }

        /// <summary>
        /// Null becomes an empty string, and anything longer than 1024 characters is cut to its
        /// first 1024 characters, with both cases logged. For example, a 1500-character tooltip
        /// comes back as its first 1024 characters.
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

            string normalRibbonString = ribbonString.Substring(0, 1024);

            Logger.CommonLogger.LogVerbose("Ribbon string too long. requested: {0}, returned: {1}",
                                           ribbonString, normalRibbonString);

            return normalRibbonString;
        }

        internal void ActivateDesignerTab()
        {
            ActivateTab(m_adfdiDesignerTab);
        }

        internal void ActivateRuntimeTab()
        {
            ActivateTab(m_adfdiRuntimeTab);
        }

        /// <summary>
        /// Switching the selected tab is attempted only when Excel's major version is at least 14.
        /// Otherwise, or when no RibbonUI object is available, the request is just logged. Any
        /// exception, including one from parsing the version string, is caught and logged, so
        /// callers never see a failure.
        /// </summary>
        private static void ActivateTab(RibbonTab tab)
        {
            // this code works for Excel 2010 and newer. other Excel versions will throw when
            // they try to load this code, so we wrap it in a generic exception handler.
            try
            {
                string ribbonVersion = ExcelApplication.Instance.Version;
                string tabCustomId = tab.ControlId.CustomId;

                // For example, a version string of "16.0" parses to major 16 and the tab is
                // activated, while "12.0" parses to major 12 and only a log entry is written.
                if (Version.Parse(ribbonVersion).Major >= 14)
                {
                    var ribbonUi = tab.RibbonUI;
                    if (ribbonUi != null)
                    {
                        Logger.CommonLogger.LogVerbose("Activating ribbon tab {0}", tabCustomId);
                        ribbonUi.ActivateTab(tabCustomId);
                    }
                    else
                    {
                        Logger.CommonLogger.LogVerbose(
                            "Unable to activate ribbon tab: {0}. Extension object not available.",
                            tabCustomId);
                    }
                }
                else
                {
                    Logger.CommonLogger.LogVerbose(
                        "Unable to activate ribbon tab: {0}. Not supported in this version of Excel: {1}.",
                        tabCustomId, ribbonVersion);
                }
            }
            catch (Exception ex)
            {
                // Only the exception type and message are logged; the activation is dropped
                // silently from the user's point of view.
                Logger.CommonLogger.LogVerbose("Unable to activate ribbon tab due to an unexpected exception: {0} {1}",
                                               ex.GetType().Name, ex.Message);
            }
        }

        /// <summary>
        /// Designer click handlers resolve Designer at click time and hand its command to
        /// SafeExcelEventHandler, so the command always targets the workbook that is current when
        /// clicked.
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
            SafeExcelEventHandler.Invoke(Designer.CommandHandler.PublishWorkbook);
        }

        private void ReloadJdevArtifacts(object sender, RibbonControlEventArgs e)
        {
            SafeExcelEventHandler.Invoke(Designer.ReloadJdevArtifacts);
        }

        #endregion Designer Tab

        #region Runtime Tab

        /// <summary>
        /// The stop label is passed along with the action, unlike most other handlers.
        /// </summary>
        private void InvokeStopTestMode(object sender, RibbonControlEventArgs e)
        {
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
        /// Keeps the console toggle's checked state matching the console window even when the
        /// window is opened or closed elsewhere.
        /// </summary>
        private void HandleConsoleDisplayEvent(object sender, LogConsoleDisplayEventArg e)
        {
            SafeEventHandler.Invoke(() => m_consoleToggle.Checked = e.IsOpen);
        }

        /// <summary>
        /// Wired up through HookStatusViewerChangedEvent in UpdateRuntimeTab. It re-reads the pane
        /// state rather than flipping Checked.
        /// </summary>
        private void HandleStatusViewerChangedEvent(object sender, EventArgs e)
        {
            SafeEventHandler.Invoke(() => m_toggleStatusViewerButton.Checked
                                          = RuntimeController.RibbonHelper.IsStatusViewerTaskPaneOpen());
        }

        private void ReloadConfigFile(object sender, RibbonControlEventArgs e)
        {
            SafeEventHandler.Invoke(LogHelper.RefreshConfigFile);
        }

        private void SetLogLevel(object sender, RibbonControlEventArgs e)
        {
            SafeEventHandler.Invoke(() => LogHelper.SetLoggingLevel(Logger.CommonLogger));
        }

        private void AddLogListener(object sender, RibbonControlEventArgs e)
        {
            SafeEventHandler.Invoke(() => LogHelper.AddNewListener(Logger.CommonLogger));
        }

        private void EditWorkbookProperties(object sender, RibbonControlEventArgs e)
        {
            SafeExcelEventHandler.Invoke(EditWorkbookProperties);
        }

        /// <summary>
        /// With no active workbook, the ribbon falls back to the NoWorkbook state and nothing else
        /// happens. A non-integrated workbook must first pass the edit-mode check and be enabled
        /// for ADFdi. Only then is the designer's workbook-properties command run.
        /// </summary>
        private void EditWorkbookProperties()
        {
            // designer command
            ExcelWorkbook workbook = ExcelApplication.Instance.ActiveWorkbook;

            // Return to Primed RibbonState.
            if (workbook == null)
            {
                Refresh(RibbonState.NoWorkbook);
                return;
            }

            // Re-establish the correct ribbon state:
            // either runtime, designTime, or Primed.
            if (WorkbookManager.Instance.GetRibbonState() == RibbonState.NonIntegratedWorkbook)
            {
                // Leaves without action when the edit-mode check refuses the command.
                if (DialogUtils.DisallowCommandIfEditMode(ExcelCommonResources.EnableWorkbookCaption))
                {
                    return;
                }

                // If enabling fails or is declined, the properties dialog is not shown.
                if (!WorkbookManager.Instance.EnableWorkbookForAdfdi(workbook))
                {
                    return;
                }
            }

            // Reached for a workbook that is already integrated or was just enabled, so Designer
            // resolves to that workbook.
            Designer.CommandHandler.EditWorkbookProperties();
        }

        private void EditWorksheetProperties(object sender, RibbonControlEventArgs e)
        {
            SafeExcelEventHandler.Invoke(Designer.CommandHandler.EditWorksheetProperties);
        }

        private void HandleExportMetadata(object sender, RibbonControlEventArgs e)
        {
            SafeExcelEventHandler.Invoke(Designer.CommandHandler.ExportCurrentWorkbook);
        }

        private void HandleImportMetadata(object sender, RibbonControlEventArgs e)
        {
            SafeExcelEventHandler.Invoke(Designer.CommandHandler.ImportWorkbookMetadata);
        }

        /// <summary>
        /// The button label may carry a key-tip marker, which is stripped before the label is
        /// passed to the login command.
        /// </summary>
        private void Login(object sender, RibbonControlEventArgs e)
        {
            SafeExcelEventHandler.Invoke(() =>
            {
                RuntimeController.CommandManager.LoginCommand(DialogUtils.StripKeyTip(m_loginButton.Label));
            });
        }

        private void Logout(object sender, RibbonControlEventArgs e)
        {
            SafeExcelEventHandler.Invoke(RuntimeController.CommandManager.LogoutCommand);
        }

        /// <summary>
        /// After options are edited, the runtime tab is rebuilt, since the set of workbook methods
        /// offered may have changed.
        /// </summary>
        private void EditOptions(object sender, RibbonControlEventArgs e)
        {
            SafeExcelEventHandler.Invoke(() =>
            {
                if (DialogUtils.DisallowCommandIfEditMode(m_webAppButton.Label))
                {
                    return;
                }

                RuntimeController.CommandManager.EditWorkbookOptions();
                RefreshRuntimeTab();
            });
        }

        /// <summary>
        /// Shared by the five fixed buttons and by every menu button created in
        /// EnsureWorksheetButtonCapacity. The clicked button's Tag holds the command Id set by
        /// UpdateRuntimeWorksheetButton.
        /// </summary>
        private void InvokeWorksheetAction(object sender, RibbonControlEventArgs e)
        {
            SafeExcelEventHandler.Invoke(() =>
            {
                RibbonButton button = (RibbonButton) sender;
                if (DialogUtils.DisallowCommandIfEditMode(button.Label))
                {
                    return;
                }

                RuntimeController.RibbonHelper.InvokeWorksheetCommand(button.Tag as string);
            });
        }

        /// <summary>
        /// Clicking a toggle button already flips Checked. So after the command runs, or is refused
        /// in edit mode, Checked is set from the actual pane state, so that a refused click does
        /// not leave the button out of step.
        /// </summary>
        private void ToggleStatusViewer(object sender, RibbonControlEventArgs e)
        {
            SafeExcelEventHandler.Invoke(() =>
            {
                if (!DialogUtils.DisallowCommandIfEditMode(m_toggleStatusViewerButton.Label))
                {
                    // command will end up causing this.m_statusViewerButton.Checked to
                    // be toggled as a result of the ActiveTaskPane_VisibleChanged function
                    // being called by the Excel .Net framework.
                    RuntimeController.CommandManager.ToggleStatusViewerCommand();
                }

                // reset it to the state of the status viewer regardless.
                this.m_toggleStatusViewerButton.Checked = RuntimeController.RibbonHelper.IsStatusViewerTaskPaneOpen();
            });
        }

        /// <summary>
        /// Like EditOptions, this rebuilds the runtime tab after the command so the buttons reflect
        /// the cleared workbook.
        /// </summary>
        private void ClearAllData(object sender, RibbonControlEventArgs e)
        {
            SafeExcelEventHandler.Invoke(() =>
            {
                if (DialogUtils.DisallowCommandIfEditMode(m_clearAllDataButton.Label))
                {
                    return;
                }

                RuntimeController.CommandManager.ClearAllDataCommand();
                RefreshRuntimeTab();
            });
        }

        /// <summary>
        /// The runtime About label is passed along with the dialog action.
        /// </summary>
        private void DisplayAboutBox(object sender, RibbonControlEventArgs e)
        {
            SafeExcelEventHandler.Invoke(RuntimeController.CommandManager.DisplayAboutDialog, m_rtAboutButton.Label);
        }

        #endregion Runtime Tab

        private void ValidateWorkbookConfig(object sender, RibbonControlEventArgs e)
        {
            SafeExcelEventHandler.Invoke(() =>
            {
                if (DialogUtils.DisallowCommandIfEditMode(m_validateButton.Label))
                {
                    return;
                }

                CurrentAdfdiWorkbook.Designer.ValidateWorkbookConfig();
            });
        }

        /// <summary>
        /// The cast to Action picks the overload of Invoke that takes a plain delegate.
        /// </summary>
        private void DisplayDesignerAboutBox(object sender, RibbonControlEventArgs e)
        {
            SafeExcelEventHandler.Invoke((Action)DialogUtils.DisplayDesignerAboutDialog);
        }

        /// <summary>
        /// The Tag strings set in InitializeComponent, such as "CellInputText" or "Table", are what
        /// tell the designer which component to insert.
        /// </summary>
        private void InsertComponent(object sender, RibbonControlEventArgs e)
        {
            SafeExcelEventHandler.Invoke(() =>
            {
                RibbonButton button = (RibbonButton) sender;
                if (DialogUtils.DisallowCommandIfEditMode(button.Label))
                {
                    return;
                }

                Designer.CommandHandler.InsertComponent(button.Tag as string);
            });
        }

        /// <summary>
        /// Both group dialog launchers are wired to this handler in InitializeComponent.
        /// </summary>
        private void ToggleDesignerActionPane(object sender, RibbonControlEventArgs e)
        {
            SafeExcelEventHandler.Invoke(Designer.ToggleDesignerTaskPane);
        }

        /// <summary>
        /// ADFdi Logging button has been clicked, enable logging
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleLoggingButtonClick(object sender, RibbonControlEventArgs e)
        {
            SafeExcelEventHandler.Invoke(LogHelper.EnableVerboseLogging);
        }

        /// <summary>
        /// The report starts from the active workbook's about information, adds runtime details
        /// only when the current ADFdi workbook has a runtime controller, and is then saved.
        /// </summary>
        private void HandleDiagnosticReportButtonClick(object sender, RibbonControlEventArgs e)
        {
            SafeExcelEventHandler.Invoke(() =>
            {
                var aboutInfo = new AboutInfo(ExcelApplication.Instance.ActiveWorkbook);

                var workbook = WorkbookManager.Instance.CurrentAdfdiWorkbook;

                if ((workbook != null) && (workbook.RuntimeController != null))
                {
                    workbook.RuntimeController.CommandManager.AddRuntimeAboutInfo(aboutInfo);
                }

                new DiagnosticReport(aboutInfo).Save();
            });
        }

        /// <summary>
        /// Shows the runtime About dialog when a runtime controller exists for the current
        /// workbook, and the designer About dialog otherwise.
        /// </summary>
        private void DisplayOfficeMenuAboutBox(object sender, RibbonControlEventArgs e)
        {
            SafeExcelEventHandler.Invoke(() =>
            {
                var workbook = WorkbookManager.Instance.CurrentAdfdiWorkbook;
                if ((workbook != null) && (workbook.RuntimeController != null))
                {
                    workbook.RuntimeController.CommandManager.DisplayAboutDialog(DesignerRibbonResources.AboutLabel);
                }
                else
                {
                    DialogUtils.DisplayDesignerAboutDialog();
                }
            });
        }

        /// <summary>
        /// Because of the Conditional attribute, calls to this method are compiled only when DEBUG
        /// is defined, so release builds never add the debug group.
        /// </summary>
        [Conditional("DEBUG")]
        [ExcludeFromCodeCoverage]
        private void AddDebugControls()
        {
            var debugGroup = Factory.CreateRibbonGroup();
            var debugMenu = Factory.CreateRibbonMenu();

            m_adfdiDesignerTab.SuspendLayout();
            debugGroup.SuspendLayout();

            m_adfdiDesignerTab.Groups.Add(debugGroup);
            debugGroup.Items.Add(debugMenu);

            debugGroup.Label = "Debug";

            debugGroup.Name = "_adfdi-debug-group";

            debugMenu.ControlSize = RibbonControlSize.RibbonControlSizeRegular;
            debugMenu.Image = Resources.debug;
            debugMenu.ShowImage = true;
            debugMenu.Label = "Debug-only Tools";
            debugMenu.Name = "_adfdi-debug-menu";

            debugGroup.ResumeLayout(false);
            debugGroup.PerformLayout();
            m_adfdiDesignerTab.ResumeLayout(false);
            m_adfdiDesignerTab.PerformLayout();
        }

        /// <summary>
        /// Each item stores its Action in Tag and gets a name suffixed with the menu's item count
        /// after adding, for example "_adfdi-debug-button_1" for the first item.
        /// </summary>
        [Conditional("DEBUG")]
        [ExcludeFromCodeCoverage]
        private void AddDebugMenuItem(RibbonMenu menu, string label, Action action)
        {
            RibbonButton button = Factory.CreateRibbonButton();
            menu.Items.Add(button);

            button.Label = label;
            button.Name = "_adfdi-debug-button_" + menu.Items.Count;
            button.Tag = action;
            button.Click += HandleDebugMenuItemClick;
        }

        /// <summary>
        /// Runs the Action stored in the button's Tag. A sender that is not a RibbonButton, or a
        /// Tag that is not an Action, makes the click do nothing.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private void HandleDebugMenuItemClick(object sender, RibbonControlEventArgs e)
        {
            SafeExcelEventHandler.Invoke(() =>
            {
                RibbonButton button = sender as RibbonButton;

                if (button == null)
                {
                    return;
                }

                Action action = button.Tag as Action;

                if (action == null)
                {
                    return;
                }

                action();
            });
        }

        [ExcludeFromCodeCoverage]
        // ReSharper disable once UnusedMember.Local
        private static void SaveWorkbookDefSchema()
        {
        }

        /// <summary>
        /// Returns early when there is no current ADFdi workbook or it has no designer.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private static void DisplayWorkbookValidationRules()
        {
            if ((CurrentAdfdiWorkbook == null) || (CurrentAdfdiWorkbook.Designer == null))
            {
                return;
            }

            SafeExcelEventHandler.Invoke(WorkbookDesigner.DisplayWorkbookValidationRules);
        }

        /// <summary>
        /// Applies fixed layout to the active sheet: a normal-style column A, a taller first row
        /// styled "Branding Area", and a narrow, short cell A2. The sizes are in Excel's units,
        /// column width in characters and row height in points.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private static void FormatPageStyles()
        {
            ExcelApplication.Instance.ActiveWorkbook.ModifyNormalStyle();

            ExcelRange columnA = ExcelApplication.Instance.ActiveSheet.GetRange("a1")
                                                 .GetEntireColumn();
            columnA.ColumnWidth = 8.43;
            columnA.SetRowHeight(22.50);
            columnA.ApplyStyle("Normal");

            ExcelRange firstRow = ExcelApplication.Instance.ActiveSheet.GetRange("a1").GetEntireRow();
            firstRow.SetRowHeight(26.25);
            firstRow.ApplyStyle("Branding Area");

            ExcelRange leftMarginCell = ExcelApplication.Instance.ActiveSheet.GetRange("a2");
            leftMarginCell.SetRowHeight(7.50);
            leftMarginCell.ColumnWidth = 2.14;
        }

        [ExcludeFromCodeCoverage]
        // ReSharper disable once UnusedMember.Local
        private static void ExportStyles()
        {
            // Creates a StyleExporter and runs its export in one step.
            StyleExporter exporter = new StyleExporter();
            exporter.Export();
        }

        /// <summary>
        /// Invokes a handler by name through reflection. The lookup matches only non-public
        /// instance methods with the (object, RibbonControlEventArgs) signature, and the handler is
        /// called with null for both arguments.
        /// </summary>
        [ExcludeFromCodeCoverage]
        internal void InvokeRibbonControlEventHandler(string handlerMethodName)
        {
            Logger.CommonLogger.LogInfo("Invoking ribbon control event handler method: {0}", handlerMethodName);

            var parameterTypes = new[] {typeof (object), typeof (RibbonControlEventArgs)};

            var method = this.GetType().GetMethod(handlerMethodName, BindingFlags.Instance | BindingFlags.NonPublic,
                                                  null, parameterTypes, null);

            method.Invoke(this, new object[] {null, null});

            Logger.CommonLogger.LogVerbose("exit");
        }

        /// <summary>
        /// Finds the ribbon button whose Tag matches the command Id and runs the normal click
        /// handler with that button as sender. The command thus goes through the same edit-mode
        /// check as a user click. An unknown Id throws AdfdiException.
        /// </summary>
        [ExcludeFromCodeCoverage]
        internal void InvokeWorksheetAction(string commandID)
        {
            RibbonButton button = GetWorksheetButtonById(commandID);

            if (button == null)
            {
                throw new AdfdiException("Unable to find a worksheet-level ribbon command button corresponding " +
                                         "to the specified command ID: " + commandID);
            }

            Logger.CommonLogger.LogInfo(
                "Invoking worksheet ribbon command. id: {0}, label: {1}",
                commandID, button.Label);

            InvokeWorksheetAction(button, null);

            Logger.CommonLogger.LogVerbose("exit");
        }

        /// <summary>
        /// The match is case-insensitive and covers fixed and menu buttons alike. Returns null when
        /// no button matches or the list has not yet been built.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private RibbonButton GetWorksheetButtonById(string id)
        {
            if (m_rtWorksheetButtons != null)
            {
                foreach (RibbonButton button in m_rtWorksheetButtons)
                {
                    if (id.Equals(button.Tag.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        return button;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Disposes the component container only on an explicit dispose, then defers to the base
        /// class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates every control through the ribbon factory, suspends layout on all tabs and
        /// groups, wires groups, items, images, tags and click handlers, adds both tabs and the
        /// Office menu entry, and resumes layout. Both tabs and all runtime buttons start hidden
        /// and disabled until Refresh decides what to show. The labels set here are placeholders
        /// that the Localize methods later replace.
        /// </summary>
        private void InitializeComponent()
        {
            RibbonDialogLauncher workbookDialogLauncher = Factory.CreateRibbonDialogLauncher();
            RibbonDialogLauncher componentDialogLauncher = Factory.CreateRibbonDialogLauncher();
            m_adfdiDesignerTab = Factory.CreateRibbonTab();
            m_workbookDTGroup = Factory.CreateRibbonGroup();
            m_workbookPropsButton = Factory.CreateRibbonButton();
            m_worksheetPropsButton = Factory.CreateRibbonButton();
            m_dtAboutButton = Factory.CreateRibbonButton();
            m_exportMetadataButton = Factory.CreateRibbonButton();
            m_importMetadataButton = Factory.CreateRibbonButton();
            m_componentGroup = Factory.CreateRibbonGroup();
            m_insertCompMenu = Factory.CreateRibbonMenu();
            m_adfInputTextButton = Factory.CreateRibbonButton();
            m_adfInputDateButton = Factory.CreateRibbonButton();
            m_adfOutputTextButton = Factory.CreateRibbonButton();
            m_adfLabelButton = Factory.CreateRibbonButton();
            m_adfListofValuesButton = Factory.CreateRibbonButton();
            m_adfImageButton = Factory.CreateRibbonButton();
            m_adfTableButton = Factory.CreateRibbonButton();
            m_adfReadOnlyTableButton = Factory.CreateRibbonButton();
            m_editComponent = Factory.CreateRibbonButton();
            m_deleteComponent = Factory.CreateRibbonButton();
            m_reloadJdevButton = Factory.CreateRibbonButton();
            m_testGroup = Factory.CreateRibbonGroup();
            m_validateButton = Factory.CreateRibbonButton();
            m_runButton = Factory.CreateRibbonButton();
            m_stopButton = Factory.CreateRibbonButton();
            m_logGroup = Factory.CreateRibbonGroup();
            m_consoleToggle = Factory.CreateRibbonToggleButton();
            m_setLogLevelButton = Factory.CreateRibbonButton();
            m_addLogListenerButton = Factory.CreateRibbonButton();
            m_reloadConfigButton = Factory.CreateRibbonButton();
            m_publishGroup = Factory.CreateRibbonGroup();
            m_publishButton = Factory.CreateRibbonButton();
            m_adfdiRuntimeTab = Factory.CreateRibbonTab();
            m_workbookRTGroup = Factory.CreateRibbonGroup();
            m_loginButton = Factory.CreateRibbonButton();
            m_logoutButton = Factory.CreateRibbonButton();
            m_clearAllDataButton = Factory.CreateRibbonButton();
            m_webAppButton = Factory.CreateRibbonButton();
            m_rtAboutButton = Factory.CreateRibbonButton();
            m_worksheetGroup = Factory.CreateRibbonGroup();
            m_worksheetItem1Button = Factory.CreateRibbonButton();
            m_worksheetItem2Button = Factory.CreateRibbonButton();
            m_worksheetItem3Button = Factory.CreateRibbonButton();
            m_worksheetItem4Button = Factory.CreateRibbonButton();
            m_worksheetItem5Button = Factory.CreateRibbonButton();
            m_worksheetActionsMenu = Factory.CreateRibbonMenu();
            m_toggleStatusViewerButton = Factory.CreateRibbonToggleButton();
            m_officeAboutButton = Factory.CreateRibbonButton();
            m_officeMenu = Factory.CreateRibbonMenu();
            m_enableLoggingButton = Factory.CreateRibbonButton();
            m_diagnosticReportButton = Factory.CreateRibbonButton();
            m_adfdiDesignerTab.SuspendLayout();
            m_workbookDTGroup.SuspendLayout();
            m_componentGroup.SuspendLayout();
            m_testGroup.SuspendLayout();
            m_logGroup.SuspendLayout();
            m_publishGroup.SuspendLayout();
            m_adfdiRuntimeTab.SuspendLayout();
            m_workbookRTGroup.SuspendLayout();
            m_worksheetGroup.SuspendLayout();
            //
            // m_adfdiDesignerTab
            //
            m_adfdiDesignerTab.Groups.Add(m_workbookDTGroup);
            m_adfdiDesignerTab.Groups.Add(m_componentGroup);
            m_adfdiDesignerTab.Groups.Add(m_testGroup);
            m_adfdiDesignerTab.Groups.Add(m_logGroup);
            m_adfdiDesignerTab.Groups.Add(m_publishGroup);
            m_adfdiDesignerTab.KeyTip = "C";
            m_adfdiDesignerTab.Label = "Oracle ADF";
            m_adfdiDesignerTab.Name = "m_adfdiDesignerTab";
            m_adfdiDesignerTab.Visible = false;
            //
            // m_workbookDTGroup
            //
            m_workbookDTGroup.DialogLauncher = workbookDialogLauncher;
            m_workbookDTGroup.Items.Add(m_workbookPropsButton);
            m_workbookDTGroup.Items.Add(m_worksheetPropsButton);
            m_workbookDTGroup.Items.Add(m_dtAboutButton);
            m_workbookDTGroup.Items.Add(m_exportMetadataButton);
            m_workbookDTGroup.Items.Add(m_importMetadataButton);
            m_workbookDTGroup.Label = "Workbook";
            m_workbookDTGroup.Name = "m_workbookDTGroup";
            m_workbookDTGroup.DialogLauncherClick += ToggleDesignerActionPane;
            //
            // m_workbookPropsButton
            //
            m_workbookPropsButton.Image = Resources.settings;
            m_workbookPropsButton.Label = "Workbook Properties";
            m_workbookPropsButton.Name = "m_workbookPropsButton";
            m_workbookPropsButton.ShowImage = true;
            m_workbookPropsButton.Click += EditWorkbookProperties;
            //
            // m_worksheetPropsButton
            //
            m_worksheetPropsButton.Image = Resources.settings;
            m_worksheetPropsButton.Label = "Worksheet Properties";
            m_worksheetPropsButton.Name = "m_worksheetPropsButton";
            m_worksheetPropsButton.ShowImage = true;
            m_worksheetPropsButton.Click += EditWorksheetProperties;
            //
            // m_dtAboutButton
            //
            m_dtAboutButton.Label = "About";
            m_dtAboutButton.Name = "m_dtAboutButton";
            m_dtAboutButton.ShowImage = true;
            m_dtAboutButton.Click += DisplayDesignerAboutBox;
            //
            // m_exportMetadataButton
            //
            m_exportMetadataButton.Image = Resources.export;
            m_exportMetadataButton.Label = "Export";
            m_exportMetadataButton.Name = "m_exportMetadataButton";
            m_exportMetadataButton.ShowImage = true;
            m_exportMetadataButton.Click += HandleExportMetadata;
            //
            // m_importMetadataButton
            //
            m_importMetadataButton.Image = Resources.import;
            m_importMetadataButton.Label = "Import";
            m_importMetadataButton.Name = "m_importMetadataButton";
            m_importMetadataButton.ShowImage = true;
            m_importMetadataButton.Click += HandleImportMetadata;
            //
            // m_componentGroup
            //
            m_componentGroup.DialogLauncher = componentDialogLauncher;
            m_componentGroup.Items.Add(m_insertCompMenu);
            m_componentGroup.Items.Add(m_editComponent);
            m_componentGroup.Items.Add(m_deleteComponent);
            m_componentGroup.Items.Add(m_reloadJdevButton);
            m_componentGroup.Label = "ADF Components";
            m_componentGroup.Name = "m_componentGroup";
            m_componentGroup.DialogLauncherClick += ToggleDesignerActionPane;
            //
            // m_insertCompMenu
            //
            m_insertCompMenu.Image = Resources.component;
            m_insertCompMenu.Items.Add(m_adfInputTextButton);
            m_insertCompMenu.Items.Add(m_adfInputDateButton);
            m_insertCompMenu.Items.Add(m_adfOutputTextButton);
            m_insertCompMenu.Items.Add(m_adfLabelButton);
            m_insertCompMenu.Items.Add(m_adfListofValuesButton);
            m_insertCompMenu.Items.Add(m_adfImageButton);
            m_insertCompMenu.Items.Add(m_adfTableButton);
            m_insertCompMenu.Items.Add(m_adfReadOnlyTableButton);
            m_insertCompMenu.Label = "Insert Component";
            m_insertCompMenu.Name = "m_insertCompMenu";
            m_insertCompMenu.ShowImage = true;
            //
            // m_adfInputTextButton
            //
            m_adfInputTextButton.Image = Resources.textInput;
            m_adfInputTextButton.Label = "ADF InputText";
            m_adfInputTextButton.Name = "m_adfInputTextButton";
            m_adfInputTextButton.ShowImage = true;
            m_adfInputTextButton.Tag = "CellInputText";
            m_adfInputTextButton.Click += InsertComponent;
            //
            // m_adfInputDateButton
            //
            m_adfInputDateButton.Image = Resources.chooseDate;
            m_adfInputDateButton.Label = "ADF Input Date";
            m_adfInputDateButton.Name = "m_adfInputDateButton";
            m_adfInputDateButton.ShowImage = true;
            m_adfInputDateButton.Tag = "CellInputDate";
            m_adfInputDateButton.Click += InsertComponent;
            //
            // m_adfOutputTextButton
            //
            m_adfOutputTextButton.Image = Resources.text;
            m_adfOutputTextButton.Label = "ADF OutputText";
            m_adfOutputTextButton.Name = "m_adfOutputTextButton";
            m_adfOutputTextButton.ShowImage = true;
            m_adfOutputTextButton.Tag = "CellOutputText";
            m_adfOutputTextButton.Click += InsertComponent;
            //
            // m_adfLabelButton
            //
            m_adfLabelButton.Image = Resources.label;
            m_adfLabelButton.Label = "ADF Label";
            m_adfLabelButton.Name = "m_adfLabelButton";
            m_adfLabelButton.ShowImage = true;
            m_adfLabelButton.Tag = "CellLabel";
            m_adfLabelButton.Click += InsertComponent;
            //
            // m_adfListofValuesButton
            //
            m_adfListofValuesButton.Image = Resources.comboBox;
            m_adfListofValuesButton.Label = "ADF List of Values";
            m_adfListofValuesButton.Name = "m_adfListofValuesButton";
            m_adfListofValuesButton.ShowImage = true;
            m_adfListofValuesButton.Tag = "CellListOfValues";
            m_adfListofValuesButton.Click += InsertComponent;
            //
            // m_adfImageButton
            //
            m_adfImageButton.Image = Resources.image;
            m_adfImageButton.Label = "ADF Image";
            m_adfImageButton.Name = "m_adfImageButton";
            m_adfImageButton.ShowImage = true;
            m_adfImageButton.Tag = "Image";
            m_adfImageButton.Click += InsertComponent;
            //
            // m_adfTableButton
            //
            m_adfTableButton.Image = Resources.table;
            m_adfTableButton.Label = "ADF Table";
            m_adfTableButton.Name = "m_adfTableButton";
            m_adfTableButton.ShowImage = true;
            m_adfTableButton.Tag = "Table";
            m_adfTableButton.Click += InsertComponent;
            //
            // m_adfReadOnlyTableButton
            //
            m_adfReadOnlyTableButton.Image = Resources.table;
            m_adfReadOnlyTableButton.Label = "ADF Read-only Table";
            m_adfReadOnlyTableButton.Name = "m_adfReadOnlyTableButton";
            m_adfReadOnlyTableButton.ShowImage = true;
            m_adfReadOnlyTableButton.Tag = "ReadOnlyTreeTable";
            m_adfReadOnlyTableButton.Click += InsertComponent;
            //
            // m_editComponent
            //
            m_editComponent.Image = Resources.properties;
            m_editComponent.Label = "Edit Properties";
            m_editComponent.Name = "m_editComponent";
            m_editComponent.ShowImage = true;
            m_editComponent.Click += EditComp;
            //
            // m_deleteComponent
            //
            m_deleteComponent.Image = Resources.delete;
            m_deleteComponent.Label = "Delete";
            m_deleteComponent.Name = "m_deleteComponent";
            m_deleteComponent.ShowImage = true;
            m_deleteComponent.Click += DeleteComp;
            //
            // m_reloadJdevButton
            //
            m_reloadJdevButton.Image = Resources.refresh;
            m_reloadJdevButton.Label = "Refresh Bingdings";
            m_reloadJdevButton.Name = "m_reloadJdevButton";
            m_reloadJdevButton.ShowImage = true;
            m_reloadJdevButton.Click += ReloadJdevArtifacts;
            //
            // m_testGroup
            //
            m_testGroup.Items.Add(m_validateButton);
            m_testGroup.Items.Add(m_runButton);
            m_testGroup.Items.Add(m_stopButton);
            m_testGroup.Label = "Test";
            m_testGroup.Name = "m_testGroup";
            //
            // m_validateButton
            //
            m_validateButton.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            m_validateButton.Image = Resources.validator_lg_ena;
            m_validateButton.Label = "Validate";
            m_validateButton.Name = "m_validateButton";
            m_validateButton.ShowImage = true;
            m_validateButton.Click += ValidateWorkbookConfig;
            //
            // m_runButton
            //
            m_runButton.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            m_runButton.Image = Resources.run_lg_ena;
            m_runButton.Label = "Run";
            m_runButton.Name = "m_runButton";
            m_runButton.ShowImage = true;
            m_runButton.Click += StartTestMode;
            //
            // m_stopButton
            //
            m_stopButton.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            m_stopButton.Image = Resources.termnt_lg_ena;
            m_stopButton.Label = "Stop";
            m_stopButton.Name = "m_stopButton";
            m_stopButton.ShowImage = true;
            m_stopButton.Click += InvokeStopTestMode;
            //
            // m_logGroup
            //
            m_logGroup.Items.Add(m_consoleToggle);
            m_logGroup.Items.Add(m_setLogLevelButton);
            m_logGroup.Items.Add(m_addLogListenerButton);
            m_logGroup.Items.Add(m_reloadConfigButton);
            m_logGroup.Label = "Logging";
            m_logGroup.Name = "m_logGroup";
            //
            // m_consoleToggle
            //
            m_consoleToggle.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            m_consoleToggle.Image = Resources.log_lg_ena;
            m_consoleToggle.Label = "Console";
            m_consoleToggle.Name = "m_consoleToggle";
            m_consoleToggle.ShowImage = true;
            m_consoleToggle.Click += ToggleConsole;
            //
            // m_setLogLevelButton
            //
            m_setLogLevelButton.Image = Resources.threshold;
            m_setLogLevelButton.Label = "Set Output Level";
            m_setLogLevelButton.Name = "m_setLogLevelButton";
            m_setLogLevelButton.ShowImage = true;
            m_setLogLevelButton.Click += SetLogLevel;
            //
            // m_addLogListenerButton
            //
            m_addLogListenerButton.Image = Resources.listener;
            m_addLogListenerButton.Label = "Add Log Output File";
            m_addLogListenerButton.Name = "m_addLogListenerButton";
            m_addLogListenerButton.ShowImage = true;
            m_addLogListenerButton.Click += AddLogListener;
            //
            // m_reloadConfigButton
            //
            m_reloadConfigButton.Image = Resources.refresh;
            m_reloadConfigButton.Label = "Refresh Config";
            m_reloadConfigButton.Name = "m_reloadConfigButton";
            m_reloadConfigButton.ShowImage = true;
            m_reloadConfigButton.Click += ReloadConfigFile;
            //
            // m_publishGroup
            //
            m_publishGroup.Items.Add(m_publishButton);
            m_publishGroup.Label = "Publish";
            m_publishGroup.Name = "m_publishGroup";
            //
            // m_publishButton
            //
            m_publishButton.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            m_publishButton.Image = Resources.publish_lg_ena;
            m_publishButton.Label = "Publish";
            m_publishButton.Name = "m_publishButton";
            m_publishButton.ShowImage = true;
            m_publishButton.Click += Publish;
            //
            // m_adfdiRuntimeTab
            //
            m_adfdiRuntimeTab.Groups.Add(m_workbookRTGroup);
            m_adfdiRuntimeTab.Groups.Add(m_worksheetGroup);
            m_adfdiRuntimeTab.Label = "Runtime";
            m_adfdiRuntimeTab.Name = "m_adfdiRuntimeTab";
            m_adfdiRuntimeTab.Visible = false;
            //
            // m_workbookRTGroup
            //
            m_workbookRTGroup.Items.Add(m_loginButton);
            m_workbookRTGroup.Items.Add(m_logoutButton);
            m_workbookRTGroup.Items.Add(m_clearAllDataButton);
            m_workbookRTGroup.Items.Add(m_webAppButton);
            m_workbookRTGroup.Items.Add(m_rtAboutButton);
            m_workbookRTGroup.Label = "Workbook";
            m_workbookRTGroup.Name = "m_workbookRTGroup";
            m_workbookRTGroup.Visible = false;
            //
            // m_loginButton
            //
            m_loginButton.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            m_loginButton.Enabled = false;
            m_loginButton.Image = Resources.login_lg_ena;
            m_loginButton.Label = "Login";
            m_loginButton.Name = "m_loginButton";
            m_loginButton.ShowImage = true;
            m_loginButton.Visible = false;
            m_loginButton.Click += Login;
            //
            // m_logoutButton
            //
            m_logoutButton.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            m_logoutButton.Enabled = false;
            m_logoutButton.Image = Resources.logout_lg_ena;
            m_logoutButton.Label = "Logout";
            m_logoutButton.Name = "m_logoutButton";
            m_logoutButton.ShowImage = true;
            m_logoutButton.Visible = false;
            m_logoutButton.Click += Logout;
            //
            // m_clearAllDataButton
            //
            m_clearAllDataButton.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            m_clearAllDataButton.Enabled = false;
            m_clearAllDataButton.Image = Resources.clear_lg_ena;
            m_clearAllDataButton.Label = "Clear All Data";
            m_clearAllDataButton.Name = "m_clearAllDataButton";
            m_clearAllDataButton.ShowImage = true;
            m_clearAllDataButton.Visible = false;
            m_clearAllDataButton.Click += ClearAllData;
            //
            // m_webAppButton
            //
            m_webAppButton.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            m_webAppButton.Enabled = false;
            m_webAppButton.Image = Resources.configure_lg_ena;
            m_webAppButton.Label = "Settings";
            m_webAppButton.Name = "m_webAppButton";
            m_webAppButton.ShowImage = true;
            m_webAppButton.Visible = false;
            m_webAppButton.Click += EditOptions;
            //
            // m_rtAboutButton
            //
            m_rtAboutButton.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            m_rtAboutButton.Enabled = false;
            m_rtAboutButton.Image = Resources.info_lg_ena;
            m_rtAboutButton.Label = "About";
            m_rtAboutButton.Name = "m_rtAboutButton";
            m_rtAboutButton.ShowImage = true;
            m_rtAboutButton.Visible = false;
            m_rtAboutButton.Click += DisplayAboutBox;
            //
            // m_worksheetGroup
            //
            m_worksheetGroup.Items.Add(m_worksheetItem1Button);
            m_worksheetGroup.Items.Add(m_worksheetItem2Button);
            m_worksheetGroup.Items.Add(m_worksheetItem3Button);
            m_worksheetGroup.Items.Add(m_worksheetItem4Button);
            m_worksheetGroup.Items.Add(m_worksheetItem5Button);
            m_worksheetGroup.Items.Add(m_worksheetActionsMenu);
            m_worksheetGroup.Items.Add(m_toggleStatusViewerButton);
            m_worksheetGroup.Label = "Worksheet";
            m_worksheetGroup.Name = "m_worksheetGroup";
            //
            // m_worksheetItem1Button
            //
            m_worksheetItem1Button.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            m_worksheetItem1Button.Enabled = false;
            m_worksheetItem1Button.Image = Resources.worksheetaction_lg_ena;
            m_worksheetItem1Button.Label = "Worksheet Action 1";
            m_worksheetItem1Button.Name = "m_worksheetItem1Button";
            m_worksheetItem1Button.ShowImage = true;
            m_worksheetItem1Button.Visible = false;
            m_worksheetItem1Button.Click += InvokeWorksheetAction;
            //
            // m_worksheetItem2Button
            //
            m_worksheetItem2Button.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            m_worksheetItem2Button.Enabled = false;
            m_worksheetItem2Button.Image = Resources.worksheetaction_lg_ena;
            m_worksheetItem2Button.Label = "Worksheet Action 2";
            m_worksheetItem2Button.Name = "m_worksheetItem2Button";
            m_worksheetItem2Button.ShowImage = true;
            m_worksheetItem2Button.Visible = false;
            m_worksheetItem2Button.Click += InvokeWorksheetAction;
            //
            // m_worksheetItem3Button
            //
            m_worksheetItem3Button.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            m_worksheetItem3Button.Enabled = false;
            m_worksheetItem3Button.Image = Resources.worksheetaction_lg_ena;
            m_worksheetItem3Button.Label = "Worksheet Action 3";
            m_worksheetItem3Button.Name = "m_worksheetItem3Button";
            m_worksheetItem3Button.ShowImage = true;
            m_worksheetItem3Button.Visible = false;
            m_worksheetItem3Button.Click += InvokeWorksheetAction;
            //
            // m_worksheetItem4Button
            //
            m_worksheetItem4Button.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            m_worksheetItem4Button.Enabled = false;
            m_worksheetItem4Button.Image = Resources.worksheetaction_lg_ena;
            m_worksheetItem4Button.Label = "Worksheet Action 4";
            m_worksheetItem4Button.Name = "m_worksheetItem4Button";
            m_worksheetItem4Button.ShowImage = true;
            m_worksheetItem4Button.Visible = false;
            m_worksheetItem4Button.Click += InvokeWorksheetAction;
            //
            // m_worksheetItem5Button
            //
            m_worksheetItem5Button.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            m_worksheetItem5Button.Enabled = false;
            m_worksheetItem5Button.Image = Resources.worksheetaction_lg_ena;
            m_worksheetItem5Button.Label = "Worksheet Action 5";
            m_worksheetItem5Button.Name = "m_worksheetItem5Button";
            m_worksheetItem5Button.ShowImage = true;
            m_worksheetItem5Button.Visible = false;
            m_worksheetItem5Button.Click += InvokeWorksheetAction;
            //
            // m_worksheetActionsMenu
            //
            m_worksheetActionsMenu.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            m_worksheetActionsMenu.Dynamic = true;
            m_worksheetActionsMenu.Enabled = false;
            m_worksheetActionsMenu.Image = Resources.worksheetaction_lg_ena;
            m_worksheetActionsMenu.Label = "More";
            m_worksheetActionsMenu.Name = "m_worksheetActionsMenu";
            m_worksheetActionsMenu.ShowImage = true;
            m_worksheetActionsMenu.Visible = false;
            //
            // m_toggleStatusViewerButton
            //
            m_toggleStatusViewerButton.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
            m_toggleStatusViewerButton.Enabled = false;
            m_toggleStatusViewerButton.Image = Resources.businesslogic_lg;
            m_toggleStatusViewerButton.Label = "Status Viewer";
            m_toggleStatusViewerButton.Name = "m_toggleStatusViewerButton";
            m_toggleStatusViewerButton.ShowImage = true;
            m_toggleStatusViewerButton.Visible = false;
            m_toggleStatusViewerButton.Click += ToggleStatusViewer;
            //
            // m_officeAboutButton
            //
            m_officeAboutButton.Label = "About ADFdi";
            m_officeAboutButton.Name = "m_officeAboutButton";
            m_officeAboutButton.ShowImage = true;
            m_officeAboutButton.Click += DisplayOfficeMenuAboutBox;
            //
            // m_officeMenu
            //
            m_officeMenu.Items.Add(m_enableLoggingButton);
            m_officeMenu.Items.Add(m_diagnosticReportButton);
            m_officeMenu.Items.Add(m_officeAboutButton);
            m_officeMenu.Label = "ADF &Desktop Integration";
            m_officeMenu.Name = "m_officeMenu";
            m_officeMenu.ShowImage = true;
            //
            // m_enableLoggingButton
            //
            m_enableLoggingButton.Label = "Enable Logging";
            m_enableLoggingButton.Name = "m_enableLoggingButton";
            m_enableLoggingButton.ShowImage = true;
            m_enableLoggingButton.Click += HandleLoggingButtonClick;
            //
            // m_diagnosticReportButton
            //
            m_diagnosticReportButton.Label = "Save Diagnostic Report";
            m_diagnosticReportButton.Name = "m_diagnosticReportButton";
            m_diagnosticReportButton.ShowImage = true;
            m_diagnosticReportButton.Click += HandleDiagnosticReportButtonClick;
            //
            // AdfdiRibbon
            //
            Name = "AdfdiRibbon";
            OfficeMenu.Items.Add(m_officeMenu);
            RibbonType = "Microsoft.Excel.Workbook";
            Tabs.Add(m_adfdiDesignerTab);
            Tabs.Add(m_adfdiRuntimeTab);
            Close += HandleRibbonClose;
            Load += HandleRibbonLoad;
            m_adfdiDesignerTab.ResumeLayout(false);
            m_adfdiDesignerTab.PerformLayout();
            m_workbookDTGroup.ResumeLayout(false);
            m_workbookDTGroup.PerformLayout();
            m_componentGroup.ResumeLayout(false);
            m_componentGroup.PerformLayout();
            m_testGroup.ResumeLayout(false);
            m_testGroup.PerformLayout();
            m_logGroup.ResumeLayout(false);
            m_logGroup.PerformLayout();
            m_publishGroup.ResumeLayout(false);
            m_publishGroup.PerformLayout();
            m_adfdiRuntimeTab.ResumeLayout(false);
            m_adfdiRuntimeTab.PerformLayout();
            m_workbookRTGroup.ResumeLayout(false);
            m_workbookRTGroup.PerformLayout();
            m_worksheetGroup.ResumeLayout(false);
            m_worksheetGroup.PerformLayout();
        }
    }
}
