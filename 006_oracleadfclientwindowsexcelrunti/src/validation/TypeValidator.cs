/*
 * Checks one entered value against the data type named by an attribute definition, returning true
 * when the value fits or when there is no type to check. The type name is mapped through
 * DataUtils.GetTypeFromJavaClass and a per-type helper decides. On failure, the message and action
 * text that the helper stored in two fields for the current call become a warning added to the
 * optional result.
 */
using System;

using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.common.logging;

namespace oracle.adf.client.windows.excel.runtime.validation
{
  /// <summary>
  /// Validates against the datatype in AttributeDef
  /// </summary>
  internal sealed class TypeValidator : IDataValidator
  {
    private string m_msgText;
    private string m_actionText;

    public bool Validate(AttributeDef attrDef, Object value, DataValidationResult result)
    {
      // Cleared on every call so text from an earlier failure is never attached to this one.
      m_msgText = null;
      m_actionText = null;

      // Constraint: only validates entered values and Excel value type runtime types
      if (value == null || string.IsNullOrEmpty(attrDef.DataType))
      {
	    // Null values and attributes without a data type always pass.
	    return true;
      }

      bool retVal;

      switch (DataUtils.GetTypeFromJavaClass(attrDef.DataType))
      {
        case oracle.adf.client.windows.datamanager.DataType.Unknown:
          Logger.CommonLogger.LogVerbose("Unknown data type encountered during data entry validation.");
          // Unknown types pass rather than blocking entry, and only a verbose log records them.
          return true;

        case oracle.adf.client.windows.datamanager.DataType.String:
          // Quietly ignore this
          return true;

        // There is no No-time date/date-time toggle control for setting the
        // type, so if the cell contains a valid Excel Date or DateTime type
        // consider this valid
        case oracle.adf.client.windows.datamanager.DataType.DateNoTime:
        case oracle.adf.client.windows.datamanager.DataType.DateTime:
          // The initial value only satisfies the ref parameter; only the success flag of the
          // conversion is used.
          DateTime dvalue = DateTime.UtcNow;
          if (!(retVal = CellValueHelper.TryGetDateFromExcelValue(value, ref dvalue)))
          {
            // The type is mapped again to choose between date and date-time wording for the
            // message.
            if (DataType.DateNoTime.Equals(DataUtils.GetTypeFromJavaClass(attrDef.DataType)))
            {
              m_msgText = res.DataValidationResources.InvalidValueTypeDate;
              m_actionText = res.DataValidationResources.InvalidValueTypeDateAction;
            }
            else
            {
              m_msgText = res.DataValidationResources.InvalidValueTypeDateTime;
		      m_actionText = res.DataValidationResources.InvalidValueTypeDateTimeAction;
	        }
          }
          break;

        // Numeric types - validating a Whole Number could check for recognizeable native value types;
        // we consider whole numbers to be either Long or integral Decimal/Double values
        case oracle.adf.client.windows.datamanager.DataType.Decimal:
        case oracle.adf.client.windows.datamanager.DataType.Double:
          retVal = IsNumber(value);
          break;

        case oracle.adf.client.windows.datamanager.DataType.Long:
          retVal = IsWholeNumber(value);
          break;

        case oracle.adf.client.windows.datamanager.DataType.Boolean:
          retVal = IsBoolean(value);
          break;

        default:
          // Any other mapped type throws NotSupportedException instead of passing.
          throw new NotSupportedException();
      } // End switch

      // Add to result if it failed
      if (!retVal && result != null)
      {
        // Failures are reported as warnings; with a null result only the return value shows the
        // failure.
        result.Add(new DataValidationMessage(m_msgText, m_actionText, DataValidationMessage.MessageLevel.WARNING));
		Logger.CommonLogger.LogVerbose("Invalid value '{0}' for data type '{1}'", new Object[] { value, DataUtils.GetTypeFromJavaClass(attrDef.DataType) });
      }
      return retVal;
    } // end Validate


    private bool IsNumber(Object value)
    {
      // Numeric runtime types pass with no range or sign check.
      if (value is int || value is long || value is double || value is decimal)
      {
        return true;
      }
      // Excel types can be stored as string type - quiet check no exception
      if (value is string)
      {
        // Dont pass through, just return true
        decimal decValue;
        // decimal.TryParse uses the current culture and rejects exponents, so "1e5" fails here but
        // passes the double check below.
        if (decimal.TryParse((string)value, out decValue))
        {
          return true;
        }
        double dblValue;
        if (double.TryParse((string)value, out dblValue))
        {
          return true;
        }
      }
      m_msgText = res.DataValidationResources.InvalidValueTypeNumber;
      m_actionText = res.DataValidationResources.InvalidValueTypeNumberAction;
      return false;
    }// End IsNumber

    private bool IsWholeNumber(Object value)
    {
      // Long
      if (value is long || value is int)
      {
        return true;
      }
      // Decimal - test if the remainder when divided by 1 is 0. This will
	  // determine if the value is .0, .0000 whatever as being integral
	  if (value is decimal && ((decimal)value % decimal.One) == decimal.Zero)
	  {
		// Reached when the remainder is zero, as with 3.00m % 1 = 0, while 3.5m leaves 0.5 and
		// falls through; doubles follow the same rule below.
		return true;
	  }
      // Double, same as decimal but the MOD 1 is double so compare with .0
	  if (value is double && ((double)value % 1) == 0.0)
      {
        return true;
      }
      // Excel numeric cells are double types, so string value values may be missed by the above binding checks
      // TryParse will determine if the the whole string contains only numeric encodings such as
      // "1.", "1.0", ".0", "1", etc; explicitly subtle but should work
      if (value is string)
      {
        decimal dval;
        // A string passes only if it parses as a decimal with no fractional part: "1.0" passes,
        // "1.5" fails, and "1e5" fails because decimal parsing rejects exponents.
        if (decimal.TryParse((string)value, out dval))
		{
	      if ((dval % decimal.One) == decimal.Zero)
	      {
		    return true;
	      }
        }
      }
      m_msgText = res.DataValidationResources.InvalidValueTypeWholeNumber;
      m_actionText = res.DataValidationResources.InvalidValueTypeWholeNumberAction;
      return false;
    }// End IsWholeNumber

    private bool IsBoolean(Object value)
    {
      // Boolean
      if (value is bool)
      {
        return true;
      }// Excel types can be stored as string type - quiet no exception
      if (value is string)
      {
        // Does nothing except return true if it parses the value
        bool boolValue;
        // bool.TryParse accepts "True" or "False" in any letter case, with surrounding white
        // space; "1" or "yes" fail.
        if (bool.TryParse((string)value, out boolValue))
        {
          return true;
        }
      }
      m_msgText = res.DataValidationResources.InvalidValueTypeBoolean;
      m_actionText = res.DataValidationResources.InvalidValueTypeBooleanAction;
      return false;
    }//End IsBoolean
  }
}
