/*
 * Builds one runtime component per cell component definition in the worksheet's definition cache,
 * choosing the runtime class from the definition type, skipping Web UI buttons and throwing on any
 * other unknown type. Table components are also kept in a separate list, and cell lists in
 * FormLists. The collection fans out binding, data transfer, UI initialization, time zone
 * handling, event hooking and Terminate to every component. Bind and HookEvents hook the change
 * tracker's change event only if at least one component needs it. Sheet-to-model transfer defers
 * lists that depend on another LOV until all other components are done.
 */
using System;
using System.Collections.Generic;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common_internal;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.compdef.cache;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.worksheet;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
  /// <summary>
  /// Holds and manages runtime component instances.
  /// </summary>
  internal sealed class RTComponentCollection : IBindable, ITimeZoneSensitive, IEventListener
  {
    /// <summary>
    /// Creates a new <code>RTComponentCollection</code>.
    /// </summary>
    /// <param name="runtimeWorksheet">runtime worksheet instance</param>
    internal RTComponentCollection(RuntimeWorksheet runtimeWorksheet)
    {
      if (runtimeWorksheet == null)
      {
        throw new ArgumentNullException("runtimeWorksheet");
      }
      m_runtimeWorksheet = runtimeWorksheet;
      // Read once here, so later changes to the worksheet setting do not affect
      // ShouldHookChangeEventForComponent.
      m_dataValidationEnabled = m_runtimeWorksheet.IsDataEntryValidationEnabled;
      
      FormLists = new List<RTCellList>();
      foreach (CellComponentDefCache defCache in m_runtimeWorksheet.DefCache.AllComponents)
      {
        RTCellComponent component;
        if (defCache is CellInputTextDefCache)
        {
          component = new RTCellInputText(runtimeWorksheet,defCache as CellInputTextDefCache);
        }
        else if (defCache is CellInputDateDefCache)
        {
          component = new RTCellInputDate(runtimeWorksheet,defCache as CellInputDateDefCache);
        }
        else if (defCache is CellListDefCache)
        {
          component = new RTCellList(runtimeWorksheet,defCache as CellListDefCache);
          // Cell lists also go into FormLists, besides the general component list.
          FormLists.Add(component as RTCellList);
        }
        else if (defCache is CellLabelDefCache)
        {
          component = new RTCellLabel(runtimeWorksheet,defCache as CellLabelDefCache);
        }
        else if (defCache is CellOutputTextDefCache)
        {
          component = new RTCellOutputText(runtimeWorksheet,defCache as CellOutputTextDefCache);
        }
        else if (defCache is ButtonDefCache)
        {
          // this is a Web UI button, which is not supported in the Excel Runtime
          continue;
        }
        else if (defCache is ReadOnlyTableDefCache)
        {
          component = new RTReadOnlyTable(runtimeWorksheet,defCache as ReadOnlyTableDefCache);
          // Both table kinds go into the table list as well as the component list, so Tables is
          // always a subset of Items.
          m_tableComponents.Add(component as RTBaseTable);
        }
        else if (defCache is TableDefCache)
        {
          component = new RTTable(runtimeWorksheet,defCache as BaseTableDefCache);
          m_tableComponents.Add(component as RTBaseTable);
        }
        else if (defCache is CellImageDefCache)
        {
          component = new RTCellImage(runtimeWorksheet,defCache as CellImageDefCache);
        }
        else
        {
          // Any definition type not listed aborts construction of the whole collection.
          throw new NotSupportedException("Unexpected component type: "+defCache.GetType());
        }
        m_components.Add(component);
      }
    }

    /// <summary>
    /// Gets the table components.
    /// </summary>
    /// <value>
    /// the table components
    /// </value>
    internal IEnumerable<RTBaseTable> Tables => m_tableComponents;

    /// <summary>
    /// Gets the components.
    /// </summary>
    /// <value>
    /// the components
    /// </value>
    internal IEnumerable<RTCellComponent> Items => m_components;

    /// <summary>
    /// Binds this runtime component value instance to the given definition object.
    /// </summary>
    public void Bind()
    {
      bool needHookChangeEvent = false;
      foreach (RTCellComponent component in Items)
      {
        component.Bind();
        // The OR accumulates over all components, so a single component that needs the change
        // event is enough to hook it once.
        needHookChangeEvent |= ShouldHookChangeEventForComponent(component);
      }
      // Dependent LOVs are set up only after every component has been bound.
      m_runtimeWorksheet.ListManager.SetupDependentLOVs();

      if (needHookChangeEvent)
      {
        m_runtimeWorksheet.ChangeTracker.HookChangeEvent();
      }
    }

    public bool TransferSheetDataToModel(bool changesOnly)
    {
      // Filled by AddOrderedDependency so that lists come out in dependency order.
      List<RTList> sortedLists = new List<RTList>();
      var retVal = false;

      foreach (RTCellComponent component in Items) //binding happens in Bind()
      {
        var cellList = component as RTCellList;
        // Lists that depend on another LOV are skipped here and transferred in the second loop,
        // after every other component.
        if (cellList != null && cellList.List.DependsOnLov != null)
        {
          RTList.AddOrderedDependency(sortedLists, cellList.List);
          continue;
        }
        // The non-short-circuiting |= still transfers every component. The result is true if any
        // transfer returned true.
        retVal |= component.TransferSheetDataToModel(changesOnly);
      }
      foreach (RTList sortedList in sortedLists)
      {
        var cellList = sortedList.Owner as RTCellList;
        retVal |= cellList.TransferSheetDataToModel(changesOnly);
      }
      return retVal;
    }

    public void TransferModelDataToSheet()
    {
      UpdateComponents(true);
    }

    public void InitializeUI()
    {
      Logger.CommonLogger.LogVerbose("{0}: initializing worksheet components UI",
                                     m_runtimeWorksheet.WorksheetName);

      UpdateComponents(false);
    }

    internal void Terminate()
    {
      foreach (RTCellComponent component in Items)
      {
        component.Terminate();
      }
    }

    public TzSensitivity CheckTzSensitivity()
    {
      //loop till you find the first component that is Tz sensitive
      foreach (RTCellComponent component in Items)
      {
        // Returns on the first sensitive component. Insensitive means no component reported
        // sensitivity.
        if ((component is ITimeZoneSensitive) && (((ITimeZoneSensitive)component).CheckTzSensitivity() == TzSensitivity.IsSensitive))
        {
          Logger.CommonLogger.LogVerbose("component: {0} is time zone sensitive",component.Id);
          return TzSensitivity.IsSensitive;
        }
      }
      return TzSensitivity.Insensitive;
    }

    public void ConvertTimeZoneSensitiveData(TimeZoneInfo previous, TimeZoneInfo current)
    {
      foreach (RTCellComponent component in Items)
      {
        if (component is ITimeZoneSensitive)
        {
          ((ITimeZoneSensitive)component).ConvertTimeZoneSensitiveData(previous, current);
        }
      }
    }

    /// <summary>
    /// Turns off screen updating and calculation for the duration and restores each in finally only
    /// if it was on before. UpdateSheetSize runs even when a component throws.
    /// </summary>
    private void UpdateComponents(bool transferModelData)
    {
      bool screenUpdating = false;
      bool enableCalculation = false;
      try
      {
        screenUpdating = ExcelApplication.Instance.ScreenUpdating;
        if (screenUpdating)
        {
          ExcelApplication.Instance.ScreenUpdating = false;
        }
        // The assignment records the prior setting and tests it in one step.
        if (enableCalculation = m_runtimeWorksheet.Worksheet.EnableCalculation)
        {
          m_runtimeWorksheet.Worksheet.EnableCalculation = false;
        }

        //ensure formlists validated
        m_runtimeWorksheet.ListManager.InitializeFormLists();

        foreach (RTCellComponent component in Items)
        {
          if (transferModelData)
          {
            // True when called from TransferModelDataToSheet and false when called from
            // InitializeUI.
            component.TransferModelDataToSheetWrapEx();
          }
          else
          {
            component.InitializeUI();
          }
        }
      }
      finally
      {
        if (screenUpdating)
        {
          ExcelApplication.Instance.ScreenUpdating = true;
        }
        if (enableCalculation)
        {
          m_runtimeWorksheet.Worksheet.EnableCalculation = true;
        }
        m_runtimeWorksheet.ChangeTracker.UpdateSheetSize();
      }
    }

    /// <summary>
    /// Tables always need the change event. Input components need it only with validation enabled,
    /// and any component needs it when its tooltip has an expression.
    /// </summary>
    private bool ShouldHookChangeEventForComponent(RTCellComponent component)
    {
      if (component is RTBaseTable) return true;
      if (m_dataValidationEnabled && component is RTCellInputComponent) return true;
      if (component.Tooltip != null && component.Tooltip.TooltipExpr != null) return true;
      return false;
    }

    public void HookEvents()
    {
      bool needHookChangeEvent = false;
      foreach (var component in Items)
      {
        if (component as IEventListener != null)
          (component as IEventListener).HookEvents();
        needHookChangeEvent |= ShouldHookChangeEventForComponent(component);
      }
      if (needHookChangeEvent)
      {
        m_runtimeWorksheet.ChangeTracker.HookChangeEvent();
      }
    }

    public void UnhookEvents()
    {
      foreach (var component in Items)
      {
        if (component as IEventListener != null)
          (component as IEventListener).UnhookEvents();
      }
      // Unhooked unconditionally, whether or not HookEvents hooked it.
      m_runtimeWorksheet.ChangeTracker.UnhookChangeEvent();
    }

    private RuntimeWorksheet m_runtimeWorksheet;
    private List<RTCellComponent> m_components = new List<RTCellComponent>();
    private List<RTBaseTable> m_tableComponents = new List<RTBaseTable>();
    internal List <RTCellList> FormLists { get; set; }
    private bool m_dataValidationEnabled;
  }
}
