/*
 * The ribbon's control layout: the designer tab (workbook, components, test, logging and publish
 * groups) and the runtime tab (connection, clear data, worksheet actions and about groups), with
 * the click handlers wired to the controls AdfdiRibbon declares. Labels set here are replaced by
 * the localized texts on the first refresh.
 */
using Microsoft.Office.Core;
using Microsoft.Office.Tools.Ribbon;
using oracle.adf.client.windows.excel.client.Properties;

namespace oracle.adf.client.windows.excel.client
{
    internal partial class AdfdiRibbon
    {
        private RibbonTab m_adfdiDesignerTab;
        private RibbonTab m_adfdiRuntimeTab;

        private void InitializeComponent()
        {
            RibbonDialogLauncher workbookDialogLauncher = Factory.CreateRibbonDialogLauncher();
            RibbonDialogLauncher componentDialogLauncher = Factory.CreateRibbonDialogLauncher();
            m_adfdiDesignerTab = Factory.CreateRibbonTab();
            m_workbookDTGroup = Factory.CreateRibbonGroup();
            m_workbookPropsButton = Factory.CreateRibbonButton();
            m_worksheetPropsButton = Factory.CreateRibbonButton();
            m_dtAboutButton = Factory.CreateRibbonButton();
            m_componentGroup = Factory.CreateRibbonGroup();
            m_insertCompMenu = Factory.CreateRibbonMenu();
            m_adfInputTextButton = Factory.CreateRibbonButton();
            m_adfOutputTextButton = Factory.CreateRibbonButton();
            m_adfLabelButton = Factory.CreateRibbonButton();
            m_adfListofValuesButton = Factory.CreateRibbonButton();
            m_adfButtonButton = Factory.CreateRibbonButton();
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
            m_connectGroup = Factory.CreateRibbonGroup();
            m_loginButton = Factory.CreateRibbonButton();
            m_logoutButton = Factory.CreateRibbonButton();
            m_webAppButton = Factory.CreateRibbonButton();
            m_clearDataGroup = Factory.CreateRibbonGroup();
            m_clearAllDataButton = Factory.CreateRibbonButton();
            m_worksheetGroup = Factory.CreateRibbonGroup();
            m_worksheetItem1Button = Factory.CreateRibbonButton();
            m_worksheetItem2Button = Factory.CreateRibbonButton();
            m_worksheetItem3Button = Factory.CreateRibbonButton();
            m_worksheetItem4Button = Factory.CreateRibbonButton();
            m_worksheetItem5Button = Factory.CreateRibbonButton();
            m_worksheetActionsMenu = Factory.CreateRibbonMenu();
            m_runtimeAboutGroup = Factory.CreateRibbonGroup();
            m_rtAboutButton = Factory.CreateRibbonButton();
            m_adfdiDesignerTab.SuspendLayout();
            m_workbookDTGroup.SuspendLayout();
            m_componentGroup.SuspendLayout();
            m_testGroup.SuspendLayout();
            m_logGroup.SuspendLayout();
            m_publishGroup.SuspendLayout();
            m_adfdiRuntimeTab.SuspendLayout();
            m_connectGroup.SuspendLayout();
            m_clearDataGroup.SuspendLayout();
            m_worksheetGroup.SuspendLayout();
            m_runtimeAboutGroup.SuspendLayout();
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
            m_insertCompMenu.Items.Add(m_adfOutputTextButton);
            m_insertCompMenu.Items.Add(m_adfLabelButton);
            m_insertCompMenu.Items.Add(m_adfListofValuesButton);
            m_insertCompMenu.Items.Add(m_adfButtonButton);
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
            // m_adfButtonButton
            //
            m_adfButtonButton.Image = Resources.button;
            m_adfButtonButton.Label = "ADF Button";
            m_adfButtonButton.Name = "m_adfButtonButton";
            m_adfButtonButton.ShowImage = true;
            m_adfButtonButton.Tag = "Button";
            m_adfButtonButton.Click += InsertComponent;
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
            m_reloadJdevButton.Label = "Refresh Bindings";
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
            m_adfdiRuntimeTab.Groups.Add(m_connectGroup);
            m_adfdiRuntimeTab.Groups.Add(m_clearDataGroup);
            m_adfdiRuntimeTab.Groups.Add(m_worksheetGroup);
            m_adfdiRuntimeTab.Groups.Add(m_runtimeAboutGroup);
            m_adfdiRuntimeTab.Label = "Runtime";
            m_adfdiRuntimeTab.Name = "m_adfdiRuntimeTab";
            m_adfdiRuntimeTab.Visible = false;
            //
            // m_connectGroup
            //
            m_connectGroup.Items.Add(m_loginButton);
            m_connectGroup.Items.Add(m_logoutButton);
            m_connectGroup.Items.Add(m_webAppButton);
            m_connectGroup.Label = "Connection";
            m_connectGroup.Name = "m_connectGroup";
            m_connectGroup.Visible = false;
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
            // m_clearDataGroup
            //
            m_clearDataGroup.Items.Add(m_clearAllDataButton);
            m_clearDataGroup.Label = "Clear Data";
            m_clearDataGroup.Name = "m_clearDataGroup";
            m_clearDataGroup.Visible = false;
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
            // m_worksheetGroup
            //
            m_worksheetGroup.Items.Add(m_worksheetItem1Button);
            m_worksheetGroup.Items.Add(m_worksheetItem2Button);
            m_worksheetGroup.Items.Add(m_worksheetItem3Button);
            m_worksheetGroup.Items.Add(m_worksheetItem4Button);
            m_worksheetGroup.Items.Add(m_worksheetItem5Button);
            m_worksheetGroup.Items.Add(m_worksheetActionsMenu);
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
            // m_runtimeAboutGroup
            //
            m_runtimeAboutGroup.Items.Add(m_rtAboutButton);
            m_runtimeAboutGroup.Label = "About";
            m_runtimeAboutGroup.Name = "m_runtimeAboutGroup";
            m_runtimeAboutGroup.Visible = false;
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
            // AdfdiRibbon
            //
            Name = "AdfdiRibbon";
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
            m_connectGroup.ResumeLayout(false);
            m_connectGroup.PerformLayout();
            m_clearDataGroup.ResumeLayout(false);
            m_clearDataGroup.PerformLayout();
            m_worksheetGroup.ResumeLayout(false);
            m_worksheetGroup.PerformLayout();
            m_runtimeAboutGroup.ResumeLayout(false);
            m_runtimeAboutGroup.PerformLayout();
        }
    }
}
