/*
 * Validates the editable cells of a table's data rows in the sheet, marks failures with an error
 * border and refreshes each row's status cell. A caller passes a row span plus one row-cache value
 * per row. InitProperties classifies each row, counts the cells to check, and builds one
 * multi-area reader over the needed columns; when there is work, it also builds a status writer
 * and, for large checks, a progress dialog. ValidateRows then walks the rows in order, and
 * ValidateRow reads each cell through the reader, collects invalid column ids and syncs them into
 * the table's row error cache. The status flush, the borders and the status viewer refresh come
 * after the loop.
 */
using System;
using System.Collections.Generic;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common_internal;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.uicomponent;
using oracle.adf.client.windows.excel.runtime.uicomponent.table;
using oracle.adf.client.windows.excel.runtime.util;

namespace oracle.adf.client.windows.excel.runtime.validation
{
  /// <summary>
  /// This is a private helper class for validating cells in a range.
  /// Objects of this type validate the table rows in the worksheet that make up the table.
  /// Then this object updates the status column, if any.
  /// </summary>
  internal sealed class TableDataValidationHelper : DataValidationHelper
  {
    // Threshold for displaying the progress bar
	private static int CellCountForProgressBar = 2500;

	// Tracker for storing invalid cells to apply borders
	private const string InvalidCellsKey = "_validator_helper_invalid_cells";

    // The RTTable for which we are working
    private RTTable Table;

    // The columns we need to validate: only the non-readonly datatypes
    private IList<ColumnOptimization> m_allCols;
	/// <summary>
	/// Validatable columns from the caller's array, used for edited rows. m_allCols holds every
	/// active validatable column; it is filled only when an unedited insert row is found and is
	/// then kept for later calls on this object.
	/// </summary>
	private IList<ColumnOptimization> m_cols;

    /// <summary>
    /// Inclusive sheet row span being checked, and RowCount is EndRow - StartRow + 1, so rows 10 to
    /// 12 give 3.
    /// </summary>
    private int StartRow;
    private int EndRow;
    private int RowCount;
    /// <summary>
    /// Sum over rows of the columns each row needs. Zero means nothing to check, and validation
    /// returns before any sheet range, writer or dialog is built.
    /// </summary>
    private int CellCount;
    /// <summary>
    /// One raw row-cache value per row at index sheetRow - StartRow; RowCacheList holds the parsed
    /// RowCache for each at the same index.
    /// </summary>
    private object[] RowCacheValues;
    private IList<RowCache> RowCacheList;
    /// <summary>
    /// Maps an index in m_cols to a reader column offset when the reader spans all of m_allCols; it
    /// is allocated only when unedited insert rows exist.
    /// </summary>
    private int[] EditedColumnOffsets = null;
    /// <summary>
    /// Reads the values of one sheet row at a time, positioned by CurrentSheetRowIndex, with column
    /// offsets counted in the order columns were appended in InitDataRange.
    /// </summary>
    private ExcelRangeReader DataRangeReader;
    private bool HasUneditedInsertRows;
    /// <summary>
    /// Non-null only while a check above the cell threshold runs; CloseProgressManager disposes it
    /// and resets it to null.
    /// </summary>
    private ProgressDisplayManager ProgressManager;

    // The true Excel row number with 1 as the first row
    // This value is needed because the RangeReader is index-based but we need to handle cell errors
    private int TableStartDataRow;

    // Status column uses a writer to update its value in the sheet
    private ExcelRangeWriter StatusWriter;

    // Collection of invalid cells to apply the error border to, if necessary
    private ExcelRangeTracker InvalidCells = null;

    internal TableDataValidationHelper(RTTable table)
    {
      Table = table;
    }

    /// <summary>
    /// Validate table rows using un-committed values obtained by iterating over sheet cells.
    /// </summary>
    /// <param name="startRow">
    /// start row in Excel accordingly with the argument columns
    /// </param>
    /// <param name="endRow">
    /// end row in Excel accordingly with the argument columns
    /// </param>
    /// <param name="columns">
    /// table columns are stored with a 0 index offset - sheet column number – xtableStartColIndex,
    /// where the xtableStartColIndex is always 0-based.
    /// Fortunately table columns always define the table range - which is specified by colStart and colEnd.
    /// </param>
    /// <param name="rowCacheValues">
    /// root attribute values of vo are accordingly with the argument columns
    /// </param>
    internal void ValidateTableRows(int startRow, int endRow, ColumnOptimization[] columns, Object[] rowCacheValues)
    {
      // Every call recomputes the span, caches, reader and writer, so one helper can validate
      // several spans in turn.
      InitProperties(startRow, endRow, columns, rowCacheValues);
      // No cells to check also means no progress dialog was opened, so there is nothing to close.
      if (CellCount == 0)
      {
        return;
      }
      try
      {
        ValidateRows();
      }
      finally
      {
        // Runs even when validation throws, so a shown progress dialog never stays open.
        CloseProgressManager();
      }
    }

    /// <summary>
    /// Validate cell range using un-committed values obtained by iterating over sheet cells.
    /// The revert of changes is happening by range.
    /// </summary>
    /// <param name="sheetRow">
    /// Valid Excel 1 based row number within the Table range
    /// </param>
    internal void ValidateTableRow(int sheetRow)
    {
      // RowCache column number is 1 based
	  int rowCacheColText = Table.RowCacheSheetColumn;
	  // A non-positive column means the table has no row-cache column, so there is no row state to
	  // validate against.
	  if (rowCacheColText <= 0)
	  {
		return;
	  }
      // Get cell value as text
      object rowCacheValue = Table.RuntimeWorksheet.Worksheet.GetCell(sheetRow, rowCacheColText).Value2;
      // A single-element array keeps the one-to-one link between row-cache values and the single
      // row in the span.
      object[] rowCacheValues = new Object[] {rowCacheValue};

      // For a single row get all columns in the Table, whether or not they are included in the VO
      ColumnOptimization[] columns = GetAllActiveTableColumns();

      // And now validate this row
      Logger.CommonLogger.LogVerbose("Validating sheet row: {0} for Table {1}.", new object[] { sheetRow, Table.Id });
      ValidateTableRows(sheetRow, sheetRow, columns, rowCacheValues);
    }

    private void ValidateRows()
    {
      Logger.CommonLogger.LogVerbose("Data entry validation for {0} cells starting...", new object[] { CellCount });
      // Used to set the ItemColumn and current row on shared components
      RTBaseTable.RowMode previousRowMode = Table.ColumnCollection.RowMode;

      // Loop over all rows; at least one row validation was needed
      for (int sheetRow = StartRow; sheetRow <= EndRow; sheetRow++)
	  {
		// Process one data row - this method moves the RangeReader to the row also
		previousRowMode = ValidateRow(sheetRow, previousRowMode);

		// Process a progress notification
		if (ProgressManager != null)
		{
		  // Cancel is polled after each row, so the row in progress finishes first and the rows
		  // after it are not checked.
		  if (ProgressManager.WasCanceled)
		  {
			Logger.CommonLogger.LogInfo("End user cancelling Data Entry Validation at Table row {0} out of {1} rows.", new object[] { (sheetRow - StartRow), RowCount });
			// A break will drop us out of the loop and still flush the StatusWriter, if any
			break;
		  }
		  else
		  {
			// Progress counts rows done before this one against RowCount, for example 250 of 1000
			// at sheet row StartRow + 250.
			ProgressManager.SetMainProgressValue((sheetRow - StartRow), RowCount);
		  }
		}
      } // end for each row

      // Clean up writer
      if (StatusWriter != null)
      {
        // Writes the status values set row by row through SetColumnValue to the sheet, including
        // after a cancel.
        StatusWriter.Flush();
      }

      // Apply error border to invalid cells
      if (InvalidCells != null)
      {
        // Every invalid cell found across all rows is bordered in one call through the tracked
        // multi-area range.
        ApplyErrorBorder(InvalidCells.GetRange(InvalidCellsKey, Table.RuntimeWorksheet.Worksheet));
      }

      // Update the error counts on the status viewer
      StatusViewerTaskPane vp = Table.RuntimeWorksheet.GetStatusViewer();
      if (vp != null)
      {
        vp.UpdateErrors();
      }

    } // end of method

    /// <summary>
    /// Returns the row mode the column collection is now in, so the next call can tell whether the
    /// mode changed. Rows that are not editable are skipped and pass the previous mode through
    /// unchanged.
    /// </summary>
    private RTBaseTable.RowMode ValidateRow(int sheetRow, RTBaseTable.RowMode previousRowMode)
    {
      // Index in row cache, which always is start at 0
      int rowCacheIndex = (sheetRow - StartRow);
      // RowCacheList is indexed from zero at StartRow, so sheet row 12 with StartRow 10 uses entry
      // 2.
      RowCache rowCache = RowCacheList[rowCacheIndex];
      if (!IsEditableRow(rowCache))
      {
        return previousRowMode;
      }

      // Set the row offset on the Table
      Table.SetRowOffset(sheetRow - TableStartDataRow);
      // Move the DataRangeReader to this row
      DataRangeReader.CurrentSheetRowIndex = sheetRow;

      bool isInItemColumnChange = false;
      RTBaseTable.RowMode curRowMode = rowCache.RowMode;
      // The shared column collection is switched only when this row's mode differs from the last
      // validated row, so runs of rows with the same mode don't reset it.
      if (curRowMode != previousRowMode)
      {
        // If the item column is changing we need to initialize some of the subcomponents
        isInItemColumnChange = true;
        Table.ColumnCollection.RowMode = curRowMode;
      }

      bool cacheInfoChanged = false;
      // Starts from the columns this row had recorded as invalid, so cells corrected since then
      // can be removed; null when none were recorded.
      ISet<string> invalidColIds = Table.RowErrorsCache.GetColsWithValidationErrors(rowCache);
      
      // Unedited insert rows check every active column, while edited rows check only the caller's
      // columns.
      bool isInsertRow = IsUneditedInsertRow(rowCache);
      // Fetch either all-column (for Unedited-Insert rows) or edited-column (for edit / edited-insert rows) metas
      IList<ColumnOptimization> areaConfigList = (isInsertRow ? m_allCols : m_cols);
      
      // Iterate over column optimization elements - for editable cells only
      for (int colIdx = 0; colIdx < areaConfigList.Count; colIdx++)
	  {
       // When the reader spans all columns, an edited row reads through EditedColumnOffsets
       // instead of colIdx, because the reader's columns follow m_allCols, not m_cols.
       ColumnOptimization colCache = areaConfigList[colIdx];
		// initialize the subcomponent when the item column changed
       if (isInItemColumnChange)
	   {
			colCache.Subcomponent = null;
		}
	    // Only check data if it's not readonly (if ReadOnlyEL evaled false)
	    if (!colCache.ReadOnly)
	    {
			// Fetch the range reader offset - this will be the actual or the edited column offset
			int colOffset = (isInsertRow || !HasUneditedInsertRows) ? colIdx : EditedColumnOffsets[colIdx];
			// Get the cell value - may be returned as an object array if the cell is part of a merged row
			object controlValue = DataRangeReader.GetColumnValue(colOffset);
			// Validate this cell!
			if (colCache.Column.Validate(controlValue, null))
			{
				// If the value is ok, then remove this column's ID if it exists in the RowCache
				// as a key cache containing validation errors for this item
				if (invalidColIds != null)
				{
					// Remove returns true only if the id was present, so cacheInfoChanged turns
					// true only when an earlier error is cleared.
					cacheInfoChanged |= invalidColIds.Remove(colCache.Column.Id);
				}
			}
			else
			{
				// Add this column ID to the RowCache as a column with a validation error
				if (invalidColIds == null)
				{
					// The row cache didn't have an invalid colIds list - create it
					invalidColIds = new HashSet<string>();
				}
				// Add returns false for an id already recorded, so a repeated error does not mark
				// the cache as changed.
				cacheInfoChanged |= invalidColIds.Add(colCache.Column.Id);
				// Also record error for border application
				if (InvalidCells == null)
				{
					InvalidCells = new ExcelRangeTracker(ExcelRangeTracker.RangeType.MULTI_AREA);
				}
				// Each invalid cell is appended as a one-cell area under one shared key,
				// collecting cells across all rows.
				InvalidCells.AppendRange(InvalidCellsKey, colCache.SheetColumn, sheetRow, sheetRow);
			}
			// If the StatusColumn was defined get around to updating it when all of the validation 
			// for the cell values in the data row are finished
	    }
      } // end for each column

      // Write the status column value
      if (StatusWriter != null)
      {
       // A row with neither recorded nor new errors leaves its status cell untouched.
       if (invalidColIds != null)
       {
	      UpdateStatusColumnForRow(sheetRow, invalidColIds);
        }
      }

      // Only update the validation errors in the RowCache if they have changed
      if (invalidColIds != null & cacheInfoChanged)
      {
        // Stores the updated set, including an empty one when all earlier errors were cleared.
        Table.RowErrorsCache.SetColsWithValidationErrors(invalidColIds, rowCache);
      }

      return curRowMode;
    }//End of method

    private void CloseProgressManager()
    {
      if (ProgressManager != null)
      {
        // The dialog is closed before it is disposed, and the field is cleared so a second call
        // does nothing.
        ProgressManager.CloseDialog();
        ProgressManager.Dispose();
        ProgressManager = null;
      }
    }

    /// <summary>
    /// Builds an array as wide as the table's named range and places each active column at
    /// SheetColumn - startCol. For a range over columns 2 to 6, a column at sheet column 4 lands in
    /// slot 2, and inactive columns leave null slots.
    /// </summary>
    private ColumnOptimization[] GetAllActiveTableColumns()
    {
      ExcelRangeArea namedRange = Table.GetNamedRangeArea();
      int startCol = namedRange.SheetOriginColumn;
      int endCol = namedRange.SheetExtentColumn;

      // Ok to empty the array to re-initialize - might have stale invalid columns
      ColumnOptimization[] cols = new ColumnOptimization[(endCol - startCol + 1)];
      foreach (RTColumn rtCol in Table.ColumnCollection.Columns)
      {
        if (rtCol.IsActive())
        {
          ColumnOptimization co = new ColumnOptimization(rtCol);
          cols[co.SheetColumn - startCol] = co;
        }
      }
      return cols;
    }

    /// <summary>
    /// Keeps the non-null columns marked validatable in array order, which is sheet column order
    /// when the array comes from GetAllActiveTableColumns.
    /// </summary>
    private static IList<ColumnOptimization> GetValidatableTableColumns(ColumnOptimization[] cols)
	{
	  IList<ColumnOptimization> validCols = new List<ColumnOptimization>();
	  foreach (ColumnOptimization col in cols)
	  {
		if (col != null && col.IsValidateable)
		{
		  validCols.Add(col);
		}
	  }
	  return validCols;
	}

    /// <summary>
    /// Gets the Range identified as the Status Column, for the range of rows defined.
    /// </summary>
    private ExcelRange GetStatusRange(int startRow, int endRow)
    {
	  int column = Table.StatusColumnSheetIndex;
	  // A non-positive index means the table has no status column, and no StatusWriter is built.
	  if (column <= 0)
	  {
		return null;
	  } 
	  // The range is one column wide over rows startRow to endRow, so writer column offset 0 is
	  // always the status column.
	  ExcelRange statusRange = Table.RuntimeWorksheet.Worksheet.GetRange(startRow, column, endRow, column);
      return statusRange;
    } // End GetStatusRange

    /// <summary>
    /// initialize properties
    /// </summary>
    private void InitProperties(int startRow, int endRow, ColumnOptimization[] columns, Object[] rowCacheValues)
    {
      // Computed first because InitDataProperties uses m_cols.Count to size edited rows.
      m_cols = GetValidatableTableColumns(columns);

      StartRow = startRow;
      EndRow = endRow;
      InvalidCells = null;
      RowCacheValues = rowCacheValues;
      RowCount = EndRow - StartRow + 1;

      // Determine RowCache sizes first and num ranges to instantiate multi area selection:
      // The row cache values should span the same start and end as startRow, endRow.
      // If not, then some of this data may not be valid
      InitDataProperties();

      if (CellCount == 0)
      {
        return;
      }

      // Only display the progress manager if the amount of cells that will
      // be checked is significant
      InitProgressManager();

      // Initialize other first ones
      TableStartDataRow = Table.TableStartDataRow;
      ExcelRange statusRange = GetStatusRange(StartRow, EndRow);
      StatusWriter = (statusRange != null) ? new ExcelRangeWriter(statusRange) : null;
    } // End InitProperties

    /// <summary>
    /// Inititalizes RowCache information used to determine cell count and row types.
    /// </summary>
    private void InitDataProperties()
    {
      // Reset on every call because the same helper may be reused for another span.
      CellCount = 0;
      HasUneditedInsertRows = false;
      RowCacheList = new List<RowCache>();
      for (int idx = 0; idx < RowCacheValues.Length; idx++)
      {
        // Values that are not strings reach RowCache as null.
        RowCache rowCache = new RowCache(RowCacheValues[idx] as string);
        if (IsUneditedInsertRow(rowCache))
        {
          HasUneditedInsertRows = true;
          if (m_allCols == null)
          {
            // Get all active table columns - we did not need them before because we know 
            // Unedited-Insert rows will have ALL columns validated
            m_allCols = GetValidatableTableColumns(GetAllActiveTableColumns());
          }
          // For example, two unedited insert rows with 5 active columns and three edited rows with
          // 2 caller columns give CellCount 2*5 + 3*2 = 16.
          CellCount += m_allCols.Count;
        }
        else if (IsEditableRow(rowCache))
        {
          // This is an Edited row
          CellCount += m_cols.Count;
        }
        // Add this to the list - 1:1 mapping since indexes correlate
        RowCacheList.Add(rowCache);
      }
      if (CellCount > 0)
      {
		InitDataRange();
      }
    } // End InitDataProperties

    /// <summary>
    /// Initializes the ExcelRangeReader held as a member that wraps the sheet data
    /// from the table.
    /// </summary>
    private void InitDataRange()
    {
	  // All needed columns are appended under one key, so the reader sees one multi-area range
	  // with offsets in append order.
	  ExcelRangeTracker drawer = new ExcelRangeTracker(ExcelRangeTracker.RangeType.MULTI_AREA);
	  IList<ColumnOptimization> colList;
	  // Without unedited insert rows only the caller's columns are read, and a column's offset
	  // equals its m_cols index.
	  if (!HasUneditedInsertRows)
	  {
		colList = m_cols;
	  }
	  else
	  {
		colList = m_allCols;
		EditedColumnOffsets = new int[m_cols.Count];
	  }
      for (int colIdx = 0; colIdx < colList.Count; colIdx++)
	  {
       // This column is used as the range data provider so use the identified SheetColumn
       ColumnOptimization colOpt = colList[colIdx];
	   drawer.AppendRange("_validator_helper_changed_range", colOpt.SheetColumn, StartRow, EndRow);

	   // If there were unedited-insert rows then we need to fetch the offset math
	   if (HasUneditedInsertRows)
	   {
         // An m_cols entry that IndexOf matches at index i gets EditedColumnOffsets[i] set to its
         // position in m_allCols. For example, with m_cols at sheet columns 3 and 5 and m_allCols
         // at 2, 3, 4, 5, the offsets become 1 and 3.
         int editedIdx = m_cols.IndexOf(colOpt);
		 if (editedIdx >= 0)
		 {
		   EditedColumnOffsets[editedIdx] = colIdx;
		 }
	   }
      }
      ExcelRange range = drawer.GetRange("_validator_helper_changed_range", Table.RuntimeWorksheet.Worksheet);
      DataRangeReader = new ExcelRangeReader(range);
    } // End InitDataRange

	// Supporting validations that require a progress display

    /// <summary>
    /// Init the ProgressManager for this template, if enabled.
    /// </summary>
    private void InitProgressManager()
    {
      // Counts up to and including the threshold run without a dialog: 400 rows of 6 cells give
      // 2400 and show none, while 500 rows give 3000 and show one.
      if (CellCount <= CellCountForProgressBar)
      {
        return;
      }
      ProgressManager = new ProgressDisplayManager();
      ProgressManager.Title = res.StatusResources.DataEntryValidationProgressTitle;
      ProgressManager.MainMessage = res.StatusResources.DataEntryValidationProgressMessage;
      // ValidateRows reads WasCanceled after each row to stop early.
      ProgressManager.AllowCancel = true;
      ProgressManager.Mode = ProgressDisplayMode.Immediate;
      ProgressManager.DisplayDialog();

    } // End InitProgressManager

    /// <summary>
    /// Called for every row after validation completes. Updates the status column
    /// of the row in the sheet through the StatusWriter.
    /// </summary>
    private void UpdateStatusColumnForRow(int sheetRow, ISet<string> invalidColIds)
    {
      // Prepare the StatusWriter to write to the next row
      StatusWriter.CurrentSheetRowIndex = sheetRow;
      string value;
      // An empty set means every earlier error in the row was corrected, so the cached status
      // replaces the invalid marker; a null cached status becomes an empty cell.
      if (invalidColIds.Count == 0)
      {
        // Get the cached value to determine the current status
        value = Table.RowErrorsCache.GetStatusForCurrentRow();
		value = (value == null) ? String.Empty : value; 
      }
      else
      {
        value = res.DataValidationResources.InvalidRowStatus;
      }
      // Offset 0 because the status range is one column wide.
      StatusWriter.SetColumnValue(0, value);
    } // end UpdateStatusColumn

    #region Helpers

    /// <summary>
    /// Such rows get every active column checked, because nothing in them has been narrowed to
    /// edited columns.
    /// </summary>
    private bool IsUneditedInsertRow(RowCache rowCache)
	{
	  return Table.InsertRowEnabled &&
			 rowCache.RowMode == RTBaseTable.RowMode.InsertOnly &&
			 rowCache.ErrorRowRef == null;
	}

    /// <summary>
    /// ViewOnly rows are checked only if updates are allowed and InsertOnly rows only if inserts
    /// are allowed; any other mode is skipped.
    /// </summary>
    private bool IsEditableRow(RowCache rowCache)
	{
	  if (rowCache.RowMode == RTBaseTable.RowMode.ViewOnly)
	  {
		return Table.UpdateRowEnabled;
	  }
	  return rowCache.RowMode == RTBaseTable.RowMode.InsertOnly && Table.InsertRowEnabled;
	}

	#endregion Helpers

  }
}
