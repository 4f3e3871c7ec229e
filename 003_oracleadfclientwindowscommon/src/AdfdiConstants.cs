using System;

namespace oracle.adf.client.windows.common
{
  /// <summary>
  /// ADF DI constants.
  /// </summary>
  public static class AdfdiConstants
  {
    /// <summary>
    /// ADF DI product full name.
    /// </summary>
    public const String AdfdiProductName = "Oracle ADF 11g Desktop Integration";

    /// <summary>
    /// ADF DI product short name.
    /// </summary>
    public const String AdfdiProductShortName = "ADF Desktop Integration";

    /// <summary>
    /// Company name.
    /// </summary>
    public const String CompanyName = "Oracle";

    /// <summary>
    /// Copyright line.
    /// </summary>
    public const String Copyright = "Copyright © 1997, 2013, Oracle and/or its affiliates. All rights reserved.";

    /// <summary>
    /// ADF DI XML namespace.
    /// </summary>
    public const String AdfdiXmlNamespace = "http://xmlns.oracle.com/adf/desktopintegration";

    /// <summary>
    /// Path to ADF DI Remote Servlet; necessary for NT authentication to work.
    /// </summary>
    public const String RemoteServletPath = "/adfdiRemoteServlet";
  }
}
