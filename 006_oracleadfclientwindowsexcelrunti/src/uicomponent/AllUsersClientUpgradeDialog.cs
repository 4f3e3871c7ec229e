/*
 * Builds a fixed informational dialog for users of an all-users install: a prompt text, an
 * information icon, a Download button that returns OK and a cancel button that returns Ignore. The
 * constructor runs the designer layout, applies the culture, and then localizes. Only after that
 * does it copy the title and prompt into the accessibility properties, so they carry the localized
 * text. Log writes the same two texts.
 */
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.runtime.res;
using System.Drawing;
using System.Windows.Forms;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
    /// <summary>
    /// Shows a different dialog for users that don't have administrative permissions.  Unlike the standard {@link ClientUpgradeDialog},
    /// asks the user to contact their administrator.
    /// </summary>
    internal class AllUsersClientUpgradeDialog : AdfdiForm
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button m_btnCancel;
        private System.Windows.Forms.Button m_btnOK;
        private System.Windows.Forms.TableLayoutPanel m_tblPanel;
        private System.Windows.Forms.TextBox m_noMatchPrompt;
        private System.Windows.Forms.PictureBox m_pictureBox;

        /// <summary>
        /// Constructs a new dialog instance
        /// </summary>
        internal AllUsersClientUpgradeDialog()
        {
            InitializeComponent();
            MsgUtils.ConfigureCulture(this);
            Localize();

            AccessibleName = Text;
            AccessibleDescription = m_noMatchPrompt.Text;
        }

        /// <summary>
        /// Logs just the text that's makes up this dialog
        /// </summary>
        internal void Log()
        {
            Logger.CommonLogger.LogInfo(
                "All Users Client Upgrade dialog: title: {0}, prompt: {1}", Text, m_noMatchPrompt.Text);
        }

        private void Localize()
        {
            Text = ClientUpgradeResources.CheckForUpdatesLabel;

            m_pictureBox.Image = SystemIcons.Information.ToBitmap();

            // The placeholder in the resource message is filled with a fixed literal name.
            m_noMatchPrompt.Text = StringHelper.SafeFormat(ClientUpgradeResources.UpgradeAvailForAllUsersMsg, "Oracle ADF Desktop Integration");
            // Generic OK and cancel captions are set first; the next step then replaces only the
            // OK caption, so the cancel button keeps the generic text.
            MsgUtils.SetOkCancelButtonText(m_btnOK, m_btnCancel);

            m_btnOK.Text = ClientUpgradeResources.DownloadLabel;
        }

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            // The components container is disposed only on an explicit dispose, not from a
            // finalizer.
            if (disposing && (components != null)) components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_btnCancel = new System.Windows.Forms.Button();
            this.m_btnOK = new System.Windows.Forms.Button();
            this.m_tblPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_pictureBox = new System.Windows.Forms.PictureBox();
            this.m_noMatchPrompt = new System.Windows.Forms.TextBox();
            this.m_tblPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_pictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // m_btnCancel
            // 
            this.m_btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_btnCancel.AutoSize = true;
            this.m_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Ignore;
            this.m_btnCancel.Location = new System.Drawing.Point(432, 82);
            this.m_btnCancel.Margin = new System.Windows.Forms.Padding(5, 5, 0, 0);
            this.m_btnCancel.MinimumSize = new System.Drawing.Size(75, 0);
            this.m_btnCancel.Name = "m_btnCancel";
            this.m_btnCancel.Size = new System.Drawing.Size(75, 23);
            this.m_btnCancel.TabIndex = 4;
            this.m_btnCancel.Text = "cancel";
            this.m_btnCancel.UseVisualStyleBackColor = true;
            // 
            // m_btnOK
            // 
            this.m_btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_btnOK.AutoSize = true;
            this.m_btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_btnOK.Location = new System.Drawing.Point(352, 82);
            this.m_btnOK.Margin = new System.Windows.Forms.Padding(5, 5, 0, 0);
            this.m_btnOK.MinimumSize = new System.Drawing.Size(75, 0);
            this.m_btnOK.Name = "m_btnOK";
            this.m_btnOK.Size = new System.Drawing.Size(75, 23);
            this.m_btnOK.TabIndex = 3;
            this.m_btnOK.Text = "ok";
            this.m_btnOK.UseVisualStyleBackColor = true;
            // 
            // m_tblPanel
            // 
            this.m_tblPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_tblPanel.ColumnCount = 4;
            this.m_tblPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_tblPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_tblPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_tblPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_tblPanel.Controls.Add(this.m_pictureBox, 0, 0);
            this.m_tblPanel.Controls.Add(this.m_btnCancel, 3, 2);
            this.m_tblPanel.Controls.Add(this.m_btnOK, 2, 2);
            this.m_tblPanel.Controls.Add(this.m_noMatchPrompt, 1, 0);
            this.m_tblPanel.Location = new System.Drawing.Point(12, 12);
            this.m_tblPanel.Name = "m_tblPanel";
            this.m_tblPanel.RowCount = 3;
            this.m_tblPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tblPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_tblPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tblPanel.Size = new System.Drawing.Size(507, 105);
            this.m_tblPanel.TabIndex = 0;
            // 
            // m_pictureBox
            // 
            this.m_pictureBox.Location = new System.Drawing.Point(0, 0);
            this.m_pictureBox.Margin = new System.Windows.Forms.Padding(0, 0, 5, 0);
            this.m_pictureBox.Name = "m_pictureBox";
            this.m_pictureBox.Size = new System.Drawing.Size(32, 32);
            this.m_pictureBox.TabIndex = 0;
            this.m_pictureBox.TabStop = false;
            // 
            // m_noMatchPrompt
            // 
            this.m_noMatchPrompt.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_noMatchPrompt.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_tblPanel.SetColumnSpan(this.m_noMatchPrompt, 3);
            this.m_noMatchPrompt.Location = new System.Drawing.Point(40, 3);
            this.m_noMatchPrompt.Multiline = true;
            this.m_noMatchPrompt.Name = "m_noMatchPrompt";
            this.m_noMatchPrompt.ReadOnly = true;
            this.m_noMatchPrompt.Size = new System.Drawing.Size(464, 43);
            this.m_noMatchPrompt.TabIndex = 0;
            this.m_noMatchPrompt.TabStop = false;
            this.m_noMatchPrompt.Text = "A new version of the Oracle Desktop Integration add-in is available. yada yada";
            // 
            // AllUsersClientUpgradeDialog
            // 
            this.AcceptButton = this.m_btnOK;
            this.AccessibleRole = System.Windows.Forms.AccessibleRole.Dialog;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_btnCancel;
            this.ClientSize = new System.Drawing.Size(531, 129);
            this.Controls.Add(this.m_tblPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AllUsersClientUpgradeDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.m_tblPanel.ResumeLayout(false);
            this.m_tblPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_pictureBox)).EndInit();
            this.ResumeLayout(false);

        }

    }
}
