/*
 * Image cell whose accessibility object reports the settable AccessibleValue string as its value,
 * so assistive tools get text instead of the image cell's default value.
 */
namespace oracle.adf.client.windows.common_internal
{
  using System;
  using System.Windows.Forms;

  public sealed class AdfdiDataGridViewImageCell : DataGridViewImageCell
  {
    protected override AccessibleObject CreateAccessibilityInstance()
    {
      return new AdfdiDataGridViewImageCellAccessibleObject(this);
    }

    public String AccessibleValue { get; set; }

    private class AdfdiDataGridViewImageCellAccessibleObject : DataGridViewImageCellAccessibleObject
    {
      public AdfdiDataGridViewImageCellAccessibleObject(AdfdiDataGridViewImageCell owner) : base(owner) { }

      public override String Value
      {
        get
        {
          // Falls back to the base value when the object has no owning cell.
          return Owner == null ? base.Value : ((AdfdiDataGridViewImageCell)Owner).AccessibleValue;
        }
      }
    }
  }

}
