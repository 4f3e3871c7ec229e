/*
 * Reads and writes a version marker in a chosen worksheet cell, moves strings between one value
 * and a run of cells along a row, and compares two footprint lists. Version reads go through
 * GetWorksheetVersion, which writes a default into an empty or "0" cell, and version writes go
 * through SetWorksheetVersion; the check-and-clear path relies on both. Text written to cells
 * passes through ExcelCellStringValue, so JoinColumns reads it back as strings. JoinString reads a
 * split value back until it reaches the first empty cell.
 */
namespace oracle.adf.client.windows.excel.common.util
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using oracle.adf.client.windows.common.logging;
    using oracle.adf.client.windows.excel.om.api;

    public static class TempExcelUtils
    {
        private const int MaxCellValueSize = 32767; //executeformula cellsplitsize restriction
        /// <returns>worksheet is current version</returns>
        public static bool CheckAndSetWorksheetVersion(ExcelWorksheet worksheet,
                                                       string expectedVersion,
                                                       string versionNumberCellAddr)
        {
            // With "1" as the default, an empty or "0" cell is overwritten with "1" before the
            // comparison, so this check writes to the sheet, and an unversioned sheet matches only
            // when expectedVersion is "1".
            string currentVersion = GetWorksheetVersion(worksheet, versionNumberCellAddr, "1");
            if (currentVersion.Equals(expectedVersion))
                return true;

            return false;
        }

        public static void CheckWorkSheetVersionAndClear(ExcelWorksheet worksheet,
                                                         string expectedVersion,
                                                         string versionCellAddr)
        {
            string currentVersion;
            //Check for existing version
            currentVersion = GetWorksheetVersion(worksheet, versionCellAddr, "1");
            // An unversioned sheet is stamped "1" first and is then cleared only if
            // expectedVersion differs from "1".
            if (!expectedVersion.Equals(currentVersion))
            {
                //clear all cells and set version value
                worksheet.Clear();
                // The version is written after Clear because writing it first would let Clear
                // erase the new marker.
                SetWorksheetVersion(worksheet, expectedVersion, versionCellAddr);
            }
        }

        /// <summary>
        /// Prefixes non-empty text with an apostrophe, which Excel takes as a hidden text marker,
        /// so strings that look like numbers stay text; null and empty come back unchanged.
        /// </summary>
        private static string ExcelCellStringValue(string value)
        {
            if (!string.IsNullOrEmpty(value))
                return "'" + value;
            return value;
        }

        /// <summary>
        /// Flattens a single-row or single-column range into a zero-based array of Value2 or
        /// formula values; a one-cell result that is not an array gives a one-element array, and a
        /// failed formula read becomes one null value.
        /// </summary>
        private static object[] Get1dRange(ExcelRange range, bool asValue)
        {
            if (range == null)
                throw new System.ArgumentNullException("range");

            object[] values = null;
            object result = null;
            if (asValue)
                result = range.Value2;
            else
            {
                try
                {
                    result = range.Formula;
                }
                catch (Exception e)
                {
                    result = null;

                    Logger.CommonLogger.LogVerbose(e, "unable to get formula, range=" + range.AbsoluteAddress);
                }
            }

            if (result is object[,])
            {
                object[,] rangeValues = (object[,])result;
                int cntRows = (rangeValues.GetUpperBound(0) - rangeValues.GetLowerBound(0)) + 1;
                int cntCols = (rangeValues.GetUpperBound(1) - rangeValues.GetLowerBound(1)) + 1;
                // The longer side gives the length; for example, a range of 1 row by 4 columns
                // gives count 4, read from row 1. Indexing from 1 assumes the two-dimensional
                // result is 1-based.
                int count = Math.Max(cntRows, cntCols);
                values = new object[count];

                for (int v = 1;v <= count;v++)
                {
                    if (cntCols == 1)
                        // Vertical Range
                        values[v - 1] = rangeValues[v, 1];
                    else
                        // Horizontal Range
                        values[v - 1] = rangeValues[1, v];
                }
            }
            else
            {
                values = new object[1];
                values[0] = result;
            }

            return values;
        }

        public static object[] Get1dRangeFormulas(ExcelRange range)
        {
            return Get1dRange(range, asValue: false);
        }

        /// <summary>
        /// Returns the sheet name parsed from the cell's range reference formula, or an empty
        /// string when the cell has none; the parsed address is discarded.
        /// </summary>
        public static string GetSheetNameFromRangeRefFormula(ExcelRange cell)
        {
            string formula = cell.GetCellRangeReferenceFormula();
            if (string.IsNullOrEmpty(formula))
            {
                return string.Empty;
            }

            // Parse out the SheetName from the RangeRef formula.
            string sheetName;
            string addr;
            ExcelRangeStringUtils.ParseRangeRefFormula(
                formula, out sheetName, out addr);

            return sheetName;
        }

        /// <summary>
        /// Never returns null: a missing cell and an empty value both give an empty string, and a
        /// numeric cell comes back through ToString, so 2 becomes "2".
        /// </summary>
        public static string GetWorksheetVersion(ExcelWorksheet worksheet, string versionNumberCellAddr)
        {
            if (worksheet == null)
                throw new System.ArgumentNullException("worksheet");
            string version = null;
            ExcelRange versionCell = worksheet.GetRange(versionNumberCellAddr);
            if (versionCell != null)
            {
                object worksheetVersion = versionCell.Value2;
                if (worksheetVersion != null)
                    version = worksheetVersion.ToString();
            }
            return version ?? string.Empty;
        }

        public static string GetWorksheetVersion(ExcelWorksheet worksheet, string versionNumberCellAddr,
                                                 string defaultVer)
        {
            string version = GetWorksheetVersion(worksheet, versionNumberCellAddr);
            // Empty and "0" both count as unset, and the default is written back to the cell, so
            // later plain reads see it as well.
            if (string.IsNullOrEmpty(version) || version.Equals("0"))
            {
                version = defaultVer;
                SetWorksheetVersion(worksheet, version, versionNumberCellAddr);
            }
            return version;
        }

        /// <summary>
        /// Joins the text of cellCount cells to the right of cellStart and skips empty cells. A
        /// number or other non-string value throws with its sheet, row and column; index counts
        /// empty cells too, so a number in the third cell reports column col + 2.
        /// </summary>
        public static string JoinColumns(ExcelRange cellStart, int cellCount)
        {
            if (cellStart == null)
                throw new ArgumentNullException("cellStart");
            if (cellCount < 1)
                throw new ArgumentOutOfRangeException("cellCount", "cellCount must be > 0");
            int row = cellStart.SheetRow;
            int col = cellStart.SheetColumn;
            ExcelWorksheet sheet = cellStart.Worksheet;
            ExcelRange range = sheet.GetRange(row, col, row, (col + cellCount) - 1);

            // 64k max colum size should always be ok.
            var concatenator = new StringBuilder();
            object[] values = Get1dRange(range, asValue: true);
            int index = 0;
            foreach (object valueObject in values)
            {
                if (valueObject != null)
                {
                    if (valueObject is string)
                        concatenator.Append(valueObject as string);
                    else
                    {
                        string message = string.Format("found non-string value in worksheet: {0} at {1},{2}: {3}",
                                                       sheet.Name, row, col + index, valueObject);
                        throw new ArgumentException(message);
                    }
                }
                ++index;
            }

            return concatenator.ToString();
        }

        /// <summary>
        /// Concatenates a string stored in Excel from several different columns.
        /// </summary>
        public static string JoinString(ExcelRange cellData)
        {
            if (null == cellData)
                return null;

            // Walks right one cell at a time and stops at the first null Value2, so it ends at the
            // blank cell SplitString leaves after its last chunk. Any value type is appended
            // through its string form.
            ExcelRange iterator = cellData;
            var sb = new StringBuilder();
            object oBuffer;
            while (null != (oBuffer = iterator.Value2))
            {
                sb.Append(oBuffer);
                iterator = iterator.GetOffset(rowOffset: 0, columnOffset: 1);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Writes values left to right from cellStart, one per cell, with apostrophe-prefixed
        /// strings; it moves to the next cell only while values remain, and an empty array writes
        /// nothing.
        /// </summary>
        public static void Set1dColRange(ExcelRange cellStart, object[] values)
        {
            if (cellStart == null)
                throw new ArgumentNullException("cellStart cannot be null");

            if (values == null)
                throw new ArgumentNullException("values cannot be null");

            ExcelRange range = cellStart;
            int len = values.Length;
            int last = len - 1;
            for (int i = 0;i < len;i++)
            {
                // Special handling for string to escape very large numbers expressed in scientific notation.
                object o = values[i];
                if (o is String)
                    range.Value2 = ExcelCellStringValue(o as string);
                else
                    range.Value2 = o;
                // Get the next cell to the right for each successive value.
                if (i < last)
                    range = range.GetOffset(0, 1);
            }
        }

        /// <summary>
        /// A null version is stored as an empty string; if the address gives no cell, the method
        /// only logs.
        /// </summary>
        public static void SetWorksheetVersion(ExcelWorksheet worksheet, string version, string versionNumberCellAddr)
        {
            if (worksheet == null)
                throw new ArgumentNullException("worksheet");
            ExcelRange versionCell = worksheet.GetRange(versionNumberCellAddr);
            if (versionCell != null)
            {
                string valueToSet = version != null ? version : string.Empty;
                versionCell.Value2 = valueToSet;
                Logger.CommonLogger.LogVerbose("Set version in worksheet. {0}, Address: {1}, Value: {2}",
                                            worksheet, versionNumberCellAddr, valueToSet);
            }
            else
            {
                Logger.CommonLogger.LogVerbose("Version cell in worksheet is null. {0}, Address: {1}",
                                            worksheet, versionNumberCellAddr);
            }
        }

        public static int SplitString(string value,
                                              ExcelRange cellData,
                                              int cbSplit)
        {
            if (value == null)
                throw new ArgumentNullException("value");
            if (cellData == null)
                throw new ArgumentNullException("cellData");

            if (cbSplit > MaxCellValueSize)
                throw new ArgumentOutOfRangeException("cbSplit", cbSplit, "cannot exceed: " + MaxCellValueSize);
            if (cbSplit < 1)
                throw new ArgumentOutOfRangeException("cbSplit", cbSplit, "must be > 0");

            // A full-size chunk is cut by one, so with the added apostrophe it stays within 32767
            // characters; for example, cbSplit 32767 writes chunks of 32766.
            if (cbSplit == MaxCellValueSize)
                cbSplit = MaxCellValueSize - 1;

            // Determine the number of splits.
            
            int count = value.Length / cbSplit; //integer division for truncated value not rounded value
            // Rounds up: 10 characters with cbSplit 4 give 10/4 = 2, remainder 2, so count is 3.
            // An empty value gives 0, which skips the single-cell branch, writes an empty first
            // cell, clears the next one and returns 0.
            if ((value.Length % cbSplit) > 0)
                count++;
            if (1 == count)
            {
                cellData.Value2 = ExcelCellStringValue(value);
                return count;
            }

            // Back up and iterate through the range of cells.
            int idx = 0;
            // From here count holds the full-chunk count; with 10 characters in 4s, the loop
            // writes 0-3 and 4-7 and the remainder 8-9 follows.
            count--;
            ExcelRange cell = cellData;
            while (idx < count)
            {
                cell.Value2 = ExcelCellStringValue(value.Substring(idx * cbSplit, cbSplit));
                cell = cell.GetOffset(0, 1);
                idx++;
            }

            // last split
            cell.Value2 = ExcelCellStringValue(value.Substring(idx * cbSplit));
            
            // delete remaining cells if string is short
            cell = cell.GetOffset(0, 1);
            // Only the one cell after the last chunk is blanked; JoinString stops there even if an
            // earlier, longer value left more chunks beyond it.
            cell.Value2 = null;
            return ++count;
        }

        /// <summary>
        /// Uses the same chunking as SplitString but returns the pieces without apostrophes and
        /// writes no cells; null is treated as empty.
        /// </summary>
        public static string[] SplitStringForCells(string value, int cbSplit)
        {
            if (cbSplit > MaxCellValueSize)
                throw new ArgumentOutOfRangeException("cbSplit", cbSplit, "cannot exceed: " + MaxCellValueSize);
            if (cbSplit < 1)
                throw new ArgumentOutOfRangeException("cbSplit", cbSplit, "must be > 0");
            if (value == null)
                value = string.Empty;

            if (cbSplit >= MaxCellValueSize)
                cbSplit = MaxCellValueSize - 1;

            // Determine the number of splits.
            int length = value.Length;
            // An empty value gives count 0, which is raised to 1 so the result holds one empty
            // string; an exact multiple such as 8 characters with cbSplit 4 stays at 2.
            int count = length / cbSplit;
            //string is 0 length then we need cell with empty string
            if ((count == 0) || ((length % cbSplit) > 0))
                count++;

            string[] splitCells = new string[count];

            if (1 == count)
            {
                splitCells[0] = value;
                return splitCells;
            }

            // Back up and iterate through the range of cells.
            int idx = 0;
            count--;
            while (idx < count)
            {
                splitCells[idx] = value.Substring(idx * cbSplit,  cbSplit);
                idx++;
            }

            // last split
            splitCells[idx] = value.Substring(idx * cbSplit);

            return splitCells;
        }

        /// <summary>
        /// Compares in order with ordinal equality: both lists null are equal, one null or
        /// differing counts are not, and a null element never equals an empty one because
        /// string.Equals("", null) is false.
        /// </summary>
        public static bool AreFootprintsEqual(List<string> footprint1, List<string> footprint2)
        {
            bool bEqual = true;

            if ((footprint1 != null) && (footprint2 != null))
            {
                // make sure the list of all sibling levels below this level are same
                if (footprint1.Count != footprint2.Count)
                    return false;

                int count = footprint1.Count;
                for (int i = 0;i < count;i++)
                {
                    string value1 = footprint1[i] as string;
                    string value2 = footprint2[i] as string;
                    
                    if (string.IsNullOrEmpty(value1) && !string.IsNullOrEmpty(value2))
                        return false;

                    if (!string.Equals(value1, value2))
                        return false;
                }
            }
            else
            {
                if (footprint1 != null || footprint2 != null)
                {
                    bEqual = false;
                }
            }

            return bEqual;
        }
    }
}
