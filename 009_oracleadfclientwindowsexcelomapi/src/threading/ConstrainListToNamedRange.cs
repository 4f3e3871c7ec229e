/*
 * Replaces the range's data validation with a drop-down list taken from a named range; entries not
 * in the list are stopped with an error alert.
 */
using System;
using Excel = Microsoft.Office.Interop.Excel;

namespace oracle.adf.client.windows.excel.om.api.threading
{
  internal sealed class ConstrainListToNamedRange : RangeChange
  {
    private string RangeName;
    internal ConstrainListToNamedRange(ExcelRange range, string rangeName) : base(range)
    {
      RangeName = rangeName;
    }

    internal override void ApplyChange()
    {
      Excel.Validation validation = InteropRange.Validation;
      if (validation == null)
      {
        return;
      }

      // Existing rules are deleted first, so the new list replaces them rather than being added
      // alongside.
      validation.Delete();
      const Excel.XlDVAlertStyle alertStyle = Excel.XlDVAlertStyle.xlValidAlertStop;
      const Excel.XlFormatConditionOperator condOp = Excel.XlFormatConditionOperator.xlBetween; 
      // For a name such as Regions, the list source becomes =Regions.
      string onEntry = "=" + RangeName;
      validation.Add(Excel.XlDVType.xlValidateList, alertStyle, condOp, onEntry, Type.Missing);
      // With IgnoreBlank off, empty entries are also checked against the list.
      validation.IgnoreBlank = false;
    }
  }
}
