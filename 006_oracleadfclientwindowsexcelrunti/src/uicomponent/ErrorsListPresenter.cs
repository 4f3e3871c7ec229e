/*
 * Turns a list of synchronization errors into one HTML page and shows it in an ErrorBrowserForm as
 * a modal dialog. DisplayErrorsList handles the empty case with a plain alert. Otherwise
 * CreateHmtlPage fills one of two per-error templates for each message, chooses a left-to-right or
 * right-to-left head section and arrow, and wraps everything in the page template. Through its out
 * flag it also reports whether any error has details. The head sections carry the styles and the
 * script functions highlight and drill, which the with-detail template calls from its summary div.
 * They underline the title on hover and show or hide the details div on click, relying on the
 * element order of that template.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using oracle.adf.client.windows.common.ui;
using oracle.adf.client.windows.common;
using oracle.adf.client.windows.common.resources;
using oracle.adf.client.windows.datamanager;
using oracle.adf.client.windows.common_internal.browser;

namespace oracle.adf.client.windows.excel.runtime.uicomponent
{
  /// <summary>
  /// This class knows how to create HTML to present a list of errors.
  /// This class is thread-safe
  /// </summary>
  internal static class ErrorsListPresenter
  {
    /// <summary>
    /// This method presents the user with an overview and detail regions.
    /// </summary>
    /// <param name="title">Window title</param>
    /// <param name="prompt">Window prompt</param>
    /// <param name="errors">List of error messages</param>
    internal static void DisplayErrorsList(string title, string prompt, List<SyncErrorMessage> errors)
    {
      // A null or empty list shows a message box instead, made of the prompt (if there is one),
      // two line breaks and the "none" resource text.
      if (errors == null || errors.Count == 0)
      {
        StringBuilder builder;
        if (String.IsNullOrEmpty(prompt))
        {
          builder = new StringBuilder();
        }
        else
        {
          builder = new StringBuilder(prompt).AppendLine().AppendLine();
        }
        builder.Append(RTWorkbookContext.OverrideResources.GetString("MESSAGE_DETAILS_NONE"));
        MsgUtils.Alert(builder.ToString(), title, MessageBoxIcon.Error);
        return;
      }

      bool hasAnyDetails = false;
      // hasAnyDetails is set only through the out parameter, and it decides whether the dialog
      // shows the click-to-expand help text.
      string doc = CreateHmtlPage(prompt, errors, out hasAnyDetails);
      using (ErrorBrowserForm errorBrowser = new ErrorBrowserForm(doc, hasAnyDetails, Encoding.UTF8))
      {
        errorBrowser.Text = title;
        const int initialHeightSansMsg = 100;
        const int heightPerMsg = 83;
        // The dialog height grows with the number of errors. Three errors ask for 100 + 83 × 3 =
        // 349 pixels, and ten ask for 930, which SetSize then limits to 80% of the screen working
        // area. The width is always requested as 500.
        int height = initialHeightSansMsg + (heightPerMsg * Math.Max(1, errors.Count));
        errorBrowser.SetSize(500, height);
        // The using block disposes the form once the modal dialog closes.
        errorBrowser.ShowDialog(ParentWindow.GetInstance);
      }
    }

    /// <summary>
    /// Given a List of ErrorMessage, construct an HTML formatted string.
    /// </summary>
    /// <param name="prompt">Window prompt</param>
    /// <param name="errors">List of ErrorMessage objects to display</param>
    /// <param name="hasDetails">Whether any of the ErrorMessage objects have an associated detail string</param>
    /// <returns>String of HTML</returns>
    private static string CreateHmtlPage(string prompt, List<SyncErrorMessage> errors, out bool hasDetails)
    {
      hasDetails = false;
      bool rtl = CultureUtil.IsRightToLeft();
      StringBuilder errorsHtml = new StringBuilder();
      string errorHtml;
      // The arrow points toward the reading direction, so RTL pages get the left-facing one, and
      // the RTL head section's drill function puts that same arrow back when the details collapse.
      string arrow = rtl ? leftFacingArrow : rightFacingArrow;

      foreach (SyncErrorMessage message in errors)
      {

        // Summary and detail are HTML-encoded, so markup characters in server messages show as
        // text rather than changing the page. An empty or null detail selects the template that
        // has no click handler. hasDetails becomes true as soon as one message has a detail.
        if (String.IsNullOrEmpty(message.Detail))
        {
          errorHtml = String.Format(HtmlMessageTemplateNoDetail, arrow, WebUtility.HtmlEncode(message.Summary));
        }
        else
        {
          errorHtml = String.Format(HtmlMessageTemplateWithDetail, arrow, WebUtility.HtmlEncode(message.Summary), WebUtility.HtmlEncode(message.Detail));
          hasDetails = true;
        }
        errorsHtml.AppendLine(errorHtml);
      }

      // Only the page template is used as a format string. The head sections go in as arguments,
      // so the braces in their CSS and script need no escaping. A literal brace added to
      // HtmlPageTemplate or to the message templates would have to be doubled. A null prompt
      // encodes to null and formats as an empty heading.
      return rtl ?
          String.Format(HtmlPageTemplate, "rtl", HtmlHeadSectionRTL, WebUtility.HtmlEncode(prompt), errorsHtml.ToString()) :
          String.Format(HtmlPageTemplate, "ltr", HtmlHeadSectionLTR, WebUtility.HtmlEncode(prompt), errorsHtml.ToString());
    }

    #region fields

    // This is the plain HTML wrapper
    private const string HtmlPageTemplate = @"
      <html dir=""{0}"">
      	<head>
         <meta http-equiv=""Content-type"" content=""text/html;charset=UTF-8"" /> 
         {1}
	      </head>
         <body>
		      <h4>{2}</h4>
		      <div id=""errors"">
            {3}
		      </div>
        </body>
      </html>
      ";
    // This is the style sheet and embedded JavaScript - for left-to-right
    private const string HtmlHeadSectionLTR = @"
		<style type=""text/css"">
			body {background-color:#ece9d8; font-family:Tahoma; font-size:11px;}
			h4 {font-size: 11px; font-weight:bold;}
			#errors {margin:10;}
			.error {margin:10;}
			.summaryWithDetail {text-decoration: none; cursor: pointer;}
			.summaryNoDetail {text-decoration: none;}
			.disclosure {margin:0 0 0 -15; float: left;}
			.details {padding:4 10 10 10; clear: both; display: none;}
		</style>
		<script type=""text/javascript"">
		<!--
			function highlight(o) {
				var inFocus = (o.childNodes[1].style.textDecoration == 'underline') ? true : false;
				o.childNodes[1].style.textDecoration = (inFocus) ? 'none' : 'underline' ;
			}

			function drill(o) {
				var details = o.nextSibling;
				var showingDetails = (details.style.display == 'block') ? true : false;
				details.style.display = (showingDetails) ? 'none' : 'block';
				o.childNodes[0].innerHTML = (showingDetails) ? '\&\#9656\;' : '\&\#9662\;' ;
			}
		// -->
		</script>
      ";
    // This is the style sheet and embedded JavaScript - for right-to-left
    private const string HtmlHeadSectionRTL = @"
		<style type=""text/css"">
			body {background-color:#ece9d8; font-family:Tahoma; font-size:11px;}
			h4 {font-size: 11px; font-weight:bold;}
			#errors {margin:10;}
			.error {margin:10;}
			.summaryWithDetail {text-decoration: none; cursor: pointer;}
			.summaryNoDetail {text-decoration: none;}
			.disclosure {margin:0 -15 0 0; float: right;}
			.details {padding:4 10 10 10; clear: both; display: none;}
		</style>
		<script type=""text/javascript"">
		<!--
			function highlight(o) {
				var inFocus = (o.childNodes[1].style.textDecoration == 'underline') ? true : false;
				o.childNodes[1].style.textDecoration = (inFocus) ? 'none' : 'underline' ;
			}

			function drill(o) {
				var details = o.nextSibling;
				var showingDetails = (details.style.display == 'block') ? true : false;
				details.style.display = (showingDetails) ? 'none' : 'block';
				o.childNodes[0].innerHTML = (showingDetails) ? '\&\#9666\;' : '\&\#9662\;' ;
			}
		// -->
		</script>
      ";
    // right facing arrow, used in the summary region for LTR
    private const string rightFacingArrow = "&#9656;";
    // left facing arrow, used in the summary region for RTL
    private const string leftFacingArrow = "&#9666;";
    // This is the block of HTML that will be repeated for each error message that has details
    // {0} - right- or left-facing arrow
    // {1} - error summary
    // {2} - error detail
    private const string HtmlMessageTemplateWithDetail = @"
      <div class=""error"">
			<div class=""summaryWithDetail"" onclick=""drill(this)"" onmouseover=""highlight(this)"" onmouseout=""highlight(this)"">
				<div class=""disclosure"">{0}</div>
			 	<div class=""title"">{1}</div>
			</div>
			<div class=""details"">
            {2}
			</div>
		</div>
      ";
    // This is the block of HTML that will be repeated for each error message that has no details
    // {0} - right- or left-facing arrow
    // {1} - error summary
    private const string HtmlMessageTemplateNoDetail = @"
      <div class=""error"">
			<div class=""summaryNoDetail"">
				<div class=""disclosure"">{0}</div>
			 	<div class=""title"">{1}</div>
			</div>
		</div>
      ";
    #endregion
  }
}
