/*
 * Adds to the metadata row the idea of a component that takes up space on a worksheet: subclasses
 * report its top-left and bottom-right cells and the addresses it covers. There are two ways to
 * build one: wrapping an existing row as a typed copy, or reserving a fresh row and writing the
 * origin reference into it at once.
 */
using System;
using System.Collections.Generic;

using oracle.adf.client.windows.excel.om.api;

namespace oracle.adf.client.windows.excel.common.uimetadata
{
    /// <summary>
    /// A component reads in data and CRUDs it to the excel workstation.
    /// Example a component could be a table or chart or both, whereas a table doesn't have
    /// to have a chart anything is possible.  As such there could be many metadata rows
    /// that declare how this mess should be interpreted.  This abstract class is a base class for all the
    /// different components we allow in the system.
    /// </summary>
    public abstract class WorksheetComponentMetadata : MetadataSheetRow
    {
        /// <summary>
        /// Address of cell which bounds the component's topmost, leftmost cell.
        /// </summary>
        public abstract ExcelRange SheetOriginCell { get; }

        /// <summary>
        /// Address of cell which bounds the component's bottommost, rightmost cell.
        /// </summary>
        public abstract ExcelRange SheetExtentCell { get; }

        /// <summary>
        /// addresses where components are used
        /// </summary>
        /// <returns>A list of address</returns>
        public abstract List<String> GetFootprintAddresses();

        /// <summary>
        /// constructor for working copies of md
        /// </summary>
        /// <param name="copy">md to copy</param>
        protected WorksheetComponentMetadata(MetadataSheetRow copy) : base(copy) 
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="metadataManager">the metadata manager</param>
        /// <param name="origin">address of the sheet name where this md component starts</param>
        protected WorksheetComponentMetadata(UIMetadataMgr metadataManager, ExcelRange origin) : 
            base(metadataManager)
        {
            // The base constructor has already reserved the row, so the origin formula can go into
            // its second cell here; setting the element type is left to subclasses.
            this.OriginAddress = origin.CreateRangeRefFormula(true) ;
        }

    }
}
