using System;

using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.om.api;

namespace oracle.adf.client.windows.excel.runtime.cache
{
    /// <summary>
    /// Represents a storage item which reads from and writes to a single hidden cache column
    /// starting at a given row and a configurable offset for the first cached value.
    /// The cache item will store either the iterator component storage or the table attribute component storage.
    /// </summary>
    internal abstract class RowStorageItem : CacheItem
    {
        protected abstract int FirstContentColumn { get; }
        
        protected RowStorageItem(ExcelRange itemRow)
        {
            if (itemRow == null)
            {
                throw new ArgumentNullException("itemRow");
            }
            FirstAtom = new CellAtomStorage(itemRow, FirstContentColumn);
        }

        protected AtomStorage FirstAtom { get; set; }

        protected bool IsLoaded { get; set; }
    }

    /// <summary>
    /// Represents a storage item which reads from and writes to a row of worksheet cells.
    /// </summary>
    internal class CellAtomStorage : AtomStorage
    {
        internal CellAtomStorage(ExcelRange itemRow, int firstCol)
        {
            if (itemRow == null)
            {
                throw new ArgumentNullException("itemRow");
            }
            if (firstCol < 1)
            {
                throw new ArgumentException("firstCol must be > 0");
            }
            ItemCell = itemRow[0, firstCol - 1];
        }

        internal override bool Read(ref string typeCode, ref string serializedVal)
        {
            // The first retrieved item should always be the typeCode.
            string itemTypeCode = GetCacheItemCellValue(ColOffsetStorageTypeCode) as string;
            if (itemTypeCode == null)
            {
                Logger.CommonLogger.LogVerbose("did not find typeCode");
                return false;
            }
            typeCode = itemTypeCode;

            // The 2nd retrieved item should always be the number of items that were stored for the typeCode.
            object numItems = GetCacheItemCellValue(ColOffsetValuesCount);
            if (numItems == null)
            {
                Logger.CommonLogger.LogVerbose("did not find item count for typecode: {0}", typeCode);
                return false;
            }
            int numItemsToReturn;
            if (!int.TryParse(numItems.ToString(), out numItemsToReturn) ||
                numItemsToReturn < 1)
            {
                Logger.CommonLogger.LogVerbose("did not find valid item count: {0} for typecode: {1}", numItems, typeCode);
                return false;
            }

            // The remaining stored items are the serialized value for the typeCode, which we need to unserialize.
            serializedVal = TempExcelUtils.JoinColumns(GetCacheItemCell(ColOffsetValuesStorage), numItemsToReturn);

            if (Logger.CommonLogger.IsVerbose)
            {
                Logger.CommonLogger.LogVerbose("read item {0} ({1}) from storage worksheet: {2} at {3}", typeCode, numItemsToReturn,
                                  ItemCell.Worksheet.Name,
                                  ItemCell.AbsoluteAddress);
            }

            return true;
        }

        internal override void Write(string typeCode, string serializedVal)
        {
            if (typeCode == null)
            {
                throw new ArgumentNullException("typeCode");
            }
            // Store the typeCode to indicate how we should deserialize the value.
            GetCacheItemCell(ColOffsetStorageTypeCode).Value2 = typeCode;

            // Serialize the value and store the serialized value.
            string[] arrayOfValues = TempExcelUtils.SplitStringForCells(serializedVal, 32767);
            // in order to create a range bigger than one cell, with the row offsets
            // we need to specify the the upper-left column as 2 columns away from the layout
            // using indexed based access: [row, col]
            ExcelRange valuesRange = GetCacheItemCell(ColOffsetValuesStorage);
            TempExcelUtils.Set1dColRange(valuesRange, arrayOfValues);
            int numValues = arrayOfValues.Length;

            // Store the number of buckets of stored data.
            GetCacheItemCell(ColOffsetValuesCount).Value2 = numValues;
            if (Logger.CommonLogger.IsVerbose)
            {
                Logger.CommonLogger.LogVerbose("wrote item {0} ({1}) from storage worksheet: {2} at {3}", typeCode, numValues,
                                  ItemCell.Worksheet.Name,
                                  ItemCell.AbsoluteAddress);
            }
        }

        internal override void Clear()
        {
            ExcelRange cell = GetCacheItemCell(ColOffsetStorageTypeCode);
            object val = GetCacheItemCell(ColOffsetValuesCount).Value2;
            int numItems;
            if (val != null &&
                int.TryParse(val.ToString(), out numItems))
            {
                // clear typecode, cnt and all values
                cell = cell.GetResize(1, numItems + ColOffsetValuesStorage);
            }
            cell.Clear();
        }

        // 0 based offsets, corresponding to column A and the corresponding column offset
        // for both metadataV1 and metadataV2.
        private const int ColOffsetStorageTypeCode = 0;
        private const int ColOffsetValuesCount = 1;
        private const int ColOffsetValuesStorage = 2;
        
        private ExcelRange ItemCell { get; set; }

        private object GetCacheItemCellValue(int colOffset)
        {
            return GetCacheItemCell(colOffset).Value2;
        }

        private ExcelRange GetCacheItemCell(int colOffset)
        {
            return ItemCell.GetOffset(0, colOffset);
        }
    }    
}
