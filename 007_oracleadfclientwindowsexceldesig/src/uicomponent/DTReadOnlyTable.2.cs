/*
 * Design-time handling for read-only tables. A table created from a tree binding gets one
 * ReadOnlyColumn per tree column. Each column has a header label built from the tree id and the
 * column name, and a cell value that is a row binding expression for the column name. After
 * insertion, PostInsertUpdate inserts worksheet columns, updates the column components, registers
 * the table in the definition cache and then sets the column origins, in that order. Draw rebuilds
 * the column placeholders from the cached columns.
 */
#region Imports

using System;
using System.Collections.Generic;
using oracle.adf.client.windows.excel.common.cache;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.compdef.cache;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.designtime.pagedef;
using oracle.adf.client.windows.excel.om.api;

#endregion

namespace oracle.adf.client.windows.excel.designtime.uicomponent
{
    /// <summary>
    /// DTReadOnlyTable
    /// </summary>
    /// <since>6.0</since>
    //@Override
    internal sealed class DTReadOnlyTable : DTBaseTable
    {
        #region c'tor
        internal DTReadOnlyTable() { }

        #endregion

        #region Abstract Methods Implementations
        protected override String DisplayName
        {
            get { return "ADF Read-only Table"; }
        }

        protected override Column[] GetColumnDefs(BaseTableDef baseTableDef)
        {
            // A definition that is not a ReadOnlyTreeTable yields null rather than an exception,
            // so callers must cope with null columns.
            var treeTable = baseTableDef as ReadOnlyTreeTable;
            var columns = treeTable != null ? treeTable.Columns : null;
            return columns;
        }


        protected override StringExpression GetDirectEditColumnValueExpression(Column columnDef)
        {
            var comp = (ReadOnlyColumn)columnDef;
            // A missing value is replaced by an empty StringExpression stored on the column, so
            // direct edits are written into the column definition.
            if (comp.OutputText.Value == null)
            {
                comp.OutputText.Value = new StringExpression();
            }
            return comp.OutputText.Value;
        }

        protected override void PostInsertUpdate(CellComponent cellCompDef, ExcelRange newOrigin)
        {
            var newComp = cellCompDef as ReadOnlyTreeTable;
            // Null columns count as zero, so no worksheet columns are inserted for them.
            int numOfColumns = newComp.Columns != null ? newComp.Columns.Length : 0;
            // newOrigin is passed by ref, so InsertTableColumns can move it, and every following
            // step uses the updated origin.
            InsertTableColumns(ref newOrigin, numOfColumns);
            UpdateTableComponentColumns(newOrigin, ((CellComponent)newComp).ComponentID, newComp.Columns);
            // Add the table to the appropriate cache.
            var tableCompDefCache = (ReadOnlyTableDefCache)Designer.CompDefCacheManager.AddNewComponentToStorage(newComp, newOrigin);
            // Registering in the cache has to come after the columns are inserted, because it
            // records newOrigin. It has to come before this call, because this call needs the
            // cache entry that registration returns.
            UpdateTableOrigins(newOrigin, tableCompDefCache, newComp.Columns, new List<int> { });
        }

        /// <summary>
        /// Creates a new column for the component
        /// </summary>
        /// <param name="treeId">id of the associated tree binding</param>
        /// <param name="colName">the name of the column</param>
        /// <returns>the column</returns>
        protected override Column CreateTreeColumn(String treeId, String colName)
        {
            var newCol = new ReadOnlyColumn(CompDefInit.NEW);
            newCol.HeaderLabel = new LabelExpression();
            // The header combines the tree id and the column name. The cell value on the line
            // below uses only the column name, as a per-row binding expression.
            newCol.HeaderLabel.Value = ExpressionUtils.ConstructBindingHintsLabelExpression(treeId, colName);
            newCol.ID = colName;
            SetColumnTooltip(newCol, treeId);
            newCol.OutputText.Value = new StringExpression(ExpressionUtils.ConstructRowBindingExpression(colName));
            return newCol;
        }

        //@Override
        protected override CellComponent CreateNewCompDef(PageDefBinding binding, ExcelRange range)
        {
            ReadOnlyTreeTable tableDef = new ReadOnlyTreeTable(CompDefInit.NEW);
            tableDef.Position = new CellReference(range);
            if (binding != null)
            {
                tableDef.TreeID = new TreeBindingID(binding.Id);
                // Add the default columns :
                var columns = InitializeColumnsFromTree((PageDefBindingTree)binding, tableDef.Columns);
                tableDef.Columns = new ReadOnlyColumn[columns.Count];
                columns.CopyTo(tableDef.Columns);
            }
            return tableDef;
        }
        #endregion

        #region Implemented Abstract Methods
        // @Override
        internal override void Draw()
        {
            var roTableDefCache = (ReadOnlyTableDefCache)CompDefCache;
            var roTableDef = roTableDefCache.ReadOnlyTableDef;
            // A null table definition leaves the placeholders untouched.
            if (roTableDef != null)
            {
                ReinitializeTablePlaceholders(roTableDefCache.Columns, roTableDef.Columns);
            }
        }
        #endregion
    }
}
