using System;
using System.Collections.Generic;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.om.api;

namespace oracle.adf.client.windows.excel.runtime.cache
{
    /// <summary>
    /// Represent a set of cached values about the dynamic columns for a single 
    /// (collection, column generator) pair.
    /// </summary>
    /// <remarks>
    /// This currently only makes sense for a single pair of collection/column generator 
    /// pair per worksheet - so it's org/table/column generator specific, but not 
    /// worksheet-specific. The main reason for this dependency is that we need 
    /// to store the row where values are found - only one such row per worksheet is stored
    /// currently (this is fine as long as the column generator is only used for one table
    /// per worksheet, which is how we create worksheets).
    /// </remarks>
    internal sealed class DynamicColumnCache
    {
        /// <summary>
        /// Initializes a new instance of the DynamicColumnCache class for a given request.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="rtSheet">The runtime sheet.</param>
        /// <param name="rtSheetRow">The row in the runtime sheet.</param>
        /// <param name="mdSheet">The metadata sheet.</param>
        /// <param name="mdSheetRow">The row in the metadata sheet.</param>
        /// <param name="newEntry">Whether this is a new cache entry.</param>
        public DynamicColumnCache(string key, 
                                  ExcelWorksheet rtSheet, int rtSheetRow, 
                                  ExcelWorksheet mdSheet, int mdSheetRow, bool newEntry)
        {
            m_mdSheet = mdSheet;
            m_mdSheetRow = mdSheetRow;
            
            m_rtSheet = rtSheet;
            m_rtSheetRow = rtSheetRow;

            m_newEntry = newEntry;
            if (newEntry)
            {
                m_read = true;
                m_key = key;
                m_dirty = true;
                ResetMemberVariables();
            }
        }

        #region Properties

        /// <summary>
        /// Gets either <c>true</c> if this object represents a new cache entry,
        /// or <c>false</c> if this object represents a previously-retrieved cache entry.
        /// </summary>
        public bool IsNewCacheEntry
        {
            get { return m_newEntry; }
        }

        /// <summary>
        /// Gets the count of attributes for the associated table and dynamic attribute generator.
        /// </summary>
        public int AttributeCount
        {
            get
            {
                ReadCache();
                return m_cAttrs;
            }
        }

        /// <summary>
        /// Gets the count of attributes for the associated table and dynamic attribute generator
        /// which map to the sheet (that is, are shown).
        /// </summary>
        public int VisibleAttributeCount
        {
            get
            {
                ReadCache();
                return m_cVisibleSheetColumns;
            }
        }

        /// <summary>
        /// Gets the leftmost sheet column in which to insert some attribute column into the runtime sheet.
        /// </summary>
        public int LeftmostVisibleColumn
        {
            get
            {
                ReadCache();
                return m_rtLeftmostSheetColumn;
            }
        }
        
        /// <summary>
        /// Gets whether the runtime sheet columns for all attributes are also vertically sorted,
        /// and whether the count of attributes also equal to the count of sheet columns.
        /// Such a state can be used to enable optimized calculation of leftmost/rightmost runtime sheet 
        /// columns during attribute deletion.
        /// </summary>
        private bool AllAttributesSortedAndVisible
        {
            get { return m_rtSheetColumnsSorted && m_cAttrs == m_cVisibleSheetColumns; }
        }

        #endregion

        /// <summary>
        /// Flushes the cached state to the worksheet.
        /// </summary>
        public void Flush()
        {
            WriteCache();
        }

        /// <summary>
        /// Gets a key uniquely identifying a table attribute module and dynamic column generator.
        /// Must uniquely identify a component on a page across requests.
        /// </summary>
        /// <param name="tableID">Table ID.</param>
        /// <param name="dynamicColumnID">Dynamic attribute generator control ID.</param>
        /// <returns>The key.</returns>
        public static string GetKey(string tableID, string dynamicColumnID)
        {
            return tableID + SeparatorChar + dynamicColumnID;
        }

        /// <summary>
        /// Gets a dynamic attribute AdfAttrName at a zero-based attribute index (sorted by metadata sheet column ascending).
        /// </summary>
        /// <param name="index">The zero-based index of the attribute to get.</param>
        /// <returns>The AdfAttrName.</returns>
        public string GetAttribute(int index)
        {
            ReadCache();
            return m_attrIds[index];
        }

        /// <summary>
        /// Gets the worksheet column of the source VO attribute of a dynamic attribute (or zero).
        /// </summary>
        /// <param name="index">The zero-based attribute index.</param>
        /// <returns>Worksheet column number.</returns>
        public int GetOriginColumn(int index)
        {
            ReadCache();
            return m_rtSheetColumns[index];
        }

        /// <summary>
        /// Gets an ADFdi design-time cell range reference for a dynamic attribute (or blank).
        /// </summary>
        /// <param name="index">The zero-based attribute index.</param>
        /// <returns>The ADFdi design-time cell range reference, or a blank range.</returns>
        public ExcelRange GetOrigin(int index)
        {
            return GetOriginCell(index).GetCellRangeReference();
        }
        
        /// <summary>
        /// Gets the raw ADFdi design-time cell range formula for a dynamic attribute (or blank).
        /// </summary>
        /// <param name="index">The zero-based attribute index.</param>
        /// <returns>The ADFdi design-time cell range formula, or blank.</returns>
        public string GetOriginAddress(int index)
        {
            return GetOriginCell(index).GetCellRangeReferenceFormula();
        }
        
        /// <summary>
        /// Sets the raw ADFdi design-time cell range formula for a dynamic attribute (or blank).
        /// </summary>
        /// <param name="index">The zero-based attribute index.</param>
        /// <param name="address">The ADFdi design-time cell range formula, or blank.</param>
        public void SetOriginAddress(int index, string address)
        {
            GetOriginCell(index).SetCellRangeReference(address);
        }
        
        /// <summary>
        /// Inserts an attribute at the specified attribute index.
        /// </summary>
        /// <param name="attributeId">The attribute id.</param>
        /// <param name="sheetColumn">The sheet column.</param>
        /// <param name="index">The zero-based attribute index to insert the attribute at.</param>
        public void InsertAttribute(string attributeId, int sheetColumn, int index)
        {
            if (string.IsNullOrEmpty(attributeId))
            {
                throw new ArgumentNullException("attributeId");
            }

            if (sheetColumn <= ReservedColumn)
            {
                throw new ArgumentOutOfRangeException("sheetColumn");
            }

            ReadCache();
            
            if (index < 0 || index > m_cAttrs)
            {
                throw new ArgumentOutOfRangeException("index");
            }

            if (sheetColumn <= m_rtRightmostSheetColumn)
            {
                // Inserting a dynamic attribute column on an existing sheet column.
                // This means we'll need to recalculate the leftmost/rightmost dynamic
                // attribute columns for the dynamic attribute collection.
                m_rtSheetColumnsSorted = false;
                for (int i = m_cAttrs - 1; i >= 0; i--)
                {
                    int ci = m_rtSheetColumns[i];
                    if (ci >= sheetColumn)
                    {
                        m_rtSheetColumns[i] = ci + 1;
                    }
                }
            }
            else if (index < m_cAttrs)
            {
                // Attribute is placed in the middle of other attributes logically (but at or
                // past the rightmost column physically, thus not forcing a column shift),
                // so the sheet columns are no longer sorted in the same order as attributes.
                m_rtSheetColumnsSorted = false;
            }

            m_attrIds.Insert(index, attributeId);
            m_rtSheetColumns.Insert(index, sheetColumn);
            m_cAttrs++;
            m_dirty = true;

            // Update the data model about visible attribute columns and bounds.
            if (sheetColumn > 0)
            {
                m_cVisibleSheetColumns++;
            }

            if (m_cAttrs == 1)
            {
                m_rtLeftmostSheetColumn = sheetColumn;
                m_rtRightmostSheetColumn = sheetColumn;
                m_rtSheetColumnsSorted = true;
            }
            else if (sheetColumn < m_rtLeftmostSheetColumn)
            {
                m_rtLeftmostSheetColumn = sheetColumn;
                m_rtRightmostSheetColumn += 1;
            }
            else if (sheetColumn > m_rtRightmostSheetColumn)
            {
                m_rtRightmostSheetColumn = sheetColumn;
            }
            else
            {
                m_rtRightmostSheetColumn += 1;
            }
        }

        /// <summary>
        /// Deletes the specifies attributes, updating column indexes for other attributes for sheet columns beyond the deleted attribute.
        /// </summary>
        /// <param name="index">The zero-based index of the attribute to delete.</param>
        public void DeleteAttribute(int index)
        {
            int column = GetOriginColumn(index);
            int leftmost = 0;
            int rightmost = 0;

            if (column != 0) // only writes if removing a visible attribute
            {
                for (int i = m_cAttrs - 1; i >= 0; i--)
                {
                    int originColumn = m_rtSheetColumns[i];

                    if (originColumn == 0)
                    {
                        // Skip invisible columns, regardless of whether their origin
                        // is to the right or to the left of the deleted attribute.
                        continue;
                    }

                    if (originColumn == column)
                    {
                        continue;
                    }

                    if (AllAttributesSortedAndVisible && originColumn < column)
                    {
                        // All attributes are visible and sheet columns are sorted.
                        // There are no more attributes with higher columns, so bail early.
                        break;
                    }

                    if (originColumn > column)
                    {
                        m_rtSheetColumns[i] = --originColumn; // update
                    }

                    if (!AllAttributesSortedAndVisible)
                    {
                        if (leftmost == 0 || originColumn < leftmost)
                        {
                            leftmost = originColumn;
                        }

                        if (rightmost == 0 || originColumn > rightmost)
                        {
                            rightmost = originColumn;
                        }
                    }
                }
            }

            m_attrIds.RemoveAt(index);
            m_rtSheetColumns.RemoveAt(index);
            m_cAttrs--;
            m_dirty = true;

            if (m_cAttrs == 0)
            {
                ResetMemberVariables();
                return;
            }

            if (column > 0)
            {
                m_cVisibleSheetColumns--;
                if (AllAttributesSortedAndVisible)
                {
                    leftmost = m_rtSheetColumns[0];
                    rightmost = m_rtSheetColumns[m_cAttrs - 1];
                }
                m_rtLeftmostSheetColumn = leftmost;
                m_rtRightmostSheetColumn = rightmost;
            }
        }       

        /// <summary>
        /// Flushes the cached data to the worksheet.
        /// </summary>
        private void WriteCache()
        {
            if (!m_dirty)
            {
                return;
            }

            m_dirty = false;

            m_mdSheet.GetCell(m_mdSheetRow, ReservedColumn).Value2 = m_key;
            m_mdSheet.GetCell(m_mdSheetRow + 1, ReservedColumn).Value2 = m_cAttrs.ToString();

            if (m_cAttrs == 0)
            {
                return;
            }

            // Construct an array of attribute ids, and an array of cell refs in 
            // address formula format corresponding to the origin header for each 
            // attribute, and store the arrays rows of the worksheet.
            object[] arrayOfAttrIds = new object[m_cAttrs];
            object[] arrayOfOriginCellRefs = new object[m_cAttrs];
            string mdSheetName = m_rtSheet.Name;
            for (int i = 0; i < m_cAttrs; i++)
            {
                arrayOfAttrIds[i] = m_attrIds[i];
                arrayOfOriginCellRefs[i] = ExcelRangeStringUtils.CreateCellRefFormula(mdSheetName, m_rtSheetRow, m_rtSheetColumns[i]);
            }

            int firstArrayColumn = DynamicAttrStartColumn;
            int lastArrayColumn = firstArrayColumn + (m_cAttrs - 1);
            m_mdSheet.GetRange(m_mdSheetRow, firstArrayColumn, m_mdSheetRow, lastArrayColumn).Value2 = arrayOfAttrIds;
            m_mdSheet.GetRange(m_mdSheetRow + 1, firstArrayColumn, m_mdSheetRow + 1, lastArrayColumn).Formula = arrayOfOriginCellRefs;

            m_attrIds = null;
            m_rtSheetColumns = null;
            m_read = false;
        }

        /// <summary>
        /// Caches the data from the worksheet.
        /// </summary>
        private void ReadCache()
        {
            if (m_read)
            {
                return;
            }

            m_read = true;

            ResetMemberVariables();

            ExcelRange range = m_mdSheet.GetCell(m_mdSheetRow, ReservedColumn);
            m_key = range.Value2.ToString();

            range = m_mdSheet.GetCell(m_mdSheetRow + 1, ReservedColumn);
            m_cAttrs = int.Parse(range.Value2.ToString());
            if (m_cAttrs == 0)
            {
                return;
            }

            int firstArrayColumn = DynamicAttrStartColumn;
            int lastArrayColumn = firstArrayColumn + (m_cAttrs - 1);
            
            object[] arrayOfAttrIds =
                m_mdSheet.GetRange(m_mdSheetRow, firstArrayColumn, m_mdSheetRow, lastArrayColumn).Get1dValues();
            object[] arrayOfOriginCellRefs = TempExcelUtils.Get1dRangeFormulas(
                m_mdSheet.GetRange(m_mdSheetRow + 1, firstArrayColumn, m_mdSheetRow + 1, lastArrayColumn));

            int lastVisibleColumn = 0;
            for (int i = 0; i < m_cAttrs; i++)
            {
                m_attrIds.Add(arrayOfAttrIds[i].ToString());

                // Parse cell refs in address formula format corresponding to
                // the origin header for each attribute.
                string sheetName, rangeA1RefStr;
                ExcelRangeStringUtils.ParseRangeRefFormula(arrayOfOriginCellRefs[i].ToString(), out sheetName, out rangeA1RefStr);
                int rtSheetRow;
                int rtSheetColumn;
                if (!ExcelRangeStringUtils.TryParseA1CellString(rangeA1RefStr, out rtSheetRow, out rtSheetColumn))
                {
                    rtSheetColumn = 0;
                }

                m_rtSheetColumns.Add(rtSheetColumn);
                if (rtSheetColumn != 0)
                {
                    m_cVisibleSheetColumns++;

                    if (m_rtLeftmostSheetColumn == 0)
                    {
                        m_rtLeftmostSheetColumn = rtSheetColumn;
                    }
                    else if (rtSheetColumn < m_rtLeftmostSheetColumn)
                    {
                        m_rtLeftmostSheetColumn = rtSheetColumn;
                    }

                    if (m_rtRightmostSheetColumn == 0)
                    {
                        m_rtRightmostSheetColumn = rtSheetColumn;
                    }
                    else if (rtSheetColumn > m_rtRightmostSheetColumn)
                    {
                        m_rtRightmostSheetColumn = rtSheetColumn;
                    }

                    if (rtSheetColumn < lastVisibleColumn)
                    {
                        // Sheet columns for visible attributes not sorted.
                        m_rtSheetColumnsSorted = false;
                    }
                    lastVisibleColumn = rtSheetColumn;
                }
            }
        }

        /// <summary>
        /// Gets the design-time worksheet cell for a runtime dynamic attribute. 
        /// </summary>
        /// <param name="index">The zero-based attribute index.</param>
        /// <returns>The worksheet cell.</returns>
        private ExcelRange GetOriginCell(int index)
        {
            int originColumn = DynamicAttrStartColumn + index;
            return m_mdSheet.GetCell(m_mdSheetRow + 1, originColumn);
        }

        /// <summary>
        /// Resets the state of the member variables from a call to ReadCache.
        /// NOTE: This method assumes m_read has been set to true.
        /// </summary>
        private void ResetMemberVariables()
        {
            m_cAttrs = 0;

            if (m_attrIds == null)
            {
                m_attrIds = new List<string>();
            }
            else
            {
                m_attrIds.Clear();
            }

            m_cVisibleSheetColumns = 0;
            m_rtLeftmostSheetColumn = 0;
            m_rtRightmostSheetColumn = 0;
            if (m_rtSheetColumns == null)
            {
                m_rtSheetColumns = new List<int>();
            }
            else
            {
                m_rtSheetColumns.Clear();
            }

            m_rtSheetColumnsSorted = true;
        }

        #region private member variables

        private ExcelWorksheet m_mdSheet;
        private int m_mdSheetRow;
        private ExcelWorksheet m_rtSheet;
        private int m_rtSheetRow;

        private List<int> m_rtSheetColumns;

        // Min and max sheet columns containing visible attributes (or 0).
        private int m_rtLeftmostSheetColumn;
        private int m_rtRightmostSheetColumn;
        private int m_cVisibleSheetColumns;
        private bool m_rtSheetColumnsSorted;

        private bool m_newEntry;
        private bool m_read;
        private bool m_dirty;
        private string m_key;
        private int m_cAttrs = -1;
        private List<string> m_attrIds;

        private const char SeparatorChar = '.';
        private const int ReservedColumn = 1;
        private const int DynamicAttrStartColumn = 2;

        #endregion
    }
}
