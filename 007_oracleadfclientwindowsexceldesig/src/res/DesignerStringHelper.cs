using System.Globalization;
using System.Resources;
using System.CodeDom.Compiler;

namespace oracle.adf.client.windows.excel.designtime.res
{
  /// <summary>
  /// Utility class for managing localized resources at design-time.
  /// </summary>
  public static class DesignerStringHelper
  {
    /// <summary>
    /// Sets the current culture for all resource bundles.
    /// </summary>
    /// <param name="ci">The target culture.</param>
    public static void SetCulture(CultureInfo ci)
    {
      DesignerRibbonResources.Culture = ci;
      DTErrorResources.Culture = ci;
      DTResources.Culture = ci;
      ExportResources.Culture = ci;
      ValidationConsoleResources.Culture = ci;
    }
  }
}
