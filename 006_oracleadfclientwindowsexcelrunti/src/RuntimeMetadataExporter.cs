using System.Xml;
using System.Xml.Schema;
using System.Xml.Linq;
using System.IO;
using System.Diagnostics.CodeAnalysis;

using xml = System.Xml;
using oracle.adf.client.windows.excel.common.export;

using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.excel.common.expression;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.excel.common.workbook;

namespace oracle.adf.client.windows.excel.runtime
{
  /// <summary>
  /// Exports the metadata document to the current workbook.
  /// </summary>
  sealed class RuntimeMetadataExporter : MetadataExporter
  {
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="controller">Controller needed for exporting</param>
    internal RuntimeMetadataExporter(ExcelController controller )
      : base( controller.Workbook, controller.CompDefCacheManager )
    {
    }

    protected override bool ShouldValidateSchemaOnImport
    {
      get
      {
        return false;
      }
    }

    /// <summary>
    /// Imports an XDocument of exported workbook metadata.
    /// </summary>
    /// <param name="metadataDocument">The XDocument as input, typically obtained from the offline storage.</param>
    /// <param name="workbookSettings">The workbook settings.</param>
    internal void Import(XDocument metadataDocument, WorkbookSettings workbookSettings )
    {
      string prevWebAppRoot = workbookSettings.WebAppRoot;
      Logger.CommonLogger.LogVerbose( "Start importing workbook metadata" );

      try
      {
        Stream stream = new MemoryStream();
        metadataDocument.Save(stream);
        stream.Position = 0;
        using (TextReader textReader = new StreamReader(stream))
        {
          base.Import (textReader, workbookSettings);
        }
      }
      finally
      {
        workbookSettings.WebAppRoot = prevWebAppRoot;
      }
    }
  }
}
