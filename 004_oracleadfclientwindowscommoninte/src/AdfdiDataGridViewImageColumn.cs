/*
 * Image column whose template is a new AdfdiDataGridViewImageCell on every read.
 */
namespace oracle.adf.client.windows.common_internal
{
  using System.Windows.Forms;

  public sealed class AdfdiDataGridViewImageColumn : DataGridViewImageColumn
  {
    public override DataGridViewCell CellTemplate
    {
      get
      {
        return new AdfdiDataGridViewImageCell();
      }
    }
  }

}
