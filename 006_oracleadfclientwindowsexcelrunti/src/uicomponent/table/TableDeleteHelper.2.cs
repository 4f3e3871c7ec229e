using System;
using System.Collections.Generic;
using System.Linq;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.res;

namespace oracle.adf.client.windows.excel.runtime.uicomponent.table
{
  /// <summary>
  /// Deletes the flagged rows of a table.
  /// </summary>
  internal sealed class TableDeleteHelper : TableOperationHelper
  {
    /// <summary>
    /// List of start rows of contiguous sheet rows to delete when deleting rows from worksheet.
    /// </summary>
    private List<int> m_deleteStartRows;

    /// <summary>
    /// List of end rows of contiguous sheet rows to delete when deleting rows from worksheet.
    /// </summary>
    private List<int> m_deleteEndRows;

    /// <summary>
    /// Constructs a table operation.
    /// </summary>
    /// <param name="rtTable">the table</param>
    /// <param name="rtAction">the runtime delete action</param>
    public TableDeleteHelper(RTTable rtTable, RTComponentAction rtAction, bool appendErrors)
      : base(rtTable, rtAction, Operation.DeleteFlaggedRows, appendErrors, false)
    {
    }

    /// <summary>
    /// Deletes flagged rows.
    /// </summary>
    /// <returns>RTAction.ActionResult</returns>
    public RTAction.ActionResult DeleteFlaggedRows()
    {
      // clear table errors prior to processing
      Table.ActionHelper.ClearTableErrors();

      // perform common pre-execution best practices checks
      if (!Table.DeleteRowEnabled || Table.RowDeleteAction == null)
      {
        Logger.CommonLogger.LogVerbose("exit: delete not configured for table");
        return RTAction.ActionResult.Succeeded;
      }

      var rowCount = Table.CountFlaggedRows;

      Logger.CommonLogger.LogInfo("Rows to delete: {0}", rowCount);

      if (rowCount == 0)
      {
        Logger.CommonLogger.LogVerbose("exit: no rows flagged for deletion");
        return RTAction.ActionResult.Succeeded;
      }

      var abortOnFail = true;

      // get option that specifies whether to abort if a record fails
      if (Action.ComponentAction.Options is DeleteFlaggedRowsOptions)
      {
        DeleteFlaggedRowsOptions options = (DeleteFlaggedRowsOptions)Action.ComponentAction.Options;
        abortOnFail = options.AbortOnFailure;
      }

      // process rows
      var result = Run(Table.FlaggedColumn, rowCount, abortOnFail);

      // repopulate table if abort or did not process all rows
      if (result == RTAction.ActionResult.Failed)
      {
        BindingContainer.Repopulate();
      }

      return result;
    }

    protected override void InitProperties()
    {
      base.InitProperties();

      m_deleteStartRows = new List<int>();
      m_deleteEndRows = new List<int>();
    }

    protected override void Cleanup()
    {
      // cleanup base variables first
      base.Cleanup();

      DeleteWorksheetRows();
    }

    protected override bool ProcessRow(RowStatus rowStatus)
    {
      BindingContainer.ClearExceptions();

      if (rowStatus.RowMode == RTBaseTable.RowMode.InsertOnly)
      {
        if (rowStatus.RowCache.Uploaded)
        {
          rowStatus.Status = RowStatus.OperationStatus.RecordAlreadyInserted;
          rowStatus.Message = RTResources.DeleteFlaggedRowsInsertRowError;
          return false;
        }

        rowStatus.Status = RowStatus.OperationStatus.Succeeded;
        return true;
      }

      // for update row, flag the row in the view object for deletion via BC
      if (!Table.SetModelRowOffset(false, rowStatus.RowCache))
      {
        rowStatus.Status = RowStatus.OperationStatus.RecordNotFound;
        rowStatus.Message = GetRecordNotFoundMessage(rowStatus);
        return false;
      }

      if (BindingContainer.HasExceptions)
      {
        rowStatus.Status = RowStatus.OperationStatus.Failed;
        rowStatus.Message = GetDefaultRowFailureMessage(rowStatus);
        rowStatus.Details = BindingContainer.GetSyncErrorMessages();
        BindingContainer.ClearExceptions();
        return false;
      }

      // flag row for deletion
      Table.RowDeleteAction.ActionBinding.Invoke(true, false);
      return true;
    }

    protected override int GetMaxRowsPayloadSizeLimit()
    {
      var numCols = Math.Max(Table.ColumnCollection.Columns.Count, 1);
      var maxRows = MaxDataCellsDefault / numCols;
      Logger.CommonLogger.LogVerbose("payload size max #rows: {0} (max #cells ({1}) / #cols ({2}))", maxRows, MaxDataCellsDefault, numCols);
      return maxRows;
    }

    protected override void PostProcessRow(RowStatus rowStatus)
    {
      base.PostProcessRow(rowStatus);

      // save the row boundaries for the rows to be deleted
      // we do this here after all processing is performed for the row
      if (rowStatus.Status != RowStatus.OperationStatus.Succeeded)
      {
        return;
      }

      int currentRow = rowStatus.SheetRow;
      int length = m_deleteEndRows.Count;
      if (length > 0 && m_deleteEndRows[length - 1] == currentRow - 1)
      {
        // combine contiguous rows into ranges
        m_deleteEndRows[length - 1] = currentRow;
      }
      else
      {
        // save begin and end of the row boundaries
        m_deleteStartRows.Add(currentRow);
        m_deleteEndRows.Add(currentRow);
      }
    }

    protected override bool ProcessRowFailure(RowStatus batchRow)
    {
      base.ProcessRowFailure(batchRow);
      return !AbortOnFail;
    }

    protected override BatchRowsHelper CreateBatchRowsList(int batchSize)
    {
      // construct the list of rows to process
      BatchRowsHelper batchRows = new BatchRowsHelper(this, BaseTable);

      for (int i = 0; i < batchSize; i++)
      {
        String payload = m_rangeRowCache != null ? m_rowCacheReader.GetColumnValue(0) as String : null;
        RowStatus rowStatus = new RowStatus(m_rowCacheReader.CurrentSheetRowIndex, new RowCache(payload));

        // if any records are marked for insert, then fire batch record actions
        if (rowStatus.RowMode == RTBaseTable.RowMode.InsertOnly)
        {
          batchRows.FireBatchActions = true;
        }

        // add row
        batchRows.BatchRows.Add(rowStatus);

        // move to the next row if not processed all rows
        if (++m_cRowsFlaggedOrChangedFound < m_cRowsFlaggedOrChanged)
        {
          m_rowCacheReader.CurrentRowIndex = m_rowCacheReader.CurrentRowIndex + 1;
        }
      }

      return batchRows;
    }

    protected override string GetDefaultRowFailureMessage(RowStatus rowStatus)
    {
      return ResourceManager.GetOverride("TABLE_DELETE_ROW_FAILURE");
    }

    protected override string GetDefaultRowSuccessMessage(RowStatus rowStatus)
    {
      // we don't want to repeat anything for each successful row since we're deleting rows
      return string.Empty;
    }

    protected override string DefaultRecordNotFoundMessage
    {
      get {
        return RTResources.DeleteFlaggedRowsRecordNotFound;
      }
    }

    /// <summary>
    /// Actually deletes worksheet rows.
    /// </summary>
    private void DeleteWorksheetRows()
    {
      if (m_deleteEndRows == null)
      {
        return;
      }

      var count = m_deleteEndRows.Count;
      if (count == 0)
      {
        return;
      }

      if (count == 1)
      {
        //e.g. = "2:2" or "2:6"
        var rows = m_deleteEndRows[0] - m_deleteStartRows[0] + 1;
        var offset = m_deleteStartRows[0] - Table.TableStartDataRow;
        Table.DeleteTableRows(offset, rows);
      }
      else
      {
        //e.g. = "3:3, 5:5, 8:8, 12:15" --> Multi Area Row Delete
        var allRowAddresses = new List<string>();
        for (int i = 0; i < count; i++)
        {
          var rowsAddress = m_deleteStartRows[i] + ":" + m_deleteEndRows[i];
          allRowAddresses.Add(rowsAddress);
        }
        var allRowsRange = Worksheet.GetRange(allRowAddresses);
        allRowsRange.Delete(ExcelDeleteShiftDirection.Up);
        RuntimeWorksheet.ChangeTracker.UpdateSheetSizeAndFixTooltips();
      }

      var currentSelection = ExcelApplication.Instance.Selection;
      var currentWorksheet = currentSelection?.Worksheet;
      if (currentSelection != null && Worksheet.Equals(currentWorksheet))
      {
        //Re-Select anchor cell of selected range
        currentSelection.Select();
      }
    }

  }
}
