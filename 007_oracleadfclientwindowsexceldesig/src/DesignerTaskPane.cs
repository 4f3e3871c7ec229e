/*
 * Shows a task pane for one workbook only while that workbook is active. The Visible setter
 * records the wanted state in m_isVisible. On deactivation the current state is saved and the pane
 * hidden, and on activation the saved state is restored without being changed. Add must run before
 * Visible, Clear or Remove, because they all use the pane it creates.
 */
using oracle.adf.client.windows.excel.common.workbook;
using oracle.adf.client.windows.excel.om.api;

namespace oracle.adf.client.windows.excel.designtime {
  sealed class DesignerTaskPane {
    internal DesignerTaskPane(ExcelWorkbook workbook, OfficeTaskPaneCollection taskPaneCollection) {
      m_workbook         = workbook;
      m_taskPaneCollection = taskPaneCollection;
    }

    internal bool Visible {
      get { return m_taskPane.Visible; }
      set { SetVisibleAndRecord(value); }
    }

    internal void Add(System.Windows.Forms.UserControl control, string title) {
      m_control        = control;
      m_taskPane       = m_taskPaneCollection.Add(control, title);
      // Goes through the recording setter, so the new pane starts visible and is restored as
      // visible on later activations.
      Visible          = true;
      HookEvents();
    }

    internal void Remove(System.Windows.Forms.UserControl control) {
      m_taskPaneCollection.Remove(m_taskPane);
      UnhookEvents();
    }
    
    internal void Clear() {
      // Records hidden, so activating the workbook afterwards keeps the pane hidden; the control
      // itself is also hidden and disabled.
      Visible          = false;
      m_control.Visible  = false;
      m_control.Enabled  = false;
    }

    private void HookEvents() {
      WorkbookEventManager.Instance.AddWorkbookEventHandler(m_workbook,
                                                            WorkbookEventType.Activate,
                                                            HandleWorkbookActivate);

      WorkbookEventManager.Instance.AddWorkbookEventHandler(m_workbook,
                                                            WorkbookEventType.Deactivate,
                                                            HandleWorkbookDeactivate);
    }

    private void UnhookEvents() {
      WorkbookEventManager.Instance.RemoveWorkbookEventHandler(m_workbook,
                                                            WorkbookEventType.Activate,
                                                            HandleWorkbookActivate);

      WorkbookEventManager.Instance.RemoveWorkbookEventHandler(m_workbook,
                                                            WorkbookEventType.Deactivate,
                                                            HandleWorkbookDeactivate);
    }

    private void SetVisibleAndRecord(bool value) {
      SetVisibleOnly(value);
      m_isVisible = value;
    }

    private void SetVisibleOnly(bool value) {
      m_taskPane.Visible = value;
    }

    private void HandleWorkbookActivate(object sender, WorkbookEventArgs e) {
      // Uses SetVisibleOnly so restoring does not overwrite the recorded state.
      SetVisibleOnly(m_isVisible);
    }

    private void HandleWorkbookDeactivate(object sender, WorkbookEventArgs e) {
      // Saves the state the user left before hiding, e.g. a visible pane is hidden now and shown
      // again on the next activation.
      m_isVisible = Visible;

      if (m_isVisible) {
        SetVisibleOnly(false);
      }
    }

    private OfficeTaskPaneCollection m_taskPaneCollection;
    private System.Windows.Forms.UserControl m_control;
    private OfficeTaskPane      m_taskPane;
    private ExcelWorkbook       m_workbook;
    private bool                m_isVisible;
  }
}
