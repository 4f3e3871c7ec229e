/*
 * Converts the add-in's shift-direction and sheet-visibility enumerations to and from the interop
 * Xl values, one switch per conversion. Any value without a case, including an integer cast to the
 * enum, throws ArgumentOutOfRangeException naming the parameter and giving the value's text.
 */
using System;
using Microsoft.Office.Interop.Excel;

namespace oracle.adf.client.windows.excel.om.api
{
    internal static class ExcelEnumHelper
    {
        /// <summary>
        /// Maps insert shifts one to one: ShiftToRight becomes xlShiftToRight and ShiftDown becomes
        /// xlShiftDown.
        /// </summary>
        internal static XlInsertShiftDirection ConvertInsertShift(
            ExcelInsertShiftDirection shiftDirection)
        {
            switch (shiftDirection)
            {
                case ExcelInsertShiftDirection.ShiftToRight:
                    return XlInsertShiftDirection.xlShiftToRight;
                case ExcelInsertShiftDirection.ShiftDown:
                    return XlInsertShiftDirection.xlShiftDown;
                default:
                    throw new ArgumentOutOfRangeException("shiftDirection", shiftDirection.ToString());
            }
        }

        /// <summary>
        /// Maps delete shifts one to one: ShiftToLeft becomes xlShiftToLeft and ShiftUp becomes
        /// xlShiftUp.
        /// </summary>
        internal static XlDeleteShiftDirection ConvertDeleteShift(
            ExcelDeleteShiftDirection shiftDirection)
        {
            switch (shiftDirection)
            {
                case ExcelDeleteShiftDirection.ShiftToLeft:
                    return XlDeleteShiftDirection.xlShiftToLeft;
                case ExcelDeleteShiftDirection.ShiftUp:
                    return XlDeleteShiftDirection.xlShiftUp;
                default:
                    throw new ArgumentOutOfRangeException("shiftDirection", shiftDirection.ToString());
            }
        }

        /// <summary>
        /// Covers all three visibility states, so converting to Xl and back returns the starting
        /// value.
        /// </summary>
        internal static XlSheetVisibility ConvertVisibility(ExcelWorksheetVisibility visibility)
        {
            switch (visibility)
            {
                case ExcelWorksheetVisibility.Visible:
                    return XlSheetVisibility.xlSheetVisible;
                case ExcelWorksheetVisibility.Hidden:
                    return XlSheetVisibility.xlSheetHidden;
                case ExcelWorksheetVisibility.VeryHidden:
                    return XlSheetVisibility.xlSheetVeryHidden;
                default:
                    throw new ArgumentOutOfRangeException("visibility", visibility.ToString());
            }
        }

        /// <summary>
        /// The reverse mapping; for example xlSheetVeryHidden gives VeryHidden.
        /// </summary>
        internal static ExcelWorksheetVisibility ConvertVisibility(XlSheetVisibility visibility)
        {
            switch (visibility)
            {
                case XlSheetVisibility.xlSheetHidden:
                    return ExcelWorksheetVisibility.Hidden;
                case XlSheetVisibility.xlSheetVeryHidden:
                    return ExcelWorksheetVisibility.VeryHidden;
                case XlSheetVisibility.xlSheetVisible:
                    return ExcelWorksheetVisibility.Visible;
                default:
                    throw new ArgumentOutOfRangeException("visibility", visibility.ToString());
            }
        }
    }
}
