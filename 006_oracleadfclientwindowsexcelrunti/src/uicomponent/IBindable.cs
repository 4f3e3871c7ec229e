namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
  /// <summary>
  /// Interface for components which can bind to a DataManager.
  /// </summary>
  internal interface IBindable
  {
    /// <summary>
    /// Binds the component to the corresponding member of the page definition.
    /// </summary>
    void Bind();
  }
}
