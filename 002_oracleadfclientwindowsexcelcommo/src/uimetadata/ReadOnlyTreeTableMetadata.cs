/*
 * Typed metadata row for a read-only tree table, whose settings are a ReadOnlyTreeTable object
 * stored as XML in the row, and which supports only the Download method. When it wraps an existing
 * row, it deserializes the settings at once to build column metadata. When it is created fresh, it
 * marks the row's type and expects the settings to be assigned through Table, whose setter writes
 * them straight to the sheet.
 */
using System;
using System.Collections.Generic;

using oracle.adf.client.windows.common_internal.validation.attribute;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.common.compdef;

namespace oracle.adf.client.windows.excel.common.uimetadata
{
    /// <summary>
    /// <para>Representation of a read only tree table uimetdata construct in the excel 
    /// sheet. Data on the read only tree table are described in more detail in the 
    /// <see cref="ReadOnlyTreeTable"/> class.</para>
    /// </summary>
    [SupportsConfigValidation]
    public class ReadOnlyTreeTableMetadata : TableMetadataSheetRow
    {
        #region Supported static methods

        /// <summary>
        /// Supported methods on a read only tree table.
        /// </summary>
        private static readonly List<String> ReadonlyComponentMethods = 
            new List<string>
            {
                // static methods supported on a component with metadata 
                TableMetadataSheetRow.MethodDownload
            };
        #endregion

        /// <summary>
        /// Cached deserialized settings; null until they are first read or assigned.
        /// </summary>
        private ReadOnlyTreeTable m_table ;

        /// <summary>
        /// Constructors.
        /// </summary>
        /// <param name="mdRow">metadata row whose xml contains readonly treetable md</param>
        internal ReadOnlyTreeTableMetadata(MetadataSheetRow mdRow) : base(mdRow)
        {
            // this is a copy
            m_table = this.DeserializeMetadata(typeof(ReadOnlyTreeTable)) as ReadOnlyTreeTable;
            // Needs the deserialized columns, so it runs only after DeserializeMetadata has filled
            // m_table.
            InitializeColumnMetadata(m_table.Columns);
        }

        /// <summary>
        /// Constructors.
        /// </summary>
        /// <param name="metadataManager">the metadata manager</param>
        /// <param name="origin">upper most left cell (origin) of this tree table</param>
        public ReadOnlyTreeTableMetadata(UIMetadataMgr metadataManager, ExcelRange origin) 
        : base(metadataManager, origin)
        {
            // Stored in the first cell so that the row's kind can be read back from the sheet.
            this.ElementType = @"ReadOnlyTreeTable";
        }

        /// <summary>
        /// Wrapper property that calls the table's id. Helps in various util methods.
        /// </summary>
        [SupportsConfigValidation(false)]
        [ValidationComment(@"wrapper on ReadOnlyTreeTable.ComponentID")]
        public override string Id
        {
            get
            {
                // Reading Id may trigger deserialization through Table.
                return Table.ComponentID ;
            }
        }

        /// <summary>
        /// Supported methods for the table metadata.
        /// </summary>
        public override List<String> ComponentMethods
        {
            get
            {
                return ReadonlyComponentMethods;
            }
        }

        /// <summary>
        /// readonlytreetable described in this cell.
        /// </summary>
        /// <remarks>see ReadOnlyTreeTable</remarks>
        [NoValidationRules(@"see ReadOnlyTreeTable")]
        public ReadOnlyTreeTable Table
        {
            get
            {
                if (m_table == null)
                {
                    // Deserializes only once; later reads return the cached object, so changes
                    // written directly to the cells afterwards are not picked up.
                    m_table = this.DeserializeMetadata(typeof(ReadOnlyTreeTable)) as ReadOnlyTreeTable ;
                }

                return m_table;
            }

            set
            {
                m_table = value;
                // Each assignment writes the XML at once, which may create or delete an overflow
                // row through SetMetadataXml.
                this.SerializeMetadata(m_table);
            }
        }
    }
}
