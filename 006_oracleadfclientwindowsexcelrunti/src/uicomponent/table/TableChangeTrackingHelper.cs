/*
 * Reacts to worksheet Change events on a data-bound table. Worksheet_Change compares the previous
 * and current last used rows to count inserted or deleted rows, then passes each area of the
 * changed range to HandleAreaChange. That method clips the area to the table, expands the table
 * over rows added right below it, converts a placeholder row, and calls ApplyWorksheetChanges.
 * ApplyWorksheetChanges writes row-cache data and copies formulas into inserted rows, builds a
 * TableOptimizationsHelper for the affected columns, gathers whole-range and row-by-row styles,
 * locking and list constraints, applies them, and writes an up-arrow into the Changed column of
 * rows to upload. Per-call fields are reset in a finally block, while the insert and delete
 * counters carry over between the areas of one event.
 */
using System;
using System.Collections.Generic;
using omapi = oracle.adf.client.windows.excel.om.api;
using common = oracle.adf.client.windows.excel.common;

namespace oracle.adf.client.windows.excel.runtime.uicomponent.table
{
    /// <summary>
    /// Helper class that keeps track of changes that come from our Table and makes appropriate updates in the worksheet.
    /// </summary>
    internal sealed class TableChangeTrackingHelper
    {
        private const string RangeTracker = "RangeTracker";
        private readonly RTTableComponent m_table;
        private readonly omapi.ExcelWorksheet m_sheet;
        private bool m_trackUserChanges;
        /// <summary>
        /// Set by Worksheet_Change and counted down as areas are handled; they tell whether the
        /// areas of one event come from row inserts or deletes.
        /// </summary>
        private int m_rowsRemainingToInsert = 0;
        private int m_rowsRemainingToDelete = 0;

        // Track which areas have changed so that we can mark those rows in the DEG
        private common.util.ExcelRangeTracker m_degChangedRowsTracker = null;
        /// <summary>
        /// Sheet column of the grid's Changed column, set together with m_degChangedRowsTracker and
        /// used as the column of every marked span.
        /// </summary>
        private int m_degChangedColumn = 0;

        // Grab the data from the row cache column
        private omapi.ExcelRange m_rowCacheRange = null;

        // Track sheet-optimization info for each column that has something to apply....
        private TableOptimizationsHelper m_helper = null;
        // Track column/row-based changes that need to be applied
        private List<ColumnOptimization> m_rowSpecificColumns = null;

        // Track whether all rows are shown as changed rather than checking each row
        private bool m_allRowsChanged = false;
        /// <summary>
        /// Copied from the sheet on each ApplyWorksheetChanges call; when false, no lock spans are
        /// gathered for inserted rows.
        /// </summary>
        private bool m_applyRangeLocking = false;

        /// <summary>
        /// Sheet column holding per-row cache strings; 0 means the table has none and
        /// HandleAreaChange stops early.
        /// </summary>
        private int m_rowCacheColumn = 0;

        public TableChangeTrackingHelper(RTTableComponent table)
        {
            m_table = table;
            m_sheet = table.m_diSheet.Worksheet;
            // The field starts false, so this assignment passes the setter's equality check and
            // also turns tracking on in the column collection.
            TrackUserChanges = true;
            m_table.m_diSheet.TrackUserChanges = true;
        }

        public bool TrackUserChanges
        {
            get
            {
                return m_trackUserChanges;
            }
            set
            {
                // Skips propagation when the value is unchanged, so the column collection is only
                // touched on a real change.
                if (m_trackUserChanges == value)
                    return;
                m_trackUserChanges = value;
                m_table.ColumnCollection.TrackUserChanges = value;
            }
        }
        private void AdjustRowsRemainingToDelete(int cRows)
        {
            // Clamped at zero; with 2 rows remaining and an area of 5 rows the counter becomes 0,
            // not -3.
            m_rowsRemainingToDelete -= cRows;
            if (m_rowsRemainingToDelete < 0)
                m_rowsRemainingToDelete = 0;
        }
        private void AdjustRowsRemainingToInsert(int cRows)
        {
            m_rowsRemainingToInsert -= cRows;
            if (m_rowsRemainingToInsert < 0)
                m_rowsRemainingToInsert = 0;
        }

        /// <summary>
        /// Paste the row from the main grid so new rows take formulas and validations.
        /// </summary>
        private void CopyFormulasAndValidationsFromTableRow(int tableRowStart, int areaRowStart, int areaRowEnd, int tableStartCol, int tableEndCol)
        {
            // The source row must be an existing table row: with the table starting at row 10 and
            // rows 10 to 12 inserted, row 13 is copied; if the insert starts lower, the first
            // table row, 10, is copied.
            int sheetRowToCopy = (tableRowStart == areaRowStart) ? (areaRowEnd + 1) : tableRowStart;
            omapi.ExcelRange rowCopy = GetWorksheetRowForFormulaCopy(sheetRowToCopy);

            CopyFormulasFromTableRow(m_sheet, rowCopy, areaRowStart, areaRowEnd);
            // Validations for the table columns are pasted only when the source row lies below the
            // inserted block, which happens when rows were inserted at the table's first row.
            if (sheetRowToCopy != tableRowStart)
            {
                // rows were inserted at the start of the table - paste validations separately.
                omapi.ExcelRange validationSource = m_sheet.GetRange(sheetRowToCopy, tableStartCol, sheetRowToCopy, tableEndCol);
                omapi.ExcelRange validationTarget = m_sheet.GetRange(areaRowStart, tableStartCol, areaRowEnd, tableEndCol);
                validationSource.CopyPasteValidations(validationTarget);
            }
        }
        private static void CopyFormulasFromTableRow(omapi.ExcelWorksheet worksheet, omapi.ExcelRange rowCopy, int areaRowStart, int areaRowEnd)
        {
            if (null == rowCopy)
                return; // no columns outside the table
            omapi.ExcelRange rowFormulas = rowCopy.GetCellsWithFormulas();
            // A null result means the source row has no formula cells, so nothing is copied.
            if (null == rowFormulas)
                return; // simple table without formulas
            PropagateRowFormulas(rowFormulas, worksheet, areaRowStart, areaRowEnd);
        }

        internal static void PropagateRowFormulas(omapi.ExcelRange rowFormulas, omapi.ExcelWorksheet worksheet, int areaRowStart, int areaRowEnd)
        {
            if (null == rowFormulas)
                return;
            foreach (omapi.ExcelRangeArea formulaColumns in rowFormulas.Areas)
            {
                // Each contiguous formula area keeps its columns and is copied to the target rows;
                // a formula area in columns C to D is copied into C to D of rows areaRowStart to
                // areaRowEnd.
                omapi.ExcelRange rangeCols = worksheet.GetRange(areaRowStart, formulaColumns.SheetOriginColumn, areaRowEnd, formulaColumns.SheetExtentColumn);
                formulaColumns.Range.Copy(rangeCols);
            }
        }

        /// <summary>
        /// Create a Helper to store data that needs to be sheet-applied.
        /// </summary>
        /// <param name="sheetRowsInserted"></param>
        /// <param name="tableStartCol"></param>
        /// <param name="tableEndCol"></param>
        /// <param name="areaStartCol"></param>
        /// <param name="areaEndCol"></param>
        /// <returns></returns>
        private TableOptimizationsHelper GetAreaColumnOptimizations(bool sheetRowsInserted, int tableStartCol, int tableEndCol, int areaStartCol, int areaEndCol)
        {
            // Inserted rows cover the whole table width; pasted-in areas may cover only a part of it.
            int helperSize;
            // Inserted rows use the whole table width; for table columns 3 to 8 that gives 6
            // slots, while a paste over columns 5 to 6 gives 2.
            if (sheetRowsInserted)
                helperSize = 1 + tableEndCol - tableStartCol;
            else
                helperSize = 1 + areaEndCol - areaStartCol;
            TableOptimizationsHelper helper = new TableOptimizationsHelper(m_table, helperSize);
            int countColumnOptimizations = 0;
            bool isDEG = (m_table is RTDataEntryGrid);
            // The row mode set here stays on the collection and is the starting mode that
            // ApplyRowSpecificChanges compares each row against.
            m_table.ColumnCollection.RowMode = sheetRowsInserted ? RTTableComponent.RowMode.InsertOnly : RTTableComponent.RowMode.UpdateOnly;
            foreach (RTColumn column in m_table.ColumnCollection.Columns)
            {
                if (!column.IsVisible)
                    continue; // need not process this column
                // In a data entry grid, reserved columns are skipped for updated rows but kept for
                // inserted rows.
                if (sheetRowsInserted || !isDEG || !common.uimetadata.TableMetadata.IsColumnReserved(column.Id))
                {
                    if (column.IsActive())
                    {
                        // The slot is the column's offset from the table or area start; in a paste
                        // over columns 5 to 6, a column at sheet column 6 goes to slot 1.
                        int columnOptimizationIndex = column.SheetOriginColumn;
                        if (sheetRowsInserted)
                            columnOptimizationIndex -= tableStartCol;
                        else
                        {
                            // if the column is outside of the area - skip it
                            if ((columnOptimizationIndex < areaStartCol) || (columnOptimizationIndex > areaEndCol))
                                continue;
                            columnOptimizationIndex -= areaStartCol;
                        }
                        helper.ColumnOptimizations[columnOptimizationIndex] = new ColumnOptimization(column);
                        // should never go above the size of the array
                        if (++countColumnOptimizations >= helperSize)
                            break;
                    }
                }
            }
            // Returns null when no visible, active column falls inside the range, and the caller
            // then skips all column work.
            return (countColumnOptimizations > 0) ? helper : null;
        }

        private omapi.ExcelRange GetRowCacheRange(int sheetRowStart, int sheetRowEnd)
        {
            // Builds a one-column range of the row cache cells for the given rows through a
            // tracker keyed by the shared constant.
            common.util.ExcelRangeTracker rangeTracker = new common.util.ExcelRangeTracker(common.util.ExcelRangeTracker.RangeType.ByColumn);
            rangeTracker.AppendRange(TableChangeTrackingHelper.RangeTracker, m_rowCacheColumn, sheetRowStart, sheetRowEnd);
            return rangeTracker.GetRange(TableChangeTrackingHelper.RangeTracker, m_sheet);
        }

        /// <summary>
        /// User selected a range and pasted a value - or - user selected a range and pressed Del.
        /// Or user inserted a row - or - user inserted a column.
        /// If it is inside the table somewhere - we must apply changes.
        /// </summary>
        /// <param name="cAreaRows"></param>
        /// <param name="tableStartRow"></param>
        /// <param name="tableEndRow"></param>
        /// <param name="tableStartCol"></param>
        /// <param name="tableEndCol"></param>
        /// <param name="areaStartRow"></param>
        /// <param name="areaEndRow"></param>
        /// <param name="areaStartCol"></param>
        /// <param name="areaEndCol"></param>
        internal void HandleAreaChange(int cAreaRows, int tableStartRow, int tableEndRow, int tableStartCol, int tableEndCol, int areaStartRow, int areaEndRow, int areaStartCol, int areaEndCol)
        {
            // While deleted rows are still being counted, areas are only counted down and no
            // worksheet updates are applied.
            if (m_rowsRemainingToDelete > 0)
            {   // The Table will handle such optimization itself - we will get a refresh
                AdjustRowsRemainingToDelete(cAreaRows);
                return;
            }

            bool sheetRowsInserted = (m_rowsRemainingToInsert > 0);
            if (sheetRowsInserted)
            {
                // Inserted rows are the last ones in the area: for area rows 20 to 25 with 3 rows
                // remaining, insertion starts at row 23; the start is clamped to the area start.
                int insertStartRow = areaEndRow - (m_rowsRemainingToInsert - 1);
                if (insertStartRow < areaStartRow)
                    insertStartRow = areaStartRow; // could have expanded table while still pasting down
                AdjustRowsRemainingToInsert(cAreaRows);

                // The lower bound is tableEndRow + 1 so that rows appended directly below the
                // table still count as touching it.
                if (areaEndRow < tableStartRow || areaEndCol < tableStartCol || areaStartRow > (tableEndRow + 1) || areaStartCol > tableEndCol)
                    // we are fully out of scope of the table
                    return;

                // With the table ending at row 20, area rows 18 to 25 and insertion starting at
                // 23, rows 18 to 20 are handed to a recursive call first, with the counter as
                // already adjusted above.
                if (areaStartRow <= tableEndRow && insertStartRow > tableEndRow)
                {
                    // Process the overlapping bit, before finishing inserting further rows.
                    int cRowsOverlapping = tableEndRow - areaStartRow + 1;
                    HandleAreaChange(cRowsOverlapping, tableStartRow, tableEndRow, tableStartCol, tableEndCol, areaStartRow, tableEndRow, areaStartCol, areaEndCol);
                }

                // Insertion starting two or more rows below the table does not touch it.
                if (insertStartRow > tableEndRow + 1)
                    return; // We are fully out of scope of the table - we are just inserting rows at the bottom

                areaStartRow = insertStartRow;

                // Rows inserted directly below the last row become part of the table: the end row
                // moves to the area end and the new table range starts one row above
                // tableStartRow.
                if (areaStartRow == tableEndRow + 1)
                {   // automatically expanded table to include rows inserted at the bottom
                    tableEndRow = areaEndRow;
                    omapi.ExcelRange tableRange = m_sheet.GetRange(tableStartRow - 1, tableStartCol, tableEndRow, tableEndCol);
                    m_table.SetTableRange(tableRange);
                }
            }
            else if (areaEndRow < tableStartRow || areaEndCol < tableStartCol || areaStartRow > tableEndRow || areaStartCol > tableEndCol)
                return; // we are fully out of scope of the table

            m_rowCacheColumn = m_table.RowCacheSheetColumn;
            if (m_rowCacheColumn == 0)
                return; // no row cache column - nothing to apply

            // Clips the area to the table so that later steps only ever touch table cells.
            if (areaStartRow < tableStartRow) areaStartRow = tableStartRow;
            if (areaStartCol < tableStartCol) areaStartCol = tableStartCol;
            if (areaEndCol > tableEndCol) areaEndCol = tableEndCol;
            if (areaEndRow > tableEndRow)
                areaEndRow = tableEndRow;

            if (sheetRowsInserted)
            {
                // With the table starting at row 10 and ending at 15: inserting rows 10 to 11
                // moves the placeholder to row 12, inserting at row 11 leaves it at row 10, and
                // inserting over the whole table converts nothing.
                if (m_table.IsPlaceholderRow)
                {
                    int placholderRowOffset = 0;
                    if (tableStartRow == areaStartRow)
                    {
                        if (areaEndRow < tableEndRow)
                            placholderRowOffset = areaEndRow + 1; // rows inserted before the placeholder row
                    }
                    else if (areaStartRow == (tableStartRow + 1))
                        placholderRowOffset = tableStartRow;
                    if (placholderRowOffset > 0)
                        ConvertPlaceholderRow(tableStartRow, tableStartCol, tableEndCol, placholderRowOffset);
                }
            }
            else if (areaStartRow == tableStartRow && m_table.IsPlaceholderRow)
            {   // row copied in place of placeholder row (it should receive normal formatting and validations)
                // A paste over the placeholder row first gives that row the normal inserted-row
                // setup, then the remaining rows are handled as updates.
                ConvertPlaceholderRow(tableStartRow, tableStartCol, tableEndCol, areaStartRow);
                if (areaEndRow == areaStartRow)
                    return; // whole area consisted of placeholder row
                ++areaStartRow; // processed first row - already
            }

            ApplyWorksheetChanges(sheetRowsInserted, true, tableStartRow, tableStartCol, tableEndCol, areaStartRow, areaEndRow, areaStartCol, areaEndCol);
        }

        /// <summary>
        /// Analyzes columns to include into m_rowSpecificColumns if their changes must be evaluated row by row.
        /// </summary>
        /// <param name="sheetRowsInserted"></param>
        /// <param name="sheetRowStart"></param>
        /// <param name="sheetRowEnd"></param>
        private void ApplyColumnChanges(bool sheetRowsInserted, int sheetRowStart, int sheetRowEnd)
        {
            RTDataEntryGrid deg = m_table as RTDataEntryGrid;
            bool isReadOnly = m_table.ReadOnly;

            foreach (ColumnOptimization colOpt in m_helper.ColumnOptimizations)
            {
                if (null == colOpt)
                    continue; // column hidden, not updateable, or both

                // various conditions require storing the reference to the column to re-evaluate changes
                // in every row, and not applying the changes immediately to the whole range
                bool storeColumnForRowChecks = false;

                if (sheetRowsInserted)
                {
                    // Styles and locking are only set on inserted rows; for updated rows they are
                    // left as they are.
                    if (colOpt.IsStyleRowSpecific)
                        storeColumnForRowChecks = true;
                    else
                        m_helper.AppendStyleRange(colOpt.Style, colOpt.SheetColumn, sheetRowStart, sheetRowEnd);

                    if (m_applyRangeLocking)
                    {
                        if (colOpt.IsLockedRowSpecific)
                            storeColumnForRowChecks = true; // locking expression references row-specific contents
                        else
                            m_helper.AppendLockedRange(colOpt.Locked, colOpt.SheetColumn, sheetRowStart, sheetRowEnd);
                    }
                }
                if (!isReadOnly && !m_allRowsChanged && (deg != null))
                {
                    // The or-assignment keeps a true set by the style or locking checks above.
                    storeColumnForRowChecks |= CheckDEGColumnReadOnly(sheetRowsInserted, colOpt); // may also conclude 'm_allRowsChanged' status.
                }

                if (null != deg)
                {
                    if (!storeColumnForRowChecks)
                    {
                        RTColumn rtColumn = colOpt.Column;
                        // DEG list columns are always constrained row by row
                        if (rtColumn.UpdateComponent is RTList)
                            storeColumnForRowChecks = true;
                        else if (rtColumn.InsertComponent is RTList)
                            storeColumnForRowChecks = true;
                    }
                }
                else if (colOpt.IsList)
                {
                    // For other tables a list is constrained over the whole range unless its
                    // constraint depends on the row.
                    if (!colOpt.IsListConstraintRowSpecific)
                        m_helper.AppendListRange(colOpt.CellComponent as RTList, colOpt.SheetColumn, sheetRowStart, sheetRowEnd);
                    else
                        storeColumnForRowChecks = true;
                }

                if (storeColumnForRowChecks)
                {   // we will be doing row-specific updates
                    if (null == m_rowSpecificColumns)
                        m_rowSpecificColumns = new List<ColumnOptimization>();
                    m_rowSpecificColumns.Add(colOpt);
                }
            }
        }

        /// <summary>
        /// Determines whether the column's changes must be checked row by row,
        /// depending on whether it is readonly in insert and update mode.
        /// </summary>
        /// <param name="sheetRowsInserted"></param>
        /// <param name="colOpt"></param>
        private bool CheckDEGColumnReadOnly(bool sheetRowsInserted, ColumnOptimization colOpt)
        {
            RTColumn column = colOpt.Column;
            RTDataEntryGrid deg = m_table as RTDataEntryGrid;
            bool whollyReadonly = false;
            bool insertReadOnly = !deg.InsertRowEnabled || (null == column.InsertComponent);
            if (!insertReadOnly)
            {
                colOpt.EvaluateReadOnly(column.InsertComponent, out insertReadOnly, out whollyReadonly);
                if (whollyReadonly)
                    return true;
            }
            if (sheetRowsInserted)
            {
                // Inserted rows - only insert mode matters
                if (!insertReadOnly)
                    m_allRowsChanged = true; // all new rows are shown as changed
                return false;
            }
            else
            {
                whollyReadonly = false;
                bool updateReadOnly = !deg.UpdateRowEnabled || (null == column.UpdateComponent);
                if (!updateReadOnly)
                {
                    colOpt.EvaluateReadOnly(column.UpdateComponent, out updateReadOnly, out whollyReadonly);
                    if (whollyReadonly)
                        return true;
                }
                // Existing rows may hold rows still in insert mode, so an editable mode on only
                // one side depends on each row's mode.
                if (insertReadOnly)
                {
                    // readonly in insert mode, editable in update mode - depends on the row
                    if (!updateReadOnly)
                        return true;
                    return false;
                }
                if (!updateReadOnly)
                {
                    m_allRowsChanged = true; // editable in both modes
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Walks the rows once, sets the table's row offset, and for grids reads each row's mode
        /// from the row cache; when the mode changes, every gathered column is evaluated again.
        /// </summary>
        private void ApplyRowSpecificChanges(bool sheetRowsInserted, int tableStartRow, int sheetRowStart, int sheetRowEnd)
        {
            if (null == m_rowSpecificColumns)
                return;

            RTDataEntryGrid rtdeg = m_table as RTDataEntryGrid;
            object[,] rowCache = null;
            int cacheIndex = 0;
            int cacheIndex2 = 0;
            if (null != rtdeg)
            {
                // use ExcelRange's Value2 property, it is much faster than cell-specific Value
                if (null == m_rowCacheRange)
                    m_rowCacheRange = GetRowCacheRange(sheetRowStart, sheetRowEnd);
                Object cache = m_rowCacheRange.Value2;
                rowCache = cache as object[,];
                if (null == rowCache)
                {   // if range consists only of 1 cell - we get a non-array result here
                    rowCache = new object[1, 1];
                    rowCache[0, 0] = cache;
                }

                // Indexing starts at the array's own lower bounds instead of assuming zero.
                cacheIndex = rowCache.GetLowerBound(0);
                cacheIndex2 = rowCache.GetLowerBound(1);
            }

            int sheetRowOffset = sheetRowStart - tableStartRow;
            RTTableComponent.RowMode rowMode = m_table.ColumnCollection.RowMode;
            for (int sheetRow = sheetRowStart; sheetRow <= sheetRowEnd; sheetRow++)
            {
                // The offset is relative to the first table row: for table start 10, sheet row 12
                // gets offset 2.
                m_table.SetRowOffset(sheetRowOffset++);

                bool applyCell = false;
                if (null != rtdeg)
                {
                    // row mode of each row comes from the row cache
                    string rowCacheValue = rowCache[cacheIndex++, cacheIndex2] as string;
                    RowCache cache = new RowCache(rowCacheValue);

                    // The collection's row mode is set for every row; only a change from the
                    // previous row's mode clears the cached cell components.
                    m_table.ColumnCollection.RowMode = cache.RowMode;
                    if (cache.RowMode != rowMode)
                    {
                        applyCell = true; // All columns will be re-evaluated for this row
                        rowMode = cache.RowMode;
                    }
                }

                bool anyChanges = false;
                foreach (ColumnOptimization colOpt in m_rowSpecificColumns)
                {
                    if (applyCell)
                        colOpt.CellComponent = null; // evaluate all applied columns again, due to row mode switch

                    if (sheetRowsInserted)
                    {
                        if (colOpt.IsStyleRowSpecific)
                            m_helper.AppendStyleCell(colOpt.Style, sheetRow, colOpt.SheetColumn);
                        if (m_applyRangeLocking && colOpt.IsLockedRowSpecific)
                            m_helper.AppendLockedCell(colOpt.Locked, sheetRow, colOpt.SheetColumn);
                    }
                    // One editable column is enough to mark the row; this is skipped when
                    // m_allRowsChanged is set, because the whole area is marked later.
                    if (!m_allRowsChanged && !anyChanges && (null != rtdeg) && !colOpt.ReadOnly)
                        anyChanges = true; // Show the row as changed
                    // Grid list columns are always constrained per cell; other tables only when
                    // their constraint depends on the row.
                    if (colOpt.IsList)
                        if ((null != rtdeg) || colOpt.IsListConstraintRowSpecific)
                            m_helper.AppendListCell(colOpt.CellComponent as RTList, sheetRow, colOpt.SheetColumn);
                }
                if (anyChanges)
                {
                    MarkDegRowsChanged(sheetRow, sheetRow);
                }
            }
        }

        private common.util.ExcelRangeTracker GetDegChangedRowRangeTracker()
        {
            // Check to see if we need to track "changed" rows
            RTDataEntryGrid grid = m_table as RTDataEntryGrid;
            // Changed rows are only tracked for a grid whose Changed column is visible and active;
            // that column's sheet position is recorded for the marks.
            if (grid == null || grid.ChangedColumn == null || !grid.ChangedColumn.IsVisible)
                return null;
            if (!grid.ChangedColumn.IsActive())
                return null;
            m_degChangedColumn = grid.ChangedColumn.SheetOriginColumn;
            return new common.util.ExcelRangeTracker(common.util.ExcelRangeTracker.RangeType.ByColumn);
        }

        /// <summary>
        /// Marks rows as changed - put the up-arrow in the Changed column to show it.
        /// </summary>
        /// <param name="rowStart"></param>
        /// <param name="rowEnd"></param>
        private void MarkDegRowsChanged(int rowStart, int rowEnd)
        {
            // A null tracker means this table has no Changed column to mark.
            if (m_degChangedRowsTracker == null)
                return;

            m_degChangedRowsTracker.AppendRange(TableChangeTrackingHelper.RangeTracker, m_degChangedColumn, rowStart, rowEnd);
        }

        /// <summary>
        /// Runs the full update for a clipped area; the order matters because row cache data must
        /// be written before row modes are read, and row-specific cells must be appended before the
        /// batched styles, locking and lists are applied.
        /// </summary>
        private void ApplyWorksheetChanges(bool sheetRowsInserted, bool copyFormulas, int tableStartRow, int tableStartCol, int tableEndCol, int areaStartRow, int areaEndRow, int areaStartCol, int areaEndCol)
        {
            // Read-only tables are processed only for inserted rows, which still need row cache
            // data and formatting.
            if (!sheetRowsInserted && (m_table is RTReadOnlyTable))
                return; // we don't care about worksheet changes in such tables.
            try
            {
                if (sheetRowsInserted)
                {
                    m_rowCacheRange = GetRowCacheRange(areaStartRow, areaEndRow);
                    m_table.WriteInsertRowCacheData(m_rowCacheRange);
                    if (copyFormulas)
                        CopyFormulasAndValidationsFromTableRow(tableStartRow, areaStartRow, areaEndRow, tableStartCol, tableEndCol);
                }

                m_helper = GetAreaColumnOptimizations(sheetRowsInserted, tableStartCol, tableEndCol, areaStartCol, areaEndCol);
                if (sheetRowsInserted && (null != m_helper))
                {
                    // Clears list validations of columns with an update list in the inserted rows
                    // before constraints are set again.
                    m_helper.ClearDegListConstraints(m_table, RTTableComponent.RowMode.UpdateOnly, areaStartRow, areaEndRow);
                }
                
                m_degChangedRowsTracker = GetDegChangedRowRangeTracker();

                if (null != m_helper)
                {
                    // Offline expression evaluation is switched on for the column optimizations
                    // during this pass and switched off again in the finally block.
                    m_helper.OfflineMode = true;
                    m_applyRangeLocking = m_table.m_diSheet.ApplyRangeLocking;
                    ApplyColumnChanges(sheetRowsInserted, areaStartRow, areaEndRow);
                    ApplyRowSpecificChanges(sheetRowsInserted, tableStartRow, areaStartRow, areaEndRow);
                    m_helper.ApplyStylesAndLocked();
                    m_helper.ConstrainLists();
                }

                if (m_allRowsChanged)
                {
                    MarkDegRowsChanged(areaStartRow, areaEndRow);
                }

                if (null != m_degChangedRowsTracker)
                {
                    // All marked spans are joined into one range, so the arrow is written in a
                    // single assignment.
                    omapi.ExcelRange tempRange = m_degChangedRowsTracker.GetRange(TableChangeTrackingHelper.RangeTracker, m_sheet);
                    if (null != tempRange)
                        tempRange.Value2 = "▲";
                }
            }
            finally
            {
                // Per-call state is reset even when an exception is thrown, so the next area
                // starts clean; the insert and delete counters are left untouched.
                m_degChangedRowsTracker = null;
                m_degChangedColumn = 0;
                m_rowCacheRange = null;
                if ((null != m_helper) && (m_helper.OfflineMode))
                    m_helper.OfflineMode = false;
                m_helper = null;
                m_rowSpecificColumns = null;
                m_allRowsChanged = false;
            }
        }

        /// <summary>
        /// With the previous last row 30 and the current one 33, 3 rows are counted as inserted; a
        /// shrink counts deleted rows instead.
        /// </summary>
        public void Worksheet_Change(omapi.ExcelRange Target, omapi.ExcelRangeArea tableArea, int prevLastRowInSheet, int currLastRowInSheet)
        {
            // table start row excludes header
            int tableStartRow = tableArea.SheetOriginRow + m_table.TableHeaderHeight;
            int tableStartCol = tableArea.SheetOriginColumn;
            int tableEndCol = tableArea.SheetExtentColumn;
            // Don't allow last rows to go inside the table
            if (prevLastRowInSheet < tableStartRow)
                prevLastRowInSheet = tableStartRow;
            if (currLastRowInSheet < tableArea.SheetExtentRow)
                currLastRowInSheet = tableArea.SheetExtentRow;

            if (currLastRowInSheet > prevLastRowInSheet)
                // count of rows just inserted
                m_rowsRemainingToInsert = currLastRowInSheet - prevLastRowInSheet;
            else if (currLastRowInSheet < prevLastRowInSheet)
                m_rowsRemainingToDelete = prevLastRowInSheet - currLastRowInSheet;

            foreach (omapi.ExcelRangeArea area in Target.Areas)
            {
                // Read again for each area because handling an earlier area may have expanded the
                // table.
                int tableEndRow = m_table.TableEndRow;
                int cAreaRows = area.CountRows;
                int areaStartRow = area.SheetOriginRow;
                int areaStartCol = area.SheetOriginColumn;
                int areaEndRow = area.SheetExtentRow;
                int areaEndCol = area.SheetExtentColumn;
                
                HandleAreaChange(cAreaRows, tableStartRow, tableEndRow, tableStartCol, tableEndCol, areaStartRow, areaEndRow, areaStartCol, areaEndCol);

                // Once an area reaches the current last row, no more rows are counted as inserted.
                if ((m_rowsRemainingToInsert > 0) && (areaEndRow == currLastRowInSheet))
                    m_rowsRemainingToInsert = 0;
            }
            m_table.RowOffset = -999999999; // Don't assume row offset is accurate after somebody else's calcs
        }

        /// <summary>
        /// Builds a range over one row that covers only cells outside the table's own columns: the
        /// gaps the table reports, the columns before the first table column, and the columns after
        /// the last one up to 16384.
        /// </summary>
        private omapi.ExcelRange GetWorksheetRowForFormulaCopy(int sheetRow)
        {
            List<int> columns = m_table.ColumnCollection.GetWorksheetColumns();
            int cColumns = columns.Count;
            // With no table columns the whole sheet row is used.
            if (cColumns == 0)
                return m_sheet.GetRowRange(sheetRow);
            List<string> areas = m_table.GetNonTableColumnAreasForRow(sheetRow, columns);
            int firstColumn = columns[0];
            if (firstColumn > 1)
                areas.Insert(0, omapi.ExcelRangeStringUtils.GetRangeString(sheetRow, 1, sheetRow, firstColumn - 1));
            int lastColumn = columns[cColumns - 1];
            if (lastColumn < omapi.ExcelWorksheet.MaxExcelWorksheetColumns)
                omapi.ExcelRangeStringUtils.AppendRangeString(areas, sheetRow, sheetRow, lastColumn + 1, omapi.ExcelWorksheet.MaxExcelWorksheetColumns);
            if (areas.Count == 0)
                return null; // no formula columns to keep
            return m_sheet.GetRange(areas);
        }

        /// <summary>
        /// Applies the normal row changes to the placeholder row and marks it as no longer being a placeholder.
        /// </summary>
        private void ConvertPlaceholderRow(int tableStartRow, int tableStartCol, int tableEndCol, int placeholderRow)
        {
            // The placeholder row is treated as a one-row insert over the full table width,
            // without copying formulas, before the flag is cleared.
            ApplyWorksheetChanges(true, /*copyFormulas*/false, tableStartRow, tableStartCol, tableEndCol, placeholderRow, placeholderRow, tableStartCol, tableEndCol);
            m_table.IsPlaceholderRow = false;
        }
    }
}
