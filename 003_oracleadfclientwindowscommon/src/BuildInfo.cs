using System;

namespace oracle.adf.client.windows.common
{
  /// <summary>
  /// Build numbers of the current build.
  /// </summary>
  internal static class BuildInfo
  {
    /// <summary>
    /// Build number.
    /// </summary>
    internal const String BuildNumber = "6882";

    /// <summary>
    /// Reference number.
    /// </summary>
    internal const String ReferenceNumber = "6881";

    /// <summary>
    /// Application version.
    /// </summary>
    internal const String ApplicationVersion = "11.11.70.6882";
  }
}
