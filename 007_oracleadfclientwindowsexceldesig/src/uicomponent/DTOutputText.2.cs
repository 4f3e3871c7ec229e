/*
 * Design-time handling for an output-text cell. New definitions get a value that is a binding
 * expression built from the chosen binding's id. Direct editing works on the value expression
 * object itself. Draw refreshes the cell placeholder from the stored value. When
 * m_initErrorsSubcomp is set, the next CreateNewCompDef uses it in place of a fresh OutputText and
 * then clears it, so it applies to one creation only.
 */
#region Imports

using System;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.compdef.cache;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.designtime.pagedef;
using oracle.adf.client.windows.excel.om.api;

#endregion

namespace oracle.adf.client.windows.excel.designtime.uicomponent
{
    /// <summary>
    /// DTOutputText
    /// </summary>
    /// <since>6.0</since>
    internal sealed class DTOutputText : DTCellComponent
    {
        #region Instance Members
        //------------------------------
        private OutputText m_initErrorsSubcomp;

        #endregion

        #region Implemented Abstract Methods 
        //------------------------------

        protected override String DisplayName
        {
            get { return "ADF Output Text"; }
        }

        protected override StringExpression GetDirectEditValueExpression(CellComponent compDef)
        {
            var comp = ((CellOutputText)compDef).OutputText;
            // A missing value is replaced by an empty StringExpression that is stored in the
            // definition. The caller therefore always gets an object to edit in place, and its
            // edits land in the definition.
            if(comp.Value == null )
            {
                comp.Value=new StringExpression();
            }
            return comp.Value;
        }
        
        protected override CellComponent CreateNewCompDef(PageDefBinding binding, ExcelRange range)
        {
            var cellOutputTextDef = new CellOutputText(CompDefInit.NEW);
            cellOutputTextDef.Position = new CellReference(range);
            // If we don't already have erros as subcomp :
            if (m_initErrorsSubcomp == null)
            {
                cellOutputTextDef.OutputText = new OutputText(CompDefInit.NEW);
            }
            else
            {
                // Disable direct edit for the errors as subcomp
                m_initErrorsSubcomp.DoubleClickActionSet.Status.Enabled = false;
                cellOutputTextDef.OutputText = m_initErrorsSubcomp;
                // Clearing the field after handing over the sub-component means a later insert
                // gets a new OutputText again.
                m_initErrorsSubcomp = null;
            }

            if(binding!=null)
            {
                // This replaces any value the reused sub-component carried with a binding
                // expression built from the binding id.
                cellOutputTextDef.OutputText.Value = new StringExpression(ExpressionUtils.ConstructBindingExpression(binding.Id));
                SetTooltip(cellOutputTextDef, binding);
            }
            return cellOutputTextDef;
        }

        #endregion 

        #region Abstract Methods Implementations 
        //------------------------------
        // @Override
        internal override void  Draw()
        {
            var cellCompDefCache = CompDefCache as CellOutputTextDefCache;
            var cellOutputTextDef = cellCompDefCache.CellOutputTextDef;
            var outputText = cellOutputTextDef.OutputText;
            // A definition without an OutputText draws nothing and leaves the cell as it is.
            if (outputText == null)
            {
                return;
            }
            var value = outputText.Value;
            var style = cellOutputTextDef.StyleName;

            // If the value in the definition was changed by the user after the ADFDI screen was generated then reflect this change by replacing the ADFDI placeholder with the value. 
            DTCellComponent.UpdateCellPlaceHolder(value, cellCompDefCache.SheetOriginCell, style);
        }

        #endregion
    }
}
