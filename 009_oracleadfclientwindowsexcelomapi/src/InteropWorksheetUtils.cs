/*
 * Turns a requested worksheet name into one that Excel accepts and checks that it can be applied
 * to a given sheet. TryNormalizeWorksheetName cleans the name through GetLegalSheetName, then
 * rejects an empty result, the reserved name History, the sheet's current name and any name
 * already used in the workbook. It writes back into its ref argument only when every check passes.
 */
using Microsoft.Office.Interop.Excel;
using oracle.adf.client.windows.common.logging;

namespace oracle.adf.client.windows.excel.om.api
{
    internal static class InteropWorksheetUtils
    {
        /// <summary>
        /// Returns true and updates requestedName only when the cleaned name is non-empty, is not
        /// History in any casing, differs from the current name and is unused; on every false path
        /// the ref argument keeps the caller's text. Null or empty input throws ArgumentException.
        /// </summary>
        internal static bool TryNormalizeWorksheetName(ExcelWorksheet worksheet, ref string requestedName)
        {
            if (string.IsNullOrEmpty(requestedName))
            {
                throw new System.ArgumentException("requestedName is empty or null");
            }

            string normalizedName = GetLegalSheetName(requestedName);

            if (string.IsNullOrEmpty(normalizedName))
            {
                Logger.CommonLogger.LogVerbose("The requested name did not contain any valid characters. The worksheet name was not changed.");
                return false;
            }

            if ("History".Equals(normalizedName, System.StringComparison.OrdinalIgnoreCase))
            {
                Logger.CommonLogger.LogVerbose("The requested name evaluated to the reserved word '{0}'. The worksheet name was not changed.", "History");
                return false;
            }

            if (!normalizedName.Equals(requestedName))
            {
                Logger.CommonLogger.LogVerbose("The requested worksheet name was altered to comply with Excel requirements. Requested: {0}; Final: {1}", requestedName, normalizedName);
            }

            string currentName = worksheet.Name;
            // This comparison is ordinal and case-sensitive, so a name that differs from the
            // current one only in casing passes this check.
            if (normalizedName.Equals(currentName))
            {
                // this is a valid no-op
                return false;
            }

            if (worksheet.Workbook.GetWorksheetByName(normalizedName) != null)
            {
                Logger.CommonLogger.LogVerbose("The requested worksheet name already exists in this workbook. Requested: {0}.", normalizedName);
                return false;
            }

            requestedName = normalizedName;
            return true;
        }

        /// <summary>
        /// Drops every character found in ExcelWorksheet.IllegalWorksheetNameChars, removes one
        /// leading apostrophe, cuts the result to 31 characters, then removes one trailing
        /// apostrophe. Trimming before the trailing check means an apostrophe landing in position
        /// 31 is removed, leaving 30 characters; "'Budget'" becomes "Budget".
        /// </summary>
        private static string GetLegalSheetName(string name)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            int startIndex = 0;

            int next = name.IndexOfAny(ExcelWorksheet.IllegalWorksheetNameChars, startIndex);
            while (-1 != next)
            {
                sb.Append(name.Substring(startIndex, next - startIndex));
                startIndex = next + 1; // next points at char that has been replaced

                next = name.IndexOfAny(ExcelWorksheet.IllegalWorksheetNameChars, startIndex);
            }

            // startIndex is still 0 only when no illegal character was found, so the name is
            // copied whole; when the last character was illegal, startIndex equals the length and
            // nothing remains to append.
            if (0 == startIndex)
            {
                sb.Append(name);
            }
            else if (startIndex < name.Length)
            {
                sb.Append(name.Substring(startIndex, name.Length - startIndex));
            }

            if (sb.Length > 0 && '\'' == sb[0])
            {
                sb.Remove(0, 1);
            }

            if (sb.Length > 31)
            {
                sb.Length = 31;
            }

            int len = sb.Length;
            if (len > 0 && '\'' == sb[len - 1])
            {
                sb.Remove(len - 1, 1);
            }

            return sb.ToString();
        }

        [System.Diagnostics.Conditional("DEBUG")]
        internal static void AssertVstoWorksheetValid(Microsoft.Office.Tools.Excel.Worksheet vstoWorksheet)
        {
        }

        private static bool IsVstoWorksheetValid(Microsoft.Office.Tools.Excel.Worksheet vstoWorksheet)
        {
            // Verify vstoWorksheet is still valid by get a property on it
            // Unfortunately we cannot directly check whether the instance handle is
            // valid so we have to rely on a more expensive heuristic (invoking the function).
            try
            {
                // Any exception, not only a COM error, counts as an invalid worksheet.
                return null != vstoWorksheet.Application;
            }
            catch
            {
                return false;
            }
        }
    }
}
