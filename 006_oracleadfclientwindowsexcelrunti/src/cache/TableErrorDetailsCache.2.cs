using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.excel.runtime.uicomponent;
using oracle.adf.client.windows.excel.runtime.uicomponent.table;

namespace oracle.adf.client.windows.excel.runtime.cache
{
    /// <summary>
    /// Manages a per-table worksheet to contain validation errors and statuses from Excel or from the server.
    /// Users must make certain that the rows written match the rows that belongs to the Excel Table,
    /// including the Excel Table's insert rows, if applicable.
    /// Uses the worksheet name: "_ADFDI_TE_<tableId>"
    /// Cells:
    ///    [1st column: error details]      [2nd column:returned status]
    ///    [third column: client validation status]
    /// ---------------------------------------------------------------------------
    /// | <cache version>   | <writer session id> |                | <table errors xml> | <table status>
    /// | <errors xml>      | <status>            | <client validation status>
    /// | <errors xml>      | <status>            |
    /// | ...                                     | ...            |
    /// ---------------------------------------------------------------------------
    /// </summary>
    internal sealed class TableErrorDetailsCache
    {
        /// <summary>
        /// $A$1: Cache version cell placed at the beginning of the cache sheet.
        /// </summary>
        private const string CacheVersionCell = "$A$1";

        /// <summary>
        /// Cache sheet version value.
        /// </summary>
        private const string CacheVersion = "1";
        private const string CacheWriterSessionCellAddress = "$B$1";
        private const string TableErrorsCellAddress = "$D$1";
        private const string TableStatusCellAddress = "$E$1";
        private const int DefaultInitialSessionId = 0;
        /// <summary>
        /// An arbitrary separator to use between the session id and sheet row number.
        /// </summary>
        private const string RowRefSeparatorChar = "_";

        internal const int ErrorsColumnIndex = 1;
        internal const int StatusColumnIndex = 2;
        internal const int ClientValidationErrorsColumnIndex = 3;

        #region fields

        private ExcelWorksheet m_cacheSheet;
        private RTTable m_table;

        private ExcelRange m_sessionCell;
        private ExcelRange m_tableErrorsCell;

        private ExcelRange m_tableStatusCell;

        private static SyncErrorMessage ClientValidationError = new SyncErrorMessage(DataValidationResources.InvalidRowStatusDetail);
        #endregion fields

        internal TableErrorDetailsCache(RTTable table)
        {
            m_table = table;
        }

        /// <summary>
        /// Read back the row errors for the current row.
        /// </summary>
        /// <returns></returns>
        /// <remarks>
        /// The caller may modify the returned error list and save it by calling SetCurrentRowSyncErrors.
        /// Do not pass this list to TableRowErrorsCacheWriter.CacheRowSyncErrors - the saved errors will
        /// not be correct.
        /// </remarks>
        internal List<SyncErrorMessage> GetCurrentRowSyncErrors()
        {
            int accessedRow;
            if (!TryGetCurrentRow(out accessedRow))
            {
                return null;
            }
            return GetRowSyncErrors(accessedRow);
        }

        private List<SyncErrorMessage> GetRowSyncErrors(int sheetRow)
        {
            List<SyncErrorMessage> errorList = GetErrorListFromCell(m_cacheSheet.GetCell(sheetRow, ErrorsColumnIndex));

            if (IsDataEntryValidationEnabled && HasClientValidationErrors(m_cacheSheet.GetCell(sheetRow, ClientValidationErrorsColumnIndex).Value2))
            {
                //add client error to error list
                errorList = errorList ?? new List<SyncErrorMessage>();
                if (!errorList.Contains(ClientValidationError))
                {
                    errorList.Add(ClientValidationError);
                }
            }
            return errorList;
        }

        internal string GetStatusForCurrentRow()
        {
            int statusRow = -1;
            if (!TryGetCurrentRow(out statusRow))
            {
                return null;
            }
            return m_cacheSheet.GetCell(statusRow, StatusColumnIndex).Value2 as string;
        }

        /// <summary>
        /// Convenience method to parse row refs and resolve the sheet row number.
        /// </summary>
        /// <param name="sheetRow"></param>
        /// <returns></returns>
        private bool TryGetCurrentRow(out int sheetRow)
        {
            return TryGetRow(this.CurrentErrorRowRef, out sheetRow);
        }

        private bool TryGetRow(string errorRowRef, out int sheetRow)
        {
            sheetRow = -1;
            if (string.IsNullOrEmpty(errorRowRef))
            {
                return false;
            }
            this.EnsureCacheSheet(false);
            if (m_cacheSheet == null)
            {
                return false;
            }
            int sessionId = -1;
            if (!TryParseRowRef(errorRowRef, out sessionId, out sheetRow))
            {
                Logger.CommonLogger.LogVerbose("bad errors row ref: {0}", errorRowRef);
                return false;
            }
            return true;
        }


        internal void SetCurrentRowSyncErrors(RowStatus rowStatus)
        {
            string errorsXml = SerializeErrors(SeedWithNoDetailMsgIfNeeded(rowStatus.Details));
            if (errorsXml == null)
            {
                return;
            }
            this.EnsureCacheSheet();
            int sheetRow = this.FirstAvailableRow;
            m_cacheSheet.GetCell(sheetRow, ErrorsColumnIndex).Value2 = errorsXml;
            string errorRowRef = ConstructRowRef(this.CurrentSessionId, sheetRow);
            rowStatus.RowCache.ErrorRowRef = errorRowRef;

            if (IsDataEntryValidationEnabled)
            {
                m_cacheSheet.GetCell(sheetRow, StatusColumnIndex).Value2 = rowStatus.Message;
            }
        }

        /// <summary>
        /// Caches ISet of columns with validation errors in the current row
        /// </summary>
        /// <param name="invalidColIds">list of columns with validation error</param>
        internal void SetColsWithValidationErrors(ISet<string> invalidColIds, RowCache rowCache)
        {
            List<SyncErrorMessage> errorDetails;
            int accessedRow;
            string invalidColsXml = null;

            if (!TryGetRow(rowCache.ErrorRowRef, out accessedRow))
            {
                errorDetails = new List<SyncErrorMessage>();
                errorDetails.Add(ClientValidationError);
                this.EnsureCacheSheet();
                accessedRow = this.FirstAvailableRow;
                m_cacheSheet.GetCell(accessedRow, ErrorsColumnIndex).Value2 = SerializeErrors(errorDetails);
                string newErrorRowRef = ConstructRowRef(this.CurrentSessionId, accessedRow);
                this.SetRowRef(newErrorRowRef);
            }
            else
            {
                errorDetails = GetRowSyncErrors(accessedRow);
            }

            if (invalidColIds.Count == 0)
            {
                UnmarkCacheRowForValidationErrors(errorDetails, accessedRow);
            }
            else
            {
                invalidColsXml = XmlHelper.SerializeXmlFragment(invalidColIds);
            }

            m_cacheSheet.GetCell(accessedRow, ClientValidationErrorsColumnIndex).Value2 = invalidColsXml;
        }

        private void UnmarkCacheRowForValidationErrors(List<SyncErrorMessage> rowErrorDetails, int cacheRow)
        {
            if (rowErrorDetails.Remove(ClientValidationError))
            {
                string errorsXml = null;
                if (rowErrorDetails.Count == 0)
                {
                    this.SetRowRef(null);
                }
                else
                {
                    errorsXml = SerializeErrors(rowErrorDetails);
                }
                m_cacheSheet.GetCell(cacheRow, ErrorsColumnIndex).Value2 = errorsXml;
            }
        }

        /// <summary>
        /// Read back set of columns with validation errors
        /// </summary>
        /// <returns>set of columns with validation errors</returns>
        internal ISet<string> GetColsWithValidationErrors(RowCache rowCache)
        {
            HashSet<string> invalidCols = null;

            int sheetRow = -1;
            if (TryGetRow(rowCache.ErrorRowRef, out sheetRow))
            {
                string invalidColsXml = m_cacheSheet.GetCell(sheetRow, ClientValidationErrorsColumnIndex).Value2 as string;
                if (string.IsNullOrWhiteSpace(invalidColsXml))
                {
                    return null;
                }

                invalidCols = (HashSet<string>)XmlHelper.DeserializeXmlFragment(invalidColsXml, typeof(HashSet<string>));
            }

            return (invalidCols == null || invalidCols.Count == 0) ? null : invalidCols;
        }

        internal List<SyncErrorMessage> TableErrors
        {
            get
            {
                this.EnsureCacheSheet(false);
                if (m_cacheSheet == null)
                {
                    return null;
                }
                return GetErrorListFromCell(TableErrorsCell);
            }
            set
            {
                string serializedErrors = SerializeErrors(value);
                this.EnsureCacheSheet(false);
                if (serializedErrors == null && m_cacheSheet == null)
                {
                    return;
                }
                this.EnsureCacheSheet(true);
                TableErrorsCell.Value2 = serializedErrors;
            }
        }

        internal string TableStatus
        {
            get
            {
                this.EnsureCacheSheet(false);
                if (m_cacheSheet == null)
                {
                    return null;
                }
                return (string)TableStatusCell.Value2;
            }
            set
            {
                this.EnsureCacheSheet(false);
                if (value == null && m_cacheSheet == null)
                {
                    return;
                }
                this.EnsureCacheSheet(true);
                TableStatusCell.Value2 = value;
            }
        }

        /// <summary>
        /// Delete the cache sheet and clear all of its in-memory references.
        /// </summary>
        internal void Terminate()
        {
            this.EnsureCacheSheet(false);
            if (m_cacheSheet != null)
            {
                Logger.CommonLogger.LogVerbose(
                    "Deleting the cache worksheet: " + this.CacheSheetName);
                m_cacheSheet.Delete();
                m_cacheSheet = null;
                m_sessionCell = null;
                m_tableErrorsCell = null;
                m_tableStatusCell = null;
            }
        }

        /// <summary>
        /// Clear the contents of the cache worksheet, if it exists.
        /// </summary>
        internal void ClearAllErrors()
        {
            this.EnsureCacheSheet(false);
            if (m_cacheSheet != null)
            {
                Logger.CommonLogger.LogVerbose(
                    "Clearing the cache worksheet: " + this.CacheSheetName);
                m_cacheSheet.Clear();
                m_sessionCell = null;
                m_tableErrorsCell = null;
                this.InitializeWorksheet();
            }
        }

        /// <summary>
        /// Create the cache worksheet if it does not exist.
        /// </summary>
        internal void EnsureCacheSheet()
        {
            this.EnsureCacheSheet(true);
        }


        internal int GetNewSessionId()
        {
            int nextId = this.CurrentSessionId + 1;
            this.CurrentSessionId = nextId;
            return nextId;
        }

        /// <summary>
        /// Create a cache writer bound to this cache instance.
        /// </summary>
        /// <param name="rowCount">The number of rows to write.</param>
        /// <param name="appendErrors">If true, attempt to add to unsubmitted validations from previous submits.</param>
        /// <returns></returns>
        internal TableRowErrorsCacheWriter CreateNewWriter(int rowCount, bool appendErrors)
        {
            return new TableRowErrorsCacheWriter(this, rowCount, appendErrors);
        }

        internal ExcelRange GetErrorCacheRange(int countRows)
        {
            this.EnsureRowsAvailable(this.FirstAvailableRow, countRows);
            int firstSheetRow = this.FirstAvailableRow;
            int lastColumn = this.IsDataEntryValidationEnabled ? ClientValidationErrorsColumnIndex : ErrorsColumnIndex;
            return m_cacheSheet.GetRange(firstSheetRow, ErrorsColumnIndex, firstSheetRow + countRows, lastColumn);
        }

        /// <summary>
        /// Gets the value in the cache at the row identified by the specified sheet
        /// row number at ClientValidationErrorsColumnIndex.
        /// </summary>
        /// <param name="sheetRow"></param>
        /// <returns></returns>
        internal object GetClientErrorValueAt(int sheetRow)
        {
            return m_cacheSheet.GetCell(sheetRow, ClientValidationErrorsColumnIndex).Value2;
        }

        private static bool HasClientValidationErrors(object value)
        {
            return value != null && !value.Equals(0);
        }

        internal List<SyncErrorMessage> GetErrorListBySheetRow(int sheetRow)
        {
            return GetErrorListFromCell(m_cacheSheet.GetCell(sheetRow, ErrorsColumnIndex));
        }

        /// <summary>
        /// Returns a list holding a single "no detail" message when the given details are missing or empty.
        /// </summary>
        /// <param name="details"></param>
        /// <returns></returns>
        internal static List<SyncErrorMessage> SeedWithNoDetailMsgIfNeeded(List<SyncErrorMessage> details)
        {
            if (details == null || details.Count == 0)
            {
                List<SyncErrorMessage> seededList = new List<SyncErrorMessage>();
                SyncErrorMessage noDetailMessage = new SyncErrorMessage(RTResources.SyncErrorMessageNoDetail);
                seededList.Add(noDetailMessage);
                return seededList;
            }
            return details;
        }

        #region private methods

        private int FirstAvailableRow
        {
            get
            {
                return m_cacheSheet.GetUsedRange().SheetExtentRow + 1;
            }
        }

        private string CurrentErrorRowRef
        {
            get
            {
                return m_table.ReadRowCacheData().ErrorRowRef;
            }
        }

        private string CacheSheetName
        {
            get
            {
                return "_ADFDI_TE_" + m_table.Id;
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

        private ExcelRange TableStatusCell
        {
            get
            {
                if (m_tableStatusCell == null)
                {
                    m_tableStatusCell = m_cacheSheet.GetRange(TableStatusCellAddress);
                }
                return m_tableStatusCell;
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

        internal int CurrentSessionId
        {
            get
            {
                this.EnsureCacheSheet(false);
                if (m_cacheSheet == null)
                {
                    return DefaultInitialSessionId;
                }
                try
                {
                    // Excel's conversion to double could yield an "earlier" finer increment
                    // we need the exact value each time...
                    return (int)(double)SessionCell.Value2;
                }
                // Catching Exception here because there are some exceptions from decoding
                // PIAs and excel itself when the workbook is resetting.
                // Gladly, we're not terminating the cache at those times.
                catch (Exception)
                {
                    return DefaultInitialSessionId;
                }
            }
            private set
            {
                this.EnsureCacheSheet();
                SessionCell.Value2 = value;
            }
        }

        internal RTTable Table
        {
            get { return m_table; }
        }

        internal bool IsDataEntryValidationEnabled
        {
            get { return this.Table.IsDataEntryValidationEnabled; }
        }

        #endregion

        #region private helpers

        private static List<SyncErrorMessage> GetErrorListFromCell(ExcelRange cell)
        {
            object cellValue = cell.Value2;
            if (!(cellValue is string) || cellValue == null)
            {
                return null;
            }
            return SyncErrorMessage.GetErrorListFromXml((string)cellValue);
        }

        private void InitializeWorksheet()
        {
            Logger.CommonLogger.LogVerbose(
                    "Initializing the cache worksheet: " + this.CacheSheetName);
            VersionedWorksheet.SetWorksheetVersion(m_cacheSheet,
                    TableErrorDetailsCache.CacheVersion, TableErrorDetailsCache.CacheVersionCell);
            this.CurrentSessionId = DefaultInitialSessionId;
        }

        private void EnsureRowsAvailable(int startRow, int countRows)
        {
            const int MaxExcelRows = 1048576;
            if (startRow + countRows < MaxExcelRows)
            {
                // nothing to do here
                return;
            }
            Logger.CommonLogger.LogWarning(RTErrors.ClearingTableRowErrorsCacheWarning.GetMessage(CacheSheetName));
            int sessionId = this.CurrentSessionId;
            this.ClearAllErrors();
            this.CurrentSessionId = sessionId;
        }

        /// <summary>
        /// Create the cache worksheet if it does not exist.
        /// </summary>
        /// <param name="createIfNotFound"></param>
        private void EnsureCacheSheet(bool createIfNotFound)
        {
            if (m_cacheSheet != null)
            {
                // already cached here, nothing to do
                return;
            }
            string cacheSheetName = this.CacheSheetName;

            ExcelWorkbook workbook = m_table.RuntimeWorksheet.Controller.Workbook;
            m_cacheSheet = workbook.GetWorksheetByName(cacheSheetName);
            if (m_cacheSheet == null && createIfNotFound)
            {
                // create the cache sheet if not found
                Logger.CommonLogger.LogVerbose(
                    "Creating hidden table errors cache worksheet: " + cacheSheetName);
                m_cacheSheet = workbook.CreateHiddenWorksheet(cacheSheetName, ShouldVeryHide());
                this.InitializeWorksheet();
            }
            else if (m_cacheSheet != null)
            {
                // if the cache sheet is found but it has a different version than our current
                // version, we just erase all its contents.
                string cacheVersion = VersionedWorksheet.GetWorksheetVersion(
                    m_cacheSheet, TableErrorDetailsCache.CacheVersionCell);
                if (string.IsNullOrEmpty(cacheVersion) ||
                    !cacheVersion.Equals(TableErrorDetailsCache.CacheVersion))
                {
                    m_cacheSheet.Clear();
                    this.InitializeWorksheet();
                }
            }
        }

        private bool ShouldVeryHide()
        {
            return m_table.RuntimeWorksheet.Controller.IsRuntimeMode;
        }

        private void SetRowRef(string rowRef)
        {
            RowCache rowCache = m_table.ReadRowCacheData();
            rowCache.ErrorRowRef = rowRef;
            m_table.WriteRowCacheData(rowCache);
        }

        /// <summary>
        /// Convenience method to construct a row ref from a session id and sheet row number.
        /// </summary>
        /// <param name="sessionId">an arbitrary session id</param>
        /// <param name="sheetRow">the 1-based sheet row number</param>
        /// <returns></returns>
        internal static string ConstructRowRef(int sessionId, int sheetRow)
        {
            return sessionId + TableErrorDetailsCache.RowRefSeparatorChar + sheetRow;
        }

        /// <summary>
        /// Convenience method to deconstruct the rowRef to session id and sheet row number.
        /// </summary>
        /// <param name="rowRef"></param>
        /// <param name="sessionId"></param>
        /// <param name="sheetRow"></param>
        /// <returns></returns>
        internal static bool TryParseRowRef(string rowRef, out int sessionId, out int sheetRow)
        {
            sessionId = -1;
            sheetRow = -1;
            if (string.IsNullOrEmpty(rowRef))
            {
                return false;
            }
            int indexOfSeparator = rowRef.IndexOf(TableErrorDetailsCache.RowRefSeparatorChar);
            if (indexOfSeparator == -1)
            {
                return false;
            }
            if (!Int32.TryParse(rowRef.Substring(0, indexOfSeparator), out sessionId))
            {
                return false;
            }
            return Int32.TryParse(rowRef.Substring(indexOfSeparator + 1), out sheetRow);
        }

        /// <summary>
        /// Serializes the error list to xml, limited to 32k of serialized xml.
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        internal static string SerializeErrors(List<SyncErrorMessage> list)
        {
            if (list == null || list.Count == 0)
            {
                return null;
            }
            bool resultHadErrors = false;

            string result = SyncErrorMessage.GetXmlFromErrorList(list, maxListLength: 32768, listTruncated: out resultHadErrors);
            if (resultHadErrors)
            {
                Logger.CommonLogger.LogVerbose(
                        "Too many error messages found. List truncated to 32k of serialized xml.");
            }
            return result;
        }
        #endregion


        public override string ToString()
        {
            return string.Format("TableErrorDetailsCache for {0}", this.CacheSheetName);
        }
    }
}
