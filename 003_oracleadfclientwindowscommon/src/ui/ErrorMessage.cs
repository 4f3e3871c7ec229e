/*
 * Holds one error reported in headless mode, with its message, details and causing exception, as
 * ReportAndLog builds it, and renders it as text.
 */
using System;

namespace oracle.adf.client.windows.common.ui
{
	/// <summary>
	/// This class holds data surrounding a message-box that will be displayed
	/// by the known <see cref="oracle.adf.client.windows.common.ui.MsgUtils"/>.
	/// It's instantiated if a error is reported and running the application in
	/// headless mode only.
	/// </summary>
	internal sealed class ErrorMessage
	{
		/// <summary>
		/// Default constructor - no-one should be calling it outside of
		/// this assembly.
		/// </summary>
		internal ErrorMessage()
		{
		}

		/// <summary>
		/// Gets or sets the message.
		/// </summary>
		internal string Message { get; set; }

		/// <summary>
		/// Gets or sets the details.
		/// </summary>
		internal string Details { get; set; }

		/// <summary>
		/// Gets or sets the exception.
		/// </summary>
		internal Exception Cause { get; set; }

		public override string ToString()
		{
			// Returns a well-formatted string of this class
			var sb = new System.Text.StringBuilder();
			sb.AppendLine(Message);

			// Details are written only when there is no cause. With a cause, ReportAndLog derived
			// the details from it, so the unwound cause replaces them and the trace appears once.
			// For example, a message and details with no cause give two lines.
			if (Cause == null && Details != null)
			{
				sb.AppendLine(Details);
			}
			if (Cause != null)
			{
				sb.AppendLine(
					logging.Logger.UnwindException(Cause));
			}

			return sb.ToString();
		}
	}
}
