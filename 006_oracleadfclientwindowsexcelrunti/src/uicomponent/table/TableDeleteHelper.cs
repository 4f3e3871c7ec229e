/*
 * Deletes a table's flagged rows by running the grid's row delete action for each row through the
 * base class's batch processing, always without multi-sync. As statuses are written, succeeded
 * rows are gathered into contiguous sheet row ranges. FreeProperties then removes those ranges
 * from the worksheet once the run is over. A failed run makes the binding container repopulate.
 */
using System;
using System.Collections.Generic;
using System.Text;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.res;

namespace oracle.adf.client.windows.excel.runtime.uicomponent.table
{
    internal sealed class TableDeleteHelper : TableOperationHelper
    {
        private List<int> m_deleteStartRows;
        private List<int> m_deleteEndRows;

        /// <summary>
        /// Multi-sync is always off here, so SetMultiSyncRowStatus is never reached.
        /// </summary>
        public TableDeleteHelper(RTDataEntryGrid deg, RTComponentAction rtAction)
            : base(deg, rtAction, RTDataEntryGrid.Operation.DeleteFlaggedRows, false /*use multi-sync upload*/)
        {
        }

        /// <summary>
        /// Returns Succeeded without doing anything when deletion is disabled, no delete action is
        /// bound, or no rows are flagged. abortOnFail is true, so the first failed row ends the
        /// run.
        /// </summary>
        public RTAction.ActionResult DeleteFlaggedRows()
        {
            m_deg.ClearErrors(true);
            if (!m_deg.DeleteRowEnabled || m_deg.RowDeleteAction == null)
                return RTAction.ActionResult.Succeeded;

            int cRowsFlagged = m_deg.CountFlaggedRows;
            if ( cRowsFlagged == 0 )
                return RTAction.ActionResult.Succeeded;

            RTAction.ActionResult retVal = base.Run(m_deg.FlaggedColumn, cRowsFlagged, true);

            if ( retVal == RTAction.ActionResult.Failed )
            {
                m_diSheet.BindingContainer.Repopulate();
            }

            return retVal;
        }

        protected override void InitProperties()
        {
            base.InitProperties();
            m_deleteStartRows = new List<int>();
            m_deleteEndRows = new List<int>();
        }

        /// <summary>
        /// Rows are removed only after the base class has flushed its writers, so pending status
        /// and cache writes reach their rows before the sheet shifts up. The range lists are
        /// dropped even if the deletion throws.
        /// </summary>
        protected override void FreeProperties()
        {
            base.FreeProperties();
            try
            {
                DeleteWorksheetRows();
            }
            finally
            {
                m_deleteStartRows = null;
                m_deleteEndRows = null;
            }
        }

        /// <summary>
        /// An insert-only row that was never uploaded needs no server call and counts as deleted at
        /// once, while an uploaded one fails. Other rows are located in the model through their row
        /// cache. A missing record, pending exceptions or a failed delete action each make the row
        /// fail, and the container's sync errors are kept as details.
        /// </summary>
        protected override bool ProcessRow(RowStatus rowStatus)
        {
            // Clears any earlier exceptions so HasExceptions below reflects only this row.
            m_diSheet.BindingContainer.ClearExceptions();

            // only generate an error on an insert-only row if it's already been uploaded
            if (rowStatus.RowMode == RTTableComponent.RowMode.InsertOnly)
            {
                if (rowStatus.RowCache.Uploaded)
                {
                    rowStatus.Status = RowStatus.OperationStatus.RecordAlreadyInserted;
                    rowStatus.Message = RTErrors.ErrorDeleteFlaggedRowsInsertRow.Text;
                    return false;
                }
                else
                {
                    rowStatus.Status = RowStatus.OperationStatus.Succeeded;
                    return true;
                }
            }

            if (m_deg.SetModelRowOffset(true, rowStatus.RowCache)) 
            {
                if (m_diSheet.BindingContainer.HasExceptions || m_deg.RowDeleteAction.Invoke() != RTAction.ActionResult.Succeeded)
                {
                    rowStatus.Status = RowStatus.OperationStatus.Failed;
                    rowStatus.Message = GetDefaultRowFailureMessage(rowStatus);
                    rowStatus.Details = m_diSheet.BindingContainer.GetSyncErrorMessages();

                    m_diSheet.BindingContainer.ClearExceptions();
                    return false;
                }
                else
                {
                    rowStatus.Status = RowStatus.OperationStatus.Succeeded;
                    return true;
                }
            }
            else
            {
                rowStatus.Status = RowStatus.OperationStatus.RecordNotFound;
                rowStatus.Message = GetRecordNotFoundMessage(rowStatus);
                return false;
            }
        }

        protected override bool SetMultiSyncRowStatus(RowStatus rowStatus)
        {
            // we don't support multi-sync for the delete operation
            throw new NotSupportedException();
        }

        /// <summary>
        /// Rows arrive in ascending sheet order. A succeeded row that directly follows the last
        /// range extends it; any other succeeded row starts a new range. For example, rows 12, 13,
        /// 14 and 17 give the ranges 12 to 14 and 17 to 17.
        /// </summary>
        protected override void PostProcessRow(RowStatus rowStatus)
        {
            base.PostProcessRow(rowStatus);

            if (rowStatus.Status != RowStatus.OperationStatus.Succeeded)
                return;

            int sheetRow = rowStatus.SheetRow;
            int iRange = m_deleteEndRows.Count;
            if (iRange > 0 && sheetRow - 1 == m_deleteEndRows[iRange - 1])
            {
                m_deleteEndRows[iRange - 1] = sheetRow;
                return;
            }

            m_deleteStartRows.Add(sheetRow);
            m_deleteEndRows.Add(sheetRow);
        }

        /// <summary>
        /// Reads one row cache string per row, or null when there is no row cache column. The
        /// reader steps forward only while flagged rows remain, so it never moves past the last
        /// flagged cell. Any insert-only row in the batch turns the batch actions on.
        /// </summary>
        protected override void LookupBatchRows(int batchSize, List<RowStatus> batchRows)
        {
            for (int i = 0; i < batchSize; i++)
            {
                // Create a RowStatus object to be passed to ProcessRow
                String rowCache = (m_rangeRowCache == null) ? null : (m_rowCacheReader.GetColumnValue(0) as String);
                RowStatus rowStatus = new RowStatus(m_rowCacheReader.CurrentSheetRowIndex, new RowCache(rowCache));

                // We fire the begin/end batch actions based on the firstrow in the affected batch.
                // A batch is defined to be an insert-batch (begin/end batch actions are always supported), or a
                // row-update (begin/end batch actions may or may not yet be supported there)
                if (rowStatus.RowMode == RTTableComponent.RowMode.InsertOnly)
                {
                    m_fireBatchActions = true;
                }

                batchRows.Add(rowStatus);
                if (++m_cRowsFlaggedOrChangedFound < m_cRowsFlaggedOrChanged)
                {
                    m_rowCacheReader.CurrentRowIndex++;
                }
            }
        }

        protected override string GetDefaultRowFailureMessage(RowStatus rowStatus)
        {
            return RTWorkbookContext.OverrideResources.GetString("TABLE_DELETE_ROW_FAILURE");
        }

        protected override string DefaultRecordNotFoundMessage
        {
            get { return RTErrors.ErrorDeleteFlaggedRowsRecordNotFound.Text; }
        }

        /// <summary>
        /// A single range is deleted through the grid with a table-relative start; rows 12 to 14
        /// with the table starting at row 10 give start 2 and a count of 3. Several ranges are
        /// joined into one multi-area range, such as 12:14 and 17:17, and deleted in one call, so
        /// earlier deletions cannot shift the later addresses.
        /// </summary>
        private void DeleteWorksheetRows()
        {
            if (m_deleteEndRows == null)
                return;

            int cRanges = m_deleteEndRows.Count;
            if (cRanges == 0)
                return;

            if (cRanges == 1)
            {
                int cRows = m_deleteEndRows[0] - m_deleteStartRows[0] + 1;
                int startRow = m_deleteStartRows[0] - m_deg.TableStartRow;
                m_deg.DeleteTableRows(startRow, cRows);
                return;
            }

            List<string> listRangeAddress = new List<string>();
            int iRange;
            string rangeAddress;
            for (iRange = 0; iRange < cRanges; iRange++)
            {
                rangeAddress = m_deleteStartRows[iRange] + ":" + m_deleteEndRows[iRange];
                listRangeAddress.Add(rangeAddress);
            }

            ExcelRange rangeDeletes = m_sheet.GetRange(listRangeAddress);
            rangeDeletes.Delete(ExcelDeleteShiftDirection.ShiftUp);

            m_diSheet.UpdateSheetSize();
        }
    }
}
