using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.excel.common.export;
using oracle.adf.client.windows.excel.common.workbook;
using oracle.adf.client.windows.excel.designtime.res;

namespace oracle.adf.client.windows.excel.designtime
{
    /// <summary>
    /// Exports metadata from the context of design-time.
    /// </summary>
    internal sealed class DesignerMetadataExporter : MetadataExporter
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="designer">The designer instance.</param>
        internal DesignerMetadataExporter(WorkbookDesigner designer)
            : base(designer.Workbook, designer.CompDefCacheManager) { }

        /// <summary>
        /// Exports metadata.
        /// </summary>
        internal void Export()
        {
            string filePath;
            if (TryChooseExportFile(out filePath))
            {
                base.Export(filePath);

                // Export was successful; report success to designer
                MsgUtils.ReportInfo(
                    DesignerRibbonResources.ExportMetadataScreenTip,
                    ExportResources.ExportComplete);
            }
        }

        /// <summary>
        /// Invokes a User Interface to choose the target XML export file (if running in GUI mode) 
        /// or retrieves the target XML export file from headless properties (if running in headless mode).
        /// </summary>
        /// <param name="filePath">
        /// The target file path to which to export, 
        /// or <c>null</c> if the user did not choose an export file path.
        /// </param>
        /// <returns><c>true</c> if the export file was provided.</returns>
        private bool TryChooseExportFile(out string filePath)
        {
            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                dlg.Title = ExportResources.SaveAsTitle;
                dlg.Filter = FileFilter.BuildString(FileFilterType.XML_FILES);
                dlg.FilterIndex = (int)FileFilterType.XML_FILES;
                dlg.DefaultExt = "xml";
                dlg.RestoreDirectory = true;
                dlg.AddExtension = true;

                // Try to provide a reasonable initial directory and filename
                FileInfo excelWorkbookFile = new FileInfo(this.ExcelWorkbook.FullName);
                dlg.InitialDirectory = excelWorkbookFile.Directory.FullName;
                dlg.FileName = excelWorkbookFile.Name + "-workbook-definition.xml";

                if (!ClientInfo.Instance.Headless.Enabled)
                {
                    // Open dialog if running in GUI mode
                    if (dlg.ShowDialog() == DialogResult.OK)
                    {
                        filePath = dlg.FileName;
                    }
                    else
                    {
                        filePath = null;
                    }
                }
                else
                {
                    // If running in headless mode, use path from properties
                    filePath = ClientInfo.Instance.Headless.Properties.GetValue(
                        "DesignerMetadataExporter.path");
                }

                // return true only when a file path was actually set, null means no file was chosen
                return filePath != null;
            }
        }

        /// <summary>
        /// Imports metadata. Invokes a User Interface to choose the target XML import file (if running in GUI mode)
        /// or retrieves the target XML import file from headless properties (if running in headless mode).
        /// </summary>
        /// <returns><c>true</c> if the import completed successfully, or <c>false</c> if cancelled by the user.</returns>
        internal bool Import(WorkbookSettings workbookSettings)
        {
            string filePath;
            if (TryChooseImportFile(out filePath))
            {
                Logger.CommonLogger.LogVerbose(
                    "Importing workbook metadata for {0}. Source: {1}",
                    ExcelWorkbook.Name, filePath);

                using (StreamReader reader = new StreamReader(filePath))
                {
                    base.Import(reader, workbookSettings);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Invokes a User Interface to choose the target XML import file (if running in GUI mode)
        /// or retrieves the target XML import file from headless properties (if running in headless mode).
        /// </summary>
        /// <param name="filePath">
        /// The target file path from which to import, 
        /// or <c>null</c> if the user did not choose an import file path.
        /// </param>
        /// <returns><c>true</c> if the import file was provided, <c>false</c> otherwise</returns>
        private static bool TryChooseImportFile(out string filePath)
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Title = ExportResources.ChooseFileTitle;
                dlg.Filter = FileFilter.BuildString(FileFilterType.XML_FILES);
                dlg.FilterIndex = (int)FileFilterType.XML_FILES;
                dlg.Multiselect = false;

                if (!ClientInfo.Instance.Headless.Enabled)
                {
                    if (dlg.ShowDialog() == DialogResult.OK)
                    {
                        filePath = dlg.FileName;
                    }
                    else
                    {
                        filePath = null;
                    }
                }
                else
                {
                    filePath = ClientInfo.Instance.Headless.Properties.GetValue(
                        "DesignerMetadataExporter.path");
                }

                return filePath != null;
            }
        }
        
        /// <summary>
        /// Write the XSD definition file as "adfdi-workbook-definition.xsd"
        /// </summary>
        [Conditional("DEBUG")]
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        internal static void GenerateSchema()
        {
            string filePath;
            if (TryChooseSchemaFile(out filePath))
            {
                WorkbookDefinitionSchema schema = new WorkbookDefinitionSchema();
                schema.Save(filePath);
            }
        }

        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        private static bool TryChooseSchemaFile(out string filePath)
        {
            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                dlg.Title = "Save workbook definition schema as";
                dlg.Filter = "XML Schema files (*.xsd)|*.xsd";
                dlg.FilterIndex = 1;
                dlg.DefaultExt = "xsd";
                dlg.RestoreDirectory = true;
                dlg.AddExtension = true;
                dlg.FileName = "adfdi-workbook-definition.xsd";

                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    filePath = dlg.FileName;
                    return true;
                }

                filePath = null;
                return false;
            }
        }
    }
}
