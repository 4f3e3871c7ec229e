using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.compdef;

namespace oracle.adf.client.windows.excel.designtime.uicomponent
{
    /// <summary>
    /// Contains the set of all column group information for a table's columns in the designer.
    /// </summary>
    internal sealed class DTColumnGroupInfo : TableColumnGroupInfo
    {
        /// <summary>
        /// Constructor. Initializes all the column grouping information based on the given columns.
        /// </summary>
        /// <param name="columns">List of columns for the table</param>
        internal DTColumnGroupInfo(Column[] columns)
        {
            ColumnForGrouping[] columnsForGrouping = CreateColumnsForGrouping(columns);
            CalculateColumnGroupInfo(columnsForGrouping);
        }

        #region TableColumnGroupInfo Members

        /// <summary>
        /// Is the given column the first column in a group?
        /// </summary>
        /// <param name="column"></param>
        /// <returns></returns>
        protected override bool IsStartColumn(ColumnForGrouping column)
        {
            string groupBoundary = column.GroupBoundary;
            string groupHeaderLabel = column.GroupHeaderLabel;
            return (!string.IsNullOrEmpty(groupBoundary)) && (!string.IsNullOrEmpty(groupHeaderLabel));
        }

        /// <summary>
        /// Is the given column the last column in a group?
        /// </summary>
        /// <param name="column"></param>
        /// <returns></returns>
        protected override bool IsEndColumn(ColumnForGrouping column)
        {
            string groupBoundary = column.GroupBoundary;
            string groupHeaderLabel = column.GroupHeaderLabel;
            return (!string.IsNullOrEmpty(groupBoundary)) && string.IsNullOrEmpty(groupHeaderLabel);
        }

        #endregion TableColumnGroupInfo Members

        #region DTColumnGroupInfo Members

        /// <summary>
        /// Create an array of columns used for figuring our column grouping.
        /// </summary>
        /// <param name="columns">Columns from the designer</param>
        /// <returns>Array of ColumnForGrouping that represent the given columns.</returns>
        private static ColumnForGrouping[] CreateColumnsForGrouping(Column[] columns)
        {
            System.Collections.Generic.List<ColumnForGrouping> columnList = new System.Collections.Generic.List<ColumnForGrouping>();
            foreach (Column column in columns)
            {
                EditableColumn editableColumn = column as EditableColumn;
                ColumnForGrouping columnForGrouping = new ColumnForGrouping();
                columnForGrouping.GroupHeaderLabel = (editableColumn.GroupHeader.Label) == null ? string.Empty : editableColumn.GroupHeader.Label.Value;
                columnForGrouping.GroupHeaderStyleName = (editableColumn.GroupHeader.StyleName) == null ? string.Empty : editableColumn.GroupHeader.StyleName.Value;
                columnForGrouping.GroupHeaderTooltip = (editableColumn.GroupHeader.Tooltip) == null ? string.Empty : editableColumn.GroupHeader.Tooltip.Value;
                columnForGrouping.GroupBoundary = (editableColumn.GroupHeader.Boundary) == null ? string.Empty : editableColumn.GroupHeader.Boundary.Value;
                columnList.Add(columnForGrouping);
            }
            return columnList.ToArray();
        }

        #endregion DTColumnGroupInfo Members
    }
}
