namespace oracle.adf.client.windows.common_internal
{
 /// <summary>
 /// Provides an enumeration that lets you select how to display progress information
 /// </summary>
 public enum ProgressDisplayMode
 {
  /// <summary>
  /// Shows message only, no progress bars reported since application is incapable of reporting exact progress. Generic progress bar can still be displayed by host product.
  /// </summary>
  MessageOnly,

  /// <summary>
  /// Displays the basic upper and lower level progress (main and detail)
  /// </summary>
  TwoBars,

  /// <summary>
  /// Displays the main progress bar only
  /// </summary>
  MainOnly,

  /// <summary>
  /// Displays the detail progress bar only
  /// </summary>
  DetailOnly
 }
}
