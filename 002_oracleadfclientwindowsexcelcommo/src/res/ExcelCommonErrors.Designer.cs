namespace oracle.adf.client.windows.excel.common.res {
	using System;
	using System.Diagnostics.CodeAnalysis;

	#pragma warning disable 1591

	#region class ExcelCommonErrors
	/// <summary>
	///   Localizable text (resource), Code(s) and Exception(s) for <c>ExcelCommonErrors</c> class.
	/// </summary>
	public static class ExcelCommonErrors {
		#region class ErrorUimetadataConvertersnotfound
		internal static class ErrorUimetadataConvertersnotfound {
			internal const string Code = "ADFDI-07500";
			internal const string Key  = "ErrorUimetadataConvertersnotfound";

			internal static string Text {
				get { return ExcelCommonErrorResources.ErrorUimetadataConvertersnotfound; }
			} // Text

			internal static string Message {
				get { return Code + ": " + Text; }
			} // Message
		} // class ErrorUimetadataConvertersnotfound
		#endregion

		#region class ErrorUimetadataXsltFailed
		internal static class ErrorUimetadataXsltFailed {
			internal const string Code = "ADFDI-07501";
			internal const string Key  = "ErrorUimetadataXsltFailed";

			internal static string Text {
				get { return ExcelCommonErrorResources.ErrorUimetadataXsltFailed; }
			} // Text

			internal static string Message {
				get { return Code + ": " + Text; }
			} // Message
		} // class ErrorUimetadataXsltFailed
		#endregion

		#region class ParamBadBuffLenException
		internal sealed class ParamBadBuffLenException : oracle.adf.client.windows.common.XmrException {
			internal const string Code = "ADFDI-07507";
			internal const string Key  = "ErrorParamBadBuffLen";

			internal ParamBadBuffLenException(params object[] args)
				: this((Exception) null, args) {
			}

			internal ParamBadBuffLenException(Exception inner, params object[] args)
				: base(Code, Text, inner, args) {
			}

			internal static string Text {
				get { return ExcelCommonErrorResources.ErrorParamBadBuffLen; }
			} // Text
		} // class ParamBadBuffLenException
		#endregion

		#region class ParamBadStartTagException
		internal sealed class ParamBadStartTagException : oracle.adf.client.windows.common.XmrException {
			internal const string Code = "ADFDI-07508";
			internal const string Key  = "ErrorParamBadStartTag";

			internal ParamBadStartTagException(params object[] args)
				: this((Exception) null, args) {
			}

			internal ParamBadStartTagException(Exception inner, params object[] args)
				: base(Code, Text, inner, args) {
			}

			internal static string Text {
				get { return ExcelCommonErrorResources.ErrorParamBadStartTag; }
			} // Text
		} // class ParamBadStartTagException
		#endregion

		#region class ParamBadEndTagException
		internal sealed class ParamBadEndTagException : oracle.adf.client.windows.common.XmrException {
			internal const string Code = "ADFDI-07509";
			internal const string Key  = "ErrorParamBadEndTag";

			internal ParamBadEndTagException(params object[] args)
				: this((Exception) null, args) {
			}

			internal ParamBadEndTagException(Exception inner, params object[] args)
				: base(Code, Text, inner, args) {
			}

			internal static string Text {
				get { return ExcelCommonErrorResources.ErrorParamBadEndTag; }
			} // Text
		} // class ParamBadEndTagException
		#endregion

		#region class ParamBadModeLenException
		internal sealed class ParamBadModeLenException : oracle.adf.client.windows.common.XmrException {
			internal const string Code = "ADFDI-07510";
			internal const string Key  = "ErrorParamBadModeLen";

			internal ParamBadModeLenException(params object[] args)
				: this((Exception) null, args) {
			}

			internal ParamBadModeLenException(Exception inner, params object[] args)
				: base(Code, Text, inner, args) {
			}

			internal static string Text {
				get { return ExcelCommonErrorResources.ErrorParamBadModeLen; }
			} // Text
		} // class ParamBadModeLenException
		#endregion

		#region class ParamBadApprootLenException
		internal sealed class ParamBadApprootLenException : oracle.adf.client.windows.common.XmrException {
			internal const string Code = "ADFDI-07511";
			internal const string Key  = "ErrorParamBadApprootLen";

			internal ParamBadApprootLenException(params object[] args)
				: this((Exception) null, args) {
			}

			internal ParamBadApprootLenException(Exception inner, params object[] args)
				: base(Code, Text, inner, args) {
			}

			internal static string Text {
				get { return ExcelCommonErrorResources.ErrorParamBadApprootLen; }
			} // Text
		} // class ParamBadApprootLenException
		#endregion

		#region class ParamBadParametersLenException
		internal sealed class ParamBadParametersLenException : oracle.adf.client.windows.common.XmrException {
			internal const string Code = "ADFDI-07512";
			internal const string Key  = "ErrorParamBadParametersLen";

			internal ParamBadParametersLenException(params object[] args)
				: this((Exception) null, args) {
			}

			internal ParamBadParametersLenException(Exception inner, params object[] args)
				: base(Code, Text, inner, args) {
			}

			internal static string Text {
				get { return ExcelCommonErrorResources.ErrorParamBadParametersLen; }
			} // Text
		} // class ParamBadParametersLenException
		#endregion

		#region class ParamCopyLenException
		internal sealed class ParamCopyLenException : oracle.adf.client.windows.common.XmrException {
			internal const string Code = "ADFDI-07513";
			internal const string Key  = "ErrorParamCopyLen";

			internal ParamCopyLenException(params object[] args)
				: this((Exception) null, args) {
			}

			internal ParamCopyLenException(Exception inner, params object[] args)
				: base(Code, Text, inner, args) {
			}

			internal static string Text {
				get { return ExcelCommonErrorResources.ErrorParamCopyLen; }
			} // Text
		} // class ParamCopyLenException
		#endregion

		#region class WorksheetVersionMismatchException
		internal sealed class WorksheetVersionMismatchException : oracle.adf.client.windows.common.XmrException {
			internal const string Code = "ADFDI-07516";
			internal const string Key  = "ErrorWorksheetVersionMismatch";

			internal WorksheetVersionMismatchException(params object[] args)
				: this((Exception) null, args) {
			}

			internal WorksheetVersionMismatchException(Exception inner, params object[] args)
				: base(Code, Text, inner, args) {
			}

			internal static string Text {
				get { return ExcelCommonErrorResources.ErrorWorksheetVersionMismatch; }
			} // Text
		} // class WorksheetVersionMismatchException
		#endregion

		#region class MetadataNoRowsAvailableException
		internal sealed class MetadataNoRowsAvailableException : oracle.adf.client.windows.common.XmrException {
			internal const string Code = "ADFDI-07517";
			internal const string Key  = "ErrorMetadataNoRowsAvailable";

			internal MetadataNoRowsAvailableException(params object[] args)
				: this((Exception) null, args) {
			}

			internal MetadataNoRowsAvailableException(Exception inner, params object[] args)
				: base(Code, Text, inner, args) {
			}

			internal static string Text {
				get { return ExcelCommonErrorResources.ErrorMetadataNoRowsAvailable; }
			} // Text
		} // class MetadataNoRowsAvailableException
		#endregion

		#region class MetadataEmptyOrNullException
		internal sealed class MetadataEmptyOrNullException : oracle.adf.client.windows.common.XmrException {
			internal const string Code = "ADFDI-07518";
			internal const string Key  = "ErrorMetadataEmptyOrNull";

			internal MetadataEmptyOrNullException()
				: this((Exception) null) {
			}

			internal MetadataEmptyOrNullException(Exception inner)
				: base(Code, Text, inner ) {
			}

			internal static string Text {
				get { return ExcelCommonErrorResources.ErrorMetadataEmptyOrNull; }
			} // Text
		} // class MetadataEmptyOrNullException
		#endregion

		#region class WarningInvalidExpression
		internal static class WarningInvalidExpression {
			internal const string Code = "ADFDI-07520";
			internal const string Key  = "WarningInvalidExpression";

			internal static string Text {
				get { return ExcelCommonErrorResources.WarningInvalidExpression; }
			} // Text

			internal static string GetMessage(params object[] args) {
				return Code + ": " + oracle.adf.client.windows.common.StringHelper.SafeFormat(Text, args);
			} // GetMessage
		} // class WarningInvalidExpression
		#endregion

		#region class WarningInvalidFormula
		internal static class WarningInvalidFormula {
			internal const string Code = "ADFDI-07521";
			internal const string Key  = "WarningInvalidFormula";

			internal static string Text {
				get { return ExcelCommonErrorResources.WarningInvalidFormula; }
			} // Text

			internal static string GetMessage(params object[] args) {
				return Code + ": " + oracle.adf.client.windows.common.StringHelper.SafeFormat(Text, args);
			} // GetMessage
		} // class WarningInvalidFormula
		#endregion

		#region class WarningCommandInEditMode
		internal static class WarningCommandInEditMode {
			internal const string Code = "ADFDI-07522";
			internal const string Key  = "WarningCommandInEditMode";

			internal static string Text {
				get { return ExcelCommonErrorResources.WarningCommandInEditMode; }
			} // Text

			internal static string GetMessage(params object[] args) {
				return Code + ": " + oracle.adf.client.windows.common.StringHelper.SafeFormat(Text, args);
			} // GetMessage
		} // class WarningCommandInEditMode
		#endregion

		#region class ErrorDtInitFailed
		public static class ErrorDtInitFailed {
			public const string Code = "ADFDI-07527";
			public const string Key  = "ErrorDtInitFailed";

			public static string Text {
				get { return ExcelCommonErrorResources.ErrorDtInitFailed; }
			} // Text

			public static string Message {
				get { return Code + ": " + Text; }
			} // Message
		} // class ErrorDtInitFailed
		#endregion

		#region class ErrorRtInitFailed
		public static class ErrorRtInitFailed {
			public const string Code = "ADFDI-07528";
			public const string Key  = "ErrorRtInitFailed";

			public static string Text {
				get { return ExcelCommonErrorResources.ErrorRtInitFailed; }
			} // Text

			public static string Message {
				get { return Code + ": " + Text; }
			} // Message
		} // class ErrorRtInitFailed
		#endregion

		#region class ErrorOtherInitFailed
		public static class ErrorOtherInitFailed {
			public const string Code = "ADFDI-07529";
			public const string Key  = "ErrorOtherInitFailed";

			public static string Text {
				get { return ExcelCommonErrorResources.ErrorOtherInitFailed; }
			} // Text

			public static string Message {
				get { return Code + ": " + Text; }
			} // Message
		} // class ErrorOtherInitFailed
		#endregion

		#region class ErrorCannotToggleModeToTest
		public static class ErrorCannotToggleModeToTest {
			public const string Code = "ADFDI-07530";
			public const string Key  = "ErrorCannotToggleModeToTest";

			public static string Text {
				get { return ExcelCommonErrorResources.ErrorCannotToggleModeToTest; }
			} // Text

			public static string Message {
				get { return Code + ": " + Text; }
			} // Message
		} // class ErrorCannotToggleModeToTest
		#endregion

		#region class ErrorWorkbookIsIncompatible
		public static class ErrorWorkbookIsIncompatible {
			public const string Code = "ADFDI-07532";
			public const string Key  = "ErrorWorkbookIsIncompatible";

			public static string Text {
				get { return ExcelCommonErrorResources.ErrorWorkbookIsIncompatible; }
			} // Text

			public static string GetMessage(params object[] args) {
				return Code + ": " + oracle.adf.client.windows.common.StringHelper.SafeFormat(Text, args);
			} // GetMessage
		} // class ErrorWorkbookIsIncompatible
		#endregion

		#region class ErrorMultipleEditionsInstalled
		public static class ErrorMultipleEditionsInstalled {
			public const string Code = "ADFDI-07533";
			public const string Key  = "ErrorMultipleEditionsInstalled";

			public static string Text {
				get { return ExcelCommonErrorResources.ErrorMultipleEditionsInstalled; }
			} // Text

			public static string GetMessage(params object[] args) {
				return Code + ": " + oracle.adf.client.windows.common.StringHelper.SafeFormat(Text, args);
			} // GetMessage
		} // class ErrorMultipleEditionsInstalled
		#endregion

		#region class IgnoredEventSubscriberError
		public static class IgnoredEventSubscriberError {
			public const string Code = "ADFDI-07537";
			public const string Key  = "IgnoredEventSubscriberError";

			public static string Text {
				get { return ExcelCommonErrorResources.IgnoredEventSubscriberError; }
			} // Text

			public static string GetMessage(params object[] args) {
				return Code + ": " + oracle.adf.client.windows.common.StringHelper.SafeFormat(Text, args);
			} // GetMessage
		} // class IgnoredEventSubscriberError
		#endregion

		#region class UnexpectedAutomationErrorException
		public sealed class UnexpectedAutomationErrorException : oracle.adf.client.windows.common.XmrException {
			internal const string Code = "ADFDI-07538";
			internal const string Key  = "UnexpectedAutomationError";

			public UnexpectedAutomationErrorException(params object[] args)
				: this((Exception) null, args) {
			}

			public UnexpectedAutomationErrorException(Exception inner, params object[] args)
				: base(Code, Text, inner, args) {
			}

			internal static string Text {
				get { return ExcelCommonErrorResources.UnexpectedAutomationError; }
			} // Text
		} // class UnexpectedAutomationErrorException
		#endregion

		#region class NewWorkbookIsIncompatibleWithOldClientError
		internal static class NewWorkbookIsIncompatibleWithOldClientError {
			internal const string Code = "ADFDI-07539";
			internal const string Key  = "NewWorkbookIsIncompatibleWithOldClientError";

			internal static string Text {
				get { return ExcelCommonErrorResources.NewWorkbookIsIncompatibleWithOldClientError; }
			} // Text

			internal static string GetMessage(params object[] args) {
				return Code + ": " + oracle.adf.client.windows.common.StringHelper.SafeFormat(Text, args);
			} // GetMessage
		} // class NewWorkbookIsIncompatibleWithOldClientError
		#endregion

		#region class NewWorkbookIsIncompatibleWithOldClientWarning
		internal static class NewWorkbookIsIncompatibleWithOldClientWarning {
			internal const string Code = "ADFDI-07540";
			internal const string Key  = "NewWorkbookIsIncompatibleWithOldClientWarning";

			internal static string Text {
				get { return ExcelCommonErrorResources.NewWorkbookIsIncompatibleWithOldClientWarning; }
			} // Text

			internal static string GetMessage(params object[] args) {
				return Code + ": " + oracle.adf.client.windows.common.StringHelper.SafeFormat(Text, args);
			} // GetMessage
		} // class NewWorkbookIsIncompatibleWithOldClientWarning
		#endregion

		#region class WarningEditorsApphomeinvalid
		internal static class WarningEditorsApphomeinvalid {
			internal const string Code = "ADFDI-08200";
			internal const string Key  = "WarningEditorsApphomeinvalid";

			internal static string Text {
				get { return ExcelCommonErrorResources.WarningEditorsApphomeinvalid; }
			} // Text

			internal static string GetMessage(params object[] args) {
				return Code + ": " + oracle.adf.client.windows.common.StringHelper.SafeFormat(Text, args);
			} // GetMessage
		} // class WarningEditorsApphomeinvalid
		#endregion

		#region class WarningEditorsWebpagefolderInvalid
		internal static class WarningEditorsWebpagefolderInvalid {
			internal const string Code = "ADFDI-08201";
			internal const string Key  = "WarningEditorsWebpagefolderInvalid";

			internal static string Text {
				get { return ExcelCommonErrorResources.WarningEditorsWebpagefolderInvalid; }
			} // Text

			internal static string Message {
				get { return Code + ": " + Text; }
			} // Message
		} // class WarningEditorsWebpagefolderInvalid
		#endregion

		#region class WarningEditorsNeedRelativeFolder
		internal static class WarningEditorsNeedRelativeFolder {
			internal const string Code = "ADFDI-08202";
			internal const string Key  = "WarningEditorsNeedRelativeFolder";

			internal static string Text {
				get { return ExcelCommonErrorResources.WarningEditorsNeedRelativeFolder; }
			} // Text

			internal static string Message {
				get { return Code + ": " + Text; }
			} // Message
		} // class WarningEditorsNeedRelativeFolder
		#endregion

		#region class WarningEditorsNeedAbsolutePath
		internal static class WarningEditorsNeedAbsolutePath {
			internal const string Code = "ADFDI-08203";
			internal const string Key  = "WarningEditorsNeedAbsolutePath";

			internal static string Text {
				get { return ExcelCommonErrorResources.WarningEditorsNeedAbsolutePath; }
			} // Text

			internal static string Message {
				get { return Code + ": " + Text; }
			} // Message
		} // class WarningEditorsNeedAbsolutePath
		#endregion
	} // class ExcelCommonErrors
	#endregion
} // namespace oracle.adf.client.windows.excel.common.res
