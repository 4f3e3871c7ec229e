/*
 * Wraps the VSTO CustomTaskPaneCollection. Add creates a VSTO pane for a user control and returns
 * it inside a new OfficeTaskPane, which applies the default dock and width. Remove hands the
 * wrapper's underlying VSTO pane back to the collection.
 */
using System.Windows.Forms;
using Microsoft.Office.Tools;
using JetBrains.Annotations;

namespace oracle.adf.client.windows.excel.om.api
{
    public sealed class OfficeTaskPaneCollection
    {
        internal OfficeTaskPaneCollection(CustomTaskPaneCollection taskPaneCollection)
        {
            VstoCustomTaskPaneCollection = taskPaneCollection;
        }

        private CustomTaskPaneCollection VstoCustomTaskPaneCollection { get; set; }

        [NotNull]
        public OfficeTaskPane Add([NotNull]UserControl control, [CanBeNull]string title)
        {
            return new OfficeTaskPane(VstoCustomTaskPaneCollection.Add(control, title));
        }

        /// <summary>
        /// Removes the CustomTaskPane with the specified control from the collection.
        /// 
        /// We should not be invoking this outside of the DI add-in, so we really are concerned just with the
        /// task panes that are direct children of the COM add-in.
        /// </summary>
        /// <param name="taskPane">The task pane to remove.</param>
        /// <returns>true if the <paramref name="taskPane"/> is found, otherwise false.</returns>
        public bool Remove(OfficeTaskPane taskPane)
        {
            // The boolean comes straight from the VSTO Remove call; the wrapper itself is not
            // disposed here.
            return VstoCustomTaskPaneCollection.Remove(taskPane.VstoTaskPane);
        }
    }
}
