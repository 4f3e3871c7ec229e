using System;
using System.Collections.Generic;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.expression;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.excel.runtime.validation;


namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
  /// <summary>
  /// Helper class for performing data validations.
  /// </summary>
  internal sealed class RTValidator
  {
    internal RTValidator(AttributeDef attributeDef, RTSubcomponent rtSubcomp)
    {
      m_attributeDef = attributeDef;
      m_subcomponent = rtSubcomp;
    }

    /// <summary>
    /// Validate the value in the Excel cell.
    /// </summary>
    /// <param name="result">The results collection in which to store the validation errors.</param>
    /// <returns>True if no errors, otherwise false.</returns>
    internal bool Validate(DataValidationResult result)
    {
      ExcelRange origin = m_subcomponent.CellOrigin;
      object cellValue = origin == null ? null : origin.Value2;
      return Validate(cellValue, result);
    }

    /// <summary>
    /// Validate the given value for this cell.
    /// </summary>
    /// <param name="value">The value to validate. </param>
    /// <param name="result">The results collection in which to store the validation errors.</param>
    /// <returns>True if no errors, otherwise false.</returns>
    internal bool Validate(Object value, DataValidationResult result)
    {
      if (result != null)
      {
        result.CurrentSource = SourceLabel;
      }

      bool retVal = true;
      foreach (IDataValidator validator in Validators)
      {
        retVal &= validator.Validate(m_attributeDef, value, result);
      }
      return retVal;
    }

    private string SourceLabel
    {
      get
      {
        //column
        RTColumn rtCol = m_subcomponent.Owner as RTColumn;
        if (rtCol != null)
        {
          //table column
          return rtCol.HeaderValue;
        }

        //cell comp
        ExcelRange origin = m_subcomponent.CellOrigin;

        return origin == null ? null : 
          StringHelper.SafeFormat(DataValidationResources.InvalidFormCellLabel, origin.Address);
      }
    }

    private AttributeDef m_attributeDef;
    private RTSubcomponent m_subcomponent;

    //Ordered list of active validators
    private static readonly List<IDataValidator> Validators = new List<IDataValidator>
      {
        new MandatoryValidator(),
        new TypeValidator()
      };
  }
}
