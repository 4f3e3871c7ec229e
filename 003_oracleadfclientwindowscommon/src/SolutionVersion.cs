using System;
using System.Diagnostics.CodeAnalysis;

namespace oracle.adf.client.windows.common
{
  /// <summary>
  /// Build version related information
  /// </summary>
  [Obsolete("Use AdfdiVersionInfo")]
  [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "Version")]
  public static class SolutionVersion
  {
    #region General Version Info
    /// <summary>
    /// Reference Number, e.g. 6881
    /// </summary>
    [Obsolete("Use BuildInfo.ReferenceNumber")]
    public const String ReferenceNumber = "6881";

    /// <summary>
    /// Full version, e.g. 11.1.1.7.0.6882
    /// </summary>
    [Obsolete("Use AdfdiVersionInfo.OracleVersion")]
    public const String OracleVersion = "11.1.1.7.0." + BuildInfo.BuildNumber;

    /// <summary>
    /// Full version with branch
    /// </summary>
    [Obsolete("Use AdfdiVersionInfo.OracleVersionWithBranch")]
    public const String OracleVersionWithBranch = OracleVersion;
    #endregion

    #region Assembly Version
    /// <summary>
    /// Assembly version, e.g. 11.11.70.6882
    /// </summary>
    [Obsolete("Use AdfdiVersionInfo.AssemblyVersion")]
    public const String AssemblyVersion = "11.11.70.6882";
    #endregion
  }
}
