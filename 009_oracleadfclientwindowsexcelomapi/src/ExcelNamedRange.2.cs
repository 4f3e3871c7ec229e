using System;
using oracle.adf.client.windows.excel.om.api.cache;
using oracle.adf.client.windows.excel.om.api.threading;

namespace oracle.adf.client.windows.excel.om.api {

  /// <summary>
  /// Addin API wrapper for Excel Name objects.
  /// NOTE: getItem and count for name pertain to the Workbook.Names collection, not Worksheet.Names, which is not where defined names end up by default.
  /// In order to retrieve a name defined on a worksheet, use worksheet.Range('worksheetName') to retrieve the defined name referenced by such range.
  /// </summary>
  public sealed class ExcelNamedRange : ExcelInteropWrapper {
    private Microsoft.Office.Interop.Excel.Name InteropName { get; set; }

    private string Name { get; set; }

    internal ExcelNamedRange(string name, Microsoft.Office.Interop.Excel.Name interopName) {
      if (string.IsNullOrEmpty(name)) {
        throw new ArgumentNullException("name");
      }
      if (interopName == null) {
        throw new ArgumentNullException("interopName");
      }

      this.Name = name;
      this.InteropName = interopName;
    }

    internal override ExcelInteropCache CreateCachedInfo() {
      return null;
    }

    public ExcelRange GetRange() {
      try {
        ExcelRange range = null;
        SafeRCWHandler.CreateRCW(delegate {
          range = new ExcelRange(this.InteropName.RefersToRange);
        });
          return range;
      } catch (System.Runtime.InteropServices.COMException ce) {
        if (ce.ErrorCode == -2146827284) {  // 0x800A03EC, dangling reference since related Excel object has been deleted.
          return null;
        } else {
          throw;
        }
      }
    }

    /// <summary>
    /// Deletes the name.
    /// </summary>
    internal void Delete() {
      this.InteropName.Delete();
    }

    // only used for logging
    public override String ToString() {
      return this.Name;
    }
  }
}
