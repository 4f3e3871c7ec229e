using System;

using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.runtime.cache;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.excel.runtime.uicomponent;

namespace oracle.adf.client.windows.excel.runtime.worksheet
{
    /// <summary>
    /// Class which manages Worksheet TZ caching and evaluating for Time Zone Sensitive-ness
    /// </summary>
    internal sealed class WorksheetTimeZoneHelper
    {
        #region Member variables

        private RuntimeWorksheet m_runtimeWorksheet;
        private WorksheetTzCacheItem TzCacheItem { get; set; }

        #endregion

        #region Construction/Initialization/Termination

        internal WorksheetTimeZoneHelper(RuntimeWorksheet runtimeWorksheet)
        {
            if (runtimeWorksheet == null)
                throw new ArgumentNullException("runtimeWorksheet");

            m_runtimeWorksheet = runtimeWorksheet;

            // Cache "current" cache item state
            // The worksheet corresponding to this helper
            // might not have a cache item yet, that's ok, only
            // call CreateWorksheetTzCacheItem when there is work
            // to be done and a TZSensitive value needs to be cached.
            TzCacheItem =
                m_runtimeWorksheet.Controller.CacheManager.WorkbookCache.FindWorksheetTzCacheItem(
                    m_runtimeWorksheet.Worksheet);
        }

        #endregion
        #region Public methods

        /// <summary>
        /// Determines whether the worksheet contains any TZSD(time zone sensitive data). Examination 
        /// of the BindingContainer is always done. Examination of RTComponents which determines 
        /// UI TZSD is only done if the worksheet is initialized.
        /// </summary>        
        /// <returns>TzSensitivity of any DateTime components or bindings</returns>
        internal TzSensitivity CheckTzSensitivity()
        {
            var tzs = TzSensitivity.INSENSITIVE;

            if (m_runtimeWorksheet.IsDeleted)
            {
                Logger.CommonLogger.LogVerbose("Deleted worksheet has no time zone sensitive data");
                return tzs;
            }

            if (m_runtimeWorksheet.IsTerminated)
                throw new InvalidOperationException("cannot call method on terminated worksheet");

            //
            // Examine possible cached value and BC
            //
            tzs = CheckForTzsd();

            return tzs;
        }

        /// <summary>
        /// Convert all components/bindings for this worksheet from one timezone 
        /// to another.
        /// </summary>
        /// <param name="previous">timezone to convert from</param>
        /// <param name="current">timezone to convert to</param>
        internal void ConvertTimeZoneSensitiveData(TimeZoneInfo previous, TimeZoneInfo current)
        {
            m_runtimeWorksheet.Protector.InvokeUnprotected(
                () => DoConvertTimeZoneSensitiveData(previous, current));
        }

        void DoConvertTimeZoneSensitiveData(TimeZoneInfo previous, TimeZoneInfo current)
        {
            if (previous == null)
                throw new ArgumentNullException("previous");

            if (current == null)
                throw new ArgumentNullException("current");

            if (m_runtimeWorksheet.IsDeleted)
            {
                Logger.CommonLogger.LogVerbose(
                    "Deleted worksheet has no time zone sensitive data");
                return;
            }

            if (m_runtimeWorksheet.IsTerminated)
                throw new InvalidOperationException("cannot call method on terminated worksheet");

            //
            // If no data was present in the file and we happen to change tz's
            // (server, thick client location, offline/online mode) we do not 
            // want to initialize the worksheet yet.
            // 
            if (!m_runtimeWorksheet.AreComponentsInitialized)
            {
                if (m_runtimeWorksheet.WorksheetCache.IsFirstLoad)
                {
                    return;
                }

                this.m_runtimeWorksheet.Initialize(false);
            }

            m_runtimeWorksheet.ComponentManager.CellComponents.ConvertTimeZoneSensitiveData(
                previous, current);
        }
        #endregion

        #region Implementation

        /// <summary>
        /// Loads the value of TZ sensitivity from a WorksheetTzCacheItem if it exists.
        /// </summary>
        /// <returns>Cached value of worksheet TZ sensitivity or UNKNOWN</returns>
        TzSensitivity LoadTzsdCacheState()
        {
            if (TzCacheItem != null)
            {
                return TzCacheItem.TzSensitivity;
            }

            // else no cache item, return default value
            return default(TzSensitivity);
        }

        /// <summary>
        /// Ensures that the WorksheetTimeZoneHelper object state has been synchronized with any
        /// information that might be cached in a WorksheetTzCacheItem
        /// </summary>
        /// <returns>Current value of WorksheetTimeZoneHelper.State</returns>
        internal TzSensitivity SaveTzsdCacheState()
        {
            TzSensitivity tzs;
            if (m_runtimeWorksheet.AreComponentsInitialized)
            {
                // If we can determine whether the worksheet is tz sensitive, do so and cache
                tzs = CheckTzSensitivity(); // may check cached value first
                CacheTzValue(tzs);
            }
            else
            {
                // Avoid initialization, check for existing cache
                tzs = LoadTzsdCacheState();
                if (tzs == TzSensitivity.UNKNOWN &&
                    m_runtimeWorksheet.WorksheetCache.IsFirstLoad)
                {
                    // never loaded, so nothing time zone sensitive is present
                    tzs = TzSensitivity.INSENSITIVE;
                    CacheTzValue(tzs);
                }
            }

            return tzs;
        }

        /// <summary>
        /// Examines the worksheet for TZ Sensitivity.
        /// </summary>
        TzSensitivity CheckForTzsd()
        {
            var tzs = TzSensitivity.INSENSITIVE;

            var shouldCheckCachedValue = false;

            if (m_runtimeWorksheet.AreComponentsInitialized)
            {
                Logger.CommonLogger.LogVerbose(
                    "Checking for time zone sensitive data in worksheet: {0} (initialized)",
                    m_runtimeWorksheet.Worksheet);
            }
            else
            {
                // never worked on an import of this workbook's worksheet
                if (m_runtimeWorksheet.WorksheetCache.IsFirstLoad)
                {
                    Logger.CommonLogger.LogVerbose(
                        "Never loaded metadata for worksheet: {0}, does not have any time zone sensitive items", 
                        m_runtimeWorksheet.Worksheet);
                    return tzs;
                }

                shouldCheckCachedValue = true;

                Logger.CommonLogger.LogVerbose(
                    "Checking for time zone sensitive data in worksheet: {0} (un-initialized)",
                    m_runtimeWorksheet.Worksheet);
            }

            // If worksheet is not initialized then check for a cached WorksheetTzCacheItem
            if (shouldCheckCachedValue)
            {
                tzs = LoadTzsdCacheState();
                if (tzs != TzSensitivity.UNKNOWN)
                {
                    Logger.CommonLogger.LogVerbose(
                        "Using cached time zone sensitive data value: {0} for worksheet: {1}",
                        tzs, m_runtimeWorksheet.Worksheet);

                    return tzs;
                }
            }

            // Check binding container for time zone sensitivity
            tzs = CheckBcForTzSensitivity();
            Logger.CommonLogger.LogVerbose(
                "Binding container: {0} for worksheet: {1} reports time zone sensitivity: {2}",
                m_runtimeWorksheet.BindingContainer.Id, m_runtimeWorksheet.Worksheet, tzs);

            if (tzs == TzSensitivity.INSENSITIVE)
            {
                return tzs;
            }

            if (!m_runtimeWorksheet.AreComponentsInitialized)
            {
                //
                // Not already cached, check worksheet components
                //
                m_runtimeWorksheet.Initialize(false);
            }

            tzs = m_runtimeWorksheet.ComponentManager.CellComponents.CheckTzSensitivity();
            Logger.CommonLogger.LogVerbose(
                "Components for worksheet: {0} detected time zone sensitivity: {1}",
                m_runtimeWorksheet.Worksheet, tzs);

            return tzs;
        }

        TzSensitivity CheckBcForTzSensitivity()
        {
            // If BindingContainer has no metadata for itself
            // we need to read it, if it exists, from the cache.
            BindingContainer bc = m_runtimeWorksheet.BindingContainer;
            if (!bc.HasMetadata)
            {
                var bcMetadataCache = m_runtimeWorksheet.BCMetadataCache;
                bcMetadataCache.ReadBindingContainerMetadataFromCache(bc);

                // If we still don't have any metadata, we really don't know 
                // anything about TZSD
                if (!bc.HasMetadata)
                {
                    Logger.CommonLogger.LogVerbose("unable to read cached metadata for BindingContainer: {0}, reporting time zone sensitivity: unknown", bc.Id);
                    return TzSensitivity.UNKNOWN;
                }
            }

            return TimeZoneComponentHelper.CheckBcForTzSensitivity(bc);
        }

        private void CacheTzValue(TzSensitivity tzs)
        {
            if (TzCacheItem == null)
            {
                if (tzs != TzSensitivity.UNKNOWN)
                {
                    TzCacheItem =
                        m_runtimeWorksheet.Controller.CacheManager.WorkbookCache.CreateWorksheetTzCacheItem(
                            m_runtimeWorksheet.Worksheet);

                    TzCacheItem.TzSensitivity = tzs;
                }
            }
            else
            {
                TzCacheItem.TzSensitivity = tzs;
            }
        }

        internal void Flush()
        {
            if (TzCacheItem != null)
            {
                TzCacheItem.Flush();
            }
        }
        #endregion
    }
}
