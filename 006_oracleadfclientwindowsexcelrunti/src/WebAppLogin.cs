/*
 * Signs a user into a web application. Login asks for consent unless running headless, bypassed or
 * already granted, then sends a GET to the servlet that neither redirects nor authenticates, and
 * maps the HTTP status to an authentication mode. A 200 status opens an anonymous session through
 * the session handler. Redirect, 401 or 407 statuses instead show the login URI in a modal browser
 * form whose Navigated handler closes it once the handler reports an authenticated session. The
 * session handler must be set before Login or Logout. The servlet URI keys the
 * connection-attempted record and the permission, and both reset when that URI changes.
 */
#region Imports

using System;
using System.Net;
using System.Windows.Forms;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.internet;
using oracle.adf.client.windows.common.internet.http;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.res;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.common.webapp;
using oracle.adf.client.windows.common_internal;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.datamanager.res;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.excel.runtime.uicomponent;

#endregion

namespace oracle.adf.client.windows.excel.runtime
{
  /// <summary> Represents the web application login session.
  /// Asks the user for permission to connect, determines whether the web application requires authentication,
  /// and shows the login page in a browser form when it does.
  /// </summary>
  internal sealed class WebAppLogin : ILoginHandler, IDisposable
  {
    /// <summary>
    /// The root of the web application.
    /// </summary>
    private Uri m_webAppRootURI;

    /// <summary>
    /// The URI of the login page.
    /// </summary>
    private Uri m_loginURI;

    /// <summary>
    /// The URI of the servlet used to determine the authentication mode.
    /// </summary>
    private Uri m_servletURI;

    /// <summary>
    /// Webbrowser control to handle login.
    /// </summary>
    private BrowserForm m_browserForm;

    /// <summary>
    /// Size of the visible login form, applied in InitVisibleBrowserForm; set only in the
    /// constructor, so ReInitialize keeps it.
    /// </summary>
    private int m_browserWidth;
    private int m_browserHeight;

    /// <summary>
    /// Hold onto this client for the duration of the connection.
    /// </summary>
    private ISessionHandler m_sessionHandler;

    /// <summary>
    /// Set by Dispose(bool) so repeated Dispose calls and the finalizer release the form at most
    /// once.
    /// </summary>
    private Boolean m_disposed;
    /// <summary>
    /// True while the current form carries the Navigated handler; InitHiddenBrowserForm checks it
    /// so the handler is removed exactly once.
    /// </summary>
    private Boolean m_usingVisibleBrowserForm;

    /// <summary>
    /// Built lazily from m_servletURI by the WebAppKey property and cleared when the servlet URI
    /// changes, so the connection-attempted flag follows the current servlet.
    /// </summary>
    private WebAppKey m_webAppKey;

    /// <summary>
    /// Set in the constructor; when true ConfirmCanAttemptConnection never prompts.
    /// </summary>
    private Boolean m_bypassConfirmation;
    /// <summary>
    /// Remembers a Yes so later calls skip the prompt; a No is stored too, and the user is asked
    /// again next time. Cleared when the servlet URI changes.
    /// </summary>
    private Boolean m_hasConnectionPermission;

    #region Constructor

    /// <summary>
    /// </summary>
    /// <param name="webAppRoot">the root of the adf web application</param>
    /// <param name="loginPath">the external path to the adf login servlet</param>
    /// <param name="servletPath">the external path to the adf servlet</param>
    /// <param name="browserWidth">the width of the login dialog</param>
    /// <param name="browserHeight">the height of the login dialog</param>
    /// <param name="bypassConfirmation">whether we can bypass user permissions flow</param>
    internal WebAppLogin(String webAppRoot, String loginPath, String servletPath, Int32 browserWidth, Int32 browserHeight, Boolean bypassConfirmation)
    {
      IsBypassingConfirmation = bypassConfirmation;

      // A malformed root or path throws UriFormatException with Source naming the failing part,
      // and the browser size is then never stored.
      InitializeURIs(webAppRoot, loginPath, servletPath);
      m_browserWidth = browserWidth;
      m_browserHeight = browserHeight;
    }

    /// <summary>
    /// Finalizes the object when it was not disposed.
    /// </summary>
    ~WebAppLogin()
    {
      // Passes false, so the finalizer only marks the object disposed and never touches the
      // managed form.
      Dispose(false);
    }


    /// <inheritdoc />
    public ISessionHandler SessionHandler
    {
      set
      {
        m_sessionHandler = value;
      }
    }
    #endregion Constructor

    #region ILoginHandler


    /// <summary> Log into the web application. If the servlet does not require authentication, a non-authenticated
    /// session is established; otherwise the login page is shown in a dialog.
    /// </summary>
    public void Login()
    {
      // A No at the prompt aborts before any network request is sent.
      if (!ConfirmCanAttemptConnection())
        throw new DataManagerErrors.ConnectionCanceledException();
      
      // Any failure here, including an unexpected status, arrives as ConnectionFailedException and
      // propagates to the caller.
      var authenticationMode = GetAuthenticationMode();
      
      if (authenticationMode == AuthenticationMode.NonAuthenticated)
      {
        // This path creates a disabled, hidden form but never navigates or shows it.
        InitHiddenBrowserForm();
        EstablishUnauthenticatedSession();
        return;
      }
      
      // Always builds a fresh form and disposes the previous one, so each attempt starts with a
      // new browser and a single Navigated subscription.
      InitVisibleBrowserForm();
      m_browserForm.Text = RTWorkbookContext.OverrideResources.GetString("LOGIN_WINDOW_TITLE");
      NavigateToLoginPage();
      // Blocks until the dialog closes; the Navigated handler sets OK after a successful check or
      // a reported error.
      var dialogResult = ShowLoginDialog();
      
      // Only Cancel drops the session; an OK set after a reported error leaves it in place.
      if (dialogResult == DialogResult.Cancel)
        m_sessionHandler.InvalidateSession();
    }


    /// <summary>Terminate the session (which also logs out, if needed). </summary>
    public void Logout()
    {
      try
      {
        // Skips invalidation when no connection was ever attempted for this servlet, so closing an
        // unused workbook sends no request.
        if (WebAppSessionManager.GetConnectionAttempted(WebAppKey))
          m_sessionHandler.InvalidateSession();
      }
      // At workbook close time we want to 'fail fast' and only simply log network errors.
      catch (WebException ex)
      {
        Logger.CommonLogger.LogVerbose("ignoring WebException during Logout: {0}", ex.Message);
      }
      catch (DataManagerErrors.VersionMismatchException vex)
      {
        Logger.CommonLogger.LogVerbose("ignoring VersionMismatchException during Logout: {0}", vex.Message);
      }
      // We want to propagate the cancel exception, but only report others at logout time.
      catch (DataManagerErrors.ConnectionCanceledException)
      {
        // Rethrown unchanged so a cancel at logout reaches the caller instead of being shown as an
        // error.
        throw;
      }
      catch (Exception ex)
      {
        // Other failures are shown to the user, but the logout still completes without throwing.
        MsgUtils.ReportError(ex);
      }
    }

    /// <summary>
    ///   Confirm given servlet connection is allowed if this object has not done so yet.
    /// </summary>
    /// <returns>True if connections should be allowed for this object specifically, otherwise false.</returns>
    public Boolean ConfirmCanAttemptConnection()
    {
      // Headless mode, the constructor bypass or an earlier Yes each skip the prompt, and each
      // still records a connection attempt so Logout will invalidate the session.
      if (ClientInfo.Instance.Headless.Enabled || IsBypassingConfirmation || HasConnectionPermission)
      {
        WebAppSessionManager.SetConnectionAttempted(WebAppKey);
        return true;
      }
      var canConnect = ConfirmConnect();
      // Stored even when false; only true stops future prompts.
      HasConnectionPermission = canConnect;
      if (canConnect)
        WebAppSessionManager.SetConnectionAttempted(WebAppKey);
      return canConnect;
    }

    #endregion ILoginHandler

    #region Internal Methods


    /// <summary> Allow the URIs to be re-initialized for the connection. </summary>
    /// <param name="webAppRoot">the new root of the adf web application</param>
    /// <param name="loginPath">the new external path to the adf login servlet</param>
    /// <param name="servletPath">the new external path to the adf servlet</param>
    internal void ReInitialize(String webAppRoot, String loginPath, String servletPath)
    {
      // When the servlet resolves to the same absolute URI, the key and permission survive; only a
      // different servlet forces a new prompt.
      InitializeURIs(webAppRoot, loginPath, servletPath);
    }

    /// <summary>
    /// Whether the login dialog is currently visible.
    /// </summary>
    internal Boolean IsDialogVisible
    { get { return (m_browserForm != null) && m_browserForm.Visible; } }

    /// <summary>
    /// Hides the login dialog if it is visible.
    /// </summary>
    internal void HideDialog()
    {
      // Used to move the login form out of the way of an error message; RestoreDialog brings it
      // back.
      if (IsDialogVisible)
        m_browserForm.Visible = false;
      else
        Logger.CommonLogger.LogVerbose("ignoring request to hide dialog");
    }

    /// <summary>
    /// Shows the login dialog again if it was hidden.
    /// </summary>
    internal void RestoreDialog()
    {
      // Shows any existing form that is hidden; a null form only logs.
      if ((m_browserForm != null) && !m_browserForm.Visible)
        m_browserForm.Visible = true;
      else
        Logger.CommonLogger.LogVerbose("ignoring request to show dialog");
    }

    #endregion Internal Methods
    #region Private Methods

    private DialogResult ShowLoginDialog()
    {
      // Shown modally in the foreground; returns when the Navigated handler sets a result or the
      // dialog otherwise closes.
      var result = DialogHelper.TryToShowFormDialogInForeground(m_browserForm);
      // Disabled afterwards so the lingering form takes no input until the next attempt or
      // Dispose.
      m_browserForm.Enabled = false;
      return result;
    }

    private void EnsureBrowserForm()
    {
      // Creates a form only when none exists; InitVisibleBrowserForm nulls the field first to
      // force a new instance.
      if (m_browserForm == null)
        m_browserForm = new BrowserForm();
    }

    /// <summary>
    /// Creates a new browser form for showing the login page and disposes the previous one.
    /// </summary>
    private void InitVisibleBrowserForm()
    {
      // Kept so the old form is disposed in finally even if building the new one throws.
      var previousBrowserForm = m_browserForm;
      try
      {
        // Unhooks the handler from the old form before it is replaced; no form is created here
        // because the field is still set.
        if (m_usingVisibleBrowserForm)
          InitHiddenBrowserForm();
        m_browserForm = null;
        EnsureBrowserForm();
        // The only subscription; this form's navigations drive login detection.
        m_browserForm.WebBrowser.Navigated += HandleWebBrowserNavigated;
        m_usingVisibleBrowserForm = true;
        m_browserForm.SetSize(m_browserWidth, m_browserHeight);
      }
      finally
      {
        // Disposed after the swap, so the field never refers to a disposed form.
        if(previousBrowserForm != null)
          previousBrowserForm.Dispose();
      }
      
    }

    private void InitHiddenBrowserForm()
    {
      EnsureBrowserForm();
      // Unsubscribes only when subscribed, keeping the += and -= balanced.
      if (m_usingVisibleBrowserForm)
      {
        m_browserForm.WebBrowser.Navigated -= HandleWebBrowserNavigated;
        m_usingVisibleBrowserForm = false;
      }
      // Disabled and hidden so this form takes no input and never appears.
      m_browserForm.Enabled = false;
      m_browserForm.Visible = false;
    }

    private void HandleWebBrowserNavigated(object sender, WebBrowserNavigatedEventArgs e)
    {
      SafeEventHandler.Invoke(() => ProcessWebBrowserNavigated(sender as WebBrowser));
    }

    private void ProcessWebBrowserNavigated(WebBrowser webBrowser)
    {
      var currentUri = webBrowser.Url;
      // Ignores a null URL and any scheme other than http or https, such as about:blank during
      // loading, so no session check runs for those pages.
      if (currentUri == null || 
          (!currentUri.Scheme.Equals(Uri.UriSchemeHttp) && !currentUri.Scheme.Equals(Uri.UriSchemeHttps)))
        return;

      try
      {
        // Not authenticated yet, so the dialog stays open and the next navigation, such as a
        // posted login form, checks again.
        if (!(m_sessionHandler.IsSessionAuthenticated()))
          return;

        // Any exception during the check is reported, and the dialog still closes with OK.
        ProcessSuccessfulLogin();
      }
      catch(Exception ex)
      {
        var doRestoreDialog = false;
        // Only this error hides the login window while the message box shows; other errors appear
        // over it.
        if (ex is DataManagerErrors.IncompatibleServerException)
        {
          // hide the login window since the message box in report error displays over it
          doRestoreDialog = true;
          HideDialog();
        }
        MsgUtils.ReportError(ex);
        if (doRestoreDialog)
        {
          RestoreDialog();
        }
      }

      // Reached after success or a reported error, never after the unauthenticated early return.
      CleanupAfterLoginAttempt(webBrowser);
    }

    private void CleanupAfterLoginAttempt(WebBrowser webBrowser)
    {
      // Hides the browser and sets OK, which ends ShowLoginDialog; Login then keeps the session.
      webBrowser.Visible = false;
      m_browserForm.DialogResult = DialogResult.OK;
    }
    
    private void ProcessSuccessfulLogin()
    {
      Logger.CommonLogger.LogInfo(RTResources.LoginSuccessful, m_loginURI);
      // Only logins whose scheme is https, compared case-insensitively, are registered; http
      // logins are just logged.
      if (Uri.UriSchemeHttps.Equals(m_loginURI.Scheme, StringComparison.OrdinalIgnoreCase))
      {
        HttpsConnections.Instance.RegisterSuccess(m_loginURI);
      }
    }

    /// <summary> Release all unmanaged resources </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }


    private void Dispose(Boolean disposing)
    {
      if (m_disposed)
        return;

      // Only an explicit Dispose releases the form; the finalizer path skips it.
      if (disposing && m_browserForm != null)
      {
        m_browserForm.Dispose();
        m_browserForm = null;
      }
      
      m_disposed = true;
    }

    /// <summary> Navigates the browser window to the login page </summary>
    private void NavigateToLoginPage()
    {
      Logger.CommonLogger.LogVerbose("WebAppLogin.NavigateToLoginPage: url={0}", m_loginURI);
      // Validated before navigating, so an invalid login URI throws out of Login before the dialog
      // is shown.
      InternetUtils.ValidateUrl(m_loginURI);
      m_browserForm.WebBrowser.NavigateCompatibly(m_loginURI);
    }

    /// <summary>
    /// Asks the user whether a connection to the web application may be made.
    /// </summary>
    /// <returns>True only if the user is okay with allowing a Login Dialog window to be displayed.  False otherwise.</returns>
    private Boolean ConfirmConnect()
    {
      var loginAllow = RTWorkbookContext.OverrideResources.GetString("LOGIN_WINDOW_TITLE");
      var adfdiConnectMessage = RTWorkbookContext.OverrideResources.GetString("LOGIN_CONFIRM_CONNECT_2");
      // The login URI is left out when it equals the servlet URI, so it is not shown twice; a
      // login path identical to the servlet path gives an empty first argument.
      var loginPathMessage = m_loginURI.Equals(m_servletURI) ? String.Empty : m_loginURI.ToString();
      // The login text goes in as argument 0 and the servlet URI as argument 1 of the resource
      // string.
      adfdiConnectMessage = StringHelper.SafeFormat(adfdiConnectMessage, new object[] { loginPathMessage, m_servletURI.ToString() });
      var result = DialogHelper.TryToShowMessageInForeground(adfdiConnectMessage, 
        loginAllow, 
        MessageBoxButtons.YesNo,
        MessageBoxIcon.Question, 
        MessageBoxDefaultButton.Button1);
      
      // Checked first so the log call runs only when verbose logging is on.
      if (Logger.CommonLogger.IsVerbose)
        Logger.CommonLogger.LogVerbose("WebAppLogin.ConfirmConnect: prompt:{0} ans: {1}", adfdiConnectMessage, result);
      return result == DialogResult.Yes;
    }

    /// <summary>
    /// Creates the web application, login and servlet URIs.
    /// A changed servlet URI resets the web application key and the connection permission.
    /// </summary>
    private void InitializeURIs(String webAppRoot, String loginPath, String servletPath)
    {
      try
      {
        // Each try sets the UriFormatException's Source to the part that failed and rethrows it;
        // the root is parsed first, then the login, then the servlet.
        m_webAppRootURI = InternetUtils.CreateUri(webAppRoot, null);
      }
      catch (UriFormatException ufe)
      {
        ufe.Source = "WebAppRoot";
        throw;
      }

      try
      {
        m_loginURI = InternetUtils.CreateUri(webAppRoot, loginPath);
      }
      catch (UriFormatException ufe)
      {
        ufe.Source = "login URI";
        throw;
      }

      try
      {
        var newServletPath = InternetUtils.CreateUri(webAppRoot, servletPath);
        // Compared by AbsoluteUri, so only a different resolved servlet counts as a change; the
        // first call always sets it.
        if (m_servletURI == null || (!m_servletURI.AbsoluteUri.Equals(newServletPath.AbsoluteUri)))
        {
          m_servletURI = newServletPath;
          // Clearing the key makes the WebAppKey getter rebuild it from the new servlet URI, and
          // clearing the permission brings back the prompt.
          WebAppKey = null;
          m_hasConnectionPermission = false;
        }
      }
      catch (UriFormatException ufe)
      {
        ufe.Source = "RemoteServletPath";
        throw;
      }
    }

    private void EstablishUnauthenticatedSession()
    {
      try
      {
        // The anonymous session counts as established only when the handler reports it as
        // authenticated and holds its session cookies; otherwise the specific exception below is
        // thrown.
        if(m_sessionHandler.IsSessionAuthenticated())
        {
          if (m_sessionHandler.Cookies.Count == 0)
            throw new DataManagerErrors.UserSessionRequiredException();
          Logger.CommonLogger.LogVerbose("Established a non-authenticated session");
        }
        else
        {
          throw new CommonErrors.UnableToEstablishUnauthenticatedSessionException();
        }
      }
      catch(CommonErrors.UnableToEstablishUnauthenticatedSessionException)
      {
        // Rethrown as is so the catch-all below does not wrap it a second time.
        throw;
      }
      catch (Exception exception)
      {
        // Any other failure is wrapped, so callers see a single exception type.
        throw new CommonErrors.UnableToEstablishUnauthenticatedSessionException(exception);
      }
    }

    /// <summary>
    /// Determine whether the webapp's servlet calls for only
    /// authenticated login or if it is not authenticated.
    /// </summary>
    private AuthenticationMode GetAuthenticationMode()
    {
      try
      {
        Logger.CommonLogger.LogVerbose("Requesting URL: {0}", m_servletURI);
        // A 200 status means no login is needed, while redirects and 401 or 407 mean a login page
        // must be shown.
        var wrequest = SendPokeRequest(m_servletURI);
        Logger.CommonLogger.LogVerbose("Got status: {0} {1}", wrequest.ToString("D"), wrequest);
        switch (wrequest)
        {
          // For example, a 302 Found from a server that redirects to its sign-on page selects
          // Authenticated, and a 200 selects NonAuthenticated.
          case (HttpStatusCode.OK):
            Logger.CommonLogger.LogVerbose("Mode is non-authenticated");
            return AuthenticationMode.NonAuthenticated;
          case (HttpStatusCode.MovedPermanently):
          case (HttpStatusCode.Found):
          case (HttpStatusCode.SeeOther):
          case (HttpStatusCode.UseProxy):
          case (HttpStatusCode.TemporaryRedirect):
          case (HttpStatusCode.Unauthorized):
          case (HttpStatusCode.ProxyAuthenticationRequired):
            Logger.CommonLogger.LogVerbose("Mode is authenticated");
            return AuthenticationMode.Authenticated;
        }

        // Any other status, such as 404 or 500, is unexpected and is then wrapped by the catch
        // below.
        throw new CommonErrors.UnexpectedHttpStatusException(wrequest.ToString("D"), wrequest, m_servletURI);
      }
      catch (Exception ex)
      {
        // Wraps everything, including WinINet errors and the unexpected-status exception, as
        // ConnectionFailedException.
        throw new DataManagerErrors.ConnectionFailedException(ex);
      }
    }

    /// <summary>Send a light GET request to the given URI, bypassing the cache and
    /// without following redirects or authenticating, and return the HTTP status.
    /// Certificate errors are treated as an unauthorized status.
    /// </summary>
    private HttpStatusCode SendPokeRequest(Uri uri)
    {
      // These flags reload from the server without writing to the cache, follow no redirect and
      // send no credentials, so the servlet's own status comes back; a redirect shows up as 302
      // instead of being followed.
      var wininetFlag = WininetRequest.RequestFlag.INTERNET_FLAG_RELOAD | 
        WininetRequest.RequestFlag.INTERNET_FLAG_NO_CACHE_WRITE |
        WininetRequest.RequestFlag.INTERNET_FLAG_NO_AUTO_REDIRECT |
        WininetRequest.RequestFlag.INTERNET_FLAG_NO_AUTH |
        WininetRequest.RequestFlag.INTERNET_FLAG_PRAGMA_NOCACHE;

      HttpStatusCode statusCode;
      try
      {
        string result;

        // The response body is discarded; only the status is used.
        statusCode = WininetRequest.SendGetRequest(uri, wininetFlag, out result);
      }
      catch(Wininet.WininetException wex)
      {
        // Certificate problems become 401, so the login page opens in the browser instead of the
        // connection failing.
        if (TreatAsAuthenticationError(wex))
          statusCode = HttpStatusCode.Unauthorized;
        else
        {
          Logger.CommonLogger.LogVerbose("got exception: {0}, re-throwing", wex.Message);
          throw;
        }
      }

      return statusCode;
    }


    private Boolean TreatAsAuthenticationError(Wininet.WininetException wex)
    {
      var errorCode = wex.NativeErrorCode;
      switch (errorCode)
      {
        // a certificate was requested by the server, but none was found
        case Wininet.ERROR_INTERNET_CLIENT_AUTH_CERT_NEEDED:                                                       Logger.CommonLogger.LogVerbose("got ERROR_INTERNET_CLIENT_AUTH_CERT_NEEDED: {0}, treating as: {1}", Wininet.ERROR_INTERNET_CLIENT_AUTH_CERT_NEEDED, (Int32)HttpStatusCode.Unauthorized); return true;
        // An error was detected while checking the status of a site's digital certificate
        case Wininet.ERROR_INTERNET_INVALID_CA:                                                                    Logger.CommonLogger.LogVerbose("got ERROR_INTERNET_INVALID_CA: {0}, treating as: {1}", Wininet.ERROR_INTERNET_INVALID_CA, (Int32)HttpStatusCode.Unauthorized); return true;
        // The site being contacted does not use a valid security certificate
        case Wininet.ERROR_INTERNET_SEC_CERT_CN_INVALID:                                                           Logger.CommonLogger.LogVerbose("got ERROR_INTERNET_SEC_CERT_CN_INVALID: {0}, treating as: {1}", Wininet.ERROR_INTERNET_SEC_CERT_CN_INVALID, (Int32)HttpStatusCode.Unauthorized); return true;
        // Security certificate date is invalid.
        case Wininet.ERROR_INTERNET_SEC_CERT_DATE_INVALID:                                                         Logger.CommonLogger.LogVerbose("got ERROR_INTERNET_SEC_CERT_DATE_INVALID: {0}, treating as: {1}", Wininet.ERROR_INTERNET_SEC_CERT_DATE_INVALID, (Int32)HttpStatusCode.Unauthorized); return true;
        // Any other WinINet error is left unmapped and is rethrown by SendPokeRequest.
        default:
          return false;
      }
    }

    #endregion Private Methods

    #region Private Members

    /// <summary>
    /// Authentication modes for the web application's login page.
    /// </summary>
    private enum AuthenticationMode
    {
      /// <summary>The mode is not known.</summary>
      Unknown = 0,
      /// <summary>The login page requires some form of authentication by a user of the application. </summary>
      Authenticated = 1,
      /// <summary>The login page does not require authentication. </summary>
      NonAuthenticated = 2,
    }

    /// <summary>
    /// Built lazily so that after a reset it reflects the servlet URI at its next use.
    /// </summary>
    private WebAppKey WebAppKey
    {
      get
      {
        if (m_webAppKey == null)
          m_webAppKey = new WebAppKey(m_servletURI);
        return m_webAppKey;
      }
      set
      {
        m_webAppKey = value;
      }
    }

    private Boolean IsBypassingConfirmation
    {
      get { return m_bypassConfirmation; }
      set { m_bypassConfirmation = value; }
    }

    private Boolean HasConnectionPermission
    {
      get { return m_hasConnectionPermission; }
      set { m_hasConnectionPermission = value; }
    }

    #endregion Private Members
  }
}
