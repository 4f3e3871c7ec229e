/*
 * Wraps one cached-attribute definition and resolves its bindings: a source attribute whose value
 * is cached, and an optional destination attribute that restored values are written to. Bind looks
 * both up by ID in the worksheet's binding container and throws if a named binding is missing.
 * When no distinct destination is named, DestinationAttribute falls back to the source, so
 * restoring writes back into the attribute the value was read from.
 */
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.compdef.cache;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.excel.runtime.worksheet;


namespace oracle.adf.client.windows.excel.runtime.uicomponent
{

  /// <summary>
  /// This runtime instance represents the model def node and tracks its values.
  /// </summary>
  internal class RTCachedServerContext : IBindable
  {
    #region Constructors

    /// <summary>
    /// Create a cached server context runtime instance for a single cached attribute.
    /// </summary>
    /// <param name="runtimeWorksheet">The runtime worksheet associated with this object</param>
    /// <param name="mdCachedServerContext">The actual record read from the worksheet,
    /// this defines the extent of our data cache.</param>
    public RTCachedServerContext(RuntimeWorksheet runtimeWorksheet,
                                 CachedServerContext mdCachedServerContext)
    {
      m_runtimeWorksheet = runtimeWorksheet;
      m_def = mdCachedServerContext;
    }

    #endregion

    #region Adf Bindings

    /// <summary>
    /// Locate the destination attribute where a cached value is sent.
    /// </summary>
    public CtrlAttrsBinding DestinationAttribute
    {
      get
      {
        if (null == m_destAttr)
        {
          // With no separate destination bound, restored values go to the source attribute.
          return SourceAttribute;
        }
        else
        {
          return m_destAttr;
        }
      }
    }

    /// <summary>
    /// Find the actual destination where data is to be sent.
    /// </summary>
    public string DestinationAttributeID
    {
      get
      {
        if (m_def != null)
        {
          // A missing or empty RestoredAttributeID means the value is restored into the source
          // attribute itself.
          if (m_def.RestoredAttributeID != null &&
              !string.IsNullOrEmpty(m_def.RestoredAttributeID.ID))
          {
            return m_def.RestoredAttributeID.ID;
          }
          else
          {
            return SourceAttributeID;
          }
        }
        // Without a definition there is no destination ID, and Bind then finds no source ID
        // either.
        return null;
      }
    }

    /// <summary>
    /// Locate the source attribute where the cached value comes from
    /// </summary>
    public CtrlAttrsBinding SourceAttribute
    {
      get
      {
        return m_sourceAttr;
      }
    }

    /// <summary>
    /// Identify the cached attribute on the worksheet
    /// </summary>
    public string SourceAttributeID
    {
      get
      {
        // Null whenever the definition, its cached attribute ID or that ID's text is missing or
        // empty; callers treat null as an entry to skip.
        if (null != m_def && null != m_def.CachedAttributeID && !string.IsNullOrEmpty(m_def.CachedAttributeID.ID))
        {
          return m_def.CachedAttributeID.ID;
        }
        else
        {
          return null;
        }
      }
    }

    #endregion

    #region IBindable Members

    /// <summary>
    /// Locate our resources in the server
    /// </summary>
    public void Bind()
    {
      // note the binding can be missing, which is how we identify the
      // no-definition/empty session scenario
      string sourceBindingID = SourceAttributeID;
      // Returning here leaves both attributes null, so DestinationAttribute is also null.
      if (null == sourceBindingID)
      {
        return;
      }
      m_sourceAttr =
        m_runtimeWorksheet.BindingContainer.FindControlBinding(sourceBindingID) as CtrlAttrsBinding;
      if (null == m_sourceAttr)
      {
        throw new RTErrors.ComponentsAttributeNotFoundException(sourceBindingID);
      }

      string destBindingID = DestinationAttributeID;
      // Only an ID identical to the source ID counts as the same binding; it binds no separate
      // destination, and the source is used.
      if (null == destBindingID ||
          sourceBindingID.Equals(destBindingID, System.StringComparison.Ordinal))
      {
        return;
      }
      m_destAttr =
        m_runtimeWorksheet.BindingContainer.FindControlBinding(destBindingID) as CtrlAttrsBinding;
      if (null == m_destAttr)
      {
        throw new RTErrors.ComponentsAttributeNotFoundException(destBindingID);
      }
    }

    /// <summary>
    /// Clean up our bindings
    /// </summary>
    public void Unbind()
    {
    }

    #endregion

    #region Member Fields

    RuntimeWorksheet m_runtimeWorksheet;

    CachedServerContext m_def;
    /// <summary>
    /// Set only by Bind; it stays null until Bind succeeds with a non-null source ID.
    /// </summary>
    CtrlAttrsBinding m_sourceAttr;
    /// <summary>
    /// Set only when a destination ID differs from the source ID; otherwise it stays null and
    /// DestinationAttribute uses the source.
    /// </summary>
    CtrlAttrsBinding m_destAttr;

    #endregion
  }
}
