/*
 * Routes every client call to the sync servlet through one context that owns the shared request
 * object, the session cookies and a registry of named binding containers. Each entry point
 * (resource bundle, URL encoding, model sync, multi-sync, list data) first runs
 * PreSyncServletTamperCheck, which may log in, then sends its request. A session-changed error
 * clears session data and revalidates, a session-required error triggers AttemptLogin, and either
 * way the request is resent once. Session status probes supply cookies and raise
 * SessionEstablished, a non-reentrant flag serializes servlet calls, and savepoint IDs on each
 * container track whether a server-side savepoint is deferred, created or lost.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using oracle.adf.client.windows.common.internet;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.datamanager.servletrequest;
using oracle.adf.client.windows.datamanager.res;

namespace oracle.adf.client.windows.datamanager
{
  /// <summary>
  /// Facilitates communication between client and ADF server.
  /// </summary>
  public class ADFBindingContext : ISessionHandler, IDisposable
  {
    /// <summary>
    /// Every request object is built from this one, which carries the servlet URL, client ID and
    /// current cookies; Dispose releases it.
    /// </summary>
    SyncRequest m_request = null;
    ILoginHandler m_loginHandler;
    /// <summary>
    /// Keyed by container name; Terminate sets it to null, after which
    /// InvalidateAllBindingContainers does nothing.
    /// </summary>
    Dictionary<string, BindingContainer> m_bindingContainers = new Dictionary<string, BindingContainer>();
    /// <summary>
    /// May be null, in which case IsTamperCheckNeeded is always false and no compatibility check is
    /// ever sent.
    /// </summary>
    ITamperCheckHandler m_tamperCheckHandler;
    /// <summary>
    /// Set while a servlet call is in flight; both send methods throw
    /// CtxRemoteServletCallInProgressException if they find it already set, so nested calls fail
    /// fast instead of interleaving.
    /// </summary>
    bool m_callingSyncServlet = false;
    bool m_disposed = false;
    /// <summary>
    /// Backing field for Cookies; null means no session is believed to exist, which every caller
    /// reads as maybeHadSession being false.
    /// </summary>
    private CookieCollection m_cookies;

    /// <summary>
    /// Passed to ServerInformation when SessionEstablished is raised.
    /// </summary>
    string ServletUri { get; set; }

    #region Initial ADFBindingContext Creation

    /// <summary>
    /// Creates a binding context that talks to the given sync servlet.
    /// </summary>
    /// <param name="syncServletUrl">URL of ADFSyncServlet.</param>
    /// <param name="loginHandler">Callback for login.</param>
    /// <param name="tamperCheckHandler">Callback for compatibility/tamper check.</param>
    /// <param name="clientID">Unique name identifying this instance of the client.</param>
    public ADFBindingContext(string syncServletUrl, ILoginHandler loginHandler, ITamperCheckHandler tamperCheckHandler, string clientID)
    {
      m_request = new SyncRequest(syncServletUrl, clientID);
      m_loginHandler = loginHandler;
      m_tamperCheckHandler = tamperCheckHandler;
      ServletUri = syncServletUrl;
    }

    #endregion Initial ADFBindingContext Creation

    #region IDisposable Implementation and Finalizer

    /// <summary>
    /// Class finalizer.
    /// </summary>
    ~ADFBindingContext()
    {
      // Passes false so the finalizer never touches the managed request object, which may already
      // have been finalized.
      Dispose(false);
    }

    /// <summary>
    /// Dispose this class.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    #endregion IDisposable Implementation and Finalizer

    /// <summary>
    /// Create a new binding container with the given name.
    /// </summary>
    /// <param name="bcName">Binding container name.</param>
    /// <returns>New binding container.</returns>
    public BindingContainer GetBindingContainer(string bcName)
    {
      if (bcName == null)
        throw new ArgumentNullException("bcName");

      BindingContainer bindingContainer = null;

      // Asking twice for the same name returns the same instance, so a container is created and
      // registered only once per name.
      if( m_bindingContainers.ContainsKey(bcName) )
      {
        // Use the binding container we already built
        bindingContainer = m_bindingContainers[ bcName ];
      }
      else
      {
        // Build a new one and register it
        bindingContainer = new BindingContainer( this, bcName );
        m_bindingContainers.Add( bcName, bindingContainer );
      }

      return bindingContainer;
    }

    /// <summary>
    /// Gets a resource bundle with the given name by invoking the SyncServlet.
    /// NOTE:  This is only used for Excel.
    /// </summary>
    /// <param name="resourceBundleClass"></param>
    /// <returns>Dictionary object containing resource key,value pairs.</returns>
    public Dictionary<string, string> GetResourceBundle(string resourceBundleClass)
    {
      Dictionary<string, string> resourceBundle = null;
      // Runs before the request is built; true means a login has just happened, so a later
      // session-required error is not retried with another login.
      bool completedCompatibilityCheck = PreSyncServletTamperCheck();
      GetResourceBundleRequest getResourceBundleRequest = new GetResourceBundleRequest(m_request, resourceBundleClass);
      // Snapshot taken before sending; with no cookies the try block jumps straight to the login
      // path without a network call.
      bool maybeHadSession = Cookies != null;
      try
      {
        if (!maybeHadSession)
          throw new DataManagerErrors.UserSessionRequiredException();
        resourceBundle = SendSyncServletRequest(getResourceBundleRequest) as Dictionary<string, string>;
        return resourceBundle;
      }
      catch (DataManagerErrors.UserSessionHasChangedException)
      {
        // Clears cookies and unpopulates containers, then revalidates to pick up new cookies; the
        // request is resent exactly once and a second failure propagates.
        HandleSessionChange();
        resourceBundle = SendSyncServletRequest(getResourceBundleRequest) as Dictionary<string, string>;
        return resourceBundle;
      }
      catch (DataManagerErrors.UserSessionRequiredException)
      {
        // Rethrowing here stops a second login in a row when the pre-check has already logged in
        // and the server still demands a session.
        if (completedCompatibilityCheck)
          throw; // just did compatibility check and thats when we learned we need new session
        AttemptLogin(maybeHadSession);
        resourceBundle = SendSyncServletRequest(getResourceBundleRequest) as Dictionary<string, string>;
        return resourceBundle;
      }
    }

    /// <summary>
    /// Accesses the central mechanism for having all HTTP URLs send to the ADF server encoded (UrlInterceptor)
    /// </summary>
    /// <param name="unencodedURL">The URL to be encoding.</param>
    /// <returns>Encoded URL.</returns>
    internal string GetEncodedURL(string unencodedURL, string bindingContainerId)
    {
      // Follows the same pre-check, send, recover and resend-once pattern as GetResourceBundle; a
      // reply that is not a string comes back as null.
      string encodedURL = null;
      bool completedCompatibilityCheck = PreSyncServletTamperCheck();
      EncodeURLRequest encodeURLRequest = new EncodeURLRequest(m_request, unencodedURL, bindingContainerId);
      bool maybeHadSession = Cookies != null;

      try
      {
        if (!maybeHadSession)
          throw new DataManagerErrors.UserSessionRequiredException();
        encodedURL = SendSyncServletRequest(encodeURLRequest) as string;
        return encodedURL;
      }
      catch (DataManagerErrors.UserSessionHasChangedException)
      {
        HandleSessionChange();
        encodedURL = SendSyncServletRequest(encodeURLRequest) as string;
        return encodedURL;
      }
      catch (DataManagerErrors.UserSessionRequiredException)
      {
        if (completedCompatibilityCheck)
          throw; // just did compatibility check and thats when we learned we need new session
        AttemptLogin(maybeHadSession);
        encodedURL = SendSyncServletRequest(encodeURLRequest) as string;
        return encodedURL;
      }
    }

    /// <summary>
    /// Checks client compatibility and tampering.
    /// </summary>
    void CheckForTampering()
    {
      // The handler's status is updated from the reply, so once it leaves Unknown,
      // IsTamperCheckNeeded turns false and later calls skip the check.
      TamperCheckRequest tamperCheckRequest = new TamperCheckRequest(m_request, m_tamperCheckHandler.ClientType, m_tamperCheckHandler.ClientId, m_tamperCheckHandler.HashCode);
      string tamperCheckResult = SendSyncServletRequest(tamperCheckRequest) as string;
      m_tamperCheckHandler.TamperCheckStatus = TamperCheckRequest.GetStatusFromServletResponse(tamperCheckResult);
    }

    bool IsTamperCheckNeeded
    {
      get
      {
        // The check is needed only while the handler exists and its status is still Unknown.
        bool tamperCheckNeeded = m_tamperCheckHandler != null &&
          m_tamperCheckHandler.TamperCheckStatus == TamperCheckStatus.Unknown;

        return tamperCheckNeeded;
      }
    }

    /// <summary>
    /// Terminates ADFBindingContext.
    /// </summary>
    public void Terminate()
    {
      // The null check makes repeated calls no-ops, because the registry is dropped after every
      // container has been terminated.
      if (m_bindingContainers != null)
      {
        // Terminate all binding containers in the ADFBindingContext and set to null
        foreach (BindingContainer bindingContainer in m_bindingContainers.Values)
          bindingContainer.Terminate();
        m_bindingContainers = null;
      }
    }

    #region ISessionHandler Members

    /// <summary>
    /// Stores (or clears) the current cookies to use in request made to the servlet.
    /// </summary>
    public CookieCollection Cookies
    {
      get { return m_cookies; }
      // A null value first unpopulates every container through TerminateSession and only then
      // clears the field; non-null values are stored with no side effect.
      set
      {
        // NOTE:  We want to force this into a Terminate state when cookies is set to null.
        // This matches the concept of what is reported to the user as a 'session expired'
        // that the user needs to log back in over.
        if( value == null)
        {
          TerminateSession();
        }
        m_cookies = value;
      }
    }

    /// <summary>
    /// Invalidates the current session on the server and clears session data on the client.
    /// </summary>
    public void InvalidateSession()
    {
      try
      {
        SendSessionStatusAction("invalidate");
      }
      finally
      {
        // Runs in finally so client-side session data and cookies are cleared even when the
        // invalidate request itself throws.
        ZapSessionBasedData();
        InternetUtils.ClearSessionCookies(); // with SSO, cannot rely on server invalidation
      }
    }

    private bool IsSessionValid()
    {
      return IsSessionAuthenticated();
    }

    public bool IsSessionAuthenticated()
    {
      // Returns true on an authenticated status (cookies rebuilt, event raised); on changed it
      // clears session data and asks exactly once more; any other status clears session data and
      // returns false.
      SessionStatusRequest.SessionStatus sessionStatus = null;

      try
      {
        sessionStatus = SendSessionStatusAction("validate");
      }
      catch (Exception ex)
      {
        // This may throw a more specific incompatible-server error; if it returns normally, the
        // original exception is rethrown.
        ProcessSessionValidationException(ex);
        throw;
      }

      // A missing or empty status counts as invalid and clears cookies, rather than being passed
      // to ProcessSessionStatus.
      if (sessionStatus == null || String.IsNullOrEmpty(sessionStatus.Status))
      {
        Logger.CommonLogger.LogVerbose("got null session or null/empty session status - treat as invalid.");
        ZapSessionBasedData();
        return false;
      }

      if (ProcessSessionStatus(sessionStatus))
      {
        Logger.CommonLogger.LogVerbose("found valid session.");
        HaveGottenSessionStatus = true;
        return true;
      }

      // The second validate runs after cookies were cleared, so its answer decides validity
      // without another retry.
      if (sessionStatus.Status.Equals("changed"))
      {
        // Retry once -- can be used to force invalidation
        Logger.CommonLogger.LogVerbose("found session has changed.");
        ZapSessionBasedData();
        sessionStatus = SendSessionStatusAction("validate");
        bool isValid = sessionStatus != null && ProcessSessionStatus(sessionStatus);
        Logger.CommonLogger.LogVerbose("retried, got value for valid: {0}", isValid);
        HaveGottenSessionStatus = true;
        return isValid;
      }

      // 'duplicate' means that the jsession id cookie got overridden 
      // with one from another ADFDI session -- register as invalid for now
      ZapSessionBasedData();
      Logger.CommonLogger.LogVerbose("session is invalid.");
      return false;
    }

    /// <summary>
    /// Terminates a user session, but keeps the binding container objects in place
    /// so that the session can be re-instated.
    /// </summary>
    public void TerminateSession()
    {
      // Unpopulates the containers but leaves them registered so they can be repopulated once a
      // new session exists.
      InvalidateAllBindingContainers();
    }

    /// <summary>
    /// Raised from RaiseValidSessionEstablished each time a status reply reports authenticated.
    /// </summary>
    public event EventHandler<SessionEstablishedEventArgs> SessionEstablished;

    #endregion ISessionHandler Members

    /// <summary>
    /// Two paths: if the pre-check already logged in, the first attempt is skipped and only the
    /// second block runs; otherwise the first attempt runs, and a session error recovers the
    /// session and falls through to the second block.
    /// </summary>
    internal void SyncModel( BindingContainer bc, string contentType )
    {
      bool completedCompatibilityCheck = PreSyncServletTamperCheck();
      SyncModelRequest syncModelRequest = new SyncModelRequest(m_request, bc, contentType);

      if( !completedCompatibilityCheck )
      {
        bool maybeHadSession = Cookies != null;
        try
        {
          if (!maybeHadSession)
            throw new DataManagerErrors.UserSessionRequiredException();
          // Metadata syncs never create a savepoint; every other content type may create a
          // deferred one first.
          if (!contentType.Equals("metadata"))
            CreateSavepointIfNeeded(bc);
          SendSyncServletRequest(syncModelRequest);
        }
        catch (DataManagerErrors.UserSessionHasChangedException)
        {
          HandleSessionChange();
          completedCompatibilityCheck = true;
        }
        catch (DataManagerErrors.UserSessionRequiredException)
        {
          AttemptLogin(maybeHadSession);
          completedCompatibilityCheck = true;
        }
      }

      if( completedCompatibilityCheck )
      {
        // A new session cannot hold the old savepoint, so any real savepoint ID is marked failed
        // before resending.
        SetCreateSavepointFailureOnNewSession(bc);
        // BC contents should be the same as when we checked session validity so if this is
        // a syncModel with contents we must re-populate in this case 
        if (contentType.Equals("changedData"))
        {
          // Containers were unpopulated when the session reset, so a changedData sync repopulates
          // instead and returns without sending syncModelRequest.
          bc.Repopulate();
          return;
        }
        if (!contentType.Equals("metadata"))
          CreateSavepointIfNeeded(bc);
        SendSyncServletRequest(syncModelRequest);
      }
    }

    /// <summary>
    /// Same recovery pattern as SyncModel, except that after a new session the container is always
    /// repopulated before the request is resent.
    /// </summary>
    internal void MultiSyncModel(BindingContainer bc, bool abortOnFail)
    {
      bool completedCompatibilityCheck = PreSyncServletTamperCheck();
      MultiSyncModelRequest requestMessage = new MultiSyncModelRequest(m_request, bc, abortOnFail);

      if (!completedCompatibilityCheck)
      {
        bool maybeHadSession = Cookies != null;
        try
        {
          if (!maybeHadSession)
            throw new DataManagerErrors.UserSessionRequiredException();
          CreateSavepointIfNeeded(bc);
          SendSyncServletRequest(requestMessage);
        }
        catch (DataManagerErrors.UserSessionHasChangedException)
        {
          HandleSessionChange();
          completedCompatibilityCheck = true;
        }
        catch (DataManagerErrors.UserSessionRequiredException)
        {
          AttemptLogin(maybeHadSession);
          completedCompatibilityCheck = true;
        }
      }

      if (completedCompatibilityCheck)
      {
        SetCreateSavepointFailureOnNewSession(bc);
        bc.Repopulate();
        SendSyncServletRequest(requestMessage);
      }
    }

    // create the server-side savepoint in this client-server all-or-nothing transaction
    internal void CreateSavepointIfNeeded(BindingContainer bc)
    {
      // No ID means no savepoint is wanted; only the deferred marker triggers creation, replacing
      // it with the server's ID, or with CREATESP_FAILED if any other error occurs.
      if (String.IsNullOrEmpty(bc.SavepointID))
        return;
      if ("CREATESP_DEFERRED".Equals(bc.SavepointID))
      {
        DCFrameRequest requestMessage = new DCFrameRequest(m_request, DCFrameRequest.DCFrameAction.createSavepoint, bc.Id);
        try
        {
          Logger.CommonLogger.LogVerbose("ADFBindingContext.CreateSavepointIfNeeded: creating server-side savepoint");
          SendSyncServletRequest(requestMessage);
          bc.SavepointID = requestMessage.SavepointID;
          Logger.CommonLogger.LogVerbose("ADFBindingContext.CreateSavepointIfNeeded: server-side savepoint created " + bc.SavepointID);
        }
        catch (DataManagerErrors.UserSessionRequiredException)
        {
          Logger.CommonLogger.LogVerbose("ADFBindingContext.CreateSavepointIfNeeded: user-session required - will retry after new session established");
          // The ID is left as the deferred marker, so the caller's retry after a new session
          // attempts creation again.
          throw; // invoking framework will retry after creating new session
        }
        catch (Exception e)
        {
          Logger.CommonLogger.LogVerbose(e, "ADFBindingContext.CreateSavepointIfNeeded: server-side savepoint creation failed");
          // Marked failed before rethrowing, so SetCreateSavepointFailureOnNewSession and later
          // calls leave this ID alone.
          bc.SavepointID = "CREATESP_FAILED";
          throw;
        }
      }
    }

    // restore the server-side active savepoint in this client-server all-or-nothing transaction
    internal void RestoreSavepoint(BindingContainer bc)
    {
      // Sends the container's current savepoint ID unchanged; the deferred or failed markers are
      // not filtered out here.
      DCFrameRequest requestMessage = new DCFrameRequest(m_request, DCFrameRequest.DCFrameAction.restoreSavepoint, bc.Id);
      requestMessage.SavepointID = bc.SavepointID;
      try
      {
        Logger.CommonLogger.LogVerbose("ADFBindingContext.RestoreSavepoint: restoring server-side savepoint " + bc.SavepointID);
        SendSyncServletRequest(requestMessage);
        Logger.CommonLogger.LogVerbose("ADFBindingContext.RestoreSavepoint: server-side savepoint restored");
      }
      catch (Exception e)
      {
        Logger.CommonLogger.LogVerbose(e, "ADFBindingContext.RestoreSavepoint: failed to restore server-side savepoint");
        // no fallback: caller is responsible for prevailing on user to restart transaction
        // if failure on client (stale VOs) overlays as failure on server
        throw;
      }
    }

    // sync changedData-metadata must be added after restoreSavepoint so that DCUpdateBatchValues() is called
    // when form is (already populated and) synced
    internal void SyncModelAfterRestoreSavepoint(BindingContainer bc)
    {
      // this call synthesizes what a SyncWindow should do, specifically the GET phase
      // before the type-less operations (e.g. update) have their oppoturnity to 
      // do one of the POST verbs for a given type:  contentType=data or contentType=changedData
      string contentType = bc.IsPopulated ? "changedData" : "data";
      // A populated container gets changedData and an unpopulated one gets data; this call has no
      // session recovery or tamper check around it.
      SyncModelRequest syncModelRequest = new SyncModelRequest(m_request, bc, contentType);
      this.SendSyncServletRequest(syncModelRequest);
    }

    /// <summary>
    /// Calls are removed unless DEBUG is defined, and only the name is written, never the value
    /// passed in.
    /// </summary>
    [Conditional("DEBUG")]
    internal static void LogDebugCookie( string format, string name, string value )
    {
      string cookieValue = String.Empty;
      Logger.CommonLogger.LogVerbose( format, name, cookieValue );
    }

    /// <summary>
    /// Same recovery pattern as MultiSyncModel, using the container that owns the list data.
    /// </summary>
    internal void GetBCListData(BindingContainerListData bcListData)
    {
      bool completedCompatibilityCheck = PreSyncServletTamperCheck();
      GetBCListDataRequest requestMessage = new GetBCListDataRequest(m_request, bcListData);
      BindingContainer bc = bcListData.BindingContainer;

      if (!completedCompatibilityCheck)
      {
        bool maybeHadSession = Cookies != null;
        try
        {
          if (!maybeHadSession)
            throw new DataManagerErrors.UserSessionRequiredException();
          CreateSavepointIfNeeded(bc);
          SendSyncServletRequest(requestMessage);
        }
        catch (DataManagerErrors.UserSessionHasChangedException)
        {
          HandleSessionChange();
          completedCompatibilityCheck = true;
        }
        catch (DataManagerErrors.UserSessionRequiredException)
        {
          AttemptLogin(maybeHadSession);
          completedCompatibilityCheck = true;
        }
      }

      if (completedCompatibilityCheck)
      {
        SetCreateSavepointFailureOnNewSession(bc);
        bc.Repopulate();
        SendSyncServletRequest(requestMessage);
      }
    }

    #region Implementation

    /// <summary>
    /// With no prior cookies a login starts with no network check; with prior cookies the
    /// containers are first unpopulated, then validity is checked, and login runs only if that
    /// check fails.
    /// </summary>
    void AttemptLogin(bool maybeHadSession)
    {
      if (maybeHadSession)
      {
        // Say the session is expired, which will invalidate the session
        TerminateSession();
      }

      // Do we think the session is already valid?
      bool needLogin = !maybeHadSession || !CheckSessionValidity();
      if (needLogin)
      {
        // Start login process
        m_request.Cookies = null;
        // The request carries no cookies while the login handler runs.
        m_loginHandler.Login();
      }
      // Copies whatever Cookies holds after login into the request so the resend uses it.
      m_request.Cookies = Cookies;
    }

    bool CheckSessionValidity()
    {
      // Check session status to see if it really is valid, trying twice
      // because we need to be able to force invalidation at times
      return IsSessionValid() && IsSessionValid();
    }

    /// <summary>
    /// Clears the in-flight flag in finally whether the call succeeds or throws, so one failed call
    /// never blocks later ones.
    /// </summary>
    object SendSyncServletRequest(SyncServletRequest request)
    {
      if (m_callingSyncServlet)
        throw new DataManagerErrors.CtxRemoteServletCallInProgressException();

      try
      {
        // Coarse-grained locking to serialize sync servlet requests from any thread
        m_callingSyncServlet = true;

        // Make sure cookies are included.
        m_request.Cookies = Cookies;

        // Make sure we have permission to attempt connecting.
        // We may not have logged into anything yet
        if (!m_loginHandler.ConfirmCanAttemptConnection())
          throw new DataManagerErrors.ConnectionCanceledException();

        try
        {
          // Session cookies are attached to the shared request just before this call, so the
          // latest Cookies value is always used.
          return request.CallSyncServlet();
        }
        catch (WebException wex)
        {
          // An HTTP 401 is recognized either from the typed response status or from a protocol
          // error whose message contains 401, and becomes UserSessionRequiredException so callers
          // take the login path; other web errors pass through.
          if ((wex.Response is HttpWebResponse && ((HttpWebResponse)wex.Response).StatusCode == HttpStatusCode.Unauthorized) ||
            (wex.Status == WebExceptionStatus.ProtocolError && wex.Message.IndexOf("401") > -1))
            throw new DataManagerErrors.UserSessionRequiredException(wex);
          else
            throw;
        }
      }
      finally
      {
        m_callingSyncServlet = false;
      }
    }

    /// <summary>
    /// Saves and clears the in-flight flag so a status probe can run inside an outer sync call,
    /// restoring it in finally; an unauthenticated reply is turned into a synthetic invalid status.
    /// </summary>
    SessionStatusRequest.SessionStatus SendSessionStatusAction(string action)
    {
      bool oldCallingSyncServlet = m_callingSyncServlet;
      m_callingSyncServlet = false;// necessary because we may be doing this during a larger data sync

      SessionStatusRequest.SessionStatus sessionStatus = null;

      try
      {
        SessionStatusRequest sessionStatusRequest = new SessionStatusRequest(m_request, action);

        sessionStatus = SendSyncServletRequestDirect(sessionStatusRequest) as SessionStatusRequest.SessionStatus;
      }
      catch (DataManagerErrors.UserSessionRequiredException)
      {
        // Indicates that the current session is unauthenticated
        sessionStatus = new SessionStatusRequest.SessionStatus("invalid");
        Logger.CommonLogger.LogVerbose("SessionStatus got UserSessionRequired");
      }
      finally
      {
        m_callingSyncServlet = oldCallingSyncServlet;
      }

      if (sessionStatus != null)
        LogSessionStatus(sessionStatus);

      return sessionStatus;
    }

    /// <summary>
    /// Logs only counts of cookies and server information items, never their contents.
    /// </summary>
    void LogSessionStatus(SessionStatusRequest.SessionStatus status)
    {
      if (status.Cookies != null)
        Logger.CommonLogger.LogVerbose("got: {0} cookies in response", status.Cookies.Count);
      else
        Logger.CommonLogger.LogVerbose("did not get any cookies in response");

      if (status.ServerInfo != null)
        Logger.CommonLogger.LogVerbose("SessionStatus got: {0} server information items", status.ServerInfo.Count);
      else
        Logger.CommonLogger.LogVerbose("SessionStatus did not get any server information items");
    }

    /// <summary>
    /// Unlike SendSyncServletRequest, this sends with cookies cleared and CallSyncServlet(false),
    /// and does not map a 401 itself.
    /// </summary>
    object SendSyncServletRequestDirect(SyncServletRequest request)
    {
      if (m_callingSyncServlet)
        throw new DataManagerErrors.CtxRemoteServletCallInProgressException();

      if (!m_loginHandler.ConfirmCanAttemptConnection())
        throw new DataManagerErrors.ConnectionCanceledException();

      try
      {
        // Passing NULL for the HttpWebRequest packet indicates that we must reset
        // the connection (i.e. need this session established) because we may be trying
        // to use an expired (171) cookie and this allows us to recover from this.
        m_callingSyncServlet = true;
        // The request's cookies are cleared for this call; SendSyncServletRequest sets them again
        // from Cookies before its next call.
        m_request.Cookies = null;
        return request.CallSyncServlet(false);
      }
      finally
      {
        m_callingSyncServlet = false;
      }
    }

    void Dispose(bool disposing)
    {
      // Guarded so a second Dispose, or the finalizer after Dispose, does nothing.
      if (m_disposed)
        return;

      if (disposing)
      {
        if (m_request != null)
        {
          m_request.Dispose();
          m_request = null;
        }
      }

      m_disposed = true;
    }

    /// <summary>
    /// Each name/value pair becomes a cookie scoped to the servlet URI's path and host; an empty or
    /// null list still stores an empty, non-null collection, so Cookies reads as a possible session
    /// afterwards.
    /// </summary>
    void CreateCookies( List<KeyValuePair<string, string>> nvPairs )
    {
      CookieCollection cookies = new CookieCollection();

      if( nvPairs == null || nvPairs.Count == 0)
      {
        Logger.CommonLogger.LogVerbose("unexpectedly found 0 cookies");
        // Storing an empty collection rather than null avoids the null setter, which would
        // unpopulate every container.
        Cookies = cookies;
        return;
      }

      // Create new cookies: name, value, path, domain
      Uri servletPath = m_request.ServletUri;
      string path = servletPath.AbsolutePath;
      string domain = servletPath.Host;
      foreach (KeyValuePair<string, string> kvp in nvPairs)
      {
        Cookie cookie = new Cookie( kvp.Key, kvp.Value, path, domain );
        Logger.CommonLogger.LogVerbose("captured cookie: {0}", kvp.Key);
        cookies.Add( cookie );
      }
      Cookies = cookies;
    }

    /// <summary>
    /// Returns true only when the login path ran; the session-changed path returns false even
    /// though it may have repeated the check.
    /// </summary>
    bool PreSyncServletTamperCheck()
    {
      // NOTE: this method will either establish session or check client version compatibility
      //       and thereby establish session; therefore, should not attempt login before this:
      //       session and client version registration are idempotent though so not a hardened error.
      if (!IsTamperCheckNeeded)
        return false;

      bool completedCompatibilityCheck = false;
      bool maybeHadSession = Cookies != null;
      try
      {
        if (!maybeHadSession)
          throw new DataManagerErrors.UserSessionRequiredException();
        // Check client compatibility
        CheckForTampering();
      }
      catch (DataManagerErrors.UserSessionHasChangedException)
      {
        HandleSessionChange();
        // Revalidation may itself have cleared the need for a check, so the handler status is read
        // again before resending.
        if (IsTamperCheckNeeded)
          CheckForTampering();
      }
      catch (DataManagerErrors.UserSessionRequiredException)
      {
        AttemptLogin(maybeHadSession);
        completedCompatibilityCheck = true;
        if (IsTamperCheckNeeded)
          CheckForTampering();
      }
      return completedCompatibilityCheck;
    }

    /// <summary>
    /// Only a real savepoint ID is replaced; empty, deferred and already-failed IDs are left alone,
    /// so a deferred savepoint is still created in the new session.
    /// </summary>
    void SetCreateSavepointFailureOnNewSession(BindingContainer bc)
    {
      if (String.IsNullOrEmpty(bc.SavepointID))
        return;
      if ("CREATESP_DEFERRED".Equals(bc.SavepointID))
        return;
      if ("CREATESP_FAILED".Equals(bc.SavepointID))
        return;
      Logger.CommonLogger.LogVerbose("ADFBindingContext.SetCreateSavepointFailureOnNewSession: new user session; unable to restore " + bc.SavepointID);
      bc.SavepointID = "CREATESP_FAILED";
    }

    /// <summary>
    /// The validity result is discarded; the call matters for its side effects of rebuilding
    /// cookies and raising SessionEstablished.
    /// </summary>
    void HandleSessionChange()
    {
      Logger.CommonLogger.LogVerbose("HandleSessionChange called.");
      ZapSessionBasedData();

      // If the version value skewed compatibility check fails, thats okay:
      // this was a 'session establishment' thing so we can go ahead and check
      // session here to make sure we refresh the _valid_ variable.
      IsSessionValid();
    }

    void ZapSessionBasedData()
    {
      // Setting null through the property also unpopulates every container, and the following call
      // repeats that step.
      Cookies = null;
      InvalidateAllBindingContainers();
    }

    void InvalidateAllBindingContainers()
    {
      // If this is null we've already terminated so no reason to loop over
      if (m_bindingContainers == null)
        return;

      // The enumerator is reset before looping; only containers still marked populated are
      // changed.
      IDictionaryEnumerator enumerator = (IDictionaryEnumerator)m_bindingContainers.GetEnumerator();
      enumerator.Reset();
      while (enumerator.MoveNext())
      {
        BindingContainer bc = enumerator.Value as BindingContainer;
        if (bc.IsPopulated)
          bc.IsPopulated = false;
      }
    }

    /// <summary>
    /// Process a valid session and if there were cookies cache them and
    /// raise a SessionValid event.
    /// </summary>
    /// <param name="session"></param>
    /// <returns></returns>
    bool ProcessSessionStatus( SessionStatusRequest.SessionStatus session )
    {
      // Only an exact, case-sensitive authenticated status rebuilds cookies and raises the event;
      // anything else leaves state untouched.
      if (session.Status.Equals("authenticated"))
      {
        CreateCookies( session.Cookies );
        RaiseValidSessionEstablished( session );
        return true;
      }
      else
      {
        return false;
      }
    }

    void RaiseValidSessionEstablished( SessionStatusRequest.SessionStatus session )
    {
      // Copying the delegate to a local first keeps a handler removed between the null check and
      // the call from causing a null invocation.
      EventHandler<SessionEstablishedEventArgs> evtSessionEstablished = SessionEstablished;
      if( evtSessionEstablished != null )
      {
        Dictionary<string, object> nvPairs = session.ServerInfo;
        ServerInformation serverInfo = new ServerInformation( nvPairs, ServletUri );
        evtSessionEstablished( this, new SessionEstablishedEventArgs( serverInfo ) );
      }
    }

    /// <summary>
    /// A version mismatch becomes IncompatibleServerException. A web error before any status was
    /// ever received, with a 500 as the last response, triggers one legacy validate: if that fails,
    /// this returns and the caller rethrows the original error; if it succeeds, an
    /// incompatible-server error is thrown.
    /// </summary>
    void ProcessSessionValidationException(Exception ex)
    {
      Logger.CommonLogger.LogVerbose("handling exception during session validation, {0}: {1}",
        ex.GetType().Name, ex.Message);

      if (ex is DataManagerErrors.VersionMismatchException)
      {
        LogClientVersion();
        throw new DataManagerErrors.IncompatibleServerException(ex);
      }

      if (ex is WebException &&           // workaround bug 6520816
          !HaveGottenSessionStatus &&     // until client receives a session status response, allow one failure
          m_request.LastResponseStatus == HttpStatusCode.InternalServerError)
      {
        // special case for ADFDI 6.0 except the first request
        try
        {
          Logger.CommonLogger.LogVerbose("resending request using legacy schema");
          SessionStatusRequest sessionStatusRequest = new SessionStatusRequest(m_request, "validate");
          sessionStatusRequest.SendLegacyValidationRequest();
          HaveGottenSessionStatus = true;
        }
        catch (Exception fallbackEx)
        {
          Logger.CommonLogger.LogVerbose("ignoring exception during fallback request, {0}: {1}",
            fallbackEx.GetType().Name, fallbackEx.Message);
          return;
        }
        LogClientVersion();
        Exception versionEx = new DataManagerErrors.VersionMismatchException(ex,
          "DIServletRequest",
          "5",
          "6");
        throw new DataManagerErrors.IncompatibleServerException(versionEx);
      }
    }

    /// <summary>
    /// Writes the client version string at error level before an incompatible-server error is
    /// thrown.
    /// </summary>
    void LogClientVersion()
    {
      Logger.CommonLogger.LogError("11.1.1.7.0.6882");
    }

    /// <summary>
    /// Set after the first status reply or legacy reply; while false, one 500 response may trigger
    /// the legacy fallback.
    /// </summary>
    bool HaveGottenSessionStatus { get; set; }

    #endregion Implementation
  }
}
