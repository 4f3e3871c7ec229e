/*
 * Converts between Excel cell values and the string and date forms the add-in uses. One method
 * protects text that starts with '=' from being read as a formula. Another turns a raw cell value
 * and a data-type name into canonical text for cache entries, taking native numeric, boolean or
 * date values as they are, parsing strings when it must, and falling back to ToString otherwise.
 * The rest convert Excel serial dates and format values with a fixed US culture.
 */
using System;
using System.Globalization;
using oracle.adf.client.windows.datamanager;

namespace oracle.adf.client.windows.excel.runtime
{
	internal static class CellValueHelper
	{
		/// <summary>
		/// Excel will fail to set a cell value if the first character is '='
		/// unless the cell is first changed a "Text" cell.
		/// </summary>
		internal static string GetCellValueFromBinding(string val)
		{
			// if the val contains '=' as the first char
			// prefix it with a '
			// This is the text format inidcator in Excel
			if (!String.IsNullOrEmpty(val))
			{
				// Example: "=A1" becomes "'=A1", which Excel stores and shows as the text =A1.
				// Null and empty values are returned unchanged.
				if (val[0] == '=')
				{
					return "'" + val;
				}
			}
			return val;
		}

		/// <summary>
		/// Returns a value appropriate for inserting in a cache entry for the given Excel cell value
		/// </summary>
		/// <param name="cellValue">The raw cell value</param>
		/// <param name="dataType">The data type of the cell value</param>
		/// <returns>A canonical string formatting of the value</returns>
		/// <exception cref="System.NotImplementedException">When dataType is an unknown value</exception>
		internal static string GetCanonicalStringFromCellValue(object cellValue, string dataType)
		{
			// A null value or missing type gives an empty string rather than null, so callers can
			// store the result directly.
			if (cellValue == null || String.IsNullOrEmpty(dataType))
			{
				return String.Empty;
			}

			// The type name is mapped to a DataType value first. An Unknown type yields an
			// empty string, and a mapped value with no case here throws.
			DataType typeEnum = DataUtils.GetTypeFromJavaClass(dataType);
			switch (typeEnum)
			{
				case DataType.Unknown:
					return String.Empty;

				case DataType.String:
					if (cellValue is String)
					{
						return (string)cellValue; // string is canonical format for strings
					}
					break;

				case DataType.DateTime:
					// The starting value is overwritten when conversion succeeds and is not used
					// when it fails.
					DateTime dateTime = DateTime.UtcNow;  // Force conversion to UTC
					if (TryGetDateFromExcelValue(cellValue, ref dateTime))
					{
						return DataUtils.GetCanonicalStringFromObject(dateTime);
					}
					break;

				case DataType.DateNoTime:
					dateTime = DateTime.UtcNow;  // Force conversion to UTC
					if (TryGetDateFromExcelValue(cellValue, ref dateTime))
					{
						return DataUtils.GetCanonicalDateNoTimeString(dateTime);
					}
					break;

				case DataType.Decimal:
					// Native numbers are passed on as they are, without conversion to decimal. A
					// string is parsed with the current culture's rules; if that fails the code
					// falls through to cellValue.ToString().
					if (cellValue is double || cellValue is decimal || cellValue is long)
					{
						return DataUtils.GetCanonicalStringFromObject(cellValue);
					}
					else
					{
						decimal dec;
						if (cellValue is string && decimal.TryParse((string)cellValue, out dec))
						{
							return DataUtils.GetCanonicalStringFromObject(dec);
						}
					}
					break;

				case DataType.Long:
					// A double such as 42.5 is passed on unchanged for a Long column, with no
					// rounding. The string "42" is parsed to the long 42 first.
					if (cellValue is double || cellValue is decimal || cellValue is long)
					{
						return DataUtils.GetCanonicalStringFromObject(cellValue);
					}
					else
					{
						long integer;
						if (cellValue is string && long.TryParse((string)cellValue, out integer))
						{
							return DataUtils.GetCanonicalStringFromObject(integer);
						}
					}
					break;

				case DataType.Double:
					if (cellValue is double || cellValue is decimal || cellValue is long)
					{
						return DataUtils.GetCanonicalStringFromObject(cellValue);
					}
					else
					{
						double dbl;
						if (cellValue is string && double.TryParse((string)cellValue, out dbl))
						{
							return DataUtils.GetCanonicalStringFromObject(dbl);
						}
					}
					break;

				case DataType.Boolean:
					// Strings are accepted only as "True" or "False", in any letter case, as
					// Boolean.TryParse allows; Excel's own booleans arrive as bool.
					if (cellValue is Boolean)
					{
						return DataUtils.GetCanonicalStringFromObject((bool)cellValue);
					}
					else
					{
						bool bln;
						if (cellValue is string && Boolean.TryParse((string)cellValue, out bln))
						{
							return DataUtils.GetCanonicalStringFromObject(bln);
						}
					}
					break;

				default:
					throw new NotImplementedException();
			}

			// default to the to string behaviour
			return cellValue.ToString();
		}

		/// <summary>
		/// A double is treated as an OLE Automation date: the whole part counts days and the
		/// fraction is the time of day. Serials out of range make FromOADate throw
		/// ArgumentException, which becomes false. Strings are parsed with the current culture, and
		/// every other type, including a boxed DateTime, returns false.
		/// </summary>
		internal static bool TryGetDateFromExcelValue(Object cellValue, ref DateTime dtValue)
		{
			if (cellValue == null)
			{
				return false;
			}

			if (cellValue is Double)
			{
				// Excel serial date
				try
				{
					dtValue = DateTime.FromOADate((Double)cellValue);
					return true;
				}
				catch (ArgumentException)
				{
					// Invalid serial date
					return false;
				}
			}
			else if (cellValue is String)
			{
				// String datetime
				return DateTime.TryParse((string)cellValue, out dtValue);
			}

			return false;
		}

		/// <summary>
		/// Formats with the fixed US culture below, whatever the user's locale.
		/// </summary>
		internal static string GetUSString(string value, string dataType)
		{
			return DataUtils.GetLocalString(value, dataType, /*culture*/ USCulture);
		}

		/// <summary>
		/// The inverse of the FromOADate conversion above, giving the number Excel stores for a
		/// date.
		/// </summary>
		internal static double GetExcelSerialDate(DateTime dt)
		{
			return dt.ToOADate();
		}

		/// <summary>
		/// Locale 1033 with user overrides turned off, so values written on one machine read back
		/// the same on any other.
		/// </summary>
		private static readonly CultureInfo USCulture = new CultureInfo(/*locale*/ 1033, /*useUserOverride*/ false);

	}
}
