/*
 * Hooks Excel's formula-bar editor, an EXCEL< child found directly under the main Excel window. It
 * re-reads edit mode whenever that window gains or loses keyboard focus.
 */
using System;
using System.Windows.Forms;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.ui;

namespace oracle.adf.client.windows.excel.om.api.windows
{
  internal sealed class FunctionEditWindow : NativeExcelWindow
  {
    private const int WM_SETFOCUS = 0x0007;
    private const int WM_KILLFOCUS = 0x0008;

    // Constructor for a function edit window (class = "EXCEL<")
    internal FunctionEditWindow(ExcelApplication app) : base(app, "EXCEL<")
    {
    }

    protected override IntPtr GetParentWindow()
    {
      // Unlike the cell editor, this window is searched for without an intermediate desktop
      // window.
      return ParentWindow.GetInstance.Handle;
    }

    protected override void WndProc(ref Message m)
    {
      base.WndProc(ref m);
      switch (m.Msg)
      {
        case WM_SETFOCUS:
          UpdateEditMode();
          break;
        case WM_KILLFOCUS:
          UpdateEditMode();
          break;
      }
    }
  }
}
