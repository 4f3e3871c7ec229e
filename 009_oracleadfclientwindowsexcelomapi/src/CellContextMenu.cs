/*
 * Shows a component's own buttons on the shared cell right-click menu only while its workbook is
 * active and only for targets the component accepts. Construction finds or adds the buttons
 * through the subclass's AddMenuItems and subscribes to application workbook activation.
 * Activation hooks per-workbook events, while deactivation unhooks them and hides the buttons.
 * HandleSheetBeforeRightClick sets visibility from IsMenuAppropriate, and
 * HandleCommandBarButtonClick passes a button's tag to InvokeCommand only while this workbook is
 * active; AddContextMenuItem joins it to each button's Click. Terminate unhooks everything, the
 * Click handlers too, and hides the buttons but leaves them on the menu.
 */
using System;
using System.Collections.Generic;
using Microsoft.Office.Core;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common_internal;
using Microsoft.Office.Interop.Excel;

namespace oracle.adf.client.windows.excel.om.api
{
    /// <summary>
    /// Base class for all cell context menus.
    /// 
    /// </summary>
    public abstract partial class CellContextMenu : IEventListener
    {
        /// <summary>
        /// Holds the buttons this instance controls, whether created here or found already on the
        /// menu; visibility changes apply to all of them.
        /// </summary>
        private List<CommandBarButton> m_componentContextMenuItems;
        private ExcelWorkbook m_excelWorkbook;
        /// <summary>
        /// This is the application-wide "Cell" command bar, shared by every open workbook, which is
        /// why the handlers check the workbook before acting.
        /// </summary>
        private CommandBar m_contextMenu;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="wb"></param>
        protected CellContextMenu(ExcelWorkbook wb)
        {
            m_excelWorkbook = wb;
            // Initialize calls the abstract AddMenuItems from this base constructor, before the
            // derived constructor body runs, so overrides cannot rely on fields that body sets.
            Initialize();
        }

        /// <summary>
        /// Adds menu items to the component's context menu. All Components must implement this
        /// to add their menu items on inialize.
        /// </summary>
        protected abstract void AddMenuItems();

        /// <summary>
        /// Determines if the component's context menu is appropriate for the current target
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        protected abstract bool IsMenuAppropriate(ExcelRange target);

        /// <summary>
        /// Invokes the command behind the menuitem by the commandName(tag) specified.
        /// </summary>
        /// <param name="commandName"></param>
        protected abstract void InvokeCommand(string commandName);

        /// <summary>
        /// Internal initialization
        /// </summary>
        private void Initialize()
        {
            m_contextMenu = ExcelApplication.Instance.InteropApplication.CommandBars["Cell"];
            m_componentContextMenuItems = new List<CommandBarButton>();
            // Must follow the two assignments above, since AddContextMenuItem uses both the
            // command bar and the button list.
            AddMenuItems();
            HookEvents();

            // A menu created for the workbook that is already active gets no activation event, so
            // it is activated here directly.
            if (m_excelWorkbook.Equals(ExcelApplication.Instance.ActiveWorkbook))
            {
                ActivateContextMenu();
            }

            Logger.CommonLogger.LogVerbose("Initialized context menu");
        }

        /// <summary>
        /// Call to unhook any outstanding handlers
        /// </summary>
        public void Terminate()
        {
            UnhookEvents();
            // Unhooking first stops further activation events; DeactivateContextMenu then hides
            // the buttons, which stay on the command bar.
            DeactivateContextMenu();
            // A later menu for the same workbook reuses the buttons and joins its own handler.
            foreach (CommandBarButton item in m_componentContextMenuItems)
            {
                item.Click -= HandleCommandBarButtonClick;
            }

            Logger.CommonLogger.LogVerbose("Terminated context menu");
        }

        /// <summary>
        /// Activate context menu if the given workbook is the same as the one associated
        /// with this menu
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleWorkbookActivate(object sender, WorkbookEventArgs e)
        {
            // Activation events arrive for every workbook, so those for other workbooks are
            // ignored.
            if (!m_excelWorkbook.Equals(e.Workbook))
            {
                return;
            }

            ActivateContextMenu();
        }

        /// <summary>
        /// Deactivate context menu if the given workbook is the same as the one associated
        /// with this menu
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleWorkbookDeactivate(object sender, WorkbookEventArgs e)
        {
            if (!m_excelWorkbook.Equals(e.Workbook))
            {
                return;
            }

            DeactivateContextMenu();
        }

        /// <summary>
        /// Hook up event listeners on activation of the context menu
        /// </summary>
        private void ActivateContextMenu()
        {
            // Only hooks the per-workbook handlers; button visibility is not changed here.
            HookActiveWorkbookEvents();
        }

        /// <summary>
        /// Unhook event listeners on deactivation of the context menu and
        /// hide the component context menu items
        /// </summary>
        private void DeactivateContextMenu()
        {
            UnhookActiveWorkbookEvents();
            // The buttons are hidden on deactivation so the shared menu does not offer this
            // component's commands in another workbook.
            ShowComponentContextMenuItems(false);
        }

        /// <summary>
        /// Handles sheet before right click event to enable/disable this menu items
        /// in the context menu.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleSheetBeforeRightClick(object sender, RangeEventArgs e)
        {
            // An ignored click leaves the buttons as the previous right-click set them.
            if (IgnoreRightClick(sender, e.Target))
            {
                return;
            }

            ShowComponentContextMenuItems(IsMenuAppropriate(e.Target));
        }

        /// <summary>
        ///   Determines whether a right-click worksheet event should be ignored.
        /// </summary>
        /// <param name="sender">event source</param>
        /// <param name="target">worksheet change event target</param>
        /// <returns>true if the event should be ignored, false otherwise</returns>
        private bool IgnoreRightClick(object sender, ExcelRange target)
        {
            // Example: a target of C:C or 3:3 has IsEntireColumns or IsEntireRows true and is
            // ignored, while a target of C3:D4 goes on to IsMenuAppropriate.
            if (target.IsEntireColumns || target.IsEntireRows)
            {
                Logger.CommonLogger.LogVerbose("Target contains whole rows or columns. Ignoring event");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Handles the menu item click
        /// </summary>
        /// <param name="item"></param>
        /// <param name="cancelDefault"></param>
        private void HandleCommandBarButtonClick(CommandBarButton item, ref bool cancelDefault)
        {
            SafeExcelEventHandler.Invoke(delegate
            {
                ExcelWorkbook activeWorkbook = ExcelApplication.Instance.ActiveWorkbook;
                // Since AddContextMenuItem reuses a button with the same tag, one button can serve
                // the menus of several workbooks. Only the instance whose workbook is active acts
                // on a click.
                if (activeWorkbook != m_excelWorkbook)
                {
                    return;
                }

                // The tag is the command name given to AddContextMenuItem, which the subclass maps
                // to an action.
                InvokeCommand(item.Tag);
            });
        }

        /// <summary>
        /// Toggles the visibility of the component context menu items to the
        /// passed in visibility
        /// </summary>
        /// <param name="visible"></param>
        private void ShowComponentContextMenuItems(bool visible)
        {
            foreach (CommandBarButton item in m_componentContextMenuItems)
            {
                item.Visible = visible;
            }
            Logger.CommonLogger.LogVerbose("Cell context menu items: Visible = " + visible);
        }

        /// <summary>
        /// Add a context menu item to the context menu.
        /// </summary>
        /// <param name="commandName">tag for the context menu item. Usually the command name of the command</param>
        /// <param name="caption">context menu item caption</param>
        protected void AddContextMenuItem(string commandName, string caption)
        {
            // Searches the top level of the bar for a button with this tag among both visible and
            // hidden controls. An existing button, possibly left by another instance, is reused
            // rather than duplicated and keeps its current caption.
            CommandBarButton item = m_contextMenu.FindControl(MsoControlType.msoControlButton, Type.Missing, commandName, false, false) as CommandBarButton;

            if(item != null)
            {
                item.Click += HandleCommandBarButtonClick;
                m_componentContextMenuItems.Add(item);
                return;
            }

            // The last argument makes the button temporary, so Office drops it when the
            // application closes instead of saving it with the command bar.
            item = m_contextMenu.Controls.Add(MsoControlType.msoControlButton, Type.Missing, Type.Missing, Type.Missing, true) as CommandBarButton;

            item.Tag = commandName;
            item.Caption = caption;
            item.Style = MsoButtonStyle.msoButtonCaption;
            item.Click += HandleCommandBarButtonClick;
            m_componentContextMenuItems.Add(item);

            Logger.CommonLogger.LogVerbose("Added cell context menu item: {0}", commandName);
        }

        #region Event Hooks

        /// <summary>
        /// Guards against subscribing the same handlers twice, which would make each handler run
        /// twice per event.
        /// </summary>
        private bool EventsHooked { get; set; }

        /// <summary>
        /// Hook up event listeners
        /// </summary>
        public void HookEvents()
        {
            if (EventsHooked)
            {
                return;
            }

            ExcelApplication excelApp = ExcelApplication.Instance;
            excelApp.WorkbookActivated += HandleWorkbookActivate;
            excelApp.WorkbookDeactivated += HandleWorkbookDeactivate;

            EventsHooked = true;
        }

        /// <summary>
        /// Unhook event listeners
        /// </summary>
        public void UnhookEvents()
        {
            // Runs before the guard, so per-workbook handlers are removed even when the
            // application-level ones are not hooked.
            UnhookActiveWorkbookEvents();

            if (!EventsHooked)
            {
                return;
            }

            ExcelApplication excelApp = ExcelApplication.Instance;
            excelApp.WorkbookActivated -= HandleWorkbookActivate;
            excelApp.WorkbookDeactivated -= HandleWorkbookDeactivate;

            EventsHooked = false;
        }

        private bool ActiveWorkbookEventsHooked { get; set; }

        /// <summary>
        /// Hooks the right-click handler on this menu's workbook while it is active.
        /// </summary>
        private void HookActiveWorkbookEvents()
        {
            if (ActiveWorkbookEventsHooked)
            {
                return;
            }

            m_excelWorkbook.SheetBeforeRightClick += HandleSheetBeforeRightClick;
            ActiveWorkbookEventsHooked = true;
        }

        /// <summary>
        /// Unhooks what HookActiveWorkbookEvents hooked.
        /// </summary>
        private void UnhookActiveWorkbookEvents()
        {
            if (!ActiveWorkbookEventsHooked)
            {
                return;
            }

            m_excelWorkbook.SheetBeforeRightClick -= HandleSheetBeforeRightClick;
            ActiveWorkbookEventsHooked = false;
        }

        #endregion
    }
}
