using System;
using System.Drawing;
using System.Windows.Forms;

using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.common.uimetadata;
using oracle.adf.client.windows.excel.designtime.res;
using oracle.adf.client.windows.common.resources;

namespace oracle.adf.client.windows.excel.designtime.uicomponent
{
    sealed partial class SelectComponentMethodDialog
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
            this.m_btnOK = new System.Windows.Forms.Button();
            this.m_lblChooseMethod = new System.Windows.Forms.Label();
            this.m_btnCancel = new System.Windows.Forms.Button();
            this.m_treeComponentMethods = new System.Windows.Forms.TreeView();
            this.SuspendLayout();
            this.m_btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_btnOK.Location = new System.Drawing.Point(217, 333);
            this.m_btnOK.Name = "m_btnOK";
            this.m_btnOK.Size = new System.Drawing.Size(75, 23);
            this.m_btnOK.TabIndex = 0;
            this.m_btnOK.UseVisualStyleBackColor = true;
            this.m_lblChooseMethod.AutoEllipsis = true;
            this.m_lblChooseMethod.AutoSize = true;
            this.m_lblChooseMethod.Location = new System.Drawing.Point(12, 9);
            this.m_lblChooseMethod.Name = "m_lblChooseMethod";
            this.m_lblChooseMethod.Size = new System.Drawing.Size(0, 13);
            this.m_lblChooseMethod.TabIndex = 2;
            this.m_btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_btnCancel.Location = new System.Drawing.Point(298, 333);
            this.m_btnCancel.Name = "m_btnCancel";
            this.m_btnCancel.Size = new System.Drawing.Size(75, 23);
            this.m_btnCancel.TabIndex = 7;
            this.m_btnCancel.UseVisualStyleBackColor = true;
            this.m_treeComponentMethods.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                        | System.Windows.Forms.AnchorStyles.Left) 
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.m_treeComponentMethods.HideSelection = false;
            this.m_treeComponentMethods.Location = new System.Drawing.Point(12, 25);
            this.m_treeComponentMethods.Name = "m_treeComponentMethods";
            this.m_treeComponentMethods.Size = new System.Drawing.Size(361, 302);
            this.m_treeComponentMethods.TabIndex = 9;
            this.m_treeComponentMethods.DoubleClick += new System.EventHandler(this.HandleDoubleClick);
            this.m_treeComponentMethods.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.HandleAfterSelect);
            this.AcceptButton = this.m_btnOK;
            this.AccessibleRole = System.Windows.Forms.AccessibleRole.Dialog;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_btnCancel;
            this.ClientSize = new System.Drawing.Size(385, 368);
            this.Controls.Add(this.m_treeComponentMethods);
            this.Controls.Add(this.m_btnCancel);
            this.Controls.Add(this.m_lblChooseMethod);
            this.Controls.Add(this.m_btnOK);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(391, 200);
            this.Name = "SelectComponentMethodDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        private System.Windows.Forms.Button m_btnOK;
        private System.Windows.Forms.Label m_lblChooseMethod;
        private System.Windows.Forms.Button m_btnCancel;
        private System.Windows.Forms.TreeView m_treeComponentMethods;
    }
}
