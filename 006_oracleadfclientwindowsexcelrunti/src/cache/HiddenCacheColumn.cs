using System;

using oracle.adf.client.windows.excel.common.compdef.cache;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.worksheet;

namespace oracle.adf.client.windows.excel.runtime.cache
{
    /// <summary>
    /// Represents an area on the worksheet where binding data can be stored.
    /// The hidden table row storage column is an actual column in the runtime
    /// worksheet that is hidden from view.
    /// </summary>
    internal class HiddenCacheColumn
    {
        internal HiddenCacheColumn(RuntimeWorksheet runtimeWorksheet)
        {
            if(runtimeWorksheet == null)
            {
                throw new ArgumentNullException("runtimeWorksheet");
            }
            m_runtimeWorksheet = runtimeWorksheet;
        }

        /// <summary>
        /// Deletes the hidden table row cache column, if it exists.
        /// </summary>
        internal void DeleteHiddenTableRowCacheColumn()
        {
            ExcelRange headerRange = m_runtimeWorksheet.Worksheet.GetRange(HiddenTableRowCacheAddr);
            object columnHeaderValue = headerRange.Value2;
            if (columnHeaderValue == null ||
                !columnHeaderValue.ToString().Equals(HiddenTableRowCacheColumnHeaderLabel))
            {
                // The column hasn't been created, so skip
                return;
            }

            headerRange.GetEntireColumn().Delete(ExcelDeleteShiftDirection.Left);
        }
        
        /// <summary>
        /// Ensures that a hidden table row cache column exists. This
        /// is an internal column that stores binding information about
        /// rows containing components on the worksheet.
        /// </summary>
        internal void EnsureHiddenTableRowCacheColumn()
        {
            // See bug 10080364 and bug 10026858
            if (!RequiresHidingRowCacheColumn())
            {
                return;
            }
            
            ExcelRange headerRange = m_runtimeWorksheet.Worksheet.GetRange(HiddenTableRowCacheAddr);
            object columnHeaderValue = headerRange.Value2;
            if (columnHeaderValue == null ||
                !columnHeaderValue.ToString().Equals(HiddenTableRowCacheColumnHeaderLabel))
            {
                headerRange.GetEntireColumn().Insert(ExcelInsertShiftDirection.Right);
                // Need to re-acquire because the range has shifted
                headerRange = m_runtimeWorksheet.Worksheet.GetRange(HiddenTableRowCacheAddr);
                m_runtimeWorksheet.Protector.InvokeUnprotected(delegate { headerRange.Value2 = HiddenTableRowCacheColumnHeaderLabel; });
            }

            ExcelRange hiddenColumn = headerRange.GetEntireColumn();
            if (hiddenColumn.WrapText)
            {
                hiddenColumn.WrapText = false;
            }

            if (!hiddenColumn.Hidden)
            {
                // Hide the column on each access, NOT when EXCEL is invisible.
                // Bug:11858670
                hiddenColumn.Hidden = true;
            }
        }

        /// <summary>
        /// Returns true if the runtime spreadsheet contains Read-Only Tables
        /// (which don't use row storage), or if the spreadsheet predates row storage.
        /// </summary>
        private bool RequiresHidingRowCacheColumn()
        {
            if (m_hideColumnASet)
            {
                return m_hideColumnA;
            }
            
            // First see if the version number doesn't exist (to check if the spreadsheet was created
            // before we used data column 1 (A) as Row Storage)
            string metadataVersionExists = m_runtimeWorksheet.Controller.StartupInfo.EnabledVersion;
            m_hideColumnA = String.IsNullOrEmpty(metadataVersionExists) || HasROTs();
            m_hideColumnASet = true;
            return m_hideColumnA;
        }

        /// <summary>
        /// Returns true if the runtime spreadsheet contains Read-Only Tables
        /// (which don't use row storage).
        /// </summary>
        private bool HasROTs()
        {
            foreach (CellComponentDefCache defCache in m_runtimeWorksheet.DefCache.AllComponents)
            {
                if (defCache is ReadOnlyTableDefCache)
                {
                    // Row Storage is used only for edit table/forms ie tables with primary key attributes
                    // this covers virtual rows and all other cases where this situation may arise
                    return true;
                }
            }
            return false;
        }

        #region Member variables
        /// <summary>
        /// The runtimeWorksheet that this HiddenTableRowCacheColumn belongs to.
        /// </summary>
        private RuntimeWorksheet m_runtimeWorksheet;
        private bool m_hideColumnA = true;
        // used to ensure that column is set only once
        private bool m_hideColumnASet;

        private const string HiddenTableRowCacheColumnHeaderLabel = "TABLE_ROW_CACHE_COLUMN";
        private const string HiddenTableRowCacheAddr = "$A$1";
        #endregion
    }
}
