/*
 * A non-resizable-by-buttons window that fills its client area with one AdfdiWebBrowser control,
 * which is exposed so callers can drive navigation. SetSize lets callers request a size that is
 * clamped to the screen's working area.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.common_internal.browser;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
  /// <summary>
  /// Browser form for embedded web sheets or resources, i.e. where the Excel built-in
  /// web browsing functionality is not available. Not intended to be a full featured browser.
  /// </summary>
  internal sealed class BrowserForm : System.Windows.Forms.Form
  {
    private System.ComponentModel.Container components = null;
    private AdfdiWebBrowser m_webBrowser;

    internal BrowserForm()
    {
      InitializeComponent();
      MsgUtils.ConfigureCulture(this);
    }

    internal void SetSize(int width, int height)
    {
      // Clamps each side to between 0 and the working area of the screen showing the form: a
      // request of 2000 by -5 on a 1920 by 1040 area becomes 1920 by 0.
      Rectangle screen = Screen.GetWorkingArea(this);
      if (width > screen.Width)
        width = screen.Width;
      else if (width < 0)
        width = 0;

      if (height > screen.Height)
        height = screen.Height;
      else if (height < 0)
        height = 0;

      this.Size = new System.Drawing.Size(width, height);
    }

    protected override void Dispose( bool disposing )
    {
      if( disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose( disposing );
    }

    /// <summary>
    /// Gives callers the docked browser control so they can navigate and handle its events.
    /// </summary>
    public AdfdiWebBrowser WebBrowser
    {
      get
      {
        return m_webBrowser;
      }
    }

    #region Windows Form Designer generated code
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
      this.m_webBrowser.Size = new System.Drawing.Size(592, 591);
      this.m_webBrowser.TabIndex = 0;
      this.m_webBrowser.Url = new System.Uri("", System.UriKind.Relative);
      // 
      // BrowserForm
      // 
      this.AccessibleRole = System.Windows.Forms.AccessibleRole.Dialog;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.BackColor = SystemColors.Window;
      this.ClientSize = new System.Drawing.Size(592, 591);
      this.Controls.Add(this.m_webBrowser);
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "BrowserForm";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.ResumeLayout(false);

    }
    #endregion
  }
}
