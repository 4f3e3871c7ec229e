/*
 * Hands out four workbook caches owned by one controller. Each cache is built lazily on its first
 * property read, from the controller's workbook and its runtime-mode flag. Terminate shuts down
 * whichever caches exist and drops them, so reads after it start fresh caches.
 */
#region imports...

using System;

using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.uicomponent;

#endregion imports...

namespace oracle.adf.client.windows.excel.runtime.cache
{
  sealed class RuntimeCacheManager
  {
    /// <summary>
    /// A null controller is rejected here because every cache getter dereferences it to read
    /// Workbook and IsRuntimeMode.
    /// </summary>
    internal RuntimeCacheManager(ExcelController controller)
    {
      if (controller == null)
      {
        throw new ArgumentNullException("controller");
      }

      m_controller = controller;
    }

    #region internal methods...
    internal LovCache LovCache
    {
      get
      {
        // The same instance is returned on later reads until Terminate clears the field; the other
        // three getters follow this pattern.
        if (m_lovCache == null)
        {
          m_lovCache = new LovCache(m_controller.Workbook, m_controller.IsRuntimeMode);
        }

        return m_lovCache;
      }
    }

    internal BindingContainerMetadataCache BindingContainerMetadataCache
    {
      get
      {
        if (m_bcMetadataCache == null)
        {
          m_bcMetadataCache = new BindingContainerMetadataCache(m_controller.Workbook,
              m_controller.IsRuntimeMode);
        }
        return m_bcMetadataCache;
      }
    }

    internal DynamicTableCache DynamicTableCache
    {
      get
      {
        if (m_dynamicTableCache == null)
        {
          m_dynamicTableCache = new DynamicTableCache(m_controller.Workbook,
              m_controller.IsRuntimeMode);
        }

        return m_dynamicTableCache;
      }
    } 

    internal WorkbookCache WorkbookCache
    {
      get
      {
        if (m_workbookCache == null)
        {
          m_workbookCache = new WorkbookCache(m_controller.Workbook,
              m_controller.IsRuntimeMode);
        }

        return m_workbookCache;
      } 
    }

    /// <summary>
    /// Only caches that were created are terminated, in the order workbook, LOV, binding metadata,
    /// dynamic table; each field is nulled so a later read rebuilds against whatever workbook the
    /// controller then holds.
    /// </summary>
    internal void Terminate()
    {
      if (m_workbookCache != null)
      {
	      m_workbookCache.Terminate();
        m_workbookCache = null;
      }

      if (m_lovCache != null)
      {
        m_lovCache.Terminate();
        m_lovCache = null;
      }

      if (m_bcMetadataCache != null)
      {
        m_bcMetadataCache.Terminate();
        m_bcMetadataCache = null;
      }

      if(m_dynamicTableCache != null)
      {
        m_dynamicTableCache.Terminate();
        m_dynamicTableCache = null;
      }
    }

    #endregion internal methods...

    #region data members...
    /// <summary>
    /// Set once in the constructor and never null afterwards.
    /// </summary>
    private ExcelController m_controller;

    private LovCache m_lovCache;
    private BindingContainerMetadataCache m_bcMetadataCache;
    private DynamicTableCache m_dynamicTableCache;
    private WorkbookCache m_workbookCache;
    #endregion data members...
  } //RuntimeCacheManager
}
