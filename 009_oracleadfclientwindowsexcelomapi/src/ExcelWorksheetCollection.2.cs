using System;
using System.Collections.Generic;
using c = oracle.adf.client.windows.common;
using l = oracle.adf.client.windows.common.logging;
using m = Microsoft.Office.Interop.Excel;
using rcw = oracle.adf.client.windows.excel.om.api.threading;

namespace oracle.adf.client.windows.excel.om.api
{
    /// <summary>
    /// Gives access to the worksheets of a workbook.
    /// </summary>
    internal sealed class ExcelWorksheetCollection
    {
        private ExcelWorkbook Workbook { get; set; }

        private ExcelApplication Application { get { return Workbook.Application; } }

        private m.Sheets InteropSheets { get { return Workbook.InteropWorkbook.Worksheets; } }

        // =============== internal methods ==============

        internal ExcelWorksheetCollection(ExcelWorkbook owner)
        {
            Workbook = owner;
        }

        // =============== internal properties ==============

        /// <summary>
        /// Gets the worksheets of the workbook.
        /// </summary>
        internal ExcelWorksheet[] Worksheets
        {
            get
            {
                m.Sheets sheets = InteropSheets;
                int count = sheets.Count;
                List<ExcelWorksheet> worksheets = new List<ExcelWorksheet>(count);

                for (int i = 1; i <= count; i++)
                {
                    m.Worksheet worksheet = sheets[i] as m.Worksheet;
                    if (worksheet != null)
                    {
                        worksheets.Add(Application.GetWorksheet(Workbook, worksheet));
                    }
                }
                return worksheets.ToArray();
            }
        }

        /// <summary>
        /// Returns the worksheet with the given name, or null if there is no such worksheet.
        /// </summary>
        /// <param name="worksheetName"></param>
        /// <returns></returns>
        internal ExcelWorksheet GetWorksheetByName(string worksheetName)
        {
            m.Worksheet sct = null;
            try
            {
                sct = InteropSheets[worksheetName] as m.Worksheet;
                if (sct == null)
                {
                    return null; // not a worksheet
                }
            }
            catch (System.Runtime.InteropServices.COMException com)
            {
                if (com.ErrorCode == -2147352565)
                {
                    return null; // no such sheet, name not found
                }
                throw;
            }
            return Application.GetWorksheet(Workbook, sct);
        }

        internal ExcelWorksheet CreateWorksheet(string sheetName, m.XlSheetVisibility visibility)
        {
#pragma warning disable S2696
            ExcelWorksheet worksheet = null;
            // Suppress Sonar rule S2696 as this local range variable gets assigned in the lambda expression
            // and it's still visible in the outside scope
            Workbook.InvokeWithWorkbookActive(
            () =>
            {
                object activeSheet = null;
                rcw.SafeRCWHandler.CreateRCW(() =>
                {
                    activeSheet = Workbook.InteropWorkbook.ActiveSheet;
                });
                try
                {
                    rcw.SafeRCWHandler.CreateRCW(() =>
                    {
                        worksheet = DoCreateWorksheet(sheetName, visibility);
                    });
                }
                finally
                {
                    Application.RestoreActiveWorksheet(activeSheet);
                }
            });
            return worksheet;
#pragma warning restore S2696
        }

        private ExcelWorksheet DoCreateWorksheet(string sheetName, m.XlSheetVisibility visibility)
        {
            m.Worksheet interopSheet = null;
            var sheets = InteropSheets;
            var count = sheets.Count;
            object move = (count > 0) ? sheets[count] : Type.Missing;

            l.Logger.CommonLogger.LogVerbose("Adding new worksheet. Name: {0}", sheetName);
            interopSheet = sheets.Add(Type.Missing, move, 1, m.XlSheetType.xlWorksheet) as m.Worksheet;
            // A name that Excel rejects removes the added sheet again before the exception propagates.
            try
            {
                if (sheetName != null)
                {
                    interopSheet.Name = sheetName;
                }
                interopSheet.Visible = visibility;
            }
            catch
            {
                interopSheet.Delete();
                throw;
            }

            return Application.GetWorksheet(Workbook, interopSheet);
        }
    }
}
