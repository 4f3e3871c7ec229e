/*
 * Defines two exception types for common client errors; each pairs a fixed error code with its
 * message text from CommonResources and hands both, an optional inner exception and the caller's
 * arguments to the XmrException base. The params-only constructor of each type chains to the one
 * taking an inner exception, with null, so construction goes through a single base call.
 */
namespace oracle.adf.client.windows.common.res {
	using System;

	#region class CommonErrors
	/// <summary>
	///   Localizable text (resource), Code(s) and Exception(s) for <c>CommonErrors</c> class.
	/// </summary>
	public static class CommonErrors {
		#region class UnableToEstablishUnauthenticatedSessionException
		public sealed class UnableToEstablishUnauthenticatedSessionException : oracle.adf.client.windows.common.XmrException {
			internal const string Code = "ADFDI-00001";
			internal const string Key  = "ErrorUnableToEstablishUnauthenticatedSession";

			/// <summary>
			/// The cast makes this call bind to the inner-exception constructor rather than back to
			/// this one.
			/// </summary>
			public UnableToEstablishUnauthenticatedSessionException(params object[] args)
				: this((Exception) null, args) {
			}

			public UnableToEstablishUnauthenticatedSessionException(Exception inner, params object[] args)
				: base(Code, Text, inner, args) {
			}

			/// <summary>
			/// Read on each construction, so the base receives the resource text as it stands at
			/// that moment.
			/// </summary>
			internal static string Text {
				get { return CommonResources.ErrorUnableToEstablishUnauthenticatedSession; }
			} // Text
		} // class UnableToEstablishUnauthenticatedSessionException
		#endregion

		#region class UnexpectedHttpStatusException
		public sealed class UnexpectedHttpStatusException : oracle.adf.client.windows.common.XmrException {
			internal const string Code = "ADFDI-00002";
			internal const string Key  = "ErrorUnexpectedHttpStatus";

			public UnexpectedHttpStatusException(params object[] args)
				: this((Exception) null, args) {
			}

			public UnexpectedHttpStatusException(Exception inner, params object[] args)
				: base(Code, Text, inner, args) {
			}

			internal static string Text {
				get { return CommonResources.ErrorUnexpectedHttpStatus; }
			} // Text
		} // class UnexpectedHttpStatusException
		#endregion
	} // class CommonErrors
	#endregion
}
