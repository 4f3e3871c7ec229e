/*
 * Miscellaneous helpers shared by the add-in's parts.
 */
using oracle.adf.client.windows.common;

namespace oracle.adf.client.windows.common_internal.util
{
  /// <summary>
  /// Miscellaneous internal utilities.
  /// </summary>
  public static class MiscInternalUtils
  {
    /// <summary>
    /// Deep copy of a serializable object, made as an XML serialization/deserialization round trip
    /// with the object's runtime type. Returns null for null.
    /// </summary>
    public static T CreateDeepClone<T>(T source) where T : class
    {
      if (source == null)
        return null;

      string xml = XmlHelper.SerializeXmlFragment(source);
      return (T) XmlHelper.DeserializeXmlFragment(xml, source.GetType());
    }
  }
}
