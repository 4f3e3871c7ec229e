/*
 * Keeps the current cell and the cell selection off the first column when HasLabelColumn is set,
 * by sending both to the second column instead. Otherwise the grid behaves like a plain
 * DataGridView.
 */
namespace oracle.adf.client.windows.common_internal
{
  using System.Windows.Forms;

  /// <summary>
  /// DataGridView that, when it has a label column, moves the current cell and the selection
  /// from the first column to the second one.
  /// </summary>
  public sealed class AdfdiDataGridView : DataGridView
  {
    private bool m_hasLabelColumn;
    public bool HasLabelColumn
    {
      get
      {
        return m_hasLabelColumn;
      }
      set
      {
        m_hasLabelColumn = value;
      }
    }

    /// <summary>
    /// A request for column 0 of row r becomes column 1 of row r, so clicking (0, 3) makes (1, 3)
    /// current. With only one column there is nowhere to move, so the call passes through
    /// unchanged.
    /// </summary>
    protected override bool SetCurrentCellAddressCore(int columnIndex, int rowIndex, bool setAnchorCellAddress, bool validateCurrentCell, bool throughMouseClick)
    {
      if ((m_hasLabelColumn) && (columnIndex == 0) && (this.ColumnCount > 1))
      {
        return base.SetCurrentCellAddressCore(columnIndex + 1, rowIndex, setAnchorCellAddress, validateCurrentCell, throughMouseClick);
      }
      else
      {
        return base.SetCurrentCellAddressCore(columnIndex, rowIndex, setAnchorCellAddress, validateCurrentCell, throughMouseClick);
      }
    }

    protected override void SetSelectedCellCore(int columnIndex, int rowIndex, bool selected)
    {
      if ((m_hasLabelColumn) && (columnIndex == 0) && (this.ColumnCount > 1))
      {
        base.SetSelectedCellCore(columnIndex + 1, rowIndex, selected);
      }
      else
      {
        base.SetSelectedCellCore(columnIndex, rowIndex, selected);
      }
    }

  }
}
