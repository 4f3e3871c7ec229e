/*
 * Downloads a table's rows from the server-side model into its sheet range in batches of at most
 * MaxDataRows rows, either all rows or only the flagged rows. The constructor sizes the job and
 * builds per-column settings, and Download drives the loop. AppendMultiSyncRow positions the model
 * on each row and queues any pending multi-sync reads. FlushMultiSyncRowsToCache reads the
 * responses and fills writer buffers through FillRowData. FlushDataToSheet writes values, styles,
 * locks, list constraints and row-cache strings to the sheet. Two counters tie these steps
 * together: m_cRowsInCache (buffered rows) and m_cRowsFlushedToSheet (rows already written).
 */
using System;
using System.Collections.Generic;
using System.Text;

using Logger = oracle.adf.client.windows.common.logging.Logger;

using oracle.adf.client.windows.common;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.cache;
using oracle.adf.client.windows.excel.runtime.res;

namespace oracle.adf.client.windows.excel.runtime.uicomponent.table
{
  /// <summary>
  /// One instance serves a single download: Download nulls the readers and writers when it
  /// finishes, and the row counters are never reset for a second run.
  /// </summary>
  internal sealed class TableDownloadHelper
  {
    /// <summary>
    /// countFlaggedRows is used only for flagged-row downloads, where it sets how many times the
    /// download loop runs.
    /// </summary>
    public TableDownloadHelper(RTTableComponent table, RTTableComponent.DownloadType downloadType, int countFlaggedRows) 
    {
      m_downloadType = downloadType;
      // m_flaggedRowsOnly switches several later steps: range building, per-cell styling and
      // failure cleanup.
      m_flaggedRowsOnly = m_downloadType == RTTableComponent.DownloadType.DownloadFlaggedRows;
      m_cFlaggedRows = countFlaggedRows;
      m_table = table;
      m_deg = table as RTDataEntryGrid;

      m_sheet = table.m_diSheet.Worksheet;

      m_applyRangeLocking = m_table.m_diSheet.ApplyRangeLocking;

      m_rowCacheColumn = m_table.RowCacheSheetColumn;

      ExcelRangeArea area = m_table.GetNamedRangeArea();

      // The first data row is the first sheet row below the table header; FillRowData maps 0-based
      // table row n to sheet row m_sheetRowStart + n.
      m_sheetRowStart = area.SheetOriginRow + m_table.TableHeaderHeight;
      m_sheetColStart = area.SheetOriginColumn;
      m_sheetColEnd = area.SheetExtentColumn;

      if (m_flaggedRowsOnly)
      {
        // for flagged-row download, they're typically in sequential order,
        // but there is no guarantee.  To be safe, we use RowCount so 
        // that the various Sheet Range iterators will work, though we only
        // fetch Flagged Range's column values
        m_cRows = m_table.RowCount;
      }
      else
      {
        // Example: RowLimit 500 and the model reports 500 rows; the check below lowers m_cRows to
        // 499. A model count of 0 is left as 0.
        m_cRows = table.CountModelTableRows;

        // putting back the rows we take out when doing the download
        if (m_cRows > 0 && m_cRows == table.RowLimit)
        {
          m_cRows--;
        }
      }

      // ensure proper row mode is set so utilities set constraints correctly
      if (m_downloadType == RTTableComponent.DownloadType.DownloadForInsert)
      {
        // The row mode set here is also recomputed in ClearAndResizeNamedRange when it clears list
        // constraints. Flagged downloads later overwrite it per row from each row's cache.
        m_table.ColumnCollection.RowMode = RTTableComponent.RowMode.InsertOnly;
      }
      else
      {
        m_table.ColumnCollection.RowMode = RTTableComponent.RowMode.UpdateOnly;
      }

      // The order matters: InitMaxDataRows divides by the column count that
      // InitColumnOptimizations produces.
      InitColumnOptimizations();
      InitMaxDataRows();
    }

    public override string ToString()
    {
      // The same text is the prefix of the log lines in AppendMultiSyncRow and is passed to
      // ClearWorksheetFilters.
      return string.Format("{0}.{1}", m_table.Id, m_downloadType);
    }

    public void Download()
    {
      // Only the plain Download of a data entry grid with at least one row calls
      // EnsureRowIdForCurrentModelRow.
      if (m_downloadType == RTTableComponent.DownloadType.Download && m_deg != null)
      {
        if (m_cRows > 0)
        {
          m_deg.EnsureRowIdForCurrentModelRow();
        }
      }
      else if (m_flaggedRowsOnly && m_rowCacheColumn == 0)
      {
        // cache column not available, abort flagged rows download
        return;
      }

      m_table.m_diSheet.BindingContainer.ClearExceptions();
      
      m_table.DIWorksheet.ClearWorksheetFilters(ToString());

      ExcelApplication app = ExcelApplication.Instance;
      bool flagCalc = false;
      bool flagScr = false;

      // A multi-sync batch is opened before the loop so AppendMultiSyncRow can queue requests.
      // FlushMultiSyncRowsToCache closes and reopens it, and the finally block closes the last
      // one.
      m_table.m_diSheet.BindingContainer.BeginMultiSync(true);
      List<MultiSyncRow> listMultiSyncRows = new List<MultiSyncRow>();

      RTDataEntryGrid deg = m_table as RTDataEntryGrid;
      DEGAttributeDataCache cacheMgr = null;

      // A full download clears all cached attribute data and row errors. A flagged download keeps
      // them and clears only each flagged row's attribute data, inside AppendMultiSyncRow.
      if (deg != null)
      {
        cacheMgr = deg.AttributeDataCache;
        if (!m_flaggedRowsOnly)
        {
          // in FlaggedRows download scenarios, we don't clear cache for everything
          if (cacheMgr != null)
          {
            cacheMgr.ClearAllCachedData();
          }

          deg.RowErrorsCache.ClearAllErrors();
        }
      }

      try
      {
        // The previous calculation and screen-updating states are recorded so the finally block
        // restores only what was switched off here.
        if (flagCalc = m_sheet.EnableCalculation)
        {
          m_sheet.EnableCalculation = false;
        }

        if (flagScr = app.ScreenUpdating)
        {
          app.ScreenUpdating = false;
        }

        // ensure the table has a named range with space for all rows to download
        // caller's responsibility to resize the data table for
        // flagged-rows-download operations, since it won't know how many rows
        // it will have
        if (!m_flaggedRowsOnly)
        {
          // Flagged downloads skip the resize and write only into rows that already exist.
          ClearAndResizeNamedRange();
        }

        InitRangeIterators();

        // In flagged mode the loop runs once per flagged row. Rows AppendMultiSyncRow skips add
        // nothing to the list, so a batch can hold fewer rows than loop passes.
        int cDataOperations = m_flaggedRowsOnly ? m_cFlaggedRows : m_cRows;

        for (int iDataOperation = 0; iDataOperation < cDataOperations; iDataOperation++)
        {
          AppendMultiSyncRow(iDataOperation, listMultiSyncRows, cacheMgr);

          // flush rows to cache sheet and then to current sheet if rows in cache
          // reach the max cache depth
          int cRowsToWrite = m_cRowsInCache;

          // Buffered rows plus queued rows decide when to flush. Example: MaxDataRows 400, 390
          // buffered and 10 queued gives 400, which triggers both flushes.
          cRowsToWrite += listMultiSyncRows.Count;

          if (cRowsToWrite >= MaxDataRows)
          {
            // The queued responses must be read into the writers first; FlushDataToSheet writes
            // only rows already counted in m_cRowsInCache.
            FlushMultiSyncRowsToCache(listMultiSyncRows);

            FlushDataToSheet();

            // When doing this screen update toggling, we need to know ahead
            // of time when the end of the FlushDataToSheet will hit the 
            // spot where ScreenUpdating should be restored to true
            //
            // We then flip the ScreenUpdating flag while we're there, so that 
            // the screen will up updated with all rows (if we do the update 
            // always, it causes lots of flicker while downloading).  However
            // per msdn, we should re-disable the ScreenUpdating flag once 
            // there is more work left to do, or the screen updates take 
            // forever
            if (m_cRows != MaxDataRows && flagScr && m_cRowsFlushedToSheet == MaxDataRows)
            {
              flagScr = false;
              app.ScreenUpdating = true;
            }
          }

          m_table.SetDetailProgressValue(iDataOperation + 1, cDataOperations);
        } //~ downloading loop

        // Screen updating was turned on mid-loop, so it is switched off again before the final
        // flush. Setting flagScr makes the finally block turn it back on afterward.
        if (!flagScr && app.ScreenUpdating)
        {
          flagScr = true;
          app.ScreenUpdating = false;
        }

        // flush last few accumulated rows
        FlushMultiSyncRowsToCache(listMultiSyncRows);

        FlushDataToSheet();
      }
      catch (Exception e)
      {
        // A full download removes the rows that were added but not written. A flagged download
        // leaves the sheet as is, as CleanupFailedDownload explains.
        CleanupFailedDownload();
        
        // XmrException passes through unchanged; any other exception is wrapped in a
        // DownloadFailedException.
        if (e is XmrException) throw;
      
        throw new RTErrors.DownloadFailedException(e);
      }
      finally
      {
        // The finally block runs on success and on failure. It drops range trackers and writers,
        // restores calculation and screen updating, and closes the open multi-sync batch.
        DisposeCacheData();

        this.m_flaggedRowCacheReader = null;
        this.m_rowCacheWriter = null;
        this.m_dataWriter = null;

        if (flagCalc)
        {
          m_sheet.EnableCalculation = true;
        }

        if (flagScr)
        {
          flagScr = false;
          app.ScreenUpdating = true;
        }

        m_table.m_diSheet.BindingContainer.EndMultiSync();
      }
    }

    #region API to TableOptimizationsHelper

    /// <summary>
    /// Maximum number of data rows written to the sheet in one flush
    /// </summary>
    private int MaxDataRows
    {
      // Set once by InitMaxDataRows in the constructor and never changed afterward.
      get
      {
        return m_maxDataRows;
      }
    }

    /// <summary>
    /// Queues column-wide style, lock and list-constraint ranges for the rows now buffered, one
    /// range per column. Row-specific settings are queued cell by cell from FillRowData instead.
    /// </summary>
    private void AppendColumnStylesLockedListConstraints()
    {
      if (m_flaggedRowsOnly)
      {
        // the multi-area flagged row ranges don't work with the construct down
        // below, so we'll do individual-cell styling in FillRowData() instead
        return;
      }
      
      // This must run before FlushDataToSheet adds the buffered rows to m_cRowsFlushedToSheet.
      // Example: start row 5, 400 rows flushed and 400 buffered gives sheet rows 405 to 804.
      int iSheetRowStart = m_sheetRowStart + m_cRowsFlushedToSheet;
      int iSheetRowEnd = iSheetRowStart + (m_cRowsInCache - 1);

      for (int iColOpt = 0; iColOpt < m_helper.ColumnOptimizations.Length; iColOpt++)
      {
        ColumnOptimization colOpt = m_helper.ColumnOptimizations[iColOpt];
        if (colOpt == null) continue;

        // because in this row, the current style/locked/constraint was already set as a batch of cells,
        // we only need to put in the status of this row when none of the non-row-specific are in this row
        // therefore, the set of possibilities are:
        // - column and row are not the same style/locked/constraint
        //    -> we will add individual cell style/locked/constraint from FillRowData
        // - column and row are the same style/locked/constraint, then the column all get the style in one go
        //    -> this row doesn't need anything additional
        // - column are the same style/locked/constraint, then the column all get the style in one go
        //    -> this row give the style to all the cells in the row
        if (!colOpt.IsStyleRowSpecific)
        {
          m_helper.AppendStyleRange(colOpt.Style, colOpt.SheetColumn, iSheetRowStart, iSheetRowEnd);
        }

        // Locks are queued only when the sheet applies range locking, the same rule the per-cell
        // path follows.
        if (m_applyRangeLocking && !colOpt.IsLockedRowSpecific)
        {
          m_helper.AppendLockedRange(colOpt.Locked, colOpt.SheetColumn, iSheetRowStart, iSheetRowEnd);
        }

        if (colOpt.IsList && !colOpt.IsListConstraintRowSpecific)
        {
          // constrain to this row group 
          m_helper.AppendListRange(colOpt.CellComponent as RTList, colOpt.SheetColumn, iSheetRowStart, iSheetRowEnd);
        }
      }
    }

    #endregion API to TableOptimizationsHelper

    private void ClearAndResizeNamedRange()
    {
      // The stored data row count is the named range height minus the header. Example: a 12-row
      // range with a 2-row header stores 10 data rows.
      int cTableStoredDataRows = m_table.GetNamedRangeArea().CountRows - m_table.TableHeaderHeight;

      // Example: 10 stored rows and 6 to download deletes 4 table rows starting at table row 6.
      if (cTableStoredDataRows > m_cRows)
      {
        // excess existing rows need to be freed when less rows to download
        m_table.DeleteTableRows(m_cRows, cTableStoredDataRows - m_cRows);
      }
      else if (cTableStoredDataRows < m_cRows)
      {
        ExcelRange rng;

        // more rows being downloaded than there are rows in table's 
        // named range
        rng = m_sheet.GetRange(m_sheetRowStart, m_sheetColStart, m_sheetRowStart + (m_cRows - 1), m_sheetColEnd);
        // Example: 10 stored rows and 15 to download inserts 5 rows through GrowSheetTableData.
        GrowSheetTableData(rng, m_cRows - cTableStoredDataRows);
      }

      // With no rows to download, the table is marked as showing a placeholder row.
      m_table.IsPlaceholderRow = m_cRows == 0;

      // clear out all column's listconstraints as they're no longer valid,
      // since we're about to refetch all our rows of data

      // just default the last row to the first row if there are no rows
      int sheetCurrentEndRow = m_cRows == 0 
        ? m_sheetRowStart
        : m_sheetRowStart + (m_cRows - 1);
      
      // This repeats the row-mode choice made in the constructor so the clearing covers the same
      // mode the download writes.
      RTTableComponent.RowMode mode =
        m_downloadType == RTTableComponent.DownloadType.DownloadForInsert ? RTTableComponent.RowMode.InsertOnly : RTTableComponent.RowMode.UpdateOnly;

      // if none of the table columns have list constraints, this is a no op
      m_helper.ClearDegListConstraints(m_table, mode, m_sheetRowStart, sheetCurrentEndRow);
    }

    /// <summary>
    /// Removes the table rows past the last one written to the sheet, so a later retry starts from
    /// the same layout. Any failure here is wrapped in UnexpectedTableFailureException with the
    /// table id.
    /// </summary>
    private void CleanupFailedDownload()
    {
      if (m_flaggedRowsOnly)
      {
        // in flagged rows only scenario, we should not remove rows, since one of the
        // cached rows could partially succeed and committing the cache depends 
        // on the correct rowcache data being there
        return;
      }

      try
      {
        // IMPORTANT:  this strategy is permissible because at the moment, 
        // the attribution assumption will result in a single ADFM model row being
        // downloaded to a sheet row.  We always go from the top row of the current
        // table data range to the bottom.  Theoretically, we may exit the download
        // loop before the last row is written to the cache sheet (thus leaving a row
        // of model data in memory to be flushed to the sheet later).
        //
        // IT IS VERY IMPORTANT TO KNOW THAT IF ADFM BINDING ATTRIBUTION DOES EVER CHANGE TO 
        // BE A | n:1 RATIO, THEN THIS CLEANUP STRATEGY WILL NO LONGER BE VALID, AND 
        // WILL NEED TO BE RECONSIDERED
        //
        // if we exit the loop before a row is flushed to the sheet,
        // we can determine how many rows were flushed to the sheet in 
        // this current operation, and remove the extra rows that were added
        // to the table.  this way, the user is back where they were before the
        // download, and so if the failure is resolved, they can attempt
        // to download again.
        int totalTableRowCount = (m_table.GetNamedRangeArea().CountRows - m_table.TableHeaderHeight);
        
        // Rows already written stay. Example: 15 data rows in the range and 400 of them? No: with
        // 15 rows in the range and 8 written, rows 8 to 14 are deleted.
        int iRowOffsetStart = m_cRowsFlushedToSheet;
        int cRowsToDelete = totalTableRowCount - iRowOffsetStart;
        Logger.CommonLogger.LogVerbose("cleaning up download operation; deleting {0} rows starting at {1}",
          cRowsToDelete, iRowOffsetStart);
        m_table.DeleteTableRows(iRowOffsetStart, cRowsToDelete);
        
        // - remove the rowoffset so it does not miss any rows the next time we try to read again
        this.m_table.RowOffset = this.m_cRowsFlushedToSheet > 0 
          ? this.m_cRowsFlushedToSheet 
          : -888888888;
      }
      catch (Exception e)
      {
        string id = (m_table != null) ? m_table.Id : string.Empty;
        throw new RTErrors.UnexpectedTableFailureException(e, id);
      }
    }

    private void DisposeCacheData()
    {
      // Called after every flush, whether it succeeds or fails, and at the end of Download.
      // Buffered rows that were not written are dropped, and the helper's range trackers are
      // emptied.
      m_cRowsInCache = 0;

      m_helper.ClearRangeTrackers();
    }

    /// <summary>
    /// fill iTableRow with the current value of the table's data range.  this is called
    /// assumnig that the model cursor is positioned at the corresponding row, so the
    /// calling function must take care of updating the model offset
    /// </summary>
    /// <param name="iTableRow"></param>
    private void FillRowData(int iTableRow)
    {
      // row range is 0-based, but sheetRow is a 1-based index
      int sheetRow = m_sheetRowStart + iTableRow;

      if (m_rowCacheWriter != null)
      {
        // ensure that proper sheet row is explicitly set for this sheet to 
        // align cache with the table's sheet range
        m_rowCacheWriter.CurrentSheetRowIndex = sheetRow;

        // Column 0 of the row-cache writer holds the row's cache string. It is buffered here and
        // written by FlushDataToSheet, except in insert downloads, which overwrite that column in
        // bulk.
        m_rowCacheWriter.SetColumnValue(0, m_table.GetRowCacheDataForDownload(iTableRow));
      }

      m_dataWriter.CurrentSheetRowIndex = sheetRow;

      // Writer column i is the i-th visible column in sheet order, the same order GetDownloadRange
      // and GetDownloadFlaggedRowsRange use to build the data range.
      int cCols = m_helper.ColumnOptimizations.Length;

      for (int i = 0; i < cCols; i++)
      {
        object value;

        ColumnOptimization degColOpt = m_helper.ColumnOptimizations[i];

        // A row-specific column takes its value from the cell component's model data when there is
        // a component, and otherwise falls back to the column value.
        if (degColOpt.IsValueRowSpecific)
        {
          // row specific value, get it from binding data
          if (degColOpt.CellComponent != null)
          {
            value = degColOpt.CellComponent.ModelData;
          }
          else
          {
            value = degColOpt.Value;
          }
        }
        else
        {
          // column value
          value = degColOpt.Value;
        }

        m_dataWriter.SetColumnValue(i, value);

        AppendCellStyleLockedListConstraint(sheetRow, degColOpt);
      }

      // Each row filled here is counted until FlushDataToSheet writes it and resets the count
      // through DisposeCacheData.
      m_cRowsInCache++;
    }

    /// <summary>
    /// Writes all buffered rows in a fixed order: column-wide ranges, styles and locks, values,
    /// row-cache strings, then list constraints. Only after all of that is the flushed-row count
    /// advanced.
    /// </summary>
    private void FlushDataToSheet()
    {
      // An empty buffer returns before any sheet call, so the calls after the download loop are
      // harmless when nothing is pending.
      if (m_cRowsInCache == 0) return; // nothing to do

      bool flagScr = false;
      ExcelApplication app = ExcelApplication.Instance;
      
      try
      {
        if (flagScr = app.ScreenUpdating)
        {
          app.ScreenUpdating = false;
        }

        // flush both the model data range's current and global styles
        AppendColumnStylesLockedListConstraints();

        // excel's internal operations are slow on a per-cell basis,
        // so applying styles/locked together
        m_helper.ApplyStylesAndLocked();

        // The data writer fills the buffered cells with the values that FillRowData set.
        m_dataWriter.Flush();

        if (m_downloadType == RTTableComponent.DownloadType.DownloadForInsert)
        {
          // for insertOnly download, we must write the "I" update type to all rows we've
          // added to this point
          if (m_rowCacheColumn > 0 && m_cRowsInCache > 0)
          {
            // The range starts at the first unwritten sheet row and spans the buffered rows.
            // Example: start 5, 400 written, 50 buffered gives rows 405 to 454.
            ExcelRange rngRowCacheColumn = TableOptimizationsHelper.GetColumnRange(m_sheet,
              m_rowCacheColumn, m_sheetRowStart + m_cRowsFlushedToSheet, m_cRowsInCache);

            RowCache cache = new RowCache();  // empty cache = inserted row

            // write row cache update type 'I' to row cache column for all cached rows
            rngRowCacheColumn.Value2 = cache.GetCacheString();
          }
        }
        else if (m_rowCacheWriter != null)
        {
          m_rowCacheWriter.Flush();
        }

        // flush anything that was not flushed before due to
        // not filling a full cache between ADFM rowset fetches
        m_helper.ConstrainLists();

        // This is reached only when every step above succeeded, so CleanupFailedDownload never
        // keeps rows that were only partly written.
        m_cRowsFlushedToSheet += m_cRowsInCache;
      }
      catch (Exception e)
      {
        // Any failure while writing is wrapped with the table id. The finally block still drops
        // the buffered rows.
        throw new RTErrors.ComponentWriteDataToSheetErrorException(e, m_table.Id);
      }
      finally
      {
        DisposeCacheData();

        if (flagScr)
        {
          app.ScreenUpdating = true;
        }
      }
    }

    /// <summary>
    /// for each row in list, read the proper number of multi sync responses and 
    /// fill the table's data range with the model values.  throws an exception if a row
    /// was not found, or if an exception was thrown by the adfm server
    /// </summary>
    /// <param name="listMultiSyncRows"></param>
    private void FlushMultiSyncRowsToCache(List<MultiSyncRow> listMultiSyncRows)
    {
      // Closes the batch opened in Download or at the end of the previous call, so the queued
      // responses can be read in the same order the rows were added.
      m_table.m_diSheet.BindingContainer.EndMultiSync();

      foreach (MultiSyncRow bulkRow in listMultiSyncRows)
      {
        int iTableRow = bulkRow.iTableRow;

        bool operationOK = true;
        List<SyncErrorMessage> errorsFromServer = null;

        // Each row reads exactly the number of responses it queued. The first unreadable response,
        // or the first response carrying exceptions, stops the reads for that row.
        for (int iRead = 0; iRead < bulkRow.cReads; iRead++)
        {
          BindingContainer bc = m_table.m_diSheet.BindingContainer;

          // read a multi-sync response
          if (!bc.ReadNextMultiSyncResponse())
          {
            Logger.CommonLogger.LogVerbose(
              "failed to read a multisync response during download; row: {0} iRead: {1}",
              iTableRow, iRead);
            operationOK = false;

            break;
          }
          else if (bc.HasExceptions)
          {
            Logger.CommonLogger.LogVerbose(
              "read a multisync response during download, errors detected; row: {0} iRead: {1}",
              iTableRow, iRead);

            operationOK = false;
            errorsFromServer = bc.GetSyncErrorMessages();

            break;
          }
        }

        // if all operations were successful, fill the cache rows 
        // and populate the data range, otherwise
        // handle failure states
        if (operationOK)
        {
          // The model cursor is moved back to this row before FillRowData reads its values.
          m_table.SetRowOffset(iTableRow);
          FillRowData(iTableRow);
        }
        else
        {
          // The first failing row ends the whole batch. Rows after it in the list are never read,
          // and the exception goes to Download's catch block.
          ProcessFailedRow(iTableRow, errorsFromServer);

          string msg = SyncErrorMessage.PackMessageList(errorsFromServer);
          Logger.CommonLogger.LogVerbose("row failure for table row: {0} ({1})", iTableRow, msg);

          // Server messages, when present, are packed into the inner exception's text; otherwise
          // an exception without a message is thrown.
          RTErrors.DownloadFailedException ex = errorsFromServer != null
            ? new RTErrors.DownloadFailedException(new Exception(msg))
            : new RTErrors.DownloadFailedException();

          throw ex;
        }
      }

      // reuse the list in a re-entrant manner so as to minimize memory allocations 
      m_table.m_diSheet.BindingContainer.BeginMultiSync(true);
      listMultiSyncRows.Clear();
    }

    /// <summary>
    /// Handles a failed row: writes good rows, records table errors and, in flagged mode, writes
    /// per-row status.
    /// </summary>
    private void ProcessFailedRow(int iTableRow, List<SyncErrorMessage> errors)
    {
      // flush rows we have successfully gotten so far to the cache
      FlushDataToSheet();

      // set error labels on the flagged column cell (or download detail if EC page)
      m_table.SetTableErrors(GetErrorLabelForOperation(), errors);

      // for flagged-rows-only downloads, set the row status message into status column
      // as well as optionally into row cache at column data

      if (m_flaggedRowsOnly)
      {
        // In flagged mode the failed row's status cell always gets the failure message. The row's
        // error details and cache are written only when the server returned messages.
        int sheetRow = iTableRow + m_sheetRowStart;

        string cellStatusMsg = RTWorkbookContext.OverrideResources.GetString(
          "TABLE_DOWNLOAD_ROW_FAILURE");

        WriteStatusCell(sheetRow, cellStatusMsg);

        if (errors != null && errors.Count > 0)
        {
          RowCache cache = WriteRowErrorDetails(sheetRow, cellStatusMsg, errors);

          WriteRowCacheCell(sheetRow, cache);
        }
      }
    }

    /// <summary>
    /// Does nothing when the grid's status column index is 0; see WriteRowCell.
    /// </summary>
    private void WriteStatusCell(int sheetRow, string cellStatusMsg)
    {
      // write the status message into the status column cell
      WriteRowCell(sheetRow, m_deg.StatusColumnSheetIndex, cellStatusMsg);
    }

    private RowCache WriteRowErrorDetails(int sheetRow, string cellStatusMsg, List<SyncErrorMessage> errors)
    {
      // position the cursor on the current row - the status column is row flag column
      // so it must contain a valid row cache
      m_flaggedRowCacheReader.CurrentSheetRowIndex = sheetRow;

      // read the current row cache string 
      string cacheString = m_flaggedRowCacheReader.GetColumnValue(0) as string;

      RowCache cache = new RowCache(cacheString);

      // An unreadable cache string means no error details are stored. The null return makes
      // WriteRowCacheCell skip the row.
      if (cache.IsInvalidCacheString)
      {
        Logger.CommonLogger.LogVerbose("invalid row cache string for sheet row: {0} ({1})", sheetRow, cacheString);
        return null;
      }

      // build a new row status with the this message and the sheetRow number
      // which differs from TableBatchResponseHandler in where rows could be in
      // the existing model data or not at all
      RowStatus rowStatus = new RowStatus(sheetRow, cache);
      rowStatus.Status = RowStatus.OperationStatus.Failed;
      rowStatus.Message = cellStatusMsg;
      rowStatus.Details = errors;

      // create a new writer and cache the row
      TableRowErrorsCacheWriter cacheWriter = m_deg.RowErrorsCache.CreateNewWriter(1);

      cacheWriter.CacheRowSyncErrors(rowStatus);

      cacheWriter.Flush();

      return cache;
    }

    private void WriteRowCacheCell(int sheetRow, RowCache rowCache)
    {
      if (rowCache == null)
      {
        return;
      }
      
      // write the updated cache back to the cell
      WriteRowCell(sheetRow, m_deg.RowCacheSheetColumn, rowCache.GetCacheString());
    }

    /// <summary>
    /// A sheetCol of 0 means the column does not exist, so nothing is written.
    /// </summary>
    private void WriteRowCell(int sheetRow, int sheetCol, string cellValue)
    {
      if (sheetCol == 0)
      {
        // not looking into row cache or not performing row operation
        return;
      }

      ExcelRange cell = m_sheet.GetCell(sheetRow, sheetCol);

      // write the back status message cache entry
      cell.Value2 = cellValue;
    }

    /// <summary>
    /// Inserts numRowsToInsert whole rows at the top of the data range, pushing existing rows down.
    /// The row just below the new block, which was the first data row, is then copied into every
    /// new row.
    /// </summary>
    private void GrowSheetTableData(ExcelRange dataRange, int numRowsToInsert)
    {
      int rowStart = dataRange.SheetRow;
      // Example: data starts at row 5 and 3 rows are needed, so rows 5 to 7 are inserted, the old
      // row 5 moves to row 8, and row 8 is copied into rows 5 to 7.
      int rowEnd = dataRange.SheetRow + (numRowsToInsert - 1);

      // add new rows at end of named range
      ExcelRange rngNewRows = m_sheet.GetRowsRange(rowStart, rowEnd);

      // bug 6027662 - correctly copy all the cells below existing cells to the new cells
      rngNewRows.Insert(ExcelInsertShiftDirection.ShiftDown);

      // select the inserted rows after inserting
      rngNewRows = m_sheet.GetRowsRange(rowStart, rowEnd);

      // bug 6464252 - copying rows with selection rather than as a rows range,
      // just copying the last row down into all the new rows
      ExcelRange rngLastRow = m_sheet.GetRowRange(rowEnd + 1);

      rngLastRow.Copy(rngNewRows);
    }

    /// <summary>
    /// Builds one ColumnOptimization per visible column, ordered by sheet column, and creates the
    /// helper sized to that count.
    /// </summary>
    private void InitColumnOptimizations()
    {
      // ensure row list caches are initialized with current or global values, depending on rowMode
      if (m_deg != null)
      {
        // List caches are set up for every row mode, because flagged downloads can switch row mode
        // row by row.
        m_deg.InitializeListCaches(RTTableComponent.RowMode.All);
      }

      SortedList<int, RTColumn> sortedKeys = new SortedList<int, RTColumn>();

      foreach (RTColumn col in m_table.ColumnCollection.Columns)
      {
        if (!col.IsVisible) continue; // across all rows

        int colIndex = col.SheetOriginColumn;

        // outputs ordered by sheet order when there are indenting
        // columns
        sortedKeys.Add(colIndex, col);
      }

      int order = 0;

      m_helper = new TableOptimizationsHelper(m_table, sortedKeys.Count);

      foreach (RTColumn col in sortedKeys.Values)
      {
        ColumnOptimization colOpt = new ColumnOptimization(col);

        m_helper.ColumnOptimizations[order++] = colOpt;

        // A full download registers a range name up front for each list column whose constraint is
        // column-wide; AppendListRange later uses it.
        if (!m_flaggedRowsOnly && colOpt.IsList && !colOpt.IsListConstraintRowSpecific)
        {
          // create unique range name for each list constraint in this range
          m_helper.GetListRangeName(colOpt.CellComponent as RTList);
        }
      }
    }

    /// <summary>
    /// Creates the writers (and, in flagged mode, the reader) that the download loop uses. It runs
    /// after ClearAndResizeNamedRange so the ranges match the resized table.
    /// </summary>
    private void InitRangeIterators()
    {
      ExcelRange rng = null;

      if (m_flaggedRowsOnly)
      {
        // The flagged range is the flagged column's data cells that hold constant values, one cell
        // per flagged row and possibly split into several areas.
        m_flaggedRange = m_deg.FlaggedColumn.GetDataCellsWithConstantValues();

        // IMPORTANT:  cursor movement between ranges is calculated from
        // sheet indexes, not from the range relative index (which is often
        // zero-based), so we need to move the range relative index
        // so that both sheets will align
        ExcelRange rngCache = m_flaggedRange.GetOffset(0,
          this.m_rowCacheColumn - m_deg.FlaggedColumn.SheetOriginColumn);
        
        // we will read only a fixed number of flagged rows as they're downloaded
        m_flaggedRowCacheReader = new ExcelRangeReader(rngCache, MaxFlaggedRows);
        // In flagged mode the same offset range is used to read cache strings and to write them
        // back.
        m_rowCacheWriter = new ExcelRangeWriter(rngCache, MaxDataRows);

        rng = GetDownloadFlaggedRowsRange();
      }
      else
      {
        // these calcs are expensive, so there is no point in initializing
        // the range if we have no rows
        if (m_downloadType == RTTableComponent.DownloadType.Download
          && m_rowCacheColumn > 0 && m_cRows > 0)
        {
          ExcelRange rngCache = TableOptimizationsHelper.GetColumnRange(m_sheet,
            m_rowCacheColumn, m_sheetRowStart, m_cRows);
          
          m_rowCacheWriter = new ExcelRangeWriter(rngCache, MaxDataRows);
        }
          
        rng = GetDownloadRange();
      }

      if (rng != null)
      {
        // The data writer exists only when a download range exists; with no rows or no visible
        // columns it is never created.
        m_dataWriter = new ExcelRangeWriter(rng, MaxDataRows, 0L);
      }
    }

    /// <summary>
    /// Sets the batch size so one flush touches about MaxDataCells cells.
    /// </summary>
    private void InitMaxDataRows()
    {
      // use the same method of max rows calculation
      int cCols = m_helper.ColumnOptimizations.Length;

      // avoids / zero on the computation when a doc has no columns
      if (cCols == 0) cCols = 1;

      int maxCells = MaxDataCells;

      //Order of Operations: ColumnOptimizations (Seed)--> MaxDataRows
      if (cCols > maxCells)
      {
        // there will be at least one multi-sync per two rows, so we need to
        // cycle the cache after every row in this case
        m_maxDataRows = 1;
      }
      else
      {
        // note that this value will be the actual value if only a tiny number
        // of rows are being downloaded
        m_maxDataRows = maxCells / cCols;
      }

      if (Logger.CommonLogger.IsVerbose)
      {
        string msg = string.Format("setting MaxDataRows to {0}, MaxDataCells = {1}, cCols = {2}, table = {3}",
        m_maxDataRows, maxCells, cCols, m_table.Id);

        Logger.CommonLogger.LogVerbose(msg);
      }
    }

    //Method is used to get the correct string for the downlad type
    private string GetErrorLabelForOperation()
    {
      // Chooses the resource text for the table-level error label from the download type. An
      // unknown type throws ArgumentOutOfRangeException.
      switch (m_downloadType)
      {
        case RTTableComponent.DownloadType.Download:
          return RTWorkbookContext.OverrideResources.GetString("TABLE_DOWNLOAD_FAILURE");

        case RTTableComponent.DownloadType.DownloadFlaggedRows:
          return RTWorkbookContext.OverrideResources.GetString("TABLE_DOWNLOAD_FLAGGED_FAILURE");

        case RTTableComponent.DownloadType.DownloadForInsert:
          return RTWorkbookContext.OverrideResources.GetString("TABLE_DOWNLOAD_FOR_INSERT_FAILURE");

        default:
          throw new ArgumentOutOfRangeException("download type",
            "unexpected download operation type: " + m_downloadType);
      }
    }

    /// <summary>
    /// Queues per-cell style, lock and list constraint for one cell. It covers what
    /// AppendColumnStylesLockedListConstraints leaves out: row-specific settings, and every setting
    /// in flagged mode, where rows are sparse.
    /// </summary>
    private void AppendCellStyleLockedListConstraint(int sheetRow, ColumnOptimization colOpt)
    {
      if (m_flaggedRowsOnly || colOpt.IsStyleRowSpecific)
      {
        string curStyle = colOpt.Style;

        // The log line is written only for row-specific styles, not for every flagged-mode cell.
        if (Logger.CommonLogger.IsVerbose && colOpt.IsStyleRowSpecific)
        {
          string msg = String.Format("TableDownloadHelper.FillRowData: cell[{0},{1}] style = {2}",
            sheetRow, colOpt.SheetColumn, curStyle);
          Logger.CommonLogger.LogVerbose(msg);
        }

        // append current row cell and target sheet column style information 
        // to helper's per-column range tracker 
        m_helper.AppendStyleCell(curStyle, sheetRow, colOpt.SheetColumn);
      }

      if (m_applyRangeLocking)
      {
        // for flagged rows, we need to position the locks immediately
        // as they can be sparsed
        if (m_flaggedRowsOnly || colOpt.IsLockedRowSpecific)
        {
          // this column is or was styled for row locked, so set appropriately
          m_helper.AppendLockedCell(colOpt.Locked, sheetRow, colOpt.SheetColumn);
        }
      }

      if (colOpt.IsList)
      {
        // for flagged rows, we need to position the constraints immediately
        // as they can be sparsed
        if (m_flaggedRowsOnly || colOpt.IsListConstraintRowSpecific)
        {
          // link lists
          m_helper.AppendListCell(colOpt.CellComponent as RTList, sheetRow, colOpt.SheetColumn);
        }
      }
    }

    /// <summary>
    /// prepare the row data/caches as we're going through the multisync
    /// response loop, so that the overall downloads are fast
    /// </summary>
    /// <param name="listMultiSyncRows"></param>
    private void AppendMultiSyncRow(int iDownloadRow, List<MultiSyncRow> listMultiSyncRows, DEGAttributeDataCache attrCache)
    {
      // Flagged mode may return early and skip a row without queuing or filling it. Full mode
      // always handles the row.
      int iTableRow;

      // Requests counted before and after the model is positioned show how many responses this row
      // must read later.
      int iPreReadCount = m_table.m_diSheet.BindingContainer.CountMultiSyncRequests;

      if (m_flaggedRowsOnly)
      {
        // move the cache iterator cursor to the current appropriate relative index
        m_flaggedRowCacheReader.CurrentRowIndex = iDownloadRow;

        // get the rowcache string, if it can be deserialized
        string cacheString = m_flaggedRowCacheReader.GetColumnValue(0) as string;
        RowCache cache = new RowCache(cacheString);

        if (cache.IsInvalidCacheString)
        {
          Logger.CommonLogger.LogVerbose("{0} ignoring row: invalid row cache", this);
          return;  // invalid flag, no cache or incorrect column = not flagged
        }

        string rowRef = cache.RowRef;
        if (!string.IsNullOrEmpty(rowRef) && attrCache != null && attrCache.HasCachedAttributeData(rowRef))
        {
          // no point in leaving unused data in the data cache, since flagged row downloads are always performed
          // when the data in the row is stale
          attrCache.ClearCachedAttributeRowData(rowRef);
        }

        // Insert-only rows are skipped in flagged downloads.
        if (cache.RowMode == RTTableComponent.RowMode.InsertOnly)
        {
          Logger.CommonLogger.LogVerbose("{0} ignoring row: insert-only", this);

          // ignore insert-only rows, since flagged rows downloads don't
          // have a follow-up refresh operation
          return;
        }

        // however, the offset might not be valid, so we need to tell the
        // model to replace its cursor with the correct value
        if (!m_deg.SetModelRowOffset(true, cache))
        {
          Logger.CommonLogger.LogVerbose("{0} ignoring row: row position failed", this);

          // something went wrong positioning cursor
          return;
        }

        // Each flagged row takes the row mode stored in its cache, so the constraints match that
        // row.
        m_table.ColumnCollection.RowMode = cache.RowMode;

        // this offset is the 0-based index
        iTableRow = m_flaggedRowCacheReader.CurrentSheetRowIndex - m_sheetRowStart;
      }
      else
      {
        // the current download row is the table's data range
        iTableRow = iDownloadRow;

        // In a full download, download pass n is table row n. Positioning the model here may queue
        // multi-sync requests.
        m_table.SetModelRowOffset(iTableRow, true);
      }

      int iPostReadCount = m_table.m_diSheet.BindingContainer.CountMultiSyncRequests;

      if (iPreReadCount != iPostReadCount)
      {
        // cReads is the number of responses this row queued. Example: 3 requests before and 5
        // after gives 2 reads.
        MultiSyncRow i = new MultiSyncRow
                         {
                           cReads = iPostReadCount - iPreReadCount,
                           iTableRow = iTableRow
                         };

        listMultiSyncRows.Add(i);
      }
      else
      {
        // we didn't request a multisync field access
        // requery the component directly
        m_table.SetRowOffset(iTableRow);
        FillRowData(iTableRow);
      }
    }

    /// <summary>
    /// Returns the sheet area the data writer fills for a full download, or null when there are no
    /// rows or no visible columns.
    /// </summary>
    private ExcelRange GetDownloadRange()
    {
      // protect against excel.net split area assertions
      if (m_cRows == 0) return null;

      // don't force download if no columns are visible
      int cCols = m_helper.ColumnOptimizations.Length;

      if (cCols == 0) return null;

      // Despite its name, numRows is the last data sheet row. Example: start row 5 with 10 rows
      // gives row 14.
      int numRows = (m_sheetRowStart + m_cRows) - 1;

      // optimize if number of visible columns equals the number of cols in the table
      if (cCols == (m_sheetColEnd - m_sheetColStart + 1))
      {
        return m_sheet.GetRange(m_sheetRowStart, m_sheetColStart, numRows, m_sheetColEnd);
      }

      // Otherwise a multi-area range is built with one column strip per visible column, in the
      // same order as the writer columns.
      ExcelRangeTracker builder = new ExcelRangeTracker(ExcelRangeTracker.RangeType.ByColumn);

      // some number of visible cols contiguous with the key col on the left
      for (int i = 0; i < cCols; i++)
      {
        ColumnOptimization degColOpt = m_helper.ColumnOptimizations[i];

        builder.AppendRange(DataRangeKey, degColOpt.SheetColumn, m_sheetRowStart, numRows);
      }

      return builder.GetRange(DataRangeKey, m_sheet);
    }

    /// <summary>
    /// Returns the area covering the flagged rows in every visible column, or null when there are
    /// no flagged rows or no visible columns.
    /// </summary>
    private ExcelRange GetDownloadFlaggedRowsRange()
    {
      if (m_cFlaggedRows == 0) return null;

      // don't force download if no columns are visible
      int cCols = m_helper.ColumnOptimizations.Length;

      if (cCols == 0) return null;

      // ensure our iterators cover the necessary area
      //
      // if we have more columns to download than there 
      // are areas in the current download area, we have a mismatch;
      // add overlapping ranges
      if (m_flaggedRange.CountAreas < cCols)
      {
        // One contiguous flagged block with all table columns visible maps to a single rectangle
        // over those rows.
        if (m_flaggedRange.CountAreas == 1 && cCols == m_sheetColEnd - m_sheetColStart + 1)
        {
          // 1:1 optimization can be used
          ExcelRangeArea area = m_flaggedRange.Areas[0];

          return m_sheet.GetRange(area.SheetOriginRow, m_sheetColStart, area.SheetExtentRow, m_sheetColEnd);
        }

        // build a2*b2 range ourselves - based on the existing 
        // flagged-rows range and visible columns
        ExcelRangeTracker builder = new ExcelRangeTracker(ExcelRangeTracker.RangeType.ByColumn);

        foreach (ColumnOptimization colOpt in m_helper.ColumnOptimizations)
        {
          foreach (ExcelRangeArea area in m_flaggedRange.Areas)
          {
            // Each visible column gets one strip per flagged area, column by column, matching the
            // writer's column order.
            builder.AppendRange(DataRangeKey, colOpt.SheetColumn, area.SheetOriginRow, area.SheetExtentRow);
          }
        }

        return builder.GetRange(DataRangeKey, m_sheet);
      }

      // current flagged rows range is enough for column ranges,
      // so offset the flagged range to each visible column and
      // combine the results with a union
      List<ExcelRange> listRanges = new List<ExcelRange>(cCols);

      // Offsets are measured from the flagged column's sheet column. Example: flagged column 3 and
      // visible column 7 gives an offset of 4.
      int leftMostCol = m_deg.FlaggedColumn.SheetOriginColumn;

      foreach (ColumnOptimization degColOpt in m_helper.ColumnOptimizations)
      {
        // ensure ranges are correctly positioned
        int curCol = degColOpt.SheetColumn;

        if (curCol == leftMostCol)
        {
          listRanges.Add(m_flaggedRange);
        }
        else
        {
          int colOffset = curCol - leftMostCol;

          listRanges.Add(m_flaggedRange.GetOffset(0, colOffset));
        }
      }

      // The shifted copies are joined into one range in visible-column order.
      return ExcelApplication.Instance.Union(listRanges);
    }

    // class data
    private RTTableComponent m_table;

    /// <summary>
    /// Set only when the table is a data entry grid, and null otherwise. Flagged downloads and
    /// error writing rely on it.
    /// </summary>
    private RTDataEntryGrid m_deg;

    private ExcelWorksheet m_sheet;

    #region row/col tracking

    private int m_sheetRowStart;

    private int m_sheetColStart;
    private int m_sheetColEnd;

    private int m_cRows;
    private int m_maxDataRows;

    /// <summary>
    /// Rows filled into the writers but not yet written to the sheet; DisposeCacheData resets it to
    /// 0.
    /// </summary>
    private int m_cRowsInCache;
    /// <summary>
    /// Running total of rows written in this download. It locates the next block of sheet rows and
    /// decides which rows CleanupFailedDownload removes.
    /// </summary>
    private int m_cRowsFlushedToSheet;

    #endregion row/col tracking

    /// <summary>
    /// Key under which the range trackers collect the data-range areas.
    /// </summary>
    private const string DataRangeKey = "dataRange";

    /// <summary>
    /// Reads row-cache strings of flagged rows, so it exists only in flagged mode.
    /// </summary>
    private ExcelRangeReader m_flaggedRowCacheReader;
    private ExcelRangeWriter m_rowCacheWriter;
    private ExcelRangeWriter m_dataWriter;

    private TableOptimizationsHelper m_helper;

    private RTTableComponent.DownloadType m_downloadType;

    private bool m_flaggedRowsOnly;
    private int m_cFlaggedRows;
    private ExcelRange m_flaggedRange;

    private bool m_applyRangeLocking;
    // parallels m_cRows but records the position of the RowCache column
    private int m_rowCacheColumn;

    /// <summary>
    /// One queued table row and the number of multi-sync responses it must read in
    /// FlushMultiSyncRowsToCache.
    /// </summary>
    private struct MultiSyncRow
    {
      public int iTableRow;
      public int cReads;
    }

    /// <summary>
    /// Configuration
    /// </summary>
    private const int MaxDataCellsDefault = 4000;
    private const int MaxFlaggedRowsDefault = 1000;

    private const string ConfigGroup = "oracle.adf.client.windows.excel.runtime";
    private const string ConfigSection = "uicomponent.table.tabledownloadhelper";
    private const string ConfigKeyMaxDataCells = "MaxDataCells";
    private const string ConfigKeyMaxFlaggedRows = "MaxFlaggedRows";

    /// <summary>
    /// Defined maximum number of data cells that can be modified at one time, 4000 by default
    /// </summary>
    private static readonly int MaxDataCells = MaxDataCellsDefault;

    /// <summary>
    /// Defined maximum number of flagged rows read at one time, 1000 by default
    /// </summary>
    private static readonly int MaxFlaggedRows = MaxFlaggedRowsDefault;

    /// <summary>
    /// Replaces the defaults with configured values for this group and section when present, and
    /// otherwise keeps 4000 cells and 1000 flagged rows.
    /// </summary>
    static TableDownloadHelper()
    {
      MaxDataCells = ConfigurationUtils.GetItem(ConfigGroup, ConfigSection,
        ConfigKeyMaxDataCells, MaxDataCellsDefault);

      MaxFlaggedRows= ConfigurationUtils.GetItem(ConfigGroup, ConfigSection,
        ConfigKeyMaxFlaggedRows, MaxFlaggedRowsDefault);
    }
  }
}
