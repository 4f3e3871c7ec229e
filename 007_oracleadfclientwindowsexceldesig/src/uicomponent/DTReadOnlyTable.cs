/*
 * Defines how a read-only table is created, laid out and stored at design time, as overrides that
 * the DTTable base calls. CreateNewCompDef builds a new definition, filling its columns from a
 * tree binding when one is given. PostInsertUpdate then inserts sheet columns at the origin,
 * creates a ReadOnlyTreeTableMetadata row there, attaches the definition to it and updates the
 * table origins. After that, Draw, GetCompDef and SaveCompDef all read or write the definition
 * through the Table property of the metadata row held in MetadataRow.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.uimetadata;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.designtime.pagedef;
using oracle.adf.client.windows.excel.designtime.res;
using oracle.adf.client.windows.excel.om.api;

namespace oracle.adf.client.windows.excel.designtime.uicomponent
{
    [ComVisible(false)]
    sealed class DTReadOnlyTable : DTTable
    {
        internal DTReadOnlyTable()
        {
        }

        protected override string DisplayName => "ADF Read-only Table";

        protected override Column[] GetColumnDefs(TableComponent compDef)
        {
            // Definitions of any other table type give null rather than failing on a cast.
            if (!(compDef is ReadOnlyTreeTable readOnlyTable))
                return null;
            return readOnlyTable.Columns;
        }

        protected override StringExpression GetDirectEditColumnValueExpression(Column columnDef)
        {
            // The cast holds for columns built by CreateTreeColumn; a read-only column's value is
            // its output text expression.
            ReadOnlyColumn readOnlyColumn = (ReadOnlyColumn) columnDef;
            return readOnlyColumn.OutputText.Value;
        }

        protected override void PostInsertUpdate(CellComponent cellCompDef, ExcelRange newOrigin)
        {
            ReadOnlyTreeTable readOnlyTreeTable = cellCompDef as ReadOnlyTreeTable;
            // A null column array counts as zero columns.
            int numOfColumns = readOnlyTreeTable.Columns != null ? readOnlyTreeTable.Columns.Length : 0;
            // newOrigin is passed by ref, so the metadata row and origins below use whatever range
            // the column insertion leaves.
            DTTable.InsertTableColumns(ref newOrigin, numOfColumns);
            UpdateTableComponentColumns(newOrigin, readOnlyTreeTable.ComponentID,
                readOnlyTreeTable.Columns);
            // The metadata row is created at the origin after insertion and linked to the
            // definition before the origins are updated.
            ReadOnlyTreeTableMetadata treeTableMetadata =
                (ReadOnlyTreeTableMetadata) this.CreateMetadataRow(newOrigin);
            treeTableMetadata.Table = readOnlyTreeTable;
            DTTable.UpdateTableOrigins(newOrigin, treeTableMetadata,
                readOnlyTreeTable.Columns, new List<int>());
        }

        protected override MetadataSheetRow CreateMetadataRow(ExcelRange origin)
        {
            return new ReadOnlyTreeTableMetadata(this.Designer.MetadataMgr, origin);
        }

        protected override Column CreateTreeColumn(string treeId, string colName)
        {
            // For colName "Name", the column gets ID "Name", a header label hint from the tree id
            // and "Name", and an output text bound to the row attribute "Name".
            ReadOnlyColumn readOnlyColumn = XmlComponentUtils.CreateReadOnlyColumn();
            readOnlyColumn.HeaderLabel = new LabelExpression();
            readOnlyColumn.HeaderLabel.Value = ExpressionUtils.ConstructBindingHintsLabelExpression(treeId, colName);
            readOnlyColumn.ID = colName;
            readOnlyColumn.OutputText = XmlComponentUtils.CreateOutputText();
            readOnlyColumn.OutputText.Value.Value = ExpressionUtils.ConstructRowBindingExpression(colName);
            return readOnlyColumn;
        }

        protected override CellComponent CreateNewCompDef(PageDefBinding binding, ExcelRange range)
        {
            ReadOnlyTreeTable readOnlyTreeTable = new ReadOnlyTreeTable();
            // Component ids for these tables are built with the "ROT" prefix.
            readOnlyTreeTable.ComponentID = XmlComponentUtils.CreateComponentId("ROT");
            readOnlyTreeTable.TreeID = new TreeBindingID();
            // Starts with an empty, non-null column array, which is what remains when no binding
            // is given.
            readOnlyTreeTable.Columns = new ReadOnlyColumn[0];
            readOnlyTreeTable.RowLimit = DTTable.CreateRowLimitGroup();
            readOnlyTreeTable.Position = XmlComponentUtils.CreateCellReference(range);
            if (binding != null)
            {
                readOnlyTreeTable.TreeID.ID = binding.Id;
                List<Column> treeColumnDefinitions =
                    this.InitializeColumnsFromTree((PageDefBindingTree) binding, readOnlyTreeTable.Columns);
                // The array is sized to the exact count; CopyTo writes through array covariance,
                // so every column in the list must be a ReadOnlyColumn.
                readOnlyTreeTable.Columns = new ReadOnlyColumn[treeColumnDefinitions.Count];
                treeColumnDefinitions.CopyTo(readOnlyTreeTable.Columns);
            }

            return readOnlyTreeTable;
        }

        internal override void Draw()
        {
            ReadOnlyTreeTableMetadata metadataRow = (ReadOnlyTreeTableMetadata) this.MetadataRow;
            ReadOnlyTreeTable table = metadataRow.Table;
            // Nothing is drawn until a definition has been stored in the metadata row.
            if (table == null)
                return;
            // Reconciles the placeholder columns recorded in the metadata row with the
            // definition's current columns.
            this.ReinitializeTablePlaceholders(metadataRow.Columns, table.Columns);
        }

        protected override CellComponent GetCompDef()
        {
            ReadOnlyTreeTableMetadata metadataRow = (ReadOnlyTreeTableMetadata) this.MetadataRow;
            // The definition lives only in the metadata row; SaveCompDef below writes a
            // replacement back to the same place.
            return metadataRow.Table;
        }

        protected override void SaveCompDef(CellComponent newCompDef)
        {
            ((ReadOnlyTreeTableMetadata) this.MetadataRow).Table = (ReadOnlyTreeTable) newCompDef;
        }
    }
}
