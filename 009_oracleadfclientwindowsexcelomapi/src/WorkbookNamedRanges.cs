/*
 * Looks up, creates and deletes workbook-level names through the interop Names collection, which
 * it fetches on first use and keeps. Lookup by name turns the invalid-index COM error into null.
 * Find also deletes a name whose range no longer resolves, so callers get either a named range
 * with a range or null.
 */
using System;
using System.Linq;
using oracle.adf.client.windows.common.logging;
using System.Runtime.InteropServices;

namespace oracle.adf.client.windows.excel.om.api
{
  internal sealed class WorkbookNamedRanges
  {
    #region Fields

    // Not called null because we need to null test this against the actual interop.
    private Microsoft.Office.Interop.Excel.Names m_interopNames;

    #endregion

    #region Constructors

    internal WorkbookNamedRanges(ExcelWorkbook workbook)
    {
      Workbook = workbook;
    }

    #endregion

    #region Properties

    // Private

    private ExcelWorkbook Workbook { get; set; }
    /// <summary>
    /// Fetched lazily from the workbook's interop object and cached for the lifetime of this
    /// instance.
    /// </summary>
    private Microsoft.Office.Interop.Excel.Names InteropNames
    {
      get
      {
        if (m_interopNames == null)
          m_interopNames = Workbook.InteropWorkbook.Names;

        return m_interopNames;
      }
    }
    private ExcelNamedRange this[string name]
    {
      get
      {
        try
        {
          // NA fills the optional interop parameters, so the lookup uses only the name.
          Microsoft.Office.Interop.Excel.Name interopName = InteropNames.Item(name, NA, NA);
          return new ExcelNamedRange(name, interopName);
        }
        catch (System.Runtime.InteropServices.COMException e)
        {
          // 0x800A03EC is invalid index error. This is expected when the 
          // named range does not exist.
          if (e.ErrorCode == unchecked((int)0x800A03EC))
            return null;

          // Any other COM error is rethrown unchanged.
          throw;
        }
      }
    }

    #endregion

    #region Methods
    
    // Internal
    
    internal ExcelNamedRange Find(string rangeName)
    {
      ExcelNamedRange namedRange = this[rangeName];
      if (namedRange == null)
        return null;

      // As a side effect, a name whose GetRange returns null is removed from the workbook, so a
      // later lookup of that name returns null straight from the indexer.
      ExcelRange range = namedRange.GetRange();
      if (range == null)
      {
        // We found the named range, but range is null. It was likely
        // deleted after we got the named range from the Workbook.
        namedRange.Delete();
        return null;
      }

      return namedRange;
    }

    #region Methods

    /// <summary>
    /// Only a null name throws. A missing name is just logged.
    /// </summary>
    internal void DeleteNamedRange(string name)
    {
      if (name == null)
        throw new ArgumentNullException("name");

      Logger.CommonLogger.LogVerbose("Deleting named range: {0}", name);
      ExcelNamedRange excelNamedRange = this[name];
      if (excelNamedRange != null)
      {
        excelNamedRange.Delete();
      }
      else
      {
        Logger.CommonLogger.LogVerbose("The named range, '{0}', does not exist.", name);
      }
    }
    
    /// <summary>
    /// Builds a refers-to formula from the range's worksheet name and absolute address, then adds
    /// the name with the given visibility. An empty name is rejected with ArgumentNullException,
    /// the same as null.
    /// </summary>
    internal ExcelNamedRange CreateOrUpdateNamedRange(ExcelRange range, string name, bool visible)
    {
      if (range == null)
        throw new ArgumentNullException("range");

      if (string.IsNullOrEmpty(name))
        throw new ArgumentNullException("name");

      string worksheetName = range.Worksheet.Name;
      string rangeAddress = range.AbsoluteAddress;
      string formula = ExcelRangeStringUtils.CreateRangeRefFormula(worksheetName, rangeAddress);

      Microsoft.Office.Interop.Excel.Name namedRange = InteropNames.Add(name, formula, visible, NA,NA,NA,NA,NA,NA,NA,NA);
      return new ExcelNamedRange(name, namedRange);
    }
    #endregion
    #endregion
    #region Fields

    /// <summary>
    /// Type.Missing makes COM use the default value for every omitted optional argument.
    /// </summary>
    static readonly object NA = System.Type.Missing;
    #endregion
  }
}
