/*
 * Represents a server-side action that the client can trigger. Invoking it records a pending model
 * change on the binding and can also ask the binding container to synchronize. Its only data state
 * is the enabled flag, which is read from data content and written only in data responses.
 * Metadata requests leave the element out entirely.
 */
using System;
using System.Xml;

namespace oracle.adf.client.windows.datamanager
{
  /// <summary>
  /// CtrlActionBinding represents an application module custom method (action)
  /// that has been registered within the a region. An action can be invoked by
  /// calling Invoke().
  /// </summary>
  public class CtrlActionBinding : ControlBinding
  {
    internal CtrlActionBinding(RegionBindings parent, string id)
      : base(parent, id, false)
    {
    }

    /// <summary>
    /// If TRUE, indicates that a component which may invoke the action
    /// should be enabled in the client UI.
    /// </summary>
    public bool Enabled
    {
      // Asks the container to make data available before returning the flag, so the value comes
      // from the latest data read.
      get {
        BindingContainer.EnsureDataAvailable();
        return m_enabled;
      }
    }
    
    /// <summary>
    /// The XML element name for this element type
    /// </summary>
    internal override string ElementName { get { return "Action";} }

    /// <summary>
    /// (no-op) ControlActionBinding will not clear its data
    /// </summary>
    public override void ClearData()
    {
    }

    /// <summary>
    /// Invoke the custom method
    /// </summary>
    /// <param name="syncNow">if TRUE, synchronize the Model immediately</param>
    /// <param name="immediateSync">if TRUE, perform synchronization immediately, otherwise synchronization
    /// will be done in a background thread while the UI is responsive.</param>
    public void Invoke(bool syncNow, bool immediateSync)
    {
      // The change is recorded before any sync, so a sync started here includes this invocation.
      // With syncNow false, the change waits for a later sync.
      NotifyModelChange(PendingModelChange.InvokeAction);
      if(syncNow)
      {
        BindingContainer.SyncModel(immediateSync);
      }
    }

    /// <summary>
    /// Returning false means the element is not written at all: metadata requests skip it, and so
    /// does anything the base writer declines.
    /// </summary>
    internal override bool WriteStartElement(XmlWriter xmlwriter, string contentType, bool isRequest)
    {
      if(isRequest)
      {
        // action request doesn't write out its definition, only used to invoke it.
        bool isMetadata = contentType.Equals("metadata");
        if(isMetadata)
        {
          return false;
        }
      }
      if (!base.WriteStartElement(xmlwriter, contentType, isRequest))
      {
        return false;
      }

      bool isMetadataResponse = contentType.Equals("metadata");
      // enabled is written only in data responses, as lowercase true or false, which Boolean.Parse
      // accepts when it is read back.
      if (!isRequest && !isMetadataResponse)
      {
        // don't include enabled attribute if metadata
        xmlwriter.WriteAttributeString("enabled", m_enabled.ToString().ToLower());
      }
      return true;
    }

    protected override void ReadStartElement(XmlReader xmlreader, string contentType)
    {
      base.ReadStartElement(xmlreader, contentType);

      // A missing or empty enabled attribute keeps the previous value. Any other text that is not
      // true or false makes Boolean.Parse throw.
      bool containsData = !contentType.Equals("metadata");
      if (containsData)
      {
        // read state/enabled attribute
        string enabled = xmlreader.GetAttribute("enabled");
        if (!String.IsNullOrEmpty(enabled))
        {
          m_enabled = Boolean.Parse(enabled);
        }    
      }
    }

    /// <summary>
    /// False until a data read sets it.
    /// </summary>
    private bool m_enabled;
  }
}
