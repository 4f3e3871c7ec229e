/*
 * Caches selected attribute values of table rows on a hidden worksheet named from "_ADFDI",
 * "_Attr_" and the table Id. A1 holds the version and row 1 holds attribute IDs from column B.
 * Each cached row keeps its value count in column A and the values from column B, in Bind order.
 * The table stores each row's location through ReadRowCacheData and WriteRowCacheData. A row
 * counts as cached only when its count equals the number of bound attributes, so data written
 * under another attribute set is ignored and left in place. A version mismatch makes every read
 * report nothing.
 */
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.expression;
using oracle.adf.client.windows.excel.runtime.uicomponent;
using oracle.adf.client.windows.excel.runtime.uicomponent.table;
using oracle.adf.client.windows.datamanager;
using System;
using System.Collections;
using System.Text;

namespace oracle.adf.client.windows.excel.runtime.cache
{
  internal sealed class DEGAttributeDataCache : IBindable
  {
    #region Private Constants

    private const string CacheVersion = "2";
    private const string CacheVersionCell = "$A$1";

    #endregion

    public DEGAttributeDataCache(RTDataEntryGrid deg, CachedTreeAttribute[] cachedRowAttributes)
    {
      m_deg = deg;
      m_mdCachedAttrs = cachedRowAttributes;
    }

    #region IBindable implementation

    /// <summary>
    /// Rebuilds one RTStringExpression per metadata attribute, bound with this object as parent. A
    /// null attribute array leaves the count at 0, which turns every other operation into a no-op.
    /// </summary>
    public void Bind()
    {
      m_cachedAttrs.Clear();
      m_cCachedAttributes = 0;

      if (null == m_mdCachedAttrs)
      {
        return;
      }
      foreach (CachedTreeAttribute cachedAttr in m_mdCachedAttrs)
      {
        TreeNodeAttributeExpression expr = cachedAttr.Value;
        RTStringExpression rtExpr = new RTStringExpression(m_deg.m_diSheet, this, expr);
        rtExpr.Bind();
        m_cachedAttrs.Add(rtExpr);
      }
      m_cCachedAttributes = m_cachedAttrs.Count;
    }

    #endregion

    public void ClearAllCachedData()
    {
      if (m_cCachedAttributes == 0)
      {
        return;
      }
      // Does not create the sheet. After clearing, old row references still point at rows whose
      // count cells are now empty, so those rows read as uncached.
      GetHiddenSheet(false);
      if (m_cacheSheet != null)
      {
        m_cacheSheet.Clear();
        TempExcelUtils.SetWorksheetVersion(m_cacheSheet, CacheVersion, CacheVersionCell);
        m_versionMismatch = false;
      }      
    }

    public void ClearCachedAttributeRowData(string rowRef)
    {
      if (m_cCachedAttributes == 0 || String.IsNullOrEmpty(rowRef))
      {
        return;
      }
      GetHiddenSheet(false);
      if (m_cacheSheet == null || m_versionMismatch)
      {
        return;
      }

      // only clear if the chached values are correct
      ExcelRange cacheRange = m_cacheSheet.GetRange(rowRef);
      int valueCount = CountCachedAttributes(cacheRange);
      if (valueCount != m_cCachedAttributes)
      {
        // count in the top cell does not match the number of cached
        // values, this is not our data, do not delete it.
        return;
      }

      // clear the attribute values
      ExcelRange attribRange = GetAttributesRange(cacheRange.SheetRow);
      attribRange.Clear();

      // clear the number of cached attributes
      (cacheRange.Value2) = "0";
    }

    public void ClearCachedAttributeRowData()
    {
      ClearCachedAttributeRowData(CurrentRowRef);
    }

    public bool HasCachedAttributeData(string rowRef)
    {
      if (m_cCachedAttributes == 0 || String.IsNullOrEmpty(rowRef))
      {
        return false;
      }
      GetHiddenSheet(false);
      if (m_cacheSheet == null || m_versionMismatch)
      {
        return false;
      }

      ExcelRange cacheRange = m_cacheSheet.GetRange(rowRef);
      int valueCount = CountCachedAttributes(cacheRange);
      return (valueCount == m_cCachedAttributes);
    }

    public void Terminate()
    {
      GetHiddenSheet(false);
      if (m_cacheSheet != null)
      {
        m_cacheSheet.Delete();
        m_cacheSheet = null;
      }
    }

    public bool TransferCachedAttributeRowDataToModel(string rowRef, bool changesOnly)
    {
      if (m_cCachedAttributes == 0 || String.IsNullOrEmpty(rowRef))
      {
        return false;
      }
      GetHiddenSheet(false);
      if (m_cacheSheet == null || m_versionMismatch)
      {
        return false;
      }

      ExcelRange cacheRange = m_cacheSheet.GetRange(rowRef);

      int valueCount = CountCachedAttributes(cacheRange);
      if (valueCount != m_cCachedAttributes)
      {
        return false;   // no data in the cache
      }

      int index = 0;
      // set the value into the model
      bool bAttrValueModified = false;
      for (; index < m_cCachedAttributes; ++index)
      {
        object binding = m_cachedAttrs[index];
        // Values start one column right of the count cell, in the same order as m_cachedAttrs.
        ExcelRange valueRange = cacheRange.GetOffset(0, index + 1);
        if (binding is RTStringExpression)
        {
          RTStringExpression rtExpr = binding as RTStringExpression;
          string value = CellValueHelper.GetCanonicalStringFromCellValue(valueRange.Value2, rtExpr.DataType);
          // The non-short-circuit | makes every attribute get its SetValue call even after an
          // earlier one has reported a change.
          bAttrValueModified = bAttrValueModified | rtExpr.SetValue(value, changesOnly);
        }
        else if (binding is CtrlAttrsBinding)
        {
          CtrlAttrsBinding ctrlAttrBinding = binding as CtrlAttrsBinding;
          string value = CellValueHelper.GetCanonicalStringFromCellValue(valueRange.Value2, ctrlAttrBinding.DataType);
          bAttrValueModified = bAttrValueModified | ctrlAttrBinding.SetValue(value, changesOnly);
        }
      }
      return bAttrValueModified;
    }

    public bool TransferCachedAttributeRowDataToModel(bool changesOnly)
    {
      return TransferCachedAttributeRowDataToModel(CurrentRowRef, changesOnly);
    }

    public void TransferModelDataToCachedAttributeRow()
    {
      if (m_cCachedAttributes == 0)
      {
        return;
      }

      // The row reference comes from the table; an invalid cache string there means nothing is
      // written.
      RowCache rowData = m_deg.ReadRowCacheData();
      if (rowData.IsInvalidCacheString)
      {
        return;
      }
      // Creates the sheet if needed. On a version mismatch the old reference is dropped so a fresh
      // row is allocated.
      GetHiddenSheet(true);
      if (m_versionMismatch)
      {
        // recreate the row cache, for a new row
        rowData.RowRef = null;
      }

      bool rowRefDoesNotExist = String.IsNullOrEmpty(rowData.RowRef);
      if (rowRefDoesNotExist)
      {
        // create a new row for the cached attributes
        int usedRows = m_cacheSheet.GetUsedRange().SheetExtentRow;
        // Only row 1 in use means the sheet holds just its version, so the attribute ID headers
        // are written once before the first data row.
        if (usedRows == 1)
        {
          WriteAttributeHeaders();
        }
        // New rows go directly below the used range in column 1; for example, 4 used rows give a
        // reference to row 5.
        rowData.RowRef = ExcelRangeStringUtils.GetA1CellString(usedRows + 1, 1);
      }
      ExcelRange responsibilityColumn = m_cacheSheet.GetRange(rowData.RowRef);
      ExcelRange attribRange = GetAttributesRange(responsibilityColumn.SheetRow);
      ExcelRangeWriter writer = new ExcelRangeWriter(attribRange);
      for (int i = 0; i < m_cCachedAttributes; ++i)
      {
        string value = GetCellValueFromBinding(m_cachedAttrs[i]);
        writer.SetColumnValue(i, value);
      }
      writer.Flush();

      // write the number of cached parameters
      (responsibilityColumn.Value2) = m_cCachedAttributes.ToString();
      // Only a newly allocated reference has to be stored back on the table.
      if (rowRefDoesNotExist)
      {
        // save the new column/row referece pair
        m_deg.WriteRowCacheData(rowData);
      }
    }

    #region Private Members

    private int CountCachedAttributes(ExcelRange cachedRowCell)
    {
      if (null == cachedRowCell)
      {
        return 0;
      }

      object valCount = cachedRowCell.Value2;
      string valCountString = (null == valCount) ? null : valCount.ToString();

      int count = 0;
      // A missing, non-numeric or mismatched count all give 0. For example, a stored "3" with 4
      // bound attributes reads as no data.
      if (String.IsNullOrEmpty(valCountString)
          || (false == int.TryParse(valCountString, out count))
          || (count != m_cCachedAttributes))
      {
        return 0;
      }
      return count;
    }

    private ExcelRange GetAttributesRange(int sheetRow)
    {
      // For example, 3 attributes occupy columns 2 to 4 of the given row.
      int left = 2; // do not overwrite the cell with the count of attribute values
      int right = left + (m_cCachedAttributes - 1);
      ExcelRange attribRange = m_cacheSheet.GetRange(sheetRow, left, sheetRow, right);
      return attribRange;
    }

    private string GetCellValueFromBinding(object binding)
    {
      string bindingStringValue = null;
      // RTStringExpression values are already strings. CtrlAttrsBinding values are first turned
      // into a US-format string by data type, and then both go through CellValueHelper. Any other
      // type passes null.
      if (binding is RTStringExpression)
      {
        bindingStringValue = ((RTStringExpression)binding).Value;
      }
      else if (binding is CtrlAttrsBinding)
      {
        CtrlAttrsBinding attrBinding = (CtrlAttrsBinding)binding;
        bindingStringValue = CellValueHelper.GetUSString(attrBinding.Value, attrBinding.DataType);
      }
      return CellValueHelper.GetCellValueFromBinding(bindingStringValue);
    }

    private void GetHiddenSheet(bool createIfNotFound)
    {
      // After the first lookup the sheet reference is reused. The version is checked only once per
      // instance, and m_versionMismatch keeps its value until ClearAllCachedData resets it.
      if (m_cacheSheet != null)
      {
        return;
      }

      StringBuilder wsNameBuf = new StringBuilder().Append("_ADFDI")
        .Append("_Attr_").Append(m_deg.Id);
      string wsName = wsNameBuf.ToString();

      ExcelWorkbook workbook = m_deg.m_diSheet.Worksheet.Workbook;
      m_cacheSheet = workbook.GetWorksheetByName(wsName);
      if (m_cacheSheet == null && createIfNotFound)
      {
        // Create a new worksheet and let the owning workbook keep track of it
        m_cacheSheet = workbook.CreateHiddenWorksheet(wsName, ShouldVeryHide());
        TempExcelUtils.SetWorksheetVersion(m_cacheSheet, CacheVersion, CacheVersionCell);
        m_versionMismatch = false;
        return;
      }
      if (m_cacheSheet != null)
      {
        // Only an existing sheet is version-checked. When the sheet is absent and not created,
        // m_cacheSheet stays null and callers return early.
        string cachedVersion = TempExcelUtils.GetWorksheetVersion(m_cacheSheet, CacheVersionCell);
        m_versionMismatch = !CacheVersion.Equals(cachedVersion);
        if (m_versionMismatch)
        {
          // remove this sheet and create a new one
          TempExcelUtils.CheckWorkSheetVersionAndClear(m_cacheSheet, CacheVersion, CacheVersionCell);
        }
      }
    }

    private bool ShouldVeryHide()
    {
      return m_deg.m_diSheet.UIController.IsRuntimeMode;
    }

    private void WriteAttributeHeaders()
    {
      // Headers use the same columns as the values, on row 1 next to the version cell.
      ExcelRange xlRange = GetAttributesRange(1);
      ExcelRangeWriter writer = new ExcelRangeWriter(xlRange);
      for (int i = 0; i < m_cCachedAttributes; ++i)
      {
        object binding = m_cachedAttrs[i];
        string id = null;
        if (binding is RTStringExpression)
        {
          RTStringExpression rtStrExpr = ((RTStringExpression)binding);
          id = rtStrExpr.TableAttributeId;
        }
        else if (binding is CtrlAttrsBinding)
        {
          CtrlAttrsBinding attrs = ((CtrlAttrsBinding)binding);
          id = attrs.Id;
        }
        writer.SetColumnValue(i, id);
      }
      writer.Flush();
    }

    /// <summary>
    /// Attribute mapping information is stored in row/column pairs in the worksheet.
    /// To get it we have to
    /// 1) lookup the view / accessor / attribute pair that uniquely refers to the node
    /// 2) lookup the location of the row / column pair and store it in caller owned object
    /// </summary>
    private string CurrentRowRef
    {
      get
      {
        // Re-reads the table's row cache on every access, so it follows whichever row is current.
        RowCache rowData = m_deg.ReadRowCacheData();
        return rowData.RowRef;
      }
    }

    /// <summary>
    /// Bound attributes in Bind order. The index here equals the value's column offset minus one.
    /// </summary>
    private readonly ArrayList m_cachedAttrs = new ArrayList();

    private RTDataEntryGrid m_deg;
    private CachedTreeAttribute[] m_mdCachedAttrs;
    private int m_cCachedAttributes;
    private ExcelWorksheet m_cacheSheet;
    private bool m_versionMismatch;

    private DEGAttributeDataCache()
    {
    }

    #endregion Private Members

    #region IBindable Members

    public RTTableComponent ParentTable
    {
      get
      {
        // Gives expressions bound against this cache the owning table as their parent.
        return m_deg;
      }
    }

    #endregion
  }
}
