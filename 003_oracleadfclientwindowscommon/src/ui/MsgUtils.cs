/*
 * Routes user-facing reports through one path. Each Report overload picks a severity and a default
 * caption, then calls ReportAndLog. ReportAndLog fills in the message and details from an
 * exception and always logs. It then either queues Critical and Error reports on the shared
 * headless state or shows a MessageDialog owned by ParentWindow. Message and Alert wrap MessageBox
 * with the same headless check and return a fixed answer instead of showing anything. Other
 * helpers set localized button text, apply right-to-left layout, cap control widths and read the
 * headless flag from configuration.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Windows.Forms;
using oracle.adf.client.windows.common.logging;
using oracle.adf.client.windows.common.res;
using System.Resources;
using oracle.adf.client.windows.common.resources;

namespace oracle.adf.client.windows.common.ui
{
	/// <summary>
	/// This class sets up the mechanism for displaying UI-messages to the
	/// user.
	/// </summary>
	public static class MsgUtils
	{
		/// <summary>Verifies that the specified object is not null; if it is,
		/// an <see cref="ArgumentNullException"/> is thrown.</summary>
		/// <param name="o"></param>
		/// <param name="name"></param>
		[Obsolete("Use ArgumentNullException directly instead")]
		public static void AssertNotNull(object o, String name)
		{
			// Logs the exception before throwing it, so it is traced even if the caller catches
			// it.
			if (o == null)
			{
				ArgumentNullException ane = new ArgumentNullException(name);
				Logger.CommonLogger.LogError(ane, name);
				throw ane;
			}
		}

		/// <summary>
		/// Set the text for an OK and a CANCEL buttons.  This is useful for
		/// localization.  Either parameter can be null, which means skip
		/// that one.
		/// </summary>
		/// <param name="okBtn">The OK-button.
		/// <b>May be null</b>.</param>
		/// <param name="cancelBtn">The CANCEL-button.
		/// <b>May be null</b>.</param>
		public static void SetOkCancelButtonText(Button okBtn, Button cancelBtn)
		{
			// Each button is handled independently, and a null one is skipped.
			if (okBtn != null)
			{
				okBtn.Text = CommonResources.DlgMsgOkButtonLabel;
			}
			if (cancelBtn != null)
			{
				cancelBtn.Text = CommonResources.DlgMsgCancelButtonLabel;
			}
		}

		#region ReportCritical methods
		/// <summary>Display an exception to the user</summary>
		/// <param name="ex">The exception</param>
		public static void ReportCritical(Exception ex)
		{
			ReportCritical(null, null, ex);
		}

		/// <summary>Display a text message to the user</summary>
		/// <param name="message">The message text</param>
		public static void ReportCritical(String message)
		{
			// The cast selects the Exception overload; a bare null would be ambiguous with the
			// overload that takes a details string.
			ReportCritical(null, message, (Exception)null);
		}

		/// <summary>Display a text message and associated exception
		/// to the user.  This would commonly be used when
		/// discovering <em>Criticals</em>, such as "Cannot connect to database".
		/// </summary>
		/// <param name="message">The message text</param>
		/// <param name="ex">The exception</param>
		public static void ReportCritical(String message, Exception ex)
		{
			ReportCritical(null, message, ex);
		}
		
		/// <summary>Display a text message and associated exception
		/// to the user.  This would commonly be used when
		/// discovering <em>Criticals</em>, such as "Cannot connect to database".
		/// </summary>
		/// <param name="caption">The dialog box title</param>
		/// <param name="message">The message text</param>
		/// <param name="ex">The exception</param>
		public static void ReportCritical(String caption, String message,
			Exception ex)
		{
			// All exception-based Critical overloads end here; a null caption later becomes the
			// critical-log title resource.
			ReportAndLog(TraceEventType.Critical,
				CommonResources.LoggingCriticalTitle,
				caption, message, ex);
		}

		/// <summary>Display a text message and details about a critical condition
		/// to the user.  This would commonly be used when
		/// discovering Criticals, such as "Cannot connect to database".
		/// </summary>
		/// <param name="caption">The dialog box title</param>
		/// <param name="message">The message text</param>
		/// <param name="details">The details</param>
		public static void ReportCritical(String caption, String message,
			String details)
		{
			// Passing details directly skips exception unwinding, and the null exception makes Log
			// append the details to the logged text.
			ReportAndLog(TraceEventType.Critical,
				CommonResources.LoggingCriticalTitle,
				caption, message, null, details);
		}

		/// <summary>Display an exception to the user</summary>
		/// <param name="ex">The exception</param>
		public static void ReportError(Exception ex)
		{
			ReportError(null, null, ex);
		}

		/// <summary>Display a text message to the user</summary>
		/// <param name="message">The message text</param>
		public static void ReportError(String message)
		{
			ReportError(null, message, (Exception)null);
		}

		/// <summary>Display a text message and associated exception
		/// to the user</summary>
		/// <param name="message">The message text</param>
		/// <param name="ex">The exception</param>
		public static void ReportError(String message, Exception ex)
		{
			ReportError(null, message, ex);
		}

		/// <summary>Display a text message and associated exception
		/// to the user</summary>
		/// <param name="caption">The dialog box title</param>
		/// <param name="message">The message text</param>
		/// <param name="ex">The exception</param>
		public static void ReportError(String caption, String message,
			Exception ex)
		{
			ReportAndLog(TraceEventType.Error,
					CommonResources.LoggingErrorsTitle, caption, message, ex);
		}

		/// <summary>Display a text message and details about an error
		/// to the user.</summary>
		/// <param name="caption">The dialog box title</param>
		/// <param name="message">The message text</param>
		/// <param name="details">The details</param>
		public static void ReportError(String caption, String message,
			String details)
		{
			ReportAndLog(TraceEventType.Error,
				CommonResources.LoggingErrorsTitle, caption, message,
				null, details);
		}

		/// <summary>Display a text message about an error
		/// to the user.</summary>
		/// <param name="caption">The dialog box title</param>
		/// <param name="message">The message text</param>
		public static void ReportError(String caption, String message)
		{
			// With neither an exception nor details, the dialog shows no Details button.
			ReportAndLog(TraceEventType.Error,
					CommonResources.LoggingErrorsTitle, caption, message, null);
		}

		/// <summary>Display an exception to the user</summary>
		/// <param name="ex">The exception</param>
		public static void ReportWarning(Exception ex)
		{
			ReportWarning(null, null, ex);
		}

		/// <summary>Display a text message to the user</summary>
		/// <param name="message">The message text</param>
		public static void ReportWarning(String message)
		{
			ReportWarning(null, message, (Exception)null);
		}

		/// <summary>Display a text message and associated exception
		/// to the user</summary>
		/// <param name="message">The message text</param>
		/// <param name="ex">The exception</param>
		public static void ReportWarning(String message, Exception ex)
		{
			ReportWarning(null, message, ex);
		}

		/// <summary>Display a text message and associated exception
		/// to the user</summary>
		/// <param name="caption">The dialog box title</param>
		/// <param name="message">The message text</param>
		/// <param name="ex">The exception</param>
		public static void ReportWarning(String caption, String message,
			Exception ex)
		{
			ReportAndLog(TraceEventType.Warning,
				CommonResources.LoggingWarningsTitle, caption, message, ex);
		}

		/// <summary>Display a text message about a warning
		/// to the user.</summary>
		/// <param name="caption">The dialog box title</param>
		/// <param name="message">The message text</param>
		public static void ReportWarning(String caption, String message)
		{
			ReportAndLog(TraceEventType.Warning,
				CommonResources.LoggingWarningsTitle,
				caption, message, null);
		}

		/// <summary>Display a text message and details about a warning
		/// to the user.</summary>
		/// <param name="caption">The dialog box title</param>
		/// <param name="message">The message text</param>
		/// <param name="details">The details</param>
		public static void ReportWarning(String caption, String message,
			String details)
		{
			ReportAndLog(TraceEventType.Warning,
				CommonResources.LoggingWarningsTitle,
				caption, message, null, details);
		}

		/// <summary>Display an exception to the user</summary>
		/// <param name="ex">The exception</param>
		public static void ReportInfo(Exception ex)
		{
			ReportInfo(null, null, ex);
		}

		/// <summary>Display a text message to the user</summary>
		/// <param name="message">The message text</param>
		public static void ReportInfo(String message)
		{
			ReportInfo(null, message, (Exception)null);
		}

		/// <summary>Display a text message and associated exception
		/// to the user</summary>
		/// <param name="message">The message text</param>
		/// <param name="ex">The exception</param>
		public static void ReportInfo(String message, Exception ex)
		{
			ReportInfo(null, message, ex);
		}

		/// <summary>Display a text message and associated exception
		/// to the user</summary>
		/// <param name="caption">The dialog box title</param>
		/// <param name="message">The message text</param>
		/// <param name="ex">The exception</param>
		public static void ReportInfo(String caption, String message,
			Exception ex)
		{
			ReportAndLog(TraceEventType.Information,
				CommonResources.LoggingInformationTitle,
				caption, message, ex);
		}

		/// <summary>Display a text message and details about an informational
		/// message to the user.</summary>
		/// <param name="caption">The dialog box title</param>
		/// <param name="message">The message text</param>
		/// <param name="details">The details</param>
		public static void ReportInfo(String caption, String message,
			String details)
		{
			ReportAndLog(TraceEventType.Information,
			CommonResources.LoggingInformationTitle,
			caption, message, null, details);
		}
		#endregion

		#region Convenience methods for sending formatted msg to traceLog
		/// <summary>
		/// Return a formatted message, and guard against client
		/// messups.
		/// </summary>
		/// <param name="fmtString">Format-string</param>
		/// <param name="fmtToken1">First of the args to fmtString</param>
		/// <returns>The formatted message.</returns>
		[Obsolete("Use StringHelper.SafeFormat")]
		public static String SafeFormat(String fmtString, Object fmtToken1)
		{
			// All three SafeFormat overloads forward their arguments unchanged to
			// StringHelper.SafeFormat.
			return StringHelper.SafeFormat(fmtString, fmtToken1);
		}

		/// <summary>
		/// Return a formatted message, and guard against client
		/// messups.
		/// </summary>
		/// <param name="fmtString">Format-string</param>
		/// <param name="fmtToken1">First of the args to fmtString</param>
		/// <param name="fmtToken2">Second of the args to fmtString</param>
		/// <returns>The formatted message.</returns>
		[Obsolete("Use StringHelper.SafeFormat")]
		public static String SafeFormat(String fmtString, Object fmtToken1,
			Object fmtToken2)
		{
			return StringHelper.SafeFormat(fmtString, fmtToken1, fmtToken2);
		}

		/// <summary>
		/// Return a formatted message, and guard against client
		/// messups.
		/// </summary>
		/// <param name="fmtString">Format-string</param>
		/// <param name="fmtToken1">First of the args to fmtString</param>
		/// <param name="fmtToken2">Second of the args to fmtString</param>
		/// <param name="fmtToken3">Third of the args to fmtString</param>
		/// <returns>The formatted message.</returns>
		[Obsolete("Use StringHelper.SafeFormat")]
		public static String SafeFormat(String fmtString, Object fmtToken1,
			Object fmtToken2, Object fmtToken3)
		{
			return StringHelper.SafeFormat(fmtString, fmtToken1,
				fmtToken2, fmtToken3);
		}
		#endregion

		#region Logging of errors
		private static void ReportAndLog(TraceEventType type,
			String defaultCaption, String caption,
			String msgText, Exception ex)
		{
			String msg = msgText;
			// The exception message is used only when no text is given. For example,
			// ReportError(ex) shows ex.Message, while ReportError("Timeout", ex) shows "Timeout";
			// both get the unwound exception as details.
			if (msg == null && ex != null)
			{
				msg = ex.Message;
			}
			String details = null;
			if (ex != null)
			{
				// Details come only from the exception, so without one the dialog has no Details
				// button.
				details = Logger.UnwindException(ex);
			}
			ReportAndLog(type, defaultCaption, caption, msg, ex, details);
		}

		private static void ReportAndLog(TraceEventType type,
			String defaultCaption, String caption, String msg,
			Exception ex, String details)
		{
			// Tell the user
			if (caption == null)
			{
				// A null caption takes the severity's default title, and an empty caption is kept
				// as given.
				caption = defaultCaption ?? String.Empty;
			}
			// Logging happens before the headless check, so every report reaches the log in both
			// modes.
			Log(type, msg, details, ex);
			if (ClientInfo.Instance.Headless.Enabled)
			{
				// Do not show the dialogs and just trace errors
				if (type == TraceEventType.Critical ||
					type == TraceEventType.Error)
				{
					var msg2 =
						new ErrorMessage
						{
							Message = msg,
							Details = details,
							Cause = ex
						};

					// Only Critical and Error reports are queued; warnings and info in headless
					// mode are logged above and otherwise dropped.
					ClientInfo.Instance.Headless.AddErrorMessage(msg2);
				}
				// Returning here means no dialog is ever created in headless mode.
				return;
			}
			// GetIcon maps the severity. For example, Error gives MessageBoxIcon.Error, which
			// shares its value with Hand and so shows the system error icon.
			var dlg = new MessageDialog(caption, msg, details, GetIcon(type));
			try
			{
				dlg.ShowDialog(ParentWindow.GetInstance);
			}
			finally
			{
				// The dialog is disposed even if ShowDialog throws.
				dlg.Dispose();
			}
		}

		private static MessageBoxIcon GetIcon(TraceEventType type)
		{
			// Critical and Error share the error icon, and Verbose shows the question icon; other
			// event types such as Start or Stop get no icon.
			switch (type)
			{
				case TraceEventType.Critical:
				case TraceEventType.Error:
					return MessageBoxIcon.Error;
				case TraceEventType.Warning:
					return MessageBoxIcon.Warning;
				case TraceEventType.Information:
					return MessageBoxIcon.Information;
				case TraceEventType.Verbose:
					return MessageBoxIcon.Question;
			}
			return MessageBoxIcon.None;
		}

		private static void Log(TraceEventType type, string msg,
			string details, Exception ex)
		{
			var msgBld = new StringBuilder(msg);
			// With an exception, the logger receives it directly and the details already derived
			// from it are not repeated. Without one, the details go on a new line, so message A
			// and details B are logged as A, a line break, then B.
			if (ex == null && details != null)
			{
				msgBld.AppendLine();
				msgBld.Append(details);
			}
			String tracedMessage = msgBld.ToString();
			// Event types without a case, such as Start or Stop, log nothing.
			switch (type)
			{
				case TraceEventType.Critical:
					Logger.CommonLogger.LogCritical(ex, tracedMessage);
					break;
				case TraceEventType.Error:
					Logger.CommonLogger.LogError(ex, tracedMessage);
					break;
				case TraceEventType.Warning:
					Logger.CommonLogger.LogWarning(ex, tracedMessage);
					break;
				case TraceEventType.Information:
					Logger.CommonLogger.LogInfo(ex, tracedMessage);
					break;
				case TraceEventType.Verbose:
					Logger.CommonLogger.LogVerbose(ex, tracedMessage);
					break;
			}
		}
		#endregion

		#region Wrapper method for MessageBox.Show
		/// <summary>
		/// Show a message in a MessageBox
		/// </summary>
		/// <param name="owner">The parentWindow of the MessageBox</param>
		/// <param name="prompt">The message to display</param>
		/// <param name="caption">The title of the MessageBox</param>
		/// <param name="messageBoxButtons">The buttons to be displayed</param>
		/// <param name="messageBoxIcon">The icon to be displayed</param>
		/// <param name="messageBoxDefaultButton">The default button</param>
		/// <returns>The DialogResult</returns>
		private static DialogResult ShowMessage(IWin32Window owner,
			string prompt, string caption,
			MessageBoxButtons messageBoxButtons, MessageBoxIcon messageBoxIcon,
			MessageBoxDefaultButton messageBoxDefaultButton)
		{
			// Check for headless mode first
			if (ClientInfo.Instance.Headless.Enabled)
			{
				// Do not show the dialog, and return auto-result
				// eat up all ShowMessageBox's because this resolves for
				// the most part to GuiUtils.Message which is used for popping
				// up uncritical messages, that can safely be ignored
				// in headless mode.
				Logger.CommonLogger.LogInfo(StringHelper.SafeFormat(
					"Headless mode -- title: {0}, " +
					"prompt {1}", caption, prompt));
				// The prompt is only logged at info level, and callers receive the
				// GetHeadlessResult answer as if the user had pressed that button.
				return GetHeadlessResult(messageBoxButtons);
			}

			// On right-to-left machines, set prompt direction to RightToLeft
			if (CultureUtil.IsRightToLeft())
			{
				// Right-to-left cultures need both RightAlign and RtlReading, so the text is
				// right-aligned and read in right-to-left order.
				return MessageBox.Show(owner, prompt, caption,
					messageBoxButtons, messageBoxIcon, messageBoxDefaultButton,
					MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
			}
			return MessageBox.Show(owner, prompt, caption,	messageBoxButtons,
				messageBoxIcon, messageBoxDefaultButton);			
		}
		#endregion

		/// <summary>
		/// Set the culture (UI) direction to the form, based on the
		/// current language.
		/// </summary>
		/// <param name="form">The form.</param>
		public static void ConfigureCulture(Form form)
		{
			// Both branches set RightToLeft and RightToLeftLayout explicitly, so calling this
			// again after a culture change also undoes earlier mirroring.
			if (CultureUtil.IsRightToLeft())
			{
				form.RightToLeft = RightToLeft.Yes;
				form.RightToLeftLayout = true;
			}
			else
			{
				form.RightToLeft = RightToLeft.No;
				form.RightToLeftLayout = false;
			}
		}

		/// <summary>
		/// Set the culture (UI) direction to the UserControl, based on the
		/// current language.
		/// </summary>
		/// <param name="control">The UserControl.</param>
		public static void ConfigureCulture(UserControl control)
		{
			// Only RightToLeft is set here; the layout-mirroring flag is set only by the Form
			// overload.
			control.RightToLeft = (CultureUtil.IsRightToLeft()) ?
				RightToLeft.Yes : RightToLeft.No;
		}

		/// <summary>
		/// Wrapper method for MessageBox
		/// </summary>
		/// <param name="prompt">The message to display.</param>
		/// <param name="caption">The caption of the MessageBox.</param>
		/// <param name="messageBoxButtons">The buttons to use.</param>
		/// <param name="messageBoxIcon">The icon to use.</param>
		/// <param name="messageBoxDefaultButton">The default button to use.
		/// </param>
		/// <returns>The DialogResult after the user presses the button.</returns>
		public static DialogResult Message(string prompt, string caption,
			MessageBoxButtons messageBoxButtons, MessageBoxIcon messageBoxIcon,
			MessageBoxDefaultButton messageBoxDefaultButton)
		{
			// The owner is whatever ParentWindow holds at the time of the call.
			return ShowMessage(ParentWindow.GetInstance, prompt, caption,
				messageBoxButtons, messageBoxIcon, messageBoxDefaultButton);
		}

		/// <summary>
		/// Returns a default <see cref="DialogResult"/> instead of showing a MessageBox.
		/// </summary>
		/// <param name="messageBoxButtons">The button type.</param>
		/// <returns>the default <see cref="DialogResult"/> based on <paramref name="messageBoxButtons"/></returns>
		private static DialogResult GetHeadlessResult(MessageBoxButtons messageBoxButtons)
		{
			// Headless answers are as follows: AbortRetryIgnore gives Ignore, RetryCancel gives
			// Retry, YesNo and YesNoCancel give Yes, and OK, OKCancel and any other value give OK.
			switch (messageBoxButtons)
			{
				case MessageBoxButtons.AbortRetryIgnore:
					return DialogResult.Ignore;
				case MessageBoxButtons.RetryCancel:
					return DialogResult.Retry;
				case MessageBoxButtons.YesNo:
				case MessageBoxButtons.YesNoCancel:
					return DialogResult.Yes;
				case MessageBoxButtons.OK:
				default:
					return DialogResult.OK;
			}
		}

		/// <summary>
		/// Convenience wrapper method for Message for simple dialogs
		/// </summary>
		/// <param name="prompt">The message to display.</param>
		/// <param name="caption">The caption of the MessageBox.</param>
		/// <param name="messageBoxIcon">The icon to use.</param>
		public static void Alert(string prompt, string caption,
			MessageBoxIcon messageBoxIcon)
		{
			// The result is discarded, so in headless mode this call only logs.
			Message(prompt, caption,
				MessageBoxButtons.OK, messageBoxIcon,
				MessageBoxDefaultButton.Button1);
		}

		/// <summary>
		/// This method adjusts the MaximumSize.Width property
		/// to 85% of screen size.
		/// </summary>
		/// <param name="control">The control to adjust</param>
		public static void AdjustMaxWidthToScreen(Control control)
		{
			// The working area used is that of the screen holding the control, which is not always
			// the primary screen.
			var maxWidth = Screen.GetWorkingArea(control).Width;
			// Multiplying before dividing keeps integer precision: a width of 1920 gives 1632, and
			// 1366 gives 1161 after truncation.
			maxWidth = maxWidth * 85 / 100;
			// Only the width of MaximumSize changes; its height stays as it was.
			var max = control.MaximumSize;
			max.Width = maxWidth;
			control.MaximumSize = max;
		}

		/// <summary>Whether to interpret MessageDialogs and MessageBoxes
		/// as running in a GUI or a headless environment. In headless mode,
		/// MessageDialogs are not actually shown, and are instead traced
		/// to the log file.</summary>
		[Obsolete("ClientInfo.Instance.Headless.Enabled")]
		public static bool HeadlessMode
		{
			get
			{
				// The flag lives on ClientInfo.Instance.Headless, so this property and
				// ReportAndLog read the same state.
				return ClientInfo.Instance.Headless.Enabled;
			}
			set
			{
				ClientInfo.Instance.Headless.Enabled = value;
			}
		}

		/// <summary>
		/// Gets the error count of headless errors in this run.
		/// </summary>
		[Obsolete("ClientInfo.Instance.Headless.ErrorCount")]
		public static int HeadlessErrorCount
		{
			get
			{
				// Reads the shared headless error count.
				return ClientInfo.Instance.Headless.ErrorCount;
			}
			set
			{
			}
		}

		/// <summary>
		/// Configure MsgUtils according to the UIPrefs values if
		/// defined in the config file.
		/// </summary>
		public static void ProcessUIPrefs()
		{
			var headlessStr = ConfigurationUtils.GetItem(
				"oracle.adf.client.windows.common", "ui", "headless", String.Empty);
			// Only a case-insensitive "true" enables headless mode. A missing item yields the
			// empty default and disables it, overriding any value set earlier.
			ClientInfo.Instance.Headless.Enabled =
				"true".Equals(headlessStr, StringComparison.OrdinalIgnoreCase);
		}
	}
}
