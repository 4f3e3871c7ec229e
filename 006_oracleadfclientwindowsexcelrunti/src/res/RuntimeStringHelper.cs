/*
 * Assigns one culture to the Culture property of each resource class, so their later string
 * lookups use it.
 */
using System.Globalization;

namespace oracle.adf.client.windows.excel.runtime.res
{
  /// <summary>
  /// Applies a culture to all of the runtime's string resources.
  /// </summary>
  public static class RuntimeStringHelper
  {
    /// <summary>
    /// In the generated classes shown, a null culture makes GetString fall back to the current UI
    /// culture.
    /// </summary>
    public static void SetCulture(CultureInfo ci)
    {
      ActionSetResources.Culture = ci;
      ClientUpgradeResources.Culture = ci;
      DataValidationResources.Culture = ci;
      ErrorListPresenterResources.Culture = ci;
      NonBlockingResources.Culture = ci;
      RTErrorResources.Culture = ci;
      RTExpressionResources.Culture = ci;
      RTOverrideResources.Culture = ci;
      RTResources.Culture = ci;
      RuntimeRibbonResources.Culture = ci;
      StatusResources.Culture = ci;
      TimeZoneResources.Culture = ci;
    }
  }
}
