/*
 * Maps each runtime error and warning code to its localized text from RTErrorResources. Each entry
 * either builds a display string or defines an exception type that carries the code. Entries come
 * in three shapes. Sealed XmrException subclasses pass Code, Text, an optional inner exception and
 * format arguments to the base constructor. Static holders with GetMessage fill the text's
 * placeholders through StringHelper.SafeFormat, and static holders with a Message property join
 * code and text with no formatting. Nothing here keeps state between calls, so entries can be used
 * in any order.
 */
using System;
using oracle.adf.client.windows.excel.runtime.res;
using oracle.adf.client.windows.common;

namespace oracle.adf.client.windows.excel.runtime.res
{
    /// <summary>
    /// Contains the error constants for the Runtime component in the standard format.
    /// Each constant consists of:
    /// a) The error code. This is a unique id for the error.
    /// b) The text value, read from the resource file.
    /// </summary>
    public static class RTErrors
    {
        /// <summary>
        /// This is the no-argument exception shape. It is sealed, so handlers catch this exact type
        /// or the XmrException base. Both constructors end in the one that supplies an empty
        /// argument list, which leaves any placeholder in Text unfilled.
        /// </summary>
        internal sealed class CacheUnableToRestoreContextException : XmrException
        {
            /// <summary>
            /// Handed to XmrException ahead of Text, so the exception carries the same code form
            /// that the static message entries put in front of their strings.
            /// </summary>
            internal const string Code = "ADFDI-05500";
            /// <summary>
            /// Spells the RTErrorResources member that Text reads below, so the two must be changed
            /// together if that resource entry is renamed.
            /// </summary>
            internal const string Key = "ErrorCacheUnableToRestoreContext";

            /// <summary>
            /// Chains with a null inner exception. The cast binds the call explicitly to the
            /// overload that takes an Exception.
            /// </summary>
            internal CacheUnableToRestoreContextException()
                : this((Exception)null)
            { }

            /// <summary>
            /// Supplies new object[0] instead of null for the arguments, so XmrException always
            /// receives a non-null, zero-length array from this type.
            /// </summary>
            internal CacheUnableToRestoreContextException(Exception inner)
                : base(CacheUnableToRestoreContextException.Code, Text, inner, new object[0])
            { }

            /// <summary>
            /// Static, because the base-constructor call uses it before the instance exists. The
            /// getter reads the resource on every access rather than storing it in a field.
            /// </summary>
            internal static string Text
            {
                get { return RTErrorResources.ErrorCacheUnableToRestoreContext; }
            }
        }

        /// <summary>
        /// This is the argument-taking exception shape for texts with placeholders. The caller's
        /// values travel unchanged to XmrException with Code and Text, and the optional inner
        /// exception always comes first.
        /// </summary>
        internal sealed class CacheAttributeValueMismatchException : XmrException
        {
            internal const string Code = "ADFDI-05501";
            internal const string Key = "ErrorCacheAttributeValueMismatch";

            /// <summary>
            /// new CacheAttributeValueMismatchException("x", 3) binds here with args {"x", 3}, then
            /// forwards them with a null inner exception.
            /// </summary>
            internal CacheAttributeValueMismatchException(params object[] args)
                : this((Exception)null, args)
            { }

            /// <summary>
            /// Chosen over the params-only overload whenever the first argument is typed Exception,
            /// since Exception-to-Exception beats Exception-to-object. So new
            /// CacheAttributeValueMismatchException(ex, "x") makes ex the inner exception and {"x"}
            /// the arguments.
            /// </summary>
            internal CacheAttributeValueMismatchException(Exception inner, params object[] args)
                : base(CacheAttributeValueMismatchException.Code, Text, inner, args)
            { }

            /// <summary>
            /// Evaluated inside the base-constructor call, so the text is whatever RTErrorResources
            /// returns at the moment the exception is built.
            /// </summary>
            internal static string Text
            {
                get { return RTErrorResources.ErrorCacheAttributeValueMismatch; }
            }
        }

        /// <summary>
        /// This entry only produces a string and never throws. Callers decide whether to show, log
        /// or wrap the result.
        /// </summary>
        internal static class ErrorComponentsControlBindingNotfound
        {
            internal const string Code = "ADFDI-05502";
            internal const string Key = "ErrorComponentsControlBindingNotfound";

            internal static string Text
            {
                get { return RTErrorResources.ErrorComponentsControlBindingNotfound; }
            }

            /// <summary>
            /// Concatenates Code, a colon and a space, then SafeFormat(Text, args), so the result
            /// begins "ADFDI-05502: ". Called with no values, args is an empty array, not null. A
            /// null from SafeFormat would leave just the prefix, because string concatenation
            /// treats null as empty.
            /// </summary>
            internal static string GetMessage(params object[] args)
            {
                return Code + ": " + StringHelper.SafeFormat(Text, args);
            }
        }

        /// <summary>
        /// Same argument-taking shape as CacheAttributeValueMismatchException. The args are
        /// forwarded to the base here, not formatted in this class.
        /// </summary>
        internal sealed class ComponentsWrongBindingTypeException : XmrException
        {
            internal const string Code = "ADFDI-05503";
            internal const string Key = "ErrorComponentsWrongBindingType";

            /// <summary>
            /// The cast makes the null bind to the inner-exception parameter rather than read as
            /// one more format argument.
            /// </summary>
            internal ComponentsWrongBindingTypeException(params object[] args)
                : this((Exception)null, args)
            { }

            /// <summary>
            /// args may be empty. new ComponentsWrongBindingTypeException(ex) binds here with a
            /// zero-length args array.
            /// </summary>
            internal ComponentsWrongBindingTypeException(Exception inner, params object[] args)
                : base(ComponentsWrongBindingTypeException.Code, Text, inner, args)
            { }

            internal static string Text
            {
                get { return RTErrorResources.ErrorComponentsWrongBindingType; }
            }
        }

        /// <summary>
        /// Argument-taking exception. Key and the resource property share the name
        /// ErrorComponentsAttributeNotFound, while the class name drops the Error prefix and adds
        /// Exception.
        /// </summary>
        internal sealed class ComponentsAttributeNotFoundException : XmrException
        {
            internal const string Code = "ADFDI-05504";
            internal const string Key = "ErrorComponentsAttributeNotFound";

            internal ComponentsAttributeNotFoundException(params object[] args)
                : this((Exception)null, args)
            { }

            /// <summary>
            /// The inner exception must come first. An Exception given after a string cannot bind
            /// to this overload, so it is packed into args as one more format value.
            /// </summary>
            internal ComponentsAttributeNotFoundException(Exception inner, params object[] args)
                : base(ComponentsAttributeNotFoundException.Code, Text, inner, args)
            { }

            internal static string Text
            {
                get { return RTErrorResources.ErrorComponentsAttributeNotFound; }
            }
        }

        /// <summary>
        /// Argument-taking exception. Whichever constructor is used, the base receives ADFDI-05505
        /// as the code.
        /// </summary>
        internal sealed class ComponentsActionNotFoundException : XmrException
        {
            internal const string Code = "ADFDI-05505";
            internal const string Key = "ErrorComponentsActionNotFound";

            internal ComponentsActionNotFoundException(params object[] args)
                : this((Exception)null, args)
            { }

            /// <summary>
            /// Both constructors converge here, so this is the only place the Code, Text and args
            /// trio is assembled for this type.
            /// </summary>
            internal ComponentsActionNotFoundException(Exception inner, params object[] args)
                : base(ComponentsActionNotFoundException.Code, Text, inner, args)
            { }

            internal static string Text
            {
                get { return RTErrorResources.ErrorComponentsActionNotFound; }
            }
        }

        /// <summary>
        /// Argument-taking exception. It is nested and internal, so it is named as
        /// RTErrors.ComponentsListNotFoundException, and other assemblies cannot name it without
        /// internals access.
        /// </summary>
        internal sealed class ComponentsListNotFoundException : XmrException
        {
            internal const string Code = "ADFDI-05506";
            internal const string Key = "ErrorComponentsListNotFound";

            internal ComponentsListNotFoundException(params object[] args)
                : this((Exception)null, args)
            { }

            internal ComponentsListNotFoundException(Exception inner, params object[] args)
                : base(ComponentsListNotFoundException.Code, Text, inner, args)
            { }

            internal static string Text
            {
                get { return RTErrorResources.ErrorComponentsListNotFound; }
            }
        }

        /// <summary>
        /// Argument-taking exception. Because each type here is sealed and unrelated apart from
        /// XmrException, catching this does not catch ComponentsListNotFoundException; a handler
        /// wanting both must name both or catch the base.
        /// </summary>
        internal sealed class ComponentsInvalidListException : XmrException
        {
            internal const string Code = "ADFDI-05507";
            internal const string Key = "ErrorComponentsInvalidList";

            internal ComponentsInvalidListException(params object[] args)
                : this((Exception)null, args)
            { }

            internal ComponentsInvalidListException(Exception inner, params object[] args)
                : base(ComponentsInvalidListException.Code, Text, inner, args)
            { }

            internal static string Text
            {
                get { return RTErrorResources.ErrorComponentsInvalidList; }
            }
        }

        /// <summary>
        /// Formatting entry built like ErrorComponentsControlBindingNotfound. Its code, 05509,
        /// follows 05507 directly, so the codes are ordered but not consecutive.
        /// </summary>
        internal static class ErrorComponentsCompNotFound
        {
            internal const string Code = "ADFDI-05509";
            internal const string Key = "ErrorComponentsCompNotFound";

            internal static string Text
            {
                get { return RTErrorResources.ErrorComponentsCompNotFound; }
            }

            /// <summary>
            /// Returns "ADFDI-05509: " followed by the formatted text. The args reach SafeFormat in
            /// the order the caller gives them.
            /// </summary>
            internal static string GetMessage(params object[] args)
            {
                return Code + ": " + StringHelper.SafeFormat(Text, args);
            }
        }

        /// <summary>
        /// No-argument exception. Its text always goes to the base with an empty argument array.
        /// </summary>
        internal sealed class ComponentsTableColInsertFailException : XmrException
        {
            internal const string Code = "ADFDI-05510";
            internal const string Key = "ErrorComponentsTableColInsertFail";

            internal ComponentsTableColInsertFailException()
                : this((Exception)null)
            { }

            /// <summary>
            /// Pass a caught lower-level exception here to keep it as the cause. The parameterless
            /// form records no inner exception.
            /// </summary>
            internal ComponentsTableColInsertFailException(Exception inner)
                : base(ComponentsTableColInsertFailException.Code, Text, inner, new object[0])
            { }

            internal static string Text
            {
                get { return RTErrorResources.ErrorComponentsTableColInsertFail; }
            }
        }

        /// <summary>
        /// Structured like ComponentsTableColInsertFailException; only Code, Key and the resource
        /// read by Text differ.
        /// </summary>
        internal sealed class ComponentsTableColRemoveFailException : XmrException
        {
            internal const string Code = "ADFDI-05511";
            internal const string Key = "ErrorComponentsTableColRemoveFail";

            internal ComponentsTableColRemoveFailException()
                : this((Exception)null)
            { }

            internal ComponentsTableColRemoveFailException(Exception inner)
                : base(ComponentsTableColRemoveFailException.Code, Text, inner, new object[0])
            { }

            internal static string Text
            {
                get { return RTErrorResources.ErrorComponentsTableColRemoveFail; }
            }
        }

        /// <summary>
        /// Plain message entry. Message takes no arguments, so any placeholder in the resource text
        /// appears verbatim.
        /// </summary>
        internal static class ErrorDeleteFlaggedRowsRecordNotFound
        {
            internal const string Code = "ADFDI-05513";
            internal const string Key = "ErrorDeleteFlaggedRowsRecordNotFound";

            internal static string Text
            {
                get { return RTErrorResources.ErrorDeleteFlaggedRowsRecordNotFound; }
            }

            /// <summary>
            /// Rebuilds "ADFDI-05513: " + Text on every read. A null Text gives just the prefix,
            /// since concatenation treats null as empty.
            /// </summary>
            internal static string Message
            {
                get { return Code + ": " + Text; }
            }
        }

        /// <summary>
        /// Argument-taking exception. Its Key and resource name have no Error prefix; Key follows
        /// the resource member, not the class name.
        /// </summary>
        internal sealed class ExpressionControlNotFoundException : XmrException
        {
            internal const string Code = "ADFDI-05517";
            internal const string Key = "ExpressionControlNotFound";

            internal ExpressionControlNotFoundException(params object[] args)
                : this((Exception)null, args)
            { }

            /// <summary>
            /// Both overloads funnel here, with the inner exception null unless the caller passed
            /// one first.
            /// </summary>
            internal ExpressionControlNotFoundException(Exception inner, params object[] args)
                : base(ExpressionControlNotFoundException.Code, Text, inner, args)
            { }

            internal static string Text
            {
                get { return RTErrorResources.ExpressionControlNotFound; }
            }
        }

        /// <summary>
        /// No-argument exception. Like ExpressionControlNotFound, its Key equals the bare resource
        /// name with no Error prefix.
        /// </summary>
        internal sealed class CannotSetReadOnlyExpressionException : XmrException
        {
            internal const string Code = "ADFDI-05518";
            internal const string Key = "CannotSetReadOnlyExpression";

            internal CannotSetReadOnlyExpressionException()
                : this((Exception)null)
            { }

            /// <summary>
            /// The cause, if any, travels only in the inner parameter; the format arguments stay an
            /// empty array.
            /// </summary>
            internal CannotSetReadOnlyExpressionException(Exception inner)
                : base(CannotSetReadOnlyExpressionException.Code, Text, inner, new object[0])
            { }

            internal static string Text
            {
                get { return RTErrorResources.CannotSetReadOnlyExpression; }
            }
        }

        /// <summary>
        /// Argument-taking exception. Code ADFDI-05519 reaches the base from either constructor.
        /// </summary>
        internal sealed class ComponentsMethodNotFoundException : XmrException
        {
            internal const string Code = "ADFDI-05519";
            internal const string Key = "ComponentsMethodNotFound";

            internal ComponentsMethodNotFoundException(params object[] args)
                : this((Exception)null, args)
            { }

            internal ComponentsMethodNotFoundException(Exception inner, params object[] args)
                : base(ComponentsMethodNotFoundException.Code, Text, inner, args)
            { }

            internal static string Text
            {
                get { return RTErrorResources.ComponentsMethodNotFound; }
            }
        }

        /// <summary>
        /// No-argument exception. When it is raised inside a catch block, passing the caught
        /// exception to the second constructor preserves it as the inner cause.
        /// </summary>
        internal sealed class TableUnableToSetPositionException : XmrException
        {
            internal const string Code = "ADFDI-05524";
            internal const string Key = "ErrorTableUnableToSetPosition";

            internal TableUnableToSetPositionException()
                : this((Exception)null)
            { }

            internal TableUnableToSetPositionException(Exception inner)
                : base(TableUnableToSetPositionException.Code, Text, inner, new object[0])
            { }

            internal static string Text
            {
                get { return RTErrorResources.ErrorTableUnableToSetPosition; }
            }
        }
        /// <summary>
        /// No-argument exception. Key WorksheetMdLoadFailed is the exact resource member that Text
        /// reads.
        /// </summary>
        internal sealed class WorksheetMdLoadFailedException : XmrException
        {
            internal const string Code = "ADFDI-05529";
            internal const string Key = "WorksheetMdLoadFailed";

            internal WorksheetMdLoadFailedException()
                : this((Exception)null)
            { }

            internal WorksheetMdLoadFailedException(Exception inner)
                : base(WorksheetMdLoadFailedException.Code, Text, inner, new object[0])
            { }

            internal static string Text
            {
                get { return RTErrorResources.WorksheetMdLoadFailed; }
            }
        }
        /// <summary>
        /// Formatting entry for ADFDI-05530. GetMessage("Sheet1") yields the code prefix followed
        /// by SafeFormat(Text, {"Sheet1"}).
        /// </summary>
        internal static class ErrorWorksheetSheetInitFailed
        {
            internal const string Code = "ADFDI-05530";
            internal const string Key = "ErrorWorksheetSheetInitFailed";

            internal static string Text
            {
                get { return RTErrorResources.ErrorWorksheetSheetInitFailed; }
            }

            internal static string GetMessage(params object[] args)
            {
                return Code + ": " + StringHelper.SafeFormat(Text, args);
            }
        }

        /// <summary>
        /// Plain message entry. Message is a property, so every read builds "ADFDI-05531: " + Text
        /// anew instead of returning a stored string.
        /// </summary>
        internal static class ErrorUploadFailed
        {
            internal const string Code = "ADFDI-05531";
            internal const string Key = "ErrorUploadFailed";

            internal static string Text
            {
                get { return RTErrorResources.ErrorUploadFailed; }
            }

            internal static string Message
            {
                get { return Code + ": " + Text; }
            }
        }

        /// <summary>
        /// Plain message entry for ADFDI-05535, built the same way as ErrorUploadFailed.Message.
        /// </summary>
        internal static class ErrorDeleteFlaggedRowsFailed
        {
            internal const string Code = "ADFDI-05535";
            internal const string Key = "ErrorDeleteFlaggedRowsFailed";

            internal static string Text
            {
                get { return RTErrorResources.ErrorDeleteFlaggedRowsFailed; }
            }

            internal static string Message
            {
                get { return Code + ": " + Text; }
            }
        }

        /// <summary>
        /// No-argument exception. It shares only the XmrException base with
        /// TampercheckHashvalueMismatchException, so catching one does not catch the other.
        /// </summary>
        internal sealed class TampercheckErrorException : XmrException
        {
            internal const string Code = "ADFDI-05537";
            internal const string Key = "ErrorTampercheckError";

            internal TampercheckErrorException()
                : this((Exception)null)
            { }

            internal TampercheckErrorException(Exception inner)
                : base(TampercheckErrorException.Code, Text, inner, new object[0])
            { }

            internal static string Text
            {
                get { return RTErrorResources.ErrorTampercheckError; }
            }
        }

        /// <summary>
        /// No-argument exception, with code ADFDI-05538, one above TampercheckErrorException.
        /// </summary>
        internal sealed class TampercheckHashvalueMismatchException : XmrException
        {
            internal const string Code = "ADFDI-05538";
            internal const string Key = "ErrorTampercheckHashvalueMismatch";

            internal TampercheckHashvalueMismatchException()
                : this((Exception)null)
            { }

            /// <summary>
            /// Passes new object[0] as the format arguments. The inner exception is never added to
            /// that array.
            /// </summary>
            internal TampercheckHashvalueMismatchException(Exception inner)
                : base(TampercheckHashvalueMismatchException.Code, Text, inner, new object[0])
            { }

            internal static string Text
            {
                get { return RTErrorResources.ErrorTampercheckHashvalueMismatch; }
            }
        }

        /// <summary>
        /// Plain message entry. Unlike the exception shapes, it leaves throwing, logging or showing
        /// the string to the caller.
        /// </summary>
        internal static class ErrorXmlInvalidCharacterFound
        {
            internal const string Code = "ADFDI-05553";
            internal const string Key = "ErrorXmlInvalidCharacterFound";

            internal static string Text
            {
                get { return RTErrorResources.ErrorXmlInvalidCharacterFound; }
            }

            internal static string Message
            {
                get { return Code + ": " + Text; }
            }
        }
        /// <summary>
        /// Warning entry built exactly like the error entries: the code has the same form, so only
        /// the name and the text mark it as a warning.
        /// </summary>
        internal static class WarningMismatchedUimetadataVersion
        {
            internal const string Code = "ADFDI-05554";
            internal const string Key = "WarningMismatchedUimetadataVersion";

            internal static string Text
            {
                get { return RTErrorResources.WarningMismatchedUimetadataVersion; }
            }

            internal static string Message
            {
                get { return Code + ": " + Text; }
            }
        }
        /// <summary>
        /// Argument-taking exception. The args are not checked against the text's placeholders in
        /// this class before they are forwarded.
        /// </summary>
        internal sealed class ComponentsMissingRequiredPropertyException : XmrException
        {
            internal const string Code = "ADFDI-05555";
            internal const string Key = "ErrorComponentsMissingRequiredProperty";

            internal ComponentsMissingRequiredPropertyException(params object[] args)
                : this((Exception)null, args)
            { }

            internal ComponentsMissingRequiredPropertyException(Exception inner, params object[] args)
                : base(ComponentsMissingRequiredPropertyException.Code, Text, inner, args)
            { }

            internal static string Text
            {
                get { return RTErrorResources.ErrorComponentsMissingRequiredProperty; }
            }
        }

        /// <summary>
        /// Plain message entry. Message always returns a string built from Code and the current
        /// Text.
        /// </summary>
        internal static class ErrorDeleteFlaggedRowsInsertRow
        {
            internal const string Code = "ADFDI-05557";
            internal const string Key = "ErrorDeleteFlaggedRowsInsertRow";

            internal static string Text
            {
                get { return RTErrorResources.ErrorDeleteFlaggedRowsInsertRow; }
            }

            internal static string Message
            {
                get { return Code + ": " + Text; }
            }
        }

        /// <summary>
        /// No-argument exception for ADFDI-05558. The parameterless constructor is the same as
        /// passing null to the inner-exception one.
        /// </summary>
        internal sealed class CacheDataContextMisconfigurationException : XmrException
        {
            internal const string Code = "ADFDI-05558";
            internal const string Key = "ErrorCacheDataContextMisconfiguration";

            internal CacheDataContextMisconfigurationException()
                : this((Exception)null)
            { }

            internal CacheDataContextMisconfigurationException(Exception inner)
                : base(CacheDataContextMisconfigurationException.Code, Text, inner, new object[0])
            { }

            internal static string Text
            {
                get { return RTErrorResources.ErrorCacheDataContextMisconfiguration; }
            }
        }

        /// <summary>
        /// No-argument exception. Key ErrorRowcacheDataInvalid names the resource member that Text
        /// reads.
        /// </summary>
        internal sealed class RowcacheDataInvalidException : XmrException
        {
            internal const string Code = "ADFDI-05559";
            internal const string Key = "ErrorRowcacheDataInvalid";

            internal RowcacheDataInvalidException()
                : this((Exception)null)
            { }

            internal RowcacheDataInvalidException(Exception inner)
                : base(RowcacheDataInvalidException.Code, Text, inner, new object[0])
            { }

            internal static string Text
            {
                get { return RTErrorResources.ErrorRowcacheDataInvalid; }
            }
        }

        /// <summary>
        /// Formatting warning entry. GetMessage() with no values still calls SafeFormat, with an
        /// empty array.
        /// </summary>
        internal static class WarningInsertOnlyDownloadIgnored
        {
            internal const string Code = "ADFDI-05560";
            internal const string Key = "WarningInsertOnlyDownloadIgnored";

            internal static string Text
            {
                get { return RTErrorResources.WarningInsertOnlyDownloadIgnored; }
            }

            internal static string GetMessage(params object[] args)
            {
                return Code + ": " + StringHelper.SafeFormat(Text, args);
            }
        }

        /// <summary>
        /// Plain warning entry. The text is used as stored, after the ADFDI-05561 prefix.
        /// </summary>
        internal static class WarningReadMultisyncResponseFailed
        {
            internal const string Code = "ADFDI-05561";
            internal const string Key = "WarningReadMultisyncResponseFailed";

            internal static string Text
            {
                get { return RTErrorResources.WarningReadMultisyncResponseFailed; }
            }

            internal static string Message
            {
                get { return Code + ": " + Text; }
            }
        }

        /// <summary>
        /// Plain warning entry for ADFDI-05562. Message is rebuilt on each read.
        /// </summary>
        internal static class WarningDlovMisconfiguration
        {
            internal const string Code = "ADFDI-05562";
            internal const string Key = "WarningDlovMisconfiguration";

            internal static string Text
            {
                get { return RTErrorResources.WarningDlovMisconfiguration; }
            }

            internal static string Message
            {
                get { return Code + ": " + Text; }
            }
        }

        /// <summary>
        /// Plain warning entry for ADFDI-05563, with the same code-colon-text layout.
        /// </summary>
        internal static class WarningRsdcCacheCorrupt
        {
            internal const string Code = "ADFDI-05563";
            internal const string Key = "WarningRsdcCacheCorrupt";

            internal static string Text
            {
                get { return RTErrorResources.WarningRsdcCacheCorrupt; }
            }

            internal static string Message
            {
                get { return Code + ": " + Text; }
            }
        }

        /// <summary>
        /// Formatting warning entry. With args {a, b} the result is "ADFDI-05564: " +
        /// SafeFormat(Text, {a, b}).
        /// </summary>
        internal static class WarningTooManyLovCacheItems
        {
            internal const string Code = "ADFDI-05564";
            internal const string Key = "WarningTooManyLovCacheItems";

            internal static string Text
            {
                get { return RTErrorResources.WarningTooManyLovCacheItems; }
            }

            internal static string GetMessage(params object[] args)
            {
                return Code + ": " + StringHelper.SafeFormat(Text, args);
            }
        }

        /// <summary>
        /// Formatting entry for ADFDI-05565. It returns the string and raises nothing.
        /// </summary>
        internal static class ErrorLovCacheError
        {
            internal const string Code = "ADFDI-05565";
            internal const string Key = "ErrorLovCacheError";

            internal static string Text
            {
                get { return RTErrorResources.ErrorLovCacheError; }
            }

            internal static string GetMessage(params object[] args)
            {
                return Code + ": " + StringHelper.SafeFormat(Text, args);
            }
        }

        /// <summary>
        /// Formatting entry for ADFDI-05566, built the same way as ErrorLovCacheError.GetMessage.
        /// </summary>
        internal static class ErrorDlovCacheError
        {
            internal const string Code = "ADFDI-05566";
            internal const string Key = "ErrorDlovCacheError";

            internal static string Text
            {
                get { return RTErrorResources.ErrorDlovCacheError; }
            }

            internal static string GetMessage(params object[] args)
            {
                return Code + ": " + StringHelper.SafeFormat(Text, args);
            }
        }

        /// <summary>
        /// Plain message entry for ADFDI-05567, with no placeholders filled.
        /// </summary>
        internal static class ErrorRestoreSavepoint
        {
            internal const string Code = "ADFDI-05567";
            internal const string Key = "ErrorRestoreSavepoint";

            internal static string Text
            {
                get { return RTErrorResources.ErrorRestoreSavepoint; }
            }

            internal static string Message
            {
                get { return Code + ": " + Text; }
            }
        }

        /// <summary>
        /// No-argument exception for ADFDI-05567, the failure to restore a savepoint.
        /// </summary>
        internal sealed class RestoreSavepointException : XmrException
        {
            internal const string Code = "ADFDI-05567";
            internal const string Key = "ErrorRestoreSavepoint";

            internal RestoreSavepointException()
                : this((Exception)null)
            { }

            internal RestoreSavepointException(Exception inner)
                : base(RestoreSavepointException.Code, Text, inner, new object[0])
            { }

            internal static string Text
            {
                get { return RTErrorResources.ErrorRestoreSavepoint; }
            }
        }

        /// <summary>
        /// Formatting warning entry for ADFDI-05568. Arguments are substituted through SafeFormat.
        /// </summary>
        internal static class WarningListCacheInitFailed
        {
            internal const string Code = "ADFDI-05568";
            internal const string Key = "WarningListCacheInitFailed";

            internal static string Text
            {
                get { return RTErrorResources.WarningListCacheInitFailed; }
            }

            internal static string GetMessage(params object[] args)
            {
                return Code + ": " + StringHelper.SafeFormat(Text, args);
            }
        }

        /// <summary>
        /// Plain warning entry for ADFDI-05569. Its Key matches the resource member exactly.
        /// </summary>
        internal static class WarningStatusColumnHidden
        {
            internal const string Code = "ADFDI-05569";
            internal const string Key = "WarningStatusColumnHidden";

            internal static string Text
            {
                get { return RTErrorResources.WarningStatusColumnHidden; }
            }

            internal static string Message
            {
                get { return Code + ": " + Text; }
            }
        }
        /// <summary>
        /// The only entry declared public with public constructors, so other assemblies can
        /// construct and throw it. Its Code, Key and Text stay internal and cannot be read there.
        /// </summary>
        public sealed class UnexpectedAutomationErrorException : XmrException
        {
            internal const string Code = "ADFDI-05570";
            internal const string Key = "UnexpectedAutomationError";

            /// <summary>
            /// new UnexpectedAutomationErrorException("Save") binds here with args {"Save"} and no
            /// inner exception.
            /// </summary>
            public UnexpectedAutomationErrorException(params object[] args)
                : this((Exception)null, args)
            { }

            /// <summary>
            /// new UnexpectedAutomationErrorException(comEx, "Save") binds here, making comEx the
            /// inner cause and {"Save"} the arguments.
            /// </summary>
            public UnexpectedAutomationErrorException(Exception inner, params object[] args)
                : base(UnexpectedAutomationErrorException.Code, Text, inner, args)
            { }

            internal static string Text
            {
                get { return RTErrorResources.UnexpectedAutomationError; }
            }
        }

        /// <summary>
        /// Formatting entry that only returns a string. ResourceNotFound and ResourceBundleNotFound
        /// below differ only in Code, Key and the resource read.
        /// </summary>
        internal static class ResourceNotFound
        {
            internal const string Code = "ADFDI-05571";
            internal const string Key = "ResourceNotFound";

            internal static string Text
            {
                get { return RTErrorResources.ResourceNotFound; }
            }

            internal static string GetMessage(params object[] args)
            {
                return Code + ": " + StringHelper.SafeFormat(Text, args);
            }
        }

        /// <summary>
        /// Formatting entry for ADFDI-05572. Its text comes from RTErrorResources like every other
        /// entry.
        /// </summary>
        internal static class ResourceBundleNotFound
        {
            internal const string Code = "ADFDI-05572";
            internal const string Key = "ResourceBundleNotFound";

            internal static string Text
            {
                get { return RTErrorResources.ResourceBundleNotFound; }
            }

            internal static string GetMessage(params object[] args)
            {
                return Code + ": " + StringHelper.SafeFormat(Text, args);
            }
        }

        /// <summary>
        /// No-argument exception. Both constructors reach the base with an empty argument array.
        /// </summary>
        internal sealed class UnprotectWorksheetFailureException : XmrException
        {
            internal const string Code = "ADFDI-05573";
            internal const string Key = "UnprotectWorksheetFailure";

            internal UnprotectWorksheetFailureException()
                : this((Exception)null)
            { }

            internal UnprotectWorksheetFailureException(Exception inner)
                : base(UnprotectWorksheetFailureException.Code, Text, inner, new object[0])
            { }

            internal static string Text
            {
                get { return RTErrorResources.UnprotectWorksheetFailure; }
            }
        }

        /// <summary>
        /// Plain message entry for ADFDI-05574. It gives a string rather than an exception.
        /// </summary>
        internal static class KeyColumnModifiedWarning
        {
            internal const string Code = "ADFDI-05574";
            internal const string Key = "KeyColumnModifiedWarning";

            internal static string Text
            {
                get { return RTErrorResources.KeyColumnModifiedWarning; }
            }

            internal static string Message
            {
                get { return Code + ": " + Text; }
            }
        }

        /// <summary>
        /// No-argument exception for ADFDI-05575. A caught failure can be kept as its inner cause.
        /// </summary>
        internal sealed class KeyColumnUndoFailedException : XmrException
        {
            internal const string Code = "ADFDI-05575";
            internal const string Key = "KeyColumnUndoFailed";

            internal KeyColumnUndoFailedException()
                : this((Exception)null)
            { }

            internal KeyColumnUndoFailedException(Exception inner)
                : base(KeyColumnUndoFailedException.Code, Text, inner, new object[0])
            { }

            internal static string Text
            {
                get { return RTErrorResources.KeyColumnUndoFailed; }
            }
        }

        /// <summary>
        /// Argument-taking exception. The values given after an optional leading inner exception
        /// are forwarded as format arguments.
        /// </summary>
        internal sealed class RowLevelActionException : XmrException
        {
            internal const string Code = "ADFDI-05576";
            internal const string Key = "RowLevelAction";

            internal RowLevelActionException(params object[] args)
                : this((Exception)null, args)
            { }

            internal RowLevelActionException(Exception inner, params object[] args)
                : base(RowLevelActionException.Code, Text, inner, args)
            { }

            internal static string Text
            {
                get { return RTErrorResources.RowLevelAction; }
            }
        }

        /// <summary>
        /// No-argument exception for ADFDI-05577. Passing the underlying failure keeps it reachable
        /// as the inner exception.
        /// </summary>
        internal sealed class DownloadFailedException : XmrException
        {
            internal const string Code = "ADFDI-05577";
            internal const string Key = "DownloadFailed";

            internal DownloadFailedException()
                : this((Exception)null)
            { }

            internal DownloadFailedException(Exception inner)
                : base(DownloadFailedException.Code, Text, inner, new object[0])
            { }

            internal static string Text
            {
                get { return RTErrorResources.DownloadFailed; }
            }
        }

        /// <summary>
        /// Argument-taking exception. Key ErrorTableNamedRangeNotFound keeps the Error prefix that
        /// the class name drops.
        /// </summary>
        internal sealed class TableNamedRangeNotFoundException : XmrException
        {
            internal const string Code = "ADFDI-05578";
            internal const string Key = "ErrorTableNamedRangeNotFound";

            internal TableNamedRangeNotFoundException(params object[] args)
                : this((Exception)null, args)
            { }

            internal TableNamedRangeNotFoundException(Exception inner, params object[] args)
                : base(TableNamedRangeNotFoundException.Code, Text, inner, args)
            { }

            internal static string Text
            {
                get { return RTErrorResources.ErrorTableNamedRangeNotFound; }
            }
        }

        /// <summary>
        /// Argument-taking exception for ADFDI-05579. An Exception given first becomes the inner
        /// cause, not a format value.
        /// </summary>
        internal sealed class UnexpectedTableFailureException : XmrException
        {
            internal const string Code = "ADFDI-05579";
            internal const string Key = "UnexpectedTableFailure";

            internal UnexpectedTableFailureException(params object[] args)
                : this((Exception)null, args)
            { }

            internal UnexpectedTableFailureException(Exception inner, params object[] args)
                : base(UnexpectedTableFailureException.Code, Text, inner, args)
            { }

            internal static string Text
            {
                get { return RTErrorResources.UnexpectedTableFailure; }
            }
        }

        /// <summary>
        /// Argument-taking exception. Key BindExpressionPart is the resource member read by Text.
        /// </summary>
        internal sealed class BindExpressionPartException : XmrException
        {
            internal const string Code = "ADFDI-05580";
            internal const string Key = "BindExpressionPart";

            internal BindExpressionPartException(params object[] args)
                : this((Exception)null, args)
            { }

            internal BindExpressionPartException(Exception inner, params object[] args)
                : base(BindExpressionPartException.Code, Text, inner, args)
            { }

            internal static string Text
            {
                get { return RTErrorResources.BindExpressionPart; }
            }
        }

        /// <summary>
        /// Argument-taking exception for ADFDI-05581. Its args reach XmrException unchanged.
        /// </summary>
        internal sealed class ComponentWriteDataToSheetErrorException : XmrException
        {
            internal const string Code = "ADFDI-05581";
            internal const string Key = "ComponentWriteDataToSheetError";

            internal ComponentWriteDataToSheetErrorException(params object[] args)
                : this((Exception)null, args)
            { }

            internal ComponentWriteDataToSheetErrorException(Exception inner, params object[] args)
                : base(ComponentWriteDataToSheetErrorException.Code, Text, inner, args)
            { }

            internal static string Text
            {
                get { return RTErrorResources.ComponentWriteDataToSheetError; }
            }
        }

        /// <summary>
        /// No-argument exception for ADFDI-05582. The text is passed with no format values.
        /// </summary>
        internal sealed class DownloadFlaggedTableStructureChangedException : XmrException
        {
            internal const string Code = "ADFDI-05582";
            internal const string Key = "DownloadFlaggedTableStructureChanged";

            internal DownloadFlaggedTableStructureChangedException()
                : this((Exception)null)
            { }

            internal DownloadFlaggedTableStructureChangedException(Exception inner)
                : base(DownloadFlaggedTableStructureChangedException.Code, Text, inner, new object[0])
            { }

            internal static string Text
            {
                get { return RTErrorResources.DownloadFlaggedTableStructureChanged; }
            }
        }

        /// <summary>
        /// Argument-taking exception. Code jumps from 05582 to 05584 here, so neighbouring codes
        /// are not guaranteed to be one apart.
        /// </summary>
        internal sealed class TimeZoneConversionFailureException : XmrException
        {
            internal const string Code = "ADFDI-05584";
            internal const string Key = "TimeZoneConversionFailure";

            internal TimeZoneConversionFailureException(params object[] args)
                : this((Exception)null, args)
            { }

            internal TimeZoneConversionFailureException(Exception inner, params object[] args)
                : base(TimeZoneConversionFailureException.Code, Text, inner, args)
            { }

            internal static string Text
            {
                get { return RTErrorResources.TimeZoneConversionFailure; }
            }
        }

        /// <summary>
        /// Formatting warning entry. The result is the ADFDI-05585 prefix plus SafeFormat(Text,
        /// args).
        /// </summary>
        internal static class WrongHTMLTagWarning
        {
            internal const string Code = "ADFDI-05585";
            internal const string Key = "WrongHTMLTagWarning";

            internal static string Text
            {
                get { return RTErrorResources.WrongHTMLTagWarning; }
            }

            internal static string GetMessage(params object[] args)
            {
                return Code + ": " + StringHelper.SafeFormat(Text, args);
            }
        }

        /// <summary>
        /// Formatting warning entry for ADFDI-05586, built like WrongHTMLTagWarning.GetMessage.
        /// </summary>
        internal static class ClientSideCloseDisabledWarning
        {
            internal const string Code = "ADFDI-05586";
            internal const string Key = "ClientSideCloseDisabledWarning";

            internal static string Text
            {
                get { return RTErrorResources.ClientSideCloseDisabledWarning; }
            }

            internal static string GetMessage(params object[] args)
            {
                return Code + ": " + StringHelper.SafeFormat(Text, args);
            }
        }

        /// <summary>
        /// Plain message entry for ADFDI-05587. The text is used unformatted after the prefix.
        /// </summary>
        internal static class ClientServerVersionMismatch
        {
            internal const string Code = "ADFDI-05587";
            internal const string Key = "ClientServerVersionMismatch";

            internal static string Text
            {
                get { return RTErrorResources.ClientServerVersionMismatch; }
            }

            internal static string Message
            {
                get { return Code + ": " + Text; }
            }
        }

        /// <summary>
        /// Formatting warning entry, and the last code in the class, ADFDI-05588. GetMessage
        /// substitutes the caller's args into Text.
        /// </summary>
        internal static class ResourceBundleCountExceededWarning
        {
            internal const string Code = "ADFDI-05588";
            internal const string Key = "ResourceBundleCountExceededWarning";

            internal static string Text
            {
                get { return RTErrorResources.ResourceBundleCountExceededWarning; }
            }

            internal static string GetMessage(params object[] args)
            {
                return Code + ": " + StringHelper.SafeFormat(Text, args);
            }
        }
    }
}
