/*
 * Typed metadata row for an editable table, whose settings are a Table object stored as XML. It
 * lists the full set of table operations and reserves four column ids for bookkeeping columns.
 * Construction and caching follow the same two paths as the read-only tree table: wrapping an
 * existing row deserializes the settings at once and builds column metadata, while a new row is
 * marked with the Table element type and gets its settings through the Table setter.
 */
using System;
using System.Collections.Generic;


using oracle.adf.client.windows.common_internal.validation.attribute;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.common.compdef;

namespace oracle.adf.client.windows.excel.common.uimetadata
{
    /// <summary>
    /// <para>Representation of a table metadata construct in the excel sheet. Data on the
    /// table is described in more detail in the <see cref="Table"/> class.</para>
    /// </summary>
    [SupportsConfigValidation]
    public class TableMetadata : TableMetadataSheetRow
    {
        #region Supported static methods

        /// <summary>
        /// Supported methods on a table.
        /// </summary>
        private static readonly List<String> EditableComponentMethods =
            new List<string>
            {
                // these method should be in alphabetical order whether they are component
                // or static methods
                TableMetadataSheetRow.MethodClearCachedRowAttributes,
                TableMetadataSheetRow.MethodDeleteFlaggedRows,
                TableMetadataSheetRow.MethodDisplayRowErrors,
                TableMetadataSheetRow.MethodDisplayTableErrors,
                TableMetadataSheetRow.MethodDownload,
                TableMetadataSheetRow.MethodDownloadFlaggedRows,
                TableMetadataSheetRow.MethodDownloadForInsert,
                TableMetadataSheetRow.MethodFlagAllRows,
                TableMetadataSheetRow.MethodInitialize,
                TableMetadataSheetRow.MethodMarkAllRowsChanged,
                TableMetadataSheetRow.MethodMarkAllRowsUnchanged,
                TableMetadataSheetRow.MethodRowDownSync,
                TableMetadataSheetRow.MethodRowUpSync,
                TableMetadataSheetRow.MethodUnflagAllRows,
                TableMetadataSheetRow.MethodUpload
            };
        #endregion

        #region reserved column names
        /// <summary>Changed reserved column's id.</summary>
        public const string ChangedColumnId    = @"_ADF_ChangedColumn";
        /// <summary>Status reserved column's id.</summary>
        public const string StatusColumnId 	   = @"_ADF_StatusColumn";
        /// <summary>Flag reserved column's id.</summary>
        public const string FlagColumnId       = @"_ADF_FlagColumn";
        /// <summary>RowKey reserved column's id.</summary>
        public const string RowKeyColumnId     = @"_ADF_RowKeyColumn";
        #endregion

        /// <summary>
        /// Cached settings, filled in the copy constructor, on the first read of Table, or by
        /// assignment.
        /// </summary>
        private Table m_table ;

        /// <summary>
        /// Constructors.
        /// </summary>
        /// <param name="mdRow">metadata row whose xml contains table md</param>
        internal TableMetadata(MetadataSheetRow mdRow) : base(mdRow)
        {
            // this is a copy
            m_table = DeserializeMetadata(typeof(Table)) as Table;
            // Column metadata is built from the deserialized columns, so the cache must be loaded
            // first.
            InitializeColumnMetadata(m_table.Columns);
        }

        /// <summary>
        /// Constructors.
        /// </summary>
        /// <param name="metadataManager">the metadata manager</param>
        /// <param name="origin">upper most left cell (origin) of this table</param>
        public TableMetadata(UIMetadataMgr metadataManager, ExcelRange origin) : base(metadataManager, origin)
        {
            // Written to the first cell so that the row can be recognized as an editable table
            // when it is read back.
            this.ElementType = @"Table";
        }

        /// <summary>
        /// Supported methods for the table metadata.
        /// </summary>
        public override List<String> ComponentMethods
        {
            get
            {
                return EditableComponentMethods;
            }
        }

        /// <summary>
        /// Wrapper property that calls the table's id. Helps in various util methods.
        /// </summary>
        [SupportsConfigValidation(false)]
        [ValidationComment(@"wrapper on Table.ComponentID")]
        public override string Id
        {
            get
            {
                // May deserialize the settings on first use.
                return this.Table.ComponentID ;
            }
        }

        /// <summary>
        /// Table described in this cell.
        /// </summary>
        /// <remarks>see Table</remarks>
        [NoValidationRules(@"see Table")]
        public Table Table
        {
            get
            {
                if (m_table == null)
                {
                    // Loaded only once; the cached object is returned on every later read.
                    m_table = this.DeserializeMetadata(typeof(Table)) as Table ;
                }

                return m_table;
            }
            set
            {
                m_table = value;
                // Each assignment serializes the settings again and rewrites the XML cells
                // immediately.
                this.SerializeMetadata(m_table);
            }
        }

        #region utilities

        /// <summary>
        /// Utility that determines whether the column is one of several reserved columns.
        /// </summary>
        /// <param name="id">id of column</param>
        /// <returns>true if column is reserved; false if not</returns>
        public static bool IsColumnReserved(string id)
        {
            // A null or empty id is never reserved.
            if (String.IsNullOrEmpty(id))
            {
                return false;
            }

            // An exact, case-sensitive match against the four constants, so _ADF_FlagColumn is
            // reserved but _adf_flagcolumn is not.
            return id.Equals(ChangedColumnId) || 
                   id.Equals(StatusColumnId) || 
                   id.Equals(FlagColumnId) || 
                   id.Equals(RowKeyColumnId);
        }
        #endregion

    }
}
