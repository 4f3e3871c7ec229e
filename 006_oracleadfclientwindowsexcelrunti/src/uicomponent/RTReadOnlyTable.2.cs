/*
 * Read-only table over a tree binding. Bind resolves the binding by TreeID in the worksheet's
 * binding container before the base class binds. Each row's cache cell holds its row offset as
 * text; reading that text back positions the model's row offset. Every sheet row uses RowMode.All,
 * and insert rows are marked "-1".
 */
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.compdef.cache;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.worksheet;

namespace oracle.adf.client.windows.excel.runtime.uicomponent;

internal sealed class RTReadOnlyTable : RTBaseTable
{
    public RTReadOnlyTable(RuntimeWorksheet runtimeWorksheet, ReadOnlyTableDefCache defCache) : base(runtimeWorksheet, defCache, defCache.Columns)
    {
        InitializeIsPlaceholderRow();
    }

    public override void Bind()
    {
        // A missing binding or one that is not a CtrlHierBinding leaves TreeBinding null because
        // of the as cast.
        TreeBinding = UIComponentUtils.FindControlBinding(RuntimeWorksheet.BindingContainer, TreeID, typeof(CtrlHierBinding)) as CtrlHierBinding;
        base.Bind();
    }

    public override void Terminate()
    {
        base.Terminate();
    }

    internal override string GetRowCacheDataForDownload(int rowOffset)
    {
        // The offset is stored as decimal text, for example 12 becomes "12".
        return rowOffset.ToString();
    }

    /// <summary>
    /// Records the offset, then moves the model only if the cache cell holds a non-negative
    /// integer. For example, "7" calls SetModelRowOffset(7, true), while the "-1" of an insert row
    /// or non-numeric text is skipped; the result is true either way.
    /// </summary>
    internal override bool SetRowOffsetUpdateModel(int rowOffset)
    {
        RowOffset = rowOffset;
        ExcelRange or = RowCacheCell;
        object value = or != null ? or.Value2 : null;
        if (value != null)
        {
            string strRowOffset = value.ToString();
            if (!string.IsNullOrEmpty(strRowOffset) && int.TryParse(strRowOffset, out int modelCacheRowOffset) && modelCacheRowOffset >= 0)
            {
                SetModelRowOffset(modelCacheRowOffset, true);
            }
        }
        return true;
    }

    public override bool ReadOnly
    {
        get { return true; }
    }

    internal override void WriteInsertRowCacheData(ExcelRange range)
    {
        range.Value2 = "-1";
    }

    internal override RowMode GetRowModeForSheetRow(int sheetRowIndex)
    {
        return RowMode.All;
    }

    protected override BaseTableDef BaseTableDef
    {
        // Both casts assume the def cache is a ReadOnlyTableDefCache whose definition is a
        // ReadOnlyTreeTable.
        get { return (TableComponentMetadata as ReadOnlyTableDefCache).ReadOnlyTableDef; }
    }

    protected override TreeBindingID TreeID
    {
        get { return (BaseTableDef as ReadOnlyTreeTable).TreeID; }
    }
}
