namespace oracle.adf.client.windows.excel.runtime.cache
{
    using oracle.adf.client.windows.excel.om.api;

    /// <summary>
    /// Abstract base class for items that are cached on the workbook.
    /// </summary>
    internal abstract class CacheItem
    {
        /// <summary>
        /// Called to load snapshot data into the cache.
        /// </summary>
        protected abstract void Load();

        /// <summary>
        /// Called to save cache data loaded into memory.
        /// </summary>
        protected abstract void Save();

        /// <summary>
        /// Implements a cache flush in the proxy cache by calling the Save() method
        /// in the base.
        /// </summary>
        internal virtual void Flush()
        {
            this.Save();
        }
    }
}
