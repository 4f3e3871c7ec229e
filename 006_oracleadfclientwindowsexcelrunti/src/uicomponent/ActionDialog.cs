/*
 * Shows a fixed-size confirmation prompt with an exclamation icon, a read-only multiline prompt
 * and OK and Cancel buttons whose DialogResult values become the result of a modal show.
 * AcceptButton and CancelButton map Enter to OK and Escape to Cancel. The constructor replaces the
 * designer's placeholder texts with the caller's title, prompt and labels, and when no Cancel
 * label is given it drops that button and recentres OK.
 */
using System.Drawing;
using System.Windows.Forms;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.excel.runtime.res;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
  /// <summary>
  /// A simple dialog to prompt the User with a custom message and 
  /// labels for the OK and Cancel buttons.
  /// </summary>
  internal sealed class ActionDialog : System.Windows.Forms.Form
  {
    /// <summary>
    /// Windows Forms Designer required field.
    /// </summary>
    private System.ComponentModel.Container components = null;

    // controls
    private System.Windows.Forms.Button m_btnCancel;
    private System.Windows.Forms.Button m_btnOK;
    private System.Windows.Forms.TextBox m_tbPrompt;
    private System.Windows.Forms.PictureBox m_pictureBox;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      // The components container and the picture box image are disposed here; child controls
      // are released by base.Dispose.
      if( disposing )
      {
        if (components != null) 
        {
          components.Dispose();
        }
        if (m_pictureBox != null && m_pictureBox.Image != null)
        {
          m_pictureBox.Image.Dispose();
        }
      }
      base.Dispose( disposing );
    }

    //NOTE: The Windows Forms Designer can only be used to modify this method's contents.
    private void InitializeComponent()
    {
      this.m_btnCancel = new System.Windows.Forms.Button();
      this.m_btnOK = new System.Windows.Forms.Button();
      this.m_tbPrompt = new System.Windows.Forms.TextBox();
      m_pictureBox = new System.Windows.Forms.PictureBox();
      ((System.ComponentModel.ISupportInitialize)(m_pictureBox)).BeginInit();
      this.SuspendLayout();
      // 
      // m_btnCancel
      // 
      this.m_btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.m_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.m_btnCancel.Location = new System.Drawing.Point(329, 66);
      this.m_btnCancel.Name = "m_btnCancel";
      this.m_btnCancel.Size = new System.Drawing.Size(75, 23);
      this.m_btnCancel.TabIndex = 1;
      this.m_btnCancel.Text = "Cancel";
      this.m_btnCancel.UseVisualStyleBackColor = true;
      // 
      // m_btnOK
      // 
      this.m_btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.m_btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.m_btnOK.Location = new System.Drawing.Point(248, 66);
      this.m_btnOK.Name = "m_btnOK";
      this.m_btnOK.Size = new System.Drawing.Size(75, 23);
      this.m_btnOK.TabIndex = 2;
      this.m_btnOK.Text = "OK";
      this.m_btnOK.UseVisualStyleBackColor = true;
      // 
      // m_tbPrompt
      // 
      this.m_tbPrompt.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
      this.m_tbPrompt.BorderStyle = BorderStyle.None;
      this.m_tbPrompt.Location = new System.Drawing.Point(82, 12);
      this.m_tbPrompt.Multiline = true;
      this.m_tbPrompt.Name = "m_tbPrompt";
      this.m_tbPrompt.ReadOnly = true;
      this.m_tbPrompt.ShortcutsEnabled = false;
      this.m_tbPrompt.Size = new System.Drawing.Size(309, 40);
      this.m_tbPrompt.TabIndex = 0;
      this.m_tbPrompt.TabStop = false;
      this.m_tbPrompt.Text = "Prompt";
      // 
      // m_pictureBox
      // 
      m_pictureBox.Location = new System.Drawing.Point(27, 12);
      m_pictureBox.Name = "m_pictureBox";
      m_pictureBox.Size = new System.Drawing.Size(32, 32);
      m_pictureBox.TabIndex = 6;
      m_pictureBox.TabStop = false;
      // 
      // ActionDialog
      //
      this.AccessibleRole = System.Windows.Forms.AccessibleRole.Dialog;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(416, 101);
      this.Controls.Add(m_pictureBox);
      this.Controls.Add(this.m_tbPrompt);
      this.Controls.Add(this.m_btnOK);
      this.Controls.Add(this.m_btnCancel);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.AcceptButton = m_btnOK;
      this.CancelButton = m_btnCancel;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "ActionDialog";
      this.ShowIcon = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.ShowInTaskbar = false;
      ((System.ComponentModel.ISupportInitialize)(m_pictureBox)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();    
    }
                
    /// <summary>
    /// Creates a new instance of the ActionDialog class
    /// </summary>
    /// <param name="title">the title of the dialog</param>
    /// <param name="prompt">the displayed prompt message</param>
    /// <param name="lblOK">the 'Ok' button label</param>
    /// <param name="lblCancel">
    /// the 'Cancel' button label (if <code>null</code>, the Cancel button will 
    /// be hidden and disabled, and the OK button centered)
    /// </param>
    internal ActionDialog(string title, string prompt, string lblOK, string lblCancel)
    {
      Logger.CommonLogger.LogVerbose(
        "title: {0}, prompt: {1}, ok label: {2}, cancel label: {3}", 
        title, prompt, lblOK, lblCancel);

      InitializeComponent();

      // Runs after InitializeComponent so that the controls it works on already exist.
      MsgUtils.ConfigureCulture(this);

      // Get the orange exclamation system icon for the action set confirm dialog to display.
      System.Drawing.Bitmap exclamationImage = Bitmap.FromHicon(SystemIcons.Exclamation.Handle);
      // Stretching scales the system icon to exactly the 32 by 32 picture box.
      this.m_pictureBox.SizeMode = PictureBoxSizeMode.StretchImage;
      this.m_pictureBox.Image = exclamationImage;

      this.Text = title;
      m_tbPrompt.Text = prompt;
      m_btnOK.Text = lblOK;

      // An empty string is not null, so it still shows the Cancel button, just with no text.
      if (lblCancel != null)
      {
        m_btnCancel.Text = lblCancel;
      }
      else
      {
        m_btnCancel.Visible = false;
        m_btnCancel.Enabled = false;
        // The OK button is centred on the form width: a form 432 wide and a button 75 wide give
        // 357, so Left is 178. A negative remainder puts the button at 0.
        int width = this.Width - m_btnOK.Width;
        m_btnOK.Left = width <= 0 ? 0 : width / 2;
      }
    }
  }
}
