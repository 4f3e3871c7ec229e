/*
 * Gives every lazily filled cache a link back to the wrapper that owns it. The derived caches cast
 * this owner to their concrete wrapper type to reach the interop object they read from.
 */
namespace oracle.adf.client.windows.excel.om.api.cache
{
    /// <summary>
    ///   Base interface for caches of info used by object mapping wrappers around interop objects.
    ///   This interface prevents low-level interop call from being made until the information is
    ///   actually requested.
    /// </summary>
    internal abstract class ExcelInteropCache
    {
        /// <summary>
        ///   Owner of this cache.
        /// </summary>
        internal ExcelInteropWrapper Owner { get; private set; }

        protected ExcelInteropCache(ExcelInteropWrapper owner)
        {
            Owner = owner;
        }
    }
}
