/*
 * Builds the upgrade prompt in one of three variants chosen by Options, and lets the caller
 * interpret the result afterwards. The constructor stores the variant and lays out the designer
 * controls. It then localizes the texts and icon, and finally shows or hides the remind-me-later
 * list and reassigns the buttons, all depending on that variant. After ShowDialog the caller
 * passes the returned DialogResult to IsSuppressPromptSelected. When that is true, the caller asks
 * TryGetSuppressPromptExpirationDate how long to hold off. The two private flags set by
 * ConfigureControls decide which result means suppression.
 */
using System;
using System.Windows.Forms;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.excel.common;
using oracle.adf.client.windows.excel.runtime.res;
using System.Drawing;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
    /// <summary>
    /// Shows a message suggesting that there is a new version to download.  If the user indicates that they don't want
    /// to install, "Check for update" is suppressed for a configurable amount of time.
    /// </summary>
    internal class ClientUpgradeDialog : AdfdiForm
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button m_btnCancel;
        private System.Windows.Forms.Button m_btnOK;
        private System.Windows.Forms.TableLayoutPanel m_tblPanel;
        private System.Windows.Forms.TextBox m_noMatchPrompt;
        private System.Windows.Forms.ComboBox m_remindMeLaterComboBox;
        private System.Windows.Forms.PictureBox m_pictureBox;
        private System.Windows.Forms.Label m_RemindMeLaterLabel;

        /// <summary>
        /// Indicates the basic logic to apply for the dialog.
        /// </summary>
        internal enum Options
        {
            /// <summary>
            /// Normal "Check for updates" logic. No error icon and no duration selection (because check isn't suppressed).
            /// </summary>
            CheckForUpdates,

            /// <summary>
            /// Client/server version mismatch. Error icon, and duration selection (for suppressing
            /// check for updates), unless they are not admin.
            /// </summary>
            VersionMismatch,

            /// <summary>
            /// Client/server version mismatch for restricted AD users (for an all users install).
            /// As with VersionMismatch, error icon, but no install button, and no
            /// Duration selection.
            /// </summary>
            VersionMismatchNoInstall,
        }


        /// <summary>
        /// Constructs a new dialog instance
        /// </summary>
        /// <param name="options">Indicates whether the initial prompt is for a Version Mismatched condition or whether to just Check for Updates</param>
        internal ClientUpgradeDialog(Options options)
        {
            // These defaults must be set before Localize and ConfigureControls, which read
            // ConfigOptions and may override both suppression values.
            ConfigOptions = options;
            UserCanSuppressPrompt = false;
            SuppressPromptDialogResult = DialogResult.Ignore;

            InitializeComponent();
            MsgUtils.ConfigureCulture(this);
            Localize();
            ConfigureControls();

            AccessibleName = Text;
            AccessibleDescription = m_noMatchPrompt.Text;
        }

        /// <summary>
        /// Checks if the result was the result corresponding to the suppress prompt option.
        /// </summary>
        /// <param name="result">return result from upgrade prompt dialog</param>
        /// <returns>true if the suppress prompt option was selected, otherwise false.</returns>
        internal bool IsSuppressPromptSelected(DialogResult result)
        {
            // Example: in VersionMismatch the Skip button returns Ignore, which matches and counts
            // as suppression; in CheckForUpdates the flag stays false, so no result does.
            return UserCanSuppressPrompt && result == SuppressPromptDialogResult;
        }

        /// <summary>
        /// Computes the expiration date of the suppress prompt based on the user selection.
        /// </summary>
        /// <param name="expirationDate">when the suppression should expire</param>
        /// <returns><c>true</c> if there was a duration selected, otherwise <c>false</c>.</returns>
        internal bool TryGetSuppressPromptExpirationDate(out DateTime expirationDate)
        {
            // Needs the list filled by EnableRemindMeLaterComboBox; in CheckForUpdates the list is
            // empty, SelectedIndex is -1 and the default case throws.
            int selectedIndex = m_remindMeLaterComboBox.SelectedIndex;
            expirationDate = DateTime.Now;
            // Indices follow the order in which EnableRemindMeLaterComboBox adds the items;
            // reordering those items changes which period each index means.
            switch (selectedIndex)
            {
                // Next Session returns false and leaves expirationDate at the current time, so the
                // caller gets no date to keep.
                case 0 /*Next Session*/:
                    Logger.CommonLogger.LogInfo("User suppressed client/server mismatch prompt until: Next Session");
                    return false;
                case 1 /*Next Week*/:
                    expirationDate = DateTime.Now.AddDays(7);
                    break;
                case 2 /*Next Month*/:
                    expirationDate = DateTime.Now.AddMonths(1);
                    break;
                case 3 /*Next Year*/:
                    expirationDate = DateTime.Now.AddMonths(12);
                    break;
                default:
                    throw new NotSupportedException("unexpected option index: " + selectedIndex);
            }
            return true;
        }

        private void Localize()
        {
            // Only CheckForUpdates uses the localized title; both mismatch variants show a fixed
            // literal.
            Text = ConfigOptions == Options.CheckForUpdates ? ClientUpgradeResources.CheckForUpdatesLabel : "Oracle ADF Desktop Integration";

            string message;
            // The no-install variant gets an information icon and its own message; the other two
            // variants get a question icon.
            if (ConfigOptions == Options.VersionMismatchNoInstall)
            {
                m_pictureBox.Image = SystemIcons.Information.ToBitmap();
                message = StringHelper.SafeFormat(ClientUpgradeResources.UpgradeNoInstallMsg, "Oracle ADF Desktop Integration");
            }
            else
            {
                m_pictureBox.Image = SystemIcons.Question.ToBitmap();
                message = StringHelper.SafeFormat(ClientUpgradeResources.UpgradeMsg, "Oracle ADF Desktop Integration");
            }
            m_noMatchPrompt.Text = message;
            // Generic captions are set first and the branches below replace them per variant;
            // VersionMismatchNoInstall keeps the generic OK caption, which ConfigureControls later
            // copies onto the visible button.
            MsgUtils.SetOkCancelButtonText(m_btnOK, m_btnCancel);

            if (ConfigOptions == Options.VersionMismatch)
            {
                m_btnOK.Text = ClientUpgradeResources.InstallLabel;
                m_btnCancel.Text = ClientUpgradeResources.SkipLabel;
            }
            else if (ConfigOptions == Options.CheckForUpdates)
            {
                m_btnOK.Text = ClientUpgradeResources.InstallLabel;
            }
        }

        private void ConfigureControls()
        {
            // Both mismatch variants show the list and allow suppression; CheckForUpdates leaves
            // the list hidden and UserCanSuppressPrompt false.
            if (ConfigOptions != Options.CheckForUpdates)
            {
                // only enable the RemindMeLater combobox in the case of a VersionMismatch
                EnableRemindMeLaterComboBox();
                UserCanSuppressPrompt = true;
            }
            // With no install possible, the OK button is hidden and the remaining button takes
            // over. It gets OK's caption, returns OK and becomes the Enter button. OK is also made
            // the suppression result, so closing the dialog with that button always counts as a
            // postponement choice.
            if (ConfigOptions == Options.VersionMismatchNoInstall)
            {
                m_btnOK.Enabled = false;
                m_btnOK.Visible = false;
                m_btnCancel.Text = m_btnOK.Text;
                m_btnCancel.DialogResult = DialogResult.OK;  // never "Ignore" in this state
                AcceptButton = m_btnCancel;
                SuppressPromptDialogResult = DialogResult.OK;
            }
        }

        /// <summary>
        /// Logs just the text that's makes up this dialog
        /// </summary>
        internal void Log()
        {
            // The three captions are joined with no separator; the list caption appears only when
            // suppression is possible, and the install caption only while OK is enabled.
            string remindMeLaterText = UserCanSuppressPrompt ? ClientUpgradeResources.RemindMeLaterLabel : null;
            string installText = m_btnOK.Enabled ? m_btnOK.Text : null;
            string userOptions = string.Format("{0}{1}{2}",
                remindMeLaterText, installText, m_btnCancel.Text);
            Logger.CommonLogger.LogInfo(
                "User prompt: title: {0}, prompt: {1}, buttons: {2}, icon: Information",
                Text, m_noMatchPrompt.Text, userOptions, m_pictureBox.Image);
        }

        /// <summary>
        /// Set only in the constructor; Localize and ConfigureControls read it.
        /// </summary>
        private Options ConfigOptions { get; set; }

        /// <summary>
        /// True only for the two mismatch variants; it gates IsSuppressPromptSelected and the list
        /// caption in Log.
        /// </summary>
        private bool UserCanSuppressPrompt { get; set; }

        /// <summary>
        /// Ignore, matching the designer's Skip button, except in VersionMismatchNoInstall, where
        /// it becomes OK.
        /// </summary>
        private DialogResult SuppressPromptDialogResult { get; set; }

        /// <summary>
        /// Items go in as Next Session, week, month and year, and
        /// TryGetSuppressPromptExpirationDate relies on that order by index; index 0 makes the
        /// shortest postponement the default.
        /// </summary>
        private void EnableRemindMeLaterComboBox()
        {
            m_RemindMeLaterLabel.Enabled = true;
            m_RemindMeLaterLabel.Visible = true;
            m_RemindMeLaterLabel.Text = ClientUpgradeResources.RemindMeLaterLabel;
            m_remindMeLaterComboBox.Items.AddRange(
                new[] { ClientUpgradeResources.NextSessionLabel, ClientUpgradeResources.NextWeekLabel,
                    ClientUpgradeResources.NextMonthLabel, ClientUpgradeResources.NextYearLabel  });
            UpdateRemindMeLaterComboBoxWidth();
            m_remindMeLaterComboBox.Enabled = true;
            m_remindMeLaterComboBox.Visible = true;
            m_remindMeLaterComboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// The width becomes the larger of the current width and each item's measured text width,
        /// plus 10 pixels of padding. Example: with the designer's 121 and items that measure 80 to
        /// 95, the result is 131; if one item measures 140, the result is 150.
        /// </summary>
        private void UpdateRemindMeLaterComboBoxWidth()
        {
            int width = m_remindMeLaterComboBox.Width;
            foreach (var item in m_remindMeLaterComboBox.Items)
            {
                int w = TextRenderer.MeasureText((string)item, m_remindMeLaterComboBox.Font).Width;
                width = Math.Max(width, w);
            }
            m_remindMeLaterComboBox.Width = width + 10;
        }

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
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
            this.m_remindMeLaterComboBox = new System.Windows.Forms.ComboBox();
            this.m_RemindMeLaterLabel = new System.Windows.Forms.Label();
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
            this.m_btnCancel.Text = "Skip";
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
            this.m_btnOK.Text = "Install";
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
            this.m_tblPanel.Controls.Add(this.m_remindMeLaterComboBox, 1, 2);
            this.m_tblPanel.Controls.Add(this.m_RemindMeLaterLabel, 1, 1);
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
            this.m_noMatchPrompt.Text = "A new version of the Oracle Desktop Integration add-in is available. Do you wish t" +
    "o download the correct version and install it now?";
            // 
            // m_remindMeLaterComboBox
            // 
            this.m_remindMeLaterComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_remindMeLaterComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_remindMeLaterComboBox.Enabled = false;
            this.m_remindMeLaterComboBox.FormattingEnabled = true;
            this.m_remindMeLaterComboBox.Location = new System.Drawing.Point(40, 84);
            this.m_remindMeLaterComboBox.Margin = new System.Windows.Forms.Padding(3, 5, 0, 0);
            this.m_remindMeLaterComboBox.Name = "m_remindMeLaterComboBox";
            this.m_remindMeLaterComboBox.Size = new System.Drawing.Size(121, 21);
            this.m_remindMeLaterComboBox.TabIndex = 2;
            this.m_remindMeLaterComboBox.Visible = false;
            // 
            // m_RemindMeLaterLabel
            // 
            this.m_RemindMeLaterLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_RemindMeLaterLabel.AutoSize = true;
            this.m_tblPanel.SetColumnSpan(this.m_RemindMeLaterLabel, 3);
            this.m_RemindMeLaterLabel.Enabled = false;
            this.m_RemindMeLaterLabel.Location = new System.Drawing.Point(40, 64);
            this.m_RemindMeLaterLabel.Name = "m_RemindMeLaterLabel";
            this.m_RemindMeLaterLabel.Size = new System.Drawing.Size(60, 13);
            this.m_RemindMeLaterLabel.TabIndex = 1;
            this.m_RemindMeLaterLabel.Text = "Remind me";
            this.m_RemindMeLaterLabel.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            this.m_RemindMeLaterLabel.Visible = false;
            // 
            // ClientServerVersionMismatchDialog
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
            this.Name = "ClientServerVersionMismatchDialog";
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
