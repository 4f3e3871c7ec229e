using System;
using System.Collections.Generic;
using System.Linq;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.parse;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.expression;
using oracle.adf.client.windows.excel.runtime.resource;
using oracle.adf.client.windows.excel.runtime.table;
using oracle.adf.client.windows.excel.runtime.uicomponent.table;
using oracle.adf.client.windows.excel.runtime.util;
using oracle.adf.client.windows.excel.runtime.worksheet;
using oracle.adf.client.windows.datamanager;
using Logger = oracle.adf.client.windows.common.logging.Logger;
using oracle.adf.client.windows.excel.common.compdef.cache;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common_internal;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
    /// <summary>
    ///     Base class for ADFdi runtime dynamic tables.
    /// </summary>
    internal abstract class RTBaseTable : RTCellComponent, ITimeZoneSensitive, IEventListener
    {
        #region Inner Classes

        public enum DownloadType { Download, DownloadFlaggedRows, DownloadForInsert }

        public enum RowMode { UpdateOnly, InsertOnly, All, Unknown }
        #endregion
        #region Constants

        internal const int CurrentRowEmptyTable = -888888888;
        internal const int CurrentRowNone = -999999999;
        public const int TableHeaderHeight = 1;
        #endregion
        #region Members

        private int m_currentRow = CurrentRowEmptyTable; // current excel row offset, CurrentRowNone if not set, CurrentRowEmptyTable for empty table
        private TableChangeTrackingHelper m_changeTrackingHelper;
        private const string TableRowsTrackerKey = "TableRowsTracker";
        private bool m_isPlaceholderRow;
        #endregion Members

        protected RTBaseTable(RuntimeWorksheet runtimeWorksheet,
                              BaseTableDefCache baseTableDefCache,
                              List<ColumnDefCache> columnDefCaches)
            : base(runtimeWorksheet, baseTableDefCache)
        {
            TableComponentMetadata = baseTableDefCache;
            InitializeRowLimit();

            ColumnCollection = new RTColumnCollection(this, runtimeWorksheet, columnDefCaches);
            ValidateNamedRange();
            RuntimeWorksheet.CacheColumn.EnsureHiddenTableRowCacheColumn();
            m_changeTrackingHelper = new TableChangeTrackingHelper(this);
            ActionHelper = new TableActionHelper(this);
        }

        #region RTComponent Methods

        public override void Bind()
        {
            ColumnCollection.Bind();

            if (RowLimitExpression != null)
            {
                RowLimitExpression.Bind();
            }

            if (RowLimitWarningExpression != null)
            {
                RowLimitWarningExpression.Bind();
            }
        }

        public override void ClearData()
        {
            ExcelRangeArea tableArea = GetNamedRangeArea();
            if (tableArea == null)
            {
                throw new RTErrors.TableNamedRangeNotFoundException(Id);
            }

            // clear the body range in one shot
            int sheetRow = tableArea.SheetOriginRow;
            ExcelRange rowRange = CreateRowRange(sheetRow);
            if (rowRange != null)
            {
                bool hadAutoFilter = HasAutoFilterApplied(rowRange);
                if (hadAutoFilter)
                {
                    RemoveAutoFilter();
                }

                rowRange.ClearContents();

                if (hadAutoFilter)
                {
                    EnableAutoFilter();
                }
            }

            // now delete all rows
            DeleteTableRows(0, RowCount);

            ClearExtraTableHeader();

            RowOffset = CurrentRowEmptyTable;
        }

        public override void Terminate()
        {
            if (RuntimeWorksheet.IsDeleted)
            {
                return; // worksheet on its way out, no need to do a thing to the ADFdi table
            }

            if (GetNamedRangeArea() == null)
            {
                throw new RTErrors.TableNamedRangeNotFoundException(Id);
            }

            DeleteTableRows(0, RowCount);
            ClearExtraTableHeader();
            ColumnCollection.Terminate();
            RuntimeWorksheet.CacheColumn.DeleteHiddenTableRowCacheColumn();
        }
        #endregion
        #region Time Zone Functions

        internal BaseTableDefCache TableComponentMetadata { get; private set; }

        public virtual TzSensitivity CheckTzSensitivity()
        {
            TzSensitivity tzSensitivity = TzSensitivity.None;
            if (RowCount == 0)
            {
                Logger.CommonLogger.LogVerbose("Table with id: {0} has no data, so no time zone sensitive data",
                                               Id);
                return TzSensitivity.None;
            }

            tzSensitivity = ColumnCollection.CheckTzSensitivity();

            Logger.CommonLogger.LogVerbose("Table with id: {0} has one or more rows, time zone sensitivity: {1}",
                                           Id, tzSensitivity);
            return tzSensitivity;
        }

        public void ConvertTimeZoneSensitiveData(TimeZoneInfo previous, TimeZoneInfo current)
        {
            if (RowCount == 0)
            {
                Logger.CommonLogger.LogVerbose("Table with id: {0} has no data, so no time zone sensitive data to convert",
                                               Id);
                return;
            }

            List<RTColumn> tzSensitiveColumns = ColumnCollection.FindTzSensitiveColumns();
            if (tzSensitiveColumns.Count == 0)
            {
                Logger.CommonLogger.LogVerbose("Table with id: {0} has no time zone sensitive columns, nothing to convert",
                                               Id);
                return;
            }

            TableTimeZoneConverter converter = new TableTimeZoneConverter(this, tzSensitiveColumns);
            converter.Convert(previous, current);
        }
        #endregion
        #region Buffering

        /// <summary>
        /// Renders the additional (extra) Table header row.
        /// Subclasses are expected to implement this method if they have an extra Table Header row besides
        /// regular ColumnHeader row.
        /// </summary>
        internal virtual void RenderExtraTableHeader()
        {
            // no-op
        }

        /// <summary>
        /// Empties the additional (extra) Table header row.
        /// Subclasses are expected to override this method if they have an extra Table Header row besides
        /// regular ColumnHeader row.
        /// </summary>
        internal virtual void ClearExtraTableHeader()
        {
            // no-op
        }

        // NOTE: this method works on a single row only
        private void ClearSheetRow(ExcelRange row)
        {
            ClearColumnStylesAndValidations(row);

            // clear constant values
            ExcelRange cellsConstant = row.GetCellsWithConstantValues();
            if (cellsConstant != null)
            {
                cellsConstant.ClearContents();
            }
        }

        // NOTE: this method works on a single row only
        private void ClearColumnStylesAndValidations(ExcelRange row)
        {
            int sheetRow = row.SheetRow;

            bool needReset = !ColumnCollection.CacheSheetOriginCells;

            if (needReset)
            {
                ColumnCollection.CacheSheetOriginCells = true;
            }

            try
            {
                // clear format but not content
                ExcelRange rowRange = CreateRowRange(sheetRow);
                if (rowRange != null)
                {
                    rowRange.ClearFormats();
                }

                // clear any list validation
                ExcelRange lovRange = CreateRowRange(sheetRow, typeof(RTList));
                if (lovRange != null)
                {
                    lovRange.DeleteValidation();
                }
            }
            finally
            {
                if (needReset)
                {
                    ColumnCollection.CacheSheetOriginCells = false;
                }
            }
        }

        internal void ClearSheetRow(int sheetRow)
        {
            // clear styles & validations
            ExcelRange rowRange = RuntimeWorksheet.Worksheet.GetRowRange(sheetRow);
            ClearSheetRow(rowRange);

            // clear constant values
            rowRange = CreateRowRange(sheetRow);
            if (rowRange != null)
            {
                rowRange.ClearContents();
            }
        }

        internal ExcelRange RowCacheCell
        {
            get
            {
                if (RowOffset == CurrentRowNone)
                {
                    return null;
                }
                if (RowOffset == CurrentRowEmptyTable)
                {
                    return GetRowCacheCell(TableStartDataRow);
                }

                return GetRowCacheCell(CurrentSheetRow);
            }
        }

        protected ExcelRange GetRowCacheCell(int sheetRowIndex)
        {
            int col = RowCacheSheetColumn;
            if (col == 0)
            {
                return null;
            }

            return RuntimeWorksheet.Worksheet.GetCell(sheetRowIndex, col);
        }

        internal void UpdatePlaceholderRow(int placeholderRowNum)
        {
            ClearSheetRow(placeholderRowNum);
            IsPlaceholderRow = true;
            ApplyInsertRowLocking(placeholderRowNum);
        }

        internal void DeleteTableRows(int startRow, int numRowsToDelete)
        {
            if (startRow < 0 || numRowsToDelete <= 0)
            {
                return;
            }

            int sheetRow = TableStartDataRow;

            if (-1 == sheetRow)
            {
                // there are no table rows, nothing to clear
                return;
            }

            if (numRowsToDelete >= RowCount)
            {
                UpdatePlaceholderRow(sheetRow);
                startRow++;
                numRowsToDelete--;
            }

            sheetRow += startRow;

            if (numRowsToDelete == 1)
            {
                RuntimeWorksheet.Worksheet.GetRowRange(sheetRow).Delete(ExcelDeleteShiftDirection.Up);
            }
            else if (numRowsToDelete > 1)
            {
                RuntimeWorksheet.Worksheet.GetRowsRange(sheetRow, sheetRow + (numRowsToDelete - 1))
                                .Delete(ExcelDeleteShiftDirection.Up);
            }

            RuntimeWorksheet.ChangeTracker.UpdateSheetSizeAndFixTooltips();
        }

        internal void SetModelRowOffset(int rowOffset, bool callSyncModel)
        {
            if (TreeBinding.SetCurrentRow(rowOffset, false) && callSyncModel)
            {
                RuntimeWorksheet.BindingContainer.SyncModel(false);
            }
        }
        #endregion

        #region Rows and Columns

        /// <summary>
        /// Sets the row offset and leaves the model row offset alone. For use when pushing a row out to the server.
        /// </summary>
        /// <param name="rowOffset"> to use for upload </param>
        internal void SetRowOffset(int rowOffset)
        {
            m_currentRow = rowOffset;
        }

        /// <summary>
        /// Sets or gets the row offset, which is the row offset based on the value from tree binding model 0-based.
        /// Note that the setter does not change the model's row offset. If this is required, call the
        /// SetModelRowOffset method to actually muck with the model.
        /// </summary>
        internal virtual int RowOffset
        {
            get { return m_currentRow; }
            set { m_currentRow = value; }
        }

        /// <summary>
        /// Gets the current sheet row based on worksheet (not model) row offset. This is the only way that current rows
        /// should be calculated or set.
        /// </summary>
        internal int CurrentSheetRow
        {
            get
            {
                if (RowOffset == CurrentRowEmptyTable)
                {
                    return GetSheetRowFromRowOffset(0);
                }
                if (RowOffset == CurrentRowNone)
                {
                    return CurrentRowNone;
                }
                return GetSheetRowFromRowOffset(RowOffset);
            }
        }

        /// <summary>
        /// Returns 1-based column number of the table's first column.
        /// </summary>
        public int TableStartColumn
        {
            get
            {
                return GetNamedRangeArea().SheetOriginColumn;
            }
        }

        public int TableEndColumn
        {
            get
            {
                return GetNamedRangeArea().SheetExtentColumn;
            }
        }

        internal int TableStartDataRow
        {
            get
            {
                return TableHeaderRow+1;
            }
        }

        internal int TableEndDataRow
        {
            get
            {
                return GetNamedRangeArea().SheetExtentRow;
            }
        }

        internal int TableHeaderRow
        {
            get
            {
                // header row is always the first row of the table
                return GetNamedRangeArea().SheetOriginRow;
            }
        }

        /// <summary>
        /// Returns count of displayed rows of the Table
        /// </summary>
        internal int RowCount
        {
            get
            {
                ExcelRangeArea tableArea = GetNamedRangeArea();
                return GetDataRowCount(tableArea);
            }
        }

        internal int GetDataRowCount(ExcelRangeArea tableArea)
        {
            if (tableArea == null)
            {
                return 0; // no area for dynamic table has been defined.
            }

            int count = tableArea.CountRows - 1; // -1 for the headers

            if (count == 1 && IsPlaceholderRow)
            {
                count = 0;
            }

            return count;
        }

        private void ValidateNamedRange()
        {
            if (m_namedRange == null)
            {
                // try to get range based on id
                m_namedRange = RuntimeWorksheet.Worksheet.Workbook.FindNamedRange(Id);
            }
            ExcelRangeArea area = GetNamedRangeArea();
            if (area == null)
            {
                // didn't find a name range that corresponds to the table.
                // build the table range from the origin and extent cells of the definition
                ExcelRange startCell = TableComponentMetadata.SheetOriginCell;
                ExcelRange endCell = TableComponentMetadata.SheetExtentCell;

                ExcelRange tableRange = RuntimeWorksheet.Worksheet.GetRange(startCell.SheetRow, startCell.SheetColumn,
                                                                        endCell.SheetRow + 1, endCell.SheetColumn);

                SetTableRange(tableRange);

                return;
            }
            // we should have at least 2 rows.  We get occasions where there's only one
            if (area.CountRows <= 1)
            {
                // have to expand the range to contain 2 rows.
                ExcelRange updatedTableRange = RuntimeWorksheet.Worksheet.GetRange(area.SheetOriginRow, area.SheetOriginColumn,
                                                    area.SheetOriginRow + 1, area.SheetExtentColumn);
                SetTableRange(updatedTableRange);
            }
        }

        /// <summary>
        /// Returns the max available sheet rows to insert
        /// </summary>
        internal int MaxSheetTableRows
        {
            get
            {
                // Calculate remaining excel rows left below this table
                int maxRows = ExcelWorksheet.MaxExcelWorksheetRows - TableStartDataRow;
                int usedSheetRow = RuntimeWorksheet.Worksheet.GetUsedRange().SheetExtentRow;

                int maxStaticRows = maxRows - (usedSheetRow - TableEndDataRow);
                return maxStaticRows;
            }
        }

        #endregion
        #region Invoke
        public override RTAction.ActionResult Invoke(RTComponentAction rtAction)
        {
            return ActionHelper.Invoke(rtAction);
        }

        /// <summary>
        /// Transfer worksheet data into model. Not necessary for dynamic table because it's handled by column.
        /// </summary>
        /// <param name="changesOnly">Merge changes only (true) or replace row data (false) </param>
        internal override bool TransferSheetDataToModel(bool changesOnly)
        {
            return false;
        }

        internal TableChangeTrackingHelper ChangeTrackingHelper
        {
            get
            {
                return m_changeTrackingHelper;
            }
        }

        /// <summary>
        /// Performs initial formatting, styling and data validation on table
        /// </summary>
        internal override void TransferModelDataToSheet()
        {
            // no-op
        }

        public override void InitializeUI()
        {
            RenderTableHeader();
        }

        internal void RenderTableHeader()
        {
            bool needReset = !ColumnCollection.CacheSheetOriginCells;

            if (needReset)
            {
                ColumnCollection.CacheSheetOriginCells = true;
            }

            try
            {
                ColumnCollection.CheckAndAdjustColumnVisibility(false, false);

                TableOptimizationsHelper optimizationsHelper = new TableOptimizationsHelper(this, 0);
                bool applyRangeLocking = RuntimeWorksheet.ApplyRangeLocking;

                SortedList<int, string> headerValues = new SortedList<int, string>();
                SortedList<int, string> tooltips = new SortedList<int, string>();

                int headerRow = TableHeaderRow;

                foreach (RTColumn suppliedCol in ColumnCollection.Columns)
                {
                    if (suppliedCol.IsVisible)
                    {
                        int colIndex = suppliedCol.SheetOriginColumn;

                        if (!headerValues.ContainsKey(colIndex))
                        {
                            headerValues.Add(colIndex, suppliedCol.HeaderValue);
                            tooltips.Add(colIndex, suppliedCol.ToolTip);

                            // cache the cell for the TableOptimizationsHelper
                            optimizationsHelper.AppendStyleCell(suppliedCol.HeaderStyle, headerRow, colIndex);

                            if (applyRangeLocking)
                            {
                                optimizationsHelper.AppendLockedCell(true, headerRow, colIndex);
                            }
                        }
                        else
                        {
                            if (Logger.CommonLogger.IsVerbose)
                            {
                                Logger.CommonLogger.LogVerbose("duplicate worksheet column index {0} for column '{1}'",
                                                               colIndex.ToString(), suppliedCol.Id);
                            }
                        }
                    }
                }

                int numCols = headerValues.Count;
                var writeRangeTracker = new ExcelRangeTracker(ExcelRangeTracker.RangeType.SINGLE_ROW);
                var clearTooltipRangeTracker = new ExcelRangeTracker(ExcelRangeTracker.RangeType.SINGLE_ROW); // optimalization to batch code path

                for (int i = 0; i < numCols; ++i)
                {
                    int colIndex = headerValues.Keys[i];
                    writeRangeTracker.AppendRange("Headers", headerRow, colIndex, colIndex);
                }

                ExcelRange headerRange = writeRangeTracker.GetRange("Headers", RuntimeWorksheet.Worksheet);

                if (headerRange != null)
                {
                    var columnWriter = new ExcelRangeWriter(headerRange);
                    for (int i = 0; i < numCols; ++i)
                    {
                        columnWriter.SetColumnValue(i, headerValues.Values[i]);

                        string tooltip = tooltips.Values[i];

                        if (!string.IsNullOrWhiteSpace(tooltip))
                        {
                            headerRange[0, i].AddOrReplaceComment(tooltip.Trim(), RTTooltip.TooltipStyle);
                        }
                        else
                        {
                            int colIndex = tooltips.Keys[i];
                            clearTooltipRangeTracker.AppendRange("EmptyTooltipHeaders", headerRow, colIndex, colIndex);
                        }
                    }

                    ExcelRange clearTooltipRangeBigCell = clearTooltipRangeTracker.GetRange("EmptyTooltipHeaders", RuntimeWorksheet.Worksheet);

                    if (clearTooltipRangeBigCell != null)
                    {
                        clearTooltipRangeBigCell.ClearComments();
                    }

                    // ok now write it to the sheet
                    columnWriter.Flush();
                }

                // do the rest of column stuff
                optimizationsHelper.ApplyStylesAndLocked();

                // EXTRA table header (to be implemented in the derived tables)
                RenderExtraTableHeader();
            }
            finally
            {
                if (needReset)
                {
                    ColumnCollection.CacheSheetOriginCells = false;
                }
            }
        }

        #endregion
        #region RowLimit

        /// <summary>
        /// Set the model's row limit
        /// </summary>
        internal int RowLimit
        {
            get
            {
                return TreeBinding.RowLimit;
            }
            set
            {
                TreeBinding.RowLimit = value;
            }
        }

        /// <summary>
        /// Count of rows defined on the data model (including any nested data in the case of child/nested tables).
        /// The current view rows (7 or whatever the user has scrolled out to) should be accessible from RowCount
        /// </summary>
        internal int CountModelTableRows
        {
            get
            {
                return TreeBinding.RowCount;
            }
        }

        internal void SetupDependentLOVs()
        {
            ColumnCollection.SetupDependentLOVs();
        }
        #endregion
        #region Errors

        private void InitializeErrorComponents()
        {
            if (m_errorComponents == null)
            {
                m_errorComponents = new List<RTCellComponent>();
            }
            else
            {
                m_errorComponents.Clear();
            }

            RTCellCollection cellsList = RuntimeWorksheet.ComponentManager.CellComponents;
            foreach (RTCellComponent rtCellComponent in cellsList.Items)
            {
                if (rtCellComponent == null)
                {
                    continue;
                }
                if (rtCellComponent.HasTableErrorsExpression &&
                    Id.Equals(rtCellComponent.ErrorsExpressionTableId, StringComparison.OrdinalIgnoreCase))
                {
                    m_errorComponents.Add(rtCellComponent);
                }
            }
        }

        private void UpdateErrorComponents()
        {
            if (m_errorComponents == null)
            {
                InitializeErrorComponents();
            }

            if (m_errorComponents.Count == 0)
            {
                return;
            }

            foreach (RTCellComponent rtCellComponent in m_errorComponents)
            {
                rtCellComponent.TransferModelDataToSheetWrapEx();
            }
        }
        #endregion
        #region Convenience Methods

        /// <summary>
        /// Create a range that covers the ENTIRE sheet row (except proper cells, which means no named ranges, validations).
        /// This is the way to style the data rows (be it static or dynamic).
        /// </summary>
        private ExcelRange CreateRowRange(int sheetRow)
        {
            var rangeTracker = new ExcelRangeTracker(ExcelRangeTracker.RangeType.MULTI_COLUMN);

            foreach (RTColumn suppliedCol in ColumnCollection.Columns)
            {
                if (suppliedCol.IsVisible)
                {
                    rangeTracker.AppendRange(TableRowsTrackerKey, suppliedCol.SheetOriginColumn, sheetRow, sheetRow);
                }
            }

            return rangeTracker.GetRange(TableRowsTrackerKey, RuntimeWorksheet.Worksheet);
        }

        /// <summary>
        /// Create a range (for a given row) that covers all the columns with the specified component type (subcomponent, actually).
        /// This is useful to clean up validations and hyperlinks using a single call and a range.
        /// This is strictly for subcomponent types since they determine SheetCell cache.
        /// </summary>
        private ExcelRange CreateRowRange(int sheetRow, Type componentType)
        {
            var rangeTracker = new ExcelRangeTracker(ExcelRangeTracker.RangeType.MULTI_COLUMN);

            RowMode rowMode = GetRowModeForSheetRow(sheetRow);
            foreach (RTColumn suppliedCol in ColumnCollection.Columns)
            {
                if (suppliedCol.IsVisible == false)
                {
                    continue;
                }

                RTSubcomponent subcomponent = suppliedCol.GetSubcomponentForMode(rowMode);

                if (subcomponent != null && subcomponent.GetType() == componentType)
                {
                    rangeTracker.AppendRange(TableRowsTrackerKey, suppliedCol.SheetOriginColumn, sheetRow, sheetRow);
                }
            }

            return rangeTracker.GetRange(TableRowsTrackerKey, RuntimeWorksheet.Worksheet);
        }

        internal CtrlHierBinding TreeBinding { get; set; }

        internal RTColumnCollection ColumnCollection { get; private set; }

        private void InitializeRowLimit()
        {
            RowLimitGroup rowLimitDef = BaseTableDef.RowLimit;
            if (rowLimitDef != null && rowLimitDef.Enabled)
            {
                RowLimitEnabled = true;

                // create the row limit expression
                RowLimitExpression = new RTIntegerExpression(RuntimeWorksheet, this, rowLimitDef.MaxRows)
                {
                    PropertyName = "RowLimit.MaxRows"
                };

                if (rowLimitDef.WarningMessage != null && !string.IsNullOrEmpty(rowLimitDef.WarningMessage.Value))
                {
                    RowLimitWarningExpression = new RTLabelExpression(RuntimeWorksheet, this, rowLimitDef.WarningMessage)
                    {
                        PropertyName = "RowLimit.WarningMessage"
                    };
                }
            }
            else
            {
                RowLimitEnabled = false;
            }
        }

        internal RTIntegerExpression RowLimitExpression { get; private set; }

        internal RTLabelExpression RowLimitWarningExpression { get; private set; }

        internal bool RowLimitEnabled { get; private set; }

        /// <summary>
        /// Returns the row (component) id
        /// </summary>
        public override string Id
        {
            get
            {
                return BaseTableDef.ComponentID;
            }
        }

        internal bool HasTooltips { get; set; }

        internal static List<string> GetNonTableColumnAreasForRow(int sheetRow,
                                                                   List<int> sheetCols)
        {
            List<string> retVal = new List<string>();

            int numCols = sheetCols.Count;
            if (numCols < 2)
            {
                return retVal;
            }

            int firstCol = sheetCols[0];
            int lastColPlusOne = sheetCols[numCols - 1] - firstCol + 1;

            if (lastColPlusOne == numCols)
            {
                return retVal;
            }

            for (int i = 1; i < numCols; i++)
            {
                int prevCol = sheetCols[i - 1];
                int curCol = sheetCols[i];
                int gapDiff = curCol - prevCol;
                if (gapDiff > 1)
                {
                    // we got a gap area
                    ExcelRangeStringUtils.AppendRangeString(retVal, sheetRow, sheetRow, prevCol + 1, curCol - 1);
                }
            }

            return retVal;
        }

        internal TableActionHelper ActionHelper { get; private set; }

        internal virtual void SetTableErrors(string label, List<SyncErrorMessage> details)
        {
            m_tableErrorLabel = label;
            UpdateErrorComponents();
            Logger.CommonLogger.LogInfo("{0} error: {1}", Id, label);
        }

        internal virtual void ClearErrors(bool clearSyncErrors)
        {
            m_tableErrorLabel = null;
            if (clearSyncErrors)
            {
                RuntimeWorksheet.BindingContainer.ClearExceptions();
            }
            UpdateErrorComponents();
        }

        protected virtual void ApplyInsertRowLocking(int sheetRow)
        {
        }

        internal void RemoveAutoFilter()
        {
            // remove the AutoFilter on the related columns
            ExcelRangeArea area = GetNamedRangeArea();

            if (area == null)
            {
                return;
            }

            ExcelRange range = area.Range;

            RuntimeWorksheet.Worksheet.RemoveAutoFiltersOnRange(range);
        }

        internal void EnableAutoFilter()
        {
            // re-enable the AutoFilter
            ExcelRangeArea area = GetNamedRangeArea();

            if (area == null)
            {
                return;
            }

            area.Range.EnableAutoFilter();
        }

        internal virtual int RowCacheSheetColumn
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// Gets the actionable subcomponent associated with the Excel range (if any)
        /// </summary>
        /// <param name="target">ADFdi target range (no undefined)</param>
        /// <returns>the subcomponent or null if not found</returns>
        internal override RTActionableSubcomponent GetActionableSubcomponent(ExcelRange target)
        {
            return ColumnCollection.GetActionableSubcomponent(target);
        }
        #endregion
        #region Checks

        /// <summary>
        ///  Checks whether the given row offset is valid. It is considered valid, if it is >= 0 and < rowCount.
        /// </summary>
        /// <param name="rowOffset"></param>
        /// <returns></returns>
        internal bool IsRowOffsetValid(int rowOffset)
        {
            return rowOffset >= 0 && rowOffset < RowCount;
        }

        internal abstract void WriteInsertRowCacheData(ExcelRange range);

        internal bool IsSheetRowInDataRows(int sheetRowIndex)
        {
            ExcelRangeArea tableArea = GetNamedRangeArea();

            if (tableArea == null)
            {
                return false; // no area for dynamic table has been defined.
            }

            int firstDataSheetRow = tableArea.SheetOriginRow + 1;
            int lastDataSheetRow = tableArea.SheetExtentRow; // cannot use CountRows because SheetExtent can change without table NR changing.
            if (sheetRowIndex < firstDataSheetRow || sheetRowIndex > lastDataSheetRow)
            {
                return false; // sheet row is not one of table data rows.
            }

            return true;
        }
        #endregion
        #region Conversions

        internal int GetRowOffsetFromSheetRow(int sheetRow)
        {
            return sheetRow - TableStartDataRow;
        }

        private int GetSheetRowFromRowOffset(int rowOffset)
        {
            return TableStartDataRow + rowOffset;
        }

        internal object[] GetRowValues(int rowOffset)
        {
            int sheetRowIndex = GetSheetRowFromRowOffset(rowOffset);
            int fromCol = TableStartColumn;
            int toCol = TableEndColumn;
            return RuntimeWorksheet.Worksheet.GetRange(sheetRowIndex, fromCol, sheetRowIndex, toCol).Get1dValues();
        }

        #endregion

        internal abstract string GetRowCacheDataForDownload(int rowOffset);

        internal abstract bool SetRowOffsetUpdateModel(int rowOffset);

        internal abstract RowMode GetRowModeForSheetRow(int sheetRowIndex);

        protected abstract BaseTableDef BaseTableDef { get; }

        protected abstract TreeBindingID TreeID { get; }

        public abstract bool ReadOnly { get; }

        /// <summary>
        /// Gets the NamedRangeArea which is the range of data cells belonging to the named range holding this
        /// table. If there are multiple data ranges in the column (weird?) it does NOT include any header rows.
        /// To get the whole range, check out the NamedRange, which will include column headers in the same area.
        /// Will return null if no such named range is defined.
        /// </summary>
        /// <returns>named range array</returns>
        internal ExcelRangeArea GetNamedRangeArea()
        {
            if (m_namedRange == null)
            {
                return null;
            }
            ExcelRange namedRangeRange = m_namedRange.GetRange();
            if (namedRangeRange == null)
            {
                return null;
            }
            if (namedRangeRange.CountAreas != 1)
            {
                Logger.CommonLogger.LogVerbose("ignoring: named range does not contain single area: {0}", Id);
                return null;
            }
            return namedRangeRange.Areas[0];
        }

        internal ExcelRangeArea GetAndFixNamedRangeArea(ExcelRange target)
        {
            var area = GetNamedRangeArea();

            if (area == null)
            {
                return null;
            }

            if (!IsAtLeftOrRightOfArea(target, area))
            {
                return area; // do not care
            }

            int startCol = area.SheetOriginColumn;
            int endCol = area.SheetExtentColumn;

            bool needReset = !ColumnCollection.CacheSheetOriginCells;

            if (needReset)
            {
                ColumnCollection.CacheSheetOriginCells = true;
            }

            try
            {
                //find out real table area, don't care about hidden columns
                foreach (RTColumn colDef in ColumnCollection.Columns)
                {
                    if (!colDef.IsActive())
                    {
                        continue;
                    }

                    int sheetCol = colDef.SheetOriginColumn;
                    if (startCol > sheetCol)
                    {
                        startCol = sheetCol;
                    }

                    if (endCol < sheetCol)
                    {
                        endCol = sheetCol;
                    }
                }
            }
            finally
            {
                if (needReset)
                {
                    ColumnCollection.CacheSheetOriginCells = false;
                }
            }

            if (endCol - startCol + 1 > area.CountColumns)
            {
                ExcelRange newLoc = RuntimeWorksheet.Worksheet.GetRange(area.SheetOriginRow, startCol, area.SheetExtentRow, endCol);
                SetTableRange(newLoc);

                // refresh the cache
                area = newLoc.Areas[0];
            }

            return area;
        }

        private static bool IsAtLeftOrRightOfArea(ExcelRange target, ExcelRangeArea area)
        {
            if (target.IsSingleCell || target.Areas.Length > 1)
            {
                return false;
            }

            ExcelRangeArea targetArea = target.Areas[0];
            if (targetArea.SheetOriginRow > area.SheetOriginRow ||
                targetArea.SheetExtentRow < area.SheetExtentRow)
            {
                return false;
            }

            if (targetArea.SheetExtentColumn == area.SheetOriginColumn - 1 ||
                targetArea.SheetOriginColumn == area.SheetExtentColumn + 1)
            {
                return true;
            }

            return false;
        }

        internal bool IsPlaceholderRow
        {
            get { return m_isPlaceholderRow; }
            set { m_isPlaceholderRow = value; }
        }

        protected void InitializeIsPlaceholderRow()
        {
            IsPlaceholderRow = false;

            ExcelRangeArea tableArea = GetNamedRangeArea();
            if (tableArea.CountRows == 2)
            {
                object val = GetRowCacheCell(tableArea.SheetOriginRow + 1).Value2;
                if (val == null || string.IsNullOrEmpty(val.ToString()))
                {
                    IsPlaceholderRow = true;
                }
            }
        }

        internal override bool NeedSyncBeforeAction(RTComponentAction action)
        {
            return ActionHelper.NeedSyncBeforeAction(action);
        }

        private string m_tableErrorLabel;
        protected List<RTCellComponent> m_errorComponents;
        private ExcelNamedRange m_namedRange;

        internal string TableErrorLabel
        {
            get {
                return m_tableErrorLabel == null ? String.Empty : m_tableErrorLabel;
            }
        }

        internal void SetTableRange(ExcelRange range)
        {
            m_namedRange = range.CreateOrUpdateNamedRange(Id, true);
        }

        /// <summary>
        /// Returns a list of ranges covering the columns given by sheetColumns. Will not include header if includeHeader is false.
        /// Takes into account skinny/wide mode
        /// </summary>
        /// <param name="sheetColumns"> see description </param>
        /// <returns> list of ranges </returns>
        internal ExcelRange CreateColumnsRange(IList<int> sheetColumns, bool includeHeader)
        {
            ExcelRangeArea tableArea = GetNamedRangeArea();
            int startCol = tableArea.SheetOriginColumn;
            int endCol = tableArea.SheetExtentColumn;
            int startRow = tableArea.SheetOriginRow;
            if (!includeHeader)
            {
                startRow++; // don't include the labels
            }
            int endRow = tableArea.SheetExtentRow;

            var rangeTracker = new ExcelRangeTracker(ExcelRangeTracker.RangeType.MULTI_COLUMN);

            // for each col check to see if the column is within our table range
            foreach (int index in sheetColumns)
            {
                // do bounds check
                if (index < startCol || index > endCol)
                {
                    throw new RTErrors.UnexpectedTableFailureException(new AdfdiException(
                        string.Format("detected sheet column out of bounds: {0}", index)), Id);
                }
                rangeTracker.AppendRange("ColumnRangeTracker", index, startRow, endRow);
            }

            // retrieve the final range based on the tracker
            return rangeTracker.GetRange("ColumnRangeTracker", RuntimeWorksheet.Worksheet);
        }

        internal bool HasAutoFilterApplied()
        {
            ExcelRange filterRange = RuntimeWorksheet.Worksheet.GetAutoFilterRange();
            if (filterRange == null)
            {
                return false;
            }

            ExcelRangeArea tableArea = GetNamedRangeArea();

            if (tableArea == null)
            {
                return false;
            }

            return filterRange.Intersects(tableArea.Range);
        }

        private bool HasAutoFilterApplied(ExcelRange tableRange)
        {
            if (tableRange == null)
            {
                return false;
            }

            ExcelRange filterRange = RuntimeWorksheet.Worksheet.GetAutoFilterRange();

            if (filterRange == null)
            {
                return false;
            }

            return filterRange.Intersects(tableRange);
        }

        internal bool IsDataEntryValidationEnabled
        {
            get
            {
                return !ReadOnly && RuntimeWorksheet.IsDataEntryValidationEnabled;
            }
        }

        internal void FixHeaderTooltips()
        {
            if (!HasTooltips)
            {
                return;
            }

            foreach (RTColumn column in ColumnCollection.Columns)
            {
                column.FixTooltip();
            }
        }

        public virtual void HookEvents()
        {
            ColumnCollection.HookEvents();
        }

        public virtual void UnhookEvents()
        {
            ColumnCollection.UnhookEvents();
        }
    }
}
