/*
 * Shows an HTML error document in a modal dialog built around a WebView2 control, with an OK
 * button and a help label under a one-pixel separator. The constructor caches the HTML and
 * attaches the handlers. On form load, HandleFormLoaded awaits the control's initialization and
 * then navigates to the cached HTML. HandleCoreWebView2Ready, raised when initialization
 * completes, turns off browser features and, only in headless runs, attaches
 * HandleNavigationCompleted. That handler clicks the accept button and records that the dialog was
 * shown. SetSize limits the window to the monitor's working area and moves the bottom controls
 * back into view.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.browser;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.excel.runtime.res;
using Microsoft.Web.WebView2.Core;
using System.Drawing.Text;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
  /// <summary>
  /// This form brings up a modal pane for all of ADFdi errors.
  /// </summary>
  internal sealed class WebView2ErrorForm : AdfdiForm
  {
    #region Private Member Variables

    /// <summary>
    /// Set once by the constructor and read only after WebView2 initialization; null means nothing
    /// is rendered.
    /// </summary>
    private string HtmlDoc;

    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Button m_okButton;
    private oracle.adf.client.windows.common.browser.OracleWebView2 WebView2Control;
    private System.Windows.Forms.Label m_sepLine;
    private System.Windows.Forms.Label m_helpLabel;

    #endregion

    #region Internal constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="WebView2ErrorForm"/> class.
    /// </summary>
    /// <param name="htmlDoc">The HTML document to render in the control.</param>
    /// <param name="hasDetails">Indicates if there is details messages in the progress dialog.</param>
    /// <param name="resourceManager">The runtime resource manager.</param>
    internal WebView2ErrorForm(string htmlDoc, bool hasDetails, RuntimeResourceManager resourceManager)
    {
      Logger.CommonLogger.LogVerbose("entry");
      InitializeComponent();

      MsgUtils.ConfigureCulture(this);
      MsgUtils.SetOkCancelButtonText(this.m_okButton, null);

      // cache it to render after initialization
      this.HtmlDoc = htmlDoc;

      // have the WebView2 Control call us back
      this.WebView2Control.CoreWebView2InitializationCompleted += HandleCoreWebView2Ready;

      // add an application specific data folder for the user data
      this.WebView2Control.UserDataFolderName = ClientInfo.Instance.ProductShortName;
      // Both handlers are attached in the constructor, so the initialization handler is already in
      // place when HandleFormLoaded starts initializing the control.
      this.Load += (HandleFormLoaded);

      if (hasDetails) {
        // Without details, the label is blanked instead of keeping its designer text.
        this.m_helpLabel.Text = resourceManager.GetOverride("MESSAGE_DETAILS_HELP_LABEL");
      } else {
        this.m_helpLabel.Text = string.Empty;
      }        
      // HeadlessAutoClose has an empty body; in headless runs the dialog is dismissed by
      // HandleNavigationCompleted.
      this.AutoCloseActionOverride = HeadlessAutoClose;

      Logger.CommonLogger.LogVerbose("exit");
    }

    #endregion

    #region Event Handlers

    private void HandleFormLoaded(object sender, EventArgs e)
    {
      // The async lambda awaits initialization before navigating, so NavigateToString is only
      // called on an initialized control.
      SafeEventHandler.Invoke(async () =>
      {
        Logger.CommonLogger.LogVerbose("entry in: {0}", this);
        await this.WebView2Control.InitializeWebView2Async();

        // only if it is non-null render, some form jobs use this
        if (HtmlDoc != null)
        {
          Logger.CommonLogger.LogVerbose("Rendering HTML content in error dialog: {0}", this);
          // A null HtmlDoc leaves the control blank.
          WebView2Control.NavigateToString(HtmlDoc);  
        }

        Logger.CommonLogger.LogVerbose("exit in: {0}", this);
      });
    }

    /// <summary>
    /// WebView2 has initialized we can safely use it now
    /// </summary>
    /// <param name="sender">the control that fired the event</param>
    /// <param name="e">the arguments for the event</param>
    private void HandleCoreWebView2Ready(object sender, CoreWebView2InitializationCompletedEventArgs e)
    { 
      SafeEventHandler.Invoke(() =>
      {
        Logger.CommonLogger.LogVerbose("entry: {0} success: {1}", this, e.IsSuccess);

        // if it is successful, initialize and show the dialog
        if (e.IsSuccess)
        {
          // disable all the context menus and other uses of the WebView2
          WebView2Settings settings = new WebView2Settings()
                                                        {
                                                          AreDefaultContextMenusEnabled = false,
                                                          AreDevToolsEnabled = false,
                                                          IsStatusBarEnabled = false,
                                                          AreDefaultScriptDialogsEnabled = false
                                                        };

          // Settings are applied only on success, since the underlying CoreWebView2 exists only
          // after initialization succeeds.
          WebView2Control.InitializeSettings(settings);

          // only autoclose when running headless
          if (ClientInfo.Instance.Headless.Enabled)
          {
            // The auto-close hook is attached only on success; after a failed initialization the
            // exception below is thrown and no auto-close is set up.
            WebView2Control.NavigationCompleted += HandleNavigationCompleted;
          }
        }
        else
        {
          throw new AdfdiException(string.Format("Error attempting to initialize WebView2 in: {0}", this), e.InitializationException);
        }

        Logger.CommonLogger.LogVerbose("exit: {0}", this);
      });
    }

    #endregion

    #region Internal methods

    /// <summary>
    /// Sets the size as desired by the user, but constrains it to 80% of the current monitor if that size is too big.
    /// </summary>
    /// <param name="width">desired width</param>
    /// <param name="height">desired height</param>
    internal void SetSize(int width, int height)
    {
      // The working area is that of the monitor holding this form and excludes taskbars, so the
      // 80% cap is per monitor.
      Rectangle rect = Screen.GetWorkingArea(this);

      // set the target window size to 80% of the current monitor real estate
      int maxHeight = (int)Math.Round(rect.Height * 0.8d, 0);
      int maxWidth = (int)Math.Round(rect.Width * 0.8d, 0);

      // Example: on a 1920x1040 working area the caps are 1536 and 832, so a request of 2000x500
      // becomes 1536x500; negative values become 0, which the form's 200x200 MinimumSize then
      // raises.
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

      Size = new Size(width, height);

      // reposition the buttons with respect to the new size
      if ((m_okButton.Bottom > ClientSize.Height) || (m_helpLabel.Bottom > ClientSize.Height))
      {
        // use the larger height control to calculate the adjustment
        int controlHeight = Math.Max(m_okButton.Height, m_helpLabel.Height);
        // adjust centres the taller control in the gap below the separator, for example a client
        // height of 300, separator bottom 260 and control height 23 give (40 - 23) / 2 = 8;
        // Math.Max keeps it from going negative.
        int adjust = Math.Max(0, ((ClientSize.Height - m_sepLine.Bottom) - controlHeight) / 2);

        // move the buttons to the new position
        m_okButton.Location = new Point(m_okButton.Left, m_sepLine.Bottom + adjust);
        m_helpLabel.Location = new Point(m_helpLabel.Left, m_sepLine.Bottom + adjust);
      }
    }

    /// <summary>
    /// Sets the owner context of the window that handles Office messages.
    /// </summary>
    /// <param name="ownerContext">The owner context.</param>
    internal void SetOwnerContext(string ownerContext)
    {
      WebView2Control?.SetOwnerContext(ownerContext);
    }
    #endregion

    /// <summary>
    /// Override converts the form to a friendly string for debugging. 
    /// </summary>
    /// <returns>the form by name, WebView2ErrorForm if the name is unavailable</returns>
    public override string ToString()
    {
      // The log lines in this form print it through {0}; an empty or blank title falls back to the
      // type name.
      if (string.IsNullOrWhiteSpace(this.Text))
      {
        return this.GetType().Name;
      }
      else
      {
        return this.Text;
      }
    }

    private void HeadlessAutoClose() { }

    /// <summary>
    /// This logic only applies when running headless, when the dialog renders this hook will
    /// click the OK button and persist the fact that the dialog has been shown. This mechanism can
    /// then be used to programmatically check for this dialog.
    /// </summary>
    /// <param name="sender">the control that fired the event</param>
    /// <param name="e">the arguments for the event</param>
    private void HandleNavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
    {
      SafeEventHandler.Invoke(() =>
      {
        Logger.CommonLogger.LogVerbose("entry: {0}", this);

        // Headless mode is checked again here; unsubscribing first keeps later navigations in the
        // same control from repeating the auto-close.
        if (ClientInfo.Instance.Headless.Enabled)
        {
          // since we have rendered the content, invoke the OK function
          WebView2Control.NavigationCompleted -= HandleNavigationCompleted;
          Thread.Sleep(250);
          Logger.CommonLogger.LogVerbose("Performing auto-close by clicking Accept button");
          // AcceptButton is m_okButton, whose DialogResult is Cancel, so the modal dialog closes
          // with DialogResult.Cancel.
          AcceptButton?.PerformClick();
          // The flag is set after the click, so it also records dialogs that have already closed.
          ClientInfo.Instance.Headless.Properties.Set("ErrorBrowserFormShown", "true");
        }

        Logger.CommonLogger.LogVerbose("exit: {0}", this);
      });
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
    /// Designer layout with a 592x591 client area: the browser fills the top 539 pixels, the
    /// separator sits at 539, and the OK button and help label share a row at 556, all anchored to
    /// follow resizing; m_okButton is both AcceptButton and CancelButton, so Enter and Escape both
    /// close the dialog.
    /// </summary>
    private void InitializeComponent()
    {
      this.WebView2Control = new oracle.adf.client.windows.common.browser.OracleWebView2();
      ((System.ComponentModel.ISupportInitialize)(this.WebView2Control)).BeginInit();
      this.m_okButton = new System.Windows.Forms.Button();
      this.m_sepLine = new System.Windows.Forms.Label();
      this.m_helpLabel = new System.Windows.Forms.Label();
      this.SuspendLayout();
      // 
      // WebView2Control
      // 
      this.WebView2Control.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right);
      this.WebView2Control.Location = new System.Drawing.Point(0, 0);
      this.WebView2Control.MinimumSize = new System.Drawing.Size(20, 20);
      this.WebView2Control.Name = "WebView2Control";
      this.WebView2Control.Size = new System.Drawing.Size(592, 539);
      this.WebView2Control.TabIndex = 0;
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
      // WebView2ErrorForm
      // 
      this.AcceptButton = this.m_okButton;
      this.AccessibleRole = System.Windows.Forms.AccessibleRole.Dialog;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.BackColor = System.Drawing.SystemColors.Control;
      this.CancelButton = this.m_okButton;
      this.ClientSize = new System.Drawing.Size(592, 591);
      this.Controls.Add(this.m_helpLabel);
      this.Controls.Add(this.m_sepLine);
      this.Controls.Add(this.m_okButton);
      this.Controls.Add(this.WebView2Control);
      this.MinimizeBox = false;
      this.MinimumSize = new System.Drawing.Size(200, 200);
      this.Name = "WebView2ErrorForm";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      ((System.ComponentModel.ISupportInitialize)(this.WebView2Control)).EndInit();
      this.ResumeLayout(false);

    }
  }
}
