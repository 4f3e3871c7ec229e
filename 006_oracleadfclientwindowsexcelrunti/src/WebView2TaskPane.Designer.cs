using Microsoft.Web.WebView2.WinForms;

namespace oracle.adf.client.windows.excel.runtime
{
    using Logger = oracle.adf.client.windows.common.logging.Logger;
    using System.Collections.Generic;
    using oracle.adf.client.windows.common;
    using oracle.adf.client.windows.common.ui;
    using System;
    using oracle.adf.client.windows.excel.runtime.worksheet;
    using System.Runtime;
    using oracle.adf.client.windows.common.browser;
    using System.Threading.Tasks;

    /// <summary>
    /// Represents a WebView2-based task pane as part of a worksheet document in a client application.
    /// </summary>
    [System.ComponentModel.ToolboxItem(false)]
    internal class WebView2TaskPane : BrowserTaskPane
    {
        /// <summary>
        /// Initializes a new instance of the WebView2TaskPane class.
        /// </summary>
        /// <param name="runtimeWorksheet">the worksheet context</param>
        /// <param name="id">the id of the task pane</param>
        internal WebView2TaskPane(RuntimeWorksheet runtimeWorksheet, string id)
        {
            Logger.CommonLogger.LogVerbose("entry - id: {0}", id);            
            InitializeComponent();
            TaskPaneId = id;
            this.RuntimeWorksheet = runtimeWorksheet;
            MsgUtils.ConfigureCulture(this);            
            this.WebView2Control.CoreWebView2InitializationCompleted += HandleWebView2Ready;
            this.WebView2Control.UserDataFolderName = ClientInfo.Instance.ProductShortName;                        
            
            // initialize the owner's context to avoid NullReferenceException if an async
            // WebView2 event is received before the Navigate method is called on this instance
            this.SetOwnerContext(null);

            Load += HandleTaskPaneLoaded;
            Logger.CommonLogger.LogVerbose("exit - id: {0}", this.TaskPaneId);
        }

        internal override void NavigateToUrl(string url)
        {
            Logger.CommonLogger.LogVerbose("entry: {0}", url);
            Uri uri = new Uri(url);
            if (!this.IsWebView2Initialized)
            {
                this.InitialUri = uri;
                Logger.CommonLogger.LogVerbose("exit, saving initial uri: {0} for display when ready", url);
                return;
            }

            Navigate(uri);
            Logger.CommonLogger.LogVerbose("exit: {0}", url);
        }

        internal override bool SupportsNavigation 
        { 
            get { return true; } 
        }

        private void Navigate(Uri uri)
        {
            Logger.CommonLogger.LogVerbose("entry: {0}", uri);

            // comment copied from DataFormatBrowser.Navigate:
            // fix 8239629 - This assumes that only top level forms will have cookies.
            this.SetOwnerContext(uri);

            Logger.CommonLogger.LogVerbose("Navigating in task pane to: {0}", uri);
            this.WebView2Control?.CoreWebView2?.Navigate(uri.AbsoluteUri);
            Logger.CommonLogger.LogVerbose("exit: {0}", uri);
        }

        private void HandleTaskPaneLoaded(object sender, EventArgs e)
        {
            SafeEventHandler.Invoke(async () =>
            {
                Logger.CommonLogger.LogVerbose("entry - id: {0}", this.TaskPaneId);

                // initialize WebView2 before doing any operations on CoreWebView2
                await this.WebView2Control.InitializeWebView2Async();

                List<Microsoft.Web.WebView2.Core.CoreWebView2Cookie> cookies
                    = ExcelController.CurrentController?.BindingContext.WebView2Cookies;
                if (cookies != null && cookies.Count > 0)
                {
                    Logger.CommonLogger.LogVerbose("Setting {0} WebView2 cookies for task pane", cookies.Count);
                    this.WebView2Control.AddOrUpdateCookies(cookies);
                }
                else
                {
                    Logger.CommonLogger.LogVerbose("No cookies in BindingContext, nothing to set into WebView2 control");
                }

                if (this.InitialUri != null)
                {
                    // set in NavigateToUrl if there's a request to show something to the user
                    // before the WebView2 initialized event fires.                    
                    Navigate(this.InitialUri);
                }

                Logger.CommonLogger.LogVerbose("exit - id: {0}", this.TaskPaneId);
            });
        }

        private void HandleWebView2Ready(object sender, Microsoft.Web.WebView2.Core.CoreWebView2InitializationCompletedEventArgs e)
        {
            SafeEventHandler.Invoke(() =>
            {
                Logger.CommonLogger.LogVerbose("entry: success: {0}, id: {1}", e.IsSuccess, this.TaskPaneId);
                if (e.IsSuccess)
                {                    
                    Logger.CommonLogger.LogVerbose("WebView2 is initialized. Initial uri: {0})", this.InitialUri);
                    this.IsWebView2Initialized = true;
                    WebView2Settings settings = new WebView2Settings()
                    {
                        AreDefaultContextMenusEnabled = true,
                        AreDevToolsEnabled = true,
                    };
                    this.WebView2Control.InitializeSettings(settings);
                }
                else
                {
                    Exception ex = e.InitializationException;

                    // fix 35690503 - throw if the WebView2 could not initialize, but not if the user closed the task pane
                    // (and the exception was thrown because the initialization timed out, since the container was
                    // removed from the task pane and thus some Invoke's were not run).
                    if(this.RuntimeWorksheet.IsTerminated ||
                        this.RuntimeWorksheet.Controller.IsTerminated ||
                        this.RuntimeWorksheet.Controller.TaskPaneManager?.IsTaskPaneAlive(
                            this.RuntimeWorksheet, this.TaskPaneId, this) != true)
                    {
                        Logger.CommonLogger.LogVerbose("Ignoring issue initializing WebView2 for Task Pane: {0} " +
                            "(already closed); {1} {2}", this.TaskPaneId, ex.GetType().Name, ex.Message);
                    }
                    else
                    {
                        throw new AdfdiException(
                            string.Format("Error attempting to initialize WebView2 task pane, id: {0}", this.TaskPaneId), 
                            e.InitializationException);
                    }
                }
                Logger.CommonLogger.LogVerbose("exit: id: {0}", this.TaskPaneId);
            });
        }

        private void SetOwnerContext(Uri uri)
        {
            this.WebView2Control?.SetOwnerContext(
                string.Format("TaskPane browser: {0}, uri: {1}, for: {2}", this.TaskPaneId, uri?.AbsoluteUri, this.RuntimeWorksheet.Worksheet));
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false</param>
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
            this.WebView2Control = new OracleWebView2();
            ((System.ComponentModel.ISupportInitialize)(this.WebView2Control)).BeginInit();
            this.SuspendLayout();
            // 
            // WebView2Control
            // 
            this.WebView2Control.CreationProperties = null;
            this.WebView2Control.Dock = System.Windows.Forms.DockStyle.Fill;
            this.WebView2Control.Location = new System.Drawing.Point(0, 0);
            this.WebView2Control.MinimumSize = new System.Drawing.Size(20, 20);
            this.WebView2Control.Name = "WebView2Control";
            this.WebView2Control.Size = new System.Drawing.Size(150, 150);
            this.WebView2Control.TabIndex = 0;
            this.WebView2Control.ZoomFactor = 1D;            
            // 
            // WebView2TaskPane
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.WebView2Control);
            this.Name = "WebView2TaskPane";
            ((System.ComponentModel.ISupportInitialize)(this.WebView2Control)).EndInit();
            this.ResumeLayout(false);

        }        

        #endregion

        private OracleWebView2 WebView2Control;
        private RuntimeWorksheet RuntimeWorksheet;        
        private bool IsWebView2Initialized = false;
        private Uri InitialUri = null;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
    }
}
