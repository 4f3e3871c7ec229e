using System;
using System.Collections.Generic;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.cache;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.excel.runtime.validation;
using oracle.adf.client.windows.excel.runtime.worksheet;

namespace oracle.adf.client.windows.excel.runtime.uicomponent.table
{
    /// <summary>
    /// Class that implements actions on tables.
    /// </summary>
    internal sealed class TableActionHelper : TableHelper
    {
        private const String COMP_ACTION_EXEC_M_DOWNLOAD = "Download";
        private const String COMP_ACTION_EXEC_M_UPLOAD = "Upload";
        private const String COMP_ACTION_EXEC_M_UPLOAD_ALL_OR_NOTHING = "UploadAllOrNothing";
        private const String COMP_ACTION_EXEC_M_DOWNLOAD_FOR_INSERT = "DownloadForInsert";
        private const String COMP_ACTION_EXEC_M_DOWNLOAD_FLAGGED_ROWS = "DownloadFlaggedRows";
        private const String COMP_ACTION_EXEC_M_DELETE_FLAGGED_ROWS = "DeleteFlaggedRows";
        private const String COMP_ACTION_EXEC_M_FLAG_ALL_ROWS = "FlagAllRows";
        private const String COMP_ACTION_EXEC_M_UNFLAG_ALL_ROWS = "UnflagAllRows";
        private const String COMP_ACTION_EXEC_M_ROW_UP_SYNC = "RowUpSync";
        private const String COMP_ACTION_EXEC_M_ROW_UP_SYNC_NO_FAIL = "RowUpSyncNoFail";
        private const String COMP_ACTION_EXEC_M_ROW_DOWN_SYNC = "RowDownSync";
        private const String COMP_ACTION_EXEC_M_CLEAR_CACHED_ROW_ATTRIBUTES = "ClearCachedRowAttributes";
        private const String COMP_ACTION_EXEC_M_CHANGED_ROWS = "MarkAllRowsChanged";
        private const String COMP_ACTION_EXEC_M_UNCHANGED_ROWS = "MarkAllRowsUnchanged";
        private const String COMP_ACTION_EXEC_M_INITIALIZE = "Initialize";
        private const String COMP_ACTION_EXEC_M_DISPLAY_ROW_ERRORS = "DisplayRowErrors";
        private const String COMP_ACTION_EXEC_M_DISPLAY_TABLE_ERRORS = "DisplayTableErrors";
        private const String COMP_ACTION_EXEC_M_RESIZE_COLUMNS = "ResizeColumns";

        private const String FlaggedIndicator = "●";
        private const String ChangedIndicator = "▲";
        private const int SheetRowNotValid = -999999999;

        internal TableActionHelper(RTBaseTable baseTable)
            : base(baseTable)
        {
            if (this.Table != null)
            {
                this.TableColumnResizer = new ColumnResizer(this.Table);
            }
        }
        private RTComponentAction Action { get; set; }

        private ColumnResizer TableColumnResizer { get; set; }

        /// <summary>
        /// Method that is called by ActionManager to invoke the table action.
        /// </summary>
        internal RTAction.ActionResult Invoke(RTComponentAction rtAction)
        {
            try
            {
                this.Action = rtAction;
                RTAction.ActionResult result = RTAction.ActionResult.Failed;
                if (ActionName.Equals(COMP_ACTION_EXEC_M_DOWNLOAD))
                {
                    result = Download();
                }
                else if (this.Table == null)
                {
                    //  this.Table is null if the parse of worksheet did not initialize it due to a table metadata issue.
                    //  Show an error and return.
                    MsgUtils.ReportError(new RTErrors.ComponentsMethodNotFoundException(ActionName));
                    result = RTAction.ActionResult.Failed;
                }
                else if (ActionName.Equals(COMP_ACTION_EXEC_M_UPLOAD))
                {
                    result = Upload();
                }
                else if (ActionName.Equals(COMP_ACTION_EXEC_M_UPLOAD_ALL_OR_NOTHING))
                {
                    result = Upload(/*AllOrNothingCommit*/ true);
                }
                else if (ActionName.Equals(COMP_ACTION_EXEC_M_DOWNLOAD_FOR_INSERT))
                {
                    result = DownloadForInsert();
                }
                else if (ActionName.Equals(COMP_ACTION_EXEC_M_DOWNLOAD_FLAGGED_ROWS))
                {
                    result = DownloadFlaggedRows();
                }
                else if (ActionName.Equals(COMP_ACTION_EXEC_M_DELETE_FLAGGED_ROWS))
                {
                    result = DeleteFlaggedRows();
                }
                else if (ActionName.Equals( COMP_ACTION_EXEC_M_FLAG_ALL_ROWS))
                {
                    result = FlagAllRows();
                }
                else if (ActionName.Equals(COMP_ACTION_EXEC_M_UNFLAG_ALL_ROWS))
                {
                    result = UnflagAllRows();
                }
                else if (ActionName.Equals(COMP_ACTION_EXEC_M_ROW_UP_SYNC))
                {
                    result = RowUpSync();
                }
                else if (ActionName.Equals(COMP_ACTION_EXEC_M_ROW_UP_SYNC_NO_FAIL))
                {
                    result = RowUpSync(ignoreErrors : true);
                }
                else if (ActionName.Equals(COMP_ACTION_EXEC_M_ROW_DOWN_SYNC))
                {
                    result = RowDownSync();
                }
                else if (ActionName.Equals(COMP_ACTION_EXEC_M_CLEAR_CACHED_ROW_ATTRIBUTES))
                {
                    result = ClearCachedRowAttributes();
                }
                else if (ActionName.Equals(COMP_ACTION_EXEC_M_CHANGED_ROWS))
                {
                    result = MarkAllRowsChanged();
                }
                else if (ActionName.Equals(COMP_ACTION_EXEC_M_UNCHANGED_ROWS))
                {
                    result = MarkAllRowsUnchanged();
                }
                else if (ActionName.Equals(COMP_ACTION_EXEC_M_INITIALIZE))
                {
                    result = ReInitialize();
                }
                else if (ActionName.Equals(COMP_ACTION_EXEC_M_DISPLAY_ROW_ERRORS))
                {
                    result = DisplayRowErrors();
                }
                else if (ActionName.Equals(COMP_ACTION_EXEC_M_DISPLAY_TABLE_ERRORS))
                {
                    result = DisplayTableErrors();
                }
                else if (ActionName.Equals(COMP_ACTION_EXEC_M_RESIZE_COLUMNS))
                {
                    this.TableColumnResizer.AdjustColumnSizes();
                    result = RTAction.ActionResult.Succeeded;
                }
                else
                {
                    MsgUtils.ReportError(new RTErrors.ComponentsMethodNotFoundException(ActionName));
                    result = RTAction.ActionResult.Failed;
                }
                return result;
            }
            finally
            {
                this.Action = null;
            }
        }

        private RTActionCollection ActionSet
        {
            get
            {
                return this.Action.ActionSet;
            }
        }
        private String ActionName
        {
            get
            {
                return this.Action.ComponentAction.Method;
            }
        }
        private RTErrors.RowLevelActionException ActionException
        {
            get
            {
                return new RTErrors.RowLevelActionException(ActionName);
            }
        }

        /// <summary>
        /// Helper method that helps RTActionManager know which actions will be
        /// run before what state-changing actions.
        /// </summary>
        internal Boolean NeedSyncBeforeAction(RTComponentAction action)
        {
            String method = action.ComponentAction.Method;
            if (method == COMP_ACTION_EXEC_M_DOWNLOAD)
            {
                return CheckPreviousActions(action);
            }
            else if ((this.Table != null) &&
                method == COMP_ACTION_EXEC_M_DOWNLOAD_FOR_INSERT)
            {
                return CheckPreviousActions(action);
            }
            return false;
        }

        /// <summary>
        /// A helper method to encapsulate the details of how the UI shows the progress
        /// bar during actions like Download and Upload of data.
        /// </summary>
        internal void SetDetailProgressValue(int rowsDone, int totalRows)
        {
            ActionSet.StatusManager.SetDetailProgressValue(rowsDone, totalRows);
        }

        private Boolean NeedToClearTableErrors { get; set; }
        private Boolean NeedToClearStatusColForChangedRows = false;
        private Boolean NeedToClearStatusColForFlaggedRows = false;
        private Boolean NeedToClearErrorColForChangedRows = false;
        private Boolean NeedToClearErrorColForFlaggedRows = false;

        internal void PrepareToExecute(RTActionCollection actionSet)
        {
            if (this.Table == null)
            {
                //  Control block.
                return;
            }
            this.NeedToClearTableErrors = true;

            //  For state-changing actions that delete unneeded rows, prepare the status/error columns
            //  to get cleared.
            this.NeedToClearStatusColForChangedRows = false;
            this.NeedToClearStatusColForFlaggedRows = false;
            foreach (RTAction rtAction in actionSet.Actions)
            {
                RTComponentAction componentAction = rtAction as RTComponentAction;
                if ((componentAction != null) && (componentAction.Component == this.Table))
                {
                    String methodName = componentAction.ComponentAction.Method;
                    if (COMP_ACTION_EXEC_M_UPLOAD.Equals(methodName) ||
                        COMP_ACTION_EXEC_M_UPLOAD_ALL_OR_NOTHING.Equals(methodName))
                    {
                        this.NeedToClearStatusColForChangedRows = true;
                    }
                    else if (COMP_ACTION_EXEC_M_DELETE_FLAGGED_ROWS.Equals(methodName))
                    {
                        this.NeedToClearStatusColForFlaggedRows = true;
                    }
                }
            }
            this.NeedToClearErrorColForChangedRows = this.NeedToClearStatusColForChangedRows;
            this.NeedToClearErrorColForFlaggedRows = this.NeedToClearStatusColForFlaggedRows;
        }

        internal void CleanupAfterExecute()
        {
            if (this.Table == null)
            {
                //  Control block.
                return;
            }
        }

        internal void ClearTableErrors()
        {
            if (this.NeedToClearTableErrors)
            {
                this.NeedToClearTableErrors = false;
                this.Table.ClearErrors(true);
            }
        }

        /// <param name="rangeStatusChangedOrFlagged">Optional, null if unknown.</param>
        internal void ClearStatusColCells(RTColumn rtColChangedOrFlagged, int sheetColStatus,
            ExcelRange rangeStatusChangedOrFlagged)
        {
            if (this.NeedToClearStatusColForChangedRows)
            {
                this.NeedToClearStatusColForChangedRows = false;
                ExcelRange range = (this.Table.ChangedColumn == rtColChangedOrFlagged)
                    ? rangeStatusChangedOrFlagged : GetStatusChangedOrFlaggedRange(this.Table.ChangedColumn, sheetColStatus);
                if (range != null)
                {
                    range.Value2 = null;
                }
            }
            if (this.NeedToClearStatusColForFlaggedRows)
            {
                this.NeedToClearStatusColForFlaggedRows = false;
                ExcelRange range = (this.Table.FlaggedColumn == rtColChangedOrFlagged)
                    ? rangeStatusChangedOrFlagged : GetStatusChangedOrFlaggedRange(this.Table.FlaggedColumn, sheetColStatus);
                if (range != null)
                {
                    range.Value2 = null;
                }
            }
        }

        internal void ClearErrorColCells(ExcelRange errorColRange)
        {
            if (this.NeedToClearErrorColForChangedRows)
            {
                this.NeedToClearErrorColForChangedRows = false;
            }
            else if (this.NeedToClearErrorColForFlaggedRows)
            {
                this.NeedToClearErrorColForFlaggedRows = false;
            }
            else
            {
                return;
            }
            if (errorColRange != null)
            {
                errorColRange.Value2 = null;
            }
        }

        internal Boolean WasOperationCanceled
        {
            get
            {
                return this.ActionSet.StatusManager.WasCanceled;
            }
        }

        private RTAction.ActionResult ClearCachedRowAttributes()
        {
            if (!InSameTableRowActionSet())
            {
                throw ActionException;
            }
            if (AttributeDataCache != null)
            {
                Logger.CommonLogger.LogVerbose("ClearCachedAttributeRowData");
                AttributeDataCache.ClearCachedAttributeRowData();
            }
            return RTAction.ActionResult.Succeeded;
        }

        private RTAction.ActionResult DeleteFlaggedRows()
        {
            if (InSameTableRowActionSet() || this.ActionSet.NeedsRowModelMgmt)
            {
                throw ActionException;
            }
            bool suppressTableErrorClear = !this.NeedToClearTableErrors;
            TableDeleteHelper tableDeleteHelper = new TableDeleteHelper(this.Table, Action, suppressTableErrorClear);
            return tableDeleteHelper.DeleteFlaggedRows();
        }

        private RTAction.ActionResult DisplayRowErrors()
        {
            if (!InSameTableRowActionSet())
            {
                throw ActionException;
            }
            if (!this.ActionSet.PreDialog())
            {
                Logger.CommonLogger.LogVerbose("user canceled before displaying row errors");
                return RTAction.ActionResult.Aborted;
            }

            RowErrorsListPresenter presenter = CreateRowErrorsListPresenter();

            //  Check whether there was a parse error in the error column, and if so, put up an error window,
            //  and exit this action, and exit the "PostDialog".
            if (!presenter.CreateErrorsContent(null))
            {
                presenter.DisplayParseErrorMessage();
                this.ActionSet.PostDialog(RTAction.ActionResult.Failed);
                return RTAction.ActionResult.Failed;
            }

            //  Otherwise, display the row errors list.
            presenter.DisplayErrorsList();
            this.ActionSet.PostDialog(RTAction.ActionResult.Succeeded);
            return RTAction.ActionResult.Succeeded;
        }
        internal RowErrorsListPresenter CreateRowErrorsListPresenter()
        {
            return new RowErrorsListPresenter(Table, ResourceManager);
        }

        private RTAction.ActionResult DisplayTableErrors()
        {
            if (InSameTableRowActionSet())
            {
                throw ActionException;
            }
            if (!this.ActionSet.PreDialog())
            {
                Logger.CommonLogger.LogVerbose("user canceled before displaying table errors");
                return RTAction.ActionResult.Aborted;
            }

            TableErrorsListPresenter presenter = CreateTableErrorsListPresenter();
            //  Check whether there was a parse error in the error column, and if so, put up an error window,
            //  and exit this action, and exit the "PostDialog".
            if (!presenter.CreateErrorsContent(null))
            {
                presenter.DisplayParseErrorMessage();
                this.ActionSet.PostDialog(RTAction.ActionResult.Failed);
                return RTAction.ActionResult.Failed;
            }

            //  Otherwise, display the table errors list.
            presenter.DisplayErrorsList();
            this.ActionSet.PostDialog(RTAction.ActionResult.Succeeded);
            return RTAction.ActionResult.Succeeded;
        }
        internal TableErrorsListPresenter CreateTableErrorsListPresenter()
        {
            return new TableErrorsListPresenter(Table, ResourceManager);
        }

        /// <summary>
        /// Perform the actual Download action
        /// </summary>
        internal RTAction.ActionResult Download()
        {
            return DownloadTableData(RTBaseTable.DownloadType.Download);
        }
        private RTAction.ActionResult DownloadFlaggedRows()
        {
            return DownloadTableData(RTBaseTable.DownloadType.DownloadFlaggedRows);
        }
        private RTAction.ActionResult DownloadForInsert()
        {
            return DownloadTableData(RTBaseTable.DownloadType.DownloadForInsert);
        }
        private RTAction.ActionResult FlagAllRows()
        {
            FlagAllRows(this.Table.FlaggedColumn, true, FlaggedIndicator);
            return RTAction.ActionResult.Succeeded;
        }
        private RTAction.ActionResult MarkAllRowsChanged()
        {
            FlagAllRows(this.Table.ChangedColumn, true, ChangedIndicator);
            return RTAction.ActionResult.Succeeded;
        }
        private RTAction.ActionResult MarkAllRowsUnchanged()
        {
            FlagAllRows(this.Table.ChangedColumn, false, null);
            return RTAction.ActionResult.Succeeded;
        }
        private RTAction.ActionResult ReInitialize()
        {
            if (InSameTableRowActionSet())
            {
                throw ActionException;
            }
            TableDownloadHelper downloadHelper = new TableDownloadHelper(this.BaseTable,
                this.ActionSet, RTBaseTable.DownloadType.Download);
            return downloadHelper.ReInitialize();
        }
        private RTAction.ActionResult RowDownSync()
        {
            Logger.CommonLogger.LogVerbose("entry");

            if (!InSameTableRowActionSet())
            {
                throw ActionException;
            }

            Boolean gotCachedRowValues = false;
            ExcelRange changedCell = null;
            Boolean isFormRowMode = Table.RowModeEnabled(ColumnCollection.RowMode);
            Boolean changedAlreadyIndicatedForchangedColumn = Table.ChangedColumn != null &&
                Table.ChangedColumn.IsColumnRowNonNull(Table.RowOffset, out changedCell);

            if (isFormRowMode && AttributeDataCache == null && !changedAlreadyIndicatedForchangedColumn)
            {
                //  In form row mode, with no attribute caching, we will need to snapshot the
                //  row data vlaus before sync down, so that we can figure out whether
                //  we need to switch from no change indicator to changed indicator in the
                //  case where the old row value is null and the new data is an empty string,
                //  or the old row value is an empty string, and the new row data is null.
                //  But if the "changed" column already indicates that this row has been changed
                //  (i.e has a non-empty value in that column of this row), then we don't need
                //  to do this null->empty string checking, so don't capture the row values.
                gotCachedRowValues = true;
            }

            object[] modelRowValues = null;
            if (gotCachedRowValues)
            {
                modelRowValues = this.Table.GetRowValues(Table.RowOffset);
            }

            //  Get the model-space row value(s) from sheet.
            this.Table.InitializeListCaches(ColumnCollection.RowMode);
            ColumnCollection.TransferModelDataToSheet(true);

            if (isFormRowMode && AttributeDataCache != null)
            {
                Logger.CommonLogger.LogVerbose("TransferModelDataToCachedAttributeRow");
                AttributeDataCache.TransferModelDataToCachedAttributeRow();
                if (!changedAlreadyIndicatedForchangedColumn && changedCell != null)
                {
                    changedCell.Value2 = ChangedIndicator;
                }
            }

            if (ColumnCollection.RowMode == 0 && this.ActionSet.NeedsRowModelMgmt == false)
            {
                //  Even in collection row mode where there is no inserted/deleted row right now,
                //  it's worthwhile to switch the row cachefile back to canonical value "0" for
                //  "no change indicator".  This then supports the "make no change indicators
                //  if there were previously changed indicators, when the last remaining row
                //  is downloaded again by a user". But only if we're not in the middle of
                //  doing a Clear.
                String curRowChangeIndicator = this.Table.CurrentRowChangeIndicator;
                if (!String.IsNullOrEmpty(curRowChangeIndicator))
                {
                    RowCache rowCacheData = this.Table.ReadRowCacheData();
                    if (!rowCacheData.IsInvalidCacheString)
                    {
                        rowCacheData.RowChangeIndicator = curRowChangeIndicator;
                        this.Table.WriteRowCacheData(rowCacheData);
                    }
                }
            }

            if (gotCachedRowValues)
            {
                //  Only in form row mode, "mobilize" the sheet cells, so that after a
                //  set of row values are changed from model to sheet space,
                //  we can check for those cells that have actually changed(semantically),
                //  in order to switch the "changed" cell indicator correctly.
                ExcelApplication xlApp = ExcelApplication.Instance;
                Boolean fScreenChange = xlApp.ScreenUpdating;
                try
                {
                    WorksheetArea changedArea = new WorksheetArea(Table.GetNamedRangeArea());
                    changedArea.StartRow += 1;
                    int modelCurrentSheetRow = Table.CurrentSheetRow;

                    object[] rowValues = Table.GetRowValues(Table.RowOffset);

                    for (int x = 0; x < rowValues.Length; x++)
                    {
                        object valOld = modelRowValues[x];
                        string sOld = valOld == null ? string.Empty : valOld.ToString();
                        object valNew = rowValues[x];
                        string sNew = valNew == null ? string.Empty : valNew.ToString();
                        if (!sOld.Equals(sNew))
                        {
                            // There is a change for the row. Reevaluate the changed column.
                            int start = changedArea.StartCol + x;
                            this.Table.ChangeTrackingHelper.HandleAreaChange(changedArea,
                                new WorksheetArea(modelCurrentSheetRow, modelCurrentSheetRow, start, start));
                        }
                    }
                }
                finally
                {
                    // Toggle screen updating if needed
                    if (fScreenChange && !xlApp.ScreenUpdating)
                    {
                        xlApp.ScreenUpdating = true;
                    }
                }
            }

            //  Clear and re-evaluate the current row's status and error markers.
            ClearCurrentRowStatus();
            ValidateCurrentRow();

            Logger.CommonLogger.LogVerbose("exit");
            return RTAction.ActionResult.Succeeded;
        }
        private RTAction.ActionResult RowUpSync(bool ignoreErrors = false)
        {
            Logger.CommonLogger.LogVerbose("entry");

            if (!InSameTableRowActionSet())
            {
                throw ActionException;
            }

            if (!Table.RowModeEnabled(ColumnCollection.RowMode))
            {
                //  A no-op in this mode.
                return RTAction.ActionResult.Succeeded;
            }

            if (!BindingContainer.IsPopulated)
            {
                //  Upsync methods need a partially initialized binding container.
                BindingContainer.Populate();
            }

            this.Table.InitializeListCaches(ColumnCollection.RowMode);

            //  Transfer the values, return true if data changed in model.
            if (Table.TransferSheetRowDataToModel(tolerateFormDataErrors: true))
            {
                if (ignoreErrors)
                {
                    // Turn off the NeedsSyncModel flag because it will cause ADFm to throw a ChangeIndicatorOutOfSyncException
                    // Setting this to false does not cause the model to ignore the change indicator values anyway since there are some 
                    // underlying settings within ADFm that check to see if we are using abstract row services and will force it to always set
                    // the change indicator to always be dirty if we are using abstract row services
                    this.ActionSet.NeedsSyncModel = false;

                    BindingContainer bc = this.BindingContainer;
                    bc.SyncChangesNoRevertErrors();
                    if (bc.HasExceptions)
                    {
                        String msgs = SyncErrorMessage.PackMessageList(bc.GetSyncErrorMessages());
                        Logger.CommonLogger.LogVerbose("Errors ignored during RowUpSyncNoFail: {0}", msgs);
                        bc.ClearExceptions();
                    }
                }
                else
                {
                    //  Need to cause Model sync at the end of the action.
                    this.ActionSet.NeedsSyncModel = true; 
                }
            }

            Logger.CommonLogger.LogVerbose("exit");
            return RTAction.ActionResult.Succeeded;
        }
        private RTAction.ActionResult UnflagAllRows()
        {
            FlagAllRows(this.Table.FlaggedColumn, false, null);
            return RTAction.ActionResult.Succeeded;
        }

        /// <summary>
        /// Upload - Transfer data sheet-to-model, then commit model.
        /// </summary>
        private RTAction.ActionResult Upload(bool allOrNothingCommit = false)
        {
            //  upload/allOrNothingCommit is ignored on a ReadOnly table.
            if (this.Table.ReadOnly)
            {
                Logger.CommonLogger.LogVerbose("exit: upload ignored for ReadOnly table: {0}", Table.Id);
                return RTAction.ActionResult.Succeeded;
            }
            if (InSameTableRowActionSet() || this.ActionSet.NeedsRowModelMgmt)
            {
                throw ActionException;
            }
            bool suppressTableErrorClear = !this.NeedToClearTableErrors;
            TableUploadHelper tableUploadHelper = new TableUploadHelper(this.Table, Action, suppressTableErrorClear,
                allOrNothingCommit);
            return tableUploadHelper.Upload();
        }

        /// <summary>
        /// Flag all of the rows of the table using the specified column and indicator.
        /// </summary>
        private Boolean FlagAllRows(RTColumn rtColumn, Boolean flag, String value)
        {
            if (InSameTableRowActionSet())
            {
                throw ActionException;
            }

            ExcelRange column = rtColumn == null ? null : rtColumn.GetColumnRange();
            if (column == null)
            {
                return false;
            }

            if (flag)
            {
                column.Value2 = value;
            }
            else
            {
                column.ClearContents();
            }

            return true;
        }

        /// <summary>
        /// Clear status indicator info for the current sheet row.  The row error
        /// reference in the row cache is cleared, and the status and error cells
        /// get their values set to empty.
        /// </summary>
        private void ClearCurrentRowStatus()
        {
            //  Clear out any row error state that could be present in the render cache.
            RowCache rowCacheData = Table.ReadRowCacheData();
            if (!rowCacheData.IsInvalidCacheString)
            {
                rowCacheData.ErrorRowRef = null;
                Table.RowCacheCell.Value2 = rowCacheData.GetCacheString();
            }

            //  Status cell
            ExcelRange cell = null;
            if ((Table.StatusColumn != null) &&
                Table.StatusColumn.IsColumnRowNonNull(Table.RowOffset, out cell))
            {
                cell.Value2 = string.Empty;
            }

            //  Error cell
            if ((Table.ErrorColumn != null) &&
                Table.ErrorColumn.IsColumnRowNonNull(Table.RowOffset, out cell))
            {
                cell.Value2 = string.Empty;
            }
        }

        /// <summary>
        /// Determine if this table row action is in the same remote method call that started the table.
        /// </summary>
        private Boolean InSameTableRowActionSet()
        {
            return this.ActionSet.ParentTableMatches(this.BaseTable);
        }

        /// <summary>
        /// Helper to determine if this is the first action, or if the only preceding action is an
        /// ADFmAction.
        /// </summary>
        private static bool CheckPreviousActions(RTComponentAction targetAction)
        {
            IList<RTAction> actions = targetAction.ActionSet.Actions;
            RTAction targetActionPrevious = null;
            foreach (RTAction rtAction in actions)
            {
                if (rtAction == targetAction)
                {
                    if (targetActionPrevious == null)
                    {
                        Logger.CommonLogger.LogVerbose("No other actions found before: {0}, returning NeedSync=true", targetAction);
                        return true;
                    }
                    else if (targetActionPrevious is RTADFmAction)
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
                targetActionPrevious = rtAction;
            }
            //  unexpected, so say we don't need to sync before executing the action.
            Logger.CommonLogger.LogVerbose("Unexpected condition: did not find action: {0}", targetAction);
            return false;
        }

        private RTAction.ActionResult DownloadTableData(RTBaseTable.DownloadType downloadType)
        {
            if (InSameTableRowActionSet())
            {
                throw ActionException;
            }
            TableDownloadHelper downloadHelper = new TableDownloadHelper(this.BaseTable,
                this.ActionSet, downloadType);
            return downloadHelper.Download();
        }

        private static ExcelRange GetStatusChangedOrFlaggedRange(RTColumn rtColChangedOrFlagged, int sheetColStatus)
        {
            if (rtColChangedOrFlagged == null)
            {
                throw new InvalidOperationException("Changed column or Flagged column is missing");
            }
            ExcelRange range = rtColChangedOrFlagged.GetDataCellsWithConstantValues();
            if (range == null)
            {
                return null;
            }
            return range.GetOffset(0, sheetColStatus - rtColChangedOrFlagged.SheetOriginColumn);
        }

        /// <summary>
        /// Helper that if enabled, asks RTTable to evaluate and mark any data-entry
        /// validation errors for the current row.
        /// </summary>
        private void ValidateCurrentRow()
        {
            RTTable rtTable = BaseTable as RTTable;
            if (rtTable == null || !rtTable.IsDataEntryValidationEnabled)
            {
                return;
            }
            int currentSheetRow = rtTable.CurrentSheetRow;
            if (currentSheetRow == SheetRowNotValid)
            {
                return;
            }

            TableDataValidationHelper tableDataValidationHelper = new TableDataValidationHelper(rtTable);
            tableDataValidationHelper.ValidateTableRow(currentSheetRow);
        }
    }
}
