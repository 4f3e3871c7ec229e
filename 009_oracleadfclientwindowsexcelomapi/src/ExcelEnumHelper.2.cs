/*
 * Maps the add-in's shift-direction and sheet-visibility enums to their Excel interop
 * counterparts, and maps interop sheet visibility back, with one switch per conversion. Any value
 * without a case, such as an integer cast to the enum type, throws ArgumentOutOfRangeException
 * carrying the parameter name and the value's text instead of returning a default.
 */
using System;

namespace oracle.adf.client.windows.excel.om.api {
  /// <summary>
  /// Utility helper class to convert Excel OM enums to the corresponding Microsoft.Office.Interop.Excel enums.
  /// </summary>
  static class ExcelEnumHelper {
    #region Conversion methods: from our ExcelOM enums to Microsoft.Office.Interop.Excel enums

    /// <summary>
    /// Insert and delete use separate enums because their valid directions differ: insert accepts
    /// right and down, delete below accepts up and left, so a delete direction cannot be passed
    /// here.
    /// </summary>
    internal static Microsoft.Office.Interop.Excel.XlInsertShiftDirection ConvertInsertShift(ExcelInsertShiftDirection shiftDirection) {
      switch (shiftDirection) {
        case ExcelInsertShiftDirection.ShiftToRight:
          return Microsoft.Office.Interop.Excel.XlInsertShiftDirection.xlShiftToRight;
        case ExcelInsertShiftDirection.ShiftDown:
          return Microsoft.Office.Interop.Excel.XlInsertShiftDirection.xlShiftDown;
        default:
          throw new System.ArgumentOutOfRangeException("shiftDirection", shiftDirection.ToString());
      }
    }

    internal static Microsoft.Office.Interop.Excel.XlDeleteShiftDirection ConvertDeleteShift(ExcelDeleteShiftDirection shiftDirection) {
      switch (shiftDirection) {
        case ExcelDeleteShiftDirection.ShiftUp:
          return Microsoft.Office.Interop.Excel.XlDeleteShiftDirection.xlShiftUp;
        case ExcelDeleteShiftDirection.ShiftToLeft:
          return Microsoft.Office.Interop.Excel.XlDeleteShiftDirection.xlShiftToLeft;
        default:
          throw new System.ArgumentOutOfRangeException("shiftDirection", shiftDirection.ToString());
      }
    }

    /// <summary>
    /// Paired with the overload below, which is chosen by argument type; the two map the same three
    /// values in opposite directions, so a round trip returns the starting value, for example
    /// VeryHidden to xlSheetVeryHidden and back to VeryHidden.
    /// </summary>
    internal static Microsoft.Office.Interop.Excel.XlSheetVisibility ConvertVisibility(ExcelWorksheetVisibility visibility) {
      switch (visibility) {
        case ExcelWorksheetVisibility.Visible:
          return Microsoft.Office.Interop.Excel.XlSheetVisibility.xlSheetVisible;
        case ExcelWorksheetVisibility.Hidden:
          return Microsoft.Office.Interop.Excel.XlSheetVisibility.xlSheetHidden;
        case ExcelWorksheetVisibility.VeryHidden:
          return Microsoft.Office.Interop.Excel.XlSheetVisibility.xlSheetVeryHidden;
        default:
          throw new System.ArgumentOutOfRangeException("visibility", visibility.ToString());
      }
    }

    #endregion

    #region Conversion methods: from Microsoft.Office.Interop.Excel enums to our ExcelOM enums

    internal static ExcelWorksheetVisibility ConvertVisibility(Microsoft.Office.Interop.Excel.XlSheetVisibility visibility) {
      switch (visibility) {
        case Microsoft.Office.Interop.Excel.XlSheetVisibility.xlSheetHidden:
          return ExcelWorksheetVisibility.Hidden;
        case Microsoft.Office.Interop.Excel.XlSheetVisibility.xlSheetVeryHidden:
          return ExcelWorksheetVisibility.VeryHidden;
        case Microsoft.Office.Interop.Excel.XlSheetVisibility.xlSheetVisible:
          return ExcelWorksheetVisibility.Visible;
        default:
          throw new System.ArgumentOutOfRangeException("visibility", visibility.ToString());
      }
    }

    #endregion
  }
} // namespace
