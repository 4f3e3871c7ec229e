/*
 * Wraps the single metadata-sheet row that describes the workbook itself. Its Workbook description
 * is deserialized lazily and cached, and writes are serialized straight back to the row.
 * UIMetadataMgr captures this row while loading and hashes its filtered XML.
 */
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.res;
using oracle.adf.client.windows.excel.om.api;


namespace oracle.adf.client.windows.excel.common.uimetadata
{
  /// <summary>
  /// This class represents the worksheet row describing the workbook 
  /// </summary>
  public sealed class WorkbookMetadata : MetadataSheetRow
  {
    /// <summary>
    /// Construct from the given MetadataSheetRow
    /// </summary>
    /// <param name="mdRow">The metadata descriptor row</param>
    internal WorkbookMetadata(MetadataSheetRow mdRow) : base(mdRow) { }


    /// <summary>
    /// Create a new metadata instance
    /// </summary>
    /// <param name="metadataManager">Metadata manager</param>
    public WorkbookMetadata(UIMetadataMgr metadataManager) : base(metadataManager) 
    { 
      this.ElementType = 
        UIMetadataMgr.ElementTypeWorkbook;
    }

    private Workbook m_workbook = null;

    /// <summary>
    /// Gets or sets a Workbook component
    /// </summary>
    public Workbook Workbook
    {
      get
      {
        if (m_workbook == null)
        {
          // A null result is not cached, so the next read tries again.
          m_workbook = DeserializeMetadata(typeof(Workbook)) as Workbook;
        }

        return m_workbook;
      }

      set
      {
        m_workbook = value;
        SerializeMetadata(m_workbook);
      }
    }
  }
}
