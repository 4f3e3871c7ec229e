/*
 * A queued range change that removes any data validation from the range; a null Validation object
 * is skipped.
 */
using Excel = Microsoft.Office.Interop.Excel;
namespace oracle.adf.client.windows.excel.om.api.threading
{
  internal sealed class DeleteValidation : RangeChange
  {
    internal DeleteValidation(ExcelRange range) : base(range)
    {
    }
    
    internal override void ApplyChange()
    {
      Excel.Validation validation = InteropRange.Validation;

      if (validation != null)
      {
        validation.Delete();
      }
    }
  }
}
