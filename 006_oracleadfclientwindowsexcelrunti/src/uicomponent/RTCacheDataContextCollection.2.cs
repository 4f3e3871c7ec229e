/*
 * Keeps a worksheet's cache data contexts consistent with the server session, and saves and loads
 * their state as an XML fragment. Bind resolves an optional ID attribute binding, binds every
 * context and subscribes once to the binding container's before and after fetch events. Before a
 * fetch into an unpopulated container, each context restores its server context and a restoring
 * flag is raised. The next fetch then checks the ID attribute against the cached value and has
 * each context verify itself. WriteCacheData and ReadCacheData use one positional layout: an
 * optional ID entry first, then one entry per context in constructor order.
 */
namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
  #region Using Directives

  using System.Collections.Generic;
  using System.Text;
  using oracle.adf.client.windows.common;
  using oracle.adf.client.windows.common.logging;
  using oracle.adf.client.windows.datamanager;
  using oracle.adf.client.windows.excel.common.compdef;
  using Common_compdef = oracle.adf.client.windows.excel.common.compdef;
  using oracle.adf.client.windows.excel.runtime.cache;
  using oracle.adf.client.windows.excel.runtime.res;
  using oracle.adf.client.windows.excel.runtime.worksheet;
  using System;
  
  #endregion

  internal sealed class RTCacheDataContextCollection : IBindable, IComponentCache
  {
    #region Member Variables

    /// <summary>
    /// Live ID attribute binding, resolved in Bind from m_mdAttributeID.ID. It stays null when no
    /// ID is configured, and Terminate sets it back to null.
    /// </summary>
    private CtrlAttrsBinding m_attributeID = null;
    private AttributeBindingID m_mdAttributeID = null;
    private List<RTCacheDataContext> m_cacheDataContexts = new List<RTCacheDataContext>();
    /// <summary>
    /// Last known ID attribute value. It comes from model changes, from ReadCacheData, or from the
    /// first fetch after a restore, and the value after a restore is checked against it.
    /// </summary>
    private string m_attributeIDCacheValue = null;

    private const string ComponentCacheKey = @"CacheDataContexts";

    // flags to track event handling for the binding container events
    private bool m_beforeGetDataEventHooked = false;
    private bool m_afterGetDataEventHooked = false;
    /// <summary>
    /// True only from a restoring BeforeGetDataFromServer until the next AfterGetDataFromServer.
    /// While it is set, model changes do not overwrite the cached ID value before it has been
    /// verified.
    /// </summary>
    private bool m_restoringServerDataContext = false;

    private RuntimeWorksheet m_runtimeWorksheet;

    #endregion

    #region Constructors

    /// <summary>
    /// A null or empty definition array gives an empty collection. The order of the definitions is
    /// kept, because ReadCacheData maps cache entries to contexts by position.
    /// </summary>
    public RTCacheDataContextCollection(RuntimeWorksheet runtimeWorksheet, AttributeBindingID mdAttributeID, Common_compdef.CacheDataContext[] cacheDataContexts)
    {
      m_runtimeWorksheet = runtimeWorksheet;
      m_mdAttributeID = mdAttributeID;
      if (cacheDataContexts != null && cacheDataContexts.Length > 0)
      {
        foreach (Common_compdef.CacheDataContext cacheDataContext in cacheDataContexts)
        {
          RTCacheDataContext rtCacheDataContext = new RTCacheDataContext(this, runtimeWorksheet, cacheDataContext);
          m_cacheDataContexts.Add(rtCacheDataContext);
        }
      }
    }

    #endregion

    #region Public Members

    public void Bind()
    {
      if (m_mdAttributeID != null && !String.IsNullOrEmpty(m_mdAttributeID.ID))
      {
        // Detach from any earlier binding first, so that calling Bind again does not leave two
        // subscriptions.
        if (m_attributeID != null)
        {
          m_attributeID.ModelDataChanged -= new EventHandler(HandleAttributeModelDataChanged);
        }
        m_attributeID = m_runtimeWorksheet.BindingContainer.FindControlBinding(m_mdAttributeID.ID) as CtrlAttrsBinding;
        if (m_attributeID == null)
        {
          // Thrown both when the ID is not found and when the binding found is not a
          // CtrlAttrsBinding.
          throw new RTErrors.ComponentsAttributeNotFoundException(m_mdAttributeID.ID);
        }
        m_attributeID.ModelDataChanged += new EventHandler(HandleAttributeModelDataChanged);
      }
      foreach (RTCacheDataContext rtcdc in m_cacheDataContexts)
      {
        rtcdc.Bind();
      }

      // The flags ensure each container event is subscribed only once, even across repeated Bind
      // calls.
      if (!m_beforeGetDataEventHooked)
      {
        m_runtimeWorksheet.BindingContainer.BeforeGetDataFromServer += new EventHandler(HandleBeforeGetDataFromServer);
        m_beforeGetDataEventHooked = true;
      }
      if (!m_afterGetDataEventHooked)
      {
        m_runtimeWorksheet.BindingContainer.AfterGetDataFromServer += new EventHandler(HandleAfterGetDataFromServer);
        m_afterGetDataEventHooked = true;
      }
    }

    void HandleAttributeModelDataChanged(object sender, EventArgs e)
    {
      if (RestoringServerDataContext)
        return;

      CtrlAttrsBinding attrBinding = sender as CtrlAttrsBinding;

      AttributeIDCacheValue = attrBinding.Value;
    }

    void HandleAfterGetDataFromServer(object sender, EventArgs e)
    {
      // Only a fetch that followed a restore is verified.
      if (!RestoringServerDataContext)
        return;
      // The flag is cleared before verification, so later model changes are tracked again even if
      // verification throws.
      RestoringServerDataContext = false;

      Logger.CommonLogger.LogVerbose("Verifying that IDAttributeID is valid");
      try
      {
        if (m_attributeID != null)
        {
          // verify we reverted to a compatible context
          String currentValue = m_attributeID.Value;
          if (!String.IsNullOrEmpty(AttributeIDCacheValue))
          {
            if (String.IsNullOrEmpty(currentValue) ||
                AttributeIDCacheValue != currentValue)
            {
               // For example, a cached "42" with a current value of "43" or an empty one fails
               // here; the catch below wraps the failure.
               throw new RTErrors.CacheAttributeValueMismatchException(m_attributeID.Id);
            }
            Logger.CommonLogger.LogVerbose("Verified that IDAttributeID equals cached value");
          }
          else
          {
            // With no cached value, the current value becomes the baseline for later checks.
            AttributeIDCacheValue = currentValue;
          }
        }

        foreach (RTCacheDataContext rtCacheDataContext in m_cacheDataContexts)
        {
          rtCacheDataContext.VerifyServerContext();
        }
      }
      catch (System.Exception ex)
      {
        // Marking the container unpopulated means the next fetch goes through the restore path
        // again.
        m_runtimeWorksheet.BindingContainer.IsPopulated = false;
        throw new RTErrors.CacheUnableToRestoreContextException(ex);
      }

    }

    internal bool RestoringServerDataContext
    {
      get { return m_restoringServerDataContext; }
      private set { m_restoringServerDataContext = value; }
    }

    public void Terminate()
    {
      if (m_beforeGetDataEventHooked)
      {
        m_runtimeWorksheet.BindingContainer.BeforeGetDataFromServer -= new EventHandler(HandleBeforeGetDataFromServer);
        m_beforeGetDataEventHooked = false;
      }
      if (m_afterGetDataEventHooked)
      {
        m_runtimeWorksheet.BindingContainer.AfterGetDataFromServer -= new EventHandler(HandleAfterGetDataFromServer);
        m_afterGetDataEventHooked = false;
      }
      foreach (RTCacheDataContext rtCacheDataContext in m_cacheDataContexts)
      {
        rtCacheDataContext.Terminate();
      }
      m_cacheDataContexts.Clear();
      if (m_attributeID != null)
      {
        m_attributeID.ModelDataChanged -= new EventHandler(HandleAttributeModelDataChanged);
        m_attributeID = null;
      }
    }

    private void HandleBeforeGetDataFromServer(object sender, EventArgs e)
    {
      // A populated container needs no restore.
      if ((sender as BindingContainer).IsPopulated)
        return;

      RestoringServerDataContext = true;

      Logger.CommonLogger.LogVerbose("Restore server data context started");
      foreach (RTCacheDataContext rtCacheDataContext in m_cacheDataContexts)
      {
        rtCacheDataContext.RestoreServerContext();
      }
    }

    public void WriteCacheData(StringBuilder sbCache)
    {
      List<NameValuePairsXml> cacheDataList = new List<NameValuePairsXml>();

      //Write the IDAttributeValue if it is set
      if (m_attributeID != null)
      {
        NameValuePairsXml idNameValue = new NameValuePairsXml();
        idNameValue.Ids = new string[1];
        idNameValue.Values = new string[1];
        idNameValue.Ids[0] = m_attributeID.Id;
        // A null cached value is written as an empty string.
        idNameValue.Values[0] = AttributeIDCacheValue == null ? string.Empty : AttributeIDCacheValue;
        cacheDataList.Add(idNameValue);
      }

      foreach (RTCacheDataContext rtCacheDataContext in m_cacheDataContexts)
      {
        cacheDataList.Add(rtCacheDataContext.CacheDataContextXml);
      }

      CacheDataContextsXml contexts = new CacheDataContextsXml();
      contexts.CacheDataContexts = cacheDataList.ToArray();

      sbCache.Append(XmlHelper.SerializeXmlFragment(contexts));
    }

    public void ReadCacheData(string cacheData)
    {
      object deserializedObject = XmlHelper.DeserializeXmlFragment(cacheData, typeof(CacheDataContextsXml));
      CacheDataContextsXml contexts = deserializedObject as CacheDataContextsXml;
      if (contexts == null)
        return;

      // The expected entry count is one per context, plus one when an ID attribute is configured.
      // For example, 3 contexts with an ID give 4 entries.
      int cacheCollectionArrayLength = contexts.CacheDataContexts.Length;

      int dcCount = m_cacheDataContexts.Count;
      bool hasID = m_mdAttributeID != null && !String.IsNullOrEmpty(m_mdAttributeID.ID);
      int count = hasID ? dcCount+1 : dcCount;

      // check that the cache data contains an entry for each data context
      if (count != cacheCollectionArrayLength)
      {
        // On a count mismatch nothing is loaded, and all current state stays as it was.
        Logger.CommonLogger.LogWarning(RTErrors.WarningRsdcCacheCorrupt.Message);
        return;
      }


      int i = 0;
      if (hasID)
      {
        // The first entry is used up as the ID entry even when its format is wrong, so context
        // entries still start at index 1.
        NameValuePairsXml idAttribute = contexts.CacheDataContexts[i++];
        if (idAttribute.Ids.Length == 1 && idAttribute.Ids[0] == m_mdAttributeID.ID)
        {
          // Save this, we'll verify it later
          m_attributeIDCacheValue = idAttribute.Values[0];
        }
        else
        {
          Logger.CommonLogger.LogVerbose("IDAttributeID cache not in expected format");
        }
      }

      
      // i carries on from the index after the optional ID entry.
      for (int dci = 0; dci < dcCount; dci++, i++)
      {
        m_cacheDataContexts[dci].CacheDataContextXml = contexts.CacheDataContexts[i];
      }
    }

    // Unique id of this component
    public string Id
    {
      get { return ComponentCacheKey; }
    }

    internal String AttributeIDCacheValue
    {
      get { return m_attributeIDCacheValue; }
      set
      {
        // The value does not change when both old and new are empty (for example null to "") or
        // when they are equal.
        if (String.IsNullOrEmpty(value))
        {
          if (String.IsNullOrEmpty(m_attributeIDCacheValue))
            return;
        }
        else if (!String.IsNullOrEmpty(m_attributeIDCacheValue) &&
						     m_attributeIDCacheValue == value)
        {
          return;
        }
        Logger.CommonLogger.LogVerbose("IDAttributeID cache value changed");
        m_attributeIDCacheValue = value;
      }
    }

    #endregion
  }
}
