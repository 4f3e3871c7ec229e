/*
 * Base for cache items kept on one worksheet row. It builds a CellAtomStorage anchored at the
 * column the subclass reports.
 */
using oracle.adf.client.windows.excel.om.api;
using System;

namespace oracle.adf.client.windows.excel.runtime.cache
{
  internal abstract class RowStorageItem : CacheItem
  {
    protected RowStorageItem(ExcelRange itemRow)
    {
      if (itemRow == null)
      {
        throw new ArgumentNullException("itemRow");
      }
      // FirstContentColumn is abstract and is called from this constructor, so a subclass override
      // runs before the subclass's own constructor body. It must not depend on the subclass's
      // instance fields.
      FirstAtom = new CellAtomStorage(itemRow, FirstContentColumn);
    }

    protected AtomStorage FirstAtom { get; set; }
    protected bool IsLoaded { get; set; }
    protected abstract int FirstContentColumn { get; }
  }
}
