/*
 * Maps a server-side row collection onto a block of worksheet rows whose bounds are kept in a
 * workbook named range named by the component Id. That named range is the only source for the
 * header row, the first data row, the row count and the column span, so almost every property
 * reads it again through GetNamedRangeArea. A download runs Invoke, then Download, then
 * DownloadTableData, then PreDownload, then CheckRowLimit (which may ask the user), and finally a
 * TableDownloadHelper. Clearing and deleting keep one cleared placeholder data row, marked by
 * IsPlaceholderRow, so the range never shrinks to the header alone. Subclasses supply the row
 * mode, row limit storage, row cache data and model binding.
 */
namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Windows.Forms;
    using System.Xml;
 
    using oracle.adf.client.windows.common;
    using oracle.adf.client.windows.common.ui;
    using oracle.adf.client.windows.common.logging;
    using oracle.adf.client.windows.common_internal;

    using oracle.adf.client.windows.excel.common;
    using oracle.adf.client.windows.excel.common.compdef;
    using oracle.adf.client.windows.excel.common.uimetadata;

    using oracle.adf.client.windows.excel.om.api;
    using oracle.adf.client.windows.excel.common.util;

    using oracle.adf.client.windows.datamanager;
    using oracle.adf.client.windows.datamanager.res;

    using oracle.adf.client.windows.excel.runtime.expression;
    using oracle.adf.client.windows.excel.runtime.res;    
    using oracle.adf.client.windows.excel.runtime.uicomponent.table;
    using oracle.adf.client.windows.excel.runtime.validation;

    
    #region RTTableComponent
    /// <summary>
    /// Run-time representation of a Table Excel Component.
    /// </summary>
    internal abstract class RTTableComponent : RTWorksheetComponent, ITimeZoneSensitive, IEventListener
    {
        #region public members

        /// <summary>
        /// Sentinel for RowOffset meaning the table has no data rows. RowCacheCell and
        /// CurrentSheetRow map it to the first data row (offset 0). Valid offsets are always zero
        /// or more, as IsRowOffsetValid shows, so neither negative sentinel can collide with a real
        /// row.
        /// </summary>
        internal const int CurrentRowEmptyTable = -888888888;
        /// <summary>
        /// Sentinel for RowOffset meaning there is no current row. RowCacheCell returns null for
        /// it, and CurrentSheetRow returns this same value instead of a sheet row, so callers of
        /// CurrentSheetRow have to test for it.
        /// </summary>
        internal const int CurrentRowNone = -999999999;

        /// <summary>
        /// Chooses how DownloadTableData behaves. DownloadFlaggedRows only runs for a data entry
        /// grid with at least one flagged row, and it skips both the row limit check and the final
        /// sheet resize. The other two values run the row limit check. The value is also passed on
        /// to TableDownloadHelper.
        /// </summary>
        public enum DownloadType
        {
            Download = 0,
            DownloadFlaggedRows = 1,
            DownloadForInsert = 2
        }

        /// <summary>
        /// Returns without building a converter when the table has no data rows or no column
        /// reports itself as time-zone sensitive. A lone placeholder row counts as no rows, because
        /// RowCount reports it as 0. Otherwise one TableTimeZoneConverter rewrites only those
        /// columns from previous to current.
        /// </summary>
        public void ConvertTimeZoneSensitiveData(TimeZoneInfo previous, TimeZoneInfo current)
        {
            int rowCount = RowCount;
            if(rowCount == 0)
            {
                Logger.CommonLogger.LogVerbose("Table with id: {0} has no data, so no time zone sensitive data to convert", Id);
                return;
            }

            List<RTColumn> tzSensitiveColumns = ColumnCollection.FindTzSensitiveColumns();
            if (tzSensitiveColumns.Count == 0)
            {
                Logger.CommonLogger.LogVerbose("Table with id: {0} has no time zone sensitive columns, nothing to convert", Id);
                return;
            }
            TableTimeZoneConverter converter = new TableTimeZoneConverter(this, tzSensitiveColumns);
            converter.Convert(previous, current);
        }

        /// <summary>
        /// Table cleanup during web service response processing.
        /// Deletes all table contents.
        /// </summary>
        public override void ClearData()
        {
            // The named range is required here. Without it the header row cannot be located, so
            // the method throws before clearing anything.
            ExcelRangeArea tableNamedRangeArea = GetNamedRangeArea();
            if (tableNamedRangeArea == null)
            {
                throw new RTErrors.TableNamedRangeNotFoundException(Id);
            }

            // The header row's visible column cells lose their content only. Their formats are
            // kept, so header styles remain until RenderTableHeader writes the labels again.
            int tableHeaderRow = tableNamedRangeArea.SheetOriginRow;
            ExcelRange rowRange = CreateRowRange(tableHeaderRow);
            if (rowRange != null)
            {
                rowRange.ClearContents();
            }
            // clear the data rows and row offset
            DeleteTableRows(0, RowCount);
            // DeleteTableRows leaves one cleared placeholder row, so the offset is reset to the
            // empty-table sentinel. RowCacheCell and CurrentSheetRow then point at that first data
            // row.
            RowOffset = CurrentRowEmptyTable;
        }

        /// <summary>
        /// Called when UIComponent is about to be removed with RAM
        /// onCompleteDataCycle connect event.
        /// </summary>
        public override void Terminate()
        {
            // When the worksheet is already deleted there are no cells left to clean up. The
            // method returns before touching the named range, the columns or the hidden row cache
            // column.
            if (m_diSheet.IsDeleted)
            {
                return;
            }

            ExcelRangeArea tableNamedRangeArea = GetNamedRangeArea();
            if (tableNamedRangeArea == null)
            {
                throw new RTErrors.TableNamedRangeNotFoundException(Id);
            }

            // Rows are deleted before the columns are terminated and the hidden row cache column
            // is removed. That way DeleteTableRows can still use the column collection when it
            // clears the placeholder row.
            DeleteTableRows(0, RowCount);            
            
            m_columns.Terminate();
            m_diSheet.DeleteHiddenTableRowCacheColumn();                
        }

        /// <summary>
        /// Returns table component metadata.
        /// </summary>
        internal TableMetadataSheetRow TableComponentMetadata
        {
            // Uses an as-cast, so it returns null when the stored metadata row is not a
            // TableMetadataSheetRow.
            get { return m_mdRow as TableMetadataSheetRow; }
        }

        /// <summary>
        /// Check if there is any time zone sensitive data
        /// </summary>
        public virtual TzSensitivity CheckTzSensitivity()
        {
            // Reset the status
            TzSensitivity tzs = TzSensitivity.No;

            // Check the row count
            int rowCount = RowCount;
            // An empty table, including one that holds only the placeholder row, reports
            // TzSensitivity.No without asking the columns. Otherwise the column collection
            // decides the result.
            if(rowCount == 0) 
            {
                Logger.CommonLogger.LogVerbose("Table with id: {0} has no data, so no time zone sensitive data", Id);
                return tzs;
            }

            // Check the component for time zone sensitive data
            tzs = ColumnCollection.CheckTzSensitivity();
            Logger.CommonLogger.LogVerbose("Table with id: {0} has one or more rows, time zone sensitivity: {1}", Id, tzs);
            return tzs;
        }

        #endregion

        #region internal methods/properties
        /// <summary>
        /// Clear sheet row cells:
        ///  clear row content, and attempt to remove validations and styles
        /// </summary>
        /// <param name="row"></param>
        private void ClearSheetRow(ExcelRange row)
        {
            // Formats and list validations of the visible table columns on this row are removed
            // first. The value pass then clears only the cells returned by
            // GetCellsWithConstantValues across the whole given range, and it is skipped when that
            // call returns null.
            ClearColumnStylesAndValidations(row);

            // Note: with the Excel 2003 COM API: when
            // clearing cell contents with Range.ClearContents()
            // - header formats are preserved for cells that 
            //   contain them
            // - List row formats are cleared for insert and update.           

            ExcelRange rangeWithValues = row.GetCellsWithConstantValues();
            if (rangeWithValues != null)
            {
                rangeWithValues.ClearContents();
            }
        }


        /// <summary>
        /// Note: currently Excel 2003 COM API "fails silently"
        /// when clearing header formats. 
        /// 
        /// Clear formats for Lists (Insert/Update modes), is possible!
        /// </summary>
        /// <param name="row"></param>
        private void ClearColumnStylesAndValidations(ExcelRange row)
        {
            // Cache state.
            int sheetRowUpdateMode = row.SheetRow;

            // --- Turn on caching --- 
            bool enableCacheSheetCells = !m_columns.CacheSheetOriginCells;
            // Caching of column origin cells is switched on only when it was off, and it is
            // switched back off in the finally block. A caller that already enabled caching, such
            // as DownloadTableData, therefore still has it on after this method returns.
            if (enableCacheSheetCells)
            {
                m_columns.CacheSheetOriginCells = true;
            }

            try
            {
                ExcelRange rowRange = CreateRowRange(sheetRowUpdateMode);                
                if (rowRange != null)
                {
                    rowRange.ClearFormats();
                }

                // This second range holds only visible columns whose cell component for this row's
                // mode has exactly the type RTList. The check uses a GetType comparison, so
                // subclasses do not match. Only those cells lose their data validation, and either
                // range may be null when no column qualifies.
                ExcelRange listRange = CreateRowRange(sheetRowUpdateMode, typeof(RTList));
                if (listRange != null)
                {                    
                    // Also remove validations: 
                    listRange.DeleteValidation();
                }
            }
            finally
            {
                // --- Turn off caching --- 
                if (enableCacheSheetCells)
                {
                    m_columns.CacheSheetOriginCells = false;
                }
            }
        }

        /// <summary>
        /// Clears the content and formatting of a table sheet row.
        /// </summary>
        internal void ClearSheetRow(int sheetRow)
        {
            // Clear formatting first.
            ExcelRange rowRange = m_diSheet.Worksheet.GetRowRange(sheetRow);
            // The first pass works on the entire worksheet row: formats and validations of the
            // table columns, plus constant values anywhere in the row. The second pass clears the
            // contents of every visible table column cell in that row, which also reaches cells
            // the constant-value pass skipped.
            ClearSheetRow(rowRange);

            // Clear the table columns of the row
            rowRange = CreateRowRange(sheetRow);
            if (rowRange != null)
            {
                rowRange.ClearContents();
            }
        }

        /// <summary>
        /// Gets the cell where the cookie should be written.
        /// </summary>
        /// <returns> range for cookie </returns>
        protected ExcelRange RowCacheCell
        {
            get
            {
                // The row cache cell sits in the column given by RowCacheSheetColumn. Example:
                // with TableHeaderRow 4 and RowOffset 2, CurrentSheetRow is 5 + 2 = 7, so the cell
                // is on row 7. With the empty-table sentinel it is on row 5, and with the no-row
                // sentinel there is no cell.
                if (RowOffset == CurrentRowNone)
                {
                    return null;
                }
                else if (RowOffset == CurrentRowEmptyTable)
                {
                    return GetRowCacheCell(TableStartRow);
                }
                else
                {
                    return GetRowCacheCell(CurrentSheetRow);
                }
            }
        }

        internal virtual int RowCacheSheetColumn
        {
            // The base value 1 places every row cache cell read through GetRowCacheCell in sheet
            // column 1. An override that returns 0 makes GetRowCacheCell return null.
            get { return 1; }
        }

        protected ExcelRange GetRowCacheCell(int sheetRowIndex)
        {
            int sheetColNumber = RowCacheSheetColumn;

            // column 0 means there is no row cache column
            if (sheetColNumber == 0)
            {
                return null;
            }

            return m_diSheet.Worksheet.GetCell(sheetRowIndex, sheetColNumber);
        }

        internal void DeleteTableRows(int startRow, int numRowsToDelete)
        {
            // Offsets count from the first data row. A negative start or a non-positive count is
            // ignored, and a TableStartRow of -1 also ends the call without deleting.
            if (startRow < 0 || numRowsToDelete <= 0)
            {
                return;
            }

            // If deleting all rows, keep the first row as a placeholder row instead
            int tableStartRow = TableStartRow;
            if (-1 == tableStartRow)
            {
                return;
            }

            // Deleting at least RowCount rows would empty the named range. Instead the first data
            // row is kept, cleared and marked as the placeholder, and the deletion moves one row
            // down. Example: with RowCount 5, DeleteTableRows(0, 5) clears the first data row and
            // deletes the next 4. RowCount then reports 0, because one row remains and
            // IsPlaceholderRow is true.
            if (numRowsToDelete >= RowCount)
            {
                // clear sheet row content/formatting:
                ClearSheetRow(tableStartRow);
                IsPlaceholderRow = true;

                ApplyInsertRowLocking(tableStartRow);

                // skip the first row since we just cleared it
                startRow++;
                numRowsToDelete--;

            }

            if (numRowsToDelete <= 0)
            {
                return;
            }
        
            // Converts the data offset to an absolute sheet row. Example: TableStartRow 5,
            // startRow 1 and 4 rows give rows 6 through 9. They are deleted with an upward shift,
            // so the cells below the table move up.
            tableStartRow += startRow;
            // A single row is deleted through GetRowRange and several rows through one
            // GetRowsRange block. Each call therefore sends at most one delete to the worksheet.
            if (numRowsToDelete == 1)
            {
                ExcelRange rowRange = m_diSheet.Worksheet.GetRowRange(tableStartRow);
                rowRange.Delete(ExcelDeleteShiftDirection.ShiftUp);
            }
            else
            {
                ExcelRange rangeToDelete = m_diSheet.Worksheet.GetRowsRange(tableStartRow, tableStartRow + numRowsToDelete - 1);
                rangeToDelete.Delete(ExcelDeleteShiftDirection.ShiftUp);
            }

            // UpdateSheetSize runs only after a real deletion. Calls that only cleared the
            // placeholder row return earlier without it.
            m_diSheet.UpdateSheetSize();
        }
      
        /// <summary>
        /// Sets the current row offset. The caller MUST
        /// update the CurrentRow cell before or after calling this method.
        /// </summary>
        internal void SetRowOffset(int rowOffset)
        {
            // Writes the backing field directly and bypasses the virtual RowOffset setter, which a
            // subclass may override. Nothing else changes, so the sheet-side current row cell
            // keeps its old value until the caller writes it.
            m_currentRow = rowOffset;
        }

        internal virtual int RowOffset
        {
            get { return m_currentRow; }
            set { m_currentRow = value; }
        }
        /// <summary>
        /// Starts at the empty-table sentinel, so a new table treats its first data row as current
        /// until a real offset is set.
        /// </summary>
        private int m_currentRow = CurrentRowEmptyTable;

        protected int CurrentSheetRow
        {
            get
            {
                // Maps RowOffset to an absolute sheet row. The empty-table sentinel becomes the
                // first data row, the no-row sentinel is returned unchanged, and any other value
                // is added to TableStartRow.
                if (RowOffset == CurrentRowEmptyTable)
                {
                    return GetSheetRowFromRowOffset(0);
                }
                else if(RowOffset == CurrentRowNone)
                {
                    return CurrentRowNone;
                }
                else
                {
                    return GetSheetRowFromRowOffset(RowOffset);
                }
            }
        }

        /// <summary>
        /// Gets the table start column.
        /// </summary>
        /// <returns> table start column </returns>
        public int TableStartColumn
        {
            get
            {
                return GetNamedRangeArea().SheetOriginColumn;
            }
        }

        /// <summary>
        /// Gets the table end column
        /// </summary>
        /// <returns> table end column </returns>
        public int TableEndColumn
        {
            get
            {
                ExcelRangeArea tableNamedRangeArea = GetNamedRangeArea();
                return tableNamedRangeArea.SheetExtentColumn;
            }
        }

        /// <summary>
        /// Gets the table start row (0-based)
        /// </summary>
        /// <returns> table start row </returns>
        internal int TableStartRow
        {
            get
            {
                // The first data row lies directly below the header. It is read from the named
                // range through TableHeaderRow, so it is only meaningful while that range exists.
                return TableHeaderRow + TableHeaderHeight;
            }
        }

        /// <summary>
        /// Gets the table end row (0-based)
        /// </summary>
        /// <returns> table end row </returns>
        internal int TableEndRow
        {
            get
            {
                return GetNamedRangeArea().SheetExtentRow;
            }
        }

        /// <summary>
        /// Gets the number of header rows.
        /// </summary>
        /// <returns> table header height </returns>
        public int TableHeaderHeight
        {
            get
            {
                // Fixed at one header row. TableStartRow, RowCount, ValidateNamedRange,
                // IsSheetRowInDataRows and CreateColumnsRange all add or subtract this value.
                return 1;
            }
        }

        /// <summary>
        /// Gets the sheet row (0-based) corresponding to the
        /// header row of the Table.
        /// </summary>         
        /// <returns> the header row of the table </returns>
        internal int TableHeaderRow
        {
            get
            {
                return GetNamedRangeArea().SheetOriginRow;
            }
        }

        /// <summary>
        /// Gets the number of rows contained in the Table, not
        /// including the header row.
        /// </summary>         
        /// <returns> table row count </returns>
        internal int RowCount
        {
            get
            {
                ExcelRangeArea tableNamedRangeArea = GetNamedRangeArea();
                if (tableNamedRangeArea == null)
                {
                    return 0;
                }

                // The rows of the named range minus the header. A range of header plus one row
                // that is flagged as a placeholder counts as empty: 2 rows give 1, then 0 when
                // IsPlaceholderRow is set. A missing named range also gives 0.
                int rowCount = tableNamedRangeArea.CountRows - TableHeaderHeight;
                if (rowCount == 1 && IsPlaceholderRow)
                {
                    rowCount = 0;
                }

                return rowCount;
            }
        }

        internal static void ReportTableStats(string message)
        {
        }

        /// <summary>
        /// Looks up the table's named range and creates or extends it
        /// so that it covers the header row and one data row.
        /// </summary>
        private void ValidateNamedRange()
        {
            // The named range is looked up by Id only while no reference is cached. Later calls
            // reuse the stored reference.
            if (m_namedRange == null)
            {
                m_namedRange = m_diSheet.Worksheet.Workbook.FindNamedRange(Id);
            }

            ExcelRangeArea tableNamedRangeArea = GetNamedRangeArea();
            if (tableNamedRangeArea == null)
            {
                ExcelRange originCell = SheetOriginCell;
                ExcelRange extentCell = SheetExtentCell;
                // With no usable area, a new range is built from the component's origin cell to
                // its extent column, ending TableHeaderHeight rows below the extent cell's row.
                // Example: origin row 4 and extent row 4 give rows 4 and 5, which is a header plus
                // one data row.
                ExcelRange tableRange = m_diSheet.Worksheet.GetRange(originCell.SheetRow, originCell.SheetColumn,
                    extentCell.SheetRow + TableHeaderHeight, extentCell.SheetColumn);
                SetTableRange(tableRange);
                return;
            }

            // An existing range that holds only the header row is widened to the header plus one
            // data row and keeps its columns. Longer ranges are left as they are.
            if (tableNamedRangeArea.CountRows <= TableHeaderHeight)
            {
                ExcelRange tableRange = m_diSheet.Worksheet.GetRange(tableNamedRangeArea.SheetOriginRow, tableNamedRangeArea.SheetOriginColumn,
                    tableNamedRangeArea.SheetOriginRow + TableHeaderHeight, tableNamedRangeArea.SheetExtentColumn);
                SetTableRange(tableRange);
            }
        }

        #endregion

        #region constructors

        /// <summary>
        /// Creates an instance of an RTTableComponent.
        /// </summary>
        /// <param name="diSheet">worksheet proxy instance</param>
        /// <param name="parent">parent collection instance</param>
        /// <param name="mdRow">table component metadata</param>
        /// <param name="mdColumns">list of column metadata</param>
        protected RTTableComponent(DIWorksheet diSheet,
            RTComponentCollection parent,
            TableMetadataSheetRow mdRow,
            List<ColumnMetadata> mdColumns)
            : base(diSheet, parent, mdRow)
        {
            // Row limit state comes only from the metadata row. Any metadata type other than
            // TableMetadata or ReadOnlyTreeTableMetadata leaves row limits disabled.
            InitializeRowLimit(mdRow);

            m_columns = new RTColumnCollection(this, diSheet, mdColumns);

            // Makes sure the named range exists and spans at least the header and one data row.
            // Properties that read it, such as RowCount and TableStartRow, depend on this.
            ValidateNamedRange();
            // Create invisible column to hold row offset
            m_diSheet.EnsureHiddenTableRowCacheColumn();

            // Created last. The TrackUserChanges property forwards to this helper, so that
            // property must not be used before this line runs.
            m_changeTrackingHelper = new TableChangeTrackingHelper(this);
        }

        #endregion

        #region protected members

        /// <summary>
        /// RTTableComponent.Bind.
        /// </summary>
        public override void Bind()
        {
            m_columns.Bind();
            if (m_rowLimitExpr != null)
            {
                m_rowLimitExpr.Bind();
                if (m_rowLimitExpr.IsLiteralExpression)
                {
                    // A literal MaxRows is applied at bind time and stored one higher than the
                    // configured count: MaxRows 100 gives RowLimit 101. Non-literal values are
                    // only read later, in CheckRowLimit.
                    RowLimit = m_rowLimitExpr.Value + 1;
                }
            }
            if (m_rowLimitWarningExpr != null)
            {
                m_rowLimitWarningExpr.Bind();
            }
        }

        /// <summary>
        /// Invokes an action.
        /// </summary>
        /// <param name="rtAction">instance of an RTComponentAction</param>
        public override RTAction.ActionResult Invoke(RTComponentAction rtAction)
        {
            m_currentRtAction = rtAction;

            // Download is the only component method handled here. The action is recorded for later
            // dialog and progress calls. ClearErrors(false) clears the error label but keeps the
            // binding container exceptions. Any other method name is reported and yields Failed.
            if (rtAction.ComponentAction.Method.Equals("Download"))
            {
                ClearErrors(false);
                return Download(rtAction.ActionSet);
            }
            else
            {
                MsgUtils.ReportError(new RTErrors.ComponentsMethodNotFoundException(rtAction.ComponentAction.Method));
                return RTAction.ActionResult.Failed;
            }
        }

        /// <summary>
        /// Downloads the Table metadata and data.
        /// </summary>
        /// <returns> action result code </returns>
        public virtual RTAction.ActionResult Download(RTActionCollection actionSet)
        {
            // A Download inside an action set whose parent table is this same table is refused
            // with an exception rather than a result code.
            if (actionSet.ParentTableMatches(this))
            {
                throw new RTErrors.RowLevelActionException("Download");
            }

            return DownloadTableData(DownloadType.Download);
        }

        /// <summary>
        /// Show the warning message as a dialog.
        /// </summary>
        /// <returns>the indication of whether the user selects to continue or not.</returns>
        private RTAction.ActionResult ShowRowLimitWarningDialog()
        {
            // Using the expression engine to evaluate the warning message, 
            // or default warning message is set if the message is not defined in the threshold component.
            string message = (m_rowLimitWarningExpr == null) ? RTResources.TableRowLimitWarning : m_rowLimitWarningExpr.Value;

            RTAction.ActionResult result = RTAction.ActionResult.Succeeded;
            // Dialog is needed.
            m_currentRtAction.ActionSet.PreDialog();
            string title = RTWorkbookContext.OverrideResources.GetString("ROWLIMIT_WARNINGS_TITLE");
            // RowLimit holds the limit plus one, so the number shown to the user is RowLimit - 1,
            // passed to the message as its first format argument. A null message yields empty text
            // instead of a formatting error.
            int newRowLimit = RowLimit - 1;
            string messageToDisplay = message != null ? StringHelper.SafeFormat(message, newRowLimit) : string.Empty;

            Logger.CommonLogger.LogWarning(messageToDisplay);
            DialogResult r = MsgUtils.Message(messageToDisplay,
                                              title,
                                              MessageBoxButtons.YesNo,
                                              MessageBoxIcon.Warning,
                                              MessageBoxDefaultButton.Button1);
            // Only Yes continues. No, or closing the dialog, turns the result into Aborted, which
            // DownloadTableData returns before any data is fetched.
            if (r != DialogResult.Yes)
            {
                Logger.CommonLogger.LogVerbose("user canceled");
                result = RTAction.ActionResult.Aborted;
            }
            // PostDialog receives the final result and pairs with the PreDialog call on the same
            // action set around the modal message.
            m_currentRtAction.ActionSet.PostDialog(result);
            Logger.CommonLogger.LogVerbose("user accepted, row limit: {0}", newRowLimit);
            return result;
        }

        /// <summary>
        /// Warns the user of the client-side limit on the number of retrieved rows for this table.
        /// If the user accepts:
        ///  sets the maxRows on the client table component.
        /// </summary>
        /// <returns>action result code</returns>
        private RTAction.ActionResult CheckRowLimit()
        {
            // maximum number of rows which could be displayed i.e. sheet area that has
            // not been consumed by the table so far
            int maxRowsSheet = MaxSheetTableRows;

            // a potential old-style DI table component conf file specifies a large value of
            // rows to be fetched in the binding context, which exceeds limits of
            // spreadsheet area available. This condition could in fact be an error caused by a bug
            // in the converted DI design-time. Let's not error-out, but instead adjust down to the
            // first error-free value that can be returned
            if (!m_rowLimitEnabled)
            {
                // With limits disabled, the limit is set one above the sheet capacity. The
                // download is then bounded only by free worksheet rows, and no dialog appears.
                Logger.CommonLogger.LogVerbose("row limit disabled");
                RowLimit = maxRowsSheet + 1;
                return RTAction.ActionResult.Succeeded;
            }
            int maxRows = this.m_rowLimitExpr.Value;

            // A MaxRows of zero or below means no limit, and it is handled like a disabled limit.
            if (maxRows < 1)
            {
                Logger.CommonLogger.LogVerbose("skipping row limit check. MaxRows: {0}", maxRows);
                RowLimit = maxRowsSheet + 1;
                return RTAction.ActionResult.Succeeded;
            }

            // MaxRows is clamped to the rows the sheet can still hold. Example: MaxRows 5000 with
            // MaxSheetTableRows 3000 becomes 3000, so RowLimit becomes 3001.
            if (maxRows > maxRowsSheet)
            {
                Logger.CommonLogger.LogVerbose("adjusting row limit from {0} to {1}", maxRows, maxRowsSheet);
                maxRows = maxRowsSheet;
            }

            RowLimit = maxRows + 1;
            
            // Only need to invoke SyncModel if the BindingContext isn't already populated,
            //  as the invocation may be expensive
            bool callSyncModel = !m_diSheet.BindingContainer.IsPopulated;
            if (callSyncModel)
            {
                // With ReturnRowsWhenLimitExceeded false, the sync raises
                // RowLimitExceededException once the limit is hit, and that leads straight to the
                // warning dialog. The finally block restores true on every path, including the
                // dialog return.
                ReturnRowsWhenLimitExceeded = false;                
                try
                {
                    m_diSheet.BindingContainer.ClearExceptions();
                    m_diSheet.BindingContainer.SyncModel(true);
                }
                catch (DataManagerErrors.RowLimitExceededException)
                {
                    // Break out and show the "yes/no" warning 
                    // (when the DC is not already fully-populated), and return from method.                    
                    return ShowRowLimitWarningDialog();
                }
                finally
                {
                    ReturnRowsWhenLimitExceeded = true;
                }
            }
                    
            int rowcountDataSource = this.CountModelTableRows;
            // Warns when the model already holds at least RowLimit rows, that is, more than the
            // configured maximum. Example: MaxRows 500 gives RowLimit 501, so 501 model rows
            // trigger the dialog and 500 do not.
            if ((rowcountDataSource >= this.RowLimit))
            {
                // Invoke the "yes/no" warning
                return ShowRowLimitWarningDialog();
            }

            // Will return success code so the web service may proceed to fetch data:
            Logger.CommonLogger.LogVerbose("table row count: {0} does not exceed limit: {1}", rowcountDataSource, maxRows);
            return RTAction.ActionResult.Succeeded;
        }

        /// <summary>
        /// Downloads the contents of a table.
        /// </summary>
        /// <param name="downloadType">download type</param>
        /// <returns> action result code </returns>
        protected RTAction.ActionResult DownloadTableData(DownloadType downloadType)
        {
            // flagged only mode:
            RTDataEntryGrid grid = this as RTDataEntryGrid;
            // The download runs with worksheet-level change tracking off and column origin caching
            // on, and the finally block restores both whatever the outcome. Only an XmlException
            // from the helper is caught and turned into Failed. Other exceptions leave the method
            // after the finally block has run.
            int expectedRowCount = 0;

            bool flaggedRowsOnly = (downloadType == DownloadType.DownloadFlaggedRows);
            // Flagged-row mode needs a data entry grid with at least one flagged row, and
            // otherwise succeeds without doing anything. The flagged count becomes the expected
            // row count for TableDownloadHelper; for the other modes it stays 0.
            if (flaggedRowsOnly)
            {
                if (grid != null)
                {
                    expectedRowCount = grid.CountFlaggedRows;
                    if (expectedRowCount == 0)
                    {
                        return RTAction.ActionResult.Succeeded;
                    }
                }
                else
                {
                    return RTAction.ActionResult.Succeeded;
                }
            }

            // restore the value of TrackUserChanges to its original value when finished           
            // User changes would be tracked typically over the entire range of A1 to last formatted / used cell in the worksheet
            // Hence would want to avoid the overhead when performing internal non user actions
            // like download, validation etc
            bool restoreTrackUserChanges = false;
            bool success = false;

            // Only cache columns needed in download:
            m_columns.CacheSheetOriginCells = true;           

            // The if below assigns and tests in one step. restoreTrackUserChanges records whether
            // tracking was on, so the finally block re-enables it only when this method turned it
            // off.
            try
            {
                // Turn off change tracking
                if (restoreTrackUserChanges = m_diSheet.TrackUserChanges)
                {
                    m_diSheet.TrackUserChanges = false;
                }

                //  DataEntryGrid-specific:
                RTAction.ActionResult result = PreDownload(flaggedRowsOnly);
                if (result != RTAction.ActionResult.Succeeded)
                {
                    return result;
                }
               
                // The table limit threshold component may have been loaded with much larger value so we
                // need to check the number of rows actually returned
                if (!flaggedRowsOnly)
                {
                    // The row limit check runs only for full downloads. Flagged-row downloads are
                    // bounded by the grid's flagged count instead.
                    result = CheckRowLimit();
                    // Did not get approval, return
                    if (result != RTAction.ActionResult.Succeeded) 
                    {
                        return result;
                    }
                }

                // Delegate to the helper class to handle the download.
                TableDownloadHelper helper = new TableDownloadHelper(this, downloadType, expectedRowCount);
                // success is set only after the helper returns normally. A reported XML error
                // therefore falls through to Failed once the finally block has run.
                try
                {
                    helper.Download();
                    // Successfully Downloaded the data
                    success = true;
                }
                catch (XmlException ex)
                {
                    MsgUtils.ReportError(RTErrors.ErrorXmlInvalidCharacterFound.Message, ex);
                }
            }
            finally
            {
                if (restoreTrackUserChanges)
                {
                    m_diSheet.TrackUserChanges = true;
                }

                // Turn off caching
                m_columns.CacheSheetOriginCells = false;

                if (!flaggedRowsOnly)
                {
                    // This runs in finally, so the sheet size is refreshed after every non-flagged
                    // download, including failed and aborted ones.
                    m_diSheet.UpdateSheetSize();
                }

                ReportTableStats("Download completed");             
            }

            if(!success) 
            {
                return RTAction.ActionResult.Failed;
            }

            return RTAction.ActionResult.Succeeded;
        }

        /// <summary>
        /// Allow detail progress to be updated via table helper classes    
        /// </summary>
        internal void SetDetailProgressValue(int rowsDone, int totalRows)
        {
            // Precondition: Invoke must already have stored the current action, because progress
            // is sent to that action's set.
            m_currentRtAction.ActionSet.SetDetailProgressValue(rowsDone, totalRows);
        }

        /// <summary>
        /// Transfers data from Excel into the appropriate D/MDataControl.
        /// </summary>
        /// <param name="changesOnly"> if set to <c>true</c> [changes only]. </param>
        /// <returns> has the model been updated due to a sheet-side change </returns>
        public override bool TransferSheetDataToModel(bool changesOnly)
        {
            // Handled in day-to-day handlers -- not in TransferSheetDataToModel
            return false;
        }


        #region Properties

        /// <summary>
        /// Returns the change tracking helper for this Table.
        /// </summary>
        /// <returns>Change tracking helper for Table</returns>
        internal TableChangeTrackingHelper ChangeTrackingHelper
        {
            get { return this.m_changeTrackingHelper; }
        }

        /// <summary>
        /// Gets or sets the Table's TrackUserChanges property.
        /// </summary>
        /// <returns>value of the TrackUserChanges flag</returns>
        public bool TrackUserChanges
        {
            // A table-level flag stored in the change tracking helper. It is separate from the
            // worksheet-level TrackUserChanges that DownloadTableData switches off.
            get { return this.m_changeTrackingHelper.TrackUserChanges; }
            set { this.m_changeTrackingHelper.TrackUserChanges = value; }
        }

        #endregion

        /// <summary>
        /// Transfers model data to Excel Worksheet.
        /// </summary>
        public override void TransferModelDataToSheet()
        {
            // either InitializeUi (RenderTableHeader) or day-to-day sync
            // transfers according to current state.
        }

        /// <summary>
        /// Renders the static (non framework-restored) table content:
        ///  the table header.
        /// </summary>
        public override void InitializeUI()
        {          
            // Only the header is rendered here. Data rows are written by downloads.
            RenderTableHeader();
        }
                
        /// <summary>
        /// Renders the table's column header labels.
        /// </summary>
        protected void RenderTableHeader()
        {
            bool restoreTrackUserChanges = false;
            // --- Turn on caching ---
            bool enableCacheSheetCells = !m_columns.CacheSheetOriginCells;
            if (enableCacheSheetCells)
            {
                m_columns.CacheSheetOriginCells = true;
            }

            try
            {
                restoreTrackUserChanges = TrackUserChanges;
                if(restoreTrackUserChanges)
                {
                    TrackUserChanges = false;
                }

                // initialize all column visibility
                m_columns.CheckAndAdjustColumnVisibility(false, false);

                // Styles and locking for each header cell are queued on this helper and applied
                // together by ApplyStylesAndLocked after the labels are written, instead of one
                // worksheet call per cell.
                TableOptimizationsHelper header = new TableOptimizationsHelper(this, 0);
                bool applyRangeLocking = m_diSheet.ApplyRangeLocking;

                // For uniqueness APIs on Range, we must ensure the columns are unique:
                //  filter out hidden columns since currently hidden columns are not added.
                SortedList<int, string> hiddenFilteredColumns = new SortedList<int, string>();

                int headerRow = TableHeaderRow;
                // The SortedList is keyed by sheet column, so labels come out in ascending column
                // order. A later visible column on an already used sheet column is skipped, and
                // the first one keeps its label and style. Example: visible columns at sheet
                // columns 5, 3 and 3 produce the keys 3 and 5.
                foreach (RTColumn col in m_columns.Columns)
                {
                    // Delegate to column instance to check its visibility and front-end visible attribute 
                    if (col.IsVisible)
                    {
                        int sheetCol = col.SheetOriginColumn;

                        // Is this column already added?, log a warning:
                        if (!hiddenFilteredColumns.ContainsKey(sheetCol))
                        {
                            // Scope the range for mass application of CellStyles:
                            hiddenFilteredColumns.Add(sheetCol, col.HeaderValue);
                            header.AppendStyleCell(col.HeaderStyle, headerRow, sheetCol);

                            if(applyRangeLocking) 
                            {
                                header.AppendLockedCell(true, headerRow, sheetCol);
                            }
                        }
                        else if (Logger.CommonLogger.IsVerbose)
                        {
                            string msg = string.Format("RTTableComponent.RenderTableHeader: duplicate worksheet column index {0} for column '{1}'", sheetCol.ToString(), col.Id);
                            Logger.CommonLogger.LogVerbose(msg);
                        }
                    }
                }

                // Write all open-ended contiguous Ranges:
                int colCount = hiddenFilteredColumns.Count; 

                // Scope ranges to a single row of unique-sheet-column instances
                ExcelRangeTracker tracker = new ExcelRangeTracker(ExcelRangeTracker.RangeType.ByRow);

                // Each unique column adds a one-cell area on the header row to a disjoint range,
                // so the columns do not need to be adjacent.
                for (int i = 0; i < colCount; i++)
                {
                    int key = hiddenFilteredColumns.Keys[i];
                    tracker.AppendRange("Headers", headerRow, key, key);                      
                }

                // If no Ranges were tracked, the Headers range is null:
                ExcelRange headerRange = tracker.GetRange("Headers", m_diSheet.Worksheet);

                if (headerRange != null)
                {
                    // Write all labels by Range area associated with each sheet column:
                    ExcelRangeWriter headerRangeWriter = new ExcelRangeWriter(headerRange);
                    for (int i = 0; i < colCount; i++)
                    {
                        // Label i goes to the i-th area in ascending column order, which matches
                        // the order the keys were added to the tracker. With no visible columns
                        // the range is null and no labels are written.
                        headerRangeWriter.SetColumnValue(i, hiddenFilteredColumns.Values[i]);
                    }

                    // Write the Declarative content label Range.Values2:
                    headerRangeWriter.Flush();
                }

                // Scoped-deferral Excel-COM-API optimization:
                header.ApplyStylesAndLocked();
            }
            finally
            {
                if (restoreTrackUserChanges)
                {
                    TrackUserChanges = true;
                }

                // --- Turn off caching ---
                if (enableCacheSheetCells)
                {
                    m_columns.CacheSheetOriginCells = false;
                }
            }
        }

        /// <summary>
        /// A hook that runs before the row limit check. Any result other than Succeeded ends
        /// DownloadTableData with that result; the base always succeeds.
        /// </summary>
        protected virtual RTAction.ActionResult PreDownload(bool flaggedRowsOnly)
        {
            return RTAction.ActionResult.Succeeded;
        }

        /// <summary>
        /// Sets up any LOVs in this table that are dependent on other
        /// LOVs in the same table.
        /// </summary>
        internal void SetupDependentLOVs()
        {
            m_columns.SetupDependentLOVs();
        }


        /// <summary>
        /// Collects the sheet components whose table-errors expression names this table, comparing
        /// against Id case-insensitively and skipping null entries. An existing list is cleared and
        /// refilled rather than replaced.
        /// </summary>
        private void InitializeErrorComponents()
        {
            if (m_errorComponents == null)
            {
                m_errorComponents = new List<RTWorksheetComponent>();
            }
            else
            {
                m_errorComponents.Clear();
            }

            foreach (RTWorksheetComponent errorComponent in m_diSheet.SheetComponents.Items)
            {
                if (errorComponent != null)
                {
                    if (errorComponent.HasTableErrorsExpression && Id.Equals(errorComponent.ErrorsExpressionTableId, StringComparison.OrdinalIgnoreCase))
                    {
                        m_errorComponents.Add(errorComponent);
                    }
                }
            }
        }

        /// <summary>
        /// The list is built on first use and reused afterwards. Each listed component then
        /// transfers its model data to the sheet, so it can pick up the label that was just set or
        /// cleared.
        /// </summary>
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

            foreach (RTWorksheetComponent errorComponent in m_errorComponents)
            {
                errorComponent.TransferModelDataToSheetWrapEx();
            }
        }

        /// <summary>
        /// Creates a range of the visible table columns in a sheet row.
        /// </summary>
        private ExcelRange CreateRowRange(int sheetRow)
        {
            // Builds one contiguous-mode range over the given sheet row covering every visible
            // column, and returns null when no column is visible. ClearData and ClearSheetRow use
            // it to clear contents.
            ExcelRangeTracker rangeTracker = new ExcelRangeTracker(ExcelRangeTracker.RangeType.ByColumn);
            foreach (RTColumn col in m_columns.Columns)
            {
                if (col.IsVisible)
                {                    
                    rangeTracker.AppendRange(TableRowsTrackerKey, col.SheetOriginColumn, sheetRow, sheetRow);
                }
            }

            return rangeTracker.GetRange(TableRowsTrackerKey, m_diSheet.Worksheet);
        }

        private const string TableRowsTrackerKey = "TableRowsTracker";

        private ExcelRange CreateRowRange(int sheetRow, Type componentType)
        {
            ExcelRangeTracker rangeTracker = new ExcelRangeTracker(ExcelRangeTracker.RangeType.ByColumn);
            // The row mode is looked up once for this row, and then each visible column's cell
            // component for that mode is checked. Update rows and insert rows can therefore select
            // different columns.
            RTTableComponent.RowMode rowMode = GetRowModeForSheetRow(sheetRow);
            foreach (RTColumn col in m_columns.Columns)
            {
                if (col.IsVisible)
                {
                    // Calling GetComponentForMode here has big perf penalty:
                    // column cache should handle this.
                    RTCellComponent comp = col.GetComponentForMode(rowMode);
                    if (comp != null && comp.GetType() == componentType)
                    {                     
                        rangeTracker.AppendRange(TableRowsTrackerKey, col.SheetOriginColumn, sheetRow, sheetRow);
                    }
                }
            }

            return rangeTracker.GetRange(TableRowsTrackerKey, m_diSheet.Worksheet);
        }

        private void InitializeRowLimit(TableMetadataSheetRow mdRow)
        {
            // Can't just cast it to TableMetadata unfortunately, or we get a cast exception if this is
            // a type of TreeTableMetadata. So just make a check.
            RowLimitGroup rowLimitGroup = null;

            // Any metadata type other than these two leaves rowLimitGroup null, which disables row
            // limits below.
            if (mdRow is TableMetadata)
            {
                rowLimitGroup = ((TableMetadata) mdRow).Table.RowLimit;
            }
            else if (mdRow is ReadOnlyTreeTableMetadata)
            {
                rowLimitGroup = ((ReadOnlyTreeTableMetadata)mdRow).Table.RowLimit;
            }

            // m_rowLimitEnabled is true only together with a non-null m_rowLimitExpr, and
            // CheckRowLimit relies on this when it reads the expression value.
            if ((rowLimitGroup != null) && (rowLimitGroup.Enabled))
            {
                m_rowLimitEnabled = true;
                m_rowLimitExpr = new RTIntegerExpression(m_diSheet, this, rowLimitGroup.MaxRows);
                m_rowLimitExpr.ComponentId = Id;
                m_rowLimitExpr.PropertyName = "RowLimit.MaxRows";

                // A warning expression is created only for a non-empty message. Otherwise
                // ShowRowLimitWarningDialog uses the default resource text.
                if (rowLimitGroup.WarningMessage != null && !string.IsNullOrEmpty(rowLimitGroup.WarningMessage.Value))
                {
                    m_rowLimitWarningExpr = new RTLabelExpression(m_diSheet, this, rowLimitGroup.WarningMessage);
                    m_rowLimitWarningExpr.ComponentId = Id;
                    m_rowLimitWarningExpr.PropertyName = "RowLimit.WarningMessage";
                }
            }
            else
            {
                m_rowLimitEnabled = false;
            }
        }

        /// <summary>
        /// Returns a range over the non-table cells that lie between table columns on this row. It
        /// is null when the table columns are contiguous or number fewer than two.
        /// </summary>
        internal ExcelRange GetNonTableColumnRangeForRow(int sheetRow)
        {
            List<int> tableColumns = m_columns.GetWorksheetColumns();
            List<string> tableAreas = GetNonTableColumnAreasForRow(sheetRow, tableColumns);
            if (tableAreas.Count == 0)
            {
                return null;
            }
            return this.m_diSheet.Worksheet.GetRange(tableAreas);
        }

        internal List<string> GetNonTableColumnAreasForRow(int sheetRow, List<int> sheetCols)
        {
            List<string> areas = new List<string>();
            int countCols = sheetCols.Count;
            // Expects sheetCols in ascending order. The first and last entries are taken as the
            // outer bounds, and gaps are looked for between neighbouring entries.
            if (countCols < 2)
            {
                return areas;
            }
            int firstCol = sheetCols[0];
            int lastCol = sheetCols[countCols - 1];

            // Sorted, distinct columns with no gaps span exactly their count. Example: [3, 4, 5]
            // gives 5 - 3 + 1 = 3, so an empty list is returned.
            if (lastCol - firstCol + 1 == countCols)
            {
                // all columns in the sheetCols array are already together. 
                return areas;
            }

            // Each gap wider than one column adds the columns strictly between the two neighbours.
            // Example: [2, 3, 7, 9] adds columns 4 to 6 and column 8 on the given row, while the
            // adjacent pair 2 and 3 adds nothing.
            for (int i = 1; i < countCols; i++)
            {
                int lowCol = sheetCols[i - 1];
                int highCol = sheetCols[i];

                // check if there is anything in between the two columns' range
                // i.e. (5, 10) bigger than 1, so will add a range "F:I"
                if (highCol - lowCol > 1)
                {
                    ExcelRangeStringUtils.AppendRangeString(areas, sheetRow, sheetRow, lowCol + 1, highCol - 1);
                }
            }
            return areas;
        }

        /// <summary>
        /// The base version stores only the label and ignores details. The error components are
        /// refreshed immediately.
        /// </summary>
        internal virtual void SetTableErrors(string label, List<SyncErrorMessage> details)
        {
            m_tableErrorLabel = label;
            UpdateErrorComponents();
        }

        internal virtual void ClearErrors(bool clearSyncErrors)
        {
            m_tableErrorLabel = null;

            // Clear only runtime errors. Previously unparsed errors remain in binding container
            // and will be displayed as the new set of errors is set.
            if (clearSyncErrors)
            {
                // Binding container exceptions are dropped only on request. Invoke passes false,
                // so earlier sync errors survive a download.
                m_diSheet.BindingContainer.ClearExceptions();
            }

            UpdateErrorComponents();
        }

        #region Table Component Component Action Methods

        internal override RTClickableComponent GetClickableComponent(ExcelRange range)
        {
            // Hit-testing of a clicked range is delegated entirely to the column collection.
            return ColumnCollection.GetClickableComponent(range);
        }

        #endregion

        #region Table helper methods

        internal bool IsRowOffsetValid(int rowOffset)
        {
            // Valid offsets run from 0 to RowCount - 1. With only a placeholder row, RowCount is
            // 0, so no offset is valid.
            return rowOffset >= 0 && rowOffset < RowCount;
        }

        internal bool IsSheetRowInDataRows(int sheetRowIndex)
        {
            ExcelRangeArea datatableArea = GetNamedRangeArea();
            if (datatableArea == null)
            {
                return false;
            }

            // Both bounds are inclusive and come straight from the named range. The placeholder
            // row therefore counts as a data row here, even though RowCount reports 0. Example:
            // origin 4 and extent 9 accept rows 5 to 9.
            int firstDataRow = datatableArea.SheetOriginRow + TableHeaderHeight;
            int lastDataRow = datatableArea.SheetExtentRow;

            return sheetRowIndex >= firstDataRow && !(sheetRowIndex > lastDataRow);
        }

        internal int GetRowOffsetFromSheetRow(int sheetRow)
        {
            // There is no bounds check, so rows above the first data row give negative offsets.
            // Example: TableStartRow 5 and sheet row 8 give offset 3.
            int tableOffset = sheetRow - TableStartRow;
            return tableOffset;
        }

        /// <summary>
        /// Compute sheet row given row offset
        /// </summary>
        ///  <returns> sheet row </returns>
        private int GetSheetRowFromRowOffset(int rowOffset)
        {
            return TableStartRow + rowOffset;
        }

        /// <summary>
        /// Reads the entire set of values from the sheet.
        /// </summary>
        /// <param name="rowOffset"> row offset </param>
        /// <returns> object array values </returns>
        protected object[] GetRowValues(int rowOffset)
        {
            // The inverse of GetRowOffsetFromSheetRow: offset 3 with TableStartRow 5 is sheet row
            // 8.
            int sheetRow = GetSheetRowFromRowOffset(rowOffset);

            int firstCol = TableStartColumn;
            int lastCol = TableEndColumn;

            // Do it the native way
            ExcelRange range = m_diSheet.Worksheet.GetRange(sheetRow, firstCol, sheetRow, lastCol);

            // Reads every cell from the named range's first column to its last column on this row
            // in one call, including non-table cells between table columns, and returns them as a
            // one-dimensional array.
            return range.Get1dValues();
        }

        /// <summary>
        /// DeleteTableRows calls this right after clearing the placeholder row; the base does
        /// nothing.
        /// </summary>
        protected virtual void ApplyInsertRowLocking(int sheetRow)
        {
            // base-class does nothing:
            // for list-data only.
        }

        /// <summary>
        /// Locate and return the data Table range.
        /// </summary>
        internal ExcelRangeArea GetNamedRangeArea()
        {
            // Null covers three cases: no named range, a name that no longer resolves to a range,
            // and a range with several areas. RowCount and IsSheetRowInDataRows treat null as no
            // table.
            if (m_namedRange == null)
            {
                return null;
            }

            ExcelRange tableRange = m_namedRange.GetRange();
            if (tableRange == null)
            {
                return null;
            }

            if (tableRange.CountAreas != 1)
            {
                Logger.CommonLogger.LogVerbose("ignoring: named range does not contain single area: {0}", Id);
                return null;
            }
            return tableRange.Areas[0];
        }

        /// <summary>
        /// This flag may be updated whenever validation is made on sheets for backward compatibility.
        /// It is also used during download to check whether worksheet only contains the heading
        /// row with no values to be added to Model.
        /// </summary>    
        internal bool IsPlaceholderRow
        {
            get { return m_isPlaceholderRow; }
            set { m_isPlaceholderRow = value; }
        }

         
        /// <summary>
        /// Sets IsPlaceholderRow if the current table has only one row with the row
        /// cache cell being empty
        /// </summary>
        protected void InitializeIsPlaceholderRow()
        {
            IsPlaceholderRow = false;
            ExcelRangeArea tableNamedRangeArea = GetNamedRangeArea();
            // Requires the named range to exist. Only a range of header plus exactly one row can
            // be a placeholder, and that row's cell in the row cache column decides: null or empty
            // text sets the flag. Any other row count leaves the flag false, because it was reset
            // first.
            if (tableNamedRangeArea.CountRows == TableHeaderHeight + 1)
            {                               
                // Check the hidden row cache column: 
                ExcelRange rowCacheCell = GetRowCacheCell(tableNamedRangeArea.SheetOriginRow + TableHeaderHeight);                
                object rowCacheColumnValue = rowCacheCell.Value2;                
                if (rowCacheColumnValue == null || string.IsNullOrEmpty(rowCacheColumnValue.ToString()))
                {
                    IsPlaceholderRow = true;
                }
            }
        }

        #endregion

        #region Syncing Model

        /// <summary>
        /// Overrides default RTRow logic.
        /// .Download and .Submit methods are called from the Sheet-Context menu,
        /// therefore we need to preceed model-side action with sync.
        /// </summary>
        /// <param name="action"> the action to check for </param>
        internal override bool NeedSyncBeforeAction(RTComponentAction action)
        {
            // A Download skips the extra sync when an RTADFmAction directly precedes it in the
            // same action set. Other methods follow the base rule.
            if (action.ComponentAction.Method == "Download")
            {
                return CheckPreviousActions(action);
            }
            else
            {
                return base.NeedSyncBeforeAction(action);
            }
        }

        /// <summary>
        /// This method checks whether the preceeding action is a ADFm action or not.
        /// </summary>    
        protected bool CheckPreviousActions(RTComponentAction targetAction)
        {
            // Scans the action set in order and remembers, by reference, the action just before
            // the target. Example: [RTADFmAction, Download] returns false, while [Download] alone
            // or [another action, Download] returns true.
            IList<RTAction> actions = targetAction.ActionSet.Actions;
            RTAction previousAction = null;

            foreach (RTAction action in actions)
            {
                if (object.ReferenceEquals(action, targetAction))
                {
                    if (previousAction == null)
                    {
                        Logger.CommonLogger.LogVerbose("No other actions found before: {0}, returning NeedSync=true", targetAction);
                        return true;
                    }

                    if (previousAction is RTADFmAction)
                    {
                        Logger.CommonLogger.LogVerbose("ADFmAction found before: {0}, returning NeedSync=false", targetAction);
                        return false;
                    }
                    else
                    {
                        Logger.CommonLogger.LogVerbose("Found non-ADFmAction found before: {0}, returning NeedSync=true", targetAction);
                        return true;
                    }
                }
                else
                {
                    previousAction = action;
                }
            }

            // When the target is not found in its own action set, the method returns false, so no
            // sync is requested.
            Logger.CommonLogger.LogVerbose("Unexpected condition: did not find action: {0}", targetAction);
            return false;
        }
        #endregion

        #region name manager methods

        /// <summary>
        /// Sets Table's named range to a ExcelRange area.
        /// Creates or updates.
        /// </summary>
        /// <param name="range"></param>
        internal void SetTableRange(ExcelRange range)
        {
            // Creates the named range or updates an existing one under this table's Id, and caches
            // the returned reference that GetNamedRangeArea reads.
            m_namedRange = range.CreateOrUpdateNamedRange(Id, true);
        }

        /// <summary>
        /// Given a list of column indexes creates and returns an area
        /// consisting of columns in the list and rows from the table area of
        /// this table.
        /// </summary>
        /// <param name="sheetColumns">a list of sheet column indexes</param>
        /// <param name="includeHeader">bool values indicating whether to include the table header or not</param>
        /// <returns>an area including the column specified</returns>
        internal ExcelRange CreateColumnsRange(IList<int> sheetColumns, bool includeHeader)
        {
            // information about area this table occupies
            ExcelRangeArea tableArea = GetNamedRangeArea();
            // Requires an existing named range. The row span runs from the header, or from the
            // first data row when includeHeader is false, down to the range's last row.
            int tableFirstCol = tableArea.SheetOriginColumn;
            int tableLastCol = tableArea.SheetExtentColumn;
            int tableFirstRow = tableArea.SheetOriginRow;

            if (!includeHeader)
            {
                tableFirstRow += this.TableHeaderHeight;
            }

            int tableLastRow = tableArea.SheetExtentRow;

            ExcelRangeTracker tracker = new ExcelRangeTracker(ExcelRangeTracker.RangeType.ByColumn);

            //create a range for each column in the list
            foreach (int sheetColumn in sheetColumns)
            {
                // Any column outside the table's column span aborts the whole call with
                // UnexpectedTableFailureException instead of returning a partial range.
                if (sheetColumn < tableFirstCol || sheetColumn > tableLastCol)
                {
                    string message = string.Format("detected sheet column out of bounds: {0}", sheetColumn);
                    throw new RTErrors.UnexpectedTableFailureException(new Exception(message), Id);
                }                
                // Each column adds a strip with the same row span under one tracker key, and the
                // tracker returns them together as a single range.
                tracker.AppendRange("ColumnRangeTracker", sheetColumn, tableFirstRow, tableLastRow);
            }

            ExcelRange resultRange = tracker.GetRange("ColumnRangeTracker", this.DIWorksheet.Worksheet);
            return resultRange;
        }
        #endregion


        #region IEventListener Implementation
        /// <summary>
        /// Hooks events of a table.
        /// </summary>        
        public virtual void HookEvents()
        {
            // The base always throws NotSupportedException, so hooking works only in subclasses
            // that override it. UnhookEvents, by contrast, has a working base version.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Unhooks events of a table.
        /// </summary>
        public virtual void UnhookEvents()
        {            
            this.m_columns.UnhookEvents();
        }

        #endregion
        #endregion

        #region private members

        /// <summary>
        /// The modes returned by GetRowModeForSheetRow. CreateRowRange passes the mode to each
        /// column to choose that column's cell component for the row.
        /// </summary>
        public enum RowMode
        {
            UpdateOnly = 0,
            InsertOnly = 1,
            All = 2,
            Unknown = 3,
        }

        /// <summary>
        /// Gets the row cache data for a given row offset.
        /// </summary>
        /// <param name="rowOffset"> 0-based row offset </param>
        /// <returns> row cache data </returns>
        internal abstract string GetRowCacheDataForDownload(int rowOffset);

        /// <summary>
        /// Sets row offset for entire table
        /// </summary>
        internal abstract void SetModelRowOffset(int rowOffset, bool callSyncModel);

        /// <summary>
        /// If row offset is different from current row, set current row.
        /// </summary>
        /// <returns> true - is row updated, false - there is nothing to do </returns>
        internal abstract bool SetRowOffsetUpdateModel(int rowOffset, bool callSyncModel);        

        /// <summary>
        /// Gets the row mode of a given sheet row.
        /// </summary>
        internal abstract RTTableComponent.RowMode GetRowModeForSheetRow(int sheetRowIndex);
               
        public abstract bool ReadOnly { get; }

        /// <summary>
        /// Gets/sets a limit on how many rows may be displayed.
        /// We can't implement this exactly, but we can come close
        /// by instituting a limit based on how large the table command was.
        /// </summary>
        abstract internal int RowLimit { get; set; }

        /// <summary>
        /// This flag is used to both suppress #Exceptions when the number
        /// of returned rows hits the RowLimit and also to set the
        /// VsrNumRows.MaxRows property based on the set value.
        /// </summary>
        abstract protected bool ReturnRowsWhenLimitExceeded { get; set; }

        /// <summary>
        /// Computes the maximum table rows that could be displayed.
        /// </summary>
        /// <returns></returns>
        protected int MaxSheetTableRows
        {
            get
            {
                // worksheet rows available below the table start row
                int limit = ExcelWorksheet.MaxExcelWorksheetRows - TableStartRow;

                // exclude user altered rows
                int lastRow = m_diSheet.Worksheet.GetUsedRange().SheetExtentRow;                
                // Available rows are the row constant above minus TableStartRow, minus any used
                // rows beyond the table's last row. Example: TableStartRow 5, used extent row 120
                // and TableEndRow 100 remove 5 and then 20 rows. When the table ends at the last
                // used row, nothing more is removed.
                limit -= (lastRow - TableEndRow);

                return limit;
            }
        }

        /// <summary>
        /// Gets the table's range binding.
        /// </summary>        
        /// <returns> ADFm table range binding</returns>
        internal abstract oracle.adf.client.windows.datamanager.CtrlRangeBinding TableBinding { get; }

        /// <summary>
        /// Writes table row cache data for new rows.
        /// </summary>
        internal abstract void WriteInsertRowCacheData(ExcelRange range);

        internal RTColumnCollection ColumnCollection
        {
            get { return m_columns; }
        }

        internal string TableErrorLabel
        {
            get
            {
                // Null is reported as an empty string, so this getter never returns null.
                if (m_tableErrorLabel == null)
                {
                    return string.Empty;
                }

                return m_tableErrorLabel;
            }
        }

        internal abstract int CountModelTableRows { get; }

        #region member variables

        /// <summary>
        /// Limits how many rows may go to or come from the server
        /// </summary>
        private RTIntegerExpression m_rowLimitExpr = null;
        /// <summary>
        /// Optional. While it is null, the row limit dialog uses the default resource text.
        /// </summary>
        private RTLabelExpression m_rowLimitWarningExpr;

        /// <summary>
        /// A flag to say whether row limits are enabled or not
        /// </summary>
        private bool m_rowLimitEnabled;

        /// <summary>
        /// A Table should be associated with a range. This is the named range 
        /// that this table is associated with.
        /// </summary>
        private ExcelNamedRange m_namedRange;

        /// <summary>
        /// A single-row table is placeholder row if the hidden column is empty or null   
        /// </summary>
        private bool m_isPlaceholderRow;

        /// <summary>
        /// Set by SetTableErrors, cleared by ClearErrors and read through TableErrorLabel.
        /// </summary>
        private string m_tableErrorLabel;

        private TableChangeTrackingHelper m_changeTrackingHelper;
        
        /// <summary>
        /// A collection of RTColumn components
        /// </summary>
        protected RTColumnCollection m_columns;

        /// <summary>
        /// Set by Invoke, then used for dialogs and progress during the download that Invoke
        /// starts.
        /// </summary>
        protected RTComponentAction m_currentRtAction;

        /// <summary>
        /// Built lazily by InitializeErrorComponents on the first error update, then reused.
        /// </summary>
        protected List<RTWorksheetComponent> m_errorComponents;

        #endregion
        #endregion
    }
    #endregion
}
