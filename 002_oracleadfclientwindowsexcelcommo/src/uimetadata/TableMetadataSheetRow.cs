/*
 * Shared base for table-like components whose settings include an array of columns. It turns that
 * array into ColumnMetadata entries kept in declaration order and derives the component's
 * horizontal bounds from their origins. It also reads and writes per-column origin references kept
 * in the metadata row after the XML cell: column 0 reuses the row's own origin cell, and column n
 * for n of 1 or more uses cell index n + 2. Subclasses must call InitializeColumnMetadata after
 * deserializing their settings; otherwise Columns stays empty and the bounds fall back to Origin.
 */
using System;
using System.Collections.Generic;

using oracle.adf.client.windows.common_internal.validation.attribute;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.common.compdef;

namespace oracle.adf.client.windows.excel.common.uimetadata
{
    /// <summary>
    /// <para>Representation of a row of table metadata in the excel sheet.</para>
    /// </summary>
    public abstract class TableMetadataSheetRow : WorksheetComponentMetadata
    {
        #region Supported component methods

        /// <summary>Supported method on a component (<c>Download</c>).</summary>
        public const string MethodDownload              = @"Download" ;
        /// <summary>Supported method on a component (<c>Upload</c>).</summary>
        public const string MethodUpload                = @"Upload" ;
        /// <summary>Supported method on a component (<c>DeleteFlaggedRows</c>).</summary>
        public const string MethodDeleteFlaggedRows     = @"DeleteFlaggedRows" ;
        /// <summary>Supported method on a component (<c>FlagAllRows</c>).</summary>
        public const string MethodFlagAllRows           = @"FlagAllRows" ;
        /// <summary>Supported method on a component (<c>UnflagAllRows</c>).</summary>
        public const string MethodUnflagAllRows         = @"UnflagAllRows" ;
        /// <summary>Supported method on a component (<c>DownloadFlaggedRows</c>).</summary>
        public const string MethodDownloadFlaggedRows   = @"DownloadFlaggedRows" ;
        /// <summary>Supported method on a component (<c>RowUpSync</c>).</summary>
        public const string MethodRowUpSync             = @"RowUpSync" ;
        /// <summary>Supported method on a component (<c>RowDownSync</c>).</summary>
        public const string MethodRowDownSync           = @"RowDownSync" ;
        /// <summary>Supported method on a component (<c>ClearCachedRowAttributes</c>).</summary>
        public const string MethodClearCachedRowAttributes = @"ClearCachedRowAttributes" ;
        /// <summary>Supported method on a component (<c>DownloadForInsert</c>).</summary>
        public const string MethodDownloadForInsert     = @"DownloadForInsert" ;
        /// <summary>Supported method on a component (<c>MarkAllRowsChanged</c>).</summary>
        public const string MethodMarkAllRowsChanged    = @"MarkAllRowsChanged" ;
        /// <summary>Supported method on a component (<c>MarkAllRowsUnchanged</c>).</summary>
        public const string MethodMarkAllRowsUnchanged  = @"MarkAllRowsUnchanged" ;
        /// <summary>Supported method on a component (<c>Initialize</c>).</summary>
        public const string MethodInitialize            = @"Initialize" ;
        /// <summary>Supported method on a component (<c>DisplayRowErrors</c>).</summary>
        public const string MethodDisplayRowErrors      = @"DisplayRowErrors" ;
        /// <summary>Supported method on a component (<c>DisplayTableErrors</c>).</summary>
        public const string MethodDisplayTableErrors    = @"DisplayTableErrors" ;
        #endregion

        /// <summary>
        /// Filled only by InitializeColumnMetadata; each entry's index equals its position in the
        /// source array.
        /// </summary>
        private List<ColumnMetadata> m_mdColumns = new List<ColumnMetadata>();

        public TableMetadataSheetRow(MetadataSheetRow copy) : base(copy)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="metadataManager">the metadata manager</param>
        /// <param name="origin">address of the sheet name where this md component starts</param>
        protected TableMetadataSheetRow(UIMetadataMgr metadataManager, ExcelRange origin) : 
            base(metadataManager, origin)
        {
        }

        /// <summary>
        /// Utility that initializes column metadata from an existing 
        /// array of column component templates.
        /// </summary>
        /// <param name="columns">array of column templates</param>
        protected void InitializeColumnMetadata(oracle.adf.client.windows.excel.common.compdef.Column[] columns)
        {
            // A null or empty array leaves the list untouched, so the bounds and footprint fall
            // back to the table's own origin.
            if (columns == null || columns.Length == 0)
            {
                return;
            }

            // Each template receives its array index; for example, the third template becomes
            // ColumnMetadata with index 2.
            m_mdColumns.Add(new ColumnMetadata(columns[0], 0, this));
            for (int i=  1; i < columns.Length; i++)
            {
                m_mdColumns.Add(new ColumnMetadata(columns[i], i, this));
            }
        }

        /// <summary>
        /// Determines where the origin of the component is (simply the most top-
        /// most, leftmost origin of allchildren) in a sheet.
        /// </summary>
        public override ExcelRange SheetOriginCell 
        {
            get
            {
                ExcelRange sheetOriginCell = null ;

                // Only sheet columns are compared and rows are ignored; among origins in the same
                // sheet column the first one listed wins, because the comparison is strict.
                foreach (ColumnMetadata cm in m_mdColumns)
                {
                    ExcelRange colOrigin = cm.Origin ;
                    // Columns without a resolvable origin are skipped rather than ending the
                    // search.
                    if (colOrigin == null)
                    {
                        continue ;
                    }

                    if (sheetOriginCell == null || colOrigin.SheetColumn < sheetOriginCell.SheetColumn)
                    {
                        sheetOriginCell = colOrigin ;
                    }
                }

                // Falls back to the row's own origin when no column has one, for example when the
                // table has no columns.
                return sheetOriginCell == null ? Origin : sheetOriginCell ;
            }
        }

        /// <summary>
        /// Determines where the extent of the component is (simply the most bottom-
        /// most, rightmost extent of all children) in a sheet.
        /// </summary>
        public override ExcelRange SheetExtentCell
        {
            get
            {
                ExcelRange sheetExtentCell = null;
                foreach(ColumnMetadata cm in m_mdColumns)
                {
                    ExcelRange colOrigin = cm.Origin;
                    if (colOrigin == null)
                    {
                        continue ;
                    }

                    // Mirror of SheetOriginCell: keeps the origin with the largest sheet column, a
                    // tie keeps the earlier one, and the result is that column's origin cell
                    // rather than the far corner of its data.
                    if (sheetExtentCell == null || colOrigin.SheetColumn > sheetExtentCell.SheetColumn)
                    {
                        sheetExtentCell = colOrigin;
                    }
                }

                return sheetExtentCell == null ? Origin : sheetExtentCell;
            }
        }

        /// <summary>
        /// Metadata for this table's columns.
        /// </summary>
        [ValidationComment(@"xml.Table does not validate columns; validation is done via this property")]
        [NoDuplicates(@"Column")]
        [NonNull]
        public List<ColumnMetadata> Columns
        {
            get
            {
                return m_mdColumns;
            }
        }

        #region utilities
        /// <summary>
        /// Safely finds a ColumnMetadata with given column name.
        /// </summary>
        /// <param name="colId">a column with a matching name</param>
        /// <returns>column metadata of passed in column (null if not found)</returns>
        internal ColumnMetadata FindColumn(string colId)
        {
            // A null or empty id finds nothing instead of throwing.
            if (String.IsNullOrEmpty(colId))
            {
                return null;
            }

            foreach (ColumnMetadata cmd in m_mdColumns)
            {
                // A case-sensitive ordinal comparison; the first column with a matching ID is
                // returned, so later duplicates are never reached.
                if (colId.Equals(cmd.Column.ID))
                {
                    return cmd;
                }
            }

            return null;
        }
        #endregion

        public override List<string> GetFootprintAddresses()
        {
            List<string> addrList = new List<string>();

            // A table without columns covers only its origin cell.
            if (Columns == null || Columns.Count == 0)
            {
                ExcelRange originCell = Origin;
                if (originCell != null)
                {
                    int tCol = originCell.SheetColumn;
                    int tRow = originCell.SheetRow;
                    // The same row is passed as both row bounds and the same column as both column
                    // bounds, which gives a single cell.
                    ExcelRangeStringUtils.AppendRangeString(addrList, tRow, tRow, tCol, tCol);
                }
            }
            else
            {
                foreach (ColumnMetadata colMd in Columns)
                {
                    ExcelRange originCell = colMd.Origin;
                    if (originCell != null)
                    {
                        int tCol = originCell.SheetColumn;
                        int tRow = originCell.SheetRow;
                        // Each column adds its origin row and the row below it, within that one
                        // column; an origin in row 5, column 3 adds rows 5 to 6 of column 3.
                        ExcelRangeStringUtils.AppendRangeString(addrList, tRow, tRow + 1, tCol, tCol);
                    }
                }
            }

            return addrList;
        }

        /// <summary>
        /// Gets the column origin address.
        /// </summary>
        /// <param name="iCol">the column index</param>
        /// <returns>the cell containing the origin address</returns>
        public ExcelRange GetColumnOrigin(int iCol)
        {
            // Column 0 shares the row's origin cell instead of having a slot of its own.
            if (iCol == 0)
            {
                return this.Origin;
            }

            // Maps column n to cell index n + 2, so column 1 uses index 3, the first cell after
            // the XML cell, and column 4 uses index 6.
            int iRow = 3 + (iCol - 1);
            ExcelRange origCell = this.SheetRow[0, iRow] ;
            // Returns the range that the slot refers to, not the slot cell itself.
            return origCell.GetCellRangeReference() ;
        }

        /// <summary>
        /// Gets the column origin address.
        /// </summary>
        /// <param name="iCol">the column index</param>
        /// <returns>the column origin address</returns>
        public string GetColumnOriginAddress(int iCol)
        {
            if (iCol == 0)
            {
                return this.OriginAddress;
            }

            // Uses the same slot mapping as GetColumnOrigin but returns the reference formula
            // text.
            int iRow = 3 + (iCol - 1);
            ExcelRange origCell = this.SheetRow[0, iRow] ;
            return origCell.GetCellRangeReferenceFormula() ;
        }

        /// <summary>
        /// Sets the column origin address.
        /// </summary>
        /// <param name="iCol">the column index</param>
        /// <param name="originAddress">the column origin address</param>
        public void SetColumnOriginAddress(int iCol, string originAddress)
        {
            // Column 0 updates the row's origin, which is also the fallback used by
            // SheetOriginCell and SheetExtentCell.
            if (iCol == 0)
            {
                this.OriginAddress = originAddress;
                return;
            }

            int iRow = 3 + (iCol - 1);
            ExcelRange origCell = this.SheetRow[0, iRow] ;
            // Writes the reference into the slot cell, so this mapping must stay the same as the
            // one the getters use.
            origCell.SetCellRangeReference(originAddress) ;
        }
    }
}
