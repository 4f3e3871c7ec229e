using oracle.adf.client.windows.excel.common.workbook;
using oracle.adf.client.windows.excel.om.api;
using System;
using System.Windows.Forms;

namespace oracle.adf.client.windows.excel.designtime
{
  internal sealed class DesignerTaskPane
  {
    internal DesignerTaskPane(ExcelWorkbook workbook)
    {
      m_workbook = workbook;
    }

    internal bool Visible
    {
      get
      {
        return !WorkbookDesigner.UnitTestModeEnabled && m_taskPane.Visible;
      }
      set
      {
        SetVisibleAndRecord(value);
      }
    }

    internal void Add(UserControl control, string title)
    {
      if (WorkbookDesigner.UnitTestModeEnabled)
      {
        return;
      }

      m_taskPane = ExcelApplication.Instance.TaskPanes.Add(control, title);
      Visible = true;
      HookEvents();
    }

    internal void Remove()
    {
      try
      {
        ExcelApplication.Instance.TaskPanes.Remove(m_taskPane);
        m_taskPane.Dispose();
      }
      catch (ObjectDisposedException)
      {
        // nothing to do
        // this could happen if the external designer window is closed first, which can
        // occur using the keyboard shortcuts, or if user selects all cells and deletes
      }
      finally
      {
        m_taskPane = null;
      }

      UnhookEvents();
    }

    private void HookEvents()
    {
      WorkbookEventManager.Instance.AddWorkbookEventHandler(
        m_workbook, 
        WorkbookEventType.Activate, 
        HandleWorkbookActivate);
      WorkbookEventManager.Instance.AddWorkbookEventHandler(
        m_workbook,
        WorkbookEventType.Deactivate, 
        HandleWorkbookDeactivate);
    }

    private void UnhookEvents()
    {
      WorkbookEventManager.Instance.RemoveWorkbookEventHandler(
        m_workbook, 
        WorkbookEventType.Activate, 
        HandleWorkbookActivate);
      WorkbookEventManager.Instance.RemoveWorkbookEventHandler(
        m_workbook,
        WorkbookEventType.Deactivate, 
        HandleWorkbookDeactivate);
    }

    private void SetVisibleAndRecord(bool value)
    {
      SetVisibleOnly(value);
      m_isVisible = value;
    }

    private void SetVisibleOnly(bool value)
    {
      if (WorkbookDesigner.UnitTestModeEnabled)
      {
        return;
      }

      m_taskPane.Visible = value;
    }

    private void HandleWorkbookActivate(object sender, WorkbookEventArgs e)
    {
      // VSTO bug with Workbook.WindowActivate not always being fired
      // work around by setting visibility based on recorded value whenever
      // designer workbook is activated, there are minimal extra calls to
      // make when the Activate event does fire

      // also, VSTO sets Window property to null after the workbook is activated,
      // a second Activate event is not fired, meaning the task pane would not be
      // visible if set within the Activated event handler
      SetVisibleOnly(m_isVisible);
    }

    private void HandleWorkbookDeactivate(object sender, WorkbookEventArgs e)
    {
      // record visibility in deactivate because visibility can change after the
      // deactivated event is fired
      m_isVisible = Visible;
      if (m_isVisible)
      {
        // clear visibility for deactivation so task pane will not show in other workbooks
        SetVisibleOnly(false);
      }
    }

    // using OfficeTaskPane to contain IHM control
    private OfficeTaskPane m_taskPane;
    private ExcelWorkbook m_workbook;

    // keep track of visible state separately
    // help work around VSTO bug with Workbook.WindowActivate event
    private bool m_isVisible;
  }
}
