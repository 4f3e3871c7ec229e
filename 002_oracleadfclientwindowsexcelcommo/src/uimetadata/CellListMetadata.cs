/*
 * Wraps a metadata-sheet row that describes a list-of-values cell. The description is deserialized
 * on the first read of CellList and cached, and each assignment writes it back to the row at once.
 * Unlike the text and button rows, it does not override the reference handling.
 */
using oracle.adf.client.windows.common_internal.validation.attribute;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.om.api;


namespace oracle.adf.client.windows.excel.common.uimetadata
{
  /// <summary>
  /// This class represents a worksheet row that describes a List of Values component.
  /// </summary>
  [SupportsConfigValidation]
  public class CellListMetadata : CellMetadataSheetRow
  {
    /// <summary>
    /// Construct from the given MetadataSheetRow
    /// </summary>
    /// <param name="mdRow">The metadata descriptor row</param>
    public CellListMetadata(MetadataSheetRow mdRow) : base(mdRow) { }


    /// <summary>
    /// Create a new metadata instance
    /// </summary>
    /// <param name="metadataManager">Metadata manager</param>
    /// <param name="origin">Target cell</param>
    public CellListMetadata(UIMetadataMgr metadataManager, ExcelRange origin) : base(metadataManager, origin) 
    { 
      this.ElementType = 
        UIMetadataMgr.ElementTypeCellList;
    }

    private CellListOfValues m_cellList = null;

    /// <summary>
    /// Deserialized CellListOfValues
    /// </summary>
    [NoValidationRules("see CellListOfValues")]
    public CellListOfValues CellList
    {
      get
      {
        // The as-cast gives null on a type mismatch instead of throwing, and a null is not cached,
        // so each read retries deserialization.
        if (m_cellList == null)
        {
          m_cellList =
            DeserializeMetadata(typeof(CellListOfValues)) as CellListOfValues;
        }

        return m_cellList;
      }

      set
      {
        m_cellList = value;
        SerializeMetadata(m_cellList);
      }
    }


    [SupportsConfigValidation(false)]
    [ValidationComment("wrapper on CellListOfValues.ComponentID")]
    /// <summary>
    /// cellList.ComponentId
    /// </summary>
    public override string Id
    {
      // Reads through CellList, so a row whose description fails to deserialize cannot supply an
      // id.
      get { return this.CellList.ComponentID; }
    }
  }
}
