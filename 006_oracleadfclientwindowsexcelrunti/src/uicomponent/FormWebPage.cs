/*
 * Hosts a web page in a browser form and reads signals that the page writes into elements with
 * reserved ids. The constructor subscribes to the browser's document-completed event. After each
 * page load, ProcessDocCompleted collects whichever reserved elements the page has into m_spanMap.
 * If the close element already holds "continue" or "abort", the form closes. Otherwise a
 * property-change handler is attached so the form closes as soon as script sets one of those
 * values. After ShowDialog returns, Continue, Abort and DialogValuesMap read the live InnerHtml of
 * the stored elements. Dispose detaches both handlers before disposing the form.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.internet;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.excel.common.util;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.excel.runtime.uicomponent;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
    /// <summary>
    ///   Dialog that hosts a Web page with support for communicating with the ADFdi workbook.
    /// </summary>
    internal sealed class FormWebPage : IDisposable
    {
        /// <summary>
        ///   Reserved tag:  Within the Web page, if an element with this id exists, notify the user when
        ///   there is a communications failure during an attempt to upload changes to the server.
        /// </summary>
        public const string ReservedSpanTagUploadAbortOnFail = "ADFdi_AbortUploadOnFailure";

        /// <summary>
        ///   Reserved tag:  Within the Web page, if an element with this id exists, download any changes
        ///   that occurred after submitting a transaction for the ADFdi workbook.
        /// </summary>
        public const string ReservedSpanTagUploadDownloadAfter = "ADFdi_DownLoadAfterUpload";

        /// <summary>
        ///   Element that indicates, when its innerHTML value is set to "continue" or "abort", for the
        ///   form to close.
        /// </summary>
        private const string ReservedSpanTagClose = "ADFdi_CloseWindow";

        /// <summary>
        ///   The required value to be set for the reserved element identified by ReservedSpanTagClose for
        ///   the form to close.
        /// </summary>
        private const string ReservedSpanValContinue = "continue";

        /// <summary>
        ///   The required value to be set for the reserved element identified by ReservedSpanTagClose so that
        ///   the form closes without doing anything else.
        /// </summary>
        private const string ReservedSpanValAbort = "abort";

        /// <summary>
        ///   Event to be hooked to the close span element so that changes to it can be tracked.  When the
        ///   span's innerHTML is set to "continue" or "abort", then the form is closed.
        /// </summary>
        private const string OnPropertyChangeEvent = "onpropertychange";

        /// <summary>
        ///   Reserved element identifiers that can be used by the page to signal the host (ADFdi) about
        ///   various events.  These elements are searched for, and references put into a map to speed
        ///   access during DialogValuesMap access.
        /// </summary>
        /// <seealso cref = "DialogValuesMap" />
        private static readonly string[] ReservedSpanTags = new string[]
        {
            ReservedSpanTagClose,
            ReservedSpanTagUploadAbortOnFail,
            ReservedSpanTagUploadDownloadAfter
        };

        /// <summary>
        ///   HtmlElement elements for each span that is present in the page identified by one of the
        ///   reserved tags.  This mapping is used to speed-up access to the elements in DialogValuesMap.
        /// </summary>
        private readonly Dictionary<string, HtmlElement> m_spanMap = new Dictionary<string, HtmlElement>();

        /// <summary>
        ///   Dispose pattern recommends this identifier be included so that Dispose may
        ///   be called multiple times with no side-effect.
        /// </summary>
        private bool m_disposed = false;

        /// <summary>
        ///   The form hosting the Web browser.
        /// </summary>
        private BrowserForm m_browserForm;

        /// <summary>
        ///   Text to use as the form's title.  May be null to use the document title.
        /// </summary>
        private string m_title;

        /// <summary>
        ///   Work with a Web page.
        /// </summary>
        /// <param name = "title">Form's title.  May be null to use the document title.</param>
        /// <param name = "width">Form's width.</param>
        /// <param name = "height">Form's height.</param>
        internal FormWebPage(string title, int width, int height)
        {
            // The form must exist before HookBrowserDocumentCompleted runs, because that method
            // subscribes to the form's WebBrowser.
            m_browserForm = new BrowserForm();
            // Kept so that ProcessDocCompleted knows whether to replace the caption with each
            // loaded document's title: null means it does, non-null means the caption stays fixed.
            m_title = title;
            if (title != null)
            {
                m_browserForm.Text = title;
            }
            // Hooked once here and detached only in Dispose, so every completed document load in
            // this form runs ProcessDocCompleted.
            HookBrowserDocumentCompleted();
            m_browserForm.SetSize(width, height);
        }

        /// <summary>
        /// Runs Dispose(false), which releases nothing and only sets m_disposed; the handlers and
        /// the form are released only through Dispose().
        /// </summary>
        ~FormWebPage()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(false) is optimal in terms of
            // readability and maintainability.
            Dispose(false);
        }

        /// <summary>
        ///   Navigate to an URL.
        /// </summary>
        /// <param name = "url">Web page address.</param>
        public void NavigateToUrl(string url)
        {
            Logger.CommonLogger.LogVerbose("navigating to URL: {0}", url);
            InternetUtils.ValidateUrl(url);
            // The reserved elements of this page are picked up only later, when DocumentCompleted
            // fires and ProcessDocCompleted rebuilds m_spanMap.
            m_browserForm.WebBrowser.NavigateCompatibly(url);
        }

        /// <summary>
        ///   Show dialog.  Internally, the owner window is always ParentWindow.GetInstance.
        /// </summary>
        public void ShowDialog()
        {
            // After the form closes, whether the user closed it or the close element did, callers
            // read Continue, Abort and DialogValuesMap from the elements of the last loaded page.
            m_browserForm.ShowDialog(ParentWindow.GetInstance);
        }

        /// <summary>
        ///   Indicator whether processing should continue after the page is done.
        /// </summary>
        /// <remarks>If the span on the page is missing, false is returned.</remarks>
        /// <returns>True to continue, false to abort.</returns>
        public bool Continue
        {
            get
            {
                HtmlElement ctrlSpan;
                // A missing key means the last completed page had no close element, or no page has
                // completed yet, so the result counts as not continuing.
                if (!m_spanMap.TryGetValue(ReservedSpanTagClose, out ctrlSpan))
                {
                    return false;
                }

                // The element's current InnerHtml is read and lowercased, so "Continue" and
                // "CONTINUE" match; "abort", an empty value and text with surrounding spaces such
                // as " continue" all return false.
                return ctrlSpan.InnerHtml != null && ctrlSpan.InnerHtml.ToLower().Equals(ReservedSpanValContinue);
            }
        }

        /// <summary>
        ///   Indicator whether processing should be cancelled after the page is done.
        /// </summary>
        /// <remarks>If the span on the page is missing, true is returned.</remarks>
        /// <returns>True to abort, false to continue.</returns>
        public bool Abort
        {
            get
            {
                // This is the exact negation of Continue, so any close value other than continue
                // counts as abort, and so does a missing close element.
                return !Continue;
            }
        }

        /// <summary>
        ///   Map dialog values between the hosting application (ADFdi) and a Web page that the ADFdi
        ///   workbook provides.  This allows activity to occur between the two sides after the user
        ///   is done interacting with the form.
        /// </summary>
        /// <returns>Values map from the page the user interacted with.</returns>
        public Hashtable DialogValuesMap
        {
            get
            {
                // The table is rebuilt on every read from the elements' current contents, so it
                // reflects what the page held when the property is read.
                Hashtable retValues = new Hashtable(m_spanMap.Count);
                foreach (KeyValuePair<string, HtmlElement> entry in m_spanMap)
                {
                    string tagName = entry.Key;
                    HtmlElement ctrlSpan = entry.Value;
                    string value = ctrlSpan.InnerHtml;
                    // Elements whose InnerHtml is null are left out, so a tag that is present in
                    // m_spanMap can still be absent from the result.
                    if (value != null)
                    {
                        // Values are lowercased before they are stored; for example, "True" in the
                        // page becomes "true" in the result.
                        retValues[tagName] = value.ToLower();
                    }
                }

                return retValues;
            }
        }

        /// <summary>
        ///   Handle document completion.
        /// </summary>
        /// <param name = "sender">Sender.</param>
        /// <param name = "e">Event arguments.</param>
        private void HandleDocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            SafeEventHandler.Invoke(() => ProcessDocCompleted());
        }

        /// <summary>
        ///   Process completion of document loading for the Web browser.
        /// </summary>
        private void ProcessDocCompleted()
        {
            WebBrowser browser = m_browserForm.WebBrowser;

            // If a title not specified, use the document's title.
            if (m_title == null)
            {
                // With no fixed title, the caption follows the title of each completed document,
                // so it changes when the page changes.
                m_browserForm.Text = browser.Document.Title;
            }
            // This must come before m_spanMap.Clear(), because the unhook looks up the previously
            // hooked element in the map; it also keeps an earlier page's element from keeping this
            // handler attached.
            UnhookCloseSpanOnPropertyChange();

            // Iterate over the desired span reserved tags, and build a map of element identifiers
            // to the elements they identify.  This speeds-up access to them later.
            m_spanMap.Clear();
            HtmlElement ctrlCloseWindow = null;
            // Each reserved id is looked up on the new page, and only the ids that are found get a
            // map entry, so a page may provide any subset of them.
            foreach (string tag in ReservedSpanTags)
            {
                HtmlElement htmlElement = browser.Document.GetElementById(tag);
                if (htmlElement != null)
                {
                    m_spanMap.Add(tag, htmlElement);
                    if (tag.Equals(ReservedSpanTagClose))
                    {
                        ctrlCloseWindow = htmlElement;
                    }
                }
            }
            // With no close element, no handler is attached: the form closes only through the
            // user, and Continue reports false.
            if (ctrlCloseWindow == null)
            {
                Logger.CommonLogger.LogVerbose("did not find element with id: {0} in page: {1}",
                    ReservedSpanTagClose, browser.Document.Url);
                return; // no span to look in to get dialog result from
            }
            // A page that loads with the close element already set to continue or abort ends the
            // dialog at once; Stop halts any further loading before the form closes.
            if (IsContinueOrAbort(ctrlCloseWindow))
            {
                browser.Stop();
                m_browserForm.Close();
            }
            else
            {
                // Otherwise the form stays open until script on the page changes the element to
                // one of the two values.
                HookCloseSpanOnPropertyChange(ctrlCloseWindow);
            }
        }

        /// <summary>
        ///   Hook the close span's OnPropertyChange event.  When the value of the close span changes to
        ///   "continue" or "abort", then the form is closed.  The close span does not have to be static;
        ///   it could be altered after each command occurring on the Web page, allowing for multiple
        ///   commands (buttons) to exist in one form, but still exhibiting uniform closing behavior.
        /// </summary>
        /// <param name = "closeSpan">Span to hook OnPropertyChange event for.</param>
        private void HookCloseSpanOnPropertyChange(HtmlElement closeSpan)
        {
            string tagName = closeSpan.TagName;
            // A close element that is not a span only produces a logged warning; attaching the
            // handler is still attempted.
            if (string.IsNullOrEmpty(tagName) || !"span".Equals(tagName, StringComparison.OrdinalIgnoreCase))
            {
                string detail = RTErrors.WrongHTMLTagWarning.GetMessage(ReservedSpanTagClose,
                    closeSpan.Document.Url, tagName);
                Logger.CommonLogger.LogWarning(detail);
            }
            // If attaching fails, the warning is logged and the hooked flag stays false, so
            // unhooking is later skipped and the page can no longer close the form.
            try
            {
                closeSpan.AttachEventHandler(OnPropertyChangeEvent, HandleCloseWindowSpanPropertyChanged);
                // The flag is set only after a successful attach, so
                // UnhookCloseSpanOnPropertyChange detaches only a handler that really exists.
                IsCloseSpanOnPropertyChangeHooked = true;
            }
            catch (Exception ex)
            {
                string msg = RTErrors.ClientSideCloseDisabledWarning.GetMessage(ReservedSpanTagClose,
                    ex.Message);
                Logger.CommonLogger.LogWarning(msg);
            }
        }

        /// <summary>
        ///   Handle property changes for the close span element when its innerHTML is set to
        ///   "continue" or "abort".
        /// </summary>
        /// <param name = "sender">Sender.</param>
        /// <param name = "e">Event arguments.</param>
        private void HandleCloseWindowSpanPropertyChanged(object sender, EventArgs e)
        {
            SafeEventHandler.Invoke(() =>
            {
                // The onpropertychange event fires for any property change of the element, so the
                // value check filters those events; for example, a style or class change leaves
                // the form open.
                HtmlElement ctrlSpan = m_spanMap[ReservedSpanTagClose];
                if (IsContinueOrAbort(ctrlSpan))
                {
                    // The closing value stays in the element, so Continue and DialogValuesMap can
                    // still read it after the form closes.
                    m_browserForm.Close();
                }
            });
        }

        /// <summary>
        ///   Determine if the close span element has a specified enumerated value.
        /// </summary>
        /// <param name = "closeSpan">Span to examine.</param>
        /// <returns>True if the close span has a reserved value.</returns>
        private static bool IsContinueOrAbort(HtmlElement closeSpan)
        {
            // A null element or a null InnerHtml counts as neither value.
            if (closeSpan == null || closeSpan.InnerHtml == null)
            {
                return false;
            }

            // The value is lowercased but not trimmed: "Abort" matches, while " abort " does not.
            string innerHTML = closeSpan.InnerHtml.ToLower();
            return innerHTML.Equals(ReservedSpanValContinue) ||
                innerHTML.Equals(ReservedSpanValAbort);
        }

        #region Implementation of IDisposable

        // Implement IDisposable.
        // Do not make this method virtual.
        // A derived class should not be able to override this method.
        public void Dispose()
        {
            Dispose(true);
            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SupressFinalize to
            // take this object off the finalization queue 
            // and prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        // Dispose(bool disposing) executes in two distinct scenarios.
        // If disposing equals true, the method has been called directly
        // or indirectly by a user's code. Managed and unmanaged resources
        // can be disposed.
        // If disposing equals false, the method has been called by the 
        // runtime from inside the finalizer and you should not reference 
        // other objects. Only unmanaged resources can be disposed.
        private void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (m_disposed == true)
            {
                // A second call returns here, so repeated Dispose calls, or a finalizer run after
                // Dispose, do nothing more.
                return;
            }

            // If disposing equals true, dispose all managed 
            // and unmanaged resources.
            if (disposing)
            {
                // Both handlers are detached while m_browserForm and m_spanMap still hold the
                // objects they were attached to; only then is the form disposed and cleared.
                UnhookCloseSpanOnPropertyChange();
                UnhookBrowserDocumentCompleted();
                if (m_browserForm != null)
                {
                    m_browserForm.Dispose();
                    m_browserForm = null;
                }
            }

            // This is set on the finalizer path as well, even though that path releases nothing.
            m_disposed = true;
        }

        #endregion

        /// <summary>
        ///   If the span that triggers an event when its value changes to a
        ///   special value, then this property tracks hooking and unhooking.
        /// </summary>
        private bool IsCloseSpanOnPropertyChangeHooked { get; set; }

        /// <summary>
        ///   Unhook hooked events.
        /// </summary>
        private void UnhookCloseSpanOnPropertyChange()
        {
            if (!IsCloseSpanOnPropertyChangeHooked)
            {
                return;
            }

            // The element is taken from m_spanMap, so this must run before the map is cleared or
            // refilled for a new page.
            HtmlElement ctrlSpan = m_spanMap[ReservedSpanTagClose];
            ctrlSpan.DetachEventHandler(OnPropertyChangeEvent, HandleCloseWindowSpanPropertyChanged);

            IsCloseSpanOnPropertyChangeHooked = false;
        }

        /// <summary>
        ///   If the documents completed event has been hooked, then this
        ///   property keeps track of the hooking/unhooking.
        /// </summary>
        private bool IsBrowserDocumentCompletedHooked { get; set; }

        /// <summary>
        ///   Hook the document completed event in order to allow the title of the
        ///   form to be updated, or other special actions to be performed based on
        ///   reserved DIV data.
        /// </summary>
        private void HookBrowserDocumentCompleted()
        {
            // This runs only from the constructor, so the handler is attached exactly once; the
            // flag lets Dispose know that there is something to detach.
            m_browserForm.WebBrowser.DocumentCompleted += HandleDocumentCompleted;
            IsBrowserDocumentCompletedHooked = true;
        }

        /// <summary>
        ///   Unhook the document completed event hooked by HookBrowserDocumentCompleted.
        /// </summary>
        private void UnhookBrowserDocumentCompleted()
        {
            if (!IsBrowserDocumentCompletedHooked)
            {
                return;
            }
            // This reaches through m_browserForm, so Dispose calls it before the form is disposed
            // and set to null.
            m_browserForm.WebBrowser.DocumentCompleted -= HandleDocumentCompleted;
            IsBrowserDocumentCompletedHooked = false;
        }
    }
}
