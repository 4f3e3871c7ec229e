namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
    using oracle.adf.client.windows.excel.common.compdef;
    using oracle.adf.client.windows.excel.common.compdef.cache;
    using oracle.adf.client.windows.excel.common.logging;
    using oracle.adf.client.windows.excel.om.api;
    using oracle.adf.client.windows.excel.runtime.cache;

    /// <summary>
    /// Metadata for dynamic column
    /// </summary>
    internal sealed class DynamicColumnMetadata : ColumnDefCache
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="mdColumn"></param>
        /// <param name="iBaseCol"></param>
        /// <param name="baseTableDefCache"></param>
        /// <param name="iDynCol"></param>
        /// <param name="dynColCache"></param>
        public DynamicColumnMetadata(Column mdColumn, int iBaseCol, BaseTableDefCache baseTableDefCache, int iDynCol, DynamicColumnCache dynColCache) :
            base(mdColumn, iBaseCol, baseTableDefCache)
        {
            m_dynColCache = dynColCache;
            m_iDynCol = iDynCol;
        }

        /// <summary>
        /// Gets or sets the origin address for cell. Address is in absolute format.
        /// </summary>
        public override string OriginAddress
        {
            get
            {
                return this.m_dynColCache.GetOriginAddress(m_iDynCol);
            }
            set
            {
                this.m_dynColCache.SetOriginAddress(m_iDynCol, value);
            }
        }

        /// <summary>
        /// Gets the ExcelRange corresponding to the origin.
        /// </summary>
        public override ExcelRange Origin
        {
            get { return this.m_dynColCache.GetOrigin(m_iDynCol); }
        }

        private int m_iDynCol;
        private DynamicColumnCache m_dynColCache;
    }
}
