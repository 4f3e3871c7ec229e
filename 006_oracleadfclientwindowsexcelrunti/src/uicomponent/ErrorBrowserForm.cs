/*
 * Shows an HTML page of errors in a resizable dialog built around an embedded web browser. The
 * constructor stores the page text and its encoding, sets the help label from whether any error
 * has details, and subscribes to Load. Only when Load fires does SetDocument write the stored page
 * into the browser's document, setting its encoding first and its right-to-left mode after.
 * SetSize keeps the requested size within 80% of the screen working area, and the single button is
 * both accept and cancel button, so Enter and Escape both close the dialog.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.resources;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.common_internal.browser;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
  /// <summary>
  /// The class displays an error message which can be from any
  /// provided HTML source.
  /// </summary> 
  internal sealed class ErrorBrowserForm : Form
  {
    /// <summary>
    /// Constructor that takes a doc string.
    /// </summary>
    /// <param name="doc">HTML document to display</param>
    /// <param name="hasDetails">Whether any error has details</param>
    /// <param name="docEncoding">Document encoding</param>
    internal ErrorBrowserForm(string doc, bool hasDetails, Encoding docEncoding)
    {
      InitializeComponent();
      // since this form is derived from Form, set buttons
      MsgUtils.ConfigureCulture(this);
      MsgUtils.SetOkCancelButtonText(m_okButton, null);
      m_docEncoding = docEncoding;
      m_inMemoryDoc = doc;
      this.Load += new EventHandler(HandleFormLoad);

      if (hasDetails) 
      {
        m_helpLabel.Text = RTWorkbookContext.OverrideResources.GetString("MESSAGE_DETAILS_HELP_LABEL");
      } 
      else 
      {
        // With no details there is nothing to expand, so the label is blanked instead of keeping
        // its designer text.
        m_helpLabel.Text = string.Empty;
      }
    }

    private void HandleFormLoad(object sender, EventArgs e)
    {
      SafeEventHandler.Invoke(new Action(SetDocument));
    }

    /// <summary>
    /// Sets document in the web browser.
    /// </summary>
    private void SetDocument()
    {
      if (m_inMemoryDoc != null)
      {
        // The encoding is set before Write so that the browser reads the page with it; for
        // Encoding.UTF8 the WebName is utf-8, which matches the page's own meta tag. A null
        // encoding leaves the document's default.
        if (m_docEncoding != null)
        {
          m_webBrowser.Document.Encoding = m_docEncoding.WebName;
        }
        m_webBrowser.Document.Write(m_inMemoryDoc);

        // this sets the mode for RTL browsing
        m_webBrowser.Document.RightToLeft = CultureUtil.IsRightToLeft();
      }
    }

    /// <summary>
    /// Set the size of the message box window.
    /// </summary>
    /// <param name="width">Pixel width</param>
    /// <param name="height">Pixel height</param>
    internal void SetSize(int width, int height)
    {
      Rectangle workingArea = System.Windows.Forms.Screen.GetWorkingArea(this);

      // Example: a working area of 1000 by 800 pixels gives a maxWidth of 800 and a maxHeight of
      // 640, so a request of 500 by 900 becomes 500 by 640. Negative values become 0, though the
      // form's MinimumSize of 200 by 200 still bounds the final size.
      int maxHeight = (int)Math.Round(workingArea.Height * 0.8, 0);
      int maxWidth = (int)Math.Round(workingArea.Width * 0.8, 0);

      if (width > maxWidth)
      {
        width = maxWidth;
      }
      else if (width < 0)
      {
        width = 0;
      }

      if (height > maxHeight)
      {
        height = maxHeight;
      }
      else if (height < 0)
      {
        height = 0;
      }

      this.Size = new Size(width, height);
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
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
        this.m_webBrowser = new oracle.adf.client.windows.common_internal.browser.AdfdiWebBrowser();
        this.m_okButton = new System.Windows.Forms.Button();
        this.m_sepLine = new System.Windows.Forms.Label();
        this.m_helpLabel = new System.Windows.Forms.Label();
        this.SuspendLayout();
        // 
        // m_webBrowser
        // 
        this.m_webBrowser.AllowNavigation = false;
        this.m_webBrowser.AllowWebBrowserDrop = false;
        this.m_webBrowser.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
        this.m_webBrowser.IsWebBrowserContextMenuEnabled = false;
        this.m_webBrowser.Location = new System.Drawing.Point(0, 0);
        this.m_webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
        this.m_webBrowser.Name = "m_webBrowser";
        this.m_webBrowser.Size = new System.Drawing.Size(592, 539);
        this.m_webBrowser.TabIndex = 0;
        this.m_webBrowser.Url = new System.Uri("", System.UriKind.Relative);
        // 
        // m_okButton
        // 
        this.m_okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
        this.m_okButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.m_okButton.Location = new System.Drawing.Point(505, 556);
        this.m_okButton.Name = "m_okButton";
        this.m_okButton.Size = new System.Drawing.Size(75, 23);
        this.m_okButton.TabIndex = 1;
        this.m_okButton.Text = "OK";
        this.m_okButton.UseVisualStyleBackColor = true;
        // 
        // m_sepLine
        // 
        this.m_sepLine.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
        this.m_sepLine.BackColor = System.Drawing.SystemColors.ControlText;
        this.m_sepLine.Location = new System.Drawing.Point(0, 539);
        this.m_sepLine.Name = "m_sepLine";
        this.m_sepLine.Size = new System.Drawing.Size(600, 1);
        this.m_sepLine.TabIndex = 2;
        // 
        // m_helpLabel
        // 
        this.m_helpLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
        this.m_helpLabel.AutoEllipsis = true;
        this.m_helpLabel.Location = new System.Drawing.Point(12, 556);
        this.m_helpLabel.Name = "m_helpLabel";
        this.m_helpLabel.Size = new System.Drawing.Size(475, 23);
        this.m_helpLabel.TabIndex = 3;
        this.m_helpLabel.Text = "Click on each error to reveal additional information";
        // 
        // ErrorBrowserForm
        // 
        this.AccessibleRole = System.Windows.Forms.AccessibleRole.Dialog;
        this.AcceptButton = this.m_okButton;
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.BackColor = System.Drawing.SystemColors.Control;
        this.CancelButton = this.m_okButton;
        this.ClientSize = new System.Drawing.Size(592, 591);
        this.Controls.Add(this.m_helpLabel);
        this.Controls.Add(this.m_sepLine);
        this.Controls.Add(this.m_okButton);
        this.Controls.Add(this.m_webBrowser);
        this.MinimizeBox = false;
        this.MinimumSize = new System.Drawing.Size(200, 200);
        this.Name = "ErrorBrowserForm";
        this.ShowIcon = false;
        this.ShowInTaskbar = false;
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        this.ResumeLayout(false);
    }
    #endregion

    private string m_inMemoryDoc;
    private Encoding m_docEncoding;
    private System.ComponentModel.IContainer components;
    private Button m_okButton;
    private AdfdiWebBrowser m_webBrowser;
    private Label m_sepLine;
    private Label m_helpLabel;
  }
}
