/*
 * Base for cache rows tied to one worksheet: column 2 holds a formula reference to that sheet and
 * content atoms start in column 3. Matches compares the sheet name read back from that formula,
 * and Link rewrites the formula for a given sheet.
 */
using System;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.common.util;
using System.Diagnostics.CodeAnalysis;

namespace oracle.adf.client.windows.excel.runtime.cache
{
    internal class WorksheetLinkedCacheItem : RowStorageItem
    {
        private const int WorksheetLinkColumn = 2;
   
        internal WorksheetLinkedCacheItem(ExcelRange itemRow)
            : base(itemRow)
        {
            // The item row is indexed zero-based, so column 2 is offset 1.
            LinkCell = itemRow[0, WorksheetLinkColumn - 1];
        }

        internal virtual bool Matches(string worksheetName)
        {
            if (worksheetName == null)
            {
                throw new ArgumentNullException("worksheetName");
            }
            // Ordinal comparison ignoring case, so "Sheet1" matches "SHEET1".
            return GetLinkedWorksheetName().Equals(worksheetName,
                    StringComparison.OrdinalIgnoreCase);
        }

        internal virtual void Link(ExcelWorksheet worksheet)
        {
            if (worksheet == null)
            {
                throw new ArgumentNullException("worksheet");
            }
            SetWorksheetLink(worksheet);
        }
        
        
 
        protected override int FirstContentColumn
        {
            get
            {
                return WorksheetLinkColumn + 1;
            }
        }

        protected ExcelRange LinkCell
        {
            get;
            set;
        }

        protected void SetWorksheetLink(ExcelWorksheet worksheet)
        {
            LinkCell.CellFormula = worksheet.CreateRangeRefFormula();
        }

        protected string GetLinkedWorksheetName()
        {
            return TempExcelUtils.GetSheetNameFromRangeRefFormula(LinkCell);
        }


        [ExcludeFromCodeCoverage]
        protected override void Load()
        {
            throw new NotImplementedException();
        }

        [ExcludeFromCodeCoverage]
        protected override void Save()
        {
            throw new NotImplementedException();
        }
   }
}
