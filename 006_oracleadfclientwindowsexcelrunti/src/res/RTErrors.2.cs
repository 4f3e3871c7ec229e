using System;
using System.ComponentModel;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using oracle.adf.client.windows.common;
namespace oracle.adf.client.windows.excel.runtime.res {
	/// <summary>
	/// ADF DI Excel RunTime Exception Definitions.
	///
	/// General message format:  'DI Excel RunTime method {0} experienced {1}(see log for details): {2}'.
	///
	/// Exception Code range: ADFDI-05500 - 05999
	/// </summary>
	[GeneratedCode("oracle.adf.client.windows.dev.XmrGenerator", "3.1.3.0")]
	[ExcludeFromCodeCoverage]
	public static class RTErrors
	{

		/// <summary>
		/// Code: ADFDI-05500,
		/// Key: ErrorCacheUnableToRestoreContext,
		/// Text: Unable to restore context from cache.
		/// </summary>
		internal sealed class CacheUnableToRestoreContextException : XmrException
		{
			internal CacheUnableToRestoreContextException()
				: this(null) {}


			internal CacheUnableToRestoreContextException(Exception inner)
	: base(Code, Text, inner, new object[] {}) {}

			#region internals
			internal const string	Code = "ADFDI-05500";
			internal const string	Key  = "ErrorCacheUnableToRestoreContext";
			internal static  string	Text
			{
				get { return RTErrorResources.ErrorCacheUnableToRestoreContext; }
			}

			#endregion internals
		}               // end internal class CacheUnableToRestoreContextException


		/// <summary>
		/// Code: ADFDI-05501,
		/// Key: ErrorCacheAttributeValueMismatch,
		/// Text: Mismatch for attribute value {0}.
		/// </summary>
		internal sealed class CacheAttributeValueMismatchException : XmrException
		{
			internal CacheAttributeValueMismatchException(params object[] args)
				: this(null, args) {}


			internal CacheAttributeValueMismatchException(Exception inner, params object[] args)
	: base(Code, Text, inner, args) {}

			#region internals
			internal const string	Code = "ADFDI-05501";
			internal const string	Key  = "ErrorCacheAttributeValueMismatch";
			internal static  string	Text
			{
				get { return RTErrorResources.ErrorCacheAttributeValueMismatch; }
			}

			#endregion internals
		}               // end internal class CacheAttributeValueMismatchException


		/// <summary>
		/// Code: ADFDI-05502,
		/// Key: ErrorComponentsControlBindingNotfound,
		/// Text: Control ({0}) binding not found.
		/// </summary>
		internal sealed class ComponentsControlBindingNotfoundException : XmrException
		{
			internal ComponentsControlBindingNotfoundException(params object[] args)
				: this(null, args) {}


			internal ComponentsControlBindingNotfoundException(Exception inner, params object[] args)
	: base(Code, Text, inner, args) {}

			#region internals
			internal const string	Code = "ADFDI-05502";
			internal const string	Key  = "ErrorComponentsControlBindingNotfound";
			internal static  string	Text
			{
				get { return RTErrorResources.ErrorComponentsControlBindingNotfound; }
			}

			#endregion internals
		}               // end internal class ComponentsControlBindingNotfoundException


		/// <summary>
		/// Code: ADFDI-05503,
		/// Key: ErrorComponentsWrongBindingType,
		/// Text: Control ({0}) binding is not a Tree binding.
		/// </summary>
		internal sealed class ComponentsWrongBindingTypeException : XmrException
		{
			internal ComponentsWrongBindingTypeException(params object[] args)
				: this(null, args) {}


			internal ComponentsWrongBindingTypeException(Exception inner, params object[] args)
	: base(Code, Text, inner, args) {}

			#region internals
			internal const string	Code = "ADFDI-05503";
			internal const string	Key  = "ErrorComponentsWrongBindingType";
			internal static  string	Text
			{
				get { return RTErrorResources.ErrorComponentsWrongBindingType; }
			}

			#endregion internals
		}               // end internal class ComponentsWrongBindingTypeException


		/// <summary>
		/// Code: ADFDI-05504,
		/// Key: ErrorComponentsAttributeNotFound,
		/// Text: The tree node attribute {0} is not found on control {1}, aborting writing data to Excel for this binding.
		/// </summary>
		internal sealed class ComponentsAttributeNotFoundException : XmrException
		{
			internal ComponentsAttributeNotFoundException(params object[] args)
				: this(null, args) {}


			internal ComponentsAttributeNotFoundException(Exception inner, params object[] args)
	: base(Code, Text, inner, args) {}

			#region internals
			internal const string	Code = "ADFDI-05504";
			internal const string	Key  = "ErrorComponentsAttributeNotFound";
			internal static  string	Text
			{
				get { return RTErrorResources.ErrorComponentsAttributeNotFound; }
			}

			#endregion internals
		}               // end internal class ComponentsAttributeNotFoundException


		/// <summary>
		/// Code: ADFDI-05505,
		/// Key: ErrorComponentsActionNotFound,
		/// Text: The tree node action {0} is not found on control {1}, aborting writing data to Excel for this binding.
		/// </summary>
		internal sealed class ComponentsActionNotFoundException : XmrException
		{
			internal ComponentsActionNotFoundException(params object[] args)
				: this(null, args) {}


			internal ComponentsActionNotFoundException(Exception inner, params object[] args)
	: base(Code, Text, inner, args) {}

			#region internals
			internal const string	Code = "ADFDI-05505";
			internal const string	Key  = "ErrorComponentsActionNotFound";
			internal static  string	Text
			{
				get { return RTErrorResources.ErrorComponentsActionNotFound; }
			}

			#endregion internals
		}               // end internal class ComponentsActionNotFoundException


		/// <summary>
		/// Code: ADFDI-05506,
		/// Key: ErrorComponentsListNotFound,
		/// Text: Componentss List {0} was not found.
		/// </summary>
		internal sealed class ComponentsListNotFoundException : XmrException
		{
			internal ComponentsListNotFoundException(params object[] args)
				: this(null, args) {}


			internal ComponentsListNotFoundException(Exception inner, params object[] args)
	: base(Code, Text, inner, args) {}

			#region internals
			internal const string	Code = "ADFDI-05506";
			internal const string	Key  = "ErrorComponentsListNotFound";
			internal static  string	Text
			{
				get { return RTErrorResources.ErrorComponentsListNotFound; }
			}

			#endregion internals
		}               // end internal class ComponentsListNotFoundException


		/// <summary>
		/// Code: ADFDI-05507,
		/// Key: ErrorComponentsInvalidList,
		/// Text: Invalid data in {0}.
		/// Action: This is an internal error, contact support.
		/// </summary>
		internal sealed class ComponentsInvalidListException : XmrException
		{
			internal ComponentsInvalidListException(params object[] args)
				: this(null, args) {}


			internal ComponentsInvalidListException(Exception inner, params object[] args)
	: base(Code, Text, inner, args) {}

			#region internals
			internal const string	Code = "ADFDI-05507";
			internal const string	Key  = "ErrorComponentsInvalidList";
			internal static  string	Text
			{
				get { return RTErrorResources.ErrorComponentsInvalidList; }
			}

			#endregion internals
		}               // end internal class ComponentsInvalidListException


		/// <summary>
		/// Code: ADFDI-05509,
		/// Key: ComponentNotFoundWarning,
		/// Text: ADF DI binding {0} can not be initialized because control {1} does not exist on page.  Attempting to use a ghost binding while creating the document is not supported.
		/// </summary>
		internal static class ComponentNotFoundWarning
		{
			#region internals
			internal const string Code = "ADFDI-05509";
			internal const string Key  = "ComponentNotFoundWarning";
			internal static  string	Text
			{
				get { return RTErrorResources.ComponentNotFoundWarning; }
			}

			internal static string GetMessage(params object[] args)
			{
				return StringHelper.SafeFormat(Text, args) + " (ADFDI-05509)";
			}


			#endregion internals
		}   // end internal static class ComponentNotFoundWarning


		/// <summary>
		/// Code: ADFDI-05510,
		/// Key: ErrorComponentsTableColInsertFail,
		/// Text: Unable to insert column.
		/// </summary>
		internal sealed class ComponentsTableColInsertFailException : XmrException
		{
			internal ComponentsTableColInsertFailException()
				: this(null) {}


			internal ComponentsTableColInsertFailException(Exception inner)
	: base(Code, Text, inner, new object[] {}) {}

			#region internals
			internal const string	Code = "ADFDI-05510";
			internal const string	Key  = "ErrorComponentsTableColInsertFail";
			internal static  string	Text
			{
				get { return RTErrorResources.ErrorComponentsTableColInsertFail; }
			}

			#endregion internals
		}               // end internal class ComponentsTableColInsertFailException


		/// <summary>
		/// Code: ADFDI-05511,
		/// Key: ErrorComponentsTableColRemoveFail,
		/// Text: Unable to remove column.
		/// </summary>
		internal sealed class ComponentsTableColRemoveFailException : XmrException
		{
			internal ComponentsTableColRemoveFailException()
				: this(null) {}


			internal ComponentsTableColRemoveFailException(Exception inner)
	: base(Code, Text, inner, new object[] {}) {}

			#region internals
			internal const string	Code = "ADFDI-05511";
			internal const string	Key  = "ErrorComponentsTableColRemoveFail";
			internal static  string	Text
			{
				get { return RTErrorResources.ErrorComponentsTableColRemoveFail; }
			}

			#endregion internals
		}               // end internal class ComponentsTableColRemoveFailException


		/// <summary>
		/// Code: ADFDI-05517,
		/// Key: ExpressionControlNotFound,
		/// Text: UI binding {0} can not be found while calculating expression.
		/// </summary>
		internal sealed class ExpressionControlNotFoundException : XmrException
		{
			internal ExpressionControlNotFoundException(params object[] args)
				: this(null, args) {}


			internal ExpressionControlNotFoundException(Exception inner, params object[] args)
	: base(Code, Text, inner, args) {}

			#region internals
			internal const string	Code = "ADFDI-05517";
			internal const string	Key  = "ExpressionControlNotFound";
			internal static  string	Text
			{
				get { return RTErrorResources.ExpressionControlNotFound; }
			}

			#endregion internals
		}               // end internal class ExpressionControlNotFoundException


		/// <summary>
		/// Code: ADFDI-05518,
		/// Key: CannotSetReadOnlyExpression,
		/// Text: Unable to set readonly field as part of field expression.
		/// </summary>
		internal sealed class CannotSetReadOnlyExpressionException : XmrException
		{
			internal CannotSetReadOnlyExpressionException()
				: this(null) {}


			internal CannotSetReadOnlyExpressionException(Exception inner)
	: base(Code, Text, inner, new object[] {}) {}

			#region internals
			internal const string	Code = "ADFDI-05518";
			internal const string	Key  = "CannotSetReadOnlyExpression";
			internal static  string	Text
			{
				get { return RTErrorResources.CannotSetReadOnlyExpression; }
			}

			#endregion internals
		}               // end internal class CannotSetReadOnlyExpressionException


		/// <summary>
		/// Code: ADFDI-05519,
		/// Key: ComponentsMethodNotFound,
		/// Text: Method ({0}) is not found in control ({1}).
		/// </summary>
		internal sealed class ComponentsMethodNotFoundException : XmrException
		{
			internal ComponentsMethodNotFoundException(params object[] args)
				: this(null, args) {}


			internal ComponentsMethodNotFoundException(Exception inner, params object[] args)
	: base(Code, Text, inner, args) {}

			#region internals
			internal const string	Code = "ADFDI-05519";
			internal const string	Key  = "ComponentsMethodNotFound";
			internal static  string	Text
			{
				get { return RTErrorResources.ComponentsMethodNotFound; }
			}

			#endregion internals
		}               // end internal class ComponentsMethodNotFoundException


		/// <summary>
		/// Code: ADFDI-05524,
		/// Key: ErrorTableUnableToSetPosition,
		/// Text: Unable to set position.
		/// </summary>
		internal sealed class TableUnableToSetPositionException : XmrException
		{
			internal TableUnableToSetPositionException()
				: this(null) {}


			internal TableUnableToSetPositionException(Exception inner)
	: base(Code, Text, inner, new object[] {}) {}

			#region internals
			internal const string	Code = "ADFDI-05524";
			internal const string	Key  = "ErrorTableUnableToSetPosition";
			internal static  string	Text
			{
				get { return RTErrorResources.ErrorTableUnableToSetPosition; }
			}

			#endregion internals
		}               // end internal class TableUnableToSetPositionException


		/// <summary>
		/// Code: ADFDI-05529,
		/// Key: WorksheetMdLoadFailed,
		/// Text: Failed to load Worksheet Metadata file.
		/// </summary>
		internal sealed class WorksheetMdLoadFailedException : XmrException
		{
			internal WorksheetMdLoadFailedException()
				: this(null) {}


			internal WorksheetMdLoadFailedException(Exception inner)
	: base(Code, Text, inner, new object[] {}) {}

			#region internals
			internal const string	Code = "ADFDI-05529";
			internal const string	Key  = "WorksheetMdLoadFailed";
			internal static  string	Text
			{
				get { return RTErrorResources.WorksheetMdLoadFailed; }
			}

			#endregion internals
		}               // end internal class WorksheetMdLoadFailedException


		/// <summary>
		/// Code: ADFDI-05530,
		/// Key: ErrorWorksheetSheetInitFailed,
		/// Text: Failed to initialize Worksheet OM.
		/// Action: This page may not be supported for ADF DI at this time or the ADF DI Excel Runtime may have been improperly deployed, contact support if you believe the later.
		/// </summary>
		internal static class ErrorWorksheetSheetInitFailed
		{
			#region internals
			internal const string Code = "ADFDI-05530";
			internal const string Key  = "ErrorWorksheetSheetInitFailed";
			internal static  string	Text
			{
				get { return RTErrorResources.ErrorWorksheetSheetInitFailed; }
			}

			internal static string GetMessage(params object[] args)
			{
				return StringHelper.SafeFormat(Text, args) + " (ADFDI-05530)";
			}


			#endregion internals
		}   // end internal static class ErrorWorksheetSheetInitFailed


		/// <summary>
		/// Code: ADFDI-05537,
		/// Key: ErrorTampercheckError,
		/// Text: Internal error occurred when performing tampering check.
		/// Action: Verify that the WS_ID and OBJ_SCN of the Tables/Components/Cells have not been changed.
		/// </summary>
		internal sealed class TampercheckErrorException : XmrException
		{
			internal TampercheckErrorException()
				: this(null) {}


			internal TampercheckErrorException(Exception inner)
	: base(Code, Text, inner, new object[] {}) {}

			#region internals
			internal const string	Code = "ADFDI-05537";
			internal const string	Key  = "ErrorTampercheckError";
			internal static  string	Text
			{
				get { return RTErrorResources.ErrorTampercheckError; }
			}

			#endregion internals
		}               // end internal class TampercheckErrorException


		/// <summary>
		/// Code: ADFDI-05538,
		/// Key: ErrorTampercheckHashvalueMismatch,
		/// Text: Hashvalue mismatch detected while tampering.
		/// Action: Verify that the WS_ID and OBJ_SCN of the Tables/Components/Cells have not been changed.
		/// </summary>
		internal sealed class TampercheckHashvalueMismatchException : XmrException
		{
			internal TampercheckHashvalueMismatchException()
				: this(null) {}


			internal TampercheckHashvalueMismatchException(Exception inner)
	: base(Code, Text, inner, new object[] {}) {}

			#region internals
			internal const string	Code = "ADFDI-05538";
			internal const string	Key  = "ErrorTampercheckHashvalueMismatch";
			internal static  string	Text
			{
				get { return RTErrorResources.ErrorTampercheckHashvalueMismatch; }
			}

			#endregion internals
		}               // end internal class TampercheckHashvalueMismatchException


		/// <summary>
		/// Code: ADFDI-05555,
		/// Key: ErrorComponentsMissingRequiredProperty,
		/// Text: Control ({0}) is missing required property {1}
		/// </summary>
		internal sealed class ComponentsMissingRequiredPropertyException : XmrException
		{
			internal ComponentsMissingRequiredPropertyException(params object[] args)
				: this(null, args) {}


			internal ComponentsMissingRequiredPropertyException(Exception inner, params object[] args)
	: base(Code, Text, inner, args) {}

			#region internals
			internal const string	Code = "ADFDI-05555";
			internal const string	Key  = "ErrorComponentsMissingRequiredProperty";
			internal static  string	Text
			{
				get { return RTErrorResources.ErrorComponentsMissingRequiredProperty; }
			}

			#endregion internals
		}               // end internal class ComponentsMissingRequiredPropertyException


		/// <summary>
		/// Code: ADFDI-05558,
		/// Key: ErrorCacheDataContextMisconfiguration,
		/// Text: Data Context misconfiguration.
		/// </summary>
		internal sealed class CacheDataContextMisconfigurationException : XmrException
		{
			internal CacheDataContextMisconfigurationException()
				: this(null) {}


			internal CacheDataContextMisconfigurationException(Exception inner)
	: base(Code, Text, inner, new object[] {}) {}

			#region internals
			internal const string	Code = "ADFDI-05558";
			internal const string	Key  = "ErrorCacheDataContextMisconfiguration";
			internal static  string	Text
			{
				get { return RTErrorResources.ErrorCacheDataContextMisconfiguration; }
			}

			#endregion internals
		}               // end internal class CacheDataContextMisconfigurationException


		/// <summary>
		/// Code: ADFDI-05559,
		/// Key: ErrorRowcacheDataInvalid,
		/// Text: Cached Row [{0} {1} {2}] contained invalid data. This document cannot be uploaded. Re-download the data.
		/// </summary>
		internal sealed class RowcacheDataInvalidException : XmrException
		{
			internal RowcacheDataInvalidException()
				: this(null) {}


			internal RowcacheDataInvalidException(Exception inner)
	: base(Code, Text, inner, new object[] {}) {}

			#region internals
			internal const string	Code = "ADFDI-05559";
			internal const string	Key  = "ErrorRowcacheDataInvalid";
			internal static  string	Text
			{
				get { return RTErrorResources.ErrorRowcacheDataInvalid; }
			}

			#endregion internals
		}               // end internal class RowcacheDataInvalidException


		/// <summary>
		/// Code: ADFDI-05561,
		/// Key: WarningReadMultisyncResponseFailed,
		/// Text: Unable to read multisync response.
		/// </summary>
		internal sealed class WarningReadMultisyncResponseFailedException : XmrException
		{
			internal WarningReadMultisyncResponseFailedException()
				: this(null) {}


			internal WarningReadMultisyncResponseFailedException(Exception inner)
	: base(Code, Text, inner, new object[] {}) {}

			#region internals
			internal const string	Code = "ADFDI-05561";
			internal const string	Key  = "WarningReadMultisyncResponseFailed";
			internal static  string	Text
			{
				get { return RTErrorResources.WarningReadMultisyncResponseFailed; }
			}

			#endregion internals
		}               // end internal class WarningReadMultisyncResponseFailedException


		/// <summary>
		/// Code: ADFDI-05562,
		/// Key: WarningDlovMisconfiguration,
		/// Text: Misconfiguration on the DLOV: {0}.
		/// </summary>
		internal static class WarningDlovMisconfiguration
		{
			#region internals
			internal const string Code = "ADFDI-05562";
			internal const string Key  = "WarningDlovMisconfiguration";
			internal static  string	Text
			{
				get { return RTErrorResources.WarningDlovMisconfiguration; }
			}

			internal static string Message
			{
				get { return Text + " (ADFDI-05562)"; }
			}


			#endregion internals
		}   // end internal static class WarningDlovMisconfiguration


		/// <summary>
		/// Code: ADFDI-05563,
		/// Key: WarningRsdcCacheCorrupt,
		/// Text: RSDC file was corrupt and had to be regenerated.
		/// </summary>
		internal static class WarningRsdcCacheCorrupt
		{
			#region internals
			internal const string Code = "ADFDI-05563";
			internal const string Key  = "WarningRsdcCacheCorrupt";
			internal static  string	Text
			{
				get { return RTErrorResources.WarningRsdcCacheCorrupt; }
			}

			internal static string Message
			{
				get { return Text + " (ADFDI-05563)"; }
			}


			#endregion internals
		}   // end internal static class WarningRsdcCacheCorrupt


		/// <summary>
		/// Code: ADFDI-05564,
		/// Key: WarningTooManyLovCacheItems,
		/// Text: Too many list-of-values cache items, deleting {0}.
		/// </summary>
		internal static class WarningTooManyLovCacheItems
		{
			#region internals
			internal const string Code = "ADFDI-05564";
			internal const string Key  = "WarningTooManyLovCacheItems";
			internal static  string	Text
			{
				get { return RTErrorResources.WarningTooManyLovCacheItems; }
			}

			internal static string GetMessage(params object[] args)
			{
				return StringHelper.SafeFormat(Text, args) + " (ADFDI-05564)";
			}


			#endregion internals
		}   // end internal static class WarningTooManyLovCacheItems


		/// <summary>
		/// Code: ADFDI-05565,
		/// Key: LovCacheError,
		/// Text: Internal error occurred when working with the LOV data file.
		/// Action: The LOV data file might be corrupt. Refresh your LOV data by following the "Refresh Lists of Values" link on the Oracle ADFdi sign-in page.
		/// </summary>
		internal static class LovCacheError
		{
			#region internals
			internal const string Code = "ADFDI-05565";
			internal const string Key  = "LovCacheError";
			internal static  string	Text
			{
				get { return RTErrorResources.LovCacheError; }
			}

			internal static string GetMessage(params object[] args)
			{
				return StringHelper.SafeFormat(Text, args) + " (ADFDI-05565)";
			}


			#endregion internals
		}   // end internal static class LovCacheError


		/// <summary>
		/// Code: ADFDI-05566,
		/// Key: DlovCacheError,
		/// Text: Internal error occurred when working with the DLOV cache.
		/// </summary>
		internal static class DlovCacheError
		{
			#region internals
			internal const string Code = "ADFDI-05566";
			internal const string Key  = "DlovCacheError";
			internal static  string	Text
			{
				get { return RTErrorResources.DlovCacheError; }
			}

			internal static string GetMessage(params object[] args)
			{
				return StringHelper.SafeFormat(Text, args) + " (ADFDI-05566)";
			}


			#endregion internals
		}   // end internal static class DlovCacheError


		/// <summary>
		/// Code: ADFDI-05567,
		/// Key: ErrorRestoreSavepoint,
		/// Text: Unable to restore savepoint
		/// </summary>
		internal sealed class RestoreSavepointException : XmrException
		{
			internal RestoreSavepointException()
				: this(null) {}


			internal RestoreSavepointException(Exception inner)
	: base(Code, Text, inner, new object[] {}) {}

			#region internals
			internal const string	Code = "ADFDI-05567";
			internal const string	Key  = "ErrorRestoreSavepoint";
			internal static  string	Text
			{
				get { return RTErrorResources.ErrorRestoreSavepoint; }
			}

			#endregion internals
		}               // end internal class RestoreSavepointException


		/// <summary>
		/// Code: ADFDI-05568,
		/// Key: WarningListCacheInitFailed,
		/// Text: List cache could not initialize.
		/// </summary>
		internal static class WarningListCacheInitFailed
		{
			#region internals
			internal const string Code = "ADFDI-05568";
			internal const string Key  = "WarningListCacheInitFailed";
			internal static  string	Text
			{
				get { return RTErrorResources.WarningListCacheInitFailed; }
			}

			internal static string GetMessage(params object[] args)
			{
				return StringHelper.SafeFormat(Text, args) + " (ADFDI-05568)";
			}


			#endregion internals
		}   // end internal static class WarningListCacheInitFailed


		/// <summary>
		/// Code: ADFDI-05569,
		/// Key: WarningStatusColumnHidden,
		/// Text: The Oracle Status Column is hidden and has been set to visible.
		/// </summary>
		internal static class WarningStatusColumnHidden
		{
			#region internals
			internal const string Code = "ADFDI-05569";
			internal const string Key  = "WarningStatusColumnHidden";
			internal static  string	Text
			{
				get { return RTErrorResources.WarningStatusColumnHidden; }
			}

			internal static string Message
			{
				get { return Text + " (ADFDI-05569)"; }
			}


			#endregion internals
		}   // end internal static class WarningStatusColumnHidden


		/// <summary>
		/// Code: ADFDI-05570,
		/// Key: UnexpectedAutomationError,
		/// Text: An unexpected Automation failure occurred saving data into Excel.
		/// </summary>
		public sealed class UnexpectedAutomationErrorException : XmrException
		{
			public UnexpectedAutomationErrorException(params object[] args)
				: this(null, args) {}


			public UnexpectedAutomationErrorException(Exception inner, params object[] args)
	: base(Code, Text, inner, args) {}

			#region internals
			internal const string	Code = "ADFDI-05570";
			internal const string	Key  = "UnexpectedAutomationError";
			internal static  string	Text
			{
				get { return RTErrorResources.UnexpectedAutomationError; }
			}

			#endregion internals
		}               // end public class UnexpectedAutomationErrorException


		/// <summary>
		/// Code: ADFDI-05571,
		/// Key: ResourceNotFound,
		/// Text: The ADF DI Excel Runtime can't find the resource {0}
		/// Action: Deploy the resources required for the ADF DI Excel Runtime using the build tool.
		/// </summary>
		internal static class ResourceNotFound
		{
			#region internals
			internal const string Code = "ADFDI-05571";
			internal const string Key  = "ResourceNotFound";
			internal static  string	Text
			{
				get { return RTErrorResources.ResourceNotFound; }
			}

			internal static string GetMessage(params object[] args)
			{
				return StringHelper.SafeFormat(Text, args) + " (ADFDI-05571)";
			}


			#endregion internals
		}   // end internal static class ResourceNotFound


		/// <summary>
		/// Code: ADFDI-05572,
		/// Key: ResourceBundleNotFound,
		/// Text: The ADF DI Excel Runtime can't find the resource bundle {0}
		/// </summary>
		internal static class ResourceBundleNotFound
		{
			#region internals
			internal const string Code = "ADFDI-05572";
			internal const string Key  = "ResourceBundleNotFound";
			internal static  string	Text
			{
				get { return RTErrorResources.ResourceBundleNotFound; }
			}

			internal static string GetMessage(params object[] args)
			{
				return StringHelper.SafeFormat(Text, args) + " (ADFDI-05572)";
			}


			#endregion internals
		}   // end internal static class ResourceBundleNotFound


		/// <summary>
		/// Code: ADFDI-05573,
		/// Key: UnprotectWorksheetFailure,
		/// Text: Unable to unprotect worksheet.
		/// Action: The most likely cause is that the worksheet is already protected with a different password, if you consider it a bug contact support
		/// </summary>
		internal sealed class UnprotectWorksheetFailureException : XmrException
		{
			internal UnprotectWorksheetFailureException()
				: this(null) {}


			internal UnprotectWorksheetFailureException(Exception inner)
	: base(Code, Text, inner, new object[] {}) {}

			#region internals
			internal const string	Code = "ADFDI-05573";
			internal const string	Key  = "UnprotectWorksheetFailure";
			internal static  string	Text
			{
				get { return RTErrorResources.UnprotectWorksheetFailure; }
			}

			#endregion internals
		}               // end internal class UnprotectWorksheetFailureException


		/// <summary>
		/// Code: ADFDI-05574,
		/// Key: KeyColumnModifiedWarning,
		/// Text: Key column unlocked, modified by user or by inputvalue expressions.
		/// </summary>
		internal static class KeyColumnModifiedWarning
		{
			#region internals
			internal const string Code = "ADFDI-05574";
			internal const string Key  = "KeyColumnModifiedWarning";
			internal static  string	Text
			{
				get { return RTErrorResources.KeyColumnModifiedWarning; }
			}

			internal static string Message
			{
				get { return Text + " (ADFDI-05574)"; }
			}


			#endregion internals
		}   // end internal static class KeyColumnModifiedWarning


		/// <summary>
		/// Code: ADFDI-05575,
		/// Key: KeyColumnUndoFailed,
		/// Text: Failed to undo key column change.
		/// </summary>
		internal sealed class KeyColumnUndoFailedException : XmrException
		{
			internal KeyColumnUndoFailedException()
				: this(null) {}


			internal KeyColumnUndoFailedException(Exception inner)
	: base(Code, Text, inner, new object[] {}) {}

			#region internals
			internal const string	Code = "ADFDI-05575";
			internal const string	Key  = "KeyColumnUndoFailed";
			internal static  string	Text
			{
				get { return RTErrorResources.KeyColumnUndoFailed; }
			}

			#endregion internals
		}               // end internal class KeyColumnUndoFailedException


		/// <summary>
		/// Code: ADFDI-05576,
		/// Key: RowLevelAction,
		/// Text: Row level action failed.
		/// </summary>
		internal sealed class RowLevelActionException : XmrException
		{
			internal RowLevelActionException(params object[] args)
				: this(null, args) {}


			internal RowLevelActionException(Exception inner, params object[] args)
	: base(Code, Text, inner, args) {}

			#region internals
			internal const string	Code = "ADFDI-05576";
			internal const string	Key  = "RowLevelAction";
			internal static  string	Text
			{
				get { return RTErrorResources.RowLevelAction; }
			}

			#endregion internals
		}               // end internal class RowLevelActionException


		/// <summary>
		/// Code: ADFDI-05577,
		/// Key: DownloadFailed,
		/// Text: Downloading data failed.
		/// </summary>
		internal sealed class DownloadFailedException : XmrException
		{
			internal DownloadFailedException()
				: this(null) {}


			internal DownloadFailedException(Exception inner)
	: base(Code, Text, inner, new object[] {}) {}

			#region internals
			internal const string	Code = "ADFDI-05577";
			internal const string	Key  = "DownloadFailed";
			internal static  string	Text
			{
				get { return RTErrorResources.DownloadFailed; }
			}

			#endregion internals
		}               // end internal class DownloadFailedException


		/// <summary>
		/// Code: ADFDI-05578,
		/// Key: ErrorTableNamedRangeNotFound,
		/// Text: Table named range {0} not found.
		/// </summary>
		internal sealed class TableNamedRangeNotFoundException : XmrException
		{
			internal TableNamedRangeNotFoundException(params object[] args)
				: this(null, args) {}


			internal TableNamedRangeNotFoundException(Exception inner, params object[] args)
	: base(Code, Text, inner, args) {}

			#region internals
			internal const string	Code = "ADFDI-05578";
			internal const string	Key  = "ErrorTableNamedRangeNotFound";
			internal static  string	Text
			{
				get { return RTErrorResources.ErrorTableNamedRangeNotFound; }
			}

			#endregion internals
		}               // end internal class TableNamedRangeNotFoundException


		/// <summary>
		/// Code: ADFDI-05579,
		/// Key: UnexpectedTableFailure,
		/// Text: XL Table {0} experienced an unexpected failure.
		/// </summary>
		internal sealed class UnexpectedTableFailureException : XmrException
		{
			internal UnexpectedTableFailureException(params object[] args)
				: this(null, args) {}


			internal UnexpectedTableFailureException(Exception inner, params object[] args)
	: base(Code, Text, inner, args) {}

			#region internals
			internal const string	Code = "ADFDI-05579";
			internal const string	Key  = "UnexpectedTableFailure";
			internal static  string	Text
			{
				get { return RTErrorResources.UnexpectedTableFailure; }
			}

			#endregion internals
		}               // end internal class UnexpectedTableFailureException


		/// <summary>
		/// Code: ADFDI-05580,
		/// Key: BindExpressionPart,
		/// Text: Problem with part of a field expression: {0}.
		/// </summary>
		internal sealed class BindExpressionPartException : XmrException
		{
			internal BindExpressionPartException(params object[] args)
				: this(null, args) {}


			internal BindExpressionPartException(Exception inner, params object[] args)
	: base(Code, Text, inner, args) {}

			#region internals
			internal const string	Code = "ADFDI-05580";
			internal const string	Key  = "BindExpressionPart";
			internal static  string	Text
			{
				get { return RTErrorResources.BindExpressionPart; }
			}

			#endregion internals
		}               // end internal class BindExpressionPartException


		/// <summary>
		/// Code: ADFDI-05581,
		/// Key: ComponentWriteDataToSheetError,
		/// Text: Problem while writing data to Excel for {0}.
		/// </summary>
		internal sealed class ComponentWriteDataToSheetErrorException : XmrException
		{
			internal ComponentWriteDataToSheetErrorException(params object[] args)
				: this(null, args) {}


			internal ComponentWriteDataToSheetErrorException(Exception inner, params object[] args)
	: base(Code, Text, inner, args) {}

			#region internals
			internal const string	Code = "ADFDI-05581";
			internal const string	Key  = "ComponentWriteDataToSheetError";
			internal static  string	Text
			{
				get { return RTErrorResources.ComponentWriteDataToSheetError; }
			}

			#endregion internals
		}               // end internal class ComponentWriteDataToSheetErrorException


		/// <summary>
		/// Code: ADFDI-05582,
		/// Key: DownloadFlaggedTableStructureChanged,
		/// Text: Table structure changed for flagged table named {0}
		///  Old structure: {1}
		///  New Structure: {2}
		///  Do you want to download data from this source?
		/// </summary>
		internal sealed class DownloadFlaggedTableStructureChangedException : XmrException
		{
			internal DownloadFlaggedTableStructureChangedException()
				: this(null) {}


			internal DownloadFlaggedTableStructureChangedException(Exception inner)
	: base(Code, Text, inner, new object[] {}) {}

			#region internals
			internal const string	Code = "ADFDI-05582";
			internal const string	Key  = "DownloadFlaggedTableStructureChanged";
			internal static  string	Text
			{
				get { return RTErrorResources.DownloadFlaggedTableStructureChanged; }
			}

			#endregion internals
		}               // end internal class DownloadFlaggedTableStructureChangedException


		/// <summary>
		/// Code: ADFDI-05584,
		/// Key: TimeZoneConversionFailure,
		/// Text: Failed to convert time zone {0} on component {1}.
		/// Action: If you changed the value of the controlBinding attributes then you should contact support otherwise you can ignore this message.
		/// </summary>
		internal sealed class TimeZoneConversionFailureException : XmrException
		{
			internal TimeZoneConversionFailureException(params object[] args)
				: this(null, args) {}


			internal TimeZoneConversionFailureException(Exception inner, params object[] args)
	: base(Code, Text, inner, args) {}

			#region internals
			internal const string	Code = "ADFDI-05584";
			internal const string	Key  = "TimeZoneConversionFailure";
			internal static  string	Text
			{
				get { return RTErrorResources.TimeZoneConversionFailure; }
			}

			#endregion internals
		}               // end internal class TimeZoneConversionFailureException


		/// <summary>
		/// Code: ADFDI-05585,
		/// Key: WrongHTMLTagWarning,
		/// Text: Could not set {0} as the default table instructions for table {1} because {0} is not a HTML tag.
		/// Action: Mark only HTML tags (e.g., B or HR) as the default table instruction cell(s). To remove this warning for the current worksheet, unmark {0} as a default table instruction cell for table {1}. If this is a freeform table, mark a cell in the first column of the table as the default table instruction cell.
		/// </summary>
		internal static class WrongHTMLTagWarning
		{
			#region internals
			internal const string Code = "ADFDI-05585";
			internal const string Key  = "WrongHTMLTagWarning";
			internal static  string	Text
			{
				get { return RTErrorResources.WrongHTMLTagWarning; }
			}

			internal static string GetMessage(params object[] args)
			{
				return StringHelper.SafeFormat(Text, args) + " (ADFDI-05585)";
			}


			#endregion internals
		}   // end internal static class WrongHTMLTagWarning


		/// <summary>
		/// Code: ADFDI-05586,
		/// Key: ClientSideCloseDisabledWarning,
		/// Text: Enabling clientSideClose on binding {0} could corrupt the document.
		/// Action:Set the clientSideClose property to false or do not enable this property.
		/// </summary>
		internal static class ClientSideCloseDisabledWarning
		{
			#region internals
			internal const string Code = "ADFDI-05586";
			internal const string Key  = "ClientSideCloseDisabledWarning";
			internal static  string	Text
			{
				get { return RTErrorResources.ClientSideCloseDisabledWarning; }
			}

			internal static string GetMessage(params object[] args)
			{
				return StringHelper.SafeFormat(Text, args) + " (ADFDI-05586)";
			}


			#endregion internals
		}   // end internal static class ClientSideCloseDisabledWarning


		/// <summary>
		/// Code: ADFDI-05587,
		/// Key: ClientServerVersionMismatch,
		/// Text: The Oracle ADF Desktop Integration client is a version later than the server.
		/// </summary>
		internal static class ClientServerVersionMismatch
		{
			#region internals
			internal const string Code = "ADFDI-05587";
			internal const string Key  = "ClientServerVersionMismatch";
			internal static  string	Text
			{
				get { return RTErrorResources.ClientServerVersionMismatch; }
			}

			internal static string Message
			{
				get { return Text + " (ADFDI-05587)"; }
			}


			#endregion internals
		}   // end internal static class ClientServerVersionMismatch


		/// <summary>
		/// Code: ADFDI-05588,
		/// Key: ResourceBundleCountExceededWarning,
		/// Text: The limit of {0} for caching resource bundles has been exceeded.
		/// Action: Enlarging the resource bundle cache size is done by setting the registry value to the desired size.
		/// 
		/// BOTH DLOV lookup cache and LOV/DLOV term cache requires registry value and/or environment variables.
		/// 
		/// Registry values pe data-source:<br/>
		///	HKLM:	software\\Oracle\ADFDI\(WS_CONTEXT)\(DATASOURCE)\ResourceBundleCacheSize SZ = Number<br/>
		///	HKCU:	software\\Oracle\ADFDI\(WS_CONTEXT)\(DATASOURCE)\ResourceBundleCacheSize SZ = Number<br/>
		/// 
		/// Registry values generel all data-sources:<br/>
		///	HKLM:	software\\Oracle\ADFDI\(WS_CONTEXT)\ResourceBundleCacheSize SZ = Number<br/>
		///	HKCU:	software\\Oracle\ADFDI\(WS_CONTEXT)\ResourceBundleCacheSize SZ = Number<br/>
		/// 
		/// Environment variables pe data-source:<br/>
		///	ADFDI_(WS_CONTEXT)_(DATASOURCE)_ResourceBundleCacheSize = Number<br/>
		/// 
		/// Environment variables general all data-sources:<br/>
		///	ADFDI_(WS_CONTEXT)_ResourceBundleCacheSize = Number<br/>
		///
		///</summary>
		internal static class ResourceBundleCountExceededWarning
		{
			#region internals
			internal const string Code = "ADFDI-05588";
			internal const string Key  = "ResourceBundleCountExceededWarning";
			internal static  string	Text
			{
				get { return RTErrorResources.ResourceBundleCountExceededWarning; }
			}

			internal static string GetMessage(params object[] args)
			{
				return StringHelper.SafeFormat(Text, args) + " (ADFDI-05588)";
			}


			#endregion internals
		}   // end internal static class ResourceBundleCountExceededWarning


		/// <summary>
		/// Code: ADFDI-05589,
		/// Key: WorksheetNotAuthorized,
		/// Text: The worksheet was not authorized.
		/// </summary>
		internal sealed class WorksheetNotAuthorizedException : XmrException
		{
			internal WorksheetNotAuthorizedException()
				: this(null) {}


			internal WorksheetNotAuthorizedException(Exception inner)
	: base(Code, Text, inner, new object[] {}) {}

			#region internals
			internal const string	Code = "ADFDI-05589";
			internal const string	Key  = "WorksheetNotAuthorized";
			internal static  string	Text
			{
				get { return RTErrorResources.WorksheetNotAuthorized; }
			}

			#endregion internals
		}               // end internal class WorksheetNotAuthorizedException


		/// <summary>
		/// Code: ADFDI-05591,
		/// Key: SessionChangedDuringActionSet,
		/// Text: User changed during the download/upload process.
		/// </summary>
		internal sealed class SessionChangedDuringActionSetException : XmrException
		{
			internal SessionChangedDuringActionSetException()
				: this(null) {}


			internal SessionChangedDuringActionSetException(Exception inner)
	: base(Code, Text, inner, new object[] {}) {}

			#region internals
			internal const string	Code = "ADFDI-05591";
			internal const string	Key  = "SessionChangedDuringActionSet";
			internal static  string	Text
			{
				get { return RTErrorResources.SessionChangedDuringActionSet; }
			}

			#endregion internals
		}               // end internal class SessionChangedDuringActionSetException


		/// <summary>
		/// Code: ADFDI-05592,
		/// Key: UploadChangedDataLimitExceeded,
		/// Text: Upload failure, change count of {0} exceeds upload limit of {1}.
		/// Action:Invalid number registry value found. Check your registry settings and if you changed the limit enter a valid number (where number is larger than zero), please consult support, specifying the MaxUpload value (both the per package and overall valuess) which you have changed.
		/// </summary>
		internal sealed class UploadChangedDataLimitExceededException : XmrException
		{
			internal UploadChangedDataLimitExceededException()
				: this(null) {}


			internal UploadChangedDataLimitExceededException(Exception inner)
	: base(Code, Text, inner, new object[] {}) {}

			#region internals
			internal const string	Code = "ADFDI-05592";
			internal const string	Key  = "UploadChangedDataLimitExceeded";
			internal static  string	Text
			{
				get { return RTErrorResources.UploadChangedDataLimitExceeded; }
			}

			#endregion internals
		}               // end internal class UploadChangedDataLimitExceededException


		/// <summary>
		/// Code: ADFDI-05594,
		/// Key: LoadMetadataFailed,
		/// Text: Failed to load Component Metadata file.
		/// </summary>
		internal sealed class LoadMetadataFailedException : XmrException
		{
			internal LoadMetadataFailedException()
				: this(null) {}


			internal LoadMetadataFailedException(Exception inner)
	: base(Code, Text, inner, new object[] {}) {}

			#region internals
			internal const string	Code = "ADFDI-05594";
			internal const string	Key  = "LoadMetadataFailed";
			internal static  string	Text
			{
				get { return RTErrorResources.LoadMetadataFailed; }
			}

			#endregion internals
		}               // end internal class LoadMetadataFailedException


		/// <summary>
		/// Code: ADFDI-05595,
		/// Key: DownloadForInsertIgnoredWarning,
		/// Text: Metadata value downloadForInsert is not applicable, and will be skipped.
		/// </summary>
		internal static class DownloadForInsertIgnoredWarning
		{
			#region internals
			internal const string Code = "ADFDI-05595";
			internal const string Key  = "DownloadForInsertIgnoredWarning";
			internal static  string	Text
			{
				get { return RTErrorResources.DownloadForInsertIgnoredWarning; }
			}

			internal static string GetMessage(params object[] args)
			{
				return StringHelper.SafeFormat(Text, args) + " (ADFDI-05595)";
			}


			#endregion internals
		}   // end internal static class DownloadForInsertIgnoredWarning


		/// <summary>
		/// Code: ADFDI-05597,
		/// Key: IgnoringVisibleForDynamicColumnWarning,
		/// Text: Ignoring metadata visible = {1} for list column {0} because it is a dynamic column.
		/// </summary>
		internal static class IgnoringVisibleForDynamicColumnWarning
		{
			#region internals
			internal const string Code = "ADFDI-05597";
			internal const string Key  = "IgnoringVisibleForDynamicColumnWarning";
			internal static  string	Text
			{
				get { return RTErrorResources.IgnoringVisibleForDynamicColumnWarning; }
			}

			internal static string GetMessage(params object[] args)
			{
				return StringHelper.SafeFormat(Text, args) + " (ADFDI-05597)";
			}


			#endregion internals
		}   // end internal static class IgnoringVisibleForDynamicColumnWarning


		/// <summary>
		/// Code: ADFDI-05598,
		/// Key: ClearingTableRowErrorsCacheWarning,
		/// Text: An error occurred while clearing the {0} cache. This overlay will now be disabled.
		/// </summary>
		internal static class ClearingTableRowErrorsCacheWarning
		{
			#region internals
			internal const string Code = "ADFDI-05598";
			internal const string Key  = "ClearingTableRowErrorsCacheWarning";
			internal static  string	Text
			{
				get { return RTErrorResources.ClearingTableRowErrorsCacheWarning; }
			}

			internal static string GetMessage(params object[] args)
			{
				return StringHelper.SafeFormat(Text, args) + " (ADFDI-05598)";
			}


			#endregion internals
		}   // end internal static class ClearingTableRowErrorsCacheWarning


		/// <summary>
		/// Code: ADFDI-05599,
		/// Key: UnsupportedSourceSchemeError,
		/// Text: The url {0} is not of a supported scheme. Supported schemes are: http, https.
		/// </summary>
		internal static class UnsupportedSourceSchemeError
		{
			#region internals
			internal const string Code = "ADFDI-05599";
			internal const string Key  = "UnsupportedSourceSchemeError";
			internal static  string	Text
			{
				get { return RTErrorResources.UnsupportedSourceSchemeError; }
			}

			internal static string GetMessage(params object[] args)
			{
				return StringHelper.SafeFormat(Text, args) + " (ADFDI-05599)";
			}


			#endregion internals
		}   // end internal static class UnsupportedSourceSchemeError


		/// <summary>
		/// Code: ADFDI-05600,
		/// Key: InvalidUrl,
		/// Text: An invalid URL was used to intialize a connection: {1}
		/// </summary>
		internal sealed class InvalidUrlException : XmrException
		{
			internal InvalidUrlException(params object[] args)
				: this(null, args) {}


			internal InvalidUrlException(Exception inner, params object[] args)
	: base(Code, Text, inner, args) {}

			#region internals
			internal const string	Code = "ADFDI-05600";
			internal const string	Key  = "InvalidUrl";
			internal static  string	Text
			{
				get { return RTErrorResources.InvalidUrl; }
			}

			#endregion internals
		}               // end internal class InvalidUrlException


		/// <summary>
		/// Code: ADFDI-05601,
		/// Key: ComponentsInvalidDateAttribute,
		/// Text: Control ({0}) attribute {1} is not a valid date string.
		/// </summary>
		internal sealed class ComponentsInvalidDateAttributeException : XmrException
		{
			internal ComponentsInvalidDateAttributeException(params object[] args)
				: this(null, args) {}


			internal ComponentsInvalidDateAttributeException(Exception inner, params object[] args)
	: base(Code, Text, inner, args) {}

			#region internals
			internal const string	Code = "ADFDI-05601";
			internal const string	Key  = "ComponentsInvalidDateAttribute";
			internal static  string	Text
			{
				get { return RTErrorResources.ComponentsInvalidDateAttribute; }
			}

			#endregion internals
		}               // end internal class ComponentsInvalidDateAttributeException


		/// <summary>
		/// Code: ADFDI-05602,
		/// Key: CreateSavepoint,
		/// Text: Unable to create savepoint
		/// </summary>
		internal sealed class CreateSavepointException : XmrException
		{
			internal CreateSavepointException()
				: this(null) {}


			internal CreateSavepointException(Exception inner)
	: base(Code, Text, inner, new object[] {}) {}

			#region internals
			internal const string	Code = "ADFDI-05602";
			internal const string	Key  = "CreateSavepoint";
			internal static  string	Text
			{
				get { return RTErrorResources.CreateSavepoint; }
			}

			#endregion internals
		}               // end internal class CreateSavepointException


		/// <summary>
		/// Code: ADFDI-05603,
		/// Key: ActionSetCreateTempRow,
		/// Text: Problem creating temporary row for ActionSet
		/// </summary>
		internal sealed class ActionSetCreateTempRowException : XmrException
		{
			internal ActionSetCreateTempRowException()
				: this(null) {}


			internal ActionSetCreateTempRowException(Exception inner)
	: base(Code, Text, inner, new object[] {}) {}

			#region internals
			internal const string	Code = "ADFDI-05603";
			internal const string	Key  = "ActionSetCreateTempRow";
			internal static  string	Text
			{
				get { return RTErrorResources.ActionSetCreateTempRow; }
			}

			#endregion internals
		}               // end internal class ActionSetCreateTempRowException


		/// <summary>
		/// Code: ADFDI-05604,
		/// Key: DefaultBrowserUpdate,
		/// Text: An error occurred while updating the default browser settings.
		/// Action: Firefox or SeaMonkey must be installed and configured to be the default web browser in order for ADF DI to function.
		/// </summary>
		internal sealed class DefaultBrowserUpdateException : XmrException
		{
			internal DefaultBrowserUpdateException()
				: this(null) {}


			internal DefaultBrowserUpdateException(Exception inner)
	: base(Code, Text, inner, new object[] {}) {}

			#region internals
			internal const string	Code = "ADFDI-05604";
			internal const string	Key  = "DefaultBrowserUpdate";
			internal static  string	Text
			{
				get { return RTErrorResources.DefaultBrowserUpdate; }
			}

			#endregion internals
		}               // end internal class DefaultBrowserUpdateException


		/// <summary>
		/// Code: ADFDI-05605,
		/// Key: NestedCustomProperty,
		/// Text: Custom property {0} included in another custom property {1}, removing the custom property.
		/// </summary>
		internal sealed class NestedCustomPropertyException : XmrException
		{
			internal NestedCustomPropertyException()
				: this(null) {}


			internal NestedCustomPropertyException(Exception inner)
	: base(Code, Text, inner, new object[] {}) {}

			#region internals
			internal const string	Code = "ADFDI-05605";
			internal const string	Key  = "NestedCustomProperty";
			internal static  string	Text
			{
				get { return RTErrorResources.NestedCustomProperty; }
			}

			#endregion internals
		}               // end internal class NestedCustomPropertyException


		/// <summary>
		/// Code: ADFDI-05606,
		/// Key: DownloadStatusInitRowsIgnoredWarning,
		/// Text: Metadata value downloadStatusInitRows is not applicable, and will be skipped.
		/// </summary>
		internal static class DownloadStatusInitRowsIgnoredWarning
		{
			#region internals
			internal const string Code = "ADFDI-05606";
			internal const string Key  = "DownloadStatusInitRowsIgnoredWarning";
			internal static  string	Text
			{
				get { return RTErrorResources.DownloadStatusInitRowsIgnoredWarning; }
			}

			internal static string GetMessage(params object[] args)
			{
				return StringHelper.SafeFormat(Text, args) + " (ADFDI-05606)";
			}


			#endregion internals
		}   // end internal static class DownloadStatusInitRowsIgnoredWarning


		/// <summary>
		/// Code: ADFDI-05607,
		/// Key: UnableToLoadResourceBundle,
		/// Text: Unable to load resource bundle, using the platform resource bundle instead.  This may indicate a problem with a dynamically loaded resource bundle.
		/// </summary>
		internal sealed class UnableToLoadResourceBundleException : XmrException
		{
			internal UnableToLoadResourceBundleException(params object[] args)
				: this(null, args) {}


			internal UnableToLoadResourceBundleException(Exception inner, params object[] args)
	: base(Code, Text, inner, args) {}

			#region internals
			internal const string	Code = "ADFDI-05607";
			internal const string	Key  = "UnableToLoadResourceBundle";
			internal static  string	Text
			{
				get { return RTErrorResources.UnableToLoadResourceBundle; }
			}

			#endregion internals
		}               // end internal class UnableToLoadResourceBundleException

	}
}
