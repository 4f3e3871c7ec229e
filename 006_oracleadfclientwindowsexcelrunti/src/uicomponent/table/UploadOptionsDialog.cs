/*
 * Modal dialog with two check boxes, continue on error and download after upload, plus OK and
 * Cancel buttons. The constructor builds the controls, applies culture and screen-width settings,
 * replaces the designer texts with resource overrides and sets the boxes from its arguments. The
 * caller reads ContinueOnError and DownloadAfter after the dialog closes.
 */
using System.ComponentModel;
using System.Windows.Forms;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.excel.runtime.res;

namespace oracle.adf.client.windows.excel.runtime.uicomponent.table
{
  /// <summary>
  /// Dialog that collects user input regarding upload options.
  /// </summary>
  internal sealed class UploadOptionsDialog : AdfdiForm
  {
    /// <summary/>
    internal UploadOptionsDialog(bool continueOnError, bool downloadAfter,
      RuntimeResourceManager resourceManager) : base()
    {
      // Must run first, because every later line touches controls created here.
      InitializeComponent();

      MsgUtils.ConfigureCulture(this);
      MsgUtils.SetOkCancelButtonText(m_btnOK, m_btnCancel);
      MsgUtils.AdjustMaxWidthToScreen(m_cbContinueOnError);
      MsgUtils.AdjustMaxWidthToScreen(m_cbDownloadAfter);

      // The resource overrides replace the designer's built-in title and labels.
      Text = resourceManager.GetOverride("UPLOAD_OPTIONS_TITLE");
      m_cbContinueOnError.Text = resourceManager.GetOverride("UPLOAD_OPTIONS_CONTINUE_ON_FAIL_LABEL");
      m_cbDownloadAfter.Text = resourceManager.GetOverride("UPLOAD_OPTIONS_DOWNLOAD_AFTER_LABEL");

      // The setters are private, so the initial states come only through the constructor; after
      // that only the user changes them.
      ContinueOnError = continueOnError;
      DownloadAfter = downloadAfter;
    }

    /// <summary>
    /// Should the upload continue after fail? Gets/sets checkbox.
    /// </summary>
    internal bool ContinueOnError
    {
      get { return m_cbContinueOnError.Checked; }
      private set { m_cbContinueOnError.Checked = value; }
    }

    /// <summary>
    /// Should the data be downloaded after upload? Gets/sets checkbox.
    /// </summary>
    internal bool DownloadAfter
    {
      get { return m_cbDownloadAfter.Checked; }
      private set { m_cbDownloadAfter.Checked = value; }
    }

    /// <summary>
    /// Cleans up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      // The shown InitializeComponent never assigns components, so the null check keeps Dispose
      // from throwing.
      if (disposing && (components is not null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      m_cbDownloadAfter = new System.Windows.Forms.CheckBox();
      m_btnCancel = new System.Windows.Forms.Button();
      m_btnOK = new System.Windows.Forms.Button();
      m_cbContinueOnError = new System.Windows.Forms.CheckBox();
      SuspendLayout();
      // 
      // cbDownloadAfter
      // 
      this.m_cbDownloadAfter.AutoSize = true;
      this.m_cbDownloadAfter.Location = new System.Drawing.Point(12, 32);
      this.m_cbDownloadAfter.MinimumSize = new System.Drawing.Size(200, 0);
      this.m_cbDownloadAfter.Name = "m_cbDownloadAfter";
      this.m_cbDownloadAfter.Size = new System.Drawing.Size(224, 17);
      this.m_cbDownloadAfter.TabIndex = 2;
      this.m_cbDownloadAfter.Text = "Download all rows after successful upload";
      this.m_cbDownloadAfter.UseVisualStyleBackColor = true;
      // 
      // btnCancel
      // 
      this.m_btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.m_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.m_btnCancel.Location = new System.Drawing.Point(207, 57);
      this.m_btnCancel.Name = "m_btnCancel";
      this.m_btnCancel.Size = new System.Drawing.Size(75, 23);
      this.m_btnCancel.TabIndex = 4;
      this.m_btnCancel.Text = "Cancel";
      this.m_btnCancel.UseVisualStyleBackColor = true;
      // 
      // btnOK
      // 
      this.m_btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.m_btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.m_btnOK.Location = new System.Drawing.Point(126, 57);
      this.m_btnOK.Name = "m_btnOK";
      this.m_btnOK.Size = new System.Drawing.Size(75, 23);
      this.m_btnOK.TabIndex = 3;
      this.m_btnOK.Text = "OK";
      this.m_btnOK.UseVisualStyleBackColor = true;
      // 
      // cbContinueOnError
      // 
      this.m_cbContinueOnError.AutoSize = true;
      this.m_cbContinueOnError.Location = new System.Drawing.Point(12, 12);
      this.m_cbContinueOnError.MinimumSize = new System.Drawing.Size(200, 0);
      this.m_cbContinueOnError.Name = "m_cbContinueOnError";
      this.m_cbContinueOnError.Size = new System.Drawing.Size(248, 17);
      this.m_cbContinueOnError.TabIndex = 1;
      this.m_cbContinueOnError.Text = "On failure, continue to upload subsequent rows";
      this.m_cbContinueOnError.UseVisualStyleBackColor = true;
      // 
      // UploadOptionsDialog
      // 
      this.AcceptButton = this.m_btnOK;
      this.AccessibleRole = System.Windows.Forms.AccessibleRole.Dialog;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.AutoSize = true;
      this.CancelButton = this.m_btnCancel;
      this.ClientSize = new System.Drawing.Size(294, 92);
      this.Controls.Add(this.m_cbContinueOnError);
      this.Controls.Add(this.m_btnOK);
      this.Controls.Add(this.m_btnCancel);
      this.Controls.Add(this.m_cbDownloadAfter);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.MinimumSize = new System.Drawing.Size(300, 32);
      this.Name = "UploadOptionsDialog";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Upload Options";
      ResumeLayout(false);
      PerformLayout();
    }

    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.CheckBox m_cbDownloadAfter;
    private System.Windows.Forms.Button m_btnCancel;
    private System.Windows.Forms.Button m_btnOK;
    private System.Windows.Forms.CheckBox m_cbContinueOnError;
  }
}
