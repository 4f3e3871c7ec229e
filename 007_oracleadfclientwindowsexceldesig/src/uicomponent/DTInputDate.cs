/*
 * Represents a date input in one worksheet cell. When a binding is given, a new definition gets a
 * value expression and a tooltip built from the binding id. Drawing writes the value expression
 * and cell style into the origin cell through the shared placeholder helpers. Direct edits go
 * through the date's value expression.
 */
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.compdef.cache;
using oracle.adf.client.windows.excel.common.compdef.parser;
using oracle.adf.client.windows.excel.common.compdef.save;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.designtime.logging;
using oracle.adf.client.windows.excel.designtime.logging.logger;
using oracle.adf.client.windows.excel.designtime.pagedef;
using oracle.adf.client.windows.excel.designtime.util;
using oracle.adf.client.windows.excel.designtime.vtable;
using oracle.adf.client.windows.excel.designtime.vtable.datasource;
using oracle.adf.client.windows.excel.om.api;

namespace oracle.adf.client.windows.excel.designtime.uicomponent
{
    internal sealed class DTInputDate : DTCellComponent
    {
        internal DTInputDate() : base()
        {
        }

        protected override string DisplayName
        {
            get { return "ADF Input Date"; }
        }

        protected override StringExpression GetDirectEditValueExpression(CellComponent compDef)
        {
            // An empty value expression is created on demand, so a direct edit always has an
            // expression to compare with and update.
            InputDateDef inputDate = ((CellInputDateDef)compDef).InputDate;
            if (inputDate.Value == null)
            {
                inputDate.Value = new StringExpression();
            }
            return inputDate.Value;
        }

        protected override CellComponent CreateNewCompDef(PageDefBinding binding, ExcelRange range)
        {
            CellInputDateDef def = new CellInputDateDef(CompDefInit.NEW_CELL_INPUT_DATE);
            def.Position = new CellReference(range);
            if (binding != null)
            {
                def.InputDate.Value = new StringExpression(
                    ExpressionUtils.ConstructBindingExpression(binding.Id));
                SetTooltip(def, binding);
            }
            return def;
        }

        internal override void Draw()
        {
            CellInputDateDefCache cache = CompDefCache as CellInputDateDefCache;
            CellInputDateDef compDef = cache.CellInputDateDef;
            InputDateDef inputDateComp = compDef.InputDate;
            // A missing InputDate gives a null expression, which UpdateCellPlaceHolder writes as
            // an empty string.
            StringExpression valueExpr = inputDateComp == null ? null : inputDateComp.Value;
            StyleExpression styleExpr = compDef.StyleName;
            UpdateCellPlaceHolder(valueExpr, cache.SheetOriginCell, styleExpr);
        }
    }
}
