/*
 * Runs the subclass's ReclaimItems before every Add made through this type, so stale entries are
 * dropped on demand rather than on a timer. Remove logs misses. Subclasses decide what counts as
 * reclaimable in GetReclaimableItems and ReclaimItems.
 */
using System.Collections.Generic;
using oracle.adf.client.windows.common.logging;

namespace oracle.adf.client.windows.common.collections
{
    /// <summary>
    /// Represents a collection of keys and values that can be collected.
    /// The dictionary must only contain one value for each key
    /// regardless of whether the keys are case-sensitive or not.
    /// ReclaimableDictionary is intended to be used by subclasses that have data
    /// that is created on demand or needs to be periodically cleaned.
    /// ReclaimableDictionary should not be used as a cache except that it
    /// has items automatically reclaimed when the application requests
    /// to reclaim items.
    /// </summary>
    public abstract class ReclaimableDictionary<TKey, TValue> : OverrideableDictionary<TKey, TValue>, IReclaimableDictionary<TKey, TValue>, IReclaimableCollection
    {
        /// <summary>
        /// Retrieves a Dictionary of items that can be removed.
        /// Calls to Reclaim items will use the items that this method returns after
        /// checking that the items should be removed.
        /// Once items have been returned, none of them will be removed from this dictionary
        /// unless the caller calls Remove.
        /// </summary>
        public abstract Dictionary<TKey, TValue> GetReclaimableItems();

        /// <summary>
        /// Provides an opportunity for any items that must exist but are no longer
        /// needed to be removed.  This method should perform a sanity check on the
        /// Dictionary that the item still needs to be here and should examine the
        /// state of the values to determine if the item still belongs in the dictionary.
        /// </summary>
        /// <returns>The number of items cleared</returns>
        public abstract int ReclaimItems();

        /// <summary>
        /// Adds an item into this dictionary and calls ReclaimItems.
        /// The dictionary must only contain one value for each key,
        /// regardless of whether the keys are case-sensitive or not.
        /// </summary>
        public override void Add(TKey key, TValue value)
        {
            // Runs before the insert. If ReclaimItems removes an entry with the same key, the add
            // then succeeds instead of throwing on a duplicate.
            ReclaimItems();
            // Only keys that survive reclaiming cause a duplicate-key ArgumentException here.
            base.Add(key, value);
        }

        /// <summary>
        /// Calls base.Remove to remove the item, and return the result.
        /// </summary>
        public override bool Remove(TKey key)
        {
            // A null key throws ArgumentNullException from the dictionary before the log line
            // below can dereference it.
            bool removeResult = base.Remove(key);
            if (!removeResult)
            {
                // Logs only the key's type name, not its value.
                Logger.CommonLogger.LogVerbose("Remove: failed to find item of type " + key.GetType().Name);
            }
            return removeResult;
        }
    }
}
