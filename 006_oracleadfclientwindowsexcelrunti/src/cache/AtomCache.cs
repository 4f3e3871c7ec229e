/*
 * Stores one serialized value in a row of worksheet cells: a type code cell, a count cell, then
 * the value itself cut into chunks across the following cells. AtomStorage sets out the read,
 * write and clear operations. CellAtomStorage fixes one anchor cell in its constructor and reaches
 * every other cell by a column offset from it. Write records the chunk count after the chunks,
 * Read uses that count to join them back, and Clear uses it to size the range it wipes.
 */
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.om.api;

namespace oracle.adf.client.windows.excel.runtime.cache
{
  /// <summary>
  /// Abstract storage for one atom: a type code plus its serialized text. Read returns false when
  /// nothing usable is stored.
  /// </summary>
  internal abstract class AtomStorage
  {
    internal abstract bool Read(ref string typeCode, ref string serializedVal);
    internal abstract void Write(string typeCode, string serializedVal);
    internal abstract void Clear();
  }

  internal class CellAtomStorage : AtomStorage
  {
    /// <summary>
    /// Column layout from the anchor: type code at offset 0, chunk count at offset 1, and the
    /// chunks from offset 2 onward.
    /// </summary>
    private const int ColOffsetStorageTypeCode = 0;
    private const int ColOffsetValuesCount = 1;
    private const int ColOffsetValuesStorage = 2;

    /// <param name="itemRow">The cell on which the atom value is serialized.</param>
    /// <param name="firstCol">The absolute column number of the first column
    /// where the serialized atom value will be stored (for the first "row").</param>
    internal CellAtomStorage(ExcelRange itemRow, int firstCol)
    {
      if (itemRow == null)
      {
        throw new System.ArgumentNullException("itemRow");
      }
      // firstCol is one-based, so firstCol 1 maps to offset 0 of itemRow and the anchor sits in
      // the row's first cell.
      if (firstCol < 1)
      {
        throw new System.ArgumentException("firstCol must be > 0");
      }
      // Turn the start row and column into an offset so we can simply index cells from now on
      ItemCell = itemRow[0, firstCol - 1];
    }
    
    // Should be called only once for a given atom of a given item.
    internal override bool Read(ref string typeCode, ref string serializedVal)
    {
      // The type code
      string tempTypeCode = GetCacheItemCellValue(ColOffsetStorageTypeCode) as string;
      // An empty type code cell means nothing was stored, and both ref arguments stay as the
      // caller passed them.
      if (tempTypeCode == null)
      {
        Logger.CommonLogger.LogVerbose("did not find typeCode");
        return false; // Item or atom not there
      }
      typeCode = tempTypeCode;

      // The value count
      object countObj = GetCacheItemCellValue(ColOffsetValuesCount);
      // typeCode has already been assigned by this point, so a false return can still leave the
      // caller's typeCode changed.
      if (countObj == null)
      {
        Logger.CommonLogger.LogVerbose("did not find item count for typecode: {0}", typeCode);
        return false; // Item or atom not there
      }
      int nrItems;
      // A count that is not an integer or is below 1 counts as no data. Without this check the
      // join below would run with a nonsense width.
      if (!int.TryParse(countObj.ToString(), out nrItems) || nrItems < 1)
      {
        Logger.CommonLogger.LogVerbose("did not find valid item count: {0} for typecode: {1}", countObj, typeCode);
        return false;
      }

      // The value (may span several cells)
      serializedVal = TempExcelUtils.JoinColumns(GetCacheItemCell(ColOffsetValuesStorage), nrItems);
      if (Logger.CommonLogger.IsVerbose)
      {
        Logger.CommonLogger.LogVerbose("read item {0} ({1}) from storage worksheet: {2} at {3}",
                                       typeCode, nrItems, ItemCell.Worksheet.Name, ItemCell.AbsoluteAddress);
      }

      return true;
    }

    // Should be called only once for a given atom of a given item.
    internal override void Write(string typeCode, string serializedVal)
    {
      if (typeCode == null)
      {
        throw new System.ArgumentNullException("typeCode");
      }

      // The type code goes in first and the count last, so Read's count check only passes once the
      // chunks have been written.
      GetCacheItemCell(ColOffsetStorageTypeCode).Value2 = typeCode;
      // Each chunk holds at most 32767 characters, so one fits in one cell. For example, a
      // 70000-character string gives chunks of 32767, 32767 and 4466 characters, and the count
      // cell gets 3.
      string[] dataAsArray = TempExcelUtils.SplitStringForCells(serializedVal, ExcelRange.MaxCellValueSize);
      TempExcelUtils.Set1dColRange(GetCacheItemCell(ColOffsetValuesStorage), dataAsArray);
      int itemCount = dataAsArray.Length;
      GetCacheItemCell(ColOffsetValuesCount).Value2 = itemCount;
      if (Logger.CommonLogger.IsVerbose)
      {
        Logger.CommonLogger.LogVerbose("wrote item {0} ({1}) from storage worksheet: {2} at {3}",
                                       typeCode, itemCount, ItemCell.Worksheet.Name, ItemCell.AbsoluteAddress);
      }
    }
    
    internal override void Clear()
    {
      // Clear the nr of items and the values
      ExcelRange typeCodeCell = GetCacheItemCell(ColOffsetStorageTypeCode);
      object countObj = GetCacheItemCell(ColOffsetValuesCount).Value2;
      int count;
      // With a readable count the cleared range grows to one row of count+2 cells, covering the
      // type code, the count and the chunks. For a count of 3 that is 5 cells. Otherwise only the
      // type code cell is cleared.
      if ( (countObj != null) && int.TryParse(countObj.ToString(), out count))
      {
        typeCodeCell = typeCodeCell.GetResize(1, count+2); // Add count and type
      }
      typeCodeCell.Clear();
    }

    #region Private Members

    /// <summary>
    /// Anchor cell set once by the constructor. Every other cell is addressed relative to it.
    /// </summary>
    private ExcelRange ItemCell { get; set; }

    #region Cell Accessing Helper Methods

    private object GetCacheItemCellValue(int colOffset)
    {
      return GetCacheItemCell(colOffset).Value2;
    }

    /// <summary>
    /// Row offset is always 0, so the whole atom stays on the anchor's row.
    /// </summary>
    private ExcelRange GetCacheItemCell(int colOffset)
    {
      // Note for the need of the CellAtomStorage, we only use column offset.
      return ItemCell.GetOffset(0, colOffset);
    }

    #endregion
    #endregion
  }
}
