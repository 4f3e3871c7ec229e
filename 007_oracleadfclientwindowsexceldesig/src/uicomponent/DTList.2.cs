/*
 * Design-time handling for a list-of-values cell. CreateNewCompDef builds the cell definition at
 * the inserted range and seeds its list binding id from the chosen binding. SetDirectEditValue
 * writes a retyped id back into that same ListOfValues object. Draw reads the cached definition
 * and hands the stored id, or an empty string, to the shared placeholder update.
 */
#region Imports

using System;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.compdef.cache;
using oracle.adf.client.windows.excel.designtime.pagedef;
using oracle.adf.client.windows.excel.om.api;

#endregion

namespace oracle.adf.client.windows.excel.designtime.uicomponent
{
    /// <summary>
    /// ADF List Design Time component
    /// </summary>
    /// <since>6.0</since>
    // @Override
    internal sealed class DTList : DTCellComponent
    {
        #region c'tor 
        //------------------------------
        internal DTList() {}

        #endregion
        #region Implemented Abstract Methods 
        //------------------------------
        protected override String DisplayName
        {
            get { return "ADF List of Values"; }
        }

        // @Override
        protected override Boolean SetDirectEditValue(String newValue, CellComponent compDef)
        {
            var cellListDef = ((CellListOfValues)compDef);
            var listOfValues = cellListDef.ListOfValues;
            // A definition created without a binding has no ListBindingID yet, so one is made here
            // before the id can be compared or assigned.
            if (listOfValues.ListID == null)
            {
                listOfValues.ListID = new ListBindingID();
            }
            var listBindingId = listOfValues.ListID;
            // The ordinal comparison counts a change in letter case as an edit. For example,
            // typing "deptList" over "DeptList" stores it and returns true, while retyping
            // "DeptList" returns false and leaves the definition untouched.
            if (!String.Equals(newValue, listBindingId.ID, StringComparison.Ordinal))
            {
                listBindingId.ID = newValue;
                return true;
            }
            return false;
        }

        protected override CellComponent CreateNewCompDef(PageDefBinding binding, ExcelRange range)
        {
            var cellListDef = new CellListOfValues(CompDefInit.NEW);
            cellListDef.Position = new CellReference(range);
            // With a null binding, neither a list id nor a tooltip is set, so Draw shows an empty
            // placeholder for this cell.
            if (binding != null)
            {
                cellListDef.ListOfValues.ListID = new ListBindingID(binding.Id);
                SetTooltip(cellListDef, binding);
            }
            return cellListDef;
        }
        #endregion
        #region Abstract Methods Implementations 
        //------------------------------
        // @Override
        internal override void Draw()
        {
            var cellListDefCache = CompDefCache as CellListDefCache;
            var cellListDef = cellListDefCache.CellListDef;
            // A missing link anywhere in ListOfValues, ListID or ID makes the placeholder text
            // empty rather than failing.
            var listOfValues = cellListDef.ListOfValues;
            // If the itemsList in the definition was changed by the user after the ADFDI screen was generated then reflect this change by replacing the ADFDI placeholder with a textbox :
            UpdateCellPlaceholder(listOfValues != null && listOfValues.ListID != null && listOfValues.ListID.ID != null ? listOfValues.ListID.ID : String.Empty, cellListDefCache.SheetOriginCell, cellListDef.StyleName);
        }
        #endregion
    }
}
