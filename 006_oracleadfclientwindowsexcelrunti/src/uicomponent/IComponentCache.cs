using System.Text;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
  /// <summary>
  /// Interface for components which can cache data and initialize from cache.
  /// </summary>
  internal interface IComponentCache
  {
    /// <summary>
    /// Gets the component Id.
    /// </summary>
    string Id { get; }

    /// <summary>
    /// Stores cache data into StringBuilder.
    /// The data should be in: "key1=value1;key2=value2" pattern. 
    /// </summary>
    /// <param name="sbCache">The StringBuilder to store cache data in.</param>
    void WriteCacheData(StringBuilder sbCache);

    /// <summary>
    /// Reads cache data from string.
    /// The data should be in: "key1=value1;key2=value2" pattern. 
    /// </summary>
    /// <param name="cacheData">The string to read cache data from.</param>
    void ReadCacheData(string cacheData);
  }
}
