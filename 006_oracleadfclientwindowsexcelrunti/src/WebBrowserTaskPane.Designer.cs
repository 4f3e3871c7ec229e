using oracle.adf.client.windows.common_internal.browser;

namespace oracle.adf.client.windows.excel.runtime
{
  partial class WebBrowserTaskPane
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components;

    private AdfdiWebBrowser m_webBrowser;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary>
    /// Required method for Designer support.
    /// </summary>
    private void InitializeComponent()
    {
      this.m_webBrowser = new AdfdiWebBrowser();
      this.SuspendLayout();
      // 
      // m_webBrowser
      // 
      this.m_webBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
      this.m_webBrowser.Location = new System.Drawing.Point(0, 0);
      this.m_webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
      this.m_webBrowser.Name = "m_webBrowser";
      this.m_webBrowser.Size = new System.Drawing.Size(150, 150);
      this.m_webBrowser.TabIndex = 0;
      // 
      // WebBrowserTaskPane
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.m_webBrowser);
      this.Name = "WebBrowserTaskPane";
      this.ResumeLayout(false);
    }

    #endregion
  }
}
