/*
 * Base for cached items: Flush just calls Save, and subclasses provide Load and Save.
 */
namespace oracle.adf.client.windows.excel.runtime.cache
{
  internal abstract class CacheItem
  {
    internal virtual void Flush()
    {
      Save();
    }

    #region Protected Members

    protected abstract void Load();
    protected abstract void Save();

    #endregion
  }
}
