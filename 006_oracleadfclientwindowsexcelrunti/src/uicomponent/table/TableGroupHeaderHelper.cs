using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.om.api;

namespace oracle.adf.client.windows.excel.runtime.uicomponent.table
{
    /// <summary>
    /// A class that handles once-per-table-layout rendering of group headers.
    /// </summary>
    internal sealed class TableGroupHeaderHelper : TableHelper
    {
        private const Int32 ExtraTableHeaderRowHeight = 1;

        internal TableGroupHeaderHelper(RTTable table)
            : base (table)
        {
        }

        /// <summary>
        /// Get the named range for the table, maybe including the column groups row.
        /// </summary>
        internal ExcelRange GetTableRangeWithGroupHeaders()
        {
            ExcelRangeArea tableArea = Table.GetNamedRangeArea();
            if (tableArea == null)
            {
                return null;
            }
            ExcelRange tableRange = tableArea.Range;
            if (!IsExtraTableHeaderDefined())
            {
                //  No group headers.
                return tableRange;
            }
            if (!HasColumnGroups)
            {
                //  No group headers.
                return tableRange;
            }

            //  Extra table header config is turned on. So extend the named range upwards one row.
            //  Let the extra header row be one row, one above the table header.
            Int32 extraHeaderSheetRow = tableArea.SheetOriginRow - ExtraTableHeaderRowHeight;
            if (extraHeaderSheetRow <= 0)
            {
                return tableArea.Range;
            }

            ExcelRange extraRange = Table.RuntimeWorksheet.Worksheet.GetRange(extraHeaderSheetRow,
                tableArea.SheetOriginColumn, tableArea.SheetExtentRow,
                tableArea.SheetExtentColumn);

            return extraRange;
        }

        /// <summary>
        /// Render column group information in the extra header row, one row above the
        /// table header. Columns that are not in a column group get the style of their
        /// table header cell copied to the extra header row.
        /// </summary>
        internal void RenderGroupHeaders()
        {
            if (!IsExtraTableHeaderDefined())
            {
                return;
            }
            RTColumnGroupInfo groupInfo = GroupInfo;
            if (!groupInfo.HasColumnGroups)
            {
                //  No group headers.
                return;
            }
            ReadOnlyCollection<ColumnGroup> columnGroups = groupInfo.ColumnGroups;
            int headerSheetRow = this.Table.TableHeaderRow;
            int extraHeaderRow = headerSheetRow - ExtraTableHeaderRowHeight;
            if (extraHeaderRow <= 0)
            {
                //  No space for headers then, so we're done.
                return;
            }
            ReadOnlyCollection<int> independentColumns = groupInfo.IndependentColumns;

            ExcelApplication.Instance.InvokeWithNoScreenUpdating(() =>
            {
                IList<RTColumn> visibleRtColumns = groupInfo.VisibleColumns;

                //  Step 1. For the non-grouped columns, copy the style of the table header
                //          cell to the extra header cell and remove its bottom border.

                foreach (int n in independentColumns)
                {
                    Int32 column = visibleRtColumns[n].SheetOriginColumn;
                    ExcelRange headerCell = this.RuntimeWorksheet.Worksheet.GetRange(headerSheetRow, column,
                        headerSheetRow, column);
                    ExcelRange headerCell2 = GetExtraHeaderRange(extraHeaderRow, column, column);
                    string styleName = headerCell.StyleName;
                    headerCell2.ApplyStyle(styleName);
                    headerCell2.RemoveBorder(ExcelRange.BordersIndex.EdgeBottom);
                }

                //  Step 2. Label and center the header across each group.
                foreach (ColumnGroup grp in columnGroups)
                {
                    Int32 firstColumn = visibleRtColumns[grp.StartColumn].SheetOriginColumn;
                    Int32 lastColumn = visibleRtColumns[grp.EndColumn].SheetOriginColumn;
                    if (lastColumn < firstColumn)
                    {
                        lastColumn = firstColumn;
                    }
                    GetExtraHeaderRange(extraHeaderRow, firstColumn, firstColumn).Value2 = grp.GroupHeaderLabel;
                    ExcelRange headerCell = GetExtraHeaderRange(extraHeaderRow, firstColumn, lastColumn);
                    string styleName = grp.GroupHeaderStyleName;
                    headerCell.ApplyStyleWithCenterAcrossSelection(styleName);
                    if (!String.IsNullOrWhiteSpace(grp.GroupHeaderTooltip))
                    {
                        //  Add a tooltip comment attached to the last column.
                        GetExtraHeaderRange(extraHeaderRow, lastColumn, lastColumn).
                            AddOrReplaceComment(grp.GroupHeaderTooltip.Trim(), RTTooltip.TooltipStyle);
                    }
                }

                ApplyLocked();
            });
        }

        /// <summary>
        /// Clear the extra header row, one row above the table's named range.
        /// </summary>
        internal void ClearGroupHeaders()
        {
            if (!IsExtraTableHeaderDefined())
            {
                return;
            }

            if (!HasColumnGroups)
            {
                //  No group headers.
                return;
            }

            //  For whatever the extra header range is - clear it.
            ExcelRange extraHeaderRange = GetEntireExtraHeaderRange();
            if (extraHeaderRange != null)
            {
                extraHeaderRange.Clear();
            }
        }

        private bool IsExtraTableHeaderDefined()
        {
            return Table.TableDef.IsColumnGroupDefinedInMetadata(extraTableHeaderOnly: true);
        }

        private ExcelRange GetExtraHeaderRange(int extraHeaderRow, int startColumn, int endColumn)
        {
            int extraHeaderLastRow = extraHeaderRow + ExtraTableHeaderRowHeight - 1;
            return RuntimeWorksheet.Worksheet.GetRange(extraHeaderRow, startColumn, extraHeaderLastRow, endColumn);
        }

        private ExcelRange GetEntireExtraHeaderRange()
        {
            ExcelRangeArea tableArea = Table.GetNamedRangeArea();
            if (tableArea == null)
            {
                return null;
            }
            Int32 extraHeaderSheetRow = tableArea.SheetOriginRow - ExtraTableHeaderRowHeight;
            if (extraHeaderSheetRow <= 0)
            {
                return null;
            }
            Int32 firstColumn = tableArea.SheetOriginColumn;
            Int32 lastColumn = tableArea.SheetExtentColumn;
            return GetExtraHeaderRange(extraHeaderSheetRow, firstColumn, lastColumn);
        }

        private void ApplyLocked()
        {
            if (!RuntimeWorksheet.ApplyRangeLocking)
            {
                return;
            }

            ExcelRange extraRange = GetEntireExtraHeaderRange();
            if (extraRange != null)
            {
                extraRange.Locked = true;
            }
        }

        private bool HasColumnGroups
        {
            get
            {
                return GroupInfo.HasColumnGroups;
            }
        }

        private RTColumnGroupInfo GroupInfo
        {
            get
            {
                return new RTColumnGroupInfo(Table);
            }
        }

        private sealed class RTColumnGroupInfo : TableColumnGroupInfo
        {
            private const String GroupHeaderBoundaryStart   = "start";
            private const String GroupHeaderBoundaryEnd     = "end";
            internal RTColumnGroupInfo(RTTable table) : base ()
            {
                List<RTColumn> rtColumns = table.ColumnCollection.Columns;
                List<ColumnForGrouping> columns = new List<ColumnForGrouping>();
                List<RTColumn> visibleRtColumns = new List<RTColumn>();

                foreach (RTColumn rtColumn in rtColumns)
                {
                    if ((rtColumn != null) && rtColumn.IsVisible)
                    {
                        visibleRtColumns.Add(rtColumn);
                        ColumnForGrouping column = new ColumnForGrouping();
                        column.GroupHeaderLabel     = rtColumn.GroupHeaderLabel;
                        column.GroupHeaderStyleName = rtColumn.GroupHeaderStyleName;
                        column.GroupHeaderTooltip   = rtColumn.GroupHeaderTooltip;
                        column.GroupBoundary        = rtColumn.GroupBoundary;
                        columns.Add(column);
                    }
                }
                this.VisibleColumns = visibleRtColumns;

                //  Have base calculate the group information from those visible columns.
                CalculateColumnGroupInfo(columns.ToArray());
            }
            internal Boolean HasColumnGroups
            {
                get
                {
                    return ColumnGroups.Count != 0;
                }
            }

            internal IList<RTColumn> VisibleColumns { get; private set; }

            protected override bool IsStartColumn(ColumnForGrouping column)
            {
                string boundaryType = column.GroupBoundary;
                String groupHeaderLabel = column.GroupHeaderLabel;

                return GroupHeaderBoundaryStart.Equals(boundaryType, StringComparison.OrdinalIgnoreCase) &&
                       !String.IsNullOrEmpty(groupHeaderLabel);
            }

            protected override bool IsEndColumn(ColumnForGrouping column)
            {
                string boundaryType = column.GroupBoundary;
                return GroupHeaderBoundaryEnd.Equals(boundaryType, StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
