/*
 * Keeps one process-wide registry that maps each open Excel workbook to an AdfdiWorkbook. The
 * registry is driven by application-level activate, deactivate, open and before-close events and
 * by each tracked workbook's VSTO shutdown event. Startup must run first: it applies UI and
 * logging preferences, checks editions, hooks the events and handles the workbook already active.
 * On activation or open, a workbook is classified by WorkbookType: NonIntegrated clears the
 * current workbook, DLS workbooks go through WorkbookConverter, and ALAI workbooks must pass
 * edition and release checks before being registered and started. Rejected workbooks are
 * remembered in ignored or incompatible sets, so later activations skip them and GetRibbonState
 * reports IgnoredWorkbook.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Excel = Microsoft.Office.Interop.Excel;
using System.Windows.Forms;

namespace oracle.adf.client.windows.excel.client
{
  /// <summary>
  /// The only instance is created by the Instance getter, so the constructor's binding of
  /// ExcelApplication to the add-in's interop application and VSTO factory runs before any instance
  /// member here uses ExcelApplication.Instance.
  /// </summary>
  internal sealed class WorkbookManager
  {
    /// <summary>
    /// Guards only the first creation of s_instance; later reads of Instance never take the lock.
    /// </summary>
    static readonly object s_lock = new object();

    /// <summary>
    /// Group, section and key of the configuration item holding a culture name, which
    /// InitializeLocale reads only when the environment variable below gives no valid culture.
    /// </summary>
    private const string WorkbookConfigGroup = "oracle.adf.client.windows.excel.client";
    private const string WorkbookConfigSection = "thisworkbook";
    private const string WorkbookConfigKeyCulture = "Culture";

    /// <summary>
    /// Environment variable checked before the configuration item; a valid culture name here wins
    /// and the configuration item is not read.
    /// </summary>
    private const string WorkbookCultureEnvVar = "adfdi-excel-culture";

    /// <summary>
    /// Volatile, so a thread that sees a non-null value outside the lock in Instance also sees the
    /// constructed object.
    /// </summary>
    static volatile WorkbookManager s_instance;

    /// <summary>
    /// Keyed by ExcelWorkbook; entries are added only by RegisterWorkbook and removed only by
    /// UnregisterWorkbook.
    /// </summary>
    AdfdiWorkbookCollection m_adfdiWorkbooks;
    /// <summary>
    /// Null whenever the active workbook is not handled by an AdfdiWorkbook, for example after
    /// HandleNonIntegratedWorkbookActivation.
    /// </summary>
    AdfdiWorkbook m_currentAdfdiWorkbook;
    AdfdiAutomationProxy m_automationProxy;
    oracle.adf.client.windows.excel.om.api.OfficeTaskPaneCollection m_taskPanes;

    /// <summary>
    /// Each of these three private sets stays null until its first entry and is never pruned here,
    /// so a rejected workbook stays rejected for every later activation during this session.
    /// </summary>
    oracle.adf.client.windows.excel.common.workbook.WorkbookCollection m_incompatibleWorkbooks;
    oracle.adf.client.windows.excel.common.workbook.WorkbookCollection m_ignoredDLSWorkbooks;
    oracle.adf.client.windows.excel.common.workbook.WorkbookCollection m_ignoredAlaiWorkbooks;

    /// <summary>
    /// Constructor
    /// </summary>
    private WorkbookManager()
    {
      // ExcelApplication must be bound to the interop application before the next line reads
      // ExcelApplication.Instance.
      oracle.adf.client.windows.excel.om.api.ExcelApplication.SetInteropApplication(Globals.ThisAddIn.Application);
      oracle.adf.client.windows.excel.om.api.ExcelApplication.Instance.SetVstoFactory(Globals.Factory);
      // Installed before any workbook is registered, so every AdfdiWorkbook created later runs
      // with this client info in place.
      oracle.adf.client.windows.common.ClientInfo.Instance = new oracle.adf.client.windows.excel.common.ExcelClientInfo();

      m_adfdiWorkbooks = new AdfdiWorkbookCollection();
    }

    /// <summary>
    /// Singleton access
    /// </summary>
    internal static WorkbookManager Instance
    {
      get
      {
        // Double-checked locking: the common path, once created, returns without locking.
        if (s_instance == null)
        {
          lock (s_lock)
          {
            // Checked again inside the lock because another thread may have created the instance
            // between the first check and acquiring the lock.
            if (s_instance == null)
            {
              s_instance = new WorkbookManager();
            }
          }
        }
        return s_instance;
      }
    }


    internal AdfdiWorkbook CurrentAdfdiWorkbook
    {
      get { return m_currentAdfdiWorkbook; }
      private set { m_currentAdfdiWorkbook = value; }
    }

    internal AdfdiAutomationProxy AutomationProxy
    {
      get
      {
        // Created on first access and reused afterwards; HandleWorkbookOpened reaches it through
        // this property to raise WorkbookReady.
        if (m_automationProxy == null)
          m_automationProxy = new AdfdiAutomationProxy();
        return m_automationProxy;
      }
    }

    internal oracle.adf.client.windows.excel.om.api.OfficeTaskPaneCollection TaskPanes
    {
      get
      {
        // Wraps the add-in's CustomTaskPanes on first access; later calls return the same wrapper.
        if (m_taskPanes == null)
          m_taskPanes = new oracle.adf.client.windows.excel.om.api.OfficeTaskPaneCollection(Globals.ThisAddIn.CustomTaskPanes);
        return m_taskPanes;
      }
    }

    private AdfdiRibbon AdfdiRibbon
    {
      get
      {
        // Looked up through Globals.Ribbons on every call rather than being cached in a field.
        return Globals.Ribbons.AdfdiRibbon;
      }
    }






    //************************************************************************
    // core functionality
    //************************************************************************

    /// <summary>
    /// Startup processing for the Adfdi WorkbookManager.
    /// </summary>
    internal void Startup()
    {
      oracle.adf.client.windows.common.logging.Logger.CommonLogger.LogVerbose("Starting up. Edition: " + oracle.adf.client.windows.excel.common.AddinConfiguration.Edition.ToString(), new object[] { });

      // UI preferences and locale are applied before any workbook is handled, and dialogs start in
      // NonIntegrated mode because no workbook has been classified yet.
      oracle.adf.client.windows.common.ui.MsgUtils.ProcessUIPrefs();
      InitializeLocale();
      oracle.adf.client.windows.excel.common.util.DialogUtils.UpdateCulture(oracle.adf.client.windows.excel.common.workbook.StartupMode.None);

      // With the Runtime edition and more than one edition installed, an error is reported, the
      // ribbon is disabled and Startup returns early. No events are hooked, no workbook is tracked
      // and logging preferences are never applied.
      if (oracle.adf.client.windows.excel.common.AddinConfiguration.Edition == oracle.adf.client.windows.excel.common.AddinEdition.Runtime
        && oracle.adf.client.windows.excel.common.AddinConfiguration.AreMultipleEditionsInstalled())
      {
        String entireAdfdiAddIn = "Oracle ADF Desktop Integration Runtime Add-in for Excel";
        oracle.adf.client.windows.common.ui.MsgUtils.ReportError(
          oracle.adf.client.windows.excel.common.res.ExcelCommonErrors.ErrorMultipleEditionsInstalled.GetMessage(entireAdfdiAddIn));

        AdfdiRibbon.Disable();
        return;
      }
      else
      {
        // Events are hooked before the active workbook is handled. The workbook already active
        // when Startup runs is processed directly through ActivateWorkbook, which classifies it
        // and raises Activate just like an activation event would.
        HookAppScopeEvents();

        oracle.adf.client.windows.excel.om.api.ExcelWorkbook activeWorkbook = oracle.adf.client.windows.excel.om.api.ExcelApplication.Instance.ActiveWorkbook;
        if (activeWorkbook != null)
        {
          ActivateWorkbook(activeWorkbook);
        }
      }

      // Applied only on the normal path, after the active workbook has been handled.
      ProcessLoggingPrefs();

      oracle.adf.client.windows.common.logging.Logger.CommonLogger.LogVerbose("Startup complete.", new object[] { });
    }

    /// <summary>
    /// Shutdown processing for the Adfdi Excel Addin.
    /// </summary>
    internal void Shutdown()
    {
      oracle.adf.client.windows.common.logging.Logger.CommonLogger.LogVerbose("Shutting down.", new object[] { });

      // Runs even when Startup returned early without hooking anything.
      UnhookAppScopeEvents();

      // Releases the shared parent-window and HTTPS connection singletons after the workbook
      // events are detached.
      oracle.adf.client.windows.common.ui.ParentWindow.ReleaseInstance();
      oracle.adf.client.windows.common.internet.http.HttpsConnections.ReleaseInstance();

      oracle.adf.client.windows.common.logging.Logger.CommonLogger.LogVerbose("Shutdown complete.", new object[] { });
    }

    /// <summary>
    /// Converts and starts a DLS workbook, returning false when it is already tracked or when
    /// WorkbookConverter.EnableWorkbook returns null. On success, the workbook returned by the
    /// converter is registered, made current and started. OpenOrActivateDlsWorkbook ignores the
    /// workbook whenever this returns false.
    /// </summary>
    internal bool EnableWorkbookForAdfdi(oracle.adf.client.windows.excel.om.api.ExcelWorkbook workbook)
    {
      AdfdiWorkbook daw = FindAdfdiWorkbook(workbook);
      if (daw != null)
      {
        oracle.adf.client.windows.common.logging.Logger.CommonLogger.LogVerbose(
          "ignoring attempt to enable workbook, already tracked: {0}", new object[] { workbook });
        return false;
      }

      workbook = oracle.adf.client.windows.excel.common.workbook.WorkbookConverter.EnableWorkbook(workbook);
      if (workbook == null)
      {
        return false;
      }

      // Registration uses the workbook returned by the converter, while the duplicate check above
      // used the workbook passed in.
      daw = RegisterWorkbook(workbook);
      CurrentAdfdiWorkbook = daw;
      daw.Startup();

      return true;
    }

    /// <summary>
    /// Answer the RibbonState for the current workbook.
    /// </summary>
    internal RibbonState GetRibbonState()
    {
      // Precedence: no active workbook gives NoWorkbook, a tracked one reports its own state, an
      // ignored or incompatible one gives IgnoredWorkbook, and anything else is treated as
      // NonIntegratedWorkbook.
      oracle.adf.client.windows.excel.om.api.ExcelWorkbook workbook = oracle.adf.client.windows.excel.om.api.ExcelApplication.Instance.ActiveWorkbook;
      if (workbook == null) // maybe e.g. just added an addin?
      {
        return RibbonState.NoWorkbook;
      }

      // ask every workbook because a new ALA workbook will be REd (i.e. no AdfdiWorkbook until saved
      // as a .xlt or later by the user.
      AdfdiWorkbook daw = FindAdfdiWorkbook(workbook);
      if (daw != null)
      {
        return daw.RibbonState;
      }

      // Checked only after the registry lookup, so a tracked workbook always reports its own
      // AdfdiWorkbook state.
      if (IsIgnoredDLSWorkbook(workbook) || IsIgnoredAlaiWorkbook(workbook))
      {
        return RibbonState.IgnoredWorkbook; // i.e. "hands off"
      }

      if (Instance.IsIncompatibleWorkbook(workbook))      
      {
        return RibbonState.IgnoredWorkbook; // i.e. "hands off"
      }

      return RibbonState.NonIntegratedWorkbook; // presume new workbook
    }

    /// <summary>
    /// Handle the fatal error of the AdfdiWorkbook for an ALA workbook.
    /// </summary>
    internal void ProcessFatalWorkbookError(AdfdiWorkbook adfdiWorkbook)
    {
      // The workbook is unregistered first, and then added to the ALAI ignore set, so its next
      // activation is rejected by OpenOrActivateAlaiWorkbook instead of being registered again.
      // The current workbook is then cleared before the orphan is cleaned up and the ribbon is
      // refreshed.
      UnregisterWorkbook(adfdiWorkbook);
      IgnoreAlaiWorkbook(adfdiWorkbook.Workbook);
      HandleNonIntegratedWorkbookActivation();

      adfdiWorkbook.CleanupOrphan(); // clean up the orphan, notify automation host.

      AdfdiRibbon.Refresh(RibbonState.IgnoredWorkbook);
    }


    //************************************************************************
    // workbook event handling
    //************************************************************************

    /// <summary>
    /// App->Workbook event handling.
    /// </summary>
    private void HookAppScopeEvents()
    {
      oracle.adf.client.windows.excel.om.api.ExcelApplication app = oracle.adf.client.windows.excel.om.api.ExcelApplication.Instance;

      app.WorkbookActivated += new EventHandler<oracle.adf.client.windows.excel.om.api.WorkbookEventArgs>(
        HandleWorkbookActivated);

      app.WorkbookDeactivated += new EventHandler<oracle.adf.client.windows.excel.om.api.WorkbookEventArgs>(
        HandleWorkbookDeactivated);

      app.WorkbookOpened += new EventHandler<oracle.adf.client.windows.excel.om.api.WorkbookEventArgs>(
        HandleWorkbookOpened);

      app.WorkbookBeforeClose += new EventHandler<oracle.adf.client.windows.excel.om.api.CancelWorkbookEventArgs>(
        HandleWorkbookBeforeClose);
    }

    /// <summary>
    /// UnHook App->Workbook event handling.
    /// </summary>
    private void UnhookAppScopeEvents()
    {
      oracle.adf.client.windows.excel.om.api.ExcelApplication app = oracle.adf.client.windows.excel.om.api.ExcelApplication.Instance;

      app.WorkbookActivated -= new EventHandler<oracle.adf.client.windows.excel.om.api.WorkbookEventArgs>(
        HandleWorkbookActivated);

      app.WorkbookDeactivated -= new EventHandler<oracle.adf.client.windows.excel.om.api.WorkbookEventArgs>(
        HandleWorkbookDeactivated);

      app.WorkbookOpened -= new EventHandler<oracle.adf.client.windows.excel.om.api.WorkbookEventArgs>(
        HandleWorkbookOpened);

      app.WorkbookBeforeClose -= new EventHandler<oracle.adf.client.windows.excel.om.api.CancelWorkbookEventArgs>(
        HandleWorkbookBeforeClose);
    }

    private void HookWorkbookScopeEvents(AdfdiWorkbook adfdiWorkbook)
    {
      // Only registered workbooks get this handler, and HandleWorkbookShutdown is the path that
      // removes them from the registry on shutdown.
      adfdiWorkbook.Workbook.VstoShutdownEvent += new EventHandler<oracle.adf.client.windows.excel.om.api.WorkbookEventArgs>(HandleWorkbookShutdown);
    }

    private void UnhookWorkbookScopeEvents(AdfdiWorkbook adfdiWorkbook)
    {
      adfdiWorkbook.Workbook.VstoShutdownEvent -= new EventHandler<oracle.adf.client.windows.excel.om.api.WorkbookEventArgs>(HandleWorkbookShutdown);
    }


    /// <summary>
    /// Given an (Adf) workbook, find the corresponding (Adfdi) workbook.
    /// </summary>
    private AdfdiWorkbook FindAdfdiWorkbook(oracle.adf.client.windows.excel.om.api.ExcelWorkbook workbook)
    {
      AdfdiWorkbook daw;
      // Returns null for any workbook not in the registry, including ignored and incompatible
      // ones.
      if (!m_adfdiWorkbooks.TryGetValue(workbook, out daw))
      {
        return null;
      }
      return daw;
    }

    /// <summary>
    /// App->Workbook event handling.
    /// </summary>
    private void HandleWorkbookActivated(object sender, oracle.adf.client.windows.excel.om.api.WorkbookEventArgs e)
    {
      LogEvent("WorkbookManager.WorkbookActivate", e.Workbook);
      ActivateWorkbook(e.Workbook);
    }

    private void ActivateWorkbook(oracle.adf.client.windows.excel.om.api.ExcelWorkbook workbook)
    {
      // Classification, registration and startup finish before Activate is raised, so listeners
      // run after the registry and current workbook have been updated.
      HandleActivatedOrOpenedWorkbook(workbook);
      oracle.adf.client.windows.excel.common.workbook.WorkbookEventManager.Instance.RaiseWorkbookEvent(
        workbook,
        oracle.adf.client.windows.excel.common.workbook.WorkbookEventType.Activate
        );
    }

    /// <summary>
    /// App->Workbook event handling.
    /// </summary>
    private void HandleWorkbookDeactivated(object sender, oracle.adf.client.windows.excel.om.api.WorkbookEventArgs e)
    {
      LogEvent("WorkbookManager.WorkbookDeactivate", e.Workbook);
      // Deactivate is raised before memory is compacted and before the remaining workbooks are
      // inspected.
      oracle.adf.client.windows.excel.common.workbook.WorkbookEventManager.Instance.RaiseWorkbookEvent(
        e.Workbook,
        oracle.adf.client.windows.excel.common.workbook.WorkbookEventType.Deactivate
        );

      // see if deactivating because of Automation (runtime) workbook close
      oracle.adf.client.windows.excel.om.api.ExcelApplication.Instance.CompactMemory(forceGC:true); // bug 9142364 - cleanup as much memory as possible after deactivation
      oracle.adf.client.windows.excel.om.api.ExcelWorkbook[] workbooks = oracle.adf.client.windows.excel.om.api.ExcelApplication.Instance.GetWorkbooks();
      // When exactly one workbook remains open and it is not tracked, the ribbon is reset to
      // NoWorkbook. With two or more open workbooks, or a tracked survivor, the ribbon is left
      // alone.
      if (workbooks != null && workbooks.Length == 1)
      {
        oracle.adf.client.windows.excel.om.api.ExcelWorkbook workbook = workbooks[0];
        AdfdiWorkbook daw = FindAdfdiWorkbook(workbook);
        if (daw == null)
        {
          // could fire only for ALA
          AdfdiRibbon.Refresh(RibbonState.NoWorkbook);
        }
      }
    }


    /// <summary>
    /// App->Workbook event handling.
    /// </summary>
    private void HandleWorkbookOpened(object sender, oracle.adf.client.windows.excel.om.api.WorkbookEventArgs e)
    {
      LogEvent("WorkbookManager.WorkbookOpen", e.Workbook);
      // Orphaned AdfdiWorkbook entries reported by GetReclaimableItems are removed before the new
      // workbook is classified and possibly registered.
      ReclaimAdfdiWorkbooks();

      HandleActivatedOrOpenedWorkbook(e.Workbook);
      oracle.adf.client.windows.excel.common.workbook.WorkbookEventManager.Instance.RaiseWorkbookEvent(
        e.Workbook,
        oracle.adf.client.windows.excel.common.workbook.WorkbookEventType.Open
        );

      // The automation host is notified last, after the workbook has been classified and the Open
      // listeners have run.
      AutomationProxy.RaiseWorkbookReady();
    }

    private void HandleWorkbookBeforeClose(object sender, oracle.adf.client.windows.excel.om.api.CancelWorkbookEventArgs e)
    {
      string source = "WorkbookManager.WorkbookBeforeClose";
      LogEvent(source, e.Workbook);
      // Cancel is only logged; nothing in this handler sets it, so closing is never vetoed here.
      oracle.adf.client.windows.common.logging.Logger.CommonLogger.LogVerbose("Cancel={0}", new object[] { e.Cancel });

      oracle.adf.client.windows.excel.common.workbook.WorkbookEventManager.Instance.RaiseWorkbookEvent(
        e.Workbook,
        oracle.adf.client.windows.excel.common.workbook.WorkbookEventType.BeforeClose
        );
    }


    /// <summary>
    /// Helper method to read incoming event.
    /// </summary>
    private void HandleWorkbookShutdown(object sender, oracle.adf.client.windows.excel.om.api.WorkbookEventArgs e)
    {
      string source = "WorkbookManager.WorkbookShutdown";
      oracle.adf.client.windows.common.logging.Logger.CommonLogger.LogVerbose("{0} called", new object[] { source });

      // The entry is removed from the registry before HaveAnyRTWorkbooks runs, so the closing
      // workbook is not counted. For example, with two RunTime workbooks open, the first shutdown
      // gets isRuntimeShutdown false and the second gets true.
      AdfdiWorkbook daw = UnregisterWorkbook(e.Workbook);

      bool isRuntimeShutdown = ((daw.WorkbookMode == oracle.adf.client.windows.excel.common.workbook.StartupMode.Runtime) ||
          (daw.WorkbookMode == oracle.adf.client.windows.excel.common.workbook.StartupMode.Test)) && (!HaveAnyRTWorkbooks());
      // DesignTime workbooks always get false; RunTime and TestTime workbooks get true only when
      // they were the last of either mode.
      daw.Shutdown(isRuntimeShutdown);

      // Once no workbooks remain open, the ribbon is reset to NoWorkbook.
      if (oracle.adf.client.windows.excel.om.api.ExcelApplication.Instance.GetWorkbooks().Length == 0)
      {
        AdfdiRibbon.Refresh(RibbonState.NoWorkbook);
      }
    }



    //************************************************************************
    // snippets
    //************************************************************************

    private void HandleActivatedOrOpenedWorkbook(oracle.adf.client.windows.excel.om.api.ExcelWorkbook workbook)
    {
      // A tracked workbook is restarted or refreshed without being classified again; only
      // untracked workbooks are inspected by WorkbookType.
      AdfdiWorkbook adfdiWorkbook = FindAdfdiWorkbook(workbook);
      if (adfdiWorkbook != null)
      {
        ReOpenOrReActivateAdfdiWorkbook(adfdiWorkbook); // make sure AdfdiWorkbook gets restarted and activated properly
        return;
      }

      oracle.adf.client.windows.excel.common.workbook.WorkbookType wt = new oracle.adf.client.windows.excel.common.workbook.WorkbookType(workbook);
      oracle.adf.client.windows.excel.common.workbook.WorkbookTypeValue type = wt.Value;

      if (type == oracle.adf.client.windows.excel.common.workbook.WorkbookTypeValue.NonIntegrated)
      {
        HandleNonIntegratedWorkbookActivation();
        return;
      }
      
      if (type == oracle.adf.client.windows.excel.common.workbook.WorkbookTypeValue.Dls)
      {
        OpenOrActivateDlsWorkbook(workbook);
        return;
      }

      if (type == oracle.adf.client.windows.excel.common.workbook.WorkbookTypeValue.Alai)
      {
        OpenOrActivateAlaiWorkbook(workbook, wt.StartupInfo);
        return;
      }

      // Any other type is only logged, leaving CurrentAdfdiWorkbook as it was.
      oracle.adf.client.windows.common.logging.Logger.CommonLogger.LogVerbose("unexpected type: {0} in workbook: {1}",
        new object[] {type.ToString(), workbook.Name});
    }

    private static bool IsAdfdiEnabledWorkbook(oracle.adf.client.windows.excel.om.api.ExcelWorkbook workbook)
    {
      return oracle.adf.client.windows.excel.common.workbook.WorkbookStartupInfo.IsAdfdiEnabledWorkbook(workbook);
    }

    private AdfdiWorkbook RegisterWorkbook(oracle.adf.client.windows.excel.om.api.ExcelWorkbook workbook)
    {
      // Creates the wrapper, adds it under the Excel workbook key and hooks its VSTO shutdown
      // event; the caller decides whether to make it current and start it.
      AdfdiWorkbook daw = new AdfdiWorkbook(workbook);
      m_adfdiWorkbooks.Add(workbook, daw);

      HookWorkbookScopeEvents(daw);
      return daw;
    }

    private AdfdiWorkbook UnregisterWorkbook(oracle.adf.client.windows.excel.om.api.ExcelWorkbook workbook)
    {
      // Looks up the wrapper by workbook and unregisters it, returning the wrapper so the caller
      // can shut it down.
      AdfdiWorkbook daw = FindAdfdiWorkbook(workbook);
      UnregisterWorkbook(daw);
      return daw;
    }

    private void UnregisterWorkbook(AdfdiWorkbook adfdiWorkbook)
    {
      oracle.adf.client.windows.excel.om.api.ExcelWorkbook workbook = adfdiWorkbook.Workbook;

      // The shutdown handler is detached before the registry entry is removed.
      UnhookWorkbookScopeEvents(adfdiWorkbook);
      m_adfdiWorkbooks.Remove(workbook);
    }



    /// <summary>
    /// Localization
    /// </summary>
    private void InitializeLocale()
    {
      // initialize UI culture with the UI language
      oracle.adf.client.windows.common.resources.CultureUtil.TrySetPreferredLocale(oracle.adf.client.windows.excel.om.api.ExcelApplication.Instance.GetUILanguageId());

      // don't read app config if env indicates workbook culture
      string envCulture = oracle.adf.client.windows.common.ConfigurationUtils.GetEnvVar(WorkbookCultureEnvVar);
      // Culture precedence: first Excel's UI language, then the environment variable, then the
      // configuration item. An environment value that is empty, or that TrySetPreferredCultureName
      // rejects, falls through to the configuration item.
      if (!String.IsNullOrEmpty(envCulture) && // if the env var exists
        oracle.adf.client.windows.common.resources.CultureUtil.TrySetPreferredCultureName(envCulture)) // AND it represents a valid culture
      {
        return;
      }

      string cultureName = oracle.adf.client.windows.common.ConfigurationUtils.GetItem(
        WorkbookConfigGroup, WorkbookConfigSection, WorkbookConfigKeyCulture, String.Empty);
      // An absent configuration item yields the String.Empty default and leaves the culture from
      // the UI language in place.
      if (!String.IsNullOrEmpty(cultureName))
      {
        oracle.adf.client.windows.common.resources.CultureUtil.TrySetPreferredCultureName(cultureName);
      }
    }

    private static void ProcessLoggingPrefs()
    {
      string consoleAtStart = oracle.adf.client.windows.common.ConfigurationUtils.GetItem(
        "oracle.adf.client.windows.common.logging",
        "logConsole",
        "ShowConsoleAtStartup", string.Empty);

      // Only a value equal to "true", ignoring case, toggles the console; a missing item yields
      // the empty default and leaves the console untouched.
      if ("true".Equals(consoleAtStart, StringComparison.OrdinalIgnoreCase))
      {
        oracle.adf.client.windows.common.logging.Logger.CommonLogger.ToggleConsole();
      }
    }



    /// <summary>
    /// Debugging
    /// </summary>
    private bool HaveAnyRTWorkbooks()
    {
      // Stops at the first RunTime or TestTime workbook; DesignTime workbooks never count.
      foreach (AdfdiWorkbook daw in m_adfdiWorkbooks.Values)
      {
        // we don't care if it's design mode. once a designtime user workbook is activated,
        // the host will go into visible mode.
        if (daw.WorkbookMode == oracle.adf.client.windows.excel.common.workbook.StartupMode.Runtime || 
          daw.WorkbookMode == oracle.adf.client.windows.excel.common.workbook.StartupMode.Test )
        {
          oracle.adf.client.windows.common.logging.Logger.CommonLogger.LogVerbose(
            "FindRTWorkbooks - found one, total: " + m_adfdiWorkbooks.Count, new object[] { });
          return true;
        }
      }

      oracle.adf.client.windows.common.logging.Logger.CommonLogger.LogVerbose(
        "FindRTWorkbooks - did not find any, total: " + m_adfdiWorkbooks.Count, new object[] { });
      return false;
    }

    private void HandleNonIntegratedWorkbookActivation()
    {
      // Clears the current workbook and switches dialogs to NonIntegrated mode; used both for
      // plain workbooks and for rejected DLS or ALAI ones.
      CurrentAdfdiWorkbook = null;
      oracle.adf.client.windows.excel.common.util.DialogUtils.UpdateCulture(oracle.adf.client.windows.excel.common.workbook.StartupMode.None);
    }

    private static void LogEvent(string eventName, oracle.adf.client.windows.excel.om.api.ExcelWorkbook workbook)
    {
      // Exceptions while logging are reported rather than rethrown, so the calling event handler
      // continues with its work.
      try
      {
        if (oracle.adf.client.windows.common.logging.Logger.CommonLogger.IsVerbose)
        {
          string id = (workbook != null) ? workbook.Name : "null workbook";
          oracle.adf.client.windows.common.logging.Logger.CommonLogger.LogVerbose(
            "{0} called for: {1}", new object[] { eventName, id });
        }
      }
      catch (Exception ex) // catch all, allow events to keep being issued
      {
        oracle.adf.client.windows.common.ui.MsgUtils.ReportError(eventName, ex);
      }
    }

    



    /// <summary>
    /// Note incompatible ALA workbooks by version, client mode, and host the OEP panels.
    /// </summary>
    private bool IsIncompatibleWorkbook(oracle.adf.client.windows.excel.om.api.ExcelWorkbook workbook)
    {
      // A null set means nothing has been rejected yet, so the answer is false.
      return (m_incompatibleWorkbooks != null) && m_incompatibleWorkbooks.Contains(workbook);
    }

    private bool CheckCompatibleWithEdition(
      oracle.adf.client.windows.excel.om.api.ExcelWorkbook workbook, oracle.adf.client.windows.excel.common.workbook.WorkbookStartupInfo wsi)
    {
      // Non-Runtime editions accept every mode, while the Runtime edition accepts only RunTime
      // workbooks. For example, a DesignTime workbook opened under the Runtime edition reports an
      // error, is recorded as incompatible and returns false.
      if (oracle.adf.client.windows.excel.common.AddinConfiguration.Edition != oracle.adf.client.windows.excel.common.AddinEdition.Runtime)
      {
          return true;
      }

      // Runtime edition handles runtime workbooks
      if (wsi.Mode == oracle.adf.client.windows.excel.common.workbook.StartupMode.Runtime)
      {
        return true;
      }

      string entireAdfdiAddIn = "Oracle ADF 11g Desktop Integration";
      string msg = oracle.adf.client.windows.excel.common.res.ExcelCommonErrors.ErrorWorkbookIsIncompatible.GetMessage(
        workbook.Name, entireAdfdiAddIn);
      oracle.adf.client.windows.common.ui.MsgUtils.ReportError(msg);

      // Recording the workbook means later activations are caught by IsIncompatibleWorkbook, so
      // the error is shown only once.
      TrackIncompatibleWorkbook(workbook);
      return false;
    }

    private void TrackIncompatibleWorkbook(oracle.adf.client.windows.excel.om.api.ExcelWorkbook workbook)
    {
      // The set is created lazily and, unlike the ignore sets, is added to without a duplicate
      // check.
      if (m_incompatibleWorkbooks == null)
      {
        m_incompatibleWorkbooks = new oracle.adf.client.windows.excel.common.workbook.WorkbookCollection();
      }
      m_incompatibleWorkbooks.Add(workbook);
    }

    private bool IsIgnoredDLSWorkbook(oracle.adf.client.windows.excel.om.api.ExcelWorkbook workbook)
    {
      return (m_ignoredDLSWorkbooks != null) && m_ignoredDLSWorkbooks.Contains(workbook);
    }

    private void IgnoreDLSWorkbook(oracle.adf.client.windows.excel.om.api.ExcelWorkbook workbook)
    {
      // A newly created set is empty, so the duplicate check is needed only when the set already
      // exists.
      if (m_ignoredDLSWorkbooks == null)
      {
        m_ignoredDLSWorkbooks = new oracle.adf.client.windows.excel.common.workbook.WorkbookCollection();
      }
      else if (!EnsureNoMultipleIgnore(m_ignoredDLSWorkbooks, workbook))
      {
        return;
      }
      m_ignoredDLSWorkbooks.Add(workbook);
    }

    private bool IsIgnoredAlaiWorkbook(oracle.adf.client.windows.excel.om.api.ExcelWorkbook workbook)
    {
      return (m_ignoredAlaiWorkbooks != null) && m_ignoredAlaiWorkbooks.Contains(workbook);
    }

    private void IgnoreAlaiWorkbook(oracle.adf.client.windows.excel.om.api.ExcelWorkbook workbook)
    {
      if (m_ignoredAlaiWorkbooks == null)
      {
        m_ignoredAlaiWorkbooks = new oracle.adf.client.windows.excel.common.workbook.WorkbookCollection();
      }
      else if (!EnsureNoMultipleIgnore(m_ignoredAlaiWorkbooks, workbook))
      {
        return;
      }
      m_ignoredAlaiWorkbooks.Add(workbook);
    }

    private static bool EnsureNoMultipleIgnore(oracle.adf.client.windows.excel.common.workbook.WorkbookCollection workbooks, oracle.adf.client.windows.excel.om.api.ExcelWorkbook workbook)
    {
      // Returns false and logs when the workbook is already present, so callers skip the add.
      if (workbooks.Contains(workbook))
      {
        oracle.adf.client.windows.common.logging.Logger.CommonLogger.LogVerbose(
          "Cannot ignore a workbook twice", new object[] { });
        return false;
      }

      return true;
    }


    //************************************************************************
    // garbage collection AdfdiWorkbooks
    //************************************************************************

    private void ReclaimAdfdiWorkbooks()
    {
      Dictionary<oracle.adf.client.windows.excel.om.api.ExcelWorkbook, AdfdiWorkbook> garbageWorkbooks;
      // Only the entries reported by GetReclaimableItems are processed; every other tracked
      // workbook stays registered.
      garbageWorkbooks = m_adfdiWorkbooks.GetReclaimableItems();
      foreach (AdfdiWorkbook daw in garbageWorkbooks.Values)
      {
        oracle.adf.client.windows.common.logging.Logger.CommonLogger.LogVerbose(
          "reclaiming orphaned AdfdiWorkbook", new object[] { });

        // Each orphan is unregistered before CleanupOrphan runs, so the registry no longer holds
        // it during cleanup.
        UnregisterWorkbook(daw);
        daw.CleanupOrphan();
      }
    }

    private void ReclaimOtherWorkbooks()
    {
      // bug 8633327 - could reclaim ignored and incompatible workbooks too, but memory multiples are
      // (1) not that much (100s of bytes per entry)
      //     ignored: (Workbook -> bool)
      //     incompat: (Workbook -> bool, string)
      // (2) creating a new process for every workbook isn't as bad as in OIE, as a dead process will be
      //     recreated in ~350ms. The main issue is that there will be an annoying security warning
      //     each time, until we manage security tokens. Also, MSO process creation doesn't show a new 
      //     icon in the task bar. so not a great tradeoff even if additional memory concerns were an issue.
    }

    private void ReOpenOrReActivateAdfdiWorkbook(AdfdiWorkbook adfdiWorkbook)
    {
      // Sets the field directly; a wrapper that is not yet started is started, while a started one
      // only has its dialog culture updated to its mode.
      m_currentAdfdiWorkbook = adfdiWorkbook;

      if (!m_currentAdfdiWorkbook.IsStarted)
      {
        m_currentAdfdiWorkbook.Startup();
      }
      else
      {
        oracle.adf.client.windows.excel.common.util.DialogUtils.UpdateCulture(m_currentAdfdiWorkbook.WorkbookMode);
      }
    }

    private void OpenOrActivateDlsWorkbook(oracle.adf.client.windows.excel.om.api.ExcelWorkbook workbook)
    {
      // An ignored DLS workbook is treated as non-integrated, without calling the converter again.
      if (IsIgnoredDLSWorkbook(workbook))
      {
        HandleNonIntegratedWorkbookActivation();
        return;
      }

      // A failed enable puts the workbook in the DLS ignore set, so the converter is not retried
      // on later activations.
      bool success = EnableWorkbookForAdfdi(workbook);
      if (!success)
      {
        IgnoreDLSWorkbook(workbook);
      }
    }

    private void OpenOrActivateAlaiWorkbook(
      oracle.adf.client.windows.excel.om.api.ExcelWorkbook workbook, oracle.adf.client.windows.excel.common.workbook.WorkbookStartupInfo startupInfo)
    {
      // Short-circuit order: the ignore set and the incompatible set are checked first, so the two
      // checks that show messages and record incompatibility run only for workbooks not rejected
      // before.
      if (IsIgnoredAlaiWorkbook(workbook) || IsIncompatibleWorkbook(workbook) || 
        !CheckCompatibleWithEdition(workbook, startupInfo) ||
        !CheckClientReleaseNumberCompatibility(workbook, startupInfo) )
      {
        HandleNonIntegratedWorkbookActivation();
        return;
      }

      // Registered and started only after every check has passed.
      m_currentAdfdiWorkbook = RegisterWorkbook(workbook);
      m_currentAdfdiWorkbook.Startup();
    }

    private bool CheckClientReleaseNumberCompatibility(
      oracle.adf.client.windows.excel.om.api.ExcelWorkbook workbook, oracle.adf.client.windows.excel.common.workbook.WorkbookStartupInfo startupInfo)
    {
      oracle.adf.client.windows.excel.common.workbook.ClientCompatibilty msgRules =
            new oracle.adf.client.windows.excel.common.workbook.ClientCompatibilty(workbook, startupInfo);

      // A compatible release number accepts the workbook without any message.
      if (msgRules.IsClientReleaseNumberCompatible())
      {
        return true;
      }


      // ReportReleaseNumberIncompatibility receives whether the workbook is outside RunTime mode;
      // when it returns true, the workbook is accepted despite the mismatch.
      bool isNotRunTime = startupInfo.Mode != oracle.adf.client.windows.excel.common.workbook.StartupMode.Runtime;
      bool mitigate = msgRules.ReportReleaseNumberIncompatibility(isNotRunTime);
      if (mitigate)
      {
        return true;
      }

      // Otherwise the workbook is recorded as incompatible, so later activations reject it without
      // a second report.
      TrackIncompatibleWorkbook(workbook);
      return false;
    }
  }
}
