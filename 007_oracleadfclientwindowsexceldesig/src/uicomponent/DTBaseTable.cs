/*
 * Handles a table component on an Excel worksheet at design time: inserting it, editing it through
 * a dialog, editing its cells in place, and drawing its placeholder cells. Insert and Edit flag
 * the worksheet manager while the dialog runs and clear the flag afterwards, then work out the
 * table's target range and write its columns. Edit also moves each cached column origin, using
 * column offsets it records before the dialog opens, so gaps between columns survive a move. The
 * nested writer first collects header text, placeholder text and style ranges for each column,
 * then writes them all in one pass. Subclasses supply the column definitions, tree columns,
 * post-insert work and the value expression, and may override the extra-header hooks, which do
 * nothing by default.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.compdef.cache;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.designtime.pagedef;
using oracle.adf.client.windows.excel.designtime.res;
using oracle.adf.client.windows.excel.om.api;
namespace oracle.adf.client.windows.excel.designtime.uicomponent
{
    /// <summary>
    /// A table takes up NumHeaderRows + 1 sheet rows: a header row on each column's origin row and
    /// one placeholder body row below it. Columns may sit at non-contiguous offsets from the table
    /// origin.
    /// </summary>
    internal abstract class DTBaseTable : DTCellComponent
    {
        /// <summary>
        /// Edit calls this before and after the dialog, and GetComponentRange calls it too; each
        /// caller treats a null result the same as zero columns.
        /// </summary>
        protected abstract Column[] GetColumnDefs(BaseTableDef baseTableDef);

        /// <summary>
        /// InitializeColumnsFromTree calls this once for every non-empty attribute name it finds in
        /// the tree's node definitions.
        /// </summary>
        protected abstract Column CreateTreeColumn(string treeId,

                                                         string colName);

        /// <summary>
        /// Insert calls this as its last step, only after the dialog was confirmed, the range
        /// resolved and no overlap was found; newOrigin is the definition's Position resolved on
        /// Worksheet.
        /// </summary>
        protected abstract void PostInsertUpdate(CellComponent cellCompDef,

                                                       ExcelRange newOrigin);

        /// <summary>
        /// DirectEdit uses this for any edited cell that is neither the header row nor the row just
        /// above it; a null result means the typed text is not stored, though the definition is
        /// still saved.
        /// </summary>
        protected abstract StringExpression GetDirectEditColumnValueExpression(Column columnDef);

        /// <summary>
        /// The table rectangle runs from the origin row down to origin row + NumHeaderRows, so two
        /// rows in all; the clearing code passes NumHeaderRows + 1 as that height.
        /// </summary>
        protected const int NumHeaderRows = 1;
        internal DTBaseTable()
        {
        }

        /// <summary>
        /// Returns false without changing the sheet when the range is merged, the dialog is
        /// cancelled, the new position cannot be resolved, or the table would overlap another
        /// component.
        /// </summary>
        internal override bool Insert(PageDefBinding binding, ExcelRange range)
        {
            if (range.IsInMergedArea)
            {
                MsgUtils.ReportError(DTResources.CannotInsertTableIntoMergedRange);
                return false;
            }

            // Worksheet must be set before GetComponentRange below, which resolves the
            // definition's position against it.
            Worksheet = range.Worksheet;
            CellComponent compDef = CreateNewCompDef(binding, range);

            //Workaround bug 12436764
            Designer.WorksheetManager.BaseTableBeingEdited = compDef as BaseTableDef;
            // These flags exist only while the dialog runs; the finally block clears them even
            // when the dialog throws or is cancelled.
            Designer.WorksheetManager.ComponentBeingInserted = compDef;

            try
            {
                if (!EditNewCompDef(ref compDef))
                {
                    return false;
                }
            }
            finally //if we died somewhere, clear this out for next time
            {
                Designer.WorksheetManager.BaseTableBeingEdited = null;
                Designer.WorksheetManager.ComponentBeingInserted = null;
            }

            // With no cache yet, this is the plain rectangle: two rows by the number of column
            // definitions, starting at the definition's position.
            ExcelRange componentRange = GetComponentRange(compDef);
            if (componentRange == null)
            {
                // A null range means the chosen position could not be resolved on this worksheet.
                ShowUnableToMoveWarning(compDef.Position);
                return false;
            }

            // An overlap ends the insert with false, and this method writes nothing to the sheet.
            if (ComponentOverlaps(componentRange, null))
            {
                return false;
            }

            ExcelRange newOrigin = compDef.Position.GetRange(Worksheet);
            PostInsertUpdate(compDef, newOrigin);

            return true;
        }

        /// <summary>
        /// Works in this order: find the original origin, record the old column count and offsets,
        /// run the dialog, then re-lay out the columns only if the table moved. Cancelling reloads
        /// the definition and the cached columns, so changes made inside the dialog are dropped and
        /// nothing is redrawn.
        /// </summary>
        internal override void Edit()
        {
            BaseTableDefCache baseTableDefCache = (BaseTableDefCache) CompDefCache;
            BaseTableDef baseTableDef = (BaseTableDef) GetCompDef();
            // SheetOriginCell is preferred; the cache's Origin is used only when it is null.
            ExcelRange originalOrigin = baseTableDefCache.SheetOriginCell;

            if (originalOrigin == null)
            {
                originalOrigin = baseTableDefCache.Origin;
            }

            // Update the position
            CellReference position;
            // If the stored position needs adjusting, the adjusted position is saved at once,
            // before the dialog opens.
            if (InitializeOriginPosition(originalOrigin,
                                         baseTableDef.Position,
                                         out position))
            {
                baseTableDef.Position = new CellReference(position);
                SaveCompDef(baseTableDef);
            }

            //Record some stuff about the last time we saw this baseTableDef
            Column[] oldColumnDefs = GetColumnDefs(baseTableDef);
            // This count comes from before the dialog and later bounds ClearUnusedTableOrigins;
            // oldColumnDefs itself is reloaded after the dialog.
            int numOldCols = oldColumnDefs == null ? 0 : oldColumnDefs.Length;

            //Remember the offsets of the table columns from the table origin.
            //We use this to update the table as needed.
            List<int> originalOffsets = GetTableColumnOffsets
                (originalOrigin, baseTableDefCache.Columns);

            //If an extra table header was defined before
            //the edit, it will need to be restored after the edit.
            bool hadExtraHeader = IsExtraHeaderDefined(baseTableDef);

            //Workaround bug 12436764
            Designer.WorksheetManager.BaseTableBeingEdited = baseTableDef;
            // The editing flag is cleared in the finally block, so a throwing dialog does not
            // leave it set.
            try
            {
                //Run the dialog box
                if (!EditCompDef(ref baseTableDef))
                {
                    // Reloading both the definition and the cache's columns keeps them in step
                    // after a cancelled dialog.
                    CompDefCache.ReloadCompDef();
                    baseTableDefCache.InitializeColumns();
                    return;
                }
            }
            finally
            {
                Designer.WorksheetManager.BaseTableBeingEdited = null;
            }

            //The user must hit "OK" if they've gotten to this point in the code.
            //IE, they made it through the dialog box to the update.
            if (hadExtraHeader)
            {
                //Remove the extra header now so it doesn't end up  
                //in our new ranges from the user-selected location.
                ClearExtraTableHeader(true);
            }

            // Column definitions could have changed--new columns were added
            // or columns were deleted--so we need to ensure we're using
            // the latest information.

            oldColumnDefs = GetColumnDefs(baseTableDef);

            // Only a validated new position clears the old placeholder cells; otherwise Position
            // is forced back to the original origin, and whether updatedOrigin is set depends on
            // ValidateNewPosition.
            ExcelRange updatedOrigin;
            if (ValidateNewPosition(originalOrigin, baseTableDef, out updatedOrigin))
            {
                ClearPlaceholder();
            }
            else
            {
                // Keep the position the same
                baseTableDef.Position = new CellReference(originalOrigin);
            }

            // The definition is saved in both branches, so column changes made in the dialog are
            // kept even when the move is rejected.
            SaveCompDef(baseTableDef);
            
            // An updatedOrigin will have been found
            // when the original location has been
            // changed.
            if (updatedOrigin != null)
            {
                //Also need to update the definition.
                //Note that "offset" would be more correct, but "origin" is consistent with what's happening in the table def cache....
                baseTableDefCache.InitializeColumns();

                //Now, figure out how to update the table and the component.
                //updatedOrigin is the new location for the first header column.
                //Update all the columns based on the supposedly new location (updatedOrigin)
                //and the old column def.
                UpdateTableOrigins(updatedOrigin, baseTableDefCache, oldColumnDefs, originalOffsets);

                //Clear out any extra body rows.
                //Only applies if the number of columns has shrunk.
                ClearUnusedTableOrigins(baseTableDefCache,
                                        oldColumnDefs != null ? oldColumnDefs.Length : 0,
                                        numOldCols);

                // Update the range coordinates saved under the component ID
                UpdateTableComponentColumns(updatedOrigin,
                                            baseTableDef.ComponentID,
                                            oldColumnDefs, // The one from before edit
                                            originalOffsets);
            }
        }

        /// <summary>
        /// Replaces any existing tooltip with a new label whose value is a binding hint built from
        /// the tree id, the column ID and "tooltip".
        /// </summary>
        protected static void SetColumnTooltip(Column columnDef,

                                                     string treeId)
        {
            columnDef.Tooltip = new LabelExpression();
            columnDef.Tooltip.Value = ExpressionUtils.ConstructBindingHintExpression
                (treeId, columnDef.ID, "tooltip");
        }

        /// <summary>
        /// Clears origin addresses for indexes iStartCol up to cCols - 1 and never touches index 0.
        /// For example, shrinking from 5 columns to 3 clears indexes 3 and 4; if the new count is
        /// 0, clearing starts at 1, so index 0 keeps its origin; if the table grew, the loop does
        /// not run.
        /// </summary>
        private static void ClearUnusedTableOrigins(BaseTableDefCache tableMD, int iStartCol, int cCols)
        {
            // Leave the first column alone
            for (int i = (iStartCol > 0) ? iStartCol : 1; i < cCols; i++)
            {
                tableMD.SetColumnOriginAddress(i, null);
            }
        }

        /// <summary>
        /// The column is found by sheet column alone; the row offset from that column's origin then
        /// picks what the text edits: the origin row edits the header label, the row above edits
        /// the column group label, and any other row edits the column's value expression.
        /// </summary>
        internal override void DirectEdit(ExcelRange cell)
        {
            if (!cell.IsSingleCell)
            {
                throw new AdfdiException("expected single cell");
            }

            // A table with no cached columns ignores the edit and is not redrawn.
            BaseTableDefCache baseTableDefCache = (BaseTableDefCache) CompDefCache;
            if (baseTableDefCache.Columns.Count == 0)
            {
                return;
            }

            ColumnDefCache columnDefCache = FindColumn(baseTableDefCache,
                                                       cell);
            if (columnDefCache == null)
            {
                // A cell outside every column leaves the definition unchanged and skips the
                // redraw.
                return;
            }

            BaseTableDef baseTableDef = (BaseTableDef)GetCompDef();
            Column column = columnDefCache.ColumnDef;
            StringExpression exp;

            bool isHeaderLabelDirectEdit = false;
            int originSheetRow = columnDefCache.Origin.SheetRow;
            int sheetRow = cell.SheetRow;

            if (sheetRow == originSheetRow)
            {
                if (column.HeaderLabel == null)
                {
                    // The label object is created even if the text turns out unchanged; it is only
                    // saved when the text differs.
                    column.HeaderLabel = new LabelExpression();

                    // Header labels themselves are never nulled out
                    // So we can't just defer doing this until we
                    // actually make a change to a column
                    
                }

                exp = column.HeaderLabel;
            }
            // Direct edit of column group label text
            else if (sheetRow == originSheetRow - 1)
            {
                isHeaderLabelDirectEdit = true;
                exp = GetColumnGroupLabelExpression(column);
            }
            else // Direct edit of Column Component text
            {
                // Any row other than the origin row or the one above it lands here, including rows
                // below the placeholder row within the same sheet column.
                exp = GetDirectEditColumnValueExpression(column);
            }

            object newValue = cell.Value2;
            // Value2 is turned into text with ToString, so a numeric entry of 5 is compared and
            // stored as "5"; an empty cell gives null.
            string newString = (newValue == null)
                ? null
                : newValue.ToString();
            
            string oldString = (exp == null)
                ? null
                : exp.Value;

            // The comparison is ordinal, and null equals null, so clearing a cell whose expression
            // is already null saves nothing.
            if (!String.Equals(newString, oldString, StringComparison.Ordinal))
            {
                if (exp != null)
                {
                    exp.Value = newString;
                }
                // This save runs even when exp is null, in which case the typed text is not kept.
                SaveCompDef(baseTableDef);

                //If the column group label was deleted, then we need to also delete
                //the extraHeader from the sheet because it no longer serves a purpose.
                if (isHeaderLabelDirectEdit && string.IsNullOrEmpty(newString))
                {
                    //For now, we always clean up the extra header if its label is deleted.
                    ClearExtraTableHeader(true);
                }
            }

            // The redraw runs whenever a column matched, changed or not, so the cell is rewritten
            // from the definition, for example with the apostrophe prefix added to text starting
            // with "=".
            Draw();
        }

        /// <summary>
        /// Returns the first cached column whose origin is in the same sheet column as the cell,
        /// whatever its row, or null if none matches.
        /// </summary>
        private static ColumnDefCache FindColumn(BaseTableDefCache defCache,
                                                 ExcelRange cell)
        {
            foreach (ColumnDefCache columnDefCache in defCache.Columns)
            {
                if (columnDefCache.Origin.SheetColumn == cell.SheetColumn)
                {
                    return columnDefCache;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns a new list: the given columns in their order, followed by one tree column for
        /// every non-empty attribute name across all node definitions, in definition order.
        /// Duplicate names are not filtered. The input array is not modified.
        /// </summary>
        protected List<Column> InitializeColumnsFromTree(PageDefBindingTree tree,  Column[] columns)
        {
            List<Column> columnDefs = (columns == null || columns.Length == 0)
                                     ? new List<Column>()
                                     : new List<Column>(columns);
            if (tree.NodeDefinitions != null && tree.NodeDefinitions.Count > 0)
            {
                foreach (PageDefBindingTree.TreeNodeDefinition treeNodeDef
                         in tree.NodeDefinitions)
                {
                    if (treeNodeDef != null && treeNodeDef.Items != null && treeNodeDef.Items.Count > 0)
                    {
                        foreach (PageDefBindingTree.TreeNodeAttrNamesItem item
                                 in treeNodeDef.Items)
                        {
                            if (item != null)
                            {
                                string attributeName;
                                // The attribute name is assigned and tested in the same condition.
                                if (!string.IsNullOrEmpty((attributeName = item.Value)))
                                {
                                    Column columnDef = CreateTreeColumn(tree.Id, attributeName);
                                    columnDefs.Add(columnDef);
                                    // continue skips the verbose log below, which is reached only
                                    // for null items or empty names.
                                    continue;
                                }
                            }
                            // Skip any null/empty attribute names - malformed pagedef
                            Logger.CommonLogger.LogVerbose(
                                "skipped attribute with null/empty value from tree: {0}, nodeDef: {1}", new object[]
                                    {
                                         tree.Id,
                                         treeNodeDef.DefName
                                    });
                        }
                    }
                    else
                    {
                        Logger.CommonLogger.LogVerbose(
                            "no attributes to add from tree: {0}, nodeDef: {1} - items collection is null/empty",
                            new object[]
                                {
                                     tree.Id,
                                     treeNodeDef.DefName
                                });
                    }
                }
            }
            else
            {
                Logger.CommonLogger.LogVerbose(
                    "nodeDefs collection is null or empty for tree: {0}", new object[]
                        {
                             tree.Id
                        });
            }

            return columnDefs;
        }

        /// <summary>
        /// Throws on a null definition and returns null when the position cannot be resolved. With
        /// no columns, the result is just the position's range. Without a cache, the result is a
        /// contiguous rectangle; with a cache, it is the union of the two-row strips at the cached
        /// column offsets.
        /// </summary>
        protected override ExcelRange GetComponentRange(CellComponent compDef)
        {
            if (compDef == null)
            {
                throw new ArgumentNullException("compDef");
            }
            BaseTableDef tableDef = (BaseTableDef) compDef;
            ExcelRange ret = tableDef.Position.GetRange(Worksheet);

            if (ret == null)
            {
                return null;
            }

            Column[] columnDefs = GetColumnDefs(tableDef);

            if (columnDefs == null || columnDefs.Length == 0)
            {
                return ret;
            }

            BaseTableDefCache baseTableDefCache = CompDefCache == null
             ? null
             : (BaseTableDefCache)CompDefCache;

        if (baseTableDefCache == null)
        {
            // For example, an origin at row 5, column 3 with 4 columns gives rows 5 to 6 and
            // columns 3 to 6.
            return GetInsertedTableRange(ret, columnDefs.Length);
        }
        else
        {
            // The offsets are measured from the cache's origin but applied to the definition's
            // position, so a moved table keeps its column gaps.
            List<int> columnOffSets = GetTableColumnOffsets(baseTableDefCache.Origin,
                                                            baseTableDefCache.Columns);
            return GetEditedTableRange(ret, columnOffSets);
        }
        }

        /// <summary>
        /// Gives each cached column's distance in columns from the table origin, skipping null
        /// entries and null origins, sorted ascending. For example, with the origin in column 2 and
        /// columns in sheet columns 5, 2 and 3, the result is [0, 1, 3]. Null or empty input gives
        /// an empty list.
        /// </summary>
        protected static List<int> GetTableColumnOffsets(ExcelRange tableOrigin,
                                                        List<ColumnDefCache> columnDefCaches)
        {
            List<int> retVal = new List<int>();
            if (tableOrigin == null || columnDefCaches == null ||
                columnDefCaches.Count == 0)
            {
                return retVal;
            }

            int iTableOrigin = tableOrigin.SheetColumn;
            foreach (ColumnDefCache colDefCache in columnDefCaches)
            {
                if (colDefCache == null) continue;
                ExcelRange origin = colDefCache.Origin;
                if (origin == null) continue;
                retVal.Add(origin.SheetColumn - iTableOrigin);
            }
            // Sorting them ensures a consistent order with which to compare.
            retVal.Sort();
            return retVal;
        }

        /**
         * Insert table columns at the given table origin.
         * <p/>
         * Values in the table origin will be shifted to the right.
         *
         * @param origin Table origin
         * @param numCols Total number of table columns
         *
         * @throws { AdfdiException If a COM error occurs.
         */
        protected static void InsertTableColumns(ref ExcelRange origin,
                                               int numCols)
        {
            // The address is captured before the insert so that origin can be resolved again to
            // the same sheet location afterwards, which the newly inserted cells now occupy.
            String oldOriginRefString = origin.Address;
            ExcelWorksheet sheet = origin.Worksheet;

            // Insert procedure must be invoked on a multi-column range.
            ExcelRange range = sheet.GetRange(origin,
                                              origin[1, Math.Max(0, numCols - 1)]);

            // The range spans both table rows and numCols columns, with numCols 0 clamped to one
            // column, so header and body cells shift right together.
            range.Insert(ExcelInsertShiftDirection.XL_SHIFT_TO_RIGHT);
            origin = range.
                Worksheet.
                GetRange(oldOriginRefString);
        }

        /// <summary>
        /// Treats the columns as contiguous: 3 columns get offsets [0, 1, 2].
        /// </summary>
        protected void UpdateTableComponentColumns(ExcelRange targetRange,
                                                   string compId,
                                                   Column[] columns)
        {
            int numCols = (columns == null) ? 0 : columns.Length;
            List<int> columnOffsets = new List<int>(numCols);
            for (int i = 0; i < numCols; i++)
            {
                columnOffsets.Add(i);
            }

            UpdateTableComponentColumns(targetRange,
                                        compId,
                                        columns,
                                        columnOffsets);
        }

        /// <summary>
        /// Writes each column's header and placeholder at its offset from targetRange's top-left
        /// cell. It removes the strips of columns that no longer have a definition, names the whole
        /// table area with compId, and then calls the extra-header hook. The columnOffsets list is
        /// extended in place when columns were added.
        /// </summary>
        protected void
        UpdateTableComponentColumns(ExcelRange targetRange,
                                   string compId,
                                   Column[] columns,
                                   List<int> columnOffsets)
        {
            int iOrigCols = columnOffsets.Count;
            int cCols = (columns != null) ? columns.Length : 0;

            // If we have more than before, add a bunch of new offsets
            // for the ones that don't have offsets yet.
            if (cCols > iOrigCols)
            {
                // New columns are placed right after the last existing offset. For example,
                // offsets [0, 2] with 4 columns become [0, 2, 3, 4].
                int iFirstOffsetForNewCol = (iOrigCols > 0)
                    ? columnOffsets[iOrigCols - 1] + 1
                    : 0;

                for (int i = iOrigCols; i < cCols; i++)
                {
                    columnOffsets.Add(iFirstOffsetForNewCol++);
                }
            }

            DTTableWriter writer = new DTTableWriter(this);
            int iCol = 0;
            ExcelRange origin = targetRange[0, 0];
            while (iCol < cCols)
            {
                int offset = columnOffsets[iCol];
                ExcelRange range = origin[0, offset];
                int sheetRow = range.SheetRow;
                int sheetCol = range.SheetColumn;

                writer.TrackColumnData(columns[iCol], sheetRow, sheetCol);

                iCol++;
            }

            writer.Render();

            // No columns left?
            // Delete any orphaned region ridding the real estate for new columns.
            // Skip if we have no more columns because the placeholder was in one big range
            //  and will be processed above.
            // See ClearTableComponentPlaceholders()
            if (iCol < iOrigCols)
            {
                // Working from the highest index downward keeps the offsets of the columns still
                // to be removed valid, because each delete shifts only the cells to the right of
                // the deleted strip.
                for (int i = iOrigCols - 1; i >= iCol; i--)
                {
                    int offset = columnOffsets[i];
                    ExcelRange range = origin[0, offset];
                    if (offset != 0)
                    {
                        range.Worksheet.
                            GetRange(range, range[1, 0]).
                            Delete(ExcelDeleteShiftDirection.
                                    XL_SHIFT_TO_LEFT);
                    }
                    else
                    {
                        // The strip at offset 0 holds the table origin, so it is cleared in place
                        // rather than deleted.
                        ClearCellPlaceholder(range[0, 0], NumHeaderRows + 1);
                    }
                }
            }

            // Re-create named range
            int iLastCol = cCols > 0
                ? columnOffsets[cCols - 1]
                : 0;

            // The named range covers every column between the first and last offset, gaps
            // included. For example, an origin at B4 with offsets [0, 2, 3] names B4:E5.
            ExcelRange tableEnd = origin[NumHeaderRows, iLastCol];

            targetRange.
                Worksheet.
                GetRange(origin,
                                tableEnd).
                CreateOrUpdateNamedRange(compId, true);

            RenderExtraTableHeader(targetRange,
                                    columns,
                                    columnOffsets);
        }

        /// <summary>
        /// Redraws placeholders at each cached column's current origin, with offsets measured from
        /// the first cache entry's column. The column definition for each cache entry is chosen by
        /// its Index, so the cache order does not have to match the definition order. Any empty
        /// input makes this do nothing.
        /// </summary>
        protected void ReinitializeTablePlaceholders(List<ColumnDefCache> columnDefCaches,
                                                    Column[] columnDefs)
        {
            if (columnDefCaches == null || columnDefCaches.Count == 0 ||
                columnDefs == null || columnDefs.Length == 0)
            {
                return;
            }

            DTTableWriter writer = new DTTableWriter(this);
            ExcelRange firstColumnOrigin = columnDefCaches[0].Origin;
            int tableOriginSheetCol = firstColumnOrigin.SheetColumn;

            List<int> colOffsets = new List<int>();
            List<Column> orderedColumns = new List<Column>();
            foreach (ColumnDefCache columnDefCache in columnDefCaches)
            {
                if (columnDefCache == null) continue;
                ExcelRange origin = columnDefCache.Origin;
                if (origin == null) continue;

                int sheetRow = origin.SheetRow;
                int sheetCol = origin.SheetColumn;

                colOffsets.Add(sheetCol - tableOriginSheetCol);

                // An Index outside columnDefs would throw here, so the cache must match the
                // current definitions.
                Column colDef = columnDefs[columnDefCache.Index];
                orderedColumns.Add(colDef);
                writer.TrackColumnData(colDef, sheetRow, sheetCol);
            }

            writer.Render();
            RenderExtraTableHeader(firstColumnOrigin,
                                    orderedColumns.ToArray(),
                                    colOffsets);
        }

        /// <summary>
        /// Picks the subcomponent shown in the body row, which is a read-only column's OutputText
        /// or an editable column's UpdateComponent, and returns its value text. A list of values
        /// shows its list ID instead. A missing subcomponent or missing value gives an empty
        /// string; any other column or subcomponent type throws.
        /// </summary>
        private static string GetColumnPlaceholderText(Column col)
        {
            // Special case for read-only table (column) and editable table (processor col)
            Subcomponent subComp;
            if (col is ReadOnlyColumn)
            {
                subComp = ((ReadOnlyColumn) col).OutputText;
            }
            else if (col is EditableColumn)
            {
                subComp = ((EditableColumn) col).UpdateComponent;
            }
            else
            {
                throw new ArgumentOutOfRangeException("col", col.GetType(), "Unexpected column type");
            }

            if (subComp == null)
            {
                return String.Empty;
            }

            if (subComp is OutputText)
            {
                if (((OutputText) subComp).Value == null)
                {
                    return String.Empty;
                }

                return ((OutputText) subComp).Value.Value;
            }

            if (subComp is InputText)
            {
                if (((InputText) subComp).Value == null)
                {
                    return String.Empty;
                }

                return ((InputText) subComp).Value.Value;
            }

            if (subComp is InputDateDef)
            {
                if (((InputDateDef) subComp).Value == null)
                {
                    return String.Empty;
                }

                return ((InputDateDef) subComp).Value.Value;
            }

            if (subComp is ListOfValues)
            {
                if (((ListOfValues) subComp).ListID == null)
                {
                    return String.Empty;
                }

                return ((ListOfValues) subComp).ListID.ID;
            }

            if (subComp is TreeNodeList)
            {
                TreeNodeList treeNodeList = (TreeNodeList) subComp;
                if (treeNodeList.List == null)
                {
                    return String.Empty;
                }

                return treeNodeList.List.Value;
            }

            if (subComp is ModelDrivenColumnComponent)
            {
                ModelDrivenColumnComponent mdComp = (ModelDrivenColumnComponent) subComp;
                if (mdComp.Value == null)
                {
                    return String.Empty;
                }

                return mdComp.Value.Value;
            }

            throw new NotImplementedException("Unexpected subcomponent type: " + subComp.GetType());
        }

        internal override void ClearPlaceholder()
        {
            // Screen updating is suppressed while the cells are cleared.
            ExcelApplication.Instance.InvokeWithNoScreenUpdating(ClearTableComponentPlaceholders);
        }

        /// <summary>
        /// Clears the two-row strip at every cached column origin, then clears the extra header
        /// without forcing it. A null columns list returns before the extra header is touched.
        /// </summary>
        private void ClearTableComponentPlaceholders()
        {
            BaseTableDefCache baseTableDefCache = (BaseTableDefCache) CompDefCache;
            List<ColumnDefCache> columnCaches = baseTableDefCache.Columns;
            if (columnCaches == null)
            {
                // Nothing to draw
                return;
            }

            int cCaches = columnCaches.Count;
            for (int i = 0; i < cCaches; i++)
            {
                ClearCellPlaceholder(baseTableDefCache.GetColumnOrigin(i),
                                     NumHeaderRows + 1);
            }

            ClearExtraTableHeader(false);
        }

        protected override void RemoveRanges()
        {
            // This is the name UpdateTableComponentColumns creates from the component ID.
            Worksheet.Workbook.DeleteNamedRange(CompDefCache.ComponentId);
        }
        /// <summary>
        /// Points each cached column origin at origin plus that column's offset. With no columns,
        /// only index 0 is set, to origin itself. Offsets for added columns are appended to
        /// columnOffsets, so the list Edit passes on to UpdateTableComponentColumns is already
        /// extended.
        /// </summary>
        protected static void UpdateTableOrigins(ExcelRange origin,
                                                 BaseTableDefCache baseTableDefCache,
                                                 Column[] columns,
                                                 List<int> columnOffsets)
        {
            ExcelRange firstColumn = origin[0,0];

            int cCols = (columns == null)
                ? 0
                : columns.Length;

            if (cCols == 0)
            {
                string address = firstColumn.CreateRangeRefFormula(true);
                baseTableDefCache.SetColumnOriginAddress(0, address);
                return;
            }

            // If the # of column definitions is greater than the number of columns,
            // that means that columns have been added to the object.
            // We need to extend the offsets.
            int cOffsets = columnOffsets.Count;
            if (cCols > cOffsets)
            {
                // Same rule as in UpdateTableComponentColumns: for example, offsets [0, 3] with 3
                // columns gain offset 4.
                int nextOffset = cOffsets > 0
                    ? columnOffsets[cOffsets - 1] + 1
                    : 0;
                for (int i = cOffsets; i < cCols; i++)
                {
                    columnOffsets.Add(nextOffset++);
                }
            }

            for (int i = 0; i < cCols; i++)
            {
                int offset = columnOffsets[i];
                String address = firstColumn[0, offset].CreateRangeRefFormula(true);
                baseTableDefCache.SetColumnOriginAddress(i, address);
            }
        }

        /// <summary>
        /// Callers only reach this with at least one column, so xright is never left of xleft.
        /// </summary>
        private ExcelRange GetInsertedTableRange(ExcelRange originCell, int numColumns)
        {
            int xtop = originCell.SheetRow;
            int xbot = xtop + NumHeaderRows;

            int xleft = originCell.SheetColumn;
            int xright = xleft + (numColumns - 1);

            return Worksheet.
                GetRange(xtop, xleft, xbot, xright);
        }

        /// <summary>
        /// Builds one string per offset covering both table rows, so the combined range can be
        /// non-contiguous and leaves out gap columns, unlike the named range.
        /// </summary>
        private ExcelRange GetEditedTableRange(ExcelRange originCell,
                                              List<int> columnOffsets)
        {
            List<string> sheetRanges = new List<string>();
            
            int sheetCol = originCell.SheetColumn;
            int sheetRow = originCell.SheetRow;
            int sheetBottomRow = sheetRow + NumHeaderRows;

            foreach (int offSet in columnOffsets)
            {
                int columnSheetCol = (sheetCol + offSet);
                ExcelRangeStringUtils.AppendRangeString(sheetRanges,
                                                        sheetRow,
                                                        sheetBottomRow,
                                                        columnSheetCol,
                                                        columnSheetCol);
            }

            return Worksheet.GetRange(sheetRanges);
        }

        /// <summary>
        /// Collects texts and style ranges column by column through TrackColumnData and writes them
        /// only when Render is called. Values are written by tracking order: the i-th tracked
        /// column's texts go to the i-th column of the combined data range.
        /// </summary>
        private class DTTableWriter
        {
            /// <summary>
            /// Every column's data strip is appended under this one key, so WriteData gets a single
            /// range to write into.
            /// </summary>
            private const string DataKey = "Data";

            internal DTTableWriter(DTBaseTable table)
            {
                Table = table;
                Headers = new List<string>();
                CellValues = new List<string>();
                DataTracker = new ExcelRangeTracker(ExcelRangeTracker.RangeType.STRING);
                HeaderStyleTracker = new ExcelRangeTracker(ExcelRangeTracker.RangeType.STRING);
                CellStyleTracker = new ExcelRangeTracker(ExcelRangeTracker.RangeType.STRING);
            }

            /// <summary>
            /// The data strip covers sheetRow and sheetRow + 1. The header style is applied to the
            /// top row only and the cell style to the bottom row only. Style ranges are grouped by
            /// evaluated style name, so columns sharing a style are styled together; an empty style
            /// name is skipped.
            /// </summary>
            internal void TrackColumnData(Column column,
                                          int sheetRow, int sheetCol)
            {
                int topRow = sheetRow;
                int bottomRow = sheetRow + 1;

                // This is used to ensure that the area is proper.
                DataTracker.AppendRange(DataKey,
                                        sheetCol,
                                        topRow,
                                        bottomRow);

                // Header - Cache the value for write when flushed.
                String headerValue = SafeCellValue(GetColumnHeaderText(column));
                Headers.Add(headerValue);

                // Cell value - Cache the value for write when flushed.
                String cellValue = SafeCellValue(DTBaseTable.GetColumnPlaceholderText(column));
                CellValues.Add(cellValue);

                // Header style
                String headerStyle = ExpressionUtils.EvaluateStyle(column.HeaderStyleName);

                if (!String.IsNullOrEmpty(headerStyle))
                {
                    HeaderStyleTracker.AppendRange(headerStyle,
                                                   sheetCol,
                                                   topRow,
                                                   topRow);
                }

                // Cell style
                String cellStyle = ExpressionUtils.EvaluateStyle(column.CellStyleName);

                if (!String.IsNullOrEmpty(cellStyle))
                {
                    CellStyleTracker.AppendRange(cellStyle,
                                                 sheetCol,
                                                 bottomRow,
                                                 bottomRow);
                }
            }

            /// <summary>
            /// Data is written first, then header styles, then cell styles.
            /// </summary>
            internal void Render()
            {
                ExcelWorksheet worksheet = Table.Worksheet;

                WriteData(worksheet);

                ApplyStyles(worksheet, HeaderStyleTracker);
                ApplyStyles(worksheet, CellStyleTracker);
            }

            private DTBaseTable Table
            {
                get;
                set;
            }
            private List<String> Headers
            {
                get;
                set;
            }
            private List<String> CellValues
            {
                get;
                set;
            }

            private ExcelRangeTracker HeaderStyleTracker
            {
                get;
                set;
            }

            private ExcelRangeTracker CellStyleTracker
            {
                get;
                set;
            }

            private ExcelRangeTracker DataTracker
            {
                get;
                set;
            }

            /// <summary>
            /// Headers go to the range's first row and placeholder texts to its second, and the
            /// writer is flushed once at the end.
            /// </summary>
            private void WriteData(ExcelWorksheet sheet)
            {
                int colCount = Headers.Count;
                if (colCount == 0)
                {
                    // No columns to write.
                    return;
                }

                ExcelRangeWriter writer = new ExcelRangeWriter(DataTracker.GetRange(DataKey,
                                                                                    sheet));
                writer.CurrentRowIndex = 0;

                for (int i = 0; i < colCount; i++)
                {
                    writer.SetColumnValue(i,
                                          Headers[i]);
                }


                writer.CurrentRowIndex++;

                for (int i = 0; i < colCount; i++)
                {
                    writer.SetColumnValue(i,
                                          CellValues[i]);
                }

                writer.Flush();
            }

            /// <summary>
            /// Each style name gets one combined range; a name whose range comes back null is
            /// skipped.
            /// </summary>
            private static void ApplyStyles(ExcelWorksheet sheet,
                                           ExcelRangeTracker stylesTracker)
            {
                foreach (String styleName in stylesTracker.Keys)
                {
                    ExcelRange range = stylesTracker.GetRange(styleName,
                                                              sheet);
                    if (range != null)
                    {
                        range.ApplyStyle(styleName);
                    }
                }
            }

            /// <summary>
            /// A leading "=" would make Excel read the text as a formula, so an apostrophe is
            /// prefixed to keep it as text: "=SUM(A1)" becomes "'=SUM(A1)". Null and empty values
            /// are returned unchanged.
            /// </summary>
            private static string SafeCellValue(String cellValue)
            {
                if (!String.IsNullOrEmpty(cellValue) &&
                    cellValue[0] == '=')
                {
                    return "'" + cellValue;
                }
                return cellValue;
            }

            private static String GetColumnHeaderText(Column column)
            {
                LabelExpression label = column.HeaderLabel;
                if (label == null)
                {
                    return String.Empty;
                }
                return label.Value;
            }
        }

        /// <summary>
        /// The default does nothing. Every writing path calls this last, with the same offsets used
        /// for the columns.
        /// </summary>
        protected virtual void RenderExtraTableHeader(ExcelRange tableOrigin,
                                                     Column[] columns,
                                                     List<int> columnOffsets)
        {
            return;
        }

        /// <summary>
        /// The default does nothing. Edit and DirectEdit pass true; clearing the placeholders
        /// passes false.
        /// </summary>
        protected virtual void ClearExtraTableHeader(bool forceClear)
        {
            return;
        }

        /// <summary>
        /// Returning false means Edit never clears an extra header before re-laying out the table.
        /// </summary>
        protected virtual bool IsExtraHeaderDefined(BaseTableDef table)
        {
            return false;
        }

        /// <summary>
        /// Returning null means a direct edit in the row above the header saves the definition
        /// without storing the typed text.
        /// </summary>
        protected virtual LabelExpression GetColumnGroupLabelExpression(Column columnDef)
        {
            return null;
        }
        /// <summary>
        /// Empty override: no component-level tooltip is set here, while SetColumnTooltip sets
        /// tooltips on individual columns.
        /// </summary>
        [ExcludeFromCodeCoverage]
        protected override void SetTooltip(StyledCellComponent comp, PageDefBinding binding)
        {
        }
    }
}
