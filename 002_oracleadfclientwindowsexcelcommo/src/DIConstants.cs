using System.Collections.Generic;

namespace oracle.adf.client.windows.excel.common
{
    /// <summary>
    /// Constant definitions for ADFdi Windows Desktop Integration
    /// used in multiple Excel_* projects
    /// </summary>
    /// <remarks>
    /// Constants used in Excel_Simulator and Excel_DesignTime projects should
    /// go into <see cref="ExcelProducts"/>.
    /// </remarks>
    public static class DIConstants
    {
        /// <summary>
        /// <c>_ADFDI</c> prefix string.
        /// Used by IsReservedSheet( string )
        ///  in excel/common/uimetadata/TempExcelHelper and in
        /// excel/om/api/ExcelWorkbook
        /// </summary>
        public const string AdfdiPrefix = "_ADFDI";

        /// <summary>
        /// Sheet <c>_ADFDI_BCMetadata</c>
        /// <see cref="AdfdiReservedSheetNames"/>
        /// </summary>
        public const string AdfdiSheetBCMetadata = "_ADFDI_BCMetadata";
        
        /// <summary>
        /// Sheet <c>_ADFDI_LOV</c>
        /// <see cref="AdfdiReservedSheetNames"/>
        /// </summary>
        public const string AdfdiSheetLov = "_ADFDI_LOV";

        /// <summary>
        /// Sheet <c>_ADFDI_Metadata</c>
        /// <see cref="AdfdiReservedSheetNames"/>
        /// </summary>
        public const string AdfdiSheetMetadata = "_ADFDI_Metadata";
        
        /// <summary>
        /// Sheet <c>_ADFDI_Parameters</c>
        /// <see cref="AdfdiReservedSheetNames"/>
        /// </summary>
        internal const string AdfdiSheetParameters = "_ADFDI_Parameters";

        /// <summary>
        /// Sheet <c>_ADFDI_WorkbookData</c>
        /// <see cref="AdfdiReservedSheetNames"/>
        /// </summary>
        public const string AdfdiSheetWorkbookData = "_ADFDI_WorkbookData";
        
        /// <summary>
        /// Sheet <c>_ADFDI_DynamicTable</c>
        /// <see cref="AdfdiReservedSheetNames"/>
        /// </summary>
        public const string AdfdiSheetDynamicTable = "_ADFDI_DynamicTable";

        /// <summary>
        /// Web application default page prefix <c>/faces</c>.
        /// #Used in WebAppServer.cs, WebAppWorksheetInfo.cs and WebAppManager.cs
        /// </summary>
        public const string WebAppPagePrefix = "/faces";

        /// <summary>
        /// Global setting for table row limit the user wants in the
        /// workbook.  Setting a table row limit sets this setting
        /// into paremeters and MetaData for each table
        /// set in the workbook.
        /// Used in ExcelGlobalSettingsPage.cs
        /// #and in WebAppWorksheetInfo.cs
        /// </summary>
        public const int SettingDefaultRowLimit = 500;

        /// <summary>
        /// Message donating that no pagedef is selected
        /// </summary>
        public const string PagedefNameNone = "[no page definition selected]";

        /// <summary>
        /// Reserved bundle alias to use when binding to one of the in-product similar
        /// strings.
        /// </summary>
        public const string AdfdiReservedBundleAlias = "_ADFDIres";

        #region ADFdi reserved sheet name set

        /// <summary>
        /// Set of the reserved sheet names. This set does not include templates that
        /// are not fixed named or the provider sheet used for list-of-valeus "cascanding"
        /// </summary>
        public static readonly HashSet<string> AdfdiReservedSheetNames = new HashSet<string>
        {
            AdfdiSheetBCMetadata,
            AdfdiSheetLov,
            AdfdiSheetMetadata,
            AdfdiSheetParameters,
            AdfdiSheetWorkbookData,
            AdfdiSheetDynamicTable
        };

        #endregion

    }
}
