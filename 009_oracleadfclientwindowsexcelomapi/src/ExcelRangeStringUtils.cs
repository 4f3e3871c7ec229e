/*
 * Converts between 1-based sheet row and column indexes and A1-style address text in both
 * directions, and builds and splits sheet reference formulas. Builders such as GetRangeString go
 * through GetA1CellString, GetA1RowString and GetA1ColumnString, which check indexes through
 * ExcelWorksheet and use ColumnString for the letters. Parsers go the other way, through
 * TryParseA1AreaString, TryParseA1CellString, TryParseRow and TryParseColumn. Lists of areas are
 * joined and split with the application's list separator, and CombineRangeStrings packs them into
 * strings no longer than MaxRangeAddressLength. Every member is static and holds no state.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Excel = Microsoft.Office.Interop.Excel;

namespace oracle.adf.client.windows.excel.om.api
{
    /// <summary>
    /// methods for handling A1-style range strings such as "A1:C3", or "OtherSheetName!$B$5:$B$10".
    /// </summary>
    public static class ExcelRangeStringUtils
    {
        /// <summary>
        /// ':' joins the two corners of one area, as in "A1:C3"; the areas of a multi-area list are
        /// joined by the application's list separator instead.
        /// </summary>
        private const string ExcelRangeSeparator = ":";
        private const string ColChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        private const char FirstColChar = 'A';
        private const char LastColChar = 'Z';
        /// <summary>
        /// There are 26 one-letter column names and 676 (26 * 26) two-letter ones, so 702 (26 +
        /// 676) names run up to ZZ. ColumnString and TryParseColumn use these bounds for the
        /// bijective base-26 letter scheme.
        /// </summary>
        private const int AtoZ = 26;
        private const int AAtoZZ = 676;
        private const int AtoZZ = 702;
        private const char AbsolutePrefix = '$';
        private const char FormulaEquals = '=';
        private const char FormulaSingleQuote = '\'';
        private const char SheetDelimiter = '!';
        private const char WorkbookBeginQuote = '\'';
        private const char WorkbookEndQuote = '\'';
        private const char WorkbookBegin = '[';
        private const char WorkbookEnd = ']';
        /// <summary>
        /// This is the longest address text that GetRangeString (when truncating) and
        /// CombineRangeStrings put into one string; longer lists are cut or split.
        /// </summary>
        internal const int MaxRangeAddressLength = 255;
        internal const int MaxAreaAddressLength = 23;
        /// <summary>
        /// ParseRangeRefFormula treats a formula that is this text, or ends with it, as having no
        /// address.
        /// </summary>
        private const string FormulaMissing = "#REF!";

        /// <summary>
        /// Split a range string containing discontinguous ranges into an array of A1 strings, each describing
        /// a contiguous range within the arg range.
        /// </summary>
        /// <param name="a1Range">A1 range string containing zero or more ranges</param>
        /// <returns>A1 strings, each describing a contiguous range</returns>
        public static string[] SplitA1Range(string a1Range)
        {
            // An empty string is rejected the same way as null.
            if (String.IsNullOrEmpty(a1Range))
            {
                throw new ArgumentNullException("a1Range");
            }

            // The split uses the application's list separator rather than a fixed character.
            // StringSplitOptions.None keeps empty pieces, so with ',' as the separator "A1,,B2"
            // yields three entries and the middle one is empty.
            return a1Range.Split(new string[] { ExcelApplication.Instance.ListSeparator }, StringSplitOptions.None);
        }

        /// <summary>
        /// Re-emits each area of a1Areas in normal form, relative or absolute as 'absolute' says,
        /// and joins them with the list separator; an area that TryParseA1AreaString rejects
        /// throws. Example with ',' and absolute=true: {"a1", "B2:C3"} becomes "$A$1,$B$2:$C$3".
        /// With truncate set, the first area that would push the text past MaxRangeAddressLength
        /// ends the loop, which drops it and every later area. The first area is always kept,
        /// whatever its length.
        /// </summary>
        internal static String GetRangeString(bool absolute, string[] a1Areas, bool truncate)
        {
            if (a1Areas == null || a1Areas.Length == 0)
            {
                throw new ArgumentNullException("a1Areas");
            }

            StringBuilder bldr = new StringBuilder();

            int startRow, startCol, endRow, endCol;
            
            foreach (string a1Area in a1Areas)
            {
                if (!TryParseA1AreaString(a1Area, out startRow, out startCol, out endRow, out endCol))
                {
                    throw new ArgumentException("invalid area string: " + a1Area);
                }
                // Parsing and then rebuilding normalizes case, '$' marks and one-cell pairs, so
                // "b2:b2" comes back as "B2".
                String stra1 = GetRangeString(absolute, startRow, startCol, endRow, endCol);

                if (bldr.Length > 0)
                {
                    // subsequent ranges are prefixed with a range separator
                    if (truncate && (bldr.Length + ExcelApplication.Instance.ListSeparator.Length + stra1.Length) > MaxRangeAddressLength)
                    {
                        break;
                    }
                    bldr.Append(ExcelApplication.Instance.ListSeparator);
                }

                bldr.Append(stra1);
            }

            return bldr.ToString();
        }

        /// <summary>
        /// Returns the column letters from ColumnString, with a '$' prefix when absolute. The index
        /// is checked first, so ColumnString only receives indexes that the worksheet check
        /// accepts.
        /// </summary>
        private static String GetA1ColumnString(bool absolute, int iCol)
        {
            ExcelWorksheet.ValidateSheetColumnArg("iCol", iCol);

            if (absolute)
            {
                return AbsolutePrefix + ColumnString(iCol);
            }
            else
            {
                return ColumnString(iCol);
            }
        }

        /// <summary>
        /// Returns the decimal row number, with a '$' prefix when absolute, after the worksheet's
        /// row check.
        /// </summary>
        private static String GetA1RowString(bool absolute, int iRow)
        {
            ExcelWorksheet.ValidateSheetRowArg("iRow", iRow);

            if (absolute)
            {
                return AbsolutePrefix + iRow.ToString();
            }
            else
            {
                return iRow.ToString();
            }
        }

        /// <summary>
        /// get a string that describes a single cell in A1-style notation.
        /// </summary>
        /// <remarks>iRow and iCol are 1-based.  for example position A1 = iRow=1, iCol=1</remarks>
        /// <param name="absolute">absolute addressing; 'true' for '$A$3', 'false' for 'A3'</param>
        /// <param name="iRow">1-based row</param>
        /// <param name="iCol">1-based column</param>
        /// <returns>A1-formatted string that describes cell in 'absolute' form</returns>
        public static String GetA1CellString(bool absolute, int iRow, int iCol)
        {
            ExcelWorksheet.ValidateSheetRowArg("iRow", iRow);
            ExcelWorksheet.ValidateSheetColumnArg("iCol", iCol);

            // Example: absolute=true with iRow=3 and iCol=28 gives "$AB$3"; absolute=false gives
            // "AB3".
            return GetA1ColumnString(absolute, iCol) + GetA1RowString(absolute, iRow);
        }

        /// <summary>
        /// get a relative A1 string that describes a single cell.
        /// </summary>
        /// <remarks>A shortcut for GetA1CellString(absolute=false, iRow, iColumn)</remarks>
        /// <param name="iRow">1-based row</param>
        /// <param name="iColumn">1-based column</param>
        /// <returns></returns>
        public static string GetA1CellString(int iRow, int iColumn)
        {
            return GetA1CellString(false, iRow, iColumn);
        }

        /// <summary>
        /// Try to parse an A1-notation string into absolute or relative Excel row and column indexes.
        ///
        /// If successful, the method returns 'true' and sets the out arguments.
        /// If not, the method returns 'false' and sets 'a1row' and 'a1col' to zero.
        /// </summary>
        /// <remarks>If 'true' is returned, out arg 'a1row' and 'a1col' are 1-based indexes</remarks>
        /// <param name="a1">worksheet cell's a1-row and a1-column</param>
        /// <param name="iSheetRow">sheet row index</param>
        /// <param name="iSheetCol">sheet column index</param>
        public static bool TryParseA1CellString(String a1, out int iSheetRow, out int iSheetCol)
        {
            // The outs are zeroed first, so the returns that happen before the row is parsed leave
            // both at 0.
            iSheetRow = 0;
            iSheetCol = 0;

            if (String.IsNullOrEmpty(a1))
            {
                return false;
            }

            // translate "A1" into "$A$1"
            //            "$A1" into "$A$1"
            //            "A$1" into "$A$1"
            //            "AA9" into "$AA$9"

            // find row, marks position of first row integer
            int rowOffset = 0;
            // A leading '$' marks an absolute column, and rowOffset then points at the first
            // column letter.
            if (a1[0] == AbsolutePrefix)
            {
                rowOffset += 1;
            }

            // The search starts at rowOffset + 1, so at least one character must come before the
            // first digit. A bare "12" or "$12" gets through here but then fails in the column
            // step, because "1" is not a letter.
            int mark = (rowOffset + 1 > a1.Length) ? -1 : a1.IndexOfAny(RowChars, rowOffset + 1);
            if (mark < 0)
            {
                return false;
            }

            // Everything from the first digit to the end must parse as the row number, so trailing
            // text such as "A1B" fails.
            if (!TryParseRow(a1.Substring(mark), out iSheetRow))
            {
                return false;
            }

            // skip backwards past any absolute prefix before the number;  "$7";  deal with the case where
            // "$" is erroneously before the number
            if (a1[mark - 1] == AbsolutePrefix)
            {
                mark--;
            }

            // Column letters are upper-cased here, so "b5" parses like "B5"; TryParseColumn itself
            // accepts only 'A' to 'Z'.
            if (!TryParseColumn(a1.Substring(rowOffset, (mark - rowOffset)).ToUpper(), out iSheetCol))
            {
                return false;
            }

            return true;  // 'a1' is a valid cell address string
        }

        /// <summary>
        /// Converts a 1-based column index to letters in bijective base 26, which has no zero
        /// digit. After the decrement, 0..25 give one letter, the next 676 give two and the rest
        /// give three. Example 28: 27 - 26 = 1, giving ColChars[0] and ColChars[1], "AB". Example
        /// 16384: 16383 - 702 = 15681, and 15681 / 676 is 23 with 133 left; 133 = 5 * 26 + 3,
        /// giving "XFD". The index must be at least 1, which GetA1ColumnString checks before
        /// calling.
        /// </summary>
        private static String ColumnString(int iColumn)
        {
            iColumn--;

            if (iColumn < AtoZ)
            {
                return new String(ColChars[iColumn], 1);
            }
            else if (iColumn < AtoZZ)
            {
                iColumn -= AtoZ;
                char ch1 = ColChars[iColumn / AtoZ];
                char ch2 = ColChars[iColumn % AtoZ];

                return new String(new char[] { ch1, ch2 });
            }
            else
            {
                iColumn -= AtoZZ;
                char ch1 = ColChars[iColumn / AAtoZZ];
                iColumn %= AAtoZZ;
                char ch2 = ColChars[iColumn / AtoZ];
                char ch3 = ColChars[iColumn % AtoZ];

                return new String(new char[] { ch1, ch2, ch3 });
            }
        }

        /// <summary>
        /// Parse the two A1-address strings as a rectangle bounded by two cell addresses or ranges.
        /// </summary>
        /// <param name="areaA1">
        /// A string that refers to an area of the worksheet.
        /// This can take the form of a cell-address to indicate a single cell, a range-address such as
        /// "A3:B9" to indicate 7 rows by 2 columns, a row reference "3:3" to indicate an entire row,
        /// or a column reference "B:B" to refer to an entire column.
        /// </param>
        /// <param name="iOriginRow">If successful, receives the origin row's sheet index.  Otherwise 0.</param>
        /// <param name="iOriginCol">If successful, receives the origin column's sheet index.  Otherwise 0.</param>
        /// <param name="iExtentRow">If successful, receives the extent row's sheet index.  Otherwise 0.</param>
        /// <param name="iExtentCol">If successful, receives the extent column's sheet index.  Otherwise 0.</param>
        /// <returns>true upon success, false if 'a1Range' is in an unrecognized format</returns>
        internal static bool TryParseA1AreaString(
            string areaA1, 
            out int iOriginRow, out int iOriginCol, out int iExtentRow, out int iExtentCol)
        {
            iOriginRow = 0;
            iOriginCol = 0;
            iExtentRow = 0;
            iExtentCol = 0;

            if (String.IsNullOrEmpty(areaA1))
            {
                return false;
            }

            // Splitting on ':' gives one part for a single cell and two for a pair; more than two
            // parts are rejected. The first part's shape then picks the form. No digit means whole
            // columns ("B:D"). A digit in first place, after an optional '$', means whole rows
            // ("3:5"). Anything else is a cell pair ("A3:B9").
            string[] cells = areaA1.Split(ExcelRangeSeparator.ToCharArray());
            if (cells.Length > 2)
            {
                // the area has too many range separators
                return false;
            }

            string next_cell = cells[0];

            if (cells.Length == 1)
            {
                // it's a single-cell address
                if (!TryParseA1CellString(next_cell, out iOriginRow, out iOriginCol))
                {
                    return false;
                }

                // A single cell is an area whose extent equals its origin; for example "C4" gives
                // 4, 3, 4, 3.
                iExtentRow = iOriginRow;
                iExtentCol = iOriginCol;
                return true;
            }

            //
            // the area has two cells - find begin and end positions
            //
            if (String.IsNullOrEmpty(next_cell))
            {
                return false;
            }

            // "$A$9:..." -> 1, "A9:..." -> 0
            int markPos = 0;
            // In the two-part forms a leading '$' is skipped before the first digit is sought, so
            // "$7:$11" is read the same as "7:11".
            if (next_cell[0] == AbsolutePrefix)
            {
                markPos += 1;
            }
            int mark = next_cell.IndexOfAny(RowChars, markPos);

            if (mark < 0)
            {
                // the first cell in the pair is a column of characters - i.e. the area takes the form "A:F"
                if (!TryParseColumn(next_cell.Substring(markPos).ToUpper(), out iOriginCol))
                {
                    return false;
                }

                // get the next cell
                next_cell = cells[1];
                // The second part must not be empty, so "A:" fails here.
                if (String.IsNullOrEmpty(next_cell))
                {
                    return false;
                }

                markPos = 0;
                if (next_cell[0] == AbsolutePrefix)
                {
                    markPos += 1;
                }

                // that cell must be another column of characters (or else the area is invalid)
                if (!TryParseColumn(next_cell.Substring(markPos).ToUpper(), out iExtentCol))
                {
                    return false;
                }

                if (iExtentCol < iOriginCol)
                {
                    return false;
                }

                // A whole-column reference spans every sheet row, 1 through 1048576.
                // GetRangeString tests for the same bounds when it writes "B:D" back out.
                iOriginRow = 1;
                iExtentRow = ExcelWorksheet.MaxExcelWorksheetRows;
            }
            else if (mark == markPos)
            {
                // the first cell in the pair is a row of digits - i.e. the area takes the form "7:11"
                if (!TryParseRow(next_cell.Substring(mark), out iOriginRow))
                {
                    return false;
                }

                // get the next cell
                next_cell = cells[1];
                if (String.IsNullOrEmpty(next_cell))
                {
                    return false;
                }

                // it must be another row of digits;  columns of data are not allowed in a row reference
                markPos = 0;
                if (next_cell[0] == AbsolutePrefix)
                {
                    markPos += 1;
                }
                // The second part must also start with a digit after an optional '$', so "7:B"
                // fails here.
                mark = next_cell.IndexOfAny(RowChars, markPos); // mark == markPos when cell is valid

                if (mark != markPos)
                {
                    return false;
                }

                if (!TryParseRow(next_cell.Substring(mark), out iExtentRow))
                {
                    return false;
                }

                if (iExtentRow < iOriginRow)
                {
                    return false;
                }

                // A whole-row reference spans columns 1 through 16384 (A through XFD), matching
                // the test in GetRangeString.
                iOriginCol = 1;
                iExtentCol = ExcelWorksheet.MaxExcelWorksheetColumns;
            }
            else
            {
                // the cell pair is a range of cells - i.e. a rectangular area

                if (!TryParseA1CellString(next_cell, out iOriginRow, out iOriginCol))
                {
                    return false;
                }

                // Each side of the pair goes through the single-cell parser, so "a3:$B$9" yields
                // 3, 1, 9, 2.
                if (!TryParseA1CellString(cells[1], out iExtentRow, out iExtentCol))
                {
                    return false;
                }

                if (iExtentRow < iOriginRow || iExtentCol < iOriginCol)
                {
                    // range is the wrong way around;  for example "C3:B1" is invalid
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The whole string must be a decimal integer, and the result must then pass the
        /// worksheet's row-index check.
        /// </summary>
        private static bool TryParseRow(String rowString, out int iSheetRow)
        {
            // convert number from string to integer
            if (!Int32.TryParse(rowString, out iSheetRow))
            {
                return false;
            }

            if (!ExcelWorksheet.IsRowIndexValid(iSheetRow))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads one to three upper-case letters as a bijective base-26 number, with each letter
        /// worth 1 to 26. "C" is 3 and "AB" is 1 * 26 + 2 = 28. "XFD" is 24 * 676 + 6 * 26 + 4 =
        /// 16384, the highest value accepted, and "XFE" gives 16385 and fails. Lower-case letters
        /// are rejected here.
        /// </summary>
        private static bool TryParseColumn(String colString, out int iSheetCol)
        {
            iSheetCol = 0;

            int length = colString.Length;

            if (length < 1 || length > 3)
            {
                // there should be at least 1 char (up to 3 chars) describing sheet column
                return false;
            }

            // first char is 'A' - 'Z'
            char ch1 = colString[0];
            if (ch1 < FirstColChar || ch1 > LastColChar)
            {
                return false;
            }
            int base1 = (ch1 - 'A' + 1);  // [1..26]

            if (length == 1)
            {
                iSheetCol = base1;
                return true;
            }
            
            // second char is 'A' - 'Z'
            char ch2 = colString[1];
            if (ch2 < FirstColChar || ch2 > LastColChar)
            {
                return false;
            }
            int base2 = (ch2 - 'A' + 1);  // [1..26]

            if (length == 2)
            {
                iSheetCol = (base1 * AtoZ) + base2;
                return true;
            }

            // third char is 'A' - 'Z'
            char ch3 = colString[2];
            if (ch3 < FirstColChar || ch3 > LastColChar)
            {
                return false;
            }
            int base3 = (ch3 - 'A' + 1);  // [1..26]

            iSheetCol = (base1 * AAtoZZ) + (base2 * AtoZ) + base3;

            // Only three-letter names can pass the last column; two letters reach at most ZZ =
            // 702.
            if (iSheetCol > ExcelWorksheet.MaxExcelWorksheetColumns)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Create a formula string from a sheet/range pair;  for example, "=Sheet2!$A$1" or
        /// "=Sheet2!$C$4:$E$5".  Use this method to create a "Range Ref" string necessary to
        /// insert a definedName away from its Range, for example.
        /// </summary>
        /// <param name="sheetName">sheet name (no brackets)</param>
        /// <param name="a1range">A1 range string</param>
        /// <returns>formula string</returns>
        ///<exception cref="ArgumentNullException">either argument is null</exception>
        public static String CreateRangeRefFormula(String sheetName, String a1range)
        {
            // No workbook is passed, so the result carries at most a quoted sheet prefix.
            return CreateRangeRefFormula(null, sheetName, a1range);
        }

        /// <summary>
        /// Create a formula string from a sheet/cell address pair;  for example, "=Sheet2!$A$1"
        /// Use this method to create a "Range Ref" string necessary to
        /// insert a definedName away from its Range, for example.
        /// </summary>
        /// <param name="sheetName">sheet name (no brackets)</param>
        /// <param name="iRow">sheet row index, first row is 1</param>
        /// <param name="iCol">sheet column index, first column is 1</param>
        /// <returns>formula string</returns>
        ///<exception cref="ArgumentNullException">sheetName argument is null</exception>
        public static string CreateCellRefFormula(string sheetName, int iRow, int iCol)
        {
            // The cell is always written with absolute addressing; for example ("Data", 2, 3)
            // gives "='Data'!$C$2".
            return CreateRangeRefFormula(sheetName, GetA1CellString(true, iRow, iCol));
        }

        /// <summary>
        /// Create an A1 range ref formula (begins with '='), given sheet name and range name
        /// </summary>
        /// <param name="workbookName">name of workbook with named 'range'</param>
        /// <param name="sheetName">name of worksheet with named 'range'</param>
        /// <param name="a1range">in-sheet range</param>
        /// <returns>fully-qualified sheet/range reference</returns>
        /// <exception cref="ArgumentNullException">'a1range' is null</exception>
        /// <exception cref="ArgumentException">workbookName argument contains illegal chars [\/:*?"<>|]</exception>
        /// <exception cref="ArgumentNullException">sheetName argument is null if workbookName argument is provided</exception>
        public static String CreateRangeRefFormula(String workbookName, String sheetName, String a1range)
        {
            if (String.IsNullOrEmpty(a1range))
            {
                throw new ArgumentNullException("CreateRangeRefFormula: a1range argument null");
            }

            // Trace with workbookName "Book1.xlsx", sheetName "S" and "$A$1". The steps give "=",
            // then "=[Book1.xlsx]", then "=[Book1.xlsx]S". The quote at index 1 gives
            // "='[Book1.xlsx]S", and the closing quote and '!' give "='[Book1.xlsx]S'!". Appending
            // the address gives "='[Book1.xlsx]S'!$A$1".
            StringBuilder fullref = new StringBuilder();

            fullref.Append(FormulaEquals);

            if (!String.IsNullOrEmpty(workbookName))
            {
                // A workbook prefix is only emitted together with a sheet name.
                if (String.IsNullOrEmpty(sheetName))
                {
                    throw new ArgumentNullException("CreateRangeRefFormula: sheetName argument must be specified along with non-null workbookName argument");
                }
                if (-1 != workbookName.IndexOfAny(ExcelWorkbook.IllegalWorkbookNameChars))
                {
                    throw new ArgumentException("CreateRangeRefFormula: illegal workbook character(s) in " + workbookName);
                }

                fullref.Append(WorkbookBegin);
                fullref.Append(workbookName);
                fullref.Append(WorkbookEnd);
            }

            // With no sheet name the result is just '=' plus the address, for example "=$A$1".
            if (!String.IsNullOrEmpty(sheetName))
            {
                if (-1 != sheetName.IndexOfAny(ExcelWorksheet.IllegalWorksheetNameChars))
                {
                    throw new ArgumentException("CreateRangeRefFormula: illegal worksheet character(s) in " + sheetName);
                }

                fullref.Append(sheetName);

                // Doubling every single quote in the builder escapes quotes in both the workbook
                // and the sheet names. This must happen before the wrapping quotes are added, or
                // they would be doubled too. Example: sheet "Bob's" becomes 'Bob''s'.
                fullref.Replace(FormulaSingleQuote.ToString(), FormulaSingleQuote.ToString() + FormulaSingleQuote.ToString());

                // Index 1 is just after the '=', so the opening quote wraps the workbook bracket
                // and the sheet name together. The quotes are added even when the name has no
                // spaces or special characters.
                fullref.Insert(0x01, FormulaSingleQuote);
                fullref.Append(FormulaSingleQuote);

                fullref.Append(SheetDelimiter);
            }
            
            fullref.Append(a1range);

            return fullref.ToString();
        }

        /// <summary>
        /// Splits a formula into workbook, sheet and address, and each part is String.Empty when
        /// absent. "='My Sheet'!$A$1" gives sheet "My Sheet" and address "$A$1". "=A1" gives only
        /// the address "A1". "=Sheet1!#REF!" gives sheet "Sheet1" and an empty address. "=#REF!"
        /// gives three empty strings.
        /// </summary>
        private static void ParseRangeRefFormula(String formula, out String workbookName, out String sheetName, out String address)
        {
            address = String.Empty;
            sheetName = String.Empty;
            workbookName = String.Empty;

            if (String.IsNullOrEmpty(formula))
            {
                return;
            }

            int cchFormula = formula.Length;

            // skip past beginning "=" char if found
            int start = 0;
            // The leading '=' is optional, and start marks where the reference text begins.
            if (formula[0] == FormulaEquals)
            {
                start = 1;
            }

            // exclude the "#REF!" string at the end of a bogus formula that points to a ref error address
            bool hasRefTag = false;
            // The length test keeps the Substring within bounds. A formula that is only "#REF!"
            // after the '=' yields nothing at all. One that ends with it keeps its sheet part, but
            // cchFormula is shortened so the tail is excluded.
            if ((cchFormula - start) >= FormulaMissing.Length)
            {
                if (FormulaMissing.Equals(formula.Substring(start, FormulaMissing.Length)))
                {
                    return;
                }
                hasRefTag = formula.EndsWith(FormulaMissing);
                if (hasRefTag)
                {
                    cchFormula -= FormulaMissing.Length;
                }
            }

            // the final bang char in Excel range strings delimits the target address from any qualifying
            // worksheet reference
            int lastBang = formula.LastIndexOf(SheetDelimiter, cchFormula-1);
            if (-1 == lastBang)
            {
                // there's no worksheet reference
                if (!hasRefTag)
                {
                    // there's no '#REF!' so extract the address
                    if (0 == start)
                    {
                        // there was no '=' at the beginning, so grab the whole formula
                        address = formula;
                    }
                    else
                    {
                        // skip the '=' at the beginning
                        address = formula.Remove(0, 1);
                    }
                }
                return;
            }

            // everything between the beginning ("=") and the bang is the worksheet reference
            if (!hasRefTag)
            {
                // this isn't a broken ref
                address = formula.Substring(lastBang + 1, cchFormula - lastBang - 1);
            }

            // this could be nothing, whitespace, or a quote-wrapped string possibly lengthened by doubled quotes;
            // it is also possibly enclosed in "[]"
            ParseWorkbookAndSheetname(formula.Substring(start, lastBang-start), out workbookName, out sheetName);
        }

        /// <summary>
        /// Parse a formula from a range "ref" into its three components
        /// </summary>
        /// <param name="formula">exact definition formula from special Excel range "Ref" formula</param>
        /// <param name="sheetName">out - name of sheet</param>
        /// <param name="address">out - name of range address</param>
        /// <exception cref="ArgumentException">formula argument includes workbook reference (for example is an external ref)</exception>
        public static void ParseRangeRefFormula(String formula, out String sheetName, out String address)
        {
            String workbookName;
            ParseRangeRefFormula(formula, out workbookName, out sheetName, out address);

            // A reference into another workbook is refused: any workbook part found by the private
            // overload becomes an ArgumentException.
            if (!String.IsNullOrEmpty(workbookName))
            {
                throw new ArgumentException("ParseRangeRefFormula: workbook specified in range ref formula " + formula);
            }
        }

        /// <summary>
        /// Example "'[Book1]Bob''s'": the outer quotes are stripped and "''" becomes "'", leaving
        /// "[Book1]Bob's". That splits at the first ']' into workbook "Book1" and sheet "Bob's".
        /// Unquoted text without a leading '[' is taken whole as the sheet name. Callers must pass
        /// at least one character, because index 0 is read before any length check.
        /// </summary>
        private static void ParseWorkbookAndSheetname(String workbook_and_sheetname, out String workbookName, out String sheetName)
        {
            int cchWorkbookSheetname = workbook_and_sheetname.Length;

            //
            // if the string is wrapped in quotes, strip the quotes and un-double any doubled quotes
            //
            if (workbook_and_sheetname[0] == FormulaSingleQuote && workbook_and_sheetname[cchWorkbookSheetname-1] == FormulaSingleQuote)
            {
                StringBuilder stripped_quotes = new StringBuilder(workbook_and_sheetname.Substring(1, cchWorkbookSheetname - 2));  // exclude first and last quotes

                stripped_quotes.Replace(new string(new char[] { FormulaSingleQuote, FormulaSingleQuote }), FormulaSingleQuote.ToString());

                workbook_and_sheetname = stripped_quotes.ToString();
                cchWorkbookSheetname = workbook_and_sheetname.Length;
            }

            if (0 == cchWorkbookSheetname)
            {
                workbookName = String.Empty;
                sheetName = String.Empty;
                return;
            }

            if (workbook_and_sheetname[0] == WorkbookBegin)
            {
                int cchWorkbookNameEnd = workbook_and_sheetname.IndexOf(WorkbookEnd);

                // IndexOf returns -1 when ']' is missing and 1 for "[]", so any value under 2
                // means there is no workbook name.
                if (cchWorkbookNameEnd < 2)
                {
                    // incomplete workbook name
                    throw new ArgumentOutOfRangeException("iPos", cchWorkbookNameEnd, workbook_and_sheetname);
                }

                workbookName = workbook_and_sheetname.Substring(1, cchWorkbookNameEnd - 1);
                sheetName = workbook_and_sheetname.Substring(cchWorkbookNameEnd + 1);
            }
            else
            {
                // the worksheet string has no workbook prefix
                workbookName = String.Empty;
                sheetName = workbook_and_sheetname;
            }

            // An empty sheet name can only come from a bracketed workbook with nothing after ']',
            // because empty text already returned above.
            if (0 == sheetName.Length)
            {
                // there's no sheet name here
                throw new ArgumentOutOfRangeException("sheetName.Length", (Object)0, workbook_and_sheetname);
            }
        }

        /// <summary>
        /// Make an A1-style string that describe the rectangle bounded by upper-left cell coordinates and
        /// lower-right cell coordinates;  for example: "A1:B3" describes the addresses at columns A ... B
        /// and rows 1, 2, and 3.
        /// </summary>
        /// <param name="absolute">set to 'true' for absolute addressing, otherwise relative addressing</param>
        /// <param name="startRow">1-based upper-left row index</param>
        /// <param name="startCol">1-based upper-left column index</param>
        /// <param name="endRow">1-based lower-right row index</param>
        /// <param name="endCol">1-based lower-right column index</param>
        /// <returns>
        /// an area string that is appropriate for use with Excel.Worksheet.Range;  for example "A1:B3" or "$C$3:$F$7"
        /// </returns>
        public static String GetRangeString(bool absolute, int startRow, int startCol, int endRow, int endCol)
        {
            if (endRow < startRow)
            {
                throw new ArgumentException("endRow must be >= startRow");
            }
            if (endCol < startCol)
            {
                throw new ArgumentException("endCol must be >= startCol");
            }
            
            // Entire rows take precedence over entire columns, so the whole grid (1, 1, 1048576,
            // 16384) comes out as "1:1048576". Examples with absolute=false: (2, 1, 4, 16384)
            // gives "2:4"; (1, 2, 1048576, 4) gives "B:D"; (1, 1, 3, 2) gives "A1:B3".
            bool wholeRows = startCol == 1 && endCol == ExcelWorksheet.MaxExcelWorksheetColumns;
            bool wholeCols = startRow == 1 && endRow == ExcelWorksheet.MaxExcelWorksheetRows;

            String topLeftA1, bottomRightA1;
            if (wholeRows)
            {
                topLeftA1 = GetA1RowString(absolute, startRow);
                bottomRightA1 = GetA1RowString(absolute, endRow);
            }
            else if (wholeCols)
            {
                topLeftA1 = GetA1ColumnString(absolute, startCol);
                bottomRightA1 = GetA1ColumnString(absolute, endCol);
            }
            else
            {
                topLeftA1 = GetA1CellString(absolute, startRow, startCol);

                // A one-cell rectangle is written as the single address, without a ':' pair; (3,
                // 3, 3, 3) gives "C3".
                if (startRow == endRow && startCol == endCol)
                {
                    return topLeftA1;
                }

                bottomRightA1 = GetA1CellString(absolute, endRow, endCol);
            }

            return topLeftA1 + ExcelRangeSeparator + bottomRightA1;
        }

        /// <summary>
        /// shortcut for GetRangeString(bool absolute=false, ..)
        /// </summary>
        /// <remarks>Use this method to concatenate starting- and ending-row and column indices</remarks>
        /// <param name="startRow">1-based upper-left row index</param>
        /// <param name="startCol">1-based upper-left column index</param>
        /// <param name="endRow">1-based lower-right row index</param>
        /// <param name="endCol">1-based lower-right column index</param>
        /// <returns></returns>
        public static String GetRangeString(int startRow, int startCol, int endRow, int endCol)
        {
            return GetRangeString(false, startRow, startCol, endRow, endCol);
        }

        /// <summary>
        /// Make an A1 range by concatenating the two strings with the delimiter ":".
        /// </summary>
        /// <param name="upperLeftAddr">A1 address string</param>
        /// <param name="lowerRightAddr">A1 address string</param>
        /// <returns></returns>
        public static String GetRangeString(String upperLeftAddr, String lowerRightAddr)
        {
            // There is no parsing or checking here; the two texts are joined as given.
            return upperLeftAddr + ExcelRangeSeparator + lowerRightAddr;
        }

        /// <summary>
        /// Get a range string that describes a rectangle bounded by a beginning column and an ending column.
        /// </summary>
        /// <remarks>
        /// Insert the returned string into a Worksheet.Range as an entire-column reference.
        /// </remarks>
        /// <param name="absolute">true for '$A:$B', false for 'A:B'</param>
        /// <param name="startCol">1-based origin column</param>
        /// <param name="endCol">1-based extent column</param>
        /// <returns></returns>
        public static String GetColumnsRangeString(bool absolute, Int32 startCol, Int32 endCol)
        {
            if (endCol < startCol)
            {
                throw new ArgumentException("endCol must be >= startCol");
            }
            // The column form is always produced; for example (true, 2, 4) gives "$B:$D".
            return GetA1ColumnString(absolute, startCol) + ExcelRangeSeparator + GetA1ColumnString(absolute, endCol);
        }

        /// <summary>
        /// Get a range string that describes a rectangle bounded by a beginning row and an ending row.
        /// </summary>
        /// <remarks>
        /// Insert the returned string into a Worksheet.Range as an entire-row reference.
        /// </remarks>
        /// <param name="absolute">'true' for '$1:$2', 'false' for '1:2'</param>
        /// <param name="startRow">1-based origin row</param>
        /// <param name="endRow">1-based extent row</param>
        /// <returns></returns>
        public static String GetRowsRangeString(bool absolute, int startRow, int endRow)
        {
            if (endRow < startRow)
            {
                throw new ArgumentException("endRow must be >= startRow");
            }
            // For example (false, 3, 5) gives "3:5".
            return GetA1RowString(absolute, startRow) + ExcelRangeSeparator + GetA1RowString(absolute, endRow);
        }

        /// <summary>
        /// Make a list of A1 range address strings, such as might be returned by calling
        /// ExcelWorksheet.Range.get_Address(), or constructed as in CreateA1RangeString(int,int,int,int) and
        /// then added to the list directly.
        /// </summary>
        /// <remarks>AppendRangeString creates proper range strings to refer to the entire contiguous range between
        /// 'rowStart' and 'rowEnd', or 'colStart' and 'colEnd'.</remarks>
        /// <param name="ranges">any non-null List of string</param>
        /// <param name="rowStart">Excel range row 1-based index</param>
        /// <param name="rowEnd">Excel range row 1-based index</param>
        /// <param name="colStart">Excel range column 1-based index</param>
        /// <param name="colEnd">Excel range column 1-based index</param>
        public static void AppendRangeString(List<String> ranges, int rowStart, int rowEnd, int colStart, int colEnd)
        {
            // The argument order differs from GetRangeString: both row bounds come first here and
            // are then interleaved as (rowStart, colStart, rowEnd, colEnd). The text is always
            // relative.
            ranges.Add(GetRangeString(rowStart, colStart, rowEnd, colEnd));
        }

        /// <summary>
        /// Packs a list of range texts into as few strings as it can, joined by the list separator
        /// and each kept within MaxRangeAddressLength. Example with 100-character entries: the
        /// first two join into 201 characters, and the third would make 302. So the 201-character
        /// string is emitted and the third starts a new one. A one-element list that fits, or that
        /// holds no list separator, comes back as the same list object, which also ends the
        /// recursion below.
        /// </summary>
        internal static List<String> CombineRangeStrings(List<String> listRanges)
        {
            if (listRanges.Count == 1 && (listRanges[0].Length <= MaxRangeAddressLength || listRanges[0].IndexOf(ExcelApplication.Instance.ListSeparator) < 0))
            {
                return listRanges;
            }

            List<String> combinedRanges = new List<String>();

            StringBuilder area = new StringBuilder();
            
            // for each range, append it to the the output-list of combined ranges until the cch of the combined list is greater than MaxRangeAddressLength
            foreach (String range in listRanges)
            {
                // An entry that is already too long is split at its own separators and packed
                // recursively. The open area is emitted first, so the output keeps the input's
                // order.
                if (range.Length > MaxRangeAddressLength)
                {
                    // as a worst case, recurse with the range split on the list separator char
                    if (area.Length > 0)
                    {
                        // close out the current area
                        combinedRanges.Add(area.ToString());
                        area.Length = 0;
                    }
                    combinedRanges.AddRange(CombineRangeStrings(new List<string>(SplitA1Range(range))));
                    continue;
                }

                // if size of area is too large, close out and then start a new combined range string
                if (area.Length > 0 && (area.Length + range.Length + 1) > MaxRangeAddressLength)
                {
                    combinedRanges.Add(area.ToString());
                    area.Length = 0;
                }
                if (area.Length > 0)
                {
                    area.Append(ExcelApplication.Instance.ListSeparator);
                }
                area.Append(range);
            }
            // This emits the last, partly filled area; an empty input list gives an empty output
            // list.
            if (area.Length > 0)
            {
                combinedRanges.Add(area.ToString());
            }

            return combinedRanges;
        }
        
        //
        // helpers
        //

        // the characters that describe the rows in the range: { 0..9 }
        private static readonly char[] RowChars = new char[] {
            '0', '1', '2', '3', '4',
            '5', '6', '7', '8', '9'
        };
    }
}
