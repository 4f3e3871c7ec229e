using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.excel.runtime.worksheet;
using System.Collections.Generic;
using System.Windows.Forms;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
    /// <summary>
    /// Errors list presenter for workheet errors
    /// </summary>
    internal sealed class WorksheetErrorsListPresenter : ErrorsListPresenter
    {
        private RuntimeWorksheet m_runtimeWorksheet;

        /// <summary>
        /// default constructor
        /// </summary>
        /// <param name="runtimeWorksheet">runtime worksheet</param>
        /// <param name="resourceManager">resource manager</param>
        internal WorksheetErrorsListPresenter(RuntimeWorksheet runtimeWorksheet, RuntimeResourceManager resourceManager)
            : base(resourceManager)
        {
            m_runtimeWorksheet = runtimeWorksheet;

            Title = ResourceManager.GetOverride("MESSAGE_DETAILS_WORKSHEET_TITLE"); // #46849
            Prompt = ResourceManager.GetOverride("MESSAGE_DETAILS_WORKSHEET_PROMPT"); // #46849
            Summary = m_runtimeWorksheet.ErrorsComponents.Label;
        }

        /// <summary>
        /// Obtain errors from the worksheet cache
        /// </summary>
        /// <returns>errors from worksheet cache</returns>
        protected override List<datamanager.SyncErrorMessage> GetErrors()
        {
            return m_runtimeWorksheet.WorksheetCache.WorksheetErrorDetails;
        }
    }
}
