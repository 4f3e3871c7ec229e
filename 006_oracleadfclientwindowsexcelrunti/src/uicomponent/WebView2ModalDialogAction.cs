using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.browser;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.excel.runtime.automation;
using oracle.adf.client.windows.excel.runtime.res;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Security;
using System.Text;
using System.Threading.Tasks;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
    /// <summary>
    /// Supports the staging and use of a dialog for AD4DI modal-dialog actions
    /// such as upload/download, via WebView2 browser controls.
    /// </summary>
    internal sealed class WebView2ModalDialogAction : ModalDialogActionFormWrapper
    {
        //whether the dialog is closing  
        private bool IsDialogClosing = false;

        //whether the dialog has been resized to fit its contents
        private bool IsResized = false;

        //the page authors may provide a reserved div element with the following id
        //this allows them to close the browser window programmatically
        //the contents of the element determine whether the dialog is aborted or continued
        //if the close elements contents are not supplied, or are not ADFdi_Abort or ADFdi_Continue, the dialog remains open. i.e. the user closes the dialog using the standard UI controls.
        internal static readonly List<string> ReservedElementIds = new List<string>()
        {
            ReservedSpanTagClose,     //controls programmatic dialog closure
            ReservedSpanTagAbortUploadOnFailure,
            ReservedSpanTagUploadDownloadAfter,     //FP#21 performs download after upload
            ReservedSizingElementsTagId,   //controls resizing of the dialog
            ReservedSpanTagClose2,             
            ReservedSpanTagUploadDownloadAfter2

        };
        private const string ReservedSpanTagClose2 = "ADFDI_CloseWindow";
        private const string ReservedSpanTagUploadDownloadAfter2 = "ADFdi_DownloadAfterUpload";

        private WebView2Form BrowserForm = null;
        private bool m_disposed = false;
        //element id to value map that we save after the page fully loaded
        private Dictionary<string, string> ElementValues = new Dictionary<string, string>();

        /// <summary>
        /// default constructor
        /// </summary>
        internal WebView2ModalDialogAction(string title, int width, int height)
            : base(title, width, height)
        {
        }

        /// <summary>
        /// WebView2-specific browser form setup
        /// </summary>
        /// <param name="title">title</param>
        /// <param name="width">width</param>
        /// <param name="height">height</param>
        private protected override void InitBrowserForm(string title, int width, int height)
        {
            BrowserForm = new WebView2Form(ClientInfo.Instance.ProductShortName);
            BrowserFormTitle = title;
            if (BrowserFormTitle != null)
            {
                BrowserForm.Text = BrowserFormTitle;
            }

            WebView2Control.CoreWebView2InitializationCompleted += HandleWebView2Ready;
            BrowserForm.SetSize(width, height);
            SetOwnerContext(null);
        }

        /// <summary>
        /// finalizer
        /// </summary>
        ~WebView2ModalDialogAction()
        {
            Dispose(false);
        }

        /// <summary>
        /// browser form property
        /// </summary>
        internal override System.Windows.Forms.Form WebPageForm
        {
            get { return BrowserForm; }
        }

        /// <summary>
        /// Shows modal dialog after navigation to file URL
        /// </summary>
        /// <param name="url">package-relative URL</param>
        /// <param name="dialogActionPage">user-supplied modal-dialog-action JSP appended to the URL (If placeholder then assumes test mode)</param>
        internal override void ShowDialogWithUrl(string url, string dialogActionPage)
        {
            Logger.CommonLogger.LogVerbose("navigating to URL: {0}", url);
            SetOwnerContext(url);

            //Optional element used by automation tools to identify our modal dialog.
            //Set default in case the java does does not provide this id.
            DialogAutomationId = "/placeholder".Equals(dialogActionPage)
                ? "_adfdi_mdlp_dialog_automation_id"
                : dialogActionPage;

            try
            {
                Uri uri = new Uri(url);
                BrowserForm.ShowAndNavigate(uri, ParentWindow.GetInstance);
            }
            catch (UriFormatException e)
            {
                throw new RTErrors.InvalidUrlException(e, url);
            }

            HeadlessTasksManager.Instance.ClearPageHeadlessTasks(DialogAutomationId);
        }

        #region raw properties

        //whether the browser form is indicating that we should continue on modal-dialog-action close
        public override bool Continue
        {
            get
            {
                string spanText;
                return (ElementValues.TryGetValue(ReservedSpanTagClose, out spanText) && String.Equals(spanText, ReservedSpanValContinue, StringComparison.OrdinalIgnoreCase));
            }
        }

        //dialog elements map
        public override Hashtable DialogValuesMap
        {
            get
            {
                var valMap = new Hashtable(ElementValues.Count);
                foreach (var pair in ElementValues)
                {
                    var key = pair.Key;
                    var val = pair.Value;

                    if(val == null)
                    {
                        Logger.CommonLogger.LogVerbose("skipping element with null/empty value, id: {0}", key);
                        continue;
                    }

                    Logger.CommonLogger.LogVerbose("adding element with id: {0}, value: {1}", key, val);
                    valMap[key] = val.ToLowerInvariant();
                }
                return valMap;
            }
        }

        #endregion

        #region handlers 

        //record for event logging purposes
        private class EventInfo
        {
            internal ulong NavId;
            internal Uri Uri;

            internal EventInfo(ulong navId, Uri uri)
            {
                NavId = navId;
                Uri = uri;
            }
            public override string ToString()
            {
                return string.Format("{0} {1}", NavId, Uri);
            }
        }

        //logic executed after file content has been loaded
        private async Task ProcessDOMLoadedAsync(EventInfo info)
        {
            Logger.CommonLogger.LogVerbose("entry: {0}", info);

            if (IsDialogClosing)
            {
                Logger.CommonLogger.LogVerbose("exit: {0} dialog is already closing", info);
                return;
            }

            string title = WebView2Control.CoreWebView2?.DocumentTitle;
            Logger.CommonLogger.LogVerbose("page title: {0}", title);
            if (BrowserFormTitle == null)
            {
                // if the actual title is unspecified, take it from the htm file
                BrowserForm.Text = title;
            }
            
            Logger.CommonLogger.LogVerbose("About to call {0} from {1}", "GetDomElementsInnerHtmlAsync", nameof(ProcessDOMLoadedAsync));
            var valuesMap = await (WebView2Control.GetDomElementsInnerHtmlAsync(ReservedElementIds));

            if (IsDialogClosing)
            {
                Logger.CommonLogger.LogVerbose("exit: {0}, page title: {1} - before setting ElementValues - dialog closing", info, title);
                return;
            }

            ElementValues = valuesMap;
            NormalizeElementIds(nameof(ProcessDOMLoadedAsync));

            string closeSpanText;
            if (!ElementValues.TryGetValue(ReservedSpanTagClose, out closeSpanText))
            {
                Logger.CommonLogger.LogVerbose("exit: did not find element with id: {0} (or {1}) {2}", ReservedSpanTagClose, ReservedSpanTagClose2, info);
                return;
            }

            if (IsContinueOrAbort(closeSpanText))
            {
                IsDialogClosing = true;
                Logger.CommonLogger.LogVerbose("closing browser form: close element has: {0} {1}", closeSpanText, info);
                BrowserForm.Close();
                Logger.CommonLogger.LogVerbose("exit: closed browser form: {0}", info);
            }
            else
            {
                Logger.CommonLogger.LogVerbose("exit: leaving browser form open, close element value: {0} {1}", closeSpanText, info);
            }
        }

        //logic executed after file navigation has been completed
        private async Task ProcessNavCompletedAsync(EventInfo info)
        {
            Logger.CommonLogger.LogVerbose("entry: {0}", info);

            if (IsDialogClosing)
            {
                Logger.CommonLogger.LogVerbose("exit: {0} - dialog closing", info);
                return;
            }

            //some elements e.g. size elements, may not become available until after all navigation is completed
            //thus we call GetDomElementsInnerHtmlAsync() maybe twice 
            Logger.CommonLogger.LogVerbose("About to call {0} from {1}", "GetDomElementsInnerHtmlAsync", nameof(ProcessNavCompletedAsync));
            var valuesMap = await (WebView2Control.GetDomElementsInnerHtmlAsync(ReservedElementIds));
            if (IsDialogClosing)
            {
                Logger.CommonLogger.LogVerbose("exit: {0}, before setting ElementValues - dialog closing", info);
                return;
            }

            ElementValues = valuesMap;
            NormalizeElementIds(nameof(ProcessNavCompletedAsync));
            await ResizeToFitAsync(info);

            PerformHeadlessTasks();
            Logger.CommonLogger.LogVerbose("exit: {0}", info);
        }

        //tests whether dialog should be continued
        private static bool IsContinueOrAbort(string closeSpanText)
        {
            Logger.CommonLogger.LogVerbose("close element value: {0}", closeSpanText);
            return string.Equals(closeSpanText, ReservedSpanValContinue, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(closeSpanText, ReservedSpanValAbort, StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        #region helper methods

        /// <summary>
        /// Called by base class
        /// </summary>
        /// <param name="disposing">whether disposing</param>
        private protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (m_disposed)
                return;

            if (disposing && BrowserForm != null)
            {
                BrowserForm.Dispose();
                BrowserForm = null;
            }

            // indicate disposal
            m_disposed = true;
        }

        /// <summary>
        /// Register for various events
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event args</param>
        private void HandleWebView2Ready(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {

            SafeEventHandler.Invoke(() =>
            { 
                Logger.CommonLogger.LogVerbose("entry, success: {0}", e.IsSuccess);

                if (e.IsSuccess)
                {
                    WebView2Control.CoreWebView2.DOMContentLoaded += HandleDOMContentLoaded;
                    WebView2Control.NavigationCompleted += HandleNavigationCompleted;

                    WebView2Settings settings = new WebView2Settings()
                    {
                        AreDefaultContextMenusEnabled = true,
                        AreDevToolsEnabled = true
                    };
                    WebView2Control.InitializeSettings(settings);
                    List<CoreWebView2Cookie> cookies = ExcelController.CurrentController?.BindingContext.WebView2Cookies;
                    if (cookies != null)
                    {
                        WebView2Control.AddOrUpdateCookies(cookies);
                    }
                    else
                    {
                        Logger.CommonLogger.LogVerbose("No cookies in BindingContext, nothing to set into WebView2 control");
                    }
                }
                else
                {
                    throw new AdfdiException("Error attempting to initialize WebView2 for dialog action", e.InitializationException);
                }

                Logger.CommonLogger.LogVerbose("exit");
            });
        }

        /// <summary>
        /// handles DOMContentLoaded event
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">event args</param>
        private async void HandleDOMContentLoaded(Object sender, CoreWebView2DOMContentLoadedEventArgs e)
        {
            try
            {
                var info = new EventInfo(e.NavigationId, WebView2Control.Source);
                Logger.CommonLogger.LogVerbose("entry {0}", info);
                await ProcessDOMLoadedAsync(info);
                Logger.CommonLogger.LogVerbose("exit {0}", info);
            }
            catch (Exception exc)
            {
                try
                {
                    Logger.CommonLogger.LogError(exc, "Exception in HandleDOMContentLoaded");
                }
                catch (System.Exception) { }
            }
        }

        /// <summary>
        /// handles NavigationCompleted event
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">event args</param>
        private async void HandleNavigationCompleted(Object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            try
            {
                var info = new EventInfo(e.NavigationId, WebView2Control.Source);
                Logger.CommonLogger.LogVerbose("entry: {0}", info);

                if (e.IsSuccess)
                {
                    if (!BrowserForm.Visible)
                    {
                        Logger.CommonLogger.LogVerbose("exit: browser form is already closed, {0}", info);
                        return;
                    }
                    await ProcessNavCompletedAsync(info);
                    Logger.CommonLogger.LogVerbose("exit: {0}", info);
                }
                else
                {
                    Logger.CommonLogger.LogVerbose("Navigation in WebView2 browser failed. Status: {0}, info: {1}", e.WebErrorStatus, info);
                }
            }
            catch (Exception exc)
            {
                try
                {
                    Logger.CommonLogger.LogError(exc, "Exception in HandleNavigationCompleted");
                }
                catch (System.Exception) { }
            }
        }

        /// <summary>
        /// Execute automation actions tied to dialog id.
        /// In Headless mode this is a call chain entry point.
        /// </summary>
        private void PerformHeadlessTasks()
        {
            if (!ClientInfo.Instance.Headless.Enabled)
                return;

            if(BrowserForm.Visible)
            {
                // Execute actions tied to this dialog id
                HeadlessTasksManager.Instance.PerformTasks(DialogAutomationId, BrowserForm);

                // Remove the actions because iFrames may update, and this may occur
                // after ui automation takes place.
                HeadlessTasksManager.Instance.ClearPageHeadlessTasks(DialogAutomationId);
            }
            else
            {
                Logger.CommonLogger.LogVerbose("Skipped PerformTasks since browser is not visible.");
            }
        }

        /// <summary>
        /// resizes dialog to fit its contents post navigation, if ReservedSizingElementsTagId present in page
        /// </summary>
        /// <param name="info">info</param>
        private async Task ResizeToFitAsync(EventInfo info)
        {
            Logger.CommonLogger.LogVerbose("entry: {0}", info);
            if (!ShouldResizeToFit || IsResized)
            {
                Logger.CommonLogger.LogVerbose("exit: no-op {0}", info);
                return;
            }

            string ids;
            if(!ElementValues.TryGetValue(ReservedSizingElementsTagId, out ids) || String.IsNullOrWhiteSpace(ids))
            {
                Logger.CommonLogger.LogVerbose("exit - no sizing element {0}", info);
                return;
            }

            try
            {
                var idsList = new List<string>(ids.Trim().Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries));
                var sizesList = await (WebView2Control.GetDomElementsClientSizesAsync(idsList));
                int totalHeight = 0;
                int maxWidth = 0;

                foreach (Size sizeObj in sizesList)
                {
                    if (sizeObj.Width > maxWidth)
                        maxWidth = sizeObj.Width;
                    totalHeight += sizeObj.Height;
                }

                //we request enough size for the client (not including the window chrome)
                var totalSize = new Size(maxWidth, totalHeight);
                Logger.CommonLogger.LogVerbose("current browser window (total) size: {0} {1}", BrowserForm.Size, info);

                //we don't want to shrink the window, thus we resize only if required
                Size currentClientSize = BrowserForm.ClientSize;
                if (totalSize.Width > currentClientSize.Width || totalSize.Height > currentClientSize.Height)
                {
                    totalSize = new Size(Math.Max(totalSize.Width, currentClientSize.Width), Math.Max(totalSize.Height, currentClientSize.Height));
                    BrowserForm.ClientSize = totalSize;
                    Logger.CommonLogger.LogVerbose("resized browser window with old client size: {0}, to new client size: {1} (total size: {2}) {3}",
                        currentClientSize, totalSize, BrowserForm.Size, info);
                }
                else
                {
                    Logger.CommonLogger.LogVerbose("browser window size: {0} already at required client size: {1} {2}", currentClientSize, totalSize, info);
                }

                IsResized = true;
            }
            catch (Exception e)
            {
                Logger.CommonLogger.LogVerbose("unable to resize browser window: {0} {1} for: {2}", e.GetType().Name, e.Message, info);
            }
        }
        #endregion helper methods

        private void NormalizeElementIds(string context)
        {
            Logger.CommonLogger.LogVerbose("entry: context: {0}", context);

            // If "ADFDI_CloseWindow" found instead of "ADFdi_CloseWindow" remove it and replace with "ADFdi_CloseWindow"
            string closeVal;
            if (ElementValues.TryGetValue(ReservedSpanTagClose2, out closeVal))
            {
                ElementValues.Remove(ReservedSpanTagClose2);
                if (!ElementValues.ContainsKey(ReservedSpanTagClose))
                {
                    ElementValues.Add(ReservedSpanTagClose, closeVal);
                }
            }

            // If "ADFdi_DownloadAfterUpload" found instead of "ADFdi_DownLoadAfterUpload"
            // remove it and replace with "ADFdi_DownLoadAfterUpload"
            string downloadAfterVal;
            if (ElementValues.TryGetValue(ReservedSpanTagUploadDownloadAfter2, out downloadAfterVal))
            {
                Logger.CommonLogger.LogVerbose("{0} Found: {1}={2}", context, ReservedSpanTagUploadDownloadAfter2, downloadAfterVal);
                ElementValues.Remove(ReservedSpanTagUploadDownloadAfter2);
                Logger.CommonLogger.LogVerbose("{0} Removed: {1}", context, ReservedSpanTagUploadDownloadAfter2);
                if (!ElementValues.ContainsKey(ReservedSpanTagUploadDownloadAfter))
                {
                    ElementValues.Add(ReservedSpanTagUploadDownloadAfter, downloadAfterVal);
                    Logger.CommonLogger.LogVerbose("{0} Added: {1}={2}", context, ReservedSpanTagUploadDownloadAfter, downloadAfterVal);
                }
            }

            LogElementValues(context);
            Logger.CommonLogger.LogVerbose("exit: context: {0}", context);
        }

        private void LogElementValues(string context)
        {
            if (Logger.CommonLogger.IsVerbose)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("ElementValues: from " + context);
                foreach (var pair in ElementValues)
                {
                    sb.AppendLine(pair.Key + "=" + pair.Value);
                }
                Logger.CommonLogger.LogVerbose(sb.ToString());
            }
        }

        /// <summary>
        /// Note that the automation framework will inspect this context when required
        /// </summary>
        /// <param name="url">url</param>
        private void SetOwnerContext(string url)
        {
            BrowserForm.SetOwnerContext("WebView2ModalDialogAction: " + BrowserFormTitle +  ", url: " + url);
        }

        /// <summary>
        /// Control property accessor
        /// </summary>
#pragma warning disable SCS0012 // Web view may subject to cross-site scripting attack
        private OracleWebView2 WebView2Control
        {
            get { return BrowserForm.WebView2Control; }
        }
#pragma warning restore SCS0012 // Web view may subject to cross-site scripting attack
    }
}
