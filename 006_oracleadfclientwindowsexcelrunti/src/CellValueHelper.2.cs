using System;
using System.Globalization;
using System.Diagnostics.CodeAnalysis;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.datamanager;
using Logger = oracle.adf.client.windows.common.logging.Logger;


namespace oracle.adf.client.windows.excel.runtime
{
  /// <summary>
  /// Helper class for getting cell value from binding object.
  /// </summary>
  static class CellValueHelper
  {
    static readonly CultureInfo USCulture = new CultureInfo(1033, false);
    /// <summary>
    /// Gets the representation of the value to be stored in a given cell.
    /// </summary>
    /// <param name="val">The cell value to render to the cell.</param>
    /// <returns>The value to place in the cell as a string (the default type for Excel COM).</returns>
    internal static string GetCellValueFromBinding( string val )
    {
      if ( !string.IsNullOrEmpty( val ) && val[0] == '=' )
      {
        return "'" + val;
      }
      return val;
    }

    /// <summary>
    /// Gets the local string version of the cell value.
    /// </summary>
    /// <param name="cellValue">cell value</param>
    /// <param name="dataType">data type of attr</param>
    /// <returns>Local string version of the cell value.</returns>
    internal static string GetCanonicalStringFromCellValue( Object cellValue, string dataType )
    {
      if ( cellValue == null || string.IsNullOrEmpty( dataType ) )
      {
        return string.Empty;
      }
      DataType type = DataUtils.GetTypeFromJavaClass( dataType );
      switch ( type )
      {
        case DataType.Unknown:
          return string.Empty;
        case DataType.String:
          if ( cellValue is string )
          {
            return ( string )cellValue;
          }
          break;
        case DataType.Timestamp:
          DateTime tsValue = DateTime.UtcNow;
          if ( TryGetDateFromExcelValue( cellValue, ref tsValue ) )
          {
            return DataUtils.GetCanonicalStringFromObject( tsValue );
          }
          break;
        case DataType.Date:
          DateTime dValue = DateTime.UtcNow;
          if ( TryGetDateFromExcelValue( cellValue, ref dValue ) )
          {
            return DataUtils.GetCanonicalDateNoTimeString( dValue );
          }
          break;
        case DataType.Double:
          if ( cellValue is double || cellValue is decimal || cellValue is long )
          {
            return DataUtils.GetCanonicalStringFromObject( cellValue );
          }
          decimal dout = 0;
          if ( cellValue is string && decimal.TryParse( ( string )cellValue, out dout ) )
          {
            return DataUtils.GetCanonicalStringFromObject( dout );
          }
          break;
        case DataType.Int:
          if ( cellValue is double || cellValue is decimal || cellValue is long )
          {
            return DataUtils.GetCanonicalStringFromObject( cellValue );
          }
          long lout = 0;
          if ( cellValue is string && long.TryParse( ( string )cellValue, out lout ) )
          {
            return DataUtils.GetCanonicalStringFromObject( lout );
          }
          break;
        case DataType.Number:
          if ( cellValue is double || cellValue is decimal || cellValue is long )
          {
            return DataUtils.GetCanonicalStringFromObject( cellValue );
          }
          double out1 = 0;
          if ( cellValue is string && double.TryParse( ( string )cellValue, out out1 ) )
          {
            return DataUtils.GetCanonicalStringFromObject( out1 );
          }
          break;
        case DataType.Boolean:
          if ( cellValue is bool )
          {
            return DataUtils.GetCanonicalStringFromObject( ( bool )cellValue );
          }
          bool bout = false;
          if ( cellValue is string && bool.TryParse( ( string )cellValue, out bout ) )
          {
            return DataUtils.GetCanonicalStringFromObject( bout );
          }
          break;
        default:
          throw new System.NotImplementedException();
      }
      return cellValue.ToString();
    }

    /// <summary>
    /// Tries to get DateTime value from Excel's date implementation (which is a double value or otherwise culture sensitive).
    /// </summary>
    /// <param name="cellValue">cell value</param>
    /// <param name="dtValue">return datetime value</param>
    /// <returns>Success or failure</returns>
    [SuppressMessage( "Microsoft.Reliability", "CA2001:AvoidCallingProblematicMethods", MessageId = "System.DateTime.FromOADate", Justification = "We call FromOADate but the double has already been validated to be within the acceptable range" )]
    internal static bool TryGetDateFromExcelValue( Object cellValue, ref DateTime dtValue )
    {
      if ( cellValue == null )
      {
        return false;
      }

      if ( cellValue is double )
      {
        try
        {
          double dt = ( double )cellValue;
          if ( dt < 61 )
          {
            //To be Excel serial date compatible differed by 1.
            dt = dt + 1;
          }
          dtValue = DateTime.FromOADate( dt );
          return true;
        }
        catch ( System.ArgumentException )
        {
          return false;
        }
      }

      return cellValue is string && DateTime.TryParse( ( string )cellValue, out dtValue );
    }

    /// <summary>
    /// Returns the US most senseable string for a value given some data type
    /// when typing strings into the cell for data binding.  This makes sure 
    /// that strings such as 12/5/2007 are correctly seen as dates and not strings
    /// when typed by a non-US user.
    /// </summary>
    /// <param name="value">Value to place in cell.</param>
    /// <param name="dataType">The datatype of that value.</param>
    /// <param name="context">Context information used for logging.</param>
    /// <returns>The string representing the value.</returns>
    internal static string GetUSString( string value, string dataType, string context = null )
    {
      try
      {
        return DataUtils.GetLocalString( value, dataType, USCulture );
      }
      catch ( Exception ex )
      {
        Logger.CommonLogger.LogVerbose("Exception: {0} arose converting value to: {1}. Context: {2}",
           ex.GetType().Name, dataType, context);
        throw;
      }
    }


    /// <summary>
    /// This method is used to return the OA date as a double for serializing out the DateTime to
    /// the XML cache.
    ///
    /// Subtle detail, Excel serialDates are off by one for day 60 as Excel 1900 thought 1900 was a leap year.
    /// </summary>
    /// <param name="dt">The date to convert.</param>
    /// <returns>The serial date.</returns>
    internal static double GetExcelSerialDate( DateTime dt )
    {
      double serialDate = dt.ToOADate();
      return ( serialDate >= 61 ) ? serialDate : ( serialDate - 1 );
    }
  }
}
