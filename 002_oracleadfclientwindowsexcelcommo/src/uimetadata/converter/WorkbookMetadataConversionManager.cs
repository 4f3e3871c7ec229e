/*
 * Checks and upgrades the schema version of the interface metadata stored in one workbook. Upgrade
 * builds a manager for the workbook, which reads the version lazily through UIMetadataMgr. An
 * "unknown" version is stamped as current, a current version is left alone, a version the registry
 * can convert prompts the user, and any other version produces a warning. On consent, the flat
 * metadata string passes through each converter in the chain, and only if every step succeeds is
 * it imported back and the version stamped as current.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.common.res;

namespace oracle.adf.client.windows.excel.common.uimetadata.converter
{
   /// <summary>
   /// Handles schema version checks and metadata conversion on workbook-by-workbook
   /// basis.
   /// </summary>
   public sealed class WorkbookMetadataConversionManager
   {
      /// <summary>
      /// Compared by exact string equality, not numerically, here and in MetadataConverterRegistry.
      /// </summary>
      internal const String CURRENT_VERSION = "15";

      /// <summary>
      /// Cached schema version; null means it has not yet been read from the workbook.
      /// </summary>
      private String m_schemaVersion;
      private ExcelWorkbook m_workbook;
      private UIMetadataMgr m_metadataManager;

      /// <summary>
      /// Determines if supplied workbook metadata is the current schema version, and
      /// upgrades the metadata as neccessary.
      /// </summary>
      public static void Upgrade(ExcelWorkbook workbook)
      {
         // Rejects null at once; without this check the failure would surface later, inside
         // UIMetadataMgr.
         if (workbook == null)
         {
            throw new ArgumentNullException("workbook");
         }

         // A new manager per call, so the cached schema version never carries over between
         // workbooks or calls.
         var manager = new WorkbookMetadataConversionManager(workbook);
         manager.DoCheckAndConvertMetadata();
      }

      /// <summary>
      /// Returns workbook metadata in structured format for use in conversion.
      /// </summary>
      /// <param name="workbook"></param>
      /// <returns></returns>
      public static byte[] GetStructuredXml(ExcelWorkbook workbook)
      {
         // Exports the metadata as bytes and reshapes it with the flat-to-tree stylesheet,
         // returning null if the transform fails. It neither checks nor changes the workbook's
         // schema version.
         var bytes = WorkbookMetadataSerializer.ExportUIMetadata(workbook);
         var transformer = new XSLTransformer();
         return transformer.Transform(FlatToTreeMetadataConverter.Stylesheet,
            bytes);
      }

      private void DoCheckAndConvertMetadata()
      {
         /// Check the schema version of the workbook.	If it's unknown,
         /// we set it to the current version so we won't check every time
         if (SchemaVersion.Equals("unknown"))
         {
            // The setter writes the value through to the workbook, so the next Upgrade on this
            // workbook ends at the current-version check.
            SchemaVersion = CURRENT_VERSION;
            return;
         }
         else if (SchemaVersion.Equals(CURRENT_VERSION))
         {
            // Already current, so nothing is written back.
            return;
         }      

         /// Conversion is required so let's ask the user to see if we
         /// should upgrade.
         if (IsConvertibleVersion)
         {
            String title = ExcelCommonResources.DialogsUimetadataConversionTitle;
            String msg = ExcelCommonResources.DialogsUimetadataNeedConvertMessage;
            // Button1 is Yes, so Yes is the default answer.
            DialogResult result = MsgUtils.Message(msg,
               title,
               MessageBoxButtons.YesNo,
               MessageBoxIcon.Warning,
               MessageBoxDefaultButton.Button1);
            // Only Yes converts. After No, the workbook keeps its old version, so the same
            // question appears on the next Upgrade.
            if (result == DialogResult.Yes)
            {
               Logger.CommonLogger.LogVerbose("User confirmed metadata conversion");
               ConvertToCurrentVersion();
            }
            else
            {
               Logger.CommonLogger.LogInfo("User rejected metadata conversion");
            }
         }

         /// Conversion is not available so we just warn the user that they
         /// won't be able to open this workbook with the installed version
         /// and they can install the appropriate version to open the 
         /// workbook.
         else
         {
            String title = ExcelCommonResources.DialogsUimetadataConversionTitle;
            String msg = ExcelCommonResources.DialogsUimetadataCantConvertMessage;
            // Warning only; the workbook and its schema version are left unchanged.
            MsgUtils.Alert(msg, title, MessageBoxIcon.Warning);
         }
      }

      private void ConvertToCurrentVersion()
      {
         // Null means some version along the chain has no converter, and an error is reported. An
         // empty list occurs only for the current version or "unknown", which
         // DoCheckAndConvertMetadata has already returned on.
         List<MetadataConverter> converters = MetadataConverterRegistry.Instance.FindConverters(SchemaVersion);
         if (converters == null)
         {
            MsgUtils.ReportError(ExcelCommonErrors.ErrorUimetadataConvertersnotfound.Message);
            return;
         }

         if (converters.Count == 0)
         {
            return;
         }

         /// serialize raw workbook data to a string in flat format
         String metadata = WorkbookMetadataSerializer.ExportUIMetadata(m_workbook, false);

         /// convert metadata using registered converters
         string converted = null;
         // Each step reads the previous step's output. For a 13→14 then 14→15 chain, the exported
         // text goes into the first converter and its result into the second.
         foreach (MetadataConverter converter in converters)
         {
             Logger.CommonLogger.LogVerbose("Executing metadata converter {0}", converter.GetType().Name);
            // converted is shared across steps through ref. The first failure returns before
            // import, so the workbook keeps its original metadata and version.
            if (converter.TryConvertMetadata(metadata, ref converted))
            {
               metadata = converted;
            }
            else
            {
                Logger.CommonLogger.LogVerbose("Metadata converter {0} failed", converter.GetType().Name);
                Logger.CommonLogger.LogVerbose("Metadata conversion aborted");
               return;
            }
         }

         /// deserialize metadata into form suitable for ExcelWorkbook parameters
         WorkbookMetadataSerializer.ImportUIMetadata(metadata, m_workbook);
         /// assign schema version to current
         SchemaVersion = CURRENT_VERSION;
      }

      /// <summary>
      /// Asks only whether the workbook's version has a registry entry; it does not check that the
      /// whole chain reaches the current version, which ConvertToCurrentVersion checks later.
      /// </summary>
      private Boolean IsConvertibleVersion
      {
         get
         {
            return MetadataConverterRegistry.Instance.IsConvertibleVersion(SchemaVersion);
         }
      }

      /// <summary>
      /// The getter reads from the workbook only once per manager. The setter updates both the
      /// cache and the workbook's stored value.
      /// </summary>
      private String SchemaVersion
      {
         get
         {
            if (m_schemaVersion == null)
            {
               // If GetSchemaVersion returns null, the cache stays null and the workbook is asked
               // again on the next read.
               m_schemaVersion = m_metadataManager.GetSchemaVersion();
            }
            return m_schemaVersion;
         }
         set
         {
            m_schemaVersion = value;
            m_metadataManager.SetSchemaVersion(m_schemaVersion);
         }
      }

      private WorkbookMetadataConversionManager(ExcelWorkbook workbook)
      {
         m_workbook = workbook;
         // The metadata manager is tied to the same workbook that conversion later exports from
         // and imports into.
         m_metadataManager = new UIMetadataMgr(workbook);
      }
   }
}
