/*
 * Keeps one worksheet's runtime state in a single row of a metadata sheet. Column 2 holds a
 * formula referencing the sheet, 3 the first-load flag, 4 serialized errors, 5 the cached
 * attribute XML, 6 the cache data contexts, 7 the change-indicator XML, and from column 8 onward
 * pairs of component id and component cache text. ReadCacheData and WriteCacheData walk these
 * columns by the same offsets, so their order must stay in step. Between a read and a write, the
 * cached attributes and change indicator live in fields and are replaced through the Set methods.
 * TransferCachedAttributeDataToModel pushes the cached attribute values into the sheet's binding
 * container.
 */
using System;
using System.Collections.Generic;
using System.Text;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.uicomponent;
using oracle.adf.client.windows.excel.common.util;

namespace oracle.adf.client.windows.excel.runtime.cache
{
    /// <summary>
    /// Maintains DIWorksheet data cache in the MetadataRow of the Excel workbook (i.e. runtime only).
    /// </summary>
    internal sealed class DIWorksheetCache
    {
        private const int SheetNameColumn = 2;
        private const int IsFirstLoadColumn = 3;
        private const int WorksheetErrorsColumn = 4;

        /// <summary>
        /// This constant and CachedAttrsColumn are both 5; the read and write methods start here
        /// and step one column at a time with GetOffset rather than using the constants 6, 7 and 8.
        /// </summary>
        private const int CacheDataStartColumn = 5;

        // Column numbers for incremental cache for DIWorksheet
        private const int CachedAttrsColumn = 5;
        private const int CacheDataContextsColumn = 6;

        private const int ChangeIndicatorColumn = 7;

        private const int CompCacheDataStartColumn = 8;

        /// <summary>
        /// The row owned by this entry; every column is addressed on row index 0 with the column
        /// constant minus 1.
        /// </summary>
        private ExcelRange m_mdRow;

        /// <summary>
        /// In-memory copies loaded by ReadCacheData and written back by WriteCacheData; null means
        /// nothing is cached and serializes to an empty cell.
        /// </summary>
        private NameValuePair m_changeIndicator;
        private NameValuePairsXml m_cachedAttrs;

        /// <summary>
        /// Constructor
        /// </summary>
        public DIWorksheetCache(ExcelRange mdRow)
        {
            m_mdRow = mdRow;
        }

        public void InitCacheEntry(ExcelWorksheet worksheet)
        {
            // Set sheet name in the metadata worksheet.
            ExcelRange cell = m_mdRow[0, SheetNameColumn - 1];
            if (cell != null)
            {
                // Stores a range-reference formula rather than plain text; SheetName recovers the
                // name from that formula through GetSheetNameFromRangeRefFormula.
                cell.CellFormula = worksheet.CreateRangeRefFormula();
            }
        }

        /// <summary>
        /// Gets sheet name of the DIWorksheet stored in this cache entry.
        /// </summary>        
        public string SheetName
        {
            get
            {
                ExcelRange cell = m_mdRow[0, SheetNameColumn - 1];
                return TempExcelUtils.GetSheetNameFromRangeRefFormula(cell);
            }
        }

        /// <summary>
        /// Is the first load of the metadata for the associated worksheet
        /// </summary>
        public bool IsFirstLoad
        {
            set
            {
                ExcelRange cell = m_mdRow[0, IsFirstLoadColumn - 1];
                if (cell != null)
                {
                    // Stored as the text of bool.ToString, "True" or "False", which Boolean.Parse
                    // reads back.
                    cell.Value2 = value.ToString();
                }
            }

            get
            {
                ExcelRange cell = m_mdRow[0, IsFirstLoadColumn - 1];

                object cellVal = cell.Value2;
                // An empty cell means the flag was never written, so a fresh entry counts as a
                // first load; any text other than a boolean makes Boolean.Parse throw
                // FormatException.
                if (cellVal == null)
                    return true;

                string str = cellVal.ToString();
                if (string.IsNullOrEmpty(str))
                    return true;

                return Boolean.Parse(str);
            }
        }


        public bool HasCachedAttributeData
        {
            get
            {
                return m_cachedAttrs != null;
            }
        }


        internal List<SyncErrorMessage> WorksheetErrorDetails
        {
            get
            {
                ExcelRange cell = m_mdRow[0, WorksheetErrorsColumn - 1];
                object cellVal = cell.Value2;
                // Only string cell content is parsed; anything else yields null rather than an
                // empty list.
                if (!(cellVal is string) || cellVal == null)
                {
                    return null;
                }
                return SyncErrorMessage.GetErrorListFromXml((String)cellVal);
            }

            set
            {
                ExcelRange cell = m_mdRow[0, WorksheetErrorsColumn - 1];
                if (cell != null)
                {
                    cell.Value2 = TableErrorDetailsCache.SerializeErrors(value);
                }
            }
        }

        /// <summary>
        /// Reads data cache stored in this cache entry.
        /// </summary>
        public void ReadCacheData(DIWorksheet sheet)
        {
            ExcelRange cell = m_mdRow[0, CacheDataStartColumn - 1];
            // Column 5 holds the cached attribute XML; an empty cell gives a null m_cachedAttrs.
            m_cachedAttrs = DeserializeXmlObject(cell, typeof(NameValuePairsXml)) as
                                NameValuePairsXml;
            cell = cell.GetOffset(0, 1);
            object cellVal = cell.Value2;
            if (cellVal != null)
            {
                // Column 6 holds the cache data contexts text; an empty cell leaves
                // sheet.CacheDataContexts untouched.
                string cacheDataCtxStr = cellVal.ToString();
                if (!string.IsNullOrEmpty(cacheDataCtxStr))
                {
                    sheet.CacheDataContexts.ReadCacheData(cacheDataCtxStr);
                }
            }

            cell = cell.GetOffset(0, 1);
            // Column 7 holds the change-indicator XML.
            m_changeIndicator = DeserializeXmlObject(cell, typeof(NameValuePair)) as
                                NameValuePair;

            // Read component cache
            cell = cell.GetOffset(0, 1);
            // From column 8 the cells hold id/data pairs, with ids at 8, 10, 12 and their data at
            // 9, 11, 13. The loop stops at the first null or empty id. Ids with no matching
            // IComponentCache component are skipped, but the cursor still advances two columns.
            while ((cellVal = cell.Value2) != null)
            {
                String compId = cellVal.ToString();
                if (string.IsNullOrEmpty(compId))
                {
                    break;
                }
                RTComponent comp = sheet.FindRTComponent(compId);
                if (comp != null && comp is IComponentCache)
                {
                    ReadComponentCacheData(comp as IComponentCache, 
                                                cell.GetOffset(0, 1));
                }
                cell = cell.GetOffset(0, 2);
            }
        }

        /// <summary>
        /// Writes data to cache from the DIWorksheet
        /// </summary>
        public void WriteCacheData(DIWorksheet sheet)
        {
            // WARNING: the cache data must be written in the SAME order as read
            // in ReadCacheData.
            ExcelRange cell = m_mdRow[0, CacheDataStartColumn - 1];
            SerializeXmlObject(cell, m_cachedAttrs);

            // Cache data contexts
            cell = cell.GetOffset(0, 1);
            // A null CacheDataContexts writes an empty cell, which ReadCacheData then skips.
            if (sheet.CacheDataContexts != null)
            {
                StringBuilder cacheDataContextBuf = new StringBuilder();
                sheet.CacheDataContexts.WriteCacheData(cacheDataContextBuf);
                cell.Value2 = cacheDataContextBuf.ToString();
            }
            else
            {
                cell.Value2 = null;
            }
            
            cell = cell.GetOffset(0, 1);
            SerializeXmlObject(cell, m_changeIndicator);

            // Cache Component
            cell = cell.GetOffset(0, 1);
            RTComponentCollection comps = sheet.SheetComponents;
            // Only IComponentCache components take a column pair, in the order of
            // sheet.SheetComponents.Items.
            foreach (RTWorksheetComponent comp in comps.Items)
            {
                if (comp is IComponentCache)
                {
                    WriteComponentCacheData(comp as IComponentCache, cell);
                    cell = cell.GetOffset(0, 2);
                }
            }
            // Blanks the cell after the last pair so the read loop stops here even when older
            // pairs remain further to the right.
            cell.Value2 = null;
        }

        #region Internal Methods

        public bool TransferCachedAttributeDataToModel(DIWorksheet sheet)
        {
            // Returns false when nothing is cached; otherwise returns true if any attribute's
            // SetValue reported a change.
            if (m_cachedAttrs == null)
                return false;

            string[] attIds = m_cachedAttrs.Ids;
            string[] attValues = m_cachedAttrs.Values;
            
            bool attributesChanged = false;
            for (int i = 0; i < attIds.Length; i++)
            {
                string id = attIds[i];
                // get the attribute from the binding container and set it to the cached value
                CtrlAttrsBinding attribute =
                    sheet.BindingContainer.FindControlBinding(id) as CtrlAttrsBinding;
                // Every cached id must still resolve to a CtrlAttrsBinding in the sheet's binding
                // container; a missing one throws, and attributes earlier in the list have already
                // been set by then.
                if (attribute == null)
                {
                    throw new oracle.adf.client.windows.excel.runtime.
                        res.RTErrors.ComponentsAttributeNotFoundException(
                        new object[] { id });
                }

                // The |= keeps the result true once any attribute reports a change; SetValue
                // receives true as its second argument.
                attributesChanged |= attribute.SetValue(attValues[i], true);
            }

            return attributesChanged;
        }

        public void SetCachedAttributeData(
             Dictionary<String, CtrlAttrsBinding> cachedAttrs)
        {
            // Cleared first so that a null or empty dictionary leaves no cached attributes behind.
            m_cachedAttrs = null;
            if (cachedAttrs == null || cachedAttrs.Count == 0)
            {
                return;
            }

            // copy the ids and cached values into the XObject
            List<String> ids = new List<String>();
            List<String> values = new List<String>();

            // Only the dictionary values are used. Entries with a null binding or an empty Id are
            // skipped, and null values become empty strings, so Ids[i] and Values[i] stay aligned.
            foreach (CtrlAttrsBinding attr in cachedAttrs.Values)
            {
                if (attr != null && !string.IsNullOrEmpty(attr.Id))
                {
                    ids.Add(attr.Id);
                    String str = attr.Value;
                    if (str == null)
                        str = string.Empty;
                    values.Add(str);
                }
            }

            int numAtts = ids.Count;
            m_cachedAttrs = new NameValuePairsXml();
            m_cachedAttrs.Ids = new String[numAtts];
            m_cachedAttrs.Values = new String[numAtts];
            ids.CopyTo(m_cachedAttrs.Ids);
            values.CopyTo(m_cachedAttrs.Values);
        }

        public String GetChangeIndicatorValue(String attrId)
        {
            if (m_changeIndicator == null)
                return null;

            if (attrId == null || string.IsNullOrEmpty(attrId))
                return null;

            // Only one attribute is tracked; its value is returned only when attrId matches the
            // stored name exactly.
            if (!attrId.Equals(m_changeIndicator.Name.Value))
                return null;
            else
                return m_changeIndicator.Value.Value;
        }

        public void SetChangeIndicatorValue(CtrlAttrsBinding attr)
        {
            // Replaces any previous indicator, and a null attr clears it; a null attribute value
            // is stored as an empty string.
            m_changeIndicator = null;
            if (attr == null)
                return;
            m_changeIndicator = new NameValuePair();
            m_changeIndicator.Name = new StringExpression();
            m_changeIndicator.Value = new StringExpression();

            m_changeIndicator.Name.Value = attr.Id;
            String valStr = attr.Value;
            if (valStr == null)
            {
                valStr = string.Empty;
            }

            m_changeIndicator.Value.Value = valStr;
        }
        #endregion

        /// <summary>
        /// Utility to deserialize an xml as runtime object.
        /// </summary>
        private static object DeserializeXmlObject(ExcelRange cell, Type type)
        {
            if (cell == null)
                return null;


            object cellVal = cell.Value2;
            if (cellVal == null)
                return null;

            string xmlData = cellVal.ToString();
            if (string.IsNullOrEmpty(xmlData))
                return null;

            object obj = XmlHelper.DeserializeXmlFragment(xmlData, type as Type);
            if (obj == null)
                return null;

            return obj;
        }

        /// <summary>
        /// Utility to serialize specified runtime object to an xml.
        /// </summary>
        private static void SerializeXmlObject(ExcelRange cell, object obj)
        {
            if (cell == null)
                return;

            // A null object writes an empty cell, which DeserializeXmlObject reads back as null.
            cell.Value2 = obj == null ? null : XmlHelper.SerializeXmlFragment(obj);
        }

        /// <summary>
        /// Writes specified component's data to cache.
        /// </summary>
        private static void WriteComponentCacheData(IComponentCache cache,
                                                    ExcelRange cell)
        {
            // Writes the id in this cell and the data in the next one, matching the pair layout
            // that ReadCacheData walks.
            cell.Value2 = cache.Id;
            cell = cell.GetOffset(0, 1);

            StringBuilder cacheDataBuf = new StringBuilder();
            cache.WriteCacheData(cacheDataBuf);
            cell.Value2 = cacheDataBuf.ToString();
        }

        /// <summary>
        /// Reads specified component's data from cache.
        /// </summary>
        private static void ReadComponentCacheData(IComponentCache cache,
                                                   ExcelRange cell)
        {
            // A missing cell or empty data leaves the component's cache unchanged.
            if (cell == null)
                return;

            object cellVal = cell.Value2;
            if (cellVal == null)
                return;

            string cacheDataStr = cellVal.ToString();
            if (string.IsNullOrEmpty(cacheDataStr))
                return;

            cache.ReadCacheData(cacheDataStr);
        }
    }
}
