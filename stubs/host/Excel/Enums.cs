// Stand-in for the host (not the real Excel): the Excel enumerations the add-in uses, with Excel's values.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Each enum holds only some of Excel's members; an Excel value that is missing here still
    /// casts to the type but has no name, so ToString gives the bare number.
    /// </summary>
    public enum XlApplicationInternational { xlListSeparator = 5, xlDecimalSeparator = 3, xlNonEnglishFunctions = 34 }
    public enum XlAutoFilterOperator { xlAnd = 1, xlOr = 2 }
    public enum XlBorderWeight { xlHairline = 1, xlThin = 2, xlMedium = -4138, xlThick = 4 }
    public enum XlBordersIndex { xlDiagonalDown = 5, xlDiagonalUp = 6, xlEdgeLeft = 7, xlEdgeTop = 8, xlEdgeBottom = 9, xlEdgeRight = 10, xlInsideVertical = 11, xlInsideHorizontal = 12 }
    public enum XlCellType { xlCellTypeConstants = 2, xlCellTypeBlanks = 4, xlCellTypeFormulas = -4123, xlCellTypeLastCell = 11, xlCellTypeVisible = 12 }
    public enum XlColorIndex { xlColorIndexAutomatic = -4105, xlColorIndexNone = -4142 }
    public enum XlDVAlertStyle { xlValidAlertStop = 1, xlValidAlertWarning = 2, xlValidAlertInformation = 3 }
    public enum XlDVType { xlValidateInputOnly = 0, xlValidateWholeNumber = 1, xlValidateDecimal = 2, xlValidateList = 3, xlValidateDate = 4, xlValidateTime = 5, xlValidateTextLength = 6, xlValidateCustom = 7 }
    public enum XlDeleteShiftDirection { xlShiftToLeft = -4159, xlShiftUp = -4162 }
    public enum XlInsertShiftDirection { xlShiftDown = -4121, xlShiftToRight = -4161 }
    public enum XlEnableSelection { xlNoRestrictions = 0, xlUnlockedCells = 1, xlNoSelection = -4142 }
    public enum XlFileFormat { xlOpenXMLWorkbook = 51, xlOpenXMLWorkbookMacroEnabled = 52, xlExcel8 = 56, xlWorkbookDefault = 51 }
    public enum XlFormatConditionOperator { xlBetween = 1, xlNotBetween = 2, xlEqual = 3 }
    public enum XlHAlign { xlHAlignCenter = -4108, xlHAlignCenterAcrossSelection = 7, xlHAlignDistributed = -4117, xlHAlignFill = 5, xlHAlignGeneral = 1, xlHAlignJustify = -4130, xlHAlignLeft = -4131, xlHAlignRight = -4152 }
    public enum XlVAlign { xlVAlignBottom = -4107, xlVAlignCenter = -4108, xlVAlignDistributed = -4117, xlVAlignJustify = -4130, xlVAlignTop = -4160 }
    public enum XlLineStyle { xlContinuous = 1, xlDash = -4115, xlDashDot = 4, xlDashDotDot = 5, xlDot = -4118, xlDouble = -4119, xlLineStyleNone = -4142, xlSlantDashDot = 13 }
    public enum XlMousePointer { xlDefault = -4143, xlIBeam = 3, xlNorthwestArrow = 1, xlWait = 2 }
    public enum XlOrientation { xlDownward = -4170, xlHorizontal = -4128, xlUpward = -4171, xlVertical = -4166 }
    public enum XlPasteSpecialOperation { xlPasteSpecialOperationNone = -4142 }
    public enum XlPasteType { xlPasteAll = -4104, xlPasteFormats = -4122, xlPasteFormulas = -4123, xlPasteValues = -4163, xlPasteValidation = 6 }
    public enum XlPattern { xlPatternAutomatic = -4105, xlPatternNone = -4142, xlPatternSolid = 1, xlPatternLinearGradient = 4000, xlPatternRectangularGradient = 4001 }
    public enum XlReferenceStyle { xlA1 = 1, xlR1C1 = -4150 }
    public enum XlSaveAsAccessMode { xlNoChange = 1, xlShared = 2, xlExclusive = 3 }
    public enum XlSheetType { xlWorksheet = -4167 }
    public enum XlSheetVisibility { xlSheetVisible = -1, xlSheetHidden = 0, xlSheetVeryHidden = 2 }
    public enum XlUnderlineStyle { xlUnderlineStyleNone = -4142, xlUnderlineStyleSingle = 2 }
    public enum XlWindowView { xlNormalView = 1, xlPageBreakPreview = 2 }
}
