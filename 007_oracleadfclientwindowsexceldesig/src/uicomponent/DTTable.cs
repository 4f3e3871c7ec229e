/*
 * Gives worksheet tables their design-time behaviour: inserting a new table, editing its
 * definition through a dialog, editing header or cell text typed on the sheet, and keeping the
 * sheet and the table metadata in step with the column list. Insert and Edit follow the same
 * pattern: mark the table in DTWorkbookContext, run the dialog, clear the mark in a finally block,
 * check for overlap, then save. After an edit, the table's column origins in the metadata, the
 * placeholder text in the header and cell rows, and the workbook name covering the table are all
 * rebuilt. Column offsets, counted from the table origin, are the shared data that ties these
 * steps together. Subclasses supply the column array, column creation, post-insert work and the
 * expression that in-place value edits write to.
 */
using System;
using System.Collections.Generic;

using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;

using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.uimetadata;
using oracle.adf.client.windows.excel.designtime.pagedef;
using oracle.adf.client.windows.excel.om.api;

namespace oracle.adf.client.windows.excel.designtime.uicomponent
{
    /// <summary>
    /// Base for table components laid out as one header row plus one cell row per column;
    /// subclasses decide where the Column array lives inside their TableComponent.
    /// </summary>
    internal abstract class DTTable : DTWorksheetComponent
    {
        #region constants
        /// <summary>
        /// Rows added below the top row when building the table range, so a table always spans two
        /// sheet rows.
        /// </summary>
        private const int NumHeaderRows = 1;
        #endregion constants
        #region protected instance methods
        /// <summary>
        /// Callers treat a null result the same as an empty array, meaning zero columns.
        /// </summary>
        protected abstract Column[] GetColumnDefs(TableComponent compDef);
        /// <summary>
        /// Called once for each non-empty attribute name found in a binding tree, by
        /// InitializeColumnsFromTree.
        /// </summary>
        protected abstract Column CreateTreeColumn(string treeId, string colName);
        /// <summary>
        /// Runs last in Insert, after the dialog has closed and the overlap check has passed, with
        /// the range at the table's final position.
        /// </summary>
        protected abstract void PostInsertUpdate(CellComponent cellCompDef, ExcelRange newOrigin);
        /// <summary>
        /// The expression that DirectEdit overwrites when the edited cell is not on the header row.
        /// </summary>
        protected abstract StringExpression GetDirectEditColumnValueExpression(Column columnDef);

        #endregion protected instance methods
        #region internal instance methods
        internal DTTable()
        {
            // protect the ctor
        }

        // utility method used to create RowLimitGroups for Singleton page defs
        protected static RowLimitGroup CreateRowLimitGroup()
        {
            // Sets the row limit as expression text, so MaxRows holds the string "500" rather than
            // an integer.
            RowLimitGroup rowLimitGroup = new RowLimitGroup();
            rowLimitGroup.MaxRows = new IntegerExpression();
            rowLimitGroup.MaxRows.Value = 500.ToString();

            return rowLimitGroup;
        }

        internal override bool Insert(PageDefBinding binding, ExcelRange range)
        {
            // Must be set first, because CreateNewCompDef and GetComponentRange build ranges
            // against Worksheet.
            Worksheet = range.Worksheet;
            CellComponent cellCompDef = CreateNewCompDef(binding, range);

            // load the edit dialog
            DTWorkbookContext.TableBeingEdited = cellCompDef as TableComponent;
            // Both context flags are cleared in the finally block, so a cancelled or failing
            // dialog never leaves them pointing at this component.
            DTWorkbookContext.ComponentBeingInserted = cellCompDef;
            try
            {
                // NOTE: the ompDef instance is replaced in this method
                if (!EditNewCompDef(ref cellCompDef))
                {
                    // Cancelling the dialog inserts nothing.
                    return false;
                }
            }
            finally
            {
                DTWorkbookContext.TableBeingEdited = null;
                DTWorkbookContext.ComponentBeingInserted = null;
            }

            // validate that the new Component does not overlap existing Components
            if (ComponentOverlaps(GetComponentRange(cellCompDef)))
            {
                // The overlap check comes after the dialog because the dialog can change both the
                // position and the column count, and with them the table's footprint.
                return false;
            }

            // get the inserted Range
            ExcelRange insertedRange = XmlComponentUtils.CreateRangeFromCellReference(Worksheet, cellCompDef.Position);

            // perform any component-specific post-insert processing
            PostInsertUpdate(cellCompDef, insertedRange);

            return true;
        }

        internal override void Edit()
        {
            // Adjusts the position first, then snapshots the columns, runs the dialog, validates
            // the move, saves, and finally rebuilds the metadata origins and the sheet columns.
            TableMetadataSheetRow mdRow = (TableMetadataSheetRow)MetadataRow;
            TableComponent compDef = (TableComponent)GetCompDef();

            // if the Table's spot on the sheet is not populated then the metadata
            // origin does not tell the full story of the latest position -- account
            // for this situation and keep track of it
            ExcelRange targetOriginCell = mdRow.SheetOriginCell ?? mdRow.Origin;
            // When InitializeOriginPosition returns true, the CompDef is rewritten with the
            // position it hands back and saved before the dialog opens.
            CellReference oldCompDefPosition;
            if (InitializeOriginPosition(targetOriginCell, compDef.Position, out oldCompDefPosition))
            {
                // update the CompDef to account for the true position of Table
                compDef.Position = XmlComponentUtils.CreateCellReference(oldCompDefPosition);
                SaveCompDef(compDef);
            }

            // remember what Columns the CompDef had prior to editing
            Column[] prevColDefs = GetColumnDefs(compDef);
            // The column count before editing; ClearUnusedTableOrigins uses it to find the
            // metadata slots that the new, shorter column list no longer uses.
            int prevColCount = prevColDefs != null ? prevColDefs.Length : 0;

            // get the offsets of the columns on the worksheet to match CompDef
            List<int> tableColumnOffsets = GetTableColumnOffsets(targetOriginCell, mdRow.Columns);

            // set the flag that marks the TableComponent being edited
            DTWorkbookContext.TableBeingEdited = compDef;
            try
            {
                if (!EditCompDef(ref compDef))
                {
                    // A cancelled dialog returns before any save, so the sheet and metadata stay
                    // as they were.
                    return;

                }
            }
            finally
            {
                DTWorkbookContext.TableBeingEdited = null;
            }

            // read from the CompDef to see if anything changed
            Column[] colDefs = GetColumnDefs(compDef);

            // make sure the new binding will not overlap existing Components
            ExcelRange newRange;
            // A successful validation clears the old placeholders; a failed one restores the
            // CompDef position to the origin it had before editing.
            if (ValidateNewPosition(targetOriginCell,
                                    compDef.Position,
                                    mdRow.Id,
                                    true,
                                    out newRange))
            {
                ClearPlaceholder();
            }
            else
            {
                // revert to the original position after not moving
                compDef.Position = XmlComponentUtils.CreateCellReference(targetOriginCell);
            }
            
            // Saved on both branches, so column changes made in the dialog persist even when the
            // move is rejected.
            SaveCompDef(compDef);

            // Sheet and metadata updates run only when validation returned a range.
            if (null != newRange)
            {
                // update the column origins of the table in the metadata
                UpdateTableOrigins(newRange, mdRow, colDefs, tableColumnOffsets);
                // UpdateTableOrigins has already extended tableColumnOffsets in place, so the call
                // below uses the same offsets that were written to the metadata.
                ClearUnusedTableOrigins(mdRow, colDefs != null ? colDefs.Length : 0, prevColCount);
                UpdateTableComponentColumns(newRange, compDef.ComponentID, colDefs, tableColumnOffsets);
            }
        }
        
        /// <summary>
        /// Blanks the column origin slots from iStartCol up to cCols - 1, never touching slot 0,
        /// which holds the table origin. For example, iStartCol 2 and cCols 5 clears slots 2, 3 and
        /// 4; with iStartCol 0 the loop still starts at 1.
        /// </summary>
        private static void ClearUnusedTableOrigins(TableMetadataSheetRow tableMD, int iStartCol, int cCols)
        {
            for (int iCol = iStartCol > 0 ? iStartCol : 1; iCol < cCols; iCol++)
            {
                tableMD.SetColumnOriginAddress(iCol, null);
            }
        }

        /// <summary>
        /// Copies the text of one edited sheet cell into the matching column's header label or
        /// value expression, saves only when the text changed, and always redraws.
        /// </summary>
        internal override void DirectEdit(ExcelRange cell)
        {
            if (!cell.IsSingleCell)
            {
                throw new AdfdiException("expected single cell");
            }

            TableMetadataSheetRow md = (TableMetadataSheetRow)MetadataRow;
            if (md.Columns.Count == 0)
            {
                // A table with no column metadata has nothing to map the cell onto.
                return;
            }

            // figure out which column... this isn't super efficient but it supports random tor editing
            ColumnMetadata editColumn = FindColumn(md, cell);
            if (null == editColumn)
            {
                // The cell lies in no column of the table, so there is nothing to update.
                return;
            }
            TableComponent compDef = (TableComponent)GetCompDef();
            Column colDef = editColumn.Column;
            StringExpression expr;

            // A cell on the same sheet row as the column origin is the header; any other row is
            // treated as the value row.
            int editColRowIndex = editColumn.Origin.SheetRow;

            if (cell.SheetRow == editColRowIndex)
            {
                if ((null == colDef.HeaderLabel))
                {
                    // Creates the header label the first time a header is typed in directly.
                    colDef.HeaderLabel = new LabelExpression();
                }

                expr = colDef.HeaderLabel;
            }
            else
            {
                expr = GetDirectEditColumnValueExpression(colDef);
            }

            // An empty cell gives null, so clearing a cell can set the expression to null.
            string newValue = cell.Value2 == null ? null : cell.Value2.ToString();
            if (!CommonUtils.AreNullOrEqual(newValue, expr.Value))  // use null-SAFE equals
            {
                expr.Value = newValue;
                SaveCompDef(compDef);
            }
            // Redraws even when nothing changed, so the placeholder text replaces whatever was
            // typed.
            Draw();
        }

        /// <summary>
        /// Linear search that matches only on sheet column; returns null when no column origin
        /// shares the cell's column.
        /// </summary>
        private ColumnMetadata FindColumn(TableMetadataSheetRow mdRow, ExcelRange cell)
        {
            foreach (ColumnMetadata columnMd in mdRow.Columns)
            {
                if (columnMd.Origin.SheetColumn == cell.SheetColumn)
                {
                    return columnMd;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns a new list holding the existing columns, followed by one CreateTreeColumn result
        /// for each non-empty attribute name, in node-definition order and then item order. Null or
        /// empty entries are logged and skipped rather than failing.
        /// </summary>
        protected List<Column> InitializeColumnsFromTree(PageDefBindingTree tree,
                                                         Column[] columns)
        {
            // A new list is always built, so the caller's array is never modified.
            List<Column> compColumns = (null == columns || 0 == columns.Length) ?
                new List<Column>() :    // no pre-existing CompDef columns
                new List<Column>(columns);

            if (null != tree.NodeDefinitions && 0 < tree.NodeDefinitions.Count)
            {
                foreach (PageDefBindingTree.TreeNodeDefinition nodeDef in tree.NodeDefinitions)
                {
                    if (null != nodeDef && null != nodeDef.Items && 0 < nodeDef.Items.Count)
                    {
                        foreach (PageDefBindingTree.TreeNodeAttrNamesItem item in nodeDef.Items)
                        {
                            string colName;
                            if (null != item && !string.IsNullOrEmpty(colName = item.Value))
                            {
                                Column nodeColumn = CreateTreeColumn(tree.Id, colName);
                                compColumns.Add(nodeColumn);
                            }
                            else
                            {
                                Logger.CommonLogger.LogVerbose(
                                    "skipped attribute with null/empty value from tree: {0}, nodeDef: {1}",
                                    tree.Id, nodeDef.DefName);
                            }
                        }
                    }
                    else
                    {
                        Logger.CommonLogger.LogVerbose("no attributes to add from tree: {0}, nodeDef: {1} - items collection is null/empty", tree.Id, nodeDef.DefName);
                    }
                }
            }
            else
            {
                Logger.CommonLogger.LogVerbose("nodeDefs collection is null or empty for tree: {0}", tree.Id);
            }

            return compColumns;
        }

        /// <summary>
        /// The range is two rows deep and as wide as the column count; with no columns it is just
        /// the origin cell.
        /// </summary>
        protected override ExcelRange GetComponentRange(CellComponent compDef)
        {
            // verify the argument
            if (compDef == null)
            {
                // Throws instead of returning null, because Insert uses the result directly in its
                // overlap check.
                throw new ArgumentNullException("compDef");
            }

            // get the origin of the Table
            TableComponent tableCompDef = (TableComponent)compDef;
            ExcelRange originRange = XmlComponentUtils.CreateRangeFromCellReference(Worksheet, tableCompDef.Position);

            // get the ColumnDefs
            Column[] columnDefs = GetColumnDefs(tableCompDef);
            if (null == columnDefs || 0 == columnDefs.Length)
            {
                // No columns, but we still return a valid range (with the correct
                // row size) to indicate the placement of the placeholder
                return originRange;
            }

            // the origin cell let's us build our range
            ExcelRange rangeRet = GetInsertedTableRange(originRange, columnDefs.Length);

            // all done
            return rangeRet;
        }

        /// <summary>
        /// Turns each column origin into a distance from the table origin. For example, a table
        /// origin in column 3 with column origins in columns 3, 5 and 4 gives 0, 2, 1, which is
        /// sorted to 0, 1, 2.
        /// </summary>
        private static List<int> GetTableColumnOffsets(ExcelRange tableOrigin,
                                                       List<ColumnMetadata> columnsMD)
        {
            List<int> colOffsets = new List<int>();

            if ((null == tableOrigin) || (null == columnsMD) || (0 == columnsMD.Count))
            {
                // Missing input gives an empty list, which later callers treat as a table with no
                // columns yet.
                return colOffsets;
            }

            // calculate the column offsets from the passed in ExcelRange
            int tableOriginColumn = tableOrigin.SheetColumn;
            
            // Metadata entries with no origin are skipped, so the list can be shorter than the
            // metadata column count.
            ExcelRange colOrigin;
            foreach (ColumnMetadata colMD in columnsMD)
            {
                if (null != colMD)
                {
                    colOrigin = colMD.Origin;
                    if (null != colOrigin)
                    {
                        colOffsets.Add(colOrigin.SheetColumn - tableOriginColumn);
                    }
                }
            }

            // make sure the Columns got added in the correct order
            colOffsets.Sort();

            return colOffsets;
        }

        protected static void InsertTableColumns(ref ExcelRange origin, int numCols)
        {
            // The address is captured before the insert so that origin can be looked up again at
            // the same address afterwards.
            string oldAddress = origin.Address;

            // select a range of n columns starting at origin and then insert it
            ExcelRange insertRangeLeft = origin.Worksheet.GetRange(origin, origin[1, Math.Max(0, numCols - 1)]);
            insertRangeLeft.Insert(ExcelInsertShiftDirection.ShiftToRight);

            // reset where origin is (since it may have changed after the insert)
            // NOTE, if you are doing multiple insert/deletes over same cell; origin row/column lookups
            // will end up being out of date and return bad data so you need to clear the range cached in the
            // excel cell obj so that origin.SheetRow and origin.SheetColumn. will return valid data
            origin = insertRangeLeft.Worksheet.GetRange(oldAddress);
        }

        /// <summary>
        /// Handles a table whose columns are packed side by side: offsets run 0 to numCols - 1
        /// before the full overload is called.
        /// </summary>
        protected void UpdateTableComponentColumns(ExcelRange targetRange,
                                                   string compId,
                                                   Column[] columns)
        {
            int numCols = columns == null ? 0 : columns.Length;

            // generate columnOffsets
            List<int> columnOffsets = new List<int>(numCols);
            for (int offset = 0; offset < numCols; offset++)
            {
                columnOffsets.Add(offset);
            }

            UpdateTableComponentColumns(targetRange, compId, columns, columnOffsets);
        }

        /// <summary>
        /// Rewrites the header and cell placeholders for every column in the new list, removes
        /// sheet columns the list no longer has, and renames compId to cover the table's new
        /// extent. Extra columns are appended after the rightmost existing offset. For example,
        /// offsets [0, 3] and four columns become [0, 3, 4, 5].
        /// </summary>
        protected void UpdateTableComponentColumns(ExcelRange targetRange,
                                                   string compId,
                                                   Column[] columns,
                                                   List<int> columnOffsets)
        {
            int curTableCols = columnOffsets.Count;
            int newTableCols = null == columns ? 0 : columns.Length;

            if (newTableCols > curTableCols)
            {
                // fire in the hole!! - we have completely new columns to add
                int startOffset = curTableCols > 0 ?
                                       columnOffsets[curTableCols - 1] + 1
                                     : 0;
                for (int iCol = curTableCols; iCol < newTableCols; iCol++)
                {
                    columnOffsets.Add(startOffset++);
                }
            }

            ExcelRange targetHeaderCell = targetRange[0, 0];
            // walk existing columns and update their placeholders...
            int iyCol;
            // The placeholder cell for column i is located in the header row at offsets[i].
            for (iyCol = 0; iyCol < newTableCols; iyCol++)
            {
                // get the next column definition and clear the cell
                int offset = columnOffsets[iyCol];
                ExcelRange colCell = targetHeaderCell[0, offset];
                UpdateTableColumnPlaceholders(columns[iyCol], colCell);
            }

            if (iyCol < curTableCols)
            {
                // Surplus columns are removed from right to left, so deleting one does not shift
                // the offsets of those still waiting to be removed.
                for (int iiCol = curTableCols - 1; iiCol >= iyCol; iiCol--)
                {
                    int offset = columnOffsets[iiCol];
                    ExcelRange colCell = targetHeaderCell[0, offset];

                    if (0 != offset)
                    {
                        // Deletes both rows of the column and shifts the cells to the right
                        // leftward.
                        ExcelRange colRange = colCell.Worksheet.GetRange(colCell, colCell[1, 0]);
                        colRange.Delete(ExcelDeleteShiftDirection.ShiftToLeft);
                    }
                    else
                    {
                        // Offset 0 is the table origin, so its cells are cleared instead of
                        // deleted, which keeps the anchor in place.
                        ClearCellPlaceholder(colCell[0, 0], 2, true);
                    }
                }
            }

            // rename the target range to account for new column arrangement
            int lastOffset = newTableCols > 0 ? columnOffsets[newTableCols - 1] : 0;

            // Row 1 is used so that the named range covers both the header row and the cell row.
            ExcelRange lastHeaderCell = targetHeaderCell[1, lastOffset];

            ExcelRange newNamedRange = targetRange.Worksheet.GetRange(targetHeaderCell, lastHeaderCell);
            newNamedRange.CreateOrUpdateNamedRange(compId, true);
        }

        /// <summary>
        /// Rewrites placeholders at the origins already recorded in the metadata. Each metadata Id
        /// selects a column definition by its position in the array.
        /// </summary>
        protected void ReinitializeTablePlaceholders(List<ColumnMetadata> columnsMD,
                                                     Column[] columns)
        {
            if ((null == columnsMD) || (0 == columnsMD.Count) ||
                (null == columns) || (0 == columns.Length))
            {
                return;
            }

            ExcelRange colOrigin;
            Column colDef;
            foreach (ColumnMetadata colMD in columnsMD)
            {
                if (null != colMD)
                {
                    colOrigin = colMD.Origin;
                    if (null != colOrigin)
                    {
                        colDef = columns[colMD.Id];
                        UpdateTableColumnPlaceholders(colDef, colOrigin);
                    }
                }
            }

            return;
        }

        /// <summary>
        /// Writes the header label text and header style into the origin cell, and the
        /// kind-specific placeholder text and cell style into the cell directly below it.
        /// </summary>
        private void UpdateTableColumnPlaceholders(Column col, 
                                                   ExcelRange colOrigin)
        {
            if ((null == col) || (null == colOrigin))
            {
                return;
            }

            // A missing header label writes an empty string, which blanks the header cell.
            string headerPlaceholder = null != col.HeaderLabel ? col.HeaderLabel.Value : string.Empty;
            string cellPlaceholder   = GetColumnPlaceholderText(col);   // switch on column kind

            // assuming the origin always points at the upper-left corner...
            colOrigin = colOrigin[0, 0];

            UpdateCellPlaceholder(headerPlaceholder, colOrigin, col.HeaderStyleName);
            UpdateCellPlaceholder(cellPlaceholder, colOrigin[1, 0], col.CellStyleName);
        }

        /// <summary>
        /// Picks the placeholder text by column and subcomponent type: output and input text use
        /// their value, a list of values uses its list ID, a tree node list uses its list value,
        /// and a model-driven component uses its value. A missing subcomponent or missing value
        /// gives an empty string, and any other type throws ArgumentOutOfRangeException.
        /// </summary>
        private static string GetColumnPlaceholderText(Column col)
        {
            Subcomponent comp = null;

            if (col is ReadOnlyColumn)
            {
                ReadOnlyColumn roCol = col as ReadOnlyColumn;
                comp = roCol.OutputText;
            }
            else if (col is EditableColumn)
            {
                EditableColumn roCol = col as EditableColumn;
                comp = roCol.UpdateComponent;
            }
            else
            {
                throw new ArgumentOutOfRangeException("col.GetType()", col.GetType().ToString());
            }

            if (null == comp)
            {
                return string.Empty;
            }

            if (comp is OutputText)
            {
                if (null == (comp as OutputText).Value)
                {
                    return string.Empty;
                }

                return (comp as OutputText).Value.Value;
            }

            if (comp is InputText)
            {
                if (null == (comp as InputText).Value)
                {
                    return string.Empty;
                }

                return (comp as InputText).Value.Value;
            }

            if (comp is ListOfValues)
            {
                if (null == (comp as ListOfValues).ListID)
                {
                    return string.Empty;
                }

                return (comp as ListOfValues).ListID.ID;
            }

            if (comp is TreeNodeList)
            {
                TreeNodeList lst = comp as TreeNodeList;
                if (null == lst.List)
                {
                    return string.Empty;
                }

                return lst.List.Value;
            }

            if (comp is ModelDrivenColumnComponent)
            {
                ModelDrivenColumnComponent mdc = comp as ModelDrivenColumnComponent;
                if (null != mdc.Value && !String.IsNullOrEmpty(mdc.Value.Value))
                {
                    return mdc.Value.Value;
                }

                return String.Empty;
            }

            throw new ArgumentOutOfRangeException("comp.GetType()", comp.GetType().ToString());
        }

        internal override void ClearPlaceholder()
        {
            // Screen updating is suspended while the placeholders are cleared, so the sheet is not
            // repainted once for each column.
            ExcelApplication.Instance.InvokeWithNoScreenUpdating(ClearTableComponentPlaceholders);
        }

        private void ClearTableComponentPlaceholders()
        {
            TableMetadataSheetRow mdRow = (TableMetadataSheetRow)MetadataRow;
            if (null == mdRow.Columns)
            {
                return;
            }

            // blow away each column placeholder - we have to loop over the columns to handle
            // the fixed header labels
            int colSize = mdRow.Columns.Count;
            // Clears each column by its own origin, since column origins are not necessarily
            // adjacent.
            for (int iCol = 0; iCol < colSize; iCol++)
            {
                ExcelRange origin = mdRow.GetColumnOrigin(iCol);
                // Uses the same arguments used elsewhere when the first column is emptied instead
                // of deleted.
                ClearCellPlaceholder(origin, 2, true);
            }
        }

        protected override void RemoveRanges()
        {
            // Removes the workbook name whose key is the metadata row Id.
            Worksheet.Workbook.DeleteNamedRange(MetadataRow.Id);
        }

        /// <summary>
        /// Stores the A1-style address of each column's header cell in the metadata, in column
        /// order. Missing offsets are appended after the last one, just as
        /// UpdateTableComponentColumns does, and because columnOffsets is extended in place the
        /// caller's list changes as well.
        /// </summary>
        protected static void UpdateTableOrigins(ExcelRange origin,
                                                 TableMetadataSheetRow tableMD,
                                                 Column[] columns,
                                                 List<int> columnOffsets)
        {
            // need to write the origin as an A1-formatted address in order to survive a
            // roll-trip to Excel
            ExcelRange originCell = origin[0, 0];

            int colSize = columns != null ? columns.Length : 0;
            // With zero columns, only slot 0 is written, so the table origin is still recorded.
            if (0 == colSize)
            {
                // table origin cell is considered a column as well
                string headerRef = originCell.CreateRangeRefFormula(true);
                tableMD.SetColumnOriginAddress(0, headerRef);
                return;
            }

            // expand columnOffsets so it has enough entries
            int curOffsetSize = columnOffsets.Count;
            if (colSize > curOffsetSize)
            {
                int startOffset = curOffsetSize > 0 ?
                                       columnOffsets[curOffsetSize - 1] + 1
                                     : 0;
                for (int iCol = curOffsetSize; iCol < colSize; iCol++)
                {
                    columnOffsets.Add(startOffset++);
                }
            }

            for (int iCol = 0; iCol < colSize; iCol++)
            {
                int offset = columnOffsets[iCol];
                ExcelRange colCell = originCell[0, offset];
                string colRef = colCell.CreateRangeRefFormula(true);
                tableMD.SetColumnOriginAddress(iCol, colRef);
            }
        }

        /// <summary>
        /// Builds the table's two-row range. For example, an origin at row 5, column 2 with four
        /// columns covers rows 5 to 6 and columns 2 to 5.
        /// </summary>
        private ExcelRange GetInsertedTableRange(ExcelRange originCell, int numColumns)
        {
            //  The first numCols cells cells get occupied by the components, so e.g.
            //  if we have a TableComponent with 4 columns, this method will return
            //  a range that starts from the origin and ends four columns to the right of the origin
            int topRow = originCell.SheetRow;
            int bottomRow = topRow + NumHeaderRows;

            int leftColumn = originCell.SheetColumn;
            int rightColumn = leftColumn + (numColumns - 1);

            ExcelRange rangeRet = Worksheet.GetRange(topRow,
                                                     leftColumn,
                                                     bottomRow,
                                                     rightColumn);

            return rangeRet;
        }
        #endregion internal instance methods
    }
}
