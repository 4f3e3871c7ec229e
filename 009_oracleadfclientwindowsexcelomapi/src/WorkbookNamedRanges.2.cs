/*
 * Looks up, creates, replaces and deletes a workbook's named ranges through the interop Names
 * collection, which is fetched once and then cached. The indexer wraps the interop lookup in
 * SafeRCWHandler.CreateRCW so it runs on the main thread, and turns the COM error it treats as a
 * missing name into null. Find builds on the indexer and removes names whose range no longer
 * resolves. DeleteWorksheetNamedRanges collects matching names first and deletes them in a second
 * pass. Creation tries the user-specific A1 address first and falls back to the raw address.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.excel.om.api.threading;
using Excel = Microsoft.Office.Interop.Excel;

namespace oracle.adf.client.windows.excel.om.api
{
  internal sealed class WorkbookNamedRanges
  {
    internal WorkbookNamedRanges(ExcelWorkbook workbook)
    {
      Workbook = workbook;
    }

    ExcelWorkbook Workbook { get; set; }

    Excel.Names InteropNames
    {
      get
      {
        // Read once on first use; later lookups reuse the same interop Names object.
        if (m_interopNames == null)
        {
          m_interopNames = Workbook.InteropWorkbook.Names;
        }
        return m_interopNames;
      }
    }

    static readonly Object NA = System.Type.Missing;
    Excel.Names m_interopNames;

    /// <summary>
    /// Returns the named range with the given name.
    /// </summary>
    /// <returns>ExcelNamedRange abject associated with the Excel.Range.</returns>
    ExcelNamedRange this[string name]
    {
      get
      {
        ExcelNamedRange namedRange;

        try
        {
          namedRange = null;

          SafeRCWHandler.CreateRCW(
            delegate()
            {
              // An unknown name surfaces as a COMException, which the catch below turns into null.
              namedRange = new ExcelNamedRange(name, this.InteropNames.Item(name, NA, NA));
            }
          );

          return namedRange;
        } 
        catch (COMException x)
        {
          //
          // This Excel named range doesn't exist.
          //
          if (x.ErrorCode == -2146827284 /* 0x800A03EC */)
          {
            // Range does not exist; return null.
            return null;
          }

          // Rethrow for all other failures.
          throw;
        }
      }
    }

    /// <summary>
    /// Searches current worksheet for named range equal to rangeName.
    /// </summary>
    /// <param name="rangeName">Excel named range name.</param>
    /// <returns>The associated ExcelNamedRange or null if it doesn't exist.</returns>
    internal ExcelNamedRange Find(string rangeName)
    {
      // Returns null both when the name is absent and when it refers to a range that no longer
      // resolves; in the second case the name is also deleted.
      ExcelNamedRange namedRange = this[rangeName];
      
      if (namedRange == null)
      {
        return null;
      }

      // First see if the named range is valid.
      if (namedRange.GetRange() == null)
      {
        // If the named range is invalid, then delete it (accident recovery).
        namedRange.Delete();
        return null;
      }

      return namedRange;
    }

    internal void DeleteNamedRange(string name)
    {
      if (name == null)
        throw new ArgumentNullException("name");

      Logger.CommonLogger.LogVerbose("Deleting named range: {0}", name);

      // A missing name is only logged, so deleting the same name twice does not fail.
      ExcelNamedRange namedRange = this[name];

      if (namedRange != null)
      {
        namedRange.Delete();
      }
      else
      {
        Logger.CommonLogger.LogVerbose("The named range, '{0}', does not exist.", name);
      }
    }

    internal void DeleteWorksheetNamedRanges(ExcelWorksheet sheet)
    {
      // Names are gathered first and deleted after the loop, because deleting while walking the
      // collection by index would shift the indices still to be visited.
      List<string> namedRangeNames = new List<string>();

      try
      {
        Excel.Names names = this.InteropNames;
        // The Names collection is indexed from 1, and Count is re-read on every pass.
        for (int i = 1; i <= names.Count; i++)
        {
          Excel.Name interopName = (Excel.Name)names.Item(i, NA, NA);
          string name = interopName.Name;
          ExcelNamedRange namedRange = new ExcelNamedRange(name, interopName);
          ExcelRange rng = namedRange.GetRange();
          if (rng != null && rng.Worksheet == sheet)
          {
            namedRangeNames.Add(name);
          }
        }
      }
      catch (COMException exc)
      {
        // A COM failure part way through the scan is logged, and the names collected before it are
        // still deleted.
        Logger.CommonLogger.LogError(exc, "Unexpected: exception while querying named ranges");
      }

      foreach (string name in namedRangeNames)
      {
        DeleteNamedRange(name);
      }
    }

    internal ExcelNamedRange CreateOrUpdateNamedRange(ExcelRange range, string name, bool visible)
    {
      if (range == null)
        throw new ArgumentNullException("range");
      // Empty names are rejected along with null, both with ArgumentNullException.
      if (string.IsNullOrEmpty(name))
        throw new ArgumentNullException("name");

      string sheetName = range.Worksheet.Name;
      string address = range.AbsoluteAddress;
      // The sheet's absolute address is converted to the user-specific A1 form before it is used
      // in the reference formula.
      string a1range = ExcelRangeStringUtils.GetUserSpecificA1String(address);

      try
      {
        return CreateOrUpdateNamedRange(name, sheetName, a1range, visible);
      }
      catch (COMException ex)
      {
        // handle case where regional settings have changed since this ADFDI 
        // session was started in Excel (via productivity app launch)....
        const int XL_E_NAME = -2146827284; // 0x800A03EC
        // The retry with the raw address happens only when conversion changed the address; if both
        // forms are equal the same call would fail again, so the error is rethrown.
        if (ex.ErrorCode == XL_E_NAME && a1range != address)
        {
          return CreateOrUpdateNamedRange(name, sheetName, address, visible);
        }

        throw;
      }
    }

    ExcelNamedRange CreateOrUpdateNamedRange(string name, string sheetName, string a1Range, bool visible)
    {
      // Excel's Names.Add redefines an existing name, so this one call both creates and updates.
      string refersToFormula = ExcelRangeStringUtils.CreateRangeRefFormula(sheetName, a1Range);

      ExcelNamedRange finalNamedRange = null;
      // The Add call runs through CreateRCW, and its result is passed out through the captured
      // local.
      SafeRCWHandler.CreateRCW(
            delegate()
            {
              Excel.Name interopName = this.InteropNames.Add(
                  name,
                  refersToFormula,
                  visible,
                  NA,
                  NA,
                  NA,
                  NA,
                  NA,
                  NA,
                  NA,
                  NA);

              finalNamedRange = new ExcelNamedRange(name, interopName);
            }
         );
      return finalNamedRange;
    }
  }
}
