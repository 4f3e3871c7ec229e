/*
 * Design-time handling for ribbon commands, which are stored in the current worksheet's ribbon
 * command list rather than in cells. For that reason only Insert does work, and the edit, delete
 * and draw overrides are empty. Insert builds a menu item, lets the designer edit it and appends
 * it only when the edit succeeds. The static CreateNewComponentAction builds a menu item whose
 * only action runs a named action of another component. Its label is a reserved resource
 * expression keyed on the action name.
 */
#region Imports

using System;
using System.Collections.Generic;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.designtime.pagedef;
using oracle.adf.client.windows.excel.om.api;
using Action = oracle.adf.client.windows.excel.common.compdef.Action;

#endregion

namespace oracle.adf.client.windows.excel.designtime.uicomponent
{
    /// <summary>
    /// DTRibbonCommand
    /// </summary> 
    /// <since>6.0</since>
    // @Override
    internal sealed class DTRibbonCommand : DTComponent
    {
        #region c'tor
        internal DTRibbonCommand() { }
        #endregion

        #region Abstracts and Overrides
        // @Override
        protected override String DisplayName
        {
            get { return "ADF Ribbon Command"; }
        }

        /// <summary>
        /// Insert - inserts the component into the worksheet.
        /// </summary>
        /// <param name="binding">Binding to use when creating themcomponent definition</param>
        /// <param name="range">position of the component</param>
        /// <returns>True if everything in order, false if something went wrong</returns>
        // @Override
        internal override bool Insert(PageDefBinding binding, ExcelRange range)
        {
            var newRibbonCommandDef = CreateNewCommandDef(binding);
            // EditNewCompDef receives the item by ref and may replace it. Returning false here
            // leaves the worksheet unchanged, because nothing has been appended yet.
            if (!EditNewCompDef(ref newRibbonCommandDef))
            {
                return false;
            }
            // The item is wrapped in a one-element list because AppendRibbonCommands takes a list.
            Designer.WorksheetManager.CurrentWorksheet.DefCache.AppendRibbonCommands(new List<WorksheetMenuItem> { newRibbonCommandDef });
            return true;
        }

        // @Override
        internal override void Edit()
        {
            // UNUSED
        }


        // @Override
        internal override void SilentDelete()
        {
            // UNUSED
        }

        // @Override
        internal override void Delete()
        {
            // UNUSED
        }

        // @Override
        internal override void DirectEdit(ExcelRange cell)
        {
            // UNUSED
        }

        // @Override
        internal override void Draw()
        {
            // UNUSED
        }

        #endregion

        #region Private Methods
        private static WorksheetMenuItem CreateNewCommandDef(PageDefBinding binding)
        {
            WorksheetMenuItem rbCommandDef = new WorksheetMenuItem(CompDefInit.NEW);
            // If no bindings we will be editing the new menu item later
            if (binding == null)
            {
                // Without a binding, the item is returned with no actions and no label set here.
                return rbCommandDef;
            }
            // The binding's action is wrapped between disabling and re-enabling automatic
            // calculation. It therefore runs with automatic calculation off, which is turned back
            // on after it, and the three actions must stay in this order.
            rbCommandDef.SelectActionSet.Actions = new Action[]{
		                new WorksheetMethod(WorksheetMethodType.DISABLE_AUTOMATIC_CALCULATION),
		                new ADFmAction(binding.Id),
		                new WorksheetMethod(WorksheetMethodType.ENABLE_AUTOMATIC_CALCULATION)
		        };
            // The label defaults to the binding id. For example, a binding "Commit" gives a
            // command labelled "Commit".
            rbCommandDef.Label = new LabelExpression(binding.Id);
            return rbCommandDef;
        }

        /// <summary>
        /// Creates a new menu item for a component action.
        /// </summary>
        /// <param name="compId">The id of the component for which to run the action</param>
        /// <param name="compAction">the name of the action to run</param>
        /// <param name="image">the menu item image. May be null.</param>
        /// <returns>the new menu item</returns>
        internal static WorksheetMenuItem CreateNewComponentAction(String compId, String compAction, WorksheetRibbonCommandImage image)
        {
            if (String.IsNullOrWhiteSpace(compId))
            {
                // Blank or whitespace-only ids are rejected with ArgumentNullException too, not
                // only null.
                throw new ArgumentNullException("compId");
            }
            if (String.IsNullOrWhiteSpace(compAction))
            {
                throw new ArgumentNullException("compAction");
            }
            // Menu item:
            WorksheetMenuItem rbCommandDef = new WorksheetMenuItem(CompDefInit.NEW);

            // Select Action :
            rbCommandDef.SelectActionSet.Actions = new Action[]{
		            new ComponentAction(compId, compAction)};

            // Label:
            rbCommandDef.Label = new LabelExpression();
            // The label is a reserved resource expression keyed on the action name, not literal
            // text.
            rbCommandDef.Label.SetReservedResourceExpression(compAction);

            // Image:
            rbCommandDef.Image = image;

            // A null image is stored as given, so the item has no image.
            return rbCommandDef;
        }

        #endregion
    }
}
