using System;
using System.Text;
using System.Xml;

using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.datamanager.res;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.om.api;

namespace oracle.adf.client.windows.excel.runtime.cache
{
    /// <summary>
    /// Provides the metadata cache for binding container(s). 
    /// </summary>
    internal sealed class BindingContainerMetadataCache
    {
        /// <summary>
        /// The name of the cache worksheet.
        /// </summary>
        private const string   WorksheetName = "_ADFDI_BCMetadata";

        /// <summary>
        /// The underlying worksheet
        /// </summary>
        private ExcelWorksheet m_sheet;

        /// <summary>
        /// The layout version for this worksheet.
        /// </summary>
        private const string CurrentWorksheetVersion = "2";

        /// <summary>
        /// Cell for the worksheet version.
        /// </summary>
        private const string WorksheetVersionCellAddr = "$A$1";

        #region BindingContainerMetadataCache

        /// <summary>
        /// Creates the binding container metadata cache on the specified workbook.
        /// </summary>
        /// <param name="workbook">The host excel workbook.</param>
        /// <param name="veryHideSpecialSheets">
        /// <c>true</c> to set the the metadata cache worksheet to very hidden.
        /// </param>
        internal BindingContainerMetadataCache(
            ExcelWorkbook workbook, 
          bool        veryHideSpecialSheets)
        {
            m_sheet = workbook.FindOrCreateHiddenWorksheet(
                BindingContainerMetadataCache.WorksheetName, veryHideSpecialSheets);
            VersionedWorksheet.CheckWorksheetVersionAndClear(
                m_sheet, CurrentWorksheetVersion, WorksheetVersionCellAddr);
        }

        /// <summary>
        /// Downlevels binding container metadata support.
        /// </summary>
        /// <remarks>
        /// Simply delete the worksheet.
        /// </remarks>
        internal void Terminate()
        {
            if (m_sheet != null)
                m_sheet.Delete();
        }

        #endregion BindingContainerMetadataCache

        #region GetLayoutVersion

        /// <summary>
        /// Determines the layout version for the specified workbook.
        /// </summary>
        /// <param name="workbook">The workbook.</param>
        /// <returns>The layout version.</returns>
        /// <remarks>
        /// The cache is considered absent if the worksheet is not present.
        /// </remarks>
        internal static string GetLayoutVersion(
            ExcelWorkbook workbook)
        {
            ExcelWorksheet sheet     = 
                workbook.GetWorksheetByName(WorksheetName);
            if (sheet == null)
                return String.Empty;
            
            return VersionedWorksheet.GetWorksheetVersion(sheet,
                WorksheetVersionCellAddr);
        }
        #endregion GetLayoutVersion

        #region Column Definitions

        /// <summary>
        /// The first worksheet row holding binding container metadata.
        /// </summary>
        private const int WorksheetFirstRow = 2;
        /// <summary>
        /// The presumed one-based index of the binding container name column.
        /// </summary>
        private const int BindingContainerNameColumn = 1;
        /// <summary>
        /// The presumed one-based index of the binding container metadata
        /// XML column.
        /// </summary>
        private const int BindingContainerMetadataXmlColumn = 2;

        #endregion Column Definitions

        #region SetBindingContainerName

        /// <summary>
        /// Stores the name of the Binding Container in its metadata row.
        /// </summary>
        /// <param name="mdRow">The binding container's metadata row.</param>
        /// <param name="bcName">The name of the Binding Container.</param>
        private static void SetBindingContainerName(
            ExcelRange mdRow,
            string     bcName)
        {
            ExcelRange cell = mdRow[
                0, BindingContainerMetadataCache.BindingContainerNameColumn - 1];
           if (cell != null)
                cell.Value2 = bcName;
        }

        #endregion SetBindingContainerName

        #region CacheBindingContainerXml

        /// <summary>
        /// Writes the Binding Container metadata XML to the cache. 
        /// </summary>
        /// <param name="mdRow">The binding container's metadata row.</param>
        /// <param name="bindingContainer">
        /// The Binding Container with metadata.
        /// </param>
        private static void CacheBindingContainerXml(
            ExcelRange mdRow,
            BindingContainer bindingContainer)
        {
            ExcelRange mdCell = mdRow[
                0, BindingContainerMetadataCache.BindingContainerMetadataXmlColumn - 1];
            if (mdCell == null)
                return;

            StringBuilder sb = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = true;
            using (XmlWriter writer = XmlWriter.Create(sb, settings))
            {
                bindingContainer.WriteMetadataXml(writer);
            }

            TempExcelUtils.SplitString(
                sb.ToString(), mdCell, 32767);
        }

        #endregion CacheBindingContainerXml

        #region ReadBindingContainerXml

        /// <summary>
        /// Reads the Binding Container metadata xml from the cache.
        /// </summary>
        /// <param name="mdRow">The binding container's metadata row.</param>
        /// <param name="bindingContainer">
        /// The Binding Container to populate.
        /// </param>
        /// <returns>
        /// <c>true</c> if the Binding Container metadata xml was found in the
        /// cache.
        /// </returns>
        private static bool ReadBindingContainerXml(
            ExcelRange mdRow,
            BindingContainer bindingContainer)
        {
            string xml = TempExcelUtils.JoinString(
                mdRow[
                    0,
                    BindingContainerMetadataCache.BindingContainerMetadataXmlColumn - 1]);
            if (String.IsNullOrEmpty(xml))
                return false;

            using (System.IO.StringReader stringReader = new System.IO.StringReader(xml))
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.IgnoreComments = true;
                settings.IgnoreWhitespace = true;
                settings.IgnoreProcessingInstructions = true;
                settings.XmlResolver = null; // no external resolution 
                XmlReader reader = XmlReader.Create(stringReader, settings);
                try
                {
                    bindingContainer.ReadXml(reader);
                }
                catch (DataManagerErrors.VersionMismatchException vme)
                {
                    Logger.CommonLogger.LogInfo(
                        "Re-retrieving cached binding container {0} metadata from the server (schema changed)",
                        bindingContainer.Id);
                    Logger.CommonLogger.LogVerbose(
                        vme,
                        bindingContainer.Id);

                    mdRow.DeleteCellRow();
                    return false;
                }
            }
            return true;
        }
        #endregion ReadBindingContainerXml

        #region FindMetadataSheetRow

        /// <summary>
        /// Finds the row that contains the metadata for the Binding Container.
        /// </summary>
        /// <param name="bcName">The Binding Container's name.</param>
        /// <param name="usedRange">The used range.</param>
        /// <returns>
        /// The metadata row or -1 if the metadata row is not cached.
        /// </returns>
        private int FindMetadataSheetRow(string bcName, ExcelRangeArea usedRange)
        {
            int lastRow = usedRange.SheetExtentRow;

            if (lastRow == BindingContainerMetadataCache.WorksheetFirstRow)
            {
                // one-row worksheet - so just use a single cell range to save time
                ExcelRange rangeBCNames = m_sheet.GetCell(
                    BindingContainerMetadataCache.WorksheetFirstRow,
                    BindingContainerMetadataCache.BindingContainerNameColumn);
                if (bcName.Equals(rangeBCNames.Value2))
                    return BindingContainerMetadataCache.WorksheetFirstRow;
            }
            else if (lastRow > BindingContainerMetadataCache.WorksheetFirstRow)
            {
                // multiple row worksheet - query the values for the range
                object[] bcNames = m_sheet.GetRange(
                    BindingContainerMetadataCache.WorksheetFirstRow,
                    BindingContainerMetadataCache.BindingContainerNameColumn,
                    lastRow,
                    BindingContainerMetadataCache.BindingContainerNameColumn).Get1dValues();
                for (int i = 0; i < bcNames.Length; i++)
                {
                    if (bcName.Equals(bcNames[i]))
                        return BindingContainerMetadataCache.WorksheetFirstRow + i;
                }
            }

            return -1;
        }
        #endregion FindMetadataSheetRow

        #region ReadBindingContainerMetadataFromCache

        /// <summary>
        /// Reads the Binding Container metadata into the supplied binding container.
        /// </summary>
        /// <param name="bindingContainer">The binding container to populate.</param>
        /// <returns>
        /// <c>true</c> if the metadata for the binding container was found in
        /// the worksheet.
        /// </returns>
        internal bool ReadBindingContainerMetadataFromCache(
            BindingContainer bindingContainer)
        {
            ExcelRangeArea usedRange = m_sheet.GetUsedRange();
            int iBCNameRow = FindMetadataSheetRow(bindingContainer.Id, usedRange);
            if (iBCNameRow == -1)
                return false;

            ExcelRange mdRow = m_sheet.GetRowRange(iBCNameRow);
            
            return ReadBindingContainerXml(mdRow, bindingContainer);
        }
        #endregion ReadBindingContainerMetadataFromCache

        #region CacheBindingContainerMetadata

        /// <summary>
        /// Caches the Binding Container's metadata in the metadata worksheet.
        /// </summary>
        /// <param name="bindingContainer">
        /// The Binding Container holding the metadata to cache.
        /// </param>
        /// <remarks>
        /// If the workbook does not already contain a Binding Container with
        /// the specified name a new metadata row will be created. If the row
        /// already exists it will be cleared, and the new data will be written
        /// into the cleared row.
        /// </remarks>
        internal void CacheBindingContainerMetadata(BindingContainer bindingContainer)
        {
            if (!bindingContainer.HasMetadata)
                return;
            
            ExcelRangeArea usedRange = m_sheet.GetUsedRange();
            int  iBCNameRow    = FindMetadataSheetRow(
                bindingContainer.Id, usedRange);
            bool bExists       = iBCNameRow != -1;
            
            if (!bExists)
                iBCNameRow = usedRange.CountRows + 1;
            
            ExcelRange mdRow = m_sheet.GetRowRange(iBCNameRow);
            
            if (bExists)
                mdRow.Clear();
                
            SetBindingContainerName(mdRow, bindingContainer.Id);
            CacheBindingContainerXml(mdRow, bindingContainer);
        }
        #endregion CacheBindingContainerMetadata
    }
}
