/*
 * Modal options dialog with two check boxes whose checked states are exposed as ContinueOnError
 * and DownloadAfter. Callers seed them through the constructor, and the OK and Cancel buttons
 * close the form through their DialogResult values.
 */
using System.Drawing;
using System.Windows.Forms;

using oracle.adf.client.windows.common.ui;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
  internal sealed class UploadOptionsDialog : Form
  {
    System.ComponentModel.IContainer components;
    private CheckBox m_cbDownloadAfter;
    private Button m_btnCancel;
    private Button m_btnOK;
    private CheckBox m_cbContinueOnError;

    /// <summary>
    /// The title and labels come from the override resources, replacing the designer text, and must
    /// be set after InitializeComponent has created the controls.
    /// </summary>
    internal UploadOptionsDialog(bool continueOnError, bool downloadAfter)
    {
      InitializeComponent();
      MsgUtils.ConfigureCulture(this);
      MsgUtils.SetOkCancelButtonText(m_btnOK, m_btnCancel);
      MsgUtils.AdjustMaxWidthToScreen(m_cbContinueOnError);
      MsgUtils.AdjustMaxWidthToScreen(m_cbDownloadAfter);

      Text = RTWorkbookContext.OverrideResources.GetString("UPLOAD_OPTIONS_TITLE");
      m_cbContinueOnError.Text = RTWorkbookContext.OverrideResources.GetString("UPLOAD_OPTIONS_CONTINUE_ON_FAIL_LABEL");
      m_cbDownloadAfter.Text = RTWorkbookContext.OverrideResources.GetString("UPLOAD_OPTIONS_DOWNLOAD_AFTER_LABEL");

      ContinueOnError = continueOnError;
      DownloadAfter = downloadAfter;
    }

    /// <summary>
    /// The state lives in the check box, so reading it after the dialog closes returns what the
    /// user left checked.
    /// </summary>
    internal bool ContinueOnError
    {
      get { return m_cbContinueOnError.Checked; }
      private set { m_cbContinueOnError.Checked = value; }
    }

    internal bool DownloadAfter
    {
      get { return m_cbDownloadAfter.Checked; }
      private set { m_cbDownloadAfter.Checked = value; }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// AcceptButton and CancelButton map Enter and Escape to OK and Cancel. AutoSize with the
    /// minimum sizes lets the form grow for longer localized labels.
    /// </summary>
    private void InitializeComponent()
    {
      this.m_cbDownloadAfter = new CheckBox();
      this.m_btnCancel = new Button();
      this.m_btnOK = new Button();
      this.m_cbContinueOnError = new CheckBox();
      SuspendLayout();
      // 
      // m_cbDownloadAfter
      // 
      this.m_cbDownloadAfter.AutoSize = true;
      this.m_cbDownloadAfter.Location = new Point(12, 32);
      this.m_cbDownloadAfter.MinimumSize = new Size(200, 0);
      this.m_cbDownloadAfter.Name = "m_cbDownloadAfter";
      this.m_cbDownloadAfter.Size = new Size(224, 17);
      this.m_cbDownloadAfter.TabIndex = 2;
      this.m_cbDownloadAfter.Text = "Download all rows after successful upload";
      this.m_cbDownloadAfter.UseVisualStyleBackColor = true;
      // 
      // m_btnCancel
      // 
      this.m_btnCancel.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
      this.m_btnCancel.DialogResult = DialogResult.Cancel;
      this.m_btnCancel.Location = new Point(207, 57);
      this.m_btnCancel.Name = "m_btnCancel";
      this.m_btnCancel.Size = new Size(75, 23);
      this.m_btnCancel.TabIndex = 4;
      this.m_btnCancel.Text = "Cancel";
      this.m_btnCancel.UseVisualStyleBackColor = true;
      // 
      // m_btnOK
      // 
      this.m_btnOK.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
      this.m_btnOK.DialogResult = DialogResult.OK;
      this.m_btnOK.Location = new Point(126, 57);
      this.m_btnOK.Name = "m_btnOK";
      this.m_btnOK.Size = new Size(75, 23);
      this.m_btnOK.TabIndex = 3;
      this.m_btnOK.Text = "OK";
      this.m_btnOK.UseVisualStyleBackColor = true;
      // 
      // m_cbContinueOnError
      // 
      this.m_cbContinueOnError.AutoSize = true;
      this.m_cbContinueOnError.Location = new Point(12, 12);
      this.m_cbContinueOnError.MinimumSize = new Size(200, 0);
      this.m_cbContinueOnError.Name = "m_cbContinueOnError";
      this.m_cbContinueOnError.Size = new Size(248, 17);
      this.m_cbContinueOnError.TabIndex = 1;
      this.m_cbContinueOnError.Text = "On failure, continue to upload subsequent rows";
      this.m_cbContinueOnError.UseVisualStyleBackColor = true;
      // 
      // UploadOptionsDialog
      // 
      AcceptButton = this.m_btnOK;
      this.AccessibleRole = AccessibleRole.Dialog;
      this.AutoScaleDimensions = new SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.AutoSize = true;
      CancelButton = this.m_btnCancel;
      ClientSize = new Size(294, 92);
      Controls.Add(this.m_cbContinueOnError);
      Controls.Add(this.m_btnOK);
      Controls.Add(this.m_btnCancel);
      Controls.Add(this.m_cbDownloadAfter);
      FormBorderStyle = FormBorderStyle.FixedDialog;
      MaximizeBox = false;
      MinimizeBox = false;
      MinimumSize = new Size(300, 32);
      Name = "UploadOptionsDialog";
      ShowIcon = false;
      ShowInTaskbar = false;
      StartPosition = FormStartPosition.CenterParent;
      Text = "Upload Options";
      ResumeLayout(false);
      PerformLayout();
    }
  }
}
