/*
 * Saves chosen server attribute values in the workbook cache. When the sheet's binding container
 * fetches data while it is not yet populated, the code writes those values back to the server and
 * then checks that the server context matches them. RTCacheDataContextCollection owns one
 * RTCacheDataContext per definition plus an optional ID attribute. Each RTCacheDataContext owns
 * RTCachedServerContext pairs of source and destination attributes and one restore action. Change
 * events on the bound attributes keep the in-memory values current, WriteCacheData and
 * ReadCacheData move them to and from XML, and the before-fetch and after-fetch handlers restore
 * and then verify them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.runtime.cache;
using oracle.adf.client.windows.excel.runtime.res;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
    #region RTCacheDataContext

    /// <summary>
    /// runtime wrapper of <see cref="CacheDataContext"/>
    /// </summary>
    internal sealed class RTCacheDataContext : IBindable
    {
        // not static, allow for RTCacheDataContextCollection's based on different sheets to use different 
        // component cache references to indicate that restore of server data context is in progress
        private RTCacheDataContextCollection m_parent;
        private DIWorksheet m_diSheet;
        private CacheDataContext m_mdCacheDataContext;

        /// <summary>
        /// The action invoked after the cached values are written back; Bind throws unless it is
        /// found.
        /// </summary>
        private CtrlActionBinding m_restoreContextAction;

        /// <summary>
        /// Keyed by attribute binding ID. The change handler and VerifyServerContext store an empty
        /// string in place of null, while values read from cache XML are stored exactly as read.
        /// </summary>
        private Dictionary<string, string> m_cacheValues       = new Dictionary<string, string>();
        /// <summary>
        /// Keyed by SourceAttributeID; Dictionary.Add in Bind throws if two definitions share the
        /// same source ID.
        /// </summary>
        private Dictionary<string, RTCachedServerContext> m_cacheContextAttrs 
            = new Dictionary<string, RTCachedServerContext>();

        public RTCacheDataContext(
            RTCacheDataContextCollection parent,
            DIWorksheet diSheet, 
            CacheDataContext mdCacheDataContext)
        {
            m_parent = parent;
            m_diSheet = diSheet;
            m_mdCacheDataContext = mdCacheDataContext;
        }

        public void Terminate()
        {
            // Termination only unbinds; the cached values themselves are kept.
            Unbind();
        }

        public void Bind()
        {
            // Unbinding first removes the handlers and definitions from any earlier Bind, so
            // repeated calls neither double-subscribe nor hit duplicate keys.
            Unbind();

            // handle CachedServerContexts first as SetupRestoreContextAction arg. restoreExpected will matter on this
            if (m_mdCacheDataContext.CachedServerContexts != null)
            {
                RTCachedServerContext rtCsc;
                string sourceAttrId;
                CtrlAttrsBinding source;

                foreach (CachedServerContext md in m_mdCacheDataContext.CachedServerContexts)
                {
                    rtCsc = new RTCachedServerContext(m_diSheet, md);
                    sourceAttrId = rtCsc.SourceAttributeID;

                    // A definition without a source ID is skipped instead of failing the bind; if
                    // every definition is skipped, the check at the end throws.
                    if (sourceAttrId == null)
                    {
                        Logger.CommonLogger.LogVerbose("ignoring definition with missing SourceAttributeID");
                        continue;
                    }

                    // Bind throws if the source attribute, or a separate destination attribute,
                    // cannot be found, which aborts this whole Bind.
                    rtCsc.Bind();
                    m_cacheContextAttrs.Add(sourceAttrId, rtCsc);

                    Logger.CommonLogger.LogVerbose(
                        "added definition with SourceAttributeID" + sourceAttrId);

                    source = rtCsc.SourceAttribute;
                    // From here on, every model change of the source attribute updates
                    // m_cacheValues through HandleAttributeModelDataChanged.
                    source.ModelDataChanged += HandleAttributeModelDataChanged;
                }
            }

            // now action
            m_restoreContextAction = null;
            // A missing or empty action ID leaves m_restoreContextAction null, which the final
            // check turns into a misconfiguration error.
            if (m_mdCacheDataContext.RestoreDataContextActionID != null)
            {
                string actionId = m_mdCacheDataContext.RestoreDataContextActionID.ID;
                if (!string.IsNullOrEmpty(actionId))
                {
                    m_restoreContextAction = m_diSheet.BindingContainer.FindControlBinding(actionId) as CtrlActionBinding;
                    if (m_restoreContextAction == null)
                    {
                        throw new RTErrors.ComponentsActionNotFoundException(actionId);
                    }
                }
            }

            // verify that we were able to setup what's necessary
            if ((m_restoreContextAction == null) || (m_cacheContextAttrs.Count == 0))
            {
                // Both a restore action and at least one cached attribute are required for the
                // context to work.
                throw new RTErrors.CacheDataContextMisconfigurationException();
            }
        }

        private void Unbind()
        {
            foreach (RTCachedServerContext rt in m_cacheContextAttrs.Values)
            {
                rt.Unbind();
                // Removes the same handler that Bind added, through the source binding that was
                // resolved at that time.
                rt.SourceAttribute.ModelDataChanged -= HandleAttributeModelDataChanged;
            }
            m_cacheContextAttrs.Clear();
        }

        private void HandleAttributeModelDataChanged(object sender, EventArgs e)
        {
            // I don't believe we can get this event while RestoringServerDataContext is ON here, 
            // but will guard against it anyways
            if (m_parent.RestoringServerDataContext)
            {
                // Values pushed back during a restore must not overwrite the values being
                // restored.
                return;
            }

            // The sender is expected to be a CtrlAttrsBinding, and its Id is used as the cache
            // key.
            CtrlAttrsBinding attr = sender as CtrlAttrsBinding;

            string old = string.Empty;
            string val = attr.Value;
            // Null is compared and stored as an empty string, so a change from null to empty does
            // not count as a change.
            string newVal = (val == null) ? string.Empty : val;

            if (m_cacheValues.ContainsKey(attr.Id))
            {
                old = m_cacheValues[attr.Id];
                if (old == null)
                {
                    old = string.Empty;
                }
            }

            // Example: with "10" cached, a new "10" returns here, while a new "12" replaces the
            // entry and logs both the old and new values.
            if (old == newVal)
            {
                return;
            }

            m_cacheValues[attr.Id] = newVal;
            if (Logger.CommonLogger.IsVerbose)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("detected changed value for attribute: '{0}'. ", attr.Id);
                sb.AppendFormat("Old value: '{0}', new value: '{1}'", old, newVal);
                Logger.CommonLogger.LogVerbose(sb.ToString());
            }
        }

        /// <summary>
        /// restore cache attributes to server attributes
        /// </summary>
        internal void RestoreServerContext()
        {
            // With nothing cached, no values are written and the restore action is not invoked.
            if (m_cacheValues.Count == 0)
            {
                return;
            }

            string bindingId;
            string val;
            CtrlAttrsBinding destination;

            foreach (RTCachedServerContext rt in m_cacheContextAttrs.Values)
            {
                bindingId = rt.SourceAttributeID;
                // Only attributes that have a cached value are written; the others keep their
                // current server value.
                if (m_cacheValues.TryGetValue(bindingId, out val))
                {
                    destination = rt.DestinationAttribute;
                    // DestinationAttribute falls back to the source binding when no separate
                    // destination is configured.
                    destination.SetValue(val, false);
                }
            }

            // trigger restore action
            if (m_restoreContextAction != null)
            {
                // Runs after all values have been set, so the action sees the complete restored
                // context.
                m_restoreContextAction.Invoke(false, true);
            }
        }

        /// <summary>
        /// Runs after a restoring fetch. Every attribute with a cached value must now match the
        /// server, with null and empty treated alike, and every attribute without a cached value
        /// gets its current server value cached.
        /// </summary>
        internal void VerifyServerContext()
        {            
            // cycle through all RTCachedServerContext, looking for local cache value for SourceAttributeID
            string bindingId;
            string cachedValue;
            string serverValue;
            string message;

            foreach (RTCachedServerContext rt in m_cacheContextAttrs.Values)
            {
                bindingId = rt.SourceAttributeID;
                if (m_cacheValues.TryGetValue(bindingId, out cachedValue))
                {
                    if (cachedValue == null)
                    {
                        cachedValue = string.Empty;
                    }
                    serverValue = rt.SourceAttribute.Value;
                    if (serverValue == null)
                    {
                        serverValue = string.Empty;
                    }

                    // Example: cached "7" and server "7" pass; cached "7" and server "8" throw;
                    // cached null and server "" pass because both become empty.
                    if (cachedValue != serverValue)
                    {
                        throw new RTErrors.CacheAttributeValueMismatchException(bindingId);
                    }

                    if (Logger.CommonLogger.IsVerbose)
                    {
                        message = string.Format(
                            "verified matching values for binding: '{0}', value: '{1}'", bindingId, serverValue);
                        Logger.CommonLogger.LogVerbose(message);
                    }
                }
                else
                {
                    // record serverValue to cache
                    serverValue = rt.SourceAttribute.Value;
                    if (serverValue == null)
                    {
                        serverValue = string.Empty;
                    }

                    // Recording the value means the next WriteCacheData saves it and the next
                    // restore can push it back to the server.
                    m_cacheValues[bindingId] = serverValue;
                    if (Logger.CommonLogger.IsVerbose)
                    {
                        message = string.Format(
                            "adding value to cache for binding: '{0}', value: '{1}'", bindingId, serverValue);
                        Logger.CommonLogger.LogVerbose(message);
                    }
                }
            }
        }

        internal NameValuePairsXml CacheDataContextXml
        {
            get
            {
                NameValuePairsXml cdc = new NameValuePairsXml();
                // A Dictionary enumerates Keys and Values in the same order, so Ids[i] and
                // Values[i] stay paired.
                cdc.Ids = new string[m_cacheValues.Count];
                cdc.Values = new string[m_cacheValues.Count];
                m_cacheValues.Keys.CopyTo(cdc.Ids, 0);
                m_cacheValues.Values.CopyTo(cdc.Values, 0);
                return cdc;
            }
            set
            {
                // Merges into the existing values rather than replacing them. Null Ids, null
                // Values, or arrays of different lengths leave the cache unchanged.
                if (value.Ids == null)
                {
                    return;
                }

                if (value.Values == null)
                {
                    return;
                }

                if (value.Ids.Length != value.Values.Length)
                {
                    if (Logger.CommonLogger.IsVerbose)
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.AppendFormat("Ids.Length={0}, Values.Length={1}", value.Ids.Length, value.Values.Length);
                        Logger.CommonLogger.LogVerbose(new Exception("unexpected condition"), sb.ToString());
                    }
                    return;
                }

                string id;
                string val;
                for (int i = 0; i < value.Ids.Length; i++)
                {
                    id = value.Ids[i];
                    val = value.Values[i];
                    // Null IDs are skipped, but null values are stored as they are.
                    if (id != null)
                    {
                        m_cacheValues[id] = val;
                    }
                }
            }
        }
    }

    #endregion

    #region RTCachedServerContext

	/// <summary>
	/// runtime wrapper of <see cref="CachedServerContext"/>
	/// </summary>
	internal class RTCachedServerContext : IBindable
	{
		private DIWorksheet m_diSheet;
		private CachedServerContext m_def;

        /// <summary>
        /// Resolved by Bind; it stays null until then, or when no source ID is defined.
        /// </summary>
        private CtrlAttrsBinding m_sourceAttr;
		/// <summary>
		/// Set only when the destination ID differs from the source ID, ignoring case; otherwise it
		/// stays null.
		/// </summary>
		private CtrlAttrsBinding m_destAttr;

        public RTCachedServerContext(DIWorksheet diSheet, CachedServerContext def)
        {
            m_diSheet = diSheet;
			m_def = def;
		}

		public CtrlAttrsBinding DestinationAttribute
		{
			get
			{
				// unlike SourceAttribute, for DestinationAttribute we return bound m_sourceAttr if m_destAttr is null
				if (m_destAttr == null)
				{
					// This makes a restore write the cached value back into the same attribute it
					// was read from.
					return SourceAttribute;
				}

				return m_destAttr;
			}
		}

        /// <summary>
        /// return id of DestinationAttribute, which may be a missing so this will
		/// produce a null return value in that case even though the attribute isn't missing.
        /// </summary>
		public string DestinationAttributeID
        {
			get
			{
				if (m_def != null)
				{
					// Example: a RestoredAttributeID of "EmpNo2" is returned as is, while an empty
					// or missing one returns SourceAttributeID instead.
					AttributeBindingID id = m_def.RestoredAttributeID;
					if (id != null && !string.IsNullOrEmpty(id.ID))
					{
						return id.ID;
					}

					// otherwise if id is blank return SourceAttributeID as DestinationAttribute
					return SourceAttributeID;
				}
				
				return null;
			}
		}

		public CtrlAttrsBinding SourceAttribute
		{
			get { return m_sourceAttr; }
		}

		/// <summary>
		/// return id of SourceAttribute, which may be a missing so this will
		/// produce a null return value in that case even though the attribute isn't missing.
		/// </summary>
        public string SourceAttributeID
        {
			get
			{
				// A null definition, a null ID object and an empty ID all return null, which
				// callers use to skip the definition.
				if (m_def == null || m_def.CachedAttributeID == null || string.IsNullOrEmpty(m_def.CachedAttributeID.ID))
				{
					return null;
				}

				return m_def.CachedAttributeID.ID;
			}
		}

		public void Bind()
        {
			string sourceAttrId = SourceAttributeID;
			if (sourceAttrId == null)
			{
				return;
			}

			// always bind m_sourceAttr, only sometimes is m_destAttr bound independently
			m_sourceAttr = m_diSheet.BindingContainer.FindControlBinding(sourceAttrId) as CtrlAttrsBinding;
			if (m_sourceAttr == null)
			{
				throw new RTErrors.ComponentsAttributeNotFoundException(sourceAttrId);
			}

			// now find destAttr if needed
			string destAttrId = DestinationAttributeID;
			// Only a destination ID identical to the source ID counts as one attribute, so
			// m_destAttr stays null and DestinationAttribute returns the source binding.
			if (destAttrId == null || sourceAttrId.Equals(destAttrId, StringComparison.Ordinal))
            {
				return;
			}

			m_destAttr = m_diSheet.BindingContainer.FindControlBinding(destAttrId) as CtrlAttrsBinding;
			if (m_destAttr == null)
            {
                throw new RTErrors.ComponentsAttributeNotFoundException(destAttrId);
            }
        }

		public void Unbind()
        {
			// nothing beyond the controlled destruction of RTCachedServerContext itself is needed on unbind
        }
    }

    #endregion

    #region RTCacheDataContextCollection

    /// <summary>
    /// runtime representation for a collection of <see cref="RTCacheDataContext"/>
    /// </summary>
    internal sealed class RTCacheDataContextCollection : IBindable, IComponentCache
    {
        /// <summary>
        /// The key under which IComponentCache stores this collection's data; the Id property
        /// returns it.
        /// </summary>
        private const string ComponentCacheKey = "CacheDataContexts";

        /// <summary>
        /// Optional ID attribute; its value is cached separately and checked after a restoring
        /// fetch.
        /// </summary>
        private CtrlAttrsBinding m_attributeID;
        private AttributeBindingID m_mdAttributeID;
        /// <summary>
        /// Written through AttributeIDCacheValue by change events, or set directly by
        /// ReadCacheData.
        /// </summary>
        private string m_attributeIDCacheValue;

        private List<RTCacheDataContext> m_cacheDataContexts = new List<RTCacheDataContext>();

        /// <summary>
        /// These flags stop the container event handlers from being added twice when Bind runs more
        /// than once, and tell Terminate what to remove.
        /// </summary>
        private bool m_beforeGetDataEventHooked;
        private bool m_afterGetDataEventHooked;
        /// <summary>
        /// True from the start of a restoring fetch until the after-fetch handler runs.
        /// </summary>
        private bool m_restoringServerDataContext;
        private DIWorksheet m_diSheet;

        public RTCacheDataContextCollection(
            DIWorksheet diSheet,
            AttributeBindingID mdAttributeID,
            CacheDataContext[] cacheDataContexts)
        {
            m_diSheet = diSheet;
            m_mdAttributeID = mdAttributeID;

            // A null or empty definition array gives an empty collection. Each context receives
            // this collection as its parent so it can read RestoringServerDataContext.
            if (cacheDataContexts != null && cacheDataContexts.Length > 0)
            {
                RTCacheDataContext rt;
                foreach (CacheDataContext md in cacheDataContexts)
                {
                    rt = new RTCacheDataContext(this, diSheet, md);
                    m_cacheDataContexts.Add(rt);
                }
            }
        }

        public void Bind()
        {
            if (m_mdAttributeID != null && !string.IsNullOrEmpty(m_mdAttributeID.ID))
            {
                // The ID attribute is optional, but once configured it must exist, otherwise Bind
                // throws.
                if (m_attributeID != null)
                {
                    m_attributeID.ModelDataChanged -= HandleAttributeModelDataChanged;
                }
                m_attributeID = m_diSheet.BindingContainer.FindControlBinding(m_mdAttributeID.ID) as CtrlAttrsBinding;
                if (m_attributeID == null)
                {
                    throw new RTErrors.ComponentsAttributeNotFoundException(m_mdAttributeID.ID);
                }
                m_attributeID.ModelDataChanged += HandleAttributeModelDataChanged;
            }

            foreach (RTCacheDataContext rt in m_cacheDataContexts)
            {
                // A context that throws on misconfiguration stops the remaining contexts, and the
                // event hooks below, from being set up.
                rt.Bind();
            }

            if (!m_beforeGetDataEventHooked)
            {
                m_diSheet.BindingContainer.BeforeGetDataFromServer += HandleBeforeGetDataFromServer;
                m_beforeGetDataEventHooked = true;
            }

            if (!m_afterGetDataEventHooked)
            {
                m_diSheet.BindingContainer.AfterGetDataFromServer += HandleAfterGetDataFromServer;
                m_afterGetDataEventHooked = true;
            }
        }

        private void HandleAttributeModelDataChanged(object sender, EventArgs e)
        {
            // Same guard as in RTCacheDataContext: values that arrive during a restore are not
            // cached.
            if (RestoringServerDataContext)
            {
                return;
            }

            CtrlAttrsBinding attr = sender as CtrlAttrsBinding;
            AttributeIDCacheValue = attr.Value;
        }

        private void HandleAfterGetDataFromServer(object sender, EventArgs e)
        {
            // Only a fetch that the before-fetch handler marked as restoring is verified; ordinary
            // fetches pass straight through.
            if (!RestoringServerDataContext)
            {
                return;
            }

            // Cleared before verification, so even a failed check leaves later change events free
            // to update the cache.
            RestoringServerDataContext = false;

            Logger.CommonLogger.LogVerbose("Verifying that IDAttributeID is valid");

            // verify that the new value of attrIdAttribute is what we were expecting this to be
            try
            {
                if (m_attributeID != null)
                {
                    string v = m_attributeID.Value;
                    // If no ID value was cached, there is nothing to compare, so the server value
                    // becomes the cached value.
                    if (!string.IsNullOrEmpty(AttributeIDCacheValue))
                    {
                        // Example: cached "42" with server "42" passes, while server "" or "43"
                        // throws the mismatch error.
                        if (string.IsNullOrEmpty(v) || (AttributeIDCacheValue != v))
                        {
                            throw new RTErrors.CacheAttributeValueMismatchException(m_attributeID.Id);
                        }

                        Logger.CommonLogger.LogVerbose("Verified that IDAttributeID equals cached value");
                    }
                    else
                    {
                        // update cache with value from server 
                        AttributeIDCacheValue = v;
                    }
                }

                foreach (RTCacheDataContext rt in m_cacheDataContexts)
                {
                    rt.VerifyServerContext();
                }
            }
            catch (Exception verificationException)
            {
                // Marking the container unpopulated means the next fetch goes through the restore
                // path in HandleBeforeGetDataFromServer again.
                m_diSheet.BindingContainer.IsPopulated = false;
                // Every failure, including a mismatch found by any context, is wrapped in one
                // restore error.
                throw new RTErrors.CacheUnableToRestoreContextException(verificationException);
            }
        }

        internal bool RestoringServerDataContext
        {
            get
            {
                return m_restoringServerDataContext;
            }
            private set
            {
                m_restoringServerDataContext = value;
            }
        }

        public void Terminate()
        {
            // Removes exactly the container handlers that Bind added, then terminates and drops
            // all contexts, so the collection holds none afterwards.
            if (m_beforeGetDataEventHooked)
            {
                m_diSheet.BindingContainer.BeforeGetDataFromServer -= HandleBeforeGetDataFromServer;
                m_beforeGetDataEventHooked = false;
            }

            if (m_afterGetDataEventHooked)
            {
                m_diSheet.BindingContainer.AfterGetDataFromServer -= HandleAfterGetDataFromServer;
                m_afterGetDataEventHooked = false;
            }

            foreach (RTCacheDataContext rt in m_cacheDataContexts)
            {
                rt.Terminate();
            }
            m_cacheDataContexts.Clear();

            if (m_attributeID != null)
            {
                m_attributeID.ModelDataChanged -= HandleAttributeModelDataChanged;
                m_attributeID = null;
            }
        }

        #region Data Context Handling

        /// <summary>
        /// when the binding container is not yet populated, push the cached values back to the server
        /// and mark the restore as in progress
        /// </summary>
        private void HandleBeforeGetDataFromServer(object sender, EventArgs e)
        {
            BindingContainer bindingContainer = sender as BindingContainer;

			// A populated container already holds the server context, so nothing is restored.
			if (bindingContainer.IsPopulated)
			{
				return;
			}

			// Set before the values are written, so change events raised by the writes or by the
			// restore action do not overwrite the cache.
			RestoringServerDataContext = true;
			Logger.CommonLogger.LogVerbose("Restore server data context started");

			foreach (RTCacheDataContext rt in m_cacheDataContexts)
			{
				rt.RestoreServerContext();
			}
        }

        /// <summary>
        /// serialize cache structures here
        /// </summary>
        public void WriteCacheData(StringBuilder sbCache)
        {
            // Order matters: ReadCacheData expects the ID attribute pair first, followed by one
            // element per context in list order.
            List<NameValuePairsXml> ar = new List<NameValuePairsXml>();    

            if (m_attributeID != null)
            {
                // value of AttributeIDCacheValue has priority in XML
                NameValuePairsXml nvp = new NameValuePairsXml();
                nvp.Ids = new string[] { m_attributeID.Id };
                // A null cached ID value is written as an empty string.
                nvp.Values = new string[] { (AttributeIDCacheValue == null) ? string.Empty : AttributeIDCacheValue };
                ar.Add(nvp);
            }

            // collect and insert context definition name/value pairs into the list
            foreach (RTCacheDataContext rt in m_cacheDataContexts)
            {
                ar.Add(rt.CacheDataContextXml);
            }

            CacheDataContextsXml cdcs = new CacheDataContextsXml();
            cdcs.CacheDataContexts = ar.ToArray();
            sbCache.Append(XmlHelper.SerializeXmlFragment(cdcs));
        }

        public void ReadCacheData(string cacheData)
        {
            CacheDataContextsXml cdcs 
                = XmlHelper.DeserializeXmlFragment(cacheData, typeof(CacheDataContextsXml)) as CacheDataContextsXml;

            if (cdcs == null)
            {
                return;
            }

            // bail if the number of result elements don't match number of NameValue Collection elements 
            int caches = cdcs.CacheDataContexts.Length;

            int expected = m_cacheDataContexts.Count;
            // This count depends on the configured ID, not on whether the binding was found.
            bool hasIDAttr = (m_mdAttributeID != null) && !string.IsNullOrEmpty(m_mdAttributeID.ID);
            if (hasIDAttr)
            {
                expected += 1;
            }

            // Example: two contexts plus an ID attribute expect three elements, so a cache holding
            // two is rejected with a warning and nothing is loaded.
            if (expected != caches)
            {
                Logger.CommonLogger.LogWarning(RTErrors.WarningRsdcCacheCorrupt.Message);
                return;
            }

            int current = 0;
            if (hasIDAttr)
            {
                // extract attrID cache value, potentially
                NameValuePairsXml nvp = cdcs.CacheDataContexts[current++];
                if (nvp.Ids.Length == 1 && (nvp.Ids[0] == m_mdAttributeID.ID))
                {
                    // Assigned directly to the field, bypassing the setter's change check and its
                    // log entry.
                    m_attributeIDCacheValue = nvp.Values[0];
                }
                else
                {
                    Logger.CommonLogger.LogVerbose("IDAttributeID cache not in expected format");
                }
            }

            for (int i = 0; i < m_cacheDataContexts.Count; i++)
            {
                RTCacheDataContext rt = m_cacheDataContexts[i];
                // Merged into the context's existing values through its XML setter.
                rt.CacheDataContextXml = cdcs.CacheDataContexts[current];
                ++current;
            }
        }

        /// <summary>
        /// hide cache id 
        /// </summary>
        public string Id
        {
            get { return ComponentCacheKey; }
        }

        # endregion

        internal string AttributeIDCacheValue
        {
            get
            {
                return m_attributeIDCacheValue;
            }
            set
            {
                // first, see if we're not changing anything, the rest of our operations assume a change exists

                if (string.IsNullOrEmpty(value))
                {
                    // Null and empty count as the same value, so switching between them is not
                    // treated as a change.
                    if (string.IsNullOrEmpty(m_attributeIDCacheValue))
                    {
                        return;
                    }
                }
                else
                {
                    // Example: stored "5" with new "5" returns here, while stored "5" with new "6"
                    // or "" counts as a change and is stored.
                    if (!string.IsNullOrEmpty(m_attributeIDCacheValue) && (m_attributeIDCacheValue == value))
                    {
                        return;
                    }
                }

                Logger.CommonLogger.LogVerbose("IDAttributeID cache value changed");
                m_attributeIDCacheValue = value;
            }
        }
    }

    #endregion
}
