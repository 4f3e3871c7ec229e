using System.Text;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
    /// <summary>
    ///   This interface is responsible for defining a protocol that allows components to read/write data to
    ///   the adfdi worksheet, so that the data can be cached. Caching is used to persist component
    ///   data across application starts / screen refreshes. A component must implement the 
    ///   <i>ReadCacheData(string)</i>
    ///   and <i>WriteCacheData(StringBuilder)</i> methods to enable storing and loading its own data within
    ///   the worksheet.
    /// </summary>
    ///
    /// <remarks> At the very basic level the workbook cache is a collection of name/value pairs,
    /// those pairs can be used to encapsulate any data that the component might need.
    /// Each component is responsible for encoding/decoding its own data within the name/value cache pair,
    /// and also for determining the appropriate cache key that must be used to cache that data.
    ///  </remarks>
    internal interface IComponentCache
    {
        /// <summary>
        ///   Returns a string that uniquely identifies this component as a data holder in
        ///   the workbook cache. This string could be counted as the cache key, under which
        ///   the data will be stored.
        /// </summary>
        ///
        string Id { get; }

        /// <summary>
        ///   Instructs the component to write its cacheable data into the provided stringbuilder.
        /// </summary>
        /// <param name="sbCache">
        ///   This is a string builder which will ultimately hold all active components cache data.
        ///   Component cache data should be written in the form:  cachekey=data, cachekey=data, etc.
        /// </param>
        ///
        void WriteCacheData(StringBuilder sbCache);

        /// <summary>
        ///   Loads a single components cache data back into memory.
        ///   The cacheData argument should contain the comma delimited data in
        ///   for the form cachkey=data. It is up to the individual component to decode the data.
        /// </summary>
        void ReadCacheData(string cacheData);
    }
}
