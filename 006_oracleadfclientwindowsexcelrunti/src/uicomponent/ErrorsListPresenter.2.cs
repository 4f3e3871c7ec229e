/*
 * Builds an HTML page listing error messages from a subclass's GetErrors and shows it in a modal
 * browser-based dialog. CreateErrorsContent fetches the errors and turns them into a body section
 * through CreateHtmlBody: a prompt heading, an optional summary line, and one block per error. It
 * also records the error count and whether any error carries detail text. DisplayErrorsList then
 * reads HtmlPage, which wraps that body with the head section, text direction and language, and
 * sizes the form from the recorded count. CreateErrorsContent must run first, or the page has an
 * empty body and the dialog gets the minimum height.
 */
namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Text;
    using System.Windows.Forms;

    using oracle.adf.client.windows.common;
    using oracle.adf.client.windows.common.internet;
    using oracle.adf.client.windows.common.logging;
    using oracle.adf.client.windows.common.resources;
    using oracle.adf.client.windows.common.ui;
    using oracle.adf.client.windows.datamanager;
    using oracle.adf.client.windows.excel.runtime.res;

    /// <summary>
    /// Abstract base class for ErrorsList presenters. Serves as the ErrorListDialog's models.
    /// </summary>
    internal abstract class ErrorsListPresenter
    {
        /// <summary>
        /// Base height passed to SetSize, plus 83 for each error counted in CreateErrorsContent,
        /// with at least one row. For example, 3 errors give 100 + 83 * 3 = 349, and 0 errors give
        /// 100 + 83 = 183.
        /// </summary>
        private const int TopHtml = 100;
        private const int IncrementalHeightOfEachError = 83;

        /// <summary>
        /// Placeholders: {0} is the direction, used both as the dir attribute and as the body class
        /// so the .ltr/.rtl style rules pick the correct side; {1} is the head section; {2} is the
        /// body; {3} is the language tag; {4} is the window title.
        /// </summary>
        private const string HtmlPageTemplate = "\r\n      <!DOCTYPE html>\r\n      <html dir=\"{0}\" lang=\"{3}\">\r\n      \t<head>\r\n         <meta http-equiv=\"Content-type\" content=\"text/html;charset=UTF-8\" />\r\n         <title>{4}</title>\r\n         {1}\r\n         </head>\r\n         <body class=\"{0}\">\r\n            {2}\r\n        </body>\r\n      </html>\r\n      ";

        /// <summary>
        /// {0} becomes the prompt heading and {1} the concatenated message blocks built by
        /// CreateHtmlBody.
        /// </summary>
        private const string HtmlBodySectionTemplate = "\r\n      <h4 class=\"ul\">{0}</h4>\r\n      {1}\r\n      ";

        /// <summary>
        /// This template itself goes through string.Format, so every literal CSS and script brace
        /// is doubled. {0} and {1} become the tooltip the drill script gives the disclosure link
        /// after collapsing and after expanding. The script compares the parent's class against the
        /// exact string 'message expanded', so the block templates must keep that exact class
        /// spelling.
        /// </summary>
        private const string HtmlHeadSectionTemplate = "\r\n\t\t<style type=\"text/css\">\r\n\t\t\tbody {{ margin: 0px 10px 10px 10px; background-color: #ffffff; font-family: \"Helvetica Neue\", Helvetica, Arial, sans-serif; font-size: 12px; }}\r\n         h4.ul {{ font-weight: bold; font-size: 12px; color: #252525; padding: 13px 0px 11px 0px; margin: 0px 0px 12px 0px; border-bottom: 1px solid #d6dfe6; }}\r\n         .message {{ margin-bottom: 7px; position:relative; }}\r\n         .message_text {{ line-height: 16px; line-spacing:normal; color: #333333; word-wrap: break-word; }}\r\n         .ltr .message_text {{ margin-left: 40px; }}\r\n         .rtl .message_text {{ margin-right: 40px; }}\r\n         .ltr .summary .message_text {{ margin-left: 20px; }}\r\n         .rtl .summary .message_text {{ margin-right: 20px; }}\r\n         .details {{ margin-top: 4px; }}\r\n         .collapsed .details {{ display: none; }}\r\n         .expanded .details {{ display: block; }}\r\n         .icon {{ background-repeat: no-repeat; background-position: center center; height: 16px; width: 16px; position:absolute; }}\r\n         .ltr .status {{ left: 20px; }}\r\n         .rtl .status {{ right: 20px; }}\r\n         .ltr .summary .status {{ left: 0px; }}\r\n         .rtl .summary .status {{ right: 0px; }}\r\n         .error {{ background-image: url(data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAABAAAAAQCAYAAAAf8/9hAAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAAAZdEVYdFNvZnR3YXJlAEFkb2JlIEltYWdlUmVhZHlxyWU8AAABNElEQVQ4T6VTSWoCQRStVcATCBFD3Kon0DtGFxE8RE6guMmw0qVxRNQoeIBk0aYN5Xvl/81vhyDY8Oga/nv1R/fisu4IReyfgCEQCQZyxruUvd3c4fIZ+Ou6nJ+6vP9yDwFc84x3QBPIqJAKkNx+d/d+DcJ/+IANbDsAOU4FGteQVZi24m0QKAG7lbwctd98PJr5zWMl8YTreDzzUes1nNGWHHIpUGN8qh4Ppp7fbrEOIptCNaz5xZ+TxE5yUqPAkElSAZKUwH+ynq9SXpFDLgW26v45keDNEdmEsT0vYNy24djqLA95+D4NwZD5sg3HJlZC6F9Oorhtc2KT2Ds0Vp0C5ZMyomRXlrF8SyM1bCfe3Mr0JBkmxscksbw6TBLzxWGyU8nWrgMj4Bf4AfpyxnylxnkPKzT7Hg0+UyIAAAAASUVORK5CYII=); }}\r\n         .warning {{ background-image: url(data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAABAAAAAQCAYAAAAf8/9hAAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAAAZdEVYdFNvZnR3YXJlAEFkb2JlIEltYWdlUmVhZHlxyWU8AAAA8klEQVQ4T52RTQrCMBBGcwdXnsDfE4h6R/duXIgWBN0JllIRXOheQQRd1Au4U6yMmTSjccwUtfDRNiRv3kxU2FFKSFGvb3S2OgVpn3QY16f7QMFuqEB/934FNFZdBde5gktsAKlOyQeRDGbJOANgDiMD6X8LaK5tdQLgWx++65Q5xGcQUnW4nQGTZ8EBb9XBPmRiLSquBQdEbu8cYGcxkAAt3jsHOLOoEsQ1iJLJa/K42Qc4ZjfytCBA2zd5M8Q0G6LnRmpoQYD4xKrzQ+6/tQgI4K1uWnCuUbCoo4FYXWoBYWSBgI8e8/T5LBCwRMifWTwAVnYoh1Y4RmAAAAAASUVORK5CYII=); }}\r\n         .ok {{ background-image: url(data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAABAAAAAQCAYAAAAf8/9hAAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAAAZdEVYdFNvZnR3YXJlAEFkb2JlIEltYWdlUmVhZHlxyWU8AAABk0lEQVQ4T2OInsTOgIb1gfwJQHwZiL9A8RWomDa6emTNnEDJ6UD8L2upwP/CdSL/SzeLgTGIDRIDyv0F4hlADFIL1gszgA3I2ZO+kO9/2RZxvBikBqh2LxCD9MANmEKMZpjhUEOmwQzQATL+ELIZJN97wPb/u2+P/h9/MB/kij9ArAPyQj/If4QMmHTE/f/Xn+/+g8DD92dhYTIBZMBlUCDBDKjYKoVh2Mzjwf9//P4M1nzv7fH/dTtUwQEL1HsFZMCn0k1iYE0Xnq7///H78/99Bx3ghiw8k/D/99+fYM3XX+75X71dASwH0gPU+xnFgAfvToEVfvv14f/Uo97/V17I/f/33x+w2IWnG/5XbpOBG1y6WRxkwE8UL9TsUPp/6/UBsIZff77//weEIHDy4eL/6F4rWg/2wnWMQATZArINBg7enfq/fIsERrhAExY4EDGiEWQbKKp23GjHGTvI0QgyhKKEBDKA4qQMMgSUQWbCMlPRelFgRgJGF5GZCTlXGkCz7g0g/QuIQVkalp1B4YWS/QGS0xphew5JBwAAAABJRU5ErkJggg==); }}\r\n         .ltr .disclose {{ left: 0px; }}\r\n         .rtl .disclose {{ right: 0px; }}\r\n         .ltr .collapsed .disclose {{ background-image: url(data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAABAAAAAQCAYAAAAf8/9hAAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAABmSURBVDhPY2AYtKC9Z0IXEDOS7UCg5v9APA+ImckyBGoAyJCNQMxJsiFIBoAMOQDEAiQZgmYAyJDzQCxBtCFYDAAZspsSAy5S4oKDlIQBRbEwH2gzC9H+RlYI1NhNUUoky9YB0QQACJBsLaWt+bkAAAAASUVORK5CYII=); }}\r\n         .ltr .collapsed .disclose:hover {{ background-image: url(data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAABAAAAAQCAYAAAAf8/9hAAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAABmSURBVDhPY2AYtKB19/MuIGYk24FAzf+BeB4QM5NlCNQAkCEbgZiTZEOQDAAZcgCIBUgyBM0AkCHngViCaEOwGAAyZDclBlykxAUHKQkDimJhPtBmFqL9jawQqLGbopRIlq0DogkAFweD5RZoxCsAAAAASUVORK5CYII=); }}\r\n         .ltr .collapsed .disclose:active {{ background-image: url(data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAABAAAAAQCAYAAAAf8/9hAAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAABmSURBVDhPY2AYtIC16FwXEDOS7UCg5v9APA+ImckyBGoAyJCNQMxJsiFIBoAMOQDEAiQZgmYAyJDzQCxBtCFYDAAZspsSAy5S4oKDlIQBRbEwH2gzC9H+RlYI1NhNUUoky9YB0QQAfuFbSXWsc24AAAAASUVORK5CYII=); }}\r\n         .rtl .collapsed .disclose {{ background-image: url(data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAABAAAAAQCAYAAAAf8/9hAAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAABtSURBVDhPY2AY9KC9ZwIjEHeR5VCgRmYgngfE/0k2AKiJE4g3gjSTbABQgwAQH4BpJskAoGIJID6PrJlUA3ajaybVAJALLpLtAlBoQ8PgIFlhAIsuimIByRAWoEHzSQoD9AQDTYndJCekoaMBAOGQbC3UcxNcAAAAAElFTkSuQmCC); }}\r\n         .rtl .collapsed .disclose:hover {{ background-image: url(data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAABAAAAAQCAYAAAAf8/9hAAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAABtSURBVDhPY2AY9KB193NGIO4iy6FAjcxAPA+I/5NsAFATJxBvBGkm2QCgBgEgPgDTTJIBQMUSQHweWTOpBuxG10yqASAXXCTbBaDQhobBQbLCABZdFMUCkiEsQIPmkxQG6AkGmhK7SU5IQ0cDADIWg+XeGgHqAAAAAElFTkSuQmCC); }}\r\n         .rtl .collapsed .disclose:active {{ background-image: url(data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAABAAAAAQCAYAAAAf8/9hAAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAABtSURBVDhPY2AY9IC16BwjEHeR5VCgRmYgngfE/0k2AKiJE4g3gjSTbABQgwAQH4BpJskAoGIJID6PrJlUA3ajaybVAJALLpLtAlBoQ8PgIFlhAIsuimIByRAWoEHzSQoD9AQDTYndJCekoaMBACjwW0mWr5OVAAAAAElFTkSuQmCC); }}\r\n         .ltr .expanded .disclose {{ background-image: url(data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAABAAAAAQCAYAAAAf8/9hAAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAAA/SURBVDhPY2AYBSSFQHvPhHqSNCArBmkG4v9kGQDTTJYByJpJNgBdM0kGYNNMtAG4NBNlAD7NRBlAVjQNbU0AkdpayUxN1msAAAAASUVORK5CYII=); }}\r\n         .ltr .expanded .disclose:hover {{ background-image: url(data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAABAAAAAQCAYAAAAf8/9hAAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAAA/SURBVDhPY2AYBSSFQOvu5/UkaUBWDNIMxP/JMgCmmSwDkDWTbAC6ZpIMwKaZaANwaSbKAHyaiTKArGga2poAbrZtWQ5/Q0MAAAAASUVORK5CYII=); }}\r\n         .ltr .expanded .disclose:active {{ background-image: url(data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAABAAAAAQCAYAAAAf8/9hAAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAAA/SURBVDhPY2AYBSSFAGvRuXqSNCArBmkG4v9kGQDTTJYByJpJNgBdM0kGYNNMtAG4NBNlAD7NRBlAVjQNbU0AvUFNkU4ZDPUAAAAASUVORK5CYII=); }}\r\n         .rtl .expanded .disclose {{ background-image: url(data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAABAAAAAQCAYAAAAf8/9hAAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAAA9SURBVDhPY2AYBRgh0N4zoZ6iYAEa8J8iQ6AGkG8IkgHkGYJmAOmGYDGANENwGEC8IXgMIN4QitLB0NMMAAa2WslDDntSAAAAAElFTkSuQmCC); }}\r\n         .rtl .expanded .disclose:hover {{ background-image: url(data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAABAAAAAQCAYAAAAf8/9hAAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAAA9SURBVDhPY2AYBRgh0Lr7eT1FwQI04D9FhkANIN8QJAPIMwTNANINwWIAaYbgMIB4Q/AYQLwhFKWDoacZAJDSbVkcZEErAAAAAElFTkSuQmCC); }}\r\n         .rtl .expanded .disclose:active {{ background-image: url(data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAABAAAAAQCAYAAAAf8/9hAAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAAA9SURBVDhPY2AYBRghwFp0rp6iYAEa8J8iQ6AGkG8IkgHkGYJmAOmGYDGANENwGEC8IXgMIN4QitLB0NMMALauTZHE8MdVAAAAAElFTkSuQmCC); }}\r\n\t\t</style>\r\n\t\t<script type=\"text/javascript\">\r\n\t\t\tfunction drill(o) {{\r\n\t\t\t\tvar showingDetails = (o.parentNode.className == 'message expanded') ? true : false;\r\n            o.parentNode.className = (showingDetails) ? 'message collapsed' : 'message expanded';\r\n            o.title = (showingDetails) ? '{0}' : '{1}';\r\n\t\t\t}}\r\n\t\t</script>\r\n      ";

        /// <summary>
        /// Blocks start collapsed, so the details div is hidden until drill runs. {0} is the link's
        /// initial expand tooltip, {1} the severity CSS class, {2} the icon tooltip, and {3} and
        /// {4} the escaped summary and detail.
        /// </summary>
        private const string HtmlMessageTemplateWithDetail = "\r\n      <div class=\"message collapsed\">\r\n         <a href=\"#\" class=\"icon disclose\" onclick=\"drill(this)\" title=\"{0}\"></a>\r\n         <div class=\"icon status {1}\" title=\"{2}\"></div>\r\n         <div class=\"message_text\">{3}</div>\r\n         <div class=\"message_text details\">{4}</div>\r\n      </div>\r\n      ";

        /// <summary>
        /// {0} is either "summary" or empty; the summary class changes the icon position and text
        /// indent through the .summary style rules.
        /// </summary>
        private const string HtmlMessageTemplateNoDetail = "\r\n      <div class=\"message {0}\">\r\n         <div class=\"icon status {1}\" title=\"{2}\"></div>\r\n         <div class=\"message_text\">{3}</div>\r\n      </div>\r\n      ";

        /// <summary>
        /// Set by CreateErrorsContent and used only to compute the dialog height; it is 0 when
        /// retrieval failed or returned nothing.
        /// </summary>
        private int m_errorCount;
        /// <summary>
        /// Passed to the dialog form so it knows whether any block has expandable details.
        /// </summary>
        private bool m_hasDetails;

        /// <summary>
        /// Constructs a new instance of the ErrorsListPresenter.
        /// </summary>
        /// <param name="resourceManager">The RuntimeResourceManager.</param>
        protected ErrorsListPresenter(RuntimeResourceManager resourceManager)
        {
            // Supplies the overridable message texts used for the none and parse-failure cases.
            this.ResourceManager = resourceManager;
        }

        /// <summary>
        /// Gets or sets the error dialog's title.
        /// </summary>
        protected string Title { get; set; }

        /// <summary>
        /// Gets or sets the content that immediately precedes the list of error messages.
        /// </summary>
        protected string Prompt { get; set; }

        /// <summary>
        /// Gets or sets the summary error message.
        /// </summary>
        protected string Summary { get; set; }

        /// <summary>
        /// Gets or sets the HTML to be rendered in the body of the browser control.
        /// </summary>
        private string HtmlBody { get; set; }

        /// <summary>
        /// Gets the complete HTML to be rendered within the browser control.
        /// </summary>
        internal string HtmlPage
        {
            get
            {
                // The same value drives both the dir attribute and the body class that the
                // stylesheet keys on.
                string direction = CultureUtil.IsRightToLeft() ? "rtl" : "ltr";
                string lang = CultureUtil.Preferred.Name;
                // Rebuilt on every read, so culture and resource texts are taken at display time.
                // If CreateErrorsContent never ran, HtmlBody is null, which string.Format renders
                // as empty.
                return string.Format(HtmlPageTemplate, direction, GetHtmlHeadSection(), this.HtmlBody, lang, this.Title);
            }
        }

        /// <summary>
        /// Gets the RuntimeResourceManager.
        /// </summary>
        protected RuntimeResourceManager ResourceManager { get; private set; }

        /// <summary>
        /// Creates the HTML content to be displayed in the error dialog.
        /// </summary>
        /// <param name="otherErrorsContent"></param>
        /// <returns>True on success; otherwise, false.</returns>
        internal bool CreateErrorsContent(ErrorsListPresenter otherErrorsContent = null)
        {
            bool hasDetails;
            // Starting from the other presenter's body puts its section first, with this
            // presenter's section appended after it. Each call resets HtmlBody rather than adding
            // to an earlier run.
            this.HtmlBody = (otherErrorsContent == null) ? string.Empty : otherErrorsContent.HtmlBody;

            List<SyncErrorMessage> errors;
            try
            {
                // Any exception from the subclass is caught. The body then shows the parse-failure
                // text as an Error summary with no items, the count is 0, and the method returns
                // false.
                errors = this.GetErrors();
            }
            catch (Exception ex)
            {
                Logger.CommonLogger.LogVerbose(ex, "failed to retrieve errors");

                errors = new List<SyncErrorMessage>();
                this.m_errorCount = 0;
                this.HtmlBody += this.CreateHtmlBody(errors, out hasDetails, this.ResourceManager.GetOverride("MESSAGE_DETAILS_PARSE_FAILURE"), MessageSeverity.Error);
                this.m_hasDetails = hasDetails;
                return false;
            }

            // A null list is treated like an empty one. Without a summary, a "none" message is
            // shown with OK severity; with a summary, that summary is shown as an error.
            if (errors == null || errors.Count == 0)
            {
                this.m_errorCount = 0;

                if (string.IsNullOrWhiteSpace(this.Summary))
                {
                    this.HtmlBody += this.CreateHtmlBody(new List<SyncErrorMessage>(), out hasDetails, this.ResourceManager.GetOverride("MESSAGE_DETAILS_NONE"), MessageSeverity.OK);
                }
                else
                {
                    this.HtmlBody += this.CreateHtmlBody(new List<SyncErrorMessage>(), out hasDetails, this.Summary, MessageSeverity.Error);
                }
            }
            else
            {
                this.m_errorCount = errors.Count;
                // Unknown tells CreateHtmlBody to derive the summary's severity from the most
                // severe error in the list.
                this.HtmlBody += this.CreateHtmlBody(errors, out hasDetails, this.Summary, MessageSeverity.Unknown);
            }

            // Reflects whichever branch ran, so a list whose errors all lack detail leaves this
            // false.
            this.m_hasDetails = hasDetails;
            return true;
        }

        /// <summary>
        /// Displays an error message box indicating that parsing of error messages failed.
        /// </summary>
        internal void DisplayParseErrorMessage()
        {
            // Uses the same resource key as the failure body built in CreateErrorsContent, so the
            // alert and the dialog text match.
            MsgUtils.Alert(this.ResourceManager.GetOverride("MESSAGE_DETAILS_PARSE_FAILURE"), this.Title, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Displays a dialog that shows the list of errors.
        /// </summary>
        internal void DisplayErrorsList()
        {
            // With headless mode enabled, no window or browser is created; the title and body are
            // only logged, and the method returns.
            if (ClientInfo.Instance.Headless.Enabled)
            {
                Logger.CommonLogger.LogVerbose(StringHelper.SafeFormat("Headless mode -- title: {0}, prompt {1}", this.Title, this.HtmlBody));
                return;
            }

            // The browser support is prepared before the form that renders HtmlPage is
            // constructed.
            ExcelController.CurrentController.EnsureWebBrowser();

            // The using block disposes the form once ShowDialog returns.
            using (var errorsListForm = new WebView2ErrorForm(this.HtmlPage, this.m_hasDetails, this.ResourceManager))
            {
                // The context string carries the concrete type name, the title and the body
                // length; the null-conditional gives an empty length when the body was never
                // built.
                errorsListForm.SetOwnerContext(string.Format("{0}: {1}, ({2})", this.GetType().Name, this.Title, this.HtmlBody?.Length));
                Logger.CommonLogger.LogInfo("Showing errors dialog: {0} (WebView2)", this.Title);

                errorsListForm.Text = this.Title;
                // Math.Max keeps at least one row of height for the summary or "none" line when
                // m_errorCount is 0.
                var height = TopHtml + (IncrementalHeightOfEachError * Math.Max(1, this.m_errorCount));
                errorsListForm.SetSize(500, height);
                // Modal: this call blocks until the user closes the dialog.
                errorsListForm.ShowDialog(ParentWindow.GetInstance);
            }
        }

        /// <summary>
        /// Concrete classes must implement this to return a list of errors to be displayed.
        /// </summary>
        /// <returns>A list of error messages.</returns>
        protected abstract List<SyncErrorMessage> GetErrors();

        /// <summary>
        /// This method creates HTML from the given list of error messages.
        /// </summary>
        /// <param name="errors">The errors to be inserted into the HTML content.</param>
        /// <param name="hasDetails">Indicates whether the HTML content includes detailed messages.</param>
        /// <param name="summaryMessage">The optional summary error message.</param>
        /// <param name="summarySeverity">The summary message's severity</param>
        /// <returns>An HTML string representing the body of the errors list content.</returns>
        private string CreateHtmlBody(List<SyncErrorMessage> errors, out bool hasDetails, string summaryMessage, MessageSeverity summarySeverity = MessageSeverity.Error)
        {
            // Becomes true only when at least one error has non-empty Detail text.
            hasDetails = false;
            var sb = new StringBuilder();
            string htmlContent;
            // An empty summary produces no summary line, leaving only the prompt heading and the
            // error blocks.
            if (!string.IsNullOrEmpty(summaryMessage))
            {
                if (summarySeverity == MessageSeverity.Unknown)
                {
                    // The search starts at OK (2) and keeps the minimum, because the enum orders
                    // Error = 0 < Warning = 1 < OK = 2. For example, errors with Warning and OK
                    // give min(1, 2) = 1, so Warning. Any Error makes the summary an Error, an
                    // empty list leaves it OK, and Unknown (3) never wins.
                    var summaryMessageBySeverity = (int)MessageSeverity.OK;

                    foreach (SyncErrorMessage error in errors)
                    {
                        summaryMessageBySeverity = Math.Min((int)error.Severity, summaryMessageBySeverity);
                    }

                    summarySeverity = (MessageSeverity)summaryMessageBySeverity;
                }

                htmlContent = GetHtmlMessageNoDetail(summaryMessage, summarySeverity, isSummary: true);
                sb.AppendLine(htmlContent);
            }

            foreach (SyncErrorMessage error in errors)
            {
                // Errors without detail get no disclosure link, only an icon and text.
                if (string.IsNullOrEmpty(error.Detail))
                {
                    htmlContent = GetHtmlMessageNoDetail(error.Summary, error.Severity);
                }
                else
                {
                    htmlContent = GetHtmlMessageWithDetail(error.Summary, error.Detail, error.Severity);
                    hasDetails = true;
                }

                sb.AppendLine(htmlContent);
            }

            // The prompt becomes the heading above the summary and items, even when both of those
            // are empty.
            return string.Format(HtmlBodySectionTemplate, this.Prompt, sb.ToString());
        }

        /// <summary>
        /// This method returns the HTML content that defines the head section of the browser control HTML.
        /// </summary>
        /// <returns>The HTML for the head section of the browser control HTML.</returns>
        private static string GetHtmlHeadSection()
        {
            // ExpandIconAltText fills {0}, which drill assigns after collapsing, and
            // CollapseIconAltText fills {1}, assigned after expanding.
            var expandedIconAltText = ErrorListPresenterResources.ExpandIconAltText;
            var collapsedIconAltText = ErrorListPresenterResources.CollapseIconAltText;
            return string.Format(HtmlHeadSectionTemplate, expandedIconAltText, collapsedIconAltText);
        }

        /// <summary>
        /// This method generates the HTML content of a message with associated details.
        /// </summary>
        /// <param name="message">The error message.</param>
        /// <param name="details">The error message's detail text.</param>
        /// <param name="severity"></param>
        /// <returns>HTML content for this error message.</returns>
        private static string GetHtmlMessageWithDetail(string message, string details, MessageSeverity severity = MessageSeverity.Error)
        {
            // The block starts collapsed, so the link's initial tooltip is the expand text,
            // matching what drill sets after a collapse.
            var expandedIconAltText = ErrorListPresenterResources.ExpandIconAltText;
            var iconClass = GetStatusIconClassText(severity);
            var iconAltText = GetStatusIconAltText(severity);
            // Both strings are HTML-encoded before insertion so their characters render as text,
            // not markup.
            var escapedMessage = GetHtmlEscapedString(message);
            var escapedDetails = GetHtmlEscapedString(details);

            return string.Format(HtmlMessageTemplateWithDetail, expandedIconAltText, iconClass, iconAltText, escapedMessage, escapedDetails);
        }

        /// <summary>
        /// This method generates the HTML content of a message without details.
        /// </summary>
        /// <param name="message">The error message.</param>
        /// <param name="severity"></param>
        /// <param name="isSummary"></param>
        /// <returns>HTML content for this error message.</returns>
        private static string GetHtmlMessageNoDetail(string message, MessageSeverity severity = MessageSeverity.Error, bool isSummary = false)
        {
            // Only the summary line gets the extra class; item lines leave the slot empty, giving
            // class "message " in the template.
            var summaryClass = isSummary ? "summary" : string.Empty;
            var iconClass = GetStatusIconClassText(severity);
            var iconAltText = GetStatusIconAltText(severity);
            var escapedMessage = GetHtmlEscapedString(message);

            return string.Format(HtmlMessageTemplateNoDetail, summaryClass, iconClass, iconAltText, escapedMessage);
        }

        /// <summary>
        /// Unknown, or any other value, returns an empty tooltip.
        /// </summary>
        private static string GetStatusIconAltText(MessageSeverity severity)
        {
            switch (severity)
            {
                case MessageSeverity.Error:
                    return ErrorListPresenterResources.ErrorIconAltText;
                case MessageSeverity.Warning:
                    return ErrorListPresenterResources.WarningIconAltText;
                case MessageSeverity.OK:
                    return ErrorListPresenterResources.OkIconAltText;
            }

            return string.Empty;
        }

        private static string GetStatusIconClassText(MessageSeverity severity)
        {
            // The returned name must match the .error, .warning and .ok style rules. Unknown
            // yields an empty class, so no status image is drawn.
            switch (severity)
            {
                case MessageSeverity.Error:
                    return "error";
                case MessageSeverity.Warning:
                    return "warning";
                case MessageSeverity.OK:
                    return "ok";
            }

            return string.Empty;
        }

        /// <summary>
        /// The numeric order matters: CreateHtmlBody takes the minimum value as the most severe, so
        /// reordering members changes which severity the summary receives.
        /// </summary>
        private enum MessageSeverity
        {
            Error = 0,
            Warning,
            OK,
            Unknown,
        }

        /// <summary>
        /// Returns null rather than an empty array when there are no errors. Each entry reads like
        /// "Warning: summary text". Any failure, including one from GetErrors, is rethrown wrapped
        /// in the automation exception.
        /// </summary>
        [ExcludeFromCodeCoverage]
        internal string[] GetMessagesForTestAPI()
        {
            try
            {
                List<SyncErrorMessage> errors = this.GetErrors();
                if (errors == null || errors.Count == 0)
                {
                    return null;
                }

                string[] messages = new string[errors.Count];
                for (int iIndex = 0; iIndex < errors.Count; iIndex++)
                {
                    messages[iIndex] = errors[iIndex].Severity.ToString() + ": " + errors[iIndex].Summary;
                }

                return messages;
            }
            catch (Exception throwable)
            {
                throw new RTErrors.UnexpectedAutomationErrorException(
                    throwable, "Unexpected problem attempting to retrieve errors list.");
            }
        }

        /// <summary>
        /// Applies the same blank-summary rule as CreateErrorsContent, so the reported summary
        /// matches the displayed one.
        /// </summary>
        [ExcludeFromCodeCoverage]
        internal string GetSummaryForTestAPI()
        {
            if (string.IsNullOrWhiteSpace(this.Summary))
            {
                return this.ResourceManager.GetOverride("MESSAGE_DETAILS_NONE");
            }

            return this.Summary;
        }

        [ExcludeFromCodeCoverage]
        internal string GetHtmlBodyForTestAPI()
        {
            // Rebuilds the content on each call, resetting the body, count and detail flag. The
            // result is ignored, so after a failure this returns the parse-failure body.
            this.CreateErrorsContent();
            return this.HtmlBody;
        }

        private static string GetHtmlEscapedString(string inputStr)
        {
            string escapedStr;
            try
            {
                // If encoding throws, the failure is logged and the message text of a new
                // FormatException is returned instead, so the unencoded input is not placed in the
                // page.
                escapedStr = InternetUtils.HtmlEncode(inputStr);
            }
            catch (Exception ex)
            {
                escapedStr = new FormatException().Message;
                Logger.CommonLogger.LogVerbose(ex, "unexpected exception escaping input string, returning: {0} for: {1}", escapedStr, inputStr);
            }

            return escapedStr;
        }
    }
}
