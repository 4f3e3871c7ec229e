/*
 * Hash set that purges stale entries before every add by calling the subclass's ReclaimItems. It
 * also logs any removal of an item it does not hold.
 */
using System.Collections.Generic;
using oracle.adf.client.windows.common.collections;
using oracle.adf.client.windows.common.logging;

namespace oracle.adf.client.windows.excel.common.collections
{
  public abstract class ReclaimableHashSet<T> : OverrideableHashSet<T>, IReclaimableCollection
  {
    /// <summary>
    /// Called to locate and remove weakly referenced objects. These are left behind if
    /// properly disposed objects fail to deallocate resources and deregister themselves.
    ///
    /// @return the number of proxies cleaned up.
    /// </summary>
    public abstract int ReclaimItems();

    public override bool Add(T item)
    {
      // First locate and remove any zombie objects.
      ReclaimItems();
      return base.Add(item);
    }

    public override bool Remove(T item)
    {
      // A missing item returns false without throwing; only its type name is logged, at verbose
      // level.
      bool removed = base.Remove(item);
      if (!removed)
        Logger.CommonLogger.LogVerbose("Remove: failed to find item of type " + item.GetType().Name);
      return removed;
    }
  }
}
