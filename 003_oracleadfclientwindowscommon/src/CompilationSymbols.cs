namespace oracle.adf.client.windows.common
{
  /// <summary>
  /// Static class for compilation symbol txt used by Debug.Conditional attributes.
  /// </summary>
  public static class CompilationSymbols
  {
    /// <summary>
    /// DEBUG for Debug config, e.g. DEBUG.
    /// </summary>
    public const string Debug = "DEBUG";
  }
}
