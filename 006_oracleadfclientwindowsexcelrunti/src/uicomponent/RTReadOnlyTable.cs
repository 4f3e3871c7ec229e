/*
 * Shows a read-only table on a worksheet, bound to a server range binding looked up by the table's
 * tree ID. Each sheet row has a hidden cache cell. Downloaded rows write their model row offset as
 * text there, and inserted rows write "-1". When the user selects a row, SetRowOffsetUpdateModel
 * reads that cell back and moves the server's current row, optionally resynchronising the model.
 * Bind must run before any member that reads m_table.
 */
namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
    using oracle.adf.client.windows.datamanager;
    using oracle.adf.client.windows.excel.common;
    using oracle.adf.client.windows.excel.common.compdef;
    using oracle.adf.client.windows.excel.common.uimetadata;
    using oracle.adf.client.windows.excel.om.api;

    internal sealed class RTReadOnlyTable : RTTableComponent
    {
        /// <summary>
        /// Null until Bind runs; RowLimit, CountModelTableRows and SetModelRowOffset dereference
        /// it.
        /// </summary>
        private CtrlRangeBinding m_table;

        public RTReadOnlyTable(DIWorksheet diSheet, RTComponentCollection parent, ReadOnlyTreeTableMetadata mdTable) 
            : base(diSheet, parent, mdTable, ((TableMetadataSheetRow)mdTable).Columns)
        {
            InitializeIsPlaceholderRow();
        }

        public override void Bind()
        {
            m_table = (CtrlRangeBinding)UIComponentUtils.FindControlBinding(
                m_diSheet.BindingContainer, BindingID, typeof(CtrlRangeBinding));
            base.Bind();
        }
        public override void Terminate()
        {
            base.Terminate();
        }

        public override string Id
        {
            get
            {
                return ((CellComponent)Table).ComponentID;
            }
        }

        public override RTWorksheetComponent.SheetComponentType Type
        {
            get { return SheetComponentType.ReadOnlyTreeTable;}
        }
        
        /// <summary>
        /// The cache value is the offset itself, so model row 3 stores "3", which
        /// SetRowOffsetUpdateModel later parses back to 3.
        /// </summary>
        internal override string GetRowCacheDataForDownload(int rowOffset)
        {
            return rowOffset.ToString();
        }

        internal override void SetModelRowOffset(int rowOffset, bool callSyncModel)
        {
            // SyncModel runs only when SetCurrentRow reports a change, so selecting the
            // already-current row triggers no resync.
            bool updated = m_table.SetCurrentRow(rowOffset, false);
            if (updated)
            {
                if(callSyncModel)
                {
                    m_diSheet.BindingContainer.SyncModel(false);
                }
            }
        }

        /// <summary>
        /// Always returns true, including when the cache cell is missing, empty or negative; the
        /// sheet offset is recorded in all cases.
        /// </summary>
        internal override bool SetRowOffsetUpdateModel(int rowOffset, bool callSyncModel)
        {
            this.RowOffset = rowOffset;
            ExcelRange cell = this.RowCacheCell;
            if (cell == null || cell.Value2 == null)
            {
                return true;
            }
            string strOffset = cell.Value2.ToString();
            if (string.IsNullOrEmpty(strOffset))
            {
                return true;
            }
            // Text that is not an integer makes int.Parse throw.
            int offset = int.Parse(strOffset);
            // Negative values, such as the "-1" written for inserted rows, have no model row, so
            // the server's current row is left unchanged.
            if (offset < 0)
            {
                return true;
            }
            SetModelRowOffset(offset, callSyncModel);
            return true;
        }

        #region Accessors
        internal override CtrlRangeBinding TableBinding
        {
            get { return m_table; }
        }

        private TableComponent Table
        {
            get { return (m_mdRow as ReadOnlyTreeTableMetadata).Table; }
        }

        private BindingID BindingID
        {
            get { return (m_mdRow as ReadOnlyTreeTableMetadata).Table.TreeID; }
        }

        public override bool ReadOnly
        {
            get{ return true;} 
        }

        internal override int RowLimit
        {
            get 
            { 
                return m_table.RowLimit;
            }
            set
            { 
                m_table.RowLimit = value; 
            }
        }

        protected override bool ReturnRowsWhenLimitExceeded
        {
            get
            {
                return m_table.ReturnRowsWhenLimitExceeded;
            }
            set
            {
                m_table.ReturnRowsWhenLimitExceeded = value;
            }
        }

        internal override int CountModelTableRows
        {
            get { return m_table.RowCount; }
        }

        #endregion

        #region Refactor
        internal override void WriteInsertRowCacheData(ExcelRange range)
        {
            // The "-1" marker is skipped by the negative-offset check in SetRowOffsetUpdateModel.
            range.Value2 = "-1";
        }

        internal override RTTableComponent.RowMode GetRowModeForSheetRow(int sheetRowIndex)
        {
            // Every sheet row reports RowMode.All, whatever its index.
            return RowMode.All;
        }
        #endregion Refactor
    }


}
