/*
 * Re-declares Add and Remove as virtual over the non-virtual HashSet members, so subclasses can
 * intercept calls made through this type.
 */
using System.Collections.Generic;
using oracle.adf.client.windows.common.collections;

namespace oracle.adf.client.windows.excel.common.collections
{
  public abstract class OverrideableHashSet<T> : HashSet<T>
  {
    public virtual new bool Add(T item)
    {
      return base.Add(item);
    }

    public virtual new bool Remove(T item)
    {
      return base.Remove(item);
    }
  }
}
