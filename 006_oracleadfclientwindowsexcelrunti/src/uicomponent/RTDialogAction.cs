/*
 * Opens a web page for an action set, either in a modal browser dialog or in a task pane, and
 * reports whether the action set should continue. Invoke calls ShowDialog, which builds the URL
 * with CreateURL, may sync the model first through DoTamperCheckIfNeeded, and then shows the page
 * for the configured target. Pages without an http, https or file prefix are treated as paths
 * inside the web application and combined with its root URL, encoded first when the frame is
 * shared. After a modal dialog the form's values are saved on the action set.
 */
using System;
using System.Diagnostics;
using oracle.adf.client.windows.common.internet;
using oracle.adf.client.windows.excel.common.compdef;
using oracle.adf.client.windows.excel.runtime.expression;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.excel.common;

using System.Windows.Forms;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.common.ui;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
    internal sealed class RTDialogAction : oracle.adf.client.windows.excel.runtime.uicomponent.RTAction
    {
        /// <summary>
        /// Created only when the dialog has a non-empty title; otherwise it stays null and each
        /// target picks its own fallback title.
        /// </summary>
        private RTLabelExpression m_dialogTitleExpression = null;

        public RTDialogAction(DIWorksheet diSheet,
                              Dialog dialog, RTActionCollection parent)
            : base(diSheet, dialog, parent)
        {
            if (dialog != null)
            {
                m_dialogTitleExpression = (dialog.Title != null && !String.IsNullOrEmpty(dialog.Title.Value))
                                              ? new RTLabelExpression(diSheet, this, dialog.Title)
                                              : null;
                if (m_dialogTitleExpression != null)
                    m_dialogTitleExpression.PropertyName = "Actions.Dialog.Title";

            }
        }

        /// <summary>
        /// A cancelled dialog aborts the action set. A completed one that showed a web application
        /// page sets NeedsSyncModel, so the action set syncs the model. PostDialog is always called
        /// with the outcome.
        /// </summary>
        public override ActionResult Invoke()
        {
            ActionResult actionResult = ActionResult.Succeeded;

            ActionSet.PreDialog();

            bool shown, modal, needsSyncModel;
            if (!ShowDialog(out shown, out modal, out needsSyncModel))
            {
                Logger.CommonLogger.LogVerbose("dialog cancelled");
                actionResult = ActionResult.Aborted;
            }
            else if (needsSyncModel)
            {
                ActionSet.NeedsSyncModel = true;
            }

            ActionSet.PostDialog(actionResult);

            return actionResult;
        }

        public override void Bind()
        {
            if (m_dialogTitleExpression != null)
                m_dialogTitleExpression.Bind();
        }

        public override string ToString()
        {
            if (m_dialogTitleExpression != null
                    && !String.IsNullOrEmpty(m_dialogTitleExpression.Value))
            {
                return m_dialogTitleExpression.Value;
            }
            else
                return "Dialog";
        }

        private bool ShowDialog(out bool shown, out bool modal, out bool needsSyncModel)
        {
            // Path through if action can't be shown, otherwise set when shown
            shown = false;
            modal = true;
            needsSyncModel = false;

            Dialog dialog = Action as Dialog;
            Debug.Assert(dialog != null);

            // With no page configured, nothing is shown and the action continues.
            if (dialog.Page == null || string.IsNullOrEmpty(dialog.Page.Page))
                return true;

            bool isWebAppUrl;
            bool shareFrame = dialog.ShareFrame;
            // Example: page "orders.jspx" without a shared frame gives the web app root combined
            // with that path and isWebAppUrl true; a whitespace-only page gives a null URL.
            string url = CreateURL(m_diSheet.UIController.WebAppRootUrl, dialog.Page.Page, shareFrame, out isWebAppUrl);
            Logger.CommonLogger.LogVerbose("created URL for Dialog: {0}, (isWebApp: {1}, target: {2})",
                                      url, isWebAppUrl, dialog.Target);

            // The task pane target is shown without blocking, the action always continues and no
            // model sync is requested; an empty URL shows nothing.
            if (dialog.Target == DialogTarget.TaskPane)
            {
                if (!string.IsNullOrEmpty(url))
                {
                    DoTamperCheckIfNeeded(url, shareFrame, isWebAppUrl);

                    string title = (m_dialogTitleExpression != null && !String.IsNullOrEmpty(m_dialogTitleExpression.Value))
                                       ? m_dialogTitleExpression.Value
                                       : string.Empty;
                    // The same owner, URL and title always give the same id for the pane.
                    string taskPaneId = GetIdForTaskPane(url, title);

                    if (m_diSheet.RegisterAndShowTaskPane(taskPaneId, title, url))
                    {
                        shown = true;
                        modal = false;
                        needsSyncModel = false;
                    }
                }
                return true;
            }
            else if (dialog.Target == DialogTarget.Popup)
            {
                // For the modal target the form is always disposed, and its Continue value decides
                // whether the action set goes on.
                string title = (m_dialogTitleExpression != null && !String.IsNullOrEmpty(m_dialogTitleExpression.Value))
                                   ? m_dialogTitleExpression.Value
                                   : null;
                FormWebPage form = new FormWebPage(title, dialog.WindowSize.Width, dialog.WindowSize.Height);
                try
                {
                    // A null URL (a whitespace-only page) falls back to the web app root URL, and
                    // in that case a model sync is always requested.
                    string urlToUse = url != null ? url : m_diSheet.UIController.WebAppRootUrl;
                    DoTamperCheckIfNeeded(urlToUse, shareFrame, isWebAppUrl);

                    form.NavigateToUrl(urlToUse);
                    form.ShowDialog();

                    shown = true;
                    modal = true;
                    needsSyncModel = (url == null) ? true : isWebAppUrl;

                    // save dialog value data
                    ActionSet.DialogValuesMap = form.DialogValuesMap;

                    return form.Continue;
                }
                finally
                {
                    form.Dispose();
                }
            }
            else
            {
                throw new NotImplementedException("dialog.Target=" + dialog.Target);
            }
        }

        /// <summary>
        /// Syncs the model before the page is shown, unless the page is a web application page in a
        /// shared frame or the controller's tamper check status is anything other than Unknown.
        /// </summary>
        private void DoTamperCheckIfNeeded(string url, bool shareFrame, bool isWebAppUrl)
        {
            if (shareFrame && isWebAppUrl)
                return;

            TamperCheckStatus status = m_diSheet.UIController.TamperCheckStatus;
            if (status != TamperCheckStatus.Unknown)
                return;

            Logger.CommonLogger.LogVerbose("Need to check for tampering before showing dialog: {0}",
                                      url);

            m_diSheet.BindingContainer.SyncModel(false);
        }

        private string Page
        {
            get
            {
                Dialog dialog = Action as Dialog;

                return (dialog.Page == null || dialog.Page.Page == null) ? null : dialog.Page.Page.Trim();
            }
        }
        /// <summary>
        /// Returns null for an empty or whitespace page, and the trimmed page unchanged for http,
        /// https and file addresses. Any other page is encoded first when shareFrame is set, then
        /// combined with webAppRoot.
        /// </summary>
        private string CreateURL(string webAppRoot, string page, bool shareFrame, out bool isWebAppUrl)
        {
            isWebAppUrl = false;

            string pageTrimmed = page.Trim();

            // base url if none specified
            if (string.IsNullOrEmpty(pageTrimmed))
            {
                return null;
            }

            if (!IsWebAppUrl(pageTrimmed))
            {
                // open as is
                return pageTrimmed;
            }

            isWebAppUrl = true;
            if (shareFrame)
            {
                pageTrimmed = CreateURLForSharedFrame(pageTrimmed);
            }

            return InternetUtils.CombineUri(webAppRoot, pageTrimmed);
        }

        private bool IsWebAppUrl(string page)
        {
            if (string.IsNullOrEmpty(page))
            {
                return false;
            }

            // The prefix match ignores case and must start at position zero, so "HTTPS:" counts as
            // external, while a page that contains "http:" later in the string is a web
            // application page.
            if (page.IndexOf("http:", StringComparison.OrdinalIgnoreCase) == 0
            || page.IndexOf("https:", StringComparison.OrdinalIgnoreCase) == 0
            || page.IndexOf("file:", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return false;
            }

            // default to assuming it is a web app url
            return true;
        }


        /// <summary>
        /// Falls back to the unencoded URL when the binding container returns null or empty.
        /// </summary>
        private string CreateURLForSharedFrame(string url)
        {
            string urlEncoded = m_diSheet.BindingContainer.GetEncodedURL(url);
            if (!string.IsNullOrEmpty(urlEncoded))
                return urlEncoded;

            return url;
        }

        internal override bool IsExemptFromErrorProcessing()
        {
            return false;
        }


        ///<summary>
        /// See base.
        ///</summary>
        internal override bool NeedsServerRowPositioning
        {
            // Server row positioning is needed only for row-level actions whose page is a web
            // application page.
            get { return IsRowLevel && IsWebAppUrl(Page); }
        }

        /// <summary>
        /// Joins the owner id, URL and title with underscores; sheet event owners give an empty
        /// leading part. Example: owner Button1, URL u and no title give "Button1_u_".
        /// </summary>
        private string GetIdForTaskPane(string url, string title)
        {
            string actionSetId;
            if (ActionSet.Owner is RTComponent)
            {
                actionSetId = (ActionSet.Owner as RTComponent).Id;
            }
            else
            {
                // sheet events don't have an id so use string.empty instead
                actionSetId = String.Empty;
            }


            string urlString = url;
            string titleString = (title != null) ? title : String.Empty;

            return String.Format("{0}_{1}_{2}", actionSetId, urlString, titleString);
        }
    }
}
