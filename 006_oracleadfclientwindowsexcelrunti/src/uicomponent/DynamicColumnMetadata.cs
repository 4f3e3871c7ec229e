/*
 * Column metadata for one dynamic column, which keeps its origin address and origin range in a
 * shared DynamicDataEntryColumnCache instead of in fields of its own. Every read and write is
 * keyed by the dynamic column index given at construction, while the column definition, the table
 * position and the parent row go to the base ColumnMetadata. Because the values live in the cache,
 * several instances built with the same cache and index see each other's changes, and a cache
 * update shows up here without rebuilding the metadata.
 */
namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
    #region Using Directives


    using oracle.adf.client.windows.excel.common.compdef;
    using oracle.adf.client.windows.excel.common.uimetadata;
    using oracle.adf.client.windows.excel.om.api;
    using oracle.adf.client.windows.excel.runtime.cache;

    #endregion

    /// <summary>
    /// Implementation of ColumnMetadata that uses a DynamicDataEntryColumnCache for some of
    /// its methods & properties.
    /// </summary>
    internal sealed class DynamicColumnMetadata : ColumnMetadata
    {
        #region Private Data Members

        /// <summary>
        /// Holds the index of the dynamoc column that this instance is associated with, i.e.
        /// index 3 for the third dynamic column.
        /// </summary>
        private int m_iDynCol;

        /// <summary>
        /// The cache from which to retrieve the origina address and origins.
        /// </summary>
        private DynamicDataEntryColumnCache m_ddecCache;

        #endregion Private Data Members

        #region Constructor

        /// <summary>
        /// Creates a new <code>DynamicColumnMetadata</code> instance. The values passed in for the
        /// parameters mdColumn, iBaseCol, and parent are passed to the base class's constructor.
        /// </summary>
        /// <param name="mdColumn">the column definition for this column</param>
        /// <param name="iBaseCol">
        /// the index of this column relative to all columns in the table
        /// </param>
        /// <param name="parent"></param>
        /// <param name="iDynCol">
        /// the index of this dynamic Column, e.g. 3 is the third dynamic column
        /// </param>
        /// <param name="ddecCache">
        /// the cache from which to retrieve the origina address and origins.
        /// </param>
        public DynamicColumnMetadata(
            Column mdColumn, 
            int iBaseCol, 
            TableMetadataSheetRow parent, 
            int iDynCol,
            DynamicDataEntryColumnCache ddecCache)
            : base(mdColumn, iBaseCol, parent)
        {
            // The cache is stored as given and is not copied; an instance cannot answer origin
            // queries without it.
            m_ddecCache = ddecCache;
            // This index, not iBaseCol, is the key for every cache lookup, so the two must not be
            // swapped.
            m_iDynCol = iDynCol;
        }

        #endregion Constructor

        #region Methods

        /// <summary>
        /// The A1 style address for the origin cell (that contains the column header and displays
        /// the context value) for this datacell. Uses the cache provided in the constructor to
        /// retrieve the data.
        /// </summary>
        public override string OriginAddress
        {
          get
          {
            // Read from the cache on every call, so it reflects any earlier SetOriginAddress made
            // with the same index.
            return m_ddecCache.GetOriginAddress(m_iDynCol);
          }
          set
          {
            // Writes into the shared cache, so the new address is visible to every holder of that
            // cache and index.
            m_ddecCache.SetOriginAddress(m_iDynCol, value);
          }
        }

        /// <summary>
        /// The ExcelRange equivalent to OriginAddress. Uses the cache provided in the
        /// constructor to retrieve the data.
        /// </summary>
        public override ExcelRange Origin
        {
            // Only a getter is overridden here; the range is obtained from the cache by dynamic
            // column index on every access.
            get
            {
                return m_ddecCache.GetOrigin(m_iDynCol);
            }
        }

        #endregion Methods
    }
}
