/*
 * Turns Dictionary's Add and Remove into virtual methods that subclasses can override. These
 * methods hide the base ones rather than override them. Calls made through a Dictionary or
 * interface reference, and the indexer setter, go straight to the base class and skip any
 * override.
 */
using System.Collections.Generic;

namespace oracle.adf.client.windows.common.collections
{
    /// <summary>
    /// Represents a collection of keys and values that can be customized by 
    /// inherited classes when the add/remove methods are called.
    /// The dictionary must only contain one value for each key
    /// regardless of whether the keys are case-sensitive or not.
    /// </summary>
    public abstract class OverrideableDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
        /// <summary>
        /// Adds an item into this dictionary.
        /// Calls base.Add by default and should be overridden if 
        /// different functionality is required by a subclass.
        /// </summary>
        public virtual void Add(TKey key, TValue value)
        {
            // A duplicate key throws ArgumentException, and a null key throws
            // ArgumentNullException, as in Dictionary.
            base.Add(key, value);
        }

        /// <summary>
        /// Removes an item from this dictionary.
        /// Calls base.Remove by default and should be overridden if
        /// different functionality is required by a subclass.
        /// </summary>
        public virtual bool Remove(TKey key)
        {
            // Returns false when the key is absent.
            return base.Remove(key);
        }
    }
}
