/*
 * Hooks Excel's in-cell editor, found as an EXCEL6 child of the XLDESK window under the main Excel
 * window. It re-reads edit mode whenever that window's position, size or style changes.
 */
using System;
using System.Windows.Forms;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.ui;

namespace oracle.adf.client.windows.excel.om.api.windows
{
  internal sealed class CellEditWindow : NativeExcelWindow
  {
    private const int WM_WINDOWPOSCHANGED = 0x0047;
    private const int WM_STYLECHANGED = 0x007D;

    // Constructor for a cell edit window (class = "EXCEL6")
    internal CellEditWindow(ExcelApplication app) : base(app, "EXCEL6")
    {
    }

    protected override IntPtr GetParentWindow()
    {
      return FindWindowEx(ParentWindow.GetInstance.Handle, IntPtr.Zero, "XLDESK", string.Empty);
    }

    protected override void WndProc(ref Message m)
    {
      // The base handler runs first, so the window handles the message normally before edit mode
      // is checked.
      base.WndProc(ref m);

      switch (m.Msg)
      {
        case WM_WINDOWPOSCHANGED:
          UpdateEditMode();
          break;
        case WM_STYLECHANGED:
          UpdateEditMode();
          break;
      }
    }
  }
}
