/*
 * Drives a worksheet table that is bound to a hierarchical model binding. Metadata becomes row
 * actions, batch actions and reserved columns, and Invoke dispatches named component methods to
 * the download, upload, delete, flag, mark and row-sync routines. Each data row keeps a cache
 * string in the row-key column, and ReadRowCacheData and WriteRowCacheData use it to carry row
 * mode, row key, row id, change indicator and error reference between sheet and model. The
 * constructor must run before Bind, which binds actions and expressions and expands dynamic
 * columns before the base reads the definition. Terminate removes a row-key column this component
 * added and unhooks the double-click handler, while row and table errors live in a
 * TableErrorDetailsCache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.uimetadata;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.cache;
using oracle.adf.client.windows.excel.runtime.expression;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.excel.runtime.uicomponent.table;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
    /// <summary>
    /// Implements IComponentCache through WriteCacheData and ReadCacheData, which persist dynamic
    /// column visibility, and the event listener interface through HookEvents and UnhookEvents.
    /// </summary>
    internal sealed class RTDataEntryGrid : RTTableComponent, IComponentCache, oracle.adf.client.windows.common_internal.IEventListener
    {
        /// <summary>
        /// Written into changed-column cells by a double-click, by MarkAllRowsChanged and by
        /// RowDownSync; CountChangedRows counts any non-empty cell in that column, not only this
        /// marker.
        /// </summary>
        internal const String RowChangedIndicator = "▲"; // &#9650; - Black up-pointing triangle
        /// <summary>
        /// Written into flagged-column cells by a double-click or FlagAllRows; CountFlaggedRows
        /// likewise counts any non-empty cell.
        /// </summary>
        internal const String RowFlaggedIndicator = "●"; // &#9679; - Black circle

        #region Constructor

        /// <summary>
        /// FixReservedColumns runs inside the base-constructor call, so the base receives cloned
        /// reserved columns rather than the shared metadata objects. Each row action is created
        /// only when its enable flag is set and its action id is non-empty; the batch and failure
        /// actions depend only on a non-empty id.
        /// </summary>
        public RTDataEntryGrid(DIWorksheet diSheet, RTComponentCollection parent, TableMetadataSheetRow mdTable)
            : base(diSheet, parent, mdTable, FixReservedColumns(mdTable, mdTable.Columns))
        {
            if (TableMetadata.RowActions.UpdateRowEnabled
                && TableMetadata.RowActions.UpdateRowActionID != null
                && !String.IsNullOrEmpty(TableMetadata.RowActions.UpdateRowActionID.ID))
            {
                m_mergeAction = new RTADFmAction(m_diSheet, TableMetadata.RowActions.UpdateRowActionID);
            }
            if (TableMetadata.RowActions.InsertRowEnabled
                && TableMetadata.RowActions.InsertBeforeRowActionID != null
                && !String.IsNullOrEmpty(TableMetadata.RowActions.InsertBeforeRowActionID.ID))
            {
                m_insertBeforeAction = new RTADFmAction(m_diSheet, TableMetadata.RowActions.InsertBeforeRowActionID);
            }
            if (TableMetadata.RowActions.InsertRowEnabled
                && TableMetadata.RowActions.InsertAfterRowActionID != null
                && !String.IsNullOrEmpty(TableMetadata.RowActions.InsertAfterRowActionID.ID))
            {
                m_insertAfterAction = new RTADFmAction(m_diSheet, TableMetadata.RowActions.InsertAfterRowActionID);
            }
            if (TableMetadata.RowActions.DeleteRowEnabled
                && TableMetadata.RowActions.DeleteRowActionID != null
                && !String.IsNullOrEmpty(TableMetadata.RowActions.DeleteRowActionID.ID))
            {
                m_deleteAction = new RTADFmAction(m_diSheet, TableMetadata.RowActions.DeleteRowActionID);
            }
            if (TableMetadata.BatchOptions.StartBatchActionID != null
                && !String.IsNullOrEmpty(TableMetadata.BatchOptions.StartBatchActionID.ID))
            {
                m_startBatchAction = new RTADFmAction(m_diSheet, TableMetadata.BatchOptions.StartBatchActionID);
            }
            if (TableMetadata.BatchOptions.CommitBatchActionID != null
                && !String.IsNullOrEmpty(TableMetadata.BatchOptions.CommitBatchActionID.ID))
            {
                m_commitBatchAction = new RTADFmAction(m_diSheet, TableMetadata.BatchOptions.CommitBatchActionID);
            }
            // A limit applies only when LimitBatchSize is on and BatchSize is at least 1:
            // LimitBatchSize with BatchSize 50 gives 50, while LimitBatchSize with BatchSize 0, or
            // LimitBatchSize off, gives -1.
            if (TableMetadata.BatchOptions.LimitBatchSize && TableMetadata.BatchOptions.BatchSize >= 1)
            {
                m_batchSize = TableMetadata.BatchOptions.BatchSize;
            }
            else
            {
                m_batchSize = -1; // unlimited batches
            }
            if (TableMetadata.RowActions.FailureActionID != null
                && !String.IsNullOrEmpty(TableMetadata.RowActions.FailureActionID.ID))
            {
                m_failureAction = new RTADFmAction(m_diSheet, TableMetadata.RowActions.FailureActionID);
            }

            // check for the ADF-specific optional properties
            Table table = MetadataSheetRow.Table;
            // expChangeInd is reused for the unique attribute below. Each expression is built only
            // when its metadata value is non-empty, so both expression fields may stay null.
            CachedTreeAttribute[] dynamicAttributes = table.RowData.CachedAttributes;
            TreeNodeAttributeExpression expChangeInd = table.RowData.ChangeIndicatorAttribute;
            if (expChangeInd != null && !String.IsNullOrEmpty(expChangeInd.Value))
            {
                m_treeChangeIndicatorExpr = new RTStringExpression(m_diSheet, this, expChangeInd);
            }
            expChangeInd = table.UniqueAttribute;
            if (expChangeInd != null && !String.IsNullOrEmpty(expChangeInd.Value))
            {
                m_treeUniqueAttributeExpr = new RTStringExpression(m_diSheet, this, expChangeInd);
            }
            // m_attrCache stays null when no cached attributes are defined, and RowUpSync,
            // RowDownSync and ClearCachedRowAttributes branch on that null.
            if (dynamicAttributes != null)
            {
                m_attrCache = new DEGAttributeDataCache(this, dynamicAttributes);
            }

            // handle the reserved columns
            LookupReservedColumns();
            // LookupReservedColumns has to run first; a row-key column is added to the sheet only
            // when the metadata had none, and that sets m_deleteRowKeyColumn so Terminate removes
            // it again.
            if (m_rowKeyColumn == null)
            {
                CreateInsertRowKeyColumn();
            }

            InitializeIsPlaceholderRow();

            // The double-click handler is hooked only if the changed or the flagged column exists
            // with visibility other than Never. For example, a changed column set to Never and no
            // flag column leaves double-clicks unhandled.
            if (!(m_changedColumn == null || m_changedColumn.Visibility.Equals(RTColumn.VisibilityType.Never))
                || !(m_flaggedColumn == null || m_flaggedColumn.Visibility.Equals(RTColumn.VisibilityType.Never)))
            {
                HookEvents();
            }

            // Terminate nulls this cache, which is why RowErrorsCache is null-checked in ClearData
            // and ClearErrors.
            m_rowErrorCache = new TableErrorDetailsCache(this);
        }

        #endregion

        #region Base class overrides

        /// <summary>
        /// The binding is looked up by the table's tree id, and the as cast leaves it null when the
        /// match is not a hierarchical binding. Expressions, actions and the attribute cache are
        /// bound first. Dynamic columns are then expanded into static ones before base.Bind, so the
        /// base reads the expanded column set.
        /// </summary>
        public override void Bind()
        {
            Table table = MetadataSheetRow.Table;
            m_tableBinding = UIComponentUtils.FindControlBinding(m_diSheet.BindingContainer, table.TreeID, typeof(CtrlHierBinding)) as CtrlHierBinding;
            if (m_treeUniqueAttributeExpr != null)
            {
                m_treeUniqueAttributeExpr.Bind();
            }
            if (m_treeChangeIndicatorExpr != null)
            {
                m_treeChangeIndicatorExpr.Bind();
            }
            // bind table actions if any exist
            if (m_mergeAction != null)
            {
                m_mergeAction.Bind();
            }
            if (m_insertBeforeAction != null)
            {
                m_insertBeforeAction.Bind();
            }
            if (m_insertAfterAction != null)
            {
                m_insertAfterAction.Bind();
            }
            if (m_deleteAction != null)
            {
                m_deleteAction.Bind();
            }
            if (m_startBatchAction != null)
            {
                m_startBatchAction.Bind();
            }
            if (m_commitBatchAction != null)
            {
                m_commitBatchAction.Bind();
            }
            if (m_failureAction != null)
            {
                m_failureAction.Bind();
            }
            if (m_attrCache != null)
            {
                m_attrCache.Bind();
            }
            m_columns.ExpandDynamicColumns(); // convert to static columns
            base.Bind(); // read definition
        }

        /// <summary>
        /// The base clears the definition first. The row-key column is removed from the sheet only
        /// while the worksheet still exists. The caches are nulled after Terminate, so a second
        /// call skips them.
        /// </summary>
        public override void Terminate()
        {
            base.Terminate(); // clear definition
            if (!m_diSheet.IsDeleted)
            {
                DeleteRowKeyColumn();
            }
            UnhookEvents();
            if (m_attrCache != null)
            {
                m_attrCache.Terminate();
                m_attrCache = null;
            }
            if (m_rowErrorCache != null)
            {
                m_rowErrorCache.Terminate();
                m_rowErrorCache = null;
            }
        }

        /// <summary>
        /// m_currentRtAction is held for the whole call so that CheckOverwriteAction can run its
        /// prompt through the action set's PreDialog and PostDialog. Method names are compared
        /// exactly, case included, and any unmatched name goes to the base. Buttons are refreshed
        /// after every handled method.
        /// </summary>
        public override RTAction.ActionResult Invoke(RTComponentAction rtAction)
        {
            m_currentRtAction = rtAction; // allow for dialog sequencing
            RTAction.ActionResult result = RTAction.ActionResult.Failed;
            string method = rtAction.ComponentAction.Method;
            if (method.Equals("Upload"))
            {
                // A read-only table reports a successful upload without touching the model.
                if (ReadOnly)
                {
                    result = RTAction.ActionResult.Succeeded;
                }
                else
                {
                    // When the dialog values are missing or do not parse, the defaults abortOnFail
                    // true and downloadAfterUpload false are passed on with haveOptions false.
                    bool abortOnFail, downloadAfterUpload;
                    bool haveOptions = GetActionOptions(rtAction, out abortOnFail, out downloadAfterUpload);
                    result = Upload(rtAction, haveOptions, abortOnFail, downloadAfterUpload);
                }
            }
            else if (method.Equals("Download"))
            {
                result = Download(rtAction.ActionSet);
            }
            else if (method.Equals("DownloadForInsert"))
            {
                result = DownloadForInsert(rtAction.ActionSet);
            }
            else if (method.Equals("DownloadFlaggedRows"))
            {
                result = DownloadFlaggedRows(rtAction.ActionSet);
            }
            else if (method.Equals("DeleteFlaggedRows"))
            {
                result = DeleteFlaggedRows(rtAction);
            }
            else if (method.Equals("FlagAllRows"))
            {
                result = FlagAllRows(rtAction);
            }
            else if (method.Equals("UnflagAllRows"))
            {
                result = UnflagAllRows(rtAction);
            }
            else if (method.Equals("RowUpSync"))
            {
                result = RowUpSync(rtAction.ActionSet);
            }
            else if (method.Equals("RowDownSync"))
            {
                result = RowDownSync(rtAction.ActionSet);
            }
            else if (method.Equals("ClearCachedRowAttributes"))
            {
                result = ClearCachedRowAttributes(rtAction.ActionSet);
            }
            else if (method.Equals("MarkAllRowsChanged"))
            {
                result = MarkAllRowsChanged(rtAction);
            }
            else if (method.Equals("MarkAllRowsUnchanged"))
            {
                result = MarkAllRowsUnchanged(rtAction);
            }
            else if (method.Equals("Initialize"))
            {
                result = ReInitialize(rtAction.ActionSet);
            }
            else if (method.Equals("DisplayRowErrors"))
            {
                result = DisplayRowErrors(rtAction);
            }
            else if (method.Equals("DisplayTableErrors"))
            {
                result = DisplayTableErrors(rtAction);
            }
            else
            {
                result = base.Invoke(rtAction);
            }
            m_currentRtAction = null;
            m_diSheet.RefreshButtons();
            return result;
        }

        /// <summary>
        /// Returns false for every call; this component moves sheet values to the model per row in
        /// RowUpSync, through the column collection.
        /// </summary>
        public override bool TransferSheetDataToModel(bool changesOnly)
        {
            return false;
        }

        /// <summary>
        /// Table and sync errors are cleared and every cached row error dropped before the base
        /// clears the cells.
        /// </summary>
        public override void ClearData()
        {
            ClearErrors(true);
            if (RowErrorsCache != null)
            {
                RowErrorsCache.ClearAllErrors();
            }
            base.ClearData();
        }

        /// <summary>
        /// Table-level actions throw when the action set's parent table is this component, while
        /// the row-level actions further down throw when it is not. Errors are cleared even for an
        /// insert-only table, where the download is skipped, logged as a warning and reported as a
        /// success.
        /// </summary>
        public override RTAction.ActionResult Download(RTActionCollection actionSet)
        {
            if (actionSet.ParentTableMatches(this))
            {
                throw new RTErrors.RowLevelActionException("Download");
            }
            this.ClearErrors(true);
            if (Mode == TableMode.InsertOnly)
            {
                Logger.CommonLogger.LogWarning(RTErrors.WarningInsertOnlyDownloadIgnored.GetMessage(Id));
                return RTAction.ActionResult.Succeeded;
            }
            return DownloadTableData(DownloadType.Download);
        }

        /// <summary>
        /// Unlike Download, this skips when inserts are disabled rather than when the table is
        /// insert-only.
        /// </summary>
        private RTAction.ActionResult DownloadForInsert(RTActionCollection actionSet)
        {
            if (actionSet.ParentTableMatches(this))
            {
                throw new RTErrors.RowLevelActionException("DownloadForInsert");
            }
            this.ClearErrors(true);
            if (!this.InsertRowEnabled)
            {
                Logger.CommonLogger.LogWarning("DownloadForInsert action ignored (InsertRowEnabled is false): " + Id);
                return RTAction.ActionResult.Succeeded;
            }
            return DownloadTableData(DownloadType.DownloadForInsert);
        }

        /// <summary>
        /// Same skip rule as Download; a structure change during this download throws later in
        /// ReInitializeTableColumnsForAction.
        /// </summary>
        private RTAction.ActionResult DownloadFlaggedRows(RTActionCollection actionSet)
        {
            if (actionSet.ParentTableMatches(this))
            {
                throw new RTErrors.RowLevelActionException("DownloadFlaggedRows");
            }
            this.ClearErrors(true);
            if (this.Mode == TableMode.InsertOnly)
            {
                Logger.CommonLogger.LogWarning("DownloadFlaggedRows action ignored for insert-only table: " + Id);
                return RTAction.ActionResult.Succeeded;
            }
            return DownloadTableData(DownloadType.DownloadFlaggedRows);
        }

        /// <summary>
        /// TableDeleteHelper receives this component and the action, and its result is returned
        /// unchanged.
        /// </summary>
        private RTAction.ActionResult DeleteFlaggedRows(RTComponentAction rtAction)
        {
            if (rtAction.ActionSet.ParentTableMatches(this))
            {
                throw new RTErrors.RowLevelActionException("DeleteFlaggedRows");
            }
            TableDeleteHelper deleteHelper = new TableDeleteHelper(this, rtAction);
            return deleteHelper.DeleteFlaggedRows();
        }

        /// <summary>
        /// The four flag and mark actions share FlagAllRows and ignore its bool result, so they
        /// succeed even when the column is hidden or the table has no rows.
        /// </summary>
        private RTAction.ActionResult FlagAllRows(RTComponentAction rtAction)
        {
            FlagAllRows(m_flaggedColumn, true, RowFlaggedIndicator, rtAction);
            return RTAction.ActionResult.Succeeded;
        }

        private RTAction.ActionResult UnflagAllRows(RTComponentAction rtAction)
        {
            FlagAllRows(m_flaggedColumn, false, null, rtAction);
            return RTAction.ActionResult.Succeeded;
        }

        private RTAction.ActionResult MarkAllRowsChanged(RTComponentAction rtAction)
        {
            FlagAllRows(m_changedColumn, true, RowChangedIndicator, rtAction);
            return RTAction.ActionResult.Succeeded;
        }

        private RTAction.ActionResult MarkAllRowsUnchanged(RTComponentAction rtAction)
        {
            FlagAllRows(m_changedColumn, false, null, rtAction);
            return RTAction.ActionResult.Succeeded;
        }

        /// <summary>
        /// Passes the parsed dialog options unchanged to DEGUploadHelper, which runs the upload and
        /// returns the result.
        /// </summary>
        private RTAction.ActionResult Upload(RTComponentAction rtAction, bool haveOptions, bool abortOnFail,
                                             bool downloadAfterUpload)
        {
            if (rtAction.ActionSet.ParentTableMatches(this))
            {
                throw new RTErrors.RowLevelActionException("Upload");
            }
            DEGUploadHelper uploadHelper = new DEGUploadHelper(this, rtAction);
            return uploadHelper.Upload(haveOptions, abortOnFail, downloadAfterUpload);
        }

        #endregion

        #region RTComponent base class overrides

        // type/id/visibility overrides

        public override String Id
        {
            get
            {
                return TableMetadata.ComponentID;
            }
        }

        public override SheetComponentType Type
        {
            get
            {
                return SheetComponentType.Table;
            }
        }

        /// <summary>
        /// Follows Mode, so a table with neither inserts nor updates enabled is read-only even when
        /// delete is enabled.
        /// </summary>
        public override bool ReadOnly
        {
            get
            {
                return Mode == TableMode.ReadOnly;
            }
        }

        // table overrides
        internal bool SetModelRowOffset(bool callSyncModel, RowCache rowCache)
        {
            // Moves the model's current row to the row named by the cache. A row key is used when
            // present; otherwise the row id is matched against the unique attribute. An invalid
            // cache, a missing binding, or a cache with neither key nor id gives false. True means
            // the row was located, and SyncModel runs only when the current row changed and the
            // caller asked for it.
            if (rowCache.IsInvalidCacheString)
            {
                return false;
            }
            bool modelRowChanged = false;
            if (!String.IsNullOrEmpty(rowCache.RowKey))
            {
                if (m_tableBinding != null)
                {
                    modelRowChanged = m_tableBinding.SetCurrentRowByRowKey(rowCache.RowKey, false);
                }
                else
                {
                    return false;
                }
            }
            else
            if (!String.IsNullOrEmpty(rowCache.RowId))
            {
                if (m_tableBinding != null)
                {
                    modelRowChanged = m_tableBinding.SetCurrentRowByAttributeValue(m_treeUniqueAttributeExpr.TableAttributeId, rowCache.RowId, false);
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
            if (modelRowChanged)
            {
                if (callSyncModel)
                {
                    m_diSheet.BindingContainer.SyncModel(/* force = */ false);
                }
            }
            return true;
        }

        /// <summary>
        /// The cache string comes from the model's current row, so the caller must move the model
        /// to the wanted row before calling.
        /// </summary>
        internal override String GetRowCacheDataForDownload(int rowOffset)
        {
            RowCache rowCache = GetRowCacheForCurrentModelRow();
            return rowCache.GetCacheString();
        }

        /// <summary>
        /// Dereferences m_tableBinding directly, so Bind must have found the binding. Sync runs
        /// only when the current row actually moved.
        /// </summary>
        internal override void SetModelRowOffset(int rowOffset, bool callSyncModel)
        {
            bool modelRowChanged = m_tableBinding.SetCurrentRow(rowOffset, false);
            if (modelRowChanged)
            {
                if (callSyncModel)
                {
                    m_diSheet.BindingContainer.SyncModel(/* force = */ false);
                }
            }
        }

        // Because the sheet row offset and worksheet current cell update is controlled at the worksheet selection change level,
        // this table-specific selection change processing can be driven only from the data cache cell. This call assures that
        // the associated model row is set - depending on whether it's zero (empty table) or a valid row.
        internal override bool SetRowOffsetUpdateModel(int rowOffset, bool callSyncModel)
        {
            base.RowOffset = rowOffset; // assume input value or current offset is usable - so update this component
            // The cache of the new current row sets the columns' row mode, so insert rows and
            // update rows can use different cell components. An invalid cache returns false; an
            // insert row returns true without touching the model.
            RowCache rowCache = ReadRowCacheData();
            m_columns.RowMode = rowCache.RowMode;
            if (rowCache.IsInvalidCacheString)
            {
                return false;
            }
            if (rowCache.RowMode == RowMode.InsertOnly)
            {
                return true; // offset is valid but there's nothing to update in the model for empty tables or insert row
            }
            return SetModelRowOffset(callSyncModel, rowCache);
        }

        /// <summary>
        /// Puts one value into every data cell of the column, or clears them all, with user-change
        /// tracking off so the writes are not recorded as user edits. A null, hidden or empty
        /// column gives false and writes nothing.
        /// </summary>
        private bool FlagAllRows(RTColumn rtColumn, bool flag, String value, RTComponentAction rtAction)
        {

            if (rtAction.ActionSet.ParentTableMatches(this))
            {
                throw new RTErrors.RowLevelActionException(rtAction.ComponentAction.Method);
            }
            bool trackingEnabled = false;
            // The assignment inside the condition records whether tracking was on, so the finally
            // block turns it back on only in that case, even if the range write throws.
            if (trackingEnabled = m_diSheet.TrackUserChanges)
            {
                m_diSheet.TrackUserChanges = false;
            }
            try
            {
                ExcelRange cellRange = GetColumnRange(rtColumn);
                if (cellRange == null)
                {
                    return false; // no need to update table status to reflect hidden changes
                }
                if (flag)
                {
                    // Assigning one string to the whole range puts the same marker in every data
                    // row.
                    cellRange.Value2 = value;
                }
                else
                {
                    cellRange.ClearContents();
                }
            }
            finally
            {
                if (trackingEnabled)
                {
                    m_diSheet.TrackUserChanges = true;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns a visible column's data cells, one per table row, starting one row below the
        /// parent's origin row. For example, origin row 4 with RowCount 10 gives rows 5 to 14. An
        /// origin row of 0 or a table with no rows gives null.
        /// </summary>
        private ExcelRange GetColumnRange(RTColumn column)
        {
            if (column == null || !column.IsVisible)
            {
                return null;
            }
            int sheetRow = column.Parent.SheetOriginRow;
            if (sheetRow == 0)
            {
                return null;
            }
            int sheetCol = column.SheetOriginColumn;
            int numRows = RowCount;
            if (numRows == 0)
            {
                return null;
            }
            ExcelWorksheet worksheet = m_diSheet.Worksheet;
            return TableOptimizationsHelper.GetColumnRange(worksheet, sheetCol, sheetRow + 1, numRows);
        }

        /// <summary>
        /// Decides whether a download or initialize would overwrite edits the user can see. With no
        /// visible changed column there is nothing to report. For a whole-table action any changed
        /// row counts. For flagged rows only, some row must be both changed and flagged, which is
        /// certain when every row is flagged, or every row is changed and some row is flagged.
        /// </summary>
        private bool HasPendingUserChanges(bool flaggedRowsOnly)
        {
            if (m_changedColumn == null || (!m_changedColumn.IsVisible))
            {
                return false; // user don't know whether they've changed anything
            }
            int numChanged = CountChangedRows;
            if (numChanged == 0)
            {
                return false;
            }
            if (!flaggedRowsOnly)
            {
                return true; // any user change will impact a subsequent download
            }
            if (m_flaggedColumn == null || (!m_flaggedColumn.IsVisible))
            {
                return false; // no flagged rows in which user can respond to change
            }
            int maxCount = RowCount;
            if ((numChanged == maxCount && CountFlaggedRows > 0) || CountFlaggedRows == maxCount)
            {
                return true;
            }
            // Only constant-value cells are compared, so if either column has none the result is
            // false.
            ExcelRange flaggedCol = m_flaggedColumn.GetDataCellsWithConstantValues();
            if (flaggedCol == null)
            {
                return false; // no flag column data cells with constant values means flags have to be in constant value area
            }
            ExcelRange changedCol = m_changedColumn.GetDataCellsWithConstantValues();
            if (changedCol == null)
            {
                return false; // no change column data cells with constant values means changes have to be in constant value area
            }
            // adjust change range to compensate for changed-change column difference (to maintain left table aligment)
            int flagOrigin = m_flaggedColumn.SheetOriginColumn;
            int changOrigin = m_changedColumn.SheetOriginColumn;
            // The shift is flagOrigin minus changOrigin, which moves each changed cell onto the
            // flag column of the same row. With the flag column in F and the changed column in D
            // the shift is 2, and Intersects is then true exactly when some row has both a flag
            // and a change.
            changedCol = changedCol.GetOffset(0, flagOrigin - changOrigin);
            return flaggedCol.Intersects(changedCol); // true if any flagged rows with user changes
        }

        /// <summary>
        /// Counts non-empty cells in the column's data range. Hidden or missing columns and empty
        /// tables give 0, so hidden flag or changed columns report no rows.
        /// </summary>
        private int NumRowsAffected(RTColumn column)
        {
            ExcelRange colRange = GetColumnRange(column);
            if (colRange == null)
            {
                return 0;
            }
            return colRange.CountNonEmptyCells();
        }

        #endregion

        #region Internal Members

        internal override int RowOffset
        {
            get
            {
                return base.RowOffset;
            }
            // Setting the offset also sets the columns' row mode: the empty-table value means
            // InsertOnly, CurrentRowNone means Unknown, and any other row takes the mode stored in
            // its cache cell. An unchanged value returns at once, without re-reading the cache.
            set
            {
                if (base.RowOffset == value)
                {
                    return;
                }
                base.RowOffset = value;
                if (value == CurrentRowEmptyTable)
                {
                    // this is an empty table
                    m_columns.RowMode = RowMode.InsertOnly;
                    return;
                }
                else if (value == CurrentRowNone)
                {
                    m_columns.RowMode = RowMode.Unknown;
                    return;
                }
                RowCache dataRowCache = ReadRowCacheData();
                m_columns.RowMode = dataRowCache.RowMode;
            }
        }

        internal RowCache ReadRowCacheData()
        {
            // With no current row, a RowCache built from a null string is returned instead of
            // reading a cell.
            int sheetIndex = CurrentSheetRow;
            if (sheetIndex == CurrentRowNone)
            {
                // we don't even have a valid row offset here
                return new RowCache(null);
            }
            return ReadRowCacheData(sheetIndex);
        }

        private RowCache ReadRowCacheData(int sheetRowIndex)
        {
            ExcelRange rowDataCell = GetRowCacheCell(sheetRowIndex);
            // A missing cell or empty value gives null to the RowCache constructor, and any other
            // cell value is turned into text with ToString.
            Object o = rowDataCell == null ? null : rowDataCell.Value2;
            String cacheString = o == null ? null : o.ToString();
            RowCache dataRowCache = new RowCache(cacheString);
            return dataRowCache;
        }

        #endregion

        #region Private members

        // Action parameter tracks
        private static bool GetActionOptions(RTComponentAction rtAction, out bool abortOnFail,
                                             out bool downloadAfterUpload)
        {
            // Returns true only when both dialog values are present as strings and both parse.
            // Convert.ToBoolean accepts "True" or "False" in any letter case, and any other text
            // throws, which is logged at verbose level and reported as false.
            RTActionCollection actionSet = rtAction.ActionSet;
            abortOnFail = true; // default to old behavior
            downloadAfterUpload = false; // default to old behavior
            if (actionSet == null)
            {
                return false;
            }
            Hashtable map = actionSet.DialogValuesMap;
            if (map == null)
            {
                return false;
            }
            // A missing Hashtable key gives null, and the as cast also gives null for values that
            // are not strings.
            String strAbortOnFail = map["ADFdi_AbortUploadOnFailure"] as String;
            String strDownloadAfterUpload = map["ADFdi_DownLoadAfterUpload"] as String;
            if (strAbortOnFail == null || strDownloadAfterUpload == null)
            {
                return false;
            }
            try
            {
                abortOnFail = Convert.ToBoolean(strAbortOnFail);
                downloadAfterUpload = Convert.ToBoolean(strDownloadAfterUpload);
                return true;
            }
            catch (Exception e)
            {
                Logger.CommonLogger.LogVerbose(e, "cannot convert abort/download option(s): " + strAbortOnFail + " " +
                                                  strDownloadAfterUpload);
                return false;
            }
        }

        private void HandleBeforeDoubleClick(object sender, oracle.adf.client.windows.excel.om.api.CancelRangeEventArgs e)
        {
            // Setting Cancel marks the double-click as consumed, so the default double-click
            // handling does not follow.
            if (ProcessBeforeDoubleClick(e.Target))
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Toggles the marker in a changed or flagged column cell: an empty cell gets that column's
        /// marker, and any non-empty cell is set to an empty string. The flagged-column test runs
        /// second, so if both columns share a sheet column the flag marker wins. A click outside
        /// those columns, or outside the data rows, returns false and leaves the event alone.
        /// </summary>
        private bool ProcessBeforeDoubleClick(ExcelRange target)
        {
            bool processed = false;
            bool forChange = true;
            if (m_changedColumn != null && m_changedColumn.IsVisible && m_changedColumn.SheetOriginColumn == target.SheetColumn)
            {
                forChange = true;
                processed = true;
            }
            if (m_flaggedColumn != null && m_flaggedColumn.IsVisible && m_flaggedColumn.SheetOriginColumn == target.SheetColumn)
            {
                forChange = false;
                processed = true;
            }
            if (!processed)
            {
                return false;
            }
            if (!IsSheetRowInDataRows(target.SheetRow))
            {
                return false;
            }
            object oldValue = target.Value2;
            String oldStr = oldValue == null ? null : oldValue.ToString();
            String newValue;
            if (String.IsNullOrEmpty(oldStr))
            {
                newValue = forChange ? RowChangedIndicator : RowFlaggedIndicator;
            }
            else
            {
                newValue = String.Empty;
            }

            target.Value2 = newValue;
            return true;
        }
        #endregion

        /// <summary>
        /// The as cast gives null when m_mdRow is not the metadata of a data entry table, and
        /// TableMetadata would then throw.
        /// </summary>
        oracle.adf.client.windows.excel.common.uimetadata.TableMetadata MetadataSheetRow
        {
            get
            {
                return m_mdRow as oracle.adf.client.windows.excel.common.uimetadata.TableMetadata;
            }
        }

        Table TableMetadata
        {
            get
            {
                return MetadataSheetRow.Table;
            }
        }

        #region Helpers to support inserting new columns for _ADF_status, _ADF_rowkey to downloaded sheet

        /// <summary>
        /// Inserts one column spanning the table's rows and shifts cells right. Any position from
        /// the origin column to one past the extent column is accepted; anything else throws.
        /// </summary>
        internal void InsertTableColumn(int sheetColInsert)
        {
            ExcelRangeArea tableArea = GetNamedRangeArea();
            int originCol = tableArea.SheetOriginColumn;
            int extentCol = tableArea.SheetExtentColumn;
            if (sheetColInsert < originCol || sheetColInsert > extentCol + 1)
            {
                throw new RTErrors.ComponentsTableColInsertFailException();
            }
            ExcelWorksheet worksheet = m_diSheet.Worksheet;
            int originRow = tableArea.SheetOriginRow;
            int extentRow = tableArea.SheetExtentRow;
            ExcelRange insertCol = worksheet.GetRange(originRow, sheetColInsert, extentRow, sheetColInsert);
            insertCol.Insert(ExcelInsertShiftDirection.ShiftToRight);

            // clear contents in the original column
            insertCol = insertCol.GetOffset(0, -1);
            // The range one column left of insertCol after the shift is cleared of both contents
            // and formats.
            insertCol.Clear();

            // shift and update table name range if necessary
            if (sheetColInsert > extentCol)
            {
                // An insert at the extent column plus one lies outside the named range, so the
                // range is widened to end at the new column. For example, a table over C:F with an
                // insert at G becomes C:G.
                ExcelRange tableRange = worksheet.GetRange(originRow, originCol, extentRow, sheetColInsert);
                SetTableRange(tableRange);
            }
            // Refreshes the cached row-key column position after the shift so that later
            // key-column checks compare against the new layout.
            UpdateTableSize();
        }

        /// <summary>
        /// Only columns inside the table's current span are accepted; the cells shift left and the
        /// row-key position is refreshed.
        /// </summary>
        internal void DeleteTableColumn(int sheetColumn)
        {
            ExcelRangeArea tableArea = GetNamedRangeArea();
            int originCol = tableArea.SheetOriginColumn;
            int extentCol = tableArea.SheetExtentColumn;
            if (sheetColumn < originCol || sheetColumn > extentCol)
            {
                throw new RTErrors.ComponentsTableColRemoveFailException();
            }
            int originRow = tableArea.SheetOriginRow;
            int extentRow = tableArea.SheetExtentRow;
            ExcelRange delCol = m_diSheet.Worksheet.GetRange(originRow, sheetColumn, extentRow, sheetColumn);
            delCol.Delete(ExcelDeleteShiftDirection.ShiftToLeft);
            UpdateTableSize();
        }

        /// <summary>
        /// The columns are merged into one sorted range and deleted in a single operation, so
        /// column numbers need no adjusting between deletes. A failure to build the range is
        /// rethrown as the column-remove error.
        /// </summary>
        internal void DeleteTableColumns(List<int> sheetColumns)
        {
            ExcelRange delCol;
            try
            {
                bool sort = true;
                delCol = CreateColumnsRange(sheetColumns, sort);
            }
            catch (RTErrors.UnexpectedTableFailureException e)
            {
                throw new RTErrors.ComponentsTableColRemoveFailException(e);
            }
            delCol.Delete(ExcelDeleteShiftDirection.ShiftToLeft);
            UpdateTableSize();
        }

        internal void InsertTableColumns(List<int> sheetColumns)
        {
            ExcelRangeArea tableArea = GetNamedRangeArea();
            int originCol = tableArea.SheetOriginColumn;
            int extentCol = tableArea.SheetExtentColumn;
            int originRow = tableArea.SheetOriginRow;
            int extentRow = tableArea.SheetExtentRow;
            ExcelRangeTracker rangeSet = new ExcelRangeTracker(oracle.adf.client.windows.excel.common.util.ExcelRangeTracker.RangeType.ByColumn);
            String op = "Insert";
            // All positions go into one multi-area range and are inserted in a single shift. The
            // upper bound grows by one for each requested column: with the table ending at F, a
            // list of G then H passes because G raises the bound to G and H then equals that bound
            // plus one.
            foreach (int sheetColInsert in sheetColumns)
            {
                if (sheetColInsert < originCol || sheetColInsert > extentCol + 1)
                {
                    throw new RTErrors.ComponentsTableColInsertFailException();
                }
                extentCol++; // account for already-inserted columns
                rangeSet.AppendRange(op, sheetColInsert, originRow, extentRow);
            }
            ExcelWorksheet worksheet = m_diSheet.Worksheet;
            ExcelRange insertSet = rangeSet.GetRange(op, worksheet);
            insertSet.Insert(ExcelInsertShiftDirection.ShiftToRight);

            // shift and update table name range if necessary
            int namedExtentCol = GetNamedRangeArea().SheetExtentColumn;
            // The named range is read again after the insert, and if the running extent is past it
            // the table range is reset to end at that column.
            if (extentCol > namedExtentCol)
            {
                ExcelRange tableRange = worksheet.GetRange(originRow, originCol, extentRow, extentCol);
                SetTableRange(tableRange);
            }
            UpdateTableSize();
        }

        /// <summary>
        /// Depends on the flag column being visible; see NumRowsAffected.
        /// </summary>
        internal int CountFlaggedRows
        {
            get
            {
                return NumRowsAffected(m_flaggedColumn);
            }
        }

        internal int CountChangedRows
        {
            get
            {
                return NumRowsAffected(m_changedColumn);
            }
        }
        #endregion

        #region overrides to support upload and download

        /// <summary>
        /// True only when the column exists, the row offset is valid and the cell holds something.
        /// The cell is still handed back when the row is valid but empty, and RowDownSync relies on
        /// that to write the changed marker.
        /// </summary>
        private bool IsColumnRowNonNull(RTColumn rtCol, int iRow, out ExcelRange cell)
        {
            cell = null;
            if (rtCol == null)
            {
                return false;
            }
            if (!IsRowOffsetValid(iRow))
            {
                return false;
            }
            cell = rtCol.GetRowCell(iRow);
            return cell != null && !cell.IsSingleCellEmptyOrNull();
        }

        /// <summary>
        /// Asks before overwriting visible user changes, then refreshes dynamic columns and
        /// visibility; during a flagged-rows download a structure change throws instead of
        /// redrawing the table.
        /// </summary>
        protected override RTAction.ActionResult PreDownload(bool flaggedRowsOnly)
        {
            // allow user to abort operation if appropriate
            RTAction.ActionResult result = CheckOverwriteAction(flaggedRowsOnly,
                                                                "DOWNLOAD_OVERWRITE_TITLE", "DOWNLOAD_OVERWRITE_PROMPT");
            if (result != RTAction.ActionResult.Succeeded)
            {
                return result;
            }
            ReInitializeTableColumnsForAction(flaggedRowsOnly, false);
            return RTAction.ActionResult.Succeeded;
        }

        internal override int RowLimit
        {
            get
            {
                return m_tableBinding.RowLimit;
            }
            set
            {
                m_tableBinding.RowLimit = value;
            }
        }

        protected override bool ReturnRowsWhenLimitExceeded
        {
            get
            {
                return m_tableBinding.ReturnRowsWhenLimitExceeded;
            }
            set
            {
                m_tableBinding.ReturnRowsWhenLimitExceeded = value;
            }
        }

        internal override int CountModelTableRows
        {
            get
            {
                return m_tableBinding.RowCount;
            }
        }

        /// <summary>
        /// Returns the hierarchical binding typed as its range-binding base; it is null until Bind
        /// finds one.
        /// </summary>
        internal override CtrlRangeBinding TableBinding
        {
            get
            {
                return m_tableBinding;
            }
        }

        #endregion

        #region Internal members to track per-row action state

        /// <summary>
        /// Writes to the current row's cache cell; an invalid cache or a missing cell is ignored
        /// without error.
        /// </summary>
        internal void WriteRowCacheData(RowCache rowCache)
        {
            if (rowCache.IsInvalidCacheString)
            {
                return;
            }
            ExcelRange rowDataCell = RowCacheCell;
            if (rowDataCell == null)
            {
                return;
            }
            rowDataCell.Value2 = rowCache.GetCacheString();
        }

        internal RTColumn ChangedColumn
        {
            get
            {
                return m_changedColumn;
            }
        }

        internal RTColumn FlaggedColumn
        {
            get
            {
                return m_flaggedColumn;
            }
        }
        #endregion

        #region Cache of dynamic column state

        /// <summary>
        /// Stores the bool as "True" or "False" because the map is serialized as string pairs in
        /// WriteCacheData. The map is created on first use, and a repeated id overwrites the
        /// earlier entry.
        /// </summary>
        internal void CacheDynamicColumnVisibility(string columnId, bool value)
        {
            if (String.IsNullOrEmpty(columnId))
            {
                return;
            }
            if (m_mapDynamicColumnVisibility == null)
            {
                m_mapDynamicColumnVisibility = new Dictionary<string, string>();
            }
            m_mapDynamicColumnVisibility[columnId] = value.ToString();
        }

        /// <summary>
        /// An empty id, an unknown id or stored text that does not parse gives false with visible
        /// set to true, so a column with no entry is shown.
        /// </summary>
        internal bool GetCachedDynamicColumnVisibility(string columnId, out bool visible)
        {
            if (!String.IsNullOrEmpty(columnId)
                && m_mapDynamicColumnVisibility != null
                && m_mapDynamicColumnVisibility.ContainsKey(columnId)
                && bool.TryParse(m_mapDynamicColumnVisibility[columnId], out visible)
                )
            {
                return true;
            }
            visible = true; // default values
            return false;
        }

        public void WriteCacheData(StringBuilder sbCache)
        {
            // Writes nothing when the table has no dynamic column visibility or when nothing has
            // been cached.
            if (!m_columns.HasDynamicColumnVisibility || m_mapDynamicColumnVisibility == null)
            {
                return;
            }
            NameValuePairsXml xmlData = new NameValuePairsXml();
            xmlData.Ids = new string[m_mapDynamicColumnVisibility.Count];
            xmlData.Values = new string[m_mapDynamicColumnVisibility.Count];
            // A Dictionary enumerates Keys and Values in matching order, so index i of Ids and
            // index i of Values always form a pair.
            m_mapDynamicColumnVisibility.Keys.CopyTo(xmlData.Ids, 0);
            m_mapDynamicColumnVisibility.Values.CopyTo(xmlData.Values, 0);
            sbCache.Append(XmlHelper.SerializeXmlFragment(xmlData));
        }

        public void ReadCacheData(string cacheData)
        {
            // The old map is dropped first, so empty data, or a table without dynamic visibility,
            // leaves no cached state behind.
            m_mapDynamicColumnVisibility = null;
            if (String.IsNullOrEmpty(cacheData) || !m_columns.HasDynamicColumnVisibility)
            {
                return;
            }
            NameValuePairsXml xmlData =
                XmlHelper.DeserializeXmlFragment(cacheData, typeof(NameValuePairsXml)) as NameValuePairsXml;
            // Id and value arrays of different lengths reject the whole fragment and leave the map
            // null.
            if (xmlData == null || xmlData.Ids.Length != xmlData.Values.Length)
            {
                return;
            }
            m_mapDynamicColumnVisibility = new Dictionary<string, string>();
            for (int i = 0; i < xmlData.Ids.Length; i++)
            {
                m_mapDynamicColumnVisibility[xmlData.Ids[i]] = xmlData.Values[i];
            }
            // Only columns with a parseable entry get IsVisible set; every other column keeps its
            // current visibility.
            foreach (RTColumn column in m_columns.Columns)
            {
                bool visible;
                if (GetCachedDynamicColumnVisibility(column.Id, out visible))
                {
                    column.IsVisible = visible;
                }
            }
        }

        /// <summary>
        /// Each insert row's cache cell receives the cache string of a freshly constructed
        /// RowCache.
        /// </summary>
        internal override void WriteInsertRowCacheData(ExcelRange range)
        {
            RowCache rowCache = new RowCache();
            range.Value2 = rowCache.GetCacheString();
        }

        #endregion

        #region Action control and support properties

        internal bool InsertRowEnabled
        {
            get
            {
                return TableMetadata.RowActions.InsertRowEnabled;
            }
        }

        internal bool InsertRowsAfterUploadEnabled
        {
            get
            {
                return TableMetadata.RowActions.InsertRowsAfterUploadEnabled;
            }
        }

        internal bool UpdateRowEnabled
        {
            get
            {
                return TableMetadata.RowActions.UpdateRowEnabled;
            }
        }

        internal bool DeleteRowEnabled
        {
            get
            {
                return TableMetadata.RowActions.DeleteRowEnabled;
            }
        }

        /// <summary>
        /// Depends only on the insert and update flags; delete plays no part. Insert on with update
        /// off gives InsertOnly, insert off with update on gives UpdateOnly, both on gives
        /// InsertUpdate, and both off gives ReadOnly.
        /// </summary>
        internal TableMode Mode
        {
            get
            {
                if (!InsertRowEnabled && !UpdateRowEnabled)
                {
                    return TableMode.ReadOnly;
                }
                if (InsertRowEnabled && !UpdateRowEnabled)
                {
                    return TableMode.InsertOnly;
                }
                if (InsertRowEnabled)
                {
                    return TableMode.InsertUpdate;
                }
                return TableMode.UpdateOnly;
            }
        }
        #endregion

        #region Per-row error support

        /// <summary>
        /// Only Upload and DeleteFlaggedRows have a table error label. Any other operation is
        /// logged at verbose level and returns without setting errors. The packed message list is
        /// also logged as an error.
        /// </summary>
        internal void ReportError(List<SyncErrorMessage> messageList, Operation oper)
        {
            String errorMsg = String.Empty;
            if (oper == Operation.Upload)
            {
                errorMsg = RTErrors.ErrorUploadFailed.Text;
            }
            else
            {
                if (oper == Operation.DeleteFlaggedRows)
                {
                    errorMsg = RTErrors.ErrorDeleteFlaggedRowsFailed.Text;
                }
                else
                {
                    Logger.CommonLogger.LogVerbose("unexpected operation: " + oper);
                    return;
                }
            }
            SetTableErrors(errorMsg, messageList);

            Logger.CommonLogger.LogError(SyncErrorMessage.PackMessageList(messageList));
        }

        /// <summary>
        /// The detail list is stored in the row-error cache, where DisplayTableErrors reads it, and
        /// the base is then called with the same label and details.
        /// </summary>
        internal override void SetTableErrors(String label, List<SyncErrorMessage> details)
        {
            RowErrorsCache.TableErrors = details;
            base.SetTableErrors(label, details);
        }
        #endregion

        #region Members to support batch operations

        internal RTADFmAction StartBatchAction
        {
            get
            {
                return m_startBatchAction;
            }
        }

        internal RTADFmAction CommitBatchAction
        {
            get
            {
                return m_commitBatchAction;
            }
        }

        internal RTADFmAction FailureAction
        {
            get
            {
                return m_failureAction;
            }
        }

        internal RTADFmAction RowInsertBeforeAction
        {
            get
            {
                return m_insertBeforeAction;
            }
        }

        internal RTADFmAction RowInsertAfterAction
        {
            get
            {
                return m_insertAfterAction;
            }
        }

        internal RTADFmAction RowUpdateAction
        {
            get
            {
                return m_mergeAction;
            }
        }

        internal RTADFmAction RowDeleteAction
        {
            get
            {
                return m_deleteAction;
            }
        }

        /// <summary>
        /// -1 means batches have no size limit; any other value is at least 1.
        /// </summary>
        internal int BatchSize
        {
            get
            {
                return m_batchSize;
            }
        }

        #endregion

        #region Upload status column members and methods

        internal RTColumn UploadStatusColumn
        {
            get
            {
                return m_uploadStatusColumn;
            }
        }

        #endregion

        #region RowUpSync/RowDownSync actions handling

        /// <summary>
        /// Pushes the current sheet row into the model. Nothing happens when the row's mode is
        /// disabled, for example an insert row on a table with inserts off. Column values are
        /// transferred first and cached attributes second, and if either reports a change the
        /// action set is told to sync the model.
        /// </summary>
        public RTAction.ActionResult RowUpSync(RTActionCollection actionSet)
        {
            Logger.CommonLogger.LogVerbose("entry");
            if (!actionSet.ParentTableMatches(this))
            {
                throw new RTErrors.RowLevelActionException("RowUpSync");
            }
            if (!RowModeEnabled(m_columns.RowMode))
            {
                return RTAction.ActionResult.Succeeded;
            }
            // Populating the binding container first makes sure the model holds rows before any
            // values are written to it.
            if (!m_diSheet.BindingContainer.IsPopulated)
            {
                // populate binding context first
                m_diSheet.BindingContainer.Populate();
            }
            // Does nothing when the lists for this row mode are already cached.
            InitializeListCaches(m_columns.RowMode);
            bool needSyncModel = false;
            needSyncModel = m_columns.TransferSheetDataToModel(true);
            if (m_attrCache != null)
            {
                needSyncModel |= m_attrCache.TransferCachedAttributeRowDataToModel(true);
            }
            if (needSyncModel)
            {
                actionSet.NeedsSyncModel = true;
                // For existing rows, the change indicator kept in the row cache by RowDownSync is
                // handed back to the binding under the change-indicator attribute.
                if (m_columns.RowMode != RowMode.InsertOnly)
                {
                    String attrId = ChangeIndicatorAttributeId;
                    if (!String.IsNullOrEmpty(attrId))
                    {
                        SetChangeIndicatorFromRowCache(attrId, ReadRowCacheData());
                    }
                }
            }
            Logger.CommonLogger.LogVerbose("exit");

            return RTAction.ActionResult.Succeeded;
        }

        /// <summary>
        /// Returns true only when the cache is valid, holds a non-empty change indicator and the
        /// table binding is hierarchical; only in that case is the value passed to the binding
        /// under attrId.
        /// </summary>
        internal bool SetChangeIndicatorFromRowCache(String attrId, RowCache rowCache)
        {
            if (rowCache.IsInvalidCacheString)
            {
                return false;
            }
            String value = rowCache.RowChangeIndicator;
            if (!String.IsNullOrEmpty(value))
            {
                CtrlHierBinding hierBinding = TableBinding as CtrlHierBinding;
                if (hierBinding != null)
                {
                    hierBinding.SetChangeIndicator(attrId, value);
                    return true; // need to sync so engine will refresh icons
                }
            }
            return false;
        }

        /// <summary>
        /// Insert rows need inserts enabled, Unknown rows are never synced, and every other mode
        /// follows the update flag.
        /// </summary>
        internal bool RowModeEnabled(RowMode rowMode)
        {
            if (rowMode == RowMode.InsertOnly)
            {
                return InsertRowEnabled;
            }
            else
            if (rowMode == RowMode.Unknown)
            {
                return false;
            }
            else
            {
                return UpdateRowEnabled;
            }
        }

        /// <summary>
        /// Pulls the model's current row into the sheet. If the row is syncable, has no cached
        /// attributes and an empty changed cell, its values are captured before and after the
        /// transfer so that differences can be fed to change tracking. After the transfer the row's
        /// error reference and status cell are cleared.
        /// </summary>
        public RTAction.ActionResult RowDownSync(RTActionCollection actionSet)
        {
            Logger.CommonLogger.LogVerbose("entry");
            if (!actionSet.ParentTableMatches(this))
            {
                throw new RTErrors.RowLevelActionException("RowDownSync");
            }
            bool checkForChanges = false;
            ExcelRange changedCell = null;
            bool rowModeEnabled = RowModeEnabled(m_columns.RowMode); // else there's nothing in model or cache
            // changedCell is handed back even when empty, which is what lets the marker be written
            // further down.
            bool changedCellSet = IsColumnRowNonNull(m_changedColumn, RowOffset, out changedCell);
            if (rowModeEnabled && m_attrCache == null && !changedCellSet)
            {
                checkForChanges = true;
            }
            Object[] origValues = null;
            if (checkForChanges)
            {
                origValues = GetRowValues(RowOffset);
            }

            InitializeListCaches(m_columns.RowMode);
            m_columns.TransferModelDataToSheet(true);
            // With cached attributes, the model values also go into the attribute cache, and an
            // empty but existing changed cell gets the changed marker.
            if (rowModeEnabled && m_attrCache != null)
            {
                Logger.CommonLogger.LogVerbose("TransferModelDataToCachedAttributeRow");
                m_attrCache.TransferModelDataToCachedAttributeRow();

                // if the change column is not visible then there is no cell to mark
                if (!changedCellSet && changedCell != null)
                {
                    changedCell.Value2 = RowChangedIndicator;
                }
            }
            // now transfer indicator value from current record to row cache
            if (m_columns.RowMode == RowMode.UpdateOnly)
            {
                // The value read here is the current record's change-indicator value. It is stored
                // in the row cache, where RowUpSync later reads it through
                // SetChangeIndicatorFromRowCache.
                String attrId = CurrentRowChangeIndicator;
                if (!String.IsNullOrEmpty(attrId))
                {
                    RowCache rowCache = ReadRowCacheData();
                    if (!rowCache.IsInvalidCacheString)
                    {
                        rowCache.RowChangeIndicator = attrId;
                        WriteRowCacheData(rowCache);
                    }
                }
            }
            if (checkForChanges)
            {
                // determine whether row is changed by comparing sheet row before/after - we are in a change event and
                // so have to avoid updating the Change Indicator here - it's done by the OnDataChanged handler
                int originRow = TableStartRow;
                int extentRow = TableEndRow;
                int originColumn = TableStartColumn;
                int extentColumn = TableEndColumn;
                int sheetRow = CurrentSheetRow;
                Object[] currValues = GetRowValues(RowOffset);
                // Values are compared as strings with null treated as empty, so null and an empty
                // string match. Each differing column is reported as a one-cell area change on the
                // current sheet row; index 2 in a table starting at column C reports column E.
                for (int column = 0; column < currValues.Length; column++)
                {
                    Object orig = origValues[column];
                    String origStr = orig == null ? String.Empty : orig.ToString();
                    Object curr = currValues[column];
                    String currStr = curr == null ? String.Empty : curr.ToString();
                    if (!origStr.Equals(currStr))
                    {
                        int sheetColumn = originColumn + column;
                        ChangeTrackingHelper.HandleAreaChange(1,
                                                              originRow, extentRow, originColumn, extentColumn,
                                                              sheetRow, sheetRow, sheetColumn, sheetColumn);
                    }
                }
            }
            // Runs on every path, so a row that was re-synced never keeps an earlier error
            // reference or status text.
            ClearCurrentRowStatus();
            Logger.CommonLogger.LogVerbose("exit");

            return RTAction.ActionResult.Succeeded;
        }

        /// <summary>
        /// Removes the error reference from the current row's cache and empties the status cell;
        /// the status cell is written only when it is non-empty.
        /// </summary>
        private void ClearCurrentRowStatus()
        {
            RowCache rowCache = ReadRowCacheData();
            if (!rowCache.IsInvalidCacheString)
            {
                rowCache.ErrorRowRef = null;
                RowCacheCell.Value2 = rowCache.GetCacheString();
            }
            ExcelRange statusCell;
            if (IsColumnRowNonNull(m_uploadStatusColumn, RowOffset, out statusCell))
            {
                statusCell.Value2 = String.Empty;
            }
        }

        /// <summary>
        /// Row-level action that throws unless the parent table matches, and does nothing when no
        /// attributes are cached.
        /// </summary>
        private RTAction.ActionResult ClearCachedRowAttributes(RTActionCollection actionSet)
        {
            if (!actionSet.ParentTableMatches(this))
            {
                throw new RTErrors.RowLevelActionException("ClearCachedRowAttributes");
            }
            if (m_attrCache != null)
            {
                Logger.CommonLogger.LogVerbose("ClearCachedAttributeRowData");
                m_attrCache.ClearCachedAttributeRowData();
            }

            return RTAction.ActionResult.Succeeded;
        }
        #endregion

        #region Support for pre-populating new row for a new sheet

        public override void InitializeUI()
        {
            base.InitializeUI();
            if (!TableMetadata.RowActions.InsertRowEnabled)
            {
                return;
            }
            // On a protected sheet, an empty table gets per-column locking for its insert row at
            // TableStartRow.
            if (m_diSheet.ApplyRangeLocking && RowCount == 0)
            {
                ApplyInsertRowLocking(TableStartRow);
            }

            // Runs for every table that allows inserts, whether or not the table has rows.
            InitializeListCaches(RowMode.InsertOnly); // won't do anything unless the lists are changed in the InsertOnly row
        }
        #endregion

        #region Internal members to support Dynamic Columns and Table Rows support

        internal DEGAttributeDataCache AttributeDataCache
        {
            get
            {
                return m_attrCache;
            }
        }

        internal TableErrorDetailsCache RowErrorsCache
        {
            get
            {
                return m_rowErrorCache;
            }
        }

        #endregion

        #region Internal methods to support row errors

        /// <summary>
        /// Table errors in the row-error cache are dropped before the base clears its own error
        /// state.
        /// </summary>
        internal override void ClearErrors(bool clearSyncErrors)
        {
            if (RowErrorsCache != null)
            {
                RowErrorsCache.TableErrors = null;
            }
            base.ClearErrors(clearSyncErrors);
        }

        /// <summary>
        /// Records errors for the current sheet row. When its cache is valid, the details go into
        /// the error cache and the updated cache string is written back.
        /// </summary>
        internal void SetRowErrors(String contextLabel, List<SyncErrorMessage> errorsList)
        {
            int sheetIndex = CurrentSheetRow;
            RowStatus rowStatus = new RowStatus(sheetIndex, ReadRowCacheData());
            rowStatus.Message = contextLabel;
            if (!rowStatus.RowCache.IsInvalidCacheString)
            {
                rowStatus.Details = errorsList;
                m_rowErrorCache.SetCurrentRowSyncErrors(rowStatus);
                WriteRowCacheData(rowStatus.RowCache); // store status in cache
            }
            // The label goes into the status cell only if the status column is visible; otherwise
            // a warning is logged and the details are logged at verbose level.
            int statusColumn = StatusColumnSheetIndex;
            if (statusColumn != 0)
            {
                ExcelRange cell = m_diSheet.Worksheet.GetCell(sheetIndex, statusColumn);
                cell.Value2 = rowStatus.Message;
            }
            else
            {
                Logger.CommonLogger.LogWarning(RTErrors.WarningStatusColumnHidden.Message);
                if (Logger.CommonLogger.IsVerbose)
                {
                    String msg = "Row errors: " + contextLabel;
                    msg += " Details: " + SyncErrorMessage.PackMessageList(errorsList);
                    Logger.CommonLogger.LogVerbose(msg);
                }
            }
        }
        #endregion

        #region Internal members to support component optimization onto tables

        /// <summary>
        /// For DownloadForInsert the decision depends on the earlier actions in the set; all other
        /// methods use the base rule.
        /// </summary>
        internal override bool NeedSyncBeforeAction(RTComponentAction action)
        {
            if (action.ComponentAction.Method == "DownloadForInsert")
            {
                return CheckPreviousActions(action);
            }
            else
            {
                return base.NeedSyncBeforeAction(action);
            }
        }

        /// <summary>
        /// Prepares list components for a row mode once and records in m_listCachesInitialized what
        /// has been prepared. For visible columns, update lists are added unless the mode is
        /// InsertOnly, and insert lists are added unless it is UpdateOnly. An insert list is
        /// skipped when it equals the update list already added.
        /// </summary>
        internal void InitializeListCaches(RowMode cacheMode)
        {
            if (cacheMode == RowMode.Unknown)
            {
                Logger.CommonLogger.LogVerbose("Ignoring Unknown row mode");
                return;
            }
            if (ListsAlreadyCached(cacheMode))
            {
                return;
            }
            // Widens the request to All when only one set of lists exists: an InsertOnly request
            // on an insert-only table, or an UpdateOnly request on a table without inserts.
            if (cacheMode == RowMode.InsertOnly && Mode == TableMode.InsertOnly)
            {
                // it would be as efficient to init the All set here as the Update and Insert only lists are the same
                cacheMode = RowMode.All;
            }
            else
            if (cacheMode == RowMode.UpdateOnly && !InsertRowEnabled)
            {
                // it would be as efficient to init the All set here as the Update and Insert only lists are the same
                cacheMode = RowMode.All;
            }
            bool updateModeEnabled = Mode != TableMode.InsertOnly;
            bool forInsert = cacheMode != RowMode.InsertOnly;
            bool insertModeEnabled = InsertRowEnabled;
            bool forUpdate = (cacheMode != RowMode.UpdateOnly);

            List<RTList> listSet = new List<RTList>();
            bool addedMode = false;
            RTList updateComp;
            RTList insertComp;
            foreach (RTColumn column in ColumnCollection.Columns)
            {
                // note: the Mode property is derived from the actions, not the component settings
                if (column.Visibility != RTColumn.VisibilityType.Never)
                {
                    updateComp = updateModeEnabled ? column.UpdateComponent as RTList : null;
                    if (forInsert && updateComp != null)
                    {
                        listSet.Add(updateComp);
                    }
                    insertComp = insertModeEnabled ? column.InsertComponent as RTList : null;
                    if (forUpdate && insertComp != null)
                    {
                        if (!forInsert || !insertComp.Equals(updateComp))
                        {
                            listSet.Add(insertComp);
                        }
                    }
                    if (cacheMode == RowMode.InsertOnly && updateComp != null && !updateComp.Equals(insertComp))
                    {
                        addedMode = true;
                    }
                    else
                    if (cacheMode == RowMode.UpdateOnly && insertComp != null && !insertComp.Equals(updateComp))
                    {
                        addedMode = true;
                    }
                }
            }
            // If no column has lists that differ between the modes, the state is recorded as All,
            // so later requests for the other mode return at once. For example, an InsertOnly
            // request on an insert-and-update table records InsertOnly only when some column's
            // update list differs from its insert list.
            if (cacheMode != RowMode.All && !addedMode)
            {
                cacheMode = RowMode.All;
            }
            m_listCachesInitialized = cacheMode;
            if (listSet.Count > 0)
            {
                m_diSheet.InitializeLists(listSet);
            }
        }
        #endregion

        #region Internal Actions support methods

        /// <summary>
        /// Throws for a row-level action set. After the overwrite prompt it clears all data and
        /// errors, then forces a header redraw even when no columns changed.
        /// </summary>
        internal RTAction.ActionResult ReInitialize(RTActionCollection actionSet)
        {
            if (actionSet.ParentTableMatches(this))
            {
                throw new RTErrors.RowLevelActionException("Initialize");
            }
            // allow user to abort operation if appropriate
            RTAction.ActionResult result = CheckOverwriteAction(false,
                                                                "INITIALIZE_OVERWRITE_TITLE",
                                                                "INITIALIZE_OVERWRITE_PROMPT");
            if (result != RTAction.ActionResult.Succeeded)
            {
                return result;
            }
            ClearData();
            ReInitializeTableColumnsForAction(false, true);
            return RTAction.ActionResult.Succeeded;
        }

        /// <summary>
        /// Row-level action: it throws unless the parent table matches. A failure to read the
        /// current row's errors shows an alert and reports Failed. Otherwise the list is shown
        /// between PreDialog and PostDialog so that dialogs in the action set run one after
        /// another.
        /// </summary>
        private RTAction.ActionResult DisplayRowErrors(RTComponentAction rtAction)
        {
            if (!rtAction.ActionSet.ParentTableMatches(this))
            {
                throw new RTErrors.RowLevelActionException("DisplayRowErrors");
            }
            List<SyncErrorMessage> errorsList;
            String dlgTitle = RTWorkbookContext.OverrideResources.GetString("MESSAGE_DETAILS_ROW_TITLE");
            try
            {
                errorsList = m_rowErrorCache.GetCurrentRowSyncErrors();
            }
            catch (Exception e)
            {
                Logger.CommonLogger.LogVerbose(e, "failed to retrieve errors for current row");
                String msg = RTWorkbookContext.OverrideResources.GetString("MESSAGE_DETAILS_PARSE_FAILURE");
                MsgUtils.Alert(msg, dlgTitle, MessageBoxIcon.Error);
                return RTAction.ActionResult.Failed;
            }
            String prompt = RTWorkbookContext.OverrideResources.GetString("MESSAGE_DETAILS_ROW_PROMPT");
            rtAction.ActionSet.PreDialog();
            ErrorsListPresenter.DisplayErrorsList(dlgTitle, prompt, errorsList);
            rtAction.ActionSet.PostDialog(RTAction.ActionResult.Succeeded);
            return RTAction.ActionResult.Succeeded;
        }

        private RTAction.ActionResult DisplayTableErrors(RTComponentAction rtAction)
        {
            if (rtAction.ActionSet.ParentTableMatches(this))
            {
                throw new RTErrors.RowLevelActionException("DisplayTableErrors");
            }
            List<SyncErrorMessage> errorsList;
            String dlgTitle = RTWorkbookContext.OverrideResources.GetString("MESSAGE_DETAILS_TABLE_TITLE");
            try
            {
                errorsList = m_rowErrorCache.TableErrors;
            }
            catch (Exception e)
            {
                Logger.CommonLogger.LogVerbose(e, "failed to retrieve errors for this table");
                String msg = RTWorkbookContext.OverrideResources.GetString("MESSAGE_DETAILS_PARSE_FAILURE");
                MsgUtils.Alert(msg, dlgTitle, MessageBoxIcon.Error);
                return RTAction.ActionResult.Failed;
            }
            // The table's error label is used as the prompt when it is set, with a resource string
            // as the fallback.
            String prompt = TableErrorLabel;
            if (String.IsNullOrEmpty(prompt))
            {
                prompt = RTWorkbookContext.OverrideResources.GetString("MESSAGE_DETAILS_TABLE_PROMPT");
            }
            rtAction.ActionSet.PreDialog();
            ErrorsListPresenter.DisplayErrorsList(dlgTitle, prompt, errorsList);
            rtAction.ActionSet.PostDialog(RTAction.ActionResult.Succeeded);
            return RTAction.ActionResult.Succeeded;
        }
        #endregion

        #region Private members

        internal String ChangeIndicatorAttributeId
        {
            get
            {
                if (m_treeChangeIndicatorExpr == null)
                {
                    return null;
                }
                return m_treeChangeIndicatorExpr.TableAttributeId;
            }
        }

        /// <summary>
        /// 0 means there is no visible status column; sheet columns are numbered from 1, so 0 never
        /// names a real column.
        /// </summary>
        internal int StatusColumnSheetIndex
        {
            get
            {
                if (UploadStatusColumn != null && UploadStatusColumn.IsVisible)
                {
                    return UploadStatusColumn.SheetOriginColumn;
                }
                return 0;
            }
        }

        /// <summary>
        /// Null when there is no binding, no unique-attribute expression or an empty attribute id;
        /// otherwise it is the current node's value of that attribute.
        /// </summary>
        internal String CurrentRowId
        {
            get
            {
                if (m_tableBinding != null)
                {
                    if (m_treeUniqueAttributeExpr == null)
                    {
                        return null;
                    }
                    String attrId = m_treeUniqueAttributeExpr.TableAttributeId;
                    if (String.IsNullOrEmpty(attrId))
                    {
                        return null;
                    }
                    // get the current node's attribute value
                    return m_tableBinding.GetAttributeValue(attrId);
                }
                else
                {
                    return null;
                }
            }
        }

        internal String CurrentRowKey
        {
            get
            {
                CtrlHierBinding tableBinding = m_tableBinding;
                if (tableBinding != null)
                {
                    return tableBinding.CurrentRowKey;
                }
                return null; // could not find the tree
            }
        }

        internal String CurrentRowChangeIndicator
        {
            get
            {
                CtrlHierBinding tableBinding = m_tableBinding;
                if (tableBinding == null)
                {
                    return null;
                }
                String attrId = ChangeIndicatorAttributeId;
                if (String.IsNullOrEmpty(attrId))
                {
                    return null;
                }
                return tableBinding.GetAttributeValue(attrId);
            }
        }

        /// <summary>
        /// Prompts only when the table has rows and HasPendingUserChanges finds visible edits. The
        /// default button is No, and any answer other than Yes aborts. Invoke must have set
        /// m_currentRtAction, because PreDialog and PostDialog are called on its action set.
        /// </summary>
        private RTAction.ActionResult CheckOverwriteAction(bool flaggedRowsOnly,
                                                           String promptTitle, String promptMsg)
        {
            int numTableRows = RowCount;
            RTAction.ActionResult result = RTAction.ActionResult.Succeeded;
            if (numTableRows > 0 && HasPendingUserChanges(flaggedRowsOnly))
            {
                // allow user to abort operation if appropriate
                m_currentRtAction.ActionSet.PreDialog(); // but do so sequentially
                String title = RTWorkbookContext.OverrideResources.GetString(promptTitle);
                String msg = RTWorkbookContext.OverrideResources.GetString(promptMsg);
                DialogResult dlgResult = MsgUtils.Message(msg, title, MessageBoxButtons.YesNo,
                                                          MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
                if (dlgResult != DialogResult.Yes)
                {
                    Logger.CommonLogger.LogVerbose("user canceled");
                    result = RTAction.ActionResult.Aborted;
                }
                m_currentRtAction.ActionSet.PostDialog(result);
            }
            return result;
        }

        /// <summary>
        /// Refreshes dynamic columns and column visibility before data is rewritten, and throws on
        /// any such change during a flagged-rows download. Otherwise, changed dynamic columns
        /// update the metadata, are re-expanded and clear the binding's data, and any change or
        /// forceRedraw redraws the header.
        /// </summary>
        private void ReInitializeTableColumnsForAction(bool flaggedRowsOnly, bool forceRedraw)
        {
            bool redraw = forceRedraw;
            // update dynamic columns if any changed
            if (m_columns.HaveAnyDynamicColumnsChanged)
            {
                if (flaggedRowsOnly)
                {
                    throw
                        new RTErrors.DownloadFlaggedTableStructureChangedException();
                }
                m_columns.UpdateDynamicAttributesMetadata();
                m_columns.ReExpandDynamicColumns();
                redraw = true;
                TableBinding.ClearData();
            }
            // check for visibility change
            List<RTColumn> changedVisibilitySet;
            SortedList<int, byte> resetStylesMap;
            if (m_columns.CheckColumnVisibility(true, false, out changedVisibilitySet, out resetStylesMap))
            {
                if (flaggedRowsOnly)
                {
                    throw
                        new RTErrors.DownloadFlaggedTableStructureChangedException();
                }
                m_columns.AdjustColumnVisibility(changedVisibilitySet, resetStylesMap);
                redraw = true;
            }
            if (redraw)
            {
                RenderTableHeader();
            }
        }

        /// <summary>
        /// True when lists for the requested mode, or for All, are already cached. An insert
        /// request on a table without inserts, or an update request on an insert-only table, has
        /// nothing to load, so it is recorded as done and merged into All if the other mode was
        /// already cached. For example, a state of UpdateOnly plus such an insert request becomes
        /// All.
        /// </summary>
        private bool ListsAlreadyCached(RowMode cacheMode)
        {
            if (m_listCachesInitialized == RowMode.All || (m_listCachesInitialized == cacheMode))
            {
                // we've already cached the proper one so we're done
                return true;
            }

            // if we don't actually have any such columns then we can change our state and consider it close enough...
            if (cacheMode == RowMode.InsertOnly && !InsertRowEnabled)
            {
                m_listCachesInitialized = m_listCachesInitialized == RowMode.UpdateOnly ? RowMode.All : RowMode.InsertOnly;
                return true;
            }
            else
            if (cacheMode == RowMode.UpdateOnly && Mode == TableMode.InsertOnly)
            {
                m_listCachesInitialized = (m_listCachesInitialized == RowMode.InsertOnly) ? RowMode.All : RowMode.UpdateOnly;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Throws the missing UniqueAttribute error when the current model row has neither a row
        /// key nor a row id, so the row could not be found again by either.
        /// </summary>
        internal void EnsureRowIdForCurrentModelRow()
        {
            RowCache rowCache = GetRowCacheForCurrentModelRow();
            // if key is present then use it
            if (!String.IsNullOrEmpty(rowCache.RowKey))
            {
                return;
            }
            // if id is present then use it
            if (!String.IsNullOrEmpty(rowCache.RowId))
            {
                return;
            }
            throw new RTErrors.ComponentsMissingRequiredPropertyException("UniqueAttribute", Id);
        }

        /// <summary>
        /// Built from the model's current row, not read from the sheet, and always marked as an
        /// update row.
        /// </summary>
        internal RowCache GetRowCacheForCurrentModelRow()
        {
            RowCache rowCache = new RowCache();
            rowCache.RowMode = RowMode.UpdateOnly;
            rowCache.RowId = CurrentRowId;
            rowCache.RowKey = CurrentRowKey;
            rowCache.RowChangeIndicator = CurrentRowChangeIndicator;
            // RowCache created here has error status... (after delete)
            rowCache.ErrorRowRef = null;

            return rowCache;
        }

        internal override RowMode GetRowModeForSheetRow(int sheetRowIndex)
        {
            RowCache dataRowCache = ReadRowCacheData(sheetRowIndex);
            return dataRowCache.RowMode;
        }

        /// <summary>
        /// Reserved columns are matched by exact id; the first column with each id wins and any
        /// later duplicates are ignored.
        /// </summary>
        private void LookupReservedColumns()
        {
            // search meta columns for reserved columns if none have been initialized
            foreach (RTColumn column in m_columns.Columns)
            {
                if ("_ADF_ChangedColumn".Equals(column.Id) && m_changedColumn == null)
                {
                    m_changedColumn = column;
                }
                else if ("_ADF_StatusColumn".Equals(column.Id) && m_uploadStatusColumn == null)
                {
                    m_uploadStatusColumn = column;
                }
                else if ("_ADF_FlagColumn".Equals(column.Id) && m_flaggedColumn == null)
                {
                    m_flaggedColumn = column;
                }
                else if ("_ADF_RowKeyColumn".Equals(column.Id) && m_rowKeyColumn == null)
                {
                    m_rowKeyColumn = column;
                }
            }
        }

        /// <summary>
        /// Appends row-key metadata at the end of the column list. The metadata is added before the
        /// RTColumn is built because that constructor reads it. m_deleteRowKeyColumn is set whether
        /// or not a sheet column was inserted, so Terminate always tries to remove the column.
        /// </summary>
        private void CreateInsertRowKeyColumn()
        {
            TableColumn md = CreateRowKeyColumnMetadata();
            int metadataIndex = m_columns.Columns.Count;
            ColumnMetadata colMD = new ColumnMetadata(md, metadataIndex, MetadataSheetRow);
            MetadataSheetRow.Columns.Add(colMD); // allow RTColumn constructor to work and cache meta data
            String origin = colMD.OriginAddress;
            if (String.IsNullOrEmpty(origin))
            {
                // insert column to the right of table
                int sheetColInsert = TableEndColumn + 1;
                // With no origin address, a column is inserted just right of the table, and its
                // origin is set one row above TableStartRow; a table ending at H gets the new
                // column in I.
                InsertTableColumn(sheetColInsert);
                origin = ExcelRangeStringUtils.CreateCellRefFormula(m_diSheet.WorksheetName,
                                                                    TableStartRow - 1, sheetColInsert);
                colMD.OriginAddress = origin;
            }
            else
            {
                Logger.CommonLogger.LogVerbose("_ADF_RowKeyColumn already exists in runtime sheet: " + origin);
            }
            m_deleteRowKeyColumn = true;
            m_rowKeyColumn = new RTColumn(m_columns, m_diSheet, colMD);
            m_columns.Columns.Add(m_rowKeyColumn);
        }

        private static TableColumn CreateRowKeyColumnMetadata()
        {
            TableColumn md = CreateReservedTableColumn("_ADF_RowKeyColumn");
            md.CellStyleName = XmlComponentUtils.CreateStyleExpression("_ADFDI_TableCellROStyle");
            md.HeaderLabel = XmlComponentUtils.CreateLabelExpression("COMPONENTS_TABLE_ROWKEY_COL_LABEL");
            return md;
        }

        /// <summary>
        /// Runs only once, because the flag is cleared first. Origin caching is turned off before
        /// the origin column is read, and an origin column of 0 is skipped with a log. The origin
        /// address cached in the column metadata is cleared at the end.
        /// </summary>
        private void DeleteRowKeyColumn()
        {
            if (!m_deleteRowKeyColumn)
            {
                return;
            }
            m_deleteRowKeyColumn = false;
            if (m_rowKeyColumn == null)
            {
                return;
            }
            RTColumn column = m_rowKeyColumn;
            m_rowKeyColumn = null; // terminate will reset it
            column.CacheSheetOriginCell = false; // reset exists state

            int sheetCol = column.SheetOriginColumn;
            if (sheetCol != 0) // 1-based
            {
                DeleteTableColumn(sheetCol);
            }
            else
            {
                Logger.CommonLogger.LogVerbose("_ADF_RowKeyColumn runtime column not found");
            }
            // remove the meta data change cached state if present
            column.ColumnMetadata.OriginAddress = null;
        }

        /// <summary>
        /// Turning the cache flag off and on again makes the row-key column recompute its origin
        /// after columns moved. The stored index is what HasKeyColumnChanged compares with the live
        /// origin.
        /// </summary>
        internal void UpdateTableSize()
        {
            // UIComponent table update is optimized for cell contents so that a table change (insert/update/delete)
            // other than what may occur by scrolling will not normally cause a reselection of the table. This is
            // also true, and particularly important, for sort-in-place. To avoid having to force the table origin
            // to be cached for the upload status reset, for example, the _ADF_RowKeyColumn cache is also reset.
            if (m_rowKeyColumn != null && m_rowKeyColumn.CacheSheetOriginCell)
            {
                m_rowKeyColumn.CacheSheetOriginCell = false;
                m_rowKeyColumn.CacheSheetOriginCell = true; // this allows SheetOriginRow/Column to be coherent
            }
            // get it anyway because it'll be needed later to determine if it changed when UpdateTableSize is called
            m_rowKeyColumnIndex = RowCacheSheetColumn;
        }

        /// <summary>
        /// 0 when there is no row-key column.
        /// </summary>
        internal override int RowCacheSheetColumn
        {
            get
            {
                if (m_rowKeyColumn == null)
                {
                    return 0;
                }
                int sheetCol = m_rowKeyColumn.SheetOriginColumn; // will be recomputed if cache state changed
                return sheetCol;
            }
        }

        /// <summary>
        /// Puts the columns into InsertOnly mode and evaluates each column's Locked option offline,
        /// appending one locked state per column on the given row before applying them together.
        /// The offline flag is reset in the finally block even if an append throws. The columns
        /// stay in InsertOnly mode afterwards.
        /// </summary>
        protected override void ApplyInsertRowLocking(int sheetRow)
        {
            if (!m_diSheet.ApplyRangeLocking)
            {
                return; // worksheet is unprotected
            }
            if (!this.InsertRowEnabled)
            {
                return; // doesn't matter if it's locked
            }
            TableOptimizationsHelper optHelper = new TableOptimizationsHelper(this, 0);
            m_columns.RowMode = RowMode.InsertOnly;
            foreach (RTColumn column in m_columns.Columns)
            {
                ColumnOptimization colOpt = new ColumnOptimization(column);
                colOpt.UseOfflineExpressionEvaluation = true;
                try
                {
                    optHelper.AppendLockedCell(colOpt.Locked, sheetRow, colOpt.SheetColumn);
                }
                finally
                {
                    colOpt.UseOfflineExpressionEvaluation = false;
                }
            }
            optHelper.ApplyStylesAndLocked();
        }

        /// <summary>
        /// Decides after a sheet change whether the row-key column may have moved or changed. A
        /// whole-sheet change always counts. With no key cell, the result is true only if a
        /// position was recorded earlier. A key cell off the table's origin row or outside its
        /// columns counts. Otherwise each change area is tested until one reports a hit.
        /// </summary>
        internal bool HasKeyColumnChanged(ExcelRange change, ExcelRangeArea tableArea, int prevLastRowInSheet,
                                          int currLastRowInSheet)
        {
            if (change.IsEntireSheet)
            {
                return true;
            }
            ExcelRange keyCell = m_rowKeyColumn == null ? null :
                                 m_rowKeyColumn.SheetOriginCell;
            // should never be null but keep defensive coding tactic here for now
            int keySheetCol = keyCell == null ? 0 : keyCell.SheetColumn;
            int optCol = m_rowKeyColumnIndex;
            if (keySheetCol == 0)
            {
                // internal app errors here because cache should be tracking column -- called after updating
                if (optCol != 0)
                {
                    return true; // not consistent with expected cache state
                }
                else
                {
                    return false; // assume it's not a problem that _ADF_RowKeyColumn is absent
                }
            }
            // don't do the expensive check if the sheet columns haven't changed and the change isolates into a single
            // rectangle that doesn't include the key column (instead of from-col thru end-of-sheet).
            if (keySheetCol != optCol && change.IsEntireColumns)
            {
                return false; // key column has moved so presumably the row order has changed
            }
            if (currLastRowInSheet != prevLastRowInSheet && change.IsEntireRows)
            {
                return false; // no need to check if rows inserted/deleted that don't include key col
            }
            // at this point have to determine whether the changed range may affect the key col if
            // it inserted/deleted column to the left of key column, or on the key column it'd
            // be plausible it could affect it by changing either the origin cell or the contents
            int keySheetRow = keyCell.SheetRow;
            if (keySheetRow != tableArea.SheetOriginRow)
            {
                return true; // entire table has moved so key col has probably changed
            }
            if (keySheetCol < tableArea.SheetOriginColumn || keySheetCol > tableArea.SheetExtentColumn)
            {
                return true; // key col is outside of table
            }
            bool checkChangeFurther = false;
            foreach (ExcelRangeArea changeArea in change.Areas)
            {
                // if the table is entirely scrolled off the screen the above checks won't detect if data has changed
                checkChangeFurther = HasKeyColumnAreaChanged(tableArea, changeArea,
                                                             prevLastRowInSheet, currLastRowInSheet,
                                                             optCol, keySheetCol);
                if (checkChangeFurther)
                {
                    break;
                }
            }
            // cache consistency issue here for shift-right-left scenarios in the following case
            // if key column is just to left of a change column, then it's possible that the cached key won't
            // get updated because the cache is still true and none of the last-ditch checks here return true.
            return checkChangeFurther;
        }

        // penultimate check - if change column contents changed in rows/columns yet to be examined
        // here, do the same checks as above in the scrolling case
        private bool HasKeyColumnAreaChanged(ExcelRangeArea tableArea, ExcelRangeArea changedArea,
                                             int prevLastRowInSheet, int currLastRowInSheet,
                                             int prevKeyCol, int currKeyCol)
        {
            // Areas wholly above or below the table never count. If the key column moved, only an
            // area that does not span the table's full row range counts: with table rows 5 to 20,
            // an area over rows 1 to 100 gives false and an area over rows 8 to 9 gives true.
            if (changedArea.SheetExtentRow < tableArea.SheetOriginRow)
            {
                return false;
                // nothing in table has changed
            }
            if (changedArea.SheetOriginRow > tableArea.SheetExtentRow)
            {
                return false; // nothing in table has changed
            }
            if (prevKeyCol != currKeyCol)
            {
                return changedArea.SheetOriginRow > tableArea.SheetOriginRow
                       || changedArea.SheetExtentRow < tableArea.SheetExtentRow; // change area not atop table position
            }
            // An area that covers the key column counts, except a row insert or delete that spans
            // every table column and changed the last used row.
            if (changedArea.SheetOriginColumn <= currKeyCol && currKeyCol <= changedArea.SheetExtentColumn)
            {
                if (prevLastRowInSheet != currLastRowInSheet && changedArea.SheetOriginColumn <= tableArea.SheetOriginColumn
                    && changedArea.SheetExtentColumn >= tableArea.SheetExtentColumn)
                {
                    // rows inserted/deleted in entire span of table columns above/below table (doesn't include key)
                    return false;
                }
                return true; // this row has been changed - may impact row offset or not - can't tell
            }
            // if you type the key of a row into the change column it shifts right (consistent with Excel behaviour)
            // then in this case, the key column will need to be recomputed (see delete and reinsert in below heuristic)
            if (IsChangeKeyColumnShiftLeftRight(tableArea, changedArea, currKeyCol))
            {
                return true;
            }
            return false;
        }

        // this is the case of data entry change column in existing row shifted right (or left upon delete), and
        // as only in this case ExcelRangeChange for a single cell DF will possibly include change which non-obviously
        // affects the key column
        private bool IsChangeKeyColumnShiftLeftRight(ExcelRangeArea tableArea, ExcelRangeArea changedArea, int keyCol)
        {
            // we know tableArea and changedArea intersect and so this start is just to the right of the table and maybe
            // part of it as well. Can't be part of table if key column is right of change column.
            if (changedArea.SheetOriginColumn > keyCol)
            {
                return false;
            }
            // if keyCell is the row just below the table header then this is the add new row into data area
            int headerEnd = tableArea.SheetOriginRow + TableHeaderHeight;
            // Areas that start in the header are skipped. For example, origin row 3 with a one-row
            // header gives headerEnd 4, so only areas starting at row 4 or below are read.
            if (changedArea.SheetOriginRow < headerEnd)
            {
                return false;
            }
            // get the change column rectangle - may be infinite but should be constrained to table rows
            int row0 = changedArea.SheetOriginRow;
            int row1 = changedArea.SheetExtentRow;
            if (row1 > tableArea.SheetExtentRow)
            {
                row1 = tableArea.SheetExtentRow; // constrain to data rows in table - the heuristic is faster
            }
            ExcelRange change = m_diSheet.Worksheet.GetRange(row0, keyCol, row1, keyCol);
            ExcelRangeReader reader = new ExcelRangeReader(change);
            // tableRows counts data rows: origin row 3, headerEnd 4 and extent row 4 give 1.
            int tableRows = tableArea.SheetExtentRow - headerEnd + 1; // count of data rows in table starting from 1
            // Reads the key-column cell of each changed row, clipped to the table's last row, and
            // parses each as a row cache. The first invalid one returns true. An empty key in a
            // one-row table whose row is the placeholder row returns false at once.
            for (int iRow = 0; iRow < reader.CountRows; iRow++)
            {
                reader.CurrentRowIndex = iRow;
                String keyValue = reader.GetColumnValue(0) as String;
                if (String.IsNullOrEmpty(keyValue) && tableRows == 1 && IsPlaceholderRow)
                {
                    // don't confuse region involving new placeholder row as anything to do with shifted change column
                    return false;
                }
                RowCache rowCache = new RowCache(keyValue);
                if (rowCache.IsInvalidCacheString)
                {
                    return true; // change column DF (non-null) succeeded by a rejected key, or key and change cleared
                }
            }
            return false;
        }

        #endregion

        #region Internal utility members

        /// <summary>
        /// Must be static because it runs in the base-constructor call, before this instance can be
        /// used. It returns a new list in the same order, with reserved columns swapped for clones
        /// so the shared metadata objects stay unchanged; a null list stays null.
        /// </summary>
        private static List<ColumnMetadata> FixReservedColumns(TableMetadataSheetRow mdTable,
                                                               List<ColumnMetadata> columns)
        {
            if (columns == null)
            {
                return null;
            }
            int numColumns = columns.Count;
            List<ColumnMetadata> rtColumns = new List<ColumnMetadata>(numColumns);
            for (int iCol = 0; iCol < numColumns; iCol++)
            {
                ColumnMetadata colMD = columns[iCol];
                if (oracle.adf.client.windows.excel.common.uimetadata.TableMetadata.IsColumnReserved(colMD.Column.ID))
                {
                    rtColumns.Add(CloneReservedColumnMetadata(mdTable, colMD));
                }
                else
                {
                    rtColumns.Add(colMD);
                }
            }
            return rtColumns;
        }

        /// <summary>
        /// Copies cell style, header label and header style into a fresh reserved column whose
        /// update component is an empty output text. Visibility is copied for every reserved column
        /// except _ADF_RowKeyColumn. The clone keeps the original column's Id.
        /// </summary>
        private static ColumnMetadata CloneReservedColumnMetadata(TableMetadataSheetRow mdTable, ColumnMetadata colMD)
        {
            TableColumn metadata = colMD.Column as TableColumn;
            TableColumn clonedMetadata = CreateReservedTableColumn(metadata.ID);
            clonedMetadata.CellStyleName = metadata.CellStyleName;
            clonedMetadata.HeaderLabel = metadata.HeaderLabel;
            clonedMetadata.HeaderStyleName = metadata.HeaderStyleName;
            if (!"_ADF_RowKeyColumn".Equals(metadata.ID)) // always collapsed
            {
                clonedMetadata.Visible = metadata.Visible;
            }

            // special case for _ADF_StatusColumn - set the double click handler to display row data
            if ("_ADF_StatusColumn".Equals(metadata.ID))
            {
                // setup actionset that would have been produced for this native component
                String componentId = ((oracle.adf.client.windows.excel.common.uimetadata.TableMetadata)mdTable).Table.ComponentID;
                // The status column's output text gets a double-click action set that invokes
                // DisplayRowErrors on this table's component id.
                ActionSet actionSet =
                    XmlComponentUtils.CreateActionSetWithComponentAction(componentId, "DisplayRowErrors", false);
                OutputText upd = clonedMetadata.UpdateComponent as OutputText;
                upd.DoubleClickActionSet = actionSet;
            }
            return new ColumnMetadata(clonedMetadata, colMD.Id, mdTable);
        }

        /// <summary>
        /// Reserved columns are never dynamic and start with an empty-valued output text as their
        /// update component; callers then add styles and labels.
        /// </summary>
        private static TableColumn CreateReservedTableColumn(String id)
        {
            TableColumn column = XmlComponentUtils.CreateTableColumn();
            column.DynamicColumn = false;
            column.ID = id;
            OutputText outputText = XmlComponentUtils.CreateOutputText();
            outputText.Value.Value = String.Empty;
            column.UpdateComponent = outputText;
            return column;
        }

        #endregion

        #region IEventListener Members

        public override void HookEvents()
        {
            // The flag prevents subscribing twice, which would toggle a marker twice per
            // double-click and leave it unchanged.
            if (m_doubleClickIsHooked)
            {
                return;
            }
            m_diSheet.Worksheet.BeforeDoubleClick += HandleBeforeDoubleClick;
            m_doubleClickIsHooked = true;
        }

        public override void UnhookEvents()
        {
            // The base is unhooked on every call, even when the double-click handler was never
            // hooked.
            base.UnhookEvents();
            if (!m_doubleClickIsHooked)
            {
                return;
            }
            m_diSheet.Worksheet.BeforeDoubleClick -= HandleBeforeDoubleClick;
            m_doubleClickIsHooked = false;
        }
        #endregion

        #region Private field Members

        /// <summary>
        /// Set by Bind; null before Bind, or when no hierarchical binding matched the tree id.
        /// </summary>
        private CtrlHierBinding m_tableBinding;
        /// <summary>
        /// Gives the attribute whose value is a row's id in CurrentRowId and in row-id lookups;
        /// null when the table defines none.
        /// </summary>
        private RTStringExpression m_treeUniqueAttributeExpr;
        /// <summary>
        /// Gives the change-indicator attribute id; null when the row data defines none.
        /// </summary>
        private RTStringExpression m_treeChangeIndicatorExpr;

        // action members
        private RTADFmAction m_mergeAction;
        private RTADFmAction m_insertBeforeAction;
        private RTADFmAction m_insertAfterAction;
        private RTADFmAction m_deleteAction;
        private RTADFmAction m_startBatchAction;
        private RTADFmAction m_commitBatchAction;
        private RTADFmAction m_failureAction;
        /// <summary>
        /// Set again in the constructor from the batch options.
        /// </summary>
        private int m_batchSize = -1; // -1 means no limit

        // Reserved columns
        private RTColumn m_changedColumn;
        private RTColumn m_uploadStatusColumn;
        private RTColumn m_flaggedColumn;
        private StringBuilder m_rowErrors = new StringBuilder(); // accumulates per-row errors here
        /// <summary>
        /// Chooses the table error label in ReportError.
        /// </summary>
        internal enum Operation
        {
            DeleteFlaggedRows,
            Upload
        } ;
        private bool m_doubleClickIsHooked;

        //  the unsaved attribute value, indexed by attribute id
        private DEGAttributeDataCache m_attrCache;
        //  the error state of the current row, one per table and the accumulated error-indexed by key
        private TableErrorDetailsCache m_rowErrorCache;

        // table mode
        internal enum TableMode
        {
            /// <summary>
            /// Values returned by Mode from the insert and update flags.
            /// </summary>
            ReadOnly,
            InsertOnly,
            UpdateOnly,
            InsertUpdate
        } ;

        /// <summary>
        /// Its cells hold each row's cache string, and RowCacheSheetColumn reports its sheet
        /// column. It is either found in the metadata or added by CreateInsertRowKeyColumn.
        /// </summary>
        private RTColumn m_rowKeyColumn;
        //the column in the EW which contain branch and node key of each row in D/E Grid

        private bool m_deleteRowKeyColumn; // means delete _ADF_RowKeyColumn when component is terminated

        /// <summary>
        /// The row-key sheet column recorded by UpdateTableSize, or 0 when there is none;
        /// HasKeyColumnChanged compares it with the live position.
        /// </summary>
        private int
            m_rowKeyColumnIndex; // transitioning to use a known sheet column index and not ExcelRange for this

        /// <summary>
        /// Maps column id to "True" or "False"; null until something is cached or read.
        /// </summary>
        private Dictionary<string, string> m_mapDynamicColumnVisibility;
        /// <summary>
        /// Lists cached so far by InitializeListCaches: Unknown means none, and All means both
        /// insert and update lists.
        /// </summary>
        private RowMode m_listCachesInitialized = RowMode.Unknown;
        #endregion

    }
}
