/*
 * Carries the ServerInformation given to SessionEstablished handlers. Only this assembly can build
 * it, and the value cannot be replaced afterwards.
 */
using System;

namespace oracle.adf.client.windows.datamanager
{
  /// <summary>
  /// Event args for the <see cref="ServerInterface.SessionEstablished"/> event.
  /// </summary>
  public sealed class SessionEstablishedEventArgs : EventArgs
  {
    internal SessionEstablishedEventArgs( ServerInformation serverInfo )
    {
      ServerInfo = serverInfo;
    }

    public ServerInformation ServerInfo { get; private set; }
  }
}
