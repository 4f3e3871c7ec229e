/*
 * Handles the design-time side of an input-text cell. CreateNewCompDef builds a CellInputText at
 * the chosen cell and, when a page-def binding is given, binds its value to that binding.
 * GetDirectEditValueExpression hands out the value expression that a direct cell edit changes.
 * Draw reads the cached definition and refreshes the cell placeholder with its value and style.
 */
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.compdef.cache;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.designtime.pagedef;
using oracle.adf.client.windows.excel.om.api;

namespace oracle.adf.client.windows.excel.designtime.uicomponent
{
    internal sealed class DTInputText : DTCellComponent
    {
        internal DTInputText()
        {

        }

        protected override string DisplayName
        {
            get { return "ADF Input Text"; }
        }

        /// <summary>
        /// Gets the subcomponent CompDef of the InputTextDef.
        /// </summary>
        /// <returns>The subcomponent CompDef.</returns>
		protected override StringExpression GetDirectEditValueExpression(CellComponent compDef)
        {
            InputText inputTextDef = ((CellInputText)compDef).InputText;

            // An empty expression is created only on first use and kept on the definition, so text
            // typed into the cell is stored in the definition itself.
            if (inputTextDef.Value == null)
                inputTextDef.Value = new StringExpression();

            return inputTextDef.Value;
        }

        override protected CellComponent CreateNewCompDef(PageDefBinding binding, ExcelRange range)
        {
            CellInputText comp = new CellInputText(CompDefInit.CreateFromDesigner);
            comp.Position = new CellReference(range);
            // The unbound Insert(range) entry point passes a null binding, which leaves the value
            // unset and adds no tooltip.
            if (binding != null)
            {
                comp.InputText.Value = new StringExpression(ExpressionUtils.ConstructBindingExpression(binding.Id));
                SetTooltip(comp, binding);
            }
            return comp;
        }

        #region IDTComponent
        internal override void Draw()
        {
            // The cast requires the cache built for a CellInputText; any other cache type throws
            // InvalidCastException.
            CellInputTextDefCache compDefCache = (CellInputTextDefCache)this.CompDefCache;
            CellInputText compDef = compDefCache.CellInputTextDef;
            StringExpression valueScriptExpression = compDef.InputText.Value;
            StyleExpression styleName = compDef.StyleName;

            UpdateCellPlaceHolder(valueScriptExpression, compDefCache.SheetOriginCell,
                                  styleName);
        }
        #endregion
    }
}
