/*
 * The client's copy of one page definition on the server: its parameters and its control bindings,
 * with their metadata and the data of their current rows. Metadata is loaded once (or read from a
 * cache that WriteMetadataXml filled); data is loaded by Populate and refreshed by SyncModel, which
 * sends the queued changes. Server errors that come with a response are kept as exceptions until
 * cleared. Between BeginMultiSync and EndMultiSync, each sync is queued as a request instead of
 * being sent; EndMultiSync sends them together and ReadNextMultiSyncResponse applies the answers in
 * order.
 *
 * XML of the container: <BindingContainer id contentType [version]> with Parameter elements, the
 * control bindings (see RegionBindings) and, in responses, JavaThrowable/JavaJboException errors.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.datamanager.res;
using oracle.adf.client.windows.datamanager.servletrequest;

namespace oracle.adf.client.windows.datamanager
{
  /// <summary>
  /// Client side binding container (page definition).
  /// </summary>
  public class BindingContainer : RegionBindings
  {
    /// <summary>
    /// How exceptions coming with server responses are kept.
    /// </summary>
    public enum ExceptionModeType
    {
      /// <summary>every exception is kept</summary>
      Normal = 0,
      /// <summary>exceptions are kept while validation results are reserved and merged</summary>
      ReserveForValidation,
      /// <summary>only the first exception is kept until the exceptions are cleared</summary>
      FirstException
    }

    /// <summary>
    /// What ClearExceptions clears.
    /// </summary>
    public enum ClearErrorMode
    {
      /// <summary>current and reserved exceptions</summary>
      All = 0,
      /// <summary>the exceptions of earlier syncs, before a data entry sync starts</summary>
      BeforeDataEntrySync
    }

    private readonly Dictionary<string, DCParameter> m_parameters = new Dictionary<string, DCParameter>();
    private readonly BindingContainerModelChanges m_modelChanges;
    private BindingContainerListData m_listData;
    private List<JavaThrowable> m_exceptions = new List<JavaThrowable>();
    private List<JavaThrowable> m_reservedExceptions = new List<JavaThrowable>();

    // multi-sync state
    private List<string> m_multiSyncRequests;       // requests queued since BeginMultiSync; null outside
    private List<string> m_multiSyncSending;        // requests being sent by EndMultiSync
    private Queue<string> m_multiSyncResponses = new Queue<string>();
    private bool m_multiSyncAbortOnFail;
    private int m_countMultiSyncRequests;

    private static readonly XmlReaderSettings s_fragmentReaderSettings = new XmlReaderSettings
    {
      IgnoreWhitespace = true,
      IgnoreComments = true,
      XmlResolver = null
    };

    public BindingContainer(ADFBindingContext bindingContext, string id)
      : base(null, id)
    {
      if (id == null) throw new ArgumentNullException("id");
      BindingContext = bindingContext;
      m_modelChanges = new BindingContainerModelChanges(this);
    }

    /// <summary>
    /// Raised before metadata is requested from the server.
    /// </summary>
    public event EventHandler BeforeGetMetadataFromServer;

    /// <summary>
    /// Raised before data is requested from the server.
    /// </summary>
    public event EventHandler BeforeGetDataFromServer;

    /// <summary>
    /// Raised after data has been received from the server.
    /// </summary>
    public event EventHandler AfterGetDataFromServer;

    #region properties

    internal override string ElementName
    {
      get { return XmlConstants.XmlElementBindingContainer; }
    }

    public ADFBindingContext BindingContext { get; private set; }

    public string Id
    {
      get { return IdAttribute; }
    }

    public bool HasMetadata { get; private set; }

    /// <summary>
    /// Whether the data of the container is current; set to false to have it loaded again.
    /// </summary>
    public bool IsPopulated { get; set; }

    /// <summary>
    /// Savepoint id of the server-side transaction, or a CREATESP_ marker.
    /// </summary>
    public string SavepointID { get; set; }

    public bool InAutoRevertChangesMode { get; set; }

    public ExceptionModeType ExceptionMode { get; set; }

    internal BindingContainerListData ListData
    {
      get
      {
        if (m_listData == null)
        {
          m_listData = new BindingContainerListData(this);
        }
        return m_listData;
      }
    }

    internal bool HasPendingParameterChanges
    {
      get
      {
        foreach (DCParameter parameter in m_parameters.Values)
        {
          if (parameter.HasPendingChanges)
            return true;
        }
        return false;
      }
    }

    internal bool HasPendingModelChanges
    {
      get { return m_modelChanges.HasChanges; }
    }

    /// <summary>
    /// Whether parameters or model changes wait to be sent. Setting false drops both.
    /// </summary>
    public override bool HasPendingChanges
    {
      get { return HasPendingParameterChanges || HasPendingModelChanges; }
      internal set
      {
        if (!value)
        {
          ClearParameters();
          m_modelChanges.ClearPendingChanges();
        }
      }
    }

    #endregion properties

    #region metadata and data

    internal static bool IsMetadataContentType(string contentType)
    {
      return XmlConstants.XmlContentTypeMetadata.Equals(contentType);
    }

    /// <summary>
    /// Finds a top-level control binding, loading the metadata first when it is missing.
    /// </summary>
    public ControlBinding FindControlBinding(string id)
    {
      if (!HasMetadata)
      {
        LoadMetadata();
      }
      return InternalFindControlBinding(id);
    }

    public void LoadMetadata()
    {
      RaiseEvent(BeforeGetMetadataFromServer);
      BindingContext.SyncModel(this, XmlConstants.XmlContentTypeMetadata);
    }

    /// <summary>
    /// Loads the data of the container, with any queued changes.
    /// </summary>
    public void Populate()
    {
      if (!HasMetadata)
      {
        LoadMetadata();
      }
      RaiseEvent(BeforeGetDataFromServer);
      BindingContext.SyncModel(this, XmlConstants.XmlContentTypeData);
      IsPopulated = true;
      RaiseEvent(AfterGetDataFromServer);
    }

    public void Repopulate()
    {
      IsPopulated = false;
      Populate();
    }

    internal void EnsureDataAvailable()
    {
      if (!IsPopulated)
      {
        Populate();
      }
    }

    /// <summary>
    /// Sends the queued changes and reads the current data back. Without force, nothing is sent
    /// when nothing is queued. Inside a multi-sync the request is queued instead.
    /// </summary>
    public void SyncModel(bool force)
    {
      if (m_multiSyncRequests != null)
      {
        if (force || HasPendingChanges)
        {
          QueueMultiSyncRequest();
        }
        return;
      }
      if (!IsPopulated)
      {
        Populate();
        return;
      }
      if (!force && !HasPendingChanges)
      {
        return;
      }
      RaiseEvent(BeforeGetDataFromServer);
      BindingContext.SyncModel(this, XmlConstants.XmlContentTypeChangedData);
      RaiseEvent(AfterGetDataFromServer);
    }

    /// <summary>
    /// Sends the queued changes outside the auto-revert mode; errors stay in the exceptions.
    /// </summary>
    public void SyncChangesNoRevertErrors()
    {
      bool autoRevert = InAutoRevertChangesMode;
      InAutoRevertChangesMode = false;
      try
      {
        SyncModel(true);
      }
      finally
      {
        InAutoRevertChangesMode = autoRevert;
      }
    }

    public void SetParameter(string name, string value)
    {
      if (String.IsNullOrEmpty(name)) throw new ArgumentNullException("name");
      DCParameter parameter;
      if (!m_parameters.TryGetValue(name, out parameter))
      {
        parameter = new DCParameter(this, name);
        m_parameters.Add(name, parameter);
      }
      parameter.Value = value;
    }

    internal void ClearParameters()
    {
      foreach (DCParameter parameter in m_parameters.Values)
      {
        parameter.HasPendingChanges = false;
      }
    }

    /// <summary>
    /// Drops the model changes not yet sent.
    /// </summary>
    public void ClearPendingChanges()
    {
      m_modelChanges.ClearPendingChanges();
    }

    internal void NotifyModelChange(ControlBinding.PendingModelChange change, ControlBinding control, StreamAsXml node)
    {
      m_modelChanges.AppendControlBindingChange(change, control, node);
    }

    public void SetUIListBindings(List<CtrlListBinding> lists)
    {
      ListData.SetUIListBindings(lists);
    }

    public string GetEncodedURL(string url)
    {
      return BindingContext.GetEncodedURL(url, Id);
    }

    /// <summary>
    /// Releases the data of the container; it is loaded again on next use.
    /// </summary>
    public void Terminate()
    {
      IsPopulated = false;
      m_modelChanges.ClearPendingChanges();
      m_multiSyncRequests = null;
      m_multiSyncResponses.Clear();
      if (m_listData != null)
      {
        m_listData.ReleaseListData();
      }
      ClearExceptions();
    }

    /// <summary>
    /// Adds the versions of the XML this client speaks to an about list.
    /// </summary>
    public static void PopulateVersions(List<KeyValuePair<string, string>> versions)
    {
      if (versions == null) throw new ArgumentNullException("versions");
      versions.Add(new KeyValuePair<string, string>(XmlConstants.XmlElementDIServletRequest, SyncRequest.RequestVersionCurrent));
      versions.Add(new KeyValuePair<string, string>(XmlConstants.XmlElementSyncModelRequest, SyncModelRequest.RequestVersionCurrent));
      versions.Add(new KeyValuePair<string, string>(XmlConstants.XmlElementMultiSyncModelRequest, MultiSyncModelRequest.RequestVersionCurrent));
      versions.Add(new KeyValuePair<string, string>(XmlConstants.XmlElementBindingContainer, DataManagerResources.BindingContainerXmlVersion));
    }

    #endregion metadata and data

    #region exceptions

    public bool HasExceptions
    {
      get { return m_exceptions.Count > 0; }
    }

    public List<JavaThrowable> ExceptionList
    {
      get { return m_exceptions; }
    }

    /// <summary>
    /// The exceptions as messages, or null when there are none.
    /// </summary>
    public List<SyncErrorMessage> GetSyncErrorMessages()
    {
      return JavaExceptionAnalyzer.AnalyzeExceptions(HasExceptions ? m_exceptions : null);
    }

    public void ClearExceptions()
    {
      ClearExceptions(ClearErrorMode.All);
    }

    public void ClearExceptions(ClearErrorMode mode)
    {
      m_exceptions.Clear();
      m_reservedExceptions.Clear();
    }

    /// <summary>
    /// Sets the current exceptions aside, so that the next sync starts without them.
    /// </summary>
    public void ReserveExceptions()
    {
      m_reservedExceptions.AddRange(m_exceptions);
      m_exceptions.Clear();
    }

    /// <summary>
    /// Puts the reserved exceptions back in front of the current ones.
    /// </summary>
    public void MergeReservedAndCurrentExceptions()
    {
      m_reservedExceptions.AddRange(m_exceptions);
      m_exceptions = m_reservedExceptions;
      m_reservedExceptions = new List<JavaThrowable>();
    }

    private void AddException(JavaThrowable exception)
    {
      if (ExceptionMode == ExceptionModeType.FirstException && m_exceptions.Count > 0)
      {
        Logger.CommonLogger.LogVerbose("BindingContainer {0}: ignoring later exception {1}", Id, exception);
        return;
      }
      m_exceptions.Add(exception);
    }

    #endregion exceptions

    #region multi-sync

    public int CountMultiSyncRequests
    {
      get { return m_countMultiSyncRequests; }
    }

    /// <summary>
    /// Starts queuing syncs; responses not yet read are dropped.
    /// </summary>
    public void BeginMultiSync(bool abortOnFail)
    {
      m_multiSyncAbortOnFail = abortOnFail;
      m_multiSyncRequests = new List<string>();
      m_multiSyncResponses.Clear();
      m_countMultiSyncRequests = 0;
    }

    /// <summary>
    /// Sends the queued syncs in one request and keeps the responses for
    /// ReadNextMultiSyncResponse. Does nothing outside a multi-sync.
    /// </summary>
    public void EndMultiSync()
    {
      List<string> requests = m_multiSyncRequests;
      m_multiSyncRequests = null;
      if (requests == null || requests.Count == 0)
      {
        return;
      }
      m_multiSyncSending = requests;
      try
      {
        BindingContext.MultiSyncModel(this, m_multiSyncAbortOnFail);
      }
      finally
      {
        m_multiSyncSending = null;
      }
    }

    /// <summary>
    /// Applies the next multi-sync response; false when none is left.
    /// </summary>
    public bool ReadNextMultiSyncResponse()
    {
      if (m_multiSyncResponses.Count == 0)
      {
        return false;
      }
      string response = m_multiSyncResponses.Dequeue();
      using (XmlReader reader = XmlReader.Create(new StringReader(response), s_fragmentReaderSettings))
      {
        ReadXml(reader);
      }
      return true;
    }

    private void QueueMultiSyncRequest()
    {
      StringBuilder sb = new StringBuilder();
      XmlWriterSettings settings = new XmlWriterSettings();
      settings.OmitXmlDeclaration = true;
      settings.ConformanceLevel = ConformanceLevel.Fragment;
      using (XmlWriter writer = XmlWriter.Create(sb, settings))
      {
        WriteSyncXml(writer, XmlConstants.XmlContentTypeChangedData);
      }
      HasPendingChanges = false;
      m_multiSyncRequests.Add(sb.ToString());
      m_countMultiSyncRequests++;
    }

    internal void WriteMultiSyncXml(XmlWriter xmlwriter)
    {
      if (m_multiSyncSending == null)
        return;
      foreach (string request in m_multiSyncSending)
      {
        xmlwriter.WriteRaw(request);
      }
    }

    /// <summary>
    /// Keeps one BindingContainer element of a multi-sync response; the reader is left on its end.
    /// </summary>
    internal void ReadMultiSyncXml(XmlReader xmlreader)
    {
      StringBuilder sb = new StringBuilder();
      XmlWriterSettings settings = new XmlWriterSettings();
      settings.OmitXmlDeclaration = true;
      settings.ConformanceLevel = ConformanceLevel.Fragment;
      using (XmlReader subtree = xmlreader.ReadSubtree())
      using (XmlWriter writer = XmlWriter.Create(sb, settings))
      {
        subtree.Read();
        writer.WriteNode(subtree, true);
      }
      m_multiSyncResponses.Enqueue(sb.ToString());
    }

    #endregion multi-sync

    #region XML

    /// <summary>
    /// Writes the request body of a sync: the container element with the parameters to send and,
    /// for data, the row limits and the queued changes.
    /// </summary>
    internal void WriteSyncXml(XmlWriter xmlwriter, string contentType)
    {
      WriteStartElement(xmlwriter, contentType, true);
      foreach (DCParameter parameter in m_parameters.Values)
      {
        parameter.WriteXml(xmlwriter, contentType, true);
      }
      if (!IsMetadataContentType(contentType))
      {
        foreach (ControlBinding binding in ControlBindings)
        {
          binding.WriteRowLimitXml(xmlwriter, contentType);
        }
        m_modelChanges.WriteChanges(xmlwriter);
      }
      xmlwriter.WriteEndElement();
    }

    /// <summary>
    /// Writes the metadata of the container, as read from the server, for a later ReadXml.
    /// </summary>
    public void WriteMetadataXml(XmlWriter xmlwriter)
    {
      if (xmlwriter == null) throw new ArgumentNullException("xmlwriter");
      WriteXml(xmlwriter, XmlConstants.XmlContentTypeMetadata, false);
    }

    internal override bool WriteStartElement(XmlWriter xmlwriter, string contentType, bool isRequest)
    {
      base.WriteStartElement(xmlwriter, contentType, isRequest);
      xmlwriter.WriteAttributeString(XmlConstants.XmlAttributeContentType, contentType);
      if (!isRequest && IsMetadataContentType(contentType))
      {
        xmlwriter.WriteAttributeString(XmlConstants.XmlAttributeVersion, DataManagerResources.BindingContainerXmlVersion);
      }
      return true;
    }

    /// <summary>
    /// Reads a BindingContainer element (metadata or data); the reader may also be at its start.
    /// </summary>
    public void ReadXml(XmlReader xmlreader)
    {
      if (xmlreader == null) throw new ArgumentNullException("xmlreader");
      if (xmlreader.ReadState == ReadState.Initial)
      {
        xmlreader.MoveToContent();
      }
      if (xmlreader.NodeType != XmlNodeType.Element
          || !xmlreader.LocalName.Equals(ElementName, StringComparison.OrdinalIgnoreCase))
      {
        throw new DataManagerErrors.BcStartElemNotFoundException();
      }
      string contentType = XmlUtils.GetRequiredAttribute(xmlreader, XmlConstants.XmlAttributeContentType);
      ReadXml(xmlreader, contentType);
    }

    protected override void ReadStartElement(XmlReader xmlreader, string contentType)
    {
      string id = VerifyIdAttribute(xmlreader);
      if (!id.Equals(Id))
      {
        throw new DataManagerErrors.AttrUnexpectedValueInMdException(XmlConstants.XmlAttributeId, id);
      }
      string version = xmlreader.GetAttribute(XmlConstants.XmlAttributeVersion);
      if (version != null && !version.Equals(DataManagerResources.BindingContainerXmlVersion))
      {
        throw new DataManagerErrors.VersionMismatchException(ElementName, version, DataManagerResources.BindingContainerXmlVersion);
      }
      base.ReadStartElement(xmlreader, contentType);
    }

    protected override void ReadChildElement(XmlReader xmlreader, string contentType)
    {
      string name = xmlreader.LocalName;
      if (name.Equals(XmlConstants.XmlElementParameter, StringComparison.OrdinalIgnoreCase))
      {
        string id = VerifyIdAttribute(xmlreader);
        DCParameter parameter;
        if (!m_parameters.TryGetValue(id, out parameter))
        {
          parameter = new DCParameter(this, id);
          m_parameters.Add(id, parameter);
        }
        parameter.ReadXml(xmlreader, contentType);
      }
      else if (name.Equals(XmlConstants.XmlElementJavaThrowable, StringComparison.OrdinalIgnoreCase)
            || name.Equals(XmlConstants.XmlElementJavaJboException, StringComparison.OrdinalIgnoreCase))
      {
        AddException(JavaThrowable.ReadThrowable(xmlreader));
      }
      else
      {
        base.ReadChildElement(xmlreader, contentType);
      }
    }

    internal override void DoneReadXml(XmlReader xmlreader, string contentType)
    {
      base.DoneReadXml(xmlreader, contentType);
      if (IsMetadataContentType(contentType))
      {
        HasMetadata = true;
      }
      else
      {
        IsPopulated = true;
      }
    }

    #endregion XML

    private void RaiseEvent(EventHandler handler)
    {
      if (handler != null)
      {
        handler(this, EventArgs.Empty);
      }
    }
  }
}
