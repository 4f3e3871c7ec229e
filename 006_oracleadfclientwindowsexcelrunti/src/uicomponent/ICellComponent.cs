using oracle.adf.client.windows.excel.om.api;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
  /// <summary>
  /// Interface for section components.
  /// </summary>
  internal interface ICellComponent
  {
    /// <summary>
    /// Gets the origin cell of section component.
    /// </summary>
    ExcelRange CellOrigin { get; }
    /// <summary>
    /// Method to filter the UI data update and UI action.
    /// </summary>
    bool CanInvokeAction(RTCellComponent subComponent, ExcelRange target);
  }
}
