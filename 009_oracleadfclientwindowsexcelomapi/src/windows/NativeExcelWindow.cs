/*
 * Base class for hooks on Excel's native child windows. The constructor asks the subclass for a
 * parent handle, finds the named child window class under it, and subclasses that window.
 * UpdateEditMode reports Excel's current edit state to the shared EditModeHelper through
 * SafeEventHandler.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using oracle.adf.client.windows.common;

namespace oracle.adf.client.windows.excel.om.api.windows
{
  internal abstract class NativeExcelWindow : NativeWindow, IDisposable
  {
    private ExcelApplication m_application;

    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    protected static extern IntPtr FindWindowEx(IntPtr hWnd, IntPtr hChild, string strClassName, string strName);

    protected NativeExcelWindow(ExcelApplication app, string childWindowName)
    {
      m_application = app;
      // GetParentWindow is called virtually during base construction, before derived constructors
      // run, so overrides must not rely on fields of the subclass.
      IntPtr parentWindow = GetParentWindow();
      IntPtr handle = parentWindow != IntPtr.Zero ? FindWindowEx(parentWindow, IntPtr.Zero, childWindowName, string.Empty) : IntPtr.Zero;
      // If either the parent or the child is not found, no handle is assigned and the hook never
      // receives messages.
      if (handle != IntPtr.Zero)
      {
        AssignHandle(handle);
      }
    }

    ~NativeExcelWindow()
    {
      if (Handle != IntPtr.Zero)
      {
        ReleaseHandle();
      }
    }

    public void Dispose()
    {
      if (Handle != IntPtr.Zero)
      {
        ReleaseHandle();
      }
      GC.SuppressFinalize(this);
    }

    protected abstract IntPtr GetParentWindow();

    protected void UpdateEditMode()
    {
      SafeEventHandler.Invoke(
        delegate
        {
          m_application.WorksheetThreadHelper.EditModeHelper.SetEditMode(m_application.IsEditMode());
        });
    }
  }
}
