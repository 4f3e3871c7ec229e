/*
 * Caches binding container metadata as XML in a worksheet, one row per container: column 1 holds
 * the container id and the XML starts in column 2. The constructor passes version "1" and cell
 * $A$1 to CheckWorkSheetVersionAndClear before any row is used. Rows are found by scanning from
 * row 2. Reading parses the stored XML into the container and deletes the row on a version
 * mismatch; writing either overwrites the container's existing row or appends a new one.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.datamanager.res;

namespace oracle.adf.client.windows.excel.runtime.cache
{
    /// <summary>
    /// Maintains BindingContainerMetadata cache in the layout.
    /// </summary>
    internal sealed class BindingContainerMetadataCache
    {
        // The version of the current workbook layout for all worksheet's user data is "1"  
        // until we support changing the layout data from one version to another.
        private const string CurrentWorksheetVersion = "1";
        /// <summary>
        /// The version lives in $A$1, which is why the metadata-row scan starts at row 2.
        /// </summary>
        private const string WorksheetVersionCellAddr = "$A$1";

        // Column numbers for _ADFDI_BCMetadata worksheet
        const int BindingContainerNameColumn = 1;
        /// <summary>
        /// Column numbers are one-based, and callers subtract 1 because the row range indexer is
        /// zero-based.
        /// </summary>
        const int BindingContainerMetadataXmlColumn = 2;

        /// <summary>
        /// Constructor
        /// </summary>
        public BindingContainerMetadataCache(ExcelWorksheet sheet)
        {
            m_sheet = sheet;
            TempExcelUtils.CheckWorkSheetVersionAndClear(m_sheet, 
                CurrentWorksheetVersion, WorksheetVersionCellAddr);
        }


        public void Terminate()
        {
            if (m_sheet != null)
            {
                // Deletes the whole metadata worksheet, not just its rows.
                m_sheet.Delete();
            }
        }

        /// <summary>
        /// Get Version of layout
        /// </summary>
        public static string GetLayoutVersion(ExcelWorkbook workbook)
        {
            ExcelWorksheet sheet = workbook.GetWorksheetByName("_ADFDI_BCMetadata");
            if (sheet == null)
            {
                // An empty string means the workbook has no _ADFDI_BCMetadata sheet, which is
                // distinct from any version read from $A$1.
                return string.Empty; // no layout
            }
            else
            {
                return TempExcelUtils.GetWorksheetVersion(sheet, WorksheetVersionCellAddr);
            }
        }


        /// <summary>
        /// Set binding container name
        /// </summary>
        private static void SetBindingContainerName(ExcelRange mdRow, string bcName)
        {
            ExcelRange range = mdRow[0, BindingContainerNameColumn - 1];
            if (range != null)
            {
                range.Value2 = bcName;
            }
        }

        /// <summary>
        /// Get binding container name
        /// </summary>
        private static string GetBindingContainerName(ExcelRange mdRow)
        {
            ExcelRange range = mdRow[0, BindingContainerNameColumn - 1];
            if (range == null)
                return string.Empty;
            if (range.Value2 == null)
                return string.Empty;

            return range.Value2.ToString();
        }

        /// <summary>
        /// Find the metadata for the specified bindinContainer id.
        /// </summary>
        private ExcelRange GetMetadataRow(string bcName)
        {
            ExcelRangeArea usedRange = m_sheet.GetUsedRange();
            // Scans rows 2 through the used range's SheetExtentRow. The first row whose column-1
            // text equals bcName (case-sensitive) wins, and a null bcName makes Equals throw.
            for (int rowIndex = 2; rowIndex <= usedRange.SheetExtentRow; rowIndex++)
            {
                ExcelRange row = m_sheet.GetRowRange(rowIndex);
                if (bcName.Equals(GetBindingContainerName(row)))
                    return row;
            }
            return null;
        }

        /// <summary>
        /// Read BindingContainerMetdata from the cache and set the metadata on
        /// active BindingContainer.
        /// 
        /// Return true if metadata is read and set on the container.
        /// </summary>
        public bool ReadBindingContainerMetadataFromCache(BindingContainer bindingContainer)
        {
            ExcelRange mdRow = GetMetadataRow(bindingContainer.Id);
            if (mdRow == null)
                return false;
            // JoinString reads the XML starting at column 2; an empty result means nothing was
            // cached for this container.
            string mdXml = TempExcelUtils.JoinString(mdRow[0, BindingContainerMetadataXmlColumn - 1]);
            if (string.IsNullOrEmpty(mdXml))
                return false;

            StringReader stringReader = new StringReader(mdXml);
            XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();
            xmlReaderSettings.IgnoreComments = true;
            xmlReaderSettings.IgnoreWhitespace = true;
            xmlReaderSettings.IgnoreProcessingInstructions = true;
            // A null XmlResolver stops the reader from resolving external resources, and comments,
            // whitespace and processing instructions are skipped before the container reads the
            // XML.
            xmlReaderSettings.XmlResolver = null;
            XmlReader xmlReader = XmlReader.Create(stringReader, xmlReaderSettings);

            try
            {
                bindingContainer.ReadXml(xmlReader);
            }
            catch (DataManagerErrors.VersionMismatchException e)
            {
                // On a version mismatch the row is deleted so the stale XML is not found again,
                // and false tells the caller the metadata is not cached; other exceptions
                // propagate.
                Logger.CommonLogger.LogWarning(
                    e,
                    bindingContainer.Id);
                mdRow.DeleteCellRow();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Caches XML metadata of the specified binding container in the layout.
        /// </summary>
        public void CacheBindingContainerMetdata(BindingContainer bindingContainer)
        {
            if (!bindingContainer.HasMetadata)
            {
                return;
            }

            ExcelRange mdRow = GetMetadataRow(bindingContainer.Id);
            if (mdRow == null)
            {
                // A new entry goes after the used rows; for example, 3 used rows (the version row
                // plus two containers) puts the new entry on row 4.
                int rowIndex = m_sheet.GetUsedRange().CountRows + 1;
                mdRow = m_sheet.GetRowRange(rowIndex);
                SetBindingContainerName(mdRow, bindingContainer.Id);
            }
            else
            {
                // The existing row is cleared first so that pieces of a longer earlier XML do not
                // survive past the new text; the id is then written back into column 1.
                mdRow.Clear();
                SetBindingContainerName(mdRow, bindingContainer.Id);
            }
            ExcelRange mdRange = mdRow[0, BindingContainerMetadataXmlColumn - 1];
            if (mdRange == null)
                return;

            StringBuilder mdData = new StringBuilder();
            XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
            // No XML declaration is written, and the writer is closed before mdData is read so all
            // buffered output reaches the builder.
            xmlWriterSettings.OmitXmlDeclaration = true;

            XmlWriter xmlWriter = XmlWriter.Create(mdData, xmlWriterSettings);
            bindingContainer.WriteMetadataXml(xmlWriter);
            xmlWriter.Close();

            // The XML is passed to SplitString starting at column 2 with a limit of 32767,
            // matching the JoinString call in ReadBindingContainerMetadataFromCache.
            TempExcelUtils.SplitString(mdData.ToString(), mdRange, ExcelRange.MaxCellValueSize);
        }

        // data members ---------------------------------------------------------

        private ExcelWorksheet m_sheet;
    }
}
