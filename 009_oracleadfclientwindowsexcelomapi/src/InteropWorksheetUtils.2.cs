/*
 * Checks a requested worksheet name before a rename. GetLegalSheetName strips characters listed in
 * ExcelWorksheet.IllegalWorksheetNameChars, removes one leading and one trailing apostrophe, and
 * truncates to 31 characters. TryNormalizeWorksheetName rejects the result if it is empty, the
 * reserved name History, the sheet's current name, or a name another sheet in the workbook already
 * uses. The ref argument is overwritten only when the method returns true.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using JetBrains.Annotations;
using oracle.adf.client.windows.common.logging;

namespace oracle.adf.client.windows.excel.om.api
{
    internal static class InteropWorksheetUtils
    {
        private const string HistorySheetName = "History";
        private const int MaxSheetNameLength = 31;

        internal static bool TryNormalizeWorksheetName([NotNull]ExcelWorksheet worksheet,
            [NotNull] ref string requestedName)
        {
            // Null or empty input throws instead of returning false, unlike every other rejection
            // below.
            if (String.IsNullOrEmpty(requestedName))
            {
                throw new ArgumentException("requestedName is empty or null");
            }

            string finalName = GetLegalSheetName(requestedName);

            // if the requested name had no valid characters we don't change the name.
            if (String.IsNullOrEmpty(finalName))
            {
                Logger.CommonLogger.LogVerbose("The requested name did not contain any valid characters. The "
                                               + "worksheet name was not changed.");
                return false;
            }

            // The reserved-name check ignores case, so "HISTORY" or "history" is refused too.
            if (HistorySheetName.Equals(finalName, StringComparison.OrdinalIgnoreCase))
            {
                Logger.CommonLogger.LogVerbose(
                    "The requested name evaluated to the reserved word '{0}'. The worksheet name was not changed.",
                    HistorySheetName);
                return false;
            }

            if (!finalName.Equals(requestedName))
            {
                Logger.CommonLogger.LogVerbose(
                    "The requested worksheet name was altered to comply with Excel requirements. Requested: {0}; Final: {1}",
                    requestedName, finalName);
            }
            
            string currentSheetName = worksheet.Name;
            // This comparison is ordinal and case-sensitive, so a change that only alters letter
            // case moves on to the duplicate-name lookup.
            if (finalName.Equals(currentSheetName))
            {
                // no change necessary
                return false;
            }

            //It's a new name, we need to see if it's currently being used by another sheet in the workbook.
            //Trying to set it would result in a COM exception.  Check first and only rename if the name is unused.
            //Note:  If the requested name was already in use, the workbook will append a counter on the name.
            if (worksheet.Workbook.GetWorksheetByName(finalName) != null)
            {
                Logger.CommonLogger.LogVerbose(
                    "The requested worksheet name already exists in this workbook. Requested: {0}.", finalName);
                return false;
            }

            requestedName = finalName;
            return true;
        }

        [NotNull]
        private static string GetLegalSheetName([NotNull]string name)
        {
            StringBuilder b = new StringBuilder();

            int indexNotFound = -1;
            int tail = 0;
            int currentCut;
            // Each pass appends the text between the previous cut and the next illegal character,
            // then moves tail past that character. Example, if '*' is in the illegal set: "ab*cd"
            // appends "ab", sets tail to 3, finds no further match, and the remainder "cd" is
            // added below, giving "abcd".
            while (indexNotFound != (currentCut = name.IndexOfAny(ExcelWorksheet.IllegalWorksheetNameChars, tail)))
            {
                b.Append(name.Substring(tail, currentCut - tail));
                tail = currentCut + 1;
            }

            // add remainder
            if (0 == tail)
            {
                // first time through
                b.Append(name);
            }
            else if (tail < name.Length)
            {
                // When the last character was illegal, tail equals the length and nothing more is
                // appended.
                b.Append(name.Substring(tail, name.Length - tail));
            }

            // 5.1.012 - added code to disallow initial and trailing '  
            // it seems that initial ' is not allowed by excel...  remove it 
            // if present.
            if (b.Length > 0 && b[0] == '\'')
            {
                // Only one leading apostrophe is removed; a name such as "''x" keeps its second
                // one.
                b.Remove(0, 1);
            }
            
            //If it's too long, truncate it
            if (b.Length > MaxSheetNameLength)
            {
                // Truncation runs before the trailing-apostrophe check, so a cut that leaves an
                // apostrophe at the new end is still removed.
                b.Length = MaxSheetNameLength;
            }
            
            // Excel doesn't allow a trailing quote and complains about it when you attempt to add it.  Anecdotal
            //  evidence suggested a conversion error occurred when this scenario was encountered, so Excel was at fault.
            //  However, we can't replicate the problem in any Excel version we've tested, including 2013 (even though
            //  anecdotal evidence suggested this situation occurred in versions 2007 and 2010).
            // Even so, attempting to add a worksheet with a trailing quote raises the exception the following exception:
            //  "Exception from HRESULT: 0x800A03EC"
            // ref bug#19272714 where we've saved copies of workbooks from Excel 2007 with trailing quote sheet names, but
            //  even so we didn't address this in code even though our repro given in that bug fails.
            // Since we don't meaningfully know, we go ahead with this given the anecdotal evidence.
            int len = b.Length;
            if (len > 0 && b[len - 1] == '\'')
            {
                b.Remove(len - 1, 1);
            }
            
            // The result can be empty, for example when every character was illegal; the caller
            // then leaves the name unchanged.
            return b.ToString();
        }
    }
}
