/*
 * Maps one column of a table component to its target cell by index. It keeps only the column's XML
 * and its 0-based position, and forwards every address read or write to the owning table row, so
 * the table stays the single place where column origins are stored. The index must match the
 * column's position in the table XML.
 */
using oracle.adf.client.windows.common_internal.validation.attribute;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.om.api;


namespace oracle.adf.client.windows.excel.common.uimetadata
{
  /// <summary>
  /// Stores the mapping of columns in the table component to target cells
  /// </summary>
  [SupportsConfigValidation]
  public class ColumnMetadata
  {
    private Column m_mdColumn;
    private TableMetadataSheetRow m_table;
    private int m_iColumn; // 0-based - matches position of cell in table XML

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="mdColumn">Column XML metadata</param>
    /// <param name="iCol">0-based index of column</param>
    /// <param name="parent">Associated metadata row</param>
    public ColumnMetadata(Column mdColumn, int iCol, TableMetadataSheetRow parent)
    {
      m_mdColumn = mdColumn;
      m_iColumn = iCol;
      m_table = parent;
    }

    [NoValidationRules("see xml.Column")]
    /// <summary>
    /// Deserialized Column
    /// </summary>
    public Column Column
    {
      get { return m_mdColumn; }
    }

    /// <summary>
    /// Gets the 0-based index of the column
    /// </summary>
    public int Id
    {
      get { return m_iColumn; }
    }

    /// <summary>
    /// Gets the address of the target cell
    /// </summary>
    public virtual string OriginAddress
    {
      // Each access goes to the parent table with this index, so changes made through the table
      // are seen here at once.
      get { return m_table.GetColumnOriginAddress(m_iColumn); }


      set { m_table.SetColumnOriginAddress(m_iColumn, value); }
    }

    /// <summary>
    /// Gets the ExcelRange of the target cell
    /// </summary>
    public virtual ExcelRange Origin
    {
      get { return m_table.GetColumnOrigin(m_iColumn); }
    }
  } // class ColumnMetadata
}
