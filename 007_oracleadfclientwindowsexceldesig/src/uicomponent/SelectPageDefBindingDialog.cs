/*
 * Modal picker of one binding of a page definition, limited to the binding types the caller
 * names (see PageDef.PageDefBindingFilter*). OK is enabled only while a binding is selected, and
 * a double-click on a binding acts like OK. SelectedBinding is the chosen binding, or null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.excel.designtime.pagedef;
using oracle.adf.client.windows.excel.designtime.res;

namespace oracle.adf.client.windows.excel.designtime.uicomponent
{
    internal sealed class SelectPageDefBindingDialog : Form
    {
        private Label m_lblPrompt;
        private BindingListBox m_lbBindings;
        private Button m_btnOK;
        private Button m_btnCancel;

        internal SelectPageDefBindingDialog(PageDef pageDef, Hashtable imagesMap, List<string> includes)
        {
            InitializeComponent();
            MsgUtils.SetOkCancelButtonText(m_btnOK, m_btnCancel);
            Text = DTResources.DialogsSelectBindingTitle;
            m_lblPrompt.Text = DTResources.DialogsSelectBindingPrompt;

            // Populate must run before an index is chosen. Selecting the first binding lets OK
            // work at once when the filter leaves any binding.
            m_lbBindings.Populate(pageDef, imagesMap, includes);
            if (m_lbBindings.Items.Count > 0)
            {
                m_lbBindings.SelectedIndex = 0;
            }
            // Called directly because an empty list selects nothing and so raises no
            // SelectedIndexChanged, which would leave OK enabled from its designer default.
            UpdateButtons();
            MsgUtils.ConfigureCulture(this);
        }

        internal PageDefBinding SelectedBinding
        {
            // The list items are the PageDefBinding objects that Populate added, so this is null
            // only while nothing is selected.
            get { return m_lbBindings.SelectedItem as PageDefBinding; }
        }

        private void UpdateButtons()
        {
            m_btnOK.Enabled = SelectedBinding != null;
        }

        private void HandleSelectedIndexChanged(object sender, EventArgs e)
        {
            SafeEventHandler.Invoke(UpdateButtons);
        }

        private void HandleDoubleClick(object sender, EventArgs e)
        {
            SafeEventHandler.Invoke(delegate
            {
                // Checked so that a double-click on a list with no selection cannot close with OK
                // and a null SelectedBinding.
                if (SelectedBinding != null)
                {
                    // Set here because this path never clicks m_btnOK, whose own DialogResult
                    // would otherwise supply OK.
                    DialogResult = DialogResult.OK;
                    Close();
                }
            });
        }

        /// <summary>
        /// The anchors let the list grow with the form while the buttons stay at the bottom right.
        /// </summary>
        private void InitializeComponent()
        {
            m_lblPrompt = new Label();
            m_lbBindings = new BindingListBox();
            m_btnOK = new Button();
            m_btnCancel = new Button();
            SuspendLayout();

            m_lblPrompt.AutoSize = true;
            m_lblPrompt.Location = new System.Drawing.Point(13, 13);
            m_lblPrompt.Name = "m_lblPrompt";

            m_lbBindings.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            m_lbBindings.IntegralHeight = false;
            m_lbBindings.Location = new System.Drawing.Point(16, 34);
            m_lbBindings.Name = "m_lbBindings";
            m_lbBindings.Size = new System.Drawing.Size(355, 194);
            m_lbBindings.TabIndex = 10;
            m_lbBindings.SelectedIndexChanged += HandleSelectedIndexChanged;
            m_lbBindings.DoubleClick += HandleDoubleClick;

            m_btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            m_btnOK.DialogResult = DialogResult.OK;
            m_btnOK.Location = new System.Drawing.Point(215, 246);
            m_btnOK.Name = "m_btnOK";
            m_btnOK.Size = new System.Drawing.Size(75, 23);
            m_btnOK.TabIndex = 20;

            m_btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            m_btnCancel.DialogResult = DialogResult.Cancel;
            m_btnCancel.Location = new System.Drawing.Point(296, 246);
            m_btnCancel.Name = "m_btnCancel";
            m_btnCancel.Size = new System.Drawing.Size(75, 23);
            m_btnCancel.TabIndex = 30;

            AccessibleRole = AccessibleRole.Dialog;
            AcceptButton = m_btnOK;
            CancelButton = m_btnCancel;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(385, 281);
            Controls.Add(m_lblPrompt);
            Controls.Add(m_lbBindings);
            Controls.Add(m_btnOK);
            Controls.Add(m_btnCancel);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "SelectPageDefBindingDialog";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
