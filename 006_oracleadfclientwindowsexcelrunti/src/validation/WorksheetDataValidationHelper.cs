/*
 * Validates the single-cell input components that lie in a target sheet range and restyles each
 * one by its outcome. ValidateCellComponents asks the component manager for those components and
 * runs each through ValidateCellComponent. That method validates the component, then either
 * reapplies the cell's own style and borders or draws the shared error border.
 */
using System.Collections.Generic;

using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.runtime.uicomponent;
using oracle.adf.client.windows.excel.runtime.util;
using oracle.adf.client.windows.excel.runtime.worksheet;

namespace oracle.adf.client.windows.excel.runtime.validation
{
  /// <summary>
  /// This class validates the (few) CellInputForm components of a sheet.
  /// </summary>
  internal sealed class WorksheetDataValidationHelper : DataValidationHelper
  {
    private RuntimeWorksheet m_rtWorksheet;

    internal WorksheetDataValidationHelper(RuntimeWorksheet rtWorksheet)
    {
      m_rtWorksheet = rtWorksheet;
    }

    internal bool ValidateCellComponents(ExcelRange target)
    {
      IList<RTCellInputComponent> compList = m_rtWorksheet.ComponentManager.FindInputFormComponents(target);
      if (compList == null)
      {
        // No components in the target means nothing can fail.
        return true;
      }
      bool retVal = true;
      DataValidationResult results = new DataValidationResult();
      foreach (RTCellInputComponent rtComp in compList)
      {
        // The non-short-circuit &= validates and styles every component even after one fails.
        retVal &= ValidateCellComponent(rtComp, results);
      }
      return retVal;
    }

    private static bool ValidateCellComponent(RTCellInputComponent rtComp, DataValidationResult results)
    {
      ExcelRange range = rtComp.CellOrigin;
      if (range == null)
      {
        return true;
      }
      // validate will additionally add style & fire the value changed
      bool isValid = rtComp.Validate(results);
      // If in a merged range we need to get the merged area to cover whole area
      range = (range.IsInMergedArea) ? range.GetMergedArea() : range;
      // The merged area, when present, is styled so the whole merged cell shows the outcome, not
      // just its origin cell.
      if (isValid)
      {
        // Success apply formatting, if any
        range.ApplyStyleWithBorders(range.StyleName);
        return isValid;
      }
      // Invalid - Error and use error border for formatting
      DataValidationHelper.ApplyErrorBorder(range);
      return isValid;
    }// End validateCellComponent
  }
}
