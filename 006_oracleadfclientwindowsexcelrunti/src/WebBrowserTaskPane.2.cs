/*
 * Hosts one docked AdfdiWebBrowser in a task pane, navigates it when the BrowserTaskPane base
 * asks, and moves keyboard focus into the browser whenever a child window is left-clicked.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using oracle.adf.client.windows.common.browser;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.excel.runtime.res;

namespace oracle.adf.client.windows.excel.runtime
{
    [ToolboxItem(false)]
    public class WebBrowserTaskPane : BrowserTaskPane
    {
        public WebBrowserTaskPane()
        {
            InitializeComponent();

            // Fix for bug 16566834 - Ensure Window controls have the proper culture. Note that we need to do this after
            // the call to InitializeComponent.
            MsgUtils.ConfigureCulture(this);
        }

        /// <summary>
        /// Overrides the base navigation hook and passes the URL string straight to
        /// NavigateCompatibly, with no Uri parsing here.
        /// </summary>
        internal override void NavigateToUrl(string url)
        {
            m_webBrowser.NavigateCompatibly(url);
        }

        protected override void WndProc(ref Message m)
        {
            // WM_PARENTNOTIFY with wParam WM_LBUTTONDOWN arrives when a child window such as the
            // browser gets a left click; focus is moved first, and the message still reaches
            // base.WndProc so normal handling is kept.
            if (m.Msg == WM_PARENTNOTIFY && m.WParam == LeftMouseButtonClicked)
            {
                // set focus to the browser
                m_webBrowser.Focus();
            }
            base.WndProc(ref m);
        }

        protected override void Dispose(bool disposing)
        {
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
            this.m_webBrowser = new AdfdiWebBrowser();
            this.SuspendLayout();
            // 
            // m_webBrowser
            // 
            this.m_webBrowser.Dock = DockStyle.Fill;
      this.m_webBrowser.Location = new Point(0, 0);
      this.m_webBrowser.MinimumSize = new Size(20, 20);
      this.m_webBrowser.Name = "m_webBrowser";
      this.m_webBrowser.Size = new Size(150, 150);
      this.m_webBrowser.TabIndex = 0;
            // 
            // WebBrowserTaskPane
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.m_webBrowser);
            this.Name = "WebBrowserTaskPane";
            this.ResumeLayout(false);
        }

    #endregion

        private const int WM_PARENTNOTIFY = 0x0210;
        private const int WM_LBUTTONDOWN = 0x0201;

        /// <summary>
        /// Message.WParam is an IntPtr, so the click code is wrapped once here for the comparison
        /// in WndProc.
        /// </summary>
        private static readonly IntPtr LeftMouseButtonClicked = new IntPtr(WM_LBUTTONDOWN);
        private IContainer components;
        private AdfdiWebBrowser m_webBrowser;
    }
}
