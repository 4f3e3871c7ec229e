/*
 * Stores the sync error lists of one data-entry table in a hidden worksheet of its own, which is
 * created only when there is something to write. Cell A1 holds a cache version, B1 a session
 * counter and D1 the table-level errors; each row's errors go into a free row of the errors
 * column. The row's cache records a reference made of the session id and that sheet row. A writer
 * run bumps the counter, so a reference from an earlier session is rejected as stale when read. A
 * sheet that would run out of rows is purged, but its counter is kept.
 */
using System;
using System.Collections.Generic;
using System.Text;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.uicomponent;
using oracle.adf.client.windows.excel.runtime.uicomponent.table;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.datamanager;

namespace oracle.adf.client.windows.excel.runtime.cache
{
	/// <summary>
	/// One instance serves one table. It holds the sheet and two cells it has looked up, and any of
	/// them may be null until first needed or after the sheet is deleted or cleared.
	/// </summary>
	internal sealed class TableErrorDetailsCache
	{
		internal TableErrorDetailsCache(RTDataEntryGrid table)
		{
			m_table = table;
		}

		#region Internal Implementation - API used by TableRowErrorsCacheWriter

		internal void EnsureCacheSheet()
		{
			EnsureCacheSheet(true);
		}

		/// <summary>
		/// Reads B1 (0 if there is no sheet or no number in it), adds one and writes the result
		/// back, creating the sheet if needed. For example, a stored 3 gives session 4, and every
		/// reference made under session 3 becomes stale.
		/// </summary>
		internal int GetNewSessionId()
		{
			int newSessionId = CurrentSessionId + 1;
			CurrentSessionId = newSessionId;
			return newSessionId;
		}

		internal TableRowErrorsCacheWriter CreateNewWriter(int rowCount)
		{
			return new TableRowErrorsCacheWriter(this, rowCount);
		}

		/// <summary>
		/// The writer calls this after GetNewSessionId. A purge inside EnsureRowsAvailable keeps
		/// the session id, so the writer's session stays current.
		/// </summary>
		internal ExcelRange GetErrorCacheRange(int countRows)
		{
			// ensure capacity
			EnsureRowsAvailable(FirstAvailableRow, countRows);

			// now return the range
			int startRow = FirstAvailableRow;
			// The start row is read only after the capacity check, because a purge moves the first
			// free row back near the top of the sheet.
			return m_cacheSheet.GetRange(startRow /*R0*/, ErrorsColumnIndex /*C0*/,
				startRow + countRows /*R1*/, ErrorsColumnIndex /*C1*/);
		}

		#endregion

		#region Internal Implementation - public to internal API - used by RowInflater

		/// <summary>
		/// Returns null when the row has no reference, there is no sheet, the reference does not
		/// parse, or it belongs to another session. In all of these cases the row is treated as
		/// having no errors.
		/// </summary>
		internal List<SyncErrorMessage> GetCurrentRowSyncErrors()
		{
			string errRowRef = CurrentErrorRowRef;
			if (String.IsNullOrEmpty(errRowRef))
			{
				return null;
			}

			EnsureCacheSheet(/*createIfNotFound*/false);
			if (m_cacheSheet == null)
			{
				return null; // there could be no errors so no sheet...
			}

			int sessionId = -1;
			int sheetRow = -1;
			if (!TryParseRowRef(errRowRef, out sessionId, out sheetRow))
			{
				Logger.CommonLogger.LogVerbose("bad errors row ref: " + errRowRef);
				return null;
			}
			// Example: a reference of "3_42" read while B1 holds 4 is stale, so the cell at row 42
			// is never read, even if it still holds text from session 3.
			int currentSessionId = CurrentSessionId;
			if (currentSessionId != sessionId)
			{
				Logger.CommonLogger.LogVerbose(
					"Attempt to access errors with stale reference: " + errRowRef);
				return null;
			}

			// If they match and they are both non-null - the session id matches
			// get the errors
			ExcelRange errCell = m_cacheSheet.GetCell(sheetRow, ErrorsColumnIndex);
			return GetErrorListFromCell(errCell); // may be null
		}

		/// <summary>
		/// Unlike the writer, this does not start a new session. It appends one cell under the
		/// current session id, so references already written in that session stay valid.
		/// </summary>
		internal void SetCurrentRowSyncErrors(RowStatus rowStatus)
		{
			string buffer = SerializeErrors(rowStatus.Details);
			if (buffer == null)
			{
				return; // bail if bad list or empty
			}

			// ok, need to write it... ensure the cache is there and write it...
			EnsureCacheSheet();

			// serialize the new errors and write the list
			int nextFreeRow = FirstAvailableRow;
			// The free row is computed from the used range, so each call writes below everything
			// already on the sheet.
			ExcelRange errCell = m_cacheSheet.GetCell(nextFreeRow, ErrorsColumnIndex);
			errCell.Value2 = buffer; // serialized string

			string newRowRef = ConstructRowRef(CurrentSessionId, nextFreeRow);
			rowStatus.RowCache.ErrorRowRef = newRowRef;
		}

		/// <summary>
		/// Table-level errors live in a single fixed cell (D1) rather than in the per-row area.
		/// Reading never creates the sheet.
		/// </summary>
		internal List<SyncErrorMessage> TableErrors
		{
			get
			{
				EnsureCacheSheet(/*createIfNotFound*/false);
				if (m_cacheSheet == null)
				{
					return null;
				}
				return GetErrorListFromCell(TableErrorsCell);
			}

			set
			{
				string buffer = SerializeErrors(value);
				EnsureCacheSheet(createIfNotFound: false);
				// A sheet is created only to store a non-empty list. When the sheet already
				// exists, a null buffer is still written, which empties D1.
				if (buffer == null && m_cacheSheet == null)
				{
					return; // no errors, no need for a sheet...
				}
				// otherwise, make sure we have a sheet...
				EnsureCacheSheet(createIfNotFound: true);
				TableErrorsCell.Value2 = buffer;
			}
		}

		/// <summary>
		/// Deletes the whole sheet. The cached cell ranges are dropped because they point into the
		/// deleted sheet.
		/// </summary>
		internal void Terminate()
		{
			EnsureCacheSheet(/* createIfNotFound */ false);
			if (m_cacheSheet != null)
			{
				Logger.CommonLogger.LogVerbose(
					"Deleting the cache worksheet: " + CacheSheetName);
				m_cacheSheet.Delete();
				// erase our references...
				m_cacheSheet = null;
				m_sessionCell = null;
				m_tableErrorsCell = null;
			}
		}

		/// <summary>
		/// Keeps the sheet but wipes it, then writes the version back and resets the session
		/// counter to 0. Cached cell ranges are dropped so they are looked up again.
		/// </summary>
		internal void ClearAllErrors()
		{
			EnsureCacheSheet(/* createIfNotFound */ false);
			if (m_cacheSheet != null)
			{
				Logger.CommonLogger.LogVerbose(
					"Clearing the cache worksheet: " + CacheSheetName);
				m_cacheSheet.Clear();
				// erase our references...
				m_sessionCell = null;
				m_tableErrorsCell = null;
				InitializeWorksheet();
			}
		}

		#endregion

		/// <summary>
		/// Requires the sheet to exist. The result is one past the last row of the used range, so
		/// the header row that holds A1, B1 and D1 is never handed out.
		/// </summary>
		private int FirstAvailableRow
		{
			get
			{
				ExcelRangeArea errUsedRange = m_cacheSheet.GetUsedRange();
				int lastRow = errUsedRange.SheetExtentRow;
				return lastRow + 1;
			}
		}

		#region private implementation

		private string CurrentErrorRowRef
		{
			get
			{
				RowCache rc = m_table.ReadRowCacheData();
				return rc.ErrorRowRef;
			}
		}

		/// <summary>
		/// A fixed prefix followed by the table Id, so each table gets its own sheet, and the same
		/// table finds the same sheet again after the workbook is reopened.
		/// </summary>
		private string CacheSheetName
		{
			get
			{
				StringBuilder nameBuffer = new StringBuilder();
				nameBuffer.Append("_ADFDI");
				nameBuffer.Append("_TE_");
				nameBuffer.Append(m_table.Id);
				return nameBuffer.ToString();
			}
		}

		private ExcelRange TableErrorsCell
		{
			get
			{
				if (m_tableErrorsCell == null)
				{
					m_tableErrorsCell = m_cacheSheet.GetRange(TableErrorsCellAddress);
				}
				return m_tableErrorsCell;
			}
		}

		private ExcelRange SessionCell
		{
			get
			{
				if (m_sessionCell == null)
				{
					m_sessionCell = m_cacheSheet.GetRange(CacheWriterSessionCellAddress);
				}
				return m_sessionCell;
			}
		}

		/// <summary>
		/// Reading never creates the sheet; with no sheet the id is 0. Writing always makes sure
		/// the sheet exists.
		/// </summary>
		private int CurrentSessionId
		{
			get
			{
				// first ensure the B1 exists...
				EnsureCacheSheet(/*createIfNotFound*/false);
				if (m_cacheSheet == null)
				{
					return DefaultInitialSessionId;
				}
				// it's not new, read the value
				int sessionId;
				try
				{
					object s = SessionCell.Value2;
					// Excel hands numbers back as double. An empty cell (null) or text makes the
					// unboxing throw, and the catch turns that into the default id 0.
					sessionId = (int)((double)s); // bang it into an int!
				}
				catch (Exception)
				{
					sessionId = DefaultInitialSessionId;
				}
				return sessionId;
			}

			set
			{
				EnsureCacheSheet();
				SessionCell.Value2 = value;
			}
		}

		private List<SyncErrorMessage> GetErrorListFromCell(ExcelRange cell)
		{
			object errorContent = cell.Value2;
			if (!(errorContent is string) || errorContent == null)
			{
				return null;
			}
			return SyncErrorMessage.GetErrorListFromXml((string)errorContent);
		}

		/// <summary>
		/// Stamps the version cell so that EnsureCacheSheet recognises the sheet later. The session
		/// is then reset, and the setter finds the sheet already assigned.
		/// </summary>
		private void InitializeWorksheet()
		{
			Logger.CommonLogger.LogVerbose(
					"Initializing the cache worksheet: " + CacheSheetName);
			// mark this as an adfdi worksheet and record the version...
			TempExcelUtils.SetWorksheetVersion(m_cacheSheet, CacheVersion, CacheVersionCell);
			CurrentSessionId = DefaultInitialSessionId;
		}

		/// <summary>
		/// Example: with the first free row at 1048000 and 600 rows requested, 1048600 is not below
		/// the limit, so everything already stored is purged before the block is handed out.
		/// </summary>
		private void EnsureRowsAvailable(int startRow, int countRows)
		{
			// excel 2003 -- 65535 rows
			// excel 2007 -- 1048576 rows
			// use the larger of the two...
			const int MaxRows = 1048576; // aka 2^20	
			if (startRow + countRows < MaxRows)
			{
				return; // we have some available...
			}
			// ugh, we've exceeded capacity...
			if (Logger.CommonLogger.IsWarning)
			{
				const string warnMsg = "TableRowErrorsCache '{0}' is out of space. All previous entries will be purged.";
				Logger.CommonLogger.LogWarning(
					String.Format(warnMsg, CacheSheetName));
			}
			// get the current session id, clear the sheet, and save the session id...
			int oldSessionId = CurrentSessionId;
			// ClearAllErrors resets B1 to 0. Without writing the saved id back, the writer's new
			// references would not match B1 and would be read as stale.
			ClearAllErrors();
			CurrentSessionId = oldSessionId;
		}

		/// <summary>
		/// Looks the sheet up by name only on the first call; later calls return at once. A sheet
		/// found with a missing or different version in A1 is cleared and reinitialised, which
		/// drops whatever it held.
		/// </summary>
		private void EnsureCacheSheet(bool createIfNotFound)
		{
			if (m_cacheSheet != null)
			{
				return; // we have what we need already and no initialization is required
			}
			//
			string cacheName = CacheSheetName;
			ExcelWorkbook workbook = m_table.m_diSheet.UIController.Workbook;
			m_cacheSheet = workbook.GetWorksheetByName(cacheName);
			//
			if (m_cacheSheet == null) // hmm, null - doesn't exist:
			{
				// if we're not supposed to create it, return...
				if (!createIfNotFound)
				{
					return;
				}
				// no - we need to create it...
				Logger.CommonLogger.LogVerbose(
					"Creating hidden table errors cache worksheet: " + cacheName);
				m_cacheSheet = workbook.CreateHiddenWorksheet(cacheName, ShouldVeryHide());
				InitializeWorksheet();
				return;
			}
			//
			// ok - we have a sheet - is it ours and in a known state?
			// if not clear it and reinitialize
			if (m_cacheSheet != null)
			{
				string version = TempExcelUtils.GetWorksheetVersion(m_cacheSheet, CacheVersionCell);
				if (String.IsNullOrEmpty(version) || !version.Equals(CacheVersion))
				{
					m_cacheSheet.Clear();
					InitializeWorksheet();
				}
			}
			// and we're done!
		}

		/// <summary>
		/// The runtime-mode flag of the UI controller is passed as the very-hidden option when the
		/// sheet is created.
		/// </summary>
		private bool ShouldVeryHide()
		{
			return m_table.m_diSheet.UIController.IsRuntimeMode;
		}
		#endregion

		#region internal static methods

		/// <summary>
		/// Adding an int to a string concatenates, so session 3 and row 42 give "3_42".
		/// </summary>
		internal static string ConstructRowRef(int sessionId, int sheetRow)
		{
			return sessionId + RowRefSeparatorChar + sheetRow;
		}

		/// <summary>
		/// Splits at the first separator. "3_42" gives 3 and 42; a null or empty value, a value
		/// without the separator, or a non-numeric part returns false with both outputs at -1,
		/// except that a failed second parse sets sheetRow to 0.
		/// </summary>
		internal static bool TryParseRowRef(string rowRef, out int sessionId, out int sheetRow)
		{
			sessionId = -1;
			sheetRow = -1;
			if (String.IsNullOrEmpty(rowRef))
			{
				return false;
			}
			int separatorIndex = rowRef.IndexOf(RowRefSeparatorChar);
			if (separatorIndex == -1)
			{
				return false;
			}
			bool success = Int32.TryParse(rowRef.Substring(0, separatorIndex), out sessionId);
			if (!success)
			{
				return false;
			}
			success = Int32.TryParse(rowRef.Substring(separatorIndex + 1), out sheetRow);
			return success;
		}

		/// <summary>
		/// Returns null for a null or empty list, and callers use that to skip writing anything.
		/// Longer output is cut to the maximum content length of a cache text field, and the cut is
		/// only logged.
		/// </summary>
		internal static string SerializeErrors(List<SyncErrorMessage> list)
		{
			if (list == null || list.Count == 0)
			{
				return null; // no errors -- don't write them...
			}
			bool trunc;
			string buffer = SyncErrorMessage.GetXmlFromErrorList(list,
				ExcelRange.MaxCellValueSize, out trunc);
			if (trunc)
			{
				Logger.CommonLogger.LogVerbose(
					"Too many error messages found. List truncated to 32k of serialized xml.");
			}
			return buffer;
		}
		#endregion internal static methods

		#region Diagnostic API

		public override string ToString()
		{
			const string formatMsg = "TableErrorDetailsCache for {0}";
			return String.Format(formatMsg, CacheSheetName);
		}

		#endregion

		#region class constants

		/// <summary>
		/// The version cell and the value it must hold. Changing CacheVersion makes every existing
		/// cache sheet be wiped the next time it is opened.
		/// </summary>
		private const string CacheVersionCell = "$A$1";

		private const string CacheVersion = "1";

		private const string CacheWriterSessionCellAddress = "$B$1";

		private const string TableErrorsCellAddress = "$D$1";

		/// <summary>
		/// Used both by the single-cell writes here and as the column of the block handed to the
		/// writer.
		/// </summary>
		internal const int ErrorsColumnIndex = 1; // Column B

		private const int DefaultInitialSessionId = 0;

		// "_" - Must be one character only as it is used for an index search
		private const string RowRefSeparatorChar = "_";
		#endregion

		#region private instance data

		// lazy sheet creation
		private ExcelWorksheet m_cacheSheet;
		private RTDataEntryGrid m_table;
		private ExcelRange m_sessionCell;
		private ExcelRange m_tableErrorsCell;
		#endregion
	}
}
