/*
 * Metadata base for components that occupy a single cell, where a merged cell counts as one. The
 * origin is normalized to the merged area's upper-left cell, and the extent is that same cell. The
 * footprint lists one address covering the whole merged area.
 */
using System.Collections.Generic;
using oracle.adf.client.windows.excel.common.uimetadata;
using oracle.adf.client.windows.excel.om.api;

namespace oracle.adf.client.windows.excel.common.uimetadata
{
    public abstract class CellMetadataSheetRow : WorksheetComponentMetadata
    {
        protected CellMetadataSheetRow(MetadataSheetRow copy)
            : base(copy)
        {
        }

        protected CellMetadataSheetRow(UIMetadataMgr metadataManager, ExcelRange origin)
            : base(metadataManager, origin)
        {
        }

        public override ExcelRange SheetOriginCell
        {
            get
            {
                ExcelRange origin = this.Origin;
                if (origin.IsInMergedArea)
                    return origin.GetMergedArea().GetUpperLeftCorner();

                return origin;
            }
        }

        public override ExcelRange SheetExtentCell
        {
            get
            { 
                return this.SheetOriginCell;
            }
        }

        public override List<string/*AbsoluteAddress*/> GetFootprintAddresses()
        {
            List<string> list = new List<string>(1);

            ExcelRange cell = SheetOriginCell;
            // A missing origin cell gives a null list rather than an empty one.
            if (cell == null)
            {
                return null;
            }

            // For a cell inside a merge spanning B2:C3, the footprint is the address of the whole
            // area, not just B2; an unmerged cell gives its own address.
            ExcelRange cellEnd = cell.IsInMergedArea ? cell.GetMergedArea() : cell;
            list.Add(cellEnd.AbsoluteAddress);

            return list;
        }

    }
}
