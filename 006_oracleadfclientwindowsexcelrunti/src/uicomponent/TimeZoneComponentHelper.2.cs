/*
 * Decides whether a binding container's data may hold time-zone-sensitive values, and moves date
 * cells from one time zone to another. Every sensitivity check ends in DataTypeCanHaveTzsd, which
 * treats only the type that GetTypeFromJavaClass maps to TimestampWithLocalTimeZone as sensitive.
 * CheckBcForTzSensitivity applies that test to attribute and list bindings directly, and to tree
 * bindings through TreeHasTzsd and BindingHasTzsd. Conversion runs from the ExcelRange overload to
 * the object overload, which reads the cell's date. It then goes to Convert, which passes through
 * UTC and checks its result with VerifyConversion before the serial date is written back. All
 * members are static and share no state.
 */
using System;
using System.Linq;

using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.res;


using MC = oracle.adf.client.windows.excel.common.Constants.MappingsDefinition;
using RT = oracle.adf.client.windows.excel.runtime;
using static oracle.adf.client.windows.datamanager.DataUtils;
using oracle.adf.client.windows.excel.runtime.expression;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
  /// <summary>
  ///  Helper for time zone aware operations.
  /// </summary>
  internal static class TimeZoneComponentHelper
  {
    
    /// <summary>
    /// Checks the binding container for any bindings that may be time zone sensitive.
    /// </summary>
    /// <param name="bc">the binding container to check</param>
    /// <returns>
    /// indicates whether the container has any bindings that may be time zone sensitive at runtime
    /// </returns>
    /// <exception cref="ArgumentNullException">When the argument is null</exception>
    /// <remarks>
    /// Note this checks a specific binding container, this does not include any parent or child
    /// binding container data.
    /// </remarks>
    internal static TzSensitivity CheckBcForTzSensitivity(BindingContainer bc)
    {
      if (bc == null) throw new ArgumentNullException("bc");

      // The flag stays false unless a binding matches, and the first match ends the scan, so at
      // most one binding is logged per call.
      bool tzsd = false;

      // Only this container's ControlBindings are scanned; a binding that is none of the three
      // types tested below is skipped without logging.
      foreach (ControlBinding binding in bc.ControlBindings)
      {
        if (binding is CtrlAttrsBinding)
        {
          // For an attribute binding of a type that cannot be sensitive, the continue skips the
          // hierarchy and list tests for that binding.
          if(!DataTypeCanHaveTzsd(((CtrlAttrsBinding)binding).DataType))
          {
            continue;
          }

          Logger.CommonLogger.LogVerbose("found potential for time zone sensitive data in attribute binding with id: {0}", binding.Id);
          tzsd = true;
          break;          
        }

        if (binding is CtrlHierBinding)
        {
          // TreeHasTzsd logs the matching node itself, so no log line is written here for trees.
          if (!TreeHasTzsd((CtrlHierBinding)binding)) 
          { 
            continue; 
          }
                    
          tzsd = true;
          break;
        }

        if (binding is CtrlListBinding && DataTypeCanHaveTzsd(((CtrlListBinding)binding).DataType))
        {
          Logger.CommonLogger.LogVerbose("found potential for time zone sensitive data in list binding with id: {0}", binding.Id);
          tzsd = true;
          break;
        }
      }

      // Only Potential or None is produced: a match means a data type may carry a local-time-zone
      // timestamp, not that any current value does.
      return tzsd ? TzSensitivity.Potential : TzSensitivity.None;
    }

    /// <summary>
    /// Checks the definition to see if it could be time zone sensitive.
    /// </summary>
    /// <param name="def">the definition to check</param>
    /// <returns>
    /// indicates the attribute definition may be time zone sensitive at runtime
    /// </returns>
    internal static bool BindingHasTzsd(AttributeDef def) 
    {
      // A null definition counts as not sensitive instead of throwing, unlike the expression and
      // tree checks, so TreeHasTzsd can pass GetAttributeDef's result through unchecked.
      if (def == null) 
      {
        return false;
      }
      return DataTypeCanHaveTzsd(def.DataType);
    }


    /// <summary>
    /// Checks the expression to see if it could be time zone sensitive.
    /// </summary>
    /// <param name="expression">the expression to check</param>
    /// <returns>
    /// indicates the expression may be time zone sensitive at runtime
    /// </returns>
    internal static bool ExpressionHasTzsd(RTStringExpression expression )
    {
      // A null expression throws, but an expression whose DataType is null or empty just gives
      // false.
      if (expression == null) throw new ArgumentNullException("expression");
      return DataTypeCanHaveTzsd(expression.DataType);
    }

    /// <summary>
    /// Checks string data type representation to see if it is time zone sensitive.
    /// </summary>
    /// <param name="dataType">the string data type to check</param>
    /// <returns>
    /// indicates the dataType may be time zone sensitive at runtime
    /// </returns>
    internal static bool DataTypeCanHaveTzsd(string dataType)
    {
      // Null or empty type strings are never passed to GetTypeFromJavaClass and count as not
      // sensitive.
      if (string.IsNullOrEmpty(dataType)) return false;
      
      // make sure the view object string type representation is a time zone aware type
      if (GetTypeFromJavaClass(dataType) == DataType.TimestampWithLocalTimeZone) 
      { 
        return true;
      }
      else
      {
        return false;
      }
    }

    /// <summary>
    /// Checks the tree all of the bindings for potential time zone sensitivity.
    /// </summary>
    /// <param name="tree">the hierarchy to check</param>
    /// <returns>whether there is potential for being time zone sensitive at runtime</returns>
    internal static bool TreeHasTzsd(CtrlHierBinding tree)
    {
      if (tree == null) throw new ArgumentNullException("tree");

      // Each attribute ID that FindMatchingAttributeIDs returns for these arguments is checked in
      // order, and the first whose definition may be sensitive ends the search with true.
      foreach (string attr in tree.FindMatchingAttributeIDs(null, string.Empty))
      {
        string nodeDefName;
        // nodeDefName only satisfies the out parameter and is not read afterwards.
        AttributeDef def = tree.GetAttributeDef(attr, out nodeDefName);

        if (BindingHasTzsd(def))
        {
          Logger.CommonLogger.LogVerbose("found potential for time zone sensitive data in tree: {0}, node binding id: {1}", tree.Id, attr);
          return true;
        }
      }
        
      // A tree with no attribute IDs, or whose definitions are all null or of non-sensitive types,
      // gives false.
      return false;
    }

    /// <summary>
    /// Converts time zone sensitive value using the specified time zone.
    /// </summary>
    /// <param name="previous">the previous time zone</param>
    /// <param name="current">the current time zone</param>
    /// <param name="cell">the date time value cell to convert</param>
    /// <returns>
    ///  true is the value was changed, otherwise false if it stayed the same
    /// </returns>
    /// <remarks>
    /// Only updates the cell if the value changed or is different. For example, may arise
    /// if invalid cell data exists so no conversion can take place.
    /// </remarks>
    /// <exception cref="ArgumentNullException">When the cell is null</exception>
    internal static bool ConvertCellValue(TimeZoneInfo previous, TimeZoneInfo current, ExcelRange cell)
    {
      if (previous == null) throw new ArgumentNullException("previous");
      if (current == null) throw new ArgumentNullException("current");
      if (cell == null) throw new ArgumentNullException("cell");

      // Value2 is read once and kept for the failure log, since the cell is only written after a
      // conversion succeeds.
      object oldValue  = cell.Value2;
      object converted;

      try
      {
        // Null from the object overload means the value was empty, not a date, or an invalid time
        // in the previous zone; the cell is then left untouched.
        converted = ConvertCellValue(previous, current, oldValue);

        if (converted == null) 
        {
          return false; 
        }
      }
      catch (RTErrors.TimeZoneConversionFailureException)
      {
        // if the conversion fails give improved context
        Logger.CommonLogger.LogVerbose("failed to convert value '{0}' at: {1}!{2}", oldValue, cell.Worksheet, cell.Address);
        // The bare throw keeps the original exception and its stack; only the verbose log gains
        // the worksheet and address.
        throw;
      }

      // store the converted serial date value
      cell.Value2 = converted;

      // True is returned whenever a converted value was written; the converted value is not
      // compared with oldValue, so equal offsets in both zones still give true.
      return true;
    }

    /// <summary>
    /// Converts time zone sensitive value using the specified time zone.
    /// </summary>
    /// <param name="previous">the previous time zone</param>
    /// <param name="current">the current time zone</param>
    /// <param name="cellValue">the value to convert</param>
    /// <returns>
    /// the new serial converted value (no conversion takes place if the value is null, not a date, etc)
    /// </returns>
    /// <exception cref="ArgumentNullException">When a time zone is null</exception>
    internal static object ConvertCellValue(TimeZoneInfo previous, TimeZoneInfo current, object cellValue)
    {
      if (previous == null) throw new ArgumentNullException("previous");
      if (current == null) throw new ArgumentNullException("current");

      // A null cell value returns null before any date parsing.
      if (cellValue == null) 
      {
        return null;
      }

      // oldDate is only used after TryGetDateFromExcelValue reports success.
      DateTime oldDate = default(DateTime);

      if (!CellValueHelper.TryGetDateFromExcelValue(cellValue, ref oldDate))
      {
        return null;
      }

      // An invalid time is a wall-clock time skipped by a daylight-saving jump in the previous
      // zone, such as 02:30 on a night when clocks jump from 02:00 to 03:00; it has no UTC
      // instant, and TimeZoneInfo.ConvertTimeToUtc throws ArgumentException for it, so such values
      // are skipped instead.
      if (previous.IsInvalidTime(oldDate))
      {
        Logger.CommonLogger.LogVerbose("skipping invalid date/time value: {0}", oldDate);
        return null;
      }

      // return the date time as a serial date
      return CellValueHelper.GetExcelSerialDate(Convert(previous, current, oldDate));
    }

    /// <summary>
    /// Converts the specified DateTime to the corresponding local time in the current TimeZone
    /// to the corresponding local time in the new timeZone.
    /// </summary>
    /// <param name="previous">
    /// The previous TimeZone   
    /// </param>
    /// <param name="current">
    /// The current TimeZone          
    /// </param>
    /// <param name="dtOld">
    /// The DateTime to convert. This is assumed to be in local time for the current time zone.
    /// </param>
    /// <returns>
    /// The DateTime converted to local for the new time zone.
    /// </returns>
    /// <remarks>
    /// This is a helper to convert the decoupled time zone via UTC, as it is a 
    /// well known value.
    /// 
    /// If the date is Kind Local or Kind UTC it will first be converted to Local Time using
    /// the previous TimeZone.
    /// </remarks>
    /// <exception cref="oracle.adf.client.windows.excel.runtime.res.RTErrors.TimeZoneConversionFailureException"></exception>
    private static DateTime Convert(TimeZoneInfo previous, TimeZoneInfo current, DateTime dtOld)
    {
      // Example: an Unspecified 10:00 with previous at UTC+2 gives oldUtc 08:00; with current at
      // UTC-5, newLocal is 03:00.
      DateTime oldUtc;
      DateTime newLocal;

      // Unspecified values are taken as wall-clock time in the previous zone; Local and Utc values
      // are first moved into that zone and then converted to UTC.
      if (dtOld.Kind == DateTimeKind.Unspecified) 
      {         
        // if kind is not local implicitly assume the value is in local time of the previous/old time zone
        oldUtc = TimeZoneInfo.ConvertTimeToUtc(dtOld, previous);
      }
      else 
      {
        // normalize to local for the old time zone if the datetime is in local or UTC values
        dtOld = TimeZoneInfo.ConvertTime(dtOld, previous);

        // convert the old DateTime to the equivalent UTC DateTime.
        oldUtc = TimeZoneInfo.ConvertTimeToUtc(dtOld, previous);
      }

      // convert 
      newLocal = TimeZoneInfo.ConvertTimeFromUtc(oldUtc, current);

      // The round trip converts newLocal back to UTC in current and requires an exact match with
      // oldUtc, so 03:00 in the example must map back to 08:00 UTC.
      if (VerifyConversion(previous, current, newLocal, oldUtc))
      {
        return newLocal;
      }

      // Reached when the round trip differs, for example when newLocal falls in a repeated
      // fall-back hour of current, which ConvertTimeToUtc reads as standard time and so lands one
      // hour away; dtOld here is already normalized to the previous zone for Local or Utc input.
      throw new RTErrors.TimeZoneConversionFailureException(dtOld);
    }

    /// <summary>
    /// Converts the DateTime to UTC with respect to the specified timeZone  and verifies
    /// it equals the oldValue.
    /// </summary>
    /// <param name="previous">the source time zone information</param>
    /// <param name="current">the desination time zone information</param>
    /// <param name="dtNew">the new DateTime of interest (assumed to be in the specified target)</param>
    /// <param name="dtOldUtc">
    /// the old UTC DateTime that we are verifying is equivalent, must be a Utc
    /// value
    /// </param>
    /// <returns>
    /// whether the tested values are self-consistent with the tested time zone
    /// </returns>
    private static bool VerifyConversion(TimeZoneInfo previous, TimeZoneInfo current, DateTime dtNew, DateTime dtOldUtc)
    {
      // Starting false means an ArgumentException from ConvertTimeToUtc counts as a failed check
      // instead of propagating.
      bool converted = false;
      // convert from the supplied description/timezone info to UTC
      try
      {
        // The comparison is exact to the tick: any nonzero difference fails.
        converted = TimeZoneInfo.ConvertTimeToUtc(dtNew, current).Subtract(dtOldUtc).Equals(TimeSpan.Zero);
      }
      catch (ArgumentException ae)
      {
        Logger.CommonLogger.LogError(ae.Message);
      }
     
      if(!converted)
      {
        // Both failure paths, a mismatch and a caught exception, reach this log before Convert
        // throws TimeZoneConversionFailureException.
        Logger.CommonLogger.LogVerbose("Failed to verify conversion. New: {0}, Old UTC: {1}, src: {2}, dest: {3}", dtNew, dtOldUtc, previous, current);
      }

      return converted;
    }
  }
}
