using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.collections;
using oracle.adf.client.windows.common.internet.http;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.common_internal.util;
using oracle.adf.client.windows.excel.client.runtime;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.res;
using oracle.adf.client.windows.excel.common.workbook;
using oracle.adf.client.windows.excel.om.api;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using oracle.adf.client.windows.common_internal;

namespace oracle.adf.client.windows.excel.client
{
  /// <summary>
  /// This class handles management of AdfdiWorkbook objects.
  /// </summary>
  internal sealed class WorkbookManager
  {
    /// <summary>
    /// Factored initialization logic so that all initialization is in one place. 
    /// </summary>
    private WorkbookManager()
    {
      ExcelApplication.CreateInstance(Globals.ThisAddIn.Application, Globals.Factory, Globals.ThisAddIn.CustomTaskPanes);

      ClientInfo.Instance = new ExcelClientInfo();

      m_adfdiWorkbooks = new AdfdiWorkbookCollection();

      AlwaysOnLogger = new AdfdiAlwaysOnLogger();
      if (!"disabled".Equals(AppSettingsUtils.GetString("adfdi.logging.AlwaysOn", "enabled")))
      {
        AlwaysOnLogger.Enable();
      }
    }

    /// <summary>
    /// Gets the singleton for this class.
    /// </summary>
    internal static WorkbookManager Instance => s_instance;

    /// <summary>
    /// Determines and returns the AdfdiWorkbook for the ActiveWorkbook.
    /// If the active workbook is not being tracked, returns null. 
    /// </summary>
    /// <returns></returns>
    internal AdfdiWorkbook CurrentAdfdiWorkbook
    {
      get
      {
        ExcelWorkbook activeWorkbook = ExcelApplication.Instance.ActiveWorkbook;
        if (activeWorkbook == null)
          return null;

        return FindAdfdiWorkbook(activeWorkbook);
      }
    }

    /// <summary>
    /// Gets the automation proxy, created on first use.
    /// </summary>
    internal AdfdiAutomationProxy AutomationProxy
    {
      get { if (m_automationProxy == null) m_automationProxy = new AdfdiAutomationProxy(); return m_automationProxy; }
    }

    #region override support, typically test scenario specific

    /// <summary>
    /// Intended for use by Unit Tests - a way to programatically set the "Web App Root". 
    /// </summary>
    /// <remarks>
    /// Once set, this URI is passed to every newly registered workbook. 
    /// </remarks>
    internal Uri WebAppRootOverride { get; set; }

    /// <summary>
    /// Intended for use by Unit Tests - a way to programatically set the "AppHome". 
    /// </summary>
    /// <remarks>
    /// Once set, this value is passed to every newly registered workbook.
    /// </remarks>
    internal string AppHomeOverride { get; set; }
    #endregion

    #region internal API

    /// <summary>
    /// Workbook Manager Initialization, hooks up the events after doing some minimal initialization.
    /// </summary>
    internal void Startup()
    {
      Logger.CommonLogger.LogInfo("{0} version {1} loading", "Oracle ADF Desktop Integration Add-in for Excel", "5.2.5.29987");
      Logger.CommonLogger.LogInfo(LogHelper.GetProcessInfoForLogging());

      ProcessUIPrefs();
      
      CultureManager.InitializeCulture();

      AdfdiRibbon.ConfigureOfficeMenu();

      InstallerInfo.Instance.LogInstallationType();
      AddinConfiguration.LogConfiguration();

      HookAppScopeEvents();

      // Act as if we've received a WorkbookActivate event for the already open workbook
      // so we will handle it just like we would if it had been opened later under this same Excel instance.

      ExcelWorkbook activeWorkbook = ExcelApplication.Instance.ActiveWorkbook;
      if (activeWorkbook != null)
      {
        WorkbookType workbookType = new WorkbookType(activeWorkbook);
        HandleActivatedOrOpenedWorkbook(activeWorkbook, workbookType);
        WorkbookEventManager.Instance.RaiseWorkbookEvent(activeWorkbook, WorkbookEventType.WorkbookActivatedEvent);
        if (workbookType.Value == WorkbookTypeValue.Nonintegrated)
        {
          // release Excel COM objects created by HandleActivatedOrOpenedWorkbook
          ExcelApplication.Instance.ReleaseInteropObjects();
        }
      }

      ProcessLoggingPrefs();
      Logger.CommonLogger.LogVerbose("exit");
    }

    internal void Shutdown()
    {
      Logger.CommonLogger.LogVerbose("Shutting down.");

      UnhookAppScopeEvents();

      ParentWindow.ReleaseInstance();
      HttpsConnections.ReleaseInstance();

      Logger.CommonLogger.LogInfo("{0} shut down", "Oracle ADF Desktop Integration Add-in for Excel");
    }

    /// <summary>
    /// Enables a workbook for use with the add-in.
    /// Alters the workbook to have the minimally necessary content for integration with ADF.
    /// This action is not reversable.
    /// </summary>
    /// <param name="workbook">Excel workbook to enable for the add-in</param>
    /// <returns>true if successfully enabled, otherwise false</returns>
    internal bool EnableWorkbookForAdfdi(ExcelWorkbook workbook)
    {
      if (!CanBeEnabled(workbook))
        return false;

      string message = StringHelper.SafeFormat(ExcelCommonResources.EnablePlainWorkbookPrompt, "Oracle ADF Desktop Integration");
      string title = ExcelCommonResources.EnableWorkbookCaption;
      DialogResult confirmation = MsgUtils.Message(message, title, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
      if (confirmation != DialogResult.Yes)
        return false;

      ParameterSheet.InitializeNewWorkbook(workbook);

      AdfdiWorkbook adfdiWorkbook = RegisterWorkbook(workbook);
      adfdiWorkbook.Startup();

      return true;
    }

    /// <summary>
    /// Determines if a workbook can be successfully enabled with the add-in.
    /// </summary>
    /// <param name="workbook">the workbook in question</param>
    /// <returns>true if so, otherwise false</returns>
    private bool CanBeEnabled(ExcelWorkbook workbook)
    {
      if (workbook.Final)
      {
        Logger.CommonLogger.LogVerbose("ignoring attempt to enable workbook, marked as final: {0}", workbook);

        // Done to ensure a call back to the add-in ribbon for ribbon state update
        Globals.Ribbons.AdfdiRibbon.Refresh(RibbonState.NonIntegratedWorkbook);

        return false;
      }

      if (FindAdfdiWorkbook(workbook) != null)
      {
        Logger.CommonLogger.LogVerbose("ignoring attempt to enable workbook, already tracked: {0}", workbook);
        return false;
      }

      if (!workbook.HasExpectedFileType)
      {
        string message = StringHelper.SafeFormat(ExcelCommonResources.UnsupportedWorkbookFormat, "Oracle ADF Desktop Integration");
        MsgUtils.ReportError(ExcelCommonResources.EnableWorkbookCaption, message);
        return false;
      }

      return true;
    }
 
    internal RibbonState GetRibbonState()
    {
      ExcelWorkbook excelWorkbook = ExcelApplication.Instance.ActiveWorkbook;
      if (excelWorkbook == null)
      {
        return RibbonState.NoWorkbook;
      }

      AdfdiWorkbook adfdiWorkbook = FindAdfdiWorkbook(excelWorkbook);
      if (adfdiWorkbook != null)
      {
        return adfdiWorkbook.RibbonState;
      }

      if (IsIgnoredAlaiWorkbook(excelWorkbook))
      {
        return RibbonState.IgnoredWorkbook; 
      }

      if (Instance.IsIncompatibleWorkbook(excelWorkbook))
      {
        // If this workbook was found to be incompatible, don't show it as tracked 
        return RibbonState.IgnoredWorkbook; 
      }

      return RibbonState.NonIntegratedWorkbook;
    }

    /// <summary>
    /// Handles a fatal error (can't get a connection, the session is gone, etc.) by changing a tracked
    /// workbook to untracked.
    /// </summary>
    /// <remarks>This is typically used in response to an exception from a web service call due to
    /// a dead connection, failed login or missing credentials etc. </remarks>
    /// <param name="adfdiWorkbook">an AdfdiWorkbook</param>
    internal void ProcessFatalWorkbookError(AdfdiWorkbook adfdiWorkbook)
    {
      // no reason to try to call disconnect on the server when there is no connection or no login, so just untrack things.

      IgnoreWorkbook(adfdiWorkbook);
    }

    internal void ProcessWorkbookMarkedAsFinal(AdfdiWorkbook adfdiWorkbook)
    {
      Logger.CommonLogger.LogVerbose("entry: {0}", adfdiWorkbook.Workbook);
      IgnoreWorkbook(adfdiWorkbook);
      Logger.CommonLogger.LogVerbose("exit");
    }
    #endregion

    #region Private implementation

    private static AdfdiRibbon AdfdiRibbon
    {
      get { return Globals.Ribbons.AdfdiRibbon;  }
    }

    #region event handling

    private void HookAppScopeEvents()
    {
      ExcelApplication excelApplication = ExcelApplication.Instance;
      excelApplication.WorkbookActivated += HandleWorkbookActivated;
      excelApplication.WorkbookDeactivated += HandleWorkbookDeactivated;
      excelApplication.WorkbookOpened += HandleWorkbookOpened;
      excelApplication.WorkbookBeforeClose += HandleWorkbookBeforeClose;
    }
   
    private void UnhookAppScopeEvents()
    {
      ExcelApplication excelApplication = ExcelApplication.Instance;
      excelApplication.WorkbookActivated -= HandleWorkbookActivated;
      excelApplication.WorkbookDeactivated -= HandleWorkbookDeactivated;
      excelApplication.WorkbookOpened -= HandleWorkbookOpened;
      excelApplication.WorkbookBeforeClose -= HandleWorkbookBeforeClose;
    }

    private void HookWorkbookScopeEvents(AdfdiWorkbook adfdiWorkbook)
    {
      adfdiWorkbook.Workbook.VstoShutdownEvent += HandleWorkbookShutdown;
    }

    private void UnhookWorkbookScopeEvents(AdfdiWorkbook adfdiWorkbook)
    {
      adfdiWorkbook.Workbook.VstoShutdownEvent -= HandleWorkbookShutdown;
    }

    private AdfdiWorkbook FindAdfdiWorkbook(ExcelWorkbook workbook)
    {
      AdfdiWorkbook result;
      if (!m_adfdiWorkbooks.TryGetValue(workbook, out result))
      {
        return null;  // not tracked
      }

      return result;  // tracked
    }


    private void HandleWorkbookActivated(object sender, WorkbookEventArgs e)
    {
      ExcelWorkbook workbook = e.Workbook;
      LogEvent("WorkbookManager.WorkbookActivate", workbook);

      WorkbookType workbookType = new WorkbookType(workbook);

      if (!IgnoreWorkbookActivatedEvent(workbook))
      {
        HandleActivatedOrOpenedWorkbook(workbook, workbookType);

        if (m_workbookJustOpened)
        {
          DoDeferredWorkbookOpenTasks(workbook);
        }

        Logger.CommonLogger.LogVerbose("raising activate event for: {0}", workbook);
        WorkbookEventManager.Instance.RaiseWorkbookEvent(workbook, WorkbookEventType.WorkbookActivatedEvent);
      }

      if (workbookType.Value == WorkbookTypeValue.Nonintegrated)
      {
        // release Excel COM objects created by HandleActivatedOrOpenedWorkbook
        ExcelApplication.Instance.ReleaseInteropObjects();
      }
    }

    /// <summary>
    /// Responsible for doing the WorkbookOpened things deferred from the event handler, HandleWorkbookOpened.
    /// </summary>
    /// <remarks>The WorkbookOpened event is raised here, during the WorkbookActivated handling
    /// that follows the open.
    /// </remarks>
    /// <param name="workbook"></param>
    private void DoDeferredWorkbookOpenTasks(ExcelWorkbook workbook)
    {
      try
      {
        Logger.CommonLogger.LogVerbose("processing deferred WorkbookOpened tasks for: {0}", workbook);
        WorkbookEventManager.Instance.RaiseWorkbookEvent(workbook, WorkbookEventType.WorkbookOpenedEvent);
        Logger.CommonLogger.LogVerbose("exit");
      }
      finally
      {
        m_workbookJustOpened = false;
      }
    }

    private void HandleWorkbookDeactivated(object sender, WorkbookEventArgs e)
    {
      LogEvent("WorkbookManager.WorkbookDeactivate", e.Workbook);

      WorkbookEventManager.Instance.RaiseWorkbookEvent(e.Workbook, WorkbookEventType.WorkbookDeactivatedEvent);

      ExcelWorkbook[] excelWorkbooks = ExcelApplication.Instance.GetWorkbooks();
      if (excelWorkbooks.Length == 1)
      {
        ExcelWorkbook remainingWorkbook = excelWorkbooks[0];
        if (FindAdfdiWorkbook(remainingWorkbook) == null)
        {
          // This is a transition to NoWorkbook from a NonintegratedWorkbook
          AdfdiRibbon.Refresh(RibbonState.NoWorkbook);
        }
      }

      if (IsNonIntegratedWorkbook(e.Workbook))
      {
        // Needed to prevent a lock and possible crash exiting Excel
        ExcelApplication.Instance.ReleaseInteropObjects();
      }
    }

    private void HandleWorkbookOpened(object sender, WorkbookEventArgs e)
    {
      LogEvent("WorkbookManager.WorkbookOpen", e.Workbook);

      ReclaimAdfdiWorkbooks();

      m_workbookJustOpened = true;

      if (IsNonIntegratedWorkbook(e.Workbook))
      {
        // Needed to prevent a lock and possible crash exiting Excel
        // Only release Excel objects for nonintegrated workbooks. Integrated workbooks use the Ribbon UI so we need those objects.
        ExcelApplication.Instance.ReleaseInteropObjects();
        return;
      }

      // Purge the always-on log files when no workbooks are tracked.
      if (m_adfdiWorkbooks.Count == 0)
      {
        AlwaysOnLogger.PurgeLogFiles();
      }
    }

    private void HandleWorkbookBeforeClose(object sender, CancelWorkbookEventArgs e)
    {
      LogEvent("WorkbookManager.WorkbookBeforeClose", e.Workbook); 

      Logger.CommonLogger.LogVerbose("Cancel={0}", e.Cancel);

      WorkbookEventManager.Instance.RaiseWorkbookEvent(e.Workbook, WorkbookEventType.WorkbookBeforeCloseEvent);

      if (IsNonIntegratedWorkbook(e.Workbook))
      {
        // Needed to prevent a lock and possible crash exiting Excel
        ExcelApplication.Instance.ReleaseInteropObjects();
      }
    }

    /// <summary>
    /// De-registers a workbook when its VSTO Shutdown event is received.
    /// </summary>
    /// <param name="sender"></param>
    private void HandleWorkbookShutdown(object sender, WorkbookEventArgs e)
    {
      string eventName = "WorkbookManager.WorkbookShutdown";
      Logger.CommonLogger.LogVerbose("{0} called", eventName);

      AdfdiWorkbook adfdiWorkbook = UnregisterWorkbook(e.Workbook);

      // Close the connection only when the last runtime workbook goes away.
      bool closeConnection = (adfdiWorkbook.WorkbookMode == StartupMode.Create || adfdiWorkbook.WorkbookMode == StartupMode.ReadOnly) && !HaveAnyRTWorkbooks();

      //Handle Closing Connection and Shutdown
      adfdiWorkbook.Shutdown(closeConnection);

      // update the ribbon if no workbooks remain open
      ExcelWorkbook[] excelWorkbooks = ExcelApplication.Instance.GetWorkbooks();
      if (excelWorkbooks.Length == 0)
      {
        AdfdiRibbon.Refresh(RibbonState.NoWorkbook);
      }
    }

    #endregion event handling

    #region workbook open handling

    private void HandleActivatedOrOpenedWorkbook(ExcelWorkbook workbook, WorkbookType workbookType)
    {
      ResetParentWindow();

      AdfdiWorkbook adfdiWorkbook = FindAdfdiWorkbook(workbook);
      if (adfdiWorkbook != null)
      {
        ReOpenOrReActivateAdfdiWorkbook(adfdiWorkbook);
        return;
      }

      WorkbookTypeValue workbookTypeValue = workbookType.Value;
      if (workbookTypeValue == WorkbookTypeValue.Nonintegrated)
      {
        Logger.CommonLogger.LogInfo("Handling non-integrated workbook");
        CheckForAndIgnoreVbafeWorkbook(workbook);
        return;
      }

      if (workbookTypeValue == WorkbookTypeValue.Alaintegrated)
      {
        OpenOrActivateAlaiWorkbook(workbook, workbookType.StartupInfo);
        return;
      }

      // unhandled types, do nothing.  
      Logger.CommonLogger.LogVerbose("unexpected type: {0} in workbook: {1}", workbookTypeValue.ToString(), workbook.Name);
    }

    private static bool IsAdfdiEnabledWorkbook(ExcelWorkbook workbook)
    {
      return WorkbookStartupInfo.IsAdfdiEnabledWorkbook(workbook);
    }

    private AdfdiWorkbook RegisterWorkbook(ExcelWorkbook workbook)
    {
      AdfdiWorkbook adfdiWorkbook = new AdfdiWorkbook(workbook);
      m_adfdiWorkbooks.Add(workbook, adfdiWorkbook);

      adfdiWorkbook.WebAppRootOverride = WebAppRootOverride;
      adfdiWorkbook.AppHomeOverride = AppHomeOverride;

      HookWorkbookScopeEvents(adfdiWorkbook);
      return adfdiWorkbook;
    }

    private AdfdiWorkbook UnregisterWorkbook(ExcelWorkbook workbook)
    {
      AdfdiWorkbook adfdiWorkbook = FindAdfdiWorkbook(workbook);
      UnregisterWorkbook(adfdiWorkbook);
      return adfdiWorkbook;
    }

    private void UnregisterWorkbook(AdfdiWorkbook adfdiWorkbook)
    {
      ExcelWorkbook workbook = adfdiWorkbook.Workbook;
      if (workbook == null)
      {
        Logger.CommonLogger.LogVerbose("found null ExcelWorkbook when unregistering, no-op.");
        return;
      }

      UnhookWorkbookScopeEvents(adfdiWorkbook);
      m_adfdiWorkbooks.Remove(workbook);
    }

    private static void ProcessLoggingPrefs()
    {
      string consolePrefs = AppSettingsUtils.GetString("adfdi.logging.console.startup", "hide");
      if ("show".Equals(consolePrefs, StringComparison.OrdinalIgnoreCase))
        Logger.CommonLogger.ToggleConsole();
    }
    
    /// <summary>
    /// Initialize UI prefs based on configuration settings for headless mode
    /// </summary>
    private static void ProcessUIPrefs()
    {
      string headlessPref = AppSettingsUtils.GetString("adfdi.headless.mode", "disabled");
      ClientInfo.Instance.Headless.Enabled = "enabled".Equals(headlessPref, StringComparison.OrdinalIgnoreCase);
    }

    private bool HaveAnyRTWorkbooks()
    {
      foreach (AdfdiWorkbook adfdiWorkbook in m_adfdiWorkbooks.Values)
      {
        if (adfdiWorkbook.WorkbookMode == StartupMode.Create || adfdiWorkbook.WorkbookMode == StartupMode.ReadOnly)
        {
          Logger.CommonLogger.LogVerbose("FindRTWorkbooks - found one, total: {0}", m_adfdiWorkbooks.Count);
          return true;
        }
      }

      Logger.CommonLogger.LogVerbose("FindRTWorkbooks - did not find any, total: {0}", m_adfdiWorkbooks.Count);
      return false;
    }


    // Support method, write log entry for the event.

    private static void LogEvent(string eventName, ExcelWorkbook workbook)
    {
      try
      {
        if (Logger.CommonLogger.IsVerbose)
        {
          // Set the name of the workbook, or null.
          string workbookName = workbook != null ? workbook.Name : "null workbook";
          Logger.CommonLogger.LogVerbose("{0} called for: {1}", eventName, workbookName);
        }
      }
      catch (Exception e)
      {
        MsgUtils.ReportError(eventName, e);
      }
    }

    private bool IsIncompatibleWorkbook(ExcelWorkbook workbook)
    {
      // Lazy init to save a few bytes of mem in the usual case of not needing it.
      return m_incompatibleWorkbooks != null && m_incompatibleWorkbooks.Contains(workbook);
    }

    private bool CheckCompatibleWithEdition(ExcelWorkbook workbook, WorkbookStartupInfo wsi)
    {
      if (AddinConfiguration.DesignToolsEnabled)
      {
        return true;
      }

      if (wsi.Mode == StartupMode.Create)
      {
        // the only mode allowed without the design tools
        return true;
      }

      MsgUtils.ReportError(ExcelCommonErrors.ErrorWorkbookIsIncompatible.GetMessage(workbook.Name, "Oracle ADF Desktop Integration"));
      TrackIncompatibleWorkbook(workbook);
      return false;
    }

    private void TrackIncompatibleWorkbook(ExcelWorkbook workbook)
    {
      if (m_incompatibleWorkbooks == null)
        m_incompatibleWorkbooks = new WorkbookCollection();

      m_incompatibleWorkbooks.Add(workbook);
    }

    private bool IsIgnoredAlaiWorkbook(ExcelWorkbook workbook)
    {
      // Lazy init to save a few bytes of mem in the usual case of not needing it.
      return m_ignoredAlaiWorkbooks != null && m_ignoredAlaiWorkbooks.Contains(workbook);
    }

    private void IgnoreAlaiWorkbook(ExcelWorkbook workbook)
    {
      if (m_ignoredAlaiWorkbooks == null)
      {
        m_ignoredAlaiWorkbooks = new WorkbookCollection();
      }
      else if (!EnsureNoMultipleIgnore(m_ignoredAlaiWorkbooks, workbook))
      {
        return;
      }

      m_ignoredAlaiWorkbooks.Add(workbook);
    }

    private static bool EnsureNoMultipleIgnore(WorkbookCollection workbooks, ExcelWorkbook workbook)
    {
      if (workbooks.Contains(workbook))
      {
        Logger.CommonLogger.LogVerbose("Cannot ignore a workbook twice");
        return false;
      }

      return true;
    }

    private void ReclaimAdfdiWorkbooks()
    {
      foreach (AdfdiWorkbook adfdiWorkbook in m_adfdiWorkbooks.GetReclaimableItems().Values)
      {
        Logger.CommonLogger.LogVerbose("reclaiming orphaned AdfdiWorkbook");
        UnregisterWorkbook(adfdiWorkbook);
        adfdiWorkbook.CleanupOrphan();
      }
    }

    private static void ReOpenOrReActivateAdfdiWorkbook(AdfdiWorkbook adfdiWorkbook)
    {
      if (!adfdiWorkbook.IsStarted)
      {
        adfdiWorkbook.Startup();
      }
    }

    /// <summary>
    /// Opens the ALAI tracked workbook, or re-activates it if already open.
    /// </summary>
    /// <param name="workbook"></param>
    private void OpenOrActivateAlaiWorkbook(ExcelWorkbook workbook, WorkbookStartupInfo startupInfo)
    {
      if (IsIgnoredAlaiWorkbook(workbook))
      {
        return;
      }

      if (CheckForReadOnlyWorkbook(workbook)  // qualifies as unusable for read-only, so use/track it
        || CheckIsMarkedFinal(workbook)       // qualifies as unusable because its final, so use/track it
        || IsIncompatibleWorkbook(workbook)
        || !CheckCompatibleWithEdition(workbook, startupInfo))
      {
        return;
      }

      AdfdiWorkbook adfdiWorkbook = RegisterWorkbook(workbook);
      adfdiWorkbook.Startup();
    }

    private bool CheckIsMarkedFinal(ExcelWorkbook workbook)
    {
      if (workbook.Final)
      {
        Logger.CommonLogger.LogVerbose("ignoring attempt to open or activate workbook, marked as final: {0}", workbook);
        IgnoreAlaiWorkbook(workbook);  // track it, so we avoid a startup/shutdown loop
        return true;
      }

      return false;
    }

    void CheckForAndIgnoreVbafeWorkbook(ExcelWorkbook workbook)
    {
      try
      {
        if (IsIgnoredAlaiWorkbook(workbook) || (m_workbooksCheckedForVbafe?.Contains(workbook) ?? false))
          return;

        if (VbafeAddinHelper.IsWorkbookEnabledForVbafe(workbook))
        {
          Logger.CommonLogger.LogInfo("Found that workbook: {0} is enabled for the Oracle Visual Builder Add-in, disabling interactions with it.", workbook);
          IgnoreAlaiWorkbook(workbook);
          if (ClientInfo.Instance.Headless.Enabled)
          {
            ClientInfo.Instance.Headless.Properties.Set("WorkbookManager.IgnoredVbafeWorkbook", workbook.Name);
          }
          VbafeAddinHelper.CheckIsVbafeAddinInstalled(workbook.Name);
        }
        else
        {
          m_workbooksCheckedForVbafe = m_workbooksCheckedForVbafe ?? new WorkbookCollection(); 
          Logger.CommonLogger.LogVerbose("tracking non-integrated workbook: {0}, not VBAFE enabled", workbook);
          m_workbooksCheckedForVbafe.Add(workbook);
        }
      }
      catch (Exception e)
      {
        Logger.CommonLogger.LogVerbose(e, "encountered an exception testing for VBAFE workbook or addin");
      }
    }

    /// <summary>
    /// Marks a tracked workbook untracked, performs an orphaned shutdown of critical objects if necessary.
    /// </summary>
    /// <param name="adfdiWorkbook">the AdfdiWorkbook associated with the Excel in question, in some unhealthy state requiring it be ignored</param>
    private void IgnoreWorkbook(AdfdiWorkbook adfdiWorkbook)
    {
      UnregisterWorkbook(adfdiWorkbook);
      IgnoreAlaiWorkbook(adfdiWorkbook.Workbook);  // so that primary Excel INTEROP object is no longer tracked
      adfdiWorkbook.CleanupOrphan();
      AdfdiRibbon.Refresh(RibbonState.IgnoredWorkbook);
    }
    #endregion

    #region dynamic app HOME and excel version updates 

    private static void ResetParentWindow()
    {
      double excelVersion = 0.0;
      ExcelApplication excelApplication = ExcelApplication.Instance;
      string excelVersionNumberAsString = excelApplication.Version;

      if (double.TryParse(excelVersionNumberAsString, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out excelVersion))
      {
        // Excel Version 15.0.0 = 2013, 16.0.0 = 2016.
        if (excelVersion >= 15)
        {
          Logger.CommonLogger.LogVerbose("Resetting parent window, Excel version: {0}", excelVersionNumberAsString);
          excelApplication.ResetParentWindow();
        }
        else
        {
          Logger.CommonLogger.LogVerbose("Not resetting parent window, Excel version: {0}", excelVersionNumberAsString);
        }
      }
      else
      {
        Logger.CommonLogger.LogVerbose("Not resetting parent window, unable to parse Excel version: {0}", excelVersionNumberAsString);
      }
    }

    #endregion

    #region Support methods for unsupported features


    /// <summary>
    /// Determines if the given workbook is a non-integrated workbook.
    /// </summary>
    /// <param name="workbook">a workbook</param>
    /// <returns></returns>

    private static bool IsNonIntegratedWorkbook(ExcelWorkbook workbook)
    {
      WorkbookType workbookType = new WorkbookType(workbook);
      return workbookType.Value == WorkbookTypeValue.Nonintegrated;
    }

    /// <summary>
    /// Determines if the event is to be ignored. 
    /// The event handling logic should ignore the event when true.
    /// The event handling logic should process the event when false.
    /// </summary>
    /// <param name="activatedWorkbook"></param>
    /// <returns> true when the activated workbook is not the active workbook</returns>
    private static bool IgnoreWorkbookActivatedEvent(ExcelWorkbook activatedWorkbook)
    {
      ExcelWorkbook activeWorkbook = ExcelApplication.Instance.ActiveWorkbook;
      bool equal = activatedWorkbook.Equals(activeWorkbook);

      if (!equal && Logger.CommonLogger.IsVerbose)
      {
        // Set the name of the active workbook, or null.
        string activeWorkbookName = activeWorkbook != null ? activeWorkbook.Name : "null workbook";

        Logger.CommonLogger.LogVerbose("activated workbook {0} != active workbook {1}, ignoring WorkbookActivated event", activatedWorkbook.Name, activeWorkbookName);
      }

      return !equal;
    }

    private bool CheckForReadOnlyWorkbook(ExcelWorkbook workbook)
    {
      try
      {
        if (workbook.ReadOnly)
        {
          Logger.CommonLogger.LogInfo("Ignoring read-only workbook: {0}", workbook);
          IgnoreReadOnlyWorkbook(workbook);
          return true;
        }
        return false;
      }
      catch (Exception e)
      {
        // If this exception happens, the safe thing to do is return true and ignore the workbook.
        Logger.CommonLogger.LogWarning(e, "Exception attempting to determine if the workbook is read-only, ignoring the workbook: {0}", workbook);
        IgnoreReadOnlyWorkbook(workbook);
        return true;
      }
    }

    private void IgnoreReadOnlyWorkbook(ExcelWorkbook workbook)
    {
      IgnoreAlaiWorkbook(workbook);
      MsgUtils.ReportWarning(StringHelper.SafeFormat(ExcelCommonErrors.ReadOnlyWorkbookCannotBeUsed.GetMessage("Oracle ADF Desktop Integration")));
      if (ClientInfo.Instance.Headless.Enabled)
      {
        ClientInfo.Instance.Headless.Properties.Set("WorkbookManager.IgnoredReadOnlyWorkbook", workbook.Name);
      }
    }
    #endregion

    #endregion

    #region Private data

    /// <summary>
    /// Singleton instance of WorkbookManager
    /// </summary>
    private static readonly WorkbookManager s_instance = new WorkbookManager();

    private AdfdiWorkbookCollection m_adfdiWorkbooks;

    /// <summary>
    /// Used to track a just-opened workbook so that we can 
    /// finish deferred opening tasks when we get a corresponding Workbook Activate event. 
    /// </summary>
    private bool m_workbookJustOpened;

    private AdfdiAutomationProxy m_automationProxy;

    /// <summary>
    /// Lazily initialized to track workbooks found incompatible with the installed edition.
    /// </summary>
    private WorkbookCollection m_incompatibleWorkbooks;

    /// <summary>
    /// Lazily initialized to track workbooks when they are seen and ignored, to remove them from being eligible for custom ribbon/UI.
    /// </summary>
    private WorkbookCollection m_ignoredAlaiWorkbooks;

    /// <summary>
    /// Lazily initialized to track non-integrated workbooks already checked for VBAFE, to prevent unnecessary rechecking.
    /// </summary>
    private WorkbookCollection m_workbooksCheckedForVbafe;

    private AdfdiAlwaysOnLogger AlwaysOnLogger { get; set; }
    #endregion

  }
}
