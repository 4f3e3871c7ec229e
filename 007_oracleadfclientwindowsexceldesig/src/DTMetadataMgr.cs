/*
 * Design-time layer over the workbook's metadata manager that queries, creates and prunes the
 * hidden metadata rows describing sheets, the workbook and placed components. Almost every query
 * funnels into the inherited four-argument FindMetadataItems(worksheet, origin cell, element type,
 * valid-only), where null arguments widen the search. Sheet-level rows are kept to one per
 * worksheet: the lookup rejects duplicates, SheetChanged deletes extras, and the find-or-create
 * methods insert a default record when none exists. New rows are made by constructing a
 * WorksheetMetadata or WorkbookMetadata with this manager and then setting its definition and
 * OriginAddress. EditWorksheetSettings opens a modal property editor on a sheet's settings and
 * writes the result back only on OK.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.uimetadata;
using oracle.adf.client.windows.excel.designtime.res;
using oracle.adf.client.windows.excel.designtime.propertysheet;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.common.logging;

 namespace oracle.adf.client.windows.excel.designtime
{
    /// <summary>
    /// Central management point for excel design-time metadata.
    /// </summary>
    internal sealed class DTMetadataMgr : UIMetadataMgr
    {
        /// <summary>
        /// Manager constructor.
        /// </summary>
        /// <param name="workbook">Workbook.</param>
        internal DTMetadataMgr(ExcelWorkbook workbook)
            : base(workbook)
        {
        }
        
        /// <summary>
        /// Get rid of invalid UI metadata items, if any.
        /// </summary>
        internal void CleanMetadataItems()
        {
            // Searches every row regardless of validity (last argument false), so that invalid
            // rows can be found and deleted.
            MetadataSheetRow[] metadataRows = FindMetadataItems(null, null, null, false);
            if (metadataRows == null)
            {
                return;
            }
            foreach (MetadataSheetRow metadataRow in metadataRows)
            {
                if (metadataRow != null && !metadataRow.IsValid)
                {
                    metadataRow.Delete();
                }
            }
        }

        /// <summary>
        /// Get all valid UI metadata items in workbook, if any.
        /// </summary>
        internal MetadataSheetRow[] FindAllValidMetadataItems()
        {
            // Null sheet, origin and element type mean no filtering on those; true keeps only
            // valid rows.
            return FindMetadataItems(null, null, null, true);
        }

        /// <summary>
        /// Find metadata item corresponding to this cell and element type, if any.
        /// </summary>
        /// <param name="originCell">Origin cell.</param>
        /// <param name="elemType">Element type.</param>
        internal MetadataSheetRow[] FindMetadataItems(ExcelRange originCell, String elemType)
        {
            return FindMetadataItems(null, originCell, elemType, true);
        }

        /// <summary>
        /// Find Button metadata items, if any.
        /// </summary>
        internal MetadataSheetRow[] FindButtonMetadataItems()
        {
            // Matches on the element type name "Button" across all sheets.
            return FindMetadataItems(null, null, "Button", true);
        }

        /// <summary>
        /// Find method metadata items.
        /// </summary>
        /// <param name="worksheet">Worksheet.</param>
        internal MetadataSheetRow[] FindMethodMetadataItems(ExcelWorksheet worksheet)
        {
            if (worksheet == null)
            {
                throw new ArgumentNullException("worksheet");
            }

            // Invalid rows are included too. A row counts as a method row when its
            // ComponentMethods collection is non-empty, and null, never an empty array, is
            // returned when none qualify.
            MetadataSheetRow[] allMdRows = FindMetadataItems(worksheet, null, null, false);
            if (allMdRows == null || allMdRows.Length == 0)
            {
                return null;
            }

            var methodRows = new List<MetadataSheetRow>();
            foreach (MetadataSheetRow mdRow in allMdRows)
            {
                if (mdRow != null && mdRow.ComponentMethods != null && mdRow.ComponentMethods.Count > 0)
                {
                    // it's a method - cache it..
                    methodRows.Add(mdRow);
                }
            }

            return methodRows.Count == 0 ? null : methodRows.ToArray();
        }

        /// <summary>
        /// Find all valid worksheet items.
        /// </summary>
        /// <param name="worksheet">Worksheet.</param>
        internal MetadataSheetRow[] FindValidMetadataItemsForWorksheet(ExcelWorksheet worksheet)
        {
            if (worksheet == null)
            {
                throw new ArgumentNullException("worksheet");
            }
            return FindMetadataItems(worksheet, null, null, true);
        }

        /// <summary>
        /// Returns the metadata item for this worksheet (null if there is none)
        /// </summary>
        public WorksheetMetadata FindWorksheetMetadataItem(oracle.adf.client.windows.excel.om.api.ExcelWorksheet worksheet)
        {
          // At most one worksheet row is expected per sheet; two or more throw
          // ArgumentOutOfRangeException carrying the count. The result is null when the single row
          // is not a WorksheetMetadata.
          MetadataSheetRow[] mdRows = FindMetadataItems(worksheet, null, "Worksheet", true);
          if (mdRows == null || mdRows.Length == 0)
          {
            return null;
          }
          if (mdRows.Length > 1)
          {
            throw new ArgumentOutOfRangeException("mdRows.Length", mdRows.Length.ToString());
          }
          return mdRows[0] as WorksheetMetadata;
        }

        /// <summary>
        /// If a range intersects with an existing footprint, return the corresponding UI metadata.
        /// </summary>
        /// <param name="cell">Cell</param>
        internal MetadataSheetRow FindContainingMetadataItem(ExcelRange cell)
        {
            // Only table rows are tested. The first one whose footprint range, rebuilt from its
            // address list, intersects the cell is returned, so with overlapping tables the search
            // order decides which one.
            MetadataSheetRow[] mdRows = FindValidMetadataItemsForWorksheet(cell.Worksheet);
            foreach (MetadataSheetRow mdRow in mdRows)
            {
                if (mdRow is TableMetadataSheetRow)
                {
                    var tableMdRow = mdRow as TableMetadataSheetRow;
                    List<string> footprintAddresses = tableMdRow.GetFootprintAddresses();
                    ExcelRange footprint = cell.Worksheet.GetRange(footprintAddresses);
                    if (cell.Intersects(footprint))
                    {
                        return tableMdRow;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Return metadata items that have footprints, whose footprint intersects the
        /// range being passed in.
        /// </summary>
        /// <param name="range">Range being tested for intersection.</param>
        internal MetadataSheetRow[] FindIntersectingWorksheetItemsByRange(ExcelRange range)
        {
            if (range == null)
            {
                throw new ArgumentNullException("range");
            }

            ExcelWorksheet worksheet = range.Worksheet;           
            MetadataSheetRow[] mdRows = FindValidMetadataItemsForWorksheet(worksheet);
            // Cache to a collection to remove ineligible items..
            var mdRowsColl = new List<MetadataSheetRow>(mdRows);
            foreach (MetadataSheetRow mdRow in mdRows)
            {
                // Worksheet rows are dropped, and component rows are kept only when their
                // footprint intersects the range. Rows that are neither kind pass through
                // unfiltered.
                if (mdRow.ElementType.Equals("Worksheet"))
                {
                    // We don't want any worksheets
                    mdRowsColl.Remove(mdRow);
                }
                else if (mdRow is WorksheetComponentMetadata)
                {
                    // It's a UI component
                    var compMdRow = mdRow as WorksheetComponentMetadata;
                    List<String> addresses = compMdRow.GetFootprintAddresses();
                    // A component with no footprint addresses cannot be placed on the sheet, so it
                    // is dropped and logged rather than passed to GetRange.
                    if (addresses == null || addresses.Count == 0)
                    {
                        mdRowsColl.Remove(mdRow);
                        Logger.CommonLogger.LogVerbose("unable to process a " + compMdRow.ElementType +
                                                       " component with invalid footprint address");
                        continue;
                    }

                    ExcelRange mdRowFootprint = worksheet.GetRange(addresses);
                    if (!range.Intersects(mdRowFootprint))
                    {
                        // Irrelevant - out of range..
                        mdRowsColl.Remove(mdRow);
                    }
                }
            }

            return mdRowsColl.ToArray();
        }


        /// <summary>
        /// Refresh or create new worksheet metadata.
        /// </summary>
        /// <param name="newSheet">New worksheet.</param>
        /// <param name="newPageDefUsageId">New page def or null.</param>
        internal void SheetChanged(ExcelWorksheet newSheet, String newPageDefUsageId)
        {
            MetadataSheetRow[] worksheetRows
                = FindMetadataItems(newSheet, null, "Worksheet", true);
            // The first valid Worksheet row is kept and updated, and any further ones are deleted
            // so that the sheet ends with a single record.
            if (worksheetRows != null && worksheetRows.Length > 0)
            {
                WorksheetMetadata wsMdRow = worksheetRows[0] as WorksheetMetadata;
                Worksheet worksheetObj = wsMdRow.Worksheet;
                // update the PageDef attribute on the Worksheet element
                if (worksheetObj != null && worksheetObj.PageDef != null && newPageDefUsageId != null &&
                    !newPageDefUsageId.Equals(worksheetObj.PageDef.PageDef))
                {
                    worksheetObj.PageDef.PageDef = newPageDefUsageId;
                    wsMdRow.Worksheet = worksheetObj;
                }
                // delete extraneous worksheet metadata
                for (int i = 1; i < worksheetRows.Length; i++)
                {
                    worksheetRows[i].Delete();
                }
            }
            else
            {
                // When the sheet has no row, a default definition is created, given the new id
                // (possibly null), and inserted for the sheet.
                Worksheet newWsElement = XmlComponentUtils.CreateWorksheet();
                newWsElement.PageDef.PageDef = newPageDefUsageId;
                InsertWorksheetMetadataItem(newSheet, newWsElement);
            }
        }

        /// <summary>
        /// Edit Worksheet propeties using a Property sheet...
        /// </summary>
        /// <param name="settings">The current worksheet settings.</param>
        internal static bool EditWorksheetSettings(WorksheetSettings settings)
        {
            // Returns true only when the user confirms with OK. Null settings or a cancelled
            // dialog return false and leave the settings unchanged. A missing definition is
            // replaced by a default one for editing.
            if (settings == null)
                return false;

            Worksheet ws = settings.Worksheet;
            if (ws == null)
            {
                ws = XmlComponentUtils.CreateWorksheet();
            }

            // Use a common instance method to do the editing - so we have consistent behavior.
            string title = DTResources.PropertysheetEditcomponentWorksheetTitle;
            string prompt = DTResources.PropertysheetEditcomponentPrompt;
            var dlg = new BasePropertyEditorDialog(title, prompt, ws);
            // The dialog is owned by the shared parent window and is disposed in finally, whether
            // it returns normally or throws.
            try
            {
                DialogResult dlgRes = dlg.ShowDialog(ParentWindow.GetInstance);

                if (dlgRes != DialogResult.OK)
                    return false;

                // The edited object is taken from the dialog's SelectedObject; if that is not a
                // Worksheet, settings.Worksheet becomes null.
                settings.Worksheet = dlg.SelectedObject as Worksheet;
                return true;
            }
            finally
            {
                dlg.Dispose();
            }
        }

        /// <summary>
        /// Create the metadata item for this worksheet (if necessary), return the new (or existing item)
        /// </summary>
        internal WorksheetMetadata FindOrCreateWorksheetMetadataItem(ExcelWorksheet worksheet)
        {
          // An existing row is reused, and a new default row is inserted only when none is found,
          // keeping one row per sheet.
          WorksheetMetadata mdRow = FindWorksheetMetadataItem(worksheet);
          if (mdRow == null)
          {
            mdRow = InsertNewWorksheetMetadataItem(worksheet);
          }
          return mdRow;
        }

        /// <summary>
        /// Create a new worksheet metadata item with a default Worksheet object.
        /// </summary>
        /// <param name="worksheet">Worksheet.</param>
        WorksheetMetadata InsertNewWorksheetMetadataItem(ExcelWorksheet worksheet)
        {
            return InsertWorksheetMetadataItem(worksheet, XmlComponentUtils.CreateWorksheet());
        }

        /// <summary>
        /// Create a new worksheet metadata item using a Worksheet object
        /// </summary>
        /// <param name="worksheet">Worksheet.</param>
        /// <param name="worksheetDef">Worksheet.</param>
        WorksheetMetadata InsertWorksheetMetadataItem(ExcelWorksheet worksheet, Worksheet worksheetDef)
        {
          // Insert a new instance of a worksheet metadata item
          var mdRow = new WorksheetMetadata(this);
          mdRow.Worksheet = worksheetDef;
          // The origin address is derived from the sheet itself rather than from a cell inside it.
          mdRow.OriginAddress = worksheet.CreateRangeRefFormula();
          return mdRow;
        }

        /// <summary>
        /// Retrieve workbook metadata item. If not there, create new one.
        /// This item is a singleton.
        /// </summary>
        internal WorkbookMetadata FindOrCreateWorkbookMetadataItem()
        {
            // The workbook row is a singleton: an existing one is reused, and otherwise one is
            // created with a default Workbook definition and a null origin.
            WorkbookMetadata metadataItem = FindWorkbookMetadataItem();
            if (metadataItem == null)
            {
                metadataItem = new WorkbookMetadata(this);
                metadataItem.Workbook = XmlComponentUtils.CreateWorkbook();
                metadataItem.OriginAddress = null;
            }
            return metadataItem;
        }
    }
}
