/*
 * Lets every wrapper hand out a cache that is thrown away and rebuilt whenever the application's
 * EventId differs from the one stamped when the cache was made.
 */
using oracle.adf.client.windows.excel.om.api.cache;

namespace oracle.adf.client.windows.excel.om.api
{
    /// <summary>
    ///   Baseclass for C# wrappers around interop objects
    /// </summary>
    public abstract class ExcelInteropWrapper
    {
        private ExcelInteropCache m_cachedInfo;

        internal abstract ExcelInteropCache CreateCachedInfo();

        internal long EventId { get; set; }

        internal ExcelInteropCache CachedInfo
        {
            get
            {
                ExcelApplication app = ExcelApplication.Instance;
                // Example: a cache made at EventId 7 is reused while the application still reports
                // 7. Once it reports 8, the next access creates a fresh cache and stamps 8.
                if ((m_cachedInfo == null) || (app.EventId != EventId))
                {
                    m_cachedInfo = CreateCachedInfo();
                    EventId = app.EventId;
                }

                return m_cachedInfo;
            }
        }

        internal void ClearCachedInfo()
        {
            m_cachedInfo = null;
        }
    }
}
