/*
 * Abstract base that gives table helpers shared context: the constructor resolves, once, the typed
 * table, its column collection, runtime worksheet, binding container, worksheet and resource
 * manager from the given base table. Subclasses read these through protected getters, and the
 * attribute data cache is fetched lazily on first use.
 */
using System.Diagnostics.CodeAnalysis;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.excel.om.api;
using oracle.adf.client.windows.excel.runtime.cache;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.excel.runtime.worksheet;

namespace oracle.adf.client.windows.excel.runtime.uicomponent.table
{
    /// <summary>
    /// Abstract base class for the table helpers.  They share the following members.
    /// </summary>
    internal abstract class TableHelper
    {
        [ExcludeFromCodeCoverage]
        private TableHelper() {}

        /// <summary>
        /// Needs a non-null base table whose runtime worksheet and controller are set, since each
        /// is dereferenced without a check.
        /// </summary>
        protected TableHelper(RTBaseTable baseTable)
            : base()
        {
            this.BaseTable = baseTable;
            // Null when the base table is not an RTTable, so derived helpers test Table before
            // table-only work.
            this.Table = this.BaseTable as RTTable;
            this.ColumnCollection = this.BaseTable.ColumnCollection;
            this.RuntimeWorksheet = this.BaseTable.RuntimeWorksheet;
            this.BindingContainer = this.RuntimeWorksheet.BindingContainer;
            this.Worksheet = this.RuntimeWorksheet.Worksheet;
            this.ResourceManager = this.RuntimeWorksheet.Controller.ResourceManager;
        }

        protected RTBaseTable BaseTable { get; private set; }

        protected RTTable Table { get; private set; }

        protected RuntimeWorksheet RuntimeWorksheet { get; private set; }

        protected BindingContainer BindingContainer { get; private set; }

        protected ExcelWorksheet Worksheet { get; private set; }

        protected RuntimeResourceManager ResourceManager { get; private set; }

        protected RTColumnCollection ColumnCollection { get; private set; }

        private TableAttributeDataCache m_attrDataCache;

        protected TableAttributeDataCache AttributeDataCache
        {
            get
            {
                // A null result is not remembered, so the lookup repeats on every access until the
                // table supplies a cache.
                if (m_attrDataCache == null)
                {
                    m_attrDataCache = this.Table != null ? this.Table.AttributeDataCache : null;
                }
                return m_attrDataCache;
            }
        }
    }
}
