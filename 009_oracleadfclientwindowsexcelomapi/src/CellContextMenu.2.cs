/*
 * Manages a set of buttons on Excel's "Cell" right-click command bar for one workbook, and shows
 * them only while that workbook is active and the selection suits the subclass. Initialize
 * subscribes to application-wide workbook activate and deactivate events. When this workbook
 * becomes active, ActivateContextMenu fetches the command bar, clears and rebuilds the button list
 * through the subclass's AddMenuItems (which calls AddContextMenuItem), hooks the active-workbook
 * events again and sets visibility from the current selection. Visibility is cached in
 * MenuItemsVisible, so the COM buttons are only touched when the wanted state flips. A click
 * passes the button's Tag to the subclass's InvokeCommand, but only when this workbook is active.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Microsoft.Office.Core;
using oracle.adf.client.windows.common.logging;

namespace oracle.adf.client.windows.excel.om.api
{
    public abstract partial class CellContextMenu : common_internal.IEventListener
    {
        /// <summary>
        /// Workbook this menu serves; activate, deactivate and click handling compare against it,
        /// so events for other workbooks do nothing here.
        /// </summary>
        private readonly ExcelWorkbook m_excelWorkbook;
        /// <summary>
        /// Set by InitAndAddItems on each activation; AddContextMenuItem dereferences it, so it
        /// must be set before AddMenuItems runs.
        /// </summary>
        private CommandBar m_contextMenu;

        protected CellContextMenu(ExcelWorkbook wb) => m_excelWorkbook = wb;

        private ExcelApplication Application => m_excelWorkbook.Application;

        /// <summary>
        /// Called on every activation, after the item list is cleared; implementations register
        /// each button by calling AddContextMenuItem.
        /// </summary>
        protected abstract void AddMenuItems();

        /// <summary>
        /// Only called with a non-null selection that is not whole rows or columns; the result
        /// becomes the visibility of all the buttons.
        /// </summary>
        protected abstract bool IsMenuAppropriate(ExcelRange target);

        /// <summary>
        /// Receives the Tag of the clicked button, which is the commandName that was given to
        /// AddContextMenuItem.
        /// </summary>
        protected abstract void InvokeCommand(string commandName);

        /// <summary>
        /// Starts false, matching buttons that are created hidden, so an early request to hide them
        /// returns without any COM call.
        /// </summary>
        private bool MenuItemsVisible { get; set; }

        /// <summary>
        /// Buttons this menu shows and hides; includes buttons it created and buttons it found
        /// already on the bar by Tag.
        /// </summary>
        private readonly List<CommandBarButton> m_componentContextMenuItems = new List<CommandBarButton>();

        /// <summary>
        /// Hooks events first so later activations are seen; if this workbook is already active, no
        /// activate event will come for it, so the menu is activated here directly.
        /// </summary>
        public void Initialize()
        {
            HookEvents();

            if (m_excelWorkbook.Equals(Application.ActiveWorkbook))
            {
                ActivateContextMenu();
            }

            Logger.CommonLogger.LogVerbose("Initialized context menu");
        }
        
        /// <summary>
        /// Re-checks against the application's current selection rather than an event's target.
        /// </summary>
        public void RefreshVisibility()
        {
            ShowContextMenuItemsForSelection(Application.Selection);
        }

        /// <summary>
        /// Handlers are removed before the buttons are hidden; the buttons stay on the bar, hidden.
        /// </summary>
        public void Terminate()
        {
            UnhookEvents();
            DeactivateContextMenu();

            Logger.CommonLogger.LogVerbose("Terminated context menu");
        }

        private void HandleWorksheetActivated(object sender, WorksheetEventArgs e)
        {
            ShowContextMenuItemsForSelection(Application.Selection);
        }

        private void HandleWorksheetDeactivated(object sender, WorksheetEventArgs e)
        {
            // Hides the buttons when a sheet is left; the next activation or selection change
            // works out visibility again.
            ShowComponentContextMenuItems(false);
        }

        private void HandleWorkbookActivate(object sender, WorkbookEventArgs e)
        {
            // Workbook events arrive for every open workbook; only this menu's own workbook is
            // handled.
            if (!m_excelWorkbook.Equals(e.Workbook))
            {
                return;
            }

            ActivateContextMenu();
        }

        private void HandleWorkbookDeactivate(object sender, WorkbookEventArgs e)
        {
            if (!m_excelWorkbook.Equals(e.Workbook))
            {
                return;
            }

            DeactivateContextMenu();
        }

        private void ActivateContextMenu()
        {
            //ensure local hooks cannot be called on themselves, this would crash Excel
            UnhookActiveWorkbookEvents();

            // Re-reads the command bar and rebuilds the button list before visibility is set from
            // the selection below.
            InitAndAddItems();

            HookActiveWorkbookEvents();

            ShowContextMenuItemsForSelection(Application.Selection);
        }

        private void DeactivateContextMenu()
        {
            // Removes the active-workbook hooks so this menu stops reacting, then hides its
            // buttons on the shared bar.
            UnhookActiveWorkbookEvents();
            ShowComponentContextMenuItems(false);
        }

        private void HandleSheetChange(object sender, RangeEventArgs e)
        {
            // it is pretty hard to implement this to refresh only when necessary, just recalculate anyway
            RefreshVisibility();
        }

        private void HandleSheetSelectionChanged(object sender, RangeEventArgs e)
        {
            ShowContextMenuItemsForSelection(e.Target);
        }

        /// <summary>
        /// Returns true when the target covers entire rows or columns, for example after clicking a
        /// column header; the buttons are then hidden without asking the subclass.
        /// </summary>
        private static bool IgnoreSelectionChange(ExcelRange target)
        {
            if (target.IsEntireColumns || target.IsEntireRows)
            {
                // ignore whole rows or columns for performance reasons
                Logger.CommonLogger.LogVerbose("Target contains whole rows or columns. Ignoring event");
                return true;
            }

            return false;
        }

        /// <summary>
        /// cancelDefault is left unchanged. The check compares object references, not Equals, so
        /// the command runs only when the active workbook is the same object as m_excelWorkbook.
        /// </summary>
        private void HandleCommandBarButtonClick(CommandBarButton item, ref bool cancelDefault)
        {
            // calling ActiveWorkbook directly because this is CommandBarButton instance and not currently 
            // accessible via any other event as far as I can tell
            SafeExcelEventHandler.Invoke(delegate
            {
                if (!ReferenceEquals(Application.ActiveWorkbook, m_excelWorkbook))
                {
                    return;
                }

                InvokeCommand(item.Tag);
            });
        }

        private void ShowContextMenuItemsForSelection(ExcelRange selection)
        {
            // A null selection hides the buttons, the same as a whole-row or whole-column
            // selection.
            if (selection == null || IgnoreSelectionChange(selection))
            {
                ShowComponentContextMenuItems(false);
            }
            else
            {
                ShowComponentContextMenuItems(IsMenuAppropriate(selection));
            }
        }

        private void ShowComponentContextMenuItems(bool visible)
        {
            // Skips the COM calls when the state is unchanged, for example on repeated selection
            // changes within a suitable range.
            if (visible == MenuItemsVisible)
            {
                return;
            }

            // The flag is set before the loop, so if a button throws, the flag still holds the new
            // state; the error is logged and the remaining buttons are still updated.
            MenuItemsVisible = visible;

            // Logging !visible as the old value is accurate, because this line is only reached
            // when the state flipped.
            Logger.CommonLogger.LogVerbose("MenuItemsVisible property changed from {0} to {1}", !visible, visible);
            foreach (CommandBarButton item in m_componentContextMenuItems)
            {
                try
                {
                    item.Visible = visible;
                }
                catch (System.Runtime.InteropServices.COMException cex)
                {
                    LogSetVisibleCOMException(item, cex, visible);
                }
            }
        }

        /// <summary>
        /// Looks for a button whose Tag equals commandName (FindControl's third argument),
        /// including hidden ones, and reuses it so repeated activations add no duplicates.
        /// Otherwise it adds a temporary button (last Add argument true) that shows only its
        /// caption.
        /// </summary>
        protected void AddContextMenuItem(string commandName, string caption)
        {
            var item = m_contextMenu.FindControl(MsoControlType.msoControlButton, Missing.Value, commandName, false, false) as CommandBarButton;
            if (item != null)
            {
                m_componentContextMenuItems.Add(item);
                Logger.CommonLogger.LogVerbose("Found existing cell context menu item: {0}", commandName);
                return;
            }

            item = m_contextMenu.Controls.Add(MsoControlType.msoControlButton, Missing.Value, Missing.Value, Missing.Value, true) as CommandBarButton;
            item.Tag       = commandName;
            item.Caption   = caption;
            item.Style     = MsoButtonStyle.msoButtonCaption;
            // New buttons start hidden; ShowComponentContextMenuItems turns them on when the
            // selection suits.
            item.Visible   = false;
            m_componentContextMenuItems.Add(item);

            Logger.CommonLogger.LogVerbose("Added new cell context menu item: {0}", commandName);
        }

        private void InitAndAddItems()
        {
            // "Cell" is Excel's built-in right-click menu for cells, shared by all open workbooks.
            m_contextMenu = Application.InteropApplication.CommandBars["Cell"];
            m_componentContextMenuItems.Clear();
            AddMenuItems();
        }

        private static void LogSetVisibleCOMException(CommandBarButton item, System.Runtime.InteropServices.COMException cex, bool visible)
        {
            // Without verbose logging only a short warning is written; the verbose path reads the
            // button again, which may itself fail.
            if (!Logger.CommonLogger.IsVerbose)
            {
                Logger.CommonLogger.LogWarning(cex, "Unable to set CommandBarButton.Visible = {0}", visible);
                return;
            }

            string commandTag = "UNKNOWN";
            string currentVisible = "UNKNOWN";
            try
            {
                // Both reads go back to COM and can throw; on failure the placeholders "UNKNOWN"
                // are logged instead.
                commandTag = item.Tag;
                currentVisible = item.Visible.ToString(CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                // ignore any issues in logging this info, this has been seen to intermittently fail
            }

            Logger.CommonLogger.LogWarning(cex, "Unable to set CommandBarButton.Visible = {0} for command: {1} (get CommandBarButton.Visible = {2})",
                visible, commandTag, currentVisible);
        }

        #region Event Hooking

        /// <summary>
        /// Guards against subscribing twice, which would run each handler twice per event.
        /// </summary>
        private bool EventsHooked { get; set; }

        public void HookEvents()
        {
            if (EventsHooked)
            {
                return;
            }

            Application.WorkbookActivated += HandleWorkbookActivate;
            Application.WorkbookDeactivated += HandleWorkbookDeactivate;
            EventsHooked = true;
        }

        public void UnhookEvents()
        {
            // Active-workbook events are unhooked even when the application events were never
            // hooked.
            UnhookActiveWorkbookEvents();

            if (!EventsHooked)
            {
                return;
            }

            Application.WorkbookActivated -= HandleWorkbookActivate;
            Application.WorkbookDeactivated -= HandleWorkbookDeactivate;
            EventsHooked = false;
        }

        private bool ActiveWorkbookEventsHooked { get; set; }
        #endregion
    }
}
