/*
 * Lets HTTPS requests go ahead despite certificate policy errors when the session's primary URI is
 * registered with HttpsConnections. Enable adds HandleServerCertificateValidation to the
 * process-wide ServicePointManager callback and Disable removes it, while m_eventsAreHooked keeps
 * either from acting twice. A certificate without policy errors is always accepted. With errors,
 * the request must target the server of PrimaryUri and PrimaryUri must be registered, and any
 * exception inside the handler means rejection. Failures while hooking or
 * unhooking are logged, never thrown.
 */
using System;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using oracle.adf.client.windows.common.internet.http;
using CommonLogger = oracle.adf.client.windows.common.logging.Logger;

namespace oracle.adf.client.windows.datamanager
{
  /// <summary>
  /// This class is intended to help ClickOnce applications establish mobile client sessions that use secure
  /// connections to ADF web applications that have self-signed SSL server certificates. The usage is:
  ///   - instantiate the class at the earliest opportunity, specifying a primaryUri that will be used to establish
  ///     a mobile client session
  ///   - call Enable, which hooks the necessary web request events 
  ///   - establish a mobile client session using the primaryUri specified at construction (if a session exists
  ///     at entry then destroy it first)
  ///   - call Disable, which will cause the class to stop potentially bypassing certificate errors
  ///   - do not instantiate or enable the class or establish a mobile client session in the same request
  ///     that calls Disable
  /// 
  /// This class requires that the ADF web application's SSL certificate be installed on the user's client machine
  /// (in the intermediate CA certificate store). 
  /// </summary>
  internal sealed class ServerCertificateValidator
  {
    #region FIELDS

    /// <summary>
    /// Tracks whether this instance's delegate is in the global callback chain, so a second Enable
    /// adds no duplicate and Disable removes nothing that was never added.
    /// </summary>
    private bool m_eventsAreHooked;

    #endregion

    #region CONSTRUCTORS

    internal ServerCertificateValidator( Uri primaryUri )
    {
      if( primaryUri == null )
        throw new ArgumentNullException( "primaryUri" );

      PrimaryUri = primaryUri;
    }

    #endregion

    #region METHODS

    internal void Enable()
    {
      HookEvents();
    }

    internal void Disable()
    {
      UnhookEvents();
    }

    #endregion

    #region PROPERTIES

    private Uri PrimaryUri { get; set; }

    #endregion

    #region PRIVATE METHODS

    private void HookEvents()
    {
      try
      {
        if( !m_eventsAreHooked )
          {
            // Delegate.Combine keeps callbacks that other code already installed. For a multicast
            // delegate with a return value, the chain reports the last handler's result.
            ServicePointManager.ServerCertificateValidationCallback = Delegate.Combine( ServicePointManager.ServerCertificateValidationCallback, new RemoteCertificateValidationCallback( HandleServerCertificateValidation ) ) as RemoteCertificateValidationCallback;
            m_eventsAreHooked = true;
          }
          else
          {
            CommonLogger.CommonLogger.LogVerbose( "events were already hooked" );
          }
      }
      catch( Exception ex )
        {
          CommonLogger.CommonLogger.LogError( ex, "exception caught while hooking events" );
        }
      } 
      
      private void UnhookEvents()
    {
      try
      {
        if( m_eventsAreHooked )
        {
          // Delegate.Remove matches on target and method, so this new delegate for the same method
          // of this instance removes the one added in HookEvents.
          ServicePointManager.ServerCertificateValidationCallback = Delegate.Remove( ServicePointManager.ServerCertificateValidationCallback, new RemoteCertificateValidationCallback( HandleServerCertificateValidation ) ) as RemoteCertificateValidationCallback;
          m_eventsAreHooked = false;
        }
        else
        {
          CommonLogger.CommonLogger.LogVerbose( "events were never hooked/already unhooked" );
        }
      }
      catch( Exception ex )
      {
        CommonLogger.CommonLogger.LogError( ex, "exception caught while unhooking events" );
      }
    }

    private bool HandleServerCertificateValidation( object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors policyErrors )
    {
      bool retVal;

      try
      {
        // An error-free certificate is accepted without consulting the registration list.
        if( policyErrors == SslPolicyErrors.None )
        {
          CommonLogger.CommonLogger.LogVerbose( "allowing request to continue - no errors; PrimaryUri: {0}", PrimaryUri );
          return true;
        }

        // validate remote cert (use if adf page has a self-signed cert)
        bool isAllowed = IsRequestForPrimaryServer( sender ) && HttpsConnections.Instance.IsRegistered( PrimaryUri );
        LogResult( sender, policyErrors, isAllowed );

        retVal = isAllowed;
      }
      catch( Exception ex )
      {
        CommonLogger.CommonLogger.LogError( ex, "unexpected exception, considering the certificate to be invalid. PolicyErrors: {0}; PrimaryUri: {1}", policyErrors, PrimaryUri );
        // An exception during the check rejects the certificate rather than letting it through.
        retVal = false;
      }

      return retVal;
    }

    private bool IsRequestForPrimaryServer( object sender )
    {
      WebRequest request = sender as WebRequest;
      if( request != null )
      {
        // After a redirect, Address names the server that now answers, RequestUri still the first one.
        Uri target = request is HttpWebRequest ? ( (HttpWebRequest)request ).Address : request.RequestUri;
        return target != null && Uri.Compare( target, PrimaryUri, UriComponents.SchemeAndServer, UriFormat.SafeUnescaped, StringComparison.OrdinalIgnoreCase ) == 0;
      }

      string host = sender as string;
      return host != null && string.Equals( host, PrimaryUri.Host, StringComparison.OrdinalIgnoreCase );
    }

    private void LogResult( object sender, SslPolicyErrors policyErrors, bool isAllowed )
    {
      // All formatting is skipped unless verbose logging is on.
      if( !CommonLogger.CommonLogger.IsVerbose )
      {
        return;
      }

      string result = isAllowed ? "ALLOWED" : "DISALLOWED";
      Uri requestUri;

      // The sender may be null, a WebRequest, a host string or another object, and each case logs
      // whatever identifying detail it has.
      if( sender == null )
      {
        CommonLogger.CommonLogger.LogVerbose( "request is: {0}; PolicyErrors: {1}; sender is null", result, policyErrors );
      }
      else if( sender is WebRequest )
      {
        requestUri = ( (WebRequest)sender ).RequestUri;

        CommonLogger.CommonLogger.LogVerbose( "request is: {0}; PolicyErrors: {1}; request Uri: {2}; primary Uri: {3}", result, policyErrors, requestUri, PrimaryUri );
      }
      else if( sender is string )
      {
        CommonLogger.CommonLogger.LogVerbose( "request is: {0}; PolicyErrors: {1}; request host: {2}; primary Uri: {3}", result, policyErrors, sender, PrimaryUri );
      }
      else
      {
        CommonLogger.CommonLogger.LogVerbose( "request is: {0}; PolicyErrors: {1}; sender is unexpected type: {2}", result, policyErrors, sender.GetType().Name );
      }
    }

    #endregion
  }
}
