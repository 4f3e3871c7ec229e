/*
 * PropagateRowFormulas copies the formula cells of one table row into each row of an inserted
 * range, moving relative references to the target row. Row 2 is spread over rows 3 to 5, so
 * "=A2+B2" in C2 becomes "=A4+B4" in C4, while the plain value in A2 is not copied and row 6 stays
 * empty.
 */
using Microsoft.Office.Interop.Excel;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.uicomponent.table;
using Xunit;

namespace Tests.Part006
{
    /// <summary>
    /// What a table's change tracking gives rows inserted into it.
    /// </summary>
    [Collection("ExcelApplication")]
    public class TableChangeTrackingTests
    {
        [Fact]
        public void InsertedRowsTakeTheFormulasOfATableRow()
        {
            var app = new ApplicationClass();
            ExcelApplication.SetInteropApplication(app);
            ExcelWorksheet sheet = ExcelApplication.Instance.GetWorkbook(app.Workbooks.Add()).ActiveSheet;
            sheet.GetRange("$A$2").Value2 = 1.0;
            sheet.GetRange("$C$2").Formula = "=A2+B2";
            sheet.GetRange("$D$2").Formula = "=A2*2";

            // Row 2, columns 1 to 4: the range A2:D2.
            ExcelRange tableRow = sheet.GetRange(2, 1, 2, 4);
            // 3 and 5 are the first and last inserted rows, both included, as the filled D5 and
            // the empty C6 show.
            TableChangeTrackingHelper.PropagateRowFormulas(tableRow.GetCellsWithFormulas(), sheet, 3, 5);

            Assert.Equal("=A4+B4", sheet.GetRange("$C$4").Formula);
            Assert.Equal("=A5*2", sheet.GetRange("$D$5").Formula);
            // Plain values are not copied, and rows outside the insert are untouched.
            Assert.Null(sheet.GetRange("$A$3").Value2);
            Assert.Null(sheet.GetRange("$C$6").Value2);
        }
    }
}
