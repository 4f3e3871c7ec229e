/*
 * Adds a single right-click entry to cells of integrated worksheets that runs the action set of
 * the clickable component under the cell. The base menu calls AddMenuItems to register the entry
 * under a command name, asks IsMenuAppropriate with the right-clicked range whether to offer it,
 * and passes the chosen name back to InvokeCommand. InvokeCommand then dispatches to
 * InvokeActionSet, which looks the component up again from the active range rather than from the
 * right-clicked one.
 */
using System;
using System.Windows.Forms;

using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.uicomponent;

namespace oracle.adf.client.windows.excel.runtime
{
    /// <summary>
    /// Implements the runtime menu options for ADFdi-enabled worksheets.
    /// </summary>
    internal sealed class RuntimeCellContextMenu
        : CellContextMenu
    {

        #region Constants

        /// <summary>
        /// Internal command name that ties the menu entry added in AddMenuItems to the dispatch in
        /// InvokeCommand; both must use this same value or the entry will throw when chosen.
        /// </summary>
        private const string InvokeActionSetCommand = "_adfdi_InvokeActionSetCommand";
        #endregion Constants

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RuntimeCellContextMenu"/> class.
        /// </summary>
        internal RuntimeCellContextMenu(ExcelController controller)
            : base(controller.Workbook)
        {
            // Kept so each check asks the controller for the active integrated worksheet at the
            // moment of use, rather than holding on to one sheet.
            Controller = controller;
        }

        #endregion Constructors

        #region Properties

        #region ExcelController

        /// <summary>
        /// Gets or sets the excel controller.
        /// </summary>
        /// <value>The excel controller.</value>
        private ExcelController Controller
        {
            get;
            set;
        }

        #endregion ExcelController

        #endregion Properties

        #region Methods

        #region InvokeCommand

        /// <summary>
        /// Invokes the command that is associated with the name corresponding
        /// to the value parameter.
        /// </summary>
        /// <param name="commandName">The command displayed as a menu option.</param>
        protected override void InvokeCommand(string commandName)
        {
            // Only the one name registered in AddMenuItems is expected here; any other name throws
            // ArgumentOutOfRangeException with that name as the actual value.
            switch (commandName)
            {
                case InvokeActionSetCommand:
                    InvokeActionSet();
                    break;

                default:
                    throw new ArgumentOutOfRangeException("commandName", commandName);
            }
        }

        #endregion InvokeCommand

        #region AddMenuItems

        /// <summary>
        /// Appends specified items to the right-click context menu.
        /// </summary>
        protected override void AddMenuItems()
        {
            AddContextMenuItem(InvokeActionSetCommand,
                res.RTResources.ContextMenuInvokeActionSet);
        }

        #endregion AddMenuItems

        #region IsMenuAppropriate

        /// <summary>
        /// Determines whether the context menu enabler is appropriate
        /// to the input ExcelRange (target).
        /// </summary>
        /// <returns>true, if the context menu enabler is appropriate;
        /// otherwise false.</returns>
        protected override bool IsMenuAppropriate(
            ExcelRange target
            )
        {
            // A null result means the active sheet is not an integrated one, so the entry is not
            // offered.
            DIWorksheet activeSheet = Controller.GetActiveDIWorksheet();

            if (activeSheet == null)
            {
                Logger.CommonLogger.LogVerbose(
                    "Cannot obtain active worksheet.");
                return false;
            }

            RTClickableComponent clickableComponent
                    = activeSheet.GetClickableComponent(target);
            // The entry is offered only when the range maps to a clickable component and that
            // component reports an enabled action set for this exact range; a component that is
            // present but disabled for the range also gives false.
            if (clickableComponent != null
                && clickableComponent.IsActionSetEnabled(target))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion IsMenuAppropriate

        #region InvokeActionSet

        /// <summary>
        /// Invokes the action set referenced by the clickable component
        /// in the range with teh current Excel selection.
        /// </summary>
        private void InvokeActionSet()
        {
            // Get information about the current mouse selection
            ExcelRange selection = ExcelApplication.Instance.GetActiveRange();

            // The same checks as IsMenuAppropriate are repeated against the active range, because
            // this command receives no range and the state may differ from when the menu was
            // shown.
            DIWorksheet activeSheet = Controller.GetActiveDIWorksheet();
            if (activeSheet == null)
            {
                Logger.CommonLogger.LogVerbose(
                    "Cannot obtain active worksheet.");
                return;
            }

            RTClickableComponent clickableComponent
                    = activeSheet.GetClickableComponent(selection);

            if (clickableComponent == null
                || !clickableComponent.IsActionSetEnabled(selection))
            {
                // Unlike the menu check, a failed lookup here is reported to the user in a warning
                // box titled with the menu caption, and nothing is invoked.
                MsgUtils.Alert(
                    res.RTResources.ContextMenuInvokeActionSetNotFound,
                    res.RTResources.ContextMenuInvokeActionSet,
                    MessageBoxIcon.Exclamation);
                return;
            }

            clickableComponent.InvokeActionSet();
        }

        #endregion InvokeActionSet

        #endregion Methods

    }

}
