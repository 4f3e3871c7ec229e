/*
 * Shows a web page in a modal BrowserForm and lets the page answer through elements with reserved
 * ids. Each time a document finishes loading, ProcessDocCompleted rebuilds m_spanMap from those
 * ids and may resize the dialog to the elements named in the sizing element. It then either closes
 * the dialog at once when the close element reads continue or abort, or hooks that element's
 * onpropertychange so a later value change closes it. The first load that completes while the
 * dialog is visible also starts a WebDialogHeadlessTasksScheduler keyed by DialogAutomationId.
 * Callers navigate, call ShowDialog, which blocks until the dialog closes, then read Continue and
 * DialogValuesMap from the last loaded document, and finally Dispose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.browser;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.excel.runtime.automation;
using oracle.adf.client.windows.excel.runtime.res;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
    /// <summary>
    /// A web page, embedded in a modal dialog.
    /// </summary>
    internal class FormWebPage : IDisposable
    {
        /// <summary>
        /// Constructs the web page.
        /// </summary>
        /// <param name="title">title for the dialog box, overrides the HTML page title if specified</param>
        /// <param name="width">dialog width</param>
        /// <param name="height">dialog height</param>
        internal FormWebPage(string title, int width, int height)
        {
            // Calls a virtual method from the constructor, so an override runs before any derived
            // constructor body and must not depend on fields that body sets.
            InitBrowserForm(title, width, height);
        }

        /// <summary>
        /// Creates the form, records the title and hooks DocumentCompleted before sizing, so no
        /// navigation can finish before the handler is attached.
        /// </summary>
        private protected virtual void InitBrowserForm(string title, int width, int height)
        {
            m_browserForm = new BrowserForm();

            // save for use on request to display dialog
            this.BrowserFormTitle = title;

            // set title and background color for dialog box
            if (title != null)
            {
                m_browserForm.Text = title;
            }

            HookBrowserDocumentCompleted();

            m_browserForm.SetSize(width, height);
        }

        /// <summary>
        /// Sets the location of the upper-left corner of this window.
        /// </summary>
        /// <param name="upperLeft">where the upper-left corner should go</param>
        internal void SetLocation(Point upperLeft)
        {
            // Windows Forms only honours Location when StartPosition is Manual; otherwise the
            // start position chosen at show time, such as centring, would replace the given
            // corner.
            if (WebPageForm.StartPosition != FormStartPosition.Manual)
            {
                WebPageForm.StartPosition = FormStartPosition.Manual;
            }
            WebPageForm.Location = upperLeft;
        }

        /// <summary>
        /// Gets the Form encapsulating this webpage.
        /// </summary>
        internal virtual Form WebPageForm
        {
            // SetLocation and IsResizableByUser go through this virtual property, while
            // navigation, showing and closing use m_browserForm directly.
            get { return m_browserForm; }
        }

        /// <summary>
        /// Indicates whether the window should be resized to fit.
        /// </summary>
        internal bool ShouldResizeToFit { get; set; }

        /// <summary>
        /// Controls whether the window can be resized by the user.
        /// </summary>
        internal bool IsResizableByUser
        {
            set
            {
                // Sizable lets the user drag the border; FixedDialog keeps the size set in code.
                FormBorderStyle newStyle = value ? FormBorderStyle.Sizable : FormBorderStyle.FixedDialog;

                // The style is assigned and logged only when it really changes, so setting the
                // same value twice does nothing.
                if (WebPageForm.FormBorderStyle != newStyle)
                {
                    Logger.CommonLogger.LogVerbose("setting form style to: {0}", newStyle);

                    WebPageForm.FormBorderStyle = newStyle;
                }
            }
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~FormWebPage()
        {
            // The finalizer passes false, which only marks the object disposed; the form, the
            // scheduler and the event hooks are released only through an explicit Dispose.
            Dispose(false);
        }

        /// <summary>
        /// Show a modal dialog to display the URL page.
        /// </summary>
        /// <param name="url">the URL of the page to display</param>
        /// <param name="dialogActionPage">A string corresponding to the page parameter in the UserInstructionResult.</param>
        internal virtual void ShowDialogWithUrl(string url, string dialogActionPage)
        {
            // Navigation starts before the modal loop, so the first DocumentCompleted can arrive
            // while ShowDialog is running.
            this.NavigateToUrl(url);
            // When dialogActionPage is exactly "/placeholder", the fixed id
            // "_adfdi_mdlp_dialog_automation_id" is used; any other value, including null, becomes
            // the automation id that selects the headless tasks.
            string dialogAutomationId = "/placeholder".Equals(dialogActionPage)
                ? "_adfdi_mdlp_dialog_automation_id" : dialogActionPage;

            this.ShowDialog(dialogAutomationId);
        }

        public void NavigateToUrl(string url)
        {
            Logger.CommonLogger.LogVerbose("navigating to URL: {0}", url);

            // new Uri rejects malformed and relative strings with UriFormatException, which is
            // rethrown as InvalidUrlException carrying the URL; a null URL raises
            // ArgumentNullException, which is not caught here.
            try
            {
                Uri uri = new Uri(url);
                m_browserForm.WebBrowser.NavigateCompatibly(uri);
            }
            catch (UriFormatException ex)
            {
                throw new RTErrors.InvalidUrlException(ex, url);
            }
        }

        /// <summary>
        /// Show a modal dialog to display the URL page.
        /// </summary>
        public void ShowDialog(string dialogAutomationId)
        {
            // Must be set before ShowDialog, because HandleDocumentCompleted reads it during the
            // modal loop when it creates the scheduler.
            this.DialogAutomationId = dialogAutomationId;

            // Blocks until the form closes, either by the user or by ProcessDocCompleted or
            // HandleCloseWindowSpanPropertyChanged calling Close.
            m_browserForm.ShowDialog(ParentWindow.GetInstance);

            // Clean up the scheduler once the dialog is closed.
            if (m_headlessTasksScheduler != null)
            {
                // Only the registered tasks are cleared; the scheduler itself stays assigned until
                // Dispose, so a second ShowDialog on this object never creates a new scheduler.
                m_headlessTasksScheduler.ClearHeadlessTasks();
            }
        }

        /// <summary>
        /// Convenient method for testing if the user wants to continue the transaction.
        /// </summary>
        /// <returns>true if the user wants to continue; false otherwise.</returns>
        public virtual bool Continue
        {
            get
            {
                HtmlElement closeWindowAction;

                // With no close element in the last loaded page, the answer is false, the same as
                // abort.
                if (!m_spanMap.TryGetValue(ReservedSpanTagClose, out closeWindowAction))
                {
                    return false;
                }

                // Reads the element's current inner HTML, trimmed and compared without case, so "
                // Continue " counts as continue.
                return string.Equals(GetSpanValue(closeWindowAction), ReservedSpanValContinue, StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Returns a map of string pairs. The values are set to be lowercase.
        /// </summary>
        public virtual Hashtable DialogValuesMap
        {
            get
            {
                // Holds one entry per reserved element found in the last loaded page, keyed by its
                // reserved id.
                Hashtable dialogValuesMap = new Hashtable(m_spanMap.Count);

                foreach (var pair in m_spanMap)
                {
                    string spanId = pair.Key;
                    string spanValue = GetSpanValue(pair.Value);

                    // Only a null value is skipped; an empty or whitespace-only inner HTML is
                    // stored as an empty string.
                    if (spanValue == null)
                    {
                        Logger.CommonLogger.LogVerbose("skipping element with null/empty value, id: {0}", spanId);
                    }
                    else
                    {
                        Logger.CommonLogger.LogVerbose("adding element with id: {0}, value: {1}", spanId, spanValue);
                        // Values are lowercased with the invariant culture, so "Abort" is stored
                        // as "abort".
                        dialogValuesMap[spanId] = spanValue.ToLowerInvariant();
                    }
                }

                return dialogValuesMap;
            }
        }

        // Handles the DocumentCompleted event of the Browser.  We use this opportunity to initialize the ADFdi
        // reserved elements, and to close the browser if so required.
        private void HandleDocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // All handler work runs through SafeEventHandler.Invoke.
            SafeEventHandler.Invoke(() =>
            {
                // Reserved elements are processed on every completed load, before the scheduler
                // check, whether or not the dialog is visible yet.
                ProcessDocCompleted();

                // The scheduler is created at most once per FormWebPage: only on a load that
                // completes while the form is visible and none exists yet; later loads reuse it.
                if (m_browserForm.Visible && m_headlessTasksScheduler == null)
                {
                    m_headlessTasksScheduler = new WebDialogHeadlessTasksScheduler(m_browserForm, DialogAutomationId);
                    m_headlessTasksScheduler.ScheduleHeadlessTasks();
                }
            });
        }

        private void ProcessDocCompleted()
        {
            WebBrowser browser = m_browserForm.WebBrowser;

            Logger.CommonLogger.LogVerbose("entry: handling document completed for page with title: {0}, url: {1}",
                browser.Document.Title, browser.Document.Url);

            // If title was not set, use value from page.
            if (this.BrowserFormTitle == null)
            {
                // Runs on every load, so with no fixed title the form always shows the title of
                // the page now loaded.
                m_browserForm.Text = browser.Document.Title;
            }

            // Must come before m_spanMap.Clear, because unhooking looks up the old close element
            // in the map; after clearing, that lookup would throw KeyNotFoundException.
            UnhookCloseSpanOnPropertyChange();

            m_spanMap.Clear();
            HtmlElement closeSpan = null;

            // Look for our reserved elements and add them to the hashtable
            Logger.CommonLogger.LogVerbose("scanning for reserved elements");

            // Scans the ids in ReservedSpanTags order and adds each one that exists; a missing id
            // leaves no entry, which Continue and DialogValuesMap treat as absent.
            foreach (string tag in ReservedSpanTags)
            {
                HtmlElement el = browser.Document.GetElementById(tag);

                if (el != null)
                {
                    Logger.CommonLogger.LogVerbose("found element with id: {0}, tag: {1}", tag, el.TagName);

                    m_spanMap.Add(tag, el);

                    if (tag.Equals(FormWebPage.ReservedSpanTagClose))
                    {
                        closeSpan = el;
                    }
                }
            }

            // Without a close element the page gets no resize and no property-change hook, and the
            // dialog only closes through the user.
            if (closeSpan == null)
            {
                Logger.CommonLogger.LogVerbose("exit: did not find element with id: {0}", ReservedSpanTagClose);
                return;
            }

            // Resizing happens only for pages that carry the close element, and before the close
            // check, so a page that closes at once is still resized first.
            ResizeToFit(browser);

            // See if the reserved element Close has a "continue" or "abort" as the value. If so,
            // we know the web page is asking us to close the dialog box (i.e. no server round trip needed).
            if (IsContinueOrAbort(closeSpan))
            {
                // bug 16064317, ADFdi Excel - Ctrl+W will not close ADFdi window as long as the focus is outside of the progress bar window
                // We need to call stop to prevent ADFdi from leaving the dialog up as described in the bug
                Logger.CommonLogger.LogVerbose("closing browser form: close element has Continue or Abort");
                browser.Stop();
                // Closing here ends the modal ShowDialog call, and the caller then reads Continue
                // and DialogValuesMap from this page's elements.
                m_browserForm.Close();
                Logger.CommonLogger.LogVerbose("exit: closed browser form");
            }
            else
            {
                // Hook property change for Close so that we can handle closure of the dialog from the
                // pages that run at design time property change. This happens after
                // we have determined it was continue/abort the first time around.
                HookCloseSpanOnPropertyChange(closeSpan);
                Logger.CommonLogger.LogVerbose("exit: leaving browser form open");
            }
        }

        /// <summary>
        /// Warns when the close element is not a span, but hooks it anyway, so any tag whose inner
        /// HTML changes can still close the dialog.
        /// </summary>
        private void HookCloseSpanOnPropertyChange(HtmlElement closeSpan)
        {
            Logger.CommonLogger.LogVerbose("hooking property change event on close element, DOM type: {0}",
                closeSpan.DomElement);

            // Tell the user if the close element is not a Span - but still continue with the hook anyway
            string closeTagName = closeSpan.TagName;
            if (string.IsNullOrEmpty(closeTagName) || !SpanElementTagName.Equals(closeTagName, StringComparison.OrdinalIgnoreCase))
            {
                string message = RTErrors.WrongHTMLTagWarning.GetMessage(FormWebPage.ReservedSpanTagClose,
                    closeSpan.Document.Url, closeTagName);
                Logger.CommonLogger.LogWarning(message);
            }

            // Hook the event
            try
            {
                // The event name is passed as a string to the DOM; if attaching throws, a warning
                // is logged and the page can no longer close the dialog by changing the element's
                // value.
                closeSpan.AttachEventHandler(OnPropertyChangeEvent,
                    HandleCloseWindowSpanPropertyChanged);

                // Set only after a successful attach, so UnhookCloseSpanOnPropertyChange never
                // tries to detach a handler that was not attached.
                IsCloseSpanOnPropertyChangeHooked = true;
            }
            catch (System.Exception ex)
            {
                string message = RTErrors.ClientSideCloseDisabledWarning.GetMessage(FormWebPage.ReservedSpanTagClose, ex.Message);
                Logger.CommonLogger.LogWarning(message);
            }
        }

        private void HandleCloseWindowSpanPropertyChanged(object sender, EventArgs e)
        {
            SafeEventHandler.Invoke(() =>
            {
                // The map entry is always present while the hook is active, because unhooking
                // happens before the map is cleared; any value other than continue or abort is
                // ignored.
                if (IsContinueOrAbort(m_spanMap[ReservedSpanTagClose]))
                {
                    Logger.CommonLogger.LogVerbose("closing browser as a result of the close element property change");
                    m_browserForm.Close();
                }
            });
        }

        /// <summary>
        /// Test to see if an element contains continue or abort.
        /// </summary>
        /// <param name="closeSpan">Span element to check</param>
        /// <returns>true if element contains continue or abort, false otherwise</returns>
        private static bool IsContinueOrAbort(HtmlElement closeSpan)
        {
            // Null guard for callers that pass an element which may be missing;
            // ProcessDocCompleted only passes a found element.
            if (closeSpan == null)
            {
                Logger.CommonLogger.LogVerbose("close element is null");
                return false;
            }

            string value = GetSpanValue(closeSpan);

            if (value == null)
            {
                Logger.CommonLogger.LogVerbose("close element value is null");
                return false;
            }

            Logger.CommonLogger.LogVerbose("close element value: {0}", value);

            // Matches either reserved word without case, on the trimmed inner HTML, so "ABORT"
            // closes the dialog but "abort now" does not.
            return value.Equals(ReservedSpanValContinue, StringComparison.OrdinalIgnoreCase) ||
                   value.Equals(ReservedSpanValAbort, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Dispose the object
        /// </summary>
        public virtual void Dispose()
        {
            Dispose(true);

            // Since we have a destructor, tell the garbage collector that we have cleaned up after
            // ourselves so it doesn't spend any time trying to garbage collect our object.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Unhooking comes before disposing the form because both unhook methods reach into
        /// m_browserForm and its elements; m_disposed makes repeated calls do nothing.
        /// </summary>
        private protected virtual void Dispose(bool disposing)
        {
            if (m_disposed)
            {
                return;
            }

            if (disposing)
            {
                UnhookCloseSpanOnPropertyChange();
                UnhookBrowserDocumentCompleted();

                if (m_browserForm != null)
                {
                    m_browserForm.Dispose();
                    m_browserForm = null;
                }

                if (m_headlessTasksScheduler != null)
                {
                    // Disposing the scheduler releases its timer, so no tick can reach a disposed
                    // form.
                    m_headlessTasksScheduler.Dispose();
                    m_headlessTasksScheduler = null;
                }
            }

            m_disposed = true;
        }

        #region change event hooking

        // If the close property has been hooked for the close webpage action
        private bool IsCloseSpanOnPropertyChangeHooked { get; set; }

        // Unhooks oncloseevent for the close webpage action
        private void UnhookCloseSpanOnPropertyChange()
        {
            // The flag guards against detaching twice or detaching when the attach failed or never
            // happened.
            if (!IsCloseSpanOnPropertyChangeHooked)
            {
                return;
            }

            Logger.CommonLogger.LogVerbose("unhooking property change event on close element");

            HtmlElement closeWindowElement = m_spanMap[ReservedSpanTagClose];

            closeWindowElement.DetachEventHandler(OnPropertyChangeEvent,
                HandleCloseWindowSpanPropertyChanged);

            IsCloseSpanOnPropertyChangeHooked = false;
        }

        // If the document completed event has been hooked up
        private bool IsBrowserDocumentCompletedHooked { get; set; }

        // Hooks the document completed event
        private void HookBrowserDocumentCompleted()
        {
            // Hooked once, when the form is created, and kept for the life of the form so every
            // navigation is processed.
            m_browserForm.WebBrowser.DocumentCompleted +=
                new WebBrowserDocumentCompletedEventHandler(HandleDocumentCompleted);

            IsBrowserDocumentCompletedHooked = true;
        }

        // Unhooks the document completed event
        private void UnhookBrowserDocumentCompleted()
        {
            if (!IsBrowserDocumentCompletedHooked)
            {
                return;
            }

            // Removing a new delegate instance works because delegates with the same target and
            // method compare equal.
            m_browserForm.WebBrowser.DocumentCompleted -=
                new WebBrowserDocumentCompletedEventHandler(HandleDocumentCompleted);

            IsBrowserDocumentCompletedHooked = false;
        }

        #endregion change event hooking

        #region reserved span handling

        // Fetches the value of the reserved span. Returns null if the tag is not found.
        private static string GetSpanValue(HtmlElement spanElement)
        {
            // Uses inner HTML, not text, so markup inside the element becomes part of the value
            // and "<b>continue</b>" does not match.
            string spanValue = spanElement.InnerHtml;

            if (spanValue == null)
            {
                return null;
            }

            return spanValue.Trim();
        }

        // Resizes the browser window so that its client area fits the elements listed in the reserved sizing element.
        private void ResizeToFit(WebBrowser browser)
        {
            // Runs only when the caller asked for it and at most once per FormWebPage; IsResized
            // is set only after a successful pass, so a page without the sizing element or one
            // that throws lets a later load try again.
            if (!ShouldResizeToFit || IsResized)
            {
                return;
            }

            try
            {
                HtmlDocument document = browser.Document;
                if (document == null)
                {
                    Logger.CommonLogger.LogVerbose("no-op: no browser.Document");
                    return;
                }

                HtmlElement sizingElement = document.GetElementById(ReservedSizingElementsTagId);
                if (sizingElement == null)
                {
                    Logger.CommonLogger.LogVerbose("no-op: did not find element: {0}", ReservedSizingElementsTagId);
                    return;
                }

                string sizingElementIds = sizingElement.InnerText;
                if (string.IsNullOrWhiteSpace(sizingElementIds))
                {
                    Logger.CommonLogger.LogVerbose("no-op: element: {0} is null or empty", ReservedSizingElementsTagId);
                    return;
                }

                // The sizing element holds a comma-separated list of element ids; empty items are
                // dropped and each id is trimmed, so "header, body,,footer" gives header, body and
                // footer.
                string[] elementIds = sizingElementIds.Trim().Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                int totalHeight = 0;
                int maxWidth = 0;

                // Widths take the maximum and heights add up, stacking the elements vertically:
                // header 300x40 and body 280x200 with footer missing give a required client size
                // of 300x240.
                foreach (string rawId in elementIds)
                {
                    string elementId = rawId.Trim();
                    HtmlElement element = document.GetElementById(elementId);

                    if (element != null)
                    {
                        Size elementSize = element.ClientRectangle.Size;
                        Logger.CommonLogger.LogVerbose("{0} size: {1}", elementId, elementSize);

                        if (elementSize.Width > maxWidth)
                        {
                            maxWidth = elementSize.Width;
                        }
                        totalHeight += elementSize.Height;
                    }
                    else
                    {
                        Logger.CommonLogger.LogVerbose("vertical spacing element: {0} - not found", elementId);
                    }
                }

                // When none of the listed ids exist, the required size is 0x0 and is not
                // applied, so a later load may try again.
                Size requiredClientSize = new Size(maxWidth, totalHeight);
                if (requiredClientSize.IsEmpty)
                {
                    Logger.CommonLogger.LogVerbose("no-op: no sizing elements found");
                    return;
                }
                Logger.CommonLogger.LogVerbose("current browser window (total) size: {0}", m_browserForm.Size);

                Size currentClientSize = m_browserForm.ClientSize;
                if (currentClientSize != requiredClientSize)
                {
                    m_browserForm.SetClientSize(requiredClientSize);
                    Logger.CommonLogger.LogVerbose("resized browser window with old client size: {0}, to new client size: {1} (total size: {2})",
                        currentClientSize, requiredClientSize, m_browserForm.Size);
                }
                else
                {
                    Logger.CommonLogger.LogVerbose("browser window already at required client size: {0}", requiredClientSize);
                }

                // Marked done even when the size already matched, so later loads in the same
                // dialog keep the size.
                IsResized = true;
            }
            catch (Exception ex)
            {
                // Any exception is logged and ignored, leaving the current size and IsResized
                // unchanged.
                Logger.CommonLogger.LogVerbose("unable to resize browser window: {0} {1}", ex.GetType().Name, ex.Message);
            }
        }

        // If the window has already been resized to fit
        private bool IsResized { get; set; }

        #endregion reserved span handling

        #region privates
        // WARNING: changing any of Close, Continue or Abort requires that we  update docs/integration_guide.txt

        private protected const string ReservedSpanTagClose = "ADFdi_CloseWindow";
        /// <summary>
        /// The two internal ids are only collected into m_spanMap, so callers read their values
        /// through DialogValuesMap.
        /// </summary>
        internal const string ReservedSpanTagUploadAbortOnFail = "ADFdi_AbortUploadOnFailure";
        internal const string ReservedSpanTagUploadDownloadAfter = "ADFdi_DownLoadAfterUpload";

        private protected const string ReservedSpanValContinue = "continue";
        private protected const string ReservedSpanValAbort = "abort";

        /// <summary>
        /// The id of the element whose text lists the elements used for sizing.
        /// </summary>
        private protected const string ReservedSizingElementsTagId = "ADFdi_Sizing_Elements";
        
        /// <summary>
        /// Maps each reserved id to its element in the page last loaded; rebuilt on every
        /// DocumentCompleted.
        /// </summary>
        private Dictionary<string, HtmlElement> m_spanMap = new Dictionary<string, HtmlElement>();
        private BrowserForm m_browserForm;
        /// <summary>
        /// Null means the form takes its title from each loaded page.
        /// </summary>
        private protected string BrowserFormTitle;
        private protected string DialogAutomationId;

        private bool m_disposed;
        /// <summary>
        /// Created lazily by HandleDocumentCompleted and released only in Dispose.
        /// </summary>
        private WebDialogHeadlessTasksScheduler m_headlessTasksScheduler;

        /// <summary>
        /// The order in which ProcessDocCompleted scans the page; the close id is one of them and
        /// triggers the close handling.
        /// </summary>
        private static readonly string[] ReservedSpanTags =
        {
            ReservedSpanTagClose, ReservedSpanTagUploadAbortOnFail, ReservedSpanTagUploadDownloadAfter
        };

        /// <summary>
        /// Only used for the warning about a close element with another tag; the comparison ignores
        /// case.
        /// </summary>
        private const string SpanElementTagName = "span";

        // we are matching HTML Element event names in between the HtmlElement.AttachEventHandler() call and the JavaScript method.  So we can't use the QnC convention of capitializing the first character here    
        private const string OnPropertyChangeEvent = "onpropertychange"; // IE:onPropertyChange; FF:onpropertychange
        #endregion privates

    }
}
