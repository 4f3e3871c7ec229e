/*
 * Keeps the wrappers for the worksheets of one workbook on top of its interop Sheets collection.
 * Wrappers always come from the application singleton's GetWorksheet, so the full array and the
 * name lookup draw from the same source. Both are filled lazily. Only the array is dropped by this class, when a sheet is created;
 * which is why ExcelWorksheet.Delete has the workbook release the collection. Chart sheets and
 * other entries that are not worksheets are dropped by the as-cast on every path.
 */
namespace oracle.adf.client.windows.excel.om.api
{
  using System.Collections.Generic;
  using Microsoft.Office.Interop.Excel;
  using XlSheetType = Microsoft.Office.Interop.Excel.XlSheetType;
  using XlSheetVisibility = Microsoft.Office.Interop.Excel.XlSheetVisibility;

  /// <summary>
  /// The ExcelWorksheetCollection contains informationa about contained worksheets in an object collection.
  /// </summary>
  internal sealed class ExcelWorksheetCollection
  {
    /// <summary>
    /// COM error code returned when a sheet with the requested name does not exist.
    /// </summary>
    private const int DISP_E_BADINDEX = -2147352565;

    /// <summary>
    /// Mapping of sheet names to ExcelWorksheets
    /// </summary>
    private Dictionary<string, ExcelWorksheet> m_mapSheetsByName;

    /// <summary>
    /// Cached array of Worksheet objects.
    /// </summary>
    private ExcelWorksheet[] m_sheets;

    /// <summary>
    /// Gets the ExcelWorkbook associated with this worksheet collection.
    /// </summary>
    private ExcelWorkbook Workbook
    {
      get;
      set;
    }

    /// <summary>
    /// Gets the underlying Microsoft.Office.Interop.Excel.Sheets collection.
    /// </summary>
    private Microsoft.Office.Interop.Excel.Sheets InteropSheets
    {
      get;
      set;
    }

    /// <summary>
    /// Initializes a new instance of the ExcelWorksheetCollection class.
    /// </summary>
    /// <param name="owner">The containing workbook.</param>
    /// <param name="sheets">The underlying Excel Interop Sheets collection.</param>
    internal ExcelWorksheetCollection(ExcelWorkbook owner, Microsoft.Office.Interop.Excel.Sheets sheets)
    {
      this.Workbook = owner;
      this.InteropSheets = sheets;
    }

    /// <summary>
    /// Gets an array of all Worksheets in the current collection.
    /// </summary>
    internal ExcelWorksheet[] Worksheets
    {
      get
      {
        if (m_sheets == null)
        { 
          // The interop Sheets collection is one-based, hence the loop from 1 to Count inclusive.
          int nCount = InteropSheets.Count;
          List<ExcelWorksheet> worksheetList = new List<ExcelWorksheet>(nCount);
          for (int i = 1; i <= nCount; i++)
          {
            // Sheets also holds chart sheets. For those the as-cast gives null and they are left
            // out, so the array can be shorter than Count.
            Microsoft.Office.Interop.Excel.Worksheet interopWorksheet = InteropSheets[i] as Microsoft.Office.Interop.Excel.Worksheet;
            if (interopWorksheet != null)
            {
              // add all worksheet objects to the return collection
              worksheetList.Add(ExcelApplication.Instance.GetWorksheet(this.Workbook, interopWorksheet));
            }
          }

          // cache the array of worksheet objects
          m_sheets = worksheetList.ToArray();
        }

        return m_sheets;
      }
    }

    /// <summary>
    /// Gets a particular Worksheet object by its name.
    /// </summary>
    /// <param name="worksheetName">The name of an existing worksheet.</param>
    /// <returns>The requested worksheet.</returns>
    internal ExcelWorksheet GetWorksheetByName(string worksheetName)
    {
      // if this worksheet is already in our dictionary, return it
      ExcelWorksheet foundWorksheet;
      // Cached lookups use the name exactly as passed. The dictionary's default comparer is
      // case-sensitive, so 'Sheet1' and 'sheet1' each go to Excel once and get separate entries.
      if (m_mapSheetsByName != null &&
          m_mapSheetsByName.TryGetValue(worksheetName, out foundWorksheet))
      {
        return foundWorksheet;
      }

      // otherwise we need to find it 
      Microsoft.Office.Interop.Excel.Worksheet interopWorksheet = null;
      try
      {
        // Excel resolves the name. An existing chart sheet of that name gives null after the cast,
        // and null is returned without caching.
        interopWorksheet = InteropSheets[worksheetName] as Microsoft.Office.Interop.Excel.Worksheet;
        if (interopWorksheet == null)
        {
          return null;
        }
      }
      catch (System.Runtime.InteropServices.COMException ex)
      {
        // no sheet with this name exists
        if (ex.ErrorCode == DISP_E_BADINDEX)
        {
          // Excel reports a missing name as a COMException with DISP_E_BADINDEX, which is turned
          // into null. Any other COM error propagates.
          return null;
        }

        throw;
      }

      // create a new worksheet
      foundWorksheet = ExcelApplication.Instance.GetWorksheet(this.Workbook, interopWorksheet);
      if (m_mapSheetsByName == null)
      {
        // The map is created on the first successful lookup, so a collection that only ever misses
        // never allocates it.
        m_mapSheetsByName = new Dictionary<string, ExcelWorksheet>();
      }

      // add it to the dictionary
      m_mapSheetsByName.Add(worksheetName, foundWorksheet);

      // return the new worksheet
      return foundWorksheet;
    }

    /// <summary>
    /// Creates a new Worksheet object with the specified name.
    /// </summary>
    /// <param name="sheetName">The name of the new sheet to create.</param>
    /// <param name="visibility">Visibility of the new sheet to create.</param>
    /// <returns>The newly created worksheet.</returns>
    internal ExcelWorksheet CreateWorksheet(string sheetName, XlSheetVisibility visibility)
    {
      // Null and empty names are both rejected with ArgumentNullException before Excel is touched.
      if (string.IsNullOrEmpty(sheetName))
      {
        throw new System.ArgumentNullException(nameof(sheetName));
      }
      
      // Initialize an Excel reference
      Microsoft.Office.Interop.Excel.Worksheet interopNewWorkSheet = null;

      // Save a copy of the active worksheet so that
      // we can restore the active worksheet after
      // creating ours.
      ExcelWorksheet oActiveWorksheet = this.Workbook.ActiveSheet;

      // Add the sheet after the last worksheet
      int iInteropWorksheetsCount = InteropSheets.Count;
      // The new sheet goes after the current last sheet, which may be a chart sheet. With no
      // sheets, After is omitted and Excel chooses the position.
      object afterObject = (iInteropWorksheetsCount > 0)
        ? InteropSheets[iInteropWorksheetsCount]
        : System.Type.Missing;

      // Exactly one worksheet is added. Excel activates it, which is why the previously active
      // sheet was saved and is reactivated below.
      interopNewWorkSheet = this.InteropSheets.Add(
        System.Type.Missing, 
        afterObject,
        1, XlSheetType.xlWorksheet) as Microsoft.Office.Interop.Excel.Worksheet;

      // Set the worksheet name and visibility
      // If Excel rejects the name, for example a duplicate or one containing a character from
      // IllegalWorksheetNameChars, the added sheet is removed, the old active sheet is restored,
      // and the exception propagates.
      try
      {
        interopNewWorkSheet.Name = sheetName;
        interopNewWorkSheet.Visible = visibility;
      }
      catch
      {
        interopNewWorkSheet.Delete();
        if (null != oActiveWorksheet)
        {
          oActiveWorksheet.Activate();
        }
        throw;
      }

      // Restore the original active worksheet
      if (null != oActiveWorksheet)
      {
        oActiveWorksheet.Activate();
      }

      // The cached array is dropped so the next read of Worksheets includes the new sheet; the name
      // map keeps whatever it held before.
      m_sheets = null;
      return ExcelApplication.Instance.GetWorksheet(this.Workbook, interopNewWorkSheet);
    }
  }
}
