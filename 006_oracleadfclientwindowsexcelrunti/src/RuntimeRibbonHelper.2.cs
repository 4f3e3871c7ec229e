/*
 * Supplies the ribbon title, visibility, workbook menu labels and per-sheet commands from the
 * ribbon metadata, without needing a live ribbon. Workbook menu labels are evaluated once in the
 * constructor, while the title is evaluated on first read and then kept. Sheet command lists are
 * built on demand from the active runtime worksheet's ribbon commands and cached per worksheet
 * until InvalidateWorksheetCommands drops them. Each build also records the commands by id, so
 * InvokeWorksheetCommand can run them later. Status viewer state and its change event are passed
 * through to the controller's task pane manager.
 */
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.runtime.expression;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.excel.runtime.uicomponent;
using oracle.adf.client.windows.excel.runtime.worksheet;
using System;
using System.Collections.Generic;

namespace oracle.adf.client.windows.excel.runtime
{
  /// <summary>
  /// Runtime management of the Excel Table Designer ribbon content. This allows interrogation of ribbon
  /// labels and states without needing to have a ribbon instance on the UI.
  /// <para />
  /// This instance will be cached in the application scope and not disposed until the application
  /// shuts down, therefore it is assumed that this instance will be long-lived and shouldn't retain any
  /// external references other than to the controller/metadata.
  /// </summary>
  public sealed class RuntimeRibbonHelper
  {
    /// <summary>
    /// Create an instance for the given ribbon definition.
    /// <para />
    /// Internal constructor should always be called by the <see cref="ExcelController"/>
    /// </summary>
    /// <param name="controller">the parent controller</param>
    /// <param name="ribbonDef">the corresponding metadata</param>
    internal RuntimeRibbonHelper(ExcelController controller, ToolbarMenu ribbonDef)
    {
      m_controller = controller;
      m_ribbonDef = ribbonDef;
      // Labels are computed here, so the fields above must be set first; any label expression is
      // evaluated once and not refreshed afterwards.
      Initialize();
    }

    /// <summary>
    /// Gets the label to display for a given workbook menu item.
    /// </summary>
    /// <param name="method">the workbook method of the menu item</param>
    /// <returns>label to display</returns>
    public string GetWorkbookMethodLabel(WorkbookMethod method)
    {
      // Linear search over the configured items, where the first entry for the method wins. A
      // configured item whose label evaluated to null gives an empty string, while a method with
      // no menu item gives null, so callers can tell the two apart.
      foreach (KeyValuePair<WorkbookMethod, string> def in m_workbookMethodLabels)
      {
        if (def.Key == method)
        {
          return def.Value ?? string.Empty;
        }
      }
      return null;
    }

    /// <summary>
    /// Perform initialization, in particular calculating the runtime labels for the workbook menu items.
    /// </summary>
    private void Initialize()
    {
      // Created before the null check so GetWorkbookMethodLabel can always search it; with no menu
      // items every lookup returns null.
      m_workbookMethodLabels = new List<KeyValuePair<WorkbookMethod, string>>();
      if (m_ribbonDef.WorkbookMenuItems == null)
      {
        // this is bogus; should have been validated too
        return;
      }

      foreach (WorkbookMenuItem item in m_ribbonDef.WorkbookMenuItems)
      {
        string label = null;
        LabelExpression labelDef = item.Label;
        // Only a non-empty expression is evaluated; a null or empty one takes the resource label
        // chosen in GetDefaultWorkbookMethodLabel.
        if (labelDef != null && !string.IsNullOrEmpty(labelDef.Value))
        {          
          RTLabelExpression labelExpr = new RTLabelExpression(m_controller, this, labelDef);
          labelExpr.PropertyName = "WorkbookMenuItem.Label";
          label = labelExpr.Value;
        }
        else
        {
          // use default
          label = GetDefaultWorkbookMethodLabel(item.Method);
        }

        m_workbookMethodLabels.Add(new KeyValuePair<WorkbookMethod, string>(item.Method, label));
      }
    }

    /// <summary>
    /// Maps each supported workbook method to its resource label. Any other method throws
    /// NotSupportedException; if such an item has no label of its own, the throw happens during
    /// construction and the helper is not created.
    /// </summary>
    private static string GetDefaultWorkbookMethodLabel(WorkbookMethod workbookMethod)
    {
      switch (workbookMethod)
      {
        case WorkbookMethod.Login:
          return RuntimeRibbonResources.LoginCommandLabel;
        case WorkbookMethod.Logout:
          return RuntimeRibbonResources.LogoutCommandLabel;
        case WorkbookMethod.ClearAllData:
          return RuntimeRibbonResources.ClearAllDataCommandLabel;
        case WorkbookMethod.EditOptions:
          return RuntimeRibbonResources.EditOptionsCommandLabel;
        case WorkbookMethod.About:
          return RuntimeRibbonResources.AboutCommandLabel;
        case WorkbookMethod.ToggleStatusViewer:
          return RuntimeRibbonResources.ToggleStatusViewerCommandLabel;
        default:
          throw new NotSupportedException("Unexpected workbook method: " + workbookMethod);
      }
    }

    /// <summary>
    /// Gets a value indicating whether or not the ribbon should be visible to the user
    /// </summary>
    public bool Visible
    {
      // Visibility mirrors the metadata Enabled flag and is read fresh on each call.
      get { return m_ribbonDef.Enabled; }
    }

    /// <summary>
    /// Gets the localized label for the ribbon title.
    /// </summary>
    public string Title
    {
      get
      {
        // A null result is not cached, so the title expression is evaluated again on every read
        // until it yields a value.
        if (m_title == null)
        {
          RTLabelExpression titleExpr = new RTLabelExpression(m_controller, this, m_ribbonDef.Title);
          titleExpr.PropertyName = "Workbook.ToolbarMenu.Title";
          m_title = titleExpr.Value;
        }

        return m_title;
      }
    }

    /// <summary>
    /// Gets a list of commands available for the current worksheet on the context menu.
    /// This list can be cached, but note that the caching will need to be invalidated if the worksheet changes.
    /// </summary>
    /// <returns>list of current commands</returns>
    public List<WorksheetCommand> GetCurrentWorksheetCommands()
    {
      // Returns null, not an empty list, when there is no active runtime worksheet.
      RuntimeWorksheet current = m_controller.RuntimeWorksheets.GetActiveWorksheet();
      if (current == null)
      {
        // none available
        return null;
      }

      List<WorksheetCommand> commands;
      // The cache is keyed by the RuntimeWorksheet object, so the same list instance is handed to
      // every caller until it is invalidated.
      if (m_worksheetCommandCache.TryGetValue(current, out commands))
      {
        return commands;
      }

      // nothing cached
      commands = BuildWorksheetCommandList(current);

      // note that we cache even if the list is empty (e.g. no commands) otherwise we're just going to
      // constantly re-process it every time the context menu is opened
      m_worksheetCommandCache[current] = commands;
      return commands;
    }

    /// <summary>
    /// Invalidates the cached worksheet commands. This will be rebuilt next time GetCurrentWorksheetCommands()
    /// is called.
    /// </summary>
    /// <param name="sheet">the sheet to invalidate</param>
    internal void InvalidateWorksheetCommands(RuntimeWorksheet sheet)
    {
      if (sheet == null)
      {
        throw new ArgumentNullException("sheet");
      }

      Logger.CommonLogger.LogVerbose("invalidating commands for worksheet: {0}", sheet.Worksheet);
      // Only the sheet's list is dropped; ids already recorded in m_ribbonCommands stay until a
      // later build overwrites them.
      m_worksheetCommandCache.Remove(sheet);
    }

    private List<WorksheetCommand> BuildWorksheetCommandList(RuntimeWorksheet sheet)
    {
      List<WorksheetCommand> comList = new List<WorksheetCommand>();
      foreach (RTRibbonCommand command in sheet.ComponentManager.RibbonCommands)
      {
        comList.Add(new WorksheetCommand(command.Id, command.Caption, command.IsEnabled, command.Tooltip, command.Image));
        // The indexer replaces any earlier command with the same id. When two sheets share an id,
        // InvokeWorksheetCommand prefers the command on the active sheet.
        m_ribbonCommands[command.Id] = command;
      }
      return comList;
    }

    /// <summary>
    /// Invokes a worksheet command with the given ID on the current sheet. This ID is obtained by the
    /// objects returned from GetCurrentWorksheetCommands().
    /// <para/>
    /// If no command exists with the given ID, this call is silently ignored.
    /// </summary>
    /// <param name="id"></param>
    public void InvokeWorksheetCommand(string id)
    {
      RTRibbonCommand command;
      // Ids are only known after a command list has been built, so an id passed before any
      // GetCurrentWorksheetCommands call is ignored.
      if (!m_ribbonCommands.TryGetValue(id, out command))
      {
        return;
      }

      // Prefer the command with this id on the active sheet, since several sheets may share an id.
      RuntimeWorksheet current = m_controller.RuntimeWorksheets.GetActiveWorksheet();
      if (current != null)
      {
        foreach (RTRibbonCommand sheetCommand in current.ComponentManager.RibbonCommands)
        {
          if (sheetCommand.Id == id)
          {
            command = sheetCommand;
            break;
          }
        }
      }

      command.Invoke();
    }

    /// <summary>
    /// This helper allows clients to subscribe to the status viewer event generically.
    /// In the future this could be generalized for different task panes, but for now we only support
    /// the status viewer task pane event.
    /// </summary>
    /// <param name="handler">the handler to invoke when the status viewer show/hide state changes</param>
    public void HookStatusViewerChangedEvent(Action<object, EventArgs> handler)
    {
      // Only the first handler is ever subscribed. Later calls, even with a different handler, do
      // nothing, and the subscription is never removed here.
      if (!m_isStatusViewerChangedEventHooked)
      {
        m_controller.TaskPaneManager.StatusViewerChangedEvent += new EventHandler(handler);
        m_isStatusViewerChangedEventHooked = true;
      }
    }

    /// <summary>
    /// Determines if the status viewer is open or not.
    /// </summary>
    /// <returns>true if the status viewer is open, false if not</returns>
    public bool IsStatusViewerTaskPaneOpen()
    {
      return m_controller.TaskPaneManager.IsStatusViewerTaskPaneOpen();
    }

    private string m_title;
    private bool m_isStatusViewerChangedEventHooked;

    private ExcelController m_controller;
    private ToolbarMenu m_ribbonDef;

    private List<KeyValuePair<WorkbookMethod, string>> m_workbookMethodLabels;
    private Dictionary<RuntimeWorksheet, List<WorksheetCommand>> m_worksheetCommandCache = new Dictionary<RuntimeWorksheet, List<WorksheetCommand>>();
    /// <summary>
    /// All commands seen in any build, keyed by id, across every worksheet.
    /// </summary>
    private Dictionary<string, RTRibbonCommand> m_ribbonCommands = new Dictionary<string, RTRibbonCommand>();
  }

  /// <summary>
  /// Simple outer class that describes the executable commands available on the type-specific context menu.
  /// </summary>
  public struct WorksheetCommand : IEquatable<WorksheetCommand>
  {
    /// <summary>
    /// Create a new worksheet command instance.
    /// </summary>
    internal WorksheetCommand(string id, string label, bool enabled, string tooltip, WorksheetRibbonCommandImage image)
      : this()
    {
      this.Id = id;
      this.Label = label;
      this.Enabled = enabled;
      this.Tooltip = tooltip;
      this.Image = image;
    }    

    /// <summary>
    /// Gets the ID passed into the constructor.
    /// </summary>
    public string Id { get; private set; }

    /// <summary>
    /// Gets the label for this command
    /// </summary>
    public string Label { get; private set; }

    /// <summary>
    /// Gets a value indicating whether or not this command is enabled
    /// </summary>
    public bool Enabled { get; private set; }

    /// <summary>
    /// Gets the tooltip given in the constructor.
    /// </summary>
    public string Tooltip { get; private set; }

    /// <summary>
    /// Provides the command image if any.
    /// </summary>
    public WorksheetRibbonCommandImage Image { get; private set; }

    /// <summary>
    /// Two commands are equal when their ids match ordinally; label, state, tooltip and image are
    /// ignored.
    /// </summary>
    public bool Equals(WorksheetCommand other)
    {
      return string.Equals(Id, other.Id, StringComparison.Ordinal);
    }

    public override bool Equals(object obj)
    {
      return (obj is WorksheetCommand && Equals((WorksheetCommand)obj));
    }

    public static bool operator ==(WorksheetCommand a, WorksheetCommand b)
    {
      return a.Equals(b);
    }

    public static bool operator !=(WorksheetCommand a, WorksheetCommand b)
    {
      return !(a.Equals(b));
    }

    public override int GetHashCode()
    {
      // Hashes only the id, matching Equals; a default instance has a null id and hashes to 0, and
      // two default instances compare equal.
      return (null == Id) ? 0 : Id.GetHashCode();
    }    
  }
}
