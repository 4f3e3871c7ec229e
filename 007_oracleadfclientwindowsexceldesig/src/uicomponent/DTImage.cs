/*
 * Represents an image placed in one worksheet cell. A new definition starts from the image init
 * value at the inserted cell and gets a short description bound to the binding's label when a
 * binding is given. Drawing writes the image source text into the origin cell, and a direct edit
 * replaces that source instead of going through a value expression.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.compdef.cache;
using oracle.adf.client.windows.excel.common.compdef.parser;
using oracle.adf.client.windows.excel.common.compdef.save;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.designtime.logging;
using oracle.adf.client.windows.excel.designtime.logging.logger;
using oracle.adf.client.windows.excel.designtime.res;
using oracle.adf.client.windows.excel.designtime.ui;
using oracle.adf.client.windows.excel.designtime.vtable;
using oracle.adf.client.windows.excel.designtime.vtable.datasource;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.designtime.pagedef;

namespace oracle.adf.client.windows.excel.designtime.uicomponent
{
    internal sealed class DTImage : DTCellComponent
    {
        internal DTImage() : base()
        {
        }

        protected override string DisplayName
        {
            get { return "ADF Image"; }
        }

        protected override bool SetDirectEditValue(String newValue,
                                                   CellComponent compDef)
        {
            // The ordinal comparison returns false for an unchanged source, so the base DirectEdit
            // skips the save.
            if (!String.Equals(newValue, ((ImageDef)compDef).Source, StringComparison.Ordinal))
            {
                ((ImageDef)compDef).Source = newValue;
                return true;
            }
            return false;
        }

        protected override CellComponent CreateNewCompDef(PageDefBinding binding, ExcelRange range)
        {
            ImageDef def = new ImageDef(CompDefInit.NEW_IMAGE);
            def.Position = new CellReference(range);
            if (binding != null)
            {
                def.ShortDesc = new LabelExpression(
                    ExpressionUtils.ConstructBindingLabelExpression(
                        binding.Id));
            }

            return def;
        }

        internal override void Draw()
        {
            CellImageDefCache cache = CompDefCache as CellImageDefCache;
            // The raw source is written as the cell value, without placeholder quoting or a style.
            cache.SheetOriginCell.Value2 = cache.CellImageDef.Source;
        }
    }
}
