using oracle.adf.client.windows.excel.om.api;

namespace oracle.adf.client.windows.excel.runtime.worksheet;

/// <summary>
/// Range Area information
/// </summary>
internal sealed class WorksheetArea
{
    #region Constructors

    internal WorksheetArea(int startRow, int endRow, int startCol, int endCol)
    {
        StartRow = startRow;
        EndRow = endRow;
        StartCol = startCol;
        EndCol = endCol;
    }

    internal WorksheetArea(ExcelRangeArea excelArea)
        : this(excelArea.SheetOriginRow, excelArea.SheetExtentRow, excelArea.SheetOriginColumn, excelArea.SheetExtentColumn)
    {
    }
    #endregion Constructors

    #region Query and Modify

    /// <summary>
    /// Area start row
    /// </summary>
    internal int StartRow { get; set; }

    /// <summary>
    /// Area end row
    /// </summary>
    internal int EndRow { get; set; }

    /// <summary>
    /// Area start column
    /// </summary>
    internal int StartCol { get; set; }

    /// <summary>
    /// Area end column
    /// </summary>
    internal int EndCol { get; set; }

    internal int CountRows
    {
        get
        {
            return EndRow - StartRow + 1;
        }
    }

    #endregion Query and Modify
}
