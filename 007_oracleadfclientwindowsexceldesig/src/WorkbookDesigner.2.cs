/*
 * Drives design-time authoring for one workbook. Construction builds the task pane, the component
 * definition cache, the workbook settings, the application home, the authoring pane and the cell
 * context menu, then hooks workbook and worksheet events. The workspace and project are loaded
 * lazily from the settings and cleared when the application home or project changes, so the next
 * read reloads them; GetPageDef resolves page definitions through that project. TestWorkbook
 * clears placeholder content, tears down the designer UI and events, switches the startup mode to
 * run time and hands off through a callback. A static counter, guarded by a lock, tracks live
 * instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;


using oracle.adf.client.windows;
using oracle.adf.client.windows.common_internal;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.compdef.cache;
using oracle.adf.client.windows.excel.common.res;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.common.validation;
using oracle.adf.client.windows.excel.common.workbook;
using oracle.adf.client.windows.excel.designtime.jdev;
using oracle.adf.client.windows.excel.designtime.res;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.common.ui;
using System.IO;

using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.excel.designtime.propertysheet;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;

namespace oracle.adf.client.windows.excel.designtime
{
  /// <summary>
  /// Core Designer class. Provides Task Pane UI. Coordinates activities in the UI/Workbook.
  /// </summary>
  public sealed class WorkbookDesigner : IDisposable, IEventListener
  {
    /// <summary>
    /// Guards s_count, which every instance updates from whatever thread constructs, disposes or
    /// finalizes it.
    /// </summary>
    private static object s_lock = new object();

    /// <summary>
    /// Designer constructor.
    /// </summary>
    public WorkbookDesigner(ExcelWorkbook workbook, System.Action enterTestModeCallback, WorkbookStartupInfo startupInfo, Func<bool> restartDesignerAction)
    {
      // These fields are set before Initialize because Initialize reads Workbook and StartupInfo.
      EnterTestModeCallback = enterTestModeCallback;
      Workbook = workbook;
      StartupInfo = startupInfo;
      m_restartDesignerAction = restartDesignerAction;
      Logger.CommonLogger.LogInfo("Initializing designer");
      Initialize();
      // This increment pairs with the single decrement in Dispose(bool).
      IncrementGlobalCount();
    }

    /// <summary>
    /// Designer instance for test only, does not include any UI
    /// </summary>
    /// <param name="workbook"></param>
    internal WorkbookDesigner(ExcelWorkbook workbook)
    {
      // This constructor builds only the cache and settings: no task pane, no events and no
      // application home search. m_isInitialized stays false, so Terminate, Cleanup and
      // ValidateWorkbookConfig do nothing on this instance.
      Logger.CommonLogger.LogVerbose("entry - degenerate instance for workbook: {0}", workbook.FullName);
      Workbook = workbook;
      StartupInfo = new WorkbookStartupInfo(workbook);
      CompDefCacheManager = new CompDefCacheManager(Workbook);
      WorkbookSettings = new WorkbookSettings(CompDefCacheManager.WorkbookDefCache, StartupInfo);
      Logger.CommonLogger.LogVerbose("exit");
      IncrementGlobalCount();
    }

    /// <summary>
    /// Finalizer
    /// </summary>
    ~WorkbookDesigner()
    {
      // Runs only when Dispose was not called. It passes false, so events and managed objects are
      // left alone and only the count is decremented.
      Dispose(false);
    }

    /// <summary>
    /// Global designer count Property
    /// </summary>
    public static long GlobalCount
    {
      get
      {
        lock (s_lock)
        {
          return s_count;
        }
      }
    }

    private static void IncrementGlobalCount()
    {
      lock (s_lock)
      {
        s_count++;
      }
    }

    private static void DecrementGlobalCount()
    {
      lock (s_lock)
      {
        s_count--;
      }
    }

    /// <summary>
    /// authoring  tab control
    /// </summary>
    internal AuthoringPane AuthoringPane { get; private set; }

    /// <summary>
    /// Provide a convenient way to work with WorksheetManager context.
    /// </summary>
    internal WorksheetManager WorksheetManager
    {
      get
      {
        // Created on first use. After disposal it is never created, so this returns the existing
        // manager, or null if none was made.
        if (m_worksheetManager == null && !m_disposed)
        {
          m_worksheetManager = new WorksheetManager(this);
        }
        return m_worksheetManager;
      }
    }

    internal CompDefCacheManager CompDefCacheManager { get; private set; }
    internal WorkbookSettings WorkbookSettings { get; private set; }

    /// <summary>
    /// Execute after workbook template has been created: apply formatting, styles, or refresh control placeholders.
    /// </summary>
    public void Reinitialize()
    {
      WorksheetManager.DrawAllComponents();
    }

    /// <summary>
    /// Reboot the workbook (used when the project name or app home are changed)
    /// </summary>
    internal bool Reboot()
    {
      Logger.CommonLogger.LogVerbose("entry");
      // The pane is hidden before the restart callback runs, and the callback's result is returned
      // unchanged.
      m_designerTaskPane.Visible = false;

      var result = m_restartDesignerAction.Invoke();

      Logger.CommonLogger.LogVerbose("exit");

      return result;
    }

    /// <summary>
    /// Convert design time workbook to run-time and display in browser.
    /// </summary>
    public void TestWorkbook()
    {
      Logger.CommonLogger.LogVerbose("entry");

      // If the edit-mode check disallows the command, or parameter test values aren't obtained,
      // the method returns and leaves the designer unchanged.
      if (oracle.adf.client.windows.excel.common.util.DialogUtils.DisallowCommandIfEditMode( DTResources.RunWorkbook))
      {
        return;
      }

      if (!TestWorkbookParamsHelper.TryGetParameterTestValues(WorkbookSettings, StartupInfo))
      {
        return;
      }

      // let's bypass the isExecuting flag because our cleanup activities seem to throw an exception
      ExcelApplication.Instance.InvokeWithNoScreenUpdating(delegate()
      {
        // Placeholder content is cleared with screen updating turned off, so run-time execution
        // starts from sheets without design placeholders.
        WorksheetManager.ClearAllComponentPlaceholderContent();
        WorksheetManager.ClearAllTableExtraHeaderFormat(); // left-over header text handling
      });

      // Terminate closes the validation console, removes the task pane and context menu and
      // unhooks events. The instance is not disposed, so GlobalCount still includes it.
      Terminate();

      // lets break the connection before going to test mode 
      StartupInfo.Mode = StartupMode.RunTimeExecution;
      // The mode is set before the callback, so code reached from the callback sees run-time
      // execution.
      EnterTestModeCallback();
      Logger.CommonLogger.LogVerbose("exit");
    }

    /// <summary>
    /// Allow Jdeveloper artifacts to be reloaded (i.e. workspace / project were loaded and need to change)
    /// </summary>
    public void ReloadJdevArtifacts()
    {
      Logger.CommonLogger.LogVerbose("entry");
      // Clearing both fields makes the next JdevWorkspace or JdevProject read rebuild them from
      // the current settings. The bindings tab is then refreshed for the current worksheet's page
      // definition, or for null when no worksheet is current.
      m_jdevWorkspace = null;
      m_jdevProject = null;
      AuthoringPane.RefreshBindingsTab(WorksheetManager.CurrentWorksheet == null ? null : WorksheetManager.CurrentWorksheet.PageDef);
      Logger.CommonLogger.LogVerbose("exit");
    }

    /// for dev only as of July 2, 2021
    public void CleanupOrphan()
    {
      // Removes the task pane and context menu, but doesn't unhook events or close the validation
      // console.
      Cleanup();
    }

    internal void HandleWorkbookPropertiesChanged(Workbook oldProperties, Workbook newProperties)
    {
      // The application home is compared case-sensitively. A change to it, or to the project,
      // reloads the workspace and project once.
      if (!String.Equals(oldProperties.ApplicationHomeFolder, newProperties.ApplicationHomeFolder, StringComparison.Ordinal))
      {
        ReloadJdevArtifacts();
        return;
      }

      if (!Object.Equals(oldProperties.Project, newProperties.Project))
      {
        ReloadJdevArtifacts();
        return;
      }
    }

    private void HandleWorkbookSettingsChanged(object sender, WorkbookSettingChangedEventArgs e)
    {
      // Only these two settings affect which workspace and project are loaded; other setting
      // changes are ignored.
      if (e.Name.Equals("ApplicationHomeFolder") ||
          e.Name.Equals("Project"))
      {
        ReloadJdevArtifacts();
      }
    }

    /// <summary>
    /// Initialize the workbook designer
    /// </summary>
    private void Initialize()
    {
      Logger.CommonLogger.LogVerbose("entry");

      m_designerTaskPane = new DesignerTaskPane(Workbook); // sets MDC values used below

      // ensure cache manager exists. May find an existing cache.
      CompDefCacheManager = new CompDefCacheManager(Workbook);
      // Clean runs before GetOrCreateWorkbookDefCache below, so creation starts without leftovers
      // from a partially created workbook.
      CompDefCacheManager.Clean(); // ensure any partially-created workbook-supporting data structure is removed

      CommandHandler = new DesignerCommandHandler(this);

      WorkbookDefCache wbc = CompDefCacheManager.GetOrCreateWorkbookDefCache();
      // Settings must exist before InitializeAppHome, which reads and writes the application home
      // and project through them.
      WorkbookSettings = new WorkbookSettings(wbc, StartupInfo);

      InitializeAppHome();

      StyleManager.InitializeDefaultStyles(Workbook);
      PropertySheetUtils.InitializePropertyGridEditors();

      // authoring UI
      AuthoringPane = new AuthoringPane(this);

      // add this custom pane to the collection of custom panes for this workbook. Ensure title matches the addin
      // key in addins.xml
      m_designerTaskPane.Add(AuthoringPane, "Oracle ADF Desktop Integration");

      // If a step below fails, the pane and context menu are removed and events unhooked before
      // the exception is rethrown, so a failed designer leaves no UI behind.
      try
      {
        WorksheetManager.MigrateButtons();

        // ActiveSheet is null when the active sheet isn't a worksheet, and activation is then
        // skipped.
        ExcelWorksheet ews = Workbook.ActiveSheet;
        if (ews == null)
        {
          Logger.CommonLogger.LogVerbose("Initializing designer, but there is no active worksheet (on chart sheet?). Skipping sheet activation.");
        }
        else
        {
          WorksheetManager.ActivateWorksheet(ews);
        }

        HookEvents();
        // Set only after events are hooked. Terminate and Cleanup act only while it is true.
        m_isInitialized = true;

        m_contextMenu = new DesignerCellContextMenu(this);
        m_contextMenu.Initialize();
      }
      catch (Exception e)
      {
        Logger.CommonLogger.LogVerbose("caught exception during WorkbookDesigner initialization, cleaning up. {0} {1}", e.Message, e.GetType().Name);
        CleanupTaskPaneAndContextMenu();
        UnhookEvents();
        throw;
      }

      Logger.CommonLogger.LogVerbose("exit");
    }

    private void InitializeAppHome()
    {

      // A startup override replaces the saved application home before the search below, though a
      // workspace file found nearby still wins over it.
      if (null != StartupInfo.AppHomeOverride)
      {
        Logger.CommonLogger.LogInfo("Overriding Workbook.ApplicationHomeFolder. New: {0}, Old: {1}", StartupInfo.AppHomeOverride, WorkbookSettings.ApplicationHomeFolder);
        WorkbookSettings.ApplicationHomeFolder = StartupInfo.AppHomeOverride;
      }


      String appHome = WorkbookSettings.ApplicationHomeFolder;

      // assume user has no .jws / .jpr files - see if one is in default path
      String validationStartPath = Path.GetDirectoryName(Workbook.FullName);

      String workspacePath = null;
      // The search for a workspace file climbs from the workbook's folder through its parents. If
      // that folder doesn't exist, the search is skipped and the personal folder becomes the
      // starting point for the folder picker.
      if (Directory.Exists(validationStartPath) == true)
      {
        workspacePath = FileUtils.FindFileFromParents(validationStartPath, ".jws");
      }
      else
      {
        validationStartPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
      }

      if (workspacePath != null)
      {
        appHome = Path.GetDirectoryName(workspacePath); // toss the file name
        Logger.CommonLogger.LogVerbose("found .jws at {0}", appHome);

        // Settings are written only when they differ ignoring case, so a value that differs just
        // in case is left as saved.
        if (!String.Equals(appHome, WorkbookSettings.ApplicationHomeFolder, StringComparison.OrdinalIgnoreCase))
        {
          WorkbookSettings.ApplicationHomeFolder = appHome;
        }

        // see if we can find a project file while we are here
        string productPath = FileUtils.FindFileFromParents(validationStartPath, ".jpr");
        // The project file is searched for from the same start folder, and only when a workspace
        // file was found; its derived name becomes the project setting.
        if (productPath != null)
        {
          string projectName = JdevProject.GetProjectNameFromProjectFilePath(productPath);
          Logger.CommonLogger.LogVerbose("found .jpr at {0}", productPath);
          if (!String.Equals(projectName, WorkbookSettings.Project, StringComparison.OrdinalIgnoreCase))
          {
            WorkbookSettings.Project = projectName;
          }
        }
      }
      else
      {
        // With no workspace file nearby, an existing saved folder is kept. Otherwise the user is
        // asked to choose one, unless running headless or in unit-test mode. If nothing is chosen,
        // the setting stays as it was, possibly empty.
        if (!String.IsNullOrEmpty(appHome) && Directory.Exists(appHome))
        {
          Logger.CommonLogger.LogVerbose("existing ok: {0}", appHome);
          return;
        }

        String title = DTResources.DesignerSelectApphomeTitle;
        String suggestedFolder = null;
        if (!ClientInfo.Instance.Headless.Enabled && !UnitTestModeEnabled)
        {
          suggestedFolder = FolderPropUtils.ChooseFolder(validationStartPath, title);
        }

        if (suggestedFolder != null)
        {
          appHome = suggestedFolder;
          Logger.CommonLogger.LogVerbose("user selected {0}", appHome);
          WorkbookSettings.ApplicationHomeFolder = appHome;
          return;
        }
      }
    }

    internal StartupMode Mode
    {
      get
      {
        StartupMode mode = StartupInfo.Mode;
        // Uninitialized is reported as design time, so callers always get a concrete mode.
        if (mode == StartupMode.Uninitialized)
        {
          mode = StartupMode.DesignTimeExecution;
        }

        return mode;
      }
    }


    internal ExcelWorkbook Workbook { get; private set; }

    private void Terminate()
    {
      Logger.CommonLogger.LogVerbose("entry");
      CloseValidationConsole(true);
      if (m_isInitialized == true)
      {
        Cleanup();
        UnhookEvents();
      }
      else
      {
        Logger.CommonLogger.LogVerbose("not initialized");
      }

      Logger.CommonLogger.LogVerbose("exit");
    }

    private void Cleanup()
    {
      // The flag is cleared after the first call, so repeated calls do nothing.
      if (m_isInitialized == true)
      {
        CleanupTaskPaneAndContextMenu();

        m_isInitialized = false;
      }
    }

    private void CleanupTaskPaneAndContextMenu()
    {
      if (m_designerTaskPane != null)
      {
        // Fields are set to null after release, so a later call, such as Dispose after Terminate
        // or an initialization failure, skips them.
        m_designerTaskPane.Remove();
        m_designerTaskPane = null;
      }

      if (m_contextMenu != null)
      {
        m_contextMenu.Terminate();
        m_contextMenu = null;
      }
    }

    internal jdev.PageDef GetPageDef(PageDefFile pdf)
    {
      // A null reference, an empty name or a reference marked none yields an empty page definition
      // without touching the project.
      if (pdf == null)
      {
        return jdev.PageDef.CreateEmptyPageDef();
      }

      string pageDefName = pdf.PageDef;
      if (String.IsNullOrEmpty(pageDefName))
      {
        return jdev.PageDef.CreateEmptyPageDef();
      }

      if (pdf.IsNone())
      {
        return jdev.PageDef.CreateEmptyPageDef();
      }

      // Reading JdevProject may first load the workspace and project lazily.
      return JdevProject.GetPageDefinition(pageDefName);
    }

    internal PageDefFile SelectPageDef(PageDefFile pdFile)
    {
      // The given reference is changed in place and returned. A null reference is replaced by a
      // new one that carries the placeholder name.
      PageDefFile out_pdf = pdFile;

      if (out_pdf == null)
      {
        out_pdf = new PageDefFile();
        out_pdf.PageDef = "[no page definition selected]";
      }

      PageDefinitionUsage pdu;
      // The name changes only when the picker returns true with a usage; otherwise the previous
      // name, possibly the placeholder, is kept.
      if (JdevUtils.PickPageDefinitionUsage(JdevProject, out pdu, out_pdf.PageDef))
      {
        if (pdu != null)
        {
          out_pdf.PageDef = pdu.Id;
        }
      }

      return out_pdf;
    }

    internal JdevWorkspace JdevWorkspace
    {
      get
      {
        if (m_jdevWorkspace == null && !m_disposed)
        {
          // Built from the current application home and cached even when invalid, so the info
          // message appears once per reload, and only when a folder was set.
          m_jdevWorkspace = new JdevWorkspace(WorkbookSettings.ApplicationHomeFolder);
          if (!m_jdevWorkspace.IsValid)
          {
            if (!String.IsNullOrEmpty(WorkbookSettings.ApplicationHomeFolder))
            {
              MsgUtils.ReportInfo(DTResources.DesignerCannotLoadWorkspace);
            }
          }
        }
        return m_jdevWorkspace;
      }
    }

    internal JdevProject JdevProject
    {
      get
      {
        if (m_jdevProject == null && !m_disposed)
        {
          // Resolved through JdevWorkspace, so reading the project also loads the workspace. The
          // warning appears only when the workspace loaded and a project name was set.
          m_jdevProject = JdevWorkspace.GetProject(WorkbookSettings.Project);
          if (!m_jdevProject.IsValid)
          {
            if (JdevWorkspace.IsValid && !String.IsNullOrEmpty(WorkbookSettings.Project))
            {
              MsgUtils.ReportWarning(String.Format(DTResources.DesignerCannotLoadProject, WorkbookSettings.Project), m_jdevProject.LastException);
            }
          }
        }
        return m_jdevProject;
      }
    }

    /// <summary>
    /// Toggle the Designer TaskPane visibility.
    /// </summary>
    public void ToggleDesignerTaskPane()
    {
      m_designerTaskPane.Visible = !m_designerTaskPane.Visible;
    }

    public DesignerCommandHandler CommandHandler { get; private set; }

    internal void RefreshContextMenu()
    {
      if (m_contextMenu != null)
      {
        m_contextMenu.RefreshVisibility();
      }
    }

    #region IDisposable Members and final

    /// <summary>
    /// IDisposable implementation
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    private void Dispose(bool disposing)
    {
      // Only the first call does anything, whether it comes from Dispose or from the finalizer, so
      // the count drops exactly once.
      if (m_disposed == true)
        return;

      m_disposed = true;
      DecrementGlobalCount();

      // On the finalizer path only the count is updated; events and managed objects are not
      // touched.
      if (false == disposing)
        return;

      UnhookEvents();

      DisposeManagedObjects();
    }

    private void DisposeManagedObjects()
    {
      if (AuthoringPane != null)
      {
        AuthoringPane.Dispose();
        AuthoringPane = null;
      }

      CleanupTaskPaneAndContextMenu();

      // Passing false disposes the console form rather than closing it.
      CloseValidationConsole(false);
    }
    #endregion IDisposable Members and final

    #region hook/unhook events

    /// <summary>
    /// Hook Events.
    /// </summary>
    public void HookEvents()
    {
      // Worksheet events are hooked on every call. The settings handler is added only once,
      // guarded by m_eventsHooked, so it runs once per change.
      WorksheetManager.HookEvents();

      if (m_eventsHooked == true)
        return;

      WorkbookSettings.SettingChanged += new EventHandler<WorkbookSettingChangedEventArgs>(HandleWorkbookSettingsChanged);
      m_eventsHooked = true;
    }

    /// <summary>
    /// Unhook Events.
    /// </summary>
    public void UnhookEvents()
    {
      // The context menu and the worksheet manager are unhooked regardless of m_eventsHooked. The
      // manager is unhooked only if it already exists, so unhooking never creates one.
      if (m_contextMenu != null)
        m_contextMenu.UnhookEvents();

      if (m_worksheetManager != null)
      {
        m_worksheetManager.UnHookEvents();
      }

      if (m_eventsHooked == false)
        return;

      // A new delegate for the same method and target removes the one added in HookEvents, because
      // delegates compare equal by method and target.
      WorkbookSettings.SettingChanged -= new EventHandler<WorkbookSettingChangedEventArgs>(HandleWorkbookSettingsChanged);
      m_eventsHooked = false;
    }
    #endregion hook/unhook events

    #region IEventListener Members Implementation

    /// <summary>
    /// Process a workbook marked as final - hooked into this from Designer class
    /// </summary>
    public void ProcessMarkedAsFinal()
    {
      Logger.CommonLogger.LogVerbose("processing design time workbook marked as final: {0}", Workbook);
      // Only events are unhooked; the task pane, context menu and initialized state stay as they
      // are.
      UnhookEvents();
    }
    #endregion IEventListener Members Implementation

    #region workbook validation

    /// <summary>
    /// Validate designertime workbook configuration.
    /// </summary>
    public void ValidateWorkbookConfig()
    {
      Logger.CommonLogger.LogVerbose("entry");

      // Any open console is closed first, so at most one console exists at a time.
      if (m_validationConsole != null)
      {
        CloseValidationConsole(true);
      }

      if (m_isInitialized == false)
      {
        Logger.CommonLogger.LogVerbose("WorkbookDesigner not initialized");
        return;
      }

      m_validationConsole = new oracle.adf.client.windows.excel.designtime.ValidationConsole(this);
      // When the user closes the form, the handler disposes it and clears the field, so the next
      // call creates a new console.
      m_validationConsole.FormClosed += HandleValidationConsoleFormClosed;
      m_validationConsole.Show(ParentWindow.GetInstance);

      Logger.CommonLogger.LogVerbose("exit");
    }

    /// <summary>
    /// manually invoked method to show the errors and supporting info. Found this to be a better approach than logging because I can
    /// present a graphical data structure this way.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public static void DisplayWorkbookValidationRules()
    {
      RulesConsole console =
          new RulesConsole(new Type[] { 
            typeof(Workbook), typeof(WorksheetDefCache)
          });

      console.ShowDialog(ParentWindow.GetInstance);
    }

    private void CloseValidationConsole(bool closeForm)
    {
      if (m_validationConsole == null)
        return;

      // With true the form is closed, which also raises FormClosed and reaches this method again
      // with false; with false it is only disposed. Either way the field ends up null.
      if (closeForm)
        m_validationConsole.Close();
      else
        m_validationConsole.Dispose();

      m_validationConsole = null;
    }

    private void HandleValidationConsoleFormClosed(object sender, FormClosedEventArgs e)
    {
      SafeEventHandler.Invoke(delegate()
      {
        CloseValidationConsole(false);
      });
    }
    #endregion workbook validation

    internal WorkbookStartupInfo StartupInfo { get; private set; }

    /// <summary>
    /// When set, InitializeAppHome never shows the folder picker.
    /// </summary>
    internal static bool UnitTestModeEnabled { get; set; }

    private WorksheetManager m_worksheetManager;
    private JdevWorkspace m_jdevWorkspace;
    private JdevProject m_jdevProject;
    private bool m_disposed;
    private bool m_eventsHooked;
    private Action EnterTestModeCallback;
    private Func<bool> m_restartDesignerAction;
    private ValidationConsole m_validationConsole;
    private bool m_isInitialized;
    private DesignerCellContextMenu m_contextMenu;
    private DesignerTaskPane m_designerTaskPane;
    /// <summary>
    /// Count of live designers shared by all instances, read and written only under s_lock.
    /// </summary>
    private static long s_count;
  } // WorkbookDesigner
} // namespace
