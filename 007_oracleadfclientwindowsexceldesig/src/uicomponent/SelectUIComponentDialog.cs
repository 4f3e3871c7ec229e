/*
 * Lets the designer choose one palette item to insert. The constructor fills the list box from the
 * given items, passing the include and exclude lists to Populate. OK is enabled only while an item
 * is selected, and a double-click accepts the choice. SelectedItem reads the list box selection.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.excel.designtime.res;


namespace oracle.adf.client.windows.excel.designtime.uicomponent
{
    /// <summary>
    /// The Insert->ADF Component dialog. Allows the user to select a component to insert.
    /// </summary>
    sealed partial class SelectUIComponentDialog : System.Windows.Forms.Form
    {
        #region Construction

        /// <summary>
        /// Create a new instance.
        /// </summary>
        internal SelectUIComponentDialog()
        {
            // Builds only the controls, leaving texts and list items unset.
            this.InitializeComponent();
        }

        /// <summary>
        /// Initialize a new instance.
        /// </summary>
        internal SelectUIComponentDialog(List<UIComponentPaletteItem> items, string prompt, string[] includes, string[] excludes)
        {
            this.InitializeComponent();
            MsgUtils.SetOkCancelButtonText(m_btnOK, m_btnCancel);

            MsgUtils.ConfigureCulture(this);
            this.Text = DTResources.DialogsChooseComponentTitle;
            this.m_lblPrompt.Text = prompt;
            // Items are shown with the shared designer image list.
            this.m_lbItems.Populate(items, DesignerImages.ImageList, includes, excludes);
            // Runs after populating, so OK reflects whether anything starts selected.
            this.UpdateButtons();
        }
        #endregion Construction

        /// <summary>
        /// The item selected from the dialog or null if dialog
        /// cancelled
        /// </summary>
        internal UIComponentPaletteItem SelectedItem => m_lbItems.SelectedItem as UIComponentPaletteItem;

        private void HandleDoubleClick(object sender, System.EventArgs e)
        {
            SafeEventHandler.Invoke(delegate
            {
                // Index -1 means no selection, so a double-click that selects nothing is ignored.
                if (m_lbItems.SelectedIndex == -1)
                    return;
                DialogResult = DialogResult.OK;
                Close();
            });
        }

        private void HandleSelectedIndexChanged(object sender, System.EventArgs e)
        {
            SafeEventHandler.Invoke(delegate { UpdateButtons(); });
        }

        private void UpdateButtons()
        {
            // OK stays disabled while nothing is selected.
            m_btnOK.Enabled = m_lbItems.SelectedIndex != -1;
        }
    }
}
