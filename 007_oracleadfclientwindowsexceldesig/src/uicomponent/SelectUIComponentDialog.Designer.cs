using System;
using System.Windows.Forms;

using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.excel.designtime.res;


namespace oracle.adf.client.windows.excel.designtime.uicomponent
{
    sealed partial class SelectUIComponentDialog
    {
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.m_lbItems = new UIComponentListBox();
            this.m_lblPrompt = new System.Windows.Forms.Label();
            this.m_btnOK = new System.Windows.Forms.Button();
            this.m_btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            this.m_lbItems.FormattingEnabled = true;
            this.m_lbItems.Location = new System.Drawing.Point(13, 36);
            this.m_lbItems.Name = "m_lbItems";
            this.m_lbItems.Size = new System.Drawing.Size(267, 186);
            this.m_lbItems.TabIndex = 0;
            this.m_lbItems.SelectedIndexChanged += new System.EventHandler(this.HandleSelectedIndexChanged);
            this.m_lbItems.DoubleClick += new System.EventHandler(this.HandleDoubleClick);
            this.m_lblPrompt.AutoSize = true;
            this.m_lblPrompt.Location = new System.Drawing.Point(13, 13);
            this.m_lblPrompt.Name = "m_lblPrompt";
            this.m_lblPrompt.Size = new System.Drawing.Size(0, 13);
            this.m_lblPrompt.TabIndex = 1;
            this.m_btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_btnOK.Location = new System.Drawing.Point(124, 231);
            this.m_btnOK.Name = "m_btnOK";
            this.m_btnOK.Size = new System.Drawing.Size(75, 23);
            this.m_btnOK.TabIndex = 2;
            this.m_btnOK.UseVisualStyleBackColor = true;
            this.m_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_btnCancel.Location = new System.Drawing.Point(205, 231);
            this.m_btnCancel.Name = "m_btnCancel";
            this.m_btnCancel.Size = new System.Drawing.Size(75, 23);
            this.m_btnCancel.TabIndex = 3;
            this.m_btnCancel.UseVisualStyleBackColor = true;
            this.AcceptButton = this.m_btnOK;
            this.AccessibleRole = System.Windows.Forms.AccessibleRole.Dialog;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_btnCancel;
            this.ClientSize = new System.Drawing.Size(292, 266);
            this.Controls.Add(this.m_btnCancel);
            this.Controls.Add(this.m_btnOK);
            this.Controls.Add(this.m_lblPrompt);
            this.Controls.Add(this.m_lbItems);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SelectUIComponentDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        private UIComponentListBox m_lbItems;
        private System.Windows.Forms.Label m_lblPrompt;
        private System.Windows.Forms.Button m_btnOK;
        private System.Windows.Forms.Button m_btnCancel;
    }
}
