/*
 * Adds and removes panes on a VSTO CustomTaskPaneCollection and hands out OfficeTaskPane wrappers
 * for them.
 */
using Microsoft.Office.Tools;

namespace oracle.adf.client.windows.excel.om.api
{
    public sealed class OfficeTaskPaneCollection
    {
        public OfficeTaskPaneCollection(CustomTaskPaneCollection taskPaneCollection)
        {
            VstoCustomTaskPaneCollection = taskPaneCollection;
        }

        private Microsoft.Office.Tools.CustomTaskPaneCollection VstoCustomTaskPaneCollection
        {
            get;
            set;
        }

        /// <summary>
        /// Each call creates a new pane and a new wrapper that is not kept here, so the caller must
        /// hold the wrapper in order to Remove or Dispose it later.
        /// </summary>
        public OfficeTaskPane Add(System.Windows.Forms.UserControl control, string title)
        {
            Microsoft.Office.Tools.CustomTaskPane vstoTaskPane = VstoCustomTaskPaneCollection.Add(control, title);
            return new OfficeTaskPane(vstoTaskPane);
        }

        public bool Remove(OfficeTaskPane taskPane)
        {
            // Removal goes through the wrapper's VSTO pane and returns the VSTO collection's
            // result; the wrapper itself is not disposed here.
            return VstoCustomTaskPaneCollection.Remove(taskPane.VstoTaskPane);
        }
    }
}
