/*
 * Uploads the grid's flagged or changed sheet rows into the model one row at a time and records a
 * status and message for each row. Upload checks for dynamic columns that can no longer be found
 * and may ask for upload options. It then runs the inherited row loop with list lookup
 * optimization switched on, and it downloads afterwards only on full success. InitProperties
 * builds the insert and update column sets and one reader over their sheet columns.
 * LookupBatchRows orders each batch; ProcessRow, SetMultiSyncRowStatus and PostProcessRow push and
 * judge each row; EndBatch writes the queued sheet changes. Range trackers and the set of dirty
 * row caches live only for the length of one batch.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime;
using oracle.adf.client.windows.excel.runtime.cache;

namespace oracle.adf.client.windows.excel.runtime.uicomponent.table
{
    /// <summary>
    /// Specializes the table operation helper for uploads: the base constructor receives
    /// Operation.Upload and true.
    /// </summary>
    internal sealed class DEGUploadHelper : TableOperationHelper 
    {
        /// <summary>
        /// One key is shared by both range trackers, so every row appended during a batch merges
        /// into a single range per tracker, and EndBatch reads that range back with the same key.
        /// </summary>
        private const string UploadRangeTracker = "Upload";
        
        private RTColumnCollection m_columns;
        /// <summary>
        /// May be null; ProcessRow checks for this before asking for cached attribute data.
        /// </summary>
        private DEGAttributeDataCache m_degAttrCache;

        /// <summary>
        /// Null when the matching row mode is disabled or has no editable columns; entries are in
        /// the column collection's order, not sheet order.
        /// </summary>
        private ColumnOptimization[] m_insertColumns;
        private ColumnOptimization[] m_updateColumns;
        /// <summary>
        /// Parallel to the column arrays: offsets[i] is the position of columns[i]'s sheet column
        /// in m_changedDataReader.
        /// </summary>
        private int[] m_insertColumnOffsets;
        private int[] m_updateColumnOffsets;
        /// <summary>
        /// Indexes into the column arrays of columns whose read-only state depends on the row; null
        /// when there are none.
        /// </summary>
        private int[] m_rowSpecificInsertColumns;
        private int[] m_rowSpecificUpdateColumns;
        /// <summary>
        /// Reads the union of all distinct bound sheet columns; stays null when neither column set
        /// exists.
        /// </summary>
        private ExcelRangeReader m_changedDataReader;
        /// <summary>
        /// Exist only inside EndBatch; PostProcessRow appends rows to them.
        /// </summary>
        private ExcelRangeTracker m_rtChanged;
        private ExcelRangeTracker m_rtRowCache;
        /// <summary>
        /// Used as a set of sheet rows whose row cache string must be rewritten; the values are
        /// always null. Created lazily and discarded at the end of each batch.
        /// </summary>
        private Dictionary<int, object> m_rowCacheUpdates;

        public DEGUploadHelper( RTDataEntryGrid deg, RTComponentAction rtAction )
            : base( deg, rtAction, RTDataEntryGrid.Operation.Upload, true ) 
        {
            m_columns = deg.ColumnCollection;
            m_degAttrCache = deg.AttributeDataCache;
        }

        /// <summary>
        /// Entry for when Upload is called from Data Entry Grid component (not part of table action).
        /// </summary>
        public RTAction.ActionResult Upload( 
            bool haveOptions, bool abortOnFail, bool downloadAfterUpload )
        {
            RTAction.ActionResult result = RTAction.ActionResult.Succeeded;

            if ( m_columns.HaveAnyDynamicColumnsChanged )
            {
                List<string> attrIDs = m_columns.FindMissingDynamicAttributeIDs();

                // The user is asked only when some changed dynamic attribute IDs cannot be found.
                // The default button is No, so pressing Enter cancels.
                if ( attrIDs.Count > 0 )
                {
                    Action.ActionSet.PreDialog();

                    string prompt = RTWorkbookContext.OverrideResources.GetString( "COMPONENTS_TABLE_DYN_COLS_NOT_AVAIL_PROMPT" );
                    string title = RTWorkbookContext.OverrideResources.GetString( "COMPONENTS_TABLE_DYN_COLS_NOT_AVAIL_TITLE" );

                    DialogResult confirmResult 
                        = MsgUtils.Message( prompt, title, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2 );

                    // Any answer but Yes aborts before any row is read. PostDialog still receives
                    // the Aborted result so the action set sees the dialog end.
                    if ( confirmResult != DialogResult.Yes )
                    {
                        Logger.CommonLogger.LogVerbose( "{0} (user canceled)", prompt );
                        result = RTAction.ActionResult.Aborted;
                        Action.ActionSet.PostDialog( result );
                        return result;
                    }

                    Action.ActionSet.PostDialog( result );

                    // After a Yes, the missing attributes are unbound so the upload goes on
                    // without them.
                    m_columns.UnbindMissingDynamicAttributes( attrIDs );
                }
            }

            int cRows = m_deg.CountChangedRows;
            
            // With zero changed rows there is no options dialog and no Run, and the result stays
            // Succeeded, so a requested download still happens.
            if ( cRows > 0 )
            {
                // The options dialog may overwrite abortOnFail and downloadAfterUpload through the
                // ref parameters.
                if ( !ShowUploadOptions( haveOptions, ref abortOnFail, ref downloadAfterUpload ) )
                {
                    return RTAction.ActionResult.Aborted;
                }

                LovCache lovCache = m_diSheet.UIController.LovCache;
                // True only when optimization was off, so the finally block turns it off again
                // only if this method turned it on. An already enabled setting is left alone, even
                // when Run throws.
                bool restoreOptimization = !lovCache.OptimizeLookup;

                try
                {
                    if ( restoreOptimization )
                    {
                        lovCache.OptimizeLookup = true;
                    }

                    result = Run( m_deg.ChangedColumn, cRows, abortOnFail );
                }
                finally
                {
                    if ( restoreOptimization )
                    {
                        lovCache.OptimizeLookup = false;
                    }
                }
            }

            // Download runs only after full success; an aborted or failed result is returned
            // unchanged.
            if ( ( result == RTAction.ActionResult.Succeeded ) && downloadAfterUpload )
            {
                return m_deg.Download( Action.ActionSet );
            }
            else
            {
                return result;
            }
        }

        protected override void InitProperties()
        {
            // Row errors from an earlier run are cleared before anything is processed.
            m_deg.RowErrorsCache.ClearAllErrors();

            base.InitProperties();
            
            // Runs after base.InitProperties; it reads m_cRowsFlaggedOrChanged, m_rowCacheReader
            // and m_rangeFlaggedOrChanged.
            InitDataRangeIterator();
        }

        protected override void FreeProperties()
        {
            // The finally block resets the column fields even if the base cleanup throws.
            try
            {
                base.FreeProperties();
            }
            finally
            {
                m_changedDataReader = null;

                // Offline expression evaluation set in GetEditableColumns is switched back before
                // the arrays are dropped.
                SetOnlineExpressionEvaluation( m_insertColumns );
                this.m_insertColumns = null;
                this.m_insertColumnOffsets = null;
                this.m_rowSpecificInsertColumns = null;

                SetOnlineExpressionEvaluation( m_updateColumns );
                this.m_updateColumns = null;
                this.m_updateColumnOffsets = null;
                this.m_rowSpecificUpdateColumns = null;
            }
        }

        protected override bool ProcessRow( RowStatus rowStatus )
        {
            // Cached attribute data counts as something to upload even when the row has no
            // editable columns.
            bool hasAttributeData = m_degAttrCache != null && m_degAttrCache.HasCachedAttributeData( rowStatus.RowCache.RowRef );

            ColumnOptimization[] columns;
            int[] offsets;
            // Columns come back null for Unknown rows, or when every row-specific column is
            // read-only for this row.
            GetEditableRowColumns( rowStatus.RowMode, out columns, out offsets );

            // Nothing to transfer: an Unknown row fails as RecordNotFound (false), and any other
            // row is a no-update success (true).
            if ( ( columns == null ) && !hasAttributeData )
            {
                if ( rowStatus.RowMode == RTTableComponent.RowMode.Unknown )
                {
                    rowStatus.Status = RowStatus.OperationStatus.RecordNotFound;
                    rowStatus.Message = RowModeUnknownMessage;
                    return false;
                }

                rowStatus.Status = RowStatus.OperationStatus.NoUpdatesDetected;
                rowStatus.Message = RTWorkbookContext.OverrideResources.GetString( "UPLOAD_STATUS_NO_UPDATES" );
                return true;
            }

            // An insert row already marked Uploaded is refused unless repeated inserts are
            // enabled. Insert rows need no model row lookup, but every other mode must locate its
            // model row first.
            if ( rowStatus.RowMode == RTTableComponent.RowMode.InsertOnly )
            {
                if ( !m_deg.InsertRowsAfterUploadEnabled && rowStatus.RowCache.Uploaded )
                {
                    rowStatus.Status = RowStatus.OperationStatus.RecordAlreadyInserted;
                    rowStatus.Message = RTWorkbookContext.OverrideResources.GetString( "TABLE_UPLOAD_CANNOT_INSERT_MORE_THAN_ONCE" );
                    return false;
                }
            }
            else if ( !m_deg.SetModelRowOffset( false, rowStatus.RowCache ) )
            {
                rowStatus.Status = RowStatus.OperationStatus.RecordNotFound;
                rowStatus.Message = GetRecordNotFoundMessage( rowStatus );
                return false;
            }

            // Offset relative to the first data row: for example, sheet row 12 with
            // m_sheetRowStart 10 gives 2.
            m_deg.SetRowOffset( ( rowStatus.SheetRow - m_sheetRowStart ) );

            // Set before any cell is read, so column lookups for this row use the row's mode.
            m_deg.ColumnCollection.RowMode = rowStatus.RowMode;

            RTADFmAction before = null;
            RTADFmAction after;

            // Insert rows use a before and an after action; other rows use only the update action,
            // so before stays null.
            if ( rowStatus.RowMode == RTTableComponent.RowMode.InsertOnly )
            {
                before = m_deg.RowInsertBeforeAction;
                after = m_deg.RowInsertAfterAction;
            }
            else
            {
                after = m_deg.RowUpdateAction;
            }

            if ( before != null )
            {
                // The before action fires before any cell data reaches the model.
                before.ActionBinding.Invoke( false, false );
            }

            // Sheet cells go first, then cached attribute data; either one counts as a change.
            bool hasChanges = TransferChangedRowDataToModel( columns, offsets, rowStatus.SheetRow );

            if ( hasAttributeData )
            {
                m_degAttrCache.TransferCachedAttributeRowDataToModel( rowStatus.RowCache.RowRef, false );
                hasChanges = true;
            }

            // With no change and no before action there is nothing to sync. An insert row whose
            // before action ran goes on even when it has no changed cells.
            if ( !hasChanges && ( before == null ) )
            {
                rowStatus.Status = RowStatus.OperationStatus.NoUpdatesDetected;
                rowStatus.Message = RTWorkbookContext.OverrideResources.GetString( "UPLOAD_STATUS_NO_UPDATES" );
                return true;
            }

            // The change indicator is copied from the row cache only for UpdateOnly rows that
            // changed, and only when an indicator attribute is configured.
            if ( hasChanges && ( rowStatus.RowMode == RTTableComponent.RowMode.UpdateOnly ) )
            {
                String rci = m_deg.ChangeIndicatorAttributeId;

                if ( !String.IsNullOrEmpty( rci ) )
                {
                    m_deg.SetChangeIndicatorFromRowCache( rci, rowStatus.RowCache );
                }
            }

            // Without an after action the binding container is synced directly.
            if ( after != null )
            {
                after.ActionBinding.Invoke( true, false );
            }
            else
            {
                m_diSheet.BindingContainer.SyncModel( false );
            }

            return true;
        }

        protected override bool SetMultiSyncRowStatus( RowStatus rowStatus )
        {
            // Model exceptions become a Failed status that carries the sync error details. They
            // are cleared so the next row starts without them.
            if ( m_diSheet.BindingContainer.HasExceptions )
            {
                List<SyncErrorMessage> syncErrors = m_diSheet.BindingContainer.GetSyncErrorMessages();

                m_diSheet.BindingContainer.ClearExceptions();

                rowStatus.Status = RowStatus.OperationStatus.Failed;
                rowStatus.Message = GetDefaultRowFailureMessage( rowStatus );
                rowStatus.Details = syncErrors;

                return false;
            }

            rowStatus.Status = RowStatus.OperationStatus.Succeeded;

            // Insert rows get their row cache written in EndBatch; update rows may need their key,
            // ID or change indicator refreshed from the model now.
            if ( rowStatus.RowMode == RTTableComponent.RowMode.InsertOnly )
            {
                rowStatus.Message = RTWorkbookContext.OverrideResources.GetString( "TABLE_UPLOAD_ROW_INSERT_SUCCESS" );
            }
            else
            {
                rowStatus.Message = RTWorkbookContext.OverrideResources.GetString( "TABLE_UPLOAD_ROW_UPDATE_SUCCESS" );

                UpdateRowCacheIfNeeded( rowStatus );
            }

            return true;
        }

        protected override void PostProcessRow( RowStatus rowStatus )
        {
            int sheetRow = rowStatus.SheetRow;

            // On success a stale error reference is cleared and the row's cache is marked dirty.
            // For insert rows the first branch below wins, so they receive the Uploaded marker in
            // EndBatch instead of a rewrite here.
            if ( rowStatus.Status == RowStatus.OperationStatus.Succeeded )
            {
                if ( !String.IsNullOrEmpty( rowStatus.RowCache.ErrorRowRef ) )
                {
                    rowStatus.RowCache.ErrorRowRef = null;
                    RowCacheIsDirty( rowStatus.SheetRow );
                }

                if ( rowStatus.RowMode == RTTableComponent.RowMode.InsertOnly )
                {
                    m_rtRowCache.AppendRange( UploadRangeTracker, m_deg.RowCacheSheetColumn, sheetRow, sheetRow );
                }
                else if ( ( m_rowCacheUpdates != null ) && m_rowCacheUpdates.ContainsKey( rowStatus.SheetRow ) )
                {
                    // Dirty update rows have their row cache string rewritten right away through
                    // the row cache writer.
                    m_rowCacheWriter.CurrentSheetRowIndex = rowStatus.SheetRow;
                    m_rowCacheWriter.SetColumnValue( 0, rowStatus.RowCache.GetCacheString() );
                }
            }

            // Successful and no-update rows get their change flag cleared in EndBatch. Failed rows
            // keep it, so they stay flagged or changed.
            if ( rowStatus.Status != RowStatus.OperationStatus.Failed )
            {
                m_rtChanged.AppendRange( UploadRangeTracker, m_sheetColFlaggedOrChanged, sheetRow, sheetRow );
            }

            base.PostProcessRow( rowStatus );
        }


        protected override bool EndBatch( List<RowStatus> batchRows )
        {
            try
            {
                // PostProcessRow appends to these trackers, so they are created before
                // base.EndBatch and discarded in the finally block.
                m_rtChanged = new ExcelRangeTracker( ExcelRangeTracker.RangeType.ByColumn );
                m_rtRowCache = new ExcelRangeTracker( ExcelRangeTracker.RangeType.ByColumn );

                bool result = base.EndBatch( batchRows );

                // Set new Row Cache values for uploaded Insert Rows

                ExcelRange rcRange = m_rtRowCache.GetRange( UploadRangeTracker, m_sheet );

                // Null when no insert row succeeded. Otherwise every such row receives the same
                // new cache string with only Uploaded set, in a single range assignment.
                if ( rcRange != null )
                {
                    RowCache rowCache = new RowCache();

                    rowCache.Uploaded = true;
                    rcRange.Value2 = rowCache.GetCacheString();
                }

                ExcelRange modRange = m_rtChanged.GetRange( UploadRangeTracker, m_sheet );

                // Clears the flagged-or-changed cells of all non-failed rows in one write.
                if ( modRange != null )
                {
                    modRange.Value2 = null;
                }

                return result;
            }
            finally
            {
                // Reset even when the batch throws, so no tracker or dirty set leaks into the next
                // batch.
                m_rtChanged = null;
                m_rtRowCache = null;
                m_rowCacheUpdates = null;
            }
        }

        protected override void LookupBatchRows( int batchSize, List<RowStatus> batchRows )
        {
            // Insert rows are held back and added after all other rows, so within a batch updates
            // run first: rows U1, I1, U2 are processed as U1, U2, I1.
            List<RowStatus> moreRows = new List<RowStatus>();

            for ( int i = 0; i < batchSize; i++ )
            {
                // Without a row cache range the row cache is built from null.
                String rowCacheString = ( m_rangeRowCache == null )
                                            ? null
                                            : m_rowCacheReader.GetColumnValue( 0 ) as String;

                RowStatus rowStatus = new RowStatus( m_rowCacheReader.CurrentSheetRowIndex, new RowCache( rowCacheString ) );

                if ( rowStatus.RowMode == RTTableComponent.RowMode.InsertOnly )
                {
                    // Batch actions are needed when an insert row can still be inserted, or when
                    // any row is UpdateOnly.
                    if ( !rowStatus.RowCache.Uploaded || m_deg.InsertRowsAfterUploadEnabled )
                    {
                        m_fireBatchActions = true;
                    }

                    moreRows.Add( rowStatus );
                }
                else
                {
                    if ( rowStatus.RowMode == RTTableComponent.RowMode.UpdateOnly )
                    {
                        m_fireBatchActions = true;
                    }

                    batchRows.Add( rowStatus );
                }

                // The counter carries across batches, and the reader moves only while flagged rows
                // remain, so it never steps past the last one.
                if ( ++m_cRowsFlaggedOrChangedFound < m_cRowsFlaggedOrChanged )
                {
                    m_rowCacheReader.CurrentRowIndex += 1;
                }
            }

            if ( moreRows.Count > 0 )
            {
                batchRows.AddRange( moreRows );
            }
        }

        protected override string GetDefaultRowFailureMessage( RowStatus rowStatus )
        {
            if ( rowStatus.RowMode == RTTableComponent.RowMode.InsertOnly )
            {
                return RTWorkbookContext.OverrideResources.GetString( "TABLE_UPLOAD_ROW_INSERT_FAILURE" );
            }
            else
            {
                return RTWorkbookContext.OverrideResources.GetString( "TABLE_UPLOAD_ROW_UPDATE_FAILURE" );
            }
        }
 
        protected override void PreMultiSync()
        {
            // The binding container is populated if needed, and list caches for every row mode are
            // initialized before rows are synced.
            if ( !m_diSheet.BindingContainer.IsPopulated )
            {
                m_diSheet.BindingContainer.Populate();
            }

            m_deg.InitializeListCaches(RTTableComponent.RowMode.All);
        }

        protected override string DefaultRecordNotFoundMessage 
        {
            get 
            {
                return RTWorkbookContext.OverrideResources.GetString( "TABLE_UPLOAD_RECORD_NOT_FOUND" );
            }
        }

        private bool ShowUploadOptions( bool haveOptions, ref bool abortOnFail, ref bool downloadAfterUpload )
        {
            // The dialog appears only when the caller passed no options and the client is not
            // headless; otherwise the method returns true with the ref values unchanged.
            if ( !haveOptions && !ClientInfo.Instance.Headless.Enabled )
            {
                UploadOptionsDialog dialog = new UploadOptionsDialog( true, false );

                Action.ActionSet.PreDialog();

                RTAction.ActionResult actionResult = RTAction.ActionResult.Succeeded;
            
                // Cancel returns false. The finally block disposes the dialog and reports Aborted
                // or Succeeded to PostDialog on every path.
                try
                {
                    if ( dialog.ShowDialog( ParentWindow.GetInstance ) != DialogResult.OK )
                    {
                        Logger.CommonLogger.LogVerbose( "user canceled" );
                        actionResult = RTAction.ActionResult.Aborted;
                        return false;
                    }

                    // The dialog asks whether to continue on error, so its answer is inverted.
                    abortOnFail = !dialog.ContinueOnError;
                    downloadAfterUpload = dialog.DownloadAfter;
                }
                finally
                {
                    dialog.Dispose();

                    Action.ActionSet.PostDialog( actionResult );
                }
            }

            return true;
        }

        private void InitDataRangeIterator()
        {
            // For a single row only that row's mode is prepared, and only if the mode is enabled.
            // For several rows each column set is built when the grid enables that mode.
            if ( m_cRowsFlaggedOrChanged == 1 )
            {
                String rowCacheString = ( m_rangeRowCache == null )
                                            ? null
                                            : m_rowCacheReader.GetColumnValue( 0 ) as String;

                RowStatus rowStatus = new RowStatus( m_rowCacheReader.CurrentSheetRowIndex, new RowCache( rowCacheString ) );

                if ( m_deg.RowModeEnabled( rowStatus.RowMode ) )
                {
                    if ( rowStatus.RowMode == RTTableComponent.RowMode.InsertOnly )
                    {
                        this.m_insertColumns = GetEditableColumns( RTTableComponent.RowMode.InsertOnly, out this.m_rowSpecificInsertColumns );
                    }
                    else
                    {
                        this.m_updateColumns = GetEditableColumns( RTTableComponent.RowMode.UpdateOnly, out this.m_rowSpecificUpdateColumns );
                    }
                }
            }
            else
            {
                if ( m_deg.InsertRowEnabled )
                {
                    this.m_insertColumns = GetEditableColumns( RTTableComponent.RowMode.InsertOnly, out this.m_rowSpecificInsertColumns );
                }

                if ( m_deg.UpdateRowEnabled )
                {
                    this.m_updateColumns = GetEditableColumns( RTTableComponent.RowMode.UpdateOnly, out this.m_rowSpecificUpdateColumns );
                }
            }

            // With neither set there is no reader; TransferChangedRowDataToModel then returns
            // before touching it, because columns are null.
            if ( ( m_insertColumns == null ) && ( m_updateColumns == null ) )
            {
                return;
            }

            // Keyed by sheet column, so columns are ascending and shared between the insert and
            // update sets only once.
            SortedList<int, RTColumn> sheetCols = new SortedList<int, RTColumn>();

            if ( m_insertColumns != null )
            {
                AddOrderedSheetColumns( m_insertColumns, sheetCols );
                this.m_insertColumnOffsets = new int[this.m_insertColumns.Length];
            }

            if ( m_updateColumns != null )
            {
                AddOrderedSheetColumns( m_updateColumns, sheetCols );
                this.m_updateColumnOffsets = new int[this.m_updateColumns.Length];
            }

            // convert bound columns to flagged column offsets

            int boundColCount = sheetCols.Count;

            List<ExcelRange> boundCols = new List<ExcelRange>( boundColCount );
            IEnumerator<KeyValuePair<int, RTColumn>> boundColEnum = sheetCols.GetEnumerator();

            boundColEnum.Reset();

            // Offset is the column's position in the union. Example: insert columns at sheet
            // columns 5 and 7, update at 7 and 9, give 5, 7, 9 with offsets 0, 1, 2, so insert
            // offsets are [0,1] and update offsets are [1,2].
            int offset = 0;

            while ( boundColEnum.MoveNext() )
            {
                int sheetCol = boundColEnum.Current.Key;

                // Picks this sheet column out of the flagged-or-changed range by its distance from
                // that range's first column.
                boundCols.Add( m_rangeFlaggedOrChanged.GetOffset( 0, ( sheetCol - m_sheetColFlaggedOrChanged ) ) );

                int index = FindSheetColumnInList( sheetCol, m_insertColumns );

                if ( index != -1 )
                {
                    m_insertColumnOffsets[index] = offset;
                }
                
                index = FindSheetColumnInList( sheetCol, m_updateColumns );

                if ( index != -1 )
                {
                    m_updateColumnOffsets[index] = offset;
                }
                
                offset++;
            }

            // TransferChangedRowDataToModel reads this union with the offsets computed above.
            ExcelRange dataRange = ExcelApplication.Instance.Union( boundCols );

            // set changed data reader to first row of required bound columns

            m_changedDataReader = new ExcelRangeReader( dataRange );
        }

        /// <summary>
        /// Returns true when any cell reports a change. The OR keeps going after the first change,
        /// so every cell is still transferred; cells without a component are skipped.
        /// </summary>
        private bool TransferChangedRowDataToModel( ColumnOptimization[] columns, int[] offsets, int sheetRow )
        {
            if ( columns == null )
            {
                return false;
            }

            bool hasChanges = false;

            m_changedDataReader.CurrentSheetRowIndex = sheetRow;

            for ( int i = 0; i < columns.Length; i++ )
            {
                RTCellComponent cell = columns[i].CellComponent;

                if ( cell != null )
                {
                    object cellInfo = m_changedDataReader.GetColumnValue( offsets[i] );

                    hasChanges |= cell.TransferSheetDataToModel( cellInfo, false );
                }
            }

            return hasChanges;
        }

        /// <summary>
        /// When two columns share a sheet column, only the first one seen is kept.
        /// </summary>
        private static void AddOrderedSheetColumns( ColumnOptimization[] columns, SortedList<int, RTColumn> sheetCols )
        {
            foreach ( ColumnOptimization column in columns )
            {
                int sheetColumn = column.SheetColumn;

                if ( !sheetCols.ContainsKey( sheetColumn ) )
                {
                    sheetCols.Add( sheetColumn, column.Column ); // populate bound columns collection with unique entries
                }
            }
        }

        /// <summary>
        /// Linear search; -1 for a null list or when no column matches.
        /// </summary>
        private static int FindSheetColumnInList( int sheetColumn, ColumnOptimization[] list )
        {
            if ( list == null )
            {
                return -1;
            }

            for ( int i = 0; i < list.Length; i++ )
            {
                ColumnOptimization column = list[i];

                if ( column.SheetColumn == sheetColumn )
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Undoes the offline evaluation flag set in GetEditableColumns.
        /// </summary>
        private void SetOnlineExpressionEvaluation( ColumnOptimization[] columns )
        {
            if ( columns == null )
            {
                return;
            }

            foreach ( ColumnOptimization column in columns )
            {
                column.UseOfflineExpressionEvaluation = false;
            }
        }

        /// <summary>
        /// Returns null when nothing is editable. Row-specific columns are kept and their indexes
        /// recorded, since their read-only state is decided per row. Plain read-only columns are
        /// dropped. Example: A editable, B row-specific, C read-only gives [A, B] with row-specific
        /// indexes [1].
        /// </summary>
        private ColumnOptimization[] GetEditableColumns( RTTableComponent.RowMode rowMode, out int[] rowSpecificColumns )
        {
            rowSpecificColumns = null;

            RTColumn[] columns = m_deg.ColumnCollection.GetEditableColumns( rowMode );

            if ( columns == null )
            {
                return null;
            }

            List<ColumnOptimization> editableList = new List<ColumnOptimization>();
            List<int> readOnlyRowSpecificList = new List<int>(); // indexes into editable list (with read only spec entries also)

            // Set first so ReadOnly and IsReadOnlyRowSpecific are evaluated for this mode.
            m_deg.ColumnCollection.RowMode = rowMode;

            foreach ( RTColumn column in columns )
            {
                ColumnOptimization columnOpt = new ColumnOptimization( column );

                columnOpt.UseOfflineExpressionEvaluation = true;

                if ( columnOpt.IsReadOnlyRowSpecific )
                {
                    readOnlyRowSpecificList.Add( editableList.Count );
                    editableList.Add( columnOpt );
                }
                else if ( !columnOpt.ReadOnly)
                {
                    editableList.Add( columnOpt );
                }
                else
                {
                    // Dropped columns get the flag reset here, because FreeProperties resets only
                    // the columns that are kept.
                    columnOpt.UseOfflineExpressionEvaluation = false;
                }
            }

            if ( readOnlyRowSpecificList.Count > 0 )
            {
                rowSpecificColumns = readOnlyRowSpecificList.ToArray();
            }

            return editableList.Count > 0 ? editableList.ToArray() : null;
        }

        private void GetEditableRowColumns( RTTableComponent.RowMode rowMode, out ColumnOptimization[] columns, out int[] offsets )
        {
            int[] rowSpecificColumns;

            if ( rowMode == RTTableComponent.RowMode.InsertOnly )
            {
                columns = this.m_insertColumns;
                offsets = this.m_insertColumnOffsets;
                rowSpecificColumns = this.m_rowSpecificInsertColumns;
            }
            else if ( rowMode == RTTableComponent.RowMode.Unknown )
            {
                columns = null;
                offsets = null;
                rowSpecificColumns = null;
            }
            else
            {
                columns = this.m_updateColumns;
                offsets = this.m_updateColumnOffsets;
                rowSpecificColumns = this.m_rowSpecificUpdateColumns;
            }

            // With no row-specific columns, the shared arrays are returned as is.
            if ( rowSpecificColumns == null )
            {
                return;
            }

            // Contains all the readOnlyRowSpecific columns; must determine if any are RO for this row

            List<int> roRowIndexes = new List<int>();

            // ReadOnly is evaluated per row for the given mode.
            m_deg.ColumnCollection.RowMode = rowMode;

            foreach ( int rsColumn in rowSpecificColumns )
            {
                ColumnOptimization column = columns[rsColumn];

                if ( column.ReadOnly )
                {
                    roRowIndexes.Add( rsColumn );
                }
            }

            if ( roRowIndexes.Count == 0 )
            {
                return; // no columns are ReadOnly for this row; use Insert/Update column sets as is
            }

            List<ColumnOptimization> newColumns = new List<ColumnOptimization>( columns );
            List<int> newOffsets = new List<int>( offsets );

            // Removes from the highest index down so earlier removals don't shift indexes still to
            // be removed: indexes [1,3] of five entries remove 3, then 1.
            for ( int i = roRowIndexes.Count - 1; i >= 0; i-- )
            {
                int index = roRowIndexes[i];

                newColumns.RemoveAt( index );
                newOffsets.RemoveAt( index );
            }

            // If every column was removed, null is returned and ProcessRow treats the row as
            // having no editable columns.
            columns = newColumns.Count == 0 ? null : newColumns.ToArray();
            offsets = newOffsets.Count == 0 ? null : newOffsets.ToArray();
        }

        /// <summary>
        /// Compares the cached change indicator, key and ID with the current model row and marks
        /// the cache dirty only when one of them differs. Invalid cache strings are left untouched.
        /// </summary>
        private void UpdateRowCacheIfNeeded( RowStatus rowStatus )
        {
            bool isDirty = false;

            RowCache rowCache = rowStatus.RowCache;

            if ( rowCache.IsInvalidCacheString )
            {
                return;
            }

            string value = m_deg.CurrentRowChangeIndicator;

            if ( !CommonUtils.AreNullOrEqual( rowCache.RowChangeIndicator, value ) )
            {
                rowCache.RowChangeIndicator = value;
                isDirty = true;
            }

            value = m_deg.CurrentRowKey;

            if ( !CommonUtils.AreNullOrEqual( rowCache.RowKey, value ) )
            {
                rowCache.RowKey = value;
                isDirty = true;
            }

            value = m_deg.CurrentRowId;

            if ( !CommonUtils.AreNullOrEqual( rowCache.RowId, value ) )
            {
                rowCache.RowId = value;
                isDirty = true;
            }

            if ( isDirty )
            {
                RowCacheIsDirty( rowStatus.SheetRow ); // need flag rows and update cache values at end of operation
            }
        }

        /// <summary>
        /// The dictionary acts as a set; marking the same row twice is harmless.
        /// </summary>
        private void RowCacheIsDirty( int sheetRow )
        {
            if ( m_rowCacheUpdates == null )
            {
                m_rowCacheUpdates = new Dictionary<int, object>();
            }

            m_rowCacheUpdates[sheetRow] = null;
        }
    }
}
