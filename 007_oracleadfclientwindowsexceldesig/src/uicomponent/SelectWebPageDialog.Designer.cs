namespace oracle.adf.client.windows.excel.designtime.uicomponent
{
  internal sealed partial class SelectWebPageDialog
  {
    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if ( disposing && ( components != null ) )
      {
        components.Dispose();
      }
      base.Dispose( disposing );
    }

    #region Windows Form Designer generated code

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      m_btnOK = new System.Windows.Forms.Button();
      m_lblChoosePage = new System.Windows.Forms.Label();
      m_btnCancel = new System.Windows.Forms.Button();
      m_lbPages = new System.Windows.Forms.ListBox();
      m_lblFolder = new System.Windows.Forms.Label();
      m_tbFolder = new System.Windows.Forms.TextBox();
      m_lblPagePrefix = new System.Windows.Forms.Label();
      m_tbPagePrefix = new System.Windows.Forms.TextBox();
      this.SuspendLayout();
      // 
      // m_btnOK
      // 
      m_btnOK.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right ) ) );
      m_btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
      m_btnOK.Location = new System.Drawing.Point( 267, 250 );
      m_btnOK.Name = "m_btnOK";
      m_btnOK.Size = new System.Drawing.Size( 75, 23 );
      m_btnOK.TabIndex = 1;
      m_btnOK.Text = "OK";
      m_btnOK.UseVisualStyleBackColor = true;
      // 
      // m_lblChoosePage
      // 
      m_lblChoosePage.AutoSize = true;
      m_lblChoosePage.Location = new System.Drawing.Point( 16, 94 );
      m_lblChoosePage.Name = "m_lblChoosePage";
      m_lblChoosePage.Size = new System.Drawing.Size( 71, 13 );
      m_lblChoosePage.TabIndex = 7;
      m_lblChoosePage.Text = "Choose Page";
      // 
      // m_btnCancel
      // 
      m_btnCancel.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right ) ) );
      m_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      m_btnCancel.Location = new System.Drawing.Point( 348, 250 );
      m_btnCancel.Name = "m_btnCancel";
      m_btnCancel.Size = new System.Drawing.Size( 75, 23 );
      m_btnCancel.TabIndex = 2;
      m_btnCancel.Text = "Cancel";
      m_btnCancel.UseVisualStyleBackColor = true;
      // 
      // m_lbPages
      // 
      m_lbPages.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom )
                        | System.Windows.Forms.AnchorStyles.Left )
                        | System.Windows.Forms.AnchorStyles.Right ) ) );
      m_lbPages.FormattingEnabled = true;
      m_lbPages.HorizontalScrollbar = true;
      m_lbPages.Location = new System.Drawing.Point( 16, 114 );
      m_lbPages.Name = "m_lbPages";
      m_lbPages.Size = new System.Drawing.Size( 407, 121 );
      m_lbPages.TabIndex = 0;
      m_lbPages.SelectedIndexChanged += new System.EventHandler( this.HandlePagesSelectedIndexChanged );
      m_lbPages.DoubleClick += new System.EventHandler( this.HandlePagesDoubleClick );
      // 
      // m_lblFolder
      // 
      m_lblFolder.AutoSize = true;
      m_lblFolder.Location = new System.Drawing.Point( 16, 13 );
      m_lblFolder.Name = "m_lblFolder";
      m_lblFolder.Size = new System.Drawing.Size( 95, 13 );
      m_lblFolder.TabIndex = 3;
      m_lblFolder.Text = "Web Pages folder:";
      // 
      // m_tbFolder
      // 
      m_tbFolder.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left )
                        | System.Windows.Forms.AnchorStyles.Right ) ) );
      m_tbFolder.Enabled = false;
      m_tbFolder.Location = new System.Drawing.Point( 16, 30 );
      m_tbFolder.Name = "m_tbFolder";
      m_tbFolder.ReadOnly = true;
      m_tbFolder.Size = new System.Drawing.Size( 407, 20 );
      m_tbFolder.TabIndex = 4;
      // 
      // m_lblPagePrefix
      // 
      m_lblPagePrefix.AutoSize = true;
      m_lblPagePrefix.Location = new System.Drawing.Point( 16, 53 );
      m_lblPagePrefix.Name = "m_lblPagePrefix";
      m_lblPagePrefix.Size = new System.Drawing.Size( 36, 13 );
      m_lblPagePrefix.TabIndex = 5;
      m_lblPagePrefix.Text = "Prefix:";
      // 
      // m_tbPagePrefix
      // 
      m_tbPagePrefix.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left )
                        | System.Windows.Forms.AnchorStyles.Right ) ) );
      m_tbPagePrefix.Location = new System.Drawing.Point( 16, 69 );
      m_tbPagePrefix.Name = "m_tbPagePrefix";
      m_tbPagePrefix.Size = new System.Drawing.Size( 407, 20 );
      m_tbPagePrefix.TabIndex = 6;
      // 
      // SelectWebPageDialog
      // 
      this.AccessibleRole = System.Windows.Forms.AccessibleRole.Dialog;
      this.AcceptButton = m_btnOK;
      this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = m_btnCancel;
      this.ClientSize = new System.Drawing.Size( 435, 285 );
      this.Controls.Add( m_tbPagePrefix );
      this.Controls.Add( m_lblPagePrefix );
      this.Controls.Add( m_tbFolder );
      this.Controls.Add( m_lblFolder );
      this.Controls.Add( m_lbPages );
      this.Controls.Add( m_btnCancel );
      this.Controls.Add( m_lblChoosePage );
      this.Controls.Add( m_btnOK );
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.MinimumSize = new System.Drawing.Size( 300, 300 );
      this.Name = "SelectWebPageDialog";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Select Web Page";
      this.ResumeLayout( false );
      this.PerformLayout();
    }

    #endregion

    private System.Windows.Forms.Button m_btnOK;
    private System.Windows.Forms.Label m_lblChoosePage;
    private System.Windows.Forms.Button m_btnCancel;
    private System.Windows.Forms.ListBox m_lbPages;
    private System.Windows.Forms.Label m_lblFolder;
    private System.Windows.Forms.TextBox m_tbFolder;
    private System.Windows.Forms.Label m_lblPagePrefix;
    private System.Windows.Forms.TextBox m_tbPagePrefix;
  }
}
