/*
 * Reads and writes the hidden parameter sheet of a workbook, whose first row holds everything. A1
 * holds the serialized workbook parameters, B1 the sheet layout version, C1 the solution version,
 * D1 the client release version, E1 the client enabled version and F1 the published version. An
 * instance checks the layout version once when built, loads A1 into a WorkbookParams object, and
 * rewrites the whole A1 string on every change to mode, application root or parameters. Static
 * helpers read or write single version cells without an instance. The helpers that only read never
 * create the sheet, while ClearParams and InitializeNewWorkbook find or create it.
 */
using System;
using System.Collections.Generic;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.version;
using oracle.adf.client.windows.excel.common.res;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.om.api;

using windows = oracle.adf.client.windows;

namespace oracle.adf.client.windows.excel.common.workbook
{
    public class ParameterSheet
    {
        /// <summary>
        /// Layout version that B1 must match; any other value makes DoVersionCheck throw.
        /// </summary>
        private const string CurrentParamWorksheetVersion = "1";

        private const string VersionNumberCellAddr = "$B$1";
        private const string ParamCellAddr = "$A$1";
        private const string SolutionVersionNumberCellAddr = "$C$1";
        private const string CurrentSolutionVersion = "1";
        private const string ClientReleaseVersionCellAddr = "$D$1";
        private const string ClientEnabledVersionCellAddr = "$E$1";
        private const string PublishedVersionCellAddr = "$F$1";

        /// <summary>
        /// Leading apostrophe that makes the cell keep the text as typed instead of converting it,
        /// for example to a number.
        /// </summary>
        private const string CellValueStringPrefix = "'";

        /// <summary>
        /// Parsed form of A1, set only by LoadParams, so it stays null when the instance was built
        /// without a sheet.
        /// </summary>
        private WorkbookParams m_workbookParams;
        private ExcelWorksheet m_parameterWorksheet;

        /// Looks for the parameter worksheet. If there isn't one, one is created.
        internal ParameterSheet(ExcelWorkbook workbook)
            : this(workbook, workbook.FindOrCreateHiddenWorksheet(DIConstants.AdfdiSheetParameters, false))
        {
        }

        /// <summary>
        /// The version check runs before anything is cleared, so a sheet with another layout throws
        /// and keeps its parameters. Only A1 is cleared; the version cells B1 to F1 are kept.
        /// </summary>
        public static void ClearParams(ExcelWorkbook workbook)
        {
            ExcelWorksheet targetWorksheet = workbook.FindOrCreateHiddenWorksheet(DIConstants.AdfdiSheetParameters, false);

            if (targetWorksheet == null)
            {
                return;
            }
            DoVersionCheck(targetWorksheet);

            ExcelRange targetRange = targetWorksheet.GetRange(ParamCellAddr);
            targetRange.Clear();
        }

        /// Returns the layout version stored in _ADFDI_Parameters.$B$1, or an empty string
        /// if the workbook has no parameter sheet.
        public static string GetLayoutVersion(ExcelWorkbook workbook)
        {
            // The sheet is looked up by name only, so reading the version never adds it; this
            // returns an empty string where GetSolutionVersion returns null.
            ExcelWorksheet targetWorksheet = workbook.GetWorksheetByName(DIConstants.AdfdiSheetParameters);

            if (targetWorksheet == null)
            {
                return string.Empty;
            }
            return TempExcelUtils.GetWorksheetVersion(targetWorksheet, VersionNumberCellAddr);
        }

        /// Returns the solution version recorded in the parameter sheet.
        /// 
        /// Returns null if the workbook has no parameter sheet.
        public static string GetSolutionVersion(ExcelWorkbook workbook)
        {
            // When not enabled, the parameter sheet may not exist:
            ExcelWorksheet paramSheet = workbook.GetWorksheetByName(DIConstants.AdfdiSheetParameters);
            if (paramSheet == null)
            {
                Logger.CommonLogger.LogVerbose("Solution Version not found for workbook {0} -- no Parameter sheet", workbook.Name);
                return null;
            }

            string solutionVersionStr = TempExcelUtils.GetWorksheetVersion(paramSheet, SolutionVersionNumberCellAddr);
            // An empty or null C1 value is only logged and is returned unchanged, so callers can
            // get an empty string as well as null.
            if (string.IsNullOrEmpty(solutionVersionStr))
            {
                Logger.CommonLogger.LogVerbose("Solution Version not found for workbook {0} -- empty version cell", workbook.Name);
            }
            else
            {
                Logger.CommonLogger.LogVerbose("Found Solution Version for workbook {0}: {1}", workbook.Name, solutionVersionStr);
            }

            return solutionVersionStr;
        }

        /// <summary>
        /// Stamps a new workbook with solution version 1 in C1 and the running client release in
        /// D1; the layout version in B1 is not written here.
        /// </summary>
        internal static void InitializeNewWorkbook(ExcelWorkbook workbook)
        {
            ExcelWorksheet parameterSheet = workbook.FindOrCreateHiddenWorksheet(DIConstants.AdfdiSheetParameters, false);
            TempExcelUtils.SetWorksheetVersion(parameterSheet, CurrentSolutionVersion, SolutionVersionNumberCellAddr);
            Logger.CommonLogger.LogVerbose("Initialized Solution Version for workbook '{0}' to {1}", workbook, CurrentSolutionVersion);
            SetClientReleaseVersion(workbook, parameterSheet, windows.common.AdfdiVersionInfo.ClientReleaseVersion);
        }


        /// <summary>
        /// A null sheet is accepted and leaves m_workbookParams unloaded, so Mode, AppRoot and
        /// Parameters must not be used on such an instance.
        /// </summary>
        internal ParameterSheet(ExcelWorkbook workbook, ExcelWorksheet parameterSheet)
        {
            m_parameterWorksheet = parameterSheet;

            //if the param worksheet not valid, we are either unenabled or enabled via alai
            if (m_parameterWorksheet == null)  
            {
                return;
            }
            // The version check runs before loading, so parameters from a sheet with another
            // layout are never parsed.
            DoVersionCheck(parameterSheet);
            LoadParams();
        }

        /// Getter for the current mode of the workbook. The parameter sheet must be valid.
        internal string Mode
        {
            get { return m_workbookParams.getMode(); }
            // Each setter updates the in-memory parameters and then rewrites A1 in full, so
            // changing one value re-serializes all of them.
            set
            {
                m_workbookParams.setMode(value);
                UpdateParamStorage();
            }
        }


        /// Getter for the current app root. The parameter sheet must be valid. 
        internal string AppRoot
        {
            get { return m_workbookParams.getAppRoot(); }
            set
            {
                m_workbookParams.setAppRoot(value);
                UpdateParamStorage();
            }
        }


        /// Getter for the parameters. The parameter sheet must be valid.
        internal Dictionary<string,string> Parameters
        {
            get { return m_workbookParams.getParameters(); }
            set
            {
                m_workbookParams.setParameters(value);
                UpdateParamStorage();
            }
        }

        internal string SolutionVersion
        {
            get
            {
                // Returns null instead of throwing when the instance was built without a sheet.
                if (m_parameterWorksheet == null)
                {
                    return null;
                }

                return TempExcelUtils.GetWorksheetVersion(m_parameterWorksheet, SolutionVersionNumberCellAddr);
            }
        }


        /// The Oracle Microsoft Office Integration release used to context enable to the current workbook
        /// Only valid for workbooks that have been forward enabled via Oracle Microsoft Office Integration's client
        internal string ReleaseVersion
        {
            get { return GetClientReleaseVersion(m_parameterWorksheet); }
            set { SetClientReleaseVersion(m_parameterWorksheet, value); }
        }

        internal string EnabledVersion
        {
            get { return GetClientEnabledVersion(m_parameterWorksheet); }
            set { SetClientEnabledVersion(m_parameterWorksheet, value); }
        }

        internal string PublishedVersion
        {
            get { return TempExcelUtils.GetWorksheetVersion(m_parameterWorksheet, ParameterSheet.PublishedVersionCellAddr); }
            set
            {
                string text = value;
                // A null value is written without a prefix, and a value that already starts with
                // an apostrophe is left alone. So "'11.1" is not doubled, while "11.1" becomes
                // "'11.1".
                if (text != null && !text.StartsWith(CellValueStringPrefix))
                    text = CellValueStringPrefix + value;
                TempExcelUtils.SetWorksheetVersion(m_parameterWorksheet, text, PublishedVersionCellAddr);
            }
        }


        /// <summary>
        /// Needs both a sheet and loaded parameters, because it writes the serialized string
        /// straight to A1.
        /// </summary>
        private void UpdateParamStorage()
        {
            ExcelRange paramRange = m_parameterWorksheet.GetRange(ParamCellAddr); // "$A$1"
            paramRange.Value2 = m_workbookParams.getString();
        }


        private void LoadParams()
        {
            m_workbookParams = null; // force disconnection before garbage collection
            ExcelRange paramRange = m_parameterWorksheet.GetRange(ParamCellAddr);
            // An empty cell gives a null Value2 and an empty string gives empty parameters; only
            // non-empty text is handed to WorkbookParams as characters to parse.
            if (paramRange.Value2 == null)
            {
                m_workbookParams = new WorkbookParams();
                return;
            }
            string paramValue = paramRange.Value2.ToString();
            m_workbookParams = string.IsNullOrEmpty(paramValue) ? new WorkbookParams() : new WorkbookParams(paramValue.ToCharArray());
        }

        /// <summary>
        /// When the layout cell cannot be checked and set to the current version, the value found
        /// there is read back and reported in the mismatch exception along with the expected
        /// version.
        /// </summary>
        private static void DoVersionCheck(ExcelWorksheet worksheet)
        {
            // Check the sheet version to ensure compatiblity.
            if (!TempExcelUtils.CheckAndSetWorksheetVersion(worksheet, CurrentParamWorksheetVersion, VersionNumberCellAddr))
            {
                string currentVersion = TempExcelUtils.GetWorksheetVersion(worksheet, VersionNumberCellAddr);
                throw new ExcelCommonErrors.WorksheetVersionMismatchException(worksheet.Name, currentVersion, CurrentParamWorksheetVersion);
            }
        }

        private static void SetClientReleaseVersion(ExcelWorkbook workbook, ExcelWorksheet worksheet, OracleReleaseNumber releaseVersion)
        {
            string releaseVersionStr = releaseVersion.ToString();
            SetClientReleaseVersion(worksheet, releaseVersionStr);
            Logger.CommonLogger.LogVerbose("Set Client Release Version for workbook '{0}' to '{1}'", workbook, releaseVersionStr);
        }

        private static void SetClientReleaseVersion(ExcelWorksheet worksheet, string releaseVersionStr)
        {
            TempExcelUtils.SetWorksheetVersion(worksheet, releaseVersionStr, ClientReleaseVersionCellAddr);
        }

        private static string GetClientReleaseVersion(ExcelWorksheet worksheet)
        {
            return TempExcelUtils.GetWorksheetVersion(worksheet, ClientReleaseVersionCellAddr);
        }

        /// <summary>
        /// The workbook argument is used only for logging; the value is written to E1 of the sheet
        /// passed in.
        /// </summary>
        public static void SetClientEnabledVersion(ExcelWorkbook workbook, ExcelWorksheet worksheet, OracleReleaseNumber enabledVersion)
        {
            string enabledVersionStr = enabledVersion.ToString();
            SetClientEnabledVersion(worksheet, enabledVersionStr);
            Logger.CommonLogger.LogVerbose("Set Client Enabled Version for workbook '{0}' to '{1}'", workbook, enabledVersionStr);
        }

        private static void SetClientEnabledVersion(ExcelWorksheet worksheet, string enabledVersionStr)
        {
            TempExcelUtils.SetWorksheetVersion(worksheet, enabledVersionStr, ClientEnabledVersionCellAddr);
        }

        private static string GetClientEnabledVersion(ExcelWorksheet worksheet)
        {
            return TempExcelUtils.GetWorksheetVersion(worksheet, ClientEnabledVersionCellAddr);
        }


        /// <summary>
        /// Returns the <c>_ADFDI_Parameters</c> <see cref="ExcelWorksheet"/> from the given <see cref="ExcelWorkbook"/>.
        /// This method will NOT create the sheet if it does not exist and will return null.
        /// </summary>
        /// <param name="workbook">Current workbook to extract the parameters worksheet from.</param>
        /// <returns><see cref="ExcelWorksheet"/>.</returns>
        public static ExcelWorksheet FindParameterWorksheet( ExcelWorkbook workbook )
        {
            // A null workbook is rejected with ArgumentNullException before any sheet lookup.
            if ( null == workbook )
            {
                throw new ArgumentNullException( "workbook" );
            }

            return workbook.GetWorksheetByName( DIConstants.AdfdiSheetParameters );
        }


    }
}
