using System;
using System.Collections.Generic;
using System.Text;
using Excel = Microsoft.Office.Tools.Excel;

namespace oracle.adf.client.windows.excel.om.api
{
	/// <summary>
	/// Utility class to help with handling the A1 range notation string for excel objects
	/// </summary>
	public static class ExcelRangeStringUtils
	{
		/// Range area delimiter (colon)
		private const String ExcelRangeSeparator = ":";
		/// Range AreaUnion delimiter (comma)
    private const String ExcelListSeparator = ",";
    private const char ExcelListSeparatorChar = ',';
		/// column indices to characters
		private const String ColChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
		private const char FirstColChar = 'A';
		private const char LastColChar = 'Z';
		private const int AtoZ = 26;
		private const int AAtoZZ = 676;
		private const int AtoZZ = 702;
		/// absolute reference prefix char
		private const char AbsolutePrefix = '$';
		/// formula equals
		private const char FormulaEquals = '=';
		/// formula delimiter
		private const char FormulaSingleQuote = '\'';
		/// formula sheetname delimiter
		private const char SheetDelimiter = '!';
		/// Workbook begin quote
		private const char WorkbookBeginQuote = '\'';
		/// Workbook end quote
		private const char WorkbookEndQuote = '\'';
		/// Workbook begin bracket
		private const char WorkbookBegin = '[';
		/// Workbook end bracket
		private const char WorkbookEnd = ']';
		// max Range addres length is limited to 255 by excel
		internal const int MaxRangeAddressLength = 255;
    // actual size limit is 23, below is calculated number with "# AreaRanges", etc. text accounted for
		internal const int MaxAreaAddressLength = 23;
    private static readonly string[] A1SplitStrings = new string[] { ExcelListSeparator };
    private static readonly char[] RowChars = new char[]{ '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };
    private const String FormulaMissing = "#REF!";

    /// <summary>
    /// split string into it's range strings delimited by ExcelListSeparator
    /// </summary>
    /// <param name="a1Range">a1 range string like "A1:A10, A12:A14, D12:D26"</param>
    /// <returns>string array with individual components</returns>
    /// <exception cref="System.ArgumentNullException">a1Range is null or empty</exception>
    public static String[] SplitA1Range(String a1Range)
    {
      if (System.String.IsNullOrEmpty(a1Range))
      {
        throw new ArgumentNullException("a1Range");
      }

      // split on the comma and return the string array
      return a1Range.Split(ExcelRangeStringUtils.A1SplitStrings,System.StringSplitOptions.None);    
    }

		/// <summary>
		/// Create absolute or relative  string!range string from string area
		/// </summary>
    /// <param name="absolute">true to return absolute addressing, false to return relative addressing</param>
		/// <param name="a1Area">A1 area range string</param>
		/// <returns></returns>
    internal static String GetAreaRangeString(bool absolute, string a1Area)
		{ 
      if (String.IsNullOrEmpty(a1Area))
      {
        throw new ArgumentNullException("a1Area");
      }

      int iOriginRow, iOriginCol, iExtentRow, iExtentCol;
      if (!TryParseA1AreaString(a1Area, out iOriginRow, out iOriginCol, out iExtentRow, out iExtentCol))
      {
        throw new ArgumentException("invalid area string: " + a1Area); 
      }
      return GetRangeString(absolute, iOriginRow, iOriginCol, iExtentRow, iExtentCol);
		}

		/// <summary>
		/// Create a1 range string from array of area strings
		/// </summary>
    /// <param name="absolute">true to return absolute addressing, false to return relative addressing</param>
		/// <param name="a1Areas">A1 Range strings</param>
		/// <param name="truncate">true to truncate range strings if longer than 255</param>
		/// <returns>A1 range string</returns>
    internal static string GetRangeString(bool absolute, string[] a1Areas, bool truncate)
		{ 
      if (a1Areas == null || a1Areas.Length == 0)
      {  
        throw new ArgumentNullException("a1Areas");
      }

      StringBuilder sb = new StringBuilder();
      foreach (string a1Area in a1Areas)
      {
        string strArea = GetAreaRangeString(absolute, a1Area);
        if (sb.Length > 0)
        {
          if (truncate && (sb.Length + 1 + strArea.Length) > MaxRangeAddressLength)
          {
            break;
          }
          sb.Append(ExcelListSeparatorChar);
        }
        sb.Append(strArea);
      }
      return sb.ToString();
		}

    /// <summary>get a1 column title string</summary>
    /// <param name="absolute">true for absolute, false for relative</param>
    /// <param name="iCol">column index to convert</param>
    /// <returns>a1 simple column text</returns>
    public static String GetA1ColumnString(bool absolute, int iCol)
    {
      ExcelWorksheet.ValidateSheetColumnArg("iCol", iCol);
      if (absolute)
      {
        return AbsolutePrefix + ColumnString(iCol);
      }
      return ColumnString(iCol);
    }

    /// <summary>get a1 row title string</summary>
    /// <param name="bAbsolute">true for absolute, false for relative</param>
    /// <param name="iRow">row index</param>
    /// <returns>a1 simple row text</returns>
    private static String GetA1RowString(bool bAbsolute, int iRow)
    {
      ExcelWorksheet.ValidateSheetRowArg("iRow", iRow);
      if (bAbsolute)
      {
        return "$" + iRow.ToString();
      }
      return iRow.ToString();
    }
    
		/// <summary>Convert a simple row and column pair to a cell range string.</summary>
    /// <param name="absolute">true for absolute, false for relative</param>
    /// <param name="iRow">row index</param>
		/// <param name="iCol">column index</param>
    /// <returns>a1 cell text</returns>
		public static String GetA1CellString(bool absolute, int iRow, int iCol)
		{
      ExcelWorksheet.ValidateSheetRowArg("iRow", iRow);
      ExcelWorksheet.ValidateSheetColumnArg("iCol", iCol);
      return GetA1ColumnString(absolute, iCol) + GetA1RowString(absolute, iRow);
		}

    /// <summary>Calculate A1 row and column pair from simple row and column pair</summary>
    /// <param name="iRow">row index</param>
    /// <param name="iColumn">column index</param>
    /// <returns>A1 cell title string</returns>
    /// <exception cref="System.ArgumentException">if iCol is <= 0, or iRow is <= 0</exception>
    public static String GetA1CellString(int iRow, int iColumn)
    {
      return GetA1CellString(false, iRow, iColumn);
    }
    
    /// <summary>Try to calculate simple row and column pair from A1 formatted cell string like "A22" or $AB$87</summary>
    /// <param name="a1">A1 formatted cell title string</param>
    /// <param name="iSheetRow">row index</param>
    /// <param name="iSheetCol">column index</param>
    /// <returns>true if conversion succeeds, false otherwise, in this case iSheetRow and iSheetCol are set to 0</returns>
    public static bool TryParseA1CellString(String a1, out int iSheetRow, out int iSheetCol)
    {
      iSheetRow = iSheetCol = 0;
      if (String.IsNullOrEmpty(a1))
      {
        return false;
      }

      int start = 0;
      if (a1[0] == AbsolutePrefix)
      {
        start++;
      }
      if (start + 1 > a1.Length)
      {
        return false;
      }
      // assume all text until we get to a digit is the column, like A1, AA1, AB$13, and $ABC$9999
      int iStart = a1.IndexOfAny(RowChars, start + 1); // the column needs at least one character
      if (iStart < 0)
      {
        return false;
      }

      // atempt to parse the row, if successfull this could be a valid a1 so we try to parse the row
      if (!TryParseRow(a1.Substring(iStart), out iSheetRow))
      {
        return false;
      }
      
      // A1 string may exclude the trailing absolute symbol which precedes the row, so strip it off to handle this case
      if (a1[iStart - 1] == AbsolutePrefix)
      {
        iStart--;
      }

      // convert $AB$123, let AB$123, and A$123 to AB column 
      if (!TryParseColumn(a1.Substring(start, iStart - start).ToUpperInvariant(), out iSheetCol))
      {
        return false;
      }
      return true;
    }

		#region Spreadsheet cell address formatting methods

		/// <summary>
		/// Calculate the column letter string for an integer column index.
		/// Isolate knowledge of Excel spreadsheet likes 'A'-'Z', 'AA'-'ZZ', and 'AAA'-'XFD'
		/// only to this method since this helper class is otherwise designed to work with
		/// a fully abstracted range interface.
		/// </summary>
		/// <param name="iColumn">actual column number, min is 1</param>
		/// <returns>the spreadsheet string representing the named column</returns>
		private static String ColumnString(int iColumn)
		{
			iColumn--;
			if (iColumn < AtoZ)
			{
				return new string(ColChars[iColumn], 1);
			}

			char first;
			char second;
			if (iColumn < AtoZZ)
			{
				iColumn -= AtoZ;
				first = ColChars[iColumn / AtoZ];
				second = ColChars[iColumn % AtoZ];
				return new String(new char[] { first, second });
			}

			iColumn -= AtoZZ;
			char intFirst = ColChars[iColumn / AAtoZZ];
			iColumn %= AAtoZZ;
			char intSecond = ColChars[iColumn / AtoZ];
			char intThird = ColChars[iColumn % AtoZ];
			return new String(new char[] { intFirst, intSecond, intThird });
		}

    /// <summary>Try to convert A1 range string to a range in simple row and column values</summary>
    /// <param name="areaA1">The A1 formatted range string, e.g. "A3", "A3:B4", "A2:B2"</param>
    /// <param name="iOriginRow">1 relative 0 based range origin row index</param>
    /// <param name="iOriginCol">1 relative 0 based range origin column index</param>
    /// <param name="iExtentRow">1 relative 0 based range extent row index</param>
    /// <param name="iExtentCol">1 relative 0 based range extent column index</param>
    /// <returns>true if string was valid and conversion was successful, false otherwise and iOriginRow, iOriginCol, iExtentRow, and iExtentCol are returned as 0</returns>
    internal static bool TryParseA1AreaString(String areaA1, out int iOriginRow, out int iOriginCol, out int iExtentRow, out int iExtentCol)
		{
			iOriginRow = iOriginCol = iExtentRow = iExtentCol = 0;

			if (String.IsNullOrEmpty(areaA1))
			{
				return false;
			}

			String[] ranges = areaA1.Split(ExcelRangeSeparator.ToCharArray());

			if (ranges.Length > 2)
			{
				return false;
			}

			String a1 = ranges[0];

			// special case where the area start and end cells are the same, caters for top level A3 syntax
			if (ranges.Length == 1)
			{
				if (!TryParseA1CellString(a1, out iOriginRow, out iOriginCol))
				{
					return false;
				}
				iExtentRow = iOriginRow;
				iExtentCol = iOriginCol;
				return true;
			}

			// start parsing the origin
			if (String.IsNullOrEmpty(a1))
			{
				return false;
			}

			int start = 0;

			if (a1[0] == AbsolutePrefix)
			{
				start++;
			}

			// assume all text until we get to a digit is the column, like A1, AA1, and ABC9999
			int iStart = a1.IndexOfAny(RowChars, start);

			// we can be in one of three cases:
      //
      // scenario 1: A:B the origin has no digits, so this is a column area spanning all rows of the sheet
      // scenario 2: 1:2 the origin starts with digits, so this is a row area spanning all columns of the sheet
      // scenario 3: A1:B2 a standard cell range

      if (iStart < 0)
      {
        // not a cell range, try to parse as a column range
        if (!TryParseColumn(a1.Substring(start).ToUpperInvariant(), out iOriginCol))
        {
          return false; // we give up!!
        }

        // ok so we have a sane column, we're in scenario 1, try to parse the next area with the knowledge  our area is just columns
        a1 = ranges[1];
        if (String.IsNullOrEmpty(a1))
        {
          return false;
        }

        // scenario 1:
        // try to parse the portion after the colon as the extent column
        // does not need to be same column, e.g. A:B could have been the column range
        start = 0;
        if (a1[0] == AbsolutePrefix)
        {
          start++;
        }
        if (!TryParseColumn(a1.Substring(start).ToUpperInvariant(), out iExtentCol) || iExtentCol < iOriginCol)
        {
          return false;
        }
        // ok! valid column extent, indicate the full range of rows
        iOriginRow = 1;
        iExtentRow = 1048576;
        return true;
      }

      if (iStart == start)
      {
        // scenario 2: both the start and end of the range are just rows
        if (!TryParseRow(a1.Substring(iStart), out iOriginRow))
        {
          return false; // we give up!!
        }

        // get the extent of the row range, like the 5 part of 2:5
        a1 = ranges[1];
        if (String.IsNullOrEmpty(a1))
        {
          return false;
        }

        // our extent must be a row with no column prefix
        start = 0;
        if (a1[0] == AbsolutePrefix)
        {
          start++;
        }
        iStart = a1.IndexOfAny(RowChars, start);
        if (iStart != start)
        {
          return false;
        }

        // starting char was a number, parse the thing as a row
        if (!TryParseRow(a1.Substring(iStart), out iExtentRow) || iExtentRow < iOriginRow)
        {
          return false;
        }

        // ok! valid row area, indicate all columns are part of the range
        iOriginCol = 1;
        iExtentCol = 16384;
        return true;
      }

      // there's a number, we're thinking it's a standard cell range
      if (!TryParseA1CellString(a1, out iOriginRow, out iOriginCol))
      {
        return false;
      }

			if (!TryParseA1CellString(ranges[1], out iExtentRow, out iExtentCol))
			{
				return false;
			}

			// extent must not be before origin
			if ((iExtentRow < iOriginRow) || (iExtentCol < iOriginCol))
			{
				return false;
			}

			return true;
		}

    /// <summary>convert row part of AI area string into sheet row number</summary>
    /// <param name="rowString">row substring of A1 area string</param>
    /// <param name="iSheetRow">1 relative, 0 based sheet row number of row section of area is valid</param>
    /// <returns>true if conversion successful, false otherwise</returns>
    private static bool TryParseRow(String rowString, out int iSheetRow)
    {
      if (!int.TryParse(rowString, out iSheetRow))
      {
        return false;
      }
      if (!ExcelWorksheet.IsRowIndexValid(iSheetRow))
      {
        return false;
      }
      return true;
    }

    /// <summary>convert column part of A1 area string into sheet column number</summary>
    /// <param name="colString">column substring of A1 area string</param>
    /// <param name="iSheetCol">1 relative, 0 based sheet column number of column section of area is valid</param>
    /// <returns>true if conversion successful, false otherwise</returns>
    private static bool TryParseColumn(String colString, out int iSheetCol)
    {
      iSheetCol = 0;
      // parse the column portion of the string by getting each of the 1 to 3 characters converting
      // each to its column index value assuming A = 1, and summing each character
      int iLen = colString.Length;
      if (iLen < 1 || iLen > 3)
      {
        return false;
      }

      char first = colString[0];
      if (first < FirstColChar || first > LastColChar)
      {
        return false;
      }
      int iFirstQty = first - FirstColChar + 1;

      if (iLen == 1)
      {
        iSheetCol = iFirstQty;
        return true;
      }

      char second = colString[1];
      if (second < FirstColChar || second > LastColChar)
      {
        return false;
      }
      int iSecondQty = second - FirstColChar + 1;

      if (iLen == 2)
      {
        // double alpha column
        iSheetCol = iFirstQty * AtoZ + iSecondQty;
        return true;
      }

      char third = colString[2];
      if (third < FirstColChar || third > LastColChar)
      {
        return false;
      }

      int iThirdQty = third - FirstColChar + 1;
      // triple alpha column
      iSheetCol = iFirstQty * AAtoZZ + iSecondQty * AtoZ + iThirdQty;
      if (iSheetCol > 16384)
      {
        return false;
      }
      return true;
    }

		/// <summary>
		/// Create a Sheet reference formula
		///   e.g. ='Excel Sheetname'!A1:A4
		/// </summary>
		/// <param name="sheetName">Excel sheetname with range, e.g. Sheet1</param>
		/// <param name="a1range">A1 range string</param>
		/// <returns></returns>
    public static String CreateRangeRefFormula(String sheetName, string a1range)
    {
      return CreateRangeRefFormula(null, sheetName, a1range);
    }

    /// <summary>
    /// Create a Sheet cell reference formula
    ///   e.g. ='Excel Sheetname'!$A$1
    /// </summary>
    /// <param name="sheetName">Excel sheetname with range, e.g. Sheet1</param>
    /// <param name="iRow">sheet row of cell</param>
    /// <param name="iCol">sheet col of cell</param>
    public static string CreateCellRefFormula(String sheetName, int iRow, int iCol)
    {
      return CreateRangeRefFormula(sheetName, GetA1CellString(true, iRow, iCol));
    }

		/// <summary>
		/// Create a fully qualified range reference formula
		///   e.g. ='[Excel workbook name]Excel Sheetname'!A1:A4
		/// </summary>
    /// <param name="workbookName">valid name of workbook or null if workbook should not be specified</param>
    /// <param name="sheetName">Excel sheetname with range, e.g. Sheet1</param>
    /// <param name="a1range">A1 range string</param>
    public static string CreateRangeRefFormula(string workbookName, string sheetName, string a1range)
    {
      if (String.IsNullOrEmpty(a1range))
      {
        throw new ArgumentNullException("a1range");
      }
      StringBuilder formula = new StringBuilder();
      formula.Append(FormulaEquals);

      if (!String.IsNullOrEmpty(workbookName))
      {
        if (String.IsNullOrEmpty(sheetName))
        {
          throw new ArgumentNullException("sheetName");
        }
        if (-1 != workbookName.IndexOfAny(ExcelWorkbook.IllegalWorkbookNameChars))
        {
          throw new ArgumentException("Worbkook name contains illegal characters: " + workbookName, "workbookName");
        }
        formula.Append(WorkbookBegin);
        formula.Append(workbookName);
        formula.Append(WorkbookEnd);
      }

      if (!String.IsNullOrEmpty(sheetName))
      {
        if (-1 != sheetName.IndexOfAny(ExcelWorksheet.IllegalWorksheetNameChars))
        {
          throw new ArgumentException("Worksheet name contains illegal characters: " + sheetName, "sheetName");
        }
        // add new worksheetname formula, e.g. 'Sheet1'
        formula.Append(sheetName);
        formula.Replace(FormulaSingleQuote.ToString(), FormulaSingleQuote.ToString() + FormulaSingleQuote.ToString());
        formula.Insert(1, FormulaSingleQuote);
        formula.Append(FormulaSingleQuote);
        formula.Append(SheetDelimiter);
      }

      formula.Append(a1range);
      return formula.ToString();
    }

    /// <summary>
    /// Extract A1 range string from range reference formula
    ///   e.g. A1:A4 from  ='Excel Sheetname'!A1:A4
    ///   Also handles 
    ///   1) no = at the start, 
    ///   2) no !A1:D1, @Crit1, for example
    ///   3) no [foo]bar docid!A1, for example
    ///   4) allows no 'bar foo bar' sheetname quoting of the sheetname, contraty to excel documentation
    /// </summary>
    /// <param name="formula">range refrence forumla</param>
    /// <param name="workbookName">name of workbook formula refers to, may be empty string if no workbookname was specified in formula</param>
    /// <param name="sheetName">name of sheet formula refers to, may be default sheet, may be empty string if no sheetname was specified in formula</param>
    /// <param name="address">1 based, 0 relative A1 range string, may be empty string if formula did not refer to range</param>
    private static void ParseRangeRefFormula(String formula, out string workbookName, out String sheetName, out String address)
    {
      address = String.Empty;
      sheetName = String.Empty;
      workbookName = String.Empty;
      if (String.IsNullOrEmpty(formula))
      {
        return;
      }

      // if no '=' at start move back an index
      int length = formula.Length;
      int iStart = 0;
      if (formula[0] == '=')
      {
        iStart = 1;
      }

      // avoid and indicate the excel '#REF!' case by returning empty  worksheetname and address strings if symbol is found
      bool refMissing = false;
      if ((length - iStart) >= FormulaMissing.Length)
      {
        if (String.Equals(FormulaMissing, formula.Substring(iStart, FormulaMissing.Length)))
        {
          return;
        }
        // the formula missing at the end of the string, set the flag to avoid any address, and set the end of string to exclude
        // before looking for the !
        refMissing = formula.EndsWith(FormulaMissing, StringComparison.Ordinal);
        if (refMissing)
        {
          length -= FormulaMissing.Length;
        }
      }

      // if no ! move back index, this avoids the case where there's @Crit1 or the like and avoids the case where there's
      // no address given (any length > 1 string could fall into this case)
      int iEnd = formula.LastIndexOf(SheetDelimiter, length - 1);
      if (iEnd == -1)
      {
        if (!refMissing)
        {
          // if there's no '=' at the start the whole formula is the address
          if (iStart == 0)
          {
            address = formula;
            return;
          }
          // remove the leading '=' if an address was given
          address = formula.Remove(0, 1);
        }
        return;
      }

      if (!refMissing)
      {
        address = formula.Substring(iEnd + 1, length - iEnd - 1);
      }
      ParseWorkbookAndSheetname(formula.Substring(iStart, iEnd - iStart), out workbookName, out sheetName);
    }

    /// <summary>Parse named area out of refers to formula</summary>
    /// <param name="formula">Excel Name.RefersToFormula</param>
    /// <param name="sheetName">string reference for sheetname of the area being defined. An empty string if the workbook scoped name didn't specify a sheetname, which is invalid in all cases</param>
    /// <param name="address">1 based, 0 relative address of area being defined.  An empty string if no address was specified, which is invalid in all cases</param>
    /// <exception cref="System.ArgumentException">if name refers formula specifies a workbook explicitly, which is not valid</exception>
    public static void ParseRangeRefFormula(String formula, out String sheetName, out String address)
    {
      string workbookName;
      ParseRangeRefFormula(formula, out workbookName, out sheetName, out address);
      if (!String.IsNullOrEmpty(workbookName))
      {
        throw new ArgumentException("ParseRangeRefFormula: workbook specified in range ref formula " + formula);
      }
    }

		/// <summary>
		/// Extract sheetname from a RangeRef Formula's sheetname refers to section
		/// This method expects the following format for workbookAndsheetNamess:
		///   1) a sheetname that must not include illegal characters or begin and end with a single quote like
		///      'my Excel Sheet'
		///   2) A sheetname by itself like: Sheet
		///   3) A foreign workbook name and sheet section like: [Book1]Sheet
		///   4) An entirely empty string, which means the target workbook only and can be parsed
		///      and returned as an empty string.
		/// </summary>
		/// <param name="workbookAndSheetNames">section of range ref formula that refers to sheetname, or an empty string for default sheet in target workbook</param>
    /// <param name="workbookName">placeholder for workbookname if specifed in range refers coordinates</param>
		/// <param name="sheetName">sheetname parsed from range refers coordinates</param>
    private static void ParseWorkbookAndSheetname(string workbookAndSheetNames, out string workbookName, out string sheetName)
    {
      int length = workbookAndSheetNames.Length;
      // remove 'quotes' around the sheetname if the whole string is quoted
      if (length >= 2 && WorkbookBeginQuote == workbookAndSheetNames[0] && WorkbookEndQuote == workbookAndSheetNames[length - 1])
      {
        StringBuilder builder = new StringBuilder(workbookAndSheetNames.Substring(1, length - 2));
        builder.Replace(FormulaSingleQuote.ToString() + FormulaSingleQuote.ToString(), FormulaSingleQuote.ToString());
        workbookAndSheetNames = builder.ToString();
        length = workbookAndSheetNames.Length;
      }

      // expect the returned result to only be <SHEETNAME>! or '<WORBOOKNAME>foo.xls'!'<SHEET NAME>
      if (0 == length)
      {
        workbookName = String.Empty;
        sheetName = String.Empty;
        return;
      }

      // a workbook name is enclosed in brackets ahead of the sheetname
      if ('[' == workbookAndSheetNames[0])
      {
        int workbookEnd = workbookAndSheetNames.IndexOf(WorkbookEnd);
        if (workbookEnd < 2)
        {
          throw new ArgumentException("Workbook name portion missing. Value=" + workbookAndSheetNames, "workbookAndSheetNames");
        }
        workbookName = workbookAndSheetNames.Substring(1, workbookEnd - 1);
        sheetName = workbookAndSheetNames.Substring(workbookEnd + 1);
      }
      else
      {
        workbookName = String.Empty;
        sheetName = workbookAndSheetNames;
      }
      if (0 == sheetName.Length)
      {
        throw new ArgumentException("Worksheet name missing. Value=" + workbookAndSheetNames, "workbookAndSheetNames");
      }
    }

		#endregion Spreadsheet cell address formatting methods

		/// <summary>Create a range reference formula from start and end points
		/// </summary>
    /// <param name="absolute">true to return reference as absolute address, false to return reference as relative address</param>
		/// <param name="startRow">start row, 1 based inclusive</param>
		/// <param name="startCol">start column, 1 based inclusive</param>
		/// <param name="endRow">end row, 1 based inclusive</param>
		/// <param name="endCol">end column, 1 based inclusive</param>
		/// <returns>An A1 formatter range string, e.g. $D$10:$M$26</returns>
		/// <exception cref="ArgumentException">if endRow is < startRow or endCol is < startCol</exception>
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

      bool bRowRange = ((startCol == 1) && (endCol == 16384));
      bool bColRange = ((startRow == 1) && (endRow == 1048576));

      String strBegin, strEnd;
      if (bRowRange)
      {
        strBegin = GetA1RowString(absolute, startRow);
        strEnd = GetA1RowString(absolute, endRow);
      }
      else
        if (bColRange)
        {
          strBegin = GetA1ColumnString(absolute, startCol);
          strEnd = GetA1ColumnString(absolute, endCol);
        }
        else
        {
          strBegin = GetA1CellString(absolute, startRow, startCol);
          if ((startRow == endRow) && (startCol == endCol))
          {
            return strBegin;
          }
          strEnd = GetA1CellString(absolute, endRow, endCol);          
        }

      return strBegin + ExcelRangeSeparator + strEnd;
    }

    /// <summary>Create a range reference formula from start and end points
    /// </summary>
    /// <param name="startRow">start row, 1 based inclusive</param>
    /// <param name="startCol">start column, 1 based inclusive</param>
    /// <param name="endRow">end row, 1 based inclusive</param>
    /// <param name="endCol">end column, 1 based inclusive</param>
    /// <returns>An A1 formatter range string, e.g. D10:M26</returns>
    /// <exception cref="ArgumentException">if endRow is < startRow or endCol is < startCol</exception>
    public static String GetRangeString(int startRow, int startCol, int endRow, int endCol)
    {
      return GetRangeString(false, startRow, startCol, endRow, endCol);
    }

    /// <summary>concatenate strings in the form first:second as in "A1:B2"</summary>
    /// <param name="upperLeftAddr">first part of string</param>
    /// <param name="lowerRightAddr">second part of string</param>
    public static String GetRangeString(String upperLeftAddr, String lowerRightAddr)
    {
      return upperLeftAddr + ExcelRangeSeparator + lowerRightAddr;
    }

		/// <summary>
		/// Create column range string
		/// </summary>
    /// <param name="absolute">true to return reference as absolute address, false to return reference as relative address</param>
		/// <param name="startCol">start column, 1 based inclusive</param>
		/// <param name="endCol">end column, 1 based inclusive</param>
		/// <returns>string A:B formatted range of columns</returns>
		public static String GetColumnsRangeString(bool absolute, int startCol, int endCol)
		{
			if (endCol < startCol)
			{
				throw new ArgumentException("endCol must be >= startCol");
			}
      return GetA1ColumnString(absolute, startCol) + ExcelRangeSeparator + GetA1ColumnString(absolute, endCol);
		}

    /// <summary>
    /// Create range rows string
    /// </summary>
    /// <param name="absolute">true to return reference as absolute address, false to return reference as relative address</param>
    /// <param name="startRow">start row, 1 based inclusive</param>
    /// <param name="endRow">end row, 1 based inclusive</param>
    /// <returns>string 1:2 formatted range of Rows</returns>
    public static String GetRowsRangeString(bool absolute, int startRow, int endRow)
    {
      if (endRow < startRow)
      {
        throw new ArgumentException("endRow must be >= startRow");
      }
      return GetA1RowString(absolute, startRow) + ExcelRangeSeparator + GetA1RowString(absolute, endRow);
    }

    /// <summary>Create a range from a top and a bottom or left and right coordinate 
    /// and add to a list of comma seperated range strings</summary>
    /// <param name="rowStart">1 relative 0 based start sheet row</param>
    /// <param name="rowEnd">1 relative 0 based end sheet row</param>
    /// <param name="colStart">1 relative 0 based start sheet col</param>
    /// <param name="colEnd">1 relative 0 based end sheet col</param>
    /// <param name="ranges"> a string list to append the computed range string to</param>
    public static void AppendRangeString(List<string> ranges, int rowStart, int rowEnd, int colStart, int colEnd)
    {
      ranges.Add(GetRangeString(rowStart, colStart, rowEnd, colEnd));
    }

    /// <summary>
    /// Given a list of range strings returns a list of range strings with the least number of ranges necessary
    /// given that each combined range string, including its comma separators, may be at most MaxRangeAddressLength (255)
    /// </summary>
    /// <param name="listRanges">List of range strings</param>
    /// <returns>List of range strings of MaxRangeAddressLength or less</returns>
    internal static List<string> CombineRangeStrings(List<string> listRanges)
    {
      // base case, a single range that fits or cannot be split further, no sense iterating
      if (listRanges.Count == 1 && (listRanges[0].Length <= ExcelRangeStringUtils.MaxRangeAddressLength || listRanges[0].IndexOf(ExcelListSeparatorChar) < 0))
      {
        return listRanges;
      }

      // new list to build
      List<string> listResultRanges = new List<string>();
      // used to build each range
      StringBuilder sb = new StringBuilder();

      foreach (String strRange in listRanges)
      {
        // so when we call this method recursively this can happen, just add the range and continue on
        if (strRange.Length > ExcelRangeStringUtils.MaxRangeAddressLength)
        {
          // first flush the current range
          if (sb.Length > 0)
          {
            listResultRanges.Add(sb.ToString());
            sb.Length = 0;
          }

          // then add the big range, split it again and recursively call this method decomposing to a minumum set of ranges
          listResultRanges.AddRange(CombineRangeStrings(new List<String>(ExcelRangeStringUtils.SplitA1Range(strRange))));
          continue;
        }
        
        // not a big range, check if we'd exceed the MaxAdddressRange, by adding the text with a range seperator
        if (sb.Length > 0 && (sb.Length + (strRange.Length + 1)) > ExcelRangeStringUtils.MaxRangeAddressLength)
        {
          // would exceed the maximum range length limit, so append whats currently there
          // and reset the string builder length, we don't create a new StringBuilder
          // because it's faster to this way (ref: http://msdn2.microsoft.com/en-us/library/bfty7xh2.aspx)
          listResultRanges.Add(sb.ToString());
          sb.Length = 0;
        }

        // not at the max limit yet?  Add the sep if the length isn't 0 like above
        if (sb.Length > 0)
        {
          sb.Append(ExcelRangeStringUtils.ExcelListSeparatorChar);
        }
        sb.Append(strRange);
      }
      // if we still have a value in the string builder, add the range
      if (sb.Length > 0)
      {
        listResultRanges.Add(sb.ToString());
      }
      return listResultRanges;
    }

    /// <summary>
    /// range seperator is locale dependent, verify that the "list seperator" the range strings are
    /// using is the list seperator expected by the user prior to using the range
    /// </summary>
    /// <param name="a1String">A1 range string</param>
    /// <returns>A1 range string with the seperator expected by the user</returns>
    internal static string GetUserSpecificA1String(string a1String)
    {
      // if no list sperator we can't fix anything
      if (a1String.IndexOf(ExcelListSeparatorChar) == -1)
      {
        return a1String;
      }
      // the user's list separator may differ from the comma, e.g. where the comma is the decimal seperator
      string seperator = ExcelApplication.Instance.ListSeparator;
      if (ExcelRangeStringUtils.ExcelListSeparator.Equals(seperator))
      {
        return a1String;
      }
      // replace the commas with the list seperator
      return a1String.Replace(ExcelRangeStringUtils.ExcelListSeparator, seperator);
    }
  } // class ExcelRangeStringUtils
} // namespace
