/*
 * Decides whether bindings or expressions can carry time-zone sensitive data, and converts
 * worksheet date values between zones. Every check reduces to DataTypeCanHaveTzsd, which accepts
 * only types mapping to DataType.DateTime; trees are checked one attribute definition at a time.
 * Conversion reads a cell value as a date and moves it from the previous zone through UTC to the
 * current zone. It verifies the result by converting it back, then returns a serial date number,
 * or null when the value is left alone.
 */
using System;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.expression;
using oracle.adf.client.windows.excel.runtime.res;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
  internal static class TimeZoneComponentHelper
  {
    /// <summary>
    /// Stops at the first attribute, tree or list binding able to hold date/time data. Other
    /// binding kinds, such as actions, never count, and an empty container yields No.
    /// </summary>
    internal static TzSensitivity CheckBcForTzSensitivity(BindingContainer bc)
    {
      if (bc == null)
      {
        throw new ArgumentNullException("bc");
      }

      bool containsTzBindings = false;
      foreach (ControlBinding binding in bc.ControlBindings)
      {
        // action bindings dont have associated data types / classes
        if (binding is CtrlAttrsBinding)
        {
          // data type is a class such as "java.lang.String"
          var attrBinding = binding as CtrlAttrsBinding;
          string dataType = attrBinding.DataType;
          if (DataTypeCanHaveTzsd(dataType) == false)
          {
            continue;
          }

          Logger.CommonLogger.LogVerbose(
            "found potential for time zone sensitive data in attribute binding with id: {0}", binding.Id
          );
          containsTzBindings = true;
          break;
        }
        else if (binding is CtrlHierBinding)
        {
          var tree = binding as CtrlHierBinding;
          if (TreeHasTzsd(tree) == false)
          {
            continue;
          }
          containsTzBindings = true;
          break;
        }
        else if (binding is CtrlListBinding)
        {
          var listBinding = binding as CtrlListBinding;
          string dataType = listBinding.DataType;
          if (DataTypeCanHaveTzsd(dataType) == false)
          {
            continue;
          }

          Logger.CommonLogger.LogVerbose(
            "found potential for time zone sensitive data in list binding with id: {0}", binding.Id
          );
          containsTzBindings = true;
          break;
        }
      }

      return containsTzBindings ? TzSensitivity.Yes : TzSensitivity.No;
    }

    /// <summary>
    /// A null definition counts as not sensitive rather than as an error, so tree attributes
    /// without a definition are skipped.
    /// </summary>
    internal static bool BindingHasTzsd(AttributeDef def)
    {
      if (def == null)
      {
        return false;
      }

      string dataType = def.DataType;
      return DataTypeCanHaveTzsd(dataType);
    }

    internal static bool ExpressionHasTzsd(RTStringExpression expression)
    {
      if (expression == null)
      {
        throw new ArgumentNullException("expression");
      }
      return DataTypeCanHaveTzsd(expression.DataType);
    }

    /// <summary>
    /// Null or empty types return false before any mapping.
    /// </summary>
    internal static bool DataTypeCanHaveTzsd(string dataType)
    {
      if (string.IsNullOrEmpty(dataType))
      {
        return false;
      }

      // dataType is a class, map it to an object
      DataType asObject = DataUtils.GetTypeFromJavaClass(dataType);
      switch (asObject)
      {
        case DataType.DateTime:
          return true;
      }
      return false;
    }

    /// <summary>
    /// Returns true at the first attribute ID whose definition has a date/time type.
    /// </summary>
    internal static bool TreeHasTzsd(CtrlHierBinding tree)
    {
      if (tree == null)
      {
        throw new ArgumentNullException("tree");
      }

      var attrIds = tree.FindMatchingAttributeIDs(null, string.Empty);
      foreach (string attrId in attrIds)
      {
        AttributeDef def = tree.GetAttributeDef(attrId);
        if (BindingHasTzsd(def))
        {
          Logger.CommonLogger.LogVerbose(
            "found potential for time zone sensitive data in tree: {0}, node binding id: {1}", tree.Id, attrId
          );
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Value2 is written only when a converted value exists; false means the cell held nothing to
    /// convert. On a conversion failure the cell stays unchanged, its worksheet and address are
    /// logged, and the exception is rethrown.
    /// </summary>
    internal static bool ConvertCellValue(TimeZoneInfo previous, TimeZoneInfo current, ExcelRange cell)
    {
      if (previous == null)
      {
        throw new ArgumentNullException("previous");
      }
      if (current == null)
      {
        throw new ArgumentNullException("current");
      }
      if (cell == null)
      {
        throw new ArgumentNullException("cell");
      }

      object oldValue = cell.Value2;
      object newValue;
      try
      {
        newValue = ConvertCellValue(previous, current, oldValue);
        if (newValue == null)
        {
          return false;
        }
      }
      catch (RTErrors.TimeZoneConversionFailureException)
      {
        Logger.CommonLogger.LogVerbose(
          "failed to convert value '{0}' at: {1}!{2}", oldValue, cell.Worksheet, cell.Address
        );
        throw;
      }

      cell.Value2 = newValue;
      return true;
    }

    /// <summary>
    /// Returns a boxed serial date. Returns null for null input, for a value
    /// TryGetDateFromExcelValue doesn't read as a date, and for a time that doesn't exist in
    /// previous.
    /// </summary>
    internal static object ConvertCellValue(TimeZoneInfo previous, TimeZoneInfo current, object cellValue)
    {
      if (previous == null)
      {
        throw new ArgumentNullException("previous");
      }
      if (current == null)
      {
        throw new ArgumentNullException("current");
      }

      if (cellValue == null)
      {
        return null;
      }
      DateTime dtOld = DateTime.MinValue;
      if (CellValueHelper.TryGetDateFromExcelValue(cellValue, ref dtOld) == false)
      {
        // not claimed as a datetime value
        return null;
      }

      // TimeZoneInfo.ConvertTimeToUtc throws ArgumentException for a wall time skipped by a
      // daylight-saving change in the source zone, so such values are left as they are.
      if (previous.IsInvalidTime(dtOld))
      {
        // potential for an exception, skip
        Logger.CommonLogger.LogVerbose("skipping invalid date/time value: {0}", dtOld);
        return null;
      }
      
      DateTime dtNew = Convert(previous, current, dtOld);
      double newCellValue = CellValueHelper.GetExcelSerialDate(dtNew);
      return newCellValue;
    }

    /// <summary>
    /// Example: with previous at UTC+2 and current at UTC-5, a dtOld of 10:00 Unspecified gives
    /// 08:00 UTC and a dtNew of 03:00. A failed round trip throws
    /// TimeZoneConversionFailureException carrying dtOld.
    /// </summary>
    private static DateTime Convert(TimeZoneInfo previous, TimeZoneInfo current, DateTime dtOld)
    {
      DateTime dtOldUtc;
      DateTimeKind kind = dtOld.Kind;
      if (kind == DateTimeKind.Unspecified)
      {
        dtOldUtc = TimeZoneInfo.ConvertTimeToUtc(dtOld, previous);
      }
      else
      {
        // bring the value into the previous time zone before taking it to UTC
        dtOld = TimeZoneInfo.ConvertTime(dtOld, previous);
        // After ConvertTime, the value's Kind is consistent with previous, which ConvertTimeToUtc
        // requires for a Local or Utc input.
        dtOldUtc = TimeZoneInfo.ConvertTimeToUtc(dtOld, previous);
      }

      DateTime dtNew = TimeZoneInfo.ConvertTimeFromUtc(dtOldUtc, current);

      // perform validation of converted value
      if (VerifyConversion(previous, current, dtNew, dtOldUtc))
      {
        return dtNew;
      }

      // the conversion could not be verified, leave the cell value alone
      throw new RTErrors.TimeZoneConversionFailureException(
        new object[] { dtOld }
      );
    }

    /// <summary>
    /// Converts dtNew back to UTC in current and requires an exact match with dtOldUtc. It can
    /// differ when dtNew falls in a repeated hour of current, because ConvertTimeToUtc reads such a
    /// time as standard time.
    /// </summary>
    private static bool VerifyConversion(TimeZoneInfo previous, TimeZoneInfo current, DateTime dtNew, DateTime dtOldUtc)
    {
      DateTime dtNewUtc = TimeZoneInfo.ConvertTimeToUtc(dtNew, current);
      TimeSpan tsDiff = dtNewUtc.Subtract(dtOldUtc);
      bool verified = tsDiff.Equals(TimeSpan.Zero);
      if (verified == false)
      {
        Logger.CommonLogger.LogVerbose(
          "Failed to verify conversion. New: {0}, Old UTC: {1}, src: {2}, dest: {3}",
          dtNew, dtOldUtc, previous, current
        );
      }
      return verified;
    }
  }
}
