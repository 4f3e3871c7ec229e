using System;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.common.version;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.datamanager.webapp;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.excel.runtime.uicomponent;
using oracle.adf.client.windows.common.logging;

namespace oracle.adf.client.windows.excel.runtime
{
  /// <summary>
  /// Client updater for the Excel runtime; launches default browser to download updated client installer package.
  /// </summary>
  internal sealed class RuntimeClientUpdater : ClientUpdater
  {
    /// <summary>
    /// Version of the running client.
    /// </summary>
    internal const string CurrentClientVersion = "5.2.5.29987";

    /// <summary>
    /// Set focus on Windows. Used to bring installer window created by shellexec to the front.
    /// </summary>
    /// <param name="hWnd">Pointer to the window to set focus at.</param>
    /// <returns>Success or failure.</returns>
    [DllImport("user32.dll")]
    private static extern bool SetForegroundWindow(IntPtr hWnd);

    internal RuntimeClientUpdater(ServerInformation serverInfo, string remoteServletPath)
    {
      ServerInfo = serverInfo;
      RemoteServletPath = remoteServletPath;
    }

    [ExcludeFromCodeCoverage]
    public override void Update()
    {
      if ( !IsEnabled )
      {
        Logger.CommonLogger.LogVerbose("Unexpected condition: Update called when not enabled");
        return;
      }

      LaunchClientInstaller();
    }

    public override void CheckVersionsAndUpdate()
    {
      if ( ServerInfo == null )
      {
        Logger.CommonLogger.LogInfo("unable to determine version of add-in on server");
        return;
      }

      ClientServerVersionChecker versionChecker = new ClientServerVersionChecker(ServerInfo);
      if ( !versionChecker.IsVersionUpgrade() )
      {
        MsgUtils.Alert(
          StringHelper.SafeFormat(res.ClientUpgradeResources.NoUpdatesMsg, CurrentClientVersion),
          res.ClientUpgradeResources.CheckForUpdatesLabel, MessageBoxIcon.Asterisk );
      }
      else if( InstallerInfo.Instance.IsInstalledForAllUsers )
      {
        NotifyAboutAllUsersUpgrade();
      }
      else
      {
        // Server version is newer than the client version, install the latest client version

        if ( IsEnabled == false )
        {
          Logger.CommonLogger.LogVerbose(
            "Unexpected condition: CheckVersionsAndUpdate called when Update not enabled" );
          return;
        }

        DialogResult dialogResult;
        using ( ClientUpgradeDialog upgradeDialogForm =
          new ClientUpgradeDialog( ClientUpgradeDialog.Options.CheckForUpdates ) )
        {
          dialogResult = upgradeDialogForm.ShowDialog( ParentWindow.GetInstance );
          upgradeDialogForm.Log();
          Logger.CommonLogger.LogInfo( "User prompt:result: {0}", dialogResult );
        }

        Logger.CommonLogger.LogInfo("Client: {0}, Server: {1}, run installer: {2}", 
          CurrentClientVersion, ServerInfo.AdfdiDisplayVersion, dialogResult);

        if ( dialogResult != DialogResult.OK )
        {
          return;
        }
        LaunchClientInstaller();
      }
    }

    public override bool IsEnabled
    {
      get
      {
        return ( ServerInfo != null
                 && ServerInfo.IsAutoUpgradeSupported
                 && ( ServerInfo.IsClientUpgradePromptEnabled != BoolTriState.False ) );
      }
    }

    public override string UpdateText
    {
      get
      {
        return res.ClientUpgradeResources.CheckForUpdatesLabel;
      }
    }

    /// <summary>
    /// Launches the default web browser and triggers download of the installer binaries hosted on the server.
    /// </summary>
    private void DownloadClientInstaller( string installerNameArg)
    {
      bool browserStarted = false;
      try
      {
        string linkLocation = string.Format(
          "{0}?{1}", RemoteServletPath, installerNameArg);
        Logger.CommonLogger.LogInfo("Launching default browser to download installer via URL: {0}", 
          linkLocation );
        if (ClientInfo.Instance.Headless.Enabled)
        {
          Logger.CommonLogger.LogInfo("Skipped downloading installer URL due to headless mode.");
          return;
        }
        // Start the default web browser on the windows machine and navigate to the URL of the installer.
        Process proc = Process.Start(linkLocation);
        browserStarted = true;
        // set window focus to browser
        if (proc != null)
        {
          SetForegroundWindow(proc.MainWindowHandle);
        }
      }
      catch ( Exception e )
      {
        MsgUtils.ReportError( new res.RTErrors.DefaultBrowserUpdateException( e ) );
      }
      finally
      {
        if (browserStarted)
        {
          MsgUtils.ReportWarning(RTResources.RestartExcelAfterUpdateWarning);
        }
      }
    }

    private void LaunchClientInstaller()
    {
      DownloadClientInstaller("excel-addin-installer-current-user");
    }

    private void NotifyAboutAllUsersUpgrade()
    {
      Logger.CommonLogger.LogInfo("Client: {0}, Server: {1}", CurrentClientVersion, ServerInfo.AdfdiDisplayVersion);

      bool launchAllUsersInstaller;
      using ( AllUsersClientUpgradeDialog upgradeDialog = new AllUsersClientUpgradeDialog() )
      {
        DialogResult dlgResult = upgradeDialog.ShowDialog( ParentWindow.GetInstance );
        upgradeDialog.Log();

        launchAllUsersInstaller = (dlgResult == DialogResult.OK);
        string dialogResultStr = launchAllUsersInstaller
                                   ? ClientUpgradeResources.DownloadLabel
                                   : "Cancel";
        Logger.CommonLogger.LogInfo("All Users Client Upgrade dialog result: {0}", dialogResultStr);
      }

      if ( launchAllUsersInstaller )
      {
        DownloadClientInstaller("excel-addin-installer-all-users");
      }
    }
    /// <summary>
    /// Instance of ServerInformation that contains the Adfdi version.
    /// </summary>
    private ServerInformation ServerInfo { get; set; }
    /// <summary>
    /// Remote servlet path used to download the client installer.
    /// </summary>
    private string RemoteServletPath { get; set; }
  }

  /// <summary>
  /// Utility to compare client and server versions.
  /// </summary>
  internal sealed class ClientServerVersionChecker
  {
    /// <summary>
    /// Constructor; validates that ServerInfo is non-null
    /// </summary>
    /// <param name="serverInfo">Instance of ServerInformation that contains the Adfdi version.</param>
    internal ClientServerVersionChecker( ServerInformation serverInfo )
    {
      if ( serverInfo == null )
      {
        throw new ArgumentNullException("serverInfo");
      }
      ServerInfo = serverInfo;
      ClientVersion = new AdfdiVersionNumber( RuntimeClientUpdater.CurrentClientVersion );
      try
      {
        ServerVersion = new AdfdiVersionNumber( ServerInfo.AdfdiVersion );
      }
      catch ( ArgumentException )
      {
        Logger.CommonLogger.LogVerbose(
          "Unable to compare Adfdi client version: {0} and server version: {1}",
                                         RuntimeClientUpdater.CurrentClientVersion, ServerInfo.AdfdiVersion);
        ServerVersion = null; 
      }
    }

    /// <summary>
    /// Returns true if the client is of a lesser version than the server, false if equal or higher.
    /// </summary>
    /// <returns>True if client upgrade, false otherwise.</returns>
    internal bool IsVersionUpgrade()
    {
      if ( ClientInfo.Instance.Headless.Properties.Exists("ClientServerVersionChecker.SimulateUpgradeAvailable") )
      {//this is an escape hatch for automated client testing, 
        //it will cause the client version to act as having been found out-of-date
        Logger.CommonLogger.LogInfo("Simulating that a client upgrade is available.");
        return true;
      }
      return ( ServerVersion != null && ClientVersion.CompareTo( ServerVersion ) < 0 );
    }

    /// <summary>
    /// Determines if the user needs to be notified of a compatibility issue or not.
    /// <para>
    /// Returns false if version checking is disabled on the server, if the mismatch has already been registered
    /// for the web application, or if the user has suppressed the upgrade prompt.
    /// </para>
    /// </summary>
    /// <returns>True if notification is neccessary, false otherwise.</returns>
    internal bool ShouldNotify()
    {
      if ( IsVersionCheckDisabled )
        return false;

      // we've already reported this mismatch.
      if ( WebAppSessionManager.IsVersionMismatchRegistered( AppKey, ServerInfo.AdfdiVersion ) )
      {
        Logger.CommonLogger.LogVerbose(
          "no need to notify user of mismatch if one occurs (already registered); app: {0}, server: {1}, client: {2}",
                                       AppKey.Key, ServerInfo.AdfdiDisplayVersion, RuntimeClientUpdater.CurrentClientVersion);
        return false;
      }

      if ( RuntimeUserSettings.Instance.HasSuppressedUpgradePrompt() )
      {
        Logger.CommonLogger.LogInfo(
          "User previously suppressed upgrade prompt; server: {0}, client: {1}",
          ServerInfo.AdfdiDisplayVersion, RuntimeClientUpdater.CurrentClientVersion );
        return false;
      }

      Logger.CommonLogger.LogVerbose("need to notify user of mismatch if one occurs; app: {0}, server: {1}", 
        AppKey.Key, ServerInfo.AdfdiDisplayVersion);
      return true;
    }

    internal void HaveUserRespondToMismatch( string remoteServletPath )
    {
      if ( remoteServletPath == null)
      {
        throw new ArgumentNullException("remoteServletPath");
      }

      if ( IsLegacyServer )
      {
        Logger.CommonLogger.LogVerbose( "unable to offer the user to upgrade their client, server does not support it" );
        NotifyAboutLegacyMismatch();
      }
      else
      {
        bool showUpdateOption = ( ServerInfo.IsClientUpgradePromptEnabled != BoolTriState.False );
        DialogResult result = ShowUpgradeDialog( showUpdateOption );

        // Let user install new version
        if ( showUpdateOption && result == DialogResult.OK )
        {
          RuntimeClientUpdater updater =
            new RuntimeClientUpdater( ServerInfo, remoteServletPath );
          updater.Update();
        }

        if ( !showUpdateOption )
        {
          string versionDetails = GetClientServerVersionDetailsMsg();
          Logger.CommonLogger.LogVerbose("mismatch details: {0}", versionDetails);
        }
      }
      RecordNotification();
    }

    internal void LogClientServerMismatch()
    {
      Logger.CommonLogger.LogInfo("All Users installation, found version mismatch: {0}",
        GetClientServerVersionDetailsMsg());
    }

    private void NotifyAboutLegacyMismatch()
    {
      string title = "Oracle ADF Desktop Integration";
      string message = RTErrors.ClientServerVersionMismatch.Message;
      string detail = GetClientServerVersionDetailsMsg(); 

      MsgUtils.ReportWarningInForeground( title, message, detail );
    }

    private void RecordNotification()
    {
      WebAppSessionManager.RegisterVersionMismatch( AppKey, ServerInfo.AdfdiVersion );
      Logger.CommonLogger.LogVerbose("registered mismatch for app: {0}, version: {1}",
        AppKey.Key, ServerInfo.AdfdiVersion);
    }

    private static DialogResult ShowUpgradeDialog( bool offerUpdate )
    {
      using (ClientUpgradeDialog upgradeDialogForm = 
        new ClientUpgradeDialog(
          offerUpdate ? ClientUpgradeDialog.Options.VersionMismatchCanUpgrade : ClientUpgradeDialog.Options.VersionMismatchLegacy  ) )
      {
        DialogResult result = MsgUtils.ShowFormDialogInForeground( upgradeDialogForm );
        upgradeDialogForm.Log();
        Logger.CommonLogger.LogInfo("User prompt: result: {0}", result);

        DateTime suppressUntil = DateTime.MinValue;
        bool shouldSuppress = upgradeDialogForm.IsSuppressPromptSelected( result )
                              && upgradeDialogForm.TryGetSuppressPromptExpirationDate( out suppressUntil );
        if ( shouldSuppress )
        {
          RuntimeUserSettings.Instance.SuppressUpgradePrompt( suppressUntil );
          Logger.CommonLogger.LogInfo("User suppressed client/server mismatch prompt until: {0}", suppressUntil);
        }
        return result;
      }
    }

    private string GetClientServerVersionDetailsMsg()
    {
      Uri servletUri = ServerInfo.ServletUri;
      string details = StringHelper.SafeFormat(
        RTResources.ClientServerVersionDetails, RuntimeClientUpdater.CurrentClientVersion, servletUri, ServerInfo.AdfdiDisplayVersion );
      return details;
    }

    private WebAppKey AppKey
    {
      get
      {
        if ( m_cachedAppKey == null )
        {
          m_cachedAppKey = new WebAppKey( ServerInfo.ServletUri );
        }
        return m_cachedAppKey;
      }
    }
    private WebAppKey m_cachedAppKey;

    /// <summary>
    /// True if the server does not support automatic client upgrade.
    /// </summary>
    private bool IsLegacyServer
    {
      get
      {
        return !ServerInfo.IsAutoUpgradeSupported;
      }
    }
    /// <summary>
    /// Checks if the check is disabled.
    /// </summary>
    /// <returns>True means check is disabled otherwise returns false.</returns>
    private bool IsVersionCheckDisabled
    {
      get
      {
        bool isVersionCheckDisabled = ( ServerInfo.IsClientUpgradeVersionCheckEnabled == BoolTriState.False );
        if ( isVersionCheckDisabled )
        {
          Logger.CommonLogger.LogVerbose("version mismatch checking disabled (suppressed on server); client: {0}, server: {1}",
            RuntimeClientUpdater.CurrentClientVersion, ServerInfo.AdfdiDisplayVersion);
        }
        return isVersionCheckDisabled;
      }
    }
    private ServerInformation ServerInfo { get; set; }
    /// <summary>
    /// Client version.
    /// </summary>
    private AdfdiVersionNumber ClientVersion { get; set; }

    /// <summary>
    /// Server version.
    /// </summary>
    private AdfdiVersionNumber ServerVersion { get; set; }
  }
}
