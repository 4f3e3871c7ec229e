namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
  /// <summary>
  /// Interface for a container which can contains data items.
  /// </summary>
  internal interface IUpdateModel
  {
    /// <summary>
    /// Updates data pageDef by data in UI component.
    /// </summary>
    /// <param name="changesOnly">refresh only pending changes, not all data in the UI Component</param>
    bool TransferSheetDataToModel(bool changesOnly);

    /// <summary>
    /// Updates UI component by data in data pageDef.
    /// </summary>
    void TransferModelDataToSheet();
  }
}
