/*
 * Shows status and error HTML in a task pane through an embedded WebView2 browser. The constructor
 * builds the control, subscribes to the browser's initialization-completed event and to the pane's
 * Load event. Until that event reports success, SetContents only keeps the latest document. On
 * Load, HandleTaskPaneLoaded starts the browser and then replays the kept document.
 * HandleWebView2Ready marks the browser ready and turns off its menus, dev tools, status bar and
 * script dialogs, or handles a start-up failure. The browser's owner-context label always carries
 * the size of the last document, or -1 when there is none.
 */
using System;
using System.Threading.Tasks;

namespace oracle.adf.client.windows.excel.runtime
{
    using oracle.adf.client.windows.excel.runtime.worksheet;
    using common;
    using common.browser;
    using common.logging;
    using common.ui;

    using Microsoft.Web.WebView2.Core;

    /// <summary>
    /// WebView2-based Error/Status Viewer Task Pane
    /// </summary>
    internal class WebView2StatusViewer : StatusViewerTaskPane
    {
        internal WebView2StatusViewer(RuntimeWorksheet rtWorksheet)
        {
            Logger.CommonLogger.LogVerbose("entry");

            InitializeComponent();
            MsgUtils.ConfigureCulture(this);
            // Set after initialization; references the Task Pane as required
            RuntimeWorksheet = rtWorksheet;
            // Hook events needed; note form must contain the WEbView2 before this is done  (since loading the WebView may come after the tab is ready)
            HookEvents();
            // Subscribed before Load is hooked, so the handler is in place before
            // HandleTaskPaneLoaded can start initialization.
            WebView2Control.CoreWebView2InitializationCompleted += HandleWebView2Ready;
            WebView2Control.UserDataFolderName = ClientInfo.Instance.ProductShortName;
            // A size of -1 marks that no document has been set yet, the same value RenderHtml uses
            // for null content.
            SetOwnerContext(-1);
            Load += HandleTaskPaneLoaded;
            // Runs while IsWebView2Initialized is still false, so any document that reaches
            // SetContents from here is only stored, not rendered.
            UpdateErrors();

            Logger.CommonLogger.LogVerbose("exit");
        }

        internal void SuspendRendering()
        {
            // The null-conditional makes the call do nothing if the browser control has not been
            // created.
            this.WebView2Control?.Hide();
        }

        internal void ResumeRendering()
        {
            this.WebView2Control?.Show();
        }

        #region Protected Members

        /// <summary>
        /// Set to true only by a successful initialization event and never reset afterwards.
        /// </summary>
        private bool IsWebView2Initialized;
        /// <summary>
        /// Holds just one document. Each call before readiness overwrites it, and a null document
        /// stored here means nothing is replayed.
        /// </summary>
        private string InitialHtmlContent;

        private protected override void SetContents(string doc)
        {
            Logger.CommonLogger.LogVerbose("entry in Status Viewer");

            // Before the browser is ready the last write wins. For example, calls with documents
            // of 100, 250 and 80 characters leave only the 80-character one for replay.
            if (!IsWebView2Initialized)
            {
                InitialHtmlContent = doc;
                Logger.CommonLogger.LogVerbose("exit, saving initial html content for display when ready (size: {0})", doc?.Length);

                // Don't bother to enqueue content (the first time) - it just confuses things given N inflight steps
                return;
            }
            RenderHtml(doc);
            Logger.CommonLogger.LogVerbose("exit in Status Viewer");
        }

        private void RenderHtml(string html)
        {
            Logger.CommonLogger.LogVerbose("entry");
            if (html != null)
            {
                Logger.CommonLogger.LogVerbose("Setting HTML content into WebView2 (size: {0})...", html.Length);
                // For a 1234-character document the label becomes "WebView2StatusViewer: (1234)
                // for: " followed by the worksheet.
                SetOwnerContext(html.Length);

                // If the core browser is missing, the document is logged and dropped here rather
                // than kept for later.
                if (WebView2Control?.CoreWebView2 != null)
                {
                    WebView2Control.CoreWebView2.NavigateToString(html);
                }
                else
                {
                    Logger.CommonLogger.LogInfo("Skipped setting HTML content - WebView2Control.CoreWebView2 is null/not ready (size: {0})", html.Length);
                }
            }
            else
            {
                Logger.CommonLogger.LogVerbose("Not setting HTML content into WebView2 (content is null)");
                SetOwnerContext(-1);
            }
            Logger.CommonLogger.LogVerbose("exit");
        }

        private void HandleTaskPaneLoaded(object sender, EventArgs e)
        {
            SafeEventHandler.Invoke(async () =>
            {
                Logger.CommonLogger.LogVerbose("entry in: {0}", TaskPaneId);

                // Awaited inside the delegate, so the stored document is rendered only after
                // initialization returns.
                await WebView2Control.InitializeWebView2Async(); // do NOT pass environment (we use a central env)
                // To workaround limitations with the Task Pane, we first show the window, render, then hide...)
                if (InitialHtmlContent != null)
                {
                    Logger.CommonLogger.LogVerbose("Rendering HTML content in Status Viewer {0}", TaskPaneId);
                    this.WebView2Control.Visible = false;
                    this.WebView2Control.Visible = true;
                    // InitialHtmlContent is not cleared after this, so the field keeps the
                    // replayed document.
                    RenderHtml(InitialHtmlContent);
                }

                Logger.CommonLogger.LogVerbose("exit in: {0}", TaskPaneId);
            });
        }


        private void HandleWebView2Ready(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            SafeEventHandler.Invoke(() =>
            {
                Logger.CommonLogger.LogVerbose("entry in Status Viewer, success: {0}", e.IsSuccess);
                if (e.IsSuccess)
                {
                    // Describes the stored document for the log, for example "true (512)", or
                    // "false" when it is null or whitespace.
                    var initialHasContent = string.IsNullOrWhiteSpace(InitialHtmlContent) ? "false" : $"true ({InitialHtmlContent.Length})";
                    Logger.CommonLogger.LogVerbose("WebView2 is initialized: {0}, have initial content: {1}", IsWebView2Initialized, initialHasContent);
                    // Set after the log line, so that line shows the value from before this event.
                    this.IsWebView2Initialized = true;

                    var browserSettings = new WebView2Settings
                    {
                        AreDefaultContextMenusEnabled = false,
                        AreDevToolsEnabled            = false,
                        IsStatusBarEnabled            = false,
                        AreDefaultScriptDialogsEnabled = false,
                    };
                    WebView2Control.InitializeSettings(browserSettings);
                }
                else
                {
                    var exception = e.InitializationException;
                    // Any one of these means the pane is closing: the worksheet is terminated, the
                    // controller is terminated, or the pane is not alive. A missing
                    // TaskPaneManager gives null, which also counts as not alive.
                    if (RuntimeWorksheet.IsTerminated ||
                        RuntimeWorksheet.Controller.IsTerminated ||
                        RuntimeWorksheet.Controller.TaskPaneManager?.IsTaskPaneAlive(RuntimeWorksheet, TaskPaneId, this) != true)
                    {
                        // If we are already closing do not warn about issues initializing
                        Logger.CommonLogger.LogVerbose("Ignoring issue initializing WebView2 for Status Viewer (already closed); {0} {1}", exception.GetType().Name, exception.Message);
                    }
                    else
                    {
                        // Keeps the browser's initialization exception as the inner exception.
                        throw new AdfdiException("Error attempting to initialize WebView2 for Status Viewer", exception);
                    }
                }
                Logger.CommonLogger.LogVerbose("exit in Status Viewer");
            });
        }

        /// <summary>
        /// docSize is the document length in characters, or -1 when there is no document.
        /// </summary>
        private void SetOwnerContext(int docSize)
        { 
            WebView2Control?.SetOwnerContext($"{nameof(WebView2StatusViewer)}: ({docSize}) for: {RuntimeWorksheet.Worksheet}");
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only the designer container is disposed here. WebView2Control sits in Controls, so
            // the base Control disposal covers it.
            if (disposing)
            {
                components?.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        private OracleWebView2 WebView2Control;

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
            this.WebView2Control.Dock = System.Windows.Forms.DockStyle.Fill;
            this.WebView2Control.Location = new System.Drawing.Point(0, 0);
            this.WebView2Control.MinimumSize = new System.Drawing.Size(20, 20);
            this.WebView2Control.Name = "WebView2Control";
            this.WebView2Control.Size = new System.Drawing.Size(150, 150);
            this.WebView2Control.TabIndex = 1;
            // 
            // WebView2StatusViewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.WebView2Control);
            this.Name = "WebView2StatusViewer";
            ((System.ComponentModel.ISupportInitialize)(this.WebView2Control)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
