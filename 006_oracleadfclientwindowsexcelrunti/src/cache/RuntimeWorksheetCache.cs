using oracle.adf.client.windows.common;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.expression;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.excel.runtime.uicomponent;
using oracle.adf.client.windows.excel.runtime.uicomponent.table;
using oracle.adf.client.windows.excel.runtime.worksheet;
using System;
using System.Collections.Generic;
using System.Text;

namespace oracle.adf.client.windows.excel.runtime.cache
{
    /// <summary>
    /// Internal cache management class. Cache management in unit/integration
    /// tests and the run time controller itself.
    /// </summary>
    internal sealed class RuntimeWorksheetCache
    {
        private ExcelRange m_mdRow;
        // Single instance variables for each cached value we can store
        private NameValuePair m_changeIndicator;
        private NameValuePairsXml m_cachedAttrs;

        /// <summary>
        /// Cache cells are relative to the start column
        /// </summary>
        private const int SheetNameColumn = 2;
        internal RuntimeWorksheetCache(ExcelRange mdRow)
        {
            m_mdRow = mdRow;
        }

        /// <summary>
        /// Create the initial cache entry if not already saved
        /// </summary>
        public void InitCacheEntry(ExcelWorksheet worksheet)
        {
            
            ExcelRange cNameCell = m_mdRow[0, SheetNameColumn - 1];
            if (cNameCell != null)
            {
                cNameCell.CellFormula = worksheet.CreateRangeRefFormula();
            }
        }

        #region CacheReadWrite

        public string SheetName
        {
            get
            {
                return TempExcelUtils.GetSheetNameFromRangeRefFormula(m_mdRow[0, SheetNameColumn - 1]);
            }
        }

        private const int IsFirstLoadColumn = 3;
        public bool IsFirstLoad
        {
            get
            {
                object strVal = m_mdRow[0, IsFirstLoadColumn - 1].Value2;
                if (strVal == null)
                {
                    return true;
                }
                string isFirstLoad = strVal.ToString();
                // If this cache value is missing, this is the first load
                if (string.IsNullOrEmpty(isFirstLoad))
                {
                    return true;
                }
                return Boolean.Parse(isFirstLoad);
            }
            set
            {
                ExcelRange cell = m_mdRow[0, IsFirstLoadColumn - 1];
                if (cell != null)
                {
                    cell.Value2 = value.ToString();
                }
            }
        }
        /// <summary>
        /// Returns true if we have cached attribute data
        /// </summary>
        public bool HasCachedAttributeData
        {
            get
            {
                return (m_cachedAttrs != null);
            }
        }
        private const int WorksheetErrorsColumn = 4;
        internal System.Collections.Generic.List<SyncErrorMessage> WorksheetErrorDetails
        {
            get
            {
                object xml = m_mdRow[0, WorksheetErrorsColumn - 1].Value2;
                if (!(xml is string) || xml == null)
                    return null;

                return SyncErrorMessage.GetErrorListFromXml((string)xml);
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
        private const int CacheDataStartColumn = 5;

        public void ReadCacheData(RuntimeWorksheet sheet)
        {
            ExcelRange cell = m_mdRow[0, CacheDataStartColumn - 1]; // Column 5

            // Column 5 is reserved for cached data
            m_cachedAttrs = DeserializeXmlObject(cell, typeof(NameValuePairsXml)) as NameValuePairsXml;

            /// Column 6 is reserved for rt cache in data contexts
            cell = cell.GetOffset(0, 1);
            object strVal = cell.Value2;
            if (strVal != null)
            {
                string cacheDataComponentStr = strVal.ToString();
                if (!string.IsNullOrEmpty(cacheDataComponentStr))
                {
                    sheet.CacheDataContexts.ReadCacheData(cacheDataComponentStr);
                }
            }

            ///Column 7 is reserverd for change indicator data
            cell = cell.GetOffset(0, 1);
            m_changeIndicator = DeserializeXmlObject(cell, typeof(NameValuePair)) as NameValuePair;

            /// Cache data for the modeled components start with Column 8
            cell = cell.GetOffset(0, 1);
            while ((strVal = cell.Value2) != null)
            {
                string cid = strVal.ToString();
                if (string.IsNullOrEmpty(cid))
                {
                    break; 
                }
                RTComponent comp = sheet.ComponentManager.FindRTComponent(cid);
                if (comp != null && comp is IComponentCache)
                {
                    ReadComponentCacheData(comp as IComponentCache, cell.GetOffset(0, 1));
                }
                // Move on to the next one. Cache data columns are arranged as pairs
                cell = cell.GetOffset(0, 2);
            }
        }

        private const int CachedAttrsColumn = 5;
        private const int CacheDataContextsColumn = 6;
        private const int ChangeIndicatorColumn = 7;
        private const int CompCacheDataStartColumn = 8;
      
        public void WriteCacheData(RuntimeWorksheet sheet)
        {
            // Write our cache data 
            ExcelRange cell = m_mdRow[0, CachedAttrsColumn - 1];
            SerializeXmlObject(cell, m_cachedAttrs);

            cell = cell.GetOffset(0, 1);            
            
            if (sheet.CacheDataContexts != null)
            {
                StringBuilder cacheDataComponents = new StringBuilder();
                sheet.CacheDataContexts.WriteCacheData(cacheDataComponents);
                cell.Value2 = cacheDataComponents.ToString();
            }
            else
            {
                cell.Value2 = null;
            }

            cell = cell.GetOffset(0, 1);
            SerializeXmlObject(cell, m_changeIndicator);

            ///Cache data for the modeled components start with Column 8
            cell = cell.GetOffset(0, 1);
            ComponentManager compMgr = sheet.ComponentManager;

            foreach (RTCellComponent rtComponent in compMgr.CellComponents.Items)
            {
                if (rtComponent is IComponentCache)
                {
                    WriteComponentCacheData(rtComponent as IComponentCache, cell);

                    // Move on to the next one. Cache data columns are arranged as pairs
                    cell = cell.GetOffset(0, 2);
                }
            }
            
            //terminator is an empty cell
            cell.Value2 = null;
        }


        /// <summary>
        /// Transfers cached data value to their models, if there is any
        /// </summary>
        public bool TransferCachedAttributeDataToModel(RuntimeWorksheet sheet)
        {
            if (m_cachedAttrs == null)
            {
                return false;
            }
            string[] ids = m_cachedAttrs.Ids;
            string[] values = m_cachedAttrs.Values;
            bool dirtied = false;
            for (int i = 0; i < ids.Length; i++)
            {
                string id = ids[i];
                CtrlAttrsBinding attr = sheet.BindingContainer.FindControlBinding(id) as CtrlAttrsBinding;
                if (attr == null)
                {
                    throw new RTErrors.ComponentsAttributeNotFoundException(new object[] { id });
                }
                dirtied |= attr.SetValue(values[i], true); // default to reset
            }
            return dirtied;
        }
        
        

        /// <summary>
        /// Update this component's cache entry with the latest cached data from the model.
        /// </summary>
        public void SetCachedAttributeData(Dictionary<string, CtrlAttrsBinding> cachedAttrs)
        {
            m_cachedAttrs = null;

            // Update cache data from the latest models
            if (cachedAttrs == null || cachedAttrs.Count == 0)
            {
                return;
            }

            List<string> ids = new List<string>();
            List<string> values = new List<string>();            
            foreach (CtrlAttrsBinding attr in cachedAttrs.Values)
            {
                if (attr != null && !string.IsNullOrEmpty(attr.Id))
                {
                    ids.Add(attr.Id);
                    string val = attr.Value;
                    if (val == null)
                    {
                        val = string.Empty;
                    }
                    values.Add(val);
                }
            }

            int length = ids.Count;
            this.m_cachedAttrs = new NameValuePairsXml();
            this.m_cachedAttrs.Ids = new string[length];
            this.m_cachedAttrs.Values = new string[length];
            ids.CopyTo(this.m_cachedAttrs.Ids);
            values.CopyTo(this.m_cachedAttrs.Values);
        }
                
        /// <summary>
        /// Get the value from the change indicator NVP if the given attrId
        /// is the name string.
        /// </summary>
        public string GetChangeIndicatorValue(string attrId)
        {
            if (m_changeIndicator == null)            
                return null;

            // ID is required to be a name
            if (string.IsNullOrEmpty(attrId))
                return null;

            if (!attrId.Equals(m_changeIndicator.Name.Value))
                return null;
            
            return m_changeIndicator.Value.Value;
        }

        /// <summary>
        /// Move the current value of the change indicator binding to the NVP.
        /// This is performed on serialization.
        /// </summary>
        public void SetChangeIndicatorValue(CtrlAttrsBinding attr)
        {
            m_changeIndicator = null;

            if (attr == null)
                return;

            m_changeIndicator = new NameValuePair();
            m_changeIndicator.Name = new StringExpression();
            m_changeIndicator.Value = new StringExpression();

            m_changeIndicator.Name.Value = attr.Id;
            string value = attr.Value;
            if (value == null)
            {
                value = string.Empty;
            }
            m_changeIndicator.Value.Value = value;
        }

        private static object DeserializeXmlObject(ExcelRange cell, Type type)
        {
            if (cell == null)
            {
                return null;
            }
            object strVal = cell.Value2;
            if (strVal == null)
            {
                // Return null if the macro parameters are not initialized in Excel yet
                return null;
            }
            string xml = strVal.ToString();
            if (string.IsNullOrEmpty(xml))
            {
                return null;
            }
            return XmlHelper.DeserializeXmlFragment(xml, type);
        }

        private static void SerializeXmlObject(ExcelRange cell, object obj)
        {
            if (cell == null)
            {
                return;
            }
            cell.Value2 = obj == null ? null : XmlHelper.SerializeXmlFragment(obj);
        }

        private static void WriteComponentCacheData(IComponentCache cache, ExcelRange cell)
        {
            cell.Value2 = cache.Id;
            cell = cell.GetOffset(0, 1);
            StringBuilder cacheDataComponent = new StringBuilder();
            cache.WriteCacheData(cacheDataComponent);
            cell.Value2 = cacheDataComponent.ToString();
        }

        private static void ReadComponentCacheData(IComponentCache cache, ExcelRange cell)
        {
            if (cell == null)
            {
                return;
            }
            object strVal = cell.Value2;
            if (strVal == null)
            {
                return;
            }
            string cacheDataComponent = strVal.ToString();
            if (string.IsNullOrEmpty(cacheDataComponent))
            {
                return;
            }
            cache.ReadCacheData(cacheDataComponent);
        }
        #endregion
    }
}
