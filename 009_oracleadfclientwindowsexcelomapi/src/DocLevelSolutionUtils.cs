/*
 * Keeps the document actions pane hidden. For a workbook carrying a "Solution ID" custom property
 * with one particular value, it also removes that property and reports doing so. It can also strip
 * a document-level customization from a workbook file on disk.
 */
using Microsoft.Office.Core;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.ui;

namespace oracle.adf.client.windows.excel.om.api
{
    /// <summary>
    /// Doc level utilites for excel.
    /// </summary>
    public static class DocLevelSolutionUtils
    {
        /// <summary>
        /// Suppresses the doc actions pane from being shown if the adf solution ID is present
        /// </summary>
        /// <param name="workbook"></param>
        /// <returns></returns>
        public static bool SuppressDocActionsPane(ExcelWorkbook workbook)
        {
            try
            {
                ExcelApplication excelApp = ExcelApplication.Instance;
                Microsoft.Office.Interop.Excel.Application interopApp = excelApp.InteropApplication;

                // prevent the 'Document Actions' task pane from ever being displayed
                interopApp.CommandBars["Task Pane"].Visible = false;
                // Both the command bar and the application setting are switched off on every call,
                // before the workbook is looked at, so they stay off whatever is returned.
                interopApp.DisplayDocumentActionTaskPane = false;

                DocumentProperties props = workbook.InteropWorkbook.CustomDocumentProperties as DocumentProperties;

                // get our internal solution ID
                DocumentProperty solID;
                try
                {
                    solID = props["Solution ID"];
                }
                catch (System.ArgumentException)
                {
                    // A missing property makes the indexer throw ArgumentException; that case
                    // returns false without reporting an error.
                    return false;
                }

                // '{15727DE6-F92D-4E46-ACB4-0E2C58B31A18}' corresponds to our solution ID.
                // If user is using the doc-level solution then remove the 'Solution ID'
                // custom property as it is no longer needed.  It *should* only exist when
                // the doc-level customization has been applied.
                if ("{15727DE6-F92D-4E46-ACB4-0E2C58B31A18}".Equals(solID.Value))
                {
                    // We don't need to delete our dataset on open.
                    // Doclevel solution data is removed on close.
                    solID.Delete();
                    // True means the property was present with the expected value and has been
                    // removed. Any other value leaves the property in place and returns false.
                    return true;
                }
            }
            catch (System.Exception ex)
            {
                // Any other failure, such as an interop error, is reported through MsgUtils and
                // treated as no solution found.
                MsgUtils.ReportError(ex);
            }
            return false;
        }

        /// <summary>
        /// Detaches the customization from the given workbook path
        /// </summary>
        /// <param name="filePath"></param>
        public static void DetachCustomization(string filePath)
        {
            // RemoveCustomization is called only on files that report a customization, so plain
            // workbooks are left untouched; exceptions from either call reach the caller.
            if (Microsoft.VisualStudio.Tools.Applications.ServerDocument.IsCustomized(filePath))
            {
                Microsoft.VisualStudio.Tools.Applications.ServerDocument.RemoveCustomization(filePath);
            }
        }
    }
}
