using oracle.adf.client.windows.excel.runtime.res;
using System.Collections.Generic;
using System.Windows.Forms;

namespace oracle.adf.client.windows.excel.runtime.uicomponent.table
{
    /// <summary>
    /// Errors list presenter for row errors
    /// </summary>
    internal sealed class RowErrorsListPresenter : ErrorsListPresenter
    {
        private RTTable m_table;

        /// <summary>
        /// default constructor
        /// </summary>
        /// <param name="table">runtime table</param>
        /// <param name="resourceManager">resource manager</param>
        internal RowErrorsListPresenter(RTTable table, RuntimeResourceManager resourceManager)
            : base(resourceManager)
        {
            m_table = table;

            Title = ResourceManager.GetOverride("MESSAGE_DETAILS_ROW_TITLE"); // #46849
            Prompt = ResourceManager.GetOverride("MESSAGE_DETAILS_ROW_PROMPT"); // #46849
        }

        /// <summary>
        /// Obtain current row errors from the table cache
        /// </summary>
        /// <returns>current row's errors from table cache</returns>
        protected override List<datamanager.SyncErrorMessage> GetErrors()
        {
            return m_table.RowErrorsCache.GetCurrentRowSyncErrors();
        }
    }
}
