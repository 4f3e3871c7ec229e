/*
 * Base for cache rows that belong to one worksheet. Column 2 of the row holds a formula that
 * refers to the worksheet, and the content columns start after it. Link writes that formula, and
 * Matches reads the sheet name back out of it and compares it with a name, ignoring case.
 * Subclasses must supply Load and Save; the versions here throw.
 */
using System;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.om.api;

namespace oracle.adf.client.windows.excel.runtime.cache
{
    /// <summary>
    ///   A generic representation of cache values that can be specific to a single worksheet.  This could be
    ///   worksheet time zone, indirect selection, or conditional formatting styles -- to name a few.
    /// </summary>
    internal class WorksheetLinkedCacheItem : RowStorageItem
    {
        /// <summary>
        /// The column of the link cell; FirstContentColumn is computed from it, so subclasses start
        /// their content one column later.
        /// </summary>
        private const int WorksheetLinkColumn = 2; // r=Worksheet Name

        /// <summary>
        ///   Initializes a new instance of the WorksheetLinkedCacheItem class to access values written to itemRow.
        /// </summary>
        internal WorksheetLinkedCacheItem(ExcelRange itemRow)
            : base(itemRow)
        {
            // The second cell of the row, at offset 1 in the zero-based indexer, which is the
            // column named by WorksheetLinkColumn.
            LinkCell = itemRow[/*rowOffset*/ 0, 1];
        }

        /// <summary>
        ///   Tests the item against worksheetName to see if the item is linked to the same worksheet.
        /// </summary>
        /// <param name="worksheetName">the worksheet to compare the link with.</param>
        /// <returns>true if the string is non-empty and matches the worksheet name.</returns>
        internal virtual bool Matches(string worksheetName)
        {
			// Only the caller's name is checked for null; the stored link is read fresh from the
			// sheet on every call.
			if (worksheetName == null)
			{
				throw new ArgumentNullException("worksheetName");
			}
            string myName = GetLinkedWorksheetName();
            // The comparison is ordinal and ignores case, so "Sheet1" matches "SHEET1", in line
            // with Excel treating sheet names without regard to case.
            return myName.Equals(worksheetName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        ///   Links the cache item with the supplied worksheet.
        /// </summary>
        /// <param name="worksheet">the worksheet to link the cache item with.</param>
        /// <exception cref="System.ArgumentNullException">throws for null worksheet.</exception>
        internal virtual void Link(ExcelWorksheet worksheet)
        {
			if( worksheet == null )
			{
				throw new ArgumentNullException("worksheet");
			}
			SetWorksheetLink(worksheet);
        }

        #region --- RowStorageItem implementation ---

        /// <summary>
        /// Column 3 for this class. WorksheetTzCacheItem overrides it with its own constant of the
        /// same value, and the two must stay in step.
        /// </summary>
        protected override int FirstContentColumn
        {
            get { return WorksheetLinkColumn + 1; }
        }

        #endregion -- RowStorageItem implementation

        #region --- Implemented in sub classes ---

        /// <exception cref="System.NotImplementedException">Throws if not implemented in a subclass.</exception>
        protected override void Load()
        {
            // Reached only if a subclass does not override Load; the base class cannot know the
            // layout of the content.
            throw new NotImplementedException();
        }

        /// <exception cref="System.NotImplementedException">Throws if not implemented in a subclass.</exception>
        protected override void Save()
        {
            throw new NotImplementedException();
        }

        #endregion --- Implemented in sub classes ---

        #region --- helper routines ---

        /// <summary>
        ///   Gets the entire cell dedicated to holding the worksheet link.
        /// </summary>
        protected ExcelRange LinkCell { get; set; }

        /// <summary>
        ///   Sets the current link reference with the supplied worksheet.
        /// </summary>
        /// <param name="worksheet">the worksheet to reference with the link</param>
        protected void SetWorksheetLink(ExcelWorksheet worksheet)
        {
            // The link is stored as a formula produced by the worksheet rather than as plain text,
            // so the name has to be parsed back from that formula.
            LinkCell.CellFormula = worksheet.CreateRangeRefFormula();
        }

        /// <summary>
        ///   Attempts to read the worksheet link from the cell which may be empty which makes the cache
        ///   item invalid.
        /// </summary>
        /// <returns>the worksheet name, possibly an empty string.</returns>
        protected string GetLinkedWorksheetName()
        {
            return TempExcelUtils.GetSheetNameFromRangeRefFormula(LinkCell);
        }

        #endregion --- helper routines ---
    }
}
