/*
 * Pairs a worksheet with its settings wrapper and page definition. One constructor looks up or
 * creates the sheet's metadata row through the designer's metadata manager; the other wraps a row
 * the caller already has. PageDef is left for callers to assign.
 */
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.uimetadata;
using oracle.adf.client.windows.excel.designtime.pagedef;
using oracle.adf.client.windows.excel.om.api;

namespace oracle.adf.client.windows.excel.designtime
{
    /// <summary>
    /// This class encapsulates a worksheet.
    /// </summary>
    internal sealed class SheetContext
    {
        /// <summary>
        /// Building a context this way inserts a default worksheet row when the sheet has none, so
        /// it can change the workbook's metadata.
        /// </summary>
        internal SheetContext(WorkbookDesigner designer, ExcelWorksheet worksheet)
        {
            Worksheet = worksheet;

            // Find or create worksheet metadata item..
            var wsSettings = designer.MetadataMgr.FindOrCreateWorksheetMetadataItem(Worksheet);
            Settings = new WorksheetSettings(wsSettings);
        }
        internal SheetContext(ExcelWorksheet worksheet, WorksheetMetadata mdRow)
        {
            Worksheet = worksheet;
            Settings = new WorksheetSettings(mdRow);
        }

        /// <summary>
        /// Excel worksheet.
        /// </summary>
        internal ExcelWorksheet Worksheet { get; private set; }

        /// <summary>
        /// Designer's Pagedef file.
        /// </summary>
        internal PageDef PageDef { get; set; }

        /// <summary>
        /// Worksheet metadata
        /// </summary>
        internal   WorksheetSettings Settings { get; private set; }
    }
}
