/*
 * Handles the design-time side of a label cell. A new CellLabel gets its text from the binding's
 * label when a binding is given. A direct edit changes the label expression, which is created
 * empty on first use. Draw refreshes the cell placeholder from the cached label and style.
 */
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.compdef.cache;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.designtime.pagedef;
using oracle.adf.client.windows.excel.om.api;

namespace oracle.adf.client.windows.excel.designtime.uicomponent
{
    internal sealed class DTLabel : DTCellComponent
    {
        internal DTLabel()
        {

        }

        protected override string DisplayName
        {
            get { return "ADF Label"; }
        }

        /// <summary>
        /// Gets the subcomponent CompDef of the LabelDef.
        /// </summary>
        /// <returns>The subcomponent CompDef.</returns>
		protected override StringExpression GetDirectEditValueExpression(CellComponent compDef)
        {
            CellLabel cellLabelDef = (CellLabel)compDef;

            if (cellLabelDef.Label == null)
                cellLabelDef.Label = new LabelExpression();

            return cellLabelDef.Label;
        }

        override protected CellComponent CreateNewCompDef(PageDefBinding binding, ExcelRange range)
        {
            CellLabel comp = new CellLabel(CompDefInit.CreateFromDesigner);
            comp.Position = new CellReference(range);
            // This sets no tooltip, unlike the input text. With no binding the label stays null
            // until a direct edit creates it.
            if (binding != null)
                comp.Label = new LabelExpression(ExpressionUtils.ConstructBindingLabelExpression(binding.Id));

            return comp;
        }

        #region IDTComponent
        internal override void Draw()
        {
            // The cast requires a CellLabelDefCache; any other cache type throws
            // InvalidCastException.
            CellLabelDefCache compDefCache = (CellLabelDefCache)this.CompDefCache;
            CellLabel compDef = compDefCache.CellLabelDef;
            ExpressionBase valueScriptExpression = compDef.Label;
            StyleExpression styleName = compDef.StyleName;

            UpdateCellPlaceHolder(valueScriptExpression, compDefCache.SheetOriginCell, styleName);
        }
        #endregion
    }
}
