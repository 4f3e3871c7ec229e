/*
 * Converts attribute values between the server's fixed text forms and culture-specific display
 * text. GetLocalString looks up the server class name in TypeMap to get a DataType, parses the
 * canonical string with invariant formats and reformats it for the given culture;
 * GetCanonicalStringFromObject and GetCanonicalDateNoTimeString convert the other way. Timestamps
 * travel as UTC text ending in " GMT", date-only values as year-month-day, and booleans as "0" or
 * "1". A null or empty class name lets the value through unchanged, while a name missing from the
 * map throws.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using CommonLogger = oracle.adf.client.windows.common.logging.Logger;

namespace oracle.adf.client.windows.datamanager
{
  public static class DataUtils
  {
    #region Fields

    // character strings for data types
    private const string CHAR_STRING = "java.lang.String";
    private const string NUMBER_STRING = "oracle.jbo.domain.Number";
    private const string DATE_STRING = "oracle.jbo.domain.Date";
    private const string TIMESTAMP_STRING = "oracle.jbo.domain.Timestamp";
    private const string TIMESTAMP_LTZ_STRING = "oracle.jbo.domain.TimestampLTZ";
    private const string TIMESTAMP_TZ_STRING = "oracle.jbo.domain.TimestampTZ";
    private const string BINARY_INTEGER_STRING = "long";
    private const string BINARY_INTEGER_STRING_OBJECT = "java.lang.Long";
    private const string BINARY_INTEGER_STRING2 = "int";
    private const string BINARY_INTEGER_STRING_OBJECT2 = "java.lang.Integer";
    private const string BINARY_INTEGER_STRING3 = "short";
    private const string BINARY_INTEGER_STRING_OBJECT3 = "java.lang.Short";
    private const string BOOLEAN_STRING = "boolean";
    private const string BOOLEAN_STRING_OBJECT = "java.lang.Boolean";
    private const string UTIL_DATE_STRING = "java.util.Date";
    private const string SQL_DATE_STRING = "java.sql.Date";
    private const string SQL_TIME_STRING = "java.sql.Time";
    private const string SQL_TIMESTAMP_STRING = "java.sql.Timestamp";
    private const string REAL_STRING = "double";
    private const string REAL_STRING_OBJECT = "java.lang.Double";
    private const string REAL_STRING2 = "float";
    private const string REAL_STRING_OBJECT2 = "java.lang.Float";
    private const string BIG_DECIMAL_STRING = "java.math.BigDecimal";
    private const string ROW_ID_STRING = "oracle.jbo.domain.RowID";

    private const string GeneralFormat = "G";
    /// <summary>
    /// Four-digit year, two-digit month and day, 24-hour time, then a literal " GMT"; the quoted
    /// separators stay fixed whatever the culture.
    /// </summary>
    private const string UTCFormatString = "yyyy'-'MM'-'dd HH':'mm':'ss 'GMT'";
    private const string InvariantDateOnlyFormatString = "yyyy'-'MM'-'dd";

    // use invariant for all writes and comparisons
    private static readonly DateTimeFormatInfo InvariantDateTimeFormat = new CultureInfo( 0x7F, false ).DateTimeFormat;

    // create a static dictionary of types and their string names
    private static readonly Dictionary<string, DataType> TypeMap =
      new Dictionary<string, DataType>() 
                      {
                        { BINARY_INTEGER_STRING, DataType.Long },
                        { BINARY_INTEGER_STRING_OBJECT, DataType.Long },
                        { BINARY_INTEGER_STRING2, DataType.Long },
                        { BINARY_INTEGER_STRING_OBJECT2, DataType.Long },
                        { BINARY_INTEGER_STRING3, DataType.Long },
                        { BINARY_INTEGER_STRING_OBJECT3, DataType.Long },
                        { BOOLEAN_STRING, DataType.Boolean },
                        { BOOLEAN_STRING_OBJECT, DataType.Boolean },
                        { CHAR_STRING, DataType.String },
                        { DATE_STRING, DataType.DateTime },
                        { TIMESTAMP_STRING, DataType.DateTime },
                        { TIMESTAMP_LTZ_STRING, DataType.DateTime },
                        { TIMESTAMP_TZ_STRING, DataType.DateTime },
                        { UTIL_DATE_STRING, DataType.DateTime},
                        { SQL_DATE_STRING, DataType.DateNoTime},
                        { SQL_TIME_STRING, DataType.DateTime},
                        { SQL_TIMESTAMP_STRING, DataType.DateTime},
                        { REAL_STRING, DataType.Double },
                        { REAL_STRING_OBJECT, DataType.Double },
                        { REAL_STRING2, DataType.Double },
                        { REAL_STRING_OBJECT2, DataType.Double },
                        { BIG_DECIMAL_STRING, DataType.Decimal },
                        { ROW_ID_STRING, DataType.String},
                        { NUMBER_STRING, DataType.Decimal }
                      };

    #endregion

    #region METHODS

    public static string GetLocalString( string value, string javaClassName, CultureInfo cultureInfo )
    {
      if( cultureInfo == null )
        throw new ArgumentNullException( "cultureInfo" );

      // A null or empty value returns before the type lookup, so even an unlisted class name does
      // not throw for it.
      if( String.IsNullOrEmpty( value ) )
      {
        return value;
      }

      // get the appropriate type
      DataType type = GetTypeFromJavaClass( javaClassName );

      switch( type )
      {
        case DataType.String:
          {
            return value;
          }

        case DataType.DateTime:
          {
            // The local zone is looked up again by its own Id, and its rules, daylight saving
            // included, decide the offset applied below.
            TimeZoneInfo localTimeZone = TimeZoneInfo.FindSystemTimeZoneById(TimeZoneInfo.Local.Id);

            // The ParseExact should fail if the parsed value is not in UTC. 
            // The return object is the same as value except Kind is DateTimeKind.Utc.
            DateTime valueLocalFormatUTC = DateTime.ParseExact(value, UTCFormatString, InvariantDateTimeFormat);
            DateTime valueLocalTime = TimeZoneInfo.ConvertTimeFromUtc(valueLocalFormatUTC, localTimeZone);
            // "G" uses the culture's short date pattern followed by its long time pattern.
            return valueLocalTime.ToString(GeneralFormat, cultureInfo.DateTimeFormat);
          }

        case DataType.DateNoTime:
        {
          // The ParseExact should throw if the value is an invalid Datetime. No need to apply LocalTimezone, since no time is involved.
          DateTime valueDate = DateTime.ParseExact(value, InvariantDateOnlyFormatString, InvariantDateTimeFormat);
          return valueDate.ToString("d", cultureInfo.DateTimeFormat);
        }

        case DataType.Decimal:
        {
          // NumberStyles.Any accepts grouping, signs, currency symbols, parentheses and exponents
          // in invariant form. For example, "1234.5" comes out as "1234,5" under a culture whose
          // decimal separator is a comma.
          Decimal decValue = Decimal.Parse(value, NumberStyles.Any, NumberFormatInfo.InvariantInfo);
          return decValue.ToString(cultureInfo.NumberFormat);
        }

        case DataType.Long:
          {
            // Only whitespace and a leading sign are allowed. Text outside the Int64 range throws
            // OverflowException, and nothing here catches it.
            Int64 intValue = Int64.Parse(value, NumberStyles.Integer, NumberFormatInfo.InvariantInfo);
            return intValue.ToString(cultureInfo.NumberFormat);
          }

        case DataType.Double:
          {
            Double fltValue = Double.Parse(value, NumberStyles.Float, NumberFormatInfo.InvariantInfo);
            return fltValue.ToString(cultureInfo.NumberFormat);
          }

        // Example: "1" gives "True". Boolean.ToString ignores cultureInfo, so the output is always
        // "True" or "False".
        case DataType.Boolean:  // Important:  db format for boolean is a string of "0" or "1"
          {
            if (value.Equals("1"))
            {
              Boolean valueBoolean = true;
              return valueBoolean.ToString();
            }
            else if(value.Equals("0"))
            {
              Boolean valueBoolean = false;
              return valueBoolean.ToString();
            }

            // Any other text, including "true", throws FormatException with the value as its
            // message.
            throw new FormatException(value);
          }

        // Reached only when javaClassName is null or empty, because listed names map to the other
        // cases and unlisted names already threw.
        case DataType.Unknown:
          CommonLogger.CommonLogger.LogVerbose("DataType is unknown. javaClassName: {0}", javaClassName);
          return value;

        default:
          throw new NotImplementedException(String.Format("Unexpected DataType: {0}. javaClassName: {1}", type, javaClassName));
      }
    }

    public static string GetCanonicalStringFromObject( object value )
    {
      try
      {
        if( value == null )
        {
            // Null becomes an empty string, never null.
            return String.Empty;
        }

        if( value is string )
        {
          return (string)value;
        }

        if( value is DateTime )
        {
          DateTime dtValue = (DateTime)value;
          // ToUniversalTime treats an Unspecified kind as local time and leaves Utc values
          // unchanged.
          DateTime utcDtValue = dtValue.ToUniversalTime();
          return utcDtValue.ToString(UTCFormatString, InvariantDateTimeFormat);
        }

        if( value is decimal )
        {
          decimal decValue = (decimal)value;
          // Invariant formatting gives "." as the decimal separator and no grouping, which
          // GetLocalString parses back.
          return decValue.ToString( NumberFormatInfo.InvariantInfo );
        }

        if( value is double )
        {
          double fltValue = (double)value;
          return fltValue.ToString( NumberFormatInfo.InvariantInfo );
        }

        // Only a boxed long matches here; a boxed int or short fails this test and falls through
        // to the throw.
        if( value is long )
        {
          long intValue = (long)value;
          return intValue.ToString( NumberFormatInfo.InvariantInfo );
        }

        if( value is bool )  // Important:  db format for boolean is a string of "0" or "1"
        {
          // Maps back to the same "1"/"0" form that GetLocalString reads.
          return (((bool)value == true) ? "1" : "0");
        }

        // NotImplementedException is not caught by the FormatException handler below, so
        // unsupported types reach the caller.
        throw new NotImplementedException();
      }
      catch( FormatException )
      {
        // Falls back to the value's own ToString, which may depend on the current culture.
        return value.ToString();
      }
    }

    /// <summary>
    /// This method is called to convert a date into an XPT message readable format.
    /// </summary>
    public static string GetCanonicalDateNoTimeString(DateTime dtValue)
    {
      try
      {
        // The conversion should result in a yyyy-mm-dd string
        return dtValue.ToString(InvariantDateOnlyFormatString, InvariantDateTimeFormat);
      }
      catch (FormatException)
      {
        return dtValue.ToString();
      }
    }

    /// <summary>
    /// Returns Unknown only for a null or empty name; any other name must be a TypeMap key.
    /// </summary>
    public static DataType GetTypeFromJavaClass( string javaClassName )
    {
      if( String.IsNullOrEmpty( javaClassName ) )
      {
        return DataType.Unknown;
      }

      DataType dataType;

      if( TypeMap.TryGetValue( javaClassName, out dataType ) )
      {
        return dataType;
      }

      // An unlisted name throws rather than mapping to Unknown, so adding a server type means
      // adding a TypeMap entry.
      throw new NotSupportedException( "Unexpected java data type. Name: " + javaClassName );
    }

    #endregion
  }
}
