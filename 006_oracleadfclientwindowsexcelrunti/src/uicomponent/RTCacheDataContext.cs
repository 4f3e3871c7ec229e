/*
 * Keeps the values of server-context attributes so they can be checked and put back before data is
 * submitted. Bind builds one RTCachedServerContext per definition entry, keyed by source attribute
 * ID, subscribes to each source attribute's change event, and looks up the restore action. The
 * change handler and VerifyServerContext fill m_cacheValues, and CacheDataContextXml saves that
 * dictionary as parallel id and value arrays or merges saved arrays back into it.
 * RestoreServerContext writes the saved values into the destination attributes and then runs the
 * restore action. Unbind removes the handlers and drops the bound entries but keeps the cached
 * values.
 */
using System;
using System.Collections.Generic;
using System.Text;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.runtime.cache;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.excel.runtime.worksheet;
using oracle.adf.client.windows.datamanager;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
  /// <summary>
  /// Caching data context (aka server-context) logic. Interacts with the data
  /// layer to gather context, which is persisted to the worksheet, hash tables,
  /// or whatever is required to make it portable and consistent between envs.
  /// </summary>
  internal sealed class RTCacheDataContext : IBindable
  {
    #region Constructors

    /// <summary>
    /// Create a caching data context runtime singleton. It's used at initialization to
    /// save the current client context, and before data submission to restore
    /// a saved client context.
    /// </summary>
    /// <param name="parent">The parent collection holding this singleton</param>
    /// <param name="runtimeWorksheet">The runtime worksheet associated with this object</param>
    /// <param name="mdCacheDataContext">The actual record read from the worksheet</param>
    public RTCacheDataContext(RTCacheDataContextCollection parent,
                              RuntimeWorksheet runtimeWorksheet,
                              CacheDataContext mdCacheDataContext)
    {
      m_parent = parent;
      m_runtimeWorksheet = runtimeWorksheet;
      m_mdCacheDataContext = mdCacheDataContext;
    }

    #endregion

    #region IBindable Members

    public void Terminate()
    {
      // Only the bindings are released; m_cacheValues keeps its contents.
      Unbind();
    }

    /// <summary>
    /// This is never expected to rebind. It is intended to be used once:
    /// - First time, it binds to the server.
    /// - Second time and beyond, server bindings are unavailable.
    /// </summary>
    public void Bind()
    {
      // Unbinding first means a repeated Bind neither subscribes a handler twice nor fails with a
      // duplicate key in m_cacheContextAttrs.
      Unbind();

      if (null != m_mdCacheDataContext.CachedServerContexts)
      {
        foreach (CachedServerContext sc in m_mdCacheDataContext.CachedServerContexts)
        {
          RTCachedServerContext ct = new RTCachedServerContext(m_runtimeWorksheet, sc);
          string sourceBindingID = ct.SourceAttributeID;
          // Entries with no cached attribute ID are skipped; RTCachedServerContext.Bind would also
          // do nothing for them.
          if (sourceBindingID == null)
          {
            Logger.CommonLogger.LogVerbose("ignoring definition with missing SourceAttributeID");
            continue;
          }

          // Bind throws if the source or destination binding cannot be found, so a bad entry stops
          // the whole Bind.
          ct.Bind();
          // Dictionary.Add throws if two definitions name the same source attribute ID.
          m_cacheContextAttrs.Add(sourceBindingID, ct);
          Logger.CommonLogger.LogVerbose("added definition with SourceAttributeID" + sourceBindingID);
          // Subscribing after ct.Bind guarantees that SourceAttribute is set, since that Bind
          // throws when the lookup fails.
          ct.SourceAttribute.ModelDataChanged += HandleAttributeModelDataChanged;
        }
      }

      // Reset first so that a missing or empty restore ID leaves no action from an earlier Bind.
      m_restoreContextAction = null;
      BindingID restoreID = m_mdCacheDataContext.RestoreDataContextActionID;
      if (restoreID != null)
      {
        String restoreBindingID = restoreID.ID;
        if (!string.IsNullOrEmpty(restoreBindingID))
        {
          m_restoreContextAction =
            m_runtimeWorksheet.BindingContainer.FindControlBinding(restoreBindingID) as CtrlActionBinding;
          if (null == m_restoreContextAction)
          {
            // A non-empty ID that does not resolve to an action binding is an error, not a silent
            // skip.
            throw new RTErrors.ComponentsActionNotFoundException(restoreBindingID);
          }
        }
      }

      // Both parts are required: a missing restore action or zero usable attributes fails Bind.
      // The change handlers are already attached at this point.
      if (m_restoreContextAction == null || m_cacheContextAttrs.Count == 0)
      {
        throw new RTErrors.CacheDataContextMisconfigurationException();
      }
    }

    private void Unbind()
    {
      foreach (RTCachedServerContext sc in m_cacheContextAttrs.Values)
      {
        sc.Unbind();
        sc.SourceAttribute.ModelDataChanged -= HandleAttributeModelDataChanged;
      }
      m_cacheContextAttrs.Clear();
    }

    #endregion

    #region Caching Data

    /// <summary>
    /// Keep track of underlying value changes to our attributes of interest. This
    /// is necessary in the mandatory scenario where the cache context attribute
    /// is not naturally reset on a navigation event. While this is a performance
    /// hit (since we will track this every time an attribute value gets pushed),
    /// this is over communication, which also tends to run in a timer.
    ///
    /// The alternative approach to storing something in this event handler is to
    /// verify it on each replay timer tick. This is much more difficult to get right,
    /// and will definitely cause more lag when there is a real context change (which
    /// is not expected to be very frequent).
    /// </summary>
    private void HandleAttributeModelDataChanged(object sender, EventArgs e)
    {
      // Values pushed by RestoreServerContext are not recorded as user changes while the parent
      // collection reports a restore in progress.
      if (m_parent.RestoringServerDataContext)
      {
        // Should not happen, under normal circumstances.
        return;
      }

      CtrlAttrsBinding att = sender as CtrlAttrsBinding;
      string beforeValue = string.Empty;
      // Null and empty are treated as equal. For example, a cached null and a new value of null
      // compare as "" == "", so nothing is stored.
      string afterValue = att.Value ?? string.Empty;

      if (m_cacheValues.ContainsKey(att.Id))
      {
        beforeValue = m_cacheValues[att.Id];
        if (beforeValue == null)
        {
          beforeValue = string.Empty;
        }
      }

      // String == compares values ordinally. An ID with no cached entry and an empty new value is
      // therefore never added here.
      if (beforeValue == afterValue)
      {
        // value didn't change. Don't bother
        return;
      }

      // Stores or overwrites the value under the binding's own Id, which is the same key that
      // VerifyServerContext and RestoreServerContext look up.
      m_cacheValues[att.Id] = afterValue;
      // The log message is built only when verbose logging is on, so there is no string work on
      // each change otherwise.
      if (Logger.CommonLogger.IsVerbose)
      {
        var sb = new StringBuilder();
        sb.AppendFormat("detected changed value for attribute: '{0}'. ", att.Id);
        sb.AppendFormat("Old value: '{0}', new value: '{1}'", beforeValue, afterValue);
        Logger.CommonLogger.LogVerbose(sb.ToString());
      }
    }

    #endregion

    #region Server Context Manipulation

    /// <summary>
    /// Goes through all of the saved cached attributes and pushes them into the
    /// client model. This is a hard push for all of the attributes, mainly because
    /// validation is going to tell us about all of the problems anyway if something
    /// is out of sync. Note that this takes the name (ID) of the source attribute
    /// because they can be completely different.
    /// </summary>
    internal void RestoreServerContext()
    {
      // With an empty cache, no attribute is written and the restore action is not invoked either.
      if (m_cacheValues.Count == 0)
      {
        // Nothing to do.
        return;
      }

      foreach (RTCachedServerContext sc in m_cacheContextAttrs.Values)
      {
        string sourceBindingID = sc.SourceAttributeID;
        string sv;
        // Attributes without a cached value are left unchanged rather than cleared.
        if (m_cacheValues.TryGetValue(sourceBindingID, out sv))
        {
          sc.DestinationAttribute.SetValue(sv, false);
        }
      }

      // finally invoke the action.
      if (null != m_restoreContextAction)
      {
        m_restoreContextAction.Invoke(false, /* no db update */true /* populate model */);
      }
    }

    /// <summary>
    /// Goes through all of the saved cached attributes and verifies that they are
    /// the same. If an attribute is new between the last save and this call,
    /// then we do store that attribute. If any attributes are different, this
    /// method fails and RTErrors.CacheAttributeValueMismatchException is thrown.
    ///
    /// This method must be called from the first time-sensitive operation to
    /// a worksheet. At this time, we have finished the server handshake, item
    /// enabling interactions, and at this point or shortly thereafter, the worksheet is
    /// entered by the user.
    /// </summary>
    internal void VerifyServerContext()
    {
      // The first call records the current value of each attribute; later calls compare against
      // those recorded values.
      foreach (RTCachedServerContext sc in m_cacheContextAttrs.Values)
      {
        string sourceBindingID = sc.SourceAttributeID;
        string sv;
        if (m_cacheValues.TryGetValue(sourceBindingID, out sv))
        {
          if (sv == null)
          {
            sv = string.Empty;
          }

          string cv = sc.SourceAttribute.Value;
          if (cv == null)
          {
            cv = string.Empty;
          }

          // Example: cached "A" and current "B" throw for that binding and stop the loop, while
          // attributes checked earlier in the loop are left as verified.
          if (sv != cv)
          {
            throw new RTErrors.CacheAttributeValueMismatchException(sourceBindingID);
          }

          if (Logger.CommonLogger.IsVerbose)
          {
            string msg = string.Format("verified matching values for binding: '{0}', value: '{1}'",
                                        sourceBindingID, cv);
            Logger.CommonLogger.LogVerbose(msg);
          }
        }
        else
        {
          // add to list
          string cv = sc.SourceAttribute.Value;
          if (cv == null)
          {
            cv = string.Empty;
          }
          // An attribute with no cached value is added, with null stored as an empty string.
          m_cacheValues[sourceBindingID] = cv;

          if (Logger.CommonLogger.IsVerbose)
          {
            string msg = string.Format("adding value to cache for binding: '{0}', value: '{1}'",
                                        sourceBindingID, cv);
            Logger.CommonLogger.LogVerbose(msg);
          }
        }
      }
    }

    /// <summary>
    /// Object responsible for storing and restoring the nonvolatile cache
    /// </summary>
    internal NameValuePairsXml CacheDataContextXml
    {
      get
      {
        // Keys and Values of the same Dictionary enumerate in matching order, so Ids[i] pairs with
        // Values[i]. The arrays are a snapshot that is not linked to later changes.
        NameValuePairsXml nvp = new NameValuePairsXml();
        nvp.Ids = new string[m_cacheValues.Count];
        nvp.Values = new string[m_cacheValues.Count];
        m_cacheValues.Keys.CopyTo(nvp.Ids, 0);
        m_cacheValues.Values.CopyTo(nvp.Values, 0);
        return nvp;
      }

      set
      {
        // Null arrays, or arrays of different lengths, cause the whole input to be ignored,
        // leaving the cache unchanged.
        if (value.Ids == null) return;
        if (value.Values == null) return;
        if (value.Ids.Length != value.Values.Length)
        {
          Logger.CommonLogger.LogVerbose("Unexpected condition: Ids.Length={0}, Values.Length={1}",
            value.Ids.Length,
            value.Values.Length);
          return;
        }

        // Note that we're merging. No clear happening. This is safe since nothing
        // is actually storing until the second round trip, which means it will be
        // over written/corrected if there are changes.
        for (int i = 0; i < value.Ids.Length; i++)
        {
          string id = value.Ids[i];
          string val = value.Values[i];

          // Null ids are skipped. Null values are stored, and later comparisons treat them as
          // empty strings.
          if (id != null)
          {
            m_cacheValues[id] = val;
          }
        }
      }
    }

    #endregion

    #region Member Fields

    RTCacheDataContextCollection m_parent;
    RuntimeWorksheet m_runtimeWorksheet;

    CacheDataContext m_mdCacheDataContext;
    CtrlActionBinding m_restoreContextAction;

    /// <summary>
    /// Cached values keyed by source attribute ID; they survive Unbind and are what gets persisted.
    /// </summary>
    private Dictionary<String, String> m_cacheValues = new Dictionary<String, String>();
    /// <summary>
    /// Bound cache entries keyed by source attribute ID; this dictionary is rebuilt on each Bind
    /// and emptied by Unbind.
    /// </summary>
    private Dictionary<String, RTCachedServerContext> m_cacheContextAttrs = new Dictionary<String, RTCachedServerContext>();

    #endregion
  }
}
