/*
 * Lays out the dialog. OK and Cancel carry DialogResult values and serve as AcceptButton and
 * CancelButton, and the text box's TextChanged event drives button revalidation.
 */
namespace oracle.adf.client.windows.excel.common
{
    partial class EditTextSettingDialog
    {
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // The designer container is disposed only on explicit disposal; the base form then
            // disposes its own controls.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_btnCancel = new System.Windows.Forms.Button();
            this.m_btnOK = new System.Windows.Forms.Button();
            this.m_lblPrompt = new System.Windows.Forms.Label();
            this.m_tbSetting = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // m_btnCancel
            // 
            this.m_btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.m_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_btnCancel.Location = new System.Drawing.Point(320, 69);
            this.m_btnCancel.Name = "m_btnCancel";
            this.m_btnCancel.Size = new System.Drawing.Size(75, 23);
            this.m_btnCancel.TabIndex = 3;
            this.m_btnCancel.UseVisualStyleBackColor = true;
            // 
            // m_btnOK
            // 
            this.m_btnOK.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.m_btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_btnOK.Location = new System.Drawing.Point(239, 69);
            this.m_btnOK.Name = "m_btnOK";
            this.m_btnOK.Size = new System.Drawing.Size(75, 23);
            this.m_btnOK.TabIndex = 2;
            this.m_btnOK.UseVisualStyleBackColor = true;
            // 
            // m_lblPrompt
            // 
            this.m_lblPrompt.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)));
            this.m_lblPrompt.AutoEllipsis = true;
            this.m_lblPrompt.AutoSize = true;
            this.m_lblPrompt.Location = new System.Drawing.Point(7, 9);
            this.m_lblPrompt.Margin = new System.Windows.Forms.Padding(3, 3, 10, 3);
            this.m_lblPrompt.MaximumSize = new System.Drawing.Size(500, 0);
            this.m_lblPrompt.MinimumSize = new System.Drawing.Size(200, 0);
            this.m_lblPrompt.Name = "m_lblPrompt";
            this.m_lblPrompt.Size = new System.Drawing.Size(200, 13);
            this.m_lblPrompt.TabIndex = 0;
            // 
            // m_tbSetting
            // 
            this.m_tbSetting.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.m_tbSetting.Location = new System.Drawing.Point(10, 39);
            this.m_tbSetting.MinimumSize = new System.Drawing.Size(4, 21);
            this.m_tbSetting.Name = "m_tbSetting";
            this.m_tbSetting.Size = new System.Drawing.Size(385, 20);
            this.m_tbSetting.TabIndex = 1;
            this.m_tbSetting.WordWrap = false;
            this.m_tbSetting.TextChanged += new System.EventHandler(this.HandleSettingTextChanged);
            // 
            // EditTextSettingDialog
            // 
            this.AcceptButton = this.m_btnOK;
            this.AccessibleRole = System.Windows.Forms.AccessibleRole.Dialog;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.CancelButton = this.m_btnCancel;
            this.ClientSize = new System.Drawing.Size(407, 101);
            this.Controls.Add(this.m_lblPrompt);
            this.Controls.Add(this.m_tbSetting);
            this.Controls.Add(this.m_btnOK);
            this.Controls.Add(this.m_btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(300, 133);
            this.Name = "EditTextSettingDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
