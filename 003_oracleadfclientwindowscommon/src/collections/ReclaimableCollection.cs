using System;
using System.Collections.Generic;

namespace oracle.adf.client.windows.common.collections
{
  /// <summary>
  /// Interface for collections that have a method to determine redundant items in the collection and reclaim them
  /// if necessary.
  /// </summary>
  public  interface IReclaimableCollection
  {
    /// <summary>
    /// Reclaim redundant items out of current collection.
    /// </summary>
    /// <returns>number of reclaimed items</returns>
    Int32 ReclaimItems();
  }

  /// <summary>
  /// An interface for dictionaries that have a method to determine redundant items in the collection and reclaim them
  /// if necessary.
  /// </summary>
  public interface IReclaimableDictionary<TKey, TValue>
  {
    /// <summary>
    /// Returns a dictionary of items that have been found to be redundant and may be removed from
    /// this dictionary without data loss.
    /// </summary>
    Dictionary<TKey, TValue> GetReclaimableItems();
  }
}
