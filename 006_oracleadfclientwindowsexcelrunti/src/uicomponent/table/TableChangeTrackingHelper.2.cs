/*
 * Handles a worksheet change event that touches a table: it works out whether the change deletes,
 * inserts or edits table rows, then restyles, relocks, list-constrains, validates and marks the
 * affected rows. HandleWorksheetChange compares the previous and current last sheet rows to set
 * counts of rows still to insert or delete, then passes each changed area to HandleAreaChange.
 * HandleAreaChange uses up those counts and routes the area to HandleRowsInserted or
 * HandleTableChange. HandleTableChange clips the area to the table, converts a placeholder row or
 * rows below the table, and finishes in ApplyWorksheetChanges. ApplyWorksheetChanges keeps its
 * per-call state in fields and empties them in its finally block.
 */
using System;
using System.Collections.Generic;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.worksheet;
using oracle.adf.client.windows.excel.runtime.validation;

namespace oracle.adf.client.windows.excel.runtime.uicomponent.table
{
    /// <summary>
    /// Holds per-event state in fields, so its methods work on one worksheet change at a time and
    /// rely on the resets in the finally blocks of HandleWorksheetChange and ApplyWorksheetChanges.
    /// </summary>
    sealed internal class TableChangeTrackingHelper : TableHelper
    {
        /// <summary>
        /// Key for the single range kept by each ExcelRangeTracker. The row cache tracker and the
        /// changed-row tracker are separate instances, so they can share this key.
        /// </summary>
        private const string RangeTracker = "RangeTracker";

        /// <summary>
        /// Rows still expected to be inserted. Set by HandleWorksheetChange, lowered per area by
        /// AdjustRowsRemainingToInsert, and reset to zero after all areas are handled.
        /// </summary>
        private int m_rowsRemainingToInsert = 0;
        /// <summary>
        /// Rows still expected to be deleted. While this is above zero, HandleAreaChange subtracts
        /// each area's row count and does nothing else with the area.
        /// </summary>
        private int m_rowsRemainingToDelete = 0;
        
        // Track rows that have changed
        private ExcelRangeTracker m_tableChangedRowsTracker = null;
        /// <summary>
        /// Sheet column of the table's changed column. It is set only when
        /// GetTableChangedRowRangeTracker returns a tracker and is reset to 0 after each apply.
        /// </summary>
        private int m_tableChangedColumn = 0;

        /// <summary>
        /// Range over the row cache column for the rows being applied. It is built by
        /// GetRowCacheRange for inserted rows or lazily by GetRowCacheValues, and is reused so both
        /// see the same rows.
        /// </summary>
        private ExcelRange m_rowCacheRange = null;
        /// <summary>
        /// Batch helper for the current ApplyWorksheetChanges call. It is null when no active
        /// column falls in the changed area.
        /// </summary>
        private TableOptimizationsHelper m_helper = null;
        /// <summary>
        /// Columns whose style, lock, read-only state or list must be worked out row by row.
        /// ApplyColumnChanges fills it and ApplyRowSpecificChanges uses it. It stays null when
        /// every column can be handled as one range.
        /// </summary>
        private List<ColumnOptimization> m_rowSpecificColumns = null;
        /// <summary>
        /// Set by CheckTableColumnReadOnly when a column is writable for every affected row. The
        /// whole area is then marked changed in one step, and the per-row marking in
        /// ApplyRowSpecificChanges is skipped.
        /// </summary>
        private bool m_allRowsChanged = false;
        /// <summary>
        /// Copied from RuntimeWorksheet.ApplyRangeLocking when a helper exists. Locking is applied
        /// only to inserted rows.
        /// </summary>
        private bool m_applyRangeLocking = false;

        /// <summary>
        /// Sheet column holding the row cache metadata, read at the start of HandleTableChange. A
        /// value of 0 makes HandleTableChange ignore the change.
        /// </summary>
        private int m_rowCacheColumn;
        /// <summary>
        /// Row cache values, one per sheet row of the changed area, indexed from the area's start
        /// row. They are loaded once and cleared after auto-refresh rewrites the cache.
        /// </summary>
        private object[] m_rowCacheValues = null;

        public TableChangeTrackingHelper(RTBaseTable baseTable) : base(baseTable)
        {
        }

        /// <summary>
        /// Entry point for a change event. prevLastRowInSheet and currLastRowInSheet are the last
        /// used sheet rows before and after the change, and their difference decides whether the
        /// areas in Target are treated as inserts, deletes or edits.
        /// </summary>
        internal void HandleWorksheetChange(ExcelRange Target, ExcelRangeArea tableExcelArea, int prevLastRowInSheet, int currLastRowInSheet)
        {
            if (Target.CountRows == 1048576)
            {
                // Entire column is being updated ... simply ignore
                return;
            }

            // The table's sheet area is turned into a WorksheetArea whose StartRow is then moved
            // to the first data row, so all later row comparisons exclude the header.
            WorksheetArea tableArea = new WorksheetArea(tableExcelArea);
            tableArea.StartRow += 1; // Offset table to not account for table header row.

            // Both bounds are clamped to the table's data rows so that only growth past the table
            // counts. Example: data rows 5 to 10, prev 4 and curr 13 give prev 5 and curr 13, so 8
            // rows are counted to insert.
            if (prevLastRowInSheet < tableArea.StartRow)
            {
                prevLastRowInSheet = tableArea.StartRow;
            }
            if (currLastRowInSheet < tableArea.EndRow)
            {
                currLastRowInSheet = tableArea.EndRow;
            }

            // When the two values are equal, neither count is set and every area is handled as an
            // edit of existing rows.
            if (currLastRowInSheet > prevLastRowInSheet)
            {
                m_rowsRemainingToInsert = currLastRowInSheet - prevLastRowInSheet;
            }
            else if (currLastRowInSheet < prevLastRowInSheet)
            {
                m_rowsRemainingToDelete = prevLastRowInSheet - currLastRowInSheet;
            }

            try
            {
                foreach (ExcelRangeArea cellArea in Target.Areas)
                {
                    // Refreshed for each area because handling an earlier area can extend the
                    // table through SetTableRange.
                    tableArea.EndRow = BaseTable.TableEndDataRow;

                    WorksheetArea changedArea = new WorksheetArea(cellArea);
                    HandleAreaChange(tableArea, changedArea);
                    // Once an area reaches the new last sheet row, any insert count left over is
                    // dropped so later areas are treated as edits.
                    if (m_rowsRemainingToInsert > 0 && changedArea.EndRow == currLastRowInSheet)
                    {
                        // Ignore the rest of the new rows outside the table's bounds
                        m_rowsRemainingToInsert = 0;
                    }
                }
            }
            finally
            {
                // Reset count of remaining rows to process... just in case
                m_rowsRemainingToInsert = m_rowsRemainingToDelete = 0;
                // The row offset is set row by row during ApplyRowSpecificChanges and is
                // overwritten with this fixed value once all areas are done.
                BaseTable.RowOffset = -999999999;
            }
        }

        internal void HandleAreaChange(WorksheetArea tableArea, WorksheetArea changedArea)
        {
            // Deletion takes priority. The area only uses up the delete count and triggers no
            // restyling, because its rows have shifted.
            if (m_rowsRemainingToDelete > 0)
            {
                AdjustRowsRemainingToDelete(changedArea.CountRows);
                return;
            }

            // While inserts are pending, HandleRowsInserted may trim changedArea and return true
            // to stop. Otherwise an edit is dropped when it lies outside the table, with the row
            // just below the table counted as inside when new rows auto-convert.
            bool updatingTable = 0 < m_rowsRemainingToInsert;
            if (updatingTable)
            {
                if (HandleRowsInserted(tableArea, changedArea))
                {
                    return;
                }
            }
            else if (IsChangeOutsideOfTable(tableArea, changedArea, AutoConvertNewRows))
            {
                return;
            }

            HandleTableChange(tableArea, changedArea, updatingTable);
        }

        /// <summary>
        /// New rows below the table are converted into table rows only when the table is writable
        /// and has both insert and auto-convert enabled.
        /// </summary>
        private bool AutoConvertNewRows { get { return (!BaseTable.ReadOnly && Table.InsertRowEnabled && Table.AutoConvertNewRowsEnabled); } }
        private bool IsDataValidationEnabled { get { return BaseTable.IsDataEntryValidationEnabled; } }
        private bool AutoRefreshRowEnabled { get { return (Table != null && Table.AutoRefreshRowEnabled); } }

        /// <summary>
        /// Subtracts the area's rows and floors the count at zero, so an area larger than the
        /// remaining count cannot make it negative.
        /// </summary>
        private void AdjustRowsRemainingToDelete(int cRows)
        {
            m_rowsRemainingToDelete -= cRows;
            if (m_rowsRemainingToDelete < 0)
            {
                m_rowsRemainingToDelete = 0;
            }
        }

        /// <summary>
        /// Same clamp for inserts. For example, 3 rows remaining and a 5-row area give 0, not -2.
        /// </summary>
        private void AdjustRowsRemainingToInsert(int cRows)
        {
            m_rowsRemainingToInsert -= cRows;
            if (m_rowsRemainingToInsert < 0)
            {
                m_rowsRemainingToInsert = 0;
            }
        }

        private void CopyFormulasAndValidationsFromTableRow(WorksheetArea tableArea, WorksheetArea changedArea)
        {
            // Picks the source row for formulas. If the changed rows start at the first data row,
            // the row just after them is used, since the old first row has shifted there.
            // Otherwise the first data row is used. Example: table starting at row 5 and changed
            // rows 5 to 6 give source row 7.
            int tableRow = (tableArea.StartRow == changedArea.StartRow) ? (changedArea.EndRow + 1) : tableArea.StartRow;
            ExcelRange rowCopy = GetWorksheetRowForFormulaCopy(tableRow);
            
            CopyFormulasFromTableRow(Worksheet, rowCopy, changedArea);

            // Validations are copied only when the source is the row after the changed rows. The
            // paste covers the table's full column span for every changed row.
            if (tableRow != tableArea.StartRow)
            {
                // Copy validations from a different row in the table if the copied row was outside of the table
                ExcelRange tableRowRange = Worksheet.GetRange(tableRow, tableArea.StartCol, tableRow, tableArea.EndCol);
                ExcelRange changedRowRange = Worksheet.GetRange(changedArea.StartRow, tableArea.StartCol, changedArea.EndRow, tableArea.EndCol);
                tableRowRange.CopyPasteValidations(changedRowRange);
            }
        }

        /// <summary>
        /// Returns without change when there is no source range or the source row has no formula
        /// cells.
        /// </summary>
        private static void CopyFormulasFromTableRow(ExcelWorksheet worksheet, ExcelRange rowCopy, WorksheetArea changedArea)
        {
            if (rowCopy == null)
            {
                return;
            }
            ExcelRange formulas = rowCopy.GetCellsWithFormulas();
            if (formulas == null)
            {
                return;
            }

            PropagateRowFormulas(formulas, worksheet, changedArea);
        }

        private static void PropagateRowFormulas(ExcelRange rowFormulas, ExcelWorksheet worksheet, WorksheetArea changedArea)
        {
            if (rowFormulas == null)
            {
                return;
            }
            // Each contiguous formula block in the source row is copied onto the same columns of
            // every changed row. For example, a formula in D7 is copied over D5:D6.
            foreach (ExcelRangeArea rowFormulaArea in rowFormulas.Areas)
            {
                ExcelRange changedRange = worksheet.GetRange(changedArea.StartRow, rowFormulaArea.SheetOriginColumn, changedArea.EndRow, rowFormulaArea.SheetExtentColumn);
                rowFormulaArea.Range.Copy(changedRange);
            }
        }

        /// <summary>
        /// Builds one optimization slot per sheet column offset. Offsets are measured from the
        /// table's start column for inserts, where the width is the whole table, and from the
        /// changed area's start column for edits. Example: table columns 2 to 9 give 8 slots.
        /// Returns null when no active column qualifies.
        /// </summary>
        private TableOptimizationsHelper GetAreaColumnOptimizations(bool sheetRowsInserted, WorksheetArea tableArea, WorksheetArea changedArea)
        {
            // Attempt to optimize a fixed set of columns
            // when there enough columns to consider optimization...
            int maxOptimizations = 1 + (sheetRowsInserted ? (tableArea.EndCol - tableArea.StartCol) : (changedArea.EndCol - changedArea.StartCol));
            TableOptimizationsHelper helper = new TableOptimizationsHelper(BaseTable, maxOptimizations);

            int setCount = 0;
            // For an RTTable, reserved columns are skipped when existing rows are edited. Other
            // table kinds and inserted rows keep them.
            bool updatingTable = (BaseTable is RTTable);
            // The row mode set here applies to the column collection as a whole.
            // ApplyRowSpecificChanges later switches it per row from the row cache.
            ColumnCollection.RowMode = sheetRowsInserted ? RTBaseTable.RowMode.InsertOnly : RTBaseTable.RowMode.UpdateOnly;
            foreach (RTColumn column in ColumnCollection.Columns)
            {
                if (sheetRowsInserted || !updatingTable || !TableColumn.IsColumnReserved(column.Id))
                {
                    if (column.IsActive())
                    {
                        int colStart = column.SheetOriginColumn;
                        int colOffset;
                        if (sheetRowsInserted)
                        {
                            colOffset = colStart - tableArea.StartCol;
                        }
                        else
                        {
                            // On edits, a column whose origin lies outside the changed columns
                            // gets no slot.
                            if (colStart < changedArea.StartCol || colStart > changedArea.EndCol)
                            {
                                continue;
                            }
                            colOffset = colStart - changedArea.StartCol;
                        }
                        // Create an optimization for this column...
                        helper.ColumnOptimizations[colOffset] = new ColumnOptimization(column);

                        // Stops once as many slots are filled as the area is wide.
                        if (++setCount >= maxOptimizations)
                        {
                            break;
                        }
                    }
                }
            }

            if (setCount <= 0)
            {
                return null;
            }

            return helper;
        }

        /// <summary>
        /// Builds a one-column rectangular range over the row cache column for the given sheet
        /// rows.
        /// </summary>
        private ExcelRange GetRowCacheRange(int sheetStartRow, int sheetEndRow)
        {
            ExcelRangeTracker rangeTracker = new ExcelRangeTracker(ExcelRangeTracker.RangeType.Rectangular);
            rangeTracker.AppendRange(RangeTracker, m_rowCacheColumn, sheetStartRow, sheetEndRow);
            return rangeTracker.GetRange(RangeTracker, Worksheet);
        }

        /// <summary>
        /// Pulls the end row up to just above the header of any other table that lies below this
        /// table's header and within the area. Example: this header at row 3, another header at row
        /// 20 and an area ending at row 30 give 19. With several such tables, the nearest one wins.
        /// </summary>
        private int GetAdjustedAreaEndRow(int areaEndRow)
        {
            int endRow = areaEndRow;
            foreach (RTBaseTable runtimeTable in BaseTable.RuntimeWorksheet.ComponentManager.CellComponents.Tables)
            {
                if (runtimeTable.Id == BaseTable.Id)
                {
                    continue;
                }

                int tableHeaderRow = runtimeTable.TableHeaderRow;
                if (tableHeaderRow > BaseTable.TableHeaderRow && tableHeaderRow <= areaEndRow)
                {
                    if (endRow > (tableHeaderRow - 1))
                    {
                        endRow = tableHeaderRow - 1;
                    }
                }
            }

            return endRow;
        }

        /// <summary>
        /// First pass over the slots, skipping empty ones. Properties that are uniform for a column
        /// are appended as whole-range style, lock or list work, and anything that varies per row
        /// moves the column into m_rowSpecificColumns.
        /// </summary>
        private void ApplyColumnChanges(bool sheetRowsInserted, int sheetStartRow, int sheetEndRow)
        {
            RTTable table = Table;
            bool tableReadOnly = BaseTable.ReadOnly;

            foreach (ColumnOptimization colOpt in m_helper.ColumnOptimizations)
            {
                if (colOpt == null)
                {
                    continue;
                }

                bool rowSpecific = false;
                // Styles are applied for inserted rows, or for edits only when the column is
                // validateable.
                if (sheetRowsInserted || colOpt.IsValidateable)
                {
                    if (colOpt.IsStyleRowSpecific)
                    {
                        rowSpecific = true;
                    }
                    else
                    {
                        m_helper.AppendStyleRange(colOpt.Style, colOpt.SheetColumn, sheetStartRow, sheetEndRow);
                    }
                }

                if (m_applyRangeLocking && sheetRowsInserted)
                {
                    if (colOpt.IsLockedRowSpecific)
                    {
                        rowSpecific = true;
                    }
                    else
                    {
                        m_helper.AppendLockedRange(colOpt.Locked, colOpt.SheetColumn, sheetStartRow, sheetEndRow);
                    }
                }

                // The read-only check runs only for a writable RTTable, and only until some column
                // has already caused every row to be marked changed.
                if (!tableReadOnly && !m_allRowsChanged && table != null)
                {
                    rowSpecific |= CheckTableColumnReadOnly(sheetRowsInserted, colOpt);
                }

                // For an RTTable, any list subcomponent on update or insert makes the column
                // row-specific, so its list is applied cell by cell in the second pass.
                if (table != null && !rowSpecific)
                {
                    RTColumn column = colOpt.Column;
                    if (column.UpdateSubcomponent is RTList)
                    {
                        rowSpecific = true;
                    }
                    else if (column.InsertSubcomponent is RTList)
                    {
                        rowSpecific = true;
                    }
                }
                else if (table == null)
                {
                    // Without an RTTable, a list with a uniform constraint is applied to the whole
                    // column range, and only row-specific constraints are deferred.
                    if (colOpt.IsList)
                    {
                        if (!colOpt.IsListConstraintRowSpecific)
                        {
                            m_helper.AppendListRange(colOpt.Subcomponent as RTList, colOpt.SheetColumn, sheetStartRow, sheetEndRow);
                        }
                        else
                        {
                            rowSpecific = true;
                        }
                    }
                }

                if (rowSpecific)
                {
                    if (m_rowSpecificColumns == null)
                    {
                        m_rowSpecificColumns = new List<ColumnOptimization>();
                    }
                    m_rowSpecificColumns.Add(colOpt);
                }
            }
        }

        /// <summary>
        /// Decides from insert and update enablement whether a column's writability varies by row.
        /// A resource-based read-only result returns true at once. For inserts, a writable insert
        /// column sets m_allRowsChanged and returns false. For edits: insert read-only with update
        /// writable returns true, both writable sets m_allRowsChanged and returns false, and insert
        /// writable with update read-only returns true.
        /// </summary>
        private bool CheckTableColumnReadOnly(bool sheetRowsInserted, ColumnOptimization colOpt)
        {
            RTTable table = Table;
            RTColumn column = colOpt.Column;

            bool resourceBasedReadOnly = false;
            bool isInsertColumnReadOnly = (!table.InsertRowEnabled || column.InsertSubcomponent == null);
            if (!isInsertColumnReadOnly)
            {
                ColumnOptimization.EvaluateReadOnly(column.InsertSubcomponent, out isInsertColumnReadOnly, out resourceBasedReadOnly);
                if (resourceBasedReadOnly)
                {
                    return true;
                }
            }

            if (sheetRowsInserted)
            {
                // No need to check update row enabled status for new rows
                if (!isInsertColumnReadOnly)
                {
                    m_allRowsChanged = true;
                }
                // Sheet row insert case: this column is never "rowSpecific" due to update row enabled status
                return false;
            }

            resourceBasedReadOnly = false;
            bool isUpdateColumnReadOnly = (!table.UpdateRowEnabled || column.UpdateSubcomponent == null);
            if (!isUpdateColumnReadOnly)
            {
                ColumnOptimization.EvaluateReadOnly(column.UpdateSubcomponent, out isUpdateColumnReadOnly, out resourceBasedReadOnly);
                if (resourceBasedReadOnly)
                {
                    return true;
                }
            }

            if (isInsertColumnReadOnly)
            {
                // Sheet row update case:
                // (1) Update column specific effects when column insert is readonly
                // (2) No need to make column rowSpecific for readonly or resourceBasedReadOnly update column case
                return (!isUpdateColumnReadOnly);
            }

            if (!isUpdateColumnReadOnly)
            {
                m_allRowsChanged = true;
                // Sheet row update case: this column is never "rowSpecific" due to update row enabled status
                return false;
            }

            // Sheet row update case: this column IS "rowSpecific" because both column update/insert are disabled (based on row enablement)
            return true;
        }

        /// <summary>
        /// Second pass, row by row over the deferred columns. The row offset is relative to the
        /// table's first data row; for example, sheet row 12 in a table starting at row 10 gives
        /// offset 2. For an RTTable, each row's mode is read from its row cache entry.
        /// </summary>
        private void ApplyRowSpecificChanges(bool sheetRowsInserted, int tableStartRow, int sheetStartRow, int sheetEndRow)
        {
            if (m_rowSpecificColumns == null)
            {
                return;
            }

            RTTable table = Table;
            if (table != null && m_rowCacheValues == null)
            {
                // Cache values are loaded once per apply, and cacheIndex 0 matches sheetStartRow.
                m_rowCacheValues = GetRowCacheValues(sheetStartRow, sheetEndRow);
            }

            int cacheIndex = 0;
            int rowOffset = sheetStartRow - tableStartRow;

            RTBaseTable.RowMode rowMode = ColumnCollection.RowMode;
            for (int row = sheetStartRow; row <= sheetEndRow; row++)
            {
                BaseTable.SetRowOffset(rowOffset++);

                bool rowModeSwitch = false;
                if (table != null)
                {
                    RowCache rowCache = new RowCache(m_rowCacheValues[cacheIndex++] as string);
                    // When a row's mode differs from the previous row's, the collection's mode is
                    // switched and each column's cached Subcomponent is cleared before the row is
                    // evaluated.
                    if (rowCache.RowMode != rowMode)
                    {
                        rowModeSwitch = true;
                        rowMode = rowCache.RowMode;
                        ColumnCollection.RowMode = rowCache.RowMode;
                    }
                }

                bool updatingRow = false;
                foreach (ColumnOptimization colOpt in m_rowSpecificColumns)
                {
                    if (rowModeSwitch)
                    {
                        colOpt.Subcomponent = null;
                    }

                    // Evaluate changes for each column in each row
                    if (colOpt.IsStyleRowSpecific)
                    {
                        // Per-row styles are written for inserted rows, or for edits only when
                        // validation is on and the row's subcomponent is validateable and not
                        // read-only.
                        if ((sheetRowsInserted) ||
                            (IsDataValidationEnabled && colOpt.Subcomponent is IValidateable && !colOpt.ReadOnly))
                        {
                            m_helper.AppendStyleCell(colOpt.Style, row, colOpt.SheetColumn);
                        }
                    }

                    if (sheetRowsInserted && m_applyRangeLocking && colOpt.IsLockedRowSpecific)
                    {
                        m_helper.AppendLockedCell(colOpt.Locked, row, colOpt.SheetColumn);
                    }

                    // Unless the whole area is marked changed anyway, an RTTable row is marked
                    // changed once any row-specific column is writable in it.
                    if (!m_allRowsChanged && !updatingRow && table != null)
                    {
                        if (!colOpt.ReadOnly)
                        {
                            updatingRow = true;
                        }
                    }

                    if (colOpt.IsList)
                    {
                        // For an RTTable, list cells are always added here because
                        // ApplyColumnChanges deferred them. For other tables, only row-specific
                        // constraints are added.
                        if (table != null || colOpt.IsListConstraintRowSpecific)
                        {
                            m_helper.AppendListCell(colOpt.Subcomponent as RTList, row, colOpt.SheetColumn);
                        }
                    }
                }

                if (updatingRow)
                {
                    MarkTableRowsChanged(row, row);
                }
            }
        }

        /// <summary>
        /// Returns a tracker only when the table has a changed column that is visible and active,
        /// and records that column's sheet position for MarkTableRowsChanged.
        /// </summary>
        private ExcelRangeTracker GetTableChangedRowRangeTracker()
        {
            RTTable table = Table;
            if (table == null || table.ChangedColumn == null || !table.ChangedColumn.IsVisible)
            {
                return null;
            }

            if (!table.ChangedColumn.IsActive())
            {
                return null;
            }

            m_tableChangedColumn = table.ChangedColumn.SheetOriginColumn;
            return new ExcelRangeTracker(ExcelRangeTracker.RangeType.Rectangular);
        }

        /// <summary>
        /// Does nothing when there is no tracker, that is, when the table has no usable changed
        /// column.
        /// </summary>
        private void MarkTableRowsChanged(int rowStart, int rowEnd)
        {
            if (m_tableChangedRowsTracker == null)
            {
                return;
            }

            m_tableChangedRowsTracker.AppendRange(RangeTracker, m_tableChangedColumn, rowStart, rowEnd);
        }

        /// <summary>
        /// Applies one change to the area's rows. For inserted rows, it first writes insert row
        /// cache data and copies formulas. It then runs the column pass and the row pass, and only
        /// after both flushes styles, locks and lists, then auto-refresh, validation and the
        /// changed-row markers.
        /// </summary>
        private void ApplyWorksheetChanges(bool sheetRowsInserted, bool copyFormulas, WorksheetArea tableArea, WorksheetArea changedArea)
        {
            // Changes to existing rows of a read-only table are ignored
            if (!sheetRowsInserted && BaseTable is RTReadOnlyTable)
            {
                return;
            }

            try
            {
                if (sheetRowsInserted)
                {
                    // The range built here is kept in m_rowCacheRange, so later GetRowCacheValues
                    // calls read the cache that was just written.
                    m_rowCacheRange = GetRowCacheRange(changedArea.StartRow, changedArea.EndRow);
                    BaseTable.WriteInsertRowCacheData(m_rowCacheRange);
                    if (copyFormulas)
                    {
                        CopyFormulasAndValidationsFromTableRow(tableArea, changedArea);
                    }
                }

                m_helper = GetAreaColumnOptimizations(sheetRowsInserted, tableArea, changedArea);
                if (sheetRowsInserted && m_helper != null)
                {
                    // For inserted rows, list constraints of UpdateOnly mode are cleared over the
                    // new rows before the insert-mode lists are applied.
                    m_helper.ClearTableListConstraints(Table, RTBaseTable.RowMode.UpdateOnly, changedArea.StartRow, changedArea.EndRow);
                }

                // Prepare for applying changes ...
                m_tableChangedRowsTracker = GetTableChangedRowRangeTracker();
                // A null tracker just disables the changed-row markers. A null helper skips all
                // styling and validation but still lets m_allRowsChanged and the markers run.
                if (m_helper != null)
                {
                    // Offline mode stays on while the work is collected, and is turned off in the
                    // finally block only if it is still set.
                    m_helper.OfflineMode = true;
                    m_applyRangeLocking = RuntimeWorksheet.ApplyRangeLocking;

                    if (!sheetRowsInserted && IsDataValidationEnabled)
                    {
                        m_helper.ApplyStylesWithBorder = true;
                    }

                    // Now apply column changes ...
                    ApplyColumnChanges(sheetRowsInserted, changedArea.StartRow, changedArea.EndRow);

                    // Now apply row-specific changes ...
                    ApplyRowSpecificChanges(sheetRowsInserted, tableArea.StartRow, changedArea.StartRow, changedArea.EndRow);

                    // The style, lock and list work gathered by both passes is written to the
                    // sheet here, after the passes and in this order.
                    m_helper.ApplyStylesAndLocked();
                    m_helper.ConstrainLists();

                    if (AutoRefreshRowEnabled)
                    {
                        // Special case: Auto refresh of table rows does not
                        // require cached values ... only row number (for correlation with WLS)
                        TableAutoRowRefreshHelper autoRefreshHelper = new TableAutoRowRefreshHelper(Table, tableArea.StartRow, m_rowCacheColumn);
                        // Auto-refresh rewrites the row cache, which is why the cached values are
                        // discarded just after.
                        autoRefreshHelper.AutoRowRefresh(changedArea.StartRow, changedArea.EndRow, changedArea.StartCol, changedArea.EndCol);

                        // new ADFdi cache has been written... force new cache to be retrieved if needed
                        m_rowCacheValues = null;
                    }

                    if (IsDataValidationEnabled)
                    {
                        if (m_rowCacheValues == null)
                        {
                            // Validation reads the row cache again when auto-refresh or an earlier
                            // step left it empty.
                            m_rowCacheValues = GetRowCacheValues(changedArea.StartRow, changedArea.EndRow);
                        }

                        TableDataValidationHelper validationHelper = new TableDataValidationHelper(Table);
                        validationHelper.ValidateTableRows(changedArea.StartRow, changedArea.EndRow, m_helper.ColumnOptimizations, m_rowCacheValues);
                    }
                }

                if (m_allRowsChanged)
                {
                    // When a column was writable for all rows, the whole area is marked changed in
                    // one range instead of row by row.
                    MarkTableRowsChanged(changedArea.StartRow, changedArea.EndRow);
                }

                // Update the "modified" column with changes for the table
                if (m_tableChangedRowsTracker != null)
                {
                    // All tracked cells of the changed column receive the marker value in a single
                    // assignment.
                    ExcelRange rangeChangedRows = m_tableChangedRowsTracker.GetRange(RangeTracker, Worksheet);
                    if (rangeChangedRows != null)
                    {
                        rangeChangedRows.Value2 = "▲";
                    }
                }
            }
            finally
            {
                // Per-call state is emptied even after an exception, so the next change does not
                // reuse stale ranges, cache values or column lists.
                m_tableChangedRowsTracker = null;
                m_tableChangedColumn = 0;
                m_rowCacheRange = null;
                m_rowCacheValues = null;
                if (m_helper != null && m_helper.OfflineMode)
                {
                    m_helper.OfflineMode = false;
                }
                m_helper = null;
                m_rowSpecificColumns = null;
                m_allRowsChanged = false;
            }
        }

        /// <summary>
        /// Returns the sheet row without the table's generated columns: the gaps between them, the
        /// columns before the first, and the columns after the last up to column 16384. The list of
        /// columns is assumed to be sorted ascending. With no generated columns, the whole row is
        /// returned. Example: columns 3 and 5 leave A:B, the gap between them, and F onward.
        /// </summary>
        private ExcelRange GetWorksheetRowForFormulaCopy(int sheetRow)
        {
            // Copy all the generated column formulas.
            List<int> columns = ColumnCollection.GetWorksheetColumns();
            int columnCount = columns.Count;
            if (columnCount == 0)
            {
                return Worksheet.GetRowRange(sheetRow);
            }

            List<string> areas = RTBaseTable.GetNonTableColumnAreasForRow(sheetRow, columns);

            int firstColumn = columns[0]; // first should be lowest value
            if (firstColumn > 1)
            {
                areas.Insert(0, ExcelRangeStringUtils.GetRangeString(sheetRow, 1, sheetRow, firstColumn - 1));
            }
            int lastColumn = columns[columnCount - 1]; // last should be highest value
            if (lastColumn < 16384)
            {
                ExcelRangeStringUtils.AppendRangeString(areas, sheetRow, sheetRow, lastColumn + 1, 16384);
            }

            if (areas.Count == 0)
            {
                // Can happen if all the columns are table columns.
                return null;
            }

            return Worksheet.GetRange(areas);
        }

        private void ConvertPlaceholderRow(WorksheetArea tableArea, int placeholderRow)
        {
            // A placeholder row is treated as one inserted row across the table's width, without
            // formula copying, and the placeholder flag is cleared afterwards.
            ApplyWorksheetChanges(true, false, tableArea, new WorksheetArea(placeholderRow, placeholderRow, tableArea.StartCol, tableArea.EndCol));
            BaseTable.IsPlaceholderRow = false;
        }

        /// <summary>
        /// Reuses m_rowCacheRange when it is already set and returns one value per row of that
        /// range.
        /// </summary>
        private object[] GetRowCacheValues(int sheetStartRow, int sheetEndRow)
        {
            if (m_rowCacheRange == null)
            {
                m_rowCacheRange = GetRowCacheRange(sheetStartRow, sheetEndRow);
            }

            return m_rowCacheRange.Get1dValues();
        }

        /// <summary>
        /// Returns true when the area needs no further handling. The start row is moved so that
        /// only the last pending-insert rows of the area count as new. Example: area 10 to 20 with
        /// 3 rows pending gives start row 18. With auto-convert, an area that spans the row below
        /// the table starts at that row instead.
        /// </summary>
        private bool HandleRowsInserted(WorksheetArea tableArea, WorksheetArea changedArea)
        {
            // Adjust startRow so that we only process the rows involved in the insert or that are supposed to be inserted.
            int fixedStartRow = changedArea.EndRow - (m_rowsRemainingToInsert - 1);
            if (fixedStartRow < changedArea.StartRow)
            {
                fixedStartRow = changedArea.StartRow;
            }
            if (AutoConvertNewRows)
            {
                if (changedArea.StartRow <= tableArea.EndRow + 1 && changedArea.EndRow >= tableArea.EndRow + 1)
                {
                    fixedStartRow = tableArea.EndRow + 1;
                }
            }

            // The pending count is lowered before the outside check, so an area outside the table
            // still uses up its share of inserts.
            AdjustRowsRemainingToInsert(changedArea.CountRows);

            if (IsChangeOutsideOfTable(tableArea, changedArea, true))
            {
                return true;
            }

            // Existing table rows that the area covers above the new rows are handled first as
            // plain edits.
            if (changedArea.StartRow <= tableArea.EndRow && fixedStartRow > tableArea.EndRow)
            {
                // need to handle "dirty" rows in table
                HandleTableChange(tableArea, new WorksheetArea(changedArea.StartRow, tableArea.EndRow, changedArea.StartCol, changedArea.EndCol), false);
            }

            // New rows that begin more than one row below the table are not connected to it and
            // are ignored.
            if (fixedStartRow > tableArea.EndRow + 1)
            {
                return true;
            }

            changedArea.StartRow = fixedStartRow;
            // Rows starting right below the table are first cut short at any other table's header.
            // The table is grown over them when auto-convert is on or the insert spans every
            // column up to 16384. Otherwise they are ignored.
            if (changedArea.StartRow == tableArea.EndRow + 1)
            {
                // Do not convert new rows: only to handle existing rows inadvertently covered by inserted rows
                changedArea.EndRow = GetAdjustedAreaEndRow(changedArea.EndRow);
                if (AutoConvertNewRows || changedArea.EndCol == 16384)
                {
                    // NOTE: for now, always auto-convert rows that were inserted the whole width of the worksheet ...
                    tableArea.EndRow = changedArea.EndRow;
                    // Row tableArea.StartRow - 1 is the header row, so the new table range
                    // includes the header.
                    ExcelRange tableRange = Worksheet.GetRange(tableArea.StartRow - 1, tableArea.StartCol, tableArea.EndRow, tableArea.EndCol);
                    BaseTable.SetTableRange(tableRange);
                }
                else
                {
                    // Ignore the inserted rows ... since they are past the end of the table
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Clips the area to the table and handles placeholder rows. For edits with auto-convert,
        /// it also converts the rows below the table. Whatever remains is then passed to
        /// ApplyWorksheetChanges as a normal insert or edit.
        /// </summary>
        private void HandleTableChange(WorksheetArea tableArea, WorksheetArea changedArea, bool rowsInserted)
        {
            m_rowCacheColumn = BaseTable.RowCacheSheetColumn;
            if (m_rowCacheColumn == 0)
            {
                // Ignore ... this table does not have caching metadata column set
                return;
            }

            // Screen updating is turned off if it was on and is not turned back on here.
            ExcelApplication application = ExcelApplication.Instance;
            if (application.ScreenUpdating)
            {
                application.ScreenUpdating = false;
            }

            // Ensure the table is always in the changed area ...
            if (changedArea.StartRow < tableArea.StartRow)
            {
                changedArea.StartRow = tableArea.StartRow;
            }
            if (changedArea.StartCol < tableArea.StartCol)
            {
                changedArea.StartCol = tableArea.StartCol;
            }
            if (changedArea.EndCol > tableArea.EndCol)
            {
                changedArea.EndCol = tableArea.EndCol;
            }
            // The end row is clipped to the table except for edits with auto-convert on, where
            // rows below the table are kept so they can be converted.
            if (changedArea.EndRow > tableArea.EndRow)
            {
                if (rowsInserted || !AutoConvertNewRows)
                {
                    changedArea.EndRow = tableArea.EndRow;
                }
            }

            if (rowsInserted)
            {
                // Special case: convert placeholder row if the row before shifted down or the row after shifted up
                if (BaseTable.IsPlaceholderRow)
                {
                    int placeholderRow = 0;
                    // After an insert at the first data row, the placeholder has moved to the row
                    // after the area. An area starting at the second data row means the
                    // placeholder is still the first data row.
                    if (tableArea.StartRow == changedArea.StartRow && changedArea.EndRow < tableArea.EndRow)
                    {
                        placeholderRow = changedArea.EndRow + 1;
                    }
                    else if (changedArea.StartRow == (tableArea.StartRow + 1))
                    {
                        placeholderRow = tableArea.StartRow;
                    }

                    if (placeholderRow > 0)
                    {
                        ConvertPlaceholderRow(tableArea, placeholderRow);
                    }
                }
            }
            else
            {
                // Handle converting placeholder row into data row identified by the first row of the changed area:
                if (changedArea.StartRow == tableArea.StartRow && BaseTable.IsPlaceholderRow)
                {
                    // An edit starting at the first data row turns the placeholder into a data
                    // row. A single-row edit ends there; otherwise processing continues from the
                    // next row.
                    ConvertPlaceholderRow(tableArea, changedArea.StartRow);

                    if (changedArea.EndRow == changedArea.StartRow)
                    {
                        // Ignore the rest of the actions ... only 1 row was inserted
                        return;
                    }
                    changedArea.StartRow++;
                }

                // Do not convert new rows: only to handle existing rows inadvertently covered by inserted rows
                if (AutoConvertNewRows && (changedArea.EndRow > tableArea.EndRow))
                {
                    // Rows below the table up to the adjusted end are converted as inserted rows
                    // with formulas copied, and the table range is extended over them. The
                    // remaining edit is then limited to the old table end. Example: table 5 to 10
                    // and edit 9 to 14 convert rows 11 to 14, and rows 9 to 10 are then handled as
                    // edits.
                    int areaEndRow = GetAdjustedAreaEndRow(changedArea.EndRow);
                    if (tableArea.EndRow < areaEndRow)
                    {
                        if (changedArea.StartRow == (tableArea.StartRow + 1) && BaseTable.IsPlaceholderRow)
                        {
                            ConvertPlaceholderRow(tableArea, tableArea.StartRow);
                        }

                        int tableEndRow = tableArea.EndRow + 1;
                        int tableAreaEndRow = areaEndRow;
                        bool sheetRowsInserted = true;
                        ApplyWorksheetChanges(sheetRowsInserted, true, tableArea, new WorksheetArea(tableEndRow, tableAreaEndRow, changedArea.StartCol, changedArea.EndCol));

                        // Update table end to accommodate converted rows ...
                        ExcelRange tableRange = Worksheet.GetRange(tableArea.StartRow - 1, tableArea.StartCol, tableAreaEndRow, tableArea.EndCol);
                        BaseTable.SetTableRange(tableRange);
                        changedArea.EndRow = tableArea.EndRow;
                    }
                    else
                    {
                        // When another table's header cuts the area off at or above this table's
                        // end, the edit stops at that adjusted row.
                        changedArea.EndRow = areaEndRow;
                    }

                    // An empty range here means conversion covered every row, so the final apply
                    // is skipped. Otherwise the remaining rows are applied as edits or inserts
                    // according to rowsInserted.
                    if (changedArea.StartRow > changedArea.EndRow)
                    {
                        // Ignore the rest of the actions ... everything has been converted in the block above
                        return;
                    }
                }
            }

            // Handle generic private (table rows modified) case ...
            ApplyWorksheetChanges(rowsInserted, true, tableArea, changedArea);
        }

        /// <summary>
        /// Rectangle test that returns true when the areas do not overlap. When
        /// includeRowBeneathTable is set, the row just below the table counts as inside. Example:
        /// for data rows 5 to 10, an area starting at row 11 is outside unless the flag is set.
        /// </summary>
        private static bool IsChangeOutsideOfTable(WorksheetArea tableArea, WorksheetArea changedArea, bool includeRowBeneathTable)
        {
            return ((changedArea.EndRow < tableArea.StartRow) || (changedArea.EndCol < tableArea.StartCol) ||
                (changedArea.StartRow > (tableArea.EndRow + (includeRowBeneathTable ? 1 : 0))) || (changedArea.StartCol > tableArea.EndCol));
        }
    }
}
