/*
 * Wraps a metadata-sheet row that describes a label cell, exposing its description through a
 * lazily deserialized, cached CellLabel property whose setter writes back to the row. Labels add
 * no reference handling of their own, and their id is the ComponentID inside the description.
 */
using oracle.adf.client.windows.common_internal.validation.attribute;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.om.api;


namespace oracle.adf.client.windows.excel.common.uimetadata
{
  /// <summary>
  /// This class represents a worksheet row that describes a label component.
  /// </summary>
  [SupportsConfigValidation]
  public class CellLabelMetadata : CellMetadataSheetRow
  {
    /// <summary>
    /// Construct from the given MetadataSheetRow
    /// </summary>
    /// <param name="mdRow">The metadata descriptor row</param>
    public CellLabelMetadata(MetadataSheetRow mdRow) : base(mdRow) { }


    /// <summary>
    /// Create a new metadata instance
    /// </summary>
    /// <param name="metadataManager">Metadata manager</param>
    /// <param name="origin">Target cell</param>
    public CellLabelMetadata(UIMetadataMgr metadataManager, ExcelRange origin) : base(metadataManager, origin) 
    { 
      this.ElementType = 
        UIMetadataMgr.ElementTypeCellLabel;
    }

    private CellLabel m_cellLabel = null;

    /// <summary>
    /// Deserialized CellLabel
    /// </summary>
    [NoValidationRules("see CellLabel")]
    public CellLabel CellLabel
    {
      get
      {
        // The as-cast turns a mismatched type into null rather than an exception, and a null is
        // not cached, so reads keep retrying.
        if (m_cellLabel == null)
        {
          m_cellLabel =
            DeserializeMetadata(typeof(CellLabel)) as CellLabel;
        }

        return m_cellLabel;
      }

      set
      {
        m_cellLabel = value;
        // Serializing on every assignment keeps the row in step with the cache.
        SerializeMetadata(m_cellLabel);
      }
    }


    [SupportsConfigValidation(false)]
    [ValidationComment("wrapper on CellLabel.ComponentID")]
    /// <summary>
    /// CellLabel.ComponentId
    /// </summary>
    public override string Id
    {
      get { return this.CellLabel.ComponentID; }
    }
  }
}
