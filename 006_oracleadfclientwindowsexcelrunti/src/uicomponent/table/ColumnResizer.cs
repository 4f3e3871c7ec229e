using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.om.api;

namespace oracle.adf.client.windows.excel.runtime.uicomponent.table
{
    /// <summary>
    /// Util class used to find and resize columns in a table.
    /// </summary>
    internal sealed class ColumnResizer : TableHelper
    {
        internal const double MaximumColumnWidth = 255D;
        internal const double MinimumColumnWidth = 1.0;     // 1 character width
        // Used to indicate autosize is to be done on range or that
        // eval expression used to compute width resulted in error
        internal const double UndefinedColumnWidth = 0.0;

        private const double ColWidthEqualityThreshold = .00001;

        private ExcelRangeArea m_tableArea;

        /// <summary>
        /// Constructs a resizer object.
        /// </summary>
        /// <param name="table">Runtime table</param>
        internal ColumnResizer(RTTable table)
            : base(table)
        {
            TableMode = Table.TableDef.ResizeColumnsMode;
        }

        /// <summary>
        /// Adjusts columns sizes based on table column settings.
        /// </summary>
        internal void AdjustColumnSizes()
        {
            Logger.CommonLogger.LogVerbose("entry: table column resize mode: {0}", TableMode);
            if (!InspectColumns())
            {
                Logger.CommonLogger.LogVerbose("exit: no resizing needed");
                return;
            }
            ExcelApplication.Instance.InvokeWithNoScreenUpdating(delegate
            {
                bool useResizeCache = !ColumnCollection.CacheSheetOriginCells;

                if (useResizeCache)
                {
                    ColumnCollection.CacheSheetOriginCells = true;
                }

                try
                {
                    if (AutoFitEntireTable)
                    {
                        AutoFitAll();
                    }
                    else
                    {
                        AutoFitByColumns(AutoFitWithHeaderCols, true);
                        AutoFitByColumns(AutoFitWithoutHeaderCols, false);
                        SetExplicitColumnWidths();
                    }
                }
                finally
                {
                    if (useResizeCache)
                    {
                        ColumnCollection.CacheSheetOriginCells = false;
                    }
                }
            }); // invoke
            Logger.CommonLogger.LogVerbose("exit");           
        }

        /// <summary>
        /// Handles auto-size for all columns in a table
        /// </summary>
        private void AutoFitAll()
        {
            // Note: we must filter out any columns that are not defined in the def file, as they
            // are not part of our designated table range.

            ExcelRange rng = GetRangeForEntireTableAutofit();
            if (rng != null)
            {
                Logger.CommonLogger.LogVerbose("auto fit table range: {0}", rng);
                rng.AutoFitColumns();
            } 
        }

        /// <summary>
        /// Iterates through columns and autosizes each one.
        /// </summary>
        /// <param name="columns">columns to autosize</param>
        /// <param name="includeHeader">whether column header should be included</param>
        private void AutoFitByColumns(List<RTColumn> columns, bool includeHeader)
        {
            Logger.CommonLogger.LogVerbose("auto fit by columns, count: {0}, include header: {1}",
                columns.Count, includeHeader);
            
            if (columns.Count == 0)
            {
                return;
            }

            ExcelRangeArea tableRange = TableArea;

            int nDataRows = Table.GetDataRowCount(tableRange);

            // Use origin row to avoid bridging to the excel object model later
            int originRow = tableRange.SheetOriginRow;
            
            foreach (RTColumn rtCol in columns)
            {
                AutoFitColumn(rtCol, originRow, nDataRows, includeHeader);
            }
        }

        /// <summary>
        /// Autosizes one column based on the column def file properties.
        /// </summary>
        /// <param name="rtCol">column to autosize</param>
        /// <param name="originRow">origin row</param>
        /// <param name="nDataRows">number of data rows</param>
        /// <param name="includeHeader">whether column header should be included</param>
        private static void AutoFitColumn(RTColumn rtCol, int originRow,
            int nDataRows, bool includeHeader)
        {
            // We must filter out any columns that are not defined in the def file, as they
            // are not part of our designated table range.

            ExcelRange colRange = rtCol.GetColumnRange(originRow, nDataRows, includeHeader);
            if (colRange == null)
            {
                Logger.CommonLogger.LogVerbose(
                    "not auto-sizing column width for: {0}, (rows: {1} include header: {2})",
                    rtCol.Id, nDataRows, includeHeader);
                return;
            }
            if (Logger.CommonLogger.IsVerbose)
            {
                // Debug only logging.
                double prevWidth = colRange.ColumnWidth;
                Logger.CommonLogger.LogVerbose(
                    "auto-sizing column width for: {0}, previous width: {1}  (include header: {2})", 
                    colRange, prevWidth, includeHeader);
            }
            colRange.AutoFitColumns();
        }

        /// <summary>
        /// Scan columns and check whether any work needs to be done.
        /// </summary>
        /// <returns>true if some column size dimension needs adjustment</returns>
        private bool InspectColumns()
        {
            TableArea = null; // clear cached value
            int nVisibleCols = TraverseColumns();

            if (nVisibleCols == 0)
            {
                Logger.CommonLogger.LogVerbose("no visible columns to resize");
                return false;
            }

            int nHeaderCols = AutoFitWithHeaderCols.Count;
            int nNoHeaderCols = AutoFitWithoutHeaderCols.Count;
            int nFixedWidthCols =  SpecifiedWidthCols.Count;

            if (nHeaderCols == 0 && nNoHeaderCols == 0 && nFixedWidthCols == 0)
            {
                Logger.CommonLogger.LogVerbose("no columns to resize");
                return false;
            }

            ExcelRangeArea tableArea = TableArea;

            int nTableCols = tableArea.SheetExtentColumn - tableArea.SheetOriginColumn + 1;

            // inconsistency, possibly def file data inconsistency
            if (nVisibleCols > nTableCols)
            {
                Logger.CommonLogger.LogVerbose(
                    "unexpected condition: columns outside of table range, id: {0} table cols: {1}, visible cols: {2}", 
                    Table.Id, nTableCols, nVisibleCols);
                return false;
            }

            if (nVisibleCols < nTableCols)
            {
                // if unbound columns are specified in the def file range
                // we must filter them out in the count, this is
                // equivalent to say that some columns are invisible so we must
                // auto-size them in a separate pass
                Logger.CommonLogger.LogVerbose(
                    "detected: {0} unbound columns inside the range for table: {1} " +
                    "with visible columns: {2}; falling back to column-wise autofit",
                    (nTableCols - nVisibleCols), Table.Id, nVisibleCols);
                AutoFitEntireTable = false;
                return true;
            }   

            AutoFitEntireTable = true;

            if (nHeaderCols == nVisibleCols)
            {
                Logger.CommonLogger.LogVerbose("resize all columns in table, with header");
                EntireTableMode = TableResizeColumnsMode.WithHeaders;
                return true;
            }

            if (nNoHeaderCols == nVisibleCols)
            {
                Logger.CommonLogger.LogVerbose("resize all columns in table, without header");
                EntireTableMode = TableResizeColumnsMode.WithoutHeaders;
                return true;
            }

            AutoFitEntireTable = false;
            return true;
        }

        /// <summary>
        /// Prepares column lists to be autofit
        /// </summary>
        /// <returns>column count</returns>
        private int TraverseColumns()
        {
            AutoFitWithHeaderCols = new List<RTColumn>();
            AutoFitWithoutHeaderCols = new List<RTColumn>();
            SpecifiedWidthCols = new List<RTColumn>();

            bool headerIncludedForTableMode = false;
            bool headerNotIncludedForTableMode = false;

            switch (TableMode)
            {
                case TableResizeColumnsMode.WithHeaders:
                    headerIncludedForTableMode = true;
                    goto case TableResizeColumnsMode.None;
                case TableResizeColumnsMode.WithoutHeaders:
                    headerNotIncludedForTableMode = true;
                    goto case TableResizeColumnsMode.None;

                case TableResizeColumnsMode.None:
                    int nVisibleCols = 0;
                    foreach (RTColumn rtCol in ColumnCollection.Columns)
                    {
                        if (rtCol.IsVisible)
                        {
                            nVisibleCols++;
                            ResizeColumnMode resizeMode = rtCol.EditableColumnDef.ResizeMode;
                            bool addToHeaderList = false;
                            bool addToNoHeaderList = false;

                            switch (resizeMode)
                            {
                                case ResizeColumnMode.FollowTable:
                                    addToHeaderList = headerIncludedForTableMode;
                                    addToNoHeaderList = headerNotIncludedForTableMode;
                                    break;

                                case ResizeColumnMode.AlwaysIncludeHeader:
                                    addToHeaderList = true;
                                    break;

                                case ResizeColumnMode.AlwaysExcludeHeader:
                                    addToNoHeaderList = true;
                                    break;

                                case ResizeColumnMode.SpecifyWidth:
                                    SpecifiedWidthCols.Add(rtCol);
                                    break;

                                case ResizeColumnMode.DoNotResize:
                                    break;

                                default:
                                    throw new NotSupportedException("unsupported value for " +
                                        "column resize mode: " + resizeMode);
                            }

                            if (addToHeaderList)
                            {
                                AutoFitWithHeaderCols.Add(rtCol);
                            }
                            else if (addToNoHeaderList)
                            {
                                AutoFitWithoutHeaderCols.Add(rtCol);
                            }
                        }
                    }
                    return nVisibleCols;

                default:
                    throw new NotSupportedException(
                        "unsupported value for table column resize mode: " + TableMode);
            }
        }

        /// <summary>
        /// Chooses proper range for autofitting all the columns in the table
        /// </summary>
        /// <returns>range to autofit or null</returns>
        private ExcelRange GetRangeForEntireTableAutofit()
        {
            ExcelRangeArea tableArea = TableArea;
            ExcelRange rangeForAutofit;

            if (EntireTableMode == TableResizeColumnsMode.WithHeaders)
            {
                // get the named range extra row too
                rangeForAutofit = Table.GetTableRangeIncludingExtraHeader();
            }
            else
            {
                int origRow = tableArea.SheetOriginRow + 1;
                int extendedRow = tableArea.SheetExtentRow;
                
                if (extendedRow >= origRow)
                {
                    rangeForAutofit = Worksheet.GetRange(origRow,
                        tableArea.SheetOriginColumn,
                        extendedRow,
                        tableArea.SheetExtentColumn);
                }
                else // table range undefined?
                {
                    Logger.CommonLogger.LogVerbose(
                        "skipping auto fit for table: {0}, mode: {1}, 0 rows",
                        Table.Id, EntireTableMode);
                    return null;
                }
            }

            Logger.CommonLogger.LogVerbose(
                "using range for table: {0}, for mode: {1}", 
                rangeForAutofit, EntireTableMode);

            return rangeForAutofit;
        }

        #region Debug only methods

        [Conditional("DEBUG")]
        [ExcludeFromCodeCoverage]
        private static void LogColumnWidth(ExcelRange colRange)
        {
            // debug only code
            if (Logger.CommonLogger.IsVerbose)
            {
                Logger.CommonLogger.LogVerbose(
                    "{0} column width in characters: {1}",
                    colRange, colRange.ColumnWidth);
            }
        }

        #endregion

        /// <summary>
        /// Apply column widths using the width value set in the def file.
        /// </summary>
        private void SetExplicitColumnWidths()
        {
            foreach (RTColumn rtCol in SpecifiedWidthCols)
            {
                SetExplicitColumnWidth(rtCol);
            }
        }

        /// <summary>
        /// Apply column width using the width value set on the column def file.
        /// </summary>
        /// <param name="rtCol">column to set width</param>
        private void SetExplicitColumnWidth(RTColumn rtCol)
        {
            double width = rtCol.WidthValue;

            if (AreWidthsEqual(width, UndefinedColumnWidth))
            {
                Logger.CommonLogger.LogVerbose(
                    "not changing column width for: {0}, width expression ({1}) is " +
                    "undefined/invalid or returned: {2}",
                    rtCol.Id, rtCol.EditableColumnDef.Width, UndefinedColumnWidth);
                return;
            }

            if (width < MinimumColumnWidth || width > MaximumColumnWidth)
            {
                Logger.CommonLogger.LogVerbose(
                    "not changing column width for: {0}, width value: {1} " +
                    "is out of range: {2} - {3}",
                    rtCol.Id, width, MinimumColumnWidth, MaximumColumnWidth);
                return;
            }
            
            int colIndex = rtCol.SheetOriginColumn;
            ExcelRange colRange = Worksheet.GetColumnRange(colIndex);

            // Only set column width if it is different fromm current value.
            // Historically there was an issue with setting the width with the same value.
            // It affected how excel would handle a new column being added, when inserting
            // a set of rows that would scroll the table.

            double prevWidth = colRange.ColumnWidth;
            if (!AreWidthsEqual(width, prevWidth))
            {
                Logger.CommonLogger.LogVerbose(
                    "changing {0} column width from: {1} to: {2}",
                    colRange, prevWidth, width);

                colRange.ColumnWidth = width;
            }
            else
            {
                Logger.CommonLogger.LogVerbose(
                    "not changing {0} column width, already at desired value: {1}",
                    colRange, width);
            }
        }

        /// <summary>
        /// Check whether a pair of width values are close enough to be considered 
        /// the same value. Use this method for checks in business logic basically,
        /// so that we can fix it in one place, as future changes in Excel
        /// might require changes in equality rule.
        /// </summary>
        /// <param name="w1">width 1</param>
        /// <param name="w2">width 2</param>
        /// <returns>true if width values are close enough to be considered equivalent</returns>
        private static bool AreWidthsEqual(double w1, double w2)
        {
            return Math.Abs(w2 - w1) < ColWidthEqualityThreshold;
        }

        #region TableResizer Member Variables

        private TableResizeColumnsMode TableMode { set; get; }
        private bool AutoFitEntireTable { set; get; }
        private TableResizeColumnsMode EntireTableMode { set; get; }
        private List<RTColumn> AutoFitWithHeaderCols { set; get; }
        private List<RTColumn> AutoFitWithoutHeaderCols { set; get; }
        private List<RTColumn> SpecifiedWidthCols { set; get; }

        #endregion

        private ExcelRangeArea TableArea
        {
            get
            {
                if (m_tableArea == null)
                {
                    m_tableArea = Table.GetNamedRangeArea();
                }
                return m_tableArea;
            }
            set { m_tableArea = value; }
        }
    }
}
