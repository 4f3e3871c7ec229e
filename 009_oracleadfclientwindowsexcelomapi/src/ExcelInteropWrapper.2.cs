/*
 * Base for interop wrappers holding a lazily built cache that is invalidated globally by bumping
 * the application's EventId.
 */
using System.Diagnostics.CodeAnalysis;
using oracle.adf.client.windows.excel.om.api.cache;

namespace oracle.adf.client.windows.excel.om.api {
  /// <summary>
  /// Addin API for Excel version independence
  /// </summary>
  public abstract class ExcelInteropWrapper {
    protected ExcelInteropWrapper() {
    }


    #region Internal properties

    private ExcelInteropCache m_cachedInfo;

    internal ExcelInteropCache CachedInfo {
      [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
      get {
        var app = ExcelApplication.Instance;

        // Rebuilds when caching is off, nothing is cached, or the application's EventId changed
        // since the last build; for example, after a build at EventId 5, InvalidateCachedInfo
        // makes it 6 and the next read rebuilds.
        if (app.InteropCachingDisabled == true || this.m_cachedInfo == null || app.EventId != this.EventId) {
          this.m_cachedInfo = this.CreateCachedInfo();
          this.EventId = app.EventId;
        }

        return this.m_cachedInfo;
      }
    }

    private long EventId { get; set; }

    #endregion // Internal properties

    internal abstract ExcelInteropCache CreateCachedInfo();

    internal static void InvalidateCachedInfo() {
      var app = ExcelApplication.Instance;
      // Incrementing the id marks every wrapper's cache stale at once without visiting them.
      ++app.EventId;
      app.m_cachedInfo = null;
    }
  }
}
