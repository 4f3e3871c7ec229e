/*
 * Base of the small popup forms that edit one worksheet cell in place (the date picker of
 * InputDateDialog). It keeps the range the popup was opened for, places the form at the mouse
 * position inside the screen's working area, and closes the form when it loses focus, when the
 * user presses Escape, or when the selection in Excel changes. UnhookEvents lets a subclass write
 * into the range without that write closing the form first; it is also called once the form has
 * closed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.excel.om.api;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
  internal class PopupFormDialog : Form
  {
    internal PopupFormDialog(ExcelRange range)
    {
      if (range == null)
        throw new ArgumentNullException("range");

      m_range = range;
      ExcelApplication.Instance.SheetSelectionChange += HandleSheetSelectionChange;
      Deactivate += HandleDeactivate;
      m_eventsHooked = true;
    }

    /// <summary>
    /// Stops closing the form on selection changes and on loss of focus. Calling it again does
    /// nothing.
    /// </summary>
    protected void UnhookEvents()
    {
      if (!m_eventsHooked)
        return;

      ExcelApplication.Instance.SheetSelectionChange -= HandleSheetSelectionChange;
      Deactivate -= HandleDeactivate;
      m_eventsHooked = false;
    }

    protected override void OnLoad(EventArgs e)
    {
      // Opens where the user pointed at the cell, moved back inside the working area when the
      // form would reach past its right or bottom edge.
      Rectangle area = Screen.FromPoint(Cursor.Position).WorkingArea;
      int x = Math.Max(area.Left, Math.Min(Cursor.Position.X, area.Right - Width));
      int y = Math.Max(area.Top, Math.Min(Cursor.Position.Y, area.Bottom - Height));
      Location = new Point(x, y);
      base.OnLoad(e);
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
      if (e.KeyCode == Keys.Escape)
      {
        e.Handled = true;
        Close();
        return;
      }
      base.OnKeyDown(e);
    }

    protected override void OnFormClosed(FormClosedEventArgs e)
    {
      UnhookEvents();
      base.OnFormClosed(e);
    }

    private void HandleSheetSelectionChange(object sender, RangeEventArgs e)
    {
      SafeEventHandler.Invoke(() =>
      {
        Logger.CommonLogger.LogVerbose("Selection changed, closing popup for: {0}", m_range);
        Close();
      });
    }

    private void HandleDeactivate(object sender, EventArgs e)
    {
      SafeEventHandler.Invoke(Close);
    }

    /// <summary>
    /// The cell the popup edits.
    /// </summary>
    protected readonly ExcelRange m_range;

    private bool m_eventsHooked;
  }
}
